/*
 * Tests the RoutineMachine's teleports to work, shop, community lot and gym, plus its upgrades and
 * how it breaks. Each test builds a host and sets up what the route needs first. GiveJob supplies
 * a career with an office location, AddLot supplies a target lot, and motive values set the sim's
 * state. Results are checked through the actor's position, motives, buffs, the machine's Broken
 * and upgrade flags, and expected trace text. The seed picks between outcomes such as a shock or a
 * breakage during an upgrade.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class RoutineMachineTests : HostTest
    {
        [Fact]
        public void ASimIsFreshenedUpAndSentToWorkEarlyForABonus()
        {
            Host host = new Host(2, 1000, 0);
            // GiveJob returns the Career whose OfficeLocation position is where the actor is
            // expected to land.
            Career job = host.GiveJob(host.Actor);
            // Hunger is set low at 10, so reading 100 after the trip shows the machine refilled
            // it.
            host.Actor.Motives.SetValue(CommodityKind.Hunger, 10f);
            GameObject machine = host.Create("RoutineMachine");
            Assert.True(host.Run(machine, "TeleportToWorkOrSchool"));
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Hunger));
            Assert.Equal(job.OfficeLocation.Position, host.Actor.Position);
            Assert.True(Has(host, "Ada Lane goes to work"));
            // An hour of waiting after arrival lets the performance bonus grow above zero.
            host.Wait(machine, 60);
            Assert.True(job.PerformanceBonusPerHour > 0f);
        }

        [Fact]
        public void AnExhaustedSimDreamsItsWayThroughAndTheMachineBreaks()
        {
            Host host = new Host(2, 1000, 0);
            host.GiveJob(host.Actor);
            // Energy at -50 sends the trip through the dream path: the machine breaks, a choice
            // dialog opens, and one of three Dreamscape buffs is given. The test accepts any of
            // the three.
            host.Actor.Motives.SetValue(CommodityKind.Energy, -50f);
            GameObject machine = host.Create("RoutineMachine");
            Assert.True(host.Run(machine, "TeleportToWorkOrSchool"));
            Assert.True(machine.Repairable.Broken);
            Assert.True(Has(host, "dialog: Store/Objects/RoutineMachine/Explore:ChoiceDialog"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.DreamscapeBad) || host.Actor.BuffManager.HasElement(BuffNames.DreamscapeGood1) || host.Actor.BuffManager.HasElement(BuffNames.DreamscapeGood2));

            // Repair clears Broken and also stops the puddle left by the breakdown.
            Assert.True(host.Run(machine, "Repair"));
            Assert.False(machine.Repairable.Broken);
            Assert.True(Has(host, "the puddle from RoutineMachine stops"));
        }

        [Fact]
        public void AShopperGoesShoppingOrIsToldThereIsNoShop()
        {
            Host host = new Host(2, 1000, 0);
            GameObject machine = host.Create("RoutineMachine");
            // With no shopping lot the trip is refused with NoShopsFound. Adding a
            // ShoppingRabbitHole lot gives a target whose Position the actor then takes.
            Assert.False(host.Run(machine, "TeleportToShop"));
            Assert.True(Has(host, "(Store/Objects/RoutineMachine:NoShopsFound)"));

            Lot shop = host.AddLot("ShoppingRabbitHole");
            Assert.True(host.Run(machine, "TeleportToShop"));
            Assert.Equal(shop.Position, host.Actor.Position);
            Assert.True(Has(host, "Ada Lane shops at ShoppingRabbitHole"));
        }

        [Fact]
        public void AVisitorLandsOnTheCommunityLotAndTheSpeakersPlayToIt()
        {
            Host host = new Host(2, 1000, 0);
            host.AddLot("Downtown");
            host.Actor.Motives.SetValue(CommodityKind.Hunger, 10f);
            GameObject machine = host.Create("RoutineMachine");
            // UpgradeSpeakers switches the geometry state to "Upgrade". The later trip adds +3
            // Fun, so the upgraded speakers play to the sim on arrival.
            Assert.True(host.Run(machine, "UpgradeSpeakers"));
            Assert.Equal("Upgrade", machine.GeometryState);
            Assert.True(host.Run(machine, "TeleportToCommunityLot"));
            Assert.True(Has(host, "motive Fun: +3"));
            Assert.True(Has(host, "Ada Lane visits Downtown"));
        }

        [Fact]
        public void AGymGoerLandsAtTheGym()
        {
            Host host = new Host(2, 1000, 0);
            Lot gym = host.AddLot("Gym");
            GameObject machine = host.Create("RoutineMachine");
            Assert.True(host.Run(machine, "TeleportToGym"));
            Assert.Equal(gym.Position, host.Actor.Position);
        }

        [Fact]
        public void TheUpgradesAreKeptAndAnUnbreakableMachineNeverBreaks()
        {
            Host host = new Host(2, 1000, 0);
            host.GiveJob(host.Actor);
            GameObject machine = host.Create("RoutineMachine");
            Assert.True(host.Run(machine, "UpgradeTransporter"));
            Assert.True(machine.Upgradable.PerfectTeleportation);
            // PreventBreakage can be applied only once. With it in place, the same -50 Energy trip
            // that breaks the machine above leaves it intact.
            Assert.True(host.Run(machine, "UpgradePreventBreakage"));
            Assert.False(host.Run(machine, "UpgradePreventBreakage"));
            host.Actor.Motives.SetValue(CommodityKind.Energy, -50f);
            Assert.True(host.Run(machine, "TeleportToWorkOrSchool"));
            Assert.False(machine.Repairable.Broken);
        }

        [Fact]
        public void AnUnskilledUpgradersMisstepShocksThemOrBreaksTheMachine()
        {
            // Seed 14 with Handiness added gives a shock. Seed 22 on a fresh host without the
            // skill added breaks the machine instead.
            Host host = new Host(2, 1000, 14);
            host.Actor.SkillManager.AddElement(SkillNames.Handiness);
            GameObject machine = host.Create("RoutineMachine");
            Assert.True(host.Run(machine, "UpgradeSpeakers"));
            Assert.True(Has(host, "Ada Lane shocked by RoutineMachine"));
            host = new Host(2, 1000, 22);
            machine = host.Create("RoutineMachine");
            host.Run(machine, "UpgradeSpeakers");
            Assert.True(machine.Repairable.Broken);
        }
    }
}
