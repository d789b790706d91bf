// Stand-in for Unity's device services: Screen, SleepTimeout, SystemInfo, DeviceType, Input, Touch, TouchPhase, KeyCode. A fixed 1920x1080 screen, no GPU, no keys, no touches.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 326f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        /// <summary>
        /// The new size shows at once and fullscreen is ignored, while Unity applies a resolution
        /// change only after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The player plays an Android handheld (see Application.platform); host facts where they exist.</summary>
    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Handheld;
        public static string deviceModel => "Stand-in Player";
        public static string deviceName => "Stand-in Player";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>What Unity reports when it runs without a graphics device.</summary>
        public static string graphicsDeviceName => "Null Device";
        /// <summary>
        /// Always false here, since there is no graphics device, while Unity reports what the GPU
        /// supports.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => false;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54 }

    /// <summary>No input device: no keys, buttons or touches.</summary>
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
    }
}
