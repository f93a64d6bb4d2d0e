/*
 * Registers three unusual paid facilities: a radio telescope, an airship tour base and a dinosaur
 * museum. Each spec is converted into its building definition and town offer, kept in the same
 * order. The other helpers give per-guest-age demand multipliers, search keywords and description
 * text for these kinds. Unknown kinds get 1 from Affinity and an empty string from SearchTerms,
 * but Description throws for them.
 */
using System;

namespace DralaRo
{
    public static class OddFacilities
    {
        /// <summary>
        /// The order here sets the order of Definitions and Offers. Each spec also pairs its kind
        /// with a second kind that differs per facility.
        /// </summary>
        static readonly FacilitySpec[] Specs =
        {
            new FacilitySpec(BuildingKind.RadioTelescope, BuildingKind.ViewDeck, "radio-telescope", 4,
                "巨大電波望遠鏡", 6, 5, 6000000, 140000, 1200, 420, 35, 260, 31,
                "盆地にそびえる巨大パラボラ。研究施設の見学料を得ます。静かな散策先と需要を分け合います。", true),
            new FacilitySpec(BuildingKind.AirshipPort, BuildingKind.ShootingGallery, "airship-port", 4,
                "飛行船遊覧基地", 7, 5, 12000000, 300000, 2000, 540, 30, 650, 39,
                "大きな飛行船と係留塔が目印。遊覧券を販売します。高単価ですが、維持費・運航原価と騒音も大きい名物です。", true),
            new FacilitySpec(BuildingKind.DinosaurMuseum, BuildingKind.ShootingGallery, "dinosaur-museum", 4,
                "恐竜博物館", 5, 4, 7000000, 160000, 1400, 900, 40, 220, 30,
                "温泉街になぜか恐竜。前庭の大きな恐竜像と骨格展示が目印の、有料の遊び・学びの施設です。", false)
        };
        /// <summary>
        /// Static field initializers run in text order, so Specs is already built when these
        /// conversions run.
        /// </summary>
        public static readonly BuildingDef[] Definitions = Array.ConvertAll(Specs, s => s.definition);
        public static readonly TownOffer[] Offers = Array.ConvertAll(Specs, s => s.offer);

        /// <summary>
        /// Lists the same three kinds as Specs and must change with it.
        /// </summary>
        public static bool IsNew(BuildingKind kind)
        {
            return kind == BuildingKind.RadioTelescope || kind == BuildingKind.AirshipPort ||
                kind == BuildingKind.DinosaurMuseum;
        }

        /// <summary>
        /// Multiplies demand by guest age. The airship base favors Adult (1.7) and gives other ages
        /// 0.8, and the museum peaks for Young (1.85). Any other kind is neutral at 1.
        /// </summary>
        public static float Affinity(BuildingKind kind, GuestAge age)
        {
            switch (kind)
            {
                case BuildingKind.RadioTelescope: return age == GuestAge.Adult ? 1.25f : age == GuestAge.Young ? 1.05f : 1.45f;
                case BuildingKind.AirshipPort: return age == GuestAge.Adult ? 1.7f : age == GuestAge.Young ? 1.45f : 0.8f;
                case BuildingKind.DinosaurMuseum: return age == GuestAge.Adult ? 1.35f : age == GuestAge.Young ? 1.85f : 1.1f;
                default: return 1f;
            }
        }

        /// <summary>
        /// Returns space-separated keywords for search matching, or an empty string for other
        /// kinds.
        /// </summary>
        public static string SearchTerms(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.RadioTelescope: return "電波 望遠鏡 パラボラ 宇宙 アンテナ 研究 見学 科学";
                case BuildingKind.AirshipPort: return "飛行船 遊覧 基地 空 乗り物 係留";
                case BuildingKind.DinosaurMuseum: return "恐竜 博物館 化石 骨格 展示 学び";
                default: return "";
            }
        }

        /// <summary>
        /// The shared placement and staffing text goes in the third field. The fourth field joins
        /// the kind-specific build text with a common note on how usage and profit are decided.
        /// </summary>
        public static FacilityDescription Description(BuildingKind kind)
        {
            string name, purpose, build;
            switch (kind)
            {
                case BuildingKind.RadioTelescope:
                    name = "巨大アンテナの見学で売上";
                    purpose = "研究施設の見学客を受け入れます。高齢・就労世代の静かな散策先として選ばれやすく、街の魅力と見学料の売上を支えます。パラボラがゆっくり空を向きます。";
                    build = "見晴らし台や山の天文台と同じ散策の需要を分け合います。街の魅力への寄与も同系統で最大のものだけです。見学時間が長く、短い旅程では見送られます。";
                    break;
                case BuildingKind.AirshipPort:
                    name = "遊覧券を売る大きな空の名物";
                    purpose = "遊び目的の客に遊覧券を販売します。就労世代に特に好まれ、若年客も訪れます。営業月に利用客がいると、索を外して上昇し、周辺を遊覧して基地へ帰ります。画面の飛行は月の利用をまとめた代表演出です。街の交通客を増やすバス停とは別の、有料観光施設です。";
                    build = "恐竜博物館・競馬場・射的場などと遊びの需要を分け合います。運航原価と維持費が高く、客が少ない月は赤字になります。にぎやかさは近隣の静かな客室・施設へも影響します。";
                    break;
                case BuildingKind.DinosaurMuseum:
                    name = "恐竜展示で若年客を呼ぶ有料施設";
                    purpose = "大きな恐竜像と館内の骨格を見学する、遊び目的の施設です。若年客に好まれ、街の魅力と入館料の売上を支えます。旅館のサービスや調理能力は増やしません。";
                    build = "飛行船遊覧基地・競馬場・射的場などと遊びの需要を分け合います。見学に40分を使うため、遠い配置や短い旅程では見送られます。受入枠を増やすだけでは需要は増えません。";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind));
            }
            return new FacilityDescription(name, purpose,
                "1階の広い陸地へ建て、入口を玄関から続く街路につなぎます。維持費のほか、必要な店舗スタッフ補填が毎月かかります。旅館の従業員を配属する必要はありません。",
                build + " 来客の予算・残り時間・道の距離・受入枠で利用が決まり、利用料から原価と月の維持費を差し引きます。建てただけで利益や追加客を保証する施設ではありません。");
        }
    }
}
