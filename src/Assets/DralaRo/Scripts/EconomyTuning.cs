/*
 * Scales the game's economy by seven percentages and catalogues facilities, guest rooms and town
 * offers. EconomyTuning stores the percentages as fields addressed by index 0 to 6, clamps writes
 * to 10..500, normalizes loaded data by schema and applies a percentage to money or head counts.
 * FacilitySpec builds a building definition and a town offer from one argument list.
 * FacilityCatalogue gathers these with offers from other classes into a dictionary keyed by kind
 * when the class is first used. Search text and menu category are chosen by asking the other
 * facility sources in a fixed order before falling back to built-in cases.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    /// <summary>
    /// Plain public fields so the tuning can be kept inside StudySave under economicTuning; a
    /// schema of 0 marks data with no tuning set, which Normalize treats as standard.
    /// </summary>
    [Serializable]
    public sealed class EconomyTuning
    {
        /// <summary>
        /// Format version: 1 is the only accepted layout, 0 is read as unset, and any other value
        /// makes Normalize throw.
        /// </summary>
        public int schema;
        /// <summary>
        /// Each of the seven percentages is 100 when unchanged and stays in 10..500 when written
        /// through Set; assigning a field directly skips that clamp.
        /// </summary>
        public int construction;
        public int upkeep;
        public int wages;
        public int supplies;
        public int lodgingDemand;
        public int dayVisitors;
        public int spending;

        /// <summary>
        /// Count matches the cases in Get and Set and the lengths of Names and Descriptions, which
        /// share one index order: construction, upkeep, wages, supplies, lodging demand, day
        /// visitors, spending.
        /// </summary>
        public const int Count = 7;
        /// <summary>
        /// Bounds in percent for Set's clamp, so a multiplier ranges from 0.1x to 5x.
        /// </summary>
        public const int Minimum = 10;
        public const int Maximum = 500;

        /// <summary>
        /// Display labels indexed like Get; Summary reads them by index.
        /// </summary>
        public static readonly string[] Names = {
            "建設費", "施設維持費", "従業員の給与", "食材・仕入費",
            "宿泊需要", "日帰り客数", "客単価"
        };

        /// <summary>
        /// Help text for each percentage, in the same index order as Names.
        /// </summary>
        public static readonly string[] Descriptions = {
            "新たに建てる施設の価格。撤去時の回収額は購入時の金額で固定。",
            "旅館の基本維持費と全施設の月額維持費。街の店舗は店員費込み。",
            "採用済み・採用候補の月給。採用費や研修費は変えません。",
            "料理・備品・物販の原価、街の施設を利用した際の変動費。",
            "国内・訪日客の予約需要。満室なら実際の宿泊数は増えません。",
            "温泉街に来る日帰り客。店舗の定員や接続は変えません。",
            "宿泊・物販の売上、街の利用料金と客の予算を同率で補正。"
        };

        /// <summary>
        /// Returns a new instance with schema 1 and every percentage at 100, the neutral result for
        /// missing or unset data; each call builds a fresh object, so callers may modify it.
        /// </summary>
        public static EconomyTuning Standard() => new EconomyTuning
        {
            schema = 1,
            construction = 100, upkeep = 100, wages = 100, supplies = 100,
            lodgingDemand = 100, dayVisitors = 100, spending = 100
        };

        /// <summary>
        /// Maps index 0..6 to a field; any other index throws ArgumentOutOfRangeException.
        /// </summary>
        public int Get(int index)
        {
            switch (index)
            {
                case 0: return construction;
                case 1: return upkeep;
                case 2: return wages;
                case 3: return supplies;
                case 4: return lodgingDemand;
                case 5: return dayVisitors;
                case 6: return spending;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public void Set(int index, int value)
        {
            // Clamping comes before the index check, so 0 becomes 10 and 800 becomes 500; an index
            // outside 0..6 still throws after clamping.
            value = Mathf.Clamp(value, Minimum, Maximum);
            switch (index)
            {
                case 0: construction = value; return;
                case 1: upkeep = value; return;
                case 2: wages = value; return;
                case 3: supplies = value; return;
                case 4: lodgingDemand = value; return;
                case 5: dayVisitors = value; return;
                case 6: spending = value; return;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// Produces a valid copy of loaded tuning. Null or schema 0 yields Standard. Schema 1 is
        /// copied field by field through Set, so each value is clamped (upkeep 1000 becomes 500,
        /// wages 0 becomes 10). Any other schema throws InvalidDataException. The result is always
        /// a new object with schema 1, never the source itself.
        /// </summary>
        public static EconomyTuning Normalize(EconomyTuning source)
        {
            if (source == null || source.schema == 0) return Standard();
            if (source.schema != 1)
                throw new InvalidDataException("経済倍率の保存形式が異なります。");
            var tuning = Standard();
            for (int i = 0; i < Count; i++) tuning.Set(i, source.Get(i));
            return tuning;
        }

        /// <summary>
        /// Returns the saved instance itself when its schema is 1, without clamping, so edits to
        /// the result change the save; a null tuning or any other schema gives a new Standard. s
        /// must not be null.
        /// </summary>
        public static EconomyTuning Current(StudySave s) =>
            s.economicTuning?.schema == 1
                ? s.economicTuning : Standard();
        /// <summary>
        /// True only when all seven percentages are 100; schema is not checked.
        /// </summary>
        public bool IsStandard => Enumerable.Range(0, Count).All(i => Get(i) == 100);
        /// <summary>
        /// One line of label-value-percent pairs separated by a full-width space; construction at
        /// 120 contributes its label followed by " 120%".
        /// </summary>
        public string Summary => string.Join("　", Enumerable.Range(0, Count)
            .Select(i => Names[i] + " " + Get(i) + "%"));

        /// <summary>
        /// Scales money by percent/100 in double and rounds halves away from zero: Money(12000,
        /// 115) = 13800, and Money(5, 50) = 2.5, which becomes 3. At 100 the value is returned
        /// untouched, so amounts beyond double precision stay exact.
        /// </summary>
        public static long Money(long value, int percent) =>
            percent == 100 ? value : (long)Math.Round(value * (percent / 100.0), MidpointRounding.AwayFromZero);
        /// <summary>
        /// Scales a head count in float; Mathf.RoundToInt sends halves to the even integer, so
        /// People(5, 50) = 2.5 becomes 2, where Money would give 3.
        /// </summary>
        public static int People(int value, int percent) =>
            percent == 100 ? value : Mathf.RoundToInt(value * (percent / 100f));
    }

    /// <summary>
    /// Kinds and Definitions list the same three room kinds in the same order, so an index into one
    /// matches the other.
    /// </summary>
    public static class ExpandedGuestRooms
    {
        public static readonly BuildingKind[] Kinds =
        {
            BuildingKind.SingleRoom,
            BuildingKind.JapaneseWesternRoom,
            BuildingKind.OpenAirBathRoom
        };

        public static readonly BuildingDef[] Definitions =
        {
            new BuildingDef(BuildingKind.SingleRoom, "一人用客室", 1, 2, 1200000, 12000, 1, 0,
                "1人用の小さなベッド客室。通常客室の料金0.90倍、清掃負担0.85倍。屋内通路につなぎ、空いた細長い敷地を活用します。"),
            new BuildingDef(BuildingKind.JapaneseWesternRoom, "和洋室", 3, 2, 3800000, 35000, 3, 0,
                "ベッド2台と布団1組の3人用客室。料金1.15倍、清掃負担1.20倍。3人組を同室に受け入れられます。"),
            new BuildingDef(BuildingKind.OpenAirBathRoom, "露天風呂付き客室", 3, 2, 6000000, 52000, 2, 0,
                "本館の2人用客室に専用露天風呂。料金1.60倍、清掃負担1.65倍。宿泊者だけ大浴場の負担から除外。露天の空を守るため、この区画の上には増築できません。")
        };
    }

    /// <summary>
    /// Usage data for one town facility kind. group names a base kind such as TeaHouse or
    /// PublicBath that an added kind belongs to, and openAir defaults to false.
    /// </summary>
    public sealed class TownOffer
    {
        public BuildingKind kind;
        public BuildingKind group;
        public string model;
        public int price;
        public int capacity;
        public int minutes;
        public int variableCost;
        public int appeal;
        public bool openAir;
        public TownOffer(BuildingKind kind, BuildingKind group, string model, int price, int capacity,
                         int minutes, int variableCost, int appeal, bool openAir = false)
        {
            this.kind = kind; this.group = group; this.model = model; this.price = price;
            this.capacity = capacity; this.minutes = minutes; this.variableCost = variableCost;
            this.appeal = appeal; this.openAir = openAir;
        }
    }

    /// <summary>
    /// Builds the building definition and town offer for one facility from a single argument list,
    /// so both carry the same kind. The definition always receives 0 and 4 in its two fixed slots,
    /// and category indexes FacilityCatalogue.Categories.
    /// </summary>
    public sealed class FacilitySpec
    {
        public BuildingDef definition;
        public TownOffer offer;
        public int category;
        public FacilitySpec(BuildingKind kind, BuildingKind group, string model, int category,
            string name, int w, int h, long cost, long upkeep, int price, int capacity, int minutes,
            int variable, int appeal, string detail, bool openAir = false)
        {
            definition = new BuildingDef(kind, name, w, h, cost, upkeep, 0, 4, detail);
            offer = new TownOffer(kind, group, model, price, capacity, minutes, variable, appeal, openAir);
            this.category = category;
        }
    }

    public static class FacilityCatalogue
    {
        /// <summary>
        /// Menu category labels; Category and FacilitySpec.category return indexes 0..7 into this
        /// array.
        /// </summary>
        public static readonly string[] Categories =
        { "旅館", "温泉", "飲食", "買物", "遊び", "景観", "管理", "道路" };

        /// <summary>
        /// Each entry's arguments run kind, group, model, category, name, width, height, cost,
        /// upkeep, price, capacity, minutes, variable cost, appeal, detail, openAir. For example,
        /// RamenShop is a 2x1 category-2 entry costing 620000 with 64000 upkeep, a price of 1000
        /// and capacity 600.
        /// </summary>
        public static readonly FacilitySpec[] Additions =
        {
            new FacilitySpec(BuildingKind.PrivateBathhouse, BuildingKind.PublicBath, "private-bath", 1, "貸切風呂", 2,2, 1050000,65000, 1600,240,45,350,22, "少人数で静かに入浴。単価は高めですが、受入人数が少ない外湯です。"),
            new FacilitySpec(BuildingKind.SaunaHouse, BuildingKind.PublicBath, "sauna", 1, "サウナ小屋", 2,2, 900000,72000, 1100,420,38,260,19, "木のベンチとストーブの温浴施設。共同浴場と入浴客を分け合います。"),
            new FacilitySpec(BuildingKind.StoneBathhouse, BuildingKind.PublicBath, "rock-bath", 1, "庭園露天浴場", 3,2, 1750000,105000, 1300,540,50,330,28, "岩と植栽に囲まれた露天の外湯。入浴時間が長く、短い旅程では選ばれにくくなります。", true),
            new FacilitySpec(BuildingKind.SteamBathhouse, BuildingKind.PublicBath, "steam-bath", 1, "蒸し湯", 2,2, 1150000,78000, 950,420,35,240,19, "蒸気の湯気抜きが目印。浴槽に入る温泉とは違う外湯の選択肢です。"),
            new FacilitySpec(BuildingKind.SobaShop, BuildingKind.TeaHouse, "soba", 2, "そば処", 2,2, 5000000,72000, 1400,540,35,650,16, "食事をゆっくり取る店。食べ歩きの店より予算と時間を使います。"),
            new FacilitySpec(BuildingKind.RamenShop, BuildingKind.TeaHouse, "ramen", 2, "ラーメン屋", 2,1, 620000,64000, 1000,600,25,430,13, "カウンターの小さな食堂。少ない面積で食事客を受け入れます。"),
            new FacilitySpec(BuildingKind.ManjuShop, BuildingKind.TeaHouse, "manju", 2, "温泉まんじゅう店", 1,1, 1500000,38000, 400,900,8,170,9, "蒸し籠が目印の食べ歩き店。短時間・低予算の客も利用できます。"),
            new FacilitySpec(BuildingKind.CoffeeShop, BuildingKind.TeaHouse, "cafe", 2, "珈琲店", 2,2, 4000000,63000, 750,660,25,270,12, "木の机で休む喫茶店。街歩きの途中の飲食先になります。"),
            new FacilitySpec(BuildingKind.Izakaya, BuildingKind.TeaHouse, "izakaya", 2, "地酒と郷土料理", 2,2, 950000,88000, 1800,420,45,780,16, "酒樽が並ぶ食事処。客単価は高い一方、予算や時間で見送られることも。"),
            new FacilitySpec(BuildingKind.SteamRestaurant, BuildingKind.TeaHouse, "steam-food", 2, "温泉蒸し料理店", 3,2, 1380000,98000, 1700,600,35,680,20, "大きな蒸し釜を使う食事処。温泉街の食事の目玉になる店です。"),
            new FacilitySpec(BuildingKind.CraftShop, BuildingKind.Souvenir, "craft", 3, "民芸品店", 2,1, 650000,58000, 2200,360,18,1250,16, "陶器や木工品を持ち帰る店。高価な土産なので、残り予算に注意。"),
            new FacilitySpec(BuildingKind.ProduceShop, BuildingKind.Souvenir, "produce", 3, "里の直売所", 2,1, 480000,46000, 900,600,12,530,11, "木箱に地元の農産物が並ぶ、立ち寄りやすい物販店です。"),
            new FacilitySpec(BuildingKind.YukataRental, BuildingKind.Souvenir, "yukata", 3, "浴衣レンタル", 2,1, 620000,62000, 1800,300,25,480,15, "色とりどりの浴衣を貸す店。買物・貸出枠の需要を使います。"),
            new FacilitySpec(BuildingKind.ShootingGallery, BuildingKind.ShootingGallery, "shooting", 4, "射的場", 2,2, 680000,68000, 700,480,16,120,18, "的と景品棚がある遊技場。温泉・飲食とは別に、遊び目的の客を受け入れます。"),
            new FacilitySpec(BuildingKind.SmartballHall, BuildingKind.ShootingGallery, "smartball", 4, "スマートボール場", 2,2, 760000,74000, 600,540,18,100,17, "傾斜した遊技台が並ぶレトロな遊び場。射的場と遊び客を分け合います。"),
            new FacilitySpec(BuildingKind.PotteryStudio, BuildingKind.ShootingGallery, "pottery", 4, "陶芸体験工房", 2,2, 850000,62000, 1900,240,48,620,20, "ろくろと窯の工房。体験単価は高めですが、時間をたっぷり使います。"),
            new FacilitySpec(BuildingKind.MangaLibrary, BuildingKind.ShootingGallery, "manga", 4, "漫画と読書の館", 2,2, 980000,68000, 500,480,40,90,16, "本棚と読書席の休憩施設。低予算で長く過ごす客向けです。"),
            new FacilitySpec(BuildingKind.Observatory, BuildingKind.ViewDeck, "observatory", 5, "山の天文台", 3,3, 3500000,150000, 1200,180,38,120,28, "観測スリットのあるドームと望遠鏡が目印。受入人数が少なく、維持費も大きい名物施設です。"),
            new FacilitySpec(BuildingKind.FishingPond, BuildingKind.ShootingGallery, "fishing", 4, "里山の釣り堀", 3,3, 1250000,48000, 1000,300,45,350,18, "岸辺から釣りを楽しむ屋外施設。池は敷地内の人工池で、自然の川は変えません。", true),
            new FacilitySpec(BuildingKind.RestPavilion, BuildingKind.ViewDeck, "pavilion", 5, "庭園の東屋", 2,2, 420000,12000, 0,900,12,10,15, "ベンチのある屋根付き休憩所。利用料は取らず、散策先として街を支えます。", true)
        };

        /// <summary>
        /// Must stay below Additions, because static fields initialize in text order and this
        /// initializer reads Additions. ToDictionary throws on a repeated kind, so each kind may
        /// appear in only one source; such an error surfaces on first use of FacilityCatalogue as a
        /// TypeInitializationException.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<BuildingKind, TownOffer> offers =
            new TownOffer[]
            {
                new TownOffer(BuildingKind.TeaHouse, BuildingKind.TeaHouse, "tea", 850, 720, 22, 366, 15),
                new TownOffer(BuildingKind.PublicBath, BuildingKind.PublicBath, "bath", 950, 900, 42, 228, 25),
                new TownOffer(BuildingKind.Souvenir, BuildingKind.Souvenir, "souvenir", 1450, 660, 15, 812, 14),
                new TownOffer(BuildingKind.Footbath, BuildingKind.Footbath, "footbath", 0, 900, 15, 25, 14, true),
                new TownOffer(BuildingKind.ViewDeck, BuildingKind.ViewDeck, "deck", 0, 720, 17, 10, 17, true)
            }.Concat(System.Linq.Enumerable.Select(Additions, s => s.offer)).Concat(new[]
            {
                new TownOffer(BuildingKind.ConvenienceStore, BuildingKind.Souvenir, "convenience", 480, 1200, 6, 330, 7),
            }).Concat(TownDetails.Offers).Concat(new[]
            {
                new TownOffer(BuildingKind.Racecourse, BuildingKind.ShootingGallery, "racecourse", 1200, 1800, 35, 260, 45, true),
            }).Concat(OddFacilities.Offers).Concat(WatermillFacility.Offers).Concat(GuestFacilities.Offers).Concat(InnExpansion.Offers).ToDictionary(o => o.kind);

        /// <summary>
        /// Null when no source listed the kind.
        /// </summary>
        public static TownOffer Offer(BuildingKind kind) => offers.TryGetValue(kind, out var value) ? value : null;
        /// <summary>
        /// Searches only the Additions list; kinds from TownDetails, OddFacilities and the other
        /// sources return false.
        /// </summary>
        public static bool IsNew(BuildingKind kind) => Additions.Any(s => s.definition.kind == kind);

        /// <summary>
        /// Asks the other sources first, in this order, so a kind claimed by an earlier check never
        /// reaches the switch. Special infrastructure and special facilities give name plus detail,
        /// InnExpansion gives only detail, and unlisted kinds fall through to TownDetails.
        /// </summary>
        public static string SearchTerms(BuildingKind kind)
        {
            if (SpecialInfrastructure.IsNew(kind)) return StudyRules.Def(kind).name + " " + StudyRules.Def(kind).detail;
            if (SpecialFacilities.IsNew(kind)) return StudyRules.Def(kind).name + " " + StudyRules.Def(kind).detail;
            if (InnExpansion.IsNew(kind)) return StudyRules.Def(kind).detail;
            if (GuestFacilities.IsNew(kind)) return GuestFacilities.SearchTerms(kind);
            if (kind == BuildingKind.SolarArray) return "太陽光 パネル ソーラー 発電 節電 維持費 電力 景観 特別設備";
            if (OddFacilities.IsNew(kind)) return OddFacilities.SearchTerms(kind);
            switch (kind)
            {
                case BuildingKind.Racecourse: return "競馬 レース 馬券 賭け 観戦 変わり種 大型 スタンド";
                case BuildingKind.StaffDormitory: return "従業員寮 社員寮 住居 住み込み 福利厚生";
                case BuildingKind.Office: return "事務室 事務 管理 採用 従業員 募集 福利厚生 宣伝 広告 研修";
                case BuildingKind.DetachedRoom: return "はなれ 離れ 別棟 一棟 庭 縁側 客室";
                case BuildingKind.DetachedBathRoom: return "はなれ 離れ 別棟 客室風呂 私湯 露天風呂";
                case BuildingKind.FamilyRoom: return "家族 ファミリー 団体 四人 4人 大部屋 和室";
                case BuildingKind.SingleRoom: return "一人 ひとり シングル ベッド 小型 客室";
                case BuildingKind.JapaneseWesternRoom: return "和洋室 ツイン ベッド 畳 布団 三人 3人 客室";
                case BuildingKind.OpenAirBathRoom: return "本館 客室 専用 露天風呂 私湯 テラス 風呂付き";
                case BuildingKind.WatermillSoba: return "水車 そば 蕎麦 製粉 石臼 川 湖 水辺 川岸 名物 飲食";
                case BuildingKind.CoffeeShop: return "カフェ コーヒー 喫茶";
                case BuildingKind.SteamBathhouse: return "スチーム 蒸し風呂";
                case BuildingKind.ManjuShop: return "饅頭 和菓子 食べ歩き";
                case BuildingKind.RestPavilion: return "あずまや 休憩 ベンチ";
                case BuildingKind.MangaLibrary: return "図書館 本 読書";
                case BuildingKind.Observatory: return "星 望遠鏡 ドーム";
                case BuildingKind.ConvenienceStore: return "コンビニ 日用品 飲料 おにぎり 買い物";
                case BuildingKind.PoliceBox: return "交番 警察 道案内 落とし物 生活 公共";
                case BuildingKind.PublicToilet: return "トイレ お手洗い 便所 公共 生活";
                case BuildingKind.TouristInfo: return "案内 マップ 地図 観光 公共 生活";
                case BuildingKind.MapleTree: case BuildingKind.CherryTree: case BuildingKind.WillowTree: case BuildingKind.BambooGrove: return "樹木 植栽 木 緑 景観 庭";
                case BuildingKind.Flowerbed: case BuildingKind.Hedge: case BuildingKind.RockGarden: case BuildingKind.PondGarden: case BuildingKind.StoneLantern: case BuildingKind.GardenBench: return "庭 園芸 景観 装飾 植栽 休憩";
                default: return TownDetails.SearchTerms(kind);
            }
        }

        /// <summary>
        /// Returns an index into Categories, and the order of checks decides which source wins.
        /// External sources are asked first, then Additions, then the built-in switch, whose
        /// default of 6 also catches any kind matched nowhere. TownAmenities kinds map to 5 when
        /// landscape, 3 for ConvenienceStore and 6 otherwise.
        /// </summary>
        public static int Category(BuildingKind kind)
        {
            if (SpecialFacilities.IsNew(kind) || SpecialInfrastructure.IsNew(kind)) return 6;
            if (InnExpansion.IsNew(kind)) return InnExpansion.Category(kind);
            if (GuestFacilities.IsNew(kind)) return GuestFacilities.Category(kind);
            if (kind == BuildingKind.WatermillSoba) return 2;
            if (kind == BuildingKind.SolarArray) return 6;
            if (OddFacilities.IsNew(kind)) return 4;
            if (TownDetails.IsNew(kind)) return TownDetails.Category(kind);
            if (TownAmenities.IsNew(kind)) return TownAmenities.IsLandscape(kind) ? 5 : kind == BuildingKind.ConvenienceStore ? 3 : 6;
            var add = Additions.FirstOrDefault(s => s.definition.kind == kind);
            if (add != null) return add.category;
            switch (kind)
            {
                // Guest room kinds map to 0 here, a case reached only when no earlier check
                // claimed them.
                case BuildingKind.Room: case BuildingKind.Suite: case BuildingKind.Lodge: case BuildingKind.DetachedRoom: case BuildingKind.DetachedBathRoom: case BuildingKind.FamilyRoom: case BuildingKind.SingleRoom: case BuildingKind.JapaneseWesternRoom: case BuildingKind.OpenAirBathRoom: return 0;
                case BuildingKind.Bath: case BuildingKind.OpenBath: case BuildingKind.PublicBath: return 1;
                case BuildingKind.Dining: case BuildingKind.TeaHouse: return 2;
                case BuildingKind.Shop: case BuildingKind.Souvenir: return 3;
                case BuildingKind.Racecourse: return 4;
                case BuildingKind.Garden: case BuildingKind.Footbath: case BuildingKind.ViewDeck: return 5;
                // Road and path pieces take the last category, 7.
                case BuildingKind.Path: case BuildingKind.Stairs: case BuildingKind.Street: case BuildingKind.Bridge: case BuildingKind.MotorRoad: return 7;
                default: return 6;
            }
        }

        /// <summary>
        /// Role text comes from FacilityDescriptions by kind alone; no other field of d is read.
        /// </summary>
        public static string Role(BuildingDef d) => FacilityDescriptions.Summary(d.kind);
    }
}
