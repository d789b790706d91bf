using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace UI
{
	// Token: 0x020003E7 RID: 999
	public class GuildBadgeCell : ScrollViewCell
	{
		// Token: 0x06003202 RID: 12802 RVA: 0x0014ACD0 File Offset: 0x001490D0
		public void Init(string iconId, Action<string> onClickBadge)
		{
			this._iconId = iconId;
			this._onClickBadge = onClickBadge;

			if(this._Icon != null)
			{
				// The icon id is used directly as the sprite path under GuildIcons.
				Sprite iconSprite = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + iconId, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
				// If the load fails, the sprite already on the icon is kept.
				if(iconSprite != null)
				{
					this._Icon.sprite = iconSprite;
				}
			}
		}

		// Token: 0x06003203 RID: 12803 RVA: 0x0014AD28 File Offset: 0x00149128
		public string GetIconId()
		{
			return this._iconId;
		}

		// Token: 0x06003204 RID: 12804 RVA: 0x0014AD30 File Offset: 0x00149130
		public void OnClickBadge()
		{
			if(this._onClickBadge != null)
			{
				// Passes back the id given at Init, so the handler knows which badge was chosen.
				this._onClickBadge(this._iconId);
			}
		}

		// Token: 0x04003479 RID: 13433
		[SerializeField]
		private Image _Icon;

		// Token: 0x0400347A RID: 13434
		private Action<string> _onClickBadge;

		// Token: 0x0400347B RID: 13435
		private string _iconId;
	}
}
