/*
 * Holds the user's settings and the set of completed first-time-experience IDs, merged from three
 * sources: this device's PlayerPrefs, the server settings and local completions. The IDs live in a
 * dictionary used as a set, with every value 0. Every local addition goes through
 * SetCompletedFteIds, which writes the JSON dictionary to PlayerPrefs only when an ID is new.
 * CompleteFTECheckpoint records IDs locally and, when it reaches a checkpoint step, pushes the
 * whole set to the server. Server responses come back through SettingsCallback, which stores the
 * settings and merges in their FTE IDs. Merging only ever adds IDs; nothing here removes one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;

public class SettingsManager : BELNEZA.Client.ClientListener {
    private static SettingsManager _instance;
    public static SettingsManager Instance { get { return _instance; } }
    private BELNEZA.Client.Model.UserSettings _settings;
    public BELNEZA.Client.Model.UserSettings Settings { get { return _settings; } }

    /// <summary>
    /// Only the keys matter; values are always 0. Keys with the same text are merged, so repeated
    /// completions do not grow it.
    /// </summary>
    private Dictionary<string, int> _completedFteIds = new Dictionary<string, int>();
    private const string PLAYER_PREFS_KEY_FTE_IDS = "PLAYER_PREFS_KEY_FTE_IDS";

    public override void Awake() {
        _instance = this;
        base.Awake();

        // Loads the IDs stored under the current user's prefs key. If no user is set yet, that is
        // the key ending in "_" with an empty user ID.
        UpdateFteListWithPlayerPrefs();
    }

    public void SettingsCallback( BELNEZA.Client.ResponseError err, BELNEZA.Client.Model.UserSettings settings,
        System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.UserSettings> callback ) {
        // On error the cached settings and IDs are left untouched, and the caller gets the error
        // with null settings.
        if ( err != null ) {
            if ( callback != null )
                callback( err, null );
            return;
        }
        _settings = settings;

        // Server IDs are added straight to the dictionary, bypassing SetCompletedFteIds, so they
        // are not written to PlayerPrefs at this point.
        if ( _settings.FTE != null ) {
            for ( int i = 0; i < _settings.FTE.Count; i++ ) {
                if ( !_completedFteIds.ContainsKey( _settings.FTE[i] ) ) {
                    _completedFteIds.Add( _settings.FTE[i], 0 );
                }
            }
        }
        if ( callback != null )
            callback( null, _settings );
    }

    public void CompleteFTECheckpoint( string id, System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.UserSettings> callback = null ) {

        List<FTEData> fteSequence = GamedataManager.Instance.Gamedata.FTE.GetFTESequence( id );
        if ( fteSequence == null || fteSequence.Count <= 0 ) {
            // nothing to complete, no valid sequence
            if ( callback != null )
                callback( null, null );
            return;
        }
        // Gathers the given ID plus the skip IDs of each step up to and including the first
        // checkpoint step. For steps [A skips x; B checkpoint, skips y; C] and id q, the result is
        // [q, x, y] and checkpoint is true.
        List<string> completing = new List<string>();
        completing.Add( id );
        bool checkpoint = false;
        for ( int i = 0; i < fteSequence.Count; i++ ) {
            if ( fteSequence[i].SkipIds != null ) {
                for ( int s = 0; s < fteSequence[i].SkipIds.Count; s++ ) {
                    completing.Add( fteSequence[i].SkipIds[s] );
                }
            }
            if ( fteSequence[i].Checkpoint ) {
                checkpoint = true;
                break;
            }
        }

        SetCompletedFteIds( completing );
        // Only reaching a checkpoint triggers a server sync. Otherwise completions stay local, in
        // memory and in PlayerPrefs, and the callback gets two nulls.
        if ( checkpoint ) {
            BatchUpdateFTE( callback );
        }
        else {
            if ( callback != null )
                callback( null, null );
        }
    }

    public void BatchUpdateFTE( System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.UserSettings> callback ) {

        // Sends every completed ID, not just the new ones. The response is routed through
        // SettingsCallback, which refreshes the settings and merges them back.
        List<string> list = new List<string>();
        foreach ( string key in _completedFteIds.Keys ) {
            list.Add( key );
        }

        ClientManager.Instance.UserSettingsService.BatchUpdateFTE( list, ( BELNEZA.Client.ResponseError err, BELNEZA.Client.Model.UserSettings settings ) => {
            SettingsCallback( err, settings, callback );
        } );
    }

    public List<string> GetCompletedFteIds() {
        // for non-user specific changes
        UpdateFteListWithPlayerPrefs();

        // convert it
        List<string> ids = new List<string>();
        foreach ( string key in _completedFteIds.Keys )
            ids.Add( key );
        return ids;
    }

    public void SaveOptions() {
        ClientManager.Instance.UserSettingsService.SaveOptions( _settings );
    }

    public void GetSettings( System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Model.UserSettings> callback ) {
        ClientManager.Instance.UserSettingsService.GetSettings( ( BELNEZA.Client.ResponseError err, BELNEZA.Client.Model.UserSettings settings ) => {
            SettingsCallback( err, settings, callback );
        } );
    }

    public void CompleteRateMyApp() {
        ClientManager.Instance.UserSettingsService.CompleteRateMyApp( _settings );
    }

    #region Internal Methods
    /// <summary>
    /// Builds the key as prefix + "_" + user ID. A different logged-in user reads and writes a
    /// different prefs entry.
    /// </summary>
    private string GetFtePrefsKey( string prefix ) {
        string key = string.Empty;
        if ( BELNEZA.Client.ClientManager.Instance.User != null ) {
            key = BELNEZA.Client.ClientManager.Instance.User.Id;
        }
        return prefix + "_" + key;
    }

    private void UpdateFteListWithPlayerPrefs() {
        if ( PlayerPrefs.HasKey( GetFtePrefsKey( PLAYER_PREFS_KEY_FTE_IDS ) ) ) {
            Dictionary<string, int> ftes = JsonConvert.DeserializeObject<Dictionary<string, int>>( PlayerPrefs.GetString( GetFtePrefsKey( PLAYER_PREFS_KEY_FTE_IDS ) ) );

            // make it back to list
            List<string> ids = new List<string>();
            foreach ( string key in ftes.Keys ) {
                ids.Add( key );
            }
            SetCompletedFteIds( ids );
        }
    }

    /// <summary>
    /// A null list is ignored. Prefs are rewritten, with the whole dictionary, only when at least
    /// one ID was not already present.
    /// </summary>
    private void SetCompletedFteIds( List<string> fteIds ) {
        if ( fteIds == null )
            return;

        // check if we have to update prefs
        bool saveToPrefs = false;
        for ( int i = 0; i < fteIds.Count; i++ ) {
            if ( !_completedFteIds.ContainsKey( fteIds[i] ) ) {
                // this means we just finished something we've never done before
                // so we need to save to player prefs that we did it
                _completedFteIds.Add( fteIds[i], 0 );
                saveToPrefs = true;
            }
        }

        if ( saveToPrefs ) {
            PlayerPrefs.SetString( GetFtePrefsKey( PLAYER_PREFS_KEY_FTE_IDS ), JsonConvert.SerializeObject( _completedFteIds ) );
            PlayerPrefs.Save();
        }
    }
    #endregion
}
