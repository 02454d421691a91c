// Part of the game stand-in: Sims3.Gameplay.Services and Sims3.Gameplay.Roles (service sims and roles).
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Services
{
    public class GrimReaper
    {
    }
}

namespace Sims3.Gameplay.Roles
{
    public static class RolePaparazzi
    {
        /// <summary>Whether the sim has the paparazzo's role; the host's sims have none.</summary>
        public static bool IsSimPaparazzi(Sim sim) { return false; }
    }
}
