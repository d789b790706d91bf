/*
 * A gate node opens a gate popup when selected. Once the popup reports an unlock, it plays an
 * unlock effect and refreshes the map nodes. On setup and on each update it also plays the glow
 * effect when the player already holds every required item.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;

namespace CampaignMap
{
    public class MapNodeGateController : MapNodeBaseController
    {
        public override void SetUpNode(CampaignData campaignData, MapPathsController pathsController)
        {
			base.SetUpNode(campaignData, pathsController);

            SetUnlockableState();
        }

        public override void OnSelectNode()
		{
			if (!Interactable())
			{
				return;
			}

			base.OnSelectNode();

			if (!_canSelect)
			{
				return;
			}

			GameObject popup = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.3_GateLock", UILayer.POPUP);
			GatePopupController controller = popup.GetComponent<GatePopupController>();
			controller.Init(_campaignData, OnUnlock);
		}

		public override void UpdateNode(BELNEZA.Client.Model.Node playerNode)
		{
			base.UpdateNode(playerNode);

			SetUnlockableState();
		}

        private void OnUnlock()
        {
            // Parented without keeping its world position, so the effect keeps its local placement
            // under this gate node.
            GameObject fxObj = UIManager.LoadPrefab("UI/FX/GameMapGateUnlockFX", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            if(fxObj != null)
            {
                fxObj.transform.SetParent(this.transform, false);
                FXUIController fxController = fxObj.GetComponent<FXUIController>();
                if(fxController != null)
                {
                    fxController.PlayParticle(0);
                    AudioManager.Instance.PlayFromAudioBank("map_unlock_gate");
                }
            }

            // Refresh Nodes
            _pathsController.RefreshNodes(CampaignManager.Instance.CurrentChapter, _campaignData, null);
        }

		private void SetUnlockableState()
		{
			// Completed or non-interactable gates skip the check and keep the glow as ToggleActive
			// left it.
			if(CompleteImage.gameObject.activeSelf || !Interactable())
			{
				return;
			}
				
			bool unlock = true;
			// Each prerequisite pairs an item key with a required count. For example, 3 required
			// and 2 held clears unlock, and an empty list leaves it true.
			for(int i = 0; i < _campaignData.ItemsPreReq.Count; i++)
			{
				ItemData gate = GamedataManager.Instance.Gamedata.Items.FindByPK(_campaignData.ItemsPreReq[i].Key);

				int currQ =  InventoryManager.Instance.Inventory.GetItemQuantity(gate.ID);
				int reqQ = _campaignData.ItemsPreReq[i].GetValue();
				if(currQ < reqQ)
				{
					unlock = false;
				}
			}

			if(unlock)
			{
				ActiveFXController.PlayEC();
			}

        }
    }
}
