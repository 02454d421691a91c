/*
 * Tests the RouletteTable through Table, which builds a seeded host with a 120-minute cap, creates
 * the table and seats four chairs. The seed decides the outcome: seed 1 wins a 100 stake, seed 0
 * loses it, and seeds 1 and 3 give the two hack results. The tests cover stakes and payouts,
 * fortune buffs, skill gain from playing and from watching, refusing stakes above funds, and a
 * hack that needs a trait and cannot be repeated.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class RouletteTableTests : HostTest
    {
        private const string Key = "Store/Objects/RouletteTable:";
        /// <summary>
        /// Both ids are raw casts to the enum types; the tests use them only through these names.
        /// </summary>
        private const SkillNames Gambling = (SkillNames)12874146;
        private const TraitNames Hacker = (TraitNames)0x04C800171BD46A00;

        /// <summary>
        /// The host is returned and the table comes back through the out parameter, so callers can
        /// run interactions on both.
        /// </summary>
        private static Host Table(int seed, out GameObject table)
        {
            Host host = new Host(2, 1000, seed);
            host.CapMinutes = 120;
            table = host.Create("RouletteTable");
            host.AddChairs(table, 4);
            return host;
        }

        [Fact]
        public void AStakeIsPlayedOutAndWhatIsLeftPaidBackWithAFortuneBuff()
        {
            GameObject table;
            Host host = Table(1, out table);
            Assert.True(host.Run(table, "PlayRoulette:100"));
            // The 100 stake leaves funds at minute 0 (1000 to 900). A payback of 140 then leaves
            // 1140, a net gain of 40.
            Assert.True(Has(host, "[    0 min] funds: -100 (now 900)"));
            Assert.True(Has(host, "notification: " + Key + "GainedFunds (Ada Lane, 140)"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.FortuneAfterWin));
            Assert.Equal(1140, host.Household.FamilyFunds);
            Assert.True(host.Actor.SkillManager.GetElement(Gambling).SkillPoints > 0);
            // Reassigning host starts a fresh table on seed 0, where the same stake is lost in
            // full.
            host = Table(0, out table);
            host.Run(table, "PlayRoulette:100");
            Assert.True(Has(host, "notification: " + Key + "LostFunds (Ada Lane, 100)"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.FortuneAfterLoss));
        }

        [Fact]
        public void PracticeMovesNoMoney()
        {
            GameObject table;
            Host host = Table(1, out table);
            // NotForMoney leaves funds at 1000 but still creates the skill element.
            Assert.True(host.Run(table, "PlayRoulette:NotForMoney"));
            Assert.Equal(1000, host.Household.FamilyFunds);
            Assert.NotNull(host.Actor.SkillManager.GetElement(Gambling));
        }

        [Fact]
        public void AStakeAboveTheFundsIsRefused()
        {
            GameObject table;
            Host host = Table(1, out table);
            // The stake in parentheses is 10000, above the 1000 in funds, so the play is refused
            // with NotEnoughMoney.
            Assert.False(host.Run(table, "PlayRoulette:(10000)"));
            Assert.True(Has(host, "(" + Key + "NotEnoughMoney (Ada Lane))"));
        }

        [Theory]
        [InlineData(1, "GoodHack")]
        [InlineData(3, "BadHack")]
        public void AHackerHacksTheTable(int seed, string notice)
        {
            GameObject table;
            Host host = Table(seed, out table);
            // The first HackTable fails without the trait. After one successful hack the third
            // call is refused, so the same table cannot be hacked twice.
            Assert.False(host.Run(table, "HackTable"));
            host.Actor.TraitManager.AddElement(Hacker);
            Assert.True(host.Run(table, "HackTable"));
            Assert.True(Has(host, notice));
            Assert.False(host.Run(table, "HackTable"));
        }

        [Fact]
        public void AWatcherLearnsFromAPlayer()
        {
            GameObject table;
            Host host = Table(1, out table);
            // The second sim's play is queued before the actor watches, and the watcher ends with
            // exactly 75 skill points.
            host.Queue(table, "PlayRoulette:(100)", host.Household.Sims[1]);
            Assert.True(host.Run(table, "WatchTable"));
            Assert.Equal(75f, host.Actor.SkillManager.GetElement(Gambling).SkillPoints);
        }
    }
}
