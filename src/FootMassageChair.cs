/*
 * A sittable store object whose interactions give a Sim a quick or a deluxe foot massage, and
 * which a Sim can sabotage, upgrade to unbreakable, tinker with or repair. OnStartup registers the
 * interactions and attaches sittable, upgradable and a custom repairable component. That component
 * calls back into StartVFX and StopVFX, which own the looping broken sounds and effect. Each
 * massage enables a reclined pathing footprint while it runs and asks the repairable component
 * about breakage after its exit animation. The mMassageFootprintEnabled flag is shared by the
 * massages, OnStartup and DoReset. Sabotage, upgrade, tinker and repair all route to RoutingSlot_1
 * and drive the same "footmassagechair_store" state machine as the massages.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Beds;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// The Foot Massage Chair lets Sims give themselves a quick or a deluxe massage. Be on the lookout for a Sim 
	/// with the Mischievous trait who may sabotage the massage chair. A fairy may come repair it for you.
	/// </summary>
	[RuntimeExport]
	public class FootMassageChair : GameObject, ISittable, ISmashableObjectWhileBurning, IGiveComfort, IFairyRepairable
	{
		/// <summary>
		/// Interaction: 
		/// 	When it succeeds, sets the repairable component to a broken state.
		/// </summary>
		private sealed class SabotageChair : Interaction<Sim, FootMassageChair>
		{
			/// <summary>
			/// Used as the length of the single TimedStage built in ConfigureInteraction.
			/// </summary>
			[Tunable, TunableComment("Range:  Sim minutes.  Description:  How long it takes a Sim to sabotage a massage chair.")]
			static float kInteractionTime = 30;

			/// <summary>
			/// Rolled with RandomChance01 only after the work loop succeeds. At 0.25, about one
			/// completed sabotage in four breaks the chair.
			/// </summary>
			[Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Chance of a Sim to break the massage chairwhen sabotaging it.")]
			static float kChanceToSucceed = 0.25f;

			/// <summary>
			/// Shared definition that OnStartup adds to every chair.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				// One timed stage, named after the interaction and lasting kInteractionTime.
				TimedStage stage = new TimedStage(GetInteractionName(), kInteractionTime, false, true, true);

				Stages = new List<Stage>(new Stage[] { stage });
			}

			protected override bool Run()
			{
				// Routes before anything else. A failed route, or a slot that is in use, ends the
				// interaction before StandardEntry, so there is nothing to undo.
				if ( !Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) )
					return false;

				UpgradableComponent upgradable = Target.Upgradable;
				// Checked again after routing because the chair can change while the Sim walks
				// over. An unbreakable, already broken or in-use chair aborts with no animation.
				// Definition.Test does not check InUse, so this is the only InUse check.
				if ( upgradable.Unbreakable || Target.Repairable.Broken || Target.InUse )
				{
					return false;
				}

				// Entry, commodity updates and stages are started before the state machine is
				// entered. EndCommodityUpdates and StandardExit at the end close them.
				StandardEntry();
				BeginCommodityUpdates();
				StartStages();

				EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");
				AnimateSim("Work_On_Chair");

				// The break roll is allowed only when this loop returns true.
				bool success = DoLoop(ExitReason.Default);

				// The exit animation plays whether or not the loop completed.
				AnimateSim("Exit");

				// An interrupted loop skips the roll and falls through to the failure
				// notification. A completed loop still fails about three times in four with the
				// default chance.
				if ( success && RandomUtil.RandomChance01(kChanceToSucceed) )
				{
					// The repairable component's OnBroken override in FootMassageChairRepairable
					// is where the broken sound and effect are started.
					Target.Repairable.BreakObject(Actor, true);
					Actor.ShowTNSIfSelectable(FootMassageChair.LocalizeString(Actor.IsFemale, "SabotageSuccess_batch21", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
					// The saboteur also gets a buff for a successful break.
					Actor.BuffManager.AddElement(BuffNames.FootMassageChairBrokenByPlayer, Origin.FromPlayer);
				}
				else
				{
					// Unlike the success text, the failure text gets the actor as a format
					// parameter.
					Actor.ShowTNSIfSelectable(FootMassageChair.LocalizeString(Actor.IsFemale, "SabotageFail_batch21", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
				}

				EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			#region SabotageChairDefinition
			/// <summary>
			/// Implements IProvidesTraitShortcutName, so the sabotage also has a trait-specific
			/// name from GetTraitShortcutName.
			/// </summary>
			sealed class Definition : InteractionDefinition<Sim, FootMassageChair, SabotageChair>, IProvidesTraitShortcutName
			{
				protected override string GetInteractionName(Sim actor, FootMassageChair target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "Sabotage_batch21", new object[0]);
				}

				public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "TraitInteractionName", new object[0]);
				}

				/// <summary>
				/// Offered only to Mischievous Sims, and only while the chair is neither broken nor
				/// upgraded to unbreakable.
				/// </summary>
				protected override bool Test(Sim a, FootMassageChair target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ( target.Repairable.Broken || target.Upgradable.Unbreakable )
					{
						return false;
					}

					if ( !a.HasTrait(TraitNames.Mischievous) )
					{
						return false;
					}

					return true;
				}
			}
			#endregion
		}

		//*****************************************************************************************************
		#region Constants
		private const string kBrokenVFXName = "elecBreakFortuneCookieMaker";
		/// <summary>
		/// Hashed with HashString32 when the massages enable it, but passed by name when
		/// DisableFootprint turns it off.
		/// </summary>
		private const string kPathingFootprintName = "massageChair_ftp_pathingReclinedShape";
		private const string kSoundChairBreakName = "fmassage_break_lp";
		private const string kSoundChairBreakPlaylist = "fmassage_break_plist";
		#endregion

		//*****************************************************************************************************
		#region Tunable attributes
		[Tunable]
		static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();

		/// <summary>
		/// Passed to the SittableComponent in OnStartup and also returned by ComfyScore.
		/// </summary>
		[Tunable, TunableComment("Score for comfy buff the sim will get when he sits on the massage chair. Unit and scale should be similar to other sittable objects.")]
		static int kComfyBuffScore = 5;

		/// <summary>
		/// Compared with the loop lifetime in QuickMassageDelegate. Once the lifetime reaches this
		/// value, the loop is told to end.
		/// </summary>
		[Tunable, TunableComment("Duration time of the Quick Massage, this is the time sim will loop the animation on the chair")]
		static float kQuickMassageDuration = 20.0f;

		/// <summary>
		/// Compared with the first deluxe loop's lifetime in DeluxeMassageDelegate.
		/// </summary>
		[Tunable, TunableComment("Duration time of the Deluxe Massage, this is the time sim will loop the animation on the chair")]
		static float kDeluxeMassageDuration = 30.0f;

		/// <summary>
		/// Passed to RandomChance01 on each deluxe loop callback whose lifetime is at or past
		/// kTimeForChanceOfSleep.
		/// </summary>
		[Tunable, TunableComment("Probability of sim falling asleep during the deluxe massage")]
		static float kChanceOfSleepDeluxeMassage = 50;
		
		/// <summary>
		/// Limit for the second, sleeping loop, checked in SleepOnMassageDelegate against that
		/// loop's own lifetime.
		/// </summary>
		[Tunable, TunableComment("Duration sim should sleep on deluxe massage special case")]
		static float kSleepOnMassageDuration = 50;

		/// <summary>
		/// The sleep roll is only reached while the lifetime is still below kDeluxeMassageDuration.
		/// This value must be lower than that duration for a Sim to ever fall asleep.
		/// </summary>
		[Tunable, TunableComment("Specific time where the dice roll to fall sleep during deluxe massage should be validated ")]
		static float kTimeForChanceOfSleep = 40;

		/// <summary>
		/// Started with BeginCommodityUpdate only for the sleep phase of the deluxe massage, and
		/// ended right after it.
		/// </summary>
		[Tunable, TunableComment("Definition of commodity update for sleeping in the massage chair")]
		static CommodityChange kSleepMassageCommodityUpdate = new CommodityChange(CommodityKind.AreaTunablePrimaryKind,
			0, false, 50, OutputUpdateType.None, false, true, UpdateAboveAndBelowZeroType.Default);

		/// <summary>
		/// Written into the deluxe buff instance after it is added, on the Happy axis.
		/// </summary>
		[Tunable, TunableComment("Mood change for Relax buff on Deluxe Massage interaction.  Int, GPE default: 20")]
		static int kRelaxBuffMoodValue = 20;

		/// <summary>
		/// repairCheck compares the actor's Fairy skill level against this minimum.
		/// </summary>
		[Tunable, TunableComment("Minimum fairy skill level requirement for the fairy repair interaction")]
		public static int kRequiredFairySkillLevelRepair = 3;
		#endregion

		//*****************************************************************************************************
		#region Localization
		static readonly string sLocalizationKey = "Store/Objects/FootMassageChair:";
		/// <summary>
		/// Every key is built from sLocalizationKey plus the entry name, for example
		/// "Store/Objects/FootMassageChair:Tinker_batch21".
		/// </summary>
		static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}
		#endregion

		//*****************************************************************************************************
                #region Repairable Object Implementation

		// routing slots and directions for sitting
		protected static Slot[] sRouteSlotsAll = new Slot[] { Slot.RoutingSlot_0, Slot.RoutingSlot_1, Slot.RoutingSlot_2 };
		/// <summary>
		/// Three directions to go with the three routing slots above. Both arrays go into
		/// mSittingData together.
		/// </summary>
		protected static SitDirection[] sDirectionsAll = new SitDirection[] { SitDirection.South, SitDirection.North, SitDirection.East };

		/// <summary>
		/// Returns the same static tuning object that OnStartup hands to the repairable component.
		/// </summary>
		public RepairableComponent.Tuning RepairableTuning
		{
			get { return FootMassageChair.kRepairableTuning; }
		}

		/// <summary>
		/// Set only by StartVFX and cleared by StopVFX, so it is non-null only while the broken
		/// effect is running.
		/// </summary>
		private VisualEffect mBrokenVFX = null;
		/// <summary>
		/// The chair's single seat. It is the only SitData given to the SittableComponent.
		/// </summary>
		private SitData mSittingData = new SitData(PartArea.OutsideThighLeftSeat, sRouteSlotsAll,
			sDirectionsAll, Slot.ContainmentSlot_0, "", SitStyle.Default);

		/// <summary>
		/// Both broken-sound handles are created in StartVFX and released together by StopSound.
		/// </summary>
		private ObjectSound mBrokenSoundHandle = null;
		private ObjectSound mBrokenPlaylistSoundHandle = null;
		/// <summary>
		/// True only between a massage's Run enabling the reclined footprint and that massage's
		/// Cleanup or a reset.
		/// </summary>
		private bool mMassageFootprintEnabled = false;

		/// <summary>
		/// Called when the object is created.
		/// </summary>
		public override void OnStartup()
		{
			// Base startup runs first, before interactions and components are added.
			base.OnStartup();

			// Add the interactions
			AddInteraction(DeluxeFootMassage.Singleton);
			AddInteraction(QuickFootMassage.Singleton);

			// Add the components
			AddComponent<SittableComponent>(new object[] { kComfyBuffScore,
				sLocalizationKey + "SitInteractionName_batch21", new List<SitData>(new SitData[] { mSittingData }) });
			List<Upgrade> upgrades = new List<Upgrade>();
			upgrades.Add(Upgrade.Unbreakable);
			AddComponent<UpgradableComponent>(new object[] { upgrades });
			// Created as a fairy-repairable type, using the shared static tuning.
			AddComponent<FootMassageChairRepairable>(new object[] { RepairableComponent.RepairableType.Fairy, kRepairableTuning });
			AddInteraction(UpgradePreventBreakage.Singleton);
			AddInteraction(SabotageChair.Singleton);
			AddInteraction(Repair.Singleton);
			AddInteraction(Tinker.Singleton);

			//Start with normal massage footprint disabled
			if ( !mMassageFootprintEnabled )
			{
				// A new chair starts with the flag false, so the reclined footprint begins
				// disabled.
				DisableFootprint(kPathingFootprintName);
			}
		}

		/// <summary>
		/// Called when the reset object task is being executed.
		/// </summary>
		/// <param name="resetInformation"></param>
		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			//In case the massage footprint had been enabled during the object execution
			mMassageFootprintEnabled = false;
			// Cleared before the base reset, so a massage interrupted by a reset cannot leave the
			// reclined footprint on.
			DisableFootprint(kPathingFootprintName);

			base.DoReset(resetInformation);
		}

		public override void Dispose()
		{
			// Stops the sounds and effect before base disposal, so their handles are released with
			// the object.
			StopVFX();

			base.Dispose();
		}

		/// <summary>
		/// Called when the repairable has broken - show VFX, etc
		/// </summary>
		public void StartVFX()
		{
			// Stopping first means a second call replaces the running loops instead of leaving the
			// earlier handles playing.
			StopSound();

			mBrokenSoundHandle = new ObjectSound(ObjectId, "fmassage_break_lp");
			mBrokenSoundHandle.StartLoop();

			mBrokenPlaylistSoundHandle = new ObjectSound(ObjectId, "fmassage_break_plist");
			mBrokenPlaylistSoundHandle.StartLoop();

			// The effect is attached to the chair at FXJoint_0.
			mBrokenVFX = VisualEffect.Create("elecBreakFortuneCookieMaker");
			mBrokenVFX.ParentTo(this, Slot.FXJoint_0);
			mBrokenVFX.Start();
		}

		/// <summary>
		/// Called when the repairable has been repaired by an actor - show VFX, etc
		/// </summary>
		public void StopVFX()
		{
			// Every handle is null-checked, so calling this on a chair that is not broken does
			// nothing.
			StopSound();

			if ( mBrokenVFX != null )
			{
				mBrokenVFX.Stop();
				mBrokenVFX.Dispose();
				mBrokenVFX = null;
			}
		}

		// Clean up sound
		private void StopSound()
		{
			if ( mBrokenSoundHandle != null )
			{
				mBrokenSoundHandle.Stop();
				mBrokenSoundHandle.Dispose();
				mBrokenSoundHandle = null;
			}

			if ( mBrokenPlaylistSoundHandle != null )
			{
				mBrokenPlaylistSoundHandle.Stop();
				mBrokenPlaylistSoundHandle.Dispose();
				mBrokenPlaylistSoundHandle = null;
			}
		}

		/// <summary>
		/// Called after each massage's exit animation. A chair that is already broken is not passed
		/// to UpdateBreakage again.
		/// </summary>
		void CheckIfChairShouldBreak(Sim actor)
		{
			if ( !Repairable.Broken )
			{
				Repairable.UpdateBreakage(actor);
			}
		}

		// Slots the fairy routes to for repairing.
		public Slot[] RepairRountingSlots()
		{
			// A new one-element array on each call. It holds the same slot that sabotage, upgrade,
			// tinker and repair route to.
			Slot[] repairSlots = new Slot[] { Slot.RoutingSlot_1 };
			return repairSlots;
		}

		/// <summary>
		/// Does nothing; this chair plays no separate repair effect.
		/// </summary>
		public void StartRepairVFX()
		{
		}

		public void StopRepairVFX()
		{
		}


		/// <summary>
		/// Passes only when the actor's Fairy skill is at least kRequiredFairySkillLevelRepair.
		/// With the default of 3, level 2 fails and level 3 passes. The tooltip callback is never
		/// set.
		/// </summary>
		public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ( Actor.SkillManager.GetSkillLevel(SkillNames.Fairy) < kRequiredFairySkillLevelRepair )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The Jazz names below match the state machine and states that the chair's own
		/// interactions use.
		/// </summary>
		public string JazzStateMachineName()
		{
			return "footmassagechair_store";
		}

		public string JazzEnterState()
		{
			return "Enter";
		}

		public string JazzLoopState()
		{
			return "Work_On_Chair";
		}

		public string JazzExitState()
		{
			return "Exit";
		}

		/// <summary>
		/// Binds the same actor names, "x" and "massageChair", that the EnterStateMachine calls
		/// use, then enters the Enter state.
		/// </summary>
		public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
		{
			smc.SetActor("x", Actor);
			smc.SetActor("massageChair", Target);
			smc.EnterState("x", JazzEnterState());
		}

		#endregion

		//*****************************************************************************************************
                #region ISittable Implementation

		public bool IsLeftHanded()
		{
			return false;
		}

		/// <summary>
		/// The actor has been routed to next to you if this is the desired sitObject. If not, test another sitObject. 
		/// If you cannot allow them to sit at this asking point, fail the route.
		/// </summary>
		public bool RouteToForSitting(Sim s, Slot preferredSlot, bool bCheckScootBack, out SitData partToSitDownIn, out Slot routingSlot, out object sitContext)
		{
			// The base routing runs first, so the out parameters are always assigned, even when
			// the result is overridden below.
			bool retVal = Sittable.RouteToForSitting(s, preferredSlot, bCheckScootBack, out partToSitDownIn, out routingSlot, out sitContext);

			// An in-use chair always fails the sit route, whatever the base routing returned.
			if ( InUse )
			{
				// can't route to seat, seat is taken

				retVal = false;

				// The route-failure reaction is aimed at the first Sim using the chair when there
				// is one.
				Sim user = base.ActorsUsingMe[0];

				if ( user != null )
				{
					s.PlayRouteFailure(user);
				}
				else
				{
					s.PlayRouteFailure();
				}
			}

			return retVal;
		}

		/// <summary>
		/// Will this Sim be allowed to get on an Off this Sittable at all? This method is called before Sims route to 
		/// sit and before they get in and out of their sit states.
		/// </summary>
		public bool CanGetInAndOut(Sim s)
		{
			// Never blocks getting in or out; occupancy is handled in RouteToForSitting.
			return true;
		}

		/// <summary>
		/// This and the next members forward to the SittableComponent, so the chair sits like any
		/// standard seat.
		/// </summary>
		public StateMachineClient StateMachineAcquireAndInit(Sim s)
		{
			return Sittable.StateMachineAcquireAndInit(s);
		}

		public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, Slot routingSlot, object sitContext)
		{
			return Sittable.StateMachineEnterAndSit(smc, sitPosture, routingSlot, sitContext);
		}

		/// <summary>
		/// Makes sure the Sim returns to the standing position
		/// </summary>
		public void StateMachineStandAndExit(Sim sim, StateMachineClient smc)
		{
			Sittable.StateMachineStandAndExit(sim, smc);
		}

		/// <summary>
		/// Both overloads report that no seat on this chair is an outside seat.
		/// </summary>
		private bool IsOutsideSeat(SittingPosture sitPosture)
		{
			return false;
		}

		private bool IsOutsideSeat(SitData part)
		{
			return false;
		}

		public string GetSitStateName()
		{
			return Sittable.GetSitStateName();
		}

		public string GetIdleStateName(Sim actor)
		{
			return Sittable.GetIdleStateName(actor);
		}

		public InteractionInstance GetSitAngleTransition(InteractionInstance interaction)
		{
			// No sit-angle transition interaction is supplied.
			return null;
		}

		public float GetCouchPotatoMultiplier(Sim sim)
		{
			// A neutral multiplier of 1.
			return 1f;
		}

		public bool BeingUsed
		{
			get
			{
				return Sittable.BeingUsed;
			}
		}

		/// <summary>
		/// Referenced by move-objects service.
		/// </summary>
		public int ComfyScore
		{
			get
			{
				// Same value that is given to the SittableComponent as the comfy buff score.
				return kComfyBuffScore;
			}
		}
		#endregion

		#region QuickFootMassage InteractionDefinition
		/// <summary>
		/// Quick Foot Massage: 
		/// 	Loops for the quick massage duration and gives a buff on success.
		/// </summary>
		private sealed class QuickFootMassage : Interaction<Sim, FootMassageChair>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Created when animation event 1001 fires and released on event 1002 or in Cleanup.
			/// </summary>
			private ObjectSound mQuickMssgLoopSoundHandle = null;

			/// <summary>
			/// Undoes what Run turns on: it disables the footprint, clears the shared flag and
			/// stops the loop sound, whichever way Run ended.
			/// </summary>
			public override void Cleanup()
			{
				Target.DisableFootprint(kPathingFootprintName);
				Target.mMassageFootprintEnabled = false;
				StopLoopingSound();

				base.Cleanup();
			}

			protected override bool Run()
			{
				// Paired with StandardExit(false, false) at the end of Run.
				StandardEntry(false);

				EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");
				BeginCommodityUpdates();

				// Registered before the massage animation starts, so the sound start and stop
				// events it raises are caught.
				AddOneShotScriptEventHandler(1001u, OnAnimationEvent);
				AddOneShotScriptEventHandler(1002u, OnAnimationEvent);

				// Turns on the reclined footprint, passing the actor, and sets the flag that
				// Cleanup and DoReset check.
				Target.EnableFootprintAndPushSims(ResourceUtils.HashString32(kPathingFootprintName), Actor);
				Target.mMassageFootprintEnabled = true;

				// A Mischievous Sim gets DislikeTheHilda added paused. It is unpaused only after
				// the loop, whether or not the massage succeeded.
				if ( this.Actor.TraitManager.HasElement(TraitNames.Mischievous) )
				{
					this.Actor.BuffManager.AddElementPaused(BuffNames.DislikeTheHilda, Origin.None);
				}

				AnimateSim("Quick_Massage");

				// QuickMassageDelegate ends this loop once it has run for kQuickMassageDuration.
				bool success = DoLoop(ExitReason.Default, QuickMassageDelegate, mCurrentStateMachine);

				EndCommodityUpdates(success);

				if ( this.Actor.BuffManager.HasElement(BuffNames.DislikeTheHilda) )
				{
					this.Actor.BuffManager.UnpauseBuff(BuffNames.DislikeTheHilda);
				}

				// The quick massage buff is given only when the loop completed.
				if ( success )
				{
					this.Actor.BuffManager.AddElement(BuffNames.FootMassageChairQuickMassage, Origin.None);
				}

				AnimateSim("Exit");
				// Breakage is checked after the exit animation, so a massage can leave the chair
				// broken.
				Target.CheckIfChairShouldBreak(Actor);
				StandardExit(false, false);
				return success;
			}

			private void StopLoopingSound()
			{
				if ( mQuickMssgLoopSoundHandle != null )
				{
					mQuickMssgLoopSoundHandle.Stop();
					mQuickMssgLoopSoundHandle.Dispose();
					mQuickMssgLoopSoundHandle = null;
				}
			}

			/// <summary>
			/// end the interaction at the Quick Massage Duration
			/// </summary>
			/// <param name="loopData"></param>
			private void QuickMassageDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// With the default of 20, the first callback at lifetime 20 or later adds
				// ActiveLoopTooLong, and that ends the DoLoop in Run.
				if ( loopData.mLifeTime >= kQuickMassageDuration )
				{
					this.Actor.AddExitReason(ExitReason.ActiveLoopTooLong);
				}
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				// Any event id other than 1001 or 1002 is ignored.
				switch ( evt.EventId )
				{
					case 1001:
						mQuickMssgLoopSoundHandle = new ObjectSound(Target.ObjectId, "fmassage_run_norm_lp");
						mQuickMssgLoopSoundHandle.StartLoop();
						break;
					case 1002:
						StopLoopingSound();
						break;
				}
			}

			#region Quick FootMassage Definition
			sealed class Definition : InteractionDefinition<Sim, FootMassageChair, QuickFootMassage>
			{
				protected override bool Test(Sim a, FootMassageChair target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.Repairable.Broken;
				}

				protected override string GetInteractionName(Sim actor, FootMassageChair target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "QuickFootMassage_batch21", new object[0]);
				}
			}
			#endregion
		}
		#endregion

		//*****************************************************************************************************

		#region DeluxeFootMassage InteractionDefinition
		/// <summary>
		/// Deluxe Foot Massage: 
		/// 	Loops for the deluxe massage duration; the Sim may fall asleep on the chair.
		/// 		At the end, the Sim gets a relax buff.
		/// </summary>
		private sealed class DeluxeFootMassage : Interaction<Sim, FootMassageChair>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private ObjectSound mDeluxeMssgLoopSoundHandle = null;

			/// <summary>
			/// Set by DeluxeMassageDelegate when the sleep roll passes. Run reads it after the
			/// first loop.
			/// </summary>
			private bool mCanSimFallAsleep = false;

			/// <summary>
			/// Sleep effect shown only during the sleep phase and destroyed right after it.
			/// </summary>
			private VisualEffect mZzz = null;

			private void DestroyEffect()
			{
				if ( mZzz != null )
				{
					mZzz.Stop();
					mZzz.Dispose();
					mZzz = null;
				}
			}

			private void StopLoopingSound()
			{
				if ( mDeluxeMssgLoopSoundHandle != null )
				{
					mDeluxeMssgLoopSoundHandle.Stop();
					mDeluxeMssgLoopSoundHandle.Dispose();
					mDeluxeMssgLoopSoundHandle = null;
				}
			}

			/// <summary>
			/// Same teardown as the quick massage: footprint off, flag cleared and loop sound
			/// stopped.
			/// </summary>
			public override void Cleanup()
			{
				Target.mMassageFootprintEnabled = false;
				Target.DisableFootprint(kPathingFootprintName);
				StopLoopingSound();

				base.Cleanup();
			}

			protected override bool Run()
			{
				StandardEntry(false);

				EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");
				BeginCommodityUpdates();

				AddOneShotScriptEventHandler(1001u, OnAnimationEvent);
				AddOneShotScriptEventHandler(1002u, OnAnimationEvent);

				Target.EnableFootprintAndPushSims(ResourceUtils.HashString32(kPathingFootprintName), Actor);
				Target.mMassageFootprintEnabled = true;

				if ( this.Actor.TraitManager.HasElement(TraitNames.Mischievous) )
				{
					this.Actor.BuffManager.AddElementPaused(BuffNames.DislikeTheHilda, Origin.None);
				}

				AnimateSim("Deluxe_Massage");

				// The first loop ends either at kDeluxeMassageDuration or earlier when the sleep
				// roll passes.
				bool success = DoLoop(ExitReason.Default, new InsideLoopFunction(DeluxeMassageDelegate), mCurrentStateMachine);

				if ( mCanSimFallAsleep )
				{
					BeginCommodityUpdate(kSleepMassageCommodityUpdate, 1);
					// The delegate ended the first loop by adding ActiveLoopTooLong. Removing it
					// here keeps the sleep loop from exiting at once.
					Actor.RemoveExitReason(ExitReason.ActiveLoopTooLong);

					// The sleep effect name comes from the Sim's occult manager and is attached at
					// the mouth.
					mZzz = VisualEffect.Create(this.Actor.OccultManager.GetSleepFXName());
					mZzz.ParentTo(this.Actor, Sim.ContainmentSlots.Mouth);
					mZzz.Start();

					AnimateSim("Sleep_on_massage");

					// The sleep loop's result replaces the first loop's, so an interrupted sleep
					// means no deluxe buff.
					success = DoLoop(ExitReason.Default, new InsideLoopFunction(SleepOnMassageDelegate), mCurrentStateMachine);

					EndCommodityUpdate(kSleepMassageCommodityUpdate, true);

					DestroyEffect();
				}

				// The buff is added first and then edited. With the default tuning it gives +20 on
				// the Happy axis.
				if ( success )
				{
					this.Actor.BuffManager.AddElement(BuffNames.FootMassageChairDeluxeMassage, Origin.None);

					BuffInstance be = this.Actor.BuffManager.GetElement(BuffNames.FootMassageChairDeluxeMassage);
					be.mAxisEffected = MoodAxis.Happy;
					be.mEffectValue = kRelaxBuffMoodValue;
				}

				// Commodity updates end only after the buff is applied, using the final success
				// value.
				EndCommodityUpdates(success);

				if ( this.Actor.BuffManager.HasElement(BuffNames.DislikeTheHilda) )
				{
					this.Actor.BuffManager.UnpauseBuff(BuffNames.DislikeTheHilda);
				}

				AnimateSim("Exit");
				Target.CheckIfChairShouldBreak(Actor);
				StandardExit(false, false);
				return success;
			}

			/// <summary>
			/// end the interaction at the Deluxe Massage Duration
			/// </summary>
			/// <param name="loopData"></param>
			private void DeluxeMassageDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// A callback at lifetime 30 or later ends the loop under default tuning without a
				// sleep roll. Earlier callbacks past kTimeForChanceOfSleep roll for sleep.
				if ( loopData.mLifeTime >= kDeluxeMassageDuration )
				{
					this.Actor.AddExitReason(ExitReason.ActiveLoopTooLong);
				}
				else
				{
					if ( loopData.mLifeTime >= kTimeForChanceOfSleep )
					{
						if ( RandomUtil.RandomChance01(kChanceOfSleepDeluxeMassage) )
						{
							// Setting the flag and ending the loop together sends Run into the
							// sleep phase.
							mCanSimFallAsleep = true;
							this.Actor.AddExitReason(ExitReason.ActiveLoopTooLong);
						}
					}
				}
			}

			private void SleepOnMassageDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// Ends the sleep loop once its lifetime reaches kSleepOnMassageDuration.
				if ( loopData.mLifeTime >= kSleepOnMassageDuration )
				{
					this.Actor.AddExitReason(ExitReason.ActiveLoopTooLong);
				}
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				switch ( evt.EventId )
				{
					case 1001:
						mDeluxeMssgLoopSoundHandle = new ObjectSound(Target.ObjectId, "fmassage_run_deluxe_lp");
						mDeluxeMssgLoopSoundHandle.StartLoop();
						break;
					case 1002:
						StopLoopingSound();
						break;
				}
			}

			#region DeluxeFootMassage InteractionDefinition
			sealed class Definition : InteractionDefinition<Sim, FootMassageChair, DeluxeFootMassage>
			{
				protected override bool Test(Sim a, FootMassageChair target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !target.Repairable.Broken;
				}

				protected override string GetInteractionName(Sim actor, FootMassageChair target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "DeluxeFootMassage_batch21", new object[0]);
				}
			}
			#endregion
		}
		#endregion

		//*****************************************************************************************************

		#region custom repairable component for the FootMassageChair object -- copied from the stereo

		// extending the RepairableComponent to handle the overrides for VFX
		public class FootMassageChairRepairable : RepairableComponent
		{
			private FootMassageChairRepairable() { }
			/// <summary>
			/// Passes the owner, repair type and tuning straight to the base component.
			/// </summary>
			public FootMassageChairRepairable(FootMassageChair stereoObject, RepairableType type, RepairableComponent.Tuning tuning)
				: base(stereoObject, type, tuning)
			{
			}

			/// <summary>
			/// Starts the chair's broken sound and effect before the base handling runs.
			/// </summary>
			protected override void OnBroken(Sim actor, bool startFx)
			{
				FootMassageChair chair = this.Owner as FootMassageChair;
				chair.StartVFX();
				base.OnBroken(actor, startFx);
			}

			/// <summary>
			/// Stops the chair's broken sound and effect before the base repair handling.
			/// </summary>
			protected override void OnRepaired(IActor actor)
			{
				FootMassageChair chair = this.Owner as FootMassageChair;
				chair.StopVFX();
				base.OnRepaired(actor);
			}
		}
		#endregion

		//*****************************************************************************************************

		#region Upgradeable Component

		#region Repair
		/// <summary>
		/// Repair Interaction: Unstated requirements:
		/// 	Only available while the massage chair is broken.
		///     Removes the repairable component's broken state
		/// </summary>
		public class Repair : Interaction<Sim, FootMassageChair>, IOutfitChangeInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Disposed whenever it is replaced and when Cleanup sets it to null.
			/// </summary>
			Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return this.mSwitchOutfitHelper;
				}
				set
				{
					// Assigning the same helper again is a no-op, so a helper is never disposed
					// while it is still in use.
					if ( this.mSwitchOutfitHelper == value )
					{
						return;
					}
					if ( this.mSwitchOutfitHelper != null )
					{
						this.mSwitchOutfitHelper.Dispose();
					}
					this.mSwitchOutfitHelper = value;
				}
			}

			public override void ConfigureInteraction()
			{
				// The repairable component supplies this interaction's stages.
				Target.Repairable.ConfigureStages(this);
			}

			public override void Cleanup()
			{
				this.SwitchOutfitHelper = null;

				base.Cleanup();
			}

			#region Run
			protected override bool Run()
			{
				// A Mischievous Sim reacts before routing, even if the route then fails.
				if ( this.Actor.HasTrait(TraitNames.Mischievous) )
				{
					this.Actor.PlayReaction(ReactionTypes.Maker, this.Target, ReactionSpeed.ImmediateWithoutIdle);
				}

				if ( !base.Actor.RouteToSlotAndCheckInUse(this.Target, Slot.RoutingSlot_1) )
				{
					return false;
				}

				RepairableComponent repairable = Target.Repairable;
				// Checked again after routing, since another Sim may have repaired the chair in
				// the meantime.
				if ( !repairable.Broken )
				{
					return false;
				}

				bool success = false;

				this.StandardEntry();
				this.EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");
				this.BeginCommodityUpdates();
				this.AnimateSim("Work_On_Chair");

				bool sim_make_repair = false;
				// True runs the repair loop and then closes the repair. False takes one of the
				// shock outcomes below.
				sim_make_repair = repairable.StartRepair(this);

				if ( sim_make_repair )
				{
					success = this.DoLoop(ExitReason.Default);
					repairable.StopRepair(this.Actor);
				}
				else
				{
					// Robots play the electrocute animation and get a repair-failure buff. Singed
					// or pyromanic Sims are killed by burning. Any other Sim is singed and plays
					// the electrocute animation.
					if ( this.Actor.SimDescription.IsRobot )
					{
						// Handle player-robot.
						this.AnimateSim("Electrocute");
						this.Actor.BuffManager.AddElement(BuffNames.RobotHandymanRepairFailure, Origin.FromElectrocutionRobot);
					}
					else if ( this.Actor.BuffManager.HasElement(BuffNames.Singed) ||
						this.Actor.TraitManager.HasElement(TraitNames.NaturalPyromanic) )
					{
						// If you're a pyromanic or already singed - die by blazing ball of fire.
						this.Actor.Kill(SimDescription.DeathType.Burn);
					}
					else
					{
						// Otherwise the Sim gets singed.
						BuffSinged.SingeViaInteraction(this, Origin.FromElectrocution);
						this.AnimateSim("Electrocute");
					}

					// Every failed start ends with the shock being reported, whichever branch ran.
					FireManager.SimShockedBy(this.Actor, this.Target);
				}

				this.EndCommodityUpdates(success);
				this.AnimateSim("Exit");
				this.StandardExit();
				return success;
			}
			#endregion

			#region Repair InteractionDefinition
			private sealed class Definition : InteractionDefinition<Sim, FootMassageChair, Repair>
			{
				protected override bool Test(Sim a, FootMassageChair target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// An autonomous repair is offered only when at least one holds: the Sim has
					// the FootMassageChair buff, is performing a service, or is a Bonehilda.
					if ( isAutonomous )
					{
						if ( !a.BuffManager.HasElement(BuffNames.FootMassageChair)
							&& !a.IsPerformingAService
							&& !a.SimDescription.IsBonehilda )
						{
							// Only autonomously repair when performing a service.
							return false;
						}
					}

					if ( !target.IsServiceableBySim(a) )
					{
						return false;
					}
					// After the service check, the repair is offered only while the chair is
					// broken.
					return target.Repairable.Broken;
				}

				protected override string GetInteractionName(Sim actor, FootMassageChair target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "Repair_batch21", new object[0]);
				}
			}
			#endregion
		}
		#endregion

		//*****************************************************************************************************

		#region Repair preventer
		/// <summary>
		/// An upgrade that makes the FootMassageChair unbreakable.
		/// </summary>
		public class UpgradePreventBreakage : RepairableComponent.UpgradeUnbreakable<FootMassageChair>, IOutfitChangeInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			#region Run
			protected override bool Run()
			{
				if ( this.Actor.HasTrait(TraitNames.Mischievous) )
				{
					Actor.PlayReaction(ReactionTypes.Maker, Target, ReactionSpeed.ImmediateWithoutIdle);
				}

				if ( !base.Actor.RouteToSlotAndCheckInUse(this.Target, Slot.RoutingSlot_1) )
				{
					return false;
				}

				UpgradableComponent upgradable = Target.Upgradable;
				// An already unbreakable chair ends here, after routing but before StandardEntry.
				if ( upgradable.Unbreakable )
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");

				BeginCommodityUpdates();
				AnimateSim("Work_On_Chair");

				// The upgrade starts before the work loop and is stopped after the exit animation.
				// StopUpgrade's result decides the follow-up.
				upgradable.StartUpgrade(Upgrade.Unbreakable, this, UpgradeTuning);
				bool success = DoLoop(ExitReason.Default);
				EndCommodityUpdates(success);

				AnimateSim("Exit");
				UpgradeResult result = upgradable.StopUpgrade(this, UpgradeTuning);

				// A failed upgrade is stored on the component as UnfinishedTerrible. An aborted
				// one only makes a Mischievous Sim look disappointed.
				if ( result == UpgradeResult.Failure )
				{
					upgradable.UpgradeResult = UpgradeResult.UnfinishedTerrible;
				}
				else if ( result == UpgradeResult.Abort && Actor.HasTrait(TraitNames.Mischievous) )
				{
					// Use disappoint so as not to conflict (or error) with other reactions we might already have
					Actor.PlayReaction(ReactionTypes.Disappointed, Target, ReactionSpeed.NowOrLater);
				}

				StandardExit();
				return success;
			}
			#endregion

			#region UpgradePreventBreakage InteractionDefinition
			private sealed class Definition : RepairableComponent.UpgradeUnbreakable<FootMassageChair>.Definition<FootMassageChair.UpgradePreventBreakage>
			{
				protected override string GetInteractionName(Sim a, FootMassageChair target, InteractionObjectPair interaction)
				{
					// The name comes from the upgradable component's text for the Unbreakable
					// upgrade, not from this chair's localization keys.
					return target.Upgradable.GetInteractionName(Upgrade.Unbreakable);
				}
			}
			#endregion
		}
		#endregion

		//*****************************************************************************************************

		#region Tinker
		/// <summary>
		/// The ability to tweak this FootMassageChair.
		/// </summary>
		public class Tinker : UpgradableComponent.TinkerBaseInteraction<FootMassageChair>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if ( this.Actor.HasTrait(TraitNames.Mischievous) )
				{
					this.Actor.PlayReaction(ReactionTypes.Maker, this.Target, ReactionSpeed.ImmediateWithoutIdle);
				}

				if ( !this.Actor.RouteToSlotAndCheckInUse(this.Target, Slot.RoutingSlot_1) )
				{
					return false;
				}

				base.StandardEntry();
				this.EnterStateMachine("footmassagechair_store", "Enter", "x", "massageChair");
				this.AnimateSim("Work_On_Chair");
				// Tinkering starts before commodity updates and is stopped after the exit
				// animation.
				this.StartTinkering(this.Actor);
				this.BeginCommodityUpdates();
				// The base TinkerLoopCallback drives the loop, with
				// Handiness.kMinutesPerTinkerDiceRoll passed as the final DoLoop argument.
				bool success = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(base.TinkerLoopCallback), this.mCurrentStateMachine, Handiness.kMinutesPerTinkerDiceRoll);
				this.EndCommodityUpdates(success);
				this.AnimateSim("Exit");
				this.StopTinkering();
				this.StandardExit();
				return success;
			}

			#region TinkerDefinition
			private sealed class Definition : UpgradableComponent.TinkerBaseInteraction<FootMassageChair>.Definition<FootMassageChair.Tinker>
			{
				protected override string GetInteractionName(Sim actor, FootMassageChair target, InteractionObjectPair iop)
				{
					return FootMassageChair.LocalizeString(actor.IsFemale, "Tinker_batch21", new object[0]);
				}
			}
			#endregion
		}
		#endregion

		#endregion
	}
}
