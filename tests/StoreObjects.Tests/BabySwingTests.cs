/*
 * Checks the baby swing. Most tests start from Swung, which has Ada carry the toddler Cora in and
 * seat her. They then run a speed change, a watch or a hold, and read the toddler's posture,
 * motives and buffs as well as the host's timed record. The timed lines carry the simulated
 * minute, so assertions such as "[   55 min]" fix when a nap, a cry or the end of swinging happens
 * for the seed each test passes.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.CAS;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BabySwingTests : HostTest
    {
        /// <summary>A swing on the lot, with the toddler Cora put in it by Ada.</summary>
        private static Host Swung(int seed, out BabySwing swing, out Sim toddler)
        {
            // Delegates to CarriedIn with the PutCarriedChildInSwing interaction, the given seed
            // and 150. Callers get the swing and the seated toddler back through the out
            // parameters.
            return CarriedIn("PutCarriedChildInSwing", seed, 150, out swing, out toddler);
        }

        [Fact]
        public void PuttingTheCarriedToddlerInSeatsItInTheSwing()
        {
            BabySwing swing;
            Sim toddler;
            Host host = Swung(0, out swing, out toddler);
            // The three assertions together require the hand-off to finish fully: the swing holds
            // Cora, her posture is the swing's InSwingPosture, and Ada is left with no carrying
            // posture.
            Assert.Same(toddler, swing.Child);
            Assert.IsType<BabySwing.InSwingPosture>(toddler.Posture);
            Assert.Null(host.Actor.CarryingChildPosture);
        }

        [Fact]
        public void PuttingAToddlerOfTheLotInOnlyPushesThePutInWhichNeedsItCarried()
        {
            Host host = new Host(2, 1000, 0);
            host.AddSim(CASAgeGenderFlags.Toddler);
            BabySwing swing = (BabySwing)host.Create("BabySwing");
            // Here the toddler is on the lot but not carried. Run still reports success for
            // PutInSwing, while the pushed PutInSwingNoChild ends failed and the swing stays
            // empty.
            Assert.True(host.Run(swing, "PutInSwing"));
            Assert.True(Has(host, "ended: Store/Objects/BabySwing:PutInSwingNoChild (failed)"));
            Assert.Null(swing.Child);
        }

        [Fact]
        public void SwingingSlowlyAmusesTheToddlerAndMayBringANapUntilItStopsTwoHoursLater()
        {
            BabySwing swing;
            Sim toddler;
            Host host = Swung(1, out swing, out toddler);
            // At slow speed the toddler naps at 55 minutes and swinging ends at 120, which is two
            // hours. Afterwards the speed reads off again and fun is above 60.
            Assert.True(host.Run(swing, "ChangeSwingState:Slow"));
            Assert.True(Has(host, "[   55 min] Cora Lane falls asleep"));
            Assert.True(Has(host, "[  120 min] ended: Store/Objects/BabySwing:Swinging (succeeded)"));
            Assert.Equal(BabySwing.Speed.off, swing.CurrentSpeed);
            Assert.True(toddler.Motives.GetValue(CommodityKind.Fun) > 60f);
        }

        [Fact]
        public void SwingingFastMakesTheToddlerQueasyAndCry()
        {
            BabySwing swing;
            Sim toddler;
            Host host = Swung(3, out swing, out toddler);
            // At fast speed the toddler gets the Queasy buff and starts crying, and the cry is
            // logged at 70 minutes with QueasyFromSwing as its reason.
            Assert.True(host.Run(swing, "ChangeSwingState:Fast"));
            Assert.True(toddler.BuffManager.HasElement(BuffNames.Queasy));
            Assert.True(toddler.IdleManager.IsCrying);
            Assert.True(Has(host, "[   70 min] Cora Lane cries (QueasyFromSwing)"));
        }

        [Fact]
        public void ChangingTheSpeedIsRefusedWithNoChildInTheSwing()
        {
            Host host = new Host(2, 1000, 0);
            host.AddSim(CASAgeGenderFlags.Toddler);
            GameObject swing = host.Create("BabySwing");
            // With the swing empty, Run returns false and the refusal names the Slow option rather
            // than the interaction.
            Assert.False(host.Run(swing, "ChangeSwingState:Slow"));
            Assert.True(Has(host, "refused: Store/Objects/BabySwing:Slow"));
        }

        [Fact]
        public void WatchingTheToddlerGivesItFunAndSocialForTenMinutes()
        {
            BabySwing swing;
            Sim toddler;
            Host host = Swung(0, out swing, out toddler);
            // WatchChild ends at 10 minutes. Social and fun are checked against ranges (60–63 and
            // 56–58) rather than exact values.
            Assert.True(host.Run(swing, "WatchChild"));
            Assert.True(Has(host, "[   10 min] ended: Store/Objects/BabySwing:WatchChild (Cora Lane) (succeeded)"));
            Assert.InRange(toddler.Motives.GetValue(CommodityKind.Social), 60f, 63f);
            Assert.InRange(toddler.Motives.GetValue(CommodityKind.Fun), 56f, 58f);
        }

        [Fact]
        public void HoldingTheToddlerStopsTheSwingAndCarriesItOut()
        {
            BabySwing swing;
            Sim toddler;
            Host host = Swung(0, out swing, out toddler);
            // HoldChild~20 is queued before the swing is started. The swinging then ends at minute
            // 21, Ada ends up carrying Cora, and the swing is left empty.
            host.RunItem(swing, "HoldChild~20");
            Assert.True(host.Run(swing, "ChangeSwingState:Slow"));
            Assert.True(Has(host, "[   21 min] ended: Store/Objects/BabySwing:Swinging (succeeded)"));
            Assert.Same(toddler, host.Actor.CarryingChildPosture.Child);
            Assert.Null(swing.Child);
        }
    }
}
