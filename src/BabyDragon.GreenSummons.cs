/*
 * Adds three interactions that a Sim can run on a green baby dragon. The first conjures a gem,
 * metal or rock, or sometimes a fish, beside the dragon. The second harvests or nurtures every
 * living plant on the lot the Sim is on. The third fetches a random friend to the Sim and raises
 * their relationship. Each nested class has a Definition that decides whether the option is shown
 * and what it is called. The actual work runs on the shared BabyDragon target through its
 * animation state machine, its VFX handles and its per-interaction last-run timestamps, which the
 * Treasure and Harvest tests read for their separate cooldowns.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Store.Objects;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Pets;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Destinations;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, INotHauntable, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory
    {
        #region Interactions

        private sealed partial class Treasure : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// Decides whether the treasure option appears and names it; the tooltip set on a
            /// cooldown failure is what the player sees on the greyed-out option.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, BabyDragon, Treasure>
            {
                /// <summary>
                /// Checks stop at the first failure; the type and parent checks return false
                /// without setting any tooltip, while CanInteractWithDragon and the cooldown branch
                /// can supply one.
                /// </summary>
                protected override bool Test(Sim actor, BabyDragon target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a green dragon offers this interaction; other dragon types never show
                    // it.
                    if (target.mCurrentDragonType != DragonType.Green)
                    {
                        return false;
                    }
                    //Make sure dragon is not following a sim who is not our target.
                    if ((target.Parent != null) && !(target.Parent is Sim))
                    {
                        return false;
                    }
                    // When the dragon is parented to a Sim, only that Sim may use it; an
                    // unparented dragon passes both parent checks.
                    if ((target.Parent != null) && (actor != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(actor, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    //Check if dragon is cool-down and notify player if so.
                    float elapsedTimeSinceLastConductedTreasureHunt = SimClock.ElapsedTime(TimeUnit.Minutes, target.mLastTimeTreasureRun);

                    // The comparison is inclusive, so at exactly kCoolDown minutes the option is
                    // still greyed out, with a 0-minute tooltip.
                    if (elapsedTimeSinceLastConductedTreasureHunt <= kCoolDown)
                    {
                        // The remaining time is split for display. With kCoolDown 60 and 15
                        // minutes elapsed, 45 remain; hours is 0.75 and truncates to 0, so the
                        // minutes message shows 45. With a tuned cooldown of 200 and 10 elapsed,
                        // 190 remain; hours is 3.17 and truncates to 3, so the hours message is
                        // used instead.
                        float remainderMinutes = (kCoolDown - elapsedTimeSinceLastConductedTreasureHunt) % 60.0f;
                        float hours = (kCoolDown - elapsedTimeSinceLastConductedTreasureHunt) / 60.0f;

                        if ((int)hours > 0)
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("DragonTired", target.mName, (int)hours));
                        }
                        else
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("DragonIsTiredMinutes", target.mName, (int)remainderMinutes));
                        }
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("Treasure", target.mName);
                }
            }

            [Tunable, TunableComment("Range: 0-100.  Description: Chance that Treasure interaction will produce a fish.")]
            public static float kChanceOfFish = 10.0f;

            /// <summary>
            /// One entry is chosen at random; NiceRock is listed twice, so it fills two of the
            /// eight entries.
            /// </summary>
            [Tunable, TunableComment("Range: RockGemMetal.  Description: List of possible treasures to receive from this interaction.")]
            private static RockGemMetal[] kTreasureList =
            {
                RockGemMetal.Silver,
                RockGemMetal.NiceRock,
                RockGemMetal.Gold,
                RockGemMetal.BadRock,
                RockGemMetal.Platinum,
                RockGemMetal.Crystal,
                RockGemMetal.Glacier,
                RockGemMetal.NiceRock
            };

            /// <summary>
            /// Fish species are drawn from this array only when the fish branch of SpawnReward is
            /// taken.
            /// </summary>
            [Tunable, TunableComment("Range: FishType.  Description: List of possible fishes to receive from this interaction.")]
            private static FishType[] kFishList =
            {
                FishType.Sheepshead,
                FishType.Green,
                FishType.Pink,
                FishType.Puffer,
            };

            [Tunable, TunableComment("Range: Float.  Description: Time in Sim minutes that Treasure interaction has to cool-off before it can be run again.")]
            private static float kCoolDown = 60.0f;

            private static float kPlacingDistanceSquared = 0.25f;

            /// <summary>
            /// Hides the inherited Singleton member, so references through this class get this
            /// Definition.
            /// </summary>
            public static new readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Chooses and places the reward, keeping it in mNewObject at mPosition facing
            /// mForward; both must hold valid values before this runs. mSuccess records which kind
            /// was made so the matching effect plays.
            /// </summary>
            private void SpawnReward()
            {
                Target.ShakeCamera();
                // The fish roll happens only on the Sim's home lot; anywhere else the result is
                // always treasure.
                if ((Actor.LotCurrent == Actor.LotHome) && (RandomUtil.RandomChance(kChanceOfFish)))
                {
                    mNewObject = SpawnFish();
                    // A fish counts as the unsuccessful outcome here, which selects the fail
                    // effect below.
                    mSuccess = false;
                }
                else
                {
                    mNewObject = SpawnTreasure();
                    mSuccess = true;
                }

                if (mNewObject != null)
                {
                    // The object is made fully transparent before it enters the world, so it
                    // appears through FadeIn instead of popping in.
                    mNewObject.SetOpacity(0.0f, 0.0f);//Set invisible
                    mNewObject.SetPosition(mPosition);
                    mNewObject.SetForward(mForward);
                    mNewObject.AddToWorld();
                    mNewObject.FadeIn();

                    //Start FX for spawned reward
                    string fxName = null;
                    if (mSuccess)
                    {
                        fxName = "store_babyDragon_smngold";
                    }
                    else
                    {
                        fxName = "store_babyDragon_smngoldfail";
                    }
                    // The effect is attached to the spawned object, and its handle is stored in
                    // the dragon's mCastSpellFXHandle, which the other summons also use.
                    Target.StartVFXObjPos(mNewObject, ref Target.mCastSpellFXHandle, fxName);
                }
            }

            private RockGemMetalBase SpawnTreasure()
            {
                // The as cast yields null if Make returns something other than a RockGemMetalBase;
                // SpawnReward skips placement and effects in that case.
                return (RockGemMetalBase.Make(RandomUtil.GetRandomObjectFromList<RockGemMetal>(kTreasureList), false) as RockGemMetalBase);
            }

            private Fish SpawnFish()
            {
                // The acting Sim's description is passed to the factory along with the randomly
                // chosen species.
                return Fish.CreateFishOfRandomWeight(RandomUtil.GetRandomObjectFromList<FishType>(kFishList),Actor.SimDescription);
            }

            public Treasure()
            { 
            }
        }

        /// <summary>
        /// Gets the dragon into a usable spot and plays the summon animation. It then works through
        /// every plant on the Sim's current lot and reports the outcome in a single notification.
        /// </summary>
        private sealed class Harvest : Interaction<Sim, BabyDragon>
        {
            public class Definition : InteractionDefinition<Sim, BabyDragon, Harvest>
            {
                /// <summary>
                /// Uses the same gating as Treasure's test: green type, parent owner,
                /// CanInteractWithDragon, and an inclusive cooldown with an hours or minutes
                /// tooltip. Here the cooldown is timed from mLastTimeHarvestRun against Harvest's
                /// own kCoolDown.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != DragonType.Green)
                    {
                        return false;
                    }
                    //Make sure dragon is not following a sim who is not our target.
                    if ((target.Parent != null) && !(target.Parent is Sim))
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (a != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    //Check if dragon is on cool-down and notify player if so.
                    float elapsedTimeSinceLastHarvest = SimClock.ElapsedTime(TimeUnit.Minutes, target.mLastTimeHarvestRun);
                    if (elapsedTimeSinceLastHarvest <= kCoolDown)
                    {
                        float remainderMinutes = (kCoolDown - elapsedTimeSinceLastHarvest) % 60.0f;
                        float hours = (kCoolDown - elapsedTimeSinceLastHarvest) / 60.0f;
                        if ((int)hours > 0)
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("DragonTired", target.mName, (int)hours));
                        }
                        else
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("DragonIsTiredMinutes", target.mName, (int)remainderMinutes));
                        }
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("Harvest", target.mName);
                }
            }

            public static new readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// This value is compared against squared distances, so 0.25 means the Sim walks only
            /// when the chosen spot is more than 0.5 units away.
            /// </summary>
            private static float kPlacingDistanceSquared = 0.25f;
            //kCoolDown = Time in Sim minutes that Harvest has to cool-off before it can be run again.
            [Tunable, TunableComment("Range: Float.  Description: Time in Sim minutes that Harvest interaction has to cool-off before it can be run again.")]
            private static float kCoolDown = 60.0f;

            /// <summary>
            /// The dragon is picked up first. A null state machine then aborts the run, because
            /// RunFromInventory drives the animation through it without any check.
            /// </summary>
            protected override bool Run()
            {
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

            /// <summary>
            /// This is also the entry point when run from the inventory. A failed removal stops
            /// everything before the cooldown is stamped.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (Target.InInventory)
                {
                    if (!Target.RemoveFromInventory(Actor, Target))
                    {
                        return false;
                    }
                }
                // Only indoors does the Sim look for a spot next to itself; outdoors it stays
                // where it is.
                if (!Actor.IsOutside)
                {
                    Vector3 position = Actor.Position;
                    Vector3 forwardVector = Actor.ForwardVector;
                    GlobalFunctions.FindGoodLocationStrategies strategies = GlobalFunctions.FindGoodLocationStrategies.FaceReference | GlobalFunctions.FindGoodLocationStrategies.JustNextToMe;
                    if (!GlobalFunctions.FindGoodLocationNearby(Actor, ref position, ref forwardVector, strategies, false))
                    {
                        return false;
                    }
                    Vector3 endPoint = position - Actor.Position;
                    // endPoint is the offset from the Sim to the found spot. For example, a spot
                    // 0.4 units away gives 0.16, which is under 0.25, so no route is planned.
                    if (endPoint.LengthSqr() > kPlacingDistanceSquared)
                    {
                        Route route2 = Actor.CreateRoute();
                        route2.SetOption(Route.RouteOption.MustReserveDestSlots, true);
                        // A failed route ends the interaction with the cooldown still unset, so it
                        // can be tried again.
                        route2.PlanToPointRadialRange(position, kPlacingDistanceSquared, kPlacingDistanceSquared);
                        if (!Actor.DoRoute(route2))
                        {
                            return false;
                        }
                    }
                }

                Target.PutDragonOnArmIfNeeded();

                // The time is stamped only after placement has succeeded; every earlier return
                // leaves the previous time in place, so the Test still allows a retry.
                Target.mLastTimeHarvestRun = SimClock.CurrentTime();

                BeginCommodityUpdates();

                //Start animation and internal event handling.
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kInitialVFXEventId, OnAnimationEvent);
                // Both handlers are one-shot and are registered before the states are requested,
                // so events raised during SummonSolo reach OnAnimationEvent.
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kCastSpellVFXEventId, OnAnimationEvent);
                Target.mDragonStateMachine.RequestState(false, "x", "SummonSolo");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "SummonSolo");

                //TNS Reasons
                bool sentToHarvest = false;
                bool sentToNurture = false;

                //Go through all living plants on Sim's lot: harvest ripe ones, water and grow the others.
                Plant[] plant = Actor.LotCurrent.GetObjects<Plant>();
                // Only plants on the lot the Sim is currently on are touched, which is not
                // necessarily its home lot.
                if (plant != null)
                {
                    foreach (Plant plt in plant)
                    {
                        if (plt.Alive)
                        {
                            // Plants at Flowering or later are candidates for harvest. Those at
                            // earlier states are watered and pushed one growth state ahead.
                            if (plt.GrowthState >= PlantGrowthState.Flowering)// vegetable or harvestable plant
                            {
                                HarvestPlant harvPlt = plt as HarvestPlant;
                                if (harvPlt != null)
                                {
                                    // A harvest plant counts as ready when any containment slot
                                    // holds an object. An empty plant at Flowering or later is
                                    // left alone and sets neither flag.
                                    bool containsVegeOrFruit = false;
                                    foreach (Slot slt in harvPlt.GetContainmentSlots())
                                    {
                                        GameObject lot = (harvPlt.GetContainedObject(slt) as GameObject);
                                        if (lot != null)
                                        {
                                            containsVegeOrFruit = true;
                                            break;
                                        }
                                    }
                                    if (containsVegeOrFruit)
                                    {
                                        harvPlt.OnSuctioned(Actor, false);
                                        sentToHarvest = true;
                                    }
                                }
                            }
                            else //Water plants
                            {
                                // The growth state advances by one enum value per run, so a plant
                                // several states below Flowering needs that many runs to reach it.
                                plt.SetGrowthState((PlantGrowthState)((int)plt.GrowthState + 1));
                                plt.WaterLevel = 100f;
                                sentToNurture = true;
                            }
                        }
                    }
                }
                // The most specific message is chosen: both flags, harvest only, nurture only, or
                // a fallback when no living plant was acted on, including an empty lot.
                if ((sentToHarvest == true) && (sentToNurture != false))
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("HarvestedAndNurtured", Actor, Target.mName), StyledNotification.NotificationStyle.kSimTalking);

                }
                else if (sentToHarvest == true)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("HarvestedPlants", Actor, Target.mName), StyledNotification.NotificationStyle.kSimTalking);
                }
                else if (sentToNurture == true)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("PlantsNurtured", Actor, Target.mName), StyledNotification.NotificationStyle.kSimTalking);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString("CouldNotNurturePlants", Actor, Target.mName), StyledNotification.NotificationStyle.kSimTalking);
                }
                // Every early return happens before BeginCommodityUpdates, so these closing calls
                // always follow a started update.
                EndCommodityUpdates(true);
                Target.ReturnToIdle();
                return true;
            }

            /// <summary>
            /// Handles events sent by the state machine.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                // An event without a client is ignored.
                if (smc == null)
                {
                    return;
                }
                // On the cast event the summon effect is stopped first, then the harvest effect
                // plays at the Sim's left foot, stored in mCastSpellFXHandle.
                switch (evt.EventId)
                {
                    case kInitialVFXEventId:
                        Target.StartDragonVFX(ref Target.mInitialFXHandle, "store_babyDragon_summonG");
                        break;
                    case kCastSpellVFXEventId:
                        Target.StopVFX(ref Target.mInitialFXHandle);
                        Target.StartSimVFX(Actor, ref Target.mCastSpellFXHandle, "store_babyDragon_harv", Sim.FXJoints.LeftFoot);
                        break;
                }
            }

            public Harvest()
            {
            }
        }

		private sealed partial class Friend : BabyDragon.SummonInteractionWithTargetSim
		{
			/// <summary>
			/// Set by InitialSetup and read through TargetSim; it stays null until setup succeeds.
			/// </summary>
			private Sim mTargetSim;

            public static new readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Scans every actor on every lot for a human, teen-or-older friend or romantic partner
			/// of the Sim, other than the Sim itself, then picks one at random. Returning false
			/// stops the interaction from running.
			/// </summary>
			protected override bool InitialSetup()
			{
                //Get a list of my friends.
                List<Sim> myFriends = new List<Sim>();
                foreach (Lot lot in LotManager.AllLots)
                {
                    List<Sim> actors = new List<Sim>(lot.GetAllActors());
                    foreach (Sim friend in actors)
                    {
                        // GetRelationship is called with false, and a null result is treated as no
                        // relationship, so that actor is skipped.
                        Relationship relationship = friend.GetRelationship(Actor, false);
                        if ((relationship != null) && relationship.AreFriendsOrRomantic())
                        {
                            if (friend.IsHuman && (friend != Actor) & friend.SimDescription.TeenOrAbove)
                            {
                                myFriends.Add(friend);
                            }
                        }
                    }
                }
                // With an empty list the interaction cannot proceed, and mJigName is left unset.
                if (myFriends.Count < 1)
                {
                    return false;//No friends, can't run interaction.
                }
                // Each entry in myFriends is equally likely to be picked; the jig name is set only
                // once a friend has been chosen.
                mTargetSim = RandomUtil.GetRandomObjectFromList(myFriends);
                mJigName = "socialJigTwoPerson";
                if (mTargetSim == null)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// Supplies the chosen friend to the base class; it is null until InitialSetup has
			/// succeeded.
			/// </summary>
			protected override Sim TargetSim
			{
				get
				{
					return mTargetSim;
				}
			}

			/// <summary>
			/// Handlers are registered first so the summon states can trigger the effects and the
			/// teleport. After the two masked summon steps, the dragon goes into the Sim's
			/// inventory and leaves the state machine. The Sim and friend then hug, followed by the
			/// relationship boost.
			/// </summary>
			protected override void DoAnimation()
			{
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kInitialVFXEventId, OnAnimationEvent);
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kCastSpellVFXEventId, OnAnimationEvent);
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(kImbueVFXEventId, OnAnimationEvent);

                //These RequestState statements are part of a hack for enabling a two-character state machine to act as
                //a one-character state machine by masking the state for non-relevant character rigs.

                Target.mDragonStateMachine.RequestState(false, kDragonName, "Summon"); //Masker, clears the client for this actor.
                Target.mDragonStateMachine.RequestState(false, "y", "Summon"); //Masker, clears the client for this actor.
                Target.mDragonStateMachine.RequestState(true, "x", "Summon"); // Masker, isolates target state-machine client on this actor.
                // Sim is now in an isolated one-character state machine, which drives this instance of a two-character animation.


                Target.mDragonStateMachine.RequestState(false, kDragonName, "SummonToInventory"); //Masker, clears the client for this actor.
                Target.mDragonStateMachine.RequestState(false, "y", "SummonToInventory"); //Masker, clears the client for this actor.
                Target.mDragonStateMachine.RequestState(true, "x", "SummonToInventory"); // Masker, isolates target state-machine client on this actor.
                // Sim is now in an isolated one-character state machine, which drives this instance of a two-character animation.

                Actor.Inventory.TryToAdd(Target);
                // After the dragon is stowed, the Sim drops its current posture and the dragon is
                // unparented, so the Definition parent checks no longer tie it to this Sim.
                Actor.PopPosture();
                Target.UnParent();

                // The dragon is removed from the state machine before the hug, which is requested
                // only for "x" and "y".
                Target.mDragonStateMachine.RemoveActor(kDragonName);

                mFinishWithDragon = false;

                Target.mDragonStateMachine.RequestState(false, "y", "Hug");
                Target.mDragonStateMachine.RequestState(true, "x", "Hug");

                //Give Sim who was summoned and Actor who did the summoning friendship points ("liking"
                //is Sims three lingo for "friendship points").  The amount to add is tunable (= kFriendLTRBoost).
                Relationship relation = Relationship.Get(Actor, TargetSim, true);
                if (relation != null)
                {
                    // The long-term relationship level is read before and after UpdateLiking, so
                    // the feedback can show whether kFriendLTRBoost moved it to a new level.
                    LongTermRelationshipTypes currentLTRBefore = relation.LTR.CurrentLTR;
                    relation.LTR.UpdateLiking(kFriendLTRBoost);
                    LongTermRelationshipTypes currentLTRAfter = relation.LTR.CurrentLTR;
                    // Both Sims receive the same Friendly feedback with the same before and after
                    // levels.
                    SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, Actor, true, 0, currentLTRBefore, currentLTRAfter);
                    SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, TargetSim, true, 0, currentLTRBefore, currentLTRAfter);
                }
			}

			/// <summary>
			/// The cast-spell event is where the friend actually arrives: the summon effect stops
			/// and TargetSim is teleported to the spot given by mJig. The imbue event only stops
			/// the summon effect.
			/// </summary>
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (smc != null)
				{
					switch (evt.EventId)
					{
                        case kInitialVFXEventId:
                            Target.StartDragonVFX(ref Target.mInitialFXHandle, "store_babyDragon_summonP");
                            break;
                        case kImbueVFXEventId:
                            Target.StopVFX(ref Target.mInitialFXHandle);
                            break;
                        case kCastSpellVFXEventId:
                            Target.StopVFX(ref Target.mInitialFXHandle);
                            Target.TeleportSimToSpot(TargetSim, mJig);
                            break;
					}
				}
			}

            /// <summary>
            /// Leaves the summoned friend fully opaque, with no fade time, when the interaction
            /// exits.
            /// </summary>
            protected override void DoExit()
            {
                TargetSim.SetOpacity(1.0f,0.0f);
            }

            public Friend()
            {
            }
		}

        #endregion
    }
}
