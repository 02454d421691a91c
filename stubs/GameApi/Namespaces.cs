// Part of the game stand-in: namespaces that the files import; their types come in with the files that call them.
namespace Sims3.Gameplay.ObjectComponents.CookingEvents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Entertainment { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Socializing.SocialComponents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.WorldBuilder { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RealEstate { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Gameobjects { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Lightning { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RepairAndCleaning { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Actors.Roles { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Visitation { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Algorithms { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ObjectComponents.ComfortComponent { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Autonomy.InteractionObjectPairHandling { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Roles { internal static class NamespaceMarker { } }
namespace Sims3.UI.Controller { internal static class NamespaceMarker { } }
namespace Sims3.Metadata { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.HobbiesSkills { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RabbitHoles { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.GameEffects { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Upgrades { internal static class NamespaceMarker { } }
namespace Sims3.UI.GameEntry { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Kitchenware { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Abstracts.TSNUtilities { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.StoryProgression { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Family { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Socializing { internal static class NamespaceMarker { } }
namespace Sims3.UI.Socializing { internal static class NamespaceMarker { } }
namespace Sims3.UI.Camera { internal static class NamespaceMarker { } }
namespace Sims3.Collections { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.GameContent { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Gameflow { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Reactionlets { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.RenderServices { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Academics { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Moodlets { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Opportunities
{
    /// <summary>A sim's opportunity: the host's sims have none.</summary>
    public class Opportunity
    {
        public void DetachObject(Sims3.Gameplay.Abstracts.GameObject obj) { }
    }

    public class OpportunityManager
    {
        public readonly System.Collections.Generic.List<Opportunity> List = new System.Collections.Generic.List<Opportunity>();
    }
}
namespace Sims3.Gameplay.Abstracts.Opportunities { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Seasons { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Localization { internal static class NamespaceMarker { } }
namespace Sims3.ThumbnailCreation { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    /// <summary>A career of shows on a stage: the stage of the show under way, if any, and its progress.</summary>
    public class PerformanceCareer : Sims3.Gameplay.Careers.Career
    {
        public Sims3.Gameplay.ActiveCareer.ActiveCareerObjects.ShowStage StagePerformingOn;
        public float PerformanceProgress;

        public bool IsPerformingAShow
        {
            get { return StagePerformingOn != null; }
        }
    }

    /// <summary>The magician's career (`--career Magician`).</summary>
    public class MagicianCareer : PerformanceCareer
    {
    }
}
namespace Sims3.Gameplay.Enums { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Fitness { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Passport { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.GameObjects { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Diagnostics { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Customization { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Alchemy
{
    /// <summary>An alchemy recipe that a spellcaster knows: its ingredients, by kind and name.</summary>
    public class AlchemyRecipe
    {
        public enum AlchemyIngredientType
        {
            Ingredient,
            Fish,
            Insect,
            Gem,
            Rock,
            Metal,
            Mushroom,
        }

        public class IngredientDetail
        {
            public AlchemyIngredientType mIngredientType;
            public string mIngredientName;
        }

        public readonly System.Collections.Generic.List<IngredientDetail> IngredientInfo = new System.Collections.Generic.List<IngredientDetail>();
    }
}
namespace Sims3.Gameplay.ActorSystems.Teens { internal static class NamespaceMarker { } }
namespace Sims3.UI.GameStates { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Insect
{
    public enum InsectType
    {
        ButterflySwallowtail,
        ButterflyMonarch,
        ButterflyCopper,
        ButterflyMorpho,
        ButterflySulphur,
        ButterflyZebra,
        ButterflySkipper,
        ButterflyKite,
        BeetleJapanese,
        BeetleStag,
        BeetleLady,
        BeetleCockroach,
        BeetleHercules,
        BeetleLatin,
        BeetleRhino,
        BeetleRainbow,
        GrasshopperGreen,
        GrasshopperGiant,
        Caterpillar,
        MothLuna,
    }

    /// <summary>A jar holding a caught insect, named by its kind.</summary>
    public class Terrarium : Sims3.Gameplay.Abstracts.GameObject
    {
        public InsectType InsectType;

        public static Terrarium Create(InsectType type) { return new Terrarium { InsectType = type, ObjectInstanceName = type.ToString() }; }
    }
}
namespace Sims3.Gameplay.CameraSystem { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ChangeAppearance.ObjectModelSwap { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Cooking { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Counters { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Destruction { internal static class NamespaceMarker { } }
namespace Sims3.UI.Dialogs { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.GroupActivity { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Lighting { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.MoodManager { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ActorSystems.ObjectUse { internal static class NamespaceMarker { } }
namespace Sims3.UI.Store { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Core.ThoughtBalloons { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Utilities { /// <summary>The game's common helpers; the files name them only in an alias.</summary>
    public static class Common { } }
namespace Sims3.Gameplay.Socializing { /// <summary>The game's common social helpers; the files name them only in an alias.</summary>
    public static class Common { } }
namespace Sims3.Gameplay.Localization { /// <summary>The game's string tables; the files name them only in an alias.</summary>
    public static class StringTableManager { }

    public static class StringTable { } }
namespace Sims3.Gameplay.CrossCutting { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    /// <summary>A child's punishments: the fun that it may be banned from, and the deeds that
    /// absolve it.</summary>
    public class Punishment
    {
        /// <summary>The kind of fun that a punished child is banned from.</summary>
        public enum BannedFunObjectType
        {
            Television,
        }

        /// <summary>A fun object that a parent may ban a child from.</summary>
        public interface IPunishmentBannableFunObject
        {
            BannedFunObjectType BannedFunObjectType { get; }
        }

        public enum AbsolvingActionType
        {
            CompletedOpenInteractionHomework,
        }

        /// <summary>The sim did a deed that absolves it of a punishment; traced.</summary>
        public static void ApplyAbsolvingActionToSim(Sims3.Gameplay.Actors.Sim sim, AbsolvingActionType action)
        {
            StandIn.Host.Log("absolved: " + sim.FullName + " (" + action + ")");
        }
    }
}
namespace Sims3.Gameplay.Control { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.BuildBuy
{
    /// <summary>A product of the game's catalog, by its categories.</summary>
    public class BuildBuyProduct
    {
        public enum eBuyCategory : uint
        {
            kBuyCatDecoPaintings = 0x1,
            kBuyCatDecoSculptures = 0x2,
            kBuyCatOutdoorDecoGarden = 0x4,
            kBuyCatCollectibles = 0x8,
            kBuyCatCollectiblesCareer = 0x10,
        }

        public enum eBuySubCategory : ulong
        {
            kSellBuyCatRoomPlantInside = 0x1,
            kSellBuyCatCollectionArt = 0x2,
            kSellBuyCatCollectionScience = 0x4,
            kSellBuyCatCollectionRare = 0x8,
        }

        public enum eBuyRoomSubCategory : ulong
        {
            kSellBuyRoomRoomPlantInside = 0x1,
            kSellBuyRoomCollection = 0x2,
            kSellBuyRoomEntertainment = 0x4,
            kSellBuyRoomPlantOutside = 0x8,
            kSellBuyRoomMisc = 0x10,
        }

        public bool ShowInCatalog;
        public ResourceKey ProductResourceKey;
    }
}
namespace Sims3.Gameplay.Objects.Misc
{
    /// <summary>A prop that a performer uses in a show on a stage; it may be put in an inventory.</summary>
    public class GenericPerformanceObject : Sims3.Gameplay.Abstracts.GameObject
    {
        public enum kPerformerType
        {
            SelfOperated,
        }

        public virtual kPerformerType PerformerType
        {
            get { return kPerformerType.SelfOperated; }
        }

        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(Sims3.Gameplay.ActorSystems.PutInInventory.Singleton);
        }

        /// <summary>Whether the sim may use the prop on its stage: no other sim is using it.</summary>
        public static bool CommonStageTest(Sims3.Gameplay.Actors.Sim actor, GenericPerformanceObject obj)
        {
            return obj.ActorsUsingMe.Count == 0 || obj.ActorsUsingMe.Contains(actor);
        }
    }

    /// <summary>The game's side of the hypnotizer: the callbacks that the installed plug-in hands it.</summary>
    public static class NSOHypnotizerProxy
    {
        public static bool IsInstalled;
        public static System.Func<Sims3.SimIFace.Enums.PerformanceTricks, string> GetTrickNameCB;
        public static System.Func<Sims3.SimIFace.Enums.PerformanceTricks, string> GetIconNameCB;
        public static System.Func<Sims3.SimIFace.Enums.PerformanceTricks, Sims3.Gameplay.Actors.Sim, GenericPerformanceObject, Sims3.Gameplay.Interactions.InteractionInstance> CreateInteractionInstanceCB;
    }

    /// <summary>The catalog categories that a gift is drawn from.</summary>
    public class GiftTuning
    {
        public Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuyCategory[] GiftBuyCategories = new Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuyCategory[0];
        public Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuySubCategory[] GiftBuySubCategories = new Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuySubCategory[0];
        public Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuyRoomSubCategory[] GiftBuyRoomSubCategories = new Sims3.SimIFace.BuildBuy.BuildBuyProduct.eBuyRoomSubCategory[0];
    }

    /// <summary>An object that the mail carrier puts in a mailbox.</summary>
    public interface IAmPutInMailbox
    {
    }

    /// <summary>The game's mailbox: the mail put in it is kept, and traced.</summary>
    public class Mailbox : Sims3.Gameplay.Abstracts.GameObject
    {
        public readonly System.Collections.Generic.List<Sims3.Gameplay.Interfaces.IGameObject> Mail = new System.Collections.Generic.List<Sims3.Gameplay.Interfaces.IGameObject>();

        public void AddMail(Sims3.Gameplay.Interfaces.IGameObject obj, bool b)
        {
            Mail.Add(obj);
            StandIn.Host.Log("mail: " + obj);
        }
    }
}
namespace Sims3.Gameplay.ObjectStates { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Special { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Time { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.RenderTree { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Routing { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Save { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Scenegraph { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Snippets { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Thumbnail { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Environment { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.ExternalDevices { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Manager { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Skills { internal static class NamespaceMarker { } }
namespace Sims3.UI.Controller.Voices { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Skills.Generic { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.SimIFace { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Store { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Misc { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Skills.Tours { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Careers.Detective { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.BuildAndBuy { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Gameplay.SocialDelegates { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Routing
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.SimIFace;

    public enum ActionResult
    {
        ActionComplete,
        ActionFailed,
    }

    public enum RouteStartFlags
    {
        None,
    }

    /// <summary>The game's action that walks a sim along its route: the host's routes are
    /// walked at once, so following one completes it.</summary>
    public class FollowRouteAction
    {
        protected Route mRoute;
        private readonly GameObject mRoutingObject;

        public FollowRouteAction() { }

        public FollowRouteAction(GameObject routingObject, Route r)
        {
            mRoutingObject = routingObject;
            mRoute = r;
        }

        public GameObject RoutingObject
        {
            get { return mRoutingObject; }
        }

        public virtual ActionResult PerformAction() { return PerformRoute(RouteStartFlags.None); }

        /// <summary>Sets up the animation adaptors of the walk: none are drawn.</summary>
        protected void CreateAdaptors() { }

        /// <summary>
        /// The flags are ignored, and only a null route fails while any other route completes at
        /// once without the sim moving; in the game, following a route walks the sim along it and
        /// can fail partway, for example when the path is blocked.
        /// </summary>
        protected ActionResult PerformRoute(RouteStartFlags flags) { return mRoute != null ? ActionResult.ActionComplete : ActionResult.ActionFailed; }

        public virtual FollowRouteAction Clone() { return new FollowRouteAction(mRoutingObject, mRoute); }
    }
}
namespace Sims3.Gameplay.Actors.ActorComponents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Abstracts.Fireplaces { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ActorSystems.Preferences { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Rewards { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ObjectComponents.Actor { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.EventSystem.Events.Listeners.Action { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.EventSystem.Events.Base { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.EventSystem.Events { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.EventSystem.Events.Base.Represents { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.EventSystem.Events.Listeners { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Constraints { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Tutorial
{
    /// <summary>The game's tutorial for a new player: the host plays without it.</summary>
    public static class IntroTutorial
    {
        public static bool IsRunning
        {
            // IsRunning is fixed at false here, so any caller's branch for a running tutorial
            // never runs; in the game this reports whether the intro tutorial is actually under
            // way.
            get { return false; }
        }

        /// <summary>
        /// This always answers false here, so code guarded on leaving the tutorial never takes that
        /// path; in the game the answer depends on the tutorial's state.
        /// </summary>
        public static bool AreYouExitingTutorial() { return false; }
    }
}
namespace Sims3.Gameplay.MapTags
{
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.UI;

    /// <summary>A lot's tag on the map.</summary>
    public class MapTag
    {
        public readonly Lot Lot;
        public readonly MapTagType TagType;

        public MapTag(Lot lot, MapTagType type)
        {
            Lot = lot;
            TagType = type;
        }
    }
}
namespace Sims3.Gameplay.Destinations { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Gardening { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Visitors { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Spawners
{
    using Sims3.Gameplay.Objects.Gardening;

    /// <summary>A spot where insects come out now and then.</summary>
    public class InsectSpawner : ObjectSpawner
    {
    }

    /// <summary>A spot where rocks, gems and metals turn up now and then.</summary>
    public class RockGemMetalSpawner : ObjectSpawner
    {
    }

    public class Gem : Sims3.Gameplay.Abstracts.RockGemMetalBase
    {
    }

    public class Rock : Sims3.Gameplay.Abstracts.RockGemMetalBase
    {
    }

    public class Metal : Sims3.Gameplay.Abstracts.RockGemMetalBase
    {
    }
}
namespace Sims3.Gameplay.Objects.Beds.WooHoo { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.RegisterAndSell { internal static class NamespaceMarker { } }
namespace Sims3.UI.StoryProgression { internal static class NamespaceMarker { } }
namespace Sims3.UI.CAS
{
    /// <summary>The modes of Create-a-Sim; the host opens none.</summary>
    public enum Mode
    {
        None,
    }
}
namespace Sims3.UI
{
    /// <summary>The game's catalog helpers: the host has no catalog to show.</summary>
    public static class CatalogHelper
    {
    }
}
namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>How a fleet's vehicles animate: the host draws none.</summary>
    public enum FleetAnimationBehavior
    {
        None,
    }
}
namespace Sims3.Gameplay.Actions { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Wishes { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Visa { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Traits { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Thoughts { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Telemetry { internal static class NamespaceMarker { } }
namespace Sims3.StoryProgression { internal static class NamespaceMarker { } }
namespace Sims3.UI.StoreObjects { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.SoundEffects { internal static class NamespaceMarker { } }
namespace Sims3.Store.Situations { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Religion { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Recreation { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Pathfinding { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Moods { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Mathematics { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Abstracts.MasterLoops { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.LootActions { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Lights { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Interface { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.GameplaySystems { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Decorations { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Customization { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Carryable { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.CareerSystem { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.BuildBuyProxy { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ActiveCareer.ActiveCareerObjects
{
    /// <summary>What happens in a show, that its stage reacts to.</summary>
    public enum ShowEventType
    {
        Success,
        Error,
    }

    /// <summary>A show's stage (`--place ShowStage`, or `--on ShowStage`): its events and the sims
    /// sent to watch are traced.</summary>
    public class ShowStage : Sims3.Gameplay.Abstracts.GameObject, Sims3.Gameplay.Interfaces.IShowController
    {
        public void PostEvent(ShowEventType showEvent) { StandIn.Host.Log("show event: " + showEvent); }

        public void PushWatchTheShowOntoSim(Sims3.Gameplay.Actors.Sim sim) { StandIn.Host.Log(sim.FullName + " watches the show"); }
    }

    /// <summary>How well a performer's show goes: each trick adds its progress, or takes it away.</summary>
    public static class PerformanceMeter
    {
        public static void AddPerformanceProgress(Sims3.Gameplay.Actors.Sim sim, float change, Sims3.SimIFace.Enums.PerformanceTricks trick, bool autonomous)
        {
            Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceCareer career = sim.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.PerformanceCareer;
            if (career != null)
            {
                career.PerformanceProgress += change;
                StandIn.Host.Log("performance progress of " + sim.FullName + ": " + career.PerformanceProgress + " (" + trick + ")");
            }
        }
    }

    /// <summary>A magician's box: the sims of the lot that may volunteer for a trick.</summary>
    public static class BoxOfMystery
    {
        public static System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> GetPotentialVolunteers(Sims3.Gameplay.Actors.Sim performer, Sims3.Gameplay.Core.Lot lot, bool onStage)
        {
            return lot.GetAllActors().FindAll(sim => sim != performer && sim.SimDescription.TeenOrAbove);
        }
    }
}
namespace Sims3.Gameplay.ActorSystems.Age { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ActorSystems.TimeAwareness { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.HobbiesSkills.Collecting { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.ObjectComponents.Ghosts { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Ghosts { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.ElectronicGadgets { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.CAP { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Decorators { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Ecosystem { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.PlayerTools { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Hobbies { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Locations { internal static class NamespaceMarker { } }
namespace Sims3.SimIFace.Roles { internal static class NamespaceMarker { } }
namespace Sims3.SP.Store { internal static class NamespaceMarker { } }
namespace Sims3.SP.Hospital { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Plants { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Core.NotAvailable { internal static class NamespaceMarker { } }
namespace Sims3.ThreeDeeWorld.UI { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.DynamicMusic { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Objects.Holiday { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Sims3Store { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.CloningGlobal { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.Tombstones { internal static class NamespaceMarker { } }
namespace Sims3.Gameplay.CAS.Store { internal static class NamespaceMarker { } }
namespace CommonMethods { internal static class NamespaceMarker { } }
