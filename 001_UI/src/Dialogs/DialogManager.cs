/*
 * Lazily created singleton that shows a list of dialogue entries in a container prefab on the
 * dialogue layer, then restores the screen once they are hidden. On the first show it saves the
 * screen sleep timeout and canvas sort order, hides other layers, and may disable the main world
 * camera. DestroyDialogs fades the container out and restores that state inside the fade callback.
 * A ShowDialogs call made during that fade is queued in _onFade and runs when the fade completes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UI;
using static BELNEZA.AssetManager;

namespace Dialogs
{
	public class DialogManager
	{
		private static DialogManager _instance;

		public static DialogManager Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new DialogManager();
				}

				return _instance;
			}
		}

        private GameObject _container;
        private DialogController _dialogController;

		private System.Action _onComplete;

		private bool _manualClose;

		/// <summary>
		/// Holds -1 until a first show saves the real timeout.
		/// </summary>
		private int _previousSleepSetting = -1;

		private Camera _superCamera;

		private int _originalSortOrder;

		private bool _fading;
		private System.Action _onFade;

		public void ShowDialogs(List<DialogueData> dialogs, System.Action onComplete = null, bool manualClose = false)
		{
			Action showDialogs = () =>
			{
				_manualClose = manualClose;

				// Saved values are only captured when nothing is open. Otherwise a second call
				// would save the dialog's own settings, such as sort order 0, instead of the
				// original, such as 10.
				bool alreadyShown = _dialogController != null && _container != null;

				if(!alreadyShown)
				{
					_previousSleepSetting = Screen.sleepTimeout;
				}
				Screen.sleepTimeout = SleepTimeout.SystemSetting;

				WindowsManager.Instance.ForceToggleLayers(false, UILayer.DIALOGUE);

				if(!alreadyShown)
				{
					_originalSortOrder = WindowsManager.Instance.CanvasSortOrder;
				}
				WindowsManager.Instance.CanvasSortOrder = 0;

				if(_dialogController == null || _container == null)
				{
					Init();
				}

				_dialogController.Show(dialogs);
			};

			// While a fade-out runs, only the latest show request is kept. onComplete is replaced
			// immediately even when the show itself is deferred.
			if(_fading)
			{
				_onFade = showDialogs;
			}
			else
			{
				_onFade = null;
				showDialogs();
			}

			_onComplete = onComplete;
		}

        /// <summary>
        /// With manualClose the container stays up until ManualHideDialogs is called, but the
        /// callback still runs once here.
        /// </summary>
        public void HideDialogs()
        {
			if(!_manualClose)
			{
            	DestroyDialogs();
			}

			if(_onComplete != null)
			{
				_onComplete();
				_onComplete = null;
			}
        }

		public void ManualHideDialogs()
		{
			DestroyDialogs();
		}

        private void Init()
        {
			_container = UIManager.LoadPrefab("UI/DialogContainer", true, true, AssetStorage.TEMPORARY);
			WindowsManager.Instance.AddToCanvas(_container, UILayer.DIALOGUE);

			_dialogController = _container.GetComponent<DialogController>();

			// The world camera is disabled only when the dialog has a background; the fade
			// callback re-enables it.
			if(_dialogController.Background != null && SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null)
			{
				_superCamera = SuperCamManager.Instance.MainCamera.Cam;

				if(_superCamera != null)
				{
					_superCamera.enabled = false;
				}
			}
        }

        private void DestroyDialogs()
        {
            // The sleep timeout is restored at once; layers, sort order and camera are restored
            // only after the fade finishes.
            Screen.sleepTimeout = _previousSleepSetting;

			if(_dialogController)
			{
				_fading = true;
				_dialogController.FadeOut(() =>
	            {
					if(_container != null)
					{
	                	GameObject.Destroy(_container);
	                	_container = null;
					}

	                WindowsManager.Instance.ForceToggleLayers(true, UILayer.NONE);

					WindowsManager.Instance.CanvasSortOrder = _originalSortOrder;

					if(_superCamera != null)
					{
						_superCamera.enabled = true;
						_superCamera = null;
					}

	                _dialogController = null;
					_manualClose = false;

					_fading = false;

					Resources.UnloadUnusedAssets();

					if(_onFade != null)
					{
						_onFade();
						_onFade = null;
					}
	            });
			}
        }
	}
}
