/*
 * Defines a placeable toddler playpen with two placement slots, each tracked by a SimDescription
 * id where zero means empty. Putting a toddler in starts from a per-toddler menu entry
 * (PutChildOnLotInPlaypen) or a carried toddler (PutCarriedChildInPlaypen): the adult routes to a
 * free slot, the id is recorded, the toddler joins the use list, gets InPlaypenPosture and starts
 * InPenIdle. InPenIdle loops and now and then pushes the abacus, mirror, other-toddler or
 * learn-to-talk activity, and each of these hands control back through StartToddlerPenIdle. Taking
 * out (TakeOut, or HoldChild from the toddler's menu) sets a per-slot pick-up id, parks the
 * toddler in BeingPickedUp, plays the pick-up animation and clears the slot. The pick-up ids and
 * mNoDragging feed LocalInUse, which blocks live dragging, and two reaction broadcasters let
 * nearby sims react to the pen and to a toddler learning to talk.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Enums;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;

using ActionStore = Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI.Controller;
using Sims3.Gameplay.UI;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// A game object holding up to two toddlers. mChildSimId1 belongs to
    /// PlaypenToddlerPlacementSocket1 and mChildSimId2 to PlaypenToddlerPlacementSocket2, and most
    /// interactions test these two ids, the two pick-up ids and the flags below, so any code that
    /// fills or clears a slot must keep all of them consistent.
    /// </summary>
    [RuntimeExport]
    public class PlaypenClassic : GameObject, INotHauntable, IObjectUI
    {
        /// <summary>
        /// Returned unchanged by GetEnvironmentScore for every sim, whatever that sim is.
        /// </summary>
        [Tunable]
        [TunableComment("Environment score, should match Medator")]
        private static float kEnvironmentScore = 5f;

        /// <summary>
        /// Starts with an empty initializer, so it keeps the type's defaults unless tuning supplies
        /// values; OnStartup builds the pen's permanent broadcaster from it with PerturbedReaction
        /// as the callback.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for people perturbed by playpen.")]
        private static ReactionBroadcasterParams kPerturbedByPlaypenBroadcastParams = new ReactionBroadcasterParams { };

        /// <summary>
        /// Rolled in PerturbedReaction, and only for sims with the Loner trait; sims without it
        /// never react to the pen.
        /// </summary>
        [TunableComment("Chance for people to be perturbed by playpen.")]
        [Tunable]
        private static int kChanceToBePerturbedByPlaypen = 75;

        /// <summary>
        /// Used only while LearnToTalk runs: CreateLearnToTalkBroadcaster builds a broadcaster from
        /// these params and RemoveLearnToTalkBroadcaster disposes it when the lesson ends.
        /// </summary>
        [TunableComment("Broadcaster for people watching Learn To Talk.")]
        [Tunable]
        private static ReactionBroadcasterParams kLearnToTalkBroadcastParams = new ReactionBroadcasterParams { };

        /// <summary>
        /// Rolled once per reacting sim in LearnToTalkReaction before any trait is checked, so a
        /// failed roll means no reaction even for Loner, FamilyOriented or Clingy sims.
        /// </summary>
        [Tunable]
        [TunableComment("Chance for people to be impressed/perturbed by Learn To Talk.")]
        private static int kChanceToBeImpressedOrPerturbedByLearnToTalk = 75;

        /// <summary>
        /// Compared in InPenLoopDelegate with the gap between the loop's lifetime and the time of
        /// the last random pick, so a new activity is considered at most once per this many minutes
        /// of idling.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait before selecting a random interaction in sim minutes")]
        private static float kSetRandomInteractionDelay = 5f;

        /// <summary>
        /// Upper bound passed to RandomUtil.GetInt in InPenLoopDelegate; only the results 1 to 4
        /// push an activity, so raising this value makes activities rarer and lowering it makes
        /// them more frequent.
        /// </summary>
        [Tunable]
        [TunableComment("Random value used to determine which interaction to play")]
        private static int kSetRandomInteractionSelectionVal = 25;

        /// <summary>
        /// Buff keys used after LearnToTalk: a parent gets the first one added only when holding
        /// neither this nor the next key.
        /// </summary>
        private const ulong kPlayPen_ProudParent = 0x9A842D3DFBFC707B;
        private const ulong kPlaypen_ProudParent = 0x9A842D3DFBFC707A;

        /// <summary>
        /// State machine acquired by every animation path; in it "x" is the adult, "y" the toddler
        /// and kObjectName names the pen.
        /// </summary>
        private const string kStateMachineName = "playpen_store";
        private const string kObjectName = "playpen";

        /// <summary>
        /// Holds the state machine most recently acquired by PutCarriedChildInPlaypen or
        /// LearnToTalk; the InPlaypenPosture constructor passes it to its base, and DoReset and
        /// InPlaypenPosture.OnReset drop it.
        /// </summary>
        private StateMachineClient mPlaypenStateMachine;

        /// <summary>
        /// Slot 1 occupant id; zero means empty. Set by PutCarriedChildInPlaypen and cleared by
        /// TakeOut and DoReset.
        /// </summary>
        private ulong mChildSimId1;
        /// <summary>
        /// Slot 2 occupant id, kept exactly like mChildSimId1 but for the second socket.
        /// </summary>
        private ulong mChildSimId2;
        /// <summary>
        /// Raised by PlayWithOutsideSim while an adult plays with a penned toddler;
        /// PlayingWithOutsideSim on the toddler sleeps until it drops back to false.
        /// </summary>
        private bool mPlayingWithOutsideSim;
        /// <summary>
        /// Id of the adult playing with the toddler, read only to name the toddler's
        /// PlayingWithOutsideSim entry.
        /// </summary>
        private ulong mOutsideSim;
        /// <summary>
        /// Shared between the two linked PlaySocial instances: whichever runs first finds it false,
        /// raises it and drives the joint animation, and the partner waits while it stays true.
        /// </summary>
        private bool mSyncing;
        /// <summary>
        /// True for the whole run of PutCarriedChildInPlaypen after its first checks; it makes
        /// LocalInUse true, so the pen cannot be dragged while a toddler is being placed.
        /// </summary>
        private bool mNoDragging;

        /// <summary>
        /// Id of the toddler being lifted out of slot 1 (the next field is slot 2), set by TakeOut;
        /// while non-zero, BeingPickedUp keeps the toddler busy, activity tests refuse that toddler
        /// and InPenIdle stops looping.
        /// </summary>
        private ulong mToddlerBeingPickedUp1;
        private ulong mToddlerBeingPickedUp2;

        /// <summary>
        /// Permanent broadcaster made in OnStartup and disposed by PreDispose.
        /// </summary>
        private ReactionBroadcaster mPerturbedByPlaypenBroadcaster;
        /// <summary>
        /// Exists only while a LearnToTalk lesson runs; null at other times.
        /// </summary>
        private ReactionBroadcaster mLearnToTalkBroadcaster;
        private const string sLocalizationKey = "Store/Objects/PlaypenClassic";

        /// <summary>
        /// Liking added to the long-term relationship after a PlaySocial between the two toddlers
        /// or after PlayWithOutsideSim.
        /// </summary>
        private static float kPlayTogetherRelationshipBump = 22f;

        /// <summary>
        /// Prefixes the shared key with a colon, so "PutIn" becomes
        /// "Store/Objects/PlaypenClassic:PutIn" before it is looked up.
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
        /// Registers the pen's menu interactions. HoldChild is not added here but through
        /// InPlaypenPosture.PopulateInteractions on the penned toddler, while BeingPickedUp,
        /// InPenIdle, PlaySocial and PlayingWithOutsideSim are only ever created by other
        /// interactions.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddFlags(FlagField.RemoveAtMediumForce);

            // A setup definition that expands into one "put in" entry per free toddler on the
            // actor's lot.
            AddInteraction(PutChildOnLotInPlaypen.Singleton);

            // Offered when the actor already carries a toddler; its Test keeps it out of the menu
            // otherwise.
            AddInteraction(PutCarriedChildInPlaypen.Singleton);
            AddInteraction(TakeOut.Singleton);
            AddInteraction(LearnToTalk.Singleton);
            AddInteraction(PlayWithAbacus.Singleton);
            AddInteraction(PlayWithMirror.Singleton);
            AddInteraction(PlayWithOtherToddler.Singleton);
            AddInteraction(PlayWithOutsideSim.Singleton);

            // Calls PerturbedReaction for sims reached under kPerturbedByPlaypenBroadcastParams
            // for as long as the pen exists.
            this.mPerturbedByPlaypenBroadcaster = new ReactionBroadcaster(this, kPerturbedByPlaypenBroadcastParams, PerturbedReaction);

        }

        /// <summary>
        /// Refuses live dragging whenever InUse is true, which includes every LocalInUse case as
        /// well as base use.
        /// </summary>
        public override bool IsLiveDraggingEnabled()
        {
            if (InUse)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Local pen state is checked before the base value, so a placement, a pick-up or an active
        /// drag counts as use even when the base object reports none.
        /// </summary>
        public override bool InUse
        {
            get
            {
                if (LocalInUse)
                {
                    return true;
                }

                return base.InUse;
            }
        }

        /// <summary>
        /// True while a toddler is being placed (mNoDragging), while either slot has a pick-up in
        /// progress, or while this pen is the top dragged object; PutCarriedChildInPlaypen's Test
        /// uses it to hide the put-in option.
        /// </summary>
        public bool LocalInUse
        {
            get
            {
                if (mNoDragging || mToddlerBeingPickedUp1 != 0 || mToddlerBeingPickedUp2 != 0 || (LiveDragHelperModel.Singleton.TopDraggedObject == this))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same as LocalInUse but without mNoDragging, so PutCarriedChildInPlaypen, which raises
        /// mNoDragging itself, can still notice a pick-up or drag that begins while it routes or
        /// animates.
        /// </summary>
        public bool LocalInUseNoDrag
        {
            // Sims may unexpectedly begin using the pen while the player is trying to
            //  pick up the pen in which case the pu will be cancelled
            get
            {
                if (mToddlerBeingPickedUp1 != 0 || mToddlerBeingPickedUp2 != 0 || (LiveDragHelperModel.Singleton.TopDraggedObject == this))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// After the base reset, gives each recorded toddler back its pie menu and takes it off the
        /// use list, then zeroes the slot ids, pick-up ids and flags and disposes both broadcasters
        /// through PreDispose.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            // Zero marks an empty slot, so only recorded toddlers are looked up; the lookup can
            // still give null, which is checked before the sim is touched.
            if (mChildSimId1 != 0)
            {
                Sim child = SimDescription.GetCreatedSim(mChildSimId1);
                if (child != null)
                {
                    child.DisablePieMenuOnSim = false;
                    if (ActorsUsingMe.Contains(child))
                    {
                        RemoveFromUseList(child);
                    }
                }
            }

            if (mChildSimId2 != 0)
            {
                Sim child = SimDescription.GetCreatedSim(mChildSimId2);
                if (child != null)
                {
                    child.DisablePieMenuOnSim = false;
                    if (ActorsUsingMe.Contains(child))
                    {
                        RemoveFromUseList(child);
                    }
                }
            }

            // Cleared only after both toddlers were handled, because the lookups above read these
            // ids.
            mChildSimId1 = 0;
            mChildSimId2 = 0;
            mPlaypenStateMachine = null;
            mPlayingWithOutsideSim = false;
            mSyncing = false;

            mToddlerBeingPickedUp1 = 0;
            mToddlerBeingPickedUp2 = 0;

            mNoDragging = false;
            PreDispose();
        }

        /// <summary>
        /// Disposes both broadcasters and nulls their fields, so calling it more than once is
        /// harmless; DoReset, Dispose and Destroy all call it.
        /// </summary>
        public void PreDispose()
        {
            if (this.mPerturbedByPlaypenBroadcaster != null)
            {
                this.mPerturbedByPlaypenBroadcaster.Dispose();
                this.mPerturbedByPlaypenBroadcaster = null;
            }

            RemoveLearnToTalkBroadcaster();

        }
        public override void Dispose()
        {
            PreDispose();
            base.Dispose();
        }

        public override void Destroy()
        {
            PreDispose();
            base.Destroy();
        }

        /// <summary>
        /// The sim argument is ignored; every sim gets kEnvironmentScore.
        /// </summary>
        public override float GetEnvironmentScore(Sim mSim)
        {
            return kEnvironmentScore;
        }

        /// <summary>
        /// Looks the slot 1 id up each time it is read instead of caching a Sim; callers compare or
        /// null-check the result.
        /// </summary>
        public Sim Child1
        {
            get
            {
                return SimDescription.GetCreatedSim(mChildSimId1);
            }
        }

        public Sim Child2
        {
            get
            {
                return SimDescription.GetCreatedSim(mChildSimId2);
            }
        }

        /// <summary>
        /// True when the toddler's id equals either pick-up id, so it holds for whichever slot the
        /// pick-up is using.
        /// </summary>
        private bool IsBeingPickedUp(Sim toddler)
        {
            if (mToddlerBeingPickedUp1 == toddler.SimDescription.SimDescriptionId
                || mToddlerBeingPickedUp2 == toddler.SimDescription.SimDescriptionId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Posture given to a toddler placed in the pen. The pen is its Container, normal socials
        /// are refused, idle logic is off and every commodity gets zero decay update, and
        /// OnInteractionQueueEmpty returns the toddler to InPenIdle.
        /// </summary>
        public class InPlaypenPosture : Posture
        {
            public Sim mChild;
            public PlaypenClassic mPlaypen;

            // Stop auto-generation.
#pragma warning disable 649
            private InPlaypenPosture() { }
#pragma warning restore

            /// <summary>
            /// The base constructor takes the pen's current state machine, so
            /// PutCarriedChildInPlaypen acquires and stores that machine before building the
            /// posture; the exit-reason handler added here is removed again in OnExitPosture.
            /// </summary>
            public InPlaypenPosture(Sim child, PlaypenClassic Playpen)
                : base(Playpen.mPlaypenStateMachine)
            {
                this.mChild = child;
                this.mPlaypen = Playpen;
                mChild.OnExitReasonsAdded += new Sim.ExitReasonsAddedCallback(OnExitReasonAdded);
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
                return true;
            }

            public override bool Implicit
            {
                get
                {
                    return false;
                }
            }

            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns zero for every commodity and any elapsed time.
            /// </summary>
            public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
            {
                return 0f;
            }

            /// <summary>
            /// When the toddler has nothing queued it goes back to InPenIdle, except during a
            /// pick-up, where a new idle would compete with BeingPickedUp and the pick-up
            /// animation.
            /// </summary>
            public override void OnInteractionQueueEmpty()
            {
                if ((mPlaypen != null) && (mChild != null) && (!mPlaypen.IsBeingPickedUp(mChild)))
                {
                    mPlaypen.StartToddlerPenIdle(mChild);
                }
            }

            protected override void PopulateInteractions()
            {
                // Makes "take out" available on the toddler itself while it is in this posture.
                this.AddInteraction(PlaypenClassic.HoldChild.Singleton, mChild);
            }

            public override IGameObject Container
            {
                get
                {
                    return this.mPlaypen;
                }
            }

            public override string Name
            {
                get
                {
                    return LocalizeString("InPlaypen", new object[0]);
                }
            }

            /// <summary>
            /// Scores 1 for TalkToTarget when the target is the pen or the other penned toddler,
            /// and 1 for HoldParam when the target is null, this toddler or the pen; for example a
            /// TalkToTarget check against an unrelated adult scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                if ((target != null) && (mPlaypen != null) && (mChild != null))
                {
                    // OtherActor gives the pen's other user; with only one toddler it can be null,
                    // which the comparison below handles.
                    Sim otherChild = mPlaypen.OtherActor(mChild);

                    if (condition == CommodityKind.TalkToTarget)
                    {
                        if ((target == mPlaypen) || (otherChild != null && target.ObjectId == otherChild.ObjectId))
                        {
                            return 1.0f;
                        }
                    }
                }

                if (condition == CommodityKind.HoldParam)
                {
                    if ((target == null) || (target == mChild) || (target == Container))
                    {
                        return 1.0f;
                    }
                }
                return 0f;
            }

            public override InteractionInstance GetStandingTransition()
            {
                // Delegates to autonomy: the best PlayWithBabySitter action on the toddler's home
                // lot in a Relax search, which may be null.
                return mChild.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.PlayWithBabySitter, mChild.LotHome, AutonomySearchType.Relax);
            }

            public override void Shoo(bool @yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override ScriptPosture GetSacsPostureParameter()
            {
                // Tells the animation system the toddler is in a playpen pose.
                return ScriptPosture.eInPlaypen;
            }

            public override void OnExitPosture()
            {
                mChild.OnExitReasonsAdded -= new Sim.ExitReasonsAddedCallback(OnExitReasonAdded);
                base.OnExitPosture();
            }

            /// <summary>
            /// Takes the toddler off the pen's use list and disposes the shared state machine; no
            /// replacement posture is returned.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if (mPlaypen.ActorsUsingMe.Contains(mChild))
                {
                    mPlaypen.RemoveFromUseList(mChild);
                }

                if (mPlaypen.mPlaypenStateMachine != null)
                {
                    mPlaypen.mPlaypenStateMachine.Dispose();
                    mPlaypen.mPlaypenStateMachine = null;
                }
                return null;
            }

            public void OnExitReasonAdded(ExitReason exitReasonsAdded)
            {
            }
        }

        /// <summary>
        /// Menu entry for putting a toddler who is on the lot into the pen. Its SetupDefinition
        /// builds one Definition per free toddler with the toddler as target, and Run only pushes
        /// PutCarriedChildInPlaypen, which does the routing and placement.
        /// </summary>
        private sealed class PutChildOnLotInPlaypen : Interaction<Sim, Sim>
        {
            private const string sLocalizationKey = "Store/Objects/PlaypenClassic";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// The definition carries the pen; the put-in instance targets that pen with this
            /// interaction's priority and is pushed as a continuation, so it runs right after this
            /// one in the actor's queue.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                PutCarriedChildInPlaypen putIn = PutCarriedChildInPlaypen.Singleton.CreateInstance(definition.mPlaypen, Actor, GetPriority(), false, CancellableByPlayer) as PutCarriedChildInPlaypen;
                Actor.InteractionQueue.TryPushAsContinuation(this, putIn);
                return true;
            }

            /// <summary>
            /// The SetupDefinition registered in OnStartup; the per-toddler Definition instances
            /// come from its AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new SetupDefinition();

            /// <summary>
            /// Per-toddler entry holding the pen, the already localized menu text and the menu
            /// path.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, PutChildOnLotInPlaypen>
            {
                public PlaypenClassic mPlaypen;
                public string mMenuText;
                public string[] mMenuPath;

                public Definition()
                {
                }

                public Definition(PlaypenClassic playpen, string menuText, string[] menuPath)
                {
                    mPlaypen = playpen;
                    mMenuText = menuText;
                    mMenuPath = menuPath;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return mMenuText;
                }

                /// <summary>
                /// Refuses when no toddler on the pen's lot is free, when both slots are taken, or
                /// when PickUpChild says the target cannot be picked up, and only then asks the
                /// base test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mPlaypen.NumAvailableToddlers() < 1)
                    {
                        return InteractionTestResult.Disallowed;
                    }
                    if (mPlaypen.mChildSimId1 != 0 && mPlaypen.mChildSimId2 != 0)
                    {
                        return InteractionTestResult.Disallowed;
                    }
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Disallowed;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Needs at least one free toddler; an actor carrying nobody passes, and a carrying
                /// actor passes only while a slot is free. Example: carrying, with both ids
                /// non-zero, gives false.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mPlaypen.NumAvailableToddlers() < 1)
                    {
                        return false;
                    }
                    if (actor.CarryingChildPosture == null)
                    {
                        return true;
                    }
                    if (mPlaypen.mChildSimId1 == 0 || mPlaypen.mChildSimId2 == 0)
                    {
                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// Returns the path given at construction; SetupDefinition always passes an empty
                /// array.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }
            }

            /// <summary>
            /// Builds the per-toddler entries on the pen. Its Test passes when at least one toddler
            /// is free and at least one slot is empty.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class SetupDefinition : InteractionDefinition<Sim, PlaypenClassic, PutChildOnLotInPlaypen>
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.NumAvailableToddlers() < 1)
                    {
                        return false;
                    }
                    if (target.mChildSimId1 == 0 || target.mChildSimId2 == 0)
                    {
                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// A carrying actor gets no entries unless a PutDownChild is already queued. The
                /// list comes from the actor's current lot and skips toddlers already in any
                /// playpen posture or already using this pen.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PlaypenClassic target, List<InteractionObjectPair> results)
                {
                    if (actor.CarryingChildPosture != null && !actor.InteractionQueue.HasInteractionOfType(PutDownChild.Singleton))
                    {
                        return;
                    }

                    List<Sim> sims = new List<Sim>();

                    foreach (Sim sim in actor.LotCurrent.GetSims())
                    {
                        if (sim.SimDescription.Toddler && !(sim.Posture is PlaypenClassic.InPlaypenPosture) && !target.IsActorUsingMe(sim))
                        {
                            sims.Add(sim);
                        }
                    }
                    if (sims.Count > 0)
                    {
                        foreach (Sim sim in sims)
                        {
                            // The menu text is localized here with the toddler as parameter, so
                            // each entry names its own toddler.
                            Definition definition = new Definition(target, LocalizeString("PutInPlaypen", new object[] { sim }), new string[0]);
                            InteractionObjectPair pair = new InteractionObjectPair(definition, sim);
                            results.Add(pair);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Places the toddler the actor is carrying into a free slot, animates it and leaves it in
        /// InPlaypenPosture running InPenIdle.
        /// </summary>
        private sealed class PutCarriedChildInPlaypen : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, PutCarriedChildInPlaypen>, IOverridesCalculateScore
            {
                /// <summary>
                /// Hidden while the pen is busy (LocalInUse), while a PutDownChild is queued, when
                /// the carried child is not a toddler, when both slots are full, or when nothing is
                /// carried.
                /// </summary>
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.LocalInUse)
                    {
                        return false;
                    }
                    if (a.InteractionQueue.HasInteractionOfType(PutDownChild.Singleton))
                    {
                        return false;
                    }
                    if (a.CarryingChildPosture != null && !a.CarryingChildPosture.Child.SimDescription.Toddler)
                    {
                        return false;
                    }
                    if (target.mChildSimId1 != 0 && target.mChildSimId2 != 0)
                    {
                        return false;
                    }
                    if (a.CarryingChildPosture == null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    if (actor.CarryingChildPosture == null)
                    {
                        return "";
                    }
                    Sim child = actor.CarryingChildPosture.Child;
                    if (child == null)
                    {
                        return "";
                    }
                    else
                    {
                        return LocalizeString("PutIn", new object[] { child });
                    }
                }

                /// <summary>
                /// Scores 0 in Relax searches; every other search type uses the standard object
                /// score.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    // it is very unlikely that a sim will want to put a toddler they are 
                    // carrying into the playpen, so we do not want them to interact with
                    // it automatically when assembling a relaxed social
                    if (autonomy.CurrentSearchType == AutonomySearchType.Relax)
                    {
                        return 0;
                    }

                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }


            }

            /// <summary>
            /// Always passes; Run repeats the slot, carry and busy checks itself because they can
            /// change between queuing and running.
            /// </summary>
            public override bool Test()
            {
                return true;
            }

            /// <summary>
            /// Picks a slot, routes to it and checks again after each wait for a moved pen, a
            /// started pick-up or a slot filled by someone else, then records the toddler, animates
            /// the put-in and starts the idle.
            /// </summary>
            protected override bool Run()
            {
                // Captured before routing so a pen moved during the walk can be detected.
                Vector3 origPosition = Target.Position;

                if (Actor.CarryingChildPosture == null)
                {
                    return false;
                }
                Sim child = Actor.CarryingChildPosture.Child;
                if (child == null)
                {
                    return false;
                }
                if (Target.mChildSimId1 != 0 && Target.mChildSimId2 != 0)
                {
                    return false;
                }

                // If the first slot is empty, prefer filling that one first.
                Slot slot = Slot.PlaypenToddlerPlacementSocket1;
                // finalSlot is the fallback. Slot 1 is preferred while it is empty; for example
                // with mChildSimId1 already set, slot 2 becomes preferred and slot 1 the fallback.
                Slot finalSlot = Slot.PlaypenToddlerPlacementSocket2;

                if (Target.mChildSimId1 != 0)
                {
                    slot = Slot.PlaypenToddlerPlacementSocket2;
                    finalSlot = Slot.PlaypenToddlerPlacementSocket1;
                }

                // Raised before routing, and every return below lowers it again; any new early
                // exit must do the same or the pen stays undraggable.
                Target.mNoDragging = true;

                // If we can't route to the preferred slot, try the other one.
                if (Route.IsRouteToObjectUnobstructed(Target.ObjectId, Target.GetSlotPosition(slot), Route.RouteOptionPair.Default, Target.ObjectId, Actor.SimDescription.AgeGenderSpecies) != BlockedStatus.None)
                {
                    // A blocked route to the preferred slot swaps preference: with slot 1
                    // preferred and its route blocked, slot 2 is tried first and slot 1 becomes
                    // the fallback.
                    Slot swap = slot;
                    slot = finalSlot;
                    finalSlot = swap;
                }

                // The target is busy being picked up, don't start new
                //  interactions
                if (Target.LocalInUseNoDrag)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // If routing to slot 1 fails, slot 2 is tried with slot 1 as fallback; if routing
                // to slot 2 fails the interaction ends without trying slot 1.
                if (!Actor.RouteToSlot(Target, slot))
                {
                    if (slot == Slot.PlaypenToddlerPlacementSocket1)
                    {
                        slot = Slot.PlaypenToddlerPlacementSocket2;
                        finalSlot = Slot.PlaypenToddlerPlacementSocket1;
                        if (!Actor.RouteToSlot(Target, slot))
                        {
                            Target.mNoDragging = false;
                            return false;
                        }
                    }
                    else
                    {
                        Target.mNoDragging = false;
                        return false;
                    }
                }
                // the pen may have moved while the sim was routing
                if (origPosition != Target.Position)
                {
                    // The pen was moved while the actor walked, so the slot position reached no
                    // longer matches.
                    Target.mNoDragging = false;
                    return false;
                }

                // The target is busy being picked up, don't start new interactions
                if (Target.LocalInUseNoDrag)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // Another sim may have filled the chosen slot during routing; the fallback is
                // tried once and checked the same way, and if it is taken too the interaction
                // ends.
                if ((slot == Slot.PlaypenToddlerPlacementSocket1 && Target.mChildSimId1 != 0) ||
                    (slot == Slot.PlaypenToddlerPlacementSocket2 && Target.mChildSimId2 != 0))
                {
                    slot = finalSlot;
                    if (!Actor.RouteToSlot(Target, slot))
                    {
                        Target.mNoDragging = false;
                        return false;
                    }
                    if ((slot == Slot.PlaypenToddlerPlacementSocket1 && Target.mChildSimId1 != 0) ||
                        (slot == Slot.PlaypenToddlerPlacementSocket2 && Target.mChildSimId2 != 0))
                    {
                        Target.mNoDragging = false;
                        return false;
                    }
                }

                // Involves the carried toddler in this interaction with the NurseChild commodity
                // and the "PutIn" key; this is paired with FinishObjectInteractionWithChild after
                // the animation.
                if (!ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.NurseChild, "PutIn"))
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // Last busy check before the slot is written; past this point the placement runs
                // to the end.
                if (Target.LocalInUseNoDrag)
                {
                    Target.mNoDragging = false;
                    return false;
                }

                // The id is written before animating, so from here on other tests see the slot as
                // filled.
                if (slot == Slot.PlaypenToddlerPlacementSocket1)
                {
                    Target.mChildSimId1 = child.SimDescription.SimDescriptionId;
                }
                else
                {
                    Target.mChildSimId2 = child.SimDescription.SimDescriptionId;
                }

                StandardEntry();

                // Use-list membership is what the TakeOut and PlayWithOutsideSim menus enumerate.
                Target.AddToUseList(child);

                // Acquired on the toddler and stored on the pen, because the InPlaypenPosture
                // built below takes it from the pen field.
                Target.mPlaypenStateMachine = StateMachineClient.Acquire(child, kStateMachineName);
                // YES selects the slot 1 animation variant and NO the slot 2 variant.
                YesOrNo routeN = YesOrNo.YES;
                if (slot != Slot.PlaypenToddlerPlacementSocket1)
                {
                    routeN = YesOrNo.NO;
                }
                Target.mPlaypenStateMachine.SetParameter("routeN", routeN);
                Target.mPlaypenStateMachine.SetActor("x", Actor);
                Target.mPlaypenStateMachine.SetActor("y", child);
                Target.mPlaypenStateMachine.SetActor(kObjectName, Target);

                // Both actors start from the carrying pose, play the put-in together and end
                // standing.
                Target.mPlaypenStateMachine.EnterState("x", "EnterCarrying");
                Target.mPlaypenStateMachine.EnterState("y", "EnterCarrying");

                BeginCommodityUpdates();
                // Snaps the carried toddler to the pen and removes the carry social boost before
                // the put-in states run.
                Actor.CarryingChildPosture.SnapToddler(Target);

                Actor.CarryingChildPosture.RemoveSocialBoost();

                Target.mPlaypenStateMachine.RequestState(false, "x", "PutInPen");
                Target.mPlaypenStateMachine.RequestState(true, "y", "PutInPen");

                Target.mPlaypenStateMachine.RequestState(false, "x", "ExitStanding");
                Target.mPlaypenStateMachine.RequestState(false, "y", "ExitStanding");
                EndCommodityUpdates(true);

                // The new posture is set after the animation, and the adult returns to plain
                // standing.
                InPlaypenPosture posture = new InPlaypenPosture(child, Target);
                child.Posture = posture;
                Actor.Posture = Actor.Standing;

                // The adult is removed from the machine so that only the toddler and the pen stay
                // bound to the stored machine the posture uses.
                Target.mPlaypenStateMachine.RemoveActor("x");
                StandardExit();

                ChildUtils.FinishObjectInteractionWithChild(this, child);

                // The toddler's own pie menu stays off while penned; TakeOut and DoReset turn it
                // back on.
                child.DisablePieMenuOnSim = true;

                Target.StartToddlerPenIdle(child);

                // Cleared last, after the idle is queued, so dragging stays blocked until
                // placement has fully finished.
                Target.mNoDragging = false;
                return true;
            }
        }

        /// <summary>
        /// Take-out entry reached from the penned toddler's own menu (added by InPlaypenPosture);
        /// Run builds a TakeOut for that toddler and runs it inline instead of queuing it.
        /// </summary>
        private sealed class HoldChild : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Target == null)
                {
                    return false;
                }
                // Uses TakeOut.SimSingleton, the plain Definition, so the take-out targets the
                // toddler directly with this interaction's priority.
                InteractionInstance takeOut = TakeOut.SimSingleton.CreateInstance(Target, Actor, GetPriority(), false, CancellableByPlayer);
                // Hidden when this HoldChild is the queue's transition interaction, so only one
                // entry is shown while it runs.
                takeOut.Hidden = Actor.InteractionQueue.TransitionInteraction == this;
                BeginCommodityUpdates();
                takeOut.RunInteraction();
                EndCommodityUpdates(true);
                return true;
            }

            private void OnFailed(Sim s, float f)
            {
                Actor.AddExitReason(ExitReason.CanceledByScript);
            }

            /// <summary>
            /// Lets toddlers through elders run it and scores it for HoldParam posture checks.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, HoldChild>, IOverridesAgeTests, IProvidesPostureCheckScore, IOverridesCalculateScore
            {
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Offered only for a target whose posture is InPlaypenPosture.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null)
                    {
                        return false;
                    }
                    if (!(target.Posture is InPlaypenPosture))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (target == null)
                    {
                        return "";
                    }
                    return LocalizeString("TakeOut", new object[] { target });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }

                /// <summary>
                /// Scores 1 only for HoldParam checks against a sim in InPlaypenPosture; every
                /// other case scores 0.
                /// </summary>
                public float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target)
                {
                    if (condition == CommodityKind.HoldParam)
                    {
                        Sim sim = target as Sim;
                        if (sim != null && sim.Posture is InPlaypenPosture)
                        {
                            return 1;
                        }
                    }
                    return 0;
                }

                /// <summary>
                /// Outside Relax searches the multiplier is rebuilt from need: 2 if the toddler is
                /// crying, else 0, plus the Hygiene and Nutrition multipliers. For example a calm
                /// toddler whose two multipliers come back as 0 gives a score of 0; Relax searches,
                /// or a target with a null posture, keep 1 and the plain score.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    float wantsToHoldEachOtherMultiplier = 1;
                    Sim target = (Sim)interactionObjectPair.Target;
                    if (target != null)
                    {
                        if (target.Posture != null)
                        {
                            if (autonomy.CurrentSearchType != AutonomySearchType.Relax)
                            {
                                wantsToHoldEachOtherMultiplier = target.IdleManager.IsCrying ? 2f : 0f;
                                wantsToHoldEachOtherMultiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(target, CommodityKind.Hygiene);
                                wantsToHoldEachOtherMultiplier += ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(target, CommodityKind.Nutrition);
                            }
                        }
                    }
                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * wantsToHoldEachOtherMultiplier;
                }
            }
        }

        private sealed class TakeOut : Interaction<Sim,Sim>
        {
            /// <summary>
            /// Per-toddler entry carrying the toddler and its pen, made by SetupDefinition.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, TakeOut>
            {
                public Sim mChild;
                public PlaypenClassic mPlaypen;

                public Definition()
                {
                }

                public Definition(Sim child, PlaypenClassic playpen)
                {
                    mChild = child;
                    mPlaypen = playpen;
                }

                /// <summary>
                /// Refuses when PickUpChild says the actor cannot pick up this target, before any
                /// other test.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!PickUpChild.Definition.CanPickUpBabyOrToddler(ref parameters))
                    {
                        return InteractionTestResult.Disallowed;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Needs the target in InPlaypenPosture, a pen with at least one recorded slot, and
                /// an actor with empty arms.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == null || target == null || target.Posture == null || !(target.Posture is InPlaypenPosture))
                    {
                        return false;
                    }

                    PlaypenClassic playpen = (target.Posture as InPlaypenPosture).mPlaypen;

                    if(playpen != null && playpen.mChildSimId1 == 0 && playpen.mChildSimId2 == 0)
                    {
                        return false;
                    }

                    if (a.CarryingChildPosture != null)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("TakeOut", new object[] { target });
                }
            }

            /// <summary>
            /// Plain definition used by HoldChild to target a toddler directly.
            /// </summary>
            public static readonly InteractionDefinition SimSingleton = new Definition();

            #region Setup Interaction

            [DoesntRequireTuning]
            private sealed class SetupDefinition : InteractionDefinition<Sim, PlaypenClassic, TakeOut>
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// One entry per sim on the pen's use list; InPenIdle adds penned toddlers to that
                /// list, so each penned toddler gets its own "take out" entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PlaypenClassic target, List<InteractionObjectPair> results)
                {
                    List<Sim> sims = new List<Sim>();
                    foreach (Sim sim in target.ActorsUsingMe)
                    {
                        sims.Add(sim);
                    }
                    if (sims.Count != 0)
                    {
                        foreach (Sim sim in sims)
                        {
                            Definition definition = new Definition(sim, target);
                            results.Add(new InteractionObjectPair(definition, sim));
                        }
                    }
                }
            }
            #endregion

            public static readonly InteractionDefinition Singleton = new SetupDefinition();

            /// <summary>
            /// Waits for the toddler to settle into idling, routes to its slot and checks the slot
            /// is still occupied, then marks the pick-up, clears the toddler's queue, parks it in
            /// BeingPickedUp, animates the lift, hands the toddler to the actor and clears the slot
            /// and pick-up ids.
            /// </summary>
            protected override bool Run()
            {
                if (Actor == null || Target == null || Target.Posture == null || !(Target.Posture is InPlaypenPosture))
                {
                    return false;
                }

                PlaypenClassic pen = (Target.Posture as InPlaypenPosture).mPlaypen;
                // Polls every 5 ticks until the toddler is idling in the pen or doing nothing, so
                // the lift does not cut into an activity animation.
                while (Target.CurrentInteraction != null && !(Target.CurrentInteraction is InPenIdle))
                {
                    Simulator.Sleep(5);
                }
                // Slot 2 is used only when the toddler's id matches mChildSimId2; any other id,
                // including one matching neither slot, gives slot 1.
                Slot slot = Slot.PlaypenToddlerPlacementSocket1;

                if (Target.SimDescription.SimDescriptionId == pen.mChildSimId2)
                {
                    slot = Slot.PlaypenToddlerPlacementSocket2;
                }

                if (!(Target.Posture is InPlaypenPosture))
                {
                    return false;
                }

                if (!Actor.RouteToSlot(pen, slot))
                {
                    return false;
                }

                // The slot may have been cleared while the actor routed, for example by another
                // take-out.
                if (slot == Slot.PlaypenToddlerPlacementSocket1)
                {
                    if (pen.mChildSimId1 == 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (pen.mChildSimId2 == 0)
                    {
                        return false;
                    }
                }

                if (!(Target.Posture is InPlaypenPosture))
                {
                    return false;
                }

                StandardEntry();
                // Acquired on the adult for this lift alone; the pen's stored machine is left as
                // it is.
                StateMachineClient playpen_sm = StateMachineClient.Acquire(Actor, kStateMachineName);
                if (playpen_sm != null)
                {
                    // The pick-up id is set before the toddler's queue is cancelled, so the idle
                    // loop exits, OnInteractionQueueEmpty does not restart idling and the activity
                    // tests refuse this toddler.
                    if (slot == Slot.PlaypenToddlerPlacementSocket1)
                    {
                        pen.mToddlerBeingPickedUp1 = Target.SimDescription.SimDescriptionId;
                    }
                    else
                    {
                        pen.mToddlerBeingPickedUp2 = Target.SimDescription.SimDescriptionId;
                    }
                    if (Target.CurrentInteraction != null)
                    {
                        // Cancels everything and waits for the current interaction to end,
                        // repeating until the queue stays empty.
                        while (Target.InteractionQueue.Count > 0)
                        {
                            Target.InteractionQueue.CancelAllInteractions();
                            while (Target.CurrentInteraction != null)
                            {
                                Simulator.Sleep(10);
                            }
                        }
                    }

                    if (Target.Posture is InPlaypenPosture)
                    {
                        // Queued at Critical priority so the toddler stays occupied in
                        // BeingPickedUp while the lift animates; it ends on its own once the
                        // pick-up id below is cleared.
                        BeingPickedUp newInteraction = BeingPickedUp.Singleton.CreateInstance(pen, Target, new InteractionPriority(InteractionPriorityLevel.Critical), true, false) as BeingPickedUp;
                        Target.InteractionQueue.Add(newInteraction);
                        playpen_sm.SetActor("x", Actor);
                        playpen_sm.SetActor("y", Target);
                        playpen_sm.SetActor(kObjectName, pen);

                        // Both start standing, play the pick-up and end in the carrying pose.
                        playpen_sm.EnterState("x", "EnterStanding");
                        playpen_sm.EnterState("y", "EnterStanding");
                        BeginCommodityUpdates();
                        playpen_sm.RequestState(false, "x", "PickUp");
                        playpen_sm.RequestState(true, "y", "PickUp");
                        playpen_sm.RequestState(false, "x", "ExitCarrying");
                        playpen_sm.RequestState(true, "y", "ExitCarrying");
                        EndCommodityUpdates(true);
                        StandardExit();

                        // Detaches the toddler from the pen and the use list before CarryChild
                        // gives the actor the carry posture.
                        Target.UnParent();
                        pen.RemoveFromUseList(Target);

                        ChildUtils.CarryChild(Actor, Target, false);
                        if (pen.mChildSimId1 == 0 && pen.mChildSimId2 == 0)
                        {
                            playpen_sm = null;
                        }

                        // The slot whose id matches is cleared; a toddler not in slot 1 clears
                        // slot 2.
                        if (Target.SimDescription.SimDescriptionId == pen.mChildSimId1)
                        {
                            pen.mChildSimId1 = 0;
                        }
                        else
                        {
                            pen.mChildSimId2 = 0;
                        }

                    }
                    // Runs whether or not the posture check above passed: the pie menu comes back
                    // and clearing the pick-up id releases BeingPickedUp and unblocks dragging.
                    Target.DisablePieMenuOnSim = false;
                    if (slot == Slot.PlaypenToddlerPlacementSocket1)
                    {
                        pen.mToddlerBeingPickedUp1 = 0;
                    }
                    else
                    {
                        pen.mToddlerBeingPickedUp2 = 0;
                    }

                    return true;
                }
                StandardExit();
                return false;
            }
        }

        /// <summary>
        /// Placeholder run by the toddler during a take-out; it holds the toddler's queue until the
        /// pick-up id is cleared.
        /// </summary>
        private sealed class BeingPickedUp : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public class Definition : InteractionDefinition<Sim, PlaypenClassic, BeingPickedUp>, IOverridesAgeTests
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    if (actor == null)
                    {
                        return "";
                    }
                    return LocalizeString("TakeOut", new object[] { actor });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }
            protected override bool Run()
            {
                // Each tick it cancels the next queued interaction when more than this one is
                // queued, then sleeps one tick, and returns as soon as IsBeingPickedUp turns
                // false.
                while (Target.IsBeingPickedUp(Actor))
                {
                    // Cancel last item in queue so cancel doesnt ask if you want to cancel this (TakeOut)
                    if (Actor.InteractionQueue.Count > 1)
                    {
                        InteractionInstance i1 = Actor.InteractionQueue.GetNextInteraction();
                        if (i1 != null)
                        {
                            Actor.InteractionQueue.CancelInteraction(i1, false);
                        }
                    }
                    Simulator.Sleep(1);
                }
                return true;
            }
        }

        /// <summary>
        /// Toddler activity in the pen that adds the talking skill, runs for kLearnDuration
        /// minutes, raises the learn-to-talk broadcaster meanwhile and afterwards gives each
        /// instantiated parent a buff.
        /// </summary>
        private sealed class LearnToTalk : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [TunableComment("Minutes to Learn to Talk")]
            [Tunable]
            private static float kLearnDuration = 10f;

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, LearnToTalk>, IOverridesAgeTests
            {
                /// <summary>
                /// Refuses during a pick-up, refuses autonomous runs unless the toddler is idling
                /// in the pen or doing nothing, refuses toddlers who can already talk, and needs
                /// the actor to be one of the two recorded toddlers.
                /// </summary>
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsBeingPickedUp(a))
                    {
                        return false;
                    }
                    if (isAutonomous && ((a.CurrentInteraction != null) && !(a.CurrentInteraction is InPenIdle)))
                    {
                        return false;
                    }
                    if (ChildUtils.ToddlerCanTalk(a))
                    {
                        return false;
                    }
                    if (a.SimDescription.SimDescriptionId == target.mChildSimId1 || a.SimDescription.SimDescriptionId == target.mChildSimId2)
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString("LearnToTalk", new object[] { actor });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            protected override bool Run()
            {
                // The machine is acquired on the toddler and also stored on the pen, replacing
                // whatever machine the pen held.
                StateMachineClient talking_sm = Target.mPlaypenStateMachine = StateMachineClient.Acquire(Actor, kStateMachineName);
                talking_sm.SetActor("y", Actor);
                talking_sm.SetActor(kObjectName, Target);
                talking_sm.EnterState("y", "EnterSitting");

                // Makes sure the toddler has the TalkingToddler skill before the lesson runs.
                Actor.SkillManager.AddElement(SkillNames.TalkingToddler);

                // Broadcaster lives only for the lesson; it is removed after the loop below.
                Target.CreateLearnToTalkBroadcaster();

                BeginCommodityUpdates();

                talking_sm.RequestState(true, "y", "Talk");

                // Loops until TalkLoopDelegate adds an exit reason or the interaction is
                // cancelled.
                DoLoop(ExitReason.Default, TalkLoopDelegate, talking_sm);

                talking_sm.RequestState(true, "y", "Talk_ScootBack");
                talking_sm.RequestState(false, "y", "ExitSitting");

                EndCommodityUpdates(true);

                Target.RemoveLearnToTalkBroadcaster();

                //tell pen to go back to idling
                Target.StartToddlerPenIdle(Actor);

                // For each parent whose sim is instantiated, adds the first buff key unless that
                // parent already holds either key, so repeated lessons do not stack it.
                if (Actor.Genealogy != null && Actor.Genealogy.Parents != null)
                {
                    foreach (Genealogy item in Actor.Genealogy.Parents)
                    {
                        SimDescription parentSimDesc = item.IMiniSimDescription as SimDescription;
                        if (parentSimDesc != null)
                        {
                            Sim proudParent = parentSimDesc.CreatedSim;
                            if (proudParent != null && !proudParent.BuffManager.HasElement(kPlayPen_ProudParent) && !proudParent.BuffManager.HasElement(kPlaypen_ProudParent))
                            {
                                proudParent.BuffManager.AddElement(kPlayPen_ProudParent, Origin.None);
                            }
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// With the default kLearnDuration of 10, the first tick after the loop's lifetime
            /// passes 10 adds ActorHasExpired, which ends DoLoop.
            /// </summary>
            private void TalkLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kLearnDuration)
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }
            }
        }

        /// <summary>
        /// Toddler activity that trains Logic at the abacus for kAbacusDuration minutes and shows a
        /// thought balloon while it runs.
        /// </summary>
        private sealed class PlayWithAbacus : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [TunableComment("Minutes to Play With Abacus")]
            [Tunable]
            private static float kAbacusDuration = 10f;

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, PlayWithAbacus>, IOverridesAgeTests
            {
                /// <summary>
                /// Same gates as LearnToTalk minus the talking check: no pick-up in progress,
                /// autonomous runs only from idling or nothing, and the actor must hold a slot.
                /// </summary>
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsBeingPickedUp(a))
                    {
                        return false;
                    }
                    if (isAutonomous && ((a.CurrentInteraction != null) && !(a.CurrentInteraction is InPenIdle)))
                    {
                        return false;
                    }
                    if (a.SimDescription.SimDescriptionId == target.mChildSimId1 || a.SimDescription.SimDescriptionId == target.mChildSimId2)
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayWithAbacus", new object[] { actor });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            protected override bool Run()
            {
                StateMachineClient abacus_sm = StateMachineClient.Acquire(Actor, kStateMachineName);
                YesOrNo abacusN = YesOrNo.YES;
                // YES plays the slot 1 variant; any actor other than Child1 gets NO.
                if (Target.Child1 != Actor)
                {
                    abacusN = YesOrNo.NO;
                }
                abacus_sm.SetParameter("abacusN", abacusN);
                abacus_sm.SetActor("y", Actor);
                abacus_sm.SetActor(kObjectName, Target);
                abacus_sm.EnterState("y", "EnterSitting");

                // Makes sure the Logic skill exists before its gain modifier is changed.
                Actor.SkillManager.AddElement(SkillNames.Logic);

                // if trait baby genius, set the skill multiplier
                float skillMultiplier = 0.0f;
                // BabyGenius adds 1.5 to the Logic gain modifier; the same amount is subtracted
                // after the loop, and without the trait the subtraction is zero, so the modifier
                // ends where it started.
                if (Actor.TraitManager.HasElement(TraitNames.BabyGenius))
                {
                    skillMultiplier = 1.5f;
                    Actor.SkillManager.AddToSkillGainModifier(SkillNames.Logic, skillMultiplier);
                }

                BeginCommodityUpdates();
                // Clamped right after commodity updates begin, again after the first animation and
                // on every loop tick, so a toddler who reaches the limit mid-session stops
                // gaining.
                ClampSkillGains();

                abacus_sm.RequestState(true, "y", "Abacus");

                ClampSkillGains();

                DoLoop(ExitReason.Default, AbacusLoopDelegate, abacus_sm);
                EndCommodityUpdates(true);

                abacus_sm.RequestState(true, "y", "ExitSitting");

                Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Logic, skillMultiplier);

                Target.StartToddlerPenIdle(Actor);

                return false;
            }

            private void AbacusLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kAbacusDuration)
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }
                //Thought Bubble
                if (!Actor.ThoughtBalloonManager.HasBallon)
                {
                    // A new balloon is created only when none is showing, so one balloon is not
                    // stacked on another each tick.
                    ThoughtBalloonManager.BalloonData bd = Actor.CreateBalloon("Career Science", null, null, ActionStore.Aux, ThoughtBalloonPriority.Low, ThoughtBalloonDuration.ShortLoop, ThoughtBalloonCooldown.None, ThoughtBalloonAxis.Character, false, ThoughtBalloonFlags.None);
                    Actor.ThoughtBalloonManager.ShowBalloon(bd);
                }
                ClampSkillGains();
            }

            /// <summary>
            /// Once Logic reaches AutonomouslyUsableLimit, the Logic learning-rate update for this
            /// interaction is set to zero, so abacus play cannot raise the skill further.
            /// </summary>
            private void ClampSkillGains()
            {
                if (Actor.SkillManager.GetSkillLevel(SkillNames.Logic) >= (int)SkillLevel.AutonomouslyUsableLimit)
                {
                    this.ModifyCommodityUpdate(CommodityKind.SkillLearningRateLogic, 0f);
                }
            }
        }

        /// <summary>
        /// Toddler activity that trains Charisma at the mirror for kMirrorDuration minutes; unlike
        /// LearnToTalk it is open only to toddlers who can already talk.
        /// </summary>
        private sealed class PlayWithMirror : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, PlayWithMirror>, IOverridesAgeTests
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsBeingPickedUp(a))
                    {
                        return false;
                    }

                    // Reverse of LearnToTalk's check: a toddler who cannot talk yet gets
                    // LearnToTalk instead.
                    if (!ChildUtils.ToddlerCanTalk(a))
                    {
                        return false;
                    }

                    if (isAutonomous && ((a.CurrentInteraction != null) && !(a.CurrentInteraction is InPenIdle)))
                    {
                        return false;
                    }

                    if (a.SimDescription.SimDescriptionId == target.mChildSimId1 || a.SimDescription.SimDescriptionId == target.mChildSimId2)
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayWithMirror", new object[] { actor });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            [TunableComment("Minutes to Play With Mirror")]
            [Tunable]
            private static float kMirrorDuration = 10f;

            protected override bool Run()
            {
                StateMachineClient mirror_sm = StateMachineClient.Acquire(Actor, kStateMachineName);
                mirror_sm.SetActor("y", Actor);
                mirror_sm.SetActor(kObjectName, Target);
                mirror_sm.EnterState("y", "EnterSitting");

                Actor.SkillManager.AddElement(SkillNames.Charisma);

                // if trait charismatic, set the skill multiplier
                float skillMultiplier = 0.0f;

                // Charismatic adds 1.5 to the Charisma gain modifier, and the matching subtraction
                // after the loop is zero for toddlers without the trait.
                if (Actor.TraitManager.HasElement(TraitNames.Charismatic))
                {
                    skillMultiplier = 1.5f;
                    Actor.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, skillMultiplier);
                }

                BeginCommodityUpdates();
                ClampSkillGains();

                mirror_sm.RequestState(true, "y", "Charisma");

                ClampSkillGains();

                DoLoop(ExitReason.Default, MirrorLoopDelegate, mirror_sm);
                EndCommodityUpdates(true);

                // Shares the scoot-back exit used by LearnToTalk before leaving the sitting pose.
                mirror_sm.RequestState(true, "y", "Talk_ScootBack");
                mirror_sm.RequestState(false, "y", "ExitSitting");
                StandardExit();

                Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Charisma, skillMultiplier);

                Target.StartToddlerPenIdle(Actor);

                return true;
            }

            private void MirrorLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kMirrorDuration)
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }
                ClampSkillGains();
            }

            /// <summary>
            /// Same limit as the abacus clamp, applied to Charisma and its learning-rate commodity.
            /// </summary>
            private void ClampSkillGains()
            {
                if (Actor.SkillManager.GetSkillLevel(SkillNames.Charisma) >= (int)SkillLevel.AutonomouslyUsableLimit)
                {
                    this.ModifyCommodityUpdate(CommodityKind.SkillLearningRateCharisma, 0f);
                }
            }
        }

        /// <summary>
        /// Entry that lets one penned toddler start PlaySocial with the other; Run finds the
        /// partner and queues the social as the actor's next interaction.
        /// </summary>
        private sealed class PlayWithOtherToddler : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, PlayWithOtherToddler>, IOverridesAgeTests
            {
                protected override bool Test(Sim actor, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsBeingPickedUp(actor))
                    {
                        return false;
                    }
                    if (isAutonomous && ((actor.CurrentInteraction != null) && !(actor.CurrentInteraction is InPenIdle)))
                    {
                        return false;
                    }
                    // Needs both slots filled; with one toddler there is nobody to play with.
                    if (target.mChildSimId1 == 0 || target.mChildSimId2 == 0)
                    {
                        return false;
                    }
                    if (actor.SimDescription.SimDescriptionId == target.mChildSimId1 || actor.SimDescription.SimDescriptionId == target.mChildSimId2)
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    // Names the entry after whichever toddler is not the actor; for example when
                    // the actor is Child2, Child1 is named.
                    Sim otherChild = target.Child2;
                    if (actor == target.Child2)
                    {
                        otherChild = target.Child1;
                    }
                    if (otherChild != null)
                    {
                        return LocalizeString("PlayWithSim", new object[] { actor, otherChild });
                    }
                    else
                    {
                        return LocalizeString("Gameplay/Excel/Socializing/Action:Play", new object[0]);
                    }
                }


                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            protected override bool Run()
            {
                Sim otherChild = null;
                if (Actor == Target.Child1)
                {
                    otherChild = Target.Child2;
                }
                else
                {
                    otherChild = Target.Child1;
                }

                // The other slot's sim may not be instantiated even though its id is recorded.
                if (otherChild == null)
                {
                    return false;
                }

                // State may have changed since Test ran: a pick-up in progress or an emptied slot
                // cancels the social.
                if (Target.mToddlerBeingPickedUp1 != 0 || Target.mToddlerBeingPickedUp2 != 0 || Target.mChildSimId1 == 0 || Target.mChildSimId2 == 0)
                {
                    return false;
                }

                PlaySocial newInteraction = PlaySocial.Singleton.CreateInstance(otherChild, Actor, Actor.InheritedPriority(), false, true) as PlaySocial;
                Actor.InteractionQueue.AddNext(newInteraction);
                // Set in the same call that queues the instance, before the queue can run it;
                // PlaySocial.Run ends at once when mPP is null.
                newInteraction.mPP = Target;
                return true;
            }
        }

        /// <summary>
        /// Social between the two penned toddlers, run as a linked pair. The first instance creates
        /// the partner on the other toddler, and mSyncing on the pen lets exactly one of the two
        /// drive the joint animation while the other waits.
        /// </summary>
        private sealed class PlaySocial : SocialInteraction
        {
            public PlaypenClassic mPP;

            [TunableComment("Minutes to Play")]
            [Tunable]
            private static float kPlayDuration = 10f;

            public new static readonly SocialInteractionDefinition<PlaySocial> Singleton = new Definition();

            private sealed class Definition : SocialInteractionDefinition<PlaySocial>, IOverridesAgeTests
            {
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayWithSim", new object[] { actor, target });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            /// <summary>
            /// Adds the talking skill, checks the pen state again, links or joins the partner,
            /// syncs, and then either waits for the partner to finish or drives the animation,
            /// relationship update and idle restart for both.
            /// </summary>
            protected override bool Run()
            {
                if (mPP == null)
                {
                    return false;
                }
                // Added before the state check, so the skill is present even when the social ends
                // at once.
                Actor.SkillManager.AddElement(SkillNames.TalkingToddler);

                if (mPP.mToddlerBeingPickedUp1 != 0 || mPP.mToddlerBeingPickedUp2 != 0 || mPP.mChildSimId1 == 0 || mPP.mChildSimId2 == 0)
                {
                    return false;
                }

                bool not_existing = false;

                // No linked instance means this is the initiating side: it builds the partner's
                // instance, links it and puts it next in the target's queue.
                if (LinkedInteractionInstance == null)
                {
                    PlaySocial pw = Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as PlaySocial;

                    // When the partner instance cannot be made, both toddlers are sent back to
                    // idling.
                    if (pw == null)
                    {
                        mPP.StartToddlerPenIdle(Actor);
                        mPP.StartToddlerPenIdle(Target);
                        return false;
                    }

                    // While Run executes, the actor's current interaction is this instance, so the
                    // partner inherits the same pen.
                    pw.mPP = (Actor.CurrentInteraction as PlaySocial).mPP;
                    LinkedInteractionInstance = pw;
                    Target.InteractionQueue.AddNext(pw);
                    not_existing = true;
                }
                // Clears exit reasons left over from the idle loop before StartSync waits for the
                // partner.
                Actor.ClearExitReasons();
                // On a failed sync both toddlers go back to idling instead of being left without
                // an interaction.
                if (!StartSync(not_existing))
                {
                    mPP.StartToddlerPenIdle(Actor);
                    mPP.StartToddlerPenIdle(Target);
                    return false;
                }

                // The partner already raised the flag and drives the animation; this side keeps
                // its commodity updates running while it sleeps until the flag drops.
                if (mPP.mSyncing)
                {
                    BeginCommodityUpdates();
                    while (mPP.mSyncing)
                    {
                        Simulator.Sleep(1);
                    }
                    EndCommodityUpdates(true);
                    return true;
                }
                else
                {
                    // Raised before the animation starts, so the partner, reaching this point
                    // later, takes the waiting branch.
                    mPP.mSyncing = true;

                    StandardEntry();

                    // Both toddlers enter the pen state machine as "x" and "y", with the pen bound
                    // under kObjectName.
                    EnterStateMachine(kStateMachineName, "EnterSitting", "x", "y");
                    SetActor(kObjectName, mPP);

                    // Start, loop, stop and exit are played jointly for both sims; the loop runs
                    // until PlayLoopDelegate expires it after kPlayDuration minutes.
                    AnimateJoinSims("PlayStart");

                    BeginCommodityUpdates();

                    AnimateJoinSims("PlayWithNeighbor");

                    DoLoop(ExitReason.Default, PlayLoopDelegate, mCurrentStateMachine);

                    AnimateJoinSims("PlayStop");

                    AnimateJoinSims("ExitSitting");

                    EndCommodityUpdates(true);

                    FinishLinkedInteraction();

                    StandardExit();

                    // Creates the relationship if needed, adds kPlayTogetherRelationshipBump
                    // liking and records HangOutWith feedback for both.
                    Relationship rel = Relationship.Get(Actor, Target, true);
                    if (rel != null)
                    {
                        rel.LTR.UpdateLiking(kPlayTogetherRelationshipBump);
                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.HangOutWith, Actor, Target, true, 0, LongTermRelationshipTypes.Friendly, LongTermRelationshipTypes.Friendly);
                    }

                    // Dropping the flag releases the waiting partner; both toddlers then return to
                    // idling.
                    mPP.mSyncing = false;

                    mPP.StartToddlerPenIdle(Actor);
                    mPP.StartToddlerPenIdle(Target);
                }
                return false;
            }

            private void PlayLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kPlayDuration)
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }
            }

        }


        /// <summary>
        /// Lets a sim outside the pen play with a penned toddler. SetupDefinition offers one entry
        /// per toddler on the use list, Run routes to that toddler's slot, parks the toddler in
        /// PlayingWithOutsideSim and animates both for kPlayDuration minutes.
        /// </summary>
        private sealed class PlayWithOutsideSim : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new SetupDefinition();
            [TunableComment("Minutes to Play")]
            [Tunable]
            private static float kPlayDuration = 10f;

            /// <summary>
            /// Per-toddler entry holding the toddler and its pen; the toddler is also the
            /// interaction's target.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, PlayWithOutsideSim>, IOverridesAgeTests
            {
                public Sim mChild;
                public PlaypenClassic mPlaypen;


                public Definition()
                {
                }

                public Definition(Sim child, PlaypenClassic playpen)
                {
                    mChild = child;
                    mPlaypen = playpen;
                }

                /// <summary>
                /// Refuses when this actor is being picked up, when both slots are empty, or when
                /// the actor is carrying a child.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mPlaypen.IsBeingPickedUp(a))
                    {
                        return false;
                    }
                    if (mPlaypen != null && mPlaypen.mChildSimId1 == 0 && mPlaypen.mChildSimId2 == 0)
                    {
                        return false;
                    }
                    if (a.CarryingChildPosture != null)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayWithSim", new object[] { actor, target });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            [DoesntRequireTuning]
            private sealed class SetupDefinition : InteractionDefinition<Sim, PlaypenClassic, PlayWithOutsideSim>
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PlaypenClassic target, List<InteractionObjectPair> results)
                {
                    List<Sim> sims = new List<Sim>();
                    // Only toddlers on the use list get an entry, which filters out any
                    // non-toddler using the pen.
                    foreach (Sim sim in target.ActorsUsingMe)
                    {
                        if (sim.SimDescription.Toddler)
                        {
                            sims.Add(sim);
                        }
                    }
                    if (sims.Count != 0)
                    {
                        foreach (Sim sim in sims)
                        {
                            Definition definition = new Definition(sim, target);
                            results.Add(new InteractionObjectPair(definition, sim));
                        }
                    }
                }
            }
            protected override bool Run()
            {
                // The toddler and pen come from the per-toddler definition, not from the
                // interaction's target.
                Definition definition = InteractionDefinition as Definition;
                Sim child = definition.mChild;
                PlaypenClassic playpen = definition.mPlaypen;

                if (child == null)
                {
                    return false;
                }

                // Slot 2 is used only when the toddler's id matches mChildSimId2; otherwise the
                // adult walks to slot 1.
                Slot slot = Slot.PlaypenToddlerPlacementSocket1;

                if (child.SimDescription.SimDescriptionId == playpen.mChildSimId2)
                {
                    slot = Slot.PlaypenToddlerPlacementSocket2;
                }

                if (!Actor.RouteToSlot(playpen, slot))
                {
                    return false;
                }

                // Cancels the toddler's interactions, then waits while it is still penned and busy
                // with something other than idling; a toddler that leaves the pen ends the wait,
                // and the check below ends the interaction.
                if (child.CurrentInteraction != null)
                {
                    child.InteractionQueue.CancelAllInteractions();
                    while (Target.CurrentInteraction != null && (!(Target.CurrentInteraction is InPenIdle) && Target.Posture is InPlaypenPosture))
                    {
                        Simulator.Sleep(1);
                    }
                }

                if (!(Target.Posture is InPlaypenPosture))
                {
                    return false;
                }

                StandardEntry();
                // Acquired on the adult for this session only.
                StateMachineClient playpen_sm = StateMachineClient.Acquire(Actor, kStateMachineName);

                // Raised before the toddler's placeholder is queued, because PlayingWithOutsideSim
                // returns as soon as it sees the flag false.
                playpen.mPlayingWithOutsideSim = true;
                playpen.mOutsideSim = Actor.SimDescription.SimDescriptionId;

                PlayingWithOutsideSim newInteraction = PlayingWithOutsideSim.Singleton.CreateInstance(playpen, child, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as PlayingWithOutsideSim;
                // Pushed as a continuation of the toddler's current interaction so it runs next.
                child.InteractionQueue.TryPushAsContinuation(child.CurrentInteraction, newInteraction);

                if (playpen_sm != null)
                {
                    // The adult plays "x" from the grown-up pose and the toddler plays "y" from
                    // sitting.
                    playpen_sm.SetActor("x", Actor);
                    playpen_sm.SetActor("y", child);
                    playpen_sm.SetActor(kObjectName, playpen);
                    playpen_sm.EnterState("x", "EnterGrownupPlay");
                    playpen_sm.EnterState("y", "EnterSitting");

                    BeginCommodityUpdates();
                    playpen_sm.RequestState(false, "x", "PlayWithAdult");
                    playpen_sm.RequestState(true, "y", "PlayWithAdult");

                    DoLoop(ExitReason.Default, PlayLoopDelegate, playpen_sm);

                    playpen_sm.RequestState(false, "x", "ExitGrownUpPlay");
                    playpen_sm.RequestState(true, "y", "ExitGrownUpPlay");
                    EndCommodityUpdates(true);
                    StandardExit();

                    // Idling is queued before the flag drops; PlayingWithOutsideSim then wakes and
                    // queues idling again on its own way out.
                    playpen.StartToddlerPenIdle(child);
                    playpen.mPlayingWithOutsideSim = false;

                    // Creates the relationship if needed and adds kPlayTogetherRelationshipBump
                    // liking between the adult and the toddler.
                    Relationship rel = Relationship.Get(Actor, child, true);
                    if (rel != null)
                    {
                        rel.LTR.UpdateLiking(kPlayTogetherRelationshipBump);
                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.HangOutWith, Actor, Target, true, 0, LongTermRelationshipTypes.Friendly, LongTermRelationshipTypes.Friendly);
                    }
                    return true;
                }
                else
                {
                    // Without a state machine the flag and adult id are cleared right away, so the
                    // toddler's placeholder ends at once.
                    playpen.mPlayingWithOutsideSim = false;
                    playpen.mOutsideSim = 0;
                    StandardExit();
                    return false;
                }
            }

            private void PlayLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kPlayDuration)
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }
            }

        }


        /// <summary>
        /// Placeholder on the penned toddler during PlayWithOutsideSim: it keeps commodity updates
        /// running, sleeps until the flag drops and then restarts idling.
        /// </summary>
        private sealed class PlayingWithOutsideSim : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, PlayingWithOutsideSim>, IOverridesAgeTests
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    // Names the adult through mOutsideSim, falling back to a generic play key when
                    // that sim cannot be found.
                    Sim otherChild = SimDescription.GetCreatedSim(target.mOutsideSim);

                    if (otherChild != null)
                    {
                        return LocalizeString("PlayWithSim", new object[] { actor, otherChild });
                    }
                    else
                    {
                        return LocalizeString("Gameplay/Excel/Socializing/Action:Play", new object[0]);
                    }
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            protected override bool Run()
            {
                BeginCommodityUpdates();

                while (Target.mPlayingWithOutsideSim)
                {
                    Simulator.Sleep(1);
                }

                Target.StartToddlerPenIdle(Actor);

                EndCommodityUpdates(true);
                return true;
            }
        }

        /// <summary>
        /// Default activity of a penned toddler. It loops the in-pen animation, now and then pushes
        /// a random activity, and after each loop either stops for a pick-up or a queued pen
        /// activity, or cancels any other queued interaction and resumes idling.
        /// </summary>
        private sealed class InPenIdle : Interaction<Sim, PlaypenClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Loop lifetime at the last random pick; reset to zero before each DoLoop because the
            /// lifetime restarts with every loop.
            /// </summary>
            private float mLastSetRandomInteractionTime;

            public class Definition : InteractionDefinition<Sim, PlaypenClassic, InPenIdle>, IOverridesAgeTests
            {
                protected override bool Test(Sim a, PlaypenClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PlaypenClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString("InPlaypen", new object[] { actor });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    return SpecialCaseAgeTests.ToddlerToEldersOnly;
                }
            }

            protected override bool Run()
            {
                // Keeps the toddler on the use list, which the TakeOut and PlayWithOutsideSim
                // menus enumerate.
                if (!Target.ActorsUsingMe.Contains(Actor))
                {
                    Target.ActorsUsingMe.Add(Actor);
                }

                // Make the toddler play in the playpen.
                StateMachineClient toy_sm = StateMachineClient.Acquire(Actor, kStateMachineName);
                if (toy_sm != null)
                {
                    toy_sm.SetActor("y", Actor);
                    toy_sm.SetActor(kObjectName, Target);
                    toy_sm.EnterState("y", "EnterSitting");

                    BeginCommodityUpdates();
                    toy_sm.RequestState(false, "y", "InPen");

                    // Stays true while the toddler should keep idling. Example: a queued social
                    // from the toddler's lot that is not a pen activity ends the loop, gets
                    // cancelled and idling resumes; a queued PlayWithAbacus ends the loop and runs
                    // next.
                    bool foundIdleProblem = true;

                    while (foundIdleProblem)
                    {
                        mLastSetRandomInteractionTime = 0;
                        DoLoop(ExitReason.Default, InPenLoopDelegate, toy_sm);

                        // Exit reasons from the finished loop are cleared so the next DoLoop does
                        // not end at once.
                        Actor.ClearExitReasons();
                        if (Target.IsBeingPickedUp(Actor))
                        {
                            foundIdleProblem = false;
                        }
                        else
                        {
                            // With nothing queued the flag stays true and the loop starts again.
                            InteractionInstance nextInteraction = Actor.InteractionQueue.GetNextInteraction();
                            if (nextInteraction != null)
                            {
                                if (nextInteraction is PlayWithAbacus ||
                                    nextInteraction is PlayWithMirror ||
                                    nextInteraction is PlayWithOtherToddler ||
                                    nextInteraction is LearnToTalk ||
                                    nextInteraction is PlaySocial ||
                                    nextInteraction is PlayingWithOutsideSim)
                                {
                                    foundIdleProblem = false;
                                }
                                else
                                {
                                    Actor.InteractionQueue.CancelInteraction(nextInteraction, false);
                                }
                            }
                        }
                    }

                    toy_sm.RequestState(false, "y", "ExitSitting");
                    EndCommodityUpdates(true);
                }
                return true;
            }

            /// <summary>
            /// Ends the loop as soon as anything else is queued or a pick-up starts, adds
            /// MaxereAction when cancelled, and every kSetRandomInteractionDelay minutes draws a
            /// number to maybe push an activity.
            /// </summary>
            private void InPenLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if ((Actor.InteractionQueue.Count > 1) || Target.IsBeingPickedUp(Actor))
                {
                    Actor.AddExitReason(ExitReason.ActorHasExpired);
                }

                if (Cancelled)
                {
                    Actor.AddExitReason(ExitReason.MaxereAction);
                }

                // Example with the default delay of 5: a pick at lifetime 5.5 sets the mark to
                // 5.5, so the next draw happens once the lifetime passes 10.5.
                if (loopData.mLifeTime - mLastSetRandomInteractionTime > kSetRandomInteractionDelay)
                {
                    mLastSetRandomInteractionTime = loopData.mLifeTime;
                    // 1 pushes the abacus, 2 the mirror, 3 play with the other toddler and 4 learn
                    // to talk; any other draw pushes nothing. Each push is autonomous, so the
                    // activity's own Test still applies.
                    int interactionVal = RandomUtil.GetInt(kSetRandomInteractionSelectionVal);

                    if (interactionVal == 1)
                    {
                        PlayWithAbacus newInteraction = PlayWithAbacus.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as PlayWithAbacus;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, newInteraction);
                    }
                    else if (interactionVal == 2)
                    {
                        PlayWithMirror newInteraction = PlayWithMirror.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as PlayWithMirror;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, newInteraction);
                    }
                    else if (interactionVal == 3)
                    {
                        PlayWithOtherToddler newInteraction = PlayWithOtherToddler.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as PlayWithOtherToddler;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, newInteraction);
                    }
                    else if (interactionVal == 4)
                    {
                        LearnToTalk newInteraction = LearnToTalk.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as LearnToTalk;
                        Actor.InteractionQueue.TryPushAsContinuation(Actor.CurrentInteraction, newInteraction);
                    }
                }
            }
        }

        /// <summary>
        /// Queues InPenIdle at autonomous priority as a continuation of the toddler's current
        /// interaction; every activity, TakeOut aside, ends through this.
        /// </summary>
        private void StartToddlerPenIdle(Sim toddler)
        {
            InPenIdle newInteraction = InPenIdle.Singleton.CreateInstance(this, toddler, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, false) as InPenIdle;
            toddler.InteractionQueue.TryPushAsContinuation(toddler.CurrentInteraction, newInteraction);
        }

        /// <summary>
        /// Counts toddlers on the pen's current lot who are not in any playpen posture and not
        /// using this pen; the put-in tests need at least one.
        /// </summary>
        private int NumAvailableToddlers()
        {
            int availableToddlers = 0;
            foreach (Sim sim in this.LotCurrent.GetSims())
            {
                if (sim.SimDescription.Toddler && !(sim.Posture is PlaypenClassic.InPlaypenPosture)
                                               && !IsActorUsingMe(sim))
                {
                    availableToddlers++;
                }
            }
            return availableToddlers;
        }

        /// <summary>
        /// Only Loner sims react: after passing kChanceToBePerturbedByPlaypen, a second 50 roll
        /// picks DisgustedOffstage over Concern, played after the current interaction.
        /// </summary>
        private static void PerturbedReaction(Sim sim, ReactionBroadcaster broadcaster)
        {
            if (sim.TraitManager.HasElement(TraitNames.Loner))
            {
                if (RandomUtil.RandomChance(kChanceToBePerturbedByPlaypen))
                {
                    ReactionTypes reaction = ReactionTypes.Concern;

                    if (RandomUtil.RandomChance(50f))
                    {
                        reaction = ReactionTypes.DisgustedOffstage;
                    }
                    sim.PlayReaction(reaction, ReactionSpeed.AfterInteraction);
                }
            }
        }

        /// <summary>
        /// Replaces the field; LearnToTalk removes the broadcaster after its loop and PreDispose
        /// removes it on reset or disposal.
        /// </summary>
        private void CreateLearnToTalkBroadcaster()
        {
            this.mLearnToTalkBroadcaster = new ReactionBroadcaster(this, kLearnToTalkBroadcastParams, LearnToTalkReaction);
        }

        private void RemoveLearnToTalkBroadcaster()
        {
            if (this.mLearnToTalkBroadcaster != null)
            {
                this.mLearnToTalkBroadcaster.Dispose(); //removes broadcaster
                this.mLearnToTalkBroadcaster = null;
            }
        }

        /// <summary>
        /// The chance roll comes first, then traits pick the reaction. Loner is checked before
        /// FamilyOriented and Clingy, so a sim with Loner and Clingy gets a loner reaction.
        /// </summary>
        private static void LearnToTalkReaction(Sim sim, ReactionBroadcaster broadcaster)
        {
            // check a chance and if the sim is a loner or a clingy
            if (RandomUtil.RandomChance(kChanceToBeImpressedOrPerturbedByLearnToTalk))
            {
                ReactionTypes reaction = ReactionTypes.Invalid;

                if (sim.TraitManager.HasElement(TraitNames.Loner))
                {
                    reaction = ReactionTypes.Concern;

                    if (RandomUtil.RandomChance(50f))
                    {
                        reaction = ReactionTypes.DisgustedOffstage;
                    }
                }
                else if (sim.TraitManager.HasElement(TraitNames.FamilyOriented) || sim.TraitManager.HasElement(TraitNames.Clingy))
                {
                    // A 50 roll swaps the congratulation for a dance.
                    reaction = ReactionTypes.Congratulate;
                    if (RandomUtil.RandomChance(50f))
                    {
                        reaction = ReactionTypes.Dance;
                    }
                }

                // Sims with none of the three traits keep Invalid and play nothing.
                if (reaction != ReactionTypes.Invalid)
                {
                    sim.PlayReaction(reaction, ReactionSpeed.AfterInteraction);
                }
            }
        }


    }
}
