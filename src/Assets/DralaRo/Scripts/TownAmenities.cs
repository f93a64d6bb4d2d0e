/*
 * Classifies landscape and civic building kinds and weights them. Support turns them into a
 * walking-support score. Definitions holds their catalogue entries, with shared text appended from
 * Scenery or Civic.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DralaRo {
public static class TownAmenities {
    const string Scenery="通路接続不要。近くの客室の景観と、街路沿いの景観を改善。効果は周辺ごとに上限があります。";
    const string Civic="街路へ接続すると街歩き支援 +1。同系統の施設と支援は重複しません。売上はなく、維持費が発生します。";
    /// <summary>
    /// These checks depend on the enum's declared order, so a kind inserted inside a range changes
    /// what it counts as.
    /// </summary>
    public static bool IsNew(BuildingKind k)=>k>=BuildingKind.MapleTree&&k<=BuildingKind.TouristInfo||TownDetails.IsNew(k);
    public static bool IsLandscape(BuildingKind k)=>k==BuildingKind.Garden||(k>=BuildingKind.MapleTree&&k<=BuildingKind.GardenBench)||TownDetails.IsLandscape(k);
    public static bool IsUtility(BuildingKind k)=>(k>=BuildingKind.PoliceBox&&k<=BuildingKind.TouristInfo)||(k>=BuildingKind.Clinic&&k<=BuildingKind.BusShelter)||k==BuildingKind.TravelAgency||k==BuildingKind.TownLender;
    public static bool NaturalGround(BuildingKind k)=>(k>=BuildingKind.MapleTree&&k<=BuildingKind.BambooGrove)||TownDetails.IsLandscape(k);
    /// <summary>
    /// Large gardens weigh 2, small fixtures 0.5, other landscape kinds 1, and non-landscape kinds
    /// 0.
    /// </summary>
    public static float GardenWeight(BuildingKind k) => IsLandscape(k) ? (k==BuildingKind.RockGarden||k==BuildingKind.PondGarden?2:k==BuildingKind.Hedge||k==BuildingKind.GardenBench||k==BuildingKind.StoneWall||k==BuildingKind.StoneLantern||k==BuildingKind.BambooFence||k==BuildingKind.RiversideRail||k==BuildingKind.RockCluster?.5f:1) : 0;
    /// <summary>
    /// Any kind outside the first two groups, utility or not, falls into group 2.
    /// </summary>
    public static int UtilityGroup(BuildingKind k)=>k==BuildingKind.PoliceBox||k==BuildingKind.Clinic||k==BuildingKind.FireDepot?0:(k==BuildingKind.TouristInfo||k==BuildingKind.BusShelter||k==BuildingKind.TravelAgency)?1:2;
    public static string UtilityLabel(BuildingKind k)=>UtilityGroup(k)==0?"安心":UtilityGroup(k)==1?"案内・交通":"生活利便";
    public static int Support(StudySave s) {
        var paths=FloorRules.Reachable(s);var doors=FloorRules.Entrances(s);
        // Counts distinct groups among utility buildings that have an entrance, so two police
        // boxes add only 1.
        int util=s.buildings.Where(b=>IsUtility(b.kind)&&doors.ContainsKey(b.id)).Select(b=>UtilityGroup(b.kind)).Distinct().Count();
        // A landscape building counts when a reachable level-0 path cell lies within two cells of
        // its footprint. For example, a 2x2 garden at (4,4) checks x and z from 2 to 7.
        float trees=s.buildings.Where(b=>IsLandscape(b.kind)&&paths.Any(p=>p.y==0&&p.x>=b.x-2&&p.x<=b.x+b.W+1&&p.z>=b.z-2&&p.z<=b.z+b.H+1)).Sum(b=>GardenWeight(b.kind));
        // Landscape weight is floored, then capped at 3: rock garden 2, plus hedge 0.5, plus maple
        // 1 gives 3.5, which becomes 3.
        return util+Mathf.Min(3,Mathf.FloorToInt(trees));
    }
    /// <summary>
    /// The bench and the convenience store carry only their own text, with no Scenery or Civic
    /// suffix.
    /// </summary>
    public static readonly BuildingDef[] Definitions={
        new BuildingDef(BuildingKind.MapleTree,"もみじ",1,1,45000,1200,0,2,"赤橙の広がる樹冠。"+Scenery),
        new BuildingDef(BuildingKind.CherryTree,"桜",1,1,60000,1800,0,2,"淡い花色の街路樹。"+Scenery),
        new BuildingDef(BuildingKind.WillowTree,"しだれ柳",1,1,55000,1500,0,2,"垂れる枝で水辺を彩ります。水面ではなく岸に配置。"+Scenery),
        new BuildingDef(BuildingKind.BambooGrove,"小さな竹林",1,1,42000,1200,0,2,"細い幹と節が並ぶ緑の目隠し。"+Scenery),
        new BuildingDef(BuildingKind.Flowerbed,"季節の花壇",1,1,26000,1100,0,2,"低い石縁に色とりどりの花。"+Scenery),
        new BuildingDef(BuildingKind.Hedge,"生垣",1,1,18000,700,0,2,"並べて庭や商店の境界に。Rで向きを変更。"+Scenery),
        new BuildingDef(BuildingKind.RockGarden,"枯山水の庭",2,2,190000,3800,0,2,"白砂・景石・刈り込みを組み合わせた庭。"+Scenery),
        new BuildingDef(BuildingKind.PondGarden,"池泉の庭",2,2,280000,6500,0,2,"石組みの浅い修景池。川や湖を掘り変える施設ではありません。"+Scenery),
        new BuildingDef(BuildingKind.StoneLantern,"石灯籠",1,1,38000,500,0,2,"笠と火袋のある庭のアクセント。"+Scenery),
        new BuildingDef(BuildingKind.GardenBench,"木のベンチ",1,1,22000,600,0,2,"街路の辺に置くと途中の休憩に使われ、歩ける範囲を支えます。景観は接続不要。Rで向きを変更。"),
        new BuildingDef(BuildingKind.ConvenienceStore,"山里コンビニ",2,2,1200000,72000,0,4,"飲料や日用品を短時間で買う店。土産店と買い物需要を分け合います。仕入れが多く、建てれば黒字になる店ではありません。"),
        new BuildingDef(BuildingKind.PoliceBox,"交番",2,1,780000,24000,0,3,"近くの競馬場の混雑・運営負担によるトラブルと対応費を抑えます。入口間の道の距離で効果が変わります。"+Civic),
        new BuildingDef(BuildingKind.PublicToilet,"公衆トイレ",2,1,620000,18000,0,3,"用途別の入口とバリアフリー表示。"+Civic),
        new BuildingDef(BuildingKind.TouristInfo,"観光案内所",1,1,380000,16000,0,3,"地図と案内窓口のある小さな案内所。"+Civic)};
}
}
