/*
 * Runs a slot machine on a seeded Host and checks the outcome in three places: the host's trace
 * lines, the household's family funds, and the store gambling skill the player ends up with. Each
 * test builds a fresh Host and creates the machine. The acting sim then plays through Run, while
 * other sims play through Queue followed by RunAll or a later Run. Run's bool is false when the
 * interaction is refused or cannot finish. Skill and Journal read the gambling skill back after
 * play, and localisation keys are matched as they appear inside trace lines.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SlotMachineTests
    {
        private const string Key = "Store/Objects/SlotMachine:";
        /// <summary>
        /// The skill is fetched by this fixed id cast to SkillNames. The first test asserts that
        /// the element stored under it is a GamblingSkillStore, so the id and the type requested in
        /// Skill must stay paired.
        /// </summary>
        private const SkillNames StoreSkill = (SkillNames)12874146;

        private static GamblingSkill.GamblingSkillStore Skill(Sim sim)
        {
            return sim.SkillManager.GetSkill<GamblingSkill.GamblingSkillStore>(StoreSkill);
        }

        /// <summary>
        /// Journal descriptions exist only after CreateSkillJournalInfo fills TrackedStats, so it
        /// is called before the descriptions are read.
        /// </summary>
        private static string[] Journal(Sim sim)
        {
            GamblingSkill.GamblingSkillStore skill = Skill(sim);
            skill.CreateSkillJournalInfo();
            return skill.TrackedStats.Select(s => s.Description).ToArray();
        }

        [Fact]
        public void PlaySlotsTakesTheStakePaysPullsFromTheBankrollAndReturnsTheRest()
        {
            // The household has two sims, 1000 in funds and seed 3. The payout is random, so the
            // test reads it from the trace instead of fixing it.
            Host host = new Host(2, 1000, 3);
            GameObject machine = host.Create("SlotMachine");
            host.Run(machine, "PlaySlots:Medium");
            Assert.Contains(host.Trace, l => l.Contains("funds: -500 (now 500)"));
            string gained = host.Trace.Single(l => l.Contains("FamilyGainedFunds"));
            // The payout is the number after the last comma-space in the FamilyGainedFunds line.
            // For a line ending in 250 and a closing bracket, Substring leaves 250 plus the
            // bracket and TrimEnd removes the bracket, so funds must equal 1000 - 500 + 250 = 750.
            int returned = int.Parse(gained.Substring(gained.LastIndexOf(", ") + 2).TrimEnd(')'));
            Assert.Equal(500 + returned, host.Household.FamilyFunds);
            Assert.IsType<GamblingSkill.GamblingSkillStore>(host.Actor.SkillManager.GetElement(StoreSkill));
            Assert.True(Skill(host.Actor).SkillLevel > 0);
            string[] journal = Journal(host.Actor);
            // A GamesWon entry with count 0 must not appear, and a MoneyLost entry must.
            Assert.DoesNotContain(GamblingSkillJournalKey("GamesWon") + " (0)", journal);
            Assert.Contains(journal, d => d.StartsWith(GamblingSkillJournalKey("MoneyLost")));
        }

        private static string GamblingSkillJournalKey(string name)
        {
            return "Store/Objects/GamblingSkill:" + name;
        }

        [Fact]
        public void LuckyCoinPaysOnePullAndUsesUpTheCoin()
        {
            // The coin play takes no stake, so no negative funds line is written. The 7500 jackpot
            // lands on the untouched 1000, which gives 8500.
            Host host = new Host(2, 1000, 2);
            host.Carry("LuckyCoin");
            GameObject machine = host.Create("SlotMachine");
            host.Run(machine, "PlaySlots:LuckyCoin");
            Assert.DoesNotContain(host.Trace, l => l.Contains("funds: -"));
            Assert.Contains(host.Trace, l => l.Contains("destroyed: LuckyCoin"));
            Assert.Empty(host.Actor.Inventory.GetTopStackItems());
            Assert.Contains(host.Trace, l => l.Contains("notification: " + Key + "WonJackpotWithLuckyCoin (Ada Lane, 7500)"));
            Assert.Equal(8500, host.Household.FamilyFunds);
            // The coin was destroyed, so a second coin play is refused. The refusal names the 1500
            // stake and the missing coin.
            Assert.False(host.Run(machine, "PlaySlots:LuckyCoin"));
            Assert.Contains(host.Trace, l => l.Contains("refused: " + Key + "PlaySlotsLuckyCoinStakes (1500) (" + Key + "NoLuckyCoinAvailable (1500))"));
        }

        [Fact]
        public void PlaySlotsIsRefusedForShortFundsAndForATeen()
        {
            // One sim with 999 in funds is one short of the 1000 high stake, so the high-stakes
            // play is refused with Insufficient Funds.
            Host host = new Host(1, 999, 0);
            Sim teen = host.AddSim(CASAgeGenderFlags.Teen);
            GameObject machine = host.Create("SlotMachine");
            Assert.False(host.Run(machine, "PlaySlots:High"));
            Assert.Contains(host.Trace, l => l.Contains("refused: " + Key + "PlaySlotsHighStakes (1000) (" + Key + "Insufficient Funds)"));
            // The teen's play is queued and run by RunAll. It is refused even at the 100 low
            // stake, and funds stay at 999, so neither refusal charged anything.
            host.Queue(machine, "PlaySlots:Low", teen);
            host.RunAll();
            Assert.Contains(host.Trace, l => l.Contains("refused: " + Key + "PlaySlotsLowStakes (100)"));
            Assert.Equal(999, host.Household.FamilyFunds);
        }

        [Fact]
        public void HackBettersTheOddsOnlyForAHacker()
        {
            Host host = new Host(2, 1000, 1);
            GameObject machine = host.Create("SlotMachine");
            // Without a qualifying trait, the hack is refused outright.
            Assert.False(host.Run(machine, "HackMachine"));
            host.Actor.TraitManager.AddElement(TraitNames.Evil);
            // A hack succeeds only by chance, so it is retried up to 20 times until the
            // HackedBetterOdds line appears. Every attempt must still be accepted, and the bound
            // keeps the loop finite if the line never shows.
            for (int i = 0; i < 20 && !host.Trace.Any(l => l.Contains("HackedBetterOdds")); i++)
            {
                Assert.True(host.Run(machine, "HackMachine"));
            }
            Assert.Contains(host.Trace, l => l.Contains("changed: SlotMachine.mIsHacked False -> True"));
            // Once the machine is hacked, both a second hack and a sabotage are refused.
            Assert.False(host.Run(machine, "HackMachine"));
            Assert.False(host.Run(machine, "SabotageMachine"));
        }

        [Fact]
        public void SabotageWorsensTheOddsForASpecialSnowflake()
        {
            Host host = new Host(2, 1000, 1);
            host.Actor.TraitManager.AddElement(TraitNames.SpecialSnowflake);
            GameObject machine = host.Create("SlotMachine");
            // Same bounded retry as the hack test, stopping once the SabotagedWorseOdds line
            // appears.
            for (int i = 0; i < 20 && !host.Trace.Any(l => l.Contains("SabotagedWorseOdds")); i++)
            {
                Assert.True(host.Run(machine, "SabotageMachine"));
            }
            Assert.Contains(host.Trace, l => l.Contains("changed: SlotMachine.mIsSabotaged False -> True"));
        }

        [Fact]
        public void WatchingAPlayerForAnHourDistractsThePlayer()
        {
            Host host = new Host(2, 1000, 2);
            host.CapMinutes = 120;
            GameObject machine = host.Create("SlotMachine");
            Sim player = host.Household.Sims[1];
            // Watching needs someone playing, so the second sim's medium-stakes play is queued
            // before the actor runs WatchMachine. The watch must leave that player's
            // DistractionLevel above zero.
            host.Queue(machine, "PlaySlots:Medium", player);
            Assert.True(host.Run(machine, "WatchMachine"));
            Assert.True(Skill(player).DistractionLevel > 0f);
        }

        [Fact]
        public void WatchIsRefusedWhenNobodyPlays()
        {
            Host host = new Host(2, 1000, 2);
            GameObject machine = host.Create("SlotMachine");
            // With nobody queued at the machine, the watch is refused.
            Assert.False(host.Run(machine, "WatchMachine"));
        }
    }
}
