/*
 * Shows a compact character cell with a rarity gem, an icon from the character data, the companion
 * frame and a localized level, and opens the enemy info popup on click. Init must run before the
 * other methods, because it caches the Button that SetInteractable toggles and the character that
 * OnClick shows. The gem, icon and level fields are used without null checks, so they must be
 * assigned.
 */
namespace UI
{
	using static BELNEZA.AssetManager;
	using BELNEZA.Keystone.UI;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using BELNEZA.Client.Model;
	using static BELNEZA.Client.Consumables;
	public class CharacterCellWidget : MonoBehaviour
	{
		[SerializeField] public AbilityRarityGem RarityGem;
		[SerializeField] public Image Icon;
		[SerializeField] public Image Frame;
		[SerializeField] public TextMeshProUGUI LevelText;
		[SerializeField] public GameObject LabelGroup;

		private BELNEZA.Client.Model.Character _character;
		private Button _button;

		public void Init(BELNEZA.Client.Model.Character character)
		{
			_button = GetComponent<Button>();
			_character = character;
			RarityGem.Init(5);
			Icon.sprite = UIManager.LoadSprite(character.GetCharacterData().GetIcon());

			if(Frame != null)
			{
				Frame.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_button_frame_companion");
			}

			// The localized string is a format pattern, and its {0} receives the level.
			LevelText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), character.Level);
		}

		public void ToggleLabel(bool visible)
		{
			if(LabelGroup != null)
			{
				LabelGroup.SetActive(visible);
			}
		}

		public void SetInteractable(bool interactable)
		{
			if(_button != null)
			{
				_button.interactable = interactable;
			}
		}

		/// <summary>
		/// This method has no input gate of its own, so clicks are blocked only through the
		/// Button's interactable flag.
		/// </summary>
		public void OnClick()
		{
			GameObject panel = null;
			panel = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
			if(panel != null)
			{
				CharacterInfoPopupController popup = panel.GetComponent<CharacterInfoPopupController>();
				if(panel != null)
				{
					popup.InitByCharacterBase(_character);
				}
			}
		}
	}
}
