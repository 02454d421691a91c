/*
 * Models an outdoor shower that Sims use to wash or to put out flames on themselves, plus a tinker
 * interaction and a debug action that sets a Sim on fire. OnStartup removes the booby-trap
 * component, attaches an upgradable component with no upgrades, and registers the put-out-self and
 * take-shower interactions. Both of those wait their turn in the object's Line queue, route to
 * RoutingSlot_5, and drive the "Shower" animation state machine, where script events 1001 and 1002
 * start and stop the running-water sound loop. TakeShower sizes a timed stage from the hygiene
 * still missing, then loops until hygiene is full or the Sim is interrupted. After that it applies
 * the post-shower buffs and changes outfits. The broken-water effect helpers all share the
 * BrokenFX field, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.GameEffects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
namespace Sims3.Store.Objects
{
    /// <summary>
    /// Shower object that answers the IShowerable, IFloodWhenBroken and IExportableContent
    /// contracts through the tuning getters, flags and effect helpers below.
    /// </summary>
    [RuntimeExport]
    public class ShowerOutdoor : GameObject, IShowerable, IFloodWhenBroken, IExportableContent
    {
        /// <summary>
        /// Backing field for BrokenFX. It is null whenever no broken-water effect is owned by this
        /// object, and Dispose stops and releases whatever it still holds.
        /// </summary>
        protected VisualEffect mBrokenShowerFX;

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get { return ShowerOutdoor.kEnvironmentTuning; }
        }
        /// <summary>
        /// Read by ApplyPostShowerEffects for the exhilarating-shower chance and by TakeShower for
        /// the chance of singing.
        /// </summary>
        public virtual Shower.Tuning TuningShower
        {
            get { return ShowerOutdoor.kShowerTuning; }
        }
        public virtual PuddleManager.FlowingPuddleTuning PuddleTuning
        {
            get { return ShowerOutdoor.kPuddleTuning; }
        }
        public BoobyTrapComponent.BoobyTrapTuning BoobyTrapTuning
        {
            get { return ShowerOutdoor.kBoobyTrapTuning; }
        }
        /// <summary>
        /// Always false here. Each interaction passes it to the state machine as the "IsShowerTub"
        /// parameter, so the non-tub animation branch is used.
        /// </summary>
        public bool IsShowerTub
        {
            get { return false; }
        }
        public VisualEffect BrokenFX
        {
            get { return mBrokenShowerFX; }
            set { mBrokenShowerFX = value; }
        }

        /// <summary>
        /// Exposes Line, so every WaitForTurn call on SimLine queues Sims on the same SimQueue
        /// instance.
        /// </summary>
        public override SimQueue SimLine
        {
            get { return Line; }
        }

        /// <summary>
        /// This type returns false, so the cold-shower buff and the kTookColdShower event in
        /// ApplyPostShowerEffects only happen for a subclass that overrides it.
        /// </summary>
        public virtual bool ShouldGetColdShower
        {
            get { return false; }
        }

        /// <summary>
        /// TakeShower.Run sets this only for the duration of its DoLoop and clears it in a finally
        /// block. It is null whenever nobody is in the shower loop, even after an exception.
        /// </summary>
        public Sim SimInShower { get; set; }

        public virtual string SteamVfxName
        {
            get { return "ep4ShowerSteam"; }
        }

        /// <summary>
        /// Substring(6) drops the six characters "Sims3.", leaving "Store.Objects", and replacing
        /// dots gives "Store/Objects/ShowerOutdoor".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ShowerOutdoor";

        /// <summary>
        /// Joins the key prefix and entry name with a colon. For example, "PutOutSelf" becomes
        /// "Store/Objects/ShowerOutdoor:PutOutSelf".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(ShowerOutdoor.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same key building, but lets Localization pick the variant that matches the Sim's gender.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, ShowerOutdoor.sLocalizationKey + ":" + name, parameters);
        }

        public ShowerOutdoor()
        {
        }

        public override void OnStartup()
        {
            // The booby-trap component is removed before the other setup, so this object carries
            // no booby-trap state even though it exposes BoobyTrapTuning.
            RemoveComponent<BoobyTrapComponent>();
            List<Upgrade> upgrades = new List<Upgrade>();
            // The component constructor takes its arguments as an object array, so the empty
            // upgrade list is wrapped in one.
            AddComponent<UpgradableComponent>(new object[] { upgrades });
            AddInteraction(PutOutSelf.Singleton);
            AddInteraction(TakeShower.Singleton);
        }

        /// <summary>
        /// Keeps the base debug interactions and appends the on-fire debug action.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_GiveOnFireBuff.Singleton);            
        }

        public override void Dispose()
        {
            // The effect must be stopped and disposed before base.Dispose, and the field is nulled
            // so the object no longer references it afterward.
            if (mBrokenShowerFX != null)
            {
                mBrokenShowerFX.Stop();
                mBrokenShowerFX.Dispose();
                mBrokenShowerFX = null;
            }
            base.Dispose();
        }


        /// <summary>
        /// Used by Tinker. It routes to the same RoutingSlot_5 that the washing interactions use,
        /// and it fails if the route fails or the slot is in use.
        /// </summary>
        protected bool RouteToShower(Sim s)
        {
            return s.RouteToSlotAndCheckInUse(this, Slot.RoutingSlot_5);
        }

        /// <summary>
        /// Fired by the state machine through the one-shot handler set in StartBrokenFXInAnim. It
        /// is a no-op if BrokenFX was cleared before the event arrived.
        /// </summary>
        public void ScriptEventCallback(StateMachineClient sender, IEvent evt)
        {
            if (BrokenFX != null)
            {
                BrokenFX.Start();
            }
        }

        /// <summary>
        /// Creates the effect and attaches it to the water slot but does not start it. Starting is
        /// deferred to script event 100 of the running animation. BrokenFX is assigned before the
        /// handler is registered so the callback finds it.
        /// </summary>
        public void StartBrokenFXInAnim(StateMachineClient smc)
        {
            BrokenFX = VisualEffect.Create("showerWaterBreak");
            BrokenFX.ParentTo(this, Slot.BridgeToWater_6);
            smc.AddOneShotScriptEventHandler(100, new SacsEventHandler(ScriptEventCallback));
        }

        /// <summary>
        /// For use when no animation is running: the effect is created, parented and started at
        /// once.
        /// </summary>
        public void StartBrokenFXImmediate()
        {
            BrokenFX = VisualEffect.Create("showerWaterBreak");
            BrokenFX.ParentTo(this, Slot.BridgeToWater_6);
            BrokenFX.Start();
        }

        /// <summary>
        /// Hands the effect to the state machine as the "showerWaterBreak" effect actor, so the
        /// animation controls when it ends. The field is cleared either way, which means Dispose
        /// will no longer touch that effect.
        /// </summary>
        public void StopBrokenFXInAnim(StateMachineClient smc)
        {
            if (BrokenFX != null)
            {
                smc.SetEffectActor("showerWaterBreak", BrokenFX);
            }
            BrokenFX = null;
        }

        /// <summary>
        /// Stops the effect right away and drops this object's reference to it. It does nothing
        /// when no effect is held.
        /// </summary>
        public void StopBrokenFXImmediate()
        {
            if (BrokenFX != null)
            {
                BrokenFX.Stop();
                BrokenFX = null;
            }
        }

        /// <summary>
        /// Instances returned by the tuning getters above, and shared by every ShowerOutdoor.
        /// </summary>
        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();
        [Tunable]
        private static Shower.Tuning kShowerTuning = new Shower.Tuning();
        [Tunable]
        private static PuddleManager.FlowingPuddleTuning kPuddleTuning = new PuddleManager.FlowingPuddleTuning();

        [Tunable, TunableComment("Time to wait to evict a lower priority Sim from this object, in Sim minutes")]
        public static float kTimeToWaitToEvict = 15f;
        /// <summary>
        /// Floor for GetShowerTime, so a Sim whose hygiene is already full still gets a stage of at
        /// least this length.
        /// </summary>
        [Tunable, TunableComment("Minimum amount of time in sim min's sim stays in teh shower regardless of if their hygine is at max.")]
        public static float kMinShowerTime = 0.1f;
        /// <summary>
        /// Used twice in TakeShower: it divides the computed shower time and is passed as the extra
        /// hygiene update rate for environmentally conscious Sims.
        /// </summary>
        [Tunable, TunableComment("How many times faster Environmentally Conscious Sims shower compared to normal Sims.")]
        public static float kEnvironmentallyConsciousShowerSpeedMultiplier = 2f; 
        [Tunable, TunableComment("The minimum distance a sim will move away when rejected")]
        public static float kMinDistanceToMoveAwayFromShower = 1f;
        [Tunable, TunableComment("The maximum distance a sim will move away when rejected")]
        public static float kMaxDistanceToMoveAwayFromShower = 3f;

        [TunableComment("Booby Trap Component Tuning.")]
        [Tunable]
        private static BoobyTrapComponent.BoobyTrapTuning kBoobyTrapTuning = new BoobyTrapComponent.BoobyTrapTuning();

        [Tunable, TunableComment("Booby Trap Dye Shower Hair Color ")]
        private static int[] kShowerDyeHairColor1 = new int[] { 255, 255, 0 };

        [Tunable, TunableComment("Booby Trap Dye Shower Hair Color ")]
        private static int[] kShowerDyeHairColor2 = new int[] { 0, 255, 255 };

        [Tunable, TunableComment("Booby Trap Dye Shower Hair Color ")]
        private static int[] kShowerDyeHairColor3 = new int[] { 255, 0, 255 };

        private static int[][] kShowerDyeHairColors = new int[][] { kShowerDyeHairColor1, kShowerDyeHairColor2, kShowerDyeHairColor3 };

        /// <summary>
        /// A single queue per shower, where waiting Sims hang around near the object. Both washing
        /// interactions wait on it before routing.
        /// </summary>
        public SimQueue Line = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, 2);

        /// <summary>
        /// Called after the shower loop ends. It enables the footprint and pushes nearby Sims, then
        /// polls with Simulator.Sleep(5) until RoutingSlot_5 is no longer obstructed for the actor.
        /// There is no timeout. If the shower is not a GameObject, it returns immediately.
        /// TakeShower.Cleanup disables the same footprint id.
        /// </summary>
        private static void WaitToLeaveShower(Sim actor, IShowerable shower)
        {
            GameObject me = shower as GameObject;
            if (me != null)
            {
                me.EnableFootprintAndPushSims(824351308u, actor);
                while (me.IsRoutingSlotObstructed(actor, Slot.RoutingSlot_5))
                {
                    Simulator.Sleep(5U);
                }
            }
        }

        /// <summary>
        /// Applied only after a shower that completed normally. The order matters: negative residue
        /// buffs are removed first, and only then is hygiene set to max. Hydrophobic Sims cry and
        /// never get the cold-shower buff because of the else-if. Mummies always come out Soggy.
        /// </summary>
        private static void ApplyPostShowerEffects(Sim actor, IShowerable shower)
        {
            BuffManager buffManager = actor.BuffManager;
            buffManager.RemoveElement(BuffNames.Singed);
            buffManager.RemoveElement(BuffNames.SingedElectricity);
            buffManager.RemoveElement(BuffNames.Muddy);
            if (actor.SimDescription.IsMummy)
            {
                buffManager.AddElement(BuffNames.Soggy, Origin.FromTakingShower);
            }
            // The chance comes from the shower tuning, so each shower gets one independent roll
            // for the exhilarating buff.
            if (RandomUtil.RandomChance(shower.TuningShower.ChanceOfExhileratingShowerBuff))
            {
                buffManager.AddElement(BuffNames.ExhileratingShower, Origin.FromNiceShower);
            }
            if (actor.HasTrait(TraitNames.Hydrophobic))
            {
                actor.PlayReaction(ReactionTypes.Cry, shower as GameObject, ReactionSpeed.NowOrLater);
            }
            else if (shower.ShouldGetColdShower)
            {
                actor.BuffManager.AddElement(BuffNames.ColdShower, Origin.FromColdShower);
                EventTracker.SendEvent(EventTypeId.kTookColdShower, actor, shower);
            }
            // Sets hygiene straight to max whatever value the loop reached, so an early
            // MotiveMaxed exit and a full timed stage end at the same value.
            actor.Motives.SetMax(CommodityKind.Hygiene);
        }

        /// <summary>
        /// Lets a burning Sim stand in the shower to put the fire out, without a hygiene loop or a
        /// timed stage.
        /// </summary>
        public class PutOutSelf : Interaction<Sim, ShowerOutdoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ShowerOutdoor, ShowerOutdoor.PutOutSelf>, IUsableWhileOnFire, IUsableDuringFire
            {
                /// <summary>
                /// Offered only while FirefighterSituation reports the Sim as on fire. In every
                /// other case it is hidden, with no greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim a, ShowerOutdoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (FirefighterSituation.IsSimOnFire(a))
                    {
                        return true;
                    }
                        return false;
                    
                }

                protected override string GetInteractionName(Sim actor, ShowerOutdoor target, InteractionObjectPair iop)
                {
                    return ShowerOutdoor.LocalizeString(actor.IsFemale, "PutOutSelf", new object[] { actor });
                }
            }

            /// <summary>
            /// The running-water loop, owned by one interaction instance. Event 1001 creates it,
            /// and event 1002 or Cleanup stops it.
            /// </summary>
            private ObjectSound mShoweringSound;

            public void EventCallbackStartShoweringSound(StateMachineClient sender, IEvent evt)
            {
                // The null guard keeps a repeated 1001 event from starting a second loop and
                // leaking the first one.
                if (mShoweringSound == null)
                {
                    mShoweringSound = new ObjectSound(Target.ObjectId, "shower_running_lp");
                    mShoweringSound.StartLoop();
                }
            }

            public void EventCallbackStopShoweringSound(StateMachineClient sender, IEvent evt)
            {
                StopShoweringSound();
            }

            private void StopShoweringSound()
            {
                if (mShoweringSound != null)
                {
                    mShoweringSound.Stop();
                    mShoweringSound.Dispose();
                    mShoweringSound = null;
                }
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // The priority is set before base.Init so the base initialisation already sees the
                // user-directed level, even when the interaction was queued some other way.
                parameters.Priority = new InteractionPriority(InteractionPriorityLevel.UserDirected, 10f);
                base.Init(ref parameters);
            }

            protected override bool Run()
            {
                // Failing to get a turn or to route returns false before StandardEntry, so no
                // StandardExit is needed on those paths.
                if (!Target.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.Default, ExitReason.Default, Shower.kTimeToWaitToEvict))
                {
                    return false;
                }
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_5))
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("Shower", "Enter", "x");
                SetActor("Shower", Target);
                SetParameter("IsShowerTub", Target.IsShowerTub);
                SetParameter("SimShouldCloseDoor", false);
                // Both handlers are registered before the "PutOutSelf" clip plays, because the
                // clip is what fires events 1001 and 1002.
                AddOneShotScriptEventHandler(1001u, EventCallbackStartShoweringSound);
                AddOneShotScriptEventHandler(1002u, EventCallbackStopShoweringSound);
                BeginCommodityUpdates();
                AnimateSim("PutOutSelf");
                EndCommodityUpdates(true);
                // The fire is put out only after the clip has finished, so an interruption during
                // the animation leaves the Sim burning.
                FirefighterSituation.PutFireOnSimOut(Actor);
                // Captured before the singed buffs are removed. It decides whether the Sim spins
                // into a fresh outfit at the end.
                bool smellyAtBeginning = Actor.BuffManager.HasElement(BuffNames.Singed) || Actor.BuffManager.HasElement(BuffNames.SingedElectricity);
                Actor.BuffManager.RemoveElement(BuffNames.Singed);
                Actor.BuffManager.RemoveElement(BuffNames.SingedElectricity);
                AnimateSim("Exit Working");
                // A puddle needs all three conditions: no Neat trait, the Slob trait, and a
                // successful roll against the slob puddle chance.
                if (!Actor.HasTrait(TraitNames.Neat) && Actor.HasTrait(TraitNames.Slob) && RandomUtil.RandomChance01(TraitTuning.SlobTraitChanceToLeavePuddle))
                {
                    PuddleManager.AddPuddle(Actor.Position);
                    TraitTipsManager.ShowTraitTip(13271263770231522784UL, Actor, TraitTipsManager.TraitTipCounterIndex.SlobTrait, TraitTipsManager.kSlobTraitCountOfPuddles);
                }
                if (smellyAtBeginning)
                {
                    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.ComingOutOfShower);
                }
                StandardExit();
                return true;
            }

            /// <summary>
            /// Stops the water loop if the interaction ended before event 1002 fired.
            /// </summary>
            public override void Cleanup()
            {
                StopShoweringSound();
                base.Cleanup();
            }
        }
        public class TakeShower : Interaction<Sim, ShowerOutdoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private const string sLocalizationKey = "Gameplay/Objects/Plumbing/Shower/TakeShower";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/Plumbing/Shower/TakeShower:" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Objects/Plumbing/Shower/TakeShower:" + name, parameters);
            }
            private sealed class Definition : InteractionDefinition<Sim, ShowerOutdoor, ShowerOutdoor.TakeShower>
            {
                /// <summary>
                /// The first matching trait wins, checked in this order: NaughtyButNice, Evil,
                /// EnvironmentallyConscious, Good, Daredevil. For example, a Sim with both Evil and
                /// Good gets the Evil name. Only the Daredevil name and the default name are
                /// gender-specific.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ShowerOutdoor target, InteractionObjectPair iop)
                {
                    if (actor.HasTrait(TraitNames.NaughtyButNice))
                    {
                        return ShowerOutdoor.TakeShower.LocalizeString("NBPInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Evil))
                    {
                        return ShowerOutdoor.TakeShower.LocalizeString("EvilInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.EnvironmentallyConscious))
                    {
                        return ShowerOutdoor.TakeShower.LocalizeString("EnvironmentallyConsciousInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Good))
                    {
                        return ShowerOutdoor.TakeShower.LocalizeString("GoodInteractionName", new object[0]);
                    }
                    else if (actor.TraitManager.HasElement(TraitNames.Daredevil))
                    {
                        return ShowerOutdoor.TakeShower.LocalizeString(actor.IsFemale, "DaredevilInteractionName", new object[0]);
                    }
                    return ShowerOutdoor.TakeShower.LocalizeString(actor.IsFemale, "InteractionName", new object[0]);
                }

                /// <summary>
                /// Autonomy skips the shower when hygiene is already at 100 or more, or when the
                /// Sim is a robot. A user-directed request always passes.
                /// </summary>
                protected override bool Test(Sim a, ShowerOutdoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        if (a.Autonomy.Motives.GetValue(CommodityKind.Hygiene) >= 100f || a.SimDescription.IsRobot)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// The outfit helper is replaced up to twice during Run as the clothing reason changes.
            /// Cleanup disposes whichever one is current.
            /// </summary>
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            private TimedStage mShowerStage;
            private ObjectSound mSingInShowerSound;

            public void EventCallbackStartSinging(StateMachineClient sender, IEvent evt)
            {
                // Children and younger Sims use a different singing loop than older Sims.
                string soundName = Actor.SimDescription.ChildOrBelow ? "vo_shower_singC" : "vo_shower_singA";
                // Attached to the Sim rather than the shower, unlike the water sound.
                mSingInShowerSound = new ObjectSound(Actor.ObjectId, soundName);
                mSingInShowerSound.StartLoop();
            }

            public void EventCallbackStopSinging(StateMachineClient sender, IEvent evt)
            {
                StopSingInShowerSound();
            }

            private void StopSingInShowerSound()
            {
                if (mSingInShowerSound != null)
                {
                    mSingInShowerSound.Stop();
                    mSingInShowerSound.Dispose();
                    mSingInShowerSound = null;
                }
            }

            private ObjectSound mShoweringSound;

            public void EventCallbackStartShoweringSound(StateMachineClient sender, IEvent evt)
            {
                if (mShoweringSound == null)
                {
                    mShoweringSound = new ObjectSound(Target.ObjectId, "shower_running_lp");
                    mShoweringSound.StartLoop();
                }
            }

            public void EventCallbackStopShoweringSound(StateMachineClient sender, IEvent evt)
            {
                StopShoweringSound();
            }

            private void StopShoweringSound()
            {
                if (mShoweringSound != null)
                {
                    mShoweringSound.Stop();
                    mShoweringSound.Dispose();
                    mShoweringSound = null;
                }
            }

            /// <summary>
            /// Minutes needed to fill the hygiene gap at the current hygiene update rate. For
            /// example, with max 100, current 40 and a rate of 120, 60/120 = 0.5, times 60 gives
            /// 30. With the environmentally conscious multiplier of 2 the rate becomes 240 and the
            /// time becomes 15. A full bar gives 0, which is raised to kMinShowerTime.
            /// </summary>
            public float GetShowerTime()
            {
                float commodityUpdate = GetCommodityUpdate(CommodityKind.Hygiene);
                if (Actor.HasTrait(TraitNames.EnvironmentallyConscious))
                {
                    commodityUpdate *= ShowerOutdoor.kEnvironmentallyConsciousShowerSpeedMultiplier;
                }
                float num = (Actor.Motives.GetMax(CommodityKind.Hygiene) - Actor.Motives.GetValue(CommodityKind.Hygiene)) / commodityUpdate;
                num *= 60f;
                num = Math.Max(ShowerOutdoor.kMinShowerTime, num);
                return num;
            }

            /// <summary>
            /// Builds the only stage from the hygiene level at configuration time. Run resets its
            /// completion time once the Sim is actually in the shower, because hygiene can change
            /// while waiting and routing.
            /// </summary>
            public override void ConfigureInteraction()
            {
                float showerTime = GetShowerTime();
                mShowerStage = new TimedStage(GetInteractionName(), showerTime, false, true, true);
                Stages = new List<Stage>(new Stage[]
                {
                    mShowerStage
                });
            }

            public override string GetInteractionName() => base.GetInteractionName();

            public override ThumbnailKey GetIconKey() => base.GetIconKey();

            protected override bool Run()
            {
                if (!Target.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.Default, ExitReason.Default, Shower.kTimeToWaitToEvict))
                {
                    return false;
                }
                // The outfit helper starts loading before routing. Run blocks on it with
                // Wait(true) only once the Sim has reached the shower.
                mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.GoingToTakeShower);
                mSwitchOutfitHelper.Start();
                if (Actor.HasTrait(TraitNames.Hydrophobic))
                {
                    Actor.PlayReaction(ReactionTypes.Cry, Target, ReactionSpeed.ImmediateWithoutIntro);
                }
                if (Actor.HasTrait(TraitNames.Daredevil))
                {
                    TraitTipsManager.ShowTraitTip(13271263770231521888UL, Actor, TraitTipsManager.TraitTipCounterIndex.DaredevilTrait, TraitTipsManager.kDaredevilCountOfShowersTaken);
                }
                // The first route also checks that the slot is free, and the second route runs
                // after StandardEntry. Only the second failure needs StandardExit, because entry
                // has already happened by then.
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_5))
                {
                    return false;
                }
                StandardEntry();
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_5))
                {
                    StandardExit();
                    return false;
                }
                if (Autonomous)
                {
                    // After entry, autonomous showers drop to autonomous-self priority, so
                    // higher-priority interactions can push them out of the loop.
                    mPriority = new InteractionPriority(InteractionPriorityLevel.AutonomousSelf);
                }
                mSwitchOutfitHelper.Wait(true);
                // These two flags govern every later outfit decision. A performing daredevil keeps
                // their clothes on, and a Sim already in swimwear showers in it.
                bool forceClothesChange = Actor.DaredevilPerforming;
                bool gettingWetOutfit = Actor.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Swimwear;
                EnterStateMachine("Shower", "Enter", "x");
                SetActor("Shower", Target);
                SetParameter("IsShowerTub", Target.IsShowerTub);
                SetParameter("SimShouldCloseDoor", true);
                // The animation changes clothes at the start only when nothing prevents it: no
                // daredevil performance, no swimwear, no occult restriction, and the helper
                // actually has a different outfit.
                SetParameter("SimShouldClothesChange", !forceClothesChange && !gettingWetOutfit && !Actor.OccultManager.DisallowClothesChange() && mSwitchOutfitHelper.WillChange);
                bool isBoobyTrapped = false;
                // Always passed as false, so the state machine takes its non-trapped path.
                SetParameter("isBoobyTrapped", isBoobyTrapped);
                // Registering the helper's handler lets the outfit swap happen on the animation's
                // own event instead of before the clip.
                mSwitchOutfitHelper.AddScriptEventHandler(this);
                AddOneShotScriptEventHandler(1001u, EventCallbackStartShoweringSound);
                // Virtuoso Sims always sing, and other Sims sing on a roll against the tuning
                // chance. Event 200 starts the song, and event 201 stops it later.
                if (Actor.HasTrait(TraitNames.Virtuoso) || RandomUtil.RandomChance(Target.TuningShower.ChanceOfSinging))
                {
                    AddOneShotScriptEventHandler(200u, EventCallbackStartSinging);
                }
                PetStartleBehavior.CheckForStartle(Target, StartleType.Water);
                AnimateSim("Loop Shower");
                Actor.BuffManager.AddElement(BuffNames.Cleansed, Origin.FromTakingShower, ProductVersion.EP2, TraitNames.EnvironmentallyConscious);
                // Recomputes the stage length now, so the progress bar reflects hygiene as it
                // stands when the loop begins.
                mShowerStage.ResetCompletionTime(GetShowerTime());
                StartStages();
                // For environmentally conscious Sims, an extra hygiene update at the multiplier
                // rate is started before the general updates.
                if (Actor.HasTrait(TraitNames.EnvironmentallyConscious))
                {
                    BeginCommodityUpdate(CommodityKind.Hygiene, ShowerOutdoor.kEnvironmentallyConsciousShowerSpeedMultiplier);
                }
                BeginCommodityUpdates();
                bool normalShowerCompleted;
                try
                {
                    Target.SimInShower = Actor;
                    // The loop ends when it is interrupted or when DuringShower adds MotiveMaxed.
                    // Its result decides whether the post-shower effects and the final outfit
                    // change happen.
                    normalShowerCompleted = DoLoop(ExitReason.Default, DuringShower, null);
                }
                finally
                {
                    Target.SimInShower = null;
                }
                EndCommodityUpdates(normalShowerCompleted);
                // Run waits here until the exit slot is clear before applying effects or changing
                // clothes.
                WaitToLeaveShower(Actor, Target);
                if (normalShowerCompleted)
                {
                    ShowerOutdoor.ApplyPostShowerEffects(Actor, Target);
                }
                // A Sim who showered in swimwear and finished gets a fresh helper that swaps
                // outfits on the spot through ChangeOutfit, with no animation event. An
                // interrupted swimwear Sim keeps the swimwear.
                if (gettingWetOutfit)
                {
                    if (normalShowerCompleted)
                    {
                        mSwitchOutfitHelper.Dispose();
                        mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.GoingToTakeShower);
                        mSwitchOutfitHelper.Start();
                        mSwitchOutfitHelper.Wait(false);
                        mSwitchOutfitHelper.ChangeOutfit();
                    }
                }

                bool switchToNormalClothes = false;
                // Run plans an exit outfit change in two cases: a swimwear Sim who finished, or a
                // Sim who was neither in swimwear nor a performing daredevil. For example, a
                // performing daredevil in street clothes skips the change entirely.
                if ((gettingWetOutfit && normalShowerCompleted) || (!gettingWetOutfit && !forceClothesChange))
                {
                    SetParameter("SimShouldClothesChange", !Actor.OccultManager.DisallowClothesChange());
                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.ComingOutOfShower);
                    mSwitchOutfitHelper.Start();
                    mSwitchOutfitHelper.AddScriptEventHandler(this);
                    mSwitchOutfitHelper.Wait(false);
                    switchToNormalClothes = true;
                }

                // Both stop handlers are registered before "Exit Working", because that clip fires
                // events 201 and 1002.
                AddOneShotScriptEventHandler(201u, EventCallbackStopSinging);
                AddOneShotScriptEventHandler(1002u, EventCallbackStopShoweringSound);

                // If the shower is being detonated, the planned exit change is cancelled and the
                // helper is aborted before the exit clip plays.
                if (switchToNormalClothes && InventingSkill.IsBeingDetonated(Target))
                {
                    SetParameter("SimShouldClothesChange", false);
                    mSwitchOutfitHelper.Abort();
                    mSwitchOutfitHelper.Dispose();
                }

                AnimateSim("Exit Working");

                // Unlike PutOutSelf, the Neat trait is not checked here. Mummies and performing
                // daredevils always leave a puddle, and Slobs leave one on a roll.
                if (Actor.SimDescription.IsMummy || Actor.DaredevilPerforming
                    || (Actor.TraitManager.HasElement(TraitNames.Slob) && RandomUtil.RandomChance01(TraitTuning.SlobTraitChanceToLeavePuddle)))
                {
                    PuddleManager.AddPuddle(Actor.Position);
                }
                // The EnvironmentallyConscious buff is removed only after a completed shower.
                if (normalShowerCompleted)
                {
                    Actor.BuffManager.RemoveElement(BuffNames.EnvironmentallyConscious);
                }
                StandardExit();
                return normalShowerCompleted;
            }

            /// <summary>
            /// DoLoop runs this once per iteration. Once hygiene reports max, it adds MotiveMaxed,
            /// which ends the loop with a normal result. It also raises the used-object and
            /// interacted-with-object events on every pass.
            /// </summary>
            private void DuringShower(StateMachineClient smc, LoopData loopData)
            {
                if (Actor.SimDescription.IsFrankenstein)
                {
                    OccultFrankenstein.PushFrankensteinShortOut(Actor);
                }
                if (Actor.Motives.IsMax(CommodityKind.Hygiene))
                {
                    Actor.AddExitReason(ExitReason.MotiveMaxed);
                }
                Actor.TrySinging();
                EventTracker.SendEvent(EventTypeId.kUsedObject, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kInteractedWithObject, Actor, Target);
            }

            /// <summary>
            /// Keeps the base exclusions and adds Groom, which this interaction does not affect.
            /// </summary>
            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                base.AddExcludedDream(DreamNames.Groom);
            }

            /// <summary>
            /// Runs on every exit path. It disables the footprint even if WaitToLeaveShower never
            /// enabled it, then stops any sounds still playing and disposes the current outfit
            /// helper.
            /// </summary>
            public override void Cleanup()
            {
                GameObject target = Target;
                if (target != null)
                {
                    target.DisableFootprint(824351308u);
                }
                StopShoweringSound();
                StopSingInShowerSound();
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Upgrade interaction built on the upgradable component's tinker base. It reuses the
        /// shower state machine with all clothing and door options off.
        /// </summary>
        public class Tinker : UpgradableComponent.TinkerBaseInteraction<ShowerOutdoor>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : UpgradableComponent.TinkerBaseInteraction<ShowerOutdoor>.Definition<ShowerOutdoor.Tinker>
            {
            }
            /// <summary>
            /// The Sim routes first, then plays the "Upgrade" clip and starts tinkering. It then
            /// loops TinkerLoopCallback, once every Handiness.kMinutesPerTinkerDiceRoll minutes,
            /// until the loop exits. Whatever the result, StopTinkering and StandardExit run before
            /// it returns.
            /// </summary>
            protected override bool Run()
            {
                if (!Target.RouteToShower(Actor))
                {
                    return false;
                }
                UpgradableComponent upgradable = Target.Upgradable;
                StandardEntry();
                EnterStateMachine("shower", "Enter", "x");
                SetActor("Shower", Target);
                SetParameter("IsShowerTub", Target.IsShowerTub);
                SetParameter("SimShouldCloseDoor", false);
                SetParameter("SimShouldClothesChange", false);
                AnimateSim("Upgrade");
                base.StartTinkering(Actor);
                BeginCommodityUpdates();
                bool succeeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(base.TinkerLoopCallback), mCurrentStateMachine, Handiness.kMinutesPerTinkerDiceRoll);
                EndCommodityUpdates(succeeded);
                AnimateSim("Exit Working");
                StopTinkering();
                StandardExit();
                return succeeded;
            }
        }
        /// <summary>
        /// Debug action that works on any IShowerable target and puts the OnFire buff on the actor.
        /// </summary>
        public class DEBUG_GiveOnFireBuff : ImmediateInteraction<Sim, IShowerable>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, IShowerable, ShowerOutdoor.DEBUG_GiveOnFireBuff>
            {

                protected override string GetInteractionName(Sim a, IShowerable target, InteractionObjectPair interaction)
                {
                    return "Give OnFire Buff";
                }

                /// <summary>
                /// Hidden while the Sim already has the OnFire buff, so the buff is never added
                /// twice through this action.
                /// </summary>
                protected override bool Test(Sim a, IShowerable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.BuffManager.HasElement(BuffNames.OnFire);
                }
            }

            protected override bool Run()
            {
                Actor.BuffManager.AddElement(BuffNames.OnFire, Origin.None);
                return true;
            }
        }
    }
}
