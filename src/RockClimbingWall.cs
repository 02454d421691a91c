/*
 * Defines a climbing wall object that offers three interactions: a climb at one of three
 * difficulties, a race between two sims on two nearby walls, and a timed training session whose
 * intensity is set by tones. Climbing and training route the sim to the wall's climbing slot, may
 * charge a use fee on a residential lot, drive the rockclimbingwall_store animation state machine
 * and wrap the activity in the wall's StartFitness and StopFitness calls. RacePlayer sets up a
 * race by queuing two linked racing climbs. The lead climb draws the winner, and each racing climb
 * waits in a loop until its partner marks it ready or a time limit passes. Tunable arrays are
 * indexed by difficulty, skill tier or training type, so their lengths must cover those ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Queries;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Family;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Socializing;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using static Sims3.UI.ObjectPicker;
using Sims3.UI.Socializing;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class RockClimbingWall : GameObject, INotHauntable
	{
		/// <summary>
		/// Values start at 1, so Basic is 1 and ExtremeWorkout 4. The three later names match the
		/// tone keys, so OnSelectionBegin can parse a tone name straight into this enum.
		/// </summary>
		public enum TrainingType : int
		{
			Basic = 1,
			DontBreakASweat,
			QuickBurst,
			ExtremeWorkout
		};

		/// <summary>
		/// One climb of the wall, used from the menu and also, with mIsRacing set, as one half of a
		/// race. The result is a random fall chance looked up from the gap between wall difficulty
		/// and the sim's skill tier.
		/// </summary>
		public class ClimbOrTrain : Interaction<Sim, RockClimbingWall>
		{
			public class Definition : InteractionDefinition<Sim, RockClimbingWall, ClimbOrTrain>
			{
				/// <summary>
				/// mIsRacing removes the menu path and turns on race waiting in Run.
				/// mDifficultyLevel 0 is easy, 1 is medium, and any other value is treated as hard.
				/// </summary>
				public bool mIsRacing = false;
				public int mDifficultyLevel = 0;

				private static string LocalizeString(bool isFemale, string name, params object[] parameters)
				{
					return RockClimbingWall.LocalizeString(isFemale, name, parameters);
				}

				public Definition()
				{
				}

				public Definition(bool isRacing, int difficultyLevel)
				{
					mIsRacing = isRacing;
					mDifficultyLevel = difficultyLevel;
				}

				/// <summary>
				/// Greys out for a Fatigued sim or for one whose Energy motive is below
				/// kMinEnergyToUseWall, with a tooltip that names the sim. The Fatigued check runs
				/// first, so its message wins when both apply.
				/// </summary>
				protected override bool Test(Sim a, RockClimbingWall target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.BuffManager.HasElement(BuffNames.Fatigued))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "FatiguedSim", new object[]{a}));
						return false;
					}

					if (a.Motives.GetValue(CommodityKind.Energy) < kMinEnergyToUseWall)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "LowenergySim", new object[]{a}));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, RockClimbingWall target, InteractionObjectPair iop)
				{
					if (mDifficultyLevel == 0)
					{
						return LocalizeString(actor.IsFemale, "ClimbEasy");
					}

					if (mDifficultyLevel == 1)
					{
						return LocalizeString(actor.IsFemale, "ClimbMedium");
					}

					return LocalizeString(actor.IsFemale, "ClimbHard");
				}

				/// <summary>
				/// Non-racing climbs sit under a localized Climb submenu. A racing definition
				/// returns an empty path.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					string[] path = new string[1];

					if (mIsRacing)
					{
						return new string[0];
					}

					path[0] = LocalizeString(isFemale, "Climb") + Localization.Ellipsis;
					return path;
				}

				/// <summary>
				/// Expands the single registered Singleton into three menu entries, difficulty 0, 1
				/// and 2, all non-racing. Racing definitions are built only by RacePlayer.Run.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, RockClimbingWall target,
					List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new ClimbOrTrain.Definition(false, 0), target));
					results.Add(new InteractionObjectPair(new ClimbOrTrain.Definition(false, 1), target));
					results.Add(new InteractionObjectPair(new ClimbOrTrain.Definition(false, 2), target));
				}
			}

			/// <summary>
			/// The partner climb sets mRaceReady. mRaceLead marks the instance queued for the
			/// initiating sim. mRaceWinner is decided when the lead calls IsCurrentSimRaceWinner.
			/// </summary>
			public bool mRaceReady = false;
			public bool mRaceLead = false;
			public bool mRaceWinner = false;
			public static readonly InteractionDefinition Singleton = new ClimbOrTrain.Definition();

			/// <summary>
			/// Probability from 0 to 1. It is taken from kChanceOfFalling while the wall is
			/// configured and is forced to 0 or 1 after a race wait.
			/// </summary>
			public float mChanceOfFalling = 0;

			protected override bool Run()
			{
				// Routing fails when the StartClimbing slot is taken or unreachable, which ends
				// the interaction before any fee or animation.
				if (!Actor.RouteToSlotAndCheckInUse(Target,
					    ClimbingSlots.StartClimbing))
				{
					return false;
				}

				if (Actor.HasExitReason())
				{
					return false;
				}

				StandardEntry();
				Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Exercise);

				// On a residential lot, a non-racing climber from another household, or on a lot
				// with no household, pays kWinRaceSimoleons only when family funds exceed it. With
				// the default 100, funds of 150 pay and funds of exactly 100 do not. A resident
				// household that differs from the climber's receives the same amount through its
				// own separate check.
				bool isRacing = ((ClimbOrTrain.Definition) InteractionDefinition).mIsRacing;
				if (!isRacing && !Target.LotCurrent.IsCommunityLot)
				{
					Household household = Target.LotCurrent.Household;
					if (household == null || household.HouseholdId != Actor.Household.HouseholdId)
					{
						if (Actor.FamilyFunds > kWinRaceSimoleons)
						{
							Actor.ModifyFunds(-kWinRaceSimoleons);
						}
					}

					if (household != null && household.HouseholdId != Actor.Household.HouseholdId)
					{
						household.ModifyFamilyFunds(kWinRaceSimoleons);
					}
				}

				// Adding the Athletic skill when it is missing lets GetSkillLevel and the
				// commodity updates below work for a sim that has never exercised.
				SkillManager skillManager = Actor.SkillManager;
				if (skillManager.GetElement(SkillNames.Athletic) == null)
				{
					Actor.SkillManager.AddElement(SkillNames.Athletic);
				}

				// Integer division turns the skill level into a tier: levels 0 to 3 give 0, 4 to 7
				// give 1, and 8 and above give 2. fallIndexAdjustor centres the gap on 2. For
				// example, wall 2 with tier 0 gives index 4 (0.9 by default), and wall 0 with tier
				// 2 gives index 0 (0.01). The index stays within 0 to 4 while difficulty and tier
				// stay within 0 to 2.
				int actorSkillLevel = skillManager.GetSkillLevel(SkillNames.Athletic) / 4;
				int wallDifficultyLevel = ((ClimbOrTrain.Definition) InteractionDefinition).mDifficultyLevel;
				int fallIndexAdjustor = wallDifficultyLevel - actorSkillLevel + 2;

				EnterStateMachine("rockclimbingwall_store", "Enter", "x");
				SetActor("rockClimbingWall", Target);
				// The wall configuration follows the chosen difficulty. skillLevel first carries
				// the sim's own tier, for the ConfigureWall state only.
				SetParameter("wallConfig", wallDifficultyLevel == 1 ? "climbMedSkill" : wallDifficultyLevel == 0 ? "climbLowSkill" : "climbHiSkill");
				SetParameter("skillLevel", actorSkillLevel == 1 ? "MedSkill" : actorSkillLevel == 0 ? "LowSkill" : "HiSkill");

				// Animation event 101 starts the bell effects and siren on the wall through
				// StartVFX. The handler is one-shot, so it fires at most once per climb.
				AddOneShotScriptEventHandler(101, OnAnimationEvent);

				bool sucessfulClimb = false;
				mChanceOfFalling = kChanceOfFalling[fallIndexAdjustor];
				AnimateSim("ConfigureWall");

				// After ConfigureWall, skillLevel is overwritten with the wall difficulty, so the
				// climb and fall states play at the wall's level rather than the sim's.
				SetParameter("skillLevel", wallDifficultyLevel == 1 ? "MedSkill" : wallDifficultyLevel == 0 ? "LowSkill" : "HiSkill");

				// The lead marks its partner ready and, because it is the lead, draws the winner
				// for both racers. Each racer then loops in WaitForPlayer until RaceWallDelegate
				// sees it marked ready or the wait reaches kMaxTimeWaitForRace. The MaxSkillGain
				// exit reason that ends the loop is removed, so the rest of Run is not cut short
				// by it.
				if (isRacing)
				{
					ClimbOrTrain linkedInteraction = LinkedInteractionInstance as ClimbOrTrain;
					if (linkedInteraction != null)
					{
						linkedInteraction.mRaceReady = true;
						if (mRaceLead)
						{
							mRaceWinner = linkedInteraction.IsCurrentSimRaceWinner(mChanceOfFalling);
						}
					}

					AnimateSim("WaitForPlayer");
					DoLoop(ExitReason.Default, RaceWallDelegate, mCurrentStateMachine);
					Actor.RemoveExitReason(ExitReason.MaxSkillGain);
					// The winner always completes the climb and the loser always falls, replacing
					// the skill-based chance.
					mChanceOfFalling = mRaceWinner ? 0 : 1;
				}

				// Skill and fun gain are scaled by difficulty through the first three entries of
				// the training arrays. With default tuning: easy gives 1x skill and 1x fun, medium
				// 2x and 1.5x, hard 3x and 2x.
				BeginCommodityUpdates();
				ModifyCommodityUpdate(CommodityKind.AthleticSkill, kTrainingAthleticSkillMultiplier[wallDifficultyLevel]);
				ModifyCommodityUpdate(CommodityKind.Fun, kTrainingFunMultiplier[wallDifficultyLevel]);
				Target.StartFitness(Actor);

				// Do Climbing and Falling
				if (RandomUtil.RandomChance01(mChanceOfFalling))
				{
					// A fall is split evenly between the full and half fall animations. Only
					// climbFull counts as a successful climb for the buffs granted after exit.
					if (RandomUtil.RandomChance01(0.5f))
					{
						AnimateSim("climbFullFall");
					}
					else
					{
						AnimateSim("climbHalfFall");
					}
				}
				else
				{
					AnimateSim("climbFull");
					sucessfulClimb = true;
				}

				// Clears other sims off the climbing footprint before the result and exit
				// animations play.
				Target.PushSimsFromFootprint(ClimbingSlots.StartClimbing, Actor, null, false);

				// Win and lose animations play only when the wait ended because the partner marked
				// this climb ready. A racer whose wait timed out skips them.
				if (isRacing && mRaceReady)
				{
					if (mRaceWinner)
					{
						// The winner alone receives kWinRaceSimoleons, plus a notification if the
						// sim is selectable.
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "WinRace", new object[]{Actor, kWinRaceSimoleons}), StyledNotification.NotificationStyle.kGameMessageNegative);
						Actor.ModifyFunds(kWinRaceSimoleons);
						AnimateSim("Win");
					}
					else
					{
						AnimateSim("Loose");
					}
				}

				// The exit animation, the fitness stop and the end of commodity updates all happen
				// before StandardExit. Buffs are granted only after that.
				AnimateSim("Exit");
				Target.StopFitness(Actor);
				EndCommodityUpdates(true);
				StandardExit();

				// A successful climb above the sim's tier grants AthleticUp outright. At or below
				// the tier, fallIndexAdjustor is 0 to 2, which matches the three entries of
				// kChanceOfPumpedBuff. For example, wall 1 with tier 1 gives index 2 and a 0.8
				// chance.
				if (sucessfulClimb)
				{
					if (wallDifficultyLevel > actorSkillLevel)
					{
						Actor.BuffManager.AddElement(BuffNames.AthleticUp, Origin.FromFatiguedEnvironment);
					}
					else
					{
						if (RandomUtil.RandomChance01(kChanceOfPumpedBuff[fallIndexAdjustor]))
						{
							Actor.BuffManager.AddElement(BuffNames.ExerciseMoteOne, Origin.FromFatiguedEnvironment);
						}
					}
				}

				return true;
			}

			/// <summary>
			/// Loop callback. Adding the MaxSkillGain exit reason ends DoLoop, either once this
			/// climb is marked ready or after kMaxTimeWaitForRace sim minutes of waiting.
			/// </summary>
			private void RaceWallDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (mRaceReady || loopData.mLifeTime >= kMaxTimeWaitForRace)
				{
					Actor.AddExitReason(ExitReason.MaxSkillGain);
				}
			}

			/// <summary>
			/// The lead calls this on the partner's instance, passing the lead's fall chance.
			/// GetWeightedIndex picks index 0 with weight chanceToFall and index 1 with this
			/// instance's mChanceOfFalling, so the picked side is the loser. Index 0 makes this
			/// partner the winner and returns false to the lead. For example, lead 0.65 and partner
			/// 0.1 gives the partner the win about 87% of the time.
			/// </summary>
			public bool IsCurrentSimRaceWinner(float chanceToFall)
			{
				int weightedIndex = RandomUtil.GetWeightedIndex(new float[]{chanceToFall, mChanceOfFalling});
				if (weightedIndex == 0)
				{
					mRaceWinner = true;
					return false;
				}

				mRaceWinner = false;
				return true;
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				Target.StartVFX();
			}
		}

		/// <summary>
		/// A timed workout whose length and animation intensity come from the tone the player
		/// picks. It ends on time or when the sim becomes Fatigued, and it leaves the Fatigued buff
		/// behind either by skill-based chance or outright.
		/// </summary>
		private sealed class TrainOnWall : Interaction<Sim, RockClimbingWall>
		{
			private sealed class Definition : InteractionDefinition<Sim, RockClimbingWall, TrainOnWall>
			{
				/// <summary>
				/// Applies the same Fatigued and energy gates as a climb. There is no difficulty or
				/// racing choice here.
				/// </summary>
				protected override bool Test(Sim a, RockClimbingWall target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.BuffManager.HasElement(BuffNames.Fatigued))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "FatiguedSim", new object[]{a}));
						return false;
					}

					if (a.Motives.GetValue(CommodityKind.Energy) < kMinEnergyToUseWall)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "LowenergySim", new object[]{a}));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, RockClimbingWall target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "Train");
				}
			}

			/// <summary>
			/// BasicWorkoutTone writes mTrainType on selection, and TrainDelegate reads it on every
			/// loop tick. mInteractionDuration is recomputed from it on each tick, so changing tone
			/// mid-workout moves the cut-off.
			/// </summary>
			public TrainingType mTrainType = TrainingType.Basic;
			public float mInteractionDuration = kTrainingShortDuration;

			public static readonly InteractionDefinition Singleton = new TrainOnWall.Definition();

			/// <summary>
			/// Installs the three workout tones on this instance through the wall's SetTones.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Target.SetTones(this);
			}

			protected override bool Run()
			{
				if (!Actor.RouteToSlotAndCheckInUse(Target,
					    ClimbingSlots.StartClimbing))
				{
					return false;
				}

				if (Actor.HasExitReason())
				{
					return false;
				}

				// Charges the same residential-lot fee as a non-racing climb, before the outfit
				// change. Training has no race payout.
				if (!Target.LotCurrent.IsCommunityLot)
				{
					Household household = Target.LotCurrent.Household;
					if (household == null || household.HouseholdId != Actor.Household.HouseholdId)
					{
						if (Actor.FamilyFunds > kWinRaceSimoleons)
						{
							Actor.ModifyFunds(-kWinRaceSimoleons);
						}
					}

					if (household != null && household.HouseholdId != Actor.Household.HouseholdId)
					{
						household.ModifyFamilyFunds(kWinRaceSimoleons);
					}
				}

				Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Exercise);

				SkillManager skillManager = Actor.SkillManager;
				if (skillManager.GetElement(SkillNames.Athletic) == null)
				{
					Actor.SkillManager.AddElement(SkillNames.Athletic);
				}

				// This tier, from 0 to 2, later indexes kChanceOfFatiguedBuff.
				int actorSkillLevel = skillManager.GetSkillLevel(SkillNames.Athletic) / 4;

				StandardEntry();

				EnterStateMachine("rockclimbingwall_store", "Enter", "x");
				// Starts with the light animation. TrainDelegate resets isHardTraining on each
				// tick from the current tone.
				SetParameter("isHardTraining", false);
				SetActor("rockClimbingWall", Target);

				BeginCommodityUpdates();
				Target.StartFitness(Actor);

				AnimateSim("train");

				DoLoop(ExitReason.Default, TrainDelegate, mCurrentStateMachine);

				AnimateSim("Exit");
				Target.StopFitness(Actor);
				EndCommodityUpdates(true);
				StandardExit();

				// Only an exit reason of StageComplete takes the skill-tier roll; for example,
				// tier 1 gives 0.02 with defaults. Any other reason, including the MaxSkillGain
				// that TrainDelegate adds, gives Fatigued outright.
				if (Actor.ExitReason == ExitReason.StageComplete)
				{
					if (RandomUtil.RandomChance01(kChanceOfFatiguedBuff[actorSkillLevel]))
					{
						Actor.BuffManager.AddElement(BuffNames.Fatigued, Origin.FromFatiguedEnvironment);
					}
				}
				else
				{
					Actor.BuffManager.AddElement(BuffNames.Fatigued, Origin.FromFatiguedEnvironment);
				}

				return true;
			}

			/// <summary>
			/// Maps the tone to intensity and length on every tick: Basic is light and uses
			/// kTrainingLongDuration, DontBreakASweat is light and short, QuickBurst is hard and
			/// short, ExtremeWorkout is hard and long. With defaults, a QuickBurst ends once the
			/// loop lifetime reaches 100 and a Basic workout at 300.
			/// </summary>
			private void TrainDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				switch (mTrainType)
				{
					case TrainingType.DontBreakASweat:
						smc.SetParameter("isHardTraining", false);
						mInteractionDuration = kTrainingShortDuration;
						break;
					case TrainingType.ExtremeWorkout:
						smc.SetParameter("isHardTraining", true);
						mInteractionDuration = kTrainingLongDuration;
						break;
					case TrainingType.QuickBurst:
						smc.SetParameter("isHardTraining", true);
						mInteractionDuration = kTrainingShortDuration;
						break;
					default:
						smc.SetParameter("isHardTraining", false);
						mInteractionDuration = kTrainingLongDuration;
						break;
				}

				if (loopData.mLifeTime >= mInteractionDuration)
				{
					Actor.AddExitReason(ExitReason.MaxSkillGain);
				}

				// Becoming Fatigued during the workout also stops the loop.
				if (Actor.BuffManager.HasElement(BuffNames.Fatigued))
				{
					Actor.AddExitReason(ExitReason.MaxSkillGain);
				}
			}

			/// <summary>
			/// Text shown for the workout when no tone is selected.
			/// </summary>
			public override string DefaultToneText
			{
				get { return LocalizeString("BasicWorkout"); }
			}

			public override string DefaultToneDescription
			{
				get { return LocalizeString("BasicWorkoutDescription"); }
			}

			public override void Cleanup()
			{
				base.Cleanup();
			}
		}

		/// <summary>
		/// Menu interaction that picks an opponent on the lot and queues two linked racing climbs:
		/// one on this wall for the actor and one on the nearest other wall for the opponent. It
		/// does no climbing itself.
		/// </summary>
		private sealed class RacePlayer : Interaction<Sim, RockClimbingWall>
		{
			private sealed class Definition : InteractionDefinition<Sim, RockClimbingWall, RacePlayer>
			{
				/// <summary>
				/// mIsTraining only switches the displayed name to Race. AddInteractions creates
				/// every entry with it false.
				/// </summary>
				public bool mIsTraining = false;
				public int mDifficultyLevel = 0;


				public Definition()
				{
				}

				public Definition(bool isTraining, int difficultyLevel)
				{
					mIsTraining = isTraining;
					mDifficultyLevel = difficultyLevel;
				}

				protected override string GetInteractionName(Sim actor, RockClimbingWall target, InteractionObjectPair iop)
				{
					if (mIsTraining)
					{
						return LocalizeString(actor.IsFemale, "Race");
					}

					if (mDifficultyLevel == 0)
					{
						return LocalizeString(actor.IsFemale, "RaceEasy");
					}

					if (mDifficultyLevel == 1)
					{
						return LocalizeString(actor.IsFemale, "RaceMedium");
					}

					return LocalizeString(actor.IsFemale, "RaceHard");
				}

				/// <summary>
				/// All race entries share one Race submenu, read with the localization call that
				/// takes no gender.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[]{Localization.LocalizeString("Store/Objects/RockClimbingWall:RaceMenuPath") + Localization.Ellipsis};
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, RockClimbingWall target,
					List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new RacePlayer.Definition(false, 0), target));
					results.Add(new InteractionObjectPair(new RacePlayer.Definition(false, 1), target));
					results.Add(new InteractionObjectPair(new RacePlayer.Definition(false, 2), target));
				}

				/// <summary>
				/// Test fills this list and PopulatePieMenuPicker reads it, so the picker shows
				/// whatever list Test last stored on this definition.
				/// </summary>
				private List<SimDescription> mSimPickerList = new List<SimDescription>();

				protected override bool Test(Sim a, RockClimbingWall target, bool isAutonomous,
					ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.BuffManager.HasElement(BuffNames.Fatigued))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "FatiguedSim", new object[]{a}));
						return false;
					}

					if (a.Motives.GetValue(CommodityKind.Energy) < kMinEnergyToUseWall)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "LowenergySim", new object[]{a}));
						return false;
					}

					// Having no other eligible sim, or no second wall in range, greys out the race
					// with its own tooltip.
					mSimPickerList = FindPossiblePlayer2s(a, target.LotCurrent);
					if (mSimPickerList.Count == 0)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoOneToPlayWithGreyedOutTooltip", new object[]{a}));
						return false;
					}

					if (target.FindPossibleWall(a) == null)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoWallToRaceGreyedOutTooltip", new object[]{a}));
						return false;
					}

					return true;
				}

				/// <summary>
				/// Collects every human sim on the wall's lot, other than the initiating sim, that
				/// has a description, is teen or older and is not pregnant.
				/// </summary>
				private List<SimDescription> FindPossiblePlayer2s(Sim Actor, Lot lot)
				{
					List<SimDescription> list = new List<SimDescription>();

					foreach (Sim current in lot.GetSims())
					{
						if (current != Actor && current.IsHuman)
						{
							SimDescription description = current.SimDescription;
							if (description != null && !description.IsPregnant && description.TeenOrAbove)
							{
								list.Add(description);
							}
						}
					}

					return list;
				}

				/// <summary>
				/// Single-selection sim picker over the candidates cached by Test.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
					out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					PopulateSimPicker(ref parameters, out listObjs, out headers, mSimPickerList, false);
				}
			}

			public static readonly InteractionDefinition Singleton = new RacePlayer.Definition();
			/// <summary>
			/// The opponent. When it is not preset, it comes from the picker selection, and the run
			/// fails if that description has no instantiated sim.
			/// </summary>
			public Sim OtherSim;

			protected override bool Run()
			{
				if (OtherSim == null)
				{
					SimDescription desc = base.GetSelectedObject() as SimDescription;
					if (desc == null)
					{
						return false;
					}

					OtherSim = desc.CreatedSim;
					if (OtherSim == null)
					{
						return false;
					}
				}

				// The opponent's wall is looked up again at run time, and the race is abandoned if
				// no wall is in range now.
				RockClimbingWall otherWall = Target.FindPossibleWall(Actor);
				if (otherWall == null)
				{
					return false;
				}

				RacePlayer.Definition interaction = InteractionDefinition as RacePlayer.Definition;
				int difficultyLevelChoice = interaction.mDifficultyLevel;

				// The actor's climb is flagged as lead so that it, not the opponent's, draws the
				// winner. Both climbs use the same difficulty and High priority, and each is
				// placed next in its sim's queue.
				InteractionObjectPair iop1 =
					new InteractionObjectPair(new ClimbOrTrain.Definition(true, difficultyLevelChoice), Target);
				InteractionInstanceParameters parameters1 =
					new InteractionInstanceParameters(iop1, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
				ClimbOrTrain racePlayerInteraction =
					ClimbOrTrain.Singleton.CreateInstanceFromParameters(ref parameters1) as ClimbOrTrain;
				racePlayerInteraction.mRaceLead = true;

				Actor.InteractionQueue.AddNext(racePlayerInteraction);

				InteractionObjectPair iop2 =
					new InteractionObjectPair(new ClimbOrTrain.Definition(true, difficultyLevelChoice), otherWall);
				InteractionInstanceParameters parameters2 =
					new InteractionInstanceParameters(iop2, OtherSim, new InteractionPriority(InteractionPriorityLevel.High), false, true);
				InteractionInstance otherSimInteraction = ClimbOrTrain.Singleton.CreateInstanceFromParameters(ref parameters2);

				OtherSim.InteractionQueue.AddNext(otherSimInteraction);

				// The link lets the lead reach the opponent's climb, to mark it ready and to draw
				// the winner.
				racePlayerInteraction.LinkedInteractionInstance = otherSimInteraction;

				return true;
			}
		}

		/// <summary>
		/// Workout tone whose name serves as both the localization key and the TrainingType name,
		/// so OnSelectionBegin can parse it into the enum.
		/// </summary>
		public class BasicWorkoutTone : Tone
		{
			public string mName;

			public BasicWorkoutTone()
			{
			}

			public BasicWorkoutTone(string stringKeyName)
			{
				mName = stringKeyName;
			}

			public override string Name()
			{
				return LocalizeString(mName);
			}

			public override string Description()
			{
				return LocalizeString(mName + "Description");
			}

			/// <summary>
			/// Unlocks tones by raw Athletic skill level through kToneAthleticLevelNeeded: with
			/// defaults, DontBreakASweat at 2, QuickBurst at 5 and ExtremeWorkout at 8. An
			/// unrecognized name needs level 0.
			/// </summary>
			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;
				int desiredAthleticSkillLevel = 0;

				switch (mName)
				{
					case "DontBreakASweat":
						desiredAthleticSkillLevel = kToneAthleticLevelNeeded[0];
						break;
					case "QuickBurst":
						desiredAthleticSkillLevel = kToneAthleticLevelNeeded[1];
						break;
					case "ExtremeWorkout":
						desiredAthleticSkillLevel = kToneAthleticLevelNeeded[2];
						break;
				}

				if (inst.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Athletic) < desiredAthleticSkillLevel)
				{
					return false;
				}

				reason = null;
				return true;
			}

			/// <summary>
			/// Parses the name into TrainingType, falling back to Basic, and rescales the gains on
			/// the instance, which must be a TrainOnWall. Skill uses the enum value as its index
			/// and fun uses the value minus one, so QuickBurst (3) gives 4x skill and 2x fun with
			/// defaults.
			/// </summary>
			public override void OnSelectionBegin(InteractionInstance interactionInstance)
			{
				TrainOnWall t = interactionInstance as TrainOnWall;
				TrainingType newType = TrainingType.Basic;
				ParserFunctions.TryParseEnum<TrainingType>(mName, out newType, TrainingType.Basic);
				t.mTrainType = newType;
				t.ModifyCommodityUpdate(CommodityKind.AthleticSkill, kTrainingAthleticSkillMultiplier[(int) newType]);
				t.ModifyCommodityUpdate(CommodityKind.Fun, kTrainingFunMultiplier[(int) newType - 1]);
			}

			/// <summary>
			/// Reverts the instance to Basic and sets both multipliers back to 1.
			/// </summary>
			public override void OnSelectionEnd(InteractionInstance interactionInstance)
			{
				TrainOnWall t = interactionInstance as TrainOnWall;
				t.mTrainType = TrainingType.Basic;
				t.ModifyCommodityUpdate(CommodityKind.AthleticSkill, 1);
				t.ModifyCommodityUpdate(CommodityKind.Fun, 1);
			}
		}

		/// <summary>
		/// Key prefix shared by every string on the wall. The two overloads differ only in whether
		/// the lookup is gendered, and the nested classes call them directly.
		/// </summary>
		private static readonly string sLocalizationKey = "Store/Objects/RockClimbingWall:";
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		[Tunable]
		[TunableComment("Positive float. Max distance second wall needs to be to race. In meters")]
		private static float kMaxDistanceBetwenWalls = 10;

		[Tunable]
		[TunableComment("Positive float. Max time sim will wait for other sim to come to race. sim minutes")]
		private static float kMaxTimeWaitForRace = 30;

		[Tunable]
		[TunableComment("Positive floats.  Index 0 - Multipliers for your athletic skill gain while climbing.  Index 1 - 1 level below.  Index 2 - At your level.  Index 3 - 1 level above.  Index 4 - 2 difficulty levels above your level.")]
		private static float[] kClimbingAthleticSkillMultiplier = new float[] {1, 2, 2.5f, 3, 5};

		/// <summary>
		/// Indexed by difficulty 0 to 2 in a climb and by TrainingType value 2 to 4 in a tone, so
		/// five entries cover both uses.
		/// </summary>
		[Tunable]
		[TunableComment("Positive floats.  Index 0 - Multipliers for your athletic skill gain while training.  Indexes according to Tones")]
		private static float[] kTrainingAthleticSkillMultiplier = new float[] {1, 2, 3, 4, 5};

		/// <summary>
		/// Indexed by difficulty 0 to 2 in a climb and by TrainingType value minus one, 1 to 3, in
		/// a tone.
		/// </summary>
		[Tunable]
		[TunableComment("Positive floats.  Index 0 - Multipliers for the fun commodity setup on the interaction tuning.  Indexes according to Tones")]
		private static float[] kTrainingFunMultiplier = new float[] {1, 1.5f, 2, 2.5f, 3};

		/// <summary>
		/// Indexed by fallIndexAdjustor, 0 to 4, in ClimbOrTrain.Run.
		/// </summary>
		[Tunable]
		[TunableComment("Floats in range 0 to 1.  Index 0 - The chance you will fall when you are on a wall 2 difficulty levels below your level.  Index 1 - 1 level below.  Index 2 - At your level.  Index 3 - 1 level above.  Index 4 - 2 difficulty levels above your level.")]
		private static float[] kChanceOfFalling = new float[] {0.01f, 0.02f, 0.1f, 0.65f, 0.9f};

		/// <summary>
		/// Indexed by the skill tier, 0 to 2, in TrainOnWall.Run, so only the first three entries
		/// are read.
		/// </summary>
		[Tunable]
		[TunableComment("Floats in range 0 to 1.  Index 0 - The chance you will get the Fatigued buff when Training on a wall 2 difficulty levels below your level.  Index 1 - 1 level below.  Index 2 - At your level.  Index 3 - 1 level above.  Index 4 - 2 difficulty levels above your level.")]
		private static float[] kChanceOfFatiguedBuff = new float[] {0.01f, 0.02f, 0.1f, 0.65f, 0.9f};

		/// <summary>
		/// Read only when the wall is at or below the sim's tier, with index 0 to 2.
		/// </summary>
		[Tunable]
		[TunableComment("Floats in range 0 to 1.  Index 0 - The chance you will get the Pumped buff when on a wall 2 difficulty levels below your level.  Index 1 - 1 level below.  Index 2 - At your level.")]
		private static float[] kChanceOfPumpedBuff = new float[] {0.1f, 0.4f, 0.8f};

		[Tunable]
		[TunableComment("Float.  This is the minimun energy the sim should have to be able to use the wall")]
		private static float kMinEnergyToUseWall = -50;

		/// <summary>
		/// Serves both as the residential-lot use fee and as the race prize.
		/// </summary>
		[TunableComment(
			"Range:  +ints  Description:  Simoleons gained when winnning a race")]
		[Tunable]
		private static int kWinRaceSimoleons = 100;

		[Tunable]
		[TunableComment("Positive float. Max time sim Bell FX will play after sim is done with wall. sim minutes")]
		private static float kTimeForBellFX = 3;

		/// <summary>
		/// Compared with the raw skill level, not the tier. Entries 0 to 2 belong to
		/// DontBreakASweat, QuickBurst and ExtremeWorkout.
		/// </summary>
		[Tunable]
		[TunableComment("Ints in range 0 to 10.  Barrier for unlocking the avaliability of rock climbing tones, there are 4 total.")]
		private static int[] kToneAthleticLevelNeeded = new int[] {2, 5, 8};

		/// <summary>
		/// Compared with the DoLoop lifetime in TrainDelegate, as are the long duration below.
		/// </summary>
		[TunableComment(
			"Positive float.  Short duration of train interaction.")]
		[Tunable]
		private static float kTrainingShortDuration = 100;

		[TunableComment(
			"Positive float.  Long duration of train interaction.")]
		[Tunable]
		private static float kTrainingLongDuration = 300;

		[Tunable]
		[TunableComment(
			"Range: Positive floats.  Description:  The time in Sim days it takes a Sim to reach full cardio shape from the fully fat shape.")]
		private static float kDaysToReachCardioShape = 0.5f;

		/// <summary>
		/// The bell effects and siren exist only between StartVFX and StopVFX. The alarm ends them
		/// after kTimeForBellFX.
		/// </summary>
		private VisualEffect mWinBellL;
		private VisualEffect mWinBellR;
		private ObjectSound mSirenSoundHandle;
		private AlarmHandle mWinBellDurationAlarm = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// StartFitness sets this and StopFitness reads it. It is a single value held on the wall.
		/// </summary>
		public DateAndTime WorkoutStartTime;

		public RockClimbingWall()
		{
		}

		/// <summary>
		/// Registers the three singletons. ClimbOrTrain's and RacePlayer's each expand into three
		/// difficulty entries in the menu.
		/// </summary>
		public override void OnStartup()
		{
			this.AddInteraction(ClimbOrTrain.Singleton);
			this.AddInteraction(RacePlayer.Singleton);
			this.AddInteraction(TrainOnWall.Singleton);
		}

		/// <summary>
		/// Releases the bell effects and siren before the base object is disposed.
		/// </summary>
		public override void Dispose()
		{
			StopVFX();
			base.Dispose();
		}

		/// <summary>
		/// Restarts the bells and siren. StopVFX runs first to release any previous ones, so a
		/// second event within the window replaces them rather than stacking them. A non-persisted
		/// alarm then calls StopVFX after kTimeForBellFX sim minutes, 3 by default.
		/// </summary>
		private void StartVFX()
		{
			StopVFX();
			//Play the Wining Bell VFX
			if (mWinBellL == null)
			{
				mWinBellL = VisualEffect.Create("store_climbingWall_sirenL");
				mWinBellL.ParentTo(this, ClimbingSlots.WinningClimbingBell);
				mWinBellL.Start();
			}

			if (mWinBellR == null)
			{
				mWinBellR = VisualEffect.Create("store_climbingWall_sirenR");
				mWinBellR.ParentTo(this, ClimbingSlots.WinningClimbingBell);
				mWinBellR.Start();
			}

			mSirenSoundHandle = new ObjectSound(ObjectId, "fx_climbwall_siren_lp");
			mSirenSoundHandle.StartLoop();

			AddOrResetAlarm(ref mWinBellDurationAlarm, kTimeForBellFX, TimeUnit.Minutes, StopVFX,
				"RockClimbingWall - Begin Bell", AlarmType.NeverPersisted);
		}

		/// <summary>
		/// Each handle is stopped, disposed and set to null, so repeated calls from the alarm or
		/// from Dispose do nothing further. The alarm handle is only marked invalid here.
		/// </summary>
		private void StopVFX()
		{
			mWinBellDurationAlarm = AlarmHandle.kInvalidHandle;
			if (mWinBellL != null)
			{
				mWinBellL.Stop();
				mWinBellL.Dispose();
				mWinBellL = null;
			}

			if (mWinBellR != null)
			{
				mWinBellR.Stop();
				mWinBellR.Dispose();
				mWinBellR = null;
			}

			if (mSirenSoundHandle != null)
			{
				mSirenSoundHandle.Stop();
				mSirenSoundHandle.Dispose();
				mSirenSoundHandle = null;
			}
		}

		/// <summary>
		/// Starts the cardio shape change at the rate set by kDaysToReachCardioShape and records
		/// the start time.
		/// </summary>
		protected void StartFitness(Sim actor)
		{
			actor.AddCardioDelta(kDaysToReachCardioShape);
			WorkoutStartTime = SimClock.CurrentTime();
		}

		/// <summary>
		/// Ends the shape change and reports the workout's length in hours to kWorkoutForHealth.
		/// For example, a session from 14:00 to 14:45 sends 0.75.
		/// </summary>
		protected void StopFitness(Sim actor)
		{
			actor.ResetShapeDelta();

			float elapsedTimeHours = SimClock.ElapsedTime(TimeUnit.Hours, WorkoutStartTime);
			EventTracker.SendEvent(
				new IncrementalEvent(EventTypeId.kWorkoutForHealth, actor, null, elapsedTimeHours));
		}

		/// <summary>
		/// Offers three tones. Basic is not among them, because it is the state with no tone
		/// selected.
		/// </summary>
		private void SetTones(InteractionInstance interaction)
		{
			List<Tone> choices = new List<Tone>();
			choices.Add(new BasicWorkoutTone("DontBreakASweat"));
			choices.Add(new BasicWorkoutTone("QuickBurst"));
			choices.Add(new BasicWorkoutTone("ExtremeWorkout"));

			interaction.SetAvailableTones(choices);
		}

		/// <summary>
		/// Finds the nearest other wall on the sim's lot whose distance from this wall is below
		/// kMaxDistanceBetwenWalls. Both comparisons are strict, so a wall exactly 10 m away is not
		/// chosen. Returns null when no wall qualifies. The 100000000 starting value just lets the
		/// first in-range wall win.
		/// </summary>
		public RockClimbingWall FindPossibleWall(Sim sim)
		{
			RockClimbingWall otherWall = null;
			float distanceInMeters = 100000000;

			List<RockClimbingWall> list = new List<RockClimbingWall>(sim.LotCurrent.GetObjects<RockClimbingWall>());
			foreach (RockClimbingWall item in list)
			{
				if (this != item)
				{
					float checkDistance = GetDistanceToObject(item);
					if (checkDistance < kMaxDistanceBetwenWalls && checkDistance < distanceInMeters)
					{
						otherWall = item;
						distanceInMeters = checkDistance;
					}
				}
			}

			return otherWall;
		}
	}
}
