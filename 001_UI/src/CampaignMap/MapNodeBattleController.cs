/*
 * A battle node that, when selected and allowed, opens the battle popup for its campaign data and
 * the player's node state.
 */
using UnityEngine;
using UnityEngine.UI;
using LocManager = LocalizationManager;
using UI;

namespace CampaignMap
{
	public class MapNodeBattleController : MapNodeBaseController
	{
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

			// This is one of the popup prefabs MapController.LoadChapterMap loads before it builds
			// the chapter canvas.
			GameObject popup = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_BattleNode_1", BELNEZA.Keystone.UI.UILayer.POPUP);
            CampaignNodePopupController controller = popup.GetComponent<CampaignNodePopupController>();
            controller.SetUpPopup(_campaignData, _playerNode);
        }

        public void OpenHeroScreen()
        {
			// Unlike OnSelectNode, this opens the hero popup without the interactable or
			// selectable checks.
			GameObject popup = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_SelectHero", BELNEZA.Keystone.UI.UILayer.POPUP);
			CampaignNodePopupController controller = popup.GetComponent<CampaignNodePopupController>();
			controller.SetUpPopup(_campaignData, _playerNode);
        }
    }
}
