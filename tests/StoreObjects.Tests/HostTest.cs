using System.Linq;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using StandIn;
using Xunit;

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
        protected static Sim Ben(Host host)
        {
            return host.Household.Sims[1];
        }

        /// <summary>A host whose toddler Cora is carried by Ada and put in a new object of the type by the job named.</summary>
        protected static Host CarriedIn<T>(string interaction, int seed, int capMinutes, out T obj, out Sim toddler) where T : GameObject
        {
            Host host = new Host(2, 1000, seed);
            host.CapMinutes = capMinutes;
            toddler = host.AddSim(CASAgeGenderFlags.Toddler);
            host.Carry("Cora");
            obj = (T)host.Create(typeof(T).Name);
            Assert.True(host.Run(obj, interaction));
            return host;
        }
    }
}
