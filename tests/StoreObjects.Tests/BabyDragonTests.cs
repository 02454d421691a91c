/*
 * Exercises the baby dragon and its egg through the Host harness: carrying and naming, each
 * colour's abilities, and hatching. A dragon made with host.Create alone has the default name key
 * RedDragon. The Dragon helper switches the colour through the debug interaction for the green,
 * purple and black tests. Abilities aimed at another sim target Ben(host) and are read back
 * through his buffs and through Liking. Several tests build a second Host partway through to check
 * another branch, with a different third constructor argument or without the setup the first
 * branch had.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class BabyDragonTests : HostTest
    {
        /// <summary>
        /// Buff ids checked through BuffManager. Trace and Eggstatic are given to Ben before a rune
        /// charm to see which one it removes.
        /// </summary>
        private const ulong RedMark = 11132721365296021572UL;
        private const ulong RuneCharm = 0x9A7F5F1919DF0041UL;
        private const ulong Trance = 0x9A7F5F1919DF0051UL;
        private const ulong Eggstatic = 0x9A7F5F1919DF0048UL;

        /// <summary>A dragon of the colour, set through its debug interaction.</summary>
        private static GameObject Dragon(Host host, string colour)
        {
            // Debug is turned on before the dragon exists, and the colour run is asserted, so a
            // failed switch stops the test during setup.
            host.Debug = true;
            GameObject dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "DEBUG_SetDragonType=" + colour));
            return dragon;
        }

        private static float Liking(Host host)
        {
            // Liking runs from the actor toward Ben, the direction the ability tests assert after
            // acting on him.
            return Relationship.Get(host.Actor, Ben(host), false).LTR.Liking;
        }

        [Fact]
        public void NamingTheDragonTakesTheDialogsName()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "NameIt"));
            // The dialog supplies Pip, and the trace shows the field moving from the default name
            // key to it.
            Assert.True(Has(host, "changed: BabyDragon.mName Store/Objects/BabyDragon:RedDragon -> Pip"));
        }

        [Fact]
        public void PickingTheDragonUpCarriesItWithItsColoursMark()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            // Queue followed by Wait(dragon, 1) lets the pickup run before the posture and parent
            // are read.
            host.Queue(dragon, "Pickup", host.Actor);
            host.Wait(dragon, 1);
            Assert.IsType<BabyDragon.CarryingDragonPosture>(host.Actor.Posture);
            Assert.Same(host.Actor, dragon.Parent);
            Assert.True(host.Actor.BuffManager.HasElement(RedMark));
        }

        [Fact]
        public void ASecondDragonOfTheColourCannotBePickedUp()
        {
            Host host = new Host(2, 1000, 0);
            // Carry puts one dragon on the actor first, so picking up a second is refused with the
            // NoMoreThanOne key.
            host.Carry("BabyDragon");
            GameObject dragon = host.Create("BabyDragon");
            Assert.False(host.Run(dragon, "Pickup"));
            Assert.True(Has(host, "NoMoreThanOne"));
        }

        [Fact]
        public void PuttingTheDragonAwayLeavesItsMarkForSixHours()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            host.Queue(dragon, "Pickup", host.Actor);
            host.Wait(dragon, 1);
            host.Queue(dragon, "PutAway", host.Actor);
            host.Wait(dragon, 1);
            Assert.True(dragon.InInventory);
            // 360 is six times sixty: the mark's remaining timeout after the dragon is put away.
            Assert.Equal(360f, host.Actor.BuffManager.GetElement(RedMark).TimeoutCount);
        }

        [Fact]
        public void TakingTheDragonOutOfTheInventoryCarriesIt()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            // GetOut is queued on a dragon fresh from Create; afterwards the dragon is out of the
            // inventory and being carried.
            host.Queue(dragon, "GetOut", host.Actor);
            host.Wait(dragon, 1);
            Assert.False(dragon.InInventory);
            Assert.IsType<BabyDragon.CarryingDragonPosture>(host.Actor.Posture);
        }

        [Fact]
        public void TheDragonFliesForAQuarterHour()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            host.Queue(dragon, "Fly", host.Actor);
            host.Wait(dragon, 10);
            // After the first ten-unit wait the flight has not ended; after the second it has, as
            // succeeded.
            Assert.False(Has(host, "ended: Store/Objects/BabyDragon:Fly"));
            host.Wait(dragon, 10);
            Assert.True(Has(host, "ended: Store/Objects/BabyDragon:Fly (Ada Lane) (succeeded)"));
        }

        [Fact]
        public void FeedingAndPlayingRunWithTheDragonOnTheArm()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "Feed"));

            // A fresh host with a different third argument runs Play, which is expected to leave
            // its buff on the actor.
            host = new Host(2, 1000, 14);
            dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "Play"));
            Assert.True(host.Actor.BuffManager.HasElement(0x9A7F5F1919DF004EUL));
        }

        [Fact]
        public void TalkingToARedDragonTrainsFocus()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            host.Queue(dragon, "TalkTo", host.Actor);
            host.Wait(dragon, 10);
            // GetElement must return the Focus skill here, or reading SkillPoints throws.
            Assert.True(host.Actor.SkillManager.GetElement(SkillNames.Focus).SkillPoints > 0f);
        }

        [Fact]
        public void AFireballSingesItsTargetOrMissesIntoAFire()
        {
            // With 3 as the third argument the fireball hits Ben. It gives him Singed and a second
            // buff, changes his outfit, burns a tile and lowers liking to -5.
            Host host = new Host(2, 1000, 3);
            GameObject dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "ShootFireball"));
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Singed));
            Assert.True(Ben(host).BuffManager.HasElement(0x9A7F5F1919DF004DUL));
            Assert.True(Has(host, "Ben Lane changed into Singed"));
            Assert.True(Has(host, "tile burned"));
            Assert.Equal(-5f, Liking(host));

            // With 1 instead, the shot misses: a fire is started and Ben is not singed.
            host = new Host(2, 1000, 1);
            dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "ShootFireball"));
            Assert.True(Has(host, "fire at"));
            Assert.False(Ben(host).BuffManager.HasElement(BuffNames.Singed));
        }

        [Fact]
        public void FieryTormentBurnsTheTarget()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = host.Create("BabyDragon");
            Assert.True(host.Run(dragon, "FieryTorment"));
            Assert.True(Ben(host).BuffManager.HasElement(0x9A7F5F1919DF0043UL));
            Assert.True(Has(host, "tile burned"));
            Assert.Equal(-5f, Liking(host));
        }

        [Fact]
        public void AGreenDragonFindsTreasureThenTires()
        {
            Host host = new Host(2, 1000, 1);
            GameObject dragon = Dragon(host, "Green");
            Assert.True(host.Run(dragon, "Treasure"));
            Assert.True(Has(host, "Silver fades in"));

            host = new Host(2, 1000, 1);
            dragon = Dragon(host, "Green");
            // Two Treasure searches are run back to back, and the second is expected to produce
            // the tired message.
            host.Queue(dragon, "Treasure", host.Actor);
            host.Wait(dragon, 5);
            host.Queue(dragon, "Treasure", host.Actor);
            host.Wait(dragon, 5);
            Assert.True(Has(host, "DragonIsTiredMinutes"));
        }

        [Fact]
        public void AGreenDragonHarvestsRipePlantsAndNurturesTheOthers()
        {
            Host host = new Host(2, 1000, 0);
            Plant young = (Plant)host.Place("Plant");
            HarvestPlant ripe = (HarvestPlant)host.Place("HarvestPlant");
            ripe.GrowthState = PlantGrowthState.Harvest;
            // The apple is made outside the world and attached to the ripe plant's first
            // containment slot, so the ripe plant holds produce. The test then expects it in the
            // actor's inventory.
            GameObject apple = Host.CreateOutOfWorld("Apple");
            apple.ParentToSlot(ripe, Slots.Hash("ContainmentSlot_0"));
            GameObject dragon = Dragon(host, "Green");
            Assert.True(host.Run(dragon, "Harvest"));
            // The unripe plant is not harvested but moved to Sprout and watered to 100.
            Assert.Equal(PlantGrowthState.Sprout, young.GrowthState);
            Assert.Equal(100f, young.WaterLevel);
            Assert.True(host.Actor.Inventory.Contains(apple));
            Assert.True(Has(host, "notification: Store/Objects/BabyDragon:HarvestedAndNurtured"));
        }

        [Fact]
        public void APurpleDragonSummonsAFriendOrSomeoneNew()
        {
            Host host = new Host(2, 1000, 0);
            // With the romance set up, Friend succeeds. The test below runs the same call without
            // it and gets NoFriendsFound.
            host.Romance(host.Actor, Ben(host));
            GameObject dragon = Dragon(host, "Purple");
            Assert.True(host.Run(dragon, "Friend"));
            Assert.Equal(100f, Liking(host));
            // After the summons the dragon is back in the inventory.
            Assert.True(dragon.InInventory);

            host = new Host(2, 1000, 0);
            // The visitor is the only sim outside the household, and the summons leaves the
            // actor's liking of them at 20.
            Sim visitor = host.AddVisitor();
            dragon = Dragon(host, "Purple");
            Assert.True(host.Run(dragon, "SomeoneNew"));
            Assert.Equal(20f, Relationship.Get(host.Actor, visitor, false).LTR.Liking);
        }

        [Fact]
        public void AFriendIsSummonedOnlyWhenThereIsOne()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = Dragon(host, "Purple");
            Assert.False(host.Run(dragon, "Friend"));
            Assert.True(Has(host, "NoFriendsFound"));
        }

        [Fact]
        public void ARuneCharmLiftsTheTargetsMoodsAndLeavesTheCoopsBuffs()
        {
            Host host = new Host(2, 1000, 0);
            Ben(host).BuffManager.AddElement(Trance, Origin.None);
            Ben(host).BuffManager.AddElement(Eggstatic, Origin.None);
            GameObject dragon = Dragon(host, "Purple");
            // The charm removes Trance but keeps Eggstatic, adds its own buff and raises the
            // HasRunesStore motive by 33.
            Assert.True(host.Run(dragon, "RuneCharm"));
            Assert.False(Ben(host).BuffManager.HasElement(Trance));
            Assert.True(Ben(host).BuffManager.HasElement(Eggstatic));
            Assert.True(Ben(host).BuffManager.HasElement(RuneCharm));
            Assert.True(Has(host, "motive HasRunesStore: +33"));
        }

        [Fact]
        public void APurpleDragonEnhancesThePartiesUnderWay()
        {
            Host host = new Host(2, 1000, 0);
            // EnhanceParty is expected to raise the score of the party under way to 5.
            Sims3.Gameplay.Situations.Party party = host.ThrowParty();
            GameObject dragon = Dragon(host, "Purple");
            Assert.True(host.Run(dragon, "EnhanceParty"));
            Assert.Equal(5f, party.Score);
            Assert.True(Has(host, "PartiesImproved"));

            host = new Host(2, 1000, 0);
            dragon = Dragon(host, "Purple");
            // Without a party the run still succeeds but reports the NoPartiesToImprove key.
            Assert.True(host.Run(dragon, "EnhanceParty"));
            Assert.True(Has(host, "NoPartiesToImprove"));
        }

        [Fact]
        public void ABlackDragonSummonsAGhostAndADeathFlower()
        {
            Host host = new Host(2, 1000, 1);
            // A TV is created before the dragon, and the spawned ghost's Haunt interaction then
            // appears in the trace.
            host.Create("TV");
            GameObject dragon = Dragon(host, "Black");
            Assert.True(host.Run(dragon, "Haunting"));
            Assert.True(Has(host, "notification: Store/Objects/BabyDragon:SpawnedGhost"));
            Assert.True(Has(host, "started: Haunt ("));
            // Fourteen more hauntings after the first make fifteen ghosts, and the sixteenth is
            // refused with TooManyGhostsInWorld.
            for (int ghosts = 1; ghosts < 15; ghosts++)
            {
                Assert.True(host.Run(dragon, "Haunting"));
            }
            Assert.False(host.Run(dragon, "Haunting"));
            Assert.True(Has(host, "TooManyGhostsInWorld"));

            host = new Host(2, 1000, 0);
            dragon = Dragon(host, "Black");
            Assert.True(host.Run(dragon, "DeathFlower"));
            Assert.True(Has(host, "Death Flower Bush fades in"));
        }

        [Fact]
        public void APhantasmalCurseScaresAndCursesTheTarget()
        {
            Host host = new Host(2, 1000, 0);
            GameObject dragon = Dragon(host, "Black");
            Assert.True(host.Run(dragon, "PhantasmalCurse"));
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Cursed));
            Assert.True(Ben(host).BuffManager.HasElement(BuffNames.Scared));
            // Like the fireball and the fiery torment, the curse lowers the actor's liking of Ben
            // to -5.
            Assert.Equal(-5f, Liking(host));
        }

        [Fact]
        public void AnEggTalkedToHatchesAfterFiveHours()
        {
            Host host = new Host(2, 1000, 2);
            GameObject egg = host.Create("DragonEgg");
            Assert.True(host.Run(egg, "TalkToEgg:Fire"));
            // After 292 waits the about-to-hatch notice has appeared and the egg still exists.
            // After 20 more, 312 in all, a dragon is created and the egg is destroyed.
            host.Wait(egg, 292);
            Assert.True(Has(host, "notification: Store/Objects/BabyDragon:AboutToHatch"));
            Assert.False(Has(host, "destroyed: DragonEgg"));
            host.Wait(egg, 20);
            Assert.True(Has(host, "created: BabyDragon"));
            Assert.True(Has(host, "destroyed: DragonEgg"));
        }

        [Fact]
        public void AnEggPickedUpIsPutDownToHatch()
        {
            Host host = new Host(2, 1000, 0);
            GameObject egg = host.Create("DragonEgg");
            // Picking the egg up puts it in the inventory, and putting it down takes it out.
            Assert.True(host.Run(egg, "PickUpEgg"));
            Assert.True(egg.InInventory);
            Assert.True(host.Run(egg, "PutEggDown"));
            Assert.False(egg.InInventory);

            Assert.True(host.Run(egg, "PickUpEgg"));
            // An egg left in the inventory has a PutDownEgg interaction started and is destroyed
            // within 305 waits.
            host.Wait(egg, 305);
            Assert.True(Has(host, "started: Store/Objects/BabyDragon:PutDownEgg"));
            Assert.True(Has(host, "destroyed: DragonEgg"));
        }
    }
}
