/*
 * Shows one ability as a small cell. Init stores the ability and its AbilityData, then
 * SetUpAbility loads the icon, frame, rarity gem and status state before the quantity label is
 * written. ShowCardPopup opens the card popup for the stored ability, with the mode chosen by
 * SetPreviewMode. It passes OnCardUpdated, so the cell's animator is set active when the popup
 * reports a change. OnDestroy drops the sprite and data references.
 */
namespace UI
{
    using BELNEZA.Client.Gamedata;
    using BELNEZA.Client.Model;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using BELNEZA.Keystone;
    using BELNEZA.Keystone.UI;
    using BELNEZA;

    /// <summary>
    /// Ability cell controller.
    /// </summary>
    public class AbilityCellController : MonoBehaviour
    {
        public Animator CardAnimator;
        public Animator StatusAnimator;

        public AbilityRarityGem RarityGem;
        public Image AbilityIcon;
        public Image AbilityFrame;

        public TextMeshProUGUI Quantity;
        public GameObject QuanityContainer;

        public UIAudioController AudioController;
        public GameObject Checkmark;

        private GameObject _specialIcon;
        private Animator _specialIconAnimator;

        private Ability _ability;
        private AbilityData _abilityData;

        private int _index;

        private bool _previewMode;

        public int SlotIndex { get { return _index; } }
        public AbilityData AbilityData { get { return _abilityData; } }

        /// <summary>
        /// React to Awake event
        /// </summary>
        private void Awake()
        {
            // Falls back to the first Animator found on this object or its children when none is
            // assigned in the inspector.
            if (CardAnimator == null)
            {
                CardAnimator = this.GetComponentInChildren<Animator>();
            }
        }

        public void Init(Ability ability, int quantity, bool showQuantity = true)
        {
            // A null ability leaves the cell untouched, and later ShowCardPopup calls then do
            // nothing.
            if (ability == null) { return; }

            _ability = ability;
            _abilityData = ability.GetAbilityData();

            // Setup runs first because it writes the ability name into Quantity; the quantity text
            // written below then replaces it.
            SetUpAbility(_abilityData);

            if (QuanityContainer != null)
            {
                QuanityContainer.SetActive(showQuantity);
            }

            if (Quantity != null)
            {
                Quantity.SetText("x" + quantity.ToString());
            }
        }

        public void SetPreviewMode(bool preview)
        {
            _previewMode = preview;
        }

        public void ToggleSelected(bool selected)
        {
            CardAnimator.SetBoolIgnore("Selected", selected);
        }

        public string GetAbilityName()
        {
            return _ability.GetAbilityData().GetLocalizedName();
        }

        private void SetUpAbility(AbilityData abilityData)
        {
            // Icons are prefabs named by ability ID, and the sprite is taken from the prefab's
            // Image; a missing icon falls back to a placeholder prefab.
            GameObject iconObject = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/" + abilityData.ID + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;

            if (iconObject == null)
            {
                iconObject = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/" + "placeholder_ability_1" + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;
            }

            Sprite abilityIcon = iconObject.GetComponent<Image>().sprite;
            AbilityIcon.sprite = abilityIcon;

            // INNATE and HIDDEN abilities get the basic frame; all others get the standard one.
            bool isInnateAbility = abilityData.ActivationType == GameplayCommon.ActivationTypes.INNATE || abilityData.ActivationType == GameplayCommon.ActivationTypes.HIDDEN;

            if (AbilityFrame != null)
            {
                if (isInnateAbility)
                {
                    AbilityFrame.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_button_frame_basic", false, AssetManager.AssetStorage.TEMPORARY);
                }
                else
                {
                    AbilityFrame.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_button_frame", false, AssetManager.AssetStorage.TEMPORARY);
                }
            }

            if (Quantity != null)
            {
                Quantity.text = abilityData.GetLocalizedName();
            }

            if (RarityGem != null)
            {
                RarityGem.Init(abilityData.Rarity);
            }

            if (StatusAnimator != null)
            {
                StatusAnimator.SetBool("Active", true);
            }
        }

        public void ShowCardPopup()
        {
            if (_ability == null) { return; }

            GameObject window = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", UILayer.POPUP);
            AbilityCardPopupController controller = window.GetComponent<AbilityCardPopupController>();

            // The popup opens in PREVIEW mode normally and in BATTLE mode when the cell is in
            // preview mode.
            AbilityBase.CardMode cardMode = AbilityBase.CardMode.PREVIEW;

            if (_previewMode)
            {
                cardMode = AbilityBase.CardMode.BATTLE;
            }

            controller.Init(_ability, _previewMode, OnCardUpdated, cardMode);
        }

        public void OnCardUpdated(ICard ability)
        {
            CardAnimator.SetBoolIgnore("Active", true);
        }

        /// <summary>
        /// React to OnDestroy event
        /// </summary>
        private void OnDestroy()
        {
            // Uses the Unity object truth test, so an unassigned or destroyed image is skipped.
            if (AbilityIcon)
            {
                AbilityIcon.sprite = null;
            }

            _ability = null;
            _abilityData = null;
        }
    }
}
