/*
 * Runs a countertop ice cream maker for the game. A Sim picks a flavor, the machine churns until a
 * timed alarm fires, and the machine then holds a batch of servings that Sims take as cones and
 * eat. Over time the machine dirties and spoils until a Sim cleans it out. Flavors live in one
 * static list shared by every maker: the built-in ones plus player-named custom ones, which are
 * saved with the object and dropped on world quit. The make interactions fill in per-instance
 * fields (current Sim, chosen flavor, interaction), and the alarm callback reads and then clears
 * them. Deep-fryer recipes pass work back and forth through EventTracker events with custom ids,
 * steered by the flags mMakingDeepFriedIceCream and mInitingFriedIceCreamFritter.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Slots = Sims3.SimIFace.Slots;
using SACS = Sims3.SimIFace.SACS;
using Sims3.UI;

namespace Sims3.Store.Objects {
    /// <summary>
    /// Most interactions reach the maker through its Parent cast to Counter, so routing only works
    /// while the maker sits on a counter. The flavor registry and its counter are static and shared
    /// by every instance. Churn state, servings and alarms belong to each instance.
    /// </summary>
    [RuntimeExport]
    public class IceCreamMaker : GameObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IPersistable, ICounterSurfaceAppliance {
        #region Tunables
        /// <summary>
        /// IceCreamMadeCallback sets the servings to this value when a batch finishes. Half of it,
        /// by integer division, is the border between the halfFull and full geometry states: with
        /// 8, that border is 4.
        /// </summary>
        [TunableComment("Number of servings available: 0 - ?  Description:  Number of servings available after the Make Ice Cream interaction is used.")]
        [Tunable]
        private static int kInitialNumberOfServings = 8;
        /// <summary>
        /// The cap applies per Sim. NumSimCreatedCustomFlavors counts the flavors whose owner name
        /// equals the Sim's name across the shared list, so every maker on every lot counts toward
        /// the same limit.
        /// </summary>
        [Tunable]
        [TunableComment("Max custom flavors: 0 - ?  Description:  Number of custom flavors that can me added.")]
        private static int kMaxCustomFlavors = 5;
        /// <summary>
        /// IceCreamMadeCallback queues GetIceCream only for other Sims whose Hunger is strictly
        /// below this value. With the default of 0, only Sims with a negative Hunger motive
        /// qualify.
        /// </summary>
        [TunableComment("Max Hunger For Shout: 0 - ?  Description:  The hunger threshold for other sims that makes the Ice Cream maker sim shout 'Ice Cream!!")]
        [Tunable]
        private static float kMaxHungerForShout = 0.0f;
        /// <summary>
        /// EatLoop compares the loop's lifetime against this value. It also splits it into thirds
        /// to pick the cone geometry, and it ends the loop once the lifetime passes it.
        /// </summary>
        [TunableComment("Eat timeout time: 0.0 - ?  Description:  How long the sim will eat in the 'Have Some' interaction in sim minutes")]
        [Tunable]
        private static float kHaveSomeEatTime = 5.0f;
        /// <summary>
        /// Delay, in sim minutes, of the make alarm that calls IceCreamMadeCallback.
        /// </summary>
        [TunableComment("Make ice cream timeout time: 0.0 - ?  Description:  How long it takes the machine to make ice cream in sim minutes")]
        [Tunable]
        private static float kMakeIceCreamTime = 5.0f;
        /// <summary>
        /// Added to every actor on the lot when the maker is placed next to a fryer, once per world
        /// session. The same number is also put into the notification text.
        /// </summary>
        [Tunable]
        [TunableComment("Deep Fryer/Ice CreamMaker combo Lifetime Happiness Points: 0.0 - ?  Description:  Lifetime Happiness Points given to household sims when both Deep Fryer and Ice Cream maker are placed on the same lot.")]
        private static float kDeepFryer_IceCreamMaker_LHP_Bonus = 500.0f;
        /// <summary>
        /// IceCreamMadeCallback adds this to the making Sim's Fun with SetValue on the current
        /// value plus this amount.
        /// </summary>
        [TunableComment("Amount to add to cooking sim Fun motive after making Ice Cream: 0.0 - 100.0  Description:  Amount to add to cooking sim Fun motive after making Ice Cream.")]
        [Tunable]
        private static float kFunIncrementForCooking = 10.0f;
        /// <summary>
        /// HaveSome passes this percentage to RandomUtil.RandomChance before eating. At 10, roughly
        /// one cone in ten skips the eating loop, plays the fail animation and gives no buffs.
        /// </summary>
        [Tunable]
        [TunableComment("Random chance of dropping Ice Cream Cone after making ice cream: 0.0 - 100.0  Description:  Random chance of dropping Ice Cream Cone after making ice cream.")]
        private static float kRandomDropConeChance = 10.0f;
        #endregion
        /// <summary>
        /// Buff keys handed straight to BuffManager.AddElement when a Sim finishes a cone from a
        /// clean machine.
        /// </summary>
        private const ulong kComfortFoodBuffStore = 3953034866527551856UL;
        private const ulong kBetterWithBaconBuffStore = 11132721365296021504UL;
        private const ulong kDeepFriedGoodnessBuffStore = 11132721365296021505UL;
        /// <summary>
        /// One tuning object shared by all makers. CleanableTuning returns it and OnStartup passes
        /// it to AddComponent.
        /// </summary>
        private static CleanableComponent.Tuning kCleanableTuning = new CleanableComponent.Tuning();
        /// <summary>
        /// Property keys for ImportContent and ExportContent. The first key holds the record count,
        /// and the next four hold the fields of each custom flavor record.
        /// </summary>
        private const uint kCustomFlavors = 173059056u;
        private const uint kFlavorID = 173124593u;
        private const uint kFlavorName = 173190130u;
        private const uint kFlavorOwner = 173255667u;
        private const uint kFlavorMaterial = 173321204u;
        /// <summary>
        /// Slot on the maker where StartStinkVFX parents the stink effect.
        /// </summary>
        private const Sims3.SimIFace.Slot kStinkVFXSlot = (Sims3.SimIFace.Slot)831137836u;

        /// <summary>
        /// Set by MakeDeepFriedIceCreamFritterFromICM when it has to make a batch first.
        /// IceCreamMadeCallback then sends the fritter event instead of pushing GetIceCream, and
        /// clears the flag.
        /// </summary>
        public bool mInitingFriedIceCreamFritter = false;
        /// <summary>
        /// Refilled by IceCreamMadeCallback and lowered by one per GetIceCream. MakeIceCream,
        /// CleanOut, CreateNewFlavor and RemoveCustomFlavor set it to zero.
        /// </summary>
        private int mAvailableServings = 0;
        /// <summary>
        /// The listener fields keep the EventTracker registrations made in OnStartup.
        /// </summary>
        public EventListener mMapleBaconIceCreamEventListener = null;
        /// <summary>
        /// Ids cast to EventTypeId. OnStartup listens for the Make…, ShowedInitialTNS and
        /// InitIceCreamFritter ids. This class sends the DeepFried…, GetIceCreamFlavor,
        /// IceCreamFritterGotIceCream and ShowedInitialTNS ids to the closest fryer or to other
        /// listeners.
        /// </summary>
        private const uint kDeepFriedIceCreamEventId = 0x11223340;
        public EventListener mDeepFriedIceCreamEventListener = null;
        private const uint kDeepFriedMapleBaconEventId = 0x11223341;
        private const uint kMakeDeepFriedMapleBaconEventId = 0x11223342;
        public EventListener mFriedFritterIceCreamEventListener = null;
        private const uint kDeepFriedIceCreamFritterEventId = 0x11223343;
        private const uint kMakeDeepFriedIceCreamEventId = 0x11223344;
        private const uint kMakeDeepFriedIceCreamFritterEventId = 0x11223345;
        private const uint kDeepFryerIceCreamMadeEventId = 0x11223346;
        private const uint kIceCreamFritterGotIceCreamEventId = 0x11223347;
        private const uint kShowedInitialTNSEventId = 0x11223348;
        private const uint kGetIceCreamFlavorEventId = 0x11223349;
        private const uint kInitIceCreamFritterFlavorEventId = 0x1122334A;
        public EventListener mInitIceCreamFritterEventListener;
        /// <summary>
        /// Animation script event ids. AddOneShotScriptEventHandler registers some of them, and
        /// OnAnimationEvent and MakeIceCreamFritterEventHandler match on them.
        /// </summary>
        private const uint kRemovePlateEventId = 100;
        private const uint kRemoveBaconEventId = 101;
        private const uint kRemoveFromCarryEventId = 135;
        public EventListener mShowedInitialTNSEventListener;

        /// <summary>
        /// MakeIceCream and CreateNewFlavor set these fields just before arming the make alarm.
        /// IceCreamMadeCallback returns early if any is null and clears all three when it finishes.
        /// </summary>
        private Sim mCurrentSim;
        private FlavorInfo mSelectedFlavor;
        private InteractionInstance mCurrentII;
        /// <summary>
        /// True from the start of a make until IceCreamMadeCallback runs. InUse reports busy while
        /// it is set, and the make loop delegates end DoLoop once it goes false.
        /// </summary>
        private bool mIceCreamBeingMade;
        /// <summary>
        /// Zero means no churn loop is playing. StartChurnSound and StopChurnSound keep to that
        /// rule.
        /// </summary>
        private uint mChurnAudioHandle;
        /// <summary>
        /// Set by MakeDeepFriedIceCream.Run. It tells IceCreamMadeCallback to push GetIceCream
        /// regardless of queue length, and it tells GetIceCream to take the fryer path. GetIceCream
        /// clears it there.
        /// </summary>
        private bool mMakingDeepFriedIceCream;

        /// <summary>
        /// Instance view of the static mCustomFlavorsCreated, so writes through any maker change
        /// the count for all of them.
        /// </summary>
        public int CustomFlavorsCreated {
            get { return mCustomFlavorsCreated; }
            set { mCustomFlavorsCreated = value; }
        }

        public int AvailableServings { get { return mAvailableServings; } set { mAvailableServings = value; } }

        /// <summary>
        /// Virtual, so a derived class can return its own tuning. OnStartup passes whatever it
        /// returns to AddComponent.
        /// </summary>
        public virtual CleanableComponent.Tuning CleanableTuning {
            get { return kCleanableTuning; }
        }

        /// <summary>
        /// Static, so the count is shared by every ice cream maker and survives across instances,
        /// while the instance property merely wraps it. Read and ImportContent add one to it for
        /// each stored flavor they re-create that is not already in Flavors.
        /// </summary>
        static int mCustomFlavorsCreated = 0;

        /// <summary>
        /// Constructing one registers it in the static Flavors list, so every new instance shows up
        /// in the pickers at once. The constructor does no duplicate check; RestoreFlavor and
        /// MakeDeepFriedMapleBaconIceCream look the flavor up first.
        /// </summary>
        public class FlavorInfo {
            public FlavorID mID;
            public string mName;
            public string mOwnerName;
            public string mMaterial;

            /// <summary>
            /// customOwner is null for built-in flavors. A non-null value is the name of the Sim
            /// who created the flavor, and the pickers and caps match on it.
            /// </summary>
            public FlavorInfo(FlavorID id, string name, string customOwner, string material) {
                mID = id;
                mName = name;
                mOwnerName = customOwner;
                mMaterial = material;
                Flavors.Add(this);
            }
        }

        /// <summary>
        /// All player-made flavors share the single CustomFlavor id and are told apart by name and
        /// owner. MapleBacon is not in BaseFlavors; it is added to Flavors on first use.
        /// </summary>
        public enum FlavorID {
            Vanilla = 0,
            Chocolate,
            Strawberry,
            CookiesAndCream,
            Coffee,
            RainbowSherbet,
            SimMintChocoSprinkle,
            MapleBacon,
            CustomFlavor
        }
        /// <summary>
        /// Declared before BaseFlavors so that static initialization creates the list first. Each
        /// BaseFlavors constructor then appends to it, which leaves the seven base flavors at
        /// indices 0 to 6.
        /// </summary>
        public static List<FlavorInfo> Flavors = new List<FlavorInfo>();
        /// <summary>
        /// Each entry registers itself in Flavors as a side effect, so this array and the head of
        /// Flavors hold the same seven objects.
        /// </summary>
        public static FlavorInfo[] BaseFlavors = new FlavorInfo[] {
                new FlavorInfo(FlavorID.Vanilla, "Vanilla", null, "flavorVanilla"),
                new FlavorInfo(FlavorID.Chocolate, "Chocolate", null, "flavorChocolate"),
                new FlavorInfo(FlavorID.Strawberry, "Strawberry", null, "flavorStrawberry"),
                new FlavorInfo(FlavorID.CookiesAndCream, "CookiesAndCream", null, "flavorCookiesCream"),
                new FlavorInfo(FlavorID.Coffee, "Coffee", null, "flavorCoffee"),
                new FlavorInfo(FlavorID.RainbowSherbet, "RainbowSherbet", null, "flavorRainbow"),
                new FlavorInfo(FlavorID.SimMintChocoSprinkle, "SimMintChocoSprinkle", null, "flavorSimMintChoco")
            };

        /// <summary>
        /// Substring(6) drops "Sims3." and Replace turns the dots into slashes, giving
        /// "Store/CatalogObjects/IceCreamMaker".
        /// </summary>
        private static readonly string sLocalizationKey = ("Sims3.Store.CatalogObjects".Substring(6).Replace('.', '/')) + "/IceCreamMaker";
        /// <summary>
        /// Prop package name passed to CreateProp for every cone. It equals
        /// IceCreamCone.kPackageName.
        /// </summary>
        public static string kIceCreamConeName = "IceCreamConeStore";
        /// <summary>
        /// Name under which the cone prop is bound in the IceCreamMaker_store state machine.
        /// </summary>
        public static string kIceCreamConeAnimPropName = "iceCreamCone";
        /// <summary>
        /// kInvalidHandle marks that no alarm of that kind is pending. Code removes an alarm and
        /// resets the handle before arming a new one.
        /// </summary>
        private AlarmHandle mMakeIceCreamAlarmHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mIncSpoiledAlarmHandle = AlarmHandle.kInvalidHandle;
        private string sChurnAudioLoop = "icecream_machine_run_lp";
        /// <summary>
        /// Each make interaction sets this from its DoLoop result when it ends.
        /// IceCreamMadeCallback reads it during the loop, so the value it sees is the one left by
        /// the last finished make, starting at true.
        /// </summary>
        private bool mAutoEatCone = true;

        /// <summary>
        /// SetIceCreamMakerMaterial gets this through IncrementDirtiness to choose between the
        /// spinning and the "Still" material.
        /// </summary>
        public bool IsChurning { get; set; }
        /// <summary>
        /// The flavor the machine now holds. The tooltip, cone materials, buffs and geometry
        /// refreshes all read it; null means none.
        /// </summary>
        public FlavorInfo mCurrentFlavorInfo = null;
        /// <summary>
        /// Effect handles are created lazily and disposed and nulled on stop. The Start methods use
        /// null as their "not yet created" test.
        /// </summary>
        private VisualEffect mStinkVFXHandle = null;
        private VisualEffect mConeStinkVFXHandle = null;
        /// <summary>
        /// Static, so the bonus notification runs once per world session for all makers.
        /// OnWorldQuitEventHandler resets it and OnShowedInitialTNS sets it.
        /// </summary>
        protected static bool mShowedInitialTNS = false;
        /// <summary>
        /// Substrings searched in ObjectInstanceName to recognise a fryer. Both spellings are
        /// checked because Contains is case-sensitive.
        /// </summary>
        private static string sDeepFryerName1 = "deepFryer";
        private static string sDeepFryerName2 = "DeepFryer";

        /// <summary>
        /// Prefixes the class key. For example, "MakeIceCream" becomes
        /// "Store/CatalogObjects/IceCreamMaker:MakeIceCream".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        #region Overrides of GameObject

        public override void OnCreation() {
            base.OnCreation();
        }

        /// <summary>
        /// Cleanable must be added before anything reads Cleanable, since SetIceCreamMakerMaterial
        /// and the interactions dereference it. The World events are static, so each maker gets
        /// every placement and world quit and filters them itself.
        /// </summary>
        public override void OnStartup() {
            AddComponent<CleanableComponent>(CleanableTuning);
            AddInteraction(MakeIceCream.Singleton);
            AddInteraction(GetIceCream.Singleton);
            AddInteraction(CleanOut.Singleton);
            AddInteraction(CreateNewFlavor.Singleton);
            AddInteraction(RemoveCustomFlavor.Singleton);
            AddInteraction(FrankenSimConverse.Singleton);
            AddInteraction(MakeDeepFriedIceCream.Singleton);
            AddInteraction(MakeDeepFriedMapleBaconIceCreamICM.Singleton);
            AddInteraction(MakeDeepFriedIceCreamFritterFromICM.Singleton);
            World.OnObjectPlacedInLotEventHandler += new EventHandler(OnPlacedInWorldHandler);
            World.OnWorldQuitEventHandler += new EventHandler(OnWorldQuitEventHandler);
            // Each handler returns Keep and checks that TargetObject is this maker, so only the
            // maker named in the event reacts.
            mMapleBaconIceCreamEventListener = EventTracker.AddListener((EventTypeId)kMakeDeepFriedMapleBaconEventId, OnMakeMapleBacon);
            mDeepFriedIceCreamEventListener = EventTracker.AddListener((EventTypeId)kMakeDeepFriedIceCreamEventId, OnMakeDeepFriedIceCream);
            mFriedFritterIceCreamEventListener = EventTracker.AddListener((EventTypeId)kMakeDeepFriedIceCreamFritterEventId, OnMakeIceCreamFritter);
            mShowedInitialTNSEventListener = EventTracker.AddListener((EventTypeId)kShowedInitialTNSEventId, OnShowedInitialTNS);
            mInitIceCreamFritterEventListener = EventTracker.AddListener((EventTypeId)kInitIceCreamFritterFlavorEventId, OnInitIceCreamFritter);
        }

        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Sims3.SimIFace.Slot slot, Sims3.SimIFace.AdditionalSlotPlacementCheckResults checks) {
            // Can't place objects in the ice cream maker ever
            return false;
        }

        /// <summary>
        /// Stops and disposes the stink effect parented to the maker's slot before the object goes
        /// away. Destroy does the same.
        /// </summary>
        public override void Dispose() {
            StopStinkVFX();
            base.Dispose();
        }

        public override void Destroy() {
            StopStinkVFX();
            base.Destroy();
        }
        /// <summary>
        /// In build/buy mode the base tooltip is used. Otherwise the current flavor shows only
        /// while servings remain. Custom names are shown as typed, while base names are localized
        /// through "Flavor_" plus mName; Coffee, for example, looks up "Flavor_Coffee".
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition) {
            string message = null;
            if (Sims3.Gameplay.Core.LotManager.sIsBuildBuyModeOn) {
                return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
            }

            if (mCurrentFlavorInfo != null && mAvailableServings > 0) {
                string flavor = null;
                if (mCurrentFlavorInfo.mID == FlavorID.CustomFlavor)
                    flavor = mCurrentFlavorInfo.mName;
                else
                    flavor = LocalizeString(false, "Flavor_" + mCurrentFlavorInfo.mName);

                message = LocalizeString(false, "CurrentFlavor") + ": " + flavor;
            }
            else
                message = LocalizeString(false, "NoServingsAvailable");

            return new SimpleTextTooltip(message);
        }

        /// <summary>
        /// A burning maker is never reported in use, even during a batch. Otherwise it reports busy
        /// for the whole time between the start of a make and the alarm callback, on top of the
        /// base check.
        /// </summary>
        public override bool InUse {
            get {
                if (Sims3.Gameplay.Controllers.FireManager.IsObjectBurning(this))
                    return false;

                if (mIceCreamBeingMade == true)
                    return true;

                return base.InUse;
            }
        }

        /// <summary>
        /// The churn sound is started as a loop, so it is stopped before the base reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation) {
            StopChurnSound();
            base.DoReset(resetInformation);
        }
        #endregion

        #region WorldEventHandlers

        /// <summary>
        /// Runs for every object placed on any lot. It acts only when the placed object is this
        /// maker, the notification has not yet run this session, and a fryer is on the lot. It then
        /// rewards every actor and notifies through the first one iterated.
        /// </summary>
        private void OnPlacedInWorldHandler(object sender, EventArgs e) {
            Sims3.SimIFace.World.OnObjectPlacedInLotEventArgs args = e as Sims3.SimIFace.World.OnObjectPlacedInLotEventArgs;
            GameObject gameObject = GameObject.GetObject(args.ObjectId);
            if ((gameObject == this) && (!mShowedInitialTNS && DeepFryerInRange())) {
                List<Sim> currentActors = LotCurrent.GetAllActors();
                bool firstTime = true;
                foreach (Sim sim in currentActors) {
                    sim.SimDescription.IncrementLifetimeHappiness(kDeepFryer_IceCreamMaker_LHP_Bonus);
                    if ((sim != null) && firstTime) {
                        // Uses the fryer's localization key, filled with the household name and
                        // the bonus amount.
                        string message = Sims3.Gameplay.Utilities.Localization.LocalizeString(false, "Store/CatalogObjects/DeepFryer:SeriousHomeChefs", LotCurrent.Household.Name, kDeepFryer_IceCreamMaker_LHP_Bonus);
                        sim.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kGameMessagePositive);
                        firstTime = false;
                        // Listening makers handle this in OnShowedInitialTNS, which sets the
                        // static flag and then unregisters itself.
                        EventTracker.SendEvent((EventTypeId)kShowedInitialTNSEventId, sim);
                    }
                }
                mShowedInitialTNS = true;
            }
        }

        /// <summary>
        /// The custom flavors are collected first and removed afterwards, because removing from a
        /// List while a foreach walks it throws InvalidOperationException. MapleBacon has its own
        /// id and stays, as do the base flavors.
        /// </summary>
        private void OnWorldQuitEventHandler(object sender, EventArgs e) {
            List<FlavorInfo> toBeRemoved = new List<FlavorInfo>();

            foreach (FlavorInfo flavor in Flavors) {
                if (flavor.mID == FlavorID.CustomFlavor)
                    toBeRemoved.Add(flavor);
            }

            foreach (FlavorInfo flavor in toBeRemoved)
                Flavors.Remove(flavor);
            mCustomFlavorsCreated = 0;

            mShowedInitialTNS = false;
        }

        #endregion // event handlers

        /// <summary>
        /// Returns the first flavor with the id, or null. Asking for CustomFlavor would give
        /// whichever custom flavor comes first.
        /// </summary>
        private FlavorInfo GetFlavor(FlavorID flavorId) {
            foreach (FlavorInfo flavor in Flavors) {
                if (flavor.mID == flavorId)
                    return flavor;
            }
            return null;
        }

        /// <summary>
        /// Re-creates a stored flavor and counts it, unless Flavors already holds it (another maker
        /// loaded it first).
        /// </summary>
        private static void RestoreFlavor(FlavorID id, string name, string ownerName, string material) {
            // A flavor counts as the same when id, name and owner match; material is not compared.
            // A match means another maker already restored it.
            foreach (FlavorInfo flavor in Flavors) {
                if ((flavor.mID == id) && (flavor.mName == name) && (flavor.mOwnerName == ownerName))
                    return;
            }
            new FlavorInfo(id, name, ownerName, material);
            mCustomFlavorsCreated++;
        }

        /// <summary>
        /// Counts flavors whose owner string equals the Sim's name. Base and MapleBacon flavors
        /// have a null owner and are not counted against a named Sim.
        /// </summary>
        private int NumSimCreatedCustomFlavors(Sim actor) {
            int numCreated = 0;
            foreach (FlavorInfo flavor in Flavors) {
                if (flavor.mOwnerName == actor.Name)
                    numCreated++;
            }
            return numCreated;
        }

        /// <summary>
        /// Each Make… event is turned into an interaction pushed as a continuation on the event's
        /// actor against this maker. This one starts the maple bacon path.
        /// </summary>
        private ListenerAction OnMakeMapleBacon(Event e) {
            if ((e.Actor != null) && (e.TargetObject == this))
                e.Actor.InteractionQueue.PushAsContinuation(MakeDeepFriedMapleBaconIceCream.Singleton, this, false);
            return ListenerAction.Keep;
        }
        /// <summary>
        /// Starts the deep-fried ice cream path for the event's actor.
        /// </summary>
        private ListenerAction OnMakeDeepFriedIceCream(Event e) {
            if ((e.Actor != null) && (e.TargetObject == this))
                e.Actor.InteractionQueue.PushAsContinuation(MakeDeepFriedIceCream.Singleton, this, false);
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Starts the fritter assembly, which needs the actor to hold a serving container.
        /// </summary>
        private ListenerAction OnMakeIceCreamFritter(Event e) {
            if ((e.Actor != null) && (e.TargetObject == this))
                e.Actor.InteractionQueue.PushAsContinuation(MakeDeepFriedIceCreamFritter.Singleton, this, false);
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Starts the fritter path that first makes sure the maker has servings.
        /// </summary>
        private ListenerAction OnInitIceCreamFritter(Event e) {
            if ((e.Actor != null) && (e.TargetObject == this))
                e.Actor.InteractionQueue.PushAsContinuation(MakeDeepFriedIceCreamFritterFromICM.Singleton, this, false);
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Returning Remove unregisters this listener after the first event. The flag is static, so
        /// every maker sees the change.
        /// </summary>
        private ListenerAction OnShowedInitialTNS(Event e) {
            mShowedInitialTNS = true;
            return ListenerAction.Remove;
        }

        #region IExportableContent
        /// <summary>
        /// Calls the base import first, then reads the count and that many records keyed with the
        /// same property ids. Each record goes through RestoreFlavor, so flavors already in the
        /// list are not duplicated. A missing count defaults to 0 and nothing is restored.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) {
            bool super = base.ImportContent(resKeyTable, objIdTable, reader);
            int storedCount;
            reader.ReadInt32(kCustomFlavors, out storedCount, 0);
            for (int i = 0; i < storedCount; i++) {
                int flavorId;
                reader.ReadInt32(kFlavorID, out flavorId, 0);
                string name;
                reader.ReadString(kFlavorName, out name, null);
                string ownerName;
                reader.ReadString(kFlavorOwner, out ownerName, null);
                string material;
                reader.ReadString(kFlavorMaterial, out material, null);
                RestoreFlavor((FlavorID)flavorId, name, ownerName, material);
            }
            return super;
        }

        /// <summary>
        /// Writes the shared counter, then one record for each CustomFlavor entry in the list.
        /// ImportContent reads exactly the counted number of records back.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) {
            bool super = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteInt32(kCustomFlavors, mCustomFlavorsCreated);
            foreach (FlavorInfo entry in Flavors) {
                if (entry.mID == FlavorID.CustomFlavor) {
                    writer.WriteInt32(kFlavorID, (int)entry.mID);
                    writer.WriteString(kFlavorName, entry.mName);
                    writer.WriteString(kFlavorOwner, entry.mOwnerName);
                    writer.WriteString(kFlavorMaterial, entry.mMaterial);
                }
            }
            return super;
        }

        #endregion
        /// <summary>
        /// Binary load that mirrors Write field by field: the count, then per record id, name,
        /// owner and material. The order must stay in step with Write.
        /// </summary>
        public void Read(FastStreamReader reader, IPersistReader persistReader) {
            int storedCount = reader.ReadInt32();
            for (int i = 0; i < storedCount; i++) {
                FlavorID flavorId = (FlavorID)reader.ReadInt32();
                string name = reader.ReadString();
                string ownerName = reader.ReadString();
                string material = reader.ReadString();
                RestoreFlavor(flavorId, name, ownerName, material);
            }
        }


        /// <summary>
        /// Writes the static counter followed by every custom flavor, so each maker saves the whole
        /// shared set.
        /// </summary>
        public void Write(FastStreamWriter writer, IPersistWriter persistWriter) {
            writer.Write(mCustomFlavorsCreated);
            foreach (FlavorInfo entry in Flavors) {
                if (entry.mID == FlavorID.CustomFlavor) {
                    writer.Write((int)entry.mID);
                    writer.Write(entry.mName);
                    writer.Write(entry.mOwnerName);
                    writer.Write(entry.mMaterial);
                }
            }
        }

        /// <summary>
        /// Routing only happens when the maker's parent is a Counter; anywhere else the method
        /// returns false. Exit reasons already on the Sim are cleared before routing to the object
        /// on the surface.
        /// </summary>
        public bool RouteToIceCreamMaker(Sim actor) {
            Counter Counter = Parent as Counter;
            if (Counter != null) {
                actor.ClearExitReasons();
                if (SurfaceUtil.RouteToObjectOnSurface(Counter, actor, this))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Dirties the maker and, if cleanable, the counter under it. It then refreshes the
        /// material, which switches to "Dirty" and starts the stink once the maker needs cleaning.
        /// </summary>
        public void IncrementDirtiness(Sim actor) {
            if (IsCleanable)
                Cleanable.DirtyInc(actor);

            Counter surface = Parent as Counter;
            if ((surface != null) && surface.IsCleanable)
                surface.Cleanable.DirtyInc(actor);

            SetIceCreamMakerMaterial(mCurrentFlavorInfo, IsChurning);
        }

        /// <summary>
        /// Creates the effect once. If an existing handle has already started it does nothing, so
        /// repeated calls do not restart or stack the effect.
        /// </summary>
        public void StartStinkVFX() {
            bool started = false;
            if (mStinkVFXHandle == null)
                mStinkVFXHandle = VisualEffect.Create("store_iceCreamMaker_stink");
            else
                started = mStinkVFXHandle.HasEffectStarted();
            if (!started && (mStinkVFXHandle != null)) {
                mStinkVFXHandle.ParentTo(this, kStinkVFXSlot);
                mStinkVFXHandle.Start();
            }
        }

        /// <summary>
        /// Disposes and nulls the handle, so the next StartStinkVFX creates a fresh effect.
        /// </summary>
        public void StopStinkVFX() {
            if (mStinkVFXHandle != null) {
                mStinkVFXHandle.Stop();
                mStinkVFXHandle.Dispose();
                mStinkVFXHandle = null;
            }
        }

        /// <summary>
        /// The flies effect is parented to the actor's right-hand slot, where the cone is held, and
        /// starts only if that parenting succeeds.
        /// </summary>
        public void StartConeStinkVFX(GameObject cone, Sim actor) {
            bool started = false;
            if (mConeStinkVFXHandle == null) {
                mConeStinkVFXHandle = VisualEffect.Create("plateStinkFlies");
            }
            else {
                started = mConeStinkVFXHandle.HasEffectStarted();
            }
            if (!started && (mConeStinkVFXHandle != null) && mConeStinkVFXHandle.ParentTo(actor, Sim.ContainmentSlots.RightHand)) {
                mConeStinkVFXHandle.Start();
            }
        }

        public void StopConeStinkVFX() {
            if (mConeStinkVFXHandle != null) {
                mConeStinkVFXHandle.Stop();
                mConeStinkVFXHandle.Dispose();
                mConeStinkVFXHandle = null;
            }
        }

        /// <summary>
        /// A dirty machine always gets "Dirty" plus stink, whatever the flavor. A clean one with a
        /// flavor gets its material, with "Still" added when not spinning: flavorCoffee becomes
        /// "flavorCoffeeStill". A clean one without a flavor gets "Default" and the stink is
        /// stopped.
        /// </summary>
        public void SetIceCreamMakerMaterial(FlavorInfo flavor, bool spinning) {
            string material = "Default";
            if (Cleanable.NeedsToBeCleaned) {
                material = "Dirty";
                StartStinkVFX();
            }
            else {
                if (flavor != null) {
                    material = flavor.mMaterial;
                    if (spinning == false)
                        material = material + "Still";
                }
                StopStinkVFX();
            }
            SetMaterial(material);
        }

        /// <summary>
        /// With the default of 8: 0 or fewer gives base, 1 to 4 gives halfFull, and 5 to 8 gives
        /// full.
        /// </summary>
        public void SetGeometryStateFromServings() {
            if (AvailableServings <= 0)
                SetGeometryState("base");
            else if (AvailableServings <= (kInitialNumberOfServings / 2))
                SetGeometryState("halfFull");
            else
                SetGeometryState("full");
        }

        /// <summary>
        /// Material for a cone prop. A dirty machine gives "flavorSpoiled", but only when a flavor
        /// is set; with no flavor the result is "Default" even if dirty.
        /// </summary>
        public string GetIceCreamMaterialName(FlavorInfo flavor) {
            if (flavor != null) {
                if (Cleanable.NeedsToBeCleaned)
                    return "flavorSpoiled";

                return flavor.mMaterial;
            }

            return "Default";
        }

        private string NoDeepFryerAvailable() {
            return LocalizeString(false, "ICMNoDeepFryerAvailable");
        }

        /// <summary>
        /// Alarm callback that finishes a batch. Clearing mIceCreamBeingMade comes first, so the
        /// make loop's delegate ends DoLoop even when the method returns early.
        /// </summary>
        private void IceCreamMadeCallback() {
            mIceCreamBeingMade = false;
            // On this early return only the flag changes: servings, the churn sound and the
            // material stay as they were.
            if ((mCurrentSim == null) || (mSelectedFlavor == null) || (mCurrentII == null))
                return;

            List<Sim> currentActors = LotCurrent.GetAllActors();
            AvailableServings = kInitialNumberOfServings;
            if (currentActors != null) {
                foreach (Sim sim in currentActors) {
                    // The making Sim is skipped. With the default threshold of 0, only other Sims
                    // with negative hunger get a queued cone.
                    if ((sim != null) && (sim != mCurrentSim) && (sim.Motives.GetValue(CommodityKind.Hunger) < kMaxHungerForShout)) {
                        // The queued instance copies the autonomy and cancellability of the make
                        // interaction. AddNext places it right after each Sim's current
                        // interaction.
                        InteractionInstance getIceCreamInstance = GetIceCream.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), mCurrentII.Autonomous, mCurrentII.CancellableByPlayer);
                        sim.InteractionQueue.AddNext(getIceCreamInstance);
                    }
                }
            }

            mCurrentSim.Motives.SetValue(CommodityKind.Fun, mCurrentSim.Motives.GetValue(CommodityKind.Fun) + kFunIncrementForCooking);
            SetGeometryStateFromServings();
            IsChurning = false;
            StopChurnSound();
            // The batch's flavor becomes the machine's flavor here. Cones and the tooltip follow
            // it from now on, and the material is set to its still variant.
            mCurrentFlavorInfo = mSelectedFlavor;
            SetIceCreamMakerMaterial(mCurrentFlavorInfo, false);

            // The fritter path hands off to the closest fryer through an event instead of taking a
            // cone.
            if (mInitingFriedIceCreamFritter) {
                EventTracker.SendEvent((EventTypeId)kDeepFriedIceCreamFritterEventId, mCurrentSim, GetClosestDeepFryer(mCurrentSim));
                mInitingFriedIceCreamFritter = false;
            }
            else if (mMakingDeepFriedIceCream && mAutoEatCone) {
                mCurrentSim.InteractionQueue.PushAsContinuation(GetIceCream.Singleton, this, false);
            }
            else {
                mMakingDeepFriedIceCream = false;
                // The Sim is given a cone only when its queue holds at most the running
                // interaction, so a Sim with queued plans is not interrupted.
                if (mAutoEatCone && (mCurrentSim.InteractionQueue.Count <= 1))
                    mCurrentSim.InteractionQueue.PushAsContinuation(GetIceCream.Singleton, this, false);
            }

            StopChurnSound();
            mCurrentSim = null;
            mSelectedFlavor = null;
            mCurrentII = null;
        }

        /// <summary>
        /// Hourly spoil tick. It drops its own handle, dirties the machine through the first actor
        /// on the lot (if there is one), and re-arms only while servings remain. An empty maker
        /// therefore stops spoiling until the next batch arms it again.
        /// </summary>
        private void IncSpoiledCallback() {
            if (mIncSpoiledAlarmHandle != AlarmHandle.kInvalidHandle) {
                RemoveAlarm(mIncSpoiledAlarmHandle);
                mIncSpoiledAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            if (AvailableServings > 0) {
                List<Sim> currentActors = LotCurrent.GetAllActors();
                if (currentActors.Count > 0)
                    IncrementDirtiness(currentActors[0]);

                // Passing null with a dirty machine still selects "Dirty" and starts the stink.
                if (Cleanable.NeedsToBeCleaned)
                    SetIceCreamMakerMaterial(null, false);

                // AlwaysPersisted, so spoiling carries across a save, unlike the make alarm.
                mIncSpoiledAlarmHandle = AddAlarm(60.0f, TimeUnit.Minutes, IncSpoiledCallback, "Inc Spoiled alarm", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Starts only when no loop is playing, so repeated calls do not stack sounds.
        /// </summary>
        private void StartChurnSound() {
            if (mChurnAudioHandle == 0)
                mChurnAudioHandle = Audio.StartObjectSound(ObjectId, sChurnAudioLoop, true);
        }

        private void StopChurnSound() {
            if (mChurnAudioHandle != 0) {
                Audio.StopObjectSound(ObjectId, mChurnAudioHandle);
                mChurnAudioHandle = 0;
            }
        }

        /// <summary>
        /// Leaves carry and destroys whatever is in either hand: cones, plates or anything else the
        /// Sim holds.
        /// </summary>
        private void ClearCarry(Sim actor) {
            if (actor.CarryStateMachine != null)
                CarrySystem.ExitCarry(actor);

            DestroyHeldObjects(Slots.GetChildren(actor.ObjectId, Sim.ContainmentSlots.RightHand));
            DestroyHeldObjects(Slots.GetChildren(actor.ObjectId, Sim.ContainmentSlots.LeftHand));
        }

        /// <summary>
        /// Each held object is unparented before Destroy so it leaves the hand slot first. Ids that
        /// no longer resolve are skipped.
        /// </summary>
        private static void DestroyHeldObjects(ObjectGuid[] heldObjects) {
            foreach (ObjectGuid heldGuid in heldObjects) {
                GameObject heldObject = GameObject.GetObject(heldGuid);
                if (heldObject != null) {
                    heldObject.UnParent();
                    heldObject.Destroy();
                }
            }
        }

        /// <summary>
        /// True when another Sim on the actor's lot has CleanOut on this maker queued and is now
        /// running some CleanOut interaction.
        /// </summary>
        protected bool IsAlreadyBeingCleaned(Sim actor) {
            foreach (Sim sim in actor.LotCurrent.GetAllActors()) {
                if ((sim != actor) && sim.InteractionQueue.HasInteractionOfTypeAndTarget(CleanOut.Singleton, this) && (sim.InteractionQueue.GetCurrentInteraction() is CleanOut))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// "In range" means anywhere on the maker's lot: any uncharred object whose instance name
        /// contains either fryer substring.
        /// </summary>
        private bool DeepFryerInRange() {
            foreach (GameObject lotObject in LotCurrent.GetObjects<GameObject>()) {
                if (!lotObject.Charred && (lotObject.ObjectInstanceName.Contains(sDeepFryerName1) || lotObject.ObjectInstanceName.Contains(sDeepFryerName2)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Distance is measured from the maker to each uncharred fryer. The result is null when
        /// none is found, and the events sent with it then carry a null target.
        /// </summary>
        private GameObject GetClosestDeepFryer(Sim actor) {
            float closestDistance = float.MaxValue;
            GameObject closestFryer = null;
            foreach (GameObject lotObject in LotCurrent.GetObjects<GameObject>()) {
                if (!lotObject.Charred && (lotObject.ObjectInstanceName.Contains(sDeepFryerName1) || lotObject.ObjectInstanceName.Contains(sDeepFryerName2))) {
                    float distance = GetDistanceToObject(lotObject);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        closestFryer = lotObject;
                    }
                }
            }
            return closestFryer;
        }

        /// <summary>
        /// Fills the maker with a batch. Run arms the alarm and then waits in a loop until
        /// IceCreamMadeCallback clears mIceCreamBeingMade or the user cancels.
        /// </summary>
        private sealed class MakeIceCream : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeIceCream> {
                /// <summary>
                /// Only the actor's age and a charred maker block it. Servings are not checked, so
                /// starting a batch throws away what is left.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.SimDescription.ChildOrBelow || target.Charred)
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeIceCream");
                }

                /// <summary>
                /// Offers one selectable row per flavor, MapleBacon excluded. Custom flavors appear
                /// only to the Sim whose name owns them; base flavors appear localized. Each row
                /// carries its FlavorInfo, which Run reads back through GetSelectedObject.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows) {
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    List<ObjectPicker.RowInfo> purchaseableFlavorRows = new List<ObjectPicker.RowInfo>();

                    foreach (FlavorInfo flavor in Flavors) {
                        if (flavor.mID != FlavorID.MapleBacon) {
                            List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                            string localName = null;
                            if (flavor.mOwnerName != null) {
                                if (flavor.mOwnerName == parameters.Actor.Name)
                                    localName = flavor.mName;
                            }
                            else
                                localName = LocalizeString(false, "Flavor_" + flavor.mName);

                            if (localName != null) {
                                columns.Add(new ObjectPicker.TextColumn(localName));
                                ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(flavor, columns);
                                purchaseableFlavorRows.Add(row);
                            }
                        }
                    }

                    string actionstring = LocalizeString(false, "Flavor_Caption");
                    headers.Add(new ObjectPicker.HeaderInfo(actionstring, "Ui/Tooltip/ObjectPicker:Name", 256));
                    listObjs.Add(new ObjectPicker.TabInfo("Flavor rows", "Flavor rows", purchaseableFlavorRows));
                }
            }
            protected override bool Run() {
                if (!Target.RouteToIceCreamMaker(Actor)) {
                    Target.ClearCarry(Actor);
                    return false;
                }

                // get rid of any counter flavors
                Target.AvailableServings = 0;

                // The selection is null when the interaction was pushed as a continuation by the
                // deep-fried paths. The flavor the caller put in mCurrentFlavorInfo is then used.
                FlavorInfo selectedFlavor = GetSelectedObject() as FlavorInfo;

                // if no flavor selected, use the one from the counter
                if (selectedFlavor == null)
                    Target.SetIceCreamMakerMaterial(Target.mCurrentFlavorInfo, true);
                else
                    Target.SetIceCreamMakerMaterial(selectedFlavor, true);
                Target.SetGeometryStateFromServings();

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("IceCreamMaker_store", "Enter", "x", "iceCreamMaker");
                mCurrentStateMachine.SetActor("iceCreamMaker", Target);
                // Set before the alarm is armed, so InUse reports busy and the loop delegate keeps
                // waiting.
                Target.mIceCreamBeingMade = true;
                // Bacon branch, reached only without a picker choice while the current flavor is
                // MapleBacon, as set by MakeDeepFriedMapleBaconIceCream. It creates plate and
                // bacon props out of the world for the animation and registers the events that
                // remove them.
                if ((selectedFlavor == null) && (Target.mCurrentFlavorInfo != null) && (Target.mCurrentFlavorInfo.mID == FlavorID.MapleBacon)) {
                    newPlateGuid = GlobalFunctions.CreateProp("Plate", ProductVersion.EP1, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                    newBaconGuid = GlobalFunctions.CreateProp("foodEatFriedBacon", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                    newPlate = GameObject.GetObject(newPlateGuid);
                    newBacon = GameObject.GetObject(newBaconGuid);
                    if ((newPlate != null) && (newBacon != null)) {
                        SetActor("Plate", newPlate);
                        SetActor("FriedBacon", newBacon);
                    }
                    AddOneShotScriptEventHandler(kRemovePlateEventId, OnAnimationEvent);
                    AddOneShotScriptEventHandler(kRemoveBaconEventId, OnAnimationEvent);
                    // Stops the carry state machine before the Sim's held plate and its food are
                    // released from use and destroyed, so the bacon animation starts with empty
                    // hands.
                    if (Actor.CarryStateMachine != null) {
                        Actor.CarryStateMachine.RequestState("x", "Exit");
                        Actor.CarryStateMachine = null;
                    }
                    if (Actor != null) {
                        Plate heldBowl = Actor.GetObjectInRightHand() as Plate;
                        if (heldBowl != null) {
                            if (heldBowl.IsActorUsingMe(Actor))
                                heldBowl.RemoveFromUseList(Actor);
                            if (heldBowl.ThingToEat != null) {
                                if (heldBowl.ThingToEat.IsActorUsingMe(Actor))
                                    heldBowl.ThingToEat.RemoveFromUseList(Actor);
                                heldBowl.ThingToEat.UnParent();
                                heldBowl.ThingToEat.Destroy();
                            }
                            heldBowl.UnParent();
                            heldBowl.Destroy();
                        }
                    }
                    mCurrentStateMachine.RequestState(false, "x", "Make Bacon Flavor Ice Cream_1", SACS.DriverRequestFlags.FinalStateImmediate | SACS.DriverRequestFlags.RequireRunForStateChange);
                    AnimateSim("Make Bacon Flavor Ice Cream");
                    Target.ClearCarry(Actor);
                }
                else
                    AnimateSim("MakeIceCream");
                Target.StartChurnSound();
                Target.SetGeometryState("halfFull");
                Target.IsChurning = true;
                Target.mCurrentSim = Actor;
                Target.mSelectedFlavor = GetSelectedObject() as FlavorInfo;
                // Without a selection, an autonomous Sim gets a random base flavor when the
                // machine is empty, or when it holds a flavor outside the deep-fried and maple
                // bacon paths. A user-directed run with no flavor at all leaves mSelectedFlavor
                // null, so the callback returns early.
                if (Target.mSelectedFlavor == null) {
                    bool getRandom = false;
                    if (Target.mCurrentFlavorInfo == null) {
                        if (Autonomous == true)
                            getRandom = true;
                    }
                    else {
                        if ((Autonomous == true) && (Target.mInitingFriedIceCreamFritter == false) && (Target.mMakingDeepFriedIceCream == false) && (Target.mCurrentFlavorInfo.mID != FlavorID.MapleBacon))
                            getRandom = true;
                    }
                    if (getRandom == true) {
                        // Indexes Flavors with a bound based on the base flavor count. The seven
                        // base flavors sit at the head of the list, so the pick falls among them.
                        Target.mCurrentFlavorInfo = Target.mCurrentFlavorInfo = IceCreamMaker.Flavors[RandomUtil.GetInt(IceCreamMaker.BaseFlavors.Length - 1)];
                    }
                    Target.mSelectedFlavor = Target.mCurrentFlavorInfo;
                    Target.SetIceCreamMakerMaterial(Target.mSelectedFlavor, true);
                }
                Target.mCurrentII = this;
                // Any earlier make alarm is removed, so each maker has at most one pending batch.
                if (Target.mMakeIceCreamAlarmHandle != AlarmHandle.kInvalidHandle)
                    Target.RemoveAlarm(Target.mMakeIceCreamAlarmHandle);
                // NeverPersisted, so a save does not keep a batch that is still churning.
                Target.mMakeIceCreamAlarmHandle = Target.AddAlarm(kMakeIceCreamTime, TimeUnit.Minutes, Target.IceCreamMadeCallback, "Make ice cream alarm", AlarmType.NeverPersisted);
                Target.AlarmWillYield(Target.mMakeIceCreamAlarmHandle);
                // The spoil alarm is armed once and then re-arms itself from IncSpoiledCallback.
                if (Target.mIncSpoiledAlarmHandle == AlarmHandle.kInvalidHandle) {
                    Target.mIncSpoiledAlarmHandle = Target.AddAlarm(60.0f, TimeUnit.Minutes, Target.IncSpoiledCallback, "Inc Spoiled alarm", AlarmType.AlwaysPersisted);
                }

                AnimateSim("Wait");
                // Ends on user cancel, or when the delegate adds CancelledByGreyedOutUI after the
                // callback clears mIceCreamBeingMade. A cancel leaves the alarm pending, so the
                // batch still completes later.
                bool result = DoLoop(ExitReason.UserCanceled | ExitReason.CancelledByGreyedOutUI, MakeIceCreamDelegate, mCurrentStateMachine);
                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit();
                // Stored for the next callback to decide on auto-eating; a cancelled run stores
                // false.
                Target.mAutoEatCone = result;
                Target.IncrementDirtiness(Actor);
                Target.ClearCarry(Actor);
                return result;
            }

            /// <summary>
            /// Props created only for the maple bacon animation; the animation events destroy them.
            /// </summary>
            private ObjectGuid newPlateGuid = ObjectGuid.InvalidObjectGuid;
            private ObjectGuid newBaconGuid = ObjectGuid.InvalidObjectGuid;
            private GameObject newPlate;
            private GameObject newBacon;
            private GameObject oldPlate;
            private GameObject oldBacon;

            /// <summary>
            /// Each event fades its prop to zero opacity at once and destroys it. Events from a
            /// null state machine client are ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt) {
                if (smc != null) {
                    switch (evt.EventId) {
                        case kRemovePlateEventId:
                            if (newPlate != null) {
                                newPlate.SetOpacity(0, 0);
                                newPlate.Destroy();
                            }
                            break;
                        case kRemoveBaconEventId:
                            if (newBacon != null) {
                                newBacon.SetOpacity(0, 0);
                                newBacon.Destroy();
                            }
                            break;
                        case kRemoveFromCarryEventId:
                            if (oldBacon != null) {
                                oldBacon.UnParent();
                                oldBacon.Destroy();
                            }
                            if (oldPlate != null) {
                                oldPlate.UnParent();
                                oldPlate.Destroy();
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Runs each loop tick and asks the loop to exit once the batch is done.
            /// </summary>
            private void MakeIceCreamDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData) {
                if (Target.mIceCreamBeingMade != true) {
                    Actor.AddExitReason(ExitReason.CancelledByGreyedOutUI);
                }
            }
        }
        /// <summary>
        /// Takes one serving as a cone. The Sim walks a short way off and eats, unless the
        /// deep-fried flag sends the cone toward the fryer.
        /// </summary>
        private sealed class GetIceCream : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, GetIceCream> {
                private string NoServingsAvailable() {
                    return LocalizeString(false, "NoServingsAvailable");
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "HaveSome");
                }

                /// <summary>
                /// Charred makers are hidden. An empty maker is greyed out with the no-servings
                /// tooltip.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (target.AvailableServings <= 0) {
                        greyedOutTooltipCallback = delegate() { return NoServingsAvailable(); };
                        return false;
                    }

                    return true;
                }
            }
            protected override bool Run() {
                ObjectGuid coneGuid = ObjectGuid.InvalidObjectGuid;
                // Stops any flies effect left over from an earlier spoiled cone before a new one
                // is made.
                Target.StopConeStinkVFX();
                if (!Target.RouteToIceCreamMaker(Actor)) {
                    Target.ClearCarry(Actor);
                    return false;
                }
                // This first cone is only an animation prop. If it cannot be created the
                // interaction fails before entering the state machine.
                coneGuid = GlobalFunctions.CreateProp(kIceCreamConeName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                if (coneGuid == ObjectGuid.InvalidObjectGuid)
                    return false;
                World.ObjectSetMaterial(coneGuid, Target.GetIceCreamMaterialName(Target.mCurrentFlavorInfo), 0, true);
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("IceCreamMaker_store", "Enter", "x", "iceCreamMaker");
                mCurrentStateMachine.SetPropActor(kIceCreamConeAnimPropName, coneGuid);
                AnimateSim("GetIceCream");
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit();
                GameObject newCone = null;
                // The animation prop is replaced by a newly created cone carried in the hand, and
                // the prop itself is destroyed.
                IceCreamCone toBeDeleted = GameObject.GetObject(coneGuid) as IceCreamCone;
                // Fryer branch: the prop's name is briefly set to its material name while the
                // flavor event is sent, then hidden again. The serving count is not lowered here,
                // and no HaveSome follows; the carried cone goes with the event to the closest
                // fryer.
                if (Target.mMakingDeepFriedIceCream) {
                    toBeDeleted.NameComponent.Enabled = true;
                    toBeDeleted.NameComponent.SetName(Target.GetIceCreamMaterialName(Target.mCurrentFlavorInfo));
                    EventTracker.SendEvent((EventTypeId)kGetIceCreamFlavorEventId, Actor, toBeDeleted);
                    toBeDeleted.NameComponent.Enabled = false;
                    Target.mMakingDeepFriedIceCream = false;
                    coneGuid = GlobalFunctions.CreateProp(kIceCreamConeName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                    newCone = GameObject.GetObject(coneGuid);
                    if (newCone != null) {
                        World.ObjectSetMaterial(coneGuid, Target.GetIceCreamMaterialName(Target.mCurrentFlavorInfo), 0, true);
                        CarrySystem.EnterWhileHolding(Actor, newCone as ICarryable, true);
                    }
                    if (toBeDeleted != null) {
                        toBeDeleted.UnParent();
                        toBeDeleted.Destroy();
                    }

                    EventTracker.SendEvent((EventTypeId)kDeepFriedIceCreamEventId, Actor, Target.GetClosestDeepFryer(Actor));

                    return true;
                }

                coneGuid = GlobalFunctions.CreateProp(kIceCreamConeName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                newCone = GameObject.GetObject(coneGuid);
                if (newCone != null) {
                    World.ObjectSetMaterial(coneGuid, Target.GetIceCreamMaterialName(Target.mCurrentFlavorInfo), 0, true);

                    // A dirty machine makes a spoiled cone, and the flies are attached to the
                    // Sim's hand.
                    if (Target.Cleanable.NeedsToBeCleaned) {
                        Target.StartConeStinkVFX(newCone, Actor);
                    }

                    CarrySystem.EnterWhileHolding(Actor, newCone as ICarryable, true);
                }

                if (toBeDeleted != null) {
                    toBeDeleted.UnParent();
                    toBeDeleted.Destroy();
                }

                // One serving leaves the machine even if the walk-off below fails; with 8
                // servings, taking one leaves 7 and full geometry.
                Target.AvailableServings -= 1;
                Target.SetGeometryStateFromServings();

                bool bPushHaveSome = false;

                // The Sim wanders 2 to 3 metres within its current room, then turns to face the
                // maker. Only if both succeed is HaveSome pushed as a continuation.
                if (Actor.Wander(2.0f, 3.0f, RouteDistancePreference.NoPreference, new int[] { Actor.RoomId }, true, null, true) && Actor.RouteTurnToFace(Target.Position)) {
                    InteractionInstance haveSomeInstance = HaveSome.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, true);
                    Actor.InteractionQueue.PushAsContinuation(haveSomeInstance, true);
                    bPushHaveSome = true;
                }

                // If the walk fails, the cone is destroyed and the hands cleared, and the
                // interaction reports failure.
                if (!bPushHaveSome) {
                    if (newCone != null) {
                        newCone.UnParent();
                        newCone.Destroy();
                    }
                    Target.ClearCarry(Actor);
                }

                return bPushHaveSome;
            }
        }
        /// <summary>
        /// Eats a cone and applies the result buffs. It always destroys the carried cone and makes
        /// its own prop for the eating animation.
        /// </summary>
        private sealed class HaveSome : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();
            private GameObject mHaveSomeCone = null;
            private bool mFailed = false;

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, HaveSome> {
                private string NoServingsAvailable() {
                    return LocalizeString(false, "NoServingsAvailable");
                }

                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "HaveSome");
                }
            }
            /// <summary>
            /// With the default of 5 minutes each slice is about 1.67. The geometry is full up to
            /// 1.67, halfFull up to about 4.58 (2.75 slices), then used, and the loop exits after
            /// 5. Hunger rises by 10 on every tick.
            /// </summary>
            private void EatLoop(StateMachineClient smc, InteractionInstance.LoopData data) {
                if (data.mLifeTime > kHaveSomeEatTime)
                    Actor.AddExitReason(ExitReason.CancelledByGreyedOutUI);
                else {
                    if (mHaveSomeCone != null) {
                        float sliceTime = kHaveSomeEatTime / 3;
                        if (data.mLifeTime > (sliceTime * 2.75))
                            mHaveSomeCone.SetGeometryState("used");
                        else if (data.mLifeTime > sliceTime)
                            mHaveSomeCone.SetGeometryState("halfFull");
                        else
                            mHaveSomeCone.SetGeometryState("full");
                    }

                    Actor.Motives.ChangeValue(CommodityKind.Hunger, 10.0f);
                }
            }

            protected override bool Run() {
                mFailed = false;
                // The cone carried from GetIceCream is destroyed and a fresh prop is created for
                // the eating state machine.
                mHaveSomeCone = Actor.GetObjectInRightHand();
                if (mHaveSomeCone != null) {
                    mHaveSomeCone.UnParent();
                    mHaveSomeCone.Destroy();
                    mHaveSomeCone = null;
                }
                Target.ClearCarry(Actor);
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("IceCreamMaker_store", "EnterEatIceCream", "x");
                ObjectGuid coneGuid = GlobalFunctions.CreateProp(kIceCreamConeName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                if (coneGuid != ObjectGuid.InvalidObjectGuid) {
                    World.ObjectSetMaterial(coneGuid, Target.GetIceCreamMaterialName(Target.mCurrentFlavorInfo), 0, true);
                    mHaveSomeCone = GameObject.GetObject(coneGuid);
                }
                mCurrentStateMachine.SetActor(kIceCreamConeAnimPropName, mHaveSomeCone);
                // The drop is decided before eating; a dropped cone skips the loop entirely.
                if (RandomUtil.RandomChance(kRandomDropConeChance))
                    mFailed = true;
                AnimateSim("LoopEatIceCream");
                bool result = false;
                ExitReason exitReason = ExitReason.None;
                if (!mFailed) {
                    result = DoLoop(ExitReason.Default, EatLoop, mCurrentStateMachine);
                    exitReason = Actor.ExitReason;
                }
                // Buffs come only from a loop that finished without a drop. A dirty machine gives
                // the spoiled buff; otherwise the comfort buff is given, plus flavor extras.
                if (result && !mFailed) {
                    if (Target.Cleanable.NeedsToBeCleaned) {
                        Actor.BuffManager.AddElement(BuffNames.SpoiledFlavor, Origin.FromUnswinnableFutureArcs);
                    }
                    else {
                        Actor.BuffManager.AddElement(kComfortFoodBuffStore, Origin.None);
                        if (Target.mCurrentFlavorInfo != null) {
                            // Coffee adds two coffee buffs and 15 Energy; MapleBacon adds the
                            // bacon buff.
                            if (Target.mCurrentFlavorInfo.mID == IceCreamMaker.FlavorID.Coffee) {
                                Actor.BuffManager.AddElement(BuffNames.JustSlurpedCoffeeFavor, Origin.None);
                                Actor.BuffManager.AddElement(BuffNames.CoffeeHigh, Origin.None);
                                Actor.Motives.ChangeValue(CommodityKind.Energy, 15.0f);
                            }
                            if (Target.mCurrentFlavorInfo.mID == IceCreamMaker.FlavorID.MapleBacon)
                                Actor.BuffManager.AddElement(kBetterWithBaconBuffStore, Origin.None);
                        }
                    }
                    AnimateSim("ExitEatIceCream");
                }
                else if (exitReason == ExitReason.UserCanceled)
                    AnimateSim("ExitEatIceCream");
                else if (mFailed) {
                    // The cone is bound again before the fail animation plays.
                    SetActor(kIceCreamConeAnimPropName, mHaveSomeCone);
                    AnimateSim("EatIceCreamFail");
                }
                // Cleanup runs on every path, so the prop, the flies and the hands are cleared and
                // the interaction returns true.
                Target.StopConeStinkVFX();
                if (mHaveSomeCone != null) {
                    mHaveSomeCone.UnParent();
                    mHaveSomeCone.Destroy();
                    mHaveSomeCone = null;
                }
                Target.ClearCarry(Actor);
                EndCommodityUpdates(true);
                StandardExit();
                // Refreshes the geometry and the still material, so a dirty machine shows "Dirty".
                Target.SetGeometryStateFromServings();
                Target.SetIceCreamMakerMaterial(Target.mCurrentFlavorInfo, false);
                return true;
            }
        }
        /// <summary>
        /// Cleans out a dirty maker: it empties the servings, resets the look and sends the Sim to
        /// throw away a trash bag.
        /// </summary>
        private sealed class CleanOut : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, CleanOut>, CleanableComponent.INeatUsableWhileObjectIsDirty {
                /// <summary>
                /// Children are blocked, and so is a maker another Sim is cleaning. The interaction
                /// is offered only while the maker needs cleaning.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.SimDescription.ChildOrBelow || target.IsAlreadyBeingCleaned(a))
                        return false;
                    if (target.Cleanable.NeedsToBeCleaned)
                        return true;
                    return false;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "CleanOut");
                }
            }
            /// <summary>
            /// Run repeats the Test checks after routing, because the maker may have been cleaned
            /// or claimed while the interaction waited in the queue.
            /// </summary>
            protected override bool Run() {
                if (Target.IsAlreadyBeingCleaned(Actor))
                    return false;
                if (!Target.RouteToIceCreamMaker(Actor))
                    return false;
                if (!Target.Cleanable.NeedsToBeCleaned)
                    return false;

                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("IceCreamMaker_store", "Enter", "x", "iceCreamMaker");
                AnimateSim("CleanMaker");

                // get rid of present servings
                Target.AvailableServings = 0;

                Target.SetGeometryState("base");
                if (Target.Cleanable != null)
                    Target.Cleanable.ForceClean();
                Target.StopStinkVFX();
                AnimateSim("Exit");
                // The bag is created out of the world, hidden, turned into a bag, put in the right
                // hand and carried. Once visible, TrashPile takes the Sim to a can.
                TrashPile bag = GlobalFunctions.CreateObject("recyclingPile", Vector3.OutOfWorld, 0, Vector3.UnitZ, null, new TrashPileInitParameters(true)) as TrashPile;
                if (bag != null) {
                    bag.SetOpacity(0, 0);
                    bag.RemoveFromWorld();
                    bag.SwitchToBag();
                    Actor.ParentToRightHand(bag);
                    CarrySystem.EnterWhileHolding(Actor, bag);
                    bag.SetOpacity(1, 1);
                    TrashPile.PutHeldTrashInCan(this, false, 1);
                }
                EventTracker.SendEvent(EventTypeId.kCleanUpPile, Actor, Target);
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }
        /// <summary>
        /// Lets an adult type a new flavor name, registers it as a custom flavor owned by the Sim,
        /// and churns a batch of it.
        /// </summary>
        private sealed class CreateNewFlavor : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, CreateNewFlavor> {
                private string NoCustomFlavorsAvaialable() {
                    return LocalizeString(false, "NoCustomFlavorsAvailable");
                }

                /// <summary>
                /// Greyed out with a tooltip once the Sim already owns kMaxCustomFlavors flavors.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a.SimDescription.ChildOrBelow || target.Charred)
                        return false;

                    if (target.NumSimCreatedCustomFlavors(a) >= kMaxCustomFlavors) {
                        greyedOutTooltipCallback = delegate() { return NoCustomFlavorsAvaialable(); };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "CreateNewFlavor");
                }
            }

            private void MakeIceCreamDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData) {
                if (Target.mIceCreamBeingMade != true) {
                    Actor.AddExitReason(ExitReason.CancelledByGreyedOutUI);
                }
            }

            /// <summary>
            /// The servings are emptied and churning begins before the name dialog, so the machine
            /// is busy while the player types.
            /// </summary>
            protected override bool Run() {
                if (!Target.RouteToIceCreamMaker(Actor)) {
                    Target.ClearCarry(Actor);
                    return false;
                }

                Target.SetGeometryState("base");
                StandardEntry();
                BeginCommodityUpdates();
                Target.AvailableServings = 0;
                Target.mIceCreamBeingMade = true;
                EnterStateMachine("IceCreamMaker_store", "Enter", "x", "iceCreamMaker");
                Target.StartChurnSound();
                AnimateSim("MakeIceCream");

                string dialogTitle = LocalizeString(false, "NewFlavorDialogCaption");
                string dialogPrompt = LocalizeString(false, "NewFlavorDialogPrompt");
                string res = "";
                bool hasUniqueName = false;
                string name = "";

                // Re-prompts until the name matches no existing mName, base names included, with
                // the rejected text filled back in. Typing "Coffee" hits the base flavor's name
                // and asks again.
                while (!hasUniqueName) {
                    hasUniqueName = true;
                    name = StringInputDialog.Show(dialogTitle, dialogPrompt, res);
                    foreach (FlavorInfo entry in IceCreamMaker.Flavors) {
                        if (name == entry.mName) {
                            hasUniqueName = false;
                            res = name;
                            SimpleMessageDialog.Show(dialogTitle, LocalizeString(false, "CustomNameAlreadyUsed"));
                            break;
                        }
                    }
                }

                // An empty name counts as a cancel and takes the path below.
                if (name != "") {
                    Target.CustomFlavorsCreated += 1;
                    // The new flavor borrows the material of a random existing flavor, which may
                    // itself be a custom one.
                    string material = IceCreamMaker.Flavors[RandomUtil.GetInt(IceCreamMaker.Flavors.Count - 1)].mMaterial;
                    // The constructor adds the flavor to the shared list, so it appears in the
                    // make picker for its owner at once.
                    FlavorInfo newFlavor = new FlavorInfo(FlavorID.CustomFlavor, name, Actor.Name, material);
                    Target.SetGeometryState("halfFull");
                    Target.mSelectedFlavor = newFlavor;
                    Target.IsChurning = true;
                    Target.mCurrentSim = Actor;
                    Target.mCurrentII = this;
                    if (Target.mMakeIceCreamAlarmHandle != AlarmHandle.kInvalidHandle)
                        Target.RemoveAlarm(Target.mMakeIceCreamAlarmHandle);
                    Target.mMakeIceCreamAlarmHandle = Target.AddAlarm(kMakeIceCreamTime, TimeUnit.Minutes, Target.IceCreamMadeCallback, "Make ice cream alarm", AlarmType.NeverPersisted);
                    Target.AlarmWillYield(Target.mMakeIceCreamAlarmHandle);
                    if (Target.mIncSpoiledAlarmHandle == AlarmHandle.kInvalidHandle) {
                        Target.mIncSpoiledAlarmHandle = Target.AddAlarm(60.0f, TimeUnit.Minutes, Target.IncSpoiledCallback, "Inc Spoiled alarm", AlarmType.AlwaysPersisted);
                    }

                    AnimateSim("Wait");
                    // Waits like MakeIceCream, but with ExitReason.Default, until the callback
                    // clears mIceCreamBeingMade.
                    bool result = DoLoop(ExitReason.Default, MakeIceCreamDelegate, mCurrentStateMachine);
                    AnimateSim("Exit");
                    EndCommodityUpdates(true);
                    StandardExit();
                    Target.IncrementDirtiness(Actor);
                    Target.SetIceCreamMakerMaterial(newFlavor, true);
                    Target.mAutoEatCone = result;
                    return result;
                }

                // On cancel the maker is left empty and not churning, and mIceCreamBeingMade
                // is cleared on this path.
                Target.mIceCreamBeingMade = false;
                // Cancel path: stops the churn sound and returns false, leaving the servings at
                // zero and the geometry at base.
                Target.StopChurnSound();
                EndCommodityUpdates(true);
                AnimateSim("Exit");
                StandardExit();
                return false;
            }
        }

        /// <summary>
        /// Deletes custom flavors owned by the acting Sim.
        /// </summary>
        private sealed class RemoveCustomFlavor : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, RemoveCustomFlavor> {
                /// <summary>
                /// Offered only to Sims owning at least one flavor, matched by name.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    bool foundEntry = false;
                    foreach (FlavorInfo entry in Flavors) {
                        if (entry.mOwnerName == a.Name) {
                            foundEntry = true;
                            break;
                        }
                    }
                    if (foundEntry == false)
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "RemoveCustomFlavor");
                }

                /// <summary>
                /// Lists only flavors owned by the actor. Each row carries its FlavorInfo for Run.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows) {
                    NumSelectableRows = -1;

                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    List<ObjectPicker.RowInfo> purchaseableFlavorRows = new List<ObjectPicker.RowInfo>();

                    foreach (FlavorInfo flavor in Flavors) {
                        if ((flavor.mOwnerName != null) && (flavor.mOwnerName == parameters.Actor.Name)) {
                            List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                            columns.Add(new ObjectPicker.TextColumn(flavor.mName));
                            ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(flavor, columns);
                            purchaseableFlavorRows.Add(row);
                        }
                    }

                    string actionstring = LocalizeString(false, "Flavor_Caption");
                    headers.Add(new ObjectPicker.HeaderInfo(actionstring, "Ui/Tooltip/ObjectPicker:Name", 256));
                    listObjs.Add(new ObjectPicker.TabInfo("Flavor rows", "Flavor rows", purchaseableFlavorRows));
                }
            }

            /// <summary>
            /// Each selected flavor is removed from the shared list and the counter is lowered. The
            /// maker is then emptied and loses its current flavor, even if it held a different one.
            /// Returns true only if something was removed.
            /// </summary>
            protected override bool Run() {
                bool didSomethingUseful = false;

                foreach (FlavorInfo flavor in SelectedObjects) {
                    if (flavor != null) {
                        IceCreamMaker.Flavors.Remove(flavor);
                        Target.CustomFlavorsCreated -= 1;
                        didSomethingUseful = true;
                        // get rid of any counter flavors
                        Target.AvailableServings = 0;
                        Target.SetGeometryState("base");
                        Target.mCurrentFlavorInfo = null;
                    }
                }

                return didSomethingUseful;
            }
        }
        /// <summary>
        /// Starts deep-fried ice cream. It either makes a vanilla batch first or takes a cone now,
        /// with the deep-fried flag steering both paths.
        /// </summary>
        private sealed class MakeDeepFriedIceCream : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeDeepFriedIceCream> {
                /// <summary>
                /// Needs a fryer on the lot. Autonomous Sims skip it while servings remain.
                /// </summary>
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (a.SimDescription.ChildOrBelow)
                        return false;

                    if (!target.DeepFryerInRange()) {
                        greyedOutTooltipCallback = delegate() { return target.NoDeepFryerAvailable(); };
                        return false;
                    }

                    if (target.AvailableServings > 0) {
                        if (isAutonomous == true)
                            return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeDeepFriedIceCream");
                }
            }

            protected override bool Run() {
                Target.mMakingDeepFriedIceCream = true;

                // For an empty maker, vanilla is chosen and MakeIceCream is pushed. The flag stops
                // MakeIceCream from randomizing, and it makes the callback push GetIceCream, which
                // then reaches the fryer branch.
                if (Target.AvailableServings <= 0) {
                    Target.mCurrentFlavorInfo = Target.GetFlavor(FlavorID.Vanilla);
                    Actor.InteractionQueue.PushAsContinuation(MakeIceCream.Singleton, Target, false);
                }
                else {
                    Actor.InteractionQueue.PushAsContinuation(GetIceCream.Singleton, Target, false);
                }

                return true;
            }
        }
        /// <summary>
        /// Sets the maker to MapleBacon and pushes MakeIceCream, which plays the bacon animation.
        /// </summary>
        private sealed class MakeDeepFriedMapleBaconIceCream : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeDeepFriedMapleBaconIceCream> {
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (a.SimDescription.ChildOrBelow)
                        return false;

                    if (!target.DeepFryerInRange()) {
                        greyedOutTooltipCallback = delegate() { return target.NoDeepFryerAvailable(); };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeDeepFriedMapleBaconIceCream");
                }
            }

            protected override bool Run() {
                // A held plate is put back into carry, so routing to the maker proceeds while it
                // is held.
                Plate heldPlate = Actor.GetObjectInRightHand() as Plate;
                if (heldPlate != null) {
                    CarrySystem.EnterWhileHolding(Actor, heldPlate, true);
                }

                if (!Target.RouteToIceCreamMaker(Actor)) {
                    Target.ClearCarry(Actor);
                    return false;
                }

                // MapleBacon is created the first time it is needed. Its own id keeps it out of
                // the custom-flavor handling and the world-quit cleanup.
                Target.mCurrentFlavorInfo = Target.GetFlavor(FlavorID.MapleBacon);
                if (Target.mCurrentFlavorInfo == null) {
                    FlavorInfo newFlavor = new FlavorInfo(FlavorID.MapleBacon, "MapleBacon", null, "flavorMapleBacon");
                    Target.mCurrentFlavorInfo = Target.GetFlavor(FlavorID.MapleBacon);
                }
                Actor.InteractionQueue.PushAsContinuation(MakeIceCream.Singleton, Target, false);

                return true;
            }
        }
        /// <summary>
        /// Puts ice cream onto a held serving container for a fritter, then lets a Sim holding a
        /// Plate eat it.
        /// </summary>
        private sealed class MakeDeepFriedIceCreamFritter : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeDeepFriedIceCreamFritter> {
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (a.SimDescription.ChildOrBelow)
                        return false;

                    if (!target.DeepFryerInRange()) {
                        greyedOutTooltipCallback = delegate() { return target.NoDeepFryerAvailable(); };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeFriedIceCreamFritter");
                }
            }

            protected override bool Run() {
                // Without a serving container in the right hand, the hands are cleared and the
                // interaction fails.
                ServingContainer heldServingContainer = Actor.GetObjectInRightHand() as ServingContainer;
                if (heldServingContainer == null) {
                    Target.ClearCarry(Actor);
                    return false;
                }
                else
                    CarrySystem.EnterWhileHolding(Actor, heldServingContainer, true);

                // The actor is added to the users of both the container and the maker, unless it
                // is already there.
                if (!heldServingContainer.ActorsUsingMe.Contains(Actor))
                    heldServingContainer.ActorsUsingMe.Add(Actor);

                if (!Target.RouteToIceCreamMaker(Actor)) {
                    Target.ClearCarry(Actor);
                    return false;
                }

                if (!Target.ActorsUsingMe.Contains(Actor))
                    Target.ActorsUsingMe.Add(Actor);
                Target.SetGeometryStateFromServings();
                Target.SetIceCreamMakerMaterial(Target.mCurrentFlavorInfo, false);
                EnterStateMachine("IceCreamMaker_store", "Enter", "x", "iceCreamMaker");
                // Binds the held container as the "Plate" actor in the state machine.
                SetActor("Plate", heldServingContainer); // plate is ref to model var in state machine
                // The one-shot handler sends the fritter event to the closest fryer when the
                // animation removes the plate.
                AddOneShotScriptEventHandler(kRemovePlateEventId, MakeIceCreamFritterEventHandler);
                AnimateSim("MakeIceCreamFritter");
                CarrySystem.EnterWhileHolding(Actor, heldServingContainer, false);
                AnimateSim("Exit");

                EndCommodityUpdates(true);
                StandardExit();

                // Only a Plate gets an EatHeldFood continuation.
                if ((heldServingContainer != null) && (heldServingContainer is Plate))
                    Actor.InteractionQueue.PushAsContinuation(EatHeldFood.Singleton, heldServingContainer, false);

                return true;
            }

            /// <summary>
            /// Fires on the animation's plate event and tells the closest fryer that the fritter
            /// has its ice cream.
            /// </summary>
            private void MakeIceCreamFritterEventHandler(StateMachineClient sender, IEvent evt) {
                EventTracker.SendEvent((EventTypeId)kIceCreamFritterGotIceCreamEventId, Actor, Target.GetClosestDeepFryer(Actor));
            }
        }
        /// <summary>
        /// Entry point for the fritter from the maker's menu. It hands off to the fryer now, or
        /// after a vanilla batch.
        /// </summary>
        private sealed class MakeDeepFriedIceCreamFritterFromICM : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeDeepFriedIceCreamFritterFromICM> {
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (a.SimDescription.ChildOrBelow)
                        return false;

                    if (!target.DeepFryerInRange()) {
                        greyedOutTooltipCallback = delegate() { return target.NoDeepFryerAvailable(); };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeFriedIceCreamFritter");
                }
            }

            /// <summary>
            /// The flag is reset first. With servings the fritter event goes out now; otherwise the
            /// flag is set and a vanilla batch is queued, and IceCreamMadeCallback sends the event
            /// when the batch finishes.
            /// </summary>
            protected override bool Run() {
                Target.mInitingFriedIceCreamFritter = false;

                if (Target.AvailableServings > 0) {
                    EventTracker.SendEvent((EventTypeId)kDeepFriedIceCreamFritterEventId, Actor, Target.GetClosestDeepFryer(Actor));
                }
                else {
                    Target.mInitingFriedIceCreamFritter = true;
                    Target.mCurrentFlavorInfo = Target.GetFlavor(FlavorID.Vanilla);
                    Actor.InteractionQueue.PushAsContinuation(MakeIceCream.Singleton, Target, false);
                }

                return true;
            }
        }
        private sealed class MakeDeepFriedMapleBaconIceCreamICM : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, MakeDeepFriedMapleBaconIceCreamICM> {
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (target.Charred)
                        return false;

                    if (a.SimDescription.ChildOrBelow)
                        return false;

                    if (!target.DeepFryerInRange()) {
                        greyedOutTooltipCallback = delegate() { return target.NoDeepFryerAvailable(); };
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return LocalizeString(actor.IsFemale, "MakeDeepFriedMapleBaconIceCream");
                }
            }

            /// <summary>
            /// Sends the maple bacon event to the closest fryer, with a null target if none is
            /// left.
            /// </summary>
            protected override bool Run() {
                EventTracker.SendEvent((EventTypeId)kDeepFriedMapleBaconEventId, Actor, Target.GetClosestDeepFryer(Actor));

                return true;
            }
        }
        /// <summary>
        /// Carried cone prop. Its name component stays disabled except while GetIceCream briefly
        /// sets the flavor name for the fryer event.
        /// </summary>
        [RuntimeExport]
        public class IceCreamCone : GameObject, ICarryable, IBaseCarryable, IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, ICarryDestroyOnPutDown, ICarryableHasProductVersion {
            public const string kPackageName = "IceCreamConeStore";
            /// <summary>
            /// Nested type name in .NET form, with "+" between the outer and inner class.
            /// </summary>
            public const string kScriptClass = "Sims3.Store.Objects.IceCreamMaker+IceCreamCone";
            private static readonly string sLocalizationKey;

            static IceCreamCone() {
                sLocalizationKey = "Store/Objects/IceCreamCone";
            }

            /// <summary>
            /// Builds keys such as "Store/Objects/IceCreamCone:" plus the name.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(IceCreamCone.sLocalizationKey + ":" + name, parameters);
            }

            private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, IceCreamCone.sLocalizationKey + name, parameters);
            }

            #region IGameObject members
            public override void OnCreation() {
                base.OnCreation();
            }
            /// <summary>
            /// A proxy interaction is added whose Test always fails, so the cone shows no menu
            /// entries.
            /// </summary>
            public override void OnStartup() {
                AddComponent<NameComponent>(new object[0]);
                NameComponent.Enabled = false;
                AddInteraction(InteractionProxy.Singleton);
            }

            /// <summary>
            /// Reading InUse destroys a cone that has no parent and always answers false. A cone
            /// that has left a hand is cleaned up the next time anything asks.
            /// </summary>
            public override bool InUse {
                get {
                    if (Parent == null)
                        Destroy();
                    return false;
                }
            }

            /// <summary>
            /// The cone is faded to zero opacity at once before being destroyed. Destroy and
            /// DoReset do the same.
            /// </summary>
            public override void Dispose() {
                SetOpacity(0, 0);
                Destroy();
                base.Dispose();
            }

            public override void Destroy() {
                SetOpacity(0, 0);
                base.Destroy();
            }

            protected override void DoReset(ResetInformation resetInformation) {
                SetOpacity(0, 0);
                Destroy();
                base.DoReset(resetInformation);
            }

            #endregion
            #region ICarryable
            /// <summary>
            /// Carry settings read by the carry system: the route radius, the carry model name and
            /// its product version.
            /// </summary>
            public float CarryRouteToObjectRadius {
                get {
                    return 0.45f;
                }
            }

            public string CarryModelName {
                get {
                    return "IceCreamCone";
                }
            }

            public ProductVersion CarryProductVersion {
                get {
                    return ProductVersion.BaseGame;
                }
            }
            #endregion
            #region IceCreamCone interactions
            /// <summary>
            /// A placeholder interaction that is never offered and does nothing if run.
            /// </summary>
            private sealed class InteractionProxy : Interaction<Sim, IceCreamMaker.IceCreamCone> {
                public static readonly InteractionDefinition Singleton = new Definition();

                [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
                private class Definition : InteractionDefinition<Sim, IceCreamMaker.IceCreamCone, InteractionProxy> {
                    protected override string GetInteractionName(Sim a, IceCreamCone target, InteractionObjectPair interaction) {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, IceCreamCone Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                        return false;
                    }
                }

                protected override bool Run() {
                    return false;
                }
            }
            #endregion // IceCreamCone interactions
        }

        /// <summary>
        /// Lets Frankenstein Sims talk to the maker like any counter appliance. It reuses the
        /// ConverseWithAppliance state machine, with the maker bound as its "microwave" actor.
        /// </summary>
        private class FrankenSimConverse : Interaction<Sim, IceCreamMaker> {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Icons for thought balloons. LoopDel picks a list by coin flip and shows a random
            /// icon from it.
            /// </summary>
            [Tunable]
            [TunableComment("These are the icons that will be used in positive speech balloons.")]
            private static string[] kFrankenSimConverseBalloonsPositive = new string[] {
                "balloon_beakers",
                "balloon_dragon",
                "balloon_radioactive",
                "balloon_pill",
                "balloon_football"
            };
            [TunableComment("These are the icons that will be used in negative speech balloons.")]
            [Tunable]
            private static string[] kFrankenSimConverseBalloonsNegative = new string[] {
                "balloon_moodlet_exhilaratingShower",
                "balloon_moodlet_pregnant",
                "balloon_policecar",
                "balloon_veggies",
                "balloon_babybottle"
            };

            /// <summary>
            /// Fails without a parent counter or a successful route. The loop ends on cancel or
            /// stress, and the result sets whether commodity updates finish normally.
            /// </summary>
            protected override bool Run() {
                Counter counter = Target.Parent as Counter;
                if (counter == null)
                    return false;

                if (!SurfaceUtil.RouteToObjectOnSurface(counter, Actor, Target))
                    return false;

                StandardEntry();
                EnterStateMachine("ConverseWithAppliance", "Enter", "x");
                SetActor("counter", Target.Parent);
                SetActor("microwave", Target);
                AnimateSim("Enter");
                BeginCommodityUpdates();
                SetParameter("isMicrowave", Target != null);
                AnimateSim("ConverseLoop");

                bool finishedNaturally = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);

                AnimateSim("Exit");
                EndCommodityUpdates(finishedNaturally);
                StandardExit();

                return finishedNaturally;
            }

            /// <summary>
            /// Each tick exits on stress, shows a balloon if none is up (positive or negative by
            /// coin flip, with a matching happy or angry axis), and adds 6 to Censorship.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld) {
                if (Actor.Motives.StressExitCheck()) {
                    Actor.AddExitReason(ExitReason.CancelledByGreyedOutUI);
                }


                if (!Actor.ThoughtBalloonManager.HasBallon) {
                    bool positive = RandomUtil.CoinFlip();
                    string skinName = RandomUtil.GetRandomStringFromList(positive ? kFrankenSimConverseBalloonsPositive : kFrankenSimConverseBalloonsNegative);
                    ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(skinName);

                    bd.BalloonType = ThoughtBalloonTypes.kColorOverlayIdeaBalloon;
                    bd.LowAxis = positive ? ThoughtBalloonAxis.kHappy : ThoughtBalloonAxis.kAngry;
                    bd.Duration = ThoughtBalloonDuration.kShort;
                    Actor.ThoughtBalloonManager.ShowBalloon(bd);
                }

                Actor.Motives.ChangeValue(CommodityKind.Censorship, 6.0f);
            }

            private class Definition : InteractionDefinition<Sim, IceCreamMaker, FrankenSimConverse> {
                protected override bool Test(Sim a, IceCreamMaker target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    // Only Frankenstein Sims, and only while the maker sits on a counter.
                    return (a.SimDescription.IsFrankenstein && (target.Parent is Counter));
                }

                protected override string GetInteractionName(Sim actor, IceCreamMaker target, InteractionObjectPair iop) {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Counters/ICounterSurfaceAppliance/FrankenSimConverse:InteractionName");
                }
            }
        }
    }
}
