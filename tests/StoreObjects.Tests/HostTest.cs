using System.Linq;
using StandIn;

namespace StoreObjects.Tests
{
    /// <summary>What the tests read of a run: the host's trace.</summary>
    public abstract class HostTest
    {
        protected static bool Has(Host host, string text)
        {
            return host.Trace.Any(line => line.Contains(text));
        }

        /// <summary>The household's second sim, the one that a job reaches from the first.</summary>
        protected static Sims3.Gameplay.Actors.Sim Ben(Host host)
        {
            return host.Household.Sims[1];
        }
    }
}
