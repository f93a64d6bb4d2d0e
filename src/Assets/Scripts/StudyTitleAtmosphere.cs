/*
 * Draws the title screen. StudyTitleAtmosphere renders nothing itself but crops its background
 * image's UVs each frame to cover its rect. StudyTitleVeil builds either a green fade for the town
 * variant or an ivory panel with a red line under a slanted top edge. StudyTitleChoice shows a
 * marker and wash and recolours the button text while hovered or selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed class StudyTitleAtmosphere : MaskableGraphic
    {
        public RawImage background;
        float started;
        public float Elapsed => Time.unscaledTime - started;

        protected override void OnEnable() { base.OnEnable(); started = Time.unscaledTime; raycastTarget = false; }
        void Update() { RefreshCrop(); }
        public void RefreshCrop()
        {
            if (background == null || background.texture == null) return;
            Rect r = rectTransform.rect;
            // Max(1, height) avoids dividing by zero for a collapsed rect.
            float frame = r.width / Mathf.Max(1, r.height);
            float image = (float)background.texture.width / background.texture.height;
            // Crops the longer axis to cover the frame; a 16:9 frame over a 4:3 image gives w = 1
            // and h = 0.75, starting at y 0.125.
            float w = Mathf.Min(1f, frame / image), h = Mathf.Min(1f, image / frame);
            background.uvRect = new Rect((1f - w) * 0.5f, (1f - h) * 0.5f, w, h);
        }
        /// <summary>
        /// Clears the mesh so this graphic draws nothing.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class StudyTitleVeil : MaskableGraphic
    {
        public bool town;
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear(); Rect r = rectTransform.rect;
            // Adds a full-width quad whose left and right edges take separate bottom and top
            // heights, allowing slanted bands.
            void Strip(float leftBottom, float rightBottom, float leftTop, float rightTop, Color32 tint)
            {
                int i = mesh.currentVertCount;
                mesh.AddVert(new Vector3(r.xMin, leftBottom), tint, Vector2.zero);
                mesh.AddVert(new Vector3(r.xMin, leftTop), tint, Vector2.zero);
                mesh.AddVert(new Vector3(r.xMax, rightTop), tint, Vector2.zero);
                mesh.AddVert(new Vector3(r.xMax, rightBottom), tint, Vector2.zero);
                mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i, i + 2, i + 3);
            }
            if (town)
            {
                Color32 green = new Color32(16, 37, 32, 238);
                mesh.AddVert(new Vector3(r.xMin, r.yMin), green, Vector2.zero);
                // Vertex colours fade from nearly opaque green at the bottom to clear at the top;
                // indices start at 0 because the mesh was just cleared.
                mesh.AddVert(new Vector3(r.xMin, r.yMax), Color.clear, Vector2.zero);
                mesh.AddVert(new Vector3(r.xMax, r.yMax), Color.clear, Vector2.zero);
                mesh.AddVert(new Vector3(r.xMax, r.yMin), green, Vector2.zero);
                mesh.AddTriangle(0, 1, 2); mesh.AddTriangle(0, 2, 3);
                return;
            }
            float inset = r.width * 0.054f;
            Color32 ivory = new Color32(255, 249, 237, 255), red = new Color32(185, 86, 87, 255);
            float cutTop = r.yMax - inset, line = Mathf.Max(2f, r.width * 0.004f);
            Strip(r.yMin, r.yMin, cutTop - line * 2f, r.yMax - line * 2f, ivory);
            Strip(cutTop - line * 2f, r.yMax - line * 2f, cutTop - line, r.yMax - line, red);
            Strip(cutTop - line, r.yMax - line, cutTop, r.yMax, ivory);
        }
    }

    public sealed class StudyTitleChoice : MonoBehaviour,
        UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler,
        UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler
    {
        UnityEngine.UI.Button button; GameObject arrow, selection;
        bool hover, selected;

        public void Bind(UnityEngine.UI.Button target, GameObject marker, GameObject wash = null)
        {
            button = target; arrow = marker; selection = wash; Refresh();
        }
        internal void Refresh()
        {
            // A non-interactable button never shows as active.
            bool active = button != null && button.interactable && (hover || selected);
            if (button != null && button.targetGraphic is TMPro.TMP_Text text)
                text.color = !button.interactable ? button.colors.disabledColor : active ? button.colors.highlightedColor : button.colors.normalColor;
            if (arrow != null) arrow.SetActive(active);
            if (selection != null) selection.SetActive(active);
        }
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData e) { hover = true; Refresh(); }
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData e) { hover = false; Refresh(); }
        public void OnSelect(UnityEngine.EventSystems.BaseEventData e) { selected = true; Refresh(); }
        public void OnDeselect(UnityEngine.EventSystems.BaseEventData e) { selected = false; Refresh(); }
        /// <summary>
        /// Clears hover and selection so a re-enabled choice does not stay highlighted.
        /// </summary>
        void OnDisable() { hover = selected = false; Refresh(); }
    }
}
