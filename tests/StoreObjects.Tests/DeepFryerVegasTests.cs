/*
 * Drives a DeepFryerVegas on a counter through its fry, serve, continue, clean-up and FrankenSim
 * interactions, and checks each outcome in the host's trace or the actor's motives. Every test
 * builds a fresh host through Kitchen, so dirt, skill and motive changes never carry from one test
 * into another. Has matches a substring of any trace line, so the assertions ignore order and pin
 * down only the parts they spell out.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class DeepFryerVegasTests : HostTest
    {
        /// <summary>
        /// Prefix of the fryer's text keys; the ice-cream test appends a key name to it to find the
        /// refusal text in the trace.
        /// </summary>
        private const string Key = "Store/CatalogObjects/DeepFryer:";

        private static Host Kitchen(out GameObject fryer)
        {
            // The 1000 is the household's funds and the final 1 the seed, in the same order the
            // grill tests use; Household.Sims[1] is the Ben Lane who gets called to meals.
            Host host = new Host(2, 1000, 1);
            fryer = host.Create("DeepFryerVegas");
            // The fryer sits on a counter before any interaction runs, and the ice-cream maker is
            // set on one the same way.
            host.SetOn(fryer, "Counter");
            return host;
        }

        [Fact]
        public void AFriedDishIsEatenWithItsBuff()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // Fun is read before the fry so that the gain from eating can be checked as an exact
            // difference of 10.
            float fun = host.Actor.Motives.GetValue(CommodityKind.Fun);
            Assert.True(host.Run(fryer, "DeepFry:Eat:FriedChicken"));
            Assert.True(Has(host, "Plate holds FriedChicken (Nice)"));
            // One fry gives 30 Cooking skill points, and the bracketed figure shows the running
            // total.
            Assert.True(Has(host, "skill points: Cooking +30 for Ada Lane (30)"));
            // Each fry adds one unit of dirt, the bracketed count; the clean-up test relies on
            // this adding up.
            Assert.True(Has(host, "DeepFryerVegas dirtier (1)"));
            Assert.True(Has(host, "event: kEatMeal (Ada Lane, Plate)"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0002 on Ada Lane"));
            Assert.Equal(fun + 10f, host.Actor.Motives.GetValue(CommodityKind.Fun));
        }

        [Fact]
        public void ADirtyFryerMakesAWorseDish()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // Ten units of dirt before frying drop the dish from Nice, the result on a clean
            // fryer, to Poor.
            for (int i = 0; i < 10; i++)
            {
                fryer.Cleanable.DirtyInc(host.Actor);
            }
            Assert.True(host.Run(fryer, "DeepFry:Eat:FriedChicken"));
            Assert.True(Has(host, "Plate holds FriedChicken (Poor)"));
        }

        [Fact]
        public void AServedDishCallsTheLotToTheMealAndItsEaterGetsItsBuff()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            Assert.True(host.Run(fryer, "DeepFry:Serve:FriedFish"));
            Assert.True(Has(host, "ServingContainerGroup holds FriedFish (Nice)"));
            Assert.True(Has(host, "Ben Lane called to the meal"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0002 on Ada Lane"));
        }

        [Fact]
        public void AFryLeftMidwayFinishesAndMayCatchFire()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // With the run capped at 5 minutes the fry cannot finish, so Run reports false and the
            // fry is left in the fryer.
            host.CapMinutes = 5;
            Assert.False(host.Run(fryer, "DeepFry:Eat:FriedCandyBar"));
            // Seventy idle minutes let the abandoned fry carry on by itself; it ends in a fire and
            // sets the fryer's mSpoiledFryer flag.
            host.Wait(fryer, 70);
            Assert.True(Has(host, "fire at DeepFryerVegas"));
            Assert.True(Has(host, "changed: DeepFryerVegas.mSpoiledFryer False -> True"));
        }

        [Fact]
        public void AFryLeftMidwayOrDoneIsContinuedToThePlateNotFriedAgain()
        {
            // Each wait gets its own fresh host; after 0 and after 31 minutes the fry still
            // continues to a Nice plate, unlike the 70-minute wait above that ended in fire.
            foreach (int wait in new int[] { 0, 31 })
            {
                GameObject fryer;
                Host host = Kitchen(out fryer);
                host.CapMinutes = 5;
                host.Run(fryer, "DeepFry:Eat:FriedCandyBar");
                // The cap is raised before ContinueCooking so that the continuation has time to
                // reach the plate.
                host.CapMinutes = 60;
                host.Wait(fryer, wait);
                Assert.True(host.Run(fryer, "DeepFry:ContinueCooking"));
                Assert.True(Has(host, "Plate holds FriedCandyBar (Nice)"));
            }
        }

        [Fact]
        public void ADirtyFryerIsCleanedUp()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // A fresh fryer has no dirt, so clean-up is refused until the three fries below add
            // some.
            Assert.False(host.Run(fryer, "CleanUpFryer"));
            for (int i = 0; i < 3; i++)
            {
                host.Run(fryer, "DeepFry:Eat:FriedCandyBar");
            }
            Assert.True(host.Run(fryer, "CleanUpFryer"));
            Assert.True(Has(host, "DeepFryerVegas cleaned"));
            Assert.True(Has(host, "Ada Lane put the trash in a can"));
        }

        [Fact]
        public void AFrankenSimTalksToTheFryer()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // This is refused until the actor becomes a Frankenstein occult; the second run's
            // result is not asserted, only that AlienObsession rose.
            Assert.False(host.Run(fryer, "FrankenSimConverse"));
            host.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Frankenstein);
            float obsession = host.Actor.Motives.GetValue(CommodityKind.AlienObsession);
            host.Run(fryer, "FrankenSimConverse");
            Assert.True(host.Actor.Motives.GetValue(CommodityKind.AlienObsession) > obsession);
        }

        [Fact]
        public void AnIceCreamDishNeedsTheMaker()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // Without an ice-cream maker on the lot the dish is refused, and the
            // DFNoIceCreamMakerAvailable text under Key shows in the trace.
            Assert.False(host.Run(fryer, "DeepFry:Eat:DeepFriedIceCream"));
            Assert.True(Has(host, "(" + Key + "DFNoIceCreamMakerAvailable)"));
            GameObject maker = host.Place("IceCreamMaker");
            host.SetOn(maker, "Counter");
            host.Run(fryer, "DeepFry:Eat:DeepFriedIceCream");
            Assert.True(Has(host, "event: 287454020 (Ada Lane, IceCreamMaker)"));
            // No quality tier is named here, so a plate of any tier passes; this buff differs from
            // the fried chicken's.
            Assert.True(Has(host, "Plate holds DeepFriedIceCream"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0001 on Ada Lane"));
        }

        [Fact]
        public void TheMapleBaconDishChurnsMapleBaconForItsBuff()
        {
            GameObject fryer;
            Host host = Kitchen(out fryer);
            // The maple-bacon dish also works with the ice-cream maker, so the maker is placed on
            // a counter before the run.
            host.SetOn(host.Place("IceCreamMaker"), "Counter");
            Assert.True(host.Run(fryer, "DeepFry:Eat:MapleBacon"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0000 on Ada Lane"));
        }
    }
}
