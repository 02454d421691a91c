/*
 * Tests the classic playpen: putting a carried toddler in, the lot put-in that needs carrying,
 * taking out and holding, playing with the toddler, learning to talk, the abacus and mirror, and
 * two toddlers together. Penned gets a host with the toddler already in the pen through CarriedIn
 * and returns the pen and toddler by out parameters. Tests check the toddler's posture, the pen's
 * ActorsUsingMe list, and the slot field that holds the toddler's SimDescriptionId. That field
 * goes from 0 to the id when the toddler is placed and back to 0 when it is taken out.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PlaypenClassicTests : HostTest
    {
        /// <summary>
        /// Buff key that learning to talk gives to both the actor and the second household sim.
        /// </summary>
        private const ulong ProudParent = 0x9A842D3DFBFC707B;

        /// <summary>A pen on the lot, with the toddler Cora put in it by Ada.</summary>
        private static Host Penned(out PlaypenClassic pen, out Sim toddler)
        {
            // The interaction name and the two numbers are passed to CarriedIn as they stand.
            return CarriedIn("PutCarriedChildInPlaypen", 0, 15, out pen, out toddler);
        }

        [Fact]
        public void PuttingTheCarriedToddlerInPensItInTheFirstSlotIdling()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            // A placed toddler takes the pen's InPlaypenPosture and joins ActorsUsingMe, and the
            // carrier's carrying posture is cleared.
            Assert.IsType<PlaypenClassic.InPlaypenPosture>(toddler.Posture);
            Assert.Contains(toddler, pen.ActorsUsingMe);
            Assert.Null(host.Actor.CarryingChildPosture);
            // Slot one holds the toddler's description id, changed from 0.
            Assert.True(Has(host, "changed: PlaypenClassic.mChildSimId1 0 -> " + toddler.SimDescription.SimDescriptionId));
            Assert.True(Has(host, "started: Store/Objects/PlaypenClassic:InPlaypen (Cora Lane) (Cora Lane)"));
        }

        [Fact]
        public void PuttingAToddlerOfTheLotInOnlyPushesThePutInWhichNeedsItCarried()
        {
            Host host = new Host(2, 1000, 0);
            Sim toddler = host.AddSim(CASAgeGenderFlags.Toddler);
            GameObject pen = host.Create("PlaypenClassic");
            // The lot version returns true yet only pushes the put-in. That put-in fails with an
            // empty name because the toddler is not carried, so the pen stays empty. Once the
            // toddler is carried, the lot version is refused.
            Assert.True(host.Run(pen, "PutChildOnLotInPlaypen"));
            Assert.True(Has(host, "ended:  (failed)"));
            Assert.Empty(pen.ActorsUsingMe);
            host.Carry("Cora");
            Assert.False(host.Run(pen, "PutChildOnLotInPlaypen"));
        }

        [Fact]
        public void TakingOutCarriesTheToddlerAndFreesItsSlot()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            Assert.True(host.Run(pen, "TakeOut"));
            // Taking out moves the toddler into the actor's carrying posture and resets slot one
            // to 0. A second take-out finds the pen empty and is refused.
            Assert.Same(toddler, host.Actor.CarryingChildPosture.Child);
            Assert.True(Has(host, "changed: PlaypenClassic.mChildSimId1 " + toddler.SimDescription.SimDescriptionId + " -> 0"));
            Assert.DoesNotContain(toddler, pen.ActorsUsingMe);
            Assert.False(host.Run(pen, "TakeOut"));
        }

        [Fact]
        public void HoldingThePennedToddlerTakesItOut()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            // Holding has the same effect on slot one as taking out.
            Assert.True(host.Run(pen, "HoldChild"));
            Assert.Same(toddler, host.Actor.CarryingChildPosture.Child);
            Assert.True(Has(host, "changed: PlaypenClassic.mChildSimId1 " + toddler.SimDescription.SimDescriptionId + " -> 0"));
        }

        [Fact]
        public void PlayingWithThePennedToddlerRaisesLiking()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            Assert.True(host.Run(pen, "PlayWithOutsideSim"));
            // Liking between the actor and the toddler ends at 22.
            Assert.Equal(22f, host.Actor.GetRelationship(toddler, false).LTR.Liking);
            Assert.True(Has(host, "started: Store/Objects/PlaypenClassic:PlayWithSim (Cora Lane, Ada Lane) (Cora Lane)"));
        }

        [Fact]
        public void LearningToTalkTeachesTheSkillAndMakesTheParentsProud()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            // Learning to talk is run by the toddler itself. It gains the talking skill, and both
            // adults gain the proud parent buff.
            Assert.True(host.Run(pen, "LearnToTalk", toddler));
            Assert.NotNull(toddler.SkillManager.GetElement(SkillNames.TalkingToddler));
            Assert.True(host.Actor.BuffManager.HasElement(ProudParent));
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(ProudParent));
        }

        [Fact]
        public void LearningToTalkIsRefusedOutsideThePen()
        {
            Host host = new Host(2, 1000, 0);
            Sim toddler = host.AddSim(CASAgeGenderFlags.Toddler);
            GameObject pen = host.Create("PlaypenClassic");
            // A toddler outside the pen is refused, and the refusal is logged with its name.
            Assert.False(host.Run(pen, "LearnToTalk", toddler));
            Assert.True(Has(host, "refused: Store/Objects/PlaypenClassic:LearnToTalk (Cora Lane)"));
        }

        [Fact]
        public void TheAbacusTeachesLogic()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            host.Run(pen, "PlayWithAbacus", toddler);
            Assert.NotNull(toddler.SkillManager.GetElement(SkillNames.Logic));
            // Playing with the abacus also shows a science career balloon over the toddler.
            Assert.True(Has(host, "balloon over Cora Lane: Career Science"));
        }

        [Fact]
        public void TheMirrorTeachesCharismaOnlyToAToddlerWhoTalks()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            // The mirror is refused until the talking skill is set to its maximum level.
            Assert.False(host.Run(pen, "PlayWithMirror", toddler));
            Assert.Null(toddler.SkillManager.GetElement(SkillNames.Charisma));
            toddler.SkillManager.AddElement(SkillNames.TalkingToddler).SkillLevel = Skill.kMaxSkillLevel;
            Assert.True(host.Run(pen, "PlayWithMirror", toddler));
            Assert.NotNull(toddler.SkillManager.GetElement(SkillNames.Charisma));
        }

        [Fact]
        public void TwoPennedToddlersPlayTogether()
        {
            PlaypenClassic pen;
            Sim toddler;
            Host host = Penned(out pen, out toddler);
            // A single penned toddler is refused. Once a second toddler is in the pen, play is
            // allowed, which sets liking to 22 and gives the second toddler the talking skill.
            Assert.False(host.Run(pen, "PlayWithOtherToddler", toddler));
            Sim other = host.AddSim(CASAgeGenderFlags.Toddler);
            host.Carry("Dan");
            // The new toddler is carried first because this put-in takes the carried child.
            Assert.True(host.Run(pen, "PutCarriedChildInPlaypen"));
            host.Run(pen, "PlayWithOtherToddler", toddler);
            Assert.Equal(22f, toddler.GetRelationship(other, false).LTR.Liking);
            Assert.NotNull(other.SkillManager.GetElement(SkillNames.TalkingToddler));
        }
    }
}
