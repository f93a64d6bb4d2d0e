/*
 * Draws UI imagery procedurally and gives buttons a small hover-and-press motion. StudyUiPortrait
 * and StudyUiLandscape rebuild their meshes in OnPopulateMesh. The portrait draws through
 * StudyIconCanvas on a square grid, while the landscape adds flat-colored polygons stretched over
 * its rect. StudyUiLift moves a child face rect while it is hovered or pressed, plays sounds
 * through StudyAudio and gives way to StudyPreferences.ReduceUiMotion. StudyUiSkin builds one
 * shared rounded nine-slice sprite on first access and destroys it once the count kept by Retain
 * and Release drops back to zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>
    /// Paints a bust of a character. Identity picks one of eight hair and clothing palettes and
    /// hair shapes, and mood swaps the eye, brow and mouth shapes.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class StudyUiPortrait : MaskableGraphic
    {
        /// <summary>
        /// Any int is accepted. Identity folds it into 0–7, and the parity of variant / 8 adds a
        /// tint, so variant 11 gives identity 3 tinted and variant 3 gives identity 3 untinted.
        /// </summary>
        public int variant;
        /// <summary>
        /// Only 1 and 2 change the face; any other value draws the default eyes, brows and mouth.
        /// </summary>
        public int mood;

        /// <summary>
        /// The double modulo keeps negative input in range, because C# % keeps the sign of the
        /// dividend: variant -3 gives (-3 + 8) % 8 = 5.
        /// </summary>
        public int Identity => ((variant % 8) + 8) % 8;

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            // The art is fitted to a centered square whose side is the shorter edge, so a 100 by
            // 60 rect draws a 60-unit square inset 20 units on the left and right.
            var outer = GetPixelAdjustedRect();
            float s = Mathf.Min(outer.width, outer.height);
            var rect = new Rect(outer.center - Vector2.one * (s / 2), Vector2.one * s);
            var draw = new StudyIconCanvas(mesh, rect, color, s * Mathf.Abs(rectTransform.lossyScale.x));
            int identity = Identity;
            // On-screen size includes the lossy x-scale; below 45 units, the fine highlights
            // guarded by dense are skipped.
            bool dense = s * Mathf.Abs(rectTransform.lossyScale.x) < 45f;
            var edge = StudyIconCanvas.Edge;
            var cream = new Color(1f, .955f, .84f);
            var light = new Color(1f, .82f, .68f);
            var blush = new Color(.89f, .65f, .51f);
            var lip = new Color(.84f, .48f, .4f);
            // Both palettes are indexed by identity, so each needs exactly eight entries.
            var hairColors = new[] { new Color(.28f, .22f, .19f), new Color(.33f, .23f, .18f), new Color(.23f, .26f, .28f), new Color(.43f, .3f, .21f), new Color(.68f, .66f, .59f), new Color(.63f, .66f, .65f), new Color(.23f, .29f, .3f), new Color(.39f, .28f, .22f) };
            var clothColors = new[] { new Color(.33f, .59f, .51f), new Color(.73f, .43f, .35f), new Color(.36f, .47f, .59f), new Color(.7f, .57f, .34f), new Color(.58f, .49f, .6f), new Color(.35f, .48f, .47f), new Color(.62f, .43f, .43f), new Color(.44f, .57f, .38f) };
            var hair = hairColors[identity];
            var cloth = clothColors[identity];
            // Integer division truncates toward zero, so variants -7 to 7 stay untinted, while 8
            // to 15 and -15 to -8 blend hair 20% and cloth 22% toward fixed tones.
            if ((variant / 8) % 2 != 0) { hair = Color.Lerp(hair, new Color(.44f, .33f, .25f), .2f); cloth = Color.Lerp(cloth, new Color(.65f, .61f, .44f), .22f); }
            // Shapes enter the mesh in call order, so these extras for identities 1 and 6 and the
            // back hair below lie beneath the clothing and face added after them.
            if (identity == 1) { draw.Oval(48, 53, 8, 8, edge); draw.Oval(48, 53, 6.7f, 6.7f, hair); draw.Curve(cream, 1.5f, new Vector2(45, 58), new Vector2(49, 60), new Vector2(53, 56), new Vector2(51, 53)); }
            if (identity == 6) draw.Bezier(hair, 2, new Vector2(16, 51), new Vector2(1, 50), new Vector2(5, 28), new Vector2(14, 20), new Vector2(8, 34), new Vector2(21, 39), new Vector2(16, 51));
            if (identity == 0) draw.Bezier(hair, 2.2f, new Vector2(12, 25), new Vector2(9, 43), new Vector2(10, 59), new Vector2(28, 61), new Vector2(46, 65), new Vector2(55, 54), new Vector2(52, 25), new Vector2(42, 20), new Vector2(21, 20), new Vector2(12, 25));
            else if (identity == 1) draw.Bezier(hair, 2.2f, new Vector2(16, 39), new Vector2(11, 54), new Vector2(21, 63), new Vector2(33, 61), new Vector2(48, 61), new Vector2(54, 50), new Vector2(48, 36), new Vector2(44, 28), new Vector2(21, 27), new Vector2(16, 39));
            else draw.Bezier(hair, 2.2f, new Vector2(14, 38), new Vector2(7, 54), new Vector2(18, 63), new Vector2(31, 61), new Vector2(47, 65), new Vector2(57, 52), new Vector2(50, 36), new Vector2(50, 28), new Vector2(44, 24), new Vector2(38, 25), new Vector2(23, 22), new Vector2(15, 26), new Vector2(14, 38));
            draw.Bezier(cloth, 2.4f, new Vector2(9, 6), new Vector2(9, 17), new Vector2(18, 23), new Vector2(27, 24), new Vector2(30, 20), new Vector2(34, 20), new Vector2(37, 24), new Vector2(47, 23), new Vector2(55, 16), new Vector2(55, 6), new Vector2(43, 3), new Vector2(21, 3), new Vector2(9, 6));
            // A darker panel on the right of the clothing, blended 19% toward the edge color.
            draw.Bezier(Color.Lerp(cloth, edge, .19f), 0, new Vector2(36, 22), new Vector2(49, 21), new Vector2(53, 16), new Vector2(53, 7), new Vector2(47, 5), new Vector2(42, 5), new Vector2(38, 6), new Vector2(42, 13), new Vector2(39, 20), new Vector2(36, 22));
            // Filled parts are drawn first in the edge color and then slightly smaller in their
            // fill, which leaves a visible outline; the ear ovals below repeat this.
            draw.Round(26, 18, 12, 15, 3, edge);
            draw.Round(27.4f, 18, 9.2f, 14, 2, light);
            draw.Round(27.4f, 24, 9.2f, 5, 1, blush);
            draw.Outline(cream, 1.5f, new Vector2(24, 24), new Vector2(32, 18), new Vector2(39, 24), new Vector2(43, 20), new Vector2(34, 10), new Vector2(28, 11), new Vector2(20, 21));
            draw.Stroke(edge, 1.2f, new Vector2(24, 23), new Vector2(34, 13));
            draw.Stroke(edge, 1.2f, new Vector2(39, 23), new Vector2(29, 12));
            draw.Round(18, 6, 28, 4, 1, new Color(.86f, .69f, .37f));
            draw.Oval(16, 37, 3.7f, 4.5f, edge); draw.Oval(48, 37, 3.7f, 4.5f, edge);
            draw.Oval(16, 37, 2.3f, 3.1f, light); draw.Oval(48, 37, 2.3f, 3.1f, light);
            // Identities 2 and 5 push the side points of the face outline 2 units outward on each
            // side.
            float note = identity is 2 or 5 ? 2 : 0;
            draw.Bezier(light, 2.2f, new Vector2(17, 48), new Vector2(19, 57), new Vector2(43, 57), new Vector2(47, 48), new Vector2(50 + note, 41), new Vector2(48 + note, 31), new Vector2(40 + note, 27), new Vector2(35, 23), new Vector2(28, 23), new Vector2(23 - note, 27), new Vector2(16 - note, 31), new Vector2(14 - note, 41), new Vector2(17, 48));
            draw.Curve(blush, 1.2f, new Vector2(45, 42), new Vector2(48, 34), new Vector2(42, 29), new Vector2(37, 27));
            // Front hair is drawn after the face so it overlaps the forehead. Identity 5 uses two
            // separate side locks instead, and identity 7 takes the final branch.
            if (identity == 0) draw.Bezier(hair, 1.8f, new Vector2(14, 44), new Vector2(11, 56), new Vector2(22, 63), new Vector2(34, 60), new Vector2(46, 62), new Vector2(53, 53), new Vector2(49, 43), new Vector2(42, 45), new Vector2(39, 51), new Vector2(37, 54), new Vector2(30, 47), new Vector2(23, 45), new Vector2(14, 44));
            else if (identity == 1) draw.Bezier(hair, 1.8f, new Vector2(15, 45), new Vector2(12, 57), new Vector2(29, 64), new Vector2(40, 59), new Vector2(51, 58), new Vector2(53, 50), new Vector2(49, 44), new Vector2(42, 45), new Vector2(37, 52), new Vector2(35, 56), new Vector2(28, 47), new Vector2(23, 46), new Vector2(15, 45));
            else if (identity == 2) draw.Bezier(hair, 1.8f, new Vector2(15, 46), new Vector2(13, 57), new Vector2(26, 63), new Vector2(39, 58), new Vector2(50, 60), new Vector2(54, 51), new Vector2(50, 44), new Vector2(45, 46), new Vector2(40, 50), new Vector2(36, 54), new Vector2(29, 50), new Vector2(22, 47), new Vector2(15, 46));
            else if (identity == 3) draw.Bezier(hair, 1.8f, new Vector2(14, 45), new Vector2(8, 49), new Vector2(15, 55), new Vector2(19, 56), new Vector2(18, 63), new Vector2(28, 63), new Vector2(32, 59), new Vector2(39, 64), new Vector2(47, 59), new Vector2(47, 55), new Vector2(55, 52), new Vector2(54, 47), new Vector2(48, 44), new Vector2(42, 44), new Vector2(43, 51), new Vector2(38, 53), new Vector2(32, 47), new Vector2(24, 53), new Vector2(20, 47), new Vector2(17, 46), new Vector2(15, 44), new Vector2(14, 45));
            else if (identity == 4) draw.Bezier(hair, 1.8f, new Vector2(13, 43), new Vector2(6, 48), new Vector2(14, 56), new Vector2(19, 55), new Vector2(16, 64), new Vector2(28, 64), new Vector2(32, 59), new Vector2(41, 64), new Vector2(47, 59), new Vector2(47, 54), new Vector2(55, 53), new Vector2(55, 46), new Vector2(50, 42), new Vector2(43, 44), new Vector2(43, 49), new Vector2(38, 52), new Vector2(29, 48), new Vector2(25, 53), new Vector2(20, 49), new Vector2(17, 47), new Vector2(16, 43), new Vector2(13, 43));
            else if (identity == 5) { draw.Bezier(hair, 1.6f, new Vector2(15, 47), new Vector2(12, 55), new Vector2(19, 60), new Vector2(25, 58), new Vector2(22, 55), new Vector2(21, 50), new Vector2(18, 45)); draw.Bezier(hair, 1.6f, new Vector2(39, 58), new Vector2(48, 61), new Vector2(53, 53), new Vector2(49, 45), new Vector2(45, 47), new Vector2(43, 53), new Vector2(39, 58)); }
            else if (identity == 6) draw.Bezier(hair, 1.8f, new Vector2(14, 43), new Vector2(10, 56), new Vector2(22, 63), new Vector2(36, 60), new Vector2(49, 59), new Vector2(54, 49), new Vector2(49, 42), new Vector2(42, 43), new Vector2(39, 50), new Vector2(37, 54), new Vector2(32, 49), new Vector2(24, 43), new Vector2(19, 43), new Vector2(18, 37), new Vector2(16, 38), new Vector2(14, 43));
            else draw.Bezier(hair, 1.8f, new Vector2(14, 45), new Vector2(10, 54), new Vector2(19, 61), new Vector2(30, 60), new Vector2(43, 64), new Vector2(53, 56), new Vector2(51, 45), new Vector2(46, 43), new Vector2(41, 49), new Vector2(38, 54), new Vector2(30, 48), new Vector2(23, 43), new Vector2(14, 45));
            // Identities 0 and 6 add a short stroke and a cream dot at the left of the hair.
            if (identity is 0 or 6) { draw.Stroke(new Color(.8f, .51f, .39f), 2.6f, new Vector2(15, 48), new Vector2(20, 51)); draw.Oval(18, 50, 1.4f, 1.4f, cream); }
            if (!dense) draw.Curve(Color.Lerp(hair, cream, .25f), 1.2f, new Vector2(19, 54), new Vector2(23, 58), new Vector2(29, 59), new Vector2(34, 58));
            float eyeY = mood == 1 ? 36 : 37;
            // Mood 1 draws the eyes as flat arcs, the mouth as a straight stroke and a blue drop
            // beside the face. Other moods draw oval eyes, with glints only when the portrait is
            // not dense.
            if (mood == 1)
            {
                draw.Curve(edge, 2, new Vector2(22, 36), new Vector2(24, 35), new Vector2(27, 35), new Vector2(29, 36));
                draw.Curve(edge, 2, new Vector2(36, 36), new Vector2(38, 35), new Vector2(41, 35), new Vector2(43, 36));
            }
            else
            {
                draw.Oval(25.5f, eyeY, 1.65f, 2.55f, edge); draw.Oval(39, eyeY, 1.65f, 2.55f, edge);
                if (!dense) { draw.Oval(25.1f, 38, .55f, .65f, cream); draw.Oval(38.6f, 38, .55f, .65f, cream); }
            }
            // Mood 2 replaces the arched brows with slanted strokes and arches the mouth upward,
            // the reverse of the default curve that dips from y 30 to 26.
            if (mood == 2)
            {
                draw.Stroke(edge, 1.7f, new Vector2(22, 42), new Vector2(28, 44));
                draw.Stroke(edge, 1.7f, new Vector2(36, 44), new Vector2(42, 42));
                draw.Curve(edge, 1.7f, new Vector2(28, 28), new Vector2(31, 31), new Vector2(34, 31), new Vector2(37, 28));
            }
            else
            {
                // Identity 2 gets thicker brows.
                draw.Curve(edge, identity == 2 ? 2 : 1.5f, new Vector2(22, 43), new Vector2(24, 44), new Vector2(27, 44), new Vector2(29, 43));
                draw.Curve(edge, identity == 2 ? 2 : 1.5f, new Vector2(35, 43), new Vector2(37, 44), new Vector2(40, 44), new Vector2(42, 43));
                if (mood == 1) draw.Stroke(edge, 1.6f, new Vector2(29, 28), new Vector2(35, 28));
                else draw.Curve(edge, 1.7f, new Vector2(28, 30), new Vector2(30, 26), new Vector2(35, 26), new Vector2(37, 30));
            }
            // Cheek marks use the lip color at 40% alpha.
            draw.Oval(20.5f, 31.5f, 2.7f, 1.2f, new Color(lip.r, lip.g, lip.b, .4f));
            draw.Oval(44, 31.5f, 2.7f, 1.2f, new Color(lip.r, lip.g, lip.b, .4f));
            // Identities 5 and 7 get rings around both eye centers, joined by a short stroke
            // between them.
            if (identity is 5 or 7) { draw.Ring(25.5f, 37, 6.4f, 5.5f, 1.4f, edge); draw.Ring(39, 37, 6.4f, 5.5f, 1.4f, edge); draw.Stroke(edge, 1.3f, new Vector2(31.5f, 38), new Vector2(33, 38)); }
            if (!dense) draw.Curve(blush, 1, new Vector2(32, 36), new Vector2(30, 33), new Vector2(31, 32), new Vector2(33, 32));
            if (mood == 1) draw.Bezier(new Color(.47f, .68f, .76f), 1.2f, new Vector2(51, 37), new Vector2(48, 32), new Vector2(48, 29), new Vector2(51, 29), new Vector2(54, 29), new Vector2(54, 32), new Vector2(51, 37));
        }
    }

    /// <summary>
    /// Eases face to 4 units up while hovered, 3 down while pressed and 0 otherwise; its x offset
    /// is always forced to 0.
    /// </summary>
    public sealed class StudyUiLift : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public RectTransform face;
        Button button;
        bool hover, held;
        /// <summary>
        /// Reports the face's current vertical offset, or 0 when no face is assigned.
        /// </summary>
        public float Lift => face != null ? face.anchoredPosition.y : 0;

        void Awake()
        {
            button = GetComponent<Button>();
            // Only a Button on the same object is used. Without one, the component never enters
            // hover or held, and the click sound is keyed by the object's name.
            if (button != null) button.onClick.AddListener(() => StudyAudio.Button(gameObject.name));
        }

        public void OnPointerEnter(PointerEventData e)
        {
            // Hover, and its select sound, start only if the button is interactable when the
            // pointer enters.
            if (button != null && button.IsInteractable())
            {
                hover = true;
                StudyAudio.Play(StudySound.Select);
            }
        }

        public void OnPointerExit(PointerEventData e)
        {
            // Leaving also clears held, so dragging off while pressed lets the face rise back.
            hover = false;
            held = false;
        }

        public void OnPointerDown(PointerEventData e)
        {
            // Only the left button presses, and only while the button is interactable.
            if (e.button != PointerEventData.InputButton.Left ||
                button == null || !button.interactable) return;
            held = true;
            // The press snaps straight to -3 so it feels instant, while the release eases back in
            // Update.
            if (face != null && !StudyPreferences.ReduceUiMotion)
                face.anchoredPosition = new Vector2(0, -3);
        }

        public void OnPointerUp(PointerEventData e)
        {
            if (e.button == PointerEventData.InputButton.Left) held = false;
        }

        void Update()
        {
            if (face == null) return;
            // Reduced motion pins the face at zero every frame. hover and held still update, so
            // turning the preference off resumes from the current state.
            if (StudyPreferences.ReduceUiMotion)
            {
                face.anchoredPosition = Vector2.zero;
                return;
            }
            // A button that becomes non-interactable mid-hover drops its state and settles back to
            // 0.
            if (button == null || !button.interactable)
            {
                held = false;
                hover = false;
            }
            // Held wins over hover.
            float target = held ? -3 : hover ? 4 : 0;
            // Moves 55 units per second of unscaled time, so it still animates while timeScale is
            // 0. At 60 fps each step is about 0.92, so 0 to 4 takes five frames.
            float current = Mathf.MoveTowards(
                face.anchoredPosition.y, target, Time.unscaledDeltaTime * 55);
            face.anchoredPosition = new Vector2(0, current);
        }

        void OnDisable()
        {
            held = false;
            hover = false;
            // Reset so a re-enabled button starts flat.
            if (face != null) face.anchoredPosition = Vector2.zero;
        }

        void OnApplicationFocus(bool focused)
        {
            // Losing focus can skip the pointer exit or up events, so state is cleared the same
            // way as on disable.
            if (!focused) OnDisable();
        }
    }

    /// <summary>
    /// Shares one lazily built rounded sprite among users that call Retain and Release.
    /// </summary>
    static class StudyUiSkin
    {
        static Sprite rounded;
        /// <summary>
        /// Reading Rounded does not change this count, and building the sprite does not depend on
        /// it.
        /// </summary>
        static int users;
        public static void Retain() => users++;
        public static void Release()
        {
            // Clamped so an extra Release cannot go negative. The sprite is destroyed only when
            // the count reaches zero, and a later read of Rounded rebuilds it.
            users = Mathf.Max(0, users - 1);
            if (users > 0 || rounded == null) return;
            // The texture is read before the sprite is destroyed. Both use HideAndDontSave, so
            // scene loads do not free them and they must be destroyed here.
            var texture = rounded.texture;
            UnityEngine.Object.Destroy(rounded);
            UnityEngine.Object.Destroy(texture);
            rounded = null;
        }

        public static Sprite Rounded
        {
            get
            {
                if (rounded != null) return rounded;
                var px = new Color[64 * 64];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // Distance from the pixel center to an inner 56-pixel square whose edges
                        // lie 28 from the center; it is zero inside that square.
                        float dx = Mathf.Max(Mathf.Abs(x + .5f - 32) - 28, 0);
                        float dy = Mathf.Max(Mathf.Abs(y + .5f - 32) - 28, 0);
                        float distance = Mathf.Sqrt(dx * dx + dy * dy);
                        float innerEdge = 4 - distance;
                        // Alpha falls from 1 to 0 across the outer 4 pixels. Edge pixel x 63 has
                        // dx 3.5 and alpha 0.5, while corner pixel (63, 63) has a distance of
                        // about 4.95 and alpha 0.
                        float alpha = Mathf.Clamp01(innerEdge);
                        // The outer two pixel rows and columns, and pixels more than 2.8 from the
                        // inner square, form a grey-green rim; the rest is white.
                        var c = x < 2 || x > 61 || y < 2 || y > 61 || innerEdge < 1.2f
                            ? new Color(.7f, .73f, .66f) : Color.white;
                        c.a = alpha;
                        px[y * 64 + x] = c;
                    }
                var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false)
                { name = "Onsen UI rounded silhouette", hideFlags = HideFlags.HideAndDontSave, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                // Uploads without mipmaps and drops the CPU-side copy, so the pixels can no longer
                // be read back.
                texture.SetPixels(px); texture.Apply(false, true);
                // A 6-pixel border on every side keeps the corners and rim unstretched in sliced
                // Images; the pivot is centered at 100 pixels per unit.
                rounded = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f),
                    100, 0, SpriteMeshType.FullRect, new Vector4(6, 6, 6, 6));
                rounded.name = "Onsen UI nine-slice";
                rounded.hideFlags = HideFlags.HideAndDontSave;
                return rounded;
            }
        }
    }

    /// <summary>
    /// Fills its rect with fixed-color layered polygons. Each polygon passes its own color, so the
    /// Graphic's color field does not tint them.
    /// </summary>
    public sealed class StudyUiLandscape : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            // Maps points given in 0–1 fractions of the rect into local coordinates, so the scene
            // stretches with the rect.
            void Polygon(Color c, params Vector2[] points)
            {
                int start = vh.currentVertCount;
                foreach (var p in points)
                    vh.AddVert(new Vector2(r.x + p.x * r.width, r.y + p.y * r.height), c, Vector2.zero);
                // Fans triangles out from the first point: n points give n - 2 triangles, so the
                // 9-point ridge below gives 7. This is only correct when every point can be seen
                // from the first one.
                for (int i = 1; i < points.Length - 1; i++) vh.AddTriangle(start, start + i, start + i + 1);
            }
            // Later polygons are added after earlier ones, so the layers run from the far ridge to
            // the near ground.
            Polygon(new Color(.32f, .49f, .39f), new Vector2(0, 0), new Vector2(0, .55f), new Vector2(.12f, .76f), new Vector2(.28f, .56f), new Vector2(.51f, .84f), new Vector2(.75f, .51f), new Vector2(.9f, .69f), new Vector2(1, .56f), new Vector2(1, 0));
            Polygon(new Color(.47f, .61f, .47f), new Vector2(0, 0), new Vector2(0, .38f), new Vector2(.25f, .59f), new Vector2(.49f, .36f), new Vector2(.67f, .6f), new Vector2(1, .34f), new Vector2(1, 0));
            Polygon(new Color(.65f, .72f, .54f), new Vector2(0, 0), new Vector2(0, .17f), new Vector2(.3f, .32f), new Vector2(.62f, .18f), new Vector2(.84f, .3f), new Vector2(1, .2f), new Vector2(1, 0));
            // A band, a trapezoid sitting on it and three small squares over the band, all added
            // last so they overlap the ground layers.
            Polygon(new Color(.85f, .76f, .56f), new Vector2(.17f, .19f), new Vector2(.17f, .31f), new Vector2(.74f, .31f), new Vector2(.74f, .19f));
            Polygon(new Color(.12f, .25f, .22f), new Vector2(.1f, .31f), new Vector2(.27f, .43f), new Vector2(.7f, .43f), new Vector2(.82f, .31f));
            Polygon(new Color(.89f, .85f, .68f), new Vector2(.25f, .24f), new Vector2(.25f, .29f), new Vector2(.31f, .29f), new Vector2(.31f, .24f));
            Polygon(new Color(.89f, .85f, .68f), new Vector2(.4f, .24f), new Vector2(.4f, .29f), new Vector2(.46f, .29f), new Vector2(.46f, .24f));
            Polygon(new Color(.89f, .85f, .68f), new Vector2(.57f, .24f), new Vector2(.57f, .29f), new Vector2(.63f, .29f), new Vector2(.63f, .24f));
        }
    }
}
