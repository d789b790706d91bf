// Stand-in for the Google Play Games plugin (GooglePlayGames, GooglePlayGames.BasicApi): sign-in always answers "not signed in" (its callback still runs, on the next frame).
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.StandIn;

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes { Success = 0, SignInRequired = 4 }

    public class PlayerStats { }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public bool IsAuthenticated() => false;

        public void Authenticate(Action<bool> callback, bool silent) => Player.Post(() => callback?.Invoke(false));

        public void SignOut() { }
    }

    public class PlayGamesLocalUser
    {
        public void GetStats(Action<CommonStatusCodes, PlayerStats> callback) => Player.Post(() => callback?.Invoke(CommonStatusCodes.SignInRequired, new PlayerStats()));
    }
}
