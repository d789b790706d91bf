/*
 * Receives pointer and drag events from the EventSystem for this UI object. It forwards each one,
 * with the same PointerEventData, to every registered listener in registration order. Nothing is
 * consumed or filtered here, and AddListener and RemoveListener are the only way to change who
 * receives events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BELNEZA.Keystone.UI
{
    public class InputLayerController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Each of the five callbacks matches one handler below, one to one.
        /// </summary>
        public interface IInputLayerListener
        {
            void OnPointerDown(PointerEventData eventData);

            void OnPointerUp(PointerEventData eventData);

            void OnBeginDrag(PointerEventData eventData);

            void OnDrag(PointerEventData eventData);

            void OnEndDrag(PointerEventData eventData);
        }

        /// <summary>
        /// Duplicates are not rejected, so a listener added twice receives every event twice, and
        /// Remove drops only its first occurrence.
        /// </summary>
        List<IInputLayerListener> _inputListeners = new List<IInputLayerListener>();

        public void AddListener(IInputLayerListener inputListener)
        {
            _inputListeners.Add(inputListener);
        }

        public void RemoveListener(IInputLayerListener inputListener)
        {
            _inputListeners.Remove(inputListener);
        }

        private void Iterate(Action<IInputLayerListener> action)
        {
            // Count is read again on each pass, so listeners added during dispatch are reached in
            // the same pass. A listener removed during dispatch shifts the later ones down one
            // index.
            for (int i = 0; i < _inputListeners.Count; i++)
            {
                if (action != null)
                {
                    action(_inputListeners[i]);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Iterate(delegate (IInputLayerListener listener)
            {
                listener.OnPointerDown(eventData);
            });
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Iterate(delegate (IInputLayerListener listener)
            {
                listener.OnPointerUp(eventData);
            });
        }

        /// <summary>
        /// Unity sends drag events only after the pointer moves past the EventSystem's drag
        /// threshold, so a tap produces only down and up.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            Iterate(delegate (IInputLayerListener listener)
            {
                listener.OnBeginDrag(eventData);
            });
        }

        public void OnDrag(PointerEventData eventData)
        {
            Iterate(delegate (IInputLayerListener listener)
            {
                listener.OnDrag(eventData);
            });
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Iterate(delegate (IInputLayerListener listener)
            {
                listener.OnEndDrag(eventData);
            });
        }
    }
}
