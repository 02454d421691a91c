// Part of the game stand-in: Sims3.Gameplay (global helpers).
using Sims3.SimIFace;

namespace Sims3.Gameplay
{
    public static class GlobalFunctions
    {
        private static ulong sNextProp = 0x100000;

        /// <summary>A prop for an animation: nothing is drawn, it only gets an id.</summary>
        public static ObjectGuid CreateProp(string name, ProductVersion version, Vector3 position, int level, Vector3 forward)
        {
            return new ObjectGuid(sNextProp++);
        }
    }
}
