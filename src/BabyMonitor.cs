/*
 * Lets babies and toddlers call for care through a powered lot object, which passes each request
 * to an older sim and queues the matching care interaction on that sim. There are two entry paths.
 * A toddler or baby can run monitor interactions on the object directly. Immediate interactions
 * instead act on a baby, either the one stored in mFakeAutonomyBaby by a repeating alarm that
 * scans for crying babies in the monitor's room, or the selected sim. Both paths call
 * FindBestSimOnLot, which plays sound and light on every powered monitor and picks a responder
 * from the rooms of those monitors. The action then raises that sim's relationship with the child
 * and finds the care interaction on the child by its definition's type name. Each request needs
 * this monitor powered and at least one other powered monitor on the same lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Per-monitor state is the power flag, one speaker effect, one sound handle, the fake-autonomy
    /// alarm with its chosen baby, and the time of the last autonomous use.
    /// </summary>
    [RuntimeExport]
    public class BabyMonitor : GameObject
    {
        /// <summary>
        /// The namespace "Sims3.Store.Objects" minus its first six characters is "Store.Objects",
        /// so the key becomes "Store/Objects/BabyMonitor".
        /// </summary>
        private static readonly string sLocalizationKey = typeof(BabyMonitor).Namespace.Substring(6).Replace('.', '/') + "/BabyMonitor";

        /// <summary>
        /// The numeric value of each member indexes kSfxBabyStrings, kSfxToddlerStrings and
        /// kVfxStrings, so the order here must match the order of those arrays.
        /// </summary>
        public enum FeedbackEffects { Play, Talk, Change, Walk, Rock, Feed }
        /// <summary>
        /// Only toddlers route to the monitor before acting, and they stop within this radius of
        /// it; babies act from where they are.
        /// </summary>
        [TunableComment("Proximity that a baby will route toward")]
        [Tunable]
        private static float kRoutingDistance = 1f;
        /// <summary>
        /// Every answered request adds this to the responder's relationship with the calling child
        /// through ChildUtils.UpdateRelationshipWithChild, before any care interaction is queued.
        /// </summary>
        [Tunable, TunableComment("Increase to LTR when answering a baby monitor call")]
        private static float kAnswerCallRelationLTRChange = 5f;

        // Toddler
        [TunableComment("Peekaboo.  Chance that two toddlers in the same room will play peekabo instead of calling an adult.")]
        [Tunable]
        private static float kPeekabooChanceToPlayInsteadOfGrownupInteraction = 70f;
        /// <summary>
        /// ToddlerPeekABoo compares sim minutes elapsed since the last relationship update against
        /// this value on every loop callback.
        /// </summary>
        [TunableComment("Peekaboo. Number of sim minutes between LTR updates between the two sims.")]
        [Tunable]
        private static float kPeekabooSimMinutesBetweenLTRUpdates = 5f;
        /// <summary>
        /// This is added each time the peekaboo interval elapses, so a longer game gives repeated
        /// increases instead of a single one.
        /// </summary>
        [TunableComment("Peekaboo.  The amount of LTR liking increase between the two sims each time that it increases.")]
        [Tunable]
        private static float kPeekabooLTRLikingDelta = 5f;

        /// <summary>
        /// CanUseAutonomously enforces this cooldown, counted from the time MarkAsAutonomusUse
        /// stored on the last autonomous run. It gates only autonomous requests.
        /// </summary>
        [Tunable, TunableComment("Time before autonomy can trigger it again, in sim minutes")]
        private static float kAutonomousCooldownTime = 10f;

        /// <summary>
        /// This is the period of the repeating alarm that runs DoFakeBabyAutonomy.
        /// </summary>
        [Tunable, TunableComment("Time to do fake autonomy checks for baby, in sim minutes")]
        private static float kFakeBabyAutonomyRefresh = 10f;

        /// <summary>
        /// PeekABooLoopDelegate compares this value against loopData.mLifeTime and requests a final
        /// exit once it is exceeded.
        /// </summary>
        [TunableComment("Duration of peekaboo game in minutes.")]
        [Tunable]
        private static float kPeekabooDuration = 60f;

        /// <summary>
        /// This flag gates every request in Test and Run. It also decides whether this monitor
        /// counts in IsAnotherMonitorOn and whether it lights up and contributes responders in
        /// FindBestSimOnLot. TogglePower flips it.
        /// </summary>
        private bool mPowerOn = true;

   #region Toddler peek a boo
        /// <summary>
        /// A social between two toddlers that SocialNeeds queues in place of calling an adult. The
        /// two toddlers animate together while relationship liking rises at fixed intervals.
        /// </summary>
        public class ToddlerPeekABoo : SocialInteraction
        {
            /// <summary>
            /// This holds the time of the last liking increase. Run sets it just before the loop
            /// starts, so the first increase comes one full interval after play begins.
            /// </summary>
            private DateAndTime mLastLTRUpdateDateAndTime = DateAndTime.Invalid;

            /// <summary>
            /// SocialNeeds uses this shared definition to create the peekaboo instance.
            /// </summary>
            public static readonly Definition Singleton = new Definition();

            /// <summary>
            /// The child helper decides first how to start. A Successful or Failure result ends Run
            /// at once with that outcome. Any other result falls through to run the full animated
            /// loop here.
            /// </summary>
            protected override bool Run()
            {
                ChildUtils.Return returnResult = ChildUtils.StartInteractionWithChildOnFloor(this, "PlayPeekAboo");
                switch (returnResult)
                {
                    case ChildUtils.Return.Successful:
                        return true;
                    case ChildUtils.Return.Failure:
                        return false;
                    default:
                        // From this point the interaction owns the state machine and commodity
                        // updates, and it releases them in reverse order after the loop.
                        StandardEntry();
                        EnterStateMachine("BabyMonitor_store", "Enter", "x", "y");
                        AnimateJoinSims("Play");
                        // Resetting here means time spent routing or waiting before the loop does
                        // not count toward the first liking increase.
                        mLastLTRUpdateDateAndTime = SimClock.CurrentTime();
                        BeginCommodityUpdates();
                        // DoLoop calls PeekABooLoopDelegate repeatedly until an exit reason is
                        // added. Its return value decides both the commodity outcome and the value
                        // Run returns.
                        bool succeeded = DoLoop(ExitReason.Default, PeekABooLoopDelegate, mCurrentStateMachine);
                        AnimateSim("Exit");
                        // The linked partner's interaction is finished before commodity updates
                        // end and the synchronisation wait, so both sims leave the shared
                        // animation together.
                        FinishLinkedInteraction(true);
                        EndCommodityUpdates(succeeded);
                        StandardExit();
                        WaitForSyncComplete();
                        return succeeded;
                }
            }

            /// <summary>
            /// This runs on each loop tick. With the defaults, liking rises by 5 whenever at least
            /// 5 sim minutes have passed since the previous increase. A tick arriving 7 minutes
            /// later still adds only one increase and restarts the count from that moment.
            /// </summary>
            private void PeekABooLoopDelegate(StateMachineClient smc, LoopData loopData)
            {
                float simMinutesSinceLastLTRUpdate = SimClock.ElapsedTime(TimeUnit.Minutes, mLastLTRUpdateDateAndTime);
                if (simMinutesSinceLastLTRUpdate >= kPeekabooSimMinutesBetweenLTRUpdates)
                {
                    mLastLTRUpdateDateAndTime = SimClock.CurrentTime();
                    ChildUtils.UpdateRelationshipWithChild(Actor, Target as Sim, kPeekabooLTRLikingDelta);
                }

                // FinalExitStatement is what makes DoLoop return, so the game ends once the loop's
                // lifetime passes kPeekabooDuration.
                if (loopData.mLifeTime > kPeekabooDuration)
                    Actor.AddExitReason(ExitReason.FinalExitStatement);
            }

            public class Definition : SocialInteractionDefinition<ToddlerPeekABoo>
            {
                /// <summary>
                /// The pair must first pass the shared on-floor child test, and the target must
                /// also be a toddler.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!ChildUtils.TestInteractionWithChildOnFloor(actor, target, autonomous))
                        return false;
                    return target.SimDescription.Toddler;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The name comes from the children's string table, not from this object's key
                    // built in sLocalizationKey.
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Children:PlayPeekAboo", actor, target);
                }
            }
        }
   #endregion

        /// <summary>
        /// This prefixes the key with sLocalizationKey and a colon, so "FeedMe" resolves as
        /// "Store/Objects/BabyMonitor:FeedMe".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }


   #region Interactions
        #region Normal Objct Way

        #region Base interactions
        /// <summary>
        /// This is the shared flow for the monitor interactions a child runs directly. Run does the
        /// checks, the look-at, the thought balloon and the reaction, then hands off to the
        /// subclass's DoMonitorAction.
        /// </summary>
        private abstract class MonitorInteractionBase : Interaction<Sim, BabyMonitor>
        {
            /// <summary>
            /// Subclasses pick a responder with FindBestSimOnLot and queue a care interaction on
            /// that responder. Actor is the calling child here.
            /// </summary>
            protected abstract void DoMonitorAction();

            protected override bool Run()
            {
                // Toddlers must reach the monitor first. A failed route, or a monitor already in
                // use, ends the interaction before any effects play.
                if ((Actor.SimDescription.Toddler))
                {
                    if ( ! Actor.RouteToObjectRadiusAndCheckInUse(Target, kRoutingDistance))
                        return false;
                }
                // These checks repeat in Run because routing takes time, and the room or the power
                // state can change after Test passed.
                if (Actor.RoomId != Target.RoomId)
                    return false;
                if (!Target.mPowerOn)
                    return false;

                // The use time is recorded only for autonomous runs, so player-directed use never
                // starts the cooldown.
                if (Autonomous)
                {
                    Target.MarkAsAutonomusUse();
                }

                BeginCommodityUpdates();
                Actor.LookAtManager.SetInteractionLookAt(Target, 90);

                // Shows the monitor's own thumbnail in the child's balloon to signal the call.
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                Actor.ThoughtBalloonManager.ShowBalloon(data);

                Actor.PlayReaction(ReactionTypes.LostPromotion , ReactionSpeed.NormalWithNoIntro);

                // This runs between BeginCommodityUpdates and EndCommodityUpdates, and the caller
                // always reports success afterward whether or not a responder was found.
                DoMonitorAction();

                Actor.LookAtManager.ClearInteractionLookAt();
                EndCommodityUpdates(true);
                return true;
            }

            /// <summary>
            /// The base test shared by every monitor interaction a child runs. Subclass definitions
            /// call it first and then add their own conditions.
            /// </summary>
            public class MonitorDefinitionBase<T> : InteractionDefinition<Sim, BabyMonitor, T> where T : MonitorInteractionBase, new()
            {
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The cooldown applies only to autonomous attempts. A player can still queue
                    // the interaction while it is cooling down.
                    if (isAutonomous && !target.CanUseAutonomously())
                        return false;

                    if (target.Charred)
                        return false;

                    if (!target.mPowerOn)
                        return false;

                    // Children and older are rejected, so only babies and toddlers can run these
                    // interactions.
                    if (a.SimDescription.ChildOrAbove)
                        return false;

                    // A lone or isolated monitor has no one to relay to. In that case the option
                    // greys out with the NoOtherMonitors tooltip instead of being hidden.
                    if (!target.IsAnotherMonitorOn())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyMonitor.LocalizeString(a.IsFemale, "NoOtherMonitors", new object[]{a}));
                        return false;
                    }
                    return true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the lot holds at least two monitors and some monitor other than
        /// this one is powered. For example, with two monitors where the other one is off, the
        /// result is false.
        /// </summary>
        protected bool IsAnotherMonitorOn()
        {
            BabyMonitor[] mons = LotCurrent.GetObjects<BabyMonitor>();
            if (mons.Length > 1)
            {
                for (int i = 0; i < mons.Length; ++i)
                    if ((mons[i] != this) && (mons[i].mPowerOn))
                    {
                        return true;
                    }
            }
            return false;
        }

        #region Social needs
        /// <summary>
        /// A toddler caller may be paired for peekaboo with another toddler in its room. Otherwise
        /// an adult is found and given the best social toward the child, or a toss-in-air
        /// interaction as the fallback.
        /// </summary>
        private sealed class SocialNeeds : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim toddler = Target.FindNearbyToddler(Actor);
                // All three conditions must hold together: a nearby toddler exists, the caller is
                // a toddler, and the random chance succeeds.
                if ((toddler != null) && Actor.SimDescription.Toddler && RandomUtil.RandomChance(kPeekabooChanceToPlayInsteadOfGrownupInteraction))
                {
                    // The peekaboo instance is created with the nearby toddler as target and the
                    // caller as actor. It goes onto the caller's own queue, and returning skips
                    // the adult search entirely.
                    InteractionInstance newInter = ToddlerPeekABoo.Singleton.CreateInstance(toddler, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    if (newInter != null)
                    {
                        Actor.InteractionQueue.AddNext(newInter);
                        return;
                    }
                }
                // If peekaboo could not be created, control falls through to the adult path. This
                // call also starts the speaker effects and sounds on every powered monitor.
                Sim normalToSim = Target.FindBestSimOnLot(Actor, FeedbackEffects.Play);
                if (normalToSim != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(normalToSim, Actor, kAnswerCallRelationLTRChange);

                    // The responder's autonomy chooses a social aimed at the child. It uses
                    // AddNextIfPossible, so it may not be placed if the queue refuses it.
                    InteractionInstance newInter = normalToSim.Autonomy.FindBestSocial(Actor);
                    if (newInter != null)
                    {
                        normalToSim.InteractionQueue.AddNextIfPossible(newInter);
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                        normalToSim.ThoughtBalloonManager.ShowBalloon(data);
                    }
                    else
                    {
                        // When autonomy finds no social, the toss-in-air definition is looked up
                        // among the child's own interactions by its full type name.
                        Predicate<InteractionObjectPair> predicate = TossInAirSearcher;
                        InteractionObjectPair iop = Actor.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            // The instance targets the pair's object and runs with the responder
                            // as actor, keeping this interaction's priority and autonomy flags.
                            newInter = iop.InteractionDefinition.CreateInstance(iop.Target, normalToSim, GetPriority(), Autonomous, CancellableByPlayer);
                            if (newInter != null)
                            {
                                normalToSim.InteractionQueue.AddNext(newInter);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Matches by exact runtime type name, so only that one nested definition class
            /// qualifies.
            /// </summary>
            private bool TossInAirSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.TossInAir+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<SocialNeeds>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return BabyMonitor.LocalizeString(a.IsFemale, "SatisfyNeeds", new object[0]);
                }
            }

        }
        #endregion

        #region Teach to Talk
        /// <summary>
        /// This picks a responder and queues either teach-to-talk or chat on them, depending on
        /// whether the toddler can already talk.
        /// </summary>
        private sealed class TeachTalking : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim best = Target.FindBestSimOnLot(Actor, FeedbackEffects.Talk);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, Actor, kAnswerCallRelationLTRChange);

                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);
                    // A toddler who cannot yet talk gets the teaching interaction. One who can
                    // gets a chat from the same responder instead.
                    if (!ChildUtils.ToddlerCanTalk(Actor))
                    {
                        Predicate<InteractionObjectPair> predicate = LearnToTalkSearcher;
                        InteractionObjectPair iop = Actor.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), Autonomous, CancellableByPlayer);
                            if (newInter != null)
                            {
                                best.InteractionQueue.AddNext(newInter);
                            }
                        }
                    }
                    else
                    {
                        // Both branches look up the interaction among the child's interactions and
                        // put it at the front of the responder's queue.
                        Predicate<InteractionObjectPair> predicate = ChatSearcher;
                        InteractionObjectPair iop = Actor.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), Autonomous, CancellableByPlayer);
                            if (newInter != null)
                            {
                                best.InteractionQueue.AddNext(newInter);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// These match by exact type name, like the other searchers.
            /// </summary>
            private bool LearnToTalkSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.TeachToTalk+Definition")
                {
                    return true;
                }
                return false;
            }
            private bool ChatSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.Chat+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<TeachTalking>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return BabyMonitor.LocalizeString(a.IsFemale, "TalkWithMe", new object[0]);
                }

                /// <summary>
                /// Adds a toddler-only condition on top of the base test, which would otherwise
                /// also admit babies.
                /// </summary>
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        if (a.SimDescription.Toddler)
                            return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Change Diaper
        /// <summary>
        /// The responder is asked to run the change-diaper interaction found on the child.
        /// </summary>
        private sealed class ChangeDiaper : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim best = Target.FindBestSimOnLot(Actor, FeedbackEffects.Change);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, Actor, kAnswerCallRelationLTRChange);

                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);


                    // If the child offers no such interaction, or creating it fails, the responder
                    // still keeps the relationship bump and the balloon.
                    Predicate<InteractionObjectPair> predicate = ChangeDiaperSearcher;
                    InteractionObjectPair iop = Actor.Interactions.Find(predicate);
                    if (iop != null)
                    {
                        InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), Autonomous, CancellableByPlayer);
                        if (newInter != null)
                        {
                            best.InteractionQueue.AddNext(newInter);
                        }
                    }
                }
            }

            private bool ChangeDiaperSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.ChangeDiaper+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<ChangeDiaper>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "ChangeMe", new object[0]);
                }

                /// <summary>
                /// On this path only a toddler with the NeedsChange buff qualifies. Babies use
                /// BurritoChangeDiaper instead.
                /// </summary>
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        if ( (a.SimDescription.Toddler) &&
                             ( 
                                (a.BuffManager.HasElement(BuffNames.NeedsChange))
                              )
                           )
                            return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Teach to walk
        /// <summary>
        /// The responder is given the teach-to-walk interaction from the child.
        /// </summary>
        private sealed class TeachWalking : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim best = Target.FindBestSimOnLot(Actor, FeedbackEffects.Walk);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, Actor, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);


                    Predicate<InteractionObjectPair> predicate = LearnToWalkSearcher;
                    InteractionObjectPair iop = Actor.Interactions.Find(predicate);
                    if (iop != null)
                    {
                        InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), Autonomous, CancellableByPlayer);
                        if (newInter != null)
                        {
                            best.InteractionQueue.AddNext(newInter);
                        }
                    }
                }
            }

            private bool LearnToWalkSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.TeachToWalk+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<TeachWalking>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "WalkWithMe", new object[0]);
                }

                /// <summary>
                /// Available only to toddlers who cannot walk yet, so it disappears once walking is
                /// learned.
                /// </summary>
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        if ((a.SimDescription.Toddler) && !(ChildUtils.ToddlerCanWalk(a)))
                            return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Rock me
        /// <summary>
        /// This queues the responder to rock the child in a rocking chair chosen anywhere on the
        /// lot.
        /// </summary>
        private sealed class RockMe : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim best = Target.FindBestSimOnLot(Actor, FeedbackEffects.Rock);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, Actor, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);


                    // The chair is picked at random on each call, so it may differ from the one
                    // Test found.
                    RockingChair rockMe = Target.FindRockingChairOnLot();
                    if (rockMe != null)
                    {
                        Predicate<InteractionObjectPair> predicate = RockWithSearcher;
                        InteractionObjectPair iop = rockMe.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            // The rocking interaction is created as non-autonomous, whatever the
                            // caller's autonomy flag is.
                            InteractionInstance inter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), false, CancellableByPlayer);
                            if (inter != null)
                            {
                                // The child is passed to the rocking interaction through
                                // SelectedObjects, and a list is created if the instance has none.
                                if (inter.SelectedObjects == null)
                                    inter.SelectedObjects = new List<object>();
                                inter.SelectedObjects.Add(Actor);
                                best.InteractionQueue.AddNext(inter);
                                // A posture proxy with the child as target follows the rocking
                                // interaction. The helper sets posture preconditions on it for
                                // sitting and for rocking in a rocking chair.
                                inter = PostureTransitionProxyInteraction.Singleton.CreateInstance(Actor, best, GetPriority(), Autonomous, CancellableByPlayer);
                                ChildUtils.SetPosturePrecondition(inter, CommodityKind.Sitting, CommodityKind.RockingInRockingChair);
                                // The proxy is pushed as a continuation of the rocking interaction
                                // queued just above, rather than as a separate queue entry.
                                best.InteractionQueue.PushAsContinuation(inter, false);
                            }
                        }
                    }
                }
            }

            private bool RockWithSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.Objects.Seating.RockingChair+RockWith+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<RockMe>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "RockMe", new object[0]);
                }

                /// <summary>
                /// This greys out with the NoRockingChairsInRoom tooltip whenever the lot has no
                /// rocking chair. The search covers the whole lot.
                /// </summary>
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        if ((target.FindRockingChairOnLot() != null))
                            return true;
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyMonitor.LocalizeString(a.IsFemale, "NoRockingChairsInRoom", new object[] { a }));
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Feed me
        /// <summary>
        /// The feeding interaction depends on the child's age: a bottle for a baby, feeding on the
        /// floor for a toddler.
        /// </summary>
        private sealed class FeedMe : MonitorInteractionBase
        {
            protected override void DoMonitorAction()
            {
                Sim best = Target.FindBestSimOnLot(Actor, FeedbackEffects.Feed);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, Actor, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);

                    InteractionObjectPair iop = null;
                    // For any other age iop stays null and nothing is queued. The relationship
                    // bump and the balloon have already happened by then.
                    if (Actor.SimDescription.Age == CASAgeGenderFlags.Baby)
                    {
                        Predicate<InteractionObjectPair> predicate = GiveBottleSearcher;
                        iop = Actor.Interactions.Find(predicate);
                    }
                    else if (Actor.SimDescription.Age == CASAgeGenderFlags.Toddler)
                    {
                        Predicate<InteractionObjectPair> predicate = FeedOnFloorSearcher;
                        iop = Actor.Interactions.Find(predicate);
                    }
                    if (iop != null)
                    {
                        InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), Autonomous, CancellableByPlayer);
                        if (newInter != null)
                        {
                            best.InteractionQueue.AddNext(newInter);
                        }
                    }
                }
            }

            private bool GiveBottleSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.GiveBottle+Definition")
                {
                    return true;
                }
                return false;
            }

            private bool FeedOnFloorSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.FeedOnFloor+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : MonitorDefinitionBase<FeedMe>
            {
                protected override string GetInteractionName(Sim a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "FeedMe", new object[0]);
                }

                /// <summary>
                /// Adds nothing to the base test, so any powered baby or toddler request qualifies.
                /// </summary>
                protected override bool Test(Sim a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        #endregion
        #endregion

        #region BurritoNanny Way


        #region Base interactions
        /// <summary>
        /// These are immediate, actorless versions for babies. The baby comes from the monitor
        /// rather than from the interaction's actor, so alarm-driven fake autonomy and the selected
        /// sim share one code path.
        /// </summary>
        private abstract class BurritoMonitorInteractionBase : ImmediateInteraction<IActor, BabyMonitor>
        {
            protected abstract void DoMonitorAction(Sim baby);

            protected override bool Run()
            {
                // The stored baby takes precedence. The selected sim is used only when no alarm
                // pick is pending.
                Sim baby = Target.mFakeAutonomyBaby;
                if (baby == null)
                    baby = PlumbBob.SelectedActor;
                // The stored baby is cleared before anything else runs, so each alarm pick is used
                // once. A later run falls back to the selected sim.
                Target.mFakeAutonomyBaby = null;
                // If there is no baby and no selected sim, the interaction ends without touching
                // commodities or effects.
                if (baby == null)
                    return false;

                BeginCommodityUpdates();
                baby.LookAtManager.SetInteractionLookAt(Target, 90);

                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                baby.ThoughtBalloonManager.ShowBalloon(data);

                DoMonitorAction(baby);

                baby.LookAtManager.ClearInteractionLookAt();
                EndCommodityUpdates(true);

                return true;
            }

            public class BurritoMonitorDefinitionBase<T> : ActorlessInteractionDefinition<IActor, BabyMonitor, T> where T : BurritoMonitorInteractionBase, new()
            {
                /// <summary>
                /// This test resolves the baby the same way Run does but leaves mFakeAutonomyBaby
                /// set, so the later Run still sees the same baby.
                /// </summary>
                protected override bool Test(IActor a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Charred)
                        return false;
                    if (!(target.mPowerOn))
                        return false;

                    Sim baby = target.mFakeAutonomyBaby;
                    if (baby == null)
                        baby = PlumbBob.SelectedActor;
                    if (baby == null)
                        return false;

                    // Toddlers and older are rejected, so these interactions serve babies only.
                    if (baby.SimDescription.ToddlerOrAbove)
                        return false;
                    // The room check is made against the resolved baby, because the actor of an
                    // actorless interaction is not the child.
                    if (baby.RoomId != target.RoomId)
                        return false;
                    if (!target.IsAnotherMonitorOn())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyMonitor.LocalizeString(baby.IsFemale, "NoOtherMonitors", new object[] { baby }));
                        return false;
                    }
                    // A sleeping baby greys these options out with the BabyIsSleeping tooltip.
                    if (baby.IsSleeping)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyMonitor.LocalizeString(baby.IsFemale, "BabyIsSleeping", new object[] { baby }));
                        return false;
                    }
                    return true;
                }
            }
        }
        #endregion

        #region Social needs
        /// <summary>
        /// This mirrors SocialNeeds for babies, without the peekaboo branch.
        /// </summary>
        private sealed class BurritoSocialNeeds : BurritoMonitorInteractionBase
        {
            protected override void DoMonitorAction(Sim baby)
            {
                // Run already ensures the baby is not null, so this is a guard for any other
                // caller.
                if (baby == null)
                    return;

                Sim normalToSim = Target.FindBestSimOnLot(baby, FeedbackEffects.Play);
                if (normalToSim != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(normalToSim, baby, kAnswerCallRelationLTRChange);

                    InteractionInstance newInter = normalToSim.Autonomy.FindBestSocial(baby);
                    if (newInter != null)
                    {
                        normalToSim.InteractionQueue.AddNextIfPossible(newInter);
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                        normalToSim.ThoughtBalloonManager.ShowBalloon(data);
                    }
                    else
                    {
                        Predicate<InteractionObjectPair> predicate = TossInAirSearcher;
                        InteractionObjectPair iop = baby.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            // Baby-path requests are queued at PriorityHigh and cannot be
                            // cancelled by the player.
                            newInter = iop.InteractionDefinition.CreateInstance(iop.Target, normalToSim, PriorityHigh, Autonomous, false);
                            if (newInter != null)
                            {
                                normalToSim.InteractionQueue.AddNext(newInter);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Despite the method name, the type name matched here is the Snuggle definition, so
            /// Snuggle is the fallback for babies.
            /// </summary>
            private bool TossInAirSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.Snuggle+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : BurritoMonitorDefinitionBase<BurritoSocialNeeds>
            {
                protected override string GetInteractionName(IActor a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return BabyMonitor.LocalizeString(a.IsFemale, "SatisfyNeeds", new object[0]);
                }
            }

        }
        #endregion

        #region Change Diaper
        /// <summary>
        /// The baby version of diaper changing. DoFakeBabyAutonomy also sends hungry babies here.
        /// </summary>
        private sealed class BurritoChangeDiaper : BurritoMonitorInteractionBase
        {
            protected override void DoMonitorAction(Sim baby)
            {
                if (baby == null)
                    return;

                Sim normalToSim = Target.FindBestSimOnLot(baby, FeedbackEffects.Change);
                if (normalToSim != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(normalToSim, baby, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    normalToSim.ThoughtBalloonManager.ShowBalloon(data);


                    Predicate<InteractionObjectPair> predicate = ChangeDiaperSearcher;
                    InteractionObjectPair iop = baby.Interactions.Find(predicate);
                    if (iop != null)
                    {
                        InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, normalToSim, PriorityHigh, Autonomous, false);
                        if (newInter != null)
                        {
                            normalToSim.InteractionQueue.AddNext(newInter);
                        }
                    }
                }
            }

            private bool ChangeDiaperSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.ChangeDiaper+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : BurritoMonitorDefinitionBase<BurritoChangeDiaper>
            {
                protected override string GetInteractionName(IActor a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "ChangeMe", new object[0]);
                }

                /// <summary>
                /// This passes for a baby with the NeedsChange buff, or for a baby crying because
                /// of hunger or a dirty diaper. With a fake-autonomy pick, that matches the causes
                /// DoFakeBabyAutonomy routes to this interaction.
                /// </summary>
                protected override bool Test(IActor a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        Sim baby = target.mFakeAutonomyBaby;
                        if (baby == null)
                            baby = PlumbBob.SelectedActor;
                        if (baby == null)
                            return false;

                        if (baby.BuffManager.HasElement(BuffNames.NeedsChange))
                            return true;

                        // The crying causes are flags, so each cause is tested with its own mask.
                        IdleManager.CryingReasons reasons = baby.IdleManager.cryingCauses;
                        if ( ((reasons & IdleManager.CryingReasons.Hungry) != 0) || ((reasons & IdleManager.CryingReasons.DiaperNeedsChange) != 0) )
                            return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region Rock me
        /// <summary>
        /// The baby version of RockMe. It follows the same steps, with the resolved baby standing
        /// in for the actor.
        /// </summary>
        private sealed class BurritoRockMe : BurritoMonitorInteractionBase
        {
            protected override void DoMonitorAction(Sim baby)
            {
                if (baby == null)
                    return;

                Sim best = Target.FindBestSimOnLot(baby, FeedbackEffects.Rock);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, baby, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);


                    RockingChair rockMe = Target.FindRockingChairOnLot();
                    if (rockMe != null)
                    {
                        Predicate<InteractionObjectPair> predicate = RockWithSearcher;
                        InteractionObjectPair iop = rockMe.Interactions.Find(predicate);
                        if (iop != null)
                        {
                            // Unlike the other baby actions, this keeps the interaction's own
                            // priority and cancel setting for the rocking and proxy instances.
                            InteractionInstance inter = iop.InteractionDefinition.CreateInstance(iop.Target, best, GetPriority(), false, CancellableByPlayer);
                            if (inter != null)
                            {
                                if (inter.SelectedObjects == null)
                                    inter.SelectedObjects = new List<object>();
                                inter.SelectedObjects.Add(baby);
                                best.InteractionQueue.AddNext(inter);
                                inter = PostureTransitionProxyInteraction.Singleton.CreateInstance(baby, best, GetPriority(), Autonomous, CancellableByPlayer);
                                ChildUtils.SetPosturePrecondition(inter, CommodityKind.Sitting, CommodityKind.RockingInRockingChair);
                                best.InteractionQueue.PushAsContinuation(inter, false);
                            }
                        }
                    }
                }
            }

            private bool RockWithSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.Objects.Seating.RockingChair+RockWith+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : BurritoMonitorDefinitionBase<BurritoRockMe>
            {
                protected override string GetInteractionName(IActor a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "RockMe", new object[0]);
                }

                /// <summary>
                /// The baby is resolved before the base test so the missing-chair tooltip can use
                /// the baby's gender.
                /// </summary>
                protected override bool Test(IActor a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim baby = target.mFakeAutonomyBaby;
                    if (baby == null)
                        baby = PlumbBob.SelectedActor;
                    if (baby == null)
                        return false;

                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        if ((target.FindRockingChairOnLot() != null))
                            return true;
                        // The tooltip's gender comes from the baby, while the interaction's actor
                        // is passed as its token.
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyMonitor.LocalizeString(baby.IsFemale, "NoRockingChairsInRoom", new object[] { a }));
                    }
                    return false;
                }


            }
        }
        #endregion

        #region Feed me
        /// <summary>
        /// The baby version of FeedMe, with age deciding between the bottle and floor feeding.
        /// </summary>
        private sealed class BurritoFeedMe : BurritoMonitorInteractionBase
        {
            protected override void DoMonitorAction(Sim baby)
            {
                if (baby == null)
                    return;

                Sim best = Target.FindBestSimOnLot(baby, FeedbackEffects.Feed);
                if (best != null)
                {
                    ChildUtils.UpdateRelationshipWithChild(best, baby, kAnswerCallRelationLTRChange);
                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    best.ThoughtBalloonManager.ShowBalloon(data);

                    InteractionObjectPair iop = null;
                    // For babies the age check always selects the bottle. The toddler branch is
                    // kept so both versions share the same selection code.
                    if (baby.SimDescription.Age == CASAgeGenderFlags.Baby)
                    {
                        Predicate<InteractionObjectPair> predicate = GiveBottleSearcher;
                        iop = baby.Interactions.Find(predicate);
                    }
                    else if (baby.SimDescription.Age == CASAgeGenderFlags.Toddler)
                    {
                        Predicate<InteractionObjectPair> predicate = FeedOnFloorSearcher;
                        iop = baby.Interactions.Find(predicate);
                    }
                    if (iop != null)
                    {
                        // The feeding interaction is queued at PriorityHigh and cannot be
                        // cancelled by the player, the same as the other baby actions.
                        InteractionInstance newInter = iop.InteractionDefinition.CreateInstance(iop.Target, best, PriorityHigh , Autonomous, false);
                        if (newInter != null)
                        {
                            best.InteractionQueue.AddNext(newInter);
                        }
                    }
                }
            }

            private bool GiveBottleSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.GiveBottle+Definition")
                {
                    return true;
                }
                return false;
            }

            private bool FeedOnFloorSearcher(InteractionObjectPair iop)
            {
                if (iop.InteractionDefinition.GetType().ToString() == "Sims3.Gameplay.ActorSystems.Children.FeedOnFloor+Definition")
                {
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : BurritoMonitorDefinitionBase<BurritoFeedMe>
            {
                protected override string GetInteractionName(IActor a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "FeedMe", new object[0]);
                }

                protected override bool Test(IActor a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        #region POwer
        /// <summary>
        /// Switches power immediately and updates the model to match.
        /// </summary>
        private sealed class TogglePower : ImmediateInteraction<IActor, BabyMonitor>
        {
            protected override bool Run()
            {
                // Turning the monitor off blocks every request made on it, and it also stops this
                // monitor from counting as another monitor in IsAnotherMonitorOn.
                Target.mPowerOn = !(Target.mPowerOn);
                Target.UpdatePowerState();
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, BabyMonitor, TogglePower>
            {
                /// <summary>
                /// The menu name shows the action a click would take: PowerOff while the monitor is
                /// on, PowerOn while it is off.
                /// </summary>
                protected override string GetInteractionName(IActor a, BabyMonitor target, InteractionObjectPair interaction)
                {
                    if (target.mPowerOn)
                        return LocalizeString(a.IsFemale, "PowerOff", new object[0]);
                    return LocalizeString(a.IsFemale, "PowerOn", new object[0]);
                }

                /// <summary>
                /// This test has no conditions, so a charred monitor can still be switched.
                /// </summary>
                protected override bool Test(IActor a, BabyMonitor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
        #endregion


    #endregion


        #endregion



        // ### Sound and Visual Effects ###

        // AUDIO
        private ObjectSound mSoundHandle;
        /// <summary>
        /// The index is a FeedbackEffects value. The Change and Feed slots use the crying clip, and
        /// the others use the regular speaking clip.
        /// </summary>
        private String[] kSfxBabyStrings =      {   "mon_speak_reg_baby",
                                                    "mon_speak_reg_baby",
                                                    "mon_speak_cry_baby",
                                                    "mon_speak_reg_baby",
                                                    "mon_speak_reg_baby",
                                                    "mon_speak_cry_baby"};

        /// <summary>
        /// These are the toddler counterparts of the baby clips, in the same enum order.
        /// </summary>
        private String[] kSfxToddlerStrings =   {   "mon_speak_reg_toddler",
                                                    "mon_speak_reg_toddler",
                                                    "mon_speak_cry_toddler",
                                                    "mon_speak_reg_toddler",
                                                    "mon_speak_reg_toddler",
                                                    "mon_speak_cry_toddler"};

        // VISUAL
        private VisualEffect mSpeakerEffect;
        /// <summary>
        /// There is one speaker effect per FeedbackEffects value, in enum order.
        /// </summary>
        private String[] kVfxStrings = {    "store_babyMonitorPlay",
                                            "store_babyMonitorTalk",
                                            "store_babyMonitorChange",
                                            "store_babyMonitorWalk",
                                            "store_babyMonitorRock",
                                            "store_babyMonitorFeed"};

      #region Behaviors

        /// <summary>
        /// The handle guard stops OnCreation and AddToWorld from each adding an alarm. Only one
        /// repeating scan runs per monitor.
        /// </summary>
        public override void OnCreation()
        {
            if (mBabyFakeAutonomyAlarm == AlarmHandle.kInvalidHandle)
            {
                mBabyFakeAutonomyAlarm = this.AddAlarmRepeating(kFakeBabyAutonomyRefresh, TimeUnit.Minutes, DoFakeBabyAutonomy, this.ToString(), AlarmType.DeleteOnReset);
            }
            base.OnCreation();
        }

        /// <summary>
        /// Registers all six child monitor interactions, the power toggle and the four baby
        /// interactions. It then sets the model state from mPowerOn, so a monitor that starts off
        /// shows the "off" geometry.
        /// </summary>
        public override void OnStartup()
        {
            this.AddInteraction(Objects.BabyMonitor.SocialNeeds.Singleton);
            this.AddInteraction(Objects.BabyMonitor.TeachWalking.Singleton);
            this.AddInteraction(Objects.BabyMonitor.TeachTalking.Singleton);
            this.AddInteraction(Objects.BabyMonitor.ChangeDiaper.Singleton);
            this.AddInteraction(Objects.BabyMonitor.FeedMe.Singleton);
            this.AddInteraction(Objects.BabyMonitor.RockMe.Singleton);
            this.AddInteraction(Objects.BabyMonitor.TogglePower.Singleton);

            this.AddInteraction(Objects.BabyMonitor.BurritoSocialNeeds.Singleton);
            this.AddInteraction(Objects.BabyMonitor.BurritoChangeDiaper.Singleton);
            this.AddInteraction(Objects.BabyMonitor.BurritoFeedMe.Singleton);
            this.AddInteraction(Objects.BabyMonitor.BurritoRockMe.Singleton);

            UpdatePowerState();
        }

        /// <summary>
        /// The alarm is removed and the handle reset so a later dispose or removal does not try to
        /// remove it again.
        /// </summary>
        public override void Dispose()
        {
            Cleanup();
                        
            if (mBabyFakeAutonomyAlarm != AlarmHandle.kInvalidHandle)
            {
                this.RemoveAlarm(mBabyFakeAutonomyAlarm);
                mBabyFakeAutonomyAlarm = AlarmHandle.kInvalidHandle;
            }

            base.Dispose();
        }

        public void Cleanup()
        {
            // nothing was done really, so the cleanup is pretty simple
        }

        /// <summary>
        /// Base reset runs first, then the local cleanup, which currently does no work.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            Cleanup();
        }

        /// <summary>
        /// Restores the scan when the object returns to the world after RemoveFromWorld cleared the
        /// handle.
        /// </summary>
        public override void AddToWorld()
        {
            if (mBabyFakeAutonomyAlarm == AlarmHandle.kInvalidHandle)
            {
                mBabyFakeAutonomyAlarm = this.AddAlarmRepeating(kFakeBabyAutonomyRefresh, TimeUnit.Minutes, DoFakeBabyAutonomy, this.ToString(), AlarmType.DeleteOnReset);
            }
            base.AddToWorld();
        }

        /// <summary>
        /// Stops fake-autonomy scans while the monitor is out of the world, for example while it is
        /// being carried or held in inventory.
        /// </summary>
        public override void RemoveFromWorld()
        {
            if (mBabyFakeAutonomyAlarm != AlarmHandle.kInvalidHandle)
            {
                this.RemoveAlarm(mBabyFakeAutonomyAlarm);
                mBabyFakeAutonomyAlarm = AlarmHandle.kInvalidHandle;
            }
            base.RemoveFromWorld();
        }

        /// <summary>
        /// Plays the clip for the effect kind, chosen from the baby or toddler table by the
        /// caller's age. FindBestSimOnLot calls it on each powered monitor.
        /// </summary>
        private void StartPlayAudio(FeedbackEffects effectId, bool isBaby)
        {
            String soundStr = isBaby ? kSfxBabyStrings[(int)effectId] : kSfxToddlerStrings[(int)effectId];
            // Only one sound is kept per monitor, so any clip still playing is disposed before the
            // new one starts.
            StopPlayAudio();
            mSoundHandle = new ObjectSound(this.ObjectId, soundStr);
            mSoundHandle.Start();
        }

        /// <summary>
        /// Disposes and forgets the current sound handle; it is safe to call when nothing is
        /// playing.
        /// </summary>
        private void StopPlayAudio()
        {
            if (mSoundHandle != null)
            {
                mSoundHandle.Dispose();
                mSoundHandle = null;
            }
        }

      #region Autonomous Baby only

        /// <summary>
        /// The baby chosen by the last alarm scan. The next baby-path Run reads it and clears it.
        /// </summary>
        private Sim mFakeAutonomyBaby;
        /// <summary>
        /// Invalid means the monitor has never been used autonomously, and CanUseAutonomously
        /// treats that as ready.
        /// </summary>
        private DateAndTime mTimeOfLastAutonomyUse = DateAndTime.Invalid;
        /// <summary>
        /// kInvalidHandle marks that no scan alarm is currently registered for this monitor.
        /// </summary>
        private AlarmHandle mBabyFakeAutonomyAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Alarm callback that stands in for autonomy on crying babies in the monitor's room. It
        /// queues at most one baby interaction per tick.
        /// </summary>
        protected void DoFakeBabyAutonomy()
        {
            // The scan is skipped entirely when the autonomy restriction level is at or below the
            // socials-only level.
            if (AutonomyRestrictions.GetLevel() <= AutonomyRestrictionLevel.LimitedToSocialsLevel)
                return;

          {
            // look for the crying sims
            IEnumerable<Sim> allLotSims = LotCurrent.GetSims();
            foreach (Sim theSim in allLotSims)
            {
                // A baby qualifies only when it is in this monitor's room, has an empty queue, has
                // autonomy enabled and is crying. The empty-queue check stops a baby that already
                // has work from being given more each tick.
                if (theSim.SimDescription.Baby && (theSim.RoomId == RoomId) && (theSim.InteractionQueue.Count <= 0) && (theSim.Autonomy.AutonomyDisabled == false)
                    && theSim.IdleManager.IsCrying)
                {
                    // The pick is stored before queueing so the interaction's Test and Run resolve
                    // this baby rather than the selected sim.
                    mFakeAutonomyBaby = theSim;
                    IdleManager.CryingReasons reasons = theSim.IdleManager.cryingCauses;
                    // Hunger and diaper both route to BurritoChangeDiaper, while loneliness and
                    // any other crying cause route to BurritoSocialNeeds.
                    if ( ((reasons & IdleManager.CryingReasons.DiaperNeedsChange) != 0) || ((reasons & IdleManager.CryingReasons.Hungry) != 0)  )
                    {
                        // The monitor is the target and the baby is the actor. The HuntingPrey
                        // priority, autonomous and cancellable flags are set for this instance.
                        InteractionInstance myInter = BabyMonitor.BurritoChangeDiaper.Singleton.CreateInstance(this, theSim, new InteractionPriority(InteractionPriorityLevel.HuntingPrey), true, true);
                        theSim.InteractionQueue.AddNext(myInter);
                        break;
                    }
                    else if ( ((reasons & IdleManager.CryingReasons.Lonely) != 0)  )
                    {
                        InteractionInstance myInter = BabyMonitor.BurritoSocialNeeds.Singleton.CreateInstance(this, theSim, new InteractionPriority(InteractionPriorityLevel.HuntingPrey), true, true);
                        theSim.InteractionQueue.AddNext(myInter);
                        break;
                    }
                    else
                    {
                        // Any other crying cause also goes to the social request. Every branch
                        // breaks, so the first qualifying baby in enumeration order is the only
                        // one served.
                        InteractionInstance myInter = BabyMonitor.BurritoSocialNeeds.Singleton.CreateInstance(this, theSim, new InteractionPriority(InteractionPriorityLevel.HuntingPrey), true, true);
                        theSim.InteractionQueue.AddNext(myInter);
                        break;
                    }

                }
            }
          }
        }
      #endregion

        /// <summary>
        /// Maps the flag onto the model's "on" or "off" geometry state. This must be called after
        /// every change to mPowerOn.
        /// </summary>
        protected void UpdatePowerState()
        {
            if (mPowerOn)
                SetGeometryState("on");
            else
                SetGeometryState("off");
        }

        /// <summary>
        /// Replaces any running speaker effect with the one for the given kind, attached to the
        /// monitor's low loudspeaker slot.
        /// </summary>
        private void StartSpeakerFX(FeedbackEffects vfx)
        {
            // The stop clears mSpeakerEffect, so the null check after it always passes and a fresh
            // effect is created on every call.
            StopSpeakerFX();
            if (mSpeakerEffect == null)
            {
                mSpeakerEffect = VisualEffect.Create(kVfxStrings[(int)vfx]);
                mSpeakerEffect.ParentTo(this , Slot.LoudSpeakerLow);
                mSpeakerEffect.Start();
            }
        }
        /// <summary>
        /// Stops and disposes the effect, then drops the reference so the next start creates a new
        /// one.
        /// </summary>
        private void StopSpeakerFX()
        {
            if (mSpeakerEffect != null)
            {
                mSpeakerEffect.Stop();
                mSpeakerEffect.Dispose();
                mSpeakerEffect = null;
            }
        }

      #region Find functions
        /// <summary>
        /// Returns the first toddler in the caller's room, in lot enumeration order, excluding the
        /// caller itself. Returns null when there is none.
        /// </summary>
        protected Sim FindNearbyToddler(Sim actor)
        {
            IEnumerable<Sim> toddlers = LotCurrent.GetSims();
            foreach (Sim s in toddlers)
            {
                if ((s.RoomId == actor.RoomId) && (s != actor) && (s.SimDescription.Toddler))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects candidates from the rooms of all powered monitors, not just this one. Along the
        /// way it starts effects on those monitors and shows a distress balloon to each candidate
        /// not chosen. Returns null when no candidate exists.
        /// </summary>
        protected Sim FindBestSimOnLot(Sim actor, FeedbackEffects vfx)
        {
            IEnumerable<Sim> sims = LotCurrent.GetSims();

            BabyMonitor[] babyMonit = LotCurrent.GetObjects<BabyMonitor>();
            List<Sim> filteredSims = new List<Sim>();

            // Each powered monitor gets the effect and sound for the request, so a call is seen
            // and heard in every monitored room.
            foreach (BabyMonitor monitor in babyMonit)
            {
                if (monitor.mPowerOn)
                {
                    monitor.StartSpeakerFX(vfx);
                    monitor.StartPlayAudio(vfx, actor.SimDescription.Baby);
                    foreach (Sim sim in sims)
                    {
                        // Candidates are sims older than child who are not the caller. The
                        // Contains check keeps a sim listed once even when two powered monitors
                        // share its room.
                        if ((sim.RoomId == monitor.RoomId) && (sim != actor) && (sim.SimDescription.ChildOrBelow == false) && (!filteredSims.Contains(sim)))
                        {
                            filteredSims.Add(sim);
                        }
                    }
                }
            }
            Sim best = null;
            // The balloon uses the monitor thumbnail on the distress axis and is shown to
            // candidates who are passed over.
            ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(GetThumbnailKey());
            data.LowAxis = ThoughtBalloonAxis.kDistress;
            {
                best = null;
                Relationship beltr = null;
                // This records the queue count of the first candidate. A later candidate replaces
                // best when its queue is no longer than that count and its liking for the caller
                // is at least best's.
                int beiq = int.MaxValue;
                foreach (Sim sim in filteredSims)
                {
                    // The first candidate is taken without any comparison, so the result is never
                    // null when the list has entries.
                    if (best == null)
                    {
                        best = sim;
                        beltr = best.GetRelationship(actor, false);
                        beiq = best.InteractionQueue.Count;
                        continue;
                    }
                    // Example: A has queue 2 and liking 10, and B has queue 1 and liking 20. B
                    // passes both checks, so A gets the balloon and B becomes best. A third sim
                    // with queue 2 and liking 30 is still compared against 2, because the recorded
                    // count is not updated on a swap.
                    bool doSwap = (sim.InteractionQueue.Count <= beiq);
                    Relationship simltr = sim.GetRelationship(actor, false);
                    // If best or the candidate has no relationship with the caller, this
                    // comparison fails and the current best stays.
                    bool doSwap2 = ((beltr != null) && (simltr != null) && (beltr.CurrentLTRLiking <= simltr.CurrentLTRLiking));
                    if (doSwap && doSwap2)
                    {
                        best.ThoughtBalloonManager.ShowBalloon(data);
                        best = sim;
                        beltr = simltr;
                    }
                    else if (sim != best)
                    {
                        // Every candidate that does not win the comparison is shown the distress
                        // balloon.
                        sim.ThoughtBalloonManager.ShowBalloon(data);
                    }
                }
                return best;
            }
        }

        /// <summary>
        /// Picks a random rocking chair anywhere on the lot, or returns null when the lot has none.
        /// </summary>
        private RockingChair FindRockingChairOnLot()
        {
            RockingChair[] chairs = LotCurrent.GetObjects<RockingChair>();
            if (chairs.Length > 0)
            {
                return RandomUtil.GetRandomObjectFromList(chairs);
            }
            return null;
        }
      #endregion

      #region Autonomy Functions
        /// <summary>
        /// Stamps the current sim time, which CanUseAutonomously measures the cooldown from.
        /// </summary>
        private void MarkAsAutonomusUse()
        {
            mTimeOfLastAutonomyUse = SimClock.CurrentTime();
        }
        /// <summary>
        /// Refuses only when a use has been recorded and fewer than kAutonomousCooldownTime minutes
        /// have passed. Example: with a use at 8:00 and the default 10, the monitor is refused at
        /// 8:06 and allowed again at 8:10.
        /// </summary>
        private bool CanUseAutonomously()
        {
            float timeSinceUse = SimClock.ElapsedTime(TimeUnit.Minutes, mTimeOfLastAutonomyUse);
            // The Invalid check keeps a monitor that has never been used autonomously available,
            // whatever the elapsed time computed against Invalid is.
            if ((mTimeOfLastAutonomyUse != DateAndTime.Invalid) && (timeSinceUse < kAutonomousCooldownTime))
            { // baby monitor object has been used recently on this lot while active
                return false;
            }
            return true;

        }
      #endregion
        #endregion
    }
}
