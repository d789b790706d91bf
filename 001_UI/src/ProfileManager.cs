/*
 * Keeps a static reference to the active ProfileManager and ignores connection state changes.
 */
using BELNEZA.Client;
using BELNEZA.Client.Model;
using UnityEngine;

public class ProfileManager : BELNEZA.Client.ClientListener {
    private static ProfileManager _instance;
    public static ProfileManager Instance { get { return _instance; } }

    /// <summary>
    /// The instance is stored before base.Awake runs, so the last object to wake becomes Instance.
    /// </summary>
    public override void Awake() {
        _instance = this;
        base.Awake();
    }

    public override void OnConnectionStateChange( BELNEZA.Client.ConnectionState state ) { }
}
