/*
 * Checks the VoodooDoll's binding and each of its spells on a Host with one visitor. Bound adds
 * the visitor, creates the doll and runs Bind, so every spell test starts from a doll bound with
 * that seed. The seed picks the outcome: seed 1 binds, seed 14 shames the caster, and seed 0 makes
 * Cupid's Arrow fail. Effects are read from the trace and the visitor's motives; the curse shows
 * only after a WokeUpEvent is sent through EventTracker.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Hud;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class VoodooDollTests : HostTest
    {
        /// <summary>A doll bound to a visitor, on the seed.</summary>
        private static Host Bound(int seed, out GameObject doll, out Sim visitor)
        {
            Host host = new Host(1, 1000, seed);
            visitor = host.AddVisitor();
            doll = host.Create("VoodooDoll");
            // Bind's result is not asserted here; callers check the trace to see whether the bind
            // took.
            host.Run(doll, "Bind");
            return host;
        }

        [Fact]
        public void ADollIsBoundOrTheCasterIsShamed()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(Has(host, "notification: Store/Objects/VoodooDoll:BindSuccessTNS (Vic Visitor)"));
            // With seed 14 the bind fails: liking between caster and visitor drops by 20 and the
            // caster gets PottyTrained.
            host = Bound(14, out doll, out visitor);
            Assert.True(Has(host, "relationship: Ada Lane and Vic Visitor liking -20"));
            Assert.True(Has(host, "buff added: PottyTrained on Ada Lane"));
        }

        [Fact]
        public void NoSimToBindIsRefused()
        {
            // No visitor is added, so Bind finds nobody and traces NoSimAvalableToBind instead of
            // the success notice.
            Host host = new Host(1, 1000, 0);
            GameObject doll = host.Create("VoodooDoll");
            host.Run(doll, "Bind");
            Assert.True(Has(host, "NoSimAvalableToBind"));
            Assert.False(Has(host, "BindSuccessTNS"));
        }

        [Fact]
        public void AnUnboundDollsTransformIsRefused()
        {
            Host host = new Host(1, 1000, 0);
            // A visitor exists but Bind never runs, so TransformSim is refused.
            host.AddVisitor();
            GameObject doll = host.Create("VoodooDoll");
            Assert.False(host.Run(doll, "TransformSim"));
            Assert.True(Has(host, "refused: Store/Objects/VoodooDoll:TransformSim"));
        }

        [Fact]
        public void ABlessingPleasesTheBoundSim()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(host.Run(doll, "Bless"));
            // Bless raises liking by 5 and adds a buff to the visitor.
            Assert.True(Has(host, "relationship: Ada Lane and Vic Visitor liking +5"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF86BB on Vic Visitor"));
        }

        [Fact]
        public void ACursedSimWakesFreshlyLaundered()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(host.Run(doll, "Curse"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF86BC on Vic Visitor"));
            // The curse alone adds only its own buff; FreshlyLaundered follows once a WokeUpEvent
            // for the visitor goes through EventTracker.
            EventTracker.SendEvent(new WokeUpEvent(visitor));
            Assert.True(Has(host, "buff added: FreshlyLaundered on Vic Visitor"));
        }

        [Fact]
        public void WetPantsEmptyTheBladder()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(host.Run(doll, "WetPants"));
            Assert.True(Has(host, "buff added: PottyTrained on Vic Visitor"));
            // WetPants gives the visitor PottyTrained and leaves Bladder at -100.
            Assert.Equal(-100f, visitor.Motives.GetValue(CommodityKind.Bladder));
        }

        [Fact]
        public void HotFootAndPinsAndNeedlesGiveTheirBuffs()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(host.Run(doll, "HotFoot"));
            Assert.True(host.Run(doll, "PinsAndNeedles"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF86B9 on Vic Visitor"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF86BA on Vic Visitor"));
        }

        [Fact]
        public void CupidsArrowMakesAKissOrSingesTheCaster()
        {
            GameObject doll;
            Sim visitor;
            Host host = Bound(1, out doll, out visitor);
            Assert.True(host.Run(doll, "CupidsArrow"));
            // With seed 1 the arrow makes the caster and visitor kiss and gives the visitor a
            // buff.
            Assert.True(Has(host, "social: Kiss (Ada Lane with Vic Visitor)"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF86BD on Vic Visitor"));
            // With seed 0 the arrow fails, singeing the caster and showing FailureTNS.
            host = Bound(0, out doll, out visitor);
            host.Run(doll, "CupidsArrow");
            Assert.True(Has(host, "buff added: Singed on Ada Lane"));
            Assert.True(Has(host, "notification: Store/Objects/VoodooDoll:FailureTNS"));
        }

        [Fact]
        public void ABoundWerewolfIsTransformed()
        {
            Host host = new Host(1, 1000, 0);
            Sim visitor = host.AddVisitor();
            // The visitor is made a werewolf before the doll is bound; TransformSim then succeeds
            // and traces the change.
            visitor.OccultManager.AddOccultType(OccultTypes.Werewolf);
            GameObject doll = host.Create("VoodooDoll");
            host.Run(doll, "Bind");
            Assert.True(host.Run(doll, "TransformSim"));
            Assert.True(Has(host, "Vic Visitor turns into a werewolf"));
        }
    }
}
