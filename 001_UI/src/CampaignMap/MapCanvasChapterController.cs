/*
 * Builds one campaign chapter's map after the campaign manager has fetched that chapter's nodes
 * for the chosen difficulty. On success it loads the chapter prefab under this canvas, hands it
 * the current chapter, opens the shared top bar and then calls onComplete. The top bar's back
 * button leads to BackToWorld, which fades to the loading view, hides the chapter-only buttons and
 * has the map controller load the world map. Init must run first, because it stores the map
 * controller that both paths use.
 */
using System;
using UnityEngine;
using DialogManager = Dialogs.DialogManager;
using UIManager = UI.UIManager;

namespace CampaignMap
{
	public class MapCanvasChapterController : MapCanvasController {

		private MapController _mapController;
		private GameObject _chapterMap;
		private UI.GlobalTopBarController _topBar;

		public void Init(MapController mapController, CampaignMode.Config config, Action onComplete) {
			_mapController = mapController;
			CampaignManager.Instance.GetNodesForChapterAndDifficulty(config.ChapterToLoad, config.DifficultyToLoad,
				(BELNEZA.Client.ResponseError err, BELNEZA.Client.Model.Campaign callback) => {
					// On error the chapter is never built; the error is logged and the world map opens instead.
					if (err != null) {
						Debug.LogError("Failed to get campaign nodes for chapter " + config.ChapterToLoad + ": " + err);
						_mapController.LoadWorldMap(onComplete);
						return;
					}

					SetUpChapter(config, onComplete);

					BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("FTE_CHAPTERMAP_ON_REVEAL");
				}
			);
		}


		private void SetUpChapter(CampaignMode.Config config, Action onComplete) {

			// Pads the chapter number to two digits to match the prefab names, so chapter 3
			// becomes "03" while chapter 12 stays "12".
			string chapterID = config.ChapterToLoad.ToString();
			if (chapterID.Length < 2)
				chapterID = "0" + chapterID;

			_chapterMap = UI.UIManager.LoadPrefab("Gameboard/ChapterMaps/ChapterMap_" + chapterID, true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			_chapterMap.transform.SetParent(this.transform, false);

			var map = _chapterMap.GetComponent<MapPathsController>();
			// Returning here skips the top bar setup and onComplete, so the caller's completion
			// callback never runs for a prefab without this component.
			if (map == null) {
				Debug.LogError("MapPathsController script must be attached to the chapter objects!");
				return;
			}
			map.SetUpChapter(CampaignManager.Instance.CurrentChapter, this, config);

			// Top bar
			_topBar = UI.GlobalTopBarController.OpenTopBar("UI/0.0_Global/GlobalTopBar_v2");
			if (_topBar != null) {
				if (_topBar.BackButton != null)
					_topBar.BackButton.onClick.AddListener(this.BackToWorld);
				_topBar.ToggleHubButton(true);
				_topBar.ToggleGachaButton(true);
				_topBar.ToggleChapterButtons(true);
			}

			if (onComplete != null)
				onComplete();
		}


		private void BackToWorld() {

			// Removing the listener first means further presses during the fade do nothing, so
			// only one transition starts.
			if (_topBar != null && _topBar.BackButton != null)
				_topBar.BackButton.onClick.RemoveListener(this.BackToWorld);

			_mapController.ResetSelection();

			// Stays true only until the fade-out finishes, when the callback below clears it.
			_zoomCameraOut = true;
			BELNEZA.Keystone.UI.WindowsManager.Instance.FadeOutToLoadingView(
				() => {
					_zoomCameraOut = false;

					if (_topBar != null) {
						_topBar.ToggleHubButton(false);
						_topBar.ToggleGachaButton(false);
						_topBar.ToggleChapterButtons(false);
					}
					
					_mapController.LoadWorldMap(
						() => {
							BELNEZA.Keystone.UI.WindowsManager.Instance.FadeInFromLoadingView(null);
						}
					);
				}, null, true
			);
		}
	}
}
