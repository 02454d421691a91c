// Part of the game stand-in: Sims3.Gameplay.Autonomy.
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Autonomy
{
    public static class AutonomyManager
    {
        /// <summary>Lets autonomy pick for the sim while it interacts: the host's autonomy picks nothing.</summary>
        public static void AddWhileInteracting(Autonomy autonomy) { }
    }

    /// <summary>What a posture check asks of the posture.</summary>
    public enum PreconditionOptions
    {
        None,
    }

    public enum CommodityKind
    {
        None,
        BuzzedMood,
        AreaTunablePrimaryKind,
        MaintainEnergy,
        AnimalHunger,
        PeeFromObject,
        Hygiene,
        MoodHygiene,
        Hunger,
        Energy,
        Fun,
        LotSpecificCommodity21,
        SkillFishing,
        MotherInfantPosture,
        Hold,
        BeingChanged,
        CarryingChild,
        MustBePoseNeutralToPickUpChild,
        AthleticSkill,
        Socializing,
        /// <summary>The motives' own commodities: Motives keeps them as the motives themselves.</summary>
        FunInternal,
        HygieneInternal,
        /// <summary>The bladder, under the number that the files also name it by.</summary>
        Bladder = 17774806,
        Motive_ChairsAvailable,
        Motive_HasOwnPlayArea,
        Motive_SpaceToSit,
        SimEnergy,
        HighSitAngle,
        MediumSitAngle,
        Sit,
        RockingInRockingChair,
        Sitting,
        /// <summary>Social, under the number that the files also name it by.</summary>
        Social = 17774816,
        WorkoutMaintenance,
        Censorship,
        AlienObsession,
        BladderControl,
        SocialRelation,
        EmptyContainer,
        ExerciseVideoGame,
        JoinTheFestivities,
        ToLoungeFromPosture,
        ToRelaxFromPosture,
        ToSitOnGroundFromPosture,
        WatchTVFromPosture,
        WatchTVSittingFromPosture,
        SatInChairDiningDockLeft,
        SatInChairDiningDockRight,
        SatInChairNowDock,
        Recreation,
        Stock,
        HoldParam,
        NurseChild,
        Nutrition,
        PlayWithBabySitter,
        SkillLearningRateCharisma,
        SkillLearningRateLogic,
        TalkToTarget,
        BeTakenOutOfBabySwing,
        SwingingInSwing,
        BePutInBabySwing,
        SimInDepowerObject,
        BePickedUp,
        SimInWaterObject,
        Hot,
        AgeGroupoid,
        ToddlerPoints,
        Gym,
        DiningSurface,
        Seated,
        InRabbitHole,
        Athletic,
        Relaxing,
        Standing,
        Lucky,
        BUFFBLACKDRAGONNAME,
        BUFFBLACKDRAGONTOPAZRANGE,
        Comfort,
        ForeignPostureCompatible,
        HasRunesStore,
        InterObj,
        Posture,
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class DoesntRequireTuningAttribute : System.Attribute
    {
    }

    public enum MetaAutonomyVenueType
    {
        None,
        Invalid,
        Residential,
        Park,
        Sports,
        InternetCafe,
        Community,
    }

    public enum AutonomySearchType
    {
        SimToObject,
        Relax,
        SituationSpecific,
        PostureTransition,
        IncludeObjectsAndLots,
    }

    /// <summary>Marks the function with which autonomy scores an interaction.</summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ScoringFunctionAttribute : System.Attribute
    {
    }

    /// <summary>The game's autonomy: the host runs no autonomy, so every interaction scores alike.</summary>
    /// <summary>A place that autonomy may send sims to (a community lot).</summary>
    public interface IMetaObject
    {
    }

    public class Autonomy
    {
        /// <summary>The places of the town that any sim may go to: its community lots.</summary>
        public static System.Collections.Generic.IEnumerable<IMetaObject> PublicMetaObjects
        {
            get
            {
                System.Collections.Generic.List<IMetaObject> lots = new System.Collections.Generic.List<IMetaObject>();
                foreach (Sims3.Gameplay.Core.Lot lot in Sims3.Gameplay.Core.LotManager.AllLots)
                {
                    if (!lot.IsResidentialLot)
                    {
                        lots.Add(lot);
                    }
                }
                return lots;
            }
        }

        public Sims3.Gameplay.Actors.Sim Actor;

        public float CalculateScoreForObjectInteraction(InteractionObjectPair iop) { return 1f; }

        /// <summary>The actions that serve the commodity: the host's autonomy finds none.</summary>
        public System.Collections.Generic.List<InteractionInstance> FindActionsForCommodity(CommodityKind kind, int count, AutonomySearchType searchType) { return new System.Collections.Generic.List<InteractionInstance>(); }

        /// <summary>The kind of search that autonomy runs now.</summary>
        public AutonomySearchType CurrentSearchType;

        /// <summary>How much the sim wants to join the others: as much as to start alone.</summary>
        public static float GetJoiningInAutonomyMultiplier(Sims3.Gameplay.Actors.Sim actor, System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> users) { return 1f; }
    }

    public enum OutputUpdateType
    {
        None,
    }

    public enum UpdateAboveAndBelowZeroType
    {
        Default,
    }

    /// <summary>A change to a commodity while an interaction runs; the host keeps no motives.</summary>
    public class CommodityChange
    {
        public CommodityChange(CommodityKind kind, float change, bool actualValue, float rate, OutputUpdateType output, bool onlyForTarget, bool showInUI, UpdateAboveAndBelowZeroType aboveAndBelowZero) { }
    }

    public class InteractionObjectPair
    {
        public InteractionObjectPair(InteractionDefinition definition, IGameObject target)
        {
            InteractionDefinition = definition;
            Target = target;
        }

        public InteractionDefinition InteractionDefinition { get; private set; }
        public IGameObject Target { get; private set; }

        /// <summary>Whether the pair may be offered: the host offers every one.</summary>
        public bool CheckIfInteractionValid() { return true; }

        /// <summary>Names the interaction by its definition's class, as the files match it.</summary>
        public override string ToString()
        {
            return InteractionDefinition.GetType().FullName;
        }
    }

    /// <summary>The player's autonomy setting: the game's default, full autonomy.</summary>
    public static class AutonomyRestrictions
    {
        public enum Level
        {
            Off,
            LimitedToSocials,
            Low,
            Medium,
            Full,
        }

        public static Level GetLevel() { return Level.Full; }
    }

    /// <summary>The levels of the setting, under the names that some callers use.</summary>
    public static class AutonomyRestrictionLevel
    {
        public const AutonomyRestrictions.Level LimitedToSocialsLevel = AutonomyRestrictions.Level.LimitedToSocials;
    }
}
