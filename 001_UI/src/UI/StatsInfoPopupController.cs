/*
 * Popup that lists the selected character's stats in a scroll view, reading the list once in
 * Awake. SetCell derives the icon path and localization keys from each stat's uppercased
 * description: "speed" gives "icon_stat_SPEED", "ID_STAT_SPEED" and "ID_STAT_SPEED_DESC". Every
 * row uses the same cell prefab.
 */
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class StatsInfoPopupController : WindowController, IScrollViewDelegate
	{
		public ScrollView StatsScrollView;

		private List<StatInfo> _stats = new List<StatInfo>();

		protected override void Awake()
		{
			base.Awake();
			StatsScrollView.Delegate = this;
			_stats = CharacterManager.Instance.SelectedCharacter.GetStatData().GetStatInfoList();
		}

		public int CellCount()
		{
			return _stats.Count;
		}

		public string GetCellPath(int index)
		{
			return "UI/8.0_Character/AttributesCell";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			string text = _stats[index].Description.ToUpper();
			// The cell must have children named Icon, Name and Description; the null checks only
			// cover a missing component, not a missing child.
			Image component = cell.transform.Find("Icon").GetComponent<Image>();
			if (component != null)
			{
				component.sprite = UIManager.LoadSprite("UI/CommonIcons/Stats/icon_stat_" + text, false, AssetStorage.TEMPORARY);
			}
			TMPro.TextMeshProUGUI component2 = cell.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>();
			if (component2 != null)
			{
				component2.text = LocalizationManager.Instance.Localize("ID_STAT_" + text);
			}
			TMPro.TextMeshProUGUI component3 = cell.transform.Find("Description").GetComponent<TMPro.TextMeshProUGUI>();
			if (component3 != null)
			{
				component3.text = LocalizationManager.Instance.Localize("ID_STAT_" + text + "_DESC");
			}
		}
	}
}
