// Part of the game stand-in: Sims3.Gameplay.Interactions (definitions, instances, stages, loops).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using StandIn;

namespace Sims3.Gameplay.Interactions
{
    public enum InteractionPriorityLevel
    {
        Zero,
        UserDirected,
        Autonomous,
        High,
        HigherUserInitiated,
        AutonomousSelf,
        OnFire,
        HighPriority,
        MaxNPCPriority,
        RequiredNPCBehavior,
        HuntingPrey,
        HighPriorityAutonomous,
        Critical,
        MediumAutonomous,
        RequiredRunning,
        AutoWash,
        MaximumAutonomous,
        Nurturing,
        RequiredRunNow,
    }

    public struct InteractionPriority
    {
        public InteractionPriorityLevel Level;

        public float Value;

        public InteractionPriority(InteractionPriorityLevel level) { Level = level; Value = 0f; }

        public InteractionPriority(InteractionPriorityLevel level, float value) { Level = level; Value = value; }

        /// <summary>Orders priorities by level, then by value within a level.</summary>
        public int CompareTo(InteractionPriority other)
        {
            return Level != other.Level ? Level.CompareTo(other.Level) : Value.CompareTo(other.Value);
        }
    }

    public enum InteractionTestResult
    {
        Pass,
        Def_TestFailed,
        NotTestable,
        NoLosNoThreatening,
        Disallowed,
        Gen_NotVisible,
        Fail,
    }

    public struct InteractionInstanceParameters
    {
        public InteractionObjectPair InteractionObjectPair;
        public IActor Actor;
        public IGameObject Target;
        public bool Autonomous;
        /// <summary>Where the player clicked: on the target object itself, here.</summary>
        public GameObjectHit Hit;

        /// <summary>The rows that the player picked in the interaction's picker, if any.</summary>
        public List<object> SelectedObjects;
        public InteractionPriority Priority;

        public override string ToString() { return Convert.ToString(Actor); }

        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
            : this(iop, actor, autonomous)
        {
            Priority = priority;
        }

        public InteractionInstanceParameters(InteractionObjectPair iop, IActor actor, bool autonomous)
        {
            InteractionObjectPair = iop;
            Actor = actor;
            Target = iop.Target;
            Autonomous = autonomous;
        }
    }

    public delegate string StringDelegate();

    /// <summary>A way of doing an interaction that the player may pick while it runs; the
    /// host's player keeps the interaction's default tone.</summary>
    public abstract class Tone
    {
        public virtual string Name() { return GetType().Name; }

        public virtual string Description() { return string.Empty; }

        public virtual bool Test(InteractionInstance inst, out StringDelegate reason)
        {
            reason = null;
            return true;
        }

        public virtual void OnSelectionBegin(InteractionInstance interactionInstance) { }

        public virtual void OnSelectionEnd(InteractionInstance interactionInstance) { }
    }

    /// <summary>Called when a pushed interaction fails to route.</summary>
    public delegate void Callback(Sim actor, float x);

    public static class InteractionDefinitionUtilities
    {
        public static bool IsPass(InteractionTestResult result) { return result == InteractionTestResult.Pass; }

        public static InteractionTestResult FromBool(bool pass) { return pass ? InteractionTestResult.Pass : InteractionTestResult.Def_TestFailed; }

        /// <summary>The ages that the tests allow: a young adult or older actor passes where they ask for one.</summary>
        public static InteractionTestResult RunSpecialCaseAgeTests(ref InteractionInstanceParameters parameters, Sim actor, Sim target, SpecialCaseAgeTests tests)
        {
            return FromBool(((int)tests & (int)SpecialCaseAgeTests.SimCanBeYAOrOlder) == 0 || actor.SimDescription.YoungAdultOrAbove);
        }

        /// <summary>How well the entry meets the posture's condition: the host's postures meet none.</summary>
        public static float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target) { return 0f; }
    }

    public interface InteractionDefinition
    {
        InteractionInstance CreateInstanceFromParameters(ref InteractionInstanceParameters parameters);
        InteractionInstance CreateInstanceWithCallbacks(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, Callback started, Callback completed, Callback failed);
        InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters);
        InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback);
        string GetInteractionName(ref InteractionInstanceParameters parameters);
        string GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop);
        string[] GetPath(bool isFemale);
        InteractionInstance CreateInstance(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer);
        void AddInteractions(InteractionObjectPair iop, IActor actor, List<InteractionObjectPair> results);
        void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows);
    }

    public abstract class InteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition
        where TActor : class, IActor
        where TTarget : class, IGameObject
        where TInteraction : InteractionInstance, new()
    {
        public static GreyedOutTooltipCallback CreateTooltipCallback(string tooltip)
        {
            return InteractionInstance.CreateTooltipCallback(tooltip);
        }

        protected virtual bool Test(TActor actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        protected virtual string GetInteractionName(TActor actor, TTarget target, InteractionObjectPair iop)
        {
            return typeof(TInteraction).Name;
        }

        public virtual InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return Test(parameters.Actor as TActor, parameters.Target as TTarget, parameters.Autonomous, ref greyedOutTooltipCallback) ? InteractionTestResult.Pass : InteractionTestResult.Def_TestFailed;
        }

        public virtual string GetInteractionName(ref InteractionInstanceParameters parameters)
        {
            return GetInteractionName(parameters.Actor as TActor, parameters.Target as TTarget, parameters.InteractionObjectPair);
        }

        string InteractionDefinition.GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
        {
            return GetInteractionName(actor as TActor, target as TTarget, iop);
        }

        public virtual string[] GetPath(bool isFemale)
        {
            return new string[0];
        }

        /// <summary>The rows of the picker that the interaction shows; none by default.</summary>
        public virtual void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
        {
            listObjs = null;
            headers = null;
            NumSelectableRows = 0;
        }

        protected void PopulateSimPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<SimDescription> sims, bool includeActor)
        {
            ObjectPicker.TabInfo tab = new ObjectPicker.TabInfo();
            foreach (SimDescription sim in sims)
            {
                tab.RowInfo.Add(new ObjectPicker.RowInfo(sim));
            }
            listObjs = new List<ObjectPicker.TabInfo>(new ObjectPicker.TabInfo[] { tab });
            headers = new List<ObjectPicker.HeaderInfo>();
        }

        protected void PopulateSimPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<Sim> sims, bool includeActor)
        {
            PopulateSimPicker(ref parameters, out listObjs, out headers, new List<SimDescription>(), includeActor);
            foreach (Sim sim in sims)
            {
                listObjs[0].RowInfo.Add(new ObjectPicker.RowInfo(sim));
            }
        }

        /// <summary>The menu entries that this definition offers; by default itself.</summary>
        protected virtual void AddInteractions(InteractionObjectPair iop, TActor actor, TTarget target, List<InteractionObjectPair> results)
        {
            results.Add(iop);
        }

        void InteractionDefinition.AddInteractions(InteractionObjectPair iop, IActor actor, List<InteractionObjectPair> results)
        {
            AddInteractions(iop, actor as TActor, iop.Target as TTarget, results);
        }

        protected virtual InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
        {
            InteractionInstance instance = new TInteraction();
            instance.Init(ref parameters);
            return instance;
        }

        InteractionInstance InteractionDefinition.CreateInstance(ref InteractionInstanceParameters parameters)
        {
            return CreateInstance(ref parameters);
        }

        /// <summary>Makes the interaction of the parameters' pair (its own definition, not this one).</summary>
        public InteractionInstance CreateInstanceFromParameters(ref InteractionInstanceParameters parameters)
        {
            return parameters.InteractionObjectPair.InteractionDefinition.CreateInstance(ref parameters);
        }

        /// <summary>Routing succeeds at once here, so the failure callback is never called.</summary>
        public InteractionInstance CreateInstanceWithCallbacks(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, Callback started, Callback completed, Callback failed)
        {
            return CreateInstance(target, actor, priority, isAutonomous, cancellableByPlayer);
        }

        public InteractionInstance CreateInstance(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer)
        {
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(new InteractionObjectPair(this, target), actor, isAutonomous);
            return CreateInstance(ref parameters);
        }
    }

    public abstract class Stage
    {
        public string Name;

        public abstract bool Complete(float elapsedMinutes);

        public bool IsComplete(InteractionInstance interaction) { return Complete(interaction.StagesElapsedMinutes); }

        /// <summary>The stage's rate of change a sim-hour, as it was last estimated.</summary>
        public float ExpectedRateOfChange;

        public void ResetEstimatedRateOfChange(float rate, Sim actor) { ExpectedRateOfChange = rate; }

        /// <summary>The sim-minutes left to the stage's end: none when it has no end.</summary>
        public virtual float TimeRemaining(InteractionInstance interaction) { return float.MaxValue; }
    }

    /// <summary>A stage with no end of its own.</summary>
    public class IndefiniteStage : Stage
    {
        public IndefiniteStage(string name, bool visible) { Name = name; }

        public override bool Complete(float elapsedMinutes) { return false; }
    }

    /// <summary>Progress in a skill while the interaction runs; it sets no end.</summary>
    /// <summary>A stage that is complete when its test's progress reaches its goal.</summary>
    public class SimpleStage : Stage
    {
        public delegate float CompletionTest(InteractionInstance instance);

        private readonly float mGoal;

        public SimpleStage(string name, float goal, CompletionTest test, bool a, bool b, bool c)
        {
            Name = name;
            mGoal = goal;
        }

        public override bool Complete(float elapsedMinutes) { return elapsedMinutes >= mGoal; }
    }

    public class SkillStage : Stage
    {
        public SkillStage(string name, Sims3.Gameplay.Skills.SkillNames skill, Sim actor, float rate, bool a, bool b)
        {
            Name = name;
            ExpectedRateOfChange = rate;
        }

        public void UpdateTimeOfCompletion(float rate, Sim actor) { ExpectedRateOfChange = rate; }

        public override bool Complete(float elapsedMinutes) { return false; }
    }

    public class DeltaStage : Stage
    {
        public enum Direction
        {
            isIn,
            isOut,
            Increase,
            Decrease,
        }

        public override bool Complete(float elapsedMinutes) { return false; }
    }

    /// <summary>A stage that fills at its rate a sim-hour (out of 100) and then gives the sim the buff.</summary>
    public class BuffStage : DeltaStage
    {
        private readonly Sims3.Gameplay.ActorSystems.BuffNames mBuff;
        private readonly Sim mActor;
        private readonly float mRatePerHour;

        public BuffStage(string name, CommodityKind commodity, Sims3.Gameplay.ActorSystems.BuffNames buff, Direction direction, bool b, Sim actor, float ratePerHour, bool c, bool d)
        {
            Name = name;
            mBuff = buff;
            mActor = actor;
            // A falling motive's stage counts its fall.
            mRatePerHour = System.Math.Abs(ratePerHour);
            ExpectedRateOfChange = ratePerHour;
        }

        public override float TimeRemaining(InteractionInstance interaction)
        {
            return mRatePerHour <= 0f ? float.MaxValue : 6000f / mRatePerHour - interaction.StagesElapsedMinutes;
        }

        public override bool Complete(float elapsedMinutes)
        {
            if (mRatePerHour <= 0f || mRatePerHour * elapsedMinutes / 60f < 100f)
            {
                return false;
            }
            if (!mActor.BuffManager.HasElement(mBuff))
            {
                mActor.BuffManager.AddElement(mBuff, Sims3.Gameplay.ActorSystems.Origin.None);
            }
            return true;
        }
    }

    public class TimedStage : Stage
    {
        public float TimeToCompletion;

        public TimedStage(string name, float timeToCompletion, bool showCompletionTime, bool selectable, bool visibleProgress)
        {
            Name = name;
            TimeToCompletion = timeToCompletion;
        }

        public override bool Complete(float elapsedMinutes) { return elapsedMinutes >= TimeToCompletion; }

        public void ResetCompletionTime(float timeToCompletion) { TimeToCompletion = timeToCompletion; }
    }

    public abstract class InteractionInstance : IInteractionInstance
    {
        public delegate void InsideLoopFunction(StateMachineClient smc, LoopData loopData);

        public class LoopData
        {
            public float mLifeTime;
            /// <summary>The sim-minutes since the last step.</summary>
            public float mDeltaTime;
        }

        private static ulong sNextId = 1;
        protected InteractionInstanceParameters mParameters;
        protected InteractionPriority mPriority;

        public readonly ulong Id = sNextId++;
        public StateMachineClient mCurrentStateMachine;
        public bool Hidden;

        public void SetActorAndEnter(string name, IGameObject actor, string state)
        {
            mCurrentStateMachine.SetActor(name, actor);
            mCurrentStateMachine.EnterState(name, state);
        }

        public void UseAutoParameter(Sims3.Gameplay.ActorSystems.TraitNames trait) { }
        public List<Stage> Stages;
        private DateAndTime mStagesStart;
        private bool mStagesStarted;
        private DateAndTime mStartTime;
        private string mActorName;

        public InteractionObjectPair InteractionObjectPair
        {
            get { return mParameters.InteractionObjectPair; }
        }

        public InteractionDefinition InteractionDefinition
        {
            get { return mParameters.InteractionObjectPair.InteractionDefinition; }
        }

        public Sim InstanceActor
        {
            get { return mParameters.Actor as Sim; }
        }

        public IGameObject Target
        {
            get { return mParameters.Target; }
        }

        public bool Autonomous
        {
            get { return mParameters.Autonomous; }
        }

        private bool mCancelled;

        /// <summary>Whether the interaction runs even where the sim would otherwise drop it.</summary>
        public bool MustRun;

        /// <summary>Whether the interaction is cancelled: by its own code (kept from its Init on), or
        /// by a cancel of its actor's.</summary>
        public bool Cancelled
        {
            get { return mCancelled || InstanceActor.HasExitReason(ExitReason.UserCanceled | ExitReason.Canceled); }
            set
            {
                mCancelled = value;
                if (value) InstanceActor.AddExitReason(ExitReason.Canceled);
            }
        }

        public bool UpdateCaption { get; set; }

        public virtual void Init(ref InteractionInstanceParameters parameters)
        {
            mParameters = parameters;
            SelectedObjects = parameters.SelectedObjects;
            ConfigureInteraction();
        }

        public virtual void ConfigureInteraction() { }

        /// <summary>The lot that the interaction takes the sim to, where it takes it elsewhere.</summary>
        public virtual Sims3.Gameplay.Core.Lot GetTargetLot() { return null; }

        /// <summary>Whether the interaction's Test passes for its actor and target.</summary>
        public virtual bool Test()
        {
            GreyedOutTooltipCallback tooltip = null;
            return InteractionDefinition.Test(ref mParameters, ref tooltip) == InteractionTestResult.Pass;
        }

        public virtual void Cleanup() { }

        /// <summary>The wishes that this interaction does not fulfil; the host's sims have none.</summary>
        protected virtual void AddExcludedDreams(ICollection<Sims3.Gameplay.DreamsAndPromises.DreamNames> excludedDreams) { }

        protected void AddExcludedDream(Sims3.Gameplay.DreamsAndPromises.DreamNames dream) { }

        public virtual ThumbnailKey GetIconKey() { return default(ThumbnailKey); }

        /// <summary>Whether the interaction may go on as its target moves into the inventory.</summary>
        protected virtual bool TargetInventoryChangeIsValid(Inventory newInventory) { return true; }

        /// <summary>The sim could not take the posture that the interaction needs.</summary>
        public virtual void PostureTransitionFailed(bool transitionExitReason) { }

        /// <summary>The tones that the player may pick while the interaction runs.</summary>
        public List<Tone> AvailableTones = new List<Tone>();

        public void SetAvailableTones(List<Tone> tones) { AvailableTones = tones; }

        public virtual string DefaultToneText
        {
            get { return string.Empty; }
        }

        public virtual string DefaultToneDescription
        {
            get { return string.Empty; }
        }

        public virtual string GetInteractionName()
        {
            return InteractionDefinition.GetInteractionName(ref mParameters);
        }

        /// <summary>What the interaction does: an interaction that only offers others (a proxy) does nothing.</summary>
        protected virtual bool Run() { return false; }

        /// <summary>Runs the interaction on an object in the actor's inventory.</summary>
        protected virtual bool RunFromInventory() { return Run(); }

        public void EnterState(string actorName, string state) { mCurrentStateMachine.EnterState(actorName, state); }

        /// <summary>Runs the interaction on its actor's task, as the sim's queue does.</summary>
        public bool RunInteraction()
        {
            mStartTime = SimClock.CurrentTime();
            InstanceActor.ClearExitReasons();
            try
            {
                GameObject target = Target as GameObject;
                return target != null && Array.IndexOf(InstanceActor.Inventory.GetTopStackItems(), target) >= 0 ? RunFromInventory() : Run();
            }
            finally
            {
                Cleanup();
            }
        }

        public void StandardEntry() { StandardEntry(true); }

        public void StandardEntry(bool addToUseList)
        {
            StandardEntryCalled = true;
            GameObject target = Target as GameObject;
            if (addToUseList && target != null && !target.ActorsUsingMe.Contains(InstanceActor))
            {
                target.ActorsUsingMe.Add(InstanceActor);
            }
        }

        public void StandardExit() { StandardExit(true, true); }

        public void StandardExit(bool removeFromUseList, bool removeFromUseListOfOthers)
        {
            GameObject target = Target as GameObject;
            if (removeFromUseList && target != null)
            {
                target.ActorsUsingMe.Remove(InstanceActor);
            }
        }

        /// <summary>The game's interaction tuning: the motive rates per hour that an
        /// interaction's commodity updates give, for the interactions whose rates the files read.</summary>
        private static readonly Dictionary<string, Dictionary<CommodityKind, float>> sCommodityRates = new Dictionary<string, Dictionary<CommodityKind, float>>
        {
            { "TakeShower", new Dictionary<CommodityKind, float> { { CommodityKind.Hygiene, 200f } } },
            { "WorkOut", new Dictionary<CommodityKind, float> { { CommodityKind.WorkoutMaintenance, 100f } } },
            { "UseHoops", new Dictionary<CommodityKind, float> { { CommodityKind.Energy, -25f } } },
        };
        private readonly Dictionary<CommodityKind, float> mCommodityMultipliers = new Dictionary<CommodityKind, float>();
        private Dictionary<CommodityKind, float> mCommodityStart;
        private DateAndTime mCommodityApplied;

        /// <summary>The motive's rate per hour in this interaction's tuning, or its game base class's.</summary>
        public float GetCommodityUpdate(CommodityKind kind)
        {
            Dictionary<CommodityKind, float> rates;
            float rate;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                if (sCommodityRates.TryGetValue(type.Name, out rates) && rates.TryGetValue(kind, out rate))
                {
                    return rate;
                }
            }
            return 0f;
        }

        /// <summary>Starts the motive changes of the interaction's tuning; they accrue as its
        /// loop runs, and EndCommodityUpdates traces them.</summary>
        public void BeginCommodityUpdates()
        {
            Dictionary<CommodityKind, float> rates;
            mCommodityStart = new Dictionary<CommodityKind, float>();
            if (sCommodityRates.TryGetValue(GetType().Name, out rates))
            {
                foreach (CommodityKind kind in rates.Keys)
                {
                    mCommodityStart[kind] = InstanceActor.Motives.GetValue(kind);
                }
            }
            mCommodityApplied = SimClock.CurrentTime();
        }

        private void UpdateCommodities()
        {
            if (mCommodityStart == null)
            {
                return;
            }
            float hours = SimClock.ElapsedTime(TimeUnit.Hours, mCommodityApplied);
            foreach (CommodityKind kind in mCommodityStart.Keys)
            {
                float multiplier;
                if (!mCommodityMultipliers.TryGetValue(kind, out multiplier))
                {
                    multiplier = 1f;
                }
                float value = InstanceActor.Motives.GetValue(kind) + GetCommodityUpdate(kind) * multiplier * hours;
                InstanceActor.Motives.Keep(kind, value);
            }
            mCommodityApplied = SimClock.CurrentTime();
        }

        public void SetMotiveMultiplier(CommodityKind commodity, float multiplier) { }

        public void BeginCommodityUpdate(CommodityChange change, float multiplier) { }

        public void BeginCommodityUpdate(CommodityKind commodity, float multiplier) { mCommodityMultipliers[commodity] = multiplier; }

        /// <summary>Whether the interaction's tuning changes the motive.</summary>
        public bool HasCommodityUpdate(CommodityKind commodity) { return GetCommodityUpdate(commodity) != 0f; }

        /// <summary>Sets a rate of an interaction's tuning, as the plug-in's data gives it.</summary>
        public static void SetCommodityRate(string interaction, CommodityKind commodity, float ratePerHour)
        {
            if (!sCommodityRates.ContainsKey(interaction))
            {
                sCommodityRates[interaction] = new Dictionary<CommodityKind, float>();
            }
            sCommodityRates[interaction][commodity] = ratePerHour;
        }

        public void ModifyCommodityUpdate(CommodityKind commodity, float multiplier) { mCommodityMultipliers[commodity] = multiplier; }

        /// <summary>The stage shown as under way: the first that is not complete, else the last.</summary>
        public Stage ActiveStage
        {
            get
            {
                float elapsed = mStagesStarted ? SimClock.ElapsedTime(TimeUnit.Minutes, mStagesStart) : 0f;
                return mActiveStage ?? (Stages == null || Stages.Count == 0 ? null : Stages.Find(delegate(Stage s) { return !s.Complete(elapsed); }) ?? Stages[Stages.Count - 1]);
            }
            set { mActiveStage = value; }
        }

        private Stage mActiveStage;

        public bool CancellableByPlayer { get; set; }

        public static GreyedOutTooltipCallback CreateTooltipCallback(string tooltip)
        {
            return delegate { return tooltip; };
        }

        /// <summary>Whether the interaction was pushed to follow the one running.</summary>
        public bool PushedAsContinuation;

        private InteractionInstance mLinked;

        /// <summary>The interaction of another sim that this one runs with; linking is mutual.</summary>
        public InteractionInstance LinkedInteractionInstance
        {
            get { return mLinked; }
            set
            {
                mLinked = value;
                if (value != null)
                {
                    value.mLinked = this;
                }
            }
        }

        public bool StandardEntryCalled { get; private set; }

        public void AcquireStateMachine(string name)
        {
            mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, name);
        }

        /// <summary>The row that the player picked, or that the code set in SelectedObjects; an
        /// interaction that code pushed has none.</summary>
        public object GetSelectedObject()
        {
            return SelectedObjects != null && SelectedObjects.Count > 0 ? SelectedObjects[0] : null;
        }

        public InteractionPriority GetPriority()
        {
            return new InteractionPriority { Level = Autonomous ? InteractionPriorityLevel.Autonomous : InteractionPriorityLevel.UserDirected };
        }

        public void ClearRequestedWalkStyles() { }

        public bool TryPushAsContinuation(InteractionInstance next)
        {
            return InstanceActor.InteractionQueue.PushAsContinuation(next, false);
        }

        /// <summary>Queues the definition's interaction on the same target next.</summary>
        public bool TryPushAsContinuation(InteractionDefinition definition)
        {
            return TryPushAsContinuation(definition.CreateInstance(Target, InstanceActor, GetPriority(), Autonomous, true));
        }

        public void RequestWalkStyle(Sim.WalkStyle style) { }

        public void UnrequestWalkStyle(Sim.WalkStyle style) { }

        public void EndCommodityUpdate(CommodityChange change, bool succeeded) { }

        private readonly List<MotiveDelta> mMotiveDeltas = new List<MotiveDelta>();

        /// <summary>A change of the motive at the rate an hour while the interaction runs.</summary>
        public MotiveDelta AddMotiveDelta(CommodityKind kind, float ratePerHour)
        {
            MotiveDelta delta = new MotiveDelta { Kind = kind, RatePerHour = ratePerHour, Start = SimClock.CurrentTime() };
            mMotiveDeltas.Add(delta);
            return delta;
        }

        /// <summary>Ends the change: the motive changes by the rate over the hours it ran.</summary>
        public void RemoveMotiveDelta(MotiveDelta delta)
        {
            if (mMotiveDeltas.Remove(delta))
            {
                InstanceActor.Motives.ChangeValue(delta.Kind, delta.RatePerHour * SimClock.ElapsedTime(TimeUnit.Hours, delta.Start));
            }
        }

        public void EndCommodityUpdates(bool succeeded)
        {
            foreach (MotiveDelta delta in mMotiveDeltas.ToArray())
            {
                RemoveMotiveDelta(delta);
            }
            UpdateCommodities();
            if (mCommodityStart != null)
            {
                foreach (KeyValuePair<CommodityKind, float> start in mCommodityStart)
                {
                    float value = InstanceActor.Motives.GetValue(start.Key);
                    if (value != start.Value)
                    {
                        Host.Log("motive " + start.Key + ": " + (value >= start.Value ? "+" : "") + (value - start.Value) + " (now " + value + ")");
                    }
                }
            }
            mCommodityStart = null;
        }

        public void EnterStateMachine(string stateMachineName, string startState, string actorName)
        {
            EnterStateMachine(stateMachineName, startState, new string[] { actorName });
        }

        public void EnterStateMachine(string stateMachineName, string startState, string actorName, string targetName)
        {
            EnterStateMachine(stateMachineName, startState, new string[] { actorName, targetName });
        }

        public void EnterStateMachine(string stateMachineName, string startState, string actorName, string[] targetNames)
        {
            EnterStateMachine(stateMachineName, startState, new string[] { actorName, targetNames[0] });
        }

        /// <summary>The first name is the actor's, the second the target's.</summary>
        public void EnterStateMachine(string stateMachineName, string startState, string[] actorNames)
        {
            mActorName = actorNames[0];
            mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, stateMachineName);
            mCurrentStateMachine.SetActor(actorNames[0], InstanceActor);
            if (actorNames.Length > 1)
            {
                mCurrentStateMachine.SetActor(actorNames[1], Target);
            }
            mCurrentStateMachine.EnterState(actorNames[0], startState);
        }

        public void SetActor(string name, object actor)
        {
            mCurrentStateMachine.SetActor(name, actor);
        }

        public void SetActor(string name, IGameObject actor)
        {
            mCurrentStateMachine.SetActor(name, actor);
        }

        public void SetParameter(string name, object value)
        {
            mCurrentStateMachine.SetParameter(name, value);
        }

        /// <summary>Plays the state; as the state machine's request, it finishes at once, or takes a
        /// tick when the machine keeps playing states without the clock moving.</summary>
        public void AnimateSim(string state) { Animate(mActorName, state); }

        /// <summary>Plays the state for the sims joined in the machine: here as AnimateSim.</summary>
        public void AnimateJoinSims(string state) { AnimateSim(state); }

        /// <summary>Ends the linked interaction of the other sim with this one.</summary>
        public void FinishLinkedInteraction() { FinishLinkedInteraction(false); }

        public void FinishLinkedInteraction(bool b)
        {
            if (LinkedInteractionInstance != null)
            {
                LinkedInteractionInstance.InstanceActor.AddExitReason(ExitReason.Finished);
            }
        }

        /// <summary>Waits for the linked sim to be done too: the host's sims are in step.</summary>
        public void WaitForSyncComplete() { }

        /// <summary>Whether the sim may start a sync: while it is still in the world.</summary>
        public bool SafeToSync() { return !InstanceActor.HasBeenDestroyed; }

        /// <summary>Starts syncing with the linked interaction of the other sim: the master waits
        /// until the other sim runs its side, while that is queued; each side then waits for the
        /// other in WaitForSynchronizationLevelWithSim.</summary>
        public bool StartSync(bool isMaster)
        {
            InstanceActor.SynchronizationLevel = Sim.SyncLevel.Started;
            InteractionInstance linked = LinkedInteractionInstance;
            while (isMaster && linked != null && linked.InstanceActor.CurrentInteraction != linked && linked.InstanceActor.InteractionQueue.HasInteraction(linked))
            {
                Simulator.Sleep(1);
            }
            return true;
        }

        public bool StartSync(bool isMaster, bool b, SyncLoopCallback callback) { return StartSync(isMaster); }

        public delegate bool SyncLoopCallback();

        /// <summary>The linked sim's side: waits, by sleeping, until the master interaction of the
        /// other sim ends, or finishes this one.</summary>
        public void WaitForMasterInteractionToFinish()
        {
            InteractionInstance master = LinkedInteractionInstance;
            while (master != null && !InstanceActor.HasExitReason(ExitReason.Finished) && master.InstanceActor.InteractionQueue.HasInteraction(master))
            {
                Simulator.Sleep(1);
            }
        }

        public static readonly InteractionPriority PriorityHigh = new InteractionPriority(InteractionPriorityLevel.High);

        /// <summary>Plays the state without waiting for it: here as AnimateSim.</summary>
        public void AnimateSimNoYield(string state) { AnimateSim(state); }

        public void Animate(string actorName, string state)
        {
            mCurrentStateMachine.RequestState(actorName, state);
        }

        /// <summary>As AddOneShotScriptEventHandler: the stand-in's events are raised in the request.</summary>
        public void AddSynchronousOneShotScriptEventHandler(uint eventId, SacsEventHandler handler) { AddOneShotScriptEventHandler(eventId, handler); }

        public void AddOneShotScriptEventHandler(uint eventId, SacsEventHandler handler)
        {
            mCurrentStateMachine.AddOneShotScriptEventHandler(eventId, handler);
        }

        public void AddPersistentScriptEventHandler(uint eventId, SacsEventHandler handler)
        {
            mCurrentStateMachine.AddPersistentScriptEventHandler(eventId, handler);
        }

        public void StartStages()
        {
            mStagesStart = SimClock.CurrentTime();
            mStagesStarted = true;
        }

        public float StagesElapsedMinutes
        {
            get { return mStagesStarted ? SimClock.ElapsedTime(TimeUnit.Minutes, mStagesStart) : 0f; }
        }

        public void SetStages(List<Stage> stages) { Stages = stages; }


        public List<object> SelectedObjects;

        public void SetPriority(InteractionPriorityLevel level) { }

        public void LowerPriority() { }

        /// <summary>Wakes the interaction's loop for its next step: the loop runs a step each minute anyway.</summary>
        public void UpdateLoop() { }

        /// <summary>Stops, and starts again, the interaction's change of the motive.</summary>
        public void DisableMotiveDelta(CommodityKind kind) { ModifyCommodityUpdate(kind, 0f); }

        public void EnableMotiveDelta(CommodityKind kind) { ModifyCommodityUpdate(kind, 1f); }

        /// <summary>Takes the object out of the interaction's state machine.</summary>
        public void RemoveActor(IGameObject actor) { mCurrentStateMachine.RemoveActor(actor); }

        /// <summary>The tone that the player picked: the host's player keeps the default, none.</summary>
        public Tone CurrentTone
        {
            get { return null; }
        }

        public void SetEffectActor(string name, string effect) { }

        public bool StagesComplete
        {
            get
            {
                if (!mStagesStarted || Stages == null)
                {
                    return false;
                }
                float elapsed = SimClock.ElapsedTime(TimeUnit.Minutes, mStagesStart);
                return Stages.TrueForAll(delegate(Stage s) { return s.Complete(elapsed); });
            }
        }

        public bool DoTimedLoop(float minutes) { return DoTimedLoop(minutes, ExitReason.Default); }

        /// <summary>Waits out the minutes, as DoLoop does, unless an exit reason in the mask or a
        /// cancel comes first; returns whether the minutes ran out.</summary>
        public bool DoTimedLoop(float minutes, ExitReason exitReasons)
        {
            bool ranOut = false;
            DoLoop(exitReasons | ExitReason.MaximumTimeReached | ExitReason.UserCanceled | ExitReason.Canceled, delegate(StateMachineClient smc, LoopData data)
            {
                if (data.mLifeTime >= minutes)
                {
                    ranOut = true;
                    InstanceActor.AddExitReason(ExitReason.MaximumTimeReached);
                }
            }, null, 1f);
            return ranOut;
        }

        public bool DoLoop(ExitReason exitReasons)
        {
            return DoLoop(exitReasons, null, null, 1f);
        }

        public bool DoLoop(ExitReason exitReasons, InsideLoopFunction loopFunction, StateMachineClient smc)
        {
            return DoLoop(exitReasons, loopFunction, smc, 1f);
        }

        /// <summary>Calls the loop function once a step until the actor has an exit reason in
        /// the mask (any, where it holds Unconditional), or is cancelled; the stages' completion and the host's time cap add theirs. Returns false
        /// when the loop was cancelled.</summary>
        public bool DoLoop(ExitReason exitReasons, InsideLoopFunction loopFunction, StateMachineClient smc, float loopTime)
        {
            Sim actor = InstanceActor;
            // A mask that holds Unconditional ends the loop on any exit reason.
            exitReasons = (exitReasons & ExitReason.Unconditional) != 0 ? (ExitReason)~0L : exitReasons;
            LoopData data = new LoopData();
            DateAndTime loopStart = SimClock.CurrentTime();
            if (SimClock.ElapsedTime(TimeUnit.Minutes, mStartTime) >= Host.TimeCapMinutes)
            {
                // A loop entered again after the player's cancel still takes its step of time.
                Simulator.Sleep((uint)SimClock.ConvertToTicks(Math.Max(loopTime, 0.1f), TimeUnit.Minutes));
            }
            while (true)
            {
                if (StagesComplete)
                {
                    actor.AddExitReason(ExitReason.StageComplete | ExitReason.Finished);
                }
                if (SimClock.ElapsedTime(TimeUnit.Minutes, mStartTime) >= Host.TimeCapMinutes)
                {
                    actor.AddExitReason(ExitReason.UserCanceled);
                }
                if (actor.HasExitReason(exitReasons | ExitReason.UserCanceled | ExitReason.Canceled))
                {
                    break;
                }
                float lifeTime = SimClock.ElapsedTime(TimeUnit.Minutes, loopStart);
                data.mDeltaTime = lifeTime - data.mLifeTime;
                data.mLifeTime = lifeTime;
                if (loopFunction != null)
                {
                    loopFunction(smc, data);
                    if (actor.HasExitReason(exitReasons | ExitReason.UserCanceled | ExitReason.Canceled))
                    {
                        break;
                    }
                }
                Simulator.Sleep((uint)SimClock.ConvertToTicks(Math.Max(loopTime, 0.1f), TimeUnit.Minutes));
                UpdateCommodities();
            }
            return !actor.HasExitReason(ExitReason.UserCanceled | ExitReason.Canceled);
        }
    }

    /// <summary>An interaction during which the sim may talk with others doing the same.</summary>
    public interface IGroupTalk
    {
    }

    public abstract class Interaction<TActor, TTarget> : InteractionInstance<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
    }

    /// <summary>An interaction on one part of a multi-part object: here as any other.</summary>
    public abstract class PartInteraction<TActor, TTarget> : Interaction<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
    }

    /// <summary>An interaction of an actor on a target, typed.</summary>
    public abstract class InteractionInstance<TActor, TTarget> : InteractionInstance
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        public TActor Actor
        {
            get { return mParameters.Actor as TActor; }
        }

        public new TTarget Target
        {
            get { return mParameters.Target as TTarget; }
        }
    }

    /// <summary>A change of a motive at a rate an hour, since a time.</summary>
    public class MotiveDelta
    {
        public CommodityKind Kind;
        public float RatePerHour;
        public DateAndTime Start;
    }

    /// <summary>An interaction that runs at once, beside what the sim is doing.</summary>
    public interface IImmediateInteraction
    {
    }

    /// <summary>The definition of an interaction that a sim offers only itself.</summary>
    public interface ISoloInteractionDefinition : InteractionDefinition
    {
    }

    public abstract class SoloSimInteractionDefinition<TInteraction> : InteractionDefinition<Sim, Sim, TInteraction>, ISoloInteractionDefinition
        where TInteraction : InteractionInstance, new()
    {
    }

    /// <summary>An interaction loud enough to wake a sim who sleeps lightly nearby.</summary>
    public interface IWakesLightSleeper
    {
    }

    /// <summary>A workout's definition that trains the body's cardio, or its strength.</summary>
    public interface ICardioInteractionDefinition
    {
    }

    public interface IStrengthInteractionDefinition
    {
    }

    /// <summary>An interaction during which the sim may have to route without its umbrella.</summary>
    public interface IInteractionPreventsRoutingWithUmbrellaSometimes
    {
    }

    /// <summary>The script task in which the game runs an immediate interaction.</summary>
    public class ImmediateInteractionTask : ITask
    {
        public ObjectGuid ObjectId { get; set; }

        public void Simulate() { }
    }

    /// <summary>An interaction that a sim may run while socializing is off.</summary>
    public interface IAllowedWithSocializationDisabled
    {
    }

    /// <summary>A definition that a zombie may run.</summary>
    public interface IZombieAllowedDefinition
    {
    }

    /// <summary>An interaction that a sim may run with another though it is a loner.</summary>
    public interface IIgnoreLonerRestrictionsInteraction
    {
    }

    /// <summary>An interaction that runs at once, with no routing or animation of its own.</summary>
    public abstract class ImmediateInteraction<TActor, TTarget> : Interaction<TActor, TTarget>, IImmediateInteraction
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
    }

    /// <summary>An interaction picked on a point of its target (the terrain): Hit is where.</summary>
    public abstract class InteractionGameObjectHit<TActor, TTarget> : Interaction<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        public GameObjectHit Hit;

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            Hit = parameters.Hit;
            base.Init(ref parameters);
        }
    }

    /// <summary>A definition that the game offers with no actor of its own (in build mode, say).</summary>
    public abstract class ActorlessInteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition<TActor, TTarget, TInteraction>
        where TActor : class, IActor
        where TTarget : class, IGameObject
        where TInteraction : InteractionInstance, new()
    {
    }

    public abstract class ImmediateInteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition<TActor, TTarget, TInteraction>
        where TActor : class, IActor
        where TTarget : class, IGameObject
        where TInteraction : InteractionInstance, new()
    {
    }

    /// <summary>Progress on a piece of work that can stop and resume, counted in sim-minutes.</summary>
    public class ProgressTracker
    {
        private float mDone;
        private float mTotal;
        private DateAndTime mStart;

        public void ConfigureStages(InteractionInstance interaction, float total)
        {
            interaction.Stages = new List<Stage>(new Stage[] { new TimedStage(interaction.GetInteractionName(), total - mDone, false, true, true) });
        }

        public void Start(InteractionInstance interaction, float total, ProgressMeter.GlowType glow)
        {
            mTotal = total;
            mStart = SimClock.CurrentTime();
            interaction.StartStages();
        }

        public void Stop(Sim actor)
        {
            mDone = Math.Min(mTotal, mDone + SimClock.ElapsedTime(TimeUnit.Minutes, mStart));
        }

        public bool IsComplete() { return mTotal > 0 && mDone >= mTotal; }

        public int PercentComplete() { return mTotal > 0 ? (int)(100 * mDone / mTotal) : 0; }
    }
}

namespace Sims3.Gameplay.Interactions
{
    /// <summary>The game's move of a sim into a posture: here picking up the baby or toddler
    /// that it targets.</summary>
    public sealed class PostureTransitionProxyInteraction : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, PostureTransitionProxyInteraction>
        {
        }

        protected override bool Run()
        {
            if (Target != Actor && Target.SimDescription.ToddlerOrBelow)
            {
                Actor.Posture = new CarryingChildPosture { Child = Target };
                Host.Log(Actor.FullName + " picked up " + Target.FullName);
            }
            return true;
        }
    }
}

namespace Sims3.Gameplay.ActorSystems.Children
{
    using System.Linq;
    using Sims3.Gameplay.Interactions;

    /// <summary>An interaction during which the sim cannot look after the children it minds.</summary>
    public interface IInteractionProhibitsChildCare
    {
    }

    /// <summary>How much a baby or toddler wants something for a motive: more the lower it is.</summary>
    public static class ScoringFunctionsForBabiesAndToddlers
    {
        public static float ConvertValueToMultiplier(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Autonomy.CommodityKind kind)
        {
            return (100f - sim.Motives.GetValue(kind)) / 200f;
        }
    }

    public static class ChildUtils
    {
        public static void SetPosturePrecondition(InteractionInstance interaction, CommodityKind posture, params CommodityKind[] preconditions) { }

        public static string Localize(bool isFemale, string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/Children:" + name, parameters);
        }

        /// <summary>The child takes its part in the object interaction; here it always does.</summary>
        public static bool StartObjectInteractionWithChild(InteractionInstance interaction, Sim child, CommodityKind childPosture, string childInteractionName) { return true; }

        /// <summary>The grown sim is done with the child at the object: the child leaves its arms.</summary>
        public static bool FinishObjectInteractionWithChild(InteractionInstance interaction, Sim child)
        {
            CarrySystem.ExitCarry(interaction.InstanceActor);
            return true;
        }

        /// <summary>The sim takes the child in its arms.</summary>
        public static void CarryChild(Sim actor, Sim child, bool b)
        {
            child.Posture = new Sim.StandingPosture();
            actor.Posture = new CarryingChildPosture { Child = child };
            Host.Log(actor.FullName + " carries " + child.FullName);
        }

        public static void UpdateRelationshipWithChild(Sim actor, Sim child, float liking)
        {
            actor.GetRelationship(child, true).LTR.UpdateLiking(liking);
        }

        public enum Return
        {
            Successful,
            Failure,
            Continue,
        }

        /// <summary>Brings the sims together on the floor for the interaction: here they are, and the
        /// interaction plays it itself.</summary>
        public static Return StartInteractionWithChildOnFloor(InteractionInstance interaction, string childInteractionName) { return Return.Continue; }

        /// <summary>Whether the actor may play with the child on the floor: both are free to.</summary>
        public static bool TestInteractionWithChildOnFloor(Sim actor, Sim child, bool autonomous) { return actor != child; }

        /// <summary>A toddler walks or talks once taught; none has been here.</summary>
        public static bool ToddlerCanWalk(Sim toddler) { return false; }

        /// <summary>A toddler talks once it has learnt all of the toddler's talking skill.</summary>
        public static bool ToddlerCanTalk(Sim toddler)
        {
            Sims3.Gameplay.Skills.Skill talking = toddler.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.TalkingToddler);
            return talking != null && talking.ReachedMaxLevel();
        }

        /// <summary>The interactions that the game gives a baby or toddler, for grown sims to run on it.</summary>
        public static void AddChildInteractions(Sim child)
        {
            foreach (InteractionDefinition definition in new InteractionDefinition[] { TossInAir.Singleton, Snuggle.Singleton, Chat.Singleton, TeachToTalk.Singleton, TeachToWalk.Singleton, ChangeDiaper.Singleton, GiveBottle.Singleton, FeedOnFloor.Singleton })
            {
                child.AddInteraction(definition);
            }
        }
    }

    /// <summary>The game's interactions of a grown sim with a baby or toddler: each runs plainly.</summary>
    public sealed class TossInAir : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, TossInAir> { }
        protected override bool Run() { return true; }
    }

    public sealed class Snuggle : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, Snuggle> { }
        protected override bool Run() { return true; }
    }

    public sealed class Chat : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, Chat> { }
        protected override bool Run() { return true; }
    }

    public sealed class TeachToTalk : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, TeachToTalk> { }
        protected override bool Run() { return true; }
    }

    public sealed class TeachToWalk : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, TeachToWalk> { }
        protected override bool Run() { return true; }
    }

    public sealed class ChangeDiaper : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, ChangeDiaper> { }
        protected override bool Run() { return true; }
    }

    public sealed class GiveBottle : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, GiveBottle> { }
        protected override bool Run() { return true; }
    }

    public sealed class FeedOnFloor : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public sealed class Definition : InteractionDefinition<Sim, Sim, FeedOnFloor> { }
        protected override bool Run() { return true; }
    }

    /// <summary>The game's picking up of a baby or toddler: the actor takes the target in its arms.</summary>
    public sealed class PickUpChild : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : InteractionDefinition<Sim, Sim, PickUpChild>
        {
            /// <summary>Whether the actor may pick up the child (the target, or the child in the
            /// target object): a teen or older, and no one holds it.</summary>
            public static bool CanPickUpBabyOrToddler(ref InteractionInstanceParameters parameters)
            {
                IGameObject target = parameters.Target;
                Sim child = target as Sim ?? Host.World.GetSims().Find(delegate(Sim s) { return s.Posture != null && s.Posture.Container == target; });
                return child != null && CanPickUpBabyOrToddlerObjectInteraction(child, ref parameters);
            }

            public static bool CanPickUpBabyOrToddlerObjectInteraction(Sim child, ref InteractionInstanceParameters parameters)
            {
                Sim actor = parameters.Actor as Sim;
                return actor != null && actor.SimDescription.TeenOrAbove && child.SimDescription.ToddlerOrBelow
                    && !Host.World.GetSims().Any(delegate(Sim s) { return s.Posture.Container == child; });
            }
        }

        protected override bool Run()
        {
            ChildUtils.CarryChild(Actor, Target, false);
            return true;
        }
    }

    /// <summary>The game's putting down of the child that the sim holds.</summary>
    public sealed class PutDownChild : Interaction<Sim, Sim>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, PutDownChild>
        {
        }

        protected override bool Run()
        {
            if (Actor.CarryingChildPosture != null)
            {
                Actor.Posture = new Sim.StandingPosture();
                Host.Log(Actor.FullName + " put down " + Target.FullName);
            }
            return true;
        }
    }
}
