/*
 * Overrides SoilAutoPlant's GetPlantableNameKey so it always returns the fixed key "Lemon".
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class SoilAutoPlantLemon : SoilAutoPlant
	{
		public override string GetPlantableNameKey()
		{
			return "Lemon";
		}
	}
}
