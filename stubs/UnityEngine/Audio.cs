// Stand-in for Unity's audio (AudioClip, AudioSource): no sound; settings are kept.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
    }
}
