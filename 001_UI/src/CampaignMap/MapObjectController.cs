/*
 * A chapter icon on the world map. SetUpMapObject asks the campaign manager whether its chapter is
 * unlocked and shows it as available or locked. SelectChapter passes a tap on an available chapter
 * to the world map canvas. Locked icons are desaturated and dimmed, and SetInteractable does not
 * change their button.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace CampaignMap
{
	public class MapObjectController : MonoBehaviour
    {
        public  bool                     Available { get; private set; }
        
        public  GameObject               GlowObject;
        public  Image                    IconImage;
        public  GameObject               NameObject;
        public  GameObject               LockObject;
        
        private int                      _chapter;
        private MapCanvasWorldController _mapCanvas;
        /// <summary>
        /// Brightness applied to the icon while it is locked; an available icon uses 0.
        /// </summary>
        private float                    _lockedBrightness;
        private Button                   _button;
        private bool                     _locked;
        private float                    _desatFloat = 0.5f;

        // After its loaded
        public void SetUpMapObject(int chapter, MapCanvasWorldController mapCanvas, float lockedBrightness)
        {
            // Must run before SetInteractable can have any effect, since _button is only found
            // here.
            _button = this.GetComponentInChildren<Button>();
            _chapter = chapter;
            _mapCanvas = mapCanvas;
            _lockedBrightness = lockedBrightness;
            Available = CampaignManager.Instance.IsChapterUnlocked(_chapter);
            ToggleAvailability(Available);
        }

        public void ToggleAvailability(bool available)
        {
            _locked = !available;
            Available = available;

            NameObject.SetActive(available);
            LockObject.SetActive(!available);

            if (IconImage != null)
            {
                UIMaterialController saturationController = IconImage.GetComponent<UIMaterialController>();
                if (saturationController != null)
                {
                    if (available)
                    {
                        saturationController.desaturation = 0f;
                        saturationController.brightness = 0f;
                    }
                    else
                    {
                        saturationController.desaturation = 1.0f;
                        saturationController.brightness = _lockedBrightness;
                    }
                }
            }
        }

        public void SelectChapter()
        {
            // The chapter just past the max_chapters_available constant shows the area-locked
            // alert even when it is unavailable. For example, with the constant at 4, chapter 5
            // shows the alert, while a locked chapter 6 returns silently.
            if(_chapter - 1 == GamedataManager.Instance.Gamedata.Constants.GetIntConstant("max_chapters_available", 0))
            {
				Alert.Config config = new Alert.Config();
				config.PrefabName = "UI/2.0_Campaign/2.2.8_AreaLocked";
				config.Title = string.Format(LocalizationManager.Instance.Localize("ID_2_2_8_HEADER"), _chapter);
				config.Message = LocalizationManager.Instance.Localize("ID_2_2_8_DESCRIPTION");
				config.UILayer = UILayer.POPUP;
                Alert.Show(config);
                return;
            }

            if (!Available)
            {
                return;
            }

            _mapCanvas.OnChapterSelected(_chapter, 1);
        }

        public void SetInteractable(bool interactable)
        {
            // Locked chapters keep their button state, so calls here cannot make them clickable.
            if(_button != null && !_locked)
            {
                _button.interactable = interactable;
            }
        }

        public void OnDestroy()
        {
            if(IconImage)
            {
                // Clears the material and sprite references held by the image when this object is
                // destroyed.
                IconImage.material = null;
                IconImage.sprite = null;
                IconImage = null;
            }
        }
    }
}
