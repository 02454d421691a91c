/*
 * Tests the plain pinball machine's high scores, turn-taking, joining and sabotage. Scores are
 * read back by taking the last trace line that carries the ViewHighScores player key and checking
 * its text. Sabotage needs the Evil trait and, since it does not always succeed, is retried in a
 * bounded loop.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PinballMachineTests : HostTest
    {
        /// <summary>
        /// Unlike the decades key, this one has no trailing separator, so callers add "/" or
        /// "/Play:" themselves.
        /// </summary>
        private const string Key = "Store/Objects/PinballMachine";


        [Fact]
        public void ASkilledSoloGameEntersTheHighScores()
        {
            Host host = new Host(2, 1000, 1);
            // Maximum gaming skill with seed 1 gives a solo score of 660.
            host.Actor.SkillManager.AddElement(SkillNames.VideoGaming).SkillLevel = 10;
            GameObject machine = host.Create("PinballMachine");
            Assert.True(host.Run(machine, "Play"));
            Assert.True(host.Run(machine, "ViewHighScores"));
            string scores = host.Trace.Last(l => l.Contains(Key + "/ViewHighScores:Player"));
            Assert.Contains("\nAda Lane            660\n", scores);
            // The score text must split into exactly 13 pieces on newlines.
            Assert.Equal(13, scores.Split('\n').Length);
        }

        [Fact]
        public void TwoPlayersTakeTurnsAndLikeEachOtherMoreAtTheEnd()
        {
            Host host = new Host(2, 1000, 5);
            GameObject machine = host.Create("PinballMachine");
            Assert.True(host.Run(machine, "PlayWith"));
            // Each player starts at least two turns. Liking rises by 5, from zero to 5, once the
            // game ends.
            Assert.True(host.Trace.Count(l => l.Contains("started: Play (Ada Lane)")) >= 2);
            Assert.True(host.Trace.Count(l => l.Contains("started: Play (Ben Lane)")) >= 2);
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking +5 (now 5)"));
        }

        [Fact]
        public void JoiningASoloPlayerTurnsItIntoATwoPlayerGame()
        {
            Host host = new Host(2, 1000, 2);
            GameObject machine = host.Create("PinballMachine");
            host.Queue(machine, "Play", host.Household.Sims[1]);
            Assert.True(host.Run(machine, "Join"));
            Assert.True(Has(host, "started: PlayWith (Ada Lane)"));
            // Joining makes the actor play the two-player game while the former solo player
            // watches. A second join is then refused.
            Assert.True(Has(host, "started: Watch (Ben Lane)"));
            Assert.False(host.Run(machine, "Join"));
        }

        [Fact]
        public void ASabotagedMachineRefusesPlayUntilRepaired()
        {
            Host host = new Host(2, 1000, 1);
            GameObject machine = host.Create("PinballMachine");
            // Without the Evil trait, sabotage is refused.
            Assert.False(host.Run(machine, "SabotagePinballMachine"));
            host.Actor.TraitManager.AddElement(TraitNames.Evil);
            // Sabotage does not always succeed, so up to 30 tries are made. The loop stops as soon
            // as the machine is broken.
            for (int i = 0; i < 30 && !machine.Repairable.Broken; i++)
            {
                host.Run(machine, "SabotagePinballMachine");
            }
            Assert.True(Has(host, "notification: " + Key + "/Sabotage:SabotageSuccess"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Sabotaged));
            Assert.False(host.Run(machine, "Play"));
            Assert.True(Has(host, "(" + Key + "/Play:PinballMachineBrokenGreyedOutTooltip (Ada Lane))"));
            // While the machine is broken, the high scores are refused as well. After the repair,
            // play is accepted again.
            Assert.False(host.Run(machine, "ViewHighScores"));
            Assert.True(host.Run(machine, "Repair"));
            Assert.True(host.Run(machine, "Play"));
        }
    }
}
