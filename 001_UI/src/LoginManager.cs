/*
 * Starts the client connection and relays progress lines to an optional title-text callback. Login
 * stores the callback, logs a localized line and calls ClientManager.Connect. AppendLog adds each
 * line to _log and forwards it. OnGUI empties the log on every GUI pass once the client reports
 * ready.
 */
using UnityEngine;

using BELNEZA.Client;





public class LoginManager : ClientListener
{
    public delegate void UpdateTitleText(string text);

    private static LoginManager _instance;
    private string _log = string.Empty;
    protected UpdateTitleText _titleTextCallback;
    public bool loggedin = false;

    public static LoginManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public override void Awake()
    {
        // The instance is set before base.Awake runs.
        _instance = this;
        base.Awake();
    }

    private void Start()
    {
    }

    public void Login(UpdateTitleText func = null)
    {
        _titleTextCallback = func;
        AppendLog( LocalizationManager.Instance.Localize( "ID_SET_1_STEP_11" ) );
        ClientManager.Instance.Connect();
    }

    public void AppendLog(string line)
    {
        // The line is forwarded to the callback even when _log is null.
        if (_log != null)
        {
            _log = _log + "\n" + line;
        }
        if (_titleTextCallback != null)
        {
            _titleTextCallback(line);
        }
    }

    public void OnGUI()
    {
        if (ClientManager.Instance && ClientManager.Instance.IsClientReady)
        {
            _log = string.Empty;
        }
    }
}
