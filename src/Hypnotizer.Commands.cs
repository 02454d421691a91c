/*
 * Defines several hypnotist commands on the Hypnotizer performance object. Each command is a
 * nested interaction derived from HypnotizeInteractionBase, with a Definition that names and tests
 * it and a static Singleton that exposes that definition. The commands override hooks from the
 * base class. GetIsFailure, GetIsEpicFailure and GetIsEpicFailureSick each roll an outcome by
 * calling GetTunedFailure on the target object and passing base.Actor. The On... hooks apply the
 * motive, buff and relationship effects of the outcome. The base class decides when these hooks
 * run, and the commands share no state beyond their own static tunables.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;


namespace Sims3.Store.Objects
{
	public partial class Hypnotizer : GenericPerformanceObject
	{
		private sealed partial class MakeWakeRefreshed : HypnotizeInteractionBase
		{
			private sealed class Definition : HypnotizeInteractionBaseDefinition<Hypnotizer.MakeWakeRefreshed>
			{
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				protected override string GetInteractionName(Sim actor, Hypnotizer target, InteractionObjectPair iop)
				{
					// The display name is chosen by the actor's IsFemale flag, and the actor is
					// passed as the format argument for the localized text.
					return Hypnotizer.LocalizeString(actor.IsFemale, "MakeWakeRefreshed", new object[] { actor });
				}
			}

			/// <summary>
			/// The single shared definition instance for this command; the same pattern repeats for
			/// every command below.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Hypnotizer.MakeWakeRefreshed.Definition();

			[TunableComment("Bonus energy when refresh awake takes place")]
			[Tunable]
			private static float kEnergyBonus = 40f;
		}

		/// <summary>
		/// The command to make the target wet themselves. Its outcomes are negative for the target,
		/// and a success can still provoke an angry reaction in PostCommandReaction.
		/// </summary>
		private sealed class MakeSimWetSelf : HypnotizeInteractionBase
		{
			private sealed class Definition : HypnotizeInteractionBaseDefinition<Hypnotizer.MakeSimWetSelf>
			{
				protected override string GetInteractionName(Sim a, Hypnotizer target, InteractionObjectPair interaction)
				{
					// The localization key is "MakeWetSelf", which is not the class name, so
					// renaming the class does not change the text lookup.
					return Hypnotizer.LocalizeString(a.IsFemale, "MakeWetSelf", new object[] { a });
				}

				/// <summary>
				/// Availability is decided entirely by the target object's WetSelfTest for this
				/// actor. Unlike the other definitions in this document, base.Test is not called.
				/// </summary>
				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.WetSelfTest(a);
				}
			}

			public static readonly InteractionDefinition Singleton = new Hypnotizer.MakeSimWetSelf.Definition();

			/// <summary>
			/// These key strings are handed to the base class for the success and epic-fail
			/// outcomes of this command.
			/// </summary>
			protected override string JazzSuccessString
			{
				get
				{
					return "HypnoWetSelf";
				}
			}

			protected override string JazzEpicFailString
			{
				get
				{
					return "FailedWetSelf";
				}
			}

			/// <summary>
			/// Among the commands in this document, only this one also overrides JazzFailString.
			/// </summary>
			protected override string JazzFailString
			{
				get
				{
					return "FightKiss";
				}
			}

			[TunableComment("Percent chance that interaction fails.  GPE default 20"), Tunable]
			private static float kFailChance = 20f;

			[TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure)."), Tunable]
			private static float kFailsChanceLuckyBonus = -5f;

			[Tunable, TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)")]
			private static float kFailChanceUnluckyBonus = 10f;

			[TunableComment("Percent chance that failed interaction fails epically.  GPE default 50"), Tunable]
			private static float kEpicFailChance = 50f;

			[TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -20 (making 30% chance of failure being epic failure)."), Tunable]
			private static float kEpicFailsChanceLuckyBonus = -20f;

			[TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 30 (making 80% chance of failure being epic failure)."), Tunable]
			private static float kEpicFailChanceUnluckyBonus = 30f;

			[Tunable, TunableComment("Percent chance improvement for successfully wetting self if neurotic, loser, or coward.  GPE default -15 (making 5% chance of failure)")]
			private static float kFailsBonusNeuroticLoserCoward = -15f;

			[TunableComment("When they successfully wet themself, how much fun they get.  GPE default -30"), Tunable]
			private static float kSuccessFunForTarget = -30f;

			[TunableComment("When they successfully wet themself, how much should relationship change.  GPE default -30"), Tunable]
			private static float kSuccessRelationshipChange = -30f;

			[TunableComment("Percent chance epic fail makes them vomit.  GPE default 25"), Tunable]
			private static float kEpicFailChanceSick = 25f;

			[TunableComment("When they fail to wet themselves, how much should relationship change.  GEP default -20"), Tunable]
			private static float kFailRelationshipChange = -20f;

			[TunableComment("When they succeed, chance of an angry response (fight/slap/insult based on relationship). GPE default 60"), Tunable]
			private static float kSuccessChangeForAngry = 60f;

			/// <summary>
			/// A successful command ends as WakeUpset rather than with the base class's default
			/// ending.
			/// </summary>
			protected override HypnotizeInteractionBase.EndCommandAs GetEndCommandAsSuccess()
			{
				return HypnotizeInteractionBase.EndCommandAs.WakeUpset;
			}

			/// <summary>
			/// The vomit roll on an epic fail uses a flat 25 percent chance with zero lucky and
			/// unlucky modifiers, so luck passed to GetTunedFailure cannot shift it.
			/// </summary>
			protected override bool GetIsEpicFailureSick(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeSimWetSelf.kEpicFailChanceSick, 0f, 0f);
			}

			/// <summary>
			/// The base fail chance is 20. If simTarget has any of the three listed traits, it
			/// becomes 20 + -15 = 5 before the roll. The lucky (-5) and unlucky (+10) modifiers are
			/// passed separately to GetTunedFailure together with the actor, not added here.
			/// </summary>
			protected override bool GetIsFailure(Sim simTarget)
			{
				float num = Hypnotizer.MakeSimWetSelf.kFailChance;
				if (simTarget.TraitManager.HasAnyElement(new TraitNames[]
				{
					unchecked((TraitNames)(-5175480303478029136L)),
					unchecked((TraitNames)(-5175480303478029248L)),
					unchecked((TraitNames)(-5175480303478029776L))
				}))
				{
					num += Hypnotizer.MakeSimWetSelf.kFailsBonusNeuroticLoserCoward;
				}
				bool tunedFailure = base.Target.GetTunedFailure(base.Actor, num, Hypnotizer.MakeSimWetSelf.kFailsChanceLuckyBonus, Hypnotizer.MakeSimWetSelf.kFailChanceUnluckyBonus);
				return tunedFailure;
			}

			/// <summary>
			/// This roll decides whether a failure is epic: a base chance of 50, with -20 for lucky
			/// and +30 for unlucky handed to GetTunedFailure.
			/// </summary>
			protected override bool GetIsEpicFailure(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeSimWetSelf.kEpicFailChance, Hypnotizer.MakeSimWetSelf.kEpicFailsChanceLuckyBonus, Hypnotizer.MakeSimWetSelf.kEpicFailChanceUnluckyBonus);
			}

			/// <summary>
			/// On an epic fail, the actor's bladder is set, not the target's. The value written is
			/// the bladder minimum read from simTarget's motives.
			/// </summary>
			protected override void OnEpicFail(Sim simTarget)
			{
				base.Actor.Motives.SetValue(CommodityKind.Bladder, simTarget.Motives.GetMin(CommodityKind.Bladder));
			}

			/// <summary>
			/// On success, the target's bladder drops to its minimum and their fun changes by -30.
			/// The actor's liking toward the target also changes by -30, and MpBody social feedback
			/// is sent to both Sims with the positive flag false.
			/// </summary>
			protected override void OnSuccessCommand(Sim simTarget)
			{
				simTarget.Motives.SetValue(CommodityKind.Bladder, simTarget.Motives.GetMin(CommodityKind.Bladder));
				simTarget.Motives.ChangeValue(CommodityKind.Fun, Hypnotizer.MakeSimWetSelf.kSuccessFunForTarget);
				Relationship relationship = base.Actor.GetRelationship(simTarget, true);
				relationship.LTR.UpdateLiking(Hypnotizer.MakeSimWetSelf.kSuccessRelationshipChange);
				SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.MpBody, base.Actor, simTarget, false, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
			}

			/// <summary>
			/// Relationship.Get may return null here, so the liking penalty and feedback are
			/// skipped entirely when no relationship object comes back.
			/// </summary>
			protected override void OnRejectCommand(Sim simTarget)
			{
				Relationship relationship = Relationship.Get(base.Actor, simTarget, true);
				if (relationship != null)
				{
					// The long-term relationship state is read before and after the -20 liking
					// change. This lets the WoohooMood feedback for both Sims report any shift in
					// relationship level caused by the penalty.
					LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
					relationship.LTR.UpdateLiking(Hypnotizer.MakeSimWetSelf.kFailRelationshipChange);
					LongTermRelationshipTypes currentLTR2 = relationship.LTR.CurrentLTR;
					SocialComponent.SetSocialFeedback(CommodityTypes.WoohooMood, base.Actor, false, 0, currentLTR, currentLTR2);
					SocialComponent.SetSocialFeedback(CommodityTypes.WoohooMood, simTarget, false, 0, currentLTR, currentLTR2);
				}
			}

			/// <summary>
			/// The base reaction runs first. After that, a 60 percent roll decides whether the
			/// target reacts angrily. When the roll misses, nothing more happens, whatever the
			/// outcome.
			/// </summary>
			protected override void PostCommandReaction(Sim simTarget, bool wasFail)
			{
				base.PostCommandReaction(simTarget, wasFail);
				if (!RandomUtil.RandomChance(Hypnotizer.MakeSimWetSelf.kSuccessChangeForAngry))
				{
					return;
				}
				// The relationship is fetched before the success check, so it is fetched even on a
				// failed command, where it goes unused.
				Relationship relationship = Relationship.Get(base.Actor, simTarget, true);
				// The angry reaction follows only a successful command. Enemies get a delayed
				// fight, Sims who are neither friends nor romantic get a slap, and friends or
				// romantic partners get an insult. Each delayed call receives the target first and
				// the actor second.
				if (!wasFail && simTarget != null)
				{
					if (relationship.AreEnemies())
					{
						this.Target.DelayedFight(simTarget, base.Actor);
						return;
					}
					if (!relationship.AreFriendsOrRomantic())
					{
						this.Target.DelayedSlap(simTarget, base.Actor);
						return;
					}
					this.Target.DelayedInsult(simTarget, base.Actor);
				}
			}
		}

		/// <summary>
		/// The command to make the target act like a chicken. A success raises fun and liking. Both
		/// an epic fail and a rejection give the chicken behaviour to the actor instead.
		/// </summary>
		private sealed class MakeActLikeChicken : HypnotizeInteractionBase
		{
			private sealed class Definition : HypnotizeInteractionBaseDefinition<Hypnotizer.MakeActLikeChicken>
			{
				protected override string GetInteractionName(Sim a, Hypnotizer target, InteractionObjectPair interaction)
				{
					return Hypnotizer.LocalizeString(a.IsFemale, "MakeActLikeChicken", new object[] { a });
				}

				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The definition adds nothing to the base test; availability comes from
					// HypnotizeInteractionBaseDefinition alone.
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}

			public static readonly InteractionDefinition Singleton = new Hypnotizer.MakeActLikeChicken.Definition();

			protected override string JazzSuccessString
			{
				get
				{
					return "HypnoChicken";
				}
			}

			protected override string JazzEpicFailString
			{
				get
				{
					return "FailedChicken";
				}
			}

			[TunableComment("Percent chance that interaction fails.  GPE default 20"), Tunable]
			private static float kFailChance = 20f;

			[Tunable, TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure).")]
			private static float kFailsChanceLuckyBonus = -5f;

			[Tunable, TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)")]
			private static float kFailChanceUnluckyBonus = 10f;

			[TunableComment("Percent chance that failed interaction fails epically.  GPE default 50"), Tunable]
			private static float kEpicFailChance = 50f;

			[TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -20 (making 30% chance of failure being epic failure)."), Tunable]
			private static float kEpicFailsChanceLuckyBonus = -20f;

			[Tunable, TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 30 (making 80% chance of failure being epic failure).")]
			private static float kEpicFailChanceUnluckyBonus = 30f;

			[TunableComment("Percent chance epic fail makes them vomit.  GPE default 25"), Tunable]
			private static float kEpicFailChanceSick = 25f;

			[TunableComment("Percent chance improvement for successfully wetting self if childish, absent minded, good sense of humor, inappropriate.  GPE default -15 (making 5% chance of failure)"), Tunable]
			private static float kFailsBonusIfMatchingTraits = -15f;

			[Tunable, TunableComment("When they successfully finish, how much fun they get.  GPE default 30")]
			private static float kSuccessFunForTarget = 30f;

			[TunableComment("When they successfully finish, how much should relationship change.  GPE default 30"), Tunable]
			private static float kSuccessRelationshipChange = 30f;

			/// <summary>
			/// The same pattern as MakeSimWetSelf, with a set of four trait values. A target with
			/// any of them has its base chance cut from 20 to 20 + -15 = 5, and the lucky and
			/// unlucky modifiers are again left to GetTunedFailure.
			/// </summary>
			protected override bool GetIsFailure(Sim simTarget)
			{
				float num = Hypnotizer.MakeActLikeChicken.kFailChance;
				if (simTarget.TraitManager.HasAnyElement(new TraitNames[]
				{
					unchecked((TraitNames)(-5175480303478029856L)),
					unchecked((TraitNames)(-5175480303478030000L)),
					unchecked((TraitNames)(-5175480303478029504L)),
					unchecked((TraitNames)(-5175480303478029344L))
				}))
				{
					num += Hypnotizer.MakeActLikeChicken.kFailsBonusIfMatchingTraits;
				}
				bool tunedFailure = base.Target.GetTunedFailure(base.Actor, num, Hypnotizer.MakeActLikeChicken.kFailsChanceLuckyBonus, Hypnotizer.MakeActLikeChicken.kFailChanceUnluckyBonus);
				return tunedFailure;
			}

			protected override bool GetIsEpicFailure(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeActLikeChicken.kEpicFailChance, Hypnotizer.MakeActLikeChicken.kEpicFailsChanceLuckyBonus, Hypnotizer.MakeActLikeChicken.kEpicFailChanceUnluckyBonus);
			}

			protected override bool GetIsEpicFailureSick(Sim simTarget)
			{
				// The vomit roll is again a flat 25 percent with no luck modifiers.
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeActLikeChicken.kEpicFailChanceSick, 0f, 0f);
			}

			/// <summary>
			/// An epic fail adds the Chicken buff to the actor, not to simTarget, so the hypnotist
			/// ends up acting out the command.
			/// </summary>
			protected override void OnEpicFail(Sim simTarget)
			{
				base.Actor.BuffManager.AddElement(BuffNames.Chicken, 0L);
			}

			protected override void OnRejectCommand(Sim simTarget)
			{
				// A rejected command has the same effect as an epic fail for this command: the
				// actor receives the Chicken buff.
				base.Actor.BuffManager.AddElement(BuffNames.Chicken, 0L);
			}

			/// <summary>
			/// A success adds 30 fun to the target and 30 liking from the actor. Social feedback is
			/// marked positive, in contrast with the negative feedback of MakeSimWetSelf.
			/// </summary>
			protected override void OnSuccessCommand(Sim simTarget)
			{
				simTarget.Motives.ChangeValue(CommodityKind.Fun, Hypnotizer.MakeActLikeChicken.kSuccessFunForTarget);
				Relationship relationship = base.Actor.GetRelationship(simTarget, true);
				relationship.LTR.UpdateLiking(Hypnotizer.MakeActLikeChicken.kSuccessRelationshipChange);
				SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.MpBody, base.Actor, simTarget, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
			}
		}

		/// <summary>
		/// The command to make the target dance. It has no trait modifier and no overrides for
		/// epic-fail or rejection effects in this class, so only success applies effects here.
		/// </summary>
		private sealed class MakeDance : HypnotizeInteractionBase
		{
			private sealed class Definition : HypnotizeInteractionBaseDefinition<Hypnotizer.MakeDance>
			{
				protected override string GetInteractionName(Sim a, Hypnotizer target, InteractionObjectPair interaction)
				{
					return Hypnotizer.LocalizeString(a.IsFemale, "MakeDance", new object[] { a });
				}

				protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}

			public static readonly InteractionDefinition Singleton = new Hypnotizer.MakeDance.Definition();

			protected override string JazzSuccessString
			{
				get
				{
					return "HypnoDance";
				}
			}

			protected override string JazzEpicFailString
			{
				get
				{
					return "FailedDance";
				}
			}

			[Tunable, TunableComment("Percent chance that interaction fails.  GPE default 20")]
			private static float kFailChance = 20f;

			[Tunable, TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure).")]
			private static float kFailsChanceLuckyBonus = -5f;

			[TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)"), Tunable]
			private static float kFailChanceUnluckyBonus = 10f;

			[Tunable, TunableComment("Percent chance that failed interaction fails epically.  GPE default 50")]
			private static float kEpicFailChance = 50f;

			[TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -20 (making 30% chance of failure being epic failure)."), Tunable]
			private static float kEpicFailsChanceLuckyBonus = -20f;

			[TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 30 (making 80% chance of failure being epic failure)."), Tunable]
			private static float kEpicFailChanceUnluckyBonus = 30f;

			[Tunable, TunableComment("On success, how much fun they get.  GPE default 30")]
			private static float kSuccessFunForTarget = 30f;

			[TunableComment("On success, how much should relationship change.  GPE default 30"), Tunable]
			private static float kSuccessRelationshipChange = 30f;

			[TunableComment("Percent chance epic fail makes them vomit.  GPE default 25"), Tunable]
			private static float kEpicFailChanceSick = 25f;

			protected override bool GetIsEpicFailureSick(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeDance.kEpicFailChanceSick, 0f, 0f);
			}

			protected override bool GetIsFailure(Sim simTarget)
			{
				// The plain tuned base chance of 20 is passed straight through. The lucky (-5) and
				// unlucky (+10) modifiers still go to GetTunedFailure.
				float failChance = Hypnotizer.MakeDance.kFailChance;
				bool tunedFailure = base.Target.GetTunedFailure(base.Actor, failChance, Hypnotizer.MakeDance.kFailsChanceLuckyBonus, Hypnotizer.MakeDance.kFailChanceUnluckyBonus);
				return tunedFailure;
			}

			protected override bool GetIsEpicFailure(Sim simTarget)
			{
				// This rolls whether a failure is epic, with a base of 50 and modifiers of -20 for
				// lucky and +30 for unlucky.
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeDance.kEpicFailChance, Hypnotizer.MakeDance.kEpicFailsChanceLuckyBonus, Hypnotizer.MakeDance.kEpicFailChanceUnluckyBonus);
			}

			/// <summary>
			/// A success gives the target 30 fun and the actor 30 liking, with positive MpBody
			/// feedback to both.
			/// </summary>
			protected override void OnSuccessCommand(Sim simTarget)
			{
				simTarget.Motives.ChangeValue(CommodityKind.Fun, Hypnotizer.MakeDance.kSuccessFunForTarget);
				Relationship relationship = base.Actor.GetRelationship(simTarget, true);
				relationship.LTR.UpdateLiking(Hypnotizer.MakeDance.kSuccessRelationshipChange);
				SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.MpBody, base.Actor, simTarget, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
			}
		}

		private sealed partial class MakeWeightlift : HypnotizeInteractionBase
		{
			/// <summary>
			/// Jazz keys for the weightlifting command. This part of the class reads tunables
			/// declared on MakeWeightlift but does not declare them itself.
			/// </summary>
			protected override string JazzSuccessString
			{
				get
				{
					return "HypnoWeights";
				}
			}

			protected override string JazzEpicFailString
			{
				get
				{
					return "FailedWeights";
				}
			}

			/// <summary>
			/// The base chance is lowered by kFailsBonusIfMatchingTraits when the target has any of
			/// the four listed trait values. The result is then rolled with this command's lucky
			/// and unlucky modifiers for the actor.
			/// </summary>
			protected override bool GetIsFailure(Sim simTarget)
			{
				float num = Hypnotizer.MakeWeightlift.kFailChance;
				if (simTarget.TraitManager.HasAnyElement(new TraitNames[]
				{
					unchecked((TraitNames)(-5175480303478029888L)),
					unchecked((TraitNames)(-5175480303478029952L)),
					unchecked((TraitNames)(-5175480303478029728L)),
					unchecked((TraitNames)(-5175480303478029648L))
				}))
				{
					num += Hypnotizer.MakeWeightlift.kFailsBonusIfMatchingTraits;
				}
				bool tunedFailure = base.Target.GetTunedFailure(base.Actor, num, Hypnotizer.MakeWeightlift.kFailsChanceLuckyBonus, Hypnotizer.MakeWeightlift.kFailChanceUnluckyBonus);
				return tunedFailure;
			}

			/// <summary>
			/// This rolls whether a failure is epic, using MakeWeightlift's own epic chance and
			/// luck modifiers.
			/// </summary>
			protected override bool GetIsEpicFailure(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeWeightlift.kEpicFailChance, Hypnotizer.MakeWeightlift.kEpicFailsChanceLuckyBonus, Hypnotizer.MakeWeightlift.kEpicFailChanceUnluckyBonus);
			}

			/// <summary>
			/// The vomit roll passes zero luck modifiers, so only kEpicFailChanceSick matters.
			/// </summary>
			protected override bool GetIsEpicFailureSick(Sim simTarget)
			{
				return base.Target.GetTunedFailure(base.Actor, Hypnotizer.MakeWeightlift.kEpicFailChanceSick, 0f, 0f);
			}

			/// <summary>
			/// A success raises the target's fun and the actor's liking by this command's tuned
			/// amounts, with positive social feedback to both Sims.
			/// </summary>
			protected override void OnSuccessCommand(Sim simTarget)
			{
				simTarget.Motives.ChangeValue(CommodityKind.Fun, Hypnotizer.MakeWeightlift.kSuccessFunForTarget);
				Relationship relationship = base.Actor.GetRelationship(simTarget, true);
				relationship.LTR.UpdateLiking(Hypnotizer.MakeWeightlift.kSuccessRelationshipChange);
				SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.MpBody, base.Actor, simTarget, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
			}

			/// <summary>
			/// A rejected weightlift command also gives the actor the Chicken buff, reusing the
			/// chicken command's penalty.
			/// </summary>
			protected override void OnRejectCommand(Sim simTarget)
			{
				base.Actor.BuffManager.AddElement(BuffNames.Chicken, 0L);
			}
		}
	}
}
