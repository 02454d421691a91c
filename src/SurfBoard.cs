/*
 * Defines a viewable surfboard that Sims can carry in inventory and that can be marked broken. The
 * broken flag is written and read along with the object's exported content. Viewing a broken board
 * gives the viewer the Surfing_AlmostAMeal buff for kAlmostAMealDuration sim minutes.
 */
using System;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ObjectComponents.CookingEvents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;

namespace Sims3.Store.Objects
{
	[RuntimeExport]
	public class SurfBoard : GameObject, IViewable
	{
		#region Fields
		/// <summary>
		/// Takes the namespace after its first dot and turns the dots into slashes:
		/// "Sims3.Store.Objects" becomes "Store/Objects", giving "Store/Objects/SurfBoard".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring("Sims3.Store.Objects".IndexOf('.') + 1).Replace('.', '/') + "/SurfBoard";

		[Tunable, TunableComment("Min Radius for viewing surf board")]
		private static float kMinDistanceToView = 2.0f;

		[Tunable, TunableComment("Max Radius for viewing surf board")]
		private static float kMaxDistanceToView = 5.0f;

		[Tunable, TunableComment("Duration in sim Minutes of almost a meal buff from viewing")]
		private static float kAlmostAMealDuration = 60f;

		private bool mBroken;
		#endregion

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		#region Properties
		public bool Broken
		{
			get { return mBroken; }
		}
		#endregion

		private uint kBrokenField = 0x04D76E41;

		#region Methods
		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
			AddInteraction(ViewObjects.Singleton);
		}

		/// <summary>
		/// Returns false and leaves jazzState unchanged.
		/// </summary>
		public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
		{
			return false;
		}
		#endregion

		#region IViewable Implementation
		public string GetViewInteractionName(Sim actor)
		{
			return LocalizeString("ViewSurfBoard");
		}

		public float MinDistanceFromObjectToView
		{
			get { return kMinDistanceToView; }
		}

		public float MaxDistanceFromObjectToView
		{
			get { return kMaxDistanceToView; }
		}

		/// <summary>
		/// A board that is in use can't be viewed; being virtual, subclasses can change this rule.
		/// </summary>
		public virtual bool IsViewable(Sim viewingSim)
		{
			return (!this.InUse);
		}

		public void OnView(Sim viewingSim)
		{
			// Viewing a board that is not broken has no effect.
			if(Broken == true)
			{
				viewingSim.BuffManager.AddElement(SurfArea.Surfing_AlmostAMeal, kAlmostAMealDuration, Origin.None);
			}

			return;
		}

		public GameObject GetViewRouteTarget()
		{
			return this;
		}
		#endregion

		#region IExportableContent Implementation
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);

			if(result == true)
			{
				// Read only when the base import succeeded, with false passed as the default value
				// for the flag.
				result = reader.ReadBool(kBrokenField, out this.mBroken, false);
			}

			return result;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);

			if(result == true)
			{
				// Written under the same key ImportContent reads, so the two must stay in step.
				result = writer.WriteBool(kBrokenField, this.mBroken);
			}

			return result;
		}
		#endregion

		public void SetBroken()
		{
			this.mBroken = true;

			// Switches the model to its broken geometry state and resets the bind pose; setting
			// the flag alone changes nothing visible.
			base.SetGeometryState("placeBroke");
			base.ResetBindPose();
		}
	}
}
