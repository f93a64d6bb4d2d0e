/*
 * Supplies the descriptive text for each building kind and assembles the full details panel shown
 * on the facility screen. Every description has four strings: a summary, the effect, the placement
 * condition and the caution. Get checks a fixed chain of sources and returns the first one that
 * recognises the kind. Those sources are other classes' providers, entries written inline, the inn
 * dictionary, the town amenity rules and the town catalogue offer. Details calls Get and merges
 * those strings with live figures read from the save (upkeep, staff supplement, the current
 * month's days, ticket price and capacity) into titled rich-text sections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace DralaRo
{
    /// <summary>施設画面で実際に参照する説明のデータです。効果・使い方・注意点を一元管理します。</summary>
    public static class FacilityDescriptions
    {
        /// <summary>
        /// Fixed text for inn-side kinds and the path, stairs, street and bridge pieces, given in
        /// the order summary, effect, condition, caution. Get only looks here after several other
        /// sources have passed over the kind, so an entry here is ignored if one of those sources
        /// also claims that kind.
        /// </summary>
        static readonly Dictionary<BuildingKind,FacilityDescription> inn=new Dictionary<BuildingKind,FacilityDescription>
        {
            [BuildingKind.Path]=new FacilityDescription("旅館の施設をつなぐ通路","玄関と客室・厨房などをつなぎ、接続した施設を営業に使えるようにします。階段と合わせて上階にも経路を延ばせます。","同じ階で辺同士をつなぎます。地上は陸地、上階は下階の支えが必要です。","通路自体の売上はありません。旅館内は通路、屋外の通りは街路を使うと外観を整えられます。"),
            [BuildingKind.Room]=new FacilityDescription("基本の宿泊定員を増やす","宿泊できる人数を増やし、予約需要を受け入れる客室です。近くの庭や備品の方針で客室の評価を整えられます。",InnConnection,"客室だけ増やすと、調理・清掃・給仕・風呂が不足することがあります。需要が少なければ空室になり、維持費はかかります。"),
            [BuildingKind.Suite]=new FacilityDescription("宿泊定員と客室の質を上げる","宿泊定員を増やす上級客室。定員に占める上級和室の割合が増えるほど、宿泊売上の単価と客室の満足・採点が上がります。",InnConnection,"宿泊売上の上乗せは、全定員が上級和室のとき最大25%。基本客室より建設費・維持費が高く、需要と清掃の余裕も必要です。"),
            [BuildingKind.SingleRoom]=new FacilityDescription("小さな区画で一人旅を受け入れる","ベッド1台と机を備えた1人用客室。基本料金は通常客室の0.90倍です。",InnConnection,"1×2区画。清掃負担は1人泊あたり0.85倍。2人以上の組をこの部屋だけで受け入れることはできません。"),
            [BuildingKind.JapaneseWesternRoom]=new FacilityDescription("3人組が同じ客室に泊まれる","ベッド2台と畳に敷く布団1組を備えた3人用の和洋室。基本料金は通常客室の1.15倍です。",InnConnection,"3×2区画。清掃負担は1.20倍。4人家族には大部屋を、2人客の部屋数を増やす場合は和室も検討できます。"),
            [BuildingKind.OpenAirBathRoom]=new FacilityDescription("本館で専用露天風呂を楽しむ","2人用の客室と専用露天風呂。基本料金は通常客室の1.60倍です。","屋内通路につなぎます。下階の支えがあれば上階にも建設できます。この区画の上には建物を重ねられません。","この部屋の宿泊者だけ大浴場の負担から除きます。全体の浴場定員は増えません。清掃負担は1.65倍。3×2区画で離れよりコンパクトですが、庭と静けさによる離れの料金補正はありません。"),
            [BuildingKind.Lodge]=new FacilityDescription("2層を使って宿泊定員を増やす","上下2層をまとめて使う大きな客室です。少ない地上の面積に宿泊定員をまとめたいときに役立ちます。",InnConnection,"定員は上下階の合計です。上の階も占有します。宿泊が増えると料理・清掃・食事・入浴の負担も増えます。"),
            [BuildingKind.DetachedRoom]=new FacilityDescription("庭と静けさを活かす独立客室","2人用の平屋客室。基本料金は通常客室の1.35倍。近くの庭で最大0.15倍分上がり、騒がしい施設が近いと最大0.20倍分下がります。","1階の陸地に置き、玄関から通路や街路を接続します。本館とは別の屋根を持ち、上には増築できません。","1人泊当たりの清掃負担は通常の1.4倍です。広い敷地と維持費が必要で、予約需要が足りなければ空室になります。"),
            [BuildingKind.DetachedBathRoom]=new FacilityDescription("専用露天風呂で高単価の滞在を支える","2人用の離れに専用露天風呂。基本料金は通常客室の1.75倍で、庭と周辺の騒音の補正も受けます。","1階の陸地に玄関からの経路をつなぎます。独立した平屋で、上には増築できません。","この部屋の宿泊者だけ大浴場の必要人数から除きます。全体の浴場定員は増えません。清掃負担は1.9倍、光熱・維持費も高めです。"),
            [BuildingKind.Racecourse]=new FacilityDescription("山奥の大観戦施設と、月1回の単勝","10×7区画を使う大きな競馬場。接続すると、競馬場を目当てにした日帰り客が増えます。本作の追加客は就労世代男性です。観戦料は温泉街売上に計上し、馬と騎手のレースを眺められます。","1階の平地へ配置し、入口を玄関から続く通路や街路につなぎます。建てた施設を選び『レース・馬券』から参加します。","基準建設費2500万円・月維持45万円。客不足なら赤字になります。集客とは別に、施設の混雑・運営負担・近隣の飲酒で治安への負担が増え、トラブル対応費と満足度の低下が発生します。近くの交番と入口間の道をつなぐと抑えられます。治安25以下では月末に近隣施設が火災で休業する危険もあります。消防団の詰所でリスクを抑え、被災した施設は修繕で再開できます。騒音は周囲の静かな客室にも影響します。馬券は温泉街全体で月1回、単勝6頭・1万/5万/10万円。馬券収支は観戦売上と別に表示します。"),
            [BuildingKind.FamilyRoom]=new FacilityDescription("4人分を受け入れる広い和室","1室4人分の布団を備える客室。1人当たりの基本料金は通常客室の0.85倍です。",InnConnection,"1人泊当たりの清掃負担は通常の1.15倍。人数が増えるので厨房・食事処・大浴場にも余裕が必要です。"),
            [BuildingKind.Kitchen]=new FacilityDescription("宿泊客の調理能力を増やす","旅館の調理設備の枠を増やします。料理の提供不足による満足度や料理部門の減点を抑えるための施設です。",InnConnection+" 料理担当を配置してください。","調理能力は設備と料理担当の両方で決まります。担当が不足していると、厨房を増やすだけでは改善しません。"),
            [BuildingKind.Dining]=new FacilityDescription("宿泊客の食事能力を増やす","旅館で食事を受け入れる枠を増やし、食事処の混雑による満足・料理評価の低下を抑えます。",InnConnection,"調理には厨房と料理担当、配膳には給仕担当の余裕も必要です。街の飲食店とは別に計算します。"),
            [BuildingKind.Bath]=new FacilityDescription("旅館の入浴枠を増やす","宿泊客向けの入浴能力を増やします。入浴の混雑を減らし、満足度と温泉部門の評価を支えます。",InnConnection,"宿泊客が増えるほど混雑しやすくなります。街の共同浴場の受入枠とは別に計算します。"),
            [BuildingKind.OpenBath]=new FacilityDescription("入浴・宿泊需要・温泉評価を支える","旅館の入浴枠に加え、宿泊需要への上乗せがあります。最初の1軒は満足度と品評会の温泉評価にも加点されます。","1階の陸地に配置し、玄関からつながる通路を接続します。","宿泊需要への上乗せは2軒分まで。満足・温泉評価の固有加点は1軒分です。入浴の受入枠は建てた数に応じて増えます。"),
            [BuildingKind.Shop]=new FacilityDescription("宿泊客の買物で追加売上","宿泊客の買物から、宿泊料に加えて売上を得ます。宿泊人数・満足度・給仕の余裕が購買に影響します。",InnConnection,"売上能力は2軒で上限、宿泊需要への上乗せは1軒分まで。売上に応じた仕入れ・消耗品もかかります。街の土産店とは別枠です。"),
            [BuildingKind.StaffRoom]=new FacilityDescription("従業員の疲労をためにくくする","休憩環境を追加します。全従業員分の休憩枠を確保すると、働いている従業員の疲労の増え方を抑えられます。",InnConnection,"休養担当にする操作と組み合わせて疲労を管理します。品評会の接客への加点は最初の1室分。休憩枠は室数に応じて増えます。"),
            [BuildingKind.Laundry]=new FacilityDescription("清掃担当の処理能力を25%増やす","清掃担当の処理能力を25%上げ、客室清掃の不足による満足・客室評価の低下を抑えます。",InnConnection+" 清掃担当が必要です。","効果は接続された1室で有効になります。複数建てても25%の倍率は重複しません。街のコインランドリーとは役割が異なります。"),
            [BuildingKind.Training]=new FacilityDescription("研修で担当能力を育てる","従業員画面の研修設定を使えるようにします。営業した月末に、働いている従業員の担当分野の能力を育てます。",InnConnection+" 従業員画面で通常研修か集中研修を選びます。","建てただけでは能力は伸びません。通常研修は月末に+1、集中研修は+2、能力の上限は95です。別途研修費がかかり、研修室の数では効果は重複しません。"),
            [BuildingKind.Office]=new FacilityDescription("採用・人員配置・宣伝などの事務を行う","従業員の担当変更、募集条件、採用、福利厚生と、宣伝・研修の設定を使えるようにします。建設・接続後は、通常の経営メニューから操作できます。",InnConnection+" 上階も階段と通路が玄関につながれば利用できます。","売上や処理能力への直接加算はありません。帳簿や営業実績の閲覧、通常の営業は事務室がなくても続けられます。未接続・撤去後は新しい事務設定を変更できませんが、既存の契約・方針は維持されます。"),
            [BuildingKind.Stairs]=new FacilityDescription("上下の階の通路を接続","この階とすぐ上の階に経路をつなぎ、上階の施設を営業に使えるようにします。","下側の上がり口に、玄関から到達できる通路をつないでから建設します。回転キーで90度ずつ4方向へ回せます。","上側の降り口から上階の通路を延ばします。側面には接続できません。階段は2層分を占有し、上階には下階の支えも必要です。"),
            [BuildingKind.Street]=new FacilityDescription("温泉街の施設をつなぐ道","玄関から街の店舗・外湯・公共施設へ客が歩く経路をつくります。接続と距離が施設の利用に影響します。","地上の陸地に辺同士をつないで延ばします。地形に沿って配置でき、水上には木の橋を使います。","道自体の売上はありません。遠回りは客の時間と歩ける距離を使い、店が近くても回遊しにくくなることがあります。"),
            [BuildingKind.Bridge]=new FacilityDescription("川や湖の上に歩行経路をつくる","水面を埋めずに対岸へ経路を延ばし、川の向こうの店や施設まで客が歩けるようにします。","水面にかかる区画に同じ向きで並べ、橋の両端を街路へ接続します。回転で橋の方向を変えます。","通行できるのは橋の長手方向です。欄干の側面から道や店へは接続できません。陸地の道には街路を使います。")
        };

        /// <summary>
        /// Shared condition text for inn-interior facilities. Because it is const, the inn
        /// initializer above can use it even though it is declared later; a static readonly field
        /// declared here would still be null when that initializer ran.
        /// </summary>
        const string InnConnection="玄関から、同じ階の通路を施設の辺につなぎます。上階は下階の支えと階段も必要です。";
        /// <summary>
        /// Condition text for outdoor town facilities; the catalogue-offer branch of Get prefixes
        /// it to a staffing note.
        /// </summary>
        const string TownConnection="1階の陸地に配置し、玄関からつながる屋外の街路を入口に接続します。近い施設ほど往復しやすくなります。";


        public static bool HasDescription(BuildingKind kind)
        {
            // True for the kinds listed explicitly, kinds claimed by the three registries checked
            // here, kinds with an inn dictionary entry, landscape or utility amenities, and
            // anything with a catalogue offer.
            return kind==BuildingKind.StaffDormitory
                || SpecialInfrastructure.IsNew(kind)
                || SpecialFacilities.IsNew(kind)
                || InnExpansion.IsNew(kind)
                || kind==BuildingKind.SolarArray
                || kind==BuildingKind.MotorRoad
                || inn.ContainsKey(kind)
                || TownAmenities.IsLandscape(kind)
                || TownAmenities.IsUtility(kind)
                || FacilityCatalogue.Offer(kind)!=null;
        }

        public static string Summary(BuildingKind kind)
        {
            // Goes through Get, so for kinds whose text is written inline in Get a new description
            // object is built on every call just to read the summary.
            var d=Get(kind); return d.summary;
        }

        public static FacilityDescription Get(BuildingKind kind)
        {
            // The order of these checks sets precedence: the first source that recognises the kind
            // supplies all four strings. Moving a check changes which text wins for a kind that
            // more than one source claims.
            if(SpecialInfrastructure.IsNew(kind))return SpecialInfrastructure.Description(kind);
            if(SpecialFacilities.IsNew(kind))return SpecialFacilities.Description(kind);
            if(InnExpansion.IsNew(kind))return InnExpansion.Description(kind);
            if(GuestFacilities.IsNew(kind))return GuestFacilities.Description(kind);
            // The solar array, watermill soba shop and motor road entries are built inline and
            // allocated anew on each call rather than stored in the dictionary.
            if(kind==BuildingKind.SolarArray)return new FacilityDescription("景観を犠牲に設備の維持費を削減",
                "道に接続して稼働すると、旅館と街の設備維持費に含まれる電力相当部分を1基で35%、2基以上で50%削減します。維持費全額を半減する設備ではありません。",
                "1階の陸地6×4区画へ置き、玄関へ続く道に接続します。売上・観光客・宿泊定員は増えません。",
                "パネル自身・通路・階段・景観設備、別計上の水道光熱費、人件費は削減対象外。建設費300万円、基準月維持1.5万円のほか修繕・償却・固定資産税がかかります。建っている限り街の魅力は1基-4（最大-16）。8区画以内の客室は近いほど宿泊満足が下がります。未接続でも景観と費用の負担は残り、複数基の削減率は加算しません。月末の経費明細に実際の削減額を表示します。");
            if(kind==BuildingKind.WatermillSoba)return new FacilityDescription("水車とそばを楽しむ川岸の飲食店",
                "水車で製粉したそばを提供する、街の小さな名物店です。就労世代・高齢客が比較的好み、飲食の売上と街の魅力を支えます。旅館の調理・食事能力とは別枠です。",
                "1階の3×2区画へ配置。店の2×2区画は陸地、水車側1×2区画は岸へ張り出し、羽根の下を自然水面に合わせます。Rで4方向へ回転し、建物の手前側の入口を玄関から続く街路につなぎます。水車側からは入れません。",
                "そば処などと飲食の需要を分け合います。遠い店には道沿いのベンチや足湯で休憩を整えましょう。受入人数が少なく、距離・予算・利用時間によっては見送られます。利用ごとの原価と維持費のほか、営業スタッフ補填がかかります。水車は製粉用で、発電や電力費の軽減はありません。川や湖を埋め立てる施設ではありません。");
            if (OddFacilities.IsNew(kind)) return OddFacilities.Description(kind);
            if(kind==BuildingKind.MotorRoad)return new FacilityDescription("バス・車と歩行者が通れる道路を整備",
                "営業3か月・宿泊と日帰りの延べ来訪1,000人で道路整備が解放されます。認可後は入口道が車道になり、そこからバス停・駐車場へ延ばすと新しい交通客を迎えられます。",
                "1階で空き区画に敷くか、既存の屋外石畳を舗装します。水面は同じ道具でコンクリート道路橋になります。旅館の通路・木の歩道橋・階段には車は通れません。",
                "同種の停留所や駐車場を増やしても来訪を単純に倍増させません。経路が切れると新しい車両来訪が止まります。道自体の利用料はなく、建設費・維持費が必要です。既存石畳の舗装も車道の建設費を支払います。");
            // The dictionary is consulted only after all the registry checks and the inline
            // entries above it.
            FacilityDescription found; if(inn.TryGetValue(kind,out found))return found;
            // The police box and fire depot entries both describe the same distance bands
            // (strongest within 4 tiles of road, none from 14) and the same 80% cap.
            if(kind==BuildingKind.PoliceBox)return new FacilityDescription("トラブルと対応費を抑える交番","接続した近くの交番が、競馬場の混雑・運営負担や近隣飲酒によるトラブルを減らし、対応費と満足度の低下を抑えます。従来の、街の魅力への『安心』支援+1もあります。",
                "1階の陸地に置き、入口を玄関につながる通路や街路へ接続します。競馬場との効果は、直線距離でなく入口間の道の距離で判定。4区画以内が最も強く、14区画以上では治安効果がありません。","トラブル抑制は最大80%。同じ場所に届く複数交番の効果は加算しません。未接続や遠方の交番は治安対策になりません。『安心+1』は診療所・消防団の詰所と同系統で重複せず、治安効果とは別です。売上はなく、毎月の維持費がかかります。");
            if(kind==BuildingKind.FireDepot)return new FacilityDescription("火災に備える消防団の詰所","極端に治安が悪い月の火災リスクを抑えます。交番はトラブル、消防は火災への備えとして別に働きます。街の魅力への『安心』支援+1もあります。","1階の陸地へ建て、入口を玄関につながる通路や街路に接続します。被害候補との入口間の道が4区画以内で最も強く、14区画以上は火災抑制が届きません。","抑制は最大80%。複数の消防詰所の効果は加算しません。治安25以下の月は最大1軒が月末に被災し、翌月から休業することがあります。被災施設を選択し、計画中に修繕費を支払うと再開できます。消防だけで治安そのものは改善しません。");
            if(kind==BuildingKind.TownLender)return new FacilityDescription("街に運転資金の借入窓口を開く","申込時の街・料金から計算した当月売上の2倍まで、金額を指定できます。残高に月利1%、今月から6か月で自動返済します。","1階に建設し、街路につないで施設の融資窓口を開きます。","元金の返済は資金収支、利息は費用として記録。接続して営業する店があると観光客の街歩き予算は20%増え、飲食・買物の追加注文が発生します。治安は15低下。複数店の効果は重複せず、撤去後も返済は続きます。");
            // The staff dormitory's text comes from WelfareFacility rather than being written
            // here.
            if(kind==BuildingKind.StaffDormitory)return WelfareFacility.Description;
            if(kind==BuildingKind.TravelAgency)return new FacilityDescription("社員旅行補助を利用可能にする","街路に接続すると、従業員メニューの福利厚生で社員旅行補助を実施できます。費用をかけて採用の待遇評価と疲労回復を支えます。案内・交通の街歩き支援も+1です。",
                "1階の陸地に配置し、玄関からつながる屋外の街路を入口に接続します。近い施設ほど往復しやすくなります。 福利厚生画面で社員旅行補助をオンにします。","施設自体に売上はありません。旅行補助は在籍人数に応じた月平均費用を別途計上します。複数建てても福利厚生の効果は重複しません。");
            // Landscape kinds that also count as rest stops get an extra sentence appended to the
            // effect, condition and caution. A rest stop also gets its own summary; otherwise the
            // other three strings are the same for every landscape kind.
            if(TownAmenities.IsLandscape(kind)){bool rest=GuestSegments.IsRest(kind);
                return new FacilityDescription(rest?"景観と途中の休憩を追加":"客室・通りの景観を改善",
                    "近くの客室の景観を良くし、宿泊満足や品評会の客室・景観評価を支えます。地上の道の近くでは街の魅力の支援にもなります。"+(rest?" 途中の休憩地点として、客が歩き続けられる距離を回復できます。":""),
                    "景観の効果に通路接続は不要です。客室の中心から4区画未満に置きます。街への支援は玄関につながる地上の道の近くに配置してください。"+(rest?" 休憩に使うには、玄関から歩ける道に接続します。":""),
                    "直接の売上はありません。景観の寄与は客室ごとに合計3まで、品評会の近隣景観は合計2まで。街全体への景観支援も最大3です。"+(rest?" 休憩には客の滞在時間を使います。":""));}

            if(TownAmenities.IsUtility(kind)){
                string label=TownAmenities.UtilityLabel(kind);
                // Collects the names of every defined utility kind in the same group as this one,
                // including this kind itself. Those names are joined with "・" in the caution to
                // show which facilities share the +1 cap.
                var same=StudyRules.Definitions.Where(d=>TownAmenities.IsUtility(d.kind)&&TownAmenities.UtilityGroup(d.kind)==TownAmenities.UtilityGroup(kind)).Select(d=>d.name);
                bool rest=GuestSegments.IsRest(kind);
                // A rest-stop utility replaces the "+1 support" summary with a transit-and-rest
                // one, but its effect text still states the +1.
                return new FacilityDescription(rest?"案内・交通の支援と途中休憩":label+"の支援 +1",
                    "街の魅力へ「"+label+"」の支援を+1します。街の魅力は日帰り客や宿泊需要を支えます。"+(rest?" 待合ベンチは途中の休憩地点にもなり、連続して歩ける距離を回復できます。":""),
                    "1階の陸地に配置し、玄関からつながる屋外の街路を入口に接続します。近い施設ほど往復しやすくなります。 外湯や店など、街の立寄り先と組み合わせて整備します。",
                    "売上はなく、毎月の維持費がかかります。同系統の支援は合計+1まで。\n同じ系統："+string.Join("・",same)+"。"+(rest?" 休憩には客の滞在時間を使います。":""));}
            // Catalogue offers are described generically from the offer's group, price and
            // guest-segment flags, so no per-kind text is needed.
            TownOffer offer=FacilityCatalogue.Offer(kind);
            if(offer!=null)
            {
                string title,body;
                // The title and body are picked by group: public bath, tea house, souvenir,
                // shooting gallery, or the sightseeing fallback. Only the fallback distinguishes
                // free from paid offers.
                if(offer.group==BuildingKind.PublicBath){title="街歩きの入浴と売上を追加";body="日帰り客・宿泊客が街歩きで利用する外湯です。利用料の売上と街の魅力を支え、利用された外湯の種類は品評会の温泉評価にも関わります。旅館の入浴能力とは別枠です。";}
                else if(offer.group==BuildingKind.TeaHouse){title="街歩きの飲食と売上を追加";body="街歩き中の飲食の行き先を追加し、利用料の売上と街の魅力を支えます。利用された飲食店の種類は品評会の料理評価にも関わります。旅館の調理・食事能力とは別枠です。";}
                else if(offer.group==BuildingKind.Souvenir){title="街歩きの買物・用事で売上";body="買物や貸出・用事の行き先を追加し、利用料の売上と街の魅力を支えます。土産店などと買物の需要を分け合います。";}
                else if(offer.group==BuildingKind.ShootingGallery){title="街歩きの遊びと売上を追加";body="遊び目的の客が立ち寄る有料の施設です。飲食・温泉とは別の目的を受け入れ、街の魅力や回遊を支えます。";}
                else{title=offer.price==0?"無料の散策先で街の魅力を支える":"有料の散策先で街の魅力を支える";body="散策や景色を楽しむ立寄り先を追加し、街の魅力と回遊を支えます。街の魅力が上がると、日帰り客や旅館の宿泊需要にもつながります。";}
                // A rest-stop flag replaces the title only when the offer is free; a paid rest
                // stop keeps its group title but still gains the body sentence.
                if(GuestSegments.IsRest(kind)){title=offer.price==0?"無料の立寄り・途中休憩を追加":title;body+=" 途中の休憩地点として、客が歩き続けられる距離も回復できます。";}
                string operation="来客数は有限です。同じ目的の施設は需要を分け合い、街の魅力は同系統で最も有利な施設の分が使われます。距離・予算・利用時間・混雑により見送られることがあります。";
                // The price decides the cost sentence: free offers mention per-use cost and upkeep
                // only, while paid offers add the staff supplement and the chance of running at a
                // loss.
                operation+=offer.price==0?" 利用料収入はなく、利用ごとの費用と維持費が発生します。":" 利用ごとの原価・維持費・営業スタッフ補填がかかるため、来客があっても赤字になる場合があります。";
                // Gender-split baths explain the women/men reception split. Other
                // public-bath-group offers instead say they take guests without splitting, and
                // non-bath offers get neither sentence.
                if(GuestSegments.GenderBath(kind))operation+=" 男女別の受付枠は営業方針で配分します。片側が満員だと、全体に空きがあっても入れない客が出ます。";
                else if(offer.group==BuildingKind.PublicBath)operation+=" この外湯は男女別の受付枠に分けずに受け入れます。";
                // Any positive noise value adds the warning; the size of the value does not change
                // the text.
                if(GuestSegments.Noise(kind)>0f)operation+=" にぎやかさが近隣の施設にも伝わり、静かに過ごしたい客には避けられることがあります。";
                // Every catalogue offer shares the same condition: the town connection text plus a
                // note that staff are assigned automatically.
                return new FacilityDescription(title,body,TownConnection+" 街の人員は自動手配され、旅館の担当者を配属する必要はありません。有料施設の営業スタッフ補填は維持費と別計上です。",operation);
            }
            // Fallback for kinds no source recognises: the definition's own detail text with the
            // inn connection condition.
            return new FacilityDescription("施設の用途を確認",StudyRules.Def(kind).detail,InnConnection,"毎月の維持費がかかります。");
        }

        public static string Details(StudySave save, BuildingKind kind)
        {
            // Combines Get's strings with figures from the save into sections appended to one
            // builder in a fixed order: road or transit notes, monthly cost, effect, capacity
            // guide, conditions, cautions.
            FacilityDescription d=Get(kind); var def=StudyRules.Def(kind); var sb=new StringBuilder();
            // Skips null or empty bodies, so optional sections vanish entirely. It puts a blank
            // line only between sections and bolds each title with a <b> tag.
            void Section(string title,string body){if(string.IsNullOrEmpty(body))return;if(sb.Length>0)sb.Append("\n\n");sb.Append("<b>").Append(title).Append("</b>\n").Append(body);}
            if(kind==BuildingKind.MotorRoad)Section("道路整備の認可",RoadTransportRules.Requirement(save));
            if(kind==BuildingKind.BusShelter||kind==BuildingKind.ParkingLot)Section("交通客の来訪",RoadTransportRules.Current(save).unlocked?"入口道から続く車道へ接続すると、バス/自家用車の追加客がここから街歩きします。人が歩ける石畳だけでは車は来ません。":"道路整備の認可後、車道へ接続するとバス/車が来ます。認可前も従来の支援・休憩効果と維持費は続きます。");
            // A kind counts as paid when its catalogue offer has a positive price or
            // GuestFacilities claims it. The null-conditional comparison yields false when there
            // is no offer.
            long upkeep=JapanEconomy.Upkeep(save,kind),staff=FinanceRules.TownStaffSupplement(save,kind);bool paid=FacilityCatalogue.Offer(kind)?.price>0||GuestFacilities.IsNew(kind);
            string cost="維持 "+StudyRules.Money(upkeep)+" / 月";
            if(paid){
                // The buffet restaurant shows its staff supplement as a range. The low end comes
                // from the supplement called with no extra inputs and zero, and the high end is
                // the normal supplement; its total is labelled as a maximum.
                if(kind==BuildingKind.BuffetRestaurant)cost+="\nスタッフ補填 "+StudyRules.Money(FinanceRules.TownStaffSupplement(save,kind,null,0))+"〜"+StudyRules.Money(staff)+" / 月（利用人数に応じて手配）\n最大合計 "+StudyRules.Money(FinanceRules.FacilityMonthlyCost(save,kind,true))+" / 月";
                else cost+="\nスタッフ補填 "+StudyRules.Money(staff)+" / 月\n合計 "+StudyRules.Money(FinanceRules.FacilityMonthlyCost(save,kind,true))+" / 月";
            }
            // The note about no supplement while unconnected or closed by fire is added only for
            // paid kinds, matching the paid-only supplement lines above.
            cost+="\n原価・旅館の給与・共通費・税等は別です。"; if(paid)cost+=" 未接続・火災休業中はスタッフ補填がかかりません。";
            Section(paid?"月の施設費（接続・営業時）":"月の施設費",cost);
            Section("効果",d.effect);
            // 施設画面の能力値は、宣伝ではなく『現在の月と日数』を反映します。
            var range=new StringBuilder();
            // Clamps the month into 0 to MonthLimit-1 so Days and Capacity always get a valid
            // month index, even for a save at or past its limit.
            int month=UnityEngine.Mathf.Clamp(save.month,0,StudyRules.MonthLimit(save)-1);
            int days=StudyRules.Days(month);
            // For example, 2 beds in a 30-day month reads "2 people / day (up to 60
            // guest-nights)". Entries in this builder are appended without separators, so each
            // kind is expected to match only one of these lines.
            if(def.beds>0)range.Append("宿泊定員："+def.beds+"人 / 日（"+days+"日なら最大"+(def.beds*days)+"人泊）");
            if(kind==BuildingKind.Kitchen)range.Append("調理設備：12人分 / 日。料理担当の能力と比べ、小さい方が実際の能力になります。");
            if(kind==BuildingKind.Dining)range.Append("食事の受入枠：8人分 / 日");
            if(kind==BuildingKind.Bath)range.Append("旅館の入浴枠：8人分 / 日");
            if(kind==BuildingKind.OpenBath)range.Append("旅館の入浴枠：12人分 / 日。宿泊需要への上乗せは1軒につき+10%、2軒分まで。");
            if(kind==BuildingKind.StaffRoom)range.Append("休憩環境：従業員4人分 / 室");
            if(TownAmenities.IsLandscape(kind))range.Append(string.Format("景観への寄与：{0:0.#}（周辺の寄与を合算し、上限まで反映）",TownAmenities.GardenWeight(kind)));
            var town=FacilityCatalogue.Offer(kind);
            // Price and per-use cost come from the current economy, and capacity from the clamped
            // month. A price of zero prints as free instead of a money amount.
            if(town!=null){var eco=JapanEconomy.Current(save);int price=JapanEconomy.Ticket(save,eco,kind),cap=TownEconomy.Capacity(kind,month);
                range.Append(string.Format("利用料：{0} / 回\n今月の受入枠：{1:#,0}回 / {2}日\n通常の利用：{3}分 / 回\n利用ごとの原価：{4} / 回\n集客の基礎魅力：{5}（距離・同系統の施設で変動）",
                    price==0?"無料":StudyRules.Money(price),cap,days,town.minutes,StudyRules.Money(JapanEconomy.TownCost(save,eco,kind,town.variableCost)),town.appeal));
                // Indices 0 to 2 follow Young, Adult, Senior, and AgeNames must use the same order
                // for the labels to match.
                var pref=new float[]{GuestSegments.Affinity(kind,GuestAge.Young),GuestSegments.Affinity(kind,GuestAge.Adult),GuestSegments.Affinity(kind,GuestAge.Senior)};
                // Listed only if the spread between highest and lowest affinity exceeds 0.05. The
                // ages within 0.01 of the highest are named: for 0.9, 1.0, 1.0 the spread is 0.1,
                // so the adult and senior names appear.
                if(pref.Max()-pref.Min()>0.05f)range.Append("\n施設の好み："+string.Join("・",Enumerable.Range(0,3).Where(i=>UnityEngine.Mathf.Abs(pref[i]-pref.Max())<.01f).Select(i=>GuestSegments.AgeNames[i]))+"が比較的好む傾向");
                // The men's share is derived as 100 minus the women's share, so the two always sum
                // to 100.
                if(GuestSegments.GenderBath(kind))range.Append("\n受付枠の配分："+"女性"+GuestSegments.WomenShare(save)+"%・男性"+(100-GuestSegments.WomenShare(save))+"%");}
            // The range section disappears when nothing was appended, for example for a kind
            // without beds that is none of the listed facilities.
            Section(town!=null?"今月の営業目安":"能力の目安",range.ToString());
            Section("使える条件",d.condition);
            // The upkeep note is always appended, so the caution section appears even when the
            // caution text is empty.
            Section("気をつけること",d.caution+"\n未利用・未接続でも維持費は発生します。");
            return sb.ToString();
        }
    }
}
