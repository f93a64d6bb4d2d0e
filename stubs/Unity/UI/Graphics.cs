// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        Color m_Color = Color.white; bool m_RaycastTarget = true; Material m_Material;
        internal int m_VertexCount;

        public virtual Color color { get => m_Color; set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform
        {
            get
            {
                if (transform is RectTransform rt) return rt;
                return gameObject.AddComponent<RectTransform>() ?? transform as RectTransform;
            }
        }
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer { get { var c = GetComponent<CanvasRenderer>(); return c != null ? c : gameObject.AddComponent<CanvasRenderer>(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() => UiRuntime.s_Gen++;
        public virtual void SetVerticesDirty() { UiRuntime.s_Dirty.Add(this); UiRuntime.s_Gen++; }
        /// <summary>
        /// Does nothing in this stub, while Unity's SetMaterialDirty registers the graphic for a
        /// material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect(); Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        // What the canvas does before drawing: ask the graphic for its mesh.
        internal virtual void Rebuild()
        {
            using var vh = new VertexHelper();
            OnPopulateMesh(vh);
            m_VertexCount = vh.currentVertCount;
        }

        /// <summary>
        /// Always gives the raw rect here. Unity pixel-snaps it through
        /// RectTransformUtility.PixelAdjustRect when the canvas is pixel perfect and not in world
        /// space.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        // Unity's walk up the hierarchy: canvas groups that block raycasts, masks the point is outside of.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.isActiveAndEnabled && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, sp, eventCamera)) return false;
                var mask2 = t.GetComponent<RectMask2D>();
                if (mask2 != null && mask2.isActiveAndEnabled && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, sp, eventCamera)) return false;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        /// <summary>
        /// Sets the renderer colour at once and ignores duration and ignoreTimeScale, whereas Unity
        /// tweens towards the target colour over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var r = canvasRenderer; var cur = r.GetColor();
            r.SetColor(new Color(useRGB ? targetColor.r : cur.r, useRGB ? targetColor.g : cur.g, useRGB ? targetColor.b : cur.b, useAlpha ? targetColor.a : cur.a));
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected internal override void OnRectTransformDimensionsChange() => SetVerticesDirty();
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class VertexHelper : IDisposable
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector4> m_Uv0 = new List<Vector4>();
        readonly List<int> m_Indices = new List<int>();
        public int currentVertCount => m_Positions.Count;
        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, new Vector4(uv0.x, uv0.y, 0, 0));
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void Dispose() { }
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        Sprite m_Sprite; float m_FillAmount = 1, m_Ppu = 1;
        public Sprite sprite { get => m_Sprite; set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
        /// <summary>
        /// type, fillMethod and fillOrigin are plain properties in this stub, while Unity marks the
        /// vertices dirty when any of them changes.
        /// </summary>
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get => m_Ppu; set => m_Ppu = Mathf.Max(.01f, value); }
        internal float PreferredSize(int axis)
        {
            if (m_Sprite == null || m_Sprite.texture == null) return 0;
            return axis == 0 ? m_Sprite.texture.width : m_Sprite.texture.height;
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture != value) { m_Texture = value; SetAllDirty(); } } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public partial class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text != value) { m_Text = value; SetVerticesDirty(); } } }
        /// <summary>
        /// font, alignment, supportRichText and lineSpacing set no dirty flag here, unlike Unity's
        /// Text, whose setters mark it for rebuild.
        /// </summary>
        public Font font { get; set; }
        int m_FontSize = 14;
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1;
        public virtual float preferredWidth => TMPro.TextMetrics.Measure(Visible, fontSize, 0, 0, float.PositiveInfinity).width;
        public virtual float preferredHeight => TMPro.TextMetrics.Measure(Visible, fontSize, 0, (lineSpacing - 1) * 120, rectTransform.rect.width).height;
        internal string Visible => supportRichText ? TMPro.TextMetrics.Strip(m_Text, out _) : m_Text;
    }

    public abstract partial class BaseMeshEffect : UIBehaviour
    {
    }

    public partial class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, .5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public partial class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public partial class RectMask2D : UIBehaviour
    {
    }
}
