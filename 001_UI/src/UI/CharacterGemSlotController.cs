/*
 * Shows one gem slot on a character: Init shows the socketed gem's icon or, for an empty unlocked
 * slot, an available marker, plus a lock overlay and disabled button for locked slots and optional
 * lock text. Clicking passes the slot's gem back through the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;

using TMPro;

namespace UI
{
    public class CharacterGemSlotController : ScrollViewCell
    {
        public ButtonBaseController Button;
        public GameObject Available;
        public GameObject Locked;
        public TextMeshProUGUI LockText;
        public GameObject Highlight;

        public Image GemIcon;

        private GemData _gemData;
        private Action<GemData> _onSelect;

        public void Init(CharacterManagementGemsController.GemSlotConfig config, Action<GemData> onSelect)
        {
            _gemData = config.Gem;
            _onSelect = onSelect;

            // A socketed gem hides the available marker whatever the lock state.
            if (_gemData != null)
            {
                GemIcon.sprite = UIManager.LoadSprite(_gemData.GetIcon(), false, AssetStorage.TEMPORARY);
                Available.SetActive(false);
                GemIcon.gameObject.SetActive(true);
            }
            else
            {
                // An empty slot shows the available marker only when unlocked.
                Available.SetActive(config.Unlocked);
                GemIcon.gameObject.SetActive(false);
            }

            // The lock overlay follows config.Unlocked alone, even when a gem is shown.
            Locked.SetActive(!config.Unlocked);
            if (config.Unlocked)
            {
                Button.SetState(ButtonState.IDLE);
            }
            else
            {
                Button.SetState(ButtonState.DISABLED);
            }

            // Null or empty text hides the label entirely.
            if(!string.IsNullOrEmpty(config.LockText))
            {
                LockText.gameObject.SetActive(true);
                LockText.text = config.LockText;
            }
            else
            {
                LockText.gameObject.SetActive(false);
            }
        }

        public void OnClickGemSlot()
        {
            // _gemData is null for an empty slot, so the receiver gets null then.
            if (_onSelect != null)
                _onSelect(_gemData);
        }
    }
}
