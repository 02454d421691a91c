/*
 * Adds a wood-fired oven that bakes breads, calzones, lasagnas and pizzas as finished meals, with
 * the food tray, dough and plate props and the buffs that go with them. OnStartup loads the store
 * recipe data once and fills the shared WOFoodInfos table. The pie menu is built in
 * WOBake.Definition.AddInteractions and checked in SpecificTest, which also picks the WOFoodInfo
 * the bake will use. WOBake.Run then plays the fridge trip, bake animation and timed cook loop,
 * creates the meal in the cook's hand and calls others to eat. OnDoneEating, registered once per
 * oven, hands out food-specific buffs whenever a meal is eaten. The oven's fields (mFoodWillBurn,
 * mFoodBurned, mFoodContainer, mCookedFood, mFailedToCook) carry state between these steps of one
 * bake.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Diagnostics;
using Sims3.SimIFace.Customization;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Electronics;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Counter-extending oven object; besides the hand-tool forwarding, it holds per-bake state in
    /// instance fields that WOBake writes and reads while its interaction runs, so only one bake
    /// should drive an oven at a time, which InUse reports.
    /// </summary>
    [RuntimeExport]
    public class WoodFireOven : GameObject, ICabinetryExtender
    {
        /// <summary>
        /// One row of the bake table, linking a base food family and a specific food to the recipe
        /// name used as the key in Recipe.NameToRecipeHash and as the localization key in
        /// GetInteractionName.
        /// </summary>
        public class WOFoodInfo
        {
            public WOBaseFoodType mBaseType;
            public WOFoodType mType;
            public string mName;
            public string mMaterialName;
            public int mAnimActorNum;
            public WOFoodInfo(WOBaseFoodType baseType, WOFoodType type, string name, string materialName, int animActorNum)
            {
                mBaseType = baseType;
                mType = type;
                mName = name;
                mMaterialName = materialName;
                mAnimActorNum = animActorNum;
            }
        }
        /// <summary>
        /// Food families; GetBakeAnimName and PlayEndAnims choose animations by this value and
        /// OnDoneEating gives pizza-only buffs by it.
        /// </summary>
        public enum WOBaseFoodType : int
        {
            WOBread,
            WOCalzone,
            WOLasagna,
            WOPizza,
            Total
        }

        /// <summary>
        /// The order here must match the order rows are added to WOFoodInfos in OnStartup, because
        /// SpecificTest indexes WOFoodInfos by a WOFoodType integer and compares that index with
        /// (int)WOPizzaDessert; Total (14) is also used as the row count when it wraps the search.
        /// </summary>
        public enum WOFoodType : int
        {
            WOBreadCountry,
            WOBreadGarlic,
            WOBreadCheesy,
            WOCalzoneBreakfast,
            WOCalzoneAlone,
            WOCalzoneMeat,
            WOLasagna,
            WOLasagnaHerbivore,
            WOLasagnaSopresa,
            WOPizzaCheesy,
            WOPizzaPepperoni,
            WOPizzaMargherita,
            WOPizzaDessert,
            WOLasagnaLemonAndEggplant,
            Total
        }

        /// <summary>
        /// Static, so every oven shares one table; OnStartup fills it only while it is empty, so a
        /// second oven reuses the rows already added.
        /// </summary>
        public static List<WOFoodInfo> WOFoodInfos = new List<WOFoodInfo>();

        /// <summary>
        /// Buff ids passed to BuffManager.AddElement in OnDoneEating and AddCookingBuffs; they are
        /// used as opaque keys here.
        /// </summary>
        const ulong kMammaMia = 11132721365296021543UL;
        const ulong kCalzoneCarnavore = 11132721365296021544UL;
        const ulong kGarlicAllergy = 11132721365296021545UL;
        const ulong kUmmmMeaty = 11132721365296021546UL;
        const ulong kFreshlyBaked = 11132721365296021547UL;

        /// <summary>
        /// Fed to RandomUtil.RandomChance in CheckBurn; with the default 10, roughly one bake in
        /// ten is flagged to burn before the cook loop starts.
        /// </summary>
        [Tunable, TunableComment("Burn food chance (0-100)")]
        static float kBurnFoodChance = 10.0f;

        /// <summary>
        /// Rolled in GetBakeAnimName for pizza only; a hit plays the fail animation, sets
        /// mFailedToCook, skips the cook loop and ends the bake through EarlyExit with no meal.
        /// </summary>
        [Tunable, TunableComment("Pizza fail chance (0-100)")]
        static float kPizzaFailChance = 10.0f;

        /// <summary>
        /// Both chances are rolled in OnDoneEating after a matching food is eaten; at 99 the buff
        /// is nearly certain but can still be missed.
        /// </summary>
        [Tunable, TunableComment("Garlic Breath buff chance (0-100)")]
        static float kGarlicBreathChance = 99.0f;

        [Tunable, TunableComment("Ummm Meaty buff chance (0-100)")]
        static float kUmmMeatyChance = 99.0f;

        [Tunable, TunableComment("Amount to add to cooking sim Fun motive after cooking: 0.0 - 100.0  Description:  Amount to add to cooking sim Fun motive after cooking.")]
        static float kFunIncrementForCooking = 10f;

        [Tunable, TunableComment("Amount to add to cooking sim CookingSkill after cooking: 0.0 - 100.0  Description:  Amount to add to cooking sim CookingSkill after cooking.")]
        static float kCookingSkillIncrementForCooking = 30f;

        /// <summary>
        /// Compared against the cook loop's lifetime in BakeLoopDelegate; once the lifetime exceeds
        /// this value the bake counts as finished.
        /// </summary>
        [Tunable, TunableComment("Baking time")]
        static float kBakingTime = 15f;

        const string kObjectName = "WoodFireOvenClassic";
        const string kStateMachineName = "woodfiredoven_store";
        const string kBurnFoodParamName = "burn";
        /// <summary>
        /// Slot the cook routes to in Run before the state machine starts; the value is used as
        /// given.
        /// </summary>
        const Slot kDoughOwnershipSlot = (Slot)824351308u;
        /// <summary>
        /// Substring(6) drops the first six characters and the dots become slashes, so the key
        /// becomes "Store/Objects/WoodFireOven".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/WoodFireOven";
        /// <summary>
        /// Rolled by CheckBurn before the food is made; GetFoodQuality already returns Burnt while
        /// this is set, even before the burn happens.
        /// </summary>
        bool mFoodWillBurn;
        /// <summary>
        /// Set only by SetBurned, which runs only when the cook loop passes kBakingTime, so it
        /// means a finished bake whose burn roll hit.
        /// </summary>
        bool mFoodBurned;
        /// <summary>
        /// The meal GetRecipeFood puts in the cook's hand; Run later passes it to CallToMeal, the
        /// steam effect and the clean-up continuation.
        /// </summary>
        IFoodContainer mFoodContainer;
        Recipe mCurrentRecipe;
        /// <summary>
        /// The food prop inside the animation plate created in Run; SetBurned swaps its material so
        /// the burn shows during the bake.
        /// </summary>
        FoodProp mCookedFood;
        /// <summary>
        /// Reset to false in Run before the bake animation; set by a pizza fail roll, by EarlyExit
        /// and when GetRecipeFood produces nothing.
        /// </summary>
        bool mFailedToCook;

        /// <summary>
        /// Overwritten by each GetIngredients call, so after FindAllIngredients it holds only the
        /// matches from the last inventory searched.
        /// </summary>
        List<Ingredient> mFridgeIngredients;

        /// <summary>
        /// Created once by the first successful bake on this oven and kept, since OnDoneEating
        /// returns ListenerAction.Keep.
        /// </summary>
        public EventListener mDoneEatingEventListener;

        /// <summary>
        /// Substrings searched for in object instance names by DessertOvenInRange; the dessert
        /// pizza is only offered when one such object is on the lot.
        /// </summary>
        static string sDessertOvenName1 = "newStove";
        static string sDessertOvenName2 = "NewStove";

        /// <summary>
        /// Prefixes the oven key and a colon, e.g. "Bake" becomes
        /// "Store/Objects/WoodFireOven:Bake".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(WoodFireOven.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Passed by ref to every CounterUtils hand-tool call, so the list built on pickup stays
        /// available through movement, placement, deletion and hiding.
        /// </summary>
        private List<Cabinetry> mCounterUtilsList;

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            CounterUtils.OnHandToolPickup(this, ref mCounterUtilsList);
        }
        public override void OnHandToolMovement()
        {
            CounterUtils.OnHandToolMovement(this, ref mCounterUtilsList);
        }
        public override void OnHandToolPlacement()
        {
            CounterUtils.OnHandToolPlacement(this, ref mCounterUtilsList);
        }
        public override void OnHandToolDeleted()
        {
            CounterUtils.OnHandToolDeleted(this, ref mCounterUtilsList);
        }
        public override void OnHandToolHidden()
        {
            CounterUtils.OnHandToolHidden(this, ref mCounterUtilsList);
        }

        public WoodFireOven()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Loads the store recipe file, fills the shared food table and adds the bake interaction;
        /// it runs for every oven, so both loads are guarded against repeating.
        /// </summary>
        public override void OnStartup()
        {
            // Recipe data is loaded only when the file was read and "WOBakeBreadCountry" is not
            // already in NameToRecipeHash, which keeps later ovens from loading it again; any
            // exception from the load is caught and ignored so startup goes on.
            XmlDbData xmlData = XmlDbData.ReadData("RecipeMasterList_store");
            Recipe recipeBakeBreadCountry = null;
            if (xmlData != null && !Recipe.NameToRecipeHash.TryGetValue("WOBakeBreadCountry", out recipeBakeBreadCountry))
            {
                try
                {
                    Recipe.LoadRecipeData(xmlData, true);
                }
                catch(Exception)
                {
                }
            }

            // Rows are added in WOFoodType order, ending with WOLasagnaLemonAndEggplant (value
            // 13), so list index equals the enum value SpecificTest relies on.
            if (WOFoodInfos.Count == 0)
            {
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOBread, WOFoodType.WOBreadCountry, "WOBakeBreadCountry", "Default", 0));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOBread, WOFoodType.WOBreadGarlic, "WOBakeBreadGarlic", "Garlic", 0));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOBread, WOFoodType.WOBreadCheesy, "WOBakeBreadCheesy", "Cheesy", 0));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOCalzone, WOFoodType.WOCalzoneBreakfast, "WOBakeCalzoneBreakfast", "Default", 1));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOCalzone, WOFoodType.WOCalzoneAlone, "WOBakeCalzoneAlone", "Garlic", 1));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOCalzone, WOFoodType.WOCalzoneMeat, "WOBakeCalzoneMeat", "Meat", 1));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOLasagna, WOFoodType.WOLasagna, "WOBakeLasagna", "Default", 2));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOLasagna, WOFoodType.WOLasagnaHerbivore, "WOBakeLasagnaHerbivore", "Herb", 2));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOLasagna, WOFoodType.WOLasagnaSopresa, "WOBakeLasagnaSopresa", "Sorp", 2));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOPizza, WOFoodType.WOPizzaCheesy, "WOBakePizzaCheesy", "Default", 3));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOPizza, WOFoodType.WOPizzaPepperoni, "WOBakePizzaPepperoni", "Pepp", 3));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOPizza, WOFoodType.WOPizzaMargherita, "WOBakePizzaMargherita", "Loaded", 3));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOPizza, WOFoodType.WOPizzaDessert, "WOBakePizzaDessert", "Fruit", 3));
                WOFoodInfos.Add(new WOFoodInfo(WOBaseFoodType.WOLasagna, WOFoodType.WOLasagnaLemonAndEggplant, "WOBakeLasagnaLemonAndEggplant", "Lemon", 2));
            }
            AddInteraction(WOBake.Singleton);
        }

        /// <summary>
        /// Busy only while some actor using the oven has WOBake as its current interaction; other
        /// interactions on the oven do not count.
        /// </summary>
        public override bool InUse
        {
            get
            {
                foreach (Sim actor in ActorsUsingMe)
                {
                    if (actor != null && actor.InteractionQueue.GetCurrentInteraction() is WOBake)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Empties the cook's right hand before a new carry; RemoveFoodItems is called before
        /// GetRecipeFood hands over the meal and in Run to drop the fridge tray.
        /// </summary>
        void RemoveFoodItems(Sim actor)
        {
            // The tray is read before ExitCarry so it can still be found and destroyed after the
            // carry state ends.
            FoodTray foodTray = actor.GetObjectInRightHand() as FoodTray;

            if (actor.CarryStateMachine != null)
            {
                CarrySystem.ExitCarry(actor);
            }

            // With no tray held, every object parented to the right-hand slot is destroyed except
            // the one Slots reports as contained there.
            if (foodTray == null)
            {
                Slot rightHand = Sim.ContainmentSlots.RightHand;
                ObjectGuid propFoodTray = Slots.GetContainedObject(actor.ObjectId, (uint)rightHand);
                foreach (ObjectGuid guid in Slots.GetChildren(actor.ObjectId, rightHand))
                {
                    if (guid != propFoodTray)
                    {
                        GameObject go = GameObject.GetObject(guid);
                        if (go != null)
                        {
                            go.UnParent();
                            go.Destroy();
                        }
                    }
                }
            }
            else
            {
                // A tray's food prop lives in "Slot_0"; it is destroyed before the tray so no prop
                // is left parented to a removed tray.
                FoodProp foodProp = foodTray.GetContainedObject(Slots.Hash("Slot_0")) as FoodProp;

                if (foodProp != null)
                {
                    foodProp.UnParent();
                    foodProp.Destroy();
                }

                foodTray.UnParent();
                foodTray.Destroy();
            }
        }

        /// <summary>
        /// Scans every object on the oven's lot, not just nearby ones; a charred match is ignored,
        /// and the first non-charred name match returns true.
        /// </summary>
        bool DessertOvenInRange()
        {
            GameObject[] gameobjectList = LotCurrent.GetObjects<GameObject>();

            foreach (GameObject go in gameobjectList)
            {
                if (!go.Charred && (go.ObjectInstanceName.Contains(sDessertOvenName1) || go.ObjectInstanceName.Contains(sDessertOvenName2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true and adds DistressMotiveAtMax when the cook should stop for needs, so
        /// callers can grey the menu or let the cook loop end early.
        /// </summary>
        bool CheckForMotiveFailure(Sim actor)
        {
            // A distressed motive stops the bake unless its buff is Uncomfortable, Bored or
            // Uneasy, which are let through.
            if (actor.Motives.MotiveInDistress != null)
            {
                BuffNames buffName = actor.Motives.MotiveInDistress.Guid;
                ulong mSkillChannel = (ulong)buffName;
                if (actor.Motives.InMotiveDistress && mSkillChannel != (ulong)BuffNames.Uncomfortable && mSkillChannel != (ulong)BuffNames.Bored && mSkillChannel != (ulong)BuffNames.Uneasy)
                {
                    actor.AddExitReason(ExitReason.DistressMotiveAtMax);
                    return true;
                }
            }
            else
            {
                // With no distressed motive, a permanent HasToPee, Sleepy or Tired moodlet still
                // counts as failure; the first such buff ends the scan.
                foreach (BuffInstance buff in actor.BuffManager.Buffs)
                {
                    if (buff.mBuff.PermaMoodlet)
                    {
                        if (buff.mBuff is BuffHasToPee || buff.mBuff is BuffSleepy || buff.mBuff is BuffTired)
                        {
                            actor.AddExitReason(ExitReason.DistressMotiveAtMax);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Must run before the finished food is created in Run, because GetFoodQuality reads
        /// mFoodWillBurn; it also passes the result to the "burn" state machine parameter so the
        /// animation matches.
        /// </summary>
        void CheckBurn(StateMachineClient stateMachine)
        {
            mFoodBurned = false;
            // mFoodBurned is cleared here so a burn from an earlier bake on this oven does not
            // carry over.
            YesOrNo burn = YesOrNo.no;
            mFoodWillBurn = RandomUtil.RandomChance(kBurnFoodChance);
            if (mFoodWillBurn)
            {
                burn = YesOrNo.yes;
            }
            stateMachine.SetParameter(kBurnFoodParamName, burn);
        }

        /// <summary>
        /// Called from BakeLoopDelegate once baking time is reached; only then does a flagged burn
        /// become real and the animation prop turn "Burnt".
        /// </summary>
        void SetBurned()
        {
            if (mFoodWillBurn)
            {
                mFoodBurned = true;
                if (mCookedFood != null)
                    World.ObjectSetMaterial(mCookedFood.ObjectId, "Burnt", 0, true);
            }
        }

        /// <summary>
        /// Burnt when a burn is flagged or done; otherwise cooking skill 0 gives Disgusting, 1–2
        /// Terrible, 3–4 Poor, 5–6 Fair, 7–8 Good, and 9 or more Amazing, e.g. level 6 gives Fair
        /// and level 10 falls to default and gives Amazing.
        /// </summary>
        Quality GetFoodQuality(Sim actor)
        {
            if (mFoodBurned || mFoodWillBurn)
                return Quality.Burnt;
            Quality q;
            int cookingSkillLevel= actor.SkillManager.GetSkillLevel(SkillNames.Cooking);
            // A negative level skips the switch and returns Disgusting.
            if (cookingSkillLevel < 0)
                return Quality.Disgusting;
            else
            {
                switch(cookingSkillLevel)
                {
                    case 0:
                        q = Quality.Disgusting;
                        break;
                    case 1:
                    case 2:
                        q = Quality.Terrible;
                        break;
                    case 3:
                    case 4:
                        q = Quality.Poor;
                        break;
                    case 5:
                    case 6:
                        q = Quality.Fair;
                        break;
                    case 7:
                    case 8:
                        q = Quality.Good;
                        break;
                    case 9:
                    default:
                        q = Quality.Amazing;
                        break;
                }
                return q;
            }
        }

        /// <summary>
        /// Makes the served meal; returns false when the recipe name is not in NameToRecipeHash or
        /// no container is made, and Run then marks the bake failed.
        /// </summary>
        bool GetRecipeFood(Sim actor, WOFoodInfo wofi)
        {
            RemoveFoodItems(actor);

            Recipe recipe;
            if (Recipe.NameToRecipeHash.TryGetValue(wofi.mName, out recipe))
            {
                Quality quality = GetFoodQuality(actor);

                // The quality is read again here, so a flagged burn gives a Burnt meal even if the
                // loop never reached SetBurned.
                mFoodContainer = recipe.CreateFinishedFood(Recipe.MealQuantity.AtLeastTwo, quality, actor);
                if (mFoodContainer != null)
                {
                    // Hide it until set down so transition happens cleaner
                    mFoodContainer.SetOpacity(0f, 0f);
                    mFoodContainer.SetGeometryState("plate");
                    actor.ParentToRightHand(mFoodContainer);
                    // The container is parented to the hand before entering the carry state so the
                    // carry starts with it already held.
                    CarrySystem.EnterWhileHolding(actor, mFoodContainer as ICarryable, false);
                    mFoodContainer.SetOpacity(1f, 0f);

                    ServingContainer mealContainer = mFoodContainer as ServingContainer;
                    if (mealContainer != null)
                    {
                        // A burned meal gets -90 food points, the Burned state and the "Burnt"
                        // material on its food prop; OnDoneEating later reads the Burned state to
                        // add Nauseous.
                        if (mFoodBurned)
                        {
                            mealContainer.CookingProcess.FoodPoints = -90;
                            mealContainer.CookingProcess.FoodState = FoodCookState.Burned;

                            FoodProp foodProp = mealContainer.GetContainedFood();
                            if (foodProp != null)
                                World.ObjectSetMaterial(foodProp.ObjectId, "Burnt", 0, true);
                        }
                        else
                        {
                            // A 13-entry table indexed by the Quality enum's integer value gives
                            // the food points for an unburned meal.
                            int[] foodPointForQuality = { 0, 0, 0, 0, 0, 0, 15, 30, 45, 60, 75, 100, 101 };
                            mealContainer.CookingProcess.FoodPoints = foodPointForQuality[(int)quality];
                            mealContainer.CookingProcess.FoodState = FoodCookState.Cooked;
                        }
                        // Called after both branches so the container reacts to the state just
                        // set.
                        mealContainer.FoodCookStateChanged(mealContainer.CookingProcess.FoodState);
                    }

                    // The Fun gain (default 10) is added to the current value; the cooking skill
                    // element is created first if missing so AddSkillPoints (default 30) has a
                    // skill to add to.
                    actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + kFunIncrementForCooking);

                    if (!actor.SkillManager.HasElement(SkillNames.Cooking))
                    {
                        actor.SkillManager.AddElement(SkillNames.Cooking);
                    }
                    actor.SkillManager.AddSkillPoints(SkillNames.Cooking, kCookingSkillIncrementForCooking);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for the recipe's ingredients in the sim's inventory, then the family inventory,
        /// then the fridge, taking from each source only what the earlier ones lacked; when none of
        /// these gives a full match the check falls back to whether the household can afford the
        /// recipe.
        /// </summary>
        bool FindAllIngredients(Sim sim, Recipe recipe)
        {
            mFridgeIngredients = null;
            // A copy, because GetIngredients removes each matched item from it through the ref,
            // leaving the ingredients still needed for the next source.
            List<IngredientData> recipeIngredientsList = new List<IngredientData>(recipe.IngredientsAll);
            List<Ingredient> availIngredientsList = Recipe.GetCookableIngredients(sim.Inventory);
            var result = GetIngredients(ref recipeIngredientsList, ref availIngredientsList, false);
            // A source counts only if it gave at least one match and those matches finished the
            // list; e.g. three ingredients needed, inventory has one (1 ≠ 3, false), family
            // inventory has the other two (2 = 2, true) returns true.
            if (availIngredientsList.Count > 0)
            {
                if (result)
                    return true;
            }

            availIngredientsList = Recipe.GetCookableIngredients(sim.Household.SharedFamilyInventory.Inventory);
            result = GetIngredients(ref recipeIngredientsList, ref availIngredientsList, false);
            if (availIngredientsList.Count > 0)
            {
                if (result)
                    return true;
            }

            // If the fridge gives any match its result is final, even false, so the funds check
            // below is reached only when the fridge matched nothing.
            availIngredientsList = Recipe.GetCookableIngredients(sim.Household.SharedFridgeInventory.Inventory);
            result = GetIngredients(ref recipeIngredientsList, ref availIngredientsList, true);
            if (availIngredientsList.Count > 0)
            {
                return result;
            }

            // Reached when no source gave a match that completed the list; a recipe with no
            // ingredients also lands here, because GetIngredients returns true with an empty match
            // list.
            if (sim.FamilyFunds >= recipe.CalculateCost(sim))
                return true;
            return false;
        }

        /// <summary>
        /// Matches recipe ingredients against one source; on return recipeIngredientsList has the
        /// matched entries removed, availIngredientsList holds only the matched items, and the
        /// result is true when every entry still needed was matched.
        /// </summary>
        bool GetIngredients(ref List<IngredientData> recipeIngredientsList, ref List<Ingredient> availIngredientsList, bool isFridge)
        {
            // Works on copies so matches can be removed while searching without changing the
            // caller's lists mid-scan.
            List<Ingredient> localAvailIngredientsList = new List<Ingredient>(availIngredientsList);
            List<IngredientData> localRecipeIngredientsList = new List<IngredientData>(recipeIngredientsList);

            List<Ingredient> ingredientList = new List<Ingredient>();
            List<IngredientData> ingredientDataList = new List<IngredientData>();

            // For each needed entry, the first available item that fits is taken: an exact key
            // match, or any item of type Fruit, Vegetable or Fish for those category keys, or a
            // random item for the key "Ingredient".
            foreach (IngredientData recipeData in localRecipeIngredientsList)
            {
                foreach (Ingredient ingred in localAvailIngredientsList)
                {
                    if (ingred.Key == recipeData.Key)
                    {
                        ingredientList.Add(ingred);
                        ingredientDataList.Add(recipeData);
                        // Each removal is followed by break; carrying on the foreach over a
                        // changed List would throw.
                        localAvailIngredientsList.Remove(ingred);
                        break;
                    }
                    else if (recipeData.Key == "Fruit")
                    {
                        if (!ItemTypes.IsOfType(ingred.Key, "Fruit"))
                            continue;
                        ingredientList.Add(ingred);
                        ingredientDataList.Add(recipeData);
                        localAvailIngredientsList.Remove(ingred);
                        break;
                    }
                    else if (recipeData.Key == "Vegetable")
                    {
                        if (!ItemTypes.IsOfType(ingred.Key, "Vegetable"))
                            continue;
                        ingredientList.Add(ingred);
                        ingredientDataList.Add(recipeData);
                        localAvailIngredientsList.Remove(ingred);
                        break;
                    }
                    else if (recipeData.Key == "Fish")
                    {
                        if (!ItemTypes.IsOfType(ingred.Key, "Fish"))
                            continue;
                        ingredientList.Add(ingred);
                        ingredientDataList.Add(recipeData);
                        localAvailIngredientsList.Remove(ingred);
                        break;
                    }
                    else if (recipeData.Key == "Ingredient")
                    {
                        int rIndex = RandomUtil.GetInt(localAvailIngredientsList.Count - 1);
                        ingredientList.Add(localAvailIngredientsList[rIndex]);
                        ingredientDataList.Add(recipeData);
                        localAvailIngredientsList.Remove(localAvailIngredientsList[rIndex]);
                        break;
                    }
                }
            }

            // Records the matched items from this source only, replacing what an earlier call
            // stored.
            mFridgeIngredients = new List<Ingredient>(ingredientList);
            // Compared before removing the matches; e.g. two needed and two matched gives true,
            // two needed and one matched gives false.
            bool ret = (ingredientDataList.Count == recipeIngredientsList.Count);
            foreach (IngredientData recipeData in ingredientDataList)
            {
                recipeIngredientsList.Remove(recipeData);
            }

            availIngredientsList = ingredientList;
            return ret;
        }

        /// <summary>
        /// Runs the oven's own ingredient search first, reporting NeedIngredients and setting
        /// needIngredients when it fails; otherwise defers to Food.CanMake with the same arguments.
        /// </summary>
        Recipe.CanMakeFoodTestResult CanMakeRecipe(Recipe recipe, bool checkIngredients, bool checkForStovesCountersEtc, Recipe.MealTime mealTime, Recipe.MealRepetition repetition, Lot lotToMakeOn, Sim sim, Recipe.MealQuantity quantity, int cost, GameObject objectClickedOn, out bool needIngredients)
        {
            needIngredients = false;
            if (checkIngredients && !FindAllIngredients(sim, recipe))
            {
                needIngredients = true;
                return Recipe.CanMakeFoodTestResult.NeedIngredients;
            }

            return Food.CanMake(recipe, checkIngredients, checkForStovesCountersEtc, mealTime, repetition, lotToMakeOn, sim, quantity, cost, objectClickedOn);
        }

        /// <summary>
        /// Drops every interaction whose text contains "FoodTray_Prepare" from a tray created here;
        /// the list is copied so pairs can be removed while iterating.
        /// </summary>
        void RemoveContinueCookingInteraction(GameObject foodTray)
        {
            foreach (InteractionObjectPair pair in new List<InteractionObjectPair>(foodTray.Interactions))
            {
                if (pair.ToString().Contains("FoodTray_Prepare"))
                {
                    foodTray.Interactions.Remove(pair);
                }
            }
        }

        /// <summary>
        /// Plays the trip to the closest fridge to take out dough or a lasagna pan; NPCs skip the
        /// ingredient use-up, and players go only if UseUpIngredientsFrom succeeds.
        /// </summary>
        bool FindAndGetIngredients(Sim actor, InteractionInstance ii, Recipe recipe)
        {
            List<Ingredient> ingredients = new List<Ingredient>();

            if (actor.IsNPC || recipe.UseUpIngredientsFrom(actor, ref ingredients, Recipe.MealQuantity.AtLeastTwo))
            {
                // With no fridge found nothing is played; every path returns true, so Run goes on
                // to the oven either way.
                Fridge fridge = GlobalFunctions.GetClosestObject<Fridge>(this, false, true, null, null);
                if (fridge != null)
                {
                    fridge.Line.RemoveFromQueue(actor);
                        
                    if (fridge.RouteToOpen(ii, false))
                    {
                        ii.BeginCommodityUpdates();
                        ii.AcquireStateMachine("Fridge");
                        ii.UseAutoParameter(TraitNames.OnlyChild);
                        ii.SetActorAndEnter("x", actor, "Enter - Standing");
                        ii.SetActor("Fridge", fridge);
                        fridge.SetCommonJazzGraphParams(ii.mCurrentStateMachine);

                        // The tray is created out of the world, given its prop, shelved in the
                        // fridge and then animated out into the cook's hands, where
                        // RemoveFoodItems later destroys it.
                        FoodTray foodTray = (FoodTray)GlobalFunctions.CreateObject("FoodTray", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null);

                        if (foodTray != null)
                        {
                            // Recipes whose specific key contains "Lasagna" use the pan prop; all
                            // others use dough.
                            string prop = "WOFridgeDough";
                            if (recipe.SpecificNameKey.Contains("Lasagna"))
                                prop = "WOFridgePan";

                            foodTray.CreateFoodProp(Slots.Hash("Slot_0"), prop);
                            RemoveContinueCookingInteraction(foodTray);
                            ii.mCurrentStateMachine.SetPropActor("FoodTray", foodTray.ObjectId);
                            fridge.PutOnFridgeShelf(foodTray);
                            ii.AnimateSim("Remove - FoodTray");
                            CarrySystem.EnterWhileHolding(actor, foodTray, true);
                        }
                        ii.AnimateSim("Exit - Standing");
                        ii.EndCommodityUpdates(true);

                        fridge.Line.RemoveFromQueue(actor);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Linear search of WOFoodInfos by recipe name; null for any recipe not baked in this oven.
        /// </summary>
        WOFoodInfo GetFoodInfoFromName(string keyName)
        {
            foreach (WOFoodInfo element in WOFoodInfos)
            {
                if (element.mName == keyName)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Event handler for every eaten meal once registered; only Plate targets are handled,
        /// burned food of any recipe gives Nauseous, and further buffs apply only when the recipe
        /// key names a row in WOFoodInfos.
        /// </summary>
        ListenerAction OnDoneEating(Event e)
        {
            Sim sim = e.Actor as Sim;
            if (sim != null)
            {
                Plate servingContainer = e.TargetObject as Plate;

                if (servingContainer != null)
                {
                    bool isBurnt = false;
                    ServingContainer smsc = servingContainer;
                    if (smsc != null && smsc.CookingProcess.FoodState == FoodCookState.Burned)
                    {
                        isBurnt = true;
                        sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromBurntFood);
                    }
                
                    WOFoodInfo wofi = GetFoodInfoFromName(servingContainer.Recipe.Key);
                    if (wofi != null)
                    {
                        // Add special buffs...
                        WOBaseFoodType baseType = wofi.mBaseType;
                        // Pizza family: the unburned, non-vampire eater gets kMammaMia, and an
                        // AmazingCook trait adds AmazingMeal even when burnt.
                        switch (baseType)
                        {
                            case WOBaseFoodType.WOPizza:
                                if (!isBurnt && sim.OccultManager.HasOccultType(OccultTypes.Vampire) == false )
                                {
                                    sim.BuffManager.AddElement(kMammaMia, Origin.None);
                                }
                                if (sim.HasTrait(TraitNames.AmazingCook))
                                {
                                    sim.BuffManager.AddElement(BuffNames.AmazingMeal, Sims3.Gameplay.Skills.Cooking.AmazingMealBuffTuning.kBuffThreshold, Sims3.Gameplay.Skills.Cooking.AmazingMealBuffTuning.kBuffDuration, Origin.FromAmazingMeal);
                                }
                                break;
                        }
                        // Food-specific buffs, applied after the family buffs above; food types
                        // not listed here get nothing more.
                        switch (wofi.mType)
                        {
                            // Garlic bread and the garlic calzone roll for GarlicBreath, and
                            // vampires also get Nauseous and kGarlicAllergy.
                            case WOFoodType.WOBreadGarlic:
                            case WOFoodType.WOCalzoneAlone:
                                if (RandomUtil.RandomChance(kGarlicBreathChance))
                                {
                                    sim.BuffManager.AddElement(BuffNames.GarlicBreath, Origin.FromGarlic);
                                }
                                if (sim.OccultManager.HasOccultType(OccultTypes.Vampire) )
                                {
                                    sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromGarlic);
                                    sim.BuffManager.AddElement(kGarlicAllergy, Origin.FromGarlic);
                                }
                                break;
                            case WOFoodType.WOCalzoneMeat:
                                 // Vegetarians get Nauseous; others, when the food isn't burnt and
                                 // they aren't vampires, get kCalzoneCarnavore if werewolves and a
                                 // roll for kUmmmMeaty.
                                 if (sim.TraitManager.HasElement(TraitNames.Vegetarian))
                                {
                                    sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromMeat);
                                }
                                 else
                                 {
                                     if (!isBurnt && sim.OccultManager.HasOccultType(OccultTypes.Vampire) == false)
                                     {
                                         if (sim.OccultManager.HasOccultType(OccultTypes.Werewolf))
                                         {
                                             sim.BuffManager.AddElement(kCalzoneCarnavore, Origin.None);
                                         }
                                         if (RandomUtil.RandomChance(kUmmMeatyChance))
                                         {
                                             sim.BuffManager.AddElement(kUmmmMeaty, Origin.None);
                                         }
                                     }
                                 }
                                break;
                            // Meat dishes that give vegetarians Nauseous and no other buff.
                            case WOFoodType.WOLasagna:
                            case WOFoodType.WOLasagnaSopresa:
                            case WOFoodType.WOPizzaPepperoni:
                                if (sim.TraitManager.HasElement(TraitNames.Vegetarian))
                                {
                                    sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromMeat);
                                }
                                break;
                        }
                    }
                }
            }
            // Keep leaves the listener registered so later meals are checked too.
            return ListenerAction.Keep;
        }

        /// <summary>
        /// The bake interaction; its Definition builds and tests the per-recipe menu entries and
        /// chooses the WOFoodInfo, and Run drives the whole bake from the fridge to serving.
        /// </summary>
        private sealed class WOBake : Interaction<Sim, WoodFireOven>
        {
            private sealed class Definition : FoodMenuInteractionDefinition<WoodFireOven, WOBake>
            {
                /// <summary>
                /// Set by SpecificTest, read by GetInteractionName and Run; null means no bake food
                /// has been chosen yet.
                /// </summary>
                public WOFoodInfo mWOFoodInfo = null;

                public Definition() { }

                public Definition(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost) : base(menuText, recipe, menuPath, objectClickedOn, destination, quantity, repetition, bWasHaveSomething, cost) { }

                protected override FoodMenuInteractionDefinition<WoodFireOven, WOBake> Create(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost)
                {
                    return new WOBake.Definition(menuText, recipe, menuPath, objectClickedOn, destination, quantity, repetition, bWasHaveSomething, cost);
                }

                /// <summary>
                /// Adds one menu entry per recipe whose specific key contains "WOBake" that passes
                /// the checks, all under a "Serve &lt;meal time&gt;..." submenu.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, WoodFireOven target, List<InteractionObjectPair> results)
                {
                    Recipe.MealTime mealTime = Food.GetCurrentMealTime();
                    string[] menuPath = new string[] { LocalizeString("Serve", new object[0]) + " " + Food.GetMealTimeString(mealTime) + Localization.Ellipsis };

                    foreach( Recipe recipe in Recipe.Recipes)
                    {
                        if( recipe.SpecificNameKey.Contains("WOBake"))
                        {
                            bool needIngredients;
                            Recipe.CanMakeFoodTestResult res = Food.CanMake(recipe, true, false, mealTime, Recipe.MealRepetition.One, target.LotCurrent, actor, Recipe.MealQuantity.AtLeastTwo, recipe.CalculateCost( actor), target);
                            // A wrong meal time is re-tested with the oven's own check; unless
                            // ingredients are missing the entry is treated as makeable, so meal
                            // time alone never hides a bake.
                            if( res == Recipe.CanMakeFoodTestResult.IncorrectMealTimeOfDay)
                            {
                                res = target.CanMakeRecipe(recipe, true, false, mealTime, Recipe.MealRepetition.One, target.LotCurrent, actor, Recipe.MealQuantity.AtLeastTwo, recipe.CalculateCost(actor), target, out needIngredients);
                                if (!needIngredients)
                                    res = Recipe.CanMakeFoodTestResult.MakeNoReason;
                            }
                            if ( res == Recipe.CanMakeFoodTestResult.MakeNoReason)
                            {
                                bool bIsVegetarian = actor.TraitManager.HasElement(TraitNames.Vegetarian);
                                // Vegetarian sims see only recipes marked vegetarian; everyone
                                // else sees all that pass.
                                if (!bIsVegetarian || recipe.IsVegetarian)
                                {
                                    // Entries are to-go, at least two servings, made once; the
                                    // WOFoodInfo is set later by SpecificTest, not here.
                                    WOBake.Definition definition = new WOBake.Definition(recipe.GenericName, recipe, menuPath, target,  Recipe.MealDestination.ToGo, Recipe.MealQuantity.AtLeastTwo, Recipe.MealRepetition.One, false, recipe.CalculateCost(actor));
                                    InteractionObjectPair item = new InteractionObjectPair( definition, iop.Target);
                                    results.Add(item);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Autonomous use picks a makeable food itself; a player choice is checked for its
                /// ChosenRecipe, and both paths store the chosen food in mWOFoodInfo.
                /// </summary>
                protected override bool SpecificTest(Sim actor, WoodFireOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool needIngredients;
                    mWOFoodInfo = null;
                    if (isAutonomous)
                    {
                        // Starts from a random row and walks forward, wrapping to 0, trying at
                        // most Total (14) rows before giving up.
                        int foodIndex = RandomUtil.GetInt((int)WOFoodType.Total - 1);
                        int count = 0;
                        Sims3.Gameplay.Skills.Cooking skill = actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Cooking>(SkillNames.Cooking);
                        while (true)
                        {
                            // Avoid this recipe if we don't have a dessert oven around.
                            if ((foodIndex != (int)WOFoodType.WOPizzaDessert) || target.DessertOvenInRange())
                            {
                                // The dessert pizza row is skipped when DessertOvenInRange finds
                                // nothing; the row index stands for the WOFoodType value.
                                Recipe recipe = null;
                                WOFoodInfo foodInfo = WOFoodInfos[foodIndex];
                                Recipe.NameToRecipeHash.TryGetValue(foodInfo.mName, out recipe);
                                if (recipe != null)
                                {
                                    Recipe.CanMakeFoodTestResult res = target.CanMakeRecipe(recipe, true, false, Food.GetCurrentMealTime(), Recipe.MealRepetition.One, target.LotCurrent, actor, Recipe.MealQuantity.AtLeastTwo, recipe.CalculateCost(actor), target, out needIngredients);
                                    if (res == Recipe.CanMakeFoodTestResult.MakeNoReason)
                                    {
                                        // A recipe with no required level is always allowed;
                                        // otherwise the sim needs the Cooking skill at or above
                                        // that level.
                                        if ((recipe.CookingSkillLevelRequired == 0) || (((skill != null) && skill.SkillLevel >= recipe.CookingSkillLevelRequired)))
                                        {
                                            target.mCurrentRecipe = recipe;
                                            ChosenRecipe = recipe;
                                            mWOFoodInfo = foodInfo;
                                            return true;
                                        }
                                    }
                                }
                            }
                            // Counts tried rows, including skipped ones, so the loop ends after
                            // each row was visited once.
                            count++;
                            if (count >= (int)WOFoodType.Total)
                            {
                                return false;
                            }
                            foodIndex++;
                            if (foodIndex >= (int)WOFoodType.Total)
                            {
                                foodIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // Matches the text after the first colon of the chosen recipe's key with a
                        // row name; e.g. "X:WOBakePizzaCheesy" gives "WOBakePizzaCheesy", and a
                        // key with no colon is compared whole since IndexOf returns -1 and
                        // Substring(0) keeps all of it.
                        target.mCurrentRecipe = ChosenRecipe;
                        mWOFoodInfo = null;
                        foreach( WOFoodInfo wofi in WoodFireOven.WOFoodInfos)
                        {
                            int ind0 = ChosenRecipe.SpecificNameKey.IndexOf(":");
                            string foodString = ChosenRecipe.SpecificNameKey.Substring(ind0 + 1);
                            if ( foodString == wofi.mName)
                            {
                                mWOFoodInfo = wofi;
                                break;
                            }
                        }
                        if (mWOFoodInfo == null)
                            return false;
                        // The dessert pizza is refused when no dessert oven is on the lot.
                        if ((mWOFoodInfo.mType == WOFoodType.WOPizzaDessert) && !target.DessertOvenInRange())
                        {
                            return false;
                        }
                        Recipe.CanMakeFoodTestResult res = target.CanMakeRecipe(ChosenRecipe, true, false, Food.GetCurrentMealTime(), Recipe.MealRepetition.One, target.LotCurrent, actor, Recipe.MealQuantity.AtLeastTwo, ChosenRecipe.CalculateCost(actor), target, out needIngredients);
                        // Missing ingredients refuse the lemon and eggplant lasagna; for other
                        // foods the result is reset to MakeNoReason so the check goes on.
                        if (needIngredients)
                        {
                            if (mWOFoodInfo.mType == WOFoodType.WOLasagnaLemonAndEggplant)
                            {
                                return false;
                            }
                            else if (res == Recipe.CanMakeFoodTestResult.IncorrectMealTimeOfDay)
                            {
                                return false;
                            }
                            res = Recipe.CanMakeFoodTestResult.MakeNoReason;
                        }
                        Sims3.Gameplay.Skills.Cooking skill = actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Cooking>(SkillNames.Cooking);
                        // When the skill is too low, the greyed tooltip shows the required level
                        // on a new line after the localized text.
                        if (ChosenRecipe.CookingSkillLevelRequired != 0)
                        {
                            if ((skill == null) || (skill.SkillLevel < ChosenRecipe.CookingSkillLevelRequired))
                            {
                                greyedOutTooltipCallback = delegate {
                                    string text = LocalizeString("RequiredCookingSkill", new object[0]) + "\n" + ChosenRecipe.CookingSkillLevelRequired;
                                    return text;
                                };
                                return false;
                            }
                        }
                        // CheckForMotiveFailure also adds an exit reason to the sim here, not just
                        // a yes or no.
                        if (target.CheckForMotiveFailure(actor))
                        {
                            greyedOutTooltipCallback = delegate {
                                return Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", new object[] { actor });
                            };
                            return false;
                        }
                        // Meal time is ignored for the final check, as in AddInteractions.
                        if (res == Recipe.CanMakeFoodTestResult.IncorrectMealTimeOfDay)
                        {
                            res = Recipe.CanMakeFoodTestResult.MakeNoReason;
                        }
                        return Food.PrepareTestResultCheckAndGrayedOutPieMenuSet(actor, ChosenRecipe, res, ref greyedOutTooltipCallback);
                    }
                }
            }

            /// <summary>
            /// Copied from the definition's ChosenRecipe when Run starts.
            /// </summary>
            Recipe mBakeRecipe;
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Shows "Bake" plus the localized recipe name once mWOFoodInfo is set; before that
            /// only "Bake".
            /// </summary>
            public override string GetInteractionName()
            {
                string name =  WoodFireOven.LocalizeString("Bake", new object[0]);
                Definition asdf = InteractionDefinition as Definition;
                if( asdf.mWOFoodInfo != null)
                {
                    name = name + " " + Localization.LocalizeString("Gameplay/Excel/RecipeMasterList/Data:" + asdf.mWOFoodInfo.mName, new object[0]);
                }
                return name;
            }

            /// <summary>
            /// Maps a food family to its state machine bake state; a pizza fail roll instead
            /// returns "failPizza" and sets the oven's mFailedToCook, which stops Run from entering
            /// the cook loop.
            /// </summary>
            string GetBakeAnimName(WOBaseFoodType baseType)
            {
                switch( baseType)
                {
                    case WOBaseFoodType.WOBread:
                        return "BakeBread";
                    case WOBaseFoodType.WOCalzone:
                        return "BakeCalzone";
                    case WOBaseFoodType.WOLasagna:
                        return "BakeLasagna";
                    case WOBaseFoodType.WOPizza:
                        if( RandomUtil.RandomChance(kPizzaFailChance))
                        {
                            Target.mFailedToCook = true;
                            return "failPizza";
                        }

                        return "BakePizza";
                }
                return "";
            }

            /// <summary>
            /// Gives kFreshlyBaked to every non-vampire sim on the cook's lot, the cook included;
            /// the food info is not used to choose.
            /// </summary>
            void AddCookingBuffs(WOFoodInfo wofi)
            {
                List<Sim> actorList = base.Actor.LotCurrent.GetAllActors();
                foreach (Sim actor in actorList)
                {
                    if (actor.OccultManager.HasOccultType(OccultTypes.Vampire) == false )
                    {
                        actor.BuffManager.AddElement(kFreshlyBaked, Origin.None);
                    }
                }
            }

            /// <summary>
            /// The family end animation plays only for a finished bake, marked by the
            /// VeryUncomfortableMotive exit reason with no cook failure; "Exit" is always played
            /// last to leave the state machine.
            /// </summary>
            void PlayEndAnims(WOFoodInfo wofi)
            {
                if (Target.mFailedToCook == false && base.Actor.ExitReason == ExitReason.VeryUncomfortableMotive)
                {
                    WOBaseFoodType baseType = wofi.mBaseType;
                    switch (baseType)
                    {
                        case WOBaseFoodType.WOBread:
                            AnimateSim("CookEndBread");
                            break;
                        case WOBaseFoodType.WOCalzone:
                        case WOBaseFoodType.WOPizza:
                            AnimateSim("CookEndPizzaCalzone");
                            break;
                        case WOBaseFoodType.WOLasagna:
                            AnimateSim("CookEndLasagna");
                            break;
                    }
                }
                AnimateSim("Exit");
            }

            /// <summary>
            /// Runs one bake and returns true only when a meal reached the cook's hand; each
            /// failure step calls StandardExit first so the interaction ends cleanly.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();

                // Cleared at the start because later steps read ExitReason to tell a finished bake
                // from an interrupted one.
                Actor.ClearExitReasons();

                Definition myDefinition = InteractionDefinition as Definition;
                mBakeRecipe = myDefinition.ChosenRecipe;

                // The fridge trip comes before the food info check so the dough or pan is fetched
                // even for a food whose row was never chosen.
                if (!Target.FindAndGetIngredients(Actor, this, mBakeRecipe))
                {
                    StandardExit();
                    return false;
                }

                if( myDefinition.mWOFoodInfo == null)
                {
                    StandardExit();
                    return false;
                }
                WOFoodInfo wofi = myDefinition.mWOFoodInfo;

                // Routing or an exit reason raised during it ends the bake before the state
                // machine is entered.
                if (!Actor.RouteToSlot(Target, kDoughOwnershipSlot))
                {
                    StandardExit();
                    return false;
                }
                if (Actor.ExitReason != ExitReason.None)
                {
                    StandardExit();
                    return false;
                }

                Target.mFailedToCook = false;

                BeginCommodityUpdates();
                // Actor "x" and the object name "WoodFireOvenClassic" must match the actor names
                // the "woodfiredoven_store" state machine expects.
                EnterStateMachine(WoodFireOven.kStateMachineName, "Enter", "x", WoodFireOven.kObjectName);
                if (Actor.CarryStateMachine != null)
                {
                    Target.RemoveFoodItems(Actor);
                }

                // A throwaway tray created out of the world is bound as the "FoodTray" prop for
                // the bake animation and destroyed right after it.
                ObjectGuid objectGuid = GlobalFunctions.CreateProp("FoodTray", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                mCurrentStateMachine.SetPropActor("FoodTray", objectGuid);
                GameObject foodTray = GameObject.GetObject(objectGuid);
                if (foodTray != null)
                {
                    Target.RemoveContinueCookingInteraction( foodTray);
                }

                // GetBakeAnimName may set mFailedToCook here for pizzas, which the cook loop check
                // below reads.
                mCurrentStateMachine.RequestState(true, "x", GetBakeAnimName(wofi.mBaseType));

                if ( foodTray != null)
                {
                    foodTray.UnParent();
                    foodTray.Destroy();
                }

                // An exit reason raised during the bake animation ends the bake through EarlyExit,
                // with no meal.
                if (Actor.ExitReason != ExitReason.None)
                {
                    EarlyExit(wofi);
                    return false;
                }

                Target.mCurrentRecipe = mBakeRecipe;
                // The burn roll must come before the food is made so both the "burn" parameter and
                // the quality use the same result.
                Target.CheckBurn(mCurrentStateMachine);
                // A plate made only for the animation: its food prop becomes "CookedFood", which
                // SetBurned can blacken, and the plate becomes "PlateServing"; the served meal is
                // a separate object made later by GetRecipeFood.
                IFoodContainer bagle = Target.mCurrentRecipe.CreateFinishedFood(Recipe.MealQuantity.AtLeastTwo, Target.GetFoodQuality(Actor));
                if (bagle != null)
                {
                    ServingContainer plate = bagle as ServingContainer;
                    FoodProp cookedFoodProp = plate.GetContainedFood();
                    if (cookedFoodProp != null)
                    {
                        SetActor("CookedFood", cookedFoodProp);
                        Target.mCookedFood = cookedFoodProp;
                    }
                    SetActor("PlateServing", plate);
                }

                // A failed pizza skips the loop; ExitReason then stays None, which the check below
                // treats as early exit.
                if (!Target.mFailedToCook)
                {
                    AnimateSim("CookLoop");
                    DoLoop(ExitReason.Default, new InsideLoopFunction(BakeLoopDelegate), mCurrentStateMachine);
                    AddCookingBuffs(wofi);
                }

                // Only BakeLoopDelegate adds VeryUncomfortableMotive, so any other reason, such as
                // a distressed motive or None after a failed pizza, ends here without a meal.
                if (Actor.ExitReason != ExitReason.VeryUncomfortableMotive)
                {
                    EarlyExit(wofi);
                    return false;
                }

                PlayEndAnims(wofi);

                // Get the recipe food and set it into our parent hand.
                if (Target.GetRecipeFood(Actor, myDefinition.mWOFoodInfo))
                {
                    // Every other sim on the lot is called to the meal, pushed as a continuation
                    // after this interaction.
                    List<Sim> otherActors = Actor.LotCurrent.GetAllActors();
                    otherActors.Remove(Actor);

                    ServingContainerGroup.CallToMeal.Definition definition = new ServingContainerGroup.CallToMeal.Definition(otherActors, string.Empty, new string[0]);
                    InteractionInstance interaction = definition.CreateInstance(Target.mFoodContainer, Actor, new InteractionPriority(InteractionPriorityLevel.HighPriorityAutonomous), false, true);
                    Actor.InteractionQueue.PushAsContinuation(this, interaction, false, true);

                    // The done-eating listener is added only by the first bake that serves food on
                    // this oven.
                    if (Target.mDoneEatingEventListener == null)
                    {
                        Target.mDoneEatingEventListener = EventTracker.AddListener(EventTypeId.kAteMeal, new ProcessEventDelegate(Target.OnDoneEating), null, null);
                    }
                    EndCommodityUpdates(true);
                    StandardExit();

                    ServingContainer sc = Target.mFoodContainer as ServingContainer;
                    if (sc != null)
                    {
                        sc.StartSmokeSteamVFX();
                        sc.AddToUseList(Actor);
                    }

                    // A burned meal also queues clean-up of the container after the call to the
                    // meal.
                    if (Target.mFoodBurned)
                    {
                        Actor.InteractionQueue.PushAsContinuation(ServingContainer.ServingContainer_CleanUp.Singleton, Target.mFoodContainer, false);
                    }
                }
                else
                {
                    // No recipe found or no food made: the bake counts as failed and returns
                    // false.
                    Target.mFailedToCook = true;

                    EndCommodityUpdates(true);
                    StandardExit();
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Destroys every object still held in the oven's containment slots and resets its
            /// parenting, so props left from the animation do not stay attached after the
            /// interaction ends.
            /// </summary>
            public override void Cleanup()
            {
                foreach( IGameObject gameObject in Target.GetContainedObjectList<IGameObject>(Target.GetContainmentSlots()))
                {
                    gameObject.Destroy();
                }

                Target.ResetParentingHierarchy(true);
            }

            /// <summary>
            /// Common ending for an interrupted bake: play the end animation and exit, then mark
            /// the cook failed.
            /// </summary>
            void EarlyExit(WOFoodInfo wofi)
            {
                PlayEndAnims(wofi);
                EndCommodityUpdates(true);
                StandardExit();
                Target.mFailedToCook = true;
            }

            /// <summary>
            /// Called on each loop tick; passing kBakingTime flags the bake done through
            /// VeryUncomfortableMotive and applies any flagged burn, e.g. a lifetime of 15.2 with
            /// the default 15 finishes it.
            /// </summary>
            void BakeLoopDelegate(StateMachineClient smc, LoopData loopData)
            {
                if( loopData.mLifeTime > kBakingTime)
                {
                    Actor.AddExitReason(ExitReason.VeryUncomfortableMotive);
                    Target.SetBurned();
                }

                // A distressed motive adds DistressMotiveAtMax, which Run later treats as an early
                // exit; the return value is not needed here.
                Target.CheckForMotiveFailure(Actor);
            }
        }

        /// <summary>
        /// Carryable dough prop that implements ICarryDestroyOnPutDown; its only interaction is a
        /// proxy whose test always fails, and it always reports itself in use.
        /// </summary>
        [RuntimeExport]
        public class WODough : GameObject, ICarryable, ICarryDestroyOnPutDown, ICarryableHasProductVersion
        {
            public const string kPackageName = "accessoryWODough";
            /// <summary>
            /// Uses the CLR "Outer+Inner" form for a nested type's full name.
            /// </summary>
            public const string kScriptClass = "Sims3.Store.Objects.WoodFireOven+WODough";
            private static readonly string sLocalizationKey = "Store/Objects/WODough";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }

            /// <summary>
            /// Added in OnStartup so the object has an interaction; Test returns false so it never
            /// shows, and Run throws if reached anyway.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, WODough>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, WODough, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, WODough target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, WODough Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }

            public WODough()
            {
            }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            /// <summary>
            /// The name component is added but disabled so the dough shows no name.
            /// </summary>
            public override void OnStartup()
            {
                AddComponent<NameComponent>();
                NameComponent.Enabled = false;
                AddInteraction(InteractionProxy.Singleton);
            }

            public override bool InUse
            {
                get { return true; }
            }

            /// <summary>
            /// Dispose and DoReset both hide the dough and destroy it before the base call, so it
            /// disappears instead of staying in the world.
            /// </summary>
            public override void Dispose()
            {
                SetOpacity(0f, 0f);
                this.Destroy();
                base.Dispose();
            }

            public override void Destroy()
            {
                SetOpacity(0f, 0f);
                base.Destroy();
            }

            protected override void DoReset(ResetInformation resetInformation)
            {
                SetOpacity(0f, 0f);
                this.Destroy();
                base.DoReset(resetInformation);
            }

            public float CarryRouteToObjectRadius
            {
                get { return 0.45f; }
            }

            public string CarryModelName
            {
                // Model Name of the carried object.
                get { return "WODough"; }
            }

            public Sims3.SimIFace.ProductVersion CarryProductVersion
            {
                get { return ProductVersion.Undetermined; }
            }
        }

        /// <summary>
        /// Carryable food object with a plate model and a 1-unit carry route radius; like the dough
        /// it always reports itself in use, and OnStartup adds no interaction.
        /// </summary>
        [RuntimeExport]
        public class WOFood : GameObject, ICarryable, ICarryableHasProductVersion
        {
            public const string kPackageName = "WOFood";
            public const string kScriptClass = "Sims3.Store.Objects.WoodFireOven+WOFood";
            private static readonly string sLocalizationKey = "Store/Objects/WOFood";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }

            private sealed class InteractionProxy : Interaction<Sim, WOFood>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, WOFood, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, WOFood target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, WOFood Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }

            public WOFood()
            {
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
                get { return true; }
            }

            /// <summary>
            /// Distance used when routing to carry this object, larger than the dough's 0.45.
            /// </summary>
            public float CarryRouteToObjectRadius
            {
                get { return 1f; }
            }

            public string CarryModelName
            {
                // Model Name of the carried object.
                get { return "plateDinner"; }
            }
 
            public Sims3.SimIFace.ProductVersion CarryProductVersion
            {
                get { return ProductVersion.BaseGame; }
            }
        }
    }
}
