using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Metadata;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// Create a FountainItalianVenue
	/// </summary>
	[RuntimeExport()]
	public class FountainItalianVenue_DOT07 : Fountain
	{
		/// <summary>
		/// Shared by every instance of this fountain, so tuning it changes how Sims look at all of
		/// them at once.
		/// </summary>
		[Tunable]
		private static LookAtTuning sLookAtTuning = new LookAtTuning ();
		/// <summary>
		/// Shared by every instance, so its environment effect on surroundings is tuned in one
		/// place.
		/// </summary>
		[Tunable]
		private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive ();
		/// <summary>
		/// Read through MinViewingDistance; keep it no larger than kMaxDistanceToView so the
		/// viewing band stays non-empty, e.g. 3 to 4 leaves a one-unit ring.
		/// </summary>
		[Tunable, TunableComment("Minimum Distance at which the sim would perform View Object interaction. Positive float.")]
		private static float kMinDistanceToView = 3f;
		[Tunable, TunableComment("Maximum Distance at which the sim would perform View Object interaction. Positive float.")]
		private static float kMaxDistanceToView = 4f;
		
		/// <summary>
		/// Returned through VfxName, so the base Fountain plays this effect rather than its own.
		/// </summary>
		private const string kVfxName = "store_fountainItalian_DOT07";
		/// <summary>
		/// Returned through SoundName as the running-water loop for this fountain.
		/// </summary>
		private const string kSoundName = "fountain_run_lp";
		
		/// <summary>
		/// LookAtTuning profile
		/// </summary>
		public override LookAtTuning LookAtTuning 
		{ 
			get { return sLookAtTuning; } 
		}
		
		/// <summary>
		/// EnvironmentTuning profile
		/// </summary>
		public override GameObject.EnvironmentMotive EnvironmentTuning 
		{ 
			get { return kEnvironmentTuning; } 
		}
	
		protected override string VfxName { get { return kVfxName; } }
	
		protected override string SoundName { get { return kSoundName; } }
	
		/// <summary>
		/// Determines minimum distance at which sim would enjoy the object ( View  Object Interaction ).
		/// </summary>
		protected override float MinViewingDistance 
		{ 
			get { return kMinDistanceToView; } 
		}
	
		/// <summary>
		/// Determines maximum distance at which sim would enjoy the object ( View  Object Interaction ).
		/// </summary>
		protected override float MaxViewingDistance 
		{ 
			get { return kMaxDistanceToView; } 
		}

	}
}
