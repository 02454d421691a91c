/*
 * Runs a placeable plant that goes hungry on a timer, lures one sim at a time with a cake, and
 * then either kills that sim or spits it out; after a kill, a timed milk window lets a sim drink
 * milk that passes zero as the drinker's age. SetHungerAlarms schedules a lure alarm and a
 * starvation alarm. OnLureAlarm raises the lure and starts a reaction broadcaster, whose callback
 * queues EatCake on the first sim to react. EatCake decides between eating and spitting from
 * EvaluateExceptionCases, the trait lists and a random roll; a kill restarts the hunger alarms and
 * opens the milk window that Milk, Scold and Praise depend on. An unfed plant gets a last day from
 * its first starvation alarm and dies on the second, which leaves only CleanUp. The flags mAlive,
 * mHasEaten and mLureShowing gate the interaction tests, and AcquireCowStateMachine copies them
 * into the animation state machine.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// The three alarm handles use kInvalidHandle to mean nothing is pending. The milk handle also
	/// acts as an availability flag, because the tests for Milk, Scold and Praise read it directly.
	/// </summary>
	[RuntimeExport]
	public class CowPlant : GameObject, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Delay of the lure alarm that SetHungerAlarms sets. For example, with 2 here and 5 for
		/// starvation, a plant fed on day 0 shows its lure on day 2, gets its last day on day 5,
		/// and dies on day 6 unless something calls SetHungerAlarms first.
		/// </summary>
		[TunableComment("Positive float.  The number of sim days it takes for a Cow Plant to get hungry again after being fed.")]
		[Tunable]
		private static float kNumberOfDaysUntilHungry = 2f;

		/// <summary>
		/// Tuning for the broadcaster built in OnLureAlarm; sims that trigger it reach
		/// EnterLureCallback.
		/// </summary>
		[TunableComment("Reaction broadcast tuning for the lure broadcaster.")]
		[Tunable]
		public static readonly ReactionBroadcasterParams kLureBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// A sim with any trait from this list or from kEatCakeEasilyAttracted2, or a paparazzi
		/// sim, adds kEatSimBonusChance to the eat roll in EatCake.Run.
		/// </summary>
		[TunableComment("Strings.  Basegame trait names.  List of trait names that will make the sim more attracted to the Eat Cake interaction")]
		[Tunable]
		private static TraitNames[] kEatCakeEasilyAttracted1 = new TraitNames[]
		{
			unchecked((TraitNames)(-5175480303478030000L)),
			unchecked((TraitNames)(-5175480303478029888L)),
			unchecked((TraitNames)(-5175480303478029856L)),
			unchecked((TraitNames)(-5175480303478029824L)),
			unchecked((TraitNames)(-5175480303478029792L)),
			unchecked((TraitNames)(-5175480303478029728L)),
			unchecked((TraitNames)(-5175480303478029680L)),
			unchecked((TraitNames)(-5175480303478029648L)),
			unchecked((TraitNames)(-8359806690697384080L))
		};

		/// <summary>
		/// Checked together with the first list through an OR, so matching both lists still adds
		/// the bonus only once.
		/// </summary>
		[TunableComment("Strings.  Basegame trait names.  Same as previous list, since xml limitations for installation doesnt allow more than 25 characters, list was broken in 2")]
		[Tunable]
		private static TraitNames[] kEatCakeEasilyAttracted2 = new TraitNames[]
		{
			unchecked((TraitNames)(-5175480303478029344L)),
			unchecked((TraitNames)(-5175480303478029328L)),
			unchecked((TraitNames)(-5175480303478029296L)),
			unchecked((TraitNames)(-5175480303478029200L)),
			(TraitNames)344525470744996608L,
			unchecked((TraitNames)(-5175480303478028976L)),
			unchecked((TraitNames)(-5175480303478028688L))
		};

		/// <summary>
		/// Any match subtracts kEatSimBonusChance. A sim that also matches an easily-attracted list
		/// ends up back at the base chance, since the bonus and the penalty cancel.
		/// </summary>
		[TunableComment("Strings.  Basegame trait names.  List of trait names that will be less likelty to be attracted to the Eat Cake interaction")]
		[Tunable]
		private static TraitNames[] kEatCakeLessAttracted = new TraitNames[]
		{
			unchecked((TraitNames)(-5175480303478029776L)),
			(TraitNames)344525470744996528L,
			unchecked((TraitNames)(-199002607794864640L)),
			unchecked((TraitNames)(-5175480303478029552L)),
			unchecked((TraitNames)(-5175480303478029472L)),
			unchecked((TraitNames)(-5175480303478029424L)),
			unchecked((TraitNames)(-5175480303454379216L)),
			(TraitNames)344525470744996544L
		};

		/// <summary>
		/// These checks run in EvaluateExceptionCases before any bonus is applied. A sim matching
		/// this list is therefore spat out even if it also appears in an attracted list, except on
		/// the plant's last day, when the trait check is never reached. The order of the entries
		/// decides which trait's name HasBeenSaved uses for the notification.
		/// </summary>
		[TunableComment("Strings.  Basegame trait names.  List of trait names Save the sim from being eaten")]
		[Tunable]
		private static TraitNames[] kEatCakeSavedByTrait = new TraitNames[]
		{
			unchecked((TraitNames)(-5175480303478028832L)),
			(TraitNames)344525470744996528L,
			unchecked((TraitNames)(-5175480303478029888L)),
			unchecked((TraitNames)(-5175480303478029728L)),
			unchecked((TraitNames)(-5175480303478029488L)),
			unchecked((TraitNames)(-5175480303478029136L)),
			(TraitNames)344525470744996512L
		};

		/// <summary>
		/// Actor and parameter names in the "cowplant_store" state machine. The parameters mirror
		/// mHasEaten, mLureShowing and the negation of mAlive.
		/// </summary>
		protected const string kActorName = "cowplant";

		protected const string kFullOfMilk = "fullOfMilk";

		protected const string kCakeOut = "cakeOut";

		protected const string kIsDead = "isDead";

		/// <summary>
		/// Strips "Sims3." from the namespace and turns dots into slashes: "Sims3.Store.Objects"
		/// becomes "Store/Objects/CowPlant", so a lookup for "Play" uses the key
		/// "Store/Objects/CowPlant:Play".
		/// </summary>
		private static readonly string sLocalizationKey = typeof(CowPlant).Namespace.Substring("Sims3.".Length).Replace('.', '/') + "/" + typeof(CowPlant).Name;

		/// <summary>
		/// Set by OnLureAlarm and cleared by Feed, PlayWithCowplant and EatCake. The EatCake test
		/// and the EatCake run both require it.
		/// </summary>
		private bool mLureShowing;

		/// <summary>
		/// True while the plant holds a victim. While it is true, Feed, PlayWithCowplant and
		/// PetPlant are hidden, and Milk, Scold and Praise may run. OnMilkAlarm, Milk, Feed and
		/// PlayWithCowplant clear it.
		/// </summary>
		private bool mHasEaten;

		/// <summary>
		/// Set by the first starvation firing or by charring. While it is true, EatCake eats any
		/// eligible sim without rolling, and the next starvation firing kills the plant. Only
		/// SetHungerAlarms clears it.
		/// </summary>
		private bool mLastDay;

		public AlarmHandle mLureAlarmHandle = AlarmHandle.kInvalidHandle;

		public AlarmHandle mStarvationAlarmHandle = AlarmHandle.kInvalidHandle;

		public AlarmHandle mMilkAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Created in OnLureAlarm and released only through StopLureBroadcaster.
		/// </summary>
		public ReactionBroadcaster mLureEffectBroadcaster;

		/// <summary>
		/// Once this is non-null, EnterLureCallback ignores further sims. Each interaction sets it
		/// to its actor, and AcquireCowStateMachine clears it, which frees the lure for the next
		/// sim.
		/// </summary>
		public SimDescription mLureTargetSimDesc;

		/// <summary>
		/// Created by AcquireCowStateMachine and disposed of in DoReset.
		/// </summary>
		private StateMachineClient mStateMachine;

		/// <summary>
		/// Cleared on the second starvation firing. Once false, Cost returns 0 and CleanUp is the
		/// only interaction whose test passes.
		/// </summary>
		private bool mAlive = true;

		/// <summary>
		/// Suffix appended to "Saved" to form the notification key. HasBeenSaved sets it; for
		/// example, "Hygiene" gives "SavedHygiene".
		/// </summary>
		private string mEatCakeTNSText = string.Empty;

		/// <summary>
		/// Given to SetPraiseScoldAlarm with hourly set to true, so a spit plant lures again after
		/// this many hours. The starvation alarm keeps running meanwhile.
		/// </summary>
		[TunableComment("Positive float.  The number of sim hours cowplant will take until its hungry after spitting a sim.")]
		[Tunable]
		private static float kNumberOfHoursUntilHungryAfterSpit = 2f;

		/// <summary>
		/// Only the lure alarm is pushed out by this many days; the starvation alarm set by the
		/// kill stays as it was.
		/// </summary>
		[TunableComment("Positive float.  The number of sim Days cowplant will eat after being scold.")]
		[Tunable]
		private static float kNumberOfDaysUntilHungryAfterScold = 3f;

		[TunableComment("Positive float.  The number of sim Days cowplant will eat after being praised.")]
		[Tunable]
		private static float kNumberOfDaysUntilHungryAfterPraise = 1f;

		[TunableComment("Positive float.  The number of sim days it takes for a Cow Plant to starve to death after being fed.")]
		[Tunable]
		private static float kNumberOfDaysUntilStarvation = 5f;

		[TunableComment("Positive float.  The number of sim days the Milk interaction is available for after the Cow Plant eats a sim.")]
		[Tunable]
		private static float kMilkAvailabilityDuration = 2f;

		/// <summary>
		/// Applied with SetValue rather than added, so the spat sim's hygiene becomes exactly this
		/// value whatever it was before.
		/// </summary>
		[Tunable]
		[TunableComment("Float.  Hygiene value after being spit by the cowplant")]
		private static float kHygieneAfterBeingSpit = -100f;

		[TunableComment("Positive float.  Number of Sim minutes that the sim will spend playing with the cowplant")]
		[Tunable]
		private static float kPlayDuration = 10f;

		/// <summary>
		/// Percent chance given to RandomChance. As a worked example, an attracted sim rolls 50 +
		/// 30 = 80, a less-attracted sim rolls 20, and a sim in both kinds of list rolls 50.
		/// </summary>
		[Tunable]
		[TunableComment("Positive float.  Default chance of the cowplant eating a sim")]
		private static float kEatSimProbability = 50f;

		[TunableComment("Positive float.  Bonus chance for trait behaviour")]
		[Tunable]
		private static float kEatSimBonusChance = 30f;

		/// <summary>
		/// Prefixes the name with sLocalizationKey and a colon before lookup.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(CowPlant.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Gendered variant, used for the interaction names and notifications shown for a
		/// particular sim.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, CowPlant.sLocalizationKey + ":" + name, parameters);
		}

		public CowPlant()
		{
		}

		/// <summary>
		/// Starts the hunger cycle as soon as the plant is created.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			this.SetHungerAlarms();
		}

		/// <summary>
		/// Registers every interaction and then builds the state machine. AcquireCowStateMachine
		/// does nothing while the object id is not valid.
		/// </summary>
		public override void OnStartup()
		{
			base.AddInteraction(Feed.Singleton);
			base.AddInteraction(Milk.Singleton);
			base.AddInteraction(CleanUp.Singleton);
			base.AddInteraction(EatCake.Singleton);
			base.AddInteraction(PlayWithCowplant.Singleton);
			base.AddInteraction(Scold.Singleton);
			base.AddInteraction(Praise.Singleton);
			base.AddInteraction(PetPlant.Singleton);
			this.AcquireCowStateMachine();
		}

		/// <summary>
		/// Revives the plant and clears the lure and victim flags. SetHungerAlarms then clears
		/// mLastDay and restarts both hunger alarms from their full durations.
		/// </summary>
		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			base.DoReset(resetInformation);
			// The old machine is disposed of and the field nulled, so AcquireCowStateMachine takes
			// its create branch and enters "EnterPlant" afresh.
			if (this.mStateMachine != null)
			{
				this.mStateMachine.Dispose();
			}
			this.mStateMachine = null;
			this.mLureTargetSimDesc = null;
			this.mAlive = true;
			this.mLureShowing = false;
			this.mHasEaten = false;
			this.AcquireCowStateMachine();
			this.SetHungerAlarms();
		}
		
		/// <summary>
		/// Removes each pending alarm and invalidates its handle, then stops the broadcaster,
		/// before the base disposal.
		/// </summary>
		public override void Dispose()
		{
			if (this.mMilkAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mMilkAlarmHandle);
				this.mMilkAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			if (this.mLureAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mLureAlarmHandle);
				this.mLureAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			if (this.mStarvationAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mStarvationAlarmHandle);
				this.mStarvationAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			this.StopLureBroadcaster();
			this.mLureTargetSimDesc = null;
			base.Dispose();
		}

		/// <summary>
		/// A dead plant is worth nothing.
		/// </summary>
		public override int Cost
		{
			get
			{
				if (!this.mAlive)
				{
					return 0;
				}
				return base.Cost;
			}
		}

		/// <summary>
		/// Setting mLastDay before the call makes OnStarvationAlarm take its death branch at once,
		/// so a charred plant dies immediately and loses its lure and milk alarms.
		/// </summary>
		protected override void OnCharredChanged(bool charred)
		{
			if (charred)
			{
				this.mLastDay = true;
				this.OnStarvationAlarm();
			}
			base.OnCharredChanged(charred);
		}

		/// <summary>
		/// The handle is invalidated first because this alarm has just fired. EatCake's test needs
		/// both mLureShowing and an invalid lure handle.
		/// </summary>
		public void OnLureAlarm()
		{
			this.mLureAlarmHandle = AlarmHandle.kInvalidHandle;
			this.mLureShowing = true;
			this.mStateMachine.SetParameter(CowPlant.kCakeOut, this.mLureShowing);
			this.mStateMachine.RequestState(false, CowPlant.kActorName, "TransToLure", new SimIFace.SACS.DriverRequestFlags[0]);
			// Stopping any existing broadcaster first keeps a single broadcaster when the lure is
			// raised again, such as by the starvation path.
			this.StopLureBroadcaster();
			this.mLureEffectBroadcaster = new ReactionBroadcaster(this, CowPlant.kLureBroadcastParams, new ReactionBroadcaster.BroadcastCallback(EnterLureCallback), null);
		}

		/// <summary>
		/// Works in two stages. The first firing marks the last day, schedules itself again in one
		/// day and raises the lure; the second firing, or any firing while mLastDay is already set,
		/// kills the plant.
		/// </summary>
		public void OnStarvationAlarm()
		{
			this.mStarvationAlarmHandle = AlarmHandle.kInvalidHandle;
			if (!this.mLastDay)
			{
				this.mLastDay = true;
				base.AddOrResetAlarm(ref this.mStarvationAlarmHandle, 1f, TimeUnit.Days, new AlarmTimerCallback(this.OnStarvationAlarm), "CowPlant - Starve", AlarmType.AlwaysPersisted);
				this.OnLureAlarm();
				return;
			}
			// The dead flag is sent to the state machine, and "PlantDie" aborts whatever animation
			// is running.
			this.mAlive = false;
			this.mStateMachine.SetParameter(CowPlant.kIsDead, !this.mAlive);
			this.mStateMachine.RequestState(false, CowPlant.kActorName, "PlantDie", new SimIFace.SACS.DriverRequestFlags[]
			{
				SimIFace.SACS.DriverRequestFlags.AbortExisting
			});
			this.mStarvationAlarmHandle = AlarmHandle.kInvalidHandle;
			if (this.mLureAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mLureAlarmHandle);
				this.mLureAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			if (this.mMilkAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				base.RemoveAlarm(this.mMilkAlarmHandle);
				this.mMilkAlarmHandle = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Ends the milk window. Clearing mHasEaten brings Feed, PlayWithCowplant and PetPlant
		/// back, and the invalid handle makes the tests for Milk, Scold and Praise fail.
		/// </summary>
		public void OnMilkAlarm()
		{
			this.mHasEaten = false;
			this.mStateMachine.SetParameter(CowPlant.kFullOfMilk, this.mHasEaten);
			base.RemoveAlarm(this.mMilkAlarmHandle);
			this.mMilkAlarmHandle = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Finds the plant through the broadcaster. Only the first sim to react while no sim has
		/// claimed the plant gets EatCake, which is queued at high priority with AddNext so that it
		/// runs next for that sim.
		/// </summary>
		private static void EnterLureCallback(Sim target, ReactionBroadcaster rb)
		{
			CowPlant cowPlant = rb.BroadcastingObject as CowPlant;
			if (cowPlant == null)
			{
				return;
			}
			if (cowPlant.mLureTargetSimDesc != null)
			{
				return;
			}
			cowPlant.mLureTargetSimDesc = target.SimDescription;
			EatCake entry = CowPlant.EatCake.Singleton.CreateInstance(cowPlant, target, new InteractionPriority(InteractionPriorityLevel.High), false, true) as EatCake;
			target.InteractionQueue.AddNext(entry);
		}

		/// <summary>
		/// Has two paths. With no machine and a valid object, it creates one, loads the three
		/// parameters from the fields, enters "EnterPlant" and requests "IdleLoop". With an
		/// existing machine, it only refreshes the parameters and requests a cancelable "IdleLoop".
		/// Both paths end by releasing the lure claim.
		/// </summary>
		private void AcquireCowStateMachine()
		{
			if (this.mStateMachine == null && SimIFace.Objects.IsValid(base.ObjectId))
			{
				this.mStateMachine = StateMachineClient.Acquire(base.ObjectId, "cowplant_store", AnimationPriority.kAPIdle, false);
				this.mStateMachine.SetParameter(CowPlant.kFullOfMilk, this.mHasEaten);
				this.mStateMachine.SetParameter(CowPlant.kCakeOut, this.mLureShowing);
				this.mStateMachine.SetParameter(CowPlant.kIsDead, !this.mAlive);
				this.mStateMachine.SetActor(CowPlant.kActorName, this);
				this.mStateMachine.EnterState(CowPlant.kActorName, "EnterPlant");
				this.mStateMachine.RequestState(false, CowPlant.kActorName, "IdleLoop", new SimIFace.SACS.DriverRequestFlags[0]);
			}
			else if (this.mStateMachine != null)
			{
				this.mStateMachine.SetParameter(CowPlant.kCakeOut, this.mLureShowing);
				this.mStateMachine.SetParameter(CowPlant.kFullOfMilk, this.mHasEaten);
				this.mStateMachine.SetParameter(CowPlant.kIsDead, !this.mAlive);
				this.mStateMachine.SetActor(CowPlant.kActorName, this);
				this.mStateMachine.RequestState(false, CowPlant.kActorName, "IdleLoop", new SimIFace.SACS.DriverRequestFlags[]
				{
					SimIFace.SACS.DriverRequestFlags.CanBeCanceled
				});
			}
			this.mLureTargetSimDesc = null;
		}

		/// <summary>
		/// Refreshes the HUD's age display after Milk changes a sim's age. It does nothing when the
		/// responder's HUD model is not this HudModel type.
		/// </summary>
		private static void ResetAgingUI(Sim sim)
		{
			HudModel hudModel = Responder.Instance.HudModel as HudModel;
			if (hudModel != null)
			{
				hudModel.OnSimAgeChanged(sim.ObjectId);
			}
		}

		/// <summary>
		/// Safe to call repeatedly, because the null check makes a second call do nothing.
		/// </summary>
		public void StopLureBroadcaster()
		{
			if (this.mLureEffectBroadcaster != null)
			{
				this.mLureEffectBroadcaster.Dispose();
				this.mLureEffectBroadcaster = null;
			}
		}

		/// <summary>
		/// Restarts the whole cycle: AddOrResetAlarm replaces any pending lure and starvation
		/// alarms through their ref handles, and mLastDay is cleared, so a plant on its last day is
		/// spared.
		/// </summary>
		public void SetHungerAlarms()
		{
			this.mLastDay = false;
			base.AddOrResetAlarm(ref this.mLureAlarmHandle, CowPlant.kNumberOfDaysUntilHungry, TimeUnit.Days, new AlarmTimerCallback(this.OnLureAlarm), "CowPlant - Begin Luring", AlarmType.AlwaysPersisted);
			base.AddOrResetAlarm(ref this.mStarvationAlarmHandle, CowPlant.kNumberOfDaysUntilStarvation, TimeUnit.Days, new AlarmTimerCallback(this.OnStarvationAlarm), "CowPlant - Starve", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Reschedules only the lure alarm. The hourly flag switches the unit from days to hours,
		/// which is used after a spit.
		/// </summary>
		public void SetPraiseScoldAlarm(float delta, bool hourly)
		{
			base.AddOrResetAlarm(ref this.mLureAlarmHandle, delta, hourly ? TimeUnit.Hours : TimeUnit.Days, new AlarmTimerCallback(this.OnLureAlarm), "CowPlant - Begin Luring", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Opens the milk window for kMilkAvailabilityDuration days. Milk, Scold and Praise are
		/// available while this handle is valid.
		/// </summary>
		public void SetMilkAlarm()
		{
			base.AddOrResetAlarm(ref this.mMilkAlarmHandle, CowPlant.kMilkAvailabilityDuration, TimeUnit.Days, new AlarmTimerCallback(this.OnMilkAlarm), "CowPlant - Milk Gone", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// After the base import, rebuilds the state machine and restarts both hunger alarms from
		/// their full durations.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			this.AcquireCowStateMachine();
			this.SetHungerAlarms();
			return result;
		}

		public class Feed : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.Feed>
			{
				/// <summary>
				/// Hidden while the plant is dead or holding a victim.
				/// </summary>
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.mAlive && !target.mHasEaten;
				}
			}

			[Tunable]
			[TunableComment("Float in range 0 to 1.  The chance the sim will taunt the plant before feeding it.")]
			private static float kChanceOfTaunt = 0.5f;

			[Tunable]
			[TunableComment("Positive float.  The number of sim minutes the sim will taunt for if it chooses to taunt.")]
			private static float kTauntDuration = 10f;

			protected override bool Run()
			{
				// Claiming the plant here makes EnterLureCallback ignore other sims until
				// AcquireCowStateMachine runs.
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				if (base.Actor.HasExitReason())
				{
					return false;
				}
				base.Target.StopLureBroadcaster();
				base.Target.mLureShowing = false;
				base.Target.mHasEaten = false;
				// The flags are cleared before this call so the state machine sees a plant with no
				// lure and no victim before the sim enters it.
				base.Target.AcquireCowStateMachine();
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("FeedTease");
				if (RandomUtil.RandomChance01(Feed.kChanceOfTaunt))
				{
					this.DoTimedLoop(Feed.kTauntDuration, ExitReason.Default);
				}
				this.AnimateSim("Feed");
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				this.StandardExit();
				// Called last, so a completed feed restarts both hunger alarms and clears the last
				// day.
				base.Target.SetHungerAlarms();
				return true;
			}

			
			public static readonly InteractionDefinition Singleton = new Feed.Definition();
		}

		public class PlayWithCowplant : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.PlayWithCowplant>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.mAlive && !target.mHasEaten;
				}

				protected override string GetInteractionName(Sim actor, CowPlant target, InteractionObjectPair iop)
				{
					// Unlike Feed, the play loop always runs, for kPlayDuration minutes, and then
					// the full hunger cycle restarts.
					return CowPlant.LocalizeString(actor.IsFemale, "Play", new object[0]);
				}
			}

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				base.Target.mLureShowing = false;
				base.Target.mHasEaten = false;
				base.Target.AcquireCowStateMachine();
				base.Target.StopLureBroadcaster();
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("TeaseLollipop");
				this.DoTimedLoop(CowPlant.kPlayDuration, ExitReason.Default);
				this.AnimateSim("Play");
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				this.StandardExit();
				base.Target.SetHungerAlarms();
				return true;
			}

			
			public static readonly InteractionDefinition Singleton = new CowPlant.PlayWithCowplant.Definition();
		}

		public class Milk : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.Milk>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only during the milk window, while the milk alarm is pending.
					return target.mAlive && target.mMilkAlarmHandle != AlarmHandle.kInvalidHandle;
				}
			}

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				// Checked again after routing, because the plant's state can change while the sim
				// walks over.
				if (!base.Target.mHasEaten)
				{
					return false;
				}
				if (base.Actor.HasExitReason())
				{
					return false;
				}
				base.Target.mHasEaten = false;
				base.Target.AcquireCowStateMachine();
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("Milk");
				this.AnimateSim("Exit");
				this.EndCommodityUpdates(true);
				// Passes zero as the drinking sim's age, then refreshes the HUD so the displayed
				// age follows.
				AgingManager.Singleton.DEBUG_SetSimAge(base.Actor.SimDescription, 0f);
				CowPlant.ResetAgingUI(base.Actor);
				base.Actor.ShowTNSIfSelectable(CowPlant.LocalizeString(base.Actor.IsFemale, "DrinkMilk", new object[]
				{
					base.Actor
				}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
				base.Actor.BuffManager.AddElement(BuffNames.Milked, Origin.None);
				// Closing the window here, together with clearing mHasEaten earlier, allows only
				// one milking per victim.
				base.Target.RemoveAlarm(base.Target.mMilkAlarmHandle);
				base.Target.mMilkAlarmHandle = AlarmHandle.kInvalidHandle;
				this.StandardExit();
				return true;
			}

			
			public static readonly InteractionDefinition Singleton = new CowPlant.Milk.Definition();
		}

		public class CleanUp : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.CleanUp>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Available only once the plant is dead.
					return !target.mAlive;
				}
			}

			protected override bool Run()
			{
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				this.StandardEntry();
				this.BeginCommodityUpdates();
				base.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
				// The pile is created out of the world and made invisible, then turned into a bag
				// before the plant is destroyed. It becomes visible again only once it is parented
				// to the sim's hand.
				TrashPile trashPile = (TrashPile)GlobalFunctions.CreateObject("recyclingPile", Vector3.OutOfWorld, 0, Vector3.UnitZ, null, new TrashPileInitParameters(false));
				trashPile.SetOpacity(0f, 0f);
				trashPile.RemoveFromWorld();
				trashPile.SwitchToBag();
				base.Target.Destroy();
				base.Actor.ParentToRightHand(trashPile);
				CarrySystem.EnterWhileHolding(base.Actor, trashPile);
				trashPile.SetOpacity(1f, 1f);
				base.Actor.RemoveExitReason(ExitReason.Finished);
				TrashPile.PutHeldTrashInCan(this, false, 1);
				this.EndCommodityUpdates(true);
				this.StandardExit();
				return true;
			}

			
			public static readonly InteractionDefinition Singleton = new CowPlant.CleanUp.Definition();
		}

		public class EatCake : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.EatCake>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Ghosts, pregnant sims, sims of any occult type and the Grim Reaper are never
					// offered the cake.
					SimDescription simDescription = a.SimDescription;
					if (simDescription.IsGhost || simDescription.IsPregnant)
					{
						return false;
					}
					if (a.OccultManager.HasAnyOccultType() || a.Service is GrimReaper)
					{
						return false;
					}
					// Requires a raised lure with no lure alarm pending, so a lure rescheduled
					// after a spit or a Scold hides the cake until that alarm fires.
					return target.mAlive && target.mLureShowing && target.mLureAlarmHandle == AlarmHandle.kInvalidHandle;
				}
			}

			[TunableComment("Positive float.  The number of sim minutes to taunt the sim for before letting it grab the cake lure.")]
			[Tunable]
			private static float kTauntDuration = 10f;

			[Tunable]
			[TunableComment("Float in range 0 to 100.  The Hygiene level below which the cow plant will not eat a sim.")]
			private static float kDirtyThreshold = 25f;

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				// Rechecked after routing, because the lure may have been lowered while the sim
				// was walking.
				if (!base.Target.mLureShowing)
				{
					return false;
				}
				if (base.Actor.HasExitReason())
				{
					return false;
				}
				base.Target.mLureShowing = false;
				// flag records whether the sim gets eaten, and flag2 records whether the sim is
				// eligible at all. An ineligible sim skips the roll and is always spat out.
				bool flag = false;
				bool flag2 = this.EvaluateExceptionCases();
				float num = CowPlant.kEatSimProbability;
				if (flag2)
				{
					if (base.Actor.TraitManager.HasAnyElement(CowPlant.kEatCakeEasilyAttracted1) || base.Actor.TraitManager.HasAnyElement(CowPlant.kEatCakeEasilyAttracted2) || RolePaparazzi.IsSimPaparazzi(base.Actor))
					{
						num += CowPlant.kEatSimBonusChance;
					}
					if (base.Actor.TraitManager.HasAnyElement(CowPlant.kEatCakeLessAttracted))
					{
						num -= CowPlant.kEatSimBonusChance;
					}
					// On the last day, any eligible sim is eaten whatever the roll gives.
					if (RandomUtil.RandomChance(num) || base.Target.mLastDay)
					{
						flag = true;
					}
				}
				// Set before the state machine refresh so the "fullOfMilk" parameter matches the
				// outcome during the eat animation.
				base.Target.mHasEaten = flag;
				base.Target.AcquireCowStateMachine();
				this.StandardEntry();
				base.Target.StopLureBroadcaster();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("CakeLure");
				this.DoTimedLoop(CowPlant.EatCake.kTauntDuration, ExitReason.Default);
				// The milk alarm is removed and its handle cleared here, so Milk, Scold and Praise
				// stay unavailable until SetMilkAlarm runs again below.
				if (base.Target.mMilkAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					base.Target.RemoveAlarm(base.Target.mMilkAlarmHandle);
				}
				base.Target.mMilkAlarmHandle = AlarmHandle.kInvalidHandle;
				this.AnimateSim("Eat");
				if (flag)
				{
					// A kill restarts the hunger cycle, which also ends any last day, and opens a
					// fresh milk window.
					base.Actor.Kill(SimDescription.DeathType.Drown, base.Target);
					base.Target.SetHungerAlarms();
					base.Target.SetMilkAlarm();
					base.Target.mHasEaten = true;
				}
				else
				{
					// A spit reschedules only the lure, in hours; the starvation alarm keeps
					// running, so spitting does not feed the plant.
					base.Target.SetPraiseScoldAlarm(CowPlant.kNumberOfHoursUntilHungryAfterSpit, true);
					this.AnimateSim("SpitOut");
					// The "saved" notification appears only for ineligible sims. An eligible sim
					// that merely lost the roll is spat out without it.
					if (!flag2)
					{
						base.Actor.ShowTNSIfSelectable(CowPlant.LocalizeString(base.Actor.IsFemale, "Saved" + base.Target.mEatCakeTNSText, new object[]
						{
							base.Actor
						}), StyledNotification.NotificationStyle.kAddToGameplayHistory);
					}
					base.Actor.Motives.SetValue(CommodityKind.MoodHygiene, CowPlant.kHygieneAfterBeingSpit);
					base.Actor.BuffManager.AddElement(BuffNames.Drooled, Origin.FromNPCInteraction);
				}
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				// The second refresh pushes the final mHasEaten value into the animation and
				// releases the lure claim for the next sim.
				base.Target.AcquireCowStateMachine();
				this.StandardExit();
				return true;
			}

			/// <summary>
			/// Returns true when the sim may be eaten, and the order of the checks matters. A sim
			/// on another lot always returns false. Any non-child returns true on the last day.
			/// Otherwise the checks for child, hygiene, charred or skindiving, and saving trait
			/// each record a reason and return false. For example, an adult with hygiene 10 gets
			/// "Hygiene" on a normal day but is eaten on the last day.
			/// </summary>
			private bool EvaluateExceptionCases()
			{
				bool childOrBelow = base.Actor.SimDescription.ChildOrBelow;
				if (base.Actor.LotCurrent != base.Target.LotCurrent)
				{
					return false;
				}
				if (base.Target.mLastDay && !childOrBelow)
				{
					return true;
				}
				if (childOrBelow)
				{
					this.HasBeenSaved("Child", false);
					return false;
				}
				if (base.Actor.Motives.GetValue(CommodityKind.MoodHygiene) < CowPlant.EatCake.kDirtyThreshold)
				{
					this.HasBeenSaved("Hygiene", false);
					return false;
				}
				if (base.Actor.Charred || base.Actor.CurrentOutfitCategory == OutfitCategories.Skindiving)
				{
					this.HasBeenSaved("Charred", false);
					return false;
				}
				if (base.Actor.TraitManager.HasAnyElement(CowPlant.kEatCakeSavedByTrait))
				{
					this.HasBeenSaved("Trait", true);
					return false;
				}
				return true;
			}

			/// <summary>
			/// For a trait save, this finds the first trait in kEatCakeSavedByTrait order that the
			/// sim has and calls itself again with that trait's ToString as the text. The caller
			/// passes true only after HasAnyElement has matched.
			/// </summary>
			private void HasBeenSaved(string tnsText, bool savedByTrait)
			{
				if (savedByTrait)
				{
					TraitNames[] array = CowPlant.kEatCakeSavedByTrait;
					for (int i = 0; i < array.Length; i++)
					{
						TraitNames t = array[i];
						if (base.Actor.TraitManager.HasElement(t))
						{
							this.HasBeenSaved(t.ToString(), false);
							break;
						}
					}
					return;
				}
				base.Target.mEatCakeTNSText = tnsText;
			}

			
			public static readonly InteractionDefinition Singleton = new CowPlant.EatCake.Definition();
		}

		private sealed class Scold : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.Scold>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Shares its test with Milk and Praise, so it is offered only during the milk
					// window. Run also requires mHasEaten.
					return target.mAlive && target.mMilkAlarmHandle != AlarmHandle.kInvalidHandle;
				}

				protected override string GetInteractionName(Sim actor, CowPlant target, InteractionObjectPair iop)
				{
					return CowPlant.LocalizeString(actor.IsFemale, "Scold", new object[0]);
				}
			}

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				if (!base.Target.mHasEaten)
				{
					return false;
				}
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("Scold");
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				this.StandardExit();
				base.Target.AcquireCowStateMachine();
				// The window stays open, so scolding again pushes the lure back to three days from
				// the latest scold. Starvation is unchanged.
				base.Target.SetPraiseScoldAlarm(CowPlant.kNumberOfDaysUntilHungryAfterScold, false);
				return true;
			}

			
			public static readonly InteractionDefinition Singleton = new CowPlant.Scold.Definition();
		}

		private sealed class Praise : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.Praise>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.mAlive && target.mMilkAlarmHandle != AlarmHandle.kInvalidHandle;
				}

				protected override string GetInteractionName(Sim actor, CowPlant target, InteractionObjectPair iop)
				{
					return CowPlant.LocalizeString(actor.IsFemale, "Praise", new object[0]);
				}
			}

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				if (!base.Target.mHasEaten)
				{
					return false;
				}
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("Praise");
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				this.StandardExit();
				base.Target.AcquireCowStateMachine();
				// Same as Scold except that the lure returns after one day instead of three.
				base.Target.SetPraiseScoldAlarm(CowPlant.kNumberOfDaysUntilHungryAfterPraise, false);
				return true;
			}
			
			public static readonly InteractionDefinition Singleton = new CowPlant.Praise.Definition();
		}

		private sealed class PetPlant : Interaction<Sim, CowPlant>
		{
			private sealed class Definition : InteractionDefinition<Sim, CowPlant, CowPlant.PetPlant>
			{
				protected override bool Test(Sim a, CowPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden while the plant is dead or holding a victim. Run also checks this
					// again through the test only, since it touches neither flags nor alarms.
					return target.mAlive && !target.mHasEaten;
				}

				protected override string GetInteractionName(Sim actor, CowPlant target, InteractionObjectPair iop)
				{
					return CowPlant.LocalizeString(actor.IsFemale, "PetPlant", new object[0]);
				}
			}

			protected override bool Run()
			{
				base.Target.mLureTargetSimDesc = base.Actor.SimDescription;
				if (!base.Actor.RouteToSlotAndCheckInUse(base.Target, Slot.RoutingSlot_8))
				{
					return false;
				}
				this.StandardEntry();
				this.EnterStateMachine("cowplant_store", "Enter", "x", CowPlant.kActorName);
				this.BeginCommodityUpdates();
				this.AnimateSim("PetPlant");
				this.EndCommodityUpdates(true);
				this.AnimateSim("Exit");
				// Apart from the animation, the only effect is this refresh, which also releases
				// the lure claim that this interaction set.
				base.Target.AcquireCowStateMachine();
				this.StandardExit();
				return true;
			}
			
			public static readonly InteractionDefinition Singleton = new CowPlant.PetPlant.Definition();
		}
	}
}
