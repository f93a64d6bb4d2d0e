/*
 * Builds and animates the 3D view of a mountain inn for an InnGame. Create lays out fixed scenery,
 * the selection frame and the camera. Rebuild turns the first ten entries of the save's plots into
 * clickable plot objects, while ResetActors and Begin spawn staff and guest figures. Each frame,
 * Update reads mouse and keyboard to zoom, turn the camera and pick plots, then copies guest
 * positions from the running InnSimulation onto their figures and walks staff toward their posts.
 * Create must run first, and Begin must run once a simulation exists so each guest gets a figure
 * at the matching index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace MountainInn
{
    public sealed class InnWorld : MonoBehaviour
    {
        InnGame game;
        Transform facilities;
        Transform people;
        /// <summary>
        /// Guest figures in the order Begin walked the simulation's guests; Update pairs actors[i]
        /// with sim.guests[i].
        /// </summary>
        readonly List<GameObject> actors = new List<GameObject>();
        /// <summary>
        /// Holds only the plot name labels, which Update turns to the camera's rotation every
        /// frame; Rebuild empties it when replacing plots.
        /// </summary>
        readonly List<TextMeshPro> labels = new List<TextMeshPro>();
        /// <summary>
        /// The first Save.front entries are front-desk staff and the rest are cooks, an order both
        /// ResetActors and Update rely on.
        /// </summary>
        readonly List<Transform> staff = new List<Transform>();
        GameObject highlight;
        Camera cam;
        /// <summary>
        /// Camera heading in degrees around the vertical axis, and the orthographic size;
        /// UpdateCamera turns both into the camera pose, and zoom stays within 8.3–15.5.
        /// </summary>
        float yaw = 32, zoom = 12.2f;
        public UnityEngine.Camera Camera => cam;

        public void Create(InnGame owner)
        {
            game = owner; cam = Camera.main;
            facilities = new GameObject("旅館の設備").transform;
            people = new GameObject("人々").transform;
            Transform yard = new GameObject("山あいの庭").transform;
            InnArt.Box(yard, "庭", new Vector3(0, -.65f, 0), new Vector3(42, 1, 31), "Ground", new Color(.43f, .51f, .36f));
            InnArt.Box(yard, "旅館の土台", new Vector3(-.8f, -.08f, 0), new Vector3(24.7f, .30f, 11.4f), "Foundation", new Color(.47f, .45f, .37f));
            InnArt.Box(yard, "中央廊下", new Vector3(-.8f, .12f, 0), new Vector3(24.6f, .16f, 2.25f), "Wood", InnArt.Wood);
            for (int i = -24; i <= 22; i++) InnArt.Box(yard, "廊下の板目", new Vector3(i * .51f, .205f, 0), new Vector3(.018f, .012f, 2.2f), "Cedar", InnArt.Cedar);
            for (int i = 0; i < 13; i++) InnArt.Box(yard, "庭への飛石", new Vector3(-14.3f, -.07f, -13 + i * .8f), new Vector3(.65f, .18f, .57f), "Stone", new Color(.51f, .54f, .51f));
            Transform entrance = new GameObject("玄関と帳場").transform; entrance.SetParent(yard); entrance.position = new Vector3(-10.5f, .20f, -2.8f);
            InnArt.Box(entrance, "玄関床", Vector3.zero, new Vector3(3.1f, .16f, 3.2f), "Wood", InnArt.Wood);
            InnArt.Box(entrance, "帳場", new Vector3(0, .6f, .3f), new Vector3(2.2f, 1.15f, .65f), "Cedar", InnArt.Cedar);
            InnArt.Box(entrance, "のれん", new Vector3(0, 1.75f, 1.1f), new Vector3(2.6f, .6f, .06f), "Staff", InnArt.Indigo);
            for (int side = -1; side <= 1; side += 2) InnArt.Box(entrance, "門柱", new Vector3(side * 1.45f, 1.15f, 1.15f), new Vector3(.14f, 2.3f, .14f), "Cedar", InnArt.Cedar);
            InnArt.Box(entrance, "庇", new Vector3(0, 2.35f, 1.15f), new Vector3(3.45f, .16f, 1.25f), "Roof", new Color(.20f, .30f, .30f));
            Label(entrance, "山あいの宿", new Vector3(0, 1.78f, 1.04f), 1.9f, .25f, false);
            // The fixed seed puts the same trees in the same places every time Create runs.
            System.Random r = new System.Random(731);
            for (int i = 0; i < 60; i++)
            {
                float x = (float)r.NextDouble() * 39 - 20, z = (float)r.NextDouble() * 27 - 13;
                // Skips any tree inside |x| < 13.5, |z| < 7, where the inn stands, so at most 60
                // trees are placed; for example (5, 2) is skipped and (15, 2) is kept.
                if (Mathf.Abs(x) < 13.5f && Mathf.Abs(z) < 7f) continue;
                float h = 1.6f + (float)r.NextDouble() * 2.5f;
                InnArt.Part(yard, "木の幹", PrimitiveType.Cylinder, new Vector3(x, h / 3, z), new Vector3(.18f, h / 3, .18f), "Cedar", InnArt.Cedar);
                InnArt.Part(yard, "木の葉", PrimitiveType.Sphere, new Vector3(x, h, z), new Vector3(h * .65f, h * .85f, h * .65f), "Forest" + (i % 3), new Color(.2f + (i % 3) * .035f, .34f + (i % 3) * .04f, .27f));
            }
            // Seven hills run from x = -18 to 18, set further back the further they are from the
            // centre (i = ±3 sits at z = 18.5), with heights cycling 8, 10 and 12.
            for (int i = -3; i <= 3; i++) InnArt.Part(yard, "遠い山", PrimitiveType.Sphere, new Vector3(i * 6, .4f, 17 + Mathf.Abs(i) * .5f), new Vector3(10, 8 + (i + 3) % 3 * 2, 8), "Mountain", new Color(.33f, .44f, .40f));
            for (int i = 0; i < 3; i++) InnArt.Part(yard, "庭石", PrimitiveType.Sphere, new Vector3(10.4f + i * .8f, .2f, -7.5f), new Vector3(1.5f, 1 + i * .2f, 1), "Stone", new Color(.51f, .54f, .51f)).transform.rotation = Quaternion.Euler(0, i * 20, 10);
            InnArt.Part(yard, "池", PrimitiveType.Cylinder, new Vector3(5.3f, -.07f, -8.3f), new Vector3(7, .09f, 4.5f), "Water", new Color(.37f, .68f, .66f));
            highlight = new GameObject("選択区画"); highlight.transform.SetParent(transform);
            // Two bars along z at x = ±1.77 and two along x at z = ±1.87 outline one plot. The
            // frame is parented to this object rather than facilities, so Rebuild never destroys
            // it.
            for (int s = -1; s <= 1; s += 2) { InnArt.Box(highlight.transform, "選択枠", new Vector3(s * 1.77f, 0, 0), new Vector3(.08f, .08f, 3.8f), "Highlight", new Color(.87f, .69f, .32f)); InnArt.Box(highlight.transform, "選択枠", new Vector3(0, 0, s * 1.87f), new Vector3(3.6f, .08f, .08f), "Highlight", new Color(.87f, .69f, .32f)); }
            highlight.SetActive(false); Rebuild(); UpdateCamera();
        }

        public void Rebuild()
        {
            // Destroy is deferred to the end of the frame, so the old plots still exist beside the
            // new ones until then.
            foreach (Transform c in facilities) Destroy(c.gameObject);
            labels.Clear();
            for (int i = 0; i < 10; i++)
            {
                // The index set here is what a click hands to game.Pick, and InnRules.Position(i)
                // places the plot. Layout, save slot and highlight therefore all share this index.
                GameObject plot = new GameObject("区画" + (i + 1)); plot.transform.SetParent(facilities); plot.transform.position = InnRules.Position(i);
                plot.AddComponent<InnPlot>().index = i;
                // The click raycast in Update hits this collider; it spans y -0.1 to 1.2 over the
                // plot footprint.
                BoxCollider box = plot.AddComponent<BoxCollider>(); box.size = new Vector3(3.45f, 1.3f, 3.6f); box.center = new Vector3(0, .55f, 0);
                Facility facility = game.Save.plots[i];
                if (facility == Facility.Empty)
                {
                    InnArt.Box(plot.transform, "未使用の敷地", new Vector3(0, -.02f, 0), new Vector3(3.4f, .08f, 3.6f), "Empty", new Color(.58f, .57f, .43f));
                    for (int side = -1; side <= 1; side += 2) InnArt.Box(plot.transform, "区画の縁", new Vector3(side * 1.65f, .04f, 0), new Vector3(.04f, .035f, 3.6f), "Wood", InnArt.Wood);
                }
                else
                {
                    // A prefab at Resources path Facilities/<enum name>, such as Facilities/Bath,
                    // takes priority; without one, InnArt builds the model instead.
                    GameObject asset = Resources.Load<GameObject>("Facilities/" + facility);
                    GameObject model = asset != null ? Instantiate(asset) : InnArt.FacilityModel(facility);
                    model.transform.SetParent(plot.transform, false);
                }
                // InnRules.Names is indexed by the facility's int value, so its entries must
                // follow Facility's member order; only Room gets the " / 2人" suffix.
                labels.Add(Label(plot.transform, InnRules.Names[(int)facility] + (facility == Facility.Room ? " / 2人" : ""), new Vector3(0, 1.55f, 0), 3.2f, .35f));
            }
            // ResetActors also destroys the guest figures from Begin and empties actors, so after
            // a Rebuild guests have no figures until Begin runs again.
            Highlight(game.Selected); ResetActors();
        }

        /// <summary>
        /// A negative index hides the frame; otherwise the frame moves over that plot at height
        /// 0.54.
        /// </summary>
        public void Highlight(int i) { highlight.SetActive(i >= 0); if (i >= 0) { Vector3 p = InnRules.Position(i); p.y = .54f; highlight.transform.position = p; } }

        public void ResetActors()
        {
            foreach (Transform child in people) Destroy(child.gameObject);
            actors.Clear(); staff.Clear();
            // Spawns Save.front + Save.cooks staff. Front staff line up 0.40 apart from x = -10.4,
            // and cooks stand at x = 5, 0.5 apart in z. With front 2 and cooks 1, figures 0 and 1
            // go to x = -10.4 and -10.0, and figure 2 to (5, 0.35, 0.3).
            for (int i = 0; i < game.Save.front + game.Save.cooks; i++) { GameObject s = InnArt.Person(i, true); s.transform.SetParent(people); s.transform.position = i < game.Save.front ? new Vector3(-10.4f + i * .40f, .35f, -2.1f) : new Vector3(5, .35f, .3f + (i - game.Save.front) * .5f); staff.Add(s.transform); }
        }

        public void Begin(InnSimulation sim)
        {
            // Respawns staff first, then adds one hidden figure per guest in list order; Update
            // shows each figure while its guest is active and not done.
            ResetActors();
            foreach (Guest g in sim.guests)
            {
                GameObject actor = InnArt.Person(g.id, false); actor.transform.SetParent(people); actor.transform.localScale = Vector3.one * 1.10f;
                // Update looks up this marker by the name Waiting, so the two names must match.
                InnArt.Part(actor.transform, "Waiting", PrimitiveType.Sphere, new Vector3(0, 1.38f, 0), new Vector3(.15f, .15f, .15f), "Queue", new Color(.92f, .62f, .18f));
                actor.SetActive(false); actors.Add(actor);
            }
        }

        TextMeshPro Label(Transform parent, string value, Vector3 p, float width, float height, bool billboard = true)
        {
            GameObject holder = new GameObject("表示"); holder.transform.SetParent(parent, false); holder.transform.localPosition = p;
            TextMeshPro text = holder.AddComponent<TextMeshPro>(); text.font = game.Font; text.text = value; text.fontSize = billboard ? 2.8f : 2.4f; text.color = new Color(.16f, .22f, .20f); text.alignment = TextAlignmentOptions.Center; text.rectTransform.sizeDelta = new Vector2(width, height);
            // Only labels added to labels follow the camera. The entrance sign passes false, so it
            // is turned 180 degrees once, drawn in a light colour with a smaller font, and stays
            // fixed.
            if (!billboard) { holder.transform.localRotation = Quaternion.Euler(0, 180, 0); text.color = new Color(.95f, .92f, .80f); }
            return text;
        }

        void Update()
        {
            if (game == null) return;
            foreach (TextMeshPro label in labels) if (label != null) label.transform.rotation = cam.transform.rotation;
            Mouse mouse = Mouse.current; Keyboard keys = Keyboard.current;
            // A device that is not currently added is treated as absent, so the rest of Update
            // skips its input.
            if (mouse != null && !mouse.added) mouse = null;
            if (keys != null && !keys.added) keys = null;
            // World input is ignored while the HUD blocks it or the pointer is over a UI element,
            // so clicks on panels never pick plots.
            if (!game.Hud.BlocksWorld && mouse != null && !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
            {
                float y = mouse.scroll.ReadValue().y;
                // Scrolling up gives positive y and lowers zoom, which shrinks the orthographic
                // size and zooms in. The scroll is divided by StudyWorld.WheelNotch, scaled by
                // 0.65, then clamped to the same range Zoom uses.
                if (y != 0) { zoom = Mathf.Clamp(zoom - y / DralaRo.StudyWorld.WheelNotch * .65f, 8.3f, 15.5f); UpdateCamera(); }
                // The ray reaches 200 units; GetComponentInParent lets a hit on the plot collider
                // or on any child collider resolve to its InnPlot.
                if (mouse.leftButton.wasPressedThisFrame && Physics.Raycast(cam.ScreenPointToRay(mouse.position.ReadValue()), out RaycastHit hit, 200)) { InnPlot plot = hit.collider.GetComponentInParent<InnPlot>(); if (plot != null) game.Pick(plot.index); }
            }
            // Q and E turn the camera 40 degrees per second in unscaled time, so turning is
            // unaffected by Time.timeScale.
            if (!game.Hud.BlocksWorld && keys != null) { if (keys.qKey.isPressed) { yaw -= Time.unscaledDeltaTime * 40; UpdateCamera(); } if (keys.eKey.isPressed) { yaw += Time.unscaledDeltaTime * 40; UpdateCamera(); } }
            InnSimulation sim = game.Simulation;
            if (sim != null)
            {
                for (int i = 0; i < actors.Count; i++)
                {
                    // Reads sim.guests at each actor index, so the list must keep at least as many
                    // entries as Begin saw, in the same order.
                    Guest g = sim.guests[i]; GameObject actor = actors[i]; actor.SetActive(g.active && !g.Done);
                    if (!actor.activeSelf) continue;
                    Vector3 before = actor.transform.position;
                    actor.transform.position = g.position + Vector3.up * .15f;
                    // The figure turns halfway toward its horizontal step each frame; the
                    // tiny-length check avoids calling LookRotation on a zero vector when the
                    // guest stands still.
                    Vector3 motion = actor.transform.position - before; motion.y = 0; if (motion.sqrMagnitude > .00001f) actor.transform.rotation = Quaternion.Slerp(actor.transform.rotation, Quaternion.LookRotation(motion), .5f);
                    // Adding the index offsets each figure's stride, so figures do not step in
                    // unison.
                    AnimateLegs(actor.transform, g.moving > .1f, sim.elapsed + i);
                    // The queue marker shows only while the guest has no path left, is not being
                    // served, and is at check-in, dining or the bath.
                    actor.transform.Find("Waiting").gameObject.SetActive(g.path.Count == 0 && !g.serving && (g.phase == GuestPhase.CheckIn || g.phase == GuestPhase.Dining || g.phase == GuestPhase.Bath));
                }
            }
            if (game.Phase == InnPhase.Operating && !game.Paused && !game.Hud.BlocksWorld)
                for (int i = 0; i < staff.Count; i++)
                {
                    Transform actor = staff[i]; Vector3 target;
                    // Front staff stand in a row at z = -0.8, 0.42 apart from x = -10.4.
                    if (i < game.Save.front) target = new Vector3(-10.4f + i * .42f, .40f, -.8f);
                    else { Guest needy = sim.guests.Find(g => g.phase == GuestPhase.Dining && g.serving && !g.Done); int d = System.Array.IndexOf(game.Save.plots, Facility.Dining); target = needy != null ? needy.position + new Vector3(.7f, .15f, .65f) : d >= 0 ? InnRules.Position(d) + new Vector3(0, .25f, .8f) : new Vector3(5, .4f, 0); }
                    // Routes via the corridor at z = 0. While more than 0.25 away in x and off the
                    // corridor, the figure goes straight to z = 0, then runs along x, then goes to
                    // the target. From (5, .35, .3) to (-2, .4, .8), the waypoints are (5, .4, 0),
                    // then (-2, .4, 0), then the target.
                    Vector3 waypoint = Mathf.Abs(actor.position.x - target.x) > .25f && Mathf.Abs(actor.position.z) > .1f ? new Vector3(actor.position.x, target.y, 0) : Mathf.Abs(actor.position.x - target.x) > .25f ? new Vector3(target.x, target.y, 0) : target;
                    Vector3 moveDirection = waypoint - actor.position; moveDirection.y = 0;
                    // Moves 2.5 units per unscaled second, multiplied by game.Speed.
                    actor.position = Vector3.MoveTowards(actor.position, waypoint, Time.unscaledDeltaTime * game.Speed * 2.5f);
                    // Turning and leg motion stop once less than 0.2 units remain, since a squared
                    // length of 0.04 is 0.2.
                    if (moveDirection.sqrMagnitude > .04f) actor.rotation = Quaternion.LookRotation(moveDirection);
                    AnimateLegs(actor, moveDirection.sqrMagnitude > .04f, sim.elapsed + i);
                }
        }

        /// <summary>
        /// Swings the direct children LeftLeg and RightLeg in opposite phase by up to 24 degrees,
        /// and resets them to 0 when standing; both children must exist or Find returns null.
        /// </summary>
        static void AnimateLegs(Transform t, bool walking, float time)
        { t.Find("LeftLeg").localRotation = Quaternion.Euler(walking ? Mathf.Sin(time * 10) * 24 : 0, 0, 0); t.Find("RightLeg").localRotation = Quaternion.Euler(walking ? -Mathf.Sin(time * 10) * 24 : 0, 0, 0); }
        public void Rotate(float amount) { yaw += amount; UpdateCamera(); }
        public void Zoom(float amount) { zoom = Mathf.Clamp(zoom + amount, 8.3f, 15.5f); UpdateCamera(); }
        /// <summary>
        /// The camera sits at the pivot plus (0, 24, -30) turned by yaw and looks back at the
        /// pivot; being orthographic, zoom sets the view's half-height rather than its distance.
        /// </summary>
        void UpdateCamera() { cam.orthographic = true; cam.orthographicSize = zoom; Vector3 pivot = new Vector3(-.7f, .1f, 0); cam.transform.position = pivot + Quaternion.Euler(0, yaw, 0) * new Vector3(0, 24, -30); cam.transform.LookAt(pivot); }
    }
}
