/*
 * Tests the poker table's stakes, two-player settlement, calling another sim over, practice,
 * hacking and watching. The Table helper builds a host with seed 1 and places four chairs around a
 * new table. Tests that need several players queue the other sims' play before running the
 * actor's. Gambling is cast from a number to SkillNames.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PokerTableTests : HostTest
    {
        private const string Key = "Store/Objects/PokerTable:";
        private const SkillNames Gambling = (SkillNames)12874146;

        private static Host Table(int sims, int funds, out GameObject table)
        {
            // Every table built by this helper uses seed 1.
            Host host = new Host(sims, funds, 1);
            table = host.Create("PokerTable");
            host.AddChairs(table, 4);
            return host;
        }

        [Fact]
        public void AStakeSetsTheTablesBuyIn()
        {
            GameObject table;
            Host host = Table(2, 1000, out table);
            // The default stake is 100, and setting 10000 replaces it.
            Assert.True(host.Run(table, "TableStakes:10000"));
            Assert.True(Has(host, "changed: PokerTable.mTableStakes 100 -> 10000"));
        }

        [Fact]
        public void TwoPlayersSettleTheirStakesWithTheDealersPots()
        {
            GameObject table;
            Host host = Table(2, 1000, out table);
            host.Queue(table, "PlayPoker", host.Household.Sims[1]);
            // With seed 1 the second sim wins 30 and the actor loses 20. Both are in one
            // household, so funds end at 1000 - 20 + 30 = 1010.
            Assert.True(host.Run(table, "PlayPoker"));
            Assert.True(Has(host, "notification: " + Key + "GainedFunds (Ben Lane, 30)"));
            Assert.True(Has(host, "notification: " + Key + "LostFunds (Ada Lane, 20)"));
            Assert.True(Has(host, "buff added: HadGoodPokerRun on Ben Lane"));
            Assert.True(Has(host, "buff added: HadBadPokerRun on Ada Lane"));
            Assert.Equal(1010, host.Household.FamilyFunds);
            Assert.True(host.Actor.SkillManager.GetElement(Gambling).SkillPoints > 0);
        }

        [Fact]
        public void ALonePlayerCallsAnotherSimOver()
        {
            GameObject table;
            Host host = Table(2, 1000, out table);
            Assert.True(host.Run(table, "PlayPoker"));
            // Alone at the table, the actor invites the second sim with the default stake of 100
            // and a second value of 0.
            Assert.True(Has(host, "started: " + Key + "PokerStakesWithFunds (100, 0) (Ben Lane)"));
        }

        [Fact]
        public void AStakeAboveTheFundsIsRefused()
        {
            GameObject table;
            Host host = Table(2, 1000, out table);
            host.Run(table, "TableStakes:10000");
            // A stake of 10000 is above the 1000 in funds, so play is refused with a
            // not-enough-money tooltip.
            Assert.False(host.Run(table, "PlayPoker"));
            Assert.True(Has(host, "(" + Key + "NotEnoughMoney (Ada Lane))"));
        }

        [Fact]
        public void PracticeGainsSkillUntilATierAndTakesNoMoney()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            host.CapMinutes = 400;
            // Within a 400-minute cap, practice stops at 3000 skill points and logs that no more
            // skill can be gained this way. Funds stay at 1000.
            Assert.True(host.Run(table, "PracticePokerFace"));
            Assert.Equal(3000f, host.Actor.SkillManager.GetElement(Gambling).SkillPoints);
            Assert.True(Has(host, Key + "CannotGainSkillFromPokerFace (Ada Lane)"));
            Assert.Equal(1000, host.Household.FamilyFunds);
        }

        [Fact]
        public void AComputerWhizHacksTheTableUntilTheNextDay()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            // Hacking is refused without the ComputerWhiz trait. After a good hack it is refused
            // again until a day, 1440 minutes, has passed and the hack resets to None.
            Assert.False(host.Run(table, "HackTable"));
            host.Actor.TraitManager.AddElement(TraitNames.ComputerWhiz);
            Assert.True(host.Run(table, "HackTable"));
            Assert.True(Has(host, Key + "GoodHack (Ada Lane)"));
            Assert.False(host.Run(table, "HackTable"));
            host.Wait(table, 1440);
            Assert.True(Has(host, "PokerTable.mCurrentHack Good -> None"));
        }

        [Fact]
        public void AShockWhileHackingSingesTheHacker()
        {
            // With seed 14, on a table built without the helper's chairs, the hack fails with a
            // shock that leaves the electric singed buff.
            Host host = new Host(1, 1000, 14);
            GameObject table = host.Create("PokerTable");
            host.Actor.TraitManager.AddElement(TraitNames.ComputerWhiz);
            Assert.False(host.Run(table, "HackTable"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffSinged.kHasElectricBuffKey));
        }

        [Fact]
        public void AWatcherLearnsFromTwoPlayers()
        {
            GameObject table;
            Host host = Table(3, 1000, out table);
            host.Queue(table, "PlayPoker", host.Household.Sims[1]);
            host.Queue(table, "PlayPoker", host.Household.Sims[2]);
            // The actor watches two queued players. After 30 more minutes it has 75 gambling skill
            // points.
            host.RunItem(table, "WatchTable~5");
            host.Wait(table, 30);
            Assert.Equal(75f, host.Actor.SkillManager.GetElement(Gambling).SkillPoints);
        }
    }
}
