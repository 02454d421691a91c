using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.StoreObjects;
using Sims3.UI.Hud;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Customization;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Lights;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Recreation;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Objects.HobbiesSkills;
using static Sims3.Gameplay.Queries;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.SoundEffects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Decorations;
using Sims3.Gameplay.Carryable;
using Sims3.Gameplay.Gameflow;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.GameplaySystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Destinations;
using Sims3.Gameplay.Pathfinding;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CareerSystem;
using Sims3.Gameplay.Wishes;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Traits;
using Sims3.Gameplay.Actions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.BuildBuyProxy;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.Rewards;
using Sims3.StoryProgression;
using Sims3.Gameplay.Moods;
using Sims3.Gameplay.Religion;

namespace Sims3.Store.Objects
{
	public partial class Hypnotizer : GenericPerformanceObject
	{
		#region Interaction structures

		#region Self Hypnosis interactions

		/// <summary>
		/// Hypnotizes user.  Ends as post-hypnotic suggestion ('boring' or 'refreshing').
		/// </summary>
		private sealed class HypnotizeSelf : HypnosisInteractionBase
		{
			#region Interaction definition
			/// <summary>
			/// The one shared definition instance that the object hands out for this interaction.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Hypnotizer, HypnotizeSelf>
			{
				/// <summary>
				/// Any sim already using the hypnotizer blocks this, so only one self-hypnosis or
				/// command can run on it at a time.
				/// </summary>
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Check object is in use
					if (target.ActorsUsingMe.Count > 0)
						return false;

					// Check we're not performing a service
					if (a.Service != null || a.IsPerformingAService)
						return false;

					// Check we're not placed on a show controller
					if(target.Parent is IShowController)
						return false;

					// Check the actor is not a Bot from EP11
					if (a.IsEP11Bot)
						return false;

					return true;
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					return Hypnotizer.LocalizeString(actor.IsFemale, "HypnotizeSelf");
				}
			}
			#endregion

			#region Gameplay
			/// <summary>
			/// Returns whether the stare loop ran to the end. A rolled epic fail after a full stare
			/// still returns true, while an interrupted stare returns false.
			/// </summary>
			protected override bool Run()
			{
				// Run to the hypnotize spot.
				if (!Actor.RouteToSlotAndCheckInUse(Target, (Slot)0x31229a4d)) // 824351309
				{
					// Nothing has been entered or started yet, so returning here needs no cleanup.
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}

				// enter animation
				base.StandardEntry();

				// Enter Machine and set stuff up
				base.EnterStateMachine("Hypnotizer_store", "EnterHypnotizeSelf", "x");
				base.SetActor("hypnotizer", Target);

				// Begin commodity updates.
				base.BeginCommodityUpdates();

				// Idle animation
				base.AnimateSim("SelfSpin");

				// discover the users fate.
				bool trickComplete = DoLoop(ExitReason.Default, HypnotizeSelfLoopDelegate, base.mCurrentStateMachine);

				// Determine outcome ahead of time
				bool isEpicFail = Target.GetTunedFailure(Actor, kFailChance, kFailsChanceLuckyBonus, kFailChanceUnluckyBonus);

				// This is true only when the stare completed and the tuned roll did not fail. It
				// alone decides whether the continuation and the Hypnotized buff are applied.
				bool awokeBonus = false;
				// An interrupted stare is punished the same as a rolled failure, with both
				// Embarrassed and HypnotizeSelfSickness.
				if (isEpicFail == true || trickComplete == false)
				{
					// vomit
					base.AnimateSim("SelfVomit");

					// punish the player for trying to trick themselves, twice.
					Actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.None);
					Actor.BuffManager.AddElement(BuffNames.HypnotizeSelfSickness, Origin.None);
				}
				else
				{
					// hypnosis took hold.
					awokeBonus = true;
					base.AnimateSim("SelfBeHypnotized");
					base.AnimateSim("ExitHypnotizeSelf");
				}

				// End commodity updates.
				base.EndCommodityUpdates(trickComplete);

				// exit animation
				base.AnimateSim("ExitHypnotizeSelf");

				// standard exit
				base.StandardExit();

				// successful?
				if(awokeBonus == true)
				{
					// Create interaction on sim.
					BeHypnotizedMainLoop superInteraction = BeHypnotizedMainLoop.Singleton.CreateInstance
						(Target, Actor, Actor.InheritedPriority(), false, true) as BeHypnotizedMainLoop;

					// push as continuation.
					Actor.InteractionQueue.PushAsContinuation(superInteraction, true);

					// Mark success and pass on the exit version
					superInteraction.Success = true;
					// A wake choice queued during the stare was stored on this interaction, so it
					// is copied forward to take effect in the main hypnotized loop.
					superInteraction.mExitVersion = mExitVersion;

					// note.
					string str = Hypnotizer.LocalizeString(Actor.IsFemale, "SimNowHypnotized", Actor);
					Actor.ShowTNSIfSelectable(str, StyledNotification.NotificationStyle.kSystemMessage);

					// and buff them.
					Actor.BuffManager.AddElement(BuffNames.Hypnotized, 60f, Origin.None);
				}

				// return success
				return trickComplete;
			}

			/// <summary>
			/// Called regularily during the hypnotize self loop.  
			/// Ends the loop once the sim has stared long enough.
			/// </summary>
			private void HypnotizeSelfLoopDelegate(StateMachineClient smc, LoopData loopData)
			{
				// hypnotize ourselves over x seconds
				if (loopData.mLifeTime > kTimeToHypnotize)
				{
					// Finished ends the DoLoop. The test is strict, so the loop stops on the first
					// tick after mLifeTime passes kTimeToHypnotize (3 by default).
					this.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			#region Tuning
			// How much realative chance of being a failure?
			[Tunable, TunableComment("Percent chance that hypnosis fails.  GPE default 10")]
			private static float kFailChance = 10.0f;

			// How much realative chance of being a failure?
			[Tunable, TunableComment("Percent chance that hypnosis fails, modifier for lucky.  GPE default -5 (making 5% chance of failure).")]
			private static float kFailsChanceLuckyBonus = -5.0f;

			// How much realative chance of being a failure?
			[Tunable, TunableComment("Percent chance that hypnosis fails, modifier for unlucky.  GPE default 10 (making 20% chance of failure)")]
			private static float kFailChanceUnluckyBonus = 10.0f;

			// hypnotize ourselves over 3 seconds
			[Tunable, TunableComment("Minimum time to stare at hypnotizer for success.  GPE default 3")]
			private static float kTimeToHypnotize = 3.0f;
			#endregion

			#endregion
		}	
		#endregion


		#region Post-Hypnotic Suggestion interactions

		/// <summary>
		/// Causes the target sim to come back and act as simple as possible.
		/// </summary>
		private sealed class SelfHypnosisWakeBoring : Interaction<Sim,Hypnotizer>
		{
			#region Gameplay
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The effect happens when this interaction is configured, not in Run, which does
			/// nothing. It rewrites the exit type of the hypnosis interaction the sim is currently
			/// running.
			/// </summary>
			public override void ConfigureInteraction()
			{
				// Set how to wake up.
				HypnosisInteractionBase lhypnotizeSelf = Actor.InteractionQueue.GetCurrentInteraction() as HypnosisInteractionBase;

				// If the current interaction is not a hypnosis one, the choice is dropped, but
				// this interaction still configures and runs.
				if (lhypnotizeSelf != null)
				{
					lhypnotizeSelf.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.BoringVersion;
				}

				// continue trying to run.
				base.ConfigureInteraction();
			}

			protected override bool Run()
			{
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, Hypnotizer, SelfHypnosisWakeBoring>
			{
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Boring and refreshed wake share the same availability test, so both appear
					// or neither does.
					return target.SelfHypnosisWakeTest(a);
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					return Hypnotizer.LocalizeString(actor.IsFemale, "WakeSelf", actor);
				}
			}
			#endregion
		}

		/// <summary>
		/// Causes the target sim to come back and act to get more energy.
		/// </summary>
		private sealed class SelfHypnosisWakeRefreshed : Interaction<Sim,Hypnotizer>
		{
			#region Gameplay
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// This mirrors the boring wake, but it stores RefreshedVersion instead.
			/// </summary>
			public override void ConfigureInteraction()
			{
				// Set how to wake up.
				HypnosisInteractionBase lhypnotizeSelf = Actor.InteractionQueue.GetCurrentInteraction() as HypnosisInteractionBase;

				if (lhypnotizeSelf != null)
				{
					lhypnotizeSelf.mExitVersion = Hypnotizer.HypnosisInteractionBase.SelfHypnosisExitType.RefreshedVersion;
				}

				// continue trying to run.
				base.ConfigureInteraction();
			}

			protected override bool Run()
			{
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, Hypnotizer, SelfHypnosisWakeRefreshed>
			{
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SelfHypnosisWakeTest(a);
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					return Hypnotizer.LocalizeString(actor.IsFemale, "WakeSelfRefreshed", actor);
				}
			}
			#endregion
		}
		#endregion


		#region Other Sim Hypnosis interactions
		/// <summary>
		/// Base interaction for hypnotizing a sim
		/// </summary>
		private abstract class HypnotizeInteractionBase : Interaction<Sim, Hypnotizer>
		{			
			#region Public Definition
			/// <summary>
			/// This is generic so every command subclass gets the same GiveCommandBaseTest check.
			/// The new() constraint lets the definition construct T.
			/// </summary>
			public class HypnotizeInteractionBaseDefinition<T> : InteractionDefinition<Sim, Hypnotizer, T>
				where T : HypnotizeInteractionBase, new()
			{
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.GiveCommandBaseTest(a);
				}
			}
			#endregion

			#region Overriables
			#region Required
			protected abstract string JazzSuccessString { get; }
			protected abstract string JazzEpicFailString { get; }

			/// <summary>
			/// This is rolled once, after the command loop. True sends Run down the failure branch.
			/// </summary>
			protected abstract bool GetIsFailure(Sim simTarget);
			/// <summary>
			/// This is only rolled on the failure branch. Its result only matters when the loop
			/// completed, because an interrupted loop always takes the normal reject path.
			/// </summary>
			protected abstract bool GetIsEpicFailure(Sim simTarget);
			/// <summary>
			/// Run calls this with the commanding Actor, not the hypnotized sim.
			/// </summary>
			protected abstract bool GetIsEpicFailureSick(Sim simTarget);

			#endregion //Required

			#region Optional
			protected virtual string JazzFailString { get { return "RejectCommand"; } }
			/// <summary>
			/// By default a rejected command wakes the target upset.
			/// </summary>
			protected virtual EndCommandAs GetEndCommandAsFailure() { return EndCommandAs.WakeUpset; }

			protected virtual EndCommandAs GetEndCommandAsSuccess() { return EndCommandAs.CommandSuccess; }

			protected virtual void OnSuccessCommand(Sim simTarget) { }
			protected virtual void OnRejectCommand(Sim simTarget) { }
			/// <summary>
			/// By default an epic fail embarrasses the commander, not the target.
			/// </summary>
			protected virtual void OnEpicFail(Sim simTarget)
			{
				Actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.None);
			}

			/// <summary>
			/// This is called last, after StandardExit. wasFail is true for every non-success path,
			/// including an interrupted loop.
			/// </summary>
			protected virtual void PostCommandReaction(Sim simTarget, bool wasFail) { }

			#endregion //Optional
			#endregion //Overriables

			#region Gameplay
			protected override bool Run()
			{
				// Run to the hypnotize spot.
				Slot sl = (Slot)0x31229a4f;
				bool trickComplete = false;

				if (!Actor.RouteToSlot(Target, sl))
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}

				// confirm othersim still exists.
				Sim simTarget = Target.GetHypnotizedSim();
				ThoughtBalloonManager.BalloonData balloonData;

				// weirdness case
				if (simTarget == null)
				{
					// The state machine and broadcasters are not started yet, so there is nothing
					// to undo.
					Actor.AddExitReason(ExitReason.TargetUnavailable);
					return false;
				}

				// confirm simtarget has a queue
				if (simTarget.InteractionQueue == null)
				{
					// thought balloon
					balloonData = new ThoughtBalloonManager.BalloonData(simTarget.GetThumbnailKey());
					// This shows the target's thumbnail in a balloon over the commander, then
					// cancels without changing the target.
					Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

					Actor.AddExitReason(ExitReason.UserCanceled);
					return false;
				}

				// and that their head interaction is hypnotic as well.
				HypnosisInteractionBase interaction = simTarget.InteractionQueue.GetHeadInteraction() as HypnosisInteractionBase;
				if (interaction == null)
				{
					// thought balloon
					balloonData = new ThoughtBalloonManager.BalloonData(simTarget.GetThumbnailKey());
					Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

					Actor.AddExitReason(ExitReason.UserCanceled);
					return false;
				}

				// We did hit our target
				Target.StartTrickWatchBroadcaster();

				// lock route on head inteaction to us.
				interaction.LinkedInteractionInstance = this;
				// Success stays false while the command runs. It is set to the loop result only
				// near the end of Run.
				interaction.Success = false;

				// enter animation

				base.StandardEntry();

				base.EnterStateMachine("hypnotizer_store", "EnterGiveCommand", "x");
				base.mCurrentStateMachine.SetActor("hypnotizer", Target);
				base.mCurrentStateMachine.SetActor("y", simTarget);

				// The target is entered into the same state machine so that each AnimateJoinSims
				// plays on both sims together.
				base.mCurrentStateMachine.EnterState("y", "EnterGiveCommand");

				// Begin commodity updates.
				base.BeginCommodityUpdates();

				// Idle animation
				base.AnimateJoinSims("SayCalmWords");

				// Do Hypnotize loop.
				trickComplete = DoLoop(ExitReason.Default, HypnotizeLoopDelegate, base.mCurrentStateMachine);

				// Determine result
				bool isFail = GetIsFailure(simTarget);

				// hypnotize stopping...
				Target.StopTrickWatchBroadcaster();

				// Success needs both a passed roll and a completed loop. Anything else falls to
				// the failure branch.
				if (isFail == false && trickComplete == true)
				{
					// Success JAZZ
					base.AnimateJoinSims(JazzSuccessString);
					OnSuccessCommand(simTarget);

					// Broadcast trick complete to other sims in line
					Target.StartTrickCompleteBroadcaster();

					EndCommandAs endCmdAs = GetEndCommandAsSuccess();

					// Reset interaction
					switch (endCmdAs)
					{
						// CommandSuccess leaves the target hypnotized: the buff and its head
						// interaction are untouched.
						case EndCommandAs.CommandSuccess: // no-op
							{
								base.AnimateJoinSims("ExitGiveCommandSuccess");
								break;
							}

						// Each wake case removes Hypnotized and sets NoTransition on the head
						// interaction, but only if that head is HypnotizeSelf. Any other hypnosis
						// head keeps its exit type.
						case EndCommandAs.WakeBoring: // 'Simple' 
							{
								// play stare
								base.AnimateJoinSims("WakeBoring");

								// or boring wakeup.
								simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

								// Configure interaction to wake boring
								HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

								if (liSS != null)
								{
									liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
								}
								break;
							}

						case EndCommandAs.MakeWakeRefreshed: // 'Complete' 
							{
								base.AnimateJoinSims("ExitWakeRefreshed");

								// reset huypnotized state 
								simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

								// Configure interaction to wake refreshed
								HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

								if (liSS != null)
								{
									liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
								}
								break;
							}

						case EndCommandAs.WakeUpset:// 'Simple' 
							{
								base.AnimateJoinSims("ExitWakeUpset");

								// reset huypnotized state 
								simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

								// Configure interaction to wake boring
								HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

								if (liSS != null)
								{
									liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
								}
								break;
							}
					}

					// Break the route lock.
					interaction.RouteLock = false;
				}
				else
				{
					// This is forced to true because an interrupted loop arrives here with isFail
					// still false.
					isFail = true;
					// An epic fail needs both this roll and a completed loop.
					bool isEpicFailure = GetIsEpicFailure(simTarget);

					if (isEpicFailure == false || trickComplete == false)
					{
						// normal fail

						// configure jazz
						base.AnimateJoinSims(JazzFailString);
						OnRejectCommand(simTarget);

						// Broadcast trick complete to other sims in line
						Target.StartTrickCompleteBroadcaster();

						// The end type on rejection comes from the subclass and is handled the
						// same way as on success.
						switch (GetEndCommandAsFailure())
						{
							case EndCommandAs.CommandSuccess: // no-op
								{
									base.AnimateJoinSims("ExitGiveCommandSuccess");
									break;
								}

							case EndCommandAs.WakeBoring: // 'Simple' 
								{
									// play stare
									base.AnimateJoinSims("WakeBoring");

									// or boring wakeup.
									simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

									// Configure interaction to wake boring
									HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

									if (liSS != null)
									{
										liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
									}
									break;
								}

							case EndCommandAs.MakeWakeRefreshed: // 'Complete' 
								{
									base.AnimateJoinSims("ExitWakeRefreshed");

									// reset huypnotized state 
									simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

									// Configure interaction to wake refreshed
									HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

									if (liSS != null)
									{
										liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
									}
									break;
								}

							case EndCommandAs.WakeUpset:// 'Simple' 
								{
									base.AnimateJoinSims("ExitWakeUpset");

									// reset huypnotized state 
									simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

									// Configure interaction to wake boring
									HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

									if (liSS != null)
									{
										liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
									}
									break;
								}
						}

						// Break the route lock.
						interaction.RouteLock = false;

						// clean up the exit reason flags in case we've been using them
						// for interrupting extra loops.
						simTarget.ClearExitReasons();
					}
					else
					{
						// remove the hypnotized buff, it's been replaced with sickness.
						simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

						// Epic Fail two in a row
						base.AnimateJoinSims("FailIsThisWorking");
						base.AnimateJoinSims("FailHypnotize");
						// The stare loop runs again here, ended by the same half-time delegate.
						DoLoop(ExitReason.Default, HypnotizeLoopDelegate, base.mCurrentStateMachine);

						// leave loop, and then configure consequences.
						Actor.ClearExitReasons();

						// On the sick path the commander gets both Embarrassed and sickness. The
						// target's Hypnotized buff was already removed above.
						if (GetIsEpicFailureSick(Actor) == true)
						{
							// Epic Fail Sick Path
							base.AnimateJoinSims("FailedVomit");
							Actor.BuffManager.AddElement(BuffNames.Embarrassed, Origin.None);
							Actor.BuffManager.AddElement(BuffNames.HypnotizeSelfSickness, Origin.None);

							// Configure interaction to wake boring
							HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

							if (liSS != null)
							{
								liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
							}
						}
						else
						{
							// Epic Fail, but to a different trick.
							base.AnimateJoinSims("FailHypnotized");
							// Another stare loop runs before the subclass's epic-fail animation
							// and OnEpicFail.
							DoLoop(ExitReason.Default, HypnotizeLoopDelegate, base.mCurrentStateMachine);

							base.AnimateJoinSims(JazzEpicFailString);

							// End command now for epic failures.
							OnEpicFail(simTarget);

							// reset huypnotized state 
							simTarget.BuffManager.RemoveElement(BuffNames.Hypnotized);

							// Configure interaction to wake boring
							HypnotizeSelf liSS = simTarget.InteractionQueue.GetHeadInteraction() as HypnotizeSelf;

							if (liSS != null)
							{
								liSS.mExitVersion = HypnosisInteractionBase.SelfHypnosisExitType.NoTransition;
							}
						}

						// Broadcast trick complete to other sims in line
						Target.StartTrickCompleteBroadcaster();

						// 'fail' animation
						base.AnimateJoinSims("ExitPostFailure");

						// Break the route lock.
						interaction.RouteLock = false;

						// clean up the exit reason flags in case we've been using them
						// for interrupting extra loops.
						simTarget.ClearExitReasons();
					}
				}

				// add party relationship bonuses to 'our' party
				List<Party> parties = Party.GetPartiesSimIsInvolvedWith(Actor);
				// The party bonus is granted on every outcome, including failures. It is added
				// once per party the Actor is involved with that is on the Actor's current lot.
				// With no parties, nothing is added.
				Lot lot = Actor.LotCurrent;
				foreach (Party party in parties)
				{
					if (lot == party.Lot)
					{
						party.AddBonusPointsToPartyScore(kMoodPartyScoreModifier);
					}
				}

				// Every branch started the trick-complete broadcaster, so this single stop covers
				// all outcomes.
				Target.StopTrickCompleteBroadcaster();

				// This tells the hypnosis interaction whether the command loop ran to the end.
				interaction.Success = trickComplete;
				// End commodity updates.
				base.EndCommodityUpdates(trickComplete);

				// standard exit
				base.StandardExit();

				// Remove any exit reason, we've handled it.
				Actor.ClearExitReasons();

				// hypnotized sim as well.
				Actor.ClearExitReasons();
				// Exit reasons left on the target are cleared so that they do not end its hypnosis
				// interaction.
				simTarget.ClearExitReasons();

				// run behaviour hook
				PostCommandReaction(simTarget, isFail);

				// return success
				return trickComplete;
			}

			#region Tuning
			[Tunable, TunableComment("Range:  0+  Description:  The increase in party score")]
			private static float kMoodPartyScoreModifier = 1f;
			#endregion

			#endregion

			#region Misc
			/// <summary>
			/// Called regularily during the hypnotize loop.  
			/// Ends the loop once half the hypnotize time has passed.
			/// </summary>
			private void HypnotizeLoopDelegate(StateMachineClient smc, LoopData loopData)
			{
				// The command loop runs for half of the hypnotizer's time. For example, a value of
				// 3 ends it on the first tick after 1.5.
				if (loopData.mLifeTime > Hypnotizer.kTimeToHypnotize / 2)
				{
					this.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			public override void Cleanup()
			{
				base.Cleanup();
			}

			protected enum EndCommandAs 
			{ 
				CommandSuccess,		// no post-hypnotic suggestion 
				WakeBoring,			// mimicked by "Wake self, boring" interaction.
				MakeWakeRefreshed,	// mimicked by "Wake self, refreshed" interaction.
				WakeUpset,			// BeHypnotized loop is ended.
			}
			#endregion
		}	
		#endregion

		#region Other Sim Hypnosis interactions definition
		/// <summary>
		/// Makes wake up refreshed.
		/// </summary>
		private sealed partial class MakeWakeRefreshed : HypnotizeInteractionBase
		{
			#region Gameplay
			protected override string JazzSuccessString { get { return "HypnoRefresh"; } }
			protected override string JazzEpicFailString { get { return "HypnoRefresh"; } }

			protected override EndCommandAs GetEndCommandAsSuccess() { return EndCommandAs.MakeWakeRefreshed; }

			/// <summary>
			/// None of the rolls here ever fail. Only an interrupted loop reaches the failure
			/// branch, which then takes the normal reject path with the default WakeUpset.
			/// </summary>
			protected override bool GetIsFailure(Sim simTarget) { return false; }
			protected override bool GetIsEpicFailure(Sim simTarget) { return false; }
			protected override bool GetIsEpicFailureSick(Sim simTarget) { return false; }

			protected override void OnSuccessCommand(Sim simTarget)
			{

				// Restore energy and add the buff.
				simTarget.Motives.SetValue(CommodityKind.Energy, kEnergyBonus);
				// This sets Energy to kEnergyBonus rather than adding to it.
				simTarget.BuffManager.AddElement(BuffNames.Energized, Origin.None);
			}
			#endregion
		}	
		#endregion

		#endregion
	}
}
