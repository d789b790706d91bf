// Stand-in for Unity's audio (AudioClip, AudioSource): no sound; settings are kept.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
    }
}
