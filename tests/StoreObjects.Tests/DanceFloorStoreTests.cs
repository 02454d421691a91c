/*
 * Checks the store dance floor's dances, the skill points they give, and the Watch interaction,
 * each in a room where a placed stereo plays dance music. Floor builds that room with the given
 * number of sims. Most tests set CapMinutes to 50 and look for the timed trace lines a dance
 * writes when it ends at 46 minutes. The store's dance skill has no named enum value, so it is
 * cast from a number.
 */
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class DanceFloorStoreTests : HostTest
    {
        /// <summary>
        /// Skill id with no SkillNames member; used to look the skill up on the actor.
        /// </summary>
        private const SkillNames DanceSkillStore = (SkillNames)12874147;

        /// <summary>A floor in a room where a stereo plays dance music.</summary>
        private static Host Floor(int sims, out GameObject floor)
        {
            // 1000 in funds and seed 0; without the stereo switched to dance music, a dance is
            // refused, as NoDanceWithoutMusic shows.
            Host host = new Host(sims, 1000, 0);
            ((Stereo)host.Place("Stereo")).SwitchMusicToDance(null, null);
            floor = host.Create("DanceFloorStore");
            return host;
        }

        [Fact]
        public void ABasicDanceLastsTheFloorsDanceAndTrainsBothSkills()
        {
            GameObject floor;
            Host host = Floor(1, out floor);
            host.CapMinutes = 50;
            Assert.True(host.Run(floor, "DanceStore:DanceSolo"));
            // A solo dance trains both the base Dance skill and the store's own skill in one run,
            // with different point totals.
            Assert.True(Has(host, "[   46 min] skill points: Dance +92 for Ada Lane"));
            Assert.True(Has(host, "skill points: DanceSkillStore +153.33333 for Ada Lane"));
        }

        [Fact]
        public void ClubAndBalletDancesTrainTheirOwnSkills()
        {
            GameObject floor;
            Host host = Floor(1, out floor);
            host.CapMinutes = 50;
            host.Run(floor, "DanceStore:ClubDanceSolo");
            Assert.True(Has(host, "skill points: ClubDancing +90.2 for Ada Lane"));
            host = Floor(1, out floor);
            host.CapMinutes = 50;
            host.Run(floor, "DanceStore:BalletDance");
            Assert.True(Has(host, "skill points: Ballet +45.1 for Ada Lane"));
        }

        [Fact]
        public void ALineDanceCountsInTheStoresDanceSkill()
        {
            GameObject floor;
            Host host = Floor(1, out floor);
            host.CapMinutes = 50;
            host.Run(floor, "DanceStore:SmustleDance");
            Skill skill = host.Actor.SkillManager.GetSkill<Skill>(DanceSkillStore);
            // The smustle count is a private field, so it is read by reflection; one line dance
            // makes it 1.
            Assert.Equal(1, skill.GetType().GetField("mSmustleCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(skill));
        }

        [Fact]
        public void ASlowDanceTrainsAndBringsThePartnersCloser()
        {
            GameObject floor;
            Host host = Floor(2, out floor);
            host.CapMinutes = 50;
            host.Run(floor, "DanceStore:SlowDance");
            // The second sim is the one checked for points here, while the liking rises between
            // the two of them.
            Assert.True(Has(host, "skill points: DanceSkillStore +150 for Ben Lane"));
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking +3.75"));
        }

        [Fact]
        public void AWatcherStaysUntilTheFloorEmpties()
        {
            GameObject floor;
            Host host = Floor(2, out floor);
            host.CapMinutes = 50;
            // The second sim is queued to dance first so the actor's Watch has a dancer; Watch
            // ends at 46 minutes, the same minute a solo dance ends.
            host.Queue(floor, "DanceStore:DanceSolo", host.Household.Sims[1]);
            Assert.True(host.Run(floor, "Watch"));
            Assert.True(Has(host, "[   46 min] ended: Store/Objects/DanceFloorStore:Watch (Ada Lane) (succeeded)"));
        }

        [Fact]
        public void NoDanceWithoutMusic()
        {
            Host host = new Host(1, 1000, 0);
            GameObject floor = host.Create("DanceFloorStore");
            Assert.False(host.Run(floor, "DanceStore:DanceSolo"));
            Assert.True(Has(host, "NeedMusicToDance"));
        }
    }
}
