/*
 * Runs a placeable grill where a sim cooks dishes from a fixed static table, practises two show
 * tricks, cleans the grill and switches a trough look on or off. OnStartup loads the store recipe
 * data once, fills the shared dish table and registers the interactions. TGCook drives cooking: it
 * makes a tray, visits the nearest fridge, routes to the grill, swaps the sim into a chef outfit,
 * runs a timed chop loop, may add a random trick, then runs a timed cook loop. An animation event
 * then puts a finished family meal in the sim's hands, with quality set by skill, dirt, burn and
 * trick outcome. Grill fields such as mCookingSim, the burn flags, mFoodContainer and the
 * backed-up outfit carry state between these steps. InteractionCleanup and DoReset clear that
 * state, and each completed cook dirties the grill for the cleanable component.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Store.Objects
{
    [Sims3.SimIFace.RuntimeExportAttribute]
    public class TeppanyakiGrill : GameObject
    {
        /// <summary>
        /// Drops the first namespace segment, turns the remaining dots into slashes and appends the
        /// class name, so namespace Sims3.Store.Objects with class TeppanyakiGrill gives the key
        /// "Store/Objects/TeppanyakiGrill".
        /// </summary>
        private static readonly string sLocalizationKey = (typeof(TeppanyakiGrill).Namespace.Substring("Sims3.".Length).Replace('.', '/')) + "/" + typeof(TeppanyakiGrill).Name;

        /// <summary>
        /// Joins the class key, a colon and the entry name, so "Serve" is looked up as
        /// "Store/Objects/TeppanyakiGrill:Serve", with the parameters passed through for
        /// substitution.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }


        const string kObjectName = "TeppanyakiGrillClassic";
        /// <summary>
        /// Animation state machine entered by TGCook and by both practice tricks, each time with
        /// the grill bound as the "Grill" actor and the sim as "x".
        /// </summary>
        const string kStateMachineName = "teppanyakigrill_store";
        /// <summary>
        /// Animation parameter that CheckBurn sets to Yes or No before cooking, so the animation
        /// can match the burn roll.
        /// </summary>
        const string kBurnFoodParamName = "burn";
        /// <summary>
        /// Script event ids raised by the grill animation: TGCook's OnAnimationEvent maps 101, 102
        /// and 103 to the geometry states stage1, stage2 and stage3, and maps 200 to handing the
        /// finished meal to the sim.
        /// </summary>
        const uint kStageChangeEventId1 = 101;
        const uint kStageChangeEventId2 = 102;
        const uint kStageChangeEventId3 = 103;
        /// <summary>
        /// Onion trick events: 222 switches the onion prop's geometry, and 666 singes the cooking
        /// sim. DoOnionVolcano registers both as one-shot handlers before its start animation.
        /// </summary>
        const uint kOnionStateChangeEventId = 222;
        const uint kGetFoodToCarryEventId = 200;
        const uint kSingeTheSimEventId = 666;

        /// <summary>
        /// mFoodWillBurn is the burn roll that CheckBurn makes before cooking. mFoodBurned only
        /// turns true when the cook loop reaches its time limit and SetBurned runs with that roll
        /// set.
        /// </summary>
        private bool mFoodWillBurn = false;
        private bool mFoodBurned = false;

        /// <summary>
        /// Finished meal created by GetRecipeFood and held in the sim's right hand. TGCook later
        /// starts the call-to-meal interaction, the steam effect and the burnt clean-up on it.
        /// </summary>
        IFoodContainer mFoodContainer = null;
        /// <summary>
        /// Recipe being cooked, set by SpecificTest and set again in Run just before the burn roll.
        /// </summary>
        Recipe mCurrentRecipe = null;
        /// <summary>
        /// Food prop of a temporary container, made only so SetBurned has something to mark Burnt
        /// during the cook loop. Run destroys that container afterwards and clears this field.
        /// </summary>
        FoodProp mCookedFood = null;
        /// <summary>
        /// Cleared when a cook starts. Set by EarlyExit and by Run when no meal was produced.
        /// </summary>
        bool mFailedToCook = false;
        /// <summary>
        /// Last geometry name requested, kept without the trough prefix so ToggleTrough can reapply
        /// it with or without "trough".
        /// </summary>
        string mCurrentGeoName = "default";
        /// <summary>
        /// Replaced by every GetIngredients call, so it holds only the matches from the latest
        /// search pass, whichever inventory that pass used.
        /// </summary>
        List<Ingredient> mFridgeIngredients = null;
        /// <summary>
        /// Time limit read by both TGCook loop delegates. Run sets it to kChoppingTime before the
        /// chop loop and to kCookingTime right after, so one field serves both loops.
        /// </summary>
        float mCookingTime = 0;

        /// <summary>
        /// Outfit and category worn before ChangeSimToChefOutfit. A non-null backup blocks a second
        /// switch and is what ChangeSimToPreviousOutfit restores.
        /// </summary>
        SimOutfit mBackupSO = null;
        OutfitCategories mBackupOC = (OutfitCategories)0;

        /// <summary>
        /// Set by GetRecipeFood. Run checks it after the exit animation to decide whether a meal
        /// was served or the cook counts as failed.
        /// </summary>
        bool mGotRecipeFood = false;
        /// <summary>
        /// Reset at the start of each TGCook run. It is set when the random trick during that cook
        /// fails, and GetFoodQuality then lowers the cook's skill by one level.
        /// </summary>
        bool mTrickFailed = false;

        /// <summary>
        /// Onion prop used during the onion trick. It is kept in a field so the animation event
        /// handler can change its geometry and DoReset can destroy it if a reset interrupts the
        /// trick.
        /// </summary>
        public FoodProp mOnionProp = null;

        /// <summary>
        /// Percent chance passed to RandomChance. At 10, about one cook in ten is flagged to burn.
        /// </summary>
        [TunableComment("Burn food chance (0-100)")]
        [Tunable]
        private static float kBurnFoodChance = 10f;

        /// <summary>
        /// Limit on the chop loop's lifetime. ChopLoopDelegate adds Finished once
        /// loopData.mLifeTime exceeds it.
        /// </summary>
        [TunableComment("Chopping time")]
        [Tunable]
        private static float kChoppingTime = 4f;

        /// <summary>
        /// Limit on the cook loop's lifetime. When CookLoopDelegate passes it, it adds Finished and
        /// applies any pending burn.
        /// </summary>
        [TunableComment("Cooking time")]
        [Tunable]
        private static float kCookingTime = 4f;

        /// <summary>
        /// Limit on the egg juggling loop's lifetime, checked in EggLoopDelegate.
        /// </summary>
        [TunableComment("Juggle Egg time")]
        [Tunable]
        private static float kJuggleEggTime = 6f;

        /// <summary>
        /// Multiplied by the cooking skill after it is clamped to 1 to 10, then used as a percent
        /// chance, so success ranges from 10 percent at skill 1 to 100 percent at skill 10. Skill 4
        /// gives 40.
        /// </summary>
        [TunableComment("Juggle Egg Success Multiplier - this is multiplied by cooking skill to determine success")]
        [Tunable]
        private static float kJuggleEggSuccessMultiplier = 10f;

        /// <summary>
        /// Works like the egg multiplier: skill 6 gives a 60 percent chance. DoOnionVolcano skips
        /// the roll for pregnant cooking sims, so their trick always succeeds.
        /// </summary>
        [TunableComment("Onion Volcano Success Multiplier - this is multiplied by cooking skill to determine success")]
        [Tunable]
        private static float kOnionVolcanoSuccessMultiplier = 10f;

        /// <summary>
        /// Percent chance that a TGCook run includes a trick. Onion and egg then split 50/50, so at
        /// 25 each trick appears in about 12.5 percent of cooks.
        /// </summary>
        [TunableComment("Random Chance of Performing Trick while cooking")]
        [Tunable]
        private static float kPerformTrickWhileCookingChance = 25f;

        /// <summary>
        /// The values follow the order of TGFoodInfos, so a value also works as an index into that
        /// table. Total counts the dishes and bounds the random start index in the autonomous
        /// SpecificTest.
        /// </summary>
        public enum TGFoodType
        {
            TGSalmon = 0,
            TGChickenFriedRice,
            TGVegetableMedly,
            TGPepperSteak,
            TGLobster,
            TGFiletMignon,
            TGJumboShrimp,
            TGTrio,
            Total
        }

        /// <summary>
        /// Links a dish kind to its recipe key name. The key name is used to find the Recipe in
        /// NameToRecipeHash and to localize the menu text. mMaterialName is "Default" for every
        /// entry added in OnStartup.
        /// </summary>
        public class TGFoodInfo
        {
            public TGFoodInfo(TGFoodType type, string name, string materialName)
            {
                mType = type;
                mName = name;
                mMaterialName = materialName;
            }

            public TGFoodType mType;
            public string mName;
            public string mMaterialName;
        }

        /// <summary>
        /// Static and shared by every grill. It is filled by the first grill whose OnStartup finds
        /// it empty, in the same order as TGFoodType.
        /// </summary>
        public static List<TGFoodInfo> TGFoodInfos = new List<TGFoodInfo>();

        /// <summary>
        /// Registered by TGCook after its first served meal, only while this field is still null.
        /// Its handler keeps the listener and has no other effect.
        /// </summary>
        public Sims3.Gameplay.EventSystem.EventListener mDoneEatingEventListener = null;

        /// <summary>
        /// One tuning object shared by the cleanable component of every grill.
        /// </summary>
        private static CleanableComponent.Tuning kCleanableTuning = new CleanableComponent.Tuning();

        /// <summary>
        /// When true, SetGrillGeometryState puts "trough" in front of every geometry name it
        /// applies.
        /// </summary>
        bool mTroughOn = false;
        /// <summary>
        /// Effect handles are created on first start and disposed and nulled on stop, so null means
        /// the effect is not running.
        /// </summary>
        VisualEffect mSteamVFXHandle;
        VisualEffect mStinkVFXHandle;

        /// <summary>
        /// Sim cooking or practising a trick at this grill. InteractionCleanup acts only for this
        /// sim, and OnStartup treats a non-null value as a cook left unfinished in a saved game.
        /// </summary>
        Sim mCookingSim = null;
        /// <summary>
        /// Copy of the cooking sim held during egg juggling. If mCookingSim is cleared mid-loop,
        /// EggLoopDelegate can still end the juggler's loop, and DoEggTrick restores mCookingSim
        /// from it.
        /// </summary>
        Sim mJuggler = null;

        public virtual CleanableComponent.Tuning CleanableTuning
        {
            get
            {
                return kCleanableTuning;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Set at startup when a cook was unfinished at save time. It makes InteractionCleanup
        /// return early and makes the next DoReset clear food trays from the lot.
        /// </summary>
        bool mCleanupAfterLoad = false;

        /// <summary>
        /// Runs for newly placed and loaded grills alike, so each step below is either per instance
        /// or guarded to happen once.
        /// </summary>
        public override void OnStartup()
        {
            if (mCookingSim != null)
            {
                mCleanupAfterLoad = true;
            }

            // The store recipe data is loaded only if the salmon dish is not yet known, so a
            // second grill does not load it again. Any exception from the load is swallowed, and
            // the grill then starts without those recipes.
            XmlDbData xmlDbData = XmlDbData.ReadData("RecipeMasterList_store");
            if (xmlDbData != null)
            {
                Recipe r;
                if (Recipe.NameToRecipeHash.TryGetValue("TGCookTeppanyakiSalmon", out r) == false)
                {
                    try
                    {
                        Recipe.LoadRecipeData(xmlDbData,true);
                    }
                    catch (System.Exception)
                    { }
                }
            }

            // Each grill gets its own cleanable component. SetDirty, CleanUpGrill and the
            // Cleanable checks in GetFoodQuality all rely on it.
            AddComponent<TGCleanable>(CleanableTuning);

            // The list is static, so only the first grill to start fills it. Later grills reuse
            // the same eight entries.
            if (TGFoodInfos.Count == 0)
            {
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGSalmon, "TGCookTeppanyakiSalmon", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGChickenFriedRice, "TGCookTeppanyakiChickenFriedRice", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGVegetableMedly, "TGCookTeppanyakiVegetableMedly", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGPepperSteak, "TGCookTeppanyakiPepperSteak", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGLobster, "TGCookTeppanyakiLobster", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGFiletMignon, "TGCookTeppanyakiFiletMignon", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGJumboShrimp, "TGCookTeppanyakiJumboShrimp", "Default"));
                TGFoodInfos.Add(new TGFoodInfo(TGFoodType.TGTrio, "TGCookTeppanyakiTrio", "Default"));
            }

            // TGCook is the real cooking interaction. The two tricks here are practice versions;
            // TGCook can also run either trick as part of a cook.
            AddInteraction(TGCook.Singleton);
            AddInteraction(JuggleEggTrick.Singleton);
            AddInteraction(OnionVolcano.Singleton);
            AddInteraction(CleanUpGrill.Singleton);
            AddInteraction(ToggleTrough.Singleton);
        }

        /// <summary>
        /// Destroys every FoodTray on the grill's lot, not only trays this grill created.
        /// </summary>
        private void ClearAllTrays()
        {
            FoodTray[] trays = LotCurrent.GetObjects<FoodTray>();
            foreach (FoodTray tray in trays)
            {
                tray.Destroy();
            }
        }

        /// <summary>
        /// Clears everything the grill holds in its slots, resets the geometry, stops steam and
        /// destroys any onion prop. If a cook was registered, it also returns that sim to an
        /// Everyday outfit and resets its props and animation.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            IGameObject[] childObjList = GetContainedObjectList<IGameObject>(GetContainmentSlots());
            foreach (IGameObject childObj in childObjList)
            {
                childObj.Destroy();
            }

            SetGrillGeometryState("default");
            ResetParentingHierarchy(true);

            StopSteamVFX();

            if (mOnionProp != null)
            {
                mOnionProp.Destroy();
                mOnionProp = null;
            }

            // Only a reset after loading an unfinished cook clears trays. The flag is then dropped
            // so later resets leave trays alone.
            if (mCleanupAfterLoad == true)
            {
                ClearAllTrays();
                mCleanupAfterLoad = false;
            }

            if (mCookingSim != null)
            {
                // Switches straight to Everyday rather than the backed-up outfit, and drops the
                // backup so a later ChangeSimToChefOutfit can store a new one.
                if (mBackupSO != null)
                {
                    mCookingSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Unspecified, OutfitCategories.Everyday);
                    mBackupSO = null;
                }

                mCookingSim.ResetParentingHierarchy(true);
                mCookingSim.ResetAllAnimation();
                mCookingSim = null;
            }
        }

        /// <summary>
        /// True only while a sim using the grill is running TGCook. Practising a trick does not
        /// count, so CleanUpGrill and ToggleTrough are blocked only during a real cook.
        /// </summary>
        public override bool InUse
        {
            get
            {
                foreach (Sim a in base.ActorsUsingMe)
                {
                    if ((a != null) && ((a.InteractionQueue.GetCurrentInteraction() is TGCook)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A null name reapplies the last one. With the trough on, "default" becomes "trough" and
        /// "stage2" becomes "troughstage2"; with it off, names are applied unchanged. The plain
        /// name is always what gets stored.
        /// </summary>
        private void SetGrillGeometryState(string geoName)
        {
            if (geoName == null)
            {
                geoName = mCurrentGeoName;
            }

            string geoToUse = geoName;

            if (mTroughOn == true)
            {
                geoToUse = "trough";
                if (geoName != "default")
                {
                    geoToUse += geoName;
                }
            }

            SetGeometryState(geoToUse);
            mCurrentGeoName = geoName;
        }

        /// <summary>
        /// Passing true adds dirt and, once the component reports the grill needs cleaning,
        /// switches to the Dirty material and starts the stink effect. Passing false restores the
        /// Default material and stops the stink.
        /// </summary>
        private void SetDirty(bool dirty, Sim actor)
        {
            if (dirty == true)
            {
                // DirtyInc is guarded by IsCleanable, but the NeedsToBeCleaned check below reads
                // Cleanable either way.
                if (IsCleanable == true)
                {
                    Cleanable.DirtyInc(actor);
                }

                if (Cleanable.NeedsToBeCleaned == true)
                {
                    SetMaterial("Dirty");

                    StartStinkVFX();
                }
            }
            else 
            {
                SetMaterial("Default");
            
                StopStinkVFX();
            }
        }

        /// <summary>
        /// Destroys every child attached to the sim's slot except the one object Slots reports as
        /// contained there. This removes leftover props while leaving the slot's main object in
        /// place.
        /// </summary>
        private void RemoveItemsFromSlot(Sim actor, Slot slot)
        {
            ObjectGuid containedObject = Slots.GetContainedObject(actor.ObjectId, (uint)slot);
            foreach (ObjectGuid child in Slots.GetChildren(actor.ObjectId, slot))
            {
                if (child != containedObject)
                {
                    GameObject gameObject = GameObject.GetObject(child);
                    if (gameObject != null)
                    {
                        gameObject.UnParent();
                        gameObject.Destroy();
                    }
                }
            }
        }

        private void RemoveItemsFromHands(Sim actor)
        {
            RemoveItemsFromSlot(actor, Sim.ContainmentSlots.RightHand);
            RemoveItemsFromSlot(actor, Sim.ContainmentSlots.LeftHand);
        }

        /// <summary>
        /// If the right hand holds a FoodTray, only its Slot_0 food prop and the tray itself are
        /// destroyed. Otherwise every extra child in both hands is cleared. A null actor does
        /// nothing.
        /// </summary>
        private void RemoveFoodItems(Sim actor)
        {
            if (actor == null)
            {
                return;
            }

            FoodTray tray = actor.GetObjectInRightHand() as FoodTray;

            // Carry is exited before anything is unparented, so the carry state no longer holds
            // the tray when it is destroyed.
            if (actor.CarryStateMachine != null)
            {
                CarrySystem.ExitCarry(actor);
            }

            if (tray == null)
            {
                RemoveItemsFromHands(actor);
                return;
            }
            else
            {
                FoodProp prop = tray.GetContainedObject(Slots.Hash("Slot_0")) as FoodProp;
                if (prop != null)
                {
                    prop.UnParent();
                    prop.Destroy();
                }

                tray.UnParent();
                tray.Destroy();
            }
        }

        /// <summary>
        /// Creates the handle on first use. If the effect is already running the call does nothing,
        /// so repeated starts do not restart it. The effect is attached to the grill's
        /// RoutingSlot_3.
        /// </summary>
        public void StartSteamVFX()
        {
            if (mSteamVFXHandle == null)
            {
                mSteamVFXHandle = VisualEffect.Create("store_teppanyaki_steam");
            }
            else
            {
                if (mSteamVFXHandle.HasEffectStarted())
                {
                    return;
                }
            }

            if (mSteamVFXHandle != null)
            {
                mSteamVFXHandle.ParentTo(this, Slot.RoutingSlot_3);
                mSteamVFXHandle.Start();
            }
        }

        /// <summary>
        /// Disposing and nulling the handle means the next StartSteamVFX creates a new effect
        /// instead of restarting this one.
        /// </summary>
        public void StopSteamVFX()
        {
            if (mSteamVFXHandle != null)
            {
                mSteamVFXHandle.Stop();
                mSteamVFXHandle.Dispose();
                mSteamVFXHandle = null;
            }
        }

        /// <summary>
        /// Same lazy pattern as the steam effect, on the same slot. SetDirty calls it once the
        /// grill needs cleaning.
        /// </summary>
        public void StartStinkVFX()
        {
            if (mStinkVFXHandle == null)
            {
                mStinkVFXHandle = VisualEffect.Create("store_teppanyaki_dirty");
            }
            else
            {
                if (mStinkVFXHandle.HasEffectStarted())
                {
                    return;
                }
            }

            if (mStinkVFXHandle != null)
            {
                mStinkVFXHandle.ParentTo(this, Slot.RoutingSlot_3);
                mStinkVFXHandle.Start();
            }
        }

        public void StopStinkVFX()
        {
            if (mStinkVFXHandle != null)
            {
                mStinkVFXHandle.Stop();
                mStinkVFXHandle.Dispose();
                mStinkVFXHandle = null;
            }
        }

        /// <summary>
        /// Clears the previous outcome, rolls the burn chance and tells the animation through the
        /// burn parameter. The food only counts as burnt later, when SetBurned runs at the end of
        /// the cook loop.
        /// </summary>
        private void CheckBurn(StateMachineClient stateMachine)
        {
            mFoodBurned = false;
            YesOrNo b = YesOrNo.No;
            mFoodWillBurn = RandomUtil.RandomChance(kBurnFoodChance);
            if (mFoodWillBurn == true)
            {
                b = Sims3.SimIFace.Enums.YesOrNo.Yes;
            }
            stateMachine.SetParameter(kBurnFoodParamName, b);
        }

        /// <summary>
        /// Called by CookLoopDelegate when cooking reaches its time limit. It marks the burn and
        /// paints the temporary cooked prop Burnt only if CheckBurn's roll came up yes.
        /// </summary>
        private void SetBurned()
        {
            if (mFoodWillBurn)
            {
                mFoodBurned = true;

                if (mCookedFood != null)
                {
                    World.ObjectSetMaterial(mCookedFood.ObjectId, "Burnt");
                }
            }
        }

        /// <summary>
        /// Either burn flag forces Bad. Because mFoodWillBurn is checked, a meal rolled to burn is
        /// already Bad before the cook loop actually burns it.
        /// </summary>
        private Quality GetFoodQuality(Sim actor)
        {
            if (mFoodBurned || mFoodWillBurn)
            {
                return Quality.Bad;
            }

            Quality quality;
            // Cooking skill less the dirt level divided by 10 and truncated. A failed trick costs
            // one skill level but never takes it below 1. Example: dirt 25 takes 2, from skill 5
            // gives offset 3, which maps to quality 9.
            int offset = -(int)(Cleanable.DirtyLevel / 10.0f);

            // Uses the raw skill level here, not the 1 to 10 clamp of GetCookingSkill, so the
            // default branch can receive values beyond the listed cases.
            int cooking = actor.SkillManager.GetSkillLevel(SkillNames.Cooking);
            if (mTrickFailed == true)
            {
                if (cooking > 1)
                {
                    cooking--;
                }
            }

            offset += cooking;

            // Offsets 4 down to -3 map one to one onto qualities 10 down to 3. Beyond that, skill
            // 10 with no dirt gives offset 10 and Amazing, while dirt 80 on skill 2 gives 2 minus
            // 8, which is -6, and Gross.
            switch (offset)
            {
                case 4:
                    quality = (Quality)10;
                    break;
                case 3:
                    quality = (Quality)9;
                    break;
                case 2:
                    quality = (Quality)8;
                    break;
                case 1:
                    quality = (Quality)7;
                    break;
                case 0:
                    quality = (Quality)6;
                    break;
                case -1:
                    quality = (Quality)5;
                    break;
                case -2:
                    quality = (Quality)4;
                    break;
                case -3:
                    quality = (Quality)3;
                    break;
                default:
                    {
                        if (offset >= 0)
                        {
                            quality = Quality.Amazing;
                        }
                        else
                        {
                            quality = Quality.Gross;
                        }
                        break;
                    }
            }
            return quality;
        }

        /// <summary>
        /// Clamps the skill into 1 to 10: level 0 becomes 1 and 12 becomes 10. The trick success
        /// chances and the animation skill parameter both use this range.
        /// </summary>
        private int GetCookingSkill(Sim actor)
        {
            int cooking = actor.SkillManager.GetSkillLevel(SkillNames.Cooking);

            if (cooking > 10)
                return 10;
            if (cooking <= 0)
                return 1;

            return cooking;
        }

        /// <summary>
        /// Groups the clamped skill for the animation: 1 to 2 Novice, 3 to 4 Beginner, 5 to 6
        /// Intermediate, 7 to 8 Proficient, 9 to 10 Expert.
        /// </summary>
        private SkillLevel GetCookingSkillParameter(Sim actor)
        {
            switch (GetCookingSkill(actor))
            {
                case 0:
                case 1:
                case 2:
                    return SkillLevel.Novice;
                case 3:
                case 4:
                    return SkillLevel.Beginner;
                case 5:
                case 6:
                    return SkillLevel.Intermediate;
                case 7:
                case 8:
                    return SkillLevel.Proficient;
                case 9:
                default:
                    return SkillLevel.Expert;
            }
        }

        /// <summary>
        /// Runs on the get-food animation event. It clears the sim's hands, creates a family
        /// serving of the dish at the computed quality and puts it in the right hand as a carried
        /// plate. It returns false, with mGotRecipeFood cleared, if the recipe is unknown or no
        /// container is made.
        /// </summary>
        private bool GetRecipeFood(Sim actor, TGFoodInfo tgfi)
        {
            RemoveFoodItems(actor);

            Recipe r;
            if (Recipe.NameToRecipeHash.TryGetValue(tgfi.mName, out r))
            {
                Quality q = GetFoodQuality(actor);
                mFoodContainer = r.CreateFinishedFood(Recipe.MealQuantity.Family, q, actor);
                if (mFoodContainer != null)
                {
                    // The container stays invisible while it is parented and carry begins, so it
                    // does not show in a wrong place for a frame, then appears at full opacity.
                    mFoodContainer.SetOpacity(0, 0);
                    mFoodContainer.SetGeometryState("plate");
                    actor.ParentToRightHand(mFoodContainer);

                    CarrySystem.EnterWhileHolding(actor, mFoodContainer as ICarryable);

                    mFoodContainer.SetOpacity(1, 0);

                    // Only serving containers get food points and a cook state. Other container
                    // types keep whatever CreateFinishedFood gave them.
                    ServingContainer sc = mFoodContainer as ServingContainer;
                    if (sc != null)
                    {
                        if (mFoodBurned == true)
                        {
                            sc.CookingProcess.FoodPoints = -90;
                            sc.CookingProcess.FoodState = FoodCookState.Burnt;

                            FoodProp prop = sc.GetContainedFood();

                            if (prop != null)
                            {
                                World.ObjectSetMaterial(prop.ObjectId, "Burnt");
                            }
                        }
                        else
                        {
                            // Food points are indexed by the quality's numeric value. Quality 8
                            // gives 45 points and quality 10 gives 75. Values 5 and below give 0.
                            int[] points = { 0, 0, 0, 0, 0, 0, 15, 30, 45, 60, 75, 100, 101 };
 
                        sc.CookingProcess.FoodPoints = points[(int)q];
 
                        sc.CookingProcess.FoodState = FoodCookState.Cooked;
                        }
                        sc.FoodCookStateChanged(sc.CookingProcess.FoodState);
                    }

                    mGotRecipeFood = true;
                    return true;
                }
            }

            mGotRecipeFood = false;
            return false;
        }

        /// <summary>
        /// Searches the sim's inventory, then the family inventory, then the fridge. Each pass only
        /// looks for the recipe entries earlier passes did not find. If A and B are needed, the sim
        /// holds A and the family holds B, the first pass takes A and returns nothing, and the
        /// second matches B and returns true.
        /// </summary>
        private bool FindAllIngredients(Sim sim, Recipe recipe)
        {
            mFridgeIngredients = null;
            List<IngredientData> RecipeIngredientsList = new List<IngredientData>(recipe.IngredientsAll);
            List<Ingredient> AvailableIngredientsList = Recipe.GetCookableIngredients(sim.Inventory);
            bool result = GetIngredients(ref RecipeIngredientsList, ref AvailableIngredientsList, false);
            // GetIngredients replaces the available list with what it matched, so Count > 0 means
            // this pass found something. The pass only succeeds if it also covered every remaining
            // entry.
            if (AvailableIngredientsList.Count > 0)
            {
                if (result)
                {
                    return true;
                }
            }
            List<Ingredient> FamilyIngredientsList = Recipe.GetCookableIngredients(sim.Household.SharedFamilyInventory.Inventory);
            result = GetIngredients(ref RecipeIngredientsList, ref FamilyIngredientsList, false);
            if (FamilyIngredientsList.Count > 0)
            {
                if (result)
                {
                    return true;
                }
            }
            List<Ingredient> FridgeIngredientsList = Recipe.GetCookableIngredients(sim.Household.SharedFridgeInventory.Inventory);
            result = GetIngredients(ref RecipeIngredientsList, ref FridgeIngredientsList, true);
            // If the fridge matched anything, that pass decides the result and funds are not
            // checked.
            if (FridgeIngredientsList.Count > 0)
            {
                return result;
            }
            // If the fridge matched nothing, the recipe still counts as makeable when household
            // funds cover its cost.
            if (sim.FamilyFunds >= recipe.CalculateCost(sim))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches each recipe entry to one available item. An exact key always matches; the
        /// generic "Fruit", "Vegetable" and "Fish" entries match by item type; "Ingredient" takes a
        /// random item. An item is used at most once. Returns true only when every entry of the
        /// incoming recipe list was matched.
        /// </summary>
        private bool GetIngredients(ref List<IngredientData> recipeIngredientsList, ref List<Ingredient> availIngredientsList, bool isFridge)
        {
            List<Ingredient> listOfIngredientsToUse = new List<Ingredient>(availIngredientsList);
            List<IngredientData> listOfRecipeIngredientsLeft = new List<IngredientData>(recipeIngredientsList);
            List<Ingredient> listOfIngredientsFound = new List<Ingredient>();
            List<IngredientData> listOfIngredientsDataFound = new List<IngredientData>();

            foreach (IngredientData recipeIngredientData in listOfRecipeIngredientsLeft)
            {
                foreach (Ingredient availIngredient in listOfIngredientsToUse)
                {
                    if (availIngredient.Key == recipeIngredientData.Key)
                    {
                        listOfIngredientsFound.Add(availIngredient);
                        listOfIngredientsDataFound.Add(recipeIngredientData);
                        // Each removal from the list being enumerated is followed at once by
                        // break, so the enumeration never continues over the changed list.
                        listOfIngredientsToUse.Remove(availIngredient);
                        break;
                    }
                    else if (recipeIngredientData.Key == "Fruit")
                    {
                        if (ItemTypes.IsOfType(availIngredient.Key, "Fruit") == true)
                        {
                            listOfIngredientsFound.Add(availIngredient);
                            listOfIngredientsDataFound.Add(recipeIngredientData);
                            listOfIngredientsToUse.Remove(availIngredient);
                            break;
                        }
                    }
                    else if (recipeIngredientData.Key == "Vegetable")
                    {
                        if (ItemTypes.IsOfType(availIngredient.Key, "Vegetable") == true)
                        {
                            listOfIngredientsFound.Add(availIngredient);
                            listOfIngredientsDataFound.Add(recipeIngredientData);
                            listOfIngredientsToUse.Remove(availIngredient);
                            break;
                        }
                    }
                    else if (recipeIngredientData.Key == "Fish")
                    {
                        if (ItemTypes.IsOfType(availIngredient.Key, "Fish") == true)
                        {
                            listOfIngredientsFound.Add(availIngredient);
                            listOfIngredientsDataFound.Add(recipeIngredientData);
                            listOfIngredientsToUse.Remove(availIngredient);
                            break;
                        }
                    }
                    else if (recipeIngredientData.Key == "Ingredient")
                    {
                        int index = RandomUtil.GetInt(listOfIngredientsToUse.Count-1);
                        listOfIngredientsFound.Add(listOfIngredientsToUse[index]);
                        listOfIngredientsDataFound.Add(recipeIngredientData);
                        listOfIngredientsToUse.Remove(listOfIngredientsToUse[index]);
                        break;
                    }
                }
            }

            // The by-ref lists carry the results back: matched recipe entries are removed from the
            // caller's list, and the caller's available list becomes only the items that matched.
            mFridgeIngredients = new List<Ingredient>(listOfIngredientsFound);
            bool result = listOfIngredientsDataFound.Count == recipeIngredientsList.Count;
            foreach (IngredientData dataFound in listOfIngredientsDataFound)
            {
                recipeIngredientsList.Remove(dataFound);
            }
            availIngredientsList = listOfIngredientsFound;

            return result;
        }

        /// <summary>
        /// When ingredients are checked, the grill's own search runs first. If it fails, the method
        /// sets needIngredients and returns early without asking Food.CanMake. Otherwise it returns
        /// Food.CanMake's answer, which callers may still see as MissingIngredients and then accept
        /// as OK.
        /// </summary>
        private Recipe.CanMakeFoodTestResult CanMakeRecipe(Recipe recipe, bool checkIngredients, bool checkForStovesCountersEtc,
		    Recipe.MealTime mealTime, Recipe.MealRepetition repetition, Lot lotToMakeOn, Sim sim, Recipe.MealQuantity quantity,
		    int cost, GameObject objectClickedOn, out bool needIngredients)
	    {
            needIngredients = false;
		    if (checkIngredients)
            {
                if (FindAllIngredients(sim, recipe) == false)
                {
                    needIngredients = true;
                    return (Recipe.CanMakeFoodTestResult)1;
                }
            }

		    return Food.CanMake(recipe, checkIngredients, checkForStovesCountersEtc, mealTime, repetition, lotToMakeOn, sim, quantity, cost, objectClickedOn);
	
	    }

        /// <summary>
        /// Removes every interaction on the tray whose text contains "FoodTray_Prepare".
        /// </summary>
        private void RemoveContinueCookingInteraction(GameObject foodTray)
        {
            // Iterates over a copy because items are removed from the tray's own interaction list
            // inside the loop.
            List<InteractionObjectPair> newList = new List<InteractionObjectPair>(foodTray.Interactions);
            
            foreach (InteractionObjectPair item in newList)
            {
                if (item.ToString().Contains("FoodTray_Prepare") == true)
                {
                    foodTray.Interactions.Remove(item);
                }
            }
        }

        /// <summary>
        /// Creates a tray out of the world with a food prop in Slot_0. The prop's model name is the
        /// recipe's single-serving-empty name up to the first "#", so "abc#def" gives "abc". The
        /// prop is set to the "prep" material.
        /// </summary>
        private FoodTray CreateFoodTray(Recipe recipe)
        {
            FoodTray foodTray = GlobalFunctions.CreateObject("accessoryFTray", ProductVersion.Undefined, Vector3.OutOfWorld, 0, Vector3.UnitZ) as FoodTray;
            if (foodTray != null)
            {
                string name = recipe.ModelsAndMaterials.SingleServingEmpty;
                int indexMat = name.IndexOf("#");
                string mat = name.Substring(0, indexMat);

                foodTray.CreateFoodProp(Slots.Hash("Slot_0"), mat);

                FoodProp prop = foodTray.GetContainedObject(Slots.Hash("Slot_0")) as FoodProp;
                if (prop != null)
                {
                    prop.SetMaterial("prep");
                }

                RemoveContinueCookingInteraction(foodTray);
            }

            return foodTray;
        }

        /// <summary>
        /// If a fridge exists and the sim can route to it, plays the fridge animation, puts the
        /// tray on a shelf and has the sim take it out and carry it. With or without a fridge, it
        /// then uses up the recipe's ingredients for a family meal. It has a single return, which
        /// is true.
        /// </summary>
        private bool FindAndGetIngredients(Sim actor, InteractionInstance ii, Recipe recipe, FoodTray foodTray)
        {
            Fridge fridge = GlobalFunctions.GetClosestObject<Fridge>(this, false, true, null, null);
            if (fridge != null)
            {
                // The sim is taken out of the fridge queue both before routing and after the
                // animation, so it does not stay in line once the visit is over.
                fridge.Line.RemoveFromQueue(actor);
                if (fridge.RouteToOpen(ii, false))
                {
                    ii.BeginCommodityUpdates();
                    ii.AcquireStateMachine("Fridge");
                    ii.UseAutoParameter((TraitNames)13271263770231521792);
                    ii.SetActorAndEnter("x", actor, "Enter - Standing");
                    ii.SetActor("Fridge", fridge);
                    fridge.SetCommonJazzGraphParams(ii.mCurrentStateMachine);

					if (foodTray != null)
					{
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

            // Ingredients are used up even when no fridge was found or the route failed. In those
            // cases the tray is not carried, and Run's GetTray state picks it up instead.
            List<Ingredient> ingredients = new List<Ingredient>();
            recipe.UseUpIngredientsFrom(actor, ref ingredients, Recipe.MealQuantity.Family);

            return true;
        }

        /// <summary>
        /// Does nothing when a backup is already held, or when the sim is singed, is the reaper
        /// service, or is a teen or younger. Otherwise it backs up the current outfit and spins the
        /// sim into the chef outfit.
        /// </summary>
        public void ChangeSimToChefOutfit(Sim s)
        {
            if (mBackupSO != null)
            {
                return;
            }

            if (s.CurrentOutfitCategory == OutfitCategories.Singed)
                return;

            if (s.Service is GrimReaper)
                return;

            if (s.SimDescription.TeenOrBelow)
                return;

            SimOutfit o = null;
            SimDescription simDescription = s.SimDescription;

            // A female elder gets "career_execchef_femaleelder" and a young adult male gets
            // "career_execchef_male".
            string outfitName = "career_execchef_" + (s.IsFemale == true ? "female" : "male") +  (simDescription.Elder ? "elder" : "");

            ResourceKey key = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.BaseGame);
            o = OutfitUtils.CreateOutfitForSim (simDescription, key, OutfitCategories.CareerSituation, true);
            if (o != null)
            {
                // If the sim already wears this outfit, no backup is stored, so
                // ChangeSimToPreviousOutfit will later leave the sim as it is.
                if (s.CurrentOutfit.Key == o.Key)
                {
                    return;
                }

                mBackupSO = s.CurrentOutfit;
                mBackupOC = s.CurrentOutfitCategory;
                Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(s, o.Key);
                if (switchOutfitHelper != null)
                {
                    switchOutfitHelper.Start();
                    switchOutfitHelper.Wait(true);
                    s.SwitchToOutfitWithSpin(o.Key);
                    switchOutfitHelper.Dispose();
                }
            }
        }

        /// <summary>
        /// Does nothing without a backup. It also does nothing while the sim is singed, and then
        /// keeps the backup so a later call can still restore it. Otherwise it ends by clearing the
        /// backup.
        /// </summary>
        public void ChangeSimToPreviousOutfit(Sim s)
        {
            if (mBackupSO == null)
            {
                return;
            }

            if (s.CurrentOutfitCategory == OutfitCategories.Singed)
                return;

            // The career outfit is removed first. The backed-up outfit is worn again only if the
            // sim still owns it in its old category; if not, the code falls through to Everyday.
            if (s.CurrentOutfitCategory == OutfitCategories.CareerSituation)
            {
                s.SimDescription.RemoveOutfit(OutfitCategories.CareerSituation, s.CurrentOutfitIndex,true);
                if (s.SimDescription.HasOutfit(mBackupOC, mBackupSO.Key) >= 0)
                {
                    Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(s, mBackupSO.Key);
                    if (switchOutfitHelper != null)
                    {
                        switchOutfitHelper.Start();
                        switchOutfitHelper.Wait(true);
                        s.SwitchToOutfitWithSpin(mBackupSO.Key);
                        switchOutfitHelper.Dispose();
					
						mBackupSO = null;
						return;
					}
				}
			}

			// Fallback when the sim is not in a career outfit or no longer owns the backed-up one.
			Sim.SwitchOutfitHelper switchOutfitHelper2 = new Sim.SwitchOutfitHelper(s, Sim.ClothesChangeReason.Unspecified, OutfitCategories.Everyday);
			if (switchOutfitHelper2 != null)
			{
				switchOutfitHelper2.Start();
				switchOutfitHelper2.Wait(true);
				s.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Unspecified, OutfitCategories.Everyday);
				switchOutfitHelper2.Dispose();
			}
			mBackupSO = null;
		}

        /// <summary>
        /// Shared Cleanup step for TGCook and both practice tricks. It acts only for the registered
        /// cooking sim. It destroys the grill's held objects, resets geometry, may restore the
        /// outfit, stops steam and unregisters the sim.
        /// </summary>
        private void InteractionCleanup(Sim actor, InteractionInstance cleanupII)
        {
            // While a post-load cleanup is pending, nothing is done here; DoReset handles that
            // case.
            if (mCookingSim != null)
            {
                if (mCleanupAfterLoad == true)
                {
                    return;
                }
            }

            if (actor == null)
            {
                return;
            }

            //only do stuff if the actor is doing this interaction
            if (actor != mCookingSim)
            {
                return;
            }

            // Handles a cancelled interaction that is not at the head of the queue. If it is still
            // the sim's current interaction, only the geometry is reset, and props, outfit and the
            // registered sim are left for the interaction that follows.
            InteractionInstance headII = actor.InteractionQueue.GetHeadInteraction();
            if (headII != null)
            {
                if (headII != cleanupII)
                {
                    if ((cleanupII.Cancelled == true) && (actor.CurrentInteraction != null))
                    {
                        if (actor.CurrentInteraction == cleanupII)
                        {
                            SetGrillGeometryState("default");
                        }
                        return;
                    }
                }
            }

            //only do cleanup if we are the current or head interaction
            IGameObject[] childObjList = GetContainedObjectList<IGameObject>(GetContainmentSlots());
            foreach (IGameObject childObj in childObjList)
            {
                childObj.Destroy();
            }

            SetGrillGeometryState("default");
            ResetParentingHierarchy(true);

            // The outfit is kept only when the next head interaction is another cook or trick on
            // this grill, so back-to-back runs stay in chef clothes. In every other case the
            // previous outfit is restored.
            if (headII == null || headII == actor.CurrentInteraction)
            {
                ChangeSimToPreviousOutfit(actor);
            }
            else
            {
                if (headII.Target == this)
                {
                    if (!(headII is TGCook || headII is JuggleEggTrick || headII is OnionVolcano))
                    {
                        ChangeSimToPreviousOutfit(actor);
                    }
                }
                else
                {
                    ChangeSimToPreviousOutfit(actor);
                }
            }

            // Clearing mCookingSim here is what lets EggLoopDelegate detect that the juggling
            // sim's interaction was cleaned up.
            StopSteamVFX();
            mCookingSim = null;
        }


        /// <summary>
        /// Adds MotiveFailed to the sim's exit reasons and returns true when the sim is in distress
        /// on any motive except three excluded ids, or carries a permanent pee, sleepy or tired
        /// moodlet. The test methods use the result to grey out menus; the loop delegates rely only
        /// on the exit reason it adds.
        /// </summary>
        private bool CheckForMotiveFailure(Sim actor)
        {
            if (actor.Motives.MotiveInDistress != null)
            {
                ulong guid = (ulong)actor.Motives.MotiveInDistress.Guid;
                if (actor.Motives.InMotiveDistress == true && guid != 13271263770231523088L && guid != 10086937382061335568L && guid != 13271263770231523728L)
                {
                    actor.AddExitReason(ExitReason.MotiveFailed);
                    return true;
                }
            }

            foreach (BuffInstance instance in actor.BuffManager.Buffs)
            {
                if (instance.mBuff.PermaMoodlet == true)
                {
                    if ((instance.mBuff is BuffHasToPee) || (instance.mBuff is BuffSleepy) || (instance.mBuff is BuffTired))
                    {
                        actor.AddExitReason(ExitReason.MotiveFailed);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handler for the done-eating listener. It keeps itself registered and does nothing else.
        /// </summary>
        ListenerAction OnDoneEating(Sims3.Gameplay.EventSystem.Event e)
        {
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Shared by TGCook and JuggleEggTrick. Spectators react before and after. The loop runs
        /// until EggLoopDelegate adds Finished, then the success roll is made. The success
        /// animation plays only if the roll passes and the loop ended with Finished; otherwise
        /// EggFail plays and false is returned.
        /// </summary>
        private bool DoEggTrick(Sims3.Gameplay.Interactions.Interaction<Sim, TeppanyakiGrill> interaction, string iName, string iSuccessName)
        {
            mJuggler = mCookingSim;

            SpectatorsReactToTrick(this);

            interaction.AnimateSim(iName);

            interaction.DoLoop(ExitReason.Default, EggLoopDelegate, interaction.mCurrentStateMachine);
            // Cleanup may have cleared the cooking sim during the loop. It is restored from
            // mJuggler so the roll and the hand clean-up still have a sim.
            if (mCookingSim == null)
            {
                mCookingSim = mJuggler;
            }

            bool success = true;
            // Skill 3 gives RandomChance(30), so the trick succeeds about three times in ten.
            if (RandomUtil.RandomChance(kJuggleEggSuccessMultiplier * GetCookingSkill(mCookingSim)) == false)
            {
                success = false;
            }
            if ((success == true) && ((mCookingSim.ExitReason & ExitReason.Finished) != 0))
            {
                interaction.AnimateSim(iSuccessName);
            }
            else
            {
                interaction.AnimateSim("EggFail");
                success = false;
            }

            RemoveItemsFromHands(mCookingSim);
            mJuggler = null;

            SpectatorsReactToTrick(this);

            return success;
        }

        /// <summary>
        /// When mCookingSim is gone, ends the loop through mJuggler and stops there. Otherwise it
        /// adds Finished once the juggling time passes, checks motives, and gives career progress
        /// each tick when the sim's career guid equals one fixed value.
        /// </summary>
        private void EggLoopDelegate(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
        {
            if (mCookingSim == null)
            {
                if (mJuggler != null)
                {
                    mJuggler.AddExitReason(ExitReason.Finished);
                }
                return;
            }

            if (loopData.mLifeTime > kJuggleEggTime)
            {
                mCookingSim.AddExitReason(ExitReason.Finished);
            }

            CheckForMotiveFailure(mCookingSim);

            if (mCookingSim.Occupation != null)
            {
                if ((ulong)mCookingSim.Occupation.mCareerGuid == 13271263761804595344L)
                {
                    mCookingSim.Occupation.UpdatePerformanceOrExperience(0.75f);
                    mCookingSim.Occupation.UpdateCareer(0.1f);
                }
            }
        }

        /// <summary>
        /// Creates the onion prop, wires the two animation events and plays the start animation,
        /// then plays success or fail. Afterwards it clears the actor's hands and destroys the
        /// onion. The same career gets 10 performance and 1 career progress here, once per trick
        /// rather than per tick.
        /// </summary>
        private bool DoOnionVolcano(Sims3.Gameplay.Interactions.Interaction<Sim, TeppanyakiGrill> interaction, string iName)
        {
            FoodProp prop = FoodProp.Create("accessoryOnion");
            if (prop != null)
            {
                interaction.mCurrentStateMachine.SetPropActor("Onion", prop.ObjectId);

                mOnionProp = prop;
            }

            // Both events go to one handler, which tells them apart by EventId. They are one-shot,
            // so each fires at most once per trick.
            interaction.AddOneShotScriptEventHandler(kSingeTheSimEventId, new Sims3.SimIFace.SacsEventHandler(OnOnionVolcanoAnimationEvent));
            interaction.AddOneShotScriptEventHandler(kOnionStateChangeEventId, new Sims3.SimIFace.SacsEventHandler(OnOnionVolcanoAnimationEvent));

            SpectatorsReactToTrick(this);

            interaction.AnimateSim(iName);

            bool success = true;
            // Pregnant cooking sims skip the roll and always succeed. The roll itself uses the
            // interaction's actor, who is the registered cooking sim in every caller shown.
            if (mCookingSim.SimDescription.IsPregnant == false)
            {
                if (RandomUtil.RandomChance(kOnionVolcanoSuccessMultiplier * GetCookingSkill(interaction.Actor)) == false)
                {
                    success = false;
                }
            }

            if (success == true)
            {
                interaction.AnimateSim("OnionSuccess");
            }
            else
            {
                interaction.AnimateSim("OnionFail");
                success = false;
            }

            RemoveItemsFromHands(interaction.Actor);

            if (prop != null)
            {
                prop.UnParent();
                prop.Destroy();
                mOnionProp = null;
            }

            if (interaction.Actor.Occupation != null)
            {
                if ((ulong)interaction.Actor.Occupation.mCareerGuid == 13271263761804595344L)
                {
                    interaction.Actor.Occupation.UpdatePerformanceOrExperience(10);
                    interaction.Actor.Occupation.UpdateCareer(1);
                }
            }

            SpectatorsReactToTrick(this);

            return success;
        }

        /// <summary>
        /// Event 222 turns the onion prop to its "onionVol" geometry. Event 666 puts the cooking
        /// sim in the Singed outfit and adds the Singed buff, unless the sim is a SimBot or has the
        /// Frankenstein occult type.
        /// </summary>
        private void OnOnionVolcanoAnimationEvent(Sims3.SimIFace.StateMachineClient smc, Sims3.SimIFace.IEvent evt)
        {
            if (smc != null)
            {
                if (evt.EventId == kOnionStateChangeEventId)
                {
                    if (mOnionProp != null)
                    {
                        mOnionProp.SetGeometryState("onionVol");
                    }
                }
                else if (evt.EventId == kSingeTheSimEventId)
                {
                    // Once singed, both outfit helpers return early on the Singed category. The
                    // chef outfit backup therefore stays in place until the sim leaves that
                    // outfit.
                    if ((mCookingSim != null) && (mCookingSim.IsSimBot == false) && (mCookingSim.OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Frankenstein) == false))
                    {
                        Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(mCookingSim, Sim.ClothesChangeReason.Unspecified, OutfitCategories.Singed);
                        if (switchOutfitHelper != null)
                        {
                            switchOutfitHelper.Start();
                            switchOutfitHelper.Wait(true);

                            SimOutfit outfit = mCookingSim.SimDescription.GetOutfit(OutfitCategories.Singed, 0);
                            if (outfit != null)
                            {
                                mCookingSim.SwitchToOutfitWithoutSpin(OutfitCategories.Singed, outfit, 0);
                            }

                            switchOutfitHelper.Dispose();

                            mCookingSim.BuffManager.AddElement(BuffNames.Singed, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sims that already have a reaction queued are skipped. Others play one of six reactions
        /// picked at random, jogging near the grill.
        /// </summary>
        private void PlayTrickReaction(Sim reactor)
        {
            if (!reactor.InteractionQueue.HasInteractionOfType(ReactionInteraction.Singleton))
            {
                ReactionTypes random = RandomUtil.GetRandomObjectFromList<ReactionTypes>(new ReactionTypes[] {
                                        ReactionTypes.Admire,
                                        ReactionTypes.FunnyReaction,
                                        ReactionTypes.Applaud,
										ReactionTypes.Wow,
										ReactionTypes.ExcitedSqueal,
										ReactionTypes.SpaceJump});
                reactor.PlayReaction(random, ReactionSpeed.JogAroundNearTarget, null, new Sim.PlayReactionCallback(TrickReactionCallback));
            }
        }

        /// <summary>
        /// Required by PlayReaction's callback signature. Nothing happens when the reaction ends.
        /// </summary>
        private void TrickReactionCallback(Sim reactor, GameObject target, ReactionTypes reactionType, ReactionSpeed speed, bool succeeded)
        {
        }

        /// <summary>
        /// Hidden interaction that SpectatorsReactToTrick queues on onlookers. The sim turns to
        /// face the grill and then plays a reaction. Its test always passes and its name is empty.
        /// </summary>
        private sealed class TrickReaction : Interaction<Sim, TeppanyakiGrill>
        {
            public class Definition : InteractionDefinition<Sim, TeppanyakiGrill, TrickReaction>
            {
                protected override bool Test(Sim a, TeppanyakiGrill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, TeppanyakiGrill target, InteractionObjectPair iop)
                {
                    return "";
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (base.Actor.RouteTurnToFace(base.Target.Position))
                {
                    base.Target.PlayTrickReaction(base.Actor);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A sim counts as busy if it is in the users list of any grill on the sim's own lot.
        /// </summary>
        private static bool ActorInUseByAnyGrill(Sim actor)
        {
            TeppanyakiGrill[] objects = actor.LotCurrent.GetObjects<TeppanyakiGrill>();

            foreach (TeppanyakiGrill grill in objects)
            {
                if (grill.ActorsUsingMe.Contains(actor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For every actor on the grill's lot, queues a hidden high-priority TrickReaction if the
        /// sim is using no grill, is not already reacting, is standing idle and can see the grill.
        /// The cook is skipped because it is using this grill.
        /// </summary>
        private static void SpectatorsReactToTrick(TeppanyakiGrill grill)
        {
            List<Sim> actors = grill.LotCurrent.GetAllActors();
            if (actors != null)
            {
                foreach (Sim s in actors)
                {
                    if (ActorInUseByAnyGrill(s) == false && !(s.CurrentInteraction is ReactionInteraction) && s.IsStandingIdle && s.CanSeeObject(grill))
                    {
                        InteractionInstance ii = TrickReaction.Singleton.CreateInstance(grill, s, new InteractionPriority(InteractionPriorityLevel.High), true, true);
                        ii.Hidden = true;
                        s.InteractionQueue.Add(ii);
                    }
                }
            }
        }

        /// <summary>
        /// Cooks a chosen dish and serves it as a family meal. The state it needs is split between
        /// the grill's fields and the definition's mTGFoodInfo.
        /// </summary>
        private sealed class TGCook : Interaction<Sim, TeppanyakiGrill>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : FoodMenuInteractionDefinition<TeppanyakiGrill, TGCook>
            {
                /// <summary>
                /// Set by SpecificTest. GetInteractionName, Run and the get-food event read it from
                /// the definition instance that passed the test.
                /// </summary>
                public TGFoodInfo mTGFoodInfo = null;

                public Definition()
                    : base()
                { }

                public Definition(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost)
                    : base(menuText, recipe, menuPath, objectClickedOn, destination, quantity, repetition, bWasHaveSomething, cost)
                { }

                protected override FoodMenuInteractionDefinition<TeppanyakiGrill, TGCook> Create(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost)
                {
                    return new Definition(menuText, recipe, menuPath, objectClickedOn, destination, quantity, repetition, bWasHaveSomething, cost);
                }

                /// <summary>
                /// Offers one menu entry per recipe whose key contains "TGCook", under "Serve
                /// &lt;meal time&gt;…". A MissingIngredients result from the stock check is tested
                /// again with the grill's own search and counts as OK when that search needs
                /// nothing more.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, TeppanyakiGrill target, List<InteractionObjectPair> results)
                {
                    Recipe.MealTime mealTime = Sims3.Gameplay.Objects.CookingObjects.Food.GetCurrentMealTime();
                    string[] sCookMenuPath = new string[] { LocalizeString("Serve") + " " + Food.GetMealTimeString(mealTime) + Localization.Ellipsis };

                    foreach (Recipe recipe in Recipe.Recipes)
                    {
                        if (recipe.SpecificNameKey.Contains("TGCook") == true)
                        {
                            Recipe.CanMakeFoodTestResult testResult = Food.CanMake(recipe, true, false, mealTime, Recipe.MealRepetition.OnlyOne, target.LotCurrent, actor, Recipe.MealQuantity.Family, recipe.CalculateCost(actor), target);
                            if (testResult == Recipe.CanMakeFoodTestResult.MissingIngredients)
                            {
                                bool needIngredients;
                                testResult = target.CanMakeRecipe(recipe, true, false, mealTime, Recipe.MealRepetition.OnlyOne, target.LotCurrent, actor, Recipe.MealQuantity.Family, recipe.CalculateCost(actor), target, out needIngredients);
                                if (needIngredients == false)
                                {
                                    testResult = Recipe.CanMakeFoodTestResult.OK;
                                }
                            }

                            if (testResult == Recipe.CanMakeFoodTestResult.OK)
                            {
                                Definition cctnid = new
                                Definition(recipe.GenericName,
                                recipe,
                                sCookMenuPath,
                                target,
                                Recipe.MealDestination.CurrentLot,
                                Recipe.MealQuantity.Family,
                                Recipe.MealRepetition.OnlyOne,
                                false,
                                recipe.CalculateCost(actor));
                                InteractionObjectPair item = new InteractionObjectPair(cctnid, iop.Target);

                                results.Add(item);
                            }
                        }
                    }
                }

                /// <summary>
                /// Autonomous use picks a random start and walks the dish table in a circle until
                /// it finds a dish that exists, can be made and needs no more skill than the sim
                /// has. From index 5 of 8 it tries 5, 6, 7, 0, 1, 2, 3 and 4, then gives up.
                /// </summary>
                protected override bool SpecificTest(Sim actor, TeppanyakiGrill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    mTGFoodInfo = null;

                    Skill skill2 = actor.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
                    if (isAutonomous == true)
                    {
                        // Total - 1 is 7 for eight dishes. The wrap-around below still reaches
                        // every entry whatever index is picked first.
                        int index = RandomUtil.GetInt((int)TGFoodType.Total - 1);
                        int indexCount = 0;

                        while (true)
                        {
                            Recipe recipe = null;

                            TGFoodInfo tgfi = TGFoodInfos[index];

                            Recipe.NameToRecipeHash.TryGetValue(tgfi.mName, out recipe);

                            if (recipe != null)
                            {
                                bool needIngredients;
                                Recipe.CanMakeFoodTestResult result = target.CanMakeRecipe(recipe, true, false, Food.GetCurrentMealTime(), Recipe.MealRepetition.OnlyOne, target.LotCurrent, actor, Recipe.MealQuantity.Family, recipe.CalculateCost(actor), target, out needIngredients);
                                if (result == Recipe.CanMakeFoodTestResult.OK)
                                {
                                    if (recipe.CookingSkillLevelRequired == 0 || skill2 != null && skill2.SkillLevel >= recipe.CookingSkillLevelRequired)
                                    {
                                        target.mCurrentRecipe = recipe;
                                        ChosenRecipe = recipe;
                                        mTGFoodInfo = tgfi;
                                        return true;
                                    }
                                }
                            }

                            indexCount++;

                            if (indexCount >= TGFoodInfos.Count)
                            {
                                return false;
                            }

                            index++;

                            if (index >= TGFoodInfos.Count)
                            {
                                index = 0;
                            }
                        }
                    }
                    else
                    {
                        // User choice: the dish is found by matching the recipe key after its
                        // first ":" against the table names.
                        target.mCurrentRecipe = ChosenRecipe;
                        mTGFoodInfo = null;
                        foreach (TGFoodInfo tgfi in TGFoodInfos)
                        {
							// "X:TGCookTeppanyakiSalmon" yields "TGCookTeppanyakiSalmon". A key
							// with no ":" gives IndexOf -1, so the whole key is used.
							int indexName = ChosenRecipe.SpecificNameKey.IndexOf(":");
							string recipeName = ChosenRecipe.SpecificNameKey.Substring(indexName + 1);

                            if (recipeName == tgfi.mName)
                            {
                                mTGFoodInfo = tgfi;
                                break;
                            }
                        }

                        if (mTGFoodInfo == null)
                        {
                            return false;
                        }

                        // Too little skill greys the entry out, with a tooltip that names the
                        // required level.
                        if (ChosenRecipe.CookingSkillLevelRequired != 0)
                        {
                            if (skill2 == null || skill2.SkillLevel < ChosenRecipe.CookingSkillLevelRequired)
                            {
                                greyedOutTooltipCallback = () =>
                                {
                                    string text = LocalizeString("RequiredCookingSkill");
                                    return text + "\n" + ChosenRecipe.CookingSkillLevelRequired;
                                };
                                return false;
                            }
                        }

                        // When the grill's own search failed, the test passes unless the returned
                        // code equals MissingIngredients. When it succeeded, motives are checked
                        // first, MissingIngredients is treated as OK, and the stock pie-menu check
                        // gives the final answer.
                        bool needIngredients;
                        Recipe.CanMakeFoodTestResult result = target.CanMakeRecipe(ChosenRecipe, true, false, Food.GetCurrentMealTime(), Recipe.MealRepetition.OnlyOne, target.LotCurrent, actor, Recipe.MealQuantity.Family, ChosenRecipe.CalculateCost(actor), target, out needIngredients);
                        if (needIngredients == true)
                        {
                            if (result != Recipe.CanMakeFoodTestResult.MissingIngredients)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (target.CheckForMotiveFailure(actor))
                            {
                                greyedOutTooltipCallback = () =>
                                    {
                                        return Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", actor);
                                    };
                                return false;
                            }

                            if (result == Recipe.CanMakeFoodTestResult.MissingIngredients)
                            {
                                result = Recipe.CanMakeFoodTestResult.OK;
                            }
                        }

                        return Food.PrepareTestResultCheckAndGrayedOutPieMenuSet(actor, ChosenRecipe, result, ref greyedOutTooltipCallback);
                    }
                }
            }


            /// <summary>
            /// Recipe taken from the definition when Run starts. It is used to build the tray and
            /// to make the temporary container for the burn.
            /// </summary>
            private Recipe mCookRecipe;

            /// <summary>
            /// Returns "Serve" followed by the dish name localized from the recipe master list.
            /// Before a dish is known, only "Serve" is returned.
            /// </summary>
            public override string GetInteractionName()
            {
                string text = LocalizeString("Serve");

                Definition d = InteractionDefinition as Definition;

                if (d.mTGFoodInfo != null)
                {
                    text += " " + Localization.LocalizeString(@"Gameplay/Excel/RecipeMasterList/Data:" + d.mTGFoodInfo.mName);
                }

                return text;
            }

            private void AddCookingBuffs(TGFoodInfo tgfi)
            {
                
            }

            /// <summary>
            /// Order matters: ingredients and tray come first, then routing, outfit and state
            /// machine, the chop loop, the burn roll, an optional trick, the cook loop and finally
            /// serving. Each loop is followed by a Finished check that ends the run early if the
            /// loop did not complete.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();

                // Reset for every run, so a trick failure from an earlier cook does not lower this
                // meal's quality.
                Target.mTrickFailed = false;

                // Old exit reasons are cleared first so a leftover Finished does not end the chop
                // loop on its first tick.
                Actor.ClearExitReasons();

                Definition d = InteractionDefinition as Definition;

                mCookRecipe = d.ChosenRecipe;

                FoodTray foodTray = Target.CreateFoodTray(mCookRecipe);
                if (foodTray == null || Target.FindAndGetIngredients(Actor, this, mCookRecipe, foodTray) == false)
                {
                    StandardExit();
                    return false;
                }

                // Each early return below drops the tray that the sim carries from the fridge.
                if (d.mTGFoodInfo == null)
                {
                    Target.RemoveFoodItems(Actor);
                    StandardExit();
                    return false;
                }

                TGFoodInfo tgfi = d.mTGFoodInfo;

                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
                {
                    Target.RemoveFoodItems(Actor);
                    StandardExit();
                    return false;
                }

                if (Actor.ExitReason != ExitReason.None)
                {
                    Target.RemoveFoodItems(Actor);
                    StandardExit();
                    return false;
                }

                // The sim is registered only after routing succeeds. From here on,
                // InteractionCleanup treats this sim's cleanup as the grill's own.
                Target.mCookingSim = Actor;

                Target.ChangeSimToChefOutfit(Actor);

                Target.mFailedToCook = false;

                if (Actor.SkillManager.HasElement(SkillNames.Cooking) == false)
                {
                    Actor.SkillManager.AddElement(SkillNames.Cooking);
                }

                BeginCommodityUpdates();

                // The grill state machine is entered before any prop actors, parameters or event
                // handlers are attached, because those calls go through mCurrentStateMachine.
                EnterStateMachine(kStateMachineName, "Enter", "x", "Grill");

                // Bowl prop for the chop animation, marked as used by the cook.
                FoodProp prop = FoodProp.Create("accessoryBowl");
                if (prop != null)
                {
                    mCurrentStateMachine.SetPropActor("bowl", prop.ObjectId);
                    prop.ActorsUsingMe.Add(Actor);
                }

                // Picks the animation variant from the clamped cooking skill, for example
                // Intermediate at skill 5.
                SetParameter("SkillLevel", Target.GetCookingSkillParameter(base.Actor));
                AddOneShotScriptEventHandler(kStageChangeEventId1, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(kStageChangeEventId2, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(kStageChangeEventId3, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(kGetFoodToCarryEventId, new SacsEventHandler(OnAnimationEvent));

                // If the sim is not carrying the tray because there was no fridge visit, the
                // GetTray state has it pick the tray up. Otherwise carry ends so the state machine
                // takes over the tray already held.
                mCurrentStateMachine.SetPropActor("FoodTray", foodTray.ObjectId);

                if (Actor.CarryStateMachine == null)
                {
                    mCurrentStateMachine.RequestState(true, "x", "GetTray");
                }
                else
                {
                    CarrySystem.ExitCarry(Actor);
                }
                
                mCurrentStateMachine.RequestState(true, "x", "ChopLoop");

                Target.StartSteamVFX();

                // The chop loop reads mCookingTime, so it is set to the chopping limit here and
                // switched to the cooking limit straight after the loop.
                Target.mCookingTime = kChoppingTime;
                DoLoop(ExitReason.Default, ChopLoopDelegate, mCurrentStateMachine);

                Target.mCookingTime = kCookingTime;
                // The tray and its prep food are removed once chopping ends, whether or not it
                // finished.
                Target.RemoveFoodItems(Actor);

                if ((Actor.ExitReason & ExitReason.Finished) == 0)
                {
                    EarlyExit(tgfi);
                    return false;
                }

                Target.mCurrentRecipe = mCookRecipe;
                // The burn is rolled before the temporary container is made. A meal flagged to
                // burn therefore gets Bad quality here, and SetBurned can later paint its prop.
                Target.CheckBurn(mCurrentStateMachine);
                IFoodContainer container = Target.mCurrentRecipe.CreateFinishedFood(Recipe.MealQuantity.Family, Target.GetFoodQuality(Actor));
                if (container != null)
                {
                    ServingContainer sc = container as ServingContainer;
                    FoodProp prop2 = sc.GetContainedFood();
                    if (prop2 != null)
                    {
                        Target.mCookedFood = prop2;
                    }
                }

                if (Target.mFailedToCook == false)
                {
                    // The chop loop's Finished would end the egg trick's loop on its first tick.
                    Actor.ClearExitReasons();

                    // A trick adds its own loop and rolls. Success or failure also feeds into the
                    // later quality calculation through mTrickFailed.
                    if (RandomUtil.RandomChance(kPerformTrickWhileCookingChance) == true)
                    {
                        bool result;
                        if (RandomUtil.RandomChance(50) == true)
                        {
                            result = Target.DoOnionVolcano(this, "OnionStart");
                        }
                        else
                        {
                            result = Target.DoEggTrick(this,"EggLoops","EggSuccess");
                        }

                        if (result == false)
                        {
                            Target.mTrickFailed = true;
                        }

                        // After a trick the grill is set to stage2 geometry before the cook loop
                        // resumes.
                        Target.SetGrillGeometryState("stage2");
                    }
                    else
                    {
                        SpectatorsReactToTrick(Target);
                    }

                    // The trick's loop may have left Finished or other exit reasons. Clearing them
                    // keeps the cook loop from ending at once.
                    Actor.ClearExitReasons();

                    AnimateSim("cookLoop");

                    // CookLoopDelegate adds Finished once the cooking time passes, and applies the
                    // burn at that moment.
                    DoLoop(ExitReason.Default, CookLoopDelegate, mCurrentStateMachine);

                    AddCookingBuffs(tgfi);
                }

                // This meal only took the burn while cooking; the animation's get-food event makes
                // the meal that is served.
                if (container != null)
                {
                    container.Destroy();
                    Target.mCookedFood = null;
                }

                // Interrupted cooking plays the interrupted exit and resets the grill to default
                // geometry. No meal is served.
                if ((Actor.ExitReason & ExitReason.Finished) == 0)
                {
                    EarlyExit(tgfi);
                    Target.SetGrillGeometryState("default");
                    return false;
                }

                AnimateSim("Exit");

                // The grill gets dirtier after every cook that reaches the exit animation, whether
                // or not a meal was made.
                Target.SetDirty(true, Actor);

                // Vampires only get their hunger filled. Every other cook calls everyone else on
                // the lot to the meal, as a continuation after this interaction.
                if (Target.mGotRecipeFood == true)
                {
                    if (Actor.OccultManager.HasOccultType(OccultTypes.Vampire))
                    {
                        Actor.Motives.SetMax(CommodityKind.Hunger);
                    }
                    else
                    {
                        // The cook is removed from the guest list because it is already the actor
                        // of the call-to-meal instance.
                        List<Sim> actors = Actor.LotCurrent.GetAllActors();
                        actors.Remove(Actor);
                        Sims3.Gameplay.Objects.CookingObjects.ServingContainerGroup.CallToMeal.Definition
                            definition = new Sims3.Gameplay.Objects.CookingObjects.ServingContainerGroup.CallToMeal.Definition(actors,
                                                                            string.Empty,
                                                                            new string[0]);

                        InteractionInstance entry = definition.CreateInstance(Target.mFoodContainer, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);

                        Actor.InteractionQueue.PushAsContinuation(this, entry, false, true);
                    }

                    if (Target.mDoneEatingEventListener == null)
                    {
                        Target.mDoneEatingEventListener = EventTracker.AddListener(EventTypeId.kDoneEating, new ProcessEventDelegate(Target.OnDoneEating));
                    }

                    EndCommodityUpdates(true);
                    StandardExit();

                    // The serving container gets its steam effect, adds the cook as a user if
                    // needed, and sends the chef event with the container.
                    ServingContainer sc = Target.mFoodContainer as ServingContainer;
                    if (sc != null)
                    {
                        sc.StartSmokeSteamVFX();

                        if (sc.IsActorUsingMe(Actor) == false)
                        {
                            sc.AddToUseList(Actor);
                        }

                        EventTracker.SendEvent(EventTypeId.kVotedChef, Actor, sc);
                    }

                    // A burnt meal also queues the serving container's clean-up for the cook and
                    // sends the burned-food event.
                    if (Target.mFoodBurned == true)
                    {
                        Actor.InteractionQueue.PushAsContinuation(ServingContainer.ServingContainer_CleanUp.Singleton, Target.mFoodContainer, false);
                        EventTracker.SendEvent(EventTypeId.kBurnedFestiveFood, Actor, sc);
                    }
                }
                else
                {
                    // Reaching the exit without a meal counts as a failed cook. The grill is still
                    // dirtied.
                    Target.mFailedToCook = true;
                    EndCommodityUpdates(true);
                    StandardExit();
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Passes this interaction to the grill's shared cleanup, which decides whether to tear
            /// down props and outfit.
            /// </summary>
            public override void Cleanup()
            {
                base.Target.InteractionCleanup(base.Actor, this);
            }

            /// <summary>
            /// Shared ending for interrupted cooks: plays the interrupted exit, ends commodity
            /// updates and exits, then marks the cook as failed.
            /// </summary>
            private void EarlyExit(TGFoodInfo tgfi)
            {
                AnimateSim("ExitInterupted");
                EndCommodityUpdates(true);
                StandardExit();
                Target.mFailedToCook = true;
            }

            /// <summary>
            /// Ends chopping once the loop outlives mCookingTime. It also checks motives and gives
            /// the same per-tick career progress as the egg loop.
            /// </summary>
            private void ChopLoopDelegate(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > Target.mCookingTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                Target.CheckForMotiveFailure(Actor);

                if (Actor.Occupation != null)
                {
                    if ((ulong)Actor.Occupation.mCareerGuid == 13271263761804595344L)
                    {
                        Actor.Occupation.UpdatePerformanceOrExperience(0.75f);
                        Actor.Occupation.UpdateCareer(0.1f);
                    }
                }
            }

            /// <summary>
            /// Like the chop delegate, but reaching the time limit also applies the pending burn
            /// through SetBurned.
            /// </summary>
            private void CookLoopDelegate(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > Target.mCookingTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    Target.SetBurned();
                }

                Target.CheckForMotiveFailure(Actor);

                if (Actor.Occupation != null)
                {
                    if ((ulong)Actor.Occupation.mCareerGuid == 13271263761804595344L)
                    {
                        Actor.Occupation.UpdatePerformanceOrExperience(0.75f);
                        Actor.Occupation.UpdateCareer(0.1f);
                    }
                }
            }

            /// <summary>
            /// Stage events only change the grill's geometry. The get-food event creates and hands
            /// over the served meal through GetRecipeFood, using the dish from this interaction's
            /// definition.
            /// </summary>
            private void OnAnimationEvent(Sims3.SimIFace.StateMachineClient smc, Sims3.SimIFace.IEvent evt)
            {
                if (smc != null)
                {
                    if (evt.EventId == kStageChangeEventId1)
                    {
                        Target.SetGrillGeometryState("stage1");
                    }
                    else if (evt.EventId == kStageChangeEventId2)
                    {
                        Target.SetGrillGeometryState("stage2");
                    }
                    else if (evt.EventId == kStageChangeEventId3)
                    {
                        Target.SetGrillGeometryState("stage3");
                    }
                    else if (evt.EventId == kGetFoodToCarryEventId)
                    {
                        TGCook.Definition d = InteractionDefinition as TGCook.Definition;

                        Target.GetRecipeFood(Actor, d.mTGFoodInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Interaction to clean the grill
        /// </summary>
        private sealed class CleanUpGrill : Interaction<Sim, TeppanyakiGrill>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Offered only while the grill is not being cooked at and its cleanable component says
            /// it needs cleaning.
            /// </summary>
            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, TeppanyakiGrill, CleanUpGrill>, CleanableComponent.INeatUsableWhileObjectIsDirty
            {
                protected override bool Test(Sim a, TeppanyakiGrill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }

                    if (target.Cleanable.NeedsToBeCleaned)
                    {
                        return true;
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim actor, TeppanyakiGrill target, InteractionObjectPair iop)
                {
                    return LocalizeString("CleanUpGrill");
                }
            }

            /// <summary>
            /// Routes to the grill first, then checks the same conditions again, since another sim
            /// may have started cooking or cleaned it during routing.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
                {
                    return false;
                }

                if ((Target.Cleanable.NeedsToBeCleaned == true) && (Target.InUse == false))
                {
                    StandardEntry();
                    BeginCommodityUpdates();

                    EnterStateMachine("Counter", "Enter", "x", "counter");
                    SetParameter("IkSuffix", "");

                    CleanableComponent cc = Target.Cleanable;
                    AnimateSim("Clean");
                    cc.CleanStart(this);
                    // The clean loop runs until the default exit reasons end it. Only after that
                    // is the grill forced clean, so a partial clean still ends fully clean.
                    DoLoop(ExitReason.Default);
                    cc.CleanStop(this);
                    Target.StopStinkVFX();
                    // TGCleanable's ForceClean also stops both effects before the base clean runs.
                    Target.Cleanable.ForceClean();
                    Target.SetGrillGeometryState("default");

                    AnimateSim("Exit");

                    StandardExit();
                    EndCommodityUpdates(true);
                    
                    EventTracker.SendEvent(EventTypeId.kClean, Actor, Target);
                    return true;
                }
                return false;
            }
        }
        #region Trough
        /// <summary>
        /// Immediate interaction that switches the trough look. It is blocked only while a sim is
        /// cooking at the grill.
        /// </summary>
        private sealed class ToggleTrough : ImmediateInteraction<Sim, TeppanyakiGrill>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, TeppanyakiGrill, ToggleTrough>
            {
                protected override bool Test(Sim a, TeppanyakiGrill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, TeppanyakiGrill target, InteractionObjectPair iop)
                {
                    return LocalizeString("ToggleTrough");
                }
            }

            protected override bool Run()
            {
                if( Target.mTroughOn == true)
                {
                    Target.mTroughOn = false;
                }
                else
                {
                    Target.mTroughOn = true;
                }

                // Null reapplies the stored geometry name with the new trough setting. With the
                // grill at stage1, turning the trough on shows "troughstage1".
                Target.SetGrillGeometryState(null);

                return true;
            }
        }
        #endregion

        #region JuggleEggTrick
        /// <summary>
        /// Practice version of the egg trick, with its own animations. It produces no food and does
        /// not touch the burn or quality state.
        /// </summary>
        private sealed class JuggleEggTrick : Interaction<Sim, TeppanyakiGrill>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, TeppanyakiGrill, JuggleEggTrick>
            {
                /// <summary>
                /// Only humans teen or older who pass the motive check may practise. A motive
                /// failure greys the entry out with the mood tooltip.
                /// </summary>
                protected override bool Test(Sim actor, TeppanyakiGrill target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.IsHuman == false)
                    {
                        return false;
                    }

                    if (actor.SimDescription.TeenOrAbove == false)
                    {
                        return false;
                    }

                    if (target.CheckForMotiveFailure(actor))
                    {
                        greyedOutTooltipCallback = () =>
                        {
                            return Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", actor);
                        };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, TeppanyakiGrill target, InteractionObjectPair iop)
                {
                    return LocalizeString("PracticeEggJuggleTrick");
                }
            }

            /// <summary>
            /// Registers the sim as the grill's cook so the shared trick code, the loop delegate
            /// and InteractionCleanup see it. The chef outfit is put on before the state machine
            /// starts.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
                {
                    return false;
                }

                Target.mCookingSim = Actor;

                if (Actor.SkillManager.HasElement(SkillNames.Cooking) == false)
                {
                    Actor.SkillManager.AddElement(SkillNames.Cooking);
                }

                StandardEntry();

                BeginCommodityUpdates();

                Target.ChangeSimToChefOutfit(Actor);

                EnterStateMachine(kStateMachineName, "Enter", "x", "Grill");

                bool success = Target.DoEggTrick(this, "EggLoopsPractice", "EggSuccessPractice");
                if (success == true)
                {
                    AnimateSim("Exit");
                }

                // The commodity update result follows the trick's success. The exit animation also
                // plays only on success.
                EndCommodityUpdates(success);

                StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                base.Target.InteractionCleanup(base.Actor, this);
            }
        }
        #endregion

        #region OnionVolcanoTrick
        /// <summary>
        /// Practice version of the onion trick. It can singe the sim through the shared animation
        /// event handler.
        /// </summary>
        private sealed class OnionVolcano : Interaction<Sim, TeppanyakiGrill>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, TeppanyakiGrill, OnionVolcano>
            {
                protected override bool Test(Sim actor, TeppanyakiGrill target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.IsHuman == false)
                    {
                        return false;
                    }

                    if (actor.SimDescription.TeenOrAbove == false)
                    {
                        return false;
                    }

                    if (target.CheckForMotiveFailure(actor))
                    {
                        greyedOutTooltipCallback = () =>
                        {
                            return Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", actor);
                        };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, TeppanyakiGrill target, InteractionObjectPair iop)
                {
                    return LocalizeString("PracticeOnionVolcano");
                }
            }

            protected override bool Run()
            {
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
                {
                    return false;
                }

                Target.mCookingSim = Actor;

                if (Actor.SkillManager.HasElement(SkillNames.Cooking) == false)
                {
                    Actor.SkillManager.AddElement(SkillNames.Cooking);
                }

                StandardEntry();

                BeginCommodityUpdates();

                // Exit reasons are cleared before the trick so leftover reasons from earlier work
                // do not affect this run.
                Actor.ClearExitReasons();

                Target.ChangeSimToChefOutfit(Actor);

                EnterStateMachine(kStateMachineName, "Enter", "x", "Grill");

                bool success = Target.DoOnionVolcano(this, "OnionStartPractice");
                if (success == true)
                {
                    AnimateSim("Exit");
                }

                EndCommodityUpdates(success);

                StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                base.Target.InteractionCleanup(base.Actor, this);
            }
        }

        #endregion

        #region TGFood
        /// <summary>
        /// Carryable object that reports itself as always in use and adds no interactions at
        /// startup. As a carried item it uses the "plateDinner" model with a route radius of 1.
        /// </summary>
        [Sims3.SimIFace.RuntimeExportAttribute]
        public class TGFood : GameObject, ICarryable
        {
            public const string kPackageName = "TGFood";
            public const string kScriptClass = "Sims3.Store.Objects.TeppanyakiGrill+TGFood";

            private static readonly string sLocalizationKey = "Store/Objects/TGFood";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// This overload joins the key and name directly, without the ":" separator that the
            /// other overload adds.
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }

            public TGFood()
                : base()
            { }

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
                    return true;
                }
            }

            /// <summary>
            /// Placeholder interaction whose test always fails, so it never appears in a menu. Its
            /// Run throws if it is ever invoked.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, TGFood>
            {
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

                public static readonly InteractionDefinition Singleton = new Definition();

                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }

            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 1f;
                }
            }

            public string CarryModelName
            {
                get
                {
                    return "plateDinner";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get { return ProductVersion.BaseGame; }
            }

        }
        #endregion

        /// <summary>
        /// Cleanable component that stops the grill's steam and stink effects before the base class
        /// runs either cleaning path.
        /// </summary>
        public class TGCleanable : CleanableComponent
        {
            private TGCleanable()
            {
            }

            public TGCleanable(TeppanyakiGrill o, CleanableComponent.Tuning tuning)
                : base(o, tuning)
            {

            }

            public override void SelfClean()
            {
                TeppanyakiGrill grill = mScriptObject as TeppanyakiGrill;
                if (grill != null)
                {
                    grill.StopSteamVFX();
                    grill.StopStinkVFX();
                }

                base.SelfClean();
            }

            public override void ForceClean()
            {
                TeppanyakiGrill grill = mScriptObject as TeppanyakiGrill;
                if (grill != null)
                {
                    grill.StopSteamVFX();
                    grill.StopStinkVFX();
                }

                base.ForceClean();
            }
        }
    }
}
