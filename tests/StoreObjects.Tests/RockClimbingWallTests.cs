/*
 * Tests the RockClimbingWall by running its interactions on a host with two sims and 1000 funds.
 * The tests cover skill and mood gains from a climb, payment from a visiting household to the
 * lot's household, fatigue after training, and a race that needs a second wall. Outcomes are
 * checked through funds, buffs and expected trace text.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class RockClimbingWallTests : HostTest
    {
        /// <summary>
        /// Prefix put before this object's reason and notification names in the expected trace
        /// text.
        /// </summary>
        private const string Key = "Store/Objects/RockClimbingWall:";

        [Fact]
        public void ClimbingAWallAboveTheSkillGivesAthleticUp()
        {
            Host host = new Host(2, 1000, 0);
            GameObject wall = host.Create("RockClimbingWall");
            // Medium is the chosen difficulty. Funds stay at 1000, so a sim of the lot's own
            // household climbs without paying.
            Assert.True(host.Run(wall, "ClimbOrTrain:Medium"));
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.Athletic));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.AthleticUp));
            Assert.Equal(1000, host.Household.FamilyFunds);
        }

        [Fact]
        public void AVisitorPaysTheLotsHouseholdToClimb()
        {
            Host host = new Host(2, 1000, 0);
            Sim visitor = host.AddVisitor();
            GameObject wall = host.Create("RockClimbingWall");
            // The visitor is passed as the performer. 100 moves from the visitor's household (1000
            // to 900) to the lot's household (1000 to 1100).
            Assert.True(host.Run(wall, "ClimbOrTrain", visitor));
            Assert.Equal(900, visitor.Household.FamilyFunds);
            Assert.Equal(1100, host.Household.FamilyFunds);
        }

        [Fact]
        public void TrainingTiresTheSimOutOfClimbing()
        {
            Host host = new Host(2, 1000, 1);
            // Fatigued is expected at minute 300, so a 400-minute cap lets training run long
            // enough to reach it.
            host.CapMinutes = 400;
            GameObject wall = host.Create("RockClimbingWall");
            Assert.True(host.Run(wall, "TrainOnWall"));
            Assert.True(Has(host, "[  300 min] buff added: Fatigued on Ada Lane"));
            // Once Fatigued, ClimbOrTrain is refused with the FatiguedSim reason.
            Assert.False(host.Run(wall, "ClimbOrTrain"));
            Assert.True(Has(host, "(" + Key + "FatiguedSim (Ada Lane))"));
        }

        [Fact]
        public void ARaceOnTwoWallsPaysTheWinner()
        {
            Host host = new Host(2, 1000, 0);
            GameObject wall = host.Create("RockClimbingWall");
            // With only one wall the race is greyed out; Place adds the second wall the race
            // needs.
            Assert.False(host.Run(wall, "RacePlayer:Easy"));
            Assert.True(Has(host, "(" + Key + "NoWallToRaceGreyedOutTooltip (Ada Lane))"));
            host.Place("RockClimbingWall");
            Assert.True(host.Run(wall, "RacePlayer:Easy"));
            // The second sim wins 100, and funds of 1100 show the prize goes to the shared
            // household.
            Assert.True(Has(host, "notification: " + Key + "WinRace (Ben Lane, 100)"));
            Assert.Equal(1100, host.Household.FamilyFunds);
        }
    }
}
