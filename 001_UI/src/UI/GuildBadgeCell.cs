/*
 * Scroll cell for one guild badge choice: it loads the badge sprite by icon ID and returns that ID
 * through a callback when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class GuildBadgeCell : ScrollViewCell
	{
		public void Init(string iconId, Action<string> onClickBadge)
		{
			this._iconId = iconId;
			this._onClickBadge = onClickBadge;

			if(this._Icon != null)
			{
				Sprite iconSprite = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + iconId, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
				// If the sprite fails to load, the cell keeps whatever sprite it already showed.
				if(iconSprite != null)
				{
					this._Icon.sprite = iconSprite;
				}
			}
		}

		public string GetIconId()
		{
			return this._iconId;
		}

		public void OnClickBadge()
		{
			if(this._onClickBadge != null)
			{
				this._onClickBadge(this._iconId);
			}
		}

		[SerializeField]
		private Image _Icon;

		private Action<string> _onClickBadge;

		private string _iconId;
	}
}
