/*
 * Implements a store basketball hoop as an athletic object, offering solo shooting and dunking
 * workouts, a coached-training pair of interactions, a timed two-Sim contest and debug overrides
 * of shot outcomes. Solo play goes through the overrides here: they enter the animation state
 * machine, create a ball prop and roll each shot with ShouldMakeBasket. Each shot updates the
 * hoop-wide mScoreStreak and moves the Sim to another entry slot. ChallengePlayer queues two
 * linked PlayTogether instances, which handshake through each other's mRaceReady flag and then
 * alternate turns through mMyTurn until a timed stage ends, when mScore is compared with
 * mOpponentScore. Both paths share the trail and backboard-break effects, which are driven by
 * animation script events, and the streak-based on-fire buff. QueueUpTrainSimBB queues a hoop use
 * for the trainee and a TrainSimBB for the trainer, which waits for that trainee and raises its
 * skill and body-shape gain while training lasts.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public partial class BBallHoop : AthleticGameObject
    {
        /// <summary>
        /// Outcome override that ShouldMakeBasket reads before anything else. Random leaves shots
        /// to the skill-based odds, while the other two values force every shot on this hoop to
        /// miss or to score.
        /// </summary>
        public enum ForcedShotStyle
        {
            Random,
            AlwaysMiss,
            AlwaysScore
        }

        #region Constant
        /// <summary>
        /// Passed to AddMuscleDelta by StartFitness when the workout is a dunk session.
        /// </summary>
        [Tunable]
            [TunableComment("Range: Positive floats.  " +
                        "Description:  The time in Sim days it takes a Sim to reach full muscular shape from the fully non-muscular shape.")]
        private static float kDaysToReachMuscularShape = 0.75f;
        /// <summary>
        /// Passed to AddCardioDelta by StartFitness for every workout that is not a dunk session,
        /// free throws included.
        /// </summary>
        [TunableComment("Range: Positive floats.  " +
                  "Description:  The time in Sim days it takes a Sim to reach full cardio shape from the fully fat shape.")]
        private static float kDaysToReachCardioShape = 1f;
        /// <summary>
        /// Buff IDs cast to BuffNames where they are added: OnFire comes from a run of made shots,
        /// King from winning a contest, and RimWrecker from a broken backboard.
        /// </summary>
        public const ulong kGuidBBHoop_OnFire = 11132721365296021538UL;
        public const ulong kGuidBBHoop_King = 11132721365296021539UL;
        public const ulong kGuidBBHoop_RimWrecker = 11132721365296021540UL;
        /// <summary>
        /// Script event IDs raised by the hoop animations. Both OnAnimationEvent handlers match on
        /// them to start or stop the ball trail and the backboard break.
        /// </summary>
        private const uint kTrailVFXStart = 900u;
        private const uint kTrailVFXEnd = 901u;
        private const uint kBackboardVFXStart = 902u;
        private const uint kBackboardVFXEnd = 903u;
        /// <summary>
        /// Drops the first six characters of the namespace and turns dots into slashes, so
        /// Sims3.Store.Objects becomes Store/Objects and the prefix is Store/Objects/BBallHoop.
        /// LocalizeString puts this prefix before every string name.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(BBallHoop).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(BBallHoop).Name;
        /// <summary>
        /// Compared with the Energy motive when the state machine is set up and again on every
        /// loop. At -50 or below the fatigued animation parameter is true, and at -49 it is false.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Motive values.  Description: Fatigue level at which a Sim will start playing fatigued workout animations.")]
        private static float kFatiguedAnimationMotiveValue = -50f;
        /// <summary>
        /// Upper bound for the contest start wait. RaceWaitDelegate ends the wait once the loop
        /// lifetime reaches this value, even if the partner never signalled that it was ready.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait for another player")]
        private static float kMaxTimeWaitForRace = 60f;

        /// <summary>
        /// Length of the TimedStage that PlayTogether builds. The turn loop stops when that stage
        /// completes, and winner and loser are decided only in that case.
        /// </summary>
        [Tunable]
        [TunableComment("Length of game in sim minutes")]
        private static float kGameLengthInMinutes = 30f;
        /// <summary>
        /// Indexed by skill level in ShouldMakeBasket and passed as a percent chance to
        /// RandomUtil.RandomChance. For example, level 4 scores 35 percent of the time, and every
        /// level from 11 upward uses the last entry, 70.
        /// </summary>
        [Tunable]
        [TunableComment("Odds of making baskets at various skill levels")]
        private static float[] kBasketOdds = { 15.0f, 20.0f, 25.0f, 30.0f, 35.0f, 40.0f, 45.0f, 50.0f, 55.0f, 60.0f, 65.0f, 70.0f};

        /// <summary>
        /// Liking added when a contest runs to time. Only the lead player applies it, so the pair's
        /// relationship moves once per game.
        /// </summary>
        [Tunable]
        [TunableComment("Relationship bump to give for taking a shot.")]
        private static float kChallengeGameRelationshipBoost = 2f;

        /// <summary>
        /// Float compared against integer streak counters. The third made shot in a row (3 &gt;= 3)
        /// grants the on-fire buff and allows the ball trail to start.
        /// </summary>
        [Tunable]
        [TunableComment("Number of shots to make in a row to get on fire buff")]
        private static float kStreakLengthToGetOnFire = 3f;

        /// <summary>
        /// Chance rolled on each backboard animation event. On a hit the backboard geometry is
        /// removed, the break effect plays and the RimWrecker buff is given.
        /// </summary>
        [Tunable]
        [TunableComment("Odds of backboard breaking per shot")]
        private static float kBackboardBreakChance = 5f;
        #endregion
        #region Attributes
        /// <summary>
        /// Tuning block exposed to the base class through AthleticTuning. Its
        /// fatigue-delay-per-level value feeds both fatigue formulas here, and its pumped level
        /// feeds AddPumped.
        /// </summary>
        [Tunable]
        private static AthleticGameObject.Tuning kAthleticTuning = new AthleticGameObject.Tuning();
        public override AthleticGameObject.Tuning AthleticTuning => BBallHoop.kAthleticTuning;
        #endregion
        /// <summary>
        /// Entry slot the workout Sim last reached. It is recorded only after a successful route.
        /// </summary>
        private Slot mOldSlot;
        /// <summary>
        /// Ball prop of the solo workout state machine. The trail effect attaches to it, and
        /// RequestWorkOutExit destroys it.
        /// </summary>
        private ObjectGuid mBallGuid;

        #region Overrides

        public override void OnCreation()
        {
            base.OnCreation();
            // Starts with the intact backboard. BackboardVFXStart switches the hoop to
            // noBackboard, and BackboardVFXEnd switches it back to this state.
            SetGeometryState("default");
        }


        /// <summary>
        /// Registers the player-facing interactions: solo dunk and shoot, the training pair,
        /// freak-out and both contest types. The ForceShot variants are added through
        /// AddDebugInteractions instead.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(UseHoops.DunkDefinition);
            AddInteraction(UseHoops.ShootDefinition);

            AddInteraction(TrainSimBB.Singleton);
            AddInteraction(QueueUpTrainSimBB.Singleton);

            AddInteraction(Sim.FreakOutAtObject.Singleton);

            AddInteraction(ChallengePlayer.SingletonFreethrow);
            AddInteraction(ChallengePlayer.SingletonDunk);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            // The three shot overrides are listed ahead of the base class's debug entries.
            debugInteractions.Add(ForceShot.SingletonRandom);
            debugInteractions.Add(ForceShot.SingletonAlwaysMiss);
            debugInteractions.Add(ForceShot.SingletonAlwaysScore);            
            base.AddDebugInteractions(debugInteractions);
        }

        /// <summary>
        /// Tooltip shown when UseHoops is greyed out because the Sim already has the Tired buff.
        /// </summary>
        protected override string GreyedInteractionName(Sim actor)
        {
            return LocalizeString(actor.IsFemale, "Fatigued", actor);
        }
        #endregion

        #region Path Utility Routines
        /// <summary>
        /// Name of the jazz state machine and of the actor the hoop is bound to inside it.
        /// EnterStateMachineAndInitParameters uses both.
        /// </summary>
        protected override string StateMachineName => "bball_hoop_store";
        protected override string StateMachineTargetName => "basketballHoop";
        #endregion

        #region Fitness Targeting
        #region Generic
        /// <summary>
        /// Joins the prefix and the name with a colon, so the name Fatigued looks up
        /// Store/Objects/BBallHoop:Fatigued.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        // Summary:
        //     Determines if this is a strength exercise or cardio exercise:
        public override bool Strength => false;

        #endregion
        #region Skill Name, Dunking Or Shooting
        /// <summary>
        /// Both workout styles map to the same WorkOut jazz state. The dunk or shoot choice is made
        /// later, when a shot requests DunkScore, DunkMiss, ShootScore or ShootMiss.
        /// </summary>
        protected override string JazzStateName(Sim actor, InteractionDefinition definition)
        {
            return "WorkOut";
        }

        /// <summary>
        /// Menu label for the dunk variant. Sims with the Daredevil trait get a different string.
        /// </summary>
        protected override string GetWorkoutStrengthName(Sim actor)
        {
            if (actor.HasTrait(TraitNames.Daredevil))
               return LocalizeString(actor.IsFemale, "DaredevilDunkingName");
            else
                return LocalizeString(actor.IsFemale, "PracticeDunking");
        }

        /// <summary>
        /// Menu label for the free-throw variant, the same for every Sim.
        /// </summary>
        protected override string GetWorkoutCardioName(Sim actor)
        {
            return LocalizeString(actor.IsFemale, "PracticeShooting");
        }
        #endregion

        #region Slot Manipulation

        /// <summary>
        /// Routes to any of the nine entry slots and remembers the slot reached in mOldSlot. No
        /// workout jig is made, so workoutJig stays null on both return paths.
        /// </summary>
        protected override bool SimRouteToAthleticObject(Sim actor, out IGameObject workoutJig)
        {
           workoutJig = null;
           int slotUsed = 0;
           if (!actor.RouteToSlotListAndCheckInUse(this, RouteEnterSlots, out slotUsed))
           {
                return false;
           }
            // slotUsed is an index into RouteEnterSlots, which is why the slot is read back from
            // that same array.
            mOldSlot = RouteEnterSlots[slotUsed];
           return true;
        }

        /// <summary>
        /// Moves the Sim to a new shooting spot after each shot. FindOpenSlot reshuffles on every
        /// call, so each of the three attempts may target a different slot. If all three routes
        /// fail, the method returns false and mOldSlot keeps its previous value.
        /// </summary>
        protected bool SimRouteToDifferentSlot(Sim actor)
        {
            Slot newSlot = FindOpenSlot(RouteEnterSlots, actor);
            if (!actor.RouteToSlot(this, newSlot))
            {
                newSlot = FindOpenSlot(RouteEnterSlots, actor);
                if (!actor.RouteToSlot(this, newSlot))
                {
                    newSlot = FindOpenSlot(RouteEnterSlots, actor);
                    if (!actor.RouteToSlot(this, newSlot))
                    {
                        return false;
                    }
                }
            }
            mOldSlot = newSlot;
            return true;
        }

        protected override StateMachineClient EnterStateMachineAndInitParameters(Sim actor, bool needClothingChange)
        {
            // The spin outfit change happens before the state machine is acquired.
            // IsCurrentOutfitAthletic is then set to the inverse of needClothingChange.
            if (needClothingChange)
            {
                actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWorkOut);
            }
            StateMachineClient statemachineClient = StateMachineClient.Acquire(actor, StateMachineName, AnimationPriority.kAPIdleHigh);
            statemachineClient.SetActor("x", actor);
            statemachineClient.SetActor(StateMachineTargetName, this);
            // SimEnter is entered before the parameters are set. The skill and fatigued values set
            // here are only starting values, because WorkOutLoopParameters refreshes them on every
            // loop.
            statemachineClient.EnterState("x", "SimEnter");
            statemachineClient.SetParameter("IsCurrentOutfitAthletic", !needClothingChange);
            statemachineClient.SetParameter("skill", actor.SkillManager.GetSkillLevelParameterForJazzGraph(SkillNames.Athletic));
            // With kFatiguedAnimationMotiveValue at -50, an Energy value of -50 selects the
            // fatigued animations and a value of -49 does not.
            statemachineClient.SetParameter("fatigued", actor.Motives.GetValue(CommodityKind.Energy) <= kFatiguedAnimationMotiveValue);
            
            // The ball is created off-world and bound as the basketball prop, and the state
            // machine places it. Its guid is kept so the trail can attach to it and the exit can
            // destroy it.
            mBallGuid = GlobalFunctions.CreateProp("basketballHoopBall", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            statemachineClient.SetPropActor("basketball", mBallGuid);

            return statemachineClient;
        }

        /// <summary>
        /// Queues the WorkOut state and then SimExit, and removes the ball. The ball is made
        /// invisible and unparented before Destroy.
        /// </summary>
        protected override void RequestWorkOutExit(StateMachineClient smc)
        {
            smc.RequestState("x", "WorkOut");
            smc.RequestState("x", "SimExit");
            GameObject ball = GameObject.GetObject(mBallGuid);
            if (ball != null)
            {
                ball.SetOpacity(0f, 0f);
                ball.UnParent();
                ball.Destroy();
                
            }
            
        }
        /// <summary>
        /// Called once per loop, so the animations follow skill gains and energy drain during a
        /// long session.
        /// </summary>
        protected override void WorkOutLoopParameters(StateMachineClient smc, Sim actor)
        {
            smc.SetParameter("skill", actor.SkillManager.GetSkillLevelParameterForJazzGraph(SkillNames.Athletic));
            smc.SetParameter("fatigued", actor.Motives.GetValue(CommodityKind.Energy) <= kFatiguedAnimationMotiveValue);
        }
        #endregion

        #region Animation
        /// <summary>
        /// Entry point from WorkOutLoop. It skips the shot when no state machine exists.
        /// </summary>
        protected void DoWorkoutAnimation(StateMachineClient currentStateMachine, InteractionInstance ii)
        {
            if (currentStateMachine != null)
            {
                WorkoutAnimationWithoutIdle(currentStateMachine, ii);
            }
        }

        /// <summary>
        /// Plays one shot. It registers the four effect handlers, rolls ShouldMakeBasket, updates
        /// the hoop's mScoreStreak and then routes the Sim to another slot. The handlers are added
        /// as one-shot handlers again before every shot.
        /// </summary>
        private void WorkoutAnimationWithoutIdle(StateMachineClient currentStateMachine, InteractionInstance ii)
        {
            if (currentStateMachine != null)
            {
                // d is null for any definition other than UseHoops.Definition. In that case the
                // dunk check fails and the shot takes the shooting branch.
                UseHoops.Definition d = ii.InteractionDefinition as UseHoops.Definition;
                currentStateMachine.AddOneShotScriptEventHandler(kTrailVFXStart, new SacsEventHandler(OnAnimationEvent));
                currentStateMachine.AddOneShotScriptEventHandler(kTrailVFXEnd, new SacsEventHandler(OnAnimationEvent));

                currentStateMachine.AddOneShotScriptEventHandler(kBackboardVFXStart, new SacsEventHandler(OnAnimationEvent));
                currentStateMachine.AddOneShotScriptEventHandler(kBackboardVFXEnd, new SacsEventHandler(OnAnimationEvent));

                currentStateMachine.RequestState("x", "WorkOut");
                if (d != null && d.mStyle == UseHoops.BBall_Style.Dunk)
                {
                    // A made dunk adds to the hoop's streak and a miss clears it. Only the
                    // shooting branch below adds or removes the on-fire buff, but the trail
                    // handler reads this same streak for dunks too.
                    if (ShouldMakeBasket(ii.InstanceActor))
                    {
                        currentStateMachine.RequestState("x", "DunkScore");
                        mScoreStreak++;
                    }
                    else
                    {
                        currentStateMachine.RequestState("x", "DunkMiss");
                        mScoreStreak = 0;
                    }
                    currentStateMachine.SetParameter("PullBallOut", true);
                }
                else
                {
                    if (ShouldMakeBasket(ii.InstanceActor))
                    {
                        currentStateMachine.RequestState("x", "ShootScore");

                        mScoreStreak++;
                    }
                    else
                    {
                        currentStateMachine.RequestState("x", "ShootMiss");
                        mScoreStreak = 0;
                    }

                    // The streak is stored on the hoop, so every Sim shooting here adds to one
                    // counter. At three or more makes the buff is added paused after each shot,
                    // and the first miss (streak 0) removes it.
                    if (mScoreStreak >= kStreakLengthToGetOnFire)
                    {
                        ii.InstanceActor.BuffManager.AddElementPaused(unchecked((BuffNames)kGuidBBHoop_OnFire), Origin.None);
                    }
                    else if (mScoreStreak == 0)
                    {
                        ii.InstanceActor.BuffManager.RemoveElement(kGuidBBHoop_OnFire);
                    }
                }
                // For free throws, the Sim picks up the ball in the Carry state while it reroutes
                // to the next slot. It keeps holding the ball after the carry ends.
                BBallHoopBall ball = GameObject.GetObject(mBallGuid) as BBallHoopBall;
                if (ball != null && d.mStyle == UseHoops.BBall_Style.Freethrow)
                {
                    currentStateMachine.RequestState("x", "WorkOut");
                    currentStateMachine.RequestState("x", "Carry");
                    CarrySystem.EnterWhileHolding(ii.InstanceActor, ball);
                }
                // The result is not checked. mOldSlot changes only when one of the three route
                // attempts succeeds.
                SimRouteToDifferentSlot(ii.InstanceActor);
                if (ball != null && d.mStyle == UseHoops.BBall_Style.Freethrow)
                    CarrySystem.ExitAndKeepHolding(ii.InstanceActor);
                    
                
            }
            
        }

        /// <summary>
        /// Handles the four script events for solo play. The trail starts only when the hoop's
        /// streak is three or more. The backboard break is a kBackboardBreakChance roll on each
        /// start event, and RimWrecker goes to the user only when exactly one Sim is using the
        /// hoop.
        /// </summary>
        private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            if (evt.EventId == kTrailVFXStart)
            {
                if (mScoreStreak >= kStreakLengthToGetOnFire)
                {
                    TrailVFXStart(mBallGuid);
                }
            }
            else if (evt.EventId == kTrailVFXEnd)
            {
                TrailVFXEnd();
            }
            else if (evt.EventId == kBackboardVFXStart)
            {
                if (RandomUtil.RandomChance(kBackboardBreakChance))
                {
                    BackboardVFXStart();
                    if (ActorsUsingMe.Count == 1)
                    {
                        ActorsUsingMe[0].BuffManager.AddElement(unchecked((BuffNames)kGuidBBHoop_RimWrecker), Origin.None);
                    }
                }
            }
            else if (evt.EventId == kBackboardVFXEnd)
            {
                BackboardVFXEnd();
            }
        }
#endregion


        #region Workout
        /// <summary>
        /// Divisor in WorkOutLoop. A value of 1 gives one shot animation per unit of loop lifetime.
        /// </summary>
        protected override float SwitchAnimationLoopTime()
        {
            return 1f;
        }
        #endregion
        #region Stages
        /// <summary>
        /// Returns no fatigue stage for holders of BodyBuilder or FitnessNut, so their stage list
        /// shows CollectingData instead. Otherwise the energy drain is scaled by 1 minus the
        /// per-level delay times skill level, floored at 0, and then by the Athletic trait
        /// multiplier. For example, a delay of 0.1 per level at level 4 gives 0.6.
        /// </summary>
        protected override Stage ConfigureFatigueStage(Sim actor, Sims3.Gameplay.Skills.Athletic athleticSkill, AthleticGameObject target, InteractionInstance inst)
        {

            if (athleticSkill != null)
            {
                if (athleticSkill.IsBodyBuilder() || athleticSkill.IsFitnessNut())
                {
                    return null;
                }
            }
            float num = 1f;
            num = 1f - target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * athleticSkill.SkillLevel;
            if (num <= 0f)
            {
                num = 0f;
            }
            if (actor.TraitManager.HasElement(TraitNames.Athletic))
            {
                num *= Sims3.Gameplay.TuningValues.TraitTuning.AthleticTraitSimFatigueMultiplier;
            }
            // Expected energy rate passed to the BuffStage, which tracks progress toward the Tired
            // buff.
            float low = inst.GetCommodityUpdate(CommodityKind.Energy) * num;
            return new BuffStage(WorkOut.GetFatigueStageName(actor.IsFemale), CommodityKind.Energy, BuffNames.Tired, DeltaStage.Direction.Decrease, true, actor, low, true, true);
        }
        #endregion
        #endregion
        #region Interactions
        public partial class UseHoops : Interaction<Sim, BBallHoop>
        {
            /// <summary>
            /// Shared definitions for the two workout styles. The parameterless Definition
            /// constructor leaves the style at Dunk.
            /// </summary>
            public static readonly InteractionDefinition ShootDefinition = new Definition(BBall_Style.Freethrow);
            public static readonly InteractionDefinition DunkDefinition = new Definition(BBall_Style.Dunk);
            public enum BBall_Style
            {
                Freethrow = 0,
                Dunk
            }
            public class Definition : InteractionDefinition<Sim, BBallHoop, UseHoops>, IWakesLightSleeper, ICardioInteractionDefinition, IStrengthInteractionDefinition
            {
                public BBall_Style mStyle = BBall_Style.Dunk;
                public Definition() { }
                public Definition(BBall_Style style)
                {
                    mStyle = style;
                }

                /// <summary>
                /// The check order decides which tooltip appears. Paparazzi and young dunkers are
                /// hidden outright, Tired is checked before CouchPotato, and a CouchPotato Sim is
                /// greyed out until its mood reaches TraitTuning.CouchPotatoMoodForWorkOut.
                /// </summary>
                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }
                    // Dunking is blocked for children and younger, while free throws stay
                    // available to them.
                    if (mStyle == BBall_Style.Dunk && a.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }
                    if (a.BuffManager.HasElement(BuffNames.Tired))
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return target.GreyedInteractionName(a);
                        };
                        return false;
                    }
                    else if (a.TraitManager.HasElement(TraitNames.CouchPotato) && a.MoodManager.MoodValue < TraitTuning.CouchPotatoMoodForWorkOut)
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return LocalizeString(a.IsFemale, "CouchPotatoTraitGreyedTooltip", a);
                        };
                        return false;
                    }
                    return target.ObjectSpecificTestConditions(a, isAutonomous);
                }

                /// <summary>
                /// The dunk label comes from GetWorkoutStrengthName and the free-throw label from
                /// GetWorkoutCardioName.
                /// </summary>
                protected override string GetInteractionName(Sim actor, BBallHoop target, InteractionObjectPair iop)
                {
                    if (mStyle == BBall_Style.Dunk)
                        return target.GetWorkoutStrengthName(actor);
                    else
                        return target.GetWorkoutCardioName(actor);
                }
            }
            
            /// <summary>
            /// mPumpedAlarm is removed in Cleanup. mStagesAlarm is the repeating stage refresh set
            /// in ConfigureInteraction, which CalculateAthleticStages removes once the interaction
            /// ends.
            /// </summary>
            private AlarmHandle mPumpedAlarm;
            private AlarmHandle mStagesAlarm;
            private Stage mFatigueStage;
            private SkillStage mSkillStage;
            private Sims3.Gameplay.Skills.Athletic mAthleticSkill;
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            private IGameObject mWorkoutJig;
            /// <summary>
            /// Ticks of zero means no workout time is pending. Cleanup uses this to decide whether
            /// WorkoutFinished still has time to credit.
            /// </summary>
            private DateAndTime mWorkoutStartTime;
            /// <summary>
            /// Number of shot animations already played. WorkOutLoop compares it against the loop
            /// lifetime.
            /// </summary>
            private int mAnimLoopCounter;
            public static string GetFatigueStageName(bool isFemale)
            {
                // Uses the shared athletic workout string rather than a key under this hoop's
                // prefix.
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/WorkOut:WorkOutFatigueStage", new object[0]);
            }
            public Stage FatigueStage => mFatigueStage;
            public Stage SkillStage => mSkillStage;

            /// <summary>
            /// Hygiene callbacks handed to SetTones, so a tone can stop and restart hygiene decay
            /// during this interaction.
            /// </summary>
            protected void HygienePauseFunction()
            {
                DisableMotiveDelta(CommodityKind.Hygiene);
            }

            protected void HygieneResumeFunction()
            {
                EnableMotiveDelta(CommodityKind.Hygiene);
            }

            /// <summary>
            /// Pumped is added paused only when the Sim's Athletic level reaches the tuned
            /// threshold. Cleanup unpauses it after a standard entry.
            /// </summary>
            protected void AddPumped()
            {
                if (mAthleticSkill.SkillLevel >= Target.AthleticTuning.AthleticLevelToAddPumped)
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Pumped, Origin.FromWorkout);
                }
            }

            /// <summary>
            /// Repeating alarm callback. Once the Sim is gone or this interaction has left its
            /// queue, it removes its own alarm instead of redrawing the stages.
            /// </summary>
            protected void CalculateAthleticStages()
            {
                if (Actor == null || Actor.HasBeenDestroyed || Actor.InteractionQueue == null || !Actor.InteractionQueue.HasInteraction(this))
                {
                    Target.RemoveAlarm(mStagesAlarm);
                    return;
                }
                DisplayAthleticStages();
            }

            /// <summary>
            /// Rebuilds the progress-bar stages. The fatigue rate is the energy update times
            /// GetFatigueMultiplier, multiplied under the good-pacing tone or raised by a fixed
            /// delta under the quick-burst tone. The stage is reset only when that rate differs
            /// from its current one.
            /// </summary>
            protected void DisplayAthleticStages()
            {
                // The active stage is remembered so it can be restored if it is still in the
                // rebuilt list.
                Stage currentStage = ActiveStage;
                if (mSkillStage != null)
                {
                    mSkillStage.UpdateTimeOfCompletion(mSkillStage.ExpectedRateOfChange, Actor);
                }
                if (mFatigueStage != null)
                {
                    float expectedRateOfChange = (this.GetCommodityUpdate(CommodityKind.Energy) * this.GetFatigueMultiplier());
                    if (this.CurrentTone is Athletic.GoodPacingTone)
                    {
                        expectedRateOfChange *= Athletic.GoodPacingFatigueMultiplier;
                    }
                    else if (this.CurrentTone is Athletic.QuickBurstTone)
                    {
                        expectedRateOfChange += Athletic.QuickBurstFatigueDelta;
                    }
                    if (expectedRateOfChange != (mFatigueStage as Sims3.Gameplay.Interactions.BuffStage).ExpectedRateOfChange)
                    {
                        mFatigueStage.ResetEstimatedRateOfChange(expectedRateOfChange, Actor);
                    }
                }
                List<Stage> list;
                if (mFatigueStage != null)
                {
                    list = new List<Stage>(new Stage[]
					{
						mFatigueStage
					});
                    // With a fatigue stage, the skill stage is shown only when the Sim is below
                    // max level and would level up before tiring. For example, 20 minutes to level
                    // up against 45 to exhaustion shows both stages, while 60 against 45 shows
                    // fatigue only.
                    if (mAthleticSkill.SkillLevel < mAthleticSkill.NonPersistableData.MaxSkillLevel && mSkillStage != null && ((Stage)mSkillStage).TimeRemaining(this) < mFatigueStage.TimeRemaining(this))
                    {
                        list.Add(mSkillStage);
                    }
                }
                else
                {
                    // Without a fatigue stage (vampires, body builders and fitness nuts), an
                    // indefinite CollectingData stage stands in. The skill stage is added whenever
                    // the Sim is below max level and has one.
                    list = new List<Stage>(new Stage[]
					{
						new IndefiniteStage("CollectingData", true)
					});
                    if (mAthleticSkill.SkillLevel < mAthleticSkill.NonPersistableData.MaxSkillLevel && mSkillStage != null)
                    {
                        list.Add(mSkillStage);
                    }
                }
                Stages = list;
                if (list.Contains(currentStage))
                {
                    ActiveStage = currentStage;
                }
            }

            /// <summary>
            /// Setup order: tones, then skill creation, then the stages, then one immediate
            /// DisplayAthleticStages before the one-minute repeating alarm keeps them current. The
            /// alarm is marked NeverPersisted, so it is not saved.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Athletic.HygienePauseCallback hygienePauseCallback = HygienePauseFunction;
                Athletic.HygieneResumeCallback hygieneResumeCallback = HygieneResumeFunction;
                Target.SetTones(this, hygienePauseCallback, hygieneResumeCallback);
                // Creating the Athletic skill here gives the stage and fatigue code a skill object
                // to read. Children also get Shooting, which ShouldMakeBasket reads for them.
                if (mAthleticSkill == null)
                {
                    mAthleticSkill = (Actor.SkillManager.AddElement(SkillNames.Athletic) as Sims3.Gameplay.Skills.Athletic);
                    if (Actor.SimDescription.ChildOrBelow)
                    {
                        Actor.SkillManager.AddElement(SkillNames.Shooting);
                    }
                }
                // Only teens and older get a skill progress stage, so mSkillStage stays null for
                // children.
                if (Actor.SimDescription.TeenOrAbove)
                {
                    mSkillStage = new SkillStage(BBallHoop.LocalizeString(Actor.IsFemale, "SkillStage", new object[0]), SkillNames.Athletic, Actor, base.GetCommodityUpdate(CommodityKind.Athletic), true, true);
                }
                // Vampires get no fatigue stage, so they fall into the CollectingData layout.
                if (!Actor.SimDescription.IsVampire)
                {
                    mFatigueStage = Target.ConfigureFatigueStage(Actor, mAthleticSkill, Target, this);
                }
                DisplayAthleticStages();
                mStagesAlarm = Target.AddAlarmRepeating(1f, TimeUnit.Minutes, CalculateAthleticStages, 1f, TimeUnit.Minutes, "Work Out: Athletic Game Object", AlarmType.NeverPersisted);
            }
            public override string DefaultToneText
            {
                get
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Skills/Athletic:NeutralTone", new object[0]);
                }
            }
            public override string DefaultToneDescription
            {
                get
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Skills/Athletic:NeutralToneDescription", new object[0]);
                }
            }
            /// <summary>
            /// Per-tick workout body. A Tired buff requests exit with FatigueLimitReached. Shot
            /// animations are then paced by lifetime, loop parameters are refreshed, and events
            /// report working time plus dunking or shooting time, depending on the style.
            /// </summary>
            public void WorkOutLoop(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (Actor.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.Tired))
                {
                    Actor.AddExitReason(Sims3.Gameplay.Actors.ExitReason.FatigueLimitReached);
                }
                // Plays one shot when lifetime over the loop time exceeds the counter. With the
                // counter at 2, a lifetime of 2.3 plays the third shot; with the counter at 3, a
                // lifetime of 2.8 waits. The counter rises by at most one per tick.
                if (ld.mLifeTime / Target.SwitchAnimationLoopTime() > mAnimLoopCounter)
                {
                    mAnimLoopCounter++;
                    Target.DoWorkoutAnimation(mCurrentStateMachine, this);
                }
                Target.WorkOutLoopParameters(smc, Actor);
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kOncePerUpdateWorking, Actor, Target, ld.mDeltaTime));
                UseHoops.Definition d = base.InteractionDefinition as UseHoops.Definition;
                if (d.mStyle == UseHoops.BBall_Style.Dunk)
                    EventTracker.SendEvent(new TimePassedEvent(Sims3.Gameplay.EventSystem.EventTypeId.kBasketballDunking, Actor, Target, ld.mDeltaTime));

                if (d.mStyle == UseHoops.BBall_Style.Freethrow)
                    EventTracker.SendEvent(new TimePassedEvent(Sims3.Gameplay.EventSystem.EventTypeId.kBasketballShooting, Actor, Target, ld.mDeltaTime));

                
            }
            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                // ExerciseBort is excluded for both styles. The slam dream matching the current
                // style is excluded as well.
                excludedDreams.Add(DreamNames.ExerciseBort);
                UseHoops.Definition d = base.InteractionDefinition as UseHoops.Definition;
                if (d.mStyle == UseHoops.BBall_Style.Dunk)
                {
                    excludedDreams.Add(DreamNames.DunkSlamodity);
                }
                else if (d.mStyle == UseHoops.BBall_Style.Freethrow)
                {
                    excludedDreams.Add(DreamNames.ShootSlamodity);
                }
            }

            /// <summary>
            /// Uses the same formula as ConfigureFatigueStage but splits it by style: BodyBuilder
            /// zeroes fatigue only for dunks, and FitnessNut only for free throws. With no skill
            /// object it returns 1 and skips the Athletic trait multiplier.
            /// </summary>
            public float GetFatigueMultiplier()
            {
                float multiplier = 1f;
                if (mAthleticSkill == null)
                {
                    return multiplier;
                }
                UseHoops.Definition d = base.InteractionDefinition as UseHoops.Definition;
                if (d.mStyle == UseHoops.BBall_Style.Dunk)
                {
                    if (mAthleticSkill.IsBodyBuilder())
                    {
                        multiplier = 0f;
                    }
                    else
                    {
                        multiplier = 1f - this.Target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * mAthleticSkill.SkillLevel;
                        if(multiplier <= 0f)
                        {
                            multiplier = 0f;
                        }
                    }
                }
                else
                {
                    if (mAthleticSkill.IsFitnessNut())
                    {
                        multiplier = 0f;
                    }
                    else
                    {
                        multiplier = 1f - this.Target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * mAthleticSkill.SkillLevel;
                        if (multiplier <= 0f)
                        {
                            multiplier = 0f;
                        }
                    }
                }

                if (Actor.TraitManager.HasElement(TraitNames.Athletic))
                {
                    multiplier *= TraitTuning.AthleticTraitSimFatigueMultiplier;
                }
                return multiplier;
            }

            /// <summary>
            /// Credits the elapsed hours to StopFitness and to the time-spent event. Setting Ticks
            /// back to zero marks the time as credited, so Cleanup will not credit it again.
            /// </summary>
            private void WorkoutFinished()
            {
                float hoursPassed = SimClock.ElapsedTime(TimeUnit.Hours, mWorkoutStartTime);
                mWorkoutStartTime.Ticks = 0L;
                this.Target.StopFitness(this, hoursPassed);
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kTimeSpentDoingAthleticWork, this.Actor, this.Target, hoursPassed));
            }

            /// <summary>
            /// Teardown runs however the interaction ended. OnFire is unpaused and pending workout
            /// time is credited. Object and Sim restoration happen only when StandardEntry was
            /// called and the object or Sim still exists.
            /// </summary>
            public override void Cleanup()
            {
                Actor.BuffManager.UnpauseBuff(kGuidBBHoop_OnFire);
                if (mWorkoutStartTime.Ticks != 0L)
                {
                    WorkoutFinished();
                }
                if (Target != null && !Target.HasBeenDestroyed && base.StandardEntryCalled)
                {
                    Target.ObjectSpecificPostConditions(Actor);
                    Target.EndWorkoutSound(null, null);
                    Target.ObjectSpecificWorkOutCleanup(Actor);
                }
                AlarmManager.Global.RemoveAlarm(mPumpedAlarm);
                if (mWorkoutJig != null)
                {
                    mWorkoutJig.Destroy();
                    mWorkoutJig = null;
                }
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = null;
                }
                if (Actor != null && !Actor.HasBeenDestroyed && base.StandardEntryCalled)
                {
                    Actor.BuffManager.UnpauseBuff(BuffNames.Pumped);
                    Actor.SimRoutingComponent.EnableDynamicFootprint();
                    Actor.LookAtManager.EnableLookAts();
                }
                base.Cleanup();
            }
        }
        /// <summary>
        /// A trainer Sim stands at the hoop while another Sim uses it. For the duration, the
        /// trainee's Athletic skill gain and body-shape change are multiplied, and the pair's
        /// relationship rises over time.
        /// </summary>
        public class TrainSimBB : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Store.Objects.BBallHoop>
        {
            #region Tunables
            /// <summary>
            /// Applied as the multiplier minus one, so a value of 2 adds 1 to the trainee's skill
            /// gain modifier at the start of training and subtracts it at the end.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Positive floats.  " +
                        "Description:  When a Sim trains another Sim, the trained Sim's athletic skill rate increase will " +
                        "go up by the multiplier dictated by this tunable.")]
            static float kAthleticSkillMultiplierOfTrainedSim = 2f;
            
            /// <summary>
            /// Applied the same way to the trainee's shape delta multiplier: value minus one at the
            /// start of training and its negation at the end.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Positive floats.  " +
                        "Description:  When a Sim trains another Sim, the trained Sim's body shape rate change will " +
                        "go up by the multiplier dictated by this tunable.")]
            static float kBodyShapeMultiplierOfTrainedSim = 2f;

            /// <summary>
            /// Minimum trainer Athletic level, checked by the Tests of both TrainSimBB and
            /// QueueUpTrainSimBB.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Positive integers.  " +
                        "Description:  Athletic skill level at which this interaction is available to be used on other Sims.")]
            static int kAthleticSkillLevelGate = 6;
            public static int AthleticSkillLevelGate => kAthleticSkillLevelGate;
            /// <summary>
            /// Compared with the minutes elapsed since routing finished. After 60 minutes the
            /// trainer gives up with FatigueLimitReached.
            /// </summary>
            [Tunable]
            [TunableComment("Range: Positive integers.  " +
                        "Description:  Time in Sim minutes that the training Sim will stand around and wait (after routing) for the trainee Sim.")]
            static int kTimeToWaitForTrainee = 60;
            /// <summary>
            /// Read by TrainSimDelegate, which gives one liking bump of kRelationshipIncrease for
            /// every five whole units of loop lifetime.
            /// </summary>
            [Tunable]
            [TunableComment("Time between relationship increases.")]
            private static int kTimeBetweenRelationshipIncrease = 5;
            [Tunable]
            [TunableComment("Amount of relationship increase")]
            private static int kRelationshipIncrease = 1;
            #endregion
            #region Localization
            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/TrainSim";
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/TrainSim:" + name, parameters);
            }
            #endregion

            /// <summary>
            /// Inner and outer radius of the ring around the hoop that FindRouteForTrainer plans
            /// toward.
            /// </summary>
            private static readonly float kNearDistanceFromAthleticObject=1.25f;
            private static readonly float kFarDistanceFromAthleticObject=1.6f;

            /// <summary>
            /// Sim being trained. QueueUpTrainSimBB presets it; otherwise Run takes the hoop's
            /// other actor.
            /// </summary>
            public Sims3.Gameplay.Actors.Sim Trainee;
            protected class Definition : InteractionDefinition<Sim, BBallHoop, TrainSimBB>
            {
                /// <summary>
                /// Names the Sim currently using the hoop alongside the trainer, or shows an empty
                /// name when nobody else is there.
                /// </summary>
                protected override string GetInteractionName(Sim a, BBallHoop target, InteractionObjectPair interaction)
                {
                    Sim sim = target.OtherActor(a);
                    if (sim != null)
                    {
                        return LocalizeString(a.IsFemale, "InteractionName", new object[]
						{
							sim.SimDescription.FirstName
						});
                    }
                    return LocalizeString(a.IsFemale, "InteractionName", new object[]
					{
						""
					});
                }
                /// <summary>
                /// Available when the hoop can train (its Cardio flag) and the trainer meets the
                /// level gate. Another non-paparazzi Sim must also be on the hoop, either without
                /// the Athletic skill or below level 10.
                /// </summary>
                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }
                    if (target.CanObjectTrainSim() && a.SkillManager.GetSkillLevel(SkillNames.Athletic) >= TrainSimBB.kAthleticSkillLevelGate)
                    {
                        Sim sim = target.OtherActor(a);
                        if (sim != null && !RolePaparazzi.IsSimPaparazzi(sim) && (!sim.SkillManager.HasElement(SkillNames.Athletic) || sim.SkillManager.GetElement(SkillNames.Athletic).SkillLevel < 10))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Prefers the assigned trainee's name over whoever is using the hoop.
            /// </summary>
            public override string GetInteractionName()
            {
                if (Trainee != null)
                {
                    return LocalizeString(Actor.IsFemale, "InteractionName", new object[]
                    {
                        Trainee.SimDescription.FirstName
                    });
                }
                Sim sim = Target.OtherActor(Actor);
                if (sim != null)
                {
                    return LocalizeString(Actor.IsFemale, "InteractionName", new object[]
                    {
                        sim.SimDescription.FirstName
                    });
                }
                return LocalizeString(Actor.IsFemale, "InteractionName", new object[]
                {
                    ""
                });
            }

            /// <summary>
            /// Flow: route with two slot attempts, idle until the trainee is the hoop's other user,
            /// change outfit, apply the trainee's gain modifiers, loop, then undo them.
            /// </summary>
            protected override bool Run()
            {
                Sim TrainTarget = Target.OtherActor(Actor);
                if (Trainee == null)
                {
                    Trainee = TrainTarget;
                }

                Slot slot = Target.FindOpenSlot(Target.RouteEnterSlots, Actor);
                if (!Actor.RouteToSlot(Target, slot))
                {
                    slot = Target.FindOpenSlot(Target.RouteEnterSlots, Actor);
                    if (!Actor.RouteToSlot(Target, slot))
                    {
                        return false;
                    }
                }
                Actor.LookAtManager.SetInteractionLookAtThreshold(Target.AthleticTuning.kLookAtThresholdForTrain);
                bool stillWaiting = true;
                bool HasLooped = false;
                float WaitTimeOfTrainer = SimClock.ElapsedTime(TimeUnit.Minutes);
                Sim waitingPeer = null;
                // Each pass waits for an exit reason. The loop succeeds when the trainee becomes
                // the other actor. It gives up after kTimeToWaitForTrainee minutes, when there is
                // no trainee, or when the trainee is on another lot, flagging FatigueLimitReached.
                while (stillWaiting && !Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Default))
                {
                    if (!HasLooped)
                    {
                        // The idle animation is started once, on the first pass.
                        Actor.LoopIdle();
                        HasLooped = true;
                    }
                    waitingPeer = Target.OtherActor(Actor);
                    if (waitingPeer != null && waitingPeer == Trainee)
                    {
                        stillWaiting=false;
                    }
                    else if (SimClock.ElapsedTime(TimeUnit.Minutes) - WaitTimeOfTrainer > kTimeToWaitForTrainee||Trainee == null||Trainee.LotCurrent!=Actor.LotCurrent)
                    {
                        Actor.AddExitReason(ExitReason.FatigueLimitReached);
                        return false;
                    }
                }

                mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.GoingToWorkOut);
                mSwitchOutfitHelper.Start();
                mSwitchOutfitHelper.Wait(true);

                // Training goes ahead only if the trainee is in a UseHoops interaction once the
                // outfit change has finished.
                if (!(Trainee.CurrentInteraction is UseHoops))
                {
                    return false;
                }

                // waitingPeer is null when the wait loop ended through an exit reason before any
                // other actor was seen.
                if (waitingPeer == null)
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("TrainSim", "Enter", "x");
                SetParameter("IsCurrentOutfitAthletic", !mSwitchOutfitHelper.WillChange);
                mSwitchOutfitHelper.AddScriptEventHandler(this);
                // The modifiers are added before the loop and reversed right after it by the same
                // amounts. With both tunables at 2, the trainee gets +1 on each during training
                // and returns to its prior values afterwards.
                waitingPeer.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, BBallHoop.TrainSimBB.kAthleticSkillMultiplierOfTrainedSim - 1f);
                waitingPeer.SimDescription.UpdateShapeDeltaMultiplier(kBodyShapeMultiplierOfTrainedSim - 1f);

                AnimateSim("TrainSim");
                BeginCommodityUpdates();
                bool succeed = DoLoop(ExitReason.Default, new InsideLoopFunction(TrainSimDelegate), mCurrentStateMachine);
                waitingPeer.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, BBallHoop.TrainSimBB.kAthleticSkillMultiplierOfTrainedSim - 1f);
                waitingPeer.SimDescription.UpdateShapeDeltaMultiplier(-(kBodyShapeMultiplierOfTrainedSim - 1f));
                AnimateSim("Exit");
                EndCommodityUpdates(succeed);
                StandardExit();
                return succeed;
            }
            /// <summary>
            /// Stops training once the trainee leaves UseHoops. Lifetime is truncated to whole
            /// units: at lifetime 12, 12 / 5 = 2 exceeds one earlier bump, so a second bump is
            /// given. The counter rises by one per tick, so missed steps are caught up one at a
            /// time.
            /// </summary>
            private void TrainSimDelegate(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (!(Trainee.CurrentInteraction is UseHoops))
                {
                    Actor.AddExitReason(ExitReason.FatigueLimitReached);
                }
                EventTracker.SendEvent(new TimePassedEvent(Sims3.Gameplay.EventSystem.EventTypeId.kOncePerUpdateInSocialInteractionWorld, Actor, Target.OtherActor(Actor), loopData.mDeltaTime));
                int currentLifeTime = (int)loopData.mLifeTime;
                if ((currentLifeTime / kTimeBetweenRelationshipIncrease) > mRelationshipIncreases)
                {
                    mRelationshipIncreases++;
                    if (Trainee != null)
                    {
                        // The relationship is created if missing. Both long-term liking and the
                        // short-term relationship score move by the same amount.
                        Relationship rel = Relationship.Get(Actor, Trainee, true);
                        rel.LTR.UpdateLiking(kRelationshipIncrease);
                        rel.UpdateSTCFromOutsideConversation(Actor, Trainee, CommodityTypes.RelationshipScore, kRelationshipIncrease);
                    }
                }
            }
            /// <summary>
            /// Count of relationship bumps already given, starting at zero for each instance.
            /// </summary>
            int mRelationshipIncreases=0;
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Disposes the outfit helper that Run created.
            /// </summary>
            public override void Cleanup()
            {
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = null;
                }
                base.Cleanup();
            }

            public static readonly InteractionDefinition Singleton = new BBallHoop.TrainSimBB.Definition();

            /// <summary>
            /// Plans one route to each side of the hoop within the ring and returns the shorter
            /// route that succeeded, or null when neither did. Both routes are created for the
            /// acting Sim.
            /// </summary>
            private Route FindRouteForTrainer()
            {
                Route routeForTrainer = Actor.CreateRoute();
                routeForTrainer.SetOption(Route.RouteOption.DisallowTurnsWhilePathing, false);
                RoutePlanResult routePlanResult = routeForTrainer.PlanToPointRadialRange(Target.Position, BBallHoop.TrainSimBB.kNearDistanceFromAthleticObject, BBallHoop.TrainSimBB.kFarDistanceFromAthleticObject, Target.SideVector, 30f, RouteDistancePreference.PreferFartherPoints, RouteOrientationPreference.AwayFromTarget, Target.LotCurrent.LotId, new int[]
				{
					Target.RoomId
				});
                Route routeForTrainee = Actor.CreateRoute();
                routeForTrainee.SetOption(Route.RouteOption.DisallowTurnsWhilePathing, false);
                RoutePlanResult routePlanResult2 = routeForTrainee.PlanToPointRadialRange(Target.Position, BBallHoop.TrainSimBB.kNearDistanceFromAthleticObject, BBallHoop.TrainSimBB.kFarDistanceFromAthleticObject, -Target.SideVector, 30f, RouteDistancePreference.PreferFartherPoints, RouteOrientationPreference.AwayFromTarget, Target.LotCurrent.LotId, new int[]
				{
					Target.RoomId
				});
                Route result = null;
                if (routePlanResult.Succeeded() && routePlanResult2.Succeeded())
                {
                    if (routePlanResult.mDistanceTotal < routePlanResult2.mDistanceTotal)
                    {
                        result = routeForTrainer;
                    }
                    else
                    {
                        result = routeForTrainee;
                    }
                }
                else if (routePlanResult.Succeeded())
                {
                    result = routeForTrainer;
                }
                else if (routePlanResult2.Succeeded())
                {
                    result = routeForTrainee;
                }
                return result;
            }
        }

        /// <summary>
        /// Variant queued by QueueUpTrainSimBB. Its Test always passes, so the queued trainer is
        /// not held back by the checks in the plain definition.
        /// </summary>
        protected class QueueTrainSimBB : TrainSimBB
        {
            public static new readonly InteractionDefinition Singleton = new QueueTrainSimBB.QueueDefinition();

            protected class QueueDefinition : TrainSimBB.Definition
            {
                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }


        /// <summary>
        /// This interaction queues up the use of the hoop for the trainable Sim and the training interaction for the actor.
        /// </summary>
        public class QueueUpTrainSimBB : ImmediateInteraction<Sim, BBallHoop>
        {
            /// <summary>
            /// One definition per candidate trainee. The parameterless Singleton is only the source
            /// from which AddInteractions generates them.
            /// </summary>
            public sealed class Definition : ImmediateInteractionDefinition<Sim, BBallHoop, BBallHoop.QueueUpTrainSimBB>
            {
                public Definition()
                {
                }
                public Definition(Sim trainableSim)
                {
                    this.TrainableSim = trainableSim;
                }

                public Definition(string menuText, string[] menuPath, Sim trainableSim)
                {
                    this.MenuText = menuText;
                    this.MenuPath = menuPath;
                    this.TrainableSim = trainableSim;
                }
                public string MenuText = string.Empty;
                public string[] MenuPath = null;
                public Sim TrainableSim = null;
                public override string[] GetPath(bool isFemale)
                {
                    return this.MenuPath;
                }

                /// <summary>
                /// Builds one submenu entry for each other Sim on the actor's lot that is teen or
                /// older, is not a service Sim, and has no Athletic skill or is below level 10.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BBallHoop target, List<InteractionObjectPair> results)
                {
                    foreach (Sim actorSim in actor.LotCurrent.GetSims())
                    {
                        if (actor != actorSim)
                        {
                            if (actorSim.SimDescription.TeenOrAbove && actorSim.Service == null)
                            {
                                if (actorSim.SkillManager.GetElement(SkillNames.Athletic) == null || actorSim.SkillManager.GetElement(SkillNames.Athletic).SkillLevel < 10)
                                {
                                    results.Add(new InteractionObjectPair(
                                        new BBallHoop.QueueUpTrainSimBB.Definition(
                                            actorSim.SimDescription.FirstName,
                                            new string[] { BBallHoop.QueueUpTrainSimBB.LocalizeString(actor.IsFemale, "TrainSimMenuText") },
                                            actorSim),
                                        iop.Target));
                                }
                            }
                        }
                    }
                }

                protected override string GetInteractionName(Sim a, BBallHoop target, InteractionObjectPair interaction)
                {
                    return this.MenuText;
                }

                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // User-directed only. The hoop must be able to train and have no users, and
                    // the trainer must meet the level gate. The candidate's hoop use is then
                    // tested with the same definition that Run will queue for it.
                    if (target.CanObjectTrainSim() && (a.SkillManager.GetSkillLevel(SkillNames.Athletic) >= BBallHoop.TrainSimBB.AthleticSkillLevelGate && target.ActorsUsingMe.Count == 0) && !isAutonomous)
                    {
                        if (target.Cardio)
                        {
                            return UseHoops.DunkDefinition.CreateInstance(target, TrainableSim, a.InheritedPriority(), false, true).Test();
                        }
                        else
                        {
                            return UseHoops.ShootDefinition.CreateInstance(target, TrainableSim, a.InheritedPriority(), false, true).Test();
                        }
                    }
                    return false;
                }
            }
            #region Attributes
            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim";
            #endregion
            #region Localization
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim:" + name, parameters);
            }
            #endregion

            /// <summary>
            /// Queues the hoop use on the trainee and a QueueTrainSimBB on the trainer with Trainee
            /// preset. The trainer then waits for this specific Sim rather than taking the hoop's
            /// other actor.
            /// </summary>
            protected override bool Run()
            {
                Sim sim = (this.InteractionDefinition as QueueUpTrainSimBB.Definition).TrainableSim;

                if (sim != null)
                {
                    if (Target.Cardio)
                    {
                        sim.InteractionQueue.Add(UseHoops.DunkDefinition.CreateInstance(Target, sim, Actor.InheritedPriority(), false, true));
                    }
                    else
                    {
                        sim.InteractionQueue.Add(UseHoops.ShootDefinition.CreateInstance(Target, sim, Actor.InheritedPriority(), false, true));
                    }

                    BBallHoop.TrainSimBB trainSimBB = (BBallHoop.QueueTrainSimBB.Singleton.CreateInstance(Target, Actor, Actor.InheritedPriority(), false, true) as BBallHoop.TrainSimBB);
                    if (trainSimBB != null)
                    {
                        trainSimBB.Trainee = sim;
                        Actor.InteractionQueue.Add(trainSimBB);
                    }
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new BBallHoop.QueueUpTrainSimBB.Definition();
        }

        /// <summary>
        /// Starts a contest by picking an opponent and queueing linked PlayTogether instances for
        /// both Sims.
        /// </summary>
        private sealed class ChallengePlayer : Interaction<Sim, BBallHoop>
        {
            private sealed class Definition : InteractionDefinition<Sim, BBallHoop, ChallengePlayer>
            {
                public bool mIsDunkContest = false;
                /// <summary>
                /// Filled by Test and read by PopulatePieMenuPicker. The list is stored on the
                /// definition, and each static Singleton is shared by every hoop and actor, so the
                /// picker shows whatever the most recent Test computed.
                /// </summary>
                private List<SimDescription> mSimPickerList = new List<SimDescription>();
                public Definition()
                {

                }

                public Definition(bool isDunk)
                {
                    mIsDunkContest = isDunk;
                }

                protected override string GetInteractionName(Sim actor, BBallHoop target, InteractionObjectPair iop)
                {
                    if (mIsDunkContest)
                    {
                        if (actor.HasTrait(TraitNames.Daredevil))
                        {
                            return BBallHoop.LocalizeString(actor.IsFemale, "DaredevilDunkContest") + Sims3.Gameplay.Utilities.Localization.Ellipsis;
                        }
                        else
                        {
                            return BBallHoop.LocalizeString(actor.IsFemale, "DunkContest") + Sims3.Gameplay.Utilities.Localization.Ellipsis;
                        }
                    }
                    else
                    {
                        return BBallHoop.LocalizeString(actor.IsFemale, "FreethrowContest") + Sims3.Gameplay.Utilities.Localization.Ellipsis;
                    }
                }

                /// <summary>
                /// The check order decides the tooltip: age for dunks first, then Tired, then no
                /// available opponents, then CouchPotato mood.
                /// </summary>
                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mIsDunkContest && a.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }
                    if (a.BuffManager.HasElement(BuffNames.Tired))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "Fatigued", a));
                        return false;
                    }

                    mSimPickerList = FindPossiblePlayer2s(a, target.LotCurrent,mIsDunkContest);
                    if (mSimPickerList.Count == 0)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoOneToPlayWithGreyedOutTooltip", a));
                        return false;
                    }

                    else if (a.TraitManager.HasElement(TraitNames.CouchPotato) && a.MoodManager.MoodValue < TraitTuning.CouchPotatoMoodForWorkOut)
                    {
                        greyedOutTooltipCallback = delegate
                        {
                            return LocalizeString(a.IsFemale, "CouchPotatoTraitGreyedTooltip", a);
                        };
                        return false;
                    }

                    return target.ObjectSpecificTestConditions(a, isAutonomous);
                }
                /// <summary>
                /// Candidates exclude the actor, non-humans, service Sims, Sims in motive distress,
                /// and Sims whose mood axis is Energy, Fun or Hunger. Dunk contests then require
                /// teens or older, and free-throw contests children or older.
                /// </summary>
                public static List<SimDescription> FindPossiblePlayer2s(Sim Actor, Lot lot, bool isDunkContest)
                {
                    List<SimDescription> list = new List<SimDescription>();
                    foreach (Sim sim in lot.GetSims())
                    {
                        if ((sim != Actor) && sim.IsHuman && (sim.Service == null) && (!sim.Motives.InMotiveDistress) && (sim.MoodManager.GetMoodAxis != MoodAxis.Energy) && (sim.MoodManager.GetMoodAxis != MoodAxis.Fun) && (sim.MoodManager.GetMoodAxis != MoodAxis.Hunger))
                        {
                            SimDescription simDescription = sim.SimDescription;
                            if (simDescription != null)
                            {
                                if (isDunkContest && simDescription.TeenOrAbove)
                                {
                                    list.Add(simDescription);
                                }
                                else if (!isDunkContest && simDescription.ChildOrAbove)
                                {
                                    list.Add(simDescription);
                                }
                            }
                        }
                    }
                    return list;
                }
                /// <summary>
                /// Single-select picker over the candidate list cached by Test.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<Sims3.UI.ObjectPicker.TabInfo> listObjs, out List<Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, this.mSimPickerList, false);
                }
            }
            /// <summary>
            /// The opponent. When it is unset, Run fills it from the picker choice or a random
            /// candidate.
            /// </summary>
            public Sim OtherSim;

            /// <summary>
            /// The opponent comes from the picker, or else a random candidate. Run returns false
            /// when no candidate exists or the chosen description has no instantiated Sim.
            /// </summary>
            protected override bool Run()
            {
                Definition d = this.InteractionDefinition as Definition;
                if (OtherSim == null)
                {
                    SimDescription simDescription = base.GetSelectedObject() as SimDescription;

                    if (simDescription == null)
                    {
                        List<SimDescription> listOfPossibleOpponents = Definition.FindPossiblePlayer2s(Actor, Target.LotCurrent, d.mIsDunkContest);
                        if (listOfPossibleOpponents.Count == 0)
                        {
                            return false;
                        }
                        else
                        {
                            simDescription = RandomUtil.GetRandomObjectFromList<SimDescription>(listOfPossibleOpponents);
                        }
                    }

                    OtherSim = simDescription.CreatedSim;
                    if (OtherSim == null)
                    {
                        return false;
                    }
                }

                // Each side gets its own Definition carrying the contest type, built through the
                // PlayTogether Singleton's instance factory.
                InteractionObjectPair pair = new InteractionObjectPair(new Sims3.Store.Objects.BBallHoop.PlayTogether.Definition(d.mIsDunkContest), Target);
                InteractionInstanceParameters parameters = new InteractionInstanceParameters(pair, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                PlayTogether pi1 = Sims3.Store.Objects.BBallHoop.PlayTogether.Singleton.CreateInstanceFromParameters(ref parameters) as Sims3.Store.Objects.BBallHoop.PlayTogether;
                // Only the challenger is the lead. The lead shoots first, uses the left slot
                // group, binds the hoop actor at entry and applies the relationship boost.
                pi1.mRaceLead = true;
                pi1.mIsFreethrow = !d.mIsDunkContest;
                Actor.InteractionQueue.AddNext(pi1);

                InteractionObjectPair pair2 = new InteractionObjectPair(new Sims3.Store.Objects.BBallHoop.PlayTogether.Definition(d.mIsDunkContest), Target);
                InteractionInstanceParameters parameters2 = new InteractionInstanceParameters(pair2, OtherSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                PlayTogether pi2 = Sims3.Store.Objects.BBallHoop.PlayTogether.Singleton.CreateInstanceFromParameters(ref parameters2) as Sims3.Store.Objects.BBallHoop.PlayTogether;
                // Both instances are added as the next interaction in their queues. The link is
                // what PlayTogether.Run reads through LinkedInteractionInstance to reach its
                // partner.
                OtherSim.InteractionQueue.AddNext(pi2);
                pi2.mIsFreethrow = !d.mIsDunkContest;
                pi1.LinkedInteractionInstance = pi2;

                return true;
            }

            public static readonly InteractionDefinition SingletonDunk = new ChallengePlayer.Definition(true);
            public static readonly InteractionDefinition SingletonFreethrow = new ChallengePlayer.Definition(false);
        }

        /// <summary>
        /// One side of a two-Sim contest. The two sides coordinate by writing each other's public
        /// fields through LinkedInteractionInstance: mRaceReady for the start handshake, mMyTurn to
        /// pass turns, and mMadeLastShot and mOpponentScore for results.
        /// </summary>
        private sealed class PlayTogether : Interaction<Sim, BBallHoop>
        {
            public sealed class Definition : InteractionDefinition<Sim, BBallHoop, PlayTogether>
            {
                public bool mIsDunkContest = false;

                public Definition() { }

                public Definition(bool isDunk)
                {
                    mIsDunkContest = isDunk;
                }
                
                protected override bool Test(Sim a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes, because ChallengePlayer already decides availability.
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BBallHoop target, InteractionObjectPair iop)
                {
                    if (mIsDunkContest)
                        return BBallHoop.LocalizeString(actor.IsFemale, "DunkContest", new object[] { actor });
                    else
                        return BBallHoop.LocalizeString(actor.IsFemale, "FreethrowContest", new object[] { actor });
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            #region InteractionSetup
            /// <summary>
            /// The game length is a single TimedStage. The turn loop checks ActiveStage.IsComplete
            /// to end the game.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(), BBallHoop.kGameLengthInMinutes, false, true, true);
                Stages = new List<Stage>() { stage };
            }
            #endregion
            #region Routing
            /// <summary>
            /// Lead and follower use separate slot groups, so the two players route to different
            /// spots. RouteEnterSlots contains all eight of these slots plus one more.
            /// </summary>
            private Slot[] RouteLeftEnterSlots = new Slot[4] { (Slot)824351308u, (Slot)824351309u, (Slot)824351310u, (Slot)824351311u };
            private Slot[] RouteRightEnterSlots = new Slot[4] { (Slot)824351305u, (Slot)824351306u, (Slot)824351307u, (Slot)824351300u };
            private Slot mCurrentSlot;

            /// <summary>
            /// Picks a random unobstructed slot from this player's group, or a random one if all
            /// are blocked, and walks there in the WalkIdle style.
            /// </summary>
            private bool RouteToHoopSlot()
            {
                Slot[] defaultSlots;
                if(mRaceLead)
                    defaultSlots=RouteLeftEnterSlots;
                else
                    defaultSlots = RouteRightEnterSlots;


                mCurrentSlot = Target.FindOpenSlot(defaultSlots, Actor);
                RequestWalkStyle(Sim.WalkStyle.WalkIdle);
                bool success = Actor.RouteToSlot(Target, mCurrentSlot);
                UnrequestWalkStyle(Sim.WalkStyle.WalkIdle);
                return success;
            }
            #endregion
            /// <summary>
            /// Fields the partner writes: mRaceReady when it is ready, mMyTurn when it hands over
            /// the turn, and mOpponentScore after each of its makes.
            /// </summary>
            public bool mIsFreethrow=false;
            public bool mRaceReady=false;
            public bool mRaceLead=false;
            public bool mMyTurn=false;
            public bool mMadeLastShot=false;
            public int mScore=0;
            public int mOpponentScore=0;
            /// <summary>
            /// Counts this player's consecutive made free throws for the on-fire buff and the
            /// trail.
            /// </summary>
            public int mContinousShots=0;
            private ObjectGuid mBallGuid;
            protected override bool Run()
            {
                if (Actor.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.Tired))
                {
                    return false;
                }

                // The lead takes the first turn. turnDone set to true skips the Win or Lose
                // reaction, since there is no earlier shot to react to.
                bool turnDone = false;
                if (mRaceLead)
                {
                    mMyTurn = true;
                    turnDone = true;
                }

                if (!RouteToHoopSlot())
                {
                    // A failed route pushes the current users away from the hoop and abandons the
                    // contest for this Sim.
                    Target.PushSimsFromRadius(null, Target.ActorsUsingMe, false, 4.5f);
                    return false;
                }

                else
                {
                    // More than one current use aborts. A single use must belong to the linked
                    // partner, which must currently be running its linked instance; otherwise
                    // nearby users are pushed off and this side ends.
                    int useCount = Target.UseCount;
                    if (useCount > 1)
                    {
                        Target.PushSimsFromRadius(null, Target.ActorsUsingMe, false, 4.5f);
                        return false;
                    }
                    else if (useCount == 1)
                    {
                        if (LinkedInteractionInstance == null || !Target.ActorsUsingMe.Contains(LinkedInteractionInstance.InstanceActor)||LinkedInteractionInstance.InstanceActor.InteractionQueue.GetCurrentInteraction() !=LinkedInteractionInstance)
                        {
                            Target.PushSimsFromRadius(null, Target.ActorsUsingMe, false, 4.5f);
                            return false;
                        }
                    }
                }

                StandardEntry();
                this.Target.EnablePlayingFootprint();
                // The outfit helper is only used to ask whether a change is needed. The spin
                // change itself is done directly, and the helper is disposed at once.
                Sim.SwitchOutfitHelper mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(this.Actor, Sim.ClothesChangeReason.GoingToWorkOut);
                mSwitchOutfitHelper.Start();
                if (mSwitchOutfitHelper.WillChange)
                {
                    this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWorkOut);
                }
                mSwitchOutfitHelper.Dispose();
                mSwitchOutfitHelper = null;
                EnterStateMachine("bball_hoop_store", "SimEnter", "x");
                // Only the lead binds the hoop actor at entry. Each shot binds it again with
                // SetActorAndEnter and removes it afterwards.
                if (mRaceLead)
                    SetActor("basketballHoop", Target);
                // Clears leftover exit reasons, because FatigueLimitReached is reused below as the
                // wait loop's stop signal.
                Actor.ClearExitReasons(); 
                // Each player has its own ball prop, which Cleanup hides and destroys.
                mBallGuid = GlobalFunctions.CreateProp("basketballHoopBall", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Sims3.Store.Objects.BBallHoop.BBallHoopBall ball = GameObject.GetObject(mBallGuid) as Sims3.Store.Objects.BBallHoop.BBallHoopBall;
                mCurrentStateMachine.SetPropActor("basketball", mBallGuid);

                // Start handshake: each side sets the partner's mRaceReady and then waits for its
                // own flag. The first Sim to arrive waits until the second sets its flag, and the
                // second finds its flag already set and leaves the wait at once. A missing or
                // cancelled partner marks the contest as failed.
                bool LinkedInteractionSuccess = true;
                PlayTogether linkedBBall = LinkedInteractionInstance as PlayTogether;
                if (linkedBBall != null && !linkedBBall.Cancelled)
                {
                    linkedBBall.mRaceReady = true;
                }
                else
                {
                    LinkedInteractionSuccess = false;
                }

                AnimateSim("WorkOut");                
                AnimateSim("WaitForPlayer");
                AnimateSim("WorkOut");
                // RaceWaitDelegate ends this loop by adding FatigueLimitReached, which is removed
                // straight afterwards so it does not also stop the game loop.
                DoLoop(ExitReason.Default, new InsideLoopFunction(RaceWaitDelegate), mCurrentStateMachine);
                Actor.RemoveExitReason(ExitReason.FatigueLimitReached);
                // The game starts only if the partner signalled readiness and is neither missing
                // nor cancelled. Otherwise the Sim goes straight to the exit animation.
                if (mRaceReady && linkedBBall != null && !linkedBBall.Cancelled)
                {
                    // Shooting is added for every player here, but ShouldMakeBasket reads it only
                    // for Sims younger than teen.
                    Actor.SkillManager.AddElement(SkillNames.Athletic);
                    if (!Actor.SkillManager.HasElement(SkillNames.Shooting))
                    {
                        Actor.SkillManager.AddElement(SkillNames.Shooting);
                    }
                    AnimateSim("WorkOut");
                    StartStages();
                    BeginCommodityUpdates(); 
                    // The loop repeats while there is no exit reason, neither side is cancelled,
                    // the timed stage is still running and the Sim is not stress-exiting. A player
                    // whose turn it is not just idles.
                    do
                    {
                        if (mMyTurn)
                        {
                            // The reaction follows the partner's last shot: Win when the partner
                            // scored, Lose when it missed.
                            if (!turnDone && linkedBBall != null)
                            {
                                if (linkedBBall.mMadeLastShot)
                                {
                                    AnimateSim("Win");
                                    AnimateSim("WorkOut");
                                }
                                else
                                {
                                    AnimateSim("Lose");
                                    AnimateSim("WorkOut");
                                }
                            }
                            turnDone = false;
                            // These one-shot handlers are registered again for every shot.
                            mCurrentStateMachine.AddOneShotScriptEventHandler(kTrailVFXStart, new SacsEventHandler(OnAnimationEvent));
                            mCurrentStateMachine.AddOneShotScriptEventHandler(kTrailVFXEnd, new SacsEventHandler(OnAnimationEvent));

                            mCurrentStateMachine.AddOneShotScriptEventHandler(kBackboardVFXStart, new SacsEventHandler(OnAnimationEvent));
                            mCurrentStateMachine.AddOneShotScriptEventHandler(kBackboardVFXEnd, new SacsEventHandler(OnAnimationEvent));

                            // Dunks add to mScore without touching the streak. Free throws also
                            // drive mContinousShots and the on-fire buff.
                            if (!mIsFreethrow)
                            {
                                if (Target.ShouldMakeBasket(Actor))
                                {
                                    SetActorAndEnter("basketballHoop", Target, "WorkOut");
                                    AnimateSim("DunkScore");
                                    // mScore is copied into the partner's mOpponentScore after
                                    // each make, so both sides hold matching counts for the final
                                    // comparison.
                                    mScore++;
                                    mMadeLastShot = true;
                                    if (linkedBBall != null)
                                        linkedBBall.mOpponentScore = mScore;
                                }
                                else
                                {
                                    SetActorAndEnter("basketballHoop", Target, "WorkOut");
                                    AnimateSim("DunkMiss");
                                    mMadeLastShot = false;
                                }
                                SetParameter("PullBallOutChallenge", true);
                            }
                            else
                            {

                                if (Target.ShouldMakeBasket(Actor))
                                {
                                    SetActorAndEnter("basketballHoop", Target, "WorkOut");
                                    AnimateSim("ShootScore");
                                    mScore++;
                                    mMadeLastShot = true;
                                    mContinousShots++;

                                    // Three makes in a row (3 >= 3) add the on-fire buff paused. A
                                    // miss resets the count and removes the buff.
                                    if (mContinousShots >= kStreakLengthToGetOnFire)
                                    {
                                        Actor.BuffManager.AddElementPaused(unchecked((BuffNames)kGuidBBHoop_OnFire), Origin.None);
                                    }
                                    if (linkedBBall != null)
                                        linkedBBall.mOpponentScore = mScore;
                                }
                                else
                                {
                                    SetActorAndEnter("basketballHoop", Target, "WorkOut");
                                    AnimateSim("ShootMiss");
                                    mMadeLastShot = false;
                                    mContinousShots=0;
                                    Actor.BuffManager.RemoveElement(kGuidBBHoop_OnFire);
                                }
                            }

                            AnimateSim("WorkOut");

                            // Releases the hoop actor that SetActorAndEnter bound for this shot.
                            RemoveActor(Target);
                            // Handing over the turn is a write into the partner's mMyTurn. This
                            // side then idles until the partner hands the turn back.
                            if (linkedBBall != null)
                            {
                                mMyTurn = false;
                                linkedBBall.mMyTurn = true;
                            }

                            // Free-throw players carry the ball while walking to their next slot.
                            if (ball != null && mIsFreethrow)
                            {
                                AnimateSim("Carry");
                                CarrySystem.EnterWhileHolding(Actor, ball);
                            }
                            bool shotSuccess = false;
                            // One route attempt, then up to ten retries one simulator tick apart,
                            // stopping early if the Sim is flagged with FatigueLimitReached. Total
                            // failure plays the route-failure reaction and sets Cancelled, which
                            // ends the loop.
                            if (!shotSuccess)
                                shotSuccess = RouteToHoopSlot();
                            int num = 0;
                            while (!shotSuccess && num < 10 && !Actor.HasExitReason(ExitReason.FatigueLimitReached))
                            {
                                num++;
                                Simulator.Sleep(1u);
                                shotSuccess = RouteToHoopSlot();
                            }
                            if (!shotSuccess && !Actor.HasExitReason(ExitReason.FatigueLimitReached))
                            {
                                Actor.PlayRouteFailure();
                                Cancelled = true;
                            }
                            if (ball != null && mIsFreethrow)
                            {
                                CarrySystem.ExitCarry(Actor);
                                AnimateSim("WorkOut");
                            }
                        }
                        else
                        {
                            // The waiting player idles and clears PullBallOutChallenge, which the
                            // dunk branch sets after each dunk.
                            AnimateSim("Idle");
                            AnimateSim("WorkOut");
                            SetParameter("PullBallOutChallenge", false);
                        }
                    }
                    while (Actor.ExitReason == ExitReason.None && !Cancelled && !this.ActiveStage.IsComplete(this) && linkedBBall != null && !linkedBBall.Cancelled && Actor != null && !Actor.Motives.StressExitCheck());
                    // Commodity updates end with the handshake result, not with the game outcome.
                    EndCommodityUpdates(LinkedInteractionSuccess);


                }

                // Results are awarded only when the timer ran out, not when the game was cancelled
                // or exited early.
                if (!Cancelled && this.ActiveStage.IsComplete(this))
                {

                    // Only the lead updates liking, so the boost is applied once per contest. The
                    // social feedback compares the relationship type from before and after the
                    // boost.
                    if (mRaceLead)
                    {
                        LongTermRelationshipTypes longTermRelationshipTypes = Relationship.GetLongTermRelationship(Actor, linkedBBall.Actor);
                        Relationship relationship = Actor.GetRelationship(linkedBBall.Actor, true);
                        relationship.LTR.UpdateLiking(kChallengeGameRelationshipBoost);
                        LongTermRelationshipTypes currentLTR = relationship.CurrentLTR;
                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.RelationshipScore, Actor, linkedBBall.Actor, true, 0, longTermRelationshipTypes, currentLTR);
                    }
                    // Strictly more points earns the King buff. A tie such as 4 to 4 plays Lose on
                    // both sides, because neither score exceeds the other.
                    if (mScore > mOpponentScore)
                    {
                        Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidBBHoop_King), Origin.None);
                        if (linkedBBall!=null)
                        { 
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerWons, Actor, linkedBBall.Actor);
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerWons, linkedBBall.Actor, Actor);
                            EventTracker.SendEvent(EventTypeId.kChallengerPlayerLoses, Actor, linkedBBall.Actor);
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerFourInARow, Actor, linkedBBall.Actor);
                        }

                        AnimateSim("Win");
                        AnimateSim("WorkOut");                        
                    }
                    else
                    {
                        if (linkedBBall != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerWons, Actor, linkedBBall.Actor);
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerWons, linkedBBall.Actor, Actor);
                            EventTracker.SendEvent(EventTypeId.kChallengePlayerLaserTag, Actor, linkedBBall.Actor);
                        }
                        AnimateSim("Lose");
                        AnimateSim("WorkOut");
                    }
                }

                // Exit path for every outcome, including a failed handshake and a game that never
                // started.
                AnimateSim("SimExit");
                this.Target.DisablePlayingFootprint();
                StandardExit();

                // The return value reflects whether the partner was ready at setup, not who won.
                return LinkedInteractionSuccess;
            }

            /// <summary>
            /// Contest version of the hoop's event handler. The trail follows this player's own
            /// streak, and RimWrecker goes to this actor on every break, whatever the hoop's user
            /// count.
            /// </summary>
            void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (evt.EventId == Sims3.Store.Objects.BBallHoop.kTrailVFXStart)
                {
                    if (mContinousShots >= kStreakLengthToGetOnFire)
                    {
                        Target.TrailVFXStart(mBallGuid);
                    }
                }
                else if (evt.EventId == Sims3.Store.Objects.BBallHoop.kTrailVFXEnd)
                {
                    Target.TrailVFXEnd();
                }
                else if (evt.EventId == Sims3.Store.Objects.BBallHoop.kBackboardVFXStart)
                {
                    if (RandomUtil.RandomChance(kBackboardBreakChance))
                    {
                        Target.BackboardVFXStart();
                        Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidBBHoop_RimWrecker), Origin.None);
                    }
                }
                else if (evt.EventId == Sims3.Store.Objects.BBallHoop.kBackboardVFXEnd)
                {
                    Target.BackboardVFXEnd();
                }
            }
            /// <summary>
            /// Unpauses OnFire, then hides, unparents and destroys this player's ball.
            /// </summary>
            public override void Cleanup()
            {
                Actor.BuffManager.UnpauseBuff(BBallHoop.kGuidBBHoop_OnFire);
                GameObject ball = GameObject.GetObject(mBallGuid);
                if (ball != null)
                {
                    ball.SetOpacity(0f, 0f);
                    ball.UnParent();
                    ball.Destroy();

                }
                base.Cleanup();
            }
            /// <summary>
            /// Ends the wait when the partner has signalled, when loop lifetime reaches
            /// kMaxTimeWaitForRace, or when the link is missing or cancelled. Run tells these cases
            /// apart afterwards through mRaceReady and the partner's state.
            /// </summary>
            private void RaceWaitDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
               if (mRaceReady||loopData.mLifeTime>=kMaxTimeWaitForRace||LinkedInteractionInstance == null || LinkedInteractionInstance.Cancelled)
                {
                    Actor.AddExitReason(ExitReason.FatigueLimitReached);
                }
            }
        }
        /// <summary>
        /// Debug interaction that stores a shot override on the hoop. The override applies to every
        /// later shot on this hoop, solo or contest, until another ForceShot replaces it.
        /// </summary>
        private sealed class ForceShot : ImmediateInteraction<IActor, BBallHoop>
        {
            public static readonly InteractionDefinition SingletonRandom = new Definition(ForcedShotStyle.Random);
            public static readonly InteractionDefinition SingletonAlwaysMiss = new Definition(ForcedShotStyle.AlwaysMiss);
            public static readonly InteractionDefinition SingletonAlwaysScore = new Definition(ForcedShotStyle.AlwaysScore);

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, BBallHoop, ForceShot>
            {
                public ForcedShotStyle mShotStyle;

                public Definition()
                {
                }

                public Definition(ForcedShotStyle style)
                {
                    mShotStyle = style;
                }

                protected override string GetInteractionName(IActor a, BBallHoop target, InteractionObjectPair interaction)
                {
                    // The menu shows the enum value's own name: Random, AlwaysMiss or AlwaysScore.
                    return mShotStyle.ToString();
                }

                protected override bool Test(IActor a, BBallHoop target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// The hoop's mForcedShotStyle is overwritten whenever the definition is the one
            /// declared here.
            /// </summary>
            protected override bool Run()
            {
                Definition d = InteractionDefinition as Definition;
                if (d != null)
                {
                    Target.mForcedShotStyle = d.mShotStyle;
                }
                return true;
            }
        }
        #endregion
        #region Objecitve-specific Necessities        
        /// <summary>
        /// Slot pool for solo workouts and training: both contest slot groups plus one further
        /// slot.
        /// </summary>
        private Slot[] RouteEnterSlots = new Slot[9]{(Slot)824351308u,
        (Slot)824351309u,(Slot)824351310u,(Slot)824351311u,
        (Slot)824351304u,(Slot)824351305u,(Slot)824351306u,(Slot)824351307u,(Slot)824351300u };
        public BBallHoop()
        {
        }


        #endregion

        #region Flags
        /// <summary>
        /// Set only by ForceShot. Random leaves the outcome to skill.
        /// </summary>
        public ForcedShotStyle mForcedShotStyle = ForcedShotStyle.Random;
        #endregion
        #region Sound


        /// <summary>
        /// The streak and both effect handles belong to the hoop. Starting a new effect of either
        /// kind first ends the previous one.
        /// </summary>
        private int mScoreStreak = 0;
        private VisualEffect mTrailEffect = null;
        private VisualEffect mBackboardEffect = null;
        #endregion

        #region Workout
        /// <summary>
        /// Plays the first shot, then disables look-ats and starts the body-shape change for the
        /// style. A null d counts as free throws and gets the cardio delta.
        /// </summary>
        protected override void StartFitness(InteractionInstance instance)
        {
            WorkoutAnimationWithoutIdle(instance.mCurrentStateMachine, instance);
            Sim actor = instance.InstanceActor;
            actor.LookAtManager.DisableLookAts();
            UseHoops.Definition d = instance.InteractionDefinition as UseHoops.Definition;
            if (d != null && d.mStyle == UseHoops.BBall_Style.Dunk)
            {
                actor.AddMuscleDelta(kDaysToReachMuscularShape);
            }
            else
            {
                actor.AddCardioDelta(kDaysToReachCardioShape);
            }
        }

        /// <summary>
        /// Undoes StartFitness: look-ats come back and the shape delta is reset. If the Sim has the
        /// Athletic skill, hours are credited to strength time for dunks or to cardio time
        /// otherwise.
        /// </summary>
        protected override void StopFitness(InteractionInstance instance, float hoursPassed)
        {
            Sim actor = instance.InstanceActor;
            actor.LookAtManager.EnableLookAts();
            actor.ResetShapeDelta();
            Sims3.Gameplay.Skills.Athletic athleticSkill = actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Athletic>(Sims3.Gameplay.Skills.SkillNames.Athletic);
            if (athleticSkill != null)
            {
                UseHoops.Definition d = instance.InteractionDefinition as UseHoops.Definition;
                if (d != null && d.mStyle == UseHoops.BBall_Style.Dunk)
                {
                    athleticSkill.AddStrengthTime(hoursPassed);
                }
                else
                {
                    athleticSkill.AddCardioTime(hoursPassed);
                }
            }
        }
        #endregion

        #region Gameplay Functions
        /// <summary>
        /// Forced outcomes take priority over skill. Teens and older use their Athletic level and
        /// younger Sims their Shooting level. A Sim without the relevant skill uses level 0, which
        /// scores 15 percent of the time.
        /// </summary>
        private bool ShouldMakeBasket(Sim actor)
        {
            //Debug Functionality:
            if (mForcedShotStyle == ForcedShotStyle.AlwaysScore)
                return true;
            else if (mForcedShotStyle == ForcedShotStyle.AlwaysMiss)
                return false;

            int skillLevel=0;
            if (actor.SimDescription.TeenOrAbove)
            {
                if (actor.SkillManager.HasElement(SkillNames.Athletic))
                {
                    skillLevel = actor.SkillManager.GetElement(SkillNames.Athletic).SkillLevel;                    
                }
            }
            else
            {
                if (actor.SkillManager.HasElement(SkillNames.Shooting))
                {
                    skillLevel = actor.SkillManager.GetElement(SkillNames.Shooting).SkillLevel;                    
                }
            }

            // Clamps the level to valid indices. For example, level 10 reads entry 10 (65), and
            // any level beyond 11 reads entry 11 (70).
            if (skillLevel >= kBasketOdds.Length)
            {
                skillLevel = kBasketOdds.Length - 1;
            }
            if (skillLevel < 0)
            {
                skillLevel = 0;
            }
            float odds = kBasketOdds[skillLevel];
            
            bool success = RandomUtil.RandomChance(odds);

            return success;
        }
        /// <summary>
        /// Shuffles a copy so the caller's array keeps its order, then returns the first slot with
        /// no blocking. When every slot is blocked it falls back to the first shuffled slot. The
        /// array needs at least one entry.
        /// </summary>
        private Slot FindOpenSlot(Slot[] possible, Sim actor)
        {
            List<Slot> list = new List<Slot>(possible);
            RandomUtil.RandomizeListOfObjects<Slot>(list);
            int i;
            for (i = 0; i < list.Count; i++)
            {
                BlockedStatus blockedStatus = Route.IsSlotUnobstructed(actor.ObjectId, base.ObjectId, list[i], false, 0, ObjectGuid.InvalidObjectGuid);
                if (blockedStatus == BlockedStatus.None)
                {
                    break;
                }
            }
            if (i >= list.Count)
            {
                i = 0;
            }
            return list[i];
        }

        /// <summary>
        /// Turns on the hoop's discouraged-shape footprint for a contest through the base helper,
        /// passing ActorsUsingMe. DisablePlayingFootprint turns off the footprint with the same
        /// hashed name.
        /// </summary>
        private bool EnablePlayingFootprint()
        {
            bool enabled = EnableFootprintAndPushSims(ResourceUtils.HashString32("basketballHoop_ftp_discouragedShape"), null, ActorsUsingMe, true);
            return enabled;
        }

        private void DisablePlayingFootprint()
        {
            DisableFootprint(ResourceUtils.HashString32("basketballHoop_ftp_discouragedShape"));
        }
        #endregion
        #region TrainSimBB

        /// <summary>
        /// Training depends only on the Cardio flag. The Tests of both TrainSimBB and
        /// QueueUpTrainSimBB call this.
        /// </summary>
        public bool CanObjectTrainSim()
        {
            return this.Cardio;
        }


        /// <summary>
        /// Ends any existing trail, creates a new one and attaches it to the ball's transformBone.
        /// It starts only when the attach succeeds; with no ball the effect stays created but
        /// unstarted until TrailVFXEnd disposes of it.
        /// </summary>
        private void TrailVFXStart(ObjectGuid ball)
        {
            if (mTrailEffect != null)
            {
                TrailVFXEnd();
            }
            if (mTrailEffect == null)
            {
                mTrailEffect = VisualEffect.Create("store_basketballHoops_trail");
                GameObject bball = GameObject.GetObject(ball);
                if (bball != null)
                {
                    Vector3 pos = Vector3.Zero;
                    Vector3 dir= Vector3.Zero;
                    TransformParentingReturnCode retVal = Slots.AttachToBone(mTrailEffect.ObjectId, bball.ObjectId, ResourceUtils.HashString32("transformBone"), false, ref pos, ref dir, 0f);
                    if (retVal == TransformParentingReturnCode.RequestedSuccess)
                    {
                        mTrailEffect.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Stops and disposes the trail and clears the handle. It does nothing when no trail
        /// exists.
        /// </summary>
        private void TrailVFXEnd()
        {
            if (mTrailEffect != null)
            {
                mTrailEffect.Stop();
                mTrailEffect.Dispose();
                mTrailEffect = null;
            }
        }

        /// <summary>
        /// Ends any previous break, switches the hoop to its noBackboard geometry and plays the
        /// break effect parented at a fixed slot.
        /// </summary>
        private void BackboardVFXStart()
        {
            if (mBackboardEffect!= null)
            {
                BackboardVFXEnd();
            }
            SetGeometryState("noBackboard");
            if (mBackboardEffect == null)
            {
                mBackboardEffect = VisualEffect.Create("store_basketballHoops_break");
                mBackboardEffect.ParentTo(this, (Slot)831137836u);
                mBackboardEffect.Start();

            }
        }

        /// <summary>
        /// Restores the default geometry and drops the effect reference, so the next break creates
        /// a new effect.
        /// </summary>
        private void BackboardVFXEnd()
        {
            SetGeometryState("default");
            if (mBackboardEffect != null)
            {
                mBackboardEffect = null;
            }
        }
        #endregion

        /// <summary>
        /// Ball prop used in the hoop animations and carried during free throws. It is made
        /// invisible before every destroy path, and reading InUse destroys it once it has no
        /// parent.
        /// </summary>
        [RuntimeExport]
        public class BBallHoopBall : GameObject, ICarryable
        {
            #region proxy interaction
            /// <summary>
            /// Placeholder interaction whose Test always fails, so it is never offered, and whose
            /// Run throws.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, BBallHoopBall>
            {
                public static readonly InteractionDefinition Singleton = new Definition();
                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, BBallHoopBall, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, BBallHoopBall target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, BBallHoopBall Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }
                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }
            #endregion
            #region object-specific definitions
            public const string kPackageName = "BBallHoopBall";
            public const string kScriptClass = "Sims3.Store.Objects.BBallHoop+BBallHoopBall";
            #endregion

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
                AddInteraction(InteractionProxy.Singleton);
            }
            /// <summary>
            /// Reading InUse on an unparented ball destroys it. The getter always reports that the
            /// ball is not in use.
            /// </summary>
            public override bool InUse
            {
                get
                {
                    if (Parent == null)
                    {
                        Destroy();
                    }
                    return false;
                }
            }
            /// <summary>
            /// Dispose, Destroy and reset all make the ball invisible before it is removed.
            /// </summary>
            public override void Dispose()
            {
                SetOpacity(0f, 0f);
                Destroy();
                base.Dispose();
            }
            public override void Destroy()
            {
                SetOpacity(0f, 0f);
                base.Destroy();
            }
            #region Reset Handlers
            protected override void DoReset(ResetInformation resetInformation)
            {
                SetOpacity(0f, 0f);
                Destroy();
                base.DoReset(resetInformation);
            }
            #endregion
            #region CarryableStuff
            /// <summary>
            /// Carry settings used while the ball is held through CarrySystem during free throws.
            /// </summary>
            public float CarryRouteToObjectRadius => 0.45f ;
            public string CarryModelName => "basketball";
            public ProductVersion CarryProductVersion => ProductVersion.BaseGame;
            #endregion
        }
    }
}
