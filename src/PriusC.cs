/*
 * Defines an ownable car that also lowers household bills and can be viewed by Sims. Its static
 * tunables feed the car base class through overridden properties (audio suffix, car tuning,
 * passenger slots, chirp sounds, new car smell). They also feed the bill-reduction interface, as
 * one 5% contribution in reduction slot 0, and the viewing interface. OnView reads back the money
 * saved through that same slot. OnStartup adds the view interaction after the base startup, which
 * is how Sims reach the viewing callbacks.
 */
using System;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents.CookingEvents;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class PriusC : CarOwnable, IReduceBills, IViewable
	{
		#region Fields
		public static string kCarAudioSuffix = "priusc";

		[Tunable]
		public static CarTunables kCarTuning = new CarTunables();

		/// <summary>
		/// Stored as a fraction: 0.05 is passed unchanged both to PercentageReduction and into the
		/// placement text.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 1  Description:  Percent reduction of bills.  We only use the upgrade or the normal.  They do not work together. (.05 will reduce your total bills by 5%)")]
		private static float kBillReductionPercentage = 0.05f;

		[Tunable, TunableComment("Range:  0 - ?  Description:  Min view distance")]
		private static float kMinViewDistance = 2f;

		[Tunable, TunableComment("Range:  0 - ?  Description:  Max view distance")]
		private static float kMaxViewDistance = 5f;

		/// <summary>
		/// Three passenger slots, returned as they stand by GetPassengerSlots, so every car of this
		/// kind hands out this same static array.
		/// </summary>
		public static Slot[] mPassengerSlots = new Slot[]
		{
			(Slot)0xA820F8A4u,
			(Slot)0xA820F8A5u,
			(Slot)0xA820F8A2u,
		};
		#endregion

		#region Properties
		protected override string CarAudioSuffix
		{
			get { return kCarAudioSuffix; }
		}

		public override Vehicle.CarTunables CarTuning
		{
			get { return kCarTuning; }
		}
		#endregion

		#region Methods
		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(ViewObjects.Singleton);
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}
		#endregion

		#region Methods Chirp Sounds
		protected override string GetInChirpSoundName
		{
			get { return "veh_keys_car_open_priusc"; }
		}

		protected override string GetOutChirpSoundName
		{
			get { return "veh_keys_car_close_priusc"; }
		}
		#endregion

		#region Methods New Car Smell
		protected override bool ShouldAddNewCarSmell
		{
			get { return true; }
		}
		#endregion

		#region Methods IReduceBills Reductions
		public float PercentageReduction()
		{
			return kBillReductionPercentage;
		}

		public string TnsTextWhenPlaced()
		{
			return Localization.LocalizeString("Store/Objects/CarPriusC:TnsPlacementText", kBillReductionPercentage);
		}

		public int MaxNumberContributions()
		{
			return 1;
		}

		/// <summary>
		/// Index 0 is also the slot OnView passes to TotalMoneySaved, so changing one without the
		/// other would report savings from a different slot.
		/// </summary>
		public int ReductionArrayIndex()
		{
			return 0;
		}
		#endregion

		#region Methods IArtisticObject
		public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
		{
			// Traits are checked in order and the first match wins: a Sim with both HotHeaded and
			// FastLearner gets "0", not "1".
			if (actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.HotHeaded, TraitNames.Unflirty }))
			{
				jazzState = "0";
				return true;
			}

			if (actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.FastLearner }))
			{
				jazzState = "1";
				return true;
			}

			// Musical still sets jazzState to "5" but returns false, unlike the two branches
			// above; with no matching trait jazzState is left untouched and false is returned.
			if (actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Musical }))
			{
				jazzState = "5";
				return false;
			}
			return false;
		}
		#endregion


		#region IViewable Implementation

		public string GetViewInteractionName(Sim actor)
		{
			return Localization.LocalizeString("Store/Objects/CarPriusC:ViewInteractionName");
		}

		public float MinDistanceFromObjectToView
		{
			get { return kMinViewDistance; }
		}

		public float MaxDistanceFromObjectToView
		{
			get { return kMaxViewDistance; }
		}

		public bool IsViewable(Sim viewingSim)
		{
			return true;
		}

		public void OnView(Sim viewingSim)
		{
			// The savings notification appears only for a selectable Sim who is not in an
			// autonomous interaction; other viewers get no message.
			if (viewingSim.IsSelectable && viewingSim.IsInAutonomousInteraction() == false)
			{
				StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Store/Objects/CarPriusC:OnView", viewingSim.Household.TotalMoneySaved(this.ReductionArrayIndex())), StyledNotification.NotificationStyle.kGameMessagePositive);
				StyledNotification.Show(format);
			}
		}

		public GameObject GetViewRouteTarget()
		{
			return this;
		}
		#endregion
	}
}
