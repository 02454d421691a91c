/*
 * Runs a surf area object that one Sim surfs on while other Sims can watch. The Surf interaction
 * takes an unbroken board from the Sim's inventory or creates a prop board, routes to one of the
 * area's routing slots, and then runs a timed loop. That loop performs queued or randomly picked
 * tricks and rolls for falls, and it ends after the tuned duration or after a failure that adds an
 * exit reason. While surfing, the Sim carries a proxy interaction that lists the trick and watch
 * choices; picking a trick runs an immediate DoTricks interaction that pushes the trick onto the
 * running Surf's queue. Watchers route into range and loop until the area is no longer in use.
 */
namespace Sims3.Store.Objects
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Pools;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using System;
    using System.Collections.Generic;

    [RuntimeExport]
    public class SurfArea : GameObject, IWatchable
    {
        private static ulong kSurfing_AlmostAMeal = 5462586343562353008UL;
        private static ulong kSurfing_LooseSeal = 5462585244050725248UL;
        private static ulong kSurfing_MondoWave = 5462585244050725264UL;
        private static ulong kSurfing_GetPitted = 5462585244050725280UL;
        /// <summary>
        /// OnCreation copies these slots into mRoutingSlots, and Surf.Run routes the Sim to
        /// whichever one of them it reaches.
        /// </summary>
        [Tunable, TunableComment("Routing Slots for routing to the wave machine")]
        private static Slot[] kRoutingSlots = new Slot[]{ unchecked((Slot) 824351308u), unchecked((Slot) 824351309u), unchecked((Slot) 824351310u) };
        /// <summary>
        /// SurfLoop adds an exit reason once the loop's lifetime passes this many minutes.
        /// </summary>
        [Tunable, TunableComment("Surf Duration in Sim Minutes")]
        private static float kSurfDuration = 120f;
        /// <summary>
        /// CheckFailure compares against kSurfDuration minus this value: with 120 and 20, a plain
        /// fall after minute 100 ends the session, and an earlier fall remounts.
        /// </summary>
        [Tunable, TunableComment("If a Sim fails a trick and there is less then this amount of time in sim minutes till the end of the interaction they will just exit.")]
        private static float kSurfEarlyExitTime = 20f;
        /// <summary>
        /// Indexed by the surfer's skill level, so it needs one entry for each level from 0 to 10.
        /// SurfLoop rolls this chance on every loop iteration, separately from any trick roll.
        /// </summary>
        [Tunable, TunableComment("Chance To Fail Per Surf Level Skill while surfing this should be pretty low is it will hit every iteration of the loop. Level [0-10]")]
        private static float[] kChanceToFail = new float[] { 5f, 4f, 3f, 2f, 1f, 0.75f, 0.5f, 0.25f, 0.15f, 0.1f, 0.5f };
        /// <summary>
        /// Rolled right after each trick animation, indexed by skill level: a level 0 surfer uses
        /// 60, a level 10 surfer uses 10.
        /// </summary>
        [Tunable, TunableComment("Chance to fail after doing a trick per level.  Level [0-10]")]
        private static float[] kChanceToFailTrick = new float[]{60f, 55f, 50f, 45f, 40f, 35f, 30f, 25f, 20f, 15f, 10f};
        /// <summary>
        /// Rolled first inside CheckFailure. A hit breaks the board in CleanUpBoard and ends the
        /// session.
        /// </summary>
        [TunableComment("Chance to epic fail when failing"), Tunable]
        private static float kChanceToEpicFail = 10f;
        /// <summary>
        /// Run counts how many of these thresholds the skill level reaches: level 3 gives wave 1,
        /// level 5 gives wave 2, and level 8 gives wave 3.
        /// </summary>
        [TunableComment("Levels for Animation Change.  Starts at lowest level, then first entry is medium level of wave, second entry is final level of wave"), Tunable]
        private static float[] kSkillLevelForNewWave = new float[] { 4f, 7f };
        [Tunable, TunableComment("Skill Gain Per Hour of surfing")]
        private static float kSurfSkillPerSimHour = 800f;
        /// <summary>
        /// Sets how long SurfLoop waits after the last trick before it enqueues a random one.
        /// </summary>
        [TunableComment("Duration between attempting tricks in Sim minutes"), Tunable]
        private static float kTrickLoopWait = 15f;
        [TunableComment("Distance they will route around the surf area if they are waiting in line."), Tunable]
        private static float kRouteToRange = 6f;
        [Tunable, TunableComment("Minimum Distance A sim will route to.  This is to prevent sims from waiting in the routing slots")]
        private static float kMinRouteRadius = 1f;
        [Tunable, TunableComment("Minimum distance a Sim will route away when done surfing.")]
        private static float kMinRouteAwayDistance = 2f;
        [TunableComment("Maximum Distance a sim will route away when done surfing."), Tunable]
        private static float kMaxRouteAwayDistance = 3f;
        [TunableComment("Duration in sim hours the Jig will hang around in case of error."), Tunable]
        private static float kJigCleanupAlarm = 3f;
        [Tunable, TunableComment("The Max time they will wait in line (in sim Hours) before they abandon trying to surf.")]
        private static float kMaxWaitDuration = 6f;
        /// <summary>
        /// Used both as the range RouteToWatch routes into and as the distance limit in
        /// WatchSurfer's Test.
        /// </summary>
        [TunableComment("Watch Radius"), Tunable]
        private static float kWatchRadius = 15f;
        private const ulong kSurfingSkillStoreGUID = 0xc471a5L;
        /// <summary>
        /// Substring(6) drops the leading namespace segment and the dots become slashes, giving
        /// "Store/Objects/SurfArea"; LocalizeString appends ":" and the entry name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/SurfArea";

        /// <summary>
        /// Filled in OnCreation from kRoutingSlots and handed to RouteToSlotList as an array in
        /// Surf.Run.
        /// </summary>
        private List<Slot> mRoutingSlots;
        /// <summary>
        /// Kept in step by RegisterWatcher and UnregisterWatcher, which the IWatchable watch
        /// interactions call.
        /// </summary>
        protected List<IGenericWatchInteraction> mWatchers = new List<IGenericWatchInteraction>();
        /// <summary>
        /// Emptied when the object is reset.
        /// </summary>
        private Queue<ulong> mSimQueue = new Queue<ulong>();
        /// <summary>
        /// Stopped and dropped by CleanUpSound, which both DoReset and Surf.Cleanup call.
        /// </summary>
        private ObjectSound mSurfSound;

        public static ulong Surfing_AlmostAMeal
        {
            get
            {
                return kSurfing_AlmostAMeal;
            }
        }

        public static ulong Surfing_LooseSeal
        {
            get
            {
                return kSurfing_LooseSeal;
            }
        }

        public static ulong Surfing_MondoWave
        {
            get
            {
                return kSurfing_MondoWave;
            }
        }

        public static ulong Surfing_GetPitted
        {
            get
            {
                return kSurfing_GetPitted;
            }
        }

        /// <summary>
        /// Uses the non-female form of the entry. For example, name "TooFarAway" looks up
        /// "Store/Objects/SurfArea:TooFarAway".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return LocalizeString(false, name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Copies the tunable slot array into an instance list before the base creation runs.
        /// </summary>
        public override void OnCreation()
        {
            this.mRoutingSlots = new List<Slot>();
            for (int i = 0; i < kRoutingSlots.Length; i++)
            {
                this.mRoutingSlots.Add(kRoutingSlots[i]);
            }
            base.OnCreation();
        }

        /// <summary>
        /// Registers the surf and trick interactions and the watch interaction on the object.
        /// </summary>
        public override void OnStartup()
        {
            base.AddInteraction(Surf.Singleton);
            base.AddInteraction(Aerial.Singleton);
            base.AddInteraction(HandStand.Singleton);
            base.AddInteraction(HangTen.Singleton);
            base.AddInteraction(WatchSurfer.SingletonWatch);
            // If a Sim is already using the area when it starts up, its proxy entry is removed and
            // added again, so that Sim ends up with exactly one.
            if (base.InUse)
            {
                this.mActorsUsingMe[0].RemoveInteractionByType(ProxyInteractions.Singleton);
                this.mActorsUsingMe[0].AddInteraction(ProxyInteractions.Singleton);
            }
        }

        private void CleanUpSound()
        {
            if (this.mSurfSound != null)
            {
                this.mSurfSound.Stop();
                this.mSurfSound = null;
            }
        }

        /// <summary>
        /// Stops the surf sound and strips the trick proxy from every Sim using the area. This
        /// happens before the base reset, which may clear the user list.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            this.CleanUpSound();
            for (int i = 0; i < base.ActorsUsingMe.Count; i++)
            {
                base.ActorsUsingMe[i].RemoveInteractionByType(ProxyInteractions.Singleton);
            }
            base.DoReset(resetInformation);
            this.mSimQueue.Clear();
        }

        public void RegisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            this.mWatchers.Add(watchInteraction);
        }

        public void UnregisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            this.mWatchers.Remove(watchInteraction);
        }

        /// <summary>
        /// Returns false when nobody is surfing. A Sim farther than kWatchRadius routes to that
        /// radius, and a closer Sim only turns to face the area.
        /// </summary>
        public bool RouteToWatch(Sim sim)
        {
            if (!base.InUse)
            {
                return false;
            }
            if (sim.GetDistanceToObject(this) > kWatchRadius)
            {
                return sim.RouteToObjectRadius(this, kWatchRadius);
            }
            return sim.RouteTurnToFace(base.Position);
        }

        /// <summary>
        /// Interaction performed on the object that surfing will take place on. 
        /// </summary>
        private sealed class Surf : Interaction<Sim, SurfArea>
        {
            private bool mCanEpicFail = true;
            private SurfBoard mSurfBoard;
            /// <summary>
            /// True when the board was made out of world rather than taken from the inventory.
            /// CleanUpBoard then destroys it instead of giving it back.
            /// </summary>
            private bool mPropSurfBoard;
            /// <summary>
            /// Used as an index into the per-level failure tables, so it must stay within 0 to 10.
            /// </summary>
            private int mActorsSkillLevel;
            private SurfArea.SurfState mSurfState;
            /// <summary>
            /// Set only by an epic fail in CheckFailure, and read by CleanUpBoard to break the
            /// board.
            /// </summary>
            private bool mEpicFail;
            /// <summary>
            /// Holds four wave effects, in the order front left, front right, back left, back
            /// right. StartWave fills it and Cleanup stops it.
            /// </summary>
            private VisualEffect[] vfx = new VisualEffect[4];
            /// <summary>
            /// Filled by DoTricks through QueueTrick and by SurfLoop's random pick; SurfLoop
            /// performs one trick per iteration.
            /// </summary>
            private Queue<SurfArea.Trick> mQueuedTrick = new Queue<SurfArea.Trick>();
            private List<SurfArea.Trick> mAvaliableTricks = new List<SurfArea.Trick>();
            private int mSkillInt;
            private GameObject mSeal;
            private SocialJig mEmergencyJig;
            /// <summary>
            /// Loop lifetime in Sim minutes after which SurfLoop may start a random trick. A value
            /// of 0 means it has not been initialised yet.
            /// </summary>
            private float mNextTrickTick;
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Called from DoTricks.Run. The trick runs on a later SurfLoop iteration, not right
            /// away.
            /// </summary>
            public void QueueTrick(SurfArea.Trick queueTrick)
            {
                this.mQueuedTrick.Enqueue(queueTrick);
            }

            /// <summary>
            /// The Sim surfs on a board from its inventory, else on a prop board, with the tricks
            /// and the wave of its surfing level, until SurfLoop ends the session.
            /// </summary>
            protected override bool Run()
            {
                // Picks the first unbroken board in the inventory. If there is none, or it can't
                // be removed from the inventory, a prop board is created out of world instead.
                this.mSurfBoard = base.Actor.Inventory.FindAll<SurfBoard>(false).Find(delegate(SurfBoard b) { return !b.Broken; });
                this.mPropSurfBoard = (this.mSurfBoard == null) || !base.Actor.Inventory.TryToRemove(this.mSurfBoard);
                if (this.mPropSurfBoard)
                {
                    this.mSurfBoard = GlobalFunctions.CreateObjectOutOfWorld("SurfBoard") as SurfBoard;
                }
                int slotIndex;
                // Fails before StandardEntry when no routing slot can be reached, so no entry
                // animation or loop runs.
                if (!base.Actor.RouteToSlotList(base.Target, base.Target.mRoutingSlots.ToArray(), out slotIndex))
                {
                    return false;
                }
                base.StandardEntry();
                this.mSurfBoard.AddToUseList(base.Actor);
                // A negative level is clamped to 0 so it can index the per-level chance tables.
                this.mActorsSkillLevel = Math.Max(0, base.Actor.SkillManager.GetSkillLevel((Sims3.Gameplay.Skills.SkillNames)SurfArea.kSurfingSkillStoreGUID));
                // The wave grows a level at each of kSkillLevelForNewWave: 1 to 3.
                this.mSkillInt = 1 + Array.FindAll(SurfArea.kSkillLevelForNewWave, delegate(float level) { return this.mActorsSkillLevel >= level; }).Length;
                // Adds each Trick value from Aerial up to but not including Count, which gives
                // three tricks; None and Count are never picked.
                for (SurfArea.Trick trick = SurfArea.Trick.Aerial; trick < SurfArea.Trick.Count; trick++)
                {
                    this.mAvaliableTricks.Add(trick);
                }
                // The seal starts fully transparent. It only appears when the animation fires
                // event 500, and event 501 removes it.
                this.mSeal = GlobalFunctions.CreateObjectOutOfWorld("Seal") as GameObject;
                this.mSeal.SetOpacity(0f, 0f);
                this.mSeal.AddToUseList(base.Actor);
                base.EnterStateMachine("surfarea_store", "Enter", "x");
                base.SetActor("surfboard", this.mSurfBoard);
                base.SetActor("surfarea", base.Target);
                // Animation events drive the visuals. Event 100 starts the wave effects once, 101
                // hides the board once, 102 shows the Sim and board each time it fires, and 500
                // and 501 both go to SetupSeal.
                base.AddOneShotScriptEventHandler(100u, this.StartWave);
                base.AddOneShotScriptEventHandler(101u, this.SetBoardInvisible);
                base.AddPersistentScriptEventHandler(102u, this.SetSimVisible);
                base.AddPersistentScriptEventHandler(500u, this.SetupSeal);
                base.AddPersistentScriptEventHandler(501u, this.SetupSeal);
                base.AnimateSim("SurfReady");
                base.AnimateSim("SurfIdle");
                this.mSurfState = SurfArea.SurfState.Surfing;
                // Gives the Sim the proxy interaction, so that clicking the surfer offers the
                // trick and watch choices.
                this.ShowTrickInteractions(true);
                base.BeginCommodityUpdates();
                // The loop keeps running SurfLoop until an exit reason is added. Commodity updates
                // span exactly the loop.
                bool succeeded = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.SurfLoop), base.mCurrentStateMachine);
                base.EndCommodityUpdates(succeeded);
                base.AnimateSim("Exit");
                base.StandardExit();
                return succeeded;
            }

            private void SurfLoop(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // On the first iteration the first trick is scheduled kTrickLoopWait minutes
                // ahead. For example, a start at lifetime 0.5 gives a tick at 15.5.
                if (this.mNextTrickTick == 0f)
                {
                    this.mNextTrickTick = ld.mLifeTime + SurfArea.kTrickLoopWait;
                }
                // This only requests an exit; the rest of the iteration still runs.
                if (ld.mLifeTime > SurfArea.kSurfDuration)
                {
                    base.Actor.AddExitReason(ExitReason.StuffToDo);
                }
                // A queued trick, whether from the player or from the random pick below, is played
                // at once and pushes the next random pick kTrickLoopWait minutes later.
                if (this.mQueuedTrick.Count > 0)
                {
                    this.mNextTrickTick = ld.mLifeTime + SurfArea.kTrickLoopWait;
                    this.mSurfState = SurfArea.SurfState.DoingTrick;
                    base.AnimateSim("Trick" + this.mQueuedTrick.Dequeue());
                    // When the trick roll hits and CheckFailure ends the session, the method
                    // returns before the idle animation and the per-iteration fall roll.
                    if (RandomUtil.RandomChance(SurfArea.kChanceToFailTrick[this.mActorsSkillLevel]) && !this.CheckFailure(ld.mLifeTime, true))
                    {
                        return;
                    }
                    // If CheckFailure recovered, the state is already Surfing and SurfIdle has
                    // already played. SurfIdle is replayed only when the state is still
                    // DoingTrick.
                    if (this.mSurfState != SurfArea.SurfState.Surfing)
                    {
                        base.AnimateSim("SurfIdle");
                    }
                }
                else if ((ld.mLifeTime > this.mNextTrickTick) && (this.mAvaliableTricks.Count > 0))
                {
                    // The random trick is only queued here and is played on the next iteration.
                    // For example, with a tick of 15.5, a trick is queued at lifetime 16 and
                    // played on the following iteration.
                    this.mQueuedTrick.Enqueue(RandomUtil.GetRandomObjectFromList<SurfArea.Trick>(this.mAvaliableTricks));
                }
                // Runs the per-iteration fall roll. The animations, state and exit reason that
                // CheckFailure sets are what matter here.
                if (RandomUtil.RandomChance(SurfArea.kChanceToFail[this.mActorsSkillLevel]) && !this.CheckFailure(ld.mLifeTime, false))
                {
                }
            }

            /// <summary>
            /// Returns true when the Sim remounts and keeps surfing, and false when it has added an
            /// exit reason.
            /// </summary>
            private bool CheckFailure(float lifetime, bool fromTrick)
            {
                // The epic fail roll comes first, so any fall can become an epic fall, whatever
                // its cause.
                if (RandomUtil.RandomChance(SurfArea.kChanceToEpicFail) && this.mCanEpicFail)
                {
                    // After a trick, the Sim returns to idle first, so that the epic fail
                    // animation starts from the idle state.
                    if (fromTrick)
                    {
                        base.AnimateSim("SurfIdle");
                    }
                    base.AnimateSim("SurfEpicFail");
                    // Marks the board to be broken in CleanUpBoard and ends the session.
                    this.mEpicFail = true;
                    this.mSurfState = SurfArea.SurfState.ReadyToExit;
                    base.Actor.AddExitReason(ExitReason.StuffToDo);
                    return false;
                }
                base.AnimateSim("SurfFail");
                this.mSurfState = SurfArea.SurfState.ReadyToExit;
                // A fall late in the session ends it. With 120 and 20, a fall at minute 105 exits
                // and a fall at minute 50 remounts. A Frankenstein Sim exits on any fall.
                if ((lifetime > (SurfArea.kSurfDuration - SurfArea.kSurfEarlyExitTime)) || base.Actor.SimDescription.IsFrankenstein)
                {
                    base.Actor.AddExitReason(ExitReason.StuffToDo);
                    return false;
                }
                // Plays the remount and idle animations and puts the state back to Surfing, so the
                // loop carries on.
                base.AnimateSim("SurfReady");
                base.AnimateSim("SurfIdle");
                this.mSurfState = SurfArea.SurfState.Surfing;
                return true;
            }

            /// <summary>
            /// Handler for event 102. It makes both the Sim and the board fully visible.
            /// </summary>
            private void SetSimVisible(StateMachineClient smc, IEvent evt)
            {
                base.Actor.SetOpacity(1f, 0f);
                this.mSurfBoard.SetOpacity(1f, 0f);
            }

            /// <summary>
            /// Handler for event 101. It hides the board, which stays hidden until event 102 or the
            /// end of CleanUpBoard.
            /// </summary>
            private void SetBoardInvisible(StateMachineClient smc, IEvent evt)
            {
                this.mSurfBoard.SetOpacity(0f, 0f);
            }

            private void StartWave(StateMachineClient smc, IEvent evt)
            {
                // Effect names end with the wave level from Run. For example, skill level 5 gives
                // wave 2 and the name "store_surfing_fwaveL2". Each effect is parented to its own
                // slot on the surf area.
                this.vfx[0] = VisualEffect.Create("store_surfing_fwaveL" + this.mSkillInt);
                this.vfx[1] = VisualEffect.Create("store_surfing_fwaveR" + this.mSkillInt);
                this.vfx[2] = VisualEffect.Create("store_surfing_bwaveL" + this.mSkillInt);
                this.vfx[3] = VisualEffect.Create("store_surfing_bwaveR" + this.mSkillInt);
                this.vfx[0].ParentTo(base.Target, unchecked((Slot) 831137836u));
                this.vfx[1].ParentTo(base.Target, unchecked((Slot) 831137837u));
                this.vfx[2].ParentTo(base.Target, unchecked((Slot) 831137838u));
                this.vfx[3].ParentTo(base.Target, unchecked((Slot) 831137839u));
                for (int i = 0; i < 4; i++)
                {
                    this.vfx[i].Start();
                }
            }

            /// <summary>
            /// Event 500 shows the seal if it still exists. Event 501 destroys it, after which a
            /// later 500 does nothing.
            /// </summary>
            private void SetupSeal(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 500:
                        if (this.mSeal != null)
                        {
                            this.mSeal.SetOpacity(1f, 0f);
                        }
                        break;

                    case 501:
                        this.CleanUpSeal();
                        break;
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, SurfArea, SurfArea.Surf>
            {
                /// <summary>
                /// Tired Sims and Sims with the Uncomfortable trait get a greyed-out tooltip.
                /// Mermaids are refused without one.
                /// </summary>
                protected override bool Test(Sim a, SurfArea target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
                {
                    if (a.BuffManager.HasElement(BuffNames.TooTired))
                    {
                        tooltip = InteractionInstance.CreateTooltipCallback(SurfArea.LocalizeString("TooTiredToSurf", new object[] { a }));
                        return false;
                    }
                    if (a.TraitManager.HasElement(TraitNames.Uncomfortable))
                    {
                        tooltip = InteractionInstance.CreateTooltipCallback(SurfArea.LocalizeString("NotInterested", new object[] { a }));
                        return false;
                    }
                    return !a.OccultManager.HasOccultType(OccultTypes.Mermaid);
                }

                protected override string GetInteractionName(Sim actor, SurfArea target, InteractionObjectPair iop)
                {
                    return SurfArea.LocalizeString(actor.IsFemale, "surf", new object[0]);
                }
            }

            /// <summary>
            /// The old proxy is always removed first, so calling this with true never leaves two
            /// proxy entries on the Sim.
            /// </summary>
            private void ShowTrickInteractions(bool show)
            {
                base.Actor.RemoveInteractionByType(SurfArea.ProxyInteractions.Singleton);
                if (show)
                {
                    base.Actor.AddInteraction(SurfArea.ProxyInteractions.Singleton);
                }
            }

            /// <summary>
            /// Releases everything that Run set up, in this order: sound, wave effects, proxy,
            /// board, seal, jig, then the Sim's opacity.
            /// </summary>
            public override void Cleanup()
            {
                base.Target.CleanUpSound();
                for (int i = 0; i < 4; i++)
                {
                    if (this.vfx[i] != null)
                    {
                        this.vfx[i].Stop();
                        this.vfx[i] = null;
                    }
                }
                // The proxy is removed only when this Surf is still the Sim's current interaction.
                if (base.Actor.CurrentInteraction == this)
                {
                    this.ShowTrickInteractions(false);
                }
                this.CleanUpBoard();
                this.CleanUpSeal();
                this.CleanUpEmegencyJig();
                // Sets the Sim back to full opacity, whichever visibility events fired.
                base.Actor.SetOpacity(1f, 0f);
                base.Cleanup();
            }

            /// <summary>
            /// An epic fail breaks the board; otherwise it is set to its placed geometry. The board
            /// then leaves the Sim's use list.
            /// </summary>
            private void CleanUpBoard()
            {
                if (this.mSurfBoard != null)
                {
                    if (this.mEpicFail)
                    {
                        this.mSurfBoard.SetBroken();
                    }
                    else
                    {
                        this.mSurfBoard.SetGeometryState("place");
                    }
                    if (this.mSurfBoard.ActorsUsingMe.Contains(base.Actor))
                    {
                        this.mSurfBoard.RemoveFromUseList(base.Actor);
                    }
                    // A prop board is destroyed. An owned board goes back to the inventory, and if
                    // the inventory refuses it, the board is disposed.
                    if (this.mPropSurfBoard)
                    {
                        this.mSurfBoard.Destroy();
                        this.mSurfBoard = null;
                    }
                    else if (!base.Actor.Inventory.TryToAdd(this.mSurfBoard))
                    {
                        this.mSurfBoard.Dispose();
                    }
                    else
                    {
                        // The board is made visible again because event 101 may have hidden it.
                        this.mSurfBoard.SetOpacity(1f, 0f);
                    }
                }
            }

            /// <summary>
            /// Also reached from event 501, so the null check and reset allow a second call from
            /// Cleanup.
            /// </summary>
            private void CleanUpSeal()
            {
                if (this.mSeal != null)
                {
                    this.mSeal.RemoveFromUseList(base.Actor);
                    this.mSeal.Destroy();
                    this.mSeal = null;
                }
            }

            private void CleanUpEmegencyJig()
            {
                if (this.mEmergencyJig != null)
                {
                    this.mEmergencyJig.Destroy();
                    this.mEmergencyJig = null;
                }
            }
        }

        private sealed class ReturnToLand : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private SocialJigOnePerson mJig;

            /// <summary>
            /// The Sim routes away from the water, between the tuned distances.
            /// </summary>
            protected override bool Run()
            {
                base.Actor.RouteAway(SurfArea.kMinRouteAwayDistance, SurfArea.kMaxRouteAwayDistance, false, base.GetPriority(), true, true, true, RouteDistancePreference.NoPreference);
                return true;
            }

            /// <summary>
            /// Destroys the one-person jig if one is set, then runs the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, SurfArea.ReturnToLand>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return SurfArea.LocalizeString(actor.IsFemale, "returnToLand", new object[0]);
                }
            }
        }

        /// <summary>
        /// An immediate interaction that does not start surfing itself. It only queues its
        /// definition's trick when the Sim's current interaction is a Surf; otherwise it does
        /// nothing and still returns true.
        /// </summary>
        private class DoTricks : ImmediateInteraction<Sim, SurfArea>
        {
            public static readonly InteractionDefinition DoTricksSingleton = new DoTrickDefinition();

            protected override bool Run()
            {
                DoTrickDefinition interactionDefinition = base.InteractionDefinition as DoTrickDefinition;
                Surf currentInteraction = base.Actor.CurrentInteraction as Surf;
                if (currentInteraction != null)
                {
                    currentInteraction.QueueTrick(interactionDefinition.CurrentTrick);
                }
                return true;
            }

            [DoesntRequireTuning]
            public class DoTrickDefinition : ImmediateInteractionDefinition<Sim, SurfArea, SurfArea.DoTricks>
            {
                protected SurfArea.Trick mTrick;

                /// <summary>
                /// The trick's enum name is the localization entry. For example, Trick.HangTen
                /// looks up "Store/Objects/SurfArea:HangTen".
                /// </summary>
                protected override string GetInteractionName(Sim a, SurfArea target, InteractionObjectPair interaction)
                {
                    return SurfArea.LocalizeString(this.mTrick.ToString(), new object[0]);
                }

                protected override bool Test(Sim a, SurfArea target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
                {
                    // Only the Sim that is currently using the area passes, so other Sims are not
                    // offered tricks.
                    return (target.InUse && target.ActorsUsingMe.Contains(a));
                }

                public SurfArea.Trick CurrentTrick
                {
                    get
                    {
                        return this.mTrick;
                    }
                }
            }
        }

        private sealed class Aerial : SurfArea.DoTricks
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SurfArea.DoTricks.DoTrickDefinition
            {
                /// <summary>
                /// Each trick subclass only sets which Trick its definition queues; DoTricks.Run
                /// reads it back through CurrentTrick.
                /// </summary>
                public Definition()
                {
                    this.mTrick = SurfArea.Trick.Aerial;
                }
            }
        }

        private sealed class HangTen : SurfArea.DoTricks
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SurfArea.DoTricks.DoTrickDefinition
            {
                public Definition()
                {
                    this.mTrick = SurfArea.Trick.HangTen;
                }
            }
        }

        private sealed class HandStand : SurfArea.DoTricks
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SurfArea.DoTricks.DoTrickDefinition
            {
                public Definition()
                {
                    this.mTrick = SurfArea.Trick.Handstand;
                }
            }
        }

        private sealed class ProxyInteractions : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Only the entries that AddInteractions lists are run, never the proxy itself.
            /// </summary>
            protected override bool Run()
            {
                return false;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, SurfArea.ProxyInteractions>
            {
                /// <summary>
                /// The choices appear only while the clicked Sim's current interaction targets a
                /// SurfArea, and they are all aimed at that area. WatchSurfer's Test still rejects
                /// the surfer itself as a watcher.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    Interaction<Sim, SurfArea> currentInteraction = target.CurrentInteraction as Interaction<Sim, SurfArea>;
                    if (currentInteraction != null)
                    {
                        results.Add(new InteractionObjectPair(SurfArea.Aerial.Singleton, currentInteraction.Target));
                        results.Add(new InteractionObjectPair(SurfArea.HangTen.Singleton, currentInteraction.Target));
                        results.Add(new InteractionObjectPair(SurfArea.HandStand.Singleton, currentInteraction.Target));
                        results.Add(new InteractionObjectPair(SurfArea.WatchSurfer.SingletonWatch, currentInteraction.Target));
                    }
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
                {
                    return true;
                }
            }
        }

        private sealed class WatchSurfer : Sim.GenericWatch
        {
            /// <summary>
            /// Routes into watch range and registers as a watcher on the area. It then loops until
            /// WatchSurfingLoop adds an exit reason.
            /// </summary>
            protected override bool Run()
            {
                IWatchable target = base.Target as IWatchable;
                if (target == null)
                {
                    return false;
                }
                // RouteToWatch fails when the area is not in use or the route fails, so the Sim
                // never registers in those cases.
                if (!target.RouteToWatch(base.Actor))
                {
                    return false;
                }
                target.RegisterWatcher(this);
                base.StandardEntry(false);
                bool incrementStat = false;
                // A Sim swimming in a pool watches with its idle loop instead of the GenericWatch
                // state machine. The flag records this so that the Exit animation is skipped
                // later.
                if (base.Actor.Posture is SwimmingInPool)
                {
                    incrementStat = true;
                    base.Actor.LoopIdle();
                }
                else
                {
                    base.EnterStateMachine("GenericWatch", "Enter", new string[] { "x" });
                    base.AnimateSim("NeutralWatchLoop");
                }
                base.Actor.RegisterGroupTalk();
                base.BeginCommodityUpdates();
                base.PerformOnWatchEvent();
                bool flag3 = base.DoLoop(ExitReason.Default, new InsideLoopFunction(this.WatchSurfingLoop), null);
                base.EndCommodityUpdates(flag3);
                base.Actor.UnregisterGroupTalk();
                if (!incrementStat)
                {
                    base.AnimateSim("Exit");
                }
                base.StandardExit(false, false);
                return flag3;
            }

            /// <summary>
            /// Runs on each loop iteration. It adds an exit reason once the surf area is no longer
            /// in use or the watcher has the TooTired buff.
            /// </summary>
            private void WatchSurfingLoop(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                if (!base.Target.InUse)
                {
                    base.Actor.AddExitReason(ExitReason.StuffToDo);
                }
                if (base.Actor.BuffManager.HasElement(BuffNames.TooTired))
                {
                    base.Actor.AddExitReason(ExitReason.StuffToDo);
                }
            }

            public static readonly InteractionDefinition SingletonWatch = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, SurfArea, SurfArea.WatchSurfer>
            {
                /// <summary>
                /// Watching is offered only while someone else is surfing, and only to a Sim within
                /// kWatchRadius. A Sim farther away gets a "TooFarAway" tooltip.
                /// </summary>
                protected override bool Test(Sim a, SurfArea target, bool isAutonomous, ref GreyedOutTooltipCallback tooltip)
                {
                    if (!target.InUse)
                    {
                        return false;
                    }
                    if (target.IsActorUsingMe(a))
                    {
                        return false;
                    }
                    if (a.GetDistanceToObject(target) > SurfArea.kWatchRadius)
                    {
                        tooltip = InteractionInstance.CreateTooltipCallback(SurfArea.LocalizeString("TooFarAway", new object[] { a.SimDescription.FullName }));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, SurfArea target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:Watch", new object[0]);
                }
            }
        }

        /// <summary>
        /// Surf moves between Surfing, DoingTrick and ReadyToExit. SurfLoop reads the state to
        /// decide whether to replay the idle animation after a trick.
        /// </summary>
        private enum SurfState
        {
            None,
            ReadyToSurf,
            Surfing,
            ReadyToExit,
            DoingTrick
        }

        /// <summary>
        /// The value names are joined onto "Trick" to name the animation state, so Handstand plays
        /// "TrickHandstand". They also serve as localization entries.
        /// </summary>
        private enum Trick
        {
            None,
            Aerial,
            HangTen,
            Handstand,
            Count
        }
    }
}
