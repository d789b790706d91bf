// Stand-in for MegaFiers/MegaShapes (MegaShape, MegaSpline, MegaShapeLoft, MegaLoftLayerBase/Simple): inert data holders, no mesh is built.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MegaShape : MonoBehaviour
{
    public List<MegaSpline> splines = new List<MegaSpline>();
}

[Serializable]
public class MegaSpline
{
    /// <summary>The local point at alpha (0..1) along the spline and its segment; with no knots here, the origin and segment 0.</summary>
    public Vector3 Interpolate(float alpha, bool type, ref int k)
    {
        k = 0;
        return Vector3.zero;
    }
}

public class MegaShapeLoft : MonoBehaviour
{
    public bool rebuild;
}

public class MegaLoftLayerBase : MonoBehaviour
{
    public MegaShape layerPath;
}

public class MegaLoftLayerSimple : MegaLoftLayerBase
{
    public float pathLength = 1f;
}
