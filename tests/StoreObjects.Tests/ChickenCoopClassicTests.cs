/*
 * Checks the classic chicken coop's eggs, chicks, jokes, fights and feeding. Coop creates the coop
 * on a Debug host with a given seed. Eggs need a 300-minute Wait before harvest. Seed 1 yields a
 * rotten egg or an argument, and seed 2 yields a golden egg or enlightenment. DEBUG_ interactions
 * add chicks and clear the fight cooldown, so each test can show both sides of those rules.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ChickenCoopClassicTests : HostTest
    {
        private const string Key = "Store/Objects/ChickenCoopClassic:";
        /// <summary>
        /// Four raw buff keys checked with HasElement.
        /// </summary>
        private const ulong Eggstatic = 11132721365296021576UL;
        private const ulong ChickenBlocked = 11132721365296021577UL;
        private const ulong Enlightenment = 11132721365296021579UL;
        private const ulong ChickMagnet = 11132721365296021580UL;

        private static Host Coop(int seed, out GameObject coop)
        {
            Host host = new Host(2, 1000, seed);
            host.Debug = true;
            coop = host.Create("ChickenCoopClassic");
            return host;
        }

        [Fact]
        public void EggsComeAtFiveAndARottenOneSmells()
        {
            GameObject coop;
            Host host = Coop(1, out coop);
            host.Wait(coop, 300);
            Assert.True(host.Run(coop, "HarvestEggs"));
            // A harvest puts between 2 and 6 Ingredient stacks into Ada's inventory. It also
            // leaves the rotten-egg smell with hygiene at 20. The partial notification text leaves
            // the egg count open.
            Assert.InRange(host.Actor.Inventory.GetTopStackItems().OfType<Ingredient>().Count(), 2, 6);
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.RottenEggSmell));
            Assert.Equal(20f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            Assert.True(Has(host, "notification: " + Key + "FoundEggsAndRotten (Ada Lane, "));
        }

        [Fact]
        public void NoEggsCanBeHarvestedBeforeTheyCome()
        {
            GameObject coop;
            Host host = Coop(1, out coop);
            // Without the wait, harvest is refused, and the message carries 300, the same number
            // of minutes the other tests wait.
            Assert.False(host.Run(coop, "HarvestEggs"));
            Assert.True(Has(host, "(" + Key + "NoEggsYetMinutes (300))"));
        }

        [Fact]
        public void AGoldenEggIsEggstaticWhileHeldAndRotsInHalfADay()
        {
            GameObject coop;
            Host host = Coop(2, out coop);
            host.Wait(coop, 300);
            Assert.True(host.Run(coop, "HarvestEggs"));
            Assert.True(Has(host, "notification: " + Key + "FoundEggsAndGolden"));
            // A golden egg sets fun to 80 and adds Eggstatic. After 720 more minutes, half of a
            // 1440-minute day, the buff is gone and the egg is replaced with a rotten one.
            Assert.Equal(80f, host.Actor.Motives.GetValue(CommodityKind.Fun));
            Assert.True(host.Actor.BuffManager.HasElement(Eggstatic));
            host.Wait(coop, 720);
            Assert.False(host.Actor.BuffManager.HasElement(Eggstatic));
            Assert.True(Has(host, "notification: " + Key + "ReplacedWithRottenEgg (Ada Lane)"));
        }

        [Fact]
        public void PlayingWithTheChicksGivesTheChickMagnet()
        {
            GameObject coop;
            Host host = Coop(2, out coop);
            // PlayWithChicks is refused until DEBUG_AddChicks puts chicks in the coop.
            Assert.False(host.Run(coop, "PlayWithChicks"));
            Assert.True(host.Run(coop, "DEBUG_AddChicks"));
            Assert.True(host.Run(coop, "PlayWithChicks"));
            Assert.True(host.Actor.BuffManager.HasElement(ChickMagnet));
        }

        [Fact]
        public void AJokeCanEnlightenTheSim()
        {
            GameObject coop;
            Host host = Coop(2, out coop);
            Assert.True(host.Run(coop, "TellChickenJoke"));
            Assert.True(host.Actor.BuffManager.HasElement(Enlightenment));
        }

        [Fact]
        public void AJokeCanStartAnArgumentAndThenAFightWithItsCooldown()
        {
            GameObject coop;
            Host host = Coop(1, out coop);
            Assert.True(host.Run(coop, "TellChickenJoke"));
            Assert.True(Has(host, "notification: " + Key + "ArgumentResponse (Ada Lane)"));
            // After the joke's argument a fight is allowed and adds ChickenBlocked. A second fight
            // is refused until DEBUG_ClearFightCooldown runs.
            Assert.True(host.Run(coop, "FightChicken"));
            Assert.True(host.Actor.BuffManager.HasElement(ChickenBlocked));
            Assert.False(host.Run(coop, "FightChicken"));
            Assert.True(host.Run(coop, "DEBUG_ClearFightCooldown"));
            Assert.True(host.Run(coop, "FightChicken"));
        }

        [Fact]
        public void FeedingCostsFiveAndBringsAnEveningBatch()
        {
            GameObject coop;
            Host host = Coop(1, out coop);
            host.Wait(coop, 300);
            // This harvest's result is not checked. It takes the first batch so that the later
            // harvest can only succeed from the batch brought by feeding.
            host.Run(coop, "HarvestEggs");
            Assert.True(host.Run(coop, "FeedChickens"));
            // Feeding takes 5 from the funds, bringing them from 1000 to 995.
            Assert.Equal(995, host.Household.FamilyFunds);
            host.Wait(coop, 720);
            Assert.True(host.Run(coop, "HarvestEggs"));
        }
    }
}
