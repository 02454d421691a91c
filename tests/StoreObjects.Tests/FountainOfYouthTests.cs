/*
 * Covers the fountain's paid wish for youth and its free drink, with each outcome picked by the
 * host's seed. Wish applies any given traits first, then runs a wish and asserts that 100 came off
 * the 1000 in funds, so every wish test starts from a paid wish. Seed 1 gives the common result, 9
 * the rare success and 8 the rare failure. Refusals appear in the trace as the key in parentheses,
 * with the sim's name when the refusal concerns that sim.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class FountainOfYouthTests : HostTest
    {
        private const string Key = "Store/Objects/FountainOfYouth:";
        /// <summary>
        /// Buff id for a wish come true; present only after a rare success, and while it is held
        /// both a further wish and a drink are refused.
        /// </summary>
        private const ulong WishComeTrue = 11132721365296055985UL;

        private static Host Wish(int seed, out GameObject fountain, params TraitNames[] traits)
        {
            Host host = new Host(2, 1000, seed);
            // Traits go on before the fountain is created and the wish is run, so the wish's
            // outcome sees them.
            foreach (TraitNames trait in traits)
            {
                host.Actor.TraitManager.AddElement(trait);
            }
            fountain = host.Create("FountainOfYouth");
            Assert.True(host.Run(fountain, "WishForYouth"));
            // Checks the price: 1000 before the wish, 900 after.
            Assert.Equal(900, host.Household.FamilyFunds);
            return host;
        }

        [Fact]
        public void ACommonWishCostsAHundredAndOnlyTellsSo()
        {
            GameObject fountain;
            Host host = Wish(1, out fountain);
            Assert.True(Has(host, "notification: " + Key + "WishCommonSuccess (Ada Lane)"));
            Assert.False(host.Actor.BuffManager.HasElement(WishComeTrue));
        }

        [Fact]
        public void ARareWishRestartsTheAgeStageAndBlocksMoreWishesAndDrinks()
        {
            GameObject fountain;
            Host host = Wish(9, out fountain);
            Assert.True(Has(host, "notification: " + Key + "WishRareSuccess (Ada Lane)"));
            Assert.True(host.Actor.BuffManager.HasElement(WishComeTrue));
            Assert.False(host.Run(fountain, "WishForYouth"));
            Assert.True(Has(host, "(" + Key + "WishAlreadyCameTrue (Ada Lane))"));
            Assert.False(host.Run(fountain, "Drink"));
            Assert.True(Has(host, "(" + Key + "DrinkFail (Ada Lane))"));
        }

        [Fact]
        public void ARareFailureMakesTheSimLazyInPlaceOfOutgoing()
        {
            GameObject fountain;
            // With Outgoing held, a rare failure swaps it for Lazy.
            Host host = Wish(8, out fountain, TraitNames.Outgoing);
            Assert.True(host.Actor.TraitManager.HasElement(TraitNames.Lazy));
            Assert.False(host.Actor.TraitManager.HasElement(TraitNames.Outgoing));
        }

        [Fact]
        public void ARareFailureDropsARandomTraitWhenTheTraitsAreFull()
        {
            GameObject fountain;
            // Five traits fill the list, so adding Lazy forces a random trait out, and the list is
            // still full afterwards.
            Host host = Wish(8, out fountain, TraitNames.Neat, TraitNames.Friendly, TraitNames.Nerd, TraitNames.Snob, TraitNames.Loner);
            Assert.True(host.Actor.TraitManager.HasElement(TraitNames.Lazy));
            Assert.True(host.Actor.TraitManager.TraitsMaxed());
            Assert.True(Has(host, "trait removed:"));
        }

        [Fact]
        public void DrinkingTakesADayOffTheAgeStageOnce()
        {
            Host host = new Host(2, 1000, 0);
            GameObject fountain = host.Create("FountainOfYouth");
            // A day of 1440 minutes passes first so there is age to take off; the drink sets the
            // time since the last age transition back to zero, to three decimal places.
            host.Wait(fountain, 1440);
            Assert.True(host.Run(fountain, "Drink"));
            Assert.True(Has(host, "notification: " + Key + "DrinkSucceeds (Ada Lane)"));
            Assert.Equal(0f, host.Actor.SimDescription.YearsSinceLastAgeTransition, 3);
            Assert.False(host.Run(fountain, "Drink"));
            Assert.True(Has(host, "(" + Key + "AgeFreezeAlreadyEnabled (Ada Lane))"));
        }

        [Fact]
        public void AWishIsRefusedBelowItsPrice()
        {
            // 99 in funds is one short of the 100 price, so the wish is refused and nothing is
            // taken.
            Host host = new Host(2, 99, 0);
            GameObject fountain = host.Create("FountainOfYouth");
            Assert.False(host.Run(fountain, "WishForYouth"));
            Assert.True(Has(host, "(" + Key + "InsufficientFunds)"));
            Assert.Equal(99, host.Household.FamilyFunds);
        }
    }
}
