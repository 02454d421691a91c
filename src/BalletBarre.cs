/*
 * Implements a ballet barre exercise object with two workout interactions, Use Barre and Warm Up,
 * and a trainer flow in which one Sim coaches another at the barre. The workouts run the inherited
 * AthleticGameObject workout. This class's protected overrides supply the routing slot, the
 * animation state names, a skill-tier animation parameter and the fatigue stage. StartFitness
 * records a start time on the barre and StopFitness uses it to award dance skill. Each workout's
 * Run then reads that time and zeroes it when deciding whether to add a buff, so the field is
 * shared by the barre rather than owned by one Sim. For training, QueueUpTrainSimBB queues a barre
 * workout on the chosen Sim and a trainer interaction on the actor. That interaction waits for the
 * trainee, then raises the trainee's athletic gain and body shape rates for the length of its loop
 * and lowers them again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fitness;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Roles;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class BalletBarre : AthleticGameObject, IGymObject
    {
        /// <summary>
        /// The key is built from the type's namespace with its first six characters dropped and
        /// dots turned into slashes. For the namespace Sims3.Store.Objects it yields
        /// Store/Objects/BalletBarre, the prefix for every string the outer LocalizeString looks
        /// up.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(BalletBarre).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(BalletBarre).Name;

        /// <summary>
        /// Joins the barre key, a colon and name. For example, LocalizeString(female, "WarmUp",
        /// sim) resolves Store/Objects/BalletBarre:WarmUp with the Sim as its parameter.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
           return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// One tuning instance is shared by every barre and exposed through the AthleticTuning
        /// override. ConfigureFatigueStage reads its fatigue delay through that property.
        /// </summary>
        [Tunable]
        private static AthleticGameObject.Tuning kAthleticTuning = new AthleticGameObject.Tuning();

        [Tunable]
        [TunableComment( "Range: Positive floats.  Description:  The time in Sim days it takes a Sim to reach full muscular shape from the fully non-muscular shape." )]
        private static float kDaysToReachMuscularShape = 1f;

        public override AthleticGameObject.Tuning AthleticTuning
        {
            get { return kAthleticTuning; }
        }

        protected override string StateMachineName
        {
            get { return "DanceBarre_store"; }
        }

        protected override string StateMachineTargetName
        {
            get { return "balletBar"; }
        }

        /// <summary>
        /// Fixed at true, so the inherited workout logic treats the barre as a strength apparatus.
        /// Both workout definitions derive from StrengthDefinition to match.
        /// </summary>
        public override bool Strength
        {
            get { return true; }
        }

        /// <summary>
        /// Stamped with the current clock in StartFitness, and StopFitness measures the session
        /// length from it. Each workout's Run reads it and then sets Ticks back to 0. Because it
        /// lives on the barre, a later session overwrites an earlier one.
        /// </summary>
        protected DateAndTime mFitnessStartTime;

        #region added dance skill for exercise
        /// <summary>
        /// Multiplied by the elapsed Sim hours in StopFitness. With the default value, a 30-minute
        /// session gives 200 * 0.5 = 100 dance skill points.
        /// </summary>
        [Tunable]
        [TunableComment( "Dance skill to gain every sim hour of dancing" )]
        private static float kDanceSkillPerSimHour = 200f;

        private const ulong kGuidDance_ElegantSwan = 11132721365296021583UL;
        private const ulong kGuidDance_Glisten = 11132721365296021584UL;

        /// <summary>
        /// Cast to SkillNames to address the dance skill in two places: GetSkillLevel reads its
        /// level, and StopFitness awards its points.
        /// </summary>
        private const uint kDanceSkillStoreGUID = 12874147u;

        #endregion
        #region Interaction Definitions

        /// <summary>
        /// The main barre workout. It runs the inherited workout and then may add the Balance buff.
        /// </summary>
        public class UseBarre : AthleticGameObject.WorkOut
        {
            /// <summary>
            /// Registered on the barre in OnStartup. QueueUpTrainSimBB also uses it, both to queue
            /// a workout on the trainee and to test whether that trainee could use the barre.
            /// </summary>
            public static readonly UseBarreDefinition UseBarreSingleton = new UseBarreDefinition();
            public class UseBarreDefinition : WorkOut.StrengthDefinition
            {
                public UseBarreDefinition()
                {
                    // An empty path places the entry at the top level of the menu rather than
                    // under a submenu.
                    MenuPath = new string[0];
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AthleticGameObject target,
                    List<InteractionObjectPair> results)
                {
                    // Offers the single pair it is given, and only when that pair passes its
                    // validity check.
                    if (iop.CheckIfInteractionValid())
                    {
                        results.Add(iop);
                    }
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    UseBarre instance = new UseBarre();
                    instance.Init(ref parameters);
                    return instance;
                }

                /// <summary>
                /// Checks run in order: the target must be a barre, the actor must not be
                /// paparazzi, the actor must not have the JustExercised buff, and a couch potato
                /// must be in a good enough mood. Only the last two set a greyed-out tooltip; the
                /// earlier failures hide the entry.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BalletBarre barre = target as BalletBarre;
                    if (barre == null)
                    {
                        return false;
                    }

                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }

                    if (a.BuffManager.HasElement(BuffNames.JustExercised))
                    {
                        // The tooltip text is the barre's FailWorkOut string with the actor as
                        // parameter, so the entry shows greyed out instead of vanishing.
                        greyedOutTooltipCallback = CreateTooltipCallback(barre.GreyedInteractionName(a));
                        return false;
                    }

                    if (a.TraitManager.HasElement(TraitNames.CouchPotato))
                    {
                        // A couch potato passes only when its mood value is at least the trait
                        // tuning threshold. Sims without the trait skip the mood test entirely.
                        if (a.MoodManager.MoodValue < TraitTuning.CouchPotatoMoodForWorkOut)
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale,
                                "Gameplay/Abstracts/AthleticGameObject/WorkOut:CouchPotatoTraitGreyedTooltip"));
                            return false;
                        }
                    }

                    return true;
                }
            }

            protected override bool Run()
            {
                // Children and younger get the Ballet and Exercise skills added before the workout
                // runs.
                if (Actor.SimDescription.ChildOrBelow)
                {
                    Actor.SkillManager.AddElement(SkillNames.Ballet);
                    Actor.SkillManager.AddElement(SkillNames.Exercise);
                }

                // The value returned by base.Run becomes this method's result, whatever the buff
                // decision below turns out to be.
                bool resultWorkOut = base.Run();
                bool resultFitness = false;

                BalletBarre workObject = Target as BalletBarre;
                // For a vampire, a non-zero start time on the barre counts as having exercised,
                // even when base.Run returned false.
                if (workObject != null && Actor.SimDescription.IsVampire)
                {
                    // Check if the Sim has been active on this barre.
                    if (workObject.mFitnessStartTime.Ticks > 0)
                    {
                        resultFitness = true;
                    }
                }

                // Reset the mFitnessStartTime
                if (workObject != null)
                {
                    // Zeroed only after the vampire check has read it. Resetting it earlier would
                    // make resultFitness always false, and leaving it set would let a later run
                    // see a stale start.
                    workObject.mFitnessStartTime.Ticks = 0;
                }

                // Example: a non-vampire whose workout returned false gets no buff, while a
                // vampire whose base.Run failed after StartFitness had stamped the time still
                // receives Balance.
                if (resultFitness || resultWorkOut)
                {
                    // Add the buff.
                    Actor.BuffManager.AddElement(BuffNames.Balance, Origin.None);
                }

                return resultWorkOut;
            }
        }

        /// <summary>
        /// Warm-up workout at the barre; plays the WarmUp state instead of the Exercise state.
        /// </summary>
        public class WarmUp : AthleticGameObject.WorkOut
        {
            /// <summary>
            /// Registered in OnStartup. JazzStateName recognises this definition's type and picks
            /// the WarmUp animation state instead of Exercise.
            /// </summary>
            public static readonly UseBarreDefinition UseBarreSingleton = new UseBarreDefinition();
            /// <summary>
            /// This nested type has the same name as UseBarre's but is a distinct type.
            /// JazzStateName tests for WarmUp.UseBarreDefinition specifically, so the two must not
            /// be merged.
            /// </summary>
            public class UseBarreDefinition : WorkOut.StrengthDefinition
            {
                public UseBarreDefinition()
                {
                    MenuPath = new string[0];
                }

                protected override string GetInteractionName(Sim actor, AthleticGameObject target,
                    InteractionObjectPair iop)
                {
                    // Resolves the barre's WarmUp string with the actor as its parameter.
                    return LocalizeString(actor.IsFemale, "WarmUp", actor);
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AthleticGameObject target,
                    List<InteractionObjectPair> results)
                {
                    if (iop.CheckIfInteractionValid())
                    {
                        results.Add(iop);
                    }
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    WarmUp instance = new WarmUp();
                    instance.Init(ref parameters);
                    return instance;
                }

                /// <summary>
                /// Applies the same gating as UseBarre's Test: barre target, no paparazzi, no
                /// JustExercised buff and the couch potato mood rule.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BalletBarre barre = target as BalletBarre;
                    if (barre == null)
                    {
                        return false;
                    }

                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }

                    if (a.BuffManager.HasElement(BuffNames.JustExercised))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(barre.GreyedInteractionName(a));
                        return false;
                    }

                    if (a.TraitManager.HasElement(TraitNames.CouchPotato))
                    {
                        if (a.MoodManager.MoodValue < TraitTuning.CouchPotatoMoodForWorkOut)
                        {
                            greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale,
                                "Gameplay/Abstracts/AthleticGameObject/WorkOut:CouchPotatoTraitGreyedTooltip"));
                            return false;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// Follows the same steps as UseBarre.Run, including the vampire start-time check and
            /// the reset, but adds Coordination instead of Balance.
            /// </summary>
            protected override bool Run()
            {
                if (Actor.SimDescription.ChildOrBelow)
                {
                    Actor.SkillManager.AddElement(SkillNames.Ballet);
                    Actor.SkillManager.AddElement(SkillNames.Exercise);
                }

                bool resultWorkOut = base.Run();
                bool resultFitness = false;

                BalletBarre workObject = Target as BalletBarre;
                if (workObject != null && Actor.SimDescription.IsVampire)
                {
                    // Check if the Sim has been active on this barre.
                    if (workObject.mFitnessStartTime.Ticks > 0)
                    {
                        resultFitness = true;
                    }
                }

                // Reset the mFitnessStartTime
                if (workObject != null)
                {
                    workObject.mFitnessStartTime.Ticks = 0;
                }

                if (resultFitness || resultWorkOut)
                {
                    // Add the buff.
                    Actor.BuffManager.AddElement(BuffNames.Coordination, Origin.None);
                }

                return resultWorkOut;
            }
        }
        #endregion

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Overriden as a convenience function in order to call base.AddInteraction.
        /// </summary>
        public override void OnStartup()
        {
            // Registers the two workouts, the trainer interaction, the per-Sim queue menu and the
            // freak-out reaction. QueueTrainSimBB is not registered; it is only created by
            // QueueUpTrainSimBB.Run.
            AddInteraction(UseBarre.UseBarreSingleton);
            AddInteraction(WarmUp.UseBarreSingleton);
            AddInteraction(TrainSimBB.SingletonBB);
	        AddInteraction(QueueUpTrainSimBB.Singleton);

            AddInteraction(Sim.FreakOutAtObject.Singleton);
        }

        /// <summary>
        /// Maps a definition to the state machine state it plays. Only the warm-up definition gets
        /// WarmUp; every other definition falls through to Exercise.
        /// </summary>
        protected override string JazzStateName(Sim actor, InteractionDefinition definition)
        {
            if (definition is WarmUp.UseBarreDefinition)
            {
                return "WarmUp";
            }

            return "Exercise";
        }

        protected override string GetWorkoutStrengthName(Sim actor)
        {
            return LocalizeString(actor.IsFemale, "Exercise", new object[0]);
        }

        /// <summary>
        /// Routes the Sim to RoutingSlot_2 and returns false if RouteToSlotAndCheckInUse fails. The
        /// barre has no separate jig object, so workoutJig always comes back null.
        /// </summary>
        protected override bool SimRouteToAthleticObject(Sim actor, out IGameObject workoutJig)
        {
            workoutJig = null;

            if (!actor.RouteToSlotAndCheckInUse(this, Slot.RoutingSlot_2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Entering the state machine for a fitness workout.
        /// </summary>
        protected override StateMachineClient EnterStateMachineAndInitParameters(Sim actor, bool needClothingChange)
        {
            // The outfit changes only when the caller asks for it.
            if (needClothingChange)
            {
                actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWorkOut);
            }

            // Binds the Sim as actor x and the barre under the name balletBar. It then sets the
            // skill tier before entering SimEnter, so the entry animation already uses the right
            // tier. The acquired client is returned to the caller.
            StateMachineClient smc = StateMachineClient.Acquire(actor, StateMachineName, AnimationPriority.kAPDefault);
            smc.SetActor("x", actor);
            smc.SetActor(StateMachineTargetName, this);

            // Set the params.
            smc.SetParameter("skill", GetSkillLevel(actor));

            // Enter the SimEnter state.
            smc.EnterState("x", "SimEnter");

            return smc;
        }

        /// <summary>
        /// Exiting the state machine.
        /// </summary>
        protected override void RequestWorkOutExit(StateMachineClient smc)
        {
            // Request the SimExit state.
            smc.RequestState("x", "SimExit");
        }

        /// <summary>
        /// Re-reads the Sim's current levels and sets the skill tier again, so a level gained
        /// during the session can change the clips played.
        /// </summary>
        protected override void WorkOutLoopParameters(StateMachineClient smc, Sim actor)
        {
            smc.SetParameter("skill", GetSkillLevel(actor));
        }

        /// <summary>
        /// Scores the Sim as twice the ballet level plus the dance level, then maps the score to a
        /// tier. For example, ballet 3 and dance 2 score 8, which is expert; ballet 1 and dance 3
        /// score 5, which is normal; ballet 0 and dance 1 score 1, which is poor.
        /// </summary>
        private string GetSkillLevel(Sim actor)
        {
            // We determine this based upon 2 * the ballet skill level plus the dancing skill level.
            int eval = 0;

            // Ballet skill.
            int ballet = actor.SkillManager.GetSkillLevel( SkillNames.Ballet );
            // A level of zero or below adds nothing, so a missing skill cannot pull the score
            // down.
            if (ballet > 0)
            {
                eval = ballet * 2;
            }

            // Dancing skill.
            int dance = actor.SkillManager.GetSkillLevel( (SkillNames)kDanceSkillStoreGUID );
            if(dance > 0)
            {
                eval += dance;
            }

            // Thresholds are checked from highest to lowest, giving expert at 8 or more, skilled
            // at 6–7, normal at 4–5, novice at 2–3 and poor below 2.
            if (eval >= 8)
            {
                return "expert";
            }
            
            if (eval >= 6)
            {
                return "skilled";
            }
            
            if (eval >= 4)
            {
                return "normal";
            }
            
            if (eval >= 2)
            {
                return "novice";
            }
            
            return "poor";
        }

        /// <summary>
        /// Returns null for body builders, meaning no fatigue stage. For everyone else it builds a
        /// stage whose rate scales the workout commodity's update.
        /// </summary>
        protected override Stage ConfigureFatigueStage(Sim actor, Athletic athleticSkill, AthleticGameObject target, InteractionInstance inst)
        {
            if (athleticSkill != null)
            {
                if (athleticSkill.IsBodyBuilder())
                {
                    // No fatigue for Body Builders.
                    return null;
                }
            }

            // Each athletic level delays fatigue. With a per-level delay of 0.05, for example,
            // level 4 gives 1 - 0.2 = 0.8, and level 25 would give -0.25, which is clamped to 0.
            float rate = 1f;

            // I've factored in the athlete's athleticism here.
            if (athleticSkill != null)
            {
                rate = 1 - (target.AthleticTuning.DelayFatiguePercentagePerAthleticSkillLevel * athleticSkill.SkillLevel);
            }
            if (rate <= 0)
            {
                rate = 0;
            }

            // The trait multiplier is applied after the clamp, so the rate can never go below 0
            // here.
            if (actor.TraitManager.HasElement(TraitNames.Athletic))
            {
                rate *= TraitTuning.AthleticTraitSimFatigueMultiplier;
            }

            // Scales the instance's own WorkoutMaintenance update by the rate. A rate of 0
            // therefore stops fatigue building.
            float onChange = inst.GetCommodityUpdate(CommodityKind.WorkoutMaintenance) * rate;

            // The stage is tied to the JustExercised buff, the same buff whose presence greys out
            // both barre workouts in their Test methods.
            return new BuffStage(WorkOut.GetFatigueStageName(actor.IsFemale), CommodityKind.WorkoutMaintenance,
                BuffNames.JustExercised, DeltaStage.Direction.isIn, true, actor,
                onChange, true, true);
        }

        /// <summary>
        /// This is the text shown in the greyed-out tooltip when a workout's Test fails on
        /// JustExercised.
        /// </summary>
        protected override string GreyedInteractionName(Sim actor)
        {
            return LocalizeString(actor.IsFemale, "FailWorkOut", new object[] { actor });
        }

        /// <summary>
        /// The Sim is initiating the idle loop for the exercise.
        /// </summary>
        protected override void StartFitness(InteractionInstance instance)
        {
            // First set the start time of using this barre.
            mFitnessStartTime = SimClock.CurrentTime();

            // Look-ats are turned off, a muscle delta is added and a footprint that pushes other
            // Sims is enabled. StopFitness undoes each of these, so the two methods must stay
            // paired.
            Sim actor = instance.InstanceActor;

            // Don't allow them to look around.
            actor.LookAtManager.DisableLookAts();

            // I'm going to add an extra something to make the Sims more muscular while they're at the workout bench.
            actor.AddMuscleDelta(kDaysToReachMuscularShape);

            // Push sims.
            EnableFootprintAndPushSims(ResourceUtils.HashString32("pathingInUse_ftp"), actor);
        }

        /// <summary>
        /// Reverses StartFitness, then awards skill. Athletic strength time uses the hoursPassed
        /// value it is given, while dance skill uses the clock time since mFitnessStartTime.
        /// </summary>
        protected override void StopFitness(InteractionInstance instance, float hoursPassed)
        {
            DisableFootprint("pathingInUse_ftp");
            Sim actor = instance.InstanceActor;

            actor.LookAtManager.EnableLookAts();

            // Removes the muscle delta that StartFitness added through AddMuscleDelta.
            actor.ResetShapeDelta();

            Athletic athleticSkill = actor.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
            if (athleticSkill != null)
            {
                athleticSkill.AddStrengthTime(hoursPassed);
            }

            // A 90-minute session gives 1.5 hours, so 300 points at the default rate, and 90 whole
            // minutes for the barre counter. The minute count is truncated, so 90.9 minutes
            // becomes 90.
            float elapsedTime = SimClock.ElapsedTime(TimeUnit.Hours, mFitnessStartTime);
            int elapsedTimeMinutes = (int)SimClock.ElapsedTime(TimeUnit.Minutes, mFitnessStartTime);

            // Add dancing skill for the time spent at the barre.
            Skill danceSkill = actor.SkillManager.AddElement( (SkillNames)kDanceSkillStoreGUID );

            // AddElement may hand back null, in which case no dance skill points or minutes are
            // recorded.
            if (danceSkill != null)
            {
                //Train the skill based upon time spent.
                danceSkill.AddPoints(kDanceSkillPerSimHour * elapsedTime);

                // add the minutes training the skill, if the skill supports it
                MemberInfo[] members = danceSkill.GetType().GetMember("AddBarreMinutes");
                // AddBarreMinutes is looked up by name at run time. A skill type that defines it
                // receives the whole minutes as its only argument through InvokeMember, and a
                // skill type without it is skipped without an error.
                if (members.Length > 0)
                {
                    object[] args = { elapsedTimeMinutes };
                    danceSkill.GetType().InvokeMember("AddBarreMinutes", BindingFlags.InvokeMethod, null, danceSkill, args);
                }

            }
        }

        #region TrainSimBB

        /// <summary>
        /// The trainer's side of training. It waits for a trainee to be working out at the barre,
        /// moves nearby, plays the TrainSim animation loop, and boosts the trainee's gains while
        /// that loop runs.
        /// </summary>
        public class TrainSimBB : TrainSim
        {
            public static readonly InteractionDefinition SingletonBB = new DefinitionBB();

            /// <summary>
            /// Specialization of the TrainSim definition per object requirements.
            /// </summary>
            protected class DefinitionBB : InteractionDefinition<Sim, AthleticGameObject, TrainSimBB>
            {
                protected override string GetInteractionName(Sim a, AthleticGameObject target,
                    InteractionObjectPair interaction)
                {
                   // The name carries the first name of the other Sim on the barre, or an empty
                   // string when nobody else is using it.
                   Sim trainee = target.OtherActor(a);
                   if (trainee != null)
                   {
                      return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/AthleticGameObject/TrainSim:InteractionName", new object[] { trainee.SimDescription.FirstName });
                   }
                   else
                   {
                      return Localization.LocalizeString(a.IsFemale, "Gameplay/Abstracts/AthleticGameObject/TrainSim:InteractionName", new object[] { "" });
                   }
               }

                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Available only to a non-paparazzi actor whose athletic level meets
                    // TrainSim.AthleticSkillLevelGate, on an object that can train, while a
                    // non-paparazzi Sim is already using the barre.
                    if (RolePaparazzi.IsSimPaparazzi(a))
                    {
                        return false;
                    }

                    if (target.CanObjectTrainSim() && a.SkillManager.GetSkillLevel(SkillNames.Athletic) >= TrainSim.AthleticSkillLevelGate)
                    {
                        Sim trainee = target.OtherActor(a);
                        if (trainee != null)
                        {
                            if (!RolePaparazzi.IsSimPaparazzi(trainee))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// Applied as an added modifier of multiplier - 1. The default of 2 therefore adds 1 to
            /// the trainee's athletic gain modifier for the loop.
            /// </summary>
            [Tunable]
            [TunableComment(
                "Range: Positive floats.  Description:  When a Sim trains another Sim, the trained Sim's athletic skill rate increase will go up by the multiplier dictated by this tunable."
                )]
            private static float kAthleticSkillMultiplierOfTrainedSim = 2f;

            [Tunable]
            [TunableComment(
                "Range: Positive floats.  Description:  When a Sim trains another Sim, the trained Sim's body shape rate change will go up by the multiplier dictated by this tunable."
                )]
            private static float kBodyShapeMultiplierOfTrainedSim = 2f;

            /// <summary>
            /// Compared against the Sim minutes elapsed since the wait began. If no trainee has
            /// arrived by then, the trainer gives up.
            /// </summary>
            [Tunable]
            [TunableComment(
                "Range: Positive integers.  Description:  Time in Sim minutes that the training Sim will stand around and wait (after routing) for the trainee Sim."
                )]
            private static int kTimeToWaitForTrainee = 60;

            /// <summary>
            /// Measured in the same units as the loop's mLifeTime, which TrainSimDelegate divides
            /// by this value.
            /// </summary>
            [Tunable]
            [TunableComment( "Time between relationship increases." )]
            private static int kTimeBetweenRelationshipIncrease = 5;

            [Tunable]
            [TunableComment( "Amount of relationship increase" )]
            private static int kRelationshipIncrease = 1;

            /// <summary>
            /// Together with kTrainerMaxDistance, this defines the ring around the barre in which
            /// the trainer stands, used both for the waiting spot and for the training spot.
            /// </summary>
            [Tunable]
            [TunableComment( "Minimum distance for the trainer" )]
            private static float kTrainerMinDistance = 2f;

            [Tunable]
            [TunableComment( "Maximum distance for the trainer" )]
            private static float kTrainerMaxDistance = 2.5f;

            /// <summary>
            /// Started before the trainer routes to the training spot, so the outfit change can
            /// proceed during the walk. Run waits on it after arriving.
            /// </summary>
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            /// <summary>
            /// Counts the relationship boosts given so far, so each interval of loop time pays out
            /// at most once.
            /// </summary>
            private int mRelationshipIncreases;

            protected override bool Run()
            {
                // Trainee stays as preset when QueueUpTrainSimBB chose it. Otherwise it adopts
                // whoever else is on the barre now.
                Sim trainee = (Target as AthleticGameObject).OtherActor(Actor);

                if (Trainee == null)
                {
                    Trainee = trainee;
                }

                // This is the exercising Sim.
                if (trainee == null || trainee != Trainee)
                {
                    // Find a random place to stand, away from the barre.
                    Route route = Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.WaterOK, true); // to allow plan to setup, allow in water
                    // Plans to any point in the distance ring around the barre, facing it, on the
                    // barre's lot and in its room. This happens only when the expected trainee is
                    // not yet on the barre.
                    route.PlanToPointRadialRange(Target.Position, kTrainerMinDistance, kTrainerMaxDistance,
                        RouteDistancePreference.PreferAnywhere, RouteOrientationPreference.TowardsObject,
                        Target.LotCurrent.LotId, new int[] {Target.RoomId});
                    if (Actor.DoRoute(route) == false)
                    {
                        return false;
                    }
                }

                // Applies the tuning's look-at threshold for training while the trainer stands and
                // waits.
                Actor.LookAtManager.SetInteractionLookAtThreshold(Target.AthleticTuning.kLookAtThresholdForTrain);

                bool waiting = true;
                bool hasIdled = false;
                // Recorded in Sim minutes so the wait below can be compared with
                // kTimeToWaitForTrainee.
                float startTime = SimClock.ElapsedTime(TimeUnit.Minutes);

                // Wait until the trainee arrives.
                Sim traneeSim = null;
                // Waits in default-length steps until the expected trainee is using the barre. The
                // idle loop starts only once. The wait ends with Finished if the trainee has not
                // arrived within the allowed minutes, for example 61 minutes against the default
                // of 60, or if the trainee is on a different lot.
                while (waiting && !Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime,
                    ExitReason.MaskExitOnWaitForReroutes))
                {
                    if (!hasIdled)
                    {
                        Actor.LoopIdle();
                        hasIdled = true;
                    }

                    traneeSim = (Target as AthleticGameObject).OtherActor(Actor);
                    if ((traneeSim != null) && (traneeSim == Trainee))
                    {
                        waiting = false;
                    }
                    else
                    {
                        float elapsedtime = SimClock.ElapsedTime(TimeUnit.Minutes) - startTime;
                        if (elapsedtime > kTimeToWaitForTrainee || Trainee.LotCurrent != Actor.LotCurrent)
                        {
                            // If trainee never showed up, then exit.
                            Actor.AddExitReason(ExitReason.Finished);
                            return false;
                        }
                    }
                }

                // A second, narrower route to the training spot is planned. If planning yields no
                // route, a route-failure reaction plays and the interaction ends.
                Route findRoute = FindRouteForTrainer();
                if (findRoute == null)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.GoingToWorkOut);
                mSwitchOutfitHelper.Start();
                // Route to this new spot.
                if (Actor.DoRoute(findRoute) == false)
                {
                    return false;
                }

                mSwitchOutfitHelper.Wait(true);

                // The trainee may have stopped while the trainer walked over, so training starts
                // only if a workout is still running.
                if (!(Trainee.CurrentInteraction is WorkOut))
                {
                    return false;
                }

                // Training requires the trainee to be the barre's only user.
                if (Target.ActorsUsingMe.Count > 1)
                {
                    return false;
                }

                StandardEntry();
                base.EnterStateMachine("TrainSim", "Enter", "x");

                // True when no outfit change is coming, that is, when the trainer is already
                // dressed for working out.
                base.SetParameter( "IsCurrentOutfitAthletic", !mSwitchOutfitHelper.WillChange );
                mSwitchOutfitHelper.AddScriptEventHandler(this);

                // Add the skill rate increase.
                traneeSim.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, kAthleticSkillMultiplierOfTrainedSim - 1);
                // The athletic gain modifier and the shape multiplier are both raised by
                // multiplier - 1 for the duration of the loop. Both are lowered by the same
                // amounts after DoLoop returns, so the two calls must stay balanced.
                traneeSim.SimDescription.UpdateShapeDeltaMultiplier(kBodyShapeMultiplierOfTrainedSim - 1);

                AnimateSim("TrainSim");
                BeginCommodityUpdates();
                // Runs TrainSimDelegate on each pass until an exit reason is set, and the loop's
                // outcome becomes the interaction's result.
                bool result = DoLoop(ExitReason.MaskExitOnWaitForReroutes, TrainSimDelegate, mCurrentStateMachine);

                traneeSim.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic,
                    kAthleticSkillMultiplierOfTrainedSim - 1);
                traneeSim.SimDescription.UpdateShapeDeltaMultiplier(-(kBodyShapeMultiplierOfTrainedSim - 1));

                AnimateSim("Exit");
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            /// <summary>
            /// Ends training once the trainee leaves its workout. On each call it reports training
            /// time to the event system and may give one relationship boost.
            /// </summary>
            private void TrainSimDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Check to see if the trainee is still working.
                if (!(Trainee.CurrentInteraction is WorkOut))
                {
                    // If the trainee was done with their workout exit out.
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Event: We evaluate athleticism while being trained.
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kEvaluatingSkillTrainingWithAnotherSim, Actor,
                    (Target as AthleticGameObject).OtherActor(Actor), loopData.mDeltaTime));

                // Relationship increase.
                int currentTime = (int)loopData.mLifeTime;
                // Example with an interval of 5 and one boost already given: a lifetime of 12.7
                // truncates to 12, and 12 / 5 = 2 is greater than 1, so the count becomes 2 and
                // one boost is applied. Only one boost can happen per call.
                if ((currentTime / kTimeBetweenRelationshipIncrease) > mRelationshipIncreases)
                {
                    mRelationshipIncreases++;
                    if (Trainee != null)
                    {
                        // The trainer's liking for the trainee rises, and so does a friendly
                        // short-term context between them.
                        Relationship trainNeeRelationship = Relationship.Get(Actor, Trainee, true);

                        // Update the LTR liking.
                        trainNeeRelationship.LTR.UpdateLiking(kRelationshipIncrease);

                        // Update the short term context.
                        trainNeeRelationship.UpdateSTCFromOutsideConversation(Actor, Trainee,
                            CommodityTypes.Friendly, kRelationshipIncrease);
                    }
                }
            }

            /// <summary>
            /// Plans a route to the same distance ring, but restricted around the barre's
            /// SideVector using the 30f argument, with water disallowed, on the barre's lot and in
            /// its room. It only plans; Run performs the route.
            /// </summary>
            private Route FindRouteForTrainer()
            {
                // Find the route for the trainer.
                Route newRoute = Actor.CreateRoute();
                newRoute.SetOption(Route.RouteOption.WaterOK, false);
                newRoute.PlanToPointRadialRange(Target.Position, kTrainerMinDistance, kTrainerMaxDistance, Target.SideVector, 
                    30f, RouteDistancePreference.PreferAnywhere, RouteOrientationPreference.TowardsObject,
                    Target.LotCurrent.LotId, new int[] {Target.RoomId});

                Route retVal = newRoute;
                return retVal;
            }
        }

        #region QueueTrainSim

        /// <summary>
        /// Uses TrainSimBB's Run unchanged. Its Test always passes, because DefinitionBB.Test
        /// requires someone already on the barre, and when the training is queued the trainee has
        /// not yet arrived.
        /// </summary>
        protected class QueueTrainSimBB : TrainSimBB
        {
            public static readonly InteractionDefinition Singleton = new QueueDefinition();

            protected class QueueDefinition : DefinitionBB
            {
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Offers one menu entry per Sim that could be trained. Running an entry queues a barre
        /// workout on that Sim and a trainer interaction on the actor.
        /// </summary>
        public class QueueUpTrainSimBB : ImmediateInteraction<Sim, AthleticGameObject>
        {
            private const string sLocalizationKey = "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim";

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Within this class this method hides the barre's own LocalizeString and resolves keys
            /// under the shared AthleticGameObject QueueUpTrainSim path.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return
                    Localization.LocalizeString(isFemale,
                        "Gameplay/Abstracts/AthleticGameObject/QueueUpTrainSim:" + name, parameters);
            }

            protected override bool Run()
            {
                // TrainableSim comes from the per-Sim definition built in AddInteractions. The
                // registered Singleton uses the parameterless constructor, so its TrainableSim is
                // null and Run returns false.
                Sim traineeSim = (InteractionDefinition as Definition).TrainableSim;
                if (traineeSim != null)
                {
                    // Both instances are created with the actor's inherited priority, so the
                    // trainee's workout and the trainer's session are queued together.
                    traineeSim.InteractionQueue.Add(UseBarre.UseBarreSingleton.CreateInstance(Target, traineeSim, Actor.InheritedPriority(), false,
                        true));
                    TrainSimBB trainInstance =
                        QueueTrainSimBB.Singleton.CreateInstance(Target, Actor, Actor.InheritedPriority(), false,
                            true) as TrainSimBB;
                    // Presetting Trainee makes TrainSimBB.Run wait for this particular Sim, rather
                    // than for whoever happens to be on the barre.
                    trainInstance.Trainee = traineeSim;
                    Actor.InteractionQueue.Add(trainInstance);

                    return true;
                }

                return false;
            }

            public sealed class Definition : ImmediateInteractionDefinition<Sim, AthleticGameObject, QueueUpTrainSimBB>
            {
                public string MenuText = string.Empty;

                public string[] MenuPath;

                public Sim TrainableSim;

                /// <summary>
                /// Used for the registered Singleton. It leaves MenuPath and TrainableSim null and
                /// MenuText empty.
                /// </summary>
                public Definition()
                {
                }

                public Definition(string menuText, string[] menuPath, Sim trainableSim)
                {
                    MenuText = menuText;
                    MenuPath = menuPath;
                    TrainableSim = trainableSim;
                }

                public Definition(Sim trainableSim)
                {
                    TrainableSim = trainableSim;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// For example, on a lot with the actor, a teen, a toddler and a service Sim, only
                /// the teen gets an entry. ChildOrAbove excludes the toddler and the null Service
                /// check excludes the service Sim. Each entry shows the Sim's first name under the
                /// TrainSimMenuText submenu.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, AthleticGameObject target,
                    List<InteractionObjectPair> results)
                {
                    // Find the sims on the same lot who can be trained.
                    List<Sim> actors = actor.LotCurrent.GetSims();
                    foreach (Sim sim in actors)
                    {
                        if (actor != sim)
                        {
                            if (sim.SimDescription.ChildOrAbove && sim.Service == null)
                            {
                                results.Add(new InteractionObjectPair(
                                    new Definition(sim.SimDescription.FirstName,
                                        new string[] {LocalizeString(actor.IsFemale, "TrainSimMenuText")}, sim), iop.Target));
                            }
                        }
                    }
                }

                protected override string GetInteractionName(Sim a, AthleticGameObject target,
                    InteractionObjectPair interaction)
                {
                    return MenuText;
                }

                /// <summary>
                /// Passes only when the player chose the entry, the barre is empty, the object can
                /// train and the actor meets the athletic gate. The final answer is UseBarre's own
                /// Test run for the chosen trainee on this barre.
                /// </summary>
                protected override bool Test(Sim a, AthleticGameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.CanObjectTrainSim() &&
                        a.SkillManager.GetSkillLevel(SkillNames.Athletic) >= TrainSim.AthleticSkillLevelGate)
                    {
                        if (target.ActorsUsingMe.Count == 0)
                        {
                            if (!isAutonomous)
                            {
                                return UseBarre.UseBarreSingleton.CreateInstance(target, TrainableSim, a.InheritedPriority(), false,
                                    true).Test();
                            }
                        }
                    }

                    return false;
                }
            }
        }

        #endregion

        #endregion
    }
}
