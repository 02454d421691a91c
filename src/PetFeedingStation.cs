/*
 * Implements an automatic pet feeder with two unit counters, a bowl and a hopper. Each counter is
 * clamped to a tunable maximum and mapped to None, Some or Full, and the pair is shown as one of
 * nine geometry states. A repeating persistent alarm spends one hopper unit to refill the bowl
 * whenever the bowl is not Full; a completed smart sensor makes that alarm hourly and requires a
 * waiting period and a hungry dog or cat before refilling. Sims use fill, on/off, timer, sabotage,
 * sensor, repair, unbreakable-upgrade and tinker interactions, most routing to one slot and
 * driving one animation state machine. Pets eat through an interaction that picks a routing slot
 * by age and an animation loop by traits, and whose autonomy score rises for a while after each
 * alarm resets the feeding time.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Each station owns its bowl and hopper counters, its alarm handle and its sabotage and sensor
    /// state; tunables and slot tables are static and shared by every station.
    /// </summary>
    [RuntimeExport]
    public class PetFeedingStation : GameObject, IFairyRepairable
    {
        /// <summary>
        /// Prefix for this object's localization keys; LocalizeString appends a colon and the entry
        /// name, so the name SabotageSuccessTNS becomes the prefix followed by :SabotageSuccessTNS.
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/PetFeedingStation";

        #region Tunables
        /// <summary>
        /// Tuning handed to the repairable component in OnStartup and read back through
        /// RepairableTuning, so all stations share one set of repair settings.
        /// </summary>
        [Tunable]
        static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();
        /// <summary>
        /// Hours between automatic refills offered by the timer menu. OnCreation takes the entry at
        /// index 1, so with these values a new station refills every 6 hours, and the array must
        /// hold at least two entries for that read to succeed.
        /// </summary>
        [TunableComment("The time increment when auto fill can occur: default always uses the the second element")]
        [Tunable]
        static int[] kTimeIncrementValues = new int[] { 4, 6, 8, 10 };
        /// <summary>
        /// Charged to the family funds on every fill, whatever the hopper's current level, and
        /// passed into the fill interaction's name so the menu shows the price.
        /// </summary>
        [TunableComment("Description: " + " Cost to fill feeder")]
        [Tunable]
        static public int kCostToFillFeeder = 100;
        /// <summary>
        /// Upper clamp for hopper units; a fill adds this whole amount, so after any fill the
        /// hopper sits exactly at this maximum.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  Default number of units when pet feeder is filled")]
        static int kMaxFeederUnits = 10;
        /// <summary>
        /// The hopper counts as Full only above this value, None at zero and Some in between; with
        /// the defaults 6 to 10 units is Full and 1 to 5 is Some.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - kMaxFeederUnits  Description: Units remaining when going to full to some state")]
        static int kFeederUnitStateChanges = 5;
        /// <summary>
        /// Upper clamp for bowl units; each automatic refill adds this amount, so one hopper unit
        /// tops the bowl up completely.
        /// </summary>
        [TunableComment("Range:  0 - 100  Description:  Default number of units when pet bowl is filled")]
        [Tunable]
        static int kMaxBowlUnits = 10;
        /// <summary>
        /// Bowl threshold with the same rule as the hopper's: above it Full, zero None, otherwise
        /// Some. Because the alarm refills any bowl that is not Full, with the defaults a bowl at 5
        /// units or fewer gets refilled.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - kMaxFeederUnits  Description: Units remaining when going to full to some state")]
        static int kBowlUnitStateChanges = 5;
        /// <summary>
        /// Length in minutes of the single timed stage a sabotage attempt must complete.
        /// </summary>
        [TunableComment("Range:  5 - 100  Description:  Time in which sabotage takes to occur in sim minutes")]
        [Tunable]
        static float kTimeSabotageTakes = 25.0f;
        /// <summary>
        /// Work time passed both to the smart sensor's progress tracker and to the fallback timed
        /// stage used when no tracker exists yet.
        /// </summary>
        [Tunable, TunableComment("Range:  5 - 100  Description:  Time in which add smart sensor takes to occur in sim minutes")]
        static float kTimeAddSmartSensorTakes = 25.0f;
        /// <summary>
        /// A pet whose hunger motive is below this value is asked to run to the bowl instead of
        /// walking.
        /// </summary>
        [TunableComment("Range:  -100-100  Description:  Tunable at which hungry pet will run")]
        [Tunable]
        static float kHungryLevelToRun = 0.0f;
        /// <summary>
        /// Hunger value below which a dog or cat on the lot lets the smart sensor refill, once
        /// enough minutes have passed since the last feeding time.
        /// </summary>
        [Tunable, TunableComment("Range:  -100-100  Description: When min pet hunger should ")]
        static float kHungryLevelToAdvertiseHigherWithSmartSensor = 0.0f;
        /// <summary>
        /// Trait lists read by GetEatingStylesForSim; one matching trait adds that loop. Lazy is
        /// checked only for dogs, who also get it when elder.
        /// </summary>
        [TunableComment("TraitNames that cause sim to have lazy eating style")]
        [Tunable]
        static TraitNames[] kLazyEatingTraits = new TraitNames[] { TraitNames.LowMetabolism };
        /// <summary>
        /// Aggressive applies to any teen-or-older pet holding one of these traits, with no species
        /// check.
        /// </summary>
        [Tunable, TunableComment("TraitNames that cause sim to have aggressive eating style")]
        static TraitNames[] kAggressiveEatingTraits = new TraitNames[] { TraitNames.Vampire };
        /// <summary>
        /// Playful is added only for cats holding one of these traits.
        /// </summary>
        [TunableComment("TraitNames that cause sim to have playful eating style")]
        [Tunable]
        static TraitNames[] kPlayfulEatingTraits = new TraitNames[] { TraitNames.Alpha };
        /// <summary>
        /// Sloppy, like aggressive, has no species restriction.
        /// </summary>
        [TunableComment("TraitNames that cause sim to have sloppy eating style")]
        [Tunable]
        static TraitNames[] kSloppyEatingTraits = new TraitNames[] { TraitNames.HighMetabolism };
        /// <summary>
        /// Shared window in minutes: the smart sensor waits this long after the last feeding time
        /// before refilling, and the eat score is multiplied while less than this has passed. The
        /// default 360 is six hours.
        /// </summary>
        [Tunable, TunableComment("Minutes for feeding to advertise higher")]
        static float kMinutesForHigherFeeding = (360.0f);
        /// <summary>
        /// Factor applied to the eat interaction's autonomy score while the bowl has food and the
        /// feeding is recent; with the default a base score of 10 becomes 20.
        /// </summary>
        [Tunable, TunableComment("Multiplier for when feeding station should advertise higher if pet is hungry")]
        static float kMultiplierToEat = 2f;
        #endregion

        /// <summary>
        /// Effect created by StartBrokenEffects and attached to the station while it is broken.
        /// </summary>
        private const string kBrokenVFXName = "store_autoPetFeedStation_electBreak";

        /// <summary>
        /// Routing slots for pets older than child. EatFood routes to whichever slot it reaches and
        /// uses that slot's position in the list to pick a facing direction.
        /// </summary>
        public static Slot[] kRoutingLargePetEatingSlots = new Slot[]
        {
            Slot.RoutingSlot_0,
            Slot.RoutingSlot_1,
            Slot.RoutingSlot_2,
            Slot.RoutingSlot_3
        };
        /// <summary>
        /// Slots for pets that are child or younger. Both lists hold four slots, matching the four
        /// entries of EatFood.kRoutingDirection, which is indexed by the reached slot's position.
        /// </summary>
        public static Slot[] kRoutingSmallPetEatingSlots = new Slot[]
        {
            Slot.RoutingSlot_4,
            Slot.RoutingSlot_5,
            Slot.RoutingSlot_6,
            Slot.RoutingSlot_7
        };

        /// <summary>
        /// Nine geometry state names ordered so the index equals bowl state plus three times hopper
        /// state; each run of three shares one hopper state. For example, bowl Some (1) with hopper
        /// Full (2) gives 1 + 6 = 7, the someFull entry.
        /// </summary>
        static string[] kGeoStateString = new string[]
        {
            // bowl then hopper
            "noneNone",
            "someNone",
            "fullNone",
            "noneSome",
            "someSome",
            "fullSome",
            "noneFull",
            "someFull",
            "fullFull",
        };

        /// <summary>
        /// Fill levels for the bowl and hopper. Their numeric values 0 to 2 are used directly in
        /// the geometry index, so they must stay contiguous and in this order.
        /// </summary>
        public enum States : byte
        {
            None = 0,
            Some,
            Full
        }
        /// <summary>
        /// Current bowl level, recomputed from mBowlUnits by UpdateBowlUnits and set nowhere else.
        /// </summary>
        States mBowlCurrentState;
        /// <summary>
        /// Current hopper level, recomputed only by UpdateFeederUnits; IsFeederFull and the
        /// geometry read it.
        /// </summary>
        States mFeederCurrentState;
        /// <summary>
        /// Food left in the bowl, kept between 0 and kMaxBowlUnits; HasFood and the eat interaction
        /// depend on it being above zero.
        /// </summary>
        int mBowlUnits;
        /// <summary>
        /// Refills left in the hopper. Each automatic refill spends one, and the on/off test
        /// refuses toggling while it is zero.
        /// </summary>
        int mFeederUnits;
        /// <summary>
        /// Hours between alarm firings: 6 by default from OnCreation, a timer menu choice
        /// afterwards, and 1 once the smart sensor is installed.
        /// </summary>
        int mAlarmInterval;
        /// <summary>
        /// Handle of the repeating refill alarm; kInvalidHandle means the station is off, which is
        /// all IsOn checks.
        /// </summary>
        AlarmHandle mFeedingAlarmHandle;
        /// <summary>
        /// Running broken effect, or null; a non-null value stops StartBrokenEffects from creating
        /// a second one.
        /// </summary>
        VisualEffect mBrokenEffects;
        /// <summary>
        /// Time of the last alarm tick that reset feeding; read by the smart sensor's wait and by
        /// the eat score.
        /// </summary>
        DateAndTime mStartFeedingTime;
        /// <summary>
        /// Progress of the sensor install, created on the first attempt and kept on the station
        /// across interrupted attempts; the sensor counts as installed only once it reports
        /// complete.
        /// </summary>
        ProgressTracker SmartSensorProgress;
        /// <summary>
        /// Set by a successful sabotage and cleared when broken effects start; while set, the alarm
        /// breaks the station instead of refilling a bowl that is not Full.
        /// </summary>
        bool mSabotageSet;

        /// <summary>
        /// Builds the full key from the shared prefix and the entry name, and passes any format
        /// parameters through unchanged.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(PetFeedingStation.sLocalizationKey + ":" + name, parameters);
        }

        // Call When creating object
        public override void OnCreation()
        {
            // A new station starts with both bowl and hopper empty, the first geometry entry.
            this.SetGeometryState(kGeoStateString[0]);
            // Only a zero interval is replaced, so an interval the object already holds is kept.
            if (this.mAlarmInterval == 0)
            {
                this.mAlarmInterval = kTimeIncrementValues[1];
            }
        }

        // Call after addressing (lot or hand)
        public override void OnStartup()
        {
            //Add components
            AddComponent<PetFeedingStationRepairable>(RepairableComponent.RepairableType.eStandard, RepairableTuning);
            // The only upgrade offered is the unbreakable one, which matches the
            // UpgradeMakeUnbreakable interaction registered below.
            List<Upgrade> upList = new List<Upgrade>();
            upList.Add(Upgrade.eMakeUnbreakable);
            AddComponent<UpgradableComponent>(upList);

            // Each interaction is registered through its shared singleton definition; OnOff and
            // SetFeederTimer expand theirs into per-choice menu entries in AddInteractions.
            AddInteraction(Fill.Singleton);
            AddInteraction(OnOff.Singleton);
            AddInteraction(SetFeederTimer.Singleton);
            AddInteraction(Repair.Singleton);
            AddInteraction(Sabotage.Singleton);
            AddInteraction(AddSmartSensor.Singleton);
            AddInteraction(UpgradeMakeUnbreakable.Singleton);
            AddInteraction(Tinker.Singleton);
            AddInteraction(EatFood.Singleton);

            // Reuses the placement hook so a station starting up on a residential or park lot is
            // topped up.
            OnHandToolPlacement();
        }

        /// <summary>
        /// Removes the refill alarm and the broken effect before the base dispose, so no alarm tick
        /// calls back into a disposed station.
        /// </summary>
        public override void Dispose()
        {
            UpdateAutomationFeederAlarm(false);
            StopBrokenEffects();
            base.Dispose();
        }

        /// <summary>
        /// Tops up bowl and hopper only on residential and park lots; other venues leave both
        /// counters as they are. Because the update methods add and then clamp, calling this on a
        /// partly filled station fills it to the maximum.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            // A station with no current lot gets no fill.
            if (LotCurrent != null)
            {
                switch (LotCurrent.GetMetaAutonomyVenueType())
                {
                    case MetaAutonomyVenueType.Residential:
                    case MetaAutonomyVenueType.Park:
                        UpdateBowlUnits(kMaxBowlUnits);
                        UpdateFeederUnits(kMaxFeederUnits);
                        break;
                }
            }
        }

        public RepairableComponent.Tuning RepairableTuning
        {
            get { return PetFeedingStation.kRepairableTuning; }
        }

        /// <summary>
        /// Creates and starts the broken effect only when none is running, so repeated calls do not
        /// stack effects. It also clears the sabotage flag, so a station broken by sabotage does
        /// not stay armed after repair.
        /// </summary>
        public void StartBrokenEffects()
        {
            if (mBrokenEffects == null)
            {
                mBrokenEffects = VisualEffect.Create(kBrokenVFXName);
                mBrokenEffects.ParentTo(this, (Slot)0x318A282C);
                mBrokenEffects.Start();
            }
            mSabotageSet = false;
        }

        /// <summary>
        /// Stops and drops the effect; does nothing when no effect is running.
        /// </summary>
        public void StopBrokenEffects()
        {
            if (mBrokenEffects != null)
            {
                mBrokenEffects.Stop();
                mBrokenEffects = null;
            }
        }

        /// <summary>
        /// Always allows repair; nothing about the actor or target is checked here.
        /// </summary>
        public bool repairCheck(Sim Actor, IGameObject Target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        /// <summary>
        /// The four Jazz methods return the same state machine and state names that this class's
        /// interactions pass to EnterStateMachine and AnimateSim.
        /// </summary>
        public string JazzStateMachineName()
        {
            return "PetFeedStation_store";
        }

        public string JazzEnterState()
        {
            return "Enter";
        }

        public string JazzLoopState()
        {
            return "WorkOnStation";
        }

        public string JazzExitState()
        {
            return "Exit";
        }

        /// <summary>
        /// Binds the actor to the x role and the station to the petFeedingstation role, then enters
        /// the Enter state; the roles are bound before the state is entered.
        /// </summary>
        public void JazzSetParam(StateMachineClient smc, Sim Actor, IGameObject Target)
        {
            smc.SetActor("x", Actor);
            smc.SetActor("petFeedingstation", Target);
            smc.EnterState("x", JazzEnterState());
        }

        /// <summary>
        /// Returns a single slot, the same RoutingSlot_1 that the fill, toggle, sabotage, sensor,
        /// repair, upgrade and tinker interactions route to.
        /// </summary>
        public Slot[] RepairRountingSlots()
        {
            Slot[] rountingList = new Slot[] { Slot.RoutingSlot_1 };
            return rountingList;
        }

        public void StartRepairVFX() { }
        public void StopRepairVFX() { }
        public bool IsLeftHanded() { return false; }

        /// <summary>
        /// True only when a tracker exists and reports complete; a partial install still counts as
        /// no sensor, so the timer menu stays available.
        /// </summary>
        public bool HasSmartSensor
        {
            get { return SmartSensorProgress != null && SmartSensorProgress.IsComplete(); }
        }

        /// <summary>
        /// Chooses the slot list by age: child or younger uses the small list, while every other
        /// actor, and a null actor, uses the large list.
        /// </summary>
        private Slot[] GetRoutingSlotForActor(Sim actor)
        {
            if (actor != null)
            {
                if (actor.SimDescription.ChildOrBelow)
                {
                    return PetFeedingStation.kRoutingSmallPetEatingSlots;
                }
            }
            return PetFeedingStation.kRoutingLargePetEatingSlots;
        }

        /// <summary>
        /// Adds a signed delta to the bowl, clamps it, reclassifies the state and refreshes
        /// geometry; negative values consume food. With defaults, 3 units plus 10 gives 13, clamped
        /// to 10, above 5 so Full; 1 minus 1 gives 0, so None.
        /// </summary>
        public void UpdateBowlUnits(int units)
        {
            mBowlUnits += units;
            mBowlUnits = MathUtils.Clamp(mBowlUnits, 0, kMaxBowlUnits);

            // The Full test runs first, so with a threshold of zero every nonzero count would be
            // Full.
            if (mBowlUnits > kBowlUnitStateChanges)
            {
                mBowlCurrentState = States.Full;
            }
            else if (mBowlUnits == 0)
            {
                mBowlCurrentState = States.None;
            }
            else
            {
                mBowlCurrentState = States.Some;
            }

            // Geometry depends on both states, so it is refreshed after every change to either
            // counter.
            UpdateGeometryState();
        }

        /// <summary>
        /// Combines both states into the kGeoStateString index as bowl plus three times hopper.
        /// </summary>
        private void UpdateGeometryState()
        {
            int Idx = (byte)mBowlCurrentState + ((byte)mFeederCurrentState * 3);
            this.SetGeometryState(kGeoStateString[Idx]);
        }

        /// <summary>
        /// Same add, clamp and classify steps as UpdateBowlUnits, using the hopper limits. A fill
        /// passes the maximum and each automatic refill passes -1, so with defaults a full hopper
        /// of 10 supplies ten bowl refills.
        /// </summary>
        public void UpdateFeederUnits(int units)
        {
            mFeederUnits += units;
            mFeederUnits = MathUtils.Clamp(mFeederUnits, 0, kMaxFeederUnits);

            if (mFeederUnits > kFeederUnitStateChanges)
            {
                mFeederCurrentState = States.Full;
            }
            else if (mFeederUnits == 0)
            {
                mFeederCurrentState = States.None;
            }
            else
            {
                mFeederCurrentState = States.Some;
            }
            UpdateGeometryState();
        }

        /// <summary>
        /// Fill is refused only while the hopper is Full, so with defaults a hopper holding 6 units
        /// cannot be topped up.
        /// </summary>
        public bool IsFeederFull
        {
            get { return mFeederCurrentState == States.Full; }
        }

        /// <summary>
        /// On simply means a refill alarm is scheduled; there is no separate on flag.
        /// </summary>
        public bool IsOn
        {
            get { return mFeedingAlarmHandle != AlarmHandle.kInvalidHandle; }
        }

        /// <summary>
        /// Always cancels the existing alarm first, so enabling again restarts the schedule from
        /// now and never leaves two alarms running. With enable true it schedules a persistent
        /// alarm that calls AutoFeedAlarmCallback every mAlarmInterval hours.
        /// </summary>
        public void UpdateAutomationFeederAlarm(bool enable)
        {
            RemoveAlarm(mFeedingAlarmHandle);
            mFeedingAlarmHandle = AlarmHandle.kInvalidHandle;

            if (enable)
            {
                mFeedingAlarmHandle = AddAlarmRepeating(mAlarmInterval, TimeUnit.Hours,
                    new AlarmTimerCallback(AutoFeedAlarmCallback), "PetFeedingStation-FillAalarm", AlarmType.Persistent);
            }
        }

        /// <summary>
        /// Runs on every alarm tick. A bowl that is not Full counts as needing food, so a bowl at
        /// Some is refilled too. Sabotage is checked first and can end the tick by breaking the
        /// station. With a sensor, a refill needs the waiting period, a non-empty hopper and a
        /// hungry dog or cat on the lot; without one, any non-Full bowl is refilled while the
        /// hopper has units.
        /// </summary>
        public void AutoFeedAlarmCallback()
        {
            bool emptyBowl = !(this.mBowlCurrentState == States.Full);
            // A sabotaged station whose bowl is Full carries on normally and stays armed until a
            // later tick finds the bowl not Full.
            if (mSabotageSet)
            {
                if (emptyBowl)
                {
                    Repairable.BreakObject();
                    return;
                }
            }
            if (HasSmartSensor)
            {
                // With defaults, a last feeding 7 hours ago is 420 minutes, at least 360, so the
                // lot's animals are checked; at 5 hours nothing happens and the feeding time is
                // not reset.
                if ((SimClock.ElapsedTime(TimeUnit.Minutes, mStartFeedingTime) >= kMinutesForHigherFeeding) 
                    && (mFeederUnits > 0))
                {
                    // let's look for an animal at this lot who is hungry
                    foreach (Sim animal in LotCurrent.GetAnimalsOfType(CASAGSAvailabilityFlags.AADog | CASAGSAvailabilityFlags.AACat))
                    {
                        // The first animal below the threshold decides the tick. The feeding time
                        // is reset even when the bowl is already Full, which restarts the waiting
                        // period.
                        if (animal.Motives.GetValue(CommodityKind.AnimalHunger) < kHungryLevelToAdvertiseHigherWithSmartSensor)
                        {
                            if( emptyBowl )
                            {
                                UpdateFeederUnits(-1);
                                UpdateBowlUnits( kMaxBowlUnits );
                            }
                            mStartFeedingTime = SimClock.CurrentTime();
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a sensor the feeding time is reset on every tick, whether or not a
                // refill happened, and the eat score reads that time.
                if( emptyBowl && mFeederUnits > 0 )
                {
                    UpdateFeederUnits(-1);
                    UpdateBowlUnits( kMaxBowlUnits );
                }
                mStartFeedingTime = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// Reads bowl units rather than the bowl state, so a bowl at Some still has food.
        /// </summary>
        public bool HasFood
        {
            get
            {
                return (mBowlUnits > 0);
            }
        }

        /// <summary>
        /// Read by the timer menu so it can leave out the interval already in use.
        /// </summary>
        public int CurrentAlarmInterval
        {
            get { return mAlarmInterval; }
        }

        /// <summary>
        /// Stores the interval and restarts the alarm, which also turns an off station on; ignored
        /// once the sensor is installed, so the hourly sensor interval cannot be changed from the
        /// menu.
        /// </summary>
        public void SetAlarmInterval(int newIntervalTime)
        {
            if (!HasSmartSensor)
            {
                mAlarmInterval = newIntervalTime;
                UpdateAutomationFeederAlarm(true);
            }
        }

        /// <summary>
        /// Forces an hourly alarm and turns the station on; called when a sensor install completes.
        /// </summary>
        public void SetSmartSensorAlarm()
        {
            mAlarmInterval = 1;
            UpdateAutomationFeederAlarm(true);
        }

        /// <summary>
        /// Read by the eat interaction's score to tell whether the last feeding is recent.
        /// </summary>
        public DateAndTime StartFeedingTime
        {
            get
            {
                return mStartFeedingTime;
            }
        }

        /// <summary>
        /// Player refill of the hopper: routes to the station, charges the fill cost and plays the
        /// refill animation.
        /// </summary>
        private sealed class Fill : Interaction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                bool result = false;

                // A routing failure or a slot already in use ends the interaction before anything
                // is charged.
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                // Test ran when the interaction was queued; fullness and funds are checked again
                // because either can change before it runs.
                if (Target.IsFeederFull)
                {
                    return false;
                }

                int amount = kCostToFillFeeder;

                if (amount > Actor.FamilyFunds)
                {
                    return false;
                }

                // Payment happens only after every check that can fail, so a refused fill costs
                // nothing.
                Actor.ModifyFunds(-amount);

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                AnimateSim("Refill");

                // Adds the full amount and relies on the clamp, so any partial hopper ends at
                // kMaxFeederUnits.
                Target.UpdateFeederUnits(kMaxFeederUnits);

                AnimateSim("Exit");
                result = true;
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, Fill>
            {
                /// <summary>
                /// Hidden when the hopper is Full or the station is broken; when only funds are
                /// short, it is greyed out with the cannot-afford tooltip instead.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (target.IsFeederFull)
                    {
                        return false;
                    }

                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    int amount = kCostToFillFeeder;
                    if (amount > a.FamilyFunds)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(
                            "Ui/Feedback/BuildBuy/Errors:CantAfford"));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Passes the cost as a format parameter so the menu entry shows the price.
                /// </summary>
                protected override string GetInteractionName(Sim actor, PetFeedingStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "FillPetFeedingStation", PetFeedingStation.kCostToFillFeeder);
                }
            }
        }

        /// <summary>
        /// Toggles the refill alarm; the menu offers only the direction opposite to the current
        /// state.
        /// </summary>
        private sealed class OnOff : Interaction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                // The definition records which way this entry was meant to switch; if the station
                // is already in that state by the time it runs, nothing is done.
                OnOff.Definition oonDef = InteractionDefinition as OnOff.Definition;

                if (oonDef != null)
                {
                    if (oonDef.DesiredToTurnOn == Target.IsOn)
                    {
                        return false;
                    }
                }

                bool result = false;

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                AnimateSim("TurnOn");
                // Passing the negation of IsOn toggles the alarm either way.
                Target.UpdateAutomationFeederAlarm(!Target.IsOn);
                if (Target.IsOn) // want to see the NOW changes
                {
                    // Runs one tick immediately after turning on, so a non-Full bowl is refilled,
                    // or an armed station breaks, without waiting a full interval.
                    Target.AutoFeedAlarmCallback();
                }
                AnimateSim("Exit");
                result = true;
                EndCommodityUpdates(result);
                StandardExit();

                // Checked after the exit so a station that broke during the immediate tick draws a
                // reaction from the actor.
                if (Target.Repairable.Broken)
                {
                    Actor.PlayReaction(ReactionTypes.UIOh, ReactionSpeed.ImmediateWithoutOverlay);
                }

                return result;
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, OnOff>
            {
                /// <summary>
                /// Direction this menu entry switches toward; the parameterless singleton leaves it
                /// false.
                /// </summary>
                public bool DesiredToTurnOn;

                public Definition() { }

                public Definition(bool toTurnOn)
                {
                    DesiredToTurnOn = toTurnOn;
                }

                /// <summary>
                /// Besides the broken and already-in-state checks, it refuses while the hopper has
                /// zero units, in both directions.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (DesiredToTurnOn == target.IsOn)
                    {
                        return false;
                    }

                    if (target.mFeederUnits == 0)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PetFeedingStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, DesiredToTurnOn ? "On" : "Off");
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PetFeedingStation target, 
                    List<InteractionObjectPair> results)
                {
                    // Builds a fresh definition each time the menu is built, set to the opposite
                    // of the current state, so a single entry labelled On or Off appears.
                    OnOff.Definition onoffDef = new OnOff.Definition(!target.IsOn);
                    results.Add(new InteractionObjectPair(onoffDef, target));
                }
            }
        }

        /// <summary>
        /// Immediate menu choice of the refill interval, with no routing or animation.
        /// </summary>
        private sealed class SetFeederTimer : ImmediateInteraction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                SetFeederTimer.Definition oonDef = InteractionDefinition as SetFeederTimer.Definition;
                if (oonDef != null)
                {
                    // Applying the interval restarts the alarm from now.
                    Target.SetAlarmInterval(oonDef.IntervalTime);
                }
                return true;
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, PetFeedingStation, SetFeederTimer>
            {
                /// <summary>
                /// Hours this entry sets; zero on the singleton.
                /// </summary>
                public int IntervalTime;

                public Definition() { }

                public Definition(int interval)
                {
                    IntervalTime = interval;
                }

                /// <summary>
                /// Offered only while the station is not broken, has no completed sensor and is on.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (target.HasSmartSensor)
                    {
                        return false;
                    }

                    return target.IsOn;
                }
                
                /// <summary>
                /// With a sensor only the base entry is added, which the test then hides. Otherwise
                /// one entry is added per tunable interval except the current one; with defaults
                /// and an interval of 6, entries for 4, 8 and 10 appear.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PetFeedingStation target, 
                    List<InteractionObjectPair> results)
                {
                    if (target.HasSmartSensor)
                    {
                        base.AddInteractions(iop, actor, target, results);
                        return;
                    }
                    foreach (int nextIncrement in PetFeedingStation.kTimeIncrementValues)
                    {
                        if (target.CurrentAlarmInterval != nextIncrement)
                        {
                            SetFeederTimer.Definition timerDef = new SetFeederTimer.Definition(nextIncrement);
                            results.Add(new InteractionObjectPair(timerDef, target));
                        }
                    }
                }

                protected override string GetInteractionName(Sim actor, PetFeedingStation target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "SetFeederTimer", this.IntervalTime);
                }

                /// <summary>
                /// All interval entries share one submenu path, built once from the localized path
                /// name when the class is initialized.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return kInteractionPath;
                }

                static string[] kInteractionPath = new[] {
				    LocalizeString(false, "SetFeederTimerPath"),
			    };
            }
        }

        /// <summary>
        /// Timed sabotage; a successful run arms the station so the next alarm tick that finds the
        /// bowl not Full breaks it.
        /// </summary>
        private sealed class Sabotage : Interaction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Sets one timed stage of kTimeSabotageTakes minutes as the only stage and the active
            /// one.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stage = new TimedStage(this.GetInteractionName(), kTimeSabotageTakes, false, true, true);
                Stages = new List<Stage>(new Stage[] {
					stage,
				});
                ActiveStage = stage;
            }

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                RepairableComponent repairableComponent = Target.Repairable;
                if (repairableComponent.Broken == true)
                {
                    return false;
                }

                // A station already armed is not sabotaged a second time.
                if (Target.mSabotageSet)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                BeginCommodityUpdates();

                StartStages();

                AnimateSim("WorkOnStation");
                // Only a loop that ends successfully arms the station; otherwise a failure notice
                // is shown and the flag stays clear.
                bool result = DoLoop(ExitReason.Default);
                EndCommodityUpdates(result);

                if (result)
                {
                    Target.mSabotageSet = true;
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SabotageSuccessTNS", new object[] { Actor }),
                        StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(
                        Actor.IsFemale, "Gameplay/Objects/Electronics/TV/SabotageTV:SabotageFail", new object[0]), 
                        StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }
                AnimateSim("Exit");
                StandardExit();
                return result;
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, Sabotage>
            {
                /// <summary>
                /// Hidden on unbreakable, broken or already armed stations.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    UpgradableComponent uc = target.Upgradable;
                    if (uc.Unbreakable)
                    {
                        return false;
                    }

                    if (target.Repairable.Broken)
                    {
                        return false;
                    }

                    if (target.mSabotageSet)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Installs the smart sensor as a timed job whose progress is kept on the station.
        /// </summary>
        private sealed class AddSmartSensor : Interaction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public override string GetInteractionName()
            {
                return Localization.LocalizeString("Store/Objects/PetFeedingStation/AddSmartSensor:InteractionName");
            }

            /// <summary>
            /// When a tracker exists from an earlier attempt, the stages are configured from it;
            /// otherwise a fresh timed stage of the same length is built.
            /// </summary>
            public override void ConfigureInteraction()
            {
                if (Target.SmartSensorProgress != null)
                {
                    Target.SmartSensorProgress.ConfigureStages(this, kTimeAddSmartSensorTakes);
                }
                else
                {
                    TimedStage stage = new TimedStage(this.GetInteractionName(), kTimeAddSmartSensorTakes, false, true, true);
                    Stages = new List<Stage>(new Stage[]
                    {
                        stage,
                    });
                }
            }

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                RepairableComponent repairableComponent = Target.Repairable;
                if (repairableComponent.Broken == true)
                {
                    return false;
                }

                if (Target.HasSmartSensor)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                BeginCommodityUpdates();
                // The tracker lives on the station, not on this interaction, so an interrupted
                // attempt leaves its progress for the next one.
                if (Target.SmartSensorProgress == null)
                {
                    Target.SmartSensorProgress = new ProgressTracker();
                }
                ProgressTracker progTrack = Target.SmartSensorProgress;
                progTrack.Start(this, kTimeAddSmartSensorTakes, ProgressMeter.GlowType.Positive);

                AnimateSim("WorkOnStation");
                bool result = DoLoop(ExitReason.Default);
                EndCommodityUpdates(result);

                // Completion is read from the tracker rather than from the loop result, while the
                // return value still reports the loop.
                progTrack.Stop(Actor);
                if (progTrack.IsComplete())
                {
                    // A completed sensor switches the alarm to hourly and turns the station on.
                    Target.SetSmartSensorAlarm();
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "AddSmartSensorSuccessTNS", new object[] { Actor }),
                        StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                }
                AnimateSim("Exit");
                StandardExit();
                return result;
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, AddSmartSensor>
            {
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Repairable.Broken)
                    {
                        return false;
                    }
                    if (target.HasSmartSensor)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Shows the completion percent in the menu once a partial attempt exists; with no
                /// tracker or at zero percent the default name is used.
                /// </summary>
                protected override string GetInteractionName(Sim actor, PetFeedingStation target, InteractionObjectPair iop)
                {
                    if (target.SmartSensorProgress != null)
                    {
                        int percent = target.SmartSensorProgress.PercentComplete();
                        if (percent != 0)
                        {
                            return LocalizeString(actor.IsFemale, "AddSmartSensorCompletePercent", percent);
                        }
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
            }
        }

        /// <summary>
        /// Repairs a broken station through the repairable component; a repair that does not start
        /// shocks the actor instead.
        /// </summary>
        private sealed class Repair : Interaction<Sim, PetFeedingStation>, IOutfitChangeInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region IOutfitChangeInteraction implementation
            /// <summary>
            /// Outfit helper owned by this interaction; the setter disposes the previous helper
            /// whenever a different one replaces it.
            /// </summary>
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return mSwitchOutfitHelper;
                }
                set
                {
                    if (mSwitchOutfitHelper == value)
                    {
                        return;
                    }
                    if (mSwitchOutfitHelper != null)
                    {
                        mSwitchOutfitHelper.Dispose();
                    }
                    mSwitchOutfitHelper = value;
                }
            }
            #endregion

            /// <summary>
            /// Stage setup is handed to the repairable component.
            /// </summary>
            public override void ConfigureInteraction()
            {
                Target.Repairable.ConfigureStages(this);
            }

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                RepairableComponent repairableComponent = Target.Repairable;
                if (!repairableComponent.Broken)
                {
                    return false;
                }

                bool result = false;

                StandardEntry();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                BeginCommodityUpdates();
                AnimateSim("WorkOnStation");

                // StartRepair decides whether the repair proceeds; only then does the loop run and
                // the repair stop, and only then can the interaction return true.
                bool completeRepair = repairableComponent.StartRepair(this);
                
                if (completeRepair)
                {
                    result = DoLoop(ExitReason.Default);
                    repairableComponent.StopRepair(Actor);
                }
                else
                {
                    // Failed start: robots play the electrocute animation and get the Electrocuted
                    // buff, sims with the fear of electricity buff or trait die, and everyone else
                    // is singed; each case is then reported to the fire manager.
                    if (Actor.SimDescription.IsRobot)
                    {
                        AnimateSim("Electrocute");
                        Actor.BuffManager.AddElement(BuffNames.Electrocuted, Origin.FromObject);
                    }
                    else if ((Actor.BuffManager.HasElement(BuffNames.FearOfElectricity) ||
                        (Actor.TraitManager.HasElement(TraitNames.FearofElectricity))))
                    {
                        Actor.Kill(SimDescription.DeathType.Electrocuted);
                    }
                    else
                    {
                        BuffSinged.SingeViaInteraction(this, Origin.FromElectricity);
                        AnimateSim("Electrocute");
                    }
                    FireManager.SimShockedBy(Actor, Target);
                }
                EndCommodityUpdates(result);

                AnimateSim("Exit");
                StandardExit();

                return result;
            }

            /// <summary>
            /// Setting the property to null disposes any outfit helper before base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                SwitchOutfitHelper = null;
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, Repair>
            {
                /// <summary>
                /// Offered only while the station is broken.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.Repairable.Broken)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Unbreakable upgrade built on the shared repairable upgrade interaction.
        /// </summary>
        private sealed class UpgradeMakeUnbreakable : RepairableComponent.UpgradeUnbreakable<PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public override string GetInteractionName()
            {
                return Target.Upgradable.GetInteractionQueueName(Upgrade.eMakeUnbreakable);
            }

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }
                
                UpgradableComponent uc = Target.Upgradable;
                if (uc.Unbreakable)
                {
                    //can't upgrade to unbreakable once it IS unbreakable
                    return false;
                }

                StandardEntry();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");

                AnimateSim("WorkOnStation");
                // The upgrade starts before the loop and is stopped after the exit animation;
                // StopUpgrade returns the outcome.
                uc.StartUpgrade(Upgrade.eMakeUnbreakable, this, UpgradeTuning);
                BeginCommodityUpdates();
                bool result = DoLoop(ExitReason.Default);
                EndCommodityUpdates(result);

                AnimateSim("Exit");
                UpgradeResult upgradeResult = uc.StopUpgrade(this, UpgradeTuning);

                // A failed upgrade breaks the station with this actor passed in, success plays a
                // reaction, and any other result does nothing more.
                if (upgradeResult == UpgradeResult.eFail)
                {
                    Target.Repairable.BreakObject(Actor, true);
                }
                else if (upgradeResult == UpgradeResult.eSuccess)
                {
                    Actor.PlayReaction(ReactionTypes.Grooming, Target, ReactionSpeed.ImmediateWithoutOverlay);
                }
                StandardExit();

                return result;
            }

            private sealed class Definition : RepairableComponent.UpgradeUnbreakable<PetFeedingStation>.Definition<UpgradeMakeUnbreakable>
            {
                protected override string GetInteractionName(Sim a, PetFeedingStation target, InteractionObjectPair interaction)
                {
                    return target.Upgradable.GetInteractionName(Upgrade.eMakeUnbreakable);
                }
            }
        }

        /// <summary>
        /// Tinkering runs the shared tinker loop callback at the handiness dice-roll interval,
        /// between StartTinkering and StopTinkering.
        /// </summary>
        public class Tinker : UpgradableComponent.TinkerBaseInteraction<PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_1) == false)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("PetFeedStation_store", "Enter", "x", "petFeedingstation");
                AnimateSim("WorkOnStation");
                StartTinkering(Actor);
                BeginCommodityUpdates();
                bool result = DoLoop(ExitReason.Default, 
                    TinkerLoopCallback, mCurrentStateMachine, Handiness.kMinutesPerTinkerDiceRoll);
                EndCommodityUpdates(result);
                AnimateSim("Exit");
                StopTinkering();
                StandardExit();
                return result;
            }

            private sealed class Definition : UpgradableComponent.TinkerBaseInteraction<PetFeedingStation>.Definition<Tinker>
            {
            }
        }

        /// <summary>
        /// A pet eating from the bowl; it is offered whenever the bowl has food and scored higher
        /// soon after a feeding.
        /// </summary>
        public sealed class EatFood : Interaction<Sim, PetFeedingStation>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Facing direction for each routing slot position; the index comes from
            /// RouteToSlotList and applies to both slot lists.
            /// </summary>
            public static CardinalDirections[] kRoutingDirection = new CardinalDirections[]
            {
                CardinalDirections.North,
                CardinalDirections.East,
                CardinalDirections.East,
                CardinalDirections.South
            };
            /// <summary>
            /// Loop state names; the chosen one is kept in mLoopStateName and compared by the sound
            /// handler.
            /// </summary>
            private const string kNormalEatLoopName = "Normal Eat";
            private const string kAggressiveEatLoopName = "Aggresive";
            private const string kSloppyEatLoopName = "Sloppy";
            private const string kPlayfulEatLoopName = "Playful";
            private const string kLazyEatLoopName = "Lazy";

            private string mLoopStateName;

            /// <summary>
            /// Routes to a free slot, picks an eating loop and loops until a callback raises an
            /// exit reason.
            /// </summary>
            protected override bool Run()
            {
                bool isSloppyEater = Actor.HasTrait(TraitNames.HighMetabolism);
                // Runs when hunger is below kHungryLevelToRun, or when the actor has
                // HighMetabolism without LowMetabolism.
                if ((Actor.Motives.GetValue(CommodityKind.AnimalHunger) < kHungryLevelToRun) 
                    || (isSloppyEater && !Actor.HasTrait(TraitNames.LowMetabolism)))
                {
                    this.RequestWalkStyle(Sim.WalkStyle.Run);
                }
                Slot[] routingSlot = Target.GetRoutingSlotForActor(Actor);
                int index;
                // The run request is dropped right after routing, whether or not routing
                // succeeded.
                bool rr = Actor.RouteToSlotList(Target, routingSlot, out index);
                this.UnrequestWalkStyle(Sim.WalkStyle.Run);
                if (!rr)
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("petBowl", "Enter", "x", "foodBowl");
                // The index of the reached slot selects the facing direction parameter.
                mCurrentStateMachine.SetParameter("direction", kRoutingDirection[index]);
                // Sound handlers are added before AnimateSim starts the chosen loop.
                AddEventHandlers();
                BeginCommodityUpdates();
                mLoopStateName = kNormalEatLoopName;
                List<string> eatingStyles = GetEatingStylesForSim(Actor);
                if (eatingStyles.Count > 0)
                {
                    // One style is picked at random among all that apply.
                    mLoopStateName = RandomUtil.GetRandomStringFromList(eatingStyles.ToArray());
                }
                AnimateSim(mLoopStateName);
                // Residential and park lots use a callback that never takes bowl units; other
                // venues use one that takes one unit per call.
                switch (Actor.LotCurrent.GetMetaAutonomyVenueType())
                {
                    case MetaAutonomyVenueType.Residential:
                    case MetaAutonomyVenueType.Park:
                        rr = DoLoop(ExitReason.Default, ParkLoopCallback, null);
                        break;
                    default:
                        rr = DoLoop(ExitReason.Default, LoopCallback, null);
                        break;
                }
                AnimateSim("Exit");
                
                // The event is sent for HighMetabolism actors whatever the loop result.
                if( Actor.HasTrait( TraitNames.HighMetabolism ))
                {
                    EventTracker.SendEvent( EventTypeId.kAteGreatDog, Actor );
                }
                EndCommodityUpdates(rr);
                StandardExit();
                return rr;
            }

            /// <summary>
            /// Spends one bowl unit per call and stops eating when the bowl is empty or hunger is
            /// maxed. With defaults, a full bowl of 10 ends the loop on the tenth call unless
            /// hunger maxes first.
            /// </summary>
            private void LoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                Target.UpdateBowlUnits(-1);

                if (!Target.HasFood)
                {
                    Actor.AddExitReason(ExitReason.EnvironmentBad);
                }

                if (Actor.Motives.IsMax(CommodityKind.AnimalHunger))
                {
                    Actor.AddExitReason(ExitReason.EnvironmentBad);
                }
            }

            /// <summary>
            /// Ends only on maxed hunger; bowl units are left untouched.
            /// </summary>
            private void ParkLoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (Actor.Motives.IsMax(CommodityKind.AnimalHunger))
                {
                    Actor.AddExitReason(ExitReason.EnvironmentBad);
                }
            }

            /// <summary>
            /// Registers the same handler for events 1001 through 1011; the bound 1012 is
            /// exclusive, giving eleven ids.
            /// </summary>
            private void AddEventHandlers()
            {
                for (uint evt = 1001u; evt < 1012u; evt++)
                {
                    base.AddPersistentScriptEventHandler(evt, new SacsEventHandler(AnimationToScriptEventDelegate));
                }
            }

            /// <summary>
            /// Maps each animation event to a sound played on the station. For 1001 and 1002 the
            /// aggressive loop picks a cat or dog variant and other loops a fixed one; 1003 to 1006
            /// depend only on species; 1007 depends on whether the loop is playful; 1008 to 1011
            /// each use one sound.
            /// </summary>
            private void AnimationToScriptEventDelegate(StateMachineClient sender, IEvent evt)
            {
                string text = "";
                switch (evt.EventId)
                {
                    case 1001:
                        if (mLoopStateName.Equals(kAggressiveEatLoopName))
                        {
                            if (Actor.IsCat)
                            {
                                text = "petbowl_dry_agg_lpa_cat";
                            }
                            else
                            {
                                text = "petbowl_dry_agg_lpa";
                            }
                        }
                        else
                        {
                            text = "petbowl_dry_norm_lpa_kitten";
                        }
                        break;
                    case 1002:
                        if (mLoopStateName.Equals(kAggressiveEatLoopName))
                        {
                            if (Actor.IsCat)
                            {
                                text = "petbowl_dry_agg_lpb_cat";
                            }
                            else
                            {
                                text = "petbowl_dry_agg_lpb";
                            }
                        }
                        else
                        {
                            text = "petbowl_dry_norm_lpb_kitten";
                        }
                        break;
                    case 1003:
                        if (Actor.IsCat)
                        {
                            text = "petbowl_dry_norm_lpa_cat";
                        }
                        else
                        {
                            text = "petbowl_dry_lazy_lpb";
                        }
                        break;
                    case 1004:
                        if (Actor.IsCat)
                        {
                            text = "petbowl_dry_norm_lpb_cat";
                        }
                        else
                        {
                            text = "petbowl_dry_norm_lpa";
                        }
                        break;
                    case 1005:
                        if (Actor.IsCat)
                        {
                            text = "petbowl_dry_sloppy_lpa_cat";
                        }
                        else
                        {
                            text = "petbowl_dry_norm_lpb";
                        }
                        break;
                    case 1006:
                        if (Actor.IsCat)
                        {
                            text = "petbowl_dry_sloppy_lpb_cat";
                        }
                        else
                        {
                            text = "petbowl_dry_sloppy_lpa";
                        }
                        break;
                    case 1007:
                        if (mLoopStateName.Equals(kPlayfulEatLoopName))
                        {
                            text = "petbowl_dry_play_lpa_cat";
                        }
                        else
                        {
                            text = "petbowl_dry_sloppy_lpb";
                        }
                        break;
                    case 1008:
                        text = "petbowl_dry_start";
                        break;
                    case 1009:
                        text = "petbowl_dry_sloppy_lpb_small";
                        break;
                    case 1010:
                        text = "petbowl_dry_norm_lpa_puppy";
                        break;
                    case 1011:
                        text = "petbowl_wet_norm_lpb_puppy";
                        break;
                }

                Audio.StartObjectSound((Target as GameObject).ObjectId, text, false);
            }

            /// <summary>
            /// Only teen-or-older pets get trait styles: dogs get Lazy when elder or with a lazy
            /// trait, cats get Playful with a playful trait, and any species can add Aggressive and
            /// Sloppy. If nothing matched, Normal is returned alone, so the list is never empty.
            /// With default tunables, an adult dog with Vampire and HighMetabolism gets Aggressive
            /// and Sloppy.
            /// </summary>
            public List<string> GetEatingStylesForSim(Sim actor)
            {
                List<string> eatingStyles = new List<string>();
                SimDescription simDesc = actor.SimDescription;
                if (simDesc.TeenOrAbove)
                {
                    TraitManager actorTraitManager = actor.TraitManager;
                    if (simDesc.IsADogSpecies)
                    {
                        if (simDesc.Elder || actorTraitManager.HasAnyElement(kLazyEatingTraits))
                        {
                            eatingStyles.Add(kLazyEatLoopName);
                        }
                    }
                    if (simDesc.IsCat && actorTraitManager.HasAnyElement(kPlayfulEatingTraits))
                    {
                        eatingStyles.Add(kPlayfulEatLoopName);
                    }
                    if (actorTraitManager.HasAnyElement(kAggressiveEatingTraits))
                    {
                        eatingStyles.Add(kAggressiveEatLoopName);
                    }
                    if (actorTraitManager.HasAnyElement(kSloppyEatingTraits))
                    {
                        eatingStyles.Add(kSloppyEatLoopName);
                    }
                }
                if (eatingStyles.Count == 0)
                {
                    eatingStyles.Add(kNormalEatLoopName);
                }
                return eatingStyles;
            }

            private sealed class Definition : InteractionDefinition<Sim, PetFeedingStation, EatFood>, IOverridesCalculateScore
            {
                /// <summary>
                /// Offered whenever the bowl holds at least one unit.
                /// </summary>
                protected override bool Test(Sim a, PetFeedingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.HasFood;
                }

                /// <summary>
                /// Scales the default autonomy score. While the bowl has food and fewer than
                /// kMinutesForHigherFeeding minutes have passed since the last feeding time, the
                /// score is multiplied by kMultiplierToEat. With defaults, 100 minutes after a
                /// feeding a base score of 5 becomes 10; after 400 minutes it stays 5.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy autonomy)
                {
                    float modifier = 1f;
                    PetFeedingStation obj = interactionObjectPair.Target as PetFeedingStation;

                    if (obj == null)
                    {
                        modifier = 0f;
                    }
                    if (obj.HasFood)
                    {
                        if (SimClock.ElapsedTime(TimeUnit.Minutes, obj.StartFeedingTime) < PetFeedingStation.kMinutesForHigherFeeding)
                        {
                            modifier = PetFeedingStation.kMultiplierToEat;
                        }
                    }

                    return (autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * modifier);
                }
            }
        }
    }
}
