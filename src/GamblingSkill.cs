/*
 * Tracks a Sim's casino record as a custom skill and turns the results into moodlets. Callers
 * report each outcome through Win or Loss. These update the counters, a decaying distraction level
 * and a weighted average of recent results, then ApplyWinLossBuffs swaps the result moodlets to
 * match that average. Distraction raises the distraction level and adds an annoyed, distracted or
 * ego-boost moodlet depending on the level and the Sim's traits; the three buff classes set the
 * level back to zero when their moodlet is removed. The counters are saved and loaded under fixed
 * keys, copied across on travel, and shown in the skill journal through small tracked-stat
 * wrappers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilder;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Socializing.SocialComponents;
using Sims3.Gameplay.Objects.Plumbing;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Game object that holds the skill, buff types and localization helper as nested members; its
    /// own creation and startup hooks add nothing beyond the base behaviour.
    /// </summary>
    [RuntimeExport]
    public class GamblingSkill : Sims3.Gameplay.Abstracts.GameObject
    {
        /// <summary>
        /// Numeric id that the buff classes cast to SkillNames to find this skill in a Sim's
        /// SkillManager; it has to match the id the skill is registered under for that lookup to
        /// find it.
        /// </summary>
        private const ulong kGamblingSkillStoreGUID = 12874146UL;

        /// <summary>
        /// Prefixes the entry name with sLocalizationKey and a colon, so "GamesWon" becomes
        /// "Store/Objects/GamblingSkill:GamesWon"; the parameters fill the placeholders of the
        /// localized text.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public GamblingSkill()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
        }

        #region UI Loc key

        /// <summary>
        /// Drops the first six characters of the namespace, "Sims3.", and turns dots into slashes,
        /// so "Sims3.Store.Objects" becomes "Store/Objects" and the key is
        /// "Store/Objects/GamblingSkill"; renaming the namespace or class changes every key built
        /// by LocalizeString.
        /// </summary>
        static readonly string sLocalizationKey = typeof(GamblingSkill).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(GamblingSkill).Name;

        #endregion

        #region Gamescript

        /// <summary>
        /// Moodlet added by Distraction once the level passes the distraction threshold; when it
        /// ends, the owner's distraction level is cleared, so later annoyances count up from zero
        /// again.
        /// </summary>
        public class DistractedBuffStore : Sims3.Gameplay.ActorSystems.Buff
        {
            public DistractedBuffStore(Sims3.Gameplay.ActorSystems.Buff.BuffData info)
                : base(info)
            {
            }

            public override void OnRemoval(Sims3.Gameplay.ActorSystems.BuffManager bm, Sims3.Gameplay.ActorSystems.BuffInstance bi)
            {
                // The actor and the skill are each checked for null, so removal from a Sim without
                // this skill does nothing.
                Sim sim = bm.Actor;
                if (sim != null)
                {
                    GamblingSkillStore skill = sim.SkillManager.GetSkill<GamblingSkillStore>((SkillNames)kGamblingSkillStoreGUID);
                    if (skill != null)
                    {
                        skill.DistractionLevel = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Moodlet added by Distraction above the annoyed threshold; its removal clears the
        /// distraction level just as the distracted moodlet's does.
        /// </summary>
        public class AnnoyedBuffStore : Sims3.Gameplay.ActorSystems.Buff
        {
            public AnnoyedBuffStore(Sims3.Gameplay.ActorSystems.Buff.BuffData info)
                : base(info)
            {
            }

            public override void OnRemoval(Sims3.Gameplay.ActorSystems.BuffManager bm, Sims3.Gameplay.ActorSystems.BuffInstance bi)
            {
                Sim sim = bm.Actor;
                if (sim != null)
                {
                    GamblingSkillStore skill = sim.SkillManager.GetSkill<GamblingSkillStore>((SkillNames)kGamblingSkillStoreGUID);
                    if (skill != null)
                    {
                        skill.DistractionLevel = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Moodlet given on every Distraction call to Sims with one of the listed traits; its
        /// removal also zeroes the distraction level, which Distraction raises for these Sims as
        /// well.
        /// </summary>
        public class EgoBoostBuffStore : Sims3.Gameplay.ActorSystems.Buff
        {
            public EgoBoostBuffStore(Sims3.Gameplay.ActorSystems.Buff.BuffData info)
                : base(info)
            {
            }

            public override void OnRemoval(Sims3.Gameplay.ActorSystems.BuffManager bm, Sims3.Gameplay.ActorSystems.BuffInstance bi)
            {
                Sim sim = bm.Actor;
                if (sim != null)
                {
                    GamblingSkillStore skill = sim.SkillManager.GetSkill<GamblingSkillStore>((SkillNames)kGamblingSkillStoreGUID);
                    if (skill != null)
                    {
                        skill.DistractionLevel = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Skill whose state is six values: win and loss counts, money totals, a weighted average
        /// of recent results, and a distraction level. Win, Loss and Distraction are the gameplay
        /// entry points; the remaining members serve saving, travel, the journal and level-up
        /// feedback.
        /// </summary>
        public class GamblingSkillStore : Skill
        {
            /// <summary>
            /// The first is returned by GetSkillHash; the other six are the property keys under
            /// which ExportContent and ImportContent store each field, so both sides must use the
            /// same constant.
            /// </summary>
            const uint kIDHashGamblingSkill = 0xA8A02DD1;
            const uint kIDHashWins = 0xA8A02DD2;
            const uint kIDHashLosses = 0xA8A02DD3;
            const uint kIDHashMoneyMade = 0xA8A02DD4;
            const uint kIDHashMoneyLost = 0xA8A02DD5;
            const uint kIDHashFloatingAverage = 0xA8A02DD6;
            const uint kIDHashDistractionLevel = 0xA8A02DD7;

            #region define CASP ID here
            /// <summary>
            /// Buff ids passed to the Sim's BuffManager for adding, removing and checking moodlets;
            /// the first four are used by ApplyWinLossBuffs, the other three by Distraction.
            /// </summary>
            ulong kWinningStreakStore = 11132721365296021507UL;
            ulong kWinningStore = 11132721365296021508UL;
            ulong kLosingStore = 11132721365296021509UL;
            ulong kLosingStreakStore = 11132721365296021510UL;
            ulong kDistractedStore = 11132721365296021511UL;
            ulong kAnnoyedStore = 11132721365296021512UL;
            ulong kEgoBoostStore = 11132721365296021513UL;
            #endregion

            #region tunables
            /// <summary>
            /// The four percent thresholds below are compared with the weighted average and must
            /// stay ordered from losing streak up to winning streak for every branch of
            /// ApplyWinLossBuffs to be reachable.
            /// </summary>
            [Tunable, TunableComment("Multiplier when winning.  GPE default:90%")]
            static float kDistractionChangeMultiplierAfterWin = .9f;

            [Tunable, TunableComment("Added value after loss.  GPE default 2")]
            static float kDistractionChangeAfterLoss = 2f;

            [Tunable, TunableComment("Added value after annoying sim.  GPE default 10")]
            static float kDistractionChangeAfterAnnoyance = 10f;

            [Tunable, TunableComment("Level needed to become distracted or get the ego boost")]
            static float kDistractionMoodletThreshold = 30f;

            [Tunable, TunableComment("Level needed to become annoyed rather than distracted")]
            static float kAnnoyedMoodletThreshold = 50f;

            [Tunable, TunableComment("percent threshold to be on a winning streak")]
            static float kWinningStreakThreshold = 50f;

            [Tunable, TunableComment("percent threshold to be winning")]
            static float kWinningThreshold = 25f;

            [Tunable, TunableComment("percent threshold to be losing")]
            static float kLosingThreshold = -25f;

            [Tunable, TunableComment("percent threshold to be on losing streak")]
            static float kLosingStreakThreshold = -50f;

            /// <summary>
            /// Divisor for the average: each result keeps (n-1)/n of the old value and adds or
            /// subtracts 100/n, so with 8 a game shifts it by 12.5 plus an eighth of its current
            /// value; it must be above zero.
            /// </summary>
            [Tunable, TunableComment("Streak length")]
            static float kNumGamesInStreak = 8;
            #endregion

            int mWins;
            int mLosses;
            int mMoneyMade;
            int mMoneyLost;
            /// <summary>
            /// Weighted share of recent games won minus lost, in percent, staying between -100 and
            /// 100 when it starts there; updated by Win and Loss and read only by
            /// ApplyWinLossBuffs.
            /// </summary>
            float mFloatingAverage;
            /// <summary>
            /// Grows by 2 per loss and 10 per Distraction call, shrinks by 10% per win, and is set
            /// to zero by the three buff classes when their moodlet ends.
            /// </summary>
            float mDistractionLevel;

            public float DistractionLevel
            {
                get
                {
                    return mDistractionLevel;
                }
                set
                {
                    mDistractionLevel = value;
                }
            }

            #region TrackedStats

            /// <summary>
            /// Each journal entry keeps a reference to the skill and formats the live counter when
            /// Description is read, so it never shows a stale copy.
            /// </summary>
            private class GamesWon : ITrackedStat
            {
                GamblingSkillStore mSkill;

                public GamesWon(GamblingSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString("GamesWon", mSkill.mWins);
                    }
                }

            }

            private class GamesLost : ITrackedStat
            {
                GamblingSkillStore mSkill;

                public GamesLost(GamblingSkillStore skill)
                {
                    mSkill = skill;
                }


                public string Description
                {
                    get
                    {
                        return LocalizeString("GamesLost", mSkill.mLosses);
                    }
                }
            }

            private class MoneyMade : ITrackedStat
            {
                GamblingSkillStore mSkill;

                public MoneyMade(GamblingSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString("MoneyMade", mSkill.mMoneyMade);
                    }
                }
            }

            private class MoneyLost : ITrackedStat
            {
                GamblingSkillStore mSkill;

                public MoneyLost(GamblingSkillStore skill)
                {
                    mSkill = skill;
                }
                public string Description
                {
                    get
                    {
                        return LocalizeString("MoneyLost", mSkill.mMoneyLost);
                    }
                }
            }

            /// <summary>
            /// Not saved; CreateSkillJournalInfo builds the list, and TrackedStats returns null
            /// until it has run.
            /// </summary>
            [Persistable(false)]
            List<ITrackedStat> mTrackedStats;
            #endregion

            #region Methods

            /// <summary>
            /// Construct a skill
            /// </summary>
            /// <param name="guid">The skill GUID to construct</param>
            public GamblingSkillStore(Sims3.Gameplay.Skills.SkillNames guid)
                : base(guid)
            {
            }

            /// <summary>
            /// This constructor exists to allow for void construction.  You should
            /// never use this.  Use Skill(ObjectGuid) instead.
            /// </summary>
            GamblingSkillStore()
            {
            }

            /// <summary>
            /// Call whenever the player wins at the casino.  Handles applying
            /// all skill-based statistics and buffs.
            /// </summary>
            /// <param name="simoleans"></param>
            public void Win(int simoleans)
            {
                mWins++;
                mMoneyMade += simoleans;

                // With the default 0.9, a level of 40 drops to 36 after a win, so wins wear
                // distraction down but never bring it to zero by themselves.
                mDistractionLevel *= kDistractionChangeMultiplierAfterWin;

                //Percentage of recent games that are wins.
                mFloatingAverage -= mFloatingAverage / kNumGamesInStreak;
                // Decay by an eighth, then add 12.5: from 0, three wins give 12.5, 23.44 and
                // 33.01, and the third crosses the 25 winning threshold.
                mFloatingAverage += 100.0f / kNumGamesInStreak;

                // Must follow the average update, since the moodlet is chosen from the new value.
                ApplyWinLossBuffs();
            }

            /// <summary>
            /// Call whenever the player loses at the casino.  Handles applying statistics
            /// and buffs.
            /// </summary>
            /// <param name="simoleans"></param>
            public void Loss(int simoleans)
            {
                mLosses++;
                mMoneyLost += simoleans;
                // Losses add a flat amount rather than scaling, so fifteen losses from zero push
                // the level past 30, though moodlets are granted only inside Distraction.
                mDistractionLevel += kDistractionChangeAfterLoss;

                mFloatingAverage -= mFloatingAverage / kNumGamesInStreak;
                // Mirror of Win: from 0, three losses give -12.5, -23.44 and -33.01, reaching the
                // losing moodlet on the third.
                mFloatingAverage -= 100.0f / kNumGamesInStreak;

                ApplyWinLossBuffs();
            }

            /// <summary>
            /// Call whenever the player gets distracted.  Handles applying statistics and buffs.
            /// </summary>
            public void Distraction()
            {
                // Without an owner or an instantiated Sim there is nowhere to put a moodlet, so
                // the call returns before the level is raised.
                if (SkillOwner == null)
                {
                    return;
                }

                Sim sim = SkillOwner.CreatedSim;
                if (sim == null)
                {
                    return;
                }

                bool bIsDisciplined = false;

                // Any one of these five traits sends the Sim down the ego-boost path instead of
                // the distraction moodlets.
                if (sim.TraitManager.HasAnyElement(TraitNames.Disciplined
                    , TraitNames.Competitive
                    , TraitNames.Irresponsible
                    , TraitNames.Conceited
                    , TraitNames.Hot_Headed))
                {
                    bIsDisciplined = true;
                }

                // Raised on both paths. Example: from 25 one call gives 35, above 30, so the
                // distracted moodlet is added; two more calls give 55, above 50, and the annoyed
                // moodlet replaces it.
                mDistractionLevel += kDistractionChangeAfterAnnoyance;

                float oldLevel;
                if (!bIsDisciplined)
                {
                    oldLevel = mDistractionLevel;
                    if (mDistractionLevel > kAnnoyedMoodletThreshold)
                    {
                        // Removing both first means an annoyed Sim never also carries the
                        // distracted moodlet.
                        sim.BuffManager.RemoveElement(kAnnoyedStore);
                        sim.BuffManager.RemoveElement(kDistractedStore);
                        sim.BuffManager.AddElement(kAnnoyedStore, Origin.None);
                    }
                    else if (mDistractionLevel > kDistractionMoodletThreshold && !sim.BuffManager.HasElement(kAnnoyedStore))
                    {
                        // Skipped while the annoyed moodlet is active, so a Sim is not moved from
                        // annoyed back to distracted; levels at or below 30 add nothing.
                        sim.BuffManager.AddElement(kDistractedStore, Origin.None);
                    }
                    mDistractionLevel = oldLevel;
                }
                else
                {
                    // Unlike the other path, no threshold applies here: every call grants the ego
                    // boost.
                    sim.BuffManager.RemoveElement(kEgoBoostStore);
                    sim.BuffManager.AddElement(kEgoBoostStore, Origin.None);
                }
            }
            
            /// <summary>
            /// Called after applying Win/Loss statistics.  Checks if average wins/losses have reached the streak threshold
            /// or crossed the win/lose threshold.
            /// 
            /// Applies any necessary buffs.
            /// </summary>
            public void ApplyWinLossBuffs()
            {
                //If not an eligible streak, return.
                if ((mFloatingAverage > kLosingThreshold)
                    && (mFloatingAverage < kWinningThreshold))
                {
                    // Averages strictly between -25 and 25 return before anything is removed, so a
                    // moodlet already granted stays while the average sits in this band.
                    return;
                }

                if (SkillOwner == null)
                {
                    return;
                }

                Sim sim = SkillOwner.CreatedSim;
                if (sim == null)
                {
                    return;
                }

                // Clearing all four before choosing leaves at most one result moodlet at a time.
                sim.BuffManager.RemoveElement(kWinningStreakStore);
                sim.BuffManager.RemoveElement(kWinningStore);
                sim.BuffManager.RemoveElement(kLosingStore);
                sim.BuffManager.RemoveElement(kLosingStreakStore);

                // Checked from the strongest outward: an average of 60 gets only the
                // winning-streak moodlet, 30 the winning one, -60 the losing-streak one and -30
                // the losing one.
                if (mFloatingAverage > kWinningStreakThreshold)
                {
                    sim.BuffManager.AddElement(kWinningStreakStore, Origin.None);
                }
                else if (mFloatingAverage > kWinningThreshold)
                {
                    sim.BuffManager.AddElement(kWinningStore, Origin.None);
                }
                else if (mFloatingAverage < kLosingStreakThreshold)
                {
                    sim.BuffManager.AddElement(kLosingStreakStore, Origin.None);
                }
                else if (mFloatingAverage < kLosingThreshold)
                {
                    sim.BuffManager.AddElement(kLosingStore, Origin.None);
                }
            }
            #endregion

            #region Saving/loading methods

            public override List<ITrackedStat> TrackedStats
            {
                get { return mTrackedStats; }
            }

            public override void CreateSkillJournalInfo()
            {
                // Rebuilt on each call, replacing any earlier list, with one entry per counter.
                mTrackedStats = new List<ITrackedStat>();
                mTrackedStats.Add(new GamesWon(this));
                mTrackedStats.Add(new GamesLost(this));
                mTrackedStats.Add(new MoneyMade(this));
                mTrackedStats.Add(new MoneyLost(this));
            }

            /// <summary>
            /// Fixed hash for this skill, distinct from the property keys that follow it.
            /// </summary>
            public override uint GetSkillHash()
            {
                return kIDHashGamblingSkill;
            }

            public override bool ExportContent(IPropertyStreamWriter writer)
            {
                // Base fields are written first; the keyed values follow and are read back by
                // ImportContent with the same constants.
                base.ExportContent(writer);
                writer.WriteInt32(kIDHashWins, this.mWins);
                writer.WriteInt32(kIDHashLosses, this.mLosses);
                writer.WriteInt32(kIDHashMoneyMade, this.mMoneyMade);
                writer.WriteInt32(kIDHashMoneyLost, this.mMoneyLost);
                writer.WriteFloat(kIDHashFloatingAverage, this.mFloatingAverage);
                writer.WriteFloat(kIDHashDistractionLevel, this.mDistractionLevel);
                return true;
            }

            public override bool ImportContent(IPropertyStreamReader reader)
            {
                base.ImportContent(reader);

                // The last argument is the value used when a key is absent, so a save without
                // these values starts with an empty record and a neutral average.
                reader.ReadInt32(kIDHashWins, out this.mWins, 0);
                reader.ReadInt32(kIDHashLosses, out this.mLosses, 0);
                reader.ReadInt32(kIDHashMoneyMade, out this.mMoneyMade, 0);
                reader.ReadInt32(kIDHashMoneyLost, out this.mMoneyLost, 0);
                reader.ReadFloat(kIDHashFloatingAverage, out this.mFloatingAverage, 0f);
                reader.ReadFloat(kIDHashDistractionLevel, out this.mDistractionLevel, 0f);

                return true;
            }

            public override void MergeTravelData(Skill skill)
            {
                base.MergeTravelData(skill);

                // Assumes the incoming skill is a GamblingSkillStore: the as-cast yields null for
                // any other type, and the field reads below would then throw. All six fields are
                // overwritten, not summed.
                GamblingSkillStore skillStore = skill as GamblingSkillStore;
                mWins = skillStore.mWins;
                mLosses = skillStore.mLosses;
                mMoneyMade = skillStore.mMoneyMade;
                mMoneyLost = skillStore.mMoneyLost;
                mFloatingAverage = skillStore.mFloatingAverage;
                mDistractionLevel = skillStore.mDistractionLevel;
            }
            #endregion

            public override void SkillLeveledUp()
            {
                Sim sim = SkillOwner.CreatedSim;
                bool maxLevel = ReachedMaxLevel();
                bool isSelectable = false;

                if (sim != null)
                {
                    // For a Sim with an active ambitious alarm, the alarm is pushed back by the
                    // tuned number of days and the almost-ready moodlet is removed, since the Sim
                    // has just advanced a skill.
                    if (sim.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
                    {
                        sim.SetNewAlarmTime(sim.AmbitiousToAdvanceHandle, TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days);
                        sim.BuffManager.RemoveElement(BuffNames.AmbitiousAlmostReadyToAdvanceSkill);
                    }

                    if (maxLevel)
                    {
                        // At the top level the skill is dropped from the Sim's desires.
                        SkillOwner.SkillManager.RemoveDesire(sim, Guid);
                    }

                    isSelectable = sim.IsSelectable;
                    if (isSelectable)
                    {
                        // The sting plays only for selectable Sims; the notification below is
                        // shown for any instantiated Sim.
                        PlayLevelUpSting(maxLevel);
                    }

                    // Fills the shared level-up text with the Sim, the skill name and the new
                    // level, choosing the gendered form from the owner.
                    ShowTNSWindow(Localization.LocalizeString(SkillOwner.IsFemale, "Gameplay/Skills/Skill:SkillLevelIncreasedDialogText", new object[] { sim, Name, SkillLevel }));
                }   
            }
        }
        #endregion
    }
}
