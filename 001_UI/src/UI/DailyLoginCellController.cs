/*
 * Displays one day of a daily login reward in a scroll view. Init takes a Config and sets the day
 * label, the first reward item, the check mark for claimed and the glow for claimable, then plays
 * one of three animation clips. Claim switches an already shown cell to the claimed look without a
 * new Config, and OnClick opens an item view for the displayed item.
 */
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class DailyLoginCellController : ScrollViewCell
	{
		[SerializeField]
		private TMPro.TextMeshProUGUI _DayText = null;

		[SerializeField]
		private ItemCellWidgetController _ItemCell = null;

		[SerializeField]
		private GameObject _Glow = null;
		[SerializeField]
		private GameObject _CheckMark = null;

		// Animation
		[SerializeField]
		private Animation _WidgetAnimation = null;

		private const string CLIP_WIDGET_STATE_DEFAULT = "DailyLoginWidget_Default";
		private const string CLIP_WIDGET_STATE_SPECIAL = "DailyLoginWidget_Special";
		private const string CLIP_WIDGET_STATE_CLAIMED = "DailyLoginWidget_Claimed";

		/// <summary>
		/// Settings read once by Init; Claimed and Claimable drive separate indicators, so both can
		/// be shown at once.
		/// </summary>
		public class Config
		{
			public int Day = 0;
			public List<IConsumable> Items = null;
			public bool SpecialBorder = false;
			public bool Claimed = false;
			public bool Claimable = false;
		}

		public void Init(Config cellConfig)
		{
			if (this._DayText != null)
			{
				// The Day number fills the {0} placeholder of the localized format string.
				this._DayText.text = string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_DAY"), cellConfig.Day);
			}

			// Only the first item is shown; a null or empty list leaves the item cell as it was.
			if (this._ItemCell != null && cellConfig.Items != null && cellConfig.Items.Count > 0)
			{
				this._ItemCell.Init(cellConfig.Items[0], -1, true, false);
			}

			// Update Claimed
			if (this._CheckMark != null)
			{
				this._CheckMark.SetActive(cellConfig.Claimed);
			}
			// Update Claimable
			if (this._Glow != null)
			{
				this._Glow.SetActive(cellConfig.Claimable);
			}

			if (this._WidgetAnimation != null)
			{
				// Claimed takes priority over SpecialBorder, so a claimed special day plays the
				// claimed clip.
				if (cellConfig.Claimed)
				{
					this._WidgetAnimation.Play(CLIP_WIDGET_STATE_CLAIMED);
				}
				else
				{
					if (cellConfig.SpecialBorder)
					{
						this._WidgetAnimation.Play(CLIP_WIDGET_STATE_SPECIAL);
					}
					else
					{
						this._WidgetAnimation.Play(CLIP_WIDGET_STATE_DEFAULT);
					}
				}
			}
		}

		public void Claim()
		{
			if (this._CheckMark != null)
			{
				this._CheckMark.SetActive(true);
			}
			// Glow off
			if (this._Glow != null)
			{
				this._Glow.SetActive(false);
			}
			this._WidgetAnimation.Play(CLIP_WIDGET_STATE_CLAIMED);
		}

		/// <summary>
		/// This gets called when the user clicks the daily login cell.
		/// </summary>
		public void OnClick()
		{
			if (this._ItemCell != null) 
			{
				GameObject go = WindowsManager.Instance.OpenWindow("UI/0.0_Global/0.4.2_ItemView", UILayer.POPUP);
				if (go != null)
				{
					ItemViewController viewItem = go.GetComponent<ItemViewController>();
					if (viewItem != null && this._ItemCell != null)
					{
						// The item comes from the item cell, so it is whatever the last Init with
						// a non-empty item list set.
						viewItem.Init(this._ItemCell.Item, true, true);
					}
				}
			}
		}
	}
}
