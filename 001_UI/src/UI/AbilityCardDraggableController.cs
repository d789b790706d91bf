/*
 * Makes a loadout ability card draggable onto a tray through Unity's begin-drag, drag and end-drag
 * interfaces, on top of the press and popup handling of AbilityCardButton. OnBeginDrag records the
 * start parent and position, borrows one shared drag visual, hides this card's own _DragObject and
 * turns on the global input block. OnDrag moves the visual to the pointer and asks the layout
 * controller whether it is near the tray, switching between card and button forms and previewing
 * where it would equip. OnEndDrag clears the preview, reports the release, parks the visual
 * off-screen and lifts the input block. Every call to the layout controller is null-checked, and
 * ON_CARD_DRAGGED and ON_CARD_RELEASED broadcasts mark the start and end of a drag.
 */
using UnityEngine;
using BELNEZA.FTE;
using static BELNEZA.AssetManager;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using AspectRatios = BELNEZA.Keystone.UI.ScreenRatio;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;
using BELNEZA.Client.Model;

namespace UI
{
    public class AbilityCardDraggableController : AbilityCardButton, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Serves as the template for the shared drag visual and is also its own object. That
        /// object is moved off-screen while this card is being dragged and put back at the end.
        /// </summary>
        [SerializeField]
        AbilityCardDragObject _DragObject;

        /// <summary>
        /// Captured in OnBeginDrag. CleanDragObject uses these to restore the drag visual's parent
        /// if it changed during the drag.
        /// </summary>
        Vector3 _startPosition;
        Transform _startParent;
        /// <summary>
        /// Non-null only between SetupDragObject and CleanDragObject. The pointer-up and
        /// pointer-exit handlers read it to tell a drag apart from a tap.
        /// </summary>
        AbilityCardDragObject _cardBeingDragged;
        BookAbilitiesLayoutController _layoutController;
        RectTransform _draggableRectTransform;

        /// <summary>
        /// The base is always initialized in LOADOUT mode, and layoutController may be null.
        /// </summary>
        public void Init(ICard iCardData, BookAbilitiesLayoutController layoutController)
        {
            //Init our parents method, and then have our own additional initializing stuff
            base.Init(iCardData, AbilityBase.CardMode.LOADOUT);
            _layoutController = layoutController;
        }

        protected override void ShowCardPopup()
        {
            base.ShowCardPopup();
            if (_layoutController != null)
            {
                // Tells the layout which card opened its popup, passing false. OnCardUpdate passes
                // true instead.
                _layoutController.OnAbilityUpdated(_iCardData.Id(), _iCardData, false);
            }
        }

        public void SetAbilityEquipped(bool isEquipped)
        {
            if (_uiCardView != null && _uiCardView.EquippedContainer != null)
            {
                _uiCardView.EquippedContainer.SetActive(isEquipped);
            }
        }

        public bool CanReceiveInput()
        {
            return _allowInput;
        }

        public bool IsEquipped()
        {
            if(_uiCardView != null && _uiCardView.EquippedContainer != null)
            {
                return _uiCardView.EquippedContainer.activeSelf;
            }

            return false;
        }

        public bool CanBeDragged()
        {
            // Equipped state is read from whether EquippedContainer is visible, so a card with no
            // view or container counts as not equipped.
            bool isEquipped = false;
            if (_uiCardView != null && _uiCardView.EquippedContainer != null)
            {
                isEquipped = _uiCardView.EquippedContainer.activeSelf;
            }

            return _isUnlocked && _allowInput && !isEquipped;
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (!CanBeDragged())
            {
                // An early return leaves _cardBeingDragged null, so OnDrag moves nothing for this
                // drag.
                return;
            }

            GameEventsManager.Instance.BroadcastMessage("ON_CARD_DRAGGED");
            _startParent = transform.parent;
            _startPosition = transform.position;
            // SetupDragObject runs before _DragObject is hidden, because it may instantiate the
            // shared visual from _DragObject.
            SetupDragObject();

            if (_DragObject != null)
            {
                _DragObject.ToggleVisibility(false);
            }


            if (_cardBeingDragged != null)
            {
                _draggableRectTransform = _cardBeingDragged.GetComponent<RectTransform>();
            }

            // The block stays on until OnEndDrag turns it off.
            WindowsManager.Instance.ToggleInputBlock(true);
        }

        public override void OnCardUpdate(ICard ability)
        {
            base.OnCardUpdate(ability);
            if (_layoutController != null && ability != null)
            {
                _layoutController.OnAbilityUpdated(ability.Id(), ability, true);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!_allowInput)
            {
                return;
            }

            if (_cardBeingDragged != null)
            {
                // The position comes from Input.mousePosition, not eventData, converted into UI
                // space.
                _cardBeingDragged.transform.position = WindowsManager.Instance.ScreenToUIPoint(Input.mousePosition);

                if (_layoutController != null)
                {
                    // The test point is the middle of the visual's bottom edge (rect.center.x,
                    // rect.yMin), converted to world space. For a 100 by 150 rect with a centred
                    // pivot, the point is local (0, -75).
                    if (_draggableRectTransform != null && _layoutController.IsPositionNearTray(_draggableRectTransform.TransformPoint(new Vector2(_draggableRectTransform.rect.center.x, _draggableRectTransform.rect.yMin))))
                    {
                        _cardBeingDragged.ShowAsButton(true);
                    }
                    else
                    {
                        _cardBeingDragged.ShowAsButton(false);
                        // Vector3.zero is passed to clear any equip preview once the card leaves
                        // the tray area.
                        _layoutController.PreviewEquipping(Vector3.zero);
                    }
                    
                    // This check runs after ShowAsButton so the preview follows the form that was
                    // just chosen.
                    if(_cardBeingDragged.IsButton())
                    {
                        _layoutController.PreviewEquipping(_cardBeingDragged.transform.position);
                    }
                }
            }
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            // This runs the same check as OnBeginDrag. If the card became equipped or input was
            // disabled mid-drag, the drop is skipped but the drag is still cleaned up.
            bool canDrop = CanBeDragged();
            // Returns only when a drop is not allowed and no visual exists. If CanBeDragged is
            // true but no visual was set up, OnCardReleased still runs with a drag position of
            // Vector3.zero.
            if (!canDrop && _cardBeingDragged == null)
            {
                return;
            }
            if (_layoutController != null)
            {
                _layoutController.PreviewEquipping(Vector3.zero);
                Vector3 dragPosition = Vector3.zero;
                if (_cardBeingDragged != null)
                {
                    dragPosition = _cardBeingDragged.transform.position;
                }
                if (canDrop)
                {
                    // Passes this card's GameObject and the visual's world position, so the layout
                    // decides where the card lands.
                    _layoutController.OnCardReleased(this.gameObject, dragPosition, _iCardData);
                }
            }

            if (_DragObject != null)
            {
                _DragObject.ToggleVisibility(true);
            }

            // The visual is cleaned up before the release broadcast and before input is unblocked.
            CleanDragObject();

            GameEventsManager.Instance.BroadcastMessage("ON_CARD_RELEASED");
            WindowsManager.Instance.ToggleInputBlock(false);
            if (_layoutController != null)
            {
                // The held state ends here whatever the drop outcome, because pointer exit skips
                // this while a drag is active.
                _layoutController.OnAbilityButtonHeld(false, this);
            }
        }

        protected override void OnButtonPointerDown()
        {
            // Input is checked before base is called, so a disabled card registers neither a press
            // nor a held state.
            if(!_allowInput)
            {
                return;
            }
            base.OnButtonPointerDown();
            if (_layoutController != null)
            {
                _layoutController.OnAbilityButtonHeld(true, this);
            }
        }

        protected override void OnButtonPointerUp()
        {
            // The base is not called; _buttonDown is cleared here instead, so a second pointer-up
            // does nothing.
            if (!_allowInput || !_buttonDown)
            {
                return;
            }
            _buttonDown = false;
            // A non-null drag visual means the release ends a drag. The popup opens only for a
            // press released inside the card without dragging.
            if (_cardBeingDragged == null && _pointerIn)
            {
                ShowCardPopup();
            }
            if (_layoutController != null)
            {
                _layoutController.OnAbilityButtonHeld(false, this);
            }
        }

        protected override void OnButtonPointerExit()
        {
            base.OnButtonPointerExit();
            // Skipped while dragging or while the input block is on, so leaving the card during a
            // drag does not end the held state.
            if (_layoutController != null && _cardBeingDragged == null && !WindowsManager.Instance.BlockingInput)
            {
                _layoutController.OnAbilityButtonHeld(false, this);
            }
        }

        void SetupDragObject()
        {
            // One drag visual, held in the static AbilityCardDraggableInstance.DragObject, is
            // shared by all cards. It is created on the first drag from whichever card starts it.
            if (AbilityCardDraggableInstance.DragObject == null)
            {
                AbilityCardDraggableInstance.DragObject = Instantiate(_DragObject);
            }
            _cardBeingDragged = AbilityCardDraggableInstance.DragObject;

            if (_cardBeingDragged != null)
            {
                // Re-initialized on every drag so it shows this card's data and reports to this
                // controller.
                _cardBeingDragged.Init(this);
                RectTransform draggerRect = _cardBeingDragged.GetComponent<RectTransform>();
                draggerRect.anchorMin = Vector2.zero;
                // With anchorMin at zero and sizeDelta at zero, the visual spans 10% of its
                // parent's width, and 25% of the height on 18:9 screens or 18.5% on others.
                if (WindowsManager.Instance.GetScreenRatio() == AspectRatios.Ratio_18_9) //this is just a hacky edge case, prepare for the worst
                {
                    draggerRect.anchorMax = new Vector2(0.1f, 0.25f);
                }
                else
                {
                    draggerRect.anchorMax = new Vector2(0.1f, 0.185f);
                }
                draggerRect.sizeDelta = Vector2.zero;

                // Added to the SCREEN layer on every drag, after its anchors are set.
                WindowsManager.Instance.AddToCanvas(_cardBeingDragged.gameObject, UILayer.SCREEN);
            }
        }

        void CleanDragObject()
        {
            if (_cardBeingDragged != null)
            {
                //Update the transform parent and position if card was not dropped within a valid container
                if (_cardBeingDragged.transform.parent != _startParent)
                {
                    _cardBeingDragged.transform.position = _startPosition;
                    _cardBeingDragged.transform.SetParent(_startParent, false);
                }

                //Move to far away past the corner of the screen
                _cardBeingDragged.transform.position = new Vector3(9999f, 9999f, 9999f);

                // Clearing the reference makes later pointer-up and pointer-exit handling treat
                // this card as not dragging.
                _cardBeingDragged = null;
            }
        }
    }
}
