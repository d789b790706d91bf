/*
 * Holds authentication status for one live component, reachable through Instance: Awake stores it
 * and OnDestroy clears it. The base Authenticate always reports failure, and derived classes
 * record progress through SetAuthenticationState.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using System;
using BestHTTP.JSON;

public class AuthenticationManager:MonoBehaviour
{
    public bool initialized = false;

    public enum AuthenticationState
    {
        UNKNOWN,
        AUTHENTICATING,
        AUTHENTICATION_COMPLETE
    }

    private AuthenticationState _authState;

    public AuthenticationState AuthState
    {
        get { return _authState; }
    }

    private static AuthenticationManager _this;
    public static AuthenticationManager Instance
    {
        get { return _this; }
    }

    void Awake()
    {
        _this = this;
    }

    /// <summary>
    /// Calls the callback right away with false and ignores force.
    /// </summary>
    public virtual void Authenticate(System.Action<bool> callback, bool force = false)
    {
        callback(false);
    }

    protected void SetAuthenticationState(AuthenticationState at)
    {
        _authState = at;
    }

    void OnDestroy()
    {
        _this = null;
    }
}
