/*
 * Checks the blackjack table's betting, practice, hacking, sabotage and watching. Table builds a
 * host with the given funds and seed, turns Debug on and sets four chairs around the table.
 * DEBUG_SetPlayerResult then fixes a hand's outcome, so the money checks do not depend on the
 * cards. For hacking and sabotage the seed chooses between the two outcomes, and FamilyFunds and
 * the Gambling skill points show the effect.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BlackjackTableTests : HostTest
    {
        private const string Key = "Store/Objects/BlackjackTable:";
        /// <summary>
        /// Gambling is a SkillNames value cast from a raw number. GetElement on it expects that
        /// play has already added the skill.
        /// </summary>
        private const SkillNames Gambling = (SkillNames)12874146;

        private static Host Table(int seed, int funds, out GameObject table)
        {
            // funds goes in as the second Host argument and seed as the third. Debug is set on
            // every table host, including tests that run no DEBUG_ interaction.
            Host host = new Host(2, funds, seed);
            host.Debug = true;
            table = host.Create("BlackjackTable");
            host.AddChairs(table, 4);
            return host;
        }

        [Fact]
        public void ForcedWinsPayTheStakeBackWithAGain()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            Assert.True(host.Run(table, "DEBUG_SetPlayerResult:Win"));
            Assert.True(host.Run(table, "PlayBlackjack:(100)"));
            // Staking 100 on a forced win leaves funds at 1150, which is 150 above the starting
            // 1000 and matches the amount in the GainedFunds notification.
            Assert.True(Has(host, "notification: " + Key + "GainedFunds (Ada Lane, 150)"));
            Assert.Equal(1150, host.Household.FamilyFunds);
            Assert.True(host.Actor.SkillManager.GetElement(Gambling).SkillPoints > 0);
        }

        [Fact]
        public void AForcedPushCostsNothing()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            Assert.True(host.Run(table, "DEBUG_SetPlayerResult:Push"));
            Assert.True(host.Run(table, "PlayBlackjack:(100)"));
            // A forced push must leave funds exactly at the starting 1000.
            Assert.Equal(1000, host.Household.FamilyFunds);
        }

        [Fact]
        public void PracticeMovesNoMoney()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            Assert.True(host.Run(table, "PlayBlackjack:NotForMoney"));
            Assert.Equal(1000, host.Household.FamilyFunds);
        }

        [Fact]
        public void AStakeAboveTheFundsIsRefused()
        {
            GameObject table;
            Host host = Table(1, 50, out table);
            // Funds of 50 are below the 100 stake, so play is refused with NotEnoughMoney.
            Assert.False(host.Run(table, "PlayBlackjack:(100)"));
            Assert.True(Has(host, "(" + Key + "NotEnoughMoney (Ada Lane))"));
        }

        [Theory]
        [InlineData(1, "GoodHack")]
        [InlineData(3, "BadHack")]
        public void AComputerSavvySimHacksTheTable(int seed, string notice)
        {
            GameObject table;
            Host host = Table(seed, 1000, out table);
            // Without the ComputerSavvy trait HackTable is refused. Once the trait is added, seed
            // 1 gives GoodHack and seed 3 gives BadHack.
            Assert.False(host.Run(table, "HackTable"));
            host.Actor.TraitManager.AddElement(TraitNames.ComputerSavvy);
            Assert.True(host.Run(table, "HackTable"));
            Assert.True(Has(host, Key + notice));
        }

        [Theory]
        [InlineData(1, "FailedSabotage")]
        [InlineData(2, "SuccessSabotage")]
        public void AClumsySimSabotagesTheTable(int seed, string notice)
        {
            GameObject table;
            Host host = Table(seed, 1000, out table);
            host.Actor.TraitManager.AddElement(TraitNames.Clumsy);
            // With the Clumsy trait both rows run, and seed 1 gives FailedSabotage while seed 2
            // gives SuccessSabotage.
            Assert.True(host.Run(table, "SabotageTable"));
            Assert.True(Has(host, Key + notice));
        }

        [Fact]
        public void AWatcherLearnsFromAPlayer()
        {
            GameObject table;
            Host host = Table(1, 1000, out table);
            // Sims[1] is queued to play for 100 while Ada watches. The watch ends at minute 11 and
            // leaves Ada with 75 Gambling points.
            host.Queue(table, "PlayBlackjack:(100)", host.Household.Sims[1]);
            host.CapMinutes = 200;
            Assert.True(host.Run(table, "WatchTable"));
            Assert.True(Has(host, "[   11 min] ended: " + Key + "WatchTable (Ada Lane) (succeeded)"));
            Assert.Equal(75f, host.Actor.SkillManager.GetElement(Gambling).SkillPoints);
        }
    }
}
