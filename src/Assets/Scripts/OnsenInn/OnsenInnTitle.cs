/*
 * Draws a ledger-page background mesh, loads saved-game thumbnails only while their rows are
 * visible in a scrolling list, and scrolls that list so a keyboard- or controller-selected row
 * comes into view. Thumbnail visibility is checked every .18 s of unscaled time; a row loads at
 * most once per visible stretch and releases its texture when scrolled out, showing its fallback
 * postcard instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DralaRo
{
    public sealed class StudyReceptionBook : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            // Box takes positions and sizes as fractions of this rect.
            var r = GetPixelAdjustedRect();
            void Box(float x, float y, float width, float height, Color c)
            {
                int i = mesh.currentVertCount;
                mesh.AddVert(new Vector3(r.x + x * r.width, r.y + y * r.height), c, Vector2.zero);
                mesh.AddVert(new Vector3(r.x + (x + width) * r.width, r.y + y * r.height), c, Vector2.zero);
                mesh.AddVert(new Vector3(r.x + (x + width) * r.width, r.y + (y + height) * r.height), c, Vector2.zero);
                mesh.AddVert(new Vector3(r.x + x * r.width, r.y + (y + height) * r.height), c, Vector2.zero);
                mesh.AddTriangle(i, i + 1, i + 2);
                mesh.AddTriangle(i, i + 2, i + 3);
            }
            // The faint base shows only as the bottom .004 strip left uncovered by the page box.
            Box(0, 0, 1, 1, new Color(.85f, .83f, .75f, .45f));
            Box(0, .004f, 1, .996f, new Color(.98f, .969f, .929f));
            // Small marks along the left edge at y .08, .165 and so on while below .94, eleven in
            // all.
            for (float y = .08f; y < .94f; y += .085f) Box(.014f, y, .0015f, .026f, new Color(.69f, .63f, .49f, .32f));
        }
    }


    public sealed class StudyJournalThumbnail : MonoBehaviour
    {
        public StudySave record; public RectTransform viewport; public StudySavePostcard fallback;
        Texture2D texture; RawImage picture; float next; bool attempted;
        readonly Vector3[] corners = new Vector3[4], bounds = new Vector3[4];

        void LateUpdate()
        {
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + .18F;
            if (picture == null) picture = GetComponent<RawImage>();
            ((RectTransform)transform).GetWorldCorners(corners);
            viewport.GetWorldCorners(bounds);
            // A row entirely above or below the viewport gives up its texture and clears
            // attempted, so it loads again when scrolled back.
            if (corners[2].y < bounds[0].y || corners[0].y > bounds[2].y) { Release(); return; }
            if (attempted) return; attempted = true;
            try
            {
                var bytes = StudySaveLibrary.ReadThumbnail(record);
                // Missing data or data of 2 MiB or more leaves the fallback showing.
                if (bytes == null || bytes.Length >= 2 * 1024 * 1024) return;
                // The 2×2 size is only a placeholder; LoadImage resizes the texture to the image.
                var loaded = new Texture2D(2, 2, TextureFormat.RGB24, false) { name = "Journal row photo", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                try
                {
                    if (!loaded.LoadImage(bytes)) return;
                    texture = loaded; picture.texture = loaded; picture.enabled = true; fallback.enabled = false;
                }
                finally { if (texture != loaded) Destroy(loaded); }
            }
            catch (Exception) { /* A single unavailable thumbnail remains a lazy fallback without stopping the game. */ }
        }
        /// <summary>
        /// Resetting next makes the first LateUpdate check visibility at once.
        /// </summary>
        void OnEnable() { picture = GetComponent<RawImage>(); picture.enabled = false; next = 0; }
        void OnDisable() { Release(); }
        void OnDestroy() { Release(); }
        void Release()
        {
            if (picture != null) { picture.texture = null; picture.enabled = false; }
            // Clearing attempted lets the row load again later, and the fallback postcard takes
            // the picture's place.
            if (texture) Destroy(texture); texture = null; attempted = false;
            if (fallback) fallback.enabled = true;
        }
    }

    /// <summary>Keeps any tab/controller-focused journal row meaningfully in view.</summary>
    public sealed class StudyJournalSelection : MonoBehaviour, ISelectHandler
    {
        public ScrollRect scroll;
        public void OnSelect(BaseEventData data)
        {
            if (scroll == null) return;
            // Forcing a canvas update makes the corners reflect the current layout.
            Canvas.ForceUpdateCanvases();
            var item = new Vector3[4]; var view = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(item); scroll.viewport.GetWorldCorners(view);
            // A row sticking out below the viewport gives a positive delta that moves the content
            // up; one sticking out above gives a negative delta; a fully visible row gives zero.
            float delta = item[0].y < view[0].y ? view[0].y - item[0].y : item[2].y > view[2].y ? view[2].y - item[2].y : 0;
            // Dividing by the scroll's world scale turns the world-space gap into the content's
            // local units.
            scroll.content.anchoredPosition += Vector2.up * (delta / scroll.transform.lossyScale.y);
        }
    }
}
