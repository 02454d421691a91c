// Part of the game stand-in: Sims3.Gameplay.Services and Sims3.Gameplay.Roles (service sims and roles).
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Services
{
    public enum ServiceType
    {
        None,
        Gardening,
        Housekeeping,
        Sitter,
        Butler,
        ServiceTreatment,
        PetSitting,
        GrimReaper,
    }

    /// <summary>A service sim's job.</summary>
    public class Service
    {
        public ServiceType ServiceType;
    }

    public class GrimReaper : Service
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
