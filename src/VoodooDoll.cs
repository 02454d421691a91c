/*
 * Implements a voodoo doll object that a sim carries in inventory, binds to another sim through a
 * social interaction, and then uses to cast effects on that bound sim. Interactions started on the
 * doll in the world first call DoInitialRouting, which moves the doll into the actor's inventory,
 * and then continue in RunFromInventory. The effect interactions derive from
 * VoodooDollInteraction, which queues a linked BeTargetOfVoodooDoll on the bound sim, synchronizes
 * the two sims, plays the doll's animation and then calls each subclass's ApplyVoodooEffect. The
 * binding is kept only as a SimDescription id and is resolved to a live sim on each use. A static
 * list carries owner and bound-sim id pairs across travel.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using static Sims3.UI.StyledNotification;
using System;
using System.Collections.Generic;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The doll game object. It keeps its own idle animation state machine, remembers its current
    /// owner and its bound sim id, and registers every voodoo interaction both in the world and in
    /// inventory. Through IGiveGiftCustomTest it refuses to be given as a gift.
    /// </summary>
    [RuntimeExport]
    public class VoodooDoll : GameObject, Sim.GiveGift.IGiveGiftCustomTest
    {
        /// <summary>
        /// One saved pairing of a doll owner's SimDescription id with the id the doll was bound to.
        /// Entries are created when the doll leaves an inventory during outbound travel and read
        /// back when it enters an inventory on the trip home.
        /// </summary>
        protected class TravelInfo
        {
            public ulong mOwnerSimId;
            public ulong mBoundSimId;
        }

        /// <summary>
        /// Static, so every doll shares it. OnRemoveFromInventoryEvent appends entries;
        /// OnAddToInventoryEvent takes the first entry whose owner id matches and removes it. If
        /// one owner has several entries, they are consumed in insertion order, one per doll added.
        /// </summary>
        protected static List<TravelInfo> sTravelInfoList = new List<TravelInfo>();

        // For the localization helper.
        private static readonly string sLocalizationKey = "Sims3/Store.Objects".Substring(6).Replace('.', '/') + "/VoodooDoll";

        // Custom BuffStore Names.
        private const ulong kCupidsWrathBuffStore          = 11132721365296055992UL;
        private const ulong kHotfootsBuffStore             = 11132721365296055993UL;
        /// <summary>
        /// Added to the bound sim by PinsAndNeedles; that interaction's test refuses to run while
        /// the bound sim still has it, so the effect cannot be stacked.
        /// </summary>
        private const ulong kPokedAndProddedBuffStore      = 11132721365296055994UL;
        /// <summary>
        /// Added to the bound sim by Bless; Bless's test refuses to run while it is present.
        /// </summary>
        private const ulong kVoodooBlessingBuffStore       = 11132721365296055995UL;
        /// <summary>
        /// Added to the bound sim by Curse; Curse's test refuses to run while it is present.
        /// </summary>
        private const ulong kVoodooCurseBuffStore          = 11132721365296055996UL;
        /// <summary>
        /// Added to the bound sim when CupidsArrow succeeds; while present, CupidsArrow cannot
        /// target that sim again.
        /// </summary>
        private const ulong kSmittenBuffStore              = 11132721365296055997UL;

        /// <summary>
        /// Inner radius of the ring the actor routes into around a doll lying in the world. With
        /// the default of 0.5, TargetRadiusMax makes the outer radius 0.8.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The distance a sim has to be from their target to use the voodoo doll.")]
        private static float kTargetRadius = 0.5f;

        /// <summary>
        /// Radius the caster routes to around the bound sim before a voodoo effect. It is not
        /// tunable and is read through SimTargetRadius.
        /// </summary>
        private static float kSimTargetRadius = 1.25f;

        /// <summary>
        /// Client for the doll's own idle animation. It stays null until StartIdleAnimation
        /// acquires it, and is released by StopIdleAnimation or Dispose. DoReset drops it so a
        /// fresh one can be acquired.
        /// </summary>
        private StateMachineClient mStateMachine;

        /// <summary>
        /// Sim that currently holds or last used the doll. It is set by DoInitialRouting,
        /// OnAddToInventoryEvent, VoodooDollInteraction and PickUp, and is cleared when the doll
        /// leaves an inventory. IsLiveDraggingEnabled and BindSim.Run read it.
        /// </summary>
        private Sim mDollOwner;

        /// <summary>
        /// SimDescription id of the bound sim; zero means the doll is unbound.
        /// </summary>
        private ulong mBoundSimId = 0;

        #region Methods
        /// <summary>
        /// Prefixes the doll's localization key to the entry name. For example, "Bind" becomes
        /// "Store/Objects/VoodooDoll:Bind", because the key takes "Sims3/Store.Objects" from index
        /// 6 onward and turns the dot into a slash.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        #region DoInitialRouting

        /// <summary>
        /// Minimum distance used by DoInitialRouting when approaching the doll.
        /// </summary>
        public static float TargetRadius
        {
            get
            {
                return kTargetRadius;
            }
        }

        /// <summary>
        /// Outer routing radius, 0.3 beyond TargetRadius. DoInitialRouting allows a further 0.25
        /// when checking a doll on a surface, so with defaults a sim may stand up to 1.05 away
        /// horizontally.
        /// </summary>
        public static float TargetRadiusMax
        {
            get
            {
                return kTargetRadius + 0.3f;
            }
        }

        /// <summary>
        /// Exposes kSimTargetRadius for routing to the bound sim.
        /// </summary>
        public static float SimTargetRadius
        {
            get
            {
                return kSimTargetRadius;
            }
        }

        #endregion

        /// <summary>
        /// Brings the doll into the actor's inventory, so every world-started interaction can
        /// continue as if started from inventory. It returns true only when the doll ends up in the
        /// actor's inventory with mDollOwner set to the actor. It returns false if routing fails,
        /// if the actor stopped too far from a doll on a surface, if the doll is already in use or
        /// in some inventory, or if the inventory add fails.
        /// </summary>
        private static bool DoInitialRouting(Sim actor, VoodooDoll target)
        {
            // If the actor already carries the doll, no routing or animation is needed; the method
            // only records the owner.
            if (actor.Inventory.Contains(target))
            {
                target.mDollOwner = actor;
                return true;
            }

            int destRoomId = target.RoomId;
            Vector3 dest = target.PositionOnFloor;

            // An x of -20000 is the parking spot VoodooDollInteraction moves the doll to after a
            // cast. In that case the route goes to the actor's own spot and room instead of to a
            // point off the world.
            if (dest.x == -20000f)
            {
                dest = actor.PositionOnFloor;

                destRoomId = actor.RoomId;
            }

            Route route = actor.CreateRoute();
            // Plans a route that ends between TargetRadius and TargetRadiusMax from the
            // destination and faces toward it. The route is limited to the actor's current lot and
            // the chosen room.
            route.PlanToPointRadialRange(dest, TargetRadius, TargetRadiusMax, RouteDistancePreference.NoPreference, RouteOrientationPreference.TowardsObject, actor.LotCurrent.LotId, new int[]{destRoomId});

            if (!actor.DoRoute(route))
            {
                return false;
            }

            // A doll on a counter or table may not be reachable within the ring, so the actor's
            // horizontal distance is checked again. Both heights are zeroed so that only floor
            // distance counts.
            if (target.Parent is ISurface)
            {
                Vector3 actorPos = actor.Position;
                Vector3 targetPos = target.Position;

                actorPos.y = 0;
                targetPos.y = 0;

                Vector3 dif = targetPos - actorPos;

                // For example, with defaults the limit is 0.5 + 0.3 + 0.25 = 1.05. An actor that
                // stops 1.2 away gives up rather than grabbing the doll from there.
                if (dif.Length() > TargetRadiusMax + 0.25f)
                {
                    return false;
                }
            }

            // Checked after routing because another sim may have taken or started using the doll
            // while this actor walked to it.
            if (target.InInventory || target.InUse)
            {
                return false;
            }

            // The use-list entry keeps others off the doll during the swipe animation. It is
            // removed on both the success and the failure path below.
            target.AddToUseList(actor);

            PlaySwipeAnim(actor, target);

            // The doll fades out before the inventory add so it does not stay visible where it
            // lay.
            target.FadeOut(false, false);

            if (actor.Inventory.TryToAdd(target))
            {
                target.mDollOwner = actor;
                target.RemoveFromUseList(actor);
                // Clears exit reasons raised during the route and swipe, so the interaction that
                // continues in RunFromInventory is not cancelled by them.
                actor.ClearExitReasons();

                return true;
            }

            target.RemoveFromUseList(actor);

            return false;
        }

        /// <summary>
        /// A null sim counts as not swimming, so callers may pass an absent bound sim.
        /// </summary>
        private static bool SimIsSwimming(Sim sim)
        {
            if (sim != null)
            {
                if (sim.Posture is SwimmingInPool)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true, meaning the interaction must be blocked, when either sim is in a pool. It
        /// then sets a tooltip that, when shown, rechecks the actor and picks the caster-side or
        /// target-side message. The local callback is null at that point, so a new delegate is
        /// created on each blocking call.
        /// </summary>
        private static bool SwimmingTest(Sim actor, Sim targetSim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            GreyedOutTooltipCallback callback = null;

            if (SimIsSwimming(actor) || SimIsSwimming(targetSim))
            {
                greyedOutTooltipCallback = callback ?? (callback = delegate
                {
                    return SimIsSwimming(actor) ? LocalizeString("CantUseInPool") : LocalizeString("CantBeUsedOnSimInPool");
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Common availability test for doll interactions. It requires a teen-or-older human actor,
        /// optionally requires a bound sim and that the bound sim be on the actor's lot, forbids
        /// using a doll bound to the actor, and blocks when either sim is swimming. Returns true
        /// only when every check passes; some failures leave a greyed-out tooltip.
        /// </summary>
        private static bool SharedTest(Sim actor, VoodooDoll doll, bool needsBoundSim, bool checkLot, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor == null || doll == null)
            {
                return false;
            }

            if (!actor.SimDescription.TeenOrAbove || !actor.IsHuman)
            {
                return false;
            }

            // Resolved once and reused, so every check below sees the same sim even if the binding
            // changes meanwhile.
            Sim boundSim = doll.GetBoundSim();

            if (needsBoundSim && boundSim == null)
            {
                return false;
            }

            if (boundSim != null)
            {
                // A bound sim that is a Frankenstein-type sim and has the buff id checked here
                // gets its own tooltip and is refused.
                if (boundSim.SimDescription.IsFrankenstein && boundSim.BuffManager.HasElement((BuffNames)7794042300026970032uL))
                {
                    greyedOutTooltipCallback = delegate
                    {
                        return LocalizeString("NoInteractionsForShortedSimbot");
                    };

                    return false;
                }
            }

            // The lot check runs only when the caller asks for it; Bind passes false so it can be
            // offered anywhere.
            if (checkLot && boundSim != null && actor.LotCurrent != boundSim.LotCurrent)
            {
                greyedOutTooltipCallback = delegate
                {
                    return LocalizeString("BoundSimOffLot");
                };

                return false;
            }

            // A sim cannot use a doll bound to themself. Bind's test overrides this failure so
            // such a sim can still rebind the doll to someone else.
            if (boundSim == actor)
            {
                return false;
            }

            // Runs last, so a swimming tooltip only replaces an earlier one when nothing else
            // failed. A null bound sim is accepted here.
            if (SwimmingTest(actor, boundSim, ref greyedOutTooltipCallback))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Localizes the message key with the target sim as its parameter and shows it as a
        /// positive game message, through ShowTNSIfSelectable on the actor.
        /// </summary>
        private static void ShowTNS(string message, Sim actor, Sim target)
        {
            string text = LocalizeString(message, new object[]
			{
                target
            });

            actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive);
        }

        /// <summary>
        /// Picks the counter-height swipe when the doll sits on a surface and the floor swipe
        /// otherwise. It is used both for picking the doll up and for putting it down.
        /// </summary>
        private static void PlaySwipeAnim(Sim actor, VoodooDoll target)
        {
            if (target.Parent is ISurface)
            {
                actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
            }
            else
            {
                actor.PlaySoloAnimation("a2o_object_genericSwipe_x");
            }
        }

        #endregion

        #region Public

        #region Bound Sim
        /// <summary>
        /// Raw stored id with no checking on set. Writing zero unbinds the doll; travel restore and
        /// BindSim write real ids.
        /// </summary>
        public ulong BoundSimId
        {
            get
            {
                return mBoundSimId;
            }

            set
            {
                mBoundSimId = value;
            }
        }

        /// <summary>
        /// Turns the stored id into a live sim on each call, returning null for an unbound doll, an
        /// unknown id or an invalid description. Otherwise it returns the description's CreatedSim;
        /// callers treat null as "no usable bound sim".
        /// </summary>
        public Sim GetBoundSim()
        {
            if (mBoundSimId == 0)
            {
                return null;
            }

            SimDescription desc = SimDescription.Find(mBoundSimId);

            if (desc == null || !desc.IsValidDescription)
            {
                return null;
            }

            return desc.CreatedSim;
        }

        /// <summary>
        /// Shows a name that includes the bound sim while that sim can be resolved, and the normal
        /// catalog name otherwise. GetBoundSim is called twice, once to test and once to supply the
        /// name parameter.
        /// </summary>
        public override string CatalogName
        {
            get
            {
                if (BoundSimId != 0 && GetBoundSim() != null)
                {
                    return Localization.LocalizeString("Store/CatalogObjects/Name:BoundVoodooDoll", GetBoundSim());
                }

                return base.CatalogName;
            }
        }
        #endregion

        #region IGameObject Methods
        /// <summary>
        /// Prevents live dragging while the owner has queued anything that targets this doll. A
        /// queued BindSim targets a sim rather than the doll, so it is matched by its definition
        /// instead. A doll with no owner can always be dragged.
        /// </summary>
        public override bool IsLiveDraggingEnabled()
        {
            if (mDollOwner != null)
            {
                foreach (InteractionInstance i in mDollOwner.InteractionQueue.InteractionList)
                {
                    if (i.Target == this || i.InteractionDefinition == BindSim.Singleton)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region IGiveGiftCustomTest Methods

        /// <summary>
        /// Returns false unconditionally, so the doll is never offered as a gift.
        /// </summary>
        public bool CanBeGivenAsGift(Sim giver)
        {
            return false;
        }

        #endregion

        #endregion

        public VoodooDoll()
        {

        }

        #region GameObject overrides

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Runs whenever the object starts up. It makes the doll an inventory item, registers each
        /// voodoo interaction for both world and inventory use, adds TransformSim only when EP7 is
        /// installed, hooks inventory and placement events, and acquires the idle animation.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            // SimInventoryItem lets the doll live in sim inventories. The ItemComp events
            // subscribed below come from this component.
            AddComponent<ItemComponent>(new object[]
            {
                ItemComponent.SimInventoryItem
            });

            // UnreservedObject lets the doll be used without the usual object reservation.
            AddFlags(FlagField.UnreservedObject);

            // Sim Interactions
            AddInteraction(Bind.Singleton);
            AddInteraction(Bless.Singleton);
            AddInteraction(Curse.Singleton);
            AddInteraction(WetPants.Singleton);
            AddInteraction(HotFoot.Singleton);
            AddInteraction(PinsAndNeedles.Singleton);
            AddInteraction(CupidsArrow.Singleton);

            // Inventory AOs
            AddInventoryInteraction(Bind.Singleton);
            AddInventoryInteraction(Bless.Singleton);
            AddInventoryInteraction(Curse.Singleton);
            AddInventoryInteraction(WetPants.Singleton);
            AddInventoryInteraction(HotFoot.Singleton);
            AddInventoryInteraction(PinsAndNeedles.Singleton);
            AddInventoryInteraction(CupidsArrow.Singleton);

            // EP7 Interactions
            if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                AddInteraction(TransformSim.Singleton);
                AddInventoryInteraction(TransformSim.Singleton);
            }

            // The handlers run on this instance's component. The add handler still type-checks the
            // added object, and the remove handler works on this doll's own fields.
            ItemComp.OnAddToInventoryEvent += OnAddToInventoryEvent;
            ItemComp.OnRemoveFromInventoryEvent += OnRemoveFromInventoryEvent;

            // This world event fires for every placed object, so OnPlacedInWorldHandler filters by
            // ObjectId before reacting.
            World.OnObjectPlacedInLotEventHandler += OnPlacedInWorldHandler;

            StartIdleAnimation();
        }

        /// <summary>
        /// When this doll is placed on a lot, makes sure the idle state machine exists and enters
        /// the idle floor state.
        /// </summary>
        private void OnPlacedInWorldHandler(object sender, System.EventArgs e)
        {
            World.OnObjectPlacedInLotEventArgs eventArgs = e as World.OnObjectPlacedInLotEventArgs;

            if (eventArgs != null && eventArgs.ObjectId == this.ObjectId)
            {
                StartIdleAnimation();
                EnterIdleAnimation();
            }
        }

        /// <summary>
        /// Records the inventory's owner as the doll owner; this is null when the inventory does
        /// not belong to a sim. On the trip home, it restores the bound id saved for that owner and
        /// removes the entry so it is used once.
        /// </summary>
        private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            VoodooDoll doll = objAdded as VoodooDoll;

            if (doll != null)
            {
                doll.mDollOwner = inventory.Owner as Sim;

                if (GameStates.TravellingHome && doll.mDollOwner != null)
                {
                    foreach (TravelInfo ti in sTravelInfoList)
                    {
                        if (ti != null)
                        {
                            if (ti.mOwnerSimId == doll.mDollOwner.SimDescription.SimDescriptionId)
                            {
                                doll.BoundSimId = ti.mBoundSimId;

                                // The list is modified inside its own foreach, so the loop must
                                // stop at once. Continuing the enumeration after Remove would
                                // throw.
                                sTravelInfoList.Remove(ti);

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the doll leaves an inventory. It saves the owner and bound-id pair during
        /// outbound travel, restarts the idle animation, cancels the owner's queued interactions on
        /// this doll, and removes the bound sim's queued BeTargetOfVoodooDoll entries that point at
        /// that owner.
        /// </summary>
        private void OnRemoveFromInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            if (GameStates.IsTravelling && !GameStates.TravellingHome)
            {
                TravelInfo ti = new TravelInfo();

                ti.mOwnerSimId = mDollOwner.SimDescription.SimDescriptionId;
                ti.mBoundSimId = BoundSimId;

                sTravelInfoList.Add(ti);
            }

            StartIdleAnimation();
            EnterIdleAnimation();

            // The owner is captured before being cleared because it is needed below to match the
            // bound sim's linked interactions.
            Sim previousOwner = mDollOwner;

            if (mDollOwner != null)
            {
                if (mDollOwner.InteractionQueue != null)
                {
                    // Iterates over a copy because RemoveInteractionByRef changes the live
                    // interaction list.
                    foreach (InteractionInstance interaction in new List<InteractionInstance>(mDollOwner.InteractionQueue.InteractionList))
                    {
                        if (interaction.Target == this)
                        {
                            mDollOwner.InteractionQueue.RemoveInteractionByRef(interaction);
                        }
                    }

                    mDollOwner = null;
                }
            }

            // For example, if the caster drops the doll mid-cast, the bound sim's
            // BeTargetOfVoodooDoll, whose target is the caster, is removed so it does not keep
            // waiting for a cast that will not happen.
            Sim boundSim = GetBoundSim();

            if (boundSim != null)
            {
                if (boundSim.InteractionQueue != null)
                {
                    foreach (InteractionInstance interaction in new List<InteractionInstance>(boundSim.InteractionQueue.InteractionList))
                    {
                        if (interaction.Target == previousOwner)
                        {
                            BeTargetOfVoodooDoll bbn = interaction as BeTargetOfVoodooDoll;

                            if (bbn != null)
                            {
                                boundSim.InteractionQueue.RemoveInteractionByRef(interaction);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acquires the doll's state machine only if none is held and the object id is valid. If
        /// acquisition fails the field stays null, so a later call tries again. Calling it
        /// repeatedly is harmless.
        /// </summary>
        private void StartIdleAnimation()
        {
            if (mStateMachine == null)
            {
                if (Sims3.SimIFace.Objects.IsValid(ObjectId))
                {
                    mStateMachine = StateMachineClient.Acquire(ObjectId, "voodoodoll_store", AnimationPriority.kAPDefault, false);

                    if (mStateMachine == null)
                    {
                        return;
                    }

                    mStateMachine.SetActor("voodoodoll", this);
                }
            }
        }

        /// <summary>
        /// Does nothing until StartIdleAnimation has succeeded. Otherwise it enters the idle state
        /// and then requests the floor pose.
        /// </summary>
        private void EnterIdleAnimation()
        {
            if (mStateMachine != null)
            {
                if (Sims3.SimIFace.Objects.IsValid(ObjectId))
                {
                    mStateMachine.EnterState("voodoodoll", "IdleEnter");
                    mStateMachine.RequestState(false, "voodoodoll", "Doll Floor");
                }
            }
        }

        /// <summary>
        /// Requests the exit state, then disposes the client and clears the field so
        /// StartIdleAnimation can acquire a new one.
        /// </summary>
        private void StopIdleAnimation()
        {
            if (mStateMachine != null)
            {
                mStateMachine.RequestState("voodoodoll", "IdleExit");
                mStateMachine.Dispose();
                mStateMachine = null;
            }
        }

        /// <summary>
        /// The reference is dropped before the base reset, not disposed. StartIdleAnimation only
        /// acquires when the field is null, so afterwards it acquires a fresh client.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            mStateMachine = null;

            base.DoReset(resetInformation);

            StartIdleAnimation();
        }

        /// <summary>
        /// Releases the idle client before base disposal and clears it, so no later call uses a
        /// disposed client.
        /// </summary>
        public override void Dispose()
        {
            if (mStateMachine != null)
            {
                mStateMachine.Dispose();
            }

            mStateMachine = null;

            base.Dispose();
        }

        /// <summary>
        /// Starts the idle state machine before the base import runs and returns the base result
        /// unchanged.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            StartIdleAnimation();

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        #endregion

        #region VoodooDollInteraction
        /// <summary>
        /// Lets the actor choose a sim on the lot and then attempt to bind the doll to that sim
        /// through the BindSim social interaction.
        /// </summary>
        private sealed class Bind : Interaction<Sim, VoodooDoll>, IIgnoreLonerRestrictionsInteraction
        {
            public static readonly InteractionDefinition Singleton = new Bind.Definition();

            /// <summary>
            /// Routes to and picks up a doll lying in the world, then continues exactly as the
            /// inventory version.
            /// </summary>
            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            /// <summary>
            /// Reads the sim picked in the pie-menu picker. It refuses when nothing was picked or
            /// when the doll is already bound to that sim. After waiting for that sim to be awake,
            /// it queues BindSim next on the actor.
            /// </summary>
            protected override bool RunFromInventory()
            {
                Sim selectedSim = GetSelectedObject() as Sim;

                VoodooDoll doll = Target;

                if (selectedSim == null || doll == null || selectedSim.SimDescription.SimDescriptionId == doll.BoundSimId)
                {
                    return false;
                }

                // Wait for the chosen sim to wake up.
                while (selectedSim.IsSleeping)
                {
                    // Yields one simulator tick per pass while the actor idles. There is no
                    // timeout, so this waits for as long as the chosen sim sleeps.
                    Simulator.Sleep(0);

                    Actor.LoopIdle();
                }

                // mDoll must be set before BindSim runs, since its Run fails without a doll.
                // AddNext places it right after the current interaction.
                BindSim bindSim = BindSim.Singleton.CreateInstance(selectedSim, Actor, Actor.InheritedPriority(), false, true) as BindSim;

                bindSim.mDoll = doll;

                Actor.InteractionQueue.AddNext(bindSim);

                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, Bind>
            {
                /// <summary>
                /// Bind is only offered when a player chooses it, never autonomously, and not while
                /// the doll is in use. For human actors it also requires at least one eligible sim
                /// on the lot before the shared checks run.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }

                    if (isAutonomous)
                    {
                        return false;
                    }

                    if (actor.IsHuman)
                    {
                        int availableSims = 0;

                        Sim swimmingSim = null;

                        List<Sim> sims = actor.LotCurrent.GetAllActors();

                        // Every sim on the lot, the actor included, goes through the swimming
                        // test. A swimming sim, or any sim at all when the actor is swimming, is
                        // remembered instead of counted. Others count if they are not the actor,
                        // not already bound, teen or older and human.
                        foreach (Sim sim in sims)
                        {
                            if (SwimmingTest(actor, sim, ref greyedOutTooltipCallback))
                            {
                                swimmingSim = sim;
                            }
                            else if (sim != actor && sim.SimDescription.SimDescriptionId != target.BoundSimId && sim.SimDescription.TeenOrAbove && sim.IsHuman)
                            {
                                availableSims++;
                            }
                        }

                        // For example, if the only other human on the lot is swimming, the count
                        // is zero and the swimming tooltip is shown instead of the generic "no
                        // sim" message.
                        if (availableSims < 1)
                        {
                            if (swimmingSim != null)
                            {
                                SwimmingTest(actor, swimmingSim, ref greyedOutTooltipCallback);
                            }
                            else
                            {
                                greyedOutTooltipCallback = delegate
                                {
                                    return LocalizeString("NoSimAvalableToBind");
                                };
                            }

                            return false;
                        }
                    }

                    // Uses SharedTest without requiring a bound sim or the same lot. When it
                    // fails, the actor is still allowed if the doll is bound to that actor, so
                    // such a sim can rebind the doll away from themself.
                    if (!SharedTest(actor, target, false, false, ref greyedOutTooltipCallback))
                    {
                        if (actor == target.GetBoundSim())
                        {
                            return true;
                        }

                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Shows "Rebind" once the doll has any bound id, even if that sim can no longer be
                /// resolved.
                /// </summary>
                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    if (target != null && target.BoundSimId != 0)
                    {
                        return LocalizeString("Rebind");
                    }

                    return LocalizeString("Bind");
                }

                /// <summary>
                /// Builds a single-tab picker limited to one selection. Rows list the lot's sims
                /// except the actor, the currently bound sim, anyone younger than a teen,
                /// non-humans and robots.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;

                    Sim actor = parameters.Actor as Sim;
                    VoodooDoll doll = parameters.Target as VoodooDoll;

                    List<Sim> sims = actor.LotCurrent.GetAllActors();
                    sims.Remove(actor);

                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();

                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));

                    ObjectPicker.TabInfo tabInfo = new ObjectPicker.TabInfo("all", Localization.LocalizeString("Ui/Caption/ObjectPicker:All"), new List<ObjectPicker.RowInfo>());

                    foreach (Sim sim in sims)
                    {
                        if (sim.SimDescription.SimDescriptionId != doll.BoundSimId && sim.SimDescription.TeenOrAbove && sim.IsHuman && !sim.IsRobot)
                        {
                            ObjectPicker.RowInfo rowInfo = new ObjectPicker.RowInfo(sim, new List<ObjectPicker.ColumnInfo>());

                            ThumbnailKey thumbnail = sim.GetThumbnailKey();

                            rowInfo.ColumnInfo.Add(new ObjectPicker.ThumbAndTextColumn(thumbnail, sim.SimDescription.FullName));

                            tabInfo.RowInfo.Add(rowInfo);
                        }
                    }

                    listObjs.Add(tabInfo);
                }
            }
        }

        /// <summary>
        /// Social interaction in which the actor tries to bind the doll to the target sim. On
        /// success the doll's bound id becomes the target's; on failure liking drops and the actor
        /// gets a buff.
        /// </summary>
        private sealed class BindSim : SocialInteraction
        {
            /// <summary>
            /// Failure percentage. RandomChance(ChanceOfFailure) returning true means the bind
            /// fails, so the default of 20 gives about an 80% chance of success.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  % chance of failure to bind voodoo doll to a sim.")]
            private static int kChanceOfFailure = 20;

            /// <summary>
            /// Added to liking on a failed bind; negative values lower it.
            /// </summary>
            [Tunable]
            [TunableComment("Range: -100 to 0  Description:  LTR loss for failure to Bind a Sim.")]
            private static float kLTRLoss = -20f;

            public static readonly SocialInteractionDefinition<BindSim> Singleton = new BindSim.Definition();

            /// <summary>
            /// Doll being bound, assigned by Bind before this interaction is queued.
            /// </summary>
            public VoodooDoll mDoll;

            /// <summary>
            /// Watches an NPC bound sim leaving the lot. It is set only after a successful bind on
            /// an NPC.
            /// </summary>
            private EventListener mLeftLotListener;

            public static int ChanceOfFailure
            {
                get
                {
                    return kChanceOfFailure;
                }
            }

            /// <summary>
            /// Fires when the watched sim leaves the lot. It removes the listener once and notifies
            /// the actor. It clears the binding only if the doll is still bound to this target, so
            /// a later rebind to someone else is kept.
            /// </summary>
            private ListenerAction BoundSimLeftLot(Event e)
            {
                if (mLeftLotListener != null)
                {
                    EventTracker.RemoveListener(mLeftLotListener);

                    mLeftLotListener = null;

                    VoodooDoll.ShowTNS("BoundSimLeftLotTNS", Actor, Target);
                }

                if (mDoll != null && Target != null && mDoll.BoundSimId == Target.SimDescription.SimDescriptionId)
                {
                    mDoll.BoundSimId = 0;
                }

                return ListenerAction.Remove;
            }

            /// <summary>
            /// Checks that the doll, its owner and the target are valid and that the doll is not
            /// already bound to this target. It then starts the social pair, plays the doll
            /// animation with both sims, rolls for success and applies the outcome.
            /// </summary>
            protected override bool Run()
            {
                if (Actor == null || Target == null || mDoll == null)
                {
                    return false;
                }

                if (mDoll.mDollOwner == null)
                {
                    return false;
                }

                if (mDoll.BoundSimId == Target.SimDescription.SimDescriptionId)
                {
                    return false;
                }

                // Starts the target's half of the social using a B-side definition named after
                // this interaction. If the target cannot join, binding is abandoned.
                if (!BeginSocialInteraction(new BindSimsSocialInteractionB.BindSimsSocialInteractionBDefinition(GetInteractionName()), true, true))
                {
                    return false;
                }

                StandardEntry();

                BeginCommodityUpdates();

                // x is the actor and y the target, and the doll is attached as the state machine's
                // voodoodoll actor below.
                EnterStateMachine("voodoodoll_store", "Enter", "x", "y");

                SetActor("voodoodoll", mDoll);

                if (!RandomUtil.RandomChance(ChanceOfFailure))
                {
                    AnimateJoinSims("Bind Succeeded");

                    // The bound id is written only after the success animation.
                    mDoll.BoundSimId = Target.SimDescription.SimDescriptionId;

                    VoodooDoll.ShowTNS("BindSuccessTNS", Actor, Target);

                    // Only NPC targets get the left-lot listener, so for them leaving the lot
                    // undoes the binding.
                    if (Target.IsNPC)
                    {
                        mLeftLotListener = EventTracker.AddListener(EventTypeId.kSimLeftLot, BoundSimLeftLot, mDoll.GetBoundSim());
                    }
                }
                else
                {
                    AnimateJoinSims("Bind Failed");

                    Relationship relationship = Relationship.Get(Actor, Target, true);

                    if (relationship != null)
                    {
                        // LTR values before and after the liking change feed the social feedback,
                        // so both sims see any relationship level change.
                        LongTermRelationshipTypes startingRelation = relationship.LTR.CurrentLTR;

                        relationship.LTR.UpdateLiking(kLTRLoss);

                        LongTermRelationshipTypes endingRelation = relationship.LTR.CurrentLTR;

                        SocialComponent.SetSocialFeedback(CommodityTypes.Insulting, Actor, false, 0, startingRelation, endingRelation);
                        SocialComponent.SetSocialFeedback(CommodityTypes.Insulting, Target, false, 0, startingRelation, endingRelation);
                    }

                    // A failed bind also gives the actor the same PottyTrained buff that WetPants
                    // gives to a bound sim.
                    Actor.BuffManager.AddElement(BuffNames.PottyTrained, Origin.None);
                }

                AnimateJoinSims("Exit");

                Actor.LookAtManager.EnableLookAts();

                // Detaches the doll from any slot the animation attached it to once the exit state
                // has played.
                Slots.DetachFromSlot(mDoll.ObjectId);

                EndCommodityUpdates(true);

                StandardExit();

                return true;
            }

            /// <summary>
            /// Target-side half of BindSim, so the target can take part in the social.
            /// </summary>
            [DoesntRequireTuning]
            private sealed class BindSimsSocialInteractionB : SocialInteractionB, IAllowedWithSocializationDisabled
            {
                [DoesntRequireTuning]
                public sealed class BindSimsSocialInteractionBDefinition : SocialInteractionB.Definition, IZombieAllowedDefinition, IAllowedWithSocializationDisabled
                {
                    /// <summary>
                    /// Named constructor used by BindSim.Run so the target's side carries the same
                    /// interaction name.
                    /// </summary>
                    public BindSimsSocialInteractionBDefinition(string name)
                        : base((string)null, name, false)
                    {
                    }

                    public BindSimsSocialInteractionBDefinition()
                    {
                    }

                    /// <summary>
                    /// Builds and initializes a BindSimsSocialInteractionB from the given
                    /// parameters.
                    /// </summary>
                    protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                    {
                        InteractionInstance instance = new BindSimsSocialInteractionB();

                        instance.Init(ref parameters);

                        return instance;
                    }
                }
            }

            [DoesntRequireTuning]
            private sealed class Definition : SocialInteractionDefinition<BindSim>
            {
                /// <summary>
                /// Allows the bind only between two different sims, with a teen-or-older human
                /// actor, on the same lot, and with neither sim swimming. The off-lot case sets its
                /// own tooltip.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor == target || !actor.IsHuman || !actor.SimDescription.TeenOrAbove)
                    {
                        return false;
                    }

                    if (actor.LotCurrent != target.LotCurrent)
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return VoodooDoll.LocalizeString("BoundSimOffLot");
                        };

                        return false;
                    }

                    if (VoodooDoll.SwimmingTest(actor, target, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return VoodooDoll.LocalizeString("Bind");
                }
            }
        }

        /// <summary>
        /// Shared flow for every doll effect. Subclasses supply the animation state, the
        /// localization root for the success message, the success roll and the effect itself.
        /// RunFromInventory holds the common routing, synchronization, animation and notification
        /// steps.
        /// </summary>
        public abstract class VoodooDollInteraction : Interaction<Sim, VoodooDoll>, IIgnoreLonerRestrictionsInteraction
        {
            // Overrides

            protected abstract string VoodooAnimation
            {
                get;
            }

            protected abstract void ApplyVoodooEffect();

            protected abstract bool DecideVoodooSuccessOrFailure();

            /// <summary>
            /// Used to build the success message key. For example, a RootName of "Curse" gives
            /// "SuccessTNS_Curse".
            /// </summary>
            protected abstract string RootName
            {
                get;
            }

            // Variables

            private bool mVoodooSuccess = true;


            // Methods

            public VoodooDoll Doll
            {
                get
                {
                    return Target;
                }
            }

            /// <summary>
            /// Resolved through the doll on every access, so it reflects the binding at that
            /// moment.
            /// </summary>
            public Sim TargetSim
            {
                get
                {
                    return Doll.GetBoundSim();
                }
            }

            /// <summary>
            /// Result of DecideVoodooSuccessOrFailure. It is true until the roll is made and is
            /// read by subclasses during the animation and the effect.
            /// </summary>
            public bool VoodooSucceeded
            {
                get
                {
                    return mVoodooSuccess;
                }
            }

            /// <summary>
            /// Hook called after the state machine actors are set and before the effect animation
            /// plays. TransformSim uses it to register animation event handlers.
            /// </summary>
            protected virtual void SetupAnimation(StateMachineClient smc)
            {

            }


            /// <summary>
            /// Marks the actor as owner and queues a linked BeTargetOfVoodooDoll at the front of
            /// the bound sim's queue. It then routes, synchronizes, rolls for success, plays the
            /// animation, applies the effect, parks the doll off the world and reports the result.
            /// Any routing or sync failure ends the linked interaction and returns false.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (Doll == null)
                {
                    return false;
                }

                if (TargetSim == null)
                {
                    return false;
                }

                Doll.mDollOwner = Actor;

                BeTargetOfVoodooDoll b = BeTargetOfVoodooDoll.Singleton.CreateInstance(Actor, TargetSim, TargetSim.InheritedPriority(), base.Autonomous, true) as BeTargetOfVoodooDoll;

                if (b == null)
                {
                    return false;
                }

                // Linking lets the bound sim's interaction wait on this one and end together with
                // it.
                LinkedInteractionInstance = b;

                // Both sims start from NotStarted so the Routed handshake below begins from a
                // known level.
                Actor.SynchronizationLevel = Sim.SyncLevel.NotStarted;
                TargetSim.SynchronizationLevel = Sim.SyncLevel.NotStarted;

                if (!TargetSim.InteractionQueue.AddNext(b))
                {
                    return false;
                }

                // The first route gets the caster near the bound sim before syncing. The second
                // route, after StartSync, closes in again because the bound sim may have moved
                // meanwhile.
                if (!Actor.RouteToDynamicObjectRadius(TargetSim, SimTargetRadius, null, new[]{Route.RouteOption.AvoidOtherSimsInRadius}))
                {
                    FinishLinkedInteraction(true);

                    return false;
                }

                if (!StartSync(true))
                {
                    FinishLinkedInteraction(true);

                    return false;
                }

                if (!Actor.RouteToDynamicObjectRadius(TargetSim, SimTargetRadius, null, new[]{Route.RouteOption.AvoidOtherSimsInRadius}))
                {
                    FinishLinkedInteraction(true);

                    return false;
                }

                Actor.RouteTurnToFace(TargetSim.Position);
                Actor.LoopIdle();

                // The caster reports Routed, then waits up to 60 for the bound sim, whose
                // BeTargetOfVoodooDoll also sets Routed after it starts.
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;

                if (!Actor.WaitForSynchronizationLevelWithSim(TargetSim, Sim.SyncLevel.Routed, 60f))
                {
                    FinishLinkedInteraction(true);

                    return false;
                }

                // A sim who entered a pool during the approach stops the cast before anything is
                // animated.
                if ((SimIsSwimming(Actor)) || (SimIsSwimming(TargetSim)))
                {
                    return false;
                }

                // The roll happens before the animation because subclasses such as CupidsArrow
                // choose their animation state from VoodooSucceeded.
                mVoodooSuccess = DecideVoodooSuccessOrFailure();

                StandardEntry();


                // The caster gains the ExpressOccult skill the first time they use the doll.
                if(!Actor.SkillManager.HasElement(SkillNames.ExpressOccult))
                {
                    Actor.SkillManager.AddElement(SkillNames.ExpressOccult);
                }

                BeginCommodityUpdates();

                // The actor is x, the bound sim is y and the doll is voodoodoll in the same state
                // machine.
                EnterStateMachine("voodoodoll_store", "Enter", "x");

                SetActor("voodoodoll", Doll);
                SetActorAndEnter("y", TargetSim, "Enter");

                SetupAnimation(mCurrentStateMachine);

                // VoodooAnimation is read here only once. CupidsArrow's getter registers its zap
                // handler as a side effect, so the read must follow the actor setup.
                AnimateJoinSims(VoodooAnimation);

                AnimateJoinSims("Exit");

                EndCommodityUpdates(true);

                // Ends the bound sim's linked interaction, which is waiting for this one to
                // finish, before the effect is applied.
                FinishLinkedInteraction(true);

                ApplyVoodooEffect();

                StandardExit();

                WaitForSyncComplete();

                Actor.ClearSynchronizationData();

                // Moves the doll to the parking point that DoInitialRouting recognizes, then
                // detaches it from the slot the animation used.
                Doll.SetPosition(-20000f, -20000f);

                Slots.DetachFromSlot(Doll.ObjectId);

                // Chooses the effect-specific success message or the common failure message, both
                // with the bound sim as parameter.
                if (mVoodooSuccess)
                {
                    ShowTNS("SuccessTNS_" + RootName, Actor, TargetSim);
                }
                else
                {
                    ShowTNS("FailureTNS", Actor, TargetSim);
                }

                return true;
            }
        }

        /// <summary>
        /// Effect that always succeeds. It raises liking between caster and bound sim, cleans the
        /// bound sim, removes several harmful buffs and the singed outfit, and marks the sim with
        /// the blessing buff.
        /// </summary>
        private sealed class Bless : VoodooDollInteraction
        {
            public static string sInteractionName = "Bless";

            /// <summary>
            /// Added to liking on a blessing; it is not tunable.
            /// </summary>
            private static float kLTRGain = 5f;

            public static readonly InteractionDefinition Singleton = new VoodooDoll.Bless.Definition();

            protected override string VoodooAnimation
            {
                get
                {
                    return "Bless";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override void ApplyVoodooEffect()
            {
                // Relationship

                Relationship relationship = Relationship.Get(Actor, TargetSim, true);

                if (relationship != null)
                {
                    LongTermRelationshipTypes startingRelation = relationship.LTR.CurrentLTR;

                    relationship.LTR.UpdateLiking(kLTRGain);

                    LongTermRelationshipTypes endingRelation = relationship.LTR.CurrentLTR;

                    SocialComponent.SetSocialFeedback(CommodityTypes.Chitchat, Actor, true, 0, startingRelation, endingRelation);
                    SocialComponent.SetSocialFeedback(CommodityTypes.Chitchat, TargetSim, true, 0, startingRelation, endingRelation);
                }

                // Clean

                if (TargetSim.Cleanable != null)
                {
                    TargetSim.Cleanable.ForceClean();
                }

                // Fix various effects by removing them

                TargetSim.BuffManager.RemoveElement(BuffNames.NoodlyArm);
                TargetSim.BuffManager.RemoveElement(BuffNames.Singed);

                // Also removes the buff whose numeric id is cast here.
                TargetSim.BuffManager.RemoveElement((BuffNames)344525470744996736uL);

                // A sim still in the singed outfit is forced back to everyday clothes, since the
                // Singed buff was just removed.
                if (TargetSim.CurrentOutfitCategory == OutfitCategories.Singed)
                {
                    TargetSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday, true);
                }

                // The rabies buffs are only removed when EP7 is installed and the bound sim is
                // human, the same condition under which Curse adds them.
                if (GameUtils.IsInstalled(ProductVersion.EP7) && TargetSim.SimDescription.IsHuman)
                {
                    TargetSim.BuffManager.RemoveElement(BuffNames.HasRabies);
                    TargetSim.BuffManager.RemoveElement(BuffNames.Rabid);
                }

                // Add BuffStore to prevent abuse.

                TargetSim.BuffManager.AddElement(kVoodooBlessingBuffStore, Origin.None);
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, Bless>
            {
                /// <summary>
                /// Needs a resolvable bound sim without the blessing buff, then the shared checks
                /// with bound sim and same-lot requirements.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null || target.GetBoundSim() == null)
                    {
                        return false;
                    }

                    if (target.GetBoundSim().BuffManager.HasElement(kVoodooBlessingBuffStore))
                    {
                        return false;
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Effect that always succeeds. With EP7 installed it gives a human bound sim rabies, and
        /// it marks the bound sim with the curse buff.
        /// </summary>
        private sealed class Curse : VoodooDollInteraction
        {
            public static string sInteractionName = "Curse";

            public static readonly InteractionDefinition Singleton = new Curse.Definition();

            protected override string VoodooAnimation
            {
                get
                {
                    return "Curse";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override void ApplyVoodooEffect()
            {
                if (GameUtils.IsInstalled(ProductVersion.EP7) && TargetSim.SimDescription.IsHuman)
                {
                    TargetSim.BuffManager.AddElement(BuffNames.HasRabies, Origin.None);
                }

                TargetSim.BuffManager.AddElement(kVoodooCurseBuffStore, Origin.None);
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, Curse>
            {
                /// <summary>
                /// Needs a resolvable bound sim without the curse buff, then the shared checks with
                /// bound sim and same-lot requirements.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null || target.GetBoundSim() == null)
                    {
                        return false;
                    }

                    if (target.GetBoundSim().BuffManager.HasElement(kVoodooCurseBuffStore))
                    {
                        return false;
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Love effect with a random outcome. On success the pair's liking rises, a kiss is queued
        /// and the bound sim becomes smitten. On failure the caster is zapped and singed and
        /// receives Cupid's Wrath, which blocks further use.
        /// </summary>
        public class CupidsArrow : VoodooDollInteraction, IOutfitChangeInteraction
        {
            public static string sInteractionName = "CupidsArrow";

            /// <summary>
            /// Used as the failure percentage: success is rolled as 100 minus this value, about 80%
            /// with the default.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  % chance of failure to bind voodoo doll to a sim.")]
            private static int kChanceOfFailure = 20;

            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  LTR gain for success of Cupid's Arrow")]
            private static float kLTRGain = 5f;

            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            public static readonly InteractionDefinition Singleton = new CupidsArrow.Definition();

            public static int ChanceOfFailure
            {
                get
                {
                    return kChanceOfFailure;
                }
            }

            /// <summary>
            /// Replacing the helper disposes the previous one first; assigning the same helper
            /// again does nothing.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper == value)
                    {
                        return;
                    }
                    if (this.mSwitchOutfitHelper != null)
                    {
                        this.mSwitchOutfitHelper.Dispose();
                    }
                    this.mSwitchOutfitHelper = value;
                }
            }

            protected override string VoodooAnimation
            {
                get
                {
                    // Depending on the outcome of the voodoo, change to a different idle animation.
                    if (VoodooSucceeded)
                    {
                        return "Cupid Succeeded";
                    }
                    else
                    {
                        // If the target Sim fails to become smitten, they get zapped. Handler below subscribes
                        // to the Zap on this animation.
                        base.AddOneShotScriptEventHandler(747u, new SacsEventHandler(this.EventHandlerZap));
                        return "Cupid Failed";
                    }
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            /// <summary>
            /// Zap reaction on failure: prepares the singed outfit, forces the caster into it,
            /// waiting for the outfit to be ready before changing, disposes the helper, then adds
            /// the Singed buff.
            /// </summary>
            protected virtual void EventHandlerZap(StateMachineClient sender, IEvent evt)
            {
                // Singe the caster.
                BuffSinged.SetupSingedOutfit(Actor);

                Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.Force, OutfitCategories.Singed);

                switchOutfitHelper.Start();
                switchOutfitHelper.Wait(true);
                switchOutfitHelper.ChangeOutfit();
                switchOutfitHelper.Dispose();

                // Add buff to reduce sim happiness for a few hours.

                Actor.BuffManager.AddElement(BuffNames.Singed, Origin.None);
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                // For example, with kChanceOfFailure at 20 this is RandomChance(80).
                return RandomUtil.RandomChance(100 - kChanceOfFailure);
            }

            /// <summary>
            /// On success, raises liking with chitchat and flirt feedback, queues a kiss and marks
            /// the bound sim as smitten. On failure the outcome depends on the caster: robots get
            /// one buff, vampires may die, and every failing caster gets Cupid's Wrath.
            /// </summary>
            protected override void ApplyVoodooEffect()
            {
                if (VoodooSucceeded)
                {
                    // Repairs Relationship if it had gone sour.
                    Relationship relationship = Relationship.Get(Actor, TargetSim, true);

                    LongTermRelationshipTypes startingRelation;

                    LongTermRelationshipTypes endingRelation;

                    if (relationship != null)
                    {
                        startingRelation = relationship.LTR.CurrentLTR;

                        relationship.LTR.UpdateLiking(kLTRGain);

                        endingRelation = relationship.LTR.CurrentLTR;

                        SocialComponent.SetSocialFeedback(CommodityTypes.Chitchat, Actor, true, 0, startingRelation, endingRelation);
                        SocialComponent.SetSocialFeedback(CommodityTypes.Flirt, TargetSim, true, 0, startingRelation, endingRelation);
                    }

                    // Builds a Kiss social between the pair and adds it next in the caster's queue
                    // with MustRun set.
                    SocialInteractionA.Definition interaction = new SocialInteractionA.Definition("Kiss", new string[0], null, false);

                    InteractionInstance newInteraction = interaction.CreateInstance(TargetSim, Actor, TargetSim.InheritedPriority(), false, false);

                    if (newInteraction != null)
                    {
                        newInteraction.MustRun = true;
                        if (Actor.InteractionQueue.AddNext(newInteraction))
                        {
                            // First-kiss records are written only when the kiss was actually
                            // queued, and only for a sim who has not had one; each records the
                            // other sim.
                            if (!TargetSim.SimDescription.HadFirstKiss)
                            {
                                TargetSim.BuffManager.AddElement(BuffNames.Buff_FirstKiss, Origin.None);
                                TargetSim.SimDescription.SetFirstKiss(Actor.SimDescription);
                            }

                            if (!Actor.SimDescription.HadFirstKiss)
                            {
                                Actor.BuffManager.AddElement(BuffNames.Buff_FirstKiss, Origin.None);
                                Actor.SimDescription.SetFirstKiss(TargetSim.SimDescription);

                            }
                        }
                    }

                    TargetSim.BuffManager.AddElement(kSmittenBuffStore, Origin.None);
                }
                else
                {
                    // Nobody gets smittened.

                    if (Actor.SimDescription.IsRobot)
                    {
                        // A robot caster gets the buff and origin with the numeric ids cast here.
                        Actor.BuffManager.AddElement((BuffNames)7794043399538597776uL, (Origin)7794042300026970016uL);
                    }
                    else if (Actor.BuffManager.HasElement(BuffNames.Vampire) || Actor.TraitManager.HasElement(TraitNames.Vampire))
                    {
                        if (RandomUtil.RandomChance(50f))
                        {
                            Actor.Kill(SimDescription.DeathType.Electrocution);
                        }
                    }

                    // Put Cupids Wrath on the caster.

                    Doll.SetPosition(Vector3.OutOfWorld);
                    Actor.BuffManager.AddElement(kCupidsWrathBuffStore, Origin.None);
                }
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, CupidsArrow>
            {
                /// <summary>
                /// Refuses targets that are relatives or household members unless the relationship
                /// is one of the four hostile LTR states. It also refuses already smitten targets
                /// and casters with Cupid's Wrath, then applies the shared checks.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null || target.GetBoundSim() == null)
                    {
                        return false;
                    }

                    Sim targetSim = target.GetBoundSim();

                    // If this lookup returns no relationship, badRelation stays false, so a
                    // related sim with no relationship record is refused.
                    Relationship relationship = Relationship.Get(actor, targetSim, false);

                    bool badRelation = false;

                    if (relationship != null)
                    {
                        badRelation = relationship.LTR.CurrentLTR == LongTermRelationshipTypes.ArchEnemy ||
                                      relationship.LTR.CurrentLTR == LongTermRelationshipTypes.BlackCat ||
                                      relationship.LTR.CurrentLTR == LongTermRelationshipTypes.FiredUp ||
                                      relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Enemy
                                      ;
                    }

                    // Can't do on parents/siblings etc, unless your LTR is really bad.
                    if (actor.IsRelatedOrSameHousehold(targetSim) && !badRelation)
                    {
                        return false;
                    }

                    // If the victim is smittened, victim cannot be hit.
                    if (targetSim.BuffManager.HasElement(kSmittenBuffStore))
                    {
                        return false;
                    }

                    // If the caster has cursed himself, caster cannot cast.
                    if (actor.BuffManager.HasElement(kCupidsWrathBuffStore))
                    {
                        return false;
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Effect that always succeeds: the bound sim gets the PottyTrained buff and their bladder
        /// motive is set to -100.
        /// </summary>
        private sealed class WetPants : VoodooDollInteraction
        {
            public static string sInteractionName = "WetPants";

            public static readonly InteractionDefinition Singleton = new WetPants.Definition();

            protected override string VoodooAnimation
            {
                get
                {
                    return "Wet Pants";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override void ApplyVoodooEffect()
            {
                VoodooDoll target = Target;

                Sim boundSim = target.GetBoundSim();

                boundSim.BuffManager.AddElement(BuffNames.PottyTrained, Origin.None);

                boundSim.Motives.SetValue(CommodityKind.Bladder, -100);
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, WetPants>
            {
                /// <summary>
                /// Excludes mummies, sims with the BloodSucker trait and sims already carrying
                /// PottyTrained, then applies the shared checks.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim boundSim = target.GetBoundSim();

                    if (target == null || boundSim == null || boundSim.SimDescription.IsMummy)
                    {
                        return false;
                    }

                    if (boundSim.HasTrait(TraitNames.BloodSucker) || boundSim.BuffManager.HasElement(BuffNames.PottyTrained))
                    {
                        return false;
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Effect that always succeeds and gives the bound sim the Hotfoots buff. Its test is only
        /// the shared check.
        /// </summary>
        private sealed class HotFoot : VoodooDollInteraction
        {
            public static string sInteractionName = "HotFoot";

            public static readonly InteractionDefinition Singleton = new HotFoot.Definition();

            protected override string VoodooAnimation
            {
                get
                {
                    return "Hotfoot";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            protected override void ApplyVoodooEffect()
            {
                TargetSim.BuffManager.AddElement(kHotfootsBuffStore, Origin.None);
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, HotFoot>
            {
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Both name overloads return the same localized name, whichever way the game asks.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(sInteractionName);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Effect that always succeeds and gives the bound sim the Poked and Prodded buff. Its test
        /// blocks a repeat while that buff is present.
        /// </summary>
        private sealed class PinsAndNeedles : VoodooDollInteraction
        {
            public static string sInteractionName = "PinsAndNeedles";

            public static readonly InteractionDefinition Singleton = new PinsAndNeedles.Definition();

            protected override string VoodooAnimation
            {
                get
                {
                    return "Pins And Needles";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            protected override void ApplyVoodooEffect()
            {
                TargetSim.BuffManager.AddElement(kPokedAndProddedBuffStore, Origin.None);
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, PinsAndNeedles>
            {
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target == null || target.GetBoundSim() == null)
                    {
                        return false;
                    }

                    if (target.GetBoundSim().BuffManager.HasElement(kPokedAndProddedBuffStore))
                    {
                        return false;
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(PinsAndNeedles.sInteractionName);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }
            }
        }

        /// <summary>
        /// Occult transformation effect for a bound fairy or werewolf. CreateInstance records which
        /// occult types the bound sim has. A fairy gets a flight effect while hidden, and a
        /// werewolf is toggled between forms either on an animation event or, if that did not run,
        /// in ApplyVoodooEffect.
        /// </summary>
        private sealed class TransformSim : VoodooDollInteraction
        {
            public static string sInteractionName = "TransformSim";

            public static readonly InteractionDefinition Singleton = new Definition();

            // Variables

            private OccultFairy mFairy;

            /// <summary>
            /// Werewolf occult of the bound sim, or null. It is set in CreateInstance.
            /// </summary>
            private OccultWerewolf mWerewolf;

            /// <summary>
            /// Flight effect shown while a fairy bound sim is hidden; it is stopped and disposed in
            /// OnShowActor.
            /// </summary>
            private VisualEffect mVfxFairyHandle;

            /// <summary>
            /// Set by OnTransform so ApplyVoodooEffect does not toggle the werewolf form a second
            /// time.
            /// </summary>
            private bool mTransformed;


            // overrides

            protected override void SetupAnimation(StateMachineClient smc)
            {
                // Registers one-shot animation event handlers: the hide and show pair for a fairy,
                // and the transform handler for a werewolf. A sim with both types gets all three.
                if (mFairy != null)
                {  
                    AddOneShotScriptEventHandler(101u, OnHideActor);

                    AddOneShotScriptEventHandler(102u, OnShowActor);
                }

                if (mWerewolf != null)
                {
                    AddOneShotScriptEventHandler(103u, OnTransform);
                }
            }

            /// <summary>
            /// The fairy animation wins whenever the sim is a fairy. If the sim is also a werewolf
            /// and the transform event never fires in that state, mTransformed stays false and
            /// ApplyVoodooEffect performs the werewolf change.
            /// </summary>
            protected override string VoodooAnimation
            {
                get
                {
                    if (mFairy != null)
                    {
                        return "Fairy Transform";
                    }

                    // Assume mWerewolf isn't null, it's the only other option
                    return "Werewolf Transform";
                }
            }

            protected override string RootName
            {
                get
                {
                    return sInteractionName;
                }
            }

            /// <summary>
            /// Fallback werewolf toggle that runs only when OnTransform did not. It skips sims with
            /// LycanTrained.
            /// </summary>
            protected override void ApplyVoodooEffect()
            {

                if (!mTransformed && mWerewolf != null && !Target.GetBoundSim().BuffManager.HasElement(BuffNames.LycanTrained))
                {
                    Sim boundSim = Target.GetBoundSim();

                    // Goose them.
                    if (boundSim.BuffManager.HasElement(BuffNames.OccultWerewolfSecondStageOfTransformation))
                    {
                        OccultWerewolf.ForceHumanformation(Target.GetBoundSim());
                    }
                    else
                    {
                        OccultWerewolf.ForceTransformation(Target.GetBoundSim());
                    }
                }
            }

            protected override bool DecideVoodooSuccessOrFailure()
            {
                return true;
            }

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return RunFromInventory();
                }

                return false;
            }

            /// <summary>
            /// Places the fairy flight effect at the bound sim's Spine2 joint. The effect is tinted
            /// with the wing colour, and the dark variant is used when the colour is in the
            /// subtractive range. The sim is then made fully invisible until OnShowActor.
            /// </summary>
            private void OnHideActor(StateMachineClient smc, IEvent evt)
            {
                Sim boundSim = Target.GetBoundSim();

                if (boundSim != null)
                {
                    Slot spineSlot = Sim.FXJoints.Spine2;

                    Vector3 spineSlotPos = boundSim.GetPositionOfSlot(spineSlot);
                    Vector3 spineSlotForward = boundSim.GetForwardOfSlot(spineSlot);
                    Vector3 spineSlotUp = boundSim.GetUpOfSlot(spineSlot);

                    OccultFairy fairy = boundSim.OccultManager.GetOccultType(Sims3.UI.Hud.OccultTypes.Fairy) as OccultFairy;

                    if (fairy != null)
                    {
                        Vector3 thisVector = fairy.GetWingFxColor();

                        //Allow Dark Fairies to be more than stupid gold balls
                        if (fairy.IsColorInSubtractiveRange())
                        {
                            mVfxFairyHandle = VisualEffect.Create("ep7FairyFlightVoodooDrk_main");
                        }
                        else
                        {
                            mVfxFairyHandle = VisualEffect.Create("ep7FairyFlightVoodoo_main");
                        }

                        mVfxFairyHandle.SetEffectColorScale(thisVector);
                    }
                    else
                    {
                        mVfxFairyHandle = VisualEffect.Create("ep7FairyFlightVoodoo_main");
                    }
                    mVfxFairyHandle.SetPosAndOrient(spineSlotPos, spineSlotForward, spineSlotUp);
                    mVfxFairyHandle.Start();

                    boundSim.SetOpacity(0f, 0f);
                }
            }

            /// <summary>
            /// Ends the flight effect, if any, and fades the bound sim back in.
            /// </summary>
            private void OnShowActor(StateMachineClient smc, IEvent evt)
            {
                if (mVfxFairyHandle != null)
                {
                    mVfxFairyHandle.Stop(VisualEffect.TransitionType.HardTransition);
                    mVfxFairyHandle.Dispose();
                    mVfxFairyHandle = null;
                }

                Sim boundSim = Target.GetBoundSim();

                if (boundSim != null)
                {
                    boundSim.FadeIn();
                }
            }

            /// <summary>
            /// Animation event handler for the werewolf change. It sets mTransformed first, so even
            /// a LycanTrained sim, which is skipped here, is not retried in ApplyVoodooEffect.
            /// </summary>
            private void OnTransform(StateMachineClient smc, IEvent evt)
            {
                mTransformed = true;
                if (mWerewolf != null && !Target.GetBoundSim().BuffManager.HasElement(BuffNames.LycanTrained))
                {
                    Sim boundSim = Target.GetBoundSim();

	                // Goose them.
                    if (boundSim.BuffManager.HasElement(BuffNames.OccultWerewolfSecondStageOfTransformation))
                    {
                        OccultWerewolf.ForceHumanformation(Target.GetBoundSim());
                    }
                    else
                    {
                        OccultWerewolf.ForceTransformation(Target.GetBoundSim());
                    }
                }
            }

            /// <summary>
            /// For a fairy bound sim, clears the fairy true-form effects and fades the caster in
            /// before the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mFairy != null)
                {
                    mFairy.CleanupFairyTrueFormFx();

                    Actor.FadeIn();
                }

                base.Cleanup();
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, TransformSim>
            {
                /// <summary>
                /// Requires EP7 and a bound sim with a fairy or werewolf occult. A werewolf must
                /// also pass the game's own transformation test in the direction it would go. A
                /// fairy-only sim skips that test. The shared checks come last.
                /// </summary>
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!GameUtils.IsInstalled(ProductVersion.EP7))
                    {
                        return false;
                    }

                    Sim boundSim = target.GetBoundSim();

                    if (target == null || boundSim == null)
                    {
                        return false;
                    }

                    OccultManager om = boundSim.SimDescription.OccultManager;

                    if (om == null)
                    {
                        return false;
                    }

                    OccultFairy fairy = om.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                    OccultWerewolf werewolf = om.GetOccultType(OccultTypes.Werewolf) as OccultWerewolf;

                    if (werewolf == null && fairy == null)
                    {
                        return false;
                    }

                    if (werewolf != null)
                    {
                        bool forceWerewolf = false;

                        if (boundSim.BuffManager.HasElement(BuffNames.OccultWerewolfSecondStageOfTransformation))
                        {
                            OccultWerewolf.TransformationToHuman.Definition wToH = OccultWerewolf.TransformationToHuman.Singleton as OccultWerewolf.TransformationToHuman.Definition;

                            if (wToH != null)
                            {
                                forceWerewolf = wToH.PublicTest(boundSim, boundSim, isAutonomous, ref greyedOutTooltipCallback);
                            }
                        }
                        else
                        {
                            OccultWerewolf.TransformationToWerewolf.Definition hToW = OccultWerewolf.TransformationToWerewolf.Singleton as OccultWerewolf.TransformationToWerewolf.Definition;

                            if (hToW != null)
                            {
                                forceWerewolf = hToW.PublicTest(boundSim, boundSim, isAutonomous, ref greyedOutTooltipCallback);
                            }
                        }

                        if (!forceWerewolf)
                        {
                            return false;
                        }
                    }

                    return SharedTest(actor, target, true, true, ref greyedOutTooltipCallback);
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(sInteractionName);
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString(sInteractionName);
                }

                /// <summary>
                /// Fills mFairy and mWerewolf from the bound sim when the instance is created, so
                /// the animation choice and event handlers see them.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    TransformSim transformSim = base.CreateInstance(ref parameters) as TransformSim;

                    OccultManager om = transformSim.Target.GetBoundSim().SimDescription.OccultManager;

                    if (om != null)
                    {
                        transformSim.mFairy = om.GetOccultType(OccultTypes.Fairy) as OccultFairy;
                        transformSim.mWerewolf = om.GetOccultType(OccultTypes.Werewolf) as OccultWerewolf;
                    }

                    return transformSim;
                }
            }
        }

        /// <summary>
        /// Picks the doll up into the actor's inventory using DoInitialRouting and nothing else.
        /// </summary>
        private class PickUp : Interaction<Sim, VoodooDoll>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (DoInitialRouting(Actor, Target))
                {
                    return true;
                }

                return false;
            }

            protected override bool RunFromInventory()
            {
                // From inventory, DoInitialRouting finds the doll already carried and only records
                // the owner.
                return Run();
            }

            /// <summary>
            /// Swipe reaction: fades the doll out and, if the inventory accepts it, records the
            /// actor as owner and clears exit reasons.
            /// </summary>
            protected virtual void EventHandlerSwipe(StateMachineClient sender, IEvent evt)
            {
                Target.FadeOut(false, false);

                if (Actor.Inventory.TryToAdd(Target))
                {
                    Target.mDollOwner = Actor;

                    Actor.ClearExitReasons();
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, PickUp>
            {
                protected override bool Test(Sim actor, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only humans older than children may pick the doll up.
                    if (!actor.IsHuman || actor.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString("PickUp");
                }
            }
        }

        /// <summary>
        /// Takes the doll out of inventory and puts it on a nearby table in the same room, or on
        /// the floor when that fails.
        /// </summary>
        private class PutDown : Interaction<Sim, VoodooDoll>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private SocialJigTwoPerson mJig;

            /// <summary>
            /// Nothing happens when started on a doll in the world; the work is done from
            /// inventory.
            /// </summary>
            protected override bool Run()
            {
                return true;
            }

            /// <summary>
            /// Tries a table surface first. If the actor has a Default exit reason it stops there,
            /// otherwise it falls back to the floor. After either placement the doll re-enters its
            /// idle floor state.
            /// </summary>
            protected override bool RunFromInventory()
            {
                GetSelectedObject();

                VoodooDoll voodooDoll = Target as VoodooDoll;

                if (TryToPlaceOnSurface())
                {
                    voodooDoll.EnterIdleAnimation();

                    return true;
                }
                else if (Actor.HasExitReason(ExitReason.Default))
                {
                    return false;
                }
                else if (TryToPlaceOnGround())
                {
                    voodooDoll.EnterIdleAnimation();

                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Destroys the temporary jig made by TryToPlaceOnGround.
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

            /// <summary>
            /// Routes the actor to the jig's A position; TryToPlaceOnGround must create mJig before
            /// this runs.
            /// </summary>
            protected virtual bool DoRouteToPutDown()
            {
                return Actor.DoRoute(mJig.RouteToJigA(Actor));
            }

            /// <summary>
            /// Finds the nearest table in the actor's room and its nearest empty slot, routes to it
            /// and refuses a surface in use. It then marks the surface in use, plays the swipe,
            /// parents the doll to the slot and forces it out of the inventory. Finally it unhides
            /// and fades the doll in and frees the surface.
            /// </summary>
            protected bool TryToPlaceOnSurface()
            {
                ISurface dest = GlobalFunctions.FindNearestSurfaceOfType(Actor, SurfaceType.Tables, Target as GameObject);

                if ((dest == null) || (dest.RoomId != Actor.RoomId))
                {
                    return false;
                }

                SurfaceSlot slot = null;

                slot = dest.Surface.GetNearestEmptySurfaceSlot(SurfaceType.Tables, Actor, false, Target as GameObject);

                if (slot == null || !slot.RouteToSurfaceSlot(Actor, dest, false) || dest.InUse)
                {
                    return false;
                }

                dest.AddToUseList(Actor);

                dest.Surface.TriggerSlotUsed(slot, Target as GameObject, SurfaceAddOn.Action.AddObjectToSlot);

                Actor.Inventory.SetInUse(Target as GameObject);

                VoodooDoll.PlaySwipeAnim(Actor, Target);

                if (!Target.ParentToSlot(dest, slot.ContainmentSlot))
                {
                    return false;
                }

                Actor.Inventory.RemoveByForce(Target as GameObject);

                ((GameObject)Target).SetHiddenFlags(HiddenFlags.Nothing);
                Target.FadeIn(false);
                dest.RemoveFromUseList(Actor);

                return true;
            }

            /// <summary>
            /// Uses an invisible two-person jig to find a free floor spot near the actor and routes
            /// to its A side. The doll is moved from the inventory to the jig's SimB slot and
            /// turned.
            /// </summary>
            private bool TryToPlaceOnGround()
            {
                Vector3 pos = Actor.Position;
                Vector3 forward = Actor.ForwardVector;

                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigBabyToddler") as SocialJigTwoPerson;

                mJig.RegisterParticipants(Actor, null);

                mJig.SetOpacity(0f, 0f);
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref pos, ref forward))
                {
                    StandardExit(false, false);

                    return false;
                }

                mJig.SetPosition(pos);
                mJig.SetForward(forward);

                mJig.AddToWorld();

                if (!DoRouteToPutDown())
                {
                    StandardExit(false, false);

                    return false;
                }

                VoodooDoll.PlaySwipeAnim(Actor, Target);

                Actor.Inventory.RemoveByForce(Target as GameObject);

                Target.UnParent();
                Target.SetPosition(mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));

                // Rotates the facing by π/2 radians about the vertical axis, a quarter turn from
                // the jig's forward.
                forward = Quaternion.MakeFromEulerAngles(0f, 1.57079637f, 0f).ToMatrix().TransformVector(forward);

                Target.SetForward(forward);

                Target.AddToWorld();

                Target.FadeIn(false);

                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, VoodooDoll, PutDown>
            {
                protected override bool Test(Sim a, VoodooDoll target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if(target == null)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, VoodooDoll target, InteractionObjectPair iop)
                {
                    return LocalizeString("PutDown");
                }
            }
        }

        /// <summary>
        /// Bound sim's half of a cast. It joins the sync, reports Routed, waits up to 60 for the
        /// caster, and then holds until the caster's interaction finishes before exiting.
        /// </summary>
        private sealed class BeTargetOfVoodooDoll : Interaction<Sim, Sim>, IIgnoreLonerRestrictionsInteraction
        {
            public static readonly InteractionDefinition Singleton = new BeTargetOfVoodooDoll.Definition();

            protected override bool Run()
            {
                // false makes this sim the non-master side of the sync started by
                // VoodooDollInteraction.
                if (!StartSync(false))
                {
                    return false;
                }

                Actor.LoopIdle();
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;

                if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, 60))
                {
                    FinishLinkedInteraction(false);

                    return false;
                }

                StandardEntry(false);

                BeginCommodityUpdates();

                // Holds here until the caster's interaction finishes the link, so the bound sim
                // stays put through the whole animation.
                WaitForMasterInteractionToFinish();

                FinishLinkedInteraction(false);

                EndCommodityUpdates(true);

                StandardExit(false, false);

                WaitForSyncComplete();

                return true;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }


            private sealed class Definition : InteractionDefinition<Sim, Sim, BeTargetOfVoodooDoll>, IZombieAllowedDefinition
            {
                /// <summary>
                /// Both sims must be human; the zombie-allowed marker lets zombie sims take part.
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
                    return LocalizeString("BeTargetOfVoodooDoll");
                }
            }
        }
        #endregion

        #region Voodoo Curse

        /// <summary>
        /// Buff class that watches each sim holding it for wake-ups. At every wake-up while the
        /// buff lasts, it gives that sim FreshlyLaundered and removes HauntingClothesBuff.
        /// </summary>
        public class VoodooCurseBuffStore : Sims3.Gameplay.ActorSystems.Buff
        {
            /// <summary>
            /// Keyed by sim so each sim holding the buff has its own listener, and removal drops
            /// only that sim's.
            /// </summary>
            private Dictionary<Sim, EventListener> mWokeUpListeners = new Dictionary<Sim, EventListener>();

            public VoodooCurseBuffStore(BuffData info)
                : base(info)
            {

            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Starts one wake-up listener filtered to this sim when the buff is added.
                mWokeUpListeners[bm.Actor] = EventTracker.AddListener(EventTypeId.kSimWokeUp, OnSimWokeUp, bm.Actor);
            }

            /// <summary>
            /// Stops and forgets the listener for this sim, if one was recorded.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                EventListener listener;

                if (mWokeUpListeners.TryGetValue(bm.Actor, out listener))
                {
                    EventTracker.RemoveListener(listener);
                    mWokeUpListeners.Remove(bm.Actor);
                }
            }

            /// <summary>
            /// Returns Keep so the listener keeps firing on later wake-ups until OnRemoval removes
            /// it.
            /// </summary>
            private ListenerAction OnSimWokeUp(Event e)
            {
                WokeUpEvent wue = e as WokeUpEvent;

                if (wue != null)
                {
                    Sim sim = wue.Actor as Sim;

                    if (sim != null)
                    {
                        sim.BuffManager.AddElement(BuffNames.FreshlyLaundered, Origin.None);

                        if (sim.BuffManager.HasElement(BuffNames.HauntingClothesBuff))
                        {
                            sim.BuffManager.RemoveElement(BuffNames.HauntingClothesBuff);
                        }
                    }
                }

                return ListenerAction.Keep;
            }
        }

        #endregion
    }
}
