/*
 * Runs the button press. From the world it first picks the button up through PickUp's Run; from
 * inventory it presses directly. A press stamps the cooldown time shared by every button and
 * starts a MessWithStuff effect on the Sim's lot. With chance kFailChance it also breaks
 * flood-prone objects. The Definition test reads that shared stamp to grey the option out until
 * the cooldown passes.
 */
using System.Collections.Generic;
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
		private sealed class PushButton : PickUp
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool RunFromInventory()
			{
				// The finally block marks the button not in use and unparents it even if the
				// animation throws.
				try
				{
					Actor.Inventory.SetInUse(Target);
					EnterStateMachine("startanything_store", "Enter", "x");
					SetActor("remote", Target);
					EnterState("remote", "Enter");
					AnimateSim("Exit");
				}
				finally
				{
					Actor.Inventory.SetNotInUse(Target);
					Target.UnParent();
				}

				mLastUsed = SimClock.CurrentTime();

				// The constructor schedules its own repeating alarm, so creating the object is
				// enough to start the effect.
				MessWithStuff msws = new MessWithStuff(Actor.LotCurrent);

				//	fail chance
				if (RandomUtil.RandomChance01(kFailChance))
				{
					BreakObjects();
					Actor.PlayReaction(ReactionTypes.Think, ReactionSpeed.ImmediateWithoutDirection);
				}
				else
				{
					Actor.PlayReaction(ReactionTypes.Hero, ReactionSpeed.ImmediateWithoutDirection);
				}

				return true;
			}

			protected override bool Run()
			{
				return base.Run() && RunFromInventory();
			}

			private void BreakObjects()
			{
				IFloodWhenBroken[] objs = Actor.LotCurrent.GetObjects<IFloodWhenBroken>();
				int breakcount = 0;
				// With kObjectsFlooding or fewer candidates, all breakable ones break and
				// breakcount counts every candidate, unbreakable ones included. With more, random
				// picks run until kObjectsFlooding have broken or the list empties. Example: two
				// candidates give breakcount 2, below 3, so the toilet step below also runs.
				if (objs.Length <= StartAnythingButton.kObjectsFlooding)
				{
					foreach (IFloodWhenBroken obj in objs)
					{
						if (!obj.UpgradableComponent.Unbreakable)
						{
							obj.Repairable.BreakObject();
						}
					}

					breakcount = objs.Length;
				}
				else
				{
					List<IFloodWhenBroken> listobjs = new List<IFloodWhenBroken>(objs);
					while (breakcount < kObjectsFlooding && listobjs.Count > 0)
					{
						IFloodWhenBroken obj = RandomUtil.GetRandomObjectFromList(listobjs);
						if (!obj.UpgradableComponent.Unbreakable)
						{
							obj.Repairable.BreakObject();
							breakcount += 1;
						}

						// Each pick is removed whether or not it broke, so the loop ends even when
						// every candidate is unbreakable.
						listobjs.Remove(obj);
					}
				}

				if (breakcount < kObjectsFlooding)
				{
					foreach (Toilet toilet in Actor.LotCurrent.GetObjects<Toilet>())
					{
						if (!toilet.UpgradableComponent.Unbreakable)
						{
							toilet.Repairable.BreakObject();
						}
					}
				}
			}

			private sealed class Definition : InteractionDefinition<Sim, StartAnythingButton, PushButton>
			{
				protected override string GetInteractionName(Sim actor, StartAnythingButton target, InteractionObjectPair iop)
				{
					return Sims3.Gameplay.Utilities.Localization.LocalizeString("Store/Objects/StartAnythingButton:PushButtonInteractionName", new object[] { actor });
				}

				protected override bool Test(Sim a, StartAnythingButton target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.SimDescription.ChildOrBelow)
					{
						return false;
					}
					// mLastUsed is static, so one press puts every button on cooldown. An elapsed
					// time that is negative or past the cooldown resets the stamp to Invalid.
					float time = SimClock.ElapsedTime(TimeUnit.Minutes, mLastUsed);
					if (time < 0 || time > kCooldownTimeInMinutes)
					{
						mLastUsed = DateAndTime.Invalid;
					}
					if (mLastUsed != DateAndTime.Invalid && time < kCooldownTimeInMinutes)
					{
						// Example: pressed 12 minutes ago with a 30-minute cooldown, the tooltip
						// receives 18 as the remaining minutes.
						greyedOutTooltipCallback = CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Store/Objects/StartAnythingButton:PushButtonGreyedOut", new object[] { a, kCooldownTimeInMinutes - time }));
						return false;
					}
					return true;
				}
			}
		}
	}
}
