/*
 * A LayoutElement that copies a sibling AspectRatioFitter's ratio into its preferred size each
 * frame, so layout groups reserve space of the fitted shape. It runs in edit mode too. At Start it
 * hides every child and shows them again one frame later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace BELNEZA.Keystone.UI
{
    [ExecuteInEditMode()]
    public class LayoutElementFitter : LayoutElement
    {
        private RectTransform _rectTransform;
        private AspectRatioFitter _fitter;

        protected override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
            _fitter = GetComponent<AspectRatioFitter>();
        }

        void Start()
        {
            // Children stay hidden until one frame has passed, giving layout a frame to apply the
            // size first.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            StartCoroutine(WaitForLayout(delegate
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }));
        }

        private void Update()
        {
            // Without an AspectRatioFitter the preferred sizes are never changed.
            if (_fitter == null)
            {
                return;
            }

            // E.g. height 200 and ratio 1.5 give preferred width 300; in WidthControlsHeight mode,
            // width 300 / 1.5 gives height 200. Other aspect modes leave both values alone.
            if (_fitter.aspectMode == AspectRatioFitter.AspectMode.HeightControlsWidth)
            {
                float newW = _rectTransform.rect.height * _fitter.aspectRatio;
                if (this.preferredWidth != newW)
                {
                    this.preferredWidth = newW;
                }
            }
            else if (_fitter.aspectMode == AspectRatioFitter.AspectMode.WidthControlsHeight)
            {
                float newH = _rectTransform.rect.width / _fitter.aspectRatio;
                if (this.preferredHeight != newH)
                {
                    this.preferredHeight = newH;
                }
            }
        }

        System.Collections.IEnumerator WaitForLayout(System.Action onComplete)
        {
            // Yielding null resumes on the next frame.
            yield return null;
            onComplete();
        }
    }
}
