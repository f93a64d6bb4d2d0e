// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        ScaleMode m_Mode; Vector2 m_Ref = new Vector2(800, 600); ScreenMatchMode m_Match; float m_Weight, m_Factor = 1;
        public ScaleMode uiScaleMode { get => m_Mode; set { m_Mode = value; RectTransform.s_RootEpoch++; } }
        public Vector2 referenceResolution { get => m_Ref; set { m_Ref = value; RectTransform.s_RootEpoch++; } }
        public ScreenMatchMode screenMatchMode { get => m_Match; set { m_Match = value; RectTransform.s_RootEpoch++; } }
        public float matchWidthOrHeight { get => m_Weight; set { m_Weight = value; RectTransform.s_RootEpoch++; } }
        public float scaleFactor { get => m_Factor; set { m_Factor = value; RectTransform.s_RootEpoch++; } }

        internal float Factor()
        {
            // ConstantPhysicalSize falls back to scaleFactor here, whereas Unity derives its
            // factor from the screen DPI and the physical unit.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            float sx = Screen.width / referenceResolution.x, sy = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(sx, sy);
                case ScreenMatchMode.Shrink: return Mathf.Max(sx, sy);
                default: return MathF.Pow(2, Mathf.Lerp(MathF.Log2(sx), MathF.Log2(sy), matchWidthOrHeight));
            }
        }
        protected override void OnEnable() { base.OnEnable(); RectTransform.s_RootEpoch++; }
        protected override void OnDisable() { RectTransform.s_RootEpoch++; base.OnDisable(); }
    }

    public partial class GraphicRaycaster : BaseRaycaster
    {
    }

    public abstract partial class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get => m_padding; set { m_padding = value; UiRuntime.s_Gen++; } } RectOffset m_padding = new RectOffset();
        internal readonly Vector3[] m_Total = new Vector3[2];
        internal abstract void Calc(int axis, UiLayout pass);
        internal abstract void Place(int axis, UiLayout pass);
        internal List<RectTransform> Children()
        {
            var list = new List<RectTransform>(); var t = transform;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i) is RectTransform c && c.gameObject.activeInHierarchy) list.Add(c);
            return list;
        }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get => m_spacing; set { m_spacing = value; UiRuntime.s_Gen++; } } float m_spacing;
        public bool childForceExpandWidth { get => m_childForceExpandWidth; set { m_childForceExpandWidth = value; UiRuntime.s_Gen++; } } bool m_childForceExpandWidth = true;
        public bool childForceExpandHeight { get => m_childForceExpandHeight; set { m_childForceExpandHeight = value; UiRuntime.s_Gen++; } } bool m_childForceExpandHeight = true;
        public bool childControlWidth { get => m_childControlWidth; set { m_childControlWidth = value; UiRuntime.s_Gen++; } } bool m_childControlWidth = true;
        public bool childControlHeight { get => m_childControlHeight; set { m_childControlHeight = value; UiRuntime.s_Gen++; } } bool m_childControlHeight = true;

        Vector3 ChildSizes(RectTransform child, int axis, UiLayout pass)
        {
            bool control = axis == 0 ? childControlWidth : childControlHeight, expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            Vector3 s;
            if (!control) { float v = child.sizeDelta[axis]; s = new Vector3(v, v, 0); }
            else s = pass.Props(child, axis);
            if (expand) s.z = Mathf.Max(s.z, 1);
            return s;
        }
        internal override void Calc(int axis, UiLayout pass)
        {
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            float min = pad, pref = pad, flex = 0;
            bool other = axis == 0;   // x runs across the vertical stack: the widest child counts
            var kids = Children();
            foreach (var c in kids)
            {
                var s = ChildSizes(c, axis, pass);
                if (other) { min = Mathf.Max(s.x + pad, min); pref = Mathf.Max(s.y + pad, pref); flex = Mathf.Max(s.z, flex); }
                else { min += s.x + spacing; pref += s.y + spacing; flex += s.z; }
            }
            if (!other && kids.Count > 0) { min -= spacing; pref -= spacing; }
            m_Total[axis] = new Vector3(min, Mathf.Max(min, pref), flex);
        }
        internal override void Place(int axis, UiLayout pass)
        {
            var self = (RectTransform)transform;
            float size = self.rect.size[axis];
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            var kids = Children();
            if (axis == 0)
            {
                float inner = size - padding.horizontal;
                foreach (var c in kids)
                {
                    var s = ChildSizes(c, axis, pass);
                    c.Drive(axis, padding.left, control ? Mathf.Clamp(inner, s.x, s.z > 0 ? size : s.y) : c.sizeDelta[axis]);
                }
                return;
            }
            // Children always start at padding.top here, and at padding.left on x. With no
            // childAlignment, unused space is never shared out to centre them or to align them
            // right or bottom, as Unity does.
            float pos = padding.top, mult = 0;
            var total = m_Total[axis];
            float surplus = size - total.y;
            if (surplus > 0 && total.z > 0) mult = surplus / total.z;
            float lerp = total.x != total.y ? Mathf.Clamp01((size - total.x) / (total.y - total.x)) : 0;
            foreach (var c in kids)
            {
                var s = ChildSizes(c, axis, pass);
                float childSize = Mathf.Lerp(s.x, s.y, lerp) + s.z * mult;
                c.Drive(axis, pos, control ? childSize : c.sizeDelta[axis]);
                pos += childSize + spacing;
            }
        }
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public partial class LayoutElement : UIBehaviour
    {
        /// <summary>
        /// This stub's LayoutElement has only preferred sizes. Unity's also has min and flexible
        /// sizes, ignoreLayout and a settable layoutPriority.
        /// </summary>
        public float preferredWidth { get => m_preferredWidth; set { m_preferredWidth = value; UiRuntime.s_Gen++; } } float m_preferredWidth = -1;
        public float preferredHeight { get => m_preferredHeight; set { m_preferredHeight = value; UiRuntime.s_Gen++; } } float m_preferredHeight = -1;
    }

    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        /// <summary>
        /// Only the vertical fit exists here, while Unity's ContentSizeFitter also has
        /// horizontalFit.
        /// </summary>
        public FitMode verticalFit { get => m_verticalFit; set { m_verticalFit = value; UiRuntime.s_Gen++; } } FitMode m_verticalFit;
    }

    public partial class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        AspectMode m_Mode; float m_Ratio = 1; bool m_Applying;
        public AspectMode aspectMode { get => m_Mode; set { m_Mode = value; UiRuntime.s_Gen++; Apply(); } }
        public float aspectRatio { get => m_Ratio; set { m_Ratio = value; UiRuntime.s_Gen++; Apply(); } }
        protected override void OnEnable() { base.OnEnable(); Apply(); }
        protected internal override void OnRectTransformDimensionsChange() => Apply();
        internal void Apply()
        {
            if (m_Applying || !isActiveAndEnabled || !(transform is RectTransform rt)) return;
            m_Applying = true;
            try
            {
                switch (m_Mode)
                {
                    case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_Ratio); break;
                    case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_Ratio); break;
                    case AspectMode.FitInParent:
                    case AspectMode.EnvelopeParent:
                        var ps = rt.ParentSize();
                        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
                        var sd = Vector2.zero;
                        if ((ps.y * m_Ratio < ps.x) ^ (m_Mode == AspectMode.FitInParent)) sd.y = ps.x / m_Ratio - ps.y;
                        else sd.x = ps.y * m_Ratio - ps.x;
                        rt.sizeDelta = sd;
                        break;
                }
            }
            finally { m_Applying = false; }
        }
    }

    public static partial class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { if (layoutRoot != null) new UiLayout().Run(layoutRoot); }
    }

    // One layout pass: per axis, sizes asked bottom-up (memoised), then fitters and groups set rects top-down.
    internal sealed class UiLayout
    {
        readonly Dictionary<RectTransform, Vector3>[] m_Props = { new Dictionary<RectTransform, Vector3>(), new Dictionary<RectTransform, Vector3>() };

        internal void Run(RectTransform root)
        {
            root.SyncTree();
            for (int axis = 0; axis < 2; axis++) Place(root, axis);
        }

        void Place(RectTransform rt, int axis)
        {
            if (!rt.gameObject.activeInHierarchy) return;
            if (axis == 1)
            {
                var fit = rt.GetComponent<ContentSizeFitter>();
                if (fit != null && fit.enabled && fit.verticalFit != ContentSizeFitter.FitMode.Unconstrained)
                {
                    var p = Props(rt, axis);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, fit.verticalFit == ContentSizeFitter.FitMode.MinSize ? p.x : p.y);
                }
                var ar = rt.GetComponent<AspectRatioFitter>(); if (ar != null) ar.Apply();
            }
            var group = rt.GetComponent<LayoutGroup>();
            if (group != null && group.enabled)
            {
                Props(rt, axis);
                group.Place(axis, this);
            }
            for (int i = 0; i < rt.childCount; i++) if (rt.GetChild(i) is RectTransform c) Place(c, axis);
        }

        // (min, preferred, flexible) on one axis, chosen as Unity does: the highest priority wins (a LayoutElement's 1 over the rest's 0), ties take the max.
        internal Vector3 Props(RectTransform rt, int axis)
        {
            if (m_Props[axis].TryGetValue(rt, out var v)) return v;
            float min = 0, pref = 0, flex = 0; int pMin = int.MinValue, pPref = int.MinValue, pFlex = int.MinValue;
            void Offer(int priority, float a, float b, float c)
            {
                Pick(ref min, ref pMin, priority, a); Pick(ref pref, ref pPref, priority, b); Pick(ref flex, ref pFlex, priority, c);
            }
            var group = rt.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) { group.Calc(axis, this); var t = group.m_Total[axis]; Offer(0, t.x, t.y, t.z); }
            var tmp = rt.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled) Offer(0, 0, axis == 0 ? tmp.preferredWidth : tmp.preferredHeight, -1);
            var text = rt.GetComponent<Text>();
            if (text != null && text.enabled) Offer(0, 0, axis == 0 ? text.preferredWidth : text.preferredHeight, -1);
            var image = rt.GetComponent<Image>();
            // In this stub an image's preferred size is its texture's pixel width or height. Unity
            // divides the sprite's rect size by the image's pixels per unit.
            if (image != null && image.enabled) Offer(0, 0, image.PreferredSize(axis), -1);
            var le = rt.GetComponent<LayoutElement>();
            if (le != null && le.enabled) Offer(1, -1, axis == 0 ? le.preferredWidth : le.preferredHeight, -1);
            v = new Vector3(min, Mathf.Max(min, pref), flex);
            m_Props[axis][rt] = v;
            return v;
        }
        static void Pick(ref float value, ref int best, int priority, float candidate)
        {
            if (candidate < 0 || priority < best) return;
            if (priority > best) { value = candidate; best = priority; }
            else if (candidate > value) value = candidate;
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static class UiHooks
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Runtime.BeforeRender += UiRuntime.BeforeRender;
            Runtime.Reset += UiRuntime.Reset;
        }
    }

    internal static class UiRuntime
    {
        internal static readonly HashSet<UnityEngine.UI.Graphic> s_Dirty = new HashSet<UnityEngine.UI.Graphic>();
        // Bumped by anything that can move a rect or change a layout input; a frame with nothing new skips the layout pass.
        internal static int s_Gen = 1; static int s_LaidOut; static long s_Screen;

        internal static void Reset()
        {
            UnityEngine.Canvas.ClearCanvases();
            s_Dirty.Clear(); s_Gen++;
            EventSystem.ClearSystems();
        }
        internal static void BeforeRender() => Update(false);

        // Root canvases, sorted for drawing: by sortingOrder, then creation.
        internal static List<Canvas> Roots()
        {
            Canvas.s_All.RemoveAll(c => c == null);
            return Canvas.s_All.Where(c => c.isActiveAndEnabled && c.isRootCanvas).OrderBy(c => c.sortingOrder).ThenBy(c => c.m_Order).ToList();
        }

        static bool s_Updating;
        internal static void Update(bool force = true)
        {
            if (s_Updating) return;
            s_Updating = true;
            try { Run(force); } finally { s_Updating = false; }
        }
        static void Run(bool force)
        {
            var roots = Roots();
            long screen = ((long)Screen.width << 32) | (uint)Screen.height;
            // The layout pass reruns over every root canvas whenever s_Gen was bumped, the screen
            // size changed or force is set. Unity rebuilds only the layout roots that were marked
            // dirty.
            if (force || s_Gen != s_LaidOut || screen != s_Screen)
            {
                s_Screen = screen;
                foreach (var c in roots) (c.transform as RectTransform)?.EnsureRoot();
                foreach (var c in roots) if (c.transform is RectTransform rt) Object.Safe(() => new UnityEngine.UI.UiLayout().Run(rt));
                s_LaidOut = s_Gen;
            }
            Object.Safe(Canvas.RaiseWillRender);
            var dirty = s_Dirty.ToList(); s_Dirty.Clear();
            foreach (var g in dirty) if (g != null && g.isActiveAndEnabled) Object.Safe(g.Rebuild);   // inactive ones are made dirty again by OnEnable
        }
    }
}
