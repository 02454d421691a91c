// Part of the game stand-in: Sims3.Gameplay.Interfaces.
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>Kinds of object that a ghost haunts in their own way, or may haunt.</summary>
    public interface IMaybeHauntable
    {
        bool CanHaunt();
    }

    public interface IHauntedGnome
    {
        bool CanHaunt();
    }

    public interface IRockingRider
    {
    }

    public interface IRockingChair
    {
    }

    public interface IBedSingle
    {
    }

    public interface IAltar
    {
    }

    /// <summary>Water to swim in, and an object that may stand off any lot.</summary>
    public interface ISwimLocation
    {
    }

    public interface ICanExistNotOnLot
    {
    }

    /// <summary>How a ghost haunts an object.</summary>
    public enum HauntedObjectType
    {
        Floating,
        Rocking,
        MechanicalRide,
        Linger,
    }

    /// <summary>An object that offers interactions of its own from a sim's inventory.</summary>
    public interface IHasObjectInventoryInteractions
    {
    }

    /// <summary>A ghost's haunting of an object.</summary>
    public interface IHauntInteraction
    {
    }

    /// <summary>A stage that runs a show: a prop set on it is used in the show.</summary>
    public interface IShowController
    {
    }

    /// <summary>An interaction that a performer may run while its show runs.</summary>
    public interface IUsableDuringShow
    {
    }

    /// <summary>A carried object that the sim may sit and stand with.</summary>
    public interface IUseCarrySitTransitions
    {
    }

    /// <summary>An object that autonomy does not use outdoors in the rain.</summary>
    public interface IDontUseAutonomouslyOutsideInRainObject
    {
    }

    public interface IGameObject
    {
        ObjectGuid ObjectId { get; }
        Lot LotCurrent { get; }
        bool InUse { get; }
        bool InWorld { get; }
        System.Collections.Generic.List<InteractionObjectPair> Interactions { get; }
        bool ParentToSlot(IGameObject container, Slot slot);
        void Destroy();
        void AddToWorld();
        void RemoveFromWorld();
        void SetOpacity(float opacity, float time);
        void FadeIn();
        void UnParent();
        ThumbnailKey GetThumbnailKey();
        ResourceKey GetResourceKey();
        Sims3.Gameplay.ObjectComponents.FertilizerComponent FertilizerComp { get; }
        System.Collections.Generic.List<InteractionObjectPair> GetAllInteractionsForActor(IActor actor);
        Inventory Inventory { get; }
        Vector3 ForwardVector { get; }
        Vector3 UpVector { get; }
        Sims3.Gameplay.ObjectComponents.CleanableComponent Cleanable { get; }
        Slot[] GetContainmentSlots();
        IGameObject GetContainedObject(Slot slot);
        Vector3 GetSlotPosition(Slot slot);
        float ObjectFacingMe(IGameObject gameObject);
        void SetForward(Vector3 forward);
        void SetHiddenFlags(HiddenFlags flags);
        void SetPosition(Vector3 position);
        bool IsActorUsingMe(Sim sim);
        Vector3 Position { get; }
        string GetLocalizedName();
        int Value { get; }
        void EnableInteractions();
        void DisableInteractions();
        IGameObject Copy(bool b);
        void AppreciateDepreciateDailyUpdate();
        Sims3.Gameplay.ObjectComponents.SculptureComponent SculptureComponent { get; }
        Sims3.Gameplay.Objects.Gardening.PlantableComponent Plantable { get; }
    }

    /// <summary>An object of a set whose pieces give a bonus together.</summary>
    public interface ISetObject : IGameObject
    {
        uint ID { get; }
        uint SetObjectID { get; }
    }

    public interface IActor : IGameObject
    {
        string Name { get; }
        IPosture Posture { get; }
        bool IsFemale { get; }
        bool HasInventory { get; }
        int FamilyFunds { get; }
        Sims3.Gameplay.ActorSystems.TraitManager TraitManager { get; }
        void AddExitReason(ExitReason reason);
        Route CreateRoute();
    }

    /// <summary>How a sim stands, sits or holds: Container is what it is in or holds.</summary>
    public interface IPosture
    {
        IGameObject Container { get; }
    }

    /// <summary>An object that a fairy may repair; the game calls its hooks.</summary>
    public interface IFairyRepairable : IGameObject
    {
    }

    public interface INotHauntable
    {
    }

    /// <summary>An appliance that stands on a counter.</summary>
    public interface ICounterSurfaceAppliance : IGameObject
    {
        Sims3.Gameplay.Abstracts.GameObject Parent { get; }
    }

    /// <summary>An object that a sim crafted, of a quality.</summary>
    public interface ICraft
    {
        Sims3.Gameplay.Objects.Quality GetQuality();
    }

    /// <summary>A television: what a punished child may not use.</summary>
    public interface ITelevision
    {
    }

    /// <summary>A dog barks at the object while it is on.</summary>
    public interface IBarkable
    {
        bool IsBarkable();
    }

    /// <summary>An electronic object that disturbs a sleeping sim nearby.</summary>
    public interface IDisturbingElectronicObject
    {
    }

    /// <summary>An object whose sound disturbs a sleeping sim nearby.</summary>
    public interface IDisturbingSoundObject
    {
    }

    /// <summary>A definition whose trait icons the pie menu leaves off for those traits.</summary>
    public interface IRestrictedAntiTraitIcons
    {
        System.Collections.Generic.List<Sims3.Gameplay.ActorSystems.TraitNames> GetRestrictedAntiTraitIcons(Sim actor);
    }

    /// <summary>An object with a surface that others stand on (a counter, a dining table).</summary>
    public interface ISurface : IGameObject
    {
        Sims3.Gameplay.ObjectComponents.SurfacePair Surface { get; }
        int RoomId { get; }
        void AddToUseList(Sim sim);
        void RemoveFromUseList(Sim sim);
    }

    /// <summary>A food or drink that a sim eats: the game calls it before and after the eating.</summary>
    public interface IEdible : IGameObject
    {
        void BeforeEatingCallback(Sim actor);
        void FinishedEatingCallback(Sim actor);
    }

    /// <summary>A drink in a glass.</summary>
    public interface IGlass
    {
    }

    /// <summary>An object whose users may not play the animated sitting socials.</summary>
    public interface ICantUseAnimatedSittingSocialsWhenUsing
    {
    }

    /// <summary>Food made ready to eat: a plate or a serving dish.</summary>
    public interface IFoodContainer : IGameObject
    {
        void SetGeometryState(string state);
        void SetHiddenFlags(HiddenFlags flags);
        void CreateFinishedFoodFromRecipe(Sims3.Gameplay.Objects.FoodObjects.Recipe recipe, Sims3.Gameplay.Objects.FoodObjects.Recipe.MealQuantity quantity, Sims3.Gameplay.Objects.Quality quality, int a, Sim cook, bool b);
    }

    /// <summary>An object of a gym, which the game's gym venues look for.</summary>
    public interface IGymObject
    {
    }

    public interface ISittable
    {
        Sims3.Gameplay.ObjectComponents.PartComponent PartComponent { get; }
        bool CanGetInAndOut(Sim sim);
        bool StateMachineEnterAndSit(StateMachineClient smc, Sims3.Gameplay.ObjectComponents.SittingPosture sitPosture, Slot routingSlot, object sitContext);
        void StateMachineStandAndExit(Sim sim, StateMachineClient smc);
    }

    /// <summary>A sofa or bench: sims sit on it side by side.</summary>
    public interface ICouch
    {
    }

    /// <summary>An object whose contents the camera does not show.</summary>
    public interface IDoNotAllowViewOnContainedObjects
    {
    }

    /// <summary>A surface that sims eat at: each place has its plate's slot and its chair's.</summary>
    public interface IEatingSurface
    {
        Sims3.Gameplay.Objects.SlotPair[] FoodSlotPairs { get; }
    }

    public interface IScriptObject
    {
        ObjectGuid ObjectId { get; }
        void Destroy();
    }

    public interface IObjectUI
    {
    }

    public interface ISleeping
    {
    }

    public interface ISuctionable
    {
    }

    public interface ICannotBeDestroyedByMeteor
    {
    }

    public interface ICantBeDetonated
    {
    }

    public interface ICantBeStruckByLightning
    {
    }

    /// <summary>An object in which a sim counts as indoors (out of the weather).</summary>
    public interface ICanCountAsBeingIndoors
    {
        bool IsInteractionConsideredIndoors(Sims3.Gameplay.Interactions.InteractionInstance interaction);
    }

    public interface IOverridesCalculateScore
    {
    }

    public interface IGiveComfort
    {
    }

    public interface ISmashableObjectWhileBurning
    {
    }

    public interface IProvidesTraitShortcutName
    {
        string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop);
    }

    /// <summary>An object that takes a share off its household's bills.</summary>
    public interface IReduceBills
    {
        float PercentageReduction();
        string TnsTextWhenPlaced();
        int MaxNumberContributions();
        int ReductionArrayIndex();
    }

    public interface IBuildBuyListener
    {
        void OnEnterBuildBuyMode();
        void OnExitBuildBuyMode();
    }

    /// <summary>A carried object whose carry animations come with a product version.</summary>
    public interface ICarryableHasProductVersion
    {
        ProductVersion CarryProductVersion { get; }
    }


    /// <summary>A wishing well, that other objects look for on a lot.</summary>
    public interface IWishingWell
    {
    }

    /// <summary>A shower that the game treats as one.</summary>
    public interface IShower
    {
    }

    /// <summary>A definition that a sim on fire may still run.</summary>
    public interface IUsableWhileOnFire
    {
    }

    /// <summary>A definition that may run while a fire burns on the lot.</summary>
    public interface IUsableDuringFire
    {
    }

    /// <summary>A watching interaction that an object keeps track of.</summary>
    public interface IGenericWatchInteraction
    {
    }

    /// <summary>An object that sims watch while it is in use.</summary>
    public interface IWatchable
    {
        bool RouteToWatch(Sim sim);
        void RegisterWatcher(IGenericWatchInteraction watchInteraction);
        void UnregisterWatcher(IGenericWatchInteraction watchInteraction);
    }

    /// <summary>An object that the game asks to take a sim to a spot (a "teleport here" order).</summary>
    public interface ITeleporter
    {
        void TeleportMeToDestination(Sim actor, Vector3 destination);
    }

    /// <summary>An object that sims dance to: its music, the dances it allows, and how near.</summary>
    public interface IDanceable : IGameObject
    {
        bool Charred { get; }
        bool InWorld { get; }
        Sims3.Gameplay.ObjectComponents.RepairableComponent Repairable { get; }
        int RoomId { get; }
        int UseCount { get; }
        bool ProvidesDanceableMusic { get; }
        bool AllowsDance { get; }
        bool AllowsClubDance { get; }
        bool AllowsSlowDance { get; }
        float DanceRadius { get; }
    }
}
