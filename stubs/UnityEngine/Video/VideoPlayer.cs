// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoAspectRatio): no video is decoded; Prepare and Play report
// prepareCompleted / loopPointReached on the next frame so the game goes on.
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        private int _run;   // bumped by Stop so that a pending end report of an earlier Play is dropped

        public string url { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
        public ushort controlledAudioTrackCount { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        public void Prepare()
        {
            int run = _run;
            Player.Post(() => { if (run != _run || !this || isPrepared) return; isPrepared = true; prepareCompleted?.Invoke(this); });
        }

        public void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            int run = _run;
            Player.Post(() =>
            {
                if (run != _run || !this) return;
                if (!isPrepared) { isPrepared = true; prepareCompleted?.Invoke(this); }
                isPlaying = false;
                loopPointReached?.Invoke(this);
            });
        }

        public void Stop() { _run++; isPlaying = false; isPrepared = false; }
    }
}
