// Part of the game stand-in: Sims3.Gameplay.Scenarios.
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Scenarios
{
    /// <summary>An object that floods its room when it breaks (sinks, showers).</summary>
    public interface IFloodWhenBroken
    {
        RepairableComponent Repairable { get; }
        UpgradableComponent UpgradableComponent { get; }
    }
}
