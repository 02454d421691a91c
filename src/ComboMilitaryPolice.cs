/*
 * Defines a combined rabbit hole that, on creation, registers a police station piece and a
 * military piece with its combo base class, and reports shared static tuning, a police map icon
 * plus a cached military icon, and a city hall animation model.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class ComboMilitaryPolice : ComboRabbitHole
    {
        /// <summary>
        /// Substring(6) drops "Sims3." and dots become slashes, giving
        /// "Store/Objects/ComboMilitaryPolice".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/ComboMilitaryPolice";
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();
        private static ResourceKey[] sAdditionalRabbitHoleMapTagIconKeys = null;
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Joins key and name with a colon, for example
            // "Store/Objects/ComboMilitaryPolice:Name".
            return Localization.LocalizeString(ComboMilitaryPolice.sLocalizationKey + ":" + name, parameters);
        }
        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get
            {
                return ComboMilitaryPolice.kRabbitHoleTuning;
            }
        }
        public ComboMilitaryPolice()
        {
        }
        public override void OnCreation()
        {
            // Base creation runs first, then each piece is registered under its name with its
            // tuning path.
            base.OnCreation();
            base.AddComboPiece("PoliceStation", "Gameplay/Objects/RabbitHoles/PoliceStation:PoliceStation");
            base.AddComboPiece("Military", "Gameplay/Objects/RabbitHoles/MilitaryBase:MilitaryBase");
        }
        public override ResourceKey RabbitHoleMapTagIconKey
        {
            get
            {
                return ResourceKey.CreatePNGKey("hud_icon_police_r2", 0u);
            }
        }
        public override ResourceKey[] AdditionalRabbitHoleMapTagIconKeys
        {
            get
            {
                // Built on first read and cached in a static field, so every instance returns the
                // same one-element array.
                if (ComboMilitaryPolice.sAdditionalRabbitHoleMapTagIconKeys == null)
                {
                    ComboMilitaryPolice.sAdditionalRabbitHoleMapTagIconKeys = new ResourceKey[1];
                    ComboMilitaryPolice.sAdditionalRabbitHoleMapTagIconKeys[0] = ResourceKey.CreatePNGKey("hud_icon_military_r2", 0u);
                }
                return ComboMilitaryPolice.sAdditionalRabbitHoleMapTagIconKeys;
            }
        }
        protected override string GetModelNameForAnimation()
        {
            return "cityhall";
        }
    }
}
