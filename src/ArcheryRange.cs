/*
 * Runs an archery-range object on which a Sim practises or competes with a bow, and keeps one high
 * score per shot type for the Check Scores dialog. Practice and Challenge share the DoArchery
 * interaction: their definitions offer one menu entry per shot type, and each picks the
 * fail-chance table, duration and challenge flag it hands to a new instance. In Run, the Sim takes
 * a shot per loop pass. Each shot sets the hit result, shot slot or shot index, and the animation
 * events that follow read that state to place visual effects on the target. A challenge that ends
 * with the Finished exit reason compares its score with the stored record for that shot type and
 * may replace it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Store.Objects;
using Sims3.SimIFace.CAS;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The object keeps a high-score table indexed by shot type and offers three interactions to
    /// Sims. Its geometry state ("default" or a "flag" state) shows challenge hits.
    /// </summary>
    [RuntimeExport]
    public class ArcheryRange : GameObject, INotHauntable
    {
        /// <summary>
        /// Shot values index mHighScores and build animation, localization and score-key names by
        /// concatenation, for example "BasicShot", "QuickSuccess" or "ExtremeScore".
        /// </summary>
        public enum Shot
        {
            /// <summary>
            /// None marks a definition whose shot type was not chosen from the menu. CreateInstance
            /// replaces it with a random real shot.
            /// </summary>
            None = 0,
            Basic,
            Quick,
            Challenge,
            Extreme
        }

        #region Constants

        /// <summary>
        /// Buff ids handed to BuffManager.AddElement. Marksman is granted for a new Challenge
        /// record and EagleEye for each Extreme hit.
        /// </summary>
        const ulong kArcheryRange_Marksman = 5462585240442848352UL;
        const ulong kArcheryRange_EagleEye = 5462586339954476112UL;

        /// <summary>
        /// Substring(6) drops the leading "Sims3." and Replace turns dots into slashes, giving
        /// "Store/Objects/ArcheryRange".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ArcheryRange";

        /// <summary>
        /// Element 0 is the lower and element 1 the upper bound passed to RandomUtil.GetInt before
        /// each Basic shot resolves.
        /// </summary>
        [Tunable, TunableComment("Range of Delay in Basic Shot.  Must be 2 values.  Delay is in Sim Seconds.")]
        private static int[] kBasicShotDelayRange = new int[] {2, 5};

        /// <summary>
        /// Same two-bound form as the basic range, used before each Challenge shot resolves. Quick
        /// and Extreme shots get no delay.
        /// </summary>
        [Tunable, TunableComment("Range of Delay in Challenge Shot.  Must be 2 values.  Delay is in Sim Seconds.")]
        private static int[] kChallengeShotDelay = new int[] {5, 10};

        #endregion

        #region Localizing
        /// <summary>
        /// Builds the full key as the class key, a colon and the entry name, for example
        /// "Store/Objects/ArcheryRange:CheckScores".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Data
        /// <summary>
        /// Sized from the Shot enum (five entries) so (int)mShot indexes it directly. Slot 0, for
        /// None, is allocated but never read by CheckScores, which walks Basic through Extreme.
        /// </summary>
        private HighScore[] mHighScores = new HighScore[Enum.GetNames(typeof(Shot)).Length];

        #endregion

        #region Methods

        public ArcheryRange()
            : base()
        {
        }

        /// <summary>
        /// Fills every slot with a fresh HighScore so later reads of Score and HasRecord find an
        /// object rather than null.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            for (int i = 0; i < Enum.GetNames(typeof(Shot)).Length; i++)
            {
                mHighScores[i] = new HighScore();
            }
        }

        /// <summary>
        /// Registers the three menu roots. Practice and Challenge then expand into one entry per
        /// shot through their definitions' AddInteractions.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(ArcheryRange.Practice.Singleton);
            AddInteraction(ArcheryRange.Challenge.Singleton);
            AddInteraction(ArcheryRange.CheckScores.Singleton);
        }

        /// <summary>
        /// Puts the geometry back to "default" first, which clears any "flag" state left by a
        /// challenge that was interrupted by the reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            SetGeometryState("default");
            base.DoReset(resetInformation);
        }

        #endregion

        #region Archery Range Interactions

        /// <summary>
        /// Holds the shot loop shared by Practice and Challenge. The creating definition must set
        /// mShot, mChanceToFail and mInteractionDuration before Run starts, because Run and the
        /// loop read them without checks.
        /// </summary>
        private class DoArchery : Interaction<Sim, ArcheryRange>
        {
            #region Data

            /// <summary>
            /// Chosen shot type. It selects delays, animations, effects and the high-score slot.
            /// </summary>
            protected Shot mShot;

            /// <summary>
            /// Fail chance per Athletic skill level, indexed by mSkillIndex and passed to
            /// RandomUtil.RandomChance. With level 3 on a Basic table the value read is 35.
            /// </summary>
            protected float[] mChanceToFail;

            /// <summary>
            /// Compared with the loop's lifetime in ArcheryLoop to end the session.
            /// </summary>
            protected float mInteractionDuration;

            /// <summary>
            /// Running totals. They drive the success or fail exit animation and the flag geometry,
            /// and end a challenge after five shots.
            /// </summary>
            protected int mShotsTaken;
            protected int mShotsHit;

            /// <summary>
            /// Athletic level clamped at zero, used as the index into mChanceToFail.
            /// </summary>
            protected int mSkillIndex;

            /// <summary>
            /// Sum of points from hits only. It is compared with the stored high score when the
            /// interaction ends.
            /// </summary>
            protected int mArcherScore;

            /// <summary>
            /// Point values for the three hit outcomes. The entry for each hit is picked by
            /// kWeightedIndexForTarget.
            /// </summary>
            [Tunable, TunableComment("Points for hitting outside of target, good shot on target, bullseye")]
            private static int[] kPointsForHit = new int[] {15, 25, 50};

            /// <summary>
            /// Weights for choosing a kPointsForHit entry. With 20/40/20 the middle entry comes up
            /// half as often as the rest combined, so a hit averages about 0.25*15 + 0.5*25 +
            /// 0.25*50 = 28.75 points.
            /// </summary>
            [Tunable, TunableComment("Chance of hitting outside of target, good shot on target, bullseye when they hit")]
            private static float[] kWeightedIndexForTarget = new float[] {20, 40, 20};

            /// <summary>
            /// True once the shot begun by the last "Shot" animation has been resolved by
            /// MakeShotSetReadyToExit. ArcheryLoop clears it when it starts a new shot.
            /// </summary>
            private bool mReadyToExit;

            /// <summary>
            /// Index into mChallengeShots and mChallengeReloads for Challenge and Extreme shots.
            /// ArcheryVFX reads it to pick single, fire or double effects.
            /// </summary>
            private int mShotIndex;

            /// <summary>
            /// Result of the current shot. ArcheryVFX reads it to choose hit or miss effects.
            /// </summary>
            private bool mCurrentShotHit;

            /// <summary>
            /// Quick-shot position. It picks the TargetHigh parameter, the effect name and the
            /// particle slot.
            /// </summary>
            private int mQuickShotSlot;

            /// <summary>
            /// Set only by the Challenge definition. It turns on flag geometry and the five-shot
            /// limit.
            /// </summary>
            protected bool mIsChallenege;

            /// <summary>
            /// The two arrays pair by index: entry i of the reloads precedes entry i of the shots.
            /// Both names are state-machine states.
            /// </summary>
            private string[] mChallengeShots = new string[] { "SingleShotNoFire", "SingleShotFire", "DoubleShotNoFire", "DoubleShotFire" };
            private string[] mChallengeReloads = new string[] { "NoFireReload", "FireReload", "DoubleNoFireReload", "DoubleFireReload" };
            /// <summary>
            /// Effect names indexed by mQuickShotSlot 0, 1 and 2.
            /// </summary>
            private string[] mQuickShotVFX = new string[] { "store_archery_shotL", "store_archery_shotR", "store_archery_shot" };

            #endregion

            #region Methods

            /// <summary>
            /// Sets up the Sim, props and state machine, plays the first shot, then loops until the
            /// duration, a cancel or the challenge shot limit ends it. It then resolves any pending
            /// shot, picks the exit animation, removes the props and records a challenge result.
            /// </summary>
            protected override bool Run()
            {
                // Returning false here skips StandardEntry, so no commodity updates or props are
                // left to clean up.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.EntrySlot))
                {
                    return false;
                }

                StandardEntry();

                // Gives the Sim the Athletic skill before its level is read further down.
                Actor.SkillManager.AddElement(SkillNames.Athletic);

                BeginCommodityUpdates();

                // The props are created out of the world and only placed when bound to the state
                // machine. The same handles are destroyed after the exit animation.
                ObjectGuid bow = GlobalFunctions.CreateProp("archeryRangeBow", ProductVersion.Store, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                ObjectGuid arrow = GlobalFunctions.CreateProp("archeryRangeArrow", ProductVersion.Store, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                ObjectGuid arrow2 = GlobalFunctions.CreateProp("archeryRangeArrow", ProductVersion.Store, Vector3.OutOfWorld, 0, Vector3.UnitZ);

                EnterStateMachine("Archery_store", "Enter", "x");

                SetActor("archeryclassic", Target);

                mCurrentStateMachine.SetPropActor("archeryBow", bow);
                mCurrentStateMachine.SetPropActor("archeryArrow", arrow);
                mCurrentStateMachine.SetPropActor("archeryArrow2", arrow2);
                // Starts the first shot before the loop. ArcheryLoop resolves it on its first
                // pass.
                AnimateSim(mShot + "Shot");

                // Registered before the loop so the events of every shot animation reach
                // ArcheryVFX while the shot state fields are current.
                AddPersistentScriptEventHandler(0u, ArcheryVFX);

                // Read after entry, so the fail chance follows the level held at the start and
                // does not change during the session.
                mSkillIndex = Math.Max(0, Actor.SkillManager.GetSkillLevel(SkillNames.Athletic));

                // Each pass of ArcheryLoop resolves the previous shot and may start the next one.
                bool succeeded = DoLoop(ExitReason.Default, ArcheryLoop, mCurrentStateMachine);

                // Covers a loop that ends before its callback resolves the opening shot, so every
                // started shot is counted and animated.
                if (!mReadyToExit)
                {
                    MakeShotSetReadyToExit();
                }

                // Integer halving means 3 hits of 5 shots succeed (3 > 2) but 2 of 5 do not.
                // Beating the stored score for this shot type also counts, even in practice.
                if (mShotsHit > mShotsTaken / 2 || mArcherScore > Target.mHighScores[(int)mShot].Score)
                {
                    AnimateSim("ExitSuccess");
                }
                else
                {
                    AnimateSim("ExitFail");
                }

                Simulator.DestroyObject(bow);
                Simulator.DestroyObject(arrow);
                Simulator.DestroyObject(arrow2);

                // Update High Score
                if ((this is ArcheryRange.Challenge) && Actor.HasExitReason(ExitReason.Finished))
                {
                    // Only challenges that end with Finished reach this point. Finished is set
                    // when the duration runs out without a cancel, or after the fifth challenge
                    // shot.
                    int index = (int)mShot;
                    if (mArcherScore > Target.mHighScores[index].Score)
                    {
                        // Replaces the record only on a strictly higher score, so a tie keeps the
                        // earlier holder.
                        Target.mHighScores[index] = new HighScore(mArcherScore, Actor.SimDescription.FullName, Actor.IsFemale);
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SimHighScore", Actor, mArcherScore), StyledNotification.NotificationStyle.kGameSpecific);
                        Actor.BuffManager.AddElement(kArcheryRange_Marksman, Origin.None);
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SimScored", Actor, mArcherScore), StyledNotification.NotificationStyle.kGameSpecific);
                    }
                }

                // The loop result decides how commodity updates end and what Run returns.
                EndCommodityUpdates(succeeded);
                StandardExit();

                return succeeded;
            }

            /// <summary>
            /// Loop callback. It always resolves the shot in progress first, then either ends the
            /// session or starts the next shot with mReadyToExit cleared.
            /// </summary>
            private void ArcheryLoop(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
            {
                MakeShotSetReadyToExit();
                // A cancel shows as the Default exit reason. Lifetime past mInteractionDuration is
                // the normal end.
                if ((ld.mLifeTime > mInteractionDuration) || this.Actor.HasExitReason(ExitReason.Default))
                {
                    // Only a session that ran out its time is marked Finished, so a cancelled
                    // challenge never updates the high score.
                    if (!this.Actor.HasExitReason(ExitReason.Default))
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                    }
                    return;
                }

                // Only these two shot types have reload variants. The index chosen here stays in
                // place for the shot animation and the effects that follow.
                if (mShot == Shot.Challenge || mShot == Shot.Extreme)
                {
                    // magPos lowers the upper bound given to GetInt: 4 - 2 = 2 for Challenge and 4
                    // - 1 = 3 for Extreme. Challenge index 3 can therefore only occur if GetInt
                    // includes its bound.
                    int magPos = 1;
                    if (mShot == Shot.Challenge)
                    {
                        magPos = 2;
                    }

                    mShotIndex = RandomUtil.GetInt(mChallengeShots.Length - magPos);
                    AnimateSim(mChallengeReloads[mShotIndex]);
                }
                // Begins the next shot, which the next loop pass or the post-loop check will
                // resolve.
                AnimateSim(mShot + "Shot");
                mReadyToExit = false;
            }

            /// <summary>
            /// Waits a random delay for the shot type, rolls hit or miss, plays the matching
            /// animation, updates counts and score, and for challenges updates the flag geometry
            /// and the shot limit. It must follow a "Shot" animation so the result animations have
            /// a shot to finish.
            /// </summary>
            private void MakeShotSetReadyToExit()
            {
                // Stays 0 for Extreme and for Quick, so those shots resolve without sleeping.
                int delay = 0;
                switch (mShot)
                {
                    case Shot.Basic:
                        delay = RandomUtil.GetInt(kBasicShotDelayRange[0], kBasicShotDelayRange[1]);
                        break;
                    case Shot.Quick:
                        // Slots 0 and 1 set TargetHigh to yes and slot 2 sets it to no. The slot
                        // also picks the effect positions in ArcheryVFX.
                        mQuickShotSlot = RandomUtil.GetInt(2);
                        if (mQuickShotSlot < 2)
                        {
                            SetParameter("TargetHigh", YesOrNo.yes);
                        }
                        else
                        {
                            SetParameter("TargetHigh", YesOrNo.no);
                        }
                        break;
                    case Shot.Challenge:
                        delay = RandomUtil.GetInt(kChallengeShotDelay[0], kChallengeShotDelay[1]);
                        break;
                }
                // Blocks this interaction for the delay chosen above before the result is rolled.
                Simulator.Sleep((uint)delay);
                // A hit happens when the fail roll misses. At level 0 on the Basic table the
                // chance read is 50, and at level 10 it is 0.
                mCurrentShotHit = !RandomUtil.RandomChance(mChanceToFail[mSkillIndex]);

                if (mShot == Shot.Challenge || mShot == Shot.Extreme)
                {
                    AnimateSim(mChallengeShots[mShotIndex]);
                }

                mShotsTaken++;
                if (mCurrentShotHit)
                {
                    mShotsHit++;
                    // Only hits add points. A miss leaves the score unchanged but still counts
                    // toward mShotsTaken.
                    mArcherScore += kPointsForHit[RandomUtil.GetWeightedIndex(kWeightedIndexForTarget)];
                    AnimateSim(mShot + "Success");
                    mReadyToExit = true;
                }
                else
                {
                    AnimateSim(mShot + "Fail");
                    mReadyToExit = true;
                }

                // The geometry state follows the hit count, for example "flag2" after two hits.
                // Cleanup and DoReset put it back to "default".
                if (this.mIsChallenege)
                {
                    if (mShotsHit > 0)
                    {
                        Target.SetGeometryState("flag" + mShotsHit);
                    }

                    // Marking Finished here lets the next ArcheryLoop pass end the session and
                    // makes Run treat the result as a completed challenge.
                    if (mShotsTaken >= 5)
                    {
                        this.Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }

            /// <summary>
            /// Handle the VFX for archery.
            /// </summary>
            private void ArcheryVFX(StateMachineClient smc, Sims3.SimIFace.IEvent evt)
            {
                // Both effects start null. Events not matched below create nothing, and the null
                // checks at the end skip them.
                VisualEffect vfx = null;
                VisualEffect vfx2 = null;
                // Event ids 345 and 347 attach effects chosen by the shot type and the current
                // slot or index. Ids 346 and 348 attach hit effects, or a miss effect, based on
                // mCurrentShotHit.
                switch (evt.EventId)
                {
                    case 345:
                    case 347:
                        if (mShot == Shot.Quick)
                        {
                            vfx = VisualEffect.Create(mQuickShotVFX[mQuickShotSlot]);
                            switch (mQuickShotSlot)
                            {
                                case 0:
                                    vfx.ParentTo(Target, Slot.ParticleLocator12);
                                    break;
                                case 1:
                                    vfx.ParentTo(Target, Slot.ParticleLocator13);
                                    break;
                                case 2:
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;
                            }
                        }
                        // Extreme index 2 adds a second effect on locator 13, while the matching
                        // Challenge case further down uses locator 12.
                        if (mShot == Shot.Extreme)
                        {
                            switch (mShotIndex)
                            {
                                case 0:
                                    vfx = VisualEffect.Create("store_archery_shot");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;

                                case 1:
                                    vfx = VisualEffect.Create("store_archery_fireball");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;

                                case 2:
                                    vfx = VisualEffect.Create("store_archery_shot");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    vfx2 = VisualEffect.Create("store_archery_shotR");
                                    vfx2.ParentTo(Target, Slot.ParticleLocator13);
                                    break;
                                case 3:
                                    vfx = VisualEffect.Create("store_archery_fireball");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;
                            }
                        }
                        if (mShot == Shot.Basic)
                        {
                            vfx = VisualEffect.Create("store_archery_shot");
                            vfx.ParentTo(Target, Slot.ParticleLocator8);
                        }

                        if (this.mShot == Shot.Challenge)
                        {
                            switch (mShotIndex)
                            {
                                case 0:
                                    vfx = VisualEffect.Create("store_archery_shot");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;

                                case 1:
                                    vfx = VisualEffect.Create("store_archery_fireball");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;

                                case 2:
                                    vfx = VisualEffect.Create("store_archery_shot");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    vfx2 = VisualEffect.Create("store_archery_shotL");
                                    vfx2.ParentTo(Target, Slot.ParticleLocator12);
                                    break;
                                case 3:
                                    vfx = VisualEffect.Create("store_archery_fireball");
                                    vfx.ParentTo(Target, Slot.ParticleLocator8);
                                    break;
                            }
                        }
                        break;
                    // Reads the result rolled in MakeShotSetReadyToExit, so that roll must happen
                    // before these animation events fire.
                    case 346:
                    case 348:
                        if (mCurrentShotHit)
                        {
                            if (mShot == Shot.Quick)
                            {
                                vfx = VisualEffect.Create("store_archery_hit");
                                switch (mQuickShotSlot)
                                {
                                    case 0:
                                        vfx.ParentTo(Target, Slot.ParticleLocator12);
                                        break;
                                    case 1:
                                        vfx.ParentTo(Target, Slot.ParticleLocator13);
                                        break;
                                    case 2:
                                        vfx.ParentTo(Target, Slot.ParticleLocator14);
                                        break;
                                }

                            }

                            // Each Extreme hit grants the buff again, not only the first one.
                            if (mShot == Shot.Extreme)
                            {
                                Actor.BuffManager.AddElement(kArcheryRange_EagleEye, Origin.None);
                                switch (mShotIndex)
                                {
                                    case 0:
                                        vfx = VisualEffect.Create("store_archery_hitap");
                                        vfx.ParentTo(Target, Slot.ParticleLocator8);
                                        break;

                                    case 1:
                                        vfx = VisualEffect.Create("store_archery_hitfire");
                                        vfx.ParentTo(Target, Slot.ParticleLocator8);
                                        break;

                                    case 2:
                                        vfx = VisualEffect.Create("store_archery_hitap");
                                        vfx.ParentTo(Target, Slot.ParticleLocator8);
                                        vfx2 = VisualEffect.Create("store_archery_hit");
                                        vfx2.ParentTo(Target, Slot.ParticleLocator13);
                                        break;
                                    case 3:
                                        vfx = VisualEffect.Create("store_archery_hitFire");
                                        vfx.ParentTo(Target, Slot.ParticleLocator8);
                                        vfx2 = VisualEffect.Create("store_archery_hitFire");
                                        vfx2.ParentTo(Target, Slot.ParticleLocator13);
                                        break;
                                }
                            }

                            if (mShot == Shot.Basic)
                            {
                                vfx = VisualEffect.Create("store_archery_hit");
                                vfx.ParentTo(Target, Slot.ParticleLocator14);
                            }

                            if (this.mShot == Shot.Challenge)
                            {
                                switch (mShotIndex)
                                {
                                    case 0:
                                        vfx = VisualEffect.Create("store_archery_hit");
                                        vfx.ParentTo(Target, Slot.ParticleLocator15);
                                        break;

                                    case 1:
                                        vfx = VisualEffect.Create("store_archery_hitfire");
                                        vfx.ParentTo(Target, Slot.ParticleLocator15);
                                        break;

                                    case 2:
                                        vfx = VisualEffect.Create("store_archery_hit");
                                        vfx.ParentTo(Target, Slot.ParticleLocator15);
                                        vfx2 = VisualEffect.Create("store_archery_hit");
                                        vfx2.ParentTo(Target, Slot.ParticleLocator12);
                                        break;
                                    case 3:
                                        vfx = VisualEffect.Create("store_archery_hitFire");
                                        vfx.ParentTo(Target, Slot.ParticleLocator15);
                                        vfx2 = VisualEffect.Create("store_archery_hitFire");
                                        vfx2.ParentTo(Target, Slot.ParticleLocator12);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Every shot type uses the same miss effect on locator 8.
                            vfx = VisualEffect.Create("store_archery_miss");
                            vfx.ParentTo(Target, Slot.ParticleLocator8);
                        }
                        break;
                }
                // Auto-destroy lets each effect remove itself after it plays, since no handle to
                // it is kept.
                if (vfx != null)
                {
                    vfx.SetAutoDestroy(true);
                    vfx.Start();
                }
                if (vfx2 != null)
                {
                    vfx2.SetAutoDestroy(true);
                    vfx2.Start();
                }
            }

            /// <summary>
            /// Resets the target's geometry whether the session finished or was cancelled, then
            /// runs the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                Target.SetGeometryState("default");

                base.Cleanup();
            }

            #endregion
        }

        #region Practice
        /// <summary>
        /// Practice session that does not enable the challenge flag, the five-shot limit or the
        /// high-score update in Run.
        /// </summary>
        private sealed class Practice : DoArchery
        {
            #region Factory

            /// <summary>
            /// Root definition with shot None, registered in OnStartup. Its AddInteractions
            /// supplies the per-shot entries.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ArcheryRange, Practice>
            {
                private Shot mShot;

                public Definition()
                {
                }

                /// <summary>
                /// Per-shot definition built by AddInteractions. Its mShot names the menu entry and
                /// the instance.
                /// </summary>
                public Definition(Shot shot)
                {
                    mShot = shot;
                }

                /// <summary>
                /// Every shot entry sits under the same "PracticeArchery…" submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "PracticeArchery") + Localization.Ellipsis };
                }

                /// <summary>
                /// Which shots can the Sim do?
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ArcheryRange target, List<InteractionObjectPair> results)
                {
                    // Creates one definition per shot from Basic (1) to Extreme (4), skipping
                    // None.
                    for (int i = (int)Shot.Basic; i <= (int)Shot.Extreme; i++)
                    {
                        results.Add(new InteractionObjectPair(new Definition((Shot)i), target));
                    }
                }

                /// <summary>
                /// Refuses while the range is in use, so only one Sim uses it at a time.
                /// </summary>
                protected override bool Test(Sim a, ArcheryRange target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse;
                }

                /// <summary>
                /// Localizes the enum name directly, so entries such as "Basic" or "Extreme" need
                /// matching localization keys.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ArcheryRange target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, mShot.ToString());
                }

                /// <summary>
                /// Builds the instance and copies in the shot type, the matching fail table and the
                /// duration that DoArchery reads.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    Practice instance = new Practice();
                    instance.Init(ref parameters);

                    // Autonomous runs always get a random shot, as do menu picks that carry None.
                    // The result is written to the definition's own field before it is copied to
                    // the instance.
                    if (mShot == Shot.None || parameters.Autonomous)
                    {
                        // Passes bounds 1 and 4 (five names minus one), the numeric range of Basic
                        // through Extreme.
                        mShot = (Shot)RandomUtil.GetInt(1, Enum.GetNames(typeof(Shot)).Length - 1);
                    }

                    // Each table has 11 entries, for Athletic levels 0 through 10, matching the
                    // range of mSkillIndex.
                    switch (mShot)
                    {
                        case Shot.Basic:
                            instance.mChanceToFail = kChanceToFailBasic;
                            break;
                        case Shot.Quick:
                            instance.mChanceToFail = kChanceToFailQuick;
                            break;
                        case Shot.Challenge:
                            instance.mChanceToFail = kChanceToFailChallenge;
                            break;
                        case Shot.Extreme:
                            instance.mChanceToFail = kChanceToFailExtreme;
                            break;
                    }

                    instance.mShot = mShot;
                    instance.mInteractionDuration = kInteractionDuration;
                    return instance;
                }
            }
            #endregion

            #region Tunable

            /// <summary>
            /// The Challenge class keeps its own copies of these tables, so tuning here affects
            /// practice only.
            /// </summary>
            [Tunable, TunableComment("Chance to fail basic shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailBasic = new float[] {
                50f,
                45f,
                40f,
                35f,
                30f,
                25f,
                20f,
                15f,
                10f,
                5f,
                0f
            };
                [Tunable, TunableComment("Chance to fail quick shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailQuick = new float[] {
                60f,
                55f,
                50f,
                45f,
                40f,
                35f,
                30f,
                25f,
                20f,
                15f,
                10f
            };

            [Tunable, TunableComment("Chance to fail challenge shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailChallenge = new float[] {
                80f,
                75f,
                70f,
                65f,
                60f,
                55f,
                50f,
                45f,
                40f,
                35f,
                30f
            };

            [Tunable, TunableComment("Chance to fail extreme shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailExtreme = new float[] {
                90f,
                85f,
                80f,
                75f,
                70f,
                65f,
                60f,
                55f,
                50f,
                45f,
                40f
            };

            /// <summary>
            /// Read by ArcheryLoop against the loop lifetime.
            /// </summary>
            [Tunable, TunableComment("Practice Duration in Sim Minutes")]
            private static float kInteractionDuration = 30f;

            #endregion
        }
        #endregion

        #region Challenge
        /// <summary>
        /// Scored session. Its definition sets mIsChallenege, which limits the session to five
        /// shots, drives the flag geometry and lets Run record a high score.
        /// </summary>
        private sealed class Challenge : DoArchery
        {
            #region Factory

            /// <summary>
            /// Root Challenge entry registered in OnStartup and expanded per shot like Practice.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ArcheryRange, Practice>
            {
                private Shot mShot;
                public Definition()
                {
                }

                public Definition(Shot shot)
                {
                    mShot = shot;
                }

                public override string[] GetPath(bool isFemale)
                {
                    // The per-shot entries sit under the "ChallengeArchery…" submenu.
                    return new string[] { LocalizeString(isFemale, "ChallengeArchery") + Localization.Ellipsis };
                }

                /// <summary>
                /// Which shots can the Sim do?
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ArcheryRange target, List<InteractionObjectPair> results)
                {
                    for (int i = (int)Shot.Basic; i <= (int)Shot.Extreme; i++)
                    {
                        results.Add(new InteractionObjectPair(new Definition((Shot)i), target));
                    }
                }

                protected override bool Test(Sim a, ArcheryRange target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse;
                }

                protected override string GetInteractionName(Sim actor, ArcheryRange target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, mShot.ToString());
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    Challenge instance = new Challenge();
                    instance.Init(ref parameters);

                    if (mShot == Shot.None || parameters.Autonomous)
                    {
                        mShot = (Shot)RandomUtil.GetInt(1, Enum.GetNames(typeof(Shot)).Length - 1);
                    }

                    switch (mShot)
                    {
                        case Shot.Basic:
                            instance.mChanceToFail = kChanceToFailBasic;
                            break;
                        case Shot.Quick:
                            instance.mChanceToFail = kChanceToFailQuick;
                            break;
                        case Shot.Challenge:
                            instance.mChanceToFail = kChanceToFailChallenge;
                            break;
                        case Shot.Extreme:
                            instance.mChanceToFail = kChanceToFailExtreme;
                            break;
                    }

                    // This flag is the only difference from Practice's instance setup.
                    instance.mIsChallenege = true;
                    instance.mShot = mShot;
                    instance.mInteractionDuration = kInteractionDuration;
                    return instance;
                }
            }
            #endregion

            #region Tunable

            [Tunable, TunableComment("Chance to fail basic shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailBasic = new float[] {
                50f,
                45f,
                40f,
                35f,
                30f,
                25f,
                20f,
                15f,
                10f,
                5f,
                0f
            };
                [Tunable, TunableComment("Chance to fail quick shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailQuick = new float[] {
                60f,
                55f,
                50f,
                45f,
                40f,
                35f,
                30f,
                25f,
                20f,
                15f,
                10f
            };

            [Tunable, TunableComment("Chance to fail challenge shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailChallenge = new float[] {
                80f,
                75f,
                70f,
                65f,
                60f,
                55f,
                50f,
                45f,
                40f,
                35f,
                30f
            };

            [Tunable, TunableComment("Chance to fail extreme shot per athletic skill level. [0-10]")]
            private static float[] kChanceToFailExtreme = new float[] {
                90f,
                85f,
                80f,
                75f,
                70f,
                65f,
                60f,
                55f,
                50f,
                45f,
                40f
            };

            /// <summary>
            /// In a challenge the session also ends after five shots, whichever comes first.
            /// </summary>
            [Tunable, TunableComment("Practice Duration in Sim Minutes")]
            private static float kInteractionDuration = 30f;

            #endregion
        }

        #endregion

        #region Check Scores

        // This just checks the scores regardless of level
        private sealed class CheckScores : ImmediateInteraction<Sim, ArcheryRange>
        {
            /// <summary>
            /// Builds one line per shot type, Basic through Extreme, either from the stored record
            /// or from a "no score" string, then shows them all in one dialog.
            /// </summary>
            protected override bool Run()
            {
                string score = string.Empty;
                // Skips index 0 (None), which no interaction ever records.
                for (int i = (int)Shot.Basic; i <= (int)Shot.Extreme; i++)
                {
                    if (Target.mHighScores[i].HasRecord)
                    {
                        // The key is the shot name plus "Score", for example "QuickScore". The
                        // record holder's stored gender picks the localized form.
                        score += LocalizeString(Target.mHighScores[i].IsFemale, "" + (Shot)i + "Score", Target.mHighScores[i].SimName, Target.mHighScores[i].Score) + "\n";
                    }
                    else
                    {
                        // With no record, the key becomes, for example, "ExtremeNoScore",
                        // localized in the male form.
                        score += LocalizeString(false, "" + (Shot)i + "NoScore") + "\n";
                    }
                }

                // The text joins one line per shot type, each ending in a newline.
                SimpleMessageDialog.Show(LocalizeString(false, "HighScores"), score);
                return true;
            }

            #region Factory

            /// <summary>
            /// Registered in OnStartup.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : ImmediateInteractionDefinition<Sim, ArcheryRange, CheckScores>
            {
                protected override string GetInteractionName(Sim a, ArcheryRange target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "CheckScores");
                }

                protected override bool Test(Sim a, ArcheryRange target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The same not-in-use test as the archery entries, so scores cannot be checked
                    // during a session.
                    return ((!target.InUse));
                }
            }

            #endregion
        }

        #endregion
    }
    #endregion
}
