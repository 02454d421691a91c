/*
 * Runs a stand where a child sim serves juice and advice to other sims, using an ingredient
 * inventory the stand owns. Tend keeps the tender in a loop. A customer's Purchase or
 * GetPsychiatricHelp sets a flag on the stand, and that flag makes the tender's loop hand off to
 * Sell or GiveAdvice. The two sims never call each other directly: they poll shared fields such as
 * mTendingSimId, mStartMakingJuice, mJuiceMade, mStartHelp, mGettingHelp and mGaveHelp, so the
 * order in which those fields are set and cleared is what moves each side forward. A finished
 * purchase hands the customer a JuiceCup, and drinking it runs FinishedEatingCallback, which adds
 * buffs and counts repeat drinks per sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.ObjectUse;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ChangeAppearance.ObjectModelSwap;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Destruction;
using Sims3.Gameplay.Core.ThoughtBalloons;
using Sims3.Gameplay.Counters;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Moodlets;
using Sims3.Gameplay.MoodManager;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Lighting;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Cooking;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.GroupActivity;
using Common = Sims3.Gameplay.Utilities.Common;
using Sims3.Gameplay.CameraSystem;
using StringTableManager = Sims3.Gameplay.Localization.StringTableManager;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.Store;
using static Sims3.UI.StyledNotification;
using static Sims3.UI.ObjectPicker;
using Sims3.UI.Socializing;
using CommonSocials = Sims3.Gameplay.Socializing.Common;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// A placed object whose single set of instance fields tracks one tender and one customer
	/// session. Every interaction below reads and writes these fields on the same stand, so they
	/// must stay in step.
	/// </summary>
	[SimIFace.RuntimeExport]
	public class LemonadeStand : Sims3.Gameplay.Abstracts.GameObject
	{
		#region Public variables
		/// <summary>
		/// Declaration order must match the order LSDrinkInfos is filled in OnStartup, because
		/// Purchase's Test indexes LSDrinkInfos with (int)LSDrinkType.PlasmaJuice. Total only
		/// counts the real types and has no table entry.
		/// </summary>
		public enum LSDrinkType
		{
			Lemonade,
			Limeade,
			AppleJuice,
			GrapeJuice,
			CarrotJuice,
			TomatoJuice,
			PotatoJuice,
			WatermelonJuice,
			EggplantJuice,
			BananaJuice,
			PlasmaJuice,
			LifeFruitJuice,
			Total
		};

		/// <summary>
		/// Static description of one drink. It holds the ingredient key a stand must hold to make
		/// it, the prop model the tender handles while making it, and the material applied to the
		/// finished cup, which is also used to build the pour effect name.
		/// </summary>
		public class LSDrinkInfo
		{
			public LSDrinkType              mType;
			public string                   mName;
			public string                   mRequiredIngredient;
			public string                   mMaterialName;
			public string                   mModelName;
			public ProductVersion           mPV;

			public LSDrinkInfo(LSDrinkType type, string name, string requiredIngredient, string modelName, string materialName, ProductVersion pv)
			{
				mType                   = type;
				// Localized once here, so mName holds display text used by the picker rows and the
				// cup's name, not a key.
				mName                   = LocalizeString(name);
				mRequiredIngredient     = requiredIngredient;
				mModelName              = modelName;
				mMaterialName           = materialName;
				mPV                     = pv;
			}
		}

		/// <summary>
		/// Per-sim record of a 24-hour drinking window. mStartTicks is when the window opened, and
		/// mUseCounter counts drinks finished inside it.
		/// </summary>
		public class JuicedUpSimInfo
		{
			public ulong    mSimId;
			public long     mStartTicks;
			public int      mUseCounter;

			public JuicedUpSimInfo(ulong simId, long startTicks, int useCounter)
			{
				mSimId              = simId;
				mStartTicks         = startTicks;
				mUseCounter         = useCounter;
			}
		}
		#endregion

		#region Private variables
		private const string                kStateMachineName = "lemonadestand_store";
		private const string                kSMObjectName = "LemonadeStand";
		/// <summary>
		/// Buff ids added by this code: kFeelingGoodAboutMe after advice, kRefreshingDrink after
		/// every finished drink, and kJuicedUp after enough drinks inside one window.
		/// </summary>
		private const ulong                 kFeelingGoodAboutMe = 11132721365296021552UL;
		private const ulong                 kRefreshingDrink = 11132721365296021553UL;
		private const ulong                 kJuicedUp = 11132721365296021554UL;
		//Event Id
		private const uint                  kPutCupInHand = 300;
		/// <summary>
		/// Animation script event ids fired by the lemonadestand_store state machine. Handlers are
		/// registered with AddOneShotScriptEventHandler, so each registration catches at most one
		/// firing.
		/// </summary>
		private const uint                  kTurnOnCup = 350;
		private const uint                  kSetDownCup = 351;
		private const uint                  kShowChairEventId = 301;
		private const uint                  kHideChairEventId = 302;
		private const uint                  kCloseLidEventId = 401;
		private const uint                  kAddPourVfxId = 402;
		//Slots
		private const Slot                  kStandPreppingSlot = (Slot)824351308u;
		/// <summary>
		/// Slot hashes on the stand's model. Customers route to the front-counter or customer slot,
		/// the tender routes to the tend or prepping slot, and the pour effect and the set-down cup
		/// are parented to the last two.
		/// </summary>
		private const Slot                  kStandAtFrontCounterForPurchaseSlot = (Slot)824351309u;
		private const Slot                  kStandAtCustomerSlot = (Slot)824351310u;
		private const Slot                  kStandAtTendSlot = (Slot)824351311u;
		private const Slot                  kPourVfxSlot = (Slot)831137837u;
		private const Slot                  kLemonadeWaterswirlSlot = (Slot)2820733095u;

		/// <summary>
		/// Substring(6) drops the leading "Sims3." and the dots become slashes, giving
		/// "Store/Objects/LemonadeStand". LocalizeString then appends ":" and the key.
		/// </summary>
		private static readonly string      sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/LemonadeStand";

        /// <summary>
        /// Read in FinishedEatingCallback, where the counter is incremented before the comparison.
        /// With 3, the first drink counts 1, the second 2, and the third reaches 3 and grants
        /// kJuicedUp.
        /// </summary>
        [Tunable, TunableComment("Number of purchases in 24 hours to get Juiced Up moodlet")]
        private static int kPurchasesIn24HoursForJuicedUp = 3;

		/// <summary>
		/// Number of advice rounds GetPsychiatricHelp runs. Each round that finishes charges the
		/// fee and applies the liking boost again.
		/// </summary>
		[Tunable, TunableComment("Get/Give Psychiatric Advice loops to play")]
		private static int kAdviceLoops = 1;

		/// <summary>
		/// Compared directly with loopData.mLifeTime in GiveAdvice's loop delegate, which ends the
		/// tender's advice loop once exceeded.
		/// </summary>
		[Tunable, TunableComment("Get/Give Psychiatric Advice one-loop duration in minutes")]
		private static int kAdviceDuration = 15;

		/// <summary>
		/// Moves from the customer's household to the tender's household once per round, and only
		/// when the two households differ.
		/// </summary>
		[Tunable, TunableComment("Get/Give Psychiatric Advice Cost")]
		private static int kAdviceCost = 5;

		/// <summary>
		/// Passed to UpdateLiking on the customer-to-tender relationship after each finished advice
		/// round.
		/// </summary>
		[Tunable, TunableComment("Get/Give Psychiatric LTR Boost")]
		private static float kAdviceLTRBoost = 20f;

		/// <summary>
		/// Base price before the quality multiplier. A purchase between sims of the same household
		/// moves no money.
		/// </summary>
		[Tunable, TunableComment("Simoleons received when non-household sim buys a drink")]
		private static int kDrinkPrice = 10;

        /// <summary>
        /// Passed to AgingState.ExtendAgingState when a LifeFruitJuice cup is finished.
        /// </summary>
        [Tunable, TunableComment("Days the Life Fruit extends a sim's life")]
        private static float kLifeFruitAgeExtension = 1f;

		/// <summary>
		/// Purchase.Run indexes this with the ingredient's quality as int minus one. For example, a
		/// quality whose integer value is 3 reads index 2, so the price is (int)(10 * 1.2f) = 12.
		/// </summary>
		[Tunable, TunableComment("Range:  Array of Ingredient Quality price multipliers")]
		private static float[] kDrinkQualityMultipler = new float[] { 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f, 2.0f };

		/// <summary>
		/// Static and shared by every stand. The first OnStartup fills it, and later stands skip
		/// the fill because Count is no longer zero.
		/// </summary>
		public static List<LSDrinkInfo> LSDrinkInfos = new List<LSDrinkInfo>();

		/// <summary>
		/// Per stand. Only JuiceCup.FinishedEatingCallback adds and removes entries, reaching this
		/// list through the cup's mLS.
		/// </summary>
		public List<JuicedUpSimInfo>    mJuicedUpSimsInfo = new List<JuicedUpSimInfo>();

		/// <summary>
		/// 0 means nobody is tending. Tend.Run sets it once the tender has reached the stand.
		/// Customer tests, wait loops and loop delegates treat 0 as "tender gone".
		/// </summary>
		private ulong                   mTendingSimId;
		/// <summary>
		/// Purchase raises this flag to make the tender's TendLoopDelegate finish so that Tend
		/// pushes Sell. Sell clears it before animating.
		/// </summary>
		private bool                    mStartMakingJuice;
		/// <summary>
		/// Sell sets this after the sell animation, and PurchaseLoopDelegate turns it into
		/// ExitReason.Finished for the customer.
		/// </summary>
		private bool                    mJuiceMade;
		/// <summary>
		/// Purchase copies its Cancelled state here at several points so Sell, running on the
		/// tender, can destroy the cup instead of filling it.
		/// </summary>
		private bool                    mPurchaseCancelled;
		/// <summary>
		/// GetPsychiatricHelp raises this flag to make the tender's loop finish so that Tend pushes
		/// GiveAdvice. GiveAdvice clears it once it starts.
		/// </summary>
		private bool                    mStartHelp = false;
		/// <summary>
		/// True while the customer is inside an advice round. GiveAdvice waits for it to become
		/// true and ends its loop when it turns false.
		/// </summary>
		private bool                    mGettingHelp;
		/// <summary>
		/// GiveAdvice sets this at its end, and the customer's AdviceLoopDelegate turns it into
		/// ExitReason.Finished.
		/// </summary>
		private bool                    mGaveHelp;
		/// <summary>
		/// Created by Purchase, shown and filled during Sell, then carried by the customer. Cleanup
		/// destroys whatever cup is still referenced.
		/// </summary>
		private JuiceCup                mJuiceCup;
		/// <summary>
		/// Prop the tender holds during the Sell animation. Its model comes from the current
		/// drink's mModelName.
		/// </summary>
		private FoodProp                mFruit;
		private LSDrinkInfo             mCurrentDrinkInfo;
		/// <summary>
		/// Sent as the "Advice" parameter to both the customer's and the tender's state machines so
		/// the two animations play the same variant.
		/// </summary>
		private SimIFace.Enums.SkillLevel mHelpType = SimIFace.Enums.SkillLevel.SkillLevel2;
		private ulong                   mBeingHelpedSimId;
		/// <summary>
		/// Invisible crate seat created per advice session and parented to the stand; animation
		/// events show and hide it.
		/// </summary>
		private GameObject              mChair;
		/// <summary>
		/// Holds at most one pour effect. StartPourVFX reuses it while it is running, and
		/// StopPourVFX stops it, disposes it and nulls it.
		/// </summary>
		private VisualEffect            mPourVFXHandle;
		#endregion

		/// <summary>
		/// Returns the string for the specified key via the localization system.
		/// </summary>
		/// <param name="name">Name of the key</param>
		/// <param name="parameters">Substitution parameters</param>
		/// <returns>string</returns>
		private static string LocalizeString(string name, params object[] parameters)
		{
			// For example, LocalizeString("Purchase") looks up
			// "Store/Objects/LemonadeStand:Purchase".
			return Localization.LocalizeString(LemonadeStand.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Opens the HUD inventory panel for this stand only when the inventory component exists.
		/// CheckSupply is the caller.
		/// </summary>
		public void ShowInventory()
		{
			if (this.Inventory != null)
			{
				Sims3.Gameplay.UI.HudModel.OpenObjectInventoryForOwner(this);
			}
		}

		#region Overrides

		public override void OnCreation()
		{
			base.OnCreation();
		}

		/// <summary>
		/// Called when an object is created. This is called for objects
		/// placed in the world, object in inventories and during simulations
		/// without graphics.
		/// Startup should set up listeners, AddInteractions, AddFootprints,
		/// or handle any other work that is needed for the object to function.
		/// </summary>
		public override void OnStartup()
		{
			// This inventory is the stand's stock: Stock and the debug interaction move
			// ingredients in, Purchase removes one per drink, and GetStockedDrinkInfos reads it.
			base.AddComponent<InventoryComponent>(new object[0]);
			this.Inventory.IgnoreInventoryValidation = true;

			// Only these six are on the pie menu. GiveAdvice and Sell are reached only as
			// continuations pushed by Tend.
			base.AddInteraction(LemonadeStand.GetPsychiatricHelp.Singleton);
			base.AddInteraction(LemonadeStand.CheckSupply.Singleton);
			base.AddInteraction(LemonadeStand.Purchase.Singleton);
			base.AddInteraction(LemonadeStand.Tend.Singleton);
			base.AddInteraction(LemonadeStand.Browse.Singleton);
			base.AddInteraction(LemonadeStand.Stock.Singleton);

			// The fill happens once for all stands, and the Add order must follow LSDrinkType
			// because code indexes the list by enum value.
			if (LSDrinkInfos.Count == 0)
			{
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.Lemonade,          "Lemonade",         "Lemon",        "Lemon",                    "Lemonade",     ProductVersion.Base));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.Limeade,           "Limeade",          "Lime",         "lime",                     "Limeade",      ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.AppleJuice,        "AppleJuice",       "Apple",        "apple",                    "Apple",        ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.GrapeJuice,        "GrapeJuice",       "Grapes",       "grapes",                   "Grape",        ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.CarrotJuice,       "CarrotJuice",      "Carrot",       "carrotHarvest#plantSurface;EP5", "Carrot", ProductVersion.EP5));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.TomatoJuice,       "TomatoJuice",      "Tomato",       "tomatoesWhole",            "Tomato",       ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.PotatoJuice,       "PotatoJuice",      "Potato",       "potatoes",                 "Potato",       ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.WatermelonJuice,   "WatermelonJuice",  "Watermelon",   "watermelonSlice#plantSurface", "Watermelon",   ProductVersion.BaseGame));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.EggplantJuice,     "EggplantJuice",    "EggPlant",     "EggPlant#eggplantHalf",    "Eggplant",     ProductVersion.Base));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.BananaJuice,       "BananaJuice",      "Banana",       "bananaEP6;EP6",  "Banana", ProductVersion.EP6));
                LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.PlasmaJuice,       "PlasmaJuice",      "VampireFruit", "plasmaFruit#plantSurface;EP3", "Plasma",   ProductVersion.EP3));
				LSDrinkInfos.Add(new LSDrinkInfo(LSDrinkType.LifeFruitJuice,    "LifeFruitJuice",   "Lifefruit",    "lifefruit",                "Life",         ProductVersion.BaseGame));
			}
		}

        /// <summary>
        /// Adds object-specific debugging interactions to the pie menu.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            // Adds two cheat interactions that put one of each drink ingredient into the stand or
            // into the actor.
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(LemonadeStand.DEBUG_StockLemonadeStand.Singleton);
            debugInteractions.Add(LemonadeStand.DEBUG_StockSim.Singleton);
        }

		/// <summary>
		/// Returns the stand to idle: it clears the tender, customer and handshake fields, destroys
		/// any leftover cup, fruit or chair, closes the lid geometry and stops the pour effect.
		/// mPurchaseCancelled and mJuicedUpSimsInfo are left as they are.
		/// </summary>
		private void Cleanup()
		{
			mTendingSimId = 0;
			mBeingHelpedSimId = 0;
			mStartMakingJuice = false;
			mJuiceMade = false;
			mStartHelp = false;
			mHelpType = SkillLevel.SkillLevel2;
			mGettingHelp = false;
			mGaveHelp = false;
			mCurrentDrinkInfo = null;

			if (mJuiceCup != null)
			{
				mJuiceCup.Destroy();
				mJuiceCup = null;
			}

			if (mFruit != null)
			{
				mFruit.Destroy();
				mFruit = null;
			}

			if (mChair != null)
			{
				mChair.Destroy();
				mChair = null;
			}

			// "noPlug" is the same geometry Sell restores after a sale, undoing the "Plug" state
			// set by the close-lid event.
			this.SetGeometryState("noPlug");
			this.StopPourVFX();
		}

		protected override void DoReset(ResetInformation resetInformation)
		{
			// Props are destroyed and the handshake is reset before the base reset runs.
			Cleanup();
			base.DoReset(resetInformation);
		}

		public override void Dispose()
		{
			Cleanup();
			base.Dispose();
		}

		/// <summary>
		/// Called when the object is destroyed.
		/// </summary>
		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}
		#endregion

		/// <summary>
		/// The drinks whose required ingredient is in the stand's inventory, in LSDrinkInfos order.
		/// </summary>
		private List<LSDrinkInfo> GetStockedDrinkInfos()
		{
			// Walks drinks in table order and adds each drink at most once, thanks to the break.
			// For example, an inventory of two Lemons and one Lime gives [Lemonade, Limeade].
			List<LSDrinkInfo> stockedDrinkInfos = new List<LSDrinkInfo>();
			List<Ingredient> standIngredients = Inventory.FindAll<Ingredient>(true);
			foreach (LSDrinkInfo lsDrinkInfo in LSDrinkInfos)
			{
				foreach (Ingredient item in standIngredients)
				{
					if (item.Data.Key == lsDrinkInfo.mRequiredIngredient)
					{
						stockedDrinkInfos.Add(lsDrinkInfo);
						break;
					}
				}
			}
			return stockedDrinkInfos;
		}

		/// <summary>
		/// Determines if this sim is in motive failure
		/// </summary>
		/// <param name="actor">Sim to test</param>
		/// <returns>True if sim is in motive failure, false otherwise</returns>
		private bool CheckForMotiveFailure(Sim actor)
		{
			// Shared by the customer tests and by the loop delegates of customers and tender, so a
			// sim in distress drops out of the stand's activities.
			BuffNames motiveInDistressGuid;

			if (actor.Motives.MotiveInDistress != null)
			{
				motiveInDistressGuid = actor.Motives.MotiveInDistress.Guid;

				// Distress in any of these three motives does not count as failure. Every other
				// distressed motive counts as failure.
				if (actor.Motives.InMotiveDistress &&
					((long)motiveInDistressGuid != -5175480303478028528L) && 
					((long)motiveInDistressGuid != -8359806691648216048L) &&
					((long)motiveInDistressGuid != -5175480303478027888L))
				{
					return true;
				}
			}

			// Permanent bladder, sleepy or tired moodlets also count as failure, even when no
			// motive is flagged as distressed.
			foreach (BuffInstance buff in actor.BuffManager.Buffs)
			{
				if (buff.mBuff.PermaMoodlet)
				{
					if ((buff.mBuff is BuffHasToPee) ||
						(buff.mBuff is BuffSleepy) ||
						(buff.mBuff is BuffTired))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void PlayThoughtBalloon(Sim actor)
		{   
			// A new balloon is started only when none is showing, so calls from every loop tick
			// don't stack balloons.
			if (!actor.ThoughtBalloonManager.HasBallon)
			{
				actor.CreateSpeechBalloon("Random");
			}
		}

		/// <summary>
		/// Waits for a tender to show or goes away if they don't.
		/// </summary>
		/// <param name="actor">Sim waiting for tender</param>
		/// <returns>True if the tender arrives, otherwise false</returns>
		private bool CheckTenderAndWait(Sim actor)
		{
			// If there is no tender then bug out
			if (mTendingSimId == 0)
			{
				return false;
			}

			// Find the tending sim and bug out if it's not found, or the tending sim is dead
			SimDescription tendingSimDescription = SimDescription.Find(mTendingSimId);
			if (tendingSimDescription == null)
			{
				return false;
			}

			Sim tendingSim = tendingSimDescription.CreatedSim;
			if (tendingSim == null)
			{
				return false;
			}

			// Wait for X amount of time or until a motive or bladder failure (or the tender leaves), then leave
			DateAndTime startTime = SimClock.CurrentTime();
			// The StandAndWait state machine is only visual. The waiting loop below still runs if
			// Acquire returns null.
			StateMachineClient standAndWaitStateMachine = StateMachineClient.Acquire(actor, "StandAndWait");

			if (standAndWaitStateMachine != null)
			{
				standAndWaitStateMachine.SetActor("x", actor);

				Cane cane = actor.GetActiveCane();
				if ((cane != null) && (actor.Posture is Cane.HoldingCanePosture))
				{
					standAndWaitStateMachine.SetParameter("UsingCane", true);
					standAndWaitStateMachine.SetActor("cane", cane);
				}
				else
				{
					standAndWaitStateMachine.SetParameter("UsingCane", false);
				}

				standAndWaitStateMachine.EnterState("x", "Enter");
			}
			
			// Polls until DefaultStandAndWaitDuration game minutes have elapsed, sleeping between
			// checks.
			while (SimClock.ElapsedTime(TimeUnit.Minutes, startTime) < SimRoutingComponent.DefaultStandAndWaitDuration)
			{
				Simulator.Sleep(10);

				if (CheckForMotiveFailure(actor))
				{
					actor.AddExitReason(ExitReason.MotiveFailure);
					return false;
				}

				// Success means the tender's current interaction is a Tend, meaning it is back at
				// the stand and able to hand off.
				InteractionInstance currentinteraction = tendingSim.InteractionQueue.GetCurrentInteraction();

				if (currentinteraction is Tend)
				{
					mTendingSimId = tendingSim.SimDescription.SimDescriptionId;
					return true;
				}

				// Tend.Run and the hand-off interactions clear mTendingSimId when the tender
				// leaves, so a zero here ends the wait.
				if (mTendingSimId == 0)
				{
					return false;
				}

				if (standAndWaitStateMachine != null)
				{
					if (RandomUtil.CoinFlip())
					{
						standAndWaitStateMachine.RequestState("x", "wait_ping");
					}
					else
					{
						standAndWaitStateMachine.RequestState("x", "wait_pong");
					}
				}
			}

			// Timeout path: the wait animation exits and the state machine is disposed before
			// reporting failure.
			if (standAndWaitStateMachine != null)
			{
				standAndWaitStateMachine.RequestState("x", "Exit");
				standAndWaitStateMachine.Dispose();
			}

			return false;
		}

		public void StartPourVFX(string vfxName)
		{
			if (mPourVFXHandle == null)
			{
				mPourVFXHandle = VisualEffect.Create(vfxName);
			}
			else
			{
				if (mPourVFXHandle.HasEffectStarted())
				{
					return;
				}
			}

			if ((mPourVFXHandle != null) &&
				(mPourVFXHandle.ParentTo(this, kPourVfxSlot)))
			{
				mPourVFXHandle.Start();
			}
		}

		public void StopPourVFX()
		{
			if (mPourVFXHandle != null)
			{
				mPourVFXHandle.Stop();
				mPourVFXHandle.Dispose();
				mPourVFXHandle = null;
			}
		}

		#region Interactions
		private sealed class GetPsychiatricHelp : Interaction<Sim, LemonadeStand>
		{
			public class Definition : InteractionDefinition<Sim, LemonadeStand, GetPsychiatricHelp>
			{
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Needs a tender, and the tender cannot ask for help at their own stand.
					if ((target.mTendingSimId == 0) ||
						(target.mTendingSimId == a.SimDescription.SimDescriptionId))
					{
						return false;
					}

					if (target.CheckForMotiveFailure(a))
					{
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", a));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("GetPsychiatricHelp");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();
			private int mAdviceLoops;

			protected override bool Run()
			{
				if (!Actor.RouteToSlot(Target, kStandAtCustomerSlot))
				{
					return false;
				}

				if (!Target.CheckTenderAndWait(Actor))
				{
					// The Tend went away while we were waiting to enter the stand
					return false;
				}

				// Dropping the chair reference means each session creates its own seat in the loop
				// below.
				mAdviceLoops = 0;
				Target.mChair = null;

				Target.mGaveHelp = false;
				// Raising mStartHelp makes the tender's TendLoopDelegate add Finished, so Tend
				// pushes GiveAdvice.
				Target.mStartHelp = true;
				Sim tender = SimDescription.GetCreatedSim(Target.mTendingSimId);

				StandardEntry();
				BeginCommodityUpdates();

				while (mAdviceLoops < LemonadeStand.kAdviceLoops)
				{
					// A random value picks the advice variant, and any value without its own case
					// falls to SkillLevel2.
					switch (RandomUtil.GetInt(4))
					{
						case 0:
							Target.mHelpType = SkillLevel.SkillLevel0;
							break;
						case 1:
							Target.mHelpType = SkillLevel.SkillLevel1;
							break;
						default:
							Target.mHelpType = SkillLevel.SkillLevel2;
							break;
						case 3:
							Target.mHelpType = SkillLevel.SkillLevel3;
							break;
						case 4:
							Target.mHelpType = SkillLevel.SkillLevel4;
							break;
					}

					if (Target.mChair == null)
					{
						// The seat is created out of world, made fully transparent, stripped of
						// interactions and parented to the chair slot. It becomes visible only
						// when the show-chair animation event adds it to the world.
						Target.mChair = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("newCrateSeat", ProductVersion.Base);
						if (Target.mChair != null)
						{
							Target.mChair.ActorsUsingMe.Add(this.Actor);

							Target.mChair.DisableInteractions();

							Target.mChair.SetOpacity(0f, 0.0f);

							Target.mChair.ParentToSlot(Target, Slots.Hash("ContainmentSlotChairN"));
						}
					}

					// Setting mGettingHelp releases GiveAdvice's wait loop. The customer id keeps
					// that loop from giving up.
					Target.mBeingHelpedSimId = Actor.SimDescription.SimDescriptionId;
					Target.mGettingHelp = true;

					EnterStateMachine(kStateMachineName, "ShopStart", "y", kSMObjectName);

					// Money moves only between different households. If the customer has no
					// household, nothing is deducted but the tender's household is still paid.
					if (tender.Household != Actor.Household)
					{
						if (Actor.Household != null)
						{
							Actor.Household.ModifyFamilyFunds(-kAdviceCost);
						}

						if (tender.Household != null)
						{
							tender.Household.ModifyFamilyFunds(kAdviceCost);
						}
					}

					// The parameter must be set before GetAdvice is requested so that the chosen
					// variant plays.
					mCurrentStateMachine.SetParameter("Advice", Target.mHelpType);

					// The handlers are registered every round because one-shot handlers are
					// consumed after firing.
					AddOneShotScriptEventHandler(kShowChairEventId, OnAnimationEvent); 
					AddOneShotScriptEventHandler(kHideChairEventId, OnAnimationEvent); 

					mCurrentStateMachine.RequestState("y", "GetAdvice");
					// DoLoop keeps calling AdviceLoopDelegate until it adds an exit reason.
					DoLoop(ExitReason.Default, AdviceLoopDelegate, mCurrentStateMachine);

					// Only mGaveHelp produces Finished. Ejection or motive failure skip the liking
					// boost and end the rounds early.
					if ((Actor.ExitReason & ExitReason.Finished) == ExitReason.Finished)
					{
						if (tender != null)
						{
							Relationship relationship = Relationship.Get(Actor, tender, true);
							if (relationship != null)
							{
								// The LTR state is read before and after the boost so the feedback
								// can show a change in relationship level.
								LongTermRelationshipTypes prev_state = relationship.LTR.CurrentLTR;

								relationship.LTR.UpdateLiking(LemonadeStand.kAdviceLTRBoost);

								LongTermRelationshipTypes new_state = relationship.LTR.CurrentLTR;

								SocialComponent.SetSocialFeedback(CommodityTypes.Liking, Actor, true, 0, prev_state, new_state);
								SocialComponent.SetSocialFeedback(CommodityTypes.Liking, tender, true, 0, prev_state, new_state);
							}
						}

						mAdviceLoops++;
					}
					else 
					{
						// We couldn't finish giving advice...
						mAdviceLoops = LemonadeStand.kAdviceLoops + 1;
					}
				}

				// Clearing mGettingHelp also ends GiveAdvice's loop if the tender is still
				// advising.
				Target.mBeingHelpedSimId = 0;
				Target.mGettingHelp = false;
				mCurrentStateMachine.RequestState("y", "ShopExit");

				if (Target.mChair != null)
				{
					Target.mChair.Destroy();
					Target.mChair = null;
				}

				EndCommodityUpdates(true);
				StandardExit();

				// Runs after the loop on every path, including rounds that ended early.
				Actor.BuffManager.AddElement(LemonadeStand.kFeelingGoodAboutMe, Origin.None);
				Actor.Motives.ChangeValue(CommodityKind.Hygiene, 100.0f);

				Actor.BuffManager.RemoveElement(unchecked((BuffNames)(-8359806691648216048L)));
				Actor.BuffManager.RemoveElement(unchecked((BuffNames)(-8359806691648216032L)));

				return true;
			}

			/// <summary>
			/// Runs once per loop tick. Several exit reasons can pile up, and Run treats the round
			/// as done only when Finished is among them.
			/// </summary>
			private void AdviceLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (Target.mTendingSimId == 0)
				{
					Actor.AddExitReason(ExitReason.StandardEjection);
				}

				if (Target.CheckForMotiveFailure(Actor))
				{
					Actor.AddExitReason(ExitReason.MotiveFailure);
				}

				if (Target.mGaveHelp)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				Target.PlayThoughtBalloon(Actor);
			}

			/// <summary>
			/// The show event adds the hidden chair to the world and fades it in. The hide event
			/// fades it out, and Run destroys the object afterwards.
			/// </summary>
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (smc != null)
				{
					switch (evt.EventId)
					{
						case kShowChairEventId:
							if (Target.mChair != null)
							{
								Target.mChair.AddToWorld();
								Target.mChair.FadeIn();
							}

							break;
						case kHideChairEventId:
							if (Target.mChair != null)
							{
								Target.mChair.FadeOut(false, true);
							}

							break;
					}
				}
			}
		}

		private sealed class CheckSupply : ImmediateInteraction<Sim, LemonadeStand>
		{
			public class Definition : ImmediateInteractionDefinition<Sim, LemonadeStand, CheckSupply>
			{
				/// <summary>
				/// Any sim can open the stock on a community lot, but on other lots only sims of
				/// the owning household can.
				/// </summary>
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.LotCurrent.IsCommunityLot)
					{
						return true;
					}

					//Household Sim Test...                
					if (!(target.SimIsInOwnerHousehold(a)))
						return false;

					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("CheckSupply");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.ShowInventory();

				return true;
			}
		}

		private sealed class Purchase : Interaction<Sim, LemonadeStand>
		{
			public class Definition : InteractionDefinition<Sim, LemonadeStand, Purchase>
			{
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((target.mTendingSimId == 0) ||
						(target.mTendingSimId == a.SimDescription.SimDescriptionId))
					{
						return false;
					}

					// If the actor is a vampire, see if the supply has enough fruits.

					List<Ingredient> targetIngredients = target.Inventory.FindAll<Ingredient>(true);

					// An autonomous vampire only buys when a PlasmaJuice ingredient is stocked.
					// The lookup depends on LSDrinkInfos being in LSDrinkType order.
					if (isAutonomous && a.OccultManager.HasOccultType(OccultTypes.Vampire))
					{
						bool foundEnough = false;
						foreach (Ingredient foundIngredient in targetIngredients)
						{
							if (foundIngredient.Data.Key == LemonadeStand.LSDrinkInfos[(int)LSDrinkType.PlasmaJuice].mRequiredIngredient)
							{
								foundEnough = true;
								break;
							}
						}

						if (!foundEnough)
						{
							return false;
						}
					}

					// Only checks that some ingredient exists, not that it matches a drink.
					if ((targetIngredients == null) || (targetIngredients.Count <= 0))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LemonadeStand.LocalizeString("CantPurchaseEmpty"));
						return false;
					}

					if (target.CheckForMotiveFailure(a))
					{
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", a));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Purchase");
				}

                /// <summary>
                /// One row per stocked drink, with the LSDrinkInfo as the row object. Run reads it
                /// back through GetSelectedObject. Only one row can be chosen.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					headers = new List<HeaderInfo>();
					listObjs = new List<TabInfo>();

					List<RowInfo> possibleJuiceRows = new List<RowInfo>();

					foreach (LemonadeStand.LSDrinkInfo lsDrinkInfo in (parameters.Target as LemonadeStand).GetStockedDrinkInfos())
					{
						List<ColumnInfo> columns = new List<ColumnInfo>();

						columns.Add(new TextColumn(lsDrinkInfo.mName));

						RowInfo row = new RowInfo(lsDrinkInfo, columns);
						possibleJuiceRows.Add(row);
					}

					string headerID = LemonadeStand.sLocalizationKey + ":ChooseADrink";

					headers.Add(new HeaderInfo(headerID, "Ui/Tooltip/ObjectPicker:Name", 256));
					listObjs.Add(new TabInfo("Flavor rows", "Flavor rows", possibleJuiceRows));
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToSlot(Target, kStandAtFrontCounterForPurchaseSlot))
				{
					return false;
				}

				if (!Target.CheckTenderAndWait(Actor))
				{
					// The Tend went away while we were waiting to enter the stand
					return false;
				}

				// Determine which drink info purchase from the stand...
				if (Autonomous)
				{
					List<LSDrinkInfo> availableLSDrinkInfos = Target.GetStockedDrinkInfos();

					int numAvailableLSDrinkInfos = availableLSDrinkInfos.Count;

					// Stock can change between Test and Run, so an empty list ends the purchase
					// here before anything is charged.
					if (numAvailableLSDrinkInfos <= 0)
					{
						return false;
					}

					// GetInt(n - 1) draws from 0 to n - 1, so every stocked drink can be picked.
					// The list is built from this stand's current stock.
					Target.mCurrentDrinkInfo = availableLSDrinkInfos[RandomUtil.GetInt(numAvailableLSDrinkInfos - 1)];
				}
				else
				{
					// The user's choice is the LSDrinkInfo stored in the picker row.
					Target.mCurrentDrinkInfo = GetSelectedObject() as LSDrinkInfo;
				}

				bool         foundEnough  = false;
				Ingredient   foundIngredient = null;

				// Consumes exactly one matching ingredient. If none is left, Run returns before
				// any money moves or any animation starts.
				foreach (Ingredient item in Target.Inventory.FindAll<Ingredient>(true))
				{
					if (item.Data.Key == Target.mCurrentDrinkInfo.mRequiredIngredient)
					{
						foundIngredient = item;

						Target.Inventory.RemoveByForce(item);

						foundEnough = true;
						break;
					}
				}

				if (!foundEnough)
				{
					return false;
				}

				int drinkPrice = LemonadeStand.kDrinkPrice;

				// A quality of -1 keeps the base price. Otherwise the multiplier is read at
				// quality minus one.
				if ((foundIngredient != null) && ((int)foundIngredient.GetQuality() != -1))
				{
					drinkPrice = (int)(drinkPrice * LemonadeStand.kDrinkQualityMultipler[(int)foundIngredient.GetQuality() - 1]);
				}

				Sim tender = SimDescription.GetCreatedSim(Target.mTendingSimId);

				// Payment follows the same household rule as advice.
				if (tender.Household != Actor.Household)
				{
					if (Actor.Household != null)
					{
						Actor.Household.ModifyFamilyFunds(-drinkPrice);
					}

					if (tender.Household != null)
					{
						tender.Household.ModifyFamilyFunds(drinkPrice);
					}
				}

				// Go through the motions of actually making the juice
				StandardEntry();
				BeginCommodityUpdates();

				// Leftover exit reasons and Cancelled are cleared so the loop below starts fresh.
				Actor.ClearExitReasons();
				Cancelled = false;

				Target.mJuiceMade = false;
				Target.mPurchaseCancelled = false;
				// Raising mStartMakingJuice makes the tender's TendLoopDelegate add Finished, so
				// Tend pushes Sell.
				Target.mStartMakingJuice = true;

				EnterStateMachine(kStateMachineName, "ShopStart", "y", kSMObjectName);

				ObjectGuid juiceCupGuid = ObjectGuid.InvalidObjectGuid;
				// The cup is created out of world and hidden. mLS and mLSDrinkInfo let
				// FinishedEatingCallback find this stand and the drink type later.
				juiceCupGuid = GlobalFunctions.CreateProp("accessoryJuiceCup", ProductVersion.Base, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				if (juiceCupGuid != ObjectGuid.InvalidObjectGuid)
				{
					JuiceCup juiceCup = (JuiceCup)GameObject.GetObject(juiceCupGuid);

					if (juiceCup != null)
					{
						juiceCup.ActorsUsingMe.Clear();

						juiceCup.mLSDrinkInfo = Target.mCurrentDrinkInfo;
						juiceCup.mLS = Target;

						juiceCup.SetGeometryState("cupIce");

						juiceCup.ActorsUsingMe.Add(Actor);

						Target.mJuiceCup = juiceCup;

						Target.mJuiceCup.SetOpacity(0f, 0.0f);
					}
				}

				// Cancelled is copied into the shared field at each stage so Sell, polling on the
				// tender, sees the latest state.
				Target.mPurchaseCancelled = Cancelled;

				if (!Cancelled)
				{
					// The cup becomes visible when the animation places it in the customer's hand.
					AddOneShotScriptEventHandler(kPutCupInHand, OnAnimationEvent);

					mCurrentStateMachine.RequestState("y", "shopLoop");
					// The loop runs until Sell sets mJuiceMade, giving Finished, or until the
					// tender leaves or the customer hits motive failure.
					DoLoop(ExitReason.Default, PurchaseLoopDelegate, mCurrentStateMachine);
				}

				Target.mPurchaseCancelled = Cancelled;

				if (!Cancelled && ((Actor.ExitReason & ExitReason.Finished) == ExitReason.Finished))
				{
					Actor.ClearExitReasons();

					// The cup must be bound as the prop actor before the Purchase state plays the
					// hand-over.
					mCurrentStateMachine.SetPropActor("juiceCup", Target.mJuiceCup.ObjectId); 
					mCurrentStateMachine.RequestState("y", "Purchase");

					// If the purchase was cancelled during the hand-over, the cup is destroyed and
					// the pour stopped.
					if (Cancelled)
					{
						if (Target.mJuiceCup != null)
						{
							Target.mJuiceCup.Destroy();
						}

						Target.StopPourVFX();
					}
				}

				EndCommodityUpdates(true);
				StandardExit();

				Target.mPurchaseCancelled = Cancelled;

				// The cup moves into the customer's carry, and EatHeldFood is queued right after,
				// so the sim drinks at once. Finishing the drink triggers FinishedEatingCallback.
				if (!Cancelled)
				{
					if (Target.mJuiceCup != null)
					{
						Target.mJuiceCup.ActorsUsingMe.Clear();
						CarrySystem.VerifyAnimationParent(Target.mJuiceCup, Actor);

						// This is to move the cup from the Sim's ActionObjects to its Inventory
						CarrySystem.EnterWhileHolding(Actor, Target.mJuiceCup);
					}

					InteractionInstance drink = EatHeldFood.Singleton.CreateInstance(Target.mJuiceCup, Actor, Actor.InheritedPriority(), false, true);

					Actor.InteractionQueue.PushAsContinuation(drink, false);
				}

				// Reset the war booleans...
				Target.mJuiceMade = false;
				Target.mStartMakingJuice = false;

				return true;
			}

			/// <summary>
			/// Same checks as the advice delegate, except that Finished comes from mJuiceMade.
			/// </summary>
			private void PurchaseLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (Target.mTendingSimId == 0)
				{
					Actor.AddExitReason(ExitReason.StandardEjection);
				}

				if (Target.CheckForMotiveFailure(Actor))
				{
					Actor.AddExitReason(ExitReason.MotiveFailure);
				}

				if (Target.mJuiceMade)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				Target.PlayThoughtBalloon(Actor);
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (smc != null)
				{
					switch (evt.EventId)
					{
						case kPutCupInHand:
							if (Target.mJuiceCup != null)
							{
								Target.mJuiceCup.SetOpacity(1f, 0.0f);
							}

							break;
					}
				}
			}
		}

		/// <summary>
		/// Tender side of an advice session, reached only as a continuation that Tend pushes when
		/// mStartHelp is set.
		/// </summary>
		private sealed class GiveAdvice : Interaction<Sim, LemonadeStand>
		{
			public class Definition : InteractionDefinition<Sim, LemonadeStand, GiveAdvice>
			{
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Tend");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToSlot(Target, kStandAtTendSlot))
				{
					return false;
				}

				// Reset so the customer's loop can't finish on a stale value from an earlier
				// session.
				Target.mGaveHelp = false;

				StandardEntry();
				BeginCommodityUpdates();

				// Waits for the customer to enter its advice round, and gives up if no customer is
				// being helped.
				while (!Target.mGettingHelp)
				{
					if (Target.mBeingHelpedSimId == 0)
					{
						return false;
					}

					Simulator.Sleep(1);
				}

				EnterStateMachine(kStateMachineName, "TendStart", "x", kSMObjectName);

				// Cleared so the Tend pushed at the end doesn't immediately finish again.
				Target.mStartHelp = false;

				// Uses the same mHelpType the customer set, so both animations match.
				mCurrentStateMachine.SetParameter("Advice", Target.mHelpType);

				AnimateSim("GiveAdvice");

				DoLoop(ExitReason.Default, AdviceLoopDelegate, mCurrentStateMachine);

				AnimateSim("TendExit");

				EndCommodityUpdates(true);
				StandardExit();

				// The tender id is cleared before mGaveHelp is set, then the Tend continuation
				// sets it again once the tender is back at the slot.
				Target.mTendingSimId = 0;
				Target.mGaveHelp = true;

				//Bring our tender back..
				Actor.InteractionQueue.PushAsContinuation(LemonadeStand.Tend.Singleton, Target, false);

				return true;
			}

			/// <summary>
			/// Ends when the customer leaves its round or when the loop lifetime exceeds
			/// kAdviceDuration.
			/// </summary>
			private void AdviceLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (!Target.mGettingHelp || (loopData.mLifeTime > kAdviceDuration))
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				Target.PlayThoughtBalloon(Actor);
			}
		}

		/// <summary>
		/// Tender side of a purchase, reached only as a continuation that Tend pushes when
		/// mStartMakingJuice is set.
		/// </summary>
		private sealed class Sell : Interaction<Sim, LemonadeStand>
		{
			[DoesntRequireTuning]
			public class Definition : InteractionDefinition<Sim, LemonadeStand, Sell>
			{
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Tend");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Clearing the tender id on a routing failure makes the waiting customer's loop
				// add StandardEjection.
				if (!Actor.RouteToSlot(Target, kStandPreppingSlot))
				{
					Target.mTendingSimId = 0;
					return false;
				}

				if (Target.mCurrentDrinkInfo != null)
				{
					// The fruit prop is built from the drink's model name and falls back to the
					// base Lemon model when that creation fails.
					FoodProp fruit = FoodProp.Create(Target.mCurrentDrinkInfo.mModelName);
					if (fruit == null)
					{
						fruit = FoodProp.Create("Lemon", ProductVersion.Base);
					}

					if (fruit != null)
					{
						fruit.ActorsUsingMe.Add(Actor);
						Target.mFruit = fruit;
					}
				}

				StandardEntry();
				BeginCommodityUpdates();

				EnterStateMachine(kStateMachineName, "TendStart", "x", kSMObjectName);

				// The cup is bound as a prop and hidden until the kTurnOnCup event shows it.
				if (Target.mJuiceCup != null)
				{
					mCurrentStateMachine.SetPropActor("juiceCup", Target.mJuiceCup.ObjectId);
					Target.mJuiceCup.SetOpacity(0f, 0.0f);
				}

				if (Target.mFruit != null)
				{
					mCurrentStateMachine.SetActor("lemon", Target.mFruit);
				}

				AddOneShotScriptEventHandler(kCloseLidEventId, OnAnimationEvent); 
				AddOneShotScriptEventHandler(kAddPourVfxId, OnAnimationEvent); 
				AddOneShotScriptEventHandler(kTurnOnCup, OnAnimationEvent); 
				AddOneShotScriptEventHandler(kSetDownCup, OnAnimationEvent); 

				// Cleared before animating so the Tend pushed at the end doesn't immediately
				// finish.
				Target.mStartMakingJuice = false;

				// Blocks until the Sell animation ends. The lid, pour, cup-on and set-down events
				// fire during it.
				AnimateSim("Sell");

				if (Target.mFruit != null)
				{
					Target.mFruit.Destroy();
				}

				// A cancelled purchase destroys the cup. Otherwise the cup switches to its filled
				// geometry and takes the drink's material.
				if (Target.mPurchaseCancelled)
				{
					if (Target.mJuiceCup != null)
					{
						Target.mJuiceCup.Destroy();
					}

					Target.StopPourVFX();
				}
				else if (Target.mJuiceCup != null)
				{
					Target.mJuiceCup.SetGeometryState("cupIceJuice");
					Target.mJuiceCup.SetMaterial(Target.mCurrentDrinkInfo.mMaterialName);
				}

				// The lid reopens and the pour effect stops on both paths.
				Target.SetGeometryState("noPlug");
				Target.StopPourVFX();

				// This flag is what lets the customer's PurchaseLoopDelegate finish with Finished.
				Target.mJuiceMade = true;

				AnimateSim("TendExit");

				EndCommodityUpdates(true);

				StandardExit();

				// The id is cleared, then Tend is pushed to resume tending, and Tend sets the id
				// again once at the slot.
				Target.mTendingSimId = 0;

				//Bring our tender back..
				Actor.InteractionQueue.PushAsContinuation(LemonadeStand.Tend.Singleton, Target, false);

				return true;
			}

			/// <summary>
			/// The pour effect name comes from the material. For example, Lemonade gives
			/// "store_LemonadePour". The set-down event re-parents the cup to the stand's
			/// waterswirl slot.
			/// </summary>
			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (smc != null)
				{
					switch (evt.EventId)
					{
						case kCloseLidEventId:
							Target.SetGeometryState("Plug");
							break;
						case kAddPourVfxId:
							Target.StartPourVFX("store_" + Target.mCurrentDrinkInfo.mMaterialName + "Pour");
							break;
						case kTurnOnCup:
							if (Target.mJuiceCup != null)
							{
								Target.mJuiceCup.SetOpacity(1.0f, 0.0f);
							}

							break;
						case kSetDownCup:
							if (Target.mJuiceCup != null)
							{
								Target.mJuiceCup.UnParent();
								Target.mJuiceCup.ParentToSlot(Target, kLemonadeWaterswirlSlot);
							}

							break;
					}
				}
			}
		}

		private sealed class Tend : Interaction<Sim, LemonadeStand>
		{
			[Tunable]
			[TunableComment("Autonomous Tend Loop Time (sim minutes)")]
			public static float kAutonomousTendTime = 60.0f;

			public class Definition : InteractionDefinition<Sim, LemonadeStand, Tend>
			{
				/// <summary>
				/// Only children can tend. Autonomous adults are rejected silently, user-directed
				/// adults get a tooltip, and a stand that already has a tender is greyed out.
				/// </summary>
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous &&
						(a.SimDescription.Child == false))
					{
						return false;
					}

					if (target.mTendingSimId != 0)
					{
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Store/Objects/FruitVeggieStand:CantTend"));
						return false;
					}

					if (!a.SimDescription.Child)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LemonadeStand.LocalizeString("OnlyChildrenCanTend"));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Tend");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				SetPriority(InteractionPriorityLevel.UserDirected);

				InteractionDefinition pushNextInteraction = null;

				if (!Actor.RouteToSlot(Target, kStandAtTendSlot))
				{
					return false;
				}

				Actor.ClearExitReasons();
				// The id is set only after routing succeeds, so customers see a tender only once
				// one is at the stand.
				Target.mTendingSimId = Actor.SimDescription.SimDescriptionId;

				StandardEntry();
				BeginCommodityUpdates();

				EnterStateMachine(kStateMachineName, "TendStart", "x", kSMObjectName);

				AnimateSim("TendLoop");

				// The loop runs until a customer flag adds Finished, or until motive failure or a
				// carpool or school trip adds another reason.
				DoLoop(ExitReason.Default, TendLoopDelegate, mCurrentStateMachine);

				if ((Actor.ExitReason & ExitReason.Finished) == ExitReason.Finished)
				{
					// mStartMakingJuice is checked before mStartHelp, so if both are set, Sell is
					// pushed.
					if (Target.mStartMakingJuice)
					{
						pushNextInteraction = Sell.Singleton;
					}
					else if (Target.mStartHelp)
					{
						pushNextInteraction = GiveAdvice.Singleton;
					}
				}

				AnimateSim("TendExit");

				EndCommodityUpdates(true);
				StandardExit();

				Actor.ClearExitReasons();

				// On a hand-off the tender id stays set so the customer still sees a tender.
				// Otherwise the stand is released.
				if (pushNextInteraction != null)
				{
					Actor.InteractionQueue.PushAsContinuation(pushNextInteraction, Target, true);
				}
				else
				{
					Target.mTendingSimId = 0;
				}

				return true;
			}

			/// <summary>
			/// Motive failure, carpool and school add reasons other than Finished, so Run ends
			/// tending without a hand-off.
			/// </summary>
			private void TendLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (Target.mStartMakingJuice)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				if (Target.mStartHelp)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				if (Target.CheckForMotiveFailure(Actor))
				{
					Actor.AddExitReason(ExitReason.UserCanceled);
				}

				if (Actor.InteractionQueue.HasInteractionOfType(typeof(Sims3.Gameplay.Objects.Vehicles.CarpoolManager.GetInCarpool)) ||
					Actor.InteractionQueue.HasInteractionOfType(typeof(GoToSchoolInRabbitHole)))
				{
					Actor.AddExitReason(ExitReason.OverBudget | ExitReason.MoodFailure);
				}

				Actor.Motives.SetValue(CommodityKind.BladderControl, 0.0f);	// We're tending - fake our motives
			}
		}

		private sealed class Browse : Interaction<Sim, LemonadeStand>
		{
			[Tunable]
			[TunableComment("Browse Loop Time (sim minutes)")]
			public static float kBrowseTime = 10.0f;

			public class Definition : InteractionDefinition<Sim, LemonadeStand, Browse>
			{
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Browsing is offered only while a tender is present.
					if (target.mTendingSimId == 0)
					{
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Browse");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToSlot(Target, kStandAtCustomerSlot))
				{
					return false;
				}

				StandardEntry();
				BeginCommodityUpdates();

				EnterStateMachine(kStateMachineName, "ShopStart", "y", kSMObjectName);

				mCurrentStateMachine.RequestState("y", "shopLoop");
				// The loop runs until the loop lifetime exceeds kBrowseTime.
				DoLoop(ExitReason.Default, ShopLoopDelegate, mCurrentStateMachine);

				mCurrentStateMachine.RequestState("y", "ShopExit");

				EndCommodityUpdates(true);
				StandardExit();

				return false;
			}

			private void ShopLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime > LemonadeStand.Browse.kBrowseTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}
			}
		}

		private sealed class Stock : Interaction<Sim, LemonadeStand>
		{
			public class Definition : InteractionDefinition<Sim, LemonadeStand, Stock>
			{
				/// <summary>
				/// Greyed out with a tooltip when the actor carries no ingredients. It is hidden
				/// when the actor carries ingredients but none of them match any drink.
				/// </summary>
				protected override bool Test(Sim a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					List<Ingredient> actorIngredients = a.Inventory.FindAll<Ingredient>(true);
					if ((actorIngredients == null) || (actorIngredients.Count <= 0))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LemonadeStand.LocalizeString("CantStockEmpty"));
						return false;
					}
					else
					{
						List<Ingredient> ingredientsAvail = a.Inventory.FindAll<Ingredient>(true);

						foreach (Ingredient item in ingredientsAvail)
						{
							foreach (LSDrinkInfo lsDrinkInfo in LSDrinkInfos)
							{
								if (item.Data.Key == lsDrinkInfo.mRequiredIngredient)
								{
									return true;
								}
							}
						}
					}

					return false;
				}

				protected override string GetInteractionName(Sim actor, LemonadeStand target, InteractionObjectPair iop)
				{
					return LemonadeStand.LocalizeString("Stock");
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				if (!Actor.RouteToSlot(Target, kStandAtTendSlot))
				{
					return false;
				}

				StandardEntry();
				BeginCommodityUpdates();

				EnterStateMachine(kStateMachineName, "TendStart", "x", kSMObjectName);

				AnimateSim("Stock");

				AnimateSim("TendExit");

				EndCommodityUpdates(true);
				StandardExit();

				// After the animation, every carried ingredient matching a drink is added to the
				// stand and then removed from the actor. The break stops at the first matching
				// drink for each item.
				List<Ingredient> actorIngredients = Actor.Inventory.FindAll<Ingredient>(true);
				foreach (Ingredient item in actorIngredients)
				{
					foreach (LSDrinkInfo lsDrinkInfo in LSDrinkInfos)
					{
						if (item.Data.Key == lsDrinkInfo.mRequiredIngredient)
						{
							// Move to stand inventory
							Target.Inventory.TryToAdd(item);

							// Remove from actor inventory
							Actor.Inventory.TryToRemove(item);
							break;
						}
					}
				}

				// A child who stocks goes straight on to tending this stand.
				if (Actor.SimDescription.Child)
				{
					Actor.InteractionQueue.PushAsContinuation(LemonadeStand.Tend.Singleton, Target, false);
				}

				return false;
			}
		}

        public class DEBUG_StockLemonadeStand : ImmediateInteraction<IActor, LemonadeStand>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<IActor, LemonadeStand, DEBUG_StockLemonadeStand>
            {
                protected override string GetInteractionName(IActor a, LemonadeStand target, InteractionObjectPair interaction)
                {
                    return "Stock Lemonade Stand";
                }

                protected override bool Test(IActor a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Inventory == null)
                    {
                        return false;
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Adds one ingredient for each non-abstract ingredient data whose key matches a
            /// drink's required ingredient.
            /// </summary>
            protected override bool Run()
            {
                // If we're not on a lot then this interaction shouldn't have been generated...
                if (Target.LotCurrent == null)
                {
                    Actor.AddExitReason(ExitReason.NoProgress);
                    return false;
                }

                foreach (IngredientData ingredientData in IngredientData.IngredientDataList)
                {
                    if (ingredientData.IsAbstract == false)
                    {
                        foreach (LSDrinkInfo lsDrinkInfo in LSDrinkInfos)
                        {
                            if (ingredientData.Key == lsDrinkInfo.mRequiredIngredient)
                            {
                                Target.Inventory.TryToAdd(Ingredient.Create(ingredientData));
                                break;
                            }
                        }
                    }
                }

                return true;
            }
        }

        public class DEBUG_StockSim : ImmediateInteraction<IActor, LemonadeStand>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<IActor, LemonadeStand, DEBUG_StockSim>
            {
                protected override string GetInteractionName(IActor a, LemonadeStand target, InteractionObjectPair interaction)
                {
                    return "Stock Sim";
                }

                protected override bool Test(IActor a, LemonadeStand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.HasInventory;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Same selection as the stand cheat, but the ingredients go into the actor's
            /// inventory.
            /// </summary>
            protected override bool Run()
            {
                // If we're not on a lot then this interaction shouldn't have been generated...
                if (Target.LotCurrent == null)
                {
                    Actor.AddExitReason(ExitReason.NoProgress);
                    return false;
                }

                Inventory actorInventory = Actor.Inventory;

                foreach (IngredientData ingredientData in IngredientData.IngredientDataList)
                {
                    if (ingredientData.IsAbstract == false)
                    {
                        foreach (LSDrinkInfo lsDrinkInfo in LSDrinkInfos)
                        {
                            if (ingredientData.Key == lsDrinkInfo.mRequiredIngredient)
                            {
                                actorInventory.TryToAdd(Ingredient.Create(ingredientData));
                                break;
                            }
                        }
                    }
                }

                return true;
            }
        }
		#endregion

		#region JuiceCup
		/// <summary>
		/// Cup handed to a customer. The edible and glass interfaces let EatHeldFood drink it, and
		/// it is destroyed instead of being put down.
		/// </summary>
		public class JuiceCup : GameObject, IGlass, IEdible, ICantUseAnimatedSittingSocialsWhenUsing, ICarryable, Sims3.Gameplay.ActorSystems.ICarryDestroyOnPutDown
		{
			public int						FoodUnits;
			public LSDrinkInfo				mLSDrinkInfo;
			public LemonadeStand			mLS;
			public Recipe					mRecipe;

			public JuiceCup()
			{
			}

			public override void OnCreation()
			{
				base.OnCreation();

				// mRecipe stays null when no "Juice" recipe is registered.
				Recipe.NameToRecipeHash.TryGetValue("Juice", out this.mRecipe);

				// Starts with the hot beverage machine's unit count. DecrementFoodUnits lowers it,
				// and IsEmpty is true at zero or below.
				this.FoodUnits = HotBeverageMachine.HotBeverageFoodUnits;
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
			/// Stand references are cleared and the cup is destroyed, so a reset cup never
			/// survives.
			/// </summary>
			protected override void DoReset(ResetInformation resetInformation)
			{
				mLS = null;
				mLSDrinkInfo = null;

				base.DoReset(resetInformation);

				Destroy();
			}

			/// <summary>
			/// Shows the drink's localized name, or an empty string when no drink info is attached.
			/// </summary>
			public override string GetLocalizedName()
			{
				return this.FoodName;
			}

			/// <summary>
			/// Queues the same EatHeldFood continuation that Purchase.Run queues after a sale.
			/// </summary>
			public bool PushDrinkAsContinuation(Sim Actor)
			{
				InteractionInstance instance = EatHeldFood.Singleton.CreateInstance(this, Actor, Actor.InheritedPriority(), false, true);
				return Actor.InteractionQueue.PushAsContinuation(instance, false);
			}

			public float CarryRouteToObjectRadius
			{
				get
				{
					return 1f;
				}
			}

			public virtual string CarryModelName
			{
				get
				{
					return "glassBar";
				}
			}

			public virtual string FoodName
			{
				get
				{
					if (mLSDrinkInfo != null)
					{
						return mLSDrinkInfo.mName;
					}
					else
					{
						return "";
					}
				}
			}

			public Recipe Recipe
			{
				get
				{
					return this.mRecipe;
				}
			}

			public bool IsEmpty
			{
				get
				{
					return this.FoodUnits <= 0;
				}
			}

			public bool IsDrinkable
			{
				get
				{
					return true;
				}
			}

			public bool Spoiled
			{
				get
				{
					return false;
				}
			}

			public bool CountsAsFood
			{
				get
				{
					return true;
				}
			}

			public bool CanPutDownToEat
			{
				get
				{
					return false;
				}
			}

			public bool CanBeCleanedUp
			{
				get
				{
					return false;
				}
			}

			public string UtensilName
			{
				get
				{
					return "no utensil";
				}
			}

			public UtensilType UtensilType
			{
				get
				{
					return UtensilType.None;
				}
			}

			public virtual string EatLoopStateName
			{
				get
				{
					return "Loop Drink Glass";
				}
			}

			public GameObject ThingToEat
			{
				get
				{
					return this;
				}
			}

			public bool ShouldBeThrownAway()
			{
				return true;
			}

			public void ThrowAwayImmediately()
			{
				this.Destroy();
			}

			public void DecrementFoodUnits()
			{
				this.FoodUnits--;
			}

			public InteractionDefinition CleanUpInteraction
			{
				get
				{
					return null;
				}
			}

			public int FoodUnitsTotal()
			{
				return HotBeverageMachine.HotBeverageFoodUnits;
			}

			public bool GetAddedHerb(ref Herb.HerbData herbData)
			{
				return false;
			}

			public void BeforeEatingCallback(Sim actor)
			{
			}

			/// <summary>
			/// Runs once per finished drink. It always adds kRefreshingDrink, then applies the
			/// window count and the drink-type effects.
			/// </summary>
			public void FinishedEatingCallback(Sim actor)
			{
				if (actor == null)
				{
					return;
				}

				actor.BuffManager.AddElement(LemonadeStand.kRefreshingDrink, Origin.None);

				// Drinks are counted only when the cup knows its stand, and windows are tracked
				// per stand.
				if (mLS != null)
				{
					LemonadeStand.JuicedUpSimInfo juicedUpSimInfo = null;

					foreach (LemonadeStand.JuicedUpSimInfo checkSimInfo in mLS.mJuicedUpSimsInfo)
					{
						if (checkSimInfo.mSimId == actor.SimDescription.SimDescriptionId)
						{
							juicedUpSimInfo = checkSimInfo;
							break;
						}
					}

					// A sim's first drink here opens a window that starts now.
					if (juicedUpSimInfo == null)
					{
						long currentTime = SimClock.CurrentTicks;
						juicedUpSimInfo = new LemonadeStand.JuicedUpSimInfo(actor.SimDescription.SimDescriptionId, currentTime, 0);
						mLS.mJuicedUpSimsInfo.Add(juicedUpSimInfo);
					}

					if (juicedUpSimInfo != null)
					{
						// If the window is older than 24 hours, the entry is removed and this
						// drink isn't counted, so the next drink opens a new window. Otherwise,
						// once the count reaches the tunable, the buff is granted, the count
						// returns to 0 and the window restarts now.
						long elapsedTicks = (SimClock.CurrentTicks - juicedUpSimInfo.mStartTicks);

						float totalHours = SimClock.ConvertFromTicks(elapsedTicks, TimeUnit.Hours);

						// if it's been more than 24 hours, clr counter and sim ID ready for a new sim and start again...
						if (totalHours > 24)
						{
							juicedUpSimInfo.mUseCounter = 0;
							juicedUpSimInfo.mSimId = 0;

							mLS.mJuicedUpSimsInfo.Remove(juicedUpSimInfo);
						}
						else
						{
							if (++juicedUpSimInfo.mUseCounter >= kPurchasesIn24HoursForJuicedUp)
							{
								actor.BuffManager.AddElement(LemonadeStand.kJuicedUp, Origin.None);

								juicedUpSimInfo.mUseCounter = 0;
								juicedUpSimInfo.mStartTicks = SimClock.CurrentTicks;
							}
						}
					}
				}

				if (mLSDrinkInfo != null)
				{
					// LifeFruitJuice extends the aging state and tells the HUD the age changed.
					// PlasmaJuice gives non-vampires a buff with Origin.FromVampireFaint.
					switch (mLSDrinkInfo.mType)
					{
                        case LemonadeStand.LSDrinkType.LifeFruitJuice:
                            AgingState agingState = actor.SimDescription.AgingState;
                            if (agingState != null)
                            {
                                agingState.ExtendAgingState(LemonadeStand.kLifeFruitAgeExtension);
                                ((Sims3.Gameplay.UI.Responder.Instance.HudModel) as Sims3.Gameplay.UI.HudModel).OnSimAgeChanged(actor.ObjectId);
                            }
                            break;
						case LemonadeStand.LSDrinkType.PlasmaJuice:
							if (!actor.OccultManager.HasOccultType(OccultTypes.Vampire))
							{
								actor.BuffManager.AddElement(unchecked((BuffNames)(-5175480303478028160L)), Origin.FromVampireFaint);
							}

							break;
					}
				}

				actor.BuffManager.RemoveElement((BuffNames)2843179044158779552L);
				actor.BuffManager.RemoveElement((BuffNames)2843179044158779632L);
				actor.BuffManager.RemoveElement(unchecked((BuffNames)(-5175480303478028112L)));

				// Zeroes bladder control after drinking, as TendLoopDelegate does each tick.
				actor.Motives.SetValue(CommodityKind.BladderControl, 0.0f);
			}

			/// <summary>
			/// True only for PlasmaJuice cups.
			/// </summary>
			public virtual bool IsVampireFood
			{
				get
				{
					if ((mLSDrinkInfo != null) && (mLSDrinkInfo.mType == LemonadeStand.LSDrinkType.PlasmaJuice))
					{
						return true;
					}

					return false;
				}
			}

			public bool IsMermaidFood
			{
				get
				{
					return false;
				}
			}
			
            #region IRecyclable

            public bool IsRecycleable
			{
				get
				{
					return false;
				}
			}
			#endregion

			#region IPoolBarDrink

			public bool IsPoolbarDrink
			{
				get
				{
					return false;
				}
				set
				{
				}
			}
			#endregion

			/// <summary>
			/// The glass isn't kept: putting it away destroys it.
			/// </summary>
			public void PutGlassAway()
			{
				Destroy();
			}

			#region DrinkGlass

			/// <summary>
			/// An Eat definition whose Test only forwards to the base Test.
			/// </summary>
			public class DrinkGlass : Eat.Definition
			{
				public static readonly DrinkGlass Singleton = new DrinkGlass();

				protected override bool Test(Sim a, IEdible target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test (a, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
			#endregion
		}
		#endregion
	}

}
