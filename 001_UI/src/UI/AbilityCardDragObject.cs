/*
 * Shows a floating drag visual for one ability card, either as a full card or as a compact tray
 * button, with particle effects that match. The draggable controller calls Init when a drag
 * starts. Init hides the placeholder child, then creates or refreshes the card view from the
 * controller's card data and starts the drag particle. ShowAsButton is then called every drag
 * frame and acts only when the requested form differs from the current one. ToggleVisibility hides
 * the object by moving it off-screen instead of deactivating it. The card and button views are
 * created on first use, reused after that, and have input turned off.
 */
using UnityEngine;
using DG.Tweening;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class AbilityCardDragObject : MonoBehaviour
    {
        /// <summary>
        /// Its first child is treated as a placeholder that Init hides. The created card view is
        /// parented under it, and its alpha is the opposite of _ButtonCanvasGroup's.
        /// </summary>
        [SerializeField]
        protected CanvasGroup _CardCanvasGroup;
        [SerializeField]
        protected CanvasGroup _ButtonCanvasGroup;
        [SerializeField]
        protected Transform _ButtonArea;
        [SerializeField]
        protected FXUIController _CardDragFX;
        [SerializeField]
        protected FXUIController _CardSwapFX;
        [SerializeField]
        protected FXUIController _ButtonDragFX;


        /// <summary>
        /// Set by Init and used as the source of card data for both views. It must be set before
        /// ShowAsButton runs, because SwapToButton reads it.
        /// </summary>
        AbilityCardDraggableController _controller;
        AbilityButtonView _buttonView;
        AbilityCardView _cardView;

        /// <summary>
        /// Starts false, so the first Init plays the card drag effect. Init never resets it, so a
        /// reused object keeps the form it had when the last drag ended.
        /// </summary>
        bool _isButton;
        RectTransform _rectTransform;

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        public void Init(AbilityCardDraggableController controller)
        {
            _controller = controller;

            // Only the first child of the card group is checked. It is hidden if active, so that
            // only the card view created below is seen.
            if (_CardCanvasGroup.transform.childCount > 0)
            {
                Transform emptyCard = _CardCanvasGroup.transform.GetChild(0);
                if (emptyCard.gameObject.activeSelf)
                {
                    emptyCard.gameObject.SetActive(false);
                }
            }

            if (_cardView == null)
            {
                CreateCardView();
            }
            else
            {
                _cardView.Init(_controller.GetCardData(), AbilityBase.CardMode.LOADOUT);
            }

            // The floating card stops catching raycasts, so pointer events fall through to what
            // lies under the pointer while it follows the pointer.
            _CardCanvasGroup.blocksRaycasts = false;

            PlayDragParticle();
        }

        public void ShowAsButton(bool showAsButton)
        {
            // Acting only on a change means repeated calls with the same value do nothing, so the
            // swap effect plays once per transition and not once per frame.
            if(showAsButton && !_isButton)
            {
                SwapToButton();
            }
            else if(!showAsButton && _isButton)
            {
                SwapToCard();
            }
        }

        public bool IsButton()
        {
            return _isButton;
        }

        public void ToggleVisibility(bool on)
        {
            if(_rectTransform == null)
            {
                return;
            }

            if(on)
            {
                _rectTransform.anchoredPosition = Vector2.zero;
            }
            else
            {
                // Moving anchoredPosition to (9999, 9999) puts it far outside the screen while the
                // GameObject stays active.
                _rectTransform.anchoredPosition = new Vector2(9999f, 9999f);
            }
        }

        void SwapToButton()
        {
            _CardCanvasGroup.alpha = 0f;
            _ButtonCanvasGroup.alpha = 1f;
            // The button view is created on the first swap and re-initialized on later swaps, so
            // it shows the current controller's card data.
            if (_buttonView == null)
            {
                CreateButtonView();
            }
            else
            {
                _buttonView.Init(_controller.GetCardData(), AbilityBase.CardMode.LOADOUT);
            }
            // _isButton is set before PlaySwapParticle so that PlayDragParticle chooses the button
            // drag effect.
            _isButton = true;

            PlaySwapParticle();
        }

        void SwapToCard()
        {
            // The card view is not re-initialized here, because Init already refreshed it at the
            // start of the drag.
            _CardCanvasGroup.alpha = 1f;
            _ButtonCanvasGroup.alpha = 0f;
            _isButton = false;

            PlaySwapParticle();
        }

        void CreateButtonView()
        {
            GameObject buttonObject = UIManager.LoadPrefab("UI/7.0_Abilities/AbilityTrayButton", true, true, AssetStorage.TEMPORARY);
            buttonObject.GetComponent<BELNEZA.FTE.FtueComponent>().enabled = false;
            _buttonView = buttonObject.GetComponent<AbilityButtonView>();
            // SetParent with false keeps the prefab's local layout relative to _ButtonArea and not
            // its world position.
            _buttonView.transform.SetParent(_ButtonArea, false);
            _buttonView.Init(_controller.GetCardData(), AbilityBase.CardMode.LOADOUT);
            _buttonView.AllowInput(false);
        }

        void CreateCardView()
        {
            GameObject cardObject = UIManager.LoadPrefab("UI/Hud/AbilityCardView", true, true, AssetStorage.TEMPORARY);
            cardObject.GetComponent<BELNEZA.FTE.FtueComponent>().enabled = false;
            _cardView = cardObject.GetComponent<AbilityCardView>();
            _cardView.transform.SetParent(_CardCanvasGroup.transform, false);
            RectTransform rect = _cardView.GetComponent<RectTransform>();
            // The anchors span (0,0) to (1,1), so the card view stretches with the card canvas
            // group.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.anchoredPosition3D = Vector3.zero;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.one;
            _cardView.Init(_controller.GetCardData(), AbilityBase.CardMode.LOADOUT);
            _cardView.AllowInput(false);
        }

        void PlaySwapParticle()
        {
            // Restarts the swap effect, then switches the drag effect to match the new value of
            // _isButton.
            PlayEC(_CardSwapFX);
            PlayDragParticle();
        }

        void PlayDragParticle()
        {
            if(_isButton)
            {
                StopEC(_CardDragFX);
                PlayEC(_ButtonDragFX);
            }
            else
            {
                StopEC(_ButtonDragFX);
                PlayEC(_CardDragFX);
            }
        }

        void PlayEC(FXUIController controller)
        {
            // Null controllers are skipped, so any of the three FX fields can be left unassigned.
            // An effect that is already playing is stopped first, so every call restarts it from
            // the beginning.
            if(controller != null)
            {
                if(controller.IsECPlaying())
                {
                    controller.StopEC();
                }
                controller.PlayEC();
            }
        }

        void StopEC(FXUIController controller)
        {
            if(controller != null)
            {
                controller.StopEC();
            }
        }
    }
}
