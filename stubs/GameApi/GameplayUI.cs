// Part of the game stand-in: Sims3.Gameplay.UI (the HUD's model).
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
    public class HudModel
    {
        public void OnSimAgeChanged(ObjectGuid simId) { }

        private static object sSecondaryInventory;

        /// <summary>The object's inventory that the HUD shows beside the sim's.</summary>
        public object SecondaryInventory
        {
            get { return sSecondaryInventory; }
        }

        public static void OpenObjectInventoryForOwner(Sims3.Gameplay.Abstracts.GameObject owner)
        {
            sSecondaryInventory = owner.InventoryComp.InventoryUIModel;
            StandIn.Host.Log("inventory shown: " + owner);
        }
    }
}
