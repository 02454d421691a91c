// Part of the game stand-in: Sims3.Gameplay.CelebritySystem.
namespace Sims3.Gameplay.CelebritySystem
{
    /// <summary>The game's celebrities: the host's sims are none, so any may socialize.</summary>
    public static class CelebrityManager
    {
        public static bool CanSocialize(Sims3.Gameplay.CAS.SimDescription actor, Sims3.Gameplay.CAS.SimDescription other) { return true; }
    }
}
