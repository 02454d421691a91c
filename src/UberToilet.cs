/*
 * Extends the game's Toilet with looping music and a switchable self-cleaning mode. OnStartup
 * attaches the sit, booby-trap, cleanable, repairable and upgradable components, then registers
 * the use, maintenance, music and self-clean interactions. Music state is held in mToiletOnStatus,
 * mSelectedSound and mMusicSoundHandle, and every start or stop goes through StartMusic and
 * StopMusic, whether it comes from the menus, from reset and dispose, or from the use routine.
 * UseToilet.Run drives the animation state machine from queueing to exit, playing music during the
 * visit in Auto mode, then dirtying, flushing, self-cleaning and optionally chaining hand washing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Objects.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;



namespace Sims3.Store.Objects
{
 [RuntimeExport]
    public class UberToilet : Toilet
    {      
    #region Enums
		    /// <summary>
		    /// ON plays music continuously. Auto plays it only while UseToilet runs on an unbroken
		    /// toilet. OFF keeps it silent.
		    /// </summary>
		    public enum ToiletOnStatus:int
		    {
			    OFF,
			    ON,
			    Auto
		    };
		    /// <summary>
		    /// SelectMusic casts these values to int and uses them as indexes into mMusicOptions,
		    /// so their order must match that array: Sound1 is 0 and picks "uber_song_one".
		    /// </summary>
		    public enum MusicOption:int
		    {
			    Sound1,
			    Sound2,
			    Sound3
            };
    #endregion
    #region Variables
        /// <summary>
        /// LocalizeString prepends this prefix, so "SelectMusicBroken" is looked up as
        /// "Store/Objects/UberToilet:SelectMusicBroken".
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/UberToilet:";

        /// <summary>
        /// Sound names indexed by mSelectedSound; StartMusic picks one at random when no option has
        /// been chosen.
        /// </summary>
        public static string[] mMusicOptions = new string[] {
		    "uber_song_one",
		    "uber_song_two",
		    "uber_song_three" };

        /// <summary>
        /// These static tuning objects are returned by the overridden tuning properties, so every
        /// UberToilet instance shares the same values.
        /// </summary>
        [Tunable]
		private static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();


        [Tunable]
        private static CleanableComponent.Tuning kCleanableTuning = new CleanableComponent.Tuning();

        [Tunable]
        private static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();

        [Tunable]
        private static Sims3.Gameplay.Objects.Plumbing.Toilet.Tuning kToiletTuning = new Sims3.Gameplay.Objects.Plumbing.Toilet.Tuning();
        
        /// <summary>
        /// Used both as the LerpToFill duration in Run and as the length of the single timed stage
        /// in ConfigureInteraction.
        /// </summary>
        [Tunable]
        private static float kMaxLengthUseToilet = 30f;

        /// <summary>
        /// Run compares this with the timeout count of the HadNoHandWashingOpportunity buff; with
        /// the default 30, a count of 30 or less makes the Sim run to the toilet.
        /// </summary>
        [Tunable]
	    [TunableComment("If the hasToPee timeout has less time remaining than this in minutes, your Sim runs to the toilet.")]
	    private static int kTimeoutRemainingForBladderEmergency = 30;

        /// <summary>
        /// Passed as the timeout to Line.WaitForTurn in Run.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        private static float kTimeToWaitInLine = 0f;

	    /// <summary>
	    /// Consulted only when the Sim sits and the shared tuning's AutoFlushes is true; it is
	    /// passed to RandomChance as a float.
	    /// </summary>
	    [Tunable]
	    [TunableComment("This value is the chance between 0 and 100 of a auto flushing toilet flushing while the Sim is using it.")]
	    private static int kChanceOfToiletAutoFlushWhileInUse = 90;

	    /// <summary>
	    /// Read only by ShouldSit, and only for Sims who are not female, against the
	    /// AumuseBeingWatched buff's timeout count.
	    /// </summary>
	    [Tunable]
	    [TunableComment("If the hasToPee timeout has less time remaining than this in minutes, they will sit.")]
	    private static int kTimeoutRemainingToSit = 30;

        /// <summary>
        /// Serves two roles in Run: as the percent chance of the TasteOfHaK buff when self-cleaning
        /// is not active, and as the hygiene amount added when it is (30 by default).
        /// </summary>
        [TunableComment("Chance of getting relaxed moodlet with nonupgrade toilet.  float, gpe default 30.0f.")]
	    [Tunable]
	    private static float kChanceOfRelaxed = 30f;


	    /// <summary>
	    /// Starts as OFF, the enum's zero value, so a new toilet is silent until the player changes
	    /// it.
	    /// </summary>
	    private ToiletOnStatus mToiletOnStatus;
	    /// <summary>
	    /// Null whenever nothing is playing; StopMusic disposes the sound and resets this to null.
	    /// </summary>
	    private ObjectSound mMusicSoundHandle;

        /// <summary>
        /// The slot given here is the same one Run routes the Sim to before using the toilet.
        /// </summary>
        private SitData sittingData = new SitData(PartArea.Bottom, (Slot)824351308u, (Slot)0u, "", SitStyle.Normal);
        /// <summary>
        /// -1 means no song has been chosen, so StartMusic picks randomly on each start. Because -1
        /// never equals a MusicOption, no SelectMusic entry is greyed out as already selected.
        /// </summary>
        private int mSelectedSound = -1;
        /// <summary>
        /// Has an effect only once the SelfCleaning upgrade is installed; Run checks both this flag
        /// and the upgrade.
        /// </summary>
        private bool mSelfCleanOn = true;
        #endregion

        #region Properties

			/// <summary>
			/// The tuning overrides below hand the base Toilet code this class's static tunables
			/// instead of the base ones.
			/// </summary>
			public override Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive EnvironmentTuning
			{
				get
				{
					return kEnvironmentTuning;
				}
			}
			public override CleanableComponent.Tuning CleanableTuning
			{
				get
				{
					return kCleanableTuning;
				}
			}
			public override RepairableComponent.Tuning RepairableTuning
			{
				get
				{
					return kRepairableTuning;
				}
			}
			public override Sims3.Gameplay.Objects.Plumbing.Toilet.Tuning ToiletTuning
			{
				get
				{
					return kToiletTuning;
				}
			}

        #endregion

        #region Methods
        /// <summary>
        /// The sittable component receives the comfort score, the sit-name key and the single
        /// SitData. The upgrade list limits this object to SelfCleaning and PreventBreakage. Base
        /// Toilet interactions are reused except use, which is replaced by this class's UseToilet.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<SittableComponent>(new object[] { ToiletTuning.ComfyBuffScore, sLocalizationKey + "SitInteractionName", new List<SitData>(new SitData[] { sittingData }) });
            AddComponent<BoobyTrapComponent>(new object[] { BoobyTrapTuning });
            AddComponent<ToiletCleanable>(new object[] { CleanableTuning });
            AddComponent<ToiletRepairable>(new object[] { RepairableComponent.RepairableType.ToiletSink, RepairableTuning });
            List<Upgrade> upgrades = new List<Upgrade>();
            upgrades.Add(Upgrade.SelfCleaning);
            upgrades.Add(Upgrade.PreventBreakage);
            AddComponent<UpgradableComponent>(new object[] { upgrades });
            AddInteraction(UberToilet.UseToilet.Singleton);
            AddInteraction(Toilet.Repair.Singleton);
            AddInteraction(Toilet.Clean.Singleton);
            AddInteraction(Toilet.Vomit.Singleton);
            AddInteraction(Toilet.Flush.Singleton);
            AddInteraction(Toilet.UpgradeSelfCleaning.Singleton);
            AddInteraction(Toilet.UpgradePreventBreakage.Singleton);
            AddInteraction(Toilet.Tinker.Singleton);
            AddInteraction(UberToilet.SelectMusic.Singleton);
            AddInteraction(UberToilet.TurnMusicOnOff.Singleton);
            AddInteraction(UberToilet.SelfCleanOnOff.Singleton);
        }
        protected override string OverflowFxName
        {
            get
            {
                return "s30_toiletModerateOverflow";
            }
        }
        /// <summary>
        /// Stops music before base disposal so the looping sound handle is released together with
        /// the object.
        /// </summary>
        public override void Dispose()
        {
            StopMusic();
            base.Dispose();
        }

		    /// <summary>
		    /// Dropping the handle first means an ON toilet restarts with a fresh loop. Auto and
		    /// OFF toilets end silent after reset, even if a Sim was mid-use.
		    /// </summary>
		    protected override void DoReset(Sims3.Gameplay.Abstracts.GameObject.ResetInformation resetInformation)
		    {
		        StopMusic();
			    if (mToiletOnStatus == ToiletOnStatus.ON)
			    {
				    StartMusic();
			    }
			    base.DoReset(resetInformation);
		    }

        /// <summary>
        /// Because StopMusic runs first, the handle is always null by the null check, so each call
        /// replaces any playing loop with a new one. When mSelectedSound is -1 the song may differ
        /// from start to start.
        /// </summary>
        private void StartMusic()
        {
            StopMusic();

            string soundToPlay;
            if (mSelectedSound == -1)
            {
                soundToPlay = RandomUtil.GetRandomObjectFromList<string>(mMusicOptions);
            }
            else
            {
                soundToPlay = mMusicOptions[mSelectedSound];
            }

            if (null == mMusicSoundHandle)
            {
                mMusicSoundHandle = new ObjectSound(ObjectId, soundToPlay);
                mMusicSoundHandle.StartLoop();
            }
        }

        /// <summary>
        /// Clearing the handle after disposing makes repeated calls no-ops, which DoReset and
        /// StartMusic rely on.
        /// </summary>
        private void StopMusic()
        {
            if (null != mMusicSoundHandle)
            {
                mMusicSoundHandle.Stop();
                mMusicSoundHandle.Dispose();
                mMusicSoundHandle = null;
            }
        }

	    /// <summary>
	    /// Adds sLocalizationKey to the given name and localizes it with the Sim's gender.
	    /// </summary>
	    private static string LocalizeString(bool isFemale, string name, params object[] parameters)
	    {
		    return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
	    }
        #endregion
        #region Interactions

        /// <summary>
        /// Replaces the base use interaction. It queues the Sim, routes to the seat slot, plays the
        /// state machine, updates motives and buffs, and cleans up the shared state on exit.
        /// </summary>
        private sealed class UseToilet : Interaction<Sim, UberToilet>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, UberToilet, UseToilet>
            {
                /// <summary>
                /// Offered only when the toilet is not in use; broken or dirty toilets stay usable.
                /// </summary>
                protected override bool Test(Sim a, UberToilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.InUse;
                }

                /// <summary>
                /// Reuses the base game's toilet interaction name key.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return Localization.LocalizeString("Gameplay/Objects/Plumbing/Toilet/UseToilet:InteractionName", new object[] {
                    parameters
                });
                }
            }

            protected override bool Run()
            {
                // Fetched once so it can set the walk style, have its timeout paused for the
                // visit, and be resumed afterwards.
                BuffInstance buffInstance = Actor.BuffManager.GetElement(BuffNames.HadNoHandWashingOpportunity);
                if (null != buffInstance)
                {
                    if (buffInstance.mTimeoutCount <= kTimeoutRemainingForBladderEmergency)
                    {
                        RequestWalkStyle(Sim.WalkStyle.Run);
                    }
                }

                // Returns false when the Sim does not get a turn, either within kTimeToWaitInLine
                // or before one of the listed exit reasons.
                if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.Default, ExitReason.PassengerChanged | ExitReason.MoveTo, kTimeToWaitInLine))
                {
                    return false;
                }

                if (!(Actor.RouteToSlotAndCheckInUse(Target, (Slot)824351308u)))
                {
                    return false;
                }
                ClearRequestedWalkStyles();
                // A null situation is allowed; the visit then proceeds without privacy handling,
                // and the later null checks skip situation-dependent steps.
                mSituation = ToiletSituation.Create(Actor, Actor.LotCurrent);
                if (null != mSituation)
                {
                    if (!(mSituation.Start()))
                    {
                        return false;
                    }
                    // Routes again after the situation starts. On failure, the situation is ended
                    // before returning so it is not left active.
                    if (!(Actor.RouteToSlotAndCheckInUse(Target, (Slot)824351308u)))
                    {
                        mSituation.ExitToiletSituation();
                        return false;
                    }
                }
                // From here on the player cannot cancel, so the sequence below runs through to
                // StandardExit unless the interaction is reset.
                CancellableByPlayer = false;
                StandardEntry();
                StateMachineClient client = StateMachineClient.Acquire(Actor, "ubertoilet_store");
                client.AddInterest(TraitNames.HandWashing);
                
                client.SetActor("x", Actor);
                client.SetActor("ubertoilet", Target);

                client.EnterState("x", "Enter");
                // The animation receives the current dirty and broken states as parameters.
                client.SetParameter("isDirty", Target.Cleanable.NeedsToBeCleaned);
                client.SetParameter("isBroken", Target.Repairable.Broken);
                // Recorded so that Cleanup restores the censor even if Run exits early.
                mCensorEnabled = true;
                Actor.EnableCensor(Sim.CensorType.BathroomFunctions);

                // These animation script events restore the censor and fire the booby trap at
                // their points in the clip.
                client.AddOneShotScriptEventHandler(120u, TurnOffCensorGrid);
                client.AddOneShotScriptEventHandler(200u, TriggerTrapCallback);
                // Pauses the buff's countdown for the visit; it is unpaused after the loop on
                // every path that gets that far.
                if (null != buffInstance)
                {
                    buffInstance.mTimeoutPaused = true;
                }
                bool sitting = false;
                if (ShouldSit(Actor))
                {
                    sitting = true;
                    Target.PutDownSeat(client);
                    client.RequestState("x", "peeSitting");
                    if (null != Target.SculptureComponent)
                    {
                        if (SculptureComponent.SculptureMaterial.Biohazard == Target.SculptureComponent.Material)
                        {
                            Actor.BuffManager.AddElement(BuffNames.CreepyBiohazardToiletUser, Origin.FromSatOnBiohazardToilet);
                        }
                    }

                    // The auto-flush reaction can play only in the sitting branch, with
                    // kChanceOfToiletAutoFlushWhileInUse percent odds.
                    if (Target.ToiletTuning.AutoFlushes && RandomUtil.RandomChance((float)kChanceOfToiletAutoFlushWhileInUse))
                    {
                        client.RequestState("x", "flushReaction");
                    }
                }
                else
                {
                    Target.PutUpSeat(client);
                    client.RequestState("x", "peeStanding");
                }
                // In Auto mode, music plays only for the visit and only on an unbroken toilet; OFF
                // and ON are left as they are.
                if (!(Target.Repairable.Broken))
                {
                    if (Target.mToiletOnStatus == ToiletOnStatus.Auto)
                    {
                        Target.StartMusic();
                    }
                }
                // The bladder motive lerps toward full over kMaxLengthUseToilet minutes while
                // DoLoop runs the timed stage set up in ConfigureInteraction.
                BeginCommodityUpdate(CommodityKind.PeeFromObject, 0f);
                BeginCommodityUpdates();
                Actor.Motives.LerpToFill(this, CommodityKind.PeeFromObject, kMaxLengthUseToilet);
                StartStages();
                OccultImaginaryFriend.GrantMilestoneBuff(Actor, BuffNames.GotToBed, Origin.FromPeeing, true, true, false);
                // loopSuccess decides the commodity end, whether the potion bladder override is
                // cleared, and the return value.
                bool loopSuccess = DoLoop(ExitReason.Default);
                Actor.BuffManager.UnpauseBuff(BuffNames.GotToBed);
                EndCommodityUpdates(loopSuccess);
                if (loopSuccess)
                {
                    Motive motive = Actor.Motives.GetMotive(CommodityKind.PeeFromObject);
                    if (null != motive)
                    {
                        motive.PotionBladderDecayOverride = false;
                    }
                }
                if (null != buffInstance)
                {
                    buffInstance.mTimeoutPaused = false;
                }
                // Dirtying happens before the self-clean step below, so a self-cleaning toilet
                // ends clean after each use.
                Target.Cleanable.DirtyInc(Actor);
                if (Target.ShouldPutDownSeat(Actor))
                {
                    Target.PutDownSeat(client);
                }
                InteractionInstance interactionInstance = null;
                // A line count above one is treated as others waiting; this suppresses hand
                // washing and sends the actor to an adjacent room afterwards.
                bool othersWaiting = Target.Line.MemberCount() > 1;
                if (Target.Repairable.Broken)
                {
                    if (sitting)
                    {
                        client.RequestState("x", "electricBreakSitting");
                    }
                    else
                    {
                        client.RequestState("x", "electricBreakStanding");
                    }
                }
                // Volume rises and a manual flush is considered only when no one intruded and the
                // shared tuning does not auto-flush.
                if (((mSituation == null) || (!(mSituation.SomeoneDidIntrude))) && (!(Target.ToiletTuning.AutoFlushes)))
                {
                    Target.ToiletVolume++;
                    if (Target.ShouldFlush(Actor, Autonomous))
                    {
                        Target.FlushToilet(Actor, client, true);
                    }
                }
                // The hand-washing interaction is created here but pushed only after StandardExit,
                // as a continuation.
                if (((mSituation == null) || (!(mSituation.SomeoneDidIntrude))) && (Target.ShouldWashHands(Actor) && (!(othersWaiting))))
                {
                    Sink sink = Toilet.FindClosestSink(Actor);
                    if (null != sink)
                    {
                        interactionInstance = Sink.WashHands.Singleton.CreateInstance(sink, Actor, GetPriority(), false, true);
                    }
                }
                // Runs even when the toilet is broken; in that case StopMusic does nothing because
                // no music was started.
                if (Target.mToiletOnStatus == ToiletOnStatus.Auto)
                {
                    Target.StopMusic();
                }
                if (!(Target.Repairable.Broken))
                {
                    // With the upgrade installed and the flag on, the toilet is force-cleaned, the
                    // buff is always granted and hygiene rises by kChanceOfRelaxed. Otherwise the
                    // buff is granted with kChanceOfRelaxed percent odds.
                    if (Target.Upgradable.SelfCleaning && Target.mSelfCleanOn)
                    {
                        client.RequestState("x", "autoClean");
                        Target.Cleanable.ForceClean();
                        Actor.BuffManager.AddElement(BuffNames.TasteOfHaK, 0);
                        Actor.Motives.ChangeValue(CommodityKind.Hygiene, (float)kChanceOfRelaxed);
                    }
                    else if (RandomUtil.RandomChance(kChanceOfRelaxed))
                    {
                        Actor.BuffManager.AddElement(BuffNames.TasteOfHaK, 0);
                    }
                }
                client.RequestState("x", "Exit");
                if (mSituation != null)
                {
                    mSituation.ExitToiletSituation();
                }
                if (othersWaiting)
                {
                    PrivacySituation.RouteToAdjacentRoom(Actor);
                }
                StandardExit();
                if (interactionInstance != null)
                {
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
                }
                // Returns the loop result even though the exit steps above run either way.
                return loopSuccess;
            }

            /// <summary>
            /// Animation-event handler that restores the censor mid-clip. mCensorEnabled stays
            /// true, so Cleanup calls AutoEnableCensor again.
            /// </summary>
            public void TurnOffCensorGrid(StateMachineClient sender, IEvent evt)
            {
                Actor.AutoEnableCensor();
            }

            /// <summary>
            /// Animation-event handler that hands the actor to the toilet's booby-trap logic.
            /// </summary>
            public void TriggerTrapCallback(StateMachineClient sender, IEvent evt)
            {
                ((UberToilet)Target).TriggerTrap(Actor);
            }

            /// <summary>
            /// Female Sims always sit. Other Sims sit only while they have the AumuseBeingWatched
            /// buff with a timeout count at or under kTimeoutRemainingToSit; for example, 20
            /// against the default 30 means sit, while 45 means stand.
            /// </summary>
            public bool ShouldSit(Sim s)
            {
                if (s.SimDescription.Gender == CASAgeGenderFlags.Female)
                {
                    return true;
                }
                BuffInstance element = s.BuffManager.GetElement(BuffNames.AumuseBeingWatched);
                if (element != null)
                {
                    if (element.mTimeoutCount <= kTimeoutRemainingToSit)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// One timed stage lasting kMaxLengthUseToilet, which StartStages and DoLoop in Run
            /// depend on.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(), UberToilet.kMaxLengthUseToilet, false, true, false);
                List<Stage> list = new List<Stage>();
                list.Add(stage);
                Stages = list;
            }

            /// <summary>
            /// Undoes the censor and ends the situation when Run is interrupted. Setting mSituation
            /// to null keeps this from ending the situation twice.
            /// </summary>
            public override void Cleanup()
            {
                if (mCensorEnabled)
                {
                    Actor.AutoEnableCensor();
                }
                if (null != mSituation)
                {
                    mSituation.ExitToiletSituation();
                    mSituation = null;
                }
                base.Cleanup();
            }

            private ToiletSituation mSituation;
            private bool mCensorEnabled;
        }

        /// <summary>
        /// Plays a chosen song. Each menu entry carries its own Definition holding one MusicOption.
        /// </summary>
        private sealed class SelectMusic : Interaction<Sim, UberToilet>
        {
            protected override bool Run()
            {
                // The definition is the per-option instance built in AddInteractions, not the
                // Singleton.
                SelectMusic.Definition definition = InteractionDefinition as SelectMusic.Definition;
                // The enum is stored as its int value and later used as an index into
                // mMusicOptions.
                Target.mSelectedSound = (int)definition.musicOption;
                // Only ON restarts the music at once. Auto uses the new choice on the next visit,
                // and OFF just keeps it.
                if (Target.mToiletOnStatus == ToiletOnStatus.ON)
                {
                    Target.StartMusic();
                }
                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, UberToilet, SelectMusic>
            {
                /// <summary>
                /// Greyed out with a tooltip when the toilet is broken, in use, or already set to
                /// this entry's option.
                /// </summary>
                protected override bool Test(Sim a, UberToilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "SelectMusicBroken", new object[]
				    {
					    a
				    }));
                        return false;
                    }
                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "SelectMusicUse", new object[]
				    {
					    a
				    }));
                        return false;
                    }
                    if (target.mSelectedSound == (int)musicOption)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "SelectMusicSelected", new object[]
				    {
					    a
				    }));
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Places the song entries under a shared submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
			    {
				    Localization.LocalizeString("Store/Objects/UberToilet:SelectMusicMenuPath", new object[0]) + Localization.Ellipsis
			    };
                }
                /// <summary>
                /// Builds one entry per MusicOption, labelled by "Music" plus the enum name; for
                /// example, Sound2 looks up "Store/Objects/UberToilet:MusicSound2".
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, UberToilet target, List<InteractionObjectPair> results)
                {
                    foreach (MusicOption selectedSound in Enum.GetValues(typeof(MusicOption)))
                    {
                        results.Add(new InteractionObjectPair(new Definition(LocalizeString(actor.IsFemale, "Music" + selectedSound.ToString(), new object[0]), selectedSound), iop.Target));
                    }
                }

                protected override string GetInteractionName(Sim a, UberToilet target, InteractionObjectPair interaction)
                {
                    return this.MenuText;
                }
                public Definition()
                {
                }

                /// <summary>
                /// Used by AddInteractions so each entry knows its label and option.
                /// </summary>
                public Definition(String text, MusicOption selectedSound)
                {
                    MenuText = text;
                    musicOption = selectedSound;
				}
				public MusicOption musicOption;
				public String MenuText = String.Empty;
            }
        }
	    /// <summary>
	    /// Sets the ON, OFF or Auto mode. Auto stops music now because it plays only while the
	    /// toilet is in use.
	    /// </summary>
	    private sealed class TurnMusicOnOff : Interaction<Sim, UberToilet>
	    {
		    protected override bool Run()
		    {
                // Reads the mode from the per-entry Definition made in AddInteractions.
                TurnMusicOnOff.Definition definition = InteractionDefinition as TurnMusicOnOff.Definition;
			    Target.mToiletOnStatus = definition.toiletStatus;
			    switch (Target.mToiletOnStatus)
			    {
				    case ToiletOnStatus.ON: 
					    Target.StartMusic();
					    break; 
				    case ToiletOnStatus.OFF:
				    case ToiletOnStatus.Auto:
					    Target.StopMusic();
					    break; 
			    }
			    return true;
		    }

		    public static readonly InteractionDefinition Singleton = new Definition();

		    private sealed class Definition : InteractionDefinition<Sim, UberToilet, UberToilet.TurnMusicOnOff>
		    {

			    /// <summary>
			    /// Same broken and in-use checks as SelectMusic, reusing its tooltip keys, but with
			    /// no already-selected check, so the current mode can be picked again.
			    /// </summary>
			    protected override bool Test(Sim a, UberToilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			    {
                    if (target.Repairable.Broken)
				    {
					    greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "SelectMusicBroken", new object[]
						    {
							    a
						    }));
					    return false;
				    }
				    if (target.InUse)
				    {
					    greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "SelectMusicUse", new object[]
						    {
							    a
						    }));
					    return false;
				    }
				    return true;
			    }
			    public override string[] GetPath(bool isFemale)
			    {
				    return new string[]
					    {
						    Localization.LocalizeString("Store/Objects/UberToilet:TurnOnToiletMenuPath", new object[0]) + Localization.Ellipsis
					    };
			    }
			    /// <summary>
			    /// One entry per ToiletOnStatus, labelled by "SetSound" plus the enum name, for
			    /// example "SetSoundAuto".
			    /// </summary>
			    protected override void AddInteractions(InteractionObjectPair iop, Sim actor, UberToilet target, List<InteractionObjectPair> results)
			    {
				    foreach (UberToilet.ToiletOnStatus selectedStatus in Enum.GetValues(typeof(UberToilet.ToiletOnStatus)))
				    {
                        results.Add(new InteractionObjectPair(new Definition(LocalizeString(actor.IsFemale, "SetSound" + selectedStatus.ToString(), new object[0]), selectedStatus), iop.Target));
				    }
			    }

			    protected override string GetInteractionName(Sim a, UberToilet target, InteractionObjectPair interaction)
			    {
				    return this.MenuText;
			    }
				public Definition()
				{
				}

			    /// <summary>
			    /// Used by AddInteractions so each entry carries its label and target mode.
			    /// </summary>
			    public Definition(String text, ToiletOnStatus selectedStatus)
			    {
				    MenuText = text;
				    toiletStatus = selectedStatus;
				}
			    public ToiletOnStatus toiletStatus;
			    public String MenuText = String.Empty;
		    }
	    }
	    /// <summary>
	    /// Toggles self-cleaning and ties auto-flushing to the same flag.
	    /// </summary>
	    private sealed class SelfCleanOnOff : Interaction<Sim, UberToilet>
	    {
		    protected override bool Run()
		    {
			    Target.mSelfCleanOn = !(Target.mSelfCleanOn);
			    // kToiletTuning is static, so this changes AutoFlushes for every UberToilet. When
			    // it is true, Run skips the manual flush and may play the flush reaction.
			    Target.ToiletTuning.AutoFlushes = Target.mSelfCleanOn;
			    return true;
		    }

		    public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, UberToilet, SelfCleanOnOff>
            {
			    /// <summary>
			    /// Offered only once the SelfCleaning upgrade is installed.
			    /// </summary>
			    protected override bool Test(Sim a, UberToilet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			    {
				    return target.Upgradable.SelfCleaning;
			    }

			    /// <summary>
			    /// The label names the action the click performs: while self-cleaning is on, it
			    /// offers the "SelfCleanOff" text.
			    /// </summary>
			    protected override string GetInteractionName(Sim actor, UberToilet target, InteractionObjectPair iop)
			    {
				    if (target.mSelfCleanOn)
				    {
					    return LocalizeString(actor.IsFemale, "SelfCleanOff", new object[] { });
				    }
				    return LocalizeString(actor.IsFemale, "SelfCleanOn", new object[] { });
			    }
            }
	    }
    #endregion
    }
}
