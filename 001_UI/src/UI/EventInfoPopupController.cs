/*
 * Init reads the pages for the event and shows the first one. ShowPage clamps the index, fills the
 * header, text and picture, and enables each arrow only when there is a page that way. The arrows
 * just call ShowPage with the index one higher or lower, so all range handling lives in ShowPage.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;

namespace UI
{
    /// <summary>
    /// "How it works" popup of an event: pages of header, picture and text from the event info
    /// game data, turned with the previous and next buttons.
    /// </summary>
    public class EventInfoPopupController : WindowController
    {
        public TextMeshProUGUI Header;
        public TextMeshProUGUI Description;
        public Image Picture;
        public ButtonBaseController PreviousButton;
        public ButtonBaseController NextButton;

        private List<EventInfoData> _pages = new List<EventInfoData>();
        private int _page;

        /// <summary>
        /// Takes every info row whose id starts with eventId, e.g. "event_pvp".
        /// </summary>
        public void Init(string eventId)
        {
            List<EventInfoData> pages = GamedataManager.Instance.Gamedata.EventInfo.GetEventInfo(eventId);
            // Null from the game data becomes an empty list, so ShowPage can rely on Count.
            _pages = pages != null ? pages : new List<EventInfoData>();
            ShowPage(0);
        }

        public void OnClickNext()
        {
            ShowPage(_page + 1);
        }

        public void OnClickPrevious()
        {
            ShowPage(_page - 1);
        }

        private void ShowPage(int page)
        {
            // With no pages, only the buttons change. The header, text and picture keep whatever
            // they held.
            if (_pages.Count == 0)
            {
                PreviousButton.SetState(ButtonState.DISABLED);
                NextButton.SetState(ButtonState.DISABLED);
                return;
            }

            // Example with 3 pages: a request for page 3 shows page 2, and -1 shows page 0.
            _page = Mathf.Clamp(page, 0, _pages.Count - 1);
            EventInfoData data = _pages[_page];

            Header.text = LocalizationManager.Instance.Localize(data.HeaderId);
            Description.text = LocalizationManager.Instance.Localize(data.Description);

            // An empty image path hides the picture instead of showing an old sprite.
            Sprite sprite = string.IsNullOrEmpty(data.ImagePath) ? null : UIManager.LoadSprite(data.ImagePath, false, AssetStorage.TEMPORARY);
            Picture.sprite = sprite;
            Picture.gameObject.SetActive(sprite != null);

            // Each arrow is disabled at its end of the list.
            PreviousButton.SetState(_page > 0 ? ButtonState.IDLE : ButtonState.DISABLED);
            NextButton.SetState(_page < _pages.Count - 1 ? ButtonState.IDLE : ButtonState.DISABLED);
        }
    }
}
