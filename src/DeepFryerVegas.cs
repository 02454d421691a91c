/*
 * Runs a counter-top deep fryer game object. A sim picks a fried dish from the fryer's menu, and
 * the DeepFry interaction drops the food in and runs a timed cooking loop. It then builds a
 * finished-food container from the matching recipe and queues eating, serving or cleanup. Three
 * dishes need an ice cream maker on the same lot: they talk to it through custom EventTracker
 * events, and the fryer's listeners push DeepFry back onto the sim as a continuation. Cooking
 * state, pending and created food indices, prop guids and flags live on the fryer and are shared
 * by the interaction, the listeners and the cooking alarms. Food left done and unattended can burn
 * and start a fire, eating adds indigestion or comfort buffs, and dirt lowers food quality and
 * unlocks CleanUpFryer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.GameObjects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace.CAS;
using BuffManager=Sims3.Gameplay.ActorSystems.BuffManager;
using BuffNames=Sims3.Gameplay.ActorSystems.BuffNames;
using CleanableComponent=Sims3.Gameplay.ObjectComponents.CleanableComponent;
using SkillNames=Sims3.Gameplay.Skills.SkillNames;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// RuntimeExport lets the runtime create the object from script. As an ICounterSurfaceAppliance
    /// it lives on a counter: DeepFry, CleanUpFryer and FrankenSimConverse all route through the
    /// parent Counter and give up when there is none.
    /// </summary>
    [RuntimeExport]
    public class DeepFryerVegas : GameObject, ICounterSurfaceAppliance
    {
        #region Localization

        /// <summary>
        /// Substring(6) drops "Sims3." and the Replace turns dots into slashes, so the key prefix
        /// becomes "Store/CatalogObjects/DeepFryer:" and every fryer string is looked up under it.
        /// </summary>
        static readonly string sLocalizationKey = "Sims3.Store.CatalogObjects".Substring(6).Replace('.', '/') + "/DeepFryer:";

        /// <summary>
        /// Localizes a fryer-specific string by appending the entry name to the shared fryer key
        /// prefix.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Looks up display names in the recipe master list table, so menu text matches the recipe
        /// names the game already uses.
        /// </summary>
        static string LocalizeRecipeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Excel/RecipeMasterList/Data:" + name, parameters);
        }

        #endregion

        #region Buffs

        /// <summary>
        /// Buff instance ids passed straight to BuffManager.AddElement. OnDoneEating chooses
        /// between indigestion and comfort food, and then adds one of the two dish-specific buffs
        /// for the ice cream dishes.
        /// </summary>
        const ulong kBetterWithBaconBuffStore = 11132721365296021504UL;
        const ulong kDeepFriedGoodnessBuffStore = 11132721365296021505UL;
        const ulong kIndigestionBuffStore = 11132721365296021506UL;
        const ulong kComfortFoodBuffStore = 3953034866527551856UL;

        #endregion

        #region Used Events

        /// <summary>
        /// Custom event ids cast to EventTypeId. OnStartup listens for the three "DeepFried..."
        /// ids, while FinishDeepFrying and DeepFry.Run send the "MakeDeepFried..." ids to the
        /// nearest ice cream maker.
        /// </summary>
        const uint kDeepFriedIceCreamEventId                        = 287454016;
        const uint kDeepFriedMapleBaconEventId                      = 287454017;
        const uint kMakeDeepFriedMapleBaconEventId                  = 287454018;
        const uint kDeepFriedIceCreamFritterEventId                 = 287454019;
        const uint kMakeDeepFriedIceCreamEventId                    = 287454020;
        const uint kMakeDeepFriedIceCreamFritterEventId             = 287454021;

        /// <summary>
        /// The fritter, TNS and flavor ids are also custom. The fryer both sends and listens for
        /// the TNS one, so every fryer learns that the one-time notification has already been
        /// shown.
        /// </summary>
        const uint kIceCreamFritterGotIceCreamEventId               = 287454023;
        const uint kShowedInitialTNSEventId                         = 287454024;
        const uint kGetIceCreamFlavorEventId                        = 287454025;
        const uint kInitIceCreamFritterFlavorEventId                = 287454026;

        #endregion

        #region OnAnimationEvent

        /// <summary>
        /// Script event ids fired by the "deepfryer_store" animation state machine. DeepFry
        /// registers each one as a one-shot handler and dispatches them in OnAnimationEvent to swap
        /// props, geometry states and visual effects in time with the animation.
        /// </summary>
        const uint kPickUpFoodEventId                               = 107;
        const uint kFryIceCreamEventId                              = 108;
        const uint kShowFoodInBasketEventId                         = 110;
        const uint kStartOilVFXEventId                              = 301;
        const uint kStopOilVFXEventId                               = 303;
        const uint kDeepFryerFullEventId                            = 310;
        const uint kDeepFryerEmptyEventId                           = 311;
        const uint kStartDropsVFXEventId                            = 900;
        const uint kStopDropsVFXEventId                             = 901;
        const uint kStartFoodSteamVFXEventId                        = 902;
        const uint kStopFoodSteamVFXEventId                         = 903;

        #endregion

        #region Variables

        /// <summary>
        /// Per-sim record of how likely the next fried meal is to cause indigestion. OnDoneEating
        /// keeps one of these for each sim that has eaten from this fryer.
        /// </summary>
        public class SimAteFriedFoodInfo
        {
            public SimAteFriedFoodInfo(Sim sim)
            {
                mSim = sim;
                // A sim's first meal is rolled at the base chance. Each later meal first adds
                // kIndigestionChanceIncrement, so with the defaults the rolls are 25, 35, 45 and
                // so on, until a clamp holds them at 100.
                mIndigestionChance = kIndigestionChance;
            }
            public Sim mSim;
            public float mIndigestionChance;
        }

        /// <summary>
        /// Cooking goes from NotStarted to InProgress when Run starts frying, and to Done when the
        /// loop or the unattended alarm finishes. It returns to NotStarted once the food is taken
        /// out, cleaned up or reset. This state also drives InUse and decides which menu entries
        /// AddInteractions builds.
        /// </summary>
        public enum CookingProcessFryer : byte
        {
            NotStarted,
            InProgress,
            Done,
        }

        /// <summary>
        /// Each enum value, cast to int, is used directly as an index into DeepFryerFoodItems.
        /// </summary>
        public enum FryerFoodType
        {
            FriedCandyBar,
            FrenchFriedDog,
            FriedOnionRings,
            FriedChicken,
            FriedTurkey,
            FriedFish,
            FriedCheese,
            FriedBurrito,
            FriedBacon,
            DeepFriedIceCream,
            DeepFriedMapleBaconIceCream,
            FriedIceCreamFritter
        }

        /// <summary>
        /// One menu dish. mName is the recipe key used for recipe lookup, prop names and labels.
        /// mNeedsIceCreamMachine hides the dish unless an ice cream maker is on the lot and makes
        /// it eat-only. mMakeIceCreamFirst means a cone must exist before frying starts.
        /// </summary>
        public class DeepFryerFoodItem
        {
            public DeepFryerFoodItem(FryerFoodType foodType, string name, bool needsIceCreamMachine, bool makeIceCreamFirst)
            {
                mFoodType = foodType;
                mName = name;
                mNeedsIceCreamMachine = needsIceCreamMachine;
                mMakeIceCreamFirst = makeIceCreamFirst;
            }
            public FryerFoodType mFoodType;
            public string mName;
            public bool mNeedsIceCreamMachine;
            public bool mMakeIceCreamFirst;
        }

        /// <summary>
        /// The entries must stay in FryerFoodType order, because the code indexes this array with
        /// (int)FryerFoodType. The maple bacon entry reuses the "FriedBacon" name, so its recipe
        /// lookup, food prop and default label are those of fried bacon. Only the menu in
        /// AddInteractions swaps in its own display name.
        /// </summary>
        public static DeepFryerFoodItem[] DeepFryerFoodItems = new DeepFryerFoodItem[]
        {
            new DeepFryerFoodItem(FryerFoodType.FriedCandyBar, "FriedCandyBar", false, false),
            new DeepFryerFoodItem(FryerFoodType.FrenchFriedDog, "FrenchFriedDog", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedOnionRings, "FriedOnionRings", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedChicken, "FriedChicken",  false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedTurkey, "FriedTurkey", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedFish, "FriedFish", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedCheese, "FriedCheese", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedBurrito, "FriedBurrito", false, false),
            new DeepFryerFoodItem(FryerFoodType.FriedBacon, "FriedBacon", false, false),

            new DeepFryerFoodItem(FryerFoodType.DeepFriedIceCream, "DeepFriedIceCream", true, true),
            new DeepFryerFoodItem(FryerFoodType.DeepFriedMapleBaconIceCream, "FriedBacon", true, false),
            new DeepFryerFoodItem(FryerFoodType.FriedIceCreamFritter, "FriedFritter", true, false),
        };

        /// <summary>
        /// Measured in sim minutes. It bounds the cooking loop in DeepFryDelegate and is the delay
        /// for each of the two unattended-cooking alarms.
        /// </summary>
        [Tunable, TunableComment("Duration time of the Deep fry interaction, this is the total time the deep fryer will take to cook, GPE default 60.0f")]
        static float kDeepFryingDuration = 30.0f;

        /// <summary>
        /// A percentage chance, to which FireStart adds mFireBonusPerSim before rolling.
        /// </summary>
        [Tunable, TunableComment("chance that object will catch fire if left unattended, GPE default 40.0f")]
        static float kFryerFireChance = 40.0f;

        /// <summary>
        /// Both fields hold an index into DeepFryerFoodItems, or -1 for none. FoodToCreate is the
        /// dish being made now, and FoodCreated is the last finished dish, which OnDoneEating reads
        /// to pick buffs.
        /// </summary>
        private int mFoodCreatedType = -1;
        private int mFoodToCreateType = -1;

        /// <summary>
        /// The ice cream cone prop carried in from the ice cream maker, or created for deep fried
        /// ice cream. It is consumed and destroyed during the fry animation.
        /// </summary>
        public ObjectGuid mConeGuid = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// The food prop shown in the fryer basket. Cleanup destroys whatever this guid points to.
        /// </summary>
        public ObjectGuid mFoodGuid = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Material for the finished food props: "Burnt" when mSpoiledFryer was set before plating,
        /// otherwise "Default".
        /// </summary>
        public string mFoodMaterial = "Default";

        /// <summary>
        /// Added once to every actor on the lot when a fryer is first placed while an ice cream
        /// maker is present.
        /// </summary>
        [Tunable, TunableComment("Deep Fryer/Ice CreamMaker combo Lifetime Happiness Points: 0.0 - ?  Description:  Lifetime Happiness Points given to household sims when both Deep Fryer and Ice Cream maker are placed on the same lot.")]
        static float kDeepFryer_IceCreamMaker_LHP_Bonus = 500;

        [Tunable, TunableComment("Chance of getting indigestion: 0.0 - Up100.0  Description:  Percentage chance that sim will get indigestion from eating deep fried food.")]
        static float kIndigestionChance = 25;

        [Tunable, TunableComment("Chance of getting indigestion added percentage: 0.0 - 100.0  Description:  Amount added to the percentage chance that sim will get indigestion every time sim eats fried food.")]
        static float kIndigestionChanceIncrement = 10f;

        [Tunable, TunableComment("Amount to add to cooking sim Fun motive after cooking: 0.0 - 100.0  Description:  Amount to add to cooking sim Fun motive after cooking.")]
        static float kFunIncrementForCooking = 10f;

        [Tunable, TunableComment("Amount to add to cooking sim CookingSkill after cooking: 0.0 - 100.0  Description:  Amount to add to cooking sim CookingSkill after cooking.")]
        static float kCookingSkillIncrementForCooking = 30f;

        /// <summary>
        /// The fryer's position in its cooking cycle. It is read by the menu builder, by InUse, by
        /// the alarms and by every interaction's Test.
        /// </summary>
        private CookingProcessFryer mCookingProcess = CookingProcessFryer.NotStarted;
        /// <summary>
        /// Stored per fryer. Every handler checks that the event's target is this fryer, because
        /// other fryers register the same ids.
        /// </summary>
        public EventListener mIceCreamEventListener;
        public EventListener mMapleBaconIceCreamEventListener;
        public EventListener mDoneEatingEventListener;
        public EventListener mFriedIceCreamFritterEventListener;
        public EventListener mFriedIceCreamFritterGotIceCreamEventListener;
        public EventListener mShowedInitialTNSEventListener;
        public EventListener mGetIceCreamFlavorEventListener;

        /// <summary>
        /// Only one cooking or fire alarm exists at a time. StartCookingAlarm removes the old alarm
        /// before adding a new one.
        /// </summary>
        public AlarmHandle mCookingProcessAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Set at the start of every DeepFry run. DeepFryDelegate measures elapsed sim minutes from
        /// it.
        /// </summary>
        DateAndTime mLastUsed;

        /// <summary>
        /// Grows by one entry for each new sim seen in OnDoneEating. Lookups are linear over the
        /// list.
        /// </summary>
        public List<SimAteFriedFoodInfo> mSimAteFriedFoodList = new List<SimAteFriedFoodInfo>();

        /// <summary>
        /// Each effect handle is null while its effect is not playing, so the Start methods can
        /// tell whether to create a new effect.
        /// </summary>
        VisualEffect mOilFXHandle;
        VisualEffect mStinkVFXHandle;
        VisualEffect mDropsFXHandle;
        VisualEffect mFoodSteamFXHandle;

        /// <summary>
        /// Remembers the serve-versus-eat choice from the menu. A later continuation run, whose
        /// definition has no food item, restores mIsServing from it.
        /// </summary>
        bool mServeFood;
        /// <summary>
        /// Set when done food has sat unattended, or when GetFoodQuality scores -7 or lower. While
        /// it is set, the plated food is burnt and FinishDeepFrying queues cleanup instead of
        /// eating.
        /// </summary>
        bool mSpoiledFryer;

        /// <summary>
        /// Static, so it is shared by every fryer in the world. It is set once the combo
        /// notification has been shown, and cleared again when the world quits.
        /// </summary>
        protected static bool mShowedInitialTNS = false;

        // TNS handling for one time event

        float mFireBonusPerSim;

        /// <summary>
        /// The finished-food container built from the recipe. The sim holds it, and
        /// FinishDeepFrying hands it to the next interaction.
        /// </summary>
        public IFoodContainer mFoodContainer;
        public bool mIsServing;
        /// <summary>
        /// mCameFromICM marks a run started by the ice cream maker's event. mMadeIceCreamFirst
        /// marks that the ice cream step is already done, so Run does not ask the maker again.
        /// </summary>
        public bool mCameFromICM;
        public bool mMadeIceCreamFirst;
        /// <summary>
        /// The sim whose cooking skill GetFoodQuality reads. DeepFry.Run sets it before any quality
        /// is computed.
        /// </summary>
        public Sim mCookingSim;
        /// <summary>
        /// Set by AddInteractions when it offers "Continue Cooking", so that Run resumes the batch
        /// instead of cleaning it up.
        /// </summary>
        public bool mIsContinuing;

        /// <summary>
        /// The last flavor name reported by the ice cream maker. A "flavorSpoiled" flavor sets
        /// mIceCreamSpoiled, which lowers quality for the ice cream dishes.
        /// </summary>
        public string mIceCreamFlavor;
        public bool mIceCreamSpoiled;

        public static string kIceCreamConeName = "IceCreamConeStore";

        private static CleanableComponent.Tuning kCleanableTuning = new CleanableComponent.Tuning();

        /// <summary>
        /// mThingToEat is the food inside the container, kept hidden until the pick-up animation
        /// event. mContinuationFood and mContinuationFoodType remember the prop and dish from an
        /// interrupted fry so that a later run can finish it.
        /// </summary>
        protected GameObject mThingToEat;
        protected GameObject mContinuationFood;
        protected int mContinuationFoodType = -1;

        /// <summary>
        /// Matched as a substring of object instance names to find ice cream makers on the lot.
        /// </summary>
        private static string sIceCreamMakerName = "CreamMaker";

        /// <summary>
        /// Every bit set. CreateProp gets this for each prop, so product version does not limit
        /// which prop is made.
        /// </summary>
        private const ProductVersion kAllProductVersions = (ProductVersion)uint.MaxValue;

        #endregion

        #region Code

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Maps the stored index back to its table entry. Any negative index gives null.
        /// </summary>
        private DeepFryerFoodItem FoodToCreate
        {
            get
            {
                if (mFoodToCreateType < 0)
                {
                    return null;
                }
                return DeepFryerFoodItems[mFoodToCreateType];
            }
        }

        private DeepFryerFoodItem FoodCreated
        {
            get
            {
                if (mFoodCreatedType < 0)
                {
                    return null;
                }
                return DeepFryerFoodItems[mFoodCreatedType];
            }
        }

        /// <summary>
        /// Virtual, so a derived class can supply a different dirt tuning to the CleanableComponent
        /// added in OnStartup.
        /// </summary>
        public virtual CleanableComponent.Tuning CleanableTuning
        {
            get
            {
                return kCleanableTuning;
            }
        }

        public override void OnStartup()
        {
            // Uses "FriedCandyBar", the first table entry, as a probe. If no recipe by that name
            // is registered yet, the store recipe sheet is loaded, so the sheet is not loaded
            // twice when several fryers start up.
            var recipeFile = XmlDbData.ReadData("RecipeMasterList_store");
            if (recipeFile != null)
            {
                // If the recipe for the foodtype is not loaded yet, load them from the RecipeMasterList_store Xml. 
                Recipe recipe;
                if (!Recipe.NameToRecipeHash.TryGetValue(DeepFryerFoodItems[0].mName, out recipe))
                {
                    Recipe.LoadRecipeData(recipeFile, true);
                }
            }

            mDoneEatingEventListener = null;
            // Adding the cleanable component here is what makes Cleanable, DirtyLevel and
            // NeedsToBeCleaned available to the rest of the class.
            AddComponent<CleanableComponent>(new object[] { this.CleanableTuning });

            // All three ice-cream-maker completion events go to OnDeepFry, which tells them apart
            // by event id.
            mIceCreamEventListener = EventTracker.AddListener((EventTypeId)kDeepFriedIceCreamEventId, new ProcessEventDelegate(OnDeepFry));
            mMapleBaconIceCreamEventListener = EventTracker.AddListener((EventTypeId)kDeepFriedMapleBaconEventId, new ProcessEventDelegate(OnDeepFry));
            mFriedIceCreamFritterEventListener = EventTracker.AddListener((EventTypeId)kDeepFriedIceCreamFritterEventId, new ProcessEventDelegate(OnDeepFry));

            mFriedIceCreamFritterGotIceCreamEventListener = EventTracker.AddListener((EventTypeId)kIceCreamFritterGotIceCreamEventId, new ProcessEventDelegate(OnFritterGotIceCream));

            mShowedInitialTNSEventListener = EventTracker.AddListener((EventTypeId)kShowedInitialTNSEventId, new ProcessEventDelegate(OnShowedInitialTNS));
            mGetIceCreamFlavorEventListener = EventTracker.AddListener((EventTypeId)kGetIceCreamFlavorEventId, new ProcessEventDelegate(OnGetIceCreamFlavor));
            // This handler clears the static TNS flag, so the combo notification can show again in
            // the next loaded world.
            World.OnWorldQuitEventHandler += new EventHandler(this.OnWorldQuitEventHandler);
            AddInteraction(DeepFry.Singleton);
            AddInteraction(CleanUpFryer.Singleton);
            AddInteraction(FrankenSimConverse.Singleton);
            // Fires for every object placed on any lot. OnPlacedInWorldHandler filters for this
            // fryer itself.
            World.OnObjectPlacedInLotEventHandler += OnPlacedInWorldHandler;
        }

        /// <summary>
        /// Returns the fryer to an empty, idle state. It cancels any cooking or fire alarm,
        /// destroys the basket food prop, shows the empty geometry and stops all four effects.
        /// Reset, dispose, destroy, the fire roll and several DeepFry exits call it. It leaves the
        /// pending food type, flags and container untouched.
        /// </summary>
        public void Cleanup()
        {
            mCookingProcess = CookingProcessFryer.NotStarted;

            if (mCookingProcessAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mCookingProcessAlarm);
                mCookingProcessAlarm = AlarmHandle.kInvalidHandle;
            }
            
            if (mFoodGuid != ObjectGuid.InvalidObjectGuid)
            {
                GameObject food = GameObject.GetObject(mFoodGuid);
                if (food != null)
                {
                    food.UnParent();
                    food.Destroy();
                }
            }

            SetGeometryState("empty");

            StopOilVFX();
            StopStinkVFX();

            StopDropsVFX();
            StopFoodSteamVFX();
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            Cleanup();
            base.DoReset(resetInformation);
        }

        public override void Dispose()
        {
            Cleanup();
            base.Dispose();
        }

        public override void Destroy()
        {
            Cleanup();
            base.Destroy();
        }

        /// <summary>
        /// Grants the combo bonus when this fryer is placed on a lot that already has an uncharred
        /// ice cream maker. It runs only while the shared static flag is unset.
        /// </summary>
        private void OnPlacedInWorldHandler(object sender, EventArgs e)
        {
            World.OnObjectPlacedInLotEventArgs eventArgs = e as World.OnObjectPlacedInLotEventArgs;
            GameObject thisMachine = GameObject.GetObject(eventArgs.ObjectId);
            if ((thisMachine == this) && (!mShowedInitialTNS) && IceCreamMakerInRange())
            {
                // Every actor on the lot gets the lifetime happiness bonus. Only the first one
                // shows the notification and sends the TNS event that tells other fryers to stop
                // offering it.
                List<Sim> actorsToInformAndNotify = base.LotCurrent.GetAllActors();
                bool hasShownTNS = false;

                foreach (Sim sim in actorsToInformAndNotify)
                {
                    sim.SimDescription.IncrementLifetimeHappiness(kDeepFryer_IceCreamMaker_LHP_Bonus);
                    if ((sim != null) && (!hasShownTNS))
                    {
                        String householdNotification = LocalizeString(false, "SeriousHomeChefs", new object[] { LotCurrent.Household.Name, kDeepFryer_IceCreamMaker_LHP_Bonus });
                        sim.ShowTNSIfSelectable(householdNotification, StyledNotification.NotificationStyle.kSimTalking);
                        hasShownTNS = true;
                        EventTracker.SendEvent((EventTypeId)kShowedInitialTNSEventId, sim);
                    }
                }
                mShowedInitialTNS = true;
            }
        }

        private void OnWorldQuitEventHandler(object sender, EventArgs e)
        {
            mShowedInitialTNS = false;
        }

        /// <summary>
        /// Routes the actor to this fryer through its parent counter and returns the routing
        /// result. When the fryer is not on a counter it returns false without routing. Exit
        /// reasons are cleared first, so an earlier cancel or failure does not stop the route.
        /// </summary>
        public bool RouteAndCheckInUse(Sim actor)
        {
            Counter counter = this.Parent as Counter;
            if (counter != null)
            {
                actor.ClearExitReasons();
                return SurfaceUtil.RouteToObjectOnSurface(counter, actor, this);
            }
            return false;
        }

        /// <summary>
        /// Alarm callback for food left cooking unattended. It marks the food done and arms a
        /// second alarm of the same length that runs FireStart. With the default 30 minutes, the
        /// food is done after 30 sim minutes and the fire check comes 30 minutes later.
        /// </summary>
        private void CookingProcessFinished()
        {
            mCookingProcess = CookingProcessFryer.Done;
            mMadeIceCreamFirst = false;
            StartCookingAlarm(true);
        }

        /// <summary>
        /// With fire set to true the alarm runs FireStart; with false it runs
        /// CookingProcessFinished. Both wait kDeepFryingDuration sim minutes and are deleted on
        /// reset.
        /// </summary>
        private void StartCookingAlarm(bool fire)
        {
            if (mCookingProcessAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveCookingAlarm();
            }

            if (fire)
            {
                mCookingProcessAlarm = base.AddAlarm(kDeepFryingDuration, TimeUnit.Minutes, FireStart, "Cooking Alarm", AlarmType.DeleteOnReset);
            }
            else
            {
                mCookingProcessAlarm = base.AddAlarm(kDeepFryingDuration, TimeUnit.Minutes, CookingProcessFinished, "Fryer Fire Alarm", AlarmType.DeleteOnReset);
            }
        }

        /// <summary>
        /// Runs only the fire check when the food is still done, meaning nobody has taken it out.
        /// The fryer is then marked spoiled, so the food is plated burnt, and the roll may set it
        /// on fire and clear its contents.
        /// </summary>
        private void FireStart()
        {
            RemoveCookingAlarm();

            if (mCookingProcess == CookingProcessFryer.Done)
            {
                mSpoiledFryer = true;

                // Example: a Brave sim with cooking level 2 gives 40 + 30 - 10 = 60 percent. A
                // Coward at level 4 gives 40 - 30 - 20 = -10.
                if (RandomUtil.RandomChance(kFryerFireChance + mFireBonusPerSim) == true)
                {
                    FireManager.AddFire(this);
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// Works out the sim's adjustment to the fire chance. One group of traits adds 30 and
        /// another subtracts 30, so a sim with traits from both groups nets 0. Every cooking level
        /// subtracts a further 5.
        /// </summary>
        private void SetFireBonusForSim(Sim sim)
        {
            mFireBonusPerSim = 0.0f;
            if (sim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Brave, TraitNames.Handy, TraitNames.Neurotic, TraitNames.Daredevil }))
            {
                mFireBonusPerSim += 30f;
            }

            if (sim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Genius, TraitNames.Romantic, TraitNames.Coward }))
            {
                mFireBonusPerSim -= 30f;
            }
            mFireBonusPerSim -= (sim.SkillManager.GetSkillLevel(SkillNames.Cooking) * 5);
        }

        private void RemoveCookingAlarm()
        {
            if (mCookingProcessAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mCookingProcessAlarm);
                mCookingProcessAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Passing true adds dirt to the fryer and to its counter, and switches to the dirty
        /// material and stink effect once cleaning is needed. Passing false restores the default
        /// material and stops the stink.
        /// </summary>
        private void SetFryerDirty(bool dirty, Sim actor)
        {
            if (dirty == true)
            {
                if (this.IsCleanable == true)
                {
                    Cleanable.DirtyInc(actor);
                }

                Counter counter = this.Parent as Counter;
                if (counter != null)
                {
                    if (counter.IsCleanable == true)
                    {
                        counter.Cleanable.DirtyInc(actor);
                    }
                }

                if (this.Cleanable.NeedsToBeCleaned == true)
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
        /// Creates the stink effect on first use. If the effect is already running it returns, so
        /// repeated dirtying does not restart it.
        /// </summary>
        public void StartStinkVFX()
        {
            if (mStinkVFXHandle == null)
            {
                mStinkVFXHandle = VisualEffect.Create("store_deepFryer_stink");
            }
            else if (mStinkVFXHandle.HasEffectStarted() == true)
            {
                return;
            }

            if (mStinkVFXHandle != null)
            {
                mStinkVFXHandle.ParentTo(this, Slots.Prop_Counter_Fx);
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
        /// The oil, drops and food-steam starters do nothing while their handle already exists, so
        /// repeated animation events never stack effects. Their Stop methods dispose the handle and
        /// null it so the effect can be started again.
        /// </summary>
        private void StartOilVFX()
        {
            if (mOilFXHandle == null)
            {
                mOilFXHandle = VisualEffect.Create("store_deepFryer_bubbling");
                if (mOilFXHandle != null)
                {
                    mOilFXHandle.ParentTo(this, Slots.Prop_Counter_Fx);
                    mOilFXHandle.Start();
                }
            }
        }

        private void StopOilVFX()
        {
            if (mOilFXHandle != null)
            {
                mOilFXHandle.Stop();
                mOilFXHandle.Dispose();
                mOilFXHandle = null;
            }
        }

        private void StartDropsVFX()
        {
            if (mDropsFXHandle == null)
            {
                mDropsFXHandle = VisualEffect.Create("store_deepFryer_drops");
                if (mDropsFXHandle != null)
                {
                    mDropsFXHandle.ParentTo(this, Slots.Prop_Counter_Fx);
                    mDropsFXHandle.Start();
                }
            }
        }

        private void StopDropsVFX()
        {
            if (mDropsFXHandle != null)
            {
                mDropsFXHandle.Stop();
                mDropsFXHandle.Dispose();
                mDropsFXHandle = null;
            }
        }

        private void StartFoodSteamVFX()
        {
            if (mFoodSteamFXHandle == null)
            {
                mFoodSteamFXHandle = VisualEffect.Create("store_deepFryer_foodSteam");
                if (mFoodSteamFXHandle != null)
                {
                    mFoodSteamFXHandle.ParentTo(this, Slots.Prop_Counter_Fx);
                    mFoodSteamFXHandle.Start();
                }
            }
        }

        private void StopFoodSteamVFX()
        {
            if (mFoodSteamFXHandle != null)
            {
                mFoodSteamFXHandle.Stop();
                mFoodSteamFXHandle.Dispose();
                mFoodSteamFXHandle = null;
            }
        }

        /// <summary>
        /// Called once the food is plated and the sim holds the container. Maple bacon and fritter
        /// dishes go back to the nearest ice cream maker through an event. Every other dish queues
        /// a continuation on the sim: a call to meal for everyone on the lot, eating the held food,
        /// or cleaning up the container if the fryer spoiled it. The cook then gets fun and cooking
        /// skill points.
        /// </summary>
        private void FinishDeepFrying(Sim actor)
        {
            if (mFoodContainer != null)
            {
                // Deep fried ice cream has mMakeIceCreamFirst set, so it skips this branch and is
                // eaten or served like the plain dishes.
                if ((FoodToCreate != null) && (FoodToCreate.mNeedsIceCreamMachine == true) && (FoodToCreate.mMakeIceCreamFirst == false))
                {
                    switch (FoodToCreate.mFoodType)
                    {
                        case FryerFoodType.DeepFriedMapleBaconIceCream:
                            EventTracker.SendEvent((EventTypeId)kMakeDeepFriedMapleBaconEventId, actor, this.GetClosestIceCreamMaker(actor));
                            break;
                        case FryerFoodType.FriedIceCreamFritter:
                            EventTracker.SendEvent((EventTypeId)kMakeDeepFriedIceCreamFritterEventId, actor, this.GetClosestIceCreamMaker(actor));
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    if (mSpoiledFryer == false)
                    {
                        if (mIsServing == true)
                        {
                            // A served meal calls every actor on the lot to the container through
                            // a user-directed CallToMeal instance.
                            List<Sim> slot = actor.LotCurrent.GetAllActors();
                            ServingContainerGroup.CallToMeal.Definition interactionDefinition = new ServingContainerGroup.CallToMeal.Definition(slot, string.Empty, new string[0]);
                            InteractionInstance instance = interactionDefinition.CreateInstance((IGameObject)mFoodContainer, (IActor)actor,
                                new InteractionPriority(InteractionPriorityLevel.UserDirected), true, true);
                            actor.InteractionQueue.PushAsContinuation(instance, false);
                        }
                        else
                        {
                            actor.InteractionQueue.PushAsContinuation(EatHeldFood.Singleton, mFoodContainer as GameObject, false);
                        }
                    }
                    else
                    {
                        actor.InteractionQueue.PushAsContinuation(ServingContainer.ServingContainer_CleanUp.Singleton, mFoodContainer as GameObject, false);
                    }
                }

                // Fun is raised by the tunable amount. The cooking skill is added first when the
                // sim lacks it, because skill points cannot go to a missing skill.
                actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + kFunIncrementForCooking);
                if (actor.SkillManager.HasElement(SkillNames.Cooking) == false)
                {
                    actor.SkillManager.AddElement(SkillNames.Cooking);
                }
                actor.SkillManager.AddSkillPoints(SkillNames.Cooking, kCookingSkillIncrementForCooking);
            }
        }

        /// <summary>
        /// Runs on every fryer when any fryer shows the combo notification. Setting the shared flag
        /// stops further notifications, and the listener removes itself because it is only needed
        /// once.
        /// </summary>
        private ListenerAction OnShowedInitialTNS(Event e)
        {
            mShowedInitialTNS = true;
            return ListenerAction.Remove;
        }

        /// <summary>
        /// Stores the flavor name from the reported ice cream object and marks it spoiled for the
        /// "flavorSpoiled" name. It stays registered so that later batches get fresh flavors.
        /// </summary>
        private ListenerAction OnGetIceCreamFlavor(Event e)
        {
            GameObject iceCreamFlavorGameObject = (GameObject)e.TargetObject;
            if (iceCreamFlavorGameObject != null)
            {
                if (iceCreamFlavorGameObject.NameComponent != null)
                {
                    mIceCreamFlavor = iceCreamFlavorGameObject.NameComponent.Name;
                    if (mIceCreamFlavor == "flavorSpoiled")
                    {
                        mIceCreamSpoiled = true;
                    }
                    else
                    {
                        mIceCreamSpoiled = false;
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Handles an ice cream maker finishing its part of a fried ice cream dish. For this fryer
        /// it routes the sim back, sets the pending dish from the event id, discards any batch in
        /// progress and pushes a DeepFry continuation. That continuation has no menu food item, so
        /// Run falls back to the pending dish.
        /// </summary>
        ListenerAction OnDeepFry(Event e)
        {
            if ((e.TargetObject == this) && (e.Actor != null))
            {
                // mCameFromICM tells Run the cone is already in hand. Serving is turned off
                // because ice cream dishes are eat-only.
                mCameFromICM = true;
                mIsServing = false;
                mServeFood = false;
                Sim sim = e.Actor as Sim;
                RouteAndCheckInUse(sim);
                // CheckAndCleanupCarry returns false when the sim was cancelled or moved too far
                // away. In that case it also destroys what the sim holds, and no continuation is
                // queued.
                if (CheckAndCleanupCarry(sim, false))
                {
                    switch (e.Id)
                    {
                        case (EventTypeId)kDeepFriedIceCreamEventId:
                            mFoodToCreateType = (int)FryerFoodType.DeepFriedIceCream;
                            break;
                        case (EventTypeId)kDeepFriedMapleBaconEventId:
                            mFoodToCreateType = (int)FryerFoodType.DeepFriedMapleBaconIceCream;
                            break;
                        case (EventTypeId)kDeepFriedIceCreamFritterEventId:
                            mFoodToCreateType = (int)FryerFoodType.FriedIceCreamFritter;
                            break;
                        default:
                            return ListenerAction.Keep;
                    }
                    DeepFryerVegas deepFryer = (DeepFryerVegas)e.TargetObject;
                    if (this.mCookingProcess != CookingProcessFryer.NotStarted)
                    {
                        deepFryer.Cleanup();
                        deepFryer.mCookingProcess = CookingProcessFryer.NotStarted;
                    }
                    InteractionInstance instance = DeepFry.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                    sim.InteractionQueue.PushAsContinuation(instance, false);
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Fired after the fritter has come back from the ice cream maker. The container's food is
        /// replaced with the finished fritter recipe. If the food was burnt, the new food is burnt
        /// again and given the current food material. Events aimed at other fryers are ignored.
        /// </summary>
        ListenerAction OnFritterGotIceCream(Event e)
        {
            Recipe recipe;
            if ((e.TargetObject == this) && Recipe.NameToRecipeHash.TryGetValue("FriedIceCreamFritter", out recipe))
            {
                bool foodIsBurnt = false;
                ServingContainer serving = this.mFoodContainer as ServingContainer;
                if (serving != null)
                {
                    if (serving.CookingProcess.FoodState == FoodCookState.Burnt)
                    {
                        foodIsBurnt = true;
                    }
                }

                ((ServingContainer)this.mFoodContainer).DestroyContainedFood();
                mFoodToCreateType = (int)FryerFoodType.FriedIceCreamFritter;
                mFoodContainer.CreateFinishedFoodFromRecipe(recipe, Recipe.MealQuantity.Single, GetFoodQuality(), 0, (Sim)e.Actor, false);

                if (foodIsBurnt)
                {
                    serving = this.mFoodContainer as ServingContainer;
                    FoodProp food = serving.GetContainedFood();
                    if (food != null)
                    {
                        serving.CookingProcess.FoodState = FoodCookState.Burnt;
                        serving.FoodCookStateChanged(serving.CookingProcess.FoodState);
                        World.ObjectSetMaterial(food.ObjectId, mFoodMaterial, 0);
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Runs for the next meal-eating event after a fryer batch. Nothing here checks which food
        /// was eaten. It rolls indigestion or comfort food from the sim's running chance, then adds
        /// a dish buff based on FoodCreated. The listener removes itself and clears its field, so
        /// the next DeepFry run registers a fresh one.
        /// </summary>
        ListenerAction OnDoneEating(Event e)
        {
            if (e.Actor != null)
            {
                SimAteFriedFoodInfo ateFriedFoodInfo = null;
                // Looks for the eater's existing record. A repeat eater's chance goes up by the
                // increment, capped at 100, before the roll, while a first-time eater rolls at the
                // base chance.
                foreach (SimAteFriedFoodInfo current in mSimAteFriedFoodList)
                {
                    if (current.mSim == e.Actor)
                    {
                        current.mIndigestionChance += kIndigestionChanceIncrement;
                        if (current.mIndigestionChance > 100f)
                        {
                            current.mIndigestionChance = 100f;
                        }
                        ateFriedFoodInfo = current;
                        break;
                    }
                }
                if (ateFriedFoodInfo == null)
                {
                    ateFriedFoodInfo = new SimAteFriedFoodInfo(e.Actor as Sim);
                    mSimAteFriedFoodList.Add(ateFriedFoodInfo);
                }

                if (RandomUtil.RandomChance(ateFriedFoodInfo.mIndigestionChance) == true)
                {
                    e.Actor.BuffManager.AddElement(kIndigestionBuffStore, Origin.None);
                }
                else
                {
                    e.Actor.BuffManager.AddElement(kComfortFoodBuffStore, Origin.None);
                }
            }

            if (FoodCreated != null)
            {
                Recipe recipe;

                // A vegetarian who ate a dish whose recipe is not vegetarian gets the
                // not-vegetarian buff, and the special dish buff is skipped.
                if ((e.Actor.TraitManager.HasElement(TraitNames.Vegetarian) == true) && (Recipe.NameToRecipeHash.TryGetValue(FoodCreated.mName, out recipe) == true) &&
                    (recipe != null) && (recipe.IsVegetarian == false))
                {
                    e.Actor.BuffManager.AddElement(BuffNames.NotVegetarian, Origin.FromObject);
                    mDoneEatingEventListener = null;
                    return ListenerAction.Remove;
                }

                switch (FoodCreated.mFoodType)
                {
                    case FryerFoodType.DeepFriedIceCream:
                    case FryerFoodType.FriedIceCreamFritter:
                        e.Actor.BuffManager.AddElement(kDeepFriedGoodnessBuffStore, Origin.None);
                        break;
                    case FryerFoodType.DeepFriedMapleBaconIceCream:
                        e.Actor.BuffManager.AddElement(kBetterWithBaconBuffStore, Origin.None);
                        break;
                    default:
                        break;
                }
            }

            mDoneEatingEventListener = null;
            return ListenerAction.Remove;
        }

        /// <summary>
        /// A burning or charred fryer reports not in use, so fire and repair handling can reach it.
        /// An active or finished batch reports in use even when no sim holds the fryer. Otherwise
        /// the base object's usage decides.
        /// </summary>
        public override bool InUse
        {
            get
            {
                if (FireManager.IsObjectBurning(this) == true)
                {
                    return false;
                }
                else if (Charred == true)
                {
                    return false;
                }
                else if (mCookingProcess != CookingProcessFryer.NotStarted)
                {
                    return true;
                }
                else
                {
                    return BaseInUse;
                }
            }
        }

        /// <summary>
        /// Exposes the base usage check alone, without the cooking-state override, so Test can tell
        /// whether a sim is actually holding the fryer.
        /// </summary>
        private bool BaseInUse
        {
            get
            {
                return base.InUse;
            }
        }

        /// <summary>
        /// Score = cooking level - 3 - DirtyLevel / 5 (truncated). Higher scores are better: -1 is
        /// Outstanding and -7 is Bad. Any score of 0 or more is Outstanding, and any score below -7
        /// is Putrid. For example, DirtyLevel 0 with skill 0 gives -3, which is Great; DirtyLevel
        /// 10 with skill 1 gives 1 - 3 - 2 = -4, which is Nice. mCookingSim must be set before
        /// this is called.
        /// </summary>
        private Quality GetFoodQuality()
        {
            Quality quality;
            // The cast truncates toward zero, so DirtyLevel 14 gives 2.8, then 2, then a penalty
            // of -2.
            int num = -(int)(Cleanable.DirtyLevel / 5f);
            int cookingSkill = mCookingSim.SkillManager.GetSkillLevel(SkillNames.Cooking);

            num += (cookingSkill - 3);

            if (mFoodContainer != null)
            {
                ServingContainer serving = this.mFoodContainer as ServingContainer;
                if (serving != null)
                {
                    if (serving.CookingProcess.FoodState == FoodCookState.Burnt)
                    {
                        // Burnt food returns Horrifying at once. This skips the flag resets
                        // further down, so mIceCreamSpoiled and mSpoiledFryer keep their values.
                        return Quality.Horrifying;
                    }
                }
            }

            // A spoiled flavor only matters for dishes that need the ice cream maker. A score
            // above -6 drops straight to Bad. A score of -6 or lower loses 2 more, so -6 becomes
            // -8, which lands on Putrid.
            if ((FoodToCreate != null) && (FoodToCreate.mNeedsIceCreamMachine == true) && (mIceCreamSpoiled == true))
            {
                if (num > -6)
                {
                    return Quality.Bad;
                }
                num -= 2;
            }

            // Both flags are cleared once a real quality is computed. The -7 and Putrid results
            // set mSpoiledFryer again, so the caller plates them burnt.
            mIceCreamSpoiled = false;

            mSpoiledFryer = false;
            switch (num)
            {
                case -1:
                    {
                        quality = Quality.Outstanding;
                        return quality;
                    }
                case -2:
                    {
                        quality = Quality.Excellent;
                        return quality;
                    }
                case -3:
                    {
                        quality = Quality.Great;
                        return quality;
                    }
                case -4:
                    {
                        quality = Quality.Nice;
                        return quality;
                    }
                case -5:
                    {
                        quality = Quality.Normal;
                        return quality;
                    }
                case -6:
                    {
                        quality = Quality.Poor;
                        return quality;
                    }
                case -7:
                    {
                        quality = Quality.Bad;
                        this.mSpoiledFryer = true;
                        return quality;
                    }
            }

            if (num >= 0)
            {
                quality = Quality.Outstanding;
            }
            else
            {
                quality = Quality.Putrid;
                this.mSpoiledFryer = true;
            }
            return quality;
        }

        /// <summary>
        /// Returns true when the sim may carry on: not forced, and none of the cancel,
        /// stage-complete or too-far exit reasons are set. Otherwise it ends any carry, destroys
        /// the cone and everything in both hands, clears the ice cream flags and returns false.
        /// </summary>
        private bool CheckAndCleanupCarry(Sim actor, bool force)
        {
            if ((force == true) || ((actor.ExitReason & (ExitReason.Canceled | ExitReason.StageComplete | ExitReason.MaxSituationDistance)) != ExitReason.None))
            {
                if (actor.CarryStateMachine != null)
                {
                    CarrySystem.ExitCarry(actor);
                }

                // A cone in the right hand is recorded first, so the destroy below can find it
                // through mConeGuid even when it was not tracked yet.
                GameObject cone = actor.GetObjectInRightHand();
                if (cone != null)
                {
                    mConeGuid = cone.ObjectId;
                }

                GameObject kProp = GameObject.GetObject(mConeGuid);
                if (kProp != null)
                {
                    kProp.SetOpacity(0f, 0f);
                    kProp.UnParent();
                    kProp.Destroy();
                    mConeGuid = ObjectGuid.InvalidObjectGuid;
                }

                foreach (ObjectGuid cup in Slots.GetChildren(actor.ObjectId, Sim.ContainmentSlots.RightHand))
                {
                    GameObject rightHandObject = GameObject.GetObject(cup);
                    if (rightHandObject != null)
                    {
                        rightHandObject.UnParent();
                        rightHandObject.Destroy();
                    }
                }

                foreach (ObjectGuid cup2 in Slots.GetChildren(actor.ObjectId, Sim.ContainmentSlots.LeftHand))
                {
                    GameObject leftHandObject = GameObject.GetObject(cup2);
                    if (leftHandObject != null)
                    {
                        leftHandObject.UnParent();
                        leftHandObject.Destroy();
                    }
                }

                mMadeIceCreamFirst = false;
                mCameFromICM = false;

                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any object on the current lot whose instance name contains the ice cream maker
        /// name is not charred. Distance is not checked.
        /// </summary>
        private bool IceCreamMakerInRange()
        {
            GameObject[] objs = LotCurrent.GetObjects<GameObject>();
            foreach (GameObject o in objs)
            {
                if (o.ObjectInstanceName.Contains(sIceCreamMakerName))
                {
                    if (o.Charred == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Among the uncharred ice cream makers on the lot, returns the one nearest this fryer, or
        /// null when there are none. It is used as the target object of the events sent to the
        /// maker.
        /// </summary>
        private GameObject GetClosestIceCreamMaker(Sim actor)
        {
            float closestDistance = float.MaxValue;
            GameObject gameObjectToEat = null;
            GameObject[] objs = LotCurrent.GetObjects<GameObject>();
            foreach (GameObject o in objs)
            {
                if (o.ObjectInstanceName.Contains(sIceCreamMakerName))
                {
                    if (o.Charred == false)
                    {
                        float tempDist = base.GetDistanceToObject(o as IGameObject);
                        if (tempDist < closestDistance)
                        {
                            closestDistance = tempDist;
                            gameObjectToEat = o;
                        }

                    }
                }
            }

            return gameObjectToEat;
        }

        #endregion

        #region FriedFood

        /// <summary>
        /// A carryable fried-food object that always reports itself in use. It carries with the ice
        /// cream cone model, which needs only the base game.
        /// </summary>
        [RuntimeExport]
        public class FriedFood : GameObject, ICarryable, IHasRouteRadius, ICarryableHasProductVersion
        {
            public const string kPackageName = "FriedFood";
            public const string kScriptClass = "Sims3.Store.Objects.DeepFryerVegas+FriedFood";

            static readonly string sLocalizationKey = "Store/Objects/FriedFood";

            /// <summary>
            /// Builds the key with a colon separator. The bool overload appends the name directly
            /// after the prefix.
            /// </summary>
            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
            }

            public FriedFood()
            { }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
            }

            #region Overrides of GameObject

            public override bool InUse
            {
                get
                {
                    return true;
                }
            }

            #endregion

            #region ICarryable Members

            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 1f;
                }
            }

            #endregion

            /// <summary>
            /// Its Test always returns false, so this interaction is never offered, and Run throws
            /// if it is ever invoked.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, FriedFood>
            {
                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }

                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim, FriedFood, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, FriedFood target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, FriedFood Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }
            }

            #region ICarryableHasProductVersion Members
            public string CarryModelName
            {
                get
                {
                    return "iceCreamCone";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get
                {
                    return ProductVersion.BaseGame;
                }
            }
            #endregion
        }

        #endregion

        #region DeepFry

        private sealed class DeepFry : PartInteraction<Sim, DeepFryerVegas>
        {
            /// <summary>
            /// Builds the prop resource name as "foodEat" plus the dish name, whether the dish is
            /// served or eaten. For example, FriedChicken gives "foodEatFriedChicken" and the maple
            /// bacon entry gives "foodEatFriedBacon".
            /// </summary>
            private string GetFoodPropName(bool isServing, DeepFryerFoodItem foodToCreate)
            {
                string name;
                if (foodToCreate.mFoodType == FryerFoodType.FriedIceCreamFritter)
                {
                    name = "FriedFritter";
                }
                else
                {
                    name = foodToCreate.mName;
                }

                if (isServing)
                {
                    return "foodEat" + name;
                }
                return "foodEat" + name;
            }

            /// <summary>
            /// Hides the prop before unparenting and destroying it, so it does not flash in place
            /// while it is removed.
            /// </summary>
            private void DeleteFood(ObjectGuid guid)
            {
                GameObject kProp = GameObject.GetObject(guid);
                if (kProp != null)
                {
                    kProp.SetOpacity(0f, 0f);
                    kProp.UnParent();
                    kProp.Destroy();
                }
            }

            /// <summary>
            /// Picks a random dish for an autonomous sim and draws again until one is acceptable.
            /// Setting isVegetarian to true means "draw again". That happens for a vegetarian sim
            /// with a non-vegetarian recipe and for deep fried ice cream, and maker-only dishes are
            /// redrawn when no maker is on the lot.
            /// </summary>
            private DeepFryerFoodItem GetAutonomousFood(Sim actor)
            {
                bool iceCreamMakerInRange = Target.IceCreamMakerInRange();
                DeepFryerFoodItem autonomousFoodToCreate = null;
                bool isVegetarian = false;
                do
                {
                    autonomousFoodToCreate = DeepFryerFoodItems[RandomUtil.GetInt(DeepFryerFoodItems.Length - 1)];
                    isVegetarian = false;

                    Recipe recipe;
                    if ((actor.TraitManager.HasElement(TraitNames.Vegetarian) == true) && (autonomousFoodToCreate != null) &&
                        (Recipe.NameToRecipeHash.TryGetValue(autonomousFoodToCreate.mName, out recipe) == true) &&
                        (recipe != null) && (recipe.IsVegetarian == false))
                    {
                        isVegetarian = true;
                    }

                    if (autonomousFoodToCreate.mFoodType == FryerFoodType.DeepFriedIceCream)
                    {
                        isVegetarian = true;
                    }
                }
                while ((isVegetarian == true) || ((autonomousFoodToCreate != null) && ((autonomousFoodToCreate.mNeedsIceCreamMachine == true) && (iceCreamMakerInRange == false))));
                return autonomousFoodToCreate;
            }

            /// <summary>
            /// Routes to the fryer and strips whatever the sim carries. A first route that fails
            /// with a route-failure exit reason aborts at once. A failed carry check aborts. A
            /// second route then runs with fresh exit reasons, and if it fails the carry check runs
            /// again before giving up.
            /// </summary>
            private bool RouteToDeepFryer()
            {
                if ((Target.RouteAndCheckInUse(Actor) == false) && ((Actor.ExitReason & (ExitReason.RouteFailed | ExitReason.RouteFailedAndExitOutsideSim)) != ExitReason.None))
                {
                    return false;
                }

                if (Target.CheckAndCleanupCarry(Actor, false) == false)
                {
                    return false;
                }

                if (Target.RouteAndCheckInUse(Actor) == false)
                {
                    Target.CheckAndCleanupCarry(Actor, false);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// One run either starts a new fry or continues one. The dish comes from the menu
            /// definition, then the fryer's pending dish, then a random autonomous pick, then the
            /// remembered continuation dish. The food is fried in the cooking loop, and once
            /// cooking is done the finished container is plated and handed off through
            /// FinishDeepFrying. An interrupted first run leaves the batch cooking under alarms,
            /// and a later run finishes it.
            /// </summary>
            protected override bool Run()
            {
                // A sim already holding a serving container cannot fry, because the plated food
                // would also go into its right hand.
                ServingContainer cup = Actor.GetObjectInRightHand() as ServingContainer;
                if (cup != null)
                {
                    return false;
                }

                // Recorded before anything else because GetFoodQuality, including the call from
                // OnFritterGotIceCream, reads this sim's cooking skill.
                Target.mCookingSim = Actor;

                Definition definition = InteractionDefinition as Definition;

                int foodToCreateType = -1;
                if (definition.FoodItem != null)
                {
                    foodToCreateType = (int)definition.FoodItem.mFoodType;
                }

                // "Continue Cooking" definitions are built with isServing true but no food item.
                // That value is overwritten below by the stored mServeFood, so continuing keeps
                // the original serve or eat choice.
                Target.mIsServing = definition.IsServing;

                if (foodToCreateType < 0)
                {
                    if (Target.FoodToCreate != null)
                    {
                        foodToCreateType = (int)Target.FoodToCreate.mFoodType;
                    }

                    if (foodToCreateType < 0)
                    {
                        if (this.Autonomous == true)
                        {
                            DeepFryerFoodItem autonomousFoodToCreate = GetAutonomousFood(Actor);
                            if (autonomousFoodToCreate != null)
                            {
                                foodToCreateType = (int)autonomousFoodToCreate.mFoodType;
                            }
                            Target.mServeFood = false;
                        }

                        if (foodToCreateType < 0)
                        {
                            // A stored type of 0, fried candy bar, fails this check, so a
                            // continuation of that dish with no other source returns false.
                            if (Target.mContinuationFoodType > 0)
                            {
                                foodToCreateType = Target.mContinuationFoodType;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        Target.mFoodToCreateType = foodToCreateType;
                    }

                    Target.mIsServing = Target.mServeFood;
                }
                else
                {
                    Target.mServeFood = Target.mIsServing;
                    Target.mFoodToCreateType = foodToCreateType;
                }

                // Renames the menu entry to the resolved dish, and UpdateCaption makes the queue
                // display show the new name.
                definition.MenuText = LocalizeRecipeString(Actor.IsFemale, DeepFryerFoodItems[foodToCreateType].mName);

                this.UpdateCaption = true;

                // Starting a fresh dish while a batch is active and this is not a continuation:
                // the sim routes over and the old batch is thrown away first.
                if ((Target.mCookingProcess != CookingProcessFryer.NotStarted) && (Target.mIsContinuing == false))
                {
                    if (RouteToDeepFryer() == false)
                    {
                        return false;
                    }
                    Target.Cleanup();
                }

                // The first time a fritter is attempted, the run asks the nearest ice cream maker
                // for a flavor and ends. mMadeIceCreamFirst stops this branch from repeating when
                // the sim comes back.
                if ((Target.mCookingProcess == CookingProcessFryer.NotStarted) && (DeepFryerFoodItems[foodToCreateType].mFoodType == FryerFoodType.FriedIceCreamFritter) && (Target.mMadeIceCreamFirst == false))
                {
                    EventTracker.SendEvent((EventTypeId)kInitIceCreamFritterFlavorEventId, Actor, Target.GetClosestIceCreamMaker(Actor));
                    Target.mMadeIceCreamFirst = true;
                    return false;
                }

                // Deep fried ice cream needs a cone. When the sim came from the maker, the cone in
                // hand is recorded. Otherwise the maker is asked to make one and this run ends.
                if ((Target.mCookingProcess == CookingProcessFryer.NotStarted) && (DeepFryerFoodItems[foodToCreateType].mMakeIceCreamFirst == true) && (Target.mMadeIceCreamFirst == false))
                {
                    if (Target.mCameFromICM == true)
                    {
                        GameObject cone = Actor.GetObjectInRightHand();
                        if (cone != null)
                        {
                            Target.mConeGuid = cone.ObjectId;
                        }
                        Target.mMadeIceCreamFirst = true;
                    }
                    else
                    {
                        EventTracker.SendEvent((EventTypeId)kMakeDeepFriedIceCreamEventId, Actor, Target.GetClosestIceCreamMaker(Actor));
                        return false;
                    }
                }

                if (RouteToDeepFryer() == false)
                {
                    return false;
                }

                // Cleared once the sim reaches the fryer, so a later manual run does not mistake
                // itself for a return from the maker.
                Target.mCameFromICM = false;

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("deepfryer_store", "Enter", "x", "deepFryer");

                AddOneShotScriptEventHandler(kStartOilVFXEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kStopOilVFXEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kDeepFryerFullEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kDeepFryerEmptyEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kStartDropsVFXEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kStopDropsVFXEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kStartFoodSteamVFXEventId, OnAnimationEvent);
                AddOneShotScriptEventHandler(kStopFoodSteamVFXEventId, OnAnimationEvent);

                bool exitReason = true;
                bool ackLoop = false;
                // Reset on every run, so the loop length for this run is measured from now.
                Target.mLastUsed = SimClock.CurrentTime();
                ObjectGuid kProp = ObjectGuid.InvalidObjectGuid;
                if (Target.mCookingProcess == CookingProcessFryer.NotStarted)
                {
                    AddOneShotScriptEventHandler(kFryIceCreamEventId, OnAnimationEvent);
                    Target.mThingToEat = null;
                    Target.mContinuationFood = null;
                    // A new batch discards any remembered continuation from an earlier interrupted
                    // fry.
                    Target.mContinuationFoodType = -1;
                    if (DeepFryerFoodItems[foodToCreateType].mMakeIceCreamFirst == true)
                    {
                        //Cone
                        ObjectGuid cone = ObjectGuid.InvalidObjectGuid;
                        if (Target.mConeGuid != ObjectGuid.InvalidObjectGuid)
                        {
                            cone = Target.mConeGuid;
                            Target.mConeGuid = ObjectGuid.InvalidObjectGuid;
                        }
                        else
                        {
                            // Without a cone carried in, a fresh cone prop is created out of the
                            // world just for the fry animation.
                            cone = GlobalFunctions.CreateProp(kIceCreamConeName, kAllProductVersions, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                        }

                        if (cone != ObjectGuid.InvalidObjectGuid)
                        {
                            //fried food
                            kProp = GlobalFunctions.CreateProp(GetFoodPropName(Target.mIsServing, DeepFryerFoodItems[foodToCreateType]), kAllProductVersions, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                            Target.mFoodGuid = kProp;
                            Target.mConeGuid = cone;

                            mCurrentStateMachine.SetPropActor("icecreamCone", cone);
                            AnimateSim("Fry Ice Cream");
                            // The cone is destroyed right after the animation because it is fried
                            // into the food. The forced carry cleanup then empties both hands.
                            this.DeleteFood(cone);

                            Target.CheckAndCleanupCarry(Actor, true);
                        }
                    }
                    else
                    {
                        kProp = GlobalFunctions.CreateProp(GetFoodPropName(Target.mIsServing, DeepFryerFoodItems[foodToCreateType]), kAllProductVersions, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                        // Plain dishes start with the frozen material while being dropped in, and
                        // switch to the default material after the drop animation.
                        World.ObjectSetMaterial(kProp, "Frozen");
                        mCurrentStateMachine.SetPropActor("FriedFood", kProp);
                        Target.mFoodGuid = kProp;
                        AnimateSim("DropIngredients");
                    }

                    World.ObjectSetMaterial(kProp, "Default");
                    mCurrentStateMachine.SetPropActor("FriedFood", kProp);
                    // Marking InProgress before the loop makes InUse true and the menu offer only
                    // "Continue Cooking" to other sims.
                    Target.mCookingProcess = CookingProcessFryer.InProgress;
                    AnimateSim("Wait");
                    exitReason = DoLoop(ExitReason.Default, DeepFryDelegate, mCurrentStateMachine);

                    // Remembered in case the loop is interrupted, so a continuation knows which
                    // dish and prop are in the fryer. StopOilVFX destroys this prop later.
                    Target.mContinuationFood = GameObject.GetObject(kProp);
                    Target.mContinuationFoodType = foodToCreateType;

                    if (exitReason == false)
                    {
                        // If the sim was interrupted by another queued DeepFry, the current batch
                        // is abandoned outright: the sim exits, the fryer is emptied and the food
                        // prop destroyed, so the next fry starts clean.
                        InteractionInstance next = Actor.InteractionQueue.GetNextInteraction();
                        if ((next != null) && (next.GetType() == this.GetType()))
                        {
                            EndCommodityUpdates(exitReason);
                            AnimateSim("Exit");
                            StandardExit();
                            Target.Cleanup();

                            if (Target.mContinuationFood != null)
                            {
                                Target.mContinuationFood.UnParent();
                                Target.mContinuationFood.Destroy();
                            }

                            Target.mMadeIceCreamFirst = false;
                            Target.mCameFromICM = false;

                            return false;
                        }
                    }
                    // ackLoop marks that this run did the first frying animation and loop, which
                    // decides whether the catch-up animations below are needed.
                    ackLoop = true;
                }
                if ((exitReason == true) && (Target.mCookingProcess == CookingProcessFryer.Done))
                {
                    // Served dishes make a multiple-serving meal and eaten ones a single serving.
                    Recipe.MealQuantity quantity = Recipe.MealQuantity.Single;
                    if (Target.mIsServing == true)
                    {
                        quantity = Recipe.MealQuantity.Multiple;
                    }

                    Recipe recipe = null;
                    // The recipe is looked up by the table name. The maple bacon entry therefore
                    // creates a fried bacon meal here, and later events swap in the ice cream
                    // result. Without a recipe, cooking resets and the run ends without plating.
                    bool recipeFound = Recipe.NameToRecipeHash.TryGetValue(DeepFryerFoodItems[foodToCreateType].mName, out recipe);
                    if ((recipeFound == false) || (recipe == null))
                    {
                        Target.mCookingProcess = CookingProcessFryer.NotStarted;
                        Target.RemoveCookingAlarm();

                        EndCommodityUpdates(exitReason);

                        StandardExit();

                        return false;
                    }

                    AddOneShotScriptEventHandler(kShowFoodInBasketEventId, OnAnimationEvent);
                    AddOneShotScriptEventHandler(kPickUpFoodEventId, OnAnimationEvent);

                    // mSpoiledFryer here reflects the unattended fire check. The quality call
                    // below can clear it or set it again, and the container state is read after
                    // that call.
                    if (Target.mSpoiledFryer == true)
                    {
                        Target.mFoodMaterial = "Burnt";
                    }
                    else
                    {
                        Target.mFoodMaterial = "Default";
                    }

                    Quality quality = Target.GetFoodQuality();
                    Target.mFoodContainer = recipe.CreateFinishedFood(quantity, quality, Actor);

                    ServingContainer container = Target.mFoodContainer as ServingContainer;
                    if (container != null)
                    {
                        if (Target.mSpoiledFryer == true)
                        {
                            container.CookingProcess.FoodState = FoodCookState.Burnt;
                        }
                        else
                        {
                            container.CookingProcess.FoodState = FoodCookState.Gourmet;
                        }

                        container.FoodCookStateChanged(container.CookingProcess.FoodState);
                    }

                    // The container is shown as a plate and kept invisible in the hand until the
                    // oil-stop or pick-up animation events reveal it.
                    Target.mFoodContainer.SetGeometryState("plate");
                    Target.mFoodContainer.SetOpacity(0f, 0f);

                    Actor.ParentToRightHand(Target.mFoodContainer);
                    mCurrentStateMachine.SetActor("platter", Target.mFoodContainer);

                    // A separate basket prop with the chosen material is created for the lift-out
                    // animation. It is shown by ShowFoodInBasket and destroyed by PickUpFood.
                    ObjectGuid food = GlobalFunctions.CreateProp(GetFoodPropName(Target.mIsServing, DeepFryerFoodItems[foodToCreateType]), kAllProductVersions, Vector3.OutOfWorld, 0, Vector3.UnitZ);

                    World.ObjectSetMaterial(food, Target.mFoodMaterial);
                    Target.mFoodGuid = food;

                    // A continuation run skipped the frying loop, so these states first bring the
                    // animation up to the waiting pose before the pick-up.
                    if (ackLoop == false)
                    {
                        AnimateSim("ContinueFrying");
                        AnimateSim("Wait");
                    }

                    if (Target.mFoodContainer != null)
                    {
                        ServingContainer serving = (ServingContainer)Target.mFoodContainer;
                        if (serving != null)
                        {
                            Target.mThingToEat = serving.GetContainedFood();
                            Target.mThingToEat.SetOpacity(0f, 0f);
                        }
                    }

                    mCurrentStateMachine.SetPropActor("FriedFood", Target.mFoodGuid);
                    GameObject fFood = GameObject.GetObject(Target.mFoodGuid);
                    if (fFood != null)
                    {
                        fFood.SetOpacity(0f, 0f);
                        fFood.SetPosition(Vector3.OutOfWorld);
                    }

                    AnimateSim("PickUpFood");

                    // Burnt material from an unattended batch wins even when the quality call
                    // rated the container otherwise: the food is forced to burnt and Horrifying.
                    if ((Target.mFoodMaterial == "Burnt") || (container.CookingProcess.FoodState == FoodCookState.Burnt))
                    {
                        container.CookingProcess.FoodState = FoodCookState.Burnt;
                        container.CookingProcess.Quality = Quality.Horrifying;
                        container.FoodCookStateChanged(container.CookingProcess.FoodState);
                    }

                    Counter parent = Target.Parent as Counter;
                    if (parent != null)
                    {
                        // ForceDirty is applied only when the counter already needs cleaning.
                        if (parent.Cleanable.NeedsToBeCleaned == true)
                        {
                            parent.Cleanable.ForceDirty();
                        }
                    }

                    // The sim must be carrying the container before FinishDeepFrying queues
                    // eating, serving or cleanup on it.
                    CarrySystem.EnterWhileHolding(Actor, Target.mFoodContainer as ICarryable);
                    Target.FinishDeepFrying(Actor);

                    if (Target.mFoodContainer != null)
                    {
                        Target.mFoodContainer.SetHiddenFlags(HiddenFlags.None);
                        Target.mFoodContainer.SetOpacity(1f, 0f);
                    }

                    // The fryer goes back to idle. Its dirt goes up, FoodCreated records the dish
                    // for OnDoneEating's buffs, and the pending dish is cleared so the next menu
                    // pick starts fresh.
                    Target.mCookingProcess = CookingProcessFryer.NotStarted;
                    Target.RemoveCookingAlarm();
                    Target.SetFryerDirty(true, Actor);
                    Target.mFoodCreatedType = foodToCreateType;
                    Target.mFoodToCreateType = -1;
                }
                else
                {
                    mCurrentStateMachine.SetPropActor("FriedFood", Target.mFoodGuid);

                    // A continuation run that arrives before the food is done fries again. If that
                    // loop completes, DeepFry is queued once more to do the plating step.
                    if (ackLoop == false)
                    {
                        AnimateSim("ContinueFrying");
                        AnimateSim("Wait");
                        exitReason = DoLoop(ExitReason.Default, DeepFryDelegate, mCurrentStateMachine);
                        if (exitReason == true)
                        {
                            Actor.InteractionQueue.PushAsContinuation(Singleton, Target, false);
                        }
                    }
                    else
                    {
                        // The first run was interrupted while frying, so the fryer keeps cooking
                        // by itself. The sim's fire adjustment is stored and the finish alarm is
                        // armed, followed later by the fire check.
                        Target.SetFireBonusForSim(Actor);
                        Target.StartCookingAlarm(false);
                    }
                }

                // Registered only if no eating listener is pending, so repeated runs do not stack
                // handlers.
                if (Target.mDoneEatingEventListener == null)
                {
                    Target.mDoneEatingEventListener = EventTracker.AddListener(EventTypeId.kEatMeal, new ProcessEventDelegate(Target.OnDoneEating));
                }

                EndCommodityUpdates(exitReason);
                AnimateSim("Exit");
                Target.StopDropsVFX();
                Target.StopFoodSteamVFX();
                StandardExit();

                return exitReason;
            }

            /// <summary>
            /// Called every loop tick. Cooking is done once the loop's lifetime reaches
            /// kDeepFryingDuration minus the sim minutes elapsed since mLastUsed. The tick then
            /// marks the batch done and adds Finished, which ends DoLoop normally.
            /// </summary>
            private void DeepFryDelegate(StateMachineClient smc, LoopData loopData)
            {
                float currentTime = 0f;
                if (Target.mLastUsed != DateAndTime.Invalid)
                {
                    currentTime = SimClock.ElapsedTime(TimeUnit.Minutes, Target.mLastUsed);
                }

                if (loopData.mLifeTime >= (kDeepFryingDuration - currentTime))
                {
                    Target.mMadeIceCreamFirst = false;
                    Target.mCookingProcess = CookingProcessFryer.Done;
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Handles the animation's script events. Each handler was added as a one-shot, so each
            /// acts at most once per registration.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (smc != null)
                {
                    switch (evt.EventId)
                    {
                        // As the sim lifts the food, the basket prop is destroyed and the plated
                        // food appears with the chosen material.
                        case kPickUpFoodEventId:
                            {
                                GameObject fFood = GameObject.GetObject(Target.mFoodGuid);
                                if (fFood != null)
                                {
                                    fFood.SetOpacity(0f, 0f);
                                    fFood.UnParent();
                                    fFood.Destroy();
                                }
                                if (Target.mThingToEat != null)
                                {
                                    Target.mThingToEat.SetOpacity(1f, 0f);
                                    World.ObjectSetMaterial(Target.mThingToEat.ObjectId, Target.mFoodMaterial);
                                }
                            }
                            break;
                        case kShowFoodInBasketEventId:
                            {
                                GameObject wffood = GameObject.GetObject(Target.mFoodGuid);
                                if (wffood != null)
                                {
                                    wffood.SetOpacity(1f, 0f);
                                }
                            }
                            break;
                        case kFryIceCreamEventId:
                            {
                                DeleteFood(Target.mConeGuid);
                                Target.mConeGuid = ObjectGuid.InvalidObjectGuid;
                            }
                            break;
                        case kDeepFryerFullEventId:
                            Target.SetGeometryState("Full");
                            break;
                        case kDeepFryerEmptyEventId:
                            Target.SetGeometryState("Empty");
                            break;
                        case kStartOilVFXEventId:
                            Target.StartOilVFX();
                            break;
                        // When the oil stops, the container becomes visible, the plated food is
                        // hidden until pick-up, and any leftover prop from an interrupted fry is
                        // destroyed and forgotten.
                        case kStopOilVFXEventId:
                            {
                                Target.StopOilVFX();
                                if (Target.mFoodContainer != null)
                                {
                                    Target.mFoodContainer.SetOpacity(1f, 0f);
                                }
                                if (Target.mThingToEat != null)
                                {
                                    Target.mThingToEat.SetOpacity(0f, 0f);
                                }
                                if (Target.mContinuationFood != null)
                                {
                                    Target.mContinuationFood.SetOpacity(0f, 0f);
                                    Target.mContinuationFood.UnParent();
                                    Target.mContinuationFood.Destroy();
                                    Target.mContinuationFood = null;
                                }
                            }
                            break;
                        case kStartDropsVFXEventId:
                            Target.StartDropsVFX();
                            break;
                        case kStopDropsVFXEventId:
                            Target.StopDropsVFX();
                            break;
                        case kStartFoodSteamVFXEventId:
                            Target.StartFoodSteamVFX();
                            break;
                        case kStopFoodSteamVFXEventId:
                            Target.StopFoodSteamVFX();
                            break;
                    }
                }
            }

            #region Overrides of Interaction<Sim,DeepFryerVegas>


            public override void Cleanup()
            {
                base.Cleanup();
            }

            #endregion

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// One definition class serves both the singleton added in OnStartup and the per-dish
            /// menu entries. FoodItem is null for the singleton and for "Continue Cooking", and Run
            /// then resolves the dish from fryer state.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, DeepFryerVegas, DeepFry>
            {
                public bool IsServing;
                public DeepFryerFoodItem FoodItem;
                public string[] MenuPath;
                public string MenuText = string.Empty;

                public Definition()
                { }

                public Definition(bool isServing, string text, DeepFryerFoodItem foodItem, string[] menuPath)
                {
                    IsServing = isServing;
                    MenuText = text;
                    FoodItem = foodItem;
                    MenuPath = menuPath;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Builds the pie menu from the cooking state. An idle fryer offers every dish
                /// under "Eat..." and, where allowed, under "Serve...": 9 servable dishes and 3
                /// eat-only ones give 21 entries. A fryer that is cooking or done offers only
                /// "Continue Cooking". A Neat sim gets no dishes while the fryer needs cleaning.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, DeepFryerVegas target, List<InteractionObjectPair> results)
                {
                    string[] emptyPath = new string[0];
                    // Reset on every menu build and set again only for "Continue Cooking", so Run
                    // knows whether the chosen entry resumes the batch.
                    target.mIsContinuing = false;
                    switch (target.mCookingProcess)
                    {
                        case CookingProcessFryer.NotStarted:
                            if ((actor.TraitManager.HasElement(TraitNames.Neat) == true) && (target.Cleanable.NeedsToBeCleaned == true))
                            {
                                break;
                            }

                            string[] eatPath = new string[] { LocalizeString(false, "Eat") + Localization.Ellipsis };
                            string[] servePath = new string[] { LocalizeString(false, "Serve") + Localization.Ellipsis };
                            foreach (DeepFryerFoodItem foodItem in DeepFryerFoodItems)
                            {
                                string recipeName = foodItem.mName;
                                bool canServe = true;
                                // The maple bacon and fritter entries show their own recipe names,
                                // though their table names differ. All three dishes that need the
                                // ice cream maker are eat-only.
                                if (foodItem.mFoodType == FryerFoodType.DeepFriedMapleBaconIceCream)
                                {
                                    recipeName = "DeepFriedMapleBaconIceCream";
                                    canServe = false;
                                }
                                if (foodItem.mFoodType == FryerFoodType.FriedIceCreamFritter)
                                {
                                    recipeName = "FriedIceCreamFritter";
                                    canServe = false;
                                }
                                if (foodItem.mNeedsIceCreamMachine == true)
                                {
                                    canServe = false;
                                }

                                results.Add(new InteractionObjectPair(new Definition(false, LocalizeRecipeString(actor.IsFemale, recipeName), foodItem, eatPath), iop.Target));
                                if (canServe == true)
                                {
                                    results.Add(new InteractionObjectPair(new Definition(true, LocalizeRecipeString(actor.IsFemale, recipeName), foodItem, servePath), iop.Target));
                                }
                            }
                            break;
                        case CookingProcessFryer.InProgress:
                            results.Add(new InteractionObjectPair(new Definition(true, Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/FoodObjects:ContinueCooking"), null, emptyPath), iop.Target));
                            target.mIsContinuing = true;
                            break;
                        case CookingProcessFryer.Done:
                            results.Add(new InteractionObjectPair(new Definition(true, Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/FoodObjects:ContinueCooking"), null, emptyPath), iop.Target));
                            target.mIsContinuing = true;
                            break;
                        default:
                            break;
                    }
                }

                /// <summary>
                /// The singleton starts with empty text, so it takes its label from the fryer's
                /// pending dish the first time a name is asked for.
                /// </summary>
                protected override string GetInteractionName(Sim a, DeepFryerVegas target, InteractionObjectPair interaction)
                {
                    if ((MenuText == string.Empty) && (target.FoodToCreate != null))
                    {
                        MenuText = LocalizeRecipeString(a.IsFemale, target.FoodToCreate.mName);
                    }
                    return MenuText;
                }

                private string NotVegetarian()
                {
                    return LocalizeString(false, "NotVegetarianRecipe");
                }

                private string NoIceCreamMakerAvailable()
                {
                    return LocalizeString(false, "DFNoIceCreamMakerAvailable");
                }

                /// <summary>
                /// Fails on a charred fryer, and on one that is in use unless its batch is done and
                /// waiting. Entries without a dish always pass from there. A dish entry also fails
                /// when a batch is active and a sim holds the fryer. Dishes that need the maker are
                /// greyed out with a tooltip when no maker is on the lot.
                /// </summary>
                protected override bool Test(Sim a, DeepFryerVegas target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((target.Charred == true) || ((target.UseCount > 0) && (target.mCookingProcess != CookingProcessFryer.Done)))
                    {
                        return false;
                    }

                    if (FoodItem == null)
                    {
                        return true;
                    }

                    if ((target.mCookingProcess != CookingProcessFryer.NotStarted) && (target.BaseInUse == true))
                    {
                        return false;
                    }

                    if ((FoodItem.mNeedsIceCreamMachine == true) && (target.IceCreamMakerInRange() == false))
                    {
                        greyedOutTooltipCallback = new GreyedOutTooltipCallback(NoIceCreamMakerAvailable);
                        return false;
                    }

                    return true;
                }
            }
        }

        #endregion

        #region CleanUpFryer

        private sealed class CleanUpFryer : Interaction<Sim, DeepFryerVegas>
        {
            /// <summary>
            /// Re-checks the Test conditions after routing, because the fryer may have been used
            /// meanwhile. The run then cleans the fryer, empties its visuals and hands the sim a
            /// bag of trash, which is carried to a trash can.
            /// </summary>
            protected override bool Run()
            {
                if (Target.RouteAndCheckInUse(Actor) == false)
                {
                    return false;
                }

                if ((Target.Cleanable.NeedsToBeCleaned == false) || (Target.mCookingProcess != CookingProcessFryer.NotStarted) || (Target.InUse == true))
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("deepfryer_store", "Enter", "x", "deepFryer");
                AnimateSim("Clean");

                Target.Cleanable.ForceClean();
                Target.SetGeometryState("empty");

                Target.StopOilVFX();
                Target.StopStinkVFX();

                Target.StopDropsVFX();
                Target.StopFoodSteamVFX();

                AnimateSim("Exit");

                // The trash pile is built out of the world and switched to bag form. It is
                // parented to the sim's hand and carried while hidden, and made visible only once
                // the carry has started.
                TrashPile trash = (TrashPile)GlobalFunctions.CreateObject("recyclingPile", Vector3.OutOfWorld, 0, Vector3.UnitZ, (string)null, new TrashPileInitParameters(true));
                if (trash != null)
                {
                    trash.SetOpacity(0f, 0f);
                    trash.RemoveFromWorld();
                    trash.SwitchToBag();

                    this.Actor.ParentToRightHand(trash);
                    CarrySystem.EnterWhileHolding(Actor, trash as ICustomCarryable);
                    trash.SetOpacity(1f, 1f);

                    TrashPile.PutHeldTrashInCan(this, false, 1);
                }

                Target.mCookingProcess = CookingProcessFryer.NotStarted;

                StandardExit();
                EndCommodityUpdates(true);

                // Reports the cleaning through the dishwasher-opening event type, so listeners for
                // that event also count fryer cleaning.
                EventTracker.SendEvent(EventTypeId.kOpenDishwasher, Actor, Target);
                // Cleaning clears the spoiled flag, so the next batch is not plated burnt.
                Target.mSpoiledFryer = false;

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, DeepFryerVegas, CleanUpFryer>, CleanableComponent.INeatUsableWhileObjectIsDirty
            {
                /// <summary>
                /// Offered only when nobody uses the fryer, it needs cleaning and no batch is
                /// active.
                /// </summary>
                protected override bool Test(Sim a, DeepFryerVegas target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse == true)
                    {
                        return false;
                    }
                    else if ((target.Cleanable.NeedsToBeCleaned == true) && (target.mCookingProcess == CookingProcessFryer.NotStarted))
                    {
                        return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, DeepFryerVegas target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "CleanUpFryer");
                }
            }
        }

        #endregion

        #region FrankenSimConverse

        /// <summary>
        /// A conversation interaction for sims marked as Frankenstein in their description. The sim
        /// talks to the fryer on its counter, and speech balloons show for as long as the loop
        /// runs.
        /// </summary>
        class FrankenSimConverse : Interaction<Sim, ICounterSurfaceAppliance>
        {
            [Tunable, TunableComment("These are the icons that will be used in positive speech balloons.")]
            static string[] kFrankenSimConverseBalloonsPositive = { "balloon_beakers", "balloon_dragon", "balloon_radioactive", "balloon_pill", "balloon_football" };

            [Tunable, TunableComment("These are the icons that will be used in negative speech balloons.")]
            static string[] kFrankenSimConverseBalloonsNegative = { "balloon_moodlet_exhilaratingShower", "balloon_moodlet_pregnant", "balloon_policecar", "balloon_veggies", "balloon_babybottle" };

            protected override bool Run()
            {
                // The counter is needed both to route to the appliance and as the "counter" actor
                // in the animation.
                Counter counter = this.Target.Parent as Counter;
                if (counter == null)
                {
                    return false;
                }

                if (SurfaceUtil.RouteToObjectOnSurface(counter, this.Actor, this.Target) == false)
                {
                    return false;
                }

                StandardEntry();
                EnterStateMachine("ConverseWithAppliance", "Enter", "x");

                SetActor("counter", this.Target.Parent);
                SetActor("microwave", this.Target);

                AnimateSim("Enter");

                BeginCommodityUpdates();
                // The animation's "isMicrowave" parameter is set from whether the target is this
                // fryer type.
                bool throwAwayAllowed = (this.Target is DeepFryerVegas);
                SetParameter("isMicrowave", throwAwayAllowed);
                AnimateSim("ConverseLoop");

                // The loop ends when LoopDel adds Finished or the sim is interrupted. Its result
                // is returned as this run's result.
                bool fullLoop = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);

                AnimateSim("Exit");

                EndCommodityUpdates(fullLoop);

                StandardExit();

                return fullLoop;
            }

            #region Proxy Interaction Stuff

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, DeepFryerVegas, FrankenSimConverse>
            {
                protected override bool Test(Sim a, DeepFryerVegas target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.SimDescription.IsFrankenstein && target.Parent is Counter;
                }

                protected override string GetInteractionName(Sim actor, DeepFryerVegas target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Counters/ICounterSurfaceAppliance/FrankenSimConverse:InteractionName");
                }
            }

            #endregion

            /// <summary>
            /// Each tick ends the loop when the sim is too stressed. When no balloon is showing, it
            /// shows a random icon as a liked or disliked speech balloon with a coin-flip choice.
            /// It also raises the AlienObsession motive by 6.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData ld)
            {
                if (Actor.Motives.StressExitCheck())
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                if (Actor.ThoughtBalloonManager.HasBallon == false)
                {
                    bool positive = RandomUtil.CoinFlip();

                    string balloonKey = RandomUtil.GetRandomStringFromList(positive ? kFrankenSimConverseBalloonsPositive : kFrankenSimConverseBalloonsNegative);

                    ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData(balloonKey);
                    data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    data.LowAxis = positive ? ThoughtBalloonAxis.kLike : ThoughtBalloonAxis.kDislike;
                    data.Duration = ThoughtBalloonDuration.Medium;

                    Actor.ThoughtBalloonManager.ShowBalloon(data);
                }

                Actor.Motives.ChangeValue(CommodityKind.AlienObsession, 6);
            }
        }

        #endregion
    }
}
