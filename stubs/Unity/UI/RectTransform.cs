// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    // anchoredPosition is kept here; localPosition (core's) is pushed from it whenever the rect or the parent rect changes.
    // A direct write of localPosition/position is noticed (it differs from what was pushed) and turned back into anchoredPosition.
    public partial class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(.5f, .5f), m_AnchorMax = new Vector2(.5f, .5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(.5f, .5f);
        Vector3 m_PushedLocal; Vector2 m_PushedRef; Transform m_PushedParent; bool m_Rooting, m_Pushing;
        Rect m_Rect; bool m_RectValid; Transform m_RectParent; Vector2 m_RectParentSize; long m_RootStamp = -1;

        public Vector2 anchorMin { get => m_AnchorMin; set { if (m_AnchorMin != value) Change(() => m_AnchorMin = value); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { if (m_AnchorMax != value) Change(() => m_AnchorMax = value); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { if (m_SizeDelta != value) Change(() => m_SizeDelta = value); } }
        public Vector2 pivot { get => m_Pivot; set { if (m_Pivot != value) Change(() => m_Pivot = value); } }
        public Vector2 anchoredPosition { get { Sync(); return m_AnchoredPosition; } set => Change(() => m_AnchoredPosition = value); }
        public Vector2 offsetMin
        {
            get { Sync(); return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set => Change(() => { var d = value - (m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot)); m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); });
        }
        public Vector2 offsetMax
        {
            get { Sync(); return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set => Change(() => { var d = value - (m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot)); m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); });
        }
        public Rect rect
        {
            get
            {
                var p = parent; Vector2 ps;
                if (p is RectTransform pr) ps = pr.rect.size;
                else
                {
                    long stamp = RootStamp();
                    if (stamp != m_RootStamp) { m_RootStamp = stamp; EnsureRoot(); }
                    ps = Vector2.zero;
                }
                if (m_RectValid && (object)p == (object)m_RectParent && ps.x == m_RectParentSize.x && ps.y == m_RectParentSize.y) return m_Rect;
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                m_Rect = new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h); m_RectValid = true; m_RectParent = p; m_RectParentSize = ps;
                return m_Rect;
            }
        }
        // Root canvases are re-sized when the screen or any canvas/scaler setting changed since they last were.
        internal static int s_RootEpoch;
        static long RootStamp() => ((long)s_RootEpoch << 40) ^ ((long)Screen.width << 20) ^ Screen.height;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var ps = ParentSize();
            var sd = m_SizeDelta; sd[i] = size - ps[i] * (m_AnchorMax[i] - m_AnchorMin[i]); sizeDelta = sd;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0); corners[1] = new Vector3(r.xMin, r.yMax, 0);
            corners[2] = new Vector3(r.xMax, r.yMax, 0); corners[3] = new Vector3(r.xMax, r.yMin, 0);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Sync(); GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        // ---- internals
        // Layout groups drive one axis: anchors to the parent's top left, size and position along the axis.
        internal void Drive(int axis, float pos, float size)
        {
            float ap = axis == 0 ? pos + size * m_Pivot.x : -pos - size * (1 - m_Pivot.y);
            var corner = new Vector2(0, 1);
            if (m_AnchorMin == corner && m_AnchorMax == corner && m_SizeDelta[axis] == size && anchoredPosition[axis] == ap) return;
            Change(() => { m_AnchorMin = corner; m_AnchorMax = corner; m_SizeDelta[axis] = size; m_AnchoredPosition[axis] = ap; });
        }

        internal Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 AnchorRef()
        {
            if (parent is not RectTransform p) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.xMin + r.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), r.yMin + r.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        // core's hook after a write of local TRS or a change of parent: a direct move becomes anchoredPosition, a new parent re-places it.
        internal override void Changed() { UiRuntime.s_Gen++; if (!m_Pushing) Sync(); }

        internal void Sync()
        {
            var lp = localPosition; var p = parent;
            bool moved = lp.x != m_PushedLocal.x || lp.y != m_PushedLocal.y;
            if (!moved && (object)p == (object)m_PushedParent)
            {
                var r = AnchorRef();
                if (r.x == m_PushedRef.x && r.y == m_PushedRef.y) return;
            }
            if (moved) m_AnchoredPosition = new Vector2(lp.x, lp.y) - ((object)p == (object)m_PushedParent ? m_PushedRef : AnchorRef());
            Push();
        }
        void Push()
        {
            var r = AnchorRef(); var lp = localPosition;
            var n = new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, lp.z);
            if (n.x != lp.x || n.y != lp.y) { m_Pushing = true; try { localPosition = n; } finally { m_Pushing = false; } }
            m_PushedLocal = localPosition; m_PushedRef = r; m_PushedParent = parent;
        }
        void Change(Action apply)
        {
            UiRuntime.s_Gen++;
            Sync();
            var before = rect;
            apply();
            m_RectValid = false;
            Push();
            var after = rect;
            if (before.width != after.width || before.height != after.height || before.x != after.x || before.y != after.y) Resized();
        }
        // This rect changed: children follow (keeping their anchoredPosition), behaviours hear of it.
        void Resized()
        {
            for (int i = 0; i < childCount; i++)
                if (GetChild(i) is RectTransform c) c.ParentResized();
            foreach (var b in gameObject.GetComponents<UIBehaviour>()) Safe(b.OnRectTransformDimensionsChange);
        }
        void ParentResized()
        {
            // the parent is unchanged: a direct write since the last push is measured from the old reference
            var lp = localPosition;
            if (lp.x != m_PushedLocal.x || lp.y != m_PushedLocal.y) m_AnchoredPosition = new Vector2(lp.x, lp.y) - m_PushedRef;
            bool had = m_RectValid; var before = m_Rect;
            m_RectValid = false;
            Push();
            var after = rect;
            if (!had || before.width != after.width || before.height != after.height) Resized();
        }
        // Whole-tree check once a frame: picks up reparenting and direct writes.
        internal void SyncTree()
        {
            Sync();
            for (int i = 0; i < childCount; i++) if (GetChild(i) is RectTransform c) c.SyncTree();
        }

        // Root screen-space canvases: size = Screen / scale factor, scale = factor, centred on the screen.
        internal void EnsureRoot()
        {
            if (m_Rooting || parent is RectTransform) return;
            var canvas = GetComponent<Canvas>();
            // In this stub ScreenSpaceCamera canvases get the same screen-pixel size and centring
            // as overlay ones. Unity places such a canvas in front of its worldCamera when one is
            // set.
            if (canvas is null || canvas == null || canvas.renderMode == RenderMode.WorldSpace) return;
            m_Rooting = true;
            try
            {
                var scaler = GetComponent<UnityEngine.UI.CanvasScaler>();
                float f = scaler != null && scaler.enabled ? scaler.Factor() : canvas.m_ScaleFactor;
                if (!(f > 0)) f = 1;
                canvas.m_ScaleFactor = f;
                var size = new Vector2(Screen.width / f, Screen.height / f);
                if (m_AnchorMin != Vector2.zero || m_AnchorMax != Vector2.zero) { m_AnchorMin = Vector2.zero; m_AnchorMax = Vector2.zero; }
                if (localScale != new Vector3(f, f, f)) localScale = new Vector3(f, f, f);
                if (localRotation != Quaternion.identity) localRotation = Quaternion.identity;
                var at = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
                if (position != at) position = at;
                if (m_SizeDelta != size || m_Pivot != new Vector2(.5f, .5f)) Change(() => { m_SizeDelta = size; m_Pivot = new Vector2(.5f, .5f); });
                else Sync();
            }
            finally { m_Rooting = false; }
        }
    }

    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, dir;
            if (cam == null) { origin = new Vector3(screenPoint.x, screenPoint.y, -1000f); dir = Vector3.forward; }
            else { var ray = cam.ScreenPointToRay(screenPoint); origin = ray.origin; dir = ray.direction; }
            var normal = rect.rotation * Vector3.back; var p = rect.position;
            float den = Vector3.Dot(normal, dir);
            if (Mathf.Abs(den) < 1e-8f) return false;
            float t = Vector3.Dot(p - origin, normal) / den;
            worldPoint = origin + dir * t;
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var corners = new Vector3[4];
            foreach (var r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (var c in corners) { var p = root.InverseTransformPoint(c); min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
            return new Bounds((min + max) * .5f, max - min);
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }

    public partial class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        internal static readonly List<Canvas> s_All = new List<Canvas>();
        internal float m_ScaleFactor = 1;
        internal int m_Order = ++s_Count; static int s_Count;

        public Canvas() { s_All.Add(this); RectTransform.s_RootEpoch++; }

        RenderMode m_Mode;
        public RenderMode renderMode { get => m_Mode; set { m_Mode = value; RectTransform.s_RootEpoch++; } }
        public int sortingOrder { get; set; }
        public float scaleFactor
        {
            get { var root = rootCanvas; if (!ReferenceEquals(root, this)) return root.scaleFactor; if (transform is RectTransform rt) _ = rt.rect; return m_ScaleFactor; }
            set { m_ScaleFactor = value; RectTransform.s_RootEpoch++; }
        }
        public bool isRootCanvas => ReferenceEquals(rootCanvas, this);
        public Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null && c.enabled) r = c; } return r; } }

        public static void ForceUpdateCanvases() => UiRuntime.Update();
        internal static void RaiseWillRender() => willRenderCanvases?.Invoke();
        internal static void ClearCanvases() { s_All.Clear(); willRenderCanvases = null; }
    }

    public partial class CanvasGroup : Behaviour
    {
        /// <summary>
        /// This stub's CanvasGroup has no ignoreParentGroups, so every group up the hierarchy can
        /// block Graphic.Raycast. In Unity, a group with ignoreParentGroups set stops the groups
        /// above it from counting.
        /// </summary>
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public partial class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
    }
}
