/*
 * Defines the baby dragon's per-color data, its summon interaction sets and tunables, and how a
 * sim carries, names, picks up and puts down the dragon. Pickup routes the sim to the dragon,
 * binds the sim and dragon to one shared state machine, and installs CarryingDragonPosture. That
 * posture parents the dragon to the sim's right hand, applies the color's mark buff, and moves the
 * dragon to the shoulder when the sim starts to route or socialize. When the sim must stand again,
 * the posture queues Putdown or PutAway. On exit it detaches its handlers and re-adds the mark
 * with a timed value.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Age;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActorSystems.TimeAwareness;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Destinations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
namespace Sims3.Store.Objects
{
	public partial class BabyDragon : GameObject, INotHauntable, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The type's full name "Sims3.Store.Objects.BabyDragon" loses its first six characters
		/// ("Sims3.") and its dots become slashes, giving "Store/Objects/BabyDragon".
		/// </summary>
		private static readonly string sLocalizationKey = typeof(BabyDragon).FullName.Substring(6).Replace('.', '/');
		/// <summary>
		/// DragonInfo.GetSummonInteractions chooses among these four arrays by the dragon's type.
		/// </summary>
		public static InteractionDefinition[] RedSummonInteractions = new InteractionDefinition[]
		{
			ShootFireball.Singleton,
			FieryTorment.Singleton
		};
		public static InteractionDefinition[] GreenSummonInteractions = new InteractionDefinition[]
		{
			Treasure.Singleton,
			Harvest.Singleton
		};
		public static InteractionDefinition[] PurpleSummonInteractions = new InteractionDefinition[]
		{
			Friend.Singleton,
			SomeoneNew.Singleton,
			EnhanceParty.Singleton,
			RuneCharm.Singleton
		};
		public static InteractionDefinition[] BlackSummonInteractions = new InteractionDefinition[]
		{
			Haunting.Singleton,
			DeathFlower.Singleton,
			PhantasmalCurse.Singleton
		};
		/// <summary>
		/// Constructor arguments in order are type, name, material, geometry state, sleep effect,
		/// ordinal, and the buff guid that CarryingDragonPosture adds to the carrier.
		/// </summary>
		public static DragonInfo[] DragonDefs = new DragonInfo[]
		{
			new DragonInfo(DragonType.Red, "RedDragon", "red", "BDred", "store_babyDragon_sleepR", 1, 11132721365296021572ul),
			new DragonInfo(DragonType.Green, "GreenDragon", "green", "BDgreen", "store_babyDragon_sleepG", 2, 11132721365296021573ul),
			new DragonInfo(DragonType.Purple, "PurpleDragon", "purple", "BDpurple", "store_babyDragon_sleepP", 3, 11132721365296021574ul),
			new DragonInfo(DragonType.Black, "BlackDragon", "black", "BDblack", "store_babyDragon_sleepB", 4, 11132721365296021575ul)
		};
		[Tunable]
		[TunableComment("'Friend' LTR Boost")]
		private static float kFriendLTRBoost = 50f;

		[Tunable]
		[TunableComment("'SomeoneNew' LTR Boost")]
		private static float kSomeoneNewLTRBoost = 20f;

		[Tunable]
		[TunableComment("Amount of LTR change when casting Fireball, Firey torment, or Curse on another sim. Should be negative for a ltr drop")]
		private static float kLTRChangeForMeanSummon = -5f;
		[Tunable]
		[TunableComment("Party score change for EnhanceParty! interaction")]
		private static float kPartyScoreModifier = 5f;
		[Tunable]
		[TunableComment("Range: positive floats [min, max]. If the camera distance is closer than the first value, the camera will shake at full intensity.  It will linearly decrease until the second value.  If the camera is further than the second value, it won't shake at all.")]
		private static float[] kCameraShakeDistanceRange = new float[]
		{
			10f,
			100f
		};
		[Tunable]
		[TunableComment("Range: positive floats [min, max]. The min/max intensity that the camera should shake.  If the minimum value is not 0, the camera will shake that much regardless of how far away it is.")]
		private static float[] kCameraIntensityRange = new float[]
		{
			0.01f,
			1f
		};
		[Tunable]
		[TunableComment("Range: positive floats in sim minutes. Description:  When the weather stone is appear, the camera will shake for this duration.")]
		private static float kCameraShakeDuration = 2f;
		[Tunable]
		[TunableComment("Length in sim hours a particular ghost haunts an object.")]
		public static float kGhostHauntTime = 3f;
		[Tunable]
		[TunableComment("Range:  Trait Names  Description:  The available traits for spawned ghosts")]
		private static TraitNames[] kGhostTraits = new TraitNames[]
		{
			unchecked((TraitNames)(-5175480303478029296L)),
			unchecked((TraitNames)(-5175480303478029664L)),
			(TraitNames)344525470744996544L,
			unchecked((TraitNames)(-5175480303478029344L)),
			unchecked((TraitNames)(-5175480303478029328L)),
			unchecked((TraitNames)(-5175480303478029824L)),
			unchecked((TraitNames)(-5175480303478029856L)),
			(TraitNames)344525470744996384L,
			unchecked((TraitNames)(-5175480303478029360L)),
			unchecked((TraitNames)(-5175480303478029136L)),
			unchecked((TraitNames)(-5175480303478028976L)),
			unchecked((TraitNames)(-5175480303478029424L)),
			unchecked((TraitNames)(-5175480303478029472L)),
			(TraitNames)1918252237904658800L
		};
		[Tunable]
		[TunableComment("the max number of ghosts allowed in the world at once.")]
		private static int kGhostMaxGhostsInWorld = 15;
		[Tunable]
		[TunableComment("Max length of a dragon name, compare with stuffed animal using 24 chars")]
		private static int kMaxDragonNameLength = 24;
		[Tunable]
		[TunableComment("Range: Positive float 0-100.  Description: Chance that a summon fireball will be missed by the sim dodging it")]
		private static float kFireballChanceMissing = 25f;
		/// <summary>
		/// Used as a percent chance by GetStandingTransition, on the home lot only. With 50, about
		/// half of the stand transitions there set the dragon down and the rest put it away. Off
		/// the home lot, PutAway is always chosen.
		/// </summary>
		[Tunable]
		[TunableComment("Chance to Set down a baby dragon vs putting in inventory.")]
		private static float kChanceToSetDownBabyDragon = 50f;
		private static ThumbnailKey[] mThumbnailCache = new ThumbnailKey[4];

		/// <summary>
		/// Marked Persistable so it is saved with the object. The empty constructor leaves every
		/// field at its default.
		/// </summary>
		[Persistable]
		public class DragonInfo
		{
			public DragonInfo()
			{
			}
			public DragonInfo(DragonType type, string name, string material, string geoState, string sleepVFX, int number, ulong markOfTheDragonGuid)
			{
				this.mType = type;
				this.mName = name;
				this.mMaterial = material;
				this.mGeoState = geoState;
				this.mSleepVFX = sleepVFX;
				this.mNumber = number;
				this.mMarkOfTheDragonGuid = markOfTheDragonGuid;
			}
			/// <summary>
			/// Black is tested first and Red, Green and Purple go through the switch. Any other
			/// value falls back to the red set, so the method never returns null.
			/// </summary>
			public InteractionDefinition[] GetSummonInteractions()
			{
				DragonType type = this.mType;
				if (type != DragonType.Black)
				{
					switch (type)
					{
						case DragonType.Red:
							return BabyDragon.RedSummonInteractions;
						case DragonType.Green:
							return BabyDragon.GreenSummonInteractions;
						case DragonType.Purple:
							return BabyDragon.PurpleSummonInteractions;
					}
					return BabyDragon.RedSummonInteractions;
				}
				return BabyDragon.BlackSummonInteractions;
			}
			#region attributes
			public DragonType mType;
			public string mName;
			public string mMaterial;
			public string mGeoState;
			public string mSleepVFX;
			public int mNumber;
			public ulong mMarkOfTheDragonGuid;
			#endregion
		}

		/// <summary>
		/// The sim's posture while holding the dragon. Container is the dragon, so posture checks
		/// aimed at the dragon succeed while it is carried.
		/// </summary>
		public class CarryingDragonPosture : Posture
		{
			private CarryingDragonPosture()
			{
			}
			public CarryingDragonPosture(Sim actor, BabyDragon dragon, StateMachineClient smc) : base(smc)
			{
				this.mActor = actor;
				this.mDragon = dragon;
				// The carrier holds the dragon, which the carried dragon's tests ask of its parent.
				this.mDragon.ParentToSlot(actor, Sim.ContainmentSlots.RightHand);
				this.mDragon.mDragonOnShoulder = false;
				// With no definition for the current type, the dragon is switched to Red, so the
				// buff lookups below find a guid.
				if (this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType) == null)
				{
					this.mDragon.SetDragonType(DragonType.Red, false);
				}
				// Removing before adding replaces any mark the sim already has, such as the timed
				// one OnExitPosture leaves, with a fresh one.
				if (this.mActor.BuffManager.HasElement(this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType).mMarkOfTheDragonGuid))
				{
					this.mActor.BuffManager.RemoveElement(this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType).mMarkOfTheDragonGuid);
				}
				this.mActor.BuffManager.AddElement(this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType).mMarkOfTheDragonGuid, Origin.None);
				// Both events lead to MoveDragonToShoulder, so the dragon moves from the hand to
				// the shoulder before the sim walks or starts a social. OnExitPosture and OnReset
				// detach these handlers.
				this.mActor.SimRoutingComponent.OnAboutToStartRoute -= new SimRoutingComponent.OnAboutToStartFollowingRouteDelegate(this.OnAboutToStartRoute);
				this.mActor.SimRoutingComponent.OnAboutToStartRoute += new SimRoutingComponent.OnAboutToStartFollowingRouteDelegate(this.OnAboutToStartRoute);
				this.mActor.SocialComponent.SocializingStarted -= new SocialComponent.SocializingStartedCallback(this.SocializingStarted);
				this.mActor.SocialComponent.SocializingStarted += new SocialComponent.SocializingStartedCallback(this.SocializingStarted);
			}
			public void OnAboutToStartRoute(GameObject routingObject)
			{
				this.MoveDragonToShoulder();
			}

			public void SocializingStarted()
			{
				this.MoveDragonToShoulder();
			}

			/// <summary>
			/// The carrier "x" and the dragon are both sent to IdleOnShoulder. The flag then makes
			/// later routes and socials do nothing until the constructor clears it on a new pickup.
			/// </summary>
			private void MoveDragonToShoulder()
			{
				if (!this.mDragon.mDragonOnShoulder)
				{
					this.CurrentStateMachine.RequestState(false, "x", "IdleOnShoulder");
					this.CurrentStateMachine.RequestState(true, BabyDragon.kDragonName, "IdleOnShoulder");
					this.mDragon.mDragonOnShoulder = true;
				}
			}

			public override bool AllowsReactionOverlay()
			{
				return true;
			}

			public override bool AllowsNormalSocials()
			{
				return true;
			}

			public override bool AllowsRouting()
			{
				return true;
			}

			public override bool PerformIdleLogic
			{
				get
				{
					return false;
				}
			}
			/// <summary>
			/// Reports zero decay for every commodity while the dragon is carried.
			/// </summary>
			public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
			{
				return 0f;
			}
			/// <summary>
			/// When the sim has nothing queued, the dragon's own idle runs through StartDragonIdle.
			/// </summary>
			public override void OnInteractionQueueEmpty()
			{
				this.mDragon.StartDragonIdle(this.mActor);
			}
			public override IGameObject Container
			{
				get
				{
					return this.mDragon;
				}
			}
			public override string Name
			{
				get
				{
					return BabyDragon.LocalizeString("CarryingDragon", new object[0]);
				}
			}

			/// <summary>
			/// Any posture that satisfies ForeignPostureCompatible can move into carrying; other
			/// postures defer to the base rule.
			/// </summary>
			public override bool Compatible(Posture currentPosture)
			{
				return currentPosture.Satisfies(CommodityKind.ForeignPostureCompatible, null) || base.Compatible(currentPosture);
			}

			/// <summary>
			/// Any check whose target is the carried dragon counts as satisfied.
			/// </summary>
			public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
			{
				return target == this.mDragon || base.Satisfies(options, target, requiredCheck);
			}

			/// <summary>
			/// Scores 1 for the plain Posture condition. The two numeric kinds score 1 only when
			/// the target is the container (the dragon) or when it is a Sim. Every other case
			/// scores 0.
			/// </summary>
			public override float Satisfaction(CommodityKind condition, IGameObject target)
			{
				switch (condition)
				{
					case CommodityKind.Posture:
						{
							return 1f;
						}
					case (CommodityKind)84884789:
						if (target == this.Container)
						{
							return 1f;
						}
						break;
					case (CommodityKind)84884801:
						if (target is Sim)
						{
							return 1f;
						}
						break;
				}
				return 0f;
			}
			/// <summary>
			/// Putdown and PutAway are offered only while the dragon has a valid type definition.
			/// </summary>
			protected override void PopulateInteractions()
			{
				if (this.mDragon != null && this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType) != null)
				{
					base.AddInteraction(BabyDragon.Putdown.Singleton, this.mDragon);
					base.AddInteraction(BabyDragon.PutAway.Singleton, this.mDragon);
				}
			}
			/// <summary>
			/// Picks what must run before the sim stands again. A set mNoStandTransition skips this
			/// once and is cleared. If the first queued interaction already targets the dragon,
			/// nothing is added. Otherwise, on the home lot a kChanceToSetDownBabyDragon roll picks
			/// Putdown, and any other case picks PutAway. Either one takes the actor's inherited
			/// priority.
			/// </summary>
			public override InteractionInstance GetStandingTransition()
			{
				if (this.mDragon.mNoStandTransition)
				{
					this.mDragon.mNoStandTransition = false;
					return null;
				}
				InteractionInstance interactionInstance = this.mActor.InteractionQueue.InteractionList[0];
				if (interactionInstance.Target == this.mDragon)
				{
					return null;
				}
				InteractionInstance result = null;
				if (this.mActor.LotCurrent == this.mActor.LotHome && RandomUtil.RandomChance(BabyDragon.kChanceToSetDownBabyDragon))
				{
					result = BabyDragon.Putdown.Singleton.CreateInstance(this.mDragon, this.mActor, this.mActor.InheritedPriority(), false, true);
				}
				else
				{
					result = BabyDragon.PutAway.Singleton.CreateInstance(this.mDragon, this.mActor, this.mActor.InheritedPriority(), false, true);
				}
				return result;
			}
			public override BridgeOrigin Idle()
			{
				return base.Idle();
			}
			public override void Shoo(bool yield, List<Sim> shooedSims)
			{
				throw new Exception("The method or operation is not implemented.");
			}
			public override ScriptPosture GetSacsPostureParameter()
			{
				return ScriptPosture.Idle;
			}
			/// <summary>
			/// Detaches both handlers, then re-adds the mark with the timed value 360, so the buff
			/// stays on after the dragon leaves the sim's hands.
			/// </summary>
			public override void OnExitPosture()
			{
				if (this.mActor != null)
				{
					this.mActor.SimRoutingComponent.OnAboutToStartRoute -= new SimRoutingComponent.OnAboutToStartFollowingRouteDelegate(this.OnAboutToStartRoute);
					this.mActor.SocialComponent.SocializingStarted -= new SocialComponent.SocializingStartedCallback(this.SocializingStarted);
					if (this.mDragon != null)
					{
						this.mActor.BuffManager.RemoveElement(this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType).mMarkOfTheDragonGuid);
						this.mActor.BuffManager.AddElement(this.mDragon.GetDragonInfo(this.mDragon.mCurrentDragonType).mMarkOfTheDragonGuid, 360f, Origin.None);
					}
				}
				base.OnExitPosture();
			}
			/// <summary>
			/// Disposes the state machine the posture was built with, which is the dragon's shared
			/// one from Pickup, and detaches the handlers. It returns null rather than a
			/// replacement posture.
			/// </summary>
			public override Posture OnReset(IGameObject objectBeingReset)
			{
				if (this.CurrentStateMachine != null)
				{
					this.CurrentStateMachine.Dispose();
					this.CurrentStateMachine = null;
				}
				if (this.mActor != null)
				{
					this.mActor.SimRoutingComponent.OnAboutToStartRoute -= new SimRoutingComponent.OnAboutToStartFollowingRouteDelegate(this.OnAboutToStartRoute);
					this.mActor.SocialComponent.SocializingStarted -= new SocialComponent.SocializingStartedCallback(this.SocializingStarted);
				}
				return null;
			}

			#region attributes
			public Sim mActor;
			public BabyDragon mDragon;
			#endregion
		}

		private sealed class NameIt : ImmediateInteraction<Sim, BabyDragon>
		{
			/// <summary>
			/// From inventory the interaction does the same as Run.
			/// </summary>
			protected override bool RunFromInventory()
			{
				return this.Run();
			}
			protected override bool Run()
			{
				// The prompt reads RenameIt after a first naming and NameIt before it. The dialog
				// opens filled with the current name.
				string text = string.Empty;
				string text2 = this.Target.mName;
				if (this.Target.mHasBeenNamed)
				{
					text = BabyDragon.LocalizeString("RenameIt", new object[]
					{
						base.Actor,
						this.Target.mName
					});
				}
				else
				{
					text = BabyDragon.LocalizeString("NameIt", new object[]
					{
						base.Actor,
						this.Target.mName
					});
				}
                // A non-empty dialog result replaces the name, limited to kMaxDragonNameLength
                // characters.
                string text3 = StringInputDialog.Show(text, text, text2, BabyDragon.kMaxDragonNameLength, StringInputDialog.Validation.Text);
                if (!string.IsNullOrEmpty(text3))
                {
                    this.Target.mName = text3;
                }
				// The flag is set only when the name actually changed. Entering the same name
				// keeps the "Name It" label.
				if (this.Target.mName != text2)
				{
					this.Target.mHasBeenNamed = true;
				}
				return true;
			}
			public static readonly InteractionDefinition Singleton = new NameIt.Definition();
			public class Definition : ImmediateInteractionDefinition<Sim, BabyDragon, NameIt>
			{
				/// <summary>
				/// Allowed when the dragon is on the ground or held by this actor. A non-Sim parent
				/// or another carrier blocks it, and then CanInteractWithDragon can still refuse
				/// and set a tooltip.
				/// </summary>
				protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent != null && !(target.Parent is Sim))
					{
						return false;
					}
					if (target.Parent != null && a != target.Parent)
					{
						return false;
					}
					if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
					{
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
				{
					if (target.mHasBeenNamed)
					{
						return BabyDragon.LocalizeString("RenameIt", new object[]
						{
							actor,
							target.mName
						});
					}
					return BabyDragon.LocalizeString("NameIt", new object[]
					{
						actor,
						target.mName
					});
				}
			}
		}
		private sealed class Pickup : Interaction<Sim, BabyDragon>
		{
			protected override bool Run()
			{
				// A dragon already in use fails before StandardEntry, so no exit is needed there.
				// A failed route calls StandardExit to match the entry.
				if (this.Target.InUse)
				{
					return false;
				}
				base.StandardEntry();
				if (!this.Actor.RouteToSlot(this.Target, Slot.RoutingSlot_0))
				{
					base.StandardExit();
					return false;
				}
				// mBeingPickedUp is true only across the state machine setup and the posture
				// switch, and it is cleared before the interaction exits.
				this.Target.mBeingPickedUp = true;
				// An existing state machine on the dragon is reused. Only a newly acquired one
				// enters the dragon into ENTER_Pickup, while the carrier "x" is bound and entered
				// every time.
				if (this.Target.mDragonStateMachine == null)
				{
					this.Target.mDragonStateMachine = StateMachineClient.Acquire(this.Actor, BabyDragon.kStateMachineName);
					this.Target.mDragonStateMachine.EnterState(BabyDragon.kDragonName, "ENTER_Pickup");
				}
				this.Target.mDragonStateMachine.SetActor("x", this.Actor);
				this.Target.mDragonStateMachine.EnterState("x", "ENTER_Pickup");
				this.Target.StopOnGroundIdle();
				base.BeginCommodityUpdates();
				// Building the posture parents the dragon and applies the mark. Assigning it makes
				// it the sim's posture before both actors are sent to Idle with quickIdle set.
				BabyDragon.CarryingDragonPosture value = new BabyDragon.CarryingDragonPosture(this.Actor, this.Target, this.Target.mDragonStateMachine);
				this.Actor.Posture = value;
				this.Target.mDragonStateMachine.SetParameter("quickIdle", YesOrNo.Yes);
				this.Target.mDragonStateMachine.RequestState(false, "x", "Idle");
				this.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, "Idle");
				this.Target.mBeingPickedUp = false;
				base.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}
			public static readonly InteractionDefinition Singleton = new Pickup.Definition();
			public class Definition : InteractionDefinition<Sim, BabyDragon, Pickup>
			{
				/// <summary>
				/// Only a dragon with no parent, one on the ground, can be picked up, and then
				/// CanInteractWithDragon decides.
				/// </summary>
				protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent != null && !(target.Parent is Sim))
					{
						return false;
					}
					if (target.Parent != null)
					{
						return false;
					}
					if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
					{
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
				{
					return BabyDragon.LocalizeString("CarryDragon", new object[]
					{
						target.mName
					});
				}
			}
		}
		private sealed class Putdown : Interaction<Sim, BabyDragon>
		{
			private SocialJigTwoPerson mJig;
			/// <summary>
			/// Destroys the jig if one was made and nulls the field before base cleanup, so a
			/// second call skips the destroy.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mJig != null)
				{
                    this.mJig.Destroy();
					this.mJig = null;
				}
				base.Cleanup();
			}
			public static readonly InteractionDefinition Singleton = new Putdown.Definition();
			private sealed class Definition : InteractionDefinition<Sim, BabyDragon, Putdown>
			{
				/// <summary>
				/// The actor must be the dragon's parent in CarryingDragonPosture and on their home
				/// lot. Off the home lot the greyed tooltip gives the reason, which matches
				/// GetStandingTransition choosing PutAway there.
				/// </summary>
				protected override bool Test(Sim actor, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Parent != null && !(target.Parent is Sim))
					{
						return false;
					}
					if (target.Parent == null || target.Parent != actor)
					{
						return false;
					}
					if (!(actor.Posture is BabyDragon.CarryingDragonPosture))
					{
						return false;
					}
					if (actor.LotCurrent != actor.LotHome)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("PutDragonOnPublicLot", new object[0]));
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
				{
					// Without an actor the name is empty instead of a localized string.
					if (actor == null)
					{
						return "";
					}
					return BabyDragon.LocalizeString("PutdownDragon", new object[]
					{
						target.mName
					});
				}
			}
		}
	}
}
