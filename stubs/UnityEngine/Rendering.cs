// Engine stand-in: Canvas, CanvasGroup, CanvasRenderer, Camera, renderers, Screen and QualitySettings. Nothing is
// drawn: these keep the state the game sets and reads. The screen has a fixed size (a setting of the stand-in).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    /// <summary>A root canvas covers the screen: it sits at the screen's centre, so world and screen points agree.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas { get { Canvas[] all = GetComponentsInParent<Canvas>(true); return all.Length > 0 ? all[all.Length - 1] : this; } }
        public static void ForceUpdateCanvases() { }
        void Awake()
        {
            if (transform.parent == null) transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;
        public Color color { get; set; } = Color.white;
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
        public bool cull { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera current { get { return main; } }
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        /// <summary>An orthographic camera's mapping between world and screen points.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float unitsPerPixel = orthographicSize * 2f / Screen.height;
            Vector3 local = p - transform.position;
            return new Vector3(local.x / unitsPerPixel + Screen.width / 2f, local.y / unitsPerPixel + Screen.height / 2f, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = orthographicSize * 2f / Screen.height;
            return transform.position + new Vector3((p.x - Screen.width / 2f) * unitsPerPixel, (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
        public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) material = value[0]; } }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class LineRenderer : Renderer { public int positionCount { get; set; } public void SetPosition(int i, Vector3 p) { } }
    public sealed class TrailRenderer : Renderer { public float time { get; set; } public void Clear() { } }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    /// <summary>A fixed screen (1920 x 1080 unless the host or a test sets another size).</summary>
    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;
        static bool s_FullScreen = true;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; } }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; } }
        /// <summary>The resolutions a desktop monitor of this stand-in offers.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1280, 1024 }, { 1366, 768 }, { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 }, { 1920, 1200 }, { 2560, 1440 } };
                Resolution[] r = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
                return r;
            }
        }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width; s_Height = height; s_FullScreen = fullscreen;
            Debug.Log("Screen.SetResolution " + width + "x" + height + (fullscreen ? " fullscreen" : " windowed"));
        }
        public static void SetResolution(int width, int height, FullScreenMode mode) { fullScreenMode = mode; SetResolution(width, height, mode != FullScreenMode.Windowed); }
    }

    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 3;
        public static string[] names { get { return (string[])s_Names.Clone(); } }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1); }
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
    }
}
