/*
 * Covers the pea shooter plant's zombie attack, picking an attacker, playing catch and the age
 * check. The seed decides the attack: seed 0 loses and seed 6 wins. A lost attack leaves the sim
 * holding the RunFromPlant buff and the plant intact. A won attack reduces the plant to its
 * dirtPile geometry state, after which it refuses further play.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PeaShooterTests : HostTest
    {
        /// <summary>
        /// Prefix of the interaction keys as they appear in the logged text.
        /// </summary>
        private const string Key = "Store/Objects/PeaShooter:";
        /// <summary>
        /// Buff keys: VersusPlants must be gone after a lost attack, and RunFromPlant must be
        /// present on whoever attacked and lost.
        /// </summary>
        private const ulong VersusPlants = 11132721365296021541UL;
        private const ulong RunFromPlant = 11132721365296021542UL;

        [Fact]
        public void ALostAttackTurnsTheZombieBackAndSendsItAway()
        {
            Host host = new Host(2, 1000, 0);
            GameObject plant = host.Create("PeaShooter");
            Assert.True(host.Run(plant, "Attack"));
            // The Zombied buff is logged as added during the attack, yet after a lost attack the
            // sim no longer holds it.
            Assert.True(Has(host, "buff added: Zombied on Ada Lane"));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Zombied));
            Assert.False(host.Actor.BuffManager.HasElement(VersusPlants));
            Assert.True(host.Actor.BuffManager.HasElement(RunFromPlant));
            Assert.True(Has(host, "Ada Lane passed out"));
            Assert.True(Has(host, "Ada Lane routes away 6-12 m"));
            Assert.NotEqual("dirtPile", plant.GeometryState);
            // The sim that just lost cannot attack again.
            Assert.False(host.Run(plant, "Attack"));
        }

        [Fact]
        public void AWonAttackEatsThePlantDownToADirtPile()
        {
            Host host = new Host(2, 1000, 6);
            GameObject plant = host.Create("PeaShooter");
            Assert.True(host.Run(plant, "Attack"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Zombied));
            Assert.Equal("dirtPile", plant.GeometryState);
            // Once the plant is a dirt pile, catch is refused even to the second sim.
            Assert.False(host.Run(plant, "PlayCatch", host.Household.Sims[1]));
        }

        [Fact]
        public void PickingAnAttackerSendsThePickedSim()
        {
            Host host = new Host(2, 1000, 1);
            GameObject plant = host.Create("PeaShooter");
            Assert.True(host.Run(plant, "PickAttacker"));
            // The picked attacker is the second household sim, not the actor who ran the pick, and
            // that sim is the one left holding RunFromPlant.
            Assert.True(Has(host, "started: " + Key + "Attack (Ben Lane)"));
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(RunFromPlant));
        }

        [Fact]
        public void CatchIsPlayedForHalfAnHour()
        {
            Host host = new Host(2, 1000, 6);
            GameObject plant = host.Create("PeaShooter");
            Assert.True(host.Run(plant, "PlayCatch"));
            // Catch ends as succeeded just past the half hour, at 30.2 minutes.
            Assert.True(Has(host, "[ 30.2 min] ended: " + Key + "PlayCatch (succeeded)"));
        }

        [Fact]
        public void AChildMayNotAttack()
        {
            Host host = new Host(2, 1000, 0);
            Sim child = host.AddSim(CASAgeGenderFlags.Child);
            GameObject plant = host.Create("PeaShooter");
            // A child added to the household is refused the attack, and the refusal is logged.
            Assert.False(host.Run(plant, "Attack", child));
            Assert.True(Has(host, "refused: " + Key + "Attack"));
        }
    }
}
