/*
 * Exercises a FruitVeggieStand: browsing, buying by a household sim or by a visitor while a second
 * sim tends the register, consignment and its payout, the one-tender rule and debug buys.
 * Purchases run with a tender in place, so most tests queue TendRegister for Household.Sims[1]
 * before running Buy. Outcomes are read from the trace's funds lines and from the actor's
 * inventory and buffs. The optional seed lets the consignment-sale test take a different random
 * path.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.FoodObjects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class FruitVeggieStandTests : HostTest
    {
        private static Host Stand(out GameObject stand, int seed = 0)
        {
            // Funds start at 1000, which the expected "now" balances are measured from; for
            // example, a charge of 9 leaves 991.
            Host host = new Host(2, 1000, seed);
            stand = host.Create("FruitVeggieStand");
            return host;
        }

        [Fact]
        public void ABrowseTakesTenMinutesAndBuysNothing()
        {
            GameObject stand;
            Host host = Stand(out stand);
            host.Run(stand, "Browse");
            // The minute stamp is padded to a fixed width, so its spaces are part of the match;
            // the browse ends at the 11-minute mark.
            Assert.True(Has(host, "[   11 min] ended: Store/Objects/FruitVeggieStand:Browse"));
            // No trace line mentions funds at all, so no money moved in either direction.
            Assert.False(Has(host, "funds"));
        }

        [Fact]
        public void AHouseholdSimBuysProduceInTheShoppingDialog()
        {
            GameObject stand;
            Host host = Stand(out stand);
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            Assert.True(host.Run(stand, "Buy"));
            Assert.True(Has(host, "funds: -9 (now 991)"));
            // Exactly one Ingredient stack sits in the actor's inventory after the single
            // purchase.
            Assert.Single(host.Actor.Inventory.GetTopStackItems().OfType<Ingredient>());
        }

        [Fact]
        public void AFrugalBuyerFeelsTheyGotAGoodDeal()
        {
            GameObject stand;
            Host host = Stand(out stand);
            host.Actor.TraitManager.AddElement(TraitNames.Frugal);
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            Assert.True(host.Run(stand, "Buy"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.GotGoodDeal));
        }

        [Fact]
        public void AVisitorBuysAtRandomAndPaysTheTendersHousehold()
        {
            GameObject stand;
            Host host = Stand(out stand);
            Sim visitor = host.AddVisitor();
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            Assert.True(host.Run(stand, "Buy", visitor));
            // The visitor's money goes to the tender's household: the visitor drops from 1000 by
            // 19 to 981, and the household rises from 1000 by 19 to 1019.
            Assert.True(Has(host, "funds of Visitor: -19 (now 981)"));
            Assert.True(Has(host, "funds: +19 (now 1019)"));
        }

        [Fact]
        public void OneTenderAtATimeAndAShooEndsTheTending()
        {
            GameObject stand;
            Host host = Stand(out stand);
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            // While Ben holds the register, the actor's own TendRegister is refused with the
            // CantTend text.
            Assert.False(host.Run(stand, "TendRegister"));
            Assert.True(Has(host, "Store/Objects/FruitVeggieStand:CantTend"));
            // A new host is built, so the second half starts with nobody tending.
            host = Stand(out stand);
            host.RunItem(stand, "ShooTender@2~5");
            host.RunItem(stand, "TendRegister");
            // The actor's tending, run after the shoo item, ends at the 6-minute stamp.
            Assert.True(Has(host, "[    6 min] ended: Store/Objects/FruitVeggieStand:TendRegister"));
        }

        [Fact]
        public void AConsignedItemIsTakenBack()
        {
            GameObject stand;
            Host host = Stand(out stand);
            GameObject statue = host.Carry("Sculpture");
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            host.Run(stand, "Buy");
            // Buying while carrying the sculpture consigns it and takes it out of the actor's
            // inventory; Cancel puts it back.
            Assert.True(Has(host, "consigned: Sculpture"));
            Assert.DoesNotContain(statue, host.Actor.Inventory.GetTopStackItems());
            host.Run(stand, "Cancel");
            Assert.Contains(statue, host.Actor.Inventory.GetTopStackItems());
        }

        [Fact]
        public void AConsignedItemSoldPaysItsPriceLessTheFee()
        {
            GameObject stand;
            Host host = Stand(out stand, 2);
            host.Carry("Sculpture");
            Sim visitor = host.AddVisitor();
            host.Queue(stand, "TendRegister", host.Household.Sims[1]);
            host.Run(stand, "Buy");
            host.Run(stand, "Buy", visitor);
            Assert.True(Has(host, "consignment sold: Sculpture for 200"));
            // A sale price of 200 against 170 credited means a fee of 30; the balance just before
            // the credit was 1215 minus 170, which is 1045.
            Assert.True(Has(host, "funds: +170 (now 1215)"));
        }

        [Fact]
        public void TheDebugBuysUseTheDialogAndTheRandomPurchases()
        {
            GameObject stand;
            Host host = Stand(out stand);
            // Debug is turned on before the DEBUG_ interactions run; DEBUG_BUY charges the same 9
            // as a dialog purchase.
            host.Debug = true;
            Assert.True(host.Run(stand, "DEBUG_BUY"));
            Assert.True(Has(host, "funds: -9 (now 991)"));
            Assert.True(host.Run(stand, "DEBUG_AUTOBUY"));
        }
    }
}
