/*
 * Implements a baby walker. An adult puts a toddler into it, and the walker is then parented to
 * the toddler's root bone, so the toddler routes around wearing it until someone takes it out.
 * PutChildOnLotInWalker picks a toddler up and chains PutCarriedChildInWalker, which animates the
 * seating, gives the toddler InWalkerPosture and starts InWalkerIdle. That idle loop in turn
 * occasionally pushes Play or LearnToWalk. HoldChild, offered by the posture, runs TakeOut, which
 * parks the toddler with BeingPickedUp and hands it to the adult. The shared ride state (toddler
 * and adult IDs, state machine, saved object group, pickup and no-dragging flags) is restored
 * together by TakeOut, PreDispose and ObjectGroupSaving.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Misc;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills.Tours;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Careers.Detective;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildAndBuy;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Cooking;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Gameplay.SocialDelegates;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Actors.ActorComponents;
using StringTable = Sims3.Gameplay.Localization.StringTable;
using Sims3.Gameplay.Abstracts.Fireplaces;
using Sims3.Gameplay.ActorSystems.Preferences;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents.Actor;
using Sims3.Gameplay.EventSystem.Events.Listeners.Action;
using Sims3.Gameplay.EventSystem.Events.Base;
using static Sims3.Gameplay.EventSystem.Event;
using Sims3.Gameplay.EventSystem.Events;
using Sims3.Gameplay.EventSystem.Events.Base.Represents;
using Sims3.Gameplay.EventSystem.Events.Listeners;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The walker is occupied exactly while mChildSimId is non-zero and that toddler is
    /// instantiated, since Child is resolved from the ID on every read.
    /// </summary>
    [RuntimeExport]
    public class WalkerClassic : GameObject, INotHauntable, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// The class contains helpful information for a given sim when he or she is riding a baby walker
        /// </summary>
        public class InWalkerPosture : Posture
        {
            #region Constructors
            private InWalkerPosture() { }

            /// <summary>
            /// Subscribes three handlers on the toddler, and OnExitPosture and OnReset remove the
            /// same three, so any new subscription here must be undone in both places. The base
            /// posture binds to the walker's state machine as it is at construction time, so that
            /// machine must already be acquired.
            /// </summary>
            public InWalkerPosture(Sim child, WalkerClassic walker)
                : base(walker.mWalkerStateMachine)
            {
                mChild = child;
                mWalker = walker;

                mChild.OnExitReasonsAdded += OnExitReasonAdded;
                mChild.SimRoutingComponent.OnAboutToStartRoute += OnAboutToStartRoute;
                mChild.SimRoutingComponent.OnRoutingObstaclesEncounteredEvent += HandleRouteEvent_ObstaclesEncountered;
            }
            #endregion

            #region Posture Properties

            /// <summary>
            /// Reactions and routing stay allowed while seated, so the toddler can keep moving with
            /// the walker attached, but normal socials are refused.
            /// </summary>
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
                return true;
            }

            /// <summary>
            /// Returns false; idling while seated comes from the InWalkerIdle interaction, which
            /// StartWalkerIdle pushes.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get { return false; }
            }

            /// <summary>
            /// The walker is the container, which HoldChild.GetPostureCheckScore compares against
            /// when scoring a pick-up.
            /// </summary>
            public override IGameObject Container
            {
                get { return mWalker; }
            }

            public override string Name
            {
                // Resolves the key "Store/Objects/WalkerClassic:InWalker" through the outer
                // class's LocalizeString.
                get { return WalkerClassic.LocalizeString("InWalker"); }
            }
            #endregion Posture Properties

            #region Posture Functions

            /// <summary>
            /// Normally when a sim is picked up he or she will lose interactions that require routing.
            /// BabyWalkers do not have this restriction. My Child(s) can still route while riding.
            /// </summary>
            /// <param name="routingObject"></param>
            public void OnAboutToStartRoute(GameObject routingObject)
            {
                // Inserted as the next route action each time the toddler is about to route. The
                // null route is not used, because PerformAction reads the toddler's current route
                // itself after looking the toddler up by its description ID.
                WalkerFollowRouteAction wfra = new WalkerFollowRouteAction(mChild, null);
                mChild.SimRoutingComponent.InsertRouteActionNext(wfra);
            }

            /// <summary>
            /// Any obstacle adds a MinorObstacle exit reason to the toddler, and false is returned
            /// on every call whatever the obstacle list or the replan flag hold.
            /// </summary>
            public bool HandleRouteEvent_ObstaclesEncountered(ref List<ObjectGuid> obstacles, bool bForceReplan)
            {
                mChild.AddExitReason(ExitReason.MinorObstacle);
                return false;
            }

            public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
            {
                // Acts as a periodic hook: each motive decay update prunes the toddler's queue
                // down to walker-compatible interactions, and 0 is returned for every commodity
                // regardless of the hours passed.
                ClearInvalidInteractions(mChild);
                return 0f;
            }

            public override void OnInteractionQueueEmpty()
            {
                // Restarts InWalkerIdle whenever the toddler's queue drains, except while TakeOut
                // holds mToddlerBeingPickedUp. Pushing idle then would compete with the
                // BeingPickedUp interaction that holds the toddler during the hand-over.
                if ((mWalker != null) && (mChild != null) && !mWalker.mToddlerBeingPickedUp)
                {
                    mWalker.StartWalkerIdle(mChild);
                }
            }

            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                // SimInDepowerObject is always fully satisfied. BePickedUp is satisfied only for a
                // null target, the toddler itself or the walker. For example, a BePickedUp check
                // against some other object returns 0, the same check against the walker returns
                // 1, and every other commodity scores 0.
                if (condition == CommodityKind.SimInDepowerObject)
                {
                    return 1f;
                }
                else if (condition == CommodityKind.BePickedUp)
                {
                    if (target == null || target == mChild || target == Container)
                    {
                        return 1f;
                    }
                }
                return 0f;
            }

            protected override void PopulateInteractions()
            {
                // HoldChild is registered only here, against the walker, so the take-out option
                // exists only while a toddler holds this posture; OnStartup does not add it.
                AddInteraction(HoldChild.Singleton, mWalker);
            }

            public override InteractionInstance GetStandingTransition()
            {
                return mChild.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.SimInWaterObject, mChild.LotHome, AutonomySearchType.PostureTransition);
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override ScriptPosture GetSacsPostureParameter()
            {
                // The animation system is told the toddler sits, matching the EnterSitting and
                // InSeat states requested on the walker's state machine.
                return ScriptPosture.Sitting;
            }

            public override void OnExitPosture()
            {
                if (mChild != null)
                {
                    // Removes exactly the three handlers the constructor added, then lets the base
                    // posture finish its exit.
                    mChild.OnExitReasonsAdded -= OnExitReasonAdded;
                    mChild.SimRoutingComponent.OnAboutToStartRoute -= OnAboutToStartRoute;
                    mChild.SimRoutingComponent.OnRoutingObstaclesEncounteredEvent -= HandleRouteEvent_ObstaclesEncountered;
                }
                base.OnExitPosture();
            }

            /// <summary>
            /// On reset the state machine is disposed and the walker's reference to it is cleared,
            /// so later interactions see a null machine and exit early. The handlers are
            /// unsubscribed here, and null is returned.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if (mWalker.mWalkerStateMachine != null)
                {
                    mWalker.mWalkerStateMachine.Dispose();
                    mWalker.mWalkerStateMachine = null;
                }
                mChild.OnExitReasonsAdded -= OnExitReasonAdded;
                mChild.SimRoutingComponent.OnAboutToStartRoute -= OnAboutToStartRoute;
                mChild.SimRoutingComponent.OnRoutingObstaclesEncounteredEvent -= HandleRouteEvent_ObstaclesEncountered;
                return null;
            }

            public void OnExitReasonAdded(ExitReason exitReasonsAdded)
            {
                // Any exit reason added to the toddler triggers the same queue pruning as the
                // motive decay hook.
                ClearInvalidInteractions(mChild);
            }

            #endregion Posture Functions

            #region Posture Data Members
            /// <summary>
            /// The seated toddler and its walker; both are set once by the public constructor and
            /// read by the handlers above.
            /// </summary>
            public Sim mChild;

            public WalkerClassic mWalker;

            #endregion Posture Data Members
        }

        /// <summary>
        /// Interaction available on lot, called by Adults to put Toddlers on the lot into a Walker
        /// </summary>
        private sealed class PutChildOnLotInWalker : Interaction<Sim, Sim>
        {
            #region Interaction Definition

            /// <summary>
            /// Same key as the outer class, so "PutInWalker" resolves to
            /// "Store/Objects/WalkerClassic:PutInWalker", with the toddler passed as the format
            /// parameter.
            /// </summary>
            private const string sLocalizationKey = "Store/Objects/WalkerClassic";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            [DoesntRequireTuning]
            private sealed class SetupDefinition : InteractionDefinition<Sim, WalkerClassic, PutChildOnLotInWalker>
            {
                /// <summary>
                /// Always passes; this definition only generates per-toddler Definition entries,
                /// and those carry the real tests.
                /// </summary>
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, WalkerClassic target, List<InteractionObjectPair> results)
                {
                    // display putList, a list of the toddlers on lot
                    List<Sim> putList = new List<Sim>();
                    // Collects every toddler on the actor's current lot, including ones far from
                    // the walker, so each gets its own menu entry and the pickup step handles the
                    // distance.
                    List<Sim> simsOnLot = actor.LotCurrent.GetSims();
                    foreach (Sim s in simsOnLot)
                    {
                        if (s.SimDescription.Toddler)
                        {
                            putList.Add(s);
                        }
                    }

                    // move adult's carriedChild (if there is one) to the front of the putList
                    Sim carriedChild = null;
                    // A carried child counts only if it is a toddler; a carried baby is set back
                    // to null, so the lot-wide entries are offered instead.
                    if (actor.CarryingChildPosture != null)
                    {
                        carriedChild = actor.CarryingChildPosture.Child;
                    }
                    if ((carriedChild != null) && (carriedChild.SimDescription.Age != CASAgeGenderFlags.Toddler))
                    {
                        carriedChild = null;
                    }

                    // first possible interaction for adults: put carried child in walker
                    if (carriedChild != null)
                    {
                        // When the actor carries a toddler, at most one entry is produced, and
                        // only if a PutDownChild is already queued. The method then returns, so
                        // lot-wide entries are never offered while a toddler is in the actor's
                        // arms.
                        if (actor.CarryingChildPosture != null)
                        {
                            if (actor.InteractionQueue.HasInteractionOfType(PutDownChild.Singleton))
                            {
                                    // The Definition carries the walker and the prebuilt menu
                                    // text. The pair's target is the toddler, and the empty array
                                    // is what GetPath returns.
                                    Definition definition = new Definition(target, PutChildOnLotInWalker.LocalizeString("PutInWalker", carriedChild), new string[0]);
                                    InteractionObjectPair pair = new InteractionObjectPair(definition, carriedChild);
                                    results.Add(pair);
                            }
                        }
                        return;
                    }

                    // second set of possible interactions for adults: put toddlers on the lot in walker
                    //     (allows sim to be put in walker that is too far away to path directly to walker
                    putList.Remove(carriedChild);
                    // One entry per toddler. Each pair targets that toddler, while the walker
                    // travels inside the Definition rather than as the pair's target.
                    if (putList.Count > 0)
                    {
                        foreach (Sim child in putList)
                        {
                            Definition definition = new Definition(target, PutChildOnLotInWalker.LocalizeString("PutInWalker", child), new string[0]);
                            InteractionObjectPair pair = new InteractionObjectPair(definition, child);
                            results.Add(pair);

                        }
                    }
                }
            }

            /// <summary>
            /// Per-toddler definition whose target is the toddler. The walker, menu text and path
            /// are fixed by the three-argument constructor that SetupDefinition.AddInteractions
            /// calls.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, PutChildOnLotInWalker>
            {
                public Definition() {}

                public Definition(WalkerClassic walker, string menuText, string[] menuPath)
                {
                    mWalker = walker;
                    mMenuText = menuText;
                    mMenuPath = menuPath;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return mMenuText;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden rather than greyed out when the walker already has a rider or the
                    // game's pick-up rules reject this actor and toddler. Child is null only while
                    // mChildSimId is 0 or that sim is not instantiated.
                    if ((mWalker.Child != null) || (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters)))
                    {
                        return InteractionTestResult.Gen_NotVisible;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Repeats the occupancy check on the typed test path.
                    return mWalker.Child == null;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }

                public WalkerClassic mWalker;

                public string mMenuText;

                public string[] mMenuPath;
            }
            #endregion Interaction Definition

            #region Interaction Functions
            protected override bool Run()
            {
                Definition myDef = base.InteractionDefinition as Definition;
                // PickUpChild runs inline first. Only if it succeeds is PutCarriedChildInWalker
                // queued as a continuation, reusing this interaction's priority and cancel
                // setting. If the pickup fails, nothing is queued and false is returned.
                InteractionInstance pickUp = PickUpChild.Singleton.CreateInstance(Target, Actor, this.GetPriority(), false, this.CancellableByPlayer);
                if (!pickUp.RunInteraction())
                {
                    return false;
                }
                // Targets the walker taken from the Definition, because this interaction's own
                // target is the toddler.
                PutCarriedChildInWalker PCCINW = PutCarriedChildInWalker.Singleton.CreateInstance(myDef.mWalker, this.Actor, this.GetPriority(), false, this.CancellableByPlayer) as PutCarriedChildInWalker;
                Actor.InteractionQueue.TryPushAsContinuation(this, PCCINW);
                return true;
            }
            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new SetupDefinition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction which allows adults to put their carried child into the walker
        /// </summary>
        private sealed class PutCarriedChildInWalker : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction displayed on adults carrying a toddler to allow them to put the toddler into the babywalker
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, PutCarriedChildInWalker>, IOverridesCalculateScore
            {
                /// <summary>
                /// Offered only when the walker is idle and empty, no PutDownChild is queued and
                /// the actor carries a toddler. The queued-PutDownChild case is covered by
                /// PutChildOnLotInWalker's carried-child entry instead.
                /// </summary>
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }
                    if (a.InteractionQueue.HasInteractionOfType(PutDownChild.Singleton))
                    {
                        return false;
                    }
                    if ((a.CarryingChildPosture == null) || (a.CarryingChildPosture.Child == null) || (!a.CarryingChildPosture.Child.SimDescription.Toddler))
                    {
                        return false;
                    }
                    if (target.Child != null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    // Names the carried toddler when there is one; otherwise it falls back to the
                    // plain "PutIn" string.
                    if ((actor.CarryingChildPosture != null) && (actor.CarryingChildPosture.Child != null))
                    {
                        return LocalizeString("PutInWalker", actor.CarryingChildPosture.Child);
                    }
                    return LocalizeString("PutIn");
                }

                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    // Scores 0 in posture-transition searches, so it contributes nothing there;
                    // other searches use the standard object score.
                    if (autonomy.CurrentSearchType == AutonomySearchType.PostureTransition)
                    {
                        return 0f;
                    }
                    else
                    {
                        return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                    }
                }
            }
            #endregion Interaction Definition

            #region Interaction Functions
            /// <summary>
            /// The instance test always passes. Run rechecks the carried toddler and occupancy
            /// itself, since both can change between queueing and running.
            /// </summary>
            public override bool Test()
            {
                return true;
            }
            protected override bool Run()
            {
                // The walker's position is sampled before routing. If it differs after
                // RouteToSlot, the walker was moved meanwhile and the put-in is abandoned.
                Vector3 pickPosition = base.Target.Position;
                if ((base.Actor == null) || (base.Target == null))
                {
                    return false;
                }

                if ((base.Actor.CarryingChildPosture == null) || (base.Actor.CarryingChildPosture.Child == null))
                {
                    return false;
                }

                Sim child = base.Actor.CarryingChildPosture.Child;
                if (child == null)
                {
                    return false;
                }
                
                if ((base.Target.InUse) || (base.Target.Child != null))
                {
                    return false;
                }
                // mNoDragging makes InUse true, which blocks live dragging and fails this
                // definition's Test for other actors while this actor routes. Every early return
                // below clears it again.
                Target.mNoDragging = true;

                // Routes to the walker's FrontAttach slot; on failure nothing is changed apart
                // from the flag reset.
                if (!Actor.RouteToSlot(Target, Slots.FrontAttach))
                {
                    Target.mNoDragging = false;
                    return false;
                }
                if (pickPosition != Target.Position)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // Rechecked after routing, because another toddler may have been seated while this
                // actor walked over.
                if (Target.Child != null)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // Hands the toddler into a joint interaction. If this fails, no IDs are recorded
                // and the walker stays empty.
                if (! ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.Hot, "PutIn"))
                {
                    Target.mNoDragging = false;
                    return false;
                }
                // From here Child and Adult resolve to these sims, so the walker counts as
                // occupied before any animation runs.
                Target.mChildSimId = child.SimDescription.SimDescriptionId;
                Target.mAdultSimId = Actor.SimDescription.SimDescriptionId;
                StandardEntry();

                // This first machine animates both sims: x is the adult, y the toddler and
                // kObjectName the walker. Both enter from EnterCarrying, the toddler is placed in
                // the seat, and the adult exits standing.
                Target.mWalkerStateMachine = StateMachineClient.Acquire(child, kStateMachineName);
                Target.mWalkerStateMachine.SetActor("x", Actor);
                Target.mWalkerStateMachine.SetActor("y", child);
                Target.mWalkerStateMachine.SetActor(kObjectName, Target);
                Target.mWalkerStateMachine.EnterState("x", "EnterCarrying");
                Target.mWalkerStateMachine.EnterState("y", "EnterCarrying");

                BeginCommodityUpdates();

                // SnapToddler puts the toddler at the walker before the seat animation. The carry
                // posture's social boost is removed as the carry ends.
                Actor.CarryingChildPosture.SnapToddler(Target);
                Actor.CarryingChildPosture.RemoveSocialBoost();

                Target.mWalkerStateMachine.RequestState(false, "x", "PutInSeat");
                Target.mWalkerStateMachine.RequestState(true, "y", "PutInSeat");
                Target.mWalkerStateMachine.RequestState(false, "x", "ExitStanding");
                                
                EndCommodityUpdates(true);

                // The posture is built while the first machine is still in mWalkerStateMachine, so
                // it binds to that one. Its constructor also starts redirecting the toddler's
                // routing.
                InWalkerPosture inWalker = new InWalkerPosture(child, Target);
                child.Posture = inWalker;

                // The adult returns to standing and is removed from the machine before the joint
                // child interaction is finished.
                Actor.Posture = Actor.Standing;
                Target.mWalkerStateMachine.RemoveActor("x");
                StandardExit();
                ChildUtils.FinishObjectInteractionWithChild(this, child);

                // A second machine is acquired with only the toddler and walker and replaces the
                // first in mWalkerStateMachine. Idle, Play, LearnToWalk and TakeOut all read this
                // field afterwards.
                Target.mWalkerStateMachine = StateMachineClient.Acquire(child, WalkerClassic.kStateMachineName);
                Target.mWalkerStateMachine.SetActor("y", child);
                Target.mWalkerStateMachine.SetActor(WalkerClassic.kObjectName, Target);

                Target.mWalkerStateMachine.EnterState("y", "EnterSitting");
                Target.mWalkerStateMachine.RequestState(false, "y", "InSeat");

                // Gives the toddler the BabyWalking skill, whose gain modifier LearnToWalk
                // adjusts, and requests the WalkXTime walk style for routing while seated.
                child.SkillManager.AddElement(SkillNames.BabyWalking);
                child.SimRoutingComponent.RequestWalkStyle(Sim.WalkStyle.WalkXTime);
                
                // Records the walker's object group before attaching it to the toddler. TakeOut,
                // PreDispose and ObjectGroupSaving move the walker back into this group, and 0
                // means there is nothing to restore.
                Target.mBackupGroupId = Target.ObjectGroupId;

                Vector3 setPos = Vector3.Zero;
                Vector3 setDir = Vector3.Zero;
                // Parents the walker to the toddler's root bone with zero position and direction
                // offsets, so the walker follows the toddler as it routes. The bone name is passed
                // as its 32-bit string hash.
                uint setBoneName = ResourceUtils.HashString32("b__ROOT__");
                TransformParentingReturnCode attachResult = Slots.AttachToBone(Target.ObjectId, child.ObjectId, setBoneName, false, ref setPos, ref setDir, 0f);
                if (attachResult != TransformParentingReturnCode.Success)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // Stays disabled for the ride; TakeOut and PreDispose enable it again.
                child.DisablePieMenuOnSim = true;
                
                Target.StartWalkerIdle(child);
                
                Target.mNoDragging = false;

                // Other queued copies of this interaction are removed from the actor. They are
                // collected first, so the queue is not changed while its list is being enumerated.
                List<InteractionInstance> cancelInteractions = new List<InteractionInstance>();
                foreach (InteractionInstance i in Actor.InteractionQueue.InteractionList)
                {
                    if (i is WalkerClassic.PutCarriedChildInWalker)
                    {
                        cancelInteractions.Add(i);
                    }
                }
                if (cancelInteractions.Count > 0)
                {
                    foreach (InteractionInstance i in cancelInteractions)
                    {
                        Actor.InteractionQueue.RemoveInteractionByRef(i);
                    }
                }

                return true;
            }
            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction which allows Sims to hold Toddlers who are in the WalkerClassic
        /// </summary>
        private sealed class HoldChild : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction is displayed on the WalkerClassic, with pie menu and wants pickup postures
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, WalkerClassic, HoldChild>, IOverridesAgeTests, IProvidesPostureCheckScore, IOverridesCalculateScore
            {
                /// <summary>
                /// Hidden when the pick-up rules fail. Otherwise the typed test runs, and it needs
                /// a seated toddler whose posture is still InWalkerPosture.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Gen_NotVisible;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(Sim actor, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Child == null)
                    {
                        return false;
                    }
                    if (!(target.Child.Posture is InWalkerPosture))
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    if (target.Child == null)
                    {
                        return "";
                    }
                    return WalkerClassic.LocalizeString("TakeOut", target.Child);
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.TestTargetAgeNotChild;
                }

                public float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target)
                {
                    // For BePickedUp, the pair scores 1 when its target is the container of the
                    // given sim's current posture, which is the walker holding it. Every other
                    // case defers to the shared helper.
                    if (condition == CommodityKind.BePickedUp)
                    {
                        Sim pet = target as Sim;
                        if ((pet != null) && (iop.Target == pet.Posture.Container))
                        {
                            return 1f;
                        }
                    }
                    return InteractionDefinitionUtilities.GetPostureCheckScore(condition, iop, target);
                }

                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    // Outside posture-transition searches, the base score is scaled by a
                    // multiplier built from the seated toddler: 2 if crying, else 0, plus two
                    // commodity conversions. For example, a crying toddler whose conversions
                    // return 0.5 and 0.25 gets 2.75 times the base score, and a calm toddler with
                    // both at 0 scores 0. With no toddler the result is 0. In posture transitions
                    // the multiplier stays 1.
                    float multiplier = 1f;
                    if (autonomy.CurrentSearchType != AutonomySearchType.PostureTransition)
                    {
                        WalkerClassic walker = interactionObjectPair.Target as WalkerClassic;
                        Sim child = ((walker != null) ? walker.Child : null);
                        if (child == null)
                        {
                            return 0f;
                        }
                        multiplier = (child.IdleManager.IsCrying) ? 2f : 0f;
                        multiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(child, CommodityKind.AgeGroupoid);
                        multiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(child, CommodityKind.ToddlerPoints);
                    }
                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * multiplier;
                }
            }
            #endregion Interaction Definition

            #region Interaction Functions
            protected override bool Run()
            {
                if (Target.Child == null)
                {
                    return false;
                }

                // TakeOut runs inline with this interaction's priority. It is hidden when
                // HoldChild itself is the queue's transition interaction. Its result is ignored,
                // and true is returned either way.
                InteractionInstance bbo = TakeOut.Singleton.CreateInstance(Target, Actor, this.GetPriority(), false, this.CancellableByPlayer);
                bbo.Hidden = Actor.InteractionQueue.TransitionInteraction == this;

                BeginCommodityUpdates();
                bbo.RunInteraction();
                EndCommodityUpdates(true);
                return true;
            }

            private void OnFailed(Sim s, float f)
            {
                // Adds a Finished exit reason to the actor.
                Actor.AddExitReason(ExitReason.Finished);
            }
            #endregion Interaction Functions

            #region Interaction Singleton

            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction to take a toddler out of the babywalker
        /// </summary>
        private sealed class TakeOut : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// This interaction is for sims in possession of a postured child
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, TakeOut>
            {
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Gen_NotVisible;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Blocked while a pickup is already in progress or the walker is empty. Autonomous
                /// pickups also wait while the toddler is busy with TakeOut, LearnToWalk, Play or
                /// GoHere, and an actor already carrying a child cannot take another.
                /// </summary>
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mToddlerBeingPickedUp)
                    {
                        return false;
                    }
                    if (target.Child == null)
                    {
                        return false;
                    }
                    else
                    {
                        if ((isAutonomous) && (target.ToddlerIsBusy(target.Child)))
                        {
                            return false;
                        }
                    }
                    if (a.CarryingChildPosture != null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    if (target.Child == null)
                    {
                        return "";
                    }
                    return WalkerClassic.LocalizeString("TakeOut", target.Child);
                }
            }
            #endregion Interaction Definition

            #region Interaction Functions
            protected override bool Run()
            {
                // if target is currently being picked up by another Sim that was already coming for him, return
                if (Target.mToddlerBeingPickedUp)
                {
                    // Checked again at run time, because another actor may have started a pickup
                    // after this one was queued.
                    return false;
                }
                Sim child = Target.Child;
                if (child == null)
                {
                    return false;
                }

                // replan the route right before doing the interaction, since toddlers move around a lot
                // check that toddler is not busy _ but also allow BeingPickedUp (the last interaction pushed before pickup)
                // iterate while the toddler is busy _ this allows picking up the toddler before he starts another interaction
                // after the toddler becomes idle, even if route is planned quickly
                // while we re-route, we haven't changed the actor's situation, so don't reset
                Target.mToddlerBeingPickedUp = true;
                // The flag set above makes InUse true, fails Play and LearnToWalk tests, stops the
                // posture restarting idle and makes InWalkerIdle cancel queued GoHere. Each pass
                // routes to FrontAttach, or falls back to the dynamic radius given by 1.5 and 2,
                // then cancels all the toddler's interactions. Passes repeat until the toddler is
                // not busy and its queue is empty. If both routes fail, the flag is cleared and
                // the pickup abandoned.
                do
                {
                    if ((!Actor.RouteToSlot(Target, Slots.FrontAttach)) && (!Actor.RouteToDynamicObjectRadius(Target, 1.5f, 2f, null, null)))
                    {
                        Target.mToddlerBeingPickedUp = false;
                        return false;
                    }
                    child.InteractionQueue.CancelAllInteractions();
                }
                while ((Target.ToddlerIsBusy(child)) || (child.InteractionQueue.Count > 0));

                // make sure that toddler hasn't moved
                Vector3 pickPosition = Target.Position;
                // The final approach must reach the slot itself, without the radius fallback. The
                // position is sampled before this route and compared after it, so a walker that
                // moved during the approach aborts the pickup.
                if (!Actor.RouteToSlot(Target, Slots.FrontAttach))
                {
                    Target.mToddlerBeingPickedUp = false;
                    return false;
                }

                // make sure that toddler didn't start doing anything, extra check for after both sim and toddler stop moving
                if (Target.ToddlerIsBusy(child))
                {
                    Target.mToddlerBeingPickedUp = false;
                    return false;
                }
                if (Target.Position != pickPosition)
                {
                    Target.mToddlerBeingPickedUp = false;
                    return false;
                }

                // push BeingPickedUp with a high priority to (a) interrupt LearnToWalk etc, (b) lock walker until pickup complete
                BeingPickedUp HoldChild = BeingPickedUp.Singleton.CreateInstance(Target, child, new InteractionPriority(InteractionPriorityLevel.High), true, false) as BeingPickedUp;
                // BeingPickedUp sleeps while the flag is set, so it occupies the toddler's queue
                // until this method clears the flag. It is pushed at High priority with the walker
                // as target.
                child.InteractionQueue.Add(HoldChild);

                // The hand-over animation needs the walker's machine. Without it, for example
                // after the posture's OnReset disposed it, the flag is cleared and false is
                // returned.
                if (Target.mWalkerStateMachine != null)
                {
                    Target.mWalkerStateMachine.SetActor("x", Actor);
                    Target.mWalkerStateMachine.SetActor("y", child);
                    Target.mWalkerStateMachine.SetActor(kObjectName, Target);
                    Target.mWalkerStateMachine.EnterState("x", "EnterStanding");
                    Target.mWalkerStateMachine.EnterState("y", "EnterStanding");

                    BeginCommodityUpdates();

                    // need to unparent the toddler, otherwise the adult is stuck within his arms
                    Target.UnParent();
                    // The walker is unparented and detached from the toddler's bone before the
                    // PickUp animations are requested.
                    Slots.DetachFromSlot(Target.ObjectId);
                    
                    Target.mWalkerStateMachine.RequestState(false, "x", "PickUp");
                    Target.mWalkerStateMachine.RequestState(true, "y", "PickUp");
                    Target.mWalkerStateMachine.RequestState(false, "x", "ExitCarrying");
                    Target.mWalkerStateMachine.RequestState(true, "y", "ExitCarrying");

                    EndCommodityUpdates(true);

                    // CarryChild puts the toddler in the adult's arms. Only after that is the
                    // walker returned to its saved object group and the ride state cleared.
                    ChildUtils.CarryChild(Actor, child, false);

                    // Returns the walker to the group recorded at attach time, then zeroes the
                    // backup so PreDispose and ObjectGroupSaving no longer act on it.
                    World.MoveObjectToObjectManager(Target.ObjectId, Target.mBackupGroupId);
                    Target.mBackupGroupId = 0;
                    Target.mWalkerStateMachine = null;
                    // Clearing the flag ends BeingPickedUp's wait on the toddler's side. Zeroing
                    // mChildSimId below makes Child null, which ends the ride.
                    Target.mToddlerBeingPickedUp = false;

                    child.DisablePieMenuOnSim = false;
                    Target.mChildSimId = 0;
                    Target.mAdultSimId = 0;

                    return true;
                }
                Target.mToddlerBeingPickedUp = false;
                return false;
            }
            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction is in the WalkerClassic stack while a toddler is being picked up, and runs until the toddler is no longer in WalkerClassic
        /// </summary>
        private sealed class BeingPickedUp : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction is never displayed
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, BeingPickedUp>, IOverridesAgeTests
            {
                /// <summary>
                /// Always passes, so TakeOut can push it whatever the toddler's state.
                /// </summary>
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    if (target.Child == null)
                    {
                        return "";
                    }
                    return WalkerClassic.LocalizeString("TakeOut", target.Child);
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.TestTargetAgeNotChild;
                }
            }
            #endregion Interaction Definition

            #region Interaction Functions
            protected override bool Run()
            {
                // Sleeps one step at a time until mToddlerBeingPickedUp is cleared, which TakeOut
                // does when it finishes or gives up and PreDispose does on reset.
                while (Target.mToddlerBeingPickedUp)
                {
                    Simulator.Sleep(1);
                }
                return true;
            }
            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction lasts for a few minutes while bouncing with feet on the ground.
        /// </summary>
        private sealed class LearnToWalk : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction is displayed for Toddlers who are in the WalkerClassic and cannot walk
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, LearnToWalk>
            {
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the seated toddler can pick this, never during a pickup, and only until
                    // ChildUtils reports that it can walk.
                    if ((a != target.Child) || (target.mToddlerBeingPickedUp))
                    {
                        return false;
                    }


                    if (ChildUtils.ToddlerCanWalk(a))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    return WalkerClassic.LocalizeString("LearnToWalk");
                }
            }
            #endregion Interaction Definition

            #region Interaction Functions
            /// <summary>
            /// Compared with the loop lifetime on each tick; once the lifetime exceeds 15, the loop
            /// ends with a Finished reason.
            /// </summary>
            private float kLearnToWalkDuration = 15f;

            protected override bool Run()
            {
                Sim child = base.Target.Child;
                if (child == null)
                {
                    return false;
                }

                if (Target.mWalkerStateMachine == null)
                {
                    return false;
                }
                Target.mWalkerStateMachine.SetActor("y", child);
                Target.mWalkerStateMachine.SetActor(WalkerClassic.kObjectName, Target);

                // The SuperToddler occult type or the TalentedCrawler trait adds 1.5 to the
                // BabyWalking gain modifier for this lesson. The same amount is subtracted
                // afterwards; for other toddlers 0 is subtracted, so the modifier is unchanged.
                float myWalkBonus = 0f;
                if ((child.OccultManager.HasOccultType(OccultTypes.SuperToddler)) || (child.TraitManager.HasElement(TraitNames.TalentedCrawler)))
                {
                    myWalkBonus = 1.5f;
                    child.SkillManager.AddToSkillGainModifier(SkillNames.BabyWalking, myWalkBonus);
                }

                BeginCommodityUpdates();
                DoLoop(ExitReason.Default, LearnLoopDelegate, Target.mWalkerStateMachine);
                EndCommodityUpdates(true);

                // Idle is restarted before the parent buffs are handed out.
                Target.StartWalkerIdle(child);

                // give the toddler's parent(s) the proud parent moodlet if present
                if ((Actor.Genealogy != null) && (Actor.Genealogy.Parents != null))
                {
                    // Each parent with an instantiated sim gets the walker proud-parent buff,
                    // unless it already has that buff or the play-pen one. Parents without a
                    // SimDescription or a created sim are skipped.
                    foreach (Genealogy genealogyParent in Actor.Genealogy.Parents)
                    {
                        SimDescription parentSD = genealogyParent.IMiniSimDescription as SimDescription;
                        if (parentSD != null)
                        {
                            Sim parentSim = parentSD.CreatedSim;
                            if (parentSim != null)
                            {
                                if (!parentSim.BuffManager.HasElement(kWalker_ProudParent) && !parentSim.BuffManager.HasElement(kPlayPen_ProudParent))
                                {
                                    parentSim.BuffManager.AddElement(kWalker_ProudParent, Origin.None);
                                }
                            }
                        }
                    }
                }

                child.SkillManager.SubtractFromSkillGainModifier(SkillNames.BabyWalking, myWalkBonus);
                return true;
            }

            private void LearnLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Each tick first checks the duration, then wanders inside the toddler's current
                // room. The radius starts at 5 and shrinks by 0.5 after each failed Wander, so
                // tries happen at 5, 4.5, 4, 3.5, 3, 2.5, 2 and 1.5. That makes up to eight
                // attempts, after which the loop ends with an Unknown exit reason.
                if (loopData.mLifeTime > kLearnToWalkDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                float radius = 5f;
                bool wander = true;
                while (wander)
                {
                    if (Actor.Wander(1f, radius, RouteDistancePreference.PreferCloseToNoDistancePreference, new int[] { Actor.RoomId }, false, null, false))
                    {
                        wander = false;
                    }
                    else
                    {
                        if (radius > 1.5f)
                        {
                            radius -= 0.5f;
                        }
                        else
                        {
                            Actor.AddExitReason(ExitReason.Unknown);
                            return;
                        }
                    }
                }
            }
            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction lasts for a few minutes, playing with the walker's toys
        /// </summary>
        private sealed class Play : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction is displayed for Toddlers who are in the walker
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, Play>
            {
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the seated toddler can pick this, and never while a pickup is in
                    // progress.
                    if ((a != target.Child) || (target.mToddlerBeingPickedUp))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    return WalkerClassic.LocalizeString("Play");
                }
            }
            #endregion Interaction Definition

            #region Interaction Variables

            /// <summary>
            /// Limit compared with the loop lifetime in PlayLoopDelegate.
            /// </summary>
            [Tunable]
            [TunableComment("Minutes to Play")]
            private static float kPlayDuration = 10f;

            #endregion Interaction Variables

            #region Interaction Functions

            protected override bool Run()
            {
                Sim child = Target.Child;
                if (child == null)
                {
                    return false;
                }

                if (Target.mWalkerStateMachine == null)
                {
                    return false;
                }

                // PotsAndPans is added to the actor so that ClampSkillGains can read its level.
                Actor.SkillManager.AddElement(SkillNames.PotsAndPans);

                Target.mWalkerStateMachine.SetActor("y", child);
                Target.mWalkerStateMachine.SetActor(kObjectName, Target);

                BeginCommodityUpdates();

                // The clamp runs before and after the PlayWithToys request and again on every loop
                // tick, so Gym zeroing takes effect as soon as the level reaches 2 during play.
                ClampSkillGains();
                Target.mWalkerStateMachine.RequestState(true, "y", "PlayWithToys");
                ClampSkillGains();
                DoLoop(ExitReason.Default, PlayLoopDelegate, Target.mWalkerStateMachine);
                
                EndCommodityUpdates(true);

                Target.StartWalkerIdle(child);
                return false;
            }

            private void PlayLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kPlayDuration)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
                ClampSkillGains();
            }

            private void ClampSkillGains()
            {
                // At PotsAndPans level 2 or higher, this interaction's Gym commodity update is set
                // to 0; below that it is left as tuned. For example, level 1 keeps Gym gains,
                // while level 2 or 3 zeroes them.
                if (Actor.SkillManager.GetSkillLevel(SkillNames.PotsAndPans) >= 2)
                {
                    base.ModifyCommodityUpdate(CommodityKind.Gym, 0f);
                }
            }

            #endregion Interaction Functions

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// Interaction is always displayed on baby walkers, it runs as long as a toddler remains in a baby walker
        /// </summary>
        private sealed class InWalkerIdle : Interaction<Sim, WalkerClassic>
        {
            #region Interaction Definition
            /// <summary>
            /// Interaction is function based, and always displayed
            /// </summary>
            public class Definition : InteractionDefinition<Sim, WalkerClassic, InWalkerIdle>
            {
                /// <summary>
                /// Always passes; StartWalkerIdle creates and pushes it directly.
                /// </summary>
                protected override bool Test(Sim a, WalkerClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, WalkerClassic target, InteractionObjectPair iop)
                {
                    return WalkerClassic.LocalizeString("InWalker", actor);
                }
            }
            #endregion Interaction Definition

            #region Interaction Run

            /// <summary>
            /// Loop lifetime at which a random Play or LearnToWalk was last considered; it is
            /// zeroed before each DoLoop pass.
            /// </summary>
            private float mLastSetRandomInteractionTime = 0;

            protected override bool Run()
            {
                if (Target.mWalkerStateMachine == null)
                {
                    return false;
                }

                // Binds the walker and the toddler and enters the sitting state, then requests
                // InSeat before the loop starts.
                Target.mWalkerStateMachine.SetActor(kObjectName, Target);
                Target.mWalkerStateMachine.SetActor("y", Actor);
                Target.mWalkerStateMachine.EnterState("y", "EnterSitting");
                BeginCommodityUpdates();
                Target.mWalkerStateMachine.RequestState(false, "y", "InSeat");

                bool runLoop = true;
                while (runLoop)
                {
                    mLastSetRandomInteractionTime = 0;
                    // A pass ends when the delegate adds an exit reason. ActorLost, meaning the
                    // posture is gone, ends idle for good. Otherwise the reasons are cleared and
                    // the next queued interaction decides. None ends idle. GoHere is cancelled
                    // during a pickup; otherwise it is raised to High and idle ends so it can run.
                    // LearnToWalk or Play end idle, and anything else is cancelled before another
                    // pass.
                    DoLoop(ExitReason.Default, InWalkerLoopDelegate, Target.mWalkerStateMachine);

                    if (Actor.HasExitReason(ExitReason.ActorLost))
                    {
                        runLoop = false;
                    }
                    else
                    {
                        Actor.ClearExitReasons();

                        InteractionInstance nextInteraction = Actor.InteractionQueue.GetNextInteraction();
                        if (nextInteraction == null)
                        {
                            runLoop = false;
                        }
                        else if (nextInteraction is GoHere)
                        {
                            if (Target.mToddlerBeingPickedUp)
                            {
                                Actor.InteractionQueue.CancelInteraction(nextInteraction, false);
                            }
                            else
                            {
                                nextInteraction.SetPriority(InteractionPriorityLevel.High);
                                runLoop = false;
                            }
                        }
                        else if ((nextInteraction is LearnToWalk) || (nextInteraction is Play))
                        {
                            runLoop = false;
                        }
                        else
                        {
                            Actor.InteractionQueue.CancelInteraction(nextInteraction, false);
                        }
                    }
                }
                Actor.ClearExitReasons();
                EndCommodityUpdates(true);

                return true;
            }

            private void InWalkerLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // when the baby empties his interaction queue, time to find another interaction to entertain him
                if (Actor.InteractionQueue.Count > 1)
                {
                    // A count above one means something besides this idle is queued, so the pass
                    // ends and Run examines it.
                    Actor.AddExitReason(ExitReason.Finished);
                }
                
                if (!(Actor.Posture is InWalkerPosture))
                {
                    // Losing the walker posture ends idle permanently through ActorLost instead of
                    // a restartable Finished.
                    Actor.AddExitReason(ExitReason.ActorLost);
                }

                // With the defaults, a pick happens once the pass lifetime exceeds 5, then again
                // after each further 5. GetInt(10) returning 1 pushes Play, 2 pushes LearnToWalk,
                // and any other value pushes nothing. A pushed continuation raises the queue count
                // above one, which ends the pass on a later tick.
                if (loopData.mLifeTime - mLastSetRandomInteractionTime > kSetRandomInteractionDelay)
                {
                    mLastSetRandomInteractionTime = loopData.mLifeTime;

                    int myInteractionNum = RandomUtil.GetInt(kSetRandomInteractionSelectionVal);
                    if (myInteractionNum == 1)
                    {
                        Play myPlay = Play.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false) as Play;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, myPlay);
                    }
                    else if (myInteractionNum == 2)
                    {
                        LearnToWalk myLearnToWalk = LearnToWalk.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false) as LearnToWalk;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, myLearnToWalk);
                    }
                }
            }
            #endregion Interaction Run

            #region Interaction Singleton
            //Definition is static so it can be picked up when the game is loaded.
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion Singleton
        }

        /// <summary>
        /// A WalkerFollowRouteAction which is much less strict on when to stop follwing a route (ie when NOT to stop following a route)
        /// </summary>
        public class WalkerFollowRouteAction : FollowRouteAction
        {
            public WalkerFollowRouteAction() { }

            /// <summary>
            /// Stores the toddler's description ID rather than the sim. The cast requires the
            /// routing object to be a Sim.
            /// </summary>
            public WalkerFollowRouteAction(GameObject routingObject, Route r)
                : base(routingObject, r)
            {
                mSimId = ((Sim)routingObject).SimDescription.SimDescriptionId;
            }

            public override ActionResult PerformAction()
            {
                // Looks the toddler up again, copies its current route into mRoute, rebuilds the
                // adaptors and follows the route with no start flags. A completed route is
                // reported as ActionFailed, while other results pass through unchanged. If the
                // toddler is not instantiated, it fails at once.
                Sim child = SimDescription.GetCreatedSim(mSimId);
                Route r;
                if (child != null)
                {
                    r = child.SimRoutingComponent.GetCurrentRoute();
                    mRoute = r;
                    RouteStartFlags rsf = RouteStartFlags.None;
                    base.CreateAdaptors();
                    
                    ActionResult ar = base.PerformRoute(rsf);
                    if (ar == ActionResult.ActionComplete)
                    {
                        ar = ActionResult.ActionFailed;
                    }
                    return ar;
                }
                return ActionResult.ActionFailed;
            }

            public override FollowRouteAction Clone()
            {
                // The copy takes the routing object and the current mRoute, and its constructor
                // re-reads the description ID from that routing object.
                return new WalkerFollowRouteAction(RoutingObject, mRoute);
            }

            private ulong mSimId = 0;
        }

        #region Variables
        /// <summary>
        /// Buff keys used by LearnToWalk.Run: the first is the one added to parents, and a parent
        /// already holding either one gets nothing.
        /// </summary>
        const ulong kWalker_ProudParent = 0x9A1509F148E54F3A;
        const ulong kPlayPen_ProudParent = 0x9A1509F148E54F3B;

        /// <summary>
        /// Resource name of the state machine and the walker's actor name in it. The toddler is
        /// bound as actor y and the adult as actor x.
        /// </summary>
        const string kStateMachineName = "babywalker_store";
        const string kObjectName = "walker";

        // the state machine that animates the walker and the toddler in it
        private StateMachineClient mWalkerStateMachine;

        // determinants of whether baby should be clickable, whether sims can routeslot toddlers into walker, etc
        private bool mToddlerBeingPickedUp = false;
        /// <summary>
        /// Description IDs of the seated toddler and the adult who put it in, with 0 meaning none.
        /// Child and Adult resolve them on each read, and the interaction tests detect occupancy
        /// through Child.
        /// </summary>
        private ulong mChildSimId = 0;
        private ulong mAdultSimId = 0;
        private Vector3 mDestPickPos = Vector3.Zero;

        // associated to LiveDragHelperModel disabling of live dragging when isn't allowed
        private ulong mBackupGroupId = 0;
        /// <summary>
        /// Set for the span of PutCarriedChildInWalker.Run so that InUse reports true.
        /// </summary>
        private bool mNoDragging = false;
        /// <summary>
        /// Track ObjectGroupSaving's toggle: mUnattached is set once the walker has been detached
        /// for a save of its backup group, and mReattached once it is back on the toddler's bone.
        /// </summary>
        private bool mUnattached = false;
        private bool mReattached = false;

        /// <summary>
        /// Spacing, measured against the loop lifetime, between random Play and LearnToWalk picks
        /// in InWalkerIdle.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait before selecting a random interaction in sim minutes")]
        private static float kSetRandomInteractionDelay = 5f;

        /// <summary>
        /// Argument to RandomUtil.GetInt; only results 1 and 2 push anything, so raising it makes
        /// picks rarer.
        /// </summary>
        [TunableComment("Random value used to determine which interaction to play")]
        [Tunable]
        private static int kSetRandomInteractionSelectionVal = 10;
        #endregion Variables 


        #region GameObject

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // The walker can go into an inventory, but only a teen-or-older sim's. Four
            // interactions are added to the object; HoldChild comes from the posture, and
            // InWalkerIdle, TakeOut and BeingPickedUp are created directly by code.
            base.OnStartup();

            // Add Item Component to allow moving baby walker between rooms.
            base.AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            base.ItemComp.CanAddToInventoryDelegate = CanAddToInventory;

            this.AddFlags(GameObject.FlagField.IsLiveDraggingDisabled);

            this.AddInteraction(PutChildOnLotInWalker.Singleton);
            this.AddInteraction(PutCarriedChildInWalker.Singleton);
            this.AddInteraction(LearnToWalk.Singleton);
            this.AddInteraction(Play.Singleton);


            // handle the case when the object group is saved while the walker is attached to the toddler
            LoadSaveManager.ObjectGroupSaving += new ObjectGroupSavingHandler(ObjectGroupSaving);
            // The save hook is registered and both save flags start false before OnReset runs on
            // each startup.
            this.mReattached = false;
            this.mUnattached = false;
            this.OnReset();
        }

        public bool CanAddToInventory(Inventory inventory)
        {
            // Owners that are not sims are refused, as are sims younger than teen.
            Sim sim = inventory.Owner as Sim;
            if (sim == null)
            {
                return false;
            }
            return sim.SimDescription.TeenOrAbove;
        }

        private void ObjectGroupSaving(IScriptObjectGroup group)
        {
            // Toggles the attachment around saves. When the walker's backup group is saved while
            // attached, the walker is detached, unparented, moved back into that group and marked
            // unattached. On a later save of another group, it is reattached to the toddler's root
            // bone and its current group recorded again. If a pickup is in progress, both flags
            // are only cleared. Reattaching needs mChildSimId set and the toddler instantiated.
            if (mBackupGroupId == group.Id)
            {
                if (!mUnattached)
                {
                    Sims3.SimIFace.Slots.DetachFromSlot(ObjectId);
                    base.UnParent();
                    World.MoveObjectToObjectManager(ObjectId, mBackupGroupId);
                    this.mBackupGroupId = 0uL;
                    this.mReattached = false;
                    this.mUnattached = true;
                }
            }
            else if ((this.mUnattached) && !this.mReattached)
            {
                if (this.mToddlerBeingPickedUp)
                {
                    this.mReattached = false;
                    this.mUnattached = false;
                }
                else
                {
                    if (this.mChildSimId != 0uL)
                    {
                        Sim child = SimDescription.GetCreatedSim(mChildSimId);
                        if (child != null)
                        {
                            this.mBackupGroupId = this.ObjectGroupId;
                            Vector3 pos = Vector3.Zero;
                            Vector3 dir = Vector3.Zero;
                            uint boneName = ResourceUtils.HashString32("b__ROOT__");
                            Sims3.SimIFace.Slots.AttachToBone(this.ObjectId, child.ObjectId, boneName, false, ref pos, ref dir, 0f);
                            this.mReattached = true;
                            this.mUnattached = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Live dragging is refused whenever InUse is true.
        /// </summary>
        public override bool IsLiveDraggingEnabled()
        {
            if (InUse)
            {
                return false;
            }
            return true;
        }

        public override bool InUse
        {
            get
            {
                // InUse is widened to cover a put-in in progress, a pickup in progress, or this
                // walker being the object currently live-dragged; otherwise the base answer
                // applies. PutCarriedChildInWalker's tests read it to refuse a busy walker.
                if ((this.mNoDragging) || (mToddlerBeingPickedUp) || (LiveDragHelperModel.Singleton.TopDraggedObject == this))
                {
                    return true;
                }
                return base.InUse;
            }
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            // The base reset runs first, then PreDispose undoes any ride.
            base.DoReset(resetInformation);
            PreDispose();
        }

        private void PreDispose()
        {
            // If the toddler sim is not instantiated, child stays null and the toddler-side
            // cleanup below is skipped, including clearing mChildSimId.
            Sim child = null;
            if (Child != null)
            {
                child = Child;
            }
            else if (mChildSimId != 0)
            {
                child = SimDescription.GetCreatedSim(mChildSimId);
            }

            mToddlerBeingPickedUp = false;
            mAdultSimId = 0;
            mNoDragging = false;

            // Returns the walker to the group it was in before being attached to the toddler.
            if (mBackupGroupId != 0)
            {
                World.MoveObjectToObjectManager(ObjectId, mBackupGroupId);
            }

            if (child != null)
            {
                // The machine is reset and the reference dropped.
                if (mWalkerStateMachine != null)
                {
                    mWalkerStateMachine.Reset();
                    mWalkerStateMachine = null;
                }
                if (ActorsUsingMe.Contains(child))
                {
                    ActorsUsingMe.Remove(child);
                }

                Sims3.SimIFace.Slots.DetachFromSlot(ObjectId);
                base.UnParent();

                // Undoes the put-in on the toddler: standing posture, emptied queue, reset routing
                // and an enabled pie menu.
                if (child.Posture != null)
                {
                    child.Posture = child.Standing;
                }
                child.InteractionQueue.CancelAllInteractions();
                child.SimRoutingComponent.OnReset();
                child.DisablePieMenuOnSim = false;

                // put the toddler somewhere sensible next to the walker
                if (child.PositionOnFloor == PositionOnFloor)
                {
                    Vector3 pos = Position;
                    Vector3 forward = ForwardVector;
                    GlobalFunctions.FindGoodLocationNearby(this, ref pos, ref forward);
                    child.SetPosition(pos);
                }
                mChildSimId = 0;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public bool ToddlerIsBusy(Sim toddler)
        {
            if (toddler == null)
            {
                return false;
            }

            // Busy means the current interaction is TakeOut, LearnToWalk, Play or GoHere; a null
            // toddler counts as not busy. TakeOut waits on this before a pickup, and its
            // autonomous test skips busy toddlers.
            if ((toddler.CurrentInteraction is TakeOut) || (toddler.CurrentInteraction is LearnToWalk) || (toddler.CurrentInteraction is Play) || (toddler.CurrentInteraction is GoHere))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only LearnToWalk, Play, GoHere and InWalkerIdle in the toddler's queue. For
        /// example, a queue holding InWalkerIdle, an eating interaction and Play loses the eating
        /// interaction. Removals are gathered first so the list is not changed while being
        /// enumerated.
        /// </summary>
        public static void ClearInvalidInteractions(Sim toddler)
        {
            if ((toddler == null) || (toddler.InteractionQueue.Count == 0))
            {
                return;
            }

            List<InteractionInstance> clearList = new List<InteractionInstance>();
            foreach (InteractionInstance interaction in toddler.InteractionQueue.InteractionList)
            {
                if ((!(interaction is WalkerClassic.LearnToWalk)) && (!(interaction is WalkerClassic.Play)) && (!(interaction is Sims3.Gameplay.Core.Terrain.GoHere)) && (!(interaction is WalkerClassic.InWalkerIdle)))
                {
                    clearList.Add(interaction);
                }
            }
            if (clearList.Count > 0)
            {
                foreach (InteractionInstance interaction in clearList)
                {
                    toddler.InteractionQueue.RemoveInteractionByRef(interaction);
                }
            }
        }

        /// <summary>
        /// Adds BuffFailureState and returns true when the sim is in motive distress from anything
        /// but Poisoning or Starvation, or carries a permanent HasToPee, Sleepy or Tired moodlet.
        /// Otherwise it returns false and adds no exit reason.
        /// </summary>
        private bool CheckForMotiveFailure(Sim actor)
        {
            if (actor.Motives.MotiveInDistress != null)
            {
                BuffNames guid = actor.Motives.MotiveInDistress.Guid;
                if (actor.Motives.InMotiveDistress && (guid != BuffNames.Poisoning) && (guid != BuffNames.Starvation))
                {
                    actor.AddExitReason(ExitReason.BuffFailureState);
                    return true;
                }
            }
            foreach (BuffInstance buffInstance in actor.BuffManager.Buffs)
            {
                if (buffInstance.mBuff.PermaMoodlet)
                {
                    if ((buffInstance.mBuff is BuffHasToPee) || (buffInstance.mBuff is BuffSleepy) || (buffInstance.mBuff is BuffTired))
                    {
                        actor.AddExitReason(ExitReason.BuffFailureState);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the given pair with the actor's own interaction pairs by hash code only.
        /// </summary>
        private bool HasInteractionOfType(Sim actor, InteractionObjectPair iop)
        {
            foreach (InteractionObjectPair pair in actor.Interactions)
            {
                if (pair.GetHashCode() == iop.GetHashCode())
                {
                    return true;
                }
            }
            return false;
        }

        private void StartWalkerIdle(Sim toddler)
        {
            // Pushes InWalkerIdle on the toddler at UserDirected priority as a continuation of
            // whatever it is doing. It is called after the put-in, after Play and LearnToWalk, and
            // from the posture when the queue empties.
            InWalkerIdle standingInteraction = (WalkerClassic.InWalkerIdle.Singleton).CreateInstance(this, toddler, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, false) as InWalkerIdle;
            toddler.InteractionQueue.TryPushAsContinuation(toddler.CurrentInteraction, standingInteraction);
        }

        #endregion GameObject

        #region Data Members

        // localization
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Builds the key as "Store/Objects/WalkerClassic:" plus the name, so "TakeOut" with
            // the toddler as parameter looks up "Store/Objects/WalkerClassic:TakeOut".
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        private static readonly string sLocalizationKey = "Store/Objects/WalkerClassic";


        public WalkerClassic()
        {
        }

        public Sim Child
        {
            // Resolved on every read, so Child can be null while mChildSimId is still set if the
            // toddler sim is not instantiated.
            get
            {
                if (mChildSimId != 0)
                {
                    return SimDescription.GetCreatedSim(mChildSimId);
                }
                return null;
            }
        }

        public Sim Adult
        {
            // Same lookup for the adult, whose ID is recorded at put-in and cleared by TakeOut and
            // PreDispose.
            get
            {
                if (mAdultSimId != 0)
                {
                    return SimDescription.GetCreatedSim(mAdultSimId);
                }
                return null;
            }
        }
        #endregion
    }
}
