/*
 * Checks the WalkerClassic: seating a toddler, learning to walk, playing, and lifting the toddler
 * out. Seated calls the inherited CarriedIn to put a carried toddler in the walker, and most tests
 * start from that seat. LearnToWalk and Play are run with the toddler as actor, and the same
 * interactions run by the actor are refused. The parents' pride is checked through the buff id
 * WalkerProudParent.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class WalkerClassicTests : HostTest
    {
        /// <summary>
        /// Raw buff id looked up in both parents' BuffManager after the toddler learns to walk.
        /// </summary>
        private const ulong WalkerProudParent = 0x9A1509F148E54F3A;

        /// <summary>A walker on the lot, with the toddler Cora seated in it by Ada.</summary>
        private static Host Seated(out WalkerClassic walker, out Sim toddler)
        {
            return CarriedIn("PutCarriedChildInWalker", 0, 30, out walker, out toddler);
        }

        [Fact]
        public void PuttingTheCarriedToddlerInSeatsItToLearnWalking()
        {
            WalkerClassic walker;
            Sim toddler;
            Host host = Seated(out walker, out toddler);
            // Seating sets walker.Child, puts the toddler in InWalkerPosture and adds the
            // BabyWalking skill.
            Assert.Same(toddler, walker.Child);
            Assert.IsType<WalkerClassic.InWalkerPosture>(toddler.Posture);
            Assert.NotNull(toddler.SkillManager.GetElement(SkillNames.BabyWalking));
            Assert.True(Has(host, "Cora Lane walks WalkXTime"));
            Assert.True(Has(host, "started: Store/Objects/WalkerClassic:InWalker (Cora Lane) (Cora Lane)"));
        }

        [Fact]
        public void PuttingAToddlerOfTheLotInPicksItUpAndSeatsIt()
        {
            Host host = new Host(2, 1000, 0);
            // AddSim puts a toddler on the lot, and PutChildOnLotInWalker must carry it, as the
            // trace shows, before it is seated.
            Sim toddler = host.AddSim(CASAgeGenderFlags.Toddler);
            WalkerClassic walker = (WalkerClassic)host.Create("WalkerClassic");
            Assert.True(host.Run(walker, "PutChildOnLotInWalker"));
            Assert.True(Has(host, "Ada Lane carries Cora Lane"));
            Assert.Same(toddler, walker.Child);
        }

        [Fact]
        public void LearningToWalkMakesTheParentsProud()
        {
            WalkerClassic walker;
            Sim toddler;
            Host host = Seated(out walker, out toddler);
            // The toddler passed here runs LearnToWalk; the pride buff goes to both the actor and
            // the second household sim.
            Assert.True(host.Run(walker, "LearnToWalk", toddler));
            Assert.True(host.Actor.BuffManager.HasElement(WalkerProudParent));
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(WalkerProudParent));
        }

        [Fact]
        public void PlayingBringsThePotsAndPans()
        {
            WalkerClassic walker;
            Sim toddler;
            Host host = Seated(out walker, out toddler);
            // Play's result is not asserted: the trace shows it ending as failed, yet the toddler
            // still gains PotsAndPans.
            host.Run(walker, "Play", toddler);
            Assert.NotNull(toddler.SkillManager.GetElement(SkillNames.PotsAndPans));
            Assert.True(Has(host, "ended: Store/Objects/WalkerClassic:Play (failed)"));
        }

        [Fact]
        public void LearningToWalkAndPlayingAreRefusedForASimNotInTheWalker()
        {
            WalkerClassic walker;
            Sim toddler;
            Host host = Seated(out walker, out toddler);
            // Without the toddler argument the actor runs both, and both are refused.
            Assert.False(host.Run(walker, "LearnToWalk"));
            Assert.False(host.Run(walker, "Play"));
            Assert.True(Has(host, "refused: Store/Objects/WalkerClassic:LearnToWalk"));
            Assert.True(Has(host, "refused: Store/Objects/WalkerClassic:Play"));
        }

        [Fact]
        public void HoldingTheToddlerTakesItOutOfTheWalker()
        {
            WalkerClassic walker;
            Sim toddler;
            Host host = Seated(out walker, out toddler);
            // HoldChild moves the toddler into the actor's CarryingChildPosture and clears
            // walker.Child.
            Assert.True(host.Run(walker, "HoldChild"));
            Assert.Same(toddler, host.Actor.CarryingChildPosture.Child);
            Assert.Null(walker.Child);
        }
    }
}
