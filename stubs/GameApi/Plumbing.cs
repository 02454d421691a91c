// Part of the game stand-in: Sims3.Gameplay.Objects.Plumbing (the game's toilet and sink). Their
// own interactions run plainly: repair, clean, flush, upgrade and tinker act on the components.
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Objects.Plumbing
{
    /// <summary>
    /// Toilet and sink objects whose helpers mostly give fixed answers: Toilet's tuning properties
    /// and OverflowFxName return null, ShouldFlush and ShouldWashHands return true,
    /// ShouldPutDownSeat returns false, the seat methods and TriggerTrap do nothing, and
    /// FlushToilet only sets ToiletVolume to 0 and writes a trace line. Repair, the upgrades and
    /// Tinker each run DoLoop between a start and a stop call on the component, inside
    /// StandardEntry and StandardExit, and return the loop's result. Sink.OnStartup adds its
    /// repairable component with the ToiletSink type and an upgradable component with an empty
    /// upgrade list.
    /// </summary>
    public class ToiletCleanable : CleanableComponent
    {
        public ToiletCleanable(GameObject owner, Tuning tuning) : base(owner, tuning) { }
    }

    public class ToiletRepairable : RepairableComponent
    {
        public ToiletRepairable(GameObject owner, RepairableType type, Tuning tuning) : base(owner, type, tuning) { }
    }

    /// <summary>An object that a sim showers in.</summary>
    public interface IShowerable : IGameObject
    {
        Shower.Tuning TuningShower { get; }
        bool ShouldGetColdShower { get; }
    }

    /// <summary>The game's shower: here only its tuning, which other showers share.</summary>
    public class Shower : GameObject
    {
        public class Tuning
        {
            [Tunable] public float ChanceOfExhileratingShowerBuff = 25f;
            [Tunable] public float ChanceOfSinging = 25f;
        }

        [Tunable] public static float kTimeToWaitToEvict = 15f;

        public sealed class TakeShower : Interaction<Sim, Shower>
        {
        }

        public sealed class PutOutSelf : Interaction<Sim, Shower>
        {
        }

        public sealed class WooHooInShower : Interaction<Sim, Shower>
        {
        }
    }

    /// <summary>The game's bathtub: its baths.</summary>
    public class Bathtub : GameObject
    {
        public sealed class TakeBath : Interaction<Sim, Bathtub>
        {
        }

        public sealed class TakeBubbleBath : Interaction<Sim, Bathtub>
        {
        }
    }

    public class Sink : GameObject, IFloodWhenBroken
    {
        private static readonly RepairableComponent.Tuning sRepairableTuning = new RepairableComponent.Tuning();

        public override void OnStartup()
        {
            AddComponent<ToiletRepairable>(RepairableComponent.RepairableType.ToiletSink, sRepairableTuning);
            AddComponent<UpgradableComponent>(new System.Collections.Generic.List<Upgrade>());
        }

        public sealed class WashHands : Interaction<Sim, Sink>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sink, WashHands>
            {
            }

            protected override bool Run()
            {
                return Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0);
            }
        }
    }

    public class Toilet : GameObject
    {
        public class Tuning
        {
            [Tunable] public int ComfyBuffScore = 2;
            [Tunable] public bool AutoFlushes;
        }

        private static readonly BoobyTrapComponent.Tuning sBoobyTrapTuning = new BoobyTrapComponent.Tuning();
        public readonly SimQueue Line = new SimQueue();
        public int ToiletVolume;

        public virtual CleanableComponent.Tuning CleanableTuning
        {
            get { return null; }
        }

        public virtual RepairableComponent.Tuning RepairableTuning
        {
            get { return null; }
        }

        public virtual Tuning ToiletTuning
        {
            get { return null; }
        }

        protected virtual string OverflowFxName
        {
            get { return null; }
        }

        public BoobyTrapComponent.Tuning BoobyTrapTuning
        {
            get { return sBoobyTrapTuning; }
        }

        public static Sink FindClosestSink(Sim sim)
        {
            return sim.LotCurrent.Objects.Find(delegate(GameObject o) { return o is Sink; }) as Sink;
        }

        public void PutDownSeat(StateMachineClient smc) { }

        public void PutUpSeat(StateMachineClient smc) { }

        public bool ShouldPutDownSeat(Sim sim) { return false; }

        public bool ShouldFlush(Sim sim, bool autonomous) { return true; }

        public bool ShouldWashHands(Sim sim) { return true; }

        public void FlushToilet(Sim sim, StateMachineClient smc, bool fromUse)
        {
            ToiletVolume = 0;
            Host.Log(this + " flushed");
        }

        /// <summary>Springs a trap set on the toilet; none is set here.</summary>
        public void TriggerTrap(Sim sim) { }

        public sealed class Repair : Interaction<Sim, Toilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Toilet, Repair>
            {
                protected override bool Test(Sim actor, Toilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Repairable.Broken;
                }
            }

            public override void ConfigureInteraction() { Target.Repairable.ConfigureStages(this); }

            protected override bool Run()
            {
                StandardEntry();
                Target.Repairable.StartRepair(this);
                bool done = DoLoop(ExitReason.Default);
                Target.Repairable.StopRepair(Actor);
                StandardExit();
                return done;
            }
        }

        public sealed class Clean : Interaction<Sim, Toilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Toilet, Clean>
            {
                protected override bool Test(Sim actor, Toilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Cleanable.NeedsToBeCleaned;
                }
            }

            protected override bool Run()
            {
                Target.Cleanable.ForceClean();
                return true;
            }
        }

        /// <summary>Being sick into the toilet: the sim kneels and is done.</summary>
        public sealed class Vomit : Interaction<Sim, Toilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Toilet, Vomit>
            {
            }

            protected override bool Run()
            {
                return Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0);
            }
        }

        public sealed class Flush : Interaction<Sim, Toilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Toilet, Flush>
            {
            }

            protected override bool Run()
            {
                Target.FlushToilet(Actor, null, false);
                return true;
            }
        }

        /// <summary>An upgrade of the toilet: a timed stage, then the upgrade is kept.</summary>
        public abstract class UpgradeToilet<TInteraction> : Interaction<Sim, Toilet> where TInteraction : UpgradeToilet<TInteraction>, new()
        {
            private static readonly Handiness.UpgradeTuning sTuning = new Handiness.UpgradeTuning();

            protected sealed class Definition : InteractionDefinition<Sim, Toilet, TInteraction>
            {
                protected override bool Test(Sim actor, Toilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !new TInteraction().Done(target.Upgradable);
                }
            }

            protected abstract Upgrade Upgrade { get; }

            protected abstract bool Done(UpgradableComponent upgradable);

            public override void ConfigureInteraction()
            {
                Stages = new List<Stage>(new Stage[] { new TimedStage(GetInteractionName(), sTuning.UpgradeMinutes, false, true, true) });
            }

            protected override bool Run()
            {
                StandardEntry();
                Target.Upgradable.StartUpgrade(Upgrade, this, sTuning);
                bool done = DoLoop(ExitReason.Default);
                Target.Upgradable.StopUpgrade(this, sTuning);
                StandardExit();
                return done;
            }
        }

        public sealed class UpgradeSelfCleaning : UpgradeToilet<UpgradeSelfCleaning>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override Upgrade Upgrade
            {
                get { return Upgrade.SelfCleaning; }
            }

            protected override bool Done(UpgradableComponent upgradable) { return upgradable.SelfCleaning; }
        }

        public sealed class UpgradePreventBreakage : UpgradeToilet<UpgradePreventBreakage>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override Upgrade Upgrade
            {
                get { return Upgrade.PreventBreakage; }
            }

            protected override bool Done(UpgradableComponent upgradable) { return upgradable.Unbreakable; }
        }

        public sealed class Tinker : UpgradableComponent.TinkerBaseInteraction<Toilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition<Tinker>();

            protected override bool Run()
            {
                StandardEntry();
                StartTinkering(Actor);
                bool done = DoLoop(ExitReason.Default, TinkerLoopCallback, null, Handiness.kMinutesPerTinkerDiceRoll);
                StopTinkering();
                StandardExit();
                return done;
            }
        }
    }
}
