// Engine stand-in: Canvas, CanvasGroup, renderers, Screen and QualitySettings. Nothing is
// drawn: these keep the state the game sets and reads. The screen has a fixed size (a setting of the stand-in).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>A root canvas covers the screen: it sits at the screen's centre, so world and screen points agree.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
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

    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; } = new Material();
    }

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
        public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; } }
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
    }

    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 3;
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1); }
    }
}
