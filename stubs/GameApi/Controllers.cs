// Part of the game stand-in: Sims3.Gameplay.Controllers.
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Controllers
{
    public static class PuddleManager
    {
        public class FlowingPuddleTuning
        {
        }

        public static void AddPuddle(Sims3.SimIFace.Vector3 position) { StandIn.Host.Log("a puddle on the floor"); }

        /// <summary>A puddle that keeps flowing from the object until it is taken away: traced.</summary>
        public static void AddFlowingPuddle(Sims3.Gameplay.Abstracts.GameObject obj, FlowingPuddleTuning tuning) { StandIn.Host.Log("a puddle flows from " + obj); }

        public static void RemoveFlowingPuddle(Sims3.Gameplay.Abstracts.GameObject obj) { StandIn.Host.Log("the puddle from " + obj + " stops"); }
    }

    public static class FireManager
    {
        /// <summary>The shock's sparks: nothing is drawn.</summary>
        public static void SimShockedBy(Sim sim, IGameObject source) { }

        /// <summary>A fire starts at the object: traced, nothing burns on the host's lot.</summary>
        public static void AddFire(IGameObject obj) { StandIn.Host.Log("fire at " + obj); }

        public static void AddFire(Sims3.SimIFace.Vector3 position) { StandIn.Host.Log("fire at " + position); }

        /// <summary>The tile of the lot is burned: traced.</summary>
        public static void BurnTile(ulong lotId, Sims3.SimIFace.LotLocation location) { StandIn.Host.Log("tile burned"); }

        /// <summary>Whether the object is on fire: nothing burns on the host's lot.</summary>
        public static bool IsObjectBurning(IGameObject obj) { return false; }
    }
}
