/*
 * Runs a hired-chef restaurant around a store oven: alarms built from the oven's working hours
 * summon a chef, whose chef posture keeps requeueing a dispatcher that serves waiting tables,
 * takes orders or loops food prep. Menu objects sitting in table food slots let a seated sim
 * order, and the two sides coordinate only through each Menu's ordering state and claimed chef id.
 * Settings changes are written to every oven on the lot, while Menu reads the menu, markup and
 * chef tier from the first oven the lot returns. A sim can also buy a quick meal when no chef is
 * on shift.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// The oven itself: owns the chef's employment (preferred chef id, tier, pay and quit state),
    /// the working hours and the menu, and hosts the chef-side interactions. Player-facing settings
    /// interactions are registered in OnStartup.
    /// </summary>
    [RuntimeExport()]
    public class IndustrialOven : GameObject, ICantBeDetonated, INotHauntable, ICabinetryExtender, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Buff ids handed to the BuffManager in GiveFoodCostBuffAndDeductMoney, one per markup
        /// tier that has a buff; Regular adds none.
        /// </summary>
        private const ulong kGuidIndustrialOven_Value = 5462585240442848368UL;
        private const ulong kGuidIndustrialOven_GoodDeal = 5462585240442848369UL;
        private const ulong kGuidIndustrialOven_Expensive = 5462585240442848370UL;
        private const ulong kGuidIndustrialOven_Pricey = 5462585240442848371UL;

        /// <summary>
        /// Resolves to "Store/Objects/IndustrialOven": Substring(6) drops the first six characters
        /// to leave "Store.Objects", and the dots become slashes. The picker headers elsewhere
        /// spell this same prefix out literally, so the two must agree.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/IndustrialOven";

        /// <summary>
        /// Prefixes the key with the class path and a colon, so "ChefQuit" becomes
        /// "Store/Objects/IndustrialOven:ChefQuit"; isFemale selects the gendered form of the
        /// string.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Skill levels compared against each recipe's CookingSkillLevelRequired in
        /// GetAvailableRecipes and against stored MenuRecipeInfo.Level when the tier changes. With
        /// 99 the executive tier passes every recipe needing level 99 or less, and FixQuickMeal
        /// always uses this executive value.
        /// </summary>
        [Tunable()]
        [TunableComment("Cooking skill level equivalent for line cook chefs")]
        private static int kChefSkillLineCook = 4;
        [Tunable()]
        [TunableComment("Cooking skill level equivalent for the sous chefs")]
        private static int kChefSkillSousChef = 6;
        [Tunable()]
        [TunableComment("Cooking skill level equivalent for the executive chefs")]
        private static int kChefSkillExecutiveChef = 99;
        /// <summary>
        /// Radius passed to RouteToObjectRadius when the chef walks to a menu, both to take orders
        /// and to serve them.
        /// </summary>
        [Tunable()]
        [TunableComment("Distance of the chef from the menu when taking the orders")]
        private static float kChefDistanceFromSimToTakeOrder = 3f;
        /// <summary>
        /// Wage charged in PayChefForTodayIfHaventAlready for the matching tier; SetChefQuality
        /// also shows it as the parameter of its menu entry name.
        /// </summary>
        [Tunable()]
        [TunableComment("Cost of this cook per day")]
        private static int kChefCostLineCook = 25;
        [Tunable()]
        [TunableComment("Cost of this cook per day")]
        private static int kChefCostSousChef = 50;
        [Tunable()]
        [TunableComment("Cost of this cook per day")]
        private static int kChefCostExecutiveChef = 100;
        /// <summary>
        /// Multiplied by the number of menus taken in one visit: three deciding menus at a table
        /// give DoTimedLoop(1 * 3).
        /// </summary>
        [Tunable()]
        [TunableComment("Minimum time to spend playing the loop, per sim getting their order taken.  More sims at the table take this many extra sim minutes.")]
        private static float kTimeToWaitPerSimOrderingFood = 1f;
        /// <summary>
        /// Markup factors multiply ComputeFoodCost in GiveFoodCostBuffAndDeductMoney and the result
        /// is truncated to int: a 30 cost at this factor charges (int)(30 * 0.5) = 15.
        /// SetFoodMarkup shows the factor times 100 in its menu names.
        /// </summary>
        [Tunable()]
        [TunableComment("Markup for very low qualify food, default 0.5 (50%)")]
        private static float kMarkupVeryLow = 0.5f;
        [Tunable()]
        [TunableComment("Markup for low qualify food, default 0.75 (75%)")]
        private static float kMarkupLow = 0.75f;
        [Tunable]
        [TunableComment("Markup for medium qualify food, default 1.0 (100%)")]
        private static float kMarkupRegular = 1f;
        [Tunable()]
        [TunableComment("Markup for high qualify food, default 1.25 (125%)")]
        private static float kMarkupHigh = 1.25f;
        [Tunable()]
        [TunableComment("Markup for very high qualify food, default 1.5 (150%)")]
        private static float kMarkupVeryHigh = 1.5f;
        /// <summary>
        /// Lead time in hours: the early alarm fires this long before opening, PostureIdle lets the
        /// chef stay from start minus this value, and FixQuickMeal is blocked from that same moment
        /// while a chef is hired. PrepFood instead adds it to the start when deciding whether to
        /// teleport.
        /// </summary>
        [Tunable()]
        [TunableComment("Hours before the venue hours to send the chef to work")]
        private static float kChefHoursBeforeWorkToHeadToWork = 0.5f;
        /// <summary>
        /// Each start becomes one SetWorkingHours option ending kWorkHourDuration later, wrapped
        /// past midnight: 8 to 18, 11 to 21, and 15 to 25, which becomes 1.
        /// </summary>
        [Tunable()]
        [TunableComment("Hours in the day a shift can start")]
        private static float[] kWorkHourStart = new float[]{8f, 11f, 15f};
        /// <summary>
        /// Besides the shift length, PayChefForTodayIfHaventAlready waits twice this value, 20
        /// hours by default, between wage payments.
        /// </summary>
        [Tunable()]
        [TunableComment("Number of hours to work in a shift, if not a venue")]
        private static float kWorkHourDuration = 10f;
        /// <summary>
        /// GetFoodQuality picks one entry of the tier's array uniformly at random, so repeating an
        /// entry makes that quality more likely.
        /// </summary>
        [TunableComment("Quality of food range for this level of chef")]
        [Tunable()]
        private static Quality[] kQualityLineCook = new Quality[]{Quality.Neutral, Quality.Nice, Quality.VeryNice};
        [Tunable()]
        [TunableComment("Quality of food range for this level of chef")]
        private static Quality[] kQualitySousChef = new Quality[]{Quality.VeryNice, Quality.Great, Quality.Outstanding};
        [Tunable()]
        [TunableComment("Quality of food range for this level of chef")]
        private static Quality[] kQualityExecutiveChef = new Quality[]{Quality.Outstanding, Quality.Excellent, Quality.Perfect};
        /// <summary>
        /// FixQuickMeal draws the meal quality from this array at random, regardless of any chef
        /// tier.
        /// </summary>
        [Tunable()]
        [TunableComment("Quality of food you cook on the quick meal")]
        private static Quality[] kQualityQuickMeal = new Quality[]{Quality.Great, Quality.Outstanding, Quality.Excellent};
        /// <summary>
        /// Added to mDailyQuitChance each time SummonChef finds a non-executive chef outside the
        /// chef posture; the value goes straight to RandomUtil.RandomChance, and only a new hire or
        /// a tier change that is not a cut resets it.
        /// </summary>
        [Tunable()]
        [TunableComment("Additional daily chance a chef will quit if they don\'t get a raise.  This accumulates daily.")]
        private static float kQuitChanceDailyBump = 5f;
        /// <summary>
        /// Added in SetChefQuality when the new tier is lower than an oven's current one, on top of
        /// whatever chance has already accumulated.
        /// </summary>
        [TunableComment("Additional chance a chef will quit if their pay is cut.")]
        [Tunable()]
        private static float kQuitChanceAfterPayDecreaseBump = 20f;
        /// <summary>
        /// Period in minutes of the mid-shift alarm. It is only armed when RestartAlarms runs
        /// inside working hours, and each SummonChef call re-arms it, so it repeats every 15
        /// minutes until hours end.
        /// </summary>
        [TunableComment("Keep verifying that the chef is actually doing chef things this many minutes.  Probably shouldn\'t be modified.")]
        [Tunable()]
        private static float kChefAlarmContinuousSummonFrequncy = 15f;
        /// <summary>
        /// Kept per oven but written to every oven on the lot by SetFoodMarkup; Menu charges using
        /// the first oven's value.
        /// </summary>
        private FoodMarkup mFoodMarkup = FoodMarkup.Regular;
        /// <summary>
        /// A menu entry snapshot: the recipe key plus cost, required level, favourite type and
        /// vegetarian flag captured when the menu was set. Cost is compared with family funds when
        /// ordering and Level is rechecked when the chef tier changes, so neither follows later
        /// changes to the Recipe itself.
        /// </summary>
        [Persistable()]
        public class MenuRecipeInfo
        {
            public string Key;
            public int Cost;
            public int Level;
            public FavoriteFoodType Favorite;
            public bool IsVegetarian;

            public MenuRecipeInfo()
            {
            }

            public MenuRecipeInfo(string key, int cost, int level, FavoriteFoodType favorite, bool isVegetarian)
            {
                Key = key;
                Cost = cost;
                Level = level;
                Favorite = favorite;
                IsVegetarian = isVegetarian;
            }

            /// <summary>
            /// Linear scan of Recipe.Recipes by key; returns null when no loaded recipe has that
            /// key, which ValidateRecipeList uses to drop entries and callers treat as nothing to
            /// cook.
            /// </summary>
            public Recipe FindRecipe()
            {
                List<Recipe> recipes = Recipe.Recipes;
                for (int i = 0; i < recipes.Count; i++)
                {
                    if (recipes[i].Key == Key)
                    {
                        return recipes[i];
                    }
                }
                return null;
            }

            /// <summary>
            /// Key and cost joined, for example "PulledPork $25".
            /// </summary>
            public override string ToString()
            {
                return Key + " $" + Cost;
            }
        }

        /// <summary>
        /// Posture that marks a sim as on shift at this oven. Much of the code tests for it instead
        /// of keeping a flag: SummonChef, CanBeActiveChef, IsAnySimWorking and the Menu wait loops
        /// all treat a sim in this posture as the working chef.
        /// </summary>
        public class DoingChefStuffPosture : Posture
        {
            public Sim Actor;
            public IndustrialOven Target;

            private DoingChefStuffPosture()
            {
            }

            /// <summary>
            /// Registers the chef on the oven's use list when a target is given; OnExitPosture and
            /// OnReset remove the chef again.
            /// </summary>
            public DoingChefStuffPosture(Sim actor, IndustrialOven target, StateMachineClient swingStateMachine) : base(swingStateMachine)
            {
                Actor = actor;
                Target = target;
                if (Target != null)
                {
                    target.AddToUseList(Actor);
                }
            }
            
            public override bool AllowsReactionOverlay()
            {
                return true;
            }
            
            public override bool AllowsNormalSocials()
            {
                return false;
            }
            
            public override bool AllowsRouting()
            {
                return true;
            }
            
            /// <summary>
            /// Normal idle logic is off; OnInteractionQueueEmpty drives the chef instead.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get { return false; }
            }

            /// <summary>
            /// Whenever the chef runs out of work, queues PostureIdle at High priority, which picks
            /// the next task. This cycle is what keeps the chef busy; without it the sim would
            /// stand in the posture doing nothing.
            /// </summary>
            public override void OnInteractionQueueEmpty()
            {
                if (Actor != null)
                {
                    Actor.GreetSimOnLot(Target.LotCurrent);
                    InteractionInstance idle = PostureIdle.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                    if (idle != null)
                    {
                        Actor.InteractionQueue.Add(idle);
                    }
                }
            }
            
            public override IGameObject Container
            {
                get { return Target; }
            }

            public override string Name
            {
                get { return IndustrialOven.LocalizeString(Actor.IsFemale, "CookingPosture"); }
            }

            protected override void PopulateInteractions()
            {
            }

            /// <summary>
            /// Reports full satisfaction only for the two listed commodity kinds, and only when the
            /// target is the chef or the oven; every other case scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                if (condition == (CommodityKind)68107554 || condition == (CommodityKind)84884789)
                {
                    if (target == Actor || target == Container)
                    {
                        return 1f;
                    }
                }
                return 0f;
            }

            /// <summary>
            /// Returning null lets the oven's own work interactions run without leaving the
            /// posture. Anything else at the head of the queue first gets CancelBeingAChef, which
            /// pops the posture and so restores the chef's outfit through OnExitPosture.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                InteractionInstance head = Actor.InteractionQueue.GetHeadInteraction();
                if (head is PostureIdle || head is PrepFood || head is CollectOrders || head is ServeFood || head is CancelBeingAChef)
                {
                    return null;
                }
                return CancelBeingAChef.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false);
            }

            /// <summary>
            /// Same rule as GetStandingTransition, applied when the head interaction is cancelled.
            /// </summary>
            public override InteractionInstance GetCancelTransition()
            {
                InteractionInstance head = Actor.InteractionQueue.GetHeadInteraction();
                if (head is PostureIdle || head is PrepFood || head is CollectOrders || head is ServeFood || head is CancelBeingAChef)
                {
                    return null;
                }
                return CancelBeingAChef.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false);
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter()
            {
                return (Sims3.SimIFace.Enums.ScriptPosture)22;
            }

            /// <summary>
            /// Puts back the pre-shift outfit and releases the oven's use-list entry before the
            /// base exit runs.
            /// </summary>
            public override void OnExitPosture()
            {
                if (Target != null)
                {
                    Target.ChangeSimToPreviousOutfit(Actor);
                    if (Target.IsActorUsingMe(Actor))
                    {
                        Target.RemoveFromUseList(Actor);
                    }
                }
                base.OnExitPosture();
            }

            /// <summary>
            /// On reset the outfit is not restored: the use-list entry and state machine are
            /// released and the oven's saved outfit is cleared, so the next ChangeSimToChefOutfit
            /// call is not blocked by a stale mOriginalSimOutfit.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if (Container == Target && Target.ActorsUsingMe.Contains(Actor))
                {
                    Target.RemoveFromUseList(Actor);
                }
                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }
                Target.mOriginalOutfitCategory = OutfitCategories.None;
                Target.mOriginalSimOutfit = null;
                return null;
            }

            public override void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
            {
                base.AddInteractions(actor, target, results);
            }
        }

        /// <summary>
        /// Chance fed to RandomUtil.RandomChance in SummonChef; starts at 0, grows by
        /// kQuitChanceDailyBump and kQuitChanceAfterPayDecreaseBump, and is reset by HireNewChef.
        /// </summary>
        private float mDailyQuitChance;
        /// <summary>
        /// Handles for the early, on-time and mid-shift summon alarms. kInvalidHandle means not
        /// armed, which DeleteAlarms relies on to skip removal.
        /// </summary>
        private AlarmHandle mChefJobAlarmEarly = AlarmHandle.kInvalidHandle;
        private AlarmHandle mChefJobAlarmLate = AlarmHandle.kInvalidHandle;
        private AlarmHandle mChefJobFetchMidJobAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// The lot's menu; null until first set. Every oven on the lot is given its own list
        /// holding the same entries.
        /// </summary>
        public List<MenuRecipeInfo> mSelectedRecipes;
        /// <summary>
        /// SimDescriptionId of the hired chef, 0 when none. It doubles as the hire state: HireChef
        /// is offered only at 0, FireChef only when non-zero, and the chef's own loops quit as soon
        /// as their id no longer matches.
        /// </summary>
        private ulong mPreferredChef;
        /// <summary>
        /// The last dismissed chef's id, skipped by HireNewChef until a later dismissal overwrites
        /// it.
        /// </summary>
        private ulong mRecentlyFired;
        /// <summary>
        /// Defaults to LineCook, the first enum value.
        /// </summary>
        private ChefQuality mChefQuality;
        /// <summary>
        /// Default shift 8 to 18; replaced by lot hours on community lots or by SetWorkingHours
        /// elsewhere.
        /// </summary>
        private float mOvenHoursStart = 8f;
        private float mOvenHoursEnd = 18f;
        /// <summary>
        /// About one minute in hours (1/60 is 0.0167); the late alarm fires this long after opening
        /// so a summon lands just inside working hours.
        /// </summary>
        private float kOneMinuteInHours = 0.017f;
        /// <summary>
        /// Invalid means never paid, which makes the next PrepFood pay immediately; HireNewChef
        /// resets it so a new chef is paid on their first prep.
        /// </summary>
        private DateAndTime mLastPaid = DateAndTime.Invalid;
        /// <summary>
        /// The chef's pre-shift outfit and its category. One slot per oven: ChangeSimToChefOutfit
        /// only saves while it is null, and every restore or reset path sets it back to null.
        /// </summary>
        private OutfitCategories mOriginalOutfitCategory;
        private SimOutfit mOriginalSimOutfit;
        /// <summary>
        /// Counter pieces tracked by CounterUtils while the oven is handled with the hand tool.
        /// </summary>
        private List<Cabinetry> mCounterUtilsList;

        /// <summary>
        /// The chef's dispatcher, queued by the posture whenever the queue empties and by
        /// SummonChef at the start of a shift. Each run re-checks whether the chef should still be
        /// here and then hands off to exactly one work interaction as a continuation.
        /// </summary>
        private sealed class PostureIdle : Interaction<Sim, IndustrialOven>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, PostureIdle>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "PrepFood", new object[]{actor});
                }
            }

            /// <summary>
            /// The handoff order matters: food this chef already took orders for is served before
            /// new orders are taken, and prep only runs when neither applies. PrepFood's loop ends
            /// as soon as a new order appears, which brings control back here.
            /// </summary>
            protected override bool Run()
            {
                // Yields the script thread once before the checks.
                Simulator.Sleep(0u);
                // Rebuilds all alarms from now on every pass, so the mid-shift alarm is pushed
                // back 15 minutes each time the chef cycles.
                Target.RestartAlarms();
                // Motives are held at maximum so needs never pull the chef off shift.
                Actor.Motives.MaxEverything();
                Target.RetestHoursOfOperation();
                // Sends the chef home if the lot has a fire, the chef has been replaced or
                // dismissed, the time is outside start minus the lead time through end, or the
                // oven is not placed in the world. Popping the posture first runs OnExitPosture,
                // restoring the outfit before the sim leaves.
                if (Target.LotCurrent.FireManager.FireCount > 0 || Actor.SimDescription.SimDescriptionId != Target.mPreferredChef || !SimClock.IsTimeBetweenTimes(Target.mOvenHoursStart - IndustrialOven.kChefHoursBeforeWorkToHeadToWork, Target.mOvenHoursEnd) || !Target.InWorld || Target.InInventory)
                {
                    Actor.PopPosture();
                    Sim.MakeSimGoHome(Actor, false);
                    return true;
                }
                // A chef queued by SummonChef may arrive outside the posture; it is entered here.
                if (!(Actor.Posture is DoingChefStuffPosture))
                {
                    Actor.Posture = new DoingChefStuffPosture(Actor, Target, null);
                }
                // Does nothing once mOriginalSimOutfit is set, so repeat passes don't re-dress the
                // chef.
                Target.ChangeSimToChefOutfit(Actor);
                Actor.GreetSimOnLot(Target.LotCurrent);
                // TryPushAsContinuation can fail, in which case the next option is tried.
                if (Target.PeopleWaitingForFood(Actor) != null && TryPushAsContinuation(ServeFood.Singleton))
                {
                    return true;
                }
                if (Target.FindBestMenuToGetOrder() != null && TryPushAsContinuation(CollectOrders.Singleton))
                {
                    return true;
                }
                TryPushAsContinuation(PrepFood.Singleton);
                return true;
            }
        }

        public IndustrialOven()
        {
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Removing before adding keeps the lot-placement handler from being registered twice on
        /// the same instance. The alarms are NeverPersisted, so they are rebuilt here, and the menu
        /// is pruned of recipes that no longer resolve.
        /// </summary>
        public override void OnStartup()
        {
            World.OnObjectPlacedInLotEventHandler -= new EventHandler(LoadSettingsToMatchLot);
            World.OnObjectPlacedInLotEventHandler += new EventHandler(LoadSettingsToMatchLot);
            AddInteraction(SetMenuChoices.Singleton);
            AddInteraction(FireChef.Singleton);
            AddInteraction(HireChef.Singleton);
            AddInteraction(SetFoodMarkup.Singleton);
            AddInteraction(SetChefQuality.Singleton);
            AddInteraction(SetWorkingHours.Singleton);
            AddInteraction(FixQuickMeal.Singleton);
            RestartAlarms();
            ValidateRecipeList();
        }

        /// <summary>
        /// Debug-only entries, added ahead of the base class's.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_MakeMeTheChef.Singleton);
            debugInteractions.Add(DEBUG_FocusOnChef.Singleton);
            base.AddDebugInteractions(debugInteractions);
        }

        /// <summary>
        /// Shared teardown for Destroy and hand-tool deletion: detaches the placement handler and
        /// removes all three alarms so no summon fires for a removed oven.
        /// </summary>
        private void Cleanup()
        {
            World.OnObjectPlacedInLotEventHandler -= new EventHandler(LoadSettingsToMatchLot);
            DeleteAlarms();
        }

        public override void Destroy()
        {
            Cleanup();
            base.Destroy();
        }

        /// <summary>
        /// The five hand-tool hooks pass the oven and its counter list to CounterUtils, which keeps
        /// attached cabinetry in step while the oven is picked up, moved, placed, deleted or
        /// hidden.
        /// </summary>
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
            Cleanup();
            CounterUtils.OnHandToolDeleted(this, ref mCounterUtilsList);
        }

        public override void OnHandToolHidden()
        {
            CounterUtils.OnHandToolHidden(this, ref mCounterUtilsList);
        }

        /// <summary>
        /// Only community lots supply hours. When the lot reports hours that differ from the stored
        /// ones they are copied and the alarms rebuilt; equal hours leave the alarms alone.
        /// Residential lots keep whatever SetWorkingHours chose.
        /// </summary>
        public void RetestHoursOfOperation()
        {
            if (!LotCurrent.IsCommunityLot)
            {
                return;
            }
            float start = mOvenHoursStart;
            float end = mOvenHoursEnd;
            if (LotCurrent.GetHoursOfOperation(ref start, ref end))
            {
                if (start != mOvenHoursStart || end != mOvenHoursEnd)
                {
                    mOvenHoursStart = start;
                    mOvenHoursEnd = end;
                    RestartAlarms();
                }
            }
        }

        /// <summary>
        /// Removes each armed alarm and resets its handle, so a second call finds nothing to
        /// remove.
        /// </summary>
        private void DeleteAlarms()
        {
            if (mChefJobAlarmEarly != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mChefJobAlarmEarly);
                mChefJobAlarmEarly = AlarmHandle.kInvalidHandle;
            }
            if (mChefJobAlarmLate != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mChefJobAlarmLate);
                mChefJobAlarmLate = AlarmHandle.kInvalidHandle;
            }
            if (mChefJobFetchMidJobAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mChefJobFetchMidJobAlarm);
                mChefJobFetchMidJobAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Schedules two summons a day relative to opening plus, during hours only, a 15-minute
        /// repeater. Example at 14:00 with an 8:00 start: early = 8 - 14 - 0.5 = -6.5, wrapped to
        /// 17.5 hours (7:30 next day); late = 8 - 14 + 0.017 = -5.983, wrapped to about 18.02 hours
        /// (just after 8:00).
        /// </summary>
        private void RestartAlarms()
        {
            DeleteAlarms();
            float currentHour = SimClock.CurrentTime().Hour;
            float startHour = mOvenHoursStart;
            float earlyDelay = startHour - currentHour - kChefHoursBeforeWorkToHeadToWork;
            float lateDelay = startHour - currentHour + kOneMinuteInHours;
            // Adding whole days turns a time already past today into the same time tomorrow.
            while (earlyDelay < 0f)
            {
                earlyDelay += 24f;
            }
            while (lateDelay < 0f)
            {
                lateDelay += 24f;
            }
            mChefJobAlarmEarly = AddAlarm(earlyDelay, TimeUnit.Hours, new AlarmTimerCallback(SummonChef), "Oven chef-summon alarm", AlarmType.NeverPersisted);
            mChefJobAlarmLate = AddAlarm(lateDelay, TimeUnit.Hours, new AlarmTimerCallback(SummonChef), "Oven chef-summon alarm", AlarmType.NeverPersisted);
            // The repeater is only started inside hours; because SummonChef calls this method,
            // each firing schedules the next until hours end.
            if (SimClock.IsTimeBetweenTimes(mOvenHoursStart, mOvenHoursEnd))
            {
                mChefJobFetchMidJobAlarm = AddAlarm(kChefAlarmContinuousSummonFrequncy, TimeUnit.Minutes, new AlarmTimerCallback(SummonChef), "Oven chef-summon alarm", AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// Pays the chef's wage from the owning household at most once per 2 * kWorkHourDuration
        /// hours. If the household cannot cover the wage, the chef gets whatever funds remain and
        /// is dismissed. With no payer nothing moves and mLastPaid stays put, so the check repeats
        /// on the next prep.
        /// </summary>
        private void PayChefForTodayIfHaventAlready(Sim actor)
        {
            bool needsPay = true;
            // Example with the default 10-hour shift: paid at 9:00, a prep at 23:00 is 14 hours
            // later (under 20) and pays nothing; a prep at 8:00 next day is 23 hours later and
            // pays again.
            if (mLastPaid != DateAndTime.Invalid && SimClock.ElapsedTime(TimeUnit.Hours, mLastPaid) < 2f * kWorkHourDuration)
            {
                needsPay = false;
            }
            Household payer = FindMoneyGetter();
            if (needsPay && payer != null)
            {
                // Starts at the line cook wage so an unexpected tier still pays something.
                int wage = kChefCostLineCook;
                switch (mChefQuality)
                {
                    case ChefQuality.LineCook:
                        wage = kChefCostLineCook;
                        break;
                    case ChefQuality.SousChef:
                        wage = kChefCostSousChef;
                        break;
                    case ChefQuality.ExecutiveChef:
                        wage = kChefCostExecutiveChef;
                        break;
                }
                int funds = payer.FamilyFunds;
                // Example: 30 in funds against an executive wage of 100 pays 30, shows the notice
                // and clears mPreferredChef, after which PrepFood's loop and PostureIdle send the
                // chef home.
                if (wage > funds)
                {
                    wage = funds;
                    StyledNotification.Format format = new StyledNotification.Format(LocalizeString(false, "CannotPayChef", new object[]{actor, wage}), actor.ObjectId, ObjectId, StyledNotification.NotificationStyle.kCelebrityUpdate);
                    StyledNotification.Show(format);
                    mRecentlyFired = mPreferredChef;
                    mPreferredChef = 0ul;
                }
                payer.ModifyFamilyFunds(-wage);
                actor.ModifyFunds(wage);
                mLastPaid = SimClock.CurrentTime();
            }
        }

        /// <summary>
        /// The lot's own household if it has one, otherwise the household owning this lot through
        /// the real-estate records; null when neither exists, in which case no wage is paid and no
        /// sale income is credited.
        /// </summary>
        private Household FindMoneyGetter()
        {
            Household household = LotCurrent.Household;
            if (household == null)
            {
                List<PropertyData> properties = RealEstateManager.AllPropertiesFromAllHouseholds();
                for (int i = 0; i < properties.Count; i++)
                {
                    if (properties[i] != null && LotCurrent.LotId == properties[i].LotId && properties[i].Owner != null && properties[i].Owner.OwningHousehold != null)
                    {
                        household = properties[i].Owner.OwningHousehold;
                        break;
                    }
                }
            }
            return household;
        }

        /// <summary>
        /// Dresses the chef in a generated Special outfit for the shift and saves what they were
        /// wearing. Skipped while an outfit is already saved, while in a career outfit, for the
        /// Grim Reaper, and for teens or younger.
        /// </summary>
        public void ChangeSimToChefOutfit(Sim s)
        {
            if (mOriginalSimOutfit != null || s.CurrentOutfitCategory == OutfitCategories.Career || s.Service is GrimReaper || s.SimDescription.TeenOrBelow)
            {
                return;
            }
            SimDescription desc = s.SimDescription;
            // Builds the outfit name from gender and age, for example "career_execchef_female" for
            // an adult woman and "career_execchef_maleelder" for an elder man.
            string outfitName = "career_execchef_" + (s.IsFemale ? "female" : "male") + (desc.Elder ? "elder" : "");
            ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.BaseGame);
            SimOutfit chefOutfit = OutfitUtils.CreateOutfitForSim(desc, outfitKey, OutfitCategories.Special, true);
            if (chefOutfit != null)
            {
                // Already dressed as the chef: nothing is saved, and ChangeSimToPreviousOutfit
                // will return early.
                if (s.CurrentOutfit.Key == chefOutfit.Key)
                {
                    return;
                }
                mOriginalSimOutfit = s.CurrentOutfit;
                mOriginalOutfitCategory = s.CurrentOutfitCategory;
                // The switch helper is started and awaited before the spin change and disposed
                // after it; the restore paths use the same sequence.
                Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(s, chefOutfit.Key);
                helper.Start();
                helper.Wait(true);
                s.SwitchToOutfitWithSpin(chefOutfit.Key);
                helper.Dispose();
            }
        }

        /// <summary>
        /// Undoes ChangeSimToChefOutfit. If the sim is still in a Special outfit, that outfit is
        /// removed and the saved one is worn again when the sim still has it; otherwise the sim
        /// goes to Everyday. Either path clears the saved outfit, but a sim in a career outfit is
        /// left untouched.
        /// </summary>
        public void ChangeSimToPreviousOutfit(Sim s)
        {
            if (mOriginalSimOutfit == null || s.CurrentOutfitCategory == OutfitCategories.Career)
            {
                return;
            }
            if (s.CurrentOutfitCategory == OutfitCategories.Special)
            {
                s.SimDescription.RemoveOutfit(OutfitCategories.Special, s.CurrentOutfitIndex, true);
                if (s.SimDescription.HasOutfit(mOriginalOutfitCategory, mOriginalSimOutfit.Key) >= 0)
                {
                    Sim.SwitchOutfitHelper originalHelper = new Sim.SwitchOutfitHelper(s, mOriginalSimOutfit.Key);
                    originalHelper.Start();
                    originalHelper.Wait(true);
                    s.SwitchToOutfitWithSpin(mOriginalSimOutfit.Key);
                    originalHelper.Dispose();
                    mOriginalSimOutfit = null;
                    return;
                }
            }
            // Fallback when the sim has changed out of the Special outfit or no longer has the
            // saved one.
            Sim.SwitchOutfitHelper everydayHelper = new Sim.SwitchOutfitHelper(s, (Sim.ClothesChangeReason)0, OutfitCategories.Everyday);
            everydayHelper.Start();
            everydayHelper.Wait(true);
            s.SwitchToOutfitWithoutSpin((Sim.ClothesChangeReason)0, OutfitCategories.Everyday);
            everydayHelper.Dispose();
            mOriginalSimOutfit = null;
        }

        /// <summary>
        /// Decides whether a sim may be the oven's chef. Members of the active sim's household are
        /// never eligible. A sim already in the chef posture passes without further checks; anyone
        /// else must be a human young adult or adult with no service job, role, occupation, occult
        /// type, zombie or ghost state.
        /// </summary>
        private bool CanBeActiveChef(SimDescription desc)
        {
            if (desc != null)
            {
                Sim activeSim = Sim.ActiveActor;
                if (activeSim != null && activeSim.Household == desc.Household)
                {
                    return false;
                }
                // This short-circuit lets a sim in the posture for any oven pass; HireNewChef
                // excludes other ovens' chefs separately.
                if (desc.CreatedSim != null && desc.CreatedSim.Posture is DoingChefStuffPosture)
                {
                    return true;
                }
                if (!desc.IsHuman || desc.TeenOrBelow || desc.Elder || desc.IsServicePerson || desc.HasActiveRole || desc.AssignedRole != null || desc.Occupation != null || desc.OccultManager.HasAnyOccultType() || desc.IsZombie || desc.IsGhost)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// On residential lots the chef is only summoned if the lot is the chef's home or someone
        /// from the lot's household is at home; community lots always pass.
        /// </summary>
        private bool AnyOneHome(SimDescription desc)
        {
            if (LotCurrent.IsResidentialLot)
            {
                if (desc.LotHome == LotCurrent)
                {
                    return true;
                }
                Household household = LotCurrent.Household;
                if (household != null)
                {
                    foreach (Sim sim in household.Sims)
                    {
                        if (sim.IsAtHome)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Alarm callback and manual trigger that brings the hired chef to work. Hours and alarms
        /// are refreshed first so later summons stay scheduled even when this call returns early.
        /// </summary>
        private void SummonChef()
        {
            RetestHoursOfOperation();
            RestartAlarms();
            if (!InWorld || InInventory)
            {
                return;
            }
            // No chef hired means nothing to summon; HireChef is how one gets set.
            if (mPreferredChef == 0ul)
            {
                return;
            }
            SimDescription chefDesc = SimDescription.Find(mPreferredChef);
            // A chef who is no longer eligible, for example one who joined the active household or
            // took an occupation, is replaced by a new hire with a notice.
            if (!CanBeActiveChef(chefDesc))
            {
                chefDesc = null;
            }
            if (chefDesc == null)
            {
                chefDesc = HireNewChef();
                StyledNotification.Format switchedFormat = new StyledNotification.Format(LocalizeString(chefDesc.IsFemale, "ChefSwitched", new object[]{chefDesc.GetNameProxy()}), ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(switchedFormat);
            }
            if (!AnyOneHome(chefDesc))
            {
                return;
            }
            // A chef not in the world is instantiated on the lot and put straight into the
            // posture, which skips the quit roll below; the posture's empty-queue handler then
            // queues PostureIdle.
            Sim chef = chefDesc.CreatedSim;
            if (chef == null)
            {
                chef = chefDesc.Instantiate(LotCurrent);
                chef.Posture = new DoingChefStuffPosture(chef, this, null);
            }
            if (chef == null)
            {
                return;
            }
            // A chef found outside the posture is starting, or restarting, a shift here.
            if (!(chef.Posture is DoingChefStuffPosture))
            {
                // Executive chefs never quit or ask for raises. For others the current chance is
                // rolled first; after surviving it the chance grows by kQuitChanceDailyBump and is
                // rolled again, this time only for a raise notice. Example: starting from 0, the
                // quit roll uses 0, the chance becomes 5, and the raise roll uses 5.
                if (mChefQuality != ChefQuality.ExecutiveChef)
                {
                    if (RandomUtil.RandomChance(mDailyQuitChance))
                    {
                        StyledNotification.Format quitFormat = new StyledNotification.Format(LocalizeString(chefDesc.IsFemale, "ChefQuit", new object[]{chefDesc.GetNameProxy()}), ObjectId, chef.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                        Audio.StartObjectSound(ObjectId, "sting_oven_chef_quit", false);
                        StyledNotification.Show(quitFormat);
                        Sim.MakeSimGoHome(chef, false);
                        mRecentlyFired = mPreferredChef;
                        mPreferredChef = 0ul;
                        return;
                    }
                    mDailyQuitChance += kQuitChanceDailyBump;
                    if (RandomUtil.RandomChance(mDailyQuitChance))
                    {
                        StyledNotification.Format raiseFormat = new StyledNotification.Format(LocalizeString(chefDesc.IsFemale, "ChefWantsRaise", new object[]{chefDesc.GetNameProxy()}), ObjectId, chef.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                        StyledNotification.Show(raiseFormat);
                    }
                }
                // Clears any leftover saved outfit so ChangeSimToChefOutfit will dress the chef
                // for this shift.
                mOriginalOutfitCategory = OutfitCategories.None;
                mOriginalSimOutfit = null;
                chef.GreetSimOnLot(LotCurrent);
                // AddNext at RequiredNPCBehavior puts the dispatcher ahead of whatever the chef
                // was about to do.
                InteractionInstance idle = PostureIdle.Singleton.CreateInstance(this, chef, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false);
                chef.InteractionQueue.AddNext(idle);
            }
        }

        /// <summary>
        /// Falls back to the line cook skill for unexpected tiers.
        /// </summary>
        private int GetChefSkill()
        {
            switch (mChefQuality)
            {
                case ChefQuality.LineCook:
                    return kChefSkillLineCook;
                case ChefQuality.SousChef:
                    return kChefSkillSousChef;
                case ChefQuality.ExecutiveChef:
                    return kChefSkillExecutiveChef;
                default:
                    return kChefSkillLineCook;
            }
        }

        /// <summary>
        /// Builds the recipes a chef of the given skill may serve: no pet food, only recipes
        /// offered at some meal time or one of four keys allowed by name, minus a fixed list of
        /// excluded keys, and only those whose required level is at most chefSkill. Example: with
        /// the line cook's 4, a recipe requiring 5 is left out.
        /// </summary>
        private List<Recipe> GetAvailableRecipes(int chefSkill)
        {
            List<Recipe> recipes = Recipe.Recipes;
            List<Recipe> available = new List<Recipe>();
            for (int i = 0; i < recipes.Count; i++)
            {
                Recipe recipe = recipes[i];
                if (recipe.IsPetFood)
                {
                    continue;
                }
                if (recipe.AvailableForBreakfast || recipe.AvailableForBrunch || recipe.AvailableForLunch || recipe.AvailableForDinner || recipe.Key.Equals("EP9KeyLimePie") || recipe.Key.Equals("EP9CheeseDanish") || recipe.Key.Equals("GrasshopperPie") || recipe.Key.Equals("PulledPork"))
                {
                    if (recipe.Key != "Ambrosia" && recipe.Key != "VampireFood" && recipe.Key != "Wedding Cake" && recipe.Key != "AlooMasalaCurry" && recipe.Key != "Ceviche" && recipe.Key != "ChiliConCarne" && recipe.Key != "VegetarianChili" && recipe.Key != "FirecrackerShrimp" && recipe.Key != "FirecrackerTofu" && recipe.Key != "HotAndSourSoup" && recipe.CookingSkillLevelRequired <= chefSkill)
                    {
                        available.Add(recipe);
                    }
                }
            }
            return available;
        }

        /// <summary>
        /// Price basis for a recipe: its register value when non-zero, otherwise CalculateCost with
        /// empty ingredient lists. Menu snapshots, quick meals and sales all use this value.
        /// </summary>
        private static int ComputeFoodCost(Recipe r)
        {
            int registerValue = r.RegisterValue;
            int cost = r.CalculateCost(new List<Ingredient>(), new List<Ingredient>());
            if (registerValue != 0)
            {
                cost = registerValue;
            }
            return cost;
        }

        /// <summary>
        /// Runs for every object placed in the world, so it first ignores events for other objects.
        /// The lot's hours are read, then settings are copied from the other ovens on the lot; each
        /// one overwrites the last, so the last oven returned wins, including its hours over the
        /// lot's. The recipe list is copied into a new list but its entries are shared.
        /// </summary>
        private void LoadSettingsToMatchLot(object sender, EventArgs e)
        {
            World.OnObjectPlacedInLotEventArgs placedArgs = e as World.OnObjectPlacedInLotEventArgs;
            if (placedArgs == null)
            {
                return;
            }
            if (placedArgs.ObjectId != ObjectId)
            {
                return;
            }
            float start = mOvenHoursStart;
            float end = mOvenHoursEnd;
            if (LotCurrent.GetHoursOfOperation(ref start, ref end))
            {
                mOvenHoursStart = start;
                mOvenHoursEnd = end;
            }
            IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
            for (int i = 0; i < ovens.Length; i++)
            {
                if (ovens[i] != null && this != ovens[i])
                {
                    mChefQuality = ovens[i].mChefQuality;
                    mFoodMarkup = ovens[i].mFoodMarkup;
                    mOvenHoursStart = ovens[i].mOvenHoursStart;
                    mOvenHoursEnd = ovens[i].mOvenHoursEnd;
                    if (ovens[i].mSelectedRecipes != null)
                    {
                        mSelectedRecipes = new List<MenuRecipeInfo>(ovens[i].mSelectedRecipes);
                    }
                }
            }
        }

        /// <summary>
        /// True when any menu on the lot is choosing food and no chef has claimed it; PrepFood's
        /// loop uses this to break off.
        /// </summary>
        private bool PeopleNeedToOrder()
        {
            Menu[] menus = LotCurrent.GetObjects<Menu>();
            for (int i = 0; i < menus.Length; i++)
            {
                if (menus[i] != null && menus[i].mOrderingState == Menu.OrderingState.Deciding && menus[i].mServingChefSimId == 0ul)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first menu on the lot claimed by this chef in any state, including a table
        /// the chef is still walking to for orders.
        /// </summary>
        private Menu PeopleWaitingForFood(Sim actor)
        {
            Menu[] menus = LotCurrent.GetObjects<Menu>();
            for (int i = 0; i < menus.Length; i++)
            {
                if (menus[i] != null && menus[i].mServingChefSimId == actor.SimDescription.SimDescriptionId)
                {
                    return menus[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Among unclaimed deciding menus, returns the one that started waiting earliest; null when
        /// there are none.
        /// </summary>
        private Menu FindBestMenuToGetOrder()
        {
            Menu[] menus = LotCurrent.GetObjects<Menu>();
            List<Menu> candidates = new List<Menu>(menus.Length);
            for (int i = 0; i < menus.Length; i++)
            {
                if (menus[i] != null && menus[i].mOrderingState == Menu.OrderingState.Deciding && menus[i].mServingChefSimId == 0ul)
                {
                    candidates.Add(menus[i]);
                }
            }
            if (candidates.Count != 0)
            {
                candidates.Sort(new Comparison<Menu>(MenuSortByWaitTime));
                return candidates[0];
            }
            return null;
        }

        private int MenuSortByWaitTime(Menu a, Menu b)
        {
            return a.mTimeStartedWaiting.CompareTo(b.mTimeStartedWaiting);
        }

        /// <summary>
        /// Claims every unclaimed deciding menu at the target's table for this chef, so one trip
        /// covers them all and other ovens' chefs skip them. A menu without a GameObject parent is
        /// claimed alone. Returns the count claimed; a null target claims nothing.
        /// </summary>
        private int MarkAllTableMenusAsChefEnRoute(Menu target, Sim actor)
        {
            if (target == null)
            {
                return 0;
            }
            List<Menu> menus = new List<Menu>();
            GameObject table = target.Parent as GameObject;
            if (table != null)
            {
                List<Menu> tableMenus = new List<Menu>(table.GetContainedObjectList<Menu>(table.GetContainmentSlots()));
                for (int i = 0; i < tableMenus.Count; i++)
                {
                    if (tableMenus[i].mOrderingState == Menu.OrderingState.Deciding && tableMenus[i].mServingChefSimId == 0ul)
                    {
                        menus.Add(tableMenus[i]);
                    }
                }
            }
            else
            {
                menus.Add(target);
            }
            for (int i = 0; i < menus.Count; i++)
            {
                menus[i].mServingChefSimId = actor.SimDescription.SimDescriptionId;
            }
            return menus.Count;
        }

        /// <summary>
        /// Releases only the still-deciding menus at the table that this chef claimed, leaving
        /// other chefs' claims in place. A null target returns 0 without touching anything.
        /// </summary>
        private int ClearAllTableMenusAsChefEnRoute(Menu target, Sim actor)
        {
            if (target == null)
            {
                return 0;
            }
            List<Menu> menus = new List<Menu>();
            GameObject table = target.Parent as GameObject;
            if (table != null)
            {
                List<Menu> tableMenus = new List<Menu>(table.GetContainedObjectList<Menu>(table.GetContainmentSlots()));
                for (int i = 0; i < tableMenus.Count; i++)
                {
                    if (tableMenus[i].mOrderingState == Menu.OrderingState.Deciding && tableMenus[i].mServingChefSimId == actor.SimDescription.SimDescriptionId)
                    {
                        menus.Add(tableMenus[i]);
                    }
                }
            }
            else
            {
                menus.Add(target);
            }
            for (int i = 0; i < menus.Count; i++)
            {
                menus[i].mServingChefSimId = 0ul;
            }
            return menus.Count;
        }

        /// <summary>
        /// Moves every deciding menu at the table to WaitingForFood under this chef, whoever had
        /// claimed it, and returns how many were taken; CollectOrders scales its animation loop by
        /// that count. The target must not be null.
        /// </summary>
        private int MarkAllTableMenusAsOrdered(Menu target, Sim actor)
        {
            List<Menu> menus = new List<Menu>();
            GameObject table = target.Parent as GameObject;
            if (table != null)
            {
                List<Menu> tableMenus = new List<Menu>(table.GetContainedObjectList<Menu>(table.GetContainmentSlots()));
                for (int i = 0; i < tableMenus.Count; i++)
                {
                    if (tableMenus[i].mOrderingState == Menu.OrderingState.Deciding)
                    {
                        menus.Add(tableMenus[i]);
                    }
                }
            }
            else
            {
                menus.Add(target);
            }
            for (int i = 0; i < menus.Count; i++)
            {
                menus[i].mOrderingState = Menu.OrderingState.WaitingForFood;
                menus[i].mServingChefSimId = actor.SimDescription.SimDescriptionId;
            }
            return menus.Count;
        }

        /// <summary>
        /// Finishes this chef's waiting orders at the table: each becomes Delivered, is unclaimed,
        /// loses its wait time and signals its seated sim. Without a table parent only the target
        /// is delivered, whatever its state.
        /// </summary>
        private void DeliverFoodToMenuTable(Menu target, Sim actor)
        {
            List<Menu> menus = new List<Menu>();
            GameObject table = target.Parent as GameObject;
            if (table != null)
            {
                List<Menu> tableMenus = new List<Menu>(table.GetContainedObjectList<Menu>(table.GetContainmentSlots()));
                for (int i = 0; i < tableMenus.Count; i++)
                {
                    if (tableMenus[i].mOrderingState == Menu.OrderingState.WaitingForFood && tableMenus[i].mServingChefSimId == actor.SimDescription.SimDescriptionId)
                    {
                        menus.Add(tableMenus[i]);
                    }
                }
            }
            else
            {
                menus.Add(target);
            }
            for (int i = 0; i < menus.Count; i++)
            {
                menus[i].mOrderingState = Menu.OrderingState.Delivered;
                menus[i].mServingChefSimId = 0ul;
                menus[i].mTimeStartedWaiting = DateAndTime.Invalid;
                menus[i].ReplaceMenuWithFood();
            }
        }

        /// <summary>
        /// Picks a new chef and stores their id. Eligible townies exclude the last dismissed chef
        /// and anyone already employed by any oven in the world, including this oven's current
        /// chef. With nobody eligible, a random young adult or adult of random gender is generated,
        /// named and added to a random townie household or the NPC household, so there is always a
        /// candidate to choose.
        /// </summary>
        private SimDescription HireNewChef()
        {
            // A new hire starts unpaid and with no quit chance.
            mLastPaid = DateAndTime.Invalid;
            mDailyQuitChance = 0f;
            List<SimDescription> candidates = new List<SimDescription>();
            List<SimDescription> townies = new List<SimDescription>(Household.AllTownieSimDescriptions());
            IndustrialOven[] ovens = Queries.GetObjects<IndustrialOven>();
            List<ulong> employedChefs = new List<ulong>();
            for (int i = 0; i < ovens.Length; i++)
            {
                if (ovens[i] != null && ovens[i].mPreferredChef != 0ul)
                {
                    employedChefs.Add(ovens[i].mPreferredChef);
                }
            }
            for (int i = 0; i < townies.Count; i++)
            {
                if (CanBeActiveChef(townies[i]) && townies[i].SimDescriptionId != mRecentlyFired && !employedChefs.Contains(townies[i].SimDescriptionId))
                {
                    candidates.Add(townies[i]);
                }
            }
            if (candidates.Count == 0)
            {
                CASAgeGenderFlags age = RandomUtil.CoinFlip() ? CASAgeGenderFlags.YoungAdult : CASAgeGenderFlags.Adult;
                CASAgeGenderFlags gender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                SimDescription newChef = Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue);
                Genetics.AssignRandomTraits(newChef);
                WorldName world = GameUtils.GetCurrentWorld();
                newChef.FirstName = SimUtils.GetRandomGivenName(newChef.IsMale, world);
                newChef.LastName = SimUtils.GetRandomFamilyName(world);
                List<Household> townieHouseholds = Household.GetTownieHouseholds();
                if (townieHouseholds.Count > 0)
                {
                    Household household = RandomUtil.GetRandomObjectFromList<Household>(townieHouseholds);
                    if (household != null)
                    {
                        household.Add(newChef);
                    }
                }
                // Covers both an empty townie household list and a household that did not take the
                // sim.
                if (newChef.Household == null)
                {
                    Household.NpcHousehold.Add(newChef);
                }
                candidates.Add(newChef);
            }
            SimDescription chosen = RandomUtil.GetRandomObjectFromList<SimDescription>(candidates);
            mPreferredChef = chosen.SimDescriptionId;
            return chosen;
        }

        /// <summary>
        /// Gives each oven on the lot its own copy of the entries, clearing its old list first.
        /// </summary>
        private void SetMenusForAllOvens(List<MenuRecipeInfo> recipeStrings)
        {
            IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
            for (int i = 0; i < ovens.Length; i++)
            {
                if (ovens[i] != null)
                {
                    if (ovens[i].mSelectedRecipes != null)
                    {
                        ovens[i].mSelectedRecipes.Clear();
                    }
                    ovens[i].mSelectedRecipes = new List<MenuRecipeInfo>(recipeStrings);
                }
            }
        }

        /// <summary>
        /// After a tier change, keeps only menu entries whose saved Level is within the new tier's
        /// skill and writes them to every oven. Example: dropping to line cook (4) removes an entry
        /// saved with Level 6. An unrecognised tier leaves skill at 0.
        /// </summary>
        private void VerifyMenuFoodLevelAndUpdateAllOvens()
        {
            if (mSelectedRecipes != null)
            {
                int skill = 0;
                switch (mChefQuality)
                {
                    case ChefQuality.LineCook:
                        skill = kChefSkillLineCook;
                        break;
                    case ChefQuality.SousChef:
                        skill = kChefSkillSousChef;
                        break;
                    case ChefQuality.ExecutiveChef:
                        skill = kChefSkillExecutiveChef;
                        break;
                }
                List<MenuRecipeInfo> allowed = new List<MenuRecipeInfo>();
                for (int i = 0; i < mSelectedRecipes.Count; i++)
                {
                    if (mSelectedRecipes[i].Level <= skill)
                    {
                        allowed.Add(mSelectedRecipes[i]);
                    }
                }
                SetMenusForAllOvens(allowed);
            }
        }

        /// <summary>
        /// Drops entries whose key no longer resolves to a loaded recipe; a null menu is left as
        /// is.
        /// </summary>
        private void ValidateRecipeList()
        {
            if (mSelectedRecipes == null)
            {
                return;
            }
            List<MenuRecipeInfo> valid = new List<MenuRecipeInfo>(mSelectedRecipes.Count);
            for (int i = 0; i < mSelectedRecipes.Count; i++)
            {
                if (mSelectedRecipes[i].FindRecipe() != null)
                {
                    valid.Add(mSelectedRecipes[i]);
                }
            }
            mSelectedRecipes = valid;
        }

        /// <summary>
        /// Chef task that walks to the longest-waiting table and takes the orders there.
        /// </summary>
        private sealed class CollectOrders : Interaction<Sim, IndustrialOven>, IInteractionPreventsRoutingWithUmbrellaSometimes
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, CollectOrders>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "CollectOrders", new object[]{actor});
                }
            }

            /// <summary>
            /// Claiming before the walk keeps other chefs from choosing the same table. Each
            /// failure after the claim releases it: a failed route, or customers who stopped
            /// deciding on the way.
            /// </summary>
            protected override bool Run()
            {
                Menu menu = Target.FindBestMenuToGetOrder();
                if (menu == null)
                {
                    return false;
                }
                Target.MarkAllTableMenusAsChefEnRoute(menu, Actor);
                if (!Actor.RouteToObjectRadius(menu, IndustrialOven.kChefDistanceFromSimToTakeOrder))
                {
                    Target.ClearAllTableMenusAsChefEnRoute(menu, Actor);
                    Actor.PlayRouteFailure();
                    return false;
                }
                // The customers may have left or been served while the chef walked; the claim is
                // released and the task fails.
                if (menu.mOrderingState != Menu.OrderingState.Deciding)
                {
                    Target.ClearAllTableMenusAsChefEnRoute(menu, Actor);
                    return false;
                }
                StandardEntry(false);
                BeginCommodityUpdates();
                EnterStateMachine("IndustrialOven_store", "SimEnter", "x");
                AnimateSim("TakeOrders");
                // Takes every deciding menu at the table; four menus give a loop of
                // kTimeToWaitPerSimOrderingFood * 4.
                int orderCount = Target.MarkAllTableMenusAsOrdered(menu, Actor);
                DoTimedLoop(IndustrialOven.kTimeToWaitPerSimOrderingFood * orderCount);
                AnimateSim("SimExit");
                EndCommodityUpdates(true);
                StandardExit(false, false);
                return true;
            }
            
            /// <summary>
            /// Reported false so the chef never starts using an umbrella during this task.
            /// </summary>
            public bool CanStartUsingUmbrella()
            {
                return false;
            }
        }

        /// <summary>
        /// Chef task that fetches a tray at the oven and delivers every order this chef took at one
        /// table.
        /// </summary>
        private sealed class ServeFood : Interaction<Sim, IndustrialOven>, IInteractionPreventsRoutingWithUmbrellaSometimes
        {
            private TrayProp mTray;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, ServeFood>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "ServeFood", new object[]{actor});
                }
            }

            /// <summary>
            /// The waiting menu is looked up again after each walk because the customer may have
            /// left meanwhile.
            /// </summary>
            protected override bool Run()
            {
                Menu menu = Target.PeopleWaitingForFood(Actor);
                if (menu == null)
                {
                    return false;
                }
                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_0))
                {
                    Target.ClearAllTableMenusAsChefEnRoute(menu, Actor);
                    Actor.PlayRouteFailure();
                    return false;
                }
                menu = Target.PeopleWaitingForFood(Actor);
                if (menu == null)
                {
                    return false;
                }
                StandardEntry(false);
                BeginCommodityUpdates();
                EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "oven");
                // The tray is a TrayProp created out of world by class name; Cleanup destroys it
                // whether or not delivery succeeds.
                mTray = GlobalFunctions.CreateObjectOutOfWorld("accessoryServingTray", (ProductVersion)uint.MaxValue, "Sims3.Store.Objects.IndustrialOven+TrayProp", (Simulator.ObjectInitParameters)null) as TrayProp;
                SetActor("tray", mTray);
                AnimateSim("GetFoodFromOven");
                AnimateSim("SimExit");
                // The chef carries the tray while walking to the table.
                CarrySystem.EnterWhileHolding(Actor, mTray);
                menu = Target.PeopleWaitingForFood(Actor);
                // A vanished order or failed route sends the tray back into the oven animation
                // instead of serving.
                if (menu == null || !Actor.RouteToObjectRadius(menu, IndustrialOven.kChefDistanceFromSimToTakeOrder))
                {
                    CarrySystem.ExitAndKeepHolding(Actor);
                    EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "oven");
                    SetActor("tray", mTray);
                    AnimateSim("PutAwayTray");
                    AnimateSim("SimExit");
                    Target.ClearAllTableMenusAsChefEnRoute(menu, Actor);
                    Actor.PlayRouteFailure();
                }
                else
                {
                    CarrySystem.ExitAndKeepHolding(Actor);
                    EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "oven");
                    SetActor("tray", mTray);
                    AnimateSim("ServeFoodToTable");
                    Target.DeliverFoodToMenuTable(menu, Actor);
                    AnimateSim("SimExit");
                }
                EndCommodityUpdates(true);
                StandardExit(false, false);
                return true;
            }
            
            /// <summary>
            /// Hides and destroys the tray even when Run exits early.
            /// </summary>
            public override void Cleanup()
            {
                if (mTray != null)
                {
                    mTray.UnParent();
                    mTray.SetOpacity(0f, 0f);
                    mTray.Destroy();
                    mTray = null;
                }
                base.Cleanup();
            }
            
            public bool CanStartUsingUmbrella()
            {
                return false;
            }
        }

        /// <summary>
        /// Chef idle task: stands at the oven's second routing slot playing a prep loop with
        /// temporary pot, bowl and board props until an exit condition appears.
        /// </summary>
        private sealed class PrepFood : Interaction<Sim, IndustrialOven>, IInteractionPreventsRoutingWithUmbrellaSometimes
        {
            private const int kBowlToPotEvent = 305;
            private ObjectGuid mGuidPot = ObjectGuid.InvalidObjectGuid;
            private ObjectGuid mGuidBowl = ObjectGuid.InvalidObjectGuid;
            private ObjectGuid mGuidBoard = ObjectGuid.InvalidObjectGuid;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, PrepFood>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "PrepFood", new object[]{actor});
                }
            }

            protected override bool Run()
            {
                // A chef still off the lot once the shift is underway (after start plus the lead
                // time) is teleported near the prep slot instead of walking.
                if (Actor.LotCurrent != Target.LotCurrent && SimClock.IsTimeBetweenTimes(Target.mOvenHoursStart + IndustrialOven.kChefHoursBeforeWorkToHeadToWork, Target.mOvenHoursEnd))
                {
                    World.FindGoodLocationParams locationParams = new World.FindGoodLocationParams(Target.GetSlotPosition(Slot.RoutingSlot_1));
                    Vector3 position;
                    Vector3 forward;
                    if (GlobalFunctions.FindGoodLocation(Actor, locationParams, out position, out forward))
                    {
                        Sims3.Gameplay.Core.Terrain.Teleport(Actor, position);
                    }
                }
                // Cabinets within 3 units in front of the prep slot are ignored by the route so
                // neighbouring counters don't block the approach.
                Cabinet[] cabinets = Queries.GetObjects<Cabinet>(Target.GetSlotPosition(Slot.RoutingSlot_1) + Target.GetForwardOfSlot(Slot.RoutingSlot_1), 3f);
                Route route = Actor.CreateRoute();
                for (int i = 0; i < cabinets.Length; i++)
                {
                    route.AddObjectToIgnoreForRoute(cabinets[i].ObjectId);
                }
                route.PlanToSlot(Target, Slot.RoutingSlot_1);
                if (!Actor.DoRoute(route))
                {
                    return false;
                }
                StandardEntry(false);
                BeginCommodityUpdates();
                // Wages are checked at each prep start; the payment window keeps this to one
                // payment per 20 hours by default.
                Target.PayChefForTodayIfHaventAlready(Actor);
                EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "oven");
                AddPersistentScriptEventHandler(kBowlToPotEvent, new SacsEventHandler(OnAnimationEvent));
                // Props are created out of world and their ids kept on this interaction; Cleanup
                // destroys them by id.
                mGuidPot = GlobalFunctions.CreateProp("Pot", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                mGuidBowl = GlobalFunctions.CreateProp("BowlLarge", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                mGuidBoard = GlobalFunctions.CreateProp("CuttingBoard", ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                GameObject pot = GlobalFunctions.ConvertGuidToObject<GameObject>(mGuidPot);
                if (pot != null)
                {
                    pot.AddToUseList(Actor);
                    SetActor("pot", pot);
                }
                BowlLarge bowl = GlobalFunctions.ConvertGuidToObject<BowlLarge>(mGuidBowl);
                if (bowl != null)
                {
                    FoodProp salad = FoodProp.Create("foodPrepBowlSalad");
                    salad.ParentToSlot(bowl, (Slot)2820733094u);
                    bowl.AddToUseList(Actor);
                    SetActor("mixingBowl", bowl);
                }
                GameObject board = GlobalFunctions.ConvertGuidToObject<GameObject>(mGuidBoard);
                if (board != null)
                {
                    board.SetGeometryState("withFood");
                    FoodProp lettuce = FoodProp.Create("lettuce#lettuce_half");
                    lettuce.ParentToSlot(board, "Chop_Slot");
                    board.AddToUseList(Actor);
                    SetActor("cuttingBoard", board);
                }
                AnimateSim("PrepFood");
                // Runs until LoopDelegate or something else adds an exit reason.
                bool succeeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(LoopDelegate), mCurrentStateMachine);
                AnimateSim("SimExit");
                EndCommodityUpdates(succeeded);
                StandardExit(false, false);
                return succeeded;
            }

            private void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
            }

            /// <summary>
            /// Each tick holds motives at maximum and ends the loop when a customer is deciding,
            /// when this sim is no longer the hired chef, or outside start through end. Ending
            /// returns the chef to PostureIdle, which chooses the next task.
            /// </summary>
            private void LoopDelegate(StateMachineClient smc, LoopData ld)
            {
                Actor.Motives.MaxEverything();
                if (Target.PeopleNeedToOrder())
                {
                    Actor.AddExitReason((ExitReason)64);
                }
                if (Actor.SimDescription.SimDescriptionId != Target.mPreferredChef || !SimClock.IsTimeBetweenTimes(Target.mOvenHoursStart, Target.mOvenHoursEnd))
                {
                    Actor.AddExitReason((ExitReason)64);
                }
            }

            /// <summary>
            /// Destroys each prop that was created, identified by its stored id.
            /// </summary>
            public override void Cleanup()
            {
                if (mGuidBowl != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject bowl = GlobalFunctions.ConvertGuidToObject<GameObject>(mGuidBowl);
                    bowl.UnParent();
                    bowl.SetOpacity(0f, 0f);
                    bowl.Destroy();
                    mGuidBowl = ObjectGuid.InvalidObjectGuid;
                }
                if (mGuidPot != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject pot = GlobalFunctions.ConvertGuidToObject<GameObject>(mGuidPot);
                    pot.UnParent();
                    pot.SetOpacity(0f, 0f);
                    pot.Destroy();
                    mGuidPot = ObjectGuid.InvalidObjectGuid;
                }
                if (mGuidBoard != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject board = GlobalFunctions.ConvertGuidToObject<GameObject>(mGuidBoard);
                    board.UnParent();
                    board.SetOpacity(0f, 0f);
                    board.Destroy();
                    mGuidBoard = ObjectGuid.InvalidObjectGuid;
                }
                base.Cleanup();
            }
            
            public bool CanStartUsingUmbrella()
            {
                return false;
            }
        }

        /// <summary>
        /// Ends the shift by popping the chef posture; OnExitPosture restores the outfit and
        /// releases the oven.
        /// </summary>
        private sealed class CancelBeingAChef : Interaction<Sim, IndustrialOven>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, CancelBeingAChef>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "PrepFood", new object[]{actor});
                }
            }

            protected override bool Run()
            {
                DoingChefStuffPosture posture = Actor.Posture as DoingChefStuffPosture;
                if (posture != null)
                {
                    Actor.PopPosture();
                }
                return true;
            }
        }

        /// <summary>
        /// Lets a sim buy a single meal straight from the oven when no chef is hired or outside the
        /// chef's window. Recipes come from the executive-level list, the price is ComputeFoodCost
        /// without markup, and quality comes from kQualityQuickMeal.
        /// </summary>
        private sealed class FixQuickMeal : Interaction<Sim, IndustrialOven>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, IndustrialOven, FixQuickMeal>
            {
                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.IsEP11Bot)
                    {
                        return false;
                    }
                    // Blocked while a hired chef's window, start minus lead time through end, is
                    // open.
                    if (target.mPreferredChef != 0ul && SimClock.IsTimeBetweenTimes(target.mOvenHoursStart - IndustrialOven.kChefHoursBeforeWorkToHeadToWork, target.mOvenHoursEnd))
                    {
                        return false;
                    }
                    // Greys out with a tooltip unless at least one recipe costs no more than the
                    // sim's family funds.
                    bool canAfford = false;
                    int funds = a.FamilyFunds;
                    List<Recipe> recipes = target.GetAvailableRecipes(IndustrialOven.kChefSkillExecutiveChef);
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        if (IndustrialOven.ComputeFoodCost(recipes[i]) <= funds)
                        {
                            canAfford = true;
                            break;
                        }
                    }
                    if (!canAfford)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(a.IsFemale, "CannotAfford", new object[]{a}));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, IndustrialOven target, InteractionObjectPair iop)
                {
                    return IndustrialOven.LocalizeString(actor.IsFemale, "MakeQuickMeal", new object[]{actor});
                }

                /// <summary>
                /// Single-choice picker of affordable recipes; each row carries the recipe key
                /// string, which Run reads back.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    IndustrialOven oven = parameters.Target as IndustrialOven;
                    if (oven == null)
                    {
                        return;
                    }
                    List<Recipe> recipes = oven.GetAvailableRecipes(IndustrialOven.kChefSkillExecutiveChef);
                    headers.Add(new ObjectPicker.HeaderInfo("Store/Objects/IndustrialOven:SetRecipeHeader", "Store/Objects/IndustrialOven:SetRecipeHeaderTooltip", 500));
                    List<ObjectPicker.RowInfo> rows = new List<ObjectPicker.RowInfo>();
                    int funds = parameters.Actor.FamilyFunds;
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        if (IndustrialOven.ComputeFoodCost(recipes[i]) <= funds)
                        {
                            List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                            columns.Add(new ObjectPicker.ThumbAndTextColumn(recipes[i].GetThumbnailKey(ThumbnailSize.Large), recipes[i].GenericName));
                            rows.Add(new ObjectPicker.RowInfo(recipes[i].Key, columns));
                        }
                    }
                    ObjectPicker.TabInfo tab = new ObjectPicker.TabInfo("recipeRowImageName", StringTable.GetLocalizedString("Store/Objects/IndustrialOven/SetMenu:TabText"), rows);
                    listObjs.Add(tab);
                }
            }

            private TrayProp mTray;

            protected override bool Run()
            {
                // An autonomous run without a picker choice takes a random affordable recipe.
                string recipeKey = GetSelectedObject() as string;
                if (recipeKey == null && Autonomous)
                {
                    List<Recipe> recipes = Target.GetAvailableRecipes(IndustrialOven.kChefSkillExecutiveChef);
                    int funds = Actor.FamilyFunds;
                    List<Recipe> affordable = new List<Recipe>(recipes.Count);
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        if (IndustrialOven.ComputeFoodCost(recipes[i]) <= funds)
                        {
                            affordable.Add(recipes[i]);
                        }
                    }
                    if (affordable.Count > 0)
                    {
                        Recipe picked = RandomUtil.GetRandomObjectFromList<Recipe>(affordable);
                        if (picked != null)
                        {
                            recipeKey = picked.Key;
                        }
                    }
                }
                if (recipeKey == null)
                {
                    return false;
                }
                if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
                {
                    return false;
                }
                // Adds a skill element to the sim before cooking.
                Actor.SkillManager.AddElement((SkillNames)5L);
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "oven");
                mTray = GlobalFunctions.CreateObjectOutOfWorld("accessoryServingTray", (ProductVersion)uint.MaxValue, "Sims3.Store.Objects.IndustrialOven+TrayProp", (Simulator.ObjectInitParameters)null) as TrayProp;
                SetActor("tray", mTray);
                AnimateSim("GetFoodFromOven");
                AnimateSim("SimExit");
                EndCommodityUpdates(true);
                // Looks the key up again; a null recipe ends the run after the animation, without
                // charging.
                Recipe recipe = Recipe.NameToRecipeHash[recipeKey];
                if (recipe == null)
                {
                    return false;
                }
                // Charges the family funds the plain cost; no household receives this money.
                Quality quality = RandomUtil.GetRandomObjectFromList<Quality>(IndustrialOven.kQualityQuickMeal);
                IFoodContainer food = recipe.CreateFinishedFood(Recipe.MealQuantity.Single, quality);
                int cost = IndustrialOven.ComputeFoodCost(recipe);
                Actor.ModifyFunds(-cost);
                // The tray is hidden rather than destroyed here; Cleanup destroys it.
                mTray.UnParent();
                mTray.SetOpacity(0f, 0f);
                ((IGameObject)food).ParentToSlot(Actor, Sim.ContainmentSlots.RightHand);
                VisualEffect effect = VisualEffect.Create("store_industrialOven_foodplace");
                effect.ParentTo((IHasScriptProxy)food, (Slot)831137836u);
                effect.SetAutoDestroy(true);
                effect.Start();
                CarrySystem.EnterWhileHolding(Actor, food as ICarryable);
                StandardExit();
                // Eating continues as a follow-up interaction with this run's priority and
                // autonomy.
                InteractionInstance eat = EatHeldFood.Singleton.CreateInstance((IGameObject)food, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                if (eat != null)
                {
                    TryPushAsContinuation(eat);
                }
                return true;
            }
            
            public override void Cleanup()
            {
                if (mTray != null)
                {
                    mTray.UnParent();
                    mTray.SetOpacity(0f, 0f);
                    mTray.Destroy();
                    mTray = null;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Owner setting that replaces the whole menu for every oven on the lot.
        /// </summary>
        private sealed class SetMenuChoices : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, SetMenuChoices>
            {
                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    return IndustrialOven.LocalizeString(false, "SetMenuChoices");
                }

                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Lists every recipe the current tier may cook and allows all rows to be selected
                /// at once; each row carries the Recipe itself.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    IndustrialOven oven = parameters.Target as IndustrialOven;
                    if (oven == null)
                    {
                        return;
                    }
                    List<Recipe> recipes = oven.GetAvailableRecipes(oven.GetChefSkill());
                    headers.Add(new ObjectPicker.HeaderInfo("Store/Objects/IndustrialOven:SetRecipeHeader", "Store/Objects/IndustrialOven:SetRecipeHeaderTooltip", 500));
                    List<ObjectPicker.RowInfo> rows = new List<ObjectPicker.RowInfo>();
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                        columns.Add(new ObjectPicker.ThumbAndTextColumn(recipes[i].GetThumbnailKey(ThumbnailSize.Large), recipes[i].GenericName));
                        rows.Add(new ObjectPicker.RowInfo(recipes[i], columns));
                    }
                    ObjectPicker.TabInfo tab = new ObjectPicker.TabInfo("recipeRowImageName", StringTable.GetLocalizedString("Store/Objects/IndustrialOven/SetMenu:TabText"), rows);
                    listObjs.Add(tab);
                    NumSelectableRows = rows.Count;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// A cancelled picker leaves SelectedObjects null and the menu unchanged. Each pick is
            /// snapshotted with its current cost and required level.
            /// </summary>
            protected override bool Run()
            {
                if (SelectedObjects != null)
                {
                    List<MenuRecipeInfo> menuRecipes = new List<MenuRecipeInfo>(SelectedObjects.Count);
                    for (int i = 0; i < SelectedObjects.Count; i++)
                    {
                        Recipe recipe = SelectedObjects[i] as Recipe;
                        if (recipe != null)
                        {
                            int cost = IndustrialOven.ComputeFoodCost(recipe);
                            menuRecipes.Add(new MenuRecipeInfo(recipe.Key, cost, recipe.CookingSkillLevelRequired, recipe.Favorite, recipe.IsVegetarian));
                        }
                    }
                    Target.SetMenusForAllOvens(menuRecipes);
                }
                return true;
            }
        }

        /// <summary>
        /// Owner setting for the chef tier, expanded into one entry per tier under a submenu.
        /// </summary>
        private sealed class SetChefQuality : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, SetChefQuality>
            {
                /// <summary>
                /// Tier and wage for one expanded entry; the parameterless Definition behind
                /// Singleton keeps the defaults.
                /// </summary>
                public ChefQuality mQuality;
                private int mCost;

                public Definition()
                {
                }

                public Definition(ChefQuality quality, int cost)
                {
                    mQuality = quality;
                    mCost = cost;
                }

                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    // The key is "Hire" plus the tier name, for example "HireSousChef", with the
                    // wage as parameter.
                    return IndustrialOven.LocalizeString(false, "Hire" + mQuality, new object[]{mCost});
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]{IndustrialOven.LocalizeString(isFemale, "SetChefQuality") + Localization.Ellipsis};
                }

                /// <summary>
                /// Replaces the single registered entry with three, one per tier, each carrying its
                /// wage.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IndustrialOven target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(ChefQuality.LineCook, IndustrialOven.kChefCostLineCook), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(ChefQuality.SousChef, IndustrialOven.kChefCostSousChef), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(ChefQuality.ExecutiveChef, IndustrialOven.kChefCostExecutiveChef), iop.Target));
                }

                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The current tier is greyed out.
                    if (target.mChefQuality == mQuality)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(false, "AlreadyAtThisQuality"));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Compares enum order, so a tier lower than an oven's current one adds
            /// kQuitChanceAfterPayDecreaseBump and any other change resets the chance to 0. Every
            /// oven on the lot gets the tier, then the menu is trimmed to the new skill.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = base.InteractionDefinition as Definition;
                if (definition == null)
                {
                    return false;
                }
                IndustrialOven[] ovens = Target.LotCurrent.GetObjects<IndustrialOven>();
                for (int i = 0; i < ovens.Length; i++)
                {
                    if (ovens[i] != null)
                    {
                        if (ovens[i].mChefQuality > definition.mQuality)
                        {
                            ovens[i].mDailyQuitChance += IndustrialOven.kQuitChanceAfterPayDecreaseBump;
                        }
                        else
                        {
                            ovens[i].mDailyQuitChance = 0f;
                        }
                        ovens[i].mChefQuality = definition.mQuality;
                    }
                }
                Target.VerifyMenuFoodLevelAndUpdateAllOvens();
                // Reported from Target, which now has the same tier as every other oven.
                StyledNotification.Format format = new StyledNotification.Format(IndustrialOven.LocalizeString(false, "ChefQualityNow" + Target.mChefQuality), Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
                return true;
            }
        }

        /// <summary>
        /// Owner setting for the sale markup, expanded into one entry per markup level.
        /// </summary>
        private sealed class SetFoodMarkup : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, SetFoodMarkup>
            {
                public FoodMarkup mMarkup;
                public float mRate;

                public Definition()
                {
                }

                public Definition(FoodMarkup markup, float rate)
                {
                    mMarkup = markup;
                    mRate = rate;
                }

                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    // Shows the factor as a percentage under a key such as "MarkupHigh", where
                    // 1.25 becomes 125.
                    return IndustrialOven.LocalizeString(false, "Markup" + mMarkup, new object[]{mRate * 100f});
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]{IndustrialOven.LocalizeString(isFemale, "SetFoodMarkup") + Localization.Ellipsis};
                }

                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IndustrialOven target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(FoodMarkup.VeryLow, IndustrialOven.kMarkupVeryLow), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoodMarkup.Low, IndustrialOven.kMarkupLow), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoodMarkup.Regular, IndustrialOven.kMarkupRegular), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoodMarkup.High, IndustrialOven.kMarkupHigh), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoodMarkup.VeryHigh, IndustrialOven.kMarkupVeryHigh), iop.Target));
                }

                /// <summary>
                /// The active markup is greyed out.
                /// </summary>
                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mFoodMarkup == mMarkup)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(false, "AlreadyAtThisMarkup"));
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Writes the chosen markup to every oven on the lot and reports it with
            /// "FoodMarkupNow" plus its name.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = base.InteractionDefinition as Definition;
                if (definition == null)
                {
                    return false;
                }
                IndustrialOven[] ovens = Target.LotCurrent.GetObjects<IndustrialOven>();
                for (int i = 0; i < ovens.Length; i++)
                {
                    if (ovens[i] != null)
                    {
                        ovens[i].mFoodMarkup = definition.mMarkup;
                    }
                }
                StyledNotification.Format format = new StyledNotification.Format(IndustrialOven.LocalizeString(false, "FoodMarkupNow" + Target.mFoodMarkup, new object[]{definition.mRate * 100f}), Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
                return true;
            }
        }

        /// <summary>
        /// Owner action offered only while no chef is hired: hires one and summons them straight
        /// away.
        /// </summary>
        private sealed class HireChef : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, HireChef>
            {
                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    return IndustrialOven.LocalizeString(false, "HireNewChef");
                }

                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.mPreferredChef == 0ul;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // HireNewChef returns a chosen or newly generated description, so the notice can
                // name the chef.
                SimDescription chef = Target.HireNewChef();
                Target.SummonChef();
                StyledNotification.Format format = new StyledNotification.Format(IndustrialOven.LocalizeString(false, "ChefHired", new object[]{chef.GetNameProxy()}), Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                StyledNotification.Show(format);
                return true;
            }
        }

        /// <summary>
        /// Owner action that dismisses the hired chef.
        /// </summary>
        private sealed class FireChef : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, FireChef>
            {
                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    SimDescription chef = SimDescription.Find(target.mPreferredChef);
                    if (chef == null)
                    {
                        return IndustrialOven.LocalizeString(false, "FireChefNoName");
                    }
                    return IndustrialOven.LocalizeString(chef.IsFemale, "FireChef", new object[]{chef.GetNameProxy()});
                }

                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.mPreferredChef != 0ul;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Clearing mPreferredChef is enough to end the shift: the chef's PrepFood loop and
            /// PostureIdle compare ids and send the sim home. The id is kept as recently fired only
            /// when the description still exists.
            /// </summary>
            protected override bool Run()
            {
                SimDescription chef = SimDescription.Find(Target.mPreferredChef);
                if (chef != null)
                {
                    Target.mRecentlyFired = Target.mPreferredChef;
                }
                Target.mPreferredChef = 0ul;
                StyledNotification.Format format;
                if (chef == null)
                {
                    format = new StyledNotification.Format(IndustrialOven.LocalizeString(false, "ChefFiredNoName"), Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                }
                else
                {
                    format = new StyledNotification.Format(IndustrialOven.LocalizeString(chef.IsFemale, "ChefFired", new object[]{chef.GetNameProxy()}), Target.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
                }
                StyledNotification.Show(format);
                return true;
            }
        }

        /// <summary>
        /// Owner setting for shift hours on lots without their own hours, one entry per
        /// kWorkHourStart value.
        /// </summary>
        private sealed class SetWorkingHours : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, SetWorkingHours>
            {
                public float mStart;
                public float mEnd;

                public Definition()
                {
                }

                public Definition(float start, float end)
                {
                    mStart = start;
                    mEnd = end;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]{IndustrialOven.LocalizeString(false, "SetHoursPath") + Localization.Ellipsis};
                }

                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    return IndustrialOven.LocalizeString(false, "WorkHours", new object[]{mStart, mEnd});
                }

                /// <summary>
                /// Greyed out whenever the lot reports its own hours of operation, and for the
                /// hours already set.
                /// </summary>
                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    float lotStart = 0f;
                    float lotEnd = 0f;
                    if (target.LotCurrent.GetHoursOfOperation(ref lotStart, ref lotEnd))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(false, "UsingLotHours"));
                        return false;
                    }
                    if (mStart == target.mOvenHoursStart && mEnd == target.mOvenHoursEnd)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(false, "AlreadyCurrentHours"));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Example with the defaults: the 15 start gives 15 + 10 = 25, which the loop wraps
                /// to 1.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IndustrialOven target, List<InteractionObjectPair> results)
                {
                    for (int i = 0; i < IndustrialOven.kWorkHourStart.Length; i++)
                    {
                        float start = IndustrialOven.kWorkHourStart[i];
                        float end = start + IndustrialOven.kWorkHourDuration;
                        while (end > 24f)
                        {
                            end -= 24f;
                        }
                        results.Add(new InteractionObjectPair(new Definition(start, end), iop.Target));
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Writes the hours to every oven on the lot and calls SummonChef on each, which
            /// rebuilds its alarms and queues the chef; PostureIdle sends the chef home again if
            /// outside the new window.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = base.InteractionDefinition as Definition;
                if (definition == null)
                {
                    return false;
                }
                IndustrialOven[] ovens = Target.LotCurrent.GetObjects<IndustrialOven>();
                for (int i = 0; i < ovens.Length; i++)
                {
                    if (ovens[i] != null)
                    {
                        ovens[i].mOvenHoursStart = definition.mStart;
                        ovens[i].mOvenHoursEnd = definition.mEnd;
                        ovens[i].SummonChef();
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Debug action that makes the selected sim the chef directly, skipping CanBeActiveChef and
        /// hiring.
        /// </summary>
        private sealed class DEBUG_MakeMeTheChef : ImmediateInteraction<IActor, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, IndustrialOven, DEBUG_MakeMeTheChef>
            {
                protected override string GetInteractionName(IActor a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    return "DEBUG_MakeMeTheChef";
                }

                protected override bool Test(IActor a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Sim selected = PlumbBob.SelectedActor;
                Target.mPreferredChef = selected.SimDescription.SimDescriptionId;
                selected.Posture = new DoingChefStuffPosture(selected, Target, null);
                InteractionInstance idle = PostureIdle.Singleton.CreateInstance(Target, selected, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                selected.InteractionQueue.Add(idle);
                return true;
            }
        }

        /// <summary>
        /// Debug action that moves the camera to the hired chef.
        /// </summary>
        private sealed class DEBUG_FocusOnChef : ImmediateInteraction<Sim, IndustrialOven>
        {
            [DoesntRequireTuning()]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, IndustrialOven, DEBUG_FocusOnChef>
            {
                protected override string GetInteractionName(Sim a, IndustrialOven target, InteractionObjectPair interaction)
                {
                    return "DEBUG_FocusOnChef";
                }

                protected override bool Test(Sim a, IndustrialOven target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Each step overwrites the tooltip, so the one left in place names the first
                    // missing link: no chef, no description, or no sim in the world.
                    Sim chef = null;
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("No Chef");
                    if (target.mPreferredChef != 0ul)
                    {
                        SimDescription chefDesc = SimDescription.Find(target.mPreferredChef);
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Chef sim description is not found");
                        if (chefDesc != null)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Chef not created in world right now");
                            chef = chefDesc.CreatedSim;
                        }
                    }
                    return chef != null;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Target.mPreferredChef != 0ul)
                {
                    SimDescription chefDesc = SimDescription.Find(Target.mPreferredChef);
                    if (chefDesc != null)
                    {
                        Sims3.Gameplay.Core.Camera.FocusOnSim(chefDesc.CreatedSim, 7f, -30f);
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Table menu a customer orders from. Its ordering state and claimed chef id are the only
        /// link with the oven's chef tasks: OrderFood moves it to Deciding, CollectOrders to
        /// WaitingForFood, ServeFood to Delivered, and OrderFood's cleanup back to Idle.
        /// </summary>
        [RuntimeExport()]
        public class Menu : GameObject
        {
            /// <summary>
            /// Customer side of an order: sit at the menu, wait to be served, eat, then restore the
            /// menu.
            /// </summary>
            private sealed class OrderFood : Interaction<Sim, Menu>
            {
                private IFoodContainer mCreatedFood;
                private IGameObject mTable;
                private SlotPair mSlotpair;
                private GameObject mFakeMenu;

                public static readonly InteractionDefinition Singleton = new Definition();

                private sealed class Definition : InteractionDefinition<Sim, Menu, OrderFood>
                {
                    /// <summary>
                    /// Requires a non-bot sim, a menu on the lot, a chef currently working, at
                    /// least one affordable entry and a chair paired with the menu's slot; each
                    /// failure sets its own tooltip.
                    /// </summary>
                    protected override bool Test(Sim a, Menu target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        if (a.IsEP11Bot)
                        {
                            return false;
                        }
                        if (target.GetFoodList() == null)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(a.IsFemale, "NoMenuSet", new object[]{a}));
                            return false;
                        }
                        if (!target.IsAnySimWorking())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(a.IsFemale, "NoChefWorking", new object[]{a}));
                            return false;
                        }
                        int budget = a.FamilyFunds;
                        // A sim with this trait is treated as having unlimited funds when checking
                        // what is affordable.
                        if (a.TraitManager.HasElement((TraitNames)2665849625804978891L))
                        {
                            budget = int.MaxValue;
                        }
                        if (target.GetFoodsAtOrBelowCost(budget) == null)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(a.IsFemale, "CannotAfford", new object[]{a}));
                            return false;
                        }
                        SitData sitData = target.GetSitData();
                        if (sitData == null)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(IndustrialOven.LocalizeString(a.IsFemale, "NotUsable", new object[]{a}));
                            return false;
                        }
                        return true;
                    }

                    protected override string GetInteractionName(Sim actor, Menu target, InteractionObjectPair iop)
                    {
                        return IndustrialOven.LocalizeString(actor.IsFemale, "OrderFood", new object[]{actor});
                    }

                    /// <summary>
                    /// Optional single-choice picker of affordable entries; each row carries the
                    /// MenuRecipeInfo so Run can use it as the order.
                    /// </summary>
                    public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                    {
                        NumSelectableRows = 1;
                        headers = new List<ObjectPicker.HeaderInfo>();
                        listObjs = new List<ObjectPicker.TabInfo>();
                        Menu menu = parameters.Target as Menu;
                        if (menu == null)
                        {
                            return;
                        }
                        int budget = parameters.Actor.FamilyFunds;
                        if (parameters.Actor.TraitManager.HasElement((TraitNames)2665849625804978891L))
                        {
                            budget = int.MaxValue;
                        }
                        List<MenuRecipeInfo> foods = menu.GetFoodsAtOrBelowCost(budget);
                        if (foods == null)
                        {
                            return;
                        }
                        headers.Add(new ObjectPicker.HeaderInfo("Store/Objects/IndustrialOven:SelectRecipeHeader", "Store/Objects/IndustrialOven:SelectRecipeHeaderTooltip", 500));
                        List<ObjectPicker.RowInfo> rows = new List<ObjectPicker.RowInfo>();
                        for (int i = 0; i < foods.Count; i++)
                        {
                            Recipe recipe = foods[i].FindRecipe();
                            if (recipe != null)
                            {
                                List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                                columns.Add(new ObjectPicker.ThumbAndTextColumn(recipe.GetThumbnailKey(ThumbnailSize.Large), recipe.GenericName));
                                rows.Add(new ObjectPicker.RowInfo(foods[i], columns));
                            }
                        }
                        ObjectPicker.TabInfo tab = new ObjectPicker.TabInfo("recipeRowImageName", StringTable.GetLocalizedString("Store/Objects/IndustrialOven/SetMenu:TabText"), rows);
                        listObjs.Add(tab);
                    }
                }

                /// <summary>
                /// Two loops run back to back: deciding until a chef takes the order, then waiting
                /// until it is delivered. Only when both succeed is food created, charged and
                /// eaten.
                /// </summary>
                protected override bool Run()
                {
                    // Only the sim seated in the chair paired with this menu's slot may order.
                    if (!Target.IsSimSittingBeforeMenu(Actor))
                    {
                        return false;
                    }
                    // Table and slot are kept so the menu can be put back where it was after
                    // eating and in Cleanup.
                    mTable = Target.Parent;
                    mSlotpair = Target.GetFoodSlotPair();
                    if (mTable == null)
                    {
                        return false;
                    }
                    StandardEntry();
                    BeginCommodityUpdates();
                    Actor.RegisterGroupTalk();
                    EnterStateMachine("IndustrialOven_store", "SimEnter", "x", "menu01");
                    SitData sitData = Target.GetSitData();
                    if (sitData != null)
                    {
                        IHasScriptProxy chair = sitData.Sittable as IHasScriptProxy;
                        if (chair != null)
                        {
                            SetActor("diningchair", chair);
                        }
                        // Chooses the eating posture parameter from the chair's sit style.
                        SetParameter("EatingPosture", sitData.SitStyle == (SitStyle)2 ? (Sims3.SimIFace.Enums.EatingPosture)2 : (Sims3.SimIFace.Enums.EatingPosture)0);
                    }
                    // A separate menu prop is animated in the sim's hands while the real menu
                    // stays on the table.
                    mFakeMenu = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("industrialOvenMenuClassic", (ProductVersion)uint.MaxValue);
                    mFakeMenu.AddToUseList(Actor);
                    SetActor("menu", mFakeMenu);
                    AnimateSim("LookAtMenu");
                    // From here chefs can see the order: Deciding with a start time puts it into
                    // FindBestMenuToGetOrder's queue, oldest first.
                    Target.mOrderingState = OrderingState.Deciding;
                    Target.mTimeStartedWaiting = SimClock.CurrentTime();
                    bool succeeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(LookAtMenuLoop), mCurrentStateMachine);
                    AnimateSim("SimExit");
                    if (succeeded)
                    {
                        // Clears the reason that ended the first loop before starting the wait
                        // loop.
                        Actor.ClearExitReasons();
                        Actor.LoopIdle();
                        succeeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(WaitForFoodLoop), mCurrentStateMachine);
                    }
                    if (succeeded)
                    {
                        // The sim's own pick is the default; an explicit picker choice overrides
                        // it.
                        MenuRecipeInfo choice = Target.PickGoodFoodForMe(Actor);
                        if (SelectedObjects != null && SelectedObjects.Count == 1)
                        {
                            choice = SelectedObjects[0] as MenuRecipeInfo ?? choice;
                        }
                        Recipe recipe = null;
                        if (choice != null)
                        {
                            recipe = choice.FindRecipe();
                        }
                        if (recipe != null)
                        {
                            // Quality comes from the first oven's chef tier.
                            Quality quality = Target.GetFoodQuality();
                            mCreatedFood = recipe.CreateFinishedFood(Recipe.MealQuantity.Single, quality);
                            if (mCreatedFood != null)
                            {
                                IGameObject foodObject = (IGameObject)mCreatedFood;
                                // Removes the food's clean-up, put-away-leftovers and enhance
                                // interactions, matched by definition type name, before the sim
                                // eats.
                                List<InteractionObjectPair> toRemove = new List<InteractionObjectPair>();
                                for (int i = 0; i < foodObject.Interactions.Count; i++)
                                {
                                    string definitionName = foodObject.Interactions[i].InteractionDefinition.GetType().ToString();
                                    if (definitionName.Contains("ServingContainer_CleanUp") || definitionName.Contains("PutAwayLeftovers") || definitionName.Contains("EnhanceFood"))
                                    {
                                        toRemove.Add(foodObject.Interactions[i]);
                                    }
                                }
                                for (int i = 0; i < toRemove.Count; i++)
                                {
                                    foodObject.Interactions.Remove(toRemove[i]);
                                }
                                // The real menu is hidden and unparented so the food can take its
                                // slot; it returns there after eating.
                                Target.UnParent();
                                Target.SetOpacity(0f, 0f);
                                foodObject.ParentToSlot(mTable, mSlotpair.FoodSlot);
                                VisualEffect effect = VisualEffect.Create("store_industrialOven_foodplace");
                                effect.ParentTo((IHasScriptProxy)mCreatedFood, (Slot)831137836u);
                                effect.SetAutoDestroy(true);
                                effect.Start();
                                // Charged after the food is on the table, using the markup and the
                                // quality just rolled.
                                Target.GiveFoodCostBuffAndDeductMoney(Actor, recipe, quality);
                                Actor.UnregisterGroupTalk();
                                Actor.ClearExitReasons();
                                InteractionInstance eat = EatHeldFood.Singleton.CreateInstance(foodObject, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                                if (eat != null)
                                {
                                    // Eating runs inside this interaction, so the food is
                                    // destroyed and the menu restored only after the meal ends.
                                    eat.RunInteraction();
                                }
                                foodObject.UnParent();
                                foodObject.SetOpacity(0f, 0f);
                                ((IScriptObject)mCreatedFood).Destroy();
                                mCreatedFood = null;
                                Target.ParentToSlot(mTable, mSlotpair.FoodSlot);
                                Target.SetOpacity(1f, 0f);
                            }
                        }
                    }
                    Actor.UnregisterGroupTalk();
                    EndCommodityUpdates(succeeded);
                    StandardExit();
                    return succeeded;
                }

                /// <summary>
                /// Ends when a chef has taken the order. Also ends if no chef can serve: for an
                /// unclaimed menu, when no chef is working on the lot; for a claimed one, when the
                /// claiming chef is gone or out of the posture.
                /// </summary>
                private void LookAtMenuLoop(StateMachineClient smc, LoopData ld)
                {
                    if (Target.mOrderingState == OrderingState.WaitingForFood)
                    {
                        Actor.AddExitReason((ExitReason)8192);
                    }
                    bool chefAvailable = false;
                    if (Target.mServingChefSimId == 0ul)
                    {
                        if (Target.IsAnySimWorking())
                        {
                            chefAvailable = true;
                        }
                    }
                    else
                    {
                        SimDescription chefDesc = SimDescription.Find(Target.mServingChefSimId);
                        if (chefDesc != null)
                        {
                            Sim chef = chefDesc.CreatedSim;
                            if (chef != null && chef.Posture is DoingChefStuffPosture)
                            {
                                chefAvailable = true;
                            }
                        }
                    }
                    if (!chefAvailable)
                    {
                        Actor.AddExitReason((ExitReason)512);
                    }
                    if (Actor.ShouldDoGroupTalk())
                    {
                        Actor.DoGroupTalk(null, null, false);
                    }
                }

                /// <summary>
                /// Ends once the food is delivered, or when the chef who took the order is gone or
                /// out of the posture.
                /// </summary>
                private void WaitForFoodLoop(StateMachineClient smc, LoopData ld)
                {
                    if (Target.mOrderingState == OrderingState.Delivered)
                    {
                        Actor.AddExitReason((ExitReason)8192);
                    }
                    bool chefAvailable = false;
                    SimDescription chefDesc = SimDescription.Find(Target.mServingChefSimId);
                    if (chefDesc != null)
                    {
                        Sim chef = chefDesc.CreatedSim;
                        if (chef != null && chef.Posture is DoingChefStuffPosture)
                        {
                            chefAvailable = true;
                        }
                    }
                    if (!chefAvailable)
                    {
                        Actor.AddExitReason((ExitReason)512);
                    }
                    if (Actor.ShouldDoGroupTalk())
                    {
                        Actor.DoGroupTalk(null, null, false);
                    }
                }

                /// <summary>
                /// Removes any undelivered food and the prop menu, puts the real menu back in its
                /// slot and visible, and resets the ordering fields so an interrupted order frees
                /// the table for chefs.
                /// </summary>
                public override void Cleanup()
                {
                    if (mCreatedFood != null)
                    {
                        ((IGameObject)mCreatedFood).UnParent();
                        ((IGameObject)mCreatedFood).SetOpacity(0f, 0f);
                        ((IScriptObject)mCreatedFood).Destroy();
                        mCreatedFood = null;
                    }
                    if (mFakeMenu != null)
                    {
                        mFakeMenu.UnParent();
                        mFakeMenu.SetOpacity(0f, 0f);
                        mFakeMenu.Destroy();
                        mFakeMenu = null;
                    }
                    if (Target != null && mTable != null && mSlotpair != null)
                    {
                        if (Target.Parent != mTable)
                        {
                            Target.UnParent();
                            Target.ParentToSlot(mTable, mSlotpair.FoodSlot);
                        }
                        Target.SetHiddenFlags(HiddenFlags.Nothing);
                        Target.SetOpacity(1f, 0f);
                    }
                    // Only after StandardEntry, the point after which this run can have changed
                    // the ordering fields.
                    if (StandardEntryCalled)
                    {
                        Target.mOrderingState = OrderingState.Idle;
                        Target.mTimeStartedWaiting = DateAndTime.Invalid;
                        Target.mServingChefSimId = 0ul;
                    }
                    base.Cleanup();
                }
            }

            /// <summary>
            /// Lifecycle of one customer's order, advanced alternately by the customer and the
            /// chef.
            /// </summary>
            public enum OrderingState
            {
                Idle,
                Deciding,
                WaitingForFood,
                Delivered
            }

            public OrderingState mOrderingState;
            /// <summary>
            /// Set when the customer starts deciding; orders are taken oldest first by this time,
            /// and Invalid means not waiting.
            /// </summary>
            public DateAndTime mTimeStartedWaiting = DateAndTime.Invalid;
            /// <summary>
            /// SimDescriptionId of the chef handling this menu, 0 while unclaimed.
            /// </summary>
            public ulong mServingChefSimId;

            public Menu()
            {
            }

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
                AddInteraction(OrderFood.Singleton);
            }

            /// <summary>
            /// Signals the end of waiting to the menu's only user if there is exactly one;
            /// otherwise nothing happens.
            /// </summary>
            public void ReplaceMenuWithFood()
            {
                if (ActorsUsingMe.Count == 1)
                {
                    ActorsUsingMe[0].AddExitReason((ExitReason)8192);
                }
            }
            
            /// <summary>
            /// In hand mode the menu may only go into food slots of an eating surface.
            /// </summary>
            public override bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot)
            {
                IEatingSurface surface = objectWithSlot as IEatingSurface;
                if (surface != null)
                {
                    SlotPair[] slotPairs = surface.FoodSlotPairs;
                    if (slotPairs != null)
                    {
                        for (int i = 0; i < slotPairs.Length; i++)
                        {
                            if (slotPairs[i].FoodSlot == slot)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            
            /// <summary>
            /// A menu that isn't parented to anything is rejected with the table-or-bar message.
            /// </summary>
            public override bool HandToolAllowPlacement(ref string errorStr)
            {
                if (Parent != null && base.HandToolAllowPlacement(ref errorStr))
                {
                    return true;
                }
                errorStr = IndustrialOven.LocalizeString(false, "MustPlaceOnTableOrBar");
                return false;
            }

            /// <summary>
            /// On an eating surface, only the container of the chair paired with this menu counts
            /// as in front, and only when GetOtherPart returns nothing for that seat.
            /// </summary>
            public override bool IsObjectInFrontOfMe(IGameObject gameObject)
            {
                IEatingSurface surface = Parent as IEatingSurface;
                if (surface != null)
                {
                    SitData sitData = GetSitData();
                    if (sitData == null)
                    {
                        return false;
                    }
                    return sitData.Container == gameObject && sitData.Container.PartComponent.GetOtherPart(sitData) == null;
                }
                return base.IsObjectInFrontOfMe(gameObject);
            }

            /// <summary>
            /// Finds the slot pair whose food slot holds this menu; null when not on an eating
            /// surface or not in one of its food slots.
            /// </summary>
            private SlotPair GetFoodSlotPair()
            {
                IEatingSurface surface = Parent as IEatingSurface;
                if (surface != null)
                {
                    SlotPair[] slotPairs = surface.FoodSlotPairs;
                    if (slotPairs != null)
                    {
                        for (int i = 0; i < slotPairs.Length; i++)
                        {
                            if (((IGameObject)surface).GetContainedObject(slotPairs[i].FoodSlot) == this)
                            {
                                return slotPairs[i];
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the first part of the in-world chair in the paired chair slot, or null when
            /// there is no such chair.
            /// </summary>
            private SitData GetSitData()
            {
                SlotPair slotPair = GetFoodSlotPair();
                if (slotPair == null)
                {
                    return null;
                }
                IEatingSurface surface = Parent as IEatingSurface;
                if (surface != null)
                {
                    ISittable chair = ((IGameObject)surface).GetContainedObject(slotPair.ChairSlot) as ISittable;
                    if (chair != null && (chair as IGameObject).InWorld)
                    {
                        foreach (SitData part in chair.PartComponent.PartDataList.Values)
                        {
                            return part;
                        }
                    }
                }
                return null;
            }

            private bool IsSimSittingBeforeMenu(Sim actor)
            {
                SitData sitData = GetSitData();
                return sitData != null && sitData.ContainedSim == actor;
            }

            /// <summary>
            /// Reads the first oven's menu; the settings interactions copy menus to every oven, so
            /// the first stands for the lot. Null when there is no oven or the menu is empty.
            /// </summary>
            private List<MenuRecipeInfo> GetFoodList()
            {
                IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
                if (ovens == null || ovens.Length < 1 || ovens[0].mSelectedRecipes == null || ovens[0].mSelectedRecipes.Count == 0)
                {
                    return null;
                }
                return ovens[0].mSelectedRecipes;
            }

            /// <summary>
            /// Filters on the stored, unmarked-up Cost and returns null when nothing fits, which
            /// callers read as cannot afford. The marked-up price charged later is clamped to funds
            /// instead.
            /// </summary>
            private List<MenuRecipeInfo> GetFoodsAtOrBelowCost(int cost)
            {
                List<MenuRecipeInfo> foods = GetFoodList();
                if (foods == null || foods.Count == 0)
                {
                    return null;
                }
                List<MenuRecipeInfo> affordable = new List<MenuRecipeInfo>(foods.Count);
                for (int i = 0; i < foods.Count; i++)
                {
                    if (foods[i].Cost <= cost)
                    {
                        affordable.Add(foods[i]);
                    }
                }
                if (affordable.Count == 0)
                {
                    return null;
                }
                return affordable;
            }

            /// <summary>
            /// Choice order: the first entry matching the sim's favourite food, then a random
            /// vegetarian entry for vegetarians, then any random affordable entry. Null when
            /// nothing is affordable.
            /// </summary>
            private MenuRecipeInfo PickGoodFoodForMe(Sim actor)
            {
                int budget = actor.FamilyFunds;
                if (actor.TraitManager.HasElement((TraitNames)2665849625804978891L))
                {
                    budget = int.MaxValue;
                }
                List<MenuRecipeInfo> foods = GetFoodsAtOrBelowCost(budget);
                if (foods == null)
                {
                    return null;
                }
                FavoriteFoodType favorite = actor.SimDescription.FavoriteFood;
                if (favorite != FavoriteFoodType.None)
                {
                    for (int i = 0; i < foods.Count; i++)
                    {
                        if (foods[i].Favorite == favorite)
                        {
                            return foods[i];
                        }
                    }
                }
                if (actor.SimDescription.IsVegetarian)
                {
                    List<MenuRecipeInfo> vegetarian = new List<MenuRecipeInfo>(foods.Count);
                    for (int i = 0; i < foods.Count; i++)
                    {
                        if (foods[i].IsVegetarian)
                        {
                            vegetarian.Add(foods[i]);
                        }
                    }
                    if (vegetarian.Count > 0)
                    {
                        return RandomUtil.GetRandomObjectFromList<MenuRecipeInfo>(vegetarian);
                    }
                }
                return RandomUtil.GetRandomObjectFromList<MenuRecipeInfo>(foods);
            }

            /// <summary>
            /// Applies the first oven's markup to the recipe's base cost, gives the matching buff,
            /// charges the customer and credits the owning household.
            /// </summary>
            private void GiveFoodCostBuffAndDeductMoney(Sim actor, Recipe recipe, Quality quality)
            {
                IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
                if (ovens == null || ovens.Length < 1)
                {
                    return;
                }
                // Sims with this trait get the stronger buff value.
                bool strongerReaction = actor.TraitManager.HasElement(unchecked((TraitNames)(-5175480303478029584L)));
                float baseCost = IndustrialOven.ComputeFoodCost(recipe);
                Household payee = ovens[0].FindMoneyGetter();
                int price = (int)baseCost;
                // Example: base 40 at VeryHigh charges (int)(40 * 1.5) = 60 and, for quality
                // Outstanding or lower, adds the Pricey buff; at VeryLow it charges 20 and adds
                // the Value buff for Nice or better.
                switch (ovens[0].mFoodMarkup)
                {
                    case FoodMarkup.VeryLow:
                        if (quality >= Quality.Nice)
                        {
                            actor.BuffManager.AddElement((BuffNames)kGuidIndustrialOven_Value, strongerReaction ? 25 : 15, Origin.None);
                        }
                        price = (int)(baseCost * IndustrialOven.kMarkupVeryLow);
                        break;
                    case FoodMarkup.Low:
                        if (quality >= Quality.Nice)
                        {
                            actor.BuffManager.AddElement((BuffNames)kGuidIndustrialOven_GoodDeal, strongerReaction ? 15 : 5, Origin.None);
                        }
                        price = (int)(baseCost * IndustrialOven.kMarkupLow);
                        break;
                    case FoodMarkup.Regular:
                        price = (int)(baseCost * IndustrialOven.kMarkupRegular);
                        break;
                    case FoodMarkup.High:
                        if (quality <= Quality.Outstanding)
                        {
                            actor.BuffManager.AddElement((BuffNames)kGuidIndustrialOven_Expensive, strongerReaction ? -15 : -5, Origin.None);
                        }
                        price = (int)(baseCost * IndustrialOven.kMarkupHigh);
                        break;
                    case FoodMarkup.VeryHigh:
                        if (quality <= Quality.Outstanding)
                        {
                            actor.BuffManager.AddElement((BuffNames)kGuidIndustrialOven_Pricey, strongerReaction ? -25 : -15, Origin.None);
                        }
                        price = (int)(baseCost * IndustrialOven.kMarkupVeryHigh);
                        break;
                }
                // Never charges more than the customer's funds: 50 in funds against a 60 price
                // charges 50.
                if (price > actor.FamilyFunds)
                {
                    price = actor.FamilyFunds;
                }
                // Customers with this trait are not charged.
                if (!actor.TraitManager.HasElement((TraitNames)2665849625804978891L))
                {
                    actor.ModifyFunds(-price);
                }
                // Money only moves to the owning household when the customer is not part of it.
                if (payee != null && actor.Household != payee)
                {
                    payee.ModifyFamilyFunds(price);
                }
            }

            /// <summary>
            /// True if any oven's hired chef is in the world, in the chef posture for that same
            /// oven, and on this lot.
            /// </summary>
            private bool IsAnySimWorking()
            {
                IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
                if (ovens == null || ovens.Length < 1)
                {
                    return false;
                }
                for (int i = 0; i < ovens.Length; i++)
                {
                    if (ovens[i].mPreferredChef != 0ul)
                    {
                        SimDescription chefDesc = SimDescription.Find(ovens[i].mPreferredChef);
                        if (chefDesc != null)
                        {
                            Sim chef = chefDesc.CreatedSim;
                            if (chef != null)
                            {
                                DoingChefStuffPosture posture = chef.Posture as DoingChefStuffPosture;
                                if (posture != null && posture.Target == ovens[i] && chef.LotCurrent == LotCurrent)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Random quality from the first oven's tier list; Neutral with no oven or an unknown
            /// tier.
            /// </summary>
            private Quality GetFoodQuality()
            {
                IndustrialOven[] ovens = LotCurrent.GetObjects<IndustrialOven>();
                if (ovens == null || ovens.Length < 1)
                {
                    return Quality.Neutral;
                }
                switch (ovens[0].mChefQuality)
                {
                    case ChefQuality.LineCook:
                        return RandomUtil.GetRandomObjectFromList<Quality>(IndustrialOven.kQualityLineCook);
                    case ChefQuality.SousChef:
                        return RandomUtil.GetRandomObjectFromList<Quality>(IndustrialOven.kQualitySousChef);
                    case ChefQuality.ExecutiveChef:
                        return RandomUtil.GetRandomObjectFromList<Quality>(IndustrialOven.kQualityExecutiveChef);
                    default:
                        return Quality.Neutral;
                }
            }
        }

        /// <summary>
        /// Tray prop carried during serving and quick meals.
        /// </summary>
        [RuntimeExport()]
        public class TrayProp : GameObject, ICarryable
        {
            public TrayProp()
            {
            }
            
            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
            }
            
            /// <summary>
            /// Carry-system hooks: the route radius and the carried model's name.
            /// </summary>
            public float CarryRouteToObjectRadius
            {
                get { return 0.45f; }
            }

            public string CarryModelName
            {
                get { return "accessoryTray"; }
            }
        }

        /// <summary>
        /// Tiers are compared by order in SetChefQuality, so LineCook, SousChef, ExecutiveChef must
        /// keep this sequence; the names also form localization keys.
        /// </summary>
        public enum ChefQuality
        {
            LineCook,
            SousChef,
            ExecutiveChef,
        }

        /// <summary>
        /// Names are appended to localization keys such as "Markup" and "FoodMarkupNow", so
        /// renaming one needs a matching string.
        /// </summary>
        public enum FoodMarkup
        {
            VeryLow,
            Low,
            Regular,
            High,
            VeryHigh,
        }
    }
}
