/*
 * Fills a character card from a model character and its game data, then handles clicks and a
 * shimmer effect. Init must run first, because it stores the character that OnClick later passes
 * to the info popup. Each serialized field is optional and is filled only when it is assigned in
 * the inspector. GetCharacterIcon tries several resource paths in order and ends at a fixed
 * fallback sprite, and FillEvoGroup rebuilds the evolution pips from a game constant. Clicks open
 * the popup only after SetInteractable(true), because _allowInput starts as false.
 */
namespace UI
{
	using System;
	using BELNEZA.Client;
	using static BELNEZA.Client.Consumables;
	using BELNEZA.Client.Gamedata;
	using static BELNEZA.AssetManager;
	using BELNEZA;
	using BELNEZA.Keystone.UI;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class CharacterCard : MonoBehaviour
	{
		[SerializeField] private Image _AffinityIcon;
		[SerializeField] private Image _CharacterIcon;
		[SerializeField] private TextMeshProUGUI _LevelText;
		[SerializeField] private AbilityRarityGem _RarityGem;
		[SerializeField] private TextMeshProUGUI _NameText;
		[SerializeField] private TextMeshProUGUI _DescriptionText;
		[SerializeField] private TextMeshProUGUI _MightText;
		[SerializeField] private GameObject _EvoGroup;
		[SerializeField] private Image _FrameImage;

		/// <summary>
		/// Starts false, so OnClick does nothing until SetInteractable(true) is called.
		/// </summary>
		private bool _allowInput;
		private BELNEZA.Client.Model.Character _character;

		public void Init(BELNEZA.Client.Model.Character character)
		{
			// A null character leaves the card and any previously stored _character unchanged.
			if(character == null)
			{
				return;
			}

			_character = character;
			CharacterData characterData = character.GetCharacterData();

			if(_AffinityIcon != null)
			{
				// The path ends with the affinity enum's name, so every affinity value needs a
				// sprite with that suffix.
				_AffinityIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_attack_" + characterData.AffinityType.ToString());
			}

			if(_CharacterIcon != null)
			{
				_CharacterIcon.sprite = GetCharacterIcon(characterData);
			}

			if(_LevelText != null)
			{
				_LevelText.text = character.Level.ToString();
			}

			if(_RarityGem != null)
			{
				// The gem always gets a fixed 5, whatever the character's data holds.
				_RarityGem.Init(5);
			}

			if(_NameText != null)
			{
				_NameText.text = characterData.GetLocalizedName();
			}

			if(_DescriptionText != null)
			{
				_DescriptionText.text = characterData.GetLocalizedDescription();
			}

			if(_MightText != null)
			{
				int might = GameplayUtility.CalculateActorMight(character, character.Evolution);
				// Puts a TextMeshPro inline sprite tag from the "currency" sprite asset before the
				// value, so a might of 1200 renders as the tag, a space, then 1200.
				_MightText.text = string.Format("<sprite=\"currency\" index={0}>", 3) + " " + might;
			}

			if(_EvoGroup != null)
			{
				EvolutionData data = character.GetEvolutionData();
				// A character with no evolution data hides the whole pip row instead of showing
				// empty pips.
				if(data != null)
				{
					FillEvoGroup(data);
				}
				else
				{
					_EvoGroup.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Heroes use a hero-card sprite keyed by ID. Other characters first try the model ID
		/// without "chr_", then the ID without "comp_". Any miss in either branch falls through to
		/// a fixed fallback sprite.
		/// </summary>
		private Sprite GetCharacterIcon(CharacterData charactedData)
		{
			Sprite sprite = null;
			if(CharacterData.IsHeroCharacter(charactedData.ClassType))
			{
				// Icon for the Hero
				sprite = UIManager.LoadSprite("UI/CommonIcons/HeroCards/icon_herocard_" + charactedData.ID);
			}
			else
			{
				// Icon for characters
				string charId = charactedData.ID.Contains("comp_") ? charactedData.ID.Substring(5) : charactedData.ID;
				// For example, a model ID of "chr_wolf" tries ".../icon_wolf".
				sprite = UIManager.LoadSprite("UI/CommonIcons/Characters/icon_" + charactedData.ModelID.Replace("chr_", string.Empty));

				if(sprite == null)
				{
					int result;
					// If the last character of charId is a digit, that digit is dropped before the
					// lookup, so "comp_wolf2" becomes "wolf2" and then "wolf".
					if(Int32.TryParse(charId.Substring(charId.Length-1, 1), out result))
					{
						sprite = UIManager.LoadSprite("UI/CommonIcons/Characters/icon_" + charId.Substring(0, charId.Length-1));
					}
					else
					{
						sprite = UIManager.LoadSprite("UI/CommonIcons/Characters/icon_" + charId);
					}
				}
			}

			// Both branches reach this check, so a hero with no hero-card sprite also gets the
			// fallback.
			if(sprite == null)
			{
				sprite = UIManager.LoadSprite("UI/CommonIcons/Characters/icon_spider_toxic");
			}

			return sprite;
		}

		/// <summary>
		/// Old pips are destroyed first so a repeated Init doesn't stack rows. Unity defers Destroy
		/// until the end of the frame, so the old children still exist until then.
		/// </summary>
		private void FillEvoGroup(EvolutionData data)
		{
			for(int i = _EvoGroup.transform.childCount - 1; i >= 0; i--)
			{
				Destroy(_EvoGroup.transform.GetChild(i).gameObject);
			}

			// The pip count comes from the max_character_evo constant, not from the character.
			int evoPipCount = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("max_character_evo");

			for(int i = 0; i < evoPipCount; i++)
			{
				GameObject evoPip = UIManager.LoadPrefab("UI/8.0_Character/IconEvo");
				evoPip.transform.SetParent(_EvoGroup.transform, false);

				// Only pips whose index is greater than Level hide their upgrade mark. With Level
				// 2 and 5 pips, pips 0–2 stay lit and pips 3–4 are hidden.
				if(i > data.Level)
				{
					evoPip.transform.Find("IconUpgradePip").gameObject.SetActive(false);
				}
			}
		}

		public void SetInteractable(bool interactable)
		{
			_allowInput = interactable;
		}

		/// <summary>
		/// Opens the enemy info popup on the popup layer and gives it the stored character. Does
		/// nothing before Init or while input is off.
		/// </summary>
		public void OnClick()
		{
			if(_character != null && _allowInput)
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

		/// <summary>
		/// Loads the shimmer shader asynchronously and keeps it in PERMANENT storage. When it
		/// arrives, the frame gets a new Material with the UI_SHIMMER_SOLID keyword, and each
		/// successful load creates another Material.
		/// </summary>
		public void SetShimmer()
		{
			if(_FrameImage != null)
			{
				AssetManager.Instance.LoadAsset("shaders_bundle/belneza_ui_shimmer.shader", 
					(obj) =>
					{
						if(obj != null)
						{
							Shader shader = obj as Shader;
							if(shader != null)
							{
								Material material = new Material(shader);
								if(material != null)
								{
									_FrameImage.material = material;
									_FrameImage.material.EnableKeyword("UI_SHIMMER_SOLID");
								}
							}
						}
					}, AssetStorage.PERMANENT);
			}
		}
	}
}
