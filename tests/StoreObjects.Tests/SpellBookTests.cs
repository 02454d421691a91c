/*
 * Learns spells from a spell book under a minute cap on the host's run, then casts them from the
 * actor and checks notifications, buffs and relationship changes. Learn is the shared setup: it
 * builds the host, creates the book and requires the lesson to succeed before any cast is tried.
 * The seed passed in decides whether a random cast succeeds.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SpellBookTests : HostTest
    {
        private const string Key = "Store/Objects/SpellBook:";
        private const ulong MakingMagic = 11132721365296055977UL;
        private const ulong Cursed = 11132721365296055987UL;

        /// <summary>
        /// The cap is raised to 120 minutes so that the 100-minute lesson can finish inside one
        /// Run. The assert makes any setup failure show up here rather than in the cast.
        /// </summary>
        private static Host Learn(int seed, string spell, out GameObject book)
        {
            Host host = new Host(2, 1000, seed);
            host.CapMinutes = 120;
            book = host.Create("SpellBook");
            Assert.True(host.Run(book, "LearnSpells:" + spell));
            return host;
        }

        [Fact]
        public void LearningASpellTakesAHundredStepsAndGivesTheCastingBuff()
        {
            GameObject book;
            Host host = Learn(1, "MoodElevatus", out book);
            // The learn notification carries the 100-minute stamp, and the casting buff must be
            // present afterwards.
            Assert.True(Has(host, "[  100 min] notification: " + Key + "SpellLearnMoodElevatus (Ada Lane)"));
            Assert.True(host.Actor.BuffManager.HasElement(MakingMagic));
        }

        [Fact]
        public void ACancelledLessonKeepsItsProgress()
        {
            Host host = new Host(2, 1000, 1);
            // A 40-minute cap cuts the 100-minute lesson short, so this first Run returns false.
            host.CapMinutes = 40;
            GameObject book = host.Create("SpellBook");
            Assert.False(host.Run(book, "LearnSpells:MoodElevatus"));
            host.CapMinutes = 120;
            Assert.True(host.Run(book, "LearnSpells:MoodElevatus"));
            // The second run still ends at the 100-minute stamp instead of 140, so the 40 minutes
            // spent earlier count toward the lesson.
            Assert.True(Has(host, "[  100 min] notification: " + Key + "SpellLearnMoodElevatus (Ada Lane)"));
        }

        /// <summary>
        /// Seed 1 makes the cast succeed and seed 2 makes it fail.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void MoodElevatusCheersTheRoomOrFails(int seed, bool cheers)
        {
            GameObject book;
            Host host = Learn(seed, "MoodElevatus", out book);
            // The spell is an interaction on the actor itself, run by the actor.
            Assert.Equal(cheers, host.Run(host.Actor, "CastSpell:MoodElevatus", host.Actor));
            Sim ben = host.Household.Sims[1];
            // A success raises the two sims' liking from 0 by 50, and a failure posts SpellFail
            // instead, so exactly one of the two lines appears.
            Assert.Equal(cheers, Has(host, "relationship: Ada Lane and Ben Lane liking +50 (now 50)"));
            Assert.Equal(!cheers, Has(host, "notification: " + Key + "SpellFail (Ada Lane)"));
        }

        [Fact]
        public void UnleashAnimaleCursesTheOthers()
        {
            GameObject book;
            Host host = Learn(1, "UnleashAnimale", out book);
            Assert.True(host.Run(host.Actor, "CastSpell:UnleashAnimale", host.Actor));
            // The other sim gets the cursed buff, and liking drops from 0 to -50.
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(Cursed));
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking -50 (now -50)"));
        }

        [Fact]
        public void SummoningBringsASimOverAndReviewingShowsItsBonus()
        {
            GameObject book;
            Host host = Learn(1, "Summon", out book);
            Assert.True(host.Run(host.Actor, "CastSpell:Summon", host.Actor));
            Assert.True(Has(host, "Ben Lane teleported"));
            // Reviewing the learned spell after the cast posts the review notification.
            Assert.True(host.Run(book, "ReviewSpells:Summon"));
            Assert.True(Has(host, "notification: " + Key + "SpellReviewSummon (Ada Lane)"));
        }

        [Fact]
        public void EnchantingNeedsTheSpellAndThenEnchantsTheBook()
        {
            Host host = new Host(2, 1000, 1);
            host.CapMinutes = 120;
            GameObject book = host.Create("SpellBook");
            // SpellEnchant is refused before Enchant is learned. After LearnSpells:Enchant, the
            // same call succeeds and posts the cast notification.
            Assert.False(host.Run(book, "SpellEnchant"));
            Assert.True(host.Run(book, "LearnSpells:Enchant"));
            Assert.True(host.Run(book, "SpellEnchant"));
            Assert.True(Has(host, "notification: " + Key + "SpellCastEnchant (Ada Lane)"));
        }
    }
}
