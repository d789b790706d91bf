/*
 * A dialogue node plays its dialogue sequence when selected. If the node is not yet completed, it
 * also reports completion to the campaign manager, and the map nodes refresh only after both the
 * dialogue and the server reply have finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using Dialogs;
using BELNEZA.Client;
using BELNEZA.Client.Model;

namespace CampaignMap
{
    public class MapNodeDialogueController : MapNodeBaseController
    {
		private bool                       _dialoguesCompleted;
		private bool                       _serverReturned;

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

			List<DialogueData> dialogues = GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_campaignData.NodeTypeID);
			DialogManager.Instance.ShowDialogs(dialogues, () => 
			{
				_dialoguesCompleted = true;
			});

			// A completed replayable node just replays the dialogue, with no server call and no
			// refresh.
			if(!_playerNode.IsCompleted())
			{
				CampaignManager.CompleteCampaignConfig compCampaignConfig = new CampaignManager.CompleteCampaignConfig();
				compCampaignConfig.Data = _campaignData;
				CampaignManager.Instance.CompleteCampaign(compCampaignConfig, 1, (err, result) =>
				{
					if(err != null)
					{
						return;
					}

					if(result.Drops != null && result.Drops.Count > 0)
					{
					}
					_serverReturned = true;
				});
				StartCoroutine(WaitForComplete());
			}
        }

        private IEnumerator WaitForComplete()
		{
			// Either callback may finish first, and the loop waits for both flags; an error reply
			// returns before setting _serverReturned.
			while (!(_dialoguesCompleted && _serverReturned))
			{
				yield return null;
			}

			_pathsController.RefreshNodes(CampaignManager.Instance.CurrentChapter, _campaignData, string.Empty);
		}
    }
}
