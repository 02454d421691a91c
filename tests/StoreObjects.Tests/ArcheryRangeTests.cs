/*
 * Drives the archery range through the Host harness and checks the results only through host.Trace
 * lines. Each test creates a range, runs or queues interactions named "Name:Variant", then looks
 * for notifications, buffs and dialog text in the trace. Localized text appears as its key
 * followed by its parameters in parentheses. The tests therefore match a key plus a sim's full
 * name and leave the score open. CheckScores runs after a challenge or practice, and its dialog is
 * read as the last "dialog:" line.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ArcheryRangeTests
    {
        /// <summary>
        /// Prefix shared by every localization key these tests look for.
        /// </summary>
        private const string Key = "Store/Objects/ArcheryRange:";

        [Fact]
        public void ChallengeRecordReplacesTheShotsHighScoreAndGivesMarksman()
        {
            Host host = new Host(2, 1000, 2);
            GameObject range = host.Create("ArcheryRange");
            Assert.True(host.Run(range, "Challenge:Basic"));
            // The score is the last parameter, after the name, so only the text up to "Ada Lane, "
            // is fixed.
            Assert.Contains(host.Trace, l => l.Contains("notification: " + Key + "SimHighScore (Ada Lane, "));
            Assert.Contains(host.Trace, l => l.Contains("buff added: 0x4BCF00558BE34460"));
            Assert.True(host.Run(range, "CheckScores"));
            string dialog = host.Trace.Last(l => l.Contains("dialog:"));
            Assert.Contains(Key + "BasicScore (Ada Lane, ", dialog);
            Assert.Contains(Key + "QuickNoScore", dialog);
        }

        [Fact]
        public void ChallengeBelowTheRecordKeepsIt()
        {
            Host host = new Host(2, 1000, 5);
            GameObject range = host.Create("ArcheryRange");
            // Runs Quick challenges until a trace line mentions SimScored, at most 20 times. If
            // none appears, First below throws and the test fails.
            for (int i = 0; i < 20 && !host.Trace.Any(l => l.Contains("SimScored")); i++)
            {
                host.Run(range, "Challenge:Quick");
            }
            string scored = host.Trace.First(l => l.Contains("SimScored"));
            string record = host.Trace.Last(l => l.Contains("SimHighScore"));
            // Reads the number after the last ", " and before the closing parenthesis:
            // "...SimScored (Ada Lane, 37)" gives 37.
            int Score(string line) => int.Parse(line.Substring(line.LastIndexOf(", ") + 2).TrimEnd(')'));
            Assert.True(Score(scored) <= Score(record));
        }

        [Fact]
        public void PracticeRunsItsTimeAndRecordsNoScore()
        {
            Host host = new Host(2, 1000, 1);
            GameObject range = host.Create("ArcheryRange");
            Assert.True(host.Run(range, "Practice:Extreme"));
            Assert.Contains(host.Trace, l => l.Contains("skill added: Athletic"));
            Assert.DoesNotContain(host.Trace, l => l.Contains("SimHighScore"));
            host.Run(range, "CheckScores");
            Assert.Contains(Key + "ExtremeNoScore", host.Trace.Last(l => l.Contains("dialog:")));
        }

        [Fact]
        public void ChallengeIsRefusedWhileAnotherSimUsesTheRange()
        {
            Host host = new Host(2, 1000, 1);
            GameObject range = host.Create("ArcheryRange");
            // The second household sim is queued on the range before Ada's challenge, so the range
            // is already in use when the challenge is tried. The trace then shows both the refusal
            // and that practice ending as succeeded.
            host.Queue(range, "Practice:Basic", host.Household.Sims[1]);
            Assert.False(host.Run(range, "Challenge:Basic"));
            Assert.Contains(host.Trace, l => l.Contains("refused: " + Key + "Basic"));
            Assert.Contains(host.Trace, l => l.Contains("ended: " + Key + "Basic (succeeded)"));
        }
    }
}
