/*
 * Reads Fyber switches and limits from gamedata constants, and turns token ids named by constants
 * into inventory tokens, so every accessor reflects gamedata and inventory at call time. Flags are
 * integer constants compared against 1 or 0, and the retry settings treat 0 as unset and fall back
 * to 5. IsOnCooldown works with the token getters to tell whether a timer token has yet to expire.
 */
using UnityEngine;
using UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA;

namespace UI
{
public class FyberUtils
{
	private static bool _fyberDebugEnabled             = true;

	public static bool IsFyberEnabled()
	{
		// Only the value 1 disables; 0, the default passed here, and any other value leave Fyber
		// enabled.
		int isFyberDisabled = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("fyber_disable", 0);
        if(isFyberDisabled == 1)
        {
            return false;
        }
        return true;
    }

	public static bool IsFyberPrecachingEnabled()
	{
		// The opposite sense to IsFyberEnabled: precaching is on only when the constant is exactly
		// 1.
		int isFyberPrecachingEnabled = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("fyber_enable_precaching", 0);
        if(isFyberPrecachingEnabled == 1)
        {
            return true;
        }
        return false;
    }

    public static InventoryToken GetFyberPrismShopResetToken()
    {
        string tokenId = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("fyber_prism_refresh_timer");
        return InventoryManager.Instance.Inventory.GetToken(tokenId);
    }

    public static InventoryToken GetFyberEmeraldProductToken()
    {
        string tokenId = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("fyber_store_emeralds_token_id");
        return InventoryManager.Instance.Inventory.GetToken(tokenId);
    }

    public static InventoryToken GetFyberPVPChestTimerToken()
	{
		string tokenId = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("fyber_pvp_chest_timer");
		return InventoryManager.Instance.Inventory.GetToken(tokenId);
	}

	public static int GetFyberPVPChestTimerDecreaseTime()
	{
        return GamedataManager.Instance.Gamedata.Constants.GetIntConstant("fyber_pvp_chest_timer_decrease_hours", 0);
	}

    public static bool IsOfferWallEnabled()
    {
        int isOfferWallEnabled = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("should_show_video_ad_on_store", 0);
        // True only when the constant reads 0, so any nonzero value turns the offer wall off.
        return isOfferWallEnabled == 0;
    }

    public static void FyberDebug(string debug)
	{
		if (_fyberDebugEnabled)
		{
		}
	}

	public static bool IsOnCooldown(InventoryToken token)
	{
		// A null token counts as not on cooldown; otherwise the token is cooling down while its
		// expiry lies after the client's current UTC time.
		return (token != null && token.ExpiresAt - ClientManager.Instance.GetUTCTime() > 0);
	}

	public static void ShowFyberTransactionError()
	{
		ClientErrorManager.ShowErrorMessage("ID_ERROR_PROCESSING_FYBER_REQUEST");
	}

	public static int MaxServerAttempts()
	{
		int maxServerAttempts = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ("fyber_max_attempts", 0);
		// Zero means the constant was left at its default, so a fixed 5 attempts is used instead.
		if (maxServerAttempts == 0)
		{
			return 5;
		}
		else
		{
			return maxServerAttempts;
		}
	}

	public static int WaitSeconds()
	{
		int waitSeconds = GamedataManager.Instance.Gamedata.Constants.GetIntConstant ("fyber_wait_retries", 0);
		if(waitSeconds == 0)
		{
			return 5;
		}
		else
		{
			return waitSeconds;
		}
	}
}
}
