// Stand-in for Unity's UnityEngine.UI (uGUI) layout, masking and canvas helpers: LayoutElement, LayoutGroup, HorizontalLayoutGroup, LayoutRebuilder, AspectRatioFitter, CanvasScaler, GraphicRaycaster, RectMask2D. Settings are kept; only HorizontalLayoutGroup computes a layout.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1;
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    /// <summary>Lays its active children out in a row in sibling order, each as wide as its rect and spacing apart,
    /// the row centred on the group (uGUI's layout pass; here once a frame, after LateUpdate's scripts).</summary>
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        void LateUpdate()
        {
            float x = spacing / 2f;
            foreach (Transform child in transform) if (child.gameObject.activeSelf) x -= (Width(child) + spacing) / 2f;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = new Vector3(x + Width(child) / 2f, 0f, child.localPosition.z);
                x += Width(child) + spacing;
            }
        }

        static float Width(Transform t) => t is RectTransform r ? r.sizeDelta.x : 0f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class RectMask2D : UIBehaviour
    {
        public virtual void PerformClipping() { }
    }
}
