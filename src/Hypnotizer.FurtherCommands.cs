/*
 * Defines hypnotist commands as nested interactions of Hypnotizer: weightlifting, air guitar,
 * stealing a kiss and waking. Each is a HypnotizeInteractionBase subclass that overrides failure
 * checks and outcome handlers, and MakeActUninhibited picks one of six commands at random and
 * pushes it as a continuation. Each command pairs a private Definition, reached through a static
 * Singleton, that builds the menu name with LocalizeString and decides availability in Test.
 * Failure checks turn tunable percentages into a yes or no through Target.GetTunedFailure, with
 * the actor's luck modifiers passed along. PerformTrick gains a public volunteer field and a
 * write-only setter for its current trick.
 */
#region

using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interface;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Telemetry;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

#endregion

namespace Sims3.Store.Objects
{
    public partial class Hypnotizer : GenericPerformanceObject
    {
        #region NestingClass - MakeWeightlift

        private partial class MakeWeightlift : HypnotizeInteractionBase
        {
            /// <summary>
            /// The new modifier hides the inherited Singleton, so this command has its own shared
            /// definition instance; MakeActUninhibited refers to it when choosing a random command.
            /// </summary>
            new public static readonly InteractionDefinition Singleton = new Definition();

            #region Nested Types

            /// <summary>
            /// Generic on MakeWeightlift, so the definition is tied to this interaction type; it
            /// only renames the interaction and passes its Test through to the base definition.
            /// </summary>
            private new class Definition : HypnotizeInteractionBaseDefinition<MakeWeightlift>
            {
                protected override string GetInteractionName(Sim a, Hypnotizer target,
                                                             InteractionObjectPair interaction)
                {
                    // The localization key is picked by the actor's gender, and the actor is
                    // passed as the only format argument.
                    return LocalizeString(a.IsFemale, "MakeWeightlift", new object[] {a});
                }

                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Availability is exactly the shared hypnotize-command test; this command adds
                    // no extra condition.
                    return (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }

            #endregion

            #region Parameters

            /// <summary>
            /// Base percent chance of a normal failure; the two fields below are the lucky and
            /// unlucky modifiers handed along with it, 20 - 5 = 15 and 20 + 10 = 30 per the tunable
            /// notes.
            /// </summary>
            [Tunable, TunableComment("Percent chance that interaction fails.  GPE default 20")]
            private static float kFailChance = 20f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure).")
            ]
            private static float kFailsChanceLuckyBonus = -5f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)")
            ]
            private static float kFailChanceUnluckyBonus = 10f;

            /// <summary>
            /// A second, separate chance that applies to the epic case, with its own luck modifiers
            /// below: 50 - 20 = 30 for lucky, 50 + 30 = 80 for unlucky.
            /// </summary>
            [Tunable, TunableComment("Percent chance that failed interaction fails epically.  GPE default 50")]
            private static float kEpicFailChance = 50f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -20 (making 30% chance of failure being epic failure).")
            ]
            private static float kEpicFailsChanceLuckyBonus = -20f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 30 (making 80% chance of failure being epic failure).")
            ]
            private static float kEpicFailChanceUnluckyBonus = 30f;


            /// <summary>
            /// Added to kFailChance when the target has one of the listed traits: 20 + (-15) = 5
            /// before luck is applied.
            /// </summary>
            [Tunable,
             TunableComment("Percent chance improvement for successfully if matching traits.  GPE default -15 (making 5% chance of failure)"
                )]
            private static float kFailsBonusIfMatchingTraits = -15f;

            /// <summary>
            /// Fun motive change and liking change given on success, both positive 30.
            /// </summary>
            [Tunable, TunableComment("On success, how much fun they get.  GPE default 30")]
            private static float kSuccessFunForTarget = 30f;

            [Tunable,
             TunableComment("On success, how much should relationship change.  GPE default 30")]
            private static float kSuccessRelationshipChange = 30f;

            /// <summary>
            /// Chance rolled with no luck modifiers for the epic fail to also make the target sick.
            /// </summary>
            [Tunable, TunableComment("Percent chance epic fail makes them vomit.  GPE default 25")]
            private static float kEpicFailChanceSick = 25f;

            #endregion
        }

        #endregion

        #region NestingClass - MakeAirGuitar

        /// <summary>
        /// Hypnotizes the target into air guitar; success raises the target's fun, liking, Guitar
        /// and Charisma, while an epic fail flusters the hypnotist and gives the same skill boosts
        /// to the hypnotist instead.
        /// </summary>
        private class MakeAirGuitar : HypnotizeInteractionBase
        {
            /// <summary>
            /// Hides the inherited Singleton so MakeAirGuitar has its own shared definition, listed
            /// among MakeActUninhibited's random choices.
            /// </summary>
            new public static readonly InteractionDefinition Singleton = new Definition();

            #region Nested Types

            private new class Definition : HypnotizeInteractionBaseDefinition<MakeAirGuitar>
            {
                protected override string GetInteractionName(Sim a, Hypnotizer target,
                                                             InteractionObjectPair interaction)
                {
                    // Gender-specific localized name with the actor as the format argument.
                    return LocalizeString(a.IsFemale, "MakeAirGuitar", new object[] {a});
                }

                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // No command-specific condition; availability is the base hypnotize test.
                    return (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }

            #endregion

            #region Parameters

            /// <summary>
            /// Same failure tunables and defaults as MakeWeightlift, kept as separate statics so
            /// each command can be tuned on its own.
            /// </summary>
            [Tunable, TunableComment("Percent chance that interaction fails.  GPE default 20")]
            private static float kFailChance = 20f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure).")
            ]
            private static float kFailsChanceLuckyBonus = -5f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)")
            ]
            private static float kFailChanceUnluckyBonus = 10f;

            [Tunable, TunableComment("Percent chance that failed interaction fails epically.  GPE default 50")]
            private static float kEpicFailChance = 50f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -20 (making 30% chance of failure being epic failure).")
            ]
            private static float kEpicFailsChanceLuckyBonus = -20f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 30 (making 80% chance of failure being epic failure).")
            ]
            private static float kEpicFailChanceUnluckyBonus = 30f;


            /// <summary>
            /// Subtracted from kFailChance when any trait in GetIsFailure's list matches, giving 20
            /// + (-15) = 5 before luck.
            /// </summary>
            [Tunable,
             TunableComment("Percent chance improvement for success if traits match.  GPE default -15 (making 5% chance of failure)"
                )]
            private static float kFailsBonusIfMatchingTraits = -15f;

            [Tunable, TunableComment("On success, how much fun they get.  GPE default 30")]
            private static float kSuccessFunForTarget = 30f;

            [Tunable,
             TunableComment("On success, how much should relationship change.  GPE default 30")]
            private static float kSuccessRelationshipChange = 30f;

            [Tunable, TunableComment("Percent chance epic fail makes them vomit.  GPE default 25")]
            private static float kEpicFailChanceSick = 25f;

            /// <summary>
            /// The same amount is used four times: Guitar and Charisma points for the target on
            /// success, and for the hypnotist on epic fail.
            /// </summary>
            [Tunable, TunableComment("Amount to boost the guitar skill on success")]
            private static float kGuitarSkillBoost = 50f;

            #endregion

            #region Overrides

            /// <summary>
            /// Name reported for the success outcome.
            /// </summary>
            protected override String JazzSuccessString
            {
                get { return ("HypnoGuitar"); }
            }

            /// <summary>
            /// Name reported for the epic fail outcome; no separate JazzFailString is overridden
            /// here.
            /// </summary>
            protected override String JazzEpicFailString
            {
                get { return ("FailedGuitar"); }
            }


            /// <summary>
            /// Normal failure check. Example: a Neat target gives 20 + (-15) = 5, then
            /// GetTunedFailure adds the actor's lucky (-5) or unlucky (+10) modifier per the
            /// tunable notes.
            /// </summary>
            protected override bool GetIsFailure(Sim simTarget)
            {
                float baseFailChance = kFailChance;
                // For this one, traits mean that you get a bonus.
                if (simTarget.TraitManager.HasAnyElement(new TraitNames[]
                                                             {
                                                                 TraitNames.Clumsy, TraitNames.Unlucky,
                                                                 TraitNames.Insensitive,
                                                                 TraitNames.Dependent, TraitNames.Neat
                                                             }))
                {
                    // Applied at most once, however many of the listed traits match, because
                    // HasAnyElement is a single yes or no.
                    baseFailChance += kFailsBonusIfMatchingTraits;
                }

                // Luck comes from Actor, the hypnotist, not from simTarget, so only the target's
                // traits and the hypnotist's luck shape the roll.
                bool isFailure = Target.GetTunedFailure(Actor, baseFailChance, kFailsChanceLuckyBonus,
                                                        kFailChanceUnluckyBonus);


                return isFailure;
            }

            /// <summary>
            /// Epic failure is its own roll on kEpicFailChance, independent of the trait bonus used
            /// in GetIsFailure.
            /// </summary>
            protected override bool GetIsEpicFailure(Sim simTarget)
            {
                return Target.GetTunedFailure(Actor, kEpicFailChance, kEpicFailsChanceLuckyBonus,
                                              kEpicFailChanceUnluckyBonus);
            }

            protected override bool GetIsEpicFailureSick(Sim simTarget)
            {
                // Zero lucky and unlucky modifiers mean a flat 25 percent regardless of luck.
                return Target.GetTunedFailure(Actor, kEpicFailChanceSick, 0, 0);
            }

            /// <summary>
            /// Order matters for the skills: each skill element is added when missing before
            /// AddSkillPoints, so a target who never had Guitar or Charisma still receives the
            /// points.
            /// </summary>
            protected override void OnSuccessCommand(Sim simTarget)
            {
                simTarget.Motives.ChangeValue(CommodityKind.Fun, kSuccessFunForTarget);

                // Passing true to GetRelationship creates the relationship if none exists, so rel
                // can be used directly for the liking update.
                Relationship rel = Actor.GetRelationship(simTarget, true);
                rel.LTR.UpdateLiking(kSuccessRelationshipChange);
                // Marks the social as a positive Friendly exchange for both sims; the reject
                // handlers in this file pass false.
                SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, Actor, simTarget, true);

                if (!simTarget.SkillManager.HasElement(SkillNames.Guitar))
                    simTarget.SkillManager.AddElement(SkillNames.Guitar);
                simTarget.SkillManager.AddSkillPoints(SkillNames.Guitar, kGuitarSkillBoost);

                if (!simTarget.SkillManager.HasElement(SkillNames.Charisma))
                    simTarget.SkillManager.AddElement(SkillNames.Charisma);
                simTarget.SkillManager.AddSkillPoints(SkillNames.Charisma, kGuitarSkillBoost);
            }

            /// <summary>
            /// A plain rejection only flusters the hypnotist; the target's motives, relationship
            /// and skills are left alone.
            /// </summary>
            protected override void OnRejectCommand(Sim simTarget)
            {
                Actor.BuffManager.AddElement(BuffNames.Flustered, Origin.None);
            }

            /// <summary>
            /// Besides the Flustered buff, the hypnotist rather than the target receives the Guitar
            /// and Charisma points, again adding each skill first if missing.
            /// </summary>
            protected override void OnEpicFail(Sim simTarget)
            {
                Actor.BuffManager.AddElement(BuffNames.Flustered, Origin.None);

                if (!Actor.SkillManager.HasElement(SkillNames.Guitar))
                    Actor.SkillManager.AddElement(SkillNames.Guitar);
                Actor.SkillManager.AddSkillPoints(SkillNames.Guitar, kGuitarSkillBoost);

                if (!Actor.SkillManager.HasElement(SkillNames.Charisma))
                    Actor.SkillManager.AddElement(SkillNames.Charisma);
                Actor.SkillManager.AddSkillPoints(SkillNames.Charisma, kGuitarSkillBoost);
            }

            #endregion
        }

        #endregion

        #region NestingClass - MakeStealKiss

        /// <summary>
        /// Makes the target steal a kiss from the hypnotist; success counts as a kiss and can set
        /// first kisses, rejection lowers liking and creeps out the target, and a failed command
        /// ends in a delayed fight.
        /// </summary>
        private class MakeStealKiss : HypnotizeInteractionBase
        {
            /// <summary>
            /// Separate shared definition for this command, also one of the random picks in
            /// MakeActUninhibited.
            /// </summary>
            new public static readonly InteractionDefinition Singleton = new Definition();

            #region Nested Types

            /// <summary>
            /// Unlike the other commands here, its Test does not call the base test but asks the
            /// Hypnotizer through StealKissTest.
            /// </summary>
            private new class Definition : HypnotizeInteractionBaseDefinition<MakeStealKiss>
            {
                protected override string GetInteractionName(Sim a, Hypnotizer target,
                                                             InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "MakeStealKiss", new object[] {a});
                }

                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The availability rule for kissing lives on the Hypnotizer, and the autonomy
                    // flag and tooltip callback are ignored.
                    return target.StealKissTest(a);
                }
            }

            #endregion

            #region Parameters

            /// <summary>
            /// Same normal-failure tunables as the other commands; there are no epic tunables
            /// because both epic checks below return false.
            /// </summary>
            [Tunable, TunableComment("Percent chance that interaction fails.  GPE default 20")]
            private static float kFailChance = 20f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for lucky.  GPE default -5 (making 15% chance of failure).")
            ]
            private static float kFailsChanceLuckyBonus = -5f;

            [Tunable,
             TunableComment("Percent chance that interaction fails, modifier for unlucky.  GPE default 10 (making 30% chance of failure)")
            ]
            private static float kFailChanceUnluckyBonus = 10f;

            [Tunable,
             TunableComment("Percent chance improvement for success if matching traits.  GPE default -15 (making 5% chance of failure)"
                )]
            private static float kFailsBonusIfMatchingTraits = -15f;

            [Tunable, TunableComment("On success, how much fun they get.  GPE default 30")]
            private static float kSuccessFunForTarget = 30f;

            [Tunable,
             TunableComment("On success, how much should relationship change.  GPE default 30")]
            private static float kSuccessRelationshipChange = 30f;

            /// <summary>
            /// Negative liking change applied in OnRejectCommand.
            /// </summary>
            [Tunable, TunableComment("On fail, how much should relationship change.  GPE default -30")]
            private static float kFailRelationshipChange = -30f;

            #endregion

            #region Overrides

            /// <summary>
            /// Success and failure use different names; fail and epic fail share FightKiss.
            /// </summary>
            protected override String JazzSuccessString
            {
                get { return ("HypnoKiss"); }
            }

            protected override String JazzFailString
            {
                get { return ("FightKiss"); }
            }

            protected override String JazzEpicFailString
            {
                get { return ("FightKiss"); }
            }

            /// <summary>
            /// Normal failure check with its own trait list; a Paranoid target gives 20 + (-15) = 5
            /// before the hypnotist's luck modifiers.
            /// </summary>
            protected override bool GetIsFailure(Sim simTarget)
            {
                float baseFailChance = kFailChance;
                // For this one, traits mean that you get a bonus.
                if (simTarget.TraitManager.HasAnyElement(new TraitNames[]
                                                             {
                                                                 TraitNames.Paranoid, TraitNames.Nocturnal,
                                                                 TraitNames.Intimidating
                                                             }))
                {
                    baseFailChance += kFailsBonusIfMatchingTraits;
                }

                bool isFailure = Target.GetTunedFailure(Actor, baseFailChance, kFailsChanceLuckyBonus,
                                                        kFailChanceUnluckyBonus);


                return isFailure;
            }

            /// <summary>
            /// Epic failure never happens for this command, so only success and rejection outcomes
            /// apply.
            /// </summary>
            protected override bool GetIsEpicFailure(Sim simTarget)
            {
                return false;
            }

            /// <summary>
            /// Never sick either, consistent with the epic check above.
            /// </summary>
            protected override bool GetIsEpicFailureSick(Sim simTarget)
            {
                return false;
            }

            /// <summary>
            /// Rewards fun and liking like the air guitar command, then records the kiss and
            /// handles first kisses and romantic reactions.
            /// </summary>
            protected override void OnSuccessCommand(Sim simTarget)
            {
                simTarget.Motives.ChangeValue(CommodityKind.Fun, kSuccessFunForTarget);

                Relationship rel = Actor.GetRelationship(simTarget, true);
                rel.LTR.UpdateLiking(kSuccessRelationshipChange);
                SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, Actor, simTarget, true);

                // Both first-kiss flags are read before the kiss event is sent and before either
                // SetFirstKiss call, so the two checks below use the state from before this kiss.
                bool actorHadFirstKiss = Actor.SimDescription.HadFirstKiss;
                bool simTargetHadFirstKiss = simTarget.SimDescription.HadFirstKiss;

                // Reported as a kKissedSim social event named Kiss; the rejection path sends the
                // same event with the sixth argument false instead of true.
                EventTracker.SendEvent(new SocialEvent(EventTypeId.kKissedSim, Actor, simTarget, "Kiss", false, true,
                                                       false, CommodityTypes.Undefined));

                // Each sim who had no first kiss gets WonderfulKiss and records the other sim as
                // their first kiss; both can happen in one success.
                if (!actorHadFirstKiss)
                {
                    Actor.BuffManager.AddElement(BuffNames.WonderfulKiss, Origin.FromSocialization);
                    Actor.SimDescription.SetFirstKiss(simTarget.SimDescription);
                }

                if (!simTargetHadFirstKiss)
                {
                    simTarget.BuffManager.AddElement(BuffNames.WonderfulKiss, Origin.FromSocialization);
                    simTarget.SimDescription.SetFirstKiss(Actor.SimDescription);
                }

                // If either sim is Romantic, both get BeingKissed, not just the Romantic one.
                if (simTarget.TraitManager.HasElement(TraitNames.Romantic) ||
                    Actor.TraitManager.HasElement(TraitNames.Romantic))
                {
                    simTarget.BuffManager.AddElement(BuffNames.BeingKissed, Origin.None);
                    Actor.BuffManager.AddElement(BuffNames.BeingKissed, Origin.None);
                }
            }

            /// <summary>
            /// Rejection flusters the hypnotist, drops liking by kFailRelationshipChange (-30 by
            /// default), marks the social as negative and still reports the kiss event.
            /// </summary>
            protected override void OnRejectCommand(Sim simTarget)
            {
                Actor.BuffManager.AddElement(BuffNames.Flustered, Origin.None);

                Relationship rel = Actor.GetRelationship(simTarget, true);
                rel.LTR.UpdateLiking(kFailRelationshipChange);
                SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, Actor, simTarget, false);

                EventTracker.SendEvent(new SocialEvent(EventTypeId.kKissedSim, Actor, simTarget, "Kiss", false, false,
                                                       false, CommodityTypes.Undefined));

                // The as-cast yields null when the buff is missing or is not a
                // BuffInstanceCreepedOut, which triggers the add below.
                BuffCreepedOut.BuffInstanceCreepedOut creep =
                    simTarget.BuffManager.GetElement(BuffNames.CreepedOut) as
                    BuffCreepedOut.BuffInstanceCreepedOut;
                if (creep == null)
                {
                    simTarget.BuffManager.AddElement(BuffNames.CreepedOut, Origin.FromSocialization);
                    // Fetched again after adding so the new instance can be tagged; if it is still
                    // null the tagging is skipped.
                    creep =
                        simTarget.BuffManager.GetElement(BuffNames.CreepedOut) as
                        BuffCreepedOut.BuffInstanceCreepedOut;
                }

                // Records the hypnotist as the sim who caused the creeped-out feeling, whether the
                // buff was just added or already present.
                if (creep != null)
                    creep.mCreepySim = Actor.SimDescription;
            }

            /// <summary>
            /// Base reaction runs first; only a failed command with a non-null target then starts a
            /// delayed fight between target and hypnotist.
            /// </summary>
            protected override void PostCommandReaction(Sim simTarget, bool wasFail)
            {
                base.PostCommandReaction(simTarget, wasFail);

                if (wasFail && simTarget != null)
                {
                    Target.DelayedFight(simTarget, Actor);
                }
            }

            #endregion
        }

        #endregion

        #region NestingClass - MakeAwake

        /// <summary>
        /// Wakes the target: it cannot fail, ends with WakeBoring, and on success only removes the
        /// Asleep buff.
        /// </summary>
        private class MakeAwake : HypnotizeInteractionBase
        {
            /// <summary>
            /// Own shared definition; not among the commands MakeActUninhibited picks from.
            /// </summary>
            new public static readonly InteractionDefinition Singleton = new Definition();

            #region Nested Types

            private new class Definition : HypnotizeInteractionBaseDefinition<MakeAwake>
            {
                protected override string GetInteractionName(Sim a, Hypnotizer target,
                                                             InteractionObjectPair interaction)
                {
                    // Gender-specific localized name with the actor as the format argument.
                    return LocalizeString(a.IsFemale, "MakeAwake", new object[] {a});
                }

                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Availability is the base hypnotize test only.
                    return (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Success and epic fail share the HypnoWake name, though the epic case never occurs
            /// since the checks return false.
            /// </summary>
            protected override String JazzSuccessString
            {
                get { return ("HypnoWake"); }
            }

            protected override String JazzEpicFailString
            {
                get { return ("HypnoWake"); }
            }

            /// <summary>
            /// Overrides how a successful command ends, choosing WakeBoring.
            /// </summary>
            protected override EndCommandAs GetEndCommandAsSuccess()
            {
                return (EndCommandAs.WakeBoring);
            }

            /// <summary>
            /// All three failure checks return false, so the outcome is always success.
            /// </summary>
            protected override bool GetIsFailure(Sim simTarget)
            {
                return false;
            }

            protected override bool GetIsEpicFailure(Sim simTarget)
            {
                return false;
            }

            protected override bool GetIsEpicFailureSick(Sim simTarget)
            {
                return false;
            }

            protected override void OnSuccessCommand(Sim simTarget)
            {
                // The single effect of success: the Asleep buff is removed from the target.
                simTarget.BuffManager.RemoveElement(BuffNames.Asleep);
            }

            #endregion
        }

        #endregion

        #region NestingClass - MakeActUninhibited

        /// <summary>
        /// A plain interaction, not a HypnotizeInteractionBase, that does nothing itself but hands
        /// off to one randomly chosen hypnotize command.
        /// </summary>
        private class MakeActUninhibited : Sims3.Gameplay.Interactions.Interaction<Sim, Hypnotizer>
        {
            /// <summary>
            /// Own shared definition, separate from the commands it dispatches to.
            /// </summary>
            public new static readonly InteractionDefinition Singleton = new Definition();

            #region Nested Types

            /// <summary>
            /// Definition for the dispatcher; its availability comes from the Hypnotizer's
            /// GiveCommandBaseTest rather than from a command-specific test.
            /// </summary>
            private new class Definition : InteractionDefinition<Sim, Hypnotizer, MakeActUninhibited>
            {
                protected override bool Test(Sim a, Hypnotizer target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only the base command test is checked here, not the chosen command's own
                    // test such as StealKissTest.
                    return (target.GiveCommandBaseTest(a));
                }

                protected override string GetInteractionName(Sim a, Hypnotizer target,
                                                             InteractionObjectPair interaction)
                {
                    // Localized under the key MakeUninhibited, picked by the actor's gender.
                    return LocalizeString(a.IsFemale, "MakeUninhibited", new object[] {a});
                }
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Builds the list of six command singletons, picks one at random and returns whether
            /// pushing it as a continuation succeeded, so Run succeeds only if that push does.
            /// </summary>
            protected override bool Run()
            {
                // MakeAwake is left out, so the random command is always one of these six.
                InteractionDefinition[] consideredCommands = new InteractionDefinition[]
                                                                 {
                                                                     MakeSimWetSelf.Singleton,
                                                                     MakeActLikeChicken.Singleton,
                                                                     MakeDance.Singleton,
                                                                     MakeWeightlift.Singleton,
                                                                     MakeAirGuitar.Singleton,
                                                                     MakeStealKiss.Singleton
                                                                 };

                InteractionDefinition chosenCommand = RandomUtil.GetRandomObjectFromList(consideredCommands);
                return (TryPushAsContinuation(chosenCommand));
            }

            /// <summary>
            /// Adds no cleanup of its own beyond the base class.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
            }

            #endregion
        }

        #endregion
        
        #region NestingClass - PerformTrick

        public partial class PerformTrick : Interaction<Sim, Hypnotizer>
        {
            /// <summary>
            /// Public field for the volunteer sim taking part in the trick.
            /// </summary>
            public Sim mVolunteerSim;

            /// <summary>
            /// Write-only: stores the given trick in mCurrentTrick and offers no getter.
            /// </summary>
            public Trick CurrentTrick
            {
                set { mCurrentTrick = value; }
            }
        }

        #endregion
    }
}
