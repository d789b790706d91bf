/*
 * Runs the gem crafting window. Start creates one tab per tier-1 gem and may start a gem-crafting
 * tutorial step. It then selects the type of the first gem in gamedata. Selecting a type fills
 * `_gemCraftList` with every gem of that type in reverse gamedata order, redraws the scroll view
 * and selects one gem. Selecting a gem updates the detail panel, the recipe list and the craft
 * button state. Crafting checks soft currency, offers an upsell when short, and after a successful
 * server reply refreshes the view and plays the reward effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class GemCraftController : WindowController, IScrollViewDelegate
	{
        private const string GEM_CRAFT_FTE_PREFIX = "fte_gemcraft";

		protected override void Awake()
		{
			base.Awake();

			this.ScrollView.Delegate = this;
		}

		protected override void Start()
		{
			base.Start();

			// Only tier-1 gems get a tab. The tab's callback receives that gem, and SelectGemType
			// matches on its type.
			foreach(GemData gemData in GamedataManager.Instance.Gamedata.Gems.Items)
			{
				// Only worry about first tier
				if(gemData.Tier == 1)
				{
					GameObject btnGem = UIManager.LoadPrefab(PREFAB_PATH + "BtnGemMenu", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
					btnGem.transform.SetParent(this.GemTabContainer, false);
					GemButtonController gemButton = btnGem.GetComponent<GemButtonController>();
					gemButton.Init(gemData, new Action<GemData>(this.SelectGemType));
					this._gemButtonControllers.Add(gemButton);
				}
			}

			// A tutorial step is looked up first with the flag false. Only if none is found is it
			// looked up again with the flag true.
			if(Setup.FTEEnabled)
			{
				string fte = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE(GEM_CRAFT_FTE_PREFIX, false);
				if(!string.IsNullOrEmpty(fte)) {
					BELNEZA.FTE.FtueManager.Instance.StartFTE(fte);
				}
				else {
					fte = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE(GEM_CRAFT_FTE_PREFIX, true);
					if(!string.IsNullOrEmpty(fte)) {
						BELNEZA.FTE.FtueManager.Instance.StartFTE(fte);
					}
				}
			}

			this.SelectGemType(GamedataManager.Instance.Gamedata.Gems.Items[0]);
		}

		/// <summary>
		/// The button state is decided in priority order: a level lock first, then missing
		/// ingredients, then craftable with a cost label. A positive Upcost uses the priced label;
		/// zero or less uses the plain one. Passing null as the cell deselects every registered
		/// cell. The clicked cell passes itself so that it stays selected.
		/// </summary>
		public void SelectGem(GemData gem, GemCraftCellController craftCellController = null)
		{
			this._selectedGem = gem;

			this.SelectedGemName.text = gem.GetLocalizedName();
			this.SelectedGemImage.sprite = UIManager.LoadSprite(gem.GetIcon(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			this.SelectedGemStats.text = gem.GetLocalizedDescription();

			// The recipe list must be reinitialised before HasEnoughRecipes, because that check
			// reads the items set here.
			this.RecipeScrollView.Init(Consumables.GetRewardConsumables(gem.RequiredItems));
			bool enoughRecipes = this.RecipeScrollView.HasEnoughRecipes();

			if(gem.RequiredLevel > ClientManager.Instance.UserStat.Level)
			{
				this.CraftButton.SetState(ButtonState.DISABLED);
				this.CraftCost.text = string.Format(LocalizationManager.Instance.Localize("ID_5_3_UNLOCK_DESCRIPTION"), gem.RequiredLevel);
			}
			else if(!enoughRecipes)
			{
				this.CraftButton.SetState(ButtonState.DISABLED);
				this.CraftCost.text = LocalizationManager.Instance.Localize("ID_15_1_NOT_ENOUGH_GEMS");
			}
			else
			{
				this.CraftButton.SetState(ButtonState.IDLE);

				if(gem.Upcost > 0)
				{
					this.CraftCost.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_CRAFTGEM"), gem.Upcost);
				}
				else
				{
					this.CraftCost.text = LocalizationManager.Instance.Localize("ID_BUTTON_CRAFT");
				}
			}

			// Deselect all gem cell controllers except the one selected
			for(int i = 0; i < this._cellControllers.Count; i++)
			{
				if(this._cellControllers[i] == craftCellController)
				{
					continue;
				}

				this._cellControllers[i].SetSelected(false);
			}
		}

		/// <summary>
		/// Returns early when the list already holds this type, so clicking the active tab does not
		/// reset the scroll position.
		/// </summary>
		public void SelectGemType(GemData gemType)
		{
			if(this._gemCraftList.Count > 0 && this._gemCraftList[0].Type.Equals(gemType.Type))
			{
				return;
			}

			this._gemCraftList.Clear();

			int indexToScroll = 0;
			for(int i = 0; i < GamedataManager.Instance.Gamedata.Gems.Items.Count; i++)
			{
				GemData gemData = GamedataManager.Instance.Gamedata.Gems.Items[i];
				if(gemData.Type.Equals(gemType.Type))
				{
					this._gemCraftList.Add(gemData);

					// find the index of the highest tier we can use
					if(gemData.RequiredLevel <= ClientManager.Instance.UserStat.Level)
					{
						// store for later - needs to be reversed
						indexToScroll = this._gemCraftList.Count - 1;
					}
				}
			}

			// reverse and scroll
			this._gemCraftList.Reverse();
			indexToScroll = this._gemCraftList.Count - 1 - indexToScroll;

			// During a tutorial, the view always targets the last list entry, which is the first
			// gem of that type in gamedata order.
			if(BELNEZA.FTE.FtueManager.Instance.InTutorial)
			{
				indexToScroll = this._gemCraftList.Count - 1;
			}

			this.ScrollView.SetDirty();
			this.ScrollView.ScrollToIndex(indexToScroll, false);
			
			for(int i = 0; i < this._gemButtonControllers.Count; i++)
			{
				if(this._gemButtonControllers[i].GemData.Type.Equals(gemType.Type))
				{
					this._gemButtonControllers[i].ToggleSelected(true);
				}
				else
				{
					this._gemButtonControllers[i].ToggleSelected(false);
				}
			}

			// Called with no cell, so every registered cell is first deselected. SetCell then
			// re-marks the cell whose gem matches `_selectedGem`.
			this.SelectGem(this._gemCraftList[indexToScroll], null);
		}	

		/// <summary>
		/// Switches to character management on the Gems tab and records the current mode and its
		/// data. This window closes in the mode-change callback.
		/// </summary>
		public void OnEquipGem()
		{
			CharacterManagementMode.Config config = new CharacterManagementMode.Config();
			config.PrevModeType = GameModeManager.Instance.CurrentModeType;
			config.PrevModeData = GameModeManager.Instance.CurrentModeData;
			config.TabToOpen = CharacterManagementController.Tabs.Gems;

			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CharacterManagementMode, config, delegate()
			{
				this.Close();
			}, false);
		}

		/// <summary>
		/// When soft currency is short, the upsell popup receives the cost and CraftGem as its
		/// continuation, so the craft proceeds only through that popup.
		/// </summary>
		public void OnCraftGem()
		{
			if(ClientManager.Instance.UserStat.SoftCurrency >= this._selectedGem.Upcost)
			{
				this.CraftGem();
			}
			else
			{
				UpsellPopupController upsellPopup = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
				upsellPopup.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, this._selectedGem.Upcost, new Action(this.CraftGem));
			}
		}

		private void CraftGem()
		{
			WindowsManager.ShowThrobber("default_throbber", true);

			// Asks the inventory for one craft of the selected gem. The throbber stays up until
			// the response callback runs.
			InventoryManager.Instance.CraftGem(this._selectedGem.ID, 1, delegate(ResponseError response)
			{
				// The callback refreshes and plays the effects only when the response carries no
				// error.
				WindowsManager.HideThrobber("default_throbber", true);

				if(response != null)
				{
					return;
				}

				// Refresh the craft widget - refresh the cell current selected to
				// stay scrolled at that point
				this.SelectGem(this._selectedGem, null);
				this.ScrollView.SetDirty();

				this.ShowCalloutText(this._selectedGem.GetLocalizedName());
				this.FXController.PlayEC();
				AudioManager.Instance.PlayFromAudioBank("ui_fx_player_levelup_open");

				// Scrolls to the crafted gem's position. If its ID is not in the list, it falls
				// back to the last entry.
				int indexToScroll = this._gemCraftList.Count - 1;
				for(int i = 0; i < this._gemCraftList.Count; i++)
				{
					if(this._gemCraftList[i].ID.Equals(this._selectedGem.ID))
					{
						indexToScroll = i;
						break;
					}
				}
				
				this.ScrollView.ScrollToIndex(indexToScroll, true);
			});
		}

		/// <summary>
		/// The callout is skipped entirely without an animator. The text is optional and reads "+1
		/// " followed by the gem name.
		/// </summary>
		private void ShowCalloutText(string craftedGem)
		{
			if(this.CalloutAnimator != null)
			{
				if(this.CalloutText != null)
				{
					this.CalloutText.text = "+1 " + craftedGem;
				}

				this.CalloutAnimator.SetTrigger("Play");
			}
		}

		public int CellCount()
		{
			if(this._gemCraftList == null)
			{
				return 0;
			}
			return this._gemCraftList.Count;
		}

		public string GetCellPath(int index)
		{
			return PREFAB_PATH + "GemCraftCell";
		}

		/// <summary>
		/// Cells are registered once so SelectGem can deselect them later. Init resets a reused
		/// cell to unselected, so the current selection is marked again here.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			if(this._gemCraftList != null)
			{
				GemCraftCellController gemCraftCell = cell.GetComponent<GemCraftCellController>();
				gemCraftCell.Init(this._gemCraftList[index], this);
				if(!this._cellControllers.Contains(gemCraftCell))
				{
					this._cellControllers.Add(gemCraftCell);
				}

				if (this._gemCraftList[index].ID.Equals(this._selectedGem.ID))
				{
					gemCraftCell.SetSelected(true);
				}
			}
		}

		private const string PREFAB_PATH = "UI/15.0_Gem_Crafting/";

		public Transform GemTabContainer;

		public Transform GemCraftContainer;

		public Image SelectedGemImage;

		public TextMeshProUGUI SelectedGemName;

		public TextMeshProUGUI SelectedGemStats;

		public ButtonBaseController CraftButton;

		public TextMeshProUGUI CraftCost;

		public ScrollView ScrollView;

		public Animator CalloutAnimator;

		public TextMeshProUGUI CalloutText;

		public GemCraftRecipeController RecipeScrollView;

		public FXUIController FXController;

		private GemData _selectedGem;

		/// <summary>
		/// Gems of the active type, ordered from the last gamedata entry to the first. Both the
		/// scroll view and the scroll-index calculations read it.
		/// </summary>
		private List<GemData> _gemCraftList = new List<GemData>();

		private List<GemCraftCellController> _cellControllers = new List<GemCraftCellController>();

        private List<GemButtonController> _gemButtonControllers = new List<GemButtonController>();
	}
}
