/*
 * Tests the SaunaClassic. Bathing in water clears soreness and gives a refreshed buff, and bathing
 * in mud extends the age stage and raises low Fun. Steaming vegetables needs a vegetable in
 * inventory and ends with the meal eaten. Making steam cheers nearby sims, and the waterfall can
 * be toggled. Seated puts a romanced couple on the sauna for the cuddle and woohoo tests, where
 * the seed decides whether a pregnancy follows.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SaunaClassicTests : HostTest
    {
        /// <summary>A sauna with Ada and Ben, a couple, seated on it side by side.</summary>
        private static Host Seated(int seed, out GameObject sauna)
        {
            Host host = new Host(2, 1000, seed);
            // Romance is set before the sauna exists, so the seated cuddle and woohoo items have a
            // couple to act on.
            host.Romance(host.Actor, host.Household.Sims[1]);
            sauna = host.Create("SaunaClassic");
            Assert.True(host.Run(sauna, "Sit"));
            host.RunItem(sauna, "Sit@2");
            return host;
        }

        [Fact]
        public void AnHourInTheWaterTakesSorenessAndRefreshes()
        {
            Host host = new Host(2, 1000, 0);
            host.Actor.BuffManager.AddElement(BuffNames.Sore, Origin.None);
            GameObject sauna = host.Create("SaunaClassic");
            Assert.True(host.Run(sauna, "BatheInWater:Water"));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Sore));
            // The exact nested buff instance type is checked, so the refreshed buff must come from
            // the sauna's own RefreshedStore buff.
            Assert.IsType<SaunaClassic.RefreshedStore.BuffInstanceRefreshedStore>(host.Actor.BuffManager.GetElement(BuffNames.RefreshedStore));
        }

        [Fact]
        public void AnHourInTheMudAddsADayOfAgeAndMirrorsLowFun()
        {
            Host host = new Host(2, 1000, 0);
            // Fun starts at -40 and must be above 0 after the mud bath.
            host.Actor.Motives.SetValue(CommodityKind.Fun, -40f);
            GameObject sauna = host.Create("SaunaClassic");
            Assert.True(host.Run(sauna, "BatheInWater:Mud"));
            Assert.True(Has(host, "age stage of Ada Lane extended by 1 days"));
            Assert.True(Has(host, "notification: Store/Objects/SaunaClassic:FeelingYounger"));
            Assert.True(host.Actor.Motives.GetValue(CommodityKind.Fun) > 0f);
        }

        [Fact]
        public void SteamingUsesAVegetableForAMealThatIsEaten()
        {
            Host host = new Host(2, 1000, 0);
            host.Carry("Carrot");
            GameObject sauna = host.Create("SaunaClassic");
            Assert.True(host.Run(sauna, "SteamVeggies"));
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.Cooking));
            // Both the carrot and any other ingredient must be gone from inventory after steaming.
            Assert.Empty(host.Actor.Inventory.FindAll<Sims3.Gameplay.Objects.FoodObjects.Ingredient>(false));
            // The steamed meal is held at Finest quality and then eaten through EatHeldFood.
            Assert.True(Has(host, "holds SteamedVeggies (Finest)"));
            Assert.True(Has(host, "ended: EatHeldFood (succeeded)"));
        }

        [Fact]
        public void SteamingWithoutAVegetableIsRefused()
        {
            Host host = new Host(2, 1000, 0);
            // A lemon does not count as a vegetable, so steaming is refused with
            // NoVeggiesInInventory.
            host.Carry("Lemon");
            GameObject sauna = host.Create("SaunaClassic");
            Assert.False(host.Run(sauna, "SteamVeggies"));
            Assert.True(Has(host, "NoVeggiesInInventory"));
        }

        [Fact]
        public void SteamCheersTheSimsNearbyThenTheSimSits()
        {
            Host host = new Host(2, 1000, 0);
            GameObject sauna = host.Create("SaunaClassic");
            // The second sim's Fun is captured first. After the steam it must be 15 higher,
            // compared to one decimal place.
            float fun = host.Household.Sims[1].Motives.GetValue(CommodityKind.Fun);
            host.RunItem(sauna, "MakeSteam");
            Assert.Equal(fun + 15f, host.Household.Sims[1].Motives.GetValue(CommodityKind.Fun), 1);
            Assert.True(Has(host, "Ada Lane sat down in SaunaClassic"));
        }

        [Fact]
        public void TheWaterfallTurnsOff()
        {
            Host host = new Host(2, 1000, 0);
            GameObject sauna = host.Create("SaunaClassic");
            Assert.True(host.Run(sauna, "ToggleWaterfall"));
            // The flag starts True, so one toggle turns the flowing waterfall off.
            Assert.True(Has(host, "changed: SaunaClassic.mWaterfallFlowing True -> False"));
        }

        [Fact]
        public void SeatedSimsCuddle()
        {
            GameObject sauna;
            Host host = Seated(0, out sauna);
            // Starting the A item on the second seat ends with the B item succeeding and the
            // second sim cuddling the actor.
            host.RunItem(sauna, "StartSaunaSeatedCuddleA@2");
            Assert.True(Has(host, "ended: StartSaunaSeatedCuddleB (succeeded)"));
            Assert.True(Has(host, "Ben Lane cuddles Ada Lane"));
        }

        [Fact]
        public void TryingForABoyMayMakeAPregnancyLeaningToABoy()
        {
            GameObject sauna;
            // Seed 14 lets the woohoo make a pregnancy. TryForBoy sets ChanceOfBoy to 1, checked
            // to two decimals, and also sets mSteamyStones.
            Host host = Seated(14, out sauna);
            host.RunItem(sauna, "CuddleSeatedWooHooSauna:TryForBoy@2");
            Assert.True(Has(host, "woohoo: Ben Lane and Ada Lane"));
            Assert.Equal(1f, host.Actor.SimDescription.Pregnancy.ChanceOfBoy, 2);
            Assert.True(Has(host, "changed: SaunaClassic.mSteamyStones null -> set"));
        }

        [Fact]
        public void APlainWooHooMakesNoBaby()
        {
            GameObject sauna;
            Host host = Seated(14, out sauna);
            host.RunItem(sauna, "CuddleSeatedWooHooSauna@2");
            Assert.True(Has(host, "woohoo: Ben Lane and Ada Lane"));
            // On the same seed, a woohoo without TryForBoy leaves Pregnancy null.
            Assert.Null(host.Actor.SimDescription.Pregnancy);
        }
    }
}
