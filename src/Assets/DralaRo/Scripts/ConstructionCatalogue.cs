/*
 * Holds the construction menu's table of contents: which sections each building kind is listed
 * under, and the names, icons and search terms those sections give. Listing is the single source
 * of truth. listed is derived from it once, and every query except SectionArea, SectionName,
 * AreaName and Icon reads one of the two. A kind absent from Listing counts as not offered:
 * IsOffered and Matches are false for it, and PrimarySection falls back to InnRooms. Section order
 * in menus and a kind's primary section both follow Listing's order.
 */
using System.Collections.Generic;
using System.Linq;

namespace DralaRo
{
    // 建設メニューの目次：区域（旅館の増改築／温泉街の整備／特別な施設）→ 用途 → 施設。
    // 同じ施設が複数の用途に載ることがあり、最初に載る用途を主な用途とします。
    public static class ConstructionCatalogue
    {
        /// <summary>
        /// Several kinds appear twice. Footbath and AfterBathLounge are under both TownBaths and
        /// TownStay, and the trees, flowerbeds, lanterns, fences and walls are under both InnGarden
        /// and TownGarden. The earlier entry becomes the kind's primary section.
        /// </summary>
        static readonly (ConstructionSection section, BuildingKind[] kinds)[] Listing =
        {
            (ConstructionSection.InnRooms, new[] { BuildingKind.Room, BuildingKind.Suite, BuildingKind.SingleRoom, BuildingKind.JapaneseWesternRoom, BuildingKind.FamilyRoom, BuildingKind.OpenAirBathRoom, BuildingKind.DetachedRoom, BuildingKind.DetachedBathRoom }),
            (ConstructionSection.InnService, new[] { BuildingKind.Kitchen, BuildingKind.Dining, BuildingKind.GrandDining, BuildingKind.PrivateDining, BuildingKind.Bath, BuildingKind.OpenBath, BuildingKind.Shop, BuildingKind.SmokingRoom }),
            (ConstructionSection.InnWork, new[] { BuildingKind.ReceptionLobby, BuildingKind.Office, BuildingKind.StaffRoom, BuildingKind.Laundry, BuildingKind.Training, BuildingKind.LinenStore, BuildingKind.ColdStore, BuildingKind.StaffCanteen, BuildingKind.MaintenanceRoom, BuildingKind.StaffDormitory }),
            (ConstructionSection.InnRoutes, new[] { BuildingKind.Path, BuildingKind.WideCorridor, BuildingKind.Engawa, BuildingKind.Skywalk, BuildingKind.Stairs, BuildingKind.Elevator }),
            (ConstructionSection.InnGarden, new[] { BuildingKind.Garden, BuildingKind.MapleTree, BuildingKind.CherryTree, BuildingKind.PineTree, BuildingKind.WillowTree, BuildingKind.BambooGrove, BuildingKind.Flowerbed, BuildingKind.Hydrangea, BuildingKind.Hedge, BuildingKind.RockGarden, BuildingKind.PondGarden, BuildingKind.RockCluster, BuildingKind.StoneLantern, BuildingKind.GardenBench, BuildingKind.BambooFence, BuildingKind.StoneWall }),
            (ConstructionSection.TownShops, new[] { BuildingKind.TeaHouse, BuildingKind.SobaShop, BuildingKind.RamenShop, BuildingKind.ManjuShop, BuildingKind.CoffeeShop, BuildingKind.Bakery, BuildingKind.Izakaya, BuildingKind.SteamRestaurant, BuildingKind.WatermillSoba, BuildingKind.BuffetRestaurant, BuildingKind.BanquetHall, BuildingKind.Souvenir, BuildingKind.CraftShop, BuildingKind.ProduceShop, BuildingKind.LiquorShop, BuildingKind.YukataRental, BuildingKind.ConvenienceStore, BuildingKind.MarketSquare }),
            (ConstructionSection.TownBaths, new[] { BuildingKind.PublicBath, BuildingKind.PrivateBathhouse, BuildingKind.SaunaHouse, BuildingKind.StoneBathhouse, BuildingKind.SteamBathhouse, BuildingKind.StoneSpa, BuildingKind.RelaxSalon, BuildingKind.Footbath, BuildingKind.AfterBathLounge }),
            (ConstructionSection.TownAttractions, new[] { BuildingKind.ShootingGallery, BuildingKind.SmartballHall, BuildingKind.TableTennis, BuildingKind.Karaoke, BuildingKind.Arcade, BuildingKind.BoardGameSalon, BuildingKind.BilliardsDarts, BuildingKind.KidsRoom, BuildingKind.PotteryStudio, BuildingKind.WagashiWorkshop, BuildingKind.TeaCeremony, BuildingKind.PhotoStudio, BuildingKind.MangaLibrary, BuildingKind.HistoryMuseum, BuildingKind.PrivateTheater, BuildingKind.Observatory, BuildingKind.FishingPond, BuildingKind.RiverPlay, BuildingKind.PettingFarm, BuildingKind.DogRun, BuildingKind.FestivalSquare }),
            (ConstructionSection.TownStay, new[] { BuildingKind.ViewDeck, BuildingKind.RestPavilion, BuildingKind.ArrivalSquare, BuildingKind.RiverTerrace, BuildingKind.FountainSquare, BuildingKind.WorkLounge, BuildingKind.ConferenceRoom, BuildingKind.Footbath, BuildingKind.AfterBathLounge }),
            (ConstructionSection.TownGarden, new[] { BuildingKind.SmallShrine, BuildingKind.RiversideRail, BuildingKind.MapleTree, BuildingKind.CherryTree, BuildingKind.PineTree, BuildingKind.WillowTree, BuildingKind.BambooGrove, BuildingKind.Flowerbed, BuildingKind.Hydrangea, BuildingKind.Hedge, BuildingKind.RockGarden, BuildingKind.PondGarden, BuildingKind.RockCluster, BuildingKind.StoneLantern, BuildingKind.GardenBench, BuildingKind.BambooFence, BuildingKind.StoneWall }),
            (ConstructionSection.TownPublic, new[] { BuildingKind.TouristInfo, BuildingKind.PoliceBox, BuildingKind.PublicToilet, BuildingKind.PostOffice, BuildingKind.Clinic, BuildingKind.FireDepot, BuildingKind.CoinLaundry, BuildingKind.VendingCorner, BuildingKind.TravelAgency, BuildingKind.TownLender }),
            (ConstructionSection.TownTransport, new[] { BuildingKind.Street, BuildingKind.Bridge, BuildingKind.MotorRoad, BuildingKind.BusShelter, BuildingKind.ParkingLot, BuildingKind.LuggageLockers }),
            (ConstructionSection.SpecialAttractions, new[] { BuildingKind.Racecourse, BuildingKind.RadioTelescope, BuildingKind.AirshipPort, BuildingKind.DinosaurMuseum }),
            (ConstructionSection.SpecialUtilities, new[] { BuildingKind.SolarArray, BuildingKind.DirectBookingCenter, BuildingKind.ReserveWarehouse, BuildingKind.CleaningRobotBase, BuildingKind.RopewayStation, BuildingKind.InnMutualOffice, BuildingKind.JointProcurementCenter })
        };
        /// <summary>
        /// Flattens Listing into (kind, section) pairs and groups them by kind. Each array keeps
        /// its sections in Listing order, so sections[0] is the primary section. For example,
        /// MapleTree maps to InnGarden then TownGarden.
        /// </summary>
        static readonly Dictionary<BuildingKind, ConstructionSection[]> listed = Listing.SelectMany(l => l.kinds.Select(k => (k, l.section)))
            .GroupBy(p => p.k).ToDictionary(g => g.Key, g => g.Select(p => p.section).ToArray());
        /// <summary>
        /// Readings used only by SearchTerms, mostly in hiragana; a few entries hold several
        /// space-separated words so that any of them can match. Kinds without an entry are found
        /// only by section and area names.
        /// </summary>
        static readonly Dictionary<BuildingKind, string> readings = new Dictionary<BuildingKind, string> {
            [BuildingKind.Path]="つうろ", [BuildingKind.Room]="わしつ", [BuildingKind.Suite]="じょうきゅうわしつ", [BuildingKind.Kitchen]="ちゅうぼう", [BuildingKind.Dining]="しょくじどころ",
            [BuildingKind.Bath]="うちゆ", [BuildingKind.OpenBath]="ろてんぶろ", [BuildingKind.Shop]="みやげばいてん", [BuildingKind.StaffRoom]="じゅうぎょういんきゅうけいしつ", [BuildingKind.Garden]="こにわ",
            [BuildingKind.Laundry]="せんたくしつ", [BuildingKind.Training]="じゅうぎょういんけんしゅうしつ", [BuildingKind.Stairs]="かいだん", [BuildingKind.Street]="おくがいのがいろ", [BuildingKind.TeaHouse]="かんみどころ",
            [BuildingKind.PublicBath]="きょうどうよくじょう", [BuildingKind.Souvenir]="まちのみやげてん", [BuildingKind.Footbath]="あしゆひろば", [BuildingKind.ViewDeck]="みはらしだい", [BuildingKind.Bridge]="きのはし",
            [BuildingKind.PrivateBathhouse]="かしきりぶろ", [BuildingKind.SaunaHouse]="さうなごや", [BuildingKind.StoneBathhouse]="ていえんろてんよくじょう", [BuildingKind.SteamBathhouse]="むしゆ", [BuildingKind.SobaShop]="そばどころ",
            [BuildingKind.RamenShop]="らーめんや", [BuildingKind.ManjuShop]="おんせんまんじゅうてん", [BuildingKind.CoffeeShop]="こーひーてん", [BuildingKind.Izakaya]="じざけときょうどりょうり いざかや", [BuildingKind.SteamRestaurant]="おんせんむしりょうりてん",
            [BuildingKind.CraftShop]="みんげいひんてん", [BuildingKind.ProduceShop]="さとのちょくばいじょ", [BuildingKind.YukataRental]="ゆかたれんたる", [BuildingKind.ShootingGallery]="しゃてきじょう", [BuildingKind.SmartballHall]="すまーとぼーるじょう",
            [BuildingKind.PotteryStudio]="とうげいたいけんこうぼう", [BuildingKind.MangaLibrary]="まんがとどくしょのやかた", [BuildingKind.Observatory]="やまのてんもんだい", [BuildingKind.FishingPond]="さとやまのつりぼり", [BuildingKind.RestPavilion]="ていえんのあずまや",
            [BuildingKind.MapleTree]="もみじ かえで 紅葉", [BuildingKind.CherryTree]="さくら", [BuildingKind.WillowTree]="しだれやなぎ", [BuildingKind.BambooGrove]="ちいさなちくりん たけやぶ", [BuildingKind.Flowerbed]="きせつのかだん",
            [BuildingKind.Hedge]="いけがき", [BuildingKind.RockGarden]="かれさんすいのにわ", [BuildingKind.PondGarden]="ちせんのにわ", [BuildingKind.StoneLantern]="いしどうろう", [BuildingKind.GardenBench]="きのべんち",
            [BuildingKind.ConvenienceStore]="やまざとこんびに", [BuildingKind.PoliceBox]="こうばん", [BuildingKind.PublicToilet]="こうしゅうといれ", [BuildingKind.TouristInfo]="かんこうあんないじょ", [BuildingKind.PostOffice]="やまざとゆうびんきょく",
            [BuildingKind.Clinic]="まちのしんりょうじょ", [BuildingKind.FireDepot]="しょうぼうだんのつめしょ", [BuildingKind.BusShelter]="やねつきばすてい", [BuildingKind.ParkingLot]="ちいさなちゅうしゃじょう", [BuildingKind.LuggageLockers]="てにもつろっかー",
            [BuildingKind.CoinLaundry]="こいんらんどりー", [BuildingKind.VendingCorner]="じはんきこーなー", [BuildingKind.SmallShrine]="さとのちいさなやしろ", [BuildingKind.FountainSquare]="ふんすいひろば", [BuildingKind.BambooFence]="たけがき",
            [BuildingKind.StoneWall]="ひくいいしべい", [BuildingKind.RiversideRail]="かわぞいのさく", [BuildingKind.Hydrangea]="あじさいのうえこみ", [BuildingKind.PineTree]="にわのまつ", [BuildingKind.RockCluster]="けいせきとこけ",
            [BuildingKind.Bakery]="やまのぱんや", [BuildingKind.LiquorShop]="じざけのさかや", [BuildingKind.TravelAgency]="やまざとりょこうだいりてん", [BuildingKind.Office]="じむしつ", [BuildingKind.DetachedRoom]="はなれ",
            [BuildingKind.DetachedBathRoom]="ろてんぶろつきはなれ", [BuildingKind.FamilyRoom]="おおべや", [BuildingKind.Racecourse]="やまあいけいばじょう", [BuildingKind.MotorRoad]="しゃどう どうろきょう", [BuildingKind.RadioTelescope]="きょだいでんぱぼうえんきょう",
            [BuildingKind.AirshipPort]="ひこうせんゆうらんきち", [BuildingKind.DinosaurMuseum]="きょうりゅうはくぶつかん", [BuildingKind.SolarArray]="たいようこうぱねるあれい", [BuildingKind.WatermillSoba]="すいしゃそばどころ", [BuildingKind.SingleRoom]="ひとりようきゃくしつ",
            [BuildingKind.JapaneseWesternRoom]="わようしつ", [BuildingKind.OpenAirBathRoom]="ろてんぶろつききゃくしつ", [BuildingKind.TableTennis]="おんせんたっきゅうしつ", [BuildingKind.Karaoke]="からおけるーむ", [BuildingKind.KidsRoom]="きっずるーむ",
            [BuildingKind.WagashiWorkshop]="わがしづくりこうぼう", [BuildingKind.StoneSpa]="がんばんよくしせつ", [BuildingKind.RelaxSalon]="りらくぜーしょんさろん", [BuildingKind.BanquetHall]="えんかいじょう", [BuildingKind.Arcade]="げーむせんたー",
            [BuildingKind.BoardGameSalon]="ぼーどげーむさろん", [BuildingKind.BilliardsDarts]="びりやーど だーつじょう", [BuildingKind.PettingFarm]="ふれあいぼくじょう", [BuildingKind.PhotoStudio]="きねんしゃしんかん", [BuildingKind.AfterBathLounge]="ゆあがりらうんじ",
            [BuildingKind.TeaCeremony]="ちゃしつ まっちゃたいけん", [BuildingKind.HistoryMuseum]="きょうどしりょうかん", [BuildingKind.PrivateTheater]="かしきりしあたーるーむ", [BuildingKind.BuffetRestaurant]="びゅっふぇれすとらん", [BuildingKind.ConferenceRoom]="かいぎ けんしゅうしつ",
            [BuildingKind.WorkLounge]="わーけーしょんるーむ", [BuildingKind.RiverPlay]="かわあそびば", [BuildingKind.DogRun]="どっぐらん", [BuildingKind.ReceptionLobby]="ぞうせつふろんと ろびー", [BuildingKind.GrandDining]="だいしょくどう",
            [BuildingKind.PrivateDining]="こしつしょくじどころ", [BuildingKind.SmokingRoom]="きつえんしつ", [BuildingKind.LinenStore]="りねんこ", [BuildingKind.ColdStore]="れいぞうしょくざいこ", [BuildingKind.StaffCanteen]="じゅうぎょういんしょくどう",
            [BuildingKind.MaintenanceRoom]="せつびかんりしつ", [BuildingKind.ArrivalSquare]="もんぜんひろば", [BuildingKind.MarketSquare]="あさいちひろば", [BuildingKind.FestivalSquare]="まつりひろば", [BuildingKind.RiverTerrace]="かはんてらすひろば",
            [BuildingKind.WideCorridor]="ひろいろうか", [BuildingKind.Engawa]="えんがわ", [BuildingKind.Skywalk]="わたりろうか", [BuildingKind.Elevator]="えれべーたー", [BuildingKind.DirectBookingCenter]="じしゃよやくせんたー",
            [BuildingKind.ReserveWarehouse]="おおがたびちくそうこ", [BuildingKind.CleaningRobotBase]="せいそうろぼっときち", [BuildingKind.RopewayStation]="ろーぷうぇーえき", [BuildingKind.InnMutualOffice]="りょかんきょうさいくみあい", [BuildingKind.JointProcurementCenter]="きょうどうしいれせんたー",
            [BuildingKind.StaffDormitory]="じゅうぎょういんりょう", [BuildingKind.TownLender]="ゆまちろーん"
        };

        /// <summary>
        /// Keeps StudyRules' definition order and drops every kind that Listing does not mention.
        /// </summary>
        public static IEnumerable<BuildingDef> OfferedDefinitions => StudyRules.Definitions.Where(d => IsOffered(d.kind));
        public static bool IsOffered(BuildingKind kind) => listed.ContainsKey(kind);
        /// <summary>
        /// Returns the first section the kind is listed under. A kind that is not listed gets
        /// InnRooms, so callers should check IsOffered when that difference matters.
        /// </summary>
        public static ConstructionSection PrimarySection(BuildingKind kind) => listed.TryGetValue(kind, out var sections) ? sections[0] : ConstructionSection.InnRooms;
        /// <summary>
        /// Yields sections in Listing order. ConstructionArea.All yields every section, and any
        /// other area yields only the sections SectionArea assigns to it.
        /// </summary>
        public static IEnumerable<ConstructionSection> Sections(ConstructionArea area) => Listing.Select(l => l.section).Where(s => area == ConstructionArea.All || SectionArea(s) == area);
        /// <summary>
        /// Relies on the numeric order of ConstructionSection. Every value up to InnGarden is Inn,
        /// the values from SpecialAttractions through SpecialUtilities are Special, and all others
        /// are Town, so where a new enum value is declared decides its area.
        /// </summary>
        public static ConstructionArea SectionArea(ConstructionSection section) => section <= ConstructionSection.InnGarden ? ConstructionArea.Inn
            : section >= ConstructionSection.SpecialAttractions && section <= ConstructionSection.SpecialUtilities ? ConstructionArea.Special : ConstructionArea.Town;
        /// <summary>
        /// Any section without a name of its own falls back to the generic "施設".
        /// </summary>
        public static string SectionName(ConstructionSection section) => section switch {
            ConstructionSection.InnRooms => "客室", ConstructionSection.InnService => "食事・入浴・売店", ConstructionSection.InnWork => "従業員・管理",
            ConstructionSection.InnRoutes => "通路・階段", ConstructionSection.InnGarden => "旅館の庭", ConstructionSection.TownShops => "飲食・買物",
            ConstructionSection.TownBaths => "外湯・温浴", ConstructionSection.TownAttractions => "遊び・体験", ConstructionSection.TownStay => "休憩・滞在",
            ConstructionSection.TownGarden => "街の景観", ConstructionSection.TownPublic => "公共・生活", ConstructionSection.TownTransport => "道路・交通",
            ConstructionSection.SpecialAttractions => "名物・変わり種", ConstructionSection.SpecialUtilities => "特別設備", _ => "施設" };
        /// <summary>
        /// Any area other than the three named ones, including All, reads as the whole catalogue.
        /// </summary>
        public static string AreaName(ConstructionArea area) => area switch {
            ConstructionArea.Inn => "旅館の増改築", ConstructionArea.Town => "温泉街の整備", ConstructionArea.Special => "特別な施設", _ => "全施設" };
        // 施設案内の表紙色と絵：StudyUiIcon の記号（0 旅館・1 温泉・2 飲食・3 買物・4 遊び・5 景観・6 管理・7 道路）。
        public static int Icon(ConstructionSection section) => section switch {
            ConstructionSection.InnRooms => 0, ConstructionSection.InnService => 1, ConstructionSection.TownBaths => 1, ConstructionSection.TownShops => 2,
            ConstructionSection.TownAttractions => 4, ConstructionSection.SpecialAttractions => 4, ConstructionSection.InnGarden => 5, ConstructionSection.TownGarden => 5,
            ConstructionSection.TownStay => 5, ConstructionSection.InnRoutes => 7, ConstructionSection.TownTransport => 7, _ => 6 };
        /// <summary>
        /// Joins the reading (if any), the name of every section the kind is listed under, and the
        /// area name of its primary section. For Footbath this gives "あしゆひろば 外湯・温浴 休憩・滞在 温泉街の整備". A
        /// kind with neither a reading nor a listing yields an empty string.
        /// </summary>
        public static string SearchTerms(BuildingKind kind) => string.Join(" ", (readings.TryGetValue(kind, out var reading) ? new[] { reading } : new string[0])
            .Concat(listed.TryGetValue(kind, out var sections) ? sections.Select(SectionName).Append(AreaName(SectionArea(sections[0]))) : Enumerable.Empty<string>()));
        /// <summary>
        /// A section index of 0 or more must be one of the kind's own sections. A negative index
        /// switches to the area filter instead, where All accepts any listed kind and another area
        /// accepts a kind if any of its sections lies in that area. MapleTree therefore matches
        /// Town through TownGarden, although its primary section is InnGarden.
        /// </summary>
        public static bool Matches(BuildingKind kind, ConstructionArea area, int section) => listed.TryGetValue(kind, out var sections) &&
            (section >= 0 ? sections.Contains((ConstructionSection)section) : area == ConstructionArea.All || sections.Any(s => SectionArea(s) == area));
    }
}
