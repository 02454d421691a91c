/*
 * Defines a violin that a Sim carries in inventory and plays for a timed stretch, together with
 * its skill, its song catalogue and the watch, dance, tip and serenade interactions other Sims use
 * while it plays. On startup the tunable clip, level and medieval arrays are folded once into the
 * shared ViolinSkill.sCompositions list. That list drives random song choice, the composition menu
 * and the skill journal stats. All play interactions share one routine: it takes the violin out of
 * inventory, animates it, starts and stops sound from animation events, awards skill by elapsed
 * hours and puts the violin back. The side interactions test and act on state kept on the Violin
 * (the playing Sim, dancer ids, tip case, sound handle), so that state must be set when play
 * starts and cleared on every exit path.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Hud;
using Sims3.Gameplay.ObjectComponents;
using static Sims3.Gameplay.Objects.Electronics.Stereo;
using static Sims3.UI.ObjectPicker;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public partial class Violin : GameObject, IWatchable, IDanceable, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// A song entry holding the clip name, the minimum violin skill level needed to play it,
        /// and whether it belongs to the medieval set. Instances are built from the tunable arrays
        /// in ParseSongData and cannot change afterwards, since the fields are exposed only through
        /// getters.
        /// </summary>
        [Persistable]
        public class Composition
        {
            private string mClipName;
            private int mLevelRequired;
            private bool mMedieval;
            public string ClipName
            {
                get
                {
                    return mClipName;
                }
            }
            public int LevelRequired
            {
                get
                {
                    return mLevelRequired;
                }
            }
            public bool Medieval
            {
                get
                {
                    return mMedieval;
                }
            }

            /// <summary>
            /// Leaves the clip name null, the level at 0 and the medieval flag false.
            /// </summary>
            public Composition() { }

            public Composition(string clipName, int levelRequired, bool medieval)
            {
                mClipName = clipName;
                mLevelRequired = levelRequired;
                mMedieval = medieval;
            }

            /// <summary>
            /// Picks a random song for a player of the given level, clamping negative levels to 0.
            /// A song qualifies when the player meets its level and its medieval flag matches the
            /// request. Traditional songs must also be within three levels of the player, while
            /// medieval songs have no lower bound. With default tuning at level 7, the traditional
            /// candidates need 4 to 7 and the medieval candidates need 3, 5 and 7. A medieval
            /// request below level 3 leaves the candidate list empty.
            /// </summary>
            public static Composition GetRandomPlayableComposition(int level, bool medieval)
            {
                level = Math.Max(0, level);
                List<Composition> valid = new List<Composition>();
                for (int i = 0; i < ViolinSkill.sCompositions.Count; i++)
                {
                    Composition comp = ViolinSkill.sCompositions[i];
                    if (comp.LevelRequired <= level)
                    {
                        // Medieval songs skip the recency window, so every unlocked one stays
                        // eligible. Traditional ones are limited to the last four levels. At level
                        // 2 the bound is -1, so songs 0, 1 and 2 all pass.
                        if (comp.Medieval || comp.LevelRequired >= (level - 3))
                        {
                            if (comp.Medieval == medieval)
                            {
                                valid.Add(comp);
                            }
                        }
                    }
                }
                return RandomUtil.GetRandomObjectFromList<Composition>(valid);
            }
        }

        /// <summary>
        /// Custom skill that holds the violin's progress counters: tips earned, watcher count, and
        /// how many traditional and medieval pieces were finished. The counters are saved and
        /// loaded under fixed hash keys, copied across travel, and shown in the skill journal
        /// through the nested tracked-stat classes.
        /// </summary>
        public class ViolinSkill : Skill
        {
            #region Members
            /// <summary>
            /// Each counter is stored under its own key by ExportContent and read back with the
            /// same key by ImportContent. Changing a key therefore makes older saves read back the
            /// default of 0.
            /// </summary>
            const uint kIDHashViolinSkill = 0xEF7E06C7;
            const uint kIDHashTipsEarned = 0x6E3BADCC;
            const uint kIDHashNumberOfWatchers = 0x9ACB2860;
            const uint kIDHashNumberOfTraditionalComposositions = 0x90287729;
            const uint kIDHashNumberOfMedievalCompositions = 0x3C08F0E3;

            /// <summary>
            /// Shared by every violin. ParseSongData fills it on the first OnStartup, and song
            /// selection, the composition menu and the percent-known stat read it.
            /// </summary>
            public static List<Composition> sCompositions = new List<Composition>();
            /// <summary>
            /// Running totals updated by the interaction methods below; each starts at 0 and only
            /// grows.
            /// </summary>
            private int mTipsEarned = 0;
            private int mNumberOfWatchers = 0;
            private int mNumberOfTraditionalCompositions = 0;
            private int mNumberOfMedievalCompositions = 0;

            /// <summary>
            /// Built by CreateSkillJournalInfo and excluded from persistence, so it is rebuilt
            /// rather than loaded.
            /// </summary>
            [Persistable(false)]
            private List<ITrackedStat> mTrackedStats;
            #endregion

            #region Override Methods

            public ViolinSkill(SkillNames guid) : base(guid)
            {
            }

            private ViolinSkill()
            {
            }

            /// <summary>
            /// Returns the violin skill's hash constant as this skill's identity.
            /// </summary>
            public override uint GetSkillHash()
            {
                return kIDHashViolinSkill;
            }

            /// <summary>
            /// Appends the four counters after the base skill data; ImportContent must read them
            /// under the same keys.
            /// </summary>
            public override bool ExportContent(IPropertyStreamWriter writer)
            {
                base.ExportContent(writer);
                writer.WriteInt32(kIDHashTipsEarned, mTipsEarned);
                writer.WriteInt32(kIDHashNumberOfWatchers, mNumberOfWatchers);
                writer.WriteInt32(kIDHashNumberOfTraditionalComposositions, mNumberOfTraditionalCompositions);
                writer.WriteInt32(kIDHashNumberOfMedievalCompositions, mNumberOfMedievalCompositions);
                return true;
            }

            public override bool ImportContent(IPropertyStreamReader reader)
            {
                base.ImportContent(reader);
                // Missing keys fall back to 0, so saves without these counters load with zero
                // totals.
                reader.ReadInt32(kIDHashTipsEarned, out mTipsEarned, 0);
                reader.ReadInt32(kIDHashNumberOfWatchers, out mNumberOfWatchers, 0);
                reader.ReadInt32(kIDHashNumberOfTraditionalComposositions, out mNumberOfTraditionalCompositions, 0);
                reader.ReadInt32(kIDHashNumberOfMedievalCompositions, out mNumberOfMedievalCompositions, 0);
                return true;
            }

            /// <summary>
            /// Copies the four counters from the skill brought back from travel, overwriting the
            /// local totals rather than adding to them.
            /// </summary>
            public override void MergeTravelData(Skill skill)
            {
                base.MergeTravelData(skill);

                ViolinSkill violinskill = skill as ViolinSkill;

                mTipsEarned = violinskill.mTipsEarned;
                mNumberOfWatchers = violinskill.mNumberOfWatchers;
                mNumberOfTraditionalCompositions = violinskill.mNumberOfTraditionalCompositions;
                mNumberOfMedievalCompositions = violinskill.mNumberOfMedievalCompositions;
            }

            /// <summary>
            /// Runs on each level gain. When the owner has a live Sim, the ambitious alarm is
            /// handled, reaching the top level removes the desire for this skill, and a
            /// notification shows the new level. Without an instantiated Sim nothing happens.
            /// </summary>
            public override void SkillLeveledUp()
            {
                Sim skillOwner = SkillOwner.CreatedSim;
                bool reached = ReachedMaxLevel();

                bool displaySting = false;
                if (skillOwner != null)
                {
                    // An active ambitious-trait alarm is restarted for the tuned number of days
                    // and its anxiety buff removed whenever this skill levels.
                    if (skillOwner.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
                    {
                        skillOwner.SetNewAlarmTime(skillOwner.AmbitiousToAdvanceHandle, Sims3.Gameplay.TuningValues.TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days);
                        skillOwner.BuffManager.RemoveElement(BuffNames.EliteSkillTraitAnxiety);
                    }

                    if (reached)
                    {
                        SkillOwner.SkillManager.RemoveDesire(skillOwner, Guid);
                    }

                    // Only selectable Sims hear the sting; the notification below is shown either
                    // way.
                    displaySting = skillOwner.IsSelectable;
                    if (displaySting)
                    {
                        PlayLevelUpSting(reached);
                    }

                    // The message uses the shared skill-level text with the owner's gender, the
                    // Sim, the skill name and the new level as arguments.
                    ShowTNSWindow(Localization.LocalizeString(SkillOwner.IsFemale, "Gameplay/Skills/Skill:SkillLevelIncreasedDialogText", skillOwner, base.Name, SkillLevel));
                }
            }

            /// <summary>
            /// Returns true as soon as any medieval song's level requirement is met; with default
            /// tuning that means level 3 or higher.
            /// </summary>
            public bool CanPlayMedieval()
            {
                foreach (Composition comp in sCompositions)
                {
                    if (comp.Medieval && comp.LevelRequired <= SkillLevel)
                    {
                        return true;
                    }
                }
                return false;
            }

            #endregion

            #region Composition Methods
            /// <summary>
            /// Share of all songs whose level requirement is met, truncated to a whole percent.
            /// Default tuning has 14 songs. At level 5, six traditional songs (levels 0–5) and two
            /// medieval ones (3 and 5) are known, so 8 / 14 × 100 = 57.1, reported as 57.
            /// </summary>
            public int GetPercentOfCompositionsKnown()
            {
                float total = sCompositions.Count;
                float know = 0;
                foreach (Composition comp in sCompositions)
                {
                    if (comp.LevelRequired <= SkillLevel)
                    {
                        know++;
                    }
                }
                return (int)((know / total) * 100f);
            }

            #endregion

            #region Interaction Methods
            /// <summary>
            /// Called by Tip with the tip amount already truncated to whole simoleons.
            /// </summary>
            public void EarnedTips(int earned)
            {
                mTipsEarned += earned;
            }

            /// <summary>
            /// Called from RegisterWatcher once per registration, so a Sim that starts watching
            /// twice counts twice.
            /// </summary>
            public void AddWatcher()
            {
                mNumberOfWatchers++;
            }

            /// <summary>
            /// AddCompositionToSkill calls this or the medieval counter when a song's end event
            /// fires.
            /// </summary>
            public void AddTraditionalComposition()
            {
                mNumberOfTraditionalCompositions++;
            }

            public void AddMedievalComposition()
            {
                mNumberOfMedievalCompositions++;
            }
            #endregion

            #region Journal
            public override List<ITrackedStat> TrackedStats
            {
                get { return mTrackedStats; }
            }

            /// <summary>
            /// Rebuilds the journal list from scratch with five stats in display order. Each stat
            /// keeps a reference to this skill and formats its value only when the description is
            /// read, so the text reflects the current totals.
            /// </summary>
            public override void CreateSkillJournalInfo()
            {
                mTrackedStats = new List<ITrackedStat>();
                mTrackedStats.Add(new CompositionsKnown(this));
                mTrackedStats.Add(new TipsEarned(this));
                mTrackedStats.Add(new TotalWatchers(this));
                mTrackedStats.Add(new TotalTraditionalCompositions(this));
                mTrackedStats.Add(new TotalMedievalCompositions(this));
            }

            /// <summary>
            /// Journal line showing GetPercentOfCompositionsKnown through the violin's localized
            /// "CompositionsKnown" entry.
            /// </summary>
            private class CompositionsKnown : ITrackedStat
            {
                private ViolinSkill mSkill = null;
                public CompositionsKnown(ViolinSkill skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return Sims3.Store.Objects.Violin.LocalizeString("CompositionsKnown", mSkill.GetPercentOfCompositionsKnown());
                    }
                }
            }

            /// <summary>
            /// Reads the outer skill's private tip total, which is allowed because this class is
            /// nested inside ViolinSkill.
            /// </summary>
            private class TipsEarned : ITrackedStat
            {
                private ViolinSkill mSkill = null;
                public TipsEarned(ViolinSkill skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return Sims3.Store.Objects.Violin.LocalizeString("TipsEarned", mSkill.mTipsEarned);
                    }
                }
            }

            /// <summary>
            /// Shows the running watcher count bumped by RegisterWatcher.
            /// </summary>
            private class TotalWatchers : ITrackedStat
            {
                private ViolinSkill mSkill = null;
                public TotalWatchers(ViolinSkill skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return Sims3.Store.Objects.Violin.LocalizeString("TotalWatchers", mSkill.mNumberOfWatchers);
                    }
                }
            }

            /// <summary>
            /// Shows how many traditional pieces reached their end event.
            /// </summary>
            private class TotalTraditionalCompositions : ITrackedStat
            {
                private ViolinSkill mSkill = null;
                public TotalTraditionalCompositions(ViolinSkill skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return Sims3.Store.Objects.Violin.LocalizeString("TotalTraditionalCompositions", mSkill.mNumberOfTraditionalCompositions);
                    }
                }
            }

            /// <summary>
            /// Shows how many medieval pieces reached their end event.
            /// </summary>
            private class TotalMedievalCompositions : ITrackedStat
            {
                private ViolinSkill mSkill = null;
                public TotalMedievalCompositions(ViolinSkill skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return Sims3.Store.Objects.Violin.LocalizeString("TotalMedievalCompositions", mSkill.mNumberOfMedievalCompositions);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Tip case kept in mTipsCase while playing. Play.CleanupTipsCase destroys it, and
        /// TipCaseProxyInteraction reads mCurrentInteraction from it to offer Tip.
        /// </summary>
        public class CaseTipJar : GameObject
        {
            public InteractionInstance mCurrentInteraction;
        }

        #region Defaults
        public static readonly Slot CaseSlot = Slots.Hash("GuitarCase");
        /// <summary>
        /// Cast to SkillNames wherever the violin skill is looked up, created or has its level
        /// read.
        /// </summary>
        private const ulong kViolinSkillStoreGUID = 12874148UL;
        #endregion

        #region Tunable 

        /// <summary>
        /// The three clip sets are read index by index alongside the matching level and medieval
        /// arrays, so each set's three arrays must keep the same order. A level or flag array
        /// shorter than its clip array throws when ParseSongData indexes past its end.
        /// </summary>
        [Tunable]
        [TunableComment("Song Clip Name set 1 (ties directly with kSongSkillLevel and kSongMedieval")]
        private static string[] kClipNames1 = new string[] {
            "violin_playa_group",
            "violin_playb_group",
            "violin_playc_group",
            "violin_playd_group",
            "violin_playe_group",
            "violin_playf_group" };
        [Tunable]
        [TunableComment("Song Clip Name set 2 (ties directly with kSongSkillLevel and kSongMedieval")]
        private static string[] kClipNames2 = new string[] {
            "violin_playg_group",
            "violin_playh_group",
            "violin_playi_group",
            "violin_playj_group",
            "violin_playk_group" };
        [Tunable]
        [TunableComment("Song Clip Name set 3 (ties directly with kSongSkillLevel and kSongMedieval")]
        private static string[] kClipNames3 = new string[] {
            "fiddle_beg_song",
            "fiddle_inter_song",
            "fiddle_adv_song" };

        /// <summary>
        /// Set 1 covers levels 0–5 and set 2 covers 6–10, giving one traditional song per level
        /// across the whole skill range.
        /// </summary>
        [Tunable]
        [TunableComment("Level Required to Play Song this ties directly to kClipNames1 and kSongMedieval1")]
        static int[] kSongSkillLevel1 = new int[] { 0, 1, 2, 3, 4, 5 };
        [Tunable]
        [TunableComment("Level Required to Play Song this ties directly to kClipNames2 and kSongMedieval2")]
        static int[] kSongSkillLevel2 = new int[] { 6,7,8,9,10 };
        [Tunable]
        [TunableComment("Level Required to Play Song this ties directly to kClipNames3 and kSongMedieval3")]
        static int[] kSongSkillLevel3 = new int[] { 3, 5, 7 };

        [Tunable]
        [TunableComment("True/False if the song is medieval this ties directly to kSongSkillLevel1 and kClipNames1")]
        static bool[] kSongMedieval1 = new bool[] { false, false, false, false, false, false };
        [Tunable]
        [TunableComment("True/False if the song is medieval this ties directly to kSongSkillLevel2 and kClipNames2")]
        static bool[] kSongMedieval2 = new bool[] { false, false, false, false, false };
        /// <summary>
        /// Only set 3 is medieval; it unlocks at levels 3, 5 and 7.
        /// </summary>
        [Tunable]
        [TunableComment("True/False if the song is medieval this ties directly to kSongSkillLevel3 and kClipNames3")]
        static bool[] kSongMedieval3 = new bool[] { true, true, true };

        /// <summary>
        /// BeSerenaded uses this as the longest wait for synchronizing with the serenading Sim.
        /// </summary>
        [Tunable]
        [TunableComment("Time in Sim minutes a Sim will wait before exiting the interaction if the other sim doesn't show up")]
        static float kGiveUpTime = 90f;
        [Tunable]
        [TunableComment("This is a failsafe for the Jig if the object is uninstalled this will make sure the jigs clean up after x amount of time in Sim mintues.")]
        static float kJigCleanupTime = 120f;
        /// <summary>
        /// PlayForTips needs at least this level; at the default of 4 the tip range is 6 to 11.
        /// </summary>
        [Tunable]
        [TunableComment("Level to be able to play for tips")]
        static int kLevelToPlayForTips = 4;
        /// <summary>
        /// RouteToTipJar uses this as the distance from the tip case that a tipper must reach.
        /// </summary>
        [Tunable]
        [TunableComment("Radius the sim will route to tip. ")]
        static float kTipCaseRadiusForTipping = 3f;
        /// <summary>
        /// Indexed directly by the player's skill level, so each array holds 11 entries for levels
        /// 0 to 10. Tip draws a random amount between the two entries for that level.
        /// </summary>
        [Tunable]
        [TunableComment("Min Tip At Level when playing for tips")]
        static float[] kMinTipPerLevel = new float[] { 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f, 11f, 12f };
        [Tunable]
        [TunableComment("Max Tip At Level when playing for tips")]
        static float[] kMaxTipPerLevel = new float[] { 7f, 8f, 9f, 10f, 11f, 12f, 13f, 14f, 15f, 16f, 17f };
        /// <summary>
        /// RunCommon multiplies this by elapsed Sim hours; a full 120-minute play gives 2 × 10 = 20
        /// points.
        /// </summary>
        [Tunable]
        [TunableComment("Skill Gain Per Hour of playing")]
        static float kViolinSkillPerSimHour = 10f;
        /// <summary>
        /// Shared by the dance radius, watch routing and DanceSolo routing.
        /// </summary>
        [Tunable]
        [TunableComment("Dance/Watch Radius")]
        static float kDanceWatchRadius = 3f;
        /// <summary>
        /// Upper bound on how long RunCommon keeps polling for dancers to leave before putting the
        /// violin away.
        /// </summary>
        [Tunable]
        [TunableComment("Duration a sim will wait for dancers to stop")]
        static float kMinutesToWaitForDancersToFinnish = 60f;
        #endregion

        #region Members
        /// <summary>
        /// Drops the leading "Sims3." and turns dots into slashes, giving "Store/Objects/Violin".
        /// LocalizeString then appends ":" and the entry name, e.g. "Store/Objects/Violin:Play".
        /// </summary>
        static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/" + "Violin";
        /// <summary>
        /// Watch interactions currently registered. The watcher total shown in the journal is
        /// tracked separately on the skill and is never reduced.
        /// </summary>
        protected List<IGenericWatchInteraction> mWatchers = new List<IGenericWatchInteraction>();
        /// <summary>
        /// Sim currently playing. RunCommon sets it after StandardEntry, and both the normal exit
        /// and Cleanup clear it. Watch, dance, tip and take-a-break all test it, so it must not
        /// stay set once play ends.
        /// </summary>
        Sim mPlayingSim = null;
        /// <summary>
        /// SimDescriptionIds of Sims dancing to this violin, added and removed around DanceSolo's
        /// run. RunCommon waits on this list before packing up, and DoReset replaces it with an
        /// empty list.
        /// </summary>
        private List<ulong> mDanceres = new List<ulong>();
        /// <summary>
        /// Tip case for the current play; CleanupTipsCase destroys it and sets the field to null.
        /// </summary>
        CaseTipJar mTipsCase = null;
        /// <summary>
        /// Sound of the current song. Animation event 200 starts it; event 201 or Cleanup stops it
        /// and sets the field to null.
        /// </summary>
        ObjectSound mSoundHandle = null;

        #endregion
        #region Methods
        /// <summary>
        /// Always uses the male variant of the text.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return LocalizeString(false, name, parameters);
        }

        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #region Override Methods
        /// <summary>
        /// New violins start in the closed-case geometry.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            SetGeometryState("Case");
        }

        /// <summary>
        /// The item component lets a Sim carry the violin. World menu entries are registered first,
        /// then the four play entries for inventory use. ParseSongData runs last and only fills the
        /// shared song list on the first violin started.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
            AddFlags(FlagField.SupressGreyedOutTooltip);

            AddInteraction(Play.Singleton);
            AddInteraction(PerformComposition.PerformSingleton);
            AddInteraction(Serenade.SerenadeSingleton);
            AddInteraction(PlayForTips.PlayForTipsSingleton);
            AddInteraction(DanceSolo.Singleton);
            AddInteraction(Tip.Singleton);
            AddInteraction(WatchViolin.SingletonWatch);
            AddInteraction(TakeABreak.Singleton);

            AddInventoryInteraction(Play.Singleton);
            AddInventoryInteraction(PerformComposition.PerformSingleton);
            AddInventoryInteraction(Serenade.SerenadeSingleton);
            AddInventoryInteraction(PlayForTips.PlayForTipsSingleton);

            ParseSongData();
        }

        /// <summary>
        /// Builds sCompositions from the three tunable sets in order: set 1, then 2, then 3. The
        /// early return keeps later violins from adding duplicates, so the default list holds 6 + 5
        /// + 3 = 14 songs.
        /// </summary>
        private void ParseSongData()
        {
            if (ViolinSkill.sCompositions.Count > 0)
            {
                return;
            }

            for (int i = 0; i < kClipNames1.Length; i++)
            {
                ViolinSkill.sCompositions.Add(new Composition(kClipNames1[i], kSongSkillLevel1[i], kSongMedieval1[i]));
            }

            for (int i = 0; i < kClipNames2.Length; i++)
            {
                ViolinSkill.sCompositions.Add(new Composition(kClipNames2[i], kSongSkillLevel2[i], kSongMedieval2[i]));
            }

            for (int i = 0; i < kClipNames3.Length; i++)
            {
                ViolinSkill.sCompositions.Add(new Composition(kClipNames3[i], kSongSkillLevel3[i], kSongMedieval3[i]));
            }
        }

        /// <summary>
        /// Replaces the dancer list so ids left from an interrupted play cannot hold up the next
        /// play's wait, then closes the case before the base reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            mDanceres = new List<ulong>();
            this.SetGeometryState("Case");
            base.DoReset(resetInformation);
        }
        #endregion

        #region Interaction Helper Methods
        /// <summary>
        /// Routes to within kTipCaseRadiusForTipping of the tip case and reports whether routing
        /// succeeded.
        /// </summary>
        bool RouteToTipJar(Sim Actor)
        {
            return Actor.RouteToObjectRadius(mTipsCase, kTipCaseRadiusForTipping);
        }

        /// <summary>
        /// Takes the romantic candidates from the actor's social component and removes zombies.
        /// Serenade's test and its Sim picker both use this list.
        /// </summary>
        List<Sim> FindPotentialRomanticSims(Sim Actor)
        {
            List<Sim> sims = Actor.SocialComponent.FindPotentialRomanticSims(true);
            List<Sim> valid = new List<Sim>();
            for (int i = 0; i < sims.Count; i++)
            {
                if (!sims[i].SimDescription.IsZombie)
                {
                    valid.Add(sims[i]);
                }
            }
            return valid;
        }

        /// <summary>
        /// For a violin lying in the world, routes to it, plays the pickup animation, fades it out
        /// and moves it into the actor's inventory. If the inventory refuses it, the violin fades
        /// back in and false is returned. A violin already in an inventory returns true at once.
        /// </summary>
        bool PickupViolin(Sim Actor, Violin Target)
        {
            if (!Target.InInventory)
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    // The route-failure reaction is shown only when the violin is busy.
                    if (Target.InUse)
                        Actor.PlayRouteFailure(Target);
                    return false;
                }
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                Target.FadeOut(true);
                if (!Actor.Inventory.TryToAdd(Target))
                {
                    Target.FadeIn(false);
                    return false;
                }
                Target.SetOpacity(1f, 0f);
            }
            return true;
        }
        #endregion

        #region Interfaces
        /// <summary>
        /// Offers a paired dance only while the violin is in use, that is, while it is being
        /// played.
        /// </summary>
        public InteractionDefinition GetYouShouldDanceDefinition()
        {
            if (InUse)
            {
                return new DanceTogetherA.Definition(this);
            }
            return null;
        }

        /// <summary>
        /// A Sim counts as dancing solo only when its current interaction is this class's
        /// DanceSolo.
        /// </summary>
        public bool IsSimDancingSolo(Sim actor)
        {
            return actor.CurrentInteraction is DanceSolo;
        }

        /// <summary>
        /// Queues the violin's own DanceSolo on the actor; the cast passes null as the target when
        /// the danceable is not a Violin.
        /// </summary>
        public void PushDanceSoloInteraction(Sim actor, IDanceable violin, InteractionPriority priority)
        {
            DanceSolo dance = DanceSolo.Singleton.CreateInstance(violin as Violin, actor, priority, false, true) as DanceSolo;
            if (dance != null)
            {
                actor.InteractionQueue.Add(dance);
            }
        }

        public float GetDanceMotiveMultiplier()
        {
            return 1f;
        }

        /// <summary>
        /// Music exists only while the violin is in use, and pet sing-along follows the same flag.
        /// </summary>
        public bool ProvidesDanceableMusic
        {
            get { return InUse; }
        }

        public bool AllowsDance
        {
            get { return true; }
        }

        public bool AllowsClubDance
        {
            get { return false; }
        }

        public bool AllowsSlowDance
        {
            get { return true; }
        }

        public float DanceRadius
        {
            get { return kDanceWatchRadius; }
        }

        public bool AllowsPetSingAlong
        {
            get { return ProvidesDanceableMusic; }
        }

        /// <summary>
        /// Adds the watcher and, if someone is playing, credits that player's violin skill with one
        /// more watcher.
        /// </summary>
        public void RegisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            mWatchers.Add(watchInteraction);

            if (mPlayingSim != null)
            {
                ViolinSkill skill = mPlayingSim.SkillManager.GetElement((SkillNames)kViolinSkillStoreGUID) as ViolinSkill;
                if (skill != null)
                {
                    skill.AddWatcher();
                }
            }
        }

        /// <summary>
        /// Removing a watcher does not lower the skill's watcher total.
        /// </summary>
        public void UnregisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            mWatchers.Remove(watchInteraction);
        }

        /// <summary>
        /// Fails when nobody is playing. A Sim farther than kDanceWatchRadius from the player
        /// routes into that radius; one already inside only turns to face the player. For example,
        /// a Sim 5 units away routes to within 3, while one 2 units away just turns.
        /// </summary>
        public bool RouteToWatch(Sim sim)
        {
            if (mPlayingSim == null)
            {
                return false;
            }

            if (sim.GetDistanceToObject(mPlayingSim) > kDanceWatchRadius)
            {
                return sim.RouteToObjectRadius(mPlayingSim, kDanceWatchRadius);
            }

            return sim.RouteTurnToFace(mPlayingSim.Position);
        }
        #endregion
        #endregion
        #region Sub Classes
        private partial class Play : Interaction<Sim, Violin>
        {
            #region Fields & Tuning

            /// <summary>
            /// Loop length for Play, Serenade and PlayForTips; PerformComposition uses
            /// kPlayCompositionDuration instead.
            /// </summary>
            [Tunable]
            [TunableComment("Amount of time they will spend in the play loop in sim minutes for play interaction.")]
            static float kPlayDuration = 120f;
            [Tunable]
            [TunableComment("Amount of time they will spend in play loop in sim mintues during play composition interaction.")]
            static float kPlayCompositionDuration = 45f;

            /// <summary>
            /// Parameters for the broadcaster that event 200 creates when the player's level is
            /// above 5.
            /// </summary>
            [Tunable]
            [TunableComment("Recation Broadcaster Tuning For Enjoying the music buff")]
            static ReactionBroadcasterParams kViolinReactionBroadcaster = new ReactionBroadcasterParams();

            /// <summary>
            /// Indexed by the player's skill level (11 entries for levels 0 to 10). The broadcaster
            /// exists only above level 5, so only the entries for levels 6 to 10 (15, 20, 25, 20,
            /// 25) are ever applied.
            /// </summary>
            [Tunable]
            [TunableComment("Enjoying The Music Reward depending on Level of Playing Sim")]
            static int[] kEnjoyingTheMusicBuff = new int[] { 0, 0, 0, 0, 0, 10, 15, 20, 25, 20, 25 };

            /// <summary>
            /// Set by the definition that creates the instance. The enter state picks the animation
            /// entry, the play state picks the looping state, and mMedieval picks the song set used
            /// for random selection.
            /// </summary>
            protected string mEnterState = string.Empty;
            protected string mPlayState = string.Empty;
            protected bool mMedieval = false;
            private ReactionBroadcaster mReactionBroadcaster = null;
            /// <summary>
            /// Chosen song. PerformComposition sets it up front; otherwise it is picked at random
            /// when the sound starts.
            /// </summary>
            protected Composition mComp = null;
            /// <summary>
            /// CleanupJig destroys either jig whenever it is set.
            /// </summary>
            private SocialJigOnePerson mJig = null;
            private SocialJigTwoPerson mSetdownJig = null;
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion

            #region Override
            /// <summary>
            /// Play runs only from inventory; the whole sequence lives in RunCommon.
            /// </summary>
            protected override bool RunFromInventory()
            {
                return RunCommon();
            }
            #endregion

            #region Interaction Methods
            /// <summary>
            /// Full play sequence shared by every play variant, and its order matters.
            /// StandardEntry comes before claiming the violin, the state machine and event handlers
            /// come before the violin leaves inventory, and the timed loop comes before skill is
            /// awarded. The wind-down waits for dancers, restores the case and clears shared state
            /// before the violin returns to inventory.
            /// </summary>
            private bool RunCommon()
            {
                // if setup fails, return a failure.
                if (!PerformSetup())
                {
                    return false;
                }

                this.StandardEntry();

                // Marks this Sim as the player, which makes watch, dance, tip and take-a-break
                // available.
                Target.mPlayingSim = this.Actor;

                EnterStateMachine("violin_store", mEnterState, "x");
                SetActor("violin", Target);

                // Animation events 200 and 201 start and stop the song; see UpdateSoundEvent.
                AddOneShotScriptEventHandler(200u, new SacsEventHandler(UpdateSoundEvent));
                AddOneShotScriptEventHandler(201u, new SacsEventHandler(UpdateSoundEvent));

                // The violin must be in this Sim's inventory and removable; otherwise the
                // interaction backs out before any play animation runs.
                if (!Actor.Inventory.Contains(Target) || !Actor.Inventory.TryToRemove(Target))
                {
                    CleanupJig();
                    this.StandardExit();
                    return false;
                }

                // Opens the case and places the violin in the world so the state machine can
                // animate it.
                Target.SetGeometryState("NoCase");
                Target.AddToWorld();

                AnimateSim("PrePlay");

                // Play and Repeat until interrupted
                BeginCommodityUpdates();

                AnimateSim(mPlayState);

                // The start time lets skill be paid for the time actually played, even when the
                // loop is cut short.
                DateAndTime startTime = SimClock.CurrentTime();
                float duration = kPlayDuration;
                if (this is PerformComposition)
                {
                    duration = kPlayCompositionDuration;
                }

                // Ends when the duration elapses or an exit reason is raised, for example by
                // TakeABreak.
                bool result = DoTimedLoop(duration, ExitReason.Default);

                // Elapsed hours become skill points: 45 minutes of a composition gives 0.75 × 10 =
                // 7.5 points. AddElement creates the skill if the Sim does not have it yet.
                float elaspedTime = SimClock.ElapsedTime(TimeUnit.Hours, startTime);
                Skill skill = Actor.SkillManager.AddElement((SkillNames)kViolinSkillStoreGUID);
                {
                    if (skill != null)
                    {
                        skill.AddPoints(kViolinSkillPerSimHour * elaspedTime);
                    }
                }

                // A serenade also ends the serenaded Sim's loop and drops synchronization before
                // the wind-down.
                Serenade serenade = this as Serenade;

                if (serenade != null)
                {
                    serenade.TargetSim.AddExitReason(ExitReason.UserCanceled);
                    Actor.SynchronizationLevel = Sim.SyncLevel.Minimal;
                    WaitForSyncComplete();
                }

                // Asks every Sim still dancing to stop, skipping ids whose Sim no longer exists.
                for (int id = 0; id < Target.mDanceres.Count; id++)
                {
                    ulong sim = Target.mDanceres[id];
                    SimDescription sd = SimDescription.Find(sim);
                    if (sd != null && sd.CreatedSim != null)
                    {
                        sd.CreatedSim.AddExitReason(ExitReason.UserCanceled);
                    }
                }
                // Polls until the dancer list empties or kMinutesToWaitForDancersToFinnish Sim
                // minutes pass (60 by default). DanceSolo removes each id when its run ends.
                float giveUpTime = SimClock.ElapsedTime(TimeUnit.Minutes) + Violin.kMinutesToWaitForDancersToFinnish;
                while (Target.mDanceres.Count > 0 && giveUpTime > SimClock.ElapsedTime(TimeUnit.Minutes))
                {
                    // finnish dancing first.
                    Simulator.Sleep(60);
                }

                // Plays the exit animation; the violin is then detached, hidden and switched back
                // to the case.
                AnimateSim("Exit_inventory");

                Target.UnParent();
                Target.SetOpacity(0, 0);
                Target.SetGeometryState("Case");
                
                // On a normal finish the tip case fades before it is destroyed.
                CleanupTipsCase(true);
                CleanupJig();
                Target.mPlayingSim = null;

                EndCommodityUpdates(result);

                StandardExit();

                // Short pause after the exit; only then does the violin go back into inventory and
                // become visible again.
                Simulator.Sleep(30);

                Actor.Inventory.TryToAdd(Target);
                Target.SetOpacity(1, 0f);
                return result;
            }

            /// <summary>
            /// Handlers for the two one-shot animation events registered in RunCommon.
            /// </summary>
            void UpdateSoundEvent(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    // Song start. Above level 5, a broadcaster begins giving nearby Sims the
                    // enjoying-the-music buff. The proxy interaction is added to the player so
                    // that clicking the player offers watch, dance, tip and take a break. Finally
                    // the song is chosen if none was set, and its clip starts as an object sound
                    // on the violin.
                    case 200:
                        if (Actor.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID) > 5)
                        {
                            mReactionBroadcaster = new ReactionBroadcaster(Actor, kViolinReactionBroadcaster, new ReactionBroadcaster.BroadcastCallback(StartEnjoyingTheMusicBuff), new ReactionBroadcaster.BroadcastCallback(RemoveEnjoyingTheMusic));
                            
                        }
                        Actor.AddInteraction(ProxyInteraction.Singleton);
                        if (mComp == null)
                        {
                            mComp = Composition.GetRandomPlayableComposition(Actor.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID), mMedieval);
                        }

                        Target.mSoundHandle = new ObjectSound(Target.ObjectId, mComp.ClipName);
                        Target.mSoundHandle.Start(true);
                        break;
                    // Song end: counts the finished piece, ends the broadcast and the proxy menu,
                    // and stops the sound.
                    case 201:
                        AddCompositionToSkill();
                        CleanupReactionBroadcaster();
                        Actor.RemoveInteractionByType(ProxyInteraction.Singleton);
                        if (Target.mSoundHandle != null)
                        {
                            Target.mSoundHandle.Stop();
                            Target.mSoundHandle = null;
                        }
                        break;
                }
            }

            /// <summary>
            /// Counts the song as medieval or traditional on the player's skill; a missing song
            /// counts as traditional.
            /// </summary>
            void AddCompositionToSkill()
            {
                if (Target.mPlayingSim != null)
                {
                    ViolinSkill skill = Target.mPlayingSim.SkillManager.GetElement((SkillNames)kViolinSkillStoreGUID) as ViolinSkill;
                    if (skill != null)
                    {
                        if (mComp != null && mComp.Medieval)
                        {
                            skill.AddMedievalComposition();
                        }
                        else
                        {
                            skill.AddTraditionalComposition();
                        }
                    }
                }
            }

            /// <summary>
            /// Buff strength follows the player's current level; for example, level 8 gives 25.
            /// </summary>
            void StartEnjoyingTheMusicBuff(Sim s, ReactionBroadcaster broadcaster)
            {
                s.BuffManager.AddElement(BuffNames.EnjoyingTheMusic, kEnjoyingTheMusicBuff[Actor.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID)], Origin.None);
            }

            void RemoveEnjoyingTheMusic(Sim s, ReactionBroadcaster broadcaster)
            {
                s.BuffManager.RemoveElement(BuffNames.EnjoyingTheMusic);
            }

            /// <summary>
            /// Teardown for any exit, including cancel and reset. It repeats the shared cleanup
            /// without fading the tip case, stops the sound, makes the violin visible, removes the
            /// proxy menu and releases the player slot before the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                CleanupReactionBroadcaster();
                CleanupTipsCase(false);
                CleanupJig();
                if (Target.mSoundHandle != null)
                {
                    Target.mSoundHandle.Stop();
                    Target.mSoundHandle = null;
                }
                Target.SetOpacity(1, 0f);
                Actor.RemoveInteractionByType(ProxyInteraction.Singleton);
                Target.mPlayingSim = null;
                base.Cleanup();
            }

            private void CleanupReactionBroadcaster()
            {
                if (mReactionBroadcaster != null)
                {
                    mReactionBroadcaster.Dispose();
                    mReactionBroadcaster = null;
                }
            }

            private void CleanupTipsCase(bool fadeOut)
            {
                if (Target.mTipsCase != null)
                {
                    if (fadeOut)
                    {
                        Target.mTipsCase.FadeOut();
                    }
                    Target.mTipsCase.Destroy();
                    Target.mTipsCase = null;
                }
            }

            private void CleanupJig()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mSetdownJig != null)
                {
                    mSetdownJig.Destroy();
                    mSetdownJig = null;
                }
            }

            #endregion

            #region Definition
            /// <summary>
            /// One definition object per menu entry; mIsMedieval separates the traditional and
            /// medieval play choices.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Violin, Play>
            {
                bool mIsMedieval;
                public Definition()
                {
                }

                private Definition(bool medieval)
                {
                    mIsMedieval = medieval;
                }

                /// <summary>
                /// Available whenever the violin is not already being played.
                /// </summary>
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse;
                }

                /// <summary>
                /// Builds the state names from the flag. Traditional gives "EnterInventory" and
                /// "Play"; medieval gives "EnterInventoryMedieval" and "PlayMedieval".
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    Play instance = new Play();
                    instance.Init(ref parameters);

                    string enterState = "Enter";
                    string playState = "Play";

                    // Select the correct state to create if you can play the song in inventory.
                    enterState += "Inventory";
                    

                    if (mIsMedieval)
                    {
                        enterState += "Medieval";
                        playState += "Medieval";
                    }

                    if (mIsMedieval)
                    {
                        instance.mMedieval = true;
                    }

                    instance.mEnterState = enterState;
                    instance.mPlayState = playState;

                    return instance;
                }

                /// <summary>
                /// Always lists the traditional entry, and adds a medieval one only when the actor
                /// has the skill and has unlocked a medieval song.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Violin target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(false), iop.Target));
                    ViolinSkill skill = actor.SkillManager.GetElement((SkillNames)kViolinSkillStoreGUID) as ViolinSkill;
                    if (skill != null)
                    {
                        if (skill.CanPlayMedieval())
                        {
                            results.Add(new InteractionObjectPair(new Definition(true), iop.Target));
                        }
                    }
                }

                /// <summary>
                /// Entries sit under a localized "Play…" submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "Play", new object[] { }) + Localization.Ellipsis };
                }

                /// <summary>
                /// Names the entry from the flag, using "PlayMedieval" or "PlayTradish".
                /// </summary>
                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    string key = string.Empty;
                    if (mIsMedieval)
                    {
                        key = "PlayMedieval";
                    }
                    else
                    {
                        key = "PlayTradish";
                    }
                    return LocalizeString(actor.IsFemale, key);
                }
            }
            #endregion
        }

        /// <summary>
        /// Play variant for one chosen song, using the shorter composition duration; its menu
        /// entries list individual songs.
        /// </summary>
        private sealed class PerformComposition : Play
        {
            public static readonly InteractionDefinition PerformSingleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Violin, PerformComposition>
            {
                /// <summary>
                /// mComp is set on per-song definitions, while the singleton has none.
                /// mSkillToPlayCompositions is the level gate of 6.
                /// </summary>
                Composition mComp;
                int mSkillToPlayCompositions = 6;

                public Definition()
                {

                }

                private Definition(Composition comp)
                {
                    mComp = comp;
                }

                /// <summary>
                /// Needs a free violin and a skill level of 6 or higher.
                /// </summary>
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse && !(a.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID) < mSkillToPlayCompositions);
                }

                /// <summary>
                /// Two-level path: "PlayComp…", then a medieval or traditional submenu chosen from
                /// the song.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string key = string.Empty;
                    if (mComp.Medieval)
                    {
                        key = "PlayMedievalComp";
                    }
                    else
                    {
                        key = "PlayTradishComp";
                    }

                    return new string[] { LocalizeString(isFemale, "PlayComp") + Localization.Ellipsis, LocalizeString(isFemale, key) + Localization.Ellipsis };
                }

                /// <summary>
                /// Adds one entry per song that is medieval or needs at least level 6, provided the
                /// actor meets its level. With default tuning at level 8 this gives six entries:
                /// traditional songs for levels 6, 7 and 8 plus medieval songs for 3, 5 and 7.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Violin target, List<InteractionObjectPair> results)
                {
                    int myLevel = Math.Max(actor.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID), 0);
                    foreach (Composition comp in ViolinSkill.sCompositions)
                    {
                        if ((comp.LevelRequired >= mSkillToPlayCompositions) || comp.Medieval)
                        {
                            if (myLevel >= comp.LevelRequired)
                            {
                                results.Add(new InteractionObjectPair(new Definition(comp), iop.Target));
                            }
                        }
                    }
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    PerformComposition instance = new PerformComposition();
                    instance.Init(ref parameters);

                    string enterState = "Enter";
                    string playState = "Play";

                    enterState += "Inventory";
                    

                    // When autonomy uses the singleton there is no song, so a random traditional
                    // song is drawn for the actor's level, treating a missing skill as level 0.
                    // The pick is stored on the definition itself, so later instances from that
                    // same definition reuse it.
                    if (mComp == null)
                    {
                        if (parameters.Autonomous)
                        {
                            Sim sim = parameters.Actor as Sim;
                            int skillLevel = 0;
                            if (sim != null)
                            {
                                Skill skill = sim.SkillManager.GetElement((SkillNames)kViolinSkillStoreGUID);
                                if (skill != null)
                                {
                                    skillLevel = skill.SkillLevel;
                                }
                                skillLevel = Math.Max(0, skillLevel);
                            }
                            mComp = Composition.GetRandomPlayableComposition(skillLevel, false);
                        }
                    }

                    // Medieval songs switch both states to their medieval forms.
                    if (mComp.Medieval)
                    {
                        enterState += "Medieval";
                        playState += "Medieval";
                        instance.mMedieval = true;
                    }

                    instance.mComp = mComp;
                    instance.mMedieval = mComp.Medieval;

                    instance.mEnterState = enterState;
                    instance.mPlayState = playState;

                    return instance;
                }

                /// <summary>
                /// The song's clip name doubles as its localization key.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, mComp.ClipName);
                }
            }
        }

        /// <summary>
        /// Play variant aimed at a picked romantic candidate, using the "Serenade" play state.
        /// RunCommon cancels the target's interaction when playing ends.
        /// </summary>
        private sealed class Serenade : Play
        {
            public static readonly InteractionDefinition SerenadeSingleton = new Definition();

            /// <summary>
            /// Jig read by BeSerenaded. This field is separate from Play's private jig and is
            /// destroyed in this class's Cleanup.
            /// </summary>
            public SocialJigTwoPerson mJig = null;
            public Sim mTargetSim = null;

            #region Properties
            public SocialJigTwoPerson Jig
            {
                get
                {
                    return mJig;
                }
            }
            public Sim TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }
            #endregion

            #region Overrides
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }
            #endregion

            #region Definintion

            private sealed class Definition : InteractionDefinition<Sim, Violin, Serenade>
            {
                /// <summary>
                /// Greys out with a tooltip when no non-zombie romantic candidate is found.
                /// </summary>
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }
                    if (target.FindPotentialRomanticSims(a).Count < 1)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("NoOneToSerenadeOnLot"));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Serenade");
                }

                /// <summary>
                /// Single-choice Sim picker filled with the same candidates the test checks.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    Sim actor = parameters.Actor as Sim;
                    Violin instrument = parameters.Target as Violin;

                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, instrument.FindPotentialRomanticSims(actor), false);
                }

                /// <summary>
                /// The entry state is fixed and no song is set, so event 200 picks a random
                /// traditional song.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    Serenade instance = new Serenade();
                    instance.Init(ref parameters);

                    
                    instance.mEnterState = "EnterInventory";
                    

                    instance.mPlayState = "Serenade";

                    return instance;
                }
            }

            #endregion
        }

        /// <summary>
        /// Interaction for the Sim being serenaded, linked to the Serenade instance. It routes to
        /// the B position of that Serenade's jig and follows the player's sync for up to
        /// kGiveUpTime minutes. It then loops the listening animation until an exit reason arrives,
        /// which RunCommon sends when playing ends.
        /// </summary>
        private sealed class BeSerenaded : Interaction<Sim, Violin>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Fails at once when the linked Serenade has no jig.
                SocialJigTwoPerson jig = (LinkedInteractionInstance as Serenade).mJig;
                if (jig == null)
                {
                    return false;
                }

                if (!Actor.DoRoute(jig.RouteToJigB(Actor)))
                {
                    return false;
                }

                // Following the player at medium sync keeps both animations in step; the level
                // drops back to minimal after the loop.
                Actor.SynchronizationTarget = LinkedInteractionInstance.InstanceActor;
                Actor.SynchronizationRole = Sim.SyncRole.Follow;
                Actor.SynchronizationLevel = Sim.SyncLevel.Medium;

                if (!Actor.WaitForSynchronizationLevelWithSim(LinkedInteractionInstance.InstanceActor, Sim.SyncLevel.Medium, kGiveUpTime))
                {
                    return false;
                }

                EnterStateMachine("Violin_store", "EnterSerenade", "x");
                AnimateSim("BeSerenaded");

                StandardEntry();

                BeginCommodityUpdates();

                // Ends when RunCommon adds UserCanceled to this Sim after the serenade.
                bool result = DoLoop(ExitReason.Default);

                AnimateSim("ExitSerenade");

                Actor.SynchronizationLevel = Sim.SyncLevel.Minimal;
                EndCommodityUpdates(result);
                StandardExit();

                return result;
            }

            private sealed class Definition : InteractionDefinition<Sim, Violin, BeSerenaded>
            {
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "BeSerenaded");
                }
            }
        }

        /// <summary>
        /// Play variant for busking at kLevelToPlayForTips or above. ProxyInteraction offers Tip
        /// only while the player's current interaction is this type.
        /// </summary>
        private sealed class PlayForTips : Play
        {
            public static readonly InteractionDefinition PlayForTipsSingleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Violin, PlayForTips>
            {
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse && !(a.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID) < Violin.kLevelToPlayForTips);
                }

                /// <summary>
                /// Plain traditional states with no song set, so event 200 picks a random
                /// traditional song.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    PlayForTips instance = new PlayForTips();
                    instance.Init(ref parameters);

                    string enterState = "Enter";
                    string playState = "Play";

                    enterState += "Inventory";
                    

                    instance.mEnterState = enterState;
                    instance.mPlayState = playState;

                    return instance;
                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return LocalizeString("PlayForTips");
                }
            }
        }

        /// <summary>
        /// Pays the player a random tip scaled by the player's level.
        /// </summary>
        private sealed class Tip : Interaction<Sim, Violin>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Routes to the tip case first. The animation plays before checking that someone
                // is still playing, so a player who stopped in the meantime makes this return
                // false.
                if (Target.RouteToTipJar(Actor))
                {
                    Actor.PlaySoloAnimation("a2o_guitar_tip_x", true);
                    if (Target.mPlayingSim == null)
                    {
                        return false;
                    }
                    int skillLevel = Target.mPlayingSim.SkillManager.GetSkillLevel((SkillNames)kViolinSkillStoreGUID);
                    // The range comes from the player's level; level 4 gives a float from 6 to 11.
                    // The amount is truncated when moved, so 8.7 transfers 8 simoleons.
                    float tip = RandomUtil.GetFloat(kMinTipPerLevel[skillLevel], kMaxTipPerLevel[skillLevel]);

                    // A tipper whose funds do not exceed the tip gives nothing, but the
                    // interaction still succeeds.
                    if (Actor.FamilyFunds > tip)
                    {
                        Actor.ModifyFunds(-(int)tip);
                        Target.mPlayingSim.ModifyFunds((int)tip);

                        ViolinSkill skill = Target.mPlayingSim.SkillManager.GetElement((SkillNames)kViolinSkillStoreGUID) as ViolinSkill;
                        if (skill != null)
                        {
                            skill.EarnedTips((int)tip);
                        }
                    }

                    return true;
                }
                return false;
            }

            private sealed class Definition : InteractionDefinition<Sim, Violin, Tip>
            {
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only other Sims can tip, and only while the player is busking.
                    return target.InUse && target.mPlayingSim != null && target.mPlayingSim != a && target.mPlayingSim.CurrentInteraction is PlayForTips;
                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return LocalizeString("Tip");
                }
            }
        }

        /// <summary>
        /// Added to the player's own interaction list while a song plays, so Sims clicking the
        /// player get the violin's watch, dance, tip and take-a-break options.
        /// </summary>
        private sealed class ProxyInteraction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, ProxyInteraction>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Finds the violin through the player's current violin interaction; Tip appears
                /// only for PlayForTips.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    Interaction<Sim, Violin> result = target.CurrentInteraction as Interaction<Sim, Violin>;
                    if (result != null)
                    {
                        results.Add(new InteractionObjectPair(WatchViolin.SingletonWatch, result.Target));
                        results.Add(new InteractionObjectPair(DanceSolo.Singleton, result.Target));
                        if (result is PlayForTips)
                        {
                            results.Add(new InteractionObjectPair(Tip.Singleton, result.Target));
                        }
                        results.Add(new InteractionObjectPair(TakeABreak.Singleton, result.Target));
                    }
                }
            }
        }

        /// <summary>
        /// Same approach for the tip case: clicking it offers Tip on the violin, found through the
        /// interaction stored on the case.
        /// </summary>
        private sealed class TipCaseProxyInteraction : Interaction<Sim, CaseTipJar>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, CaseTipJar, ProxyInteraction>
            {
                protected override bool Test(Sim a, CaseTipJar target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CaseTipJar target, List<InteractionObjectPair> results)
                {
                    Interaction<Sim, Violin> result = target.mCurrentInteraction as Interaction<Sim, Violin>;
                    if (result != null)
                    {
                        results.Add(new InteractionObjectPair(Tip.Singleton, result.Target));
                    }
                }
            }
        }

        /// <summary>
        /// Solo dance bound to a playing violin instead of a stereo, reusing the stereo's dance
        /// logic and localization.
        /// </summary>
        public class DanceSolo : Sims3.Gameplay.Objects.Electronics.Stereo.DanceSolo
        {
            private const string sLocalizationKey = "Gameplay/Objects/Electronics/Stereo/DanceSolo";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Fails without a violin or a player, and a dancer farther than kDanceWatchRadius
            /// routes in first. The dancer's id stays in mDanceres only for the length of the base
            /// run, which lets RunCommon wait for dancers to finish.
            /// </summary>
            protected override bool Run()
            {
                Violin v = Target as Violin;
                if (v == null)
                {
                    return false;
                }

                if (v.mPlayingSim == null)
                {
                    return false;
                }

                if (Actor.GetDistanceToObject(v.mPlayingSim) > Violin.kDanceWatchRadius)
                {
                    if (!Actor.RouteToObjectRadius(v.mPlayingSim, Violin.kDanceWatchRadius))
                    {
                        return false;
                    }
                }

                v.mDanceres.Add(Actor.SimDescription.SimDescriptionId);
                bool result = BaseRun(true);
                v.mDanceres.Remove(Actor.SimDescription.SimDescriptionId);
                return result;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Violin, DanceSolo>
            {
                public Definition()
                {

                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    return Sims3.Gameplay.Objects.Electronics.Stereo.DanceSolo.LocalizeString(actor.IsFemale, "DanceSolo");
                }

                /// <summary>
                /// Refuses when the violin is not being played, for the player itself, for an
                /// autonomous Sim with the Uncomfortable buff, during a serenade, and for Sims
                /// performing a service.
                /// </summary>
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.InUse)
                    {
                        return false;
                    }
                    if (target.mPlayingSim == null)
                    {
                        return false;
                    }
                    if (a == target.mPlayingSim)
                    {
                        return false;
                    }
                    if (isAutonomous && a.BuffManager.HasElement(BuffNames.Uncomfortable))
                    {
                        return false;
                    }
                    if (target.mPlayingSim.InteractionQueue.GetCurrentInteraction() is Serenade)
                    {
                        return false;
                    }
                    if (a.IsPerformingAService)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Paired dance offered through GetYouShouldDanceDefinition while the violin is played.
        /// </summary>
        private sealed class DanceTogetherA : Sims3.Gameplay.Objects.Electronics.Stereo.DanceTogetherA
        {
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Immediate interaction that asks the player to stop by adding UserCanceled. This ends
        /// RunCommon's timed loop and starts the normal wind-down.
        /// </summary>
        private sealed class TakeABreak : ImmediateInteraction<Sim, Violin>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // With no player nothing happens, but the interaction still succeeds.
                if (Target.mPlayingSim != null)
                {
                    Target.mPlayingSim.AddExitReason(ExitReason.UserCanceled);
                }
                return true;
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, Violin, TakeABreak>
            {
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.InUse && target.mPlayingSim != null;
                }

                /// <summary>
                /// Uses the player's gender for the text, falling back to the male form.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    bool gender = false;
                    if (target.mPlayingSim != null)
                    {
                        gender = target.mPlayingSim.IsFemale;
                    }
                    return LocalizeString(gender, "TakeABreak");
                }
            }
        }

        /// <summary>
        /// Watching the violin reuses the generic Sim watch, with the violin as the target.
        /// </summary>
        private sealed class WatchViolin : Sim.GenericWatch
        {
            public static readonly InteractionDefinition SingletonWatch = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Violin, WatchViolin>
            {
                protected override bool Test(Sim a, Violin target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.InUse || target.mPlayingSim == null)
                    {
                        return false;
                    }

                    // A Sim that is using the violin, such as its player, cannot watch it.
                    if (target.IsActorUsingMe(a))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Violin target, InteractionObjectPair iop)
                {
                    // Uses the game's shared "Watch" text.
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:Watch", new object[] { });
                }
            }
        }

        #endregion
    }
}
