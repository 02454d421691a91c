/*
 * Tests the SleepPodFuture. Super sleep runs to rest and gives a buff, and super nap gives Napping
 * half an hour in. A sleepwave choice is stored and cannot be chosen again. Sabotage needs
 * NappingImpaired and a pod that can still break, and a broken pod refuses sleep until Repair.
 * Tinkering gives Handiness points.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SleepPodFutureTests : HostTest
    {
        /// <summary>
        /// Prefix put before this object's interaction and reason names in the expected trace text.
        /// </summary>
        private const string Key = "Store/Objects/SleepPodFuture:";


        [Fact]
        public void SuperSleepRunsToRestAndGivesTheBedBuff()
        {
            Host host = new Host(2, 1000, 0);
            // A 600-minute cap leaves room for the sleep to run to rest.
            host.CapMinutes = 600;
            GameObject pod = host.Create("SleepPodFuture");
            Assert.True(host.Run(pod, "SuperSleepTM"));
            // The buff is checked by a raw BuffNames value.
            Assert.True(host.Actor.BuffManager.HasElement((BuffNames)13271263770231523824));
        }

        [Fact]
        public void SuperNapGivesNappingAfterHalfANap()
        {
            Host host = new Host(2, 1000, 0);
            GameObject pod = host.Create("SleepPodFuture");
            Assert.True(host.Run(pod, "SuperNapTM"));
            // Napping must be added at minute 30; the host's Trace lines are searched directly
            // here.
            Assert.Contains(host.Trace, l => l.Contains("[   30 min] buff added: Napping"));
        }

        [Fact]
        public void SelectSleepwaveKeepsTheChoiceAndRefusesItAgain()
        {
            Host host = new Host(2, 1000, 0);
            GameObject pod = host.Create("SleepPodFuture");
            Assert.True(host.Run(pod, "SelectSleepwave:WhiteNoise"));
            // WhiteNoise changes mSelectedSound from -1 to 3. Choosing it again is refused with
            // SelectSleepwaveSelected.
            Assert.True(Has(host, "changed: SleepPodFuture.mSelectedSound -1 -> 3"));
            Assert.False(host.Run(pod, "SelectSleepwave:WhiteNoise"));
            Assert.True(Has(host, Key + "SelectSleepwaveSelected"));
        }

        [Fact]
        public void ABrokenPodRefusesSleepUntilItIsRepaired()
        {
            Host host = new Host(2, 1000, 2);
            host.Actor.TraitManager.AddElement(TraitNames.NappingImpaired);
            GameObject pod = host.Create("SleepPodFuture");
            // Sabotage is retried up to 30 times and stops as soon as the pod is broken, since one
            // attempt may not break it.
            for (int i = 0; i < 30 && !pod.Repairable.Broken; i++)
            {
                host.Run(pod, "SabotageBed");
            }
            Assert.True(Has(host, "notification: " + Key + "SabotageSuccess"));
            Assert.True(Has(host, "buff added: FeelingGuilty"));
            Assert.False(host.Run(pod, "SuperSleepTM"));
            // The refusal line nests the SuperSleepBroken reason inside the SuperSleep entry.
            Assert.True(Has(host, "refused: " + Key + "SuperSleep (" + Key + "SuperSleepBroken (Ada Lane))"));
            Assert.True(host.Run(pod, "Repair"));
            Assert.False(pod.Repairable.Broken);
            // After Repair the pod is usable again, shown by a successful nap.
            Assert.True(host.Run(pod, "SuperNapTM"));
        }

        [Fact]
        public void SabotageNeedsNappingImpairedAndABreakablePod()
        {
            Host host = new Host(2, 1000, 0);
            GameObject pod = host.Create("SleepPodFuture");
            // Sabotage fails without NappingImpaired. It also fails once PreventBreakage is
            // applied, and that upgrade cannot be applied a second time.
            Assert.False(host.Run(pod, "SabotageBed"));
            host.Actor.TraitManager.AddElement(TraitNames.NappingImpaired);
            Assert.True(host.Run(pod, "UpgradePreventBreakage"));
            Assert.False(host.Run(pod, "SabotageBed"));
            Assert.False(host.Run(pod, "UpgradePreventBreakage"));
        }

        [Fact]
        public void TinkeringGivesHandinessPoints()
        {
            Host host = new Host(2, 1000, 0);
            GameObject pod = host.Create("SleepPodFuture");
            // The run's result is not asserted; only Handiness points above zero are checked.
            host.Run(pod, "Tinker");
            Assert.True(host.Actor.SkillManager.GetElement(SkillNames.Handiness).SkillPoints > 0);
        }
    }
}
