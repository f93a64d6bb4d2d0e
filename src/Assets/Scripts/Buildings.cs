/*
 * Defines a group of added inn facilities (extra lobby, dining rooms, stores, plazas, passages and
 * an elevator), their gameplay multipliers, siting checks and description text, builds their
 * box-based visuals, and generates an elliptical ground mesh aligned to a square lattice.
 * InnExpansion relies on BuildingKind declaring these kinds in one contiguous run from
 * ReceptionLobby to Elevator, both for its range tests and for indexing Definitions.
 * InnExpansionArt turns a Building into a GameObject, handing elevators and plaza props to other
 * builders. InnGroundMesh keeps one flat lattice for the last pair of half-extents it was asked
 * for, then bakes heights and five submeshes from caller callbacks, either in one call or spread
 * across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public static class InnExpansion
    {
        /// <summary>
        /// Entries must stay in the same order as the BuildingKind run from ReceptionLobby to
        /// Elevator, because Description reads this array at index k - ReceptionLobby; reordering
        /// either one pairs a kind with another kind's name and costs.
        /// </summary>
        public static readonly BuildingDef[] Definitions =
        {
            D(BuildingKind.ReceptionLobby,"増設フロント・ロビー",3,2,18e5f,28000,0,1,"受付の仕事量を15%軽減。待合のソファとカウンターを備えます。重複加算しません。"),
            D(BuildingKind.GrandDining,"大食堂",3,3,22e5f,45000,0,1,"1日24人分の食事席。厨房と給仕が必要です。旅館の食事として計上します。"),
            D(BuildingKind.PrivateDining,"個室食事処",3,2,24e5f,42000,0,1,"1日8人分の静かな個室席。給仕負担は1.35倍。実際に提供できた食事に応じ満足度を補います。"),
            D(BuildingKind.SmokingRoom,"喫煙室",2,1,650000,16000,0,1,"分煙方針の専用喫煙所。1日24人まで。排気設備と清掃費が必要です。"),
            D(BuildingKind.LinenStore,"リネン庫",2,1,480000,8000,0,3,"同じ階で4区画以内にある客室の清掃負担を12%軽減。重複加算しません。"),
            D(BuildingKind.ColdStore,"冷蔵食材庫",2,2,11e5f,18000,0,3,"厨房に接続した食材庫。旅館の食材費を8%削減し、別途月8000円相当の電力を使います。重複加算しません。"),
            D(BuildingKind.StaffCanteen,"従業員食堂",2,2,9e5f,16000,0,3,"まかない補助の利用場所。1室6人まで疲労増加を4軽減。福利厚生で切替。利用者1人月6000円相当を計上。"),
            D(BuildingKind.MaintenanceRoom,"設備管理室",2,2,95e4f,14000,0,3,"月の修繕費を20%軽減。維持費は別途必要です。重複加算しません。"),
            D(BuildingKind.ArrivalSquare,"門前広場",3,2,55e4f,10000,0,4,"待ち合わせと無料の休憩に使える広場。街歩きの疲れを回復します。"),
            D(BuildingKind.MarketSquare,"朝市広場",3,3,12e5f,32000,0,4,"朝市の買い物。1人900円、月900人が基準。家族・食べ歩き客向け。"),
            D(BuildingKind.FestivalSquare,"祭り広場",4,3,17e5f,58000,0,4,"屋台と舞台の広場。1人700円、月900人が基準。若者や友人旅向け。近くの静養客は騒音を嫌います。"),
            D(BuildingKind.RiverTerrace,"河畔テラス広場",3,2,95e4f,18000,0,4,"川や湖から2区画以内の陸地に建設。水辺を眺めて無料で休めます。"),
            D(BuildingKind.WideCorridor,"広い廊下",2,1,85000,1800,0,0,"2区画幅の屋内接続。複数の出入口から接続でき、客の動線を分けられます。"),
            D(BuildingKind.Engawa,"縁側",2,1,95000,2200,0,0,"庭に面した開放的な板張りの通路。屋内外をつなぐ館内の接続です。"),
            D(BuildingKind.Skywalk,"渡り廊下",3,1,32e4f,5000,0,0,"両端から出入りする3区画の接続。上階では両端に下階の支持が必要。中間の空間をまたげます。"),
            D(BuildingKind.Elevator,"エレベーター",1,1,38e5f,38000,0,3,"1階から3階をつなぐ昇降機。各階の正面に廊下を接続。1階の正面が玄関につながってから建設します。")
        };
        /// <summary>
        /// Only the four plaza kinds have an offer here; Description looks an offer up by kind and
        /// uses different cost text for kinds without one.
        /// </summary>
        public static readonly TownOffer[] Offers =
        {
            new TownOffer(BuildingKind.ArrivalSquare,BuildingKind.Footbath,"arrival-square",0,1200,12,10,10,true),
            new TownOffer(BuildingKind.MarketSquare,BuildingKind.Souvenir,"market-square",900,900,20,480,17,true),
            new TownOffer(BuildingKind.FestivalSquare,BuildingKind.ShootingGallery,"festival-square",700,900,30,280,21,true),
            new TownOffer(BuildingKind.RiverTerrace,BuildingKind.Footbath,"river-terrace",0,900,18,15,16,true)
        };
        /// <summary>
        /// Cost, upkeep and the seventh value are taken as floats so the table can use literals
        /// such as 18e5f, then truncated: 18e5f becomes a cost of 1,800,000 and 28000 an upkeep of
        /// 28,000.
        /// </summary>
        static BuildingDef D(BuildingKind k,string n,int w,int h,float c,float u,float s,int a,string d) { return new BuildingDef(k,n,w,h,(long)c,(long)u,(int)s,a,d); }
        /// <summary>
        /// These range tests depend on the enum's declaration order; IsNew holds for every kind
        /// from ReceptionLobby through Elevator inclusive.
        /// </summary>
        public static bool IsNew(BuildingKind k) { return k >= BuildingKind.ReceptionLobby && k <= BuildingKind.Elevator; }
        /// <summary>
        /// Route includes Elevator, while Passage stops at Skywalk, so the elevator counts as a
        /// route but is never drawn as a passage.
        /// </summary>
        public static bool Route(BuildingKind k) { return k >= BuildingKind.WideCorridor && k <= BuildingKind.Elevator; }
        public static bool Passage(BuildingKind k) { return k >= BuildingKind.WideCorridor && k <= BuildingKind.Skywalk; }
        public static bool Plaza(BuildingKind k) { return k >= BuildingKind.ArrivalSquare && k <= BuildingKind.RiverTerrace; }
        public static bool Dining(BuildingKind k) { return k == BuildingKind.Dining || k == BuildingKind.GrandDining || k == BuildingKind.PrivateDining; }
        /// <summary>
        /// GrandDining seats 24, Dining and PrivateDining seat 8, and every other kind 0.
        /// </summary>
        public static int Seats(BuildingKind k) { return k == BuildingKind.GrandDining ? 24 : Dining(k) ? 8 : 0; }
        /// <summary>
        /// Fire-damaged buildings add no seats; one GrandDining plus one PrivateDining gives 32.
        /// </summary>
        public static int DiningCapacity(IEnumerable<Building> buildings) { return buildings.Where(b => !b.fireDamaged).Sum(b => Seats(b.kind)); }
        /// <summary>
        /// Routes give 7, FestivalSquare 4, MarketSquare 3, the other two plazas 5, dining kinds 2
        /// and everything else 6.
        /// </summary>
        public static int Category(BuildingKind k) { return Route(k) ? 7 : Plaza(k) ? k == BuildingKind.FestivalSquare ? 4 : k == BuildingKind.MarketSquare ? 3 : 5 : Dining(k) ? 2 : 6; }
        /// <summary>
        /// Only undamaged buildings count, and the result is a plain yes or no, so a second lobby
        /// or store changes none of the factors below.
        /// </summary>
        public static bool Has(IEnumerable<Building> sites, BuildingKind kind) { return sites.Any(b => b.kind == kind && !b.fireDamaged); }
        public static List<Building> Open(StudySave s) { return StudyRules.Connected(s).Where(b => !b.fireDamaged).ToList(); }
        /// <summary>
        /// A lobby gives a 0.85 multiplier on reception work, otherwise 1.
        /// </summary>
        public static float ReceptionFactor(IEnumerable<Building> sites) { return Has(sites, BuildingKind.ReceptionLobby) ? .85f : 1; }
        /// <summary>
        /// The 0.92 multiplier needs both an undamaged ColdStore and an undamaged Kitchen in the
        /// given set.
        /// </summary>
        public static float ColdFactor(IEnumerable<Building> sites) { return Has(sites, BuildingKind.ColdStore) && Has(sites, BuildingKind.Kitchen) ? .92f : 1; }
        /// <summary>
        /// The distance is Euclidean between Cell positions on the same floor: an offset of (4,0)
        /// qualifies, but (3,3) is about 4.24 and does not.
        /// </summary>
        public static float LinenFactor(Building room, IEnumerable<Building> sites) { return sites.Any(b => b.kind == BuildingKind.LinenStore && !b.fireDamaged && b.floor == room.floor && Vector2Int.Distance(b.Cell, room.Cell) <= 4) ? .88f : 1; }
        public static float DiningWork(IEnumerable<Building> sites)
        {
            // Example: a GrandDining and a PrivateDining give capacity 32 with 8 private seats, so
            // the multiplier is 1 + 0.35 × 8 / 32 = 1.0875; private rooms alone give 1.35.
            var capacity = DiningCapacity(sites);
            var privateSeats = sites.Where(b => b.kind == BuildingKind.PrivateDining && !b.fireDamaged).Sum(b => Seats(b.kind));
            // The zero-capacity case returns 1 and so avoids dividing by zero.
            return capacity == 0 ? 1 : 1 + .35f * privateSeats / capacity;
        }
        public static int StaffMeals(StudySave s)
        {
            // No meal welfare means no staff are fed, whatever canteens exist.
            if (!WelfareRules.Current(s).meals) return 0;
            // Each open canteen serves six, capped at staff size: two canteens and nine staff give
            // min(9, 12) = 9.
            return Math.Min(s.staff.Count, Open(s).Count(b => b.kind == BuildingKind.StaffCanteen) * 6);
        }
        /// <summary>
        /// Returns the cell on the requested floor one step against the vector from
        /// FloorRules.StairDirection, starting from the building's own cell.
        /// </summary>
        public static Vector3Int LiftFront(Building b, int floor) { return new Vector3Int(b.x, floor, b.z) - FloorRules.StairDirection(b); }
        /// <summary>
        /// On success reason stays empty; kinds other than Elevator and RiverTerrace always pass
        /// this check.
        /// </summary>
        public static bool CanSite(StudySave s, Building b, out string reason)
        {
            reason = "";
            if (b.kind == BuildingKind.Elevator && b.floor != 0)
            {
                reason = "エレベーターは1階に設置し、正面へ玄関からの通路を接続してください。";
                return false;
            }
            // The scan covers the footprint widened by two cells on every side (b.W + 4 columns
            // starting at b.x - 2) and ignores cells outside the map.
            if (b.kind == BuildingKind.RiverTerrace && !Enumerable.Range(b.x - 2, b.W + 4).Any(x => Enumerable.Range(b.z - 2, b.H + 4).Any(z => StudyRules.Inside(x, z) && RoadSurface.WaterSpan(s, x, z))))
            {
                reason = "河畔テラス広場は川・湖から2区画以内の陸地へ配置してください。";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns a demand multiplier, 1 for kinds not listed.
        /// </summary>
        public static float Preference(GuestProfile p, BuildingKind k)
        {
            switch (k)
            {
                case BuildingKind.MarketSquare: return p.childrenInParty || p.groupInterest == TravelInterest.Food ? 1.8f : 1.1f;
                // Quiet interest is tested first, so a quiet group of friends gets 0.4, not 2.
                case BuildingKind.FestivalSquare: return p.groupInterest == TravelInterest.Quiet ? .4f : p.partyKind == TravelPartyKind.Friends ? 2 : 1.2f;
                case BuildingKind.RiverTerrace: return p.groupInterest == TravelInterest.Quiet ? 1.8f : 1.1f;
                default: return 1;
            }
        }
        public static FacilityDescription Description(BuildingKind k)
        {
            // Callers must pass a kind from the IsNew range; a kind below ReceptionLobby gives a
            // negative index and the array access throws.
            var d = Definitions[k - BuildingKind.ReceptionLobby]; var o = Offers.FirstOrDefault(x => x.kind == k);
            // Effect text is chosen in order: elevator, other routes, plazas, then every remaining
            // kind.
            string effect = Route(k)
                ? (k == BuildingKind.Elevator ? "3階分の区画を占有。Rで正面を4方向に変更できます。各階の正面の廊下だけが接続口です。" : "通路全体が経路になります。Rで向きを変更。上階は下階の支持が必要です。")
                : Plaza(k) ? "1階の陸地に配置し、玄関へつながる街路を入口につなぎます。"
                : "旅館の通路から入口に接続。未接続・火災損傷中は効果を得られません。";
            // Upkeep and price use the "#,0" format, so 28000 prints as 28,000; the last sentence
            // depends on whether Offers has an entry for the kind.
            return new FacilityDescription(d.name, d.detail, effect, $"月の基本維持費 {d.upkeep:#,0}円。" + (o == null ? "客室定員や売上が無条件に増える設備ではありません。" : $"基準利用料 {o.price:#,0}円。利用人数・原価・人件費は営業結果へ反映します。"));
        }
    }
    public static class InnExpansionArt
    {
        static readonly Color Wood = OnsenStyle.Timber, Plank = new Color(.63f, .48f, .31f), Stone = new Color(.69f, .70f, .60f), Green = new Color(.25f, .43f, .36f), Gold = new Color(.79f, .64f, .34f);
        /// <summary>
        /// Passes the shared box builder a key made from "Expansion" plus the color's hex RGB, so
        /// boxes of equal color get equal keys.
        /// </summary>
        static GameObject Box(Transform p, string n, Vector3 v, Vector3 s, Color c) { return MountainInn.InnArt.Box(p, n, v, s, "Expansion" + ColorUtility.ToHtmlStringRGB(c), c); }
        public static GameObject Create(Building b, Vector3 entry, int displayFloor = -1)
        {
            // Elevators are drawn by InnLiftLanding instead; the default displayFloor of -1 is
            // clamped to 0.
            if (b.kind == BuildingKind.Elevator) return InnLiftLanding.Create(Mathf.Max(0, displayFloor));
            BuildingDef def = StudyRules.Def(b.kind); GameObject root = new GameObject(def.name); Transform t = root.transform;
            // The footprint is shrunk by 0.05 so the model is slightly smaller than its cells.
            float w = def.w * StudyRules.CellSize - .05f, d = def.h * StudyRules.CellSize - .05f;
            if (InnExpansion.Passage(b.kind))
            {
                Box(t, "連続した板張りの通路", new Vector3(0, .13f, 0), new Vector3(w, .14f, d), Plank);
                // Floor seams start 0.17 in from the left edge and repeat every 0.28 across the
                // width.
                for (float x = -w * .5f + .17f; x < w * .5f; x += .28f) Box(t, "床板の目地", new Vector3(x, .205f, 0), new Vector3(.014f, .01f, d), Wood);
                // Four posts, one at each corner, inset 0.10 from both edges.
                foreach (float x in new[] { -w * .5f + .10f, w * .5f - .10f }) foreach (float z in new[] { -d * .5f + .10f, d * .5f - .10f }) Box(t, "軒を支える細い柱", new Vector3(x, 1.04f, z), new Vector3(.1f, 1.9f, .1f), Wood);
                if (b.kind == BuildingKind.WideCorridor) { Box(t, "廊下の中央の敷物", new Vector3(0, .213f, 0), new Vector3(w - .35f, .012f, d * .43f), new Color(.39f, .51f, .43f)); foreach (int s in new[] { -1, 1 }) Box(t, "敷物の縁", new Vector3(0, .222f, s * d * .205f), new Vector3(w - .35f, .008f, .025f), Gold); }
                if (b.kind == BuildingKind.Engawa)
                {
                    Box(t, "庭へ降りる段板", new Vector3(0, .045f, d * .5f - .12f), new Vector3(w - .3f, .08f, .36f), Wood);
                    foreach (float x in new[] { -1f, 1f }) { Box(t, "縁側の植木鉢", new Vector3(x * (w * .5f - .32f), .38f, d * .5f - .30f), new Vector3(.32f, .36f, .32f), new Color(.55f, .44f, .32f)); MountainInn.InnArt.Part(t, "縁側の低い緑", PrimitiveType.Sphere, new Vector3(x * (w * .5f - .32f), .70f, d * .5f - .30f), new Vector3(.48f, .44f, .48f), "ExpansionLeaves", Green); }
                }
                if (b.kind == BuildingKind.Skywalk)
                {
                    foreach (float z in new[] { -1f, 1f })
                    {
                        Box(t, "渡り廊下の手摺", new Vector3(0, .82f, z * (d * .5f - .06f)), new Vector3(w, .09f, .09f), Wood);
                        // Balusters run every 0.55 along both long sides, starting 0.4 in from the
                        // left edge.
                        for (float x = -w * .5f + .4f; x < w * .5f; x += .55f) Box(t, "落下防止の縦格子", new Vector3(x, .53f, z * (d * .5f - .06f)), new Vector3(.05f, .55f, .05f), Wood);
                    }
                }
                // Passages return here without a FacilityVisual.
                return root;
            }
            // Every kind that is neither the elevator nor a passage continues here and gets stone
            // paving.
            Box(t, "広場の石畳", new Vector3(0, .13f, 0), new Vector3(w, .16f, d), Stone);
            for (float x = -w * .5f + .5f; x < w * .5f; x += 1.1f) Box(t, "敷石の継目", new Vector3(x, .217f, 0), new Vector3(.018f, .009f, d), new Color(.55f, .58f, .50f));
            // The props child carries an InnInteriorRoot recording kind and size before
            // GuestFacilityArt fills it, using the entry position.
            Transform props = new GameObject("広場の設備").transform; props.SetParent(t, false); InnInteriorRoot ir = props.gameObject.AddComponent<InnInteriorRoot>(); ir.kind = b.kind; ir.width = w; ir.depth = d; GuestFacilityArt.ExpansionPlaza(props, w, d, b.kind, entry);
            // The use point sits 0.6 inside the front (negative z) edge, at floor height.
            FacilityVisual visual = root.AddComponent<FacilityVisual>(); visual.localUse = new Vector3(0, .22f, -d * .5f + .6f); visual.localLook = Vector3.zero;
            return root;
        }
    }
    public static class InnGroundMesh
    {
        /// <summary>
        /// The ellipse outline is approximated by this many polygon edges.
        /// </summary>
        const int Sides = 256;
        /// <summary>
        /// Spacing of the square lattice in world units; rim points are also placed where the
        /// outline crosses these grid lines.
        /// </summary>
        public const float Step = .575f;
        /// <summary>
        /// Holds only flat geometry, with y left at 0; heights are added per bake.
        /// </summary>
        sealed class Lattice { public float halfX, halfZ; public Vector3[] vertices, rim; public int[] triangles; }
        /// <summary>
        /// Only one lattice is kept; asking for other extents rebuilds and replaces it.
        /// </summary>
        static Lattice cached;
        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
        /// <summary>
        /// Uses the same 1e-4 rounding as the vertex keys, so rim points land on matching
        /// coordinates.
        /// </summary>
        static Vector2 Canonical(Vector2 p) { return new Vector2(Mathf.Round(p.x * 10000) / 10000, Mathf.Round(p.y * 10000) / 10000); }
        public static Mesh Create(float halfX, float halfZ, Func<float, float, float> height, Func<Vector3, Vector3, int> material, out List<Vector3> rim)
        {
            return Bake(PrepareLattice(halfX, halfZ), height, material, out rim);
        }
        /// <summary>
        /// Nothing runs until the first MoveNext; lattice preparation then runs in that step, and
        /// only the baking is split across frames.
        /// </summary>
        public static IEnumerator CreateRoutine(float halfX, float halfZ, Func<float, float, float> height, Func<Vector3, Vector3, int> material, Action<Mesh, List<Vector3>> completed)
        {
            var work = BakeRoutine(PrepareLattice(halfX, halfZ), height, material, completed);
            while (work.MoveNext()) yield return work.Current;
        }
        static Lattice PrepareLattice(float halfX, float halfZ)
        {
            // Reuse requires exact float equality of both half-extents.
            if (cached != null && cached.halfX == halfX && cached.halfZ == halfZ) return cached;
            Vector2[] outline = new Vector2[Sides];
            // Points go counterclockwise in the x/z plane, so the inside of every edge is on its
            // left.
            for (int i = 0; i < Sides; i++) { float a = i * Mathf.PI * 2 / Sides; outline[i] = new Vector2(Mathf.Cos(a) * halfX, Mathf.Sin(a) * halfZ); }
            var vertices = new List<Vector3>();
            var indices = new Dictionary<Vector2Int, int>();
            var triangles = new List<int>();
            // Welds vertices by rounding to 1e-4 and storing the rounded position, so neighbouring
            // cells share the vertices on their common edges.
            int Vertex(Vector2 p)
            {
                var key = new Vector2Int(Mathf.RoundToInt(p.x * 10000), Mathf.RoundToInt(p.y * 10000));
                int existing; if (indices.TryGetValue(key, out existing)) return existing;
                p = new Vector2(key.x / 10000f, key.y / 10000f);
                int id = vertices.Count; indices.Add(key, id); vertices.Add(new Vector3(p.x, 0, p.y)); return id;
            }
            void Triangle(int a, int b, int c)
            {
                if (a == b || b == c || c == a) return;
                // Drops zero-area triangles, which clipping can produce near the rim.
                if (Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]).sqrMagnitude < 1e-12f) return;
                // Stored as a, c, b: for a lattice square that reverses the input order, whose
                // cross product points down, so stored faces and the normals computed in
                // BakeRoutine point up (+Y).
                triangles.Add(a); triangles.Add(c); triangles.Add(b);
            }
            // Returns 1 on the ellipse, less inside and more outside.
            float Ellipse(float cx, float cz) { return cx * cx / (halfX * halfX) + cz * cz / (halfZ * halfZ); }
            // Clips a convex polygon against each outline edge in turn, keeping points with a
            // non-negative cross product (the left, inner side) and adding the interpolated
            // crossing wherever an edge changes side.
            List<Vector2> Clip(List<Vector2> polygon)
            {
                // Stops as soon as the polygon has been clipped away entirely.
                for (int e = 0; e < Sides && polygon.Count > 0; e++)
                {
                    Vector2 from = outline[e], edgeVector = outline[(e + 1) % Sides] - from; var next = new List<Vector2>(8);
                    Vector2 previous = polygon[polygon.Count - 1]; float previousSide = Cross(edgeVector, previous - from);
                    foreach (Vector2 current in polygon)
                    {
                        float side = Cross(edgeVector, current - from); bool inside = side >= 0, previousInside = previousSide >= 0;
                        if (inside != previousInside) next.Add(Vector2.LerpUnclamped(previous, current, previousSide / (previousSide - side)));
                        if (inside) next.Add(current);
                        previous = current; previousSide = side;
                    }
                    polygon = next;
                }
                return polygon;
            }
            for (int z = Mathf.FloorToInt(-halfZ / Step); z < Mathf.CeilToInt(halfZ / Step); z++)
                for (int x = Mathf.FloorToInt(-halfX / Step); x < Mathf.CeilToInt(halfX / Step); x++)
                {
                    float left = x * Step, right = (x + 1) * Step, bottom = z * Step, top = (z + 1) * Step;
                    // Clamping 0 into each axis range gives the cell point with the smallest
                    // ellipse value, since that value grows separately with |x| and |z|; if even
                    // that point is outside, the whole cell is skipped.
                    if (Ellipse(Mathf.Clamp(0, left, right), Mathf.Clamp(0, bottom, top)) > 1) continue;
                    var polygon = new List<Vector2> { new Vector2(left, bottom), new Vector2(right, bottom), new Vector2(right, top), new Vector2(left, top) };
                    bool interior = true;
                    // The 256-gon's narrowest inward reach is cos(π/256) ≈ 0.999925 of the radius,
                    // a squared value of about 0.99985, so corners at or below 0.9998 are inside
                    // the polygon and need no clipping.
                    foreach (Vector2 p in polygon) if (Ellipse(p.x, p.y) > .9998f) { interior = false; break; }
                    if (!interior) polygon = Clip(polygon);
                    if (polygon.Count < 3) continue;
                    int first = Vertex(polygon[0]);
                    // Clipped cells stay convex, so a fan from the first vertex triangulates them.
                    for (int i = 1; i < polygon.Count - 1; i++) Triangle(first, Vertex(polygon[i]), Vertex(polygon[i + 1]));
                }
            // Rim points are each outline vertex plus every place its edge crosses a lattice line
            // x = k·Step or z = k·Step.
            var rim = new List<Vector3>();
            for (int e = 0; e < Sides; e++)
            {
                Vector2 start = outline[e], stop = outline[(e + 1) % Sides], direction = stop - start;
                var stops = new List<float> { 0 };
                void Crossings(float from, float to)
                {
                    if (Mathf.Abs(to - from) < 1e-7f) return;
                    for (int line = Mathf.CeilToInt(Mathf.Min(from, to) / Step); line <= Mathf.FloorToInt(Mathf.Max(from, to) / Step); line++)
                    {
                        float distance = (line * Step - from) / (to - from);
                        // Crossings at the very ends are excluded: 0 is already added, and 1 is
                        // the next edge's start.
                        if (distance > 1e-5f && distance < .99999f) stops.Add(distance);
                    }
                }
                Crossings(start.x, stop.x); Crossings(start.y, stop.y); stops.Sort();
                float previous = -1;
                foreach (float distance in stops)
                {
                    // Merges stops closer than 1e-5, such as an x and a z crossing at almost the
                    // same point.
                    if (distance - previous < 1e-5f) continue;
                    previous = distance; Vector2 p = Canonical(start + direction * distance);
                    rim.Add(new Vector3(p.x, 0, p.y));
                }
            }
            cached = new Lattice { halfX = halfX, halfZ = halfZ, vertices = vertices.ToArray(), triangles = triangles.ToArray(), rim = rim.ToArray() };
            return cached;
        }
        static Mesh Bake(Lattice lattice, Func<float, float, float> height, Func<Vector3, Vector3, int> material, out List<Vector3> rim)
        {
            // Runs the routine to completion in one call; completed fires in its last step, so
            // result and edge are set before returning.
            Mesh result = null; List<Vector3> edge = null;
            var work = BakeRoutine(lattice, height, material, (mesh, borderEdge) => { result = mesh; edge = borderEdge; });
            while (work.MoveNext()) { }
            rim = edge;
            return result;
        }
        static IEnumerator BakeRoutine(Lattice lattice, Func<float, float, float> height, Func<Vector3, Vector3, int> material, Action<Mesh, List<Vector3>> completed)
        {
            float start = Time.realtimeSinceStartup;
            // Works on a copy so the cached lattice stays flat for later bakes.
            Vector3[] vertices = (Vector3[])lattice.vertices.Clone();
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].y = height(vertices[i].x, vertices[i].z);
                // Every 256 vertices it checks the clock and yields if 8 ms have passed since the
                // last resume.
                if ((i & 255) == 0 && Time.realtimeSinceStartup - start >= .008f) { yield return null; start = Time.realtimeSinceStartup; }
            }
            // The material callback must return 0 to 4; any other value throws when the array is
            // indexed.
            var parts = new List<int>[5]; for (int i = 0; i < 5; i++) parts[i] = new List<int>();
            for (int i = 0; i < lattice.triangles.Length; i += 3)
            {
                if (i % (256 * 3) == 0 && Time.realtimeSinceStartup - start >= .008f) { yield return null; start = Time.realtimeSinceStartup; }
                int a = lattice.triangles[i], b = lattice.triangles[i + 1], c = lattice.triangles[i + 2];
                Vector3 normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                // The callback gets the triangle centroid and its unit normal in stored,
                // upward-facing order.
                var part = parts[material((vertices[a] + vertices[b] + vertices[c]) / 3, normal.normalized)];
                part.Add(a); part.Add(b); part.Add(c);
            }
            var rim = new List<Vector3>(lattice.rim.Length);
            // Rim points are separate from the mesh vertices and are sampled with the same height
            // function.
            foreach (Vector3 p in lattice.rim) rim.Add(new Vector3(p.x, height(p.x, p.z), p.z));
            // 32-bit indices let the mesh hold more than 65,535 vertices.
            var mesh = new Mesh { name = "区画に揃えた連続盆地", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(vertices); mesh.subMeshCount = 5;
            // Each of the five submeshes is set even when its list is empty.
            for (int i = 0; i < 5; i++) mesh.SetTriangles(parts[i], i);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            completed(mesh, rim);
        }
    }
}
