/*
 * Lets a Sim walk to the button and take it into their inventory. PushButton derives from this
 * interaction and reuses its Run as the walk-and-take step before a press.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Gameobjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Objects.Lightning;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Store.Objects
{
	public partial class StartAnythingButton : GameObject
	{
		private class PickUp : Interaction<Sim, StartAnythingButton>
		{
			public static readonly InteractionDefinition Singleton = new Definition();			

			protected override bool Run()
			{
				// When routing to within 0.5 of the button fails, the interaction ends here, and
				// PushButton's Run then skips the press as well.
				if (!this.Actor.RouteToObjectRadiusAndCheckInUse(base.Target, 0.5f))
				{
					return false;
				}
				this.StandardEntry();
				this.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", false);
				base.Target.FadeOut(true);
				// Sets opacity back to full with no transition right after the fade, before the
				// button is added to the inventory.
				base.Target.SetOpacity(1f, 0f);
				this.StandardExit();
				base.Actor.Inventory.TryToAdd(base.Target);
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, StartAnythingButton, PickUp>
			{
				protected override string GetInteractionName(Sim actor, StartAnythingButton target, InteractionObjectPair iop)
				{
					return Sims3.Gameplay.Utilities.Localization.LocalizeString("Store/Objects/StartAnythingButton:PickUpInteractionName", new object[] { actor });
				}

				protected override bool Test(Sim a, StartAnythingButton target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Toddlers and younger, non-humans, and buttons already in an inventory or in
					// use get no pick-up option.
					if (a.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					if (!a.IsHuman)
					{
						return false;
					}
					return (!target.InInventory && !target.InUse);
				}
			}
		}
	}
}
