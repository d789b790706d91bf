/*
 * Adds this component to the FX manager's message listener list when it awakes or is reset in the
 * editor, and removes it when it is destroyed.
 */
using UnityEngine;


[ExecuteInEditMode]
public class FXMessageListener : MonoBehaviour
{
    void Awake()
    {
        FXManager.Instance.RegisterMessageListener(this);
    }

    void Reset()
    {
        FXManager.Instance.RegisterMessageListener(this);
    }

    void OnDestroy()
    {
        FXManager.Instance.UnRegisterMessageListener(this);
    }
}
