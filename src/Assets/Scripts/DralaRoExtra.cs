/*
 * Holds fixed game data and calculations: a table of short two-speaker reactions keyed by building
 * kind, serializable shapes for a content-pack manifest, and a monthly economy model. The economy
 * model picks a Profile by the difficulty's integer value. Evaluate then combines that profile's
 * base multipliers with six-month cycle tables and compound yearly growth to fill an
 * EconomySnapshot for a month index in 0..35. Description builds setup text for a chosen era and
 * difficulty from the same profile and from the initial funds table.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
namespace DralaRo {
  /// <summary>
  /// Lookup table only: ByKind maps a building kind to the lines shown for it. Most kinds have one
  /// line; some have a short two-line exchange, played in array order. A kind absent from the table
  /// throws KeyNotFoundException on the indexer but returns false from TryGetValue.
  /// </summary>
  internal static class ConstructionReactions {
    /// <summary>
    /// Builds a Line for the first fixed speaker with Smile as the default face, so entries pass a
    /// face only when they want another expression.
    /// </summary>
    static Line N(string text, ReportExpression face = ReportExpression.Smile) => new Line("夏希",text,face);
    /// <summary>
    /// Same as N but for the second speaker, defaulting to Normal; changing either default changes
    /// the expression of each entry that omits one.
    /// </summary>
    static Line K(string text, ReportExpression face = ReportExpression.Normal) => new Line("琴音",text,face);
    /// <summary>
    /// Immutable value of speaker, text and expression; the readonly fields are set only through
    /// the constructor.
    /// </summary>
    internal readonly struct Line { internal readonly string Speaker; internal readonly string Text; internal readonly ReportExpression Face; internal Line(string speaker,string text,ReportExpression face){Speaker=speaker;Text=text;Face=face;} }
    /// <summary>
    /// The index-initializer syntax assigns through the dictionary's setter, so a repeated key here
    /// would silently overwrite the earlier entry rather than throw.
    /// </summary>
    internal static readonly Dictionary<BuildingKind,Line[]> ByKind = new Dictionary<BuildingKind,Line[]>{
      [BuildingKind.Room]=new[]{N("畳の匂い、廊下までしてる。今夜ここに泊まる人、いいなあ。")},
      [BuildingKind.Suite]=new[]{K("座布団、ふかふかですね。座ったら立つ言い訳が要りそう。")},
      [BuildingKind.Kitchen]=new[]{N("二人で包丁持っても肘が当たらない！　琴音、そこでちょっと切る真似して。"),K("夏希、私のほうへ寄ってきてるわよ。")},
      [BuildingKind.Dining]=new[]{N("あの窓際、朝ごはんのとき絶対取り合いよ。")},
      [BuildingKind.Bath]=new[]{N("桶の音、いい響き。誰もいないうちにもう一回鳴らしていい？")},
      [BuildingKind.OpenBath]=new[]{K("雨の日も入ってみたいですね。水面に落ちる雨粒を見ながら。")},
      [BuildingKind.Shop]=new[]{N("自分の宿の名前がついたお土産って、ちょっと買いたくならない？")},
      [BuildingKind.StaffRoom]=new[]{N("やっと、お昼のおにぎりを座って食べられるわ。")},
      [BuildingKind.Garden]=new[]{K("この角度だと、窓の枠がそのまま額縁になりますね。")},
      [BuildingKind.Laundry]=new[]{N("ここで洗えるの？　あの濡れたシーツ、向こうまで運ばなくていいんだ……！")},
      [BuildingKind.Training]=new[]{N("私がお客さんね。すみません、お風呂はどちらですか？"),K("夏希、お客さまのほうが先に頭を下げてるわよ。")},
      [BuildingKind.Stairs]=new[]{N("荷物持って上がる前に、段数だけ覚えとこ。")},
      [BuildingKind.TeaHouse]=new[]{K("味見も仕事のうち。そうでしょう、夏希？",ReportExpression.Smile),N("……それ、今から私が言おうとしてたのに。",ReportExpression.Shy)},
      [BuildingKind.PublicBath]=new[]{K("今度、うちの洗面器を持ってきます。祖父の名前がまだ書いてあるんですよ。")},
      [BuildingKind.Souvenir]=new[]{K("贈り物を選ぶふりをして、自分用を選んでしまいそう。")},
      [BuildingKind.Footbath]=new[]{N("……あ、これ、仕事帰りに寄れるじゃん。明日からタオル持ってこよ。")},
      [BuildingKind.ViewDeck]=new[]{K("実家の屋根、ここから見えるかしら。")},
      [BuildingKind.Bridge]=new[]{N("向こう岸って、渡って振り返ると全然違う町みたいね。")},
      [BuildingKind.PrivateBathhouse]=new[]{K("「ごゆっくり」って言われたら、本当にぎりぎりまで出てこない自信があります。")},
      [BuildingKind.SaunaHouse]=new[]{N("砂時計見てると意地になるのよね……今日は無理しないわよ。")},
      [BuildingKind.StoneBathhouse]=new[]{K("湯船から眺める庭って、立って見るときよりずっと広く感じますね。")},
      [BuildingKind.SteamBathhouse]=new[]{N("暖簾くぐったら、前髪が一瞬で元に戻りそう。")},
      [BuildingKind.SobaShop]=new[]{K("父はそば湯をいただくまでが昼ごはんなんです。ここ、教えておきますね。")},
      [BuildingKind.RamenShop]=new[]{N("夜にこの前を通って、まっすぐ帰れる気がしない。")},
      [BuildingKind.ManjuShop]=new[]{N("蒸したて一個ください。包まなくていいわ、ここで食べるから！")},
      [BuildingKind.CoffeeShop]=new[]{K("豆を挽く音がする店、つい足が止まるんですよね。")},
      [BuildingKind.Izakaya]=new[]{N("お疲れさまって言う場所、今日からここになりそうね。")},
      [BuildingKind.SteamRestaurant]=new[]{N("蓋を開ける役、私やっていい？　あの瞬間が一番好き。")},
      [BuildingKind.CraftShop]=new[]{K("同じ形でも、手に取ると一つずつ重さが違うんですね。")},
      [BuildingKind.ProduceShop]=new[]{N("曲がってるキュウリ、私そっちがいい。冷やして丸かじりしよ。")},
      [BuildingKind.YukataRental]=new[]{K("夏希、この柄、肩に当ててみて。うん、やっぱりこっち。"),N("やっぱりって、いつから私の選んでたのよ。")},
      [BuildingKind.ShootingGallery]=new[]{N("あの奥のやつ、落ちると思う？　……一回だけ。一回だけよ。")},
      [BuildingKind.SmartballHall]=new[]{K("玉がころころ戻ってくる音、表の通りまで聞こえそう。")},
      [BuildingKind.PotteryStudio]=new[]{N("湯呑みのつもりが小鉢になったら、小鉢を作ったことにすればいいのよ。")},
      [BuildingKind.MangaLibrary]=new[]{N("休憩終わる二分前に次の巻を開くのだけは、やめとこ……。")},
      [BuildingKind.Observatory]=new[]{K("この町の夜の暗さを、自慢する日が来るとは思いませんでした。")},
      [BuildingKind.FishingPond]=new[]{N("浮きが沈むとこだけ見ようと思って、ずっとここにいそう。")},
      [BuildingKind.RestPavilion]=new[]{K("お弁当、雨が降ってもここで広げられますね。")},
      [BuildingKind.MapleTree]=new[]{K("秋に同じ場所から写真を撮りたいです。立つ位置、覚えておこう。")},
      [BuildingKind.CherryTree]=new[]{N("一番に咲いた枝を見つけた人が、お花見の日を決めるってどう？")},
      [BuildingKind.WillowTree]=new[]{K("風が吹いたの、枝の先を見るとすぐ分かりますね。")},
      [BuildingKind.BambooGrove]=new[]{K("葉っぱの音だけで、少し涼しくなった気がします。")},
      [BuildingKind.Flowerbed]=new[]{N("毎朝ひとつずつ咲いたら、出勤の楽しみが増えるわね。")},
      [BuildingKind.RockGarden]=new[]{N("この砂の線、後ろ向きに引くのね。最後どこから出るのかと思った。")},
      [BuildingKind.PondGarden]=new[]{K("水面にも庭がもう一つ。風がやむのを待って写真を撮りましょう。")},
      [BuildingKind.StoneLantern]=new[]{K("夕方、ここに明かりが入るところを見てみたいです。")},
      [BuildingKind.GardenBench]=new[]{N("ちょっと座ってみて。……ね、立つの面倒になるでしょ。")},
      [BuildingKind.ConvenienceStore]=new[]{N("夜中に歯ブラシを忘れたって言われても、これで案内できる！")},
      [BuildingKind.PoliceBox]=new[]{N("落とし物、これで私が全部預からなくて済むわ。")},
      [BuildingKind.PublicToilet]=new[]{K("道を聞かれるたびに旅館までご案内してたんです。ここなら近いですね。")},
      [BuildingKind.TouristInfo]=new[]{K("手描きの地図、置かせてもらえます？　近道は私が書きます。")},
      [BuildingKind.PostOffice]=new[]{K("ここから自分宛てに絵はがきを出したら、どんな消印がつくかしら。")},
      [BuildingKind.Clinic]=new[]{N("具合が悪いって言われたら、まずここを案内できる。覚えとこ。",ReportExpression.Serious)},
      [BuildingKind.FireDepot]=new[]{N("夜回りの帰りに明かりが見えたら、ちょっとほっとしそう。")},
      [BuildingKind.BusShelter]=new[]{K("雨の日に、時刻表を見るたび傘を傾けなくて済みますね。")},
      [BuildingKind.ParkingLot]=new[]{N("うちの前まで来て「車どこ置こう」って困る人、多かったのよ。")},
      [BuildingKind.LuggageLockers]=new[]{N("この大きさならあの旅行鞄も入るかな。今度持ってきてみよ。")},
      [BuildingKind.CoinLaundry]=new[]{K("旅先で洗濯してる間の、ちょっと暇な時間が好きなんです。")},
      [BuildingKind.VendingCorner]=new[]{N("お風呂のあと、ここまで冷たいの我慢できるかな。")},
      [BuildingKind.SmallShrine]=new[]{K("子どものころ、お願い事を欲張るときだけ声が小さくなりました。")},
      [BuildingKind.FountainSquare]=new[]{N("風下、思ったよりしぶきが来そう。夏はそっちが特等席ね。")},
      [BuildingKind.Hydrangea]=new[]{K("雨の日の散歩なら、ここを通る道順にしましょう。")},
      [BuildingKind.PineTree]=new[]{N("雪が積もったらこの枝、きれいだろうな。")},
      [BuildingKind.RockCluster]=new[]{N("この石どうやって運んだの？　建てるとこも見たかったわ。")},
      [BuildingKind.Bakery]=new[]{N("朝番の日、焼き上がりに合わせて五分早く出ようかな。")},
      [BuildingKind.LiquorShop]=new[]{K("父に教えたら「一本だけ見てくる」って言いますよ。見るのに一本って。")},
      [BuildingKind.TravelAgency]=new[]{N("人の旅の相談聞いてたら、こっちが休み取りたくなるわね。")},
      [BuildingKind.Office]=new[]{N("帳簿を広げたままお茶が置ける！　前は片方ずつだったのよ。")},
      [BuildingKind.DetachedRoom]=new[]{K("部屋の鍵を持って外を歩くの、別荘に来たみたいですね。")},
      [BuildingKind.DetachedBathRoom]=new[]{N("朝起きて三歩でお風呂か……一泊だけ、身内割ってない？",ReportExpression.Shy)},
      [BuildingKind.FamilyRoom]=new[]{N("布団敷いたら、どこが誰の場所かでひと騒ぎね。")},
      [BuildingKind.Racecourse]=new[]{N("競馬場って……あの杭のとこまで全部？　私、半分は駐車場だと思ってた。",ReportExpression.Serious),K("一周歩いてみる？　私はここで待ってるわ。")},
      [BuildingKind.RadioTelescope]=new[]{K("あれが空の音を拾うんですって。村の放送を流す方かと思ってました。")},
      [BuildingKind.AirshipPort]=new[]{N("明日から道案内が楽よ。「空に浮かんでるあれの方へ」で通じるもの。")},
      [BuildingKind.DinosaurMuseum]=new[]{K("父が孫を連れてくる口実を探してます。たぶん一番見たいのは父です。")},
      [BuildingKind.SolarArray]=new[]{N("パネル拭く係って……雨がやってくれたりしない？")},
      [BuildingKind.WatermillSoba]=new[]{K("そばを待つ間も水車を見ていられますね。席、あっちがいいです。")},
      [BuildingKind.SingleRoom]=new[]{N("一人で来て、一人分だけお茶をいれる。そういう休み、いいわね。")},
      [BuildingKind.JapaneseWesternRoom]=new[]{K("畳でくつろいで、眠くなったらベッドへ。祖母を連れてきたいお部屋です。")},
      [BuildingKind.OpenAirBathRoom]=new[]{N("朝一番のお湯、誰にも先越されないのね。そこが一番ぜいたくだわ。")},
      [BuildingKind.TableTennis]=new[]{N("ラケット、二本あるわよ。……何よ、持っただけでまだ本気じゃないわ。",ReportExpression.Shy)},
      [BuildingKind.Karaoke]=new[]{K("マイクの音量、先に見ておきましょう。父の一曲目で皆さん驚きますから。")},
      [BuildingKind.KidsRoom]=new[]{N("脱いだ小さい靴がここに並ぶの、早く見たいわ。")},
      [BuildingKind.WagashiWorkshop]=new[]{K("お手本は桜なのに、私が丸めるとどうも梅になるんですよね。")},
      [BuildingKind.StoneSpa]=new[]{N("ここで横になって「五分だけ」って言ったら、絶対寝るわ。")},
      [BuildingKind.RelaxSalon]=new[]{N("肩こってますねって言われる前から、もうそこ押してほしい。")},
      [BuildingKind.BanquetHall]=new[]{K("端の席まで乾杯が聞こえるか、ちょっと試してみません？")},
      [BuildingKind.Arcade]=new[]{N("小銭入れ軽くして帰る未来が見える。")},
      [BuildingKind.BoardGameSalon]=new[]{K("夏希、その駒どこに行くの？　まだ説明書の一行目よ。",ReportExpression.Smile),N("よく見たかっただけ。……はい、元の場所。",ReportExpression.Smile)},
      [BuildingKind.BilliardsDarts]=new[]{N("狙いは合ってるの。投げる瞬間だけ、腕が別のこと考えるのよ。")},
      [BuildingKind.PettingFarm]=new[]{K("手を洗ってから会いに行きます。向こうから寄ってきてくれるかしら。")},
      [BuildingKind.PhotoStudio]=new[]{N("仕事着のままでいいから、開業の記念にみんなで一枚撮ろ！")},
      [BuildingKind.AfterBathLounge]=new[]{N("髪が乾くまでぼーっとしていい場所、欲しかったのよね。")},
      [BuildingKind.TeaCeremony]=new[]{K("お茶をいただく前の、一瞬しんとするところが好きです。")},
      [BuildingKind.HistoryMuseum]=new[]{K("この町で育った私より、父の昔話が長くなりそうな場所ですね。")},
      [BuildingKind.PrivateTheater]=new[]{N("ど真ん中の席、掃除するとき一回だけ座っていい？")},
      [BuildingKind.BuffetRestaurant]=new[]{N("お皿持つ前に一周しよ。最初に全部のせると後で困るのよ。")},
      [BuildingKind.ConferenceRoom]=new[]{K("父が村の寄り合いまでここで開きそう。椅子の数、聞かれますね。")},
      [BuildingKind.WorkLounge]=new[]{N("休みに来たのに仕事？　……でも家で帳簿開くより、こっちがいいか。")},
      [BuildingKind.RiverPlay]=new[]{N("タオル余分に持ってこよ。足だけのつもりでも、絶対びしょびしょになるわ。")},
      [BuildingKind.DogRun]=new[]{K("犬が思いきり走ったあと、飼い主さんの方が先に座りそう。")},
      [BuildingKind.ReceptionLobby]=new[]{N("お迎えの挨拶、ここだとちょっと背筋が伸びるわね。")},
      [BuildingKind.GrandDining]=new[]{N("端から端まで、おかわりの声を聞き逃さないようにしなきゃ。")},
      [BuildingKind.PrivateDining]=new[]{K("隣を気にせずお祝いできますね。誕生日の相談、ここをご案内しよう。")},
      [BuildingKind.SmokingRoom]=new[]{N("灰皿どこって聞かれて、もう玄関の外を指さなくていいわね。")},
      [BuildingKind.LinenStore]=new[]{N("タオルの山、扉を開けてすぐ数えられる。朝の私が喜ぶわ。")},
      [BuildingKind.ColdStore]=new[]{N("すずし……あっ、戸はすぐ閉めるんだった。")},
      [BuildingKind.StaffCanteen]=new[]{N("今日のまかない何かなって、もうお昼のこと考えちゃう。")},
      [BuildingKind.MaintenanceRoom]=new[]{N("ドライバー借りたらここに戻す。今度こそ、私も覚えた。")},
      [BuildingKind.ArrivalSquare]=new[]{K("「着いたらここで」って約束できる場所ができましたね。")},
      [BuildingKind.MarketSquare]=new[]{N("買い物かご持ってこよ。手ぶらで通り抜ける自信ないもの。")},
      [BuildingKind.FestivalSquare]=new[]{K("夏の夜はここに提灯を渡したいですね。父、脚立持ってたかしら。")},
      [BuildingKind.RiverTerrace]=new[]{K("川の音が聞こえる席、お茶が冷めるまでいたくなりますね。")},
      [BuildingKind.Engawa]=new[]{K("夏希、ここに座ると何が見える？"),N("あんたの足。……ねえ、隣、もうちょい詰めて。")},
      [BuildingKind.Skywalk]=new[]{K("棟から棟へ渡る間だけ、町を少し上から見られるんですね。")},
      [BuildingKind.Elevator]=new[]{N("布団抱えて階段を上らなくていい……！　上の階、私が届けるわ。")},
      [BuildingKind.DirectBookingCenter]=new[]{N("電話で「あのお部屋、またお願いします」って言われたら、名前覚えちゃうわね。")},
      [BuildingKind.ReserveWarehouse]=new[]{N("あんな奥の箱まで自分で出てくるの？　もう脚立いらないじゃん。",ReportExpression.Smile)},
      [BuildingKind.CleaningRobotBase]=new[]{K("あの子、掃除が済むと自分で帰ってくるのね。名前、何にしよう。"),N("待って。あんた、もう飼い主の顔してる。")},
      [BuildingKind.RopewayStation]=new[]{K("あそこからうちの庭、見えそうですね。父に腹巻き一枚で出ないよう言っておきます。",ReportExpression.Smile)},
      [BuildingKind.InnMutualOffice]=new[]{K("困ったときに相談する相手、元気なうちに顔を覚えておきたいですね。",ReportExpression.Serious)},
      [BuildingKind.JointProcurementCenter]=new[]{N("お米をまとめて頼むのね。うちの分、袋にでっかく名前書いとこ。",ReportExpression.Smile)},
      [BuildingKind.StaffDormitory]=new[]{N("朝番の日、あと何分寝てられるか、みんなもう計算してるわよ。",ReportExpression.Smile)},
      [BuildingKind.TownLender]=new[]{K("父には私から話します。看板だけ見たら、うちが借りたと思いますから。",ReportExpression.Serious)}
    };
  }
  /// <summary>
  /// Manifest shape for a content pack with plain public fields for serialization; the field
  /// initializers give schema and version the value 1 on a newly constructed instance, while the
  /// strings and arrays start as null.
  /// </summary>
  [System.Serializable]public sealed class ContentPackManifest{public int schema=1;public int version=1;public string id;public string title;public string credits;public ContentPackImage[] images;public ContentPackEvent[] events;public ContentPackNews[] news;}
  /// <summary>
  /// Binds an id to a file string; both are plain public fields for serialization.
  /// </summary>
  [System.Serializable]public sealed class ContentPackImage{public string id;public string file;}
  public static class ContemporaryEconomy {
    /// <summary>
    /// Fixed display order of difficulties; it is separate from the profiles array, which For
    /// indexes by the enum's integer value instead.
    /// </summary>
    public static readonly EconomyDifficulty[] Order = { EconomyDifficulty.Tailwind, EconomyDifficulty.Relaxed, EconomyDifficulty.Standard, EconomyDifficulty.Severe, EconomyDifficulty.Storm };
    /// <summary>
    /// Fixed order of eras; Description treats only Contemporary specially and gives every other
    /// era the same generic text.
    /// </summary>
    public static readonly EconomyEra[] EraOrder = { EconomyEra.Contemporary, EconomyEra.Practice, EconomyEra.Growth, EconomyEra.Pandemic, EconomyEra.Recovery };
    /// <summary>
    /// Five profiles in enum-integer order, each with nine multipliers in constructor order
    /// (domestic, inbound, spending, food, energy, wages, construction, volatility, inflation) plus
    /// a two-line description. The all-1 entry is the neutral baseline. Volatility scales cycle
    /// swings and inflation scales yearly growth rates, so the last entry, at 2 and 1, swings twice
    /// as hard as baseline with baseline growth.
    /// </summary>
    static readonly Profile[] profiles = {
      new Profile(1.14f,1.18f,1.06f,.93f,.92f,.95f,.92f,.65f,.70f,"旅行客に余裕があり、費用も軽め。\n小さく始めて拡張を楽しめます。"),
      new Profile(1f,1f,1f,1f,1f,1f,1f,1f,1f,"客足と値上がりの両方に対応。\n投資と手元資金の配分が大切です。"),
      new Profile(.96f,.98f,1f,1.04f,1.08f,1.035f,1.08f,1.25f,.8f,"節約志向と費用増が利益を圧迫。\n増築前に既存施設の収益を確認。"),
      new Profile(1.28f,1.4f,1.12f,.82f,.8f,.88f,.8f,.35f,.4f,"旅行人気が高く、投資も割安。\n失敗から立て直しやすい入門向け。"),
      new Profile(.94f,.96f,.99f,1.08f,1.14f,1.06f,1.14f,2f,1f,"好不況の波が大きく、固定費も重い。\n客層・料金・投資を見極めて総合優勝へ。")
    };
    /// <summary>
    /// Six points per table, one per six-month period; each value is a fractional deviation from 1
    /// before volatility scaling, and energyCycle never drops below 0.
    /// </summary>
    static readonly float[] domesticCycle={0,.14f,-.12f,.18f,-.16f,.16f}, inboundCycle={0,.22f,-.16f,.28f,-.2f,.24f}, energyCycle={0,.02f,.07f,0,.12f,.02f};
    /// <summary>
    /// Six headlines, one per six-month period; Evaluate indexes them by period, which reaches 5,
    /// so the array must keep six entries.
    /// </summary>
    static readonly string[] headlines={
      "新しい宿にも注目、旅先選びが広がる","旅行ブーム、宿泊と街歩きに活気","旅行の買い控え、価格と内容を吟味","地方の旅が人気、滞在への支出も増加","燃料高と旅行の節約、宿は営業を見直す","旅行需要が再び回復、温泉街へ人の流れ"
    };
    /// <summary>
    /// Report bodies, indexed by period exactly like headlines and prefixed with a fixed label in
    /// Evaluate.
    /// </summary>
    static readonly string[] reports={
      "新しい旅先への関心が広がっています。開業直後は評判づくりが必要。客室や料理に見合った価格を整え、当面の運転資金も残しましょう。",
      "旅行人気が高まり、宿泊や街歩きへの支出が増えています。設備を増やす前に稼働と受入能力を確認。好調な月の利益は、客足が鈍る時期の備えにもなります。",
      "家計が旅を選別するようになり、旅行への支出が減っています。料金とサービスの釣り合い、利用の少ない設備の費用を見直す宿が増えています。",
      "地方への旅行が再び人気となり、滞在を楽しむための支出も増えています。サービスに見合う料金で利益を残し、次の投資と備えを考える機会です。",
      "旅行の節約と燃料高が重なり、客足と利益が圧迫されています。高い固定費は閑散期にも残ります。営業結果を見て料金やサービスを見直しましょう。",
      "旅行への支出が回復し、温泉街にも人の流れが戻り始めました。回復の速さは宿の評判や料金によって異なります。費用を膨らませずに収益を取り戻したい時期です。"};
    /// <summary>
    /// Indexes by the difficulty's integer value, so profiles must stay in enum order; a value
    /// outside 0..4 throws IndexOutOfRangeException.
    /// </summary>
    public static Profile For(EconomyDifficulty d) { return profiles[(int)d]; }
    /// <summary>
    /// Each six-month segment ramps linearly from the previous segment's value over its first three
    /// months, then holds. For example, index 7 gives segment 1 and blend 2/3, so domesticCycle
    /// yields Lerp(0, .14, .667) = .093; index 8 reaches the full .14. Segment 0 lerps values[0]
    /// with itself, and the Min(5) cap keeps indices past 35 on the last entry.
    /// </summary>
    static float Cycle(float[] values,int index){ int segment=Mathf.Min(5,index/6); float blend=Mathf.Min(1f,((index%6)+1)/3f); return Mathf.Lerp(values[Mathf.Max(0,segment-1)],values[segment],blend); }
    /// <summary>
    /// Overwrites the market fields of the passed snapshot for a month index and returns it;
    /// difficulty is read from the snapshot, so it must be set before the call.
    /// </summary>
    public static EconomySnapshot Evaluate(EconomySnapshot m,int index) {
      // Clamping keeps period within 0..5 for the six-entry tables; years is months divided by 12.
      // For example, index 40 becomes 35, giving period 5 and years of about 2.92.
      int i=Mathf.Clamp(index,0,35), period=i/6; float years=i/12f; var p=For(m.difficulty);
      // Both local functions compute 1 plus the delta times volatility; at volatility .35, a .18
      // swing becomes 1.063.
      float Demand(float delta){return 1f+delta*p.volatility;} float Cost(float delta){return 1f+delta*p.volatility;}
      // With the all-1 profile at index 12, the domestic cycle is Lerp(.14, -.12, 1/3) = .0533, so
      // domestic is 1.0533. Inbound gets a fixed 1.15 uplift on top of its own cycle. Spending
      // grows 1.5% a year and follows only 45% of the domestic swing.
      m.domestic=p.domestic*Demand(Cycle(domesticCycle,i)); m.inbound=p.inbound*1.15f*Demand(Cycle(inboundCycle,i)); m.spending=p.spending*Mathf.Pow(1.015f,years)*Demand(Cycle(domesticCycle,i)*.45f);
      // Costs compound yearly at base rates scaled by inflation: 2.8% for food, 2% for energy,
      // 3.6% for wages and 3% for construction, so at inflation 1 and index 12, wages are 1.036.
      // Food rises only with positive energy swings, at a fifth of their volatility-scaled size,
      // while energy follows its cycle in both directions.
      m.food=p.food*Mathf.Pow(1+.028f*p.inflation,years)*(1f+Mathf.Max(0,Cycle(energyCycle,i))*.2f*p.volatility); m.energy=p.energy*Mathf.Pow(1+.02f*p.inflation,years)*Cost(Cycle(energyCycle,i)); m.wages=p.wages*Mathf.Pow(1+.036f*p.inflation,years); m.construction=p.construction*Mathf.Pow(1+.03f*p.inflation,years);
      // Advice is the profile description with its line break replaced by a space; support is
      // reset to 0 on every evaluation, whatever the snapshot held.
      m.title=headlines[period]; m.news="【架空の経済ニュース】"+reports[period]; m.advice=p.description.Replace("\n"," "); m.support=0; return m;
    }
    /// <summary>
    /// Builds setup text for a difficulty in an era; both branches look up initial funds by the
    /// difficulty's integer value and format them with StudyRules.Money.
    /// </summary>
    public static string Description(EconomyEra era,EconomyDifficulty d) {
      // The percentages are the profile's opening domestic and construction multipliers times 100,
      // rounded with F0, so a domestic value of 1.14 prints 114; the funds figure is wrapped in
      // bold rich-text tags.
      if(era==EconomyEra.Contemporary){var p=For(d);return $"初期資金　<b>{StudyRules.Money(JapanEconomy.InitialFunds[(int)d])}</b>\n{p.description}\n開始時：国内需要 {(p.domestic*100):F0}% ／ 建設費 {(p.construction*100):F0}%\n現代型・風まかせの開始時を100とした倍率";}
      // Other eras use a fixed per-difficulty summary indexed the same way, so this array must
      // also hold five entries in enum order.
      string[] extra={"需要 ＋18%・費用 −10%","需要・費用は標準","需要 −12%・費用 ＋12%","需要 ＋35%・費用 −20%","需要 −25%・費用 ＋25%"};return "初期資金　<b>"+StudyRules.Money(JapanEconomy.InitialFunds[(int)d])+"</b>\n"+extra[(int)d]+"\n選んだ時代の物価・需要に補正。\n史実シナリオの既存条件は維持しています。";
    }
    /// <summary>
    /// Immutable set of multipliers; constructor arguments map to fields by position, so reordering
    /// parameters would silently swap values throughout the profiles table.
    /// </summary>
    public sealed class Profile { public readonly float domestic,inbound,spending,food,energy,wages,construction,volatility,inflation; public readonly string description; public Profile(float d,float i,float s,float f,float e,float w,float c,float v,float n,string text){domestic=d;inbound=i;spending=s;food=f;energy=e;wages=w;construction=c;volatility=v;inflation=n;description=text;} }
  }
}
