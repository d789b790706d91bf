/*
 * Fills one player's side of the PvP result screen. Init sets the guild info, picks a win or lose
 * character portrait and the outcome text, and keeps the star count so AnimateStars can pass it to
 * the star rating widget later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
    public class PVPPostBattlePlayerWidget : MonoBehaviour
    {
        [SerializeField]
        private StarRatingWidgetController _StarRatingWidget;
        [SerializeField]
        private TextMeshProUGUI _OutcomeTxt;
        [SerializeField]
        private Image _CharacterImage;
        [SerializeField]
        private GuildPlayerInfoWidget _PlayerInfo;

        private int _starCount;

        public void Init(bool won, string name, string guildName, string guildIconId, int starCount, string characterId, int trophies)
        {
            if(_PlayerInfo != null)
            {
                _PlayerInfo.Init(name, guildName, guildIconId, trophies);
            }

            if (won)
            {
                //won the battle
                if (_CharacterImage != null)
                {
                    // The sprite path is built from the character ID plus a "_win" or "_lose"
                    // suffix, so both images must exist under that folder for every character
                    // shown.
                    _CharacterImage.sprite = UIManager.LoadSprite("UI/CommonIcons/WinLose/" + characterId + "_win", false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                }
                if (_OutcomeTxt != null)
                {
                    _OutcomeTxt.text = LocalizationManager.Instance.Localize("ID_CALLOUT_VICTORY");
                }
            }
            else
            {
                //lost the battle
                if (_CharacterImage != null)
                {
                    _CharacterImage.sprite = UIManager.LoadSprite("UI/CommonIcons/WinLose/" + characterId + "_lose", false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                }
                if (_OutcomeTxt != null)
                {
                    // Only the defeat text is wrapped in a TextMeshPro font tag that switches to
                    // the named font asset and material; the victory text uses the component's
                    // default styling.
                    _OutcomeTxt.text = string.Format("<font=\"{0}\" material=\"{1}\">{2}", "CHAPARRALPRO-BOLD SDF", "CHAPARRALPRO-red", LocalizationManager.Instance.Localize("ID_CALLOUT_DEFEAT")) + "</font>";
                }
            }

            // Stored here because the stars are animated in a later step and not during Init.
            this._starCount = starCount;
        }

        public void AnimateStars(System.Action onComplete)
        {
            if (_StarRatingWidget != null)
            {
                // If no star widget is assigned, onComplete is never invoked.
                _StarRatingWidget.SetStarRating(this._starCount, onComplete);
            }
        }
    }
}
