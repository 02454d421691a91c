/*
 * Tests the garden station's plant care: watering, talking to plants, identifying seeds, the
 * composter and its timed alarms, each acting on plants placed near it. Every test uses one sim,
 * 1000 in funds and seed 1, and any plant is placed before the station is created. Outcomes are
 * read from plant fields, from the actor's skills and from trace lines that carry the station's
 * key.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class GardenStationTests : HostTest
    {
        private const string Key = "Store/Objects/GardenStation:";

        [Fact]
        public void WateringFillsTheNearbyPlants()
        {
            Host host = new Host(1, 1000, 1);
            Plant plant = (Plant)host.Place("Plant");
            GameObject station = host.Create("GardenStation");
            Assert.True(host.Run(station, "WaterPlants"));
            // A nearby plant's water level is filled to the full 100.
            Assert.Equal(100f, plant.WaterLevel);
        }

        [Fact]
        public void WateringNeedsAPlantNearby()
        {
            Host host = new Host(1, 1000, 1);
            GameObject station = host.Create("GardenStation");
            // With no plant placed, watering is refused with NoNearbyPlants.
            Assert.False(host.Run(station, "WaterPlants"));
            Assert.True(Has(host, "(" + Key + "NoNearbyPlants (Ada Lane))"));
        }

        [Fact]
        public void TalkingToPlantsTeachesGardening()
        {
            Host host = new Host(1, 1000, 1);
            host.Place("Plant");
            GameObject station = host.Create("GardenStation");
            Assert.True(host.Run(station, "TalkToPlants"));
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.Gardening));
            // Talking adds the Gardening skill and raises the motivational-device event.
            Assert.True(Has(host, "event: kUsedMotivationalDevice (Ada Lane)"));
        }

        [Theory]
        [InlineData(0, "IdentifyFailed")]
        [InlineData(10, "IdentifySuccess")]
        public void SeedsAreIdentifiedByGardeningLevel(int level, string notice)
        {
            Host host = new Host(1, 1000, 1);
            // Gardening level 0 fails and level 10 succeeds; only success exposes the seed's
            // plantable type.
            Skill gardening = host.Actor.SkillManager.AddElement(SkillNames.Gardening);
            gardening.SkillLevel = level;
            // The carried seed is the one IdentifySeeds examines.
            PlantableNonIngredient seed = (PlantableNonIngredient)host.Carry("PlantableNonIngredient");
            GameObject station = host.Create("GardenStation");
            Assert.True(host.Run(station, "IdentifySeeds"));
            Assert.True(Has(host, Key + notice));
            Assert.Equal(level == 10, seed.Plantable.PlayerKnowledgeOfPlantableType == PlayerDisclosure.Exposed);
        }

        [Fact]
        public void TheComposterIsShown()
        {
            Host host = new Host(1, 1000, 1);
            GameObject station = host.Create("GardenStation");
            Assert.True(host.Run(station, "OpenCompomposter"));
            Assert.True(Has(host, "inventory shown: GardenStation"));
        }

        [Fact]
        public void ThreeSunsFertilizeAndGrowThePlants()
        {
            Host host = new Host(1, 1000, 1);
            Plant plant = (Plant)host.Place("Plant");
            // Weeds are set so that the composter can be shown to clear them.
            plant.HasWeeds = true;
            GameObject station = host.Create("GardenStation");
            host.PutInto(station, "PvZSun");
            host.PutInto(station, "PvZSun");
            // Two suns are not enough; a third lets the composter run, and all three are used up,
            // which leaves the inventory empty.
            Assert.False(host.Run(station, "UseComposter"));
            host.PutInto(station, "PvZSun");
            Assert.True(host.Run(station, "UseComposter"));
            Assert.True(Has(host, "Plant fertilized: 200 for 4 days"));
            // Fertilizing also grows the plant from Planted to Sprout and removes its weeds.
            Assert.Equal(PlantGrowthState.Sprout, plant.GrowthState);
            Assert.False(plant.HasWeeds);
            Assert.True(station.Inventory.IsEmpty);
        }

        [Fact]
        public void TheDailyAlarmsWaterAndGrowThePlants()
        {
            Host host = new Host(1, 1000, 1);
            Plant plant = (Plant)host.Place("Plant");
            GameObject station = host.Create("GardenStation");
            // 421 minutes gets past the watering alarm only: water is full, but the plant is still
            // Planted. Another 420 minutes and the plant reaches Sprout.
            host.Wait(station, 7 * 60 + 1);
            Assert.Equal(100f, plant.WaterLevel);
            Assert.Equal(PlantGrowthState.Planted, plant.GrowthState);
            host.Wait(station, 7 * 60);
            Assert.Equal(PlantGrowthState.Sprout, plant.GrowthState);
        }
    }
}
