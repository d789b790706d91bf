// Stand-in for Unity's ParticleSystem: no particles are simulated; it reports no live particles so waits on it end.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool enableEmission { get; set; } = true;
        public bool loop { get; set; }
        public float duration { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public int particleCount => 0;
        public bool isPlaying => false;

        public void Play() { }
        public void Play(bool withChildren) { }
        public void Stop() { }
        public void Stop(bool withChildren) { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => false;
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }
    }
}
