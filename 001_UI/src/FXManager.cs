/*
 * Runs one scene-wide manager for visual effects. It caches two lookup tables, one of effect
 * prefab paths and one of message ids, and loads effect, move and projectile prefabs through the
 * asset manager. It also advances each FX it registered every frame. Preload methods load a prefab
 * itself with TEMPORARY storage and deserialize its tracks with SerializeIn. They then walk those
 * tracks to load the audio event prefabs, EC effects and projectiles the tracks name. Load methods
 * instantiate a copy, bind it to a target object, run SerializeIn and then InitializeAssets, and
 * add it to activeFX or activeMoves. Awake fills the static tables through RefreshDatabase, and
 * OnDestroy empties them.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;


public class FXManager : MonoBehaviour
{
    //Static variables
	static public Dictionary<string, string> fxDB= new Dictionary<string, string>();
    /// <summary>
    /// Maps a message id to the method name that BroadMessageToAllListeners sends. RefreshDatabase
    /// fills it from the DB/fxEventDB JSON text asset.
    /// </summary>
    static public Dictionary<string, string> messageIdDB = new Dictionary<string, string>();
    //Members
    private static FXManager _instance;
    public List<Move> activeMoves=new List<Move>();
    public List<FX> activeFX=new List<FX>();
    public List<GameObject> activeHitList=new List<GameObject>();
    public List<FXMessageListener> activeMessageList = new List<FXMessageListener>();
    /// <summary>
    /// Read by CloneCachedEventList; indexing an id that is not present throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, List<FXEvent>> cachedEventList = new Dictionary<string, List<FXEvent>>();

    /// <summary>
    /// Lazy lookup. When no live instance exists, it searches the scene for an object named
    /// "FXManager" and takes its FXManager component, or else creates that object with a new
    /// FXManager. Adding the component runs Awake, which also sets _instance. If the named object
    /// exists without the component, this returns null.
    /// </summary>
    public static FXManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("FXManager");
                if (go == null)
                {
                    go = new GameObject();
                    go.name = "FXManager";
                    _instance = go.AddComponent<FXManager>();
                }
                else
                {
                    _instance = go.GetComponent<FXManager>();
                }
            }

            return _instance;
        }
    }

    public void Initialize()
    {

    }

    /// <summary>
    /// The most recently awakened manager replaces any earlier _instance, and then the tables are
    /// rebuilt.
    /// </summary>
    void Awake()
    {
        _instance = this;
        RefreshDatabase();
    }

    /// <summary>
    /// Each event is copied with Object.Instantiate and pointed at p as its parent track, so
    /// changes to the clones leave the source events as they are. An empty input list gives an
    /// empty clone.
    /// </summary>
    public List<FXEvent> CloneEventList(List<FXEvent> list,FXTrack p)
    {
        List<FXEvent> clone = new List<FXEvent>();
        for(int i=0;i< list.Count;i++)
        {
            FXEvent t = Object.Instantiate(list[i]);
            t.parentTrack=p;
            clone.Add(t);
        }
        return clone;
    }

    public void ClearCachedEvents()
    {
        cachedEventList.Clear();
    }

    public List<FXEvent> CloneCachedEventList(string id, FXTrack p)
    {
        List<FXEvent> list = cachedEventList[id];
        return CloneEventList(list,p);
    }
    /// <summary>
    /// Clearing the static tables together with _instance means the next Instance access starts
    /// from empty tables. They are refilled in Awake only when Setup.fromMenu is set.
    /// </summary>
    public void OnDestroy()
    {
        fxDB.Clear();
        messageIdDB.Clear();
        _instance = null;
    }
    public void ClearHitEntity()
    {
        activeHitList.Clear();
    }
    public void ClearMessageEntity()
    {
        activeMessageList.Clear();
    }
    /// <summary>
    /// Rebuilds the listener list from scratch out of the FXMessageListener components that
    /// FindObjectsOfType returns, which by default are only those on active objects.
    /// </summary>
    public void RegisterAllMessageListeners()
    {
        ClearMessageEntity();
        FXMessageListener[] fxMessageEntities = GameObject.FindObjectsOfType<FXMessageListener>();
        for (int i = 0; i < fxMessageEntities.Length; i++)
        {
            RegisterMessageListener(fxMessageEntities[i]);
        }
    }
    /// <summary>
    /// Removes only the first match. RegisterHitEntity checks Contains before adding, so
    /// registering through it never creates a second copy.
    /// </summary>
    public void UnRegisterHitEntity(GameObject hit)
    {
        for (int i = 0; i < activeHitList.Count; i++)
        {
            if (activeHitList[i] == hit)
            {
                activeHitList.RemoveAt(i);
                break;
            }
        }
    }
    /// <summary>
    /// Removes the first matching entry only; RegisterMessageListener never adds duplicates.
    /// </summary>
    public void UnRegisterMessageListener(FXMessageListener msgEntity)
    {
        for (int i = 0; i < activeMessageList.Count; i++)
        {
            if (activeMessageList[i] == msgEntity)
            {
                activeMessageList.RemoveAt(i);
                break;
            }
        }
    }
    public void RegisterMessageListener(FXMessageListener msgEntity)
    {
        if(!activeMessageList.Contains(msgEntity))
        {
            activeMessageList.Add(msgEntity);
        }

    }
    /// <summary>
    /// An id missing from messageIdDB does nothing. A known id is turned into a method name, and
    /// each listener receives it through SendMessage with userData as the argument. Listeners
    /// without that method are ignored because of DontRequireReceiver. Destroyed entries compare
    /// equal to null and are skipped, but they stay in the list.
    /// </summary>
    public void BroadMessageToAllListeners(string id,string userData)
    {
        if (messageIdDB.ContainsKey(id))
        {
            string message = messageIdDB[id];
            for (int i = 0; i < activeMessageList.Count; i++)
            {
                if(activeMessageList[i]==null)
                {
                    continue;
                }
                activeMessageList[i].SendMessage(message,userData,SendMessageOptions.DontRequireReceiver);
            }
        }

    }
    /// <summary>
    /// Unlike the broadcast, id is used here directly as the method name, with no messageIdDB
    /// lookup.
    /// </summary>
    public void SendMessageToListener(GameObject go, string id)
    {
        go.SendMessage(id, SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Before the new hit is added, every registered hit has its bloom, UI bloom, vignette, UI
    /// vignette, distortion, environment lighting and UI lighting tracks switched off. This leaves
    /// those screen-wide tracks running only on the new hit. Each registered object needs an
    /// FXProjectile component, because the inner loop reads its track list. Tracks are matched by
    /// exact GetType, so subclasses of these types are left active.
    /// </summary>
    public void RegisterHitEntity(GameObject hit)
    {
        //Reset Bloom + Post effect
        for (int i = 0; i < activeHitList.Count; i++)
        {
            FXProjectile fxp = activeHitList[i].GetComponent<FXProjectile>();
            for (int j = 0; j < fxp.fxTrackList.Count; j++)
            {
                if (fxp.fxTrackList[j].GetType() == typeof(FXBloomTrack)||
                    fxp.fxTrackList[j].GetType() == typeof(FXUIBloomTrack) ||
                    fxp.fxTrackList[j].GetType() == typeof(FXVignetteTrack) ||
                    fxp.fxTrackList[j].GetType() == typeof(FXUIVignetteTrack) ||
                    fxp.fxTrackList[j].GetType() == typeof(FXDistortionTrack) ||
                    fxp.fxTrackList[j].GetType() == typeof(FXEnvironmentLightingTrack) ||
                    fxp.fxTrackList[j].GetType() == typeof(FXUILightingTrack))
                {
                    if (fxp.fxTrackList[j].IsActive)
                    {
                        fxp.fxTrackList[j].IsActive = false;
                    }
                }
            }
        }

        if (!activeHitList.Contains(hit))
        {
            activeHitList.Add(hit);
        }
    }

    /// <summary>
    /// The hit list is emptied on every call, but the tables are rebuilt only when Setup.fromMenu
    /// is true. fxDB.Add throws ArgumentException if two bundle paths share a file name, because
    /// both would map to the same key. messageIdDB is populated without being cleared first.
    /// </summary>
    public void RefreshDatabase()
    {
        activeHitList.Clear();
        //CACHE Database
        if (Setup.fromMenu)
        {
            fxDB.Clear();
            List<string> assetList = BELNEZA.AssetManager.Instance.GetAssetNamesFromBundle("FX_bundle", ".prefab");
            for (int i=0; i<assetList.Count;i++)
		    {
			    string flatString=Path.GetFileNameWithoutExtension(assetList[i]);
			    fxDB.Add(flatString,assetList[i]);
		    }

            TextAsset movesDB = Resources.Load("DB/fxEventDB") as TextAsset;
            Newtonsoft.Json.JsonConvert.PopulateObject(movesDB.text, messageIdDB);
        }
    }


    /// <summary>
    /// Loads the move prefab from fx_bundle/Moves with the requested storage and instantiates a
    /// copy named after id. It binds g as the target and runs SerializeIn before InitializeAssets.
    /// Returns null if the asset does not load. The move is recorded in activeMoves, which Update
    /// does not advance.
    /// </summary>
    public Move LoadMove(string id,GameObject g,BELNEZA.AssetManager.AssetStorage assetStorage= BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {

        GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset("fx_bundle/Moves/" + id + ".prefab", assetStorage) as GameObject;
        if (fxObj != null)
        {
            GameObject go =Instantiate(fxObj);
            go.name = id;
            Move move = go.GetComponent<Move>();
            move.targetEntity = g;
            move.SerializeIn(id);
            move.InitializeAssets();
            activeMoves.Add(move);
            return move;
        }
        return null;
    }

    /// <summary>
    /// Answers only from fxDB, which is filled only on the Setup.fromMenu path of RefreshDatabase.
    /// </summary>
    public bool DoesFXExist(string id)
    {
        if (fxDB.ContainsKey(id))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns at once when the projectile prefab is already loaded, so a projectile named by many
    /// moves is walked only once. Otherwise the prefab itself, not a copy, is loaded with TEMPORARY
    /// storage and deserialized. Then its audio events and EC source effect are loaded.
    /// </summary>
    public void PreloadProjectile(string id, BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        string prefabId = "fx_bundle/Projectiles/" + id + ".prefab";
        if (BELNEZA.AssetManager.Instance.GetLoadedAsset(prefabId) != null)
        {
            return;
        }

        GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset(prefabId, BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
        if (fxObj != null)
        {
            FXProjectile fx = fxObj.GetComponent<FXProjectile>();
            fx.SerializeIn(id);
           
            for (int i = 0; i < fx.fxTrackList.Count; i++)
            {
                // For each audio event, the path is built from audioId, and prefabs already loaded
                // are skipped.
                if (fx.fxTrackList[i].GetType() == typeof(FXAudioTrack))
                {
                    List<FXPlayAudioEvent> evList = fx.fxTrackList[i].GetEventsFromTrack<FXPlayAudioEvent>();
                    for (int j = 0; j < evList.Count; j++)
                    {
                        string audioAssetString = "Audio_Bundle/Events/General/" + evList[j].audioId + ".prefab"; 
                        if (BELNEZA.AssetManager.Instance.GetLoadedAsset(audioAssetString) != null)
                        {
                            continue;
                        }
                        BELNEZA.AssetManager.Instance.LoadAsset("Audio_Bundle/Events/General/"+evList[j].audioId + ".prefab", BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                    }
                }

                // The source prefab's name is used as an EC effect id, so it must match a file
                // under fx_bundle/EC.
                if (fx.fxTrackList[i].GetType() == typeof(FXECTrack))
                {
                    FXECTrack trak = fx.fxTrackList[i] as FXECTrack;
                    if (trak.SrcPrefab != null)
                    {
                        PreloadFX(trak.SrcPrefab.name, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A null or empty id gives null. If the move prefab is already loaded, its Move component is
    /// returned without walking its tracks again; a loaded object that is not a GameObject gives
    /// null. Otherwise the prefab is loaded TEMPORARY and deserialized, and its tracks are scanned.
    /// Audio tracks load their events, FXECTrack loads its source effect through PreloadFX, and
    /// FXProjectileTrack loads its hit and flight projectiles. Each of those projectiles then loads
    /// its own audio and effects. Returns null if the load fails.
    /// </summary>
    public Move PreloadMove(string id,BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        string prefabId = "fx_bundle/Moves/" + id + ".prefab";
        BELNEZA.AssetManager.AssetInfo existingAsset = BELNEZA.AssetManager.Instance.GetLoadedAsset(prefabId);
        if (existingAsset != null)
        {
            GameObject gObj = existingAsset.obj as GameObject;
            if (gObj == null)
            {
                return null;
            }
            return gObj.GetComponent<Move>();
        }
        else
        {
            GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset(prefabId, BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
            Move move = null;
            if (fxObj != null)
            {
                move = fxObj.GetComponent<Move>();
                move.SerializeIn(id);
                for (int i = 0; i < move.fxTrackList.Count; i++)
                {
                    if (move.fxTrackList[i].GetType() == typeof(FXAudioTrack))
                    {
                        List<FXPlayAudioEvent> evList = move.fxTrackList[i].GetEventsFromTrack<FXPlayAudioEvent>();
                        for (int j = 0; j < evList.Count; j++)
                        {
                            string audioAssetString = "Audio_Bundle/Events/General/" + evList[j].audioId + ".prefab";

                            if (BELNEZA.AssetManager.Instance.GetLoadedAsset(audioAssetString) != null)
                            {
                                continue;
                            }
                            BELNEZA.AssetManager.Instance.LoadAsset(audioAssetString, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                        }
                    }
                    if (move.fxTrackList[i].GetType() == typeof(FXECTrack))
                    {
                        FXECTrack trak = move.fxTrackList[i] as FXECTrack;
                        if (trak.srcPrefab != null)
                        {
                            Instance.PreloadFX(trak.srcPrefab.name, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                        }
                    }

                    //Process ProjectileFX Resources
                    if (move.fxTrackList[i].GetType() == typeof(FXProjectileTrack))
                    {
                        FXProjectileTrack trak = move.fxTrackList[i] as FXProjectileTrack;
                        if (trak.hitProjectile != null)
                        {
                            Instance.PreloadProjectile(trak.hitProjectile.name, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                        }

                        if (trak.flightProjectile != null)
                        {
                            Instance.PreloadProjectile(trak.flightProjectile.name, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                        }
                    }
                }
        }
            return move;
        }
    }


    /// <summary>
    /// Coroutine form of an EC effect preload. It requests the prefab through the callback overload
    /// of LoadAsset and deserializes it inside the callback. The caller's coroutine resumes on the
    /// first frame after the callback has run.
    /// </summary>
    public IEnumerator PreloadFXAsync(string id, BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        string assetId = "fx_bundle/EC/" + id + ".prefab";
        // done starts as false, so the wait loop below runs until the callback has finished.
        bool done = false;

        BELNEZA.AssetManager.Instance.LoadAsset(assetId, (UnityEngine.Object obj) =>
        {
            GameObject fxObj = obj as GameObject;
            FX fx = fxObj.GetComponent<FX>();
            fx.SerializeIn(id);
            for (int i = 0; i < fx.fxTrackList.Count; i++)
            {
                if (fx.fxTrackList[i].GetType() == typeof(FXAudioTrack))
                {
                    List<FXPlayAudioEvent> evList = fx.fxTrackList[i].GetEventsFromTrack<FXPlayAudioEvent>();
                    for (int j = 0; j < evList.Count; j++)
                    {
                        string audioAssetString = "Audio_Bundle/Events/General/" + evList[j].audioId + ".prefab";
                        if (BELNEZA.AssetManager.Instance.GetLoadedAsset(audioAssetString) != null)
                        {
                            continue;
                        }
                    }
                }
            }
            done = true;
            Debug.LogError("DONE");
        }, BELNEZA.AssetManager.AssetStorage.TEMPORARY, false);
        
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same pattern as PreloadProjectile, but for effects under fx_bundle/EC, and only audio tracks
    /// are followed. Already loaded effects return at once.
    /// </summary>
    public void PreloadFX(string id, BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        string assetId = "fx_bundle/EC/" + id + ".prefab";
        if (BELNEZA.AssetManager.Instance.GetLoadedAsset(assetId)!=null)
        {
            return;
        }
        GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset(assetId, BELNEZA.AssetManager.AssetStorage.TEMPORARY) as GameObject;
        if (fxObj != null)
        {
            FX fx = fxObj.GetComponent<FX>();
            fx.SerializeIn(id);
            for (int i = 0; i < fx.fxTrackList.Count; i++)
            {
                if (fx.fxTrackList[i].GetType() == typeof(FXAudioTrack))
                {
                    List<FXPlayAudioEvent> evList = fx.fxTrackList[i].GetEventsFromTrack<FXPlayAudioEvent>();
                    for (int j = 0; j < evList.Count; j++)
                    {
                        string audioAssetString = "Audio_Bundle/Events/General/" + evList[j].audioId + ".prefab";
                        if (BELNEZA.AssetManager.Instance.GetLoadedAsset(audioAssetString) != null)
                        {
                            continue;
                        }

                        BELNEZA.AssetManager.Instance.LoadAsset(audioAssetString, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Instantiates a copy of the EC prefab, binds g, then runs SerializeIn and InitializeAssets in
    /// that order. The copy goes into activeFX, so Update advances it every frame. Returns null
    /// when the load fails.
    /// </summary>
    public FX LoadFX(string id,GameObject g,BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        GameObject fxObj = BELNEZA.AssetManager.Instance.LoadAsset("fx_bundle/EC/" + id + ".prefab", assetStorage) as GameObject;
        if (fxObj != null)
        {
            GameObject go =Instantiate(fxObj);
            go.name = id;
            FX fx = go.GetComponent<FX>();
           
            fx.targetEntity = g;
            fx.SerializeIn(id);
            fx.InitializeAssets();
            activeFX.Add(fx);
            return fx;
        }
        return null;
    }

    /// <summary>
    /// Callback version of LoadFX. The callback runs once, with null when the loaded object is not
    /// a GameObject.
    /// </summary>
    public void LoadFXAsync(string id, GameObject g, System.Action<UnityEngine.Object> loadedCallback, BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        BELNEZA.AssetManager.Instance.LoadAsset("fx_bundle/EC/" + id + ".prefab", (UnityEngine.Object obj) =>
        {
            GameObject fxObj = obj as GameObject;
            if (fxObj != null)
            {
                GameObject go = Instantiate(fxObj);
                go.name = id;
                FX fx = go.GetComponent<FX>();
                
                fx.targetEntity = g;
                fx.SerializeIn(id);
                fx.InitializeAssets();
                activeFX.Add(fx);
                // The callback is given the instance that was created and registered.
                loadedCallback(go);
                return;
            }
            loadedCallback(null);
            return;
        }, assetStorage);
        
    }

    /// <summary>
    /// Skips the asset manager: it instantiates src directly and uses src's name as the SerializeIn
    /// id. A null src gives null.
    /// </summary>
    public FX LoadFX(GameObject src, GameObject g, BELNEZA.AssetManager.AssetStorage assetStorage = BELNEZA.AssetManager.AssetStorage.PERMANENT)
    {
        if (src != null)
        {
            GameObject go = Instantiate(src);
            go.name = src.name;
            FX fx = go.GetComponent<FX>();
          
            fx.targetEntity = g;
            fx.SerializeIn(src.name);
            fx.InitializeAssets();
            activeFX.Add(fx);
            return fx;
        }
        return null;
    }

    /// <summary>
    /// Stop is called only when fx is found in activeFX; the entry stays in the list.
    /// </summary>
    public void StopFX(FX fx)
    {
        for (int i = 0; i < activeFX.Count; i++)
        {
            if (activeFX[i] != null && activeFX[i] == fx)
            {
                fx.Stop();
            }
        }
    }
    /// <summary>
    /// Runs only when Setup.fromMenu is true. Destroyed entries are removed in place, and i is
    /// stepped back so the element shifted into slot i is still updated this frame. For example,
    /// with [A, null, B], slot 1 is removed, i goes back to 0 and then forward to 1, and B is
    /// updated.
    /// </summary>
    public void Update()
    {
        if (Setup.fromMenu)
        {
            for (int i = 0; i < activeFX.Count; i++)
            {
                if (activeFX[i] != null)
                {
                    activeFX[i].UpdateState(Time.deltaTime);
                }
                else
                {
                    activeFX.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
