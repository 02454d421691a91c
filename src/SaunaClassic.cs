/*
 * Defines a two-bench sauna. Sims can sit on it, bathe in water or mud, steam vegetables, pour
 * water on the stones, and cuddle or WooHoo on the benches. Startup builds the seating group,
 * registers the object's interactions, and starts a repeating proximity alarm and the stone glow
 * effect; DoReset and Dispose tear this state down through Cleanup. The interactions share state
 * on the sauna instance: mSimInTub lets only one bather in at a time, mWaterfallFlowing drives the
 * waterfall material and effect, and the effect fields are started by animation events and stopped
 * by cleanups. Bath loops add buffs paused, and the bath's Cleanup unpauses them; two of the
 * nested buffs run repeating alarms while active, and the third attaches sweat drip effects.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.GameEffects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Beds.WooHoo;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.RegisterAndSell;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.InteractionsShared;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Audio = Sims3.SimIFace.Audio;
using Mode = Sims3.UI.CAS.Mode;
using CatalogHelper = Sims3.UI.CatalogHelper;
using FleetAnimationBehavior = Sims3.Gameplay.Objects.Vehicles.FleetAnimationBehavior;
using OutfitCategories = Sims3.SimIFace.CAS.OutfitCategories;
using Quality = Sims3.Gameplay.Objects.Quality;
using Responder = Sims3.Gameplay.UI.Responder;
using HudModel = Sims3.Gameplay.UI.HudModel;
using Sims3.Gameplay.Passport;
using Sims3.UI.StoryProgression;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// Sauna object built on MultiSeatObject. Its two seats are created once in OnCreation. Each
	/// Sim who sits gets the sauna's own cuddle and WooHoo interactions in place of the stock
	/// seated cuddle.
	/// </summary>
	[RuntimeExport]
    public class SaunaClassic : MultiSeatObject, ICouch, ICantBeDetonated, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ISittable, ISmashableObjectWhileBurning, IGiveComfort, IDoNotAllowViewOnContainedObjects
	{
        #region Sauna Stuff
        /// <summary>
        /// Sittable component that OnStartup attaches with the sauna's comfort score, sit
        /// interaction name and seat data.
        /// </summary>
        public class SaunaSittableComponent : SittableComponent
        {
            protected SaunaSittableComponent()
            {
            }

            public SaunaSittableComponent(GameObject o, int comfyBuffScore, string interactionName, List<SitData> partList)
                : base(o, comfyBuffScore, interactionName, partList)
            {
            }

            /// <summary>
            /// Overrides startup without calling the base, so this component gives the owner
            /// exactly these two sit interactions.
            /// </summary>
            public override void OnStartup()
            {
                Owner.AddInteraction(Sit.Singleton);
                Owner.AddInteraction(SitAndWait.MySingleton);
            }
        }

        /// <summary>
        /// One-Sim timed bath, in water or mud depending on which singleton was chosen. The sauna's
        /// mSimInTub field acts as the lock that keeps a second bather out until Run's exit, this
        /// Cleanup or the sauna's Cleanup clears it.
        /// </summary>
        private sealed class BatheInWater : Interaction<Sim, SaunaClassic>
		{
            private sealed class Definition : InteractionDefinition<Sim, SaunaClassic, BatheInWater>
            {
                /// <summary>
                /// Selects the Mudbath animation parameter, the geometry state and the end-of-bath
                /// reward.
                /// </summary>
                public enum BathType
                {
                    Water,
                    Mud
                };

                /// <summary>
                /// Set only by the constructor below; the parameterless constructor leaves the enum
                /// default, Water.
                /// </summary>
                public BathType mBathType;

                public Definition()
                    : base()
                {
                }

                public Definition(BathType bathType)
                {
                    this.mBathType = bathType;
                }

                /// <summary>
                /// Autonomous use is refused to hydrophobic and Frankenstein Sims. Any visually
                /// pregnant Sim is refused with no tooltip. While another Sim holds mSimInTub, the
                /// option greys out with the InUse text.
                /// </summary>
                protected override bool Test(Sim a, SaunaClassic target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        if (a.HasTrait(TraitNames.Hydrophobic))
                        {
                            return false;
                        }
                    }

                    if (isAutonomous)
                    {
                        if (a.OccultManager.HasOccultType(OccultTypes.Frankenstein))
                        {
                            return false;
                        }
                    }

                    if (a.SimDescription.IsVisuallyPregnant) return false;

                    if (target.mSimInTub != null)
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return LocalizeString(a.IsFemale, "InUse");
                        };
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// One interaction class with two labels: the Mud definition uses the BatheInMud
                /// key and anything else uses BatheInWater.
                /// </summary>
                protected override string GetInteractionName(Sim actor, SaunaClassic target, InteractionObjectPair iop)
                {
                    string key = "BatheInWater";
                    if (mBathType == BathType.Mud)
                    {
                        key = "BatheInMud";
                    }
                    return LocalizeString(actor.IsFemale, key, new object[] { actor });
                }
            }

			/// <summary>
			/// Guid of the rubber duck prop made in Run. Keeping the guid rather than the object
			/// lets Cleanup look the prop up even when Run stopped partway.
			/// </summary>
			private SimIFace.ObjectGuid mDuckyGuid;

			/// <summary>
			/// The two definitions differ only in mBathType, and OnStartup adds both to the sauna.
			/// </summary>
			public static readonly InteractionDefinition MudSingleton = new BatheInWater.Definition(BatheInWater.Definition.BathType.Mud);

			public static readonly InteractionDefinition WaterSingleton = new BatheInWater.Definition(BatheInWater.Definition.BathType.Water);

            /// <summary>
            /// A single timed stage lasting kBathLengthInMinutes, 60 by default, started by
            /// StartStages in Run.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage timedStage = new TimedStage(GetInteractionName(), SaunaClassic.kBathLengthInMinutes, false, true, true);
                Stages = new List<Stage>(new Stage[] { timedStage });
            }

			protected override bool Run()
			{
				// Bath entry points. RouteToSlotList reports through direction where the Sim
				// arrived, and direction 1 later mirrors the animation.
				Sims3.SimIFace.Slot[] slots = new Sims3.SimIFace.Slot[] {
                    SimIFace.Slot.RoutingSlot_4,
                    SimIFace.Slot.RoutingSlot_6
                };
				int direction;
				if (!this.Actor.RouteToSlotList(this.Target, slots, out direction))
				{
					return false;
				}
                Definition definition = this.InteractionDefinition as Definition;
				if (definition == null)
				{
					return false;
				}
				// Checked again after routing because another Sim may have claimed the tub during
				// the walk. The claim made next is what later Test calls see.
				if (this.Target.mSimInTub != null)
				{
					return false;
				}
				this.Target.mSimInTub = this.Actor;
				base.StandardEntry();
				// Autonomy already filters these Sims out in Test, so this only affects
				// player-directed baths: they still bathe but pout first.
				if (this.Actor.HasTrait(TraitNames.Hydrophobic) || this.Actor.OccultManager.HasOccultType(OccultTypes.Frankenstein))
				{
					this.Actor.PlayReaction(ReactionTypes.Pouting, this.Target, ThoughtBalloonAxis.kDislike, ReactionSpeed.ImmediateWithoutOverlay);
				}
				this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToBathe);
				// Both bath types share the Sauna_store state machine. The Mudbath parameter and
				// geometry state pick the visuals, so they are set before TakeBath is animated.
				base.EnterStateMachine("Sauna_store", "SimEnter", "x", "saunaX");
				if (definition.mBathType == Definition.BathType.Mud)
				{
					base.SetParameter("Mudbath", true);
					this.Target.SetGeometryState("mud");
				}
				else
				{
					base.SetParameter("Mudbath", false);
					this.Target.SetGeometryState("water");
				}
				// direction 1 plays the mirrored entry; any other value plays the normal one.
				if (direction == 1)
				{
					base.SetParameter("IsMirrored", true);
				}
				else
				{
					base.SetParameter("IsMirrored", false);
				}
				// The rubber duck is created out of the world, put on the Sim's use list and bound
				// to the ducky actor. Cleanup destroys it whether or not the bath finished.
				mDuckyGuid = GlobalFunctions.CreateProp("RubberDucky", ProductVersion.BaseGame, Sims3.SimIFace.Vector3.OutOfWorld, 0, Sims3.SimIFace.Vector3.UnitZ);
				GameObject ducky = GameObject.GetObject(mDuckyGuid); 
				if (ducky != null)
				{
					ducky.AddToUseList(this.Actor);  
                    base.SetActor("ducky", ducky);
				}
				// Commodity updates, group talk, the TakeBath pose, the stage timer and the loop
				// start in this order. DoLoop blocks until a Default exit reason arrives and calls
				// LoopUpdate on each pass.
				base.BeginCommodityUpdates();
				this.Actor.RegisterGroupTalk();
				base.AnimateSim("TakeBath");
				base.StartStages();
                this.DoLoop(ExitReason.Default, LoopUpdate, this.mCurrentStateMachine);
				// A hydrophobic Sim who got this far also shows a furrowed brow on the way out.
				if (this.Actor.HasTrait(TraitNames.Hydrophobic))
				{
					this.Actor.PlayReaction(ReactionTypes.FurrowBrow, this.Target, ThoughtBalloonAxis.kDislike, ReactionSpeed.NowOrLater);
				}
				this.Actor.UnregisterGroupTalk();
				// These three buffs are stripped on every exit, whether the bath finished or not.
				this.Actor.BuffManager.RemoveElement(BuffNames.ClaustrophobicManic);
				this.Actor.BuffManager.RemoveElement(BuffNames.SpaceRomance);
				this.Actor.BuffManager.RemoveElement(BuffNames.ClAngerButton);
				// The age extension needs the Finished exit reason, so an early cancel gives
				// nothing. A Sim without an AgingState gets neither the extension nor the notice.
				// With the default tunable, ExtendAgingState receives 1.
				if (definition.mBathType == Definition.BathType.Mud && this.Actor.HasExitReason(ExitReason.Finished))
				{
					AgingState agingState = this.Actor.SimDescription.AgingState;
					if (agingState != null)
					{
						agingState.ExtendAgingState(kMudBathAgeExtension);
						this.Actor.ShowTNSIfSelectable(LocalizeString(this.Actor.IsFemale, "FeelingYounger", new object[] { this.Actor }), StyledNotification.NotificationStyle.kGameMessagePositive);
						(Responder.Instance.HudModel as HudModel).OnSimAgeChanged(this.Actor.ObjectId);
					}
				}
				// Only a completed water bath grants RefreshedStore.
				if (definition.mBathType == Definition.BathType.Water && this.Actor.HasExitReason(ExitReason.Finished))
				{
					this.Actor.BuffManager.AddElement(BuffNames.RefreshedStore, Origin.FromTubTime);
				}
				// val is always true here; EndCommodityUpdates receives it, and Run also returns
				// it.
				bool val = true;
				base.EndCommodityUpdates(val);
				base.AnimateSim("SimExit");
				this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GettingOutOfBath);
				// Releases the tub only if this Sim still owns it; Cleanup repeats the same check
				// in case Run never reaches this point.
				if (this.Target.mSimInTub == this.Actor)
				{
					this.Target.mSimInTub = null;
				}
				base.StandardExit();
				// Frankenstein Sims get a short-out pushed after they leave the water.
				if (this.Actor.SimDescription.IsFrankenstein)
				{
					OccultFrankenstein.PushFrankensteinShortOut(Actor);
				}
				return val;
			}

            /// <summary>
            /// Called on each DoLoop pass. It sends the Jacuzzi fade event, stops robots and runs
            /// group chat among the sauna's users. Once the Sim has soaked past
            /// kBathDurationToRemoveFatigue, it also clears Sore and Sleepy and adds the bath-type
            /// buff paused.
            /// </summary>
            private void LoopUpdate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                EventTracker.SendEvent(EventTypeId.kJacuzziFade, base.Actor, this.Target);
                // A robot receives an exit reason and returns before any of the social or buff
                // work below.
                if (base.Actor.SimDescription.IsRobot)
                {
                    base.Actor.AddExitReason(ExitReason.MaryThresholdReached);
                    return;
                }
                // Group talk needs at least one other member. Each successful DoGroupTalk raises
                // this Sim's liking of every other sauna user by kGroupChatRelationshipBump (5)
                // and sends positive social feedback.
                if (base.Actor.HasGroupTalk && base.Actor.GroupTalkMembers.Count > 1)
                {
                    if (base.Actor.DoGroupTalk(null, null, true))
                    {
                        foreach (Sim other in this.Target.ActorsUsingMe)
                        {
                            if (other != base.Actor)
                            {
                                Relationship relationship = base.Actor.GetRelationship(other, true);
                                relationship.LTR.UpdateLiking(kGroupChatRelationshipBump);
                                SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.InitiateNicely, base.Actor, other, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
                            }
                            // This bump sits outside the other-than-actor check, so it reaches
                            // every Sim in ActorsUsingMe that has a Social motive, including the
                            // bather if listed, by kGroupChatSocialBump (5).
                            if (other.Motives.HasMotive(CommodityKind.Social))
                            {
                                other.Motives.ChangeValue(CommodityKind.Social, kGroupChatSocialBump);
                            }
                        }
                    }
                }
                BatheInWater.Definition definition = this.InteractionDefinition as BatheInWater.Definition;
                // With the default of 30, this triggers once the loop lifetime exceeds 30. The
                // check runs on every later pass, so the removals and paused additions repeat on
                // each update after that point.
                if (definition != null && loopData.mLifeTime > kBathDurationToRemoveFatigue)
                {
                    base.Actor.BuffManager.RemoveElement(BuffNames.Sore);
                    base.Actor.BuffManager.RemoveElement(BuffNames.Sleepy);

                    // The values cast to BuffNames are the mGuid constants of the nested buff
                    // classes: water adds SportsStarWorkout and mud adds InnerPeace. Both are
                    // added paused, and Cleanup unpauses them.
                    if (definition.mBathType == Definition.BathType.Water)
                    {
                        base.Actor.BuffManager.AddElementPaused((BuffNames)SportsStarWorkout.mGuid, Origin.FromTubTime);
                    }

                    if (definition.mBathType == Definition.BathType.Mud)
                    {
                        base.Actor.BuffManager.AddElementPaused((BuffNames)InnerPeace.mGuid, Origin.FromTubTime);
                    }
                }
            }

			/// <summary>
			/// Runs however the interaction ends. It hides and destroys the duck, unpauses both
			/// bath buffs, releases the tub if still held, then calls the base cleanup.
			/// </summary>
			public override void Cleanup()
			{
				GameObject ducky = GameObject.GetObject(mDuckyGuid);
				if (ducky != null)
				{
					ducky.SetOpacity(0f, 0f);
                    ducky.UnParent();
					ducky.Destroy();
				}

                // These values equal SportsStarWorkout.mGuid and InnerPeace.mGuid, the buffs
                // LoopUpdate added paused. Both are unpaused regardless of which bath type ran.
                Actor.BuffManager.UnpauseBuff(11132721365296021523ul);
                Actor.BuffManager.UnpauseBuff(11132721365296021524ul);

				// Clears the lock only when this Sim holds it. A Run that bailed out because the
				// tub was taken therefore cannot release another Sim's claim.
				if (Target != null && Target.mSimInTub == Actor)
				{
					Target.mSimInTub = null;
				}

				base.Cleanup();
			}

			/// <summary>
			/// While bathing, the AsteroidBugBonanza dream is excluded on top of the base
			/// exclusions.
			/// </summary>
			protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
			{
				base.AddExcludedDreams(excludedDreams);
				base.AddExcludedDream(DreamNames.AsteroidBugBonanza);
			}
		}

		/// <summary>
		/// Cooks steamed vegetables at the sauna. It consumes the cheapest vegetable ingredient in
		/// the Sim's inventory, animates with pan and plate props, and hands the finished recipe
		/// food to the Sim to eat.
		/// </summary>
		private sealed class SteamVeggies : Interaction<Sim, SaunaClassic>
		{
			private sealed class Definition : InteractionDefinition<Sim, SaunaClassic, SteamVeggies>
			{
				/// <summary>
				/// Offered only while the actor carries at least one vegetable ingredient;
				/// otherwise it greys out with the NoVeggiesInInventory tooltip.
				/// </summary>
				protected override bool Test(Sim a, SaunaClassic target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (SteamVeggies.GetCheapestVeggies(a) == null)
					{
						greyedOutTooltipCallback = delegate
						{
							return SaunaClassic.LocalizeString(a.IsFemale, "NoVeggiesInInventory", new object[] {a});
						};
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, SaunaClassic target, InteractionObjectPair iop)
				{
					return SaunaClassic.LocalizeString(actor.IsFemale, "SteamVeggies", new object[] { actor });
				}
			}

			/// <summary>
			/// Animation event id on which the pan's steam effect starts.
			/// </summary>
			private const int mVeggieSteamEventTrigger = 902;

			/// <summary>
			/// Pan and plate prop guids, created in Run and destroyed in Cleanup.
			/// </summary>
			private ObjectGuid mPanGuid;

			private ObjectGuid mVeggiesGuid;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The recipe named by the sauna's mRecipeName must be in Recipe.NameToRecipeHash;
				// OnStartup loads RecipeMasterList_store when it is missing.
				if (!this.Actor.RouteToSlot(this.Target, Slot.RoutingPoolWait))
				{
					return false;
				}
				Recipe recipe;
				bool foundVeggies = Recipe.NameToRecipeHash.TryGetValue(this.Target.mRecipeName, out recipe);
				if (!foundVeggies || recipe == null)
				{
					return false;
				}
				// The ingredient is picked again at run time because the inventory can change
				// between Test and Run. It is removed before StandardEntry, so it is spent from
				// this point on.
				Ingredient veggie = SteamVeggies.GetCheapestVeggies(this.Actor);
				if (veggie == null)
				{
					return false;
				}
				this.Actor.Inventory.TryToRemove(veggie);
				base.StandardEntry();

                // Gives the Sim the Cooking skill element before cooking starts.
                this.Actor.SkillManager.AddElement(SkillNames.Cooking);

				base.EnterStateMachine("Sauna_store", "SimEnter", "x", "saunaX");

				// Both props start out of the world; the state machine places them through the
				// FryingPan and SaunaVeggies prop actors.
				mPanGuid = GlobalFunctions.CreateProp("FryingPan", ProductVersion.BaseGame, Sims3.SimIFace.Vector3.OutOfWorld, 0, Sims3.SimIFace.Vector3.UnitZ);
				GameObject pan = GameObject.GetObject(mPanGuid); 
				if (pan != null)
				{
					pan.AddToUseList(this.Actor);  
				}
				mCurrentStateMachine.SetPropActor("FryingPan", mPanGuid);

				mVeggiesGuid = GlobalFunctions.CreateProp("foodSteamedVeggies", ProductVersion.StoreContent, Sims3.SimIFace.Vector3.OutOfWorld, 0, Sims3.SimIFace.Vector3.UnitZ);
                GameObject veggiePlate = GameObject.GetObject(mVeggiesGuid);    
				if (veggiePlate != null)
				{
                    veggiePlate.AddToUseList(this.Actor);  
				}
				
				mCurrentStateMachine.SetPropActor("SaunaVeggies", mVeggiesGuid);

				IFoodContainer result = null;
				// The meal comes from the recipe as one serving at Finest quality, whatever
				// ingredient was used. During the animation its food is made invisible and the
				// serving container is bound as the plate actor.
				result = recipe.CreateFinishedFood(Recipe.MealQuantity.One, Quality.Finest, this.Actor, 0, true);
				
				if (result != null)
				{
					Sims3.Gameplay.Objects.CookingObjects.ServingContainer serveContainer = result as Sims3.Gameplay.Objects.CookingObjects.ServingContainer;
					if (serveContainer != null)
					{   
						serveContainer.GetContainedFood().SetOpacity(0f, 0f);
						base.SetActor("plate", serveContainer);
					}
				}

                // One-shot handler, so the pan's steam starts the first time the animation reaches
                // event 902.
                base.AddOneShotScriptEventHandler(mVeggieSteamEventTrigger, OnAnimationEvent);

				base.BeginCommodityUpdates();
				base.AnimateSim("CookVeggies");
				bool val = true;
				base.EndCommodityUpdates(val);
				base.AnimateSim("SimExit");
				// After SimExit, the food is revealed and a serving container starts its steam.
				// The Sim is then put into a carry, and EatHeldFood is pushed as a continuation on
				// that food.
				if (result != null)
				{
					Sims3.Gameplay.Objects.CookingObjects.ServingContainer serveContainer = result as Sims3.Gameplay.Objects.CookingObjects.ServingContainer;
					if (serveContainer != null)
					{   
					    serveContainer.StartSmokeSteamVFX();
						serveContainer.GetContainedFood().SetOpacity(1f, 0f);
					}
					result.SetOpacity(1f, 0f);
					CarrySystem.EnterWhileHolding(this.Actor, result as ICarryable);
					this.Actor.InteractionQueue.PushAsContinuation(EatHeldFood.Singleton, result, false);
				}
				base.StandardExit();
				return val;
			}

            /// <summary>
            /// Reacts only to the steam event id, and only while the pan prop still exists.
            /// </summary>
            void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (evt.EventId == SteamVeggies.mVeggieSteamEventTrigger)
                {
                    GameObject pan = GameObject.GetObject(mPanGuid);
                    if (pan != null)
                    {
                        this.Target.StartVeggieSteamFX(pan);
                    }
                }
            }

			/// <summary>
			/// Scans the inventory's ingredients whose data key is of item type Vegetable and keeps
			/// the one with the lowest Cost. Strict less-than keeps the first one seen on ties:
			/// costs 5, 3, 3 yield the first 3-cost ingredient. Returns null when none qualifies,
			/// which both Test and Run treat as unavailable.
			/// </summary>
			private static Ingredient GetCheapestVeggies(Sim actor)
			{
				Ingredient ret = null;
				List<Ingredient> ingredients = actor.Inventory.FindAll<Ingredient>(false);
				if (ingredients != null && ingredients.Count > 0)
				{
					foreach (Ingredient i in ingredients)
					{
						if (i.Data != null && ItemTypes.IsOfType(i.Data.Key, "Vegetable"))
						{
							if (ret == null || i.Cost < ret.Cost)
							{
								ret = i;
							}
						}
					}
				}
				return ret;
			}

			/// <summary>
			/// Destroys whichever props still exist. It then stops the vegetable steam, whose
			/// handle the sauna holds even though the effect is parented to the pan.
			/// </summary>
			public override void Cleanup()
			{
				GameObject pan = GameObject.GetObject(mPanGuid);
				if (pan != null)
				{
					pan.SetOpacity(0f, 0f);
                    pan.UnParent();
					pan.Destroy();
				}
				GameObject veggies = GameObject.GetObject(mVeggiesGuid);
				if(veggies != null)
				{
					veggies.SetOpacity(0f, 0f);
					veggies.UnParent();
					veggies.Destroy();
				}
                Target.StopVeggieSteamFX();
				base.Cleanup();
			}
		}

		/// <summary>
		/// Pours water on the stones, which starts stone steam and fog, and gives Fun to every Sim
		/// near the sauna. The Sim then sits for a random wait with group chat and may queue
		/// another pour.
		/// </summary>
		private sealed class MakeSteam : Interaction<Sim, SaunaClassic>
		{
			private sealed class Definition : InteractionDefinition<Sim, SaunaClassic, MakeSteam>
			{
				/// <summary>
				/// Only visually pregnant Sims are refused, and without a tooltip.
				/// </summary>
				protected override bool Test(Sim a, SaunaClassic target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.SimDescription.IsVisuallyPregnant) return false;

					return true;
				}

				protected override string GetInteractionName(Sim actor, SaunaClassic target, InteractionObjectPair iop)
				{
					return SaunaClassic.LocalizeString(actor.IsFemale, "MakeSteam", new object[] { actor });
				}
			}

			/// <summary>
			/// Animation event id on which the stones' steam starts.
			/// </summary>
			private const int mSteamyStoneTrigger = 900;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!this.Actor.RouteToSlot(this.Target, Slot.RoutingPoolWait))
				{
					return false;
				}


                // Ghosts keep their outfit; everyone else changes into the bathing outfit.
                if (!this.Actor.HasTrait(TraitNames.Ghost))
                {
                    this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToBathe);
                }

				base.StandardEntry();

				base.EnterStateMachine("Sauna_store", "SimEnter", "x", "saunaX");

				
				// Registered before AnimateSim so that the event fired during PourWater reaches
				// OnAnimationEvent.
				base.AddOneShotScriptEventHandler(mSteamyStoneTrigger, OnAnimationEvent);
				base.BeginCommodityUpdates();
				base.AnimateSim("PourWater");
				bool val = true;
				base.EndCommodityUpdates(val);
				base.AnimateSim("SimExit");

                // Each Sim within 4 units and in the sauna's room gains kFunBoostForSteam (15) Fun
                // once per pour, the pourer included when in range.
                List<Sim> sims = Target.GetSimsInFootprint();
                foreach (Sim actor in sims)
                {
                    actor.Motives.ChangeValue(CommodityKind.Fun, kFunBoostForSteam);
                }
				
				// The Sim leaves the pour stance, but the interaction keeps running into the
				// sitting phase below.
				base.StandardExit(true, false);

				// Sit runs nested and synchronously. If it fails, Run returns true without any
				// waiting.
				InteractionInstance interaction = Sit.Singleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), false, false);
				bool success = interaction.RunInteraction();
				if (success)
				{
					base.BeginCommodityUpdates();
					float minSitWaitTime = Sim.MinSitWaitTime;
					float maxSitWaitTime = Sim.MaxSitWaitTime;
					this.Actor.ClearExitReasons();
					this.Actor.RegisterGroupTalk();
					// The wait length is drawn from a Gaussian between Sim.MinSitWaitTime and
					// Sim.MaxSitWaitTime and measured in sim minutes from now.
					float maxSitWaitTime2 = RandomUtil.RandomFloatGaussianDistribution(minSitWaitTime, maxSitWaitTime);
					DateAndTime now = SimClock.CurrentTime();
					// Waits in kWaitForExitReasonDefaultTime slices until an exit reason arrives
					// or the random wait elapses. Each slice may run a group chat with the same
					// liking and Social bumps as the bath.
					while (!this.Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Default))
					{
						if (this.Actor.ShouldDoGroupTalk() && this.Actor.DoGroupTalk(null, null, true))
						{
							foreach (Sim other in this.Target.ActorsUsingMe)
							{
								if (other != this.Actor)
								{
									Relationship relationship = this.Actor.GetRelationship(other, true);
									relationship.LTR.UpdateLiking(kGroupChatRelationshipBump);
									SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.InitiateNicely, this.Actor, other, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
								}
								if (other.Motives.HasMotive(CommodityKind.Social))
								{
									other.Motives.ChangeValue(CommodityKind.Social, kGroupChatSocialBump);
								}
							}
						}
						if (SimClock.ElapsedTime(TimeUnit.Minutes, now) > maxSitWaitTime2)
						{
							break;
						}
					}
					this.Actor.UnregisterGroupTalk();
					base.EndCommodityUpdates(true);
					// Chains another pour only when the interaction was not cancelled, nothing
					// else is queued and the coin flip passes, so about half of uninterrupted
					// sessions repeat. The new instance keeps this one's autonomy flag.
					if (!base.Cancelled && this.Actor.InteractionQueue.GetNextInteraction() == null && RandomUtil.CoinFlip())
					{
						this.Actor.InteractionQueue.Add(MakeSteam.Singleton.CreateInstance(this.Target, this.Actor, this.Actor.InheritedPriority(), base.Autonomous, true));
					}
				}
				return val;
			}

            void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (evt.EventId == MakeSteam.mSteamyStoneTrigger)
                {
                    this.Target.StartStonesSteamFX();
                }
            }

			/// <summary>
			/// Only the base cleanup runs here; the stone steam keeps running until the next
			/// restart or the sauna's own Cleanup.
			/// </summary>
			public override void Cleanup()
			{
                base.Cleanup();
			}
		}

        /// <summary>
        /// WooHoo variant of the nested seated cuddle for Sims on the sauna benches. There is one
        /// definition per TryingFor value, and each is attached to the sitting posture in
        /// StateMachineEnterAndSit.
        /// </summary>
        public class CuddleSeatedWooHooSauna : NestedCuddleInteraction
        {
            /// <summary>
            /// Plain WooHoo, or a baby attempt biased toward one gender.
            /// </summary>
            public enum TryingFor
            {
                TryForNothing,
                TryForGirl,
                TryForBoy
            }

            private bool mPrivacyFailed = true;
            private const int mSteamyStoneTrigger = 900;

	        private WooHooPrivacySituation mSituation;
	        /// <summary>
	        /// Created on the first fade-out event and disposed in Cleanup.
	        /// </summary>
	        private ReactionBroadcaster mReactToSocialBroadcaster;
            /// <summary>
            /// The sauna the actor sits in, captured at Run so the steam event can reach it.
            /// </summary>
            private SaunaClassic mSauna;

            protected override bool Run()
            {
                // The woohoo's animation events reach the handlers below: the stones steam in the
                // sauna the actor sits in, and the baby check runs when trying for a baby.
                mSauna = Actor.Posture.Container as SaunaClassic;
                // Handlers are registered after entering the Sauna_store machine and before
                // SimExit plays; base.Run then carries out the nested cuddle itself.
                EnterStateMachine("Sauna_store", "SimEnter", "x");
                foreach (uint eventId in new uint[] { 110, 111, 120, 121, mSteamyStoneTrigger })
                {
                    AddOneShotScriptEventHandler(eventId, OnAnimationEvent);
                }
                // Event 101 gets the baby check only for the TryForBoy and TryForGirl definitions.
                if ((InteractionDefinition as Definition).mTryingFor != TryingFor.TryForNothing)
                {
                    AddOneShotScriptEventHandler(101, OnBabyCheckEvent);
                }
                AnimateSim("SimExit");
                return base.Run();
            }

            /// <summary>
            /// Event 110 fades both Sims out and starts the jealousy broadcaster, and 111 fades
            /// them back in. Event 120 forces the censor and 121 returns it to automatic, while 900
            /// starts stone steam on mSauna. Any other id does nothing.
            /// </summary>
            void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (evt.EventId == 110)
                {
                    this.Actor.FadeOut();
                    this.Target.FadeOut();
                    StartJealousyBroadcaster();
                    return;
                }
                if (evt.EventId == 111)
                {
                    this.Actor.FadeIn();
                    this.Target.FadeIn();
                    return;
                }
                if (evt.EventId == 120)
                {
                    EnableDisableCensor(true);
                    return;
                }
                if (evt.EventId == 121)
                {
                    EnableDisableCensor(false);
                    return;
                }
                if (evt.EventId == mSteamyStoneTrigger)
                {
                    mSauna.StartStonesSteamFX();
                    return;
                }
            }

            /// <summary>
            /// Pregnancy needs ShouldImpregnate to pass with kBabyMadeChance (20) and Start to
            /// succeed. The pregnancy is then read from the Target if its description has one,
            /// otherwise from the Actor.
            /// </summary>
            void OnBabyCheckEvent(StateMachineClient smc, IEvent evt)
            {
                if (Pregnancy.ShouldImpregnate(this.Actor, this.Target, SaunaClassic.kBabyMadeChance) && Pregnancy.Start(this.Actor, this.Target))
                {
                    Sim parent = this.Actor;
                    if (this.Target.SimDescription.Pregnancy != null)
                    {
                        parent = this.Target;
                    }
                    // Weighted pick over kBabyTraitChance {30, 50, 40}: index 0 adds no trait, 1
                    // forces Hydrophobic and 2 forces PartyAnimal. Hydrophobic carries 50 of the
                    // 120 total weight.
                    float trait = RandomUtil.GetWeightedIndex(kBabyTraitChance);
                    if (trait == 1)
                    {
                        parent.SimDescription.Pregnancy.SetForcedBabyTrait(TraitNames.Hydrophobic);
                    }
                    else if (trait == 2)
                    {
                        parent.SimDescription.Pregnancy.SetForcedBabyTrait(TraitNames.PartyAnimal);
                    }

                    Audio.StartSound("sting_baby_conception");
                    Definition iiDef = this.InteractionDefinition as Definition;
                    if (iiDef != null)
                    {
                        // Fifty calls to IncreaseMaleChance or IncreaseFemaleChance bias the baby
                        // toward the chosen gender. Plain WooHoo never reaches here, because it
                        // registers no 101 handler.
                        if (iiDef.mTryingFor == TryingFor.TryForBoy)
                        {
                            for (int i = 0; i < 50; i++)
                            { parent.SimDescription.Pregnancy.IncreaseMaleChance(); }
                        }
                        else if (iiDef.mTryingFor == TryingFor.TryForGirl)
                        {
                            for (int i = 0; i < 50; i++)
                            { parent.SimDescription.Pregnancy.IncreaseFemaleChance(); }
                        }
                    }
                }
            }

            /// <summary>
            /// Creates the broadcaster and sends cheating events at most once per instance, because
            /// later calls find the broadcaster already set. The master also forwards the call to
            /// its linked instance, so both Sims broadcast.
            /// </summary>
            private void StartJealousyBroadcaster()
            {
                if (mReactToSocialBroadcaster == null)
                {
                    mReactToSocialBroadcaster = new ReactionBroadcaster(
                        this.Actor, 
                        Conversation.ReactToSocialParams, 
                        SocialComponent.ReactToJealousEventHigh);
                    SocialComponent.SendCheatingEvents(this.Actor, this.Target, !Rejected);
                }
                if (IsMaster)
                {
                    (LinkedInteractionInstance as CuddleSeatedWooHooSauna).StartJealousyBroadcaster();
                }
            }

            /// <summary>
            /// Disposes the broadcaster and exits the privacy situation if set. It then returns the
            /// censor to automatic, so an interruption between events 120 and 121 does not leave it
            /// forced on.
            /// </summary>
            public override void Cleanup()
            {
                if (mReactToSocialBroadcaster != null)
                {
                    mReactToSocialBroadcaster.Dispose();
                    mReactToSocialBroadcaster = null;
                }
                if (mSituation != null)
                {
                    mSituation.Exit();
                    mSituation = null;
                }
                EnableDisableCensor(false);
                base.Cleanup();
            }

            /// <summary>
            /// Applied to each Sim separately, and only to a Sim not in the Everyday outfit
            /// category. Enabling forces the sex censor; disabling hands control back to
            /// AutoEnableCensor.
            /// </summary>
            private void EnableDisableCensor(bool enable)
            {
                if (this.Actor.CurrentOutfitCategory != OutfitCategories.Everyday)
                {
                    if (enable)
                    {
                        this.Actor.EnableCensor(Sim.CensorType.Sex);
                    }
                    else
                    {
                        this.Actor.AutoEnableCensor();
                    }
                }
                if (this.Target.CurrentOutfitCategory != OutfitCategories.Everyday)
                {
                    if (enable)
                    {
                        this.Target.EnableCensor(Sim.CensorType.Sex);
                    }
                    else
                    {
                        this.Target.AutoEnableCensor();
                    }
                }
            }

            protected class Definition : InteractionDefinition<Sim, Sim, CuddleSeatedWooHooSauna>
            {

                public TryingFor mTryingFor;

                public Definition()
                    : base()
                {
                }

	            public Definition(TryingFor desired)
                {
		            this.mTryingFor = desired;
	            }

                /// <summary>
                /// Neither Sim may be visually pregnant, and both must pass the stock seated cuddle
                /// test. Plain WooHoo then needs CanGetRomantic, while baby attempts need
                /// Pregnancy.CanTryForBaby, which may set its own tooltip. A hydrophobic Sim on
                /// either side turns an otherwise allowed option into a greyed-out one.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsVisuallyPregnant || target.SimDescription.IsVisuallyPregnant) return false;

                    bool test = NestedSocialInteraction<CuddleSeated>.Test(a, target);
                    if (test)
                    {
                        bool flag = false;
                        if (mTryingFor == TryingFor.TryForNothing)
                        {
                            flag = a.CanGetRomantic(target, true);
                        }
                        else
                        {
                            flag = Pregnancy.CanTryForBaby(a, target, ref greyedOutTooltipCallback);
                        }
                        if (flag)
                        {
                            if (a.HasTrait(TraitNames.Hydrophobic) || target.HasTrait(TraitNames.Hydrophobic))
                            {
                                greyedOutTooltipCallback = delegate
                                {
                                    return LocalizeString(a.IsFemale, "HydrophobicNotAllowed", new object[] { a });
                                };
                                return false;
                            }
                        }
                        return flag;
                    }
                    
                    return false;
                }

                /// <summary>
                /// Picks the TryForBoy, TryForGirl or WooHoo label from mTryingFor, each formatted
                /// with both Sims.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (this.mTryingFor == TryingFor.TryForBoy)
                    {
                        return LocalizeString(actor.IsFemale, "TryForBoy", new object[]
					    {
						    actor,
						    target
					    });
                    }
                    if (this.mTryingFor == TryingFor.TryForGirl)
                    {
                        return LocalizeString(actor.IsFemale, "TryForGirl", new object[]
					    {
						    actor,
						    target
					    });
                    }
                    return LocalizeString(actor.IsFemale, "WooHoo", new object[]
					{
						actor,
						target
					});
                }

                /// <summary>
                /// A one-entry path, the WoohooPath label plus an ellipsis, so the three variants
                /// sit under one shared path entry.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string[] array = new string[1];
                    array[0] = LocalizeString(isFemale, "WoohooPath", new object[0]) + Localization.Ellipsis;
                    return array;
                }
            }

            /// <summary>
            /// One singleton per TryingFor value; StateMachineEnterAndSit adds all three to the
            /// sitting posture.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(TryingFor.TryForNothing);

            public static readonly InteractionDefinition TryForBoySingleton = new Definition(TryingFor.TryForBoy);

            public static readonly InteractionDefinition TryForGirlSingleton = new Definition(TryingFor.TryForGirl);
        }

        /// <summary>
        /// Initiator side of a seated cuddle on the benches. It moves next to the target if needed,
        /// queues StartSaunaSeatedCuddleB on the target and synchronizes with it. On acceptance it
        /// queues a linked pair of CuddleSeated interactions.
        /// </summary>
        public class StartSaunaSeatedCuddleA : SocialInteractionBase
        {
            public class Definition : InteractionDefinition<Sim, Sim, StartSaunaSeatedCuddleA>
            {
                /// <summary>
                /// Refused when either Sim is visually pregnant, or when the actor's current
                /// interaction is already a cuddle with this target.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.SimDescription.IsVisuallyPregnant) return false;

                    if (target.SimDescription.IsVisuallyPregnant) return false;

                    InteractionInstance currentInteraction = a.CurrentInteraction;
                    if (currentInteraction != null && currentInteraction.Target == target)
                    {
                        if ((currentInteraction is CuddleSeated) || (currentInteraction is NestedCuddleInteraction))
                        {
                            return false;
                        }
                    }
                    return a.CanGetRomantic(target, false) && Definition.CanCuddle(a, target, ref greyedOutTooltipCallback, true);
                }

                /// <summary>
                /// The actor must sit on a LoungeChair seat of a seating group. A seated target
                /// must also be on a LoungeChair and either be adjacent already or have an empty
                /// seat beside it; otherwise the AdjacentSeatUnavailible tooltip greys the option
                /// out. A target with no seat passes only when standingAllowed is set and the actor
                /// has a free adjacent seat. Every other case returns false.
                /// </summary>
                public static bool CanCuddle(Sim actor, Sim target, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool standingAllowed)
                {
                    if (actor.SimDescription.IsVisuallyPregnant) return false;

                    // An actor indoors at home cannot cuddle a visitor who has not been greeted on
                    // that home lot.
                    if (actor.IsAtHome && !actor.IsOutside && !target.IsAtHome && !target.IsGreetedOnLot(actor.LotHome))
                    {
                        return false;
                    }
                    // A Sim performing a service qualifies only while socializing in a visit
                    // situation.
                    if (target.IsPerformingAService && !VisitSituation.IsSocializing(target))
                    {
                        return false;
                    }
                    IHasSeatingGroup hasSeatingGroup = actor.Posture.Container as IHasSeatingGroup;
                    if (hasSeatingGroup != null)
                    {
                        Seat myCurrentSeat = hasSeatingGroup.SeatingGroup[actor];
                        Seat target2 = hasSeatingGroup.SeatingGroup[target];
                        if (myCurrentSeat != null)
                        {
                            if (myCurrentSeat.SitStyle != SitStyle.LoungeChair)
                            {
                                return false;
                            }
                            if (target2 != null)
                            {
                                if (target2.SitStyle != SitStyle.LoungeChair)
                                {
                                    return false;
                                }
                                if (myCurrentSeat.IsAdjacentTo(target2))
                                {
                                    return true;
                                }
                                Seat seat2 = target2.GetEmptyAdjacentSeat();
                                if (seat2 != null)
                                {
                                    return true;
                                }
                                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Plumbing/HotTubBase:AdjacentSeatUnavailible", new object[0]));
                                return false;
                            }
                            else if (standingAllowed)
                            {
                                Seat target3 = myCurrentSeat.GetEmptyAdjacentSeat();
                                return !(target3 == null);
                            }
                        }
                    }
                    return false;
                }

                /// <summary>
                /// CuddleInvite when the actor is in a socializing posture on a different container
                /// from the target; plain Cuddle otherwise.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    bool flag = actor.Posture.Satisfies(CommodityKind.Socializing, null);
                    if (flag && actor.Posture.Container != target.Posture.Container)
                    {
                        return LocalizeString(actor.IsFemale, "CuddleInvite", new object[0]);
                    }
                    return LocalizeString(actor.IsFemale, "Cuddle", new object[0]);
                }
            }
            public static readonly InteractionDefinition Singleton = new StartSaunaSeatedCuddleA.Definition();
            
            [Tunable]
            public static int kTargetLookAtPriority = Sim.LookAtPriorityForSocializingSim;

            /// <summary>
            /// Timeout passed to each WaitForSynchronizationLevelWithSim call in Run.
            /// </summary>
            [Tunable]
            public static int kHowLongToWaitForOtherToArrive = 50;
            /// <summary>
            /// Bounds for RouteAway after a rejection, used by both the initiator and the
            /// responder.
            /// </summary>
            [Tunable, TunableComment("The minimum distance a sim will move away when rejected")]
            public static float kMinDistanceToMoveAwayWhenRejected = 3f;

            [TunableComment("The maximum distance a sim will move away when rejected"), Tunable]
            public static float kMaxDistanceToMoveAwayWhenRejected = 7f;
            private ReactionBroadcaster mReactToSocialBroadcaster;
            protected override bool Run()
            {
                Actor.GreetSimOnMyLotIfPossible(Target);
                // The seat lookups below assume the actor now sits in a container with a seating
                // group; seat2 is null when the target has no seat there.
                Seat.EnsureLivingChairPosture(Actor);
                IHasSeatingGroup hasSeatingGroup = Actor.Posture.Container as IHasSeatingGroup;
                Seat seat = hasSeatingGroup.SeatingGroup[Actor];
                Seat seat2 = hasSeatingGroup.SeatingGroup[Target];
                if (!base.SafeToSync())
                {
                    return false;
                }
                Actor.LookAtManager.SetInteractionLookAt(Target, StartSaunaSeatedCuddleA.kTargetLookAtPriority, LookAtJointFilter.Face);
                // If the target sits somewhere not adjacent, the actor moves to the empty seat
                // beside the target and retries. A seat change and a fresh StartSaunaSeatedCuddleA
                // are pushed as continuations, and this instance returns true without starting the
                // social. No free seat there means failure.
                if (seat2 != null && !seat2.IsAdjacentTo(seat))
                {
                    Seat emptyAdjacentSeat = seat2.GetEmptyAdjacentSeat(Actor);
                    if (emptyAdjacentSeat != null)
                    {
                        InteractionInstance interaction = seat.CreateChangeSeatInteraction(emptyAdjacentSeat, GetPriority(), Autonomous, CancellableByPlayer);
                        StartSaunaSeatedCuddleA i = (StartSaunaSeatedCuddleA.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as StartSaunaSeatedCuddleA);
                        Actor.InteractionQueue.PushAsContinuation(interaction, true);
                        Actor.InteractionQueue.PushAsContinuation(i, true);
                        return true;
                    }
                    return false;
                }
                // Responder half for the target. It receives both seats and is linked to this
                // instance so their sync levels pair up.
                InteractionInstance continuation = StartSaunaSeatedCuddleB.Singleton.CreateInstance(Actor, Target, GetPriority(), false, CancellableByPlayer);
                StartSaunaSeatedCuddleB result = continuation as StartSaunaSeatedCuddleB;
                result.SeatX = seat;
                result.SeatY = seat2;
                LinkedInteractionInstance = result;
                Target.InteractionQueue.Add(continuation);

                // A medium jealousy broadcaster and cheating events go out as soon as the target
                // has been asked.
                mReactToSocialBroadcaster = new ReactionBroadcaster(
                    this.Actor,
                    Conversation.ReactToSocialParams,
                    SocialComponent.ReactToJealousEventMedium);
                SocialComponent.SendCheatingEvents(this.Actor, this.Target, !Rejected);

                // The actor becomes master at level One, with the target at Zero. Each wait below
                // gives up after kHowLongToWaitForOtherToArrive (50) and makes Run return false.
                Actor.SynchronizationRole = Sim.SyncRole.Master;
                Actor.SynchronizationLevel = Sim.SyncLevel.One;
                Actor.SynchronizationTarget = Target;
                Target.SynchronizationLevel = Sim.SyncLevel.Zero;
                if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.One, (float)StartSaunaSeatedCuddleA.kHowLongToWaitForOtherToArrive))
                {
                    return false;
                }
                // StartSocial settles Rejected, which is then handed to the responder through its
                // Reject field.
                base.StartSocial("Cuddle");
                result.Reject = Rejected;
                if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Two, (float)StartSaunaSeatedCuddleA.kHowLongToWaitForOtherToArrive))
                {
                    return false;
                }
                // On rejection, adjacent Sims play the CuddleReject states across x, y and both
                // seat actors, and the target routes 3 to 7 units away. Otherwise the actor shows
                // a trait-based reaction, checked in this order: HopelessRomantic, Clingy, Snob or
                // FashionVictim, and Ew for everyone else.
                if (Rejected)
                {
                    if (Seat.SimsAreAdjacent(Actor, Target))
                    {
                        Seat.EnsureLivingChairPosture(Target);
                        // Mirrored when the target's seat is the one to the right of the actor's
                        // seat.
                        bool flag2 = seat2 == seat.Right;
                        base.EnterStateMachine("SeatingCuddle", "EnterSitting", "x", "y");
                        this.mCurrentStateMachine.EnterState("y", "EnterSitting");
                        this.mCurrentStateMachine.EnterState("SeatX", "EnterSitting");
                        this.mCurrentStateMachine.EnterState("SeatY", "EnterSitting");
                        base.SetActor("SeatX", seat.Host);
                        base.SetParameter("SuffixX", seat.IKSuffix);
                        base.SetActor("SeatY", seat2.Host);
                        base.SetParameter("SuffixY", seat2.IKSuffix);
                        base.SetActor("surface", seat.Host);
                        base.SetParameter("IsMirrored", flag2);
                        // IsHottub reflects whether the actor's seat implements IHotTubSeat.
                        bool flag3 = seat is IHotTubSeat;
                        base.SetParameter("IsHottub", flag3);
                        this.mCurrentStateMachine.RequestState(false, "x", "CuddleReject");
                        this.mCurrentStateMachine.RequestState(false, "SeatX", "CuddleReject");
                        this.mCurrentStateMachine.RequestState(false, "SeatY", "CuddleReject");
                        this.mCurrentStateMachine.RequestState(true, "y", "CuddleReject");
                        this.mCurrentStateMachine.RequestState(null, "ExitSitting");
                        Target.RouteAway(StartSaunaSeatedCuddleA.kMinDistanceToMoveAwayWhenRejected, StartSaunaSeatedCuddleA.kMaxDistanceToMoveAwayWhenRejected, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true, RouteDistancePreference.NoPreference);
                    }
                    else if (Actor.TraitManager.HasElement(TraitNames.HopelessRomantic))
                    {
                        Actor.PlayReaction(ReactionTypes.NoRouteToTarget, ReactionSpeed.NowOrNever);
                    }
                    else if (Actor.TraitManager.HasElement(TraitNames.Clingy))
                    {
                        Actor.PlayReaction(ReactionTypes.Miss, ReactionSpeed.NowOrNever);
                    }
                    else if (Actor.TraitManager.HasAnyElement(new TraitNames[]
					{
						TraitNames.Snob,
						TraitNames.FashionVictim
					}))
                    {
                        Actor.PlayReaction(ReactionTypes.Ugh, ReactionSpeed.NowOrNever);
                    }
                    else
                    {
                        Actor.PlayReaction(ReactionTypes.Ew, ReactionSpeed.NowOrNever);
                    }
                    return false;
                }
                // Check again that the sims are still adjacent. This will make the interaction appear
                // to fail, but both sims have done most of the animation which is good.
                Actor.SynchronizationLevel = Sim.SyncLevel.Four;
                if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Four, (float)StartSaunaSeatedCuddleA.kHowLongToWaitForOtherToArrive))
                {
                    return false;
                }
                // If the Sims are not adjacent after all, the actor's posture machine plays
                // routeFail and no cuddle is started.
                if (!Seat.SimsAreAdjacent(Actor, Target))
                {
                    Actor.Posture.CurrentStateMachine.RequestState("x", "routeFail");
                    return false;
                }
                // The target may have sat down during the responder's run, so seat2 is looked up
                // again when it was null.
                if (seat2 == null)
                {
                    seat2 = hasSeatingGroup.SeatingGroup[Target];
                }
                // Two CuddleSeated instances at zero priority, one per Sim, share seats X and Y.
                // The actor's instance adopts this social's effect and is linked to the target's.
                // Cuddle-start and social-start events are sent for both sides before either is
                // queued.
                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Zero);
                CuddleSeated cuddleSeated = (CuddleSeated.Singleton.CreateInstance(Target, Actor, priority, false, base.CancellableByPlayer) as CuddleSeated);
                cuddleSeated.AdoptSocialEffect(this);
                cuddleSeated.SeatX = seat;
                cuddleSeated.SeatY = seat2;
                CuddleSeated cuddleSeated2 = (CuddleSeated.Singleton.CreateInstance(Actor, Target, priority, false, base.CancellableByPlayer) as CuddleSeated);
                cuddleSeated2.SeatX = seat;
                cuddleSeated2.SeatY = seat2;
                cuddleSeated.LinkedInteractionInstance = cuddleSeated2;
                EventTracker.SendEvent(new SocialEvent(EventTypeId.kStartedCuddle, Actor, Target, "Cuddle", false, !Rejected, false, CommodityTypes.Undefined));
                EventTracker.SendEvent(new SocialEvent(EventTypeId.kStartedCuddle, Target, Actor, "Cuddle", true, !Rejected, false, CommodityTypes.Undefined));
                EventTracker.SendEvent(EventTypeId.kSocialInteractionStarted, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kSocialInteractionStarted, Target, Actor);
                Actor.InteractionQueue.Add(cuddleSeated);
                Target.InteractionQueue.Add(cuddleSeated2);
                // Always true at this point, since a rejection returned earlier.
                return !Rejected;
            }
            /// <summary>
            /// Disposes the jealousy broadcaster before the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mReactToSocialBroadcaster != null)
                {
                    mReactToSocialBroadcaster.Dispose();
                    mReactToSocialBroadcaster = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Responder half queued on the target by StartSaunaSeatedCuddleA. It gets the target onto
        /// a bench next to the initiator, or acts out a rejection, and signals the initiator
        /// through sync levels.
        /// </summary>
        public class StartSaunaSeatedCuddleB : SocialInteractionBase
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, StartSaunaSeatedCuddleB>
            {
                /// <summary>
                /// Always passes; the checks were made on the initiator's side.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new StartSaunaSeatedCuddleB.Definition();
            [Tunable]
            public static int kTargetLookAtPriority = Sim.LookAtPriorityForSocializingSim;

            /// <summary>
            /// Set by the initiator: SeatX is the initiator's seat, and SeatY is the target's seat
            /// at the time of asking, possibly null.
            /// </summary>
            public Seat SeatX;

            public Seat SeatY;

            /// <summary>
            /// Copied from the initiator's Rejected after StartSocial.
            /// </summary>
            public bool Reject;
            protected override bool Run()
            {
                if (!StartSync(false))
                {
                    return false;
                }
                Actor.LookAtManager.SetInteractionLookAt(Target, StartSaunaSeatedCuddleB.kTargetLookAtPriority, LookAtJointFilter.Face);
                // SeatY is dropped when this Sim no longer sits in it, which forces the routing
                // branch below.
                if (SeatY != null && SeatY.ContainedSim != Actor)
                {
                    SeatY = null;
                }
                if (SeatY == null)
                {
                    // The candidates are the left and right neighbours of the initiator's seat
                    // that this Sim may use. RouteToUnusedPart picks one and fails when none can
                    // be reached.
                    List<PartData> slots = new List<PartData>();
                    if (PartData.CanBeUsedBy(SeatX.Left, base.Actor))
                    {
                        slots.Add(SeatX.Left);
                    }
                    if (PartData.CanBeUsedBy(SeatX.Right, base.Actor))
                    {
                        slots.Add(SeatX.Right);
                    }
                    Slot slot;
                    PartData item;
                    if (!Actor.RouteToUnusedPart(slots, null, out slot, out item))
                    {
                        return false;
                    }

                    // On rejection this Sim turns to the initiator, looks puzzled, reports level
                    // Two, finishes the link and routes 3 to 7 units away, then returns true.
                    if (Reject)
                    {
                        Actor.RouteTurnToFace(Target.Position);
                        Actor.PlayReaction(ReactionTypes.Quizzical, ReactionSpeed.ImmediateWithoutOverlay);
                        Actor.SynchronizationLevel = Sim.SyncLevel.Two;
                        FinishLinkedInteraction(false);
                        WaitForSyncComplete();
                        Actor.RouteAway(SaunaClassic.StartSaunaSeatedCuddleA.kMinDistanceToMoveAwayWhenRejected, SaunaClassic.StartSaunaSeatedCuddleA.kMaxDistanceToMoveAwayWhenRejected, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true, RouteDistancePreference.NoPreference);
                        return true;
                    }
                    // The sauna is taken from SeatX's container, falling back to SeatY; without a
                    // sauna the responder fails.
                    SaunaClassic actorContainer = null;
                    if (SeatX != null)
                    {
                        actorContainer = SeatX.Container as SaunaClassic;
                    }
                    if (actorContainer == null && SeatY != null)
                    {
                        actorContainer = SeatY.Container as SaunaClassic;
                    }
                    if (actorContainer == null)
                    {
                        return false;
                    }
                    // Sit runs synchronously. On failure the initiator is released at level Two
                    // and the link is finished as unsuccessful.
                    InteractionInstance interaction = Sit.Singleton.CreateInstance(actorContainer, Actor, Actor.InheritedPriority(), false, false);
                    bool success = interaction.RunInteraction();
                    if (!success)
                    {
                        Actor.SynchronizationLevel = Sim.SyncLevel.Two;
                        FinishLinkedInteraction(false);
                        WaitForSyncComplete();
                        return false;
                    }
                }
                // Success sets level Four, which the initiator waits for before it checks
                // adjacency.
                Seat.EnsureLivingChairPosture(Actor);
                Actor.SynchronizationLevel = Sim.SyncLevel.Four;
                FinishLinkedInteraction(false);
                WaitForSyncComplete();
                return true;
            }

        }

        /// <summary>
        /// Immediate toggle of the waterfall flag; SetWaterfallMaterial then applies the matching
        /// material and starts or stops the effect. The label names the action, so WaterfallOff
        /// shows while the water flows.
        /// </summary>
        private sealed class ToggleWaterfall : ImmediateInteraction<Sim, SaunaClassic>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, SaunaClassic, ToggleWaterfall>
            {
                protected override bool Test(Sim a, SaunaClassic target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, SaunaClassic target, InteractionObjectPair iop)
                {
                    if (target.mWaterfallFlowing)
                    {
                        return LocalizeString(actor.IsFemale, "WaterfallOff");
                    }
                    return LocalizeString(actor.IsFemale, "WaterfallOn");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                this.Target.mWaterfallFlowing = !this.Target.mWaterfallFlowing;
                Target.SetWaterfallMaterial();
                return true;
            }
        }
        #endregion

        #region Buffs
        /// <summary>
        /// Buff that water baths add paused. While present, its instance runs a repeating alarm
        /// that sets the holder's Hygiene to 100, and it blocks BuffFatigued.
        /// </summary>
        public class SportsStarWorkout : Buff
		{
			public class BuffInstanceSportsStarWorkout : BuffInstance
			{
				/// <summary>
				/// Holder recorded in OnAddition; the alarm is registered on this Sim.
				/// </summary>
				public Sim mAffectedSim;

				/// <summary>
				/// Invalid while no alarm runs. The guard in StartRepeatingAlarm uses it so that a
				/// second start does not add a second alarm.
				/// </summary>
				private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

				public BuffInstanceSportsStarWorkout()
				{
				}

				public BuffInstanceSportsStarWorkout(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
					: base(buff, buffGuid, effectValue, timeoutCount)
				{
				}

				/// <summary>
				/// Copies the buff, guid, effect value and timeout count, but not the holder or the
				/// alarm handle.
				/// </summary>
				public override BuffInstance Clone()
				{
					return new BuffInstanceSportsStarWorkout(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				}

				internal void StartRepeatingAlarm(bool startAlarm)
				{
					if (startAlarm)
					{
						if (this.mRepeatingAlarm == AlarmHandle.kInvalidHandle)
						{
							// First firing at 0 minutes, then every kBuffResetMotivesFrequency (5)
							// sim minutes.
							this.mRepeatingAlarm = this.mAffectedSim.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(ResetFatigueCallback), kBuffResetMotivesFrequency, TimeUnit.Minutes, "Enchantment Alarm", AlarmType.AlwaysPersistedDoubleTime);
						}
					}
					else
					{
						if (this.mRepeatingAlarm != AlarmHandle.kInvalidHandle)
						{
							this.mAffectedSim.RemoveAlarm(this.mRepeatingAlarm);
							this.mRepeatingAlarm = AlarmHandle.kInvalidHandle;
						}
					}
				}

				private void ResetFatigueCallback()
				{
					// Sets Hygiene to 100 on each firing.
					mAffectedSim.Motives.SetValue(CommodityKind.Hygiene, 100);
				}
			}

			/// <summary>
			/// GUID that the bath's LoopUpdate uses to add this buff and its Cleanup uses to
			/// unpause it.
			/// </summary>
			public const ulong mGuid = 11132721365296021523UL;

			public SportsStarWorkout(Buff.BuffData info)
				: base(info)
			{
			}

			/// <summary>
			/// Records the holder before starting the alarm, because the alarm is added on that
			/// Sim.
			/// </summary>
			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				BuffInstanceSportsStarWorkout sportsStarWorkoutEnchantment = bi as BuffInstanceSportsStarWorkout;
				sportsStarWorkoutEnchantment.mAffectedSim = bm.Actor;
				sportsStarWorkoutEnchantment.StartRepeatingAlarm(true);
			}

			/// <summary>
			/// Stops the alarm; the holder reference stays set.
			/// </summary>
			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				BuffInstanceSportsStarWorkout sportsStarWorkoutEnchantment = bi as BuffInstanceSportsStarWorkout;
				sportsStarWorkoutEnchantment.StartRepeatingAlarm(false);
			}

			public override BuffInstance CreateBuffInstance()
			{
				return new BuffInstanceSportsStarWorkout(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
			}

			/// <summary>
			/// BuffFatigued cannot be added while this buff is present; all other buffs go to the
			/// base rule.
			/// </summary>
			public override bool ShouldBlock(Buff b)
			{
				if (b is BuffFatigued)
				{
					return true;
				}
				return base.ShouldBlock(b);
			}

		}

		/// <summary>
		/// Buff whose instance attaches four sweat drip effects, two forearms and two thighs, to
		/// the holder while it lasts.
		/// </summary>
		public class RefreshedStore : Buff
		{
			public class BuffInstanceRefreshedStore : BuffInstance
			{
				public Sim mAffectedSim;
                public SimIFace.VisualEffect mDripEffectLArm;
                public SimIFace.VisualEffect mDripEffectRArm;
                public SimIFace.VisualEffect mDripEffectLThigh;
                public SimIFace.VisualEffect mDripEffectRThigh;

				public BuffInstanceRefreshedStore()
				{
				}

				public BuffInstanceRefreshedStore(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
					: base(buff, buffGuid, effectValue, timeoutCount)
				{
				}

				public override BuffInstance Clone()
				{
					return new BuffInstanceRefreshedStore(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				}

				/// <summary>
				/// Does nothing without a holder. Each effect is created only when absent, so
				/// repeated calls do not stack.
				/// </summary>
				public void StartDripFX()
				{
					if (mAffectedSim == null) return;

					if (mDripEffectLArm == null)
					{
						mDripEffectLArm = SimIFace.VisualEffect.Create("store_sauna_sweatArm");
						mDripEffectLArm.ParentTo(mAffectedSim, Sim.FXJoints.LeftForearm);
						mDripEffectLArm.Start();
					}

					if (mDripEffectRArm == null)
					{
						mDripEffectRArm = SimIFace.VisualEffect.Create("store_sauna_sweatArm");
						mDripEffectRArm.ParentTo(mAffectedSim, Sim.FXJoints.RightForearm);
						mDripEffectRArm.Start();
					}

					if (mDripEffectLThigh == null)
					{
						mDripEffectLThigh = SimIFace.VisualEffect.Create("store_sauna_sweatThigh");
						mDripEffectLThigh.ParentTo(mAffectedSim, Sim.FXJoints.LeftThigh);
						mDripEffectLThigh.Start();
					}

					if (mDripEffectRThigh == null)
					{
						mDripEffectRThigh = SimIFace.VisualEffect.Create("store_sauna_sweatThigh");
						mDripEffectRThigh.ParentTo(mAffectedSim, Sim.FXJoints.RightThigh);
						mDripEffectRThigh.Start();
					}

				}

				/// <summary>
				/// Stops and disposes each effect and clears its field, so StartDripFX can create
				/// them again later.
				/// </summary>
				public void StopDripFX()
				{
					if (mDripEffectLArm != null)
					{
						mDripEffectLArm.Stop();
                        mDripEffectLArm.Dispose();
						mDripEffectLArm = null;
					}

					if (mDripEffectRArm != null)
					{
						mDripEffectRArm.Stop();
                        mDripEffectRArm.Dispose();
						mDripEffectRArm = null;
					}

					if (mDripEffectLThigh != null)
					{
						mDripEffectLThigh.Stop();
                        mDripEffectLThigh.Dispose();
						mDripEffectLThigh = null;
					}

					if (mDripEffectRThigh != null)
					{
						mDripEffectRThigh.Stop();
                        mDripEffectRThigh.Dispose();
						mDripEffectRThigh = null;
					}

				}
			}

			public RefreshedStore(Buff.BuffData info)
				: base(info)
			{
			}

			/// <summary>
			/// Sets the holder before starting the drips, because StartDripFX returns early without
			/// one.
			/// </summary>
			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
                BuffInstanceRefreshedStore refreshedStoreEnchantment = bi as BuffInstanceRefreshedStore;
                if (refreshedStoreEnchantment != null)
                {
                    refreshedStoreEnchantment.mAffectedSim = bm.Actor;
                    refreshedStoreEnchantment.StartDripFX();
                }
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				BuffInstanceRefreshedStore refreshedStoreEnchantment = bi as BuffInstanceRefreshedStore;
				if (refreshedStoreEnchantment != null)
				{
					refreshedStoreEnchantment.StopDripFX();
				}
			}

			public override BuffInstance CreateBuffInstance()
			{
				return new BuffInstanceRefreshedStore(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
			}
		}

		/// <summary>
		/// Buff that mud baths add paused. While present it raises the holder's shape delta
		/// multiplier by kBuffFitnessModifier (2), runs a repeating alarm that turns negative Fun
		/// positive, and blocks BuffOverworked.
		/// </summary>
		public class InnerPeace : Buff
		{
			public class BuffInstanceInnerPeace : BuffInstance
			{
				public Sim mAffectedSim;

				private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

				public BuffInstanceInnerPeace()
				{
				}

				public BuffInstanceInnerPeace(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
					: base(buff, buffGuid, effectValue, timeoutCount)
				{
				}

				public override BuffInstance Clone()
				{
					return new BuffInstanceInnerPeace(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
				}

				internal void StartRepeatingAlarm(bool startAlarm)
				{
					if (startAlarm)
					{
						if (this.mRepeatingAlarm == AlarmHandle.kInvalidHandle)
						{
							this.mRepeatingAlarm = this.mAffectedSim.AddAlarmRepeating(0f, TimeUnit.Minutes, new AlarmTimerCallback(ResetFunCallback), kBuffResetMotivesFrequency, TimeUnit.Minutes, "Enchantment Alarm", AlarmType.AlwaysPersistedDoubleTime);
						}
					}
					else
					{
						if (this.mRepeatingAlarm != AlarmHandle.kInvalidHandle)
						{
							this.mAffectedSim.RemoveAlarm(this.mRepeatingAlarm);
							this.mRepeatingAlarm = AlarmHandle.kInvalidHandle;
						}
					}
				}

                /// <summary>
                /// Mirrors negative Fun: -40 becomes 40, while zero and positive values are left
                /// alone.
                /// </summary>
                private void ResetFunCallback()
                {
                    float fun = mAffectedSim.Motives.GetValue(CommodityKind.Fun);
                    if (fun < 0)
                    {
                        mAffectedSim.Motives.SetValue(CommodityKind.Fun, -fun);
                    }
                }
			}

			/// <summary>
			/// GUID that the bath's LoopUpdate uses to add this buff and its Cleanup uses to
			/// unpause it.
			/// </summary>
			public const ulong mGuid = 11132721365296021524UL;

			public InnerPeace(Buff.BuffData info)
				: base(info)
			{
			}

			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				// OnRemoval passes the same tunable negated.
				bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(kBuffFitnessModifier);
				BuffInstanceInnerPeace innerPeaceEnchantment = bi as BuffInstanceInnerPeace;
				innerPeaceEnchantment.mAffectedSim = bm.Actor;
				innerPeaceEnchantment.StartRepeatingAlarm(true);
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(-kBuffFitnessModifier);
				BuffInstanceInnerPeace innerPeaceEnchantment = bi as BuffInstanceInnerPeace;
				innerPeaceEnchantment.StartRepeatingAlarm(false);
			}

			public override BuffInstance CreateBuffInstance()
			{
				return new BuffInstanceInnerPeace(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
			}

            /// <summary>
            /// BuffOverworked cannot be added while this buff is present; all other buffs go to the
            /// base rule.
            /// </summary>
            public override bool ShouldBlock(Buff b)
            {
                if (b is BuffOverworked)
                {
                    return true;
                }
                return base.ShouldBlock(b);
            }

		}

        #endregion

        #region Precipice Interactables
        /// <summary>
        /// Carryable object for the steamed vegetables. It always reports being in use, and its
        /// only interaction can never pass its test.
        /// </summary>
        [RuntimeExport]
        public class SteamedVeggies : GameObject, ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICarryableHasProductVersion
        {
            #region Strings
            private static readonly string sLocalizationKey = "Store/Objects/SteamedVeggies";

            /// <summary>
            /// Keys take the form sLocalizationKey, a colon, then the name, for example
            /// Store/Objects/SteamedVeggies:Name.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }
            #endregion
            #region Constants
            public const string kPackageName = "SteamedVeggies";
            /// <summary>
            /// Full name of this nested type, with a plus sign separating it from SaunaClassic.
            /// </summary>
            public const string kScriptClass = "Sims3.Store.Objects.SaunaClassic+SteamedVeggies";
            #endregion

            #region Hooks
            public SteamedVeggies()
            {
            }

            public override void OnCreation()
            {
                base.OnCreation();

            }

            public override void OnStartup()
            {
            }
            #endregion

            #region Props
            /// <summary>
            /// Always true, whatever the object is doing.
            /// </summary>
            public override bool InUse
            {
                get
                {
                    return true;
                }
            }

            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 1f;
                }
            }

            public string CarryModelName
            {
                get
                {
                    return "iceCreamCone";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get
                {
                    return ProductVersion.BaseGame;
                }
            }

            /// <summary>
            /// Placeholder interaction: its test always fails and its Run throws
            /// NotImplementedException.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, SaunaClassic.SteamedVeggies>
            {
                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, SaunaClassic.SteamedVeggies, SaunaClassic.SteamedVeggies.InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, SaunaClassic.SteamedVeggies target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, SaunaClassic.SteamedVeggies Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }

                public static readonly InteractionDefinition Singleton = new Definition();

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }
            #endregion
        }
        #endregion

        #region Data
        /// <summary>
        /// Buff GUIDs cast to BuffNames where used. FeelingRusty and SmellLikeWetDog come from the
        /// proximity alarm, RefreshedStore from sitting down and standing up, and PrunedSkin from
        /// standing up.
        /// </summary>
        private const ulong kGuidOnlyHadAHeartStore = 11132721365296021525UL;
        private const ulong kGuidFeelingRustyStore = 11132721365296021526UL;
        private const ulong kGuidSmellLikeWetDog = 11132721365296021527UL;
        private const ulong kGuidRefreshedStore = 11132721365296021528UL;
        private const ulong kGuidPrunedSkinStore = 11132721365296021529UL;

        /// <summary>
        /// Substring(6) drops the six characters of the Sims3 prefix and its dot, leaving
        /// Store.Objects; the dots then become slashes, giving Store/Objects/SaunaClassic.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/SaunaClassic";

        /// <summary>
        /// Bath lock. BatheInWater.Run sets it, and its exit, its Cleanup or this object's Cleanup
        /// clears it. BatheInWater's Test greys out while it is set.
        /// </summary>
        private Sim mSimInTub;

        /// <summary>
        /// Recipe that SteamVeggies cooks, and the one OnStartup makes sure is loaded.
        /// </summary>
        private string mRecipeName = "SteamedVeggies";

        /// <summary>
        /// The waterfall starts out flowing, so OnCreation applies the WaterfallOn material and
        /// starts its effect.
        /// </summary>
        private bool mWaterfallFlowing = true;

	    /// <summary>
	    /// Handle of the repeating proximity alarm; it is invalid whenever no alarm is running.
	    /// </summary>
	    private AlarmHandle mProximityRepeatingAlarm = AlarmHandle.kInvalidHandle;

	    #endregion

        [Tunable]
        [TunableComment("Buff score for sitting")]
        private static int kComfyBuffScore = 10;

        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        [TunableComment("Chance of making a baby successfully"), Tunable]
        private static float kBabyMadeChance = 20f;

        /// <summary>
        /// Weights read by index in OnBabyCheckEvent: 0 no trait, 1 Hydrophobic, 2 PartyAnimal.
        /// </summary>
        [TunableComment("Weighted values for chance of baby getting these traits: None, Hydrophobic, PartyAnimal"), Tunable]
        private static float[] kBabyTraitChance = new float[]
		{
			30f,
			50f,
			40f
		};

        /// <summary>
        /// Compared with the bath loop's lifetime in LoopUpdate. Past it, the code removes Sore and
        /// Sleepy and adds the paused bath buff.
        /// </summary>
        [TunableComment("Sim minutes to be in tub before sore, fatigue, stress, and smelly are removed"), Tunable]
        private static float kBathDurationToRemoveFatigue = 30f;

        /// <summary>
        /// Used both as the first delay and as the repeat interval of the proximity alarm, in sim
        /// minutes.
        /// </summary>
        [Tunable, TunableComment("How frequently to run proximity checks for dogs and robots")]
        private static float kProximityTestFrequency = 2f;

        [TunableComment("Days the mud bath extends a sim's life"), Tunable]
        private static float kMudBathAgeExtension = 1f;

        [TunableComment("Percent change a sim will get pruned skin when done with the sauna"), Tunable]
        private static float kPrunedSkinChance = 20f;

        [TunableComment("How much fun creating more steam gives everyone"), Tunable]
        private static float kFunBoostForSteam = 15f;

        /// <summary>
        /// Applied as a multiplication on each proximity alarm firing, which happens every
        /// kProximityTestFrequency (2) minutes by default. A weight of 40 becomes 39.88 after one
        /// firing and about 38.82 after ten.
        /// </summary>
        [TunableComment("multiplier for excess weight to lose every sim minute.  Should be very slightly less than 1.0"), Tunable]
        private static float kWeightLossPerMinute = 0.997f;

        [Tunable]
        [TunableComment("Length of a session in the sauna bath")]
        private static float kBathLengthInMinutes = 60;

        [Tunable]
        [TunableComment("Range: Positive float multipliers above 1.0f.  Description:  Multiplier that increases the speed at which the Sim increases his/her body shape.")]
        private static float kBuffFitnessModifier = 2f;

        [TunableComment("Bump to give relationship when chatting in sauna"), Tunable]
        private static float kGroupChatRelationshipBump = 5.0f;

        [Tunable, TunableComment("Bump to give social when chatting in sauna")]
        private static float kGroupChatSocialBump = 5f;

        /// <summary>
        /// Interval of both buff alarms: SportsStarWorkout resets Hygiene and InnerPeace corrects
        /// Fun.
        /// </summary>
        [TunableComment("How many sim minutes between resetting the hidden fatigue motive."), Tunable]
        private static float kBuffResetMotivesFrequency = 5f;

		#region WooHoo
		[Tunable]
		[TunableComment("Bump to give after WooHoo")]
		private static float kWooHooFunBump = 100;

		[TunableComment("Bump to give after WooHoo"), Tunable]
		private static float kWooHooSocialBump = 25;

		[TunableComment("Bump to give after WooHoo"), Tunable]
		private static float kWooHooHygieneBump = 20;
        #endregion

        #region Methods

        protected override int ComfyBuffScore
        {
            get
            {
                return kComfyBuffScore;
            }
        }

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

		/// <summary>
		/// Keys take the form Store/Objects/SaunaClassic:Name; for example, the bath's in-use
		/// tooltip reads Store/Objects/SaunaClassic:InUse.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Builds the two LoungeChair seats only when no seating group exists yet, so an existing
		/// group is kept. Each seat has three routing slots and Left, None and Right sit
		/// directions. The waterfall material for the current flag is applied last.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			if (mSeatingGroup == null)
			{
				mSeatingGroup = new SeatingGroup();
				SitDirection[] sitDirection = new SitDirection[]
				{
					SitDirection.Left,
					SitDirection.None,
					SitDirection.Right
				};
				mSeatingGroup.AddSeatRight(new Seat(this, PartArea.RightSide, "_02_bench", SitStyle.LoungeChair, SimIFace.Slot.SaunaSitBench, new SimIFace.Slot[]
				{
					SimIFace.Slot.RoutingPoolLeft, 
					SimIFace.Slot.RoutingPoolRight, 
					SimIFace.Slot.RoutingPoolMid
				}, sitDirection));
				mSeatingGroup.AddSeatRight(new Seat(this, PartArea.LeftSide, "_01_bench", SitStyle.LoungeChair, SimIFace.Slot.JacuzziSitBenchFG, new SimIFace.Slot[]
				{  
                    SimIFace.Slot.RoutingSlot_0, 
					SimIFace.Slot.RoutingSlot_1, 
					SimIFace.Slot.RoutingPoolBack		
				}, sitDirection));
			}
            
			SetWaterfallMaterial();
		}

		/// <summary>
		/// Attaches the sittable and pet components, adjusts the interaction list, makes sure the
		/// steamed vegetable recipe is loaded, and starts the proximity alarm and stone glow.
		/// </summary>
		public override void OnStartup()
		{
            AddComponent<SaunaSittableComponent>(new object[]
			{
				this.ComfyBuffScore,
				this.SitInteractionName,
				new List<SitData>(base.SeatingGroup.SitDataArray)
			});
			// Only with that expansion installed, adult and elder dogs, little dogs and cats may
			// use the seats as a pet surface.
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				AddComponent<PetSurfaceComponent>(new object[]
				{
					base.SeatingGroup,
					PetSurfaceComponent.kAdultAndElderDogs | PetSurfaceComponent.kAdultAndElderLittleDogs | PetSurfaceComponent.kAdultAndElderCats
				});
			}
			// Removes the BoobyTrapComponent from the sauna.
			base.RemoveComponent<BoobyTrapComponent>();
            this.AddInteraction(Scoot.Singleton);
            this.AddInteraction(Nap.Singleton);

            // Loads the store recipe list only when the SteamedVeggies recipe is not yet known, so
            // later saunas do not load it again.
            XmlDbData xmlData = XmlDbData.ReadData("RecipeMasterList_store");
            Recipe recipe;
            if (xmlData != null && !Recipe.NameToRecipeHash.TryGetValue(mRecipeName, out recipe))
            {
                Recipe.LoadRecipeData(xmlData, true);
            }
            base.RemoveInteractionByType(Nap.Singleton);
			base.RemoveInteractionByType(GoForJoyride.Singleton);
			base.RemoveInteractionByType(RouteAndGetToCostumeForJoyride.Singleton);
			AddInteraction(BatheInWater.WaterSingleton);
			AddInteraction(BatheInWater.MudSingleton);
			AddInteraction(SteamVeggies.Singleton);
            AddInteraction(MakeSteam.Singleton);
            AddInteraction(ToggleWaterfall.Singleton);
            // The alarm and glow start last; DoReset restarts them the same way after Cleanup.
            StartProximityAlarm();
            StartStonesGlowFX(); 
		}

        /// <summary>
        /// Cleanup runs before the base reset, and the alarm and glow are restarted afterward.
        /// Because Cleanup stopped the alarm, StartProximityAlarm creates a fresh one.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            Cleanup();
            base.DoReset(resetInformation);
            StartProximityAlarm();
            StartStonesGlowFX();
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        /// <summary>
        /// Drops the bath lock and stops the alarm and every effect. It then reapplies the
        /// waterfall material, which restarts the waterfall effect while the flag is still set.
        /// </summary>
        public void Cleanup()
        {
            mSimInTub = null;
            StopProximityAlarm();
            StopFoggyFX();
            StopVeggieSteamFX();
            StopStonesSteamFX();
            StopStonesGlowFX();
            StopWaterfallFX();
            SetWaterfallMaterial();
        }

		/// <summary>
		/// Key Store/Objects/SaunaClassic:SitInteractionName, passed to the sittable component in
		/// OnStartup.
		/// </summary>
		protected override string SitInteractionName
		{
			get
			{
				return sLocalizationKey + ":SitInteractionName";
			}
		}

		/// <summary>
		/// Fire positions are the two bench slots.
		/// </summary>
		public override Sims3.SimIFace.Vector3[] GetFirePositions()
		{
			return new Sims3.SimIFace.Vector3[]
			{
				base.GetSlotPosition(SimIFace.Slot.JacuzziSitBenchFG),
				base.GetSlotPosition(SimIFace.Slot.SaunaSitBench)
			};
		}

        /// <summary>
        /// Refuses visually pregnant Sims with a pregnancy balloon, and refuses Sims carrying a
        /// child or pet. Non-ghosts change into bathing outfits. Only after the base sit succeeds
        /// are the stock seated cuddle options swapped for the sauna's cuddle and WooHoo options
        /// and the RefreshedStore-GUID buff added paused.
        /// </summary>
        bool ISittable.StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, SimIFace.Slot routingSlot, object sitContext)
        {
            if (sitPosture.Sim.SimDescription.IsVisuallyPregnant)
            {
                ThoughtBalloonManager.BalloonData balloonData = null;
                balloonData = new ThoughtBalloonManager.BalloonData("balloon_moodlet_pregnant");
                if (balloonData != null)
                {
                    sitPosture.Sim.ThoughtBalloonManager.ShowBalloon(balloonData);
                }
                return false;
            }

            if (sitPosture.Sim.CarryingChildPosture != null || sitPosture.Sim.CarryingPetPosture != null)
            {
                return false;
            }

            if (!sitPosture.Sim.HasTrait(TraitNames.Ghost))
            {
                sitPosture.Sim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToBathe);
            }

            if (base.StateMachineEnterAndSit(smc, sitPosture, routingSlot, sitContext))
            {
                ((Posture)sitPosture).Interactions.Remove(new InteractionObjectPair(StartSeatedCuddleA.Singleton, sitPosture.Sim));
                sitPosture.Sim.RemoveInteractionByType(StartSeatedCuddleA.Singleton);

                // The stock cuddle is also held in Posture's non-public
                // mSocialInteractionDefinitions list, reached by reflection. When GetField finds
                // no such field it returns null, and this removal is skipped.
                System.Type hackType = typeof(Posture);
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance |
                       System.Reflection.BindingFlags.Public |
                       System.Reflection.BindingFlags.NonPublic;

                System.Reflection.FieldInfo mSocialsField = hackType.GetField("mSocialInteractionDefinitions", flags);

                if (mSocialsField != null)
                {
                    List<InteractionDefinition> mSocialsList = mSocialsField.GetValue(sitPosture) as List<InteractionDefinition>;
                    if (mSocialsList != null) mSocialsList.Remove(StartSeatedCuddleA.Singleton);
                }

                ((Posture)sitPosture).AddInteraction(CuddleSeatedWooHooSauna.Singleton, sitPosture.Sim); 
				((Posture)sitPosture).AddInteraction(CuddleSeatedWooHooSauna.TryForBoySingleton, sitPosture.Sim);
				((Posture)sitPosture).AddInteraction(CuddleSeatedWooHooSauna.TryForGirlSingleton, sitPosture.Sim);
                ((Posture)sitPosture).AddInteraction(StartSaunaSeatedCuddleA.Singleton, sitPosture.Sim);
                ((Posture)sitPosture).AddSocialInteraction(StartSaunaSeatedCuddleA.Singleton);

				// Added paused on sitting and removed in StateMachineStandAndExit.
				sitPosture.Sim.BuffManager.AddElementPaused((BuffNames)kGuidRefreshedStore, Origin.None);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Visually pregnant Sims, children and younger, and Sims carrying a child or pet cannot
        /// get in or out; everyone else follows the base rule.
        /// </summary>
        bool ISittable.CanGetInAndOut(Sim sim)
        {
            if (sim.SimDescription.IsVisuallyPregnant) return false;

            if (sim.SimDescription.ChildOrBelow) return false;

            if (sim.CarryingChildPosture != null || sim.CarryingPetPosture != null)
            {
                return false;
            }

            return base.CanGetInAndOut(sim);
        }

        /// <summary>
        /// A Sim with no seat in this sauna returns at once, before any buff change or base exit.
        /// Otherwise the sit buff is removed, and non-robots roll kPrunedSkinChance (20) for the
        /// pruned skin buff before the base stand-up.
        /// </summary>
        void ISittable.StateMachineStandAndExit(Sim sim, StateMachineClient smc)
        {
            SittingPosture sittingPosture = sim.Posture as SittingPosture;
            Seat seat = base.SeatingGroup[sim];
            if (seat == null)
            {
                return;
            }

			sim.BuffManager.RemoveElement(kGuidRefreshedStore);
			
            if (RandomUtil.RandomChance(kPrunedSkinChance) && !sim.SimDescription.IsRobot)
            {
                sim.BuffManager.AddElement((BuffNames)kGuidPrunedSkinStore, Origin.None);
            }
			
			base.StateMachineStandAndExit(sim, smc);
		}

#region FX
        /// <summary>
        /// Fog at FSPos8, started together with stone steam.
        /// </summary>
        private SimIFace.VisualEffect mFoggyEffect;

        /// <summary>
        /// Stops any running fog first, so each call restarts the effect.
        /// </summary>
        private void StartFoggyFX()
        {
            StopFoggyFX();
            if (mFoggyEffect == null)
            {
                mFoggyEffect = SimIFace.VisualEffect.Create("store_sauna_steam");
                mFoggyEffect.ParentTo(this, SimIFace.Slot.FSPos8);
                mFoggyEffect.Start();
            }
        }

        private void StopFoggyFX()
        {
            if (mFoggyEffect != null)
            {
                mFoggyEffect.Stop();
                mFoggyEffect.Dispose();
                mFoggyEffect = null;
            }
        }

        private SimIFace.VisualEffect mSteamyStones;

        /// <summary>
        /// Restarts the stone steam and the fog together. MakeSteam's and the WooHoo's animation
        /// events call it.
        /// </summary>
        private void StartStonesSteamFX()
        {
            StopStonesSteamFX();
            StartFoggyFX();

            if (mSteamyStones == null)
            {
                mSteamyStones = SimIFace.VisualEffect.Create("store_sauna_steamStones");
                mSteamyStones.ParentTo(this, SimIFace.Slot.FSPos1);
                mSteamyStones.Start();
            }
        }

        private void StopStonesSteamFX()
        {
            if (mSteamyStones != null)
            {
                mSteamyStones.Stop();
                mSteamyStones.Dispose();
                mSteamyStones = null;
            }
        }

        private SimIFace.VisualEffect mGlowyStones;

        /// <summary>
        /// Starts only when absent; OnStartup and DoReset call it.
        /// </summary>
        private void StartStonesGlowFX()
        {
            if (mGlowyStones == null)
            {
                mGlowyStones = SimIFace.VisualEffect.Create("store_sauna_glow");
                mGlowyStones.ParentTo(this, SimIFace.Slot.FSPos1);
                mGlowyStones.Start();
            }
        }

        private void StopStonesGlowFX()
        {
            if (mGlowyStones != null)
            {
                mGlowyStones.Stop();
                mGlowyStones.Dispose();
                mGlowyStones = null;
            }
        }

        private SimIFace.VisualEffect mSteamyVeggies;

        /// <summary>
        /// Parented to the pan passed in, not to the sauna. The sauna keeps the handle so that
        /// SteamVeggies' Cleanup and the sauna's Cleanup can stop it.
        /// </summary>
        private void StartVeggieSteamFX(IHasScriptProxy pan)
        {
            if (mSteamyVeggies == null)
            {
                mSteamyVeggies = SimIFace.VisualEffect.Create("store_sauna_steamVegetables");
                mSteamyVeggies.ParentTo(pan, SimIFace.Slot.FSPos6);
                mSteamyVeggies.Start();
            }
        }

        private void StopVeggieSteamFX()
        {
            if (mSteamyVeggies != null)
            {
                mSteamyVeggies.Stop();
                mSteamyVeggies.Dispose();
                mSteamyVeggies = null;
            }
        }

        private SimIFace.VisualEffect mWaterfallEffect;

        private void StartWaterfallFX()
        {
            if (mWaterfallEffect == null)
            {
                mWaterfallEffect = SimIFace.VisualEffect.Create("store_sauna_waterfall");
                mWaterfallEffect.ParentTo(this, SimIFace.Slot.FSPos9);
                mWaterfallEffect.Start();
            }
        }

        private void StopWaterfallFX()
        {
            if (mWaterfallEffect != null)
            {
                mWaterfallEffect.Stop();
                mWaterfallEffect.Dispose();
                mWaterfallEffect = null;
            }
        }

        /// <summary>
        /// Switches the material and the waterfall effect together according to mWaterfallFlowing;
        /// ToggleWaterfall, OnCreation and Cleanup call it.
        /// </summary>
        private void SetWaterfallMaterial()
        {
            if (mWaterfallFlowing)
            {
                SetMaterial("WaterfallOn");
                StartWaterfallFX();
            }
            else
            {
                SetMaterial("WaterfallOff");
                StopWaterfallFX();
            }
        }
        #endregion
        #region Jealousy and woohoo
        /// <summary>
        /// Occupant of seat 0; null while the seat is empty.
        /// </summary>
        private Sim GetLeftSim()
        {
            Sim leftOccupant = mSeatingGroup.Seats[0].ContainedSim;
            return leftOccupant;
        }

        /// <summary>
        /// Occupant of seat 1; null while the seat is empty.
        /// </summary>
        private Sim GetRightSim()
        {
            Sim rightOccupant = mSeatingGroup.Seats[1].ContainedSim;
            return rightOccupant;
        }

        /// <summary>
        /// Returns the other seat's occupant only when both seats are filled and a is one of them.
        /// Otherwise it returns null, for example when only one Sim is seated.
        /// </summary>
        public Sim GetOtherSittingSim(Sim a)
        {
            Sim left = GetLeftSim();
            Sim right = GetRightSim();
            if (left == null || right == null)
            {
                return null;
            }
            if (left == a)
            {
                return right;
            }
            if (right == a)
            {
                return left;
            }
            return null;
        }

        /// <summary>
        /// Guarded by the handle, so a second call while the alarm runs adds nothing.
        /// DoProximityBuffs first runs after kProximityTestFrequency and then at that interval.
        /// </summary>
        public void StartProximityAlarm()
        {
            if (mProximityRepeatingAlarm == AlarmHandle.kInvalidHandle)
            {
                mProximityRepeatingAlarm = base.AddAlarmRepeating(kProximityTestFrequency, TimeUnit.Minutes, DoProximityBuffs, kProximityTestFrequency, TimeUnit.Minutes, "sauna Alarm", AlarmType.AlwaysPersisted);
                base.AlarmWillYield(mProximityRepeatingAlarm);
            }
        }

        public void StopProximityAlarm()
        {
            if (mProximityRepeatingAlarm != AlarmHandle.kInvalidHandle)
            {
                base.RemoveAlarm(mProximityRepeatingAlarm);
                mProximityRepeatingAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Both dog species and werewolves count as dogs.
        /// </summary>
        private static bool IsADog(Sim sim)
        {
            if (sim.IsADogSpecies || sim.OccultManager.HasOccultType(OccultTypes.Werewolf))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sims within 4 units of the sauna's position that are also in its room. The list is empty
        /// rather than null when none are found.
        /// </summary>
        private List<Sim> GetSimsInFootprint()
        {
            List<Sim> simsInMe = new List<Sim>();

            Array things = Queries.GetObjects(typeof(Sim), Position, 4.0f);
            if (things != null)
            {
                foreach (Sim s in things)
                {
                    if (s.RoomId == this.RoomId)
                    {
                        simsInMe.Add(s);
                    }
                }
            }
			return simsInMe;
		}

        /// <summary>
        /// On each firing, every nearby Frankenstein Sim gets FeelingRusty refreshed or added, and
        /// every nearby Sim's weight is multiplied by kWeightLossPerMinute. If any nearby Sim
        /// counts as a dog, every nearby non-dog gets SmellLikeWetDog.
        /// </summary>
        public void DoProximityBuffs()
        {
            bool hasDog = false;

            List<Sim> simsInMe = GetSimsInFootprint();
            foreach (Sim sim in simsInMe)
            {
                if (IsADog(sim))
                {
                    hasDog = true;
                }
                if (sim.OccultManager.HasOccultType(OccultTypes.Frankenstein))
                {
                    BuffInstance elementInstance = sim.BuffManager.GetElement((BuffNames)kGuidFeelingRustyStore);
                    if (elementInstance != null)
                    {
                        // Resetting the start time and the timeout gives the existing buff a full
                        // term from now, so it lasts as long as the Sim stays near.
                        elementInstance.mStartTime = SimClock.CurrentTicks;
                        elementInstance.mTimeoutCount = elementInstance.mBuff.TimeoutSimMinutes;
                    }
                    else
                    {
                        sim.BuffManager.AddElement((BuffNames)kGuidFeelingRustyStore, Origin.None);
                    }
                }
                sim.SimDescription.Weight *= kWeightLossPerMinute;
            }

            if (hasDog)
            {
                foreach (Sim sim in simsInMe)
                {
                    if (!IsADog(sim))
                    {
                        sim.BuffManager.AddElement((BuffNames)kGuidSmellLikeWetDog, Origin.None);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
