/*
 * Lets a magician sim perform hypnosis tricks on a volunteer at a hypnotizer whose parent is a
 * show controller, and lets sims wake a hypnotized sim through social interactions. The pie menu
 * starts from the parameterless Singleton definition, whose AddInteractions expands it into one
 * definition per trick. For user runs the picker supplies the volunteer; Run then queues a linked
 * be-hypnotized loop on that sim, waits for it to route, plays the hypnotize and command phases,
 * and rolls for success. The four social classes each find the hypnotizer from the target sim, tag
 * the actor's current hypnosis interaction with an exit version in ConfigureInteraction, and push
 * the matching object interaction as a continuation.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actions;
using Sims3.Gameplay.Abstracts.MasterLoops;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.LootActions;
using Sims3.SimIFace.Enums;
using static Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ActiveCareer.ActiveCareerObjects;
using Sims3.UI.Hud;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Store.Objects
{
    public partial class Hypnotizer : GenericPerformanceObject
    {
        public partial class PerformTrick : Interaction<Sim, Hypnotizer>
        {
            /// <summary>
            /// Carries the chosen trick and the localization key for its menu label;
            /// AddInteractions creates one instance per trick, while the parameterless Singleton
            /// has neither.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, Hypnotizer, PerformTrick>, Sims3.Gameplay.Interfaces.IUsableDuringShow
            {
                /// <summary>
                /// Stays at the Trick type's default value when built by the parameterless
                /// constructor; Run reads it only for user-directed runs.
                /// </summary>
                private Trick mSelectedTrick;

                public Trick SelectedTrick
                {
                    get
                    {
                        return mSelectedTrick;
                    }
                }

                /// <summary>
                /// Empty means there is no per-trick label, so GetInteractionName falls back to the
                /// generic "PerformTrick" key.
                /// </summary>
                private string mNameKey = string.Empty;

                public Definition() { }

                /// <summary>
                /// AddInteractions passes the trick's enum name as the key, so there the label key
                /// and the selected trick always agree.
                /// </summary>
                public Definition(string Key, Trick performTrick)
                {
                    mNameKey = Key;
                    mSelectedTrick = performTrick;
                }

                /// <summary>
                /// Maps the engine's PerformanceTricks values onto local Trick values; any value
                /// other than the three listed leaves the key empty and the trick at its default,
                /// which gives the generic label.
                /// </summary>
                public Definition(Sims3.SimIFace.Enums.PerformanceTricks performTrick)
                {
                    switch (performTrick)
                    {
                        case Sims3.SimIFace.Enums.PerformanceTricks.NSOHypnotize1:
                            mNameKey = Trick.NSOHypnotize1.ToString();
                            mSelectedTrick = Trick.NSOHypnotize1;
                            break;
                        case Sims3.SimIFace.Enums.PerformanceTricks.NSOHypnotize2:
                            mNameKey = Trick.NSOHypnotize2.ToString();
                            mSelectedTrick = Trick.NSOHypnotize2;
                            break;
                        case Sims3.SimIFace.Enums.PerformanceTricks.NSOHypnotize3:
                            mNameKey = Trick.NSOHypnotize3.ToString();
                            mSelectedTrick = Trick.NSOHypnotize3;
                            break;
                    }
                }

                /// <summary>
                /// Offered only to a sim whose occupation is a MagicianCareer, only when the
                /// hypnotizer's parent implements IShowController, and only while the object is out
                /// of inventory and not destroyed; the common stage test decides the rest.
                /// </summary>
                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    PerformanceCareer performanceCareer = a.Occupation as MagicianCareer;
                    if (performanceCareer is null)
                    {
                        return false;
                    }
                    if (!(target.Parent is Sims3.Gameplay.Interfaces.IShowController))
                    {
                        return false;
                    }
                    return !target.InInventory && !target.HasBeenDestroyed && GenericPerformanceObject.CommonStageTest(a, target);
                }

                /// <summary>
                /// Expands the root entry by casting the integers 0, 1 and 2 to Trick, keying each
                /// entry by the enum name; sims without a MagicianCareer get no entries.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Hypnotizer target, List<InteractionObjectPair> results)
                {
                    MagicianCareer magicianCareer = actor.Occupation as MagicianCareer;
                    if (magicianCareer != null)
                    {
                        for (int j = 3, i = 0; i < j; i++)
                        {
                            Trick newTrick = (Trick)i;
                            results.Add(new InteractionObjectPair(new Definition(newTrick.ToString(), newTrick), target));
                        }
                    }
                }

                /// <summary>
                /// All trick entries share one submenu labelled with the localized "PerformTrick"
                /// text plus an ellipsis.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        Hypnotizer.LocalizeString(isFemale, "PerformTrick")+Localization.Ellipsis
                    };
                }

                protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
                {
                    if (mNameKey != string.Empty)
                    {
                        return Hypnotizer.LocalizeString(actor.IsFemale, mNameKey);
                    }
                    return Hypnotizer.LocalizeString(actor.IsFemale, "PerformTrick");
                }

                /// <summary>
                /// Autonomous runs get no picker, so Run must already have a volunteer. Otherwise
                /// exactly one sim can be picked from the potential volunteers on the actor's
                /// current lot; the last argument tells the volunteer search whether the magician
                /// is performing on a stage.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    if (parameters.Autonomous)
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                        return;
                    }
                    NumSelectableRows = 1;
                    Sim sim = parameters.Actor as Sim;
                    MagicianCareer magicianCareer = sim.Occupation as MagicianCareer;
                    List<Sim> volunteers = BoxOfMystery.GetPotentialVolunteers(sim, sim.LotCurrent, magicianCareer.StagePerformingOn != null);
                    PopulateSimPicker(ref parameters, out listObjs, out headers, volunteers, false);
                }
            }

            /// <summary>
            /// Root definition with an empty key and the default trick; its AddInteractions
            /// produces the per-trick entries the player actually picks.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// None means no trick has been chosen yet, so Run picks a trick only once.
            /// </summary>
            private Trick mCurrentTrick = Trick.None;

            [Sims3.SimIFace.TunableComment("Positive number that will be added to LTR")]
            [Sims3.SimIFace.Tunable()]
            protected static float kLTRIncreaseOnSuccess = 2f;

            [Sims3.SimIFace.TunableComment("Positive Number that will be subtracted from LTR")]
            [Sims3.SimIFace.Tunable()]
            protected static float kLTRDecreaseOnFail = 2f;

            /// <summary>
            /// Added to the performance meter on success and subtracted on failure by the stage
            /// event helpers, and only while the magician is on a stage.
            /// </summary>
            [Sims3.SimIFace.TunableComment("Benefit (or penalty) of succesfully (or unsuccessfully) performing a trick")]
            [Sims3.SimIFace.Tunable()]
            private static float kPerformanceChange = 0.1f;

            /// <summary>
            /// Percent chance passed to RandomUtil.RandomChance; with the trait bonus below, a
            /// qualifying actor rolls at 75 + 20 = 95.
            /// </summary>
            [Sims3.SimIFace.TunableComment("Base change of success")]
            [Sims3.SimIFace.Tunable()]
            private static float kChanceOfSuccessBase = 75f;

            /// <summary>
            /// Added when the performing actor has the Unhypnotizable trait; the check is made on
            /// the actor, not on the volunteer.
            /// </summary>
            [Sims3.SimIFace.TunableComment("Bonus chance of success if matching traits")]
            [Sims3.SimIFace.Tunable()]
            private static float kChanceOfSuccessBonusTraits = 20f;

            /// <summary>
            /// Given to both the volunteer and the performer after every completed run, whatever
            /// the trick's outcome.
            /// </summary>
            [Sims3.SimIFace.TunableComment("Fun points to give to performer and participant")]
            [Sims3.SimIFace.Tunable()]
            private static float kFunForStagePerformers = 30f;

            /// <summary>
            /// Chooses the trick and volunteer, brings the volunteer into place through a linked
            /// interaction, plays the hypnotize phase, then plays the command phase with a success
            /// roll, and finally hands out fun and handles the stage. Returns false on any setup
            /// failure before StandardEntry; once the animations begin it returns true even when
            /// the trick fails.
            /// </summary>
            protected override bool Run()
            {
                bool succeeded = false;
                // A user-directed run takes the trick from the definition the player chose.
                if (mCurrentTrick == Trick.None && !Autonomous)
                {
                    mCurrentTrick = (InteractionDefinition as Definition).SelectedTrick;
                }
                else if (Autonomous && mCurrentTrick == Trick.None)
                {
                    // Autonomous runs have no per-trick definition, so the trick is drawn at
                    // random.
                    mCurrentTrick = (Trick)RandomUtil.GetInt(2);
                }

                // For user runs the volunteer is the sim picked in PopulatePieMenuPicker; an
                // autonomous run exits at the next check unless a volunteer is already set.
                if (mVolunteerSim == null && !Autonomous)
                {
                    mVolunteerSim = GetSelectedObject() as Sim;
                }
                if (mVolunteerSim == null || mVolunteerSim.InteractionQueue == null)
                {
                    return false;
                }
                // The actor must reach the hypnotizer's second routing slot before anything is
                // queued on the volunteer.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_2))
                {
                    Actor.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }
                // A volunteer who is already using the hypnotizer is not taken for this run.
                if (Target.ActorsUsingMe.Contains(mVolunteerSim))
                {
                    return false;
                }
                // The volunteer's loop is created at High priority, linked back to this
                // interaction, and placed next in the volunteer's queue.
                BeHypnotizedMainLoop bBeHypnotizedMainLoop = (BeHypnotizedMainLoop.Singleton.CreateInstance(Target, mVolunteerSim, new InteractionPriority(InteractionPriorityLevel.High), false, true) as BeHypnotizedMainLoop);
                bBeHypnotizedMainLoop.LinkedInteractionInstance = this;
                mVolunteerSim.InteractionQueue.AddNext(bBeHypnotizedMainLoop);
                // Yields one tick at a time until the loop reports that its route is complete, the
                // volunteer fails to route, or the loop is no longer in the volunteer's queue.
                while (!bBeHypnotizedMainLoop.RouteComplete && !mVolunteerSim.HasExitReason(ExitReason.RouteFailed) && mVolunteerSim.InteractionQueue.HasInteraction(bBeHypnotizedMainLoop))
                {
                    Simulator.Sleep(0u);
                }
                if (mVolunteerSim.HasExitReason(ExitReason.RouteFailed))
                {
                    Actor.PlayRouteFailThoughtBalloon(mVolunteerSim.GetThumbnailKey());
                    return false;
                }
                // The loop left the queue without routing, so there is no volunteer to perform
                // with.
                if (!mVolunteerSim.InteractionQueue.HasInteraction(bBeHypnotizedMainLoop))
                {
                    return false;
                }
                // The volunteer is held in place from here on; the actor's commodity updates and
                // state machine start only after both sims are ready.
                bBeHypnotizedMainLoop.RouteLock = true;
                StandardEntry();
                BeginCommodityUpdates();
                // Onlookers get the trick-watch broadcast only during the hypnotize phase, and it
                // is stopped before the command phase.
                Target.StartTrickWatchBroadcaster();
                // In the first state machine phase "x" is the actor, "hypnotizer" the object and
                // "y" the volunteer; this phase always plays its success clips, before any roll is
                // made.
                EnterStateMachine("hypnotizer_store", "EnterHypnotizeSim", "x");
                mCurrentStateMachine.SetActor("hypnotizer", Target);
                mCurrentStateMachine.SetActor("y", mVolunteerSim);
                mCurrentStateMachine.EnterState("y", "EnterHypnotizeSim");
                AnimateJoinSims("HypnotizeSim");
                AnimateJoinSims("HypnotizeSuccess");
                // The notification names the volunteer, and its gendered text follows the
                // volunteer's sex.
                string message = Hypnotizer.LocalizeString(mVolunteerSim.IsFemale, "SimNowHypnotized", mVolunteerSim);
                Actor.ShowTNSIfSelectable(message, Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                AnimateJoinSims("ExitHypnotizeSimSuccess");
                Target.StopTrickWatchBroadcaster();
                // The second phase re-enters the same state machine with the same roles to give
                // the command.
                EnterStateMachine("hypnotizer_store", "EnterGiveCommand", "x");
                mCurrentStateMachine.SetActor("hypnotizer", Target);
                mCurrentStateMachine.SetActor("y", mVolunteerSim);
                mCurrentStateMachine.EnterState("y", "EnterGiveCommand");
                AnimateJoinSims("SayCalmWords");
                // Example: the base of 75 alone succeeds about three runs in four, while an
                // Unhypnotizable actor rolls at 95.
                float chanceSuccess = kChanceOfSuccessBase;
                if (Actor.HasTrait(TraitNames.Unhypnotizable))
                {
                    chanceSuccess += kChanceOfSuccessBonusTraits;
                }
                bool success = RandomUtil.RandomChance(chanceSuccess);
                if (success == true)
                {
                    // NSOHypnotize1 plays the chicken clip and NSOHypnotize2 the dance; every
                    // other value, NSOHypnotize3 included, falls to the weights clip.
                    switch (mCurrentTrick)
                    {
                        case Trick.NSOHypnotize1:
                            AnimateJoinSims("HypnoChicken");
                            break;
                        case Trick.NSOHypnotize2:
                            AnimateJoinSims("HypnoDance");
                            break;
                        default:
                            AnimateJoinSims("HypnoWeights");
                            break;
                    }
                    // Both branches start the completion broadcaster before their stage event, and
                    // it is stopped once after the branch.
                    Target.StartTrickCompleteBroadcaster();
                    // Called directly rather than from an animation event, so the sender is the
                    // current state machine and the event is null.
                    SuccessStageEvent(mCurrentStateMachine, null);
                    AnimateJoinSims("ExitGiveCommandSuccess");
                }
                else
                {
                    // A failure plays three generic failure clips before the trick-specific one.
                    AnimateJoinSims("FailIsThisWorking");
                    AnimateJoinSims("FailHypnotize");
                    AnimateJoinSims("FailHypnotized");
                    switch (mCurrentTrick)
                    {
                        case Trick.NSOHypnotize1:
                            AnimateJoinSims("FailedChicken");
                            break;
                        case Trick.NSOHypnotize2:
                            AnimateJoinSims("FailedDance");
                            break;
                        default:
                            AnimateJoinSims("FailedWeights");
                            break;
                    }
                    // On failure the performer, not the volunteer, gets the Unhypnotized buff.
                    Actor.BuffManager.AddElement(BuffNames.Unhypnotized, Origin.None);
                    Target.StartTrickCompleteBroadcaster();
                    FailStageEvent(mCurrentStateMachine, null);
                    AnimateJoinSims("ExitPostFailure");
                }
                Target.StopTrickCompleteBroadcaster();
                // Marks that the routine ran to its end; it does not reflect the success roll, and
                // EndCommodityUpdates receives it as it is.
                succeeded = true;
                mVolunteerSim.Motives.ChangeValue(CommodityKind.Fun, kFunForStagePerformers);
                Actor.Motives.ChangeValue(CommodityKind.Fun, kFunForStagePerformers);
                PerformanceCareer performanceCareer = Actor.Occupation as PerformanceCareer;
                if (performanceCareer != null && performanceCareer.IsPerformingAShow)
                {
                    // During a show the performer routes away by a distance between 10 and 20.
                    Actor.RouteAway(10f, 20f, false, GetPriority(), Autonomous);
                }
                if (performanceCareer != null && performanceCareer.StagePerformingOn != null)
                {
                    // When the performer is on a stage, the volunteer is given that stage's
                    // watch-the-show interaction.
                    performanceCareer.StagePerformingOn.PushWatchTheShowOntoSim(mVolunteerSim);
                }
                // Closes in the reverse order of StandardEntry and BeginCommodityUpdates, after
                // all rewards have been applied.
                EndCommodityUpdates(succeeded);
                StandardExit();
                return succeeded;
            }

            /// <summary>
            /// Adds kPerformanceChange to the performance meter and posts a Success show event, but
            /// only for a magician performing on a stage; the progress is recorded under
            /// NSOHypnotize3 whatever trick was played.
            /// </summary>
            private void SuccessStageEvent(StateMachineClient sender, IEvent evt)
            {
                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (career == null || career.StagePerformingOn == null)
                {
                    return;
                }

                PerformanceMeter.AddPerformanceProgress(Actor, kPerformanceChange, PerformanceTricks.NSOHypnotize3, Autonomous);
                career.StagePerformingOn.PostEvent(ShowEventType.Success);
            }

            /// <summary>
            /// Subtracts kPerformanceChange from the meter and posts an Error show event, under the
            /// same magician-on-stage condition as SuccessStageEvent.
            /// </summary>
            private void FailStageEvent(StateMachineClient sender, IEvent evt)
            {
                MagicianCareer career = Actor.Occupation as MagicianCareer;
                if (career == null || career.StagePerformingOn == null)
                {
                    return;
                }

                PerformanceMeter.AddPerformanceProgress(Actor, -kPerformanceChange, PerformanceTricks.NSOHypnotize3, Autonomous);
                career.StagePerformingOn.PostEvent(ShowEventType.Error);
            }
        }

        /// <summary>
        /// Social wrapper for ending self-hypnosis through the hypnotized sim: it finds the
        /// hypnotizer from the target, sets the boring exit on the actor's current hypnosis
        /// interaction, and continues with SelfHypnosisWakeBoring on the object.
        /// </summary>
        public class SelfAwakeSim : SocialInteraction
        {
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            public class Definition : SocialInteractionDefinition<SelfAwakeSim>
            {
                /// <summary>
                /// Available only when a hypnotizer can be found for the target sim and that
                /// hypnotizer's self-hypnosis wake test passes for the actor.
                /// </summary>
                protected override bool Test(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
                    return hypnotizer != null && hypnotizer.SelfHypnosisWakeTest(a);
                }

                /// <summary>
                /// Each of the four social wrappers places itself under the localized "Hypnosis"
                /// submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        Hypnotizer.LocalizeString(isFemale, "Hypnosis")+ Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Uses the label of the object interaction it stands in for, and falls back to the
                /// social base name when no hypnotizer is found.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
                    if (hypnotizer != null)
                    {
                        return SelfHypnosisWakeBoring.Singleton.GetInteractionName(actor, hypnotizer, iop);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
            }

            public static readonly SelfAwakeSim.Definition Singleton = new Definition();

            /// <summary>
            /// Runs before Run, so the actor's current hypnosis interaction already knows which
            /// exit to play when it ends; if the current interaction is of any other kind, it is
            /// left alone.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Hypnotizer.HypnosisInteractionBase hypnosisInteractionBase = Actor.InteractionQueue.GetCurrentInteraction() as Hypnotizer.HypnosisInteractionBase;
                if (hypnosisInteractionBase != null)
                {
                    hypnosisInteractionBase.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.BoringVersion;
                }
                base.ConfigureInteraction();
            }

            /// <summary>
            /// Pushes the object interaction as a continuation of this one; if the hypnotizer can
            /// no longer be found, nothing is pushed and the run still returns true.
            /// </summary>
            protected override bool Run()
            {
                Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
                if (hypnotizer != null)
                {
                    Actor.InteractionQueue.PushAsContinuation(SelfHypnosisWakeBoring.Singleton, hypnotizer, false);
                }
                return true;
            }
        }

        /// <summary>
        /// Works like SelfAwakeSim but tags the refreshed exit and continues with
        /// SelfHypnosisWakeRefreshed.
        /// </summary>
        public class SelfWakeRefreshedSim : SocialInteraction
        {
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            public class Definition : SocialInteractionDefinition<SelfWakeRefreshedSim>
            {
                /// <summary>
                /// Uses the same availability rule as SelfAwakeSim: a hypnotizer for the target and
                /// a passing self-hypnosis wake test for the actor.
                /// </summary>
                protected override bool Test(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
                    return hypnotizer != null && hypnotizer.SelfHypnosisWakeTest(a);
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        Hypnotizer.LocalizeString(isFemale, "Hypnosis")+ Localization.Ellipsis
                    };
                }

                /// <summary>
                /// The label comes from SelfHypnosisWakeRefreshed when the hypnotizer is found.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
                    if (hypnotizer != null)
                    {
                        return SelfHypnosisWakeRefreshed.Singleton.GetInteractionName(actor, hypnotizer, iop);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
            }

            public static readonly SelfWakeRefreshedSim.Definition Singleton = new Definition();

            /// <summary>
            /// Sets the refreshed exit version before the base configuration runs.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Hypnotizer.HypnosisInteractionBase hypnosisInteractionBase = Actor.InteractionQueue.GetCurrentInteraction() as Hypnotizer.HypnosisInteractionBase;
                if (hypnosisInteractionBase != null)
                {
                    hypnosisInteractionBase.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.RefreshedVersion;
                }
                base.ConfigureInteraction();
            }

            /// <summary>
            /// The continuation is SelfHypnosisWakeRefreshed on the found hypnotizer; a missing
            /// hypnotizer still returns true.
            /// </summary>
            protected override bool Run()
            {
                Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
                if (hypnotizer != null)
                {
                    Actor.InteractionQueue.PushAsContinuation(SelfHypnosisWakeRefreshed.Singleton, hypnotizer, false);
                }
                return true;
            }
        }

        /// <summary>
        /// Wakes a sim through the hypnotizer's give-command test rather than the self-hypnosis
        /// test, tags the boring exit, and continues with MakeAwake.
        /// </summary>
        public class MakeAwakeSim : SocialInteraction
        {
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            public class Definition : SocialInteractionDefinition<MakeAwakeSim>
            {
                /// <summary>
                /// Requires a hypnotizer for the target sim and a passing GiveCommandBaseTest for
                /// the actor.
                /// </summary>
                protected override bool Test(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
                    return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        Hypnotizer.LocalizeString(isFemale, "Hypnosis")+ Localization.Ellipsis
                    };
                }

                /// <summary>
                /// The label is taken from MakeAwake when the hypnotizer is found.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
                    if (hypnotizer != null)
                    {
                        return MakeAwake.Singleton.GetInteractionName(actor, hypnotizer, iop);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
            }

            public static readonly MakeAwakeSim.Definition Singleton = new Definition();

            /// <summary>
            /// Sets the boring exit, the same version that SelfAwakeSim sets.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Hypnotizer.HypnosisInteractionBase hypnosisInteractionBase = Actor.InteractionQueue.GetCurrentInteraction() as Hypnotizer.HypnosisInteractionBase;
                if (hypnosisInteractionBase != null)
                {
                    hypnosisInteractionBase.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.BoringVersion;
                }
                base.ConfigureInteraction();
            }

            /// <summary>
            /// Continues with MakeAwake on the hypnotizer; true is returned even when none is
            /// found.
            /// </summary>
            protected override bool Run()
            {
                Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
                if (hypnotizer != null)
                {
                    Actor.InteractionQueue.PushAsContinuation(MakeAwake.Singleton, hypnotizer, false);
                }
                return true;
            }
        }

        /// <summary>
        /// Refreshed counterpart of MakeAwakeSim, which continues with MakeWakeRefreshed.
        /// </summary>
        public class MakeWakeRefreshedSim : SocialInteraction
        {
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            public class Definition : SocialInteractionDefinition<MakeWakeRefreshedSim>
            {
                /// <summary>
                /// Uses the same give-command gate as MakeAwakeSim.
                /// </summary>
                protected override bool Test(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
                    return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[1]
                    {
                        Hypnotizer.LocalizeString(isFemale, "Hypnosis")+ Localization.Ellipsis
                    };
                }

                /// <summary>
                /// The label is taken from MakeWakeRefreshed when the hypnotizer is found.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
                    if (hypnotizer != null)
                    {
                        return MakeWakeRefreshed.Singleton.GetInteractionName(actor, hypnotizer, iop);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
            }

            public static readonly MakeWakeRefreshedSim.Definition Singleton = new Definition();

            /// <summary>
            /// Sets the refreshed exit version on the actor's current hypnosis interaction, if
            /// there is one.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Hypnotizer.HypnosisInteractionBase hypnosisInteractionBase = Actor.InteractionQueue.GetCurrentInteraction() as Hypnotizer.HypnosisInteractionBase;
                if (hypnosisInteractionBase != null)
                {
                    hypnosisInteractionBase.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.RefreshedVersion;
                }
                base.ConfigureInteraction();
            }

            /// <summary>
            /// Continues with MakeWakeRefreshed; true is returned whether or not a hypnotizer was
            /// found.
            /// </summary>
            protected override bool Run()
            {
                Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
                if (hypnotizer != null)
                {
                    Actor.InteractionQueue.PushAsContinuation(MakeWakeRefreshed.Singleton, hypnotizer, false);
                }
                return true;
            }
        }
    }
}
