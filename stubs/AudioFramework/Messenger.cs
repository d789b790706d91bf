// Stand-in for the audio framework's Messenger: sends a named message to the components of a GameObject (through GameObject.SendMessage).
using UnityEngine;

public static class Messenger
{
    public static void Broadcast(GameObject target, string eventName)
    {
        if (target != null)
            target.SendMessage(eventName, SendMessageOptions.DontRequireReceiver);
    }
}

public static class Messenger<T>
{
    public static void Broadcast(GameObject target, string eventName, ref T arg)
    {
        if (target != null)
            target.SendMessage(eventName, arg, SendMessageOptions.DontRequireReceiver);
    }
}
