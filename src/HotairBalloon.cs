/*
 * A hot-air balloon that up to two Sims board, raise one level above the ground, optionally fly to
 * another lot, and land again, with in-flight activities of sightseeing, drinking, woohoo and
 * marriage proposal. State shared between all nested interactions lives on the balloon: two seat
 * ids (left and right), a current and a target height, and one state machine that animates the
 * balloon itself. SitInBalloon claims a seat, parents the Sim into the basket and installs
 * InBalloonPosture, whose per-Sim state machine every later interaction animates through. Raise
 * lifts the balloon; the airborne activities, FlyTo and Land require it to be up, and Land ends by
 * queuing StandFromBalloon, which frees the seat. A right-seat Sim hands Raise and Land over to
 * the left-seat Sim, and most activities finish by queuing SightSee through
 * PushIdleInteractionOnSim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Constraints;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The balloon object itself. The nested interactions read and write its seat, height and
    /// state-machine fields directly through their Target, or through the posture's Balloon. They
    /// only appear on the object because OnStartup registers them.
    /// </summary>
    [RuntimeExport]
    public class HotairBalloon : GameObject, ICantBeDetonated, ICantBeStruckByLightning, INotHauntable, ICanCountAsBeingIndoors
    {
        /// <summary>
        /// Only two heights exist. mHeightNames is indexed by the integer value, so 0 selects
        /// "BalloonLand" and 1 selects "Height1". A new height needs a new name at the matching
        /// index, plus new cases in Raise, Land and the WooHoo Height parameter switches.
        /// </summary>
        private enum BalloonHeight
        {
            OnGround = 0,
            Height1 = 1
        };

        #region Strings
        // Common
        const string kStateMachineName = "hotairballoon_store";
        /// <summary>
        /// Substring(6) drops the six characters "Sims3.", leaving "Store.Objects". The dots then
        /// become slashes, so the key is "Store/Objects/HotAirBallonClassic".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/HotAirBallonClassic";
        /// <summary>
        /// Joins the key and the entry name with a colon, e.g.
        /// "Store/Objects/HotAirBallonClassic:Sit". The flag is passed on so the text can vary by
        /// the Sim's gender, and parameters fill placeholders such as the Sim's name.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, HotairBalloon.sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Miscellaneous statics
        /// <summary>
        /// SightSee rolls this first. kEwwwWhatsThatChance is rolled only when this roll fails, so
        /// with the defaults the disgusted outcome happens 10% × 20% = 2% of the time.
        /// </summary>
        [Tunable, TunableComment("Float: 0.0-100.0 - Chance of getting 'Glorious View' moodlet")]
        public static float kGloriousViewChance = 90f;
        [Tunable, TunableComment("Float: 0.0-100.0 - Chance of getting 'Ewww, what's that?' moodlet")]
        public static float kEwwwWhatsThatChance = 20f;
        /// <summary>
        /// Passed straight to DoTimedLoop in SightSee, so it is the time spent looking through the
        /// binoculars before the moodlet roll.
        /// </summary>
        [Tunable, TunableComment("Float: 0.0-? - Duration of Sight Seeing in Sim minutes")]
        public static float kSightSeeTimeInMinutes = 5f;
        /// <summary>
        /// Used as both the minimum and the maximum distance for RouteAway in StandFromBalloon, so
        /// the Sim steps roughly this far from the basket.
        /// </summary>
        [Tunable, TunableComment("Distance to route away from the balloon after landing")]
        private static float kRouteAwayDistance = 1f;
        /// <summary>
        /// Added to the short-term context through STC.Update, with the WooHoonique commodity,
        /// after an accepted WooHooSocial.
        /// </summary>
        [TunableComment("STC Increase after woohoo for this interaction"), Tunable]
        public static float kSTCIncreaseAfterWoohoo = 120f;
        /// <summary>
        /// Added to long-term liking once the paired toast in DrinkTogetherSocial finishes. There
        /// is no rejection branch for drinking.
        /// </summary>
        [Tunable, TunableComment("LTR increase after drinking together")]
        private static float kDrinkTogetherRelationshipBump = 15f;
        /// <summary>
        /// Rolled once per SitInBalloon, after the Sim is seated; on success a romantic partner on
        /// the same lot may be queued to board.
        /// </summary>
        [TunableComment("Chance that they will call over a romantic interest sim, if one is nearby."), Tunable]
        private static float kChanceToCallOverRomanticInterest = 75f;
        /// <summary>
        /// Applied as is on a rejected woohoo. An accepted woohoo applies its negation, so with the
        /// default -5 a success adds +5 liking.
        /// </summary>
        [TunableComment("LTR change after having a woohoo request rejected"), Tunable]
        private static float kWoohooRejectLtrChange = -5f;

        //Buffs
        private const ulong kHalfMileHighClub = 11132721365296021558UL;
        /// <summary>
        /// Buff ids, cast to BuffNames where used. SightSee adds kGloriousView or kEwwwWhatsThat,
        /// and WooHooSocial adds kHalfMileHighClub to both partners.
        /// </summary>
        private const ulong kGloriousView = 11132721365296021559UL;
        private const ulong kEwwwWhatsThat = 11132721365296021560UL;
        /// <summary>
        /// Added only to the proposer, and only when ProposalSocial is accepted.
        /// </summary>
        private const ulong kGrandRomanticGesture = 11132721365296021561UL;

        /// <summary>
        /// The height the balloon has actually been animated to. Raise and Land set mTargetHeight
        /// first and copy it here as part of the animation. Tests that ask "is it airborne" check
        /// both fields, so a balloon in transition counts as neither fully grounded nor fully up.
        /// </summary>
        HotairBalloon.BalloonHeight mCurrentHeight;
        /// <summary>
        /// Requested height. It differs from mCurrentHeight only between a Raise/Land setting it
        /// and the same Run committing it, or when a Run stops in between.
        /// </summary>
        HotairBalloon.BalloonHeight mTargetHeight;

        /// <summary>
        /// SimDescriptionId of the Sim in the left seat, with 0 meaning empty. The left-seat Sim
        /// gets IsXActor = true and drives Raise and Land. SitInBalloon claims it, StandFromBalloon
        /// and Cleanup release it, and GetOtherSim compares against it.
        /// </summary>
        ulong mLeftActorId = 0;
        /// <summary>
        /// Right-seat counterpart of mLeftActorId. A Sim in this seat gets XSimR = yes in its state
        /// machine and forwards Raise and Land requests to the left-seat Sim.
        /// </summary>
        ulong mRightActorId = 0;

        /// <summary>
        /// Animates the balloon (actor "hotairBalloonX"), separate from each Sim's posture machine.
        /// The first boarder acquires it and enters "BalloonLiftOff". Raise, Land, Drink, SightSee
        /// and FlyTo return false while it is null, and Land nulls it after touchdown so the next
        /// boarding acquires a fresh one.
        /// </summary>
        StateMachineClient mFlyStateMachine;

        /// <summary>
        /// Returns true for every interaction, so anything done on the balloon counts as indoors.
        /// </summary>
        public bool IsInteractionConsideredIndoors(InteractionInstance instance)
        {
            return true;
        }

        /// <summary>
        /// Balloon-machine state per height, indexed by (int)BalloonHeight; Raise and Land request
        /// the entry for the height being moved to.
        /// </summary>
        static string[] mHeightNames = { "BalloonLand", "Height1" };

        #endregion

        #region Interactions
        /// <summary>
        /// Posture of a Sim standing in the basket. It wraps the per-Sim state machine acquired in
        /// SitInBalloon, which the in-flight interactions drive through CurrentStateMachine. It
        /// forbids routing and normal socials, so the balloon's own social interactions are the
        /// only way the two riders interact. Leaving it goes through GetStandingTransition.
        /// </summary>
        public class InBalloonPosture : Posture
        {
            /// <summary>
            /// The Sim holding the posture, used for the buff, the exit-reason handler and
            /// localization.
            /// </summary>
            public Sim Actor;
            public HotairBalloon Balloon;
            /// <summary>
            /// True for the left seat. It selects the slots, XSimR and seat release, and decides
            /// which Sim animates Raise, Land and DrinkTogetherSocial.
            /// </summary>
            public bool IsXActor;

            private InBalloonPosture()
            {
            }

            /// <summary>
            /// Stores the links back to the Sim and the balloon, then subscribes to the Sim's
            /// exit-reason event. OnExitPosture removes that subscription, so each posture built
            /// must later exit for the handler to go away.
            /// </summary>
            public InBalloonPosture(Sim actor, HotairBalloon balloon, bool isXActor, StateMachineClient swingStateMachine)
                : base(swingStateMachine)
            {
                Actor = actor;
                Balloon = balloon;
                IsXActor = isXActor;
                // Only when the balloon has a SculptureComponent whose material compares equal to
                // the value 16 is a buff, given by raw id, added in paused form. OnExitPosture
                // unpauses the same id whether or not it was added.
                if (balloon.SculptureComponent != null)
                {
                    if (balloon.SculptureComponent.Material == (SculptureComponent.SculptureMaterial)16)
                    {
                        actor.BuffManager.AddElementPaused((BuffNames)279223382600209632UL, (Origin)279223382600209648UL);
                    }
                }
                Actor.OnExitReasonsAdded += OnExitReasonAdded;
            }

            public override bool AllowsReactionOverlay()
            {
                return true;
            }

            public override bool AllowsNormalSocials()
            {
                return false;
            }

            public override bool AllowsRouting()
            {
                return false;
            }

            /// <summary>
            /// Posture idle logic is off; the balloon instead queues SightSee through
            /// PushIdleInteractionOnSim after most activities.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Intentionally empty: every menu entry for riders comes from the nine interactions
            /// registered on the balloon in OnStartup.
            /// </summary>
            protected override void PopulateInteractions()
            {

            }

            /// <summary>
            /// Tests such as SitInBalloon, SightSee and FlyTo compare this against their target to
            /// confirm the Sim is in this particular balloon.
            /// </summary>
            public override IGameObject Container
            {
                get
                {
                    return Balloon;
                }
            }

            public override string Name
            {
                get
                {
                    return HotairBalloon.LocalizeString(Actor.IsFemale, "InBalloon", new object[0]);
                }
            }

            /// <summary>
            /// DiningSurface scores 1 regardless of target. Seated scores 1 only when the target is
            /// the Sim itself or this balloon, so Seated for a different chair yields 0, as does
            /// any other commodity.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.DiningSurface:
                        return 1f;
                    case CommodityKind.Seated:
                        if (target == Actor || target == Container)
                        {
                            return 1f;
                        }
                        break;
                }
                return 0f;
            }

            /// <summary>
            /// If either height is off the ground (up or in transition), standing up first means
            /// landing, and Land then queues StandFromBalloon. On the ground, StandFromBalloon is
            /// returned directly. Both inherit the Sim's current priority.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                if (Balloon.mCurrentHeight != HotairBalloon.BalloonHeight.OnGround || Balloon.mTargetHeight != HotairBalloon.BalloonHeight.OnGround)
                {
                    return Land.Singleton.CreateInstance(Balloon, Actor, Actor.InheritedPriority(), false, false);
                }
                return StandFromBalloon.Singleton.CreateInstance(Balloon, Actor, Actor.InheritedPriority(), false, false);
            }

            public override void Shoo(bool @yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.Swing;
            }

            /// <summary>
            /// Undoes the constructor: it removes the exit-reason handler and unpauses the same
            /// buff id before letting the base posture finish.
            /// </summary>
            public override void OnExitPosture()
            {
                Actor.OnExitReasonsAdded -= OnExitReasonAdded;

                Actor.BuffManager.UnpauseBuff((BuffNames)279223382600209632UL);

                base.OnExitPosture();
            }

            /// <summary>
            /// Releases the Sim from the balloon's use list if still present, and asks for a Sim
            /// reset only while the Sim's object id is valid. It disposes this posture's state
            /// machine and nulls it so nothing reuses it. Returning null leaves no posture to fall
            /// back to after the reset.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if (Container == Balloon)
                {
                    if (Balloon.ActorsUsingMe.Contains(Actor))
                    {
                        Balloon.RemoveFromUseList(Actor);
                    }
                    if (Sims3.SimIFace.Objects.IsValid(Actor.ObjectId))
                    {
                        Actor.SetObjectToReset();
                    }
                }
                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }
                return null;
            }

            public override void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
            {
                base.AddInteractions(actor, target, results);
            }

            /// <summary>
            /// Removes a FailedToRoute exit reason only while the running task is an
            /// ImmediateInteractionTask. Every other reason, and FailedToRoute added from any other
            /// task, is left in place.
            /// </summary>
            public void OnExitReasonAdded(ExitReason exitReasonsAdded)
            {
                if (Simulator.GetTask(Simulator.CurrentTask) is ImmediateInteractionTask && exitReasonsAdded == ExitReason.FailedToRoute)
                {
                    Actor.RemoveExitReason(exitReasonsAdded);
                }
            }
        }

        /// <summary>
        /// Boarding: walks the Sim to the basket, claims a free seat, parents the Sim inside and
        /// installs InBalloonPosture. It also creates the shared balloon state machine when this is
        /// the first rider.
        /// </summary>
        private sealed class SitInBalloon : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, HotairBalloon, SitInBalloon>
            {
                /// <summary>
                /// Hidden when the Sim is already in this balloon or when either height is off the
                /// ground, so nobody boards while the balloon is up or moving.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if ((posture != null) && (posture.Container == target))
                    {
                        return false;
                    }
                    if (target.mCurrentHeight != HotairBalloon.BalloonHeight.OnGround || target.mTargetHeight != HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Sit", new object[] { actor });
                }
            }

            /// <summary>
            /// Order matters here: the seat is claimed before the inner route, so a second boarder
            /// sees it taken. It is released again if that route fails. The posture is installed
            /// only after parenting.
            /// </summary>
            protected override bool Run()
            {
                // First leg: route to an approach slot on the balloon, with the slot id given as a
                // raw value. Failing here leaves no state changed.
                if (!Actor.RouteToSlot(Target, (Slot)(0x31229A4B)))
                {
                    return false;
                }
                // Checked again after walking, because the other rider can raise the balloon while
                // this Sim is still routing. The route-failure animation tells the player why
                // boarding stopped.
                if (Target.mTargetHeight != HotairBalloon.BalloonHeight.OnGround || Target.mCurrentHeight != HotairBalloon.BalloonHeight.OnGround)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }
                // Left seat first. Both ids 0 gives left. Left taken and right 0 gives right. Both
                // taken returns false with nothing written.
                bool isXActor = Target.mLeftActorId == 0;
                if (!isXActor && Target.mRightActorId != 0)
                {
                    return false;
                }
                if (isXActor)
                {
                    Target.mLeftActorId = Actor.SimDescription.SimDescriptionId;
                }
                else
                {
                    Target.mRightActorId = Actor.SimDescription.SimDescriptionId;
                }
                // The inner route ignores the balloon's own object so the Sim can path into the
                // basket slot. If planning fails, the balloon's parenting hierarchy is reset and
                // the plan retried once. The retry's result is not checked here; failure then
                // shows up in DoRoute, which releases the seat.
                Route route = Actor.CreateRoute();
                route.AddObjectToIgnoreForRoute(Target.ObjectId);
                if (!route.PlanToSlot(Target, (Slot)(isXActor ? 0x31229A49 : 0x31229A4E)).Succeeded())
                {
                    Target.ResetParentingHierarchy(true);
                    route.PlanToSlot(Target, (Slot)(isXActor ? 0x31229A49 : 0x31229A4E));
                }
                // Gives the claimed seat back on a failed route, so the balloon is not left with a
                // seat id pointing at a Sim that never boarded.
                if (!Actor.DoRoute(route))
                {
                    if (isXActor)
                    {
                        Target.mLeftActorId = 0;
                    }
                    else
                    {
                        Target.mRightActorId = 0;
                    }
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Forced animation stays on while riding; StandFromBalloon turns it off again
                // after the Sim steps out.
                Animation.ForceAnimation(Actor.ObjectId, true);

                // Only the first rider creates the balloon machine and starts it at
                // "BalloonLiftOff". A second rider reuses it, and Land clears it.
                if (Target.mFlyStateMachine == null)
                {
                    Target.mFlyStateMachine = StateMachineClient.Acquire(Target, HotairBalloon.kStateMachineName, AnimationPriority.kAPNormal);
                    Target.mFlyStateMachine.SetActor("hotairBalloonX", Target);
                    Target.mFlyStateMachine.EnterState("hotairBalloonX", "BalloonLiftOff");
                }

                // Each rider gets its own machine with the same name. It carries the Sim as "x"
                // and the balloon as "hotairBalloonX", and XSimR is "no" for the left seat and
                // "yes" for the right.
                base.AcquireStateMachine(HotairBalloon.kStateMachineName);
                mCurrentStateMachine.SetActor("x", Actor);
                mCurrentStateMachine.SetActor("hotairBalloonX", Target);
                mCurrentStateMachine.SetParameter("XSimR", (isXActor ? YesOrNo.no : YesOrNo.yes));
                mCurrentStateMachine.EnterState("x", "EnterBalloon");
                // Parent slot inside the basket for the chosen side, given as raw slot ids.
                Slot slot = (Slot)(isXActor ? 0xA820F8A5 : 0xA820F8A2);
                // Angle between the balloon's and the Sim's facing, from the dot product: same
                // facing gives dot 1 and angle 0, opposite gives dot -1 and angle pi. Float error
                // can push the dot just outside [-1, 1], where Acos returns NaN.
                float num = (float)Math.Acos((double)(Target.ForwardVector * Actor.ForwardVector));
                // A NaN angle is replaced by pi, as if the Sim faced the opposite way.
                if (float.IsNaN(num))
                {
                    num = 3.14159274f;
                }
                Actor.ParentToSlot(Target, slot, num, false);
                mCurrentStateMachine.RequestState("x", "IdleStand");
                base.EndCommodityUpdates(true);
                // From here on every in-flight interaction finds the balloon, the seat side and
                // the per-Sim machine through this posture.
                InBalloonPosture posture = new InBalloonPosture(Actor, Target, isXActor, mCurrentStateMachine);
                Actor.Posture = posture;

                // With kChanceToCallOverRomanticInterest percent, a partner is looked for. None is
                // found if the balloon already has a second rider or no romantic Sim is on the
                // lot. The HasInteractionOfType check keeps a partner who is already heading in
                // from being queued twice.
                if (RandomUtil.RandomChance(kChanceToCallOverRomanticInterest))
                {
                    Sim actor = Target.FindRomanticSimToRideWith(Actor);
                    if (actor != null && !actor.InteractionQueue.HasInteractionOfType(HotairBalloon.SitInBalloon.Singleton))
                    {
                        // The partner boards autonomously, at autonomous priority, and runs this
                        // same Run, so they take whichever seat is still free.
                        InteractionInstance interactionInstance = HotairBalloon.SitInBalloon.Singleton.CreateInstance(Target, actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
                        actor.InteractionQueue.Add(interactionInstance);
                        // Two call-over gestures, each followed by a return to idle, while the
                        // partner walks over.
                        mCurrentStateMachine.RequestState("x", "CallOver");
                        mCurrentStateMachine.RequestState("x", "IdleStand");
                        mCurrentStateMachine.RequestState("x", "CallOver");
                        mCurrentStateMachine.RequestState("x", "IdleStand");
                    }
                }

                base.StandardExit();
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Leaving the basket while the balloon is on the ground: releases the seat, plays the
        /// exit, restores the previous posture and walks the Sim a short distance away.
        /// </summary>
        private sealed class StandFromBalloon : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, HotairBalloon, StandFromBalloon>
            {
                /// <summary>
                /// Available only to a Sim in this balloon's posture while both heights are
                /// OnGround; airborne riders go through Land instead.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Balloon != target)
                    {
                        return false;
                    }
                    if (target.mCurrentHeight != HotairBalloon.BalloonHeight.OnGround || target.mTargetHeight != HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Stand", new object[] { actor });
                }
            }

            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                // Re-checked at run time because the other rider may have started a Raise since
                // the test passed.
                if (Target.mCurrentHeight != HotairBalloon.BalloonHeight.OnGround || Target.mTargetHeight != HotairBalloon.BalloonHeight.OnGround)
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Unparenting comes first, so the exit animation and RouteAway start from the
                // Sim's own position rather than the basket slot.
                Actor.UnParent();
                // Releases exactly the seat this Sim took, based on the side recorded in the
                // posture.
                if (posture.IsXActor)
                {
                    Target.mLeftActorId = 0;
                }
                else
                {
                    Target.mRightActorId = 0;
                }
                // The exit animation plays on the per-Sim machine, which is still reachable
                // through the old posture after Actor.Posture is replaced.
                posture.CurrentStateMachine.RequestState("x", "ExitBalloon");
                // Restores the posture the Sim had before boarding, which InBalloonPosture kept as
                // PreviousPosture.
                Actor.Posture = Actor.Posture.PreviousPosture;
                // kRouteAwayDistance is used as both bounds, and the route inherits this
                // interaction's priority and autonomy.
                Actor.RouteAway(HotairBalloon.kRouteAwayDistance, HotairBalloon.kRouteAwayDistance, false, GetPriority(), Autonomous, false, false, RouteDistancePreference.NoPreference);
                // Ends the forced animation that SitInBalloon switched on for this Sim.
                Animation.ForceAnimation(Actor.ObjectId, false);
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Lifts the balloon from the ground to Height1. Only the left-seat rider animates it; a
        /// right-seat rider with a partner hands the request over.
        /// </summary>
        private sealed class Raise : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, Raise>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Shown only to a rider of this balloon whose current height is not Height1. A
                /// balloon mid-raise, still OnGround with target Height1, still passes.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Balloon != target)
                    {
                        return false;
                    }
                    if (target.mCurrentHeight == HotairBalloon.BalloonHeight.Height1)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Raise", new object[0]);
                }
            }

            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                // No balloon machine means the balloon has no lift-off state to animate from, for
                // example after Land cleared it, so Raise refuses.
                if (Target.mFlyStateMachine == null)
                {
                    return false;
                }
                // A right-seat rider with a partner queues Raise as the next interaction for the
                // left-seat rider, with the same priority and flags, then queues SightSee for
                // itself. It returns true without touching the heights. A lone right-seat rider
                // raises the balloon itself.
                Sim otherSim = Target.GetOtherSim(Actor);
                if (!posture.IsXActor && otherSim != null)
                {
                    InteractionInstance instance = HotairBalloon.Raise.Singleton.CreateInstance(Target, otherSim, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    otherSim.InteractionQueue.AddNext(instance);
                    Target.PushIdleInteractionOnSim(Actor);
                    return true;
                }
                // The Height parameter comes from the starting height: OnGround sets value 2 and
                // Height1 sets Beginner, before the rope-pulling states are requested.
                switch (Target.mCurrentHeight)
                {
                    case HotairBalloon.BalloonHeight.OnGround:
                        posture.CurrentStateMachine.SetParameter("Height", (SkillLevel)2);
                        break;
                    case HotairBalloon.BalloonHeight.Height1:
                        posture.CurrentStateMachine.SetParameter("Height", SkillLevel.Beginner);
                        break;
                }
                // From the ground the target becomes Height1. Already at Height1 returns false
                // before StandardEntry, so Cleanup does nothing.
                switch (Target.mCurrentHeight)
                {
                    case HotairBalloon.BalloonHeight.OnGround:
                        Target.mTargetHeight = HotairBalloon.BalloonHeight.Height1;
                        break;
                    case HotairBalloon.BalloonHeight.Height1:
                        return false;
                }
                base.StandardEntry();
                // Order: the door and rope animations play on the rider, then the height is
                // committed. The balloon machine is sent to mHeightNames for the new height
                // ("Height1"), the riders' positions are refreshed, and the rider returns to idle.
                if (Target.mCurrentHeight != Target.mTargetHeight)
                {
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    posture.CurrentStateMachine.RequestState("x", "closeDoor");
                    posture.CurrentStateMachine.RequestState("x", "pullRope");
                    Target.mCurrentHeight = Target.mTargetHeight;
                    Target.mFlyStateMachine.RequestState("hotairBalloonX", HotairBalloon.mHeightNames[(int)Target.mCurrentHeight]);
                    Target.UpdateSimPositions();
                    posture.CurrentStateMachine.RequestState("x", "IdleStand");
                }
                base.StandardExit();
                // This named footprint is enabled while the balloon is up; Land, Land's Cleanup
                // and the balloon's Cleanup disable it again.
                Target.EnableFootprint("pathingToggle_ftp");
                // Both riders get SightSee queued if their queues are short; a null partner is
                // skipped inside PushIdleInteractionOnSim.
                Target.PushIdleInteractionOnSim(Actor);
                Target.PushIdleInteractionOnSim(otherSim);
                return true;
            }

            /// <summary>
            /// Forced animation is only switched on after StandardEntry, so it is only switched off
            /// when StandardEntry ran.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Brings the balloon back to the ground and then queues StandFromBalloon for both riders,
        /// so landing always ends with everyone leaving the basket.
        /// </summary>
        private sealed class Land : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, Land>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Shown only to a rider of this balloon whose current height is not OnGround. It
                /// does not check the target height, so a landing can be requested mid-raise.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Balloon != target)
                    {
                        return false;
                    }
                    if (target.mCurrentHeight == HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Land", new object[0]);
                }
            }

            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                if (Target.mFlyStateMachine == null)
                {
                    return false;
                }
                // The interaction's own state-machine field is pointed at the shared balloon
                // machine, which Drink does too.
                mCurrentStateMachine = Target.mFlyStateMachine;
                Sim otherSim = Target.GetOtherSim(Actor);
                // A right-seat rider with a partner queues Land next for the left-seat rider,
                // unless that rider already has a Land for this balloon queued. This keeps two
                // simultaneous requests from queuing two landings. It returns true without
                // changing any height.
                if (!posture.IsXActor && otherSim != null)
                {
                    if (!otherSim.InteractionQueue.HasInteractionOfTypeAndTarget(HotairBalloon.Land.Singleton, Target))
                    {
                        InteractionInstance instance = HotairBalloon.Land.Singleton.CreateInstance(Target, otherSim, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                        otherSim.InteractionQueue.AddNext(instance);
                    }
                    return true;
                }
                // The target is set to OnGround before animating. The Height parameter reflects
                // the starting height (Height1 gives Beginner), chosen the same way as in Raise.
                Target.mTargetHeight = HotairBalloon.BalloonHeight.OnGround;
                switch (Target.mCurrentHeight)
                {
                    case HotairBalloon.BalloonHeight.OnGround:
                        posture.CurrentStateMachine.SetParameter("Height", (SkillLevel)2);
                        break;
                    case HotairBalloon.BalloonHeight.Height1:
                        posture.CurrentStateMachine.SetParameter("Height", SkillLevel.Beginner);
                        break;
                }
                base.StandardEntry();
                // Order: rope pull, then the balloon machine goes to "BalloonLand" and the rider
                // positions are refreshed. Only after that is mCurrentHeight set to OnGround,
                // followed by the door opening and idle.
                if (Target.mCurrentHeight != Target.mTargetHeight)
                {
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    posture.CurrentStateMachine.RequestState("x", "pullRope");
                    Target.mFlyStateMachine.RequestState("hotairBalloonX", HotairBalloon.mHeightNames[(int)Target.mTargetHeight]);
                    Target.UpdateSimPositions();
                    Target.mCurrentHeight = Target.mTargetHeight;
                    posture.CurrentStateMachine.RequestState("x", "openDoor");
                    posture.CurrentStateMachine.RequestState("x", "IdleStand");
                }
                // Turns off the footprint that Raise enabled, now that the balloon is back on the
                // ground.
                Target.DisableFootprint("pathingToggle_ftp");
                base.StandardExit();
                // StandFromBalloon requires both heights OnGround, which is now true. It is pushed
                // as a continuation for this rider and placed next in the partner's queue.
                InteractionInstance continuation = HotairBalloon.StandFromBalloon.Singleton.CreateInstance(Target, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                base.TryPushAsContinuation(continuation);
                if (otherSim != null)
                {
                    InteractionInstance instance2 = HotairBalloon.StandFromBalloon.Singleton.CreateInstance(Target, otherSim, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    otherSim.InteractionQueue.AddNext(instance2);
                }
                // Dropping the balloon machine means the next boarding acquires a fresh one at
                // "BalloonLiftOff". Until then, Raise, Land, Drink, SightSee and FlyTo refuse to
                // run.
                Target.mFlyStateMachine = null;
                return true;
            }

            /// <summary>
            /// Besides ending forced animation, this disables the footprint again in case Run
            /// stopped after StandardEntry without reaching its own DisableFootprint.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Target.DisableFootprint("pathingToggle_ftp");
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Menu entry for woohoo. It does no animation itself and hands over to WooHooSocial, with
        /// this rider as the social actor and the partner as its target.
        /// </summary>
        private sealed class WooHoo : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, WooHoo>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Needs the Sim in a balloon posture, a partner in the other seat of the target
                /// balloon, and WooHooTest to pass for the pair.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    Sim otherSim = target.GetOtherSim(a);
                    if (otherSim == null)
                    {
                        return false;
                    }
                    return target.WooHooTest(a, otherSim, isAutonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "WooHoo", new object[0]);
                }
            }

            protected override bool Run()
            {
                Sim otherSim = Target.GetOtherSim(Actor);
                if (otherSim != null)
                {
                    // CreateInstance takes the target first, so the partner is the social target
                    // and this rider the initiator.
                    InteractionInstance instance = HotairBalloon.WooHooSocial.Singleton.CreateInstance(otherSim, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    base.TryPushAsContinuation(instance);
                }
                return true;
            }
        }

        /// <summary>
        /// Woohoo between the two riders. The initiator creates a linked copy for the partner and
        /// drives the animation; the partner's copy only loops until told to exit.
        /// </summary>
        public class WooHooSocial : SocialInteraction
        {
            public static readonly Definition Singleton = new Definition();

            public class Definition : SocialInteractionDefinition<WooHooSocial>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// The actor must be riding and have a partner. The airborne, distinct-Sim and
                /// romance checks are delegated to WooHooTest on the actor's balloon.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture myPosture = actor.Posture as InBalloonPosture;
                    if (myPosture == null)
                    {
                        return false;
                    }
                    Sim otherSim = myPosture.Balloon.GetOtherSim(actor);
                    if (otherSim == null)
                    {
                        return false;
                    }
                    return myPosture.Balloon.WooHooTest(actor, target, autonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "WooHoo", new object[0]);
                }
            }

            /// <summary>
            /// True on the partner's linked copy. It decides which side is sync master and which
            /// side only loops.
            /// </summary>
            private bool mIsSocialTarget;
            /// <summary>
            /// Blanket prop created only on the animating side; DestroyProps skips it when it was
            /// never made.
            /// </summary>
            private ObjectGuid mBlanketProp;

            /// <summary>
            /// The blanket is created out of world with forced animation and bound as the "blanket"
            /// prop actor on the given machine, so the animation places it.
            /// </summary>
            private void CreateProps(StateMachineClient smc)
            {
                mBlanketProp = GlobalFunctions.CreateProp("blanket", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mBlanketProp, true);
                smc.SetPropActor("blanket", mBlanketProp);
            }

            /// <summary>
            /// Fades the prop to zero opacity, detaches it and destroys it. It is guarded against a
            /// prop that was never created or whose object is already gone.
            /// </summary>
            private void DestroyProps()
            {
                if (mBlanketProp.IsValid)
                {
                    Animation.ForceAnimation(mBlanketProp, false);
                    GameObject gameObject = GameObject.GetObject(mBlanketProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }

            /// <summary>
            /// Flow: link a copy onto the partner, sync both, and let the initiator
            /// (mIsSocialTarget false) run StartSocial, which sets Rejected. The initiator then
            /// plays the rejected or accepted branch and adds an exit reason to the partner. The
            /// partner's copy loops until that exit reason arrives.
            /// </summary>
            protected override bool Run()
            {
                if (!base.SafeToSync())
                {
                    return false;
                }
                // The copy is created with actor and target swapped, since CreateInstance takes
                // the target first. It is marked as the social target and put next in the
                // partner's queue.
                if (this.LinkedInteractionInstance == null)
                {
                    WooHooSocial instance1 = WooHooSocial.Singleton.CreateInstance(this.Actor, this.Target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as WooHooSocial;
                    if (instance1 == null)
                    {
                        return false;
                    }
                    instance1.mIsSocialTarget = true;
                    this.LinkedInteractionInstance = instance1;
                    this.Target.InteractionQueue.AddNext(instance1);
                }
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                // The initiator passes true and acts as sync master; the linked copy passes false.
                if (!base.StartSync(!this.mIsSocialTarget))
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Only the initiator animates; the else branch below is what the partner's copy
                // runs.
                if (!this.mIsSocialTarget)
                {
                    base.StartSocial("WooHoo");
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    Animation.ForceAnimation(Target.ObjectId, true);
                    // Rejected path: everything plays on the initiator's machine, with the partner
                    // attached as "y" only for the social and removed afterwards. Both riders then
                    // go back to ToFromSocial and IdleStand.
                    if (base.Rejected)
                    {
                        Target.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.SetActor("y", Target);
                        CreateProps(posture.CurrentStateMachine);
                        posture.CurrentStateMachine.SetParameter("XSimR", (posture.IsXActor ? YesOrNo.no : YesOrNo.yes));

                        posture.CurrentStateMachine.EnterState("x", "EnterSocial");
                        posture.CurrentStateMachine.EnterState("y", "EnterSocial");
                        // The initiator shows a woohoo-question speech balloon; the partner later
                        // answers with a woohoo balloon on the dislike axis.
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.DoubleBalloonData("balloon_woohoo", "balloon_question");
                        data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                        Actor.ThoughtBalloonManager.ShowBalloon(data);
                        posture.CurrentStateMachine.RequestState(false, "y", "woohoo rejected");
                        posture.CurrentStateMachine.RequestState(true, "x", "woohoo rejected");

                        data = new ThoughtBalloonManager.BalloonData("balloon_woohoo");
                        data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                        data.LowAxis = ThoughtBalloonAxis.kDislike;
                        Target.ThoughtBalloonManager.ShowBalloon(data);
                        posture.CurrentStateMachine.RequestState(false, "y", "ExitSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ExitSocial");
                        posture.CurrentStateMachine.RemoveActor(Target);
                        Target.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        Target.Posture.CurrentStateMachine.EnterState("x", "IdleStand");
                        posture.CurrentStateMachine.EnterState("x", "IdleStand");
                        // The relationship is fetched for the pair and liking drops by
                        // kWoohooRejectLtrChange (-5 by default). The rejection is then recorded
                        // through the social feedback and rejection callbacks.
                        Relationship relationship = Actor.GetRelationship(Target, true);
                        relationship.LTR.UpdateLiking(kWoohooRejectLtrChange);

                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Hangout, Actor, Target, false, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
                        SocialCallback.AddRejectedByEx(Actor, Target, GetInteractionName(), null, this);
                    }
                    else
                    {
                        Relationship relationship3;
                        // Height parameter for the woohoo animation: OnGround gives Beginner and
                        // Height1 gives Intermediate.
                        switch (posture.Balloon.mCurrentHeight)
                        {
                            case HotairBalloon.BalloonHeight.OnGround:
                                posture.CurrentStateMachine.SetParameter("Height", SkillLevel.Beginner);
                                break;
                            case HotairBalloon.BalloonHeight.Height1:
                                posture.CurrentStateMachine.SetParameter("Height", SkillLevel.Intermediate);
                                break;
                        }

                        // The left-seat rider is chosen as the "y" participant and the right-seat
                        // rider hosts the animation on its own machine. Which of the two initiated
                        // does not matter here.
                        Sim simDoer = (posture.IsXActor ? Actor : Target);
                        Sim otherSim = (posture.IsXActor ? Target : Actor);

                        simDoer.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        otherSim.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        otherSim.Posture.CurrentStateMachine.SetActor("y", simDoer);
                        // The blanket is bound to the machine that plays the animation, which here
                        // is the right-seat rider's rather than necessarily the initiator's.
                        CreateProps(otherSim.Posture.CurrentStateMachine);
                        otherSim.Posture.CurrentStateMachine.EnterState("x", "EnterSocial");
                        otherSim.Posture.CurrentStateMachine.EnterState("y", "EnterSocial");
                        ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.DoubleBalloonData("balloon_woohoo", "balloon_question");
                        data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                        Actor.ThoughtBalloonManager.ShowBalloon(data);
                        // The "y" participant is requested without waiting, then the host waits on
                        // its own state, so both play the same step together. The exit states are
                        // requested the same way.
                        otherSim.Posture.CurrentStateMachine.RequestState(false, "y", "woohoo");
                        otherSim.Posture.CurrentStateMachine.RequestState(true, "x", "woohoo");
                        otherSim.Posture.CurrentStateMachine.RequestState(false, "y", "ExitSocial");
                        otherSim.Posture.CurrentStateMachine.RequestState(true, "x", "ExitSocial");
                        otherSim.Posture.CurrentStateMachine.RemoveActor(simDoer);
                        simDoer.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        otherSim.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");

                        // On success, short-term context rises by kSTCIncreaseAfterWoohoo and
                        // liking changes by the negated reject value (+5 by default). The game's
                        // post-woohoo handling then runs with the balloon as the object.
                        relationship3 = Actor.GetRelationship(Target, true);
                        relationship3.STC.Update(Actor, Target, CommodityTypes.WooHoonique, HotairBalloon.kSTCIncreaseAfterWoohoo);
                        relationship3.LTR.UpdateLiking(-kWoohooRejectLtrChange);
                        SocialCallback.RunPostWoohoo(Actor, Target, posture.Balloon);

                        // Only when the partner is on a residential lot is an extra buff, given by
                        // raw ids, added to both.
                        if (Target.LotCurrent.LotType == LotType.Residential)
                        {
                            Actor.BuffManager.AddElement((BuffNames)1577948943644634080UL, (Origin)1577948943644634112UL);
                            Target.BuffManager.AddElement((BuffNames)1577948943644634080UL, (Origin)1577948943644634112UL);
                        }
                        simDoer.Posture.CurrentStateMachine.EnterState("x", "IdleStand");
                        otherSim.Posture.CurrentStateMachine.EnterState("x", "IdleStand");

                        // Both riders receive kHalfMileHighClub on every accepted woohoo, wherever
                        // the lot is.
                        Actor.BuffManager.AddElement((BuffNames)HotairBalloon.kHalfMileHighClub, Origin.None);
                        Target.BuffManager.AddElement((BuffNames)HotairBalloon.kHalfMileHighClub, Origin.None);
                    }
                    base.FinishSocial("WooHoo", base.Rejected);
                    // Ends the partner's DoLoop, letting its linked copy run on to
                    // FinishLinkedInteraction.
                    Target.AddExitReason(ExitReason.SimDecidedToExit);
                }
                else
                {
                    // The partner's copy waits here, synced, until the initiator adds
                    // SimDecidedToExit.
                    base.DoLoop(ExitReason.SimDecidedToExit);
                }
                // Both sides close the link, end commodity updates and wait for the sync to finish
                // before queuing SightSee for themselves.
                base.FinishLinkedInteraction(this.mIsSocialTarget);
                base.EndCommodityUpdates(base.Rejected);
                base.StandardExit();
                base.WaitForSyncComplete();
                posture.Balloon.PushIdleInteractionOnSim(Actor);
                return true;
            }

            /// <summary>
            /// Runs on both copies. The partner's copy never created a blanket, so its DestroyProps
            /// finds an invalid id and does nothing.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    DestroyProps();
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Drinking in the basket. A lone rider drinks solo; with a partner present it hands over
        /// to DrinkTogetherSocial.
        /// </summary>
        private sealed class Drink : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, Drink>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Needs a rider of this balloon whose current height is not OnGround.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Balloon != target)
                    {
                        return false;
                    }
                    if (target.mCurrentHeight == HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    return true;

                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Drink", new object[0]);
                }
            }

            /// <summary>
            /// Event ids sent by the animation. They must match the numbers registered in
            /// CreateProps and tested in OnAnimationEvent.
            /// </summary>
            private const int kFillGlassEvent = 444;
            private const int kPickUpBottleEvent = 555;
            private const int kPutDownBottleEvent = 556;
            /// <summary>
            /// Bottle and glass props exist only on the solo path and are destroyed in Cleanup.
            /// </summary>
            private ObjectGuid mBottleProp;
            private ObjectGuid mGlassProp;

            /// <summary>
            /// Both props start out of world with forced animation. The glass shows its "Empty"
            /// geometry until the fill event. The three handlers are one-shot, so each event is
            /// handled the first time it fires.
            /// </summary>
            private void CreateProps(StateMachineClient smc)
            {
                mBottleProp = GlobalFunctions.CreateProp("bubbly", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mBottleProp, true);
                mGlassProp = GlobalFunctions.CreateProp("bubblyGlass", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mGlassProp, true);

                // Geometry state names on the glass prop; OnAnimationEvent flips this to "Full".
                World.ObjectSetGeometryVisibilityState(mGlassProp, "Empty");

                smc.AddOneShotScriptEventHandler(444u, OnAnimationEvent);
                smc.AddOneShotScriptEventHandler(555u, OnAnimationEvent);
                smc.AddOneShotScriptEventHandler(556u, OnAnimationEvent);

                smc.SetPropActor("bottle", mBottleProp);
                smc.SetPropActor("glass", mGlassProp);
            }

            private void DestroyProps()
            {
                if (mBottleProp.IsValid)
                {
                    Animation.ForceAnimation(mBottleProp, false);
                    GameObject gameObject = GameObject.GetObject(mBottleProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mGlassProp.IsValid)
                {
                    Animation.ForceAnimation(mGlassProp, false);
                    GameObject gameObject = GameObject.GetObject(mGlassProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }

            /// <summary>
            /// Solo path when no partner is seated, otherwise a DrinkTogetherSocial continuation
            /// with this rider as initiator.
            /// </summary>
            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                if (Target.mFlyStateMachine == null)
                {
                    return false;
                }
                // Points the interaction's own state machine at the shared balloon machine, as
                // Land does.
                mCurrentStateMachine = Target.mFlyStateMachine;
                Sim otherSim = Target.GetOtherSim(Actor);
                // Solo drink: props are bound to this rider's posture machine, then SoloDrink and
                // IdleStand play, and SightSee is queued afterwards.
                if (otherSim == null)
                {
                    base.StandardEntry();
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    CreateProps(posture.CurrentStateMachine);
                    base.BeginCommodityUpdates();
                    posture.CurrentStateMachine.RequestState("x", "SoloDrink");
                    posture.CurrentStateMachine.RequestState("x", "IdleStand");
                    base.EndCommodityUpdates(true);
                    base.StandardExit();
                    Target.PushIdleInteractionOnSim(Actor);
                    return true;
                }
                if (otherSim != null)
                {
                    // The partner is passed as target and this rider as actor, so this rider
                    // initiates the toast.
                    InteractionInstance instance = HotairBalloon.DrinkTogetherSocial.Singleton.CreateInstance(otherSim, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    base.TryPushAsContinuation(instance);
                }
                return true;
            }

            /// <summary>
            /// Handles the three registered events. The fill event sets the glass to "Full",
            /// pick-up sets the balloon's geometry to "noBubbly" and put-down restores "Default".
            /// Other ids are ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt != null)
                {
                    switch (evt.EventId)
                    {
                        case kFillGlassEvent:
                            World.ObjectSetGeometryVisibilityState(mGlassProp, "Full");
                        break;
                        case kPickUpBottleEvent:
                            Target.SetGeometryState("noBubbly");
                        break;
                        case kPutDownBottleEvent:
                            Target.SetGeometryState("Default");
                        break;
                    }
                }
            }

            /// <summary>
            /// Props and forced animation are only undone when StandardEntry ran, matching the solo
            /// path that creates them.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    DestroyProps();
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Paired toast between the two riders. Unlike WooHooSocial, the right-seat rider plays the
        /// animation whichever of the two initiated, and the left-seat rider's copy loops until
        /// told to exit.
        /// </summary>
        public class DrinkTogetherSocial : SocialInteraction
        {
            public static readonly Definition Singleton = new Definition();

            public class Definition : SocialInteractionDefinition<DrinkTogetherSocial>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Requires only a riding actor with a partner seated; there is no height check
                /// here, as Drink already required the balloon to be up.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture myPosture = actor.Posture as InBalloonPosture;
                    if (myPosture == null)
                    {
                        return false;
                    }
                    Sim otherSim = myPosture.Balloon.GetOtherSim(actor);
                    if (otherSim == null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Drink", new object[0]);
                }
            }

            private const int kFillGlassEvent = 444;
            private const int kPickUpBottleEvent = 555;
            private const int kPutDownBottleEvent = 556;
            /// <summary>
            /// True on the linked copy created for the partner; it sets which side is sync master.
            /// </summary>
            private bool mIsSocialTarget;
            private ObjectGuid mBottleProp;
            private ObjectGuid mGlassProp;
            /// <summary>
            /// Second glass, so both riders hold one during the toast.
            /// </summary>
            private ObjectGuid mGlass1Prop;
            /// <summary>
            /// Counts glasses filled so far: 0 before any, 1 after the first fill event, 2 after
            /// the second.
            /// </summary>
            private int mCurrentlyFilledGlass;

            /// <summary>
            /// Creates the bottle and two glasses with forced animation and both glasses "Empty".
            /// The fill handler is persistent because the animation fills two glasses. The bottle
            /// handlers stay one-shot.
            /// </summary>
            private void CreateProps(StateMachineClient smc)
            {
                mBottleProp = GlobalFunctions.CreateProp("bubbly", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mBottleProp, true);
                mGlassProp = GlobalFunctions.CreateProp("bubblyGlass", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mGlassProp, true);
                mGlass1Prop = GlobalFunctions.CreateProp("bubblyGlass", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mGlass1Prop, true);
                World.ObjectSetGeometryVisibilityState(mGlassProp, "Empty");
                World.ObjectSetGeometryVisibilityState(mGlass1Prop, "Empty");
                smc.AddPersistentScriptEventHandler(444u, this.OnAnimationEvent);
                smc.AddOneShotScriptEventHandler(555u, this.OnAnimationEvent);
                smc.AddOneShotScriptEventHandler(556u, this.OnAnimationEvent);
                smc.SetPropActor("bottle", mBottleProp);
                smc.SetPropActor("glass", mGlassProp);
                smc.SetPropActor("glass1", mGlass1Prop);
            }

            /// <summary>
            /// Removes every event handler from the machine before destroying props, so the
            /// persistent fill handler cannot fire afterwards. It then fades, detaches and destroys
            /// each prop that exists.
            /// </summary>
            private void DestroyProps(StateMachineClient smc)
            {
                if (smc != null)
                {
                    smc.RemoveAllEventHandlers();
                }
                if (mBottleProp.IsValid)
                {
                    Animation.ForceAnimation(mBottleProp, false);
                    GameObject gameObject = GameObject.GetObject(mBottleProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mGlassProp.IsValid)
                {
                    Animation.ForceAnimation(mGlassProp, false);
                    GameObject gameObject = GameObject.GetObject(mGlassProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mGlass1Prop.IsValid)
                {
                    Animation.ForceAnimation(mGlass1Prop, false);
                    GameObject gameObject = GameObject.GetObject(mGlass1Prop);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }

            /// <summary>
            /// Flow mirrors WooHooSocial: link a copy onto the partner, sync both, then one side
            /// animates and signals the other to exit.
            /// </summary>
            protected override bool Run()
            {
                if (!base.SafeToSync())
                {
                    return false;
                }
                // The copy has actor and target swapped, is marked as the social target and runs
                // next for the partner.
                if (this.LinkedInteractionInstance == null)
                {
                    HotairBalloon.DrinkTogetherSocial instance1 = HotairBalloon.DrinkTogetherSocial.Singleton.CreateInstance(this.Actor, this.Target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as HotairBalloon.DrinkTogetherSocial;
                    if (instance1 == null)
                    {
                        return false;
                    }
                    instance1.mIsSocialTarget = true;
                    this.LinkedInteractionInstance = instance1;
                    this.Target.InteractionQueue.AddNext(instance1);
                }
                InBalloonPosture myPosture = Actor.Posture as InBalloonPosture;
                if (myPosture == null)
                {
                    return false;
                }
                // The initiator passes true and is sync master, independent of which rider
                // animates below.
                if (!base.StartSync(!this.mIsSocialTarget))
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // The right-seat rider animates on its own machine with the left-seat rider as
                // "y". The left-seat rider's copy takes the loop branch.
                if (!myPosture.IsXActor)
                {
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    Animation.ForceAnimation(Target.ObjectId, true);
                    // This social has no rejection outcome; Rejected is forced false before
                    // anything plays.
                    this.Rejected = false;
                    Target.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                    myPosture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                    myPosture.CurrentStateMachine.SetActor("y", Target);
                    myPosture.CurrentStateMachine.EnterState("x", "EnterSocial");
                    myPosture.CurrentStateMachine.EnterState("y", "EnterSocial");
                    // Props are created after both are in EnterSocial, so the fill handlers are
                    // live for the Toast state.
                    CreateProps(myPosture.CurrentStateMachine);
                    myPosture.CurrentStateMachine.RequestState(false, "y", "Toast");
                    myPosture.CurrentStateMachine.RequestState(true, "x", "Toast");
                    myPosture.CurrentStateMachine.RequestState(false, "y", "ExitSocial");
                    myPosture.CurrentStateMachine.RequestState(true, "x", "ExitSocial");
                    myPosture.CurrentStateMachine.RemoveActor(Target);
                    // Props are destroyed here, inside Run, right after the left-seat rider leaves
                    // the machine; Cleanup therefore does not touch them.
                    DestroyProps(myPosture.CurrentStateMachine);
                    Target.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                    myPosture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                    // Liking rises by kDrinkTogetherRelationshipBump (15 by default) and positive
                    // hangout feedback is recorded for both riders.
                    Relationship relationship = Actor.GetRelationship(Target, true);
                    relationship.LTR.UpdateLiking(kDrinkTogetherRelationshipBump);

                    SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Hangout, Actor, Target, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
                    Target.Posture.CurrentStateMachine.EnterState("x", "IdleStand");
                    myPosture.CurrentStateMachine.EnterState("x", "IdleStand");
                    // Ends the partner's DoLoop.
                    Target.AddExitReason(ExitReason.SimDecidedToExit);
                }
                else
                {
                    // The left-seat rider's copy waits here until the right-seat side adds
                    // SimDecidedToExit.
                    base.DoLoop(ExitReason.SimDecidedToExit);
                }
                // Passes true for the right-seat side and false for the left, matching which side
                // animated rather than which one initiated.
                base.FinishLinkedInteraction(!myPosture.IsXActor);
                base.EndCommodityUpdates(base.Rejected);
                base.StandardExit();
                base.WaitForSyncComplete();
                // Queues SightSee for this rider if its queue is short.
                myPosture.Balloon.PushIdleInteractionOnSim(Actor);
                return true;
            }

            /// <summary>
            /// The fill event alternates glasses through mCurrentlyFilledGlass. The first fill sets
            /// glass to "Full", and any later fill sets glass1 to "Full".
            /// </summary>
            private void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt != null)
                {
                    switch (evt.EventId)
                    {
                        case kFillGlassEvent:
                            if (mCurrentlyFilledGlass == 0)
                            {
                                World.ObjectSetGeometryVisibilityState(mGlassProp, "Full");
                                mCurrentlyFilledGlass = 1;
                            }
                            else
                            {
                                World.ObjectSetGeometryVisibilityState(mGlass1Prop, "Full");
                                mCurrentlyFilledGlass = 2;
                            }
                            break;
                        // Target here is a Sim, not the balloon, so the balloon is reached through
                        // the actor's posture. The geometry change is skipped if the actor is no
                        // longer riding.
                        case kPickUpBottleEvent:
                            {
                                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                                if (posture != null)
                                {
                                    HotairBalloon balloon = posture.Balloon;
                                    if (balloon != null)
                                    {
                                        balloon.SetGeometryState("noBubbly");
                                    }
                                }
                            }
                            break;
                        case kPutDownBottleEvent:
                            {
                                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                                if (posture != null)
                                {
                                    HotairBalloon balloon = posture.Balloon;
                                    if (balloon != null)
                                    {
                                        balloon.SetGeometryState("Default");
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Props and handlers are already gone by the end of Run; only forced animation on both
            /// riders is undone here.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Airborne binocular viewing with a random moodlet. It is also the idle filler that
        /// PushIdleInteractionOnSim queues, so it can follow itself.
        /// </summary>
        private sealed class SightSee : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, SightSee>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Needs a rider of this balloon with both heights off the ground, so it is
                /// unavailable while the balloon is grounded or in transition.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Container != target)
                    {
                        return false;
                    }
                    if (target.mCurrentHeight == HotairBalloon.BalloonHeight.OnGround || target.mTargetHeight == HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    return true;

                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "SightSee", new object[0]);
                }
            }

            /// <summary>
            /// Binocular prop; it is destroyed in Cleanup only if StandardEntry ran.
            /// </summary>
            private ObjectGuid mBinocularProp;

            /// <summary>
            /// Created out of world with forced animation and bound as "binoculars" on the rider's
            /// machine.
            /// </summary>
            private void CreateProps(StateMachineClient smc)
            {
                this.mBinocularProp = GlobalFunctions.CreateProp("binoculars", (ProductVersion)0xFFFFFFFF, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(this.mBinocularProp, true);
                smc.SetPropActor("binoculars", this.mBinocularProp);
            }

            private void DestroyProps()
            {
                if (this.mBinocularProp.IsValid)
                {
                    Animation.ForceAnimation(this.mBinocularProp, false);
                    GameObject gameObject = GameObject.GetObject(this.mBinocularProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }

            /// <summary>
            /// Animates through the rider's posture machine. The balloon machine is only checked
            /// for presence.
            /// </summary>
            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                if (posture.Balloon != Target)
                {
                    return false;
                }
                if (Target.mFlyStateMachine == null)
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // Forced animation and props come after StandardEntry, so Cleanup's
                // StandardEntryCalled guard matches them.
                Animation.ForceAnimation(Actor.ObjectId, true);
                CreateProps(posture.CurrentStateMachine);
                posture.CurrentStateMachine.RequestState("x", "SightSeeStart");
                posture.CurrentStateMachine.RequestState("x", "SightSee");
                // Holds the SightSee state for kSightSeeTimeInMinutes of Sim time (5 by default)
                // before rolling the moodlet.
                base.DoTimedLoop(HotairBalloon.kSightSeeTimeInMinutes);
                // Glorious view is rolled first. Only when it misses is the disgusted reaction
                // rolled, which plays its own state before adding the buff. A miss on both adds
                // nothing.
                if (RandomUtil.RandomChance(HotairBalloon.kGloriousViewChance))
                {
                    Actor.BuffManager.AddElement(HotairBalloon.kGloriousView, Origin.None);
                }
                else
                {
                    if (RandomUtil.RandomChance(HotairBalloon.kEwwwWhatsThatChance))
                    {
                        posture.CurrentStateMachine.RequestState("x", "SightSeeDisgusted");
                        Actor.BuffManager.AddElement(HotairBalloon.kEwwwWhatsThat, Origin.None);
                    }
                }
                posture.CurrentStateMachine.RequestState("x", "IdleStand");
                base.EndCommodityUpdates(true);
                base.StandardExit();
                // Queues another SightSee only when this rider's queue holds fewer than two
                // entries.
                Target.PushIdleInteractionOnSim(Actor);
                return true;
            }

            /// <summary>
            /// Forced animation and binoculars are undone only when StandardEntry ran.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    DestroyProps();
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Menu entry for a proposal. It hands over to ProposalSocial with this rider as initiator
        /// and the partner as target.
        /// </summary>
        private sealed class Proposal : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, Proposal>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Needs a riding Sim with a partner seated and ProposalTest to pass for the pair.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    Sim otherSim = target.GetOtherSim(a);
                    if (otherSim == null)
                    {
                        return false;
                    }
                    return target.ProposalTest(a, otherSim, isAutonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Proposal", new object[0]);
                }
            }

            protected override bool Run()
            {
                Sim otherSim = Target.GetOtherSim(Actor);
                if (otherSim != null)
                {
                    InteractionInstance instance = HotairBalloon.ProposalSocial.Singleton.CreateInstance(otherSim, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    base.TryPushAsContinuation(instance);
                }
                return true;
            }
        }

        /// <summary>
        /// Marriage proposal between the two riders. The initiator animates on its own machine and
        /// reports acceptance or rejection; the partner's linked copy loops until told to exit.
        /// </summary>
        public class ProposalSocial : SocialInteraction
        {
            public static readonly Definition Singleton = new Definition();

            public class Definition : SocialInteractionDefinition<ProposalSocial>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Requires a riding actor with a partner; the remaining checks are delegated to
                /// ProposalTest on the actor's balloon.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture myPosture = actor.Posture as InBalloonPosture;
                    if (myPosture == null)
                    {
                        return false;
                    }
                    Sim otherSim = myPosture.Balloon.GetOtherSim(actor);
                    if (otherSim == null)
                    {
                        return false;
                    }
                    return myPosture.Balloon.ProposalTest(actor, target, autonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "Proposal", new object[0]);
                }
            }
            /// <summary>
            /// True on the linked copy created for the partner.
            /// </summary>
            private bool mIsSocialTarget;
            /// <summary>
            /// Ring and ring-box props for each participant. They are created only on the accepted
            /// path and destroyed in Cleanup when present.
            /// </summary>
            private ObjectGuid mRingXProp;
            private ObjectGuid mRingBoxXProp;
            private ObjectGuid mRingYProp;
            private ObjectGuid mRingBoxYProp;

            /// <summary>
            /// Creates two rings and two ring boxes with forced animation and binds them as "ring",
            /// "ringBox", "ringY" and "ringBoxY" on the given machine.
            /// </summary>
            private void CreateProps(StateMachineClient smc)
            {
                mRingXProp = GlobalFunctions.CreateProp("WeddingRing", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mRingXProp, true);
                mRingBoxXProp = GlobalFunctions.CreateProp("RingBox", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mRingBoxXProp, true);
                mRingYProp = GlobalFunctions.CreateProp("WeddingRing", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mRingYProp, true);
                mRingBoxYProp = GlobalFunctions.CreateProp("RingBox", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Animation.ForceAnimation(mRingBoxYProp, true);
                smc.SetPropActor("ring", mRingXProp);
                smc.SetPropActor("ringBox", mRingBoxXProp);
                smc.SetPropActor("ringY", mRingYProp);
                smc.SetPropActor("ringBoxY", mRingBoxYProp);
            }

            /// <summary>
            /// Fades, detaches and destroys each of the four props that exists, so it is also
            /// harmless on the rejected path where none were made.
            /// </summary>
            private void DestroyProps()
            {
                if (mRingXProp.IsValid)
                {
                    Animation.ForceAnimation(mRingXProp, false);
                    GameObject gameObject = GameObject.GetObject(mRingXProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mRingBoxXProp.IsValid)
                {
                    Animation.ForceAnimation(mRingBoxXProp, false);
                    GameObject gameObject = GameObject.GetObject(mRingBoxXProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mRingYProp.IsValid)
                {
                    Animation.ForceAnimation(mRingYProp, false);
                    GameObject gameObject = GameObject.GetObject(mRingYProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
                if (mRingBoxYProp.IsValid)
                {
                    Animation.ForceAnimation(mRingBoxYProp, false);
                    GameObject gameObject = GameObject.GetObject(mRingBoxYProp);
                    if (gameObject != null)
                    {
                        gameObject.SetOpacity(0f, 0f);
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }

            /// <summary>
            /// Unlike WooHooSocial, StartSync runs before the posture check here. A Sim who has
            /// left the basket can therefore enter the sync before returning false.
            /// </summary>
            protected override bool Run()
            {
                if (!base.SafeToSync())
                {
                    return false;
                }
                if (this.LinkedInteractionInstance == null)
                {
                    HotairBalloon.ProposalSocial instance1 = HotairBalloon.ProposalSocial.Singleton.CreateInstance(this.Actor, this.Target, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as HotairBalloon.ProposalSocial;
                    if (instance1 == null)
                    {
                        return false;
                    }
                    instance1.mIsSocialTarget = true;
                    this.LinkedInteractionInstance = instance1;
                    this.Target.InteractionQueue.AddNext(instance1);
                }
                if (!base.StartSync(!this.mIsSocialTarget))
                {
                    return false;
                }
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                if (!this.mIsSocialTarget)
                {
                    // Only the initiator starts the social, and StartSocial sets Rejected.
                    base.StartSocial("Propose Marriage");
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    Animation.ForceAnimation(Target.ObjectId, true);
                    // Rejected path: plays "Proposal Rejected" on the initiator's machine with the
                    // partner as "y", with no ring props. The rejection is recorded, then both
                    // riders return to idle.
                    if (base.Rejected)
                    {
                        Target.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.SetActor("y", Target);
                        posture.CurrentStateMachine.EnterState("x", "EnterSocial");
                        posture.CurrentStateMachine.EnterState("y", "EnterSocial");
                        posture.CurrentStateMachine.SetParameter("XSimR", (posture.IsXActor ? YesOrNo.no : YesOrNo.yes));
                        posture.CurrentStateMachine.RequestState(false, "y", "Proposal Rejected");
                        posture.CurrentStateMachine.RequestState(true, "x", "Proposal Rejected");
                        posture.CurrentStateMachine.RequestState(false, "y", "ExitSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ExitSocial");
                        posture.CurrentStateMachine.RemoveActor(Target);
                        Target.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        SocialCallback.AddRejectedProposal(Actor, Target, GetInteractionName(), null, this);
                        Target.Posture.CurrentStateMachine.EnterState("x", "IdleStand");
                        posture.CurrentStateMachine.EnterState("x", "IdleStand");
                    }
                    else
                    {
                        Target.Posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ToFromSocial");
                        posture.CurrentStateMachine.SetActor("y", Target);
                        // Accepted path: rings are bound before entering the social, so they
                        // appear for the "Proposal" state.
                        CreateProps(posture.CurrentStateMachine);
                        posture.CurrentStateMachine.SetParameter("XSimR", (posture.IsXActor ? YesOrNo.no : YesOrNo.yes));
                        posture.CurrentStateMachine.EnterState("x", "EnterSocial");
                        posture.CurrentStateMachine.EnterState("y", "EnterSocial");

                        posture.CurrentStateMachine.RequestState(false, "y", "Proposal");
                        posture.CurrentStateMachine.RequestState(true, "x", "Proposal");
                        posture.CurrentStateMachine.RequestState(false, "y", "ExitSocial");
                        posture.CurrentStateMachine.RequestState(true, "x", "ExitSocial");
                        posture.CurrentStateMachine.RemoveActor(Target);
                        Target.Posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        posture.CurrentStateMachine.EnterState("x", "ToFromSocial");
                        // Sends the marriage-proposal event with the accepted flag set from
                        // !Rejected, true in this branch. The game's acceptance handling then
                        // runs.
                        EventTracker.SendEvent(new SocialEvent(EventTypeId.kMarriageProposal, Actor, Target, "Propose Marriage", false, !base.Rejected, false, CommodityTypes.Undefined));
                        SocialCallback.OnMarriageProposalAccepted(Actor, Target, GetInteractionName(), null, this);
                        // kGrandRomanticGesture goes to the proposer only.
                        Actor.BuffManager.AddElement(HotairBalloon.kGrandRomanticGesture, Origin.None);
                        Target.Posture.CurrentStateMachine.EnterState("x", "IdleStand");
                        posture.CurrentStateMachine.EnterState("x", "IdleStand");
                    }
                    // Ends the social, then adds the exit reason that ends the partner's DoLoop.
                    base.FinishSocial("Propose Marriage", true);
                    Target.AddExitReason(ExitReason.SimDecidedToExit);
                }
                else
                {
                    base.DoLoop(ExitReason.SimDecidedToExit);
                }
                base.FinishLinkedInteraction(this.mIsSocialTarget);
                base.EndCommodityUpdates(base.Rejected);
                base.StandardExit();
                base.WaitForSyncComplete();
                posture.Balloon.PushIdleInteractionOnSim(Actor);
                return true;
            }

            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    DestroyProps();
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Moves the airborne balloon, with its riders, to another lot and then lands there. An
        /// autonomous run picks the lot at random; a player-driven run opens a map picker.
        /// </summary>
        private sealed class FlyTo : Interaction<Sim, HotairBalloon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, HotairBalloon, FlyTo>, IInteractionProhibitsChildCare, InteractionDefinition
            {
                /// <summary>
                /// Needs a rider of this balloon with both heights off the ground and at least one
                /// destination. An empty destination list greys the entry out with the
                /// "NoShopsFound" tooltip.
                /// </summary>
                protected override bool Test(Sim a, HotairBalloon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InBalloonPosture posture = a.Posture as InBalloonPosture;
                    if (posture == null)
                    {
                        return false;
                    }
                    if (posture.Container != target)
                    {
                        return false;
                    }
                    if (target.mTargetHeight == HotairBalloon.BalloonHeight.OnGround || target.mCurrentHeight == HotairBalloon.BalloonHeight.OnGround)
                    {
                        return false;
                    }
                    if (HotairBalloon.GetValidFlyToLots(a).Count < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(HotairBalloon.LocalizeString(a.IsFemale, "NoShopsFound", new object[0]));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, HotairBalloon target, InteractionObjectPair iop)
                {
                    return HotairBalloon.LocalizeString(actor.IsFemale, "FlyTo", new object[0]);
                }
            }

            /// <summary>
            /// Every early exit queues SightSee, so the rider keeps an activity when the flight is
            /// called off.
            /// </summary>
            protected override bool Run()
            {
                InBalloonPosture posture = Actor.Posture as InBalloonPosture;
                if (posture == null)
                {
                    return false;
                }
                if (Target.mFlyStateMachine == null)
                {
                    return false;
                }
                // Both riders must pass CaregiverCheck, the actor first and then the partner if
                // present; either failing cancels the flight.
                if (!Actor.CaregiverCheck())
                {
                    Target.PushIdleInteractionOnSim(Actor);
                    return false;
                }
                Sim otherSim = Target.GetOtherSim(Actor);
                if (otherSim != null)
                {
                    if (!otherSim.CaregiverCheck())
                    {
                        Target.PushIdleInteractionOnSim(Actor);
                        return false;
                    }
                }
                // The destination list is rebuilt at run time, since lots may have changed since
                // the test.
                List<Lot> candidates = new List<Lot>(HotairBalloon.GetValidFlyToLots(Actor));
                Lot lot = null;
                if (base.Autonomous)
                {
                    lot = RandomUtil.GetRandomObjectFromList<Lot>(candidates);
                }
                else
                {
                    // The picker returns null when the player cancels or a dialog cannot open;
                    // both lead to the early exit below.
                    lot = ChooseLot(Actor, candidates);
                }
                if (lot == null)
                {
                    Target.PushIdleInteractionOnSim(Actor);
                    return false;
                }
                Vector3 position;
                // Picks a random spot on the lot; Vector3.Invalid means none was found and the
                // rider gets the "CouldNotFindLandingSpot" notice.
                position = lot.GetRandomPosition(true, true, TerrainType.Any, new sbyte[1]);
                if (position == Vector3.Invalid)
                {
                    Target.PushIdleInteractionOnSim(Actor);
                    Actor.ShowTNSIfSelectable(HotairBalloon.LocalizeString(Actor.IsFemale, "CouldNotFindLandingSpot", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    return false;
                }
                // A random forward is set as a starting value, but FindGoodLocation overwrites it
                // through its out parameter.
                Vector3 forward = RandomUtil.GetRandomDirXZ();
                FindGoodLocationBooleans options = FindGoodLocationBooleans.StayInSameTerrain;
                World.FindGoodLocationParams findLocParams = new World.FindGoodLocationParams(position, options);
                // The placement callback accepts every candidate, so only the StayInSameTerrain
                // option and the engine's own fit test limit the spot.
                findLocParams.PlacementCheckFunc = PlacementValidationFunc;
                // On success both position and forward are replaced with the spot found for the
                // balloon's footprint.
                if (!World.FindGoodLocation(Target.ObjectId, findLocParams, out position, out forward))
                {
                    Target.PushIdleInteractionOnSim(Actor);
                    Actor.ShowTNSIfSelectable(HotairBalloon.LocalizeString(Actor.IsFemale, "CouldNotFindLandingSpot", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive);
                    return false;
                }
                // Household and lot are captured before moving, so the caregiver monitor is
                // started for the lot being left.
                Household struggle = Actor.Household;
                Lot lotCurrent = Actor.LotCurrent;
                // The riders are parented to the basket slots, so moving and turning the balloon
                // carries them along.
                Target.SetPosition(position);
                Target.SetForward(forward);
                CaregiverRoutingMonitor.StartMonitoring(struggle, lotCurrent);
                // Every successful flight ends with Land queued as a continuation, so the balloon
                // comes down at the destination.
                InteractionInstance continuation = HotairBalloon.Land.Singleton.CreateInstance(Target, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                base.TryPushAsContinuation(continuation);
                return true;
            }

            private bool PlacementValidationFunc(float posX, float posY, float posZ, float absAngle)
            {
                return true;
            }
        }
        #endregion

        #region Methods
        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers all nine balloon interactions. The posture adds none of its own, so this is
        /// the complete menu for both the balloon and its riders.
        /// </summary>
        public override void OnStartup()
        {
            base.AddInteraction(SitInBalloon.Singleton);
            base.AddInteraction(StandFromBalloon.Singleton);
            base.AddInteraction(Raise.Singleton);
            base.AddInteraction(Land.Singleton);
            base.AddInteraction(WooHoo.Singleton);
            base.AddInteraction(Drink.Singleton);
            base.AddInteraction(SightSee.Singleton);
            base.AddInteraction(Proposal.Singleton);
            base.AddInteraction(FlyTo.Singleton);
        }

        /// <summary>
        /// Returns the balloon to the state of a fresh, empty, grounded balloon: no seats, both
        /// heights OnGround, no balloon machine and the footprint off. It is run before base reset,
        /// dispose and destroy. It does not touch riders' postures or state machines.
        /// </summary>
        void Cleanup()
        {
            mLeftActorId = 0;
            mRightActorId = 0;
            mCurrentHeight = BalloonHeight.OnGround;
            mTargetHeight = BalloonHeight.OnGround;
            mFlyStateMachine = null;
            base.DisableFootprint("pathingToggle_ftp");
        }

        /// <summary>
        /// Clears balloon state before the base reset, which resets the riders through their
        /// postures' OnReset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            Cleanup();
            base.DoReset(resetInformation);
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        public override void Destroy()
        {
            Cleanup();
            base.Destroy();
        }

        /// <summary>
        /// Seat id 0 means empty and yields null. Otherwise the Sim is looked up by description id,
        /// which is null when that Sim is not currently instantiated.
        /// </summary>
        private Sim GetLeftSim()
        {
            Sim createdSim = null;
            if (mLeftActorId != 0)
            {
                createdSim = SimDescription.GetCreatedSim(mLeftActorId);
            }
            return createdSim;
        }

        private Sim GetRightSim()
        {
            Sim createdSim = null;
            if (mRightActorId != 0)
            {
                createdSim = SimDescription.GetCreatedSim(mRightActorId);
            }
            return createdSim;
        }

        /// <summary>
        /// Returns the Sim in the other seat. The right-seat actor gets the left Sim, and the
        /// left-seat actor gets the right Sim. A Sim in neither seat gets null. Example: left = A,
        /// right = 0, actor A returns GetRightSim(), which is null.
        /// </summary>
        private Sim GetOtherSim(Sim actor)
        {
            if (actor.SimDescription.SimDescriptionId == mRightActorId)
            {
                return GetLeftSim();
            }
            if (actor.SimDescription.SimDescriptionId == mLeftActorId)
            {
                return GetRightSim();
            }
            return null;
        }

        /// <summary>
        /// Idle filler: queues SightSee only for a non-null Sim whose queue holds fewer than two
        /// entries, so a Sim with other plans queued is not interrupted.
        /// </summary>
        private void PushIdleInteractionOnSim(Sim actor)
        {
            if (actor != null && (actor.InteractionQueue.Count < 2))
            {
                // Queued at High priority with a -1 modifier, as autonomous and cancellable.
                InteractionInstance interactionInstance = HotairBalloon.SightSee.Singleton.CreateInstance(this, actor, new InteractionPriority(InteractionPriorityLevel.High, -1f), true, true);
                actor.InteractionQueue.Add(interactionInstance);
            }
        }

        /// <summary>
        /// Used only by SitInBalloon's call-over. It returns null when a second rider is already
        /// seated, so nobody is invited into a full basket.
        /// </summary>
        private Sim FindRomanticSimToRideWith(Sim actor)
        {
            if ((GetOtherSim(actor) != null))
            {
                return null;
            }
            // Scans Sims on the actor's current lot in enumeration order and returns the first,
            // other than the actor, with whom the actor is in a romantic relationship.
            IEnumerable<Sim> sims = actor.LotCurrent.GetSims();
            if (sims == null)
            {
                return null;
            }
            foreach (Sim sim in sims)
            {
                if ((sim != actor) && (actor.IsInRomanticRelationshipWith(sim)))
                {
                    return sim;
                }
            }
            return null;
        }

        /// <summary>
        /// Shared by Proposal and ProposalSocial. It checks, in order: the balloon is up, the Sims
        /// are distinct, both are older than teen, neither is a non-playable ghost, and neither is
        /// a robot, imaginary friend or mummy. The game's own proposal test is last.
        /// </summary>
        private bool ProposalTest(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (this.mCurrentHeight == BalloonHeight.OnGround || this.mTargetHeight == BalloonHeight.OnGround)
            {
                return false;
            }
            if (a == b)
            {
                return false;
            }
            if (a.SimDescription.TeenOrBelow || b.SimDescription.TeenOrBelow)
            {
                return false;
            }
            // The tooltip is set before the ghost and occult checks, so failing those shows
            // "ProposalTooltip". Earlier failures leave the tooltip untouched, and the final test
            // may replace it through the ref parameter.
            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(HotairBalloon.LocalizeString(a.IsFemale, "ProposalTooltip", new object[0]));
            if ((a.SimDescription.IsGhost && !a.SimDescription.IsPlayableGhost) || (b.SimDescription.IsGhost && !b.SimDescription.IsPlayableGhost))
            {
                return false;
            }
            if (a.SimDescription.IsRobot || a.SimDescription.IsImaginaryFriend || a.SimDescription.IsMummy || b.SimDescription.IsRobot || b.SimDescription.IsImaginaryFriend || b.SimDescription.IsMummy)
            {
                return false;
            }
            return SocialTest.TestProposeMarriage(a, b, null, autonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Shared by WooHoo and WooHooSocial: the balloon must be up and the Sims distinct, then
        /// romance is checked. The "WooHooTooltip" is set only once the first two checks pass.
        /// </summary>
        private bool WooHooTest(Sim a, Sim b, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (this.mCurrentHeight == BalloonHeight.OnGround || this.mTargetHeight == BalloonHeight.OnGround)
            {
                return false;
            }
            if (a == b)
            {
                return false;
            }
            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(HotairBalloon.LocalizeString(a.IsFemale, "WooHooTooltip", new object[0]));
            return a.CanGetRomantic(b, true);
        }

        /// <summary>
        /// Writes each seated Sim's current position back to itself. Raise and Land call it right
        /// after requesting a new balloon height state; empty seats are skipped.
        /// </summary>
        private void UpdateSimPositions()
        {
            Sim leftSim = this.GetLeftSim();
            if (leftSim != null)
            {
                leftSim.SetPosition(leftSim.Position);
            }
            Sim rightSim = this.GetRightSim();
            if (rightSim != null)
            {
                rightSim.SetPosition(rightSim.Position);
            }
        }

        /// <summary>
        /// Every lot from AllLotsWithoutCommonExceptions is kept, except the actor's current lot
        /// and lots of the hot-air-balloon-ride commercial subtype. An empty result makes FlyTo's
        /// test fail.
        /// </summary>
        public static List<Lot> GetValidFlyToLots(Sim actor)
        {
            List<Lot> flyToLots = new List<Lot>();
            foreach (Lot shopLot in LotManager.AllLotsWithoutCommonExceptions)
            {
                if (actor.LotCurrent != shopLot && shopLot.CommercialLotSubType != CommercialLotSubType.kEP8_HotAirBalloonRide)
                {
                    flyToLots.Add(shopLot);
                }
            }
            return flyToLots;
        }

        /// <summary>
        /// Builds one map tag per lot, omitting lots whose CreateMapTag returns null, and shows a
        /// picker with the car destination texts. It returns the picked lot, or null when nothing
        /// was picked.
        /// </summary>
        public static Lot ChooseLot(Sim actor, ICollection<Lot> lots)
        {
            List<IMapTagPickerInfo> tags = new List<IMapTagPickerInfo>();
            foreach (Lot lot in lots)
            {
                MapTag tag = lot.CreateMapTag(actor);
                if (tag != null)
                {
                    MapTagPickerLotInfo tagInfo = new MapTagPickerLotInfo(lot, tag.TagType);
                    tags.Add(tagInfo);
                }
            }
            string dialogText = "Gameplay/Objects/Vehicles/CarOwnable:PickADestination";
            string confirmText = "Gameplay/Objects/Vehicles/CarOwnable:ConfirmDestination";
            IMapTagPickerInfo destination = ChooseMapTag(tags, dialogText, confirmText);
            if (destination != null)
            {
                return LotManager.GetLot(destination.LotId);
            }
            return null;
        }

        /// <summary>
        /// Returns null without showing anything while the intro tutorial runs (unless it is being
        /// exited) or when a modal dialog cannot start. Otherwise it returns the picker's choice.
        /// </summary>
        private static IMapTagPickerInfo ChooseMapTag(List<IMapTagPickerInfo> candidates, string titleTextKey, string confirmTextKey)
        {
            string localizedString = Localization.LocalizeString(titleTextKey, new object[0]);
            string localizedConfirmText = Localization.LocalizeString(confirmTextKey, new object[0]);
            if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
            {
                return null;
            }
            if (!UIUtils.IsOkayToStartModalDialog())
            {
                return null;
            }
            return MapTagPickerDialog.Show(candidates, localizedString, localizedConfirmText);
        }
        #endregion
    }
}
