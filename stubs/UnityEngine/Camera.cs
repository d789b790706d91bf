// Stand-in for Unity's Camera and Canvas family (Camera, Canvas, CanvasGroup, CanvasRenderer and their enums). Nothing is rendered; settings are kept and the point projections are computed.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { foreach (var c in allCameras) if (c.CompareTag("MainCamera")) return c; return null; }
        }
        public static Camera[] allCameras => System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.isActiveAndEnabled);

        /// <summary>
        /// Both view matrices are always identity here, whatever the transform, while Unity derives
        /// them from the camera's position and rotation.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.identity;
        public Matrix4x4 cameraToWorldMatrix => Matrix4x4.identity;
        /// <summary>
        /// This identity default is kept until set; Unity builds the projection from field of view,
        /// aspect and clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographicSize = other.orthographicSize; orthographic = other.orthographic;
            depth = other.depth;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; depthTextureMode = other.depthTextureMode;
            cullingMask = other.cullingMask; targetTexture = other.targetTexture;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// Renders nothing here; Unity renders the camera with the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }

        // Half extents of the view at distance 1 (perspective) or in world units (orthographic).
        private Vector2 HalfExtents(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        /// <summary>Screen pixels (x, y) and the distance along the view axis (z).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(v.z);
            float nx = half.x == 0f ? 0f : v.x / half.x, ny = half.y == 0f ? 0f : v.y / half.y;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            float nx = pixelWidth == 0 ? 0f : position.x / pixelWidth * 2f - 1f, ny = pixelHeight == 0 ? 0f : position.y / pixelHeight * 2f - 1f;
            return transform.position + transform.rotation * new Vector3(nx * half.x, ny * half.y, position.z);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        public void SetColor(Color color) => _color = color;
        public void EnableRectClipping(Rect rect) { }
    }
}
