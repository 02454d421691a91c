/*
 * Checks the baby monitor's calls in a simulated household. Each test builds a nursery through
 * Nursery, runs one of the monitor's calls, and then reads the host's record with Has for
 * relationship, refusal and interaction-end lines. Calls that need a condition are first run
 * without it and then run again with it, so a single test shows both the refusal and the answer.
 * The conditions are a diaper that needs changing, a rocking chair and a second monitor.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BabyMonitorTests : HostTest
    {
        private const string Key = "Store/Objects/BabyMonitor:";

        /// <summary>
        /// Builds a host, adds one sim of the given age and places each named object, and only then
        /// creates the monitor handed back through monitor. Passing "BabyMonitor" in places puts a
        /// second monitor on the lot, and ACallNeedsAnotherPoweredMonitor shows that a call fails
        /// without one. With no places, the returned monitor is the only object this helper adds.
        /// </summary>
        private static Host Nursery(CASAgeGenderFlags age, out GameObject monitor, params string[] places)
        {
            Host host = new Host(2, 1000, 1);
            host.AddSim(age);
            foreach (string place in places)
            {
                host.Place(place);
            }
            monitor = host.Create("BabyMonitor");
            return host;
        }

        [Theory]
        [InlineData("Toddler", "SocialNeeds", "TossInAir")]
        [InlineData("Toddler", "TeachWalking", "TeachToWalk")]
        [InlineData("Toddler", "TeachTalking", "TeachToTalk")]
        [InlineData("Toddler", "FeedMe", "FeedOnFloor")]
        [InlineData("Baby", "BurritoSocialNeeds", "Snuggle")]
        [InlineData("Baby", "BurritoFeedMe", "GiveBottle")]
        public void AGrownSimAnswersTheCallWithTheChildsInteraction(string age, string call, string answer)
        {
            GameObject monitor;
            // Enum.Parse turns the InlineData age text into a CASAgeGenderFlags value and throws
            // if the text names no member, so a misspelt age fails the test before the host runs
            // anything.
            Host host = Nursery((CASAgeGenderFlags)System.Enum.Parse(typeof(CASAgeGenderFlags), age), out monitor, "BabyMonitor");
            host.RunItem(monitor, call + "@3");
            // Every row expects the same +5 liking between Ada and Cora, so only the name of the
            // ending interaction differs from row to row.
            Assert.True(Has(host, "relationship: Ada Lane and Cora Lane liking +5"));
            Assert.True(Has(host, "ended: " + answer + " (succeeded)"));
        }

        [Theory]
        [InlineData("Toddler", "ChangeDiaper")]
        [InlineData("Baby", "BurritoChangeDiaper")]
        public void ADiaperIsChangedOnlyWhenItNeedsIt(string age, string call)
        {
            GameObject monitor;
            Host host = Nursery((CASAgeGenderFlags)System.Enum.Parse(typeof(CASAgeGenderFlags), age), out monitor, "BabyMonitor");
            host.RunItem(monitor, call + "@3");
            // This first run comes before any buff is added, so it must be refused with the
            // ChangeMe key.
            Assert.True(Has(host, "refused: " + Key + "ChangeMe"));
            // Adding NeedsChange to Sims[2] is the only change between the refused run and the run
            // that must succeed, which ties the refusal to that buff alone.
            host.Household.Sims[2].BuffManager.AddElement(BuffNames.NeedsChange, Origin.None);
            host.RunItem(monitor, call + "@3");
            Assert.True(Has(host, "ended: ChangeDiaper (succeeded)"));
        }

        [Theory]
        [InlineData("Toddler", "RockMe")]
        [InlineData("Baby", "BurritoRockMe")]
        public void ARockingChairIsNeededToRockTheChild(string age, string call)
        {
            GameObject monitor;
            Host host = Nursery((CASAgeGenderFlags)System.Enum.Parse(typeof(CASAgeGenderFlags), age), out monitor, "BabyMonitor");
            host.RunItem(monitor, call + "@3");
            // Without a chair RockWith must not even start, so the test checks for the absence of
            // the start line rather than for a failed end.
            Assert.False(Has(host, "started: RockWith"));
            host.Place("RockingChair");
            host.RunItem(monitor, call + "@3");
            Assert.True(Has(host, "ended: RockWith (succeeded)"));
        }

        [Fact]
        public void TwoToddlersPlayPeekABoo()
        {
            GameObject monitor;
            Host host = Nursery(CASAgeGenderFlags.Toddler, out monitor, "BabyMonitor");
            host.AddSim(CASAgeGenderFlags.Toddler);
            // CapMinutes bounds the run at 90 minutes. The expected "+5 (now 60)" implies the two
            // toddlers' liking stood at 55 before the game.
            host.CapMinutes = 90;
            host.RunItem(monitor, "SocialNeeds@3");
            Assert.True(Has(host, "relationship: Cora Lane and Dan Lane liking +5 (now 60)"));
            Assert.True(Has(host, "ended: Gameplay/ActorSystems/Children:PlayPeekAboo (Cora Lane, Dan Lane) (succeeded)"));
        }

        [Fact]
        public void TogglingPowerSwitchesTheMonitorOff()
        {
            GameObject monitor;
            Host host = Nursery(CASAgeGenderFlags.Toddler, out monitor);
            // The monitor begins in the "on" geometry state, and TogglePower must both report
            // success and record the switch to "off".
            Assert.True(host.Run(monitor, "TogglePower"));
            Assert.True(Has(host, "changed: BabyMonitor.GeometryState on -> off"));
        }

        [Fact]
        public void ACallNeedsAnotherPoweredMonitor()
        {
            GameObject monitor;
            Host host = Nursery(CASAgeGenderFlags.Toddler, out monitor);
            host.RunItem(monitor, "SocialNeeds@3");
            // With no places passed, no second monitor is placed on the lot, so the call fails
            // with NoOtherMonitors naming Cora.
            Assert.True(Has(host, "(" + Key + "NoOtherMonitors (Cora Lane))"));
        }
    }
}
