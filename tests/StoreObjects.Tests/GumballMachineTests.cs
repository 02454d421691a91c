/*
 * Tests the gumball machine's purchase, stock, breaking, repair, refill and sabotage, checking
 * charges and field changes in the host's trace. KickUntilBroken kicks up to 50 times until a kick
 * breaks the machine, which empties it, so the refill tests start from an empty, repaired machine.
 * The assembly attribute below turns off xUnit's parallel test runs for the whole test assembly,
 * so tests run one after another.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StoreObjects.Tests
{
    public class GumballMachineTests : HostTest
    {

        /// <summary>Kicks until a kick breaks the machine, which empties it.</summary>
        private static void KickUntilBroken(Host host, GameObject machine)
        {
            // Each kick must itself succeed; the loop stops as soon as the break appears in the
            // trace, and the assert after it fails the test if 50 kicks never break it.
            for (int i = 0; i < 50 && !Has(host, "GumballMachine broke"); i++)
            {
                Assert.True(host.Run(machine, "KickMachine"));
            }
            Assert.True(Has(host, "GumballMachine broke"));
        }

        [Fact]
        public void GetGumballChargesTakesStockAndGivesRepeatBuyerABuff()
        {
            Host host = new Host(2, 1000, 1);
            GameObject machine = host.Create("GumballMachine");
            Assert.True(host.Run(machine, "GetGumball"));
            // One gumball costs 1 from the 1000 in funds.
            Assert.Contains(host.Trace, line => line.Contains("funds: -1 (now 999)"));
            // A purchase leaves 29 or 28 of the 30-ball stock, so either change passes.
            Assert.True(Has(host, "mNumGumballsLeft 30 -> 29") || Has(host, "mNumGumballsLeft 30 -> 28"));
            Assert.False(Has(host, "buff added"));
            host.Run(machine, "GetGumball");
            host.Run(machine, "GetGumball");
            // The third purchase is the one that adds the buff.
            Assert.True(Has(host, "buff added"));
        }

        [Fact]
        public void EmptyMachineRefusesGetGumballAndRefillFillsItForItsCost()
        {
            Host host = new Host(2, 1000, 2);
            GameObject machine = host.Create("GumballMachine");
            KickUntilBroken(host, machine);
            Assert.False(host.Run(machine, "GetGumball"));
            Assert.True(host.Run(machine, "Repair"));
            Assert.True(Has(host, "GumballMachine repaired"));
            // The trace is cleared so that the refusal checked next comes from the repaired but
            // empty machine, not from before the repair.
            host.Trace.Clear();
            Assert.False(host.Run(machine, "GetGumball"));
            Assert.True(Has(host, "refused: Store/Objects/GumballMachine:GetGumball"));
            Assert.True(host.Run(machine, "RefillMachine"));
            Assert.True(Has(host, "funds: -100"));
            // Refill costs 100 and sets the stock from 0 to 30.
            Assert.True(Has(host, "mNumGumballsLeft 0 -> 30"));
            Assert.True(host.Run(machine, "GetGumball"));
        }

        [Fact]
        public void RefillIsRefusedWhenFundsFallShortButTakesExactFunds()
        {
            Host host = new Host(2, 100, 2);
            GameObject machine = host.Create("GumballMachine");
            KickUntilBroken(host, machine);
            host.Run(machine, "Repair");
            // 99 is one short of the 100 refill cost; exactly 100 is accepted and leaves funds at
            // 0.
            host.Household.FamilyFunds = 99;
            Assert.False(host.Run(machine, "RefillMachine"));
            host.Household.FamilyFunds = 100;
            Assert.True(host.Run(machine, "RefillMachine"));
            Assert.Equal(0, host.Household.FamilyFunds);
        }

        [Fact]
        public void SabotageBreaksTheMachineOnTheNextPurchase()
        {
            Host host = new Host(2, 1000, 4);
            // The MustachioedNPC trait makes sabotage available, and it is retried up to 40 times
            // because success is random.
            host.Actor.TraitManager.AddElement(TraitNames.MustachioedNPC);
            GameObject machine = host.Create("GumballMachine");
            for (int i = 0; i < 40 && !Has(host, "SabotageSuccess"); i++)
            {
                host.Run(machine, "SabotageGumball");
            }
            Assert.True(Has(host, "SabotageSuccess"));
            // Sabotage alone does not break the machine; the next purchase does, and the stock
            // drops to 0.
            Assert.False(Has(host, "GumballMachine broke"));
            Assert.True(host.Run(machine, "GetGumball"));
            Assert.True(Has(host, "GumballMachine broke"));
            Assert.True(Has(host, "-> 0"));
        }

        [Fact]
        public void SabotageIsOnlyOfferedToMustachioedSims()
        {
            Host host = new Host(2, 1000, 0);
            GameObject machine = host.Create("GumballMachine");
            Assert.False(host.Run(machine, "SabotageGumball"));
            // Without the trait, the listing still shows sabotage but marks its test as failing.
            Assert.Contains("SabotageGumball: Store/Objects/GumballMachine:Sabotage [test fails]", host.Listing(machine));
        }
    }
}
