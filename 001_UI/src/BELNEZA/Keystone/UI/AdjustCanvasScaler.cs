/*
 * On Awake, measures the canvas's pixel aspect ratio and sets the sibling CanvasScaler to match
 * width on narrower screens or height on wide ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(CanvasScaler))]
    public class AdjustCanvasScaler : MonoBehaviour
    {
        private Canvas _canvas;
        private CanvasScaler _canvasScaler;

        void Awake()
        {
            _canvas = GetComponent<Canvas>();
            _canvasScaler = GetComponent<CanvasScaler>();

            UpdateCanvasScaler();
        }

        public ScreenRatio GetScreenRatio()
        {
            ScreenRatio screenRatio;

            // Ratios of 1.7 or more count as 16:9 (e.g. 1920/1080 ≈ 1.78); every ratio below 1.7,
            // whichever branch it takes, yields RATIO_4_3.
            float currentRatio = _canvas.pixelRect.width / _canvas.pixelRect.height;
            if (currentRatio >= 1.7f)
            {
                screenRatio = ScreenRatio.RATIO_16_9;
            }
            else if (currentRatio >= 3f / 2f)
            {
                screenRatio = ScreenRatio.RATIO_4_3;
            }
            else
            {
                screenRatio = ScreenRatio.RATIO_4_3;
            }

            return screenRatio;
        }

        void UpdateCanvasScaler()
        {
            if (_canvas == null)
            {
                return;
            }

            CanvasScaler canvasScaler = _canvas.GetComponent<CanvasScaler>();

            if (canvasScaler == null)
            {
                return;
            }

            // matchWidthOrHeight 0 scales by width and 1 by height, so a 1024x768 canvas (ratio
            // 1.33) matches width and a 1920x1080 one matches height.
            if (GetScreenRatio() == ScreenRatio.RATIO_4_3)
            {
                canvasScaler.matchWidthOrHeight = 0;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 1;
            }
        }
    }
}
