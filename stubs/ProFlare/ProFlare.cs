// Stand-in for ProFlares' ProFlare component: inert, keeps its settings (no lens flare is drawn).
using UnityEngine;

public class ProFlare : MonoBehaviour
{
    public float GlobalScale = 100f;
    public float GlobalBrightness = 1f;
    public Color GlobalTintColor = Color.white;
}
