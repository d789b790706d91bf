/*
 * Drives one gem-type tab button: it holds the gem it stands for, shows an optional craftable
 * notification, loads the type icon and reports clicks to the owner. The owner passes a selection
 * callback in Init. On click the button invokes that callback and then switches itself to the
 * glowing state. ToggleSelected is also called from outside to clear or set the highlight on every
 * tab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;

namespace UI
{
	public class GemButtonController : MonoBehaviour
	{
		public GemData GemData
		{
			get
			{
				return this._gemData;
			}
		}

		public void Init(GemData gem, Action<GemData> onSelect, bool showCraftableNotification = true)
		{
			this._gemData = gem;
			this._onSelect = onSelect;

			if(this.NotificationWidget != null)
			{
				if(showCraftableNotification)
				{
					this.NotificationWidget.gameObject.SetActive(true);
					this.NotificationWidget.SetType(gem.Type);
				}
				else
				{
					this.NotificationWidget.gameObject.SetActive(false);
				}
			}

			if(gem != null) {
				// The icon path comes from the lower-cased gem type; a type "Red" loads
				// "UI/CommonIcons/Gems/icon_red".
				this.Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Gems/icon_" + gem.Type.ToLower(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			}
		}

		/// <summary>
		/// Nothing happens before Init provides a callback. The button only lights itself; turning
		/// other tabs off is left to whatever the callback does.
		/// </summary>
		public void OnClick()
		{
			if (this._onSelect != null)
			{
				this._onSelect(this._gemData);
				this.ToggleSelected(true);
			}
		}

		public void ToggleSelected(bool selected)
		{
			if(selected)
			{
				this.ButtonBase.SetState(ButtonState.GLOW);
			}
			else
			{
				this.ButtonBase.SetState(ButtonState.IDLE);
			}
		}

		public Image Icon;

		public ButtonBaseController ButtonBase;

		public NotificationsGemsController NotificationWidget;

		private Action<GemData> _onSelect;

		private GemData _gemData;
	}
}
