/*
 * Checks the massage table through a scripted host. Each test builds a household from a sim count,
 * funds and a seed, creates the table, runs one interaction string and asserts on the logged
 * outcome. The seed decides whether a massage succeeds or fails. The romantic case shows that a
 * relationship state has to be set before that massage is accepted.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class MassageTableTests : HostTest
    {
        [Fact]
        public void AVisitorPaysForAMassageAndIsRelaxed()
        {
            // One household sim plus a visitor. The visitor pays, so the household gains 50 (1000
            // -> 1050) while the visitor's own funds drop by the same 50 (1000 -> 950).
            Host host = new Host(1, 1000, 0);
            host.AddVisitor();
            GameObject table = host.Create("MassageTable");
            host.Run(table, "GiveGet:Give:Swedish");
            Assert.True(Has(host, "funds: +50 (now 1050)"));
            Assert.True(Has(host, "funds of Visitor: -50 (now 950)"));
            Assert.True(Has(host, "buff added: 0xFD3D001E7A4A01E0 on Vic Visitor"));
            Assert.True(Has(host, "mood Confident +50 on Vic Visitor"));
            // "+10 (now 20)" means the pair starts this massage at a liking of 10.
            Assert.True(Has(host, "relationship: Vic Visitor and Ada Lane liking +10 (now 20)"));
        }

        [Fact]
        public void AFailedHotStoneBurnsAndCostsLiking()
        {
            // With seed 1 the hot stone massage fails, which logs a buff on the receiver and a
            // liking loss toward the giver.
            Host host = new Host(2, 1000, 1);
            GameObject table = host.Create("MassageTable");
            host.Run(table, "GiveGet:Give:HotStone");
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0020 on Ben Lane"));
            Assert.True(Has(host, "relationship: Ben Lane and Ada Lane liking -10"));
        }

        [Fact]
        public void ARomanticMassageNeedsARomance()
        {
            Host host = new Host(2, 1000, 0);
            GameObject table = host.Create("MassageTable");
            host.Run(table, "GiveGet:Get:Romantic");
            Assert.True(Has(host, "notification: Store/Objects/MassageTable:InvalidRomanticMassage"));
            // The refused run must not start the receiving interaction at all.
            Assert.False(Has(host, "GetMassage"));
            Sim ben = host.Household.Sims[1];
            // Forcing the long-term state to Crush is enough for the same romantic request to be
            // accepted on the second run, which also grants the GoodGenes trait.
            Relationship.Get(host.Actor, ben, true).LTR.ForceChangeState(LongTermRelationshipTypes.Crush);
            host.Run(table, "GiveGet:Get:Romantic");
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF001B on Ada Lane"));
            Assert.True(host.Actor.TraitManager.HasElement(TraitNames.GoodGenes));
        }
    }
}
