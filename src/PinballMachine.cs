/*
 * Models a playable pinball machine whose interactions share state kept on the machine: the player
 * records in mPlayers, a ten-entry high-score table, the visual effects and a high-score alarm. A
 * solo Play adds one player record, runs PlayLoop until the last ball is lost or a tilt fails, and
 * then inserts the score into the table. A two-player game starts from PlayWith or Join, which
 * seed two records and queue a linked Play and Watch pair. Each Play turn uses one ball, and
 * SwapPlayers requeues the pair with roles reversed until both records run out of balls.
 * EndOfGameMachineSetup then clears the records, restores the idle effects and arms an alarm that
 * puts the top score back on the four-digit display. The high-score table is saved and loaded
 * through a child property stream.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.RepairAndCleaning;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors.Roles;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Visitation;
using Sims3.Gameplay.Algorithms;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ObjectComponents.ComfortComponent;
using Sims3.Gameplay.Autonomy.InteractionObjectPairHandling;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;

using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// Object-side state for every interaction below: mPlayers holds only the current game's
	/// records, mHighScores holds the table, and the effect fields are owned by SwitchFX and
	/// UpdateScoreFX, which stop and dispose the old effects before creating new ones.
	/// </summary>
	[RuntimeExport]
	public class PinballMachine : GameObject, IFairyRepairable
	{
		/// <summary>
		/// Selects which effect set SwitchFX starts after it tears down the current ones: Idle
		/// starts two effects, Tilt and Break start one each, and None leaves the machine dark.
		/// </summary>
		private enum FXEnum
		{
			Idle = 0,
			Tilt = 1,
			Break = 2,
			None = 3
		}

		/// <summary>
		/// One entry per sim in the current game; mBallsRemaining counts down as PlayLoop launches
		/// balls, and mScore accumulates across turns and is capped at 9999.
		/// </summary>
		[Persistable]
		private class PinballPlayer
		{
			public SimDescription mSimDesc;
			public int mBallsRemaining;
			public int mScore;

			public PinballPlayer()
			{
			}

			/// <summary>
			/// A new player starts with the full tunable ball count (5 by default) and a zero
			/// score.
			/// </summary>
			public PinballPlayer(SimDescription simDesc)
			{
				mBallsRemaining = PinballMachine.kNumberOfBallsPerGame;
				mScore = 0;
				mSimDesc = simDesc;
			}
		}

		/// <summary>
		/// Runs a sim at the machine: in solo mode the whole game, and when linked to a Watch a
		/// single one-ball turn that ends by handing play to the watcher.
		/// </summary>
		public class Play : Interaction<Sim, PinballMachine>
		{
			private sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.Play>
			{
				/// <summary>
				/// Playing is greyed out with a tooltip while the machine is broken; no other
				/// condition blocks it.
				/// </summary>
				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, PinballMachine.sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Points into Target.mPlayers rather than holding a copy, so ball count and score
			/// survive from one turn's Play instance to the next in a two-player game.
			/// </summary>
			private PinballMachine.PinballPlayer mCurrentPlayer;
			/// <summary>
			/// Becomes true on the first PlayLoop pass, because mNeedsNewBall starts true; it gates
			/// the Exit animation so a loop that never ran is not exited.
			/// </summary>
			private bool mLoopHitAtLeastOnce;
			private GameObject mStool;
			private bool mNeedsNewBall = true;
			/// <summary>
			/// Created by script event 1001 and released by event 1002, so the music follows the
			/// animation rather than the interaction's lifetime.
			/// </summary>
			private ObjectSound mSoundHandle;
			/// <summary>
			/// Checked once per scoring pass; at the default 0.15 a ball lasts about 1 / 0.15 ≈ 6.7
			/// scoring passes on average.
			/// </summary>
			[Tunable]
			[TunableComment("Float in range 0 to 1.  The chance of losing the ball on each loop of the play pinball animations.")]
			private static float kChanceOfLosingBall = 0.15f;
			/// <summary>
			/// Rolled only on passes after a ball is in play; a pass that tilts skips scoring even
			/// when the tilt succeeds.
			/// </summary>
			[TunableComment("Float in range 0 to 1.  The chance that a sim will try to tilt.")]
			[Tunable]
			private static float kChanceOfTilt = 0.1f;
			/// <summary>
			/// Index is chosen by the Unlucky trait. With the defaults a pass ends the turn by
			/// tilting with chance 0.1 × 0.2 = 0.02, or 0.1 × 0.5 = 0.05 for an unlucky sim.
			/// </summary>
			[TunableComment("Floats in range 0 to 1.  Index 0 - The chance of a normal sim failing a tilt.  Index 1 - The chance of an unlucky sim failing a tilt.")]
			[Tunable]
			private static float[] kChanceOfTiltFail = new float[]
			{
				0.2f,
				0.5f
			};
			[TunableComment("Positive float.  Rate of increase for Video Game skill.")]
			[Tunable]
			private static float kRateOfSkillGainForVideoGame = 15f;
			/// <summary>
			/// Added once to the liking between the two players in FinishTwoPlayerGame, whichever
			/// of them scored higher.
			/// </summary>
			[Tunable]
			[TunableComment("Positive float.  The amount to increase the LTR Liking between the players at the end of a two player game.")]
			private static float kLTRLikingDelta = 5f;
			/// <summary>
			/// Read by Watch.Run as the inner and outer radius of the cone the watcher routes into.
			/// </summary>
			[Tunable]
			[TunableComment("Positive floats.  The minimum and maximum distance the watcher can stand from the machine while watching.")]
			public static float[] kConeRadiusMinMax = new float[]
			{
				2f,
				3.5f
			};
			/// <summary>
			/// Set once this sim has reached its slot; Watch polls it, and Play polls Watch's
			/// matching flag, so neither side starts animating until both have arrived.
			/// </summary>
			public bool mRoutingComplete;
			/// <summary>
			/// Bounds for the random roll in PlayLoop, which is multiplied by video-game skill plus
			/// 2; at skill 3 a pass scores 5 times a roll from 1 to 5.
			/// </summary>
			private static int[] kPointsPerPlayLoop = new int[]
			{
				1,
				5
			};

			public static readonly InteractionDefinition Singleton = new PinballMachine.Play.Definition();

			protected override bool Run()
			{
				// A failed route in a two-player turn resets the machine, so records already added
				// by PlayWith do not linger for the next game.
				if (!RouteToPinballMachine())
				{
					if (base.LinkedInteractionInstance != null)
					{
						EndOfGameMachineSetup();
					}
					return false;
				}
				// Evil sims get the Klutzy buff added paused; Cleanup unpauses it once the
				// interaction ends.
				if (base.Actor.TraitManager.HasElement(TraitNames.Evil))
				{
					base.Actor.BuffManager.AddElementPaused(BuffNames.Klutzy, Origin.None);
				}
				// Clears the idle effects and shows the current player's score, which in a later
				// two-player turn is the total carried over from earlier turns.
				PinballMachine.SwitchFX(base.Target, PinballMachine.FXEnum.None);
				PinballMachine.UpdateScoreFX(base.Target, this.mCurrentPlayer.mScore);
				base.StandardEntry();
				// The alarm is killed so the high-score display cannot replace the live score
				// mid-game.
				base.Target.KillHighScoreAlarm();
				base.Actor.LookAtManager.DisableLookAts();
				PinballMachine.Watch watch = this.LinkedInteractionInstance as PinballMachine.Watch;
				if (watch != null)
				{
					watch.Actor.LookAtManager.DisableLookAts();
				}
				base.EnterStateMachine("pinballmachine_store", "Enter", "x");
				base.SetActor("pinballMachine", base.Target);
				base.AddPersistentScriptEventHandler(1001u, new SacsEventHandler(this.StartPlayAudio));
				base.AddPersistentScriptEventHandler(1002u, new SacsEventHandler(this.StopPlayAudio));
				// Children stand on a stool created out of world for the animation; Cleanup
				// destroys it.
				if (base.Actor.SimDescription.Child)
				{
					this.mStool = (GlobalFunctions.CreateObjectOutOfWorld("ChildStool") as GameObject);
					base.SetActor("stepStool", this.mStool);
				}
				base.Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.VideoGaming, PinballMachine.Play.kRateOfSkillGainForVideoGame);
				base.BeginCommodityUpdates();
				// DoLoop calls PlayLoop repeatedly until an exit reason is set: Finished on a lost
				// ball, FinishedOneTime on a failed tilt, or a cancel.
				base.DoLoop(ExitReason.Default, this.PlayLoop, this.mCurrentStateMachine);
				base.EndCommodityUpdates(true);
				base.Actor.SkillManager.StopSkillGain(SkillNames.VideoGaming);
				if (this.mLoopHitAtLeastOnce)
				{
					base.AnimateSim("Exit");
				}
				base.Actor.LookAtManager.EnableLookAts();
				if (watch != null)
				{
					watch.Actor.LookAtManager.EnableLookAts();
				}
				base.StandardExit();
				// Solo games only: insertion into the sorted top ten, which must already hold ten
				// entries. Example: with scores 1000, 950, 900, … a score of 920 is not above 1000
				// or 950 but is above 900 at i = 2, so entries 2 to 8 shift down to 3 to 9, the
				// old tenth drops off, and 920 goes in at 2. A tie does not displace an entry.
				if (watch == null)
				{
					int score = this.Target.mPlayers[0].mScore;
					List<Pair<string, int>> mHighScores = this.Target.mHighScores;
					for (int i = 0; i < 10; i++)
					{
						if (score > mHighScores[i].Second)
						{
							for (int j = 9; j > i; j--)
							{
								mHighScores[j] = mHighScores[j - 1];
							}
							mHighScores[i] = new Pair<string, int>(this.Actor.Name, score);
							break;
						}
					}
				}
				else if (this.Actor.OnlyHasExitReason(ExitReason.Finished))
				{
					this.SwapPlayers();
					return true;
				}
				this.EndOfGameMachineSetup();
				return true;
			}

			/// <summary>
			/// Routes to the play slot and binds mCurrentPlayer. Solo play appends a record and
			/// takes index 0, which relies on mPlayers having been cleared by the previous game.
			/// Linked play finds the record PlayWith already added by matching SimDescription.
			/// </summary>
			private bool RouteToPinballMachine()
			{
				PinballMachine.Watch watch = this.LinkedInteractionInstance as PinballMachine.Watch;
				// Children use a different slot from other ages.
				Slot slot = (Slot)(base.Actor.SimDescription.Child ? 824351311 : 824351308);
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, slot))
				{
					if (watch != null)
					{
						// Gives the watcher an exit reason so its own wait on mRoutingComplete
						// ends instead of spinning.
						watch.Actor.AddExitReason(ExitReason.PathPlanFailed);
					}
					return false;
				}
				this.mRoutingComplete = true;
				if (watch == null)
				{
					this.Target.mPlayers.Add(new PinballMachine.PinballPlayer(base.Actor.SimDescription));
					this.mCurrentPlayer = this.Target.mPlayers[0];
				}
				else
				{
					// Waits for the watcher to reach its spot, sleeping between checks; an exit
					// reason on this sim ends the wait and the interaction.
					while (!watch.mRoutingComplete && !base.Actor.HasExitReason())
					{
						Simulator.Sleep(10u);
					}
					if (base.Actor.HasExitReason())
					{
						return false;
					}
					if (this.Target.mPlayers[0].mSimDesc == base.Actor.SimDescription)
					{
						this.mCurrentPlayer = this.Target.mPlayers[0];
					}
					else
					{
						this.mCurrentPlayer = this.Target.mPlayers[1];
					}
				}
				return true;
			}

			/// <summary>
			/// Each pass does exactly one of three things: launch a ball, attempt a tilt, or play a
			/// scoring stretch that may lose the ball.
			/// </summary>
			private void PlayLoop(StateMachineClient smc, InteractionInstance.LoopData data)
			{
				if (this.mNeedsNewBall)
				{
					base.AnimateSim("PullPlunger");
					// The count drops at launch, so a zero count means the last ball is already in
					// play.
					this.mCurrentPlayer.mBallsRemaining--;
					this.mNeedsNewBall = false;
					this.mLoopHitAtLeastOnce = true;
				}
				else if (RandomUtil.RandomChance01(PinballMachine.Play.kChanceOfTilt))
				{
					base.AnimateSim("Tilt");
					float num = (!base.Actor.TraitManager.HasElement(TraitNames.Unlucky)) ? PinballMachine.Play.kChanceOfTiltFail[0] : PinballMachine.Play.kChanceOfTiltFail[1];
					if (RandomUtil.RandomChance01(num))
					{
						PinballMachine.StopScoreFX(base.Target);
						PinballMachine.SwitchFX(base.Target, PinballMachine.FXEnum.Tilt);
						base.AnimateSim("LoseReaction");
						// FinishedOneTime rather than Finished, so Run ends the game instead of
						// swapping players.
						base.Actor.AddExitReason(ExitReason.FinishedOneTime);
						PinballMachine.SwitchFX(base.Target, PinballMachine.FXEnum.None);
					}
					// Returns after any tilt attempt, so a tilt that does not fail still scores
					// nothing this pass.
					return;
				}
				base.AnimateSim("PlayPinball");
				// The +2 means a skill-0 sim still scores 2 to 10 points per pass.
				int num2 = base.Actor.SkillManager.GetSkillLevel(SkillNames.VideoGaming) + 2;
				this.mCurrentPlayer.mScore += num2 * RandomUtil.GetInt(PinballMachine.Play.kPointsPerPlayLoop[0], PinballMachine.Play.kPointsPerPlayLoop[1]);
				// Capped to four digits to match the four-digit score display.
				if (this.mCurrentPlayer.mScore > 9999)
				{
					this.mCurrentPlayer.mScore = 9999;
				}
				PinballMachine.UpdateScoreFX(base.Target, this.mCurrentPlayer.mScore);
				if (RandomUtil.RandomChance01(PinballMachine.Play.kChanceOfLosingBall))
				{
					VisualEffect.FireOneShotEffect("store_atomicPinballLose", base.Target, (Slot)831137837, VisualEffect.TransitionType.HardTransition);
					// Solo, the game ends only when a ball is lost with none left: after the fifth
					// of 5 launches the count is 0, so the next loss ends it. Linked, any lost
					// ball ends the turn.
					if (this.mCurrentPlayer.mBallsRemaining == 0 || base.LinkedInteractionInstance != null)
					{
						base.Actor.AddExitReason(ExitReason.Finished);
						return;
					}
					this.mNeedsNewBall = true;
				}
			}

			/// <summary>
			/// Hands the machine to the partner, or finishes the game once both players are out of
			/// balls. The Finished reason from PlayLoop is still set on this sim, so it is cleared
			/// before new interactions are queued for it.
			/// </summary>
			private void SwapPlayers()
			{
				base.Actor.ClearExitReasons();
				// Each turn is a fresh Play whose first pass launches one ball, so with 5 balls
				// each a game runs 10 alternating turns before both counts reach zero.
				if (this.Target.mPlayers[0].mBallsRemaining == 0 && this.Target.mPlayers[1].mBallsRemaining == 0)
				{
					this.FinishTwoPlayerGame();
					return;
				}
				// Roles reverse: this sim is queued to Watch and the watcher is queued to Play.
				// The link is set on the new Watch instance so the next Play finds its partner.
				InteractionInstance interactionInstance = PinballMachine.Watch.Singleton.CreateInstance(this.Target, this.Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
				this.Actor.InteractionQueue.AddNext(interactionInstance);
				Sim actor = (this.LinkedInteractionInstance as PinballMachine.Watch).Actor;
				InteractionInstance interactionInstance2 = PinballMachine.Play.Singleton.CreateInstance(this.Target, actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
				actor.InteractionQueue.AddNext(interactionInstance2);
				interactionInstance.LinkedInteractionInstance = interactionInstance2;
			}

			/// <summary>
			/// Stages the closing two-player animation and raises liking. It is reached only after
			/// alternating turns, starting with mPlayers[0], so the sim running this final turn is
			/// mPlayers[1] and is cast as x when the scores tie or mPlayers[1] leads.
			/// </summary>
			private void FinishTwoPlayerGame()
			{
				base.AcquireStateMachine("pinballmachine_store");
				base.SetActor("pinballMachine", base.Target);
				Sim actor = (this.LinkedInteractionInstance as PinballMachine.Watch).Actor;
				if (this.Target.mPlayers[1].mScore >= this.Target.mPlayers[0].mScore)
				{
					base.SetActor("x", base.Actor);
					base.SetActor("y", actor);
				}
				else
				{
					base.SetActor("x", actor);
					base.SetActor("y", base.Actor);
				}
				base.EnterState("x", "Enter");
				base.EnterState("y", "Enter");
				base.AnimateSim("TwoPlayerGameOver");
				base.AnimateSim("Exit");
				Relationship relationship = base.Actor.GetRelationship(actor, true);
				relationship.LTR.UpdateLiking(PinballMachine.Play.kLTRLikingDelta);
				this.EndOfGameMachineSetup();
			}

			/// <summary>
			/// Returns the machine to idle: clearing mPlayers lets the next solo Play take index 0,
			/// the idle effects restart, and the alarm later swaps the last score for the top high
			/// score.
			/// </summary>
			private void EndOfGameMachineSetup()
			{
				this.Target.mPlayers.Clear();
				PinballMachine.SwitchFX(this.Target, PinballMachine.FXEnum.Idle);
				this.Target.SetHighScoreAlarm();
			}

			private void StartPlayAudio(StateMachineClient sender, IEvent evt)
			{
				this.mSoundHandle = new ObjectSound(base.Target.ObjectId, "pinball_atomic_music_lp");
				this.mSoundHandle.StartLoop();
			}

			private void StopPlayAudio(StateMachineClient sender, IEvent evt)
			{
				if (this.mSoundHandle != null)
				{
					this.mSoundHandle.Dispose();
					this.mSoundHandle = null;
				}
			}

			/// <summary>
			/// Only work done after StandardEntry is undone here, since the paused buff and the
			/// stool are both added after it.
			/// </summary>
			public override void Cleanup()
			{
				if (base.StandardEntryCalled)
				{
					if (base.Actor.BuffManager.HasElement(BuffNames.Klutzy))
					{
						base.Actor.BuffManager.UnpauseBuff(BuffNames.Klutzy);
					}
					if (this.mStool != null)
					{
						this.mStool.Destroy();
						this.mStool = null;
					}
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Routes the partner into a cone in front of the machine, waits for the linked Play to
		/// arrive, then loops the watch animation until an exit reason is set.
		/// </summary>
		public class Watch : Interaction<Sim, PinballMachine>
		{
			private sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.Watch>
			{
				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public bool mRoutingComplete;
			private static Slot[] WatchSlots = new Slot[]
			{
				(Slot)824351309,
				(Slot)824351310
			};

			public static readonly InteractionDefinition Singleton = new PinballMachine.Watch.Definition();

			protected override bool Run()
			{
				PinballMachine.Play play = this.LinkedInteractionInstance as PinballMachine.Play;
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mTargetObject = base.Target;
				radialRangeDestination.mCenterPoint = base.Target.Position;
				// The cone points opposite the play slot's forward vector; 0.5235988 radians is 30
				// degrees.
				radialRangeDestination.mConeVector = -base.Target.GetForwardOfSlot((Slot)824351308);
				radialRangeDestination.mfConeAngle = 0.5235988f;
				radialRangeDestination.mfMinRadius = PinballMachine.Play.kConeRadiusMinMax[0];
				radialRangeDestination.mfMaxRadius = PinballMachine.Play.kConeRadiusMinMax[1];
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.ScoreFunctionWeights[0u] = 1f;
				radialRangeDestination.mfPreferredSpacing = 0.2f;
				Route route = base.Actor.CreateRoute();
				route.AddDestination(radialRangeDestination);
				route.Plan();
				if (!base.Actor.DoRoute(route))
				{
					// Tells the player to give up so its wait for this watcher ends.
					play.Actor.AddExitReason(ExitReason.PathPlanFailed);
					return false;
				}
				this.mRoutingComplete = true;
				// Mirror of Play's wait: the watcher idles until the player is at the machine or
				// this sim gets an exit reason.
				while (!play.mRoutingComplete && !base.Actor.HasExitReason())
				{
					Simulator.Sleep(10u);
				}
				if (base.Actor.HasExitReason())
				{
					return false;
				}
				base.StandardEntry();
				base.EnterStateMachine("pinballmachine_store", "Enter", "x");
				base.BeginCommodityUpdates();
				base.AnimateSim("WatchLoop");
				base.DoLoop(ExitReason.Default);
				base.EndCommodityUpdates(true);
				base.AnimateSim("Exit");
				base.StandardExit();
				return true;
			}
		}

		/// <summary>
		/// Starts a two-player game with a chosen partner. It writes both player records, partner
		/// first, then queues the partner to Play and the actor to Watch, linked, so the partner
		/// takes the first turn.
		/// </summary>
		public class PlayWith : Interaction<Sim, PinballMachine>
		{
			public sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.PlayWith>
			{
				/// <summary>
				/// When false, Test accepts without checks; Join builds such a definition because
				/// it already knows the partner.
				/// </summary>
				private bool mDoTest = true;
				/// <summary>
				/// Filled by Test and read by PopulatePieMenuPicker, so the picker shows the
				/// candidates found by the most recent Test on this definition.
				/// </summary>
				private List<SimDescription> mSimPickerList = new List<SimDescription>();

				public Definition()
				{
				}

				public Definition(bool doTest)
				{
					this.mDoTest = doTest;
				}

				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!this.mDoTest)
					{
						return true;
					}
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, PinballMachine.sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
						return false;
					}
					this.mSimPickerList = this.FindPossiblePlayer2s(a, target.LotCurrent);
					if (this.mSimPickerList.Count == 0)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, PinballMachine.sLocalizationKey + "/PlayWith:NoOneToPlayWithGreyedOutTooltip", new object[] { a }));
						return false;
					}
					return true;
				}

				/// <summary>
				/// Candidates are every other human on the lot aged child or older; whether they
				/// are busy is not checked.
				/// </summary>
				private List<SimDescription> FindPossiblePlayer2s(Sim Actor, Sims3.Gameplay.Core.Lot lot)
				{
					List<SimDescription> list = new List<SimDescription>();
					IList<Sim> sims = lot.GetSims();
					foreach (Sim sim in sims)
					{
						if (sim != Actor && sim.IsHuman)
						{
							SimDescription simDescription = sim.SimDescription;
							if (simDescription != null && simDescription.ChildOrAbove)
							{
								list.Add(simDescription);
							}
						}
					}
					return list;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<Sims3.UI.ObjectPicker.TabInfo> listObjs, out List<Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					// One selectable row, so exactly one partner can be picked.
					NumSelectableRows = 1;
					base.PopulateSimPicker(ref parameters, out listObjs, out headers, this.mSimPickerList, false);
				}
			}

			public Sim OtherSim;

			public static readonly InteractionDefinition Singleton = new PinballMachine.PlayWith.Definition(true);

			protected override bool Run()
			{
				// Join sets OtherSim directly; otherwise the partner comes from the picker, and
				// Run fails if that sim is not instantiated.
				if (this.OtherSim == null)
				{
					SimDescription simDescription = base.GetSelectedObject() as SimDescription;
					if (simDescription == null)
					{
						return false;
					}
					this.OtherSim = simDescription.CreatedSim;
					if (this.OtherSim == null)
					{
						return false;
					}
				}
				Sim otherSim = this.OtherSim;
				Sim actor = this.Actor;
				// The order of these two records fixes turn order: index 0, the partner, plays
				// first, and Play.RouteToPinballMachine finds each record by SimDescription.
				this.Target.mPlayers.Add(new PinballMachine.PinballPlayer(this.OtherSim.SimDescription));
				this.Target.mPlayers.Add(new PinballMachine.PinballPlayer(base.Actor.SimDescription));
				InteractionInstance interactionInstance = PinballMachine.Play.Singleton.CreateInstance(this.Target, otherSim, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
				otherSim.InteractionQueue.AddNext(interactionInstance);
				InteractionInstance interactionInstance2 = PinballMachine.Watch.Singleton.CreateInstance(this.Target, actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
				actor.InteractionQueue.AddNext(interactionInstance2);
				interactionInstance.LinkedInteractionInstance = interactionInstance2;
				return true;
			}
		}

		/// <summary>
		/// Turns a running solo game into a two-player game by queuing a PlayWith for the joiner,
		/// with the current player as partner.
		/// </summary>
		public class Join : Interaction<Sim, PinballMachine>
		{
			private sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.Join>
			{
				public Sim mOtherPlayer;

				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only when exactly one other sim is using the machine and that sim is
					// running a Play with no linked Watch, which is a solo game.
					if (target.ActorsUsingMe.Count == 1 && target.ActorsUsingMe[0] != a)
					{
						// Stored on the shared definition for Run to read back, so Run uses the
						// sim found by the latest Test.
						this.mOtherPlayer = target.ActorsUsingMe[0];
						InteractionInstance runningInteraction = this.mOtherPlayer.InteractionQueue.RunningInteraction;
						if (runningInteraction.InteractionDefinition == PinballMachine.Play.Singleton && runningInteraction.LinkedInteractionInstance == null)
						{
							return true;
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new PinballMachine.Join.Definition();

			protected override bool Run()
			{
				PinballMachine.Join.Definition definition = base.InteractionDefinition as PinballMachine.Join.Definition;
				Sim actor = this.Actor;
				Sim mOtherPlayer = definition.mOtherPlayer;
				PinballMachine.PlayWith.Definition definition2 = new PinballMachine.PlayWith.Definition(false);
				PinballMachine.PlayWith playWith = definition2.CreateInstance(this.Target, actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer) as PinballMachine.PlayWith;
				playWith.OtherSim = mOtherPlayer;
				actor.InteractionQueue.AddNext(playWith);
				// The exit reason ends the solo Play, which then records its score and clears
				// mPlayers in EndOfGameMachineSetup.
				mOtherPlayer.AddExitReason(ExitReason.PathPlanFailed);
				// Waits while the other sim is still in Play, so that clearing finishes before the
				// queued PlayWith adds the two new records.
				while (mOtherPlayer.CurrentInteraction != null && !(mOtherPlayer.CurrentInteraction.InteractionDefinition != PinballMachine.Play.Singleton) && !this.Actor.HasExitReason())
				{
					Simulator.Sleep(0u);
				}
				return true;
			}
		}

		/// <summary>
		/// Repairs a broken machine through the repairable component's stages; a failed start
		/// shocks the sim instead, with an outcome that depends on whether it is a robot or
		/// unlucky.
		/// </summary>
		private sealed class Repair : Interaction<Sim, PinballMachine>, IOutfitChangeInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.Repair>
			{
				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.Repairable.Broken;
				}
			}

			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			public static readonly InteractionDefinition Singleton = new PinballMachine.Repair.Definition();

			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return this.mSwitchOutfitHelper;
				}
				set
				{
					// Assigning a new helper disposes the old one, so Cleanup's null assignment
					// releases any helper still held.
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

			public override void ConfigureInteraction()
			{
				base.Target.Repairable.ConfigureStages(this);
			}

			protected override bool Run()
			{
				if (base.Actor.HasTrait(TraitNames.Evil))
				{
					base.Actor.PlayReaction(ReactionTypes.HappySim, base.Target, ReactionSpeed.NowOrLater);
				}
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, (Slot)824351308))
				{
					return false;
				}
				RepairableComponent repairable = base.Target.Repairable;
				// Checked again after routing, since the machine may have been repaired while this
				// sim walked over.
				if (!repairable.Broken)
				{
					return false;
				}
				bool result = false;
				base.StandardEntry();
				base.EnterStateMachine("pinballmachine_store", "Enter", "x", new string[]
				{
					"pinballMachine"
				});
				base.BeginCommodityUpdates();
				base.AnimateSim("Repair");
				// Success loops until the repair ends. Failure shocks the sim: robots get a
				// bad-fix buff, unlucky sims by buff or trait die, and others are singed. Each
				// failure also reports the shock to FireManager.
				bool flag = repairable.StartRepair(this);
				if (flag)
				{
					result = base.DoLoop(ExitReason.Default);
					repairable.StopRepair(base.Actor);
				}
				else
				{
					if (base.Actor.SimDescription.IsRobot)
					{
						base.AnimateSim("Electrocute");
						base.Actor.BuffManager.AddElement(BuffNames.RobotBadFix, Origin.FromBadRobotRepair);
					}
					else if (base.Actor.BuffManager.HasElement(BuffNames.Unlucky) || base.Actor.TraitManager.HasElement(TraitNames.Unlucky))
					{
						base.Actor.Kill(SimDescription.DeathType.Electrocuted);
					}
					else
					{
						BuffSinged.SingeViaInteraction(this, Origin.FromBadRepairElectrocuted);
						base.AnimateSim("Electrocute");
					}
					FireManager.SimShockedBy(base.Actor, base.Target);
				}
				// result stays false on the shock path, so commodity updates end as a failure and
				// Run returns false.
				base.EndCommodityUpdates(result);
				base.AnimateSim("Exit");
				base.StandardExit();
				return result;
			}

			public override void Cleanup()
			{
				this.SwitchOutfitHelper = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// Shows the high-score table as a text notification, with the score column aligned by
		/// padding each name to 20 characters.
		/// </summary>
		private sealed class ViewHighScores : ImmediateInteraction<Sim, PinballMachine>
		{
			private sealed class Definition : ImmediateInteractionDefinition<Sim, PinballMachine, PinballMachine.ViewHighScores>
			{
				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, PinballMachine.sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, PinballMachine target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(PinballMachine.sLocalizationKey + "/ViewHighScores:InteractionName", new object[0]);
				}
			}

			public static readonly InteractionDefinition Singleton = new PinballMachine.ViewHighScores.Definition();

			protected override bool Run()
			{
				string text = string.Empty;
				text = text + Localization.LocalizeString(PinballMachine.sLocalizationKey + "/ViewHighScores:Player", new object[0]) + "       " + Localization.LocalizeString(PinballMachine.sLocalizationKey + "/ViewHighScores:Score", new object[0]) + "\n";
				text += "------------------------------\n";
				List<Pair<string, int>> mHighScores = base.Target.mHighScores;
				foreach (Pair<string, int> current in mHighScores)
				{
					// Padding fills names to 20 characters with at least one space: a 12-character
					// name gets 8 spaces, and a 25-character name gets 1.
					int num = 20 - current.First.Length;
					string str = new string(' ', (num <= 0) ? 1 : num);
					string str2 = text;
					text = string.Concat(new object[]
					{
						str2,
						current.First,
						str,
						current.Second,
						"\n"
					});
				}
				base.Actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, base.Target.ObjectId);
				return true;
			}
		}

		/// <summary>
		/// Lets an Evil sim tamper with a working machine during one timed stage; a completed loop
		/// breaks it with the tuned chance.
		/// </summary>
		private sealed class SabotagePinballMachine : Interaction<Sim, PinballMachine>
		{
			private sealed class Definition : InteractionDefinition<Sim, PinballMachine, PinballMachine.SabotagePinballMachine>, IProvidesTraitShortcutName
			{
				protected override string GetInteractionName(Sim actor, PinballMachine target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, PinballMachine.sLocalizationKey + "/Sabotage:InteractionName", new object[0]);
				}

				public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return PinballMachine.LocalizeString(actor.IsFemale, "TraitInteractionName", new object[0]);
				}

				protected override bool Test(Sim a, PinballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.Repairable.Broken)
					{
						return false;
					}
					if (!a.HasTrait(TraitNames.Evil))
					{
						return false;
					}
					return true;
				}
			}

			[TunableComment("Range:  Sim minutes.  Description:  How long it takes a Sim to sabotage a massage chair.")]
			[Tunable]
			private static float kInteractionTime = 30f;
			[Tunable]
			[TunableComment("Range:  Float under 1.0f.  Description:  Chance of a Sim to break the massage chairwhen sabotaging it.")]
			private static float kChanceToSucceed = 0.25f;

			public static readonly InteractionDefinition Singleton = new PinballMachine.SabotagePinballMachine.Definition();

			public override void ConfigureInteraction()
			{
				TimedStage stage = new TimedStage(base.GetInteractionName(), PinballMachine.SabotagePinballMachine.kInteractionTime, false, true, true);
				base.Stages = new List<Stage>(new Stage[]
				{
					stage
				});
			}

			protected override bool Run()
			{
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, (Slot)824351308))
				{
					return false;
				}
				// Checked again after routing: the machine must still be working and not in use by
				// anyone else.
				if (base.Target.Repairable.Broken || base.Target.InUse)
				{
					return false;
				}
				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.StartStages();
				base.EnterStateMachine("pinballmachine_store", "Enter", "x", new string[]
				{
					"pinballMachine"
				});
				base.AnimateSim("Repair");
				bool flag = base.DoLoop(ExitReason.Default);
				base.AnimateSim("Exit");
				if (flag && RandomUtil.RandomChance01(PinballMachine.SabotagePinballMachine.kChanceToSucceed))
				{
					base.Target.Repairable.BreakObject(base.Actor, true);
					base.Actor.ShowTNSIfSelectable(Localization.LocalizeString(base.Actor.IsFemale, PinballMachine.sLocalizationKey + "/Sabotage:SabotageSuccess", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, base.Actor.ObjectId);
					base.Actor.BuffManager.AddElement(BuffNames.Sabotaged, Origin.FromSabotaging);
				}
				else
				{
					base.Actor.ShowTNSIfSelectable(Localization.LocalizeString(base.Actor.IsFemale, PinballMachine.sLocalizationKey + "/Sabotage:SabotageFail", new object[]
					{
						base.Actor
					}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, base.Actor.ObjectId);
				}
				base.EndCommodityUpdates(flag);
				base.StandardExit();
				return flag;
			}
		}

		/// <summary>
		/// Ties breaking and repair to the machine's display. Breaking shows the break effect,
		/// blanks the score and kills the alarm; repair restores the idle effects and the top
		/// score. Each override calls the base implementation last.
		/// </summary>
		public class PinballMachineRepairable : RepairableComponent
		{
			private PinballMachineRepairable()
			{
			}

			public PinballMachineRepairable(PinballMachine mObject, RepairableComponent.RepairableType type, RepairableComponent.Tuning tuning) : base(mObject, type, tuning)
			{
			}

			protected override void OnBroken(Sim actor, bool startFx)
			{
				PinballMachine pinballMachine = base.Owner as PinballMachine;
				PinballMachine.SwitchFX(pinballMachine, PinballMachine.FXEnum.Break);
				PinballMachine.StopScoreFX(pinballMachine);
				pinballMachine.KillHighScoreAlarm();
				base.OnBroken(actor, startFx);
			}

			protected override void OnRepaired(IActor actor)
			{
				PinballMachine pinballMachine = base.Owner as PinballMachine;
				PinballMachine.SwitchFX(pinballMachine, PinballMachine.FXEnum.Idle);
				PinballMachine.ShowHighScore(pinballMachine);
				base.OnRepaired(actor);
			}
		}

		/// <summary>
		/// Stream layout is a version int (0), an entry count, then a name and score pair per
		/// entry. A null list writes nothing and still reports success.
		/// </summary>
		private class PinballMachinePropertyStreamWriter : PropertyStreamWriter
		{
			public bool Export(List<Pair<string, int>> data)
			{
				if (data == null)
				{
					return true;
				}
				int version = 0;
				mStream.Write(version);
				int count = data.Count;
				mStream.Write(count);
				foreach (Pair<string, int> entry in data)
				{
					mStream.Write(entry.First);
					mStream.Write(entry.Second);
				}
				return true;
			}
		}

		private class PinballMachinePropertyStreamReader : PropertyStreamReader
		{
			/// <summary>
			/// Reads the layout that PinballMachinePropertyStreamWriter.Export writes.
			/// </summary>
			public bool Import(out List<Pair<string, int>> data)
			{
				// data is always set, even on failure; it stays empty when import fails.
				data = new List<Pair<string, int>>();
				if (mStream == null)
				{
					return false;
				}
				int version = mStream.ReadInt32();
				// Any version above 0 is rejected, leaving data empty so ImportContent keeps the
				// existing table.
				if (version > 0)
				{
					return false;
				}
				int count = mStream.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = mStream.ReadString();
					int score = mStream.ReadInt32();
					data.Add(new Pair<string, int>(name, score));
				}
				return true;
			}
		}

		/// <summary>
		/// Shared by every machine and returned through RepairableTuning.
		/// </summary>
		[Tunable]
		private static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();
		/// <summary>
		/// Read when each PinballPlayer is constructed, so a change affects only games started
		/// afterwards.
		/// </summary>
		[Tunable]
		[TunableComment("Positive int.  The number of balls to play before the game is over.")]
		private static int kNumberOfBallsPerGame = 5;
		private static readonly string sLocalizationKey = "Store/Objects/PinballMachine";
		private const float kShowHighScoreDelay = 5f;
		private const uint kImportExport = 3740978897u;
		private VisualEffect mIdleStartButtonFX;
		private VisualEffect mPaddleFX;
		private VisualEffect mTiltFX;
		private VisualEffect mBreakFX;
		/// <summary>
		/// Empty between games; it holds one record in a solo game and two in a two-player game.
		/// </summary>
		private List<PinballMachine.PinballPlayer> mPlayers = new List<PinballMachine.PinballPlayer>();
		/// <summary>
		/// Kept in descending score order with ten entries; Play.Run shifts within the first ten,
		/// and ShowHighScore reads entry 0.
		/// </summary>
		private List<Pair<string, int>> mHighScores = new List<Pair<string, int>>();
		/// <summary>
		/// Digit effects from thousands down to ones; a null slot means that digit is not shown.
		/// </summary>
		private VisualEffect[] mScoreDigits = new VisualEffect[4];
		/// <summary>
		/// kInvalidHandle whenever no redisplay is pending.
		/// </summary>
		public AlarmHandle mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;

		public RepairableComponent.Tuning RepairableTuning
		{
			get
			{
				return PinballMachine.kRepairableTuning;
			}
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(PinballMachine.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Unlike the overload above, this one appends name to the key with no separator and
		/// localizes by gender.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, PinballMachine.sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Seeds the table with ten distinct names and strictly falling scores. Entry 0 gets 1000,
		/// and each later entry k draws from the band below the previous hundred, so entry 1 falls
		/// in 901–999 and entry 9 in 101–199.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			List<string> list = new List<string>();
			list.Add("Nora Quill");
			list.Add("Felix Ambry");
			list.Add("Tessa Vorn");
			list.Add("Lionel Marsh");
			list.Add("Greta Holm");
			list.Add("Otto Prell");
			list.Add("Ines Calder");
			list.Add("Yuri Benn");
			list.Add("Clara Woodle");
			list.Add("Hugo Penn");
			list.Add("Ada Kestrel");
			list.Add("Miles Tarrow");
			list.Add("Ivy Dunmore");
			list.Add("Rufus Elston");
			list.Add("Paula Finch");
			list.Add("Oscar Lindqvist");
			list.Add("Hazel Corwin");
			list.Add("Victor Ashby");
			list.Add("Wren Talley");
			// num indexes the last unused name; each pick is overwritten by that name and num
			// shrinks, so a name is never drawn twice.
			int num = list.Count - 1;
			int num2 = 1000;
			for (int i = 0; i < 10; i++)
			{
				int @int = RandomUtil.GetInt(num);
				this.mHighScores.Add(new Pair<string, int>(list[@int], num2));
				list[@int] = list[num--];
				// Example: after i = 1 this gives (10 - 1) * 100 = 900, and the next score is
				// drawn between 801 and 899.
				num2 = (10 - i) * 100;
				num2 = RandomUtil.GetInt(num2 - 99, num2 - 1);
			}
		}

		/// <summary>
		/// The component is added before the effects start, and ShowHighScore needs the table that
		/// OnCreation or ImportContent filled.
		/// </summary>
		public override void OnStartup()
		{
			base.AddInteraction(PinballMachine.Play.Singleton);
			base.AddInteraction(PinballMachine.PlayWith.Singleton);
			base.AddInteraction(PinballMachine.Join.Singleton);
			base.AddInteraction(PinballMachine.Repair.Singleton);
			base.AddInteraction(PinballMachine.ViewHighScores.Singleton);
			base.AddInteraction(PinballMachine.SabotagePinballMachine.Singleton);
			base.AddComponent<PinballMachine.PinballMachineRepairable>(new object[]
			{
				RepairableComponent.RepairableType.FairyRepair,
				PinballMachine.kRepairableTuning
			});
			PinballMachine.SwitchFX(this, PinballMachine.FXEnum.Idle);
			PinballMachine.ShowHighScore(this);
		}

		/// <summary>
		/// Effects and the alarm are torn down before the base dispose so none outlive the object.
		/// </summary>
		public override void Dispose()
		{
			PinballMachine.SwitchFX(this, PinballMachine.FXEnum.None);
			PinballMachine.StopScoreFX(this);
			this.KillHighScoreAlarm();
			base.Dispose();
		}

		/// <summary>
		/// A charred machine goes dark and loses its pending high-score redisplay.
		/// </summary>
		protected override void OnCharredChanged(bool charred)
		{
			base.OnCharredChanged(charred);
			if (charred)
			{
				PinballMachine.SwitchFX(this, PinballMachine.FXEnum.None);
				PinballMachine.StopScoreFX(this);
				this.KillHighScoreAlarm();
			}
		}

		public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return true;
		}

		/// <summary>
		/// This method and the others down to IsLeftHanded supply the IFairyRepairable hooks: they
		/// reuse the pinballmachine_store states Enter, Repair and Exit and the play slot, and the
		/// repair effect hooks do nothing.
		/// </summary>
		public string JazzStateMachineName()
		{
			return "pinballmachine_store";
		}

		public string JazzEnterState()
		{
			return "Enter";
		}

		public string JazzLoopState()
		{
			return "Repair";
		}

		public string JazzExitState()
		{
			return "Exit";
		}

		/// <summary>
		/// Binds the repairing sim and the machine to the same actor names Repair uses, then enters
		/// the Enter state.
		/// </summary>
		public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
		{
			smc.SetActor("x", Actor);
			smc.SetActor("pinballMachine", Target);
			smc.EnterState("x", this.JazzEnterState());
		}

		public Slot[] RepairRountingSlots()
		{
			Slot[] array = new Slot[1];
			array[0] = (Slot)824351308;
			return array;
		}

		public void StartRepairVFX()
		{
		}

		public void StopRepairVFX()
		{
		}

		public bool IsLeftHanded()
		{
			return false;
		}

		/// <summary>
		/// The table is written under its own child key after the base content; result reflects
		/// only the table write.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			base.ExportContent(resKeyTable, objIdTable, writer);
			PinballMachine.PinballMachinePropertyStreamWriter pinballMachinePropertyStreamWriter = new PinballMachine.PinballMachinePropertyStreamWriter();
			writer.AdoptChild(3740978897u, pinballMachinePropertyStreamWriter);
			bool result = pinballMachinePropertyStreamWriter.Export(this.mHighScores);
			writer.CommitChild();
			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			base.ImportContent(resKeyTable, objIdTable, reader);
			// The imported list replaces the table only when it holds a full set of ten entries;
			// otherwise the existing table is kept, as ShowHighScore and the score update read it.
			PinballMachine.PinballMachinePropertyStreamReader pinballMachinePropertyStreamReader = new PinballMachine.PinballMachinePropertyStreamReader();
			reader.AdoptChild(3740978897u, pinballMachinePropertyStreamReader);
			List<Pair<string, int>> imported;
			// The reader's result is returned even when a short list leaves the existing table in
			// place.
			bool result = pinballMachinePropertyStreamReader.Import(out imported);
			if (imported.Count >= 10)
			{
				this.mHighScores.Clear();
				this.mHighScores.AddRange(imported);
			}
			return result;
		}

		/// <summary>
		/// Stops and disposes each live digit effect and nulls its slot so later updates start from
		/// empty.
		/// </summary>
		private static void StopScoreFX(PinballMachine target)
		{
			for (int i = 0; i < 4; i++)
			{
				if (target.mScoreDigits[i] != null)
				{
					target.mScoreDigits[i].Stop(VisualEffect.TransitionType.HardTransition);
					target.mScoreDigits[i].Dispose();
					target.mScoreDigits[i] = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds all four digit effects from a zero-padded string. Example: 42 becomes "0042",
		/// producing effects for th_0, h_0, t_4 and o_2.
		/// </summary>
		private static void UpdateScoreFX(PinballMachine target, int score)
		{
			// Digit position prefixes: thousands, hundreds, tens and ones, matching the order of
			// the padded string.
			string[] array = new string[]
			{
				"th",
				"h",
				"t",
				"o"
			};
			PinballMachine.StopScoreFX(target);
			MathUtils.Clamp(score, 0, 9999);
			string text = score.ToString();
			if (score < 10)
			{
				text = "000" + text;
			}
			else if (score < 100)
			{
				text = "00" + text;
			}
			else if (score < 1000)
			{
				text = "0" + text;
			}
			for (int i = 0; i < 4; i++)
			{
				string text2 = "store_pinballnum_" + array[i] + "_" + text[i];
				target.mScoreDigits[i] = VisualEffect.Create(text2);
				target.mScoreDigits[i].ParentTo(target, (Slot)831137837);
				target.mScoreDigits[i].Start();
			}
		}

		/// <summary>
		/// Shows entry 0, the top score, on the digit display.
		/// </summary>
		private static void ShowHighScore(PinballMachine target)
		{
			PinballMachine.UpdateScoreFX(target, target.mHighScores[0].Second);
		}

		/// <summary>
		/// Every effect field is stopped and disposed first, so the machine never shows two sets at
		/// once; only the set for fx is then created.
		/// </summary>
		private static void SwitchFX(PinballMachine target, PinballMachine.FXEnum fx)
		{
			if (target.mIdleStartButtonFX != null)
			{
				target.mIdleStartButtonFX.Stop(VisualEffect.TransitionType.HardTransition);
				target.mIdleStartButtonFX.Dispose();
				target.mIdleStartButtonFX = null;
			}
			if (target.mPaddleFX != null)
			{
				target.mPaddleFX.Stop(VisualEffect.TransitionType.HardTransition);
				target.mPaddleFX.Dispose();
				target.mPaddleFX = null;
			}
			if (target.mTiltFX != null)
			{
				target.mTiltFX.Stop(VisualEffect.TransitionType.HardTransition);
				target.mTiltFX.Dispose();
				target.mTiltFX = null;
			}
			if (target.mBreakFX != null)
			{
				target.mBreakFX.Stop(VisualEffect.TransitionType.HardTransition);
				target.mBreakFX.Dispose();
				target.mBreakFX = null;
			}
			PinballMachine.FXEnum fXEnum = fx;
			if (fXEnum != PinballMachine.FXEnum.Idle)
			{
				if (fXEnum != PinballMachine.FXEnum.Tilt)
				{
					if (fXEnum == PinballMachine.FXEnum.Break)
					{
						target.mBreakFX = VisualEffect.Create("store_pinballMachineBall_electBreak");
						target.mBreakFX.ParentTo(target, (Slot)831137838);
						target.mBreakFX.Start();
					}
				}
				else
				{
					target.mTiltFX = VisualEffect.Create("store_atomicPinballTilt");
					target.mTiltFX.ParentTo(target, (Slot)831137836);
					target.mTiltFX.Start();
				}
			}
			else
			{
				target.mIdleStartButtonFX = VisualEffect.Create("store_atomicPinball_startButton");
				target.mIdleStartButtonFX.ParentTo(target, (Slot)831137838);
				target.mIdleStartButtonFX.Start();
				target.mPaddleFX = VisualEffect.Create("store_atomicPinballIdle");
				target.mPaddleFX.ParentTo(target, (Slot)831137836);
				target.mPaddleFX.Start();
			}
		}

		public void KillHighScoreAlarm()
		{
			if (this.mShowHighScoreAlarm != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mShowHighScoreAlarm);
				this.mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// AddOrResetAlarm restarts the five-minute timer if one is already pending, so the delay
		/// always counts from the end of the latest game.
		/// </summary>
		public void SetHighScoreAlarm()
		{
			base.AddOrResetAlarm(ref this.mShowHighScoreAlarm, 5f, TimeUnit.Minutes, new AlarmTimerCallback(this.OnShowHighScoreAlarm), "Pinball Machine - Show High Score", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Shows the top score and marks the alarm as no longer pending.
		/// </summary>
		public void OnShowHighScoreAlarm()
		{
			PinballMachine.ShowHighScore(this);
			base.RemoveAlarm(this.mShowHighScoreAlarm);
			this.mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
		}
	}
}
