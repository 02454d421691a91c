/*
 * Defines a placeable plant object with three Sim interactions: an attack, a picker that makes a
 * chosen Sim attack, and a timed catch game. The plant keeps its own animation state machine for
 * its idle loop and shows or hides its pea while interaction animations run. Before either
 * interaction animates, PeaShooter.Route queues the Sim in a shared line and walks it to the
 * plant's routing slot. CanTarget is the common eligibility rule used by tests, the picker and
 * autonomy scoring. A reaction broadcaster puts a buff on zombified Sims that come near on the
 * same lot. Breaking the plant through its repairable component tears down the state machine and
 * broadcaster and leaves a dirt pile.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Moodlets;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts.Opportunities;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;
using Opportunity = Sims3.Gameplay.Opportunities.Opportunity;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Game object whose lifetime hooks (OnStartup, DoReset, Dispose, ImportContent) keep the plant
    /// state machine and the zombie broadcaster in step with the object's state.
    /// </summary>
    [Sims3.SimIFace.RuntimeExport]
    public class PeaShooter : GameObject
    {
        #region PeaShooterRepairable

        /// <summary>
        /// Repairable component that turns the plant into a dirt pile when broken; the only way
        /// back shown here is replacing the object.
        /// </summary>
        public class PeaShooterRepairable : Sims3.Gameplay.ObjectComponents.RepairableComponent
        {
            #region Construction
            /// <summary>
            /// Parameterless constructor, kept private so outside code must supply the owner, type
            /// and tuning.
            /// </summary>
            private PeaShooterRepairable()
            { }

            public PeaShooterRepairable(PeaShooter plant, RepairableComponent.RepairableType type, RepairableComponent.Tuning tuning)
                : base(plant, type, tuning)
            { }
            #endregion

            #region Overrides
            /// <summary>
            /// Disposes the plant's state machine and broadcaster before swapping the geometry to
            /// the dirt pile, so a broken plant no longer idles or buffs nearby zombies.
            /// </summary>
            protected override void OnBroken(Sim actor, bool startFx)
            {
                PeaShooter plant = Owner as PeaShooter;
                plant.Cleanup();
                plant.SetGeometryState("dirtPile");
                base.OnBroken(actor, startFx);
            }

            /// <summary>
            /// Handymen never repair this plant, although OnStartup registers the component with
            /// the Handyman type.
            /// </summary>
            public override bool CanBeRepairedByHandyman()
            {
                return false;
            }

            /// <summary>
            /// Replacement is offered only while the plant is broken.
            /// </summary>
            public override bool TestReplace()
            {
                return Broken;
            }
            #endregion
        }

        #endregion

        #region PickAttacker

        /// <summary>
        /// Player-facing interaction that lets the user pick a nearby Sim and queue Attack on that
        /// Sim, so the plant can be attacked without directing the attacker.
        /// </summary>
        private sealed class PickAttacker : ImmediateInteraction<Sim, PeaShooter>
        {
            #region Definition

            /// <summary>
            /// Actorless definition: the menu entry belongs to the plant, and the Sim doing the
            /// work comes from the picker.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, PeaShooter, PickAttacker>
            {
                protected override bool Test(Sim actor, PeaShooter target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden while another interaction holds the plant or once it is broken.
                    if (target.InUse || target.Repairable.Broken)
                        return false;

                    // Hidden when no Sim other than the active one passes CanTarget, so the picker
                    // never opens empty.
                    if (!HaveEligibleTargets(target))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PeaShooter target, InteractionObjectPair iop)
                {
                    return LocalizeString("MakePeaShooterAttack");
                }

                /// <summary>
                /// The picker allows one selection and lists every candidate except the active Sim
                /// that passes CanTarget with isAutonomous false, so the energy and distance checks
                /// are skipped here.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<Sims3.UI.ObjectPicker.TabInfo> listObjs, out List<Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    List<Sim> list = new List<Sim>();
                    Sim activeActor = Sim.ActiveActor;
                    PeaShooter plant = parameters.Target as PeaShooter;
                    foreach (Sim sim in GetCandidates(plant))
                    {
                        if ((activeActor != sim) && plant.CanTarget(sim, false))
                        {
                            list.Add(sim);
                        }
                    }
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, list, true);
                }

                /// <summary>
                /// Same filter as the picker, but it stops at the first match.
                /// </summary>
                private bool HaveEligibleTargets(PeaShooter plant)
                {
                    Sim activeActor = Sim.ActiveActor;
                    foreach (Sim sim in GetCandidates(plant))
                    {
                        if (activeActor != sim && plant.CanTarget(sim, false))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Gathers Sims within kAttackRange of the plant (8 by default), then appends every
                /// Sim on the plant's lot not already in the list; with no lot only the radius
                /// query is used.
                /// </summary>
                private List<Sim> GetCandidates(PeaShooter plant)
                {
                    List<Sim> list = new List<Sim>(Sims3.Gameplay.Queries.GetObjects<Sim>(plant.Position, kAttackRange));
                    if (plant.LotCurrent != null)
                    {
                        foreach (Sim sim in plant.LotCurrent.GetSims())
                        {
                            // Reference comparison keeps a Sim found both by radius and by lot
                            // from being listed twice.
                            if (list.FindIndex(delegate(Sim listSim)
                            {
                                return listSim == sim;
                            }) < 0)
                            {
                                list.Add(sim);
                            }
                        }
                    }
                    return list;
                }
            }

            #endregion

            #region Singleton

            public static readonly InteractionDefinition Singleton = new Definition();

            #endregion

            #region Overrides
            /// <summary>
            /// Re-checks the chosen Sim against CanTarget, since it may have become ineligible
            /// after the picker was built.
            /// </summary>
            public override bool Test()
            {
                if (!base.Test())
                    return false;

                Sim sim = GetSelectedSim();
                if (sim != null && !Target.CanTarget(sim, false))
                    return false;

                return true;
            }

            /// <summary>
            /// Creates Attack with the picked Sim as actor and the plant as target, carrying over
            /// this interaction's priority and flags, and pushes it as a continuation on that Sim's
            /// queue.
            /// </summary>
            protected override bool Run()
            {
                Sim sim = GetSelectedSim();
                InteractionInstance attackInstance = PeaShooter.Attack.Singleton.CreateInstanceWithCallbacks(Target, 
                    sim, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed);
                sim.InteractionQueue.PushAsContinuation(attackInstance, false);
                return true;
            }

            private Sim GetSelectedSim()
            {
                return GetSelectedObject() as Sim;
            }

            /// <summary>
            /// Failure callback for the pushed Attack; it gives the Sim the routing-failure exit
            /// reason.
            /// </summary>
            private void OnFailed(Sim s, float f)
            {
                s.AddExitReason(ExitReason.MaxRoutingFailures);
            }
            #endregion
        }
        #endregion

        #region Attack

        /// <summary>
        /// The attack: the Sim walks to the plant and plays a weighted random outcome. A win may
        /// make a zombie Sim nauseous; a loss makes the Sim faint, lose the near-plant buff, gain
        /// the run-from-plant buff, and walk away.
        /// </summary>
        private sealed class Attack : Interaction<Sim, PeaShooter>
        {
            #region Definition

            /// <summary>
            /// Definition that also supplies its own autonomy score through
            /// IOverridesCalculateScore.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PeaShooter, Attack>, IOverridesCalculateScore
            {
                protected override bool Test(Sim actor, PeaShooter target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse || target.Repairable.Broken)
                        return false;

                    // CanTarget gets the autonomous flag here, so autonomous attempts also need
                    // enough energy and must be within kAttackRange.
                    if (!target.CanTarget(actor, isAutonomous))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PeaShooter target, InteractionObjectPair iop)
                {
                    // Zombified attackers see a different menu label.
                    if (actor.BuffManager.HasElement(BuffNames.Zombied))
                    {
                        return LocalizeString("Graaiins");
                    }

                    return LocalizeString("Attack");
                }

                /// <summary>
                /// Returns zero when the target is not a PeaShooter or the actor fails CanTarget
                /// autonomously; otherwise it returns the normal object score, multiplied by
                /// kAttackMultiplier (10 by default) for nefarious actors. Example: a base score of
                /// 2 for an Evil Sim becomes 20.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    PeaShooter peaShooter = interactionObjectPair.Target as PeaShooter;
                    if (peaShooter == null) { return 0f; }

                    Sim attacker = autonomy.Actor;
                    if (!peaShooter.CanTarget(attacker, true))
                        return 0f;
                    float multiplierIfNefarious = 1f;
                    if (attacker.BuffManager.HasElement(BuffNames.Zombied) || 
                        attacker.HasTrait(TraitNames.Evil) || 
                        RolePaparazzi.IsSimPaparazzi(attacker) || 
                        ((attacker.Service != null) && (attacker.Service.ServiceType == ServiceType.Paparazzi)))
                    {
                        multiplierIfNefarious = kAttackMultiplier;
                    }
                    //Multiply score by the attack scoring multiplier if attacker is a zombie, Evil, a paparazzi or is being a paparazzi right now. 
                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * multiplierIfNefarious;
                    
                }
            }

            #endregion

            #region Singleton

            public static readonly InteractionDefinition Singleton = new Definition();

            #endregion

            #region Caches

            /// <summary>
            /// True when the random outcome is the last entry of kAttackResults; BecomeZombie
            /// clears it if the transformation fails.
            /// </summary>
            private bool mVictory;
            /// <summary>
            /// Set by BecomeZombie when the Zombied buff cannot be added; Run then skips the loss
            /// consequences.
            /// </summary>
            private bool mTransformFail;

            //Alarm instance for alarm for becoming a zombie sim.
            private AlarmHandle mZombieAlarm = AlarmHandle.kInvalidHandle;

            //Tuning for delay in seconds after which a Sim becomes a Zombie after an alarm is set
            private static float kChangeDelay = 1f;

            //Tuning for percentage chance that a Zombie becomes nauseated after eating a plant.
            [Sims3.SimIFace.Tunable]
            [TunableComment("Range: 0-100.  Description: Chance that Zombie gets the Nauseous buff on attacking plant.")]
            private static float kChanceZombieGetsNauseous = 50f;
            #endregion

            #region Overrides
            /// <summary>
            /// If routing fails, the interaction ends without animating. Once it starts, the player
            /// can no longer cancel it, so the outcome chosen below always plays out.
            /// </summary>
            protected override bool Run()
            {
                if (!Target.Route(this))
                {
                    return false;
                }
                CancellableByPlayer = false;
                StandardEntry();

                // Pushes other Sims out of the plant's footprint while the attack plays; Cleanup
                // disables the footprint again.
                Target.EnableFootprintAndPushSims(sFootprintHash, Actor);
                EnterStateMachine(kStateMachineName, "EnterAttack", "x", kActorName);

                // Totals the outcome weights. With the default {1, 3, 2, 1} the sum is 7.
                int sum = 0;
                foreach(int weight in kAttackResultChances)
                {
                    sum += weight;
                }

                //Set the parameter for the animation to determine which answer to present to the player.
                int result = RandomUtil.GetInt(sum - 1);
                // Walks the weights, subtracting each one until the draw falls inside a bucket.
                // For draws 0 to 6: draw 0 gives index 0, draws 1 to 3 give index 1, draws 4 to 5
                // give index 2, and only draw 6 gives index 3, the win. kAttackResultChances must
                // not have more entries than kAttackResults, or the index runs past the end.
                int resultIndex = 0;
                foreach(int weight in kAttackResultChances)
                {
                    if (result < weight)
                    {
                        break;
                    }
                    else
                    {
                        result -= weight;
                        resultIndex += 1;
                    }
                }

                mVictory = (resultIndex == (kAttackResults.Length - 1));

                // These parameters choose the outcome clip, whether the animation transforms a
                // non-zombie Sim, and whether the Sim faints on a loss.
                SetParameter("result", kAttackResults[resultIndex]);
                SetParameter("shouldTransform", !Actor.SimDescription.IsZombie);
                SetParameter("shouldFaint", !mVictory);
                // The zombie and kill events are one-shot; the pea show/hide events are persistent
                // because they can fire several times in one animation.
                AddOneShotScriptEventHandler(kChangeToZombieEvent, AttackCB);
                AddOneShotScriptEventHandler(kKillPlantEvent, AttackCB);
                AddPersistentScriptEventHandler(kHidePeaEvent, AttackCB);
                AddPersistentScriptEventHandler(kShowPeaEvent, AttackCB);
                
                // Commodity updates cover both Attack and Exit animations. By the time they
                // return, any kill-plant event and the zombie alarm have been raised.
                BeginCommodityUpdates();
                Animate("x", "Attack");
                Animate("x", "Exit");
                EndCommodityUpdates(true);

                if (mVictory)
                {
                    // kChanceZombieGetsNauseous is a percentage, 50 by default.
                    if (RandomUtil.RandomChance(kChanceZombieGetsNauseous))
                    {
                        Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromVersusPlantsNauseous);
                    }
                }
                else if (!mTransformFail)
                {
                    // Loss path: the plant's state machine is returned to its idle loop, and an
                    // alarm reverts the Sim after kChangeDelay seconds through BecomeHuman.
                    Target.AcquirePlantStateMachine();
                    VisualEffect.FireOneShotEffect("ep7BuffSim2ToadCover_main", Actor, Sim.FXJoints.Pelvis);
                    mZombieAlarm = Actor.AddAlarm(kChangeDelay, TimeUnit.Seconds, BecomeHuman,
                       "Turn to Human Alarm", AlarmType.AlwaysPersisted);

                    // Swaps the near-plant buff for the run-from-plant buff, which CanTarget and
                    // PlayCatch both check, so a beaten Sim cannot attack again or play catch
                    // while it lasts.
                    Actor.BuffManager.RemoveElement(kVersusPlantsStore);
                    Actor.BuffManager.AddElement(kRunFromPlantStore, Origin.None);

                    // Forces a pass-out at max NPC priority, skipping the exhausted-buff
                    // requirement and the collapse animation.
                    InteractionInstance passOutInstance = BuffExhausted.PassOut.Singleton.CreateInstance(Actor, Actor, new InteractionPriority(InteractionPriorityLevel.MaxNPCPriority), false, false);
                    (passOutInstance as BuffExhausted.PassOut).IgnoreExhaustedBuff = true;
                    (passOutInstance as BuffExhausted.PassOut).SkipCollapseJig = true;
                    passOutInstance.RunInteraction();
                    // Then sends the Sim between kMinDistanceToMoveAwayOnAttackFail and
                    // kMaxDistanceToMoveAwayOnAttackFail (6 to 12 by default) away at high
                    // priority.
                    Actor.RouteAway(kMinDistanceToMoveAwayOnAttackFail, kMaxDistanceToMoveAwayOnAttackFail, true, new InteractionPriority(InteractionPriorityLevel.HighPriority), true, false, false, RouteDistancePreference.ISeekPreferredDistances);
                }
                StandardExit();
                return true;
            }

            /// <summary>
            /// Removes any alarm that has not fired yet, so a transformation can't land after the
            /// interaction ends, then turns off the footprint.
            /// </summary>
            public override void Cleanup()
            {
                CleanupAlarm();
                Target.DisableFootprint(sFootprintHash);
                base.Cleanup();
            }

            #endregion

            #region Event Handling

            /// <summary>
            /// Handles state machine script events for the attack: starting the zombie
            /// transformation alarm, breaking the plant, and toggling the pea.
            /// </summary>
            private void AttackCB(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case kChangeToZombieEvent:
                        VisualEffect.FireOneShotEffect("ep7BuffSim2ToadCover_main", Actor, Sim.FXJoints.Pelvis);
                        mZombieAlarm = Actor.AddAlarm(kChangeDelay, TimeUnit.Seconds, BecomeZombie,
                        "Turn to Zombie Alarm", AlarmType.AlwaysPersisted);
                        break;

                    case kKillPlantEvent:
                        // Breaking goes through the repairable component, which runs
                        // PeaShooterRepairable.OnBroken.
                        Target.Repairable.BreakObject(null, true);
                        break;

                    case kHidePeaEvent:
                        Target.ShowPea(false);
                        break;

                    case kShowPeaEvent:
                        Target.ShowPea(true);
                        break;
                }
            }

            /// <summary>
            /// Alarm callback. If the Zombied buff is refused, it marks a failed transformation and
            /// sets animation parameters so the Sim neither completes the transform nor faints.
            /// Otherwise it also adds the near-plant buff.
            /// </summary>
            private void BecomeZombie()
            {
                CleanupAlarm();

                if (!Actor.BuffManager.AddElement(BuffNames.Zombied, Origin.None))
                {
                    mTransformFail = true;
                    mVictory = false;
                    SetParameter("transformFail", true);
                    SetParameter("shouldFaint", false);
                    return;
                }

                Actor.BuffManager.AddElement(kVersusPlantsStore, Origin.None);
            }

            /// <summary>
            /// Alarm callback after a loss: removes Zombied, or, if the Sim lacks it, ZombifyCured.
            /// At most one of the two is removed.
            /// </summary>
            private void BecomeHuman()
            {
                CleanupAlarm();

                if (Actor.BuffManager.HasElement(BuffNames.Zombied))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.Zombied);
                }
                else if (Actor.BuffManager.HasElement(BuffNames.ZombifyCured))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.ZombifyCured);
                }
            }

            /// <summary>
            /// Uses kInvalidHandle as the "no alarm" marker, so calling this twice does no harm.
            /// </summary>
            private void CleanupAlarm()
            {
                if (mZombieAlarm != AlarmHandle.kInvalidHandle)
                {
                    Actor.RemoveAlarm(mZombieAlarm);
                    mZombieAlarm = AlarmHandle.kInvalidHandle;
                }
            }
            #endregion
        }

        #endregion

        #region PlayCatch

        /// <summary>
        /// Timed social-style interaction in which the Sim plays catch with the plant for
        /// kInteractionTimeLength minutes.
        /// </summary>
        private sealed class PlayCatch : Interaction<Sim, PeaShooter>
        {
            #region Definition

            private sealed class Definition : InteractionDefinition<Sim, PeaShooter, PlayCatch>
            {
                protected override bool Test(Sim actor, PeaShooter target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse || target.Repairable.Broken)
                        return false;

                    // Zombified Sims and Sims carrying the run-from-plant buff can't play.
                    if (actor.BuffManager.HasElement(BuffNames.Zombied))
                        return false;

                    if (actor.BuffManager.HasElement(kRunFromPlantStore))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PeaShooter target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayCatch");
                }
            }

            #endregion

            #region Singleton

            public static readonly InteractionDefinition Singleton = new Definition();


            #endregion

            #region Caches

            /// <summary>
            /// True only between Run forcing animation on both objects and Cleanup undoing it, so
            /// Cleanup never clears a force that Run did not set.
            /// </summary>
            bool mForcedAnimation;

            //Interaction Time length
            [Sims3.SimIFace.Tunable]
            [TunableComment("Range: Positive Float.  Description: Time, in minutes, that the Play Catch interaction should last.")]
            private static float kInteractionTimeLength = 30f;
            #endregion

            #region Ovverides
            /// <summary>
            /// One timed stage that lasts kInteractionTimeLength minutes (30 by default); DoLoop
            /// returns once it finishes or the interaction is cancelled.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage1 = new TimedStage(GetInteractionName(), kInteractionTimeLength, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage1 });
            }

            protected override bool Run()
            {
                if (!Target.Route(this))
                {
                    return false;
                }
                StandardEntry();
                Target.EnableFootprintAndPushSims(sFootprintHash, Actor);
                mForcedAnimation = true;
                // Forces animation on both Sim and plant for the loop's duration; Cleanup releases
                // both.
                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                EnterStateMachine(kStateMachineName, "EnterCatch", "x", kActorName);
                
                AddPersistentScriptEventHandler(kHidePeaEvent, CatchCB);
                AddPersistentScriptEventHandler(kShowPeaEvent, CatchCB);

                BeginCommodityUpdates();
                // Look-ats are off while the catch loop runs and come back on before exit.
                Actor.LookAtManager.DisableLookAts();

                Animate("x", "PlayCatch");

                StartStages();
                // The result of DoLoop is used both as the commodity completion flag and as the
                // return value.
                bool completed = DoLoop(ExitReason.Finished);

                Animate("x", "Exit");

                Actor.LookAtManager.EnableLookAts();
                EndCommodityUpdates(completed);
                StandardExit();
                return completed;
            }

            public override void Cleanup()
            {
                Target.DisableFootprint(sFootprintHash);

                if (mForcedAnimation)
                {
                    Animation.ForceAnimation(Target.ObjectId, false);
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    mForcedAnimation = false;
                }

                base.Cleanup();
            }
            #endregion

            #region Event Handling

            /// <summary>
            /// Only toggles the pea; PlayCatch registers just the show and hide events.
            /// </summary>
            private void CatchCB(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case kHidePeaEvent:
                        Target.ShowPea(false);
                        break;

                    case kShowPeaEvent:
                        Target.ShowPea(true);
                        break;
                }
            }
            #endregion
        }

        #endregion

        #region Constants
        /// <summary>
        /// Evaluates to "Store/Objects/PeaShooter"; LocalizeString appends ":" and the entry name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/PeaShooter";

        /// <summary>
        /// Buff keys. The first is given to zombified Sims near the plant; the second marks Sims
        /// that lost an attack.
        /// </summary>
        private const ulong kVersusPlantsStore = 11132721365296021541UL;
        private const ulong kRunFromPlantStore = 11132721365296021542UL;
        /// <summary>
        /// Script event ids raised by the plant's animation state machine and routed to AttackCB or
        /// CatchCB.
        /// </summary>
        private const uint kChangeToZombieEvent = 101;
        private const uint kKillPlantEvent = 102;
        private const uint kHidePeaEvent = 103;
        private const uint kShowPeaEvent = 104;

        protected const string kStateMachineName = "peashooter_store";
        protected const string kActorName = "plant";
        /// <summary>
        /// Compared against a squared distance in Route, so a Sim must end up within about 0.32
        /// units of the routing slot.
        /// </summary>
        private const float kSlotDistance = 0.1f;
        /// <summary>
        /// Outcome clip names, in the same order as kAttackResultChances; the last entry is the
        /// win.
        /// </summary>
        protected static string[] kAttackResults = new string[] { "result1", "result2", "result3", "result4" };

        /// <summary>
        /// Footprint that the interactions enable while running to push Sims away; the hand-tool
        /// handlers also toggle it.
        /// </summary>
        public static uint sFootprintHash = ResourceUtils.HashString32("PvZPeaShooter_ftp_discouragementShape");
        #endregion

        #region TUNING

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Environment Score for the Pea Shooter.")]
        private static float kEnvironmentScore = 50f;

        [Sims3.SimIFace.Tunable]
        [TunableComment("Description: Broadcaster params for Zombies in the same lot as this plant.")]
        private static ReactionBroadcasterParams kZombieBroadcastParams =
            new ReactionBroadcasterParams();

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Attack autonomy scoring multiplier for nefarious Sims.")]
        private static float kAttackMultiplier = 10f;

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Pea Shooter's attack range.")]
        private static float kAttackRange = 8f;

        /// <summary>
        /// Autonomous attackers need an Energy motive of at least this value.
        /// </summary>
        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: All floats.  Description: Pea Shooter attacker's energy threshold when autonomous.")]
        private static float kAttackMinEnergy = -50f;

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        public static float kTimeToWaitInLine = 15f;

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive ints.  Description: Weighted chances of picking attack result (quarter, half, 3-quarters, win).")]
        public static int[] kAttackResultChances = new int[] {
            1,
            3,
            2,
            1,
        };

        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Minimum distance a sim will move away when defeated by Pea Shooter.")]
        public static float kMinDistanceToMoveAwayOnAttackFail = 6.0f;
        [Sims3.SimIFace.Tunable]
        [TunableComment("Range: Positive floats.  Description: Maximum distance a sim will move away when defeated by Pea Shooter.")]
        public static float kMaxDistanceToMoveAwayOnAttackFail = 12.0f;
        [Sims3.SimIFace.Tunable]
        private static RepairableComponent.Tuning kRepairableComponentTuning = new RepairableComponent.Tuning();

        public RepairableComponent.Tuning RepairableTuning
        {
            get { return kRepairableComponentTuning; }
        }
        #endregion

        #region Members
        private StateMachineClient mStateMachine;
        private ReactionBroadcaster mZombieBroadcaster;
        /// <summary>
        /// Waiting line used by Route; queued Sims hang around near the plant.
        /// </summary>
        private SimQueue Line = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, 2);

        public override SimQueue SimLine
        {
            get { return Line; }
        }
        #endregion

        #region Methods
        public PeaShooter()
        { }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void Dispose()
        {
            Cleanup();

            base.Dispose();
        }

        /// <summary>
        /// Releases the plant's state machine and broadcaster; OnBroken, Dispose and DoReset all
        /// call it, and it can run more than once.
        /// </summary>
        public void Cleanup()
        {
            if (mStateMachine != null)
            {
                mStateMachine.Dispose();
                mStateMachine = null;
            }
            ResetBroadcaster();
        }

        /// <summary>
        /// The repairable component is added before SetBroadcaster so the broken check there sees
        /// it. The attack and picker interactions are added only when the base-game product is
        /// reported installed; catch is always added.
        /// </summary>
        public override void OnStartup()
        {
            ShowPea(false);
            AddComponent(new PeaShooterRepairable(this, RepairableComponent.RepairableType.Handyman, RepairableTuning));

            //Add attack interaction to GZ.  Only effective for BV.
            if (GameUtils.IsInstalled(ProductVersion.BaseGame))
            {
                AddInteraction(Attack.Singleton);
                AddInteraction(PickAttacker.Singleton);
            }

            AddInteraction(PlayCatch.Singleton);
            
            AcquirePlantStateMachine();

            SetBroadcaster();
        }

        /// <summary>
        /// Tears down and rebuilds the state machine and broadcaster, hides the pea and disables
        /// the footprint, so a reset plant returns to idle.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            Cleanup();
            ShowPea(false);
            base.DisableFootprint(sFootprintHash);
            if (mStateMachine != null)
            {
                mStateMachine.Dispose();
                mStateMachine = null;
            }

            AcquirePlantStateMachine();
            SetBroadcaster();
        }

        /// <summary>
        /// A broken plant adds nothing to the environment score.
        /// </summary>
        public override float GetEnvironmentScore(Sim sim)
        {
            return Repairable.Broken ? 0f : kEnvironmentScore;
        }

        /// <summary>
        /// The plant can't be picked up while an interaction is using it.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            return !InUse;
        }

        public override void OnHandToolPlacement()
        {
            DisableFootprint(sFootprintHash);

            base.OnHandToolPlacement();
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            EnableFootprint(sFootprintHash);

            base.OnHandToolPickup(pickupType);
        }
        #endregion

        #region Handle State Machine

        /// <summary>
        /// Reuses an existing state machine by pushing the idle loop onto its stack, which is how
        /// the plant recovers after a lost attack. Otherwise it acquires a new machine just below
        /// event-animation priority and enters the idle loop, but only if the object id is still
        /// valid.
        /// </summary>
        private void AcquirePlantStateMachine()
        {
            if (mStateMachine != null)
            {
                mStateMachine.SetActor(kActorName, this);
                mStateMachine.RequestState(false, kActorName, 
                    "IdleLoop", DriverRequestFlags.PushOnStack);
            }
            else if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                //Get the state machine
                mStateMachine = StateMachineClient.Acquire(ObjectId, kStateMachineName, 
                    AnimationPriority.EventAnimation - 1
                    , false);
                mStateMachine.SetActor(kActorName, this);
                mStateMachine.EnterState(kActorName, "EnterPlant");
                mStateMachine.RequestState(false, kActorName, "IdleLoop");
            }
        }
        #endregion

        #region Targeting

        /// <summary>
        /// Shared eligibility rule. Only human teens or older pass. Autonomous requests also need
        /// enough energy and must be within range. Sims with the run-from-plant buff fail, as do
        /// Sims that can't receive the looked-up buff. Listed special Sim kinds and non-zombies
        /// with a transformation buff fail too. Service Sims and role Sims pass only for the
        /// allowed types.
        /// </summary>
        public bool CanTarget(Sim sim, bool isAutonomous)
        {
            //Don't let Sims target Sims that are not human or younger than teen.
            if (!sim.IsHuman || !sim.SimDescription.TeenOrAbove)
            {
                return false;
            }

            if (isAutonomous)
            {
                if (sim.Motives.GetValue(CommodityKind.Energy) < kAttackMinEnergy)
                {
                    return false;
                }

                // Compares squared lengths to avoid a square root; with range 8, the limit is 64.
                Sims3.SimIFace.Vector3 distance = Position - sim.Position;
                if (distance.LengthSqr() > (kAttackRange * kAttackRange))
                {
                    return false;
                }
            }

            if (sim.BuffManager.HasElement(kRunFromPlantStore))
            {
                return false;
            }

            BuffInstance versusPlantsBuffInstance;
            // When that buff definition exists, the Sim fails if the buff would not be added or if
            // any current buff would block it.
            if (BuffManager.BuffDictionary.TryGetValue(9245327393037428080ul, out versusPlantsBuffInstance))
            {
                if (!versusPlantsBuffInstance.mBuff.ShouldAdd(sim.BuffManager, MoodAxis.None, Int32.MaxValue))
                {
                    return false;
                }
                else
                {
                    foreach (BuffInstance buffInstance in sim.BuffManager.List)
                    {
                        if (buffInstance.mBuff.ShouldBlock(versusPlantsBuffInstance.mBuff))
                        {
                            return false;
                        }
                    }
                }
            }

            if (sim.SimDescription.IsMummy || sim.SimDescription.IsRobot || sim.SimDescription.IsImaginaryFriend
                || sim.SimDescription.IsPregnant || (!sim.SimDescription.IsZombie && sim.DoesSimHaveTransformationBuff()))
            {
                return false;
            }

            //Don't let NPC Sims that are delivering a service be attacked.
            if (sim.Service != null)
            {
                // The listed service types fall through to the role checks; every other service
                // type is rejected.
                switch (sim.Service.ServiceType)
                {
                    case ServiceType.Paparazzi:
                    case ServiceType.Repairman:
                    case ServiceType.MovingHelp:
                    case ServiceType.Maid:
                    case ServiceType.Gardener:
                        break;
                    default:
                        return false;
                }
            }

            //Don't let NPC Sims that are delivering a role(an antagonist role) be attacked.
            if (sim.SimDescription.AssignedRole != null)
            {
                // The first four roles are allowed. The second group is allowed only while the
                // role is inactive. Any other role is rejected.
                switch (sim.SimDescription.AssignedRole.Type)
                {
                    case Role.RoleType.Detective:
                    case Role.RoleType.Guest:
                    case Role.RoleType.LovePotionHelper:
                    case Role.RoleType.Mayor:
                        break;
                    case Role.RoleType.Burglar:
                    case Role.RoleType.Celebrity:
                    case Role.RoleType.Photographer:
                    case Role.RoleType.SocialGadfly:
                    case Role.RoleType.SocialButterfly:
                    case Role.RoleType.TrickLiquorConsumer:
                    case Role.RoleType.Zombie:
                        if (sim.SimDescription.AssignedRole.IsActive)
                            return false;
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }
        #endregion

        #region Routing
        /// <summary>
        /// Waits in line up to kTimeToWaitInLine minutes, routes to routing slot 0, and turns to
        /// face the plant. It then fails if another Sim took the plant meanwhile, adding an exit
        /// reason, or if the Sim stopped too far from the slot.
        /// </summary>
        public bool Route(InteractionInstance ii)
        {
            Sim sim = ii.InstanceActor;

            if (!Line.WaitForTurn(ii, SimQueue.WaitBehavior.DefaultEvict, ExitReason.Default, kTimeToWaitInLine))
            {
                return false;
            }
            if (!sim.RouteToPoint(base.GetPositionOfSlot(Slot.RoutingSlot_0)))
            {
                return false;
            }
            if (!sim.RouteTurnToFace(Position))
            {
                return false;
            }
            if (InUse)
            {
                sim.AddExitReason(ExitReason.UnexpectedCondition);
                return false;
            }
            if ((base.GetPositionOfSlot(Slot.RoutingSlot_0) - sim.Position).LengthSqr() > kSlotDistance)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Turn on and off the pea
        public void ShowPea(bool a_Show)
        {
            if (a_Show)
            {
                SetGeometryState("PeaOn");
            }
            else
            {
                SetGeometryState("PeaOff");
            }
        }
        #endregion @Turn on and off the pea

        #region ReactionBroadcasting
        /// <summary>
        /// Does nothing while the plant is broken. Otherwise it disposes any existing broadcaster
        /// and creates a new one, so repeated calls never leave two broadcasters running.
        /// </summary>
        private void SetBroadcaster()
        {
            if ((Repairable != null) && (Repairable.Broken))
            {
                return;
            }

            ResetBroadcaster();
            if (mZombieBroadcaster == null)
            {
                mZombieBroadcaster = new ReactionBroadcaster(this,
                    kZombieBroadcastParams,
                    new ReactionBroadcaster.BroadcastCallback(ZombieNearCB),
                    new ReactionBroadcaster.BroadcastCallback(ZombieFarCB));
            }
        }

        private void ResetBroadcaster()
        {
            if (mZombieBroadcaster != null)
            {
                mZombieBroadcaster.Dispose();
                mZombieBroadcaster = null;
            }
        }

        /// <summary>
        /// Only Sims on the plant's lot are handled. Zombified Sims gain the near-plant buff, and
        /// others lose it if they had it.
        /// </summary>
        private void ZombieNearCB(Sim s, ReactionBroadcaster rb)
        {
            PeaShooter ps = rb.BroadcastingObject as PeaShooter;
            if ((ps == null) || (s.LotCurrent != ps.LotCurrent))
            {
                return;
            }

            if (s.BuffManager.HasElement(BuffNames.Zombied))
            {
                s.BuffManager.AddElement(kVersusPlantsStore, Origin.None);
            }
            else
            {
                s.BuffManager.RemoveElement(kVersusPlantsStore);
            }
        }

        /// <summary>
        /// Leaving the broadcast area always removes the near-plant buff, wherever the Sim is.
        /// </summary>
        private void ZombieFarCB(Sim s, ReactionBroadcaster rb)
        {
            s.BuffManager.RemoveElement(kVersusPlantsStore);
        }
        #endregion

        #region MergeCustom
        /// <summary>
        /// Re-acquires the state machine after imported content is loaded, so the plant resumes its
        /// idle loop.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool res = base.ImportContent(resKeyTable, objIdTable, reader);
            AcquirePlantStateMachine();
            return res;
        }
        #endregion

        #region Localization
        /// <summary>
        /// Prefixes the key with sLocalizationKey and a colon; for example, "Attack" becomes
        /// "Store/Objects/PeaShooter:Attack".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion
    }
}
