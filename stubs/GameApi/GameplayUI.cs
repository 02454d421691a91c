// Part of the game stand-in: Sims3.Gameplay.UI (the HUD's model).
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
    public class HudModel
    {
        public void OnSimAgeChanged(ObjectGuid simId) { }
    }
}
