/*
 * Declares a parameterless delegate type returning an int, visible only inside this assembly.
 */
namespace UnityEngine.iOS
{
    internal delegate int internalCall();
}
