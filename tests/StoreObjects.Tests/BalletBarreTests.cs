/*
 * Checks the ballet barre's two workouts, its use by a child, the refusal of a fatigued sim, and
 * training between two sims. Each test creates a barre on a fresh host with seed 1 and runs
 * interactions by name. The checks read buffs, skill points and the host's record through Has,
 * while CapMinutes or Wait bounds how long the simulation runs before them.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BalletBarreTests : HostTest
    {
        private const string Key = "Store/Objects/BalletBarre:";

        [Theory]
        [InlineData("UseBarre", BuffNames.Balance)]
        [InlineData("WarmUp", BuffNames.Coordination)]
        public void AWorkoutEndsInFatigueWithDancePointsAndItsBuff(string workout, BuffNames buff)
        {
            Host host = new Host(1, 1000, 1);
            GameObject barre = host.Create("BalletBarre");
            host.CapMinutes = 120;
            Assert.True(host.Run(barre, workout));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.JustExercised));
            Assert.True(Has(host, "athletic strength time: +1 h for Ada Lane"));
            Assert.Equal(200f, host.Actor.SkillManager.GetElement((SkillNames)12874147).SkillPoints);
            Assert.True(host.Actor.BuffManager.HasElement(buff));
        }

        [Fact]
        public void AChildLearnsBalletAtTheBarre()
        {
            Host host = new Host(1, 1000, 1);
            host.AddSim(CASAgeGenderFlags.Child);
            GameObject barre = host.Create("BalletBarre");
            // A child using the barre has two skills added, Ballet and Exercise, and both are
            // checked.
            host.RunItem(barre, "UseBarre@2");
            Assert.True(Has(host, "skill added: Ballet to Ben Lane"));
            Assert.True(Has(host, "skill added: Exercise to Ben Lane"));
        }

        [Fact]
        public void AFatiguedSimIsRefused()
        {
            Host host = new Host(1, 1000, 1);
            // JustExercised is added before the barre exists, and a workout itself leaves that
            // buff, so this shows a second workout straight after a first is refused with
            // FailWorkOut.
            host.Actor.BuffManager.AddElement(BuffNames.JustExercised, Origin.None);
            GameObject barre = host.Create("BalletBarre");
            Assert.False(host.Run(barre, "UseBarre"));
            Assert.True(Has(host, "(" + Key + "FailWorkOut (Ada Lane))"));
        }

        [Fact]
        public void ATrainerRaisesTheTraineesGainAndTheirLiking()
        {
            Host host = new Host(2, 1000, 1);
            // The trainer's Athletic level is set to 3, and the trainee Sims[1] is queued on the
            // barre before TrainSimBB~5 runs. After 120 minutes of waiting, gains of both x2 and
            // x1 must appear, along with a liking rise of +1 to 10.
            host.Actor.SkillManager.AddElement(SkillNames.Athletic).SkillLevel = 3;
            GameObject barre = host.Create("BalletBarre");
            host.Queue(barre, "UseBarre", host.Household.Sims[1]);
            host.RunItem(barre, "TrainSimBB~5");
            host.Wait(barre, 120);
            Assert.True(Has(host, "skill gain: Athletic of Ben Lane x2"));
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking +1 (now 10)"));
            Assert.True(Has(host, "skill gain: Athletic of Ben Lane x1"));
        }

        [Fact]
        public void QueueingUpTrainingSendsTheOtherSimToTheBarre()
        {
            Host host = new Host(2, 1000, 1);
            host.Actor.SkillManager.AddElement(SkillNames.Athletic).SkillLevel = 3;
            GameObject barre = host.Create("BalletBarre");
            host.CapMinutes = 120;
            // QueueUpTrainSimBB on its own must bring the other sim to the barre. The test shows
            // this because both the trainee's Exercise and the TrainSim interaction end in
            // success.
            Assert.True(host.Run(barre, "QueueUpTrainSimBB"));
            Assert.True(Has(host, "ended: " + Key + "Exercise (succeeded)"));
            Assert.True(Has(host, "ended: Gameplay/Abstracts/AthleticGameObject/TrainSim:InteractionName () (succeeded)"));
        }
    }
}
