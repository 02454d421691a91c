/*
 * Drives the hypnotizer through a Host test harness: sims queue interactions on the object, the
 * clock is run on with Wait, and the assertions read buffs, motives, skills, relationships and
 * trace lines. Hypnotized puts the second sim into a trance with the roll forced to succeed, and
 * Command queues a DEBUG_ force ahead of a hypnotist's command so that one roll takes the forced
 * outcome. Because interactions run in queue order, a force interaction must be queued before the
 * interaction whose roll it controls.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareerObjects;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class HypnotizerTests : HostTest
    {
        /// <summary>
        /// A buff id the refreshed-wake case checks for; it is present after
        /// SelfHypnosisWakeRefreshed and absent after SelfHypnosisWakeBoring.
        /// </summary>
        private const ulong AwakeRefreshed = 11132721365296056003UL;

        /// <summary>Ada hypnotizes Ben (the roll forced to succeed), who stays in his trance.</summary>
        private static GameObject Hypnotized(Host host)
        {
            // Set before any DEBUG_ interaction is queued; Command later reuses this host, so its
            // force interactions need no second switch.
            host.Debug = true;
            GameObject hypnotizer = host.Create("Hypnotizer");
            // Queued ahead of Hypnotize so that the forced success governs that roll rather than a
            // later one.
            host.Queue(hypnotizer, "DEBUG_ForceSuccess", host.Actor);
            host.Queue(hypnotizer, "Hypnotize", host.Actor);
            // Ten minutes gives both queued interactions time to finish before the helper hands
            // the object back.
            host.Wait(hypnotizer, 10);
            return hypnotizer;
        }

        /// <summary>Forces the next rolls, then has Ada give the command.</summary>
        private static void Command(Host host, GameObject hypnotizer, string force, string command)
        {
            // The force comes first so that it decides the roll of the command queued right after
            // it.
            host.Queue(hypnotizer, force, host.Actor);
            host.Queue(hypnotizer, command, host.Actor);
            host.Wait(hypnotizer, 10);
        }

        [Fact]
        public void HypnotizingASimEntrancesItAndGivesItTheHypnosisSocials()
        {
            // Every two-sim test here reads the second household sim as the target, and host.Actor
            // is the hypnotist.
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
            Assert.True(Has(host, "notification: Store/Objects/Hypnotizer:SimNowHypnotized (Ben Lane)"));

            // Once the trance holds, the hypnotist is offered the dance command, and the trace
            // shows MakeDance starting with the hypnotist.
            host.Queue(hypnotizer, "MakeDanceSim", host.Actor);
            host.Wait(hypnotizer, 10);
            Assert.True(Has(host, "started: Store/Objects/Hypnotizer:MakeDance (Ada Lane) (Ada Lane)"));
        }

        [Fact]
        public void AFailedHypnosisAmusesTheTargetAndEndsItsTrance()
        {
            Host host = new Host(2, 1000, 0);
            host.Debug = true;
            GameObject hypnotizer = host.Create("Hypnotizer");
            // A forced failure instead of a success, so no trance results.
            host.Queue(hypnotizer, "DEBUG_ForceFailure", host.Actor);
            host.Queue(hypnotizer, "Hypnotize", host.Actor);
            host.Wait(hypnotizer, 10);
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
            // Fun ends at 60 after the failure, and the hypnotist, not the target, picks up the
            // wake-refreshed buff.
            Assert.Equal(60f, Ben(host).Motives.GetValue(CommodityKind.Fun));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.HypnotizeSelfWakeRefreshedSimBuff));
        }

        [Fact]
        public void SelfHypnosisLastsWhileItsBuffDoes()
        {
            // No DEBUG_ force here, so the self-hypnosis runs on its ordinary roll.
            Host host = new Host(2, 1000, 1);
            GameObject hypnotizer = host.Create("Hypnotizer");
            host.Queue(hypnotizer, "HypnotizeSelf", host.Actor);
            // After 30 minutes the trance still holds; a further 40 minutes (70 in all) ends
            // BeHypnotized as succeeded, so the trance lasts more than 30 minutes and at most 70.
            host.Wait(hypnotizer, 30);
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Hypnotized));
            Assert.True(Has(host, "started: Store/Objects/Hypnotizer:BeHypnotized (Ada Lane)"));
            host.Wait(hypnotizer, 40);
            Assert.True(Has(host, "ended: Store/Objects/Hypnotizer:BeHypnotized (succeeded)"));
        }

        [Fact]
        public void AFailedSelfHypnosisEmbarrassesAndSickens()
        {
            Host host = new Host(2, 1000, 0);
            host.Debug = true;
            GameObject hypnotizer = host.Create("Hypnotizer");
            // Run returns true only when the interaction completes, so both the forced failure and
            // the self-hypnosis are checked to have run.
            Assert.True(host.Run(hypnotizer, "DEBUG_ForceFailure"));
            Assert.True(host.Run(hypnotizer, "HypnotizeSelf"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Embarrassed));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.HypnotizeSelfSickness));
            Assert.False(host.Actor.BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void TheHypnotizerInUseRefusesAnotherHypnosis()
        {
            // Three sims, so Household.Sims[2] is a third sim that is neither the actor nor the
            // target.
            Host host = new Host(3, 1000, 1);
            GameObject hypnotizer = host.Create("Hypnotizer");
            host.Queue(hypnotizer, "HypnotizeSelf", host.Actor);
            // One minute in, the actor's self-hypnosis already holds the object, so both later
            // requests meet an object in use.
            host.Wait(hypnotizer, 1);
            host.Queue(hypnotizer, "HypnotizeSelf", Ben(host));
            // Queued as Hypnotize, this shows up in the trace as HypnotizeSim when it is refused.
            host.Queue(hypnotizer, "Hypnotize", host.Household.Sims[2]);
            host.Wait(hypnotizer, 1);
            Assert.True(Has(host, "refused: Store/Objects/Hypnotizer:HypnotizeSelf"));
            Assert.True(Has(host, "refused: Store/Objects/Hypnotizer:HypnotizeSim"));
        }

        [Fact]
        public void WakingFromTheTranceRefreshedOrBoringEndsIt()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            // The target queues its own wake interaction on the object, not the hypnotist.
            host.Queue(hypnotizer, "SelfHypnosisWakeRefreshed", Ben(host));
            host.Wait(hypnotizer, 5);
            Assert.True(Ben(host).BuffManager.HasElement(AwakeRefreshed));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));

            // A fresh host, so the boring wake starts from a new trance and carries no buff over
            // from the refreshed case.
            host = new Host(2, 1000, 0);
            hypnotizer = Hypnotized(host);
            host.Queue(hypnotizer, "SelfHypnosisWakeBoring", Ben(host));
            host.Wait(hypnotizer, 5);
            Assert.False(Ben(host).BuffManager.HasElement(AwakeRefreshed));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void WettingThemselvesEmptiesTheBladderAndWakesTheTargetUpset()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            // After a forced success the bladder goes to -100, fun to 20 and the hypnotist's
            // liking to -30, and the trance ends.
            Command(host, hypnotizer, "DEBUG_ForceSuccess", "MakeSimWetSelf");
            Assert.Equal(-100f, Ben(host).Motives.GetValue(CommodityKind.Bladder));
            Assert.Equal(20f, Ben(host).Motives.GetValue(CommodityKind.Fun));
            Assert.Equal(-30f, Relationship.Get(host.Actor, Ben(host), false).LTR.Liking);
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void ADanceAmusesTheTargetThatStaysEntranced()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            Command(host, hypnotizer, "DEBUG_ForceSuccess", "MakeDance");
            // In contrast to wetting, a dance leaves fun at 80, liking at +30 and the trance in
            // place.
            Assert.Equal(80f, Ben(host).Motives.GetValue(CommodityKind.Fun));
            Assert.Equal(30f, Relationship.Get(host.Actor, Ben(host), false).LTR.Liking);
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void AnAirGuitarTeachesTheTargetGuitarAndCharisma()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            Command(host, hypnotizer, "DEBUG_ForceSuccess", "MakeAirGuitar");
            // A single forced success leaves 50 skill points in both guitar and charisma.
            Assert.Equal(50f, Ben(host).SkillManager.GetElement(SkillNames.Guitar).SkillPoints);
            Assert.Equal(50f, Ben(host).SkillManager.GetElement(SkillNames.Charisma).SkillPoints);
        }

        [Fact]
        public void ARejectedWeightliftOrAnEpicChickenMakesTheHypnotistTheChicken()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            // A plain failure on the weightlift and an epic failure on the chicken both put the
            // Chicken buff on the hypnotist; only the first case checks that the trance ended.
            Command(host, hypnotizer, "DEBUG_ForceFailure", "MakeWeightlift");
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Chicken));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));

            host = new Host(2, 1000, 0);
            hypnotizer = Hypnotized(host);
            Command(host, hypnotizer, "DEBUG_ForceEpicFailure", "MakeActLikeChicken");
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Chicken));
        }

        [Fact]
        public void AnEpicVomitSickensTheHypnotistAndEndsTheTrance()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            // The epic vomit gives the hypnotist the same Embarrassed and sickness buffs as a
            // failed self-hypnosis.
            Command(host, hypnotizer, "DEBUG_ForceEpicVomit", "MakeDance");
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Embarrassed));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.HypnotizeSelfSickness));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void ARejectedKissCreepsTheTargetOut()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            Command(host, hypnotizer, "DEBUG_ForceFailure", "MakeStealKiss");
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Flustered));
            // The cast throws InvalidCastException if CreepedOut is held as another instance type,
            // and Assert.Same then checks that the creepy sim is the hypnotist's own
            // SimDescription object.
            BuffCreepedOut.BuffInstanceCreepedOut creep = (BuffCreepedOut.BuffInstanceCreepedOut)Ben(host).BuffManager.GetElement(BuffNames.CreepedOut);
            Assert.Same(host.Actor.SimDescription, creep.mCreepySim);
            Assert.True(Has(host, "event: kKissedSim"));
        }

        [Fact]
        public void WakingRefreshedEnergizesAndWakingPlainlyEndsTheTrance()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            // Queued by the hypnotist; it sets the target's energy to 40 and adds Energized.
            host.Queue(hypnotizer, "MakeWakeRefreshed", host.Actor);
            host.Wait(hypnotizer, 10);
            Assert.Equal(40f, Ben(host).Motives.GetValue(CommodityKind.Energy));
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Energized));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));

            host = new Host(2, 1000, 0);
            hypnotizer = Hypnotized(host);
            host.Queue(hypnotizer, "MakeAwake", host.Actor);
            host.Wait(hypnotizer, 10);
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Hypnotized));
        }

        [Fact]
        public void ActingUninhibitedGivesOneOfTheCommands()
        {
            Host host = new Host(2, 1000, 0);
            GameObject hypnotizer = Hypnotized(host);
            host.Queue(hypnotizer, "MakeActUninhibited", host.Actor);
            host.Wait(hypnotizer, 10);
            // Passes if any trace line records a started interaction whose name begins with Make
            // and does not contain MakeUninhibited, so the command itself chose some other
            // command.
            Assert.Contains(host.Trace, line => line.Contains("started: Store/Objects/Hypnotizer:Make") && !line.Contains("MakeUninhibited"));
        }

        [Fact]
        public void AMagiciansTrickOnStageMovesTheShowAndAmusesBoth()
        {
            Host host = new Host(2, 1000, 1);
            GameObject hypnotizer = host.Create("Hypnotizer");
            // SetOn makes the stage the hypnotizer's Parent, and the ShowStage cast on the next
            // line relies on that.
            host.SetOn(hypnotizer, "ShowStage");
            MagicianCareer career = new MagicianCareer { StagePerformingOn = (ShowStage)hypnotizer.Parent };
            host.Actor.CareerManager.Occupation = career;
            host.Queue(hypnotizer, "PerformTrick:NSOHypnotize2", host.Actor);
            host.Wait(hypnotizer, 5);
            // Compared to three decimal places, so one trick adds about 0.1 to the performance
            // progress.
            Assert.Equal(0.1f, career.PerformanceProgress, 3);
            Assert.True(Has(host, "show event: Success"));
            Assert.Equal(80f, Ben(host).Motives.GetValue(CommodityKind.Fun));
            Assert.True(Has(host, "Ben Lane watches the show"));

            // Without the magician career, Queue returns null, meaning the trick is not offered at
            // all.
            host.Actor.CareerManager.Occupation = null;
            Assert.Null(host.Queue(hypnotizer, "PerformTrick:NSOHypnotize2", host.Actor));
        }
    }
}
