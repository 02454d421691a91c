// Part of the game stand-in: Sims3.Gameplay.Pools.
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Pools
{
    /// <summary>A sim swimming in a pool; the host's sims stand on land.</summary>
    public class SwimmingInPool : Sims3.Gameplay.Actors.Posture
    {
    }
}
