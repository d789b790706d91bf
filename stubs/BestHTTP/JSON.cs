// Stand-in for Best HTTP's BestHTTP.JSON namespace: imported by the game (AuthenticationManager.cs) but nothing of it is used.
namespace BestHTTP.JSON { internal static class UsingOnlyAnchor { } }
