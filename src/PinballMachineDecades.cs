/*
 * Runs a pinball machine object. It keeps a ten-entry high-score table, drives the score-digit and
 * status light effects, and offers play, two-player, join, watch, repair, sabotage and high-score
 * interactions. A game starts either with Play alone or with PlayWith. PlayWith fills the shared
 * mPlayers list, queues a Play for one sim and a linked Watch for the other, and Join turns a
 * running solo game into such a pair. In a two-player game each turn is one ball, after which Play
 * swaps the roles by queuing fresh Play and Watch instances until both players run out of balls.
 * The repairable component switches the lights on break and repair, and the high-score table is
 * carried through export and import in a versioned child stream.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.IO;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Game object whose state is the player list of the game in progress, the high-score table and
    /// the handles of the effects it currently shows; the nested interactions read and change this
    /// state directly, so every interaction on one machine shares a single game state.
    /// </summary>
    [RuntimeExport]
    public class PinballMachineDecades : GameObject, IFairyRepairable
    {
        #region Attributes
        /// <summary>
        /// Per-player record of the game in progress, stored in mPlayers; in a two-player game the
        /// entry at index 0 plays the first ball.
        /// </summary>
        [PersistableAttribute]
        private class PinballPlayer
        {
            public SimDescription mSimDesc;
            /// <summary>
            /// Counts down once per plunger pull in Play.PlayLoop; a two-player game ends when both
            /// entries reach zero.
            /// </summary>
            public int mBallsRemaining;
            /// <summary>
            /// Raised by Play.PlayLoop and capped there at 9999 so it fits the four score digits.
            /// </summary>
            public int mScore;

            public PinballPlayer() { }
            /// <summary>
            /// Starts a player with a full set of balls from the tunable kNumberOfBallsPerGame and
            /// a score of zero.
            /// </summary>
            public PinballPlayer(SimDescription simDesc)
            {
                mBallsRemaining = kNumberOfBallsPerGame;
                mScore = 0;
                mSimDesc = simDesc;
            }
        }
        
        /// <summary>
        /// Selects which status lights SwitchFX shows; None only clears the current ones.
        /// </summary>
        enum FXEnum
        {
            Idle,
            Tilt,
            Break,
            None,
        }
        #endregion

        #region internal Variables, Constants
        /// <summary>
        /// Tuning handed to PinballMachineRepairable in OnStartup and also exposed through
        /// RepairableTuning.
        /// </summary>
        [Tunable]
        static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();
        /// <summary>
        /// In a two-player game each ball is one turn, so with the default of 5 each sim plays five
        /// turns.
        /// </summary>
        [Tunable]
        [TunableComment("Positive int.  The number of balls to play before the game is over.")]
        static int kNumberOfBallsPerGame = 5;
        /// <summary>
        /// Prefix for every localization key used by the machine and its interactions.
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/PinballMachineDecades";
        /// <summary>
        /// Players of the game in progress; filled by Play (solo) or PlayWith (two players) and
        /// emptied by EndOfGameMachineSetup.
        /// </summary>
        List<PinballPlayer> mPlayers = new List<PinballPlayer>();
        /// <summary>
        /// Name and score pairs sorted from highest to lowest; OnCreation builds ten of them,
        /// Play.Run inserts solo results, and ImportContent can replace the whole list.
        /// </summary>
        List<Pair<string, int>> mHighScores = new List<Pair<string, int>>();

        /// <summary>
        /// Seconds after a game ends before the digits switch back from the last game's score to
        /// the top high score.
        /// </summary>
        const float kShowHighScoreDelay = 5.0f;
        /// <summary>
        /// Status effects owned by SwitchFX; each one is null whenever it is not showing.
        /// </summary>
        VisualEffect mIdleStartButtonFX = null;
        VisualEffect mPaddleFX = null;
        VisualEffect mTiltFX = null;
        VisualEffect mBreakFX = null;

        VisualEffect[] mScoreDigits = new VisualEffect[4];  //CPT sets ignore the first element in the array, so keep as 4.
        /// <summary>
        /// Handle of the pending high-score alarm, or kInvalidHandle when none is scheduled.
        /// </summary>
        public AlarmHandle mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Key of the child property stream holding the high-score table; ExportContent and
        /// ImportContent must use the same value.
        /// </summary>
        const uint kImportExport = 0xDEFACED1;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the same tuning object the repairable component was built with.
        /// </summary>
        public RepairableComponent.Tuning RepairableTuning { get { return kRepairableTuning; } }
        #endregion

        #region Localization
        /// <summary>
        /// Builds the full key from the prefix, a colon and the name.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }
        #endregion

        #region IGameObject Overrides
        /// <summary>
        /// Seeds the high-score table with ten made-up entries, so ShowHighScore and the
        /// leaderboard insert in Play.Run have indices 0 to 9 to read from the start.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            //Create the list of possible player names
            List<string> names = new List<string>();
            names.Add("Quinn R.T.");
            names.Add("Lior Vance");
            names.Add("Edda Marsh");
            names.Add("Tobin Quill");
            names.Add("Reza Holloway");
            names.Add("Ines Parrow");
            names.Add("Wendell Okafor");
            names.Add("Sol Anwe Tirr");
            names.Add("Greta Lindqvist");
            names.Add("Otis Fenwick");
            names.Add("Mira Castellan");
            names.Add("Hugo Barlett");
            names.Add("Yara Dunmore");
            names.Add("Cyril Ashdown");
            names.Add("Petra Vaile");
            names.Add("Bram Kessel");
            names.Add("Lena Oduya");
            names.Add("Ansel Grieve");
            names.Add("Dara Penhollow");

            //Create 10 random high scores (name-score pair) that decrease from 1000
            int maxNames = names.Count - 1;
            int maxScore = 1000;
            // The first entry scores 1000. After entry i, the next score is drawn between (10 - i)
            // * 100 - 99 and (10 - i) * 100 - 1. So entry 1 gets 901 to 999, entry 2 gets 801 to
            // 899 and entry 9 gets 101 to 199, which keeps the table sorted from high to low.
            for (int i = 0; i < 10; ++i)
            {
                int index = RandomUtil.GetInt(maxNames);

                mHighScores.Add(new Pair<string, int>(names[index], maxScore));
                names[index] = names[maxNames--];

                maxScore = (10 - i) * 100;
                maxScore = RandomUtil.GetInt(maxScore - 99, maxScore - 1);
            }
        }

        /// <summary>
        /// Registers the menu interactions, adds the repairable component, and starts the idle
        /// lights and the high-score display; Watch is not registered here and is only ever queued
        /// by other interactions.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(Play.Singleton);
            AddInteraction(PlayWith.Singleton);
            AddInteraction(Join.Singleton);
            AddInteraction(Repair.Singleton);
            AddInteraction(ViewHighScores.Singleton);
            AddInteraction(SabotagePinballMachine.Singleton);
            
            // The type and tuning arguments match the last two parameters of
            // PinballMachineRepairable's public constructor.
            AddComponent<PinballMachineRepairable>(new object[] { RepairableComponent.RepairableType.Major, kRepairableTuning });

            SwitchFX(this, FXEnum.Idle);
            // Puts the top entry of mHighScores on the score digits.
            ShowHighScore(this);
        }

        /// <summary>
        /// Tears down every effect and the pending alarm before destroying the object, so nothing
        /// stays attached to it.
        /// </summary>
        public override void Dispose()
        {
            SwitchFX(this, FXEnum.None);
            StopScoreFX(this);
            KillHighScoreAlarm();
            
            Destroy();
        }

        /// <summary>
        /// When the machine becomes charred, all lights, the score digits and the pending alarm are
        /// removed.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            base.OnCharredChanged(charred);
            if (charred)
            {
                SwitchFX(this, FXEnum.None);
                StopScoreFX(this);
                KillHighScoreAlarm();
            }
        }

        /// <summary>
        /// Places no condition on who may repair.
        /// </summary>
        public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        #region JazzVariables

        #region Voluntary

        /// <summary>
        /// Names the state machine and the states used when a repair is driven through these
        /// members; they are the same ones Play and Repair enter directly.
        /// </summary>
        public string JazzStateMachineName()
        {
            return "pinballmachinedecades_store";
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
        /// Binds the actor as x and the machine as pinballMachine, the same actor names Play and
        /// Repair use, then enters the enter state.
        /// </summary>
        public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
        {
            smc.SetActor("x", Actor);
            smc.SetActor("pinballMachine", Target);
            smc.EnterState("x", JazzEnterState());
        }

        /// <summary>
        /// Returns a single slot, the same one that adult players, Repair and
        /// SabotagePinballMachine route to.
        /// </summary>
        public Slot[] RepairRountingSlots()
        {
            Slot[] slotArray = new Slot[1];
            slotArray[0] = (Slot)824351308U;
            return slotArray;
        }
        #endregion

        #region Involuntary

        public void StartRepairVFX()
        {
        }

        public void StopRepairVFX()
        {
        }

        /// <summary>
        /// Repair animations are always played right-handed.
        /// </summary>
        public bool IsLeftHanded()
        {
            return false;
        }
        #endregion

        #endregion
        #endregion

        #region IExportContent / IImportContent
        /// <summary>
        /// Writes the base object data first, then the high-score table into a child stream under
        /// kImportExport; the return value comes only from the table export.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            base.ExportContent(resKeyTable, objIdTable, writer);

            PinballMachinePropertyStreamWriter writerBase = new PinballMachinePropertyStreamWriter();

            //Bug fix - Sept 2, 2009 - adding an own base class instead of using RepairableComponentStreamWriter
            writer.AdoptChild(kImportExport, writerBase);
            bool retVal = writerBase.Export(mHighScores);
            writer.CommitChild();

            return retVal;
        }

        /// <summary>
        /// Reads the base data, then the child stream under kImportExport. The reader always hands
        /// back a list, which is empty when there is no stream or the version is newer, so the
        /// count check also keeps a failed read from wiping the table.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            base.ImportContent(resKeyTable, objIdTable, reader);

            // The imported list replaces the table only when it holds a full set of ten entries;
            // otherwise the existing table is kept.
            PinballMachinePropertyStreamReader readerBase = new PinballMachinePropertyStreamReader();

            //Bug fix - Sept 2, 2009 - adding an own base class instead of using RepairableComponentStreamReader
            reader.AdoptChild(kImportExport, readerBase);
            List<Pair<string, int>> imported;
            bool retVal = readerBase.Import(out imported);
            if (imported.Count >= 10)
            {
                mHighScores.Clear();
                mHighScores.AddRange(imported);
            }
            return retVal;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Stops and disposes each of the four digit effects and nulls its slot, so a later
        /// UpdateScoreFX or a second call finds nothing left to stop.
        /// </summary>
        static void StopScoreFX(PinballMachineDecades target)
        {
            for (int i = 0; i < 4; ++i)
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
        /// Replaces the four digit effects with ones showing score, one per place from thousands to
        /// ones; the old digits are stopped first so effects don't pile up on the slot.
        /// </summary>
        static void UpdateScoreFX(PinballMachineDecades target, int score)
        {
            // Place suffixes, in the same left-to-right order as the characters of the padded
            // score.
            string[] digitPlacement = new string[] {"th", "h", "t", "o"};

            StopScoreFX(target);

            MathUtils.Clamp(score, 0, 9999);

            string formattedScore = score.ToString();
            // Left-pads with zeros to four characters, so 42 becomes 0042 and 7 becomes 0007.
            // Play.PlayLoop caps a player's score at 9999, so its scores never need more than four
            // characters.
            if (score < 10)
            {
                formattedScore = "000" + formattedScore;
            }
            else if (score < 100)
            {
                formattedScore = "00" + formattedScore;
            }
            else if (score < 1000)
            {
                formattedScore = "0" + formattedScore;
            }
            
            for (int i = 0; i < 4; ++i)
            {
                // For 0042 this builds the names for place th with digit 0, h with 0, t with 4 and
                // o with 2, and each effect is parented to the same slot.
                string name = "store_decadespinballnum_" + digitPlacement[i] + "_" + formattedScore[i];
                target.mScoreDigits[i] = VisualEffect.Create(name);
                target.mScoreDigits[i].ParentTo(target, (Slot)831137837U);
                target.mScoreDigits[i].Start();
            }
        }

        /// <summary>
        /// Needs mHighScores to be non-empty; index 0 holds the highest score.
        /// </summary>
        static void ShowHighScore(PinballMachineDecades target)
        {
            UpdateScoreFX(target, target.mHighScores[0].Second);
        }
        #endregion

        #region AlarmManagement
        /// <summary>
        /// Does nothing when no alarm is pending, so the cleanup paths can call it unconditionally.
        /// </summary>
        public void KillHighScoreAlarm()
        {
            if(mShowHighScoreAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mShowHighScoreAlarm);
                mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Starts a five-second alarm that puts the high score back on the digits, or restarts it
        /// if one is already pending. The alarm is never saved; OnStartup shows the high score
        /// itself instead.
        /// </summary>
        public void SetHighScoreAlarm()
        {
            AddOrResetAlarm(ref mShowHighScoreAlarm, kShowHighScoreDelay, TimeUnit.Seconds, OnShowHighScoreAlarm,
                            "Pinball Machine - Show High Score", AlarmType.NeverPersisted);
        }
        
        /// <summary>
        /// Alarm callback: shows the top score, then removes the alarm and clears the handle so
        /// KillHighScoreAlarm sees nothing pending.
        /// </summary>
        public void OnShowHighScoreAlarm()
        {
            ShowHighScore(this);
            RemoveAlarm(mShowHighScoreAlarm);
            mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
        }
        #endregion

        #region FX Management
        /// <summary>
        /// Always stops and disposes all four status effects first, then creates only the set for
        /// fx, so at most one status shows at a time; None just leaves everything off.
        /// </summary>
        static void SwitchFX(PinballMachineDecades target, FXEnum fx)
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

            switch (fx)
            {
                // Idle lights the start button and runs the idle paddle effect, on two different
                // slots.
                case FXEnum.Idle:
                    target.mIdleStartButtonFX = VisualEffect.Create("store_decadesPinball_startButton");
                    target.mIdleStartButtonFX.ParentTo(target, (Slot)831137838U);
                    target.mIdleStartButtonFX.Start();
                    target.mPaddleFX = VisualEffect.Create("store_decadesPinballIdle");
                    target.mPaddleFX.ParentTo(target, (Slot)831137836U);
                    target.mPaddleFX.Start();
                    break;

                // Tilt uses the same slot as the idle paddle effect.
                case FXEnum.Tilt:
                    target.mTiltFX = VisualEffect.Create("store_decadesPinballTilt");
                    target.mTiltFX.ParentTo(target, (Slot)831137836U);
                    target.mTiltFX.Start();
                    break;

                // Break attaches to the start-button slot that Idle also uses.
                case FXEnum.Break:
                    target.mBreakFX = VisualEffect.Create("store_decadesPinballMachineBall_electBreak"); //Yes the "ball" is because the light coming from the center bumper
                    target.mBreakFX.ParentTo(target, (Slot)831137838U);
                    target.mBreakFX.Start();
                    break;
            }
        }
        #endregion


        #region Interactions

        /// <summary>
        /// One sim's turn at the machine. It routes in, plays loops until the ball is lost or the
        /// sim exits, then records a solo score, hands the turn to the watching partner, or resets
        /// the machine. In a two-player game each Play instance covers at most one ball and is
        /// linked to the partner's Watch.
        /// </summary>
        public class Play : Interaction<Sim, PinballMachineDecades>
        {
            /// <summary>
            /// True until the first loop pulls the plunger. In a solo game it is set again after
            /// each lost ball while balls remain.
            /// </summary>
            private bool mNeedsNewBall = true;
            /// <summary>
            /// This actor's entry in Target.mPlayers, set by RouteToPinballMachine.
            /// </summary>
            PinballPlayer mCurrentPlayer = null;
            /// <summary>
            /// Set once a plunger pull has been animated; Run plays the exit animation only then.
            /// </summary>
            bool mLoopHitAtLeastOnce = false;
            /// <summary>
            /// Read by the linked Watch, which waits for it before it starts watching.
            /// </summary>
            public bool mRoutingComplete = false;

            /// <summary>
            /// The check runs only after a PlayPinball loop, so at 0.15 a ball lasts on average
            /// about 6.7 scoring loops.
            /// </summary>
            [Tunable]
            [TunableComment("Float in range 0 to 1.  The chance of losing the ball on each loop of the play pinball animations.")]
            static float kChanceOfLosingBall = 0.15f;
            [Tunable]
            [TunableComment("Float in range 0 to 1.  The chance that a sim will try to tilt.")]
            static float kChanceOfTilt = 0.1f;
            /// <summary>
            /// Index 1 is used when the actor passes the trait test in PlayLoop.
            /// </summary>
            [Tunable]
            [TunableComment("Floats in range 0 to 1.  Index 0 - The chance of a normal sim failing a tilt.  Index 1 - The chance of an unlucky sim failing a tilt.")]
            static float[] kChanceOfTiltFail = new float[2] { 0.2f, 0.5f };
            [Tunable]
            [TunableComment("Positive float.  Rate of increase for Video Game skill.")]
            static float kRateOfSkillGainForVideoGame = 15.0f;
            [Tunable]
            [TunableComment("Positive float.  The amount to increase the LTR Liking between the players at the end of a two player game.")]
            static float kLTRLikingDelta = 5.0f;
            /// <summary>
            /// Range passed to RandomUtil.GetInt for the multiplier of each scoring loop's points.
            /// </summary>
            static int[] kPointsPerPlayLoop = new int[2] { 1, 5 };
            /// <summary>
            /// Used by Watch as the inner and outer radius of its standing cone.
            /// </summary>
            [Tunable]
            [TunableComment("Positive floats.  The minimum and maximum distance the watcher can stand from the machine while watching.")]
            public static float[] kConeRadiusMinMax = new float[2] { 2, 3.5f };

            protected override bool Run()
            {
                // On a failed route, a linked game is reset so the players PlayWith added don't
                // linger; a solo Play has not added its player yet.
                if (!RouteToPinballMachine())
                {
                    if (LinkedInteractionInstance != null)
                    {
                        EndOfGameMachineSetup();
                    }
                    return false;
                }

                // The buff is added paused and is unpaused in Cleanup.
                if (Actor.TraitManager.HasElement((TraitNames)344525470744996304UL))
                {
                    Actor.BuffManager.AddElementPaused((BuffNames)344525476271691488UL, Origin.None);
                }

                // The status lights go dark and the digits show this player's own running score,
                // which in a two-player game changes between turns.
                PinballMachineDecades.SwitchFX(Target, FXEnum.None);
                PinballMachineDecades.UpdateScoreFX(Target, mCurrentPlayer.mScore);
                
                StandardEntry();

                // Cancels the pending alarm so the high score doesn't replace the live score in
                // the middle of a game.
                Target.KillHighScoreAlarm();

                //Watch Setup
                Actor.LookAtManager.DisableLookAts();
                PinballMachineDecades.Watch watchInteraction = LinkedInteractionInstance as PinballMachineDecades.Watch;
                if (watchInteraction != null)
                {
                    watchInteraction.Actor.LookAtManager.DisableLookAts();
                }

                EnterStateMachine("pinballmachinedecades_store", "Enter", "x");
                SetActor("pinballMachine", Target);
                // Animation events 1001 and 1002 start and stop the looping music.
                AddPersistentScriptEventHandler((uint)1001, StartPlayAudio);
                AddPersistentScriptEventHandler((uint)1002, StopPlayAudio);

                // Children get a stool created outside the world and bound to the stepStool actor;
                // Cleanup destroys it.
                if (Actor.SimDescription.Child)
                {
                    mStool = GlobalFunctions.CreateObjectOutOfWorld("ChildStool") as GameObject; 
                    SetActor("stepStool", mStool);
                }
                Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.VideoGame, kRateOfSkillGainForVideoGame);
                BeginCommodityUpdates();

                // Calls PlayLoop on each iteration until an exit reason is set, either by the loop
                // itself (tilt, lost ball) or from outside.
                DoLoop(ExitReason.Default, PlayLoop, mCurrentStateMachine);

                EndCommodityUpdates(true);
                Actor.SkillManager.StopSkillGain(SkillNames.VideoGame);

                if (mLoopHitAtLeastOnce)
                {
                    AnimateSim("Exit");
                }

                Actor.LookAtManager.EnableLookAts();
                if (watchInteraction != null)
                {
                    watchInteraction.Actor.LookAtManager.EnableLookAts();
                }


                StandardExit();

                // Only a solo game, with no linked Watch, goes into the leaderboard; two-player
                // scores are never recorded here.
                if (watchInteraction == null)
                {
                    // Walks the table from the top. At the first entry this score beats, the lower
                    // entries shift down one place, the tenth drops off, and the new entry goes
                    // in. For example, with 1000, 950 and 900 at the top, 960 lands at index 1. A
                    // tie doesn't displace an existing entry, and the loop relies on at least ten
                    // entries, as OnCreation and the ImportContent guard keep.
                    int topScore = Target.mPlayers[0].mScore;
                    List<Pair<string, int>> highScores = Target.mHighScores;

                    //Put score in leaderboard
                    for (int i = 0; i < 10; ++i)
                    {
                        if (topScore > highScores[i].Second)
                        {
                            for (int j = 9; j > i; --j)
                            {
                                highScores[j] = highScores[j - 1];
                            }

                            highScores[i] = new Pair<string, int>(Actor.Name, topScore);
                            break;
                        }
                    }
                }
                else if (Actor.OnlyHasExitReason(ExitReason.CarryAlongPermission))  //BALL LOST PLAY ANOTHER ROUND
                {                    
                    SwapPlayers();
                    return true;
                }

                EndOfGameMachineSetup();

                return true;
            }
            

            /// <summary>
            /// Children route to a separate entry slot. A route failure also fails the linked
            /// Watch's sim, so both sides stop.
            /// </summary>
            private bool RouteToPinballMachine()
            {
                PinballMachineDecades.Watch watchInteraction = LinkedInteractionInstance as PinballMachineDecades.Watch;

                Slot entrySlot = (Slot)(uint)(Actor.SimDescription.Child ? 824351311 : 824351308);
                if (!Actor.RouteToSlotAndCheckInUse(Target, entrySlot))
                {
                    if(watchInteraction != null)
                    {
                        watchInteraction.Actor.AddExitReason(ExitReason.RouteFailed);
                    }
                    return false;
                }

                mRoutingComplete = true;

                // Solo: the player record is created here. Two players: PlayWith has already added
                // both records, so this waits for the watcher to arrive and then picks the record
                // whose description matches the actor.
                if (watchInteraction == null)
                {
                    Target.mPlayers.Add(new PinballPlayer(Actor.SimDescription));
                    mCurrentPlayer = Target.mPlayers[0];
                }
                else //First player is sitting down while second player is still walking over
                {
                    // Polls with Simulator.Sleep(10) until the Watch has finished routing or this
                    // sim gets an exit reason.
                    while (!watchInteraction.mRoutingComplete && !Actor.HasExitReason())
                    {
                        Simulator.Sleep(10);
                    }
                    if (Actor.HasExitReason())
                    {
                        return false;
                    }
                    // Any actor that isn't mPlayers[0] is taken to be mPlayers[1].
                    if (Target.mPlayers[0].mSimDesc == Actor.SimDescription)
                    {
                        mCurrentPlayer = Target.mPlayers[0];
                    }
                    else
                    {
                        mCurrentPlayer = Target.mPlayers[1];
                    }
                }

                return true;
            }

            /// <summary>
            /// Each call does one of three things: pulls the plunger for a new ball, attempts a
            /// tilt, or plays a scoring loop.
            /// </summary>
            private void PlayLoop(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                // The plunger uses up a ball, so balls are counted when launched, not when lost.
                if (mNeedsNewBall)
                {
                    AnimateSim("PullPlunger");
                    mCurrentPlayer.mBallsRemaining--;
                    mNeedsNewBall = false;
                    mLoopHitAtLeastOnce = true;
                }
                else if (RandomUtil.RandomChance01(kChanceOfTilt))
                {
                    AnimateSim("Tilt");
                    float tiltChance = Actor.TraitManager.HasElement((TraitNames)344525470744996608UL) ?
                                                                     kChanceOfTiltFail[1] : kChanceOfTiltFail[0];
                    if (RandomUtil.RandomChance01(tiltChance))
                    {
                        PinballMachineDecades.StopScoreFX(Target);
                        PinballMachineDecades.SwitchFX(Target, FXEnum.Tilt);
                        AnimateSim("LoseReaction");
                        Actor.AddExitReason(ExitReason.UserCanceled);
                        PinballMachineDecades.SwitchFX(Target, FXEnum.None);
                    }
                    return;
                }
                else
                {
                    AnimateSim("PlayPinball");

                    // Points are the level of the skill read here plus 2, times a random
                    // multiplier from kPointsPerPlayLoop; at level 3 with a roll of 4, the loop
                    // adds 20.
                    int numPoints = Actor.SkillManager.GetSkillLevel((SkillNames)20UL);
                    numPoints += 2;
                    
                    mCurrentPlayer.mScore += (numPoints * RandomUtil.GetInt(kPointsPerPlayLoop[0], kPointsPerPlayLoop[1]));
                    
                    if (mCurrentPlayer.mScore > 9999)
                    {
                        mCurrentPlayer.mScore = 9999;
                    }

                    PinballMachineDecades.UpdateScoreFX(Target, mCurrentPlayer.mScore);

                    // On a lost ball, the turn ends if this was the last ball or the game has two
                    // players, and CarryAlongPermission lets Run swap players. Otherwise the next
                    // loop launches a new ball.
                    if (RandomUtil.RandomChance01(kChanceOfLosingBall))
                    {
                        VisualEffect.FireOneShotEffect("store_atomicPinballLose", Target, (Slot)831137837U, VisualEffect.TransitionType.HardTransition);
                        if (mCurrentPlayer.mBallsRemaining == 0 || LinkedInteractionInstance != null)
                        {
                            Actor.AddExitReason(ExitReason.CarryAlongPermission);
                        }
                        else
                        {
                            mNeedsNewBall = true;
                        }
                    }

                }
            }

            /// <summary>
            /// Called by Run after a two-player turn. The exit reasons are cleared first so the
            /// lost-ball reason doesn't stay on the actor.
            /// </summary>
            private void SwapPlayers()
            {
                Actor.ClearExitReasons();
                // The game ends only when both players have used all their balls.
                if (Target.mPlayers[0].mBallsRemaining == 0 && Target.mPlayers[1].mBallsRemaining == 0)
                {
                    FinishTwoPlayerGame();
                    return;
                }

                // The current player is queued to watch and the partner to play the next ball, and
                // the new Watch is linked to the new Play.
                InteractionInstance watchGuy = PinballMachineDecades.Watch.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                Actor.InteractionQueue.AddNext(watchGuy);

                Sim playGuy = (LinkedInteractionInstance as PinballMachineDecades.Watch).Actor;
                InteractionInstance playInstance = Play.Singleton.CreateInstance(Target, playGuy, GetPriority(), Autonomous, CancellableByPlayer);
                playGuy.InteractionQueue.AddNext(playInstance);

                watchGuy.LinkedInteractionInstance = playInstance;
            }

            /// <summary>
            /// Plays a shared game-over animation for both sims, raises the liking from the current
            /// actor toward the partner by kLTRLikingDelta, and resets the machine.
            /// </summary>
            private void FinishTwoPlayerGame()
            {
                AcquireStateMachine("pinballmachinedecades_store");
                SetActor("pinballMachine", Target);

                Sim otherGuy = (LinkedInteractionInstance as PinballMachineDecades.Watch).Actor;
                // Actor x goes to the current actor when mPlayers[1] scored at least as much as
                // mPlayers[0], and to the partner otherwise; a tie is resolved the same way as a
                // higher mPlayers[1] score.
                if (Target.mPlayers[1].mScore >= Target.mPlayers[0].mScore)
                {
                    SetActor("x", Actor);
                    SetActor("y", otherGuy);
                }
                else
                {
                    SetActor("x", otherGuy);
                    SetActor("y", Actor);
                }
                EnterState("x", "Enter");
                EnterState("y", "Enter");
                AnimateSim("TwoPlayerGameOver");
                AnimateSim("Exit");

                Relationship rel = Actor.GetRelationship(otherGuy, true);
                rel.LTR.UpdateLiking(kLTRLikingDelta);

                EndOfGameMachineSetup();
            }

            /// <summary>
            /// Empties the player list, restores the idle lights and schedules the high score to
            /// return after kShowHighScoreDelay seconds.
            /// </summary>
            private void EndOfGameMachineSetup()
            {
                Target.mPlayers.Clear();
                PinballMachineDecades.SwitchFX(Target, FXEnum.Idle);
                Target.SetHighScoreAlarm();
            }

            GameObject mStool;

            ObjectSound mSoundHandle;
            /// <summary>
            /// Runs on animation event 1001; the handle is kept so StopPlayAudio can dispose it.
            /// </summary>
            private void StartPlayAudio(StateMachineClient sender, IEvent evt)
            {
                mSoundHandle = new ObjectSound(Target.ObjectId, "pinball_sp_atomic_music_lp");
                mSoundHandle.StartLoop();
            }

            private void StopPlayAudio(StateMachineClient sender, IEvent evt)
            {
                if (mSoundHandle != null)
                {
                    mSoundHandle.Dispose();
                    mSoundHandle = null;
                }
            }

            /// <summary>
            /// Only undoes what Run did after StandardEntry: it unpauses the buff added in Run and
            /// destroys a child's stool.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    if (Actor.BuffManager.HasElement((BuffNames)344525476271691488U))
                    {
                        Actor.BuffManager.UnpauseBuff((BuffNames)344525476271691488U);
                    }

                    if (mStool != null)
                    {
                        mStool.Destroy();
                        mStool = null;
                    }
                }
                base.Cleanup();
            }


            private sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.Play>
            {
                /// <summary>
                /// A broken machine greys out Play and shows a tooltip.
                /// </summary>
                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
                        return false;
                    }
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Partner side of a two-player game. The sim stands in a cone facing the machine while the
        /// linked Play runs, and leaves when its own loop ends.
        /// </summary>
        public class Watch : Interaction<Sim, PinballMachineDecades>
        {
            static Slot[] WatchSlots = new Slot[] { (Slot)824351309U, (Slot)824351310U };

            public bool mRoutingComplete = false;

            protected override bool Run()
            {
                // Linked Play: its actor gets RouteFailed if this sim can't route, and its
                // mRoutingComplete is waited on before watching starts.
                PinballMachineDecades.Play playInteraction = LinkedInteractionInstance as PinballMachineDecades.Play;

                RouteDestinations.RadialRangeDestination radialRange = new RouteDestinations.RadialRangeDestination();
                radialRange.mTargetObject = Target as GameObject;
                radialRange.mCenterPoint = Target.Position;
                // The cone points opposite the forward direction of the player's entry slot, is
                // pi/6 wide, and lies between kConeRadiusMinMax[0] and kConeRadiusMinMax[1] from
                // the machine's position.
                radialRange.mConeVector = -Target.GetForwardOfSlot((Slot)824351308U);
                radialRange.mfConeAngle = (float)Math.PI / 6;
                radialRange.mfMinRadius = Play.kConeRadiusMinMax[0];
                radialRange.mfMaxRadius = Play.kConeRadiusMinMax[1];
                radialRange.mFacingPreference = RouteOrientationPreference.TowardsObject;
                radialRange.ScoreFunctionWeights[0] = 1;
                radialRange.mfPreferredSpacing = 0.2f;

                Route r = Actor.CreateRoute();
                r.AddDestination(radialRange);
                r.Plan();
                if (!Actor.DoRoute(r))
                {
                    playInteraction.Actor.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }

                // Set before waiting, so the Play side, which polls this flag in
                // RouteToPinballMachine, can go on; each side sets its own flag before polling the
                // other's, so when both routes succeed neither waits forever.
                mRoutingComplete = true;

                while(!playInteraction.mRoutingComplete && !Actor.HasExitReason())
                {
                    Simulator.Sleep(10);
                }
                if(Actor.HasExitReason())
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("pinballmachinedecades_store", "Enter", "x");
                BeginCommodityUpdates();
                AnimateSim("WatchLoop");
                // Loops with no per-iteration callback until an exit reason ends it.
                DoLoop(ExitReason.Default);
                EndCommodityUpdates(true);
                AnimateSim("Exit");
                StandardExit();
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.Watch>
            {
                /// <summary>
                /// Never greyed out; Watch is only reached by being queued from PlayWith or
                /// SwapPlayers.
                /// </summary>
                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Starts a two-player game without playing itself. It records both players, queues Play
        /// for the chosen partner and Watch for the actor, and links the two.
        /// </summary>
        public class PlayWith : Interaction<Sim, PinballMachineDecades>
        {
            public Sim OtherSim = null;

            protected override bool Run()
            {
                // OtherSim is already set when Join creates this interaction. Otherwise it comes
                // from the sim picker, and the interaction fails if the chosen description has no
                // instantiated sim.
                if (OtherSim == null)
                {
                    SimDescription otherSimDesc = GetSelectedObject() as SimDescription;
                    if (otherSimDesc == null) {  return false;  }
                    OtherSim = otherSimDesc.CreatedSim;
                    if (OtherSim == null) { return false; }
                }

                Sim otherSim = OtherSim; 
                Sim playSim = Actor;

                // Order matters: the partner becomes mPlayers[0] and so plays the first ball, and
                // the actor becomes mPlayers[1].
                Target.mPlayers.Add(new PinballMachineDecades.PinballPlayer(OtherSim.SimDescription));
                Target.mPlayers.Add(new PinballMachineDecades.PinballPlayer(Actor.SimDescription));

                InteractionInstance playInteraction = Play.Singleton.CreateInstance(Target, otherSim, GetPriority(), Autonomous, CancellableByPlayer);
                otherSim.InteractionQueue.AddNext(playInteraction);

                InteractionInstance watchInteraction = PinballMachineDecades.Watch.Singleton.CreateInstance(Target, playSim, GetPriority(), Autonomous, CancellableByPlayer);
                playSim.InteractionQueue.AddNext(watchInteraction);

                playInteraction.LinkedInteractionInstance = watchInteraction;
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.PlayWith>
            {
                /// <summary>
                /// False only for the instance Join creates, which skips the broken and partner
                /// checks.
                /// </summary>
                bool mDoTest = true;

                public Definition() { }
                public Definition(bool doTest)
                {
                    mDoTest = doTest;
                }

                /// <summary>
                /// Filled by Test and read by PopulatePieMenuPicker, so the picker shows the
                /// candidates found by the latest Test on this definition object.
                /// </summary>
                List<SimDescription> mSimPickerList = new List<SimDescription>();

                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!mDoTest) { return true; }

                    if (target.Repairable.Broken)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, 
                                                                         sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
                        return false; 
                    }

                    mSimPickerList = FindPossiblePlayer2s(a, target.LotCurrent);
                    if (mSimPickerList.Count == 0)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale,
                                                                         sLocalizationKey + "/PlayWith:NoOneToPlayWithGreyedOutTooltip", new object[] { a }));
                        return false;
                    }

                    return true;
                }
                /// <summary>
                /// Candidates are human sims on the machine's lot, other than the actor, who are
                /// children or older.
                /// </summary>
                private List<SimDescription> FindPossiblePlayer2s(Sim Actor, Lot lot)
                {
                    List<SimDescription> possibleSimList = new List<SimDescription>();

                    foreach (Sim sim in lot.GetSims())
                    {
                        if (sim != Actor && sim.IsHuman)
                        {
                            SimDescription simDesc = sim.SimDescription;
                            if(simDesc != null && simDesc.ChildOrAbove)
                            {
                                possibleSimList.Add(simDesc);
                            }
                        }
                    }
                    return possibleSimList;
                }

                /// <summary>
                /// Exactly one sim can be picked.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;

                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, mSimPickerList, false);
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition(true);
        }

        /// <summary>
        /// Lets a second sim join a solo game. It queues PlayWith for the joiner, ends the current
        /// player's solo Play, and waits for that Play to finish.
        /// </summary>
        public class Join : Interaction<Sim, PinballMachineDecades>
        {
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as PinballMachineDecades.Join.Definition;
                
                Sim newPlayer = Actor;
                Sim existPlayer = definition.mOtherPlayer;
                
                PinballMachineDecades.PlayWith.Definition playWithDefinition = new PinballMachineDecades.PlayWith.Definition(false);
                PinballMachineDecades.PlayWith playWithInteraction = playWithDefinition.CreateInstance(Target, newPlayer, GetPriority(), Autonomous, CancellableByPlayer) as PinballMachineDecades.PlayWith;
                playWithInteraction.OtherSim = existPlayer;

                newPlayer.InteractionQueue.AddNext(playWithInteraction);
                // RouteFailed ends the existing solo Play, which records its score and resets the
                // machine.
                existPlayer.AddExitReason(ExitReason.RouteFailed);

                // Waiting here holds back the queued PlayWith until the old Play has finished,
                // because that Play's reset clears mPlayers and would otherwise wipe the players
                // PlayWith adds.
                while (existPlayer.CurrentInteraction != null && 
                       existPlayer.CurrentInteraction.InteractionDefinition == PinballMachineDecades.Play.Singleton && !Actor.HasExitReason())
                {
                    Simulator.Sleep(0);
                }

                return true;
            }

            /// <summary>
            /// Test stores the machine's sole user in mOtherPlayer for Run. The definition is the
            /// shared Singleton, so Run reads whatever the latest Test stored.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.Join>
            {
                public Sim mOtherPlayer;
                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Available only when exactly one other sim uses the machine and that sim is
                    // running an unlinked Play, that is, a solo game.
                    if (target.ActorsUsingMe.Count == 1 && target.ActorsUsingMe[0] != a)
                    {
                        mOtherPlayer = target.ActorsUsingMe[0];
                        InteractionInstance otherSimRunningInteraction = mOtherPlayer.InteractionQueue.RunningInteraction;
                        if (otherSimRunningInteraction.InteractionDefinition == PinballMachineDecades.Play.Singleton && 
                            otherSimRunningInteraction.LinkedInteractionInstance == null)
                        {
                            return true;
                        }
                    }
                    
                    return false;   
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }


		
        /// <summary>
        /// Keeps the machine's lights and digits in step with its broken state.
        /// </summary>
        public class PinballMachineRepairable : RepairableComponent
        {
            private PinballMachineRepairable() { }
            public PinballMachineRepairable(PinballMachineDecades mObject, RepairableType type, Tuning tuning)
                : base(mObject, type, tuning) { }

            /// <summary>
            /// Breaking shows the electrical break effect in place of the idle lights, and removes
            /// the score digits and the pending alarm.
            /// </summary>
            protected override void OnBroken(Sim actor, bool startFx)
            {
                PinballMachineDecades owner = Owner as PinballMachineDecades;

                PinballMachineDecades.SwitchFX(owner, PinballMachineDecades.FXEnum.Break);
                PinballMachineDecades.StopScoreFX(owner);
                owner.KillHighScoreAlarm();

                base.OnBroken(actor, startFx);
            }

            /// <summary>
            /// Repairing restores the idle lights and shows the high score at once.
            /// </summary>
            protected override void OnRepaired(IActor actor)
            {
                PinballMachineDecades owner = Owner as PinballMachineDecades;
                PinballMachineDecades.SwitchFX(owner, PinballMachineDecades.FXEnum.Idle);
                PinballMachineDecades.ShowHighScore(owner);

                base.OnRepaired(actor);
            }
        }
        

        /// <summary>
        /// Routes to the front slot and, if the machine is still broken, runs the repair loop. When
        /// the component won't start the repair, the sim is shocked instead, and the outcome
        /// depends on sim type, buff or trait.
        /// </summary>
        private sealed class Repair : Interaction<Sim, PinballMachineDecades>, Sims3.Gameplay.Actors.IOutfitChangeInteraction, Sims3.UI.Hud.IInteractionInstance
        {
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Setting a different helper disposes the previous one; Cleanup sets it to null to
            /// dispose whatever is left.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return mSwitchOutfitHelper;
                }
                set
                {
                    if (mSwitchOutfitHelper != value)
                    {
                        if (mSwitchOutfitHelper != null)
                        {
                            mSwitchOutfitHelper.Dispose();
                        }
                        mSwitchOutfitHelper = value;
                    }
                }
            }
            /// <summary>
            /// The interaction's stages come from the repairable component.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Target.Repairable.ConfigureStages(this);
            }


            protected override bool Run()
            {
                if (Actor.HasTrait((TraitNames)344525470744996304UL))
                {
                    Actor.PlayReaction(ReactionTypes.Laugh, Target, ReactionSpeed.Immediate);
                }

                if (!Actor.RouteToSlotAndCheckInUse(Target, (Slot)824351308U))
                {
                    return false;
                }

                // Checked again after routing, since the machine may have been repaired while the
                // sim walked over.
                RepairableComponent repairable = Target.Repairable;
                if (repairable.Broken == false)
                {
                    return false;
                }

                bool success = false;

                StandardEntry();
                EnterStateMachine("pinballmachinedecades_store", "Enter", "x", "pinballMachine");
                BeginCommodityUpdates();
                AnimateSim("Repair");

                // If the repair starts, the loop runs until an exit reason and StopRepair is then
                // called; the loop's result sets both the return value and the commodity outcome.
                bool repairSuccessful = repairable.StartRepair(this);
                if (repairSuccessful)
                {
                    success = DoLoop(ExitReason.Default);
                    repairable.StopRepair(Actor);
                }
                else
                {
                    // Checks run in order: robots get the electrocute animation and a buff, sims
                    // with the checked buff or trait die, and all others are singed.
                    // FireManager.SimShockedBy runs in every case.
                    if (Actor.SimDescription.IsRobot)
                    {
                        AnimateSim("Electrocute");
                        Actor.BuffManager.AddElement((BuffNames)7794043399538597776UL, (Origin)7794042300026970016UL);
                    }
                    else if (Actor.BuffManager.HasElement((BuffNames)344525470744996736UL) ||
                             Actor.TraitManager.HasElement((TraitNames)344525470744996608UL))
                    {
                        Actor.Kill(SimDescription.DeathType.AwayFromHome); //Electrocution doesn't really work
                    }
                    else
                    {
                        BuffSinged.SingeViaInteraction(this, (Origin)10086937407548655316UL);

                        AnimateSim("Electrocute");
                    }
                    FireManager.SimShockedBy(Actor, Target);
                }

                // A repair that never started leaves success false, so a shocked sim's Run returns
                // false.
                EndCommodityUpdates(success);
                AnimateSim("Exit");
                StandardExit();
                return success;
            }


            public override void Cleanup()
            {
                SwitchOutfitHelper = null;
                base.Cleanup();
            }


            private sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.Repair>
            {
                /// <summary>
                /// Offered only while the machine is broken.
                /// </summary>
                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.Repairable.Broken;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        /// <summary>
        /// Shows the table as notification text: a header, a rule line, and one name-and-score row
        /// per entry.
        /// </summary>
        private sealed class ViewHighScores : ImmediateInteraction<Sim, PinballMachineDecades>
        {
            protected override bool Run()
            {
                string betterLooking = string.Empty;
                string numSpaces;

                betterLooking += Localization.LocalizeString(sLocalizationKey + "/ViewHighScores:Player", new object[] { }) + 
                                 "       " + Localization.LocalizeString(sLocalizationKey + "/ViewHighScores:Score", new object[] { }) + "\n";
                betterLooking += "------------------------------\n";
                foreach (Pair<string, int> pair in Target.mHighScores)
                {
                    // Names are padded to 20 characters so the scores line up; a 12-character name
                    // gets 8 spaces, and a name of 20 or more characters still gets one.
                    int numSpacesUnformatted = 20 - pair.First.Length;
                    
                    numSpaces = new string(' ', (numSpacesUnformatted) > 0 ? numSpacesUnformatted : 1);

                    betterLooking += pair.First + numSpaces + pair.Second + "\n";
                }

                Actor.ShowTNSIfSelectable(betterLooking, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Target.ObjectId);

                return true;
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.ViewHighScores>
            {
                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString( a.IsFemale, sLocalizationKey + "/Play:PinballMachineBrokenGreyedOutTooltip", new object[] { a }));
                        return false; 
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PinballMachineDecades target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(sLocalizationKey + "/ViewHighScores:InteractionName", new object[] { } );
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }



        /// <summary>
        /// Lets a sim with the checked trait spend a timed stage tampering with the machine; after
        /// a completed loop it breaks the machine with chance kChanceToSucceed, and otherwise
        /// reports failure.
        /// </summary>
        private sealed class SabotagePinballMachine : Interaction<Sim, PinballMachineDecades>
        {
            [Tunable]
            [TunableComment("Range:  Sim minutes.  Description:  How long it takes a Sim to sabotage a massage chair.")]
            static float kInteractionTime = 30.0f;
            [Tunable]
            [TunableComment("Range:  Float under 1.0f.  Description:  Chance of a Sim to break the massage chairwhen sabotaging it.")]
            static float kChanceToSucceed = 0.25f;

            public override void ConfigureInteraction()
            {
                // The single TimedStage of kInteractionTime is started by StartStages in Run.
                Stage timed = new TimedStage(this.GetInteractionName(), kInteractionTime, false, true, true);
                Stages = new List<Stage>(new Stage[] { timed });
            }

            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, (Slot)824351308U))
                {
                    return false;
                }

                // Checked after routing: if the machine broke or came into use in the meantime,
                // the attempt ends.
                if (Target.Repairable.Broken == true || Target.InUse == true)
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                StartStages();

                EnterStateMachine("pinballmachinedecades_store", "Enter", "x", "pinballMachine");
                AnimateSim("Repair");

                bool success = base.DoLoop(ExitReason.Default);

                AnimateSim("Exit");

                // A cancelled loop never breaks the machine; with the default 0.25, about one in
                // four completed attempts succeeds.
                if (success && RandomUtil.RandomChance01(kChanceToSucceed))
                {
                    Target.Repairable.BreakObject(Actor, true);
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, sLocalizationKey + "/Sabotage:SabotageSuccess", new object[] { }), 
                                              StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    Actor.BuffManager.AddElement((BuffNames)13069727843788387648u, (Origin)13069727843814172448u);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, sLocalizationKey + "/Sabotage:SabotageFail", new object[] { Actor}), 
                                              StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }

                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }


            /// <summary>
            /// Offered only on a working machine and only to sims with the checked trait; it also
            /// supplies a trait shortcut name.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PinballMachineDecades, PinballMachineDecades.SabotagePinballMachine>, IProvidesTraitShortcutName
            {
                override protected string GetInteractionName(Sim actor, PinballMachineDecades target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, sLocalizationKey + "/Sabotage:InteractionName", new object[] {} );
                }

                public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return PinballMachineDecades.LocalizeString(actor.IsFemale, "TraitInteractionName", new object[0 ]);
                }

                protected override bool Test(Sim a, PinballMachineDecades target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken == true)
                    {
                        return false;
                    }

                    if (a.HasTrait((TraitNames)344525470744996304UL) == false)
                    {
                        return false;
                    }

                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }



        #endregion
        #region Import / Export / Export Helpers
        /// <summary>
        /// Layout: an int version 0, an int entry count, then each name string followed by its int
        /// score. A null list writes nothing and still reports success.
        /// </summary>
        private class PinballMachinePropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(List<Pair<string, int>> data)
            {
                if (data == null) { return true; }

                int version = 0;
                mStream.Write(version);

                int highScoreCount = data.Count;
                mStream.Write(highScoreCount);
                foreach (Pair<string, int> high in data)
                {
                    mStream.Write(high.First);
                    mStream.Write(high.Second);
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the layout the writer produces. data is always a new list, left empty and returned
        /// with false when there is no stream or the version is above 0.
        /// </summary>
        private class PinballMachinePropertyStreamReader : PropertyStreamReader
        {
            public bool Import(out List<Pair<string, int>> data)
            {
                data = new List<Pair<string, int>>();
                if (mStream == null) { return false; }

                int version = mStream.ReadInt32();
                // Version 0 is the only layout understood; any later version is rejected before
                // anything else is read.
                if (version > 0) { return false; }

                int highScoreCount = mStream.ReadInt32();
                for (int i = 0; i < highScoreCount; ++i)
                {
                    string newName = mStream.ReadString();
                    int newScore = mStream.ReadInt32();

                    data.Add(new Pair<string, int>(newName, newScore));
                }

                return true;
            }
        }
        #endregion
    }
}
