/*
 * Turns a held pointer on a UI element into per-frame drag deltas for a listener. Pointer down
 * records the start position. Each frame the pointer is held and the mouse has moved, Update sends
 * the change to DragDelegate. Pointer up stops it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public interface ICanvasDragInputListener
{
    void OnDrag(Vector3 delta);
}

namespace UI
{
    public class CanvasInputController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        #region Private Properties

        private bool _held = false;
        private Vector3 _lastPosition = Vector3.zero;

        #endregion

        #region Public Properties
        public ICanvasDragInputListener DragDelegate
        {
            set;
            get;
        }
        #endregion
        #region Unity Methods
        void Update()
        {

            if (_held && _lastPosition != Input.mousePosition)
            {
                if (DragDelegate == null)
                {
                    Debug.LogError("CanvasInputController.DragDelegate not set!");
                    // Returning here leaves _lastPosition unchanged, so the error repeats each
                    // frame until a delegate is set or the pointer is released.
                    return;
                }

                // The delta is previous minus current position, so moving the mouse from x 100 to
                // x 110 sends (-10, 0, 0).
                DragDelegate.OnDrag(_lastPosition - Input.mousePosition);

                _lastPosition = Input.mousePosition;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _held = true;
            _lastPosition = eventData.position;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _held = false;
        }

        #endregion

    }
}
