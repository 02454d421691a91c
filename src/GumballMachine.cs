/*
 * A vending object sells gumballs and can be kicked, refilled, sabotaged and repaired. Its stock
 * is shown through three geometry states. OnStartup registers the interactions, and each one
 * routes the sim to RoutingSlot_0, enters the "gumballmachine_store" state machine with actors "x"
 * and "gumballMachine", then plays named states. Stock lives in mNumGumballsLeft and is changed
 * through UpdateGumballStatus, which also picks the geometry. Breaking and repairing go through
 * the GumballRepairable component, whose hooks swap the one running effect. A sabotage flag set by
 * SabotageGumball is consumed by the next GetGumball or KickMachine, which breaks the machine.
 */
namespace Sims3.Store.Objects
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using System;
    using System.Collections.Generic;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Entertainment;

    [RuntimeExport]
    public class GumballMachine : GameObject, IFairyRepairable
    {
        /// <summary>
        /// Prefix that LocalizeString puts before every key, so "GetGumball" is looked up as
        /// "Store/Objects/GumballMachine:GetGumball".
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/GumballMachine:"; 
		
        /// <summary>
        /// Shared by every machine: it is handed to the GumballRepairable component in OnStartup
        /// and exposed again through RepairableTuning.
        /// </summary>
        [Tunable]
        private static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();
        /// <summary>
        /// Starts at full stock. GetGumball, KickMachine, the animation event handlers and
        /// ImportContent change it, always through UpdateGumballStatus, so the geometry stays in
        /// step.
        /// </summary>
        private int mNumGumballsLeft = kNumGumballs;
        /// <summary>
        /// Started by GumballRepairable.OnBroken in place of the "on" effect.
        /// </summary>
        const string kBrokenVFXName = "store_gumBall_electBreak";
        /// <summary>
        /// Started at startup, after import and by GumballRepairable.OnRepaired.
        /// </summary>
        const string kOnVFXName = "store_gumBall_On";
        /// <summary>
        /// A percentage passed to RandomChance in KickMachine. kBonusChanceOfBreakingMachine is
        /// added to it for Unlucky or MustachioedNPC sims, so with defaults such a sim rolls 30 + 5
        /// = 35.
        /// </summary>
        [Tunable, TunableComment("Probability of sim breaking the machine when kicking it")]
        private static float kChanceOfBreakingGumballByKick = 30f;
        [Tunable, TunableComment("Bonus probability for unlucky sims to break the gumball machine when kicking it")]
        private static float kBonusChanceOfBreakingMachine = 5f;
        /// <summary>
        /// Used twice: in GetGumball as the chance of dispensing two, and in KickMachine as the
        /// chance of a free gumball when the kick does not break the machine.
        /// </summary>
        [Tunable, TunableComment("Probability of getting two gumballs")]
        private static float kGetMultipleGumballProbabilty = 20f;

        /// <summary>
        /// Full stock. It sets the starting count and is the value the refill's second animation
        /// event restores.
        /// </summary>
        [Tunable, TunableComment("The number of gumballs in the machine. Positive int. Initial GPE value: 30.")]
        private static int kNumGumballs = 30;
        /// <summary>
        /// Counts above this show "All" and counts from 1 up to it show "Some". It is also the
        /// count set by animation event 0x65 during a refill or a break.
        /// </summary>
        [Tunable, TunableComment("The number of gumbals left when the machine is half gone. Positive int. Initial GPE value: 20.")]
        private static int kNumGumballsHalfGone = 20;
        /// <summary>
        /// Percent chance, on each repeat use inside the alarm window, of the first buff in
        /// ValidateForGumballSickness instead of the second.
        /// </summary>
        [Tunable, TunableComment("Chance of getting nauseus after eating too many gumballs. Positive float. Initial GPE value: 30.")]
        private static float kChanceOfGettingSick = 30f;

        /// <summary>
        /// Charged in RefillMachine.Run. The refill stops before any animation when funds fall
        /// short.
        /// </summary>
        [Tunable, TunableComment("Range: int. Funds removed when refills the gumballmachine.")]
        private static int kRefillCost = 100;
        /// <summary>
        /// Compared with family funds in GetGumball and in its Test.
        /// </summary>
        [Tunable, TunableComment("Range: int. Cost of 1 gumball.")]
        private static int kGumballCost = 1;

        /// <summary>
        /// The single live effect. StartVFX replaces it and StopVFX stops, disposes and clears it.
        /// </summary>
        private VisualEffect mGumballFX;
        /// <summary>
        /// The sim whose use opened the current sequence. Uses by any other sim are ignored until
        /// CleanGumballEatCallback clears it.
        /// </summary>
        private Sim mGumballUser;
        /// <summary>
        /// Alarm that ends the repeat-use window. kInvalidHandle means no window is running yet.
        /// </summary>
        private AlarmHandle mRepeatingGumballUser = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Set by a successful sabotage. The next GetGumball or KickMachine clears it and breaks
        /// the machine.
        /// </summary>
        private bool mMachineSabotaged;
        /// <summary>
        /// Property key under which the stock is written by ExportContent and read back by
        /// ImportContent.
        /// </summary>
        private const uint kExportGumballsLeft = 0xA54ABCE;

        public GumballMachine()
        {
        }

        /// <summary>
        /// Registers the five interactions and attaches the repair component. The array holds the
        /// repair type and tuning the component is built with. Geometry is then synced to the
        /// current stock and the "on" effect is started.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            base.AddInteraction(GetGumball.Singleton);
            base.AddInteraction(KickMachine.Singleton);
            base.AddInteraction(RefillMachine.Singleton);
            base.AddInteraction(Repair.Singleton);
            base.AddInteraction(SabotageGumball.Singleton);
            base.AddComponent<GumballRepairable>(new object[] { RepairableComponent.RepairableType.Electronic, kRepairableTuning });
            UpdateGumballStatus(mNumGumballsLeft);
            StartVFX(kOnVFXName);
        }

        /// <summary>
        /// Stops and releases the effect before the base dispose, so no effect stays attached to a
        /// disposed object.
        /// </summary>
        public override void Dispose()
        {
            StopVFX();
            base.Dispose();
        }

        /// <summary>
        /// Stops the effect after removal. ImportContent and OnRepaired are the places here that
        /// start it again.
        /// </summary>
        public override void RemoveFromWorld()
        {
            base.RemoveFromWorld();
            StopVFX();
        }

        /// <summary>
        /// A charred machine loses its effect, and nothing in this method restarts it when charring
        /// is cleared.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            base.OnCharredChanged(charred);
            if (charred)
            {
                StopVFX();
            }
        }

        /// <summary>
        /// Stores the count, then picks the geometry: none at or below 0, "All" above
        /// kNumGumballsHalfGone, otherwise "Some". With defaults, 30 and 21 show All, 20 and 1 show
        /// Some, and 0 or a negative count shows None.
        /// </summary>
        private void UpdateGumballStatus(int newGumballCount)
        {
            mNumGumballsLeft = newGumballCount;
            if (mNumGumballsLeft <= 0)
            {
                SetGeometryState("None");
            }
            else if (mNumGumballsLeft > kNumGumballsHalfGone)
            {
                SetGeometryState("All");
            }
            else
            {
                SetGeometryState("Some");
            }
        }

        /// <summary>
        /// Always permits a repair; neither the actor nor the target is inspected.
        /// </summary>
        public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        /// <summary>
        /// Same state machine name the interactions pass to EnterStateMachine.
        /// </summary>
        public string JazzStateMachineName()
        {
            return "gumballmachine_store";
        }

        public string JazzEnterState()
        {
            return "Enter";
        }

        public string JazzLoopState()
        {
            return "WorkOnMachine";
        }

        public string JazzExitState()
        {
            return "Exit";
        }

        /// <summary>
        /// Binds the actor roles under the same names "x" and "gumballMachine" that the
        /// interactions use, then enters the state named by JazzEnterState.
        /// </summary>
        public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
        {
            smc.SetActor("x", Actor);
            smc.SetActor("gumballMachine", Target);
            smc.EnterState("x", JazzEnterState());
        }

        /// <summary>
        /// Only RoutingSlot_0, the slot every interaction in this class routes to.
        /// </summary>
        public Slot[] RepairRountingSlots()
        {
            Slot[] slotArray1 = new Slot[] { Slot.RoutingSlot_0 };
            return slotArray1;
        }

        public void StartRepairVFX()
        {
        }

        public void StopRepairVFX()
        {
        }

        public bool IsLeftHanded()
        {
            return false;
        }

        /// <summary>
        /// One-shot handler that GetGumball (when sabotaged) and KickMachine (when breaking)
        /// register before the break animation. Event 0x65 sets the stock to kNumGumballsHalfGone
        /// and 0xc9 sets it to 0. When both fire, a break with defaults goes 20 then 0 and ends
        /// with "None" geometry.
        /// </summary>
        private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            switch (evt.EventId)
            {
                case 0x65:
                    UpdateGumballStatus(kNumGumballsHalfGone);
                    break;

                case 0xc9:
                    UpdateGumballStatus(0);
                    break;
            }
        }

        /// <summary>
        /// Stops any previous effect first, so at most one is ever held in mGumballFX. The new one
        /// is attached at the object's Position slot.
        /// </summary>
        public void StartVFX(string effect)
        {
            StopVFX();
            mGumballFX = VisualEffect.Create(effect);
            mGumballFX.ParentTo(this, Slot.Position);
            mGumballFX.Start();
        }

        /// <summary>
        /// With no effect held this does nothing. Clearing the field lets the repeated calls from
        /// Dispose, RemoveFromWorld and StartVFX pass through harmlessly.
        /// </summary>
        public void StopVFX()
        {
            if (mGumballFX != null)
            {
                mGumballFX.Stop();
                mGumballFX.Dispose();
                mGumballFX = null;
            }
        }

        /// <summary>
        /// Breakage is only updated while the machine still works, so a machine already broken, for
        /// example by sabotage, is not processed again.
        /// </summary>
        private void CheckIfGumballShouldBreak(Sim actor)
        {
            if (!Repairable.Broken)
            {
                Repairable.UpdateBreakage(actor);
            }
        }

        /// <summary>
        /// Tracks one sim's repeated use. The first use records the sim. The second use by the same
        /// sim starts a 40-minute alarm and gives no buff. Each later use by that sim before the
        /// alarm fires rolls kChanceOfGettingSick for the first buff, else the second. For example,
        /// uses at minutes 0, 5 and 10 record the sim, set the alarm for minute 45, then roll at
        /// minute 10.
        /// </summary>
        private void ValidateForGumballSickness(Sim Actor)
        {
            if (mGumballUser == null)
            {
                mGumballUser = Actor;
            }
            else if (mGumballUser == Actor)
            {
                if (mRepeatingGumballUser == AlarmHandle.kInvalidHandle)
                {
                    // The alarm sits on the sim and is NeverPersisted, so a saved and reloaded
                    // game starts without a window.
                    mRepeatingGumballUser = Actor.AddAlarm(40f, TimeUnit.Minutes, CleanGumballEatCallback, "RepeatingGumballAlarm", AlarmType.NeverPersisted);
                }
                else if (RandomUtil.RandomChance(kChanceOfGettingSick))
                {
                    Actor.BuffManager.AddElement(unchecked((BuffNames)(-5175480303478028160L)), 0L);
                }
                else
                {
                    Actor.BuffManager.AddElement(unchecked((BuffNames)(-8359806667020905120L)), 0L);
                }
            }
        }

        /// <summary>
        /// Resets both the handle and the user, so the next use by any sim starts a fresh sequence
        /// at the "record" step.
        /// </summary>
        private void CleanGumballEatCallback()
        {
            if (mRepeatingGumballUser != AlarmHandle.kInvalidHandle)
            {
                mRepeatingGumballUser = AlarmHandle.kInvalidHandle;
            }
            mGumballUser = null;
        }

        /// <summary>
        /// Appends the stock after the base data. The result is the base call's result.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool flag1 = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteInt32(kExportGumballsLeft, mNumGumballsLeft);
            return flag1;
        }

        /// <summary>
        /// Reads the stock, passing 0 as the default, then refreshes the geometry and restarts the
        /// "on" effect. The effect starts even if the machine was saved broken.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool flag1 = base.ImportContent(resKeyTable, objIdTable, reader);
            reader.ReadInt32(kExportGumballsLeft, out mNumGumballsLeft, 0);
            UpdateGumballStatus(mNumGumballsLeft);
            StartVFX(kOnVFXName);
            return flag1;
        }

        /// <summary>
        /// Prefixes sLocalizationKey and picks the gendered text through the isFemale flag.
        /// </summary>
        private static String LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        public RepairableComponent.Tuning RepairableTuning
        {
            get
            {
                return kRepairableTuning;
            }
        }

        /// <summary>
        /// Sells one gumball, or two by chance, and checks for breakage and sabotage on the way
        /// out.
        /// </summary>
        private sealed class GetGumball : Interaction<Sim, GumballMachine>
        {
            public GetGumball()
            {
            }

            /// <summary>
            /// Order matters here. Stock is reduced before the "GetGumball" animation. Breakage and
            /// sabotage are settled before "Break" can play, and the sickness check runs before the
            /// exit. Two gumballs are only possible when more than one remains, so with 2 left a
            /// double dispense ends at 0 and "None".
            /// </summary>
            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                // Mustachioed NPC gets buff
                if (base.Actor.TraitManager.HasElement(TraitNames.MustachioedNPC))
                {
                    // Added paused for MustachioedNPC sims, then unpaused near the end of the
                    // interaction.
                    base.Actor.BuffManager.AddElementPaused(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC), 0L);
                }

                // When funds are below kGumballCost, nothing is charged and the gumball is still
                // dispensed.
                if (this.Actor.FamilyFunds >= GumballMachine.kGumballCost)
                {
                    this.Actor.ModifyFunds(-1);
                }

                this.StandardEntry();
                this.EnterStateMachine("gumballmachine_store", "Enter", new string[] { "x", "gumballMachine" });
                this.BeginCommodityUpdates();
                int gumAmount = this.Target.mNumGumballsLeft;

                bool multipleGumball = false;
                if (gumAmount > 1)
                {
                    multipleGumball = RandomUtil.RandomChance(GumballMachine.kGetMultipleGumballProbabilty);
                }

                Target.UpdateGumballStatus(Target.mNumGumballsLeft - (multipleGumball ? 2 : 1));
                this.AnimateSim("GetGumball");
                // Runs before the sabotage check, while Broken is still false for a sabotaged
                // machine.
                Target.CheckIfGumballShouldBreak(Actor);

                if (this.Target.mMachineSabotaged)
                {
                    // Handlers must be registered before the "Break" animation below, whose events
                    // drop the stock to half and then to zero.
                    this.AddOneShotScriptEventHandler(0x65, new SacsEventHandler(Target.OnAnimationEvent));
                    this.AddOneShotScriptEventHandler(0xc9, new SacsEventHandler(Target.OnAnimationEvent));
                    Target.mMachineSabotaged = false;
                    this.Target.Repairable.BreakObject();
                }

                // True either from the sabotage branch just above or from breakage during
                // CheckIfGumballShouldBreak.
                if (Target.Repairable.Broken)
                {
                    this.AnimateSim("Break");
                }

                if (multipleGumball)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "MultipleGumballSuccess", new object[] {Actor}), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }

                // Mustachioed NPC gets buff
                if (base.Actor.BuffManager.HasElement(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC)))
                {
                    base.Actor.BuffManager.UnpauseBuff(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC));
                }

                Target.ValidateForGumballSickness(this.Actor);

                this.EndCommodityUpdates(true);
                this.AnimateSim("Exit");

                this.StandardExit();

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GumballMachine, GetGumball>
            {
                /// <summary>
                /// Hidden while broken or empty. It is greyed with an InsufficientFunds tooltip
                /// only when funds are short and more than one gumball remains, so with exactly one
                /// left a short-funded sim passes.
                /// </summary>
                protected override bool Test(Sim a, GumballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (target.mNumGumballsLeft <= 0)
                    {
                        return false;
                    }

                    if ((a.FamilyFunds < GumballMachine.kGumballCost) && target.mNumGumballsLeft > 1)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InsufficientFunds", new object[0]));
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, GumballMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "GetGumball", new object[0]);
                }
            }
        }
        
        /// <summary>
        /// Restores full stock to an empty machine for kRefillCost.
        /// </summary>
        private sealed class RefillMachine : Interaction<Sim, GumballMachine>
        {
            public RefillMachine()
            {}

            protected override bool Run()
            {
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                // Funds must cover the cost, as the Test asks; otherwise nothing is charged.
                if (this.Actor.FamilyFunds >= kRefillCost)
                {
                    base.Actor.ModifyFunds(-kRefillCost);
                }
                else
                {
                    return false;
                }

                // Mustachioed NPC gets buff
                if (base.Actor.TraitManager.HasElement(TraitNames.MustachioedNPC))
                {
                    base.Actor.BuffManager.AddElementPaused(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC), 0L);
                }

                base.StandardEntry();
                base.EnterStateMachine("gumballmachine_store", "Enter", new string[] { "x", "gumballMachine"});
                base.BeginCommodityUpdates();
                // The handlers belong to this interaction, not the machine. During the "Refill"
                // animation, event 0x65 sets the stock to kNumGumballsHalfGone and 0xc9 sets it to
                // kNumGumballs, so with defaults the count goes 0, then 20, then 30.
                base.AddOneShotScriptEventHandler(0x65, new SacsEventHandler(OnAnimationEvent));
                base.AddOneShotScriptEventHandler(0xc9, new SacsEventHandler(OnAnimationEvent));
                base.AnimateSim("Refill");
                base.EndCommodityUpdates(true);

                // Mustachioed NPC gets buff
                if (base.Actor.BuffManager.HasElement(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC)))
                {
                    base.Actor.BuffManager.UnpauseBuff(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC));
                }

                base.AnimateSim("Exit");

                StandardExit();

                return true;
            }

            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 0x65:
                        Target.UpdateGumballStatus(kNumGumballsHalfGone);
                        break;

                    case 0xc9:
                        Target.UpdateGumballStatus(kNumGumballs);
                        break;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GumballMachine, RefillMachine>
            {
                /// <summary>
                /// Offered only while working and empty. An empty machine with funds below
                /// kRefillCost is greyed with a tooltip, and a non-empty one returns false without
                /// one.
                /// </summary>
                protected override bool Test(Sim a, GumballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if ((a.FamilyFunds < kRefillCost) && target.mNumGumballsLeft <= 0)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InsufficientFunds", new object[0]));
                        return false;
                    }
                    return (target.mNumGumballsLeft <= 0);
                }

                protected override string GetInteractionName(Sim actor, GumballMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "RefillMachine", new object[0]);
                }
            }
        }

        /// <summary>
        /// Kicking can break the machine, drop a free gumball, or do nothing.
        /// </summary>
        private sealed class KickMachine : Interaction<Sim, GumballMachine>
        {
            public KickMachine()
            {
            }

            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }

                this.StandardEntry();
                this.EnterStateMachine("gumballmachine_store", "Enter", new string[] { "x", "gumballMachine" });
                this.BeginCommodityUpdates();
                this.AnimateSim("Kick");
                float additionalChance = 0;

                // Unlucky and MustachioedNPC sims get the same flat bonus. It is not stacked for a
                // sim with both traits.
                if ((base.Actor.HasTrait(TraitNames.Unlucky)) || (base.Actor.HasTrait(TraitNames.MustachioedNPC)))
                {
                    additionalChance = kBonusChanceOfBreakingMachine;
                }

                // Mustachioed NPC gets buff
                if (base.Actor.TraitManager.HasElement(TraitNames.MustachioedNPC))
                {
                    base.Actor.BuffManager.AddElementPaused(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC), 0L);
                }

                // A pending sabotage is consumed here, which makes Broken true and forces the
                // break branch below regardless of the roll.
                if (this.Target.mMachineSabotaged)
                {
                    this.Target.mMachineSabotaged = false;
                    this.Target.Repairable.BreakObject();
                }

                // A sabotaged machine reaches BreakObject a second time here. When the roll fails
                // and the machine is not broken, a second roll with kGetMultipleGumballProbabilty
                // gives one free gumball; otherwise nothing happens.
                if (RandomUtil.RandomChance(kChanceOfBreakingGumballByKick + additionalChance) || Target.Repairable.Broken)
                {
                    this.AddOneShotScriptEventHandler(0x65, new SacsEventHandler(Target.OnAnimationEvent));
                    this.AddOneShotScriptEventHandler(0xc9, new SacsEventHandler(Target.OnAnimationEvent));
                    this.AnimateSim("Break");
                    this.Target.Repairable.BreakObject();
                }
                else if (RandomUtil.RandomChance(kGetMultipleGumballProbabilty))
                {
                    // The Test requires at least one gumball, so this decrement ends at 0 or
                    // above.
                    Target.UpdateGumballStatus(Target.mNumGumballsLeft - 1);
                    this.AnimateSim("FreeGumball");
                }

                // Mustachioed NPC gets buff
                if (base.Actor.BuffManager.HasElement(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC)))
                {
                    base.Actor.BuffManager.UnpauseBuff(unchecked((BuffNames)BuffMustachioedNPC.kBuffMustachioedNPC));
                }

                this.EndCommodityUpdates(true);
                this.AnimateSim("Exit");
                // Runs after the exit animation and is skipped when the kick already broke the
                // machine.
                this.Target.CheckIfGumballShouldBreak(this.Actor);

                this.StandardExit();

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GumballMachine, KickMachine>
            {
                /// <summary>
                /// Hidden while broken or empty.
                /// </summary>
                protected override bool Test(Sim a, GumballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (target.mNumGumballsLeft <= 0)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, GumballMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "KickMachine", new object[0]);
                }
            }
        }
        
        /// <summary>
        /// Repairs a broken machine, with failure outcomes that depend on the sim.
        /// </summary>
        private sealed class Repair : Interaction<Sim, GumballMachine>, Sims3.Gameplay.Actors.IOutfitChangeInteraction, IInteractionInstance
        {
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            public Repair()
            {
            }

            /// <summary>
            /// The repair component sets up the stages, so progress display follows its rules.
            /// </summary>
            public override void ConfigureInteraction()
            {
                this.Target.Repairable.ConfigureStages(this);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Going through the property setter disposes any held outfit helper before the base
            /// cleanup.
            /// </summary>
            public override void Cleanup()
            {
                this.SwitchOutfitHelper = null;
                base.Cleanup();
            }

            /// <summary>
            /// MustachioedNPC sims react with disgust before routing, even when the repair later
            /// stops. The outcome depends on StartRepair. On success the loop runs until exit and
            /// StopRepair closes the session. On failure a robot is zapped and animated, a sim with
            /// the electric singe buff or the Unlucky trait dies, and any other sim is singed and
            /// animated. Every failing sim is reported as shocked by the machine.
            /// </summary>
            protected override bool Run()
            {
                if (base.Actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.MustachioedNPC))
                {
                    Actor.PlayReaction(Sims3.Gameplay.ActorSystems.ReactionTypes.Disgusted, Target, Sims3.Gameplay.ActorSystems.ReactionSpeed.NowOrLater);
                }
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }
                RepairableComponent repairable = Target.Repairable;
                if (!repairable.Broken)
                {
                    return false;
                }
                bool allowedToContinue = false;
                this.StandardEntry();
                base.EnterStateMachine("gumballmachine_store", "Enter", new string[] { "x", "gumballMachine" });
                this.BeginCommodityUpdates();
                this.AnimateSim("WorkOnMachine");
                bool success = repairable.StartRepair(this);
                if (success)
                {
                    // This result becomes both the commodity-update flag and the return value, so
                    // a failed StartRepair returns false.
                    allowedToContinue = base.DoLoop(ExitReason.Default);
                    repairable.StopRepair(this.Actor);
                }
                else
                {
                    if (Actor.SimDescription.IsRobot)
                    {
                        this.AnimateSim("Electrocute");
                        Actor.BuffManager.AddElement(BuffBotZappedByElectrician.kBuffBotZappedByElectricianGuid, Origin.FromTriedToRepairMachineAndFailed);
                    }
                    else if ((Actor.BuffManager.HasElement(BuffSinged.kHasElectricBuffKey)) || (Actor.TraitManager.HasElement(TraitNames.Unlucky)))
                    {
                        Actor.Kill(SimDescription.DeathType.Electrocuted);
                    }
                    else
                    {
                        BuffSinged.SingeViaInteraction(this, Origin.FromTriedToRepairMachine);
                        this.AnimateSim("Electrocute");
                    }
                    FireManager.SimShockedBy(Actor, Target);
                }

                this.EndCommodityUpdates(allowedToContinue);
                this.AnimateSim("Exit");
                this.StandardExit();
                return allowedToContinue;
            }

            /// <summary>
            /// Replacing the helper disposes the old one. Assigning the same instance does nothing,
            /// and assigning null disposes and clears it.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper != value)
                    {
                        if (this.mSwitchOutfitHelper != null)
                        {
                            this.mSwitchOutfitHelper.Dispose();
                        }
                        this.mSwitchOutfitHelper = value;
                    }
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, GumballMachine, Repair>
            {
                /// <summary>
                /// Shown only while the machine is broken.
                /// </summary>
                protected override bool Test(Sim a, GumballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.Repairable.Broken)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, GumballMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "RepairGumball", new object[0]);
                }
            }
        }

        /// <summary>
        /// Lets a MustachioedNPC sim rig the machine so its next use breaks it.
        /// </summary>
        private sealed class SabotageGumball : Interaction<Sim, GumballMachine>
        {
            public SabotageGumball()
            {
            }

            /// <summary>
            /// A single timed stage of kInteractionTime minutes, labelled with the interaction
            /// name.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(GetInteractionName(), kInteractionTime, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
            }

            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }
                // Stops without animation when already broken or in use.
                if (this.Target.Repairable.Broken || this.Target.InUse)
                {
                    return false;
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                base.StartStages();
                base.EnterStateMachine("gumballmachine_store", "Enter", new string[] { "x", "gumballMachine" });
                this.AnimateSim("WorkOnMachine");
                bool succeeded = this.DoLoop(ExitReason.Default);
                this.AnimateSim("Exit"); 

                // Success needs both a completed loop and the roll. kChanceToSucceed is a
                // fraction, tuned below 1.0, handed to RandomChance01, while the other chances in
                // this class are percentages handed to RandomChance. With the default 0.25, about
                // one completed sabotage in four sets the flag.
                if (succeeded && RandomUtil.RandomChance01(kChanceToSucceed))
                {
                    Target.mMachineSabotaged = true;
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SabotageSuccess", new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                    Actor.BuffManager.AddElement(unchecked((BuffNames)(-5377016229921163968L)), unchecked((Origin)(-5377016229895379168L)));
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SabotageFail", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }

                this.EndCommodityUpdates(succeeded);

                base.StandardExit();

                // Reports only whether the loop completed, so a failed roll after a full loop
                // still returns true.
                return succeeded;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Length of the single timed stage built in ConfigureInteraction.
            /// </summary>
            [Tunable, TunableComment("Range:  Sim minutes.  Description:  How long it takes a Sim to sabotage a massage chair.")]
            private static float kInteractionTime = 30f;
            [Tunable, TunableComment("Range:  Float under 1.0f.  Description:  Chance of a Sim to break the massage chairwhen sabotaging it.")]
            private static float kChanceToSucceed = 0.25f;

            private sealed class Definition : InteractionDefinition<Sim, GumballMachine, SabotageGumball>, IProvidesTraitShortcutName
            {
                protected override string GetInteractionName(Sim actor, GumballMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Sabotage", new object[0]);
                }

                public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TraitInteractionName", new object[0]);
                }

                /// <summary>
                /// Offered only to MustachioedNPC sims while the machine works.
                /// </summary>
                protected override bool Test(Sim a, GumballMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }
                    if (!a.HasTrait(TraitNames.MustachioedNPC))
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        
        /// <summary>
        /// Repair component that swaps the machine's effect as it breaks and is repaired.
        /// </summary>
        public class GumballRepairable : RepairableComponent
        {
            private GumballRepairable()
            {
            }

            /// <summary>
            /// Passes the owning machine, repair type and tuning straight to the base component.
            /// </summary>
            public GumballRepairable(GumballMachine stereoObject, RepairableType type, Tuning tuning) : base(stereoObject, type, tuning)
            {
            }

            /// <summary>
            /// The owner is cast to GumballMachine and used without a null check, so this component
            /// expects to sit on a gumball machine. The broken effect replaces the "on" effect
            /// before the base break handling runs.
            /// </summary>
            protected override void OnBroken(Sim actor, bool startFx)
            {
                GumballMachine gumMachine = base.Owner as GumballMachine;
                gumMachine.StartVFX(kBrokenVFXName);
                base.OnBroken(actor, startFx);
            }

            /// <summary>
            /// Restores the "on" effect before the base repair handling.
            /// </summary>
            protected override void OnRepaired(IActor actor)
            {
                GumballMachine gumMachine = base.Owner as GumballMachine;
                gumMachine.StartVFX(kOnVFXName);
                base.OnRepaired(actor);
            }
        }
    }
}
