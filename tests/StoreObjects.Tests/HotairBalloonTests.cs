/*
 * Runs the classic hot air balloon through seating, raising and landing, the interactions done
 * aloft, and flying to another lot, all on a host with two sims, 1000 in funds and seed 0. Seated
 * builds the usual start: an optional romance between the two sims, the actor's SitInBalloon, then
 * the item named SitInBalloon@2 so both sims are aboard, and an optional Raise. Results are read
 * from postures, from the balloon's field changes in the trace, from buffs and from the long-term
 * liking between the two.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class HotairBalloonTests : HostTest
    {
        /// <summary>
        /// Buff ids with no named enum value, checked on the sims through HasElement.
        /// </summary>
        private const ulong HalfMileHighClub = 11132721365296021558UL;
        private const ulong GloriousView = 11132721365296021559UL;
        private const ulong GrandRomanticGesture = 11132721365296021561UL;

        /// <summary>A balloon with Ada and Ben seated in it, a couple or not; raised when asked.</summary>
        private static Host Seated(bool romance, bool raise, out GameObject balloon)
        {
            // Romance is applied before the balloon is created, so the interactions aloft see a
            // couple.
            Host host = new Host(2, 1000, 0);
            if (romance)
            {
                host.Romance(host.Actor, host.Household.Sims[1]);
            }
            balloon = host.Create("HotairBalloon");
            host.Run(balloon, "SitInBalloon");
            // Seats the second sim too, whether or not the pair are a couple.
            host.RunItem(balloon, "SitInBalloon@2");
            if (raise)
            {
                Assert.True(host.Run(balloon, "Raise"));
            }
            return host;
        }

        [Fact]
        public void SittingTakesASeatAndMayCallThePartnerOver()
        {
            Host host = new Host(2, 1000, 0);
            // With the two sims a couple, the actor's sitting also puts the second sim in the
            // balloon posture.
            host.Romance(host.Actor, host.Household.Sims[1]);
            GameObject balloon = host.Create("HotairBalloon");
            Assert.True(host.Run(balloon, "SitInBalloon"));
            Assert.IsType<HotairBalloon.InBalloonPosture>(host.Actor.Posture);
            Assert.IsType<HotairBalloon.InBalloonPosture>(host.Household.Sims[1].Posture);
            // The left seat stores the actor's SimDescriptionId, which changes from 0 when the
            // actor sits.
            Assert.True(Has(host, "changed: HotairBalloon.mLeftActorId 0 -> " + host.Actor.SimDescription.SimDescriptionId));
        }

        [Fact]
        public void StandingFreesTheSeat()
        {
            GameObject balloon;
            Host host = Seated(false, false, out balloon);
            Assert.True(host.Run(balloon, "StandFromBalloon"));
            Assert.IsNotType<HotairBalloon.InBalloonPosture>(host.Actor.Posture);
            // Standing sets the left seat back to 0.
            Assert.True(Has(host, "changed: HotairBalloon.mLeftActorId " + host.Actor.SimDescription.SimDescriptionId + " -> 0"));
        }

        [Fact]
        public void RaisingLiftsTheBalloonAndBothRidersSightsee()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            // Raising moves the height from OnGround to Height1 and starts SightSee for both
            // riders.
            Assert.True(Has(host, "changed: HotairBalloon.mCurrentHeight OnGround -> Height1"));
            Assert.True(Has(host, "started: Store/Objects/HotAirBallonClassic:SightSee (Ada Lane)"));
            Assert.True(Has(host, "started: Store/Objects/HotAirBallonClassic:SightSee (Ben Lane)"));
        }

        [Fact]
        public void SightseeingForFiveMinutesGivesAGloriousView()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            // After 5 minutes of sightseeing the actor gets the view buff.
            Assert.True(Has(host, "[    5 min] buff added: 0x9A7F5F1919DF0037 on Ada Lane"));
            Assert.True(host.Actor.BuffManager.HasElement(GloriousView));
        }

        [Fact]
        public void LandingBringsItDownAndBothRidersStand()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            Assert.True(host.Run(balloon, "Land"));
            Assert.True(Has(host, "changed: HotairBalloon.mCurrentHeight Height1 -> OnGround"));
            Assert.IsNotType<HotairBalloon.InBalloonPosture>(host.Actor.Posture);
            Assert.IsNotType<HotairBalloon.InBalloonPosture>(host.Household.Sims[1].Posture);
        }

        [Fact]
        public void WooHooAloftJoinsTheClubOrIsTurnedDown()
        {
            GameObject balloon;
            Host host = Seated(true, true, out balloon);
            // For a couple, WooHoo aloft gives both sims the club buff and leaves liking at 55.
            Assert.True(host.Run(balloon, "WooHoo"));
            Assert.True(host.Actor.BuffManager.HasElement(HalfMileHighClub));
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(HalfMileHighClub));
            Assert.Equal(55f, host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.Liking);

            host = Seated(false, true, out balloon);
            // Without romance the second sim rejects it, no club buff is given, and liking ends at
            // -5.
            Assert.True(host.Run(balloon, "WooHoo"));
            Assert.False(host.Actor.BuffManager.HasElement(HalfMileHighClub));
            Assert.Equal(-5f, host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.Liking);
            Assert.True(Has(host, "Ben Lane rejected Ada Lane"));
        }

        [Fact]
        public void DrinkingTogetherRaisesLiking()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            // Drinking together leaves the actor's liking toward the second sim at 15.
            Assert.True(host.Run(balloon, "Drink"));
            Assert.Equal(15f, host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.Liking);
        }

        [Fact]
        public void AProposalAloftIsAcceptedByALovingPartnerAndRejectedByACoolOne()
        {
            GameObject balloon;
            Host host = Seated(true, true, out balloon);
            // A loving partner accepts: the second sim becomes the actor's partner, the actor gets
            // the gesture buff, and the proposal event is raised.
            Assert.True(host.Run(balloon, "Proposal"));
            Assert.Same(host.Household.Sims[1].SimDescription, host.Actor.SimDescription.Partner);
            Assert.True(host.Actor.BuffManager.HasElement(GrandRomanticGesture));
            Assert.True(Has(host, "event: kMarriageProposal"));

            host = Seated(true, true, out balloon);
            // Lowering liking by 60 makes the same proposal end in rejection with no partner set,
            // though the interaction itself still reports success.
            host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.UpdateLiking(-60f);
            Assert.True(host.Run(balloon, "Proposal"));
            Assert.Null(host.Actor.SimDescription.Partner);
            Assert.True(Has(host, "Ben Lane rejected Ada Lane's proposal"));
        }

        [Fact]
        public void FlyingToAnotherLotMovesTheBalloonThereAndLandsIt()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            // Adding a Park lot gives FlyTo a destination; the balloon ends at the park's position
            // and lands there.
            Lot park = host.AddLot("Park");
            Assert.True(host.Run(balloon, "FlyTo"));
            Assert.Equal(park.Position, balloon.Position);
            Assert.True(Has(host, "changed: HotairBalloon.mCurrentHeight Height1 -> OnGround"));
        }

        [Fact]
        public void FlyingIsRefusedWithNoOtherLot()
        {
            GameObject balloon;
            Host host = Seated(false, true, out balloon);
            // With no other lot, FlyTo is refused with NoShopsFound.
            Assert.False(host.Run(balloon, "FlyTo"));
            Assert.True(Has(host, "refused: Store/Objects/HotAirBallonClassic:FlyTo (Store/Objects/HotAirBallonClassic:NoShopsFound)"));
        }
    }
}
