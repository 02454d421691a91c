/*
 * Declares a plain game object, exported for the runtime, with no members of its own, so all its
 * behavior comes from GameObject.
 */
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents.CookingEvents;
using Sims3.Gameplay.Core;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class Seal : GameObject
	{
		#region Methods
		#endregion
	}
}
