using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static BELNEZA.AssetManager;

namespace UI
{
    /// <summary>
    /// UI events an FXUIController can play its effect on.
    /// </summary>
    public enum FXEventType
    {
        NONE,
        BUTTON_DOWN,
        BUTTON_UP,
    }

    /// <summary>
    /// Plays an effect over UI: an EC (an FX prefab loaded by id through FXManager, attached to this
    /// object) and/or the particle systems listed in Particles. A callback registered before
    /// playing runs once the EC has played through.
    /// </summary>
    public class FXUIController : MonoBehaviour
    {
        public string ECString = string.Empty;
        public ParticleSystem[] Particles = new ParticleSystem[0];
        /// <summary>
        /// The UI event (from ButtonBaseController) that plays the EC by itself.
        /// </summary>
        public FXEventType PlayOnEvent = FXEventType.NONE;
        /// <summary>
        /// Objects hidden while the effect is previewed, because they would cover it.
        /// </summary>
        public List<GameObject> OccludingObjects = new List<GameObject>();

        private FX _ec;
        private Action _callback;

        public void PlayEC()
        {
            StopEC();
            if (string.IsNullOrEmpty(ECString) || FXManager.Instance == null)
            {
                StartCoroutine(FireCallbackNextFrame());
                return;
            }

            _ec = FXManager.Instance.LoadFX(ECString, gameObject, AssetStorage.TEMPORARY);
            if (_ec == null)
            {
                StartCoroutine(FireCallbackNextFrame());
                return;
            }

            _ec.transform.SetParent(transform, false);
            _ec.loop = false;
            _ec.RegisterListener(gameObject);
            _ec.Play();
        }

        public void StopEC()
        {
            if (_ec != null)
            {
                _ec.loop = false;
                _ec.Stop();
                Destroy(_ec.gameObject);
            }
            _ec = null;
        }

        public bool IsECPlaying()
        {
            return _ec != null && _ec.currentState != FXBase.FXState.IDLE;
        }

        public void PlayParticle()
        {
            for (int i = 0; i < Particles.Length; i++)
            {
                PlayParticle(i);
            }
        }

        public void PlayParticle(int index)
        {
            if (index < 0 || index >= Particles.Length || Particles[index] == null)
            {
                return;
            }
            Particles[index].gameObject.SetActive(true);
            Particles[index].Play();
        }

        public void StopPartcle()
        {
            for (int i = 0; i < Particles.Length; i++)
            {
                if (Particles[i] != null)
                {
                    Particles[i].Stop();
                }
            }
        }

        /// <summary>
        /// Runs once, when the next EC played ends (or on the next frame when there is none to play).
        /// </summary>
        public void RegisterCallback(Action callback)
        {
            _callback = callback;
        }

        public void OnFXEvent(FXEventType eventType)
        {
            if (eventType != FXEventType.NONE && eventType == PlayOnEvent)
            {
                PlayEC();
            }
        }

        /// <summary>
        /// The END message the EC sends to its listener (this object) when it has played through.
        /// </summary>
        public void OnFXEvent(FXBase.FXEventPayload payload)
        {
            if (payload == null || payload.EventType != FXBase.FXEventType.END || _ec == null)
            {
                return;
            }
            _ec = null;
            FireCallback();
        }

        public void ToggleOccludingObjects(bool hide)
        {
            for (int i = 0; i < OccludingObjects.Count; i++)
            {
                if (OccludingObjects[i] != null)
                {
                    OccludingObjects[i].SetActive(!hide);
                }
            }
        }

        /// <summary>
        /// With no EC to play, the callback still comes after the call that played, as an END would.
        /// </summary>
        private IEnumerator FireCallbackNextFrame()
        {
            yield return null;
            FireCallback();
        }

        private void FireCallback()
        {
            Action callback = _callback;
            _callback = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
