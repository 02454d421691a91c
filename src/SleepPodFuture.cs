/*
 * Implements a placeable sleep pod where a sim can sleep or nap, repair, upgrade, tinker with or
 * sabotage it, and choose the looping sound that plays during sleep. OnStartup registers the
 * interactions and attaches a repairable component and an upgradable component. The interactions
 * reach those components through Target.Repairable and Target.Upgradable. Sleep and nap route the
 * sim to one of two entry slots and roll for breakage once inside. If the pod is then broken, they
 * play a malfunction; otherwise they run a loop with the sleepwave sound and a sleep effect on the
 * sim. The pod keeps the sound and effect handles, and the nested repairable component starts and
 * stops the broken effect.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Beds;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class SleepPodFuture : GameObject, IFairyRepairable
	{
		#region Definitions
		/// <summary>
		/// Full-sleep interaction. Its stages come from the shared bed sleeping configuration (a
		/// well-rested stage and a sleep stage), and DoLoop runs until those stages or the sim end
		/// it.
		/// </summary>
		private sealed class SuperSleepTM : Interaction<Sim, SleepPodFuture>, ISleeping
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				Bed.ConfigureSleepingInteractionStages(this, Localization.LocalizeString("Gameplay/Objects/Beds/BedSleep:WellRestedStage", new object[0]), Localization.LocalizeString("Gameplay/Objects/Beds/BedSleep:SleepStage", new object[0]));
			}

			protected override bool Run()
			{
				// A napping-impaired sim plays a dread reaction first. The reaction does not stop
				// the interaction, so routing and sleeping still follow.
				if (Actor.HasTrait(TraitNames.NappingImpaired))
				{
					Actor.PlayReaction(ReactionTypes.Dread, Target, ReactionSpeed.ImmediateOutroThenCheckRoute);
				}

				int slotIndex;
				// Tries the slots in RouteEnterSlots and reports which one was reached. A failed
				// route returns before StandardEntry, so no exit animation or cleanup of entry
				// state is needed.
				if (!Actor.RouteToSlotListAndCheckInUse(Target, RouteEnterSlots, out slotIndex))
				{
					return false;
				}

				RepairableComponent repairable = Target.Repairable;

				// Test already rejects broken pods, but the pod can break while the sim is queued
				// or routing, so this is checked again on arrival.
				if (repairable.Broken)
				{
					return false;
				}

				// Stays true on the malfunction path, so a malfunction still reports the
				// interaction as finished.
				bool finished = true;

				StandardEntry();

				// Slot index 0 is the NW_BOTTOM entry in RouteEnterSlots and gets the route_0
				// state, and index 1 (NE_BOTTOM) gets route_1.
				if (slotIndex == 0)
				{
					EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");
				}
				else
				{
					EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_1_NE", "x", "sleeppod");
				}

				// moved here so you can't steal energy from broken sleep pods
				Target.Repairable.UpdateBreakage(Actor);

				if (Target.Repairable.Broken)
				{
					// No sleep stages, commodity updates or buffs are started on this path. The
					// sim only plays Malfunction and then exits.
					AnimateSim("Malfunction");
				}
				else
				{
					if (Actor.TraitManager.HasElement(TraitNames.NappingImpaired))
					{
						Actor.BuffManager.AddElementPaused(kNappingImpairedBuff, Origin.None);
					}
					
					Actor.DoPreSleepRoutine(Target);

					AnimateSim("SleepNap");

					Target.startSleepwaveSound();
					// The effect handle is stored on the pod rather than on the interaction, so
					// the pod's StopZZZVFX (also called from Cleanup and Dispose) can stop it.
					Target.mZZZVFX = VisualEffect.Create(Actor.OccultManager.GetSleepFXName());
					Target.mZZZVFX.ParentTo(Actor, Sim.ContainmentSlots.Mouth);
					Target.mZZZVFX.Start();

					// UpdateOversleepTime is only called when the current stage really is a
					// SleepStage. It runs before StartStages.
					SleepStage sleepStage = ActiveStage as SleepStage;
					if (sleepStage != null)
					{
						sleepStage.UpdateOversleepTime();
					}

					StartStages();

					// The energy gain multiplier defaults to 1. For a sim with the meditative
					// trance trait it becomes the tuned trance multiplier; for example, a tuning
					// of 2 would double the MaintainEnergy gain.
					float mod = 1f;

					if (Actor.HasTrait(TraitNames.MeditativeTrance))
					{
						mod = TraitTuning.MeditativeTranceSleepEnergyGainMultiplier;
					}

					BeginCommodityUpdate(CommodityKind.MaintainEnergy, mod);

					BeginCommodityUpdates();
					Actor.LookAtManager.DisableLookAts();

					// Paired with SetIsSleeping(false) after the loop, just as AutoLightsOff is
					// paired with AutoLightsOn. Both pairs bracket only the sleep loop.
					Actor.SetIsSleeping(true);

					LightGameObject.AutoLightsOff(Actor);

					// Returns false when the loop is cut short, for example by cancellation. In
					// that case the bed buff is skipped and EndCommodityUpdates is told the
					// interaction did not finish.
					finished = DoLoop(ExitReason.Default);

					if (finished)
					{
						Actor.BuffManager.AddElement(kBedBuffName, Origin.None);
					}

					Target.StopZZZVFX();

					Actor.SetIsSleeping(false);

					LightGameObject.AutoLightsOn(Actor);

					EndCommodityUpdates(finished);
					// end of bed move

					Target.stopSleepwaveSound();
					Actor.LookAtManager.EnableLookAts();
				}

				// Guarded by HasElement because on the malfunction path the buff was never added.
				if (Actor.BuffManager.HasElement(kNappingImpairedBuff))
				{
					Actor.BuffManager.UnpauseBuff(kNappingImpairedBuff);
				}

				AnimateSim("Exit");
				StandardExit();

				return finished;
			}

			/// <summary>
			/// Cleanup runs however Run ends, so a cancelled sleep still unpauses the buff and
			/// stops the sound and effect. Both stop methods do nothing when their handle is
			/// already null.
			/// </summary>
			public override void Cleanup()
			{
				Actor.BuffManager.UnpauseBuff(kNappingImpairedBuff);
				Target.stopSleepwaveSound();
				Target.StopZZZVFX();

				base.Cleanup();
			}

			private sealed class Definition : InteractionDefinition<Sim, SleepPodFuture, SuperSleepTM>
			{
				/// <summary>
				/// A broken pod gives a greyed-out tooltip. A pod in use is simply hidden, with no
				/// tooltip.
				/// </summary>
				protected override bool Test(Sim a, SleepPodFuture target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(SleepPodFuture.LocalizeString(a.IsFemale, "SuperSleepBroken", new object[] { a }));
						return false;
					}

					return !target.InUse;
				}

				protected override string GetInteractionName(Sim actor, SleepPodFuture target, InteractionObjectPair iop)
				{
					return SleepPodFuture.LocalizeString(actor.IsFemale, "SuperSleep", new object[0]);
				}
			}
		}
		/// <summary>
		/// Nap interaction. Unlike full sleep, it does not mark the sim as sleeping, switch lights
		/// or add the bed buff, and on completion it grants the Napping buff instead.
		/// </summary>
		private sealed class SuperNapTM : Interaction<Sim, SleepPodFuture>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				// A single timed stage lasting half of Sim.NapLengthInMinutes. For example, a nap
				// length of 60 would give a 30-minute stage.
				var stage = new TimedStage(GetInteractionName(), Sim.NapLengthInMinutes / 2, false, true, true);
				Stages = new List<Stage>(new Stage[] { stage });
			}

			/// <summary>
			/// DoLoop calls this on each loop tick while napping, so a light sleeper can be woken
			/// by disturbances.
			/// </summary>
			private void NapLoop(StateMachineClient smc, InteractionInstance.LoopData data)
			{
				TraitFunctions.CheckLightSleeperDisturbed(Actor);
			}

			protected override bool Run()
			{
				if (Actor.HasTrait(TraitNames.NappingImpaired))
				{
					Actor.PlayReaction(ReactionTypes.Dread, Target, ReactionSpeed.ImmediateOutroThenCheckRoute);
				}

				int slotIndex;
				if (!Actor.RouteToSlotListAndCheckInUse(Target, RouteEnterSlots, out slotIndex))
				{
					return false;
				}

				RepairableComponent repairable = Target.Repairable;

				if (repairable.Broken)
				{
					return false;
				}

				bool finished = true;

				StandardEntry();

				if (slotIndex == 0)
				{
					EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");
				}
				else
				{
					EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_1_NE", "x", "sleeppod");
				}

				// moved here so you can't steal energy off broken sleep pods
				Target.Repairable.UpdateBreakage(Actor);

				if (Target.Repairable.Broken)
				{
					AnimateSim("Malfunction");
				}
				else
				{
					// Only the nap turns off disturbing electronics in the sim's room before the
					// sim lies down.
					LotManager.TurnOffDisturbingElectronics(Actor.LotCurrent, Actor.RoomId);

					if (Actor.TraitManager.HasElement(TraitNames.NappingImpaired))
					{
						Actor.BuffManager.AddElementPaused(kNappingImpairedBuff, Origin.None);
					}

					Actor.DoPreSleepRoutine(Target);
					AnimateSim("SleepNap");

					Target.startSleepwaveSound();
					StartStages();

					Target.mZZZVFX = VisualEffect.Create(Actor.OccultManager.GetSleepFXName());
					Target.mZZZVFX.ParentTo(Actor,Sim.ContainmentSlots.Mouth);
					Target.mZZZVFX.Start();

					BeginCommodityUpdates();
					Actor.LookAtManager.DisableLookAts();

					finished = DoLoop(ExitReason.Default, NapLoop, null);

					if (finished)
					{
						Actor.BuffManager.AddElement(BuffNames.Napping, Origin.FromNapping);
					}

					Target.StopZZZVFX();

					EndCommodityUpdates(finished);
					// end of bed move

					Actor.LookAtManager.EnableLookAts();
				}

				if (Actor.BuffManager.HasElement(kNappingImpairedBuff))
				{
					Actor.BuffManager.UnpauseBuff(kNappingImpairedBuff);
				}

				// Placed after the if/else, so it also runs on the malfunction path, where no
				// sound was started and the call does nothing.
				Target.stopSleepwaveSound();
				AnimateSim("Exit");
				StandardExit();

				return finished;
			}

			public override void Cleanup()
			{
				Actor.BuffManager.UnpauseBuff(kNappingImpairedBuff);
				Target.stopSleepwaveSound();
				Target.StopZZZVFX();

				base.Cleanup();
			}

			private sealed class Definition : InteractionDefinition<Sim, SleepPodFuture, SuperNapTM>
			{
				protected override bool Test(Sim a, SleepPodFuture target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(SleepPodFuture.LocalizeString(a.IsFemale, "SuperNapBroken", new object[] { a }));
						return false;
					}

					// Beyond the pod checks, the sim's own AbleToNap rules apply. These can also
					// set the greyed-out tooltip.
					return !target.InUse && a.AbleToNap(isAutonomous, ref greyedOutTooltipCallback, target);
				}

				protected override string GetInteractionName(Sim actor, SleepPodFuture target, InteractionObjectPair iop)
				{
					return SleepPodFuture.LocalizeString(actor.IsFemale, "SuperNap", new object[0]);
				}
			}
		}
		/// <summary>
		/// Repairs a broken pod from the NW_BOTTOM slot. Whether the repair starts is decided by
		/// the repairable component, and failing to start leads to one of three shock outcomes.
		/// </summary>
		public class Repair : Interaction<Sim, SleepPodFuture>, IOutfitChangeInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			/// <summary>
			/// Assigning a different helper disposes the previous one. Cleanup assigns null so that
			/// any helper held at the end is disposed.
			/// </summary>
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					if (mSwitchOutfitHelper != value)
					{
						if (mSwitchOutfitHelper != null)
						{
							mSwitchOutfitHelper.Dispose();
						}
					mSwitchOutfitHelper = value;
					}
				}
			}

			public override void ConfigureInteraction()
			{
				Target.Repairable.ConfigureStages(this);
			}

			public override void Cleanup()
			{
				SwitchOutfitHelper = null;

				base.Cleanup();
			}

			protected override bool Run()
			{
				if (Actor.HasTrait(TraitNames.NappingImpaired))
				{
					Actor.PlayReaction(ReactionTypes.Dread, Target, ReactionSpeed.ImmediateOutroThenCheckRoute);
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Bed.BedUseSlot.NW_BOTTOM))
				{
					return false;
				}

				RepairableComponent repairJob = Target.Repairable;

				// Another sim may have repaired the pod while this one was routing. In that case
				// the interaction ends before entry.
				if (!repairJob.Broken)
				{
					return false;
				}

				// Stays false unless the repair started and its loop ran to completion. A failed
				// start therefore always returns false.
				bool finished = false;

				StandardEntry();
				EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");

				BeginCommodityUpdates();

				AnimateSim("Work_On_Bed");

				bool didSucceed = repairJob.StartRepair(this);

				// On success the sim works inside DoLoop, and StopRepair is called whether or not
				// the loop finished.
				if (didSucceed)
				{
					finished = DoLoop(ExitReason.Default);

					repairJob.StopRepair(Actor);
				}
				else
				{
					// The outcome is chosen in order: a robot is electrocuted and gets the robotic
					// fail buff; otherwise a sim with the electrocution-risk buff or trait is
					// killed; otherwise the sim is singed. All three then report the shock to
					// FireManager.
					if (Actor.SimDescription.IsRobot)
					{
						AnimateSim("Electrocute");

						Actor.BuffManager.AddElement(BuffRefurbishing.sRoboticFailBuffName, BuffRefurbishing.sRoboticFailBuffOrigin);
					}
					else if (Actor.BuffManager.HasElement(kElectrocutionRiskBuff) || Actor.TraitManager.HasElement(kElectrocutionRiskTrait))
					{
						Actor.Kill(SimDescription.DeathType.Electrocuted);
					}
					else
					{
						BuffSinged.SingeViaInteraction(this, BuffSinged.kSingedByBeginSinging);

						AnimateSim("Electrocute");
					}

					FireManager.SimShockedBy(Actor, Target);
				}

				EndCommodityUpdates(finished);

				AnimateSim("Exit");
				StandardExit();

				return finished;
			}

			private sealed class Definition : InteractionDefinition<Sim, SleepPodFuture, Repair>
			{
				protected override bool Test(Sim a, SleepPodFuture target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Autonomously, only sims performing a service or Bonehilda may repair. When
					// the player directs the repair, any sim the pod accepts as a servicer can.
					if (isAutonomous)
					{
						if (!a.IsPerformingAService && !a.SimDescription.IsBonehilda)
						{
							return false;
						}
					}

					if (!target.IsServiceableBySim(a))
					{
						return false;
					}

					return target.Repairable.Broken;
				}

				protected override string GetInteractionName(Sim actor, SleepPodFuture target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "Repair", new object[0]);
				}
			}
		}
		/// <summary>
		/// Makes the pod unbreakable through the ReduceBreakChance upgrade, using the base class's
		/// upgrade tuning.
		/// </summary>
		public class UpgradePreventBreakage : RepairableComponent.UpgradeUnbreakable<SleepPodFuture>, IOutfitChangeInteraction
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : Definition<UpgradePreventBreakage>
			{
				protected override string GetInteractionName(Sim a, SleepPodFuture target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.ReduceBreakChance);
				}
			}

			protected override bool Run()
			{
				if (Actor.HasTrait(TraitNames.NappingImpaired))
				{
					Actor.PlayReaction(ReactionTypes.Dread, Target, ReactionSpeed.ImmediateOutroThenCheckRoute);
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Bed.BedUseSlot.NW_BOTTOM))
				{
					return false;
				}

				UpgradableComponent upgradable = Target.Upgradable;

				// There is nothing to upgrade once the pod is unbreakable, so the interaction ends
				// before entry.
				if (upgradable.Unbreakable)
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");

				BeginCommodityUpdates();

				AnimateSim("Work_On_Bed");

				upgradable.StartUpgrade(Upgrade.ReduceBreakChance, this, UpgradeTuning);

				bool finished = DoLoop(ExitReason.Default);

				EndCommodityUpdates(finished);
				AnimateSim("Exit");

				// StopUpgrade is called whether or not the loop finished. A result of
				// QualityDecreased is written back as QualityUnchanged on the component.
				UpgradeResult result = upgradable.StopUpgrade(this, UpgradeTuning);

				if (result == UpgradeResult.QualityDecreased)
				{
					upgradable.UpgradeResult = UpgradeResult.QualityUnchanged;
				}
				else if (result == UpgradeResult.QualityIncreased && Actor.HasTrait(TraitNames.NappingImpaired))
				{
					// A napping-impaired sim cheers after an upgrade that raised quality.
					Actor.PlayReaction(ReactionTypes.Cheer, Target, ReactionSpeed.AfterInteraction);
				}

				StandardExit();

				return finished;
			}
		}
		/// <summary>
		/// Tinkering uses the base tinker loop, which calls TinkerLoopCallback once every
		/// Handiness.kMinutesPerTinkerDiceRoll sim minutes.
		/// </summary>
		public class Tinker : UpgradableComponent.TinkerBaseInteraction<SleepPodFuture>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : Definition<Tinker>
			{
				protected override string GetInteractionName(Sim actor, SleepPodFuture target, InteractionObjectPair iop)
				{
					return SleepPodFuture.LocalizeString(actor.IsFemale, "Tinker", new object[0]);
				}
			}

			protected override bool Run()
			{
				if (Actor.HasTrait(TraitNames.NappingImpaired))
				{
					Actor.PlayReaction(ReactionTypes.Dread, Target, ReactionSpeed.ImmediateOutroThenCheckRoute);
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Bed.BedUseSlot.NW_BOTTOM))
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");

				AnimateSim("Work_On_Bed");

				// StartTinkering must come before the loop and StopTinkering after the exit
				// animation, so the two bracket the whole tinker session.
				StartTinkering(Actor);

				BeginCommodityUpdates();
				bool finished = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(TinkerLoopCallback), mCurrentStateMachine, Handiness.kMinutesPerTinkerDiceRoll);
				EndCommodityUpdates(finished);

				AnimateSim("Exit");
				StopTinkering();
				StandardExit();

				return finished;
			}
		}
		/// <summary>
		/// Sabotage is offered only to napping-impaired sims, and only on a pod that is neither
		/// broken nor unbreakable. A completed attempt breaks the pod with probability
		/// kChanceToSucceed.
		/// </summary>
		private sealed class SabotageBed : Interaction<Sim, SleepPodFuture>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// With the default of 30, the single timed stage lasts 30 sim minutes.
			/// </summary>
			[Tunable, TunableComment("Range:  Sim minutes.  Description:  How long it takes a Sim to sabotage a sleep pod.")]
			private static float kInteractionTime = 30;

			/// <summary>
			/// With the default of 0.25, about one in four completed sabotages breaks the pod.
			/// </summary>
			[Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Chance of a Sim to break the sleep pod when sabotaging it.")]
			private static float kChanceToSucceed = .25f;

			private sealed class Definition : InteractionDefinition<Sim, SleepPodFuture, SabotageBed>, IProvidesTraitShortcutName
			{
				protected override string GetInteractionName(Sim actor, SleepPodFuture target, InteractionObjectPair iop)
				{
					return SleepPodFuture.LocalizeString(actor.IsFemale, "Sabotage", new object[0]);
				}
				public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return SleepPodFuture.LocalizeString(actor.IsFemale, "TraitInteractionName", new object[0]);
				}

				protected override bool Test(Sim a, SleepPodFuture target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						return false;
					}

					if (target.Upgradable.Unbreakable)
					{
						return false;
					}

					if (!a.HasTrait(TraitNames.NappingImpaired))
					{
						return false;
					}

					return true;
				}
			}

			public override void ConfigureInteraction()
			{
				TimedStage stage = new TimedStage(GetInteractionName(), kInteractionTime, false, true, true);
				Stages = new List<Stage>(new Stage[] { stage });
			}

			protected override bool Run()
			{
				if (!Actor.RouteToSlotAndCheckInUse(Target, Bed.BedUseSlot.NW_BOTTOM))
				{
					return false;
				}

				UpgradableComponent upgradable = Target.Upgradable;

				// Test does not check InUse, so occupancy is checked only here, together with the
				// other conditions that may have changed since Test ran.
				if (upgradable.Unbreakable || Target.Repairable.Broken || Target.InUse)
				{
					return false;
				}

				StandardEntry();
				BeginCommodityUpdates();
				StartStages();

				EnterStateMachine("sleeppod_store", "Enter_sleepPod_route_0_NW", "x", "sleeppod");
				AnimateSim("Work_On_Bed");

				bool finished = DoLoop(ExitReason.Default);

				AnimateSim("Exit");

				// A cancelled loop (finished false) skips the roll and shows the fail
				// notification. For a completed loop, RandomChance01(0.25) succeeds about 25% of
				// the time.
				if (finished && RandomUtil.RandomChance01(kChanceToSucceed))
				{
					// Breaks the pod through its repairable component and passes the saboteur as
					// the actor, then notifies the player and adds a guilty buff.
					Target.Repairable.BreakObject(Actor, true);

					Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SabotageSuccess", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
					Actor.BuffManager.AddElement(BuffNames.FeelingGuilty, Origin.FromFeelingEvil);
				}
				else
				{
					Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SabotageFail", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
				}

				EndCommodityUpdates(finished);
				StandardExit();

				return finished;
			}
		}
		/// <summary>
		/// A single registered definition grows into one menu entry per Sleepwave value. Running an
		/// entry stores that value as the pod's selected sound index.
		/// </summary>
		private sealed class SelectSleepwave : Interaction<Sim, SleepPodFuture>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, SleepPodFuture, SelectSleepwave>
			{
				public SleepPodFuture.Sleepwave sleepwave;
				/// <summary>
				/// Empty on the registered singleton. Each expanded definition gets its own
				/// localized text and sleepwave value.
				/// </summary>
				public string MenuText = string.Empty;

				public Definition() { }
				public Definition(string text, SleepPodFuture.Sleepwave selectedSleepwave)
				{
					this.MenuText = text;
					this.sleepwave = selectedSleepwave;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Localization.LocalizeString("Store/Objects/SleepPodFuture:SelectSleepwaveMenuPath", new object[0]) + Localization.Ellipsis };
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SleepPodFuture target, List<InteractionObjectPair> results)
				{
					foreach (SleepPodFuture.Sleepwave sw in Enum.GetValues(typeof(SleepPodFuture.Sleepwave)))
					{
						// Builds the localization key from the enum name. For example, OceanWave
						// becomes "sleepwaveOceanWave", which resolves to
						// "Store/Objects/SleepPodFuture:sleepwaveOceanWave".
						results.Add(new InteractionObjectPair(new Definition(SleepPodFuture.LocalizeString(actor.IsFemale, "sleepwave" + sw.ToString(), new object[0]), sw), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim a, SleepPodFuture target, InteractionObjectPair interaction)
				{
					return this.MenuText;
				}
				protected override bool Test(Sim a, SleepPodFuture target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(SleepPodFuture.LocalizeString(a.IsFemale, "SelectSleepwaveBroken", new object[] { a }));
						return false;
					}

					if (target.InUse)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(SleepPodFuture.LocalizeString(a.IsFemale, "SelectSleepwaveUse", new object[] { a }));
						return false;
					}

					// The currently selected wave is greyed out. Because the pod starts at -1,
					// which matches no enum value, all four waves are offered until one is chosen.
					if(target.mSelectedSound == (int)this.sleepwave)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(SleepPodFuture.LocalizeString(a.IsFemale, "SelectSleepwaveSelected", new object[] { a }));
						return false;
					}
					return true;
				}
			}
			protected override bool Run()
			{
				Definition definition = this.InteractionDefinition as Definition;
				// The definition is one of the expanded ones from AddInteractions, so it carries
				// the chosen wave. Its integer value is stored directly as an index into
				// mSleepwaveSounds.
				Target.mSelectedSound = (int)definition.sleepwave;
				return true;
			}
		}
		#endregion // Definitions
		#region Localization
		private static readonly string sLocalizationKey = "Store/Objects/SleepPodFuture:";

		/// <summary>
		/// Prefixes every name with sLocalizationKey, so "Repair" is looked up as
		/// "Store/Objects/SleepPodFuture:Repair".
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		#endregion
		#region Statics
		/// <summary>
		/// The order matters: sleep and nap use the reached slot's index to choose the entry state,
		/// with 0 for NW_BOTTOM and 1 for NE_BOTTOM.
		/// </summary>
		public static Slot[] RouteEnterSlots = new Slot[]
                {
                    Bed.BedUseSlot.NW_BOTTOM,
                    Bed.BedUseSlot.NE_BOTTOM
                };
		#endregion
		#region Fields installed
		/// <summary>
		/// A single static tuning shared by every pod. It is passed to each pod's repairable
		/// component and returned by RepairableTuning.
		/// </summary>
		[Tunable]
		private static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();
		#endregion
		#region Methods
		public RepairableComponent.Tuning RepairableTuning
		{
			get
			{
				return kRepairableTuning;
			}
		}
		/// <summary>
		/// Adds the sleep, nap and sleepwave interactions, then the two components, then the
		/// interactions for upgrading, sabotage, repair and tinkering. The upgradable component is
		/// offered only ReduceBreakChance.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();

			AddInteraction(SuperSleepTM.Singleton);
			AddInteraction(SuperNapTM.Singleton);
			AddInteraction(SelectSleepwave.Singleton);

			List<Upgrade> upgradesAvailable = new List<Upgrade>();
			upgradesAvailable.Add(Upgrade.ReduceBreakChance);
			AddComponent<SleepPodRepairable>(new object[] { RepairableComponent.RepairableType.Light, kRepairableTuning });
                    AddComponent<UpgradableComponent>(new object[] { upgradesAvailable });

			AddInteraction(UpgradePreventBreakage.Singleton);
			AddInteraction(SabotageBed.Singleton);
			AddInteraction(Repair.Singleton);
			AddInteraction(Tinker.Singleton);

		}

		/// <summary>
		/// Stops the broken effect and the sleep effect held by the pod before the object is
		/// disposed.
		/// </summary>
		public override void Dispose()
		{
			StopBrokenVFX();
			StopZZZVFX();
			base.Dispose();
		}
		public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return true;
		}

		public string JazzStateMachineName()
		{
			return "sleeppod_store";
		}
		public string JazzEnterState()
		{
			return "Enter_sleepPod_route_0_NW";
		}
		public string JazzLoopState()
		{
			return "Work_On_Bed";
		}
		public string JazzExitState()
		{
			return "Exit";
		}

		/// <summary>
		/// Binds the sim as "x" and the pod as "sleeppod", then enters the state given by
		/// JazzEnterState. This matches the actors and entry state that Repair uses.
		/// </summary>
		public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
		{
			smc.SetActor("x", Actor);
			smc.SetActor("sleeppod", Target);
			smc.EnterState("x", JazzEnterState());
		}

                   /// <summary>
                   /// Returns a new one-element array each call, holding the same NW_BOTTOM slot
                   /// that Repair routes to.
                   /// </summary>
                   public Slot[] RepairRountingSlots()
		{
			Slot[] repairSlots = new Slot[]
			{
				Bed.BedUseSlot.NW_BOTTOM
			};
			return repairSlots;
		}
                   public void StartRepairVFX()
		{
			//don't do anything. sleep pods don't start repair vfx. No no no.


		}

		public void StopRepairVFX()
		{


		}
                    public bool IsLeftHanded()
		{
			return false;
		}

		private const string kBrokenVFXName = "store_elecBreakSleepPod";
		private const string kSoundBedBreakName = "fmassage_break_lp";

		private const BuffNames kNappingImpairedBuff = (BuffNames)344525476271691488;
		private const BuffNames kBedBuffName = (BuffNames)13271263770231523824;
		private const BuffNames kElectrocutionRiskBuff = (BuffNames)344525470744996736;
		private const TraitNames kElectrocutionRiskTrait = (TraitNames)344525470744996608;

		/// <summary>
		/// Each handle is null while its effect or sound is not running. The matching stop method
		/// stops it, disposes it and resets it to null, so calling a stop method again does
		/// nothing.
		/// </summary>
		private VisualEffect mBrokenVFX;
		private VisualEffect mZZZVFX;
		private ObjectSound mBrokenSoundHandle;
		private ObjectSound mSleepwaveSoundHandle;
		/// <summary>
		/// Any running broken sound is stopped first, so a repeated call replaces the loop instead
		/// of starting a second one. The effect is attached to the bed sheet slot.
		/// </summary>
		public void StartVFX()
		{
			stopBrokenSound();
			this.mBrokenSoundHandle = new ObjectSound(base.ObjectId, kSoundBedBreakName);
			this.mBrokenSoundHandle.StartLoop();

			mBrokenVFX = VisualEffect.Create(kBrokenVFXName);
			mBrokenVFX.ParentTo(this, Bed.BedContainmentSlots.Sheet_5x6);
			mBrokenVFX.Start();
		}

		public void StopBrokenVFX()
		{
			if (mBrokenVFX != null)
			{
				mBrokenVFX.Stop();
				mBrokenVFX.Dispose();
				mBrokenVFX = null;
			}
		}
		public void StopZZZVFX()
		{
			if (mZZZVFX != null)
			{
				mZZZVFX.Stop();
				mZZZVFX.Dispose();
				mZZZVFX = null;
			}
		}
		#endregion	
		#region SleepPodRepairable implementation
		/// <summary>
		/// Links the repairable component's break and repair events to the pod's broken effect and
		/// sound.
		/// </summary>
		public class SleepPodRepairable : RepairableComponent
		{
		private SleepPodRepairable()
		{
		}
			public SleepPodRepairable(SleepPodFuture podObject, RepairableType type, RepairableComponent.Tuning tuning)
				: base(podObject, type, tuning)
			{
			}

			protected override void OnBroken(Sim actor, bool startFx)
			{
				// The owner is the pod that added this component in OnStartup, so the cast gives
				// back that pod.
				SleepPodFuture mb = Owner as SleepPodFuture;
				mb.StartVFX();
				base.OnBroken(actor, startFx);
			}

			protected override void OnRepaired(IActor actor)
			{
				SleepPodFuture mb = Owner as SleepPodFuture;
				mb.StopBrokenVFX();
				mb.stopBrokenSound();
				base.OnRepaired(actor);
			}
		}
		#endregion
		/// <summary>
		/// The integer values 0 to 3 are used as indexes into mSleepwaveSounds, so the member order
		/// must match the array order.
		/// </summary>
		public enum Sleepwave : int
		{
			Crickets,
			OceanWave,
			WhislingWind,
			WhiteNoise
		}
		public static string[] mSleepwaveSounds = new string[] { "spod_track_crickets_lp", "spod_track_waves_lp", "spod_track_wind_lp", "spod_track_white_noise_lp" };

		/// <summary>
		/// -1 means no wave has been chosen, in which case each sleep or nap picks a random track.
		/// </summary>
		private int mSelectedSound = -1;

		/// <summary>
		/// Maps the selection to a track name; for example, a selection of 1 plays
		/// "spod_track_waves_lp". A new loop starts only when no sleepwave handle exists, so a
		/// track that is already playing keeps playing.
		/// </summary>
		private void startSleepwaveSound()
		{
			string mSleepwaveSoundName;
			if (mSelectedSound == -1)
			{
				mSleepwaveSoundName = Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<string>(mSleepwaveSounds);
			}
			else
			{
				mSleepwaveSoundName = mSleepwaveSounds[mSelectedSound];
			}

			if (mSleepwaveSoundHandle == null)
			{
				this.mSleepwaveSoundHandle = new ObjectSound(base.ObjectId, mSleepwaveSoundName);
				this.mSleepwaveSoundHandle.StartLoop();
			}
		}

		private void stopSleepwaveSound()
		{
			if (mSleepwaveSoundHandle != null)
			{
				this.mSleepwaveSoundHandle.Stop();
				this.mSleepwaveSoundHandle.Dispose();
				this.mSleepwaveSoundHandle = null;
			}
		}

		private void stopBrokenSound()
		{
			if (mBrokenSoundHandle != null)
			{
				this.mBrokenSoundHandle.Stop();
				this.mBrokenSoundHandle.Dispose();
				this.mBrokenSoundHandle = null;
			}
		}
	}
}
