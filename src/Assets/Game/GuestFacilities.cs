/*
 * Supplies per-kind rules and figures for seven guest facilities: eligibility, noise, staffing,
 * age affinity, party preference, search text and player-facing descriptions. Most lookups first
 * ask MoreGuestFacilities whether it claims the kind and hand the call to it if so. The seven
 * kinds' static data lives in specs, and Definitions and Offers join it with MoreGuestFacilities'
 * own lists. BookingWeights turns the set of connected, undamaged buildings into per-party-kind
 * reservation multipliers.
 */
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    public static class GuestFacilities
    {
        /// <summary>
        /// Spans TableTennis up to TableTennis+20, a wider range than the seven kinds held in
        /// specs.
        /// </summary>
        public static bool IsNew(BuildingKind kind) =>
            (int)kind >= (int)BuildingKind.TableTennis && (int)kind <= (int)BuildingKind.TableTennis + 20;
        /// <summary>
        /// For kinds MoreGuestFacilities does not claim, specs is indexed by enum offset from
        /// TableTennis. This assumes the seven kinds follow TableTennis in the same order as specs;
        /// any other kind would index outside the array.
        /// </summary>
        public static int Category(BuildingKind kind) =>
            MoreGuestFacilities.IsNew(kind)
                ? MoreGuestFacilities.Category(kind)
                : specs[(int)kind - (int)BuildingKind.TableTennis].category;
        /// <summary>
        /// The KidsRoom and BanquetHall checks run first and can only refuse. Every call still ends
        /// at MoreGuestFacilities.Eligible, so that class has the last word even for these seven
        /// kinds.
        /// </summary>
        public static bool Eligible(GuestProfile p, BuildingKind kind, bool hasInnMeals = false)
        {
            if (kind == BuildingKind.KidsRoom && !p.childrenInParty) return false;
            if (kind == BuildingKind.BanquetHall && hasInnMeals) return false;
            return MoreGuestFacilities.Eligible(p, kind, hasInnMeals);
        }
        public static float Noise(BuildingKind k)
        {
            // Unlisted kinds are silent (0), which keeps Description off its noisy-placement
            // sentence for them.
            if (MoreGuestFacilities.IsNew(k)) return MoreGuestFacilities.Noise(k);
            return k switch { BuildingKind.BanquetHall => 0.75f, BuildingKind.Karaoke => 1.05f, BuildingKind.KidsRoom => 0.55f, BuildingKind.TableTennis => 0.35f, _ => 0f };
        }
        public static decimal StaffFactor(BuildingKind k)
        {
            if (MoreGuestFacilities.IsNew(k)) return MoreGuestFacilities.StaffFactor(k);
            // BanquetHall has no case of its own, so it takes the 1.65 default.
            return k switch { BuildingKind.TableTennis => 0.30m, BuildingKind.Karaoke => 0.45m, BuildingKind.KidsRoom => 0.35m, BuildingKind.WagashiWorkshop => 0.80m, BuildingKind.StoneSpa => 0.80m, BuildingKind.RelaxSalon => 1.10m, _ => 1.65m };
        }
        public static float Affinity(BuildingKind k, GuestAge age)
        {
            if (MoreGuestFacilities.IsNew(k)) return MoreGuestFacilities.Affinity(k, age);
            // BanquetHall falls to the flat 1.1 default. Only Karaoke distinguishes all three
            // ages; for example, a non-Young, non-Adult guest gets 0.8.
            return k switch { BuildingKind.TableTennis => age == GuestAge.Young ? 1.4f : 1.1f, BuildingKind.Karaoke => age switch { GuestAge.Young => 1.5f, GuestAge.Adult => 1.25f, _ => 0.8f }, BuildingKind.KidsRoom => age == GuestAge.Young ? 1.7f : 1.0f, BuildingKind.WagashiWorkshop => 1.25f, BuildingKind.StoneSpa => age == GuestAge.Young ? 0.9f : 1.35f, BuildingKind.RelaxSalon => age == GuestAge.Young ? 0.8f : 1.35f, _ => 1.1f };
        }
        public static float Preference(GuestProfile p, BuildingKind k)
        {
            if (MoreGuestFacilities.IsNew(k)) return MoreGuestFacilities.Preference(p, k);
            // Chained ternaries pick the first match. For Karaoke, a Friends party scores 2.6 even
            // if its interest is Quiet; the 0.3 applies only to non-Friends, non-Group parties
            // with a Quiet interest.
            return k switch { BuildingKind.TableTennis => p.partyKind == TravelPartyKind.Friends ? 2.5f : p.partyKind == TravelPartyKind.Pair ? 2.0f : p.partyKind == TravelPartyKind.Family ? 1.7f : 0.65f, BuildingKind.Karaoke => p.partyKind == TravelPartyKind.Friends ? 2.6f : p.partyKind == TravelPartyKind.Group ? 2.1f : p.groupInterest == TravelInterest.Quiet ? 0.3f : 1.0f, BuildingKind.KidsRoom => p.childrenInParty ? 4.0f : 0.1f, BuildingKind.WagashiWorkshop => p.partyKind == TravelPartyKind.Family ? 2.1f : p.partyKind == TravelPartyKind.Friends ? 1.8f : p.groupInterest == TravelInterest.Food ? 1.6f : 1.0f, BuildingKind.StoneSpa => p.groupInterest == TravelInterest.Quiet ? 2.1f : p.groupInterest == TravelInterest.Bath ? 1.8f : 1.0f, BuildingKind.RelaxSalon => p.groupInterest == TravelInterest.Quiet ? 2.5f : p.partyKind == TravelPartyKind.Solo || p.partyKind == TravelPartyKind.Pair ? 1.6f : 0.7f, BuildingKind.BanquetHall => p.partyKind == TravelPartyKind.Group ? 3.0f : p.partyKind == TravelPartyKind.Friends ? 1.9f : p.partyKind == TravelPartyKind.Solo ? 0.4f : 1.0f, _ => 1.0f };
        }
        public static float[] BookingWeights(IReadOnlyCollection<Building> connected)
        {
            // Fire-damaged buildings are ignored. Kinds go into a set, so duplicates never stack.
            // The six-slot array is indexed by TravelPartyKind values, and each party kind starts
            // at 1.
            var kinds = connected.Where(b => !b.fireDamaged).Select(b => b.kind).ToHashSet(); var f = Enumerable.Repeat(1f, 6).ToArray();
            // Example: a connected, undamaged KidsRoom and Karaoke give Family 1.4 and Friends
            // 1.2. A damaged KidsRoom leaves Family at 1.
            f[(int)TravelPartyKind.Family] = kinds.Contains(BuildingKind.KidsRoom) ? 1.4f : 1; f[(int)TravelPartyKind.Group] = kinds.Contains(BuildingKind.BanquetHall) ? 1.25f : 1;
            f[(int)TravelPartyKind.Friends] = kinds.Contains(BuildingKind.TableTennis) || kinds.Contains(BuildingKind.Karaoke) ? 1.2f : 1; return f;
        }
        /// <summary>
        /// The default branch serves BanquetHall.
        /// </summary>
        public static string SearchTerms(BuildingKind k) => MoreGuestFacilities.IsNew(k) ? MoreGuestFacilities.SearchTerms(k) : k switch { BuildingKind.TableTennis => "卓球 ラケット ピンポン 遊び 友人 家族", BuildingKind.Karaoke => "歌 マイク カラオケ 友人 団体 騒音", BuildingKind.KidsRoom => "子供 子ども キッズ 家族 無料 遊び 見守り", BuildingKind.WagashiWorkshop => "和菓子 お菓子 体験 工房 料理 家族", BuildingKind.StoneSpa => "岩盤 温石 岩盤浴 静養 温浴", BuildingKind.RelaxSalon => "サロン リラクゼーション 施術 静養 ご褒美", _ => "宴会 団体 食事 料理 集まり" };
        public static FacilityDescription Description(BuildingKind k)
        {
            if (MoreGuestFacilities.IsNew(k)) return MoreGuestFacilities.Description(k);
            // Same enum-offset indexing into specs as Category, so it carries the same ordering
            // precondition.
            var s = specs[(int)k - (int)BuildingKind.TableTennis]; var o = s.offer;
            // KidsRoom and BanquetHall replace the spec's detail text; every other kind uses its
            // definition's detail.
            string detail = k == BuildingKind.KidsRoom ? "子連れ家族だけが利用。接続して営業可能な施設があれば、家族の予約抽選の重みを約1.4倍にします。同種を増やしても倍率は加算しません。" : k == BuildingKind.BanquetHall ? "団体の予約抽選を1.25倍。料理の行き先として利用されます。既に旅館の食事を利用する客には追加の食事代を作りません。" : s.definition.detail;
            string role = k == BuildingKind.KidsRoom ? "無料の遊びで子連れ家族を迎える" : k == BuildingKind.RelaxSalon ? "静養客向けの少人数・高単価サービス" : $"{s.definition.name}の利用と売上を追加";
            return new FacilityDescription(role, detail, $"1階の陸地{s.definition.w}×{s.definition.h}区画へ建設。入口を玄関につながる通路・街路へ接続。独立した平屋施設で、屋内表示で設備と客の利用を見ることができます。",
                $"基準利用料は1人{o.price:#,0}円、滞在{o.minutes}分、月の基準受入{o.capacity}人。価格・予算・移動時間・混雑・好みで利用が変わります。売上のほか、利用原価、維持費、営業スタッフ補填を計上。" + (Noise(k) > 0.5f ? "近隣の静かな施設から離す配置が向きます。" : "同じ目的の施設と需要を分け合います。"));
        }
        public static readonly BuildingKind[] Kinds = { BuildingKind.TableTennis, BuildingKind.Karaoke, BuildingKind.KidsRoom, BuildingKind.WagashiWorkshop, BuildingKind.StoneSpa, BuildingKind.RelaxSalon, BuildingKind.BanquetHall };
        /// <summary>
        /// Static initializers run in textual order, so specs must stay above Definitions and
        /// Offers. If it moved below them, they would read a null array.
        /// </summary>
        static readonly FacilitySpec[] specs =
        {
            new(BuildingKind.TableTennis, BuildingKind.ShootingGallery, "table-tennis", 4, "温泉卓球室", 2, 2, 1_600_000, 36_000, 600, 600, 20, 80, 17, "少人数で遊ぶ手頃な卓球室。友人・二人旅・家族が比較的好みます。入場600円、短めの20分。", false),
            new(BuildingKind.Karaoke, BuildingKind.ShootingGallery, "karaoke", 4, "カラオケルーム", 2, 2, 3_000_000, 65_000, 1400, 360, 40, 220, 21, "友人・団体向けのカラオケ。入場1人1400円、40分。周囲がにぎやかになり、静養客とは離した配置が向きます。", false),
            new(BuildingKind.KidsRoom, BuildingKind.ShootingGallery, "kids-room", 4, "キッズルーム", 2, 2, 1_200_000, 38_000, 0, 540, 25, 40, 14, "子連れ家族の無料の遊び場。子連れ以外は利用しません。売上はなく、利用原価と見守りスタッフ補填が必要。家族の予約比率を少し高めます。", false),
            new(BuildingKind.WagashiWorkshop, BuildingKind.TeaHouse, "wagashi", 2, "和菓子づくり工房", 3, 2, 3_000_000, 60_000, 2000, 240, 40, 650, 22, "和菓子を作って味わう体験。家族・友人・料理好き向け。1人2000円、40分。材料と講師の負担があり、満員になりやすい工房です。", false),
            new(BuildingKind.StoneSpa, BuildingKind.PublicBath, "stone-spa", 1, "岩盤浴施設", 3, 2, 4_500_000, 90_000, 1800, 300, 45, 380, 23, "温浴着で温石ベンチに休む静かな温浴施設。温泉・静養目的向け。1人1800円、45分。加温・清掃の維持負担がかかります。", false),
            new(BuildingKind.RelaxSalon, BuildingKind.PublicBath, "relax-salon", 1, "リラクゼーションサロン", 2, 2, 2_400_000, 55_000, 3200, 180, 35, 450, 20, "静養・ご褒美向けの少人数サロン。1人3200円、35分。施術担当の補填費が重く、安い店を求める客には選ばれにくい施設です。", false),
            new(BuildingKind.BanquetHall, BuildingKind.TeaHouse, "banquet", 2, "宴会場", 4, 3, 6_500_000, 110_000, 2800, 900, 55, 1250, 25, "団体・友人向けの大きな食事会場。1人2800円、55分。街歩きの飲食として営業し、旅館の夕食代とは二重計上しません。厨房・給仕の補填費と騒音に注意。", false)
        };
        /// <summary>
        /// The seven local definitions come first, followed by MoreGuestFacilities' entries.
        /// </summary>
        public static readonly BuildingDef[] Definitions = specs.Select(s => s.definition).Concat(MoreGuestFacilities.Definitions).ToArray();
        public static readonly TownOffer[] Offers = specs.Select(s => s.offer).Concat(MoreGuestFacilities.Offers).ToArray();
    }
}
