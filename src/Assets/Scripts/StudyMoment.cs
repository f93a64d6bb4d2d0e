/*
 * Builds flat-coloured vector art for a UI graphic and runs two reveal animations on unscaled time
 * for a ranked results screen. StudyCeremonyArt fills its mesh with polygon fans in coordinates
 * normalised to its rect, drawing either a figure whose colours depend on variant or a stage
 * backdrop. StudyCeremonySequence fades entrants and rows in one rank group at a time, from the
 * largest rank value to the smallest, and updates the announcement as each group appears.
 * StudyCompetitionReveal drops a stamp into its resting pose. Both snap to their final state when
 * disabled.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>
    /// Decorative graphic with no texture; every shape's colour is in its vertex colours, and later
    /// shapes cover earlier ones.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class StudyCeremonyArt : MaskableGraphic
    {
        /// <summary>
        /// True draws the figure; false draws the backdrop.
        /// </summary>
        public bool representative;
        /// <summary>
        /// Picks the outfit colour by absolute value modulo six, and adds an extra ink oval to the
        /// figure when it is even.
        /// </summary>
        public int variant;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Reset on every enable so the art never catches clicks meant for controls behind or
            // over it.
            raycastTarget = false;
        }

        protected override void OnPopulateMesh(VertexHelper m)
        {
            // Unity rebuilds the mesh on each dirty pass, so old vertices must be cleared or
            // shapes would pile up.
            m.Clear();
            Rect r = GetPixelAdjustedRect();
            // Fans triangles from the first vertex, so it fills correctly only for convex
            // outlines. Each point is clamped into 0..1 before mapping to the rect, so anything
            // outside the rect is flattened onto its edge. Fewer than three points add vertices
            // but no triangles.
            void Poly(Color t, params Vector2[] v)
            {
                int b = m.currentVertCount;
                foreach (Vector2 z in v)
                    m.AddVert(new Vector2(r.xMin + Mathf.Clamp01(z.x) * r.width, r.yMin + Mathf.Clamp01(z.y) * r.height), t, Vector2.zero);
                for (int i = 1; i < v.Length - 1; i++) m.AddTriangle(b, b + i, b + i + 1);
            }
            void Box(float x, float y, float w, float h, Color t) => Poly(t, new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h));
            // x and y are the centre and w and h are radii, not sizes; 24 points approximate the
            // ellipse. For example (.50,.06,.38,.045) spans .12 to .88 across and .015 to .105 up.
            void Oval(float x, float y, float w, float h, Color t)
            {
                var v = new Vector2[24];
                for (int i = 0; i < v.Length; i++)
                {
                    float a = i * Mathf.PI * 2 / v.Length;
                    v[i] = new Vector2(x + Mathf.Cos(a) * w, y + Mathf.Sin(a) * h);
                }
                Poly(t, v);
            }
            Color ink = new Color(.16f, .23f, .25f);
            Color brass = new Color(.80f, .64f, .35f);
            Color cream = new Color(.98f, .92f, .76f);
            Color ochre = new Color(.48f, .28f, .19f);
            if (representative)
            {
                Color[] kimono = { new Color(.29f,.48f,.43f), new Color(.55f,.33f,.31f), new Color(.35f,.42f,.60f), new Color(.64f,.49f,.29f), new Color(.44f,.36f,.51f), new Color(.32f,.46f,.51f) };
                // Abs keeps the index in range for negative values: variant 7 gives index 1 and -8
                // gives index 2.
                Color dress = kimono[Mathf.Abs(variant) % kimono.Length];
                Color muzzle = new Color(.96f,.78f,.61f);
                // Translucent ground shadow, drawn first so everything else covers it.
                Oval(.50f,.06f,.38f,.045f,new Color(0,0,0,.18f));
                Box(.30f,.07f,.17f,.13f,ink); Box(.54f,.07f,.17f,.13f,ink);
                Poly(dress,new Vector2(.20f,.20f),new Vector2(.29f,.57f),new Vector2(.70f,.57f),new Vector2(.80f,.20f));
                Poly(Color.Lerp(dress,Color.white,.16f),new Vector2(.29f,.57f),new Vector2(.49f,.38f),new Vector2(.39f,.20f),new Vector2(.20f,.20f));
                Poly(cream,new Vector2(.36f,.57f),new Vector2(.50f,.45f),new Vector2(.66f,.57f),new Vector2(.59f,.59f),new Vector2(.50f,.51f),new Vector2(.43f,.59f));
                Box(.25f,.27f,.49f,.075f,brass);
                Poly(dress,new Vector2(.29f,.55f),new Vector2(.14f,.48f),new Vector2(.07f,.29f),new Vector2(.23f,.26f));
                Poly(dress,new Vector2(.70f,.55f),new Vector2(.86f,.48f),new Vector2(.94f,.29f),new Vector2(.78f,.26f));
                Oval(.16f,.29f,.07f,.06f,muzzle); Oval(.85f,.29f,.07f,.06f,muzzle);
                Oval(.50f,.75f,.31f,.22f,ink); Oval(.50f,.71f,.28f,.20f,muzzle);
                Poly(ink,new Vector2(.23f,.78f),new Vector2(.28f,.91f),new Vector2(.68f,.94f),new Vector2(.79f,.79f),new Vector2(.57f,.82f),new Vector2(.42f,.77f));
                // -2 % 2 is 0, so even negatives get the oval too, while odd negatives give -1 and
                // do not.
                if (variant % 2 == 0) Oval(.77f,.84f,.13f,.10f,ink);
                Box(.37f,.70f,.035f,.035f,ink); Box(.60f,.70f,.035f,.035f,ink);
                Box(.45f,.61f,.10f,.014f,new Color(.55f,.27f,.24f));
            }
            else
            {
                Box(0,0,1,1,ink);
                Box(.06f,.26f,.88f,.66f,new Color(.23f,.36f,.35f));
                // Sixteen thin stripes 0.055 apart, the last starting at .895, inside the panel
                // that ends at .94.
                for (int i = 0; i < 16; i++) Box(.07f+i*.055f,.28f,.002f,.62f,new Color(.34f,.45f,.40f));
                Poly(new Color(.28f,.41f,.39f),new Vector2(.10f,.33f),new Vector2(.30f,.67f),new Vector2(.52f,.33f));
                Poly(new Color(.31f,.44f,.40f),new Vector2(.38f,.33f),new Vector2(.67f,.71f),new Vector2(.92f,.33f));
                Poly(new Color(.68f,.49f,.31f),new Vector2(.03f,.18f),new Vector2(.10f,.34f),new Vector2(.90f,.34f),new Vector2(.97f,.18f));
                Box(.03f,.13f,.94f,.05f,ochre);
                Box(.02f,.115f,.96f,.018f,brass);
                // Thirteen seams converge from the floor's front edge toward the narrower back
                // edge. For i = 1, t ≈ .071 at the bottom and .157 at the top; for i = 7 both are
                // .5.
                for (int i = 1; i < 14; i++)
                {
                    float t = i / 14f;
                    Poly(new Color(.40f,.26f,.19f,.28f),new Vector2(t,.18f),new Vector2(.1f+t*.8f,.34f),new Vector2(.102f+t*.8f,.34f),new Vector2(t+.002f,.18f));
                }
                // Five strips per side, each .019 wide on a .018 step so they overlap. The right
                // side mirrors the left from x = 1 inward, and each strip's colour lightens
                // slightly as i grows.
                for (int side = 0; side < 2; side++)
                    for (int i = 0; i < 5; i++)
                        Box(side == 0 ? i * .018f : 1 - (i+1) * .018f,.34f,.019f,.66f,new Color(.43f+i*.018f,.14f+i*.009f,.16f+i*.008f));
                Box(0,.95f,1,.05f,new Color(.39f,.12f,.14f));
                Box(0,.94f,1,.012f,brass);
                Box(.006f,.39f,.084f,.012f,brass);
                Box(.91f,.39f,.084f,.012f,brass);
                Poly(new Color(1f,.89f,.62f,.055f),new Vector2(.14f,.94f),new Vector2(.33f,.33f),new Vector2(.66f,.33f));
                Poly(new Color(1f,.89f,.62f,.055f),new Vector2(.86f,.94f),new Vector2(.34f,.33f),new Vector2(.67f,.33f));
                // Fourteen audience heads spaced .072 apart, with alternate ones raised by .023 so
                // the row is staggered.
                for (int i = 0; i < 14; i++)
                {
                    float x = .035f + i * .072f, h = i % 2 == 0 ? .025f : .002f;
                    Oval(x,h+.065f,.025f,.034f,new Color(.12f,.19f,.21f));
                    Oval(x,h,.038f,.057f,new Color(.14f,.22f,.24f));
                }
                for (int side = 0; side < 2; side++)
                {
                    // Left and right posts are centred .018 from each edge.
                    float x = side == 0 ? .018f : .982f;
                    Box(x-.014f,.20f,.028f,.12f,brass);
                    for (int i = 0; i < 5; i++) Oval(x+(i%2==0?-.012f:.012f),.31f+i*.021f,.018f,.023f,i%2==0?cream:new Color(.83f,.54f,.43f));
                }
            }
        }
    }

    /// <summary>
    /// entrants, rows, ranks and names are read at the same index, so they must line up entry for
    /// entry and have the same length.
    /// </summary>
    public sealed class StudyCeremonySequence : MonoBehaviour
    {
        public CanvasGroup[] entrants, rows;
        public int[] ranks;
        public TextMeshProUGUI announcement, controlLabel;
        public string[] names;
        public string finishedText;
        public bool Complete { get; private set; }
        public float Elapsed { get; private set; }
        /// <summary>
        /// Distinct rank values, largest first; a value's position here is its reveal stage.
        /// </summary>
        private int[] order;
        /// <summary>
        /// -1 means no stage has been announced, so stage 0 always triggers its announcement.
        /// </summary>
        private int announced = -1;

        /// <summary>
        /// Update does nothing until this has run, because order stays null.
        /// </summary>
        public void Begin(bool animate)
        {
            // ranks {2,1,2,3} gives order {3,2,1}: the group with rank 3 appears first and the
            // tied 2s appear together.
            order = ranks.Distinct().OrderByDescending(x => x).ToArray();
            Elapsed = 0; announced = -1; Complete = false;
            if (!animate) { Finish(); return; }
            foreach (CanvasGroup g in entrants) g.alpha = 0;
            foreach (CanvasGroup r in rows)
            { r.alpha = 0; r.interactable = false; r.blocksRaycasts = false; }
            announcement.text = "まもなく、審査結果の発表です";
            controlLabel.text = "結果をすぐ見る";
        }

        public void Finish()
        {
            Complete = true;
            foreach (CanvasGroup g in entrants) { g.alpha = 1; g.transform.localScale = Vector3.one; }
            foreach (CanvasGroup r in rows) { r.alpha = 1; r.interactable = true; r.blocksRaycasts = true; }
            announcement.text = finishedText;
            controlLabel.text = "発表をもう一度";
        }

        public void Toggle()
        {
            // Skips to the end while the reveal is running; once it is complete, replays it, or
            // finishes at once if reduced motion is on.
            if (!Complete) Finish(); else Begin(!StudyPreferences.ReduceUiMotion);
        }

        private void Update()
        {
            if (Complete || order == null) return;
            // Checked every frame, so turning on reduced motion mid-reveal completes it
            // immediately.
            if (StudyPreferences.ReduceUiMotion) { Finish(); return; }
            // Unscaled time keeps the reveal running even if Time.timeScale is zero.
            Elapsed += Time.unscaledDeltaTime;
            for (int i = 0; i < ranks.Length; i++)
            {
                int stage = System.Array.IndexOf(order, ranks[i]);
                // Stage k starts fading at .45 + .65k seconds and is fully shown .25 s later;
                // stage 2 runs from 1.75 to 2.0. Rows accept input only once fully shown.
                float t = Mathf.Clamp01((Elapsed - .45f - stage * .65f) / .25f);
                entrants[i].alpha = t; rows[i].alpha = t;
                rows[i].interactable = t >= 1; rows[i].blocksRaycasts = t >= 1;
                entrants[i].transform.localScale = Vector3.one * (.92f + .08f * Mathf.SmoothStep(0, 1, t));
            }
            // Uses the same start times as the fades, so each announcement changes as its group
            // begins to appear.
            int stage2 = Mathf.FloorToInt((Elapsed - .45f) / .65f);
            if (stage2 >= 0 && stage2 < order.Length && stage2 != announced)
            {
                announced = stage2; int rank = order[stage2];
                // The prefix is added only when more than one entrant shares this rank.
                string tie = ranks.Count(r => r == rank) > 1 ? "同率 " : "";
                announcement.text = tie + "第" + rank + "位　" + string.Join(" ・ ", names.Where((_, j) => ranks[j] == rank));
            }
            // With three stages this ends at 2.75 s, .75 s after the last group finishes fading
            // in.
            if (Elapsed > .8f + order.Length * .65f) Finish();
        }

        /// <summary>
        /// Leaves everything shown and usable if the object is disabled mid-reveal; the null check
        /// skips this when no references have been assigned.
        /// </summary>
        private void OnDisable() { if (entrants != null && controlLabel != null) Finish(); }
    }

    public sealed class StudyCompetitionReveal : MonoBehaviour
    {
        /// <summary>
        /// Starts complete, so nothing animates until Configure is called with animate.
        /// </summary>
        public bool Complete { get; private set; } = true;
        private RectTransform stamp;
        private Vector2 restingPosition;
        private Vector3 restingScale;
        private CanvasGroup ink;
        private float elapsed;

        /// <summary>
        /// Treats the target's current position and scale as its resting pose; with no target, or
        /// with animate false, it only marks the reveal complete.
        /// </summary>
        public void Configure(RectTransform target, bool animate)
        {
            stamp = target;
            if (stamp == null || !animate) { Complete = true; return; }
            restingPosition = stamp.anchoredPosition;
            restingScale = stamp.localScale;
            ink = stamp.gameObject.AddComponent<CanvasGroup>();
            ink.blocksRaycasts = false;
            ink.interactable = false;
            Complete = false;
            elapsed = 0;
            // Applies the start pose at once so the first frame already shows the stamp raised,
            // enlarged and faint.
            Apply(0);
        }

        private void Update()
        {
            if (Complete || stamp == null) return;
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / .65f);
            Apply(t);
            if (t >= 1) Complete = true;
        }

        private void Apply(float t)
        {
            float strike = 1 - t;
            // The squared decay shrinks the motion to nothing, and the cosine makes it overshoot.
            // At t = 0 the scale is 1.22, at t = .5 it is .945, and at t = 1 it is exactly 1.
            stamp.localScale = restingScale * (1 + .22f * strike * strike * Mathf.Cos(t * Mathf.PI * 2));
            stamp.anchoredPosition = restingPosition + Vector2.up * (12 * strike * strike);
            // Opacity rises from .18 to full during the first quarter, about .16 s.
            ink.alpha = Mathf.SmoothStep(.18f, 1, Mathf.Clamp01(t * 4));
        }

        private void OnDisable()
        {
            // Restores the resting pose if disabled mid-animation; skipped if Configure never
            // added the CanvasGroup.
            if (stamp == null || ink == null) return;
            stamp.localScale = restingScale;
            stamp.anchoredPosition = restingPosition;
            ink.alpha = 1;
            Complete = true;
        }
    }
}
