/*
 * Surfs a surf area with a board carried in the actor's inventory, and checks run length, board
 * breakage, tricks picked mid-surf, watching and trait refusals. Surfer is the shared setup, with
 * a 150-minute cap and the seed choosing how the random session goes. End times are read from the
 * stamped trace lines. Seed 38 gives a clean session, seed 0 gives an epic fail, and seed 1 is
 * used for watching.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Store.Objects;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class SurfAreaTests : HostTest
    {
        private const string Surf = "Store/Objects/SurfArea:surf";

        /// <summary>
        /// The 150-minute cap leaves room for the longest session expected here, which ends at
        /// minute 121.
        /// </summary>
        private static Host Surfer(int seed, out GameObject area, out SurfBoard board)
        {
            Host host = new Host(2, 1000, seed);
            host.CapMinutes = 150;
            board = (SurfBoard)host.Carry("SurfBoard");
            area = host.Create("SurfArea");
            return host;
        }

        [Fact]
        public void ASurferRidesTheFullSessionAndTakesTheBoardHome()
        {
            GameObject area;
            SurfBoard board;
            Host host = Surfer(38, out area, out board);
            Assert.True(host.Run(area, "Surf"));
            // Seed 38 ends the surf at minute 121. The board comes back unbroken into inventory,
            // the area is freed, and no interactions are left on the actor.
            Assert.True(Has(host, "[  121 min] ended: " + Surf + " (succeeded)"));
            Assert.False(board.Broken);
            Assert.Contains(board, host.Actor.Inventory.GetTopStackItems());
            Assert.False(area.InUse);
            Assert.Empty(host.Actor.Interactions);
        }

        [Fact]
        public void ATrickPickedWhileSurfingIsPlayedOnTheRunningSurf()
        {
            GameObject area;
            SurfBoard board;
            Host host = Surfer(38, out area, out board);
            // The trick cannot be run on its own outside a surf.
            Assert.False(host.Run(area, "Aerial"));
            // Sets up the Aerial pick, whose ended line is later expected at minute 10, inside the
            // running surf.
            host.RunItem(area, "Aerial~10");
            List<string> offered = null;
            // The alarm fires five minutes into the surf and records what the actor is offered at
            // that moment. The test expects four entries, Aerial among them.
            Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(5f, TimeUnit.Minutes), 0, delegate { offered = host.Listing(host.Actor); }, "look");
            Assert.True(host.Run(area, "Surf"));
            Assert.Equal(4, offered.Count);
            Assert.Contains("Aerial: Store/Objects/SurfArea:Aerial [test passes]", offered);
            Assert.True(Has(host, "[   10 min] ended: Store/Objects/SurfArea:Aerial (succeeded)"));
            // With the trick played, the same seed ends the surf at minute 112 instead of 121.
            Assert.True(Has(host, "[  112 min] ended: " + Surf + " (succeeded)"));
        }

        [Fact]
        public void AnEpicFailBreaksTheBoardWhichViewersFindAlmostAMeal()
        {
            GameObject area;
            SurfBoard board;
            Host host = Surfer(0, out area, out board);
            Assert.True(host.Run(area, "Surf"));
            // Seed 0 ends the surf at minute 85 with the board broken, and a sim viewing the area
            // afterwards gets AlmostAMeal.
            Assert.True(Has(host, "[   85 min] ended: " + Surf + " (succeeded)"));
            Assert.True(board.Broken);
            Assert.True(host.Run(area, "ViewObjects", host.Household.Sims[1]));
            Assert.True(host.Household.Sims[1].BuffManager.HasElement(SurfArea.Surfing_AlmostAMeal));
        }

        [Fact]
        public void ASecondSimWatchesUntilTheAreaIsFree()
        {
            GameObject area;
            SurfBoard board;
            Host host = Surfer(1, out area, out board);
            // Watching is refused while nobody surfs.
            Assert.False(host.Run(area, "WatchSurfer"));
            host.Queue(area, "Surf", host.Household.Sims[1]);
            // With the second sim's surf queued, the watch runs until minute 103.
            Assert.True(host.Run(area, "WatchSurfer"));
            Assert.True(Has(host, "[  103 min] ended: Gameplay/Excel/Socializing/Action:Watch (succeeded)"));
        }

        [Fact]
        public void SurfingIsRefusedForAnUncomfortableSim()
        {
            GameObject area;
            SurfBoard board;
            Host host = Surfer(0, out area, out board);
            // The Uncomfortable trait makes Surf refused with NotInterested.
            host.Actor.TraitManager.AddElement(TraitNames.Uncomfortable);
            Assert.False(host.Run(area, "Surf"));
            Assert.True(Has(host, "(Store/Objects/SurfArea:NotInterested (Ada Lane))"));
        }
    }
}
