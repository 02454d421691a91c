/*
 * Runs a placeable movie screen that plays one of five genre clips for a fixed time, lets humans
 * and pets watch it, and gives each WatchMovie watcher a genre buff when their loop ends.
 * WatchMovie's definition builds the menu: one entry per genre when the screen is off, or a single
 * join entry when it is on. Its Run calls TurnTvOn, which dims the room's lights, creates the
 * noise broadcaster, starts the end-of-movie alarm and calls ChangePlayingState to start the
 * video, the repeating sync-event alarm and the volume gain. Human and pet loops stay in
 * mSimsWatchingTv only while they loop, and the sync-event code picks a watcher from that list.
 * The end alarm, a stopped video and charring go through TurnTvOff, which restores the lights,
 * drops the broadcaster and gives every user the TvTurnedOff exit reason; reset and removal clear
 * the same state through DoResetInternal.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Beds;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Pets;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.SACS;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ChildAndTeenUpdates;
using static Sims3.Gameplay.ChildAndTeenUpdates.Punishment;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.UI;
using Sims3.Gameplay.CrossCutting;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Several TV-related interfaces are implemented on top of GameObject. IsTurnedOn, IsBarkable
    /// and CanDisturbRoomWhenTurnedOn take their answers from mCurrentGenre and mSoundLevel, so
    /// those two fields hold the on/off and loudness state that other systems see.
    /// </summary>
    [RuntimeExport]
    public class MovieScreen : GameObject, ITelevision, ICantUseAnimatedSittingSocialsWhenUsing, IDisturbingElectronicObject, IDisturbingSoundObject, IPunishmentBannableFunObject, IBarkable, INotHauntable
    {
        /// <summary>
        /// Autonomous entry point that never plays the watch loop itself. Run queues a new
        /// WatchMovie with a random genre and returns at once, so all posture, buff and loop logic
        /// stays in WatchMovie.
        /// </summary>
        private sealed class WatchMovieAutonomously : Interaction<Sim, MovieScreen>
        {
            /// <summary>
            /// Autonomy score multiplier that starts at 1 and adds TraitTuning.NightOwlFunModifier
            /// only when the sim has both the Night Owl trait and the Night Owl bonus buff. With a
            /// modifier of 0.5 the score would be 1.5; if either piece is missing it stays 1.
            /// WatchMovie.Run adds the same bonus to its fun modifier.
            /// </summary>
            [ScoringFunction]
            public static float WatchTVScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
            {
                float scoreMultiplier = 1f;
                if (actor.TraitManager.HasElement(TraitNames.NightOwlTrait) && actor.BuffManager.HasElement(BuffNames.NightOwlBonus))
                {
                    scoreMultiplier += TraitTuning.NightOwlFunModifier;
                }
                return scoreMultiplier;
            }

            /// <summary>
            /// Registered on every screen in OnStartup, along with the other four screen
            /// interactions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The lower bound of 1 skips Off, which has value 0 in MovieGenre, so the queued
                // WatchMovie always carries a real genre and starts the screen if it is off. If
                // the screen is already playing, WatchMovie.Run keeps the current genre and
                // ignores this pick.
                MovieGenre genre = (MovieGenre)RandomUtil.GetInt(1, 5);
                // The null path lets the Definition constructor substitute an empty array, so this
                // entry has no submenu.
                WatchMovie.Definition definition = new WatchMovie.Definition(GetInteractionName(), genre, null); 
                // The new instance targets this screen with the same actor at Critical priority.
                // Once it is queued, Run returns true and this interaction ends, leaving the
                // WatchMovie to run.
                InteractionInstance ii = definition.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Critical), false, true);
                Actor.InteractionQueue.Add(ii);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, MovieScreen, WatchMovieAutonomously>
            {
                protected override string GetInteractionName(Sim a, MovieScreen target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "WatchMovieAutonomously", new object[0]);
                }

                /// <summary>
                /// Technophobes are never offered autonomous watching. BasicWatchTvTest rejects
                /// sims already using the screen, and rejects toddlers and pets while the screen is
                /// off. AreAllSimsAwakeInThisRoom blocks the pick while anyone else in the screen's
                /// room is asleep, unless that sleeper is nocturnal or has the NoFunTraitDebuff
                /// buff.
                /// </summary>
                protected override bool Test(Sim a, MovieScreen target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                { 
                    if (a.HasTrait(TraitNames.Technophobe) || !target.BasicWatchTvTest(a, true))
                    {
                        return false;
                    }
                    return target.AreAllSimsAwakeInThisRoom(a);
                }
            }
        }

        /// <summary>
        /// Main human watch interaction, also used for the join entry. It implements IGroupTalk so
        /// Run can register the actor for group talk around the watch loop, and Cleanup unregisters
        /// again in case Run ended before its own unregister.
        /// </summary>
        public sealed class WatchMovie : Interaction<Sim, MovieScreen>, IGroupTalk
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// One class serves both as the shared Singleton and as the per-entry definitions built
            /// in AddInteractions, each entry carrying its own name, genre and menu path. Run
            /// overwrites Genre with the genre actually playing, and
            /// PostLoopTraitAndBuffSpecificStuff reads it afterwards to choose the buff.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, MovieScreen, WatchMovie>
            {
                public string InteractionName;
                public MovieGenre Genre;
                public string[] Path;
                /// <summary>
                /// Set together with ChangingChannelName by MovieScreen.SetChangeChannelParameters,
                /// on the definition of the actor's current WatchMovie.
                /// </summary>
                public Sim SimChangingChannel;
                public bool bCalledChangeChannelCallback = false;
                public string ChangingChannelName = String.Empty;
                /// <summary>
                /// Passed to BasicWatchTvTest. While it is true, a sim already using the screen is
                /// not offered another watch entry.
                /// </summary>
                public bool bCheckActorUsingTv = true;
                public ObjectGuid HomeMovie = ObjectGuid.InvalidObjectGuid;

                public Definition() {}

                /// <summary>
                /// Used for menu entries. A null path becomes an empty array, so GetPath on these
                /// entries never returns null, whereas the parameterless constructor behind
                /// Singleton leaves Path null.
                /// </summary>
                public Definition(string interactionName, MovieGenre genre, string[] path)
                {
                    InteractionName = interactionName;
                    Genre = genre;
                    Path = path;
                    if (Path == null)
                    {
                        string[] pathElements = new string[]{};
                        Path = pathElements;
                    }
                }

                protected override string GetInteractionName(Sim a, MovieScreen target, InteractionObjectPair interaction)
                {
                    return InteractionName;
                }

                public override string[] GetPath(bool isFemale)
                { 
                    return Path;
                }

                /// <summary>
                /// Runs the shared basic test, then refuses only the case where neither the screen
                /// nor the entry has a genre. A join entry (Genre Off) on an off screen fails, a
                /// Comedy entry on an off screen passes, and a join entry on a playing screen
                /// passes.
                /// </summary>
                protected override bool Test(Sim a, MovieScreen target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                { 
                    bool success = target.BasicWatchTvTest(a, bCheckActorUsingTv);
                    if (success && target.mCurrentGenre == MovieGenre.Off && Genre == MovieGenre.Off)
                    {
                        success = false;
                    }
                    return success;
                }

                /// <summary>
                /// Builds the visible menu. When the screen is off, it adds one entry per genre,
                /// skipping index 0 (Off); each is named by localizing the enum name and grouped
                /// under a localized "Watch" submenu with an ellipsis. Six names in MovieGenre give
                /// five entries. When the screen is on, it adds a single JoinWatchingMovie entry
                /// with Genre Off and no path, which Run resolves to whatever is playing.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, MovieScreen target, List<InteractionObjectPair> results)
                {
                    if (!target.IsTurnedOn())
                    {
                        // Enum.GetNames lists names in value order, and MovieGenre values run from
                        // 0 to 5 with no gaps, so index i always matches (MovieGenre)i.
                        string[] genres = Enum.GetNames(typeof(MovieGenre));
                        for (int i = 1; i < genres.Length; i++)
                        {
                            string name = LocalizeString(actor.IsFemale, genres[i]);
                            string[] path = 
                            {
                                LocalizeString(actor.IsFemale, "Watch") + Localization.Ellipsis
                            };
                            Definition newDef = new Definition(name, (MovieGenre)i, path);
                            results.Add(new InteractionObjectPair(newDef, target));
                        }
                    }
                    else
                    {
                        string name = LocalizeString(actor.IsFemale, "JoinWatchingMovie");
                        Definition newDef = new Definition(name, MovieGenre.Off, null);
                        results.Add(new InteractionObjectPair(newDef, target));
                    }
                }
            }

            /// <summary>
            /// Guards the Technophobe debuff so that the watch delegate, which runs repeatedly,
            /// adds it at most once per interaction instance.
            /// </summary>
            private bool mAddedAntiTVBuff = false;

            /// <summary>
            /// Runs whenever the interaction ends, including a cancel or reset that skips the tail
            /// of Run. Removing the actor from mSimsWatchingTv here keeps the sync-event code from
            /// picking a sim that is no longer watching; List.Remove just returns false when Run
            /// already removed it.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                if (Actor != null)
                {
                    if (Target != null)
                    {
                        Target.mSimsWatchingTv.Remove(Actor);
                    }
                    Actor.UnregisterGroupTalk();
                }
            }
            
            /// <summary>
            /// The running instance's name ignores the Definition's InteractionName and always uses
            /// the WatchMovieInteractionName string with isFemale false.
            /// </summary>
            public override string GetInteractionName()
            {
                return LocalizeString(false, "WatchMovieInteractionName");
            }

            /// <summary>
            /// Routes if needed, sets up the animation state machine and starts the screen when
            /// this entry carries a genre. It then loops WatchTVDelegate with fun and group-talk
            /// updates until an exit reason ends the loop. The sim is in mSimsWatchingTv only
            /// between the two list calls around DoLoop. Afterwards it requests the exit state,
            /// runs StandardExit and adds the genre buff, so the buff follows any end of the loop,
            /// successful or not.
            /// </summary>
            protected override bool Run()
            {
                Actor.LookAtManager.SetInteractionLookAt(Target, kLookAtInterestingnessWhenWatching, LookAtJointFilter.Head);
                string postRouteStateMachineStateToEnter = null;
                string postWatchTVStateToEnter = null;

                Posture posture = Actor.Posture;
                TvPosture watchingPosture = TvPosture.Standing;

                // Check whether sim is sitting at the TV or not
                if ((posture.Satisfies(CommodityKind.ToRelaxFromPosture, Target)) ||
                    (posture.Satisfies(CommodityKind.ToLoungeFromPosture, Target)))
                {
                    // A sim that could relax or lounge near the screen, but is not in a posture
                    // that supports watching while sitting, is routed into the front cone and
                    // watches standing. With default tuning that cone is 6 units deep, 3π/8
                    // radians wide and starts 2 units out.
                    if (!posture.Satisfies(CommodityKind.WatchTVSittingFromPosture, Target))
                    {
                        watchingPosture = TvPosture.Standing;

                        bool routed = Target.RouteToCone(Actor, kMaximumConeLengthToWatchTv, kConeAngleInFrontOfTvToStandOrSitOnFloor);
                        // A failed route ends Run before StandardEntry and before any state
                        // machine is set up.
                        if (!routed)
                        {
                            return false;
                        }
                        // Routing can change the sim's posture, so it is read again;
                        // SetupStateMachine must see the posture the sim has after the route.
                        posture = Actor.Posture;
                    }
                }

                StandardEntry();

                // Assigns mCurrentStateMachine and the loop and exit state names. Every
                // SetParameter and RequestState below depends on it, so this call has to stay
                // ahead of them.
                SetupStateMachine(posture, ref watchingPosture, ref postRouteStateMachineStateToEnter, ref postWatchTVStateToEnter);

                ActiveTopic.AddToAllSimsInRoom(Actor.LotCurrent, Actor.RoomId, "TV");

                Definition def = InteractionDefinition as Definition;

                // Only an off screen is switched on, and only by an entry that carries a genre. A
                // join entry never starts the screen, and a genre entry queued on a playing screen
                // leaves the current movie alone.
                if (Target.IsTurnedOn() == false)
                {
                    if (def.Genre != MovieGenre.Off)
                    {
                        Target.TurnTvOn(def.Genre);
                    }
                }
                // From here on, def.Genre records what is playing rather than what was chosen.
                // Example: an autonomous entry picks Horror while Comedy plays, def.Genre becomes
                // Comedy, and the sim later gets the Comedy buff.
                def.Genre = Target.mCurrentGenre;

                // In the relaxing case the posture's own state machine is in use, so only the "tv"
                // machine receives the sitting and standing flags.
                if (watchingPosture != TvPosture.Relaxing)
                {
                    mCurrentStateMachine.SetParameter("WatchWhileSitting", watchingPosture == TvPosture.Sitting);
                    mCurrentStateMachine.SetParameter("WatchWhileStanding", watchingPosture == TvPosture.Standing);
                }
                mCurrentStateMachine.SetParameter("UseRemote", false);

                mCurrentStateMachine.SetParameter("IsPlayingVideoGame", false);

                mCurrentStateMachine.RequestState("x", postRouteStateMachineStateToEnter);
                mCurrentStateMachine.SetParameter("UseRemote", false);

                // The modifier starts at 1. PreLoop may replace it with the Couch Potato
                // multiplier or with 0 for Technophobes, and the Night Owl bonus is added
                // afterwards. With default tuning, a Couch Potato gets 2, plus NightOwlFunModifier
                // if it is also a Night Owl with the bonus buff. A Technophobe Night Owl with the
                // bonus ends at 0 plus that modifier.
                float tvFunTraitModifier = 1f;
                PreLoopTraitAndBuffSpecificStuff(ref tvFunTraitModifier);
                
                if (Actor.TraitManager.HasElement(TraitNames.NightOwlTrait) && Actor.BuffManager.HasElement(BuffNames.NightOwlBonus))
                {
                    tvFunTraitModifier += TraitTuning.NightOwlFunModifier;
                }

                // Only the JoinTheFestivities commodity is scaled by the trait modifier.
                BeginCommodityUpdate(CommodityKind.JoinTheFestivities, tvFunTraitModifier);

                BeginCommodityUpdates();
                Actor.RegisterGroupTalk();
                // The watcher list gains the sim just before the loop and loses it just after, so
                // sync events only pick sims that are inside DoLoop. Cleanup repeats the removal
                // when Run is cut short.
                Target.mSimsWatchingTv.Add(Actor);
                bool success = DoLoop(ExitReason.Default, WatchTVDelegate, mCurrentStateMachine);
                Target.mSimsWatchingTv.Remove(Actor);
                Actor.UnregisterGroupTalk();
                EndCommodityUpdates(success);

                mCurrentStateMachine.SetParameter("UseRemote", false);
                // Leaves through the exit state chosen in SetupStateMachine ("Relax" for the
                // relaxing posture, "Exit" otherwise) before StandardExit.
                mCurrentStateMachine.RequestState("x", postWatchTVStateToEnter);
                StandardExit();

                // Runs after StandardExit whatever DoLoop returned, so a sim whose loop ended
                // because the screen went off still gets the genre buff.
                PostLoopTraitAndBuffSpecificStuff();

                Actor.LookAtManager.ClearInteractionLookAt();
                return success;
            }

            /// <summary>
            /// Picks one of three setups in a fixed order. A posture that satisfies
            /// WatchTVFromPosture reuses the posture's own state machine, with the "relaxWatchTV"
            /// loop and the "Relax" exit. One that satisfies WatchTVSittingFromPosture acquires the
            /// "tv" machine with the chair as an actor. Any other posture acquires the "tv" machine
            /// with the standing loop, or the toddler loop for toddlers. Only the first two cases
            /// change watchingPosture, so the third keeps the Standing value Run passed in.
            /// </summary>
            private void SetupStateMachine(Posture posture, ref TvPosture watchingPosture, ref string loopName, ref string exitName)
            {
                if (posture.Satisfies(CommodityKind.WatchTVFromPosture, Target))
                {
                    watchingPosture = TvPosture.Relaxing;
                    loopName = "relaxWatchTV"; // skipped in TVRelax.skel
                    exitName = "Relax";
                    mCurrentStateMachine = posture.GetPostureStateMachine();
                }
                else if (posture.Satisfies(CommodityKind.WatchTVSittingFromPosture, Target))
                {
                    watchingPosture = TvPosture.Sitting;
                    loopName = "Loop_WatchTV_Sitting";
                    exitName = "Exit";
                    mCurrentStateMachine = Target.GetTVStateMachine(Actor);
                    mCurrentStateMachine.SetActor("chair", Actor.Posture.Container);

                    // The cast reads Actor.Posture, not the posture argument, and expects a
                    // SittingPosture whenever WatchTVSittingFromPosture was satisfied.
                    SittingPosture newSittingPosture = Actor.Posture as SittingPosture;
                    // The seat's IK suffix and whether it uses the Living sit style are passed to
                    // the animation. Living seats also get Seat.EnsureLivingChairPosture for the
                    // actor.
                    mCurrentStateMachine.SetParameter("SuffixX", newSittingPosture.Part.Target.IKSuffix);
                    mCurrentStateMachine.SetParameter("IsSitStyleLiving", newSittingPosture.Part.Target.SitStyle == SitStyle.Living);
                    if (newSittingPosture.Part.Target.SitStyle == SitStyle.Living)
                    {
                        Seat.EnsureLivingChairPosture(Actor);
                    }
                }
                else
                {
                    loopName = Actor.SimDescription.Toddler ? "Loop_Toddler_WatchTV" : "Loop_WatchTV_Standing";
                    exitName = "Exit";
                    mCurrentStateMachine = Target.GetTVStateMachine(Actor);
                }
            }

            /// <summary>
            /// Order matters here. The Technophobe check runs last and sets the modifier to 0, so a
            /// sim with both Couch Potato and Technophobe ends at 0, not 2. Each matching trait
            /// also shows its trait tip through TraitTipsManager, using that trait's counter.
            /// </summary>
            private void PreLoopTraitAndBuffSpecificStuff(ref float tvFunTraitModifier)
            {
                if (Actor.TraitManager.HasElement(TraitNames.CouchPotato))
                {
                    tvFunTraitModifier = kCouchPotatoTraitFunMultiplier;
                    TraitTipsManager.ShowTraitTip((ulong)TraitNames.CouchPotato, 
                        Actor, 
                        TraitTipsManager.TraitTipCounterIndex.CouchPotatoWatchTVCount, 
                        TraitTipsManager.kCouchPotatoCountOfWatchTvInteractions);
                }
                if (Actor.TraitManager.HasElement(TraitNames.Technophobe))
                {
                    tvFunTraitModifier = 0f;
                    TraitTipsManager.ShowTraitTip((ulong)TraitNames.Technophobe, 
                        Actor, 
                        TraitTipsManager.TraitTipCounterIndex.TechnophobeSkipTVCount, 
                        TraitTipsManager.kTechnophobeTraitCountOfWatchTvInteractions);
                }
            }

            /// <summary>
            /// Chooses the buff from d.Genre, which Run set to the genre playing when the loop
            /// began. Romantic comedies buff only teens and older; Off adds nothing. The
            /// Technophobe debuff, added paused during the loop, is unpaused here after the loop.
            /// </summary>
            private void PostLoopTraitAndBuffSpecificStuff()
            {
                Definition d = InteractionDefinition as Definition;
                
                if (d != null)
                {
                    // Each case maps one genre to the buff whose identifier is the matching ulong
                    // constant in the Fields region, converted to BuffNames.
                    switch (d.Genre)
                    {
                        case MovieGenre.ActionAdventure:
                            Actor.BuffManager.AddElement(unchecked((BuffNames)mGuidMovieScreen_Adrenaline), Origin.None);
                            break;

                        case MovieGenre.Comedy:
                            Actor.BuffManager.AddElement(unchecked((BuffNames)mGuidMovieScreen_Funny), Origin.None);
                            break;

                        case MovieGenre.Drama:
                            Actor.BuffManager.AddElement(unchecked((BuffNames)mGuidMovieScreen_Jerker), Origin.None);
                            break;

                        case MovieGenre.Horror:
                            Actor.BuffManager.AddElement(unchecked((BuffNames)mGuidMovieScreen_Afraid), Origin.None);
                            break;

                        case MovieGenre.RomanticComedy:
                            if (Actor.SimDescription.TeenOrAbove)
                            {
                                Actor.BuffManager.AddElement(unchecked((BuffNames)mGuidMovieScreen_Frisky), Origin.None);
                            }
                            break;
                    }
                }

                if (Actor.BuffManager.HasElement(BuffNames.AntiTVDebuff))
                {
                    Actor.BuffManager.UnpauseBuff(BuffNames.AntiTVDebuff);
                }                
            }

            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                excludedDreams.Add(DreamNames.WatchTV);
            }
            /// <summary>
            /// Called repeatedly by DoLoop while the sim watches. On ticks where group talk runs,
            /// it raises liking toward every other user of the screen. It then ends the loop with
            /// TvTurnedOff if the screen is off, runs genre effects in the first minute of each
            /// interval, gives Technophobes a paused debuff after enough minutes, and reports the
            /// total time watched to the event tracker.
            /// </summary>
            private void WatchTVDelegate(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.ShouldDoGroupTalk())
                {
                    Actor.DoGroupTalk(new Sim.GroupTalkDelegate(StartGroupTalk), new Sim.GroupTalkDelegate(EndGroupTalk), true);
                    // Iterates ActorsUsingMe rather than mSimsWatchingTv, so the sims reached here
                    // can differ from the watcher list used by sync events.
                    for (int i = 0; i < Target.ActorsUsingMe.Count; i++)
                    {
                        if (Target.ActorsUsingMe[i] != Actor)
                        {
                            Relationship relationship = Actor.GetRelationship(Target.ActorsUsingMe[i], true);
                            // The hourly rate is scaled by delta time in minutes, so the total
                            // gain follows the time watched rather than the tick rate.
                            if (relationship != null && loopData.mDeltaTime > 0.0f)
                            {
                                // Worked example with the default kLtrBoostRate of 5: 5 / 2 / 60 ≈
                                // 0.0417 liking per minute. A tick with a delta of 1.5 minutes
                                // adds about 0.0625, and an hour of group-talk ticks adds 2.5 from
                                // this sim's side.
                                relationship.LTR.UpdateLiking(kLtrBoostRate / 2f / 60f * loopData.mDeltaTime);
                            }
                        }
                    }
                    
                    if (Actor.Posture.Satisfies(CommodityKind.WatchTVFromPosture, Target) && Actor.BridgeOrigin != null)
                    {
                        // Note: Do this here as otherwise the bridge origin won't have bits of the animation in it.
                        AnimateSim("relaxWatchTV");
                    }
                }

                // Checked every tick, so a screen turned off by the end alarm, a stopped video or
                // a reset ends the loop on the next tick. Returning early also skips the
                // time-passed event for that tick.
                if (Target.IsTurnedOn() == false)
                {
                    Actor.AddExitReason(ExitReason.TvTurnedOff);
                    return;
                }

                // mLifeTime is in sim minutes, so with an interval of 5 the test passes on ticks
                // whose lifetime falls in [0,1), [5,6), [10,11) and so on. Example: 10.4 % 5 = 0.4
                // passes, while 7.2 % 5 = 2.2 does not. A tick that advances more than a minute
                // can step over a window, and two ticks in one window run the effects twice.
                if ((loopData.mLifeTime % kIntervalLengthToTestChannelSpecificBenefits) < 1)
                {
                    ChannelSpecificGameplayEffectsAndAnimations(smc);                
                }

                if (Actor.TraitManager.HasElement(TraitNames.Technophobe))
                {
                    if (!mAddedAntiTVBuff)
                    {
                        // With the default of 10 minutes, the debuff is added paused on the first
                        // tick at or after minute 10. The flag stops repeats, and
                        // PostLoopTraitAndBuffSpecificStuff unpauses the debuff.
                        if (loopData.mLifeTime >= kAntiTVTraitTimeToGainDebuff)
                        {
                            mAddedAntiTVBuff = true;
                            Actor.BuffManager.AddElementPaused(BuffNames.AntiTVDebuff, Origin.None);
                        }
                    }
                }

                // Sends the total time watched so far, not the tick's delta, on every tick where
                // the screen is still on.
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kTimePassedWatchingTV, Actor, Target, loopData.mLifeTime));
            }

            /// <summary>
            /// The group-talk callbacks only toggle the IsGroupTalking parameter on whichever state
            /// machine SetupStateMachine chose.
            /// </summary>
            private void StartGroupTalk(bool isSpeaking)
            {
                mCurrentStateMachine.SetParameter("IsGroupTalking", true);
            }

            private void EndGroupTalk(bool isSpeaking)
            {
                mCurrentStateMachine.SetParameter("IsGroupTalking", false);
            }

            /// <summary>
            /// Only horror has an effect here. A watcher with the Coward, Neurotic or Loser trait
            /// gets AfraidDebuff and the Afraid exit reason, which ends the loop. When the posture
            /// has a standing transition, it is queued with AddNext, so a seated sim stands up as
            /// its next action.
            /// </summary>
            private void ChannelSpecificGameplayEffectsAndAnimations(StateMachineClient smc)
            {
                if (Target.mCurrentGenre == MovieGenre.Horror)
                {
                    if (Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Coward, TraitNames.Neurotic, TraitNames.Loser }))
                    {
                        Actor.BuffManager.AddElement(BuffNames.AfraidDebuff, Origin.None);
                        Actor.AddExitReason(ExitReason.Afraid);
                        
                        InteractionInstance standingInteraction = Actor.Posture.GetStandingTransition();

                        if (standingInteraction != null)
                        {
                            Actor.InteractionQueue.AddNext(standingInteraction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Immediate menu interaction for a playing screen. Run stores the chosen level on the
        /// screen and reapplies the gain, which only has an audible effect while a video sound is
        /// active.
        /// </summary>
        private sealed class ChangeVolume : ImmediateInteraction<Sim, MovieScreen>
        {
            private const string sLocalizationKey = "Gameplay/Objects/Electronics/TV/ChangeVolume";
            /// <summary>
            /// Builds keys under the television's ChangeVolume table rather than the screen's own
            /// sLocalizationKey, joining table and entry with a colon.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                Target.mSoundLevel = definition.SoundLevel;
                Target.SetGainForVolumeLevel();
                return true;
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, MovieScreen, ChangeVolume>
            {
                public SoundLevel SoundLevel;
                public string MenuText;
                public string[] MenuPath;

                public Definition() { }

                public Definition(SoundLevel soundLevel, string menuText, string[] menuPath)
                {
                    SoundLevel = soundLevel;
                    MenuText = menuText;
                    MenuPath = menuPath;
                }


                protected override string GetInteractionName(Sim a, MovieScreen target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }


                protected override bool Test(Sim a, MovieScreen target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.IsTurnedOn();
                }


                /// <summary>
                /// While muted, the only entry is a top-level Unmute that restores
                /// mSoundLevelBeforeMute, the last non-Off level SetGainForVolumeLevel applied.
                /// Otherwise it lists every SoundLevel from Off up to but not including Max, in
                /// enum order, skipping the current level. Each is placed under a ChangeVolume
                /// submenu and named by localizing the enum name; picking Off is how the screen
                /// gets muted.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, MovieScreen target, List<InteractionObjectPair> results)
                {
                    if (target.IsMuted)
                    {
                        Definition toAdd = new Definition(target.mSoundLevelBeforeMute, LocalizeString("Unmute"), new string[0]);
                        results.Add(new InteractionObjectPair(toAdd, target));
                        return;
                    }

                   string[] path = new string[]
                    {
                        LocalizeString("ChangeVolume")
                    };

                    // The loop counts upward from Off and stops at Max, so only levels whose
                    // values lie between those two are ever offered.
                    for (SoundLevel i = SoundLevel.Off; i != SoundLevel.Max; i++)
                    {
                        if (target.mSoundLevel != i)
                        {
                            Definition toAdd = new Definition(i, LocalizeString(i.ToString()), path);
                            results.Add(new InteractionObjectPair(toAdd, target));
                        }
                    }
                }


                public override string[] GetPath(bool isFemale)
                { 
                    return MenuPath;
                }
            }
        }

        /// <summary>
        /// Build/buy-mode twin of ChangeVolume, registered through AddBuildBuyInteractions with an
        /// actorless definition. Its test always passes, so the level can be changed while the
        /// screen is off. SetGainForVolumeLevel then returns early because no sound plays, and the
        /// next PlayGivenChannel applies the stored level.
        /// </summary>
        private sealed class BuildBuyChangeVolume : ImmediateInteraction<Sim, MovieScreen>
        {
            private const string sLocalizationKey = "Gameplay/Objects/Electronics/TV/ChangeVolume";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                Target.mSoundLevel = definition.SoundLevel;
                Target.SetGainForVolumeLevel();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, MovieScreen, BuildBuyChangeVolume>
            {
                public SoundLevel SoundLevel;
                public string MenuText;
                public string[] MenuPath;

                public Definition() { }

                public Definition(SoundLevel soundLevel, string menuText, string[] menuPath)
                {
                    SoundLevel = soundLevel;
                    MenuText = menuText;
                    MenuPath = menuPath;
                }


                protected override string GetInteractionName(Sim a, MovieScreen target, InteractionObjectPair interaction)
                {
                    return MenuText;
                }


                protected override bool Test(Sim a, MovieScreen target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }


                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, MovieScreen target, List<InteractionObjectPair> results)
                {
                    if (target.IsMuted)
                    {
                        Definition toAdd = new Definition(target.mSoundLevelBeforeMute, LocalizeString("Unmute"), new string[0]);
                        results.Add(new InteractionObjectPair(toAdd, target));
                        return;
                    }

                    string[] path = new string[]
                    {
                        LocalizeString("ChangeVolume")
                    };

                    for (SoundLevel i = SoundLevel.Off; i != SoundLevel.Max; i++)
                    {
                        if (target.mSoundLevel != i)
                        {
                            Definition toAdd = new Definition(i, LocalizeString(i.ToString()), path);
                            results.Add(new InteractionObjectPair(toAdd, target));
                        }
                    }
                }


                public override string[] GetPath(bool isFemale)
                { 
                    return MenuPath;
                }
            }
        }

        /// <summary>
        /// Pet watch interaction. When the pet's posture needs to change, Run pushes a posture
        /// interaction followed by this one as a continuation. Only when no change is needed does
        /// it play the "petwatchtv" loop, where a random check can end in growling and a retreat
        /// route.
        /// </summary>
        private sealed class PetWatchMovie : Interaction<Sim, MovieScreen>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, MovieScreen, PetWatchMovie>
            {
                /// <summary>
                /// Offered only while the screen plays. It is never offered to a pet whose posture
                /// container is a bed, or to a pet already using this screen through a
                /// PetWatchMovie.
                /// </summary>
                protected override bool Test(Sim a, MovieScreen target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsTurnedOn())
                    {
                        return false;
                    }
                    if (a.Posture.Container is IBed)
                    {
                        return false;
                    }
                    return ! ((target.IsActorUsingMe(a) && a.CurrentInteraction is PetWatchMovie));
                }

                protected override string GetInteractionName(Sim a, MovieScreen target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "JoinWatchingMovie");
                }
            }

            /// <summary>
            /// With the defaults a pet must be within 3 units. The half-angle checks in Run compare
            /// against π/6, which is 30 degrees either side of the screen's forward vector and of
            /// the pet's.
            /// </summary>
            [Tunable, TunableComment("Maximum radius of the arc/cone (in front of the TV) for pets to find contending objects to sit/relax or to stand. Positive float. Initial GPE default: 3f")]
            private static float kPetWatchTVDistance = 3f;

            [Tunable, TunableComment("The arc/cone's angle for valid objects in pets' viewing ranges such that the TV is within this angle. Units: Radians. Valid range [0, Pi]. Initial GPE default: Pi/3")]
            private static float kPetWatchTVAngle = (float)(Math.PI/3);

            [Tunable, TunableComment("How often (in Sim minutes) pets should check if they're going to freak out")]
            private static float kDelegateLoopPeriod = 5f;

            /// <summary>
            /// Both freakout chances default to 0.5, so the AggressivePet trait changes nothing
            /// until one of them is retuned.
            /// </summary>
            [Tunable, TunableComment("The probability that a normal pet will freak out if it's checking; range 0 to 1")]
            private static float kNormalPetFreakoutProb = 0.5f;

            [Tunable, TunableComment("The probability that an aggressive pet will freak out if it's checking; range 0 to 1")]
            private static float kAggressivePetFreakoutProb = 0.5f;

            [Tunable, TunableComment("The amount of time (in Sim minutes) that pets will freak out")]
            private static float kPetFreakoutDuration = 2f;

            [Tunable, TunableComment("The minimum time (in Sim minutes) for pets to watch TV before possibly freaking out")]
            private static float kPetWatchTVMinTime = 10f;

            [Tunable, TunableComment("Distance (minimum) that pets will walk away from TV if it bothers them.")]
            private static float kMinTVRetreatDistance = 3f;

            [Tunable, TunableComment("Distance (maximum) that pets will walk away from TV if it bothers them.")]
            private static float kMaxTVRetreatDistance = 5f;

            /// <summary>
            /// Set by PetWatchTVDelegateLoop when a freakout roll succeeds, and read after DoLoop
            /// returns to decide whether to play the growl and the retreat.
            /// </summary>
            private bool mShouldFreakout;

            /// <summary>
            /// Runs about once per kDelegateLoopPeriod minutes. Once the pet has watched more than
            /// kPetWatchTVMinTime minutes, each call rolls the trait-dependent chance; a hit sets
            /// the flag and the PetFreakout exit reason. With defaults, checks near minutes 5 and
            /// 10 do not qualify because the test is strictly greater, so the first roll comes near
            /// minute 15, at 50%.
            /// </summary>
            private void PetWatchTVDelegateLoop(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime > kPetWatchTVMinTime)
                {
                    float freakoutProb = Actor.TraitManager.HasElement(TraitNames.AggressivePet)? kAggressivePetFreakoutProb : kNormalPetFreakoutProb;

                    if(RandomUtil.RandomChance01(freakoutProb))
                    {
                        mShouldFreakout = true;
                        Actor.AddExitReason(ExitReason.PetFreakout);
                    }
                }
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kTimePassedWatchingTV, Actor, Target, loopData.mLifeTime));
            }

            /// <summary>
            /// Reads surface data from a PetSurfacePosture if there is one. It then decides whether
            /// the pet must stand first or can route and sit on the ground, pushes those steps as
            /// continuations and returns; otherwise it enters the animation loop. The standing
            /// branch is checked before the routing branch, so a pet for which both flags are set
            /// is made to stand.
            /// </summary>
            protected override bool Run()
            {
                Actor.LookAtManager.SetInteractionLookAt(Target, kLookAtInterestingnessWhenWatching, LookAtJointFilter.Head);

                Posture posture = (Actor.Posture);

                bool surfaceOnFloor = false;
                bool shouldRoute = false;
                bool isMirrored = false;
                PetSurfaceType surfaceType = PetSurfaceType.NonSurface;

                PetSurfacePosture petSurfacePosture = Actor.Posture as PetSurfacePosture;
                if (petSurfacePosture != null)
                {
                    isMirrored = petSurfacePosture.IsMirrored;
                    if (petSurfacePosture.IsOnFloor)
                    {
                        surfaceOnFloor = true;
                    }
                    else
                    {
                        surfaceType = PetSurfaceType.Surface;
                    }
                }

                // A pet that can sit on the ground is sent to stand first when it is farther than
                // kPetWatchTVDistance or outside the cone in either direction. Distance is
                // compared squared (3 × 3 = 9 with defaults). Angle example: a dot product of 0.8
                // gives acos ≈ 0.644 rad, above π/6 ≈ 0.524, so the pet is outside.
                if (posture.Satisfies(CommodityKind.ToSitOnGroundFromPosture, null))
                {
                    if ((Actor.GetDistanceToObjectSquared(Target) > (kPetWatchTVDistance * kPetWatchTVDistance)) ||
                        (Math.Acos((double)Target.GetDotProductToObject(Actor)) > 0.5 * kPetWatchTVAngle) ||
                        (Math.Acos((double)Actor.GetDotProductToObject(Target)) > 0.5 * kPetWatchTVAngle))
                    {
                        surfaceOnFloor = true;
                    }
                }
                // A relax-capable posture routes into the front cone, between 2 and 3 units out
                // and π/3 wide with defaults. A failed route ends Run at once; a successful one
                // marks the pet for the sit-on-ground continuation below.
                if (posture.Satisfies(CommodityKind.ToRelaxFromPosture, null))
                {
                    bool success = Target.RouteToCone(Actor, kPetWatchTVDistance, kPetWatchTVAngle);
                    if (!success)
                    {
                        return false;
                    }
                    shouldRoute = true;
                }
                if (surfaceOnFloor)
                {
                    InteractionInstance standingReaction = posture.GetStandingTransition();

                    // Two pushes build the chain: the standing transition as a continuation of
                    // this interaction, then this interaction as a continuation of the standing
                    // transition. Returning true ends this run so the interaction runs again from
                    // the new posture. If either push fails, Run returns false without playing.
                    bool parentPushedStanding = Actor.InteractionQueue.TryPushAsContinuation(this, standingReaction);
                    if (parentPushedStanding)
                    {
                        bool childPushedStanding = Actor.InteractionQueue.TryPushAsContinuation(standingReaction, this);
                        if (childPushedStanding)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else if (shouldRoute)
                {
                    // Same two-step chain using PetSitOnGround, created with the pet as both actor
                    // and target, this interaction's priority and its player-cancel setting.
                    InteractionDefinition definition = PetSittingOnGroundPosture.PetSitOnGround.Singleton;

                    InteractionInstance instance = definition.CreateInstance(Actor, Actor, GetPriority(), true, CancellableByPlayer);
                    bool pushedAsTrans = Actor.InteractionQueue.TryPushAsContinuation(this, instance);
                    if (pushedAsTrans)
                    {
                        bool keepRunning = Actor.InteractionQueue.TryPushAsContinuation(instance, this);
                        if (keepRunning)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                
                StandardEntry();

                Actor.LoopIdle();

                // Surface type stays NonSurface unless the pet is in a PetSurfacePosture off the
                // floor; isMirrored also comes from that posture.
                EnterStateMachine("petwatchtv", "Enter", "x");

                SetParameter("surfacetype", surfaceType);
                SetParameter("isMirrored", isMirrored);
                
                BeginCommodityUpdates();
                AnimateSim("WatchingLoop");
                Target.mSimsWatchingTv.Add(Actor);
                // The delegate runs on the kDelegateLoopPeriod cadence. As with humans, the pet is
                // in mSimsWatchingTv only inside this loop, and Cleanup removes it if Run is cut
                // short.
                bool complete = DoLoop(ExitReason.Default, PetWatchTVDelegateLoop, mCurrentStateMachine, kDelegateLoopPeriod);
                Target.mSimsWatchingTv.Remove(Actor);
                
                AnimateSim("Exit");

                // The freakout plays only when DoLoop reported success and a roll set the flag.
                // The PetFreakout exit reason is removed first so it cannot cut the timed growl
                // loop short. After growling for kPetFreakoutDuration minutes (2 by default), a
                // completed growl queues a route away of 3 to 5 units, preferring the longest, as
                // the next interaction.
                if (complete && mShouldFreakout)
                {
                    Actor.RemoveExitReason(ExitReason.PetFreakout);

                    mCurrentStateMachine.EnterState("x", "Enter");

                    AnimateSim("GrowlingLoop");
                    complete = DoTimedLoop(kPetFreakoutDuration);
                    AnimateSim("Exit");

                    if (complete)
                    {
                        Terrain.RouteAway pushRetreatRoute = Actor.SimRoutingComponent.CreateRouteAway(kMinTVRetreatDistance, kMaxTVRetreatDistance, 
                            false, new InteractionPriority(InteractionPriorityLevel.RequiredRunning), false, false, false, RouteDistancePreference.LongestPossible);
                        Actor.InteractionQueue.AddNext(pushRetreatRoute);
                    }
                }

                // The result reported is the growl's when a freakout ran, and the watch loop's
                // otherwise.
                EndCommodityUpdates(complete);
                StandardExit();
                return complete;
            }

            public override void Cleanup()
            {
                base.Cleanup();
                if (Actor != null && Target != null)
                {
                    Target.mSimsWatchingTv.Remove(Actor);
                }
            }
        }

        /// <summary>
        /// Off must stay at 0, with the genres on consecutive values from 1. WatchMovie's menu uses
        /// enum name indexes as values, WatchMovieAutonomously picks from a range starting at 1,
        /// and IsTurnedOn treats only Off as not playing.
        /// </summary>
        public enum MovieGenre
        {
            Off,
            ActionAdventure,
            RomanticComedy,
            Comedy,
            Horror,
            Drama,
        }

        private enum TvPosture
        {
            Standing,
            Sitting,
            SittingOnFloor,
            Relaxing,
        }
        
        /// <summary>
        /// Buff that, while active, tries every kTimeToPushWorkout minutes to push the sim's best
        /// ExerciseVideoGame action as its next interaction. OnAddition records the sim's
        /// description id on the instance and starts the alarm; OnRemoval stops it.
        /// </summary>
        public class MovieBuff_Adrenaline : Buff
        {
            [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently the sim will attempt to work out.")]
            private static int kTimeToPushWorkout = 30;

            public MovieBuff_Adrenaline(BuffData info)
                : base(info)
            {
            }

            /// <summary>
            /// The id must be stored before StartRepeatingAlarm, which looks the sim up by it. The
            /// cast expects the instance produced by CreateBuffInstance below.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceAdrenaline adrenalineBi = bi as BuffInstanceAdrenaline;
                adrenalineBi.mActorId = bm.Actor.SimDescription.SimDescriptionId;
                adrenalineBi.StartRepeatingAlarm(true);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceAdrenaline adrenalineBi = bi as BuffInstanceAdrenaline;
                adrenalineBi.StartRepeatingAlarm(false);
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceAdrenaline(this, BuffGuid, EffectValue, TimeoutSimMinutes);
            }

            public class BuffInstanceAdrenaline : BuffInstance
            {
                public ulong mActorId;
                /// <summary>
                /// kInvalidHandle means no alarm is running. StartRepeatingAlarm checks it, so a
                /// second start adds no second alarm and a second stop does nothing.
                /// </summary>
                private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

                public BuffInstanceAdrenaline() { }

                public BuffInstanceAdrenaline(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                /// <summary>
                /// The clone carries the buff, guid, effect value and timeout count, but not
                /// mActorId or the alarm handle, so it starts with id 0 and an invalid handle.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new BuffInstanceAdrenaline(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                /// <summary>
                /// Skipped while the sim is not instantiated, sleeping or at work. Otherwise
                /// autonomy picks the best ExerciseVideoGame action among objects, and when one
                /// exists it is placed at the front of the queue with AddNext.
                /// </summary>
                private void BuffCallback()
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);

                    if (sim == null)
                    {
                        return;
                    }

                    if (sim.IsSleeping || sim.IsAtWork)
                    {
                        // If they are sleeping or at work, then aren't running to be healthy.
                        return;
                    }
                    InteractionInstance exerciseActionAIP = sim.Autonomy.FindBestActionForCommodity(CommodityKind.ExerciseVideoGame, AutonomySearchType.SimToObject);

                    if (exerciseActionAIP != null)
                    {
                            sim.InteractionQueue.AddNext(exerciseActionAIP);
                    }
                }

                /// <summary>
                /// The alarm lives on the sim, so both starting and stopping need the instantiated
                /// sim. When GetCreatedSim returns null, the call changes nothing.
                /// </summary>
                internal void StartRepeatingAlarm(bool startAlarm)
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (startAlarm)
                    {
                        if (mRepeatingAlarm == AlarmHandle.kInvalidHandle)
                        {
                            // The alarm first fires after 0 minutes, then every kTimeToPushWorkout
                            // minutes (30 by default). It is AlwaysPersisted and named by the
                            // instance's ToString().
                            mRepeatingAlarm = sim.AddAlarmRepeating(0, TimeUnit.Minutes, BuffCallback,
                                kTimeToPushWorkout, TimeUnit.Minutes, ToString(), AlarmType.AlwaysPersisted);
                        }
                    }
                    else
                    {
                        if (mRepeatingAlarm != AlarmHandle.kInvalidHandle)
                        {
                            sim.RemoveAlarm(mRepeatingAlarm);
                            mRepeatingAlarm = AlarmHandle.kInvalidHandle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same alarm pattern as the Adrenaline buff. Each firing searches every other sim
        /// on the lot for the highest-scoring autonomous romantic social, then queues it.
        /// </summary>
        public class MovieBuff_Frisky : Buff
        {
            [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently the sim will attempt a romantic interaction.")]
            private static int kTimeToRefreshContext = 30;

            public MovieBuff_Frisky(BuffData info)
                : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceFrisky friskyBi = bi as BuffInstanceFrisky;
                friskyBi.mActorId = bm.Actor.SimDescription.SimDescriptionId;
                friskyBi.StartRepeatingAlarm(true);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceFrisky friskyBi = bi as BuffInstanceFrisky;
                friskyBi.StartRepeatingAlarm(false);
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceFrisky(this, BuffGuid, EffectValue, TimeoutSimMinutes);
            }

            public class BuffInstanceFrisky : BuffInstance
            {
                public ulong mActorId;
                private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

                public BuffInstanceFrisky() { }

                public BuffInstanceFrisky(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceFrisky(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                private void BuffCallback()
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (sim.IsSleeping || sim.IsAtWork)
                    {
                        // If they are sleeping or at work, then they aren't supposed to be social.
                        return;
                    }

                    // Searches every other sim on the current lot, not only the room, and scores
                    // each romantic social the sim could start with that sim. Starting from
                    // float.MinValue lets any scored social win the first comparison, and the
                    // strict less-than keeps the first of equal scores. Example: scores of 2.0,
                    // 3.5 and 3.5 pick the first 3.5 and its sim.
                    float bestScore = float.MinValue;
                    string bestMovieActionKey = null;
                    Sim bestSimInRoom = null;

                    List<Sim> simsInLot = new List<Sim>(sim.LotCurrent.GetSims());
                    for (int j = 0; j < simsInLot.Count; j++)
                    {
                        Sim simInRoom = simsInLot[j];
                        if (simInRoom != sim)
                        {
                            List<InteractionObjectPair> iops = new List<InteractionObjectPair>(sim.SocialComponent.GetAllInteractionsForAutonomy(simInRoom));
                            for (int i = 0; i < iops.Count; i++)
                            {
                                InteractionObjectPair iop = iops[i];
                                SocialInteractionA.Definition iopDefinition = iop.InteractionDefinition as SocialInteractionA.Definition;
                                if (iopDefinition != null)
                                {
                                    ActionData data = ActionData.Get(iopDefinition.ActionKey);
                                    if (data != null && data.IsRomantic)
                                    {
                                        float newScore = iopDefinition.CalculateScore(iop, sim.Autonomy);
                                        if (bestScore < newScore)
                                        {
                                            bestMovieActionKey = iopDefinition.ActionKey;
                                            bestScore = newScore;
                                            bestSimInRoom = simInRoom;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Nothing is queued when no romantic social was found, because the action key
                    // stays null.
                    if (!string.IsNullOrEmpty(bestMovieActionKey))
                    {
                        string[] notSureWhyEmpty = new string[]{};
                        InteractionDefinition newDefinition = new SocialInteractionA.Definition(bestMovieActionKey, notSureWhyEmpty, null, false);
                        // The chosen sim is the target and the buffed sim the actor. The instance
                        // is added at MediumAutonomous priority to the end of the queue, unlike
                        // the Adrenaline push, which uses AddNext.
                        InteractionInstance newInteractionInstance = newDefinition.CreateInstance(bestSimInRoom, sim, new InteractionPriority(InteractionPriorityLevel.MediumAutonomous), false, true);
                        if (newInteractionInstance != null)
                        {
                            // Note: Don't need to worry about the string translation
                            sim.InteractionQueue.Add(newInteractionInstance);
                        }
                    }
                }

                internal void StartRepeatingAlarm(bool startAlarm)
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (startAlarm)
                    {
                        if (mRepeatingAlarm == AlarmHandle.kInvalidHandle)
                        {
                            mRepeatingAlarm = sim.AddAlarmRepeating(0, TimeUnit.Minutes, BuffCallback,
                                kTimeToRefreshContext, TimeUnit.Minutes, ToString(), AlarmType.AlwaysPersisted);
                        }
                    }
                    else
                    {
                        if (mRepeatingAlarm != AlarmHandle.kInvalidHandle)
                        {
                            sim.RemoveAlarm(mRepeatingAlarm);
                            mRepeatingAlarm = AlarmHandle.kInvalidHandle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same structure as the Frisky buff, but the search keeps only socials whose action data
        /// names Funny as the intended commodity.
        /// </summary>
        public class MovieBuff_Comedy : Buff
        {
            [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently the sim will engage in funny socials.")]
            private static int kTimeToRefreshContext = 30;

            public MovieBuff_Comedy(BuffData info)
                : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceComedy funnyBi = bi as BuffInstanceComedy;
                funnyBi.mActorId = bm.Actor.SimDescription.SimDescriptionId;
                funnyBi.StartRepeatingAlarm(true);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceComedy funnyBi = bi as BuffInstanceComedy;
                funnyBi.StartRepeatingAlarm(false);
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceComedy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
            }

            public class BuffInstanceComedy : BuffInstance
            {
                public ulong mActorId;
                private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

                public BuffInstanceComedy() { }

                public BuffInstanceComedy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceComedy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                private void BuffCallback()
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (sim.IsSleeping || sim.IsAtWork)
                    {
                        // If they are sleeping or at work, then they aren't supposed to be social.
                        return;
                    }
                    
                    float bestScore = float.MinValue;
                    string bestMovieActionKey = null;
                    Sim bestSimInRoom = null;

                    List<Sim> simsInLot = new List<Sim>(sim.LotCurrent.GetSims());
                    for (int j = 0; j < simsInLot.Count; j++)
                    {
                        Sim simInRoom = simsInLot[j];
                        if (simInRoom != sim)
                        {
                            List<InteractionObjectPair> iops = new List<InteractionObjectPair>(sim.SocialComponent.GetAllInteractionsForAutonomy(simInRoom));
                            for (int i = 0; i < iops.Count; i++)
                            {
                                InteractionObjectPair iop = iops[i];
                                SocialInteractionA.Definition iopDefinition = iop.InteractionDefinition as SocialInteractionA.Definition;
                                if (iopDefinition != null)
                                {
                                    ActionData data = ActionData.Get(iopDefinition.ActionKey);
                                    if (data != null && data.IntendedCommodityString == CommodityTypes.Funny)
                                    {
                                        float newScore = iopDefinition.CalculateScore(iop, sim.Autonomy);
                                        if (bestScore < newScore)
                                        {
                                            bestMovieActionKey = iopDefinition.ActionKey;
                                            bestScore = newScore;
                                            bestSimInRoom = simInRoom;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(bestMovieActionKey))
                    {
                        string[] notSureWhyEmpty = new string[]{};
                        InteractionDefinition newDefinition = new SocialInteractionA.Definition(bestMovieActionKey, notSureWhyEmpty, null, false);
                        InteractionInstance newInteractionInstance = newDefinition.CreateInstance(bestSimInRoom, sim, new InteractionPriority(InteractionPriorityLevel.MediumAutonomous), false, true);
                        if (newInteractionInstance != null)
                        {
                            // Note: Don't need to worry about the string translation
                            sim.InteractionQueue.Add(newInteractionInstance);
                        }
                    }
                }

                internal void StartRepeatingAlarm(bool startAlarm)
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (startAlarm)
                    {
                        if (mRepeatingAlarm == AlarmHandle.kInvalidHandle)
                        {
                            mRepeatingAlarm = sim.AddAlarmRepeating(0, TimeUnit.Minutes, BuffCallback,
                                kTimeToRefreshContext, TimeUnit.Minutes, ToString(), AlarmType.AlwaysPersisted);
                        }
                    }
                    else
                    {
                        if (mRepeatingAlarm != AlarmHandle.kInvalidHandle)
                        {
                            sim.RemoveAlarm(mRepeatingAlarm);
                            mRepeatingAlarm = AlarmHandle.kInvalidHandle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same structure again, but the search has no commodity or romance filter. Any social with
        /// action data can win, so the sim is pushed toward whichever autonomous social scores
        /// highest.
        /// </summary>
        public class MovieBuff_Drama : Buff
        {
            [Tunable, TunableComment("Range: Sim minutes.  Description:  How frequently the sim will engage in dramatic socials.")]
            private static int kTimeToRefreshContext = 30;

            public MovieBuff_Drama(BuffData info)
                : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceDrama dramaBi = bi as BuffInstanceDrama;
                dramaBi.mActorId = bm.Actor.SimDescription.SimDescriptionId;
                dramaBi.StartRepeatingAlarm(true);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceDrama dramaBi = bi as BuffInstanceDrama;
                dramaBi.StartRepeatingAlarm(false);
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceDrama(this, BuffGuid, EffectValue, TimeoutSimMinutes);
            }

            public class BuffInstanceDrama : BuffInstance
            {
                public ulong mActorId;
                private AlarmHandle mRepeatingAlarm = AlarmHandle.kInvalidHandle;

                public BuffInstanceDrama() { }

                public BuffInstanceDrama(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceDrama(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                private void BuffCallback()
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (sim.IsSleeping || sim.IsAtWork)
                    {
                        // If they are sleeping or at work, then they aren't supposed to be social.
                        return;
                    }

                    float bestScore = float.MinValue;
                    string bestMovieActionKey = null;
                    Sim bestSimInRoom = null;

                    List<Sim> simsInLot = new List<Sim>(sim.LotCurrent.GetSims());
                    for (int j = 0; j < simsInLot.Count; j++)
                    {
                        Sim simInRoom = simsInLot[j];
                        if (simInRoom != sim)
                        {
                            List<InteractionObjectPair> iops = new List<InteractionObjectPair>(sim.SocialComponent.GetAllInteractionsForAutonomy(simInRoom));
                            for (int i = 0; i < iops.Count; i++)
                            {
                                InteractionObjectPair iop = iops[i];
                                SocialInteractionA.Definition iopDefinition = iop.InteractionDefinition as SocialInteractionA.Definition;
                                if (iopDefinition != null)
                                {
                                    ActionData data = ActionData.Get(iopDefinition.ActionKey);
                                    if (data != null)
                                    {
                                        float newScore = iopDefinition.CalculateScore(iop, sim.Autonomy);
                                        if (bestScore < newScore)
                                        {
                                            bestMovieActionKey = iopDefinition.ActionKey;
                                            bestScore = newScore;
                                            bestSimInRoom = simInRoom;
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                    if (!string.IsNullOrEmpty(bestMovieActionKey))
                    {
                        string[] notSureWhyEmpty = new string[]{};
                        InteractionDefinition newDefinition = new SocialInteractionA.Definition(bestMovieActionKey, notSureWhyEmpty, null, false);
                        InteractionInstance newInteractionInstance = newDefinition.CreateInstance(bestSimInRoom, sim, new InteractionPriority(InteractionPriorityLevel.MediumAutonomous), false, true);
                        if (newInteractionInstance != null)
                        {
                            // Note: Don't need to worry about the string translation
                            sim.InteractionQueue.Add(newInteractionInstance);
                        }
                    }
                }

                internal void StartRepeatingAlarm(bool startAlarm)
                {
                    Sim sim = SimDescription.GetCreatedSim(mActorId);
                    if (sim == null)
                    {
                        return;
                    }

                    if (startAlarm)
                    {
                        if (mRepeatingAlarm == AlarmHandle.kInvalidHandle)
                        {
                            mRepeatingAlarm = sim.AddAlarmRepeating(0, TimeUnit.Minutes, BuffCallback,
                                kTimeToRefreshContext, TimeUnit.Minutes, ToString(), AlarmType.AlwaysPersisted);
                        }
                    }
                    else
                    {
                        if (mRepeatingAlarm != AlarmHandle.kInvalidHandle)
                        {
                            sim.RemoveAlarm(mRepeatingAlarm);
                            mRepeatingAlarm = AlarmHandle.kInvalidHandle;
                        }
                    }
                }
            }
        }

        #region SacsEventHandlerHelper
        /// <summary>
        /// Persistable holder for the screen and a sim's description id. Its handler turns the
        /// screen off through TurnTvOff when a state-machine event calls it. Construction reads the
        /// given sim's SimDescription.
        /// </summary>
        [Persistable]
        private class SacsEventHandlerHelper
        {
            private MovieScreen mTarget;
            private ulong mSimDescriptionId;

            private SacsEventHandlerHelper() { }
            public SacsEventHandlerHelper(MovieScreen target, Sim sim)
            {
                mTarget = target;
                mSimDescriptionId = sim.SimDescription.SimDescriptionId;
            }

            public void TurnOffSacsEventHandler(StateMachineClient smc, IEvent evt)
            {
                mTarget.TurnTvOff();
            }
        }

        #endregion

        #region ValidZoneHelper
        /// <summary>
        /// Position test passed to GlobalFunctions.FindGoodLocationNearbyAndFacingObject by
        /// RouteToEmptyZoneNearObjectInternal. It moves the jig to each candidate and accepts the
        /// candidate only if every check passes.
        /// </summary>
        public class ValidZoneHelper
        {
            private ValidZoneHelper() { }

            public ValidZoneHelper(Sim actor, GameObject target, GameObject jig, float maximumUseDistance, float minimumUseDistance, bool checkForMutualFacing)
                : this()
            {
                mActor = actor;
                mTarget = target;
                mJig = jig;
                // The limits are kept squared so candidates can be compared without a square root;
                // limits of 6 and 2 become 36 and 4.
                mMaximumUseDistanceSquared = maximumUseDistance * maximumUseDistance;
                mMinimumUseDistanceSquared = minimumUseDistance * minimumUseDistance;
                mCheckForMutualFacing = checkForMutualFacing;
            }


            /// <summary>
            /// Checks run in this order: a usable vector; same lot and room as the target, where
            /// room -1 counts as none; distance inside the band; sight of the target from the
            /// candidate; and, when requested, mutual facing. The jig is left at the last tested
            /// position and rotation whatever the outcome.
            /// </summary>
            public bool IsValidEmptyZonePosition(float workoutPositionX, float workoutPositionY, float workoutPositionZ, float angle)
            {
                Vector3 pos = new Vector3(workoutPositionX, workoutPositionY, workoutPositionZ);
                if (!IsValidVector(pos))
                {
                    return false;
                }
                // The jig is moved before the room test because RoomId and LotCurrent are read
                // from the jig at its new position.
                mJig.SetPosition(pos);
                mJig.SetRotation(angle);

                int jigRoomID = mJig.RoomId;
                if (mJig.LotCurrent != mTarget.LotCurrent || jigRoomID == -1 || jigRoomID != mTarget.RoomId)
                {
                    return false;
                }

                Vector3 distance = (pos - mTarget.Position);
                float distSquared = distance.LengthSqr();
                if (distSquared > mMaximumUseDistanceSquared || distSquared < mMinimumUseDistanceSquared)
                {
                    return false;
                }

                if (!mActor.CouldSeeObject(mTarget, pos))
                {
                    return false;
                }

                // A MovieScreen target uses its own two-cone test; any other object only needs a
                // non-negative GameObject.MutuallyFacing value.
                if (mCheckForMutualFacing)
                {
                    MovieScreen s = mTarget as MovieScreen;
                    if (s != null)
                    {
                        float dummy;
                        if (!s.IsMutuallyFacing(mJig, out dummy))
                        {
                            return false;
                        }
                    }
                    else if(GameObject.MutuallyFacing(mTarget, mJig) < 0f)
                    {
                        return false;
                    }
                }

                return true;
            }

            private Sim mActor;
            private GameObject mTarget;
            private GameObject mJig;
            private float mMaximumUseDistanceSquared;
            private float mMinimumUseDistanceSquared;
            private bool mCheckForMutualFacing;
        }
        #endregion


        #region Data
        #region Tunable
        #region Movie visual interest
        /// <summary>
        /// Angles are full cone widths, and IsMutuallyFacing compares cosines of the half angles.
        /// With defaults, the screen accepts an object whose base facing value is at least
        /// cos(3π/8) ≈ 0.383. The object must face back with at least cos(π/4) ≈ 0.707, from the
        /// sittable-object angle below.
        /// </summary>
        [Tunable, TunableComment("The arc/cone's angle for finding objects to sit/relax while watching TV. Units: Radians. Valid range [0, Pi]. Initial GPE Default: 3(Pi)/4.")]
        private static float kConeAngleInFrontOfTvToFindObjects = (float)(3 * Math.PI / 4);

        /// <summary>
        /// Passed whole to RouteToCone by WatchMovie.Run for sims that will stand; 3π/8 is 67.5
        /// degrees.
        /// </summary>
        [Tunable, TunableComment("The arc/cone's angle for finding a suitable spot for a sim that will stand and watch TV or sit down on floor and play video games. Units: Radians. Valid range [0, Pi]. Initial GPE Default: 3(Pi)/8.")]
        private static float kConeAngleInFrontOfTvToStandOrSitOnFloor = (float)(3 * Math.PI / 8);

        /// <summary>
        /// Also the range limit in ObjectFacingMe and IsSimFacingTvPostRoute, where it is compared
        /// squared (36).
        /// </summary>
        [Tunable, TunableComment("Maximum radius of the arc/cone (in front of the TV) to find contending objects to sit/relax or to stand. Positive float. Initial GPE default: 6f")]
        private static float kMaximumConeLengthToWatchTv = 6f;

        [Tunable, TunableComment("The arc/cone's angle for a valid objects such that the TV is within this angle. Units: Radians. Valid range [0, Pi]. Initial GPE default: Pi/2")]
        private static float kConeAngleInFrontOfSittableObjects = (float)(Math.PI / 2);

        /// <summary>
        /// Used as the inner radius of every RouteToCone destination, for humans and pets alike.
        /// </summary>
        [Tunable, TunableComment("Minimum radius for the arc/cone (in front of the TV). Positive float. Should be less than the max counterparts :p. Keep at least 0.5 to avoid the effects to intersect with sims.")]
        private static float kMinimumDistanceToUseTv = 2f;

        /// <summary>
        /// GetLookAtInterestingness returns the on or off value by state. Both watch interactions
        /// set the watching value on the watcher directly, and RemoveSyncEventLookats restores it
        /// after a sync event.
        /// </summary>
        [Tunable, TunableComment("How interesting to look at this (range 0:100) when turned on")]
        private static int kLookAtInterestingnessWhenTurnedOn = 20;

        [Tunable, TunableComment("How interesting to look at this (range 0:100) when turned off")]
        private static int kLookAtInterestingnessWhenTurnedOff = 0;

        [Tunable, TunableComment("How interesting to look at this (range 0:100) when your current interaction is watching it")]
        private static int kLookAtInterestingnessWhenWatching = 45;

        /// <summary>
        /// RouteToEmptyZoneNearObjectInternal starts its search this fraction of the maximum
        /// distance in front of the target; 0.5 of 4 units starts 2 units out.
        /// </summary>
        [Tunable, TunableComment("Proportion of the kMaximumConeLengthToWorkout where the search for a workout position starts.  Valid range [0, 1].  Initial GPE default: 0.5")]
        private static float kProportionOfConeLengthToWorkoutToStartJigSearch = 0.5f;

        /// <summary>
        /// After a one-shot sync event, the chosen sim looks at the screen with interest 300. This
        /// many minutes later, all current watchers drop back to the watching value.
        /// </summary>
        [Tunable, TunableComment("For how many minutes the TV is madly interesting during a sync-event (should correspond to the max length of the sync event animation)")]
        private static int kNumMinutesToLookAtTVDuringSyncEvent = 6;

        [Tunable, TunableComment("Minimum fairy skill level requirement for the fairy repair interaction")]
        public static int kRequiredFairySkillLevelRepair = 3;

        [Tunable]
        private static LookAtTuning sLookAtTuning = LookAtTuning.DefaultHighThreshold();
        #endregion

        #region Trait bonuses
        [Tunable, TunableComment("Range: Positive floats above 1.0f.  Description: Multiplier for 'Couch Potato' Sims to gain fun when watching TV.")]
        private static float kCouchPotatoTraitFunMultiplier = 2f;

        /// <summary>
        /// Compared against the current watch loop's total lifetime.
        /// </summary>
        [Tunable, TunableComment("Range: Positive floats.  Description: Time in Sim Minutes for an 'Anti-Tv' Sim to get 'Anti-TV' buff from watching TV.")]
        private static float kAntiTVTraitTimeToGainDebuff = 10f;
        #endregion

        #region Audio and Visual Controls
        /// <summary>
        /// Length of the NeverPersisted alarm that TurnTvOn sets to call TurnTvOff.
        /// </summary>
        [Tunable, TunableComment("Movie duration in minutes")]
        private static float kMovieDurationInMinutes = 120f;

        /// <summary>
        /// SetGainForVolumeLevel picks among these gains by SoundLevel. Off always uses 0, and any
        /// level not matched by a case uses the High gain.
        /// </summary>
        [Tunable, TunableComment("Gain value for playing volume: Low. Positive float. Range [0, 1]. Initial GPE Default 0.25f")]
        private static float kSoundGainLowLevel = 0.25f;

        [Tunable, TunableComment("Gain value for playing volume: Medium. Positive float. Range [0, 1]. Initial GPE Default 0.60f")]
        private static float kSoundGainMediumLevel = 0.6f;

        [Tunable, TunableComment("Gain value for playing volume: High. Positive float. Range [0, 1]. Initial GPE Default 1.0f")]
        private static float kSoundGainHighLevel = 1.0f;

        /// <summary>
        /// GetVideoName maps each genre to one of these clip names; Off and any other value fall
        /// back to a fixed action clip name.
        /// </summary>
        [Tunable, TunableComment("Clip for Action Adventure (see TV spreadsheet)")]
        private static string kActionAdventureClip = "Sims3TV_Action";

        [Tunable, TunableComment("Clip for Romantic Comedy (see TV spreadsheet)")]
        private static string kRomanticComedyClip = "Sims3TV_Wedding";

        [Tunable, TunableComment("Clip for Comedy (see TV spreadsheet)")]
        private static string kComedyClip = "Sims3TV_Kids";

        [Tunable, TunableComment("Clip for Horror (see TV spreadsheet)")]
        private static string kHorrorClip = "Sims3TV_Horror";

        [Tunable, TunableComment("Clip for Drama (see TV spreadsheet)")]
        private static string kDramaClip = "Sims3TV_Marooned";

        #endregion

        #region Loop specific
        /// <summary>
        /// The divisor in the delegate's lifetime modulo test; 5 means genre effects are tried once
        /// in each five-minute stretch of watching.
        /// </summary>
        [Tunable, TunableComment("While the sim is looping in the Watch TV interaction, channel specific benefits will be tested only after this interval time. Positive int. Initial GPE value: 5")]
        private static int kIntervalLengthToTestChannelSpecificBenefits = 5;

        [Tunable, TunableComment("LTR boost when watching TV together")]
        private static float kLtrBoostRate = 5f;
        
        /// <summary>
        /// Parameters for the noise broadcaster that SetBroadcasters creates while the screen
        /// plays.
        /// </summary>
        [Tunable, TunableComment("Broadcaster params for disturbing nearby sims.")]
        private static ReactionBroadcasterParams kDisturbSimsBroadcasterParams = new ReactionBroadcasterParams();
        #endregion
        #endregion


        #region Fields
        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        /// <summary>
        /// Computed once: "Sims3.Store.Objects".Substring(6) is "Store.Objects", the replace gives
        /// "Store/Objects", and the result is "Store/Objects/MovieScreen". LocalizeString then
        /// appends a colon and the entry name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/MovieScreen";

        /// <summary>
        /// Identifiers for the five genre buffs, converted to BuffNames in
        /// PostLoopTraitAndBuffSpecificStuff; each one belongs to one genre case there.
        /// </summary>
        private const ulong mGuidMovieScreen_Adrenaline = 11132721365296021564UL;

        private const ulong mGuidMovieScreen_Frisky = 11132721365296021565UL;

        private const ulong mGuidMovieScreen_Funny = 11132721365296021566UL;

        private const ulong mGuidMovieScreen_Afraid = 11132721365296021567UL;

        private const ulong mGuidMovieScreen_Jerker = 11132721365296021568UL;

        /// <summary>
        /// Id of the playing video sound, where 0 means none. PlayGivenChannel sets it,
        /// InternalOnVideoStopped clears it, and SetGainForVolumeLevel does nothing while it is 0.
        /// </summary>
        private uint mSoundId;
        private ReactionBroadcaster mNoiseBroadcaster;
        /// <summary>
        /// Serves as both the genre and the on/off state; Off means not playing.
        /// </summary>
        private MovieGenre mCurrentGenre = MovieGenre.Off;
        private SoundLevel mSoundLevel = SoundLevel.Medium;
        /// <summary>
        /// Last non-Off level applied while sound was playing; the Unmute entries restore it.
        /// </summary>
        private SoundLevel mSoundLevelBeforeMute = SoundLevel.Medium;
        /// <summary>
        /// Sims currently inside a watch loop, human or pet. It is separate from ActorsUsingMe and
        /// is read by the sync-event code.
        /// </summary>
        private List<Sim> mSimsWatchingTv = new List<Sim>();
        /// <summary>
        /// The handles are kept so the alarms can be removed on reset, turn-off and playback
        /// change; kInvalidHandle means no alarm is set.
        /// </summary>
        private AlarmHandle mSyncEventAlarmHandler = AlarmHandle.kInvalidHandle;
        private AlarmHandle mEndMovieAlarmHandler = AlarmHandle.kInvalidHandle;
        #endregion
        #endregion

        #region Helper Functions
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public bool IsMuted
        {
            get
            {
                return mSoundLevel == SoundLevel.Off;
            }
        }

        /// <summary>
        /// Builds a new list on each read, keeping only the human watchers from mSimsWatchingTv.
        /// </summary>
        private List<Sim> HumansWatchingTv
        {
            get
            {
                List<Sim> humans = new List<Sim>();
                foreach (Sim sim in mSimsWatchingTv)
                {
                    if (sim.IsHuman)
                    {
                        humans.Add(sim);
                    }
                }
                return humans;
            }
        }

        public bool HasAllChannels
        {
            get
            {
                return true;
            }
        }

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        /// <summary>
        /// Uses the screen's room, not the actor's. Returns false as soon as another sim there is
        /// sleeping, ignoring nocturnal sims and sims with the NoFunTraitDebuff buff. A null room
        /// list counts as all awake.
        /// </summary>
        private bool AreAllSimsAwakeInThisRoom(Sim actor)
        {
            List<Sim> peopleInRoom = LotCurrent.GetObjectsInRoom<Sim>(RoomId);
            if (peopleInRoom != null)
            {
                foreach (Sim person in peopleInRoom)
                {
                    if ((person != actor) && (!person.HasTrait(TraitNames.Nocturnal)) && (!person.BuffManager.HasElement(BuffNames.NoFunTraitDebuff)))
                    {
                        if (person.IsSleeping)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Both Zero and Invalid count as no position.
        /// </summary>
        private static bool IsValidVector(Vector3 v)
        {
            return (v != Vector3.Zero) && (v != Vector3.Invalid);
        }

        /// <summary>
        /// Finds a free spot near target, using jig to test candidates, and routes the actor to it.
        /// The search starts in front of the target at
        /// kProportionOfConeLengthToWorkoutToStartJigSearch of maximumUseDistance, or at the target
        /// itself when that point lies in another room. It covers π/2 with mutual facing and π
        /// without. With no jig it returns false; with no spot it plays a route failure and
        /// destroys the jig. Otherwise the jig is placed, hidden and returned through workoutJig,
        /// and the result is whether the route succeeded.
        /// </summary>
        private static bool RouteToEmptyZoneNearObjectInternal(GameObject target, Sim actor, SocialJigOnePerson jig, float maximumUseDistance, float minimumUseDistance, bool checkForMutualFacing, out IGameObject workoutJig)
        {
            workoutJig = null;
            Vector3 searchStart = target.Position + target.ForwardVector * (maximumUseDistance * kProportionOfConeLengthToWorkoutToStartJigSearch);
            // The jig faces back toward the target, opposite the target's forward vector.
            Vector3 jigForward = -target.ForwardVector;
            float searchAngle = checkForMutualFacing ? kConeAngleInFrontOfSittableObjects : (float)Math.PI;

            LotLocation searchLocation = LotLocation.Invalid;
            World.GetLotLocation(searchStart, ref searchLocation);
            if (searchLocation.mRoom != target.RoomId)
            {
                searchStart = target.Position;
            }

            Vector3 goodPosition = Vector3.Invalid;
            Vector3 goodForward = Vector3.Invalid;
            Route route = actor.CreateRoute();
            PointDestination destination = new PointDestination();
            bool noGoodLocation = false;

            if (jig != null)
            {
                jig.RegisterParticipants(actor, null);
                jig.SetPosition(searchStart);
                jig.SetForward(jigForward);

                ValidZoneHelper helper = new ValidZoneHelper(actor, target, jig, maximumUseDistance, minimumUseDistance, checkForMutualFacing);
                if (!GlobalFunctions.FindGoodLocationNearbyAndFacingObject(jig, target, maximumUseDistance, searchAngle, helper.IsValidEmptyZonePosition, ref goodPosition, ref goodForward))
                {
                    noGoodLocation = true;
                }

                // The destination is filled before the failure check but only used when a spot was
                // found.
                destination.mPoint = goodPosition;
                destination.mFacingDirection = goodForward;

                if (noGoodLocation)
                {
                    actor.PlayRouteFailure();
                    jig.Destroy();
                    return false;
                }

                route.AddDestination(destination);
                // The route ignores the jig so that it does not block the path to its own
                // position.
                route.AddObjectToIgnoreForRoute(jig.ObjectId);
                route.Plan();

                workoutJig = jig;
                workoutJig.SetPosition(goodPosition);
                workoutJig.SetForward(goodForward);
                workoutJig.AddToWorld();
                workoutJig.SetHiddenFlags(HiddenFlags.Model);

                // When DoRoute fails, workoutJig stays set and the jig stays in the world; only a
                // failed search destroys it.
                if (actor.DoRoute(route))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Routes the actor to a point in this screen's front cone, between kMinimumDistanceToUseTv
        /// and maximumUseDistance and facing the screen. The route is limited to the screen's room
        /// and has the line-of-sight option set, and the method returns DoRoute's result. Both
        /// watch interactions use it.
        /// </summary>
        public bool RouteToCone(Sim actor, float maximumUseDistance, float coneAngle)
        {
            RadialRangeDestination destination = new RadialRangeDestination();
            destination.mTargetObject = this;
            destination.mCenterPoint = Position;
            destination.mConeVector = ForwardVector;
            destination.mfConeAngle = coneAngle;
            destination.mfMinRadius = kMinimumDistanceToUseTv;
            destination.mfMaxRadius = maximumUseDistance;
            destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
            destination.ScoreFunctionWeights[6u] = 1f;

            Route route = actor.CreateRoute();
            route.AddDestination(destination);
            route.SetValidRooms(LotCurrent.LotId, new int[] { RoomId });
            route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, true);
            route.Plan();
            return actor.DoRoute(route);
        }

        public override bool CanBeLookedAt
        {
            get
            {
                return true;
            }
        }

        public override int GetLookAtInterestingness(Sim watcher)
        {
            if (IsTurnedOn())
            {
                return kLookAtInterestingnessWhenTurnedOn;
            }
            else
            {
                return kLookAtInterestingnessWhenTurnedOff;
            }
        }

        public override LookAtTuning LookAtTuning
        {
            get
            {
                return sLookAtTuning;
            }
        }
        #endregion

        #region Setup and Usage Functions
        public override void OnCreation()
        {
            base.OnCreation();
        }


        /// <summary>
        /// Registers the five screen interactions. A screen that starts with a genre already set
        /// replays it through PlayGivenChannel, which restarts the video, sync alarm and gain, but
        /// not the lights, broadcaster or end alarm that TurnTvOn sets.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(WatchMovie.Singleton);
            AddInteraction(WatchMovieAutonomously.Singleton);
            AddInteraction(ChangeVolume.Singleton);
            AddInteraction(Sim.DogBark.Singleton);
            AddInteraction(PetWatchMovie.Singleton);

            if (mCurrentGenre != MovieGenre.Off)
            {
                PlayGivenChannel();
            }
        }


        public override void Dispose()
        {
            base.Dispose();
        }


        /// <summary>
        /// Build/buy mode adds only the volume interaction to the base list.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            base.AddBuildBuyInteractions(buildBuyInteractions);
            buildBuyInteractions.Add(BuildBuyChangeVolume.Singleton);
        }


        /// <summary>
        /// Clearing mSoundId first keeps PlayGivenChannel and SetGainForVolumeLevel from using the
        /// finished sound; the usual turn-off then runs.
        /// </summary>
        public override void InternalOnVideoStopped()
        {
            mSoundId = 0;
            TurnTvOff();
        }


        public override void RemoveFromWorld()
        {
            base.RemoveFromWorld();
            DoResetInternal();
        }


        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            DoResetInternal();
        }


        /// <summary>
        /// Shared by reset and removal. Clears the watcher list, both alarms, the genre and the
        /// broadcaster; ChangePlayingState(false) then gives users the TvTurnedOff exit reason and
        /// stops the video. Unlike TurnTvOff, it leaves the room's light intensity as it is.
        /// </summary>
        private void DoResetInternal()
        {
            mSimsWatchingTv.Clear();

            RemoveAlarm(mEndMovieAlarmHandler);
            mEndMovieAlarmHandler = AlarmHandle.kInvalidHandle;

            RemoveAlarm(mSyncEventAlarmHandler);
            mSyncEventAlarmHandler = AlarmHandle.kInvalidHandle;

            mCurrentGenre = MovieGenre.Off;

            ResetBroadcasters();
            ChangePlayingState(false);
        }


        /// <summary>
        /// When a playing screen arrives on a new, non-world lot without a noise broadcaster, one
        /// is created after the base class sets the lot. Any other move leaves broadcasters
        /// unchanged.
        /// </summary>
        public override void InternalOnSetLotCurrent(Lot lot)
        {
            bool mightBeMovingFromHat = false;
            if (lot != null && !lot.IsWorldLot && mLotCurrent != lot && IsTurnedOn())
            {
                mightBeMovingFromHat = (mNoiseBroadcaster == null);
            }

            base.InternalOnSetLotCurrent(lot);

            if (mightBeMovingFromHat)
            {
                SetBroadcasters();
            }
        }


        /// <summary>
        /// Returns how much gameObject faces this screen. The result is 0 for non-GameObjects, bar
        /// stools, objects on another lot or room or with no room, objects farther than
        /// kMaximumConeLengthToWatchTv, and pairs that fail IsMutuallyFacing; otherwise it is the
        /// base facing value. Example: a chair 4 units away in the room, with base value 0.9 and
        /// facing back at least 0.707, gets 0.9.
        /// </summary>
        public override float ObjectFacingMe(IGameObject gameObject)
        {
            GameObject obj = gameObject as GameObject;
            if (obj == null || obj is ChairBarStool) // Note: causes Bendy chairs to not work with TV
            { 
                // If we can't cast, it's not a SceneGraphObject and can't move around anyway
                return 0;
            }

            int roomID = obj.RoomId;
            if (LotCurrent != gameObject.LotCurrent || roomID == -1 || roomID != RoomId)
            {
                return 0.0f;
            }
            Vector3 distance = (Position - obj.Position);
            if (distance.LengthSqr() > (kMaximumConeLengthToWatchTv * kMaximumConeLengthToWatchTv))
            {
                return 0f;
            }

            float baseFacingAmount;
            bool isMutuallyFacing = IsMutuallyFacing(obj, out baseFacingAmount);
            if (!isMutuallyFacing)
            {
                return 0f;
            }

            return baseFacingAmount;
        }

        /// <summary>
        /// With no users, autonomy scoring is left at 1.0; otherwise the joining-in multiplier for
        /// the actor is computed from the current users.
        /// </summary>
        public override float GetInUseAutonomyMultiplier(Sim actor) // Note: TV is special and so shouldn't attract "addons"
        {
            if (ActorsUsingMe.Count > 0)
            {
                return Autonomy.GetJoiningInAutonomyMultiplier(actor, ActorsUsingMe);
            }
            else
            {
                return 1.0f;
            }
        }
        #endregion

        #region Charring
        /// <summary>
        /// Charring turns the screen off through TurnTvOff; becoming uncharred adds nothing beyond
        /// the base behavior.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            base.OnCharredChanged(charred);
            if (charred)
            {
                TurnTvOff();
            }
        }
        #endregion

        #region ITelevision
        public BannedFunObjectType BannedFunObjectType
        {
            get
            {
                return BannedFunObjectType.Television;
            }
        }

        /// <summary>
        /// Checks the sim's own interaction queue for a PetWatchMovie rather than this screen's
        /// users.
        /// </summary>
        public bool IsPetWatchingTv(Sim sim)
        {
            return sim.InteractionQueue.HasInteractionOfType(PetWatchMovie.Singleton);
        }

        public bool IsTurnedOn()
        {
            return mCurrentGenre != MovieGenre.Off ? true : false;
        }

        public void TurnOff()
        {

        }

        public void TurnOff(Sim sim)
        {

        }

        public void TurnOff(StateMachineClient smc, IEvent evt)
        {

        }

        #endregion

        #region IDisturbingElectronicObject Methods
        /// <summary>
        /// Disturbs only its own room and only while not muted; the wiring flag does not change the
        /// answer.
        /// </summary>
        public bool CanDisturbRoomWhenTurnedOn(int roomId, bool bWiredToShareDisturbance)
        {
            return (IsMuted == false) && (RoomId == roomId);
        }

        public bool IsWiredToShareDisturbance(IDisturbingElectronicObject[] potentialWiredElectronics)
        {
            return false;
        }

        /// <summary>
        /// Reports TV as the shared disturbance type.
        /// </summary>
        public Type GetSharedDisturbanceType()
        {
            return typeof(TV);
        }

        public bool ShouldDisturbSim(Sim sim)
        {
            return false;
        }

        public Origin BuffOrigin()
        {
            return Origin.None;
        }
        #endregion

        #region IDisturbingSoundObject Methods
        public float RouteRadius
        {
            get
            {
                return ReactToDisturbance.kRouteRadiusForReaction;
            }
        }
        #endregion

        #region Watch TV Support

        #region Loop Support
        /// <summary>
        /// Flags every current user with TvTurnedOff, including users not yet inside a watch loop,
        /// so their loops exit. The watch delegate also checks IsTurnedOn on each tick.
        /// </summary>
        private void StopAllSimsWatchingThisTV()
        {
            foreach (Sim sim in ActorsUsingMe)
            {
                sim.AddExitReason(ExitReason.TvTurnedOff);
            }
        }
        #endregion
        #endregion

        #region TelevisionSupport
        // Given a pointer to a Watch TV interaction, we've been told to change the channel.
        public bool SetChangeChannelParameters(Sim actor, string channelName)
        {
            // Works only when the actor's current interaction is a WatchMovie. It writes the
            // channel name and sim into that interaction's definition and returns true; otherwise
            // nothing changes and it returns false.
            InteractionInstance ii = actor.CurrentInteraction;
            WatchMovie wmii = ii as WatchMovie;

            if (wmii != null)
            {
                WatchMovie.Definition wmd = wmii.InteractionDefinition as WatchMovie.Definition;
                
                wmd.ChangingChannelName = channelName;
                wmd.SimChangingChannel = actor;
                return true;
            }

            // Didn't find a watch TV interaction attached to this object.
            return false;
        }

        /// <summary>
        /// Acquires a "tv" state machine for the sim, with the sim as actor "x" and this screen as
        /// "TV", and enters the Enter state, so callers receive a machine ready for its loop
        /// states.
        /// </summary>
        private StateMachineClient GetTVStateMachine(Sim s)
        {
            StateMachineClient smc = StateMachineClient.Acquire(s, "tv");
            
            smc.SetActor("x", s);
            smc.SetActor("TV", this);
            smc.EnterState("x", "Enter");
            
            return smc;
        }

        /// <summary>
        /// A null actor fails, and with checkActorUsingTv set, a sim already using the screen
        /// fails. Toddlers, cats and dogs also need the screen playing, and their posture must not
        /// satisfy EmptyContainer. Other sims pass whether the screen is on or off.
        /// </summary>
        private bool BasicWatchTvTest(Sim actor, bool checkActorUsingTv)
        {
            if(actor == null)
            {
                return false;
            }

            // No point in showing a 'Watch TV together' option for an occupied TV
            if (checkActorUsingTv && ActorsUsingMe.Contains(actor))
            {
                return false;
            }

            if (actor.SimDescription.Toddler || actor.SimDescription.IsCat || actor.SimDescription.IsADogSpecies)
            {
                if (!IsTurnedOn() || actor.Posture.Satisfies(CommodityKind.EmptyContainer, null))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Two cone tests with defaults: the base facing value must be at least cos(3π/8) ≈ 0.383,
        /// and the object's facing value toward the screen at least cos(π/4) ≈ 0.707. Example: 0.5
        /// and 0.8 pass, while 0.5 and 0.6 fail the second test. The out value holds the base value
        /// even when false is returned.
        /// </summary>
        private bool IsMutuallyFacing(IGameObject facingObject, out float baseFacingAmount)
        {
            baseFacingAmount = ObjectFacingMeBase(facingObject);

            // if this object is not in front of the other object...
            if (baseFacingAmount < Math.Cos(kConeAngleInFrontOfTvToFindObjects / 2))
            {
                return false;
            }

            // or if the other object is not in front of this object...
            float otherObjectFacingMeAmount = facingObject.ObjectFacingMe(this);
            if (otherObjectFacingMeAmount < Math.Cos(kConeAngleInFrontOfSittableObjects / 2))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Accepts the actor when it is within kMaximumConeLengthToWatchTv of the screen, mutually
        /// facing it, and either able to see the screen from where it stands or excused by one of
        /// the loft-bed cases below.
        /// </summary>
        private bool IsSimFacingTvPostRoute(Sim actor)
        {
            if (!GlobalFunctions.ObjectsWithinRadiusOfEachOther(actor, this, kMaximumConeLengthToWatchTv))
            {
                return false;
            }
            if (!actor.CouldSeeObject(this, actor.Position))
            {
                bool seeBed = false;
                List<LoftBed> beds = Queries.GetObjects<LoftBed>(LotCurrent, RoomId);
                foreach (LoftBed bed in beds)
                {
                    IGameObject iObj = bed.GetContainedObject(BunkBedContainer.kSlotContainmentUpper);
                    ObjectGuid og = bed.ObjectId;

                    // If there's a bed between the Sim and the TV, then it's not worth checking...
                    if (World.ObjectFootprintContainsPoint(og, 
                        BunkBedContainer.kFootprintBunkBed, actor.PositionOnFloor))
                    {
                        if (World.ObjectFootprintContainsPoint(og, 
                            BunkBedContainer.kFootprintBunkBed, PositionOnFloor))
                        {
                            // ... They're actually in the same bed, so this condition is valid.
                            seeBed = true;
                            break;
                        }
                        // ... here, the Sim can see you from the bunk bed above, so it's valid.
                        else if (actor.CouldSeeObject(iObj, Position))
                        {
                            seeBed = true;
                            break;
                        }
                    }
                    // If the sim is looking at the TV, he obviously won't be able to exit.
                    if (World.ObjectFootprintContainsPoint(og, 
                        BunkBedContainer.kFootprintBunkBed, PositionOnFloor) && actor.CouldSeeObject(iObj, actor.Position))
                    {
                        seeBed = true;
                        break;
                    }

                    // ... if the sim isn't between the TV and the bed, then it doesn't matter if the sim can see the TV or not.
                    Vector3 distance = (actor.Position - bed.Position);
                    // When the bed is nearer to the sim than the screen is, the bed may sit in the
                    // line of sight. The tolerance is 1 − cos(3π/16) ≈ 0.169 with defaults, so dot
                    // products of 0.90 toward the bed and 0.80 toward the screen differ by 0.10
                    // and count as the same direction.
                    if (distance.LengthSqr() < (actor.Position - Position).LengthSqr())
                    {
                        float simDotAngle = actor.GetDotProductToObject(bed);
                        float tvDotAngle = actor.GetDotProductToObject(this);
                        float temp = (float)(1 - Math.Cos(kConeAngleInFrontOfTvToFindObjects / 4));

                        if (Math.Abs(simDotAngle - tvDotAngle) < temp)
                        {
                            // In this line-up case the loop stops once the upper bunk is visible
                            // from the screen's position. The bed then excuses the sim only if the
                            // upper bunk is also visible from the sim's position.
                            if (actor.CouldSeeObject(iObj, Position))
                            {
                                if (actor.CouldSeeObject(iObj, actor.Position))
                                {
                                    seeBed = true;
                                }
                                break;
                            }
                        }
                    }
                }

                if (!seeBed)
                {
                    return false;
                }
            }

            float baseFacingAmount;
            if (!IsMutuallyFacing(actor, out baseFacingAmount))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies to every light on the lot whose room matches the screen's, iterating a copy of
        /// the object list.
        /// </summary>
        public void SetIntensityRoom(LightGameObject.LightIntensity intensity)
        {
            int roomID = RoomId;
            List<LightGameObject> lights = new List<LightGameObject>(LotCurrent.GetObjects<LightGameObject>());

            foreach (LightGameObject light in lights)
            {
                if (light.RoomId == roomID)
                {
                    light.SetLightIntensity(intensity);
                }
            }
        }


        /// <summary>
        /// Does nothing while already playing. The genre is set first because PlayGivenChannel,
        /// reached through ChangePlayingState, picks the clip and sync channel from it. Then the
        /// room is dimmed, the broadcaster is created, pets may be startled, and the end alarm is
        /// set for kMovieDurationInMinutes (120 by default).
        /// </summary>
        public void TurnTvOn(MovieGenre genre)
        {
            if (IsTurnedOn() == false)
            {
                mCurrentGenre = genre;
                SetIntensityRoom(LightGameObject.LightIntensity.Dim);

                SetBroadcasters();

                // TVs always play their sound effect on startup.
                PetStartleBehavior.CheckForStartle(this, StartleType.TvTurnedOn);

                mEndMovieAlarmHandler = AddAlarm(kMovieDurationInMinutes, TimeUnit.Minutes, TurnTvOff,
                    "TurnMovieOffTimer", AlarmType.NeverPersisted);

                ChangePlayingState(true);
            }
        }

        /// <summary>
        /// Runs every step even when the screen is already off, so each call sets the room's lights
        /// to Max and flags any users with TvTurnedOff through ChangePlayingState.
        /// </summary>
        public void TurnTvOff()
        {
            mCurrentGenre = MovieGenre.Off;

            SetIntensityRoom(LightGameObject.LightIntensity.Max);

            ResetBroadcasters();

            ChangePlayingState(false);

            if (mEndMovieAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mEndMovieAlarmHandler);
                mEndMovieAlarmHandler = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Maps genres to the TV channel keys used to look up sync events. Drama and any other
        /// value share the action channel, so they get the same sync events as ActionAdventure. It
        /// never returns an empty string.
        /// </summary>
        private string GenreToStationName(MovieGenre genre)
        {
            switch (genre)
            {
                case MovieGenre.ActionAdventure:
                    return "Gameplay/Excel/TV/TVChannel:ActionPlanet";

                case MovieGenre.RomanticComedy:
                    return "Gameplay/Excel/TV/TVChannel:RomanticRendezvous";

                case MovieGenre.Comedy:
                    return "Gameplay/Excel/TV/TVChannel:KidZone";

                case MovieGenre.Horror:
                    return "Gameplay/Excel/TV/TVChannel:HouseOfHorrors";

                case MovieGenre.Drama:
                    return "Gameplay/Excel/TV/TVChannel:ActionPlanet";

                default:
                    return "Gameplay/Excel/TV/TVChannel:ActionPlanet";
            }
        }

        private string GetVideoName(MovieGenre genre)
        {
            switch (genre)
            {
                case MovieGenre.ActionAdventure:
                    return kActionAdventureClip;

                case MovieGenre.RomanticComedy:
                    return kRomanticComedyClip;

                case MovieGenre.Comedy:
                    return kComedyClip;

                case MovieGenre.Horror:
                    return kHorrorClip;

                case MovieGenre.Drama:
                    return kDramaClip;

                default:
                    return "Sims3TV_Action";
            }
        }

        /// <summary>
        /// Creates the broadcaster only when none exists, so repeated calls keep a single one.
        /// </summary>
        private void SetBroadcasters()
        {
            if (mNoiseBroadcaster == null)
            {
                mNoiseBroadcaster = new ReactionBroadcaster(this, kDisturbSimsBroadcasterParams,
                    new ReactionBroadcaster.BroadcastCallback(ReactToDisturbance.NoiseBroadcastCallback));
            }
        }

        /// <summary>
        /// Disposes and drops the broadcaster; with none present it does nothing.
        /// </summary>
        private void ResetBroadcasters()
        {
            if (mNoiseBroadcaster != null)
            {
                mNoiseBroadcaster.Dispose();
                mNoiseBroadcaster = null;
            }
        }

        public void ChangePlayingState(bool isPlaying)
        {
            // The sync alarm is removed and its handle cleared on every state change, so
            // SetSyncEventAlarm can add a fresh alarm when playing starts again.
            OnChannelChangeResetAlarms();

            // In the off branch, users are flagged before the video stops, and mSoundId is left as
            // it is.
            if (isPlaying)
            {
                PlayGivenChannel();
            }
            else
            {
                // TV no longer playing, stop all Sims watching
                StopAllSimsWatchingThisTV();

                World.ObjectStopVideo(ObjectId);
            }
        }

        /// <summary>
        /// Any previous sound is stopped before the new clip starts, so only one sound id is
        /// tracked at a time. The gain is set last because SetGainForVolumeLevel returns early
        /// while mSoundId is 0.
        /// </summary>
        private void PlayGivenChannel()
        {
            if (mSoundId != 0)
            {
                Audio.StopObjectSound(ObjectId, mSoundId);
                mSoundId = 0;
            }

            mSoundId = World.ObjectPlayVideo(ObjectId, GetVideoName(mCurrentGenre), false, ProductVersion.BaseGame);

            SetSyncEventAlarm();

            SetGainForVolumeLevel();
        }

        private void OnChannelChangeResetAlarms()
        {
            RemoveAlarm(mSyncEventAlarmHandler);
            mSyncEventAlarmHandler = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Applies the gain for mSoundLevel to the current sound and remembers the level as the
        /// pre-mute level when it is not Off. Example: Medium sets 0.6 with defaults; switching to
        /// Off then sets 0 and keeps Medium in mSoundLevelBeforeMute for the Unmute entry.
        /// </summary>
        private void SetGainForVolumeLevel()
        {
            // If there is no sound playing, then don't worry about the sound level.
            if (mSoundId == 0)
            {
                return;
            }

            // Otherwise, update the sound level of a non-off tv.
            if (mSoundLevel != SoundLevel.Off)
            {
                mSoundLevelBeforeMute = mSoundLevel;
            }
            switch (mSoundLevel)
            {
                case SoundLevel.Off:
                    Audio.SetSoundProperty(mSoundId, 635371784u, 0f);
                    break;
                case SoundLevel.Low:
                    Audio.SetSoundProperty(mSoundId, 635371784u, kSoundGainLowLevel);
                    break;
                case SoundLevel.Medium:
                    Audio.SetSoundProperty(mSoundId, 635371784u, kSoundGainMediumLevel);
                    break;
                case SoundLevel.High:
                default:
                    Audio.SetSoundProperty(mSoundId, 635371784u, kSoundGainHighLevel);
                    break;
            }
        }

        /// <summary>
        /// Looks up the sync event for the current channel and adds a repeating alarm when none is
        /// set yet. The random extra time is drawn once per alarm: with a base of 30 and an extra
        /// of 10, the first check comes after 30 minutes and later ones every 40.
        /// ChangePlayingState clears the handle first, so each new playback gets a freshly drawn
        /// interval.
        /// </summary>
        private void SetSyncEventAlarm()
        {
            string stationName = GenreToStationName(mCurrentGenre);

            if (!string.IsNullOrEmpty(stationName))
            {
                string syncEventName = TVChannelData.sTVChannelDictionary[stationName].SyncEventName;

                if (syncEventName != null)
                {
                    TVChannelData.SyncEventAttributes syncEventAttributes = TVChannelData.sSyncEventAttributes[syncEventName];

                    int extraTime = RandomUtil.GetInt(0, syncEventAttributes.MaxRandomAdditionToBaseFrequency);

                    if (mSyncEventAlarmHandler == AlarmHandle.kInvalidHandle)
                    {
                        mSyncEventAlarmHandler = AddAlarmRepeating(syncEventAttributes.BaseFrequencyInSimMinutes, TimeUnit.Minutes, PlaySyncEvent,
                            syncEventAttributes.BaseFrequencyInSimMinutes + extraTime, TimeUnit.Minutes, "TV_sync_event_alarm",
                            AlarmType.DeleteOnReset);
                    }
                }
            }
        }

        /// <summary>
        /// Each alarm firing rolls the sync event's chance and only on success tries to play it on
        /// a watcher.
        /// </summary>
        private void PlaySyncEvent()
        {
            string stationName = GenreToStationName(mCurrentGenre);

            if (!string.IsNullOrEmpty(stationName))
            {
                string syncEventName = TVChannelData.sTVChannelDictionary[stationName].SyncEventName;

                if (syncEventName != null)
                {
                    TVChannelData.SyncEventAttributes syncEventAttributes = TVChannelData.sSyncEventAttributes[syncEventName];

                    if (RandomUtil.RandomChance01(syncEventAttributes.ChanceOfPlayingSyncEvent))
                    {
                        RequestOneShotSyncEvent(syncEventName, syncEventAttributes);
                    }
                }
            }
        }

        /// <summary>
        /// Works on a copy of the watcher list. A watcher qualifies if it has no Default exit
        /// reason and is a human child or older in a sitting or standing posture. One is chosen at
        /// random, and its current interaction's state machine is asked for the one-shot state with
        /// exit transitions. The chosen sim's look-at interest rises to 300, and a global alarm
        /// restores all watchers after kNumMinutesToLookAtTVDuringSyncEvent minutes.
        /// </summary>
        private void RequestOneShotSyncEvent(string syncEventName, TVChannelData.SyncEventAttributes syncEventAttributes)
        {
            List<Sim> allSimsWatching = new List<Sim>(mSimsWatchingTv);
            List<Sim> appropriateSimsWatching = new List<Sim>();

            foreach (Sim sim in allSimsWatching)
            {
                if (!sim.HasExitReason(ExitReason.Default) && IsSimAgeAndPostureAppropriate(sim))
                {
                    appropriateSimsWatching.Add(sim);
                }
            }

            if (appropriateSimsWatching.Count > 0)
            {
                Sim sim = RandomUtil.GetRandomObjectFromList(appropriateSimsWatching);

                InteractionInstance interaction = sim.CurrentInteraction;

                if (interaction != null)
                {
                    StateMachineClient smc = interaction.mCurrentStateMachine;
                    string stateToEnter = syncEventAttributes.JazzGraphOneShotStateName;

                    if (!string.IsNullOrEmpty(stateToEnter) && smc != null)
                    {
                        smc.RequestState(false, "x", stateToEnter, DriverRequestFlags.UseExitTransitions);
                        AlarmManager.Global.AddAlarm(kNumMinutesToLookAtTVDuringSyncEvent, TimeUnit.Minutes, RemoveSyncEventLookats,
                            "Wait to remove sync lookats", AlarmType.DeleteOnReset, this);
                        sim.LookAtManager.SetInteractionLookAt(this, 300, LookAtJointFilter.Head);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the watching look-at interest on every sim currently in the list, not only the
        /// one that played the event.
        /// </summary>
        private void RemoveSyncEventLookats()
        {
            List<Sim> allSimsWatching = new List<Sim>(mSimsWatchingTv);

            foreach (Sim sim in allSimsWatching)
            {
                sim.LookAtManager.SetInteractionLookAt(this, kLookAtInterestingnessWhenWatching, LookAtJointFilter.Head);
            }            
        }

        /// <summary>
        /// Requires a sitting or standing posture, child age or older, and a human, so toddlers,
        /// pets and postures of other types never play sync events.
        /// </summary>
        private bool IsSimAgeAndPostureAppropriate(Sim actor)
        {
            Posture posture = actor.Posture;

            bool sittingOrStanding = (posture != null && (posture is SittingPosture || posture is Sim.StandingPosture));
            bool childOrAbove = actor.SimDescription.ChildOrAbove;
            bool isHuman = actor.IsHuman;

            return (sittingOrStanding && childOrAbove && isHuman);
        }
        #endregion

        #region UI Callbacks (static)
        #region Postures
        /// <summary>
        /// UI callbacks: TVIsOn is true only for a MovieScreen that is playing and TVIsOff only for
        /// a MovieScreen that is off, so both are false for any other object.
        /// </summary>
        public static bool TVIsOn(GameObject parameter, SimDescription active)
        {
            MovieScreen tvScreen = parameter as MovieScreen;

            return ((tvScreen != null) && (tvScreen.IsTurnedOn()));
        }


        public static bool TVIsOff(GameObject parameter, SimDescription active)
        {
            MovieScreen tvScreen = parameter as MovieScreen;

            return ((tvScreen != null) && (!tvScreen.IsTurnedOn()));
        }
        #endregion
        #endregion

        #region IBarkable Methods
        /// <summary>
        /// Dogs can bark at the screen only while it plays.
        /// </summary>
        public bool IsBarkable()
        {
            return IsTurnedOn();
        }
        #endregion
    }
}
