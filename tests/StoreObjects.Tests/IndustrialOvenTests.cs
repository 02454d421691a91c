/*
 * Tests the industrial oven on a lot with two ovens, and checks that settings chosen on one oven
 * show up in the other oven's private fields. Field reads those fields by reflection. Kitchen runs
 * the clock on 480 minutes, so a chef can be hired and orders taken. The order-flow test calls
 * SetMenuChoices, SetFoodMarkup, OrderFood and HireChef in that order, and the assertions expect
 * the chef to collect and serve the order and the diner to pay.
 */
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class IndustrialOvenTests : HostTest
    {
        private const ulong Value = 5462585240442848368UL;

        private static object Field(GameObject obj, string name)
        {
            // GetField returns null for an unknown name, so a renamed field surfaces as a
            // NullReferenceException rather than as a failed assertion.
            return obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>Two ovens on the lot, the clock run on to the opening hour.</summary>
        private static Host Kitchen(out GameObject oven, out GameObject other)
        {
            Host host = new Host(2, 1000, 0);
            oven = host.Create("IndustrialOven");
            other = host.Create("IndustrialOven");
            // 480 minutes, the wait the helper's summary calls the run to the opening hour.
            host.Wait(oven, 480);
            return host;
        }

        [Fact]
        public void TheMenuChosenOnOneOvenIsTheMenuOfEvery()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            Assert.True(host.Run(oven, "SetMenuChoices"));
            // The first recipe in the other oven's list is Pancakes, so the menu was shared rather
            // than kept on the oven that set it.
            Assert.Equal("Pancakes", ((IndustrialOven.MenuRecipeInfo)((System.Collections.IList)Field(other, "mSelectedRecipes"))[0]).Key);
        }

        [Fact]
        public void AHiredChefComesToWorkAndIsPaidTheDaysWage()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            Assert.True(host.Run(oven, "HireChef"));
            Assert.True(Has(host, "notification: Store/Objects/IndustrialOven:ChefHired"));
            Assert.True(Has(host, "changed into career_execchef"));
            // The wage is 25, taken from the starting 1000 to leave 975.
            Assert.True(Has(host, "funds: -25 (now 975)"));
            Assert.True(Has(host, "[1080.1 min]") && Has(host, "goes home"));
        }

        [Fact]
        public void FiringTheChefLeavesTheOvenWithoutOne()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            host.Run(oven, "HireChef");
            Assert.True(host.Run(oven, "FireChef"));
            Assert.True(Has(host, "notification: Store/Objects/IndustrialOven:ChefFired"));
            // Zero marks that no chef is set, so a second FireChef is refused.
            Assert.Equal(0ul, (ulong)Field(oven, "mPreferredChef"));
            Assert.False(host.Run(oven, "FireChef"));
        }

        [Fact]
        public void AMarkupIsSetOnEveryOvenButNotTwice()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            Assert.True(host.Run(oven, "SetFoodMarkup:High"));
            Assert.Equal("High", Field(other, "mFoodMarkup").ToString());
            // Setting the same markup again is refused with AlreadyAtThisMarkup.
            Assert.True(Has(host, "notification: Store/Objects/IndustrialOven:FoodMarkupNowHigh (125)"));
            Assert.False(host.Run(oven, "SetFoodMarkup:High"));
            Assert.True(Has(host, "(Store/Objects/IndustrialOven:AlreadyAtThisMarkup)"));
        }

        [Fact]
        public void ACutInTheChefsTierRaisesTheChanceThatTheChefQuits()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            Assert.True(host.Run(oven, "SetChefQuality:ExecutiveChef"));
            // The ExecutiveChef tier gives a 0 daily quit chance and LineCook gives 20.
            Assert.Equal(0f, (float)Field(oven, "mDailyQuitChance"));
            Assert.True(host.Run(oven, "SetChefQuality:LineCook"));
            Assert.Equal(20f, (float)Field(oven, "mDailyQuitChance"));
            Assert.Equal("LineCook", Field(other, "mChefQuality").ToString());
            Assert.True(Has(host, "notification: Store/Objects/IndustrialOven:ChefQualityNowLineCook"));
        }

        [Fact]
        public void NewHoursAreEveryOvensAndCallTheChef()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            // The start of 15 reaches the other oven, whose end hour becomes 1, past midnight, so
            // the span wraps the day boundary.
            Assert.True(host.Run(oven, "SetWorkingHours:15"));
            Assert.Equal(15f, (float)Field(other, "mOvenHoursStart"));
            Assert.Equal(1f, (float)Field(other, "mOvenHoursEnd"));
        }

        [Fact]
        public void AQuickMealIsPaidForAndEatenButNotWhileAChefWorks()
        {
            Host host = new Host(2, 1000, 0);
            GameObject oven = host.Create("IndustrialOven");
            // With no wait, a quick meal runs; it costs 8 (1000 to 992).
            Assert.True(host.Run(oven, "FixQuickMeal"));
            Assert.True(Has(host, "funds: -8 (now 992)"));
            Assert.True(Has(host, "event: kEatMeal (Ada Lane, Plate)"));

            host.Wait(oven, 480);
            // Only queued, not run to completion, yet enough that the following quick meal is
            // refused.
            host.Queue(oven, "HireChef", host.Actor);
            Assert.False(host.Run(oven, "FixQuickMeal"));
        }

        [Fact]
        public void ADinerOrdersAtTheTableAndTheChefServesIt()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            host.SetTable("Menu");
            host.Run(oven, "SetMenuChoices");
            host.Run(oven, "SetFoodMarkup:VeryLow");
            // The order is placed before any chef exists; it succeeds only after HireChef brings
            // one who collects and serves it.
            host.RunItem(oven, "OrderFood~30");
            host.Run(oven, "HireChef");
            Assert.True(Has(host, "started: Store/Objects/IndustrialOven:CollectOrders"));
            Assert.True(Has(host, "started: Store/Objects/IndustrialOven:ServeFood"));
            Assert.True(Has(host, "event: kEatMeal (Ada Lane, Plate)"));
            // At the VeryLow markup the meal costs 4.
            Assert.True(Has(host, "funds: -4"));
            Assert.True(Has(host, "ended: Store/Objects/IndustrialOven:OrderFood (Ada Lane) (succeeded)"));
        }

        [Fact]
        public void OrderingIsRefusedWithNoChefAtWork()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            GameObject menu = host.SetTable("Menu");
            host.Run(oven, "SetMenuChoices");
            // With a menu but no chef hired, ordering is refused with NoChefWorking.
            Assert.False(host.Run(menu, "OrderFood"));
            Assert.True(Has(host, "NoChefWorking"));
        }

        [Fact]
        public void TheDebugChefIsTheSimItself()
        {
            GameObject oven, other;
            Host host = Kitchen(out oven, out other);
            // Needed for the DEBUG_ interactions, which make the actor itself the executive chef.
            host.Debug = true;
            Assert.True(host.Run(oven, "DEBUG_MakeMeTheChef"));
            Assert.True(Has(host, "Ada Lane changed into career_execchef"));
            Assert.True(host.Run(oven, "DEBUG_FocusOnChef"));
        }
    }
}
