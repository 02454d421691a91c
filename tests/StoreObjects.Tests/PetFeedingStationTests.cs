/*
 * Tests the pet feeding station's cost, hopper, bowl, timer, sabotage, sensor and upgrade paths.
 * The Station helper sets a community venue, adds a dog, fills the station and switches it on.
 * Tests then advance time with Wait and look for field changes in the trace, clearing it first
 * wherever the bowl change from Fill would otherwise already match. Eating empties the bowl, and
 * refills draw from the hopper units that Fill loaded.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PetFeedingStationTests : HostTest
    {
        private const string Key = "Store/Objects/PetFeedingStation:";


        /// <summary>A station on a community lot, filled and switched on, with a dog in the household.</summary>
        private static GameObject Station(Host host, out Sim dog)
        {
            // The venue must be set before the station is created. The refusal test shows that a
            // station created without it already counts as full and refuses Fill.
            host.Lot.VenueType = MetaAutonomyVenueType.Community;
            dog = host.AddSim(CASAgeGenderFlags.Dog);
            GameObject station = host.Create("PetFeedingStation");
            Assert.True(host.Run(station, "Fill"));
            Assert.True(host.Run(station, "OnOff"));
            return station;
        }

        [Fact]
        public void FillChargesItsCostAndFillsTheHopper()
        {
            Host host = new Host(2, 1000, 0);
            Sim dog;
            Station(host, out dog);
            // Fill costs 100, taking household funds from 1000 to 900, and loads 10 units into
            // both the hopper and the bowl.
            Assert.True(Has(host, "funds: -100 (now 900)"));
            Assert.True(Has(host, "changed: PetFeedingStation.mFeederUnits 0 -> 10"));
            Assert.True(Has(host, "changed: PetFeedingStation.mBowlUnits 0 -> 10"));
        }

        [Fact]
        public void FillIsRefusedWhenTheHopperIsFullOrFundsAreShort()
        {
            // Funds of 99 are one short of the 100 that Fill costs.
            Host host = new Host(2, 99, 0);
            GameObject full = host.Create("PetFeedingStation");
            // Created before the venue change, this station counts as full, so Fill is refused.
            Assert.False(host.Run(full, "Fill"));
            host.Lot.VenueType = MetaAutonomyVenueType.Community;
            GameObject empty = host.Create("PetFeedingStation");
            Assert.False(host.Run(empty, "Fill"));
            Assert.True(Has(host, "(Ui/Feedback/BuildBuy/Errors:CantAfford)"));
            // The refused fill charges nothing, so funds stay at 99.
            Assert.Equal(99, host.Household.FamilyFunds);
        }

        [Fact]
        public void EatFoodEmptiesTheBowlAndTheTimerRefillsItAtTheSetTime()
        {
            Host host = new Host(2, 1000, 0);
            Sim dog;
            GameObject station = Station(host, out dog);
            Assert.True(host.Run(station, "SetFeederTimer:(4)"));
            Assert.True(host.Run(station, "EatFood", dog));
            Assert.True(Has(host, "changed: PetFeedingStation.mBowlUnits 10 -> 0"));
            Assert.False(host.Run(station, "EatFood", dog));
            // Clearing the trace drops the 0 -> 10 bowl change logged by Fill, so only a refill
            // during the waits can match.
            host.Trace.Clear();
            // After 200 minutes the set refill time has not yet come. Another 60 minutes, 260 in
            // all, reach it.
            host.Wait(station, 200);
            Assert.False(Has(host, "mBowlUnits 0 -> 10"));
            host.Wait(station, 60);
            Assert.True(Has(host, "changed: PetFeedingStation.mBowlUnits 0 -> 10"));
            // The refill takes one unit from the hopper, 9 -> 8.
            Assert.True(Has(host, "changed: PetFeedingStation.mFeederUnits 9 -> 8"));
        }

        [Fact]
        public void SabotageBreaksTheFeederAtItsNextFeedingAndRepairFixesIt()
        {
            Host host = new Host(2, 1000, 0);
            Sim dog;
            GameObject station = Station(host, out dog);
            host.Run(station, "EatFood", dog);
            // A second sabotage is refused. The station is not broken right away, only once 360
            // minutes have passed.
            Assert.True(host.Run(station, "Sabotage"));
            Assert.False(host.Run(station, "Sabotage"));
            Assert.False(station.Repairable.Broken);
            host.Wait(station, 360);
            Assert.True(station.Repairable.Broken);
            // A broken station cannot be switched on or off until it is repaired.
            Assert.False(host.Run(station, "OnOff"));
            Assert.True(host.Run(station, "Repair"));
            Assert.False(station.Repairable.Broken);
        }

        [Fact]
        public void ASmartSensorFeedsAHungryPetAndTakesOverTheTimer()
        {
            Host host = new Host(2, 1000, 0);
            Sim dog;
            GameObject station = Station(host, out dog);
            host.Run(station, "EatFood", dog);
            Assert.True(host.Run(station, "AddSmartSensor"));
            Assert.True(Has(host, "notification: " + Key + "AddSmartSensorSuccessTNS"));
            // The sensor shortens the alarm interval from 6 to 1 and replaces the timer, so
            // SetFeederTimer and a second sensor are both refused.
            Assert.True(Has(host, "changed: PetFeedingStation.mAlarmInterval 6 -> 1"));
            Assert.False(host.Run(station, "SetFeederTimer"));
            Assert.False(host.Run(station, "AddSmartSensor"));
            host.Trace.Clear();
            // While the dog is not hungry, 400 minutes pass without a refill. Only after its
            // hunger is set to -50 does a refill follow within 60 minutes.
            host.Wait(station, 400);
            Assert.False(Has(host, "mBowlUnits 0 -> 10"));
            dog.Motives.SetValue(CommodityKind.AnimalHunger, -50f);
            host.Wait(station, 60);
            Assert.True(Has(host, "changed: PetFeedingStation.mBowlUnits 0 -> 10"));
        }

        [Fact]
        public void AnUnbreakableFeederCannotBeSabotaged()
        {
            Host host = new Host(2, 1000, 0);
            GameObject station = host.Create("PetFeedingStation");
            // Running the upgrade on a fresh, unfilled station is enough for sabotage to be
            // refused.
            Assert.True(host.Run(station, "UpgradeMakeUnbreakable"));
            Assert.False(host.Run(station, "Sabotage"));
        }

        [Fact]
        public void TinkeringGivesHandinessPoints()
        {
            Host host = new Host(2, 1000, 0);
            GameObject station = host.Create("PetFeedingStation");
            host.Run(station, "Tinker");
            // Handiness points above zero show that tinkering added skill.
            Assert.True(host.Actor.SkillManager.GetElement(SkillNames.Handiness).SkillPoints > 0);
        }
    }
}
