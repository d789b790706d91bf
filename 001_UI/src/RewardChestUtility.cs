/*
 * Builds reward chest objects through chained asynchronous asset loads and maps chest names to
 * reveal-effect keys. The clickable chest loads its controller prefab, then the model prefab named
 * by the chest. It then preloads the treasure-opening prefab before handing back the controller.
 * The auto-open chest preloads that screen first and then loads its controller. A failed load ends
 * the chain by passing null to the callback, so callers must handle a null result.
 */
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Keystone;
using UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;

public static class RewardChestUtility
{
	//	CHEST HELPERS
	public const string CHEST_CLICKABLE_CONTROLLER_BUNDLE	= "Gameplay_Bundle/chest_clickable_controller.prefab";
	public const string CHEST_AUTO_CONTROLLER_BUNDLE		= "Gameplay_Bundle/chest_auto_controller.prefab";
	/// <summary>
	/// Formatted with the chest asset name, so "chest_gold" becomes
	/// "Gameplay_Bundle/chest_gold.prefab".
	/// </summary>
	public const string CHEST_ASSET_BUNDLE					= "Gameplay_Bundle/{0}.prefab";

    static Dictionary<string, int> dict;

    /// <summary>
    /// Reads the prefab name from the constants row keyed "chest_" plus the key. Falls back to
    /// "chest_bronze" when gamedata is not loaded yet or no such row exists.
    /// </summary>
    public static string CampaignTreasureToChestName(string assetKey)
    {
        if(GamedataManager.Instance == null)
        {
            return "chest_bronze";
        }

        ConstantData val = GamedataManager.Instance.Gamedata.Constants.FindByPK("chest_" + assetKey);

        if (val == null)
        {
            return "chest_bronze" ;
        }

        return val.Value;
    }

	public static void CreateClickableChest(string chestAssetName, System.Action<ClickableRewardChest> callback =  null)
	{
		AssetManager.Instance.LoadAsset(CHEST_CLICKABLE_CONTROLLER_BUNDLE, (chestController) =>
		{
			if (chestController == null)
			{
				if (callback != null)
					callback(null);
				return;
			}

			var chestAssetPath = string.Format(CHEST_ASSET_BUNDLE, chestAssetName);
			AssetManager.Instance.LoadAsset(chestAssetPath, (chestAsset) =>
			{
				if (chestAsset == null)
				{
					if (callback != null)
						callback(null);
					return;
				}

				// The controller is spawned at (5000, 5000, 5000). The model is spawned at the
				// origin and handed to the controller below.
				var newChestGo			= UnityEngine.Object.Instantiate(chestController, Vector3.one * 5000f, Quaternion.identity) as GameObject;
				var newChestAssetModel	= UnityEngine.Object.Instantiate(chestAsset, Vector3.zero, Quaternion.identity) as GameObject;

				if (newChestGo == null)
				{
					if (callback != null)
						callback(null);
					return;
				}

				var chestController2 = newChestGo.GetComponent<ClickableRewardChest>();

				chestController2.UpdateModel(newChestAssetModel);
				chestController2.name = chestAssetName;
				// The callback waits for the treasure-opening prefab as well, so that screen is
				// loaded by the time the chest is handed back.
				UIManager.LoadPrefabAsync(TreasureOpeningController.TREASURE_OPENING_PATH, (ob) =>
				{
					if (callback != null)
						callback(chestController2);
				}, false, false, AssetManager.AssetStorage.TEMPORARY);

			}, AssetManager.AssetStorage.TEMPORARY);
		}, AssetManager.AssetStorage.TEMPORARY);
	}

	public static void CreateAutoOpenChest(System.Action<AutoOpenRewardChest> callback =  null)
	{
		UIManager.LoadPrefabAsync(TreasureOpeningController.TREASURE_OPENING_PATH, (ob) =>
		{
			AssetManager.Instance.LoadAsset(CHEST_AUTO_CONTROLLER_BUNDLE, (chestController) =>
			{
				if (chestController == null)
				{
					if (callback != null)
						callback(null);
					return;
				}

				var newChestGo = UnityEngine.Object.Instantiate(chestController, Vector3.one * 5000f, Quaternion.identity) as GameObject;

				if (newChestGo == null)
				{
					if (callback != null)
						callback(null);
					return;
				}

				var chestController2 = newChestGo.GetComponent<AutoOpenRewardChest>();

				if (callback != null)
					callback(chestController2);
			} , AssetManager.AssetStorage.TEMPORARY);
		} ,false, false, AssetManager.AssetStorage.TEMPORARY);
	}

	/// <summary>
	/// Null entries are skipped, and the rest keep their order with one config each.
	/// </summary>
	public static List<TreasureSummaryController.TreasureConfig> ConsumableToTreasure(List<IConsumable> consumables)
	{
		var retList = new List<TreasureSummaryController.TreasureConfig>();
		for (int i = 0; i < consumables.Count; i++)
		{
			var lootConsumable	= consumables[i];
			if (lootConsumable == null)
				continue;
			
			var treasure		= new TreasureSummaryController.TreasureConfig(lootConsumable);
			retList.Add(treasure);
		}
		return retList;
	}

	/// <summary>
	/// A null config opens nothing. Otherwise the window opens on the given layer and is
	/// initialised with the config.
	/// </summary>
	public static void ShowTreasureOpenScreen(TreasureOpeningController.TreasureOpeningConfig config, BELNEZA.Keystone.UI.UILayer layer = BELNEZA.Keystone.UI.UILayer.SCREEN)
	{
		if (config == null)
			return;

		var uiObj				= BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow(TreasureOpeningController.TREASURE_OPENING_PATH, layer);
		var panel				= uiObj.GetComponent<TreasureOpeningController>();
		panel.Init(config);
	}

	/// <summary>
	/// Short codes and full names share a key, so "si" and "chest_silver" both give the silver map
	/// reveal. Any unknown name falls back to the bronze map reveal.
	/// </summary>
	public static string GetECForChestAsset(string assetName)
	{
		switch(assetName)
		{
			case "br":
			case "chest_bronze":
				return "ec_chest_reveal_map_bronze";
			case "si":
			case "chest_silver":
				return "ec_chest_reveal_map_silver";
			case "go":
			case "chest_gold":
				return "ec_chest_reveal_map_gold";
			case "pvp_star_chest":
				return "ec_chest_reveal_pvp_ultimate";
			case "pvp_chest_bronze":
				return "ec_chest_reveal_pvp_wood";
			case "pvp_chest_silver":
				return "ec_chest_reveal_pvp_silver";
			case "pvp_chest_gold":
				return "ec_chest_reveal_pvp_gold";
		}
		return "ec_chest_reveal_map_bronze";
	}
}
