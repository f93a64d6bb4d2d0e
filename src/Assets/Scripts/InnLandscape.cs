/*
 * Builds the landscape around the inn: one ground mesh, a water disc, a soil skirt under the rim,
 * batched tree meshes and, when there is no street or access, a stone approach. The ground height
 * is the terrain's natural height with noise added, flattened to FloorGround near building
 * rectangles. UpdateLayoutRoutine reads a save and collects the cells of ground-floor buildings
 * into sets. It rebuilds only when the terrain, the access or those sets change, or when forced;
 * it then refills the rectangle lists that Height and tree placement read, destroys the old
 * children and meshes, runs BuildRoutine and finally SetSeason. SetSeason only recolours renderers
 * that BuildRoutine stored in fields, so it has no visible effect before a build.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRo
{
	// 盆地の地表・川・外周の土・山林・参道。
	// 建物と道の下は造成し、それ以外は自然の起伏を残して林を茂らせる。
	// 季節ごとに地面と樹冠の色、針葉樹の雪冠を替える。
	public sealed class InnLandscape : MonoBehaviour
	{
		public const int Seed = 91;
		/// <summary>
		/// World distance between terrain samples; NaturalHeight divides by it to reach grid
		/// coordinates, and the half-extents used for the mesh and for trees are width or depth
		/// times Pitch times 0.5.
		/// </summary>
		public const float Pitch = 2.5f;
		public const float GradingShoulder = 0.9f; // 建物の床面を塞がずに馴染ませる地均しの広さ
		public const float FloorGround = -0.11f; // 造成した段の面
		public const float MaxAutomaticCut = 1.25f;

		/// <summary>
		/// Every mesh created here is listed so it can be destroyed on rebuild and in OnDestroy,
		/// because assigning it as sharedMesh does not tie its lifetime to the GameObject.
		/// </summary>
		private readonly List<Mesh> owned = new List<Mesh>();
		/// <summary>
		/// Cell sets from the last build; UpdateLayoutRoutine compares fresh sets against these
		/// with SetEquals to decide whether to skip a rebuild.
		/// </summary>
		private readonly HashSet<Vector2Int> occupied = new HashSet<Vector2Int>();
		private readonly HashSet<Vector2Int> roadCells = new HashSet<Vector2Int>();
		private readonly HashSet<Vector2Int> gradedCells = new HashSet<Vector2Int>();
		/// <summary>
		/// Height flattens the grading rectangles; roads thin the woodland and keep trees away;
		/// planted plots keep trees 1.05 away; inside watermill banks Height returns the natural
		/// height.
		/// </summary>
		private readonly List<Rect> grading = new List<Rect>();
		private readonly List<Rect> roads = new List<Rect>();
		private readonly List<Rect> plantedPlots = new List<Rect>();
		private readonly List<Rect> watermillBanks = new List<Rect>();
		/// <summary>
		/// Base colours of the five land materials, in the order of the indices returned by the
		/// ground classifier in BuildRoutine; SetSeason blends each toward the season tint.
		/// </summary>
		private readonly Color[] colors = {
			new Color(0.42f, 0.52f, 0.34f), new Color(0.49f, 0.57f, 0.37f),
			new Color(0.32f, 0.43f, 0.30f), new Color(0.43f, 0.47f, 0.40f), new Color(0.56f, 0.57f, 0.48f)
		};
		private TownAccess access;
		private MeshCollider groundCollider;
		/// <summary>
		/// Starts at -1 so the first SetSeason call never matches and always applies.
		/// </summary>
		private int shownSeason = -1;
		private bool hasStreet;
		/// <summary>
		/// Filled by BuildRoutine, one renderer per conifer variety and per broadleaf crown group,
		/// so that SetSeason can swap their materials.
		/// </summary>
		private readonly Renderer[] evergreen = new Renderer[3];
		private readonly Renderer[] broadleaf = new Renderer[2];
		private Renderer snowCaps;
		public InnBasinTerrain Terrain { get; private set; }
		public BridgeSurfacePlan SurfacePlan { get; set; }
		public int TreeCount { get; private set; }

		/// <summary>
		/// Flattening happens only within GradingShoulder of a grading rectangle. At distance 0
		/// (inside it) the result is FloorGround; at distance 0.45 the SmoothStep gives 0.5, so the
		/// result is halfway between FloorGround and the natural height. From 0.9 outward the
		/// natural height is kept.
		/// </summary>
		public float Height(float x, float z)
		{
			// 水車の池の中は造成せず、自然の高さのまま残す
			var rawNatural = NaturalHeight(x, z);
			foreach (var bank in watermillBanks) if (bank.Contains(new Vector2(x, z))) return rawNatural;
			var distance = DistanceTo(grading, x, z);
			if (distance >= GradingShoulder) return rawNatural;
			var ground = Mathf.Lerp(FloorGround, rawNatural, Mathf.SmoothStep(0f, 1f, distance / GradingShoulder));
			// 低い窪みは造成の縁で持ち上げない
			if (rawNatural < -0.32f && DistanceTo(grading, x, z) > 0.02f) ground = Mathf.Min(ground, rawNatural);
			return ground;
		}
		public float NaturalHeight(float x, float z)
			=> NaturalHeight(Terrain, x, z);

		/// <summary>
		/// World x and z are centred on the grid, so x = 0 maps to ax = (width - 1) / 2. Noise is
		/// added in full only where the basin height is 0.08 or more, and not at all at -0.2 or
		/// below. For example, basin -0.06 gives InverseLerp 0.5, so half the noise is added.
		/// </summary>
		public static float NaturalHeight(InnBasinTerrain terrain, float x, float z)
		{
			float ax = x / Pitch + (terrain.width - 1) * 0.5f;
			float az = z / Pitch + (terrain.depth - 1) * 0.5f;
			var basin = terrain.ContinuousGround(ax, az);
			var broad = 0.06f + NoiseField(terrain, x, z, 0.045f, 71) * 0.34f + NoiseField(terrain, x, z, 0.115f, 137) * 0.10f;
			return basin + broad * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.2f, 0.08f, basin));
		}

		float DevelopmentDistance(float x, float z) => DistanceTo(grading, x, z);

		/// <summary>
		/// Returns the Euclidean distance to the nearest rectangle, 0 inside any of them. With an
		/// empty list it stays infinite, so Height keeps the natural height everywhere. Example: a
		/// rectangle spanning x 0 to 2 and a point at x 3 within its z range gives 1.
		/// </summary>
		static float DistanceTo(List<Rect> rectangles, float x, float z)
		{
			var distance = float.PositiveInfinity;
			foreach (var r in rectangles)
			{
				var dx = Mathf.Max(0f, Mathf.Max(r.xMin - x, x - r.xMax));
				var dz = Mathf.Max(0f, Mathf.Max(r.yMin - z, z - r.yMax));
				distance = Mathf.Min(distance, dx * dx + dz * dz);
			}
			return Mathf.Sqrt(distance);
		}

		float Noise(float x, float z, float frequency, int salt)
			=> NoiseField(Terrain, x, z, frequency, salt);

		/// <summary>
		/// Seed and salt pick an offset of 0 to 1023 per axis, so each salt samples a different
		/// part of the Perlin plane. Example: seed 0 and salt 71 give 11147, hence ox 907 and oz
		/// 10.
		/// </summary>
		static float NoiseField(InnBasinTerrain terrain, float x, float z, float frequency, int salt)
		{
			var scrambled = terrain.seed * 31 + salt * 157;
			var ox = scrambled & 1023;
			var oz = (scrambled >> 10) & 1023;
			return Mathf.PerlinNoise((x + 256f + ox) * frequency, (z + 256f + oz) * frequency);
		}

		// 木の揃い方だけを変える。高さの形はここから作らない。
		float Woodland(float x, float z)
		{
			// Two noise scales are mixed, then mapped so that values up to 0.36 give 0 and values
			// from 0.67 give 1, with a smooth rise between them.
			var broadArea = Noise(x, z, 0.038f, 301) * 0.72f + Noise(x, z, 0.095f, 503) * 0.28f;
			return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.36f, 0.67f, broadArea));
		}

		/// <summary>
		/// Forces a rebuild even when nothing has changed.
		/// </summary>
		public void Create(StudySave save = null) => UpdateLayout(save, true);

		// 造成と植林を一度に最後まで進める
		public void UpdateLayout(StudySave save, bool force = false)
		{
			var work = UpdateLayoutRoutine(save, force);
			while (work.MoveNext())
			{
			}
		}

		// 土地を造成し木を増やす仕事を、フレームを分けて進める。
		public IEnumerator UpdateLayoutRoutine(StudySave save, bool force = false)
		{
			// A missing terrain is generated and written back into the save, so the next call sees
			// the same reference and does not force another rebuild.
			var nextTerrain = save?.terrain;
			if (nextTerrain == null)
			{
				nextTerrain = InnBasinGenerator.Legacy();
				if (save != null) save.terrain = nextTerrain;
			}
			if (!ReferenceEquals(Terrain, nextTerrain)) { Terrain = nextTerrain; force = true; }
			if (!ReferenceEquals(access, save?.access)) { access = save?.access; force = true; }
			var nextCells = new HashSet<Vector2Int>();
			var nextRoadCells = new HashSet<Vector2Int>();
			var nextGradedCells = new HashSet<Vector2Int>();
			// Only floor 0 counts. Road kinds fill the road cells; kinds not on natural ground are
			// graded, except that a watermill contributes only its dry cells.
			if (save != null)
				foreach (var building in save.buildings.Where(b => b.floor == 0))
					for (var z = building.z; z < building.z + building.H; z++)
						for (var x = building.x; x < building.x + building.W; x++)
						{
							nextCells.Add(new Vector2Int(x, z));
							if (building.kind == BuildingKind.Street || building.kind == BuildingKind.Bridge || building.kind == BuildingKind.MotorRoad) nextRoadCells.Add(new Vector2Int(x, z));
							else if (!TownAmenities.NaturalGround(building.kind))
								if (building.kind != BuildingKind.WatermillSoba || WatermillRules.IsDryCell(building, x, z)) nextGradedCells.Add(new Vector2Int(x, z));
						}
			var nextHasStreet = save != null && save.buildings.Any(b => b.kind == BuildingKind.Street || b.kind == BuildingKind.MotorRoad);
			// Nothing relevant changed, so the existing meshes stay as they are.
			if (!force && occupied.SetEquals(nextCells) && roadCells.SetEquals(nextRoadCells) && gradedCells.SetEquals(nextGradedCells) && hasStreet == nextHasStreet) yield break;
			hasStreet = nextHasStreet;
			occupied.Clear(); occupied.UnionWith(nextCells);
			roadCells.Clear(); roadCells.UnionWith(nextRoadCells);
			gradedCells.Clear(); gradedCells.UnionWith(nextGradedCells);
			// 建物のある所は造成、無い所は傾斜をそのまま残し林を茂らせる
			grading.Clear(); roads.Clear(); plantedPlots.Clear(); watermillBanks.Clear();
			if (save != null)
				foreach (var building in save.buildings.Where(b => b.floor == 0 && TownAmenities.NaturalGround(b.kind)))
				{
					var p = StudyWorld.Position(building.x, building.z);
					plantedPlots.Add(new Rect(p.x - 1.15f, p.z - 1.15f, building.W * StudyRules.CellSize, building.H * StudyRules.CellSize));
				}
			if (save != null)
				foreach (var building in save.buildings.Where(b => b.floor == 0 && !TownAmenities.NaturalGround(b.kind)))
				{
					// A watermill's pond stays at natural height and free of trees, and only its
					// dry rectangle is flattened.
					if (building.kind == BuildingKind.WatermillSoba)
					{
						var pond = WatermillRules.WaterRect(building);
						watermillBanks.Add(pond);
						plantedPlots.Add(pond);
						grading.Add(WatermillRules.DryRect(building));
						continue;
					}
					var p = StudyWorld.Position(building.x, building.z);
					var rect = new Rect(p.x - 1.15f, p.z - 1.15f, building.W * StudyRules.CellSize, building.H * StudyRules.CellSize);
					(building.kind == BuildingKind.Bridge || building.kind == BuildingKind.Street || building.kind == BuildingKind.MotorRoad ? roads : grading).Add(rect);
				}
			// Access cells are treated as roads: they thin the woodland and keep trees back, but
			// they are not flattened.
			if (access?.cells != null)
				foreach (var cell in access.cells)
				{
					var p = StudyWorld.Position(cell.x, cell.y);
					var rect = new Rect(p.x - 1.15f, p.z - 1.15f, StudyRules.CellSize, StudyRules.CellSize);
					roads.Add(rect);
				}
			// 道の無い配置では正面の参道の下を造成する
			if (!hasStreet && access == null) grading.Add(new Rect(-4.7f, -21.1f, 7.1f, 10.4f));
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(false); // メッシュ破棄後も1フレーム見えて残像になるのを、待たずに消す
				Destroy(child.gameObject);
			}
			// Child GameObjects are gone, but the meshes they used must be destroyed separately.
			foreach (var mesh in owned) if (mesh != null) Destroy(mesh);
			owned.Clear();
			TreeCount = 0;
			// Forwards BuildRoutine's yields so that a caller running this as a coroutine spreads
			// the work across frames.
			var work = BuildRoutine(); while (work.MoveNext()) yield return work.Current;
			// Forced because the renderers just built still carry their base materials; without a
			// save, month 0 is used.
			SetSeason(save?.month ?? 0, true);
		}

		// 木を刈るのではなく色と積雪だけを変える。
		public void SetSeason(int month, bool force = false)
		{
			// Season 3 is handled as winter throughout this method.
			var season = TownCalendar.Season(month);
			if (!force && season == shownSeason) return;
			shownSeason = season;
			var winter = season == 3;
			if (groundCollider != null)
			{
				var land = groundCollider.GetComponent<MeshRenderer>();
				var shared = land.sharedMaterials;
				for (var i = 0; i < shared.Length; i++)
				{
					// In summer, for example, materials 0 to 2 move 0.8 of the way toward the
					// season tint and materials 3 and 4 move 0.3. In winter, materials 1 and 2 are
					// first pulled 0.42 and 0.72 toward a grey-blue.
					var blend = winter ? (i < 3 ? 0.94f : 0.74f) : (i < 3 ? 0.8f : 0.3f);
					var seasonTint = SeasonGrass[season];
					if (winter)
					{
						var bareGround = i == 0 ? 0f : i == 1 ? 0.42f : i == 2 ? 0.72f : 0f;
						seasonTint = Color.Lerp(seasonTint, new Color(0.55f, 0.63f, 0.73f), bareGround);
					}
					shared[i] = MountainInn.InnArt.Mat("BasinSeason" + season + "Land" + i, Color.Lerp(colors[i], seasonTint, blend));
				}
				land.sharedMaterials = shared;
			}
			// Each conifer variety gets its own mix: 0.20, 0.38 and 0.56 toward the season green.
			for (var i = 0; i < evergreen.Length; i++)
				if (evergreen[i] != null)
					evergreen[i].sharedMaterial = MountainInn.InnArt.Mat("BasinEvergreen" + season + i,
						Color.Lerp(new Color(0.19f, 0.38f, 0.26f), winter ? new Color(0.42f, 0.54f, 0.52f) : new Color(0.38f, 0.52f, 0.28f), 0.20f + i * 0.18f));
			for (var i = 0; i < broadleaf.Length; i++)
				if (broadleaf[i] != null)
				{
					// Broadleaf crowns are hidden in winter instead of being recoloured.
					broadleaf[i].enabled = !winter;
					if (!winter) broadleaf[i].sharedMaterial = MountainInn.InnArt.Mat("BasinDeciduous" + season + i, CrownColors[season, i]);
				}
			if (snowCaps != null) snowCaps.enabled = winter;
		}

		// 盆地の地表コライダーにレイを当てる
		public bool Raycast(Ray ray, out Vector3 point)
		{
			// Works only after BuildRoutine has created the collider; hits are limited to 600
			// units.
			if (groundCollider != null && groundCollider.Raycast(ray, out var hit, 600f))
			{
				point = hit.point;
				return true;
			}
			point = default;
			return false;
		}

		// 盆地全体を一枚の地表メッシュにし、川・外周の土・山林を添える。
		// 造成済みの区画と巡回路は Height が平らに造っている。
		IEnumerator BuildRoutine()
		{
			// Both are set by the completion callback passed to InnGroundMesh.CreateRoutine.
			Mesh mesh = null;
			List<Vector3> rim = null;
			// 高さ・傾き・林の濃さで地面の描画材料を分ける。
			var groundWork = InnGroundMesh.CreateRoutine(Terrain.width * Pitch * 0.5f, Terrain.depth * Pitch * 0.5f, Height,
				(p, normal) =>
				{
					// Woodland is zero within 0.2 of development and full beyond 2.0, and it also
					// fades to zero near roads over 0.8. The classifier returns 0 to 4, matching
					// the five land materials.
					var woodland = Woodland(p.x, p.z) * Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((DevelopmentDistance(p.x, p.z) - 0.2f) / 1.8f))
						* Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(DistanceTo(roads, p.x, p.z) / 0.8f));
					if (p.y > 7f) return 4;
					if (p.y > 2.7f || normal.y < 0.65f) return 3;
					if (woodland > 0.45f) return 2;
					return Noise(p.x, p.z, 0.065f, 809) > 0.52f ? 1 : 0;
				}, (m, r) => { mesh = m; rim = r; });
			while (groundWork.MoveNext()) yield return groundWork.Current;
			owned.Add(mesh);

			yield return null; // メッシュの計算の山場はここまで。続きに1フレームもらう
			var ground = new GameObject("丸い盆地・共有頂点の山並み", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
			ground.transform.SetParent(transform, false);
			ground.GetComponent<MeshFilter>().sharedMesh = mesh;
			var landMaterials = new Material[5];
			for (var i = 0; i < 5; i++) landMaterials[i] = MountainInn.InnArt.Mat("BasinLand" + i, colors[i]);
			ground.GetComponent<MeshRenderer>().sharedMaterials = landMaterials;
			// The collider shares the render mesh; Raycast and the tree snapping below both hit
			// it.
			groundCollider = ground.GetComponent<MeshCollider>(); groundCollider.sharedMesh = mesh;

			// 盆地の水面と、外周から下へ垂れる土の壁
			var water = new Shape();
			var soil = new Shape();
			// Each rim edge, including the wrap from the last point to the first, gets a soil quad
			// down to y -2 and a water triangle fanned from the centre at -0.31.
			for (var i = 0; i < rim.Count; i++)
			{
				var a = rim[i]; var b = rim[(i + 1) % rim.Count];
				soil.Quad(a, b, new Vector3(b.x, -2f, b.z), new Vector3(a.x, -2f, a.z));
				water.Triangle(new Vector3(0f, -0.31f, 0f), new Vector3(b.x, -0.31f, b.z), new Vector3(a.x, -0.31f, a.z));
			}
			Make("盆地を流れる川", water, "BasinWater", new Color(0.36f, 0.63f, 0.65f));
			Make("丸い外周の土", soil, "BasinSoil", new Color(0.33f, 0.29f, 0.23f));

			// 山林は幹・針葉・樹冠・雪冠ごとに一つのメッシュへまとめて描く。
			var trunks = new Shape();
			var caps = new Shape();
			var crowns = new[] { new Shape(), new Shape() };
			var leaves = new[] { new Shape(), new Shape(), new Shape() };
			// Seeded from the terrain, so the same terrain yields the same sequence of candidate
			// trees.
			var rng = new System.Random(Terrain.seed);
			var halfX = Terrain.width * Pitch * 0.5f;
			var halfZ = Terrain.depth * Pitch * 0.5f;
			var sliceStart = Time.realtimeSinceStartup;
			// Tries width times depth / 2 candidates, 800 for a 40 by 40 terrain. Every 64
			// iterations it yields a frame if 8 ms have passed.
			for (var i = 0; i < Terrain.width * Terrain.depth / 2; i++)
			{
				if ((i & 63) == 0 && Time.realtimeSinceStartup - sliceStart >= 0.008f)
				{
					yield return null;
					sliceStart = Time.realtimeSinceStartup;
				}
				// All five draws happen before any rejection, so each candidate uses the same
				// draws and a rejection does not shift later candidates.
				var x = (float)((rng.NextDouble() * 2d - 1d) * (halfX - 2f));
				var z = (float)((rng.NextDouble() * 2d - 1d) * (halfZ - 2f));
				var chance = (float)rng.NextDouble();
				var size = 1.5f + (float)rng.NextDouble() * 1.7f;
				var variety = rng.Next(3);
				// Skips points outside 0.92 of the normalised ellipse of the basin.
				if (x * x / (halfX * halfX) + z * z / (halfZ * halfZ) > 0.92f) continue;
				// The clearance from development varies with noise between 1.2 and 1.65.
				if (DevelopmentDistance(x, z) < Mathf.Lerp(1.2f, 1.65f, Noise(x, z, 0.08f, 941)) || DistanceTo(roads, x, z) < 1.1f || DistanceTo(plantedPlots, x, z) < 1.05f) continue;
				var y = Height(x, z);
				// Acceptance rises from 12 percent outside woodland to 95 percent in full
				// woodland.
				if (y < -0.12f || y > 10.5f || chance > 0.12f + Woodland(x, z) * 0.83f) continue;
				// Snaps the tree to the built mesh surface, which can differ from the continuous
				// Height between vertices.
				if (groundCollider.Raycast(new Ray(new Vector3(x, 100f, z), Vector3.down), out var hit, 600f)) y = hit.point.y;
				var radius = size * 0.31f;
				trunks.Cone(new Vector3(x, y, z), 0.12f, 0.075f, size * 0.55f, 7);
				// Two of every five indices become broadleaf, and i % 5 is then 0 or 1, a valid
				// crowns index.
				if (i % 5 < 2)
				{
					// 落葉樹：三方へ枝を分け、それぞれに丸い樹冠を載せる
					var fork = new Vector3(x, y + size * 0.46f, z);
					for (var b = 0; b < 3; b++)
					{
						// The three branches sit 2.094 radians, about 120 degrees, apart, with a
						// starting angle that varies with i.
						var angle = i % 17 * 0.37f + b * 2.094f;
						var branch = new Vector3(Mathf.Cos(angle) * radius * 0.61f, size * (b == 0 ? 0.38f : 0.24f), Mathf.Sin(angle) * radius * 0.61f);
						trunks.Frustum(fork, branch, 0.075f, 0.028f, 5);
						var crownBase = fork + branch - Vector3.up * size * 0.13f;
						var crown = crowns[i % 5];
						var width = radius * 0.82f;
						crown.Cone(crownBase, width * 0.48f, width, size * 0.13f, 7);
						crown.Cone(crownBase + Vector3.up * size * 0.13f, width, width * 0.72f, size * 0.13f, 7);
						crown.Cone(crownBase + Vector3.up * size * 0.26f, width * 0.72f, 0f, size * 0.09f, 7);
					}
				}
				else
				{
					// 針葉樹：二段の葉と、冬だけ見せる雪冠
					leaves[variety].Cone(new Vector3(x, y + size * 0.3f, z), radius, 0f, size * 0.56f, 8);
					leaves[variety].Cone(new Vector3(x, y + size * 0.56f, z), radius * 0.74f, 0f, size * 0.49f, 8);
					// Snow cones sit over the needle cones and stay hidden until SetSeason shows
					// them in winter.
					caps.Cone(new Vector3(x, y + size * 0.68f, z), radius * 0.57f, 0f, size * 0.38f, 8);
					caps.Cone(new Vector3(x, y + size * 0.42f, z), radius * 0.8f, 0f, size * 0.45f, 8);
				}
				TreeCount++;
			}
			Make("まとめ描画した山林の幹", trunks, "BasinBark", new Color(0.26f, 0.24f, 0.17f));
			for (var i = 0; i < 3; i++) evergreen[i] = Make("まとめ描画した山林" + i, leaves[i], "BasinPine" + i, colors[2]);
			for (var i = 0; i < 2; i++) broadleaf[i] = Make("山桜・落葉樹" + i, crowns[i], "BasinCrown" + i, CrownColors[0, i]);
			snowCaps = Make("針葉樹の枝に積もる雪", caps, "BasinSnowCaps", new Color(0.94f, 0.96f, 0.98f));
			snowCaps.enabled = false;

			if (!hasStreet && access == null) Approach();
		}

		// 道の無い配置では、玄関へ続く石畳と灯籠・景石を置く。
		void Approach()
		{
			var root = new GameObject("玄関へ続く石畳と植栽").transform; root.SetParent(transform, false);
			MountainInn.InnArt.Box(root, "石畳の参道", new Vector3(-1.15f, -0.035f, -15.9f), new Vector3(2.15f, 0.12f, 9.2f), "RyokanStone", new Color(0.48f, 0.49f, 0.43f));
			for (var i = 0; i < 12; i++) MountainInn.InnArt.Box(root, "敷石の継ぎ目", new Vector3(-1.15f, 0.03f, -20f + i * 0.76f), new Vector3(2.08f, 0.015f, 0.03f), "RyokanJoint", new Color(0.3f, 0.33f, 0.29f));
			foreach (float side in new[] { -1f, 1f })
				for (var i = 0; i < 3; i++)
				{
					// Three lanterns per side, one Pitch apart, each with a rotated stone beside
					// it.
					var x = -1.15f + side * 2.05f; var z = -13.7f - i * Pitch;
					InnArchitecture.Lantern(root, new Vector3(x, 0f, z), .8f);
					MountainInn.InnArt.Part(root, "参道の景石", PrimitiveType.Sphere, new Vector3(x + side * 0.6f, 0.15f, z - 0.6f), new Vector3(0.85f, 0.5f, 0.6f), "RyokanStone", new Color(0.48f, 0.49f, 0.43f)).transform.localRotation = Quaternion.Euler(0, i * 37, 12);
				}
		}

		/// <summary>
		/// Creates a child with its own mesh, recorded in owned, and returns the renderer so that
		/// SetSeason can restyle it.
		/// </summary>
		Renderer Make(string name, Shape shape, string material, Color color)
		{
			var target = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)); target.transform.SetParent(transform, false);
			var mesh = shape.Mesh(name); owned.Add(mesh); target.GetComponent<MeshFilter>().sharedMesh = mesh;
			var renderer = target.GetComponent<MeshRenderer>();
			renderer.sharedMaterial = MountainInn.InnArt.Mat(material, color);
			return renderer;
		}

		void OnDestroy() { foreach (var mesh in owned) if (mesh != null) Destroy(mesh); }
		/// <summary>
		/// Indexed by season, with index 3 being winter.
		/// </summary>
		static readonly Color[] SeasonGrass = { new Color(0.53f, 0.69f, 0.38f), new Color(0.33f, 0.52f, 0.29f), new Color(0.64f, 0.53f, 0.31f), new Color(0.68f, 0.77f, 0.85f) };
		// 季節ごとの樹冠色（春・夏・秋・冬）
		static readonly Color[,] CrownColors = {
			{ new Color(0.96f, 0.70f, 0.76f), new Color(0.58f, 0.72f, 0.38f) },
			{ new Color(0.29f, 0.52f, 0.28f), new Color(0.40f, 0.59f, 0.30f) },
			{ new Color(0.78f, 0.31f, 0.20f), new Color(0.93f, 0.61f, 0.20f) },
			{ Color.white, Color.white }
		};
		/// <summary>
		/// Collects triangles without sharing vertices, so RecalculateNormals gives each face its
		/// own flat normal.
		/// </summary>
		sealed class Shape
		{
			readonly List<Vector3> vertices = new List<Vector3>(); readonly List<int> triangles = new List<int>();
			public void Triangle(Vector3 a, Vector3 b, Vector3 c) { var i = vertices.Count; vertices.AddRange(new[] { a, b, c }); triangles.AddRange(new[] { i, i + 1, i + 2 }); }
			public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d) { Triangle(a, b, c); Triangle(a, c, d); }
			public void Cone(Vector3 p, float bottom, float top, float height, int sides) => Frustum(p, Vector3.up * height, bottom, top, sides);
			/// <summary>
			/// Builds only the side walls from p to p + offset, with no end caps; the rings stay
			/// horizontal while offset can tilt, as the branches do.
			/// </summary>
			public void Frustum(Vector3 p, Vector3 offset, float bottom, float top, int sides)
			{
				for (var i = 0; i < sides; i++)
				{
					var a = Mathf.PI * 2 * i / sides; var b = Mathf.PI * 2 * (i + 1) / sides;
					var da = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)); var db = new Vector3(Mathf.Cos(b), 0, Mathf.Sin(b));
					Quad(p + da * bottom, p + offset + da * top, p + offset + db * top, p + db * bottom);
				}
			}
			public Mesh Mesh(string name)
			{
				var mesh = new Mesh { name = name };
				// More than 65535 vertices cannot be addressed by the default 16-bit index format.
				if (vertices.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
				mesh.SetVertices(vertices); mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
				return mesh;
			}
		}
	}
}
