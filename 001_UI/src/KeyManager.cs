/*
 * Exposes the most recently awakened KeyManager through a static Instance that survives scene
 * loads. Initialize adds a KeyManager_Android component to the object named ClientManager, if such
 * an object exists.
 */
using UnityEngine;

public class KeyManager : MonoBehaviour
{


    protected static KeyManager _instance;

    public static KeyManager Instance
    {
        get
        {
            return _instance;

        }

    }

    void Awake()
    {
        // Each Awake overwrites _instance, so a later KeyManager replaces the earlier one as
        // Instance.
        _instance = this;
        DontDestroyOnLoad(this);
    }


    public static void Initialize()
    {
        GameObject go = GameObject.Find("ClientManager");
        if (go)
        {
            go.AddComponent<KeyManager_Android>();
        }

    }

    public virtual bool SetKey(string id, string data)
    {
        Debug.Log("TODO");
        return false;

    }

    public virtual string GetKey(string id)
    {
        Debug.Log("TODO");
        return string.Empty;

    }

}

public class KeyManager_Android : MonoBehaviour
{


    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {


    }
}
