/*
 * Uses a tablet for reading, book shopping, audio programs, games and homework, and checks
 * inventory, funds, buffs, motives and skills afterwards. Shopping needs a bookstore placed on the
 * host, and reading uses a book placed on the home lot. An audio program adds a listening buff
 * that ends either after its run time or when stopped, and only a full run gives the skill level.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class TabletTests : HostTest
    {
        private const ulong ListeningToAudioProgram = 11132721365296056001UL;

        [Fact]
        public void ABookOfTheHomeLotIsReadOnTheTablet()
        {
            Host host = new Host(2, 1000, 0);
            host.Place("Book");
            GameObject tablet = host.Create("Tablet");
            Assert.True(host.Run(tablet, "ChooseBookOnTablet"));
            Assert.True(Has(host, "Ada Lane finished Book"));
            Assert.True(ReadBookData.HasSimFinishedBook(host.Actor, "Book"));
        }

        [Fact]
        public void BooksAreBoughtFromTheBookstoreAtTheTraitsDiscount()
        {
            Host host = new Host(2, 1000, 0);
            host.Place("Bookstore");
            GameObject tablet = host.Create("Tablet");
            Assert.True(host.Run(tablet, "PickUpTabletForShopping"));
            // One book costs 20, so funds go from 1000 to 980, and exactly one BookGeneral lands
            // in the inventory.
            Assert.Equal(980, host.Household.FamilyFunds);
            Assert.Single(host.Actor.Inventory.FindAll<BookGeneral>(false));

            host.Actor.TraitManager.AddElement(Sims3.Gameplay.ActorSystems.TraitNames.BookshopBargainer);
            Assert.True(host.Run(tablet, "ShopForBooksOnTablet"));
            // With the bargainer trait the next book costs 16 (980 to 964), which is 20 percent
            // off the 20 price.
            Assert.Equal(964, host.Household.FamilyFunds);
        }

        [Fact]
        public void ShoppingWithNoBookstoreIsRefused()
        {
            Host host = new Host(2, 1000, 0);
            GameObject tablet = host.Create("Tablet");
            Assert.False(host.Run(tablet, "PickUpTabletForShopping"));
            // With no bookstore placed, shopping is refused with NoBookstores.
            Assert.True(Has(host, "NoBookstores"));
        }

        [Fact]
        public void AnAudioProgramGainsItsSkillALevelThenEnds()
        {
            Host host = new Host(2, 1000, 0);
            GameObject tablet = host.Create("Tablet");
            Assert.True(host.Run(tablet, "PickUpTabletForAudio"));
            Assert.True(host.Actor.BuffManager.HasElement(ListeningToAudioProgram));
            // After 70 minutes the program has ended: the buff is gone and Cooking has reached
            // level 1.
            host.Wait(tablet, 70);
            Assert.False(host.Actor.BuffManager.HasElement(ListeningToAudioProgram));
            Assert.Equal(1, host.Actor.SkillManager.GetSkillLevel(SkillNames.Cooking));
        }

        [Fact]
        public void AProgramStoppedEarlyGivesNoLevel()
        {
            Host host = new Host(2, 1000, 0);
            GameObject tablet = host.Create("Tablet");
            host.Run(tablet, "PickUpTabletForAudio");
            // Stopping after 5 minutes removes the buff but leaves Cooking at level 0.
            host.Wait(tablet, 5);
            Assert.True(host.Run(tablet, "StopAudioProgramFromTablet"));
            Assert.False(host.Actor.BuffManager.HasElement(ListeningToAudioProgram));
            Assert.Equal(0, host.Actor.SkillManager.GetSkillLevel(SkillNames.Cooking));
        }

        [Fact]
        public void TheListenerStopsItsOwnProgram()
        {
            Host host = new Host(2, 1000, 0);
            GameObject tablet = host.Create("Tablet");
            host.Run(tablet, "PickUpTabletForAudio");
            // The listener stops its own program through an interaction on itself.
            Assert.True(host.Run(host.Actor, "StopAudioProgram", host.Actor));
            Assert.False(host.Actor.BuffManager.HasElement(ListeningToAudioProgram));
        }

        [Fact]
        public void AGameFromTheInventoryIsPlayedUntilFunIsFull()
        {
            Host host = new Host(2, 1000, 0);
            GameObject tablet = host.Create("Tablet");
            // The game is played with the tablet in the actor's inventory, and it runs until Fun
            // reads 100.
            host.Actor.Inventory.TryToAdd(tablet);
            Assert.True(host.Run(tablet, "PlayGameOnTablet"));
            Assert.Equal(100f, host.Actor.Motives.GetValue(CommodityKind.Fun));
        }

        [Fact]
        public void AChildsOwnHomeworkIsDoneForLogic()
        {
            Host host = new Host(2, 1000, 0);
            Sim child = host.AddSim(CASAgeGenderFlags.Child);
            host.Carry("Homework@3");
            GameObject tablet = host.Create("Tablet");
            // The child runs the homework interaction. Its homework must then be complete, and
            // Logic must have gained points.
            Assert.True(host.Run(tablet, "PickUpTabletForHomework", child));
            Assert.True(child.Inventory.FindAll<Homework>(false)[0].IsComplete());
            Assert.True(child.SkillManager.GetElement(SkillNames.Logic).SkillPoints > 0f);
            Assert.True(Has(host, "absolved: Cora Lane"));
        }

        [Fact]
        public void HomeworkThatIsNotTheSimsOwnIsRefused()
        {
            Host host = new Host(2, 1000, 0);
            ((Homework)host.Carry("Homework")).Owner = host.Household.Sims[1].SimDescription;
            GameObject tablet = host.Create("Tablet");
            Assert.False(host.Run(tablet, "PickUpTabletForHomework"));
            Assert.True(Has(host, "NoHomework"));
        }
    }
}
