/*
 * Declares the enumerations of the DralaRo namespace. They cover building wings, study-mode
 * commands and sounds, economy eras and difficulty, survival results, campaign options,
 * construction sections and building kinds, staff roles, guest traits and poses, game phases and
 * tutorial steps. The file holds only enum types, so there is no state and no required call order.
 * Apart from ConstructionArea, every member takes the implicit int value of its position, starting
 * at zero.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DralaRo
{
    public enum WingKind { Main, Bath, Walkway, Flexible }
    /// <summary>
    /// Members are numbered from 0 in the order written, so PanUp is 0 and Help is 21. Inserting a
    /// member before the end shifts the number of every later one.
    /// </summary>
    public enum StudyCommand { PanUp, PanDown, PanLeft, PanRight, TurnLeft, TurnRight, ZoomIn, ZoomOut, Home, Overview, RotateBuilding, Interior, Floor1, Floor2, Floor3, Build, Management, Pause, Speed, Save, Menu, Help }
    public enum StudySound { Select, Confirm, Back, Build, Error, PlaceSmall, Demolish, Rotate, Undo }
    public enum EconomyEra { Practice, Growth, Pandemic, Recovery, Contemporary }
    public enum EconomyDifficulty { Relaxed, Standard, Severe, Tailwind, Storm }
    public enum SurvivalOutcome { Running, Eliminated, Bankrupt, Finalist, Winner }
    public enum PartyTarget { Any, Solo, Couple, Family, Group, LongStay, Friends }
    public enum CampaignMedia { None, Online, OTA, PrintTV, Creator }
    public enum CampaignTieUp { None, Anime, IdolPhoto, IdolLive, IdolStay, Local }
    public enum CampaignPurpose { General, HotSpring, Gourmet, Family, Entertainment }
    public enum StoryPlaybackMode { Current, Preview, Recollection }
    /// <summary>
    /// Every section name begins with Inn, Town or Special, which matches ConstructionArea members
    /// by name only. Nothing in the enum types ties a section to its area.
    /// </summary>
    public enum ConstructionSection { InnRooms, InnService, InnWork, InnRoutes, InnGarden, TownShops, TownBaths, TownAttractions, TownTransport, TownPublic, TownGarden, SpecialAttractions, SpecialUtilities, TownStay }
    /// <summary>
    /// All is pinned to -1, so the remaining members continue from 0. Inn is 0, Town 1 and Special
    /// 2, which leaves All outside the 0-based range of real areas.
    /// </summary>
    public enum ConstructionArea { All = -1, Inn, Town, Special }
    public enum StaffRole { Reception, Cooking, Cleaning, Service, Rest }
    /// <summary>
    /// Path is 0 and every later member counts up from it. Appending at the end keeps existing
    /// numbers, but inserting or reordering changes them.
    /// </summary>
    public enum BuildingKind { Path, Room, Suite, Lodge, Kitchen, Dining, Bath, OpenBath, Shop, StaffRoom, Garden, Laundry, Training, Stairs, Street, TeaHouse, PublicBath, Souvenir, Footbath, ViewDeck, Bridge, PrivateBathhouse, SaunaHouse, StoneBathhouse, SteamBathhouse, SobaShop, RamenShop, ManjuShop, CoffeeShop, Izakaya, SteamRestaurant, CraftShop, ProduceShop, YukataRental, ShootingGallery, SmartballHall, PotteryStudio, MangaLibrary, Observatory, FishingPond, RestPavilion, MapleTree, CherryTree, WillowTree, BambooGrove, Flowerbed, Hedge, RockGarden, PondGarden, StoneLantern, GardenBench, ConvenienceStore, PoliceBox, PublicToilet, TouristInfo, PostOffice, Clinic, FireDepot, BusShelter, ParkingLot, LuggageLockers, CoinLaundry, VendingCorner, SmallShrine, FountainSquare, BambooFence, StoneWall, RiversideRail, Hydrangea, PineTree, RockCluster, Bakery, LiquorShop, TravelAgency, Office, DetachedRoom, DetachedBathRoom, FamilyRoom, Racecourse, MotorRoad, RadioTelescope, AirshipPort, DinosaurMuseum, SolarArray, WatermillSoba, SingleRoom, JapaneseWesternRoom, OpenAirBathRoom, TableTennis, Karaoke, KidsRoom, WagashiWorkshop, StoneSpa, RelaxSalon, BanquetHall, Arcade, BoardGameSalon, BilliardsDarts, PettingFarm, PhotoStudio, AfterBathLounge, TeaCeremony, HistoryMuseum, PrivateTheater, BuffetRestaurant, ConferenceRoom, WorkLounge, RiverPlay, DogRun, ReceptionLobby, GrandDining, PrivateDining, SmokingRoom, LinenStore, ColdStore, StaffCanteen, MaintenanceRoom, ArrivalSquare, MarketSquare, FestivalSquare, RiverTerrace, WideCorridor, Engawa, Skywalk, Elevator, DirectBookingCenter, ReserveWarehouse, CleaningRobotBase, RopewayStation, InnMutualOffice, JointProcurementCenter, StaffDormitory, TownLender }
    public enum SmokingPolicy { NonSmoking, SmokingArea, SmokingRooms }
    public enum PrivateBathPolicy { Free, Paid, Closed }
    public enum ServiceStyle { Self, Standard, Attentive }
    public enum ServicePolicyMode { Manual, Budget, Standard, Premium }
    public enum GuestPurpose { Play, Food, Quiet }
    public enum GuestTarget { Everyone, Young, Adult, Senior }
    public enum GuestGender { Male, Female }
    public enum GuestAge { Young, Adult, Senior }
    public enum GuestPose { Idle, Rest, Drink, Eat, Browse, Wash, Work, Greet }
    public enum BasinLandKind { Meadow, Fertile, Forest, Mountain, Water }
    public enum HorseGameBoomPhase { None, Rising, Peak, Cooling, Regulars }
    public enum AmenityPolicy { Included, OnRequest, Paid }
    public enum ReportExpression { Normal, Smile, Serious, Shy }
    public enum ServicePurposeTarget { Any, HotSpring, Food, Play, Quiet, Walking, Value, Work }
    public enum TravelPartyKind { Solo, Pair, Family, Friends, Group }
    public enum TravelInterest { Bath, Food, Play, Quiet, Walking, Shopping, Work }
    public enum AwardOrnamentKind { CertificateFrame, Laurel, Seal, Crest }
    /// <summary>
    /// Both enums list their stages in the order written, Title to Ending and Goal to Done. The
    /// enums themselves enforce no progression between stages.
    /// </summary>
    public enum StudyPhase { Title, Planning, Operating, Results, Ending }
    public enum TutorialStep { Goal, BuildRoom, ConnectRoom, Operate, Review, Done }
}
