/*
 * Drives a TreeOfProsperity through a Host and checks what it does to motives, skills and the host
 * trace. Tree builds the host, creates the tree and waits one tick on it, and every test here
 * starts from that tree. Order matters: a fruit only shows on the tick after Imbue, and picking
 * before any imbue is refused.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class TreeOfProsperityTests : HostTest
    {
        private const string Key = "Store/Objects/TreeOfProsperity:";

        /// <summary>
        /// Host(2, 1000, 1) gives a household whose second sim, Sims[1], the firefly test reads.
        /// Debug is set on every tree host, and that test runs a Debug_ interaction.
        /// </summary>
        private static Host Tree(out TreeOfProsperity tree)
        {
            Host host = new Host(2, 1000, 1);
            host.Debug = true;
            tree = (TreeOfProsperity)host.Create("TreeOfProsperity");
            host.Wait(tree, 1);
            return host;
        }

        [Fact]
        public void ImbuingGrowsThePickedFruitAtTheNextTickForThirtyEnergy()
        {
            TreeOfProsperity tree;
            Host host = Tree(out tree);
            Assert.True(host.Run(tree, "Imbue:Mind"));
            // Energy reads 20 after the thirty-energy imbue named in the test, so the actor
            // started at 50 (50 - 30 = 20).
            Assert.Equal(20f, host.Actor.Motives.GetValue(CommodityKind.Energy));
            // The fruit is not there yet when Imbue returns; the field change to Mind appears only
            // after one more tick.
            host.Wait(tree, 1);
            Assert.True(Has(host, "changed: TreeOfProsperity.mCurrentFruitType Empty -> Mind"));
        }

        [Fact]
        public void EatingAFruitRaisesASkillOfItsListAndHunger()
        {
            TreeOfProsperity tree;
            Host host = Tree(out tree);
            // Before any imbue the tree holds no fruit, so PickFruit is refused and the refusal is
            // traced under the tree's key.
            Assert.False(host.Run(tree, "PickFruit"));
            Assert.True(Has(host, "refused: " + Key + "PickFruit"));
            host.Run(tree, "Imbue:Mind");
            host.Wait(tree, 1);
            Assert.True(host.Run(tree, "PickFruit"));
            // One Mind fruit gives Slackbottery level 1, shows the Mind skill-bonus notification
            // and leaves hunger at 70.
            Assert.Equal(1, host.Actor.SkillManager.GetSkillLevel(SkillNames.Slackbottery));
            Assert.True(Has(host, "notification: " + Key + "SkillBonusFromFruitOfMind (Ada Lane, Slackbottery)"));
            Assert.Equal(70f, host.Actor.Motives.GetValue(CommodityKind.Hunger));
        }

        [Fact]
        public void AFireflyShowAndAdmiringTheTreeAreFun()
        {
            TreeOfProsperity tree;
            Host host = Tree(out tree);
            Assert.True(host.Run(tree, "Debug_StartLightShow:Fireflies"));
            host.Wait(tree, 60);
            Assert.Equal(80f, host.Household.Sims[1].Motives.GetValue(CommodityKind.Fun), 0);
            Assert.True(host.Run(tree, "ViewObjects"));
            Assert.True(Has(host, "motive Fun: +10"));
        }
    }
}
