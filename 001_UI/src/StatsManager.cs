/*
 * Keeps a static reference to the active StatsManager and caches the most recent user stats it is
 * given.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;

public class StatsManager : BELNEZA.Client.ClientListener {
    private static StatsManager _instance;
    public static StatsManager Instance { get { return _instance; } }
    private BELNEZA.Client.Model.UserStat _userStat;
    public BELNEZA.Client.Model.UserStat Stat { get { return _userStat; } }

    public override void Awake() {
        _instance = this;
        base.Awake();
    }

    public override void OnConnectionStateChange( BELNEZA.Client.ConnectionState state ) { }

    /// <summary>
    /// Replaces the cached stats outright; Stat returns null until this is first called.
    /// </summary>
    public void OnStatsUpdate( BELNEZA.Client.Model.UserStat userStat ) {
        _userStat = userStat;
    }
}
