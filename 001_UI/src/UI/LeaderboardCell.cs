/*
 * An abstract base for leaderboard rows. It fills the rank text, the movement marker and the
 * top-three place icon, and subclasses call InitBase from their own Init.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace UI
{
    public abstract class LeaderboardCell : ScrollViewCell
    {
        [SerializeField] protected TextMeshProUGUI _PositionText;
        [SerializeField] protected Image _PositionIcon;
        [SerializeField] protected LeaderboardProgressIcon _ProgressIcon;
        [SerializeField] protected GameObject _ColorLayer;

        /// <summary>
        /// posChange is passed on only when the progress icon exists and is itself active, so
        /// hiding it in the prefab turns the marker off.
        /// </summary>
        protected void InitBase(int position, int posChange = 0)
        {
            _PositionText.text = position.ToString();

            if (_ProgressIcon != null && _ProgressIcon.gameObject.activeSelf)
            {
                _ProgressIcon.SetProgressValue(posChange);
            }

            if (_PositionIcon != null)
            {
               // Positions up to 3 load a numbered sprite; for example, position 2 loads
               // icon_leaderboard_place_2. If the load fails, the icon keeps its previous sprite
               // and visibility.
               if(position <= 3)
                {
                    var sprite = UIManager.LoadSprite("UI/CommonIcons/LeaderboardIcons/icon_leaderboard_place_" + position, false, AssetStorage.TEMPORARY);
                    if (sprite != null)
                    {
                        _PositionIcon.sprite = sprite;
                        _PositionIcon.gameObject.SetActive(true);
                    }
                }
               else
                {
                    _PositionIcon.gameObject.SetActive(false);
                }
            }
        }
    }

}
