/*
 * Sets up the campaign world map. It numbers the chapter objects from 1 in list order and opens
 * the shared top bar, whose back button returns to the previous mode. When the mode config names a
 * dialogue, that dialogue plays first and the camera then pans to the newest unlocked chapter;
 * with no dialogue it pans at once. Picking a chapter is ignored while the camera is being
 * dragged; otherwise the view fades out and the map controller loads that chapter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;
using DialogManager = Dialogs.DialogManager;

namespace CampaignMap
{
	public class MapCanvasWorldController : MapCanvasController {

		public List<MapObjectController> ChapterObjects;
		public float LockedNodesBrightness = -0.2f;

		private MapController _mapController;
		private UI.GlobalTopBarController _topBar;
		private bool _allowInput;

		public void Init(MapController mapController, Action onComplete) {
			_mapController = mapController;

			// Holds the last available chapter in list order: if chapters 1 to 3 are available and
			// 4 is not, it ends as chapter 3.
			MapObjectController newestUnlocked = null;
			for (int i = 0; i < ChapterObjects.Count; i++) {
				ChapterObjects[i].SetUpMapObject(i + 1, this, LockedNodesBrightness);
				if (ChapterObjects[i].Available)
					newestUnlocked = ChapterObjects[i];
			}

			_topBar = UI.GlobalTopBarController.OpenTopBar("UI/0.0_Global/GlobalTopBar_v2");
			if (_topBar != null && _topBar.BackButton != null)
				_topBar.BackButton.onClick.AddListener(this.OnBackButton);

			Action panAction = () => {
					if (newestUnlocked != null) {
					newestUnlocked.GlowObject.SetActive(true);
					MapCamera.FocusOn(newestUnlocked.transform.position);
				}
			};

			// If a dialogue ID is set but its sequence is empty, neither branch pans, so the
			// camera stays where it is.
			if (!string.IsNullOrEmpty(_mapController.ModeConfig.DialogueID)) {
				var dialogueSequence = BELNEZA.Client.GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_mapController.ModeConfig.DialogueID);
				if (dialogueSequence.Count > 0) {
					DialogManager.Instance.ShowDialogs(dialogueSequence, () => {
						panAction();
					}, false);
					_mapController.ResetSelection();
				}
			} else {
				panAction();
			}

			// Runs at once and does not wait for the dialogue or the pan.
			if (onComplete != null)
				onComplete();
		}


		/// <summary>
		/// Besides reporting the drag state, this switches chapter interactivity off when a drag
		/// starts and back on when it ends, touching the chapters only when that state changes.
		/// </summary>
		private bool IsDragging() {
			var isDragging = MapCamera.IsDragging();
			if (isDragging && _allowInput)
			{
				_allowInput = false;
				foreach (var chapter in ChapterObjects)
				{
					chapter.SetInteractable(_allowInput);
				}
			}
			else if (!isDragging && !_allowInput)
			{
				_allowInput = true;
				foreach (var chapter in ChapterObjects)
				{
					chapter.SetInteractable(_allowInput);
				}
			}

			return isDragging;
		}


		public void OnChapterSelected(int chapter, int difficulty) {
			// A tap that ends a camera drag must not open a chapter.
			if (IsDragging())
				return;

			_zoomCameraIn = true;
			AudioManager.Instance.PlayFromAudioBank("ui_click");
			BELNEZA.Keystone.UI.WindowsManager.Instance.FadeOutToLoadingView(
				() => {
					_zoomCameraIn = false;
					_mapController.LoadChapterMap(
						chapter,
						difficulty,
						() => {
							BELNEZA.Keystone.UI.WindowsManager.Instance.FadeInFromLoadingView(null);
						});
				}, null, true
			);
		}

		public void OnDestroy() {

			if (_topBar != null && _topBar.BackButton != null)
				_topBar.BackButton.onClick.RemoveListener(this.OnBackButton);

			// Every child is set active again before the chapter list is emptied.
			BELNEZA.Keystone.Utils.ToggleActiveRecursively(gameObject.transform, true);

			ChapterObjects.Clear();
		}


		private void OnBackButton() {
			_mapController.OnLoadPrevMode(() => { });
		}
	}
}
