/*
 * Works out where a building candidate's entrance sits on its outline and which way it faces, then
 * shows a construction-time arrow and caption there. For stairs, EntrancePlacement.Resolve works
 * from the stair direction. For other kinds it takes the door cell from FloorRules.TryEntrance,
 * moves it into the building's unrotated local frame through LocalPoint, snaps it to the nearest
 * edge, and rotates it back to world space. ConstructionEntranceGuide must get Initialize before
 * Show, because Initialize builds the shared arrow mesh, materials and label and leaves the object
 * inactive. Show sends linear props and benches to ShowProp, hides the guide for kinds without
 * entrances, or places the arrow at the resolved placement, and LateUpdate keeps the label facing
 * the camera.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace DralaRo
{
    /// <summary>建設候補に対応する部材の入口と、入口から外へ伸ばす側面を求める。</summary>
    public readonly struct EntrancePlacement
    {
        /// <summary>
        /// False when no door was found or the stair access is not connected; Show uses it to pick
        /// the gold or the no-path colour.
        /// </summary>
        public readonly bool connected;
        public readonly Vector3 position;
        public readonly Vector3 outward;
        /// <summary>
        /// The constructor is private, so values come only from Resolve or from default.
        /// </summary>
        EntrancePlacement(bool connected, Vector3 position, Vector3 outward) { this.connected = connected; this.position = position; this.outward = outward; }
        /// <summary>戸口や上がり口がある部材かどうか。</summary>
        public static bool HasEntrance(BuildingKind k) { return !FloorRules.Walkable(k) && !TownAmenities.IsLandscape(k); }
        /// <summary>部材の地面にある回転済み入口を求め、輪郭へ載った位置に戻す。</summary>
        public static Vector3 LocalPoint(Building b, Vector3Int door)
        {
            // Footprint centre: x + (W-1)/2, so a building with W=3 at x=4 centres on cell 5, its
            // middle cell.
            var wc = StudyWorld.Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f);
            // Rotating by negative quarter turns undoes the building's rotation, so rel sits in
            // the frame where def.w and def.h give the half extents.
            var rel = Quaternion.Euler(0, -b.QuarterTurns * 90, 0) * (StudyWorld.Position(door.x, door.z) - wc);
            var def = StudyRules.Def(b.kind);
            float hw = def.w * StudyRules.CellSize * .5f - .09f, hz = def.h * StudyRules.CellSize * .5f - .09f;
            // Comparing distances scaled by each half extent picks the edge the point is nearest
            // in proportion: with hw=2, hz=1 and rel=(1.5, 0.9), 0.75 < 0.9, so it snaps to the z
            // edge. The coordinate along the edge is clamped .56 inside the corners.
            if (Mathf.Abs(rel.x) / hw > Mathf.Abs(rel.z) / hz) return new Vector3(Mathf.Sign(rel.x) * hw, 0, Mathf.Clamp(rel.z, -hz + .56f, hz - .56f));
            return new Vector3(Mathf.Clamp(rel.x, -hw + .56f, hw - .56f), 0, Mathf.Sign(rel.z) * hz);
        }
        public static EntrancePlacement Resolve(StudySave s, Building b)
        {
            if (b.kind == BuildingKind.Stairs)
            {
                // outward is the reverse of the stair direction; the point sits 2.21 from the
                // centre along it and is raised by the floor height.
                var dir = FloorRules.StairDirection(b); var outward = new Vector3(-dir.x, 0, -dir.z);
                var wc = StudyWorld.Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f);
                return new EntrancePlacement(FloorRules.StairAccessConnected(s, b), wc + outward * 2.21f + Vector3.up * (b.floor * StudyRules.FloorHeight), outward);
            }
            var ok = FloorRules.TryEntrance(s, b, out var door);
            // When no door is found, the entrance falls back to the middle of the local back (−z)
            // edge, and connected stays false.
            var def = StudyRules.Def(b.kind); var p = ok ? LocalPoint(b, door) : Vector3.back * (def.h * StudyRules.CellSize * .5f - .09f);
            float hw = def.w * StudyRules.CellSize * .5f - .09f, hz = def.h * StudyRules.CellSize * .5f - .09f;
            // Uses the same proportional edge test as LocalPoint to get the chosen edge's
            // axis-aligned outward normal in the local frame.
            var baseOutward = Mathf.Abs(p.x) / hw > Mathf.Abs(p.z) / hz ? new Vector3(Mathf.Sign(p.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(p.z));
            // Forward quarter turns undo the inverse rotation from LocalPoint, returning both
            // point and normal to world orientation.
            var rot = Quaternion.Euler(0, b.QuarterTurns * 90, 0);
            return new EntrancePlacement(ok, StudyWorld.Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f) + rot * p + Vector3.up * (b.floor * StudyRules.FloorHeight), rot * baseOutward);
        }
    }

    /// <summary>建設中だけ入口と外へ開く向きへ矢印を向けるガイド。柵などの小物は長手方向を、ベンチは座る側を示す。</summary>
    public sealed class ConstructionEntranceGuide : MonoBehaviour
    {
        /// <summary>
        /// All of these are assigned in Initialize; before it runs, Show would dereference null.
        /// </summary>
        Camera camera; Mesh mesh; Transform arrow, axis; MeshRenderer fill; TextMeshPro label; Material edge, gold, noPath, blocked, labelInk;
        /// <summary>
        /// Gold fills of the two end markers, recoloured by validity in ShowProp.
        /// </summary>
        readonly List<MeshRenderer> axisFills = new List<MeshRenderer>();
        public EntrancePlacement Placement { get; private set; }
        public string Caption => label ? label.text : "";
        public void Initialize(Camera camera, TMP_FontAsset font, Material ink)
        {
            this.camera = camera; arrow = new GameObject("入口へ向かう矢印").transform; arrow.SetParent(transform, false);
            var shader = Resources.Load<Shader>("EntranceGuideOverlay");
            // Local material factory: the border uses queue 4000 so it draws before the fills at
            // 4001, and the label later uses 4002 to draw last.
            Material M(string name, Color color, int queue = 4001) { var m = new Material(shader) { name = name, renderQueue = queue }; m.SetColor("_BaseColor", color); return m; }
            edge = M("入口案内の縁", new Color(.18f, .22f, .17f), 4000); gold = M("入口案内の金", new Color(1, .81f, .23f)); noPath = M("入口案内の道なし", new Color(1, .59f, .25f)); blocked = M("入口案内の設置不可", new Color(.95f, .32f, .2f));
            // ZTest Always keeps the caption visible through scene geometry.
            labelInk = new Material(ink) { name = "入口案内だけの文字", renderQueue = 4002 }; labelInk.SetFloat(ShaderUtilities.ShaderTag_ZTestMode, (float)CompareFunction.Always);
            labelInk.SetColor(ShaderUtilities.ID_OutlineColor, new Color(.13f, .18f, .14f)); labelInk.SetFloat(ShaderUtilities.ID_OutlineWidth, .2f);
            mesh = new Mesh { name = "建設入口の共通矢印" };
            // 先端を部材の開口側に置き、細い軸を奥へ伸ばす。中心原点のままだと奥行き全体が入口の上に浮いて見える。
            mesh.vertices = new[] { new Vector3(-.14f, 0, -1.5f), new Vector3(.14f, 0, -1.5f), new Vector3(.14f, 0, -.65f), new Vector3(.4f, 0, -.65f), new Vector3(0, 0, -.1f), new Vector3(-.4f, 0, -.65f), new Vector3(-.14f, 0, -.65f) };
            // Triangles form the shaft (vertices 0, 1, 2, 6) and the head (3, 4, 5); the tip,
            // vertex 4, lies nearest the origin at z −.1, so the arrow points along +z.
            mesh.triangles = new[] { 0, 2, 1, 0, 6, 2, 6, 4, 2, 2, 4, 3, 4, 6, 5 }; mesh.RecalculateNormals(); mesh.RecalculateBounds();
            MeshRenderer Renderer(string name, Vector3 scale, float lift) { var o = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)); o.transform.SetParent(arrow, false); o.transform.localPosition = Vector3.up * lift; o.transform.localScale = scale; o.GetComponent<MeshFilter>().sharedMesh = mesh; var r = o.GetComponent<MeshRenderer>(); r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false; return r; }
            // The border copy is scaled up and left at lift 0, while the fill sits .025 higher so
            // it covers the border's centre.
            Renderer("矢印の濃い縁", new Vector3(1.35f, 1, 1.06f), 0).sharedMaterial = edge; fill = Renderer("矢印の面", Vector3.one, 0.025f);
            axis = new GameObject("小物の長手方向").transform; axis.SetParent(transform, false);
            // Two end markers at ±1.15 on local x each look outward, forming a double-headed
            // arrow, and each has a border and a gold fill. Layer 2 is Unity's built-in Ignore
            // Raycast layer.
            foreach (var sign in new[] { -1f, 1f }) { var end = new GameObject("長手方向の端").transform; end.SetParent(axis, false); end.localPosition = Vector3.right * (sign * 1.15f); end.localRotation = Quaternion.LookRotation(Vector3.right * sign); foreach (var border in new[] { true, false }) { var line = new GameObject(border ? "方向線の縁" : "方向線の面", typeof(MeshFilter), typeof(MeshRenderer)) { layer = 2 }; line.transform.SetParent(end, false); line.transform.localPosition = Vector3.up * (border ? 0 : 0.025f); line.transform.localScale = new Vector3(border ? 0.95f : 0.65f, 1, border ? 1.06f : 1); line.GetComponent<MeshFilter>().sharedMesh = mesh; var renderer = line.GetComponent<MeshRenderer>(); renderer.shadowCastingMode = ShadowCastingMode.Off; renderer.receiveShadows = false; renderer.sharedMaterial = border ? edge : gold; if (!border) axisFills.Add(renderer); } }
            var textObject = new GameObject("入口の表示"); textObject.transform.SetParent(transform, false); label = textObject.AddComponent<TextMeshPro>();
            label.font = font; label.fontSharedMaterial = labelInk; label.UpdateMeshPadding(); label.alignment = TextAlignmentOptions.Center; label.fontSize = 8; label.enableAutoSizing = true; label.fontSizeMin = 6; label.fontSizeMax = 8;
            // Stays hidden until Show activates it.
            label.rectTransform.sizeDelta = new Vector2(3.3f, .7f); label.textWrappingMode = TextWrappingModes.NoWrap; label.GetComponent<MeshRenderer>().sortingOrder = 5; gameObject.SetActive(false);
        }
        public void Show(StudySave s, Building candidate, InnLandscape landscape, bool valid, bool rotationHint = true)
        {
            // Clearing propCaption stops LateUpdate from moving the label to the prop anchor.
            propCaption = false; axis.gameObject.SetActive(false); arrow.gameObject.SetActive(true);
            if (LinearProp(candidate.kind) || candidate.kind == BuildingKind.GardenBench) { ShowProp(candidate, landscape, valid, rotationHint); return; }
            if (!EntrancePlacement.HasEntrance(candidate.kind)) { gameObject.SetActive(false); return; }
            gameObject.SetActive(true); label.rectTransform.sizeDelta = new Vector2(3.3f, .7f);
            Placement = EntrancePlacement.Resolve(s, candidate);
            // On the ground floor, terrain is sampled at 0, 0.8 and 1.6 along outward, and the
            // arrow is lifted 0.23 above the highest sample so slopes don't bury it. Upper floors
            // use the entrance height plus 0.35.
            var height = Placement.position.y + 0.35f; if (candidate.floor == 0) for (int i = 0; i < 3; i++) { var p = Placement.position + Placement.outward * (i * 0.8f); height = Mathf.Max(height, landscape.Height(p.x, p.z) + 0.23f); }
            // The mesh tip points along +z, so looking along −outward aims the arrow inward at the
            // entrance.
            arrow.SetPositionAndRotation(new Vector3(Placement.position.x, height, Placement.position.z), Quaternion.LookRotation(-Placement.outward));
            // An invalid site outranks a missing path when choosing the fill.
            fill.sharedMaterial = !valid ? blocked : Placement.connected ? gold : noPath;
            var kind = candidate.kind == BuildingKind.Stairs ? "上がり口" : "入口"; label.text = !valid ? kind + "・設置不可" : Placement.connected ? kind : kind + "・道なし"; label.color = new Color(1, .98f, .84f);
            // The caption sits 0.7 further outside the entrance and 0.65 up.
            label.transform.position = arrow.position + Placement.outward * 0.7f + Vector3.up * 0.65f; label.transform.rotation = camera.transform.rotation;
        }
        static bool LinearProp(BuildingKind kind) => kind == BuildingKind.BambooFence || kind == BuildingKind.StoneWall || kind == BuildingKind.RiversideRail || kind == BuildingKind.Hedge;
        bool propCaption; Vector3 propCaptionAnchor;
        void ShowProp(Building b, InnLandscape landscape, bool valid, bool rotationHint)
        {
            // Resetting Placement leaves connected false and outward zero while a prop is shown.
            gameObject.SetActive(true); Placement = default;
            var rot = Quaternion.Euler(0, b.QuarterTurns * 90, 0); var c = StudyWorld.Position(b.x + (b.W - 1) * .5f, b.z + (b.H - 1) * .5f); bool linear = LinearProp(b.kind);
            // The fence marker sits 0.55 behind the centre; the bench arrow sits 1.65 out on its
            // sitting side.
            var dir = rot * Vector3.back; var p = c + dir * (linear ? .55f : 1.65f); float height = .35f + b.floor * StudyRules.FloorHeight;
            // On the ground, fences sample five points 0.6 apart along their length (±1.2), and
            // benches sample five points from the centre out to 1.8 along dir.
            if (b.floor == 0) for (int i = -2; i <= 2; i++) { var q = linear ? p + rot * Vector3.right * (i * .6f) : c + dir * ((i + 2) * .45f); height = Mathf.Max(height, landscape.Height(q.x, q.z) + 0.24f); }
            axis.gameObject.SetActive(linear); arrow.gameObject.SetActive(!linear);
            if (linear) { axis.SetPositionAndRotation(new Vector3(p.x, height, p.z), rot); foreach (var f in axisFills) f.sharedMaterial = valid ? gold : blocked; }
            else { arrow.SetPositionAndRotation(new Vector3(p.x, height, p.z), Quaternion.LookRotation(dir)); fill.sharedMaterial = valid ? gold : blocked; }
            label.text = (linear ? "長手方向" : "座る側") + (!valid ? "・設置不可" : "") + (rotationHint ? "  " + StudyKeyBindings.Name(StudyCommand.RotateBuilding) + "で回転" : "");
            // The longer prop caption needs a wider box; the anchor is stored so LateUpdate can
            // keep the label just below the marker as the camera turns.
            label.rectTransform.sizeDelta = new Vector2(5.8f, .7f); propCaption = true; propCaptionAnchor = new Vector3(p.x, height, p.z);
            label.color = new Color(1, .98f, .84f); label.transform.position = propCaptionAnchor - camera.transform.up * 1.05f; label.transform.rotation = camera.transform.rotation;
        }
        /// <summary>
        /// Billboards the label to the camera every frame and, for props, re-offsets it along the
        /// camera's current up.
        /// </summary>
        void LateUpdate() { if (label && camera) { label.transform.rotation = camera.transform.rotation; if (propCaption) label.transform.position = propCaptionAnchor - camera.transform.up * 1.05f; } }
        /// <summary>
        /// Frees the mesh and materials made in Initialize; the null checks cover a guide that was
        /// never initialized.
        /// </summary>
        void OnDestroy() { if (mesh) Destroy(mesh); foreach (var m in new[] { edge, gold, noPath, blocked, labelInk }) if (m) Destroy(m); }
    }
}
