/*
 * Checks the UberToilet's use, self-cleaning, music and busy refusal, each test on a fresh Host(2,
 * 1000, 3) and a fresh toilet. Interactions run by name, and results are read from the trace,
 * motives and buffs. The self-cleaning test depends on order: SelfCleanOnOff is refused until
 * UpgradeSelfCleaning has run. It also clears the trace before the last use, so the missing clean
 * line is judged on that use alone.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class UberToiletTests : HostTest
    {
        private const string Key = "Store/Objects/UberToilet:";


        [Fact]
        public void UseToiletFillsTheBladderDirtiesFlushesAndSendsTheSimToWash()
        {
            Host host = new Host(2, 1000, 3);
            // The sink gives the post-flush WashHands a target, and the last assertion expects it
            // to end as succeeded.
            host.Create("Sink");
            GameObject toilet = host.Create("UberToilet");
            Assert.True(host.Run(toilet, "UseToilet"));
            // One full use leaves PeeFromObject at 100 and traces one dirtying step at 30 minutes
            // before the flush.
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.PeeFromObject));
            Assert.True(Has(host, "[   30 min] UberToilet dirtier (1)"));
            Assert.True(Has(host, "UberToilet flushed"));
            Assert.True(Has(host, "ended: WashHands (succeeded)"));
        }

        [Fact]
        public void ASelfCleaningToiletCleansItselfAndRelaxesTheSim()
        {
            Host host = new Host(2, 1000, 3);
            GameObject toilet = host.Create("UberToilet");
            // Before the upgrade the on/off toggle is refused.
            Assert.False(host.Run(toilet, "SelfCleanOnOff"));
            Assert.True(host.Run(toilet, "UpgradeSelfCleaning"));
            Assert.True(host.Run(toilet, "UseToilet"));
            // With self-cleaning on, a use cleans the toilet, gives TasteOfHaK and leaves Hygiene
            // at 80.
            Assert.True(Has(host, "UberToilet cleaned"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.TasteOfHaK));
            Assert.Equal(80f, host.Actor.Motives.GetValue(CommodityKind.Hygiene));
            // The toggle now runs and turns mSelfCleanOn from True to False.
            Assert.True(host.Run(toilet, "SelfCleanOnOff"));
            Assert.True(Has(host, "changed: UberToilet.mSelfCleanOn True -> False"));
            // Clearing the trace drops the earlier cleaned line, so the false check below sees
            // only the second use.
            host.Trace.Clear();
            host.Run(toilet, "UseToilet");
            Assert.False(Has(host, "UberToilet cleaned"));
        }

        [Fact]
        public void MusicIsChosenAndSwitchedButNotWhileBroken()
        {
            Host host = new Host(2, 1000, 3);
            GameObject toilet = host.Create("UberToilet");
            // The first choice of Sound3 moves mSelectedSound from -1 to 2.
            Assert.True(host.Run(toilet, "SelectMusic:Sound3"));
            Assert.True(Has(host, "changed: UberToilet.mSelectedSound -1 -> 2"));
            // Choosing the sound that is already selected is refused, with the SelectMusicSelected
            // text in the trace.
            Assert.False(host.Run(toilet, "SelectMusic:Sound3"));
            Assert.True(Has(host, Key + "SelectMusicSelected"));
            // ON sets the music sound handle and OFF clears it again.
            Assert.True(host.Run(toilet, "TurnMusicOnOff:ON"));
            Assert.True(Has(host, "changed: UberToilet.mMusicSoundHandle null -> set"));
            Assert.True(host.Run(toilet, "TurnMusicOnOff:OFF"));
            Assert.True(Has(host, "changed: UberToilet.mMusicSoundHandle set -> null"));
            // Breaking the toilet through its Repairable makes switching music on fail with the
            // SelectMusicBroken text.
            toilet.Repairable.BreakObject();
            Assert.False(host.Run(toilet, "TurnMusicOnOff:ON"));
            Assert.True(Has(host, "(" + Key + "SelectMusicBroken (Ada Lane))"));
        }

        [Fact]
        public void UseToiletIsRefusedWhileAnotherSimUsesIt()
        {
            Host host = new Host(2, 1000, 3);
            GameObject toilet = host.Create("UberToilet");
            // The second sim's queued UseToilet occupies the toilet, so the actor's own run is
            // refused under the plain toilet's interaction name.
            host.Queue(toilet, "UseToilet", host.Household.Sims[1]);
            Assert.False(host.Run(toilet, "UseToilet"));
            Assert.True(Has(host, "refused: Gameplay/Objects/Plumbing/Toilet/UseToilet:InteractionName (Ada Lane)"));
        }
    }
}
