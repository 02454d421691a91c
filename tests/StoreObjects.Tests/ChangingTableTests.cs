/*
 * Checks the changing table's bath and diaper change on a host with a given seed and one added
 * baby or toddler. After a single run, the tests read the child's motives and buffs and Ada's
 * liking for the child. The diaper theory ties each seed to its rolled outcome: powder, rash or
 * neither, together with how Ada's own hygiene ends.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ChangingTableTests : HostTest
    {
        /// <summary>
        /// DiaperRash and FreshlyPowdered are raw buff keys passed straight to HasElement.
        /// </summary>
        private const ulong DiaperRash = 11132721365296021555UL;
        private const ulong FreshlyPowdered = 11132721365296021556UL;

        private static Host Table(int seed, CASAgeGenderFlags age, out GameObject table, out Sim child)
        {
            Host host = new Host(2, 1000, seed);
            child = host.AddSim(age);
            table = host.Create("ChangingTable");
            return host;
        }

        [Fact]
        public void ABathPicksUpTheToddlerAndBathesItToFullHygieneInTheTunedTime()
        {
            GameObject table;
            Sim child;
            Host host = Table(0, CASAgeGenderFlags.Toddler, out table, out child);
            Assert.True(host.Run(table, "GiveBath"));
            // A bath raises the toddler's hygiene and fun to 100 and Ada's liking to 45. It is
            // bracketed by the pick-up and put-down lines, and Bathe ends at minute 9.
            Assert.Equal(100f, child.Motives.GetValue(CommodityKind.Hygiene));
            Assert.Equal(100f, child.Motives.GetValue(CommodityKind.Fun));
            Assert.Equal(45f, host.Actor.GetRelationship(child, false).LTR.Liking);
            Assert.True(Has(host, "Ada Lane picked up Cora Lane"));
            Assert.True(Has(host, "[    9 min] ended: Store/Objects/ChangingTable:Bathe (Cora Lane) (succeeded)"));
            Assert.True(Has(host, "Ada Lane put down Cora Lane"));
        }

        /// <summary>
        /// Every row expects bladder 100 and liking 10. Seed 0 rolls neither and seed 1 rolls
        /// powder, each leaving Ada's hygiene at 50. Seed 14 rolls a rash, which drops both
        /// hygienes to -75 and leaves a puddle. Seed 18 rolls neither but leaves Ada's hygiene at
        /// 0.
        /// </summary>
        [Theory]
        [InlineData(0, false, false, 50f)]
        [InlineData(1, true, false, 50f)]
        [InlineData(14, false, true, -75f)]
        [InlineData(18, false, false, 0f)]
        public void ChangingFillsTheBladderAndTheRollsDecideTheRest(int seed, bool powdered, bool rash, float actorHygiene)
        {
            GameObject table;
            Sim child;
            Host host = Table(seed, CASAgeGenderFlags.Baby, out table, out child);
            Assert.True(host.Run(table, "ChangeClothes"));
            Assert.Equal(10f, host.Actor.GetRelationship(child, false).LTR.Liking);
            Assert.Equal(100f, child.Motives.GetValue(CommodityKind.Bladder));
            Assert.Equal(powdered, child.BuffManager.HasElement(FreshlyPowdered));
            Assert.Equal(rash, child.BuffManager.HasElement(DiaperRash));
            Assert.Equal(rash ? -75f : 100f, child.Motives.GetValue(CommodityKind.Hygiene));
            Assert.Equal(actorHygiene, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            Assert.Equal(rash, Has(host, "a puddle on the floor"));
        }

        [Fact]
        public void ABathIsRefusedWithNoBabyOrToddlerOnTheLot()
        {
            Host host = new Host(2, 1000, 0);
            GameObject table = host.Create("ChangingTable");
            // With no baby or toddler added, GiveBath is refused under the BatheMenu... key.
            Assert.False(host.Run(table, "GiveBath"));
            Assert.True(Has(host, "refused: Store/Objects/ChangingTable:BatheMenu..."));
        }
    }
}
