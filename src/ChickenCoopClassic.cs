/*
 * Runs a placeable chicken coop whose egg, chick and feeding cycle is driven by persisted game
 * alarms, and which Sims use through a set of nested interaction classes. A morning alarm, plus an
 * evening alarm while the coop is fed, calls AddEggs. Eggs left unharvested raise a skip counter
 * until they hatch into chicks, and a grow-up alarm later removes the chicks. The alarm callbacks
 * and the interactions all read and write the same instance flags (fed, chicks, eggs, skipped
 * harvests), and the code calls RestartAlarms after each change to the fed flag or the chick timer
 * so the schedules follow the flags. Each interaction's Run first calls RestartCoopMachine so the
 * coop's animation rig exists before the Sim enters the shared "chickencoop_store" state machine.
 * Telling a joke or arguing adds the Sim to a short memory that gates fighting, and the nested
 * GoldenEgg and BigChicken types provide the rare harvest item and the animated chicken props.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using Sims3.Store.Objects;
using Sims3.Store;
using System;
using System.Collections.Generic;
using Queries = Sims3.Gameplay.Queries;


namespace Sims3.Store.Objects
{
    /// <summary>
    /// Coop object; its marker interfaces exclude it from haunting, meteor destruction and
    /// detonation.
    /// </summary>
    [RuntimeExport]
    public class ChickenCoopClassic : Sims3.Gameplay.Abstracts.GameObject, Sims3.Gameplay.Interfaces.INotHauntable, Sims3.Gameplay.Interfaces.ICannotBeDestroyedByMeteor, Sims3.Gameplay.Interfaces.ICantBeDetonated
    {
        /// <summary>
        /// Builds the localization prefix by dropping the first six characters of the namespace and
        /// turning dots into slashes: "Sims3.Store.Objects" becomes "Store.Objects", then
        /// "Store/Objects", and the result is "Store/Objects/ChickenCoopClassic".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ChickenCoopClassic";

        /// <summary>
        /// Passed to DoTimedLoop in PlayWithChicks.Run, so it sets how long the play loop lasts.
        /// </summary>
        [Tunable, TunableComment("Time in sim hours to play with baby chicks.")]
        private static float kTimeToPlayWithChicks = 1f;

        /// <summary>
        /// Lower bound for the Gaussian draw that HarvestEggs rounds into a whole egg count.
        /// </summary>
        [Tunable]
        [TunableComment("Number of eggs to give at minimum")]
        private static float kEggsNumMin = 2f;

        /// <summary>
        /// Upper bound for the same Gaussian draw; the drawn float is rounded with Math.Round, so a
        /// draw of 3.6 yields 4 eggs.
        /// </summary>
        [Tunable]
        [TunableComment("Number of eggs to give at maximum")]
        private static float kEggsNumMax = 6f;

        /// <summary>
        /// Per-egg chance, handed to RandomUtil.RandomChance, that HarvestEggs rolls for each egg
        /// slot until one golden egg is found; while the coop is fed the bonus below is added.
        /// </summary>
        [Tunable]
        [TunableComment("Chance of any egg being a golden egg")]
        private static float kEggsChanceGoldenEgg = 10f;

        /// <summary>
        /// Chance rolled for each normal egg while no golden or rotten egg has been produced yet,
        /// so one harvest yields at most one rotten egg.
        /// </summary>
        [Tunable]
        [TunableComment("Chance the egg is rotten")]
        private static float kEggsChanceRottenEgg = 5f;

        /// <summary>
        /// The weighted index chosen from this array is cast straight to Quality, so entry order
        /// must follow that enum's order. The weights sum to 33, so Great (weight 8) comes up about
        /// 8 in 33 times, and the first three qualities never come from this roll; Horrifying only
        /// appears when the rotten roll forces it.
        /// </summary>
        [Tunable]
        [TunableComment("Weighted chance to get an egg of each quality: Horrifying, Putrid, Foul, Bad, Neutral, Nice, VeryNice, Great, Excellent, Outstanding, Perfect")]
        private static float[] kEggQualityWeights = new float[] { 0f, 0f, 0f, 1f, 2f, 4f, 6f, 8f, 6f, 4f, 2f };

        /// <summary>
        /// Rolled in TellChickenJoke only for teen-or-older Sims; on success the joke turns into an
        /// argument.
        /// </summary>
        [Tunable]
        [TunableComment("Chance that telling joke will result in arguing instead.")]
        private static float kArgueChance = 20f;

        /// <summary>
        /// Rolled after the joke animation to decide whether the enlightenment buff is added.
        /// </summary>
        [Tunable]
        [TunableComment("Chance that telling joke will give enlightenment buff.")]
        private static float kJokeChanceEnlightenmentBuff = 60f;

        /// <summary>
        /// HarvestEggs adds this to the golden chance whenever mHasFed is true; it is tied to the
        /// fed flag, not to any chat state.
        /// </summary>
        [Tunable]
        [TunableComment("Bonus to chance of getting golden egg after chatting")]
        private static float kEggsBonusChanceAfterChatting = 20f;

        /// <summary>
        /// Chance that FightChicken ends in a win, which decides both the exit animation and which
        /// buff is granted.
        /// </summary>
        [Tunable]
        [TunableComment("Odds of winning a fight against the evil chicken")]
        private static float kFightOddsWinning = 60f;

        /// <summary>
        /// TestCanFightChicken greys out fighting until this many game hours have passed since
        /// mLastFought.
        /// </summary>
        [Tunable]
        [TunableComment("Hours between fights on a single chicken coop")]
        private static float kFightCooldownHours = 24f;

        /// <summary>
        /// Number of TellJoke label variants; one is picked at random each time the menu is built.
        /// </summary>
        [Tunable]
        [TunableComment("Number of joke labels for the interaction")]
        private static int kJokeNumLabels = 5;

        /// <summary>
        /// Hour of day for the daily alarm that calls AddEggs; this alarm always exists.
        /// </summary>
        [Tunable]
        [TunableComment("Time to spawn morning eggs.")]
        private static float kEggMorningSpawnHour = 5f;

        /// <summary>
        /// Hour of day for the second egg alarm, which RestartAlarms creates only while mHasFed is
        /// true.
        /// </summary>
        [Tunable]
        [TunableComment("Time to spawn evening eggs.")]
        private static float kEggEveningSpawnHour = 17f;

        /// <summary>
        /// AddEggs compares the skip counter to this value with ==, hatching chicks when the two
        /// are equal.
        /// </summary>
        [Tunable]
        [TunableComment("Number of times to skip collection before eggs hatch")]
        private static int kEggsSkippedCollectionsToGenerateChicks = 5;

        /// <summary>
        /// Total lifetime of chicks; RestartAlarms subtracts the time already elapsed to schedule
        /// their removal.
        /// </summary>
        [Tunable]
        [TunableComment("Hours for chicks to grow up.")]
        private static float kHoursForChicksToGrowUp = 48f;

        /// <summary>
        /// Simoleons taken from family funds on each feeding, and also shown in the menu label.
        /// </summary>
        [Tunable]
        [TunableComment("Cost of chicken food when feeding chickens")]
        private static int kChickenFeedCost = 5;

        /// <summary>
        /// Delay, from a GoldenEgg's creation, before its alarm swaps it for a Horrifying egg.
        /// </summary>
        [Tunable]
        [TunableComment("Hours to sit in the inventory before exotic egg becomes putrid egg")]
        private static float kExoticEggHoursBeforeRotting = 12f;

        /// <summary>
        /// Fun gain applied after a harvest that produced a golden egg.
        /// </summary>
        [Tunable]
        [TunableComment("Fun bonus to give the sim when they randomly harvest a rare egg")]
        private static float kExoticEggHarvestFunBonus = 30f;

        /// <summary>
        /// Hygiene change applied after a harvest that produced a rotten egg.
        /// </summary>
        [Tunable]
        [TunableComment("Hygiene change to give the sim when they randomly harvest a rotten egg")]
        private static float kRottenEggHygieneChange = -30f;

        /// <summary>
        /// Capacity of the argument memory; AddArgumentMemory drops the oldest entry once this many
        /// ids are stored.
        /// </summary>
        private const int kMaxArguingSimsMemoryLength = 8;

        /// <summary>
        /// Buff ids are kept as raw numbers and cast to BuffNames where they are used.
        /// </summary>
        private const ulong kGuidEggstatic = 11132721365296021576UL;

        private const ulong kGuidChickenBlocked = 11132721365296021577UL;

        private const ulong kGuidVictoryTastesLike = 11132721365296021578UL;

        private const ulong kGuidUniversalEnlightnment = 11132721365296021579UL;

        private const ulong kGuidChickMagnet = 11132721365296021580UL;

        /// <summary>
        /// Set by FeedChickens and cleared by HarvestEggs. While true, RestartAlarms keeps the
        /// evening egg alarm and HarvestEggs adds the golden-egg bonus. Persisted in ExportContent.
        /// </summary>
        private bool mHasFed;

        /// <summary>
        /// True between hatching and grow-up; it selects the "Chickens" geometry state and enables
        /// PlayWithChicks. Persisted.
        /// </summary>
        private bool mHasChicks;

        /// <summary>
        /// True once an egg alarm has fired and until a harvest or a hatch clears it; it selects
        /// the egg material and enables HarvestEggs. Persisted.
        /// </summary>
        private bool mHasEggs;

        /// <summary>
        /// Counts egg alarms that fired while eggs were still waiting. It is reset to zero while
        /// chicks exist and when chicks leave, and it is persisted.
        /// </summary>
        private int mNumEggHarvestsSkipped;

        /// <summary>
        /// Time of the last fight; DateAndTime.Invalid means no cooldown applies.
        /// </summary>
        private DateAndTime mLastFought;

        /// <summary>
        /// Handle of the daily morning AddEggs alarm; replaced each time RestartAlarms runs.
        /// </summary>
        private AlarmHandle mMorningAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Handle of the evening AddEggs alarm, or kInvalidHandle while the coop is unfed;
        /// HarvestEggs' test relies on that sentinel.
        /// </summary>
        private AlarmHandle mEveningAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Handle of the one-shot alarm that calls RemoveChicks.
        /// </summary>
        private AlarmHandle mGrowUpAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Time the current chicks hatched; RestartAlarms schedules the grow-up alarm only when
        /// this is not Invalid.
        /// </summary>
        private DateAndTime mTimeChicksSpawned;

        /// <summary>
        /// Most-recent-last list of Sim description ids that argued with the chicken; membership is
        /// required to fight.
        /// </summary>
        private List<ulong> mArgumentMemorySimDescId = new List<ulong>();

        /// <summary>
        /// Shared by the hatch and the chicks-leaving effects, so each stops and disposes the other
        /// before creating its own.
        /// </summary>
        private VisualEffect mHatchEggsEffect;

        /// <summary>
        /// Feed pile effect, replaced on every feeding and released in Dispose.
        /// </summary>
        private VisualEffect mFeedEffect;

        /// <summary>
        /// Client for the coop's own idle animation, kept separate from each interaction's state
        /// machine.
        /// </summary>
        private StateMachineClient mCoopStateMachine;

        /// <summary>
        /// Out-of-world chicken prop handed to the coop state machine as the "idleChickenLg" actor.
        /// </summary>
        private BigChicken mWalkingChicken;

        /// <summary>
        /// Looping coop ambience, started when the state machine is acquired.
        /// </summary>
        private ObjectSound mChickenAudio;

        /// <summary>
        /// Looping chick sound, started in AddChicks and stopped in RemoveChicks.
        /// </summary>
        private ObjectSound mChicksAudio;

        /// <summary>
        /// One-shot rooster call, created on first use and replayed each time eggs appear on an
        /// empty coop.
        /// </summary>
        private ObjectSound mRoosterCallAudio;

        /// <summary>
        /// Property-stream keys; ImportContent and ExportContent must use the same key for each
        /// value or saved state will not load back.
        /// </summary>
        private uint kFedField = 2339897077u;

        private uint kHasChicksField = 2339897078u;

        private uint kHasEggsField = 2339897079u;

        private uint kHarvestSkippedField = 2339897080u;

        /// <summary>
        /// Prefixes the entry name with the class key and a colon, for example
        /// "Store/Objects/ChickenCoopClassic:Feed", and passes the gender flag and arguments on to
        /// the game's localizer.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers every player interaction. Alarm, visual and animation setup is skipped while
        /// the game is in Create-a-Sim, so a coop shown there gets no egg schedule.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(PlayWithChicks.Singleton);
            AddInteraction(HarvestEggs.Singleton);
            AddInteraction(TellChickenJoke.Singleton);
            AddInteraction(ArgueWithChicken.Singleton);
            AddInteraction(FightChicken.Singleton);
            AddInteraction(FeedChickens.Singleton);
            
            if (Sims3.Gameplay.GameStates.GetCurrentSubState() != Sims3.Gameplay.InWorldState.SubState.CAS)
            {
                // Alarms are rebuilt first, then geometry and materials are set from the loaded
                // flags, and then the idle animation starts.
                RestartAlarms();
                UpdateGeostate();
                UpdateMaterials();
                RestartCoopMachine();
            }
        }

        /// <summary>
        /// Adds the cheat interactions ahead of whatever the base class adds.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_AddChicks.Singleton);
            debugInteractions.Add(DEBUG_RemoveChicks.Singleton);
            debugInteractions.Add(DEBUG_AddEggs.Singleton);
            debugInteractions.Add(DEBUG_ForceFirstArgument.Singleton);
            debugInteractions.Add(DEBUG_ClearFightCooldown.Singleton);
            base.AddDebugInteractions(debugInteractions);
        }

        /// <summary>
        /// Releases every effect, prop and sound this object owns; each one is stopped before
        /// disposal and its field is nulled so a second call does nothing.
        /// </summary>
        public override void Dispose()
        {
            if (this.mHatchEggsEffect != null)
            {
                this.mHatchEggsEffect.Stop();
                this.mHatchEggsEffect.Dispose();
                this.mHatchEggsEffect = null;
            }

            if (this.mFeedEffect != null)
            {
                this.mFeedEffect.Stop();
                this.mFeedEffect.Dispose();
                this.mFeedEffect = null;
            }

            if (this.mWalkingChicken != null)
            {
                // The prop is unparented and made fully transparent before Destroy, the same
                // sequence used wherever a chicken prop is removed.
                this.mWalkingChicken.UnParent();
                this.mWalkingChicken.SetOpacity(0f, 0f);
                this.mWalkingChicken.Destroy();
                this.mWalkingChicken = null;
            }
            if (this.mChickenAudio != null)
            {
                this.mChickenAudio.Stop();
                this.mChickenAudio.Dispose();
                this.mChickenAudio = null;
            }
            if (this.mChicksAudio != null)
            {
                this.mChicksAudio.Stop();
                this.mChicksAudio.Dispose();
                this.mChicksAudio = null;
            }
            if (this.mRoosterCallAudio != null)
            {
                this.mRoosterCallAudio.Stop();
                this.mRoosterCallAudio.Dispose();
                this.mRoosterCallAudio = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Starts the coop animation before the base class adds the object to the world.
        /// </summary>
        public override void AddToWorld()
        {
            RestartCoopMachine();
            base.AddToWorld();
        }

        /// <summary>
        /// Tears down the animation, ambience and walking chicken before the base removal.
        /// </summary>
        public override void RemoveFromWorld()
        {
            StopCoopMachine();
            base.RemoveFromWorld();
        }
        
        /// <summary>
        /// Rebuilds every alarm from the current flags. Removing each handle before re-adding it
        /// keeps repeated calls from stacking duplicate alarms, which matters because AddEggs,
        /// HarvestEggs and FeedChickens all call it.
        /// </summary>
        private void RestartAlarms()
        {
            RemoveAlarm(mMorningAlarm);
            mMorningAlarm = base.AddAlarmDay(ChickenCoopClassic.kEggMorningSpawnHour, DaysOfTheWeek.All, new AlarmTimerCallback(AddEggs), this.ToString(), AlarmType.AlwaysPersisted);
            RemoveAlarm(mEveningAlarm);
            // Reset to the invalid handle so that HarvestEggs' test treats the evening slot as
            // absent while the coop is unfed.
            mEveningAlarm = AlarmHandle.kInvalidHandle;
            if (mHasFed == true)
            {
                mEveningAlarm = base.AddAlarmDay(ChickenCoopClassic.kEggEveningSpawnHour, DaysOfTheWeek.All, new AlarmTimerCallback(AddEggs), this.ToString(), AlarmType.AlwaysPersisted);
            }
            RemoveAlarm(mGrowUpAlarm);
            // AddChicks sets the spawn time but schedules nothing itself; the grow-up alarm comes
            // from the RestartAlarms call that AddEggs makes after hatching, or from any later
            // call.
            if (mTimeChicksSpawned != DateAndTime.Invalid)
            {
                // Remaining lifetime: chicks that hatched 30 hours ago under a 48-hour setting are
                // removed 18 hours from now.
                float remainingTime = ChickenCoopClassic.kHoursForChicksToGrowUp - SimClock.ElapsedTime(TimeUnit.Hours, mTimeChicksSpawned);
                mGrowUpAlarm = base.AddAlarm(remainingTime, TimeUnit.Hours, new AlarmTimerCallback(RemoveChicks), this.ToString(), AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Makes sure the coop's idle animation is running. An existing valid state machine is only
        /// re-pointed at its actors and asked for the idle state. Otherwise a new client is
        /// acquired, entered and sent to idle, and the ambience loop is started. Every
        /// interaction's Run calls this first.
        /// </summary>
        private void RestartCoopMachine()
        {
            // The walking chicken is created once and reused; it is cleared only in
            // StopCoopMachine or Dispose.
            if (null == this.mWalkingChicken)
            {
                this.mWalkingChicken = GlobalFunctions.CreateObjectOutOfWorld("accessoryBirdLargeChicken", ProductVersion.Undefined) as BigChicken;
            }
            if (null != this.mCoopStateMachine && this.mCoopStateMachine.IsValid)
            {
                this.mCoopStateMachine.SetActor("Coop", this);
                if (null != this.mWalkingChicken)
                {
                    this.mCoopStateMachine.SetActor("idleChickenLg", this.mWalkingChicken);
                }
                this.mCoopStateMachine.RequestState(false, "Coop", "CoopIdle", (DriverRequestFlags)256);
            }
            else
            {
                // Acquiring a state machine needs a live object id, so nothing is set up before
                // the object exists in the engine.
                if (Sims3.SimIFace.Objects.IsValid(this.ObjectId))
                {
                    try
                    {
                        this.mCoopStateMachine = StateMachineClient.Acquire(this.ObjectId, "chickencoop_store", AnimationPriority.kAPOutOfWorld, false);
                        this.mCoopStateMachine.SetActor("Coop", this);
                        if (null != this.mWalkingChicken)
                        {
                            this.mCoopStateMachine.SetActor("idleChickenLg", this.mWalkingChicken);
                        }
                        this.mCoopStateMachine.EnterState("Coop", "CoopEnter");
                        this.mCoopStateMachine.RequestState(false, "Coop", "CoopIdle");
                    }
                    catch (Exception)
                    {
                        if (null != this.mCoopStateMachine)
                        {
                            this.mCoopStateMachine.Dispose();
                        }
                        this.mCoopStateMachine = null;
                    }
                    // The ambience loop is started only on the acquire path; the reuse path
                    // expects it to be playing already.
                    if (null == this.mChickenAudio)
                    {
                        this.mChickenAudio = new ObjectSound(this.ObjectId, "coop_chickens_lp");
                    }
                    if (null != this.mChickenAudio)
                    {
                        this.mChickenAudio.StartLoop();
                    }
                }
            }
        }

        /// <summary>
        /// Plays the coop exit state before disposing the client, then releases the ambience and
        /// the walking chicken. AddToWorld or the next interaction can rebuild all of them through
        /// RestartCoopMachine.
        /// </summary>
        private void StopCoopMachine()
        {
            if (null != this.mCoopStateMachine)
            {
                this.mCoopStateMachine.EnterState("Coop", "CoopExit");
                this.mCoopStateMachine.Dispose();
                this.mCoopStateMachine = null;
            }
            if (null != this.mChickenAudio)
            {
                this.mChickenAudio.Stop();
                this.mChickenAudio.Dispose();
                this.mChickenAudio = null;
            }

            if (null != this.mWalkingChicken)
            {
                this.mWalkingChicken.UnParent();
                this.mWalkingChicken.SetOpacity(0f, 0f);
                this.mWalkingChicken.Destroy();
                this.mWalkingChicken = null;
            }
        }
        
        /// <summary>
        /// Chooses the chick or empty geometry from mHasChicks, then reapplies the egg material,
        /// because the material is set on top of the chosen geometry.
        /// </summary>
        private void UpdateGeostate()
        {
            if (this.mHasChicks == true)
            {
                base.SetGeometryState("Chickens");
            }
            else
            {
                base.SetGeometryState("noChicks");
            }
            UpdateMaterials();
        }

        /// <summary>
        /// Shows or hides the egg material from mHasEggs. HarvestEggs calls this from an animation
        /// event so the eggs vanish mid-animation.
        /// </summary>
        private void UpdateMaterials()
        {
            if (this.mHasEggs == false)
            {
                SetMaterial("noEggs");
            }
            else
            {
                SetMaterial("Eggs");
            }
        }

        /// <summary>
        /// Replaces any running feed pile with a fresh one attached to a fixed slot on the coop.
        /// </summary>
        private void AddFeedEffects()
        {
            if (null != this.mFeedEffect)
            {
                this.mFeedEffect.Stop();
                this.mFeedEffect.Dispose();
                this.mFeedEffect = null;
            }
            this.mFeedEffect = VisualEffect.Create("store_coop_feedPile");
            if (null != this.mFeedEffect)
            {
                this.mFeedEffect.ParentTo(this, (Slot)0x318A282Eu);
                this.mFeedEffect.Start();
            }
        }

        /// <summary>
        /// Egg alarm callback. On an empty coop it lays eggs and plays the rooster call. If eggs
        /// are already waiting it counts a skipped harvest. Example with the defaults and an unfed
        /// coop: the morning eggs go uncollected, the next five mornings raise the counter to 5,
        /// and on that fifth morning the eggs are cleared and chicks hatch.
        /// </summary>
        private void AddEggs()
        {
            if (mHasEggs == true)
            {
                mNumEggHarvestsSkipped++;
            }
            else
            {
                mHasEggs = true;
                if (null == mRoosterCallAudio)
                {
                    mRoosterCallAudio = new ObjectSound(this.ObjectId, "coop_rooster_call");
                }
                if (null != mRoosterCallAudio)
                {
                    mRoosterCallAudio.Start();
                }
            }
            // While chicks exist the counter is held at zero, so a new hatch cannot start until
            // the current chicks have left.
            if (mHasChicks == true)
            {
                mNumEggHarvestsSkipped = 0;
            }
            if (mNumEggHarvestsSkipped == ChickenCoopClassic.kEggsSkippedCollectionsToGenerateChicks)
            {
                mHasEggs = false;
                AddChicks();
            }
            // Rebuilding the alarms here also schedules the grow-up alarm for chicks that
            // AddChicks has just hatched.
            RestartAlarms();
            UpdateMaterials();
        }

        /// <summary>
        /// Hatches chicks if none exist. It plays the hatch effect, records the spawn time that
        /// RestartAlarms uses for grow-up, switches the geometry and starts the chick loop. A
        /// second call while chicks exist returns at once.
        /// </summary>
        private void AddChicks()
        {
            if (mHasChicks == true)
            {
                return;
            }
            if (null != mHatchEggsEffect)
            {
                mHatchEggsEffect.Stop();
                mHatchEggsEffect.Dispose();
                mHatchEggsEffect = null;
            }
            mHatchEggsEffect = VisualEffect.Create("store_coop_eggHatch");
            if(null != mHatchEggsEffect)
	        {
                mHatchEggsEffect.ParentTo(this, (Slot)0x318A282Cu);
                mHatchEggsEffect.Start();
            }
            mHasChicks = true;
            mTimeChicksSpawned = SimClock.CurrentTime();
            UpdateGeostate();
            if (null == mChicksAudio)
            {
                mChicksAudio = new ObjectSound(this.ObjectId, "coop_chicks_lp");
            }
            if (null != mChicksAudio)
            {
                mChicksAudio.StartLoop();
            }
            // The notification goes only to the active household that owns the lot.
            if (null != LotCurrent.Household && LotCurrent.Household.IsActive == true)
            {
                StyledNotification.Format format = new StyledNotification.Format(LocalizeString(false, "ChicksHatched"), this.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// Grow-up alarm callback. It clears the spawn time and the alarm, resets the skip counter,
        /// restores the empty geometry, replaces the hatch effect with the leaving effect and stops
        /// the chick loop.
        /// </summary>
        private void RemoveChicks()
        {
            mTimeChicksSpawned = DateAndTime.Invalid;
            RemoveAlarm(mGrowUpAlarm);
            mHasChicks = false;
            mNumEggHarvestsSkipped = 0;
            UpdateGeostate();
            if (null != mHatchEggsEffect)
            {
                mHatchEggsEffect.Stop();
                mHatchEggsEffect.Dispose();
                mHatchEggsEffect = null;
            }
            mHatchEggsEffect = VisualEffect.Create("store_coop_chicksDissapear");
            if(null != mHatchEggsEffect)
	        {
                mHatchEggsEffect.ParentTo(this, (Slot)0x318A282Cu);
                mHatchEggsEffect.Start();
            }
            if (null != mChicksAudio)
            {
                mChicksAudio.Stop();
                mChicksAudio.Dispose();
                mChicksAudio = null;
            }
            if (null != LotCurrent.Household && LotCurrent.Household.IsActive == true)
            {
                StyledNotification.Format format = new StyledNotification.Format(LocalizeString(false, "ChicksGrewUp"), this.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// Linear lookup; the list never holds more than kMaxArguingSimsMemoryLength ids.
        /// </summary>
        private bool HasArgumentMemory(ulong simId)
        {
            return mArgumentMemorySimDescId.Contains(simId);
        }

        /// <summary>
        /// Keeps at most kMaxArguingSimsMemoryLength distinct ids, newest last. A known id is
        /// removed and re-added at the end, so it is moved rather than duplicated. With eight ids
        /// stored and a new one arriving, the id at index 0 is evicted first.
        /// </summary>
        private void AddArgumentMemory(ulong simId)
        {
            mArgumentMemorySimDescId.Remove(simId);
            if (mArgumentMemorySimDescId.Count >= kMaxArguingSimsMemoryLength)
            {
                mArgumentMemorySimDescId.RemoveAt(0);
            }
            mArgumentMemorySimDescId.Add(simId);
        }

        /// <summary>
        /// Shared by FightChicken's test and its Run. Fighting requires that the Sim argued
        /// recently, that she is not visibly pregnant, and that the coop's fight cooldown has
        /// ended. Only the pregnancy and cooldown cases supply a greyed-out tooltip; a Sim without
        /// argument memory gets none.
        /// </summary>
        public bool TestCanFightChicken(Sim a, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (HasArgumentMemory(a.SimDescription.SimDescriptionId) == false)
            {
                return false;
            }
            if (a.SimDescription.IsVisuallyPregnant)
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "PregnantSimCannotFight", new object[] { a }));
                return false;
            }
            // Example: fought 20.5 hours ago with a 24-hour cooldown gives hours = (int)3.5 = 3
            // and minutes = (int)(1440 - 1230) % 60 = 30. With 45 minutes left, hours is 0 and the
            // minutes-only tooltip shows 45.
            if (mLastFought != DateAndTime.Invalid && SimClock.ElapsedTime(TimeUnit.Hours, mLastFought) < kFightCooldownHours)
            {
                int hours = (int)(kFightCooldownHours - SimClock.ElapsedTime(TimeUnit.Hours, mLastFought));
                int mins = ((int)(kFightCooldownHours*60 - SimClock.ElapsedTime(TimeUnit.Minutes, mLastFought))) % 60;
                if (hours > 0)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "FightCooldownTooltip", new object[] { hours, mins }));
                }
                else
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "FightCooldownTooltipMinutesOnly", new object[] { mins }));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a thought balloon of the given type with the supplied thumbnail above the Sim.
        /// </summary>
        private static void AddChickenThoughtBalloon(Sim actor, ThoughtBalloonTypes balloonType, ThumbnailKey key)
        {
            ThoughtBalloonManager.BalloonData balloon = new ThoughtBalloonManager.BalloonData(key); ;
            balloon.BalloonType = balloonType;
            actor.ThoughtBalloonManager.ShowBalloon(balloon);
        }

        /// <summary>
        /// Reads the four persisted fields in order after the base data. Each read passes the
        /// current value as its default, and the first failure skips every later read. Alarms, the
        /// fight time, the chick spawn time and the argument memory are not part of this stream.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);
            if (success)
            {
                success = reader.ReadBool(kFedField, out mHasFed, mHasFed);
            }
            if (success)
            {
                success = reader.ReadBool(kHasChicksField, out mHasChicks, mHasChicks);
            }
            if (success)
            {
                success = reader.ReadBool(kHasEggsField, out mHasEggs, mHasEggs);
            }
            if (success)
            {
                success = reader.ReadInt32(kHarvestSkippedField, out mNumEggHarvestsSkipped, mNumEggHarvestsSkipped);
            }
            return success;
        }

        /// <summary>
        /// Writes the same four fields, under the same keys and in the same order that
        /// ImportContent reads them, stopping at the first failed write.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);
            if (success)
            {
                success = writer.WriteBool(kFedField, mHasFed);
            }
            if (success)
            {
                success = writer.WriteBool(kHasChicksField, mHasChicks);
            }
            if (success)
            {
                success = writer.WriteBool(kHasEggsField, mHasEggs);
            }
            if (success)
            {
                success = writer.WriteInt32(kHarvestSkippedField, mNumEggHarvestsSkipped);
            }
            return success;
        }

        /// <summary>
        /// Lets a Sim play with the chicks for a timed loop and then grants a buff.
        /// </summary>
        private sealed class PlayWithChicks : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, PlayWithChicks>
            {
                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PlayWithChicks");
                }

                /// <summary>
                /// The tooltip is set every time, but the game shows it only when the test fails,
                /// that is when there are no chicks.
                /// </summary>
                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoChicksTooltip", new object[] { a }));
                    return target.mHasChicks;
                }
            }

            /// <summary>
            /// Routes to the play slot, runs the chick animation in a timed loop and ends with the
            /// exit animation.
            /// </summary>
            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Fu))
                {
                    return false;
                }
                // Checked again after routing, because the grow-up alarm may remove the chicks
                // while the Sim is walking.
                if (this.Target.mHasChicks == false)
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");
                BeginCommodityUpdates();
                // NoYield starts the loop animation without waiting for it, so DoTimedLoop is what
                // holds the Sim in place.
                AnimateSimNoYield("PlayerPlayWithChicks");
                bool res = DoTimedLoop(ChickenCoopClassic.kTimeToPlayWithChicks);
                AnimateSim("PlayerExit");
                EndCommodityUpdates(res);
                // The buff is added even when the timed loop ended early.
                Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidChickMagnet), Origin.None);
                StandardExit();
                return res;
            }
        }

        /// <summary>
        /// Collects the waiting eggs into the Sim's inventory, with at most one special egg (golden
        /// or rotten) per harvest, then clears the egg and fed flags and rebuilds the alarms.
        /// </summary>
        private sealed class HarvestEggs : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, HarvestEggs>
            {
                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "HarvestEggs");
                }

                /// <summary>
                /// Builds a "next eggs in N minutes" tooltip from whichever egg alarm fires sooner.
                /// The evening alarm is compared only when it exists. The interaction is available
                /// only while eggs are waiting.
                /// </summary>
                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    AlarmHandle nextEggsTimer = target.mMorningAlarm;
                    if (target.mEveningAlarm != AlarmHandle.kInvalidHandle && target.GetTimeLeft(target.mEveningAlarm, TimeUnit.Minutes) < target.GetTimeLeft(target.mMorningAlarm, TimeUnit.Minutes))
                    {
                        nextEggsTimer = target.mEveningAlarm;
                    }
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoEggsYetMinutes", (int)(target.GetTimeLeft(nextEggsTimer, TimeUnit.Minutes))));
                    return target.mHasEggs;
                }
            }

            /// <summary>
            /// Event id fired by the harvest animation; the handler hides the eggs and plays the
            /// feather effect when it arrives.
            /// </summary>
            private const int kHarvestEggsEffectEvent = 0x22B; // Play harvest effect as chickens flap wings
            /// <summary>
            /// Feather burst effect, created in the animation event handler and released in
            /// Cleanup.
            /// </summary>
            private VisualEffect mEggHarvestVfxHandle;
            /// <summary>
            /// Display-only golden egg handed to the animation; the egg the Sim keeps is a separate
            /// object already placed in the inventory.
            /// </summary>
            private GameObject mEggProp;

            /// <summary>
            /// The eggs are created and placed in the inventory before the Sim enters the
            /// animation, so a full inventory only reduces the count that is reported.
            /// </summary>
            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Eu))
                {
                    return false;
                }
                // Checked again after routing, since a hatch can clear the eggs while the Sim
                // walks over.
                if (this.Target.mHasEggs == false)
                {
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                bool result = true;
                // Count drawn between the tunable minimum and maximum and rounded; Math.Round
                // rounds halves to even, so 4.5 gives 4.
                int eggsHarvested = (int)Math.Round(RandomUtil.RandomFloatGaussianDistribution(ChickenCoopClassic.kEggsNumMin, ChickenCoopClassic.kEggsNumMax));
                bool goldenEggPresent = false;
                bool rottenPresent = false;
                int totalHarvested = 0;
                IGameObject importantEggForDisposal = null;
                // Each slot tries golden first and falls back to a normal egg. Once a golden or
                // rotten egg has been kept, neither roll happens again, so later slots give only
                // normal eggs.
                for (int i = 0; i < eggsHarvested; i++)
                {
                    // The bonus depends on the fed flag, so feeding before a harvest raises every
                    // golden roll, for example from 10 to 30 with the default values.
                    float additionalChanceOfGoldenEggFromChatting = this.Target.mHasFed ? ChickenCoopClassic.kEggsBonusChanceAfterChatting : 0f;
                    if (goldenEggPresent == false && rottenPresent == false && RandomUtil.RandomChance(ChickenCoopClassic.kEggsChanceGoldenEgg + additionalChanceOfGoldenEggFromChatting))
                    {
                        //Golden Egg
                        importantEggForDisposal = GlobalFunctions.CreateObjectOutOfWorld("accessoryCoopGoldenEgg", ProductVersion.Undefined);
                        // A failed create or a full inventory destroys the object and leaves this
                        // slot empty; it does not fall back to a normal egg.
                        if (importantEggForDisposal is FailureObject)
                        {
                            importantEggForDisposal.Destroy();
                            importantEggForDisposal = null;
                        }
                        else if (!this.Actor.Inventory.TryToAdd(importantEggForDisposal))
                        {
                            importantEggForDisposal.Destroy();
                            importantEggForDisposal = null;
                        }
                        else
                        {
                            goldenEggPresent = true;
                            totalHarvested++;
                        }
                    }
                    else
                    {
                        //normal conditions
                        bool isRotten = goldenEggPresent == false && rottenPresent == false && RandomUtil.RandomChance(ChickenCoopClassic.kEggsChanceRottenEgg);
                        // Quality is drawn from the weights even for a rotten egg, and the rotten
                        // case then overrides it to Horrifying.
                        Quality quality = (Quality)RandomUtil.GetWeightedIndex(kEggQualityWeights);
                        if (isRotten)
                        {
                            quality = Quality.Horrifying;
                        }
                        // Builds a fresh Egg ingredient and sets both its plant quality level
                        // (median for the chosen tier) and its ingredient quality.
                        Ingredient egg = Ingredient.Create(IngredientData.NameToDataMap["Egg"]);
                        if (null != egg)
                        {
                            if (null != egg.Plantable)
                            {
                                egg.Plantable.QualityLevel = Plant.GetQualityLevelMedian(quality);
                            }
                            egg.IsFresh = true;
                            egg.SetQuality(quality);
                            // A rejected egg is destroyed and not counted, so the notification
                            // reports only the eggs actually kept.
                            if (!this.Actor.Inventory.TryToAdd(egg))
                            {
                                egg.Destroy();
                            }
                            else
                            {
                                totalHarvested++;
                                // The smell buff is added only when the rotten egg actually
                                // reaches the inventory.
                                if (isRotten)
                                {
                                    rottenPresent = true;
                                    this.Actor.BuffManager.AddElement(BuffNames.RottenEggSmell, Origin.None);
                                }
                            }
                        }
                    }
                }
                // Enters the shared coop state machine with the Sim as actor "x" and the coop as
                // "Coop".
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");

                // One-shot handler, so the eggs disappear and feathers fly at that point in the
                // animation, not when the flag changes.
                mCurrentStateMachine.AddOneShotScriptEventHandler(0x22B, OnAnimationEvent);

                if (goldenEggPresent == true)
                {
                    this.mEggProp = GlobalFunctions.CreateObjectOutOfWorld("accessoryCoopGoldenEgg", ProductVersion.Undefined) as GameObject;
                    if (null != this.mEggProp)
                    {
                        // Marks the prop as in use by the Sim while it is an animation actor;
                        // Cleanup clears this before destroying it.
                        mEggProp.ActorsUsingMe.Add(this.Actor);
                        this.mCurrentStateMachine.SetActor("egg", this.mEggProp);
                    }
                }
                // The flags are cleared before the animation plays. Clearing mHasFed makes
                // RestartAlarms drop the evening alarm, so the coop lays once a day until it is
                // fed again.
                Target.mHasEggs = false;
                Target.mHasFed = false;
                Target.RestartAlarms();
                AnimateSim("PlayerHarvestEggs");
                AnimateSim("PlayerExit");
                EndCommodityUpdates(result);
                // The prop's id, when the prop exists, is passed as the notification's second
                // object; Cleanup destroys the prop only after Run returns.
                if (goldenEggPresent == true)
                {
                    ObjectGuid eggGuid = ObjectGuid.InvalidObjectGuid;
                    if (null != this.mEggProp)
                    {
                        eggGuid = this.mEggProp.ObjectId;
                    }
                    Actor.ShowTNSAndPlayStingIfSelectable(LocalizeString(Actor.IsFemale, "FoundEggsAndGolden", new object[] { Actor, totalHarvested }), StyledNotification.NotificationStyle.kSystemMessage, Actor.ObjectId, eggGuid, "sting_coop_exotic_egg");
                    Actor.Motives.ChangeValue(CommodityKind.FunInternal, ChickenCoopClassic.kExoticEggHarvestFunBonus);
                }
                else if (rottenPresent == true)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FoundEggsAndRotten", new object[] { Actor, totalHarvested }), StyledNotification.NotificationStyle.kMessageTypeNotification);
                    Actor.Motives.ChangeValue(CommodityKind.HygieneInternal, ChickenCoopClassic.kRottenEggHygieneChange);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FoundEggs", new object[] { Actor, totalHarvested }), StyledNotification.NotificationStyle.kSystemMessage);
                }

                StandardExit();
                return result;
            }

            /// <summary>
            /// Ignores anything but the harvest event. It refreshes the coop material, which by now
            /// shows no eggs, and restarts the feather effect on a coop slot.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (evt == null)
                {
                    return;
                }
                uint eventId = evt.EventId;
                if (eventId != 0x22B)
                {
                    return;
                }

                Target.UpdateMaterials();
                if (null != this.mEggHarvestVfxHandle)
                {
                    this.mEggHarvestVfxHandle.Stop();
                    this.mEggHarvestVfxHandle.Dispose();
                    this.mEggHarvestVfxHandle = null;
                }
                this.mEggHarvestVfxHandle = VisualEffect.Create("store_coop_featherblast");
                if(null != this.mEggHarvestVfxHandle)
	            {
                    this.mEggHarvestVfxHandle.ParentTo(Target, (Slot)0x318A282Du);
                    this.mEggHarvestVfxHandle.Start();
                }
            }

            /// <summary>
            /// Releases the feather effect and the display egg when the interaction ends, whether
            /// it finished or was cancelled.
            /// </summary>
            public override void Cleanup()
            {
                if (null != this.mEggHarvestVfxHandle)
                {
                    this.mEggHarvestVfxHandle.Stop();
                    this.mEggHarvestVfxHandle.Dispose();
                    this.mEggHarvestVfxHandle = null;
                }
                if (null != this.mEggProp)
                {
                    mEggProp.ActorsUsingMe.Clear();
                    this.mEggProp.UnParent();
                    this.mEggProp.Destroy();
                    this.mEggProp = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Tells the chicken a joke. Teen-or-older Sims may instead be switched into an argument;
        /// otherwise a friendly chicken prop appears and the Sim may gain an enlightenment buff.
        /// </summary>
        private sealed class TellChickenJoke : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, TellChickenJoke>
            {
                /// <summary>
                /// Suffix for the "TellJoke" label; the menu instance is built with a random index,
                /// and the default of 1 is used only by the registered singleton.
                /// </summary>
                private int mNameIndex = 1; 

                public Definition() : base()
                {
                }

                public Definition(int nameIndex) : base()
                {
                    this.mNameIndex = nameIndex;
                }

                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TellJoke" + this.mNameIndex);
                }

                /// <summary>
                /// Each time the menu is built, the singleton adds one pair whose definition
                /// carries a fresh random label index; GetInt's result is offset by one so the
                /// labels start at TellJoke1.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ChickenCoopClassic target, List<InteractionObjectPair> results)
                {
                    int i = RandomUtil.GetInt(ChickenCoopClassic.kJokeNumLabels)+1;
                    results.Add(new InteractionObjectPair(new Definition(i), target));
                }
            }

            /// <summary>
            /// Per-interaction chicken prop, created in Run and destroyed in Cleanup.
            /// </summary>
            private BigChicken mTalkingChicken;

            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Cu))
                {
                    return false;
                }
                // An argument records the Sim before it is pushed, so even if the push fails the
                // Sim can now pass the memory check to fight.
                if (this.Actor.SimDescription.TeenOrAbove && RandomUtil.RandomChance(ChickenCoopClassic.kArgueChance))
                {
                    this.Target.AddArgumentMemory(this.Actor.SimDescription.SimDescriptionId);
                    InteractionInstance chicken = ArgueWithChicken.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                    // The argument replaces the joke as a continuation and keeps this
                    // interaction's priority and autonomy.
                    return this.TryPushAsContinuation(chicken);
                }
                StandardEntry();

                BeginCommodityUpdates();
                bool result = true;
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");
                // The prop is made friendly, which sets the "Normal" material and the default
                // thumbnail, and is bound as the "LargeChicken" actor.
                this.mTalkingChicken = GlobalFunctions.CreateObjectOutOfWorld("accessoryBirdLargeChicken", ProductVersion.Undefined) as BigChicken;
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.MakeGoodChicken();
                    this.mCurrentStateMachine.SetActor("LargeChicken", this.mTalkingChicken);
                    AddChickenThoughtBalloon(this.Actor, ThoughtBalloonTypes.kBountyOnHead, this.mTalkingChicken.GetThumbnailKey());
                }

                AnimateSim("PlayerAskChickenQuestion");

                // Rolled once per joke, after the question animation.
                if (RandomUtil.RandomChance(ChickenCoopClassic.kJokeChanceEnlightenmentBuff) == true)
                {
                    Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidUniversalEnlightnment), Origin.None);
                }

                AnimateSim("PlayerExit");
                EndCommodityUpdates(result);
                StandardExit();

                return result;
            }

            /// <summary>
            /// Hides and destroys the prop so it does not outlive the interaction.
            /// </summary>
            public override void Cleanup()
            {
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.UnParent();
                    this.mTalkingChicken.SetOpacity(0f, 0f);
                    this.mTalkingChicken.Destroy();
                    this.mTalkingChicken = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Argues with an evil chicken prop. Either way it records the Sim in the coop's argument
        /// memory, which unlocks fighting, and sends a notification.
        /// </summary>
        private sealed class ArgueWithChicken : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, ArgueWithChicken>
            {
                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Argue");
                }

                /// <summary>
                /// Always available in the menu. Sims reach it directly or as a continuation pushed
                /// by TellChickenJoke.
                /// </summary>
                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// Per-interaction evil chicken prop, destroyed in Cleanup.
            /// </summary>
            private BigChicken mTalkingChicken;

            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Cu))
                {
                    return false;
                }
                StandardEntry();

                BeginCommodityUpdates();
                bool result = true;
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");
                this.mTalkingChicken = GlobalFunctions.CreateObjectOutOfWorld("accessoryBirdLargeChicken", ProductVersion.Undefined) as BigChicken;
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.MakeEvilChicken();
                    this.mCurrentStateMachine.SetActor("LargeChicken", this.mTalkingChicken);
                    AddChickenThoughtBalloon(Actor, ThoughtBalloonTypes.kDangerSad, this.mTalkingChicken.GetThumbnailKey());
                }

                AnimateSim("PlayerArgue");

                // The coin flip chooses only which exit animation plays; the memory and the
                // notification that follow are the same for both results.
                bool coin = RandomUtil.CoinFlip();
                if (coin == true)
                {
                    AnimateSim("PlayerExit");
                }
                else
                {
                    AnimateSim("exitRejected");
                }

                EndCommodityUpdates(result);

                // Moves the Sim to the newest end of the memory even when already present.
                Target.AddArgumentMemory(this.Actor.SimDescription.SimDescriptionId);
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "ArgumentResponse", new object[] { Actor }), StyledNotification.NotificationStyle.kSystemMessage);

                StandardExit();
                return result;
            }

            /// <summary>
            /// Hides and destroys the evil chicken prop so it does not outlive the interaction.
            /// </summary>
            public override void Cleanup()
            {
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.UnParent();
                    this.mTalkingChicken.SetOpacity(0f, 0f);
                    this.mTalkingChicken.Destroy();
                    this.mTalkingChicken = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Fights the evil chicken when TestCanFightChicken allows it. The outcome picks an exit
        /// animation and a win or loss buff, and the fight time is stamped to start the cooldown.
        /// </summary>
        private sealed class FightChicken : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, FightChicken>
            {
                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Fight");
                }

                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Delegates to the coop so the menu test and Run apply the same memory,
                    // pregnancy and cooldown rules.
                    return target.TestCanFightChicken(a, ref greyedOutTooltipCallback);
                }
            }

            /// <summary>
            /// Per-interaction evil chicken prop, destroyed in Cleanup.
            /// </summary>
            private BigChicken mTalkingChicken;

            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Cu))
                {
                    return false;
                }
                // Run tests again after routing because the cooldown or the memory may have
                // changed since the interaction was queued; the tooltip produced here is
                // discarded.
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                if (!Target.TestCanFightChicken(Actor, ref greyedOutTooltipCallback))
                {
                    return false;
                }
                StandardEntry();

                BeginCommodityUpdates();
                bool result = true;
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");
                this.mTalkingChicken = GlobalFunctions.CreateObjectOutOfWorld("accessoryBirdLargeChicken", ProductVersion.Undefined) as BigChicken;
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.MakeEvilChicken();
                    this.mCurrentStateMachine.SetActor("LargeChicken", this.mTalkingChicken);
                    AddChickenThoughtBalloon(Actor, ThoughtBalloonTypes.kDangerSad, this.mTalkingChicken.GetThumbnailKey());
                }

                AnimateSim("PlayerArgue");
                AnimateSim("PlayerFight");

                // Win or loss rolled from the tunable odds.
                bool chickenFight = RandomUtil.RandomChance(ChickenCoopClassic.kFightOddsWinning);
                if (chickenFight == true)
                {
                    AnimateSim("PlayerExit");
                    Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidVictoryTastesLike), Origin.None);
                }
                else
                {
                    AnimateSim("exitRejected");
                    Actor.BuffManager.AddElement(unchecked((BuffNames)kGuidChickenBlocked), Origin.None);
                }

                EndCommodityUpdates(result);

                // Stamping the fight time starts the cooldown that TestCanFightChicken checks for
                // the next fight at this coop.
                if (result == true)
                {
                    Target.mLastFought = SimClock.CurrentTime();
                }

                StandardExit();
                return result;
            }

            /// <summary>
            /// Hides and destroys the evil chicken prop so it does not outlive the interaction.
            /// </summary>
            public override void Cleanup()
            {
                if (null != this.mTalkingChicken)
                {
                    this.mTalkingChicken.UnParent();
                    this.mTalkingChicken.SetOpacity(0f, 0f);
                    this.mTalkingChicken.Destroy();
                    this.mTalkingChicken = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Pays the feed cost, shows the feed pile and sets the coop as fed, which adds an evening
        /// egg alarm and the golden-egg bonus until the next harvest.
        /// </summary>
        private sealed class FeedChickens : Interaction<Sim, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChickenCoopClassic, FeedChickens>
            {
                protected override string GetInteractionName(Sim actor, ChickenCoopClassic target, InteractionObjectPair iop)
                {
                    // The cost is passed as a format argument so the label can show the price.
                    return LocalizeString(actor.IsFemale, "Feed", kChickenFeedCost);
                }

                /// <summary>
                /// Greys the option out with an insufficient-funds tooltip when the household
                /// cannot pay.
                /// </summary>
                protected override bool Test(Sim a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.FamilyFunds < kChickenFeedCost)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "InsufficientFunds"));
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                Target.RestartCoopMachine();
                if (!this.Actor.RouteToSlot(this.Target, (Slot)0x31229A4Du))
                {
                    return false;
                }
                
                // Funds are checked again after routing because they may have dropped since the
                // test ran; the charge is taken before any animation, so a cancelled feeding is
                // not refunded.
                if (this.Actor.FamilyFunds < ChickenCoopClassic.kChickenFeedCost)
                {
                    return false;
                }
                this.Actor.ModifyFunds(-ChickenCoopClassic.kChickenFeedCost);
                
                StandardEntry();

                BeginCommodityUpdates();
                bool result = true;
                EnterStateMachine("chickencoop_store", "PlayerEnter", "x", "Coop");
                
                Target.AddFeedEffects();

                AnimateSim("PlayerFeed");

                AnimateSim("PlayerExit");

                EndCommodityUpdates(result);

                //increase the egg production on the next cycle
                Target.mHasFed = true;
                // Rebuilding the alarms with mHasFed set creates the evening egg alarm right away.
                Target.RestartAlarms();

                StandardExit();
                return result;
            }
        }

        /// <summary>
        /// Cheat that runs one egg alarm tick at once, including the skip counting and any hatch it
        /// causes.
        /// </summary>
        private sealed class DEBUG_AddEggs : ImmediateInteraction<IActor, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, ChickenCoopClassic, DEBUG_AddEggs>
            {
                protected override string GetInteractionName(IActor a, ChickenCoopClassic target, InteractionObjectPair interaction)
                {
                    return "DEBUG_AddEggs";
                }

                protected override bool Test(IActor a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                this.Target.AddEggs();
                return true;
            }
        }

        /// <summary>
        /// Cheat that hatches chicks directly. AddChicks schedules no grow-up alarm, so these
        /// chicks remain until a later RestartAlarms call sets one.
        /// </summary>
        private sealed class DEBUG_AddChicks : ImmediateInteraction<IActor, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, ChickenCoopClassic, DEBUG_AddChicks>
            {
                protected override string GetInteractionName(IActor a, ChickenCoopClassic target, InteractionObjectPair interaction)
                {
                    return "DEBUG_AddChicks";
                }

                protected override bool Test(IActor a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Listed only while the coop has no chicks.
                    return target.mHasChicks == false;
                }
            }

            protected override bool Run()
            {
                this.Target.AddChicks();
                return true;
            }
        }

        /// <summary>
        /// Cheat that runs the grow-up callback immediately.
        /// </summary>
        private sealed class DEBUG_RemoveChicks : ImmediateInteraction<IActor, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, ChickenCoopClassic, DEBUG_RemoveChicks>
            {
                protected override string GetInteractionName(IActor a, ChickenCoopClassic target, InteractionObjectPair interaction)
                {
                    return "DEBUG_RemoveChicks";
                }

                protected override bool Test(IActor a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Listed only while the coop has chicks.
                    return target.mHasChicks == true;
                }
            }

            protected override bool Run()
            {
                this.Target.RemoveChicks();
                return true;
            }
        }

        /// <summary>
        /// Cheat that adds the currently selected Sim, not the actor, to the argument memory so
        /// fighting becomes available.
        /// </summary>
        private sealed class DEBUG_ForceFirstArgument : ImmediateInteraction<IActor, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, ChickenCoopClassic, DEBUG_ForceFirstArgument>
            {
                protected override string GetInteractionName(IActor a, ChickenCoopClassic target, InteractionObjectPair interaction)
                {
                    return "DEBUG_ForceFirstArgument";
                }

                protected override bool Test(IActor a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                this.Target.AddArgumentMemory(PlumbBob.SelectedActor.SimDescription.SimDescriptionId);
                return true;
            }
        }

        /// <summary>
        /// Cheat that sets the fight time to Invalid, which TestCanFightChicken treats as having no
        /// cooldown.
        /// </summary>
        private sealed class DEBUG_ClearFightCooldown : ImmediateInteraction<IActor, ChickenCoopClassic>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, ChickenCoopClassic, DEBUG_ClearFightCooldown>
            {
                protected override string GetInteractionName(IActor a, ChickenCoopClassic target, InteractionObjectPair interaction)
                {
                    return "DEBUG_ClearFightCooldown";
                }

                protected override bool Test(IActor a, ChickenCoopClassic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                this.Target.mLastFought = DateAndTime.Invalid;
                return true;
            }
        }

        /// <summary>
        /// Carryable inventory item that grants a buff while held and turns into a Horrifying egg
        /// when its timer expires.
        /// </summary>
        [RuntimeExport]
        public class GoldenEgg : Sims3.Gameplay.Abstracts.GameObject, Sims3.Gameplay.ActorSystems.ICarryable, Sims3.Gameplay.ActorSystems.IBaseCarryable, Sims3.Gameplay.ActorSystems.IHasRouteRadius, Sims3.Gameplay.Interfaces.ISuctionable, Sims3.Gameplay.INonPurgeableFromNPCInventory
        {
            /// <summary>
            /// Package and script-class names that identify this type to the game's object loading.
            /// </summary>
            public const string kPackageName = "GoldenEgg";
            public const string kScriptClass = "Sims3.Store.Objects.ChickenCoopClassic.GoldenEgg";

            /// <summary>
            /// Persisted alarm that calls OnEggGoesPutrid once the rotting delay has passed.
            /// </summary>
            private AlarmHandle mEggGoesPutridTimer = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// The rotting timer starts at creation, so time spent on the ground also counts toward
            /// rotting.
            /// </summary>
            public override void OnCreation()
            {
                base.OnCreation();
                // Schedules the single rotting alarm, using the exotic-egg delay in game hours.
                mEggGoesPutridTimer = AddAlarm(ChickenCoopClassic.kExoticEggHoursBeforeRotting, TimeUnit.Hours, OnEggGoesPutrid, this.ToString(), AlarmType.AlwaysPersisted);
            }

            /// <summary>
            /// Adds the inventory item component before subscribing, because ItemComp is that
            /// component.
            /// </summary>
            public override void OnStartup()
            {
                AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
                AddInteraction(PickUp.Singleton);
                ItemComp.OnAddToInventoryEvent += OnAddToInventoryEvent;
                ItemComp.OnRemoveFromInventoryEvent += OnRemoveFromInventoryEvent;
            }

            /// <summary>
            /// Unsubscribes from the item component's events before the base destroy runs.
            /// </summary>
            public override void Destroy()
            {
                ItemComp.OnAddToInventoryEvent -= OnAddToInventoryEvent;
                ItemComp.OnRemoveFromInventoryEvent -= OnRemoveFromInventoryEvent;
                base.Destroy();
            }

            /// <summary>
            /// Adds the buff paused whenever a golden egg enters a Sim's inventory; nothing happens
            /// for other inventory owners.
            /// </summary>
            private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
            {
                if (objAdded is GoldenEgg)
                {
                    Sim sim = inventory.Owner as Sim;
                    if (sim != null)
                    {
                        sim.BuffManager.AddElementPaused(unchecked((BuffNames)ChickenCoopClassic.kGuidEggstatic), Origin.None);
                    }
                }
            }

            /// <summary>
            /// Removes the buff only when no golden egg remains in that inventory, so holding two
            /// and dropping one keeps the buff.
            /// </summary>
            private void OnRemoveFromInventoryEvent(IGameObject objAdded, Inventory inventory)
            {
                if (objAdded is GoldenEgg)
                {
                    if (!inventory.ContainsType(typeof(GoldenEgg), 1))
                    {
                        Sim sim = inventory.Owner as Sim;
                        if (sim != null)
                        {
                            sim.BuffManager.RemoveElement(ChickenCoopClassic.kGuidEggstatic);
                        }
                    }
                }
            }

            /// <summary>
            /// Carry system settings: the distance the Sim routes to when picking the egg up, the
            /// carry model name and the content version used for it.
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
                    return "harvestable";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get
                {
                    return ProductVersion.StoreContent;
                }
            }

            /// <summary>
            /// Accepts any suction request.
            /// </summary>
            public bool OnSuctioned(Sim actor, bool isOutOfControl)
            {
                return true;
            }

            /// <summary>
            /// Rotting alarm callback. A carried egg is replaced in the same inventory by a
            /// Horrifying egg, and the owner gets the smell buff and a notification. An egg lying
            /// in the world gets a Horrifying egg placed at its position. The golden egg is
            /// destroyed in every case.
            /// </summary>
            private void OnEggGoesPutrid()
            {
                Quality quality = Quality.Horrifying;
                Ingredient egg = Ingredient.Create(IngredientData.NameToDataMap["Egg"]);
                if (null != egg)
                {
                    if (null != egg.Plantable)
                    {
                        egg.Plantable.QualityLevel = Plant.GetQualityLevelMedian(quality);
                    }
                    egg.IsFresh = true;
                    egg.SetQuality(quality);
                    // The inventory branch needs the item component and its inventory parent;
                    // without them the new egg is neither added nor placed.
                    if (this.InInventory)
                    {
                        if (null != this.ItemComp)
                        {
                            if (null != this.ItemComp.InventoryParent)
                            {
                                if (this.ItemComp.InventoryParent.TryToAdd(egg))
                                {
                                    Sim sim = this.ItemComp.InventoryParent.Owner as Sim;
                                    if (sim != null)
                                    {
                                        sim.BuffManager.AddElement(BuffNames.RottenEggSmell, Origin.None);
                                        sim.ShowTNSIfSelectable(LocalizeString(sim.IsFemale, "ReplacedWithRottenEgg", new object[] { sim }), StyledNotification.NotificationStyle.kMessageTypeNotification);
                                    }
                                }
                                // The golden egg is force-removed even when the rotten egg could
                                // not be added to the inventory.
                                this.ItemComp.InventoryParent.RemoveByForce(this);
                            }
                        }
                    }
                    else
                    {
                        egg.SetPosition(this.Position);
                    }
                }
                // Destroying also unsubscribes the inventory handlers through the override above.
                this.Destroy();
            }

            /// <summary>
            /// Picks the egg up into the Sim's inventory, then chains another pickup to the nearest
            /// golden egg in the same room.
            /// </summary>
            private sealed class PickUp : Interaction<Sim, GoldenEgg>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                private sealed class Definition : InteractionDefinition<Sim, GoldenEgg, PickUp>
                {
                    protected override string GetInteractionName(Sim a, GoldenEgg target, InteractionObjectPair interaction)
                    {
                        return LocalizeString(a.IsFemale, "PickUp", new object[] { a });
                    }

                    protected override bool Test(Sim Actor, GoldenEgg Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }
                }

                protected override bool Run()
                {
                    // The egg is carried first and then stowed; when stowing fails the interaction
                    // ends without chaining.
                    CarrySystem.PickUp(this.Actor, this.Target);
                    bool flag = CarrySystem.PutInSimInventory(this.Actor);

                    if (!flag)
                    {
                       return false;
                    }

                    // Scans every golden egg on the Sim's lot, keeps those in the Sim's room and
                    // selects the nearest by distance.
                    GoldenEgg closestEgg = null;
                    float closestDistance = float.MaxValue;
                    List<GoldenEgg> list = new List<GoldenEgg>(this.Actor.LotCurrent.GetObjects<GoldenEgg>());
                    foreach (GoldenEgg otherEgg in list)
                    {
                        if (this.Actor.RoomId == otherEgg.RoomId)
                        {
                            float distance = (float)this.Actor.GetDistanceToObject(otherEgg);
                            if (distance < closestDistance)
                            {
                                closestEgg = otherEgg;
                                closestDistance = distance;
                            }
                        }
                    }
                    // The chain stops when the player has cancelled, and the next pickup keeps
                    // this interaction's priority and autonomy.
                    if (null != closestEgg && !this.Cancelled)
                    {
                        InteractionInstance interaction = Singleton.CreateInstance(closestEgg, this.Actor, this.GetPriority(), this.Autonomous, true);
                        TryPushAsContinuation(interaction);
                    }
                    return flag;
                }
            }
        }

        /// <summary>
        /// Chicken prop used by the coop and its interactions; it switches between a normal and an
        /// evil look.
        /// </summary>
        [RuntimeExport]
        public class BigChicken : Sims3.Gameplay.Abstracts.GameObject
        {
            /// <summary>
            /// Set by the two Make methods and read by GetThumbnailKey to pick the thumbnail.
            /// </summary>
            private bool isEvil = false;

            /// <summary>
            /// Applies the "Evil" material; the thumbnail changes as well through the flag.
            /// </summary>
            public void MakeEvilChicken()
            {
                this.isEvil = true;
                SetMaterial("Evil");
            }

            /// <summary>
            /// Restores the "Normal" material and the default thumbnail.
            /// </summary>
            public void MakeGoodChicken()
            {
                this.isEvil = false;
                SetMaterial("Normal");
            }

            /// <summary>
            /// The evil chicken keeps the base thumbnail key but swaps in a fixed resource instance
            /// and type, so balloons show the evil picture.
            /// </summary>
            public override ThumbnailKey GetThumbnailKey() 
            {
                ThumbnailKey value = base.GetThumbnailKey();
                if (this.isEvil)
                {
                    value.mDescKey.InstanceId = (ulong)0xC12897EF07DB3FAFu;
                    value.mDescKey.TypeId = (uint)0x2F7D0004u;
                }
                return value;
            }
        }
    }
}
