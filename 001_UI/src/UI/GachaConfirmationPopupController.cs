/*
 * Shows a purchase confirmation for a gacha product: a buy button labelled with the price, an
 * optional description and drop count, and a scroll list of what the product can contain. Init
 * must run first: it stores the product, data and purchase callback, sets up the embedded gacha
 * widget, then picks one of two list modes. If the catalog data yields product contents, the list
 * shows those entries directly. Otherwise GetDropTypeCount builds summary rows of currency ranges
 * and card counts by rarity. The IScrollViewDelegate methods check the same
 * `_usingProductContents` flag to choose the row count, prefab and cell setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using TMPro;
using BELNEZA.Events;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using Types = BELNEZA.Client.Consumables.Types;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class GachaConfirmationPopupController : WindowController, IScrollViewDelegate
	{
		private void Awake()
		{
			base.Awake();
			// The scroll view asks this popup for its rows through CellCount, GetCellPath and
			// SetCell.
			this._ContentsScrollView.Delegate = this;
		}

		/// <summary>
		/// `_contents` is replaced by the lookup result. When that result is null, the popup falls
		/// back to the drop-summary rows built from `FeaturedItems`.
		/// </summary>
		public void Init(Product gachaProduct, CatalogData data, Action onPurchase, NewGachaController gachaController, List<Product> products)
		{
			this._contents = ProductContents.GetProductContents(gachaProduct.GetCatalogData().ProductContents);
			this._product = gachaProduct;
            this._data = data;
			this._onPurchase = onPurchase;
			this._GachaWidget.Init(this._data, gachaController);
			if (this._contents != null)
			{
				this._usingProductContents = true;
			}
			else
			{
				this.GetDropTypeCount();
			}
			this.SetupPopup();
		}

		/// <summary>
		/// For soft and hard currency, the price is shown as a TextMeshPro sprite tag for the
		/// currency icon (index 0 or 2) followed by the raw price. Any other currency type is
		/// formatted by ProductsManager. Either string is then placed into the localized "buy with"
		/// format.
		/// </summary>
		private void SetupPopup()
		{
			string str = string.Empty;
			switch ((Types)this._product.CurrencyType)
			{
			case Types.SoftCurrency:
				str = "<sprite=\"currency\" index=0>" + this._product.Price;
				break;
			case Types.HardCurrency:
				str = "<sprite=\"currency\" index=2>" + this._product.Price;
				break;
			default:
				str = ProductsManager.Instance.FormatPrice(this._product);
				break;
			}
			str = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), str);
			this._ButtonText.text = str;
			// The description and drop-count labels are optional in the prefab, so each is filled
			// only when it is assigned.
			if (this._ProductInfoText != null)
			{
				this._ProductInfoText.text = this._product.GetCatalogData().GetLocalizedDesc();
			}

			if (this._DropAmount != null)
			{
				this._DropAmount.text = this._product.TotalDrops.ToString();
			}
		}

		/// <summary>
		/// Builds the odds page address next to the gamedata address. Everything after the last '/'
		/// is replaced by a locale-specific page, and the product ID is used as the anchor. For
		/// example, a gamedata path "a/b/data" with locale "en" gives
		/// "a/b/probability_loc_en.html#" followed by the product ID.
		/// </summary>
		public void OnClickProbability()
		{
			if (ClientManager.Instance != null)
			{
				string text = GamedataManager.Instance.gdUrl;
				string locale = LocalizationManager.Locale;
				string rewardsUrl = text.Substring(0, text.LastIndexOf('/')) + "/probability_loc_" + locale + ".html#" + this._product.ID;
				Application.OpenURL(rewardsUrl);
			}
		}

		/// <summary>
		/// Turns the featured items into summary rows. Ability and companion drops are added into
		/// one total per rarity value. Soft and hard currency quantities are collected so each can
		/// be shown as a single min-max range. Other consumable types are ignored.
		/// </summary>
		private void GetDropTypeCount()
		{
			Dictionary<int, int> cardsByRarity = new Dictionary<int, int>();
			List<int> softAmounts = new List<int>();
			List<int> hardAmounts = new List<int>();
			for (int i = 0; i < this._product.FeaturedItems.Count; i++)
			{
				ProductDrop productDrop = this._product.FeaturedItems[i];
				switch (productDrop.ConsumableType())
				{
				case Types.Ability:
				{
					AbilityData abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(productDrop.GetID());
					if (cardsByRarity.ContainsKey(abilityData.Rarity))
					{
						cardsByRarity[abilityData.Rarity] += productDrop.GetQuantity();
					}
					else
					{
						cardsByRarity.Add(abilityData.Rarity, productDrop.GetQuantity());
					}
					break;
				}
				case Types.Companion:
				{
					CompanionData companionData = GamedataManager.Instance.Gamedata.Companions.FindByPK(productDrop.GetID());
					if (cardsByRarity.ContainsKey(companionData.Rarity))
					{
						cardsByRarity[companionData.Rarity] += productDrop.GetQuantity();
					}
					else
					{
						cardsByRarity.Add(companionData.Rarity, productDrop.GetQuantity());
					}
					break;
				}
				case Types.SoftCurrency:
					softAmounts.Add(productDrop.GetQuantity());
					break;
				case Types.HardCurrency:
					hardAmounts.Add(productDrop.GetQuantity());
					break;
				}
			}
			// Sorting puts the smallest quantity first and the largest last, so the range needs no
			// separate search. For example, amounts 200, 50 and 100 give "50-200".
			if (softAmounts.Count > 0)
			{
				softAmounts.Sort();
				int minCurrency = softAmounts[0];
				int maxCurrency = softAmounts[softAmounts.Count - 1];
				// Currency rows use rarity -1, so the final sort by rarity puts them ahead of card
				// rows with non-negative rarities.
				ChestAmountContentsCell.Config item = new ChestAmountContentsCell.Config
				{
					ConsumableType = Types.SoftCurrency,
					Rarity = -1,
					Title = LocalizationManager.Instance.Localize("ID_17_5_ESSENCEAMOUNT"),
					Amount = this.FormatCurrencyAmount(minCurrency, maxCurrency)
				};
				this._dropConfigs.Add(item);
			}
			if (hardAmounts.Count > 0)
			{
				hardAmounts.Sort();
				int minHardCurrency = hardAmounts[0];
				int maxHardCurrency = hardAmounts[hardAmounts.Count - 1];
				ChestAmountContentsCell.Config item2 = new ChestAmountContentsCell.Config
				{
					ConsumableType = Types.HardCurrency,
					Rarity = -1,
					Title = LocalizationManager.Instance.Localize("ID_17_5_EMERALD_AMOUNT"),
					Amount = this.FormatCurrencyAmount(minHardCurrency, maxHardCurrency)
				};
				this._dropConfigs.Add(item2);
			}
			string rarityFormat = LocalizationManager.Instance.Localize("ID_17_5_MIN_RARITY_CARD_AMOUNT");
			// Each rarity becomes one row, typed as Ability even when its count includes
			// companions. For example, two rare abilities ×1 and one rare companion ×3 give a
			// single row "x5".
			foreach (int rarity in cardsByRarity.Keys)
			{
				ChestAmountContentsCell.Config item3 = new ChestAmountContentsCell.Config
				{
					ConsumableType = Types.Ability,
					Rarity = rarity,
					Title = string.Format(rarityFormat, AbilityUIHelper.GetLocalizedRarity(rarity, ICardType.ABILITY)),
					Amount = "x" + cardsByRarity[rarity]
				};
				this._dropConfigs.Add(item3);
			}
			// Rows are ordered by rarity only, and SetDirty makes the scroll view rebuild from the
			// new list.
			this._dropConfigs.Sort((ChestAmountContentsCell.Config x, ChestAmountContentsCell.Config y) => x.Rarity.CompareTo(y.Rarity));
			this._ContentsScrollView.SetDirty();
		}

		/// <summary>
		/// Returns one number when both ends match (100 and 100 gives "100") and a dashed range
		/// otherwise (50 and 200 gives "50-200").
		/// </summary>
		private string FormatCurrencyAmount(int minCurrency, int maxCurrency)
		{
			string result = string.Empty;
			if (minCurrency == maxCurrency)
			{
				result = minCurrency.ToString();
			}
			else
			{
				result = minCurrency + "-" + maxCurrency;
			}
			return result;
		}

		/// <summary>
		/// The popup closes only after a purchase callback has been invoked. With no callback,
		/// clicking does nothing and the popup stays open.
		/// </summary>
		public void OnClickBuy()
		{
			if (this._onPurchase != null)
			{
				this._onPurchase();
				this.Close();
			}
		}

		public int CellCount()
		{
			if (this._usingProductContents)
			{
				return this._contents.Count;
			}
			return this._dropConfigs.Count;
		}

		public string GetCellPath(int index)
		{
			if (this._usingProductContents)
			{
				return "UI/9.0_Store/GachaBundleCell";
			}
			return "UI/17.0_DailyPvp/ChestAmountContents";
		}

		/// <summary>
		/// The cell component is looked up according to the current mode. A cell without the
		/// expected component is left unchanged.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
            if (this._usingProductContents)
            {
                ProductContentsCellController component = cell.GetComponent<ProductContentsCellController>();
                if (component != null)
                {
                    component.Init(this._contents[index]);
                }
            }
            else
            {
				ChestAmountContentsCell component = cell.GetComponent<ChestAmountContentsCell>();
				if (component != null)
				{
					component.Init(this._dropConfigs[index]);
				}
            }
		}

		[SerializeField]
		protected NewGachaWidgetController _GachaWidget;

		[SerializeField]
		protected TextMeshProUGUI _ButtonText;

		[SerializeField]
		private ScrollView _ContentsScrollView;

		[SerializeField]
		private TextMeshProUGUI _ProductInfoText;

		[SerializeField]
		private TextMeshProUGUI _DropAmount;

		private Product _product;

		private CatalogData _data;

		private Action _onPurchase;

		/// <summary>
		/// Set once in Init and used by all three delegate methods to decide which list backs the
		/// scroll view.
		/// </summary>
		private bool _usingProductContents;

		/// <summary>
		/// Summary rows built by GetDropTypeCount. They are used only when no product contents were
		/// found.
		/// </summary>
		private List<ChestAmountContentsCell.Config> _dropConfigs = new List<ChestAmountContentsCell.Config>();

		private List<ProductContents> _contents = new List<ProductContents>();
	}
}
