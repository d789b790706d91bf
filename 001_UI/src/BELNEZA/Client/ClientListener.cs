/*
 * Base component for subsystems that receive connection state and error notifications from
 * ClientManager. Awake keeps the object across scene loads and registers it with ClientManager,
 * and OnDestroy unregisters it. OnSubSystemState stores the new state before calling the
 * overridable OnConnectionStateChange, so the SubSystemState property already holds the new value
 * inside that override.
 */
using UnityEngine;

namespace BELNEZA.Client
{
    public class ClientListener : MonoBehaviour
    {
        private ConnectionState subSystemState;

        public ConnectionState SubSystemState
        {
            get
            {
                return this.subSystemState;
            }
        }

        public virtual void OnConnectionStateChange(ConnectionState state)
        {

        }

        public void OnSubSystemState(ConnectionState c)
        {
            this.subSystemState = c;
            switch (this.subSystemState)
            {
                case ConnectionState.CONNECTED:
                    break;
                case ConnectionState.DISCONNECTED:
                    break;
                case ConnectionState.CONNECTING:
                    break;
            }
            this.OnConnectionStateChange(this.subSystemState);
        }

        public virtual void OnFatalError(string msg)
        {

        }

        public virtual void OnError(int code, string msg)
        {

        }

        /// <summary>
        /// Subclasses that override Awake must call the base to stay registered.
        /// ClientManager.Instance is used without a null check here, so it must exist before any
        /// listener wakes.
        /// </summary>
        public virtual void Awake()
        {
            DontDestroyOnLoad(this);
            ClientManager.Instance.RegisterSubsystem(this);
        }

        private void OnDestroy()
        {
            // The null check lets a listener be destroyed after ClientManager itself is gone, for
            // example during shutdown.
            if (ClientManager.Instance != null)
            {
                ClientManager.Instance.UnRegisterSubsystem(this);
            }
        }
    }
}
