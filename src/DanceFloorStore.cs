/*
 * Runs a dance floor where all dancers share one floor-wide dance. The first Sim to start after
 * the previous dance ends picks the style through GetCurrentDanceStyle. Later arrivals join that
 * style until it has run longer than kDanceDurationInMinutes or nobody is using the floor.
 * DanceStore routes each Sim, animates in a loop that polls DanceIsDone, then turns the elapsed
 * hours into points for DanceSkillStore and related skills. Line dances stay in step because
 * IsEveryoneReady and AdvanceDanceStep read and write the CurrentDanceStep of every dancer's
 * running interaction. Slow dances link two DanceStore instances, one leading and one following.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using static Sims3.UI.ObjectPicker;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Members such as InUse, ActorsUsingMe, UseCount, DanceRadius and IsActorUsingMe come from the
    /// inherited DanceFloor hierarchy. They are not declared here, but the group-dance logic below
    /// depends on them to find everyone on the floor.
    /// </summary>
    [RuntimeExport]
    public class DanceFloorStore : DanceFloor
    {
        /// <summary>
        /// Style drives the switch in DanceStore.Run. Basic and Club route to the clicked spot.
        /// Smustle, Mascot and Chicken are step-synchronised line dances. Slow pairs two Sims.
        /// Ballet is danced alone.
        /// </summary>
        public enum DanceStyle
        {
            Basic,
            Club,
            Slow,
            Smustle,
            Mascot,
            Chicken,
            Ballet
        }

        /// <summary>
        /// Holds the same value as DanceSkillStore.kDanceSkillStoreGUID. GetSkillLevel casts it to
        /// SkillNames to read the custom skill's level from a Sim's SkillManager.
        /// </summary>
        private const ulong kDanceSkillStoreGUID = 12874147UL;

        /// <summary>
        /// Shared by every dancer on this floor. GetCurrentDanceStyle sets it only when a new dance
        /// starts, and each dance loop exits as soon as it no longer matches the style that loop is
        /// animating.
        /// </summary>
        private DanceStyle mCurrentDanceStyle;
        /// <summary>
        /// Floor-wide line-dance step counter. GetCurrentDanceStyle resets it to 0,
        /// AdvanceDanceStep increments it for line styles, and it is copied into each dancer's own
        /// CurrentDanceStep.
        /// </summary>
        private int mCurrentDanceStep;
        /// <summary>
        /// Animation state chosen at random by AdvanceDanceStep for the current line-dance step, so
        /// every dancer who advances plays the same loop.
        /// </summary>
        private string mCurrentDanceLoop;

        #region Localization

        /// <summary>
        /// Namespace "Sims3.Store.Objects" minus its first six characters is "Store.Objects", which
        /// becomes "Store/Objects". Adding the type name gives the prefix
        /// "Store/Objects/DanceFloorStore".
        /// </summary>
        private static readonly string sLocalizationKey = typeof(DanceFloorStore).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(DanceFloorStore).Name;

        /// <summary>
        /// Joins prefix, colon and entry name; for example "Watch" becomes
        /// "Store/Objects/DanceFloorStore:Watch". isFemale selects the gendered text variant.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion // Localization

        #region Public Fields

        /// <summary>
        /// Handed out by the EnvironmentTuning override, so every instance of this floor shares one
        /// tuning object.
        /// </summary>
        [Tunable]
        static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();
        /// <summary>
        /// Handed out by the TuningDanceFloor override; shared by all instances like the
        /// environment tuning above.
        /// </summary>
        [Tunable]
        static DanceFloor.Tuning kTuningDanceFloor = new DanceFloor.Tuning();
        /// <summary>
        /// DanceIsDone compares sim minutes elapsed since mDanceStartTime against this value. With
        /// 45, a dance started at 20:00 counts as done once the clock passes 20:45.
        /// </summary>
        [Tunable]
        [TunableComment("Duration of each dance in minutes.  Sims will be pushed to join the next dance.")]
        static float kDanceDurationInMinutes = 45;  // Duration of each dance in minutes.  Sims will be pushed to join the next dance.
        /// <summary>
        /// Read in DanceStore.Run. The roll happens only after a successful, uncancelled dance, and
        /// only when the actor has fewer than two visible queued interactions.
        /// </summary>
        [Tunable]
        [TunableComment("Odds that a sim who completes this dance will queue up the next dance as well.")]
        static float kWaitForNextDanceChance = 75;  // Odds that a sim who completes this dance will queue up the next dance as well.
        /// <summary>
        /// WaitForNextDance idles this many minutes before pushing the next DanceStore as a
        /// continuation.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait before trying to join the next dance")]
        static float kWaitBetweenDancesMinutes = 2;  // Time to wait before trying to join the next dance
        /// <summary>
        /// Every Store*Run method multiplies this by the hours danced. A 45-minute dance gives 200
        /// × 0.75 = 150 points to the custom skill.
        /// </summary>
        [Tunable]
        [TunableComment("Dance skill to give per hour of dance")]
        static float kDanceSkillPerSimHour = 200;  // Dance skill to give per hour of dance
        /// <summary>
        /// Watch.Run routes the watcher into the ring between this radius and kWatchMaxDistance
        /// around the floor.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum distance away from the floor to watch")]
        static float kWatchMinDistance = 4; // Minimum distance away from the floor to watch
        [Tunable]
        [TunableComment("Maximum dinstance away from the floor to watch")]
        static float kWatchMaxDistance = 7;  // Maximum dinstance away from the floor to watch
        /// <summary>
        /// Rate passed to AddMotiveDelta for Social. Solo and line loops add it while more than one
        /// Sim uses the floor. StoreSlowRun adds it for the whole dance.
        /// </summary>
        [Tunable]
        [TunableComment("Social benefit per hour when sims have a dance partner")]
        static float kSocialPerHour = 200;  // Social benefit per hour when sims have a dance partner
        /// <summary>
        /// Applied only by the slow-dance leader, once at the end: hours × 5, so 1.5 hours together
        /// adds 7.5 liking.
        /// </summary>
        [Tunable]
        [TunableComment("LTR boost per hour of slow dancing together")]
        static float kSlowDanceLtrPerHour = 5; // LTR boost per hour of slow dancing together
        /// <summary>
        /// Only line dances and ballet roll against the resulting rate. Basic, club and slow dances
        /// never fail a step.
        /// </summary>
        [Tunable]
        [TunableComment("Dance failure rate per step per skill level away from 10.  (e.g. multiply by 5 for a level five dance skill, multiply by 10 for a zero-level dance skill)")]
        static float kDanceFailRatePerSkill = 1.5f;  // Dance failure rate per step per skill level away from 10.  (e.g. multiply by 5 for a level five dance skill, multiply by 10 for a zero-level dance skill)

        //Low Skill Dance
        [Tunable]
        [TunableComment("Low skill loops")]
        static string[] kClubDanceLowSkillLoops = { "medSkill_loop1_x", "medSkill_loop2_x" };

        //Medium Skill Dance
        [Tunable]
        [TunableComment("Medium skill loops")]
        static string[] kClubDanceMedSkillLoops = { "highSkill_loop1_x", "highSkill_loop2_x", "medSkill_loop1_x", "medSkill_loop2_x", "medSkill_loop1_x", "medSkill_loop2_x" };

        //High Skill Dance
        [Tunable]
        [TunableComment("High skill loops")]
        static string[] kClubDanceHighSkillLoops = { "highSkill_loop1_x", "highSkill_loop2_x", "highSkill_loop1_x", "highSkill_loop2_x", "medSkill_loop1_x", "medSkill_loop2_x" };
        #endregion // Public Fields

        #region Dance Skill

        /// <summary>
        /// Custom skill stored under its own GUID. Besides normal skill points it counts completed
        /// smustle, chicken and mascot dances plus barre minutes, saves them with the skill, and
        /// supplies the skill journal lines.
        /// </summary>
        public class DanceSkillStore : Skill
        {
            #region Public Fields

            /// <summary>
            /// Cast to SkillNames whenever the dance methods award points, so AddElement creates
            /// this skill on a Sim that lacks it.
            /// </summary>
            public static ulong kDanceSkillStoreGUID = 12874147ul;
            /// <summary>
            /// Upper bound used by GetSkillLevel's clamp and by the fail-rate formula (10 − level).
            /// </summary>
            public static int kMaxLevel = 10;

            #endregion // Public Fields

            #region Data Model

            /// <summary>
            /// Returned by GetSkillHash. The four hashes below key the counters inside this skill's
            /// saved property stream.
            /// </summary>
            private const uint kIDHashDancingSkill = 0xECE26D2A; // Hash for skill

            private const uint kIDHashSmustleCount = 0x002E9AA3; // Hash for data
            private const uint kIdHashChickenCount = 0x002E9AA4;
            private const uint kIdHashMascotCount = 0x002E9AA5;
            private const uint kIdHashBarreTime = 0x002E9AA6;

            /// <summary>
            /// Raised by one for each StoreLineRun that ends in the matching style, whatever the
            /// dance's length.
            /// </summary>
            private int mSmustleCount;
            private int mChickenCount;
            private int mMascotCount;
            /// <summary>
            /// Changed only through AddBarreMinutes; the BarreHours journal line shows the raw
            /// minute total.
            /// </summary>
            private int mBarreMinutes;

            #endregion // Data Model

            public DanceSkillStore(SkillNames guid)
                : base(guid)
            {
            }

            DanceSkillStore()
            {
            }

            /// <summary>
            /// Adds the given minutes as they are, with no range check.
            /// </summary>
            public void AddBarreMinutes(int minutes)
            {
                mBarreMinutes += minutes;
            }

            public void AddSmustleDance()
            {
                mSmustleCount += 1;
            }

            public void AddChickenDance()
            {
                mChickenCount += 1;
            }

            public void AddMascotDance()
            {
                mMascotCount += 1;
            }

            public override uint GetSkillHash()
            {
                return kIDHashDancingSkill;
            }

            /// <summary>
            /// Writes base skill data first, then the four counters under their own keys; always
            /// reports success.
            /// </summary>
            public override bool ExportContent(IPropertyStreamWriter writer)
            {
                base.ExportContent(writer);
                writer.WriteInt32(kIDHashSmustleCount, mSmustleCount);
                writer.WriteInt32(kIdHashChickenCount, mChickenCount);
                writer.WriteInt32(kIdHashMascotCount, mMascotCount);
                writer.WriteInt32(kIdHashBarreTime, mBarreMinutes);

                return true;
            }

            /// <summary>
            /// Each counter falls back to 0 when its key is absent from the stream; always reports
            /// success.
            /// </summary>
            public override bool ImportContent(IPropertyStreamReader reader)
            {
                base.ImportContent(reader);
                reader.ReadInt32(kIDHashSmustleCount, out mSmustleCount, 0);
                reader.ReadInt32(kIdHashChickenCount, out mChickenCount, 0);
                reader.ReadInt32(kIdHashMascotCount, out mMascotCount, 0);
                reader.ReadInt32(kIdHashBarreTime, out mBarreMinutes, 0);

                return true;
            }

            /// <summary>
            /// Replaces rather than adds the counters when the incoming skill is a DanceSkillStore.
            /// Any other skill type leaves them unchanged after the base merge.
            /// </summary>
            public override void MergeTravelData(Skill skill)
            {
                base.MergeTravelData(skill);
                DanceSkillStore danceSkill = skill as DanceSkillStore;
                if (danceSkill != null)
                {
                    mSmustleCount = danceSkill.mSmustleCount;
                    mChickenCount = danceSkill.mChickenCount;
                    mMascotCount = danceSkill.mMascotCount;
                    mBarreMinutes = danceSkill.mBarreMinutes;
                }
            }

            /// <summary>
            /// Not saved with the skill. It is null until CreateSkillJournalInfo builds it, and
            /// TrackedStats returns whatever is there.
            /// </summary>
            [Persistable(false)]
            private List<ITrackedStat> mTrackedStats;

            public override List<ITrackedStat> TrackedStats
            {
                get { return mTrackedStats; }
            }

            /// <summary>
            /// Each call replaces the list. Journal order is dance level, then club level if EP5 is
            /// installed, ballet level if EP7 is installed, then barre time and the smustle,
            /// chicken and mascot counts.
            /// </summary>
            public override void CreateSkillJournalInfo()
            {
                mTrackedStats = new List<ITrackedStat>();
                mTrackedStats.Add(new BaseSkill(this));
                if (GameUtils.IsInstalled(ProductVersion.EP5))
                {
                    mTrackedStats.Add(new ClubSkill(this));
                }

                if (GameUtils.IsInstalled(ProductVersion.EP7))
                {
                    mTrackedStats.Add(new BalletSkill(this));
                }
                mTrackedStats.Add(new BarreHours(this));
                mTrackedStats.Add(new Smustles(this));
                mTrackedStats.Add(new Chickens(this));
                mTrackedStats.Add(new Mascots(this));
            }

            /// <summary>
            /// Journal lines keep a reference to the skill and read its counters each time
            /// Description is read, so they always show the current values.
            /// </summary>
            private class Smustles : ITrackedStat
            {
                DanceSkillStore mSkill;
                public Smustles(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "SmustlesDanced", mSkill.mSmustleCount);
                    }
                }
            }

            private class Chickens : ITrackedStat
            {
                DanceSkillStore mSkill;
                public Chickens(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "ChickensDanced", mSkill.mChickenCount);
                    }
                }
            }

            private class Mascots : ITrackedStat
            {
                DanceSkillStore mSkill;
                public Mascots(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "MascotsDanced", mSkill.mMascotCount);
                    }
                }
            }

            private class BarreHours : ITrackedStat
            {
                DanceSkillStore mSkill;
                public BarreHours(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "BarreTime", mSkill.mBarreMinutes);
                    }
                }
            }

            /// <summary>
            /// Level comes from the owner's Dance skill, not from this custom skill. It is 0 when
            /// the Sim is not instantiated or lacks the skill, so a level-4 dancer reads key
            /// "BasicSkill4".
            /// </summary>
            private class BaseSkill : ITrackedStat
            {
                DanceSkillStore mSkill;
                public BaseSkill(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        int level = 0;
                        Sim sim = mSkill.mSkillOwner.CreatedSim;
                        if (sim != null)
                        {
                            Skill temp = sim.SkillManager.GetElement(SkillNames.Dance);
                            if (temp != null)
                            {
                                level = temp.SkillLevel;
                            }
                        }

                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "BasicSkill" + level);
                    }
                }
            }

            /// <summary>
            /// Same pattern as BaseSkill but with the ClubDancing skill; a level-7 club dancer
            /// reads key "EPClubSkill7".
            /// </summary>
            private class ClubSkill : ITrackedStat
            {
                DanceSkillStore mSkill;
                public ClubSkill(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        int level = 0;
                        Sim sim = mSkill.mSkillOwner.CreatedSim;
                        if (sim != null)
                        {
                            Sims3.Gameplay.Skills.Skill temp = sim.SkillManager.GetElement(SkillNames.ClubDancing);
                            if (temp != null)
                            {
                                level = temp.SkillLevel;
                            }
                        }

                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "EPClubSkill" + level);
                    }
                }
            }

            /// <summary>
            /// Same pattern with the Ballet skill and key prefix "EPBalletSkill"; no instantiated
            /// Sim gives "EPBalletSkill0".
            /// </summary>
            private class BalletSkill : ITrackedStat
            {
                DanceSkillStore mSkill;
                public BalletSkill(DanceSkillStore skill)
                {
                    mSkill = skill;
                }

                public string Description
                {
                    get
                    {
                        int level = 0;
                        Sim sim = mSkill.mSkillOwner.CreatedSim;
                        if (sim != null)
                        {
                            Sims3.Gameplay.Skills.Skill temp = sim.SkillManager.GetElement(SkillNames.Ballet);
                            if (temp != null)
                            {
                                level = temp.SkillLevel;
                            }
                        }

                        return LocalizeString(mSkill.mSkillOwner.IsFemale, "EPBalletSkill" + level);
                    }
                }
            }

            /// <summary>
            /// Acts only when the owner has an instantiated Sim. A pending ambitious alarm is
            /// pushed back by AmbitiousTraitAnxietyDays and its buff removed. Reaching max level
            /// removes the skill desire. The sting plays only for selectable Sims, but the
            /// notification is shown for any instantiated Sim.
            /// </summary>
            public override void SkillLeveledUp()
            {
                Sim sim = mSkillOwner.CreatedSim;
                bool ltm = ReachedMaxLevel();
                bool flag = false;
                if (sim != null)
                {
                    if (sim.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
                    {
                        sim.SetNewAlarmTime(sim.AmbitiousToAdvanceHandle, TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days);
                        sim.BuffManager.RemoveElement(BuffNames.Ambitiousness);
                    }

                    if (ltm)
                    {
                        mSkillOwner.SkillManager.RemoveDesire(sim, base.Guid);
                    }
                    flag = sim.IsSelectable;

                    if (flag)
                    {
                        PlayLevelUpSting(ltm);
                    }

                    // The shared skill text is filled with the Sim, this skill's name and its new
                    // level.
                    ShowTNSWindow(Localization.LocalizeString(mSkillOwner.IsFemale, "Gameplay/Skills/Skill:SkillLevelIncreasedDialogText", new object[] { sim, base.Name, SkillLevel }));
                }
            }
        }

        #endregion // Dance Skill
        #region Watch Interaction

        /// <summary>
        /// Lets other Sims watch the floor while anyone is dancing.
        /// </summary>
        private sealed class Watch : Interaction<Sim, DanceFloorStore>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Definition

            private sealed class Definition : InteractionDefinition<Sim, DanceFloorStore, Watch>
            {
                protected override bool Test(Sim a, DanceFloorStore target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A Sim already dancing on the floor cannot watch it; anyone else can only
                    // while the floor is in use.
                    if (target.IsActorUsingMe(a)) return false;
                    return target.InUse;
                }

                protected override string GetInteractionName(Sim actor, DanceFloorStore target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Watch", new object[] { actor });
                }
            }

            #endregion // Definition

            protected override bool Run()
            {
                // Come to watching distance and face the floor.
                if (!Actor.RouteToObjectRadialRange(Target, kWatchMinDistance, kWatchMaxDistance)) return false;
                // Turning to the floor's position after routing keeps the watcher facing the
                // dancers rather than their route direction.
                Actor.RouteTurnToFace(Target.Position);

                // Do watch logic here
                base.LowerPriority();
                base.StandardEntry(false);
                base.BeginCommodityUpdates();
                // Registration pairs with UnregisterGroupTalk after the loop, so each WatchLoop
                // tick's TryGroupTalk can join nearby conversations.
                Actor.RegisterGroupTalk();
                this.Actor.LoopIdle();
                // DoLoop keeps calling WatchLoop until an exit reason is added. The loop ends by
                // cancellation or by WatchLoop's Finished once nobody is dancing.
                bool success = base.DoLoop(ExitReason.Default, new Interaction<Sim, DanceFloorStore>.InsideLoopFunction(WatchLoop), mCurrentStateMachine);
                Actor.UnregisterGroupTalk();
                base.EndCommodityUpdates(success);
                base.StandardExit(false, false);
                return success;
            }

            /// <summary>
            /// Each tick tries a group talk and ends the watch as soon as InUse is false.
            /// </summary>
            private void WatchLoop(StateMachineClient smc, LoopData loopData)
            {
                Actor.TryGroupTalk(false);
                if (!Target.InUse)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }

        #endregion // Watch Interaction

        #region WaitForNextDance

        /// <summary>
        /// Created only by DanceStore.Run as a continuation. It is not registered in OnStartup, so
        /// it never appears in the object's menu.
        /// </summary>
        private sealed class WaitForNextDance : Interaction<Sim, DanceFloorStore>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Definition

            private sealed class Definition : InteractionDefinition<Sim, DanceFloorStore, WaitForNextDance>
            {
                protected override bool Test(Sim a, DanceFloorStore target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes; the dance it pushes runs its own Test.
                    return true;
                }

                protected override string GetInteractionName(Sim actor, DanceFloorStore target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "WaitForDance", new object[] { actor});
                }
            }

            #endregion // Definition

            /// <summary>
            /// Picks a random style different from the floor's current one, idles, then pushes a
            /// DanceStore with that style.
            /// </summary>
            protected override bool Run()
            {
                List<DanceStyle> styles = new List<DanceStyle>();
                styles.Add(DanceStyle.Basic);
                styles.Add(DanceStyle.Club);
                styles.Add(DanceStyle.Slow);
                styles.Add(DanceStyle.Smustle);
                styles.Add(DanceStyle.Mascot);
                styles.Add(DanceStyle.Chicken);
                styles.Add(DanceStyle.Ballet);

                // Removing the current style leaves six candidates, so the recommendation is
                // always a change of style.
                styles.Remove(Target.mCurrentDanceStyle);
                DanceStyle danceStyle = RandomUtil.GetRandomObjectFromList<DanceStyle>(styles);

                // Do wait logic here
                this.Actor.LoopIdle();
                // The pushed dance only uses the picked style if the floor's dance has ended by
                // then. Otherwise GetCurrentDanceStyle returns the running style and the Sim
                // simply rejoins it.
                DoTimedLoop(kWaitBetweenDancesMinutes);

                // Do next dance interaction
                return TryPushAsContinuation(new DanceStore.Definition(danceStyle));
            }
        }

        #endregion // WaitForNextDance

        #region DanceFloor
        #region DanceStore

        /// <summary>
        /// One Sim's part in a floor dance. It reuses Stereo.DanceSolo's solo loop and delegates
        /// for basic dancing, and adds routing, animation and skill awards for each store style.
        /// </summary>
        public class DanceStore : Stereo.DanceSolo
        {
            /// <summary>
            /// Set while a line dancer has finished its step and is waiting; IsEveryoneReady
            /// advances the floor only when every dancer reports true.
            /// </summary>
            private bool mWaitingToAdvance;
            /// <summary>
            /// Per-dancer copy of the floor step. AdvanceDanceStep overwrites it, and StoreLineRun
            /// compares it with its last seen step to leave the wait.
            /// </summary>
            private int mCurrentDanceStep;
            /// <summary>
            /// Holds the Social delta this interaction added. It is kept non-null only while the
            /// floor has other users, so at most one delta is active.
            /// </summary>
            private MotiveDelta mSocialDelta;
            /// <summary>
            /// Decides who drives the slow-dance state machine. The partner's value is read when
            /// choosing this side's role.
            /// </summary>
            private bool mIsSlowDanceLeader;
            /// <summary>
            /// Set after this side has routed to its slow-dance jig; the partner polls it before
            /// starting the dance.
            /// </summary>
            private bool mIsRoutingDone;
            /// <summary>
            /// Captured in Init from the menu click. Its type chooses between routing anywhere
            /// within DanceRadius and routing to the clicked point.
            /// </summary>
            private GameObjectHit Hit;

            /// <summary>
            /// Default definition with style Basic, registered in OnStartup; AddInteractions
            /// expands it into one menu entry per style.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, DanceFloorStore, DanceStore>, IRestrictedAntiTraitIcons
            {
                /// <summary>
                /// Defaults to Basic, so the parameterless constructor yields a basic dance
                /// request.
                /// </summary>
                private DanceStyle mStyle;
                public DanceStyle Style()
                {
                    return mStyle;
                }

                public Definition()
                {
                }

                public Definition(DanceStyle style)
                {
                    mStyle = style;
                }

                /// <summary>
                /// When others are already dancing, a single entry with the floor's current style
                /// is offered, and GetInteractionName labels it Join. Otherwise style entries are
                /// built from the music sources around the floor.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, DanceFloorStore target, List<InteractionObjectPair> results)
                {
                    if (target.InUse && !target.IsActorUsingMe(actor))
                    {
                        results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(target.mCurrentDanceStyle), iop.Target));
                    }
                    else
                    {
                        bool baseAllowed;
                        bool clubAllowed;
                        bool slowAllowed;
                        target.GetCanDanceOnFloor(out baseAllowed, out clubAllowed, out slowAllowed);
                        bool simAllowsBaseDance = baseAllowed && Stereo.SimCanBaseDance(actor, target);
                        bool simAllowsClubDance = clubAllowed && Stereo.SimCanClubDance(actor, target);
                        bool inDanceClub = Stereo.ObjectIsInDanceClub(target);
                        simAllowsClubDance = true;
                        bool clubDance = simAllowsClubDance && inDanceClub;

                        if (simAllowsBaseDance || clubDance)
                        {
                            results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(clubDance ? DanceStyle.Club : DanceStyle.Basic), iop.Target));
                        }
                        if (simAllowsClubDance && !clubDance)
                        {
                            results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Club), iop.Target));
                        }
                        if (!simAllowsBaseDance && !simAllowsClubDance)
                        {
                            results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Basic), iop.Target));
                        }
                        // These four styles are listed whenever the floor is free or used by this
                        // actor. Test below still removes most of them for children.
                        results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Ballet), iop.Target));
                        results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Chicken), iop.Target));
                        results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Mascot), iop.Target));
                        results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Smustle), iop.Target));
                        // Slow dance is offered only to teens and older; Test also greys it out
                        // when no partner is available.
                        if (actor.SimDescription.TeenOrAbove)
                        {
                            results.Add(new InteractionObjectPair(new DanceFloorStore.DanceStore.Definition(DanceStyle.Slow), iop.Target));
                        }
                    }
                }

                protected override string GetInteractionName(Sim actor, DanceFloorStore target, InteractionObjectPair iop)
                {
                    string str;
                    if (target.InUse && !target.IsActorUsingMe(actor))
                    {
                        // Join covers every style because the floor's current style overrides the
                        // request in Run.
                        str = LocalizeString(actor.IsFemale, "Join", new object[] { actor });
                    }
                    else
                    {
                        // Party music makes the basic and club names rotate with the hour of day;
                        // see GetDanceName.
                        str = GetDanceName(actor, mStyle, Stereo.PartySimIsGettingMusicFromPartyLocation(actor, target));
                    }
                    return str;
                }

                /// <summary>
                /// Rejects clicks on floor points the actor cannot route to before the typed Test
                /// below runs. A hit equal to NoHit skips the point check.
                /// </summary>
                public override Sims3.Gameplay.Interactions.InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Route route = parameters.Actor.CreateRoute();
                    GameObjectHit hit = parameters.Hit;
                    if ((hit != GameObjectHit.NoHit) && !route.IsPointRoutable(hit.mPoint))
                    {
                        return InteractionTestResult.NoLosNoThreatening;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Only slow dance shows a picker: candidates from GetSimsAvailableForSlowDance
                /// with one selectable row. The choice later comes back through GetSelectedObject
                /// in StoreSlowRun.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    if (Style() != DanceStyle.Slow)
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                    else
                    {
                        DanceFloorStore target = parameters.Target as DanceFloorStore;
                        if (target == null)
                        {
                            listObjs = null;
                            headers = null;
                            NumSelectableRows = 0;
                        }
                        else
                        {
                            NumSelectableRows = 1;
                            List<Sim> list = target.GetSimsAvailableForSlowDance(parameters.Actor as Sim);
                            PopulateSimPicker(ref parameters, out listObjs, out headers, list, false);
                        }
                    }
                }

                protected override bool Test(Sim a, DanceFloorStore target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Children may request only Ballet and Basic. Run repeats the check because
                    // the floor can impose a different style.
                    if (a.SimDescription.Child && Style() != DanceStyle.Ballet && Style() != DanceStyle.Basic) return false;
                    if (a.SimDescription.IsZombie) return false;
                    bool baseAllowed;
                    bool clubAllowed;
                    bool slowAllowed;
                    target.GetCanDanceOnFloor(out baseAllowed, out clubAllowed, out slowAllowed);
                    // Needs at least one nearby music source that allows basic or club dancing.
                    // Slow-only music is not enough, and it greys out with the stereo's tooltip.
                    if (!baseAllowed && !clubAllowed)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:NeedMusicToDance", new object[0]));
                        return false;
                    }
                    // Slow dance greys out with NoPartners when the lot has no eligible partner,
                    // so the picker is never empty.
                    if ((Style() == DanceStyle.Slow) && (target.GetSimsAvailableForSlowDance(a).Count == 0))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoPartners", new object[] { a }));
                        return false;
                    }
                    return true;
                }

                public List<TraitNames> GetRestrictedAntiTraitIcons(Sim actor)
                {
                    return new List<TraitNames> { TraitNames.CouchPotato };
                }
            }

            /// <summary>
            /// Shows the requested style while queued. Once this is the actor's current
            /// interaction, it shows the floor's actual style, which may differ after
            /// GetCurrentDanceStyle.
            /// </summary>
            public override string GetInteractionName()
            {
                DanceStyle style = DanceStyle.Basic;
                Definition definition = InteractionDefinition as Definition;
                if (definition != null)
                {
                    style = definition.Style();
                }

                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if ((danceFloor != null) && (this.Actor.InteractionQueue.GetCurrentInteraction() == this))
                {
                    style = danceFloor.mCurrentDanceStyle;
                }

                return GetDanceName(this.Actor, style, Stereo.PartySimIsGettingMusicFromPartyLocation(this.Actor, this.Target));
            }

            /// <summary>
            /// Read by IsEveryoneReady on every dancer's running interaction.
            /// </summary>
            public bool WaitingToAdvance()
            {
                return mWaitingToAdvance;
            }

            public int CurrentDanceStep
            {
                get { return mCurrentDanceStep; }
                set { mCurrentDanceStep = value; }
            }

            /// <summary>
            /// Keeps the click from the interaction parameters; the routing helpers read Hit.mType
            /// and Hit.mPoint later.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                Hit = parameters.Hit;
            }

            /// <summary>
            /// Clicking the floor object lets the Sim stop anywhere within DanceRadius of it.
            /// Clicking a point requires reaching that exact point. Either failure aborts the
            /// dance.
            /// </summary>
            private bool RouteToHitPoint()
            {
                if (this.Hit.mType == GameObjectHitType.Object)
                {
                    if (!this.Actor.RouteToObjectRadialRange(this.Target, 0f, this.Target.DanceRadius))
                    {
                        return false;
                    }
                }
                else if (!this.Actor.RouteToPoint(this.Hit.mPoint))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Resolves the style, dispatches to one Store*Run method, and on success plays a
            /// random celebration and may queue WaitForNextDance.
            /// </summary>
            protected override bool Run()
            {
                // The inherited DanceSolo logic works on mDanceFloor, so it must be set before any
                // base code runs.
                mDanceFloor = this.Target as DanceFloor;
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if (danceFloor == null) return false;

                Definition definition = InteractionDefinition as Definition;
                // Starts a new floor dance with the requested style if the previous one is done.
                // Otherwise the floor's style wins, so a Sim asking for Ballet during a Smustle
                // dances Smustle.
                DanceStyle style = danceFloor.GetCurrentDanceStyle(definition.Style());
                // Repeats the Definition's child rule against the style actually in force.
                if (this.Actor.SimDescription.Child && style != DanceStyle.Ballet && style != DanceStyle.Basic)
                {
                    return false;
                }

                bool success = false;
                switch (style)
                {
                    // Only Basic and Club route here. Slow, line and ballet dances do their own
                    // routing to slots, jigs or the hit point.
                    case DanceStyle.Basic:
                        if (RouteToHitPoint())
                        {
                            success = StoreBaseRun();
                        }
                        break;
                    case DanceStyle.Club:
                        if (RouteToHitPoint())
                        {
                            success = StoreClubRun();
                        }
                        break;
                    case DanceStyle.Slow:
                        success = StoreSlowRun();
                        break;
                    case DanceStyle.Smustle:
                    case DanceStyle.Mascot:
                    case DanceStyle.Chicken:
                        success = StoreLineRun(style);
                        break;
                    case DanceStyle.Ballet:
                        success = StoreBalletRun();
                        break;
                }

                // Success from StoreSlowRun also includes the case where no partner could be
                // found.
                if (success)
                {
                    // One of six reactions is picked at random and played whenever the Sim can.
                    ReactionTypes reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(new ReactionTypes[]
                    {
                        ReactionTypes.Cheer,
                        ReactionTypes.Clap,
                        ReactionTypes.Excited,
                        ReactionTypes.Giggle,
                        ReactionTypes.PumpFist,
                        ReactionTypes.Yay
                    });
                    this.Actor.PlayReaction(reaction, ReactionSpeed.NowOrLater);

                    // Possibly queue up for the next dance.
                    if (!Cancelled && RandomUtil.RandomChance(kWaitForNextDanceChance) && (this.Actor.InteractionQueue.GetNumVisibleInteractions() < 2))
                    {
                        // Uses the same priority, autonomy flag and cancellability as this dance,
                        // so a player-directed dance queues a player-directed wait.
                        InteractionInstance nextDance = WaitForNextDance.Singleton.CreateInstance(danceFloor, this.Actor, GetPriority(), Autonomous, CancellableByPlayer);
                        if (nextDance != null)
                        {
                            TryPushAsContinuation(nextDance);
                        }
                    }
                }
                return success;
            }

            /// <summary>
            /// Basic dance: reuses Stereo.DanceSolo's "stereo" state machine and DanceSoloDelegate,
            /// and adds the store skill award on exit.
            /// </summary>
            protected bool StoreBaseRun()
            {
                Stereo targetStereo = this.TargetStereo;
                if (targetStereo != null)
                {
                    targetStereo.AddSimListener(this.Actor);
                }

                // The same jig asset serves basic, club and line dances. It only reserves space
                // for the Sim and is not shown.
                string jigName = "lineDance_jig_store";

                // Create the reserved slot jig, but don't add it to the world yet,
                // and don't route it there.
                this.mReservedJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, ProductVersion.Undefined);
                this.mReservedJig.SetHiddenFlags(HiddenFlags.HiddenOffscreen);
                if (this.mReservedJig == null || this.mReservedJig is FailureObject)
                {
                    return false;
                }

                // Create the dancing jig and place it where the Sim stands.
                this.mDancingJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, ProductVersion.Undefined);
                // Places the dancing jig where the Sim stands, or routes the Sim to a nearby clear
                // spot first.
                if (RouteToAndPlaceDancingJigIgnoringFloor(this.Actor, this.Target, this.mDancingJig, false) == false)
                {
                    return false;
                }

                // Lowering priority lets other Sims' interactions take over the floor without
                // waiting on this dance.
                LowerPriority();
                StandardEntry();
                // Base rate for Dance skill gain while dancing; it may grow by the bonus below.
                float num = Stereo.RateOfSkillGainForDancing;

                int num2 = this.Actor.SkillManager.GetSkillLevel(SkillNames.Dance);
                int num3 = this.Actor.SkillManager.GetSkillLevel(SkillNames.ClubDancing);
                // Bonus gain applies when Dance is below ClubDancing; for example Dance 2 and
                // ClubDancing 5 earns the bonus.
                mHasBonusSkillGain = num2 < num3;
                if (mHasBonusSkillGain)
                {
                    num += Stereo.BonusRateOfSkillGainForDancing;
                }
                Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Dance, num);
                base.BeginCommodityUpdates();
                ActiveTopic.AddToSim(this.Actor, "Dancing");
                // Enters the stereo state machine with the stereo as the second actor, matching
                // the animations DanceSoloDelegate expects.
                EnterStateMachine("stereo", "Enter", "x", "stereo");
                SetParameter("UseRemote", false);
                DateAndTime currentTime = SimClock.CurrentTime();
                IndexOnDancePositions = 0;
                // Animation expertise is one less than the Dance level, never below 0: level 0 or
                // 1 gives 0, level 5 gives 4.
                base.SetParameter("DanceLevel", (DanceExpertise)Math.Max(0, num2 - 1));

                base.AnimateSim("Dance_PosA");

                // DanceSoloDelegate runs each tick and adds Finished when the floor's dance ends
                // or the music stops.
                bool success = DoLoop(ExitReason.Default, DanceSoloDelegate, mCurrentStateMachine);
                base.AnimateSim("Dance_PosA");

                Actor.SkillManager.StopSkillGain(SkillNames.Dance);
                base.EndCommodityUpdates(success);
                // Elapsed sim hours from before the loop; one and a half hours gives 300
                // custom-skill points at the default rate.
                float num4 = SimClock.ElapsedTime(TimeUnit.Hours, currentTime);
                // AddElement creates the custom skill if the Sim lacks it and returns the existing
                // one otherwise.
                Skill element = Actor.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID);
                if (element != null)
                {
                    element.AddPoints(kDanceSkillPerSimHour * num4);
                }

                base.SetParameter("UseRemote", false);
                base.AnimateSim("Exit");
                StandardExit();
                return success;
            }

            /// <summary>
            /// Club dance: random club loops chosen by combined skill until the floor's dance ends
            /// or switches from Club.
            /// </summary>
            protected bool StoreClubRun()
            {
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if (danceFloor == null) return false;

                if (this.Hit.mType == GameObjectHitType.Object)
                {
                    if (!this.Actor.RouteToObjectRadialRange(this.Target, 0f, this.Target.DanceRadius))
                    {
                        return false;
                    }
                }
                else if (!this.Actor.RouteToPoint(this.Hit.mPoint))
                {
                    return false;
                }

                // Uses the same jig as the basic and line dances, placed by
                // RouteToAndPlaceDancingJigIgnoringFloor.
                string jigName = "lineDance_jig_store";

                // Create the dancing jig and place it where the Sim stands.
                this.mDancingJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, ProductVersion.Undefined);
                if (RouteToAndPlaceDancingJigIgnoringFloor(this.Actor, this.Target, this.mDancingJig, false) == false)
                {
                    return false;
                }

                LowerPriority();
                StandardEntry();
                base.BeginCommodityUpdates();
                EnterStateMachine("dancefloor_store", "Enter", "x");
                base.AnimateSim("DanceIdle");
                base.AnimateSim("Club_Dance");

                // Combined level above 6 uses the high list and 4 to 6 the medium list. The
                // duplicated entries weight the pick: the medium list plays a high loop one time
                // in three, the high list two times in three.
                string[] danceLoops = kClubDanceLowSkillLoops;
                int skillLevel = GetSkillLevel(this.Actor);
                if (skillLevel > 6)
                {
                    danceLoops = kClubDanceHighSkillLoops;
                }
                else if (skillLevel > 3)
                {
                    danceLoops = kClubDanceMedSkillLoops;
                }
                DateAndTime clubDanceStartTime = SimClock.CurrentTime();
                // Each pass plays one random loop then returns to the Club_Dance hub state, so the
                // exit checks run between loops.
                while (!this.Cancelled && !danceFloor.DanceIsDone() && (danceFloor.mCurrentDanceStyle == DanceStyle.Club))
                {
                    string randomStr = RandomUtil.GetRandomStringFromList(danceLoops);

                    base.AnimateSim(randomStr);
                    base.AnimateSim("Club_Dance");
                }
                base.AnimateSim("DanceIdle");
                base.AnimateSim("Exit");
                base.EndCommodityUpdates(true);
                StandardExit();

                // Hours are measured after the exit animations, so they include entry and exit
                // time.
                float hours4 = SimClock.ElapsedTime(TimeUnit.Hours, clubDanceStartTime);

                Skill skill = Actor.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID);
                if (skill != null)
                {
                    skill.AddPoints(DanceFloorStore.kDanceSkillPerSimHour * hours4);
                }

                // ClubDancing gets its rate times 60 per hour, the same formula StoreLineRun uses.
                skill = Actor.SkillManager.AddElement(SkillNames.ClubDancing);
                if (skill != null)
                {
                    skill.AddPoints(Stereo.RateOfSkillGainForClubDancing * 60.0f * hours4);
                }

                return true;
            }

            /// <summary>
            /// Line dance: every dancer waits for the others, then all play the step loop the floor
            /// chose, so the group stays in step.
            /// </summary>
            protected bool StoreLineRun(DanceStyle style)
            {
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if (danceFloor == null) return false;

                int slot = 0;
                // Routes the Sim to one of the floor's line-dance slots; no free or reachable slot
                // aborts before anything is created.
                if (!this.Actor.RouteToSlotList(danceFloor, danceFloor.mLineDanceSlots, out slot))
                {
                    return false;
                }

                string jigName = "lineDance_jig_store";
                this.mDancingJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, ProductVersion.Undefined);
                if (this.mDancingJig == null || mDancingJig is FailureObject)
                {
                    mDancingJig.Destroy();
                    mDancingJig = null;
                    return false;
                }

                // Registering the Sim with the jig lets the social-jig system treat it as this
                // dancer's reserved spot.
                SocialJig jig = this.mDancingJig as SocialJig;
                if (jig != null)
                {
                    jig.RegisterParticipants(Actor, null);
                }

                // The jig goes exactly where the slot put the Sim, facing the same way, fully
                // transparent.
                Vector3 position = Actor.Position;
                Vector3 forwardVector = Actor.ForwardVector;
                mDancingJig.SetPosition(position);
                mDancingJig.SetForward(forwardVector);
                mDancingJig.AddToWorld();
                mDancingJig.SetOpacity(0.0f, 0f);

                // Lowering priority lets other Sims' interactions take over the floor without
                // waiting on this dance.
                LowerPriority();
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("dancefloor_store", "Enter", "x");
                AnimateSim("DanceIdle");

                // A late joiner takes the floor's current step, so it does not count earlier steps
                // as unseen advances.
                this.CurrentDanceStep = danceFloor.mCurrentDanceStep;

                int lastDanceStep = danceFloor.mCurrentDanceStep;
                DateAndTime lineDanceStartTime = SimClock.CurrentTime();
                // Combined level 4 gives 1.5 × (10 − 4) = 9. Level 10 gives 0 and never fails;
                // level 0 gives 15.
                float danceFailRate = kDanceFailRatePerSkill * (DanceSkillStore.kMaxLevel - GetSkillLevel(this.Actor));
                // Runs until cancelled, until the floor's dance times out or empties, or until a
                // new dance changes the style.
                while (!this.Cancelled && !danceFloor.DanceIsDone() && danceFloor.mCurrentDanceStyle == style)
                {
                    // Marks this dancer as ready before each readiness check.
                    mWaitingToAdvance = true;
                    // IsEveryoneReady is evaluated for every dancer on each pass. When all are
                    // waiting, it advances the floor and pushes the new step into every dancer, so
                    // the caller and the others all see a changed step and continue.
                    if (!danceFloor.IsEveryoneReady() && lastDanceStep == CurrentDanceStep)
                    {
                        Simulator.Sleep(0);
                    }
                    else
                    {
                        mWaitingToAdvance = false;
                        lastDanceStep = CurrentDanceStep;

                        // The style's root state comes before either the fail animation or the
                        // shared step loop.
                        AnimateSim(danceFloor.GetDanceRoot(style));
                        // On a failed roll the Sim stumbles, stays marked waiting and re-syncs to
                        // the floor step, so it sits out until the next group advance. Visibly
                        // pregnant Sims never fail.
                        if (RandomUtil.RandomChance(danceFailRate) && !this.Actor.SimDescription.IsVisuallyPregnant)
                        {
                            mWaitingToAdvance = true;
                            AnimateSim(danceFloor.GetDanceFail(style));
                            this.Actor.LoopIdle();
                            this.CurrentDanceStep = danceFloor.mCurrentDanceStep;
                            lastDanceStep = danceFloor.mCurrentDanceStep;
                        }
                        else
                        {
                            // Every dancer who advanced plays the loop AdvanceDanceStep picked for
                            // this step.
                            AnimateSim(danceFloor.mCurrentDanceLoop);
                        }

                        // Social rises only while someone else is on the floor. The delta is added
                        // once and removed when the Sim is alone again.
                        if (Target.UseCount > 1)
                        {
                            if (mSocialDelta == null)
                            {
                                mSocialDelta = AddMotiveDelta(CommodityKind.Social, kSocialPerHour);
                            }
                        }
                        else if (mSocialDelta != null)
                        {
                            RemoveMotiveDelta(mSocialDelta);
                            mSocialDelta = null;
                        }
                    }
                }
                // Hours from the first step wait to loop exit, which sets both skill awards below.
                float hours = SimClock.ElapsedTime(TimeUnit.Hours, lineDanceStartTime);

                DanceSkillStore skill = Actor.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID) as DanceSkillStore;
                if (skill != null)
                {
                    skill.AddPoints(DanceFloorStore.kDanceSkillPerSimHour * hours);
                    // The counter matching the danced style is bumped once per completed line
                    // dance, whatever its length.
                    switch (style)
                    {
                        case DanceStyle.Smustle:
                            skill.AddSmustleDance();
                            break;
                        case DanceStyle.Mascot:
                            skill.AddMascotDance();
                            break;
                        case DanceStyle.Chicken:
                            skill.AddChickenDance();
                            break;
                    }
                }

                // ClubDancing gains at its tuned rate × 60 per hour, for example 0.5 hours with a
                // rate of 1 gives 30.
                Skill skill2 = Actor.SkillManager.AddElement(SkillNames.ClubDancing);
                if (skill2 != null)
                {
                    skill2.AddPoints(Stereo.RateOfSkillGainForClubDancing * 60.0f * hours);
                }

                // Returns through the style's root and idle states so the exit transition starts
                // from a known state.
                AnimateSim(danceFloor.GetDanceRoot(style));
                AnimateSim("DanceIdle");
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit();

                return true;
            }

            /// <summary>
            /// Slow dance: finds a partner, links this interaction with the partner's DanceStore,
            /// assigns leader and follower, routes both to a two-person jig, then the leader
            /// animates both Sims.
            /// </summary>
            protected bool StoreSlowRun()
            {
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if (danceFloor == null) return false;

                // The partner normally comes from the slow-dance picker.
                Sim selectedDancePartner = GetSelectedObject() as Sim;
                if (selectedDancePartner == null)
                {
                    // This interaction was constructed (probably by a Social)
                    // without a dance partner selected.  Normally this would
                    // be a failure, but we can attempt to solve this.
                    if (LinkedInteractionInstance != null)
                    {
                        return false;
                    }

                    // May still be null, for example when the actor's partner is off the lot.
                    selectedDancePartner = danceFloor.GetBestSlowDancePartner(Actor);
                }
                if (selectedDancePartner == null)
                {
                    // No partner means nothing to do, and it reports success.
                    return true;  // We successfully did -every single thing- we were asked to.
                }

                // Records the partner as the selection so a partner's interaction that links back
                // can recognise this one.
                if (SelectedObjects == null)
                {
                    SelectedObjects = new List<object>(1);
                    SelectedObjects.Add(selectedDancePartner);
                }

                DanceStore targetSlowInteraction = null;
                // An already linked interaction is the preferred counterpart; it must itself be a
                // DanceStore to be used.
                if (LinkedInteractionInstance != null)
                {
                    targetSlowInteraction = LinkedInteractionInstance as DanceStore;
                }

                
                if (targetSlowInteraction == null)
                {
                    // Otherwise looks at whatever the partner is running now; a DanceStore already
                    // linked elsewhere ends this attempt.
                    targetSlowInteraction = selectedDancePartner.InteractionQueue.GetCurrentInteraction() as DanceStore;

                    // The current interaction has an existing link.  Do not try to connect to that link.
                    if ((targetSlowInteraction != null) && (targetSlowInteraction.LinkedInteractionInstance != null))
                    {
                        return false;
                    }
                }

                // If we haven't connected to a target interaction yet, and
                // the partner isn't autonomy disabled, and they're eligible
                // for this interaction, then push it and wait (assuming that
                // the current selecteddance partner greeted.
                if ((targetSlowInteraction == null)
                    && !selectedDancePartner.Autonomy.AutonomyDisabled)
                {
                    // The partner is asked to dance only when greeted on this lot or in the
                    // floor's room. The new interaction is autonomous and cancellable, with this
                    // actor as its selection.
                    if (selectedDancePartner.IsGreetedOnLot(this.Target.LotCurrent)
                        || (selectedDancePartner.RoomId == this.Target.RoomId))
                    {
                        InteractionInstance newInteraction = this.InteractionDefinition.CreateInstance(this.Target, selectedDancePartner, GetPriority(), true, true);
                        newInteraction.SelectedObjects = new List<object>(1);
                        newInteraction.SelectedObjects.Add(this.Actor);
                        // The link is made only if the partner's queue accepted the interaction as
                        // a non-duplicate. The leader flag is set either way and may be reversed
                        // below.
                        if (selectedDancePartner.InteractionQueue.AddAfterCheckingForDuplicates(newInteraction))
                        {
                            targetSlowInteraction = newInteraction as DanceStore;
                            this.LinkedInteractionInstance = newInteraction;
                        }

                        // Lead if the target is greeted and not working.
                        // This is likely to be overriden further down by
                        // other contigencies.
                        mIsSlowDanceLeader = true;
                    }
                }

                // If there's still not a whole lot to connect to, fail out,
                // because the partner's probably disabled or busy.
                // Alternatively they just don't know this dance.  ;)
                // Also, let's save time and return false if this DanceStore
                // is lined to something else.
                bool FoundLinker = false;
                // Three outcomes follow. An unclaimed partner interaction is claimed here. One
                // that already selected this actor is linked if free. Anything else leaves
                // FoundLinker false and the attempt fails.
                if (targetSlowInteraction != null)
                {
                    // Both sides linked, but not to each other, means the partner belongs to
                    // another pair.
                    if ((LinkedInteractionInstance != null)
                        && (targetSlowInteraction.LinkedInteractionInstance != null)
                        && (LinkedInteractionInstance != targetSlowInteraction))
                    {
                        return false;
                    }
                    // Linking only happens when both interactions target this same floor.
                    if (targetSlowInteraction.Target == this.Target)
                    {
                        if (targetSlowInteraction.SelectedObjects == null)
                        {
                            // This is the uninteresting part.  It means that
                            // targetSlowInteraction is available to link to 
                            // and we just need to let it know.
                            targetSlowInteraction.SelectedObjects = new List<object>(1);
                            targetSlowInteraction.SelectedObjects.Add(this.Actor);
                            if (LinkedInteractionInstance == null)
                            {
                                this.LinkedInteractionInstance = targetSlowInteraction;
                            }
                            else
                            {
                                return false;
                            }
                            FoundLinker = true;
                        }
                        else if (targetSlowInteraction.SelectedObjects.Count == 1
                            && (Actor == targetSlowInteraction.SelectedObjects[0]))
                        {
                            // This is where things get interesting.  This is
                            // what happens when the other interaction exists,
                            // and selected us, but we didn't selectit back
                            // for some reason.

                            FoundLinker = true;
                            // Links this side only when neither side is linked yet; a link to
                            // anything else ends the attempt.
                            if ((LinkedInteractionInstance == null)
                                && (targetSlowInteraction.LinkedInteractionInstance == null))
                            {
                                LinkedInteractionInstance = targetSlowInteraction;
                            }
                            if (LinkedInteractionInstance != targetSlowInteraction)
                            {
                                return false;
                            }
                        }
                    }
                }
                if (!FoundLinker)
                {
                    return false;
                }

                // Last chance to link this side when the partner is still free.
                if ((LinkedInteractionInstance == null)
                    && (targetSlowInteraction.LinkedInteractionInstance == null))
                {
                    LinkedInteractionInstance = targetSlowInteraction;
                }

                // If we've been placed in a team, remove the leading status quo.
                // This isn't a normative rule.
                mIsSlowDanceLeader = !targetSlowInteraction.mIsSlowDanceLeader;

                // The leader creates and places the shared jig and takes side A; the follower
                // later finds the jig on the leader's interaction and takes side B.
                if (mIsSlowDanceLeader)
                {
                    // Create and route to a slow dance jig, depending
                    string jigName = "slowDance_jig_store";
                    ProductVersion useVersion = ProductVersion.Undefined;
                    // The slow-dance jig must be a SocialJigTwoPerson, otherwise the leader gives
                    // up.
                    this.mDancingJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, useVersion);
                    object routingJig = this.mDancingJig;

                    SocialJigTwoPerson jigTwoPerson = routingJig as SocialJigTwoPerson;
                    if (jigTwoPerson == null)
                    {
                        return false;
                    }

                    // Registers both Sims so each side route of the jig is reserved for its
                    // dancer.
                    jigTwoPerson.RegisterParticipants(base.Actor, selectedDancePartner);

                    Vector3 position = ((IGameObject)this.Target).Position;
                    Vector3 forwardVector = ((IGameObject)this.Target).ForwardVector;
                    // Starts at the floor's own position and ignores the floor object, so the
                    // floor's footprint does not block placement.
                    FindGoodLocationBooleans flags = FindGoodLocationBooleans.DontAdjustForSlope | FindGoodLocationBooleans.DontAllowOutside;
                    ObjectGuid[] ignoreList = new ObjectGuid[] { ((IScriptObject)this.Target).ObjectId };
                    // A failed search plays the route-failure reaction before aborting.
                    if (!GlobalFunctions.FindGoodLocationNearby(jigTwoPerson, ignoreList, ref position, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.RegularThenSmallStep, flags))
                    {
                        base.Actor.PlayRouteFailure();
                        return false;
                    }
                    jigTwoPerson.SetPosition(position);
                    jigTwoPerson.SetForward(forwardVector);
                    // The jig is added to the world fully transparent before the leader routes to
                    // side A.
                    jigTwoPerson.AddToWorld();
                    jigTwoPerson.SetOpacity(0.0f, 0f);
                    if (!base.Actor.DoRoute(jigTwoPerson.RouteToJigA(base.Actor)))
                    {
                        return false;
                    }
                }
                else
                {
                    // The follower depends on the leader's jig; if the leader has none yet, the
                    // follower aborts.
                    SocialJigTwoPerson jigTwoPerson2 = targetSlowInteraction.mDancingJig as SocialJigTwoPerson;
                    if (jigTwoPerson2 == null)
                    {
                        return false;
                    }

                    if (!base.Actor.DoRoute(jigTwoPerson2.RouteToJigB(Actor)))
                    {
                        base.Actor.PlayRouteFailure();
                        return false;
                    }
                }
                // Tells the partner this side is in position.
                mIsRoutingDone = true;

                // Both sides wait here for each other's mIsRoutingDone. Cancellation on either
                // side, the partner no longer running the linked interaction, a lost link or a
                // floor style other than Slow aborts the wait.
                while (true)
                {
                    // GetCurrentDanceStyle can also start a new slow dance if the previous floor
                    // dance ended while routing.
                    if (Cancelled || targetSlowInteraction.Cancelled 
                        || !selectedDancePartner.InteractionQueue.IsRunning(targetSlowInteraction, true) 
                        || (danceFloor.GetCurrentDanceStyle(DanceStyle.Slow) != DanceStyle.Slow)
                        || (LinkedInteractionInstance == null))
                    {
                        return false;
                    }
                    else
                    {
                        Simulator.Sleep(0U);
                    }
                    if (targetSlowInteraction.mIsRoutingDone)
                    {
                        break;
                    }
                }

                // It is possible this interaction has restarted, and a different one is running
                // the dance now. We should not start a dance. In that case. This one needs to go.
                if ((selectedDancePartner.InteractionQueue.GetCurrentInteraction() != targetSlowInteraction)
                    || (LinkedInteractionInstance != targetSlowInteraction))
                {
                    // Stops if the partner's running interaction or this side's link no longer
                    // points at the counterpart found earlier.
                    return false;
                }

                // Slow dancing always adds Social for its whole length, unlike the other styles,
                // which depend on how many Sims use the floor.
                mSocialDelta = base.AddMotiveDelta(CommodityKind.Social, kSocialPerHour);

                StandardEntry();
                base.BeginCommodityUpdates();
                // The leader drives one state machine with itself as x and the partner as y, so
                // the follower's animations come from here.
                if (mIsSlowDanceLeader == true)
                {
                    targetSlowInteraction.mIsRoutingDone = false;
                    base.EnterStateMachine("dancefloor_store", "Enter", "x");
                    base.SetActor("y", selectedDancePartner);
                    this.mCurrentStateMachine.RequestState("x", "AskToDance");
                    this.mCurrentStateMachine.RequestState(true, "x", "DanceIdle");
                    this.mCurrentStateMachine.RequestState(true, "x", "SlowDance");


                    string[] kSlowDanceLoops = new string[]
                    {
                        "SlowDance_Loop1",
                        "SlowDance_Loop2",
                        "SlowDance_Loop3", 
                        "SlowDance_Loop4"
                    };
                    string[] kSlowDanceHighLoops = new string[]
                    {
                        "SlowDance_Loop1",
                        "SlowDance_Loop2",
                        "SlowDance_Loop3",
                        "SlowDance_Loop4",
                        "SlowDance_HighLoop1",
                        "SlowDance_HighLoop2"
                    };

                    // The high loops need both dancers above combined level 6; 7 and 9 qualifies,
                    // 7 and 6 does not.
                    string[] danceLoops2 = kSlowDanceLoops;
                    int skillLevel = GetSkillLevel(this.Actor);
                    int skillLevel2 = GetSkillLevel(selectedDancePartner);
                    if ((skillLevel > 6) && (skillLevel2 > 6))
                    {
                        danceLoops2 = kSlowDanceHighLoops;
                    }
                    DateAndTime clubDanceStartTime = SimClock.CurrentTime();
                    // Continues while both sides are uncancelled, the partner still runs the
                    // linked interaction, and the floor's slow dance is neither done nor replaced.
                    while (!this.Cancelled && !targetSlowInteraction.Cancelled && (selectedDancePartner.InteractionQueue.GetCurrentInteraction() == targetSlowInteraction) && !danceFloor.DanceIsDone() && (danceFloor.mCurrentDanceStyle == DanceStyle.Slow))
                    {
                        string text2 = RandomUtil.GetRandomStringFromList(danceLoops2);
                        this.mCurrentStateMachine.RequestState(true, "x", text2);
                        this.mCurrentStateMachine.RequestState(true, "x", "SlowDance");
                    }
                    this.mCurrentStateMachine.RequestState(true, "x", "DanceIdle");
                    this.mCurrentStateMachine.RequestState(true, "x", "Exit");

                    // Hours from the dance loop's start, so routing and waiting earn nothing.
                    float hours = SimClock.ElapsedTime(TimeUnit.Hours, clubDanceStartTime);

                    Skill localActorSkill = base.Actor.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID);
                    if (localActorSkill != null)
                    {
                        localActorSkill.AddPoints(DanceFloorStore.kDanceSkillPerSimHour * hours);
                    }

                    // The leader also awards the partner's custom skill, so the follower gains
                    // points without its own timer.
                    Skill partnerSkill = selectedDancePartner.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID);
                    if (partnerSkill != null)
                    {
                        partnerSkill.AddPoints(DanceFloorStore.kDanceSkillPerSimHour * hours);
                    }

                    // Liking grows by kSlowDanceLtrPerHour × hours; 2 hours at the default gives
                    // 10.
                    Relationship relationship = base.Actor.GetRelationship(selectedDancePartner, true);
                    relationship.LTR.UpdateLikingAndShowLikingVFX(DanceFloorStore.kSlowDanceLtrPerHour * hours, base.Actor, selectedDancePartner);
                }
                else
                {
                    // Follow along while the leader's dance is running.
                    while (!this.Actor.HasExitReason(ExitReason.Finished) && selectedDancePartner.InteractionQueue.IsRunning(targetSlowInteraction, true))
                    {
                        // The follower yields each tick until it gets Finished or the leader's
                        // interaction stops; its animation comes from the leader's state machine.
                        Simulator.Sleep(0U);
                    }
                }
                
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            /// <summary>
            /// Ballet: routes like basic and club, then loops solo ballet with fail rolls until the
            /// floor's dance ends or changes style.
            /// </summary>
            protected bool StoreBalletRun()
            {
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                if (danceFloor == null) return false;

                if (this.Hit.mType == GameObjectHitType.Object)
                {
                    if (!this.Actor.RouteToObjectRadialRange(this.Target, 0f, this.Target.DanceRadius))
                    {
                        return false;
                    }
                }
                else if (!this.Actor.RouteToPoint(this.Hit.mPoint))
                {
                    return false;
                }

                // Ballet uses a one-person social jig instead of the line-dance jig.
                string jigName = "SocialJigOnePerson";
                this.mDancingJig = GlobalFunctions.CreateObjectOutOfWorld(jigName);

                if (RouteToAndPlaceDancingJigIgnoringFloor(this.Actor, this.Target, this.mDancingJig, false) == false)
                {
                    return false;
                }

                StandardEntry();
                base.BeginCommodityUpdates();
                EnterStateMachine("dancefloor_store", "Enter", "x");
                AnimateSim("DanceIdle");
                AnimateSim("Ballet");
                DateAndTime balletDanceStartTime = SimClock.CurrentTime();
                // Same formula as line dances: combined level 8 fails with chance 1.5 × 2 = 3 per
                // loop.
                float danceFailRate = kDanceFailRatePerSkill * (DanceSkillStore.kMaxLevel - GetSkillLevel(this.Actor));
                while (!this.Cancelled && !danceFloor.DanceIsDone() && (danceFloor.mCurrentDanceStyle == DanceStyle.Ballet))
                {
                    if (RandomUtil.RandomChance(danceFailRate) && !this.Actor.SimDescription.IsVisuallyPregnant)
                    {
                        // A failed loop plays BalletFail in place of BalletLoop1. Either way the
                        // Sim returns to the Ballet hub state.
                        AnimateSim("BalletFail");
                    }
                    else
                    {
                        AnimateSim("BalletLoop1");
                    }
                    AnimateSim("Ballet");

                    // Social rises only while someone else is on the floor. The delta is added
                    // once and removed when the Sim is alone again.
                    if (Target.UseCount > 1)
                    {
                        if (mSocialDelta == null)
                        {
                            mSocialDelta = base.AddMotiveDelta(CommodityKind.Social, kSocialPerHour);
                        }
                    }
                    else if (mSocialDelta != null)
                    {
                        RemoveMotiveDelta(mSocialDelta);
                        mSocialDelta = null;
                    }
                }

                AnimateSim("DanceIdle");
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit();

                // Measured after the exit animations, so entry and exit time count toward both
                // awards.
                float hours04 = SimClock.ElapsedTime(TimeUnit.Hours, balletDanceStartTime);

                Skill skill = Actor.SkillManager.AddElement((SkillNames)DanceSkillStore.kDanceSkillStoreGUID);
                if (skill != null)
                {
                    skill.AddPoints(DanceFloorStore.kDanceSkillPerSimHour * hours04);
                }

                skill = Actor.SkillManager.AddElement(SkillNames.Ballet);
                if (skill != null)
                {
                    // Ballet gains a flat 60 points per hour; half an hour gives 30.
                    skill.AddPoints(60.0f * hours04);
                }

                return true;
            }

            /// <summary>
            /// Club requests report whether any nearby source allows club dancing; other requests
            /// report basic permission.
            /// </summary>
            private bool MusicIsPlaying(bool isClubDance)
            {
                DanceFloorStore danceFloor = this.Target as DanceFloorStore;
                bool baseAllowed;
                bool clubAllowed;
                bool slowAllowed;

                danceFloor.GetCanDanceOnFloor(out baseAllowed, out clubAllowed, out slowAllowed);
                if (!isClubDance && baseAllowed)
                    return true;
                else if (isClubDance)
                    return clubAllowed;
                return false;
            }

            /// <summary>
            /// Runs each tick of the basic dance loop after the base solo logic. It adds Finished
            /// when the floor's dance ends or basic music is gone, and keeps the Social delta in
            /// step with the floor's user count.
            /// </summary>
            protected override void DanceSoloDelegate(StateMachineClient smc, LoopData loopData)
            {
                base.DanceSoloDelegate(smc, loopData);

                DanceFloorStore danceFloor = this.Target as DanceFloorStore;

                if ((danceFloor != null) && danceFloor.DanceIsDone())
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (!MusicIsPlaying(false))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (this.Target.UseCount > 1)
                {
                    if (mSocialDelta == null)
                    {
                        mSocialDelta = AddMotiveDelta(CommodityKind.Social, kSocialPerHour);
                    }
                }
                else if (mSocialDelta != null)
                {
                    RemoveMotiveDelta(mSocialDelta);
                    mSocialDelta = null;
                }
            }

            /// <summary>
            /// Same checks as DanceSoloDelegate, but the music test asks for club permission.
            /// </summary>
            protected override void BasicClubDanceSoloDelegate(StateMachineClient smc, LoopData loopData)
            {
                base.BasicClubDanceSoloDelegate(smc, loopData);

                DanceFloorStore danceFloor = this.Target as DanceFloorStore;

                if ((danceFloor != null) && danceFloor.DanceIsDone())
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (!MusicIsPlaying(true))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (this.Target.UseCount > 1)
                {
                    if (mSocialDelta == null)
                    {
                        mSocialDelta = AddMotiveDelta(CommodityKind.Social, kSocialPerHour);
                    }
                }
                else if (mSocialDelta != null)
                {
                    RemoveMotiveDelta(mSocialDelta);
                    mSocialDelta = null;
                }
            }

            /// <summary>
            /// Same checks as BasicClubDanceSoloDelegate, including the club music test.
            /// </summary>
            protected override void ClubDanceSoloDelegate(StateMachineClient smc, LoopData loopData)
            {
                base.ClubDanceSoloDelegate(smc, loopData);

                DanceFloorStore danceFloor = this.Target as DanceFloorStore;

                if ((danceFloor != null) && danceFloor.DanceIsDone())
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (!MusicIsPlaying(true))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }

                if (this.Target.UseCount > 1)
                {
                    if (mSocialDelta == null)
                    {
                        mSocialDelta = AddMotiveDelta(CommodityKind.Social, kSocialPerHour);
                    }
                }
                else if (mSocialDelta != null)
                {
                    RemoveMotiveDelta(mSocialDelta);
                    mSocialDelta = null;
                }
            }
        }
        #endregion // DanceStore

        #region Dance Data
        /// <summary>
        /// Slot identifiers on the floor model that StoreLineRun passes to RouteToSlotList; each
        /// line dancer takes one of them.
        /// </summary>
        private Slot[] mLineDanceSlots = new Slot[] { (Slot)0x31229A4C, (Slot)0x31229A4E, (Slot)0x31229A48, (Slot)0xA678E707, (Slot)0xA678E705, (Slot)0xA678E703, (Slot)0xA778E8FA, (Slot)0xA778E8F8, (Slot)0xA778E8FE };

        /// <summary>
        /// Starts true so the first GetCurrentDanceStyle call on a fresh floor starts a dance.
        /// </summary>
        private bool mIsDanceDone = true;
        /// <summary>
        /// Invalid until the first dance starts; DanceIsDone skips the timeout test while it is
        /// Invalid.
        /// </summary>
        private DateAndTime mDanceStartTime = DateAndTime.Invalid;

        #endregion // Dance data

        #region Dance Loops
        /// <summary>
        /// Animation state names AdvanceDanceStep picks from for each smustle step; the other two
        /// arrays serve mascot and chicken.
        /// </summary>
        private string[] kDanceLoopsSmustle = {
            "Smustle_Loop_1",
            "Smustle_Loop_2",
            "Smustle_Loop_3",
            "Smustle_Loop_4",
            "Smustle_Loop_5" };

        private string[] kDanceLoopsChicken = {
            "Chicken_Loop1",
            "Chicken_Loop2",
            "Chicken_Loop3" };

        private string[] kDanceLoopsMascot = {
            "Mascot_Loop1",
            "Mascot_Loop2",
            "Mascot_Loop3" };
        #endregion // Dance Loops

        #region Overrides
        /// <summary>
        /// Exposes the shared static tuning to the base class.
        /// </summary>
        public override EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        public override DanceFloor.Tuning TuningDanceFloor
        {
            get
            {
                return kTuningDanceFloor;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Only DanceStore and Watch appear on the object. WaitForNextDance is reached only through
        /// DanceStore.Run.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(DanceStore.Singleton);
            AddInteraction(Watch.Singleton);
        }

        #endregion // Overrides

        #region Group Dance Methods

        /// <summary>
        /// Gets a list of human, non-zombie Sims of teen age or older on
        /// this lot, other than the given Sim.
        /// </summary>
        /// <param name="actor">The sim to get other partners for</param>
        /// <returns></returns>
        private List<Sim> GetSimsAvailableForSlowDance(Sim actor)
        {
            // Covers every actor on the floor's lot, not just its room. An empty result makes the
            // slow-dance Test grey out with NoPartners.
            List<Sim> result = new List<Sim>();
            foreach (Sim partner in this.LotCurrent.GetAllActors())
            {
                if ((partner != actor) && !partner.SimDescription.IsZombie &&
                    partner.SimDescription.IsHuman &&
                    partner.SimDescription.TeenOrAbove)
                {
                    result.Add(partner);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets a partner for a slow dance: the Sim's partner if present on
        /// this lot, otherwise a random available Sim.
        /// </summary>
        /// <param name="actor"></param>
        /// <returns>The best partner for a Slow dance if any</returns>
        private Sim GetBestSlowDancePartner(Sim actor)
        {
            // With a partner set, only that partner is returned, and only while on this lot. No
            // other Sim is considered.
            if (actor.Partner != null)
            {
                Sim result = actor.Partner.CreatedSim;
                if ((result != null) && (result.LotCurrent == this.LotCurrent))
                {
                    return result;
                }
                return null;
            }

            // Otherwise keeps the available Sims whose Parent is non-null and returns one at
            // random, or null when none remain.
            List<Sim> choices = GetSimsAvailableForSlowDance(actor);
            List<Sim> actorChoices = new List<Sim>();
            for (int x = 0; x < choices.Count; x++)
            {
                if (choices[x].Parent != null)
                    actorChoices.Add(choices[x]);
            }

            List<Sim> couples = new List<Sim>();
            for (int i = 0; i < actorChoices.Count; i++)
            {
                bool stg = actor.SimDescription.GenderPreferenceIsFemale();
                if (((actorChoices[i].IsFemale == stg) && (actorChoices[i].SimDescription.GenderPreferenceIsFemale() == actor.IsFemale)))
                {
                    couples.Add(actorChoices[i]);
                }
            }

            if (actorChoices.Count > 0)
                return RandomUtil.GetRandomObjectFromList<Sim>(actorChoices);

            return null;
        }

        /// <summary>
        /// Determines whether the current dance is over and another dance should be started.
        /// </summary>
        /// <returns>Whether the current Floor Dance is done</returns>
        private bool DanceIsDone()
        {
            // Two triggers end a dance: an empty floor, or more than kDanceDurationInMinutes since
            // it started. The flag stays set until GetCurrentDanceStyle starts the next dance,
            // even if Sims return.
            if (ActorsUsingMe.Count == 0)
            {
                mIsDanceDone = true;
            }

            if ((mDanceStartTime != DateAndTime.Invalid) &&
                (SimClock.ElapsedTime(TimeUnit.Minutes, mDanceStartTime) > kDanceDurationInMinutes))
            {
                mIsDanceDone = true;
            }

            return mIsDanceDone;
        }

        /// <summary>
        /// Checks what the current dance style is, if the dance is done, sets it to
        /// the recommendation.
        /// </summary>
        /// <param name="recommendation"></param>
        /// <returns>The new dance sytle</returns>
        private DanceStyle GetCurrentDanceStyle(DanceStyle recommendation)
        {
            // Starting a dance sets the style, clears the done flag, records the start time and
            // resets the step. If it is not done, the recommendation is ignored.
            if (DanceIsDone())
            {
                mCurrentDanceStyle = recommendation;
                mIsDanceDone = false;
                mDanceStartTime = SimClock.CurrentTime();
                mCurrentDanceStep = 0;
            }

            return mCurrentDanceStyle;
        }

        /// <summary>
        /// Returns false as soon as any user's current DanceStore is not waiting. Users running
        /// other interactions, or null entries, do not block. When all pass, it advances the step
        /// before returning true.
        /// </summary>
        private bool IsEveryoneReady()
        {
            for (int x = 0; x < ActorsUsingMe.Count; x++)
            {
                if (ActorsUsingMe[x] != null)
                {
                    DanceStore currentStep = ActorsUsingMe[x].InteractionQueue.GetCurrentInteraction() as DanceStore;
                    if ((currentStep != null) && !currentStep.WaitingToAdvance())
                    {
                        return false;
                    }
                }
            }

            AdvanceDanceStep();
            return true;
        }

        // This method returns the base name of the dance's animation.
        private string GetDanceRoot(DanceStyle style)
        {
            // State names of each line dance's root animation. Other styles return null; only
            // StoreLineRun calls this, with line styles.
            switch (style)
            {
                case DanceStyle.Smustle:
                    return "Smustle";
                case DanceStyle.Mascot:
                    return "MascotStyle";
                case DanceStyle.Chicken:
                    return "ChickenDance";
                default:
                    return null;
            }
        }

        // This method returns the base name of the dance's failure animation.
        private string GetDanceFail(DanceStyle style)
        {
            // Fail state played when a line-dance step roll fails; null outside the three line
            // styles.
            switch (style)
            {
                case DanceStyle.Smustle:
                    return "Smustle_Fail";
                case DanceStyle.Mascot:
                    return "Mascot_Fail";
                case DanceStyle.Chicken:
                    return "Chicken_Fail";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only line styles advance the counter and pick a new loop. Other styles leave both
        /// unchanged but still push the floor step to every dancer.
        /// </summary>
        private void AdvanceDanceStep()
        {
            switch (mCurrentDanceStyle)
            {
                case DanceStyle.Smustle:
                    mCurrentDanceStep++;
                    mCurrentDanceLoop = RandomUtil.GetRandomStringFromList(kDanceLoopsSmustle);
                    break;
                case DanceStyle.Mascot:
                    mCurrentDanceStep++;
                    mCurrentDanceLoop = RandomUtil.GetRandomStringFromList(kDanceLoopsMascot);
                    break;
                case DanceStyle.Chicken:
                    mCurrentDanceStep++;
                    mCurrentDanceLoop = RandomUtil.GetRandomStringFromList(kDanceLoopsChicken);
                    break;
                default:
                    break;
            }

            // Writing the new step into each dancer's running DanceStore is what releases the
            // others from their wait in StoreLineRun.
            for (int x = 0; x < ActorsUsingMe.Count; x++)
            {
                if (ActorsUsingMe[x] != null)
                {
                    DanceStore currentStep = ActorsUsingMe[x].InteractionQueue.GetCurrentInteraction() as DanceStore;
                    if (currentStep != null)
                    {
                        currentStep.CurrentDanceStep = mCurrentDanceStep;
                    }
                }
            }
        }
        #endregion // Group Dance Methods

        #region Line Dance Methods

        /// <summary>
        /// The floor itself always counts as a source. Any other source must be in the world, not
        /// charred and not broken, with this floor inside its own DanceRadius.
        /// </summary>
        private bool InRangeOfDanceObject(IDanceable danceObject)
        {
            if (this == danceObject) return true;

            RepairableComponent repairable = danceObject.Repairable;

            if (danceObject.InWorld == false || danceObject.Charred == true || ((repairable != null) && repairable.Broken))
            {
                return false;
            }

            Sims3.SimIFace.Vector3 val = Position - ((IGameObject)danceObject).Position;
            float magnitude = val.Length();
            // Distance is measured between object positions, so a stereo 3 units away with
            // DanceRadius 5 counts.
            return magnitude < danceObject.DanceRadius;
        }

        /// <summary>
        /// ORs each permission across all music-providing, in-range sources in the floor's room. It
        /// stops early once all three are true, and all stay false in a silent room.
        /// </summary>
        private void GetCanDanceOnFloor(out bool danceAllowed, out bool clubDanceAllowed, out bool slowDanceAllowed)
        {
            danceAllowed = false;
            clubDanceAllowed = false;
            slowDanceAllowed = false;
            foreach (IDanceable danceable in this.LotCurrent.GetObjectsInRoom<IDanceable>(this.RoomId))
            {
                if ((danceable.ProvidesDanceableMusic) && InRangeOfDanceObject(danceable))
                {
                    danceAllowed |= danceable.AllowsDance;
                    clubDanceAllowed |= danceable.AllowsClubDance;
                    slowDanceAllowed |= danceable.AllowsSlowDance;
                    if (danceAllowed && clubDanceAllowed && slowDanceAllowed)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the generic DanceSolo name; each style then overrides it with its own
        /// localized name.
        /// </summary>
        private static string GetDanceName(Sim actor, DanceStyle style, bool partyMusic)
        {
            string str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:DanceSolo", new object[0]);
            switch (style)
            {
                case DanceStyle.Basic:
                    if (partyMusic)
                    {
                        // With party music the name rotates by hour: hour 13 gives 13 % 5 = 3, the
                        // Raging name. Hours 4, 9, 14 and 19 use the default Awesome name.
                        switch (((int)SimClock.HoursPassedOfDay) % 5)
                        {
                            case 0:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:RockingInteractionName", new object[0]);
                                break;

                            case 1:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:SweetInteractionName", new object[0]);
                                break;

                            case 2:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:KickingInteractionName", new object[0]);
                                break;

                            case 3:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:RagingInteractionName", new object[0]);
                                break;

                            default:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:AwesomeInteractionName", new object[0]);
                                break;
                        }
                    }
                    else if (actor.HasTrait(TraitNames.NaturalBornPerformer))
                    {
                        // Trait names are checked in order NaturalBornPerformer, Evil, Daredevil
                        // (trait or buff); the first match wins. Basic otherwise keeps the generic
                        // name, while Club falls back to ClubDanceSolo.
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:NBPInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Evil))
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:EvilInteractionName", new object[0]);
                    }
                    else if (actor.TraitManager.HasElement(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Daredevil))
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:DaredevilInteractionName", new object[0]);
                    }
                    break;

                case DanceStyle.Club:
                    if (partyMusic)
                    {
                        switch (((int)SimClock.HoursPassedOfDay) % 5)
                        {
                            case 0:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubRockingInteractionName", new object[0]);
                                break;

                            case 1:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubSweetInteractionName", new object[0]);
                                break;

                            case 2:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubKickingInteractionName", new object[0]);
                                break;

                            case 3:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubRagingInteractionName", new object[0]);
                                break;

                            default:
                                str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubAwesomeInteractionName", new object[0]);
                                break;
                        }
                    }
                    else if (actor.HasTrait(TraitNames.NaturalBornPerformer))
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubNBPInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Evil))
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubEvilInteractionName", new object[0]);
                    }
                    else if (actor.TraitManager.HasElement(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Daredevil))
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubDaredevilInteractionName", new object[0]);
                    }
                    else
                    {
                        str = Localization.LocalizeString("Gameplay/Objects/Electronics/Stereo/DanceSolo:ClubDanceSolo", new object[0]);
                    }
                    break;

                case DanceStyle.Slow:
                    // The store styles use this class's own localization keys, gendered by the
                    // actor.
                    str = LocalizeString(actor.IsFemale, "SlowDance", new object[0]);
                    break;

                case DanceStyle.Smustle:
                    str = LocalizeString(actor.IsFemale, "SmustleDance", new object[0]);
                    break;

                case DanceStyle.Mascot:
                    str = LocalizeString(actor.IsFemale, "MascotDance", new object[0]);
                    break;

                case DanceStyle.Chicken:
                    str = LocalizeString(actor.IsFemale, "ChickenDance", new object[0]);
                    break;

                case DanceStyle.Ballet:
                    str = LocalizeString(actor.IsFemale, "BalletDance", new object[0]);
                    break;
            }

            return str;
        }

        /// <summary>
        /// Sums the positive levels of ClubDancing, Ballet, Dance and the custom skill, so any
        /// dance training counts toward the store dances.
        /// </summary>
        private static int GetSkillLevel(Sim actor)
        {
            int num = 0;

            int num2 = actor.SkillManager.GetSkillLevel(SkillNames.ClubDancing);
            if (num2 > 0)
            {
                num += num2;
            }

            int num3 = actor.SkillManager.GetSkillLevel(SkillNames.Ballet);
            if (num3 > 0)
            {
                num += num3;
            }

            int num4 = actor.SkillManager.GetSkillLevel(SkillNames.Dance);
            if (num4 > 0)
            {
                num += num4;
            }

            int num5 = actor.SkillManager.GetSkillLevel((SkillNames)kDanceSkillStoreGUID);
            if (num5 > 0)
            {
                num += num5;
            }

            // The sum is capped at kMaxLevel: levels 3, 2, 4 and 5 add to 14 and clamp to 10.
            return MathUtils.Clamp(num, 0, DanceSkillStore.kMaxLevel);
        }

        /// <summary>
        /// Needs a non-null actor, target and a real jig, otherwise it returns false before doing
        /// anything.
        /// </summary>
        public static bool RouteToAndPlaceDancingJigIgnoringFloor(Sim actor, IDanceable target, IGameObject jig, bool faceTarget)
        {
            if ((actor == null) || (target == null) || (jig == null) || (jig is FailureObject))
            {
                return false;
            }
            SocialJig jig2 = jig as SocialJig;
            if (jig2 != null)
            {
                jig2.RegisterParticipants(actor, null);
            }

            Sims3.SimIFace.Vector3 position = actor.Position;
            Sims3.SimIFace.Vector3 forwardVector = actor.ForwardVector;

            // If the jig fits at the Sim's current spot with line of sight, it goes there and the
            // Sim does not move.
            if (!World.TestObjectPlacement(jig.ObjectId, TestObjectPlacementBooleans.CheckLos, position))
            {
                FindGoodLocationBooleans flags = FindGoodLocationBooleans.DontAdjustForSlope | FindGoodLocationBooleans.DontAllowOutside;
                // Ignoring the target object keeps the floor's own footprint from blocking the
                // nearby search.
                ObjectGuid[] ignoreList = new ObjectGuid[] { target.ObjectId };
                if (!GlobalFunctions.FindGoodLocationNearby(jig, ignoreList, ref position, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.RegularThenSmallStep, flags))
                {
                    return false;
                }

                // The Sim must reach the new spot before the jig is placed; planning or routing
                // failure returns false with the jig still out of the world.
                Route path = actor.CreateRoute();
                RoutePlanResult result = path.PlanToPoint(position);
                if (!result.Succeeded() || !actor.DoRoute(path))
                {
                    return false;
                }
            }

            jig.SetPosition(position);
            jig.SetForward(forwardVector);
            // The jig is hidden before being added to the world, so it only reserves space.
            jig.SetHiddenFlags(HiddenFlags.HiddenOffscreen);
            jig.AddToWorld();
            if (faceTarget)
            {
                actor.RouteTurnToFace(target.Position);
            }
            return true;
        }
        #endregion // Line Dance Methods
        #endregion // DanceFloor
    }
}
