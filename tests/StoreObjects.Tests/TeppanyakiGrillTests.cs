/*
 * Covers a TeppanyakiGrill's cooking and tricks: paying for ingredients or drawing them from the
 * fridge, the chef outfit change, meal quality by dirt and skill, burning, singeing, the egg
 * juggle, the onion volcano, clean-up and the trough toggle. Grill builds a fresh host with the
 * given funds and seed, and several tests rely on the seed to land on one random outcome, such as
 * a burnt meal at 14 or a failed trick at 1. Assertions read the trace, the household fridge and
 * the food held in the actor's right hand.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class TeppanyakiGrillTests : HostTest
    {
        /// <summary>
        /// Funds come before the seed, matching Host's arguments; passing 0 funds lets a test check
        /// cooking from fridge ingredients alone.
        /// </summary>
        private static Host Grill(int funds, int seed, out GameObject grill)
        {
            Host host = new Host(2, funds, seed);
            grill = host.Create("TeppanyakiGrill");
            return host;
        }

        [Fact]
        public void AMealIsCookedInTheChefsOutfitAndTheLotIsCalled()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            // The TGCook: prefix plus a recipe suffix picks the meal, and the trace names the food
            // as TGCookTeppanyaki followed by that recipe.
            Assert.True(host.Run(grill, "TGCook:ChickenFriedRice"));
            Assert.True(Has(host, "funds: -20 (now 980)"));
            // The cook changes into the chef outfit for the meal and back into Everyday once the
            // meal is served.
            Assert.True(Has(host, "Ada Lane changed into career_execchef_female"));
            // A clean grill at the actor's starting skill gives Poor; thirty units of dirt drop
            // this to Disgusting, and Cooking level 3 raises Salmon to VeryNice.
            Assert.True(Has(host, "ServingContainerGroup holds TGCookTeppanyakiChickenFriedRice (Poor)"));
            Assert.True(Has(host, "TeppanyakiGrill dirtier (1)"));
            Assert.True(Has(host, "event: kVotedChef (Ada Lane, ServingContainerGroup)"));
            Assert.True(Has(host, "Ben Lane called to the meal"));
            Assert.True(Has(host, "Ada Lane changed into Everyday"));
            // The cook still holds the serving container after the run, and it carries 15 food
            // points.
            Assert.Equal(15, ((ServingContainer)host.Actor.GetObjectInRightHand()).CookingProcess.FoodPoints);
            // Created minus destroyed ServingContainerGroup lines comes to one, so exactly one
            // serving group is left; the burnt-meal test instead ends with it destroyed.
            Assert.Equal(1, host.Trace.Count(line => line.Contains("created: ServingContainerGroup")) - host.Trace.Count(line => line.Contains("destroyed: ServingContainerGroup")));
        }

        [Fact]
        public void ADirtyGrillMakesAWorseMeal()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            for (int i = 0; i < 30; i++)
            {
                grill.Cleanable.DirtyInc(host.Actor);
            }
            Assert.True(host.Run(grill, "TGCook:ChickenFriedRice"));
            Assert.True(Has(host, "ServingContainerGroup holds TGCookTeppanyakiChickenFriedRice (Disgusting)"));
        }

        [Fact]
        public void AnEggTrickWhileCookingJugglesItsFullTime()
        {
            GameObject grill;
            Host host = Grill(1000, 56, out grill);
            Assert.True(host.Run(grill, "TGCook:ChickenFriedRice"));
            // With seed 56 an interaction starts for Ben Lane partway through the cook, at 12.4
            // minutes.
            Assert.True(Has(host, "[ 12.4 min] started:  (Ben Lane)"));
        }

        [Fact]
        public void AMealTakesTheFridgesIngredientsOrTheMoneyForThem()
        {
            GameObject grill;
            // With no money and an empty fridge the medley is refused; once the fridge holds the
            // three vegetables the meal cooks and uses them all, leaving the fridge empty.
            Host host = Grill(0, 0, out grill);
            Assert.False(host.Run(grill, "TGCook:VegetableMedly"));
            foreach (string key in new string[] { "Carrot", "Onion", "BellPepper" })
            {
                host.Actor.Household.SharedFridgeInventory.Inventory.TryToAdd(Ingredient.Create(IngredientData.NameToDataMap[key]));
            }
            Assert.True(host.Run(grill, "TGCook:VegetableMedly"));
            Assert.True(Has(host, "BellPepper used up for TGCookTeppanyakiVegetableMedly"));
            Assert.Empty(host.Actor.Household.SharedFridgeInventory.Inventory.GetTopStackItems());
        }

        [Fact]
        public void ARecipeAboveTheCooksLevelIsRefused()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            // The listing shows the salmon's refusal key followed by a newline and 2; at Cooking
            // level 3 the recipe runs.
            Assert.Contains(host.Listing(grill), line => line.Contains("TGCookTeppanyakiSalmon [test fails: Store/Objects/TeppanyakiGrill:RequiredCookingSkill\n2]"));
            host.Actor.SkillManager.AddElement(SkillNames.Cooking).SkillLevel = 3;
            Assert.True(host.Run(grill, "TGCook:Salmon"));
            Assert.True(Has(host, "ServingContainerGroup holds TGCookTeppanyakiSalmon (VeryNice)"));
        }

        [Fact]
        public void ABurntMealIsScrapped()
        {
            GameObject grill;
            // With seed 14 the meal burns, the kBurnedFestiveFood event is raised and the serving
            // group is destroyed.
            Host host = Grill(1000, 14, out grill);
            Assert.True(host.Run(grill, "TGCook:ChickenFriedRice"));
            Assert.True(Has(host, "ServingContainerGroup food Burnt"));
            Assert.True(Has(host, "event: kBurnedFestiveFood"));
            Assert.True(Has(host, "destroyed: ServingContainerGroup"));
        }

        [Fact]
        public void AFailedTrickWhileCookingSingesTheCook()
        {
            GameObject grill;
            // With seed 1 a trick during the cook fails, which adds the Singed buff and sets
            // mTrickFailed.
            Host host = Grill(1000, 1, out grill);
            Assert.True(host.Run(grill, "TGCook:ChickenFriedRice"));
            Assert.True(Has(host, "buff added: Singed on Ada Lane"));
            Assert.True(Has(host, "changed: TeppanyakiGrill.mTrickFailed False -> True"));
        }

        [Fact]
        public void AnEggJuggleSucceedsForAMasterCookWithOnlookers()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            // At Cooking level 10 the standalone juggle runs, and an interaction starts for Ben
            // Lane.
            host.Actor.SkillManager.AddElement(SkillNames.Cooking).SkillLevel = 10;
            Assert.True(host.Run(grill, "JuggleEggTrick"));
            Assert.True(Has(host, "started:  (Ben Lane)"));
        }

        [Fact]
        public void AnOnionVolcanoFailsForANoviceAndSingesThem()
        {
            GameObject grill;
            // With seed 3 the volcano fails, so Run returns false, yet the actor still ends up in
            // the Singed outfit with the Singed buff.
            Host host = Grill(1000, 3, out grill);
            Assert.False(host.Run(grill, "OnionVolcano"));
            Assert.True(Has(host, "Ada Lane changed into Singed"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Singed));
        }

        [Fact]
        public void ADirtyGrillIsCleanedAndACleanOneRefused()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            // A clean grill refuses clean-up; three meals then dirty it, each adding one unit as
            // in the first test.
            Assert.False(host.Run(grill, "CleanUpGrill"));
            for (int i = 0; i < 3; i++)
            {
                host.Run(grill, "TGCook:ChickenFriedRice");
            }
            Assert.True(host.Run(grill, "CleanUpGrill"));
            Assert.True(Has(host, "TeppanyakiGrill cleaned"));
            Assert.True(Has(host, "event: kClean (Ada Lane, TeppanyakiGrill)"));
        }

        [Fact]
        public void TheTroughIsToggled()
        {
            GameObject grill;
            Host host = Grill(1000, 0, out grill);
            Assert.True(host.Run(grill, "ToggleTrough"));
            // The toggle shows up as the grill's GeometryState changing to trough.
            Assert.True(Has(host, "changed: TeppanyakiGrill.GeometryState  -> trough"));
        }
    }
}
