/*
 * Runs a placeable flower object that spawns collectable sun objects on a repeating alarm, plays
 * an idle, hum or dance animation through its own state machine, and gives nearby Sims a happiness
 * buff through a reaction broadcaster. OnStartup and DoReset build the state machine and
 * broadcaster, and Cleanup tears them down; Cleanup also runs on dispose and when the plant
 * breaks. The DanceState field gates every animation change, and None blocks them all until
 * AcquirePlantStateMachine runs again. Flowers on the same lot coordinate: a Dance interaction
 * starts nearby flowers dancing, and a live sound handle marks a dancing flower. A second
 * interaction can break the plant, and the nested sun object gives a buff while carried in a Sim's
 * inventory.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Camera;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.GameContent;
using Sims3.SimIFace.SACS;
using static Sims3.SimIFace.World;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Reactionlets;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Gameflow;
using Sims3.Gameplay.EventSystem;
using Sims3.Collections;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.RenderServices;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class PvZSunFlower : GameObject
    {
        /// <summary>
        /// Substring(6) drops the first six characters and the dots become slashes, so the key is
        /// "Store/Objects/PvZSunFlower"; LocalizeString appends ":" and the entry name to it.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/PvZSunFlower";

        #region protectedConsts

        protected const string kActorName = "SunFlower"; // name of the actor in the SacsClip (animation clip) of the StateMachine.
        protected const string kStateMachineName = "sunflower_store"; // name of the sacs clip of the plant StateMachine

        #endregion

        #region Consts

        /// <summary>
        /// Builds a localization key such as "Store/Objects/PvZSunFlower:Dance" and passes the
        /// gender flag and arguments through to the game's localizer.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, PvZSunFlower.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Period of the repeating sun alarm; at 5 a healthy flower spawns one sun, or two with a
        /// pea shooter on the lot, every five game hours.
        /// </summary>
        [Tunable, TunableComment("Hours between sunlight spawning from sun flower.")]
        private static float kHoursBetweenSunSpawning = 5.0f;

        [Tunable]
        [TunableComment("Description: Broadcaster params for Zombies in the same lot as this plant.")]
        static ReactionBroadcasterParams kZombieBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Read by Graaiins through RandomUtil.RandomChance01, so 0.5 gives the Nauseous buff on
        /// about half of all attacks, whether or not the attack finishes.
        /// </summary>
        [Tunable]
        [TunableComment("Chance that Zombie gets the Nauseous buff on attacking plant. Range 0 - 1")]
        private static float kChanceZombieGetsNauseous = 0.5f;

        /// <summary>
        /// Length of the Graaiins timed loop; only a loop that runs to this full time breaks the
        /// plant.
        /// </summary>
        [Tunable]
        [TunableComment("Amount of time for zombie attacks to kill plant in Sim minutes")]
        private static float kZombieKillsPlantMinutes = 15f;

        [Tunable]
        [TunableComment("Description: Broadcaster params for Here Comes the Sun buff.")]
        static ReactionBroadcasterParams kHereComesSunBroadcastParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Buff id that HappyFarCB and the sun's inventory handler remove when a Sim leaves the
        /// broadcast range or drops its last sun.
        /// </summary>
        private const ulong kGuidHereComesSun = 0x9A3E30B66742912CL;
        [Tunable]
        [TunableComment("Buff happiness for normal sims")]
        private static int kHappinessNormal = 40;
        [Tunable]
        [TunableComment("Buff happiness for fairy sims")]
        private static int kHappinessFairies = 50;
        [Tunable]
        [TunableComment("Buff happiness for undead sims")]
        private static int kHappinessUndead = -20;

        [Tunable]
        [TunableComment("Environment score, should match Medator")]
        static float kEnvironmentScore = 8f;
        /// <summary>
        /// Owned by this flower only between AcquirePlantStateMachine and Cleanup,
        /// ExitPlantStateMachine or leaving the lot; null means no animation is being driven.
        /// </summary>
        StateMachineClient mStateMachine = null;
        AlarmHandle mSpawnSunAlarm = AlarmHandle.kInvalidHandle;
        ReactionBroadcaster mZombieBroadcaster = null; // Sends to Zombies on Same Lot for Nauseous effect.
        ReactionBroadcaster mHappinessBroadcaster = null; // Given to all Sims, affects happiness.
        /// <summary>
        /// None means the flower has no usable state machine, and StartDance, StartIdle and
        /// StartHum all refuse to act in that state.
        /// </summary>
        DanceState mDanceState = DanceState.None;

        [Tunable]
        private static RepairableComponent.Tuning kRepairableComponentTuning = new RepairableComponent.Tuning();
        /// <summary>
        /// Passed into the repairable component that OnStartup adds; every flower shares the one
        /// static tuning instance.
        /// </summary>
        public RepairableComponent.Tuning RepairableTuning
        {
            get
            {
                return PvZSunFlower.kRepairableComponentTuning;
            }
        }

        public enum DanceState
        {
            None,
            Idle,
            Dance,
            Hum
        }

        /// <summary>
        /// Radius in tiles for StartCommunityDance; it is squared before use, so 9 tiles becomes 81
        /// and is compared with squared distances, which avoids a square root.
        /// </summary>
        [Tunable]
        [TunableComment("Tiles away from the singing sunflower to trigger more singing")]
        static float kSingingProximity = 9;
        private ObjectSound mSoundHandle;
        private VisualEffect mMusicNotesEffect;

        #endregion

        public PvZSunFlower() { }

        /// <summary>
        /// Runs once when the object is first created, before it is in the world, so the alarm made
        /// here is the one AddToWorld later finds already valid.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            // The handle is kept so RemoveFromWorld and Dispose can cancel the alarm, and
            // AddToWorld can tell whether one is already running.
            mSpawnSunAlarm = AddAlarmRepeating(kHoursBetweenSunSpawning, TimeUnit.Hours, SpawnSun, this.ToString());
            SetGeometryState("flower");
        }

        /// <summary>
        /// Runs on each load as well as on creation, so components, interactions, animation and
        /// broadcaster are rebuilt every time rather than saved.
        /// </summary>
        public override void OnStartup()
        {
            // The argument array must match the PvZSunFlowerRepairable constructor after its owner
            // argument: repair type, then tuning.
            AddComponent<PvZSunFlower.PvZSunFlowerRepairable>(new object[]
            {
                RepairableComponent.RepairableType.HandyManOnly,
                RepairableTuning
            });
            this.AddInteraction(PvZSunFlower.Dance.Singleton);
            this.AddInteraction(PvZSunFlower.Graaiins.Singleton);
            // The state machine is acquired only if the flower is on a lot; otherwise the flower
            // stays in DanceState.None until a later reset, import or repair.
            AcquirePlantStateMachine();
            SetBroadcaster();
        }

        /// <summary>
        /// Cleanup releases the state machine, broadcasters and audio before the alarm is removed
        /// and the base object is disposed.
        /// </summary>
        public override void Dispose()
        {
            Cleanup();

            if (mSpawnSunAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mSpawnSunAlarm);
                mSpawnSunAlarm = AlarmHandle.kInvalidHandle;
            }

            base.Dispose();
        }

        /// <summary>
        /// Shared teardown used by Dispose, DoReset and both repair hooks; afterwards the flower is
        /// silent and unbroadcast, and it stays in DanceState.None until AcquirePlantStateMachine
        /// runs.
        /// </summary>
        public void Cleanup()
        { 
            if (mStateMachine != null)
            {
                mStateMachine.Dispose();
                mStateMachine = null;
            }
            
            mDanceState = DanceState.None;

            // Clear out Broadcaster Events so this object can be
            // garbage collected if removed during gameplay.
            
            ResetBroadcaster();

            StopPlayAudio();
        }

        /// <summary>
        /// Tears everything down and rebuilds it, so after any reset the flower is back in SunIdle
        /// with a new happiness broadcaster.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            // Required for when a garden section is placed on a lot.
            Cleanup();

            if (mStateMachine != null)
            {
                mStateMachine.Dispose();
                mStateMachine = null;
            }

            AcquirePlantStateMachine();
            SetBroadcaster();
        }

        /// <summary>
        /// Creates the spawn alarm again only if RemoveFromWorld cleared it, so moving the flower
        /// neither stops spawning nor stacks two alarms.
        /// </summary>
        public override void AddToWorld()
        {
            if (mSpawnSunAlarm == AlarmHandle.kInvalidHandle)
            {
                mSpawnSunAlarm = AddAlarmRepeating(kHoursBetweenSunSpawning, TimeUnit.Hours, SpawnSun, this.ToString());
            }

            base.AddToWorld();
        }

        /// <summary>
        /// Cancelling here means a flower held out of the world spawns no suns until AddToWorld
        /// runs.
        /// </summary>
        public override void RemoveFromWorld()
        {
            if (mSpawnSunAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mSpawnSunAlarm);
                mSpawnSunAlarm = AlarmHandle.kInvalidHandle;
            }
            
            base.RemoveFromWorld();
        }

        /// <summary>
        /// ResetBroadcaster always leaves mHappinessBroadcaster null, so each call replaces the
        /// broadcaster with a new one using kHereComesSunBroadcastParams.
        /// </summary>
        void SetBroadcaster()
        {
            ResetBroadcaster();

            if (mHappinessBroadcaster == null)
            {
                mHappinessBroadcaster = new ReactionBroadcaster(this, kHereComesSunBroadcastParams,
                     new ReactionBroadcaster.BroadcastCallback(HappyNearCB),
                     new ReactionBroadcaster.BroadcastCallback(HappyFarCB));
            }
        }

        void ResetBroadcaster()
        {
            if (mZombieBroadcaster != null)
            {
                mZombieBroadcaster.Dispose();
                mZombieBroadcaster = null;
            }

            if (mHappinessBroadcaster != null)
            {
                mHappinessBroadcaster.Dispose();
                mHappinessBroadcaster = null;
            }
        }

        /// <summary>
        /// Called by the broadcaster when a Sim enters its near range; the strength is chosen per
        /// Sim by ComputeHCTSBuffStrength.
        /// </summary>
        void HappyNearCB(Sim s, ReactionBroadcaster rb)
        {
            s.BuffManager.AddElementPaused(BuffNames.HappyMagic, ComputeHCTSBuffStrength(s), Origin.None, 0U, false);
        }

        /// <summary>
        /// Starts from 40, becomes 50 for a fairy, and then any match in the second test replaces
        /// it with -20, so a fairy that also has one of those buffs or occult types ends at -20.
        /// </summary>
        static int ComputeHCTSBuffStrength(Sim s)
        {
            int result = kHappinessNormal;
            if (s.OccultManager.HasOccultType(OccultTypes.Fairy))
            {
                result = kHappinessFairies;
            }
            // The last test matches in every case where any listed buff, occult type or trait is
            // present.
            if ((s.BuffManager.HasElement(BuffNames.Unicorn_UnicornInfected)) || (s.BuffManager.HasElement(BuffNames.Unicorn_Vampire))
                || (s.OccultManager.HasOccultType(OccultTypes.Vampire)) || (s.OccultManager.HasOccultType(OccultTypes.Frankenstein))
                || (s.TraitManager.HasElement(TraitNames.Fairy)))
            {
                result = kHappinessUndead;
            }           
            return result;
        }

        /// <summary>
        /// Called when a Sim leaves the broadcast range.
        /// </summary>
        void HappyFarCB(Sim s, ReactionBroadcaster rb)
        {
            s.BuffManager.RemoveElement(kGuidHereComesSun);
        }

        /// <summary>
        /// Any previous sound is disposed before a new looping one starts, so repeated dance starts
        /// keep a single sound per flower; a non-null handle is also what IsSomebodyDancing reads
        /// as dancing.
        /// </summary>
        private void StartPlayAudio()
        {
            if (mSoundHandle != null)
            {
                mSoundHandle.Dispose();
            }
            mSoundHandle = new ObjectSound(ObjectId, "sunflower_music");
            mSoundHandle.StartLoop();
            StartMusicNotesEffect();
        }

        private void StopPlayAudio()
        {
            if (mSoundHandle != null)
            {
                mSoundHandle.Dispose();
                mSoundHandle = null;
            }
            StopMusicNotesEffect();
        }

        /// <summary>
        /// Stops any old notes effect first, so only one effect is attached to the FXHead slot at a
        /// time.
        /// </summary>
        private void StartMusicNotesEffect()
        {
            if (mMusicNotesEffect != null)
            {
                StopMusicNotesEffect();
            }
            if (mMusicNotesEffect == null)
            {
                mMusicNotesEffect = VisualEffect.Create("store_PvZmusicNotes_main");
                mMusicNotesEffect.ParentTo(this, Slot.FXHead);
                mMusicNotesEffect.Start();
            }
        }

        private void StopMusicNotesEffect()
        {
            if (mMusicNotesEffect != null)
            {
                mMusicNotesEffect.Stop();
                mMusicNotesEffect.Dispose();
                mMusicNotesEffect = null;
            }
        }

        public override float GetEnvironmentScore(Sim mSim)
        {
            return kEnvironmentScore;
        }

        /// <summary>
        /// Matches by substring of each object's instance name on the current lot and returns at
        /// the first match, so one such object is enough.
        /// </summary>
        private bool PeaShooterOnLot() // Checks to see if a PvZ Pea Shooter is on the same lot as this
        {
                GameObject[] objectsOnLot = base.LotCurrent.GetObjects<GameObject>();
                    foreach (GameObject obj in objectsOnLot)
                    {
                        if (obj.ObjectInstanceName.Contains("PvZPeaShooter"))
                        {
                            return true;
                        }
                    }
                return false;
        }

        /// <summary>
        /// Alarm callback; a broken flower spawns nothing, and each sun is added to the world only
        /// if a placement near the flower is found.
        /// </summary>
        private void SpawnSun() // Creates a PvZ sun object
        {
            if (base.Repairable != null && base.Repairable.Broken)
            {
                return;
            }

            // With a pea shooter present this block makes an extra sun, so the tick yields two
            // instead of one.
            if (PeaShooterOnLot()) // spawns more sun if a pea shooter is on the lot
            {
                IGameObject go1 = GlobalFunctions.CreateObjectOutOfWorld("PvZSun");
                if (GlobalFunctions.PlaceAtGoodLocation(go1, new FindGoodLocationParams(this.Position), true))
                {
                    go1.AddToWorld();
                }
            }

            IGameObject go = GlobalFunctions.CreateObjectOutOfWorld("PvZSun");
            if (GlobalFunctions.PlaceAtGoodLocation(go, new FindGoodLocationParams(this.Position), true))
            {
                go.AddToWorld();
            }
        }

        /// <summary>
        /// On a lot it either creates and starts a new state machine or nudges an existing one back
        /// to SunIdle, and then marks the flower Idle; off a lot it disposes any machine and marks
        /// None.
        /// </summary>
        private void AcquirePlantStateMachine()
        {
            if (base.LotCurrent != null)
            {
                // A new machine enters SunEnter, queues SunIdle, and registers OnAnimationDone for
                // every loop completion, which drives the random idle and hum cycle.
                if (mStateMachine == null && base.ObjectId.IsValid)
                {
                    mStateMachine = StateMachineClient.Acquire(base.ObjectId, kStateMachineName, AnimationPriority.kAPAutoNormal, false);
                    mStateMachine.SetActor(kActorName, this);
                    mStateMachine.EnterState(kActorName, "SunEnter");
                    mStateMachine.RequestState(false, kActorName, "SunIdle");

                    mStateMachine.AddPersistentSacsEventHandler(SacsEventSubTypes.kSacsEventLoopComplete, new SacsEventHandler(this.OnAnimationDone));
                }
                else
                {
                    // An existing machine keeps its handler and only gets SunIdle requested with
                    // RequestOnlyOnReset.
                    if (mStateMachine != null)
                    {
                        mStateMachine.SetActor(kActorName, this);
                        mStateMachine.RequestState(false, kActorName, "SunIdle", DriverRequestFlags.RequestOnlyOnReset);
                    }
                }

                mDanceState = DanceState.Idle;
            }
            else
            {
                if (mStateMachine != null)
                {
                    mStateMachine.Dispose();
                    mStateMachine = null;
                }

                mDanceState = DanceState.None;
            }
        }

        /// <summary>
        /// Called by the Dance interaction; this flower's music and notes start even when the early
        /// return then skips the dance animation.
        /// </summary>
        private void StartCommunityDance()
        {
            StartPlayAudio();

            if (mDanceState == DanceState.Dance || mDanceState == DanceState.None)
            {
                return;
            }

            // The loop includes this flower itself, at distance 0, so it starts dancing along with
            // every flower within 9 tiles.
            float proximity2 = kSingingProximity * kSingingProximity;
            foreach (PvZSunFlower p in base.LotCurrent.GetObjects<PvZSunFlower>())
            {
                if (GetDistanceToObjectSquared(p) < proximity2)
                {
                    p.StartDance();
                }
            }
        }

        /// <summary>
        /// Stops this flower's own music first, so IsSomebodyDancing then reports only other
        /// flowers that still have sound playing.
        /// </summary>
        private void StartCommunityIdle()
        {
            StopPlayAudio();

            if (mDanceState == DanceState.Idle || mDanceState == DanceState.None)
            {
                return;
            }

            // While another Dance interaction keeps its flower singing, every flower stays
            // dancing; the last one to finish idles them all.
            if (IsSomebodyDancing())
            {
                return;
            }
            // Unlike the dance start this is not limited by distance, so every flower on the lot
            // returns to idle.
            foreach (PvZSunFlower p in base.LotCurrent.GetObjects<PvZSunFlower>())
            {
                p.StartIdle();
            }
        }

        /// <summary>
        /// A flower counts as dancing when it has a sound handle, which StartPlayAudio sets and
        /// StopPlayAudio clears.
        /// </summary>
        private bool IsSomebodyDancing()
        {
            foreach (PvZSunFlower p in base.LotCurrent.GetObjects<PvZSunFlower>())
            {
                if (p.mSoundHandle != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ignored if the flower is already dancing or has no state machine; UrgentPush asks for
        /// the switch to SunDance right away.
        /// </summary>
        private void StartDance()
        {
            if (mDanceState == DanceState.Dance || mDanceState == DanceState.None)
            {
                return;
            }
           
            mDanceState = DanceState.Dance;

            if (mStateMachine != null)
            {                
                mStateMachine.RequestState(false, kActorName, "SunDance", DriverRequestFlags.UrgentPush);
            }
        }

        /// <summary>
        /// Ignored if already idle or without a state machine; it also stops this flower's music,
        /// though a flower in the middle of a Dance interaction sets it again the next time
        /// StartCommunityDance runs.
        /// </summary>
        private void StartIdle()
        {
            if (mDanceState == DanceState.Idle || mDanceState == DanceState.None)
            {
                return;
            }

            mDanceState = DanceState.Idle;

            if (mStateMachine != null)
            {
                mStateMachine.RequestState(false, kActorName, "SunIdle");
            }

            StopPlayAudio();
        }

        /// <summary>
        /// Same guard as StartIdle, for the Humming state; it also silences music and notes.
        /// </summary>
        private void StartHum()
        {
            if (mDanceState == DanceState.Hum || mDanceState == DanceState.None)
            {
                return;
            }

            mDanceState = DanceState.Hum;

            if (mStateMachine != null)
            {
                mStateMachine.RequestState(false, kActorName, "Humming");
            }

            StopPlayAudio();
        }

        /// <summary>
        /// Runs on every animation loop completion. It releases the machine if the flower has left
        /// its lot, and otherwise picks hum or idle at random unless a Sim is using the flower or
        /// any flower on the lot is dancing.
        /// </summary>
        private void OnAnimationDone(StateMachineClient smc, IEvent evt)
        {
            if (base.LotCurrent == null)
            {
                if (mStateMachine != null)
                {
                    mStateMachine.Dispose();
                    mStateMachine = null;
                }
                mDanceState = DanceState.None;
                return;
            }

            if (mStateMachine == null)
            {
                AcquirePlantStateMachine();
            }

            // Returning here leaves the current animation running, so a flower used by an
            // interaction or singing with a neighbour is not switched away.
            if ((base.ActorsUsingMe.Count > 0) || IsSomebodyDancing())
            {
                return;
            }

            // CoinFlip gives an even chance; from Idle, heads moves to Hum and tails does nothing
            // because StartIdle returns early, and from Hum the reverse holds.
            if (RandomUtil.CoinFlip())
            {
                StartHum();
            }
            else
            {
                StartIdle();
            }
        }

        /// <summary>
        /// Hands the flower's animation over to an interaction's state machine: the exit state is
        /// requested and the reference dropped without disposing it, and None then blocks
        /// flower-driven animation changes until AcquirePlantStateMachine runs.
        /// </summary>
        private void ExitPlantStateMachine()
        {
            mDanceState = DanceState.None;

            if (mStateMachine != null)
            {                
                mStateMachine.RequestState(kActorName, "SunrExit");
                mStateMachine = null;
            }
        }

        /// <summary>
        /// After imported content is read, the animation is restarted so the flower does not sit in
        /// None.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool importDone = base.ImportContent(resKeyTable, objIdTable, reader);

            AcquirePlantStateMachine();

            return importDone;
        }

        #region Repairable 
        /// <summary>
        /// Repair component that ties the broken state to the flower's model and behaviour: while
        /// broken, the flower is a dirt pile with no animation, broadcaster or sun spawning, and
        /// its interactions fail their tests.
        /// </summary>
        public class PvZSunFlowerRepairable : RepairableComponent
        {
            private PvZSunFlowerRepairable()
            {
            }

            public PvZSunFlowerRepairable(PvZSunFlower plant, RepairableComponent.RepairableType type, RepairableComponent.Tuning tuning)
                : base(plant, type, tuning)
            {
            }

            /// <summary>
            /// Cleanup runs before the model swap, so the state machine, broadcasters and music are
            /// all gone when the dirt pile appears.
            /// </summary>
            protected override void OnBroken(Sim actor, bool startFx)
            {
                PvZSunFlower plant = base.Owner as PvZSunFlower;

                if (plant != null)
                {
                    plant.Cleanup();

                    plant.SetGeometryState("dirtPile");
                }

                base.OnBroken(actor, startFx);
            }

            public override bool CanBeRepairedByHandyman()
            {
                return false;
            }

            /// <summary>
            /// Repair restores the flower model, restarts idling and sets up the happiness
            /// broadcaster again.
            /// </summary>
            protected override void OnRepaired(IActor actor)
            {
                PvZSunFlower plant = base.Owner as PvZSunFlower;

                if (plant != null)
                {
                    // Cleanup disposes any old state machine, so AcquirePlantStateMachine always
                    // builds a new one and does not just re-request idle.
                    plant.Cleanup();

                    plant.SetGeometryState("flower");
                    plant.AcquirePlantStateMachine();
                    plant.SetBroadcaster();
                }

                base.OnRepaired(actor);
            }

            public override bool TestReplace()
            {
                // The plant can only be replaced when it is broken.
                return base.Broken;
            }
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Sim interaction that dances at the flower for a timed loop, making nearby flowers dance
        /// and sing with it.
        /// </summary>
        private sealed class Dance : Interaction<Sim, PvZSunFlower>
        {
            public static readonly InteractionDefinition Singleton = new PvZSunFlower.Dance.Definition();

            protected override bool Run()
            {
                // Tries the routing slot only when the flower is free and the slot is reachable,
                // and falls back to standing within 2 units; failing both ends the interaction
                // before any animation.
                if ((!Target.InUse) && Actor.CanRouteToPoint(Target.GetSlotPosition(Slot.RoutingSlot_0)))
                {
                    if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_0))
                    {
                        if (!Actor.RouteToObjectRadius(Target, 2f))
                        {
                            return false;
                        }
                    }
                }
                else if (!Actor.RouteToObjectRadius(Target, 2f))
                {
                    return false;
                }
                StandardEntry();
                // The Sim takes the "x" actor in a state machine of the same name as the flower's
                // own.
                EnterStateMachine(PvZSunFlower.kStateMachineName, "PlayerEnter", "x");
                BeginCommodityUpdates();

                // Started after entry and stopped right after the loop, so the flowers sing only
                // while this Sim dances.
                Target.StartCommunityDance();
                AnimateSim("SimDance");
                // Returns true when the loop reached its full time (15, in the unit used for
                // kZombieKillsPlantMinutes); an early cancel returns false and the interaction
                // reports failure.
                bool inLoop = DoTimedLoop(15f, ExitReason.MaximumTimeReached);
                Target.StartCommunityIdle();

                EndCommodityUpdates(inLoop);
                AnimateSim("PlayerExit");
                StandardExit();                
                return inLoop;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            /// <summary>
            /// Offered only while the flower is not broken.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PvZSunFlower, PvZSunFlower.Dance>
            {
                protected override bool Test(Sim a, PvZSunFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken == true)
                    {
                        return false;
                    }                     
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PvZSunFlower target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Dance", new object[] { actor });
                }
            }
        }

        /// <summary>
        /// Attack interaction that, if run to its full time, breaks the flower and turns it into a
        /// dirt pile; the Sim may also get Nauseous.
        /// </summary>
        private sealed class Graaiins : Interaction<Sim, PvZSunFlower>
        {
            public static readonly InteractionDefinition Singleton = new PvZSunFlower.Graaiins.Definition();

            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                StandardEntry();
                // The flower's own machine is released first because the next line puts the flower
                // into the Sim's state machine under kActorName.
                Target.ExitPlantStateMachine();
                EnterStateMachine(kStateMachineName, "PlayerEnter", "x", kActorName);
                BeginCommodityUpdates();
                StartStages();

                AnimateSim("SimScratch");
                // Runs for kZombieKillsPlantMinutes; a cancelled loop gives false, which decides
                // below whether the plant breaks.
                bool inLoop = DoTimedLoop(kZombieKillsPlantMinutes, ExitReason.MaximumTimeReached);

                // Give Sim Nauseous buff.
                if (RandomUtil.RandomChance01(kChanceZombieGetsNauseous))
                {
                    Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromPlant);
                }

                AnimateSim("PlayerExit");

                // A full attack breaks the plant through the repair component, which calls
                // OnBroken. An interrupted one gives the flower a new state machine, since
                // ExitPlantStateMachine left it null.
                if (inLoop)
                {
                    Target.Repairable.BreakObject(null, true);
                }
                else
                {
                    Target.AcquirePlantStateMachine();
                }

                EventTracker.SendEvent(EventTypeId.kWouldBeNice, Actor);

                EndCommodityUpdates(inLoop);
                StandardExit();
                return inLoop;
            }

            private sealed class Definition : InteractionDefinition<Sim, PvZSunFlower, PvZSunFlower.Graaiins>
            {
                /// <summary>
                /// Available only on an unbroken flower and only to Sims carrying either of the two
                /// Unicorn buffs checked here.
                /// </summary>
                protected override bool Test(Sim a, PvZSunFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken == true)
                    {
                        return false;
                    }

                    if (a.BuffManager.HasElement(BuffNames.Unicorn_UnicornInfected) || (a.BuffManager.HasElement(BuffNames.Unicorn_Vampire)))
                    {
                        return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, PvZSunFlower target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Graaiins", new object[] { actor });
                }
            }
        }
        #endregion

        #region PvZSun

        /// <summary>
        /// Collectable sun object: it serves as a strong fertilizer, can go into a Sim's inventory,
        /// and gives a happiness buff while any is held.
        /// </summary>
        [RuntimeExport]
        public class PvZSun : GameObject, ICarryable, IHasRouteRadius, ISuctionable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
        {
            public const string kPackageName = "PvZSun";
            /// <summary>
            /// The '+' is the runtime's separator for nested types, matching PvZSun's place inside
            /// PvZSunFlower.
            /// </summary>
            public const string kScriptClass = "Sims3.Store.Objects.PvZSunFlower+PvZSun";

            #region Theater Fertlizer

            /// <summary>
            /// Passed to FertilizerComponent; with the comment's scale, 200 is stronger than any
            /// other fertilizer listed there.
            /// </summary>
            [Tunable, TunableComment("Days the fertilizer lasts when applied")]
            static int kFertilizerDays = 4;
            [Tunable, TunableComment("Strength of fertilizer (Best fertilizer in game is 150, most are 0-100, deathfish is -800)")]
            static float kFertlizerStrength = 200.0f;

            #endregion

            /// <summary>
            /// Read by the tooltip through mSelfDestructAlarm, which it uses to show the time
            /// remaining.
            /// </summary>
            [Tunable, TunableComment("Hours before a sun object self destructs")]
            static float kSelfDestructHours = 19;

            AlarmHandle mSelfDestructAlarm = AlarmHandle.kInvalidHandle;


            #region routearoun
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
            #endregion


            #region construct

            public PvZSun() { }

            /// <summary>
            /// Adds the components and pickup interaction on each startup and subscribes to
            /// inventory events, so the buff follows the sun in and out of inventories.
            /// </summary>
            public override void OnStartup()
            {
                this.AddComponent<FertilizerComponent>(new object[] { kFertlizerStrength, kFertilizerDays });
                this.AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
                this.AddInteraction(PvZSunFlower.PvZSun.PickUp.Singleton);
                // Both handlers are wired through the item component, which must be added just
                // above before ItemComp is used.
                this.ItemComp.OnAddToInventoryEvent += OnAddToInventoryEvent;
                this.ItemComp.OnRemoveFromInventoryEvent += OnRemoveFromInventoryEvent;
            }

            public bool OnSuctioned(Sim actor, bool isOutOfControl)
            {
                return true;
            }

            #endregion // construct

            #region tooltip

            public override string ToTooltipString()
            {

                // The hours are cast to int, which truncates, so 0.75 hours left reads as 0 and
                // the tooltip falls back to minutes, showing 45.
                if ((int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Hours) > 0)
                {
                    return LocalizeString(false, "SelfDestructTime", new object[] { (int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Hours) });
                }
                return LocalizeString(false, "SelfDestructTimeMinutes", new object[] { (int)GetTimeLeft(mSelfDestructAlarm, TimeUnit.Minutes) });
            }

            public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
            {
                SimpleTextTooltip toolTip = new SimpleTextTooltip(ToTooltipString());
                return toolTip;
            }
            #endregion // tooltip

            #region give happiness

            /// <summary>
            /// Gives the owning Sim the same HappyMagic buff as the flower, with the same per-Sim
            /// strength.
            /// </summary>
            private void OnAddToInventoryEvent(IGameObject objAdded, Sims3.Gameplay.Inventory inventory)
            {
                PvZSun pvzSun = objAdded as PvZSun;

                if (pvzSun != null)
                {
                    Sim sim = inventory.Owner as Sim;

                    if (sim != null)
                    {                       
                        sim.BuffManager.AddElementPaused(BuffNames.HappyMagic, ComputeHCTSBuffStrength(sim), Origin.None, 0U, false);
                    }
                }
            }

            /// <summary>
            /// Removes the buff only when ContainsType(typeof(PvZSun), 1) is false, so dropping one
            /// sun while others stay does not remove it.
            /// </summary>
            private void OnRemoveFromInventoryEvent(IGameObject objAdded, Sims3.Gameplay.Inventory inventory)
            {
                PvZSun pvzSun = objAdded as PvZSun;

                if (pvzSun != null)
                {
                    if (!inventory.ContainsType(typeof(PvZSun), 1))
                    {
                        Sim sim = inventory.Owner as Sim;

                        if (sim != null)
                        {                            
                            sim.BuffManager.RemoveElement(kGuidHereComesSun);
                        }
                    }
                }
            }

            #endregion

            #region PickUp

            /// <summary>
            /// Puts a sun into the Sim's inventory and then queues another pickup for the nearest
            /// sun in the same room, so one command collects a room's suns one after another.
            /// </summary>
            private sealed class PickUp : Interaction<Sim, PvZSun>
            {
                public static readonly InteractionDefinition Singleton = new PickUp.Definition();

                protected override bool Run()
                {
                    CarrySystem.PickUp(Actor, Target);
                    bool putInSimInventory = CarrySystem.PutInSimInventory(this.Actor);

                    if (!putInSimInventory)
                    {
                        return false;
                    }

                    //look for  more sun to collect
                    PvZSun suntoPick = null;
                    float distance = float.MaxValue;

                    // Copies the lot's suns into a list before the search; the scan keeps the
                    // closest one in the actor's room, and since distance starts at
                    // float.MaxValue, the first match always wins until a closer one appears.
                    List<PvZSun> sunOnLot = new List<PvZSun>(Actor.LotCurrent.GetObjects<PvZSun>());
                    foreach (PvZSun sun in sunOnLot)
                    {
                        if (Actor.RoomId == sun.RoomId)
                        {
                            float distance2 = Actor.GetDistanceToObject(sun);
                            if (distance2 < distance)
                            {
                                suntoPick = sun;
                                distance = distance2;
                            }
                        }
                    }
                    // A cancelled pickup stops the chain, and with no sun left in the room nothing
                    // more is queued.
                    if (suntoPick != null && !this.Cancelled)
                    {
                        // The continuation keeps this interaction's priority and autonomy flag, so
                        // a chain started by the player or autonomously goes on the same way.
                        PvZSun.PickUp pvzPickup = PvZSun.PickUp.Singleton.CreateInstance(suntoPick, this.Actor, this.GetPriority(), this.Autonomous, true) as PvZSun.PickUp;

                        this.TryPushAsContinuation(pvzPickup);
                    }

                    // Success depends only on the inventory put; whether a continuation was queued
                    // does not change the result.
                    return putInSimInventory;
                }

                private sealed class Definition : InteractionDefinition<Sim, PvZSun, PvZSunFlower.PvZSun.PickUp>
                {
                    protected override string GetInteractionName(Sim a, PvZSun target, InteractionObjectPair interaction)
                    {
                        return LocalizeString(a.IsFemale, "PickUp", new object[] { a });
                    }

                    protected override bool Test(Sim Actor, PvZSun Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
