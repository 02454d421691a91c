/*
 * Three interactions nested in BabyDragon. Haunting summons a ghost for a black dragon.
 * DeathFlower plays the dragon's summon animation at a spot in front of the sim. GhostHaunt makes
 * a ghost haunt an object. In Haunting, mJig is shared state: RouteToSummonPosition creates it and
 * sends the actor to its A slot. When animation event 202 fires, OnAnimationEvent reads the jig's
 * B slot for the lightning and the ghost. SpawnGhost destroys the jig after copying that slot's
 * position. The ghost is built into an out-of-world urnstone, spawned, and queued to haunt the
 * nearest hauntable object on the lot, or to run its own Haunt solo interaction. Cleanup destroys
 * any jig that is still left.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, INotHauntable, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory
    {
        private sealed partial class Haunting : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// One shared definition object from which Haunting instances are created.
            /// </summary>
            public static readonly InteractionDefinition Singleton=new Definition();

            public new class Definition : InteractionDefinition<Sim, BabyDragon, Haunting>
            {
                /// <summary>
                /// The checks run in order and stop at the first failure. The dragon must be black.
                /// If something holds it, the holder must be a sim and that sim must be the actor.
                /// CanInteractWithDragon may set its own tooltip. Last comes the ghost cap, which
                /// is the only check here that sets a tooltip.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != DragonType.Black)
                    {
                        return false;
                    }
                    else if (target.Parent != null && !(target.Parent is Sim))
                    {
                        return false;
                    }
                    else if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    else if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    else if(GhostsInWorld(true) >= kGhostMaxGhostsInWorld)
                    {
                        // Only visible non-playable ghosts count toward the cap. So if the cap is
                        // 3 and three such ghosts are already visible, the interaction is greyed
                        // out.
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("TooManyGhostsInWorld"));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    // The dragon's name is passed into the localized string, so the menu entry
                    // names this particular dragon.
                    return LocalizeString("Haunting", target.mName);
                }
            }

            /// <summary>
            /// Event 201 starts the first summon effect and keeps its handle in mInitialFXHandle.
            /// Event 202 stops that effect, starts the haunt effect, and, when a jig exists, fires
            /// lightning at slot B and spawns the ghost there.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 201:
                        Target.StartDragonVFX(ref Target.mInitialFXHandle, "store_babyDragon_summonB");
                        break;
                    case 202:
                        {
                            Target.StopVFX(ref Target.mInitialFXHandle);
                            Target.StartDragonVFX(ref Target.mCastSpellFXHandle, "store_babyDragon_haunt");
                            // With no jig there is no spot for the summon, so only the dragon's
                            // own effects play and no ghost is spawned.
                            if (mJig == null)
                            {
                                break;
                            }
                            VisualEffect lightningFX = VisualEffect.Create("store_babydragon_dlightning");
                            lightningFX.SetPosAndOrient(mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB), mJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB), mJig.GetUpOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
                            lightningFX.Start(VisualEffect.TransitionType.SoftTransition, false);
                            // The effect destroys itself when it finishes, so no handle is kept
                            // for it.
                            lightningFX.SetAutoDestroy(true);
                            SpawnGhost();
                        }
                        break;
                }
            }

            /// <summary>
            /// Returns null when there is no jig or when the urnstone fails to spawn its ghost;
            /// otherwise it returns the ghost that was spawned.
            /// </summary>
            private Sim SpawnGhost()
            {
                if (mJig == null)
                {
                    return null;
                }

                Sim ghost = null;
                Urnstone um = null;

                // pick a hood to make more variable ghost populations
                WorldName[] hoods = new WorldName[] { WorldName.BelladonnaCove, WorldName.ForgottenHollow, WorldName.GreenValleyLake, WorldName.MooseHeadPond, WorldName.RiverviewHarbor };
                // One of the five worlds is drawn per call. The same value feeds MakeSim and both
                // name lookups, so the ghost's names match its world.
                WorldName hood = RandomUtil.GetRandomObjectFromList(hoods);

                // create urn stone with ghost sim in it based on object attributes
                um = GlobalFunctions.CreateObjectOutOfWorld("UrnstoneHuman") as Urnstone;

                // spawn between adult and elderly ages
                SimDescription ghoststats = Genetics.MakeSim(RandomUtil.CoinFlip() ? CASAgeGenderFlags.Adult : CASAgeGenderFlags.Elder, RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female, hood, 0xFFFFFFFF);
                ghoststats.FirstName = SimUtils.GetRandomGivenName(ghoststats.IsMale, hood);
                ghoststats.LastName = SimUtils.GetRandomFamilyName(hood);
                // The list is copied so that removing entries leaves kGhostTraits untouched.
                // Traits are drawn without replacement until the sim's traits are maxed or the
                // list runs out. A trait that CanAddTrait rejects is dropped and not tried again.
                List<TraitNames> randomTraits = new List<TraitNames>(kGhostTraits);
                while (!ghoststats.TraitManager.TraitsMaxed() && randomTraits.Count > 0)
                {
                    TraitNames randomTrait = RandomUtil.GetRandomObjectFromList(randomTraits);
                    randomTraits.Remove(randomTrait);

                    if (ghoststats.TraitManager.CanAddTrait((ulong)randomTrait))
                    {
                        ghoststats.TraitManager.AddElement(randomTrait);
                    }
                }
                // The death type is one of five. Only OldAge, Starve and Burn get a hidden trait
                // in the switch below; Drown and Electrocution add none.
                SimDescription.DeathType[] mPossibleDeaths = new SimDescription.DeathType[] { SimDescription.DeathType.OldAge, SimDescription.DeathType.Starve, SimDescription.DeathType.Burn, SimDescription.DeathType.Drown, SimDescription.DeathType.Electrocution };
                ghoststats.SetDeathStyle(RandomUtil.GetRandomObjectFromList(mPossibleDeaths), false);
                switch (ghoststats.DeathStyle)
                {
                    case SimDescription.DeathType.OldAge:
                        ghoststats.TraitManager.AddHiddenElement(TraitNames.ForeverYoung);
                        break;
                    case SimDescription.DeathType.Starve:
                        ghoststats.TraitManager.AddHiddenElement(TraitNames.MartialArtsMaster);
                        break;
                    case SimDescription.DeathType.Burn:
                        ghoststats.TraitManager.AddHiddenElement(TraitNames.GroundingPersonality);
                        break;
                }
                // The urnstone carries the new description, and GhostSpawn below uses it to create
                // the ghost.
                um.SetDeadSimDescription(ghoststats);

                // The slot position must be copied before CleanupJig, because mJig is null after
                // that call and the slot can no longer be read.
                Vector3 middle = mJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB);
                
                // Once the jig is destroyed here, Cleanup later finds nothing left to destroy.
                CleanupJig();

                // If the spawn fails, the urnstone is removed at once and the actor gets a notice
                // instead of a ghost.
                if (!um.GhostSpawn(false, middle, Target.LotCurrent, false, kGhostHauntTime))
                {
                    um.Destroy();
                    Actor.ShowTNSIfSelectable(LocalizeString("CouldNotSummonGhost", Actor, Target.mName), StyledNotification.NotificationStyle.kSystemMessage);
                    return null;
                }

                ghost = um.MyGhost;
                ghost.SetOpacity(0f, 0f);

                // The urn outlives the haunt by two hours. For example, a haunt time of 4
                // schedules its destruction after 6 hours, through a persisted alarm.
                um.AddAlarm(kGhostHauntTime + 2, TimeUnit.Hours, um.Destroy, "CleanupUrn", AlarmType.AlwaysPersisted);

                // give autonomous haunting a shot. GhostHaunt is preferable
                ghost.Autonomy.AllowedToRunMetaAutonomy = false;
                ghost.SetOpacity(1f, 1f);

                GameObject objectToHaunt = null;
                // This picks the hauntable object on the dragon's lot that is nearest to the spot
                // where the ghost appeared, or null if there is none.
                objectToHaunt = GetObjectForHaunting(Target.LotCurrent, middle);
                if (objectToHaunt != null)
                {
                    // The haunt is queued with AddNext at maximum autonomous priority, and the
                    // autonomous flag is copied from this interaction.
                    InteractionInstance hauntInteraction = GhostHaunt.Singleton.CreateInstance(objectToHaunt, ghost, new InteractionPriority(InteractionPriorityLevel.MaximumAutonomous), Autonomous, true);
                    if (hauntInteraction != null)
                    {
                        ghost.InteractionQueue.AddNext(hauntInteraction);
                    }
                }
                else
                {
                    // With no object to haunt, the ghost falls back to a Haunt interaction from
                    // its own solo list, found by HauntSearcher.
                    InteractionObjectPair hauntIOP = ghost.SoloInteractions.Find(HauntSearcher);
                    if (hauntIOP != null)
                    {
                        InteractionInstance hauntInteraction = hauntIOP.InteractionDefinition.CreateInstance(ghost, ghost, new InteractionPriority(InteractionPriorityLevel.MaximumAutonomous), Autonomous, true);
                        if (hauntInteraction != null)
                        {
                            ghost.InteractionQueue.AddNext(hauntInteraction);
                        }
                    }
                }

                if (ghost != null)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("SpawnedGhost", Actor, Target.mName, ghost), StyledNotification.NotificationStyle.kSystemMessage);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("CouldNotSummonGhost", Actor, Target.mName), StyledNotification.NotificationStyle.kSystemMessage);
                }

                return ghost;
            }

            private bool HauntSearcher(InteractionObjectPair iop)
            {
                // This matches the exact runtime type name; nested types appear with '+'. Only
                // Sim.Haunt.Definition itself matches, not a type derived from it.
                string type = iop.InteractionDefinition.GetType().ToString();

                if (type == "Sims3.Gameplay.Actors.Sim+Haunt+Definition")
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A linear scan that compares squared distances. The first object that qualifies seeds
            /// bestObject, and a later object replaces it only if strictly closer, so ties keep the
            /// earlier object. Returns null if nothing qualifies.
            /// </summary>
            private GameObject GetObjectForHaunting(Lot lot, Vector3 position)
            {
                GameObject[] objects = lot.GetObjects<GameObject>();
                GameObject bestObject = null;
                float distance = 0f;

                foreach (GameObject obj in objects)
                {
                    // Sims, meta objects, terrain, swim spots, fish, plumb bobs and objects that
                    // can exist off the lot are skipped. So are objects not in the world or in an
                    // inventory, and objects that pass CheckObjectPlacement for the CAS or invalid
                    // product types. What is left must pass ObjectIsHauntableTest.
                    if (!(obj is Sim) && !(obj is IMetaObject) && !(obj is ICanExistNotOnLot) && !(obj is PlumbBob) && !(obj is Terrain) && !(obj is ISwimLocation) && !(obj is Fish) && obj.InWorld && !obj.InInventory && !obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.kBuyCAS) && !obj.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.kInvalidProductType) && (ObjectIsHauntableTest(obj) == true))
                    {
                        Vector3 vector = obj.Position - position;
                        float num = vector.LengthSqr();

                        if (bestObject == null || num < distance)
                        {
                            bestObject = obj;
                            distance = num;
                        }
                    }
                }
                return bestObject;
            }

            /// <summary>
            /// An INotHauntable object counts only if it is also IMaybeHauntable and CanHaunt
            /// returns true. A haunted gnome counts only if its CanHaunt is true. Anything else
            /// counts as hauntable.
            /// </summary>
            private bool ObjectIsHauntableTest(GameObject obj)
            {
                if (obj is INotHauntable)
                {
                    IMaybeHauntable maybe = obj as IMaybeHauntable;
                    if (maybe != null && maybe.CanHaunt())
                    {
                        return true;
                    }
                    return false;
                }
                IHauntedGnome gnome = obj as IHauntedGnome;
                if (gnome != null && !gnome.CanHaunt())
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Returns 0 when there is no visible-actor list. With excludePlayableGhosts true,
            /// playable ghosts are skipped, so two NPC ghosts plus one playable ghost count as 2.
            /// </summary>
            public static int GhostsInWorld(bool excludePlayableGhosts)
            {
                if (Sim.VisibleActors == null)
                {
                    return 0;
                }

                int num = 0;
                foreach (Sim mVisibleActor in Sim.VisibleActors)
                {
                    if ((!excludePlayableGhosts || !mVisibleActor.SimDescription.IsPlayableGhost) && mVisibleActor.SimDescription.IsGhost)
                    {
                        num++;
                    }
                }
                return num;
            }

            /// <summary>
            /// This gathers urnstones that hold a dead sim but have no ghost out yet and returns
            /// one of them at random. It returns null when none qualify.
            /// </summary>
            private Urnstone FindUrnstone()
            {
                List<Urnstone> mUrnStones = new List<Urnstone>();

                foreach (Urnstone stone in Queries.GetObjects<Urnstone>())
                {
                    if (stone.DeadSimsDescription != null && stone.MyGhost == null)
                    {
                        mUrnStones.Add(stone);
                    }
                }

                if (mUrnStones == null || mUrnStones.Count == 0)
                {
                    return null;
                }

                Urnstone um = RandomUtil.GetRandomObjectFromList(mUrnStones);
                return um;
            }

            /// <summary>
            /// The jig is destroyed here when the interaction ends before SpawnGhost has already
            /// done so.
            /// </summary>
            public override void Cleanup()
            {
                CleanupJig();
                base.Cleanup();
            }

            /// <summary>
            /// The field is nulled after destruction, so a repeat call from Cleanup does nothing.
            /// </summary>
            private void CleanupJig()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }

            /// <summary>
            /// Sets the two-person jig down at a clear spot beside the actor, whose B slot is where
            /// the ghost appears, and routes the actor to its A slot.
            /// </summary>
            private bool RouteToSummonPosition()
            {
                Vector3 position = Actor.Position;
                Vector3 forward = Actor.ForwardVector;
                mJig = GlobalFunctions.CreateObjectOutOfWorld("socialJigTwoPerson") as SocialJigTwoPerson;
                // FindGoodLocationNearby updates position and forward by reference to the spot it
                // found. If no jig was created or no spot was found, the jig is removed and the
                // summon does not proceed.
                if (mJig == null || !GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward, GlobalFunctions.FindGoodLocationStrategies.Tight360ChordDistribution, false))
                {
                    CleanupJig();
                    return false;
                }
                mJig.SetPosition(position);
                mJig.SetForward(forward);
                mJig.AddToWorld();
                // If routing fails, the jig stays in the world until Cleanup removes it.
                return Actor.DoRoute(mJig.RouteToJigA(Actor));
            }
        }

        private sealed partial class DeathFlower : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// These are set in RunFromInventory to the spot found for the flower.
            /// </summary>
            private Vector3 mFlowerPosition;
            private Vector3 mFlowerForward;

            /// <summary>
            /// The dragon is picked up first, and then the same path as running from inventory is
            /// followed. This returns false if the pickup fails or the dragon has no state machine
            /// to animate.
            /// </summary>
            protected override bool Run()
            {
                // This will automatically swap out a  dragon onto your arm.
                if (!Target.PickupInInteraction(Actor))
                {
                    return false;
                }
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }
                return RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                // make sure target is still in your inventory (you might have swapped to another dragon)
                if (Target.InInventory && !Target.RemoveFromInventory(Actor, Target))
                {
                    return false;
                }

                // The search starts 0.75 units ahead. A sim at the origin facing +X starts the
                // search at (0.75, 0, 0).
                mFlowerPosition = Actor.Position + Actor.ForwardVector * 0.75f; // Place in front of the Sim
                mFlowerForward = Actor.ForwardVector;

                // look for a nearby good location
                GlobalFunctions.FindGoodLocationStrategies findGoodLocationStrategies = GlobalFunctions.FindGoodLocationStrategies.ExecuteAtColumn | GlobalFunctions.FindGoodLocationStrategies.ExecuteWithinRoom | GlobalFunctions.FindGoodLocationStrategies.ObeyBuildBuyMode;

                // The actor is the object used for the search. The position is moved by reference,
                // and a failed search ends the interaction.
                if (!GlobalFunctions.FindGoodLocationNearby(Actor, ref mFlowerPosition, ref mFlowerForward, findGoodLocationStrategies, false))
                {
                    return false;
                }

                // move to that place if we're currently far away
                if ((mFlowerPosition - Actor.Position).LengthSqr() > kPlacingDistanceSquared)
                {
                    // The sim only routes when the found spot lies more than the squared placing
                    // distance away. The radial plan uses that same squared value as both its
                    // inner and outer range.
                    Route r = Actor.CreateRoute();
                    r.SetOption(Route.RouteOption.CheckForPuddles, true);
                    r.PlanToPointRadialRange(mFlowerPosition, kPlacingDistanceSquared, kPlacingDistanceSquared); // only works on the same level so hopefully flower is at proper level
                    if (!Actor.DoRoute(r))
                    {
                        return false;
                    }
                }

                // Sim should be holding dragon since we don't want it to play the set down animation when it's placed by the Sim.
                Target.PutDragonOnArmIfNeeded();
                // The run time is stored on the dragon before the animation starts.
                Target.mLastTimeDeathFlowerRun = SimClock.CurrentTime();
                BeginCommodityUpdates();

                // Both one-shot handlers are registered before any state is requested, so the
                // animation's VFX events reach OnAnimationEvent.
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kInitialVFXEventId, OnAnimationEvent);
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kCastSpellVFXEventId, OnAnimationEvent);

                Target.mDragonStateMachine.RequestState(false, "x", "SummonSolo");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "SummonSolo");

                EndCommodityUpdates(true);
                // After the summon animation, the dragon goes back to its idle state.
                Target.ReturnToIdle();

                return true;
            }

            private Sims3.Gameplay.Objects.Gardening.DeathFlower SpawnDeathFlower()
            {
                // The seed data is looked up by its plant name. The cast yields null if the
                // created plant is not a death flower.
                PlantableNonIngredientData seed = PlantableNonIngredientData.GetSeedDataForName("Death Flower Bush");

                return PlantableNonIngredient.Create(seed) as Sims3.Gameplay.Objects.Gardening.DeathFlower;
            }
        }

        /// <summary>
        /// A ghost routes close to an object and plays the haunt animation on it for a random time,
        /// with a looping sound tied to animation events.
        /// </summary>
        private sealed class GhostHaunt : Interaction<Sim, IGameObject>, IHauntInteraction
        {
            public static readonly InteractionDefinition Singleton=new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, GhostHaunt>
            {
                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    return "Haunt";
                }

                /// <summary>
                /// An IRockingRider can only be haunted by a child-or-younger ghost. Non-ghost
                /// actors are rejected. An INotHauntable target passes only if it is
                /// IMaybeHauntable and CanHaunt is true.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target is IRockingRider && !a.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }
                    if (!a.SimDescription.IsGhost)
                    {
                        return false;
                    }
                    if (target is INotHauntable)
                    {
                        IMaybeHauntable maybe = target as IMaybeHauntable;
                        if (maybe != null)
                        {
                            if (!maybe.CanHaunt())
                            {
                                return false;
                            }
                        }
                        else return false;
                    }
                    return true;
                }
            }

            private ObjectSound mHauntLoop;

            /// <summary>
            /// Null when the target is not a GameObject.
            /// </summary>
            public GameObject ObjectBeingHaunted => Target as GameObject;

            /// <summary>
            /// If routing to within 1 unit fails, this returns before StandardEntry, so no
            /// StandardExit is needed.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, 1f))
                {
                    return false;
                }

                StandardEntry();
                AcquireStateMachine("Haunt");
                SetActor("x", Actor);
                SetActor("object", Target);

                // Rocking chairs are tested before rocking riders. Single beds and altars use the
                // linger style, and every other target floats.
                if (Target is IRockingChair)
                {
                    SetParameter("ObjectType", HauntedObjectType.Rocking);
                }
                else if (Target is IRockingRider)
                {
                    SetParameter("ObjectType", HauntedObjectType.MechanicalRide);
                }
                else if (Target is IBedSingle || Target is IAltar)
                {
                    SetParameter("ObjectType", HauntedObjectType.Linger);
                }
                else
                {
                    SetParameter("ObjectType", HauntedObjectType.Floating);
                }

                // Events 1001 and 1002 from the Haunt state machine start and stop the looping
                // haunt sound.
                AddOneShotScriptEventHandler(1001u, EventCallbackStartSound);
                AddOneShotScriptEventHandler(1002u, EventCallbackStopSound);

                EnterState("x", "Enter");
                AnimateSim("HauntLoop");
                // The loop lasts a random duration between 7 and 10.
                DoTimedLoop(RandomUtil.GetFloat(7.0f, 10.0f));
                AnimateSim("Exit");

                StandardExit();
                return true;
            }

            private void EventCallbackStartSound(StateMachineClient sender, IEvent evt)
            {
                // The sound is attached to the haunted object by its id, so it plays from that
                // object.
                mHauntLoop = new ObjectSound(Target.ObjectId, "ghost_haunt_obj_float_obj");
                mHauntLoop.StartLoop();
            }

            private void EventCallbackStopSound(StateMachineClient sender, IEvent evt)
            {
                // The sound is disposed and the field cleared, so a later start event creates a
                // fresh loop.
                mHauntLoop.Dispose();
                mHauntLoop = null;
            }
        }
    }
}
