/*
 * Calls the store gambling skill's distraction and win and loss methods directly, without an
 * interaction, and reads the buffs they add and remove from the trace. NewSkill adds the skill to
 * the actor by a numeric id and casts it to the store's skill type. The buffs are matched by the
 * hex ids under which they appear in trace lines.
 */
using System.Linq;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class GamblingSkillTests : HostTest
    {
        private const string WinningStreak = "0x9A7F5F1919DF0003", Winning = "0x9A7F5F1919DF0004", Losing = "0x9A7F5F1919DF0005";
        private const string Distracted = "0x9A7F5F1919DF0007", Annoyed = "0x9A7F5F1919DF0008", EgoBoost = "0x9A7F5F1919DF0009";

        private static GamblingSkill.GamblingSkillStore NewSkill(Host host)
        {
            // The cast fails if the added element is not the store's gambling skill type.
            return (GamblingSkill.GamblingSkillStore)host.Actor.SkillManager.AddElement((SkillNames)12874146);
        }


        [Fact]
        public void DistractionGivesDistractedThenAnnoyedAndTheBuffsEndClearsIt()
        {
            Host host = new Host(2, 1000, 0);
            GamblingSkill.GamblingSkillStore skill = NewSkill(host);
            // Three distractions stay below the point where Distracted is added; the fourth adds
            // it.
            for (int i = 0; i < 3; i++)
            {
                skill.Distraction();
            }
            Assert.False(Has(host, Distracted));
            skill.Distraction();
            Assert.True(Has(host, "buff added: " + Distracted));
            // Calls five and six swap Distracted for Annoyed and leave DistractionLevel at 60.
            skill.Distraction();
            skill.Distraction();
            Assert.True(Has(host, "buff removed: " + Distracted));
            Assert.True(Has(host, "buff added: " + Annoyed));
            Assert.Equal(60f, skill.DistractionLevel);
            // Removing this buff by its id sets DistractionLevel back to zero.
            host.Actor.BuffManager.RemoveElement(11132721365296021512UL);
            Assert.Equal(0f, skill.DistractionLevel);
        }

        [Fact]
        public void ADisciplinedSimGetsTheEgoBoostInstead()
        {
            Host host = new Host(2, 1000, 0);
            // With Competitive, the very first distraction gives EgoBoost, and Distracted never
            // appears.
            host.Actor.TraitManager.AddElement(TraitNames.Competitive);
            GamblingSkill.GamblingSkillStore skill = NewSkill(host);
            skill.Distraction();
            Assert.True(Has(host, "buff added: " + EgoBoost));
            Assert.False(Has(host, Distracted));
        }

        [Fact]
        public void WinsAndLossesMoveTheStreakBuffs()
        {
            Host host = new Host(2, 1000, 0);
            GamblingSkill.GamblingSkillStore skill = NewSkill(host);
            // Two wins add nothing; the third adds Winning, and the sixth replaces it with
            // WinningStreak.
            skill.Win(10);
            skill.Win(10);
            Assert.False(Has(host, Winning));
            skill.Win(10);
            Assert.True(Has(host, "buff added: " + Winning));
            for (int i = 0; i < 3; i++)
            {
                skill.Win(10);
            }
            Assert.True(Has(host, "buff added: " + WinningStreak));
            Assert.True(Has(host, "buff removed: " + Winning));
            // Six losses then add Losing; the two id checks after it confirm that one buff is held
            // and another is gone.
            for (int i = 0; i < 6; i++)
            {
                skill.Loss(10);
            }
            Assert.True(Has(host, "buff added: " + Losing));
            Assert.True(host.Actor.BuffManager.HasElement(11132721365296021509UL));
            Assert.False(host.Actor.BuffManager.HasElement(11132721365296021507UL));
        }
    }
}
