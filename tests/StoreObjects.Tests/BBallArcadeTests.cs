/*
 * Exercises the basketball arcade through the Host harness. The tests cover free-throw games with
 * a forced shot style, which skill a child trains, a two-arcade challenge and the ball's
 * interaction listing. Results are read from the sims' skills, buffs, relationships and motives,
 * and from trace lines checked with Has.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BBallArcadeTests : HostTest
    {
        private const string Key = "Store/Objects/BBallArcade:";

        [Theory]
        [InlineData("AlwaysScore", true)]
        [InlineData("AlwaysMiss", false)]
        public void AFreeThrowGameFollowsTheForcedShotsForHalfAnHour(string style, bool onFire)
        {
            Host host = new Host(2, 1000, 1);
            host.Debug = true;
            GameObject arcade = host.Create("BBallArcade");
            // The shot style is forced by its own interaction, with Debug on, before the game
            // starts. AlwaysScore is the case expected to end with the OnFire buff; AlwaysMiss is
            // expected to end without it.
            Assert.True(host.Run(arcade, "ForceShot:" + style));
            Assert.True(host.Run(arcade, "FreethrowGame"));
            // The "[   35 min]" prefix pins the game's end time as well as its success.
            Assert.True(Has(host, "[   35 min] ended: " + Key + "FreeThrow (Ada Lane) (succeeded)"));
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.Logic));
            Assert.Equal(onFire, host.Actor.BuffManager.HasElement(BuffNames.BBArcade_OnFire));
        }

        [Fact]
        public void AChildPlaysOnVideoGaming()
        {
            Host host = new Host(1, 1000, 1);
            // The household starts with one sim, so the added child is the second sim, and it is
            // the one that plays.
            Sim child = host.AddSim(CASAgeGenderFlags.Child);
            GameObject arcade = host.Create("BBallArcade");
            Assert.True(host.Run(arcade, "FreethrowGame", child));
            Assert.NotNull(child.SkillManager.GetElement(SkillNames.VideoGaming));
            Assert.Null(child.SkillManager.GetElement(SkillNames.Logic));
        }

        [Fact]
        public void AChallengeOnTwoArcadesGivesItsResultsOnceAndAWinner()
        {
            Host host = new Host(2, 1000, 0);
            GameObject arcade = host.Create("BBallArcade");
            // With a single arcade the challenge is refused, and the refusal carries the
            // greyed-out tooltip key with Ada's name as its parameter.
            Assert.False(host.Run(arcade, "ChallengePlayer"));
            Assert.True(Has(host, "(" + Key + "NoArcadeToRaceGreyedOutTooltip (Ada Lane))"));
            // Placing a second arcade is the only change before the same challenge is run again
            // and succeeds.
            host.Place("BBallArcade");
            Assert.True(host.Run(arcade, "ChallengePlayer"));
            Sim ben = host.Household.Sims[1];
            Assert.Equal(10f, host.Actor.GetRelationship(ben, false).LTR.Liking);
            Assert.Equal(70f, host.Actor.Motives.GetValue(CommodityKind.Socializing));
            Assert.Equal(70f, ben.Motives.GetValue(CommodityKind.Socializing));
            // The event parameters name the winner first: Ben is the victor and Ada the loser in
            // this run.
            Assert.True(Has(host, "event: kBasketballArcadeVictory (Ben Lane, Ada Lane)"));
            Assert.True(Has(host, "event: kBasketballArcadeDefeat (Ada Lane, Ben Lane)"));
        }

        [Fact]
        public void TheBallsProxyIsNeverOffered()
        {
            Host host = new Host(2, 1000, 1);
            GameObject ball = host.Create("BBallArcadeBall");
            // Assert.Single also requires the ball to list exactly one entry.
            Assert.Equal("InteractionProxy: Never Displayed: InteractionProxy [test fails]", Assert.Single(host.Listing(ball)));
        }
    }
}
