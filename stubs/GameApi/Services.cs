// Part of the game stand-in: Sims3.Gameplay.Services and Sims3.Gameplay.Roles (service sims, firefighters and roles).
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;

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
        Gardener,
        Maid,
        MovingHelp,
        Paparazzi,
        Repairman,
    }

    /// <summary>A service sim's job.</summary>
    public class Service
    {
        public ServiceType ServiceType;
    }

    public class GrimReaper : Service
    {
    }

    /// <summary>The firefighters' part: a sim is on fire while it has the OnFire buff.</summary>
    public static class FirefighterSituation
    {
        public static bool IsSimOnFire(Sim sim) { return sim.BuffManager.HasElement(BuffNames.OnFire); }

        public static void PutFireOnSimOut(Sim sim)
        {
            sim.BuffManager.RemoveElement(BuffNames.OnFire);
            StandIn.Host.Log("fire on " + sim.FullName + " put out");
        }
    }
}

namespace Sims3.Gameplay.Roles
{
    public class Role
    {
        public enum RoleType
        {
            Detective,
            Guest,
            LovePotionHelper,
            Mayor,
            Burglar,
            Celebrity,
            Photographer,
            SocialGadfly,
            SocialButterfly,
            TrickLiquorConsumer,
            Zombie,
        }

        public RoleType Type;
        public bool IsActive;
    }

    public static class RolePaparazzi
    {
        /// <summary>Whether the sim has the paparazzo's role; the host's sims have none.</summary>
        public static bool IsSimPaparazzi(Sim sim) { return false; }
    }
}
