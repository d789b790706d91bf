/*
 * Signs the player in to Google Play Games on Android and connects that identity to the game's own
 * user account. Authenticate keeps the caller's callback in a field and runs the Play Games
 * sign-in. It then links Google Play to the current user, offers an account switch when a
 * different Google ID is already linked, or logs in with Google Play. The link and switch-dialog
 * handlers report through that same stored callback, and the AUTHENTICATING guard keeps a second
 * sign-in from replacing it mid-flight.
 */
using System;
using System.Collections;
using UnityEngine;
using BELNEZA.Client;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using BELNEZA;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine.SocialPlatforms;

public class AuthenticateAndroid : AuthenticationManager
{
    /// <summary>
    /// When true, a non-forced Authenticate asks the Android activity whether sign-in was declined,
    /// and a yes makes the attempt silent.
    /// </summary>
    public static bool checkSignInDeclined = false;
    private Action<bool> callback;
    public static bool postAuthTokenRequest = false;

    public void OnApplicationPause(bool state)
    {
       
    }

    /// <summary>
    /// Coroutine: waits 0.2 seconds, then starts a non-forced sign-in whose result is ignored.
    /// </summary>
    IEnumerator KickOffAuthenticate()
    {
        yield return new WaitForSeconds(0.2f);
        Authenticate(result =>
        {
        }, false);
    }


    private bool DidUserSignOut()
    {
        // A stored value of 1 marks an explicit sign-out; the default 0 means none.
        var UserSignOutFlag = PlayerPrefs.GetInt("GPGUserSignOutValue", 0);
        return (UserSignOutFlag == 1);
    }

    private bool WasSignInDeclined()
    {
        // Queries the current Unity activity through JNI, so this needs an Android activity
        // exposing IsSignInDeclined.
        AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = cls.GetStatic<AndroidJavaObject>("currentActivity");
        var checkDeclineSignIn = obj.Call<bool>("IsSignInDeclined");
        return checkDeclineSignIn;

    }

    public override void Authenticate(Action<bool> cb, bool force = false)
    {
        // A call made while a sign-in is in progress returns without ever invoking cb.
        if (AuthState == AuthenticationState.AUTHENTICATING)
        {
            return;
        }

        bool silent = false;
        // Because && binds tighter than ||, a stored sign-out makes the attempt silent even when
        // force is true.
        if (!force && checkSignInDeclined && WasSignInDeclined() || DidUserSignOut()) {
                silent = true;

        }
        callback = cb;
        SetAuthenticationState(AuthenticationState.AUTHENTICATING);
        PlayGamesPlatform.Instance.Authenticate(result =>
       {
           // Set before the result is checked, so a failed sign-in also leaves the AUTHENTICATING
           // state.
           SetAuthenticationState(AuthenticationState.AUTHENTICATION_COMPLETE);

           if (result)
           {
               if (ClientManager.Instance.User != null && ClientManager.Instance.User.Google == null)
               {
                   checkSignInDeclined = false;
                   ClientManager.Instance.UserService.LinkGooglePlay(LinkAccountCallback);
               }
               else if (ClientManager.Instance.User != null && ClientManager.Instance.User.Google != null && ClientManager.Instance.User.Google.ID != Social.localUser.id)
               {
                   ShowSwitchAccount();
               }
               else
               {
                   checkSignInDeclined = false;
                   ClientManager.Instance.UserService.LoginWithGooglePlay((err, user) =>
                   {
                       AchievementsManager.Instance.LoadAchievements(() =>
                       {
                           ((PlayGamesLocalUser)Social.localUser).GetStats((rc, stats) =>
                           {
                           });
                       });

                       // Achievement loading is started but not awaited, so success depends only
                       // on the server login returning no error.
                       callback(err == null);
                   }, 0);
               }
           }
           else
           {
               callback(false);
           }
       }, silent);
    }

    public void ShowSwitchAccount()
    {
        BELNEZA.Keystone.UI.Alert.Config config = new BELNEZA.Keystone.UI.Alert.Config
        {
            Title = LocalizationManager.Instance.Localize("ID_GLOBAL_GOOGLE_PLAY"),
            Message = LocalizationManager.Instance.Localize("ID_GLOBAL_GOOGLE_PLAY_SWITCH_ACCOUNT"),
            ShowClose = false,
            WindowActions = new List<Action>() { SwitchAccountCallback, OnCancelAccountSwitchCallback },
            ButtonInfo = new List<string> { "Yes", "No" },
            PrefabName = "UI/Windows/GenericPopupDialogue"
        };
        BELNEZA.Keystone.UI.Alert.Show(config);
    }

    private void SwitchAccountCallback()
    {
        postAuthTokenRequest = true;
        // Neither outcome invokes the stored callback; on success control passes to
        // ClientManager.SwitchAccount.
        ClientManager.Instance.UserService.LoginWithGooglePlay((err, user) =>
        {
            if (err == null)
            {
                checkSignInDeclined = false;
                ClientManager.Instance.SwitchAccount();
            }
            else
            {
                ClientErrorManager.HandleError("Unable to switch account");
            }
        }, 0);
    }

    private void LinkAccountCallback(ResponseError err)
    {
        if (err != null)
        {
            // A 409 leads to the switch prompt instead of a failure, leaving the stored callback
            // pending until the dialog is answered.
            if (err.statusCode == 409)
            {
                ShowSwitchAccount();
            }
            else
            {
                ClientErrorManager.HandleFatalError(err.message);

                callback(false);
            }
        }
        else
        {
            GameEventsManager.Instance.BroadcastMessage("USER_STATS_UPDATED");
            GameEventsManager.Instance.BroadcastMessage("ACCOUNT_UPDATED");

            callback(true);
        }
    }

    public void OnCancelAccountSwitchCallback()
    {
        // Guarded because the public ShowSwitchAccount can open this dialog before any
        // Authenticate call has set the callback.
        if (callback != null)
        {
            callback(false);
        }
    }
}
