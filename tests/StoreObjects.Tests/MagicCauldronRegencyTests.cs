/*
 * Tests the Regency magic cauldron: items put in are brewed into a potion, which is then drunk,
 * thrown out or used up. Brewed fills the cauldron and asserts that BrewPotion succeeds, so every
 * brewing test depends on that first step. A full three-item recipe uses up its items, and a
 * partial one brews water and keeps them. The constants are buff ids read by usage: one enables
 * SpellEnchant, one comes with the nonsense potion and one with the teleport drink.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Spawners;
using Sims3.SimIFace;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class MagicCauldronRegencyTests : HostTest
    {
        private const ulong MakingMagic = 11132721365296055977UL;
        private const ulong CurioslyCompulsive = 11132721365296055990UL;
        private const ulong PotentPotables = 11132721365296055991UL;

        /// <summary>A cauldron holding the items, brewed into its potion.</summary>
        private static Host Brewed(out GameObject cauldron, params string[] items)
        {
            Host host = new Host(2, 1000, 0);
            cauldron = host.Create("MagicCauldronRegency");
            foreach (string item in items)
            {
                host.PutInto(cauldron, item);
            }
            Assert.True(host.Run(cauldron, "BrewPotion"));
            return host;
        }

        [Fact]
        public void ItsInventoryIsShown()
        {
            Host host = new Host(2, 1000, 0);
            GameObject cauldron = host.Create("MagicCauldronRegency");
            Assert.True(host.Run(cauldron, "MagicCauldron_OpenInventory"));
            Assert.True(Has(host, "inventory shown: MagicCauldronRegency"));
        }

        [Fact]
        public void AMagicMakerEnchantsItOnTheRoll()
        {
            Host host = new Host(2, 1000, 3);
            // The buff is added directly, before the cauldron exists, so SpellEnchant sees a sim
            // that already holds it.
            host.Actor.BuffManager.AddElement(MakingMagic, Sims3.Gameplay.ActorSystems.Origin.None);
            GameObject cauldron = host.Create("MagicCauldronRegency");
            Assert.True(host.Run(cauldron, "SpellEnchant"));
            Assert.True(Has(host, "notification: Store/Objects/MagicCauldron:SpellCastEnchant"));
            // After the enchant, the cauldron's environment score for the actor is 50.
            Assert.Equal(50f, cauldron.GetEnvironmentScore(host.Actor));
        }

        [Fact]
        public void ThreeMatchingItemsBrewTheirPotionAndAreUsedUp()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "ButterflyKite", "Lifefruit", "Crazy");
            Assert.True(Has(host, "notification: Store/Objects/MagicCauldron:PotionCreatedTeleport"));
            // A complete recipe consumes all three items, leaving 0 stored.
            Assert.Equal(0, cauldron.Inventory.NumItemsStored);

            host = Brewed(out cauldron, "RainbowTrout", "RainbowTrout", "RainbowTrout");
            Assert.True(Has(host, "notification: Store/Objects/MagicCauldron:PotionCreatedUnquenchable"));
        }

        [Fact]
        public void AnIncompleteRecipeBrewsWaterAndKeepsItsItems()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "ButterflyKite", "Lifefruit");
            Assert.True(Has(host, "notification: Store/Objects/MagicCauldron:IncompleteTeleport"));
            Assert.True(Has(host, "notification: Store/Objects/MagicCauldron:PotionCreatedWater"));
            // The incomplete teleport recipe brews water and keeps both items.
            Assert.Equal(2, cauldron.Inventory.NumItemsStored);
        }

        [Fact]
        public void TheTeleportPotionTakesTheDrinkerToThePointClicked()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "ButterflyKite", "Lifefruit", "Crazy");
            // The click point is set before drinking, because the teleport moves the drinker to
            // exactly that position.
            host.ClickPoint = new Vector3(20f, 0f, 30f);
            host.RunItem(cauldron, "TeleportPotion~1");
            Assert.True(host.Run(cauldron, "DrinkPotion"));
            Assert.Equal(new Vector3(20f, 0f, 30f), host.Actor.Position);
            Assert.True(host.Actor.BuffManager.HasElement(PotentPotables));
        }

        [Fact]
        public void TheSparklePotionCleansTheDrinkerAndTheLot()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "BeetleRainbow", "RainbowTrout", "Rainbow");
            host.Place("Counter");
            host.Actor.Motives.SetValue(CommodityKind.Hygiene, -50f);
            Assert.True(host.Run(cauldron, "DrinkPotion"));
            // Hygiene starting at -50 ends at 100, and a counter placed after brewing is cleaned
            // too.
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            Assert.True(Has(host, "Ben Lane mops the puddles"));
            Assert.True(Has(host, "Counter cleaned"));
        }

        [Fact]
        public void TheLibrePotionReadsTheCarriedBooks()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "Diamond", "Gold", "BlackGoldfish");
            host.Carry("Book");
            Assert.True(host.Run(cauldron, "DrinkPotion"));
            Assert.True(Has(host, "Ada Lane read Book to page 30"));
        }

        [Fact]
        public void ANonsensePotionsMischiefComesEveryTwentyMinutes()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "Apple", "Apple", "Apple");
            float hunger = host.Actor.Motives.GetValue(CommodityKind.Hunger);
            Assert.True(host.Run(cauldron, "DrinkPotion"));
            Assert.True(host.Actor.BuffManager.HasElement(CurioslyCompulsive));
            host.Wait(cauldron, 45);
            // Over 45 minutes, hunger falls by 60 in total; precision 0 compares the values
            // rounded to whole numbers.
            Assert.Equal(hunger - 60f, host.Actor.Motives.GetValue(CommodityKind.Hunger), 0);
        }

        [Fact]
        public void APotionIsDrunkUpAfterItsServings()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "Apple", "Apple", "Apple");
            for (int i = 0; i < 5; i++)
            {
                // The buff is cleared before each drink, so all five drinks start from the same
                // buff state; after the fifth, mIsPotionServed turns False.
                host.Actor.BuffManager.RemoveElement(CurioslyCompulsive);
                Assert.True(host.Run(cauldron, "DrinkPotion"));
            }
            Assert.True(Has(host, "changed: MagicCauldronRegency.mIsPotionServed True -> False"));
        }

        [Fact]
        public void APotionIsThrownOut()
        {
            GameObject cauldron;
            Host host = Brewed(out cauldron, "Apple", "Apple", "Apple");
            Assert.True(host.Run(cauldron, "DisposePotion"));
            // Once disposed, the potion can no longer be drunk.
            Assert.False(host.Run(cauldron, "DrinkPotion"));
        }

        [Fact]
        public void DrinkingWithNoPotionIsRefused()
        {
            Host host = new Host(2, 1000, 0);
            GameObject cauldron = host.Create("MagicCauldronRegency");
            Assert.False(host.Run(cauldron, "DrinkPotion"));
            Assert.True(Has(host, "refused: Store/Objects/MagicCauldron:DrinkPotion"));
        }

        [Fact]
        public void ConjuringTiresTheSimAndCompletesAPartRecipe()
        {
            Host host = new Host(2, 1000, 1);
            GameObject cauldron = host.Create("MagicCauldronRegency");
            host.PutInto(cauldron, "Lifefruit");
            host.PutInto(cauldron, "ButterflyKite");
            float energy = host.Actor.Motives.GetValue(CommodityKind.Energy);
            Assert.True(host.Run(cauldron, "Conjure"));
            // Conjuring costs 60 energy, and the two-item recipe ends with exactly one Gem in the
            // inventory.
            Assert.Equal(energy - 60f, host.Actor.Motives.GetValue(CommodityKind.Energy), 0);
            Assert.Single(cauldron.Inventory.FindAll<Gem>(false));
        }
    }
}
