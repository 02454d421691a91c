/*
 * Checks WoodFireOven baking on a Host whose seed, together with the actor's Cooking level,
 * decides how a bake turns out. Oven adds the Cooking skill at the given level before creating the
 * oven. A bake is paid from funds or from fridge ingredients, served in a ServingContainerGroup
 * and eaten by the second household sim, whose buffs the tests read. FreshlyBaked holds the trace
 * prefix of that buff, so it matches whoever gets it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class WoodFireOvenTests : HostTest
    {
        private const string FreshlyBaked = "buff added: 0x9A7F5F1919DF002B";

        private static Host Oven(int seed, int cooking, out GameObject oven)
        {
            Host host = new Host(2, 1000, seed);
            // Only the Cooking level is set, with no skill points, and the skill exists before the
            // oven does.
            host.Actor.SkillManager.AddElement(SkillNames.Cooking).SkillLevel = cooking;
            oven = host.Create("WoodFireOven");
            return host;
        }

        [Fact]
        public void ABakeIsBoughtServedAndEatenWithItsBuffs()
        {
            GameObject oven;
            Host host = Oven(0, 0, out oven);
            // Fun is read before the bake so the +10 is measured from the actor's own starting
            // value.
            float fun = host.Actor.Motives.GetValue(CommodityKind.Fun);
            Assert.True(host.Run(oven, "WOBake:BreadGarlic"));
            // Garlic bread costs 12 (1000 - 12 = 988) and comes out Disgusting at Cooking 0.
            Assert.True(Has(host, "funds: -12 (now 988)"));
            Assert.True(Has(host, "ServingContainerGroup holds WOBakeBreadGarlic (Disgusting)"));
            Assert.True(Has(host, FreshlyBaked + " on Ben Lane"));
            Assert.True(Has(host, "skill points: Cooking +30 for Ada Lane"));
            Assert.Equal(fun + 10f, host.Actor.Motives.GetValue(CommodityKind.Fun));
            Assert.True(Has(host, "Ben Lane eats a plate of WOBakeBreadGarlic"));
            Assert.True(Has(host, "buff added: GarlicBreath on Ben Lane"));
        }

        [Fact]
        public void TheFridgesIngredientsAreUsedUpInsteadOfFunds()
        {
            GameObject oven;
            Host host = Oven(0, 0, out oven);
            host.Place("Fridge");
            // Flour goes into the household's shared fridge; the country bread uses it up and
            // funds stay at 1000.
            host.Actor.Household.SharedFridgeInventory.Inventory.TryToAdd(Ingredient.Create(IngredientData.NameToDataMap["Flour"]));
            Assert.True(host.Run(oven, "WOBake:BreadCountry"));
            Assert.True(Has(host, "Flour used up for WOBakeBreadCountry"));
            Assert.Equal(1000, host.Household.FamilyFunds);
        }

        [Fact]
        public void ADessertPizzaNeedsADessertOven()
        {
            GameObject oven;
            Host host = Oven(0, 5, out oven);
            // Even at Cooking 5 the dessert pizza is refused until a newStove is placed.
            Assert.False(host.Run(oven, "WOBake:PizzaDessert"));
            Assert.True(Has(host, "refused: Gameplay/Excel/RecipeMasterList/Data:WOBakePizzaDessert"));
            host.Place("newStove");
            Assert.True(host.Run(oven, "WOBake:PizzaDessert"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0027 on Ben Lane"));
        }

        [Fact]
        public void AFailedPizzaServesNothingAndABurntOneIsScrapped()
        {
            GameObject oven;
            // Seed 14 at Cooking 2 fails the bake outright, so no FreshlyBaked buff is traced.
            Host host = Oven(14, 2, out oven);
            Assert.False(host.Run(oven, "WOBake:PizzaCheesy"));
            Assert.False(Has(host, FreshlyBaked));
            // Seed 11 succeeds but burns the pizza, and the serving is destroyed before anyone
            // eats.
            host = Oven(11, 2, out oven);
            Assert.True(host.Run(oven, "WOBake:PizzaCheesy"));
            Assert.True(Has(host, "ServingContainerGroup food Burnt"));
            Assert.True(Has(host, "destroyed: ServingContainerGroup"));
            Assert.False(Has(host, "eats a plate"));
        }

        [Fact]
        public void AVegetarianIsSickenedByTheMeatCalzone()
        {
            GameObject oven;
            Host host = Oven(0, 2, out oven);
            // The Vegetarian trait goes on the eater, the second sim, who then gets Nauseous from
            // the meat calzone.
            host.Household.Sims[1].TraitManager.AddElement(TraitNames.Vegetarian);
            Assert.True(host.Run(oven, "WOBake:CalzoneMeat"));
            Assert.True(Has(host, "buff added: Nauseous on Ben Lane"));
        }
    }
}
