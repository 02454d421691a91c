/*
 * Exercises the basketball hoop through the Host harness: shooting and dunking workouts, a child's
 * use, training between two sims, a free-throw challenge and the ball's listing. Court builds each
 * host with the given number of sims, sets CapMinutes and turns Debug on before creating the hoop.
 * SetAthletic raises a sim's Athletic level ahead of a run. Assertions read buffs, relationship
 * liking, skills and trace lines checked with Has.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BBallHoopTests : HostTest
    {
        /// <summary>
        /// Buff ids checked with BuffManager.HasElement. OnFire is expected after a scoring run,
        /// and King on exactly one challenger.
        /// </summary>
        private const ulong OnFire = 11132721365296021538UL;
        private const ulong King = 11132721365296021539UL;

        private static Host Court(int sims, int cap, out GameObject hoop)
        {
            Host host = new Host(sims, 1000, 0);
            host.CapMinutes = cap;
            host.Debug = true;
            hoop = host.Create("BBallHoop");
            return host;
        }

        private static void SetAthletic(Sim sim, int level)
        {
            // The skill returned by AddElement has its level set directly, so the sim starts the
            // run already at that level.
            Skill skill = sim.SkillManager.AddElement(SkillNames.Athletic);
            skill.SkillLevel = level;
        }

        [Fact]
        public void ShootingThreeInARowSetsTheShooterOnFireAndAMissPutsItOut()
        {
            GameObject hoop;
            Host host = Court(2, 5, out hoop);
            host.Run(hoop, "ForceShot:AlwaysScore");
            host.Run(hoop, "UseHoops:Shooting");
            Assert.True(host.Actor.BuffManager.HasElement(OnFire));
            // The streak field reaches 5 while every shot is forced to score. The forced misses in
            // the second run bring it back to 0.
            Assert.True(Has(host, "changed: BBallHoop.mScoreStreak 0 -> 5"));
            // 0.083333336 h is 5 minutes divided by 60, matching the CapMinutes of 5 given to
            // Court.
            Assert.True(Has(host, "athletic cardio time: +0.083333336 h for Ada Lane"));

            host.Run(hoop, "ForceShot:AlwaysMiss");
            host.Run(hoop, "UseHoops:Shooting");
            Assert.False(host.Actor.BuffManager.HasElement(OnFire));
            Assert.True(Has(host, "changed: BBallHoop.mScoreStreak 5 -> 0"));
        }

        [Fact]
        public void DunkingBuildsStrengthAndASkilledSimGetsPumped()
        {
            GameObject hoop;
            Host host = Court(2, 40, out hoop);
            SetAthletic(host.Actor, 5);
            host.Run(hoop, "UseHoops:Dunking");
            // 0.6666667 h is 40 minutes divided by 60, the CapMinutes of this court.
            Assert.True(Has(host, "athletic strength time: +0.6666667 h for Ada Lane"));
            // With Athletic at 5, Pumped is added at the 30-minute mark of the workout.
            Assert.True(Has(host, "[   30 min] buff added: Pumped on Ada Lane"));
            Assert.False(host.Actor.BuffManager.HasElement(OnFire));
        }

        [Fact]
        public void ADunkingWorkoutEndsInTired()
        {
            GameObject hoop;
            // A cap of 600 minutes is the only difference from the dunking test above, and the
            // workout is expected to end with Tired.
            Host host = Court(2, 600, out hoop);
            Assert.True(host.Run(hoop, "UseHoops:Dunking"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Tired));
        }

        [Fact]
        public void AChildShootsWithTheShootingSkill()
        {
            GameObject hoop;
            Host host = Court(2, 5, out hoop);
            // The child joins two existing sims, so it is Household.Sims[2] below.
            host.AddSim(CASAgeGenderFlags.Child);
            host.RunItem(hoop, "UseHoops:Shooting@3");
            Assert.NotNull(host.Household.Sims[2].SkillManager.GetElement(SkillNames.Shooting));
            host.RunItem(hoop, "UseHoops:Dunking@3");
            // Dunking practice is refused for the child, while shooting was allowed.
            Assert.True(Has(host, "refused: Store/Objects/BBallHoop:PracticeDunking"));
        }

        [Fact]
        public void ATrainerRaisesTheShootersGainAndTheirLiking()
        {
            GameObject hoop;
            Host host = Court(2, 30, out hoop);
            SetAthletic(host.Actor, 6);
            // Ben starts shooting and two waits pass, so the trainer's interaction joins a
            // practice already under way.
            host.Queue(hoop, "UseHoops:Shooting", host.Household.Sims[1]);
            host.Wait(hoop, 2);
            Assert.True(host.Run(hoop, "TrainSimBB"));
            // The trace shows Ben's Athletic gain doubled, and Ada's liking of Ben rises to 5.
            Assert.True(Has(host, "skill gain: Athletic of Ben Lane x2"));
            Assert.Equal(5f, host.Actor.GetRelationship(host.Household.Sims[1], false).LTR.Liking);
        }

        [Fact]
        public void QueueingATraineeSendsItToDunkAndTheTrainerToTrain()
        {
            GameObject hoop;
            Host host = Court(2, 30, out hoop);
            SetAthletic(host.Actor, 6);
            // One interaction by the trainer starts both halves: Ben's PracticeDunking, which
            // carries his full name, and Ada's TrainSim, whose name parameter is the plain string
            // Ben.
            Assert.True(host.Run(hoop, "QueueUpTrainSimBB:Ben"));
            Assert.True(Has(host, "started: Store/Objects/BBallHoop:PracticeDunking (Ben Lane)"));
            Assert.True(Has(host, "started: Gameplay/Abstracts/AthleticGameObject/TrainSim:InteractionName (Ben) (Ada Lane)"));
        }

        [Fact]
        public void AChallengeGameCrownsTheWinnerAndBringsThePlayersCloser()
        {
            GameObject hoop;
            Host host = Court(2, 60, out hoop);
            Assert.True(host.Run(hoop, "ChallengePlayer:Freethrow"));
            Sim ben = host.Household.Sims[1];
            // Exclusive or: the King buff must be on exactly one of the two players.
            Assert.True(host.Actor.BuffManager.HasElement(King) ^ ben.BuffManager.HasElement(King));
            Assert.Equal(2f, host.Actor.GetRelationship(ben, false).LTR.Liking);
        }

        [Fact]
        public void AChallengeIsRefusedWithNoOneToPlay()
        {
            GameObject hoop;
            // With a single sim there is no opponent, so the challenge fails with the greyed-out
            // tooltip key.
            Host host = Court(1, 60, out hoop);
            Assert.False(host.Run(hoop, "ChallengePlayer:Freethrow"));
            Assert.True(Has(host, "NoOneToPlayWithGreyedOutTooltip"));
        }

        [Fact]
        public void TheBallsProxyIsNeverOffered()
        {
            Host host = new Host(2, 1000, 0);
            GameObject ball = host.Create("BBallHoopBall");
            // Only the first listing entry is checked, for the marker text it must contain.
            Assert.Contains("[test fails]", host.Listing(ball)[0]);
        }
    }
}
