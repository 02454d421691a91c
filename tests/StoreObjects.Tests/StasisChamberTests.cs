/*
 * Puts sims into stasis sleep and installs cybernetics from a stasis chamber, then checks buffs,
 * motives, outfits, the four granted solo powers and their effects on the lot. Enhanced is the
 * shared setup for the power tests: it adds any extra lots and installs cybernetics on the actor.
 * The powers themselves are started with RunItem using self-prefixed names. Buffs are checked
 * against fixed ids.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class StasisChamberTests : HostTest
    {
        private const ulong Cybernetic = 5462585249724625664UL;
        private const ulong HibernationSickness = 5462585249724625680UL;
        private const ulong EnvironmentScanned = 5462585249724625696UL;
        private const ulong SimulatedHappiness = 5462585249724625712UL;
        private const ulong InStasis = 5462585249724625728UL;

        /// <summary>A chamber, and Ada with the cybernetics installed in it.</summary>
        private static Host Enhanced(out GameObject chamber, params string[] lots)
        {
            Host host = new Host(2, 1000, 0);
            // Each named lot is added before the chamber is created. The wormhole tests pass one
            // lot and then read its position as Host.OtherLots[0].
            foreach (string lot in lots)
            {
                host.AddLot(lot);
            }
            chamber = host.Create("StasisChamber");
            Assert.True(host.Run(chamber, "InstallCybernetics"));
            return host;
        }

        [Fact]
        public void StasisKeepsTheSleeperFullUntilCancelledThenLeavesItSick()
        {
            Host host = new Host(2, 1000, 0);
            // The 30-minute cap is what ends this sleep, and the end line at 30.3 minutes is
            // expected to report success.
            host.CapMinutes = 30;
            GameObject chamber = host.Create("StasisChamber");
            // Hunger starts at -40 and must read 100 afterwards, so stasis fills it.
            host.Actor.Motives.SetValue(CommodityKind.Hunger, -40f);
            Assert.True(host.Run(chamber, "EnterStasisSleep"));
            Assert.True(Has(host, "buff added: 0x4BCF0057B51FF340 on Ada Lane"));
            // Once the sleep ends, this buff is gone and HibernationSickness is present instead.
            Assert.False(host.Actor.BuffManager.HasElement(InStasis));
            Assert.True(host.Actor.BuffManager.HasElement(HibernationSickness));
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Hunger));
            Assert.True(Has(host, "[ 30.3 min] ended: Store/Objects/StasisChamber:EnterStasisSleep (succeeded)"));
        }

        [Fact]
        public void ReviveEndsTheOtherSleepersStasisAndItsSicknessRefusesAnother()
        {
            Host host = new Host(2, 1000, 0);
            GameObject chamber = host.Create("StasisChamber");
            Sim ben = host.Household.Sims[1];
            // The second sim enters stasis through the queue. After 10 minutes the actor revives
            // it, and its sleep ends at 10.3 minutes.
            host.Queue(chamber, "EnterStasisSleep", ben);
            host.Wait(chamber, 10);
            Assert.True(host.Run(chamber, "ReviveFromStasis"));
            Assert.True(Has(host, "[ 10.3 min] ended: Store/Objects/StasisChamber:EnterStasisSleep (succeeded)"));
            Assert.True(ben.BuffManager.HasElement(HibernationSickness));
            // The sickness left by the revival causes the next stasis attempt to be refused, with
            // the refusal naming the sickness.
            Assert.False(host.Run(chamber, "EnterStasisSleep", ben));
            Assert.True(Has(host, "refused: Store/Objects/StasisChamber:EnterStasisSleep (Store/Objects/StasisChamber:CantHibernationSickness (Ben Lane))"));
        }

        [Fact]
        public void InstallingPutsOnThePowersuitAndGivesTheSimItsFourPowers()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber);
            Assert.True(host.Actor.BuffManager.HasElement(Cybernetic));
            Assert.True(Has(host, "Ada Lane changed into f_ya_powersuit"));
            // Exactly four solo interactions are expected on the actor after the install.
            Assert.Equal(4, host.Actor.Interactions.FindAll(iop => iop.InteractionDefinition is Sims3.Gameplay.Interactions.ISoloInteractionDefinition).Count);
        }

        [Fact]
        public void UninstallingTakesTheSuitTheBracerAndThePowersOff()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber);
            Assert.True(host.Run(chamber, "UninstallCybernetics"));
            Assert.False(host.Actor.BuffManager.HasElement(Cybernetic));
            Assert.True(Has(host, "Ada Lane changed into Everyday"));
            // Besides the outfit change and the lost buff, the bracer object is destroyed and no
            // solo powers remain.
            Assert.True(Has(host, "destroyed: armBracer"));
            Assert.Empty(host.Actor.Interactions.FindAll(iop => iop.InteractionDefinition is Sims3.Gameplay.Interactions.ISoloInteractionDefinition));
        }

        [Fact]
        public void TheBioStabilizerSetsFourMotivesToTheirAverage()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber);
            host.Actor.Motives.SetValue(CommodityKind.Hunger, 20f);
            host.Actor.Motives.SetValue(CommodityKind.Fun, 60f);
            host.Actor.Motives.SetValue(CommodityKind.Energy, 80f);
            host.Actor.Motives.SetValue(CommodityKind.Hygiene, 40f);
            // The average is (20 + 60 + 80 + 40) / 4 = 50, so each of the four motives must read
            // 50 afterwards, and the happiness buff is added.
            host.RunItem(chamber, "self:RunBioStabilizer");
            foreach (CommodityKind kind in new[] { CommodityKind.Hunger, CommodityKind.Fun, CommodityKind.Energy, CommodityKind.Hygiene })
            {
                Assert.Equal(50f, host.Actor.Motives.GetValue(kind));
            }
            Assert.True(host.Actor.BuffManager.HasElement(SimulatedHappiness));
        }

        [Fact]
        public void ScanningMakesTheLotsSpawnersSpawnOnceUntilTheCooldown()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber);
            // With no spawner on the lot, the scan posts NoLifeformsOnLot and gives no scanned
            // buff.
            host.RunItem(chamber, "self:ScanEnvironment:Insects");
            Assert.True(Has(host, "notification: Store/Objects/StasisChamber:NoLifeformsOnLot"));
            Assert.False(host.Actor.BuffManager.HasElement(EnvironmentScanned));

            host.Place("InsectSpawner");
            host.RunItem(chamber, "self:ScanEnvironment:Insects");
            Assert.True(Has(host, "InsectSpawner spawns"));
            Assert.True(host.Actor.BuffManager.HasElement(EnvironmentScanned));
            // A third scan right after a successful one is refused, which is the cooldown the test
            // name refers to.
            host.RunItem(chamber, "self:ScanEnvironment:Insects");
            Assert.True(Has(host, "refused: Store/Objects/StasisChamber:ScanForInsects"));
        }

        [Fact]
        public void WormholingASimSendsItToAPark()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber, "Park");
            // The second sim must end up at the park lot's position, and its BeWarped interaction
            // must succeed.
            host.RunItem(chamber, "self:WormholeSim");
            Assert.Equal(Host.OtherLots[0].Position, host.Household.Sims[1].Position);
            Assert.True(Has(host, "ended: Store/Objects/StasisChamber:BeWarped (succeeded)"));
        }

        [Fact]
        public void WormholingSelfGoesToTheLotPickedOnTheMap()
        {
            GameObject chamber;
            Host host = Enhanced(out chamber, "Downtown");
            // The map picker offers the single extra lot, picks it, and the actor lands at its
            // position.
            host.RunItem(chamber, "self:WormholeSelf");
            Assert.Equal(Host.OtherLots[0].Position, host.Actor.Position);
            Assert.True(Has(host, "map picker: 1 places, the first picked"));
        }
    }
}
