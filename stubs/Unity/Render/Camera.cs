// Stand-in for Unity's API (render), written from this game's calls: state and real results, no rendering.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    // Unity's camera math: the camera looks down its local +Z; viewport (0,0) is the bottom left of its pixel rect,
    // which is its normalized `rect` of the screen (or of its target texture).
    public sealed partial class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        Rect viewport = new Rect(0, 0, 1, 1);
        float? fixedAspect;

        public Camera() { cameras.Add(this); }

        internal static void ResetAll() => cameras.Clear();

        static IEnumerable<Camera> Live()
        {
            cameras.RemoveAll(c => c == null);
            return cameras.ToArray();
        }

        public static Camera main
        {
            get
            {
                foreach (var c in Live()) if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        public static Camera[] allCameras
        {
            get { var r = new List<Camera>(); foreach (var c in Live()) if (c.isActiveAndEnabled) r.Add(c); r.Sort((a, b) => a.depth.CompareTo(b.depth)); return r.ToArray(); }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;

        public Rect rect
        {
            get => viewport;
            set
            {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin), x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                viewport = Rect.MinMaxRect(x0, y0, Mathf.Max(x0, x1), Mathf.Max(y0, y1));
            }
        }
        Vector2 TargetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        public Rect pixelRect
        {
            get { var s = TargetSize; return new Rect(viewport.x * s.x, viewport.y * s.y, viewport.width * s.x, viewport.height * s.y); }
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect
        {
            get { if (fixedAspect.HasValue) return fixedAspect.Value; var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; }
            set => fixedAspect = value;
        }
        public void ResetAspect() => fixedAspect = null;

        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        // Half extents of the view at distance 1 (perspective) or absolute (orthographic).
        Vector2 Half => orthographic
            ? new Vector2(orthographicSize * aspect, orthographicSize)
            : new Vector2(Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad));

        Vector3 ToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 FromCamera(Vector3 local) => transform.position + transform.rotation * local;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = ToCamera(position); var h = Half;
            float sx = orthographic ? h.x : h.x * v.z, sy = orthographic ? h.y : h.y * v.z;
            return new Vector3(v.x / sx * 0.5f + 0.5f, v.y / sy * 0.5f + 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var h = Half; float z = position.z;
            float sx = orthographic ? h.x : h.x * z, sy = orthographic ? h.y : h.y * z;
            return FromCamera(new Vector3((position.x * 2f - 1f) * sx, (position.y * 2f - 1f) * sy, z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Whether a world box is at least partly inside this camera's frustum.
        internal bool Sees(Bounds b)
        {
            Vector3 lo = b.min, hi = b.max; var h = Half;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = ToCamera(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
            for (int plane = 0; plane < 6; plane++)
            {
                bool anyInside = false;
                foreach (var v in corners)
                {
                    float sx = orthographic ? h.x : h.x * v.z, sy = orthographic ? h.y : h.y * v.z;
                    float d = plane switch { 0 => v.z - nearClipPlane, 1 => farClipPlane - v.z, 2 => sx - v.x, 3 => sx + v.x, 4 => sy - v.y, _ => sy + v.y };
                    if (d >= 0) { anyInside = true; break; }
                }
                if (!anyInside) return false;
            }
            return true;
        }

        // Nothing is drawn; the target ends up cleared to the background colour, as an empty scene would leave it.
        public void Render()
        {
            // With no target texture Unity renders to the screen; this stub returns instead and
            // leaves the screen's colour as it was.
            if (targetTexture == null) return;
            if (!targetTexture.IsCreated()) targetTexture.Create();
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox) targetTexture.fill = backgroundColor;
        }
    }

    public sealed partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public sealed partial class RenderSettings : Object
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static float reflectionIntensity { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }

        static RenderSettings() => ResetAll();
        internal static void ResetAll()
        {
            ambientMode = AmbientMode.Skybox; ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f); ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f); ambientIntensity = 1f; reflectionIntensity = 1f;
            fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogMode = FogMode.ExponentialSquared; fogDensity = 0.01f;
            fogStartDistance = 0f; fogEndDistance = 300f; skybox = null; sun = null;
        }
    }

    public static partial class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            // clearDepth and depth are never read, since no depth buffer is kept here; Unity
            // clears the depth buffer to depth when clearDepth is true.
            if (!clearColor) return;
            if (RenderTexture.active != null) RenderTexture.active.fill = backgroundColor; else ScreenPixels.fill = backgroundColor;
        }
    }

    // The back buffer's contents: nothing is drawn, so a flat colour (black unless GL.Clear set one).
    internal static class ScreenPixels
    {
        internal static Color fill = Color.black;
        internal static void ResetAll() => fill = Color.black;
    }

    public static partial class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var tex = CaptureScreenshotAsTexture(superSize);
            // The PNG is written at once in this stub, while Unity saves it only after the current
            // frame has finished rendering.
            System.IO.File.WriteAllBytes(filename, tex.EncodeToPNG());
            Object.DestroyImmediate(tex);
        }
        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int k = Mathf.Max(1, superSize);
            var tex = new Texture2D(Screen.width * k, Screen.height * k, TextureFormat.RGBA32, false);
            tex.Fill(ScreenPixels.fill);
            return tex;
        }
    }
}
