/*
 * Tests combo rabbit-hole buildings, each reported with two pieces, model, venue type and two map
 * icons. Visit creates the building, runs "VisitRabbitHole:" plus an entry name, and checks which
 * piece the actor ends up in. Each test then matches the building's summary trace lines and checks
 * a property on the returned hole.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using StandIn;
using Xunit;

namespace StoreObjects.Tests
{
    public class RabbitHoleTests : HostTest
    {
        /// <summary>
        /// building is the name passed to Create and entry is the suffix after "VisitRabbitHole:".
        /// piece is the part the actor is reported in, which can differ from entry: Restaurant
        /// lands in RestaurantBistro and MilitaryBase in Military.
        /// </summary>
        private static RabbitHole Visit(string building, string entry, string piece, out Host host)
        {
            host = new Host(2, 1000, 0);
            // The cast requires building to create a RabbitHole; any other object makes the cast
            // throw before the visit runs.
            RabbitHole hole = (RabbitHole)host.Create(building);
            Assert.True(host.Run(hole, "VisitRabbitHole:" + entry));
            Assert.True(Has(host, "Ada Lane is in the " + piece + " of " + building));
            return hole;
        }

        [Fact]
        public void TheBookstoreBistroHoldsBothPiecesUnderTheBookstoreIcon()
        {
            Host host;
            RabbitHole hole = Visit("ComboBookstoreBistro", "Restaurant", "RestaurantBistro", out host);
            Assert.True(Has(host, "ComboBookstoreBistro: pieces Bookstore, RestaurantBistro"));
            // The first combo reports venue Invalid, while the DOT07 variant below reports None
            // with the same pieces and icons.
            Assert.True(Has(host, "ComboBookstoreBistro: model bookstore, venue Invalid, map icons hud_icon_bookstore_r2, hud_icon_bistro_r2"));
            Assert.NotNull(hole.RabbitHoleTuning);
        }

        [Fact]
        public void TheSecondBookstoreBistroHasNoVenueType()
        {
            Host host;
            RabbitHole hole = Visit("ComboBookstoreBistroDOT07", "Bookstore", "Bookstore", out host);
            Assert.True(Has(host, "ComboBookstoreBistroDOT07: pieces Bookstore, RestaurantBistro"));
            Assert.True(Has(host, "ComboBookstoreBistroDOT07: model bookstore, venue None, map icons hud_icon_bookstore_r2, hud_icon_bistro_r2"));
            Assert.Equal(MetaAutonomyVenueType.None, hole.GetMetaAutonomyVenueType());
        }

        [Fact]
        public void TheMilitaryPoliceBuildingUsesTheCityHallModel()
        {
            Host host;
            RabbitHole hole = Visit("ComboMilitaryPolice", "MilitaryBase", "Military", out host);
            Assert.True(Has(host, "ComboMilitaryPolice: pieces PoliceStation, Military"));
            Assert.True(Has(host, "ComboMilitaryPolice: model cityhall, venue None, map icons hud_icon_police_r2, hud_icon_military_r2"));
            // Only InstanceId is compared. The police icon is the first of the two map icons
            // listed in the trace line above.
            Assert.Equal(ResourceKey.CreatePNGKey("hud_icon_police_r2", 0u).InstanceId, hole.RabbitHoleMapTagIconKey.InstanceId);
        }
    }
}
