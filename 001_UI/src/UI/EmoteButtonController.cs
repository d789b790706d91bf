/*
 * Fills one emote button. Init stores the data and click callback, then either parents the emote
 * prefab for the selected character into the container or shows the button name as text. OnClick
 * hands the stored data back to the callback.
 */
using System;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using TMPro;
using UnityEngine;

namespace UI
{
    public class EmoteButtonController : MonoBehaviour
    {
        #region Serialized Fields
        public Transform EmoteContainer;
        public TextMeshProUGUI EmoteText;
        #endregion

        private PvPEmotesData _data;
        private Action<PvPEmotesData> _onClick;

        public void Init(PvPEmotesData data, Action<PvPEmotesData> onClick)
        {
            _data = data;
            _onClick = onClick;

            // The prefab is chosen by the selected character's ID; a null prefab or container
            // leaves the button empty.
            if (data.IsEmote)
            {
                var obj = data.GetEmotePrefab(CharacterManager.Instance.SelectedCharacter.GetCharacterData().ID);
                if (obj != null && EmoteContainer != null)
                {
                    obj.transform.SetParent(EmoteContainer, false);
                }
            }
            else if (EmoteText != null)
            {
                EmoteText.text = data.GetButtonName();
            }
        }

        public void OnClick()
        {
            if (_onClick != null)
            {
                // A null callback makes the click do nothing.
                _onClick(_data);
            }
        }
    }
}
