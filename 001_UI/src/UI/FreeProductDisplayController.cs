/*
 * Shows a free gacha product either as a cooldown countdown or as a claimable offer. Init reads
 * the product id from a gamedata string constant, falling back to a fixed id when the constant is
 * empty, then loads the product and calls RefreshDisplay. When the token's expiry passes, OnExpire
 * zeroes it and redraws, which switches to the claim group. OnClickClaim records the product id in
 * the main-mode config, closes popups and broadcasts the gacha-open event.
 */
using UnityEngine;

namespace UI
{
    public class FreeProductDisplayController : MonoBehaviour {

        public enum Type
        {
            GACHA_BRONZE,
            GACHA_SILVER,
        }

        public GameObject CooldownGroup;
        public GameObject ClaimGroup;

        public TimerWidgetController TimerController;

        BELNEZA.Client.Model.Product _product;


        public void Init(Type type)
        {
            string productId = string.Empty;
            switch (type)
            {
                case Type.GACHA_BRONZE:
                    productId = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStringConstant("motd_bronze");
                    if( string.IsNullOrEmpty(productId) )
                    {
                        productId = "bronze_box_1";
                    }
                    break;
                case Type.GACHA_SILVER:
                    productId = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStringConstant("motd_silver");
                    if (string.IsNullOrEmpty(productId))
                    {
                        productId = "silver_box_1";
                    }
                    break;
                default:
                    Debug.Log("Unhandled product type: " + type);
                    break;
            }

            // The default case leaves the id empty, so _product keeps its earlier value, null on a
            // first call, and the error is logged.
            if (!string.IsNullOrEmpty(productId))
            {
                _product = ProductsManager.Instance.GetSplitProductById(productId);
            }
            if (_product == null)
            {
                Debug.LogError("Null product for id: " + productId);
                return;
            }

            RefreshDisplay();
        }


        public void OnClickClaim()
        {
            // remember the claimed product in the main mode config
            var config = GameModeManager.Instance.CurrentModeData as MainMode.Config;
            if (config != null)
            {
                config.FreeCoin = _product.ID;
            }

            BELNEZA.Keystone.UI.WindowsManager.Instance.CloseAllWindows(BELNEZA.Keystone.UI.UILayer.POPUP);
            BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("EVENT_OPEN_GACHA");
        }

        void RefreshDisplay()
        {
            // A positive token expiry means the free claim is still on cooldown.
            if (_product.Tokens.ExpiresAt > 0)
            {
                CooldownGroup.SetActive(true);
                ClaimGroup.SetActive(false);
                TimerController.Init((long)_product.Tokens.ExpiresAt, OnExpire);
            }
            else
            {
                CooldownGroup.SetActive(false);
                ClaimGroup.SetActive(true);
            }
        }

        void OnExpire()
        {
            // Zeroing the expiry locally lets RefreshDisplay switch to the claim group without
            // reloading the product.
            _product.Tokens.ExpiresAt = 0;
            RefreshDisplay();
        }
    }    
}
