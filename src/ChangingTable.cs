/*
 * Adds a changing table object with two interactions that a sim uses on a baby or toddler: a timed
 * bath and a diaper change. Each interaction first works out which child to use, either the one
 * the actor is carrying or one picked from the lot. If the actor is not yet carrying that child,
 * it queues a single retry of itself behind a pick-up posture transition. Once the child is
 * carried, it routes to the table's changing slot, runs the "changingtable_store" animation state
 * machine with the actor as "x", the child as "y" and the table as "changingtable", applies
 * motive, buff and relationship changes, and finally queues putting the child down. The table
 * registers both interactions when it starts up.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Abstracts.TSNUtilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Kitchenware;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using static Sims3.UI.ObjectPicker;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.Store.Objects;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Game object that adds the bathing and changing interactions; all per-use state lives on the
    /// interaction instances, not on the table.
    /// </summary>
    [RuntimeExport]
    public class ChangingTable : GameObject
    {
        #region Statics

        /// <summary>
        /// Builds the full localization key by joining the class key and the entry name with a
        /// colon, so "Bathe" becomes "Store/Objects/ChangingTable:Bathe".
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Definitions

        /// <summary>
        /// Counted in sim hours and turned into minutes in BathLoopDelegate (0.3 × 60 = 18
        /// minutes), so a child at zero hygiene reaches maximum in about that many minutes of loop
        /// time.
        /// </summary>
        [Tunable, TunableComment("Approximate duration (sim hours) of bath to go from empty needs to full needs.")]
        static float kBathDuration = 0.3f;

        /// <summary>
        /// Passed to RandomUtil.RandomChance in ChangeClothes.Run to decide hasPeed; it is drawn
        /// independently of kPowderChance.
        /// </summary>
        [Tunable, TunableComment("Odds that the baby changing will fail (pee or powder fail)")]
        static float kFailChance = 20;

        /// <summary>
        /// Passed to RandomUtil.RandomChance to decide postPowder; together with kFailChance it
        /// selects one of four outcomes in ChangeClothes.Run.
        /// </summary>
        [Tunable, TunableComment("Chance that a sim will attempt to powder the baby after changing")]
        static float kPowderChance = 50;

        /// <summary>
        /// Multiplied by each loop step's mDeltaTime, so a longer bath builds more relationship.
        /// </summary>
        [Tunable, TunableComment("Amount to change the relationship when bathing a child")]
        static float kBathingRelationshipPerSimMinute = 5f;

        /// <summary>
        /// Also multiplied by mDeltaTime, and added only while the child has a hygiene motive.
        /// </summary>
        [Tunable, TunableComment("Amount to change fun when bathing a child")]
        static float kBathingFunForChildPerSimMinute = 20f;

        /// <summary>
        /// Applied once per diaper change, before any animation plays, so it is granted even if the
        /// animation is cut short afterwards.
        /// </summary>
        [Tunable, TunableComment("LTR for changing clothes")]
        static float kChangingLTR = 10;

        /// <summary>
        /// Used with SetValue, not ChangeValue, so both hygiene motives are set to exactly this
        /// value whatever they were before.
        /// </summary>
        [Tunable, TunableComment("New hygine after getting peed on, the values is for both the child and the adult.")]
        static float kNewHygineAfterGettingPeedOn = -75f;

        /// <summary>
        /// Used with ChangeValue, so it is subtracted from the adult's current hygiene, unlike the
        /// absolute pee value.
        /// </summary>
        [Tunable, TunableComment("On powder failure, how much of a hygine hit to give the adult.")]
        static float kAdultHygineHitAfterPowderExplosion = -50f;

        #endregion

        #region Interaction Code

        /// <summary>
        /// Buff ids given to the child's BuffManager in ChangeClothes.Run: this one only in the
        /// peed-without-powder case, the next only after a clean powder.
        /// </summary>
        const ulong kGuidDiaperRash = 11132721365296021555UL;
        const ulong kGuidFreshlyPowdered = 11132721365296021556UL;

        /// <summary>
        /// Bathing interaction. It runs a loop that raises the child's hygiene and fun until
        /// hygiene is full, then puts the child down.
        /// </summary>
        private sealed class GiveBath : Interaction<Sim, ChangingTable>
        {
            /// <summary>
            /// Animation event ids compared with evt.EventId in OnAnimationEvent; they must match
            /// the events the state machine raises.
            /// </summary>
            private const int kToggleTubEvent = 400;
            private const int kSnapToddlerEvent = 403;
            private const int kChangeClothesEvent = 747;

            /// <summary>
            /// Tracks the toddler's outfit so that each clothes event switches it the other way.
            /// </summary>
            private bool mIsNaked = false;
            /// <summary>
            /// Tracks the table's geometry state, so that each tub event toggles between "bath" and
            /// "apad".
            /// </summary>
            private bool mIsTubOpen;
            /// <summary>
            /// Set only on the retry instance that Run queues, so a second failure to be carrying
            /// the child ends the interaction instead of queuing retries forever.
            /// </summary>
            private bool mAlreadyTried;

            private sealed class Definition : InteractionDefinition<Sim, ChangingTable, GiveBath>
            {
                /// <summary>
                /// Child cached by GetInteractionName when exactly one target exists.
                /// GetSelectedChild falls back to it when nothing was picked.
                /// </summary>
                public Sim mChild;

                /// <summary>
                /// Fails unless the base test passes and at least one possible child exists, so the
                /// menu entry is hidden when there is nobody to bathe.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return interactionTestResult;
                    } 
                    return InteractionDefinitionUtilities.FromBool(GetPossibleTargets(ref parameters).Count > 0);
                }

                /// <summary>
                /// Autonomous sims skip a table that is in use. Players may still queue the
                /// interaction on a busy table.
                /// </summary>
                protected override bool Test(Sim a, ChangingTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && target.InUse)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// A cached child gives a named entry. A single candidate is cached and named.
                /// Otherwise the entry becomes a submenu label with an ellipsis, and the picker
                /// supplies the choice.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    if (mChild != null)
                    {
                        return LocalizeString(parameters.Actor.IsFemale, "Bathe", new object[]
                        {
                        this.mChild
                        });
                    }
                    List<Sim> targets = GetPossibleTargets(ref parameters);
                    if (targets.Count == 1)
                    {
                        this.mChild = targets[0];
                        return ChildUtils.Localize(parameters.Actor.IsFemale, "Bathe", new object[]
                        {
                        this.mChild
                        });
                    }
                    return LocalizeString(parameters.Actor.IsFemale, "BatheMenu", new object[0]) + Localization.Ellipsis;
                }

                /// <summary>
                /// With exactly one target, no picker is shown because the name already identifies
                /// the child. Otherwise a sim picker is built from the candidates, and its final
                /// row is removed when it holds more than one row.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    List<Sim> list = GetPossibleTargets(ref parameters);
                    if (list.Count != 1)
                    {
                        base.PopulateSimPicker(ref parameters, out listObjs, out headers, list, false);
                        if (listObjs.Count > 1)
                        {
                            listObjs.RemoveAt(listObjs.Count - 1);
                            return;
                        }
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }


                /// <summary>
                /// Candidate children for the actor. If the actor is already carrying a child, only
                /// that child is returned. Otherwise the candidates are every toddler or younger
                /// sim on the target's lot that is not already on a changing table and that the
                /// actor could pick up. The list can be empty, which makes Test fail.
                /// </summary>
                public static List<Sim> GetPossibleTargets(ref InteractionInstanceParameters parameters)
                {
                    IGameObject gameObject = parameters.Target;
                    List<Sim> list = new List<Sim>();
                    if (parameters.Actor != null)
                    {
                        if (parameters.Actor.Posture is CarryingChildPosture)
                        {
                            Sim simContainingActor = parameters.Actor.Posture.Container as Sim;
                            if (simContainingActor != null)
                            {
                                list.Add(simContainingActor);
                                return list;
                            }
                        }
                    }
                    foreach (Sim sim in gameObject.LotCurrent.GetSims())
                    {
                        if (sim.SimDescription.ToddlerOrBelow && !(sim.Posture.Container is ChangingTable) && PickUpChild.Definition.CanPickUpBabyOrToddlerObjectInteraction(sim, ref parameters))
                        {
                            list.Add(sim);
                        }
                    }
                    return list;
                }

                /// <summary>
                /// Adds a fresh Definition for the target, so the mChild cached by
                /// GetInteractionName belongs to that menu entry and is not shared through
                /// Singleton.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ChangingTable target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new ChangingTable.GiveBath.Definition(), target));
                }
            }

            public static readonly InteractionDefinition Singleton = new ChangingTable.GiveBath.Definition();

            /// <summary>
            /// Failure callback for the queued retry and pick-up, so a failed route ends the
            /// interaction with RouteFailed.
            /// </summary>
            private void OnFailed(Sim s, float f)
            {
                Actor.AddExitReason(ExitReason.RouteFailed);
            }

            /// <summary>
            /// The picker's selection takes precedence. Without one, the child cached on the
            /// definition is used, which may be null.
            /// </summary>
            private Sim GetSelectedChild()
            {
                Sim result;
                if ((result = (GetSelectedObject() as Sim)) == null)
                {
                    result = ((Definition)base.InteractionDefinition).mChild;
                }
                return result;
            }

            public override string GetInteractionName()
            {
                Sim receiver = this.GetSelectedChild();
                if (receiver != null)
                {
                    return ChangingTable.LocalizeString(this.Actor.IsFemale, "Bathe", new object[]
                    {
                    receiver
                    });
                }
                return base.GetInteractionName();
            }

            /// <summary>
            /// Runs in two phases. If the actor is not carrying the chosen child, it queues a
            /// marked retry of itself and a pick-up transition, then returns. On the retry, with
            /// the child carried, it performs the bath.
            /// </summary>
            protected override bool Run()
            {
                Sim child = GetSelectedChild();
                if (child == null)
                {
                    return false;
                }
                // A different child being carried counts the same as carrying no child, so the
                // pick-up path is taken.
                if (Actor.CarryingChildPosture == null || Actor.CarryingChildPosture.Container != child)
                {
                    if (mAlreadyTried)
                    {
                        Actor.PlayRouteFailure();
                        return false;
                    }

                    // The retry copies priority, autonomy and cancellability, and carries the
                    // child in SelectedObjects, so GetSelectedChild returns the same child on the
                    // next run.
                    GiveBath giveBath = Singleton.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed) as GiveBath;
                    if (giveBath == null)
                    {
                        return false;
                    }

                    giveBath.mAlreadyTried = true;
                    if (giveBath.SelectedObjects == null)
                    {
                        giveBath.SelectedObjects = new List<object>();
                    }
                    giveBath.SelectedObjects.Add(child);

                    Actor.InteractionQueue.PushAsContinuation(giveBath, false);

                    // Proxy transition that makes the actor pick up the child. Its precondition
                    // needs a neutral pose first and results in the CarryingChild posture that the
                    // retry checks.
                    InteractionInstance interaction = PostureTransitionProxyInteraction.Singleton.CreateInstanceWithCallbacks(child, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed);
                    ChildUtils.SetPosturePrecondition(interaction, CommodityKind.MustBePoseNeutralToPickUpChild, new CommodityKind[]
                    {
                        CommodityKind.CarryingChild
                    });
                    Actor.InteractionQueue.PushAsContinuation(interaction, false);

                    return true;
                }

                // Fails when the route fails or the changing slot is taken.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.ChangingSimPosition))
                {
                    return false;
                }

                // Puts the child into the BeingChanged commodity with its own interaction name.
                // The bath stops here if the child cannot join.
                if (!ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.BeingChanged, "ChangingTableBeBathed"))
                {
                    return false;
                }

                StandardEntry();
                // Marks the child as using the table as well as the actor; RemoveFromUseList
                // undoes this once the bath animations end.
                Target.AddToUseList(child);
                EnterStateMachine("changingtable_store", "EnterSim", "x");
                SetActor("y", child);
                SetActor("changingtable", Target);

                // Tub and clothes events can fire more than once, so they get persistent handlers.
                // The snap event is handled only once.
                AddPersistentScriptEventHandler(kToggleTubEvent, OnAnimationEvent);
                AddPersistentScriptEventHandler(kChangeClothesEvent, OnAnimationEvent);
                AddOneShotScriptEventHandler(kSnapToddlerEvent, OnAnimationEvent);

                AnimateSim("StartBath");
                BeginCommodityUpdates();
                // Toddlers are snapped to the table directly here after StartBath. The one-shot
                // snap event handler acts only on a child that is not a toddler.
                if (child.SimDescription.Toddler)
                {
                    Actor.CarryingChildPosture.SnapToddler(Target);
                }
                AnimateSim("PlayInTub");
                // Loops in BathLoopDelegate until it adds an exit reason or the interaction is
                // cancelled; the result feeds both EndCommodityUpdates and the return value.
                bool routeSucceeded = DoLoop(ExitReason.Default, new InsideLoopFunction(BathLoopDelegate), this.mCurrentStateMachine);
                EndCommodityUpdates(routeSucceeded);
                AnimateSim("EndBath");
                AnimateSim("ExitSim");
                // Forces the table back to its closed geometry even if an odd number of tub events
                // left it showing the bath.
                Target.SetGeometryState("apad");
                Target.RemoveFromUseList(child);
                StandardExit();
                // Babies go to the "PlayWith" state and toddlers to "Tickle" in the carry
                // posture's state machine before the actor idles.
                if (child.SimDescription.Baby)
                {
                    Actor.CarryingChildPosture.CurrentStateMachine.RequestState("x", "PlayWith");
                }
                else
                {
                    Actor.CarryingChildPosture.CurrentStateMachine.RequestState("x", "Tickle");
                }
                Actor.LoopIdle();
                // Queues putting the child down as a non-autonomous, non-cancellable continuation
                // at the same priority.
                InteractionInstance putDown = PutDownChild.Singleton.CreateInstance(child, Actor, GetPriority(), false, false);
                TryPushAsContinuation(putDown);
                return routeSucceeded;
            }

            /// <summary>
            /// Runs on normal exit and on cancellation. Once StandardEntry has run, the carried
            /// child is dressed back in everyday clothes with automatic censoring, and the table is
            /// closed, so a bath cut short does not leave the toddler naked or the tub open.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    if (Actor.CarryingChildPosture != null)
                    {
                        Sim child = Actor.CarryingChildPosture.Child;
                        if (child != null)
                        {
                            child.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                            child.AutoEnableCensor();
                        }
                    }
                    Target.SetGeometryState("apad");
                }
                base.Cleanup();
            }

            /// <summary>
            /// Handles state machine events. Each tub event flips the table's geometry. A clothes
            /// event flips a carried toddler between naked with full-body censoring and everyday
            /// clothes. A snap event attaches a carried child that is not a toddler to the table.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt != null)
                {
                    switch (evt.EventId)
                    {
                        case kToggleTubEvent:
                            if (!mIsTubOpen)
                            {
                                Target.SetGeometryState("bath");
                                mIsTubOpen = true;
                            }
                            else
                            {
                                Target.SetGeometryState("apad");
                                mIsTubOpen = false;
                            }
                            break;
                        case kChangeClothesEvent:
                            // The carry posture's container is the child. Only toddlers are
                            // undressed; a baby keeps its outfit through the bath.
                            Sim child = Actor.Posture.Container as Sim;
                            if (child != null && child.SimDescription.Toddler)
                            {
                                if (!mIsNaked)
                                {
                                    child.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
                                    child.EnableCensor(Sim.CensorType.FullBody);
                                    mIsNaked = true;
                                }
                                else
                                {
                                    child.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                                    child.AutoEnableCensor();
                                    mIsNaked = false;
                                }
                            }
                            break;
                        case kSnapToddlerEvent:
                            Sim sim = Actor.Posture.Container as Sim;
                            if (sim != null && !sim.SimDescription.Toddler)
                            {
                                Actor.CarryingChildPosture.SnapToddler(Target);
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Runs each loop step. The bath ends when the actor carries no sim, the child has no
            /// hygiene motive, or hygiene reaches its maximum. Relationship grows on every step
            /// with a child, but fun only grows alongside hygiene.
            /// </summary>
            private void BathLoopDelegate(StateMachineClient smc, LoopData ld)
            {
                Sim child = Actor.Posture.Container as Sim;
                if (child == null)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                ChildUtils.UpdateRelationshipWithChild(Actor, child, kBathingRelationshipPerSimMinute * ld.mDeltaTime);
                if (child.Motives.HasMotive(CommodityKind.Hygiene))
                {
                    // Rate is max hygiene over kBathDuration in minutes; with a max of 100 and
                    // 0.3 hours, that is 100 / 18 per minute of mDeltaTime.
                    float rate = child.Motives.GetMax(CommodityKind.Hygiene) / (kBathDuration * 60f);
                    // Scaling by mDeltaTime keeps the total independent of step size; a 3-minute
                    // step adds 3 × 100 / 18 ≈ 16.7 when hygiene's maximum is 100.
                    child.Motives.ChangeValue(CommodityKind.Hygiene, rate * ld.mDeltaTime);
                    child.Motives.ChangeValue(CommodityKind.Fun, kBathingFunForChildPerSimMinute * ld.mDeltaTime);

                    if (child.Motives.IsMax(CommodityKind.Hygiene))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                else
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }

        /// <summary>
        /// Diaper change interaction. It uses the same target selection and retry path as GiveBath,
        /// then plays a change with random pee and powder outcomes.
        /// </summary>
        private sealed class ChangeClothes : Interaction<Sim, ChangingTable>
        {
            /// <summary>
            /// Shares the name with GiveBath's constant but has its own value, handled by this
            /// class's OnAnimationEvent.
            /// </summary>
            private const int kSnapToddlerEvent = 450;
            /// <summary>
            /// Set only on the queued retry instance, limiting the pick-up path to one retry.
            /// </summary>
            private bool mAlreadyTried;

            private sealed class Definition : InteractionDefinition<Sim, ChangingTable, ChangeClothes>
            {
                /// <summary>
                /// Child cached by GetInteractionName when exactly one candidate exists.
                /// GetSelectedChild uses it when the picker returned nothing.
                /// </summary>
                public Sim mChild;

                /// <summary>
                /// Fails unless the base test passes and GetPossibleTargets finds at least one
                /// child.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return interactionTestResult;
                    }    
                    return InteractionDefinitionUtilities.FromBool(GetPossibleTargets(ref parameters).Count > 0);
                }

                /// <summary>
                /// Autonomous sims avoid a table in use. A player-directed change is still offered.
                /// </summary>
                protected override bool Test(Sim a, ChangingTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && target.InUse)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// A cached child gives a named entry. A single candidate is cached and named.
                /// Otherwise the entry becomes a submenu label followed by an ellipsis.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    if (this.mChild != null)
                    {
                        return ChangingTable.LocalizeString(parameters.Actor.IsFemale, "Change", new object[]
                        {
                        this.mChild
                        });
                    }
                    List<Sim> targets = GetPossibleTargets(ref parameters);
                    if (targets.Count == 1)
                    {
                        this.mChild = targets[0];
                        return ChildUtils.Localize(parameters.Actor.IsFemale, "Change", new object[]
                        {
                        this.mChild
                        });
                    }
                    return ChangingTable.LocalizeString(parameters.Actor.IsFemale, "ChangeMenu", new object[0]) + Localization.Ellipsis;
                }

                /// <summary>
                /// No picker appears when exactly one child qualifies. Otherwise the candidates
                /// fill a sim picker whose last row is removed when it holds more than one row.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    List<Sim> list = GetPossibleTargets(ref parameters);
                    if (list.Count != 1)
                    {
                        base.PopulateSimPicker(ref parameters, out listObjs, out headers, list, false);
                        if (listObjs.Count > 1)
                        {
                            listObjs.RemoveAt(listObjs.Count - 1);
                            return;
                        }
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }

                /// <summary>
                /// Returns only the carried child when the actor is carrying one. Otherwise it
                /// lists the lot's toddlers and babies that are not on a changing table and that
                /// the actor can pick up.
                /// </summary>
                public static List<Sim> GetPossibleTargets(ref InteractionInstanceParameters parameters)
                {
                    IGameObject gameObject = parameters.Target;
                    List<Sim> list = new List<Sim>();
                    if (parameters.Actor != null)
                    {
                        if (parameters.Actor.Posture is CarryingChildPosture)
                        {
                            Sim simContainingActor = parameters.Actor.Posture.Container as Sim;
                            if (simContainingActor != null)
                            {
                                list.Add(simContainingActor);
                                return list;
                            }
                        }
                    }
                    foreach (Sim sim in gameObject.LotCurrent.GetSims())
                    {
                        if (sim.SimDescription.ToddlerOrBelow && !(sim.Posture.Container is ChangingTable) && PickUpChild.Definition.CanPickUpBabyOrToddlerObjectInteraction(sim, ref parameters))
                        {
                            list.Add(sim);
                        }
                    }
                    return list;
                }

                /// <summary>
                /// Each menu pair gets its own Definition, so the cached mChild is per entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ChangingTable target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new ChangingTable.ChangeClothes.Definition(), target));
                }
            }

            public static readonly InteractionDefinition Singleton = new ChangingTable.ChangeClothes.Definition();

            /// <summary>
            /// Failure callback for the queued retry, which ends the interaction with RouteFailed.
            /// </summary>
            private void OnFailed(Sim s, float f)
            {
                Actor.AddExitReason(ExitReason.RouteFailed);
            }

            /// <summary>
            /// The picked sim takes precedence over the definition's cached child. The result is
            /// null when neither exists, and Run then returns false.
            /// </summary>
            private Sim GetSelectedChild()
            {
                Sim result;
                if ((result = (GetSelectedObject() as Sim)) == null)
                {
                    result = ((Definition)base.InteractionDefinition).mChild;
                }
                return result;
            }

            public override string GetInteractionName()
            {
                Sim receiver = this.GetSelectedChild();
                if (receiver != null)
                {
                    return LocalizeString(this.Actor.IsFemale, "Change", new object[]
                    {
                    receiver
                    });
                }
                return base.GetInteractionName();
            }

            /// <summary>
            /// After StandardEntry, it restores automatic censoring on the carried child, undoing
            /// the full-body censor set for toddlers even if the change is cancelled.
            /// </summary>
            public override void Cleanup()
            {
                if (Actor.CarryingChildPosture != null && StandardEntryCalled)
                {
                    Sim child = Actor.CarryingChildPosture.Child;
                    if (child != null)
                    {
                        child.AutoEnableCensor();
                    }
                }
                base.Cleanup();
            }

            /// <summary>
            /// If the chosen child is not being carried, it queues a marked retry and a pick-up
            /// transition, then returns. Otherwise it routes to the table and performs the change.
            /// </summary>
            protected override bool Run()
            {
                Sim child = GetSelectedChild();
                if (child == null)
                {
                    return false;
                }
                if (Actor.CarryingChildPosture == null || Actor.CarryingChildPosture.Container != child)
                {
                    if (mAlreadyTried)
                    {
                        Actor.PlayRouteFailure();
                        return false;
                    }

                    // The retry instance is given the child in SelectedObjects and is marked, so a
                    // second failure to be carrying the child plays a route failure instead of
                    // looping.
                    ChangeClothes giveBath = Singleton.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, null, OnFailed) as ChangeClothes;
                    if (giveBath == null)
                    {
                        return false;
                    }
                    giveBath.mAlreadyTried = true;
                    if (giveBath.SelectedObjects == null)
                    {
                        giveBath.SelectedObjects = new List<object>();
                    }
                    giveBath.SelectedObjects.Add(child);
                    Actor.InteractionQueue.PushAsContinuation(giveBath, false);
                    // Unlike the bath, this pick-up transition is created without the OnFailed
                    // callback.
                    InteractionInstance interaction = PostureTransitionProxyInteraction.Singleton.CreateInstance(child, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    ChildUtils.SetPosturePrecondition(interaction, CommodityKind.MustBePoseNeutralToPickUpChild, new CommodityKind[]
                    {
                        CommodityKind.CarryingChild
                    });
                    Actor.InteractionQueue.PushAsContinuation(interaction, false);
                    return true;
                }

                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.ChangingSimPosition))
                {
                    return false;
                }

                if (!ChildUtils.StartObjectInteractionWithChild(this, child, CommodityKind.BeingChanged, "ChangingTableBeChanged"))
                {
                    return false;
                }

                StandardEntry();
                Target.AddToUseList(child);

                // Given up front, before any animation, so every change that passes the routing
                // and child checks grants the full amount.
                ChildUtils.UpdateRelationshipWithChild(Actor, child, kChangingLTR);

                EnterStateMachine("changingtable_store", "EnterSim", "x");
                SetActor("y", child);
                SetActor("changingtable", Target);

                AddPersistentScriptEventHandler(kSnapToddlerEvent, OnAnimationEvent);

                AnimateSim("StartChange");
                BeginCommodityUpdates();
                // Only toddlers get the full-body censor for the change. AutoEnableCensor after
                // EndChange, or in Cleanup, restores the normal setting.
                if (child.SimDescription.Toddler)
                {
                    child.EnableCensor(Sim.CensorType.FullBody);
                }
                AnimateSim("ChangeDiaper");
                // Two independent draws give four outcomes: powder failure, clean powder, pee
                // without powder, or a plain change. With the defaults read as percentages, pee
                // without powder happens in 20% × 50% = 10% of changes.
                bool hasPeed = RandomUtil.RandomChance(kFailChance);
                bool postPowder = RandomUtil.RandomChance(kPowderChance);
                if (postPowder)
                {
                    // When pee and powder are both drawn, the powder animation fails and the adult
                    // loses hygiene, but the child is still cleaned below because postPowder is
                    // true.
                    if (hasPeed)
                    {
                        AnimateSim("PowderFail");
                        Actor.Motives.ChangeValue(CommodityKind.Hygiene, kAdultHygineHitAfterPowderExplosion);
                    }
                    else
                    {
                        AnimateSim("Powder");
                        child.BuffManager.AddElement(kGuidFreshlyPowdered, 0);
                    }
                }
                else
                {
                    // This branch sets both sims' hygiene to the tunable, adds the rash buff and
                    // leaves a puddle at the actor's position. The child's hygiene is not maxed
                    // afterwards.
                    if (hasPeed)
                    {
                        Actor.Motives.SetValue(CommodityKind.Hygiene, kNewHygineAfterGettingPeedOn);
                        child.Motives.SetValue(CommodityKind.Hygiene, kNewHygineAfterGettingPeedOn);
                        AnimateSim("BabyPees");
                        child.BuffManager.AddElement(kGuidDiaperRash, 0);
                        PuddleManager.AddPuddle(Actor.Position);
                    }
                }
                // Bladder is always refilled. Hygiene is maxed and the listed buff removed in
                // every case except pee without powder.
                child.Motives.SetMax(CommodityKind.Bladder);
                if (!hasPeed || postPowder)
                {
                    child.Motives.SetMax(CommodityKind.Hygiene);
                    child.BuffManager.RemoveElement(13271263770231523696UL);
                }
                // The change has no failure state of its own, so commodity updates always end as a
                // success and Run returns true.
                bool result = true;
                EndCommodityUpdates(result);
                AnimateSim("EndChange");
                // Censoring goes back to automatic before the exit animation, while the child is
                // still on the table's use list.
                child.AutoEnableCensor();
                AnimateSim("ExitSim");
                Target.RemoveFromUseList(child);
                StandardExit();
                // Babies go to "PlayWith" and toddlers to "Tickle" in the carry posture's state
                // machine, matching the end of the bath.
                if (child.SimDescription.Baby)
                {
                    Actor.CarryingChildPosture.CurrentStateMachine.RequestState("x", "PlayWith");
                }
                else
                {
                    Actor.CarryingChildPosture.CurrentStateMachine.RequestState("x", "Tickle");

                }
                Actor.LoopIdle();

                // Queues putting the child down at the same priority, as a non-autonomous and
                // non-cancellable continuation.
                InteractionInstance putDown = PutDownChild.Singleton.CreateInstance(child, Actor, GetPriority(), false, false);
                TryPushAsContinuation(putDown);
                return result;
            }

            /// <summary>
            /// The only event handled is the snap, which attaches the carried child to the table
            /// each time it fires because the handler is persistent.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                if (evt != null)
                {
                    switch (evt.EventId)
                    {
                        case ChangingTable.ChangeClothes.kSnapToddlerEvent:
                            Actor.CarryingChildPosture.SnapToddler(Target);
                            break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Drops the leading "Sims3." from the namespace and turns dots into slashes:
        /// "Store.Objects" becomes "Store/Objects", which gives "Store/Objects/ChangingTable".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ChangingTable";

        public ChangingTable()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers the bath and change definitions on the table, so their AddInteractions add a
        /// fresh Definition for each menu pair.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(GiveBath.Singleton);
            AddInteraction(ChangeClothes.Singleton);
        }
    }
}
