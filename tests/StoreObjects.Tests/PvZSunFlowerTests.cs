/*
 * Tests the PvZSunFlower store object and its nested PvZSun on a host with two sims, 1000 funds
 * and seed 1. Creating the flower applies HappyMagic to the actor straight away. Graaiins is
 * refused until the actor carries Unicorn_UnicornInfected, and after it runs the flower becomes a
 * dirt pile. Picking up a sun fills the actor's inventory, and waiting on the flower makes it grow
 * suns. Each test builds its own Host, so the tests share no state.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PvZSunFlowerTests : HostTest
    {
        /// <summary>
        /// Prefix that the expected trace strings put before this object's interaction and reason
        /// names; it ends in a colon, so names are appended directly.
        /// </summary>
        private const string Key = "Store/Objects/PvZSunFlower:";

        [Fact]
        public void TheFlowerMakesTheLotHappyAndDancesForAQuarterHour()
        {
            Host host = new Host(2, 1000, 1);
            GameObject flower = host.Create("PvZSunFlower");
            // An effect value of 40 is read right after Create with no interaction run, so the
            // flower must apply HappyMagic as it is created.
            Assert.Equal(40, host.Actor.BuffManager.GetElement(BuffNames.HappyMagic).mEffectValue);
            Assert.True(host.Run(flower, "Dance"));
            // The padded "[   15 min]" stamp is matched as written, so the dance must end exactly
            // 15 minutes in and be reported as succeeded.
            Assert.True(Has(host, "[   15 min] ended: " + Key + "Dance (Ada Lane) (succeeded)"));
        }

        [Fact]
        public void AZombieScratchBreaksTheFlowerIntoADirtPile()
        {
            Host host = new Host(2, 1000, 1);
            GameObject flower = host.Create("PvZSunFlower");
            // Without the infection buff, Graaiins fails and leaves a "refused:" line; adding
            // Unicorn_UnicornInfected is the only change before the same call succeeds.
            Assert.False(host.Run(flower, "Graaiins"));
            Assert.True(Has(host, "refused: " + Key + "Graaiins (Ada Lane)"));
            host.Actor.BuffManager.AddElement(BuffNames.Unicorn_UnicornInfected, Origin.None);
            Assert.True(host.Run(flower, "Graaiins"));
            Assert.Equal("dirtPile", flower.GeometryState);
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Nauseous));
            // The second household sim has lost HappyMagic once the flower is a dirt pile, so the
            // buff depends on the flower being intact.
            Assert.False(host.Household.Sims[1].BuffManager.HasElement(BuffNames.HappyMagic));
        }

        [Fact]
        public void PickingUpASunTakesTheNextOneAndCheersTheSim()
        {
            Host host = new Host(2, 1000, 1);
            GameObject sun = host.Create("PvZSun");
            // A second sun is placed before PickUp. Two top stack items afterwards show that
            // picking up one sun also collects the placed one.
            host.Place("PvZSun");
            Assert.True(host.Run(sun, "PickUp"));
            Assert.Equal(2, host.Actor.Inventory.GetTopStackItems().Length);
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.HappyMagic));
        }

        [Fact]
        public void TheFlowerGrowsASunEveryFiveHoursAndTwoBesideAPeaShooter()
        {
            Host host = new Host(2, 1000, 1);
            GameObject flower = host.Create("PvZSunFlower");
            // 300 minutes of waiting gives one sun. After a PvZPeaShooter is placed, another 300
            // minutes brings the count from 1 to 3, so the flower grows two suns in that span.
            host.Wait(flower, 300);
            Assert.Single(host.Lot.GetObjects<PvZSunFlower.PvZSun>());
            host.Place("PvZPeaShooter");
            host.Wait(flower, 300);
            Assert.Equal(3, host.Lot.GetObjects<PvZSunFlower.PvZSun>().Length);
        }
    }
}
