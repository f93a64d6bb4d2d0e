/*
 * Highlights a settings row while the pointer is over it or while the event system's selected
 * object sits inside it, and scrolls the enclosing ScrollRect so a newly selected row comes into
 * view. Pointer events and the per-frame Update both go through Apply, which changes the visuals
 * and raises focus only when the active state flips.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaRo
{
    public sealed class StudySettingsRowFocus : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color activeColor = new Color(0.81f, 0.87f, 0.79f, 0.65f);
        public Image fill;
        public GameObject marker;
        public System.Action focus;
        /// <summary>
        /// hover comes from pointer events, wasSelected holds the previous frame's selection so
        /// scrolling happens once per arrival, and active caches the state already applied.
        /// </summary>
        bool hover, active, wasSelected;

        public void OnPointerEnter(PointerEventData data) { hover = true; Apply(); }
        public void OnPointerExit(PointerEventData data) { hover = false; Apply(); }

        void Update()
        {
            Apply();
        }

        void Apply()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            bool selectedHere = selected != null && selected.transform.IsChildOf(transform);
            if (selectedHere && !wasSelected)
            {
                ScrollRect rect = GetComponentInParent<ScrollRect>();
                if (rect != null)
                {
                    // Forces a layout pass so the bounds measured below reflect current sizes.
                    Canvas.ForceUpdateCanvases();
                    Bounds b = RectTransformUtility.CalculateRelativeRectTransformBounds(rect.viewport, transform);
                    Rect view = rect.viewport.rect;
                    Vector2 p = rect.content.anchoredPosition;
                    // If the row's bottom lies below the viewport bottom, content is pushed up by
                    // the gap; for example, viewport yMin -200 and row min -230 gives p.y += 30. A
                    // row above the top is pulled down instead.
                    if (b.min.y < view.yMin) p.y += view.yMin - b.min.y;
                    else if (b.max.y > view.yMax) p.y -= b.max.y - view.yMax;
                    // Keeps content between the top (0) and the maximum scroll; content 800 tall
                    // in a 300 viewport allows 0 to 500.
                    p.y = Mathf.Clamp(p.y, 0f, Mathf.Max(0f, rect.content.rect.height - view.height));
                    rect.content.anchoredPosition = p;
                }
            }
            wasSelected = selectedHere;
            bool next = hover || selectedHere;
            // Returning here means the colour, marker and focus callback change only on
            // transitions, not every frame.
            if (next == active) return;
            active = next;
            if (fill != null) fill.color = active ? activeColor : Color.clear;
            if (marker != null) marker.SetActive(active);
            if (active) focus?.Invoke();
        }
    }
}
