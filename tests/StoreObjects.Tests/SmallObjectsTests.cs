/*
 * Checks decor and small store objects on a fresh Host. Creating an object records its placement
 * effects, such as the fountain's effect and sound, the Prius bill reduction and the soils' crops.
 * ViewObjects, ChewOn and the cake's cooking state are then checked through HostTest.Has and the
 * objects' own properties. Each test starts from two sims with 1000 in funds, or from one sim plus
 * an added pet.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SmallObjectsTests : HostTest
    {
        [Fact]
        public void TheItalianFountainRunsItsEffectAndIsViewedFromThreeToFourMetres()
        {
            Host host = new Host(2, 1000, 0);
            GameObject fountain = host.Create("FountainItalianVenue_DOT07");
            Assert.True(Has(host, "runs effect store_fountainItalian_DOT07 and sound fountain_run_lp"));
            Assert.True(host.Run(fountain, "ViewObjects"));
            // The trace must record the viewing distance as 3 to 4 metres.
            Assert.True(Has(host, "Ada Lane views FountainItalianVenue_DOT07 from 3 to 4 m"));
        }

        [Fact]
        public void APriusTakesFivePercentOffTheBillsOnceAndShowsTheSavingsToAViewer()
        {
            Host host = new Host(2, 1000, 0);
            GameObject car = host.Create("PriusC");
            // A second Prius is created, yet the reduction stays 0.05 rather than 0.10, so the
            // discount does not stack.
            host.Create("PriusC");
            Assert.Equal(0.05f, host.BillReduction());
            Assert.True(Has(host, "notification: Store/Objects/CarPriusC:TnsPlacementText (0.05)"));
            Assert.True(host.Run(car, "ViewObjects"));
            // The viewer's savings notification shows 0 here.
            Assert.True(Has(host, "notification: Store/Objects/CarPriusC:OnView (0)"));
        }

        [Fact]
        public void AProductSnobCannotStandTheWindChimes()
        {
            Host host = new Host(2, 1000, 0);
            host.Actor.TraitManager.AddElement(TraitNames.LakewoodSimProductSnob);
            GameObject chimes = host.Create("HollywoodRegencyWindChimes");
            Assert.True(host.Run(chimes, "ViewObjects"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.CantStand));
            // The second sim lacks the snob trait, so viewing the same chimes leaves it without
            // CantStand.
            Assert.True(host.Run(chimes, "ViewObjects", host.Household.Sims[1]));
            Assert.False(host.Household.Sims[1].BuffManager.HasElement(BuffNames.CantStand));
        }

        [Fact]
        public void APetCarriesTheHourglassChewToyAsThePetsPack()
        {
            Host host = new Host(1, 1000, 0);
            // One sim plus the added dog, so Sims[1] is the dog that runs ChewOn.
            host.AddSim(CASAgeGenderFlags.Dog);
            GameObject toy = host.Create("ChewToyHourglassTeldenix");
            Assert.True(host.Run(toy, "ChewOn", host.Household.Sims[1]));
            Assert.True(Has(host, "carries ChewToyHourglassTeldenix (EP5)"));
        }

        [Fact]
        public void EachAutoPlantSoilPlantsItsCrop()
        {
            Host host = new Host(2, 1000, 0);
            host.Create("SoilAutoPlantLemon");
            // Each soil, once created, is expected to plant the crop in its own name.
            host.Create("SoilAutoPlantEggPlant");
            Assert.True(Has(host, "SoilAutoPlantLemon plants Lemon"));
            Assert.True(Has(host, "SoilAutoPlantEggPlant plants EggPlant"));
        }

        [Fact]
        public void TheWeddingCakeServesNiceSlicesOfTheStoreRecipeAndSpoils()
        {
            Host host = new Host(2, 1000, 0);
            WeddingCake cake = (WeddingCake)host.Create("WeddingCakeDOT07");
            // A second cake is created to check a fresh instance, and it also comes out at Nice
            // quality.
            WeddingCake second = (WeddingCake)host.Create("WeddingCakeDOT07");
            Assert.Equal("WeddingCakeSliceDOT07", cake.CookingProcess.Recipe.Key);
            Assert.Equal(Sims3.Gameplay.Objects.Quality.Nice, second.CookingProcess.Quality);
            Assert.Equal(WeddingCake.NumFoodPointsForCake, cake.CookingProcess.FoodPoints);
            Assert.True(cake.BeingUsedAsServingContainer);
            // After 1440 minutes, one day, the cake must read as spoiled.
            host.Wait(cake, 1440);
            Assert.True(cake.Spoiled);
        }
    }
}
