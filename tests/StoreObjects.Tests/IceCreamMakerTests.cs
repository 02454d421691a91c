/*
 * Exercises the ice cream maker set on a counter: a churned batch fills its servings, cones draw
 * them down, and cleaning or removing a flavor empties them. Kitchen places any other named
 * objects first, so tests can compare the same job with and without a deep fryer present. Serving
 * counts are checked through "changed" trace lines that record old and new values of
 * mAvailableServings.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class IceCreamMakerTests : HostTest
    {
        /// <summary>
        /// The prefix of the maker's localization keys as they appear in refusal trace lines.
        /// </summary>
        private const string Key = "Store/CatalogObjects/IceCreamMaker:";

        private static Host Kitchen(out GameObject maker, params string[] places)
        {
            Host host = new Host(2, 1000, 1);
            foreach (string place in places)
            {
                // Placed before the maker is created, so the maker finds these objects when its
                // jobs run.
                host.Place(place);
            }
            maker = host.Create("IceCreamMaker");
            host.SetOn(maker, "Counter");
            return host;
        }

        [Fact]
        public void AChurnedBatchServesTheMakerACone()
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            // Fun is read first, so the assertion checks a rise of exactly 10 rather than an
            // absolute value.
            float fun = host.Actor.Motives.GetValue(CommodityKind.Fun);
            Assert.True(host.Run(maker, "MakeIceCream"));
            Assert.Equal(fun + 10f, host.Actor.Motives.GetValue(CommodityKind.Fun));
            Assert.True(Has(host, "buff added: 0x36DC00445C1BC170 on Ada Lane"));
            // One batch takes servings from 0 to 7.
            Assert.True(Has(host, "changed: IceCreamMaker.mAvailableServings 0 -> 7"));
        }

        [Fact]
        public void AConeTakesAServing()
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            // With no servings yet, GetIceCream is refused with NoServingsAvailable.
            Assert.False(host.Run(maker, "GetIceCream"));
            Assert.True(Has(host, "(" + Key + "NoServingsAvailable)"));
            host.Run(maker, "MakeIceCream");
            Assert.True(host.Run(maker, "GetIceCream"));
            // Each cone takes one serving: 7 becomes 6.
            Assert.True(Has(host, "changed: IceCreamMaker.mAvailableServings 7 -> 6"));
            // A freshly created cone that was never served does not run InteractionProxy.
            Assert.False(host.Run(host.Create("IceCreamCone"), "InteractionProxy"));
        }

        [Fact]
        public void ADirtyMakerIsCleanedOut()
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            host.Run(maker, "MakeIceCream");
            // CleanOut is refused straight after churning and allowed once 120 minutes have
            // passed.
            Assert.False(host.Run(maker, "CleanOut"));
            host.Wait(maker, 120);
            Assert.True(host.Run(maker, "CleanOut"));
            Assert.True(Has(host, "IceCreamMaker cleaned"));
            Assert.True(Has(host, "event: kCleanUpPile (Ada Lane, IceCreamMaker)"));
            // Cleaning discards whatever servings are left: 7 becomes 0.
            Assert.True(Has(host, "changed: IceCreamMaker.mAvailableServings 7 -> 0"));
        }

        [Fact]
        public void ACustomFlavorIsChurnedAndRemoved()
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            Assert.False(host.Run(maker, "RemoveCustomFlavor"));
            Assert.True(host.Run(maker, "CreateNewFlavor"));
            // The trace shows the dialog answered with the answer the host supplies.
            Assert.True(Has(host, "-> " + Sims3.UI.StringInputDialog.kHostAnswer));
            Assert.True(Has(host, "changed: IceCreamMaker.mAvailableServings 0 -> 7"));
            Assert.True(host.Run(maker, "RemoveCustomFlavor"));
            Assert.True(Has(host, "changed: IceCreamMaker.mAvailableServings 7 -> 0"));
            Assert.False(host.Run(maker, "RemoveCustomFlavor"));
        }

        [Fact]
        public void AFrankenSimTalksToTheMaker()
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            // Refused until the actor carries the Frankenstein occult type.
            Assert.False(host.Run(maker, "FrankenSimConverse"));
            host.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Frankenstein);
            float censorship = host.Actor.Motives.GetValue(CommodityKind.Censorship);
            host.Run(maker, "FrankenSimConverse");
            Assert.True(host.Actor.Motives.GetValue(CommodityKind.Censorship) > censorship);
        }

        [Theory]
        [InlineData("MakeDeepFriedIceCream", "event: 287454016 (Ada Lane, deepFryer)")]
        [InlineData("MakeDeepFriedMapleBaconIceCreamICM", "event: 287454017 (Ada Lane, deepFryer)")]
        [InlineData("MakeDeepFriedIceCreamFritterFromICM", "event: 287454019 (Ada Lane, deepFryer)")]
        public void ADeepFryDishIsHandedToTheFryer(string job, string handOver)
        {
            GameObject maker;
            Host host = Kitchen(out maker);
            // Without a deep fryer on the lot, each job is refused; a second kitchen with the
            // fryer placed lets it run and fire its hand-over event.
            Assert.False(host.Run(maker, job));
            host = Kitchen(out maker, "deepFryer");
            Assert.True(host.Run(maker, job));
            Assert.True(Has(host, handOver));
        }
    }
}
