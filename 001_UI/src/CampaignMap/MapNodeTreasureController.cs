/*
 * A treasure node, when selected, reports itself complete to the campaign manager and shows the
 * rewards, first from an auto-opening chest and then on the treasure opening screen.
 * _waitingReveal blocks a second selection until the flow ends. The top bar, throbber, input
 * blocker and main camera depth change during the flow and are restored on the error and
 * empty-reward paths, in OnRewardReveal and in OnRevealComplete.
 */
using UnityEngine;
using BELNEZA.Client;
using UI;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;

namespace CampaignMap
{
    public class MapNodeTreasureController : MapNodeBaseController
    {
        private RewardChestBase _currentChest = null;
        private bool _waitingReveal = false;

        private float _superCamDepth = 0.0f;
        private GameObject _inputBlocker;

        public override void SetUpNode(CampaignData campaignData, MapPathsController pathsController)
        {
            base.SetUpNode(campaignData, pathsController);

            // Icons are loaded by name from the node type ID with an _active or _inactive suffix.
            ActiveImage.sprite = UIManager.LoadSprite("UI/CommonIcons/MapIcons/" + campaignData.NodeTypeID + "_active", false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            CompleteImage.sprite = UIManager.LoadSprite("UI/CommonIcons/MapIcons/" + campaignData.NodeTypeID + "_inactive", false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

        }

        public override void OnSelectNode()
        {
            if(!Interactable() || _waitingReveal)
            {
                return;
            }

            base.OnSelectNode();

            if(!_canSelect)
            {
                return;
            }

			// Throbber stays up until OnRewardReveal hides it, or until an error or an empty reward hides it.
			WindowsManager.ShowThrobber("default_throbber", true);

            // Set before the server call so taps during the chest and reveal sequence are ignored;
            // the error, empty-reward and reveal-complete paths clear it again.
            _waitingReveal = true;
            GameObject camObj = GameObject.Find("SuperCam");

            // Hide TopBar
            GlobalTopBarController.ToggleTopBar(false, true);

            // Store current team so we don't lose it when opening the common reward screen
            CharacterManager.Instance.StoreCurrentCharacters();
            // Also stores the current team config
            CharacterManager.Instance.StoreOldTeamConfig();

			CampaignManager.CompleteCampaignConfig completeConfig = new CampaignManager.CompleteCampaignConfig();
			completeConfig.Data = _campaignData;
            CampaignManager.Instance.CompleteCampaign(completeConfig, 1, (err, res) =>
            {
                if (err != null)
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    GlobalTopBarController.ToggleTopBar(true, true);
                    _waitingReveal = false;
                    return;
                }

                List<IConsumable> consumables = Consumables.GetRewardConsumables(res.DropsKeyValue);
                if (consumables.Count == 0)
                {
                    Debug.LogError("No treasures from campaign!");
                    WindowsManager.HideThrobber("default_throbber", true);
                    _waitingReveal = false;
                    _pathsController.RefreshNodes(CampaignManager.Instance.CurrentChapter, _campaignData, null);
                    GlobalTopBarController.ToggleTopBar(true, true);
                    return;
                }

                // Falls back to the bronze chest when gamedata, its treasure table or an entry for
                // this node type is missing.
                string chestAssetName = "chest_bronze";
                if (GamedataManager.Instance != null && GamedataManager.Instance.Gamedata.Treasure != null)
                {
                    TreasureData treasure = GamedataManager.Instance.Gamedata.Treasure.FindByPK(_campaignData.NodeTypeID);
                    if (treasure != null)
                    {
                        chestAssetName = treasure.AssetName;
                    }
                }

                RewardChestUtility.CreateAutoOpenChest((chest) =>
                {
                    // Saves the main camera depth and sets it one above the UI camera so the chest
                    // draws over the UI; with a UI camera depth of 5 it becomes 6 until
                    // OnRewardReveal restores the saved value.
                    _superCamDepth = SuperCamManager.Instance.MainCamera.Cam.depth;
                    SuperCamManager.Instance.MainCamera.Cam.depth = WindowsManager.Instance.GetUICamera().depth + 1;

					WindowsManager.ShowThrobber("default_throbber", true);


					// The input blocker is only created when a MapCanvas object exists, which is
					// why OnRewardReveal checks it for null.
					GameObject mapCanvas = GameObject.Find("MapCanvas");
					if(mapCanvas != null)
					{
						_inputBlocker = UIManager.LoadPrefab("UI/LoadingView/InputBlocker", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
						_inputBlocker.transform.SetParent(mapCanvas.transform, false);
					}

                    _currentChest = chest;
                    RewardChestBase.RewardChestData data = new RewardChestBase.RewardChestData();
                    data.Rewards = consumables;
                    data.Stage = camObj;
                    data.ChestID = chestAssetName;

                    _currentChest.Init(data);
                    // The opened rewards are converted to treasures for the opening screen, which
                    // gets OnRewardReveal and OnRevealComplete as its callbacks.
                    _currentChest.Open((rewards) =>
                    {
                        TreasureOpeningController.TreasureOpeningConfig config = new TreasureOpeningController.TreasureOpeningConfig();
                        config.Treasures = RewardChestUtility.ConsumableToTreasure(rewards);
                        config.OnReveal = OnRewardReveal;
                        config.OnComplete = OnRevealComplete;
                        RewardChestUtility.ShowTreasureOpenScreen(config, UILayer.SCREEN);
                    });
                });
            });
        }

        public void OnRewardReveal(TreasureSummaryController.TreasureConfig r, int index)
        {
			// Undoes the chest setup: removes the input blocker, hides the throbber and restores
			// the saved camera depth.
			if(_inputBlocker != null)
			{
				GameObject.Destroy(_inputBlocker);
			}
			WindowsManager.HideThrobber("default_throbber", true);

            SuperCamManager.Instance.MainCamera.Cam.depth = _superCamDepth;
        }

        public void OnRevealComplete()
        {
            // Finishes the flow: cleans up the chest, shows the top bar, refreshes the nodes and
            // only then allows selection again.
            if (_currentChest != null)
            {
                _currentChest.CleanUp();
            }

            GlobalTopBarController.ToggleTopBar(true, true);

            _pathsController.RefreshNodes(CampaignManager.Instance.CurrentChapter, _campaignData, null);

            _waitingReveal = false;
        }
    }
}
