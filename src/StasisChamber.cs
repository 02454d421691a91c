/*
 * Defines a store chamber object and the interactions, postures and buffs built around it. Sims
 * enter it to sleep in stasis with frozen motives and aging, are revived by another sim, or get
 * cyber-enhancements installed and removed there. Installing adds the enhancements transformation
 * buff, and that buff grants four solo interactions on the sim itself: warping another sim to a
 * park, warping oneself to a chosen community lot, scanning the lot to force spawners to fire, and
 * evening out core motives. Chamber occupancy is found at run time by looking for an actor whose
 * current interaction implements IStasisSleep, so every chamber test depends on that lookup.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Destinations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Spawners;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visitors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using Sims3.UI;
using Sims3.UI.CAS;
using static Sims3.UI.ObjectPicker;
using Sims3.UI.Controller;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class StasisChamber : GameObject
    {
        /// <summary>
        /// Buff GUIDs used only by number here; they have no buff class in this file, unlike the
        /// GUIDs held as mGuid in the buff classes below.
        /// </summary>
        const ulong kEnvironmentScannedBuffStore = 5462585249724625696UL;
        const ulong kSimulatedHappinessBuffStore = 5462585249724625712UL;
        const ulong kInStasisNTBuffStore = 5462585249724625744UL;

        /// <summary>
        /// Strips the first six characters and turns dots into slashes: "Sims3.Store.Objects"
        /// becomes "Store.Objects", then "Store/Objects", giving the key prefix
        /// "Store/Objects/StasisChamber".
        /// </summary>
        static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/StasisChamber";

        /// <summary>
        /// Builds a full key such as "Store/Objects/StasisChamber:InChamber" and passes any
        /// parameters through to the game's localizer.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters) => Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);

        public StasisChamber() { }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // All four chamber interactions are always on the menu; each definition's Test decides
            // whether it shows, mostly by checking for a sleeping sim and for the enhancements
            // buff.
            AddInteraction(EnterStasisSleep.Singleton);
            AddInteraction(ReviveFromStasis.Singleton);
            AddInteraction(InstallCybernetics.Singleton);
            AddInteraction(UninstallCybernetics.Singleton);
        }

        /// <summary>
        /// Returns the first actor using the chamber whose current interaction implements
        /// IStasisSleep, or null when none does. Every Test in this class calls this to block use
        /// while someone sleeps, and ReviveFromStasis uses it to find whom to wake.
        /// </summary>
        private Sim GetSleepingSim()
        {
            foreach (Sim actor in ActorsUsingMe)
                if (actor.CurrentInteraction is IStasisSleep)
                    return actor;
            return null;
        }

        /// <summary>
        /// Animation state machine and actor names shared by every chamber and cyber interaction
        /// below; each Run enters "stasischamber_store" with the sim as "x".
        /// </summary>
        protected static string kStateMachineName = "stasischamber_store";
        protected static string kActorName = "stasisChamber";
        protected static string kPlacementJigName = "BassGuitarJig"; // used as useful data for wormholing

        #region Helper Functions
        /// <summary>
        /// Posture held while a sim sleeps in the chamber. It reports the chamber as its container
        /// and only satisfies the InRabbitHole commodity, so autonomy treats the sleeper as tucked
        /// away.
        /// </summary>
        public class StasisPosture : InRabbitHolePosture
        {
            public StasisChamber mChamber;
            protected StasisPosture() : base(null, null) { }

            public StasisPosture(Sim actor, StasisChamber chamber) : base(actor, null)
            { mChamber = chamber; }

            public override IGameObject Container
            {
                get { return mChamber; }
            }

            public override string Name
            {
                get { return LocalizeString("InChamber"); }
            }

            /// <summary>
            /// Returns 1 for InRabbitHole and 0 for every other commodity kind.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                CommodityKind commodityKind = condition;
                if (commodityKind != CommodityKind.InRabbitHole)
                    return 0;
                return 1f;
            }

            public override InteractionInstance GetStandingTransition()
            {
                return null;
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Reports no posture as compatible and offers no standing transition, so the sim
            /// cannot move out of it by ordinary posture changes; EnterStasisSleep leaves it only
            /// through PopPosture.
            /// </summary>
            public override bool Compatible(Posture currentPosture)
            {
                return false;
            }

            public override Posture OnReset(IGameObject objectBeingReset)
            {
                return null;
            }
        }
        #endregion

        #region Normal Store Interactions

        /// <summary>
        /// Long-running sleep interaction. Run loops until an exit reason is set, keeping the sim
        /// at full motives and fixed age; ReviveMe is the hook ReviveFromStasis uses to end the
        /// loop.
        /// </summary>
        sealed class EnterStasisSleep : Interaction<Sim, StasisChamber>, IStasisSleep
        {
            /// <summary>
            /// Read in StasisSleepCallback, where it resets the countdown after each steam effect
            /// fires.
            /// </summary>
            [Tunable, TunableComment("Range: Float.  Description: Time in minutes between the random puffs of steam.")]
            static float kSteamTimer = 15f;
            /// <summary>
            /// Exit reasons that end DoLoop in Run. MaximumTimeReached is the one ReviveMe sets, so
            /// removing it from this set would make revival have no effect.
            /// </summary>
            const ExitReason kExitReasons = ExitReason.DestinationNoLongerListedAsOpen | ExitReason.Canceled | ExitReason.MoveCancelledFailedPath | ExitReason.UserCanceled | ExitReason.MaximumTimeReached | ExitReason.Finished;
            const string kSteamFXName = "cryostasissteamambient_main";

            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sim, StasisChamber, EnterStasisSleep>
            {
                /// <summary>
                /// Fails silently when the chamber already has a sleeper, and with a tooltip while
                /// the actor has hibernation sickness or is pregnant; the sickness is added on
                /// every revival, so it blocks re-entry until it wears off.
                /// </summary>
                protected override bool Test(Sim actor, StasisChamber target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.GetSleepingSim() != null)
                        return false;
                    else if (actor.BuffManager.HasElement(HibernationSicknessStore.mGuid))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("CantHibernationSickness", actor));
                        return false;
                    }
                    else if (actor.SimDescription.IsPregnant)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("CantPregnant", actor));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, StasisChamber target, InteractionObjectPair iop)
                {
                    // Shows "InStasisSleep" once either stasis buff is present, so the running
                    // interaction's caption differs from the menu entry.
                    if (actor.BuffManager.HasElement(kInStasisNTBuffStore) || actor.BuffManager.HasElement(InStasisStore.mGuid))
                        return LocalizeString("InStasisSleep");
                    else
                        return LocalizeString("EnterStasisSleep");
                }
            }

            /// <summary>
            /// Ends the DoLoop in Run by adding an exit reason from kExitReasons; Run then plays
            /// the exit animation and applies revival buffs itself.
            /// </summary>
            public void ReviveMe()
            {
                Actor.AddExitReason(ExitReason.MaximumTimeReached);
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // Sets a required NPC behaviour priority; StasisSleepCallback cancels queued
                // interactions whose priority is equal or lower than this one.
                parameters.Priority = new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior);
                base.Init(ref parameters);
            }

            public override string GetInteractionName()
            {
                // Clears UpdateCaption on every read; Run sets it again after the stasis buff is
                // added so the name is fetched once more and picks up the "InStasisSleep" text.
                UpdateCaption = false;
                return base.GetInteractionName();
            }

            protected override bool Run()
            {
                // Routes to the chamber's routing slot and fails if it cannot get there or the
                // chamber is in use.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                    return false;

                // Animation Write Time
                StandardEntry();
                // State machine flow is Enter, then "Enter Chamber", then "Be Frozen" held through
                // the loop, then "Exit" after revival.
                EnterStateMachine(kStateMachineName, "Enter", "x", kActorName);
                BeginCommodityUpdates();

                AnimateSim("Enter Chamber");
                AnimateSim("Be Frozen");

                Actor.LookAtManager.DisableLookAts();
                // Posture is set after the enter animations so the sim is already in the chamber
                // when it becomes the container.
                Actor.Posture = new StasisPosture(Actor, Target);

                // Buffs
                if (Actor.BuffManager.HasTransformBuff())
                    Actor.BuffManager.AddElement(kInStasisNTBuffStore, Origin.None);
                else
                    Actor.BuffManager.AddElement(InStasisStore.mGuid, Origin.None);

                UpdateCaption = true;

                // Captures the aging counter before the loop; the callback writes this value back
                // on each tick so no aging accrues while asleep.
                mStoredAge = Actor.SimDescription.AgingYearsSinceLastAgeTransition;
                // Blocks here until one of kExitReasons is set, calling StasisSleepCallback on
                // each loop pass.
                DoLoop(kExitReasons, new InsideLoopFunction(StasisSleepCallback), mCurrentStateMachine);

                // Reached after revival or another listed exit reason; the sim plays out, then
                // posture, buffs and look-ats are restored in that order.
                AnimateSim("Exit");

                Actor.PopPosture();

                // On revival:
                Actor.BuffManager.RemoveElement(kInStasisNTBuffStore);
                Actor.BuffManager.RemoveElement(InStasisStore.mGuid);
                // Hibernation sickness is added on every exit that reaches this line, which also
                // keeps EnterStasisSleep's Test from letting the sim straight back in.
                Actor.BuffManager.AddElement(HibernationSicknessStore.mGuid, Origin.None);

                Actor.LookAtManager.EnableLookAts();

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            /// <summary>
            /// Undoes posture, stasis buffs and disabled look-ats for exits that do not reach the
            /// end of Run. The posture is popped only if still StasisPosture so a normal exit that
            /// already popped it is not popped twice.
            /// </summary>
            public override void Cleanup()
            {
                if (Actor.Posture is StasisPosture)
                    Actor.PopPosture();
                Actor.BuffManager.RemoveElement(kInStasisNTBuffStore);
                Actor.BuffManager.RemoveElement(InStasisStore.mGuid);
                Actor.LookAtManager.EnableLookAts();

                base.Cleanup();
            }

            /// <summary>
            /// Runs on each DoLoop pass: refills motives, rewinds aging, strips competing queued
            /// interactions and fires the steam effect on a countdown.
            /// </summary>
            void StasisSleepCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
            {
                Actor.Motives.MaxEverything();

                // Writes the stored age back so the aging counter never advances past its value at
                // entry.
                Actor.SimDescription.AgingYearsSinceLastAgeTransition = mStoredAge;

                // Ids are collected first and cancelled in a second pass so the interaction queue
                // is not modified while it is being enumerated. Interactions with priority equal
                // to or lower than this one are cancelled; higher ones stay queued.
                List<ulong> sim_walk = new List<ulong>();
                foreach (InteractionInstance ii in Actor.InteractionQueue.InteractionList)
                    if (ii != this)
                        if (base.GetPriority().CompareTo(ii.GetPriority()) >= 0)
                            sim_walk.Add(ii.Id);
                foreach (ulong id in sim_walk)
                    Actor.InteractionQueue.CancelInteraction(id); // no interruptions


                // mSteamCountdown starts at 0, so the first pass drops it below zero and fires
                // steam immediately; after that it is reset to kSteamTimer (15 by default) and
                // counts down by each pass's delta time.
                mSteamCountdown -= ld.mDeltaTime;
                if (mSteamCountdown <= 0f)
                {
                    VisualEffect.FireOneShotEffect(kSteamFXName, Target, Slot.FXJoint_0);
                    mSteamCountdown = kSteamTimer;
                }
            }


            float mStoredAge;
            float mSteamCountdown;
        }

        /// <summary>
        /// Immediate interaction that wakes whoever is sleeping in the chamber; it does not need
        /// the actor to route or animate.
        /// </summary>
        sealed class ReviveFromStasis : ImmediateInteraction<Sim, StasisChamber>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : ImmediateInteractionDefinition<Sim, StasisChamber, ReviveFromStasis>
            {
                protected override bool Test(Sim actor, StasisChamber target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only offered while the chamber has a sleeper, whose name is passed into the
                    // localized menu text.
                    if (target.GetSleepingSim() == null)
                        return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, StasisChamber target, InteractionObjectPair iop)
                {
                    return LocalizeString("ReviveFromStasis", target.GetSleepingSim());
                }
            }

            protected override bool Run()
            {
                // The sleeper is looked up again at run time because the one seen in Test may have
                // left since.
                Sim actor = Target.GetSleepingSim();
                if (actor == null)
                    return false;

                IStasisSleep se = actor.CurrentInteraction as IStasisSleep;
                if (se == null)
                    return false;

                // Only sets the exit reason; the sleeper's own Run does the wake-up animation and
                // buff changes.
                se.ReviveMe();

                return true;
            }
        }
        #endregion

        #region Cybernetic Enhancements
        /// <summary>
        /// Script event id the install animation is expected to raise; AddEnhancements is bound to
        /// it. UninstallCybernetics uses the same value for its own removal event.
        /// </summary>
        const int kAddTransformBuffID = 101;
        /// <summary>
        /// Maximum polling iterations while waiting for the cyber outfit; with time starting at 0
        /// this gives up to 1000 sleeps before giving up.
        /// </summary>
        const int kTimeoutMax = 1000;

        /// <summary>
        /// Installs the enhancements transformation buff and waits for its outfit before the
        /// animation event swaps outfits and attaches the bracer.
        /// </summary>
        sealed class InstallCybernetics : Interaction<Sim, StasisChamber>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private CyberneticEnhancementsStore.BuffInstanceCyberneticEnhancements mCyberBuffInst;

            sealed class Definition : InteractionDefinition<Sim, StasisChamber, InstallCybernetics>
            {
                protected override bool Test(Sim actor, StasisChamber target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Refuses when the sim cannot change clothes, is pregnant, the chamber has a
                    // sleeper, the sim already has the buff, or the sim's current transform buff
                    // would block the enhancements buff.
                    if (actor.SimDescription.OccultManager.DisallowClothesChange())
                        return false;
                    else if (actor.SimDescription.IsPregnant)
                        return false;
                    else if (target.GetSleepingSim() != null)
                        return false;
                    else if (actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    else if (actor.BuffManager.HasTransformBuff() && BuffManager.BuffDictionary.TryGetValue(CyberneticEnhancementsStore.mGuid, out BuffInstance cyborgBi) && actor.BuffManager.TransformBuff.ShouldBlock(cyborgBi.mBuff))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, StasisChamber target, InteractionObjectPair iop)
                {
                    return LocalizeString("InstallCybernetics");
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                    return false;

                StandardEntry();
                EnterStateMachine(kStateMachineName, "Enter", "x", kActorName);
                // Registering the event handler before the animations ensures AddEnhancements runs
                // during "Install Cybernetics"; it acts only if mCyberBuffInst is still set at
                // that point.
                AddOneShotScriptEventHandler(kAddTransformBuffID, AddEnhancements);
                BeginCommodityUpdates();

                AnimateSim("Enter Chamber");

                bool shouldEndUpdates = true;
                // Adding the buff starts outfit generation; its instance flips OutfitIsReady from
                // the outfit ready callback, which the loop below polls.
                Actor.BuffManager.AddElement(CyberneticEnhancementsStore.mGuid, Origin.None);
                mCyberBuffInst = Actor.BuffManager.GetElement(CyberneticEnhancementsStore.mGuid) as CyberneticEnhancementsStore.BuffInstanceCyberneticEnhancements;

                // If the instance is not the expected type the buff is taken off again and
                // commodity updates end with false.
                if (mCyberBuffInst == null)
                {
                    Actor.BuffManager.RemoveElement(CyberneticEnhancementsStore.mGuid);
                    shouldEndUpdates = false;
                }
                else
                {
                    // Polls OutfitIsReady, sleeping 10 between checks. At time 1000 with no outfit
                    // yet, the buff is removed and mCyberBuffInst cleared so AddEnhancements does
                    // nothing during the animation.
                    for (int time = 0; ; time++)
                    {
                        if (mCyberBuffInst.OutfitIsReady)
                            break;
                        else if (time >= kTimeoutMax)
                        {
                            Actor.BuffManager.RemoveElement(CyberneticEnhancementsStore.mGuid);
                            mCyberBuffInst = null;
                            shouldEndUpdates = false;
                            break;
                        }
                        Simulator.Sleep(10u);
                    }
                }

                // These animations play whether or not installation succeeded; only the event
                // handler's effect depends on mCyberBuffInst.
                AnimateSim("Install Cybernetics");
                AnimateSim("Exit");

                // Passes false on either failure path so the interaction does not end as
                // succeeded.
                EndCommodityUpdates(shouldEndUpdates);
                StandardExit();

                return true;
            }

            /// <summary>
            /// Called by the animation event; swaps to the transformed outfit and parents the
            /// bracer to the sim, in that order.
            /// </summary>
            void AddEnhancements(StateMachineClient smc, IEvent evt)
            {
                if (mCyberBuffInst != null)
                {
                    mCyberBuffInst.ApplyTransformedOutfitSwap();
                    mCyberBuffInst.AddArmBracer(Actor);
                }
            }
        }

        /// <summary>
        /// Reverses InstallCybernetics by removing the enhancements buff at an animation event; the
        /// buff's OnRemoval drops the solo interactions and disposes the bracer.
        /// </summary>
        sealed class UninstallCybernetics : Interaction<Sim, StasisChamber>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, StasisChamber, UninstallCybernetics>
            {
                protected override bool Test(Sim actor, StasisChamber target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only while the chamber is empty and the actor has the enhancements
                    // buff.
                    if (target.GetSleepingSim() != null)
                        return false;
                    if (!actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, StasisChamber target, InteractionObjectPair iop)
                {
                    return LocalizeString("UninstallCybernetics");
                }
            }

            const int kRemoveTransformBuffID = 101;

            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                    return false;

                StandardEntry();
                EnterStateMachine(kStateMachineName, "Enter", "x", kActorName);
                // Handler registered before the animations so the buff is removed mid-way through
                // "Uninstall Cybernetics" rather than at the end.
                AddOneShotScriptEventHandler(kRemoveTransformBuffID, RemoveEnhancements);
                BeginCommodityUpdates();

                AnimateSim("Enter Chamber - Uninstall");

                AnimateSim("Uninstall Cybernetics");
                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }

            void RemoveEnhancements(StateMachineClient smc, IEvent evt)
            {
                Actor.BuffManager.RemoveElement(CyberneticEnhancementsStore.mGuid);
            }
        }
        #endregion

        #region Wormholes

        /// <summary>
        /// Solo cyber interaction that sends a chosen sim to a random park or botanical garden lot.
        /// It places a two-person jig, pushes a linked BeWarped onto the target, syncs the pair,
        /// and moves the target when the animation raises kEnterWormholeID.
        /// </summary>
        public class WormholeSim : Sims3.Gameplay.Interactions.Interaction<Sim, Sim>
        {
            /// <summary>
            /// Passed to WaitForSynchronizationLevelWithSim as the limit for reaching full sync
            /// with the target.
            /// </summary>
            public static int kMaxSyncTime = 40;
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            const int kEnterWormholeID = 131;

            public SocialJigTwoPerson mJig;

            public Sim mSimToWarp;
            public Vector3 mDestination;
            public Vector3 mForward;

            protected override bool Run()
            {
                // First selection is the pie menu popup - the choice to send someone to the wormhole
                mSimToWarp = GetSelectedObject() as Sim;
                if (mSimToWarp == null)
                    return false; 

                // The destination is chosen before any routing, so the interaction fails early
                // when no park lot yields a valid spot.
                if (GetRandomWormholeExit(Actor, true, out mDestination, out mForward) == false)
                    return false;

                // The jig is created out of world and destroyed in Cleanup on every exit path.
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;

                // Get together
                Route route = Actor.CreateRoute();
                // The route is only planned, not followed; it gives PlaceJigAlongRoute a line
                // between the two sims on which to place the jig.
                route.PlanToPoint(mSimToWarp.Position);
                if (!mJig.PlaceJigAlongRoute(Actor, mSimToWarp, route))
                    return false;

                if (!SafeToSync())
                    return false;

                // The target's BeWarped is linked back to this instance so it can call
                // RouteOtherSimToJig and end with this one; it is cleaned up here if the target's
                // queue refuses it.
                InteractionInstance ii = BeWarped.Singleton.CreateInstance(Actor, mSimToWarp, GetPriority(), false, CancellableByPlayer);
                ii.LinkedInteractionInstance = this;
                if (!mSimToWarp.InteractionQueue.AddNext(ii))
                {
                    ii.Cleanup();
                    return false;
                }

                Actor.LoopIdle();
                // Every failure after the target's interaction is queued calls
                // FinishLinkedInteraction so BeWarped leaves its loop, and after sync has started
                // also waits for sync to complete.
                if (!StartSync(true))
                {
                    FinishLinkedInteraction(true);
                    return false;
                }

                if (!RouteToJig())
                {
                    FinishLinkedInteraction(true);
                    WaitForSyncComplete();
                    return false;
                }
                // Both sims must reach full sync before the shared animation, because the target
                // is bound as actor "y" in the same state machine.
                if (!Actor.WaitForSynchronizationLevelWithSim(mSimToWarp, Sim.SyncLevel.Full, kMaxSyncTime))
                {
                    FinishLinkedInteraction(true);
                    WaitForSyncComplete();
                    return false;
                }


                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine(kStateMachineName, "Enter Cyber", "x");
                // kEnterWormholeID fires EnterWormhole during "Wormhole Sim", moving the target
                // while the actor finishes the animation in place.
                AddOneShotScriptEventHandler(kEnterWormholeID, EnterWormhole);
                SetActor("y", mSimToWarp);
                AnimateSim("Wormhole Sim");
                AnimateSim("Exit Cyber");

                EndCommodityUpdates(true);
                FinishLinkedInteraction(true);
                WaitForSyncComplete();
                StandardExit();
                return true;
            }

            /// <summary>
            /// Destroys the jig if it was created, on every exit path.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            bool RouteToJig()
            {
                if (!Actor.DoRoute(mJig.RouteToJigA(this.Actor)))
                    return false;
                // Secondary safety for sim a
                Actor.SynchronizationLevel = Sim.SyncLevel.Full;
                return true;
            }

            /// <summary>
            /// Called from BeWarped on the target's thread; on a failed route it ends the linked
            /// pair, otherwise marks the target fully synced.
            /// </summary>
            public bool RouteOtherSimToJig(Sim otherSim)
            {
                if (!otherSim.DoRoute(mJig.RouteToJigB(otherSim)))
                {
                    FinishLinkedInteraction();
                    return false;
                }
                otherSim.SynchronizationLevel = Sim.SyncLevel.Full;
                return true;
            }

            /// <summary>
            /// Fades the target out instantly, moves it with the dynamic footprint off so its old
            /// footprint does not block placement, then fades it back in at mDestination.
            /// </summary>
            void EnterWormhole(StateMachineClient smc, IEvent evt)
            {
                mSimToWarp.FadeOut(false, false, 0f);
                mSimToWarp.SimRoutingComponent.DisableDynamicFootprint();
                mSimToWarp.SetPosition(mDestination);
                mSimToWarp.SetForward(mForward);
                mSimToWarp.SimRoutingComponent.EnableDynamicFootprint();
                mSimToWarp.FadeIn(true);
            }

            sealed class Definition : SoloSimInteractionDefinition<WormholeSim>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden without the enhancements buff, while on vacation, when no park or
                    // botanical garden lots exist, or when no eligible sim is on the actor's lot.
                    if (!actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    else if (GameUtils.IsOnVacation())
                        return false;
                    else if (GetEligibleWormholeLots(true).Count == 0)
                        return false;
                    else if (!HaveEligibleSims(actor))
                        return false;
                    return true;
                }

                // BEGIN: PickerMenu
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("WormholeSim");
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // One row may be chosen; Run reads that choice with GetSelectedObject.
                    NumSelectableRows = 1;

                    var eligibleSims = GetEligibleSims((parameters.Actor as Sim));
                    PopulateSimPicker(ref parameters, out listObjs, out headers, eligibleSims, false);
                }

                /// <summary>
                /// Starts with eligible sims on the actor's lot, then adds related non-pet sims on
                /// the same lot not already listed by SimDescriptionId; the relationship pass
                /// applies only those three checks, not SimIsEligible.
                /// </summary>
                List<Sim> GetEligibleSims(Sim instigator)
                {
                    List<Sim> eligibleSims = new List<Sim>();

                    foreach (Sim sim in instigator.LotCurrent.GetSims())
                        if (SimIsEligible(sim, instigator))
                            eligibleSims.Add(sim);

                    foreach (Relationship relationship in Relationship.Get(instigator))
                    {
                        Sim otherSim = relationship.GetOtherSim(instigator);
                        if (otherSim != null)
                            if (otherSim.LotCurrent == instigator.LotCurrent)
                                if (!otherSim.IsPet)
                                    if (!eligibleSims.Exists(toTest => toTest.SimDescription.SimDescriptionId == otherSim.SimDescription.SimDescriptionId))
                                        eligibleSims.Add(otherSim);
                    }

                    return eligibleSims;
                }

                /// <summary>
                /// Checks only sims on the lot through SimIsEligible and returns on the first
                /// match; it does not look at relationships.
                /// </summary>
                bool HaveEligibleSims(Sim instigator)
                {
                    foreach (Sim eligibleSim in instigator.LotCurrent.GetSims())
                        if (SimIsEligible(eligibleSim, instigator))
                            return true;
                    return false;
                }

                /// <summary>
                /// Excludes the instigator, children and younger, pregnant sims, pets, Bonehilda,
                /// dead sims, service sims, sims in a daycare situation with the instigator, and
                /// anyone giving a lecture.
                /// </summary>
                bool SimIsEligible(Sim sim, Sim instigator)
                {
                    return sim != instigator && sim.SimDescription.TeenOrAbove && !sim.SimDescription.IsPregnant && !sim.IsPet && !sim.SimDescription.IsBonehilda && !sim.SimDescription.IsDead && !sim.SimDescription.IsServicePerson && !DaycareSituation.IsInDaycareSituationWith(sim, instigator) && !AcademicLectureSituation.IsGivingLecture(sim);
                }
            }
        }

        /// <summary>
        /// Linked target side of WormholeSim; it is pushed by code, not picked from a menu, so its
        /// Test always passes.
        /// </summary>
        sealed class BeWarped : Sims3.Gameplay.Interactions.Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : InteractionDefinition<Sim, Sim, BeWarped>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("BeWarped");
                }
            }

            /// <summary>
            /// Without a WormholeSim link there is nothing to wait on, so it fails at once.
            /// </summary>
            protected override bool Run()
            {
                WormholeSim wormholeInteraction = LinkedInteractionInstance as WormholeSim;
                if (wormholeInteraction == null)
                    return false;

                // Starts sync as the non-leader; WormholeSim called StartSync(true) as the leader.
                if (!StartSync(false))
                {
                    FinishLinkedInteraction(false);
                    return false;
                }

                // Short circuit the control loop of this racing thread as soon as possible
                if (!wormholeInteraction.RouteOtherSimToJig(Actor))
                {
                    FinishLinkedInteraction(false);
                    return false;
                }

                StandardEntry(false);
                BeginCommodityUpdates();

                // Holds the target until one of these exit reasons is set, while WormholeSim
                // animates both sims; its result decides how commodity updates end and what Run
                // returns.
                bool result = DoLoop(ExitReason.MoveCancelledFailedPath | ExitReason.UserCanceled | ExitReason.MaximumTimeReached | ExitReason.Finished);
                FinishLinkedInteraction(false);
                WaitForSyncComplete();
                EndCommodityUpdates(result);
                StandardExit(false, false);
                return result;
            }
        }

        /// <summary>
        /// Solo cyber interaction that plays a scan animation and forces spawners of the chosen
        /// kind on the current lot to attempt a spawn, then applies a cooldown buff.
        /// </summary>
        public class ScanEnvironment : Sims3.Gameplay.Interactions.Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Upper bound on how many distinct spawners the loop in Run pushes.
            /// </summary>
            [Tunable, TunableComment("Range: Int.  Description: Maximum number of spawners that should be pushed to spawn.")]
            static int kMaxSpawnersPushed = 4;

            sealed class Definition : SoloSimInteractionDefinition<ScanEnvironment>
            {
                public ScanType mScanType = ScanType.RockGemMetal;
                /// <summary>
                /// Groups the three scan types under one "ScanEnvironment" submenu returned by
                /// GetPath.
                /// </summary>
                public static string[] kPath = new string[] { LocalizeString("ScanEnvironment") };

                public Definition() { }
                public Definition(ScanType scan) { mScanType = scan; }

                /// <summary>
                /// Needs the enhancements buff; while the scan cooldown buff is present the entry
                /// is greyed out with a tooltip.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    if (actor.BuffManager.HasElement(kEnvironmentScannedBuffStore))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("ScanCooldown", actor));
                        return false;
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return kPath;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Menu text key is built from the enum name, e.g. Seeds gives "ScanForSeeds".
                    return LocalizeString("ScanFor" + mScanType.ToString());
                }

                /// <summary>
                /// Adds one Definition per ScanType value, so the submenu lists three entries; the
                /// Singleton's default RockGemMetal type is used only for building the list.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    foreach (ScanType type in Enum.GetValues(typeof(ScanType)))
                        results.Add(new InteractionObjectPair(new Definition(type), iop.Target));
                }
            }

            public enum ScanType
            {
                Insects,
                RockGemMetal,
                Seeds
            }

            protected override bool Run()
            {
                Definition scanDef = InteractionDefinition as Definition;

                // Start the animation
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine(kStateMachineName, "Enter Cyber", "x");
                AnimateSim("Scan");
                AnimateSim("Exit Cyber");
                EndCommodityUpdates(true);

                // Get one based on what the player chose
                List<ObjectSpawner> spawnerList = null;
                // Each case copies matching spawners on the actor's lot into a fresh list so
                // entries can be removed below.
                switch (scanDef.mScanType)
                {
                    case ScanType.Insects:
                        spawnerList = new List<ObjectSpawner>(Actor.LotCurrent.GetObjects<InsectSpawner>());
                        break;
                    case ScanType.RockGemMetal:
                        spawnerList = new List<ObjectSpawner>(Actor.LotCurrent.GetObjects<RockGemMetalSpawner>());
                        break;
                    case ScanType.Seeds:
                        spawnerList = new List<ObjectSpawner>(Actor.LotCurrent.GetObjects<SeedSpawnerRarity>());
                        break;
                }

                // With no spawners the sim gets a negative notification and no cooldown buff, so
                // it can scan again at once.
                if (spawnerList == null || spawnerList.Count == 0)
                    Actor.ShowTNSIfSelectable(LocalizeString("NoLifeformsOnLot"), StyledNotification.NotificationStyle.kGameMessageNegative);
                else
                {
                    // Each pick is removed after it is pushed, so no spawner is pushed twice. With
                    // 2 spawners and the default 4, both are pushed and the loop stops at its
                    // third pass.
                    for (int i = 0; i < kMaxSpawnersPushed; i++)
                    {
                        if (spawnerList.Count <= 0)
                            break;

                        // Draws a random index bounded by Count - 1 from the shrinking list.
                        int index = RandomUtil.GetInt(spawnerList.Count - 1);
                        spawnerList[index].ForceAnUnscheduledSpawnAttempt();
                        spawnerList.RemoveAt(index);
                    }
                    Actor.ShowTNSIfSelectable(LocalizeString("LifeformsFoundOnLot"), StyledNotification.NotificationStyle.kGameMessagePositive);
                    // Cooldown is applied only after a scan that found spawners.
                    Actor.BuffManager.AddElement(kEnvironmentScannedBuffStore, Origin.None);
                }
                StandardExit();

                return true;
            }
        }

        /// <summary>
        /// Solo cyber interaction that sets hunger, fun, energy and hygiene to their shared average
        /// and adds a happiness buff.
        /// </summary>
        public class RunBioStabilizer : Sims3.Gameplay.Interactions.Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Motives whose values are averaged and then overwritten in Run.
            /// </summary>
            private static CommodityKind[] kMotivesToNormalize =
            {
                CommodityKind.Hunger,
                CommodityKind.Fun,
                CommodityKind.Energy,
                CommodityKind.Hygiene
            };

            sealed class Definition : Sims3.Gameplay.Interactions.SoloSimInteractionDefinition<RunBioStabilizer>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("RunBioStabilizer");
                }
            }

            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine(kStateMachineName, "Enter Cyber", "x");
                AnimateSim("BioStabilize");
                AnimateSim("Exit Cyber");
                EndCommodityUpdates(true);

                // Sums the four motives and divides by four. For example hunger 80, fun 20, energy
                // 0 and hygiene -40 sum to 60, so all four become 15.
                float total = 0f;
                foreach (CommodityKind ck in kMotivesToNormalize)
                    total += Actor.Motives.GetValue(ck);

                total /= kMotivesToNormalize.Length;

                foreach (CommodityKind ck in kMotivesToNormalize)
                    Actor.Motives.SetValue(ck, total);

                // Added every time the interaction runs, after the motives are set.
                Actor.BuffManager.AddElement(kSimulatedHappinessBuffStore, Origin.None);
                StandardExit();

                return true;
            }
        }

        /// <summary>
        /// Solo cyber interaction that lets the sim pick any community lot on a map, fades it out
        /// near where it stands, moves it and the camera there, and fades it back in.
        /// </summary>
        public class WormholeSelf : Sims3.Gameplay.Interactions.Interaction<Sim, Sim>
        {
            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            sealed class Definition : Sims3.Gameplay.Interactions.SoloSimInteractionDefinition<WormholeSelf>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.BuffManager.HasElement(CyberneticEnhancementsStore.mGuid))
                        return false;
                    else if (GetEligibleWormholeLots(false).Count == 0)
                        return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("WormholeSelf");
                }
            }

            /// <summary>
            /// Map picker entry that carries a precomputed position and facing so Run can warp
            /// without searching again after the choice.
            /// </summary>
            public class WormholeMapTagPickerLotInfo : MapTagPickerLotInfo
            {
                public Vector3 mPos;
                public Vector3 mForward;

                public WormholeMapTagPickerLotInfo(Lot lot, MapTagType type, Vector3 pos, Vector3 forward) : base(lot, type, false)
                {
                    mPos = pos;
                    mForward = forward;
                }

                /// <summary>
                /// Shown as free in the map picker.
                /// </summary>
                public override int Cost
                {
                    get { return 0; }
                }
            }

            [Tunable, TunableComment("Range: Float.  Description: Seconds it should take the warping Sim to fade out after jumping into/out of the wormhole.")]
            static float kFadeTime = 0.33f;

            [Tunable, TunableComment("Range: Float.  Description: Seconds it should take for the camera to travel to the new destination.")]
            static float kCameraZoomTime = 3f;

            const int kEnterWormholeID = 111;
            const int kExitWormholeID = 121;

            /// <summary>
            /// One-person jig near the actor used as the spot to walk to before warping; destroyed
            /// in Cleanup.
            /// </summary>
            SocialJigOnePerson mJig;

            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                // Refuses during the intro tutorial unless it is exiting, and when a modal dialog
                // cannot be opened, since ChooseLocation shows one.
                if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
                    return false;
                if (!UIUtils.IsOkayToStartModalDialog())
                    return false;

                // Choose a location
                Vector3 pos;
                Vector3 forward;
                // Stops if the player cancels the map or no lot yields a position.
                if (!ChooseLocation(out pos, out forward))
                    return false;

                // See where they'll be dropped off at
                SocialJigOnePerson jig = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.OutOfWorld, 0, Vector3.OutOfWorld) as SocialJigOnePerson;
                mJig = jig;
                // The jig is made fully transparent so only its position matters, then placed at a
                // good spot near the actor before being added to the world.
                jig.SetOpacity(0f, 0f);

                // FindGoodLocationNearby updates ourPos and ourForward in place, which then become
                // the jig's position and facing.
                Vector3 ourPos = Actor.Position;
                Vector3 ourForward = Actor.ForwardVector;
                GlobalFunctions.FindGoodLocationNearby(jig, ref ourPos, ref ourForward);
                jig.SetPosition(ourPos);
                jig.SetForward(ourForward);
                jig.AddToWorld();

                // Walk ourselves there
                Actor.DoRoute(jig.RouteToJigA(this.Actor));

                StandardEntry();
                BeginCommodityUpdates();

                EnterStateMachine(kStateMachineName, "Enter Cyber", "x");
                // Both handlers are registered before "Wormhole Self": the enter event fades out
                // and hides the plumb bob, the exit event fades in and shows it.
                AddOneShotScriptEventHandler(kEnterWormholeID, EnterWormhole);
                AddOneShotScriptEventHandler(kExitWormholeID, ExitWormhole);
                AnimateSim("Wormhole Self");

                // Wait until the sim is fully faded
                Simulator.Sleep(30u);

                // Actually warp below

                Actor.SimRoutingComponent.DisableDynamicFootprint();
                // The position change happens after a fixed sleep that lets the fade finish; the
                // dynamic footprint is turned off during the move so the old footprint does not
                // block the new position.
                Actor.SetPosition(pos);
                Actor.SetForward(forward);
                Actor.SimRoutingComponent.EnableDynamicFootprint();

                // Reposition camera
                Camera.FocusOnSim(Actor, -100f, -100f, kCameraZoomTime, true, false);

                AnimateSim("Leave Wormhole");

                AnimateSim("Exit Cyber");

                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }

            /// <summary>
            /// Computes a warp spot for each community lot, offers those that succeed in a map
            /// picker, and returns the chosen entry's stored position and facing.
            /// </summary>
            public bool ChooseLocation(out Vector3 pos, out Vector3 forward)
            {
                // Out parameters must be set on every path; these zeros are what callers see when
                // it returns false.
                pos = forward = Vector3.Zero;

                var tags = new List<IMapTagPickerInfo>();
                var eligibleLots = GetEligibleWormholeLots(false);
                // pos and forward are reused as scratch for each lot; only the values saved in
                // each entry matter afterwards.
                foreach (Lot lot in eligibleLots)
                    if (GetWormholePositionOnLot(Actor, lot, out pos, out forward))
                        tags.Add(new WormholeMapTagPickerLotInfo(lot, MapTagType.Lot, pos, forward));

                if (tags.Count == 0)
                    return false;

                // A cancelled dialog, or an entry of another type, gives null and returns false.
                WormholeMapTagPickerLotInfo info = MapTagPickerDialog.Show(tags, LocalizeString("WormholeSelfTitle"), LocalizeString("WormholeSelfConfirm")) as WormholeMapTagPickerLotInfo;
                if (info == null)
                    return false;
                pos = info.mPos;
                forward = info.mForward;
                return true;
            }

            /// <summary>
            /// Fades the actor out over kFadeTime and hides the plumb bob, which ExitWormhole shows
            /// again.
            /// </summary>
            void EnterWormhole(StateMachineClient smc, IEvent evt)
            {
                Actor.FadeOut(false, false, kFadeTime);
                PlumbBob.HidePlumbBob();
            }

            void ExitWormhole(StateMachineClient smc, IEvent evt)
            {
                Actor.FadeIn(false, kFadeTime);
                PlumbBob.ShowPlumbBob();
            }
        }

        #region Wormhole Helper Functions
        /// <summary>
        /// With bJustParks true only park and botanical garden lots qualify; with false every
        /// community lot does. A null lot list gives an empty result.
        /// </summary>
        private static List<Lot> GetEligibleWormholeLots(bool bJustParks) //all lots for self, just parks for others
        {
            List<Lot> eligibleLots = new List<Lot>();

            List<Lot> lotList = LotManager.GetAllCommunityLots();
            if (lotList != null)
                foreach (Lot lot in lotList)
                    if (!bJustParks || lot.CommercialLotSubType == CommercialLotSubType.kEP5_Park || lot.CommercialLotSubType == CommercialLotSubType.kEP5_BotanicalGarden)
                        eligibleLots.Add(lot);

            return eligibleLots;
        }

        /// <summary>
        /// Picks lots at random and drops each one that has no valid spot, so every lot is tried at
        /// most once. With three lots where the first pick fails, the next draw is from the
        /// remaining two; when none works both outs are zero and it returns false.
        /// </summary>
        private static bool GetRandomWormholeExit(Sim actor, bool bJustParks, out Vector3 pos, out Vector3 forward)
        {
            List<Lot> eligibleLots = GetEligibleWormholeLots(bJustParks);

            while (eligibleLots.Count > 0)
            {
                int index = RandomUtil.GetInt(eligibleLots.Count - 1);
                Lot lot = eligibleLots[index];
                if (GetWormholePositionOnLot(actor, lot, out pos, out forward))
                    return true;

                eligibleLots.RemoveAt(index);
            }

            pos = forward = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Searches from the lot centre for a spot where the placement jig fits and returns that
        /// position and facing; the jig exists only for the search and is destroyed before
        /// returning.
        /// </summary>
        private static bool GetWormholePositionOnLot(Sim actor, Lot lot, out Vector3 pos, out Vector3 forward)
        {
            if (lot == null)
            {
                pos = forward = Vector3.Zero;
                return false;
            }

            // kPlacementJigName gives FindGoodLocation a footprint to test against; if it cannot
            // be created the lookup fails with zeroed outs.
            Jig jig = GlobalFunctions.CreateObjectOutOfWorld(kPlacementJigName) as Jig;
            if (jig == null)
            {
                pos = forward = Vector3.Zero;
                return false;
            }

            // Starting point is the lot centre and the starting facing copies the actor's, both
            // then replaced by FindGoodLocation's results.
            pos = lot.GetCenterPosition();
            forward = new Vector3(actor.ForwardVector);
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(pos);
            fglParams.BooleanConstraints = FindGoodLocationBooleans.StartInMostLikelyRoomHitVector | FindGoodLocationBooleans.IsSimOnGround | FindGoodLocationBooleans.IsSpaceAquatic | FindGoodLocationBooleans.IsSpaceGround | FindGoodLocationBooleans.LocationRelativeToRoof | FindGoodLocationBooleans.SnapToFloorWallRoofObjectHeight | FindGoodLocationBooleans.SnapToRoomHeight;
            fglParams.RequiredRoomID = 0;
            bool result = GlobalFunctions.FindGoodLocation(jig, fglParams, out pos, out forward);

            jig.Destroy();
            return result;
        }
        #endregion

        #endregion

        #region Preference Buffs
        /// <summary>
        /// Transformation buff granted by InstallCybernetics. It registers power suit uniforms for
        /// its GUID, tracks when its outfit is ready, owns the arm bracer object, and adds or
        /// removes the four cyber solo interactions on the sim.
        /// </summary>
        public class CyberneticEnhancementsStore : BuffTransformation
        {
            public const ulong mGuid = 5462585249724625664UL;

            /// <summary>
            /// These tunables are copied into the transform info once, the first time an instance
            /// registers the GUID.
            /// </summary>
            [Tunable, TunableComment("Range: Bool.  Description: Matches BlockExistingInteractions on BuffTransforms XL sheet.")]
            static bool kBlockExistingInteractions = false;
            [Tunable, TunableComment("Range: Int.  Description: Matches Priority on BuffTransforms XL sheet")]
            static int kPriority = 3;
            [Tunable, TunableComment("Range: Bool.  Description: Matches CanChangeUniform on BuffTransforms XL sheet.")]
            static bool kCanChangeUniform = true;
            [Tunable, TunableComment("Range: Bool.  Description: Matches OverwriteSinged on BuffTransforms XL sheet.")]
            static bool kOverwriteSinged = false;

            const string kArmBracerMedatorName = "armBracer";

            /// <summary>
            /// Per-sim instance that holds the bracer object and the outfit ready flag polled by
            /// InstallCybernetics.
            /// </summary>
            public class BuffInstanceCyberneticEnhancements : BuffTransformation.BuffTransformationInstance
            {
                Sims3.Gameplay.Abstracts.GameObject mArmBracer;
                bool mOutfitIsReady = false;
                public bool OutfitIsReady
                {
                    get { return mOutfitIsReady; }
                }

                BuffInstanceCyberneticEnhancements()
                {
                }

                /// <summary>
                /// Registers the uniforms before the outfit ready callback is set, so the shared
                /// transform info exists for this GUID.
                /// </summary>
                public BuffInstanceCyberneticEnhancements(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
                {
                    AddTransformEntry(buffGuid);
                    SetOutfitReadyCallback(CyberneticOutfitReady);
                }

                /// <summary>
                /// Passes a null callback, but the constructor always sets CyberneticOutfitReady,
                /// so a clone also reports readiness.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new BuffInstanceCyberneticEnhancements(null, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                /// <summary>
                /// Destroys the bracer if one was attached; called from the buff's OnRemoval.
                /// </summary>
                public override void Dispose(BuffManager bm)
                {
                    if (mArmBracer != null)
                    {
                        mArmBracer.Destroy();
                        mArmBracer = null;
                    }
                }

                /// <summary>
                /// Solo interactions are added again after a load only when the base fixup
                /// succeeds.
                /// </summary>
                public override bool OnLoadFixup(Sim actor)
                {
                    bool result = base.OnLoadFixup(actor);

                    if (result)
                    {
                        actor.AddSoloInteraction(WormholeSim.Singleton);
                        actor.AddSoloInteraction(ScanEnvironment.Singleton);
                        actor.AddSoloInteraction(RunBioStabilizer.Singleton);
                        actor.AddSoloInteraction(WormholeSelf.Singleton);
                    }

                    return result;
                }

                /// <summary>
                /// sTransformationBuffInfo is shared by all instances, so the entry is built only
                /// once per GUID and later instances reuse it.
                /// </summary>
                private void AddTransformEntry(BuffNames myGuid)
                {
                    if (!sTransformationBuffInfo.ContainsKey(myGuid))
                    {
                        BuffTransformInfo transform = new BuffTransformInfo(myGuid);

                        // One power suit uniform per gender for teen, young adult plus adult, and
                        // elder; child and younger are kept out by ShouldAdd.
                        transform.AddTransformUniform("m_t_powersuit", CASAgeGenderFlags.Male | CASAgeGenderFlags.Teen, ProductVersion.Base);
                        transform.AddTransformUniform("m_ya_powersuit", CASAgeGenderFlags.Male | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult, ProductVersion.Base);
                        transform.AddTransformUniform("m_e_powersuit", CASAgeGenderFlags.Male | CASAgeGenderFlags.Elder, ProductVersion.Base);
                        transform.AddTransformUniform("f_t_powersuit", CASAgeGenderFlags.Female | CASAgeGenderFlags.Teen, ProductVersion.Base);
                        transform.AddTransformUniform("f_ya_powersuit", CASAgeGenderFlags.Female | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult, ProductVersion.Base);
                        transform.AddTransformUniform("f_e_powersuit", CASAgeGenderFlags.Female | CASAgeGenderFlags.Elder, ProductVersion.Base);

                        transform.mDisableInteractions = CyberneticEnhancementsStore.kBlockExistingInteractions;
                        transform.mPriority = CyberneticEnhancementsStore.kPriority;
                        transform.CanChangeUniform = CyberneticEnhancementsStore.kCanChangeUniform;
                        transform.OverwriteSinged = CyberneticEnhancementsStore.kOverwriteSinged;

                        sTransformationBuffInfo.Add(myGuid, transform);
                    }
                }

                /// <summary>
                /// Set as the outfit ready callback; InstallCybernetics polls OutfitIsReady for
                /// this change.
                /// </summary>
                public void CyberneticOutfitReady()
                {
                    mOutfitIsReady = true;
                }

                /// <summary>
                /// Creates the bracer out of world and parents it to the left bracelet slot;
                /// Dispose destroys it when the buff is removed.
                /// </summary>
                public void AddArmBracer(Sim actor)
                {
                    mArmBracer = GlobalFunctions.CreateObjectOutOfWorld(kArmBracerMedatorName, ProductVersion.MaxValue) as Sims3.Gameplay.Abstracts.GameObject;
                    mArmBracer.ParentToSlot(actor, Sim.ContainmentSlots.L_Bracelet);
                }
            }

            public CyberneticEnhancementsStore(Buff.BuffData info) : base(info)
            {
            }

            /// <summary>
            /// Every instance is built with a null callback; the instance constructor sets its own.
            /// </summary>
            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceCyberneticEnhancements(null, this, base.BuffGuid, base.EffectValue, (float)base.TimeoutSimMinutes);
            }

            /// <summary>
            /// Children and younger never receive the buff.
            /// </summary>
            public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
            {
                if (bm.Actor.SimDescription.ChildOrBelow)
                    return false;
                return base.ShouldAdd(bm, axisEffected, moodValue);
            }

            /// <summary>
            /// Adds the four cyber solo interactions whenever the buff is added; OnLoadFixup does
            /// the same after a load.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                base.OnAddition(bm, bi, travelReaddition);

                Sim actor = bm.Actor;
                actor.AddSoloInteraction(WormholeSim.Singleton);
                actor.AddSoloInteraction(ScanEnvironment.Singleton);
                actor.AddSoloInteraction(RunBioStabilizer.Singleton);
                actor.AddSoloInteraction(WormholeSelf.Singleton);
            }

            /// <summary>
            /// Removes the same four solo interactions, then disposes the instance so the bracer
            /// object is destroyed.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                base.OnRemoval(bm, bi);

                Sim actor = bm.Actor;
                actor.RemoveSoloInteraction(WormholeSim.Singleton);
                actor.RemoveSoloInteraction(ScanEnvironment.Singleton);
                actor.RemoveSoloInteraction(RunBioStabilizer.Singleton);
                actor.RemoveSoloInteraction(WormholeSelf.Singleton);

                bi.Dispose(bm);
            }
        }

        /// <summary>
        /// Buff added on revival from stasis. While it lasts the sim's autonomy is disabled and a
        /// distress idle is scheduled, and EnterStasisSleep's Test refuses the sim.
        /// </summary>
        public class HibernationSicknessStore : Buff
        {
            public const ulong mGuid = 5462585249724625680UL;

            public class BuffInstanceHibernationSickness : Sims3.Gameplay.ActorSystems.BuffInstance
            {
                BuffInstanceHibernationSickness()
                {
                }

                public BuffInstanceHibernationSickness(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override Sims3.Gameplay.ActorSystems.BuffInstance Clone()
                {
                    return new BuffInstanceHibernationSickness(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }
            }

            public HibernationSicknessStore(Buff.BuffData info) : base(info)
            {
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceHibernationSickness(this, base.BuffGuid, base.EffectValue, (float)base.TimeoutSimMinutes);
            }

            /// <summary>
            /// Toddlers and younger never receive it.
            /// </summary>
            public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
            {
                if (bm.Actor.SimDescription.ToddlerOrBelow)
                    return false;
                return base.ShouldAdd(bm, axisEffected, moodValue);
            }

            /// <summary>
            /// Prompts the interaction queue to re-evaluate priorities, then turns off meta
            /// autonomy and raises the autonomy-disabled count; OnRemoval lowers the same count, so
            /// additions and removals must pair.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                if (bm.Actor.InteractionQueue != null)
                    Sims3.Gameplay.ActorSystems.InteractionQueue.OnInteractionPriorityChanged(bm.Actor.InteractionQueue);

                bm.Actor.Autonomy.AllowedToRunMetaAutonomy = false;
                bm.Actor.Autonomy.IncrementAutonomyDisabled();
                bm.Actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);

                base.OnAddition(bm, bi, travelReaddition);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                bm.Actor.Autonomy.AllowedToRunMetaAutonomy = true;
                bm.Actor.Autonomy.DecrementAutonomyDisabled();

                base.OnRemoval(bm, bi);
            }

            /// <summary>
            /// Distress idle priority used when OnAddition schedules the idle.
            /// </summary>
            public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
            {
                return IdleAnimationPriority.IdleAnimationPriorityVeryLow;
            }
        }

        /// <summary>
        /// Transformation buff for a sleeping sim that changes no outfit; it only hides and
        /// disables socials on the sim while present.
        /// </summary>
        public class InStasisStore : BuffTransformation
        {
            public const ulong mGuid = 5462585249724625728UL;

            public class BuffInstanceInStasis : BuffTransformation.BuffTransformationInstance
            {
                BuffInstanceInStasis()
                {
                }

                public BuffInstanceInStasis(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceInStasis(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                /// <summary>
                /// Skips outfit generation and goes straight to applying effects.
                /// </summary>
                public override void GenerateAndApplyTransformOutfit()
                {
                    ApplyEffects(TargetSim.CreatedSim, this);
                }

                /// <summary>
                /// Returns false, meaning no transform outfit is produced.
                /// </summary>
                public override bool GenerateTransformOutfit(SimOutfit currentOutfit)
                {
                    return false;
                }

                /// <summary>
                /// Hides socials and disables them on the sim, and marks the effects applied.
                /// </summary>
                protected override void ApplyEffects(Sim actor, BuffInstance bi)
                {
                    actor.SimDescription.ShowSocialsOnSim = false;
                    actor.DisableSocialsOnSim();
                    mEffectsApplied = true;
                }

                /// <summary>
                /// Restores what ApplyEffects turned off.
                /// </summary>
                public override void RemoveEffects(Sim actor, BuffInstance bi)
                {
                    actor.SimDescription.ShowSocialsOnSim = true;
                    actor.EnableSocialsOnSim();
                }

                /// <summary>
                /// Both outfit swap overrides do nothing, so the sim keeps its current outfit in
                /// stasis.
                /// </summary>
                public override void ApplyTransformedOutfitSwap()
                {
                    return;
                }

                public override void CancelTransformedOutfitSwap()
                {
                    return;
                }
            }

            public InStasisStore(Buff.BuffData info) : base(info)
            {
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceInStasis(null, this, base.BuffGuid, base.EffectValue, (float)base.TimeoutSimMinutes);
            }

            /// <summary>
            /// Children and younger never receive it, even though EnterStasisSleep's Test does not
            /// check age.
            /// </summary>
            public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
            {
                if (bm.Actor.SimDescription.ChildOrBelow)
                    return false;
                return base.ShouldAdd(bm, axisEffected, moodValue);
            }
        }
        #endregion

        /// <summary>
        /// Lets ReviveFromStasis and GetSleepingSim recognise the stasis interaction without naming
        /// the sealed class; anything implementing it counts as the chamber's sleeper.
        /// </summary>
        public interface IStasisSleep
        {
            void ReviveMe();
        }
    }
}
