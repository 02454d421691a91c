/*
 * Uses a ticket machine and a turnstile door: buying, browsing and picking up tickets, and ticket,
 * gender and everyone locks that decide who may route through. Buying charges the household and
 * puts a blue accessory ticket into inventory. A turnstile locked on that ticket lets holders
 * through and sells a ticket to a visitor from the visitor's own funds. RouteThrough's bool is
 * read as whether the sim may pass.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class TicketMachineTests : HostTest
    {
        private const string Key = "Store/Objects/Turnstile:";


        [Fact]
        public void BuyingATicketChargesItsPriceAndPutsItIntoTheInventory()
        {
            Host host = new Host(2, 1000, 0);
            GameObject machine = host.Create("TicketMachine");
            Assert.True(host.Run(machine, "BuyTurnstileTicket"));
            // One blue ticket costs 10, so funds go from 1000 to 990, and it is the only item in
            // the inventory.
            Assert.Equal(990, host.Household.FamilyFunds);
            TicketMachine.TurnstileTicket ticket = (TicketMachine.TurnstileTicket)host.Actor.Inventory.GetTopStackItems().Single();
            Assert.Equal(TicketMachine.TicketColor.Blue, ticket.GetColorEnum());
            Assert.Equal("accessoryTicket", ticket.ObjectInstanceName);
        }

        [Fact]
        public void ShortFundsBuyNoTicketAndBrowsingBuysNone()
        {
            // Funds of 5 are too little for the 10-cost ticket.
            Host host = new Host(2, 5, 0);
            host.Actor.TraitManager.AddElement(TraitNames.UnluckyTrait);
            GameObject machine = host.Create("TicketMachine");
            // The buy still reports success even though nothing is bought, funds stay at 5 and the
            // inventory stays empty.
            Assert.True(host.Run(machine, "BuyTurnstileTicket"));
            Assert.True(Has(host, "cannot afford"));
            Assert.Empty(host.Actor.Inventory.GetTopStackItems());
            Assert.Equal(5, host.Household.FamilyFunds);
            Assert.True(host.Run(machine, "BrowseTurnstileTicket"));
            // Browsing with the unlucky trait set is expected to leave the ShopShamePurchase buff.
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.ShopShamePurchase));
        }

        [Fact]
        public void PickingUpALooseTicketTakesTheOtherTicketsToo()
        {
            Host host = new Host(2, 1000, 0);
            GameObject first = host.Place("accessoryTicket");
            host.Place("accessoryTicket");
            // Two loose tickets are placed, and picking one up puts two items into the inventory.
            Assert.True(host.Run(first, "PickUp"));
            Assert.Equal(2, host.Actor.Inventory.GetTopStackItems().Length);
        }

        [Fact]
        public void ATicketLockLetsThroughTheHolderAndSellsAVisitorATicket()
        {
            Host host = new Host(2, 1000, 0);
            Sim visitor = host.AddVisitor();
            Door turnstile = (Door)host.Create("Turnstile");
            GameObject machine = host.Create("TicketMachine");
            Assert.True(host.Run(turnstile, "LockTurnstileDoor:Require:BlueTicket"));
            // Under the BlueTicket require lock, the actor is kept out until it buys a ticket.
            Assert.False(turnstile.RouteThrough(host.Actor));
            Assert.True(host.Run(machine, "BuyTurnstileTicket"));
            Assert.True(turnstile.RouteThrough(host.Actor));
            // The visitor passes by being sold a ticket. The 10 comes out of the visitor's
            // household, and one ticket lands in its inventory.
            Assert.True(turnstile.RouteThrough(visitor));
            Assert.Equal(990, visitor.Household.FamilyFunds);
            Assert.Equal(1000, host.Household.FamilyFunds);
            Assert.Single(visitor.Inventory.GetTopStackItems());
        }

        [Fact]
        public void LocksThatContradictAreRefusedAndRemoveAllClearsThem()
        {
            Host host = new Host(2, 1000, 0);
            Door turnstile = (Door)host.Create("Turnstile");
            // With no locks set, RemoveAll is refused.
            Assert.False(host.Run(turnstile, "RemoveAll"));
            // The gender lock blocks the actor but lets the second sim through.
            Assert.True(host.Run(turnstile, "LockTurnstileDoor:Forbid:Gender:Female"));
            Assert.False(turnstile.RouteThrough(host.Actor));
            Assert.True(turnstile.RouteThrough(host.Household.Sims[1]));
            // A forbid-everyone lock clashes with the gender lock, so it is refused with
            // ContradictsAnotherLock.
            Assert.False(host.Run(turnstile, "LockTurnstileDoor:Forbid:Everyone"));
            Assert.True(Has(host, "(" + Key + "ContradictsAnotherLock)"));
            // RemoveAll clears the gender lock, and the actor passes again.
            Assert.True(host.Run(turnstile, "RemoveAll"));
            Assert.True(turnstile.RouteThrough(host.Actor));
        }

        [Fact]
        public void AForbidTicketLockSellsTheVisitorNoTicket()
        {
            Host host = new Host(2, 1000, 0);
            Sim visitor = host.AddVisitor();
            Door turnstile = (Door)host.Create("Turnstile");
            host.Create("TicketMachine");
            // Under a forbid lock on the ticket, the visitor passes without buying: its funds stay
            // at 1000 and its inventory stays empty.
            Assert.True(host.Run(turnstile, "LockTurnstileDoor:Forbid:BlueTicket"));
            Assert.True(turnstile.RouteThrough(visitor));
            Assert.Equal(1000, visitor.Household.FamilyFunds);
            Assert.Empty(visitor.Inventory.GetTopStackItems());
        }
    }
}
