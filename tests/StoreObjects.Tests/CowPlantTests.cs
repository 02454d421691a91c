/*
 * Checks the cow plant's hunger cycle through long Waits on hosts with seed 1. The plant lures
 * with cake, eats a sim or spits out a dirty one, can be milked once, and dies when it catches
 * nobody in an 8700-minute wait. Feeding, playing, praise and scolding push the next lure back.
 * The tests set Wait lengths, and use Trace.Clear, either side of multiples of the 1440-minute day
 * to show when EatCake returns.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class CowPlantTests : HostTest
    {
        private const string Key = "Store/Objects/CowPlant:";


        [Fact]
        public void FeedingAndPlayingPutOffTheLureForTwoDays()
        {
            Host host = new Host(2, 1000, 1);
            GameObject plant = host.Create("CowPlant");
            // The feed comes at minute 2000 and the play at about 3500. No lure appears by about
            // 6300, but one does by about 6400. Two days (2880 minutes) after the play lands near
            // 6380, between the two checks.
            host.Wait(plant, 2000);
            Assert.True(host.Run(plant, "Feed"));
            host.Wait(plant, 1500);
            Assert.True(host.Run(plant, "PlayWithCowplant"));
            host.Wait(plant, 2800);
            Assert.False(Has(host, "started: EatCake"));
            host.Wait(plant, 100);
            Assert.True(Has(host, "started: EatCake"));
        }

        [Fact]
        public void TheLureEatsASimAndTheOtherMilksThePlant()
        {
            Host host = new Host(2, 1000, 1);
            Sim ada = host.Actor;
            GameObject plant = host.Create("CowPlant");
            host.Wait(plant, 2900);
            // Ada drowns at minute 2890. The Milk notification then names Ben.
            Assert.True(Has(host, "[ 2890 min] Ada Lane died: Drown (CowPlant)"));
            Assert.True(ada.SimDescription.Dead);
            // PetPlant is refused after the kill. Milk works once: it adds Milked and sets Ben's
            // age progress to 0, and a second Milk is refused.
            Assert.False(host.Run(plant, "PetPlant"));
            Assert.True(host.Run(plant, "Milk"));
            Assert.True(Has(host, "notification: " + Key + "DrinkMilk (Ben Lane)"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Milked));
            Assert.True(Has(host, "age progress of Ben Lane set to 0"));
            Assert.False(host.Run(plant, "Milk"));
        }

        [Fact]
        public void ADirtySimIsSpatOut()
        {
            Host host = new Host(2, 1000, 1);
            // With MoodHygiene at 10 the lure spits Ada out. She gets Drooled, MoodHygiene drops
            // to -100, and she stays alive.
            host.Actor.Motives.SetValue(CommodityKind.MoodHygiene, 10f);
            GameObject plant = host.Create("CowPlant");
            host.Wait(plant, 2900);
            Assert.True(Has(host, "notification: " + Key + "SavedHygiene (Ada Lane)"));
            Assert.True(host.Actor.BuffManager.HasElement(BuffNames.Drooled));
            Assert.Equal(-100f, host.Actor.Motives.GetValue(CommodityKind.MoodHygiene));
            Assert.False(host.Actor.SimDescription.Dead);
        }

        [Fact]
        public void PraiseBringsTheHungerBackInADayAndScoldInThree()
        {
            Host host = new Host(3, 1000, 1);
            GameObject plant = host.Create("CowPlant");
            host.Wait(plant, 2900);
            Assert.True(host.Run(plant, "Praise"));
            // Clearing the trace stops EatCake lines from before the praise from satisfying the
            // check. A wait of 1450 is just past one day.
            host.Trace.Clear();
            host.Wait(plant, 1450);
            Assert.True(Has(host, "started: EatCake"));
            Assert.True(host.Run(plant, "Scold"));
            host.Trace.Clear();
            // A wait of 4300 is just short of three days (4320), so no lure may appear yet.
            host.Wait(plant, 4300);
            Assert.False(Has(host, "started: EatCake"));
        }

        [Fact]
        public void APlantThatCatchesNobodyStarvesAndIsCleanedUp()
        {
            Host host = new Host(0, 1000, 1);
            host.AddSim(CASAgeGenderFlags.Child);
            GameObject plant = host.Create("CowPlant");
            // CleanUp is refused while the plant lives. After 8700 minutes the plant's mAlive
            // turns False, Feed is refused, and CleanUp destroys the plant and removes it from
            // Lot.Objects.
            Assert.False(host.Run(plant, "CleanUp"));
            host.Wait(plant, 8700);
            Assert.True(Has(host, "notification: " + Key + "SavedChild (Ada Lane)"));
            Assert.True(Has(host, "changed: CowPlant.mAlive True -> False"));
            Assert.False(host.Run(plant, "Feed"));
            Assert.True(host.Run(plant, "CleanUp"));
            Assert.True(Has(host, "destroyed: CowPlant"));
            Assert.DoesNotContain(plant, host.Lot.Objects);
        }

        [Fact]
        public void TheRunGoesOnWhenItsOnlySimHasBeenEaten()
        {
            Host host = new Host(1, 1000, 1);
            GameObject plant = host.Create("CowPlant");
            // The run goes on after the plant eats the lot's only sim at minute 2890. The later
            // ten-minute wait is still logged, and Milk reports that there is no sim 1 to run it.
            host.RunItem(plant, "wait=2900");
            host.RunItem(plant, "wait=10");
            host.RunItem(plant, "Milk");
            Assert.True(Has(host, "died: Drown"));
            Assert.True(Has(host, "waiting 10 sim-minutes"));
            Assert.True(Has(host, "no sim 1 on the lot for Milk"));
        }
    }
}
