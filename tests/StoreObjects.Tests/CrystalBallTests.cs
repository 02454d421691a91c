/*
 * Drives a crystal ball through a seeded Host, then checks the Host's trace lines and the actor's
 * skills and buffs. Each test builds its scene with Ball, which sets the chair count and the
 * random seed, runs one interaction by name and reads its outcome. The seed picks the random
 * branch: seed 6 and seed 8 each give a different bad fortune later on, while seeds 0 and 3 give
 * the readings checked here.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class CrystalBallTests : HostTest
    {
        /// <summary>
        /// Buff id cast from a raw number; adding it to the actor is what lets SpellEnchant pass
        /// its check.
        /// </summary>
        private const BuffNames MakingMagic = (BuffNames)11132721365296055977UL;

        /// <summary>A ball with its chairs, the sims seated in them.</summary>
        private static Host Ball(int chairs, int seed, out GameObject ball)
        {
            // Two sims and 1000 in funds; the seed fixes which random fortune a run draws, so each
            // expected trace line holds only for its own seed.
            Host host = new Host(2, 1000, seed);
            ball = host.Create("CrystalBall");
            host.AddChairs(ball, chairs);
            // Seats the household's sims in the added chairs; with only one chair, TellSimFortune
            // is refused.
            host.Seat(ball);
            return host;
        }

        [Fact]
        public void AnOwnFortuneIsToldWithItsBlessing()
        {
            GameObject ball;
            Host host = Ball(1, 1, out ball);
            Assert.True(host.Run(ball, "TellOwnFortune"));
            Assert.NotNull(host.Actor.SkillManager.GetSkill<Skill>(SkillNames.Fortune));
            Assert.True(Has(host, "buff added: FortunesBlessing on Ada Lane"));
            Assert.True(Has(host, "notification: Store/Objects/CrystalBall:GoodFortune"));
        }

        [Fact]
        public void ABadFortuneStrikesHoursLater()
        {
            GameObject ball;
            Host host = Ball(1, 6, out ball);
            host.Run(ball, "TellOwnFortune");
            // Waiting 1300 minutes covers both fund losses, at 305 and 1205 minutes after the
            // reading.
            host.Wait(ball, 1300);
            Assert.True(Has(host, "[  305 min] funds: -134 (now 866)"));
            Assert.True(Has(host, "[ 1205 min] funds: -278 (now 167)"));
            host = Ball(1, 8, out ball);
            host.Run(ball, "TellOwnFortune");
            // With seed 8 the hit is to liking rather than funds, also at 305 minutes, so 330
            // minutes is enough.
            host.Wait(ball, 330);
            Assert.True(Has(host, "[  305 min] relationship: Ada Lane and Ben Lane liking -45"));
        }

        [Fact]
        public void ASimHearsItsFortuneAndLikesTheTellerMore()
        {
            GameObject ball;
            Host host = Ball(2, 0, out ball);
            Assert.True(host.Run(ball, "TellSimFortune"));
            Assert.True(Has(host, "buff added: AerieasForecast_Badluck_small on Ben Lane"));
            Assert.True(Has(host, "relationship: Ben Lane and Ada Lane liking +30"));
        }

        [Fact]
        public void ABogusFortuneOnlyTellsAndMovesTheLiking()
        {
            GameObject ball;
            Host host = Ball(2, 3, out ball);
            Assert.True(host.Run(ball, "TellSimBogus"));
            Assert.True(Has(host, "notification: Store/Objects/CrystalBall:GoodFortune"));
            Assert.True(Has(host, "relationship: Ben Lane and Ada Lane liking +30"));
            Assert.False(Has(host, "buff added"));
        }

        [Fact]
        public void ReadingToAnotherSimNeedsTwoChairs()
        {
            GameObject ball;
            Host host = Ball(1, 0, out ball);
            Assert.False(host.Run(ball, "TellSimFortune"));
            Assert.True(Has(host, "Store/Objects/CrystalBall:NeedTwoChairs"));
        }

        [Fact]
        public void AnEnchantmentNeedsMagicAndLastsFiveHours()
        {
            GameObject ball;
            Host host = Ball(0, 1, out ball);
            // No chairs are needed, but without the MakingMagic buff the spell is refused.
            Assert.False(host.Run(ball, "SpellEnchant"));
            host.Actor.BuffManager.AddElement(MakingMagic, Origin.None);
            Assert.True(host.Run(ball, "SpellEnchant"));
            Assert.True(Has(host, "notification: Store/Objects/CrystalBall:SpellCastEnchant"));
            // 310 minutes is just past five hours (300), by which the enchantment effect field has
            // been set to null.
            host.Wait(ball, 310);
            Assert.True(Has(host, "changed: CrystalBall.mEnchantedEffect set -> null"));
        }
    }
}
