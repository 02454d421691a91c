/*
 * Uses the Start Anything button both from the world and from a sim's inventory. Picking it up
 * moves it off the lot, and a push from inventory sets off the lot's TV, stereo and light for a
 * stretch of minutes before a cooldown. Seed 20 gives a failed push from the world, which breaks
 * the sink and the toilet. Time moves only through Wait, so the cooldown checks depend on the
 * minutes waited.
 */
using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class StartAnythingButtonTests : HostTest
    {
        private const string Key = "Store/Objects/StartAnythingButton:";


        [Fact]
        public void PickUpPutsTheButtonIntoTheInventory()
        {
            Host host = new Host(2, 1000, 4);
            GameObject button = host.Create("StartAnythingButton");
            Assert.True(host.Run(button, "PickUp"));
            Assert.Contains(button, host.Actor.Inventory.GetTopStackItems());
            // Picking the button up must also remove it from the lot's objects.
            Assert.DoesNotContain(button, host.Lot.Objects);
        }

        [Fact]
        public void PushingFromTheInventoryMessesWithTheLotForItsMinutesThenCoolsDown()
        {
            Host host = new Host(2, 1000, 4);
            host.Create("TV");
            host.Create("Stereo");
            host.Create("LightGameObject");
            GameObject button = host.Create("StartAnythingButton");
            // The push is made from inventory, so the button is picked up first.
            host.Run(button, "PickUp");
            Assert.True(host.Run(button, "PushButton"));
            host.Wait(button, 15);
            Assert.True(Has(host, "TV on"));
            Assert.True(Has(host, "Stereo on, dance music"));
            // The light entry appears at minute 9 but not at minute 10, so the light effects stop
            // before minute 10.
            Assert.True(Has(host, "[    9 min] LightGameObject"));
            Assert.False(Has(host, "[   10 min] LightGameObject"));
            // A second push inside the cooldown is refused with a greyed-out text that carries 15.
            Assert.False(host.Run(button, "PushButton"));
            Assert.True(Has(host, "(" + Key + "PushButtonGreyedOut (Ada Lane, 15))"));
            // Another 16 minutes of waiting ends the cooldown, and the push goes through again.
            host.Wait(button, 16);
            Assert.True(host.Run(button, "PushButton"));
        }

        [Fact]
        public void AFailedPushFromTheWorldBreaksTheFloodObjectsAndToilets()
        {
            Host host = new Host(2, 1000, 20);
            GameObject sink = host.Create("Sink");
            GameObject toilet = host.Create("UberToilet");
            GameObject button = host.Create("StartAnythingButton");
            Assert.True(host.Run(button, "PushButton"));
            // Even after the failed push, the button ends up in the actor's inventory.
            Assert.True(button.InInventory);
            Assert.True(sink.Repairable.Broken);
            Assert.True(toilet.Repairable.Broken);
        }

        [Fact]
        public void AChildCannotPushTheButton()
        {
            Host host = new Host(1, 1000, 4);
            Sim child = host.AddSim(CASAgeGenderFlags.Child);
            GameObject button = host.Create("StartAnythingButton");
            // The child is refused the push but may still pick the button up.
            Assert.False(host.Run(button, "PushButton", child));
            Assert.True(host.Run(button, "PickUp", child));
        }
    }
}
