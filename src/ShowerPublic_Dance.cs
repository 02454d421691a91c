/*
 * Defines a public shower object that Sims queue for, and on startup it offers two interactions:
 * one that puts out a burning Sim and one that showers until Hygiene is full. Both interactions
 * wait their turn in the shared Line queue, route to RoutingSlot_2 and enter the "Shower"
 * animation state machine. Each starts a looping water sound on script event 1001 and stops it on
 * event 1002, or in Cleanup if the interaction ends first. TakeShower sizes a timed stage from the
 * Hygiene gap and loops until that motive is maxed, recording the showering Sim in SimInShower
 * while it does. It then clears the slot with WaitToLeaveShower before ApplyPostShowerEffects
 * hands out buffs. Broken-water effect helpers, static tuning accessors and a tinker interaction
 * complete the type.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Objects.Upgrades;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.DreamsAndPromises;
using Queue = Sims3.Gameplay.ActorSystems.SimQueue;
using GameObject = Sims3.Gameplay.Abstracts.GameObject;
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
    /// Exported to the runtime. This shower is never a tub and never gives a cold shower unless a
    /// subclass overrides ShouldGetColdShower.
    /// </summary>
    [Sims3.SimIFace.RuntimeExportAttribute]
    public class ShowerPublic_Dance : GameObject, IShowerable, IFloodWhenBroken, Sims3.Gameplay.Interfaces.IShower, INotHauntable
    {
        /// <summary>
        /// Static tuning instances are shared by every shower of this type, and the properties
        /// below return these same objects.
        /// </summary>
        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        [Tunable]
        private static Gameplay.Objects.Plumbing.Shower.Tuning kShowerTuning = new Gameplay.Objects.Plumbing.Shower.Tuning();

        [Tunable]
        private static PuddleManager.FlowingPuddleTuning kPuddleTuning = new PuddleManager.FlowingPuddleTuning();

        /// <summary>
        /// TakeShower passes this to WaitForTurn as its eviction wait. PutOutSelf uses
        /// Shower.kTimeToWaitToEvict instead.
        /// </summary>
        [Tunable]
        [TunableComment("Time to wait to evict a lower priority Sim from this object, in Sim minutes")]
        public static float kTimeToWaitToEvict = 15f;

        /// <summary>
        /// GetShowerTime clamps to this lower bound in sim minutes, so a Sim whose Hygiene is
        /// already full still gets a stage of 0.1 minutes rather than zero.
        /// </summary>
        [Tunable]
        [TunableComment("Minimum amount of time in sim min's sim stays in teh shower regardless of if their hygine is at max.")]
        public static float kMinShowerTime = 0.1f;

        /// <summary>
        /// TakeShower uses this twice: it shortens the stage estimate in GetShowerTime and scales
        /// the extra Hygiene commodity update started in Run. Changing it therefore moves both the
        /// timing and the fill rate together.
        /// </summary>
        [Tunable]
        [TunableComment("How many times faster Environmentally Conscious Sims shower compared to normal Sims.")]
        public static float kEnvironmentallyConsciousShowerSpeedMultiplier = 2;

        [Tunable]
        [TunableComment("The minimum distance a sim will move away when rejected")]
        public static float kMinDistanceToMoveAwayFromShower = 1f;

        [Tunable]
        [TunableComment("The maximum distance a sim will move away when rejected")]
        public static float kMaxDistanceToMoveAwayFromShower = 3;

        /// <summary>
        /// Exposed through BoobyTrapTuning, while OnStartup removes the BoobyTrapComponent itself
        /// from each instance.
        /// </summary>
        [Tunable]
        [TunableComment("Booby Trap Component Tuning.")]
        static BoobyTrapComponent.BoobyTrapTuning kBoobyTrapTuning = new BoobyTrapComponent.BoobyTrapTuning();

        /// <summary>
        /// Each dye colour is a three-integer array, using values in the 0 to 255 range.
        /// </summary>
        [TunableComment("Booby Trap Dye Shower Hair Color ")]
        [Tunable]
        static int[] kShowerDyeHairColor1 = { 255, 255, 0 }; //Yellow

        [TunableComment("Booby Trap Dye Shower Hair Color ")]
        [Tunable]
        static int[] kShowerDyeHairColor2 = { 0, 255, 255 }; //Aqua

        [Tunable]
        [TunableComment("Booby Trap Dye Shower Hair Color ")]
        static int[] kShowerDyeHairColor3 = { 255, 0, 255 }; //Magenta

        /// <summary>
        /// Field initializers run in textual order, so this table must stay below the three colour
        /// arrays. If it were moved above them, it would capture null entries.
        /// </summary>
        static int[][] kShowerDyeHairColors = new int[][] { kShowerDyeHairColor1, kShowerDyeHairColor2, kShowerDyeHairColor3 };

        /// <summary>
        /// Both interactions wait in this queue through SimLine, and waiting Sims stand facing away
        /// from the shower.
        /// </summary>
        public Queue Line = new Sims3.Gameplay.ActorSystems.SimQueue(SimQueue.WaitLocation.FacingAwayFromTarget, 2);

        /// <summary>
        /// Substring(6) drops the leading "Sims3." and the dots become slashes, which gives the key
        /// prefix "Store/Objects/ShowerPublic_Dance".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ShowerPublic_Dance";

        /// <summary>
        /// The broken-water effect held by this object until one of the Stop methods drops it.
        /// Dispose stops and disposes whatever is still held.
        /// </summary>
        protected VisualEffect mBrokenShowerFX;

        /// <summary>
        /// TakeShower sets this to the actor just before its shower loop and clears it in a finally
        /// block afterwards.
        /// </summary>
        private Sim mSimInShower;

        /// <summary>
        /// Both overloads join sLocalizationKey, a colon and the name, so "PutOutSelf" becomes
        /// "Store/Objects/ShowerPublic_Dance:PutOutSelf". The bool overload also passes the Sim's
        /// gender to the lookup.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(ShowerPublic_Dance.sLocalizationKey + ":" + name, parameters);
        }
        
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, ShowerPublic_Dance.sLocalizationKey + ":" + name, parameters);
        }

        public override EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        public virtual Gameplay.Objects.Plumbing.Shower.Tuning TuningShower
        {
            get
            {
                return kShowerTuning;
            }
        }
        
        public virtual PuddleManager.FlowingPuddleTuning PuddleTuning
        {
            get
            {
                return kPuddleTuning;
            }
        }

        public BoobyTrapComponent.BoobyTrapTuning BoobyTrapTuning
        {
            get
            {
                return kBoobyTrapTuning;
            }
        }

        /// <summary>
        /// Always false for this object. Every interaction here passes it to the state machine as
        /// the IsShowerTub parameter.
        /// </summary>
        public bool IsShowerTub
        {
            get
            {
                return false;
            }
        }

        public VisualEffect BrokenFX 
        { 
            get { return mBrokenShowerFX; } 
            set { mBrokenShowerFX = value; } 
        }

        /// <summary>
        /// Exposes Line as the object's queue, and both interactions call WaitForTurn on it.
        /// </summary>
        public override SimQueue SimLine { get { return Line; } }

        /// <summary>
        /// Read by ApplyPostShowerEffects. Because it is false here, the ColdShower buff is
        /// reachable only through a subclass override.
        /// </summary>
        public virtual bool ShouldGetColdShower
        {
            get { return false; }
        }

        /// <summary>
        /// Strips any BoobyTrapComponent and adds an UpgradableComponent built from an empty
        /// upgrade list. It then registers the fire and shower interactions.
        /// </summary>
        public override void OnStartup()
        {
            this.RemoveComponent<BoobyTrapComponent>();
            List<Upgrade> upgrades = new List<Upgrade>();
            AddComponent<UpgradableComponent>(new object[] { upgrades });

            AddInteraction(PutOutSelf.Singleton);
            AddInteraction(TakeShower.Singleton);
        }

        /// <summary>
        /// Adds the debug on-fire interaction, which makes PutOutSelf, a fire-only interaction,
        /// testable on demand.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);

            debugInteractions.Add(DEBUG_GiveOnFireBuff.Singleton);
        }

        /// <summary>
        /// Stops and disposes the broken-water effect before base disposal. If StopBrokenFXInAnim
        /// or StopBrokenFXImmediate already cleared the field, nothing is done here.
        /// </summary>
        public override void Dispose()
        {
            if (mBrokenShowerFX != null)
            {
                mBrokenShowerFX.Stop();
                mBrokenShowerFX.Dispose();
                mBrokenShowerFX = null;
            }
            base.Dispose();
        }
        
        /// <summary>
        /// Used by Tinker. It returns false when RouteToSlotAndCheckInUse fails for RoutingSlot_2.
        /// </summary>
        protected bool RouteToShower(Sim s)
        {
            return s.RouteToSlotAndCheckInUse(this, Slot.RoutingSlot_2);
        }
        
        /// <summary>
        /// One-shot handler registered by StartBrokenFXInAnim. It starts the effect when the
        /// animation raises event 100, and does nothing if the effect has been dropped by then.
        /// </summary>
        public void ScriptEventCallback(StateMachineClient sender, IEvent evt)
        {
            if (BrokenFX != null)
            {
                BrokenFX.Start();
            }
        }

        /// <summary>
        /// Creates the effect and parents it to FXHook3 now, but only starts it on script event 100
        /// of the given state machine, so the spray begins at that point in the animation.
        /// </summary>
        public void StartBrokenFXInAnim(StateMachineClient smc)
        {
            BrokenFX = VisualEffect.Create("showerWaterBreak");
            BrokenFX.ParentTo(this, Slot.FXHook3);
            smc.AddOneShotScriptEventHandler(100u, new SacsEventHandler(ScriptEventCallback));
        }

        /// <summary>
        /// Variant for use without a state machine: the effect is created, parented and started at
        /// once.
        /// </summary>
        public void StartBrokenFXImmediate()
        {
            this.BrokenFX = VisualEffect.Create("showerWaterBreak");
            this.BrokenFX.ParentTo(this, Slot.FXHook3);
            this.BrokenFX.Start();
        }

        /// <summary>
        /// Hands the effect to the state machine as the "showerWaterBreak" effect actor and then
        /// drops this object's reference. From here on, this code no longer stops or disposes it,
        /// and Dispose will not see it.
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
        /// Stops the effect and forgets it. Unlike Dispose, it does not call Dispose on the effect.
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
        /// Turns the slot footprint on, which pushes Sims other than the actor out of
        /// RoutingSlot_2. It then sleeps in steps of 5 until the slot is no longer obstructed for
        /// the actor. A shower that is not a GameObject returns at once.
        /// </summary>
        private static void WaitToLeaveShower(Sim actor, IShowerable shower)
        {
            GameObject showerObject = shower as GameObject;
            if (showerObject != null)
            {
                showerObject.EnableFootprintAndPushSims((uint)Slot.RoutingSlot_2, actor);
                while (showerObject.IsRoutingSlotObstructed(actor, Slot.RoutingSlot_2))
                {
                    Simulator.Sleep(5u);
                }
            }
        }

        /// <summary>
        /// TakeShower calls this only when its loop succeeded. Daredevil stunt buffs and Singed are
        /// removed first, mummies get WetMummy, and a roll against ChanceOfExhileratingShowerBuff
        /// may add Exhilarated. Hygiene is set to max last, whatever the branches did.
        /// </summary>
        private static void ApplyPostShowerEffects(Sim actor, IShowerable shower)
        {
            BuffManager buffManager = actor.BuffManager;
            buffManager.RemoveElement(BuffNames.DaredevilPerforming);
            buffManager.RemoveElement(BuffNames.DaredevilPerforming_CompleteStunt);
            buffManager.RemoveElement(BuffNames.Singed);

            if (actor.SimDescription.IsMummy)
            {
                buffManager.AddElement(BuffNames.WetMummy, Origin.FromShower);
            }

            if (RandomUtil.RandomChance((float)shower.TuningShower.ChanceOfExhileratingShowerBuff))
            {
                buffManager.AddElement(BuffNames.Exhilarated, Origin.FromTakingShower);
            }

            // The else makes the two outcomes exclusive: a Hydrophobic Sim only shivers and never
            // gets ColdShower or the cold-shower event, even when ShouldGetColdShower is true.
            if (actor.HasTrait(TraitNames.Hydrophobic))
            {
                actor.PlayReaction(ReactionTypes.Shiver, shower as GameObject, ReactionSpeed.NowOrLater);
            }
            else if (shower.ShouldGetColdShower)
            {
                actor.BuffManager.AddElement(BuffNames.ColdShower, Origin.FromColdWater);
                EventTracker.SendEvent(EventTypeId.kTookColdShower, actor, shower as IGameObject);
            }

            actor.Motives.SetMax(CommodityKind.Hygiene);
        }

        /// <summary>
        /// Public so other code can see who is showering. TakeShower assigns it around its loop.
        /// </summary>
        public Sim SimInShower
        {
            get { return mSimInShower; }
            set { mSimInShower = value; }
        }

        public virtual string SteamVfxName
        {
            get { return "ep4ShowerSteam"; }
        }

        /// <summary>
        /// Lets a burning Sim douse the flames. The Sim queues, routes into the shower and plays
        /// PutOutSelf, then the fire and any daredevil stunt state are cleared.
        /// </summary>
        public class PutOutSelf : Interaction<Sim, ShowerPublic_Dance>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ShowerPublic_Dance, PutOutSelf>, IUsableWhileOnFire, IUsableDuringFire
            {
                /// <summary>
                /// Offered only while FirefighterSituation reports the actor on fire.
                /// </summary>
                protected override bool Test(Sim a, ShowerPublic_Dance target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (FirefighterSituation.IsSimOnFire(a))
                    {
                        return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, ShowerPublic_Dance target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PutOutSelf", new object[] { actor });
                }
            }
            
            /// <summary>
            /// Looping water sound, started at event 1001 and stopped at event 1002. If the
            /// animation never reaches 1002, Cleanup stops it.
            /// </summary>
            ObjectSound mShoweringSound;
            
            /// <summary>
            /// The null check stops a repeated 1001 event from starting a second loop and losing
            /// the first.
            /// </summary>
            public void EventCallbackStartShoweringSound(StateMachineClient sender, IEvent evt)
            {
                if (mShoweringSound == null)
                {
                    mShoweringSound = new ObjectSound(this.Target.ObjectId, "shower_running_lp");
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
            /// Raises the priority to the OnFire level before base.Init runs, so the base sees the
            /// raised priority.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                parameters.Priority = new InteractionPriority(InteractionPriorityLevel.OnFire);
                base.Init(ref parameters);
            }

            protected override bool Run()
            {
                // Returns false without touching the state machine when the queue wait fails.
                if (!Target.SimLine.WaitForTurn(this, Queue.WaitBehavior.Default, ExitReason.Default, Shower.kTimeToWaitToEvict))
                {
                    return false;
                }

                if (!this.Actor.RouteToSlotAndCheckInUse(this.Target, Slot.RoutingSlot_2))
                {
                    return false;
                }

                // StandardEntry comes only after both checks, so the early returns above need no
                // StandardExit.
                this.StandardEntry();

                this.EnterStateMachine("Shower", "Enter", "x");
                this.SetActor("Shower", this.Target);
                this.SetParameter("IsShowerTub", Target.IsShowerTub);
                // The door is left open here, unlike TakeShower, which sets SimShouldCloseDoor to
                // true.
                this.SetParameter("SimShouldCloseDoor", false);

                this.AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.EventCallbackStartShoweringSound));
                this.AddOneShotScriptEventHandler(1002u, new SacsEventHandler(this.EventCallbackStopShoweringSound));

                // Commodity updates run only across the PutOutSelf animation, and they are ended
                // as completed.
                this.BeginCommodityUpdates();
                this.AnimateSim("PutOutSelf");
                this.EndCommodityUpdates(true);

                FirefighterSituation.PutFireOnSimOut(this.Actor);

                // The daredevil state is sampled before the buffs are removed, because it later
                // decides whether the Sim spins into another outfit.
                bool daredevilPerforming = Actor.BuffManager.HasElement(BuffNames.DaredevilPerforming) || Actor.BuffManager.HasElement(BuffNames.DaredevilPerforming_CompleteStunt);
                Actor.BuffManager.RemoveElement(BuffNames.DaredevilPerforming);
                Actor.BuffManager.RemoveElement(BuffNames.DaredevilPerforming_CompleteStunt);

                this.AnimateSim("Exit Working");

                // A Slob leaves a puddle on a SlobTraitChanceToLeavePuddle roll, but only if it is
                // not also Neat. The trait tip counts toward the slob puddle total.
                if (!Actor.HasTrait(TraitNames.Neat) && Actor.HasTrait(TraitNames.Slob) && RandomUtil.RandomChance01(TraitTuning.SlobTraitChanceToLeavePuddle))
                {
                    PuddleManager.AddPuddle(Actor.Position);
                    TraitTipsManager.ShowTraitTip(TraitTipsManager.kSlobTraitWalkAwayFromPuddle,
                        Actor,
                        TraitTipsManager.TraitTipCounterIndex.SlobSimsWalkedAwayFromFullPuddle,
                        TraitTipsManager.kSlobTraitCountOfPuddles);
                }
                
                if (daredevilPerforming)
                {
                    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Exit);
                }

                this.StandardExit();
                return true;
            }

            /// <summary>
            /// Stops the water loop when the interaction ends before event 1002 fired.
            /// </summary>
            public override void Cleanup()
            {
                StopShoweringSound();
                base.Cleanup();
            }
        }
        
        /// <summary>
        /// Main shower interaction. It sizes its stage from the Hygiene gap and loops until Hygiene
        /// is full, with singing, outfit swaps, mummy and daredevil special cases, and post-shower
        /// buffs.
        /// </summary>
        public class TakeShower : Interaction<Sim, ShowerPublic_Dance>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ShowerPublic_Dance, TakeShower>
            {
                /// <summary>
                /// The trait checks are ordered, so a Sim with several traits gets the first match:
                /// Natural Born Performer, then Evil, Environmentally Conscious, Good and
                /// Daredevil, then the default name.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ShowerPublic_Dance target, InteractionObjectPair iop)
                {
                    if(actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.NaturalBornPerformer))
                    {
                        return LocalizeString("NBPInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Evil))
                    {
                        return LocalizeString("EvilInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.EnvironmentallyConscious))
                    {
                        return LocalizeString("EnvironmentallyConsciousInteractionName", new object[0]);
                    }
                    else if (actor.HasTrait(TraitNames.Good))
                    {
                        return LocalizeString("GoodInteractionName", new object[0]);
                    }
                    else if (actor.TraitManager.HasElement(TraitNames.Daredevil))
                    {
                        return LocalizeString(actor.IsFemale, "DaredevilInteractionName", new object[0]);
                    }
                    return LocalizeString(actor.IsFemale, "InteractionName", new object[0]);
                }

                /// <summary>
                /// Autonomy never picks this for a Sim whose Hygiene is at 100 or above or who is
                /// Frankenstein. A user-directed shower always passes.
                /// </summary>
                protected override bool Test(Sim a, ShowerPublic_Dance target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        if (a.Autonomy.Motives.GetValue(CommodityKind.Hygiene) >= 100f
                            || a.SimDescription.IsFrankenstein)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// Key prefix for TakeShower's own strings, separate from the object's key.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Objects/Plumbing/Shower/TakeShower";

            /// <summary>
            /// The sounds and the outfit helper are per-run state, and Cleanup releases them
            /// wherever Run stopped.
            /// </summary>
            ObjectSound mSingInShowerSound;
            ObjectSound mShoweringSound;
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            TimedStage mShowerStage;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(TakeShower.sLocalizationKey + ":" + name, parameters);
            }

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, TakeShower.sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Child-or-younger Sims get "vo_shower_singC" and everyone else gets
            /// "vo_shower_singA". This runs on event 200 only when Run registered the handler.
            /// </summary>
            public void EventCallbackStartSinging(StateMachineClient sender, IEvent evt)
            {
                string sound = this.Actor.SimDescription.ChildOrBelow ? "vo_shower_singC" : "vo_shower_singA";
                mSingInShowerSound = new ObjectSound(this.Actor.ObjectId, sound);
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

            public void EventCallbackStartShoweringSound(StateMachineClient sender, IEvent evt)
            {
                if (mShoweringSound == null)
                {
                    mShoweringSound = new ObjectSound(this.Target.ObjectId, "shower_running_lp");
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
            /// Time is the Hygiene gap divided by the per-update rate, scaled by 60 into the
            /// sim-minute units of kMinShowerTime. For example, max 100, current 40 and rate 120
            /// give 60/120 = 0.5, times 60 = 30 minutes. An Environmentally Conscious Sim with
            /// multiplier 2 gets rate 240 and 15 minutes. A full bar gives 0, which is clamped to
            /// 0.1.
            /// </summary>
            public float GetShowerTime()
            {
                float hygieneUpdate = base.GetCommodityUpdate(CommodityKind.Hygiene);
                if (this.Actor.HasTrait(TraitNames.EnvironmentallyConscious))
                {
                    hygieneUpdate *= ShowerPublic_Dance.kEnvironmentallyConsciousShowerSpeedMultiplier;
                }

                float time = (this.Actor.Motives.GetMax(CommodityKind.Hygiene) - this.Actor.Motives.GetValue(CommodityKind.Hygiene)) / hygieneUpdate;

                time *= 60f;
                time = Math.Max(ShowerPublic_Dance.kMinShowerTime, time);
                return time;
            }

            /// <summary>
            /// The stage length is an estimate taken before the Sim reaches the shower. Run resets
            /// it from current Hygiene right before StartStages.
            /// </summary>
            public override void ConfigureInteraction()
            {
                float showerTime = GetShowerTime();

                mShowerStage = new TimedStage(GetInteractionName(), showerTime, false, true, true);

                this.Stages = new List<Stage>(new Stage[] { mShowerStage });
            }

            protected override bool Run()
            {
                // Returns false before any outfit or routing work when the queue wait fails.
                if (!Target.SimLine.WaitForTurn(this, Queue.WaitBehavior.Default, ExitReason.Default, kTimeToWaitToEvict))
                {
                    return false;
                }

                // Outfit loading starts before routing, so it can overlap the walk. Wait(true)
                // after routing collects it.
                mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(this.Actor, Sim.ClothesChangeReason.GoingToShower);
                mSwitchOutfitHelper.Start();

                // Hydrophobic Sims play an immediate cheer reaction here. Their shiver comes
                // later, in ApplyPostShowerEffects.
                if (this.Actor.HasTrait(TraitNames.Hydrophobic))
                {
                    this.Actor.PlayReaction(ReactionTypes.CheerSimpleSolo, this.Target, ReactionSpeed.ImmediateWithoutIntro);
                }

                if (this.Actor.HasTrait(TraitNames.Daredevil))
                {
                    TraitTipsManager.ShowTraitTip(TraitTipsManager.kDaredevilWalkAwayFromPoolOrHotTub,
                        Actor,
                        TraitTipsManager.TraitTipCounterIndex.DaredevilTookShowers,
                        TraitTipsManager.kDaredevilCountOfShowersTaken);
                }

                if (!this.Actor.RouteToSlotAndCheckInUse(this.Target, Slot.RoutingSlot_2))
                {
                    return false;
                }

                this.StandardEntry();

                // This is a second route after StandardEntry, so a failure here must undo the
                // entry with StandardExit before returning.
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
                {
                    StandardExit();
                    return false;
                }

                // Once inside, an autonomous shower carries UserDirected priority for the rest of
                // the run.
                if (Autonomous)
                {
                    mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
                }

                mSwitchOutfitHelper.Wait(true);

                // Both flags are captured before the shower and steer the clothes-change, re-dress
                // and exit logic later. The puddle check at the end reads DaredevilPerforming
                // afresh.
                bool daredevilPerforming = this.Actor.DaredevilPerforming;
                bool isMummy = this.Actor.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Mummy;
                this.EnterStateMachine("Shower", "Enter", "x");
                this.SetActor("Shower", this.Target);
                this.SetParameter("IsShowerTub", Target.IsShowerTub);
                this.SetParameter("SimShouldCloseDoor", true);
                // The Sim changes clothes on entry only when it is not performing a stunt and not
                // in a mummy outfit, its occult state allows it, and the helper reports a real
                // change.
                this.SetParameter("SimShouldClothesChange", !daredevilPerforming && !isMummy && !Actor.OccultManager.DisallowClothesChange() && mSwitchOutfitHelper.WillChange);

                // Always false for this object, so the booby-trap animation path is never selected
                // here.
                bool isBoobyTrapped = false;

                this.SetParameter("isBoobyTrapped", isBoobyTrapped);

                mSwitchOutfitHelper.AddScriptEventHandler(this);
                this.AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.EventCallbackStartShoweringSound));

                // Virtuosos always sing, and other Sims sing on a ChanceOfSinging roll. The start
                // handler is one-shot on event 200, and event 201 stops the singing later.
                if (this.Actor.HasTrait(TraitNames.Virtuoso) ||
                    RandomUtil.RandomChance((float)Target.TuningShower.ChanceOfSinging))
                {
                    AddOneShotScriptEventHandler(200u, new SacsEventHandler(this.EventCallbackStartSinging));
                }

                PetStartleBehavior.CheckForStartle(Target, StartleType.MakingNoise);

                this.AnimateSim("Loop Shower");

                Actor.BuffManager.AddElement(BuffNames.OccupiedWithEnvironmentallyConscious, Origin.FromShower, ProductVersion.EP2, TraitNames.EnvironmentallyConscious);

                // Recomputes the stage from Hygiene as it is now, since Hygiene may have changed
                // during queueing and routing.
                mShowerStage.ResetCompletionTime(GetShowerTime());
                this.StartStages();

                // The extra Hygiene update uses the same multiplier GetShowerTime applied, so the
                // bar fills at the rate the stage length assumed.
                if (this.Actor.HasTrait(TraitNames.EnvironmentallyConscious))
                {
                    BeginCommodityUpdate(CommodityKind.Hygiene, ShowerPublic_Dance.kEnvironmentallyConsciousShowerSpeedMultiplier);
                }

                this.BeginCommodityUpdates();

                bool succeeded = false;
                // The finally block clears SimInShower even if the loop throws.
                try
                {
                    Target.SimInShower = Actor;
                    
                    succeeded = this.DoLoop(ExitReason.Default, this.DuringShower, null);
                }
                finally
                {
                    Target.SimInShower = null;
                }
                // Commodity updates end before the Sim waits to leave, so no motive changes accrue
                // while the slot clears.
                this.EndCommodityUpdates(succeeded);

                // Runs whether or not the loop succeeded, pushing other Sims off the slot before
                // the exit animation.
                ShowerPublic_Dance.WaitToLeaveShower(this.Actor, this.Target);
                    
                if (succeeded)
                {
                    ShowerPublic_Dance.ApplyPostShowerEffects(this.Actor, this.Target);
                }
                
                // After a successful mummy shower, the old helper is replaced by a fresh
                // GoingToShower one, and the outfit is changed immediately.
                if(isMummy)
                {
                    if(succeeded)
                    {
                        mSwitchOutfitHelper.Dispose();
                        mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.GoingToShower);
                        mSwitchOutfitHelper.Start();
                        mSwitchOutfitHelper.Wait(false);

                        mSwitchOutfitHelper.ChangeOutfit();
                    }
                }

                bool isStagingClothesChange = false;

                // An exit outfit change is staged for a mummy who succeeded, or for a non-mummy
                // not performing a stunt. A failed mummy shower or a daredevil stunt skips it, so
                // the Sim keeps its current outfit.
                if ((isMummy && succeeded) || (!isMummy && !daredevilPerforming))
                {
                    SetParameter("SimShouldClothesChange", !Actor.OccultManager.DisallowClothesChange());

                    mSwitchOutfitHelper.Dispose();
                    mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, Sim.ClothesChangeReason.Exit);
                    mSwitchOutfitHelper.Start();
                    mSwitchOutfitHelper.AddScriptEventHandler(this);
                    mSwitchOutfitHelper.Wait(false);

                    isStagingClothesChange = true;
                }

                // Stop handlers are registered before the exit animation, which raises 201 for
                // singing and 1002 for water.
                this.AddOneShotScriptEventHandler(201u, new SacsEventHandler(EventCallbackStopSinging));
                this.AddOneShotScriptEventHandler(1002u, new SacsEventHandler(this.EventCallbackStopShoweringSound));

                if (isStagingClothesChange && InventingSkill.IsBeingDetonated(Target))
                {
                    // SimShouldClothesChange, is only checked (by the anim logic) when we enter the state machine.
                    // Since we just staged the exit, we should no longer switch the outfit.
                    SetParameter("SimShouldClothesChange", false);

                    mSwitchOutfitHelper.Abort();
                    mSwitchOutfitHelper.Dispose();
                }

                this.AnimateSim("Exit Working");
                
                // Mummies and Sims still performing a stunt always leave a puddle. Slobs roll
                // SlobTraitChanceToLeavePuddle, with no Neat check here, unlike PutOutSelf.
                if(Actor.SimDescription.IsMummy || Actor.DaredevilPerforming || (Actor.TraitManager.HasElement(TraitNames.Slob) && RandomUtil.RandomChance01(TraitTuning.SlobTraitChanceToLeavePuddle)))
                {
                    PuddleManager.AddPuddle(Actor.Position);
                }

                // PerformanceSinging is removed only after a completed shower.
                if(succeeded)
                {
                    Actor.BuffManager.RemoveElement(BuffNames.PerformanceSinging);
                }

                this.StandardExit();
                return succeeded;
            }

            /// <summary>
            /// DoLoop calls this on each pass. It pushes a Frankenstein short-out, requests ExitNow
            /// once Hygiene is at max, tries singing and sends the self-bath and shower events on
            /// every pass.
            /// </summary>
            void DuringShower(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (Actor.SimDescription.IsFrankenstein)
                {
                    OccultFrankenstein.PushFrankensteinShortOut(Actor);
                }

                if (Actor.Motives.IsMax(CommodityKind.Hygiene))
                {
                    Actor.AddExitReason(ExitReason.ExitNow);
                }

                this.Actor.TrySinging();

                EventTracker.SendEvent(EventTypeId.kTookASelfBath, Actor, Target);
                EventTracker.SendEvent(EventTypeId.kTookAShower, Actor, Target);
            }
            
            /// <summary>
            /// Adds DreamOfABath to the excluded set on top of the base exclusions.
            /// </summary>
            protected override void AddExcludedDreams(ICollection<DreamNames> excludedDreams)
            {
                base.AddExcludedDreams(excludedDreams);
                base.AddExcludedDream(DreamNames.DreamOfABath);
            }

            /// <summary>
            /// Releases everything Run may have left open: the slot footprint, both sounds and the
            /// outfit helper. Each release checks for null, so it works from any point Run reached.
            /// </summary>
            public override void Cleanup()
            {
                GameObject target = this.Target;
            
                if (target != null)
                {
                    // We need this here incase this interaction gets dumped before
                    // it had time to wait to go inside, and set to IsRoutingSlotObstructed
                    // to false.
                    target.DisableFootprint((uint)Slot.RoutingSlot_2);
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
        /// Upgrade tinkering in the shower. The Sim routes via RouteToShower and plays Upgrade,
        /// then TinkerLoopCallback runs at Handiness.kMinutesPerTinkerDiceRoll intervals between
        /// StartTinkering and StopTinkering.
        /// </summary>
        public class Tinker : UpgradableComponent.TinkerBaseInteraction<ShowerPublic_Dance>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            new sealed class Definition : UpgradableComponent.TinkerBaseInteraction<ShowerPublic_Dance>.Definition<Tinker> { }

            protected override bool Run()
            {
                if (!Target.RouteToShower(Actor))
                {
                    return false;
                }

                UpgradableComponent upgrade = Target.Upgradable;

                this.StandardEntry();

                // The state machine name is lowercase "shower" here. All three animation flags are
                // off, so no door close or clothes change happens.
                this.EnterStateMachine("shower", "Enter", "x");
                this.SetActor("Shower", Target);
                this.SetParameter("IsShowerTub", Target.IsShowerTub);
                this.SetParameter("SimShouldCloseDoor", false);
                this.SetParameter("SimShouldClothesChange", false);
                this.AnimateSim("Upgrade");

                this.StartTinkering(Actor);

                this.BeginCommodityUpdates();
                bool succeeded = this.DoLoop(ExitReason.Default, this.TinkerLoopCallback, mCurrentStateMachine, Handiness.kMinutesPerTinkerDiceRoll);
                this.EndCommodityUpdates(succeeded);

                this.AnimateSim("Exit Working");

                this.StopTinkering();

                this.StandardExit();
                return succeeded;
            }
        }

        /// <summary>
        /// Debug helper, added through AddDebugInteractions, that gives a Sim the OnFire buff so
        /// PutOutSelf becomes available. Its test hides it from Sims who already have that buff.
        /// </summary>
        public class DEBUG_GiveOnFireBuff : ImmediateInteraction<Sim, IShowerable>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, IShowerable, DEBUG_GiveOnFireBuff>
            {
                protected override string GetInteractionName(Sim a, IShowerable target, InteractionObjectPair interaction)
                {
                    return "Give OnFire Buff";
                }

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
