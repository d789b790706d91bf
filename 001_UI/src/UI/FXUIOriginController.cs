using UnityEngine;

namespace UI
{
    /// <summary>
    /// Where flying FX start (a reward, a button); Duration is how long they take to reach the HUD.
    /// </summary>
    public class FXUIOriginController : MonoBehaviour
    {
        public float Duration = 1f;
    }
}
