/*
 * Holds the shared state and visuals for a campaign map node, and the battle, dialogue, gate and
 * treasure nodes derive from it. SetUpNode stores the node's data. UpdateNode decides from the
 * player's progress whether the node may be selected, and ToggleActive sets the icon,
 * desaturation, button and glow effect. Derived OnSelectNode overrides check Interactable, call
 * this base version, then stop if _canSelect is false.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Prime31.ZestKit;
using Config = BELNEZA.Keystone.UI.Alert.Config;
using LocManager = LocalizationManager;
using Alert = BELNEZA.Keystone.UI.Alert;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UI;

namespace CampaignMap
{
	public class MapNodeBaseController : MonoBehaviour
	{
        public FXUIController               UnlockFXController;
		public FXUIController               ActiveFXController;
        public Image                        ActiveImage;
        public UIMaterialController         DesatController;
        public Image                        CompleteImage;
        public Button                       NodeButton;
        public float                        NodeHeight = 1.0f;
		public StarRatingWidgetController   StarsController;

		protected CampaignData              _campaignData;
		protected MapPathsController        _pathsController;
		protected Node                      _playerNode;
        /// <summary>
        /// Stays false until UpdateNode runs, so a node that was never updated shows the
        /// not-replayable alert when selected.
        /// </summary>
        protected bool                      _canSelect;
    
        public virtual void SetUpNode(CampaignData campaignData, MapPathsController pathsController)
        {
            _campaignData        = campaignData;
            _pathsController     = pathsController;

            // For debugging only
            this.name = campaignData.ID + " - " + campaignData.NodeType;
        }

        public virtual void OnSelectNode()
        {
            if(!_canSelect)
            {
				Config popup = new Config();
				popup.Title = LocManager.Instance.Localize("ID_2_2_NOT_REPLAYABLE");
				popup.Message = LocManager.Instance.Localize("ID_2_2_ALREADY_COMPLETED");

                Alert.Show(popup);
            }
        }

        public virtual void UpdateNode(Node playerNode)
        {
            _playerNode = playerNode;

            // Only a completed node whose data has Replay unset becomes unselectable; an
            // unfinished node or a replayable finished one can be selected.
            if (!_playerNode.IsCompleted())
            {
                _canSelect = true;
            }
            else if(_campaignData.Replay == true)
            {
                _canSelect = true;
            }
            else
            {
                _canSelect = false;
            }

			if(StarsController != null)
			{
				StarsController.SetStarRatingImmediate(_playerNode.Value);
			}
        }

        public void ToggleActive(bool active, bool complete = false)
        {
            // With complete true the active icon hides, and the complete icon shows only if active
            // is also true; so active false with complete true shows neither icon.
            ActiveImage.gameObject.SetActive(!complete);
            CompleteImage.gameObject.SetActive(active && complete);

            if (active)
            {
                DesatController.desaturation = 0.0f;
            }
            else
            {
                DesatController.desaturation = 1.0f;
            }           

            NodeButton.interactable = active;

            // The glow is stopped first every time and restarted below only for an active,
            // unfinished node.
            ActiveFXController.StopEC();

			if(ActiveImage.gameObject.activeSelf)
			{
                NodeButton.targetGraphic = ActiveImage;
				if(active)
				{
					StartCoroutine(PlayECRoutine());
				}
			}
			else if(CompleteImage.gameObject.activeSelf)
			{
                NodeButton.targetGraphic = CompleteImage;
				ActiveFXController.StopEC();
			}

			if(StarsController != null)
			{
				StarsController.ToggleStars(active && complete);
			}

        }

		private IEnumerator PlayECRoutine()
		{
			// Polls each frame until the window manager stops fading, so the glow starts only
			// after the fade ends.
			while(BELNEZA.Keystone.UI.WindowsManager.Instance.Fading())
			{
				yield return null;
			}
			ActiveFXController.PlayEC();
		}


		public void PlayUnlockFX()
		{
			AudioManager.Instance.PlayFromAudioBank("map_unlock_node");
			UnlockFXController.PlayEC();
		}

		/// <summary>
		/// ToggleActive sets the button's interactable flag, so this reflects the last ToggleActive
		/// call.
		/// </summary>
		protected bool Interactable()
		{
			return NodeButton.interactable;
		}
    }
}
