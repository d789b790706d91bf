/*
 * Shows one special product. Init fills the title and description from the product's catalog data,
 * sets the icon, and starts an expiry timer whose end calls the caller's callback. SetIcon either
 * shows a bundled generic icon or downloads the catalog icon as a JPG. A downloaded icon is faded
 * in by the FadeIn coroutine if the image is fully transparent. OnDisable stops any running fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI {
    public class EventMessageBundleView : MonoBehaviour {
        #region Fields

        private Product _product;
        [SerializeField] private Image _EventImage;
        [SerializeField] private TextMeshProUGUI _EventTitle;
        [SerializeField] private TextMeshProUGUI _EventDesc;
        [SerializeField] private TimerWidgetController _Timer;

        #endregion

        #region Methods

        /// <summary>
        /// Starts at alpha 0 and adds 2 per second, so the image is opaque after about half a
        /// second (about 30 frames at 60 fps). The final assignment to exact white removes any
        /// overshoot past 1.
        /// </summary>
        private IEnumerator FadeIn() {
            if (_EventImage == null) yield break;

            Color c = _EventImage.color;
            c.a = 0;
            _EventImage.color = c;

            while (_EventImage.color.a < 1f) {
                c.a += 2f * Time.deltaTime;
                // Checks for null in case the image is destroyed partway through the fade.
                if (_EventImage != null) _EventImage.color = c;
                yield return null;
            }

            if (_EventImage) {
                _EventImage.color = Color.white;
            }
        }

        public void OnDisable() {
            StopAllCoroutines();
        }

        public void Init(Product product, Action<Product> onPurchase, Action onTimerEnd) {
            _product = product;

            if (_EventTitle != null) {
                _EventTitle.text = _product.GetCatalogData().FriendlyName;
            }

            if (_EventDesc != null) {
                _EventDesc.text = _product.GetCatalogData().FriendlyDesc;
            }

            SetIcon(_product.GetCatalogData());

            //Init timer
            if (product.ExpiresAt > 0) {
                _Timer.gameObject.SetActive(true);
                _Timer.Init(product.ExpiresAt, () => {
                    if (onTimerEnd != null) {
                        onTimerEnd();
                    }
                });
            } else {
                _Timer.gameObject.SetActive(false);
            }
        }

        private void SetIcon(CatalogData catalogData) {
            if (_EventImage != null) {
                if (string.IsNullOrEmpty(catalogData.Icon)) {
                    _EventImage.sprite = UIManager.LoadSprite("UI/CommonIcons/Events/icon_genericevent");

                    _EventImage.color = Color.white;

                    return;
                }

                DownloadManager.Instance.DownloadTextureToSprite(catalogData.Icon + ".jpg", sprite => {
                    // The download callback can arrive after this component is destroyed, and
                    // Unity's overloaded null comparison detects that.
                    if (this == null) {//component has been destroyed. nothing to do here.
                        return;                       
                    }

                    if (sprite != null) {
                        // A fully transparent image fades in; any other image is set to opaque
                        // white at once. A null sprite clears the image.
                        if (_EventImage.color.a == 0) {
                            StartCoroutine(FadeIn());
                        } else {
                            _EventImage.color = Color.white;
                        }

                        _EventImage.sprite = sprite;
                    } else {
                        _EventImage.sprite = null;
                    }
                }, useCache: false);
            }
        }
        #endregion
    }

}
