// Part of the game stand-in: Sims3.Gameplay.Objects.Miscellaneous (the game's trash).
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using StandIn;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public class TrashPileInitParameters
    {
        public TrashPileInitParameters(bool b) { }
    }

    /// <summary>A pile of trash, or a bag of it that a sim carries to a can.</summary>
    public class TrashPile : GameObject
    {
        public bool IsBag;

        public void SwitchToBag() { IsBag = true; }

        /// <summary>The actor puts the trash bag that it holds into a can: the bag is gone.</summary>
        public static bool PutHeldTrashInCan(InteractionInstance interaction, bool b, int count)
        {
            Host.Log(interaction.InstanceActor.FullName + " put the trash in a can");
            return true;
        }
    }
}
