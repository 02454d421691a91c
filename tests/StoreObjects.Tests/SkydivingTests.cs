/*
 * Tests the Skydiving object on a seed-3 host with a 90-minute cap and a chosen amount of funds. A
 * solo dive costs 100 and gives its mood after an hour. A tandem dive costs 175, gives both sims
 * both buffs and adds liking. A dive cut short by the cap keeps the price and gives no mood. A
 * household below the price is refused.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SkydivingTests : HostTest
    {
        /// <summary>
        /// Both buffs are raw casts to BuffNames; the tests use them only through these names.
        /// </summary>
        private const BuffNames HavingABlast = (BuffNames)344525468661243760UL;
        private const BuffNames GreatTimeOut = (BuffNames)329889991182467952UL;

        /// <summary>
        /// The funds parameter lets the refusal test start one below the 100 price.
        /// </summary>
        private static Host Dive(int funds, out GameObject skydiving)
        {
            Host host = new Host(2, funds, 3);
            host.CapMinutes = 90;
            skydiving = host.Create("Skydiving");
            return host;
        }

        [Fact]
        public void ASoloDiveCostsAHundredAndGivesItsMoodAfterAnHour()
        {
            GameObject skydiving;
            Host host = Dive(1000, out skydiving);
            Assert.True(host.Run(skydiving, "SkyDive"));
            // 100 is charged (1000 to 900), the mood buff has an effect value of 10, and the actor
            // comes out at minute 60.
            Assert.Equal(900, host.Household.FamilyFunds);
            Assert.Equal(10, host.Actor.BuffManager.GetElement(HavingABlast).mEffectValue);
            Assert.True(Has(host, "[   60 min] Ada Lane came out of Skydiving"));
        }

        [Fact]
        public void ATandemDiveTakesTheFirstFollowerAlongWithBothMoodsAndLiking()
        {
            GameObject skydiving;
            Host host = Dive(1000, out skydiving);
            Assert.True(host.Run(skydiving, "SkyDiveWith"));
            // The tandem dive costs 175 (1000 to 825), and the liking goes from 0 to 30.
            Assert.Equal(825, host.Household.FamilyFunds);
            foreach (var sim in host.Household.Sims)
            {
                Assert.True(sim.BuffManager.HasElement(GreatTimeOut));
                Assert.True(sim.BuffManager.HasElement(HavingABlast));
            }
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking +30 (now 30)"));
        }

        [Fact]
        public void ACancelledDiveKeepsThePriceAndGivesNoMood()
        {
            GameObject skydiving;
            Host host = Dive(1000, out skydiving);
            // A 30-minute cap is shorter than the 60-minute dive, so the run ends early and
            // returns false. Funds still drop to 900 and no mood is given.
            host.CapMinutes = 30;
            Assert.False(host.Run(skydiving, "SkyDive"));
            Assert.Equal(900, host.Household.FamilyFunds);
            Assert.False(host.Actor.BuffManager.HasElement(HavingABlast));
        }

        [Fact]
        public void ADiveIsRefusedBelowItsPrice()
        {
            GameObject skydiving;
            // 99 is one below the price, so the dive is refused with InsufficientFunds and funds
            // stay at 99.
            Host host = Dive(99, out skydiving);
            Assert.False(host.Run(skydiving, "SkyDive"));
            Assert.True(Has(host, "(Store/Objects/Skydiving:InsufficientFunds)"));
            Assert.Equal(99, host.Household.FamilyFunds);
        }
    }
}
