/*
 * Tests the outdoor and public showers. Shower builds a seeded host with Debug on, adds the given
 * traits to the actor, and creates the named shower. The tests cover hygiene, cleansing and buff
 * removal, a mummy being soaked and leaving a puddle, and putting out a sim on fire. The fire test
 * runs once per shower, paired with the buff that shower washes off.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class ShowerTests : HostTest
    {
        private static Host Shower(string shower, out GameObject obj, params TraitNames[] traits)
        {
            Host host = new Host(2, 1000, 1);
            // Debug is set on every host built here, including the ones that run
            // DEBUG_GiveOnFireBuff.
            host.Debug = true;
            foreach (TraitNames trait in traits)
            {
                // Traits are added before the shower is created, so the shower sees them from the
                // start.
                host.Actor.TraitManager.AddElement(trait);
            }
            obj = host.Create(shower);
            return host;
        }

        [Fact]
        public void AnOutdoorShowerCleansesAndFillsHygieneAndWashesOffSinging()
        {
            GameObject shower;
            Host host = Shower("ShowerOutdoor", out shower, TraitNames.EnvironmentallyConscious);
            host.Actor.BuffManager.AddElement(BuffNames.Singed, Origin.None);
            host.Actor.BuffManager.AddElement(BuffNames.Muddy, Origin.None);
            Assert.True(host.Run(shower, "TakeShower"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Cleansed));
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Singed));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Muddy));
            // Hygiene gains 50 at minute 8, reaching 100; the padded stamp is matched as written.
            Assert.True(Has(host, "[    8 min] motive Hygiene: +50 (now 100)"));
        }

        [Fact]
        public void AMummyComesOutOfTheOutdoorShowerSoggyAndLeavesAPuddle()
        {
            GameObject shower;
            Host host = Shower("ShowerOutdoor", out shower);
            host.Actor.OccultManager.AddOccultType(Sims3.UI.Hud.OccultTypes.Mummy);
            Assert.True(host.Run(shower, "TakeShower"));
            // A mummy gets Soggy instead of Cleansed, and a puddle appears at minute 15.
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Soggy));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Cleansed));
            Assert.True(Has(host, "[   15 min] a puddle on the floor"));
        }

        [Theory]
        [InlineData("ShowerOutdoor", BuffNames.Singed)]
        [InlineData("ShowerPublic_Dance", BuffNames.DaredevilPerforming)]
        public void AShowerPutsOutASimOnFireAndRefusesOneWhoIsNot(string name, BuffNames washedOff)
        {
            GameObject shower;
            Host host = Shower(name, out shower);
            // PutOutSelf is refused while the actor has no OnFire buff; the debug interaction adds
            // OnFire before the second attempt.
            Assert.False(host.Run(shower, "PutOutSelf"));
            Assert.True(host.Run(shower, "DEBUG_GiveOnFireBuff"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.OnFire));
            host.Actor.BuffManager.AddElement(washedOff, Origin.None);
            Assert.True(host.Run(shower, "PutOutSelf"));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.OnFire));
            Assert.False(host.Actor.BuffManager.HasElement(washedOff));
            Assert.True(Has(host, "fire on Ada Lane put out"));
        }

        [Fact]
        public void APublicShowerFillsHygieneAndGivesTheEnvironmentallyConsciousTheirBuff()
        {
            GameObject shower;
            Host host = Shower("ShowerPublic_Dance", out shower, TraitNames.EnvironmentallyConscious);
            host.Actor.BuffManager.AddElement(BuffNames.DaredevilPerforming, Origin.None);
            Assert.True(host.Run(shower, "TakeShower"));
            // An EnvironmentallyConscious sim gets its occupied buff, and the public shower also
            // gives Exhilarated while removing DaredevilPerforming.
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.OccupiedWithEnvironmentallyConscious));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.DaredevilPerforming));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Exhilarated));
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
        }
    }
}
