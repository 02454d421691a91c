/*
 * Lets a sim hypnotize itself or another sim on the same lot, then give commands to the hypnotized
 * sim. The static constructor passes three callbacks to NSOHypnotizerProxy and marks it installed,
 * so the proxy can name tricks, pick icons and build a HypnotizeSelf instance for this object. The
 * availability tests all start from GetHypnotizedSim, which searches ActorsUsingMe.
 * HypnotizedBuffStore adds the command interactions to its owner and removes itself once the
 * owner's head interaction is no longer BeHypnotizedMainLoop or HypnotizeSelf. Two reaction
 * broadcasters handle onlookers, and timed alarms carry functors that find sims by description id
 * when they fire.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects.Misc;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Opportunities;
using Sims3.UI.Controller;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Mathematics;

namespace Sims3.Store.Objects
{
	/// <summary>
	/// Hypnotizer object that allows a sim to induce a hypnotic state
	/// </summary>
	[RuntimeExport]
	public partial class Hypnotizer : GenericPerformanceObject
	{
		#region Constants
		/// <summary>
		/// Minimum time to stare at hypnotizer for success.  GPE default 3
		/// </summary> 
		[Tunable, TunableComment("Minimum time to stare at hypnotizer for success.  GPE default 3")]
        private static float kTimeToHypnotize = 4f;

		public const Slot kRoutingSlotActor = (Slot)824351308u;

		public const Slot kRoutingSlotTarget = (Slot)824351309u;

		/// <summary>
		/// Keys that LocalizeString appends to sLocalizationKey for the greyed-out tooltips set in
		/// GetSimsAvailableForHypnosis.
		/// </summary>
		private const string kNotUsable = "NotUsable";
		private const string kNoTargetSim = "NoValidTarget";
		#endregion

		#region Broadcasters

		/// <summary>
		/// Each broadcaster field is null while stopped, so the Stop methods can be called
		/// repeatedly without disposing twice.
		/// </summary>
		private ReactionBroadcaster mTrickWatchBroadcast;
		private ReactionBroadcaster mTrickCompleteBroadcast;

		[Tunable, TunableComment("Broadcaster for trick watching reactions.")]
		static ReactionBroadcasterParams kWatchBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// ReactToTrickWatch picks one reaction at random from this pool for each onlooker; with
		/// only WatchingTV listed, every onlooker gets that reaction.
		/// </summary>
		[Tunable, TunableComment("Range:  ReactionType[]  Description:  Appropriate reactions when trick complete")]
		static ReactionTypes[] kTrickWatchReaction = new ReactionTypes[] { ReactionTypes.WatchingTV};

		[Tunable, TunableComment("Broadcaster for trick complete reactions.")]
		static ReactionBroadcasterParams kTrickCompleteBroadcastParams = new ReactionBroadcasterParams();

		/// <summary>
		/// ReactToTrickComplete draws one of these three reactions at random for each onlooker it
		/// reaches.
		/// </summary>
		[Tunable, TunableComment("Range:  ReactionType[]  Description:  Appropriate reactions when trick complete")]
		static ReactionTypes[] kTrickCompleteReaction = 
			new ReactionTypes[] { ReactionTypes.Awe, ReactionTypes.OMG, ReactionTypes.Excited};
		#endregion

		#region fields

		/// <summary>
		/// Added to the Fun motive of each onlooker reached by the trick-complete broadcaster, but
		/// only when that sim has a Fun motive; sims using the object get none.
		/// </summary>
		[Tunable,TunableComment("Fun points to give to everyone who saw the trick")]
		static private float kFunForEveryone = 10f;

		#endregion

		#region Localization
		/// <summary>
		/// Substring(6) drops the "Sims3." prefix and the dots become slashes, so the key is
		/// Store/Objects/Hypnotizer.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/Hypnotizer";

		/// <summary>
		/// Joins key and name with a colon, so kNotUsable becomes
		/// Store/Objects/Hypnotizer:NotUsable; isFemale picks the gendered form of the text.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, Hypnotizer.sLocalizationKey + ":" + name, parameters);
		}
        #endregion

		#region Cheats
		/// <summary>
		/// GetTunedFailure reads these cheat counters: while a count is positive it forces that
		/// outcome and decrements it, and forced failures are used up before forced successes.
		/// </summary>
		int ForcedSuccessCount=0;
		int ForcedFailureCount=0;

		#endregion

		public Hypnotizer()
		{			
		}

		/// <summary>
		/// Runs once per type before first use. It hands the proxy the three static callbacks
		/// below, and only then sets IsInstalled, so a proxy that sees the flag already has
		/// callbacks to call.
		/// </summary>
		static Hypnotizer()
		{
			NSOHypnotizerProxy.GetTrickNameCB		 = GetTrickNameCB;
			NSOHypnotizerProxy.CreateInteractionInstanceCB = CreateInteractionInstanceCB;
			NSOHypnotizerProxy.GetIconNameCB		 = GetIconNameCB;
			
			NSOHypnotizerProxy.IsInstalled = true;
		}

		#region Life Cycle
		public override void OnCreation()
		{
			base.OnCreation();       
		}

		/// <summary>
		/// Interactions are registered before base.OnStartup, and the inventory interaction is
		/// removed afterwards.
		/// </summary>
		public override void OnStartup()
		{
			// add interactions

			AddInteraction(Hypnotize.Singleton);
			AddInteraction(HypnotizeSelf.Singleton);
			AddInteraction(SelfHypnosisWakeBoring.Singleton);
			AddInteraction(SelfHypnosisWakeRefreshed.Singleton);
			AddInteraction(MakeSimWetSelf.Singleton);
			AddInteraction(MakeActUninhibited.Singleton);
			AddInteraction(MakeActLikeChicken.Singleton);
			AddInteraction(MakeDance.Singleton);
			AddInteraction(MakeWeightlift.Singleton);
			AddInteraction(MakeAirGuitar.Singleton);
			AddInteraction(MakeStealKiss.Singleton);
			AddInteraction(MakeWakeRefreshed.Singleton);
			AddInteraction(MakeAwake.Singleton);
			AddInteraction(PerformTrick.Singleton);

			base.OnStartup();

			// Comes after base.OnStartup so the removal acts on the interaction list as the base
			// class leaves it.
			RemoveInteractionByType(PutInInventory.Singleton);
		}

        /// <summary>
        /// Adds the four debug cheat interactions on top of whatever the base class supplies.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(DEBUG_ForceSuccess.Singleton);
			debugInteractions.Add(DEBUG_ForceFailure.Singleton);
			debugInteractions.Add(DEBUG_ForceEpicFailure.Singleton);
			debugInteractions.Add(DEBUG_ForceEpicVomit.Singleton);
		}
		#endregion

		#region Standard GPE Things
		/// <summary>
		/// Gives the trick's enum name with a "Proxied" prefix; GetTrickNameCB builds the very same
		/// string, so name and icon key always match.
		/// </summary>
		public static string GetIconNameCB(PerformanceTricks trick)
		{
			return "Proxied" + trick.ToString();
		}

		/// <summary>
		/// The trick argument is ignored. For any Hypnotizer this returns a high-priority
		/// HypnotizeSelf instance for the actor; for any other performance object it returns null.
		/// </summary>
		public static InteractionInstance CreateInteractionInstanceCB(PerformanceTricks trick, Sim actor, GenericPerformanceObject thePerformanceObject )
		{
			InteractionInstance performTrick = null;

			Hypnotizer po = thePerformanceObject as Hypnotizer;
			if (po != null)
			{
				performTrick = HypnotizeSelf.Singleton.CreateInstance(thePerformanceObject, actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
			}
			return performTrick;
		}

		public static string GetTrickNameCB(PerformanceTricks trick)
		{
			return "Proxied" + trick.ToString();
		}

		/// <summary>
		/// How far from our hypnotizer the actor should stand
		/// </summary>
		public override float CarryRouteToObjectRadius
		{
			get
			{
				return 0.5f;
			}
		}

		public override kPerformerType PerformerType
		{
			get
			{
				return kPerformerType.SelfOperated;
			}
		}

		public override bool CanBePutInInventory
		{
			get
			{
				SimOwner = null;
				return ActorsUsingMe.Count == 0;
			}
		}

		public override bool CanAddToInventory(Inventory inventory)
		{
			SimOwner = null;
			return ActorsUsingMe.Count == 0;
		}

		public override bool CanBeSold()
		{
			return true;
		}

		public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
		{
			return true;
		}

		public override bool HandToolAllowUserPickup()
		{
			return true;
		}

		/// <summary>
		/// Builds one PerformTrick pair per Trick value 0, 1 and 2, each labelled with its enum
		/// name. numTricks decides how many values are offered, whatever Trick itself defines.
		/// </summary>
		public override List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target)
		{
			List<InteractionObjectPair> results = new List<InteractionObjectPair>();

			const int numTricks = 3;
			for (int i = 0; i < numTricks; i++)
			{			
				Trick trick = (Trick)i;
				results.Add(new InteractionObjectPair(new PerformTrick.Definition(trick.ToString(), trick), this));
			}
			return results;
		}
		#endregion

		#region Broadcaster stuff
		/// <summary>
		/// Replaces the field with a new broadcaster bound to this object; every sim it reaches is
		/// handled by ReactToTrickWatch.
		/// </summary>
		protected void StartTrickWatchBroadcaster()
		{
			mTrickWatchBroadcast = new ReactionBroadcaster(this, kWatchBroadcasterParams, ReactToTrickWatch);
		}

		private void StopTrickWatchBroadcaster()
		{
			if (mTrickWatchBroadcast != null)
			{
				mTrickWatchBroadcast.Dispose();
				mTrickWatchBroadcast = null;
			}
		}

		// the actual watch reaction
		private static void ReactToTrickWatch(Sim sim, ReactionBroadcaster broadcaster)
		{
			// Sims in ActorsUsingMe are skipped, so only onlookers react; a broadcaster from any
			// other kind of object yields no reaction.
			Hypnotizer hypnotizer = broadcaster.BroadcastingObject as Hypnotizer;
			if (hypnotizer !=null  && !hypnotizer.ActorsUsingMe.Contains(sim))
			{
				sim.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kTrickWatchReaction), hypnotizer, ReactionSpeed.NowOrLater);
			}
		}

		/// <summary>
		/// Same pattern as the watch broadcaster, using the completion params and
		/// ReactToTrickComplete.
		/// </summary>
		protected void StartTrickCompleteBroadcaster()
		{
			mTrickCompleteBroadcast = new ReactionBroadcaster(this, kTrickCompleteBroadcastParams, ReactToTrickComplete);
		}

		private void StopTrickCompleteBroadcaster()
		{
			if (mTrickCompleteBroadcast != null)
			{
				mTrickCompleteBroadcast.Dispose();
				mTrickCompleteBroadcast = null;
			}
		}

		// The actual trick-complete reaction
		private static void ReactToTrickComplete(Sim sim, ReactionBroadcaster broadcaster)
		{
			// Does nothing unless the broadcaster belongs to a Hypnotizer.
			Hypnotizer hypnotizer = broadcaster.BroadcastingObject as Hypnotizer;
			if (hypnotizer != null)
			{
				// An onlooker gets a random completion reaction and the Fun bonus; a sim that is
				// itself using the object gets neither.
				List<Sim> actorsUsingMe = hypnotizer.ActorsUsingMe;
				if (!actorsUsingMe.Contains(sim))
				{
					sim.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kTrickCompleteReaction), hypnotizer, ReactionSpeed.NowOrLater);
					if (sim.Motives.HasMotive(CommodityKind.Fun))
					{
						sim.Motives.ChangeValue(CommodityKind.Fun, kFunForEveryone);
					}
				}
				// For each user, an onlooker's relationship with that user gains 10 liking and
				// social feedback is shown. This only happens when a relationship is returned, and
				// never for a sim that is itself a user. Example: with two users, one onlooker
				// gains liking toward both.
				for (int i = 0; i < actorsUsingMe.Count; i++)
				{
					if (!actorsUsingMe.Contains(sim))
					{
						Relationship relationship = sim.GetRelationship(actorsUsingMe[i], true);
						if (relationship != null)
						{
							relationship.LTR.UpdateLiking(10f);
							SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.SocialEvent, actorsUsingMe[i], sim, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
						}
					}
				}
			}
		}

		#endregion

		#region AI functions
		/// <summary>
		/// The initiator's age is checked inside the loop, so a child initiator collects no sims
		/// and gets the NoValidTarget tooltip. A null initiator gets NotUsable in the non-female
		/// form. When candidates exist, the ref tooltip is left as passed in.
		/// </summary>
		public List<Sim> GetSimsAvailableForHypnosis(Sim initiatingSim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			List<Sim> results = new List<Sim>();
			if (initiatingSim == null)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(false, kNotUsable, new object[] { }));
				return results;
			}

			foreach (Sim current in LotCurrent.GetSims())
			{
				// A candidate must be another sim on this lot, with no Service (not a worker),
				// teen or above, and not an EP11 bot.
				if ((initiatingSim != current) &&
				    current.Service == null && // NOT a worker
				     initiatingSim.SimDescription.TeenOrAbove &&
				     current.SimDescription.TeenOrAbove &&
				    !current.IsEP11Bot) 
				{
					results.Add(current);
				}
			}
			
			if (results.Count == 0)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(initiatingSim.IsFemale, kNoTargetSim, new object[] { }));
			}
			
			return results;
		}

		/// <summary>
		/// Uses the same filter as GetSimsAvailableForHypnosis, but also requires that the
		/// candidate has no current interaction. It never sets a tooltip, and a null initiator
		/// yields an empty list.
		/// </summary>
		public List<Sim> GetSimsAvailableForHypnosisAutonomously(Sim initiatingSim)
		{
			List<Sim> results = new List<Sim>();
			if (initiatingSim == null)
			{
				return results;
			}
			foreach (Sim current in LotCurrent.GetSims())
			{
				if ((initiatingSim != current) &&
				    (current.Service == null) && // NOT a worker
				    initiatingSim.SimDescription.TeenOrAbove &&
				    current.SimDescription.TeenOrAbove &&
				    !current.IsEP11Bot &&
				    (current.InteractionQueue.GetCurrentInteraction() == null))
				{
					// make sure that this sim isn't interacting
					results.Add(current);
				}
			}
			return results;
		}

		/// <summary>
		/// Returns the first user, in ActorsUsingMe order, whose head interaction is
		/// BeHypnotizedMainLoop or who carries HypnotizedBuffStore. The buff alone qualifies even
		/// when the queue is null. If no user matches, it returns null.
		/// </summary>
		public Sim GetHypnotizedSim()
		{
			List<Sim> actorsUsingMe = ActorsUsingMe;
			foreach (Sim sim in actorsUsingMe)
			{
				if ((sim.InteractionQueue != null) &&
					(sim.InteractionQueue.GetHeadInteraction() is BeHypnotizedMainLoop) || sim.BuffManager.HasElement(HypnotizedBuffStore.kGuid)) 
					return sim;
			}
			return null;
		}
		#endregion

		#region Trick tests helper functions
		
		/// <summary>
		/// Sets the success or failure of the trick.
		/// Lucky and unlucky buffs add their bonus to the failure chance.
		/// </summary>
		private bool GetTunedFailure(Sim actor, float kFailChance, float kFailsChanceLuckyBonus, float kFailChanceUnluckyBonus)
		{
			if (ForcedFailureCount > 0)
			{
				ForcedFailureCount--;
				return true;
			}

			if (ForcedSuccessCount > 0)
			{
				ForcedSuccessCount--;
				return false;
			}

			float kChance = kFailChance;

			if (actor.BuffManager.HasLuckyBuff())
			{
				kChance = kChance + kFailsChanceLuckyBonus;
			}

			if (actor.BuffManager.HasUnluckyBuff()) 
			{
				kChance= kChance + kFailChanceUnluckyBonus;
			}

			// Bonuses are not clamped, so the rolled chance is whatever the sum of the tuned
			// values gives.
			return RandomUtil.RandomChance(kChance);
		}
		#endregion

		#region  Failure Response Functors
		/// <summary>
		/// Holds description ids rather than Sim references, so it can be persisted and resolved
		/// when the alarm fires.
		/// </summary>
		private class SlapMeFunctor : IPersistable
		{
			private ulong actorDescriptionId;
			private ulong targetDescriptionId;
			private uint kSaveVersion = 0;
			
			public SlapMeFunctor(ulong actorDescription, ulong targetDescription)
			{
				actorDescriptionId = actorDescription;
				targetDescriptionId = targetDescription;
			}
			
			/// <summary>
			/// Re-finds both sims when called; if either no longer has a created Sim, nothing is
			/// queued. Otherwise the actor gets a user-directed Slap social aimed at the target.
			/// </summary>
			public void Call()
			{
				SimDescription actorDescription = SimDescription.Find(actorDescriptionId);
				Sim actor = (actorDescription != null) ? actorDescription.CreatedSim : null;
				if (actor != null)
				{
					SimDescription targetDescription = SimDescription.Find(targetDescriptionId);
					Sim target = (targetDescription != null) ? targetDescription.CreatedSim : null;
					if (target != null)
						actor.InteractionQueue.Add(new SocialInteractionA.Definition("Slap", new string[0], null, false).CreateInstance(target, actor,
						                                                         new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
				}
			}
			
			/// <summary>
			/// Write order is version, actor id, target id, and Read must consume the fields in
			/// that same order.
			/// </summary>
			public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
			{
				uint version = kSaveVersion;
				writer.Write(version);
				writer.Write(actorDescriptionId);
				writer.Write(targetDescriptionId);
			}
			
			public void Read(FastStreamReader reader, IPersistReader persistReader)
			{
				// The version is read but not checked; reading it keeps the stream positioned for
				// the two ids.
				uint version = reader.ReadUInt32();
				actorDescriptionId = reader.ReadUInt64();
				targetDescriptionId = reader.ReadUInt64();
			}
		}
		
		private partial class FightMeFunctor : IPersistable
		{
			private ulong actorDescriptionId;
			private ulong targetDescriptionId;
			private uint kSaveVersion = 0;
			
			public FightMeFunctor(ulong actorDescription, ulong targetDescription)
			{
				actorDescriptionId = actorDescription;
				targetDescriptionId = targetDescription;
			}
		}
		#endregion

		#region helper functions

		/// <summary>
		/// Returns the Hypnotizer targeted by the sim's head interaction when that interaction is
		/// BeHypnotizedMainLoop or HypnotizeSelf, and null in every other case, including a null
		/// sim.
		/// </summary>
		private static Hypnotizer GetHypnotizerFromSim(Sim actor)
		{
			if (actor != null && actor.InteractionQueue != null)
			{
				InteractionInstance currentAction = actor.InteractionQueue.GetHeadInteraction();
				if (currentAction is BeHypnotizedMainLoop || currentAction is HypnotizeSelf)
				{
					return currentAction.Target as Hypnotizer;
				}
			}
			return null;
		}

		private static void AddHypnosisInteractions(Sim actor)
		{
			// Removes the same eleven interactions that follow, so every call rebuilds the set
			// from scratch.
			RemoveHypnosisInteractions(actor);
			
			/////// for self hypnotizing
			actor.AddInteraction(SelfAwakeSim.Singleton);
			actor.AddInteraction(SelfWakeRefreshedSim.Singleton);
			////// making others do phenonmenon
			actor.AddInteraction(MakeAwakeSim.Singleton);
			actor.AddInteraction(MakeWakeRefreshedSim.Singleton);
			
			actor.AddInteraction(MakeWetSim.Singleton);
			actor.AddInteraction(MakeActLikeChickenSim.Singleton);
			actor.AddInteraction(MakeDanceSim.Singleton);
			actor.AddInteraction(MakeWeightliftSim.Singleton);
			actor.AddInteraction(MakeAirGuitarSim.Singleton);
			actor.AddInteraction(MakeKissSim.Singleton);
			actor.AddInteraction(MakeUninhibitedSim.Singleton);
		}

		private static void RemoveHypnosisInteractions(Sim actor)
		{
			actor.RemoveInteractionByType(SelfAwakeSim.Singleton);
			actor.RemoveInteractionByType(SelfWakeRefreshedSim.Singleton);
			actor.RemoveInteractionByType(MakeAwakeSim.Singleton);
			actor.RemoveInteractionByType(MakeWakeRefreshedSim.Singleton);
			actor.RemoveInteractionByType(MakeWetSim.Singleton);
			actor.RemoveInteractionByType(MakeActLikeChickenSim.Singleton);
			actor.RemoveInteractionByType(MakeDanceSim.Singleton);
			actor.RemoveInteractionByType(MakeWeightliftSim.Singleton);
			actor.RemoveInteractionByType(MakeAirGuitarSim.Singleton);
			actor.RemoveInteractionByType(MakeKissSim.Singleton);
			actor.RemoveInteractionByType(MakeUninhibitedSim.Singleton);
		}

		/// <summary>
		/// Returns false and schedules nothing if either sim is null. Otherwise it sets a 10-minute
		/// alarm on this object that calls the functor, and the alarm is deleted on reset.
		/// </summary>
		private bool DelayedSlap(Sim actor, Sim target)
		{
			if ((actor == null) || (target == null))
				return false;
			SlapMeFunctor cb = new SlapMeFunctor(actor.SimDescription.SimDescriptionId, target.SimDescription.SimDescriptionId);
			AddAlarm(10f, TimeUnit.Minutes, new AlarmTimerCallback(cb.Call), "Delayed slap response", AlarmType.DeleteOnReset);
			return true;
		}

		/// <summary>
		/// Same pattern as DelayedSlap, using FightMeFunctor.
		/// </summary>
		private bool DelayedFight(Sim actor, Sim target)
		{
			if ((actor == null) || (target == null))
				return false;
			FightMeFunctor cb = new FightMeFunctor(actor.SimDescription.SimDescriptionId, target.SimDescription.SimDescriptionId);
			AddAlarm(10f, TimeUnit.Minutes, new AlarmTimerCallback(cb.Call), "Delayed Fight response", AlarmType.DeleteOnReset);
			return true;
		}
		
		/// <summary>
		/// Same pattern, using InsultFunctor.
		/// </summary>
		private bool DelayedInsult(Sim actor, Sim target)
		{
			if ((actor == null) || (target == null))
				return false;
			InsultFunctor cb = new InsultFunctor(actor.SimDescription.SimDescriptionId, target.SimDescription.SimDescriptionId);
			AddAlarm(10f, TimeUnit.Minutes, new AlarmTimerCallback(cb.Call), "Delayed Fight response", AlarmType.DeleteOnReset);
			return true;
		}
		#endregion

		#region Test Functions
		/// <summary>
		/// True only when a's head interaction is a HypnosisInteractionBase and a is the sim
		/// GetHypnotizedSim picks, which is the first match in ActorsUsingMe.
		/// </summary>
		private bool SelfHypnosisWakeTest(Sim a)
		{
			if (a.InteractionQueue != null && a.InteractionQueue.GetHeadInteraction() is HypnosisInteractionBase && a == GetHypnotizedSim())
			{
				return true;
			}
			else { return false; }
		}

		/// <summary>
		/// Rejects a when the parent is an IShowController, when a is not human, or when a's age
		/// flags share no bit with the mask 120.
		/// </summary>
		public bool GiveCommandBaseTest(Sim a)
		{
			if (((Parent is IShowController) || (!a.IsHuman)) || (((int)(a.SimDescription.Age) & 120) == 0))
			{
				return false;
			}

			// Only give commands if there is a hypnotized person and the hypnotized person is 
			// not the same person as the hypnotizer.
			Sim hypnotizedSim = GetHypnotizedSim();
			// Needs a hypnotized sim other than a whose current interaction, not only its head
			// interaction, is a HypnosisInteractionBase.
			if ((hypnotizedSim != null) && (hypnotizedSim != a) && hypnotizedSim.InteractionQueue.GetCurrentInteraction() is HypnosisInteractionBase)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// On top of the base command test, the hypnotized sim must have a Bladder motive and be
		/// neither Frankenstein nor Mummy occult.
		/// </summary>
		private bool WetSelfTest(Sim a)
		{
			if (GiveCommandBaseTest(a))
			{
				Sim hypnotizedSim = GetHypnotizedSim();
				if ((hypnotizedSim != null) && hypnotizedSim.Motives.HasMotive(CommodityKind.Bladder))
				{
					if ((!(hypnotizedSim.OccultManager.HasOccultType(OccultTypes.Frankenstein))) && (!(hypnotizedSim.OccultManager.HasOccultType(OccultTypes.Mummy))))
					{
						{
							return true;
						}
					}
				}
				return false;
			}
			return false;
		}

		private bool StealKissTest(Sim a)
		{
			// The lookup happens before the base test, but hypnotizedSim is only dereferenced
			// after GiveCommandBaseTest returns true, which needs it non-null.
			Sim hypnotizedSim = GetHypnotizedSim();
			if (GiveCommandBaseTest(a))
			{
				// Different ages are allowed unless one of the two is a child. Example: child with
				// adult gives false, while adult with elder passes this check.
				if ((a.SimDescription.Age != hypnotizedSim.SimDescription.Age))
				{
					if ((a.SimDescription.Age == CASAgeGenderFlags.Child) || (hypnotizedSim.SimDescription.Age == CASAgeGenderFlags.Child))
					{
						return false;
					}
				}
				// Related sims in the same non-null household are refused; unrelated housemates
				// pass.
				if (a.Household == hypnotizedSim.Household && a.Household != null && a.IsRelated(hypnotizedSim)) 
				{
					// DOn't kiss family, socially inept, but not that bad, no matter how hypnotized.
					return false;
				}
				return true;
			}
			return false;
		}
		#endregion

		#region NEW BUFFS

		/// <summary>
		/// For this buff, we need to remove it when the actor's InteractionQueue no
		/// longer contains BeHypnotizedMainLoop or SelfHypnosis
		/// </summary>
		public class HypnotizedBuffStore : Buff
		{
			public const ulong kGuid = 0x9A781A5B47343CC2;

			public HypnotizedBuffStore(Buff.BuffData info) : base(info)
			{}

			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				Sim owner = bm.Actor;
				// Add a listener to the actor's interaction queue for when it changes
				owner.InteractionQueue.QueueChanged += delegate { OnAQChanged(owner); };
				AddHypnosisInteractions(owner);
				base.OnAddition(bm, bi, travelReaddition);
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				RemoveHypnosisInteractions(bm.Actor);
				base.OnRemoval(bm, bi);
			}

			/// <summary>
			/// Skips destroyed or null owners. The single &amp; evaluates both tests, and the buff
			/// is removed only when the head interaction is neither BeHypnotizedMainLoop nor
			/// HypnotizeSelf.
			/// </summary>
			private static void OnAQChanged(Sim owner)
			{
				if (owner == null || owner.HasBeenDestroyed)
				{
					return;
				}
				if(!(owner.InteractionQueue.GetHeadInteraction() is BeHypnotizedMainLoop) 
					& !(owner.InteractionQueue.GetHeadInteraction() is HypnotizeSelf))
				{
					owner.BuffManager.RemoveElement(kGuid);
				}
			}
		}

		/// <summary>
		/// Buff identified by its own kGuid; its addition and removal overrides only defer to Buff.
		/// </summary>
		public class AwakeRefreshedBuffStore : Buff
		{
			public const ulong kGuid = 0x9A781A5B47343CC3;

			public AwakeRefreshedBuffStore(Buff.BuffData info)
				: base(info)
			{
			}

			public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
			{
				base.OnAddition(bm, bi, travelReaddition);
			}

			public override void OnRemoval(BuffManager bm, BuffInstance bi)
			{
				base.OnRemoval(bm, bi);
			}

			public void OnBuffsChanged()
			{
				
			}
		}

		#endregion
	}
}
