/*
 * Implements an arcade basketball machine that sims play alone or as a timed challenge against a
 * second sim on a nearby machine. Each game is a FreethrowGame that loops shot by shot:
 * ShouldMakeBasket rolls against skill-based odds, UpdateScoreFX redraws two digit effects, and a
 * streak of baskets adds an on-fire buff and a ball trail. ChallengePlayer picks a partner, finds
 * a second arcade with FindBestArcade and queues two linked FreethrowGame instances, one marked as
 * leader. The linked games start each other through their mRaceReady flags, and at the end the
 * leader alone applies the shared relationship and social results. A debug ForceShot interaction
 * can fix every shot's outcome on a machine.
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
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using static Sims3.UI.ObjectPicker;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Arcade object that owns the score digit effects, the ball trail effect and the alarm that
    /// clears the score display after the machine has been idle.
    /// </summary>
    [RuntimeExport]
    public class BBallArcade : GameObject
    {
		
        public const ulong kGuidBBArcade_OnFire = 11132721365296021537UL;
        /// <summary>
        /// Strips the leading "Sims3." and turns dots into slashes, giving the key prefix
        /// "Store/Objects/BBallArcade".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/BBallArcade";

        /// <summary>
        /// Length of the single timed stage; when it completes, the shot loop in FreethrowGame.Run
        /// ends.
        /// </summary>
        [Tunable]
        [TunableComment("Length of game in sim minutes")]
        static float kGameLengthInMinutes = 30.0f;

        /// <summary>
        /// Percent chance per shot, indexed by the Logic or VideoGaming skill level read in
        /// ShouldMakeBasket, so level 0 gives 15 and level 4 gives 35.
        /// </summary>
        [Tunable]
        [TunableComment("Odds of making baskets at various skill levels")]
        static float[] kBasketOdds = { 15.0f, // Novice
                                       20.0f,
                                       25.0f,
                                       30.0f,
                                       35.0f,
                                       40.0f,
                                       45.0f,
                                       50.0f, // Seasoned
                                       55.0f,
                                       60.0f,
                                       65.0f,
                                       70.0f }; // Expert

        /// <summary>
        /// Strict upper bound on the distance FindBestArcade accepts for a partner machine.
        /// </summary>
        [Tunable]
        [TunableComment("Positive float. Max distance second arcade can to be to compete. In meters")]
        static float kMaxDistanceBetwenArcades = 10f;

        /// <summary>
        /// Compared with the wait loop's lifetime in RaceWaitDelegate; when it is reached, the race
        /// start is abandoned.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait for another player")]
        static float kMaxTimeWaitForRace = 60f;

		
		[TunableComment("Social bump to give for completing a game challenge against opponent.")]
        [Tunable]
        static float kChallengeGameSocialBoost = 20f;

        [Tunable]
        [TunableComment("Relationship bump to give for completing a challenge against opponent.")]
        static float kChallengeGameRelationshipBoost = 10f;

        /// <summary>
        /// Once mScoreStreak reaches this, the next shot begins with the on-fire buff and the ball
        /// trail.
        /// </summary>
        [TunableComment("Streak length to get on fire buff")]
        [Tunable]
        static float kScoreStreakLength = 3f;

        /// <summary>
        /// A solo game ending with at least this many baskets plays the win animation.
        /// </summary>
        [TunableComment("Minimum score to get sirens on single player")]
        [Tunable]
        static float kScoreToWinSinglePlayer = 7f;
		
		
		/// <summary>
		/// Outcome override for every shot on one machine, set by the ForceShot debug interactions
		/// and read first in ShouldMakeBasket.
		/// </summary>
		public enum ForcedShotStyle
        {
            Random,
            AlwaysMiss,
            AlwaysScore
		}
		
		public ForcedShotStyle mForcedShotStyle;

        /// <summary>
        /// Only slots 0 (tens) and 1 (ones) are filled and cleared by UpdateScoreFX and
        /// StopScoreFX.
        /// </summary>
        VisualEffect[] mScoreDigits = new VisualEffect[4];

        /// <summary>
        /// Trail effect attached to the ball while the player is on fire; null when none is
        /// showing.
        /// </summary>
        VisualEffect mTrailEffect;

        /// <summary>
        /// Prefixes the entry name with sLocalizationKey before the game localization lookup.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// One play session at the machine, either solo or one side of a linked challenge.
        /// </summary>
        private sealed class FreethrowGame : Interaction<Sim, BBallArcade>
        {
            private ObjectGuid mBallGuid;

            /// <summary>
            /// Set by the linked partner's Run when it reaches the race start; this game's wait
            /// loop ends when it turns true.
            /// </summary>
            public bool mRaceReady = false;

            /// <summary>
            /// Set only on the instance ChallengePlayer queues for the challenger, so the shared
            /// end-of-race results run once.
            /// </summary>
            public bool mRaceLead = false;

            /// <summary>
            /// Baskets made in this session; the partner reads it when comparing results.
            /// </summary>
            public int mScore = 0;

            /// <summary>
            /// Consecutive baskets; any miss resets it to zero.
            /// </summary>
            public int mScoreStreak = 0;

            public static readonly InteractionDefinition Singleton = new Definition();

            private ObjectSound mSoundHandle;

            public sealed class Definition : InteractionDefinition<Sim, BBallArcade, FreethrowGame>
            {
                /// <summary>
                /// True for the challenge versions created by ChallengePlayer; the default
                /// Singleton is the solo game.
                /// </summary>
                public bool mIsRace;

                public Definition()
                {
                }

                public Definition(bool isRace)
                {
                    mIsRace = isRace;
                }

                protected override bool Test(Sim a, BBallArcade target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BBallArcade target, InteractionObjectPair iop)
                {
                    if (mIsRace)
                    {
                        return LocalizeString(actor.IsFemale, "Challenge", new object[0]);
                    }

                    return LocalizeString(actor.IsFemale, "FreeThrow", new object[] { actor });
                }
            }

            /// <summary>
            /// Called on each tick of the pre-game wait. Adding the Canceled exit reason ends
            /// DoLoop, whether the partner signalled readiness, the wait timed out, or the partner
            /// is gone or cancelled; Run removes that reason afterwards.
            /// </summary>
            void RaceWaitDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (mRaceReady || loopData.mLifeTime >= kMaxTimeWaitForRace || LinkedInteractionInstance == null || LinkedInteractionInstance.Cancelled) {
                    Actor.AddExitReason(ExitReason.Canceled);
                    return;
                }
            }

            /// <summary>
            /// Uses one timed stage so ActiveStage.IsComplete can end the shot loop after
            /// kGameLengthInMinutes.
            /// </summary>
            public override void ConfigureInteraction()
            {
				var timedStage = new TimedStage(GetInteractionName(), kGameLengthInMinutes, false, true, true);
                this.Stages = new List<Stage>
                {
                    timedStage
                };
            }

            /// <summary>
            /// Handler for script event 1001 from the state machine; starts the looping song on the
            /// arcade.
            /// </summary>
            private void StartPlayAudio(StateMachineClient sender, IEvent evt)
            {
                this.mSoundHandle = new ObjectSound(this.Target.ObjectId, "bball_arcade_song");
                this.mSoundHandle.StartLoop();
            }

            /// <summary>
            /// Handler for script event 1002; disposes the song handle and clears it so a repeat
            /// event does nothing.
            /// </summary>
            private void StopPlayAudio(StateMachineClient sender, IEvent evt)
            {
                if (mSoundHandle != null)
                {
                    mSoundHandle.Dispose();
                    mSoundHandle = null;
                }
            }

            /// <summary>
            /// Routes to the machine, spawns the ball prop and, for a race, waits for the partner.
            /// It then runs the shot loop until the stage ends or the sim is pulled away, plays the
            /// outcome and returns false when a race had no linked partner.
            /// </summary>
            protected override bool Run()
            {
                // Fails without entering the state machine if the routing slot cannot be reached
                // or is in use.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_7))
                {
                    return false;
                }

                StandardEntry();

                this.EnterStateMachine("bball_arcade_store", "SimEnter", "x", "arcadeBasketball");
                Actor.ClearExitReasons();

                // The ball is created out of the world and then handed to the state machine as a
                // prop actor, so the animations position it.
                mBallGuid = GlobalFunctions.CreateProp("basketballArcadeBall", ProductVersion.StoreLifestyle, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                var ball = GameObject.GetObject(mBallGuid);
                if (ball != null)
                {
                    ball.AddToUseList(Actor);
                }

                mCurrentStateMachine.SetPropActor("BBhoopBasketball", mBallGuid);

                AddPersistentScriptEventHandler(1001u, StartPlayAudio);          
                AddPersistentScriptEventHandler(1002u, StopPlayAudio);
				
				// Shows 00 on the display before the game, since mScore is still zero.
				UpdateScoreFX(Target, mScore);

				// Becomes the return value of Run; it is cleared only when a race has no linked
				// FreethrowGame.
				bool commodityUpdatesStarted = true;
                bool isRace = (InteractionDefinition as Definition).mIsRace;
                if (isRace)
                {
                    // Only the leader's LinkedInteractionInstance is set by ChallengePlayer; each
                    // side marks the other ready, so the game starts only after both have reached
                    // this point.
                    var freeThrowInteraction = LinkedInteractionInstance as FreethrowGame;
                    if (freeThrowInteraction != null) {
						freeThrowInteraction.mRaceReady = true;
						AnimateSim("WaitForPlayer");
                        DoLoop(ExitReason.Default, RaceWaitDelegate, mCurrentStateMachine);
                        // Removes the exit reason RaceWaitDelegate added, so it does not end the
                        // shot loop below.
                        Actor.RemoveExitReason(ExitReason.Canceled);
					}
					else
					{
						commodityUpdatesStarted = false;
					}

                }

                // A race whose wait timed out or whose partner left skips play entirely and goes
                // straight to exit.
                if ((!isRace) || (isRace && mRaceReady))
                {
					// Teens and older use Logic, younger sims use VideoGaming, matching the skill
					// ShouldMakeBasket reads for the shot odds.
					if(Actor.SimDescription.TeenOrAbove)
					{
						if(!Actor.SkillManager.HasElement(SkillNames.Logic))
						{
							Actor.SkillManager.AddElement(SkillNames.Logic);
						}
					}
					else
					{
						if(!Actor.SkillManager.HasElement(SkillNames.VideoGaming))
						{
							Actor.SkillManager.AddElement(SkillNames.VideoGaming);
						}
					}
					
                    BeginCommodityUpdates();
					
                    UpdateScoreFX(Target, mScore);
                    AnimateSim("StartGame");
                    AnimateSim("Idle");

                    StartStages();

                    do
                    {
                        // Checked before each shot, so after three baskets in a row the fourth
                        // shot is taken on fire.
                        if (mScoreStreak >= kScoreStreakLength)
                        {
                            Actor.BuffManager.AddElementPaused(BuffNames.BBArcade_OnFire, Origin.None);
                            // Replaces any trail still showing and attaches a new one to the ball
                            // for this shot.
                            Target.TrailVFXStart(mBallGuid);
                        }

						if (Target.ShouldMakeBasket(Actor))
                        {
                            AnimateSim("Score");
                            mScore++;
                            mScoreStreak++;
                            UpdateScoreFX(Target, mScore);
                        }
                        else
                        {
                            AnimateSim("Miss");
                            mScoreStreak = 0;
                            // Missing ends the streak, so the on-fire buff is removed right away.
                            Actor.BuffManager.RemoveElement(kGuidBBArcade_OnFire);
                        }
                        // The trail lasts only through the shot animation; it is re-added on the
                        // next pass if the streak still qualifies.
                        Target.TrailVFXEnd();
                        AnimateSim("Idle");
                        UpdateScoreFX(Target, mScore);
                    }
                    // The loop ends on any exit reason, a cancel, the timed stage completing, or a
                    // carpool pickup queued for the sim.
                    while (Actor.ExitReason == ExitReason.None && !Cancelled && !ActiveStage.IsComplete(this) &&
                        !Actor.InteractionQueue.HasInteractionOfType(typeof(CarpoolManager.GetInCarpool)));

                    EndCommodityUpdates(commodityUpdatesStarted);
					
                    AnimateSim("EndGame");

                }

                if (isRace && mRaceReady)
                {
                    var freeThrowInteraction = LinkedInteractionInstance as FreethrowGame;
                    if(freeThrowInteraction != null)
					{
						// Pauses before reading the partner's mScore, which the partner's own game
						// may still be changing.
						Simulator.Sleep(60u);
						
						// Both games reach this point; only the leader's applies the shared results, so
						// each is given once.
						if (mRaceLead)
						{
							// The relationship type is read before the liking change so the social
							// feedback can report any move from the old type to the new one.
							LongTermRelationshipTypes origLTR = Relationship.GetLongTermRelationship(Actor, freeThrowInteraction.Actor);
							Relationship relationship3 = Actor.GetRelationship(freeThrowInteraction.Actor, true);
						
							relationship3.LTR.UpdateLiking(kChallengeGameRelationshipBoost);
						
							LongTermRelationshipTypes newLTR = relationship3.CurrentLTR;
						
							SocialComponent.SetSocialFeedbackForActorAndTarget((CommodityTypes.BBthrowing), Actor, freeThrowInteraction.Actor, true, 0, origLTR, newLTR);
						
							freeThrowInteraction.Actor.Motives.ChangeValue(CommodityKind.Socializing, kChallengeGameSocialBoost);
							Actor.Motives.ChangeValue(CommodityKind.Socializing, kChallengeGameSocialBoost);
							EventTracker.SendEvent(EventTypeId.kBasketballArcadeGameFinished, Actor, freeThrowInteraction.Actor);
							EventTracker.SendEvent(EventTypeId.kBasketballArcadeGameFinished, freeThrowInteraction.Actor, Actor);
						}
						
						// A tie counts as a loss for both sides; for example 5 to 5 sends the
						// defeat event and plays LostChallenge for each sim.
						if(mScore > freeThrowInteraction.mScore)
						{
							EventTracker.SendEvent(EventTypeId.kBasketballArcadeVictory, Actor, freeThrowInteraction.Actor);
							EventTracker.SendEvent(EventTypeId.kWonBasketballArcadeChallenge, Actor, freeThrowInteraction.Actor);
																					
							AnimateSim("WonChallenge");
						}
						else
						{
							EventTracker.SendEvent(EventTypeId.kBasketballArcadeDefeat, Actor, freeThrowInteraction.Actor);
							
							AnimateSim("LostChallenge");
						}
						
					}

                }

                if (!isRace)
                {
                    // With the default of 7, a solo game of 7 or more baskets plays WonChallenge
                    // and 6 or fewer plays LostChallenge.
                    if(mScore >= kScoreToWinSinglePlayer)
					{
						AnimateSim("WonChallenge");
					}
					else
					{
						AnimateSim("LostChallenge");
					}
                }

                AnimateSim("SimExit");
                StandardExit();

                return commodityUpdatesStarted;
            }

            /// <summary>
            /// Runs however the game ended. It unpauses the on-fire buff added paused during play,
            /// and hides, unparents and destroys the ball prop if it still exists.
            /// </summary>
            public override void Cleanup()
            {
                Actor.BuffManager.UnpauseBuff(kGuidBBArcade_OnFire);

                var ball = GameObject.GetObject(mBallGuid);
                if (ball != null)
                {
                    ball.SetOpacity(0f, 0f);
                    ball.UnParent();
                    ball.Destroy();
                }
                base.Cleanup();
            }
        }


        /// <summary>
        /// Picks an opponent, finds a second arcade, and queues a linked pair of race games for
        /// both sims.
        /// </summary>
        private sealed class ChallengePlayer : Interaction<Sim, BBallArcade>
        {
            /// <summary>
            /// Sim to challenge; when null, Run fills it from the picker selection or a random
            /// candidate.
            /// </summary>
            public Sim OtherSim;

			protected override bool Run()
            {
				if(OtherSim == null)
				{
					SimDescription description = GetSelectedObject() as SimDescription;
					
                    if (description == null)
                    {
                        // No picker selection, so a random eligible sim on the arcade's lot is
                        // chosen; with none, the interaction fails.
                        var random2SimDescriptions = Definition.FindPossiblePlayer2s(Actor, Target.LotCurrent);

                        if (random2SimDescriptions.Count == 0)
                        {
                            return false;
                        }

                        description = RandomUtil.GetRandomObjectFromList(random2SimDescriptions);
                    }

                    // Only instantiated sims can play; a description with no created sim fails the
                    // interaction.
                    OtherSim = description.CreatedSim;
					
					if(OtherSim == null)
                    {
                        return false;
                    }
				}

                // The opponent's machine is chosen relative to this arcade and the actor's current
                // lot.
                BBallArcade nextarcade = Target.FindBestArcade(Actor);

                if (nextarcade == null)
                {
                    return false;
                }
			
                var raceParameters1 = new InteractionInstanceParameters(new InteractionObjectPair(new FreethrowGame.Definition(true), Target), Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                FreethrowGame freeThrowyInteraction = FreethrowGame.Singleton.CreateInstanceFromParameters(ref raceParameters1) as FreethrowGame;

                // Marks the challenger's game as the one that applies shared results when the race
                // ends.
                freeThrowyInteraction.mRaceLead = true;
				
                Actor.InteractionQueue.AddNext(freeThrowyInteraction);

                var raceParameters2 = new InteractionInstanceParameters(new InteractionObjectPair(new FreethrowGame.Definition(true), nextarcade), OtherSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                var otherInteraction = FreethrowGame.Singleton.CreateInstanceFromParameters(ref raceParameters2);

                OtherSim.InteractionQueue.AddNext(otherInteraction);

                // Only the leader is linked here; each FreethrowGame reaches its partner through
                // this link when it runs.
                freeThrowyInteraction.LinkedInteractionInstance = otherInteraction;                
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, BBallArcade, ChallengePlayer>
            {
                /// <summary>
                /// Filled by Test and later shown by PopulatePieMenuPicker, so the picker lists the
                /// sims found when the menu was tested.
                /// </summary>
                List<SimDescription> mSimPickerList = new List<SimDescription>();

                public Definition()
                {
                }

                protected override string GetInteractionName(Sim actor, BBallArcade target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Challenge", new object[0]) + Localization.Ellipsis;
                }

                /// <summary>
                /// Greys out the menu entry, with a tooltip, when there is no one to challenge or
                /// no second arcade nearby.
                /// </summary>
                protected override bool Test(Sim a, BBallArcade target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    mSimPickerList = Definition.FindPossiblePlayer2s(a, target.LotCurrent);
                    if (mSimPickerList.Count == 0)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoOneToPlayWithGreyedOutTooltip", new object[] { a }));
                        return false;
                    }
					
					if(target.FindBestArcade(a) == null)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoArcadeToRaceGreyedOutTooltip", new object[] { a }));
						return false;
					}
					
					return true;
                }

                /// <summary>
                /// Collects sims on the lot other than the actor that are human, not on a service,
                /// and child or older.
                /// </summary>
                public static List<SimDescription> FindPossiblePlayer2s(Sim Actor, Lot lot)
                {
                    List<SimDescription> list = new List<SimDescription>();
                    foreach (Sim current in lot.GetSims())
                    {
                        if (current != Actor && current.IsHuman && current.Service == null)
                        {
                            SimDescription simDescription = current.SimDescription;
                            if (simDescription != null && simDescription.ChildOrAbove)
                            {
                                list.Add(simDescription);
                            }
                        }
                    }
                    return list;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Exactly one opponent can be selected from the picker.
                    NumSelectableRows = 1;
                    PopulateSimPicker(ref parameters, out listObjs, out headers, mSimPickerList, false);
                }

            }
        }

        /// <summary>
        /// Debug interaction that sets the forced shot style on the arcade; the setting stays until
        /// another ForceShot changes it.
        /// </summary>
        private sealed class ForceShot : ImmediateInteraction<IActor, BBallArcade>
        {
            public static readonly InteractionDefinition SingletonRandom = new Definition(ForcedShotStyle.Random);

            public static readonly InteractionDefinition SingletonAlwaysMiss = new Definition(ForcedShotStyle.AlwaysMiss);

            public static readonly InteractionDefinition SingletonAlwaysScore = new Definition(ForcedShotStyle.AlwaysScore);

            protected override bool Run()
            {
                var definition = InteractionDefinition as Definition;
                if (definition != null)
                {
                    Target.mForcedShotStyle = definition.mShotStyle;
                }
                return true;
            }

            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<IActor, BBallArcade, ForceShot>
            {
                public ForcedShotStyle mShotStyle;

                public Definition()
                {
                }

                public Definition(ForcedShotStyle style)
                {
                    mShotStyle = style;
                }

                protected override string GetInteractionName(IActor a, BBallArcade target, InteractionObjectPair interaction)
                {
                    // The menu shows the enum name, such as AlwaysScore.
                    return mShotStyle.ToString();
                }

                protected override bool Test(IActor a, BBallArcade target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        public BBallArcade()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers the solo game and the challenge; ForceShot is added only through
        /// AddDebugInteractions.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(FreethrowGame.Singleton);
            AddInteraction(ChallengePlayer.Singleton);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(ForceShot.SingletonRandom);
            debugInteractions.Add(ForceShot.SingletonAlwaysMiss);
            debugInteractions.Add(ForceShot.SingletonAlwaysScore);
            base.AddDebugInteractions(debugInteractions);
        }

        /// <summary>
        /// Removes the score digits and any pending clear-display alarm before destroying the
        /// object.
        /// </summary>
        public override void Dispose()
        {
            StopScoreFX(this);
            KillHighScoreAlarm();
            Destroy();
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            StopScoreFX(this);
            base.DoReset(resetInformation);
        }

        public override void OnReplace()
        {
            StopScoreFX(this);
            base.OnReplace();
        }

        /// <summary>
        /// A charred machine drops its display and alarm; FindBestArcade also skips charred
        /// machines.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            base.OnCharredChanged(charred);
            if (charred)
            {
                StopScoreFX(this);
                KillHighScoreAlarm();
            }
        }

        /// <summary>
        /// Returns the nearest other unused, uncharred arcade on the sim's lot in the same room and
        /// within kMaxDistanceBetwenArcades. If all qualifying machines are in use, it returns the
        /// nearest of them. For example, with machines at 3 m (in use) and 6 m (free), it returns
        /// the 6 m one, and null when none qualify.
        /// </summary>
        public BBallArcade FindBestArcade(Sim sim)
        {
            List<KeyValuePair<BBallArcade, float>> list = new List<KeyValuePair<BBallArcade, float>>();
            List<BBallArcade> list2 = new List<BBallArcade>(sim.LotCurrent.GetObjects<BBallArcade>());

            foreach (BBallArcade current in list2)
            {
                if (this != current && RoomId == current.RoomId && !current.Charred)
                {
                    float distanceToObject = GetDistanceToObject(current);
                    if (distanceToObject < kMaxDistanceBetwenArcades)
                    {
                        list.Add(new KeyValuePair<BBallArcade, float>(current, distanceToObject));
                    }
                }
            }

            BBallArcade result = null;
            if (list.Count > 0)
            {
                list.Sort(new Comparison<KeyValuePair<BBallArcade, float>>(ArcadeSorter));

                result = list[0].Key;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Key.UseCount == 0)
                    {
                        result = list[i].Key;
                        break;
                    }
                }
            }

            return result;
        }
		
		/// <summary>
		/// Orders candidates by ascending distance, so the first list entry is the nearest.
		/// </summary>
		private static int ArcadeSorter(KeyValuePair<BBallArcade, float> x, KeyValuePair<BBallArcade, float> y)
        {
            if (x.Value < y.Value)
            {
                return -1;
            }

            if (x.Value == y.Value)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// AlwaysScore and AlwaysMiss override the roll. Otherwise the sim's Logic level (teen or
        /// older) or VideoGaming level (younger) indexes kBasketOdds, and a sim without that skill
        /// uses level 0.
        /// </summary>
        private bool ShouldMakeBasket(Sim actor)
        {
            if (mForcedShotStyle == ForcedShotStyle.AlwaysScore)
            {
                return true;
            }

            if (mForcedShotStyle == ForcedShotStyle.AlwaysMiss)
            {
                return false;
            }

            int basketSkill = 0;
            if(actor.SimDescription.TeenOrAbove)
			{
				if(actor.SkillManager.HasElement(SkillNames.Logic))
				{
					basketSkill = actor.SkillManager.GetElement(SkillNames.Logic).SkillLevel;
				}
			}
			else if(actor.SkillManager.HasElement(SkillNames.VideoGaming))
			{
				basketSkill = actor.SkillManager.GetElement(SkillNames.VideoGaming).SkillLevel;
			}

			if(basketSkill > kBasketOdds.Length)
			{
				basketSkill = kBasketOdds.Length - 1;
            }
            if (basketSkill < 0)
            {
                basketSkill = 0;
            }
            float chanceToScore = kBasketOdds[basketSkill];
            // The value is a percentage; at skill level 7 the roll succeeds 50 percent of the
            // time.
            bool flag = RandomUtil.RandomChance(chanceToScore);
            return flag;
        }
		
		/// <summary>
		/// Stops and disposes the two digit effects and nulls their slots, so calling it again does
		/// nothing.
		/// </summary>
		private static void StopScoreFX(BBallArcade target)
        {
            for (int i = 0; i < 2; i++)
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
        /// Redraws the display from scratch. The score is clamped to 0 through 99 and written as
        /// two characters, so 7 yields the effects with suffixes t_0 and o_7, and 123 shows as 99.
        /// Each call also resets the alarm that clears the display later.
        /// </summary>
        private static void UpdateScoreFX(BBallArcade target, int score)
        {
            string[] scorePrefix = { "t", "o" };

            StopScoreFX(target);

            score = MathUtils.Clamp(score, 0, 99);
            string text = score.ToString();
            if (score < 10)
            {
                text = "0" + text; //Prepend "0" so that a single-digit score still fills both digits
            }

            // Loop to create effects for the ten and one score digits.
            for (int i = 0; i < 2; i++)
			{
				// Builds the effect name from the digit position prefix and that position's
				// character of the padded score.
				string scoreName = "store_basketballArcade_score_" + scorePrefix[i] + "_" + text[i];

                target.mScoreDigits[i] = VisualEffect.Create(scoreName);
                target.mScoreDigits[i].ParentTo(target, (Slot)0x318A282Du); 
                target.mScoreDigits[i].Start();
            }

            target.SetHighScoreAlarm();
        }
		

        /// <summary>
        /// Any existing trail is ended first, so at most one is alive. The new effect is attached
        /// to the ball's bone and started only when the attach succeeds.
        /// </summary>
        private void TrailVFXStart(ObjectGuid ball)
        {
            if (mTrailEffect != null)
            {
                TrailVFXEnd();
            }

            if(mTrailEffect == null)
			{
				mTrailEffect = VisualEffect.Create("store_basketballArcade_trail");

				var ball_obj = GameObject.GetObject(ball);
				if(ball_obj != null) {
					var offset = Vector3.Zero;
					var direction = Vector3.Zero;

					var result = Slots.AttachToBone(mTrailEffect.ObjectId, ball_obj.ObjectId, ResourceUtils.HashString32("transformBone"), false, ref offset, ref direction, 0f);

					if(result == TransformParentingReturnCode.Success)
						mTrailEffect.Start();
				}
			}
        }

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
        /// Cancels the pending display-clear alarm, if any, and marks the handle invalid.
        /// </summary>
        public void KillHighScoreAlarm()
        {
            if (mShowHighScoreAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mShowHighScoreAlarm);
                mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Minutes after the last score update before the display is cleared.
        /// </summary>
        const float kShowHighScoreDelay = 60.0f; 

        public AlarmHandle mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Each call restarts the countdown, so the score stays visible until kShowHighScoreDelay
        /// minutes after the most recent update.
        /// </summary>
        public void SetHighScoreAlarm()
        {
            AddOrResetAlarm(ref mShowHighScoreAlarm, kShowHighScoreDelay, TimeUnit.Minutes, OnShowHighScoreAlarm, "Pinball Machine - Show High Score", AlarmType.NeverPersisted);
        }

        /// <summary>
        /// Alarm callback: blanks the score display and releases the alarm handle.
        /// </summary>
        public void OnShowHighScoreAlarm()
        {
			StopScoreFX(this);
            RemoveAlarm(mShowHighScoreAlarm);
            mShowHighScoreAlarm = AlarmHandle.kInvalidHandle;
        }
		
		

        /// <summary>
        /// Ball prop used by the game animations; it offers no usable interactions and removes
        /// itself when found without a parent.
        /// </summary>
        [RuntimeExport]
        public class BBallArcadeBall : GameObject, ICarryable
        {
            public const string kPackageName = "BBallArcadeBall";

            public const string kScriptClass = "Sims3.Store.Objects.BBallArcade+BBallArcadeBall";

            /// <summary>
            /// Placeholder interaction whose Test always fails, so it never appears in a menu.
            /// </summary>
            sealed class InteractionProxy : Interaction<Sim, BBallArcadeBall>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                sealed class Definition : InteractionDefinition<Sim, BBallArcadeBall, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, BBallArcadeBall target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, BBallArcadeBall Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }

                protected override bool Run()
                {
                    throw new InvalidOperationException("This interaction should never be run");
                }

            }

            static BBallArcadeBall()
            {
            }

            public BBallArcadeBall()
            {
            }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
                AddInteraction(InteractionProxy.Singleton);
            }

            /// <summary>
            /// Reading InUse destroys a ball that has no parent, and it always reports the ball as
            /// not in use.
            /// </summary>
            public override bool InUse
            {
                get
                {
                    if (this.Parent == null)
                    {
                        Destroy();
                    }
                    return false;
                }
            }

            /// <summary>
            /// Each teardown path first makes the ball fully transparent before destroying it.
            /// </summary>
            public override void Dispose()
            {
				this.SetOpacity(0.0f, 0.0f);
                Destroy();
                base.Dispose();
            }

            public override void Destroy()
            {
				this.SetOpacity(0.0f, 0.0f);
                base.Destroy();
            }

            protected override void DoReset(ResetInformation resetInformation)
            {
				this.SetOpacity(0.0f, 0.0f);
                Destroy();
                base.DoReset(resetInformation);
            }

            /// <summary>
            /// Carry properties required by ICarryable.
            /// </summary>
            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 0.45f;
                }
            }

            public string CarryModelName
            {
                get
                {
                    return "default";
                }
            }
        }
    }
}
