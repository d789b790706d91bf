/*
 * Runs the campaign map canvas. It registers with the super camera system while it exists, pulls
 * the map camera back each frame while zoom-out is on, and returns the game to the main mode on
 * request. Awake registers and OnDestroy unregisters, so the two calls must stay paired.
 */
using UnityEngine;
using BELNEZA;
using Prime31.ZestKit;

namespace CampaignMap
{
	public class MapCanvasController : MonoBehaviour, ISuperCamListener
	{
        public MapCameraController     MapCamera;
        public float                   ZoomSpeed = 10.0f;

		protected bool                 _zoomCameraIn;
		protected bool                 _zoomCameraOut;
		private SuperCamController     _superCam;

        void Awake()
        {
			_superCam = SuperCamManager.InitializeCamera();
			SuperCamManager.RegisterForEvents(this);
		}

		void Update()
		{
			if (_zoomCameraIn)
			{
			}

			if(_zoomCameraOut)
			{
				// Moves the camera back along its view axis at ZoomSpeed units per second; with
				// ZoomSpeed 10 at 60 fps that is about 0.17 units per frame.
				MapCamera.transform.position -= MapCamera.transform.forward * Time.deltaTime * ZoomSpeed;
			}
		}

        public void Disable()
        {
            this.gameObject.SetActive(false);
        }

        public void BackToHub()
        {
            // if camera is still dragging, we dont want to move to main menu yet
            if (MapCamera.IsDragging())
            {
                return;
            }

            AudioManager.Instance.PlayFromAudioBank("ui_click");
            MainMode.Config config = new MainMode.Config();
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config);
        }


		public void ZoomCamera(bool zoom)
		{
			// The two flags are always set opposite, so zoom-out keeps running every frame until
			// ZoomCamera(true) is called.
			_zoomCameraIn = zoom;
            _zoomCameraOut = !zoom;
		}

		void OnDestroy() 
        {
            SuperCamManager.UnregisterForEvents(this);
        }

        public void OnSuperCamEvent(SuperCamEventArgs args)
		{
		}
    }
}
