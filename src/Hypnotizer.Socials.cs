/*
 * Lets one sim direct a sim tied to a Hypnotizer through social interactions under a "Hypnosis…"
 * menu. Each social finds that target's Hypnotizer with GetHypnotizerFromSim, passes only if one
 * exists and a Hypnotizer check on the actor succeeds, and on Run pushes the matching Hypnotizer
 * object interaction onto the actor's own queue with the Hypnotizer as its target. The labels are
 * taken from those object interactions, so both routes show the same text. Four debug interactions
 * write fixed values into the Hypnotizer's ForcedFailureCount and ForcedSuccessCount, and the
 * Trick enum lists three hypnosis tricks.
 */
namespace Sims3.Store.Objects
{
	//
	// Store.Objects.Hypnotizer
	//
	public partial class Hypnotizer : Sims3.Gameplay.Objects.Misc.GenericPerformanceObject
	{
		//
		// Local classes
		//

		public class MakeWetSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeWetSim.Definition Singleton = new Hypnotizer.MakeWetSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				// The Hypnotizer is looked up again at run time instead of being kept from Test.
				// If none is found, nothing is pushed, yet Run still returns true, so the social
				// counts as finished.
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					// Queued on the actor, not on the target sim, with the Hypnotizer object as
					// target, so the command's real work runs as a follow-on of this social.
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeSimWetSelf.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeWetSim>
			{
				/// <summary>
				/// a is the sim giving the command and b the sim being commanded. The &amp;&amp;
				/// stops the check when b has no Hypnotizer, so WetSelfTest never runs on null.
				/// </summary>
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.WetSelfTest(a);
				}

				/// <summary>
				/// Every social in this file returns the same single path entry, so all of them are
				/// grouped under one gender-localized "Hypnosis" submenu ending in an ellipsis.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				/// <summary>
				/// Takes its label from MakeSimWetSelf for the found Hypnotizer. It falls back to
				/// the base social name only when the target has no Hypnotizer.
				/// </summary>
				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeSimWetSelf.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Same pattern as MakeWetSim, but it pushes MakeActLikeChicken and is gated by
		/// GiveCommandBaseTest.
		/// </summary>
		public class MakeActLikeChickenSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeActLikeChickenSim.Definition Singleton = new Hypnotizer.MakeActLikeChickenSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeActLikeChicken.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeActLikeChickenSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					// Uses the same general command check as the dance, weightlift, air guitar and
					// uninhibited socials.
					return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeActLikeChicken.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Same pattern as MakeWetSim, but it pushes MakeDance and is gated by GiveCommandBaseTest.
		/// </summary>
		public class MakeDanceSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeDanceSim.Definition Singleton = new Hypnotizer.MakeDanceSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeDance.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeDanceSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeDance.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Same pattern as MakeWetSim, but it pushes MakeWeightlift and is gated by
		/// GiveCommandBaseTest.
		/// </summary>
		public class MakeWeightliftSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeWeightliftSim.Definition Singleton = new Hypnotizer.MakeWeightliftSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeWeightlift.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeWeightliftSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeWeightlift.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Same pattern as MakeWetSim, but it pushes MakeAirGuitar and is gated by
		/// GiveCommandBaseTest.
		/// </summary>
		public class MakeAirGuitarSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeAirGuitarSim.Definition Singleton = new Hypnotizer.MakeAirGuitarSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeAirGuitar.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeAirGuitarSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeAirGuitar.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// The social is named for a kiss but pushes MakeStealKiss, and it has its own gate,
		/// StealKissTest, instead of the general command check.
		/// </summary>
		public class MakeKissSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeKissSim.Definition Singleton = new Hypnotizer.MakeKissSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					// The label in GetInteractionName also comes from MakeStealKiss, so a change
					// to the pushed interaction should be made in both places.
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeStealKiss.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeKissSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.StealKissTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeStealKiss.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Same pattern as MakeWetSim, but it pushes the differently named MakeActUninhibited and
		/// is gated by GiveCommandBaseTest.
		/// </summary>
		public class MakeUninhibitedSim : Sims3.Gameplay.Socializing.SocialInteraction
		{
			//
			// Static Fields
			//

			public static readonly Hypnotizer.MakeUninhibitedSim.Definition Singleton = new Hypnotizer.MakeUninhibitedSim.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(Target);
				if (hypnotizer != null)
				{
					Actor.InteractionQueue.PushAsContinuation(Hypnotizer.MakeActUninhibited.Singleton, hypnotizer, false);
				}
				return true;
			}

			//
			// Nested Types
			//

			[Sims3.Gameplay.Autonomy.DoesntRequireTuning]
			public class Definition : Sims3.Gameplay.Socializing.SocialInteraction.SocialInteractionDefinition<Hypnotizer.MakeUninhibitedSim>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim b, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(b);
					return hypnotizer != null && hypnotizer.GiveCommandBaseTest(a);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Hypnotizer.LocalizeString(isFemale, "Hypnosis", new object[0]) + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					Hypnotizer hypnotizer = Hypnotizer.GetHypnotizerFromSim(target);
					if (hypnotizer != null)
					{
						return Hypnotizer.MakeActUninhibited.Singleton.GetInteractionName(actor, hypnotizer, iop);
					}
					return base.GetInteractionName(actor, target, iop);
				}
			}
		}

		/// <summary>
		/// Debug interaction aimed at the Hypnotizer object itself. It and the three that follow
		/// differ only in the pair written: success sets failure 0 and success 1, failure sets 1
		/// and 1, epic failure sets 2 and 1, and epic vomit sets 3 and 0.
		/// </summary>
		private sealed class DEBUG_ForceSuccess : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Hypnotizer>
		{
			//
			// Static Fields
			//

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Hypnotizer.DEBUG_ForceSuccess.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				// The body is bracketed by entry and commodity updates, and exit runs in the
				// reverse order.
				StandardEntry();
				BeginCommodityUpdates();
				// Both counters are written every time, so whichever debug setting ran last
				// replaces any earlier one.
				Target.ForcedFailureCount = 0;
				Target.ForcedSuccessCount = 1;
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}

			//
			// Nested Types
			//

			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Hypnotizer, Hypnotizer.DEBUG_ForceSuccess>
			{
				/// <summary>
				/// Always passes, whatever the actor and even when autonomous, so nothing in this
				/// definition restricts who is offered it.
				/// </summary>
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Hypnotizer target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Hypnotizer target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					// The label is a fixed string and does not go through localization like the
					// socials above.
					return "DEBUG Force Success";
				}
			}
		}

		/// <summary>
		/// Forces the failure setting: failure count 1 with success count 1.
		/// </summary>
		private sealed class DEBUG_ForceFailure : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Hypnotizer>
		{
			//
			// Static Fields
			//

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Hypnotizer.DEBUG_ForceFailure.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				StandardEntry();
				BeginCommodityUpdates();
				// Setting the failure count to 1 is the only difference from DEBUG_ForceSuccess.
				Target.ForcedFailureCount = 1;
				Target.ForcedSuccessCount = 1;
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}

			//
			// Nested Types
			//

			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Hypnotizer, Hypnotizer.DEBUG_ForceFailure>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Hypnotizer target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Hypnotizer target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					return "DEBUG Force Failure";
				}
			}
		}

		/// <summary>
		/// Forces the epic failure setting: failure count 2 with success count 1.
		/// </summary>
		private sealed class DEBUG_ForceEpicFailure : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Hypnotizer>
		{
			//
			// Static Fields
			//

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Hypnotizer.DEBUG_ForceEpicFailure.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				StandardEntry();
				BeginCommodityUpdates();
				Target.ForcedFailureCount = 2;
				Target.ForcedSuccessCount = 1;
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}

			//
			// Nested Types
			//

			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Hypnotizer, Hypnotizer.DEBUG_ForceEpicFailure>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Hypnotizer target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Hypnotizer target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					return "DEBUG Force Epic Failure";
				}
			}
		}

		/// <summary>
		/// The label calls this an epic failure with vomit. It is the highest failure setting, with
		/// failure count 3.
		/// </summary>
		private sealed class DEBUG_ForceEpicVomit : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Hypnotizer>
		{
			//
			// Static Fields
			//

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Hypnotizer.DEBUG_ForceEpicVomit.Definition();

			//
			// Methods
			//

			protected override bool Run()
			{
				StandardEntry();
				BeginCommodityUpdates();
				Target.ForcedFailureCount = 3;
				// This is the only debug interaction that sets the success count to 0.
				Target.ForcedSuccessCount = 0;
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}

			//
			// Nested Types
			//

			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Hypnotizer, Hypnotizer.DEBUG_ForceEpicVomit>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Hypnotizer target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Hypnotizer target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
				{
					return "DEBUG Force Epic Failure Vomit";
				}
			}
		}

		/// <summary>
		/// Indexes the hypnosis tricks from 0 to 2.
		/// </summary>
		public enum Trick
		{
			/// <summary>
			/// A sentinel for no trick, set below the valid range so it never matches a real trick.
			/// </summary>
			None = -1,
			NSOHypnotize1 = 0,
			NSOHypnotize2 = 1,
			NSOHypnotize3 = 2,
			/// <summary>
			/// Equals the number of real tricks, so it can serve as a loop bound or an array
			/// length, not as a trick.
			/// </summary>
			Count = 3
		}
	}
}
