/*
 * Checks each WishingWell wish and side interaction on a Host whose seed picks the outcome of a
 * wish. Wish creates the well, runs the wish and asserts the one-coin charge, so every test built
 * on it starts with funds at 999. Tests that need other funds, a career or a second wisher build
 * their own host. Outcomes are read from the trace, buffs, motives, inventory, relationships and
 * the household's sim descriptions.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class WishingWellTests : HostTest
    {
        private const string Key = "Store/Objects/WishingWell:";


        private static Host Wish(int seed, string wish, out GameObject well)
        {
            Host host = new Host(2, 1000, seed);
            well = host.Create("WishingWell");
            host.Run(well, wish);
            // A wish through this helper costs one: 1000 becomes 999, and the helper fails right
            // here if no charge was traced.
            Assert.True(Has(host, "funds: -1 (now 999)"));
            return host;
        }

        [Fact]
        public void ALoveWishCanTurnAFrogIntoACrush()
        {
            GameObject well;
            Host host = Wish(8, "WishForLove", out well);
            // Single throws unless exactly one sim on the lot is outside the household; that sim
            // is the frog the love wish brought.
            Sim frog = host.Lot.GetSims().Single(s => s.Household != host.Household);
            // With seed 8 the love wish leaves the actor and the frog as a Crush, with FirstKiss
            // on both.
            Assert.Equal("Crush", LongTermRelationshipTypesOf(host.Actor, frog));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.FirstKiss));
            Assert.True(frog.BuffManager.HasElement(BuffNames.FirstKiss));
            Assert.True(host.Actor.BuffManager.HasElement(11132721365296021514UL));
        }

        private static string LongTermRelationshipTypesOf(Sim a, Sim b)
        {
            // The relationship is fetched with false, and its current long-term type is turned
            // into its name for the comparison.
            return a.GetRelationship(b, false).LTR.CurrentLTR.ToString();
        }

        [Fact]
        public void AWealthWishRainsMoney()
        {
            GameObject well;
            Host host = Wish(6, "WishForWealth", out well);
            // With seed 6 the wish rains 483: 999 + 483 = 1482.
            Assert.True(Has(host, "funds: +483 (now 1482)"));
        }

        [Fact]
        public void AWealthWishCanGiveALuckyCoinThatBringsItsBuff()
        {
            GameObject well;
            Host host = Wish(2, "WishForWealth", out well);
            Assert.True(Has(host, "notification: " + Key + "FoundLuckyCoin (Ada Lane)"));
            // The coin must be the only inventory stack. Its buff lasts while it is held and is
            // gone once RemoveByForce takes the coin out.
            GameObject coin = host.Actor.Inventory.GetTopStackItems().Single();
            Assert.Equal("accessoryLuckyCoin", coin.ObjectInstanceName);
            Assert.True(host.Actor.BuffManager.HasElement(11132721365296021518UL));
            host.Actor.Inventory.RemoveByForce(coin);
            Assert.False(host.Actor.BuffManager.HasElement(11132721365296021518UL));
        }

        [Fact]
        public void APowerWishMakesTheSimItsOwnBiggestFan()
        {
            GameObject well;
            Host host = Wish(2, "WishForPower", out well);
            Assert.True(host.Actor.BuffManager.HasElement(11132721365296021515UL));
            Assert.True(Has(host, "notification: " + Key + "CallbackBiggestFan (Ada Lane)"));
            // The power wish changes the actor into Swimwear; after Wait(well, 25) the trace shows
            // Everyday again.
            Assert.True(Has(host, "Ada Lane changed into Swimwear"));
            host.Wait(well, 25);
            Assert.True(Has(host, "Ada Lane changed into Everyday"));
        }

        [Fact]
        public void APowerWishPromotesASimWithAJob()
        {
            Host host = new Host(2, 1000, 4);
            // A fresh Career is set before the well is made, and the power wish with seed 4 lifts
            // its Level to 2.
            host.Actor.CareerManager.Occupation = new Career();
            GameObject well = host.Create("WishingWell");
            host.Run(well, "WishForPower");
            Assert.Equal(2, host.Actor.CareerManager.Occupation.Level);
            Assert.True(Has(host, "notification: " + Key + "PowerPromotion (Ada Lane)"));
        }

        [Fact]
        public void AHappinessWishRaisesEveryMotive()
        {
            GameObject well;
            Host host = Wish(2, "WishForHappiness", out well);
            Assert.True(host.Actor.BuffManager.HasElement(11132721365296021517UL));
            // After the happiness wish, Hunger and Social read 65 and LotSpecificCommodity21 reads
            // 50.
            Assert.Equal(65f, host.Actor.Motives.GetValue(CommodityKind.Hunger));
            Assert.Equal(65f, host.Actor.Motives.GetValue(CommodityKind.Social));
            Assert.Equal(50f, host.Actor.Motives.GetValue(CommodityKind.LotSpecificCommodity21));
        }

        [Fact]
        public void AChildWishBringsABabyThatTheSimHolds()
        {
            GameObject well;
            Host host = Wish(4, "WishForChild", out well);
            // The baby is found by its Baby age; Single throws if the wish added none or more than
            // one.
            SimDescription baby = host.Household.SimDescriptions.Single(d => d.Age == Sims3.SimIFace.CAS.CASAgeGenderFlags.Baby);
            Assert.Equal("Pip Lane", baby.FullName);
            Assert.True(baby.WasAdopted);
            Assert.True(baby.TraitManager.HasElement(TraitNames.Hydrophobic));
            Assert.Contains(baby.Genealogy, host.Actor.SimDescription.Genealogy.Children);
            // The actor then picks the baby up, which is traced as a posture transition.
            Assert.True(Has(host, "started: PostureTransitionProxyInteraction (Ada Lane)"));
        }

        [Fact]
        public void AChildWishCanBringAnEvilChild()
        {
            GameObject well;
            Host host = Wish(8, "WishForChild", out well);
            SimDescription child = host.Household.SimDescriptions.Single(d => d.Age == Sims3.SimIFace.CAS.CASAgeGenderFlags.Child);
            Assert.True(child.TraitManager.HasElement(TraitNames.Evil));
            // With seed 8 the wish brings an Evil child, whose first social is to mock the actor.
            Assert.True(Has(host, "social: Mock (" + child.FullName + " with Ada Lane)"));
        }

        [Fact]
        public void AWishIsRefusedWithNoFunds()
        {
            // Funds start at 0, so the wish is refused with InsufficientFunds while StealCoins
            // still runs.
            Host host = new Host(2, 0, 2);
            GameObject well = host.Create("WishingWell");
            Assert.False(host.Run(well, "WishForWealth"));
            Assert.True(Has(host, "(" + Key + "InsufficientFunds (Ada Lane))"));
            Assert.True(host.Run(well, "StealCoins"));
        }

        [Fact]
        public void FishingHereCatchesAFish()
        {
            Host host = new Host(2, 1000, 2);
            GameObject well = host.Create("WishingWell");
            host.Run(well, "FishHere");
            Assert.NotNull(host.Actor.SkillManager.GetElement(SkillNames.Fishing));
            Assert.True(Has(host, "event: CaughtFish"));
            // The catch fills exactly one inventory stack and starts the Fishing skill.
            Assert.Single(host.Actor.Inventory.GetTopStackItems());
        }

        [Fact]
        public void StealingCoinsCanGetTheSimWetButNotAKleptomaniac()
        {
            Host host = new Host(2, 1000, 3);
            GameObject well = host.Create("WishingWell");
            Assert.True(host.Run(well, "StealCoins"));
            // With seed 3 stealing drenches the sim: GotWet and Hygiene at 10.
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.GotWet));
            Assert.Equal(10f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            host.Actor.TraitManager.AddElement(TraitNames.Kleptomaniac);
            // After Kleptomaniac is added the same steal is refused.
            Assert.False(host.Run(well, "StealCoins"));
        }

        [Fact]
        public void ExploringTheCavesNeedsAHotSpring()
        {
            Host host = new Host(2, 1000, 3);
            GameObject well = host.Create("WishingWell");
            Assert.False(host.Run(well, "ExploreUndergroundCaves"));
            // The caves are refused until a hotSpringClassic is placed; the run then traces an
            // event naming the actor and the spring.
            host.Place("hotSpringClassic");
            Assert.True(host.Run(well, "ExploreUndergroundCaves"));
            Assert.True(Has(host, "event: 1898066761 (Ada Lane, hotSpringClassic)"));
        }

        [Fact]
        public void ASecondWisherWaitsInLineAndBothWishesComeTrue()
        {
            Host host = new Host(2, 1000, 0);
            GameObject well = host.Create("WishingWell");
            // The second sim queues Happiness before the actor's Love. Both finish, and two
            // one-coin wishes leave 1000 - 2 = 998.
            host.Queue(well, "WishForHappiness", host.Household.Sims[1]);
            Assert.True(host.Run(well, "WishForLove"));
            Assert.True(Has(host, "ended: " + Key + "Happiness (succeeded)"));
            Assert.Equal(998, host.Household.FamilyFunds);
        }

        [Fact]
        public void AChildWishCanBringAPetWithEveryPackInstalled()
        {
            GameObject well;
            Host host = Wish(2, "WishForChild", out well);
            // With seed 2 the child wish brings exactly one pet and shows the MakePetTitle text.
            Assert.Single(host.Household.PetSimDescriptions);
            Assert.True(Has(host, Key + "MakePetTitle"));
        }
    }
}
