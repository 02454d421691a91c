/*
 * Exercises the Violin: playing, performing, serenading, busking for tips and the audience
 * interactions that a playing sim offers. Fiddler gives the actor a violin skill at a chosen level
 * and a violin, with CapMinutes at 150. BenPlaying instead sets the second household sim to level
 * 6, queues its interaction on the violin and waits five minutes, so the others can join a piece
 * already under way. Counter reads the skill's private fields by reflection; a name that does not
 * exist makes GetField return null and the GetValue call throw.
 */
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ViolinTests : HostTest
    {
        /// <summary>
        /// A SkillNames value cast from a number; every violin skill lookup in this class goes
        /// through it.
        /// </summary>
        private const SkillNames ViolinSkill = (SkillNames)12874148UL;

        private static Host Fiddler(int level, out GameObject violin)
        {
            Host host = new Host(2, 1000, 0);
            // Every timed trace line these tests check (48.3, 121.1 and 121 minutes) falls below
            // this cap.
            host.CapMinutes = 150;
            SetLevel(host.Actor, level);
            violin = host.Create("Violin");
            return host;
        }

        private static void SetLevel(Sim sim, int level)
        {
            Skill skill = sim.SkillManager.AddElement(ViolinSkill);
            // Level and points are set together, with points at level times Skill.kPointsPerLevel:
            // level 6 carries 6 * kPointsPerLevel points.
            skill.SkillLevel = level;
            skill.SkillPoints = level * Skill.kPointsPerLevel;
        }

        /// <summary>One of the violin skill's own counters (watchers, pieces, tips).</summary>
        private static int Counter(Sim sim, string field)
        {
            Skill skill = sim.SkillManager.GetElement(ViolinSkill);
            // Instance | NonPublic finds only non-public instance fields, and the cast unboxes the
            // value, so the field must hold an int or the cast throws.
            return (int)skill.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(skill);
        }

        /// <summary>Ben plays the violin (for tips or not) from level 6, and the clock runs on five minutes.</summary>
        private static Host BenPlaying(string interaction, out GameObject violin, out Sim ben)
        {
            Host host = new Host(2, 1000, 0);
            host.CapMinutes = 150;
            ben = host.Household.Sims[1];
            SetLevel(ben, 6);
            violin = host.Create("Violin");
            // The interaction is queued for the second sim, not run for the actor, so the actor
            // stays free for the audience interactions.
            host.Queue(violin, interaction, ben);
            host.Wait(violin, 5);
            return host;
        }

        [Fact]
        public void PlayingFromTheWorldGainsSkillCountsThePieceAndPleasesTheListeners()
        {
            GameObject violin;
            Host host = Fiddler(6, out violin);
            Assert.True(host.Run(violin, "Play"));
            // At level 6 a play from the world gives the player 20 skill points and gives
            // EnjoyingTheMusic to the listener only.
            Assert.True(Has(host, "skill points: ViolinSkill +20 for Ada Lane"));
            Assert.True(Has(host, "buff added: EnjoyingTheMusic on Ben Lane"));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.EnjoyingTheMusic));
            Assert.Equal(1, Counter(host.Actor, "mNumberOfTraditionalCompositions"));
            // The play counts one traditional composition and leaves the violin in an inventory.
            Assert.True(violin.InInventory);

            // Rerunning at level 5 shows that no listener buff is given at that level.
            host = Fiddler(5, out violin);
            Assert.True(host.Run(violin, "Play"));
            Assert.False(Has(host, "buff added: EnjoyingTheMusic"));
        }

        [Fact]
        public void PerformingACompositionPlaysThatPieceForFortyFiveMinutes()
        {
            GameObject violin;
            Host host = Fiddler(6, out violin);
            Assert.True(host.Run(violin, "PerformComposition:violin_playg_group"));
            Assert.True(Has(host, "sound: violin_playg_group"));
            // The composition's end is traced at 48.3 minutes, a little over the forty-five in the
            // test name.
            Assert.True(Has(host, "[ 48.3 min] ended: Store/Objects/Violin:violin_playg_group (succeeded)"));
        }

        [Fact]
        public void SerenadingKeepsThePickedSimListeningToTheEnd()
        {
            GameObject violin;
            Host host = Fiddler(6, out violin);
            Assert.True(host.Run(violin, "Serenade"));
            Assert.True(Has(host, "[    0 min] started: Store/Objects/Violin:BeSerenaded (Ben Lane)"));
            // BeSerenaded starts at minute 0 and ends at 121.1, so the picked sim listens through
            // the whole piece.
            Assert.True(Has(host, "[121.1 min] ended: Store/Objects/Violin:BeSerenaded"));
        }

        [Fact]
        public void PlayingForTipsIsRefusedBelowLevelFour()
        {
            GameObject violin;
            // Level 3 is one below the lowest level that the test name allows for busking.
            Host host = Fiddler(3, out violin);
            Assert.False(host.Run(violin, "PlayForTips"));
            Assert.True(Has(host, "refused: Store/Objects/Violin:PlayForTips"));
        }

        [Fact]
        public void AVisitorTipsTheBuskerFromItsOwnFunds()
        {
            GameObject violin;
            Sim ben;
            Host host = BenPlaying("PlayForTips", out violin, out ben);
            Assert.True(Has(host, "created: CaseTipJar"));
            Sim visitor = host.AddVisitor();
            Assert.True(host.Run(violin, "Tip", visitor));
            int tip = Counter(ben, "mTipsEarned");
            // The tip is read from the player's mTipsEarned and must lie between 10 and 20. The
            // same amount leaves the visitor's 1000 and joins the household's 1000; a tip of 15
            // gives 985 and 1015.
            Assert.InRange(tip, 10, 20);
            Assert.Equal(1000 - tip, visitor.FamilyFunds);
            Assert.Equal(1000 + tip, host.Household.FamilyFunds);
        }

        [Fact]
        public void ADancerDancesUntilThePieceEnds()
        {
            GameObject violin;
            Sim ben;
            Host host = BenPlaying("Play", out violin, out ben);
            host.Run(violin, "DanceSolo");
            // The dance begins at minute 5, when BenPlaying's wait ends, and ends at 121 with the
            // piece, under the stereo's DanceSolo key.
            Assert.True(Has(host, "[    5 min] Ada Lane dances"));
            Assert.True(Has(host, "[  121 min] ended: Gameplay/Objects/Electronics/Stereo/DanceSolo:DanceSolo"));
        }

        [Fact]
        public void AWatcherIsCountedAndWatchesUntilThePieceEnds()
        {
            GameObject violin;
            Sim ben;
            Host host = BenPlaying("Play", out violin, out ben);
            Assert.True(host.Run(violin, "WatchViolin"));
            // Watching raises the player's mNumberOfWatchers to 1, and the Watch ends as succeeded
            // when the piece ends at 121 minutes.
            Assert.Equal(1, Counter(ben, "mNumberOfWatchers"));
            Assert.True(Has(host, "[  121 min] ended: Gameplay/Excel/Socializing/Action:Watch (succeeded)"));
        }

        [Fact]
        public void ABreakStopsThePlayer()
        {
            GameObject violin;
            Sim ben;
            Host host = BenPlaying("Play", out violin, out ben);
            Assert.True(host.Run(violin, "TakeABreak"));
            // The break cuts the piece short: PlayTradish ends as failed at 8.3 minutes.
            Assert.True(Has(host, "[  8.3 min] ended: Store/Objects/Violin:PlayTradish (failed)"));
        }

        [Fact]
        public void ThePlayerOffersTheAudienceInteractionsWhilePlaying()
        {
            GameObject violin;
            Sim ben;
            Host host = BenPlaying("PlayForTips", out violin, out ben);
            // Every name must appear somewhere in the joined listing of what the playing sim
            // offers.
            string listing = string.Join("\n", host.Listing(ben));
            foreach (string name in new[] { "WatchViolin:", "DanceSolo:", "Tip:", "TakeABreak:" })
            {
                Assert.Contains(name, listing);
            }
        }
    }
}
