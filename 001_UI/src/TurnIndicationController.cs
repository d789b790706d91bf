/*
 * Shows the turn-start callout for an actor: it plays the turn animation, sets localized text for
 * either the player's or the opponent's turn, and copies the banner sprite from a loaded prefab's
 * Image. An owner ID of "player" selects the player variants, and any other ID selects the
 * opponent ones.
 */
using BELNEZA;
using Debug = BELNEZA.Debug;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class TurnIndicationController : MonoBehaviour
{
    public Animation TurnStartAnimation;

    public TextMeshProUGUI TurnText;
    public Image TurnBannerImage;

    public TurnIndicationController()
    {
    }

    public void UpdateAndPlay(ActorController actor)
    {
        TurnStartAnimation.Play("TurnAnim");

        this.TurnText.text = LocalizationManager.Instance.Localize((actor.OwnerID == "player") ? "ID_CALLOUT_YOUR_TURN" : "ID_CALLOUT_OPPONENTS_TURN");

        GameObject loadedPrefab = UIManager.LoadPrefab(GetBannerPathFromOwnerID(actor.OwnerID), false, true, AssetManager.AssetStorage.TEMPORARY);

        // Text and animation are already updated at this point, so on either failure below the
        // banner keeps its previous sprite.
        if (loadedPrefab == null)
        {
            Debug.LogError("Could not load game object for banner!");
            return;
        }

        Image prefabImage = loadedPrefab.GetComponent<Image>();

        if (prefabImage == null)
        {
            Debug.LogError("Could not get image component from turn banner game object!");
            return;
        }

        this.TurnBannerImage.sprite = prefabImage.sprite;
    }

    private string GetBannerPathFromOwnerID(string ownerID)
    {
        switch (ownerID)
        {
            case "player":
                return "UI/CommonIcons/PVP/pvp_header_banner_player";
            // Any other owner ID, null included, gets the opponent banner.
            default:
                return "UI/CommonIcons/PVP/pvp_header_banner_opponent";
        }
    }
}
