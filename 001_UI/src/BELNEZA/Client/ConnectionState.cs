namespace BELNEZA.Client
{
    /// <summary>
    /// State of the connection to the game server, as ClientManager pushes it to every registered
    /// ClientListener. A subsystem may report itself CONNECTING again while it still fetches its
    /// own data.
    /// </summary>
    public enum ConnectionState
    {
        CONNECTED,
        DISCONNECTED,
        CONNECTING
    }
}
