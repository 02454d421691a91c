/*
 * Tests a lemonade stand tended by an added child and used by an added visitor, whose funds move
 * separately from the household's. Each sale needs a child queued on Tend first, and each drink
 * needs an ingredient in the stand. Tests compare buff and funds trace lines and inventory
 * contents.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class LemonadeStandTests : HostTest
    {
        /// <summary>
        /// Reused by the purchase test; a second id on the next assertion marks the drink after the
        /// third purchase.
        /// </summary>
        private const string RefreshingDrink = "buff added: 0x9A7F5F1919DF0031 on Vic Visitor";

        /// <summary>A stand on the lot, a child of the household tending it and a visitor.</summary>
        private static Host Stand(out GameObject stand, out Sim child, out Sim visitor)
        {
            // One household sim, then a child and a visitor added, so the actor here is the
            // household's first sim and not the child.
            Host host = new Host(1, 1000, 0);
            child = host.AddSim(CASAgeGenderFlags.Child);
            visitor = host.AddVisitor();
            stand = host.Create("LemonadeStand");
            return host;
        }

        [Fact]
        public void ADrinkIsBoughtFromTheTenderAndTheThirdInADayJuicesUp()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            // Each round restocks one lemon and re-queues the tender before the visitor buys, so
            // three drinks use up three lemons and leave the stand empty.
            for (int i = 0; i < 3; i++)
            {
                host.PutInto(stand, "Lemon");
                host.Queue(stand, "Tend", child);
                Assert.True(host.Run(stand, "Purchase", visitor));
            }
            // The visitor's charge of 16 out of 1000 leaves 984, and household funds rise by 16 to
            // 1016.
            Assert.True(Has(host, "funds of Visitor: -16 (now 984)"));
            Assert.True(Has(host, "funds: +16 (now 1016)"));
            Assert.True(Has(host, RefreshingDrink));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0032 on Vic Visitor"));
            Assert.Empty(stand.Inventory.GetTopStackItems());
        }

        [Fact]
        public void ALifeFruitJuiceExtendsTheDrinkersAgeStage()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            host.PutInto(stand, "Lifefruit");
            host.Queue(stand, "Tend", child);
            Assert.True(host.Run(stand, "Purchase", visitor));
            // A Lifefruit drink extends the visitor's age stage by 1 day.
            Assert.True(Has(host, "age stage of Vic Visitor extended by 1 days"));
        }

        [Fact]
        public void PsychiatricHelpIsPaidForAndLeavesTheCustomerFeelingGood()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            host.Queue(stand, "Tend", child);
            Assert.True(host.Run(stand, "GetPsychiatricHelp", visitor));
            Assert.True(Has(host, "funds of Visitor: -5 (now 995)"));
            // Help costs the visitor 5, raises liking by 20 and leaves hygiene at 100.
            Assert.True(Has(host, "relationship: Vic Visitor and Ben Lane liking +20"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0030 on Vic Visitor"));
            Assert.Equal(100f, visitor.Motives.GetValue(CommodityKind.Hygiene));
        }

        [Fact]
        public void ASecondSessionOfHelpLastsAsLongAsTheFirst()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            float[] minutes = new float[2];
            for (int i = 0; i < 2; i++)
            {
                host.Queue(stand, "Tend", child);
                // Elapsed minutes are sampled around each session, so the two durations can be
                // compared exactly.
                float start = SimClock.ElapsedTime(TimeUnit.Minutes);
                Assert.True(host.Run(stand, "GetPsychiatricHelp", visitor));
                minutes[i] = SimClock.ElapsedTime(TimeUnit.Minutes) - start;
            }
            Assert.Equal(minutes[0], minutes[1]);
        }

        [Fact]
        public void OnlyAChildTends()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            // Run without a sim uses the actor, who is not the child, so Tend is refused with
            // OnlyChildrenCanTend.
            Assert.False(host.Run(stand, "Tend"));
            Assert.True(Has(host, "refused: Store/Objects/LemonadeStand:Tend (Store/Objects/LemonadeStand:OnlyChildrenCanTend)"));
        }

        [Fact]
        public void StockingMovesOnlyTheDrinksIngredientsIntoTheStand()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            host.Carry("Lemon");
            host.Carry("Egg");
            // Of the two carried items only the lemon moves; the egg stays in the actor's
            // inventory.
            host.Run(stand, "Stock");
            Assert.Equal("Lemon", stand.Inventory.GetTopStackItems().Single().ObjectInstanceName);
            Assert.Equal("Egg", host.Actor.Inventory.GetTopStackItems().Single().ObjectInstanceName);
        }

        [Fact]
        public void TheSupplyIsShownAndBrowsingBuysNothing()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            Assert.True(host.Run(stand, "CheckSupply"));
            Assert.True(Has(host, "inventory shown: LemonadeStand"));
            host.Queue(stand, "Tend", child);
            // Browsing returns false, and no visitor funds line is traced, so nothing was bought.
            Assert.False(host.Run(stand, "Browse", visitor));
            Assert.False(Has(host, "funds of Visitor"));
        }

        [Fact]
        public void TheDebugStockFillsTheStandAndTheSim()
        {
            GameObject stand;
            Sim child, visitor;
            Host host = Stand(out stand, out child, out visitor);
            host.Debug = true;
            Assert.True(host.Run(stand, "DEBUG_StockLemonadeStand"));
            Assert.True(host.Run(stand, "DEBUG_StockSim"));
            // Each debug stock leaves 12 Ingredient stacks, one set in the stand and one in the
            // sim.
            Assert.Equal(12, stand.Inventory.GetTopStackItems().OfType<Ingredient>().Count());
            Assert.Equal(12, host.Actor.Inventory.GetTopStackItems().OfType<Ingredient>().Count());
        }
    }
}
