/*
 * Lets one Sim hypnotize another at the Hypnotizer and keeps the target in a looping trance, with
 * two persistable functors that later queue a social from one Sim toward another. Hypnotize.Run
 * picks a target, pushes BeHypnotizedMainLoop onto that Sim's queue, links the two, and waits for
 * it to report RouteComplete. It then sets RouteLock, animates both Sims, and rolls for failure.
 * On success it gives the target a buff and sets Success. On failure it clears RouteLock. The
 * target's loop delegate reads these flags and queued wake interactions to decide when the trance
 * ends.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Store.Objects;
using Sims3.Gameplay.TuningValues;
using static Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Thoughts;
using Sims3.Store.Situations;
using Sims3.SimIFace.CAS;

namespace Sims3.Store.Objects
{
	public partial class Hypnotizer : GenericPerformanceObject
	{
		private partial class FightMeFunctor : IPersistable
		{
			/// <summary>
			/// Looks up both stored description IDs and does nothing unless both Sims exist and are
			/// instantiated. The social is queued on the actor with the second Sim as its target.
			/// </summary>
			public void Call()
			{
				SimDescription simDescription = SimDescription.Find(actorDescriptionId);
				if (simDescription == null)
				{
					return;
				}
				Sim createdSim = simDescription.CreatedSim;
				if (createdSim != null)
				{
					SimDescription simDescription2 = SimDescription.Find(targetDescriptionId);
					if (simDescription2 != null)
					{
						Sim createdSim2 = simDescription2.CreatedSim;
						if (createdSim2 != null)
						{
							// Builds an ad-hoc "Fight!" social with an empty path and queues it at
							// High priority.
							SituationSocial.Definition interaction = new SituationSocial.Definition("Fight!", new string[0], null, false);
							InteractionInstance interaction2 = interaction.CreateInstance(createdSim2, createdSim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
							createdSim.InteractionQueue.Add(interaction2);
						}
					}
				}
			}

			/// <summary>
			/// Reads in the same order Write uses: a version uint, which is read and ignored, then
			/// the actor ID, then the target ID.
			/// </summary>
			public void Read(FastStreamReader reader, IPersistReader persistReader)
			{
				reader.ReadUInt32();
				actorDescriptionId = reader.ReadUInt64();
				targetDescriptionId = reader.ReadUInt64();
			}

			public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
			{
				uint val = kSaveVersion;
				writer.Write(val);
				writer.Write(actorDescriptionId);
				writer.Write(targetDescriptionId);
			}
		}

		/// <summary>
		/// Same lookup and persistence layout as FightMeFunctor, but queues an "Insult" social
		/// instead.
		/// </summary>
		private class InsultFunctor : IPersistable
		{
			private ulong actorDescriptionId;

			private ulong targetDescriptionId;

			private uint kSaveVersion;

			public InsultFunctor(ulong actorDescription, ulong targetDescription)
			{
				actorDescriptionId = actorDescription;
				targetDescriptionId = targetDescription;
			}

			/// <summary>
			/// Every lookup must succeed, otherwise the call silently does nothing.
			/// </summary>
			public void Call()
			{
				SimDescription simDescription = SimDescription.Find(actorDescriptionId);
				if (simDescription == null)
				{
					return;
				}
				Sim createdSim = simDescription.CreatedSim;
				if (createdSim != null)
				{
					SimDescription simDescription2 = SimDescription.Find(targetDescriptionId);
					if (simDescription2 != null)
					{
						Sim createdSim2 = simDescription2.CreatedSim;
						if (createdSim2 != null)
						{
							SituationSocial.Definition interaction = new SituationSocial.Definition("Insult", new string[0], null, false);
							InteractionInstance interaction2 = interaction.CreateInstance(createdSim2, createdSim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
							createdSim.InteractionQueue.Add(interaction2);
						}
					}
				}
			}

			public void Read(FastStreamReader reader, IPersistReader persistReader)
			{
				reader.ReadUInt32();
				actorDescriptionId = reader.ReadUInt64();
				targetDescriptionId = reader.ReadUInt64();
			}

			public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
			{
				uint val = kSaveVersion;
				writer.Write(val);
				writer.Write(actorDescriptionId);
				writer.Write(targetDescriptionId);
			}
		}

		private sealed class Hypnotize : Interaction<Sim, Hypnotizer>
		{
			private sealed class Definition : InteractionDefinition<Sim, Hypnotizer, Hypnotizer.Hypnotize>
			{
				/// <summary>
				/// Greyed out when someone already uses the object or the actor is providing a
				/// service. Also greyed out when no Sim is available or, for autonomous use, no
				/// autonomous candidate exists. Also greyed out when the object sits on a show
				/// controller.
				/// </summary>
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.ActorsUsingMe.Count > 0)
					{
						return false;
					}
					if (a.Service != null || a.IsPerformingAService)
					{
						return false;
					}
					List<Sim> simsAvailableForHypnosis = target.GetSimsAvailableForHypnosis(a, ref greyedOutTooltipCallback);
					if (simsAvailableForHypnosis.Count == 0)
					{
						return false;
					}
					if (isAutonomous)
					{
						List<Sim> simsAvailableForHypnosisAutonomously = target.GetSimsAvailableForHypnosisAutonomously(a);
						if (simsAvailableForHypnosisAutonomously.Count == 0)
						{
							return false;
						}
					}
					if (target.Parent is IShowController)
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					return Hypnotizer.LocalizeString(actor.IsFemale, "HypnotizeSim") + Localization.Ellipsis;
				}

				/// <summary>
				/// A single-row picker filled from the same candidate list that Test checked; the
				/// tooltip callback from that call is discarded.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					GreyedOutTooltipCallback callback = null;
					Hypnotizer hypnotizer = parameters.Target as Hypnotizer;
					List<Sim> simsAvailableForHypnosis = hypnotizer.GetSimsAvailableForHypnosis(parameters.Actor as Sim, ref callback);
					PopulateSimPicker(ref parameters, out listObjs, out headers, simsAvailableForHypnosis, false);
				}
			}

			[Tunable]
			[TunableComment("Percent chance that hypnosis fails.  GPE default 10")]
			private static float kFailChance = 10f;

			[TunableComment("Percent chance that hypnosis fails, modifier for lucky.  GPE default -5 (making 5% chance of failure).")]
			[Tunable]
			private static float kFailsChanceLuckyBonus = -5f;

			[Tunable]
			[TunableComment("Percent chance that hypnosis fails, modifier for unlucky.  GPE default 10 (making 20% chance of failure)")]
			private static float kFailChanceUnluckyBonus = 10f;

			[TunableComment("How much fun the target gets when hypnotize fails.  GPE default 10")]
			[Tunable]
			private static float kFailTargetFunBonus = 10f;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				bool flag = false;
				// The picker supplies the target for user-driven runs. Autonomous runs with no
				// pick choose at random from the autonomous candidate list.
				Sim sim = GetSelectedObject() as Sim;
				if (sim == null && base.Autonomous)
				{
					List<Sim> simsAvailableForHypnosisAutonomously = base.Target.GetSimsAvailableForHypnosisAutonomously(base.Actor);
					if (simsAvailableForHypnosisAutonomously.Count > 0)
					{
						sim = RandomUtil.GetRandomObjectFromList(simsAvailableForHypnosisAutonomously);
					}
				}
				if (sim == null)
				{
					base.Actor.AddExitReason(ExitReason.UserCanceled);
					return false;
				}
				// A target without an interaction queue cannot receive the trance interaction, so
				// this is reported as a route failure on that Sim.
				if (sim.InteractionQueue == null)
				{
					base.Actor.PlayRouteFailThoughtBalloon(sim.GetThumbnailKey());
					base.Actor.AddExitReason(ExitReason.RouteFailed);
					return false;
				}
				// The hypnotist must reach routing slot 12 and find the object free; otherwise the
				// run ends with a Multitasking exit.
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_12))
				{
					base.Actor.AddExitReason(ExitReason.Multitasking);
					return false;
				}
				StandardEntry();
				// AddNext puts the trance ahead of the target's other queued work. The link lets
				// the two interactions find each other.
				BeHypnotizedMainLoop interaction = BeHypnotizedMainLoop.Singleton.CreateInstance(base.Target, sim, new InteractionPriority(InteractionPriorityLevel.High), false, true) as BeHypnotizedMainLoop;
				sim.InteractionQueue.AddNext(interaction);
				interaction.LinkedInteractionInstance = this;
				// The deadline is one sim-hour ahead. The loop polls every tick until the target
				// reports RouteComplete, or until its trance interaction leaves the queue, the
				// deadline passes, the hypnotist hits a stress exit, or the hypnotist cancels.
				DateAndTime theseDate = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, 1f);
				while (!interaction.RouteComplete && sim.InteractionQueue.HasInteractionOfType(typeof(BeHypnotizedMainLoop)) && !(theseDate.CompareTo(SimClock.CurrentTime()) < 0) && !base.Actor.Motives.StressExitCheck() && !base.Cancelled)
				{
					Simulator.Sleep(1u);
				}
				// Rechecks why the wait ended, so a target that was dropped, timed out or
				// multitasking aborts the session before any animation starts.
				if (sim.HasExitReason(ExitReason.Multitasking) || !sim.InteractionQueue.HasInteraction(interaction) || theseDate.CompareTo(SimClock.CurrentTime()) < 0 || base.Actor.Motives.StressExitCheck() || base.Cancelled)
				{
					StandardExit();
					return false;
				}
				// Holding RouteLock keeps the target's do-while loop repeating while the session
				// animates.
				interaction.RouteLock = true;
				base.EnterStateMachine("hypnotizer_store", "EnterHypnotizeSim", "x", "y");
				mCurrentStateMachine.SetActor("hypnotizer", base.Target);
				mCurrentStateMachine.SetActor("y", sim);
				mCurrentStateMachine.EnterState("y", "EnterHypnotizeSim");
				BeginCommodityUpdates();
				AnimateJoinSims("HypnotizeSim");
				// HypnotizeLoopDelegate ends this loop after kTimeToHypnotize. Its result counts
				// as failure when false, just like a failed tuned roll.
				flag = DoLoop(ExitReason.Default, HypnotizeLoopDelegate, mCurrentStateMachine);
				bool tunedFailure = base.Target.GetTunedFailure(base.Actor, Hypnotizer.Hypnotize.kFailChance, kFailsChanceLuckyBonus, kFailChanceUnluckyBonus);
				// On failure the target gains Fun, the hypnotist gets a buff, and RouteLock is
				// released. The target's delegate has already seen the lock and finds no success
				// buff, so it ends the trance.
				if (tunedFailure || !flag)
				{
					AnimateJoinSims("HypnotizeFail");
					sim.Motives.ChangeValue(CommodityKind.Fun, kFailTargetFunBonus);
					base.Actor.BuffManager.AddElement(BuffNames.HypnotizeSelfWakeRefreshedSimBuff, Origin.FromInteractionFail);
					AnimateJoinSims("ExitHypnotizeSimFail");
					interaction.RouteLock = false;
					sim.ClearExitReasons();
				}
				else
				{
					// On success the target receives the buff that keeps its trance loop alive.
					// Success is set and RouteLock stays held, so the trance ends only once that
					// buff is gone.
					sim.BuffManager.AddElement(11132721365296056002u, Origin.None);
					AnimateJoinSims("HypnotizeSuccess");
					string text = Hypnotizer.LocalizeString(sim.IsFemale, "SimNowHypnotized", sim);
					base.Actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive);
					interaction.Success = flag;
					AnimateJoinSims("ExitHypnotizeSimSuccess");
				}
				// Both paths close commodity updates with the loop result and clear the
				// hypnotist's exit reasons, so no stale reason leaks into the next interaction.
				EndCommodityUpdates(flag);
				StandardExit();
				base.Actor.ClearExitReasons();
				return flag;
			}

			/// <summary>
			/// Runs each loop tick. Once the loop's lifetime exceeds kTimeToHypnotize, it adds an
			/// exit reason that stops DoLoop.
			/// </summary>
			private void HypnotizeLoopDelegate(StateMachineClient smc, LoopData loopData)
			{
				if (!(loopData.mLifeTime > Hypnotizer.kTimeToHypnotize))
				{
					return;
				}
				base.Actor.AddExitReason(ExitReason.AutonomyTimedOut);
			}
		}

		/// <summary>
		/// State shared between the hypnotist's interaction and the target's trance. The hypnotist
		/// reads RouteComplete and writes Success and RouteLock. The target's delegate writes
		/// mExitVersion.
		/// </summary>
		private class HypnosisInteractionBase : Interaction<Sim, Hypnotizer>
		{
			public enum SelfHypnosisExitType
			{
				None,
				BoringVersion,
				RefreshedVersion,
				NoTransition
			}

			/// <summary>
			/// Becomes true only after the target reaches its slot; Hypnotize.Run polls it.
			/// </summary>
			protected bool mRouteComplete;

			protected bool mSuccess;

			protected bool mRouteLock;

			public SelfHypnosisExitType mExitVersion;

			public bool RouteComplete => mRouteComplete;

			public bool Success
			{
				set
				{
					mSuccess = value;
				}
			}

			public bool RouteLock
			{
				set
				{
					mRouteLock = value;
				}
			}
		}

		private sealed class BeHypnotizedMainLoop : HypnosisInteractionBase
		{
			private sealed class Definition : InteractionDefinition<Sim, Hypnotizer, BeHypnotizedMainLoop>
			{
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					return Hypnotizer.LocalizeString(actor.IsFemale, "BeHypnotized");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private bool mRouteLockSeen;

			/// <summary>
			/// A continuation skips routing. Otherwise the target routes to slot 13, and if that
			/// fails the trance never starts and RouteComplete stays false.
			/// </summary>
			protected override bool Run()
			{
				if (!base.PushedAsContinuation && !base.Actor.RouteToSlot(base.Target, Slot.RoutingSlot_13))
				{
					base.Actor.PlayRouteFailure();
					return false;
				}
				mRouteComplete = true;
				StandardEntry();
				BeginCommodityUpdates();
				// Each pass clears exit reasons and reruns DoLoop. A new pass starts only if no
				// hard exit reason is set, no reason outside the tolerated set (such as Bladder or
				// Energy) is present, there is no stress exit and no wake request. Even then, the
				// lock must be held, the buff present, or stress tripping. Example: a Bladder exit
				// with the buff still present is cleared, and the trance resumes.
				do
				{
					base.Actor.ClearExitReasons();
					DoLoop(ExitReason.Default, HypnotizeLoopDelegate, mCurrentStateMachine);
				}
				while (((uint)(base.Actor.ExitReason & (ExitReason.Multitasking | ExitReason.RouteFailed | ExitReason.AutonomyTimedOut | ExitReason.FailToGetHighEnergyNeed)) == 0 && (base.Actor.ExitReason & ~(ExitReason.FinishedStates | ExitReason.UserCanceled | ExitReason.Canceled | ExitReason.Finished | ExitReason.MaxSimsReached | ExitReason.DoAfterProceduresComplete | ExitReason.DefaultSituationComplete | ExitReason.Bladder | ExitReason.Energy)) == 0 && !base.Actor.Motives.StressExitCheck() && mExitVersion == SelfHypnosisExitType.None) && (mRouteLock || (base.Actor.BuffManager.HasElement(11132721365296056002u) || base.Actor.Motives.StressExitCheck())));
				// A wake request plays a self-wake sequence on its own state machine. The
				// refreshed version also grants a buff; any other value falls back to the boring
				// version.
				if (mExitVersion != 0)
				{
					base.EnterStateMachine("Hypnotizer_store", "SelfBeHypnotized", "x");
					SetActor("hypnotizer", base.Target);
					switch (mExitVersion)
					{
					case SelfHypnosisExitType.RefreshedVersion:
						AnimateSim("SelfWakeRefreshed");
						base.Actor.BuffManager.AddElement(11132721365296056003u, Origin.None);
						break;
					case SelfHypnosisExitType.BoringVersion:
					default:
						AnimateSim("SelfWakeBoring");
						break;
					}
					AnimateSim("ExitHypnotizeSelf");
				}
				// The trance buff is removed on every exit path, so it never outlives the
				// interaction.
				base.Actor.BuffManager.RemoveElement(11132721365296056002u);
				EndCommodityUpdates(mSuccess);
				StandardExit();
				base.Actor.ClearExitReasons();
				return mSuccess;
			}

			/// <summary>
			/// Each tick scans the queue for the four wake interactions, cancels them and records
			/// the exit type. The refreshed checks run after the boring ones, so if both kinds are
			/// queued in the same tick, RefreshedVersion wins.
			/// </summary>
			private void HypnotizeLoopDelegate(StateMachineClient smc, LoopData loopData)
			{
				if (base.Actor.InteractionQueue != null && base.Actor.InteractionQueue.HasInteractionOfType(SelfHypnosisWakeBoring.Singleton))
				{
					mExitVersion = SelfHypnosisExitType.BoringVersion;
					base.Actor.InteractionQueue.CancelAllInteractionsByType(SelfHypnosisWakeBoring.Singleton);
				}
				if (base.Actor.InteractionQueue != null && base.Actor.InteractionQueue.HasInteractionOfType(MakeAwakeSim.Singleton))
				{
					mExitVersion = SelfHypnosisExitType.BoringVersion;
					base.Actor.InteractionQueue.CancelAllInteractionsByType(MakeAwakeSim.Singleton);
				}
				if (base.Actor.InteractionQueue != null && base.Actor.InteractionQueue.HasInteractionOfType(SelfHypnosisWakeRefreshed.Singleton))
				{
					mExitVersion = SelfHypnosisExitType.RefreshedVersion;
					base.Actor.InteractionQueue.CancelAllInteractionsByType(SelfHypnosisWakeRefreshed.Singleton);
				}
				if (base.Actor.InteractionQueue != null && base.Actor.InteractionQueue.HasInteractionOfType(MakeWakeRefreshedSim.Singleton))
				{
					mExitVersion = SelfHypnosisExitType.RefreshedVersion;
					base.Actor.InteractionQueue.CancelAllInteractionsByType(MakeWakeRefreshedSim.Singleton);
				}
				// Latches once the hypnotist has ever held the lock. Before the session starts,
				// the lock is false, but that alone must not end the trance.
				if (mRouteLock)
				{
					mRouteLockSeen = true;
				}
				// Ends this DoLoop pass in three cases. First, after a success whose buff is gone.
				// Second, on any wake request. Third, once a lock that was seen is released while
				// no buff is present, which is the failure path.
				if ((mSuccess && !base.Actor.BuffManager.HasElement(11132721365296056002u)) || mExitVersion != 0 || (mRouteLockSeen && !mRouteLock && !base.Actor.BuffManager.HasElement(11132721365296056002u)))
				{
					base.Actor.AddExitReason(ExitReason.AutonomyTimedOut);
					// Dropping the lock here stops it from holding the outer do-while open, so the
					// trance can end.
					mRouteLock = false;
				}
			}

			public override void Cleanup()
			{
				base.Cleanup();
			}
		}
	}
}
