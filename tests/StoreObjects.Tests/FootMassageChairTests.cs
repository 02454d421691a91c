/*
 * Exercises the foot massage chair's massages, its breaking by sabotage, its repair and upgrade,
 * and tinkering for Handiness. BrokenChair gives the actor the Mischievous trait and retries
 * sabotage, up to 30 times, until the chair reports broken, since success depends on the random
 * seed. Later tests then check that a broken chair refuses use until it is repaired. Key holds the
 * prefix shared by the chair's string keys in the trace.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class FootMassageChairTests : HostTest
    {
        private const string Key = "Store/Objects/FootMassageChair:";


        /// <summary>
        /// Asserts that sabotage succeeded and left its buff, so callers get a broken chair; the
        /// test fails if 30 tries never break it.
        /// </summary>
        private static GameObject BrokenChair(Host host)
        {
            host.Actor.TraitManager.AddElement(TraitNames.Mischievous);
            GameObject chair = host.Create("FootMassageChair");
            for (int i = 0; i < 30 && !chair.Repairable.Broken; i++)
            {
                host.Run(chair, "SabotageChair");
            }
            Assert.True(Has(host, "notification: " + Key + "SabotageSuccess_batch21"));
            Assert.True(Has(host, "buff added: FootMassageChairBrokenByPlayer"));
            return chair;
        }

        [Fact]
        public void QuickMassageRunsItsTimeAndGivesItsBuff()
        {
            Host host = new Host(2, 1000, 0);
            GameObject chair = host.Create("FootMassageChair");
            Assert.True(host.Run(chair, "QuickFootMassage"));
            // The quick massage's buff is added after 20 simulated minutes.
            Assert.Contains(host.Trace, l => l.Contains("[   20 min] buff added: FootMassageChairQuickMassage"));
        }

        [Fact]
        public void DeluxeMassageGivesTheRelaxBuffOnTheHappyAxis()
        {
            Host host = new Host(2, 1000, 0);
            GameObject chair = host.Create("FootMassageChair");
            Assert.True(host.Run(chair, "DeluxeFootMassage"));
            BuffInstance buff = host.Actor.BuffManager.GetElement(BuffNames.FootMassageChairDeluxeMassage);
            // The deluxe buff moves the Happy mood axis by 20, and the footprint field never
            // appears in the trace.
            Assert.Equal(MoodAxis.Happy, buff.mAxisEffected);
            Assert.Equal(20, buff.mEffectValue);
            Assert.False(Has(host, "mMassageFootprintEnabled"));
        }

        [Fact]
        public void ABrokenChairRefusesAMassageUntilItIsRepaired()
        {
            Host host = new Host(2, 1000, 1);
            GameObject chair = BrokenChair(host);
            Assert.False(host.Run(chair, "QuickFootMassage"));
            // A broken chair refuses both a massage and a second sabotage.
            Assert.False(host.Run(chair, "SabotageChair"));
            Assert.True(host.Run(chair, "Repair"));
            Assert.True(Has(host, "FootMassageChair repaired by Ada Lane"));
            // Once the chair is fixed, Repair is refused, and a massage works again.
            Assert.False(host.Run(chair, "Repair"));
            Assert.True(host.Run(chair, "QuickFootMassage"));
        }

        [Fact]
        public void SabotageIsOnlyForAMischievousSim()
        {
            Host host = new Host(2, 1000, 1);
            GameObject chair = host.Create("FootMassageChair");
            Assert.False(host.Run(chair, "SabotageChair"));
            Assert.True(Has(host, "refused: " + Key + "Sabotage_batch21"));
        }

        [Fact]
        public void AnUnbreakableChairCannotBeSabotaged()
        {
            Host host = new Host(2, 1000, 1);
            host.Actor.TraitManager.AddElement(TraitNames.Mischievous);
            GameObject chair = host.Create("FootMassageChair");
            // The upgrade can be applied once; after it, sabotage is refused even for a
            // Mischievous sim.
            Assert.True(host.Run(chair, "UpgradePreventBreakage"));
            Assert.True(chair.Upgradable.Unbreakable);
            Assert.False(host.Run(chair, "UpgradePreventBreakage"));
            Assert.False(host.Run(chair, "SabotageChair"));
        }

        [Fact]
        public void TinkeringGivesHandinessPoints()
        {
            Host host = new Host(2, 1000, 1);
            GameObject chair = host.Create("FootMassageChair");
            host.Run(chair, "Tinker");
            // Only checks that some Handiness points were gained, not how many.
            Assert.True(host.Actor.SkillManager.GetElement(SkillNames.Handiness).SkillPoints > 0);
        }
    }
}
