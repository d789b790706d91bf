/*
 * Pins this blob to a fixed height under a target transform each frame, following the target's x
 * and z with a fixed world rotation and uniform scale. It plays one footstep on the parent
 * footstep controller each time the target comes within a threshold of that height.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FootBlob : MonoBehaviour
{
    public Transform target;
    public Vector3 globalRotation;

    private Vector3 pos;
    private ActorFootstepController ac;
    /// <summary>
    /// Set after a footstep plays so one contact plays only once; cleared when the target moves
    /// back beyond the threshold.
    /// </summary>
    private bool playedFootstep = false;

    public float height = 0.015f;
    public float blobSize = 1;
    public float footstepThreshold = 0.1f;

    public enum FootstepState
    {
        PLAYING,
        PLAYED
    }

    void Start()
    {
        ac = GetComponentInParent<ActorFootstepController>();

        if (gameObject.GetComponent<FXCustomVisibilityTracker>() == null)
        {
            gameObject.AddComponent<FXCustomVisibilityTracker>();
        }
    }

    void LateUpdate()
    {
        if (target != null)
        {
            // Example: height 0.015 and target y 0.1 give dist 0.085, which is inside the default
            // 0.1 threshold.
            var dist = Mathf.Abs(target.position.y - height);

            if (ac && dist <= footstepThreshold)
            {
                if (!playedFootstep)
                {
                    playedFootstep = true;
                    ac.PlayFootstep();
                }
            }
            else
            {
                playedFootstep = false;
            }

            pos.x = target.position.x;
            pos.y = height;
            pos.z = target.position.z;

            gameObject.transform.position = pos;
            gameObject.transform.rotation = Quaternion.Euler(globalRotation);
            gameObject.transform.localScale = Vector3.one * blobSize;
        }
    }
}
