/*
 * Defines a wedding cake whose slices come from a recipe named "WeddingCakeSliceDOT07", along with
 * a nested carryable food object. On creation, the cake tries to register that recipe from the
 * store recipe list if it is not known yet. It then marks itself as a serving container, attaches
 * a cooking process built from the recipe, and adds a spoilage alarm. The cooking process fixes
 * the quality and food points of the cake's slices. The nested TGFood object carries as a dinner
 * plate, and its proxy interaction can never be chosen.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class WeddingCakeDOT07CookingProcess : CookingProcess
    {
        public WeddingCakeDOT07CookingProcess()
            : base()
        {

        }

        /// <summary>
        /// Indexing NameToRecipeHash by name needs the recipe to be registered first.
        /// WeddingCakeDOT07.OnCreation attempts that registration before it calls this constructor.
        /// </summary>
        public WeddingCakeDOT07CookingProcess(WeddingCake cake)
            : base(Recipe.NameToRecipeHash["WeddingCakeSliceDOT07"], null, null, null, (Recipe.MealDestination)0, (Recipe.MealQuantity)2, (Recipe.MealRepetition)0, null, null, cake, null)
        {
            // These are set after the base constructor has run, so every cake gets Nice quality
            // and the shared cake food-point count.
            Quality = Quality.Nice;
            FoodPoints = WeddingCake.NumFoodPointsForCake;
        }
    }

    [RuntimeExport]
    public class WeddingCakeDOT07 : WeddingCake
    {
        [RuntimeExport]
        public class TGFood : GameObject, ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICarryableHasProductVersion
        {
            public TGFood() { }
            public const string kPackageName = "TGFood";
            public const string kScriptClass = "Sims3.Store.Objects.WeddingCakeDOT07+TGFood";

            /// <summary>
            /// Builds the key with a colon separator, so a name "Title" becomes
            /// "Store/Objects/TGFood:Title".
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Unlike the other overload, this one adds no colon between the key and the name, and
            /// it passes the gender flag through to Localization.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
            }

            public override bool InUse
            {
                get
                {
                    // Reports busy unconditionally, whatever the object's actual state.
                    return true;
                }
            }

            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 1;
                }
            }

            public string CarryModelName
            {
                get
                {
                    // Together with CarryProductVersion, this picks the base-game dinner plate
                    // model that is shown while the food is carried.
                    return "plateDinner";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get
                {
                    return ProductVersion.BaseGame;
                }
            }

            /// <summary>
            /// Its Test always returns false, so the interaction is never offered. Run throws if
            /// the interaction is ever started anyway.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, TGFood>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }

                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, TGFood, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, TGFood target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, TGFood Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }
            }

            private static readonly string sLocalizationKey = "Store/Objects/TGFood";
        }

        public override void OnStartup()
        {
            base.OnStartup();
        }

        public override void OnCreation()
        {
            XmlDbData xmlDbData = XmlDbData.ReadData("RecipeMasterList_store");
            Recipe recipe;

            // The recipe data is loaded only when the store list was read and the recipe is still
            // missing, so later cakes skip the reload.
            if (xmlDbData != null && !Recipe.NameToRecipeHash.TryGetValue("WeddingCakeSliceDOT07", out recipe))
            {
                try
                {
                    // Any exception thrown during loading is swallowed here. The recipe may then
                    // stay unregistered, and the cooking-process constructor below looks that
                    // recipe up by name.
                    Recipe.LoadRecipeData(xmlDbData, true);
                }
                catch (Exception)
                {
                }
            }

            BeingUsedAsServingContainer = true;
            // This has to come after the recipe load above, because the constructor resolves the
            // recipe hash from its name.
            CookingProcess = new WeddingCakeDOT07CookingProcess(this);
            AddSpoilageAlarm();
        }
    }
}
