/*
 * Tests the decades pinball machine: solo play feeding the high score list, two-player turns
 * raising liking, joining a solo game, sabotage and repair, and the refusal when no one else is
 * present. Seeds decide the random outcomes. The two traits are built by casting numbers to
 * TraitNames.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PinballMachineDecadesTests : HostTest
    {
        /// <summary>
        /// This key ends with a slash, so interaction names follow it directly.
        /// </summary>
        private const string Key = "Store/Objects/PinballMachineDecades/";
        /// <summary>
        /// Mischievous is added before sabotage in both sabotage tests. Shockable is added only
        /// before the repair that ends in a shock.
        /// </summary>
        private const TraitNames Mischievous = (TraitNames)344525470744996304UL;
        private const TraitNames Shockable = (TraitNames)344525470744996608UL;

        [Fact]
        public void ASoloGameThatBeatsAnEntryGoesIntoTheHighScores()
        {
            // With seed 12 the solo score enters the list. It shows up as a line that starts after
            // a newline with the actor's name padded by spaces.
            Host host = new Host(2, 1000, 12);
            GameObject machine = host.Create("PinballMachineDecades");
            Assert.True(host.Run(machine, "Play"));
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.VideoGaming));
            Assert.True(host.Run(machine, "ViewHighScores"));
            Assert.True(Has(host, "\nAda Lane            "));
        }

        [Fact]
        public void TwoPlayersTakeTurnsAndLikeEachOtherMore()
        {
            Host host = new Host(2, 1000, 4);
            // The cap of 200 gives both players' turns time to run.
            host.CapMinutes = 200;
            GameObject machine = host.Create("PinballMachineDecades");
            Assert.True(host.Run(machine, "PlayWith"));
            Assert.True(Has(host, "started: Play (Ada Lane)"));
            Assert.True(Has(host, "started: Play (Ben Lane)"));
            // Liking between the two players is exactly 5 after the game.
            Assert.Equal(5f, host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.Liking);
        }

        [Fact]
        public void JoiningStopsTheSoloGameForAGameForTwo()
        {
            Host host = new Host(2, 1000, 2);
            GameObject machine = host.Create("PinballMachineDecades");
            // The second sim starts its solo game before the actor joins.
            host.Queue(machine, "Play", host.Household.Sims[1]);
            Assert.True(host.Run(machine, "Join"));
            // At minute 1 the solo game ends as succeeded and the actor's two-player game starts
            // at once.
            Assert.True(Has(host, "[    1 min] ended: Play (succeeded)"));
            Assert.True(Has(host, "[    1 min] started: PlayWith (Ada Lane)"));
        }

        [Fact]
        public void SabotageBreaksTheMachineAndARepairCanShockTheRepairer()
        {
            Host host = new Host(2, 1000, 9);
            host.Actor.TraitManager.AddElement(Mischievous);
            GameObject machine = host.Create("PinballMachineDecades");
            Assert.True(host.Run(machine, "SabotagePinballMachine"));
            Assert.True(Has(host, "notification: " + Key + "Sabotage:SabotageSuccess"));
            Assert.True(machine.Repairable.Broken);
            // The broken machine refuses play.
            Assert.False(host.Run(machine, "Play"));
            Sim ada = host.Actor;
            ada.TraitManager.AddElement(Shockable);
            // With Shockable the repair fails, the shock is logged and the actor is left dead.
            // Seed 9 is used here, while seed 2 in the next test lets the repair succeed.
            Assert.False(host.Run(machine, "Repair"));
            Assert.True(Has(host, "Ada Lane shocked by PinballMachineDecades"));
            Assert.True(ada.SimDescription.Dead);
        }

        [Fact]
        public void ARepairMendsTheSabotagedMachine()
        {
            Host host = new Host(2, 1000, 2);
            host.Actor.TraitManager.AddElement(Mischievous);
            GameObject machine = host.Create("PinballMachineDecades");
            Assert.True(host.Run(machine, "SabotagePinballMachine"));
            Assert.True(host.Run(machine, "Repair"));
            Assert.False(machine.Repairable.Broken);
        }

        [Fact]
        public void PlayingWithIsRefusedWithNoOneElseOnTheLot()
        {
            Host host = new Host(1, 1000, 0);
            GameObject machine = host.Create("PinballMachineDecades");
            // With one sim in the household, PlayWith is refused, and the greyed-out tooltip names
            // the actor.
            Assert.False(host.Run(machine, "PlayWith"));
            Assert.True(Has(host, "(" + Key + "PlayWith:NoOneToPlayWithGreyedOutTooltip (Ada Lane))"));
        }
    }
}
