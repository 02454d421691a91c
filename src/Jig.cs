/*
 * A one-person social jig nested in the dragon, exposing one fixed slot as a static for placing
 * its actor.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Holiday;

namespace Sims3.Store.Objects
{
	public partial class BabyDragon
	{
		public class Jig : SocialJigOnePerson
		{
			public static readonly Slot mActorSlot = (Slot)824351308u;
		}
	}
}
