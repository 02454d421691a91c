// Part of the game stand-in: Sims3.Gameplay.Autonomy.
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Autonomy
{
    public enum CommodityKind
    {
        None,
        BuzzedMood,
    }

    public class InteractionObjectPair
    {
        public InteractionObjectPair(InteractionDefinition definition, IGameObject target)
        {
            InteractionDefinition = definition;
            Target = target;
        }

        public InteractionDefinition InteractionDefinition { get; private set; }
        public IGameObject Target { get; private set; }
    }
}
