/*
 * FXBase subclass for projectile effects, with its own finish test, per-frame update and state
 * changes. Entering PLAYING sets fxLength from projectileLength and resets the clock. For each
 * prefab-using track it calls SetupAsset on targetEntity and passes the track's transformInfo to
 * the instance's FXTransform. UpdateState then updates each track at CurrentTime and advances the
 * clock. WAIT_AFTER_PLAYING and PLAYED stop all tracks, with the clock still running in
 * WAIT_AFTER_PLAYING, and IDLE sets it back to zero.
 */
using UnityEngine;
[ExecuteInEditMode]
[System.Serializable]
public class FXProjectile : FXBase
{
    /// <summary>
    /// Not saved by Unity serialization; SetTarget sets it together with targetEntity.
    /// </summary>
    [System.NonSerialized]
    public GameObject userData;
    /// <summary>
    /// Copied into fxLength on entering PLAYING. The default of -1 skips the time check in
    /// HasFinished, so finishing then depends only on the tracks.
    /// </summary>
    public float projectileLength = -1;

  

    public void SetTarget(GameObject target,GameObject data=null)
    {
        targetEntity = target;
        userData = data;
    }
    //USAGE: Overloaded for better performance, so it doesnt have to loop through all tracks redundantly
    public override bool HasFinished()
    {
        // While fxLength is zero or more and CurrentTime is still below it, the effect is
        // unfinished. After that, it is finished only when no active track is playing an animation
        // or holding a running particle system.
        if (fxLength >= 0)
        {
            if (CurrentTime < fxLength)
            {
                return false;
            }
        }

        bool result = true;
        for (int i = 0; i < fxTrackList.Count; i++)
        {
            if (!fxTrackList[i].IsActive)
                continue;

            FXAnimationTrack anim = fxTrackList[i] as FXAnimationTrack;
            if (anim != null && anim.IsPlaying())
            {
                result = false;
                continue;
            }

            FXParticleTrack particle = fxTrackList[i] as FXParticleTrack;
            // Prefab-using tracks whose instance has not been created yet are skipped, so they
            // never block finishing.
            if (fxTrackList[i].UsesPrefab())
            {
                if (fxTrackList[i].PrefabInstance == null)
                {
                    continue;
                }
            }
            if (particle != null)
            {
                ParticleSystem ps = particle.PrefabInstance.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    var result2 = ps.isPlaying;
                    // Outside play mode, IsAlive replaces isPlaying as the test.
                    if (!Application.isPlaying)
                    {
                        result2 = ps.IsAlive();
                    }

                    // Any particle still alive, or a system still running, means unfinished, and
                    // the scan stops there.
                    if (ps.particleCount != 0 || result2)
                    {
                        result = false;
                        break;
                    }
                }
            }
        }
        return result;
    }

    public override void UpdateState(float dt)
    {
        // Other states, such as IDLE and PLAYED, leave the clock and the tracks untouched.
        switch (currentState)
        {
            case FXState.WAIT_AFTER_PLAYING:
                {
                    CurrentTime += dt;
                }
                break;
            case FXState.PLAYING:
                {
                    for (int j = 0; j < fxTrackList.Count; j++)
                    {
                        // Tracks see the time before dt is added, so the first PLAYING frame
                        // updates them at time 0.
                        fxTrackList[j].UpdateTrack(CurrentTime);
                    }
                    CurrentTime += dt;
                }
                break;
        }
    }

    public override void SetFXState(FXState state)
    {
        currentState = state;
        switch (state)
        {
            case FXState.IDLE:
                {
                    CurrentTime = 0f;
                }
                break;
            case FXState.WAIT_AFTER_PLAYING:
                {
                    for (int i = 0; i < fxTrackList.Count; i++)
                    {
                        fxTrackList[i].Stop();
                    }
                
                }
                break;
          
            case FXState.PLAYING:
                {
                    // fxLength is reset on every entry into PLAYING, so HasFinished always uses
                    // the current projectileLength.
                    fxLength = projectileLength;
                    CurrentTime = 0.0f;
                    for (int i = 0; i < fxTrackList.Count; i++)
                    {
                        if (fxTrackList[i].UsesPrefab())
                        {
                            fxTrackList[i].SetupAsset(targetEntity);
                            if (fxTrackList[i].PrefabInstance != null)
                            {
                                // The instance's FXTransform is enabled and given the track's
                                // transformInfo, which drives its per-frame placement.
                                FXTransform transform = fxTrackList[i].PrefabInstance.GetComponent<FXTransform>();
                                if (transform != null)
                                {
                                    transform.enabled = true;
                                    transform.transformInfo = fxTrackList[i].transformInfo;
                                }
                            }
                        }
                    }
                }
                break;
            case FXState.PLAYED:
                {
                    for (int i = 0; i < fxTrackList.Count; i++)
                    {
                        fxTrackList[i].Stop();
                    }
                }
                break;
        }
            
    }
}
