/*
 * Exercises the movie screen: watching alone, with a queued co-watcher, as a coward, autonomously,
 * while changing volume, and with a dog. The Screen helper builds a host capped at 150 minutes so
 * that a two-hour film can finish. Queue registers another sim's interaction first, so the actor's
 * run meets a film that is already playing.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class MovieScreenTests : HostTest
    {
        /// <summary>
        /// Returns the host and hands the created screen back through the out parameter. Sims and
        /// seed go straight to the Host constructor, with funds fixed at 1000.
        /// </summary>
        private static Host Screen(int sims, int seed, out GameObject screen)
        {
            Host host = new Host(sims, 1000, seed);
            // The cap must exceed the 120-minute film, or the light reset and the end-of-film buff
            // would never be logged.
            host.CapMinutes = 150;
            screen = host.Create("MovieScreen");
            return host;
        }

        [Fact]
        public void AMovieRunsTwoHoursInTheDarkAndLeavesItsBuff()
        {
            GameObject screen;
            Host host = Screen(1, 0, out screen);
            // A placed light lets the test see the screen dim the lot when the film starts and set
            // it back to Max when it ends at 120 minutes.
            host.Place("LightGameObject");
            Assert.True(host.Run(screen, "WatchMovie:Drama"));
            Assert.True(Has(host, "LightGameObject intensity Dim"));
            Assert.True(Has(host, "[  120 min] LightGameObject intensity Max"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF0040 on Ada Lane"));
        }

        [Fact]
        public void AWatcherJoinsThePlayingMovieAndTheyLikeEachOtherMore()
        {
            GameObject screen;
            Host host = Screen(2, 0, out screen);
            host.Queue(screen, "WatchMovie:ActionAdventure", host.Household.Sims[1]);
            // The bare WatchMovie joins the film the second sim queued. The liking check matches
            // only the leading plus sign, not a fixed amount.
            Assert.True(host.Run(screen, "WatchMovie"));
            Assert.True(Has(host, "relationship: Ada Lane and Ben Lane liking +"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF003C on Ada Lane"));
        }

        [Fact]
        public void ACowardLeavesAHorrorFilmAfraid()
        {
            GameObject screen;
            Host host = Screen(1, 0, out screen);
            host.Actor.TraitManager.AddElement(TraitNames.Coward);
            host.Run(screen, "WatchMovie:Horror");
            // The fear buff appears at minute 0, before the buff the film leaves at its end.
            Assert.True(Has(host, "[    0 min] buff added: AfraidDebuff on Ada Lane"));
            Assert.True(Has(host, "buff added: 0x9A7F5F1919DF003F on Ada Lane"));
        }

        [Fact]
        public void AnAutonomousWatchQueuesAMovie()
        {
            GameObject screen;
            Host host = Screen(1, 0, out screen);
            Assert.True(host.Run(screen, "WatchMovieAutonomously"));
            Assert.True(Has(host, "started: Store/Objects/MovieScreen:WatchMovieInteractionName (Ada Lane)"));
        }

        [Fact]
        public void TheVolumeChangesOnlyWhileAMoviePlays()
        {
            GameObject screen;
            Host host = Screen(1, 0, out screen);
            // With nothing playing, the volume change is refused outright. Queued behind the film,
            // it runs during playback and lowers the level from Medium to Low.
            Assert.False(host.Run(screen, "ChangeVolume:Low"));
            host.RunItem(screen, "ChangeVolume:Low~10");
            host.RunItem(screen, "WatchMovie:Drama");
            Assert.True(Has(host, "changed: MovieScreen.mSoundLevel Medium -> Low"));
        }

        [Fact]
        public void ADogWatchingFreaksOutAndMovesAway()
        {
            GameObject screen;
            Host host = Screen(2, 1, out screen);
            // The dog is the third household sim, index 2, and joins the film the second sim
            // queued. With seed 1 it routes 3 to 5 m away.
            host.AddSim(CASAgeGenderFlags.Dog);
            host.Queue(screen, "WatchMovie", host.Household.Sims[1]);
            Assert.True(host.Run(screen, "PetWatchMovie", host.Household.Sims[2]));
            Assert.True(Has(host, "Cora Lane routes away 3-5 m"));
        }
    }
}
