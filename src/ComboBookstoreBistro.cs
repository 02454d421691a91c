/*
 * A combined rabbit hole that holds a bookstore piece and a bistro restaurant piece. It shows both
 * map icons, animates with the bookstore model and reports no meta-autonomy venue type. Its tuning
 * comes from one tunable static object shared by every instance.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class ComboBookstoreBistro : ComboRabbitHole
    {
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Each key is the derived class path plus a colon and the name, so "Title" becomes
            // "Store/Objects/ComboBookstoreBistro:Title".
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public override RabbitHoleTuningClass RabbitHoleTuning => kRabbitHoleTuning;

        public ComboBookstoreBistro() : base()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
            AddComboPiece("Bookstore", "Gameplay/Objects/RabbitHoles/Bookstore:Bookstore");
            AddComboPiece("RestaurantBistro", "Gameplay/Objects/RabbitHoles/Restaurant:Restaurant");
        }

        public override MetaAutonomyVenueType GetMetaAutonomyVenueType()
        {
            return MetaAutonomyVenueType.Invalid;
        }

        public override ResourceKey RabbitHoleMapTagIconKey => ResourceKey.CreatePNGKey("hud_icon_bookstore_r2", 0u);

        public override ResourceKey[] AdditionalRabbitHoleMapTagIconKeys
        {
            get
            {
                // Built on first access and cached in the static field, so all instances share one
                // array holding only the bistro icon. The bookstore icon comes from
                // RabbitHoleMapTagIconKey.
                if (sAdditionalRabbitHoleMapTagIconKeys == null)
                {
                    sAdditionalRabbitHoleMapTagIconKeys = new ResourceKey[1];
                    sAdditionalRabbitHoleMapTagIconKeys[0] = ResourceKey.CreatePNGKey("hud_icon_bistro_r2", 0u);
                }
                return sAdditionalRabbitHoleMapTagIconKeys;
            }
        }

        protected override string GetModelNameForAnimation()
        {
            return "bookstore";
        }

        /// <summary>
        /// Substring(6) drops "Sims3.", leaving "Store.Objects", which becomes
        /// "Store/Objects/ComboBookstoreBistro".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ComboBookstoreBistro";
        /// <summary>
        /// This single object is what RabbitHoleTuning returns for every instance.
        /// </summary>
        [Tunable()]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();
        private static ResourceKey[] sAdditionalRabbitHoleMapTagIconKeys = null;
    }
}
