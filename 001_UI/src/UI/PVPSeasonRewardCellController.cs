/*
 * Fills one leaderboard reward row. It clears every reward container and places one item widget
 * for each season reward in the container with the same index. It shows a place icon for a single
 * position of 3 or less. It writes the position label as one number, a range or an open-ended
 * value.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using Gamedata = BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;

namespace UI
{
	public class PVPSeasonRewardCellController : ScrollViewCell
	{
		[AUTOFILL]
		public Image PositionIcon;

		[AUTOFILL]
		public TextMeshProUGUI PositionText;

		public List<Transform> RewardContainers;

		public void Init(RainbowRoadRewardsController.Config config)
		{
			// Unity's Destroy takes effect at the end of the frame, so childCount stays the same
			// during this loop and indexing by j visits every old child.
			for (int i = 0; i < RewardContainers.Count; i++)
			{
				for (int j = 0; j < RewardContainers[i].childCount; j++)
				{
					Destroy(RewardContainers[i].GetChild(j).gameObject);
				}
			}
			for (int k = 0; k < config.SeasonRewards.Count; k++)
			{
				// Reward k always goes to container k; rewards past the last container are logged
				// and skipped.
				if (k > RewardContainers.Count - 1)
				{
					Debug.LogError("More rewards than available containers.");
					continue;
				}
				Gamedata.IConsumable consumable = Consumables.FindItemByKey(config.SeasonRewards[k].Key);
				// A reward whose key is not found gets no widget, and its container's active state
				// is left unchanged.
				if (consumable == null)
				{
					continue;
				}
				GameObject itemObject = UIManager.LoadPrefab("UI/Widgets/ItemCellWidget", true, true, AssetStorage.TEMPORARY);
				itemObject.transform.SetParent(RewardContainers[k], false);
				// A container is activated only when it receives an item.
				RewardContainers[k].gameObject.SetActive(value: true);
				RectTransform rectTransform = itemObject.GetComponent<RectTransform>();
				// Stretch anchors with zero offsets make the widget fill its container.
				if (rectTransform != null)
				{
					rectTransform.anchorMin = Vector2.zero;
					rectTransform.anchorMax = Vector2.one;
					rectTransform.offsetMin = Vector2.zero;
					rectTransform.offsetMax = Vector2.zero;
				}
				ItemCellWidgetController itemCell = itemObject.GetComponent<ItemCellWidgetController>();
				if (itemCell != null)
				{
					itemCell.Init(consumable, config.SeasonRewards[k].GetValue(), true, false);
				}
			}
			// Level 2 with LevelTo 2, for example, loads icon_leaderboard_place_2. If the sprite
			// fails to load, the icon keeps its previous state.
			if (config.Level <= 3 && config.Level == config.LevelTo)
			{
				Sprite sprite = UIManager.LoadSprite("UI/CommonIcons/LeaderboardIcons/icon_leaderboard_place_" + config.Level, false, AssetStorage.TEMPORARY);
				if (sprite != null)
				{
					PositionIcon.sprite = sprite;
					PositionIcon.gameObject.SetActive(value: true);
				}
			}
			else
			{
				PositionIcon.gameObject.SetActive(value: false);
			}
			// A label shows a range only when LevelTo exceeds Level; otherwise it shows just
			// Level.
			if (config.LevelTo > config.Level)
			{
				if (config.IsTrophyReward)
				{
					if (config.LastCell)
					{
						// Trophy values of 1000 or more round up to thousands: Level 1500 gives
						// Math.Ceiling(1.5) = 2, so the label is "2K+".
						PositionText.text = ((config.Level >= 1000) ? (Math.Ceiling((float)config.Level / 1000f) + "K") : (config.Level + string.Empty)) + "+";
					}
					else
					{
						// Level 500 with LevelTo 1500 gives "500 - 2K".
						PositionText.text = ((config.Level >= 1000) ? (Math.Ceiling((float)config.Level / 1000f) + "K") : (config.Level + string.Empty)) + " - " + ((config.LevelTo >= 1000) ? (Math.Ceiling((float)config.LevelTo / 1000f) + "K") : (config.LevelTo + string.Empty));
					}
				}
				else if (config.LastCell)
				{
					// Non-trophy rewards show raw numbers, such as "50+" for the last cell.
					PositionText.text = config.Level + "+";
				}
				else
				{
					PositionText.text = config.Level + " - " + config.LevelTo;
				}
			}
			else
			{
				PositionText.text = config.Level.ToString();
			}
		}
	}
}
