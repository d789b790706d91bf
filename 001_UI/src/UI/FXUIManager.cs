using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Keystone.UI;

namespace UI
{
    /// <summary>
    /// Plays the "flying" reward effects that carry gained currency or XP from where it was won up to
    /// the top bar. One flight per call, each lasting its origin's Duration.
    /// </summary>
    public class FXUIManager : MonoBehaviour
    {
        private static FXUIManager _instance;
        private int _flying;

        public static FXUIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("FXUIManager").AddComponent<FXUIManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        void Awake()
        {
            _instance = this;
        }

        public bool IsFlyingFXPlaying()
        {
            return _flying > 0;
        }

        /// <summary>
        /// The effect prefab is UI/FlyingFX/FlyingFX_{type}; it is placed at the origin on the overlay
        /// canvas and removed when the flight ends.
        /// </summary>
        public void PlayFlyingFX(FXFlyingType type, FXUIOriginController origin)
        {
            if (type == FXFlyingType.NONE)
            {
                return;
            }
            StartCoroutine(FlyRoutine(type, origin));
        }

        private IEnumerator FlyRoutine(FXFlyingType type, FXUIOriginController origin)
        {
            _flying++;
            GameObject fx = UIManager.LoadPrefab("UI/FlyingFX/FlyingFX_" + type.ToString().ToLower());
            if (fx != null)
            {
                if (WindowsManager.Instance != null)
                {
                    WindowsManager.Instance.AddToCanvas(fx, UILayer.OVERLAY);
                }
                if (origin != null)
                {
                    fx.transform.position = origin.transform.position;
                }
            }
            float duration = origin != null ? origin.Duration : 1f;
            yield return new WaitForSeconds(duration);
            if (fx != null)
            {
                Destroy(fx);
            }
            _flying--;
        }
    }
}
