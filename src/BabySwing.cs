/*
 * Runs a swing object that babies and toddlers sit in while adults turn it on, change its speed,
 * watch the child or take the child out again. An adult carrying a child uses
 * PutCarriedChildInSwing (reached directly or through the per-child PutInSwing menu entries),
 * which plays the put-in animation, adds the child to the swing's use list and gives the child an
 * InSwingPosture. ChangeSwingState either changes the speed of the child's running Swinging
 * interaction or pushes a new one. The Swinging loop counts down the swing time, keeps the swing's
 * mSpeed and animation in step with the chosen speed and rolls for naps and queasiness, while
 * InSwingPosture turns speed, watching, napping and crying into motive changes. HoldChild turns
 * the swing off before running PickUpChildFromSwing, which waits for any stopped Swinging
 * interaction to clear from the child's queue before handing the child back to the adult.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Control;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The occupying child is found through the swing's use list (see Child). The current speed
    /// lives in mSpeed, which ChangeSwingSpeed writes and Swinging.Cleanup resets, and the tests
    /// and scoring of every interaction here read it.
    /// </summary>
    [RuntimeExport]
    public class BabySwing : GameObject
    {
        /// <summary>
        /// Counted down by the Swinging loop using the loop's delta time; when it reaches zero the
        /// loop sets the speed to off. Every speed change resets it to the full value, so switching
        /// from slow to fast part way through starts a fresh 120-unit countdown at fast.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float. Duration in minutes that the swinging lasts.")]
        private static float kSwingDuration = 120.0f;
        /// <summary>
        /// Loaded into WatchChild.mWatchTimer when the watch loop starts; once the loop has used it
        /// up, the watcher gets a SpecificObjectDepleted exit reason.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive float. Duration in minutes that the watch child interaction should last.")]
        private static float kWatchDuration = 10.0f;
        /// <summary>
        /// Passed to RandomUtil.RandomChance only in the slow case of the Swinging loop, and only
        /// when the child is awake, not crying and has no Queasy buff; a success calls
        /// InSwingPosture.StartChildNapping.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float [0,100]. Weighted chance of falling asleep during slow swing, checked every 5 minutes.")]
        private static float kChanceOfNapping = 10.0f;
        /// <summary>
        /// Rolled only in the fast case of the Swinging loop while the child has no Queasy buff; a
        /// success calls StartChildCrying, which adds Queasy and starts the crying alarm.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float [0,100]. Weighted chance of getting queasy moodlet during fast swing, checked every 5 minutes.")]
        private static float kChanceOfQueasy = 10.0f;
        /// <summary>
        /// Read by InSwingPosture.GetPostureMotiveDecayUpdate, and only while the child is crying,
        /// has Queasy and the swing's speed is off; a success calls StopChildCrying, which removes
        /// the Queasy buff.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float [0,100]. Weighted chance of losing queasy moodlet during no/slow swing, checked every 5 minutes.")]
        private static float kChanceOfLosingQueasy = 5.0f;
        /// <summary>
        /// Multiplied by the elapsed hours in the posture's Fun update when the child is awake, not
        /// watched and the swing is slow; e.g. 0.5 hours gives 20 * 0.5 = 10 Fun.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Fun per Sim hour.  Description:  Amount of fun per hour a child gets when swinging slowly.")]
        private static float kSlowSwingFunPerHour = 20.0f;
        /// <summary>
        /// Same use as the slow rate but for the fast speed; 0.5 hours gives 30 * 0.5 = 15 Fun.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Fun per Sim hour.  Description:  Amount of fun per hour a child gets when swinging quickly.")]
        private static float kFastSwingFunPerHour = 30.0f;
        /// <summary>
        /// Used by GetSwingMotiveBump for every commodity that falls through to the speed-based
        /// bump while the swing is off, including Fun when the child is asleep or the swing is off
        /// and nobody is watching.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Motive bump per Sim hour.  Description:  Amount of bump per hour for regular motives when not swinging.")]
        private static float kOffMotiveBumpPerHour = 3.0f;
        /// <summary>
        /// Slow-speed rate in GetSwingMotiveBump; applies to Hunger, Hygiene and Bladder, and to
        /// Fun, Social and Energy when their special cases do not apply.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Motive bump per Sim hour.  Description:  Amount of bump per hour for regular motives when swinging slowly.")]
        private static float kSlowMotiveBumpPerHour = 5.0f;
        /// <summary>
        /// Fast-speed rate in GetSwingMotiveBump; e.g. 0.25 hours at fast adds 8 * 0.25 = 2 to each
        /// motive that takes the bump.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Motive bump per Sim hour.  Description:  Amount of bump per hour fot regular motives when swinging quickly.")]
        private static float kFastMotiveBumpPerHour = 8.0f;
        /// <summary>
        /// While InSwingPosture.mBeingWatched is true and the child is awake, this rate replaces
        /// the speed-based Fun rates, whatever the swing's speed, including off.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Fun per Sim hour.  Description:  Fun motive delta when Sim is watching child in swing.")]
        private static float kWatchSwingFunPerHour = 45.0f;
        /// <summary>
        /// Social gets this rate while the child is watched, asleep or not; otherwise Social takes
        /// the plain speed-based bump.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Social boost per hour. Description: Social motive delta when Sim is watching child in swing.")]
        private static float kWatchSwingSocialPerHour = 75.0f;
        /// <summary>
        /// Energy rate for a sleeping child, used instead of the speed bump; 0.5 hours of napping
        /// adds 12.5 Energy.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Energy boost per hour. Description: Energy motive delta when child is napping.")]
        private static float kNappingEnergyPerHour = 25.0f;
        /// <summary>
        /// Only consulted while the swing's speed is off and the child is awake: Energy below this
        /// value starts counting down the posture's mEvalTimer, and a nap begins once that timer
        /// runs out.
        /// </summary>
        [Tunable]
        [TunableComment("Range: [-100,100]. Description: Energy threshold at which child will take a nap when swing is stopped.")]
        private static float kOffNapEnergyThreshold = -50.0f;

        /// <summary>
        /// Multiplies the autonomy score of WatchChild while the swing's speed is off; with a base
        /// score of 10 the result is 2.5.
        /// </summary>
        [Tunable]
        [TunableComment("Range: All Floats. Description: Autonomous Multiplier used for 'WatchChild' interaction if Swing is inactive.")]
        private static float kWatchChildInactiveMultiplier = 0.25f;
        /// <summary>
        /// Multiplies the autonomy score of WatchChild while the swing is slow or fast.
        /// </summary>
        [Tunable]
        [TunableComment("Range: All Floats. Description: Autonomous Multiplier used for 'WatchChild' interaction if Swing is active.")]
        private static float kWatchChildActiveMultiplier = 1.0f;

        /// <summary>
        /// Starting multiplier for HoldChild's autonomy score when the child is crying; the Hygiene
        /// and Bladder multipliers are added on top of it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: All Floats. Description: Autonomous Multiplier used for 'HoldChild' interaction when occupant is crying.")]
        private static float kPickupCryMultiplier = 1.25f;

        private const ulong kQueasyBuffStore = 11132721365296055998UL;
        /// <summary>
        /// Built from the namespace text: Substring(6) gives "Store.Objects", the dots become
        /// slashes, giving "Store/Objects/BabySwing"; LocalizeString then appends ":" and the entry
        /// name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/BabySwing";

        /// <summary>
        /// The posture a child holds while sitting in the swing. It reports motive changes based on
        /// the swing's speed, on watching, on napping and on crying, and it owns the nap alarm and
        /// the queasy-crying hooks. Its state machine is the one PutCarriedChildInSwing built, with
        /// the child as actor "y".
        /// </summary>
        public class InSwingPosture : Posture
        {
            /// <summary>
            /// Handle of the pending wake-up alarm set by StartChildNapping; kInvalidHandle means
            /// no alarm is pending, which lets StopChildNapping skip the removal.
            /// </summary>
            private AlarmHandle mWakeFromNapHandle = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Delay, in the same hour units GetPostureMotiveDecayUpdate subtracts, loaded into
            /// mEvalTimer after a wake-up so a swing that is off does not start another nap
            /// straight away (0.1666667 hours is 10 minutes).
            /// </summary>
            private static float kNapEvalWait = 0.1666667f;
            /// <summary>
            /// Delay between rolls for losing Queasy while the swing is off, in hours (0.08333333
            /// hours is 5 minutes); also loaded into mEvalTimer when crying starts.
            /// </summary>
            private static float kCryEvalWait = 0.08333333f;

            public Sim Child;
            public BabySwing Swing;
            /// <summary>
            /// Set true by WatchChild.Run and cleared when the watch ends or in WatchChild.Cleanup;
            /// switches Fun and Social to the watch rates.
            /// </summary>
            public bool mBeingWatched;
            /// <summary>
            /// One countdown shared by the off-swing nap check and the queasy recovery roll, both
            /// of which subtract elapsed hours from it. It starts at 0, so the first qualifying nap
            /// check starts a nap at once.
            /// </summary>
            public float mEvalTimer;

            private InSwingPosture()
            {
            }

            /// <summary>
            /// Receives the state machine already set up for the put-in animation, so the posture's
            /// animation continues from the InSwing state. The exit-reason subscription made here
            /// is undone in OnExitPosture.
            /// </summary>
            public InSwingPosture(Sim child, BabySwing swing, StateMachineClient swingStateMachine) : base(swingStateMachine)
            {
                this.Child = child;
                this.Swing = swing;
                // When the swing has a sculpture component whose material equals
                // SculptureMaterial.Count, the child gets a paused Grungy buff; OnExitPosture
                // unpauses it.
                if ((swing.SculptureComponent != null) && (swing.SculptureComponent.Material == SculptureComponent.SculptureMaterial.Count))
                {
                    child.BuffManager.AddElementPaused(BuffNames.Grungy, Origin.FromConsumingObject);
                }
                // A fresh delegate for the same instance method is removed in OnExitPosture;
                // removal still matches because delegate equality compares target and method.
                Child.OnExitReasonsAdded += new Sim.ExitReasonsAddedCallback(OnExitReasonAdded);
            }

            public override bool AllowsReactionOverlay()
            {
                return true;
            }

            public override bool AllowsNormalSocials()
            {
                return false;
            }

            /// <summary>
            /// The child stays seated, so routing from this posture is refused; leaving goes
            /// through GetStandingTransition or the pick-up interaction instead.
            /// </summary>
            public override bool AllowsRouting()
            {
                return false;
            }

            /// <summary>
            /// No generic idle logic runs; idling comes from the SwingIdle state requested in Idle.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns the amount each commodity changes by for this update. The nap check runs
            /// first and does not return; a crying child then gets 0 for every commodity; otherwise
            /// each commodity picks its rate. Example: watched, awake, 0.25 hours gives Fun 45 *
            /// 0.25 = 11.25 and Social 75 * 0.25 = 18.75, while Hunger at slow gets 5 * 0.25 =
            /// 1.25.
            /// </summary>
            public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
            {
                // Without a child or swing there is nothing to drive the rates, so every commodity
                // is left unchanged.
                if (((Child == null) || (Swing == null)))
                {
                    return 0;
                }
                // napping update
                if (!Child.IsSleeping && commodity == CommodityKind.Energy && Swing.CurrentSpeed == Speed.off && currentValue < kOffNapEnergyThreshold)
                {
                    // Only the Energy pass reaches this countdown, so it runs once per update.
                    // Once StartChildNapping sets the child sleeping the condition above fails,
                    // and the timer is only reloaded when the child wakes.
                    mEvalTimer -= hoursPassed;
                    if (mEvalTimer <= 0)
                    {
                        StartChildNapping();
                    }
                }

                // While crying, every commodity gets 0. The only work done here is the chance to
                // recover from queasiness, which needs the swing off and the Queasy buff present.
                if (Child.IdleManager.IsCrying)
                {
                    if (Swing.mSpeed == Speed.off && Child.BuffManager.HasElement(BuffNames.Queasy))
                    {
                        mEvalTimer -= hoursPassed;
                        if (mEvalTimer <= 0)
                        {
                            if (RandomUtil.RandomChance(BabySwing.kChanceOfLosingQueasy))
                            {
                                StopChildCrying();
                            }
                            // Reloaded whether or not the roll succeeded, so the next roll waits
                            // another kCryEvalWait hours.
                            mEvalTimer = kCryEvalWait;
                        }
                    }
                    return 0;
                }

                switch (commodity)
                {
                    case CommodityKind.Fun:
                        if (!Child.IsSleeping)
                        {
                            // Watching takes priority over speed. An awake child on a swing that
                            // is off and unwatched drops through to the off bump, as does a
                            // sleeping child.
                            if (mBeingWatched)
                            {
                                return kWatchSwingFunPerHour * hoursPassed;
                            }
                            else
                            {
                                if (Swing.CurrentSpeed == Speed.slow)
                                {
                                    return kSlowSwingFunPerHour * hoursPassed;
                                }
                                else if (Swing.CurrentSpeed == Speed.fast)
                                {
                                    return kFastSwingFunPerHour * hoursPassed;
                                }
                            }
                        }
                        return GetSwingMotiveBump(hoursPassed);
                    // Social only has the watched case; a watched sleeping child still gets the
                    // watch rate here, unlike Fun.
                    case CommodityKind.Social:
                        if (mBeingWatched)
                        {
                            return kWatchSwingSocialPerHour * hoursPassed;
                        }
                        return GetSwingMotiveBump(hoursPassed);
                    // Sleeping children get the nap rate instead of the speed bump; awake children
                    // take the bump.
                    case CommodityKind.Energy:
                        if (Child.IsSleeping)
                        {
                            return kNappingEnergyPerHour * hoursPassed;
                        }
                        return GetSwingMotiveBump(hoursPassed);
                    // These three have no special cases and always take the speed-based bump.
                    case CommodityKind.Hunger:
                    case CommodityKind.Hygiene:
                    case CommodityKind.Bladder:
                        return GetSwingMotiveBump(hoursPassed);
                }
                // Any other commodity is left unchanged by this posture.
                return 0;
            }

            /// <summary>
            /// Maps the swing's current speed to its per-hour rate and scales it by the hours
            /// passed; e.g. fast for 0.5 hours gives 8 * 0.5 = 4. An unlisted speed gives 0.
            /// </summary>
            private float GetSwingMotiveBump(float hoursPassed)
            {
                switch (Swing.CurrentSpeed)
                {
                    case Speed.off:
                        return kOffMotiveBumpPerHour * hoursPassed;
                    case Speed.slow:
                        return (kSlowMotiveBumpPerHour * hoursPassed);
                    case Speed.fast:
                        return kFastMotiveBumpPerHour * hoursPassed;
                }
                return 0;
            }

            /// <summary>
            /// Both interactions target the swing rather than the child, which is why their tests
            /// look the child up through BabySwing.Child.
            /// </summary>
            protected override void PopulateInteractions()
            {
                base.AddInteraction(BabySwing.WatchChild.Singleton, this.Swing);
                base.AddInteraction(BabySwing.HoldChild.Singleton, this.Swing);
            }

            /// <summary>
            /// The swing is reported as the container; HoldChild's posture check score compares an
            /// interaction's target against this value to recognise the swing the child sits in.
            /// </summary>
            public override IGameObject Container
            {
                get
                {
                    return this.Swing;
                }
            }

            public override string Name
            {
                get
                {
                    // Looked up as "Store/Objects/BabySwing:InSwing" through
                    // BabySwing.LocalizeString.
                    return LocalizeString("InSwing");
                }
            }

            /// <summary>
            /// Being taken out of the swing is always fully satisfied by this posture. Swinging is
            /// satisfied only for no target, the child itself or this swing, so a different swing
            /// scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.BeTakenOutOfBabySwing:
                        return 1;
                    case CommodityKind.SwingingInSwing:
                        if ((target == null) || (target == Child) || (target == Container))
                        {
                            return 1;
                        }
                        break;
                }
                return 0;
            }

            /// <summary>
            /// The way out of the posture is whatever CarryingChild action the child's autonomy
            /// finds on its home lot in a situation-specific search. PutCarriedChildInSwing scores
            /// 0 in that kind of search, so it is not chosen here.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                return Child.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.CarryingChild, Child.LotHome, AutonomySearchType.SituationSpecific);
            }


            /// <summary>
            /// Puts the child ("y") back into the SwingIdle state and returns a bridge at InSwing,
            /// the state PutCarriedChildInSwing ends in.
            /// </summary>
            public override BridgeOrigin Idle()
            {
                CurrentStateMachine.RequestState("y", "SwingIdle");
                return new BridgeOrigin(CurrentStateMachine, "y", new string[] { "InSwing" });
            }

            public override void Shoo(bool @yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Tells the animation system the child is in the baby swing posture.
            /// </summary>
            public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.InBabySwing;
            }

            /// <summary>
            /// Undoes what the constructor and the crying code set up: the exit-reason hook, the
            /// paused Grungy buff, and Queasy with its crying reasons, before the base class
            /// finishes the exit.
            /// </summary>
            public override void OnExitPosture()
            {
                Child.OnExitReasonsAdded -= new Sim.ExitReasonsAddedCallback(OnExitReasonAdded);
                Child.BuffManager.UnpauseBuff(BuffNames.Grungy);
                StopChildCrying();
                base.OnExitPosture();
            }

            /// <summary>
            /// Takes the child off the swing's use list only if the swing still reports this
            /// posture's child as its occupant, then disposes of the shared state machine.
            /// Returning null leaves the child with no posture to continue in.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if ((Container == Swing) && (Swing.Child == Child))
                {
                    Swing.RemoveFromUseList(Child);
                }
                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }
                return null;
            }

            /// <summary>
            /// Called from the off-swing Energy check and from the slow-speed roll in the Swinging
            /// loop. The alarm ends the nap after Sim.NapLengthInMinutes through
            /// WakeFromNapCallback, and the Napping parameter switches the child's animation.
            /// </summary>
            public void StartChildNapping()
            {
                mWakeFromNapHandle = Child.AddAlarm(Sim.NapLengthInMinutes, TimeUnit.Minutes, new AlarmTimerCallback(WakeFromNapCallback), "Child in baby swing nap alarm", AlarmType.AlwaysPersisted);
                Child.SetIsSleeping(true);
                CurrentStateMachine.SetParameter("Napping", true);
            }

            /// <summary>
            /// Used when the swing goes fast, before a pick-up and on a reset exit reason. It
            /// cancels any pending alarm first so the callback does not run a second time, then
            /// wakes the child at once.
            /// </summary>
            public void StopChildNapping()
            {
                if (mWakeFromNapHandle != AlarmHandle.kInvalidHandle)
                {
                    Child.RemoveAlarm(mWakeFromNapHandle);
                }
                WakeFromNapCallback();
            }

            /// <summary>
            /// Clears sleeping even if the child has left the swing. The animation flag, the handle
            /// and the nap delay are only updated when the child is still in an InSwingPosture,
            /// whose state machine is looked up again from the child's current posture.
            /// </summary>
            private void WakeFromNapCallback()
            {
                if (Child == null)
                {
                    return;
                }

                Child.SetIsSleeping(false);

                InSwingPosture posture = Child.Posture as InSwingPosture;
                if (posture == null)
                {
                    return;
                }

                StateMachineClient smc = posture.CurrentStateMachine;

                smc.SetParameter("Napping", false);

                mWakeFromNapHandle = AlarmHandle.kInvalidHandle;
                // Delays the next off-swing nap by kNapEvalWait hours of decay updates.
                mEvalTimer = kNapEvalWait;
            }

            /// <summary>
            /// Adds Queasy and only goes on if the buff is actually present afterwards. Crying is
            /// started only when the child is not already crying on the lot, so an existing crying
            /// alarm is left alone. The buff-change hook keeps crying in step with the buff until
            /// StopChildCrying removes it.
            /// </summary>
            public void StartChildCrying()
            {
                Sim child = Child;
                if ((child == null) || child.HasBeenDestroyed)
                {
                    return;
                }
                child.BuffManager.AddElement(BuffNames.Queasy, Origin.None);
            
                BuffInstance inst = child.BuffManager.GetElement(BuffNames.Queasy);
                if (inst == null)
                {
                    return;
                }

                if (!child.IdleManager.IsCryingOnLot)
                {
                    StartGenericCrying(child);
                }

                child.BuffManager.BuffsChanged += OnBuffsChanged;
                mEvalTimer = kCryEvalWait;
            }

            /// <summary>
            /// Marks the crying as coming from the swing, sets Cry on both the standing and the
            /// posture state machines where they exist, and replaces any existing crying alarm. The
            /// pulse fires once immediately and then repeats every Sim.CryingBabyPulseTime minutes;
            /// the alarm is not persisted.
            /// </summary>
            public void StartGenericCrying(Sim child)
            {
                child.IdleManager.cryingCauses |= IdleManager.CryingReasons.QueasyFromSwing | IdleManager.CryingReasons.WhiningInLot;

                if ((child.Standing != null) && (child.Standing.CurrentStateMachine != null))
                {
                    child.Standing.CurrentStateMachine.SetParameter("Cry", YesOrNo.yes);
                }

                if ((child.Posture != null) && (child.Posture.CurrentStateMachine != null))
                {
                    child.Posture.CurrentStateMachine.SetParameter("Cry", YesOrNo.yes);
                }

                if (child.CryingAlarm != AlarmHandle.kInvalidHandle)
                {
                    child.RemoveAlarm(child.CryingAlarm);
                }
                CryingBabyInBabySwing();
                child.CryingAlarm = child.AddAlarmRepeating(Sim.CryingBabyPulseTime, TimeUnit.Minutes, new AlarmTimerCallback(this.CryingBabyInBabySwing), Sim.CryingBabyPulseTime, TimeUnit.Minutes, "Crying Baby in Baby Swing", AlarmType.NeverPersisted);
            }

            /// <summary>
            /// CryingBabyInLot runs with the WhiningInLot flag cleared, and the flag is set again
            /// afterwards, so the child's crying causes still include it between pulses.
            /// </summary>
            public void CryingBabyInBabySwing()
            {
                Child.IdleManager.cryingCauses &= ~IdleManager.CryingReasons.WhiningInLot;
                Child.CryingBabyInLot();
                Child.IdleManager.cryingCauses |= IdleManager.CryingReasons.WhiningInLot;
            }

            /// <summary>
            /// The buff-change hook is detached before Queasy is removed, so OnBuffsChanged is no
            /// longer attached when the buff goes. Removing the hook when it was never attached has
            /// no effect.
            /// </summary>
            public void StopChildCrying()
            {
                Sim child = Child;
                if ((child == null) || child.HasBeenDestroyed)
                {
                    return;
                }
                child.BuffManager.BuffsChanged -= OnBuffsChanged;
                child.BuffManager.RemoveElement(BuffNames.Queasy);
                child.IdleManager.StopCrying(IdleManager.CryingReasons.QueasyFromSwing);
                // A hungry child keeps its WhiningInLot crying; only the swing's queasy reason is
                // always cleared.
                if (!child.BuffManager.HasElement(BuffNames.Hungry))
                {
                    child.IdleManager.StopCrying(IdleManager.CryingReasons.WhiningInLot);
                }
            }

            /// <summary>
            /// Runs on any buff change while subscribed: a child that is still queasy is made to
            /// cry if it isn't already crying on the lot, and once Queasy is gone the crying is
            /// stopped.
            /// </summary>
            public void OnBuffsChanged()
            {
                Sim child = Child;
                if ((child == null) || child.HasBeenDestroyed)
                {
                    return;
                }
                if (child.BuffManager.HasElement(BuffNames.Queasy))
                {
                    if (!child.IdleManager.IsCryingOnLot)
                    {
                        StartGenericCrying(child);
                    }
                }
                else
                {
                    StopChildCrying();
                }
            }

            /// <summary>
            /// When a SpecificObjectReSet exit reason arrives from an immediate interaction task
            /// while the child sleeps, the reason is withdrawn and the child is woken, so the child
            /// stays in the swing and only the nap ends.
            /// </summary>
            public void OnExitReasonAdded(ExitReason exitReasonsAdded)
            {
                if ((Simulator.GetTask(Simulator.CurrentTask) is ImmediateInteractionTask) && (exitReasonsAdded == ExitReason.SpecificObjectReSet) && Child.IsSleeping)
                {
                    Child.RemoveExitReason(exitReasonsAdded);
                    StopChildNapping();
                }
            }
        }

        /// <summary>
        /// Stored as a short. Its names also become the animation's Speed parameter through
        /// ToString, giving "slow" or "fast".
        /// </summary>
        public enum Speed : short
        {
            off = 0,
            slow = 1,
            fast = 2
        }

        /// <summary>
        /// Written by ChangeSwingSpeed and reset to off by Swinging.Cleanup; ChangeSwingState,
        /// Swinging and PickUpChildFromSwing compare against it.
        /// </summary>
        private Speed mSpeed;
        /// <summary>
        /// Null means no music loop is playing. The loop is created on the first change to slow or
        /// fast and stopped and disposed when the speed goes to off or Swinging cleans up.
        /// </summary>
        private ObjectSound mSwingingMusicHandle = null;
        public Speed CurrentSpeed
        {
            get
            {
                return mSpeed;
            }
        }

        /// <summary>
        /// Returns the first toddler-or-younger Sim in the use list, or null when there is none, so
        /// an adult using the swing never counts as its occupant. PutCarriedChildInSwing adds the
        /// child; PickUpChildFromSwing and the posture's OnReset remove it.
        /// </summary>
        public Sim Child
        {
            get
            {
                foreach (Sim sim in ActorsUsingMe)
                {
                    if (sim.SimDescription.ToddlerOrBelow)
                    {
                        return sim;
                    }
                }
                return null;
            }
        }

        public BabySwing()
        {
        }

        /// <summary>
        /// Builds keys such as "Store/Objects/BabySwing:TurnOn" and passes the parameters through,
        /// e.g. the child Sim in "PutInSwing".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Only the put-in and speed interactions live on the swing itself; WatchChild and
        /// HoldChild are added by the child's InSwingPosture.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            AddInteraction(PutInSwing.Singleton);
            AddInteraction(PutCarriedChildInSwing.Singleton);
            AddInteraction(ChangeSwingState.Singleton);
        }

        /// <summary>
        /// Collects each toddler-or-younger Sim on the lot through its description's CreatedSim, in
        /// the order the lot lists them; an empty list means there are no candidates, and
        /// PutInSwing then offers no entries.
        /// </summary>
        public static List<Sim> GetToddlersAndBabiesOnLot(Lot lot)
        {
            List<Sim> kids = new List<Sim>();
            foreach (Sim sim in lot.GetSims())
            {
                if (sim.SimDescription.ToddlerOrBelow)
                {
                    kids.Add(sim.SimDescription.CreatedSim);
                }
            }
            return kids;
        }

        /// <summary>
        /// Drives the swing's own animation actor and music. Starting from off it first enters
        /// EnterSwinging; each speed then sets Active and Speed and requests its loop state.
        /// Example: off to fast enters EnterSwinging, sets Active true and Speed "fast", requests
        /// SwingingFastLoop and starts the music; fast to slow then skips the entry and keeps the
        /// music. mSpeed is updated last.
        /// </summary>
        public void ChangeSwingSpeed(InteractionInstance ii, StateMachineClient smc, Speed speed)
        {
            smc.SetActor("babySwing", this);
            if (mSpeed == Speed.off)
            {
                smc.EnterState("babySwing", "EnterSwinging");
            }
            switch (speed)
            {
                case Speed.off:
                    smc.SetParameter("Active", false);
                    // The exit state is requested with the wait flag set, unlike the loop states,
                    // before the music is stopped and released.
                    smc.RequestState(true, "babySwing", "ExitSwinging");
                    if (mSwingingMusicHandle != null)
                    {
                        mSwingingMusicHandle.Stop();
                        mSwingingMusicHandle.Dispose();
                        mSwingingMusicHandle = null;
                    }
                    break;
                case Speed.slow:
                    smc.SetParameter("Active", true);
                    smc.SetParameter("Speed", speed.ToString());
                    smc.RequestState(false, "babySwing", "SwingingSlowLoop");
                    if (mSwingingMusicHandle == null)
                    {
                        mSwingingMusicHandle = new ObjectSound(ObjectId, "baby_swing_music");
                        mSwingingMusicHandle.StartLoop();
                    }
                    break;
                case Speed.fast:
                    smc.SetParameter("Active", true);
                    smc.SetParameter("Speed", speed.ToString());
                    smc.RequestState(false, "babySwing", "SwingingFastLoop");
                    if (mSwingingMusicHandle == null)
                    {
                        mSwingingMusicHandle = new ObjectSound(ObjectId, "baby_swing_music");
                        mSwingingMusicHandle.StartLoop();
                    }
                    break;
            }
            mSpeed = speed;
        }

        /// <summary>
        /// A menu interaction aimed at a child Sim. It holds no animation of its own: Run pushes
        /// PutCarriedChildInSwing for the stored swing as a continuation.
        /// </summary>
        private sealed class PutInSwing : Interaction<Sim, Sim>
        {
            /// <summary>
            /// One instance per menu entry, carrying the swing, the submenu path and the label
            /// produced by SetupDefinition.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, BabySwing.PutInSwing>
            {
                public BabySwing mSwing = null;
                public bool mSkipPostureCheck = false;
                /// <summary>
                /// A null path leaves this empty, so the entry appears at the top level rather than
                /// in a submenu.
                /// </summary>
                public string[] mMenuPath = new string[0];
                public string mMenuText = String.Empty;

                public Definition()
                {
                }

                public Definition(string path, string menuText, BabySwing swing)
                {
                    if (path != null)
                    {
                        mMenuPath = new string[] { path };
                    }
                    mMenuText = menuText;
                    mSwing = swing;
                }

                protected override string GetInteractionName(Sim a, Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
                {
                    return mMenuText;
                }

                /// <summary>
                /// Rejects the entry while the swing already holds a child or when the shared
                /// pick-up rules refuse this child, before the typed Test runs.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mSwing.Child != null)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Requires an empty swing and an actor who isn't already carrying a child (unless
                /// the flag set in PutInSwing.Test is on), and at least one toddler or baby on the
                /// actor's lot.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mSwing.Child != null)
                    {
                        return false;
                    }
                    if ((!mSkipPostureCheck) && (actor.CarryingChildPosture != null))
                    {
                        return false;
                    }
                    List<Sim> kids = BabySwing.GetToddlersAndBabiesOnLot(actor.LotCurrent);

                    if (kids.Count <= 0)
                    {
                        return false;
                    }

                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }
            }

            /// <summary>
            /// The singleton added to the swing; its only job is to expand into per-child
            /// Definition entries, so its own Test always passes.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class SetupDefinition : Sims3.Gameplay.Interactions.InteractionDefinition<Sim, BabySwing, BabySwing.PutInSwing>
            {
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sim actor, BabySwing target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results)
                {

                    // One child gives a single top-level "PutInSwing" entry; several children each
                    // get an entry under the "PutInSwingChoose" submenu; none gives no entries.
                    List<Sim> kids = BabySwing.GetToddlersAndBabiesOnLot(actor.LotCurrent);
                    if (kids.Count == 1)
                    {
                        BabySwing.PutInSwing.Definition toAdd = new BabySwing.PutInSwing.Definition(null, LocalizeString("PutInSwing", kids[0]), target);
                        results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(toAdd, kids[0]));
                    }
                    else if (kids.Count > 1)
                    {
                        foreach (Sim kid in kids)
                        {
                            BabySwing.PutInSwing.Definition toAdd = new BabySwing.PutInSwing.Definition(LocalizeString("PutInSwingChoose"), LocalizeString("PutInSwing", kid), target);
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(toAdd, kid));
                        }
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new SetupDefinition();

            /// <summary>
            /// The carrying check is turned off for the duration of this test. The full test only
            /// runs while this interaction heads the actor's queue; otherwise it passes. The flag
            /// sits on a definition shared by every instance of the entry, so it is reset straight
            /// after.
            /// </summary>
            public override bool Test()
            {
                PutInSwing.Definition definition = InteractionDefinition as PutInSwing.Definition;

                definition.mSkipPostureCheck = true;

                /* // Hack to prevent two Interactions from being put into the queue from a carried baby
                 * via putting the child in, we do not actually need to test because, well, we are tested when
                 * we're about to be transformed into the Actor being one with the Swing.
                 * */
                bool ret = ((Actor.InteractionQueue.GetHeadInteraction() != this) || base.Test());

                definition.mSkipPostureCheck = false;

                return ret;
            }

            protected override bool Run()
            {
                PutInSwing.Definition definition = InteractionDefinition as PutInSwing.Definition;
                // The continuation targets the swing saved in the definition; if it fails,
                // OnFailed gives this actor a FailedToRoute exit reason.
                InteractionInstance specificInteraction = BabySwing.PutCarriedChildInSwing.Singleton.CreateInstanceWithCallbacks(definition.mSwing, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer, null, null, OnFailed);
                Actor.InteractionQueue.PushAsContinuation(specificInteraction, false);
                return true;
            }

            private void OnFailed(Sim s, float f)
            {
                Actor.AddExitReason(ExitReason.FailedToRoute);
            }
        }

        #region PutInSwing
        /// <summary>
        /// Puts the child the actor is carrying into the swing: routes to the child slot, starts
        /// the child's side of the interaction, plays the put-in animation on a new state machine,
        /// then gives the child an InSwingPosture that keeps that machine and returns the adult to
        /// standing.
        /// </summary>
        private sealed class PutCarriedChildInSwing : Interaction<Sim, BabySwing>
        {
            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.PutCarriedChildInSwing>, IOverridesCalculateScore
            {
                public bool mSkipPostureCheck = false;
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Autonomous use is refused while the swing is in use by anyone, and any use
                    // is refused while a child is already in it.
                    if (isAutonomous && target.InUse)
                    {
                        return false;
                    }
                    if (target.Child != null)
                    {
                        return false;
                    }
                    // Occasionally we seem to route, but fail to have a carrying child posture.
                    // We need this Posture check to work properly.
                    if ((!mSkipPostureCheck) && (actor.CarryingChildPosture == null))
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Names the carried child when there is one, falling back to the no-child text.
                /// </summary>
                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    if ((actor == null) || (actor.CarryingChildPosture == null))
                    {
                        return LocalizeString("PutInSwingNoChild");
                    }

                    Sim child = actor.CarryingChildPosture.Child;
                    return LocalizeString("PutInSwing", child);
                }

                /// <summary>
                /// Returns 0 in situation-specific searches, such as the one
                /// InSwingPosture.GetStandingTransition runs, so putting the child back is never
                /// picked as a way out of the swing; other searches use the normal score.
                /// </summary>
                public float CalculateScore(Sims3.Gameplay.Autonomy.InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    if (autonomy.CurrentSearchType == AutonomySearchType.SituationSpecific)
                    {
                        return 0.0f;
                    }
                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Same test pattern as PutInSwing.Test: the carrying check is turned off while
            /// testing, and the full test only runs while this interaction heads the queue.
            /// </summary>
            public override bool Test()
            {
                Definition definition = InteractionDefinition as Definition;
                definition.mSkipPostureCheck = true;

                /* // Hack to prevent two Interactions from being put into the queue from a carried baby
                 * via putting the child in, we do not actually need to test because, well, we are tested when
                 * we're about to be transformed into the Actor being one with the Swing.
                 * */
                bool ret = ((Actor.InteractionQueue.GetHeadInteraction() != this) || base.Test());

                definition.mSkipPostureCheck = false;

                return ret;
            }

            protected override bool Run()
            {
                // Run needs a carried child even though Test may have skipped the posture check.
                if ((Actor.CarryingChildPosture == null) || (Actor.CarryingChildPosture.Child == null))
                {
                    return false;
                }

                Sim child = Actor.CarryingChildPosture.Child;

                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.ChildStandingSlot))
                {
                    return false;
                }

                // The child has to join as the other party before any animation starts; failure
                // returns before the swing is marked as used.
                if (!ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.BePutInBabySwing, "BePutInBabySwing"))
                {
                    return false;
                }

                StandardEntry();

                // From here on BabySwing.Child returns this child, so other put-in tests fail and
                // the speed, watch and hold interactions become available.
                Target.AddToUseList(child);

                // The state machine belongs to the child; the new posture takes it over and
                // OnReset disposes of it.
                StateMachineClient smc = StateMachineClient.Acquire(child, "babyswing_store");
                smc.SetActor("x", Actor);
                smc.SetActor("y", child);
                smc.SetActor("babyswing", Target);
                smc.SetParameter("Active", false);
                smc.SetParameter("BeingWatched", false);
                // The animation starts with Cry matching whether the child is already crying.
                smc.SetParameter("Cry", child.IdleManager.IsCrying);
                smc.SetParameter("Napping", false);
                smc.EnterState("x", "EnterCarrying");
                smc.EnterState("y", "EnterCarrying");


                BeginCommodityUpdates();

                CarryingChildPosture posture = Actor.Posture as CarryingChildPosture;
                // we need to do this when the child has arms so that they don't pop
                posture.RemoveSocialBoost();

                // snap the child out from the carrying to the offscreen position for the put-in state
                if (child.SimDescription.Age == CASAgeGenderFlags.Toddler)
                {
                    Actor.CarryingChildPosture.SnapToddler(Target);
                }

                // Each pair requests the adult's state without waiting and the child's state with
                // waiting, so both animate together and the code waits on the child.
                smc.RequestState(false, "x", "PutInSwing");
                smc.RequestState(true, "y", "PutInSwing");

                smc.RequestState(false, "x", "ExitStanding");
                smc.RequestState(true, "y", "InSwing");//gets its idle animations from its no longer running interaction

                EndCommodityUpdates(true);

                // The posture takes the same state machine, so the child stays in InSwing;
                // removing "x" afterwards leaves the machine driving only the child and the swing.
                InSwingPosture swingPosture = new BabySwing.InSwingPosture(child, Target, smc);
                child.Posture = swingPosture;
                Actor.Posture = Actor.Standing;
                smc.RemoveActor("x");

                StandardExit();

                return ChildUtils.FinishObjectInteractionWithChild(this, child);
            }
        }
        #endregion

        #region ChangeSwingState
        /// <summary>
        /// The adult's interaction for turning the swing on, off or changing its speed. The
        /// animation's script event calls SwitchState, which either updates the child's running
        /// Swinging interaction or pushes a new one.
        /// </summary>
        private sealed class ChangeSwingState : Interaction<Sim, BabySwing>
        {
            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.ChangeSwingState>, IOverridesCalculateScore
            {
                /// <summary>
                /// Target speed for this entry; CalculateScore overwrites it on the singleton
                /// before autonomous scoring.
                /// </summary>
                public Speed mSpeed;
                public string[] mMenuPath = new string[0];
                public string mMenuText = String.Empty;

                public Definition()
                {
                }

                public Definition(string path, string text, Speed speed)
                {
                    if (path != null)
                    {
                        mMenuPath = new string[] { path };
                    }
                    mMenuText = text;
                    mSpeed = speed;
                }

                /// <summary>
                /// Needs a child seated in the swing posture. Player menus also hide the entry for
                /// the speed the swing already has; autonomous use skips that check, and Run
                /// rejects it later.
                /// </summary>
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(target.Child == null)
                    {
                        return false;
                    }
                    if(!(target.Child.Posture is InSwingPosture))
                    {
                        return false;
                    }
                    if(!isAutonomous && this.mSpeed == target.mSpeed)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    return mMenuText;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }

                protected override void AddInteractions(Sims3.Gameplay.Autonomy.InteractionObjectPair iop, Sim actor, BabySwing target, List<Sims3.Gameplay.Autonomy.InteractionObjectPair> results)
                {
                    // Offers two entries per state: off gives Slow and Fast under the TurnOn
                    // submenu; slow gives TurnOff and ChangeToFast; fast gives TurnOff and
                    // ChangeToSlow.
                    switch (target.mSpeed)
                    {
                        case Speed.off:
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(LocalizeString("TurnOn"), LocalizeString("Slow"), Speed.slow), iop.Target));
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(LocalizeString("TurnOn"), LocalizeString("Fast"), Speed.fast), iop.Target));
                            break;
                        case Speed.slow:
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(null, LocalizeString("TurnOff"), Speed.off), iop.Target));
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(null, LocalizeString("ChangeToFast"), Speed.fast), iop.Target));
                            break;
                        case Speed.fast:
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(null, LocalizeString("TurnOff"), Speed.off), iop.Target));
                            results.Add(new Sims3.Gameplay.Autonomy.InteractionObjectPair(new BabySwing.ChangeSwingState.Definition(null, LocalizeString("ChangeToSlow"), Speed.slow), iop.Target));
                            break;
                    }
                }

                /// <summary>
                /// Autonomy only ever turns a stopped swing on: it scores 0 when the swing is
                /// running or has no child, and when the child is crying or asleep. Otherwise a
                /// coin flip stores slow or fast, with its label, on this definition before the
                /// normal score is taken.
                /// </summary>
                public float CalculateScore(Sims3.Gameplay.Autonomy.InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    BabySwing swing = interactionObjectPair.Target as BabySwing;

                    Sim child = (swing != null) ? swing.Child : null;

                    if ((child == null) || (swing.mSpeed != Speed.off))
                    {
                        return 0.0f;
                    }

                    if (child.IdleManager.IsCrying || child.IsSleeping)
                    {
                        return 0.0f;
                    }

                    if (RandomUtil.CoinFlip())
                    {
                        mMenuText = LocalizeString("Slow");
                        mSpeed = Speed.slow;
                    }
                    else
                    {
                        mMenuText = LocalizeString("Fast");
                        mSpeed = Speed.fast;
                    }

                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }
            }

            /// <summary>
            /// Builds a standalone entry; HoldChild uses it for a hidden TurnOff before picking the
            /// child up.
            /// </summary>
            public static InteractionDefinition Create(string path, string interaction, Speed speed)
            {
                return new BabySwing.ChangeSwingState.Definition(path, interaction, speed);
            }

            public static readonly InteractionDefinition Singleton = new BabySwing.ChangeSwingState.Definition();

            /// <summary>
            /// The child and the requested speed are checked again after routing, because either
            /// may have changed on the way; a request for the current speed returns false without
            /// animating.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.ChildStandingSlot))
                {
                    return false;
                }

                if ( Target.Child == null)
                {
                    return false;
                }

                ChangeSwingState.Definition definition = InteractionDefinition as ChangeSwingState.Definition;
                if (definition.mSpeed == Target.mSpeed)
                {
                    return false;
                }

                StandardEntry();

                // A separate state machine on the adult; the child's posture machine is not
                // touched here.
                StateMachineClient smc = StateMachineClient.Acquire(Actor, "babyswing_store");
                smc.SetActor("x", Actor);

                smc.EnterState("x", "EnterSwitchState");

                BeginCommodityUpdates();

                // The speed change is made when the animation fires script event 101 during
                // SwitchState, not before the animation starts.
                smc.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.SwitchState));

                smc.RequestState("x", "SwitchState");

                smc.RequestState("x", "ExitSwitchState");

                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }

            /// <summary>
            /// If the child is already running Swinging, only its definition's speed changes and
            /// the loop applies it on its next tick. Otherwise a new Swinging with the chosen speed
            /// is created with the swing as target and pushed as a continuation on the child's
            /// queue.
            /// </summary>
            private void SwitchState(StateMachineClient smc, IEvent evt)
            {
                ChangeSwingState.Definition definition = InteractionDefinition as ChangeSwingState.Definition;

                Sim child = Target.Child;
                if ((child != null) && child.CurrentInteraction is Swinging)
                {
                    Swinging sInteraction = child.CurrentInteraction as Swinging;
                    sInteraction.SwingSpeed = definition.mSpeed;
                }
                else
                {
                    InteractionDefinition newdef = BabySwing.Swinging.Create(definition.mSpeed);
                    InteractionInstance interactionInstance = newdef.CreateInstance(Target, Target.Child, GetPriority(), Autonomous, false);
                    Target.Child.InteractionQueue.PushAsContinuation(interactionInstance, false);
                }
            }
        }
        #endregion ChangeSwingState

        #region Swinging
        /// <summary>
        /// The child's own interaction while the swing runs. Run applies the speed, loops until the
        /// speed goes off or the interaction ends, and makes sure the swing is off afterwards.
        /// Cleanup resets the swing's speed and music.
        /// </summary>
        private sealed class Swinging : Interaction<Sim, BabySwing>
        {
            /// <summary>
            /// Gap between nap and queasy rolls, counted in the loop's delta time.
            /// </summary>
            private static float kEvalWait = 5.0f;

            public float mSwingTimer = 0.0f;
            public float mNapEvalTimer = 0;
            public float mQueasyEvalTimer = 0;
            public static InteractionDefinition Create(Speed speed)
            {
                return new Definition(speed);
            }

            /// <summary>
            /// Reads and writes the speed on this instance's definition;
            /// ChangeSwingState.SwitchState writes it and PickUpChildFromSwing reads it.
            /// </summary>
            public Speed SwingSpeed
            {
                get
                {
                    Definition definition = InteractionDefinition as Definition;
                    return definition.mSpeed;
                }
                set
                {
                    Definition definition = InteractionDefinition as Definition;
                    definition.mSpeed = value;
                }
            }

            /// <summary>
            /// Each speed change from SwitchState creates its own Definition, so writing mSpeed
            /// through SwingSpeed affects only that instance.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.Swinging>, IOverridesAgeTests
            {
                public Speed mSpeed;

                public Definition()
                {
                }
                public Definition(Speed speed)
                {
                    mSpeed = speed;
                }
                /// <summary>
                /// Refuses a Swinging whose speed equals the swing's current one.
                /// </summary>
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (mSpeed == target.mSpeed)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Returns SpecialCaseAgeTests.None for this interaction's age tests.
                /// </summary>
                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.None;
                }

                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    return LocalizeString("Swinging");
                }
            }

            protected override bool Run()
            {
                // Both timers start full, so the first nap or queasy roll happens kEvalWait after
                // the start.
                mQueasyEvalTimer = mNapEvalTimer = kEvalWait;

                Definition definition = InteractionDefinition as Definition;

                StandardEntry(false);

                InSwingPosture posture = Actor.Posture as InSwingPosture;
                StateMachineClient smc = posture.CurrentStateMachine;

                // The swing animation switches before commodity updates and the loop begin, so the
                // motive rates already see the new speed.
                Target.ChangeSwingSpeed(this, smc, definition.mSpeed);

                BeginCommodityUpdates();

                // The loop callback runs with a 1f interval and keeps going until an exit reason
                // is added.
                mSwingTimer = kSwingDuration;
                bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(SwingingLoopCallback), smc, 1f);

                // A loop that ended while the swing was still moving, e.g. through cancellation,
                // still plays the exit animation and stops the music.
                if (Target.mSpeed != Speed.off)
                {
                    Target.ChangeSwingSpeed(this, smc, Speed.off);
                }

                EndCommodityUpdates(succeeded);
                StandardExit(false, false);
                return true;
            }

            /// <summary>
            /// The loop ends with an exit reason if the child has left the swing posture. Example:
            /// slow with 120 left, after 120 units of delta the timer hits 0, the speed becomes
            /// off, the sync calls ChangeSwingSpeed(off) and the off case adds
            /// SpecificObjectDepleted.
            /// </summary>
            private void SwingingLoopCallback(StateMachineClient smc, LoopData ld)
            {
                InSwingPosture posture = Actor.Posture as InSwingPosture;
                if (posture == null)
                {
                    Actor.AddExitReason(ExitReason.FailedHardRoutes);
                    return;
                }

                Definition definition = InteractionDefinition as Definition;
                mSwingTimer -= ld.mDeltaTime;

                if (mSwingTimer <= 0)
                {
                    definition.mSpeed = Speed.off;
                }
                // sync speed between Target and definition
                if (definition.mSpeed != Target.mSpeed)
                {
                    Target.ChangeSwingSpeed(this, smc, definition.mSpeed);
                    mSwingTimer = kSwingDuration;
                }
                // you must increment the refresh time IF you are queasy
                BuffInstance buff = Actor.BuffManager.GetElement(BuffNames.Queasy);
                if (buff != null)
                {
                    buff.mTimeoutCount = buff.mTimeoutCount + ld.mDeltaTime;
                }
                // swing
                switch (definition.mSpeed)
                {
                    // A stopped swing ends the loop; Run then skips the second off call because
                    // mSpeed is already off.
                    case Speed.off:
                        Actor.AddExitReason(ExitReason.SpecificObjectDepleted);
                        break;
                    // A sleeping child is left alone. The nap roll needs a child who isn't crying
                    // or queasy, and the timer is advanced by adding kEvalWait, keeping any
                    // overshoot, e.g. -0.5 becomes 4.5.
                    case Speed.slow:
                        if (Actor.IsSleeping)
                            break;
                        mNapEvalTimer -= ld.mDeltaTime;
                        if (mNapEvalTimer <= 0)
                        {
                            if (!Actor.IdleManager.IsCrying && buff == null && RandomUtil.RandomChance(kChanceOfNapping))
                            {
                                posture.StartChildNapping();
                            }
                            mNapEvalTimer += BabySwing.Swinging.kEvalWait;
                        }
                        break;
                    // Fast speed always wakes a napping child. Queasy rolls only happen while the
                    // child has no Queasy buff, and the timer is reset to exactly kEvalWait,
                    // dropping any overshoot.
                    case Speed.fast:
                        if (Actor.IsSleeping)
                        {
                            posture.StopChildNapping();
                        }
                        if (buff == null)
                        {
                            mQueasyEvalTimer -= ld.mDeltaTime;
                            if (mQueasyEvalTimer <= 0)
                            {
                                if (RandomUtil.RandomChance(kChanceOfQueasy))
                                {

                                    posture.StartChildCrying();
                                }
                                mQueasyEvalTimer = kEvalWait;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Stops the music and sets the speed to off without playing an animation, however the
            /// interaction ended.
            /// </summary>
            public override void Cleanup()
            {
                if (Target.mSwingingMusicHandle != null)
                {
                    Target.mSwingingMusicHandle.Stop();
                    Target.mSwingingMusicHandle.Dispose();
                    Target.mSwingingMusicHandle = null;
                }
                Target.mSpeed = Speed.off;
                base.Cleanup();
            }

        }
        #endregion Swinging

        #region WatchChild
        /// <summary>
        /// An adult stands at the swing watching the child; while it runs the child's posture uses
        /// the watch rates for Fun and Social.
        /// </summary>
        private sealed class WatchChild : Interaction<Sim, BabySwing>
        {
            /// <summary>
            /// Counted down from kWatchDuration by the loop's delta time.
            /// </summary>
            private float mWatchTimer = 0;
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.WatchChild>, IOverridesCalculateScore
            {
                /// <summary>
                /// Watching is only offered for an awake child who isn't crying and sits in the
                /// swing posture.
                /// </summary>
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim child = target.Child;
                    if (child == null)
                    {
                        return false;
                    }
                    if (!(child.Posture is InSwingPosture))
                    {
                        return false;
                    }
                    if (child.IdleManager.IsCrying)
                    {
                        return false;
                    }
                    if (child.IsSleeping)
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    if ((target == null) || (target.Child == null))
                    {
                        return "";
                    }
                    return LocalizeString("WatchChild", target.Child);
                }

                /// <summary>
                /// Scales the normal autonomy score by the swing's state; with a base score of 8
                /// the result is 8 when the swing runs and 2 when it is off. A target that isn't a
                /// swing keeps the multiplier 1.
                /// </summary>
                public float CalculateScore(Sims3.Gameplay.Autonomy.InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    float perSwingSpeedMultiplier = 1.0f;

                    BabySwing swing = interactionObjectPair.Target as BabySwing;
                    if (swing != null)
                    {
                        if (swing.CurrentSpeed != Speed.off)
                        {
                            perSwingSpeedMultiplier = BabySwing.kWatchChildActiveMultiplier;
                        }
                        else
                        {
                            perSwingSpeedMultiplier = BabySwing.kWatchChildInactiveMultiplier;
                        }
                    }

                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * perSwingSpeedMultiplier;
                }
            }

            /// <summary>
            /// Routes first and checks the child again afterwards. It sets the posture's watch flag
            /// and the animation parameter together, and clears both once the loop ends.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.ChildStandingSlot))
                {
                    return false;
                }

                Sim child = Target.Child;
                if (child == null)
                {
                    return false;
                }

                StandardEntry();

                // The child's posture is read here for setting the watch flag; a child in another
                // posture gives null.
                InSwingPosture pose = child.Posture as InSwingPosture;

                StateMachineClient smc = 
                    StateMachineClient.Acquire(Actor, "babyswing_store");

                smc.SetActor("x", Actor);

                smc.EnterState("x", "EnterWatch");

                BeginCommodityUpdates();

                pose.mBeingWatched = true;
                smc.SetParameter("BeingWatched", true);
                smc.RequestState(false, "x", "WatchLoop");

                mWatchTimer = kWatchDuration;
                bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(WatchLoopCallback), smc, 1f);

                smc.RequestState(true, "x", "ExitWatch");
                smc.SetParameter("BeingWatched", false);
                pose.mBeingWatched = false;

                EndCommodityUpdates(succeeded);
                StandardExit();

                return true;
            }

            /// <summary>
            /// Two separate ways out: the timer running out, or the child disappearing, crying or
            /// falling asleep, which adds a Sleeping exit reason.
            /// </summary>
            private void WatchLoopCallback(StateMachineClient smc, LoopData ld)
            {
                mWatchTimer -= ld.mDeltaTime;
                if (mWatchTimer <= 0)
                {
                    Actor.AddExitReason(ExitReason.SpecificObjectDepleted);
                }

                Sim child = Target.Child;
                if ((child == null) || child.IdleManager.IsCrying || child.IsSleeping)
                {
                    Actor.AddExitReason(ExitReason.Sleeping);
                }
            }

            /// <summary>
            /// Clears the watch flag even when Run stopped early, provided the child is still in
            /// the swing posture.
            /// </summary>
            public override void Cleanup()
            {
                InSwingPosture posture = (Target.Child != null) ? Target.Child.Posture as InSwingPosture : null;
                if (posture != null)
                {
                    posture.mBeingWatched = false;
                }
                base.Cleanup();
            }
        }
        #endregion WatchChild

        #region HoldChild
        /// <summary>
        /// The adult-facing "hold" entry on a child in the swing. Run turns a moving swing off with
        /// a hidden ChangeSwingState, then runs PickUpChildFromSwing, both directly from this
        /// interaction.
        /// </summary>
        private sealed class HoldChild : Interaction<Sim, BabySwing>
        {
            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.HoldChild>, IOverridesAgeTests, IProvidesPostureCheckScore, IOverridesCalculateScore
            {
                /// <summary>
                /// Fails when the swing is empty or the shared pick-up rules refuse. It then runs
                /// special-case age tests on the child with the flags given in the cast; for
                /// player-driven use a failure returns that result with a greyed-out tooltip.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BabySwing swing = parameters.Target as BabySwing;
                    if (swing != null)
                    {
                        if (swing.Child == null)
                        {
                            return InteractionTestResult.Def_TestFailed;
                        }
                        if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                        {
                            return InteractionTestResult.Def_TestFailed;
                        }
                        InteractionTestResult result = InteractionDefinitionUtilities.RunSpecialCaseAgeTests(ref parameters, parameters.Actor as Sim, swing.Child, (SpecialCaseAgeTests)191);
                        if ((!parameters.Autonomous) && (!InteractionDefinitionUtilities.IsPass(result)))
                        {
                            // The tooltip text is chosen by the actor's sex; both use the same
                            // localization entry.
                            if (((Sim)parameters.Actor).IsFemale)
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(CantPickUpGreyedOutTooltipFemale);
                            }
                            else
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(CantPickUpGreyedOutTooltipMale);
                            }
                            return result;
                        }
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Child == null)
                    {
                        return false;
                    }
                    if (!(target.Child.Posture is InSwingPosture))
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Names the swing's child, falling back to a child the actor carries, else an
                /// empty label.
                /// </summary>
                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    if ((target != null) && (target.Child != null))
                        return LocalizeString("HoldChild", target.Child);
                    if ((actor.CarryingChildPosture != null) && (actor.CarryingChildPosture.Child != null))
                        return LocalizeString("HoldChild", actor.CarryingChildPosture.Child);
                    return "";
                }

                public static string CantPickUpGreyedOutTooltipMale()
                {
                    return ChildUtils.Localize(false, "CantPickUpRelationshipNotPositive");
                }

                public static string CantPickUpGreyedOutTooltipFemale()
                {
                    return ChildUtils.Localize(true, "CantPickUpRelationshipNotPositive");
                }

                /// <summary>
                /// Reports the young-adult-or-older age rule for this interaction.
                /// </summary>
                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.SimCanBeYAOrOlder;
                }

                /// <summary>
                /// For the swinging condition, scores 1 when this interaction's target is the
                /// object holding the given Sim's posture, i.e. the swing that Sim sits in;
                /// anything else uses the default scoring.
                /// </summary>
                public float GetPostureCheckScore(CommodityKind condition, Sims3.Gameplay.Autonomy.InteractionObjectPair iop, IGameObject target)
                {
                    if (condition == CommodityKind.SwingingInSwing)
                    {
                        Sim sim = (target as Sim);
                        if ((sim != null) && (iop.Target == sim.Posture.Container))
                        {
                            return 1.0f;
                        }
                    }
                    return InteractionDefinitionUtilities.GetPostureCheckScore(condition, iop, target);
                }

                /// <summary>
                /// Situation-specific searches keep the multiplier at 1. Otherwise it starts at
                /// kPickupCryMultiplier for a crying child or 0, and the Hygiene and Bladder
                /// multipliers are added; a calm child whose two conversions both give 0 scores 0.
                /// A missing child scores 0.
                /// </summary>
                public float CalculateScore(Sims3.Gameplay.Autonomy.InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    float pickupCryNeedMultiplier = 1.0f;
                    if (autonomy.CurrentSearchType != AutonomySearchType.SituationSpecific)
                    {
                        BabySwing swing = interactionObjectPair.Target as BabySwing;

                        Sim child = (swing != null) ? swing.Child : null;

                        if (child == null)
                        {
                            return 0.0f;
                        }

                        pickupCryNeedMultiplier = child.IdleManager.IsCrying ? BabySwing.kPickupCryMultiplier : 0.0f;
                        pickupCryNeedMultiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(child, CommodityKind.Hygiene);
                        pickupCryNeedMultiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(child, CommodityKind.Bladder);
                    }
                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * pickupCryNeedMultiplier;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The turn-off and the pick-up run one after the other from this interaction rather
            /// than being queued, so the swing is stopped before PickUpChildFromSwing checks its
            /// speed.
            /// </summary>
            protected override bool Run()
            {
                if (Target.Child == null)
                {
                    return false;
                }

                InteractionDefinition picker = null;
                InteractionInstance specificInteraction = null;

                BeginCommodityUpdates();

                if (Target.mSpeed != Speed.off)
                {
                    picker = BabySwing.ChangeSwingState.Create(null, LocalizeString("TurnOff"), Speed.off);
                    specificInteraction = picker.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed);
                    specificInteraction.Hidden = true;
                    specificInteraction.RunInteraction();
                }

                picker = BabySwing.PickUpChildFromSwing.Create(Target.Child);
                specificInteraction = picker.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed);
                // The pick-up is only hidden when this interaction is the queue's transition
                // interaction.
                specificInteraction.Hidden = (Actor.InteractionQueue.TransitionInteraction == this);
                specificInteraction.RunInteraction();

                EndCommodityUpdates(true);

                return true;
            }

            /// <summary>
            /// Any failure of the two nested interactions ends this one with FailedToRoute.
            /// </summary>
            private void OnFailed(Sim s, float f)
            {
                Actor.AddExitReason(ExitReason.FailedToRoute);
            }
        }
        #endregion HoldChild

        #region PickUpChild
        /// <summary>
        /// Takes the child out of the swing into the adult's arms, reusing the posture's state
        /// machine for the pick-up animation and removing the child from the swing's use list.
        /// </summary>
        private sealed class PickUpChildFromSwing : Interaction<Sim, BabySwing>
        {
            private sealed class Definition : InteractionDefinition<Sim, BabySwing, BabySwing.PickUpChildFromSwing>
            {
                /// <summary>
                /// Stays empty for the singleton; Create fills it with the localized "PickupChild"
                /// text for a given child.
                /// </summary>
                public string mInteractionName = String.Empty;

                public Definition()
                {
                }

                public Definition(Sim child)
                {
                    mInteractionName = LocalizeString("PickupChild", child);
                }

                /// <summary>
                /// Applies the shared pick-up rules before the typed Test checks for a seated
                /// child.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(Sim actor, BabySwing target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Child == null)
                    {
                        return false;
                    }
                    if (!(target.Child.Posture is InSwingPosture))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabySwing target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    return mInteractionName;
                }
            }

            public static InteractionDefinition Create(Sim child)
            {
                return new PickUpChildFromSwing.Definition(child);
            }

            public static readonly InteractionDefinition Singleton = new PickUpChildFromSwing.Definition();

            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.ChildStandingSlot))
                {
                    return false;
                }

                Sim child = Target.Child;
                if (child == null)
                {
                    return false;
                }

                // Scans the child's queue for a Swinging interaction. A running one (speed not
                // off) aborts the pick-up; one already set to off makes the loop wait a tick and
                // scan again until it has cleaned up. The wait also happens once after a scan that
                // finds nothing.
                bool foundOtherSwingInteraction = true;  //get into by assuming there is one
                while (foundOtherSwingInteraction)
                {
                    foundOtherSwingInteraction = false;
                    foreach (InteractionInstance interaction in child.InteractionQueue.InteractionList)
                    {
                        if (interaction is BabySwing.Swinging)
                        {
                            if (((BabySwing.Swinging)interaction).SwingSpeed!= BabySwing.Speed.off)
                            {
                                return false;
                            }
                            else
                            {
                                foundOtherSwingInteraction = true; //swing found, but turned off, wait until it cleans up
                            }
                            break;
                        }
                    }
                    Simulator.Sleep(1);
                }

                // Swinging.Cleanup sets mSpeed to off; a swing still moving at this point aborts
                // the pick-up.
                if (Target.mSpeed != Speed.off)
                {
                    return false;
                }
                StandardEntry();
                // A napping child is woken before the pick-up animation, which also cancels the
                // nap alarm.
                if (child.IsSleeping)
                {
                    InSwingPosture sleeperPosture = child.Posture as InSwingPosture;
                    sleeperPosture.StopChildNapping();
                }
                // On failure StandardExit is called before returning, since StandardEntry has
                // already run.
                if (!ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.BeTakenOutOfBabySwing, "BeTakenOutOfBabySwing"))
                {
                    StandardExit();
                    return false;
                }

                InSwingPosture posture = child.Posture as InSwingPosture;
                // Uses the child's posture state machine, where the child is already actor "y";
                // the adult and the swing are attached as "x" and "babySwing".
                StateMachineClient smc = posture.CurrentStateMachine;

                BeginCommodityUpdates();

                smc.SetActor("x", Actor);
                smc.SetActor("babySwing", Target);
                smc.EnterState("x", "EnterStanding");
                smc.EnterState("babySwing", "EnterStanding");

                // The adult and the swing animate without waiting while the code waits on the
                // child, then ExitCarrying is requested.
                smc.RequestState(false, "x", "PickUp");
                smc.RequestState(false, "babySwing", "PickUp");
                smc.RequestState(true, "y", "PickUp");

                smc.RequestState(true, null, "ExitCarrying");
                EndCommodityUpdates(true);

                ChildUtils.CarryChild(Actor, child, false);

                // After this BabySwing.Child returns null, so the swing can take another child.
                Target.RemoveFromUseList(child);

                StandardExit();

                return ChildUtils.FinishObjectInteractionWithChild(this, child);
            }
        }
        #endregion PickUpChild
        /// <summary>
        /// Buff class whose addition to a toddler or younger Sim sitting in the swing posture
        /// starts queasy crying and hooks buff changes; removal stops the crying and unhooks. Sims
        /// in other postures or of other ages are left alone.
        /// </summary>
        public class QueasyBuffStore : Buff
        {
            private Sim mOwner;

            public QueasyBuffStore(BuffData info) : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // The owner is stored on addition so OnRemoval and OnBuffsChanged can reach it.
                mOwner = bm.Actor;
                if (mOwner.SimDescription.ToddlerOrBelow)
                {
                    InSwingPosture posture = mOwner.Posture as InSwingPosture;
                    if (posture != null)
                    {
                        posture.StartChildCrying();
                        mOwner.BuffManager.BuffsChanged += new BuffManager.BuffsChangedCallback(OnBuffsChanged);
                    }
                }
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                if (mOwner.SimDescription.ToddlerOrBelow)
                {
                    InSwingPosture posture = mOwner.Posture as InSwingPosture;
                    if (posture != null)
                    {
                        posture.StopChildCrying();
                        mOwner.BuffManager.BuffsChanged -= new BuffManager.BuffsChangedCallback(OnBuffsChanged);
                    }
                }
            }

            /// <summary>
            /// Keeps WhiningInLot among the owner's crying causes on every buff change while
            /// hooked; a missing or destroyed owner is ignored.
            /// </summary>
            public void OnBuffsChanged()
            {
                if ((mOwner == null) || mOwner.HasBeenDestroyed)
                {
                    return;
                }
                if ((mOwner.IdleManager.cryingCauses & IdleManager.CryingReasons.WhiningInLot) == 0)
                {
                    mOwner.IdleManager.cryingCauses |= IdleManager.CryingReasons.WhiningInLot;
                }
            }
        }
    }
}
