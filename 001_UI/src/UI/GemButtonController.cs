using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;

namespace UI
{
	// Token: 0x020002DA RID: 730
	public class GemButtonController : MonoBehaviour
	{
		// Token: 0x17000170 RID: 368
		// (get) Token: 0x06002C00 RID: 11264 RVA: 0x00121B80 File Offset: 0x0011FF80
		public GemData GemData
		{
			get
			{
				return this._gemData;
			}
		}

		// Token: 0x06002C01 RID: 11265 RVA: 0x00121B88 File Offset: 0x0011FF88
		public void Init(GemData gem, Action<GemData> onSelect, bool showCraftableNotification = true)
		{
			this._gemData = gem;
			this._onSelect = onSelect;

			// The notification widget is optional. When it is shown it is typed by the gem's type.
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

			// Null is checked here only for the icon. The notification branch above already reads
			// gem.Type.
			if(gem != null) {
				// The icon path uses the lower-cased gem type. For example type "Ruby" loads
				// "icon_ruby".
				this.Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Gems/icon_" + gem.Type.ToLower(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			}
		}

		// Token: 0x06002C02 RID: 11266 RVA: 0x00121C39 File Offset: 0x00120039
		public void OnClick()
		{
			// The button glows only when a selection handler is set.
			if (this._onSelect != null)
			{
				this._onSelect(this._gemData);
				this.ToggleSelected(true);
			}
		}

		// Token: 0x06002C03 RID: 11267 RVA: 0x00121C57 File Offset: 0x00120057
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

		// Token: 0x04002B6B RID: 11115
		public Image Icon;

		// Token: 0x04002B6C RID: 11116
		public ButtonBaseController ButtonBase;

		// Token: 0x04002B6D RID: 11117
		public NotificationsGemsController NotificationWidget;

		// Token: 0x04002B6E RID: 11118
		private Action<GemData> _onSelect;

		// Token: 0x04002B6F RID: 11119
		private GemData _gemData;
	}
}
