using UnityEngine;

/// <summary>
/// Add this component to an actor in order to have reactable actor FX.
/// </summary>
[ExecuteInEditMode]
public class AnimationEventFXTrigger : MonoBehaviour
{
    public ParticleSystem[] Particles;
    public Animation[] Animations;

    /// <summary>
    /// Plays a child particle on the actor controller directly.  This is a lot simpler than having to instantiate the particle system as a prefab.
    /// </summary>
    public virtual void PlayParticle(int index)
    {
        // Out-of-range indices and empty slots are silently ignored, so animation events with bad
        // indices do nothing.
        if (index >= 0 && index < Particles.Length)
        {
            ParticleSystem p = Particles[index];
            if (p != null)
            {
                // Passing true also plays the child particle systems.
                p.Play(true);
            }
        }
    }

    public virtual void StopPartcle(int index)
    {
        if (index >= 0 && index < Particles.Length)
        {
            ParticleSystem p = Particles[index];
            if (p != null)
            {
                p.Stop(true);
            }
        }
    }

    public void PlayAnimation(int index)
    {
        if (index >= 0 && index < Animations.Length)
        {
            Animation a = Animations[index];
            if (a != null)
            {
                // This looks up an Animation on the same GameObject as the referenced one, which
                // is normally that component itself.
                Animation p = a.GetComponent<Animation>();
                p.Play();
            }
        }
    }
}
