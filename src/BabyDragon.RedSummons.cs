/*
 * Implements the red baby dragon's summons, which a sim casts while carrying the dragon: a
 * fireball or a fiery torment aimed at another sim, and a treasure summon.
 * SummonInteractionWithTargetSim is the shared base for the two targeted summons. Its Run makes
 * sure the dragon is picked up and has a state machine, then RunFromInventory lets the subclass
 * pick its target, places a two-person jig, plays the subclass animation and returns the dragon to
 * idle. Visual effects, fire and outfit changes are driven by one-shot animation event handlers
 * that are registered before the animation states are requested. BeTargetOfDragon keeps the victim
 * waiting in sync with the caster, and DragonIdle handles the carrying loop.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, IHasObjectInventoryInteractions, IGameObject, GameObject.IDoNotDuplicateOnClone, IObjectUI, INonPurgeableFromNPCInventory, INotHauntable
    {
        /// <summary>
        /// Base for summons cast at a chosen sim. Subclasses supply TargetSim and override
        /// InitialSetup, DoAnimation and DoExit. The base owns the jig and destroys it in Cleanup.
        /// </summary>
        public abstract class SummonInteractionWithTargetSim : Interaction<Sim, BabyDragon>, IIgnoreLonerRestrictionsInteraction
        {
            /// <summary>
            /// Object name used to create the jig. It must name a SocialJigTwoPerson, because
            /// RunFromInventory uses the cast result without a null check.
            /// </summary>
            protected string mJigName = "socialJigTwoPerson_1_68unit";
            public static int kMaxSimsOnLot = 20;
            /// <summary>
            /// When true, the dragon is sent back to idle once DoExit has run.
            /// </summary>
            protected bool mFinishWithDragon = true;
            /// <summary>
            /// Jig created in RunFromInventory and destroyed in Cleanup. It stays null if the
            /// summon ends before the jig is created.
            /// </summary>
            protected SocialJigTwoPerson mJig;
            protected bool mSimBRoutes;
            /// <summary>
            /// Sim the summon is aimed at. A null value makes RunFromInventory return false before
            /// anything is created or animated.
            /// </summary>
            protected abstract Sim TargetSim
            {
                get;
            }
            /// <summary>
            /// Hook that runs after the dragon is on the arm and before TargetSim is read.
            /// Returning false ends the summon with no jig and no animation.
            /// </summary>
            protected virtual bool InitialSetup()
            {
                return true;
            }
            protected virtual void DoAnimation()
            {
            }
            protected virtual void DoExit()
            {
            }
            /// <summary>
            /// Entry point when the dragon is out in the world. It is picked up first, so that
            /// RunFromInventory finds it held rather than in an inventory.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Target.PickupInInteraction(base.Actor))
                {
                    return false;
                }
                // Every summon drives the dragon through this state machine, so nothing can play
                // without it.
                if (base.Target.mDragonStateMachine == null)
                {
                    return false;
                }
                return RunFromInventory();
            }
            /// <summary>
            /// The summon, entered from the inventory or through Run once the dragon is held: the
            /// subclass's setup picks its sim, the jig named by mJigName is set beside the actor,
            /// the animation casts the summon and its exit follows.
            /// </summary>
            protected override bool RunFromInventory()
            {
                // A dragon still in an inventory has to come out before it can be put on the arm.
                // If removal fails, the interaction ends with nothing changed.
                if (base.Target.InInventory && !base.Target.RemoveFromInventory(base.Actor, base.Target))
                {
                    return false;
                }
                // Done before InitialSetup and TargetSim so that subclass setup already sees the
                // dragon carried.
                base.Target.PutDragonOnArmIfNeeded();
                // Returns before the jig is created, so a failed setup or an empty pick leaves
                // Cleanup nothing to destroy.
                if (!InitialSetup() || TargetSim == null)
                {
                    return false;
                }
                mJig = GlobalFunctions.CreateObjectOutOfWorld(mJigName) as SocialJigTwoPerson;
                // The jig is placed one forward vector ahead of the caster and faces the same way.
                // For example, an actor at (10,0,5) facing +x puts the jig at (11,0,5).
                mJig.SetPosition(base.Actor.Position + base.Actor.ForwardVector);
                mJig.SetForward(base.Actor.ForwardVector);
                mJig.AddToWorld();
                // Binds the target sim to the "y" actor so the dragon's state machine animates the
                // victim together with the caster.
                base.Target.mDragonStateMachine.SetActor("y", TargetSim);
                // Commodity updates cover only the animation. DoExit runs after they have been
                // ended.
                base.BeginCommodityUpdates();
                DoAnimation();
                base.EndCommodityUpdates(true);
                DoExit();
                if (mFinishWithDragon)
                {
                    base.Target.ReturnToIdle();
                }
                return true;
            }
            /// <summary>
            /// Destroys the jig whether the summon finished or stopped partway. Clearing the field
            /// means a second call does not destroy it again.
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
        }
        private sealed partial class DragonIdle : Interaction<Sim, BabyDragon>
        {
            public class Definition : InteractionDefinition<Sim, BabyDragon, BabyDragon.DragonIdle>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("CarryingDragon", new object[]
                    {
                        actor
                    });
                }
            }
            public static readonly InteractionDefinition Singleton = new DragonIdle.Definition();
            /// <summary>
            /// Called on every loop of the carry idle. The exit reasons end the idle when another
            /// interaction is queued behind it, when the sim is no longer in CarryingDragonPosture,
            /// or when the interaction was cancelled. Autonomy is still allowed to run while the
            /// sim idles.
            /// </summary>
            private void DragonIdleLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (base.Actor.InteractionQueue.Count > 1)
                {
                    base.Actor.AddExitReason(ExitReason.CanceledByScript);
                }
                if (!(base.Actor.Posture is CarryingDragonPosture))
                {
                    base.Actor.AddExitReason(ExitReason.CancelledByPosture);
                }
                if (base.Cancelled)
                {
                    base.Actor.AddExitReason(ExitReason.CancelledByPosture);
                }
                AutonomyManager.AddWhileInteracting(base.Actor.Autonomy);
            }
        }
        /// <summary>
        /// Linked interaction run by the victim of a summon. It waits in sync with the caster until
        /// the caster's interaction ends.
        /// </summary>
        private sealed class BeTargetOfDragon : Interaction<Sim, Sim>, IIgnoreLonerRestrictionsInteraction
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, BabyDragon.BeTargetOfDragon>, IZombieAllowedDefinition
            {
                /// <summary>
                /// Only human actors and human targets qualify. Every other pairing is hidden
                /// rather than greyed out.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.IsHuman || !target.IsHuman)
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("BeTargetOfDragon", new object[]
                    {
                    });
                }
            }
            public SocialJigTwoPerson mJig;
            public static readonly InteractionDefinition Singleton = new BabyDragon.BeTargetOfDragon.Definition();
            /// <summary>
            /// Order matters. The victim joins the sync, routes to jig position B when a jig was
            /// supplied, idles and marks itself Routed. It then waits up to 60 for the caster to
            /// reach Routed too, before it takes part in the caster's interaction.
            /// </summary>
            protected override bool Run()
            {
                bool started = base.StartSync(false);
                if (!started)
                {
                    return false;
                }
                if (this.mJig != null)
                {
                    if (!base.Actor.DoRoute(this.mJig.RouteToJigB(base.Actor)))
                    {
                        return false;
                    }
                }
                base.Actor.LoopIdle();
                base.Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                // If the caster never reaches Routed, the linked interaction is finished as failed
                // so the caster is not left waiting.
                if (!base.Actor.WaitForSynchronizationLevelWithSim(base.Target, Sim.SyncLevel.Routed, 60f))
                {
                    base.FinishLinkedInteraction(false);
                    return false;
                }
                base.BeginCommodityUpdates();
                // The victim's commodity updates run for as long as the caster's interaction
                // lasts. After that the link is finished and the sync is completed.
                base.WaitForMasterInteractionToFinish();
                base.FinishLinkedInteraction(false);
                base.EndCommodityUpdates(true);
                base.WaitForSyncComplete();
                return true;
            }
        }
        private sealed class ShootFireball : BabyDragon.SummonInteractionWithTargetSim
        {
            public class Definition : InteractionDefinition<Sim, BabyDragon, BabyDragon.ShootFireball>
            {
                /// <summary>
                /// Shown only for a red dragon that is either loose or held by this actor, that
                /// passes the zombie check, and that has at least one valid target when pregnant
                /// sims are ignored.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Red)
                    {
                        return false;
                    }
                    if (target.Parent != null && !(target.Parent is Sim))
                    {
                        return false;
                    }
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    if (!target.InteractionHasTargets(a, ref greyedOutTooltipCallback, BabyDragon.TargetingIgnoreFlags.IgnorePregnant))
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("ShootFireball", new object[]
                    {
                        target.mName
                    });
                }
                /// <summary>
                /// The picker allows exactly one sim, drawn from the dragon's valid targets with
                /// pregnant sims ignored, which is the same filter Test uses.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, ((BabyDragon)parameters.Target).GetValidTargetSims((Sim)parameters.Actor, BabyDragon.TargetingIgnoreFlags.IgnorePregnant), false);
                }
            }
            public static readonly InteractionDefinition Singleton = new BabyDragon.ShootFireball.Definition();
            private bool mMissTarget;
            /// <summary>
            /// Sets mSimBRoutes before base configuration runs.
            /// </summary>
            public override void ConfigureInteraction()
            {
                mSimBRoutes = true;
                base.ConfigureInteraction();
            }
            /// <summary>
            /// The sim chosen in the pie-menu picker. If the selection is missing or not a Sim, the
            /// result is null and the summon stops in RunFromInventory.
            /// </summary>
            protected override Sim TargetSim
            {
                get
                {
                    Sim selectedObject = this.GetSelectedObject() as Sim;
                    if (selectedObject != null)
                    {
                        return selectedObject;
                    }
                    return null;
                }
            }
            /// <summary>
            /// The handlers are one-shot and registered before the states are requested, so each
            /// event fires at most once during this cast. Whether the fireball misses is rolled
            /// once here and stored in mMissTarget, because OnAnimationEvent must later act on the
            /// same outcome. A miss plays the dodge state and skips the singed store buff, but the
            /// relationship change with visual effect applies either way.
            /// </summary>
            protected override void DoAnimation()
            {
                if (TargetSim != null)
                {
                    base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                    base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                    base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kFireballReactVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                    string stateName = "Summon_ShootFireball";
                    this.mMissTarget = RandomUtil.RandomChance(BabyDragon.kFireballChanceMissing);
                    if (this.mMissTarget)
                    {
                        stateName = "Summon_ShootFireball_Dodge";
                    }
                    base.Target.mDragonStateMachine.RequestState(false, "x", stateName);
                    // The caster ("x"), the victim ("y") and the dragon are all sent to the same
                    // state. Only the dragon's request passes true.
                    base.Target.mDragonStateMachine.RequestState(false, "y", stateName);
                    base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, stateName);
                    if (!this.mMissTarget)
                    {
                        this.TargetSim.BuffManager.AddElement(BabyDragon.kBabyDragon_DragonSingedStore, Origin.None);
                    }
                    base.Target.LTRChangeWithVFX(base.Actor, this.TargetSim, BabyDragon.kLTRChangeForMeanSummon);
                }
            }
            /// <summary>
            /// Events arriving without a state machine client are ignored. Ids 201 and 202 swap the
            /// dragon's effects, first starting the summon effect and then replacing it with the
            /// fireball effect. Id 302 lands the fireball, and it is handled in the default branch.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                uint eventId = evt.EventId;
                if (smc != null)
                {
                    switch (eventId)
                    {
                    case 201u:
                        base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonR");
                        break;
                    case 202u:
                        base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                        base.Target.StartDragonVFX(ref base.Target.mCastSpellFXHandle, "store_babyDragon_fireball");
                        break;
                    default:
                        if (eventId == 302u)
                        {
                            // The landing point is the victim's position on a hit. On a miss it is
                            // moved to a spot in front of the caster.
                            Vector3 vector = this.TargetSim.Position;
                            if (this.mMissTarget)
                            {
                                // A miss lands 2.75 forward vectors ahead of the caster. For
                                // example, a caster at (10,0,5) facing +x gives (12.75,0,5). A
                                // fire is started there, along with a one-off effect that destroys
                                // itself.
                                vector = base.Actor.Position + base.Actor.ForwardVector * 2.75f;
                                FireManager.AddFire(vector);
                                VisualEffect visualEffect = VisualEffect.Create("store_babyDragon_fbtarget");
                                visualEffect.SetPosAndOrient(vector, base.Actor.ForwardVector, base.Actor.UpVector);
                                visualEffect.Start();
                                visualEffect.SetAutoDestroy(true);
                            }
                            else
                            {
                                base.Target.StartSimVFX(this.TargetSim, ref base.Target.mFireballFXHandle, "store_babyDragon_fbtarget", Sim.FXJoints.Pelvis);
                                // On a hit, the victim's Everyday outfit 0 is combined with the
                                // singed uniform. The result is stored as Singed outfit 0 only
                                // when it differs from the current one.
                                string singedOutfit = OutfitUtils.GetSingedOutfit(this.TargetSim);
                                if (!string.IsNullOrEmpty(singedOutfit))
                                {
                                    SimDescription simDescription = this.TargetSim.SimDescription;
                                    ResourceKey outfitKey = ResourceKey.CreateOutfitKey(singedOutfit, 0u);
                                    SimOutfit simOutfit = new SimOutfit(OutfitUtils.ApplyUniformToOutfit(simDescription.GetOutfit(OutfitCategories.Everyday, 0), new SimOutfit(outfitKey), simDescription, "Buffs.SetupSingedOutfit"));
                                    if (simDescription.GetOutfit(OutfitCategories.Singed, 0) != simOutfit)
                                    {
                                        simDescription.AddOutfit(simOutfit, OutfitCategories.Singed, true);
                                    }
                                }
                                // The switch to the Singed outfit and the Singed buff are applied
                                // even when no singed outfit name was found, in which case the
                                // existing Singed outfit is used.
                                this.TargetSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Singed, true);
                                this.TargetSim.BuffManager.AddElement(BuffNames.Singed, Origin.None);
                            }
                            // The tile under the landing point is burned in both cases, which is
                            // the victim's tile on a hit and the spot in front of the caster on a
                            // miss.
                            LotLocation lotLocation = LotLocation.Invalid;
                            ulong lotId = World.GetLotLocation(vector, ref lotLocation);
                            FireManager.BurnTile(lotId, lotLocation);
                        }
                        break;
                    }
                }
            }
        }
        private sealed class FieryTorment : BabyDragon.SummonInteractionWithTargetSim
        {
            public class Definition : InteractionDefinition<Sim, BabyDragon, BabyDragon.FieryTorment>
            {
                /// <summary>
                /// Uses the same availability rules as ShootFireball: a red dragon that is loose or
                /// held by this actor, that passes the zombie check, and that has a valid
                /// non-pregnant target.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Red)
                    {
                        return false;
                    }
                    if (target.Parent != null && !(target.Parent is Sim))
                    {
                        return false;
                    }
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    if (!target.InteractionHasTargets(a, ref greyedOutTooltipCallback, BabyDragon.TargetingIgnoreFlags.IgnorePregnant))
                    {
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("FieryTorment", new object[]
                    {
                        target.mName
                    });
                }
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, ((BabyDragon)parameters.Target).GetValidTargetSims((Sim)parameters.Actor, BabyDragon.TargetingIgnoreFlags.IgnorePregnant), false);
                }
            }
            public static readonly InteractionDefinition Singleton = new BabyDragon.FieryTorment.Definition();
            /// <summary>
            /// Sets mSimBRoutes before base configuration runs.
            /// </summary>
            public override void ConfigureInteraction()
            {
                mSimBRoutes = true;
                base.ConfigureInteraction();
            }
            /// <summary>
            /// Same lookup as ShootFireball. A null result stops the summon in RunFromInventory, so
            /// DoAnimation can use TargetSim without checking it.
            /// </summary>
            protected override Sim TargetSim
            {
                get
                {
                    Sim selectedObject = this.GetSelectedObject() as Sim;
                    if (selectedObject != null)
                    {
                        return selectedObject;
                    }
                    return null;
                }
            }
            /// <summary>
            /// Unlike the fireball, there is no hit roll. The fiery torment store buff and the
            /// relationship change are applied right after the HotFoot state is requested for the
            /// caster, the victim and the dragon.
            /// </summary>
            protected override void DoAnimation()
            {
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.RequestState(false, "x", "HotFoot");
                base.Target.mDragonStateMachine.RequestState(false, "y", "HotFoot");
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, "HotFoot");
                this.TargetSim.BuffManager.AddElement(BabyDragon.kBabyDragon_FieryTormentStore, Origin.None);
                base.Target.LTRChangeWithVFX(base.Actor, this.TargetSim, BabyDragon.kLTRChangeForMeanSummon);
            }
            /// <summary>
            /// Id 201 starts the summon effect. Id 202 replaces it with the fireball effect and
            /// burns the tile under wherever the victim stands at that moment. Events with no state
            /// machine client are ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                uint eventId = evt.EventId;
                if (smc != null)
                {
                    switch (eventId)
                    {
                    case 201u:
                        base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonR");
                        break;
                    case 202u:
                        base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                        base.Target.StartDragonVFX(ref base.Target.mCastSpellFXHandle, "store_babyDragon_fireball");
                        LotLocation lotLocation = LotLocation.Invalid;
                        ulong lotId = World.GetLotLocation(this.TargetSim.Position, ref lotLocation);
                        FireManager.BurnTile(lotId, lotLocation);
                        break;
                    }
                }
            }
        }
        private sealed partial class Treasure : Interaction<Sim, BabyDragon>
        {
            private bool mSuccess;
            private IGameObject mNewObject;
            private Vector3 mPosition;
            private Vector3 mForward;
            /// <summary>
            /// Same preconditions as the targeted summons: the dragon must be picked up and must
            /// have a state machine.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Target.PickupInInteraction(base.Actor))
                {
                    return false;
                }
                if (base.Target.mDragonStateMachine == null)
                {
                    return false;
                }
                return this.RunFromInventory();
            }
            /// <summary>
            /// Runs a solo summon with no target sim and no jig. It finds a free spot near the
            /// caster, walks closer if that spot is too far away, records the time of the run and
            /// plays SummonSolo. The reward is spawned from the animation event.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (base.Target.InInventory && !base.Target.RemoveFromInventory(base.Actor, base.Target))
                {
                    return false;
                }
                // The search starts from the caster's own position and facing, and
                // FindGoodLocationNearby overwrites both. If no spot is found, the interaction
                // ends after the dragon may already have been taken out of the inventory.
                this.mPosition = base.Actor.Position;
                this.mForward = base.Actor.ForwardVector;
                GlobalFunctions.FindGoodLocationStrategies findGoodLocationStrategies = GlobalFunctions.FindGoodLocationStrategies.Tight360ChordDistribution | GlobalFunctions.FindGoodLocationStrategies.CloseChordDistribution;
                bool flag = GlobalFunctions.FindGoodLocationNearby(base.Actor, ref this.mPosition, ref this.mForward, findGoodLocationStrategies, false);
                if (!flag)
                {
                    return false;
                }
                // The squared distance is compared with a squared limit, which avoids a square
                // root. For example, a spot 3 units away gives 9, and the caster routes only if 9
                // is above kPlacingDistanceSquared.
                if ((this.mPosition - base.Actor.Position).LengthSqr() > BabyDragon.Treasure.kPlacingDistanceSquared)
                {
                    Route route = base.Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.AvoidObjects, true);
                    route.PlanToPointRadialRange(this.mPosition, BabyDragon.Treasure.kPlacingDistanceSquared, BabyDragon.Treasure.kPlacingDistanceSquared);
                    if (!base.Actor.DoRoute(route))
                    {
                        return false;
                    }
                }
                base.Target.PutDragonOnArmIfNeeded();
                // Stores the current sim time on the dragon as the time of its last treasure run.
                base.Target.mLastTimeTreasureRun = SimClock.CurrentTime();
                base.BeginCommodityUpdates();
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                // Only the caster and the dragon are given states here, because the treasure
                // summon has no "y" actor.
                base.Target.mDragonStateMachine.RequestState(false, "x", "SummonSolo");
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, "SummonSolo");
                base.EndCommodityUpdates(true);
                base.Target.ReturnToIdle();
                return true;
            }
            /// <summary>
            /// Id 201 starts the summon effect. Id 202 stops it and calls SpawnReward. Events
            /// without a state machine client do nothing.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                uint eventId = evt.EventId;
                if (smc != null)
                {
                    switch (eventId)
                    {
                    case 201u:
                        base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonG");
                        break;
                    case 202u:
                        base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                        this.SpawnReward();
                        break;
                    }
                }
            }
        }
    }
}
