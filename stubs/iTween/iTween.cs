// Stand-in for iTween (iTween, iTweenPath): inert, no tween runs.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>Builds the argument table from name/value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { }

    public static void Stop(GameObject target) { }
}

public class iTweenPath : MonoBehaviour { }
