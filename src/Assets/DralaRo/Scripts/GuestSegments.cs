/*
 * Models guest demand for the town: room-kind pricing with garden and noise effects, deterministic
 * guest generation, facility preferences, budgets, monthly cohort feedback, and walking routes
 * that insert rest stops. GuestSegments.Draw is the shared source of randomness, so the same
 * visitor, month and salt always rebuild the same profile, budget and wish list. Mix weights the
 * three age groups from connected facilities and advertising. Create turns those weights into a
 * profile, which Budget, TimeBudget, Wants and Preference then read. GuestWalkPlanner caches
 * breadth-first distance maps per start cell and chains rest sites when a trip exceeds a guest's
 * walk limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DralaRo
{
	public static class GuestRoomRules
	{
		/// <summary>
		/// Distances are in grid cells between footprint centres. A garden stops counting at 4
		/// cells and a noise source at 6, with linear falloff inside each radius.
		/// </summary>
		public const float GardenRadius = 4, NoiseRadius = 6;
		/// <summary>
		/// These caps bound what Environment can add to or subtract from a detached room's
		/// multiplier. QualityPoints scales both by 20, so the environment moves points by at most
		/// +3 or -4.
		/// </summary>
		public const float MaximumGardenBonus = 0.15f, MaximumNoisePenalty = 0.2f;
		public static bool IsDetached(BuildingKind kind) { return kind == BuildingKind.DetachedRoom || kind == BuildingKind.DetachedBathRoom; }
		public static bool RequiresOpenSky(BuildingKind kind) { return kind == BuildingKind.OpenAirBathRoom; }
		public static bool HasOwnRoof(BuildingKind kind) { return IsDetached(kind) || RequiresOpenSky(kind); }
		public static bool IsRoom(BuildingKind kind) { return kind == BuildingKind.Room || kind == BuildingKind.Suite || kind == BuildingKind.Lodge || kind == BuildingKind.DetachedRoom || kind == BuildingKind.DetachedBathRoom || kind == BuildingKind.FamilyRoom || kind == BuildingKind.SingleRoom || kind == BuildingKind.JapaneseWesternRoom || kind == BuildingKind.OpenAirBathRoom; }
		/// <summary>
		/// Plain Room, Lodge and any non-room kind fall through to the neutral 1.
		/// </summary>
		public static float BaseRateMultiplier(BuildingKind kind)
		{
			switch (kind)
			{
				case BuildingKind.Suite: return 1.250f;
				case BuildingKind.DetachedRoom: return 1.350f;
				case BuildingKind.DetachedBathRoom: return 1.750f;
				case BuildingKind.FamilyRoom: return 0.850f;
				case BuildingKind.SingleRoom: return 0.900f;
				case BuildingKind.JapaneseWesternRoom: return 1.150f;
				case BuildingKind.OpenAirBathRoom: return 1.600f;
				default: return 1.000f;
			}
		}
		/// <summary>
		/// Relative cleaning workload per room kind; unlisted kinds weigh 1.
		/// </summary>
		public static float CleaningWeight(BuildingKind kind)
		{
			switch (kind)
			{
				case BuildingKind.DetachedRoom: return 1.400f;
				case BuildingKind.DetachedBathRoom: return 1.900f;
				case BuildingKind.FamilyRoom: return 1.150f;
				case BuildingKind.SingleRoom: return 0.850f;
				case BuildingKind.JapaneseWesternRoom: return 1.200f;
				case BuildingKind.OpenAirBathRoom: return 1.650f;
				default: return 1.000f;
			}
		}
		/// <summary>
		/// Yields 1 for the two kinds with their own bath and 0 for every other kind.
		/// </summary>
		public static float PrivateBathShare(BuildingKind kind)
		{
			return kind == BuildingKind.DetachedBathRoom || kind == BuildingKind.OpenAirBathRoom ? 1 : 0;
		}
		/// <summary>
		/// Centre of a footprint in cell coordinates. A building at x 2 with width 3 covers cells
		/// 2..4, so its centre x is 3.
		/// </summary>
		static Vector2 Center(Building b) { return new Vector2(b.x + (b.W - 1) * 0.5f, b.z + (b.H - 1) * 0.5f); }
		/// <summary>
		/// Sums garden weight and loudness from surrounding buildings, each scaled by a linear
		/// distance falloff, then caps and scales both totals.
		/// </summary>
		static (float garden, float noise) Environment(StudySave save, Building room, IReadOnlyCollection<Building> connected)
		{
			if (!IsDetached(room.kind)) return (0, 0);
			// Callers scoring many rooms can pass the connected set once; otherwise it is
			// recomputed from the save on every call.
			connected ??= StudyRules.Connected(save);
			var c = Center(room); float esteem = 0, noise = 0;
			foreach (var other in connected)
			{
				// Only buildings on the room's floor that are not fire damaged contribute.
				if (other.floor != room.floor || other.fireDamaged) continue;
				var garden = TownAmenities.GardenWeight(other.kind);
				var loudness = GuestSegments.Noise(other.kind);
				if (garden <= 0 && loudness <= 0) continue;
				var d = Vector2.Distance(c, Center(other));
				// Example: a garden of weight 1 at distance 2 adds 1 × (1 − 2/4) = 0.5 to esteem.
				// At distance 4 or more it adds nothing.
				if (garden > 0) esteem += garden * Mathf.Clamp01(1 - d / GardenRadius);
				if (loudness > 0) noise += loudness * Mathf.Clamp01(1 - d / NoiseRadius);
			}
			// Esteem is halved before clamping, so a total of 2 already reaches the full 0.15
			// bonus. With esteem 0.5 the bonus is 0.25 × 0.15 = 0.0375. A racecourse (1.25) at
			// distance 3 gives noise 0.625 and a penalty of 0.125.
			return (Mathf.Clamp01(esteem / 2) * MaximumGardenBonus, Mathf.Clamp01(noise) * MaximumNoisePenalty);
		}
		public static float GardenBonus(StudySave save, Building room, IReadOnlyCollection<Building> connected = null) { return Environment(save, room, connected).garden; }
		public static float NoisePenalty(StudySave save, Building room, IReadOnlyCollection<Building> connected = null) { return Environment(save, room, connected).noise; }
		/// <summary>
		/// Non-detached kinds return their table value unchanged. Continuing the example, a
		/// DetachedRoom gets 1.35 + 0.0375 − 0.125 = 1.2625.
		/// </summary>
		public static float RateMultiplier(StudySave save, Building room, IReadOnlyCollection<Building> connected = null)
		{
			var basic = BaseRateMultiplier(room.kind);
			if (!IsDetached(room.kind)) return basic;
			var env = Environment(save, room, connected);
			return basic + env.garden - env.noise;
		}
		public static float QualityPoints(StudySave save, Building room, IReadOnlyCollection<Building> connected = null)
		{
			// Non-detached rooms use a fixed table that ignores surroundings; unlisted kinds score
			// 0.
			if (!IsDetached(room.kind)) return room.kind switch { BuildingKind.Suite => 15, BuildingKind.SingleRoom => 2, BuildingKind.JapaneseWesternRoom => 10, BuildingKind.OpenAirBathRoom => 18, _ => 0 };
			var env = Environment(save, room, connected);
			// Detached rooms start from 20 (bath) or 15 points. The example environment gives 15 +
			// 0.75 − 2.5 = 13.25.
			return (room.kind == BuildingKind.DetachedBathRoom ? 20 : 15) + env.garden * 20 - env.noise * 20;
		}
	}
	[Serializable] public sealed class GuestProfile
	{
		public GuestGender gender; public GuestAge age; public GuestPurpose purpose; public int variation; public int walkLimit; public float priceSensitivity, walkPace, quietPreference;
		public bool raceVisitor, horseGameFan;
		public int preferenceVersion, travelGroupId, travelGroupSize, memberIndex; public TravelPartyKind partyKind; public TravelInterest groupInterest, personalInterest;
		/// <summary>
		/// Segment packs age and gender into 0..5, in the same order EmptyCohorts builds its array,
		/// so it can index that array directly.
		/// </summary>
		public bool childrenInParty, petInParty; public int Segment => (int)age * 2 + (int)gender;
		public string Label => GuestSegments.AgeNames[(int)age] + "・" + (gender == GuestGender.Female ? "女性" : "男性");
	}
	[Serializable] public sealed class GuestCohort
	{
		/// <summary>
		/// Monthly tally for one age and gender. The lost counters record visitors who gave up a
		/// facility for each reason, and Feedback picks its message from them.
		/// </summary>
		public GuestAge age; public GuestGender gender; public int visitors, overnight, day, visits, buyers, restVisits, satisfaction, lostBudget, lostTime, lostWalk, lostCapacity, lostBath, lostNoise, lostUnavailable; public long spent; public string feedback;
		public string Label => GuestSegments.AgeNames[(int)age] + "・" + (gender == GuestGender.Female ? "女性" : "男性");
	}
	[Serializable] public sealed class GuestRestUse { public int buildingId, visits; }
	public static class GuestSegments
	{
		public static readonly string[] AgeNames = { "若年", "就労世代", "高齢" };
		public static readonly string[] PurposeNames = { "遊びと食べ歩き", "食事とくつろぎ", "温泉と静かな散策" };
		public static readonly string[] TargetNames = { "幅広い世代", "若年客へ", "就労世代へ", "高齢客へ" };
		/// <summary>
		/// All weight sits on the middle share, and Create's age draw stays below 1, so race
		/// visitors always come out Adult.
		/// </summary>
		static readonly float[] RaceAgeMix = { 0.0f, 1.0f, 0 };
		/// <summary>
		/// Horse-game fans are 60% young, 34% working-age and 6% elderly.
		/// </summary>
		static readonly float[] HorseFanAgeMix = { 0.6f, 0.34f, 0.06f };
		// Stable noise derived from visitor, month and salt only.
		public static int Draw(int visitor, int month, int salt, int count)
		{ unchecked { int h = visitor * 73856093 ^ (month + 1) * 19349663 ^ salt * 83492791; h = (int)(((uint)h ^ ((uint)h >> 13)) * 1274126177U); return (int)(((uint)h ^ ((uint)h >> 16)) % (uint)count); } }
		/// <summary>
		/// Rest kinds restore a guest's walking effort fully; see EffortAfterFacility.
		/// </summary>
		public static bool IsRest(BuildingKind k) { return k == BuildingKind.ArrivalSquare || k == BuildingKind.RiverTerrace || k == BuildingKind.AfterBathLounge || k == BuildingKind.GardenBench || k == BuildingKind.Footbath || k == BuildingKind.RestPavilion || k == BuildingKind.BusShelter; }
		/// <summary>
		/// Rest spots reset effort to 0. Visits of 40 or more minutes recover the full walk limit
		/// and visits of 20 to 39 minutes recover half. Example: walkLimit 34, a 25-minute visit
		/// and effort 30 give 30 − 17 = 13. The result never drops below 0.
		/// </summary>
		public static int EffortAfterFacility(GuestProfile guest, BuildingKind kind, int effort) { if (IsRest(kind)) return 0; var minutes = FacilityCatalogue.Offer(kind)?.minutes ?? 0; var recovery = minutes >= 40 ? guest.walkLimit : minutes >= 20 ? guest.walkLimit / 2 : 0; return Math.Max(0, effort - recovery); }
		public static bool GenderBath(BuildingKind k) { return k == BuildingKind.PublicBath || k == BuildingKind.StoneBathhouse || k == BuildingKind.SaunaHouse || k == BuildingKind.SteamBathhouse; }
		/// <summary>
		/// Saves with guestSystemVersion 0 ignore the stored value and split baths evenly; Target
		/// likewise falls back to Everyone.
		/// </summary>
		public static int WomenShare(StudySave s) { return s.guestSystemVersion == 0 ? 50 : s.bathWomenShare; }
		public static GuestTarget Target(StudySave s) { return s.guestSystemVersion == 0 ? GuestTarget.Everyone : s.guestTarget; }
		/// <summary>
		/// Loudness per kind, read by GuestRoomRules.Environment. Kinds not matched by any branch
		/// are silent.
		/// </summary>
		public static float Noise(BuildingKind kind) { return kind == BuildingKind.FestivalSquare ? 0.9f : GuestFacilities.IsNew(kind) ? GuestFacilities.Noise(kind) : kind == BuildingKind.AirshipPort ? 0.65f : kind == BuildingKind.Racecourse ? 1.25f : kind == BuildingKind.ShootingGallery || kind == BuildingKind.SmartballHall ? 1 : kind == BuildingKind.Izakaya ? 0.55f : 0; }
		/// <summary>
		/// The order of checks matters. Kinds without an offer score 1.3 if restful, else 1. Kinds
		/// handled by GuestFacilities and OddFacilities delegate before the age tables are
		/// consulted. Any age other than Young or Adult uses the final line.
		/// </summary>
		public static float Affinity(BuildingKind kind,GuestAge age)
		{
			var offer=FacilityCatalogue.Offer(kind); if(offer==null)return IsRest(kind)?1.3f:1; if(GuestFacilities.IsNew(kind))return GuestFacilities.Affinity(kind,age); if(kind==BuildingKind.WatermillSoba)return age!=GuestAge.Young?1.6f:1.05f; if(OddFacilities.IsNew(kind))return OddFacilities.Affinity(kind,age);
			// Young guests favour anything priced at 1600 or less and drop to 0.62 above that.
			if(age==GuestAge.Young){if(kind==BuildingKind.ShootingGallery||kind==BuildingKind.SmartballHall)return 1.85f;if(kind==BuildingKind.ManjuShop||kind==BuildingKind.ConvenienceStore||kind==BuildingKind.MangaLibrary)return 1.65f;if(kind==BuildingKind.YukataRental)return 1.25f;return offer.price<=1600?(offer.group==BuildingKind.TeaHouse?1.3f:1f):.62f;}
			if(age==GuestAge.Adult){if(kind==BuildingKind.PrivateBathhouse||kind==BuildingKind.SteamRestaurant||kind==BuildingKind.SobaShop)return 1.7f;if(kind==BuildingKind.CraftShop||kind==BuildingKind.Izakaya||kind==BuildingKind.CoffeeShop)return 1.45f;return offer.group==BuildingKind.PublicBath?1.25f:1f;}
			return offer.group==BuildingKind.PublicBath?1.7f:offer.group==BuildingKind.ViewDeck||IsRest(kind)?1.5f:kind==BuildingKind.ShootingGallery||kind==BuildingKind.SmartballHall?.4f:kind==BuildingKind.TeaHouse||kind==BuildingKind.ProduceShop||kind==BuildingKind.SobaShop?1.35f:1f;
		}
		/// <summary>
		/// Starts from fixed shares of 29%, 43% and 28% for the three ages, boosts each share by
		/// how well open facilities suit that age, applies advertising, then normalises the three
		/// shares to sum to 1.
		/// </summary>
		public static float[] Mix(StudySave s, IEnumerable<(Building b, int lvl)> connected)
		{
			var opened = connected.ToArray();
			float[] mix = { .29f, .43f, .28f };
			for (int i = 0; i < 3; i++)
			{
				// Per facility group, only the best-matching building counts: (affinity − 0.75) ×
				// appeal × (1 − lvl/65), so lvl 65 or more contributes nothing. Example: young
				// affinity 1.65, appeal 20, lvl 0 gives 18.
				float sameGroup = opened.Where(v => FacilityCatalogue.Offer(v.b.kind) != null).GroupBy(v => FacilityCatalogue.Offer(v.b.kind).group).Sum(g => g.Max(v => Mathf.Max(0, Affinity(v.b.kind, (GuestAge)i) - .75f) * FacilityCatalogue.Offer(v.b.kind).appeal * Mathf.Clamp01(1 - v.lvl / 65f)));
				// The boost is capped at +90%. With 18, the young share becomes 0.29 × (1 + 18/70)
				// ≈ 0.365 before normalising.
				mix[i] *= 1 + Mathf.Min(.9f, sameGroup / 70);
				// Campaign weights take precedence. Otherwise a single targeted age gains 1 +
				// advertising × 0.52; GuestTarget index i + 1 matches age i because index 0 means
				// everyone.
				if (CampaignRules.HasAdvertising(s)) mix[i] *= CampaignRules.AudienceWeight(s, (GuestAge)i);
				else if (Target(s) != GuestTarget.Everyone && s.advertising > 0) mix[i] *= Target(s) == (GuestTarget)(i + 1) ? 1 + s.advertising * .52f : 1;
			}
			float sum = mix.Sum(); for (int i = 0; i < 3; i++) mix[i] /= sum; return mix;
		}
		public static GuestProfile Create(int visitor, int month, float[] mix)
		{
			// The age draw has 0.0001 steps and is compared with the cumulative shares. With mix
			// 0.3/0.45/0.25, a draw of 0.5 falls below 0.75 and picks age 1.
			float age = Draw(visitor, month, 31, 10000) / 10000f; int a = age < mix[0] ? 0 : age < mix[0] + mix[1] ? 1 : 2; int draw = Draw(visitor, month, 32, 100);
			// Purpose splits as Play/Food/Quiet percentages: 55/27/18 for young guests, 18/55/27
			// for working-age guests and 8/24/68 for elderly guests.
			GuestPurpose p = a == 0 ? (draw < 55 ? GuestPurpose.Play : draw < 82 ? GuestPurpose.Food : GuestPurpose.Quiet) : a == 1 ? (draw < 18 ? GuestPurpose.Play : draw < 73 ? GuestPurpose.Food : GuestPurpose.Quiet) : (draw < 8 ? GuestPurpose.Play : draw < 32 ? GuestPurpose.Food : GuestPurpose.Quiet);
			// walkLimit is the age base ±3 (Draw gives 0..6). Price sensitivity is scaled by
			// 0.85..1.15. Quiet preference checks Play before the elderly age.
			return new GuestProfile { gender = (GuestGender)Draw(visitor, month, 33, 2), age = (GuestAge)a, purpose = p, variation = Draw(visitor, month, 34, 1000), walkLimit = new[] { 42, 34, 18 }[a] + Draw(visitor, month, 35, 7) - 3, walkPace = new[] { .9f, 1, 1.35f }[a], priceSensitivity = new[] { 1.4f, .75f, 1.05f }[a] * (.85f + Draw(visitor, month, 36, 31) / 100f), quietPreference = p == GuestPurpose.Play ? .25f : a == 2 ? 1.4f : p == GuestPurpose.Quiet ? 1.1f : .35f };
		}
		public static GuestProfile CreateRaceVisitor(int visitor,int month)
		{
			// Keeps Create's walk limit, pace and price values but forces male, Play and low quiet
			// preference.
			var p=Create(visitor,month,RaceAgeMix);p.gender=GuestGender.Male;p.purpose=GuestPurpose.Play;p.quietPreference=.25f;p.raceVisitor=true;return p;
		}
		public static GuestProfile CreateHorseGameFan(int visitor,int month)
		{
			var p=Create(visitor,month,HorseFanAgeMix);
			// A separate salt gives a 55% chance of female, overriding Create's gender draw.
			p.gender=Draw(visitor,month,107,100)<55?GuestGender.Female:GuestGender.Male;
			p.purpose=GuestPurpose.Play;p.quietPreference=.3f;p.horseGameFan=true;return p;
		}
		/// <summary>
		/// Adds an age base, a spread of up to 1700, 2400 or 2000, +400 overnight and +1200 for
		/// horse fans, then scales by market. Example: adult draw 1000 overnight at market 1.1
		/// gives 4400 × 1.1 = 4840.
		/// </summary>
		public static int Budget(GuestProfile p, int visitor, int month, bool overnight, float market) { return Mathf.RoundToInt((new[] { 1500, 3000, 2200 }[(int)p.age] + Draw(visitor, month, 2, new[] { 1701, 2401, 2001 }[(int)p.age]) + (overnight ? 400 : 0) + (p.horseGameFan ? 1200 : 0)) * market); }
		/// <summary>
		/// Work trips get 150..190 minutes and race or horse-game guests 160..200. Otherwise the
		/// age base is 110, 86 or 135 plus up to 44, 39 or 44.
		/// </summary>
		public static int TimeBudget(GuestProfile p, int visitor, int month) { return p.groupInterest == TravelInterest.Work ? 150 + Draw(visitor, month, 719, 41) : p.raceVisitor || p.horseGameFan ? 160 + Draw(visitor, month, 3, 41) : new[] { 110, 86, 135 }[(int)p.age] + Draw(visitor, month, 3, new[] { 45, 40, 45 }[(int)p.age]); }
		/// <summary>
		/// Returns three wanted kinds in order. Special visitors come first, then the version 1
		/// rules, then the purpose tables. Play and Quiet reuse salt 37, so the same guest makes
		/// the same coin flip in either branch.
		/// </summary>
		public static BuildingKind[] Wants(GuestProfile p, int visitor, int month)
		{
			if(p.horseGameFan)return new[]{BuildingKind.Racecourse,BuildingKind.TeaHouse,Draw(visitor,month,108,4)==0?BuildingKind.PublicBath:BuildingKind.SaunaHouse};
			if(p.raceVisitor)return new[]{BuildingKind.Racecourse,BuildingKind.TeaHouse,BuildingKind.Souvenir};
			if(p.preferenceVersion==1)return GuestPreferenceRules.Wants(p,month);
			if(p.purpose==GuestPurpose.Play)return new[] { BuildingKind.ShootingGallery, BuildingKind.TeaHouse, Draw(visitor, month, 37, 2) == 0 ? BuildingKind.SaunaHouse : BuildingKind.PublicBath };
			if(p.purpose==GuestPurpose.Food)return new[]{BuildingKind.TeaHouse,BuildingKind.PublicBath,BuildingKind.Souvenir}; return new[] { BuildingKind.PublicBath, Draw(visitor, month, 37, 2) == 0 ? BuildingKind.StoneBathhouse : BuildingKind.Footbath, BuildingKind.TeaHouse };
		}
		/// <summary>
		/// Affinity is boosted by 20–25% for the purpose's favourite group and multiplied by a
		/// stable 0.92..1.08 jitter. The jitter is keyed on variation and kind, so a guest ranks
		/// each kind the same way every time.
		/// </summary>
		public static float Preference(GuestProfile p, BuildingKind kind) { if(p.preferenceVersion==1)return GuestPreferenceRules.Preference(p,kind);float w = Affinity(kind, p.age); var group = FacilityCatalogue.Offer(kind)?.group; if (p.purpose == GuestPurpose.Play && group == BuildingKind.ShootingGallery) w *= 1.25f; if (p.purpose == GuestPurpose.Food && group == BuildingKind.TeaHouse) w *= 1.25f; if (p.purpose == GuestPurpose.Quiet && (group == BuildingKind.PublicBath || group == BuildingKind.ViewDeck)) w *= 1.2f; return w * (.92f + Draw(p.variation, 0, (int)kind + 91, 17) / 100f); }
		public static GuestCohort[] EmptyCohorts() { return Enumerable.Range(0, 6).Select(i => new GuestCohort { age = (GuestAge)(i / 2), gender = (GuestGender)(i % 2) }).ToArray(); }
		/// <summary>
		/// Checks causes in priority order and returns the first that exceeds its threshold. Walk
		/// and bath losses need more than max(2, visitors/8) and the other losses more than max(2,
		/// visitors/5). With 40 visitors, 6 walk losses beat 9 budget losses.
		/// </summary>
		public static string Feedback(GuestCohort g)
		{
			if (g.visitors == 0) return "今月はこの客層の来訪がありません。";
			if (g.lostWalk > Mathf.Max(2, g.visitors / 8)) return "休める場所がなく、遠くのお店はあきらめました。道沿いにベンチや足湯があるとうれしいです。";
			if (g.lostBath > Mathf.Max(2, g.visitors / 8)) return "入れる側の外湯が満員でした。男女の受付枠か貸切風呂を増やしてほしいです。";
			if (g.lostBudget > Mathf.Max(2, g.visitors / 5)) return "気になる店はありましたが、予算が足りませんでした。手頃な食べ歩きも楽しみたいです。";
			if (g.lostNoise > Mathf.Max(2, g.visitors / 5)) return "静かに過ごしたかったので、遊技場の近くの施設は見送りました。";
			if (g.lostTime > Mathf.Max(2, g.visitors / 5)) return "時間が足りず寄れない店がありました。短時間で使える店が近くにあると助かります。";
			if (g.lostCapacity > Mathf.Max(2, g.visitors / 5)) return "行きたい店が混んでいました。別の店にも寄りたかったです。";
			if (g.lostUnavailable > g.visitors / 2) return g.age != GuestAge.Young ? "旅の目的に合う、温泉や散策の行き先がもう少しほしいです。" : "食べ歩きのほかに、遊べる場所もあるとまた来たくなります。";
			if (g.restVisits > 0) return "途中で腰を下ろせたので、少し先のお店まで歩けました。";
			return g.age == GuestAge.Young ? "手頃な店を回って、温泉街を楽しめました。" : g.age == GuestAge.Adult ? "食事とお風呂を、自分の時間で楽しめました。" : "温泉と散歩を、無理のない距離で楽しめました。";
		}
	}
	// Pure routing helpers.
	public sealed class GuestRestStop{public int buildingId;public Vector3Int door;}
	/// <summary>
	/// minutes includes walking, rest breaks and ropeway rides. walkingMinutes covers walking only.
	/// finalEffort is the cells walked since the last rest, and rests holds building ids in
	/// visiting order.
	/// </summary>
	public sealed class GuestJourney
	{
		public int cells,minutes,walkingMinutes,finalEffort;
		public readonly List<int> rests=new List<int>();
		public int ropewayRides;
	}
	public sealed class GuestWalkPlanner
	{
		public const int RestMinutes=6;
		/// <summary>
		/// hasCable is computed once from every edge, so WithRides can skip route rebuilding on
		/// maps without ropeways.
		/// </summary>
		readonly Dictionary<Vector3Int,List<Vector3Int>> graph;readonly List<GuestRestStop> restSites;readonly bool hasCable;
		/// <summary>
		/// Distance maps are cached per start cell for the planner's lifetime, and Map returns the
		/// cached dictionary itself.
		/// </summary>
		readonly Dictionary<Vector3Int,Dictionary<Vector3Int,int>> maps=new Dictionary<Vector3Int,Dictionary<Vector3Int,int>>();
		public GuestWalkPlanner(Dictionary<Vector3Int,List<Vector3Int>> graph,List<GuestRestStop>rests){this.graph=graph;restSites=rests;hasCable=graph.Any(p=>p.Value.Any(n=>RopewayRules.CableHop(p.Key,n)));}
		/// <summary>
		/// Breadth-first hop counts from one cell to every reachable cell. An empty map is cached
		/// for starts outside the graph, so every goal from them is unreachable.
		/// </summary>
		public Dictionary<Vector3Int,int> Map(Vector3Int from)
		{
			Dictionary<Vector3Int,int>map;if(maps.TryGetValue(from,out map))return map;map=new Dictionary<Vector3Int,int>();maps[from]=map;
			if(!graph.ContainsKey(from))return map;
			var queue=new Queue<Vector3Int>();queue.Enqueue(from);map[from]=0;
			while(queue.Count>0){var c=queue.Dequeue();foreach(var n in graph[c])if(!map.ContainsKey(n)){map[n]=map[c]+1;queue.Enqueue(n);}}
			return map;
		}
		/// <summary>
		/// Example: 10 cells at walkPace 1.35 gives ceil(8.775) = 9 minutes.
		/// </summary>
		public static int Minutes(int cells,GuestProfile guest){return Mathf.CeilToInt(cells*0.65f*guest.walkPace);}
		/// <summary>
		/// Rest choice uses walking minutes only. Afterwards, this rebuilds each leg (start, rest
		/// doors, goal) with FloorRules.Route and adds ride counts and ride minutes to minutes, not
		/// to walkingMinutes.
		/// </summary>
		GuestJourney WithRides(GuestJourney journey,Vector3Int from,Vector3Int goal)
		{
			if(!hasCable)return journey;
			var goals=new List<Vector3Int>();
			foreach(var id in journey.rests)goals.Add(restSites.Find(v=>v.buildingId==id).door);
			goals.Add(goal);
			foreach(var target in goals)
			{
				var path=FloorRules.Route(graph,from,target);var previous=from;
				foreach(var node in path)
				{
					if(RopewayRules.CableHop(previous,node)){journey.ropewayRides++;journey.minutes+=RopewayRules.RideMinutes(previous,node);}
					previous=node;
				}
				from=target;
			}
			return journey;
		}
		/// <summary>
		/// Returns null when the goal is unreachable. It walks straight when the remaining effort
		/// allows. Otherwise it runs Dijkstra over rest sites, where each rest costs its walking
		/// minutes plus RestMinutes and resets effort to zero. finalAllowance limits only the last
		/// leg.
		/// </summary>
		public GuestJourney Find(Vector3Int from,Vector3Int goal,GuestProfile guest,int effort,System.Func<int,bool> available,int finalAllowance=int.MaxValue)
		{
			int finalCells;if(!Map(from).TryGetValue(goal,out finalCells))return null;
			if(effort+finalCells<=Mathf.Min(guest.walkLimit,finalAllowance))
				return WithRides(new GuestJourney{cells=finalCells,minutes=Minutes(finalCells,guest),walkingMinutes=Minutes(finalCells,guest),finalEffort=effort+finalCells},from,goal);
			int count=restSites.Count;
			var dist=new int[count];var previous=new int[count];var done=new bool[count];
			// previous −1 marks a rest reached straight from the start, and −2 marks one not yet
			// reached.
			Array.Fill(dist,int.MaxValue);Array.Fill(previous,-2);
			for(int i=0;i<count;i++)
			{
				int d;
				// The first leg must fit the guest's current effort. Rests at the goal door or not
				// available are skipped.
				if(restSites[i].door!=goal&&available(restSites[i].buildingId)&&Map(from).TryGetValue(restSites[i].door,out d)&&effort+d<=guest.walkLimit){dist[i]=Minutes(d,guest)+RestMinutes;previous[i]=-1;}
			}
			int best=-1,finish=int.MaxValue;
			for(int use=0;use<count;use++)
			{
				int node=-1;
				// Picks the cheapest unsettled rest and stops once none is cheaper than the best
				// finish found so far.
				for(int i=0;i<count;i++) if(!done[i] && dist[i]<finish && (node<0||dist[i]<dist[node])) node=i;
				if(node<0)break;
				done[node]=true;
				var map=Map(restSites[node].door);int fromCell;
				// After a rest, the last leg only has to fit within the fresh walk limit and
				// finalAllowance.
				if(map.TryGetValue(goal,out fromCell)&&fromCell<=Mathf.Min(guest.walkLimit,finalAllowance))
				{
					int value=dist[node]+Minutes(fromCell,guest);
					// Ties in total minutes go to the candidate with the shorter final leg.
					if(value<finish||(value==finish&&(best<0||fromCell<Map(restSites[best].door)[goal]))){best=node;finish=value;}
				}
				for(int i=0;i<count;i++)
				{
					int d;
					// Legs between rests start from zero effort, so each one only has to fit
					// within walkLimit.
					if(!done[i]&&restSites[i].door!=goal&&available(restSites[i].buildingId)&&map.TryGetValue(restSites[i].door,out d)&&d<=guest.walkLimit)
					{
						int value=dist[node]+Minutes(d,guest)+RestMinutes;
						if(value<dist[i]){dist[i]=value;previous[i]=node;}
					}
				}
			}
			if(best<0)return null;
			var chain=new List<int>();
			// Follows previous links back to −1, then reverses them to get the rests in walking
			// order.
			for(int n=best;n>=0;n=previous[n])chain.Add(n);
			chain.Reverse();
			// Example: effort 10, walkLimit 34, pace 1, goal 38 cells away. A rest 10 cells out
			// costs 7 + 6 = 13 minutes. The goal 30 cells beyond it adds 20, giving minutes 33,
			// cells 40, walkingMinutes 27 and finalEffort 30.
			var result=new GuestJourney{minutes=finish};
			var at=from;
			foreach(var index in chain)
			{
				var map=Map(at);int d=map[restSites[index].door];result.cells+=d;result.walkingMinutes+=Minutes(d,guest);
				result.rests.Add(restSites[index].buildingId);at=restSites[index].door;
			}
			{
				int final=Map(at)[goal];result.cells+=final;result.walkingMinutes+=Minutes(final,guest);result.finalEffort=final;
			}
			return WithRides(result,from,goal);
		}
	}
}
