// Part of the game stand-in: Sims3.Gameplay.DreamsAndPromises (wishes; the host's sims have none).
namespace Sims3.Gameplay.DreamsAndPromises
{
    public enum DreamNames
    {
        None,
        Groom,
        DreamOfABath,
        WatchTV,
        ExerciseBort,
        DunkSlamodity,
        ShootSlamodity,
        AsteroidBugBonanza,
    }
}
