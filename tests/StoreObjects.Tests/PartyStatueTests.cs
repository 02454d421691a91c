/*
 * Tests how the party statue affects every household sim. LitStatue builds a two-sim host, turns
 * one statue on and waits before returning. The tests then check the toga attire, the buff held
 * under Compelled and the party trait, how a chosen attire spreads to a second lit statue, and
 * that turning the statue off removes all of these and refuses attire choices.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class PartyStatueTests : HostTest
    {
        /// <summary>
        /// Buff key expected on every sim while a statue is lit, and expected gone after it is
        /// turned off.
        /// </summary>
        private const ulong Compelled = 11132721365296021557UL;

        private static Host LitStatue(out PartyStatue statue)
        {
            Host host = new Host(2, 1000, 1);
            statue = (PartyStatue)host.Create("PartyStatue");
            Assert.True(host.Run(statue, "TurnOn"));
            // The wait lets the statue apply its attire, buff and trait before callers assert on
            // them.
            host.Wait(statue, 5);
            return host;
        }

        [Fact]
        public void TurningOnPutsTheLotInTogasWithThePartyBuffAndTraits()
        {
            PartyStatue statue;
            Host host = LitStatue(out statue);
            Assert.Equal(PartyStatue.AttireType.Toga, statue.CurrentAttire);
            // Every sim in the household, not only the actor, must carry the buff, the trait and
            // the Special outfit.
            foreach (Sim sim in host.Household.Sims)
            {
                Assert.True(sim.BuffManager.HasElement(Compelled));
                Assert.True(sim.TraitManager.HasElement(TraitNames.PartyAnimal));
                Assert.Equal(OutfitCategories.Special, sim.CurrentOutfitCategory);
            }
            Assert.True(Has(host, "Ada Lane changed into PartyStatueToga"));
        }

        [Fact]
        public void AnAttireGoesToEveryLitStatueAndASecondStatueCopiesIt()
        {
            PartyStatue statue;
            Host host = LitStatue(out statue);
            // A statue turned on while another is lit takes the current Toga attire instead of
            // starting from Default.
            PartyStatue second = (PartyStatue)host.Create("PartyStatue");
            Assert.True(host.Run(second, "TurnOn"));
            host.Wait(statue, 5);
            Assert.Equal(PartyStatue.AttireType.Toga, second.CurrentAttire);
            // Choosing Formal on the first statue also changes the second statue and the actor's
            // outfit category, once another wait has passed.
            Assert.True(host.Run(statue, "AttireSelector:Formal"));
            host.Wait(statue, 5);
            Assert.Equal(PartyStatue.AttireType.Formal, statue.CurrentAttire);
            Assert.Equal(PartyStatue.AttireType.Formal, second.CurrentAttire);
            Assert.Equal(OutfitCategories.Formal, host.Actor.CurrentOutfitCategory);
        }

        [Fact]
        public void TurningOffEndsThePartyAndRefusesAttires()
        {
            PartyStatue statue;
            Host host = LitStatue(out statue);
            Assert.True(host.Run(statue, "TurnOff"));
            host.Wait(statue, 5);
            Assert.Equal(PartyStatue.AttireType.Default, statue.CurrentAttire);
            Assert.False(host.Actor.BuffManager.HasElement(Compelled));
            Assert.False(host.Actor.TraitManager.HasElement(TraitNames.PartyAnimal));
            // Once the statue is off, the attire selector is refused and the refusal is logged.
            Assert.False(host.Run(statue, "AttireSelector:Formal"));
            Assert.True(Has(host, "refused: Store/Objects/PartyStatue:Formal"));
        }
    }
}
