// Part of the game stand-in: Sims3.Gameplay.Actors (the sim and its interaction queue).
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using StandIn;

namespace Sims3.Gameplay.Actors
{
    [Flags]
    public enum ExitReason : long
    {
        None = 0,
        Finished = 0x1,
        StageComplete = 0x2,
        UserCanceled = 0x4,
        Canceled = 0x8,
        MotiveFull = 0x10,
        MotiveEmpty = 0x20,
        ConversationStopped = 0x40,
        ActiveLoopTooLong = 0x80,
        EnvironmentBad = 0x100,
        FinishedOneTime = 0x800,
        PathPlanFailed = 0x1000,
        MotiveMaxed = 0x2000,
        PassengerChanged = 0x200,
        MoveTo = 0x400,
        ExitNow = 0x4000,
        RouteFailed = 0x8000,
        StuffToDo = 0x10000,
        MaxSkillGain = 0x20000,
        MaximumTimeReached = 0x40000,
        MaxRoutingFailures = 0x80000,
        MaxSimsReached = 0x400000,
        Unconditional = 0x800000,
        UnexpectedCondition = 0x100000,
        CarryAlongPermission = 0x200000,
        TimeoutExceeded = 0x1000000,
        FinalExitStatement = 0x2000000,
        CancelledByGreyedOutUI = 0x4000000,
        MaxSituationDistance = 0x8000000,
        RouteFailedAndExitOutsideSim = 0x10000000,
        MotiveFailed = 0x20000000,
        DistressMotiveAtMax = 0x40000000,
        VeryUncomfortableMotive = 0x80000000,
        MotiveFailure = 0x100000000,
        StandardEjection = 0x200000000,
        OverBudget = 0x400000000,
        MoodFailure = 0x800000000,
        NoProgress = 0x1000000000,
        Afraid = 0x2000000000,
        PetFreakout = 0x4000000000,
        TvTurnedOff = 0x8000000000,
        MotiveDistressNeedsToRun = 0x10000000000,
        CancelledByCareer = 0x20000000000,
        DefaultDeath = 0x40000000000,
        DefaultTimeout = 0x80000000000,
        MaxTimeout = 0x100000000000,
        MoveToVehicle = 0x200000000000,
        RunOutOfBuffs = 0x400000000000,
        ActorHasExpired = 0x800000000000,
        CanceledByScript = 0x1000000000000,
        MaxereAction = 0x2000000000000,
        FailedToRoute = 0x4000000000000,
        FailedHardRoutes = 0x8000000000000,
        Sleeping = 0x10000000000000,
        SpecificObjectDepleted = 0x20000000000000,
        SpecificObjectReSet = 0x40000000000000,
        ActorLost = 0x80000000000000,
        BuffFailureState = 0x100000000000000,
        MinorObstacle = 0x200000000000000,
        Unknown = 0x400000000000000,
        SimDecidedToExit = 0x800000000000000,
        DestinationNoLongerListedAsOpen = 0x1000000000000000,
        MoveCancelledFailedPath = 0x2000000000000000,
        FatigueLimitReached = 0x4000000000000000,
        MaryThresholdReached = unchecked((long)0x8000000000000000),
        /// <summary>A sim leaving for an active social, and an imaginary friend that is not yet
        /// real: the host has neither, so these reasons are never given.</summary>
        ActiveSocial = 0,
        OnlyWhenAIFReal = 0,
        /// <summary>A sim with something else to do, a timed-out wait and a missing target: the
        /// reasons that stand nearest (the enum's bits are all taken).</summary>
        Multitasking = StuffToDo,
        AutonomyTimedOut = TimeoutExceeded,
        TargetUnavailable = UnexpectedCondition,
        MaximumTime = MaximumTimeReached,
        CancelledByPosture = CancelledByGreyedOutUI,
        /// <summary>Reasons that the host never gives (a situation's end, a motive's need).</summary>
        FailToGetHighEnergyNeed = 0,
        FinishedStates = 0,
        DoAfterProceduresComplete = 0,
        DefaultSituationComplete = 0,
        Bladder = 0,
        Energy = 0,
        /// <summary>The reasons that end a loop when the sim has done what it came for.</summary>
        SimIsDone = Finished | StageComplete | MotiveFull | MotiveMaxed,
        /// <summary>The reasons that end a loop in the normal way, a social's among them.</summary>
        DefaultSocial = Default,
        /// <summary>The reasons that end a wait while a sim reroutes: the normal ends.</summary>
        MaskExitOnWaitForReroutes = Default,
        /// <summary>The reasons that end a loop in the normal way; a cancel ends any loop.</summary>
        Default = Finished | StageComplete | MotiveFull | MotiveEmpty | ConversationStopped | ActiveLoopTooLong | EnvironmentBad | FinishedOneTime | PathPlanFailed | MotiveMaxed | ExitNow | StuffToDo | MaxSkillGain | MaximumTimeReached | CarryAlongPermission | RouteFailed | TimeoutExceeded | FinalExitStatement | CancelledByGreyedOutUI | MotiveFailed | DistressMotiveAtMax | VeryUncomfortableMotive | MotiveFailure | StandardEjection | OverBudget | MoodFailure | NoProgress | Afraid | PetFreakout | TvTurnedOff | MotiveDistressNeedsToRun | RunOutOfBuffs | DefaultTimeout | MaxTimeout | CancelledByCareer | DefaultDeath | MoveToVehicle | ActorHasExpired | CanceledByScript | FailedToRoute | FailedHardRoutes | Sleeping | SpecificObjectDepleted | SpecificObjectReSet | ActorLost | BuffFailureState | MinorObstacle | Unknown | SimDecidedToExit | DestinationNoLongerListedAsOpen | MoveCancelledFailedPath | FatigueLimitReached,
    }

    public interface IOutfitChangeInteraction
    {
    }

    /// <summary>The ages that a definition allows, other than the usual ones.</summary>
    public enum SpecialCaseAgeTests
    {
        None,
        ToddlerToEldersOnly,
        SimCanBeYAOrOlder,
        TestTargetAgeNotChild,
        kCanNotBeChildsInteraction,
    }

    /// <summary>A definition with ages of its own.</summary>
    public interface IOverridesAgeTests
    {
        SpecialCaseAgeTests GetSpecialCaseAgeTests();
    }

    /// <summary>A definition that scores how well it meets a posture's condition.</summary>
    public interface IProvidesPostureCheckScore
    {
        float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target);
    }

    /// <summary>How a sim stands, sits, holds or lies: what it is in, and what it lets the sim do
    /// from there (watch TV, relax, ...).</summary>
    /// <summary>What a posture's state machine is asked for.</summary>
    public enum PostureInteractions
    {
        IdleAfter,
    }

    public abstract class Posture : IPosture
    {
        /// <summary>The state machine that the posture's animations run on, if it has one.</summary>
        public StateMachineClient CurrentStateMachine;
        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<GameObject, InteractionDefinition>> mAdded = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<GameObject, InteractionDefinition>>();

        protected Posture() { }

        protected Posture(StateMachineClient stateMachine) { CurrentStateMachine = stateMachine; }

        /// <summary>The interactions that the posture offers, and the socials it allows.</summary>
        public readonly System.Collections.Generic.List<InteractionObjectPair> Interactions = new System.Collections.Generic.List<InteractionObjectPair>();
        protected readonly System.Collections.Generic.List<InteractionDefinition> mSocialInteractionDefinitions = new System.Collections.Generic.List<InteractionDefinition>();

        public void AddSocialInteraction(InteractionDefinition definition) { mSocialInteractionDefinitions.Add(definition); }

        /// <summary>Adds the interaction to the sim while the posture lasts.</summary>
        public void AddInteraction(InteractionDefinition definition, GameObject target)
        {
            target.AddInteraction(definition);
            mAdded.Add(new System.Collections.Generic.KeyValuePair<GameObject, InteractionDefinition>(target, definition));
        }

        /// <summary>The sim takes the posture: it adds its interactions.</summary>
        public void Enter() { PopulateInteractions(); }

        /// <summary>The sim leaves the posture: the interactions it added go.</summary>
        public void Leave()
        {
            foreach (System.Collections.Generic.KeyValuePair<GameObject, InteractionDefinition> added in mAdded)
            {
                added.Key.RemoveInteractionByType(added.Value);
            }
            mAdded.Clear();
        }

        public virtual IGameObject Container
        {
            get { return null; }
        }

        /// <summary>Whether the posture serves the commodity on the target: none serves one here
        /// but a standing sim's Standing, so a sim does it standing.</summary>
        public virtual bool Satisfies(CommodityKind kind, IGameObject target) { return false; }

        public virtual bool Satisfies(Sims3.Gameplay.Autonomy.PreconditionOptions options, IGameObject target, CommodityKind requiredCheck) { return Satisfies(requiredCheck, target); }

        /// <summary>Whether the sim may take this posture from the one it is in: from any, here.</summary>
        public virtual bool Compatible(Posture currentPosture) { return true; }

        /// <summary>The interaction that takes the sim out of the posture to standing: none for one
        /// that stands.</summary>
        public virtual InteractionInstance GetStandingTransition() { return null; }

        /// <summary>The interaction that takes the sim out of the posture when it is cancelled.</summary>
        public virtual InteractionInstance GetCancelTransition() { return null; }

        /// <summary>The state machine that the posture's animation runs on.</summary>
        public virtual StateMachineClient GetPostureStateMachine() { return null; }

        public delegate StateMachineClient GetStateMachineDelegate();

        /// <summary>The posture's state machine for an interaction that animates in it: here the
        /// one that the interaction's delegate builds.</summary>
        public StateMachineClient GetPostureStateMachine(PostureInteractions kind, GetStateMachineDelegate del) { return del(); }

        /// <summary>The posture's name, and whether the game sets it up by itself (a stand, a sit).</summary>
        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public virtual bool Implicit
        {
            get { return true; }
        }

        /// <summary>Whether the sim idles in the posture by the game's logic.</summary>
        public virtual bool PerformIdleLogic
        {
            get { return true; }
        }

        public virtual bool AllowsNormalSocials() { return true; }

        public virtual bool AllowsReactionOverlay() { return true; }

        public virtual bool AllowsRouting() { return true; }

        /// <summary>How much the motive decays over the hours in the posture: as it would standing.</summary>
        public virtual float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed) { return 0f; }

        /// <summary>The posture's parameter of the animations.</summary>
        /// <summary>The posture that the sim was in before this one.</summary>
        public Posture PreviousPosture;

        /// <summary>The interactions that the posture offers on the sim: none of the base's own.</summary>
        public virtual void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results) { }

        /// <summary>The posture's idle animation, and where it leaves the sim.</summary>
        public virtual BridgeOrigin Idle() { return null; }

        public virtual Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter() { return Sims3.SimIFace.Enums.ScriptPosture.eStand; }

        /// <summary>How well the posture meets the condition on the target: not at all, by default.</summary>
        public virtual float Satisfaction(CommodityKind condition, IGameObject target) { return 0f; }

        /// <summary>The game calls it as the sim leaves the posture, when its queue empties, and to
        /// shoo the others from it.</summary>
        public virtual void OnExitPosture() { }

        public virtual void OnInteractionQueueEmpty() { }

        public virtual void Shoo(bool yield, System.Collections.Generic.List<Sim> shooers) { }

        /// <summary>The interactions that the posture adds to the sim.</summary>
        protected virtual void PopulateInteractions() { }

        /// <summary>The posture that the sim has after a reset of the object: standing.</summary>
        public virtual Posture OnReset(IGameObject objectBeingReset) { return new Sim.StandingPosture(); }
    }

    /// <summary>A sim holding a baby or toddler in its arms.</summary>
    public class CarryingChildPosture : Posture
    {
        public Sim Child;

        public CarryingChildPosture() : base(StateMachineClient.Acquire(null, "carry")) { }

        /// <summary>The social mood of holding the child ends: nothing to undo here.</summary>
        public void RemoveSocialBoost() { }

        public override IGameObject Container
        {
            get { return Child; }
        }

        /// <summary>Sets a toddler down into the object's slot for an interaction there.</summary>
        public void SnapToddler(GameObject target) { }
    }

    public class CarryingPetPosture
    {
        public Sim CarriedPet;
    }

    public enum LookAtJointFilter
    {
        Head,
        Face,
    }

    public class LookAtManager
    {
        public void DisableLookAts() { }
        public void EnableLookAts() { }
        public void SetInteractionLookAt(IGameObject target, int priority) { }
        public void SetInteractionLookAt(IGameObject target, int priority, LookAtJointFilter filter) { }
        public void SetInteractionLookAtThreshold(float threshold) { }
        public void ConsiderReactionLookAt(IGameObject target, int priority, LookAtJointFilter filter) { }
        public void ClearInteractionLookAt() { }
    }

    /// <summary>A sim's motives, from -100 to 100; the host changes none on its own.</summary>
    public class Motives
    {
        private readonly Dictionary<CommodityKind, float> mValues = new Dictionary<CommodityKind, float>();

        /// <summary>Fills each of the sim's motives to the top, untraced (the game keeps them so).</summary>
        public void MaxEverything()
        {
            foreach (CommodityKind kind in sHumanMotives)
            {
                Keep(kind, 100f);
            }
        }

        internal static readonly CommodityKind[] sHumanMotives = { CommodityKind.Hunger, CommodityKind.Energy, CommodityKind.Fun, CommodityKind.Bladder, CommodityKind.Hygiene, CommodityKind.Social };

        /// <summary>Whether the sim has the motive: a human has the six basic ones.</summary>
        public bool HasMotive(CommodityKind kind) { return Array.IndexOf(sHumanMotives, kind) >= 0; }

        /// <summary>The motive that a commodity of the motive's own (FunInternal, ...) stands for.</summary>
        private static CommodityKind Motive(CommodityKind kind)
        {
            switch (kind)
            {
                case CommodityKind.FunInternal: return CommodityKind.Fun;
                case CommodityKind.HygieneInternal: return CommodityKind.Hygiene;
                default: return kind;
            }
        }

        /// <summary>A motive's value; a new sim starts with each at 50.</summary>
        public float GetValue(CommodityKind kind)
        {
            kind = Motive(kind);
            float value;
            return mValues.TryGetValue(kind, out value) ? value : 50f;
        }

        /// <summary>Sets the motive, traced as a change.</summary>
        public void SetValue(CommodityKind kind, float value)
        {
            kind = Motive(kind);
            float delta = value - GetValue(kind);
            mValues[kind] = value;
            if (delta != 0f)
                Host.Log("motive " + kind + ": " + (delta >= 0 ? "+" : "") + delta + " (now " + value + ")");
        }

        /// <summary>Sets the motive untraced, as it moves over time, within its range.</summary>
        internal void Keep(CommodityKind kind, float value) { mValues[Motive(kind)] = Math.Max(-100f, Math.Min(100f, value)); }

        public void ChangeValue(CommodityKind kind, float delta)
        {
            SetValue(kind, Math.Max(-100f, Math.Min(100f, GetValue(kind) + delta)));
        }

        /// <summary>Fills the motive as the interaction runs its minutes: full when it is done.</summary>
        public void LerpToFill(InteractionInstance interaction, CommodityKind kind, float minutes)
        {
            ChangeValue(kind, 100f - GetValue(kind));
        }

        public Motive GetMotive(CommodityKind kind) { return new Motive(this, kind); }

        public float GetMin(CommodityKind kind) { return -100f; }

        public bool IsMax(CommodityKind kind) { return GetValue(kind) >= 100f; }

        /// <summary>Whether the sim is sleepy: Energy at -50 or less.</summary>
        public bool IsSleepy() { return GetValue(CommodityKind.Energy) <= -50f; }

        /// <summary>The sim is worn out: Energy at its bottom.</summary>
        public void SetExhausted() { SetValue(CommodityKind.Energy, -100f); }

        /// <summary>Whether the sim is too stressed for a chore: a motive in distress (-80 or less).</summary>
        public bool StressInteractionTest()
        {
            foreach (float value in mValues.Values)
            {
                if (value <= -80f)
                {
                    return true;
                }
            }
            return false;
        }

        public float GetMax(CommodityKind kind) { return 100f; }

        public void SetMax(CommodityKind kind)
        {
            if (GetValue(kind) < GetMax(kind))
            {
                ChangeValue(kind, GetMax(kind) - GetValue(kind));
            }
        }

        public bool InMotiveDistress
        {
            get { return false; }
        }

        /// <summary>The moodlet of the motive in distress, if any: as InMotiveDistress, none.</summary>
        public Buff MotiveInDistress
        {
            get { return null; }
        }

        public bool StressExitCheck() { return false; }
    }

    public class Sim : GameObject, IActor
    {
        public enum WalkStyle
        {
            Walk,
            Run,
            WalkXTime,
            WalkIdle,
        }

        public enum CensorType
        {
            None,
            BathroomFunctions,
            FullBody,
            LowerBody,
            FullHeight,
            Sex,
        }

        public bool IsCat
        {
            get { return SimDescription.IsCat; }
        }

        public void EnableCensor(CensorType type) { }

        public void AutoEnableCensor() { }

        /// <summary>Routes to the first of the slots at once.</summary>
        public bool RouteToSlotList(IGameObject target, Slot[] slots, out int slotIndex)
        {
            slotIndex = 0;
            return true;
        }

        public static class ContainmentSlots
        {
            public const Slot Mouth = (Slot)0x2E5D1AB0;
            public const Slot RightHand = (Slot)0x6D5A2D4B;
            public const Slot LeftHand = (Slot)0x6D5A2D4C;
            public const Slot L_Bracelet = (Slot)0x6D5A2D4D;
            public const Slot RightEarring = (Slot)0x6D5A2D4E;
        }

        /// <summary>The state machine of what the sim carries, while it carries something.</summary>
        public StateMachineClient CarryStateMachine;

        public GameObject GetObjectInRightHand() { return CarrySystem.HeldBy(this); }

        /// <summary>The sim strolls a little way off: the host's lot has room everywhere.</summary>
        public bool Wander(float min, float max, RouteDistancePreference preference, int[] rooms, bool b, object c, bool d) { return true; }

        public bool Wander(float min, float max, RouteDistancePreference preference, int[] rooms, bool b) { return true; }

        public static float kPortalIntersectRadius = 0.5f;

        /// <summary>The sim leaves the cane, backpack or jetpack posture that it is in: the host's
        /// sims take none.</summary>
        public void PopCanePostureIfNecessary() { }

        public void PopBackpackPostureIfNecessary() { }

        public void PopJetpackPostureIfNecessary() { }

        /// <summary>Whether the sim is in a social with another now.</summary>
        public bool IsSocializing
        {
            get { return CurrentInteraction is Sims3.Gameplay.Socializing.SocialInteractionBase; }
        }

        public readonly Sims3.Gameplay.Opportunities.OpportunityManager OpportunityManager = new Sims3.Gameplay.Opportunities.OpportunityManager();

        public OccultManager OccultManager
        {
            get { return SimDescription.OccultManager; }
        }
        public bool IsPerformingAService;

        /// <summary>Changes the sim into the outfit that the reason calls for, when the
        /// interaction's animation reaches its clothes change (at once here) or on ChangeOutfit.</summary>
        public class SwitchOutfitHelper : IDisposable
        {
            private readonly Sim mSim;
            private readonly OutfitCategories mCategory;
            private bool mChanged;

            public SwitchOutfitHelper() { }

            public SwitchOutfitHelper(Sim sim, ClothesChangeReason reason)
            {
                mSim = sim;
                mCategory = OutfitFor(reason);
            }

            public SwitchOutfitHelper(Sim sim, ClothesChangeReason reason, OutfitCategories category)
            {
                mSim = sim;
                mCategory = category;
            }

            public SwitchOutfitHelper(Sim sim, ClothesChangeReason reason, OutfitCategories category, bool b) : this(sim, reason, category) { }

            public SwitchOutfitHelper(Sim sim, ResourceKey key)
            {
                string special;
                mSim = sim;
                mCategory = sim.SimDescription.OutfitCategoryOf(key, out special);
            }

            public static OutfitCategories OutfitFor(ClothesChangeReason reason)
            {
                switch (reason)
                {
                    case ClothesChangeReason.GoingToShower:
                    case ClothesChangeReason.GoingToTakeShower:
                    case ClothesChangeReason.GoingToBathe:
                        return OutfitCategories.Naked;
                    case ClothesChangeReason.Exercise:
                    case ClothesChangeReason.GoingToWorkOut:
                        return OutfitCategories.Athletic;
                    default:
                        return OutfitCategories.Everyday;
                }
            }

            public bool WillChange
            {
                get { return mSim.CurrentOutfitCategory != mCategory; }
            }

            public void Start() { }

            public void Wait(bool changeNow) { }

            public void AddScriptEventHandler(InteractionInstance interaction) { ChangeOutfit(); }

            public void ChangeOutfit()
            {
                if (!mChanged && WillChange)
                {
                    mSim.SwitchToOutfitWithoutSpin(mCategory);
                }
                mChanged = true;
            }

            public void Abort() { mChanged = true; }

            public void Dispose() { }
        }

        /// <summary>The sim changes into its outfit of the selected key.</summary>
        public sealed class ChangeClothes : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, ChangeClothes>
            {
            }

            protected override bool Run()
            {
                string special;
                OutfitCategories category = Actor.SimDescription.OutfitCategoryOf((ResourceKey)SelectedObjects[0], out special);
                if (category == OutfitCategories.None)
                {
                    return false;
                }
                Actor.CurrentOutfitCategory = category;
                Host.Log(Actor.FullName + " changed into " + (special ?? category.ToString()));
                return true;
            }
        }

        public void SwitchToOutfitWithSpin(ClothesChangeReason reason) { SwitchToOutfitWithoutSpin(SwitchOutfitHelper.OutfitFor(reason)); }

        public void SwitchToOutfitWithSpin(ClothesChangeReason reason, OutfitCategories category) { SwitchToOutfitWithoutSpin(category); }

        public OutfitCategories GetCurrentOutfitCategoryFromOutfitInGameObject() { return CurrentOutfitCategory; }

        /// <summary>Whether the sim is in a daredevil's performance.</summary>
        public bool DaredevilPerforming
        {
            get { return BuffManager.HasElement(BuffNames.DaredevilPerforming); }
        }

        /// <summary>What the sim's autonomy reads: its motives.</summary>
        /// <summary>The game's mopping of the puddles near the sim: traced.</summary>
        public sealed class MopPuddles : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, MopPuddles>
            {
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " mops the puddles");
                return true;
            }
        }

        public class SimAutonomy : Sims3.Gameplay.Autonomy.Autonomy
        {
            public Motives Motives;
            public bool AutonomyDisabled;
            /// <summary>Whether autonomy may pick the sim's larger plans (going out, ...).</summary>
            public bool AllowedToRunMetaAutonomy = true;
            public readonly Sims3.Gameplay.Situations.SituationComponent SituationComponent = new Sims3.Gameplay.Situations.SituationComponent();
            private int mDisabledCount;

            /// <summary>Turns the sim's autonomy off once more; it is on again when each is undone.</summary>
            public void IncrementAutonomyDisabled()
            {
                mDisabledCount++;
                AutonomyDisabled = true;
            }

            public void DecrementAutonomyDisabled()
            {
                mDisabledCount = Math.Max(0, mDisabledCount - 1);
                AutonomyDisabled = mDisabledCount > 0;
            }

            /// <summary>The social that autonomy would pick toward the sim: the host's autonomy picks none.</summary>
            public InteractionInstance FindBestSocial(Sim target) { return null; }

            /// <summary>The best action for the commodity: the host's autonomy picks none.</summary>
            public InteractionInstance FindBestActionForCommodity(CommodityKind kind, AutonomySearchType searchType) { return null; }

            public InteractionInstance FindBestActionForCommodityOnLot(CommodityKind kind, Lot lot, AutonomySearchType searchType) { return null; }
        }

        public readonly IdleManager IdleManager = new IdleManager();
        /// <summary>The alarm that repeats a crying baby's cry, if it cries.</summary>
        public AlarmHandle CryingAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>The minutes between the cries of a crying baby.</summary>
        public static float CryingBabyPulseTime = 15f;

        /// <summary>The baby or toddler cries on its lot for its causes, where the household hears it.</summary>
        public void CryingBabyInLot()
        {
            IdleManager.IsCrying = true;
            Host.Log(FullName + " cries (" + IdleManager.cryingCauses + ")");
        }

        /// <summary>The sim's job where it is a skill-based career (a writer, a gardener, ...).</summary>
        public SkillBasedCareer OccupationAsSkillBasedCareer
        {
            get { return CareerManager.Occupation as SkillBasedCareer; }
        }

        /// <summary>Moves the sims within the radius out of the way: nothing stands in the way here.</summary>
        public void PushSims(Vector3 position, float radius, bool b) { }

        /// <summary>Every sim on a lot has been greeted there by the host's household.</summary>
        public bool IsGreetedOnLot(Lot lot) { return LotCurrent == lot; }

        private SimAutonomy mAutonomy;

        public SimAutonomy Autonomy
        {
            get { return mAutonomy ?? (mAutonomy = new SimAutonomy { Motives = Motives }); }
        }

        /// <summary>Whether other sims may start socials with the sim.</summary>
        public bool SocialsDisabled;

        public void DisableSocialsOnSim() { SocialsDisabled = true; }

        /// <summary>The sim leaves its posture for the one it was in before (or standing).</summary>
        public void PopPosture()
        {
            Posture.OnExitPosture();
            Posture = Posture.PreviousPosture ?? new StandingPosture();
        }

        public Career OccupationAsCareer
        {
            get { return CareerManager.OccupationAsCareer; }
        }

        /// <summary>Whether the sim can stand at the point on the lot: every point of the host's lots.</summary>
        public bool IsPointInLotSafelyRoutable(Lot lot, Vector3 point) { return true; }

        /// <summary>Whether the player controls the sim now.</summary>
        public bool IsActiveSim
        {
            get { return this == PlumbBob.SelectedActor; }
        }

        /// <summary>Whether the sim may stay while the other wants privacy: a member of its household may.</summary>
        public bool CanIgnoreNormalPrivacySituationsWith(Sim other) { return other.Household == Household; }

        /// <summary>The sim changes back into its everyday wear, as the game's last outfit.</summary>
        public void SwitchToPreviousOutfitWithSpin() { SwitchToOutfitWithoutSpin(OutfitCategories.Everyday); }

        /// <summary>The outfit that the reason calls for; the sim has one of each.</summary>
        public bool GetOutfitForClothingChange(ClothesChangeReason reason, out OutfitCategories category)
        {
            category = SwitchOutfitHelper.OutfitFor(reason);
            return true;
        }

        /// <summary>Puts the sim in formal wear where the lot holds a cocktail party: the host's
        /// lots hold none.</summary>
        public static void SwitchToFormalOutfitIfCocktail(Sim sim, Lot lot) { }

        /// <summary>The sim has been greeted on the lot, as a host greets a guest.</summary>
        public void GreetSimOnLot(Lot lot) { }

        /// <summary>The sim leaves for home: it drops what it was doing; traced.</summary>
        public static void MakeSimGoHome(Sim sim, bool b)
        {
            sim.InteractionQueue.CancelAllInteractions();
            Host.Log(sim.FullName + " goes home");
        }

        public bool IsAtHome
        {
            get { return LotCurrent != null && LotCurrent == LotHome; }
        }

        /// <summary>Whether the sim is a robot of the future: the host's sims are not.</summary>
        public bool IsEP11Bot
        {
            get { return false; }
        }

        /// <summary>Whether the sim is an animal: the host's humans are not.</summary>
        public bool IsPet
        {
            get { return !SimDescription.IsHuman; }
        }

        public void EnableSocialsOnSim() { SocialsDisabled = false; }

        /// <summary>Gives the sim an interaction that it offers only itself.</summary>
        public void AddSoloInteraction(ISoloInteractionDefinition definition) { AddInteraction(definition); }

        public void RemoveSoloInteraction(ISoloInteractionDefinition definition) { RemoveInteractionByType(definition); }

        public readonly InteractionQueue InteractionQueue;
        public readonly LookAtManager LookAtManager = new LookAtManager();
        public readonly Motives Motives = new Motives();
        private readonly Inventory mInventory;

        public override Inventory Inventory
        {
            get { return mInventory; }
        }
        public ExitReason ExitReason;
        public AlarmHandle AmbitiousToAdvanceHandle = AlarmHandle.kInvalidHandle;

        public Sim(SimDescription description)
        {
            SimDescription = description;
            description.CreatedSim = this;
            InteractionQueue = new InteractionQueue(this);
            mInventory = new Inventory(this);
            BuffManager = new BuffManager(this);
        }

        public SimDescription SimDescription { get; private set; }
        public BuffManager BuffManager { get; private set; }
        /// <summary>How far the sim has read each book, by the book's id.</summary>
        public readonly Dictionary<string, Sims3.Gameplay.Objects.ReadBookData> ReadBookDataList = new Dictionary<string, Sims3.Gameplay.Objects.ReadBookData>();
        public readonly CareerManager CareerManager = new CareerManager();

        public Household Household
        {
            get { return SimDescription.Household; }
        }

        public TraitManager TraitManager
        {
            get { return SimDescription.TraitManager; }
        }
        public Lot LotHome { get; set; }

        public SkillManager SkillManager
        {
            get { return SimDescription.SkillManager; }
        }

        public InteractionInstance CurrentInteraction
        {
            get { return InteractionQueue.GetCurrentInteraction(); }
        }

        public string FullName
        {
            get { return SimDescription.FullName; }
        }

        public string Name
        {
            get { return SimDescription.FullName; }
        }

        public bool IsFemale
        {
            get { return SimDescription.IsFemale; }
        }

        public bool IsSelectable
        {
            get { return Household == Household.ActiveHousehold; }
        }

        public bool IsInActiveHousehold
        {
            get { return Household == Household.ActiveHousehold; }
        }

        public int FamilyFunds
        {
            get { return Household.FamilyFunds; }
        }

        public void ModifyFunds(int delta) { Household.ModifyFamilyFunds(delta); }

        public bool HasTrait(TraitNames trait) { return TraitManager.HasElement(trait); }

        public bool IsInAutonomousInteraction() { return CurrentInteraction != null && CurrentInteraction.Autonomous; }

        public void AddExitReason(ExitReason reason)
        {
            ExitReason |= reason;
            if (OnExitReasonsAdded != null)
            {
                OnExitReasonsAdded(reason);
            }
        }

        public bool HasInventory
        {
            get { return Inventory != null; }
        }

        /// <summary>A speech balloon over the sim: nothing is drawn.</summary>
        public void CreateSpeechBalloon(string name) { }

        /// <summary>The cane that the sim walks with: the host's sims have none.</summary>
        public Sims3.Gameplay.Objects.Cane GetActiveCane() { return null; }

        public bool HasExitReason(ExitReason reason) { return (ExitReason & reason) != ExitReason.None; }

        public bool HasExitReason() { return ExitReason != ExitReason.None; }

        public bool OnlyHasExitReason(ExitReason reason) { return ExitReason == reason; }

        private readonly Dictionary<Sim, Relationship> mRelationships = new Dictionary<Sim, Relationship>();

        public Relationship GetRelationship(Sim other, bool create)
        {
            Relationship relationship;
            if (!mRelationships.TryGetValue(other, out relationship) && create)
            {
                relationship = new Relationship(this, other);
                mRelationships[other] = relationship;
                other.mRelationships[this] = relationship;
            }
            return relationship;
        }

        /// <summary>The sim's relationships with other sims.</summary>
        public ICollection<Relationship> Relationships
        {
            get { return mRelationships.Values; }
        }

        public Route CreateRoute() { return new Route(); }

        /// <summary>The sim greets a visitor to its lot: a social, traced.</summary>
        public void GreetSimOnMyLotIfPossible(Sim visitor)
        {
            if (visitor.Household != Household)
            {
                ForceSocial(this, visitor, "Greet", InteractionPriorityLevel.UserDirected, false, false, false);
            }
        }

        public void SwitchToOutfitWithHiding(OutfitCategories category, object outfit, int index) { SwitchToOutfitWithoutSpin(category); }

        public bool DoRoute(Route route) { return true; }

        public void ClearExitReasons() { ExitReason = ExitReason.None; }

        public void RemoveExitReason(ExitReason reason) { ExitReason &= ~reason; }

        /// <summary>Routing succeeds at once; the check fails while another sim uses the target.</summary>
        public bool RouteToSlotAndCheckInUse(IGameObject target, Slot slot)
        {
            GameObject obj = target as GameObject;
            return obj == null || obj.ActorsUsingMe.TrueForAll(delegate(Sim s) { return s == this; });
        }

        public bool RouteToObjectRadius(IGameObject target, float radius) { return true; }

        public bool RouteToSlot(IGameObject target, Slot slot) { return true; }

        public bool CanRouteToPoint(Vector3 point) { return true; }

        /// <summary>Whether the sim has left the world (died, moved out).</summary>
        public bool HasBeenDestroyed
        {
            get { return LotCurrent == null; }
        }

        /// <summary>Routing finishes at once: the sim stands at the point.</summary>
        public bool RouteToPoint(Vector3 point)
        {
            Position = point;
            return true;
        }

        /// <summary>The sim that the player controls.</summary>
        public static Sim ActiveActor
        {
            get { return PlumbBob.SelectedActor; }
        }

        public static class FXJoints
        {
            public static readonly Slot LeftForearm = Slots.Hash("LeftForearm");
            public static readonly Slot RightForearm = Slots.Hash("RightForearm");
            public static readonly Slot LeftThigh = Slots.Hash("LeftThigh");
            public static readonly Slot RightThigh = Slots.Hash("RightThigh");
            public static readonly Slot Pelvis = Slots.Hash("Pelvis");
            public static readonly Slot LowerLip = Slots.Hash("LowerLip");
            public static readonly Slot Spine2 = Slots.Hash("Spine2");
            public static readonly Slot LeftFoot = Slots.Hash("LeftFoot");
        }

        /// <summary>Whether the sim is under a buff that transforms it: the host knows the zombie's.</summary>
        public bool DoesSimHaveTransformationBuff() { return BuffManager.HasElement(BuffNames.Zombied); }

        public bool RouteToObjectRadiusAndCheckInUse(IGameObject target, float radius) { return RouteToSlotAndCheckInUse(target, Slot.None); }

        public bool IsHuman
        {
            get { return SimDescription.Species == CASAgeGenderFlags.Human; }
        }

        public void PlaySoloAnimation(string animation, bool yield) { }

        public void PlaySoloAnimation(string animation) { }

        /// <summary>The length of a nap, in sim-minutes.</summary>
        public static float NapLengthInMinutes = 60f;

        public int RoomId;
        public bool IsSleeping;

        public void DoPreSleepRoutine(GameObject bed) { }

        public void SetIsSleeping(bool sleeping)
        {
            if (IsSleeping != sleeping)
            {
                Host.Log(FullName + (sleeping ? " falls asleep" : " wakes up"));
            }
            IsSleeping = sleeping;
        }

        public bool AbleToNap(bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, GameObject target) { return true; }

        /// <summary>Routes to the first of the slots; fails while another sim uses the target.</summary>
        public bool RouteToSlotListAndCheckInUse(IGameObject target, Slot[] slots, out int slotIndex)
        {
            slotIndex = 0;
            return RouteToSlotAndCheckInUse(target, slots[0]);
        }

        public void PlayRouteFailure() { }

        public void PlayRouteFailure(Sim blocker) { }

        public void PlayRouteFailure(GameObject target) { }

        public void SetNewAlarmTime(AlarmHandle handle, float time, TimeUnit unit) { }

        public void ShowTNSIfSelectable(string text, StyledNotification.NotificationStyle style, ObjectGuid customIcon, ObjectGuid objectId)
        {
            ShowTNSIfSelectable(text, style);
        }

        public void ShowTNSIfSelectable(string text, StyledNotification.NotificationStyle style, ObjectGuid objectId) { ShowTNSIfSelectable(text, style); }

        public void ShowTNSAndPlayStingIfSelectable(string text, StyledNotification.NotificationStyle style, ObjectGuid a, ObjectGuid b, string sting) { ShowTNSIfSelectable(text, style); }

        public Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager ThoughtBalloonManager
        {
            get { return new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager(this); }
        }

        public void ShowTNSIfSelectable(string text, StyledNotification.NotificationStyle style)
        {
            if (IsSelectable)
            {
                StyledNotification.Show(new StyledNotification.Format(text, style));
            }
        }

        public bool PlayReaction(ReactionTypes reaction, IGameObject target, ReactionSpeed speed) { return true; }

        public void PlayReaction(ReactionTypes reaction, ReactionSpeed speed) { }

        public void Kill(SimDescription.DeathType deathType)
        {
            Kill(deathType, null);
        }

        /// <summary>The sim dies: it finishes what it is doing, then leaves its household and lot.</summary>
        public void Kill(SimDescription.DeathType deathType, GameObject killer)
        {
            SimDescription.Dead = true;
            Host.Log(FullName + " died: " + deathType + (killer != null ? " (" + killer + ")" : ""));
            foreach (InteractionInstance queued in InteractionQueue.InteractionList.GetRange(1, InteractionQueue.InteractionList.Count - 1))
            {
                Host.Log("dropped: " + queued.GetInteractionName() + " (" + FullName + " died)");
                InteractionQueue.InteractionList.Remove(queued);
            }
            Household.Remove(SimDescription);
            if (LotCurrent != null)
            {
                LotCurrent.Objects.Remove(this);
            }
        }

        public Sims3.Gameplay.Services.Service Service;

        /// <summary>The child or pet that the sim carries, if any: the host's sims carry none.</summary>
        /// <summary>A sim standing on its own feet.</summary>
        public class StandingPosture : Posture
        {
            public override bool Satisfies(CommodityKind kind, IGameObject target) { return kind == CommodityKind.Standing; }
        }

        private Posture mPosture = new StandingPosture();

        /// <summary>The sim's posture: taking one adds its interactions, leaving one takes them away.</summary>
        public Posture Posture
        {
            get { return mPosture; }
            set
            {
                if (mPosture != null)
                {
                    mPosture.Leave();
                }
                if (value != null && value != mPosture)
                {
                    value.PreviousPosture = mPosture;
                }
                mPosture = value;
                if (value != null)
                {
                    value.Enter();
                    if (mPostureMotiveAlarm == AlarmHandle.kInvalidHandle && !(value is StandingPosture))
                    {
                        mPostureMotiveAlarm = AddAlarmRepeating(1f, TimeUnit.Minutes, UpdatePostureMotives, "posture motives");
                    }
                    if (!(value is StandingPosture))
                    {
                        // A sim with nothing to do asks its new posture what next.
                        Host.StartQueue(this);
                    }
                }
            }
        }

        private AlarmHandle mPostureMotiveAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>The game's motive tick: each sim-minute the sim's posture moves its motives by
        /// the amounts that it gives for the time.</summary>
        private void UpdatePostureMotives()
        {
            foreach (CommodityKind kind in Motives.sHumanMotives)
            {
                if (mPosture == null)
                {
                    return;
                }
                float value = Motives.GetValue(kind);
                Motives.Keep(kind, value + mPosture.GetPostureMotiveDecayUpdate(value, kind, 1f / 60f));
            }
        }

        /// <summary>The sim's own standing posture.</summary>
        public Posture Standing
        {
            get { return new StandingPosture(); }
        }

        public delegate void ExitReasonsAddedCallback(ExitReason reasons);

        /// <summary>Raised as exit reasons are added to the sim.</summary>
        public event ExitReasonsAddedCallback OnExitReasonsAdded;

        /// <summary>Whether the player's pie menu is off for the sim.</summary>
        public bool DisablePieMenuOnSim;

        public Genealogy Genealogy
        {
            get { return SimDescription.Genealogy; }
        }

        /// <summary>A thought balloon for the sim of the name.</summary>
        public Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData CreateBalloon(string name, object a, object b, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes type, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonPriority priority, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonDuration duration, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonCooldown cooldown, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis axis, bool c, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonFlags flags)
        {
            return new Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(name);
        }

        IPosture IActor.Posture
        {
            get { return Posture; }
        }

        public CarryingChildPosture CarryingChildPosture
        {
            get { return Posture as CarryingChildPosture; }
        }

        public void LoopIdle() { }

        public const float kWaitForExitReasonDefaultTime = 1f;

        /// <summary>Waits the sim-minutes for the sim to get an exit reason in the mask.</summary>
        public bool WaitForExitReason(float minutes, ExitReason mask)
        {
            Simulator.Sleep((uint)Sims3.Gameplay.Utilities.SimClock.ConvertToTicks(minutes, TimeUnit.Minutes));
            return HasExitReason(mask);
        }

        /// <summary>The sim's mood: the sum of its buffs' mood values.</summary>
        public class SimMoodManager
        {
            private readonly Sim mSim;

            public SimMoodManager(Sim sim) { mSim = sim; }

            private float mEffects;

            /// <summary>Adds a mood of its own to the sim's, on the axis.</summary>
            public void AddEffect(MoodAxis axis, int value)
            {
                mEffects += value;
                Host.Log("mood " + axis + " +" + value + " on " + mSim.FullName);
            }

            /// <summary>Whether the sim's mood is deep in the negative.</summary>
            public bool IsInStrongNegativeMood
            {
                get { return MoodValue <= -50f; }
            }

            /// <summary>The motive that the sim's mood hangs on most: none, as the host's moods
            /// come from buffs only.</summary>
            public MoodAxis GetMoodAxis
            {
                get { return MoodAxis.None; }
            }

            public float MoodValue
            {
                get
                {
                    float mood = mEffects;
                    foreach (BuffInstance buff in mSim.BuffManager.List)
                    {
                        mood += buff.mEffectValue;
                    }
                    return mood;
                }
            }
        }

        public SimMoodManager MoodManager
        {
            get { return new SimMoodManager(this); }
        }

        /// <summary>The game's fright of a sim at an object that scares it: runs plainly.</summary>
        public sealed class FreakOutAtObject : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, FreakOutAtObject>
            {
            }

            protected override bool Run() { return true; }
        }

        /// <summary>The body shape that a workout moves the sim toward: nothing is drawn.</summary>
        public void AddCardioDelta(float daysToReachShape) { }

        public void AddMuscleDelta(float daysToReachShape) { }

        public void ResetShapeDelta() { }
        public CarryingPetPosture CarryingPetPosture;

        public float GetDistanceToObject(IGameObject obj) { return 1f; }

        public string GetLocalizedName() { return FullName; }

        public void RouteAway(float min, float max, bool a, InteractionPriority priority, bool b, bool c, bool d, RouteDistancePreference preference)
        {
            Host.Log(FullName + " routes away " + min + "-" + max + " m");
        }

        public void RouteAway(float min, float max, bool a, InteractionPriority priority, bool b)
        {
            RouteAway(min, max, a, priority, b, false, false, RouteDistancePreference.NoPreference);
        }

        public OutfitCategories CurrentOutfitCategory = OutfitCategories.Everyday;

        public void ParentToRightHand(IGameObject obj) { }

        public enum ClothesChangeReason
        {
            GoHome,
            ComingOutOfShower,
            Exit,
            GoingToShower,
            GoingToTakeShower,
            Exercise,
            GoingToWorkOut,
            Unspecified,
            Invalid,
            Force,
            Undressing,
            GoingToBathe,
            GoingToSchool,
            GoingToWork,
            GoingToGym,
            GettingOutOfBath,
            Forced,
            Random,
        }

        public bool IsAtWork;

        public bool IsMale
        {
            get { return !IsFemale; }
        }

        /// <summary>Makes the sim start a social with the target; it is traced, not played out.</summary>
        public static void ForceSocial(Sim actor, Sim target, string social, InteractionPriorityLevel priority, bool a, bool b, bool c)
        {
            Host.Log("social: " + social + " (" + actor.FullName + " with " + target.FullName + ")");
        }

        public InteractionPriority InheritedPriority() { return new InteractionPriority(InteractionPriorityLevel.UserDirected); }

        public OutfitCategories ChooseRandomOutfitCategoryOtherThanCurrent(OutfitCategories fallback)
        {
            return CurrentOutfitCategory == OutfitCategories.Everyday ? OutfitCategories.Swimwear : OutfitCategories.Everyday;
        }

        public object ChooseValidKeyForRandomOutfitCategoryOtherThanCurrent() { return ChooseRandomOutfitCategoryOtherThanCurrent(OutfitCategories.Everyday); }

        public void PushSwitchToOutfitInteraction(ClothesChangeReason reason, OutfitCategories category)
        {
            SwitchToOutfitWithoutSpin(category);
        }

        public void SwitchToOutfitWithoutSpin(OutfitCategories category)
        {
            CurrentOutfitCategory = category;
            CurrentOutfitIndex = 0;
            Host.Log(FullName + " changed into " + category);
        }

        public void SwitchToOutfitWithoutSpin(ClothesChangeReason reason, OutfitCategories category) { SwitchToOutfitWithoutSpin(category); }

        public void SwitchToOutfitWithoutSpin(ClothesChangeReason reason, OutfitCategories category, bool b) { SwitchToOutfitWithoutSpin(category); }

        public void SwitchToOutfitWithoutSpin(OutfitCategories category, SimOutfit outfit, int index)
        {
            SwitchToOutfitWithoutSpin(category);
            CurrentOutfitIndex = index;
        }

        /// <summary>The sim changes into its outfit of the key.</summary>
        public void SwitchToOutfitWithSpin(ResourceKey key)
        {
            string special;
            CurrentOutfitCategory = SimDescription.OutfitCategoryOf(key, out special);
            CurrentOutfitIndex = SimDescription.HasOutfit(CurrentOutfitCategory, key);
            Host.Log(FullName + " changed into " + (key.Name ?? CurrentOutfitCategory.ToString()));
        }

        public int CurrentOutfitIndex;

        public SimOutfit CurrentOutfit
        {
            get { return SimDescription.GetOutfit(CurrentOutfitCategory, CurrentOutfitIndex); }
        }

        public delegate void PlayReactionCallback(Sim reactor, GameObject target, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded);

        /// <summary>The sim plays the reaction at once; the callback hears that it did.</summary>
        public void PlayReaction(ReactionTypes reaction, ReactionSpeed speed, GameObject target, PlayReactionCallback callback)
        {
            callback(this, target, reaction, speed, true);
        }

        /// <summary>Whether the sim stands with nothing to do.</summary>
        public bool IsStandingIdle
        {
            get { return CurrentInteraction == null; }
        }

        public bool CanSeeObject(GameObject obj) { return true; }

        /// <summary>Whether the sim is not of the player's household.</summary>
        public bool IsNPC
        {
            get { return Household != Household.ActiveHousehold; }
        }

        public delegate void GroupTalkDelegate(bool isSpeaking);

        /// <summary>The game's giving of a gift: an object may refuse to be given.</summary>
        public static class GiveGift
        {
            public interface IGiveGiftCustomTest
            {
                bool CanBeGivenAsGift(Sim giver);
            }
        }

        /// <summary>Whether the sim talks with the others at what it does: while another sim's
        /// interaction is one that talks too.</summary>
        public bool ShouldDoGroupTalk()
        {
            foreach (Sim other in LotCurrent.GetSims())
            {
                if (other != this && other.CurrentInteraction is IGroupTalk)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The sim talks with the others: nothing is heard.</summary>
        /// <summary>The sim talks with the others in its group talk: traced; whether it did.</summary>
        public bool DoGroupTalk(GroupTalkDelegate start, GroupTalkDelegate end, bool b)
        {
            if (!HasGroupTalk)
            {
                return false;
            }
            Host.Log(FullName + " chats with " + string.Join(", ", GroupTalkMembers.FindAll(delegate(Sim s) { return s != this; }).ConvertAll(delegate(Sim s) { return s.FullName; }).ToArray()));
            return true;
        }

        /// <summary>The sims that take part in the sim's group talk: those of the lot in an
        /// interaction on the same object as it.</summary>
        public List<Sim> GroupTalkMembers
        {
            get
            {
                IGameObject target = CurrentInteraction != null ? CurrentInteraction.Target : null;
                return LotCurrent == null || target == null ? new List<Sim>() : LotCurrent.GetSims().FindAll(delegate(Sim s) { return s.CurrentInteraction != null && s.CurrentInteraction.Target == target; });
            }
        }

        public bool HasGroupTalk
        {
            get { return GroupTalkMembers.Count > 1; }
        }

        public bool IsADogSpecies
        {
            get { return (SimDescription.Species & CASAgeGenderFlags.Dog) != 0; }
        }

        /// <summary>How long a sim sits and waits, in sim-minutes, at least and at most.</summary>
        public static float MinSitWaitTime = 30f;
        public static float MaxSitWaitTime = 60f;

        public const int LookAtPriorityForSocializingSim = 100;

        /// <summary>Routes to the first free of the seats: at once; false when none is free.</summary>
        public bool RouteToUnusedPart(List<Sims3.Gameplay.Objects.Seating.PartData> parts, object a, out Slot slot, out Sims3.Gameplay.Objects.Seating.PartData part)
        {
            part = parts.Count > 0 ? parts[0] : null;
            slot = part != null ? part.SitData.ContainmentSlot : Slot.None;
            return part != null;
        }

        public void PlayReaction(ReactionTypes reaction, GameObject target, Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonAxis axis, ReactionSpeed speed) { PlayReaction(reaction, speed); }

        /// <summary>The object that the sim's animation bridges from: none here.</summary>
        public object BridgeOrigin
        {
            get { return null; }
        }

        /// <summary>Whether the sim could see the object from the position: the host's lot is open.</summary>
        public bool CouldSeeObject(IGameObject obj, Vector3 position) { return true; }

        public SimRoutingComponent SimRoutingComponent
        {
            get { return new SimRoutingComponent(this); }
        }

        public Sims3.Gameplay.Socializing.SocialComponent SocialComponent
        {
            get { return new Sims3.Gameplay.Socializing.SocialComponent(this); }
        }

        /// <summary>The game's barking of a dog at an object: traced.</summary>
        public sealed class DogBark : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, DogBark>
            {
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " barks at " + Target);
                return true;
            }
        }

        public string FirstName
        {
            get { return SimDescription.FirstName; }
        }

        public Sims3.Gameplay.Careers.School School
        {
            get { return CareerManager.School; }
        }

        /// <summary>The sim's job, or its school.</summary>
        public Sims3.Gameplay.Careers.Occupation OccupationOrSchool
        {
            get { return (Sims3.Gameplay.Careers.Occupation)CareerManager.Occupation ?? CareerManager.School; }
        }

        /// <summary>The balloon of a sim who cannot get to the object: nothing is drawn.</summary>
        public void PlayRouteFailThoughtBalloon(ThumbnailKey key) { }

        /// <summary>How far the sim has come in the interaction that it syncs with another's.</summary>
        public enum SyncLevel
        {
            NotStarted,
            Unlock,
            Started,
            WalkIn,
            Routed,
            Committed,
            Completed,
            Full,
            Minimal,
            Medium,
            Zero,
            One,
            Two,
            Four,
        }

        public enum SyncRole
        {
            Initiator,
            Follow,
            Master,
        }

        /// <summary>The sim that this one syncs with, and whether it leads or follows.</summary>
        public Sim SynchronizationTarget;
        public SyncRole SynchronizationRole;

        public SyncLevel SynchronizationLevel;

        /// <summary>Waits, by sleeping, until the other sim has come as far, or the minutes pass; a
        /// sim that finds the other there already gives way once, so the one that waited runs on
        /// from the sync first.</summary>
        public bool WaitForSynchronizationLevelWithSim(Sim other, SyncLevel level, float timeoutMinutes)
        {
            Sims3.Gameplay.Utilities.DateAndTime start = Sims3.Gameplay.Utilities.SimClock.CurrentTime();
            if (other.SynchronizationLevel >= level)
            {
                Simulator.Sleep(1);
                return true;
            }
            while (other.SynchronizationLevel < level)
            {
                if (Sims3.Gameplay.Utilities.SimClock.ElapsedTime(TimeUnit.Minutes, start) >= timeoutMinutes)
                {
                    return false;
                }
                Simulator.Sleep(1);
            }
            return true;
        }

        /// <summary>Whether the two sims are partners, steady or in love.</summary>
        public bool IsInRomanticRelationshipWith(Sim other)
        {
            Sims3.Gameplay.Socializing.Relationship relationship = GetRelationship(other, false);
            return relationship != null && relationship.CurrentLTR >= Sims3.Gameplay.Socializing.LongTermRelationshipTypes.Crush;
        }

        /// <summary>Whether the sim may leave its lot: a baby or toddler of its household there
        /// keeps another grown sim of the household with it.</summary>
        public bool CaregiverCheck()
        {
            List<Sim> sims = LotCurrent == null ? new List<Sim>() : LotCurrent.GetSims();
            bool child = sims.Exists(delegate(Sim s) { return s.Household == Household && s.SimDescription.ToddlerOrBelow; });
            return !child || sims.Exists(delegate(Sim s) { return s != this && s.Household == Household && s.SimDescription.TeenOrAbove; });
        }

        /// <summary>Whether the sim may be romantic with the other: both young adults or older.</summary>
        public bool CanGetRomantic(Sim other, bool b)
        {
            return SimDescription.YoungAdultOrAbove && other.SimDescription.YoungAdultOrAbove;
        }

        public SimDescription Partner
        {
            get { return SimDescription.Partner; }
        }

        /// <summary>Routes to between the distances from the object: routes finish at once.</summary>
        public bool RouteToObjectRadialRange(IGameObject target, float min, float max) { return true; }

        public bool IsRobot
        {
            get { return SimDescription.IsRobot; }
        }

        /// <summary>Whether the other sim lives with this one: the host's sims have no other family.</summary>
        public bool IsRelatedOrSameHousehold(Sim other) { return Household == other.Household; }

        /// <summary>The sims of the world's lots.</summary>
        public static List<Sim> VisibleActors
        {
            get
            {
                List<Sim> sims = new List<Sim>();
                foreach (Lot lot in LotManager.AllLots)
                {
                    sims.AddRange(lot.GetSims());
                }
                return sims;
            }
        }

        /// <summary>The interactions that the sim offers itself.</summary>
        public List<InteractionObjectPair> SoloInteractions
        {
            get { return Interactions; }
        }

        /// <summary>The rabbit hole that the sim is inside: the host's sims go into none.</summary>
        public Sims3.Gameplay.Abstracts.RabbitHole RabbitHoleCurrent
        {
            get { return null; }
        }

        /// <summary>The sim joins the lot that it stands on.</summary>
        public void AddToLot()
        {
            Lot lot = LotManager.GetLotAtPoint(Position);
            if (LotCurrent != lot)
            {
                if (LotCurrent != null)
                {
                    LotCurrent.Objects.Remove(this);
                }
                lot.Objects.Add(this);
                LotCurrent = lot;
                Host.Log(FullName + " is now on " + lot.Name);
            }
        }

        /// <summary>Whether one sim is the other's parent, or the two share a parent.</summary>
        public bool IsRelated(Sim other)
        {
            Sims3.Gameplay.CAS.Genealogy mine = SimDescription.Genealogy, theirs = other.SimDescription.Genealogy;
            return mine.Parents.Contains(theirs) || theirs.Parents.Contains(mine) || mine.Parents.Exists(theirs.Parents.Contains);
        }

        /// <summary>Routes to within the radius of the moving object: routes finish at once.</summary>
        public bool RouteToDynamicObjectRadius(IGameObject target, float radius, object a, Route.RouteOption[] options) { return true; }

        public bool RouteToDynamicObjectRadius(IGameObject target, float minRadius, float maxRadius, object a, Route.RouteOption[] options) { return true; }

        public void ClearSynchronizationData() { SynchronizationLevel = SyncLevel.NotStarted; }

        public bool IsVampire
        {
            get { return OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Vampire); }
        }

        public bool IsSimBot
        {
            get { return SimDescription.IsRobot; }
        }

        public Occupation Occupation
        {
            get { return CareerManager.Occupation; }
        }

        public void ResetAllAnimation() { }



        public void RouteAway(int min, int max, bool a, InteractionPriority priority, bool b, bool c, bool d, RouteDistancePreference preference)
        {
            RouteAway((float)min, (float)max, a, priority, b, c, d, preference);
        }

        public void RegisterGroupTalk() { }

        public void UnregisterGroupTalk() { }

        public bool RouteTurnToFace(Vector3 position) { return true; }

        /// <summary>The game's watching of an object, that watchers derive from.</summary>
        public abstract class GenericWatch : Interaction<Sim, GameObject>, IGenericWatchInteraction
        {
            /// <summary>What the watcher does as it starts to watch: here nothing to see.</summary>
            public void PerformOnWatchEvent() { }

            /// <summary>The game's watch: the sim goes to watch the object and is counted among
            /// its watchers while it watches, until the object is no longer in use or the sim is
            /// stopped.</summary>
            protected override bool Run()
            {
                IWatchable watchable = Target as IWatchable;
                if (watchable == null || !watchable.RouteToWatch(Actor))
                {
                    return false;
                }
                watchable.RegisterWatcher(this);
                bool result = DoLoop(ExitReason.Default, delegate(StateMachineClient smc, LoopData data)
                {
                    if (!Target.InUse)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }, null);
                watchable.UnregisterWatcher(this);
                return result;
            }
        }

        public void TryGroupTalk() { }

        public void TryGroupTalk(bool b) { }

        public void TrySinging() { }

        public override string ToString() { return FullName; }
    }
}

namespace Sims3.Gameplay.ActorSystems
{
    using Sims3.Gameplay.Actors;

    /// <summary>A sim's queue: adding an interaction queues it, and the sim's task runs the
    /// queue in order.</summary>
    public class InteractionQueue
    {
        /// <summary>The queue's interactions changed priority: the host's queue runs in order.</summary>
        public static void OnInteractionPriorityChanged(InteractionQueue queue) { }

        private readonly Sim mSim;
        public readonly List<InteractionInstance> InteractionList = new List<InteractionInstance>();

        public InteractionQueue(Sim sim) { mSim = sim; }

        public int Count
        {
            get { return InteractionList.Count; }
        }

        /// <summary>Raised as an interaction is added to the end of the queue, and as the host
        /// takes one that ran off it.</summary>
        public event System.Action QueueChanged;

        public void OnQueueChanged()
        {
            if (QueueChanged != null)
            {
                QueueChanged();
            }
        }

        public bool Add(InteractionInstance instance)
        {
            InteractionList.Add(instance);
            OnQueueChanged();
            Host.StartQueue(mSim);
            return true;
        }

        /// <summary>Queues the interaction unless one of its kind on the same target is queued already.</summary>
        public bool AddAfterCheckingForDuplicates(InteractionInstance instance)
        {
            if (InteractionList.Exists(delegate(InteractionInstance i) { return i.GetType() == instance.GetType() && i.Target == instance.Target; }))
            {
                return false;
            }
            return Add(instance);
        }

        public bool AddNextIfPossible(InteractionInstance instance) { return AddNext(instance); }

        public bool PushAsContinuation(InteractionDefinition definition, IGameObject target, bool b)
        {
            return PushAsContinuation(definition.CreateInstance(target, mSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true), b);
        }

        /// <summary>The interaction queued after the current one.</summary>
        public InteractionInstance GetNextInteraction() { return InteractionList.Count > 1 ? InteractionList[1] : null; }

        public bool HasInteractionOfTypeAndTarget(InteractionDefinition definition, IGameObject target)
        {
            return InteractionList.Exists(delegate(InteractionInstance i) { return i.InteractionDefinition == definition && i.Target == target; });
        }

        /// <summary>Queues the interaction right after the current one.</summary>
        public bool PushAsContinuation(InteractionInstance instance, bool b)
        {
            instance.PushedAsContinuation = true;
            InteractionList.Insert(Math.Min(1, InteractionList.Count), instance);
            Host.StartQueue(mSim);
            return true;
        }

        public InteractionInstance RunningInteraction
        {
            get { return GetCurrentInteraction(); }
        }

        public bool AddNext(InteractionInstance instance) { return TryPushAsContinuation(null, instance); }

        /// <summary>Whether the queue takes the interactions that a player directs: no queue is
        /// locked here.</summary>
        public bool CanPlayerQueue() { return true; }

        /// <summary>Queues the next interaction right after the current one.</summary>
        public bool TryPushAsContinuation(InteractionInstance current, InteractionInstance next)
        {
            int index = InteractionList.IndexOf(current);
            InteractionList.Insert(index < 0 ? Math.Min(1, InteractionList.Count) : index + 1, next);
            Host.StartQueue(mSim);
            return true;
        }

        public bool PushAsContinuation(InteractionInstance current, InteractionInstance next, bool a, bool b) { return PushAsContinuation(next, a); }

        public bool HasInteraction(InteractionInstance instance) { return InteractionList.Contains(instance); }

        public InteractionInstance GetHeadInteraction() { return GetCurrentInteraction(); }

        public bool HasInteractionOfType(Type type) { return InteractionList.Exists(delegate(InteractionInstance i) { return type.IsInstanceOfType(i); }); }

        public bool HasInteractionOfType(InteractionDefinition definition) { return InteractionList.Exists(delegate(InteractionInstance i) { return i.InteractionDefinition.GetType() == definition.GetType(); }); }

        public bool IsRunning(InteractionInstance instance, bool includeTransitions) { return GetCurrentInteraction() == instance && Host.Scheduler.HasTask(mSim); }

        public bool RemoveInteractionByRef(InteractionInstance instance) { return InteractionList.Remove(instance); }

        /// <summary>The interaction that moves the sim between postures: none runs here.</summary>
        public InteractionInstance TransitionInteraction
        {
            get { return null; }
        }

        /// <summary>Cancels all the sim's interactions: the running one is told to stop; another
        /// sim that cancels it gives way a tick for it to stop.</summary>
        public void CancelAllInteractions()
        {
            foreach (InteractionInstance i in InteractionList.ToArray())
            {
                if (i == GetCurrentInteraction())
                {
                    i.Cancelled = true;
                    if (Host.Scheduler.CurrentSim != null && Host.Scheduler.CurrentSim != mSim)
                    {
                        Simulator.Sleep(1);
                    }
                }
                else
                {
                    InteractionList.Remove(i);
                }
            }
        }

        /// <summary>Cancels the interactions of the definition's kind: the running one is told to
        /// stop, the queued ones leave the queue.</summary>
        public void CancelAllInteractionsByType(InteractionDefinition definition)
        {
            foreach (InteractionInstance i in InteractionList.ToArray())
            {
                if (i.InteractionDefinition.GetType() == definition.GetType())
                {
                    if (i == GetCurrentInteraction())
                    {
                        i.Cancelled = true;
                    }
                    else
                    {
                        InteractionList.Remove(i);
                    }
                }
            }
        }

        /// <summary>The interactions in the queue that the player sees: all but the hidden.</summary>
        public int GetNumVisibleInteractions() { return InteractionList.FindAll(delegate(InteractionInstance i) { return !i.Hidden; }).Count; }

        /// <summary>Takes the queued interaction out of the queue, if it is not the one running.</summary>
        public bool CancelInteraction(InteractionInstance instance, bool b)
        {
            return instance != GetCurrentInteraction() && InteractionList.Remove(instance);
        }

        public bool CancelInteraction(ulong id)
        {
            return InteractionList.RemoveAll(delegate(InteractionInstance i) { return i.Id == id && i != GetCurrentInteraction(); }) > 0;
        }

        public InteractionInstance GetCurrentInteraction()
        {
            return InteractionList.Count > 0 ? InteractionList[0] : null;
        }
    }
}
