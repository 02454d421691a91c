/*
 * Defines a combo rabbit hole that joins a bookstore piece and a restaurant piece in one building.
 * OnCreation registers both pieces after the base setup, while the overrides supply shared tuning,
 * a bookstore map icon plus a bistro icon, the bookstore model for animation and no meta-autonomy
 * venue type.
 */
namespace Sims3.Store.Objects
{
	//
	// Store.Objects.ComboBookstoreBistroDOT07
	//
	[Sims3.SimIFace.RuntimeExport]
	public class ComboBookstoreBistroDOT07 : Sims3.Gameplay.Abstracts.ComboRabbitHole
	{
		//
		// Static Fields
		//

		private static readonly string sLocalizationKey = string.Concat("Sims3.Store.Objects".Substring(6).Replace('.', '/'), "/ComboBookstoreBistro");

		/// <summary>
		/// One tuning object shared by every building of this type; RabbitHoleTuning returns this
		/// same instance.
		/// </summary>
		[Sims3.SimIFace.Tunable]
		private static Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleTuningClass kRabbitHoleTuning = new Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleTuningClass();

		/// <summary>
		/// Stays null until AdditionalRabbitHoleMapTagIconKeys is first read, then holds the
		/// one-element array that all instances reuse.
		/// </summary>
		private static Sims3.SimIFace.ResourceKey[] sAdditionalRabbitHoleMapTagIconKeys = null;

		//
		// Properties
		//

		public override Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleTuningClass RabbitHoleTuning
		{
			get
			{
				return kRabbitHoleTuning;
			}
		}

		public override Sims3.SimIFace.ResourceKey RabbitHoleMapTagIconKey
		{
			get
			{
				return SimIFace.ResourceKey.CreatePNGKey("hud_icon_bookstore_r2", 0u);
			}
		}

		public override Sims3.SimIFace.ResourceKey[] AdditionalRabbitHoleMapTagIconKeys
		{
			get
			{
				if (sAdditionalRabbitHoleMapTagIconKeys == null)
				{
					sAdditionalRabbitHoleMapTagIconKeys = new Sims3.SimIFace.ResourceKey[]
					{
						Sims3.SimIFace.ResourceKey.CreatePNGKey("hud_icon_bistro_r2", 0u)
					};
				}
				return sAdditionalRabbitHoleMapTagIconKeys;
			}
		}

		//
		// Constructors
		//

		public ComboBookstoreBistroDOT07()
		{
		}

		//
		// Methods
		//

		private static string LocalizeString(string name, params object[] parameters)
		{
			// sLocalizationKey drops the first six characters of "Sims3.Store.Objects", swaps dots
			// for slashes and appends "/ComboBookstoreBistro", so the name "Title" becomes the key
			// "Store/Objects/ComboBookstoreBistro:Title".
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		public override Gameplay.Autonomy.MetaAutonomyVenueType GetMetaAutonomyVenueType()
		{
			return Gameplay.Autonomy.MetaAutonomyVenueType.None;
		}

		public override void OnCreation()
		{
			base.OnCreation();
			base.AddComboPiece("Bookstore", "Gameplay/Objects/RabbitHoles/Bookstore:Bookstore");
			base.AddComboPiece("RestaurantBistro", "Gameplay/Objects/RabbitHoles/Restaurant:Restaurant");
		}

		protected override string GetModelNameForAnimation()
		{
			return "bookstore";
		}
	}
}
