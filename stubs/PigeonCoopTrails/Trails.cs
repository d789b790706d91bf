// Stand-in for PigeonCoop's Better Trails (PigeonCoopToolkit.Effects.Trails): inert, keeps its settings (no trail is drawn).
using System;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    [Serializable]
    public class PCTrailRendererData
    {
        public float Lifetime = 1f;
    }

    public abstract class TrailRenderer_Base : MonoBehaviour
    {
        public PCTrailRendererData TrailData = new PCTrailRendererData();
        public bool Emit = true;
    }

    public class SmoothTrail : TrailRenderer_Base { }
}
