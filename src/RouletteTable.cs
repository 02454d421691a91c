using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Localization;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects.Tables;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Store.Objects
{
	[RuntimeExport()]
	public class RouletteTable : Desk, ICantBeDetonated
	{
		// Misc Variables
		
		// GUID for proper store object
		
		const UInt64 kGamblingSkillStoreGUID = 0xC471A2;
		
		// Version Localization string.
		static readonly string sLocalizationKey = typeof(RouletteTable).Namespace.Substring(6).Replace('.', '/') + "/RouletteTable";
		
		protected const string kActorName = "Roulettetable";
		
		// Positions for players at the table.
		static public Slot[] kPlayerSlots =
		new Slot[] {
			Slot.ContainmentSlot_0,
			Slot.ContainmentSlot_1,
			Slot.ContainmentSlot_2,
			Slot.ContainmentSlot_3,
		};

		// Names of below state machine actions
		static public string[] kSlotNames =
		new string[] {
			"Action_0",
			"Action_1",
			"Action_2",
			"Action_3",
		};

		// Animation states to use for each position.
		static public string[] kSlotStates =
		new string[] {
			"expert",
			"normal",
			"novice",
			"poor",
			"skilled",
		};
		
		// Maximum number of simultaneous players playing at the table.
		const int kNumPlayers = 4;
		
		// Start to see the ball bounce around the state machine event when spinning the roulette wheel.
		const int kShowBallEvent = 250;

		// struct for storing which chair each player has.
		static public int[] kPreferredSlots = new int[] { 2, 0, 3, 1 };

		// Different buy-in amounts.
		
		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing low stakes.")]
		private static int kLowStakes = 100;
		
		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing medium stakes.")]
		private static int kMediumStakes = 500;
		
		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
		private static int kHighStakes = 1000;
		
		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
		private static int kMegaStakes = 10000;

		// Roulette base winning odds based on skill level.
		[Tunable, TunableComment("Roulette base winning odds based on skill level.  Will be normalized and randomized, so they are approximate")]
		private static float[] kWinningOdds = new float[]  {19f, 29f, 41f, 45f, 55f, 70f, 75f, 80f, 82f, 87f, 92f};
		
		// Multiplier for big bet.
		[Tunable, TunableComment("Multiplier for big bets")]
		private static float kBetMax = 1.5f;
		
		// Multiplier for small bet.
		[Tunable, TunableComment("Multiplier for small bets")]
		private static float kBetMin = 0.8f;
		
		// Gambling skill gain per sim minute.
		[Tunable, TunableComment("Rate gambling skill increases every sim minute.  GPE Default: 30")]
		private static float kGamblingGainPerSimMinute = 30;
		
		// Minutes to play roulette before leaving if still winning.
		[Tunable, TunableComment("Minutes to play before being done, barring stress exits")]
		private static float kMinutesToPlay = 360;

		// Chance to hack the roulette table.
		[Tunable, TunableComment("Percent of time hacking table results in better results")]
		private static float kChanceOfGoodHack = 60;

		// Minutes roulette table is hacked for
		[Tunable, TunableComment("Duration of hack in sim minutes.  GPE Default 1440 = 1 sim day")]
		private static float kHackDuration = 60 * 24;

		// Maximum distance to stand when watching the table.
		[Tunable, TunableComment("Maximum meters away to stand to watch the table")]
		private static float kWatchRadius = 2f;
		
		// Minutes to watch before cheering or harassing.
		[Tunable, TunableComment("Minutes to watch before cheering or harassing.  ")]
 		static float kWatchTimeBeforeRecting = 10;

		// Increase or decrease win odds for lucky or unlucky buffs.
		[Tunable, TunableComment("Odds increase/decrease for lucky/unlucky sims")]
		private static float kOddsChangeForLuckySims = 5;

		// Increase or decrease odds for hacked table.
		[Tunable, TunableComment("Odds increase/decrease for hacked table")]
		private static float kOddsChangeForHackedTable = 5;

		// Mood party score effects when winning
		[Tunable, TunableComment("Party score change when someone wins a hand")]
		private static float kMoodPartyScoreModifier = 1f;

		// Social motive increase when playing with other sims.
		[Tunable, TunableComment("Social motive increase when used with another sim")]
		private static float kSocialGain = 100f;

		// Chance of getting electrocuted while hacking.
		[Tunable, TunableComment("Odds of getting electrocuted while hacking")]
		private static float kChanceOfShock = 20f;

		// Chance to fail hacking the table to sabotage it for all the sims playing.
		[Tunable, TunableComment("Percent of time sabotage table fails")]
		private static float kChanceOfFailedSabotage = 30;

		// Increase win odds for lucky coin
		[Tunable, TunableComment("Odds increase when holding a lucky coin")]
		private static float kOddsChangeForLuckyCoin = 20f;
		
		public bool IsDealerActive
		{
			get { return mDealerFunction != null; }
		}

		public override SurfacePair Surface
		{
			get 
			{ 
				// All tables share one static surface add-on.
				return new SurfacePair(mDeskSurfaceAddon, this);
			}
		}

		private Sim[] mPlayers = new Sim[kNumPlayers];
		private Sim[] mPlayersToAdd = new Sim[kNumPlayers];
		private Sim[] mPlayersToRemove = new Sim[kNumPlayers];

		protected static SurfaceAddOn mDeskSurfaceAddon = new SurfaceAddOn();
		
		/// <summary>
		/// Filled by SetupRound each round, indexed by slot. HandResult.None marks an empty slot.
		/// </summary>
		HandResult[] mWinLossForRound = new HandResult[kNumPlayers];

		private OneShotFunction mDealerFunction = null;
		
		private StateMachineClient mStateMachine = null;

		// GUID for real ball rolling at table.
		private ObjectGuid mRouletteBall = ObjectGuid.InvalidObjectGuid;

		// Which landed color the roulette ball has.
		private BallLandingColor mLandingColor = BallLandingColor.Red;

		/// <summary>
		/// Chip props owned by players' interactions, keyed by their own guid, destroyed if the
		/// table cleans up.
		/// </summary>
		SortedDictionary<ObjectGuid, ObjectGuid> mInteractionChips = new SortedDictionary<ObjectGuid, ObjectGuid>();
		
		// How the table has been hacked or not.
		HackType mCurrentHack = HackType.None;
		
		// Eye anim for hacked table.
		private VisualEffect mVisualEffectHackEyes = null;
		
		// Eye anim for sabotaged table.
		private VisualEffect mVisualEffectSabotageEyes = null;
		
		public enum BallLandingColor
		{
			Red,
			Black,
		}

		public enum HandResult
		{
			None,
			Win,
			Loss,
		}
		
		public enum HackType
		{
			None,
			Good,
			Bad,
		}
		
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		#region Overrides
		
		public override void OnCreation()
		{
			base.OnCreation();
		}
		
		public override void OnStartup()
		{
			base.OnStartup();
			
			AddInteraction(RouletteTable.PlayRoulette.SingletonNoMoney);
			AddInteraction(RouletteTable.PlayRoulette.SingletonMegaStake);
			AddInteraction(RouletteTable.PlayRoulette.SingletonHighStake);
			AddInteraction(RouletteTable.PlayRoulette.SingletonMedStake);
			AddInteraction(RouletteTable.PlayRoulette.SingletonLowStake);
			AddInteraction(RouletteTable.HackTable.Singleton);
			AddInteraction(RouletteTable.WatchTable.Singleton);
			
			SetGeometryState("panelOn");
		}
		
		protected override void DoReset(ResetInformation resetInformation)
		{
			base.DoReset(resetInformation);
			Cleanup();
			RemoveHackedEyesEffect();
			RemoveSabotagedEyesEffect();
		}
		
		public override void Dispose()
		{
			Cleanup();
			RemoveHackedEyesEffect();
			RemoveSabotagedEyesEffect();
			base.Dispose();
		}

		public void Cleanup()
		{
			if (mDealerFunction != null)
			{
				mDealerFunction.Destroy();
				mDealerFunction = null;
			}
			if (mStateMachine != null)
			{
				mStateMachine.Dispose();
				mStateMachine = null;
			}
			
			for (int i = 0; i < kNumPlayers; ++i)
			{
				mPlayersToAdd[i] = null;
				mPlayersToRemove[i] = null;
				mPlayers[i] = null;
			}
			
			foreach(KeyValuePair<ObjectGuid, ObjectGuid> pair in mInteractionChips)
			{
				GameObject go = GameObject.GetObject(pair.Key);
				
				if (go != null)
				{
					go.Destroy();
				}
			}
			mInteractionChips.Clear();
			DestroyRouletteBall();
			
			SetGeometryState("panelOn");
		}

		public override bool IsObjectInFrontOfMe(IGameObject gameObject)
		{
			ChairDining go = gameObject as ChairDining;
			
			if (go == null)
			{
				return false;
			}
			RouletteTable goParent = go.Parent as RouletteTable;
			return (goParent == this);
		}

		public override Vector3[] GetFirePositions()
		{
			return new Vector3[] { PositionOnFloor };
		}
			
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			Cleanup();			
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}
		#endregion

		/// <summary>
		/// Play the eye effect for the table that has been hacked into winning more often.
		/// </summary>
		public void StartHackedEyesEffect()
		{
			if (mVisualEffectHackEyes == null)
			{
				mVisualEffectHackEyes = VisualEffect.Create("store_gamblingRoulette_eyesHack");
				
				mVisualEffectHackEyes.ParentTo(this, (Slot)0x318A282D);
				
				mVisualEffectHackEyes.Start();
			}
		}
		
		public void RemoveHackedEyesEffect()
		{
			if (mVisualEffectHackEyes != null)
			{
				mVisualEffectHackEyes.Stop();
				mVisualEffectHackEyes.Dispose();
				mVisualEffectHackEyes = null;
			}
		}

		/// <summary>
		/// Play the eye effect for the table that has been hacked into losing more often.
		/// </summary>
		public void StartSabotagedEyesEffect()
		{
			if (mVisualEffectSabotageEyes == null)
			{
				mVisualEffectSabotageEyes = VisualEffect.Create("store_gamblingRoulette_eyesSabotage");
				
				mVisualEffectSabotageEyes.ParentTo(this, (Slot)0x318A282D);
				
				mVisualEffectSabotageEyes.Start();
			}
		}
		
		public void RemoveSabotagedEyesEffect()
		{
			if (mVisualEffectSabotageEyes != null)
			{
				mVisualEffectSabotageEyes.Stop();
				mVisualEffectSabotageEyes.Dispose();
				mVisualEffectSabotageEyes = null;
			}
		}
		
		/// <summary>
		/// Destroy the real visible roulette ball to spin around the table.
		/// </summary>
		void DestroyRouletteBall()
		{
			GameObject go = GameObject.GetObject(mRouletteBall);
			
			if (go != null)
			{
				go.SetOpacity(0, 0);
				go.UnParent();
				go.Destroy();
			}
		}
		
		/// <summary>
		/// Show the real visible roulette ball to spin around the table.
		/// Normally it is invisible, and only turned visible at certain parts
		/// of the animation.
		/// </summary>
		void ShowRouletteBall()
		{
			GameObject go = GameObject.GetObject(mRouletteBall);
			
			if (go != null)
			{
				go.SetOpacity(1, 0);
			}
		}
		
		/// <summary>
		/// Hide the real visible roulette ball to spin around the table.
		/// </summary>
		void HideRouletteBall()
		{
			GameObject go = GameObject.GetObject(mRouletteBall);
			
			if (go != null)
			{
				go.SetOpacity(0, 1);
			}
		}
	
		/// <summary>
		/// Find an empty chair to play at the roulette table.
		/// If the given chair already stands at the table, its slot is returned.
		/// </summary>
		/// <param name="bForceSomeoneOut">Unused.</param>
		/// <param name="chairOut">Chair the Sim is sitting in, if any.  Set to the picked chair
		/// when a free chair is found.</param>
		/// <returns>The found spot to send a Sim to.</returns>
		private Slot PickChairSlot(bool bForceSomeoneOut, ref ChairDining chairOut)
		{
			List<int> indices = new List<int>(kNumPlayers);
			List<ChairDining> chairs = new List<ChairDining>(kNumPlayers);
			
			// A Sim already seated at this table keeps its own chair, even though that chair
			// counts as being used.
			if (chairOut != null)
			{
				// Make sure we don't pick an already taken chair.
				foreach (int i in kPreferredSlots)
				{
					ChairDining currentChair = GetContainedObject(kPlayerSlots[i]) as ChairDining;
					if (currentChair == chairOut)
					{
						// Return the chair they came from.
						return kPlayerSlots[i];
					}
				}
			}
			
			foreach (int i in kPreferredSlots)
			{
				ChairDining chair = GetContainedObject(kPlayerSlots[i]) as ChairDining;
				if (chair != null && (chair.BeingUsed == false))
				{
					chairs.Add(chair);
					indices.Add(i);
				}
			}
			
			if (indices.Count > 0)
			{
				// RandomUtil.GetInt takes an inclusive upper bound here, so every free chair in
				// preferred order can be chosen.
				int result = RandomUtil.GetInt(0, indices.Count-1);
				chairOut = chairs[result];
				// Return the chair they are to sit in.
				return kPlayerSlots[indices[result]];
			}
			return Slot.None;
		}

		/// <summary>
		/// Brings up the actor StateMachine so that the correct
		/// setups are in place for animations.
		/// </summary>
		void AcquireTreeStateMachine()
		{
			// Setup state machine for all public state animations.
			if (mStateMachine == null && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				mStateMachine = StateMachineClient.Acquire(ObjectId, "roulette_store");
				mStateMachine.SetActor(kActorName, this);
				mStateMachine.EnterState(kActorName, "EnterDealer");
				mRouletteBall = GlobalFunctions.CreateProp("accessoryRouletteBall", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				mStateMachine.SetPropActor("accessoryRouletteBall", mRouletteBall);
				Animation.ForceAnimation(mRouletteBall, true);
			}
			else
			{
				// Re-setup.
				mStateMachine.SetActor(kActorName, this);
			}
		}

		/// <summary>
		/// Add a player to the roulette table from another sim task.
		/// </summary>
		/// <param name="player">The Sim to add to the roulette table.</param>
		/// <param name="slot">The slot forced to place the Sim at.</param>
		/// <returns>True if Sim added successfully.</returns>
		public bool AddPlayerToTable(Sim player, Slot slot)
		{
			for (int i = 0; i < kPlayerSlots.Length; ++i)
			{
				if (kPlayerSlots[i] == slot)
				{
					// Found slot position.
					if (mPlayersToAdd[i] == null)
					{
						mPlayersToAdd[i] = player;
						return true;
					}
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Remove a Sim from the roulette table.
		/// </summary>
		/// <param name="player">The Sim to remove.</param>
		/// <returns>True if Sim was removed, otherwise false.</returns>
		public bool RemovePlayerFromTable(Sim player)
		{
			for (int i = 0; i < mPlayers.Length; ++i)
			{
				if (mPlayers[i] == player)
				{
					// Removal is deferred to the end of the round so the dealer's wait loops still
					// see this Sim until Cleanup.
					mPlayersToRemove[i] = player;
					return true;
				}
			}
			return false;
		}
        
        /// <summary>
        /// Start playing the game as a job task for the statemachine.
        /// </summary>
		public bool StartDealing()
		{
			// Run calls this only when no dealer is active. A second call would overwrite
			// mDealerFunction while the first job keeps running.
			mDealerFunction = new OneShotFunction(Deal);
			if (mDealerFunction == null)
			{
				return false;
			}
			Simulator.AddObject(mDealerFunction);
			return true;
		}

        /// <summary>
        /// Add all requested Sims to the table
        /// </summary>
		public void AddPendingPlayers()
		{
			for (int i = 0; i < kNumPlayers; i++)
			{
				// Joins take effect only between rounds, at the start of Deal's loop, so a new Sim
				// never enters a round already in progress.
				if (mPlayersToAdd[i] != null)
				{
					mPlayers[i] = mPlayersToAdd[i];
					mPlayersToAdd[i] = null;
				}
			}
		}

        /// <summary>
        /// Remove pending Sims from the table
        /// </summary>
		public void RemovePendingPlayers()
		{
			for (int i = 0; i < kNumPlayers; i++)
			{
				if (mPlayersToRemove[i] != null)
				{
					mPlayers[i] = null;
					mPlayersToRemove[i] = null;
				}
			}
		}

		/// <summary>
		/// This is the house dealer, called as a job on the Roulette table,
		/// allowing the statemachine to run properly.
		/// This will run the animations back and forth between the dealer and
		/// sims playing at this table.  Once no players remain the dealer
		/// exits and the table is cleaned up.
		/// </summary>
		void Deal()
		{
			AcquireTreeStateMachine();
			
			// The loop also runs while Sims are only queued to join, so a table whose last player
			// leaves and a new one joins in the same round keeps its dealer.
			while (HaveActivePlayers())
			{
				// The ball event handler is one-shot, so it is registered again every round before
				// the spin.
				mStateMachine.RequestState(kActorName, "Update Stacks");
				mStateMachine.AddOneShotScriptEventHandler(kShowBallEvent, OnAnimationEvent);
				// Get any players that should be added now before the round starts
				AddPendingPlayers();
				// Choose winners and losers, and route them accordingly.
				SetupRound();
				mStateMachine.RequestState(false, kActorName, "Idle");
				// Wait for projected winners and losers to place their hands.
				WaitForPlayersToCompleteAction(PlayRoulette.Action.PlaceBet);
				
				mStateMachine.RequestState(kActorName, "Spin Marble");
				// Every slot is handed its Won or Lost action before waiting. Empty slots are
				// skipped inside RunPlayerFinalAction.
				for (int i = 0; i < kPlayerSlots.Length; ++i)
				{
					RunPlayerFinalAction(i);
				}
				
				// Wait for all players to finish their final action.
				while (!ActionsAreComplete())
				{
					Simulator.Sleep(1);
				}
				HideRouletteBall();
				// These two calls use "RouletteTable" as the actor name, while the rest of the
				// state machine uses kActorName.
				mStateMachine.RequestState("RouletteTable", "Clear Table");

				WaitForPlayersToCompleteAction(PlayRoulette.Action.Cleanup);
				// Remove requested Sims to the table
				RemovePendingPlayers();
			}
			// Done
			mStateMachine.RequestState("RouletteTable", "ExitDealer");
			if (HaveActivePlayers())
			{
				// A Sim queued to join during the exit animation; start a fresh round of dealing for it.
				mStateMachine.Dispose();
				mStateMachine = null;
				DestroyRouletteBall();
				Deal();
				return;
			}
			// After the last player leaves, the dealer tears everything down. This includes
			// nulling mDealerFunction, so the next player's Run starts a fresh dealer.
			Cleanup();
		}
		
		private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
		{
			if (smc != null && evt != null && evt.EventId == kShowBallEvent)
			{
				ShowRouletteBall();
			}
		}

        /// <summary>
        /// Have the Sim process the logic based off the latest run through
        /// of the dealer animation.
        /// </summary>
		private static void SetPlayerAction(Sim sim, PlayRoulette.Action playerAction)
		{
			if (playerAction != PlayRoulette.Action.None)
			{
				PlayRoulette currentPlayRoulette = sim.InteractionQueue.GetCurrentInteraction() as PlayRoulette;
				
				if (currentPlayRoulette == null)
				{
					return;
				}
				currentPlayRoulette.SetPlayerAction(playerAction);
			}
		}
		
		/// <summary>
		/// Called at the end of dealing to get the sim to react to the dealer's outcome.
		/// Sims that won play the win, the others play the loss.
		/// </summary>
		/// <param name="i">The player index</param>
		private void RunPlayerFinalAction(int i)
		{
			Sim player = mPlayers[i];
			if (player != null)
			{
				PlayRoulette.Action action = PlayRoulette.Action.None;
				HandResult handResult = mWinLossForRound[i];
				if (handResult == HandResult.Win)
				{
					action = PlayRoulette.Action.Won;
				}
				else
				{
					action = PlayRoulette.Action.Lost;
				}
				SetPlayerAction(player, action);
			}
		}
		
        /// <summary>
        /// If we have active players at the table return true.
        /// </summary>
		private bool HaveActivePlayers()
		{
			foreach (Sim player in mPlayers)
			{
				if (player != null)
				{
					return true;
				}
			}
			
			foreach (Sim player in mPlayersToAdd)
			{
				if (player != null)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Get the Sim's gambling skill level, or 0 without the skill.
		/// </summary>
		public int GetPlayerSkillLevel(Sim sim)
		{
			Skill skill = sim.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
			if (skill != null)
			{
				return skill.SkillLevel;
			}
			return 0;
		}
		
        /// <summary>
        /// Find the table index of the player, or 0 if not found.
        /// </summary>
		public int FindPlayerIndex(Sim player)
		{
			for (int i = 0; i < kNumPlayers; ++i)
			{
				if (mPlayers[i] == player)
				{
					return i;
				}
			}
			// A Sim not at the table maps to index 0, so callers read slot 0's round result for
			// it.
			return 0;
		}

		private string GetBetChoice(Sim actor)
		{
			// Relies on the actor being seated, because FindPlayerIndex falls back to slot 0.
			int playerIndex = FindPlayerIndex(actor);
			// Winners are given the bet that matches the landing colour. Losers get either the
			// opposite colour or "novice" at random, so they never match.
			if (mWinLossForRound[playerIndex] == HandResult.Win)
			{
				// Sims pick who they want to win will win.
				if (mLandingColor == BallLandingColor.Red)
				{
					return "normal";
				}
				else
				{
					return "expert";
				}
			}
			else
			{
				// Sims accidently bet on who can't win will lose.
				if (RandomUtil.CoinFlip())
				{				
					if (mLandingColor == BallLandingColor.Black)
					{
						return "normal";
					}
					else
					{
						return "expert";
					}
				}
				else
				{
					return "novice";
				}
			}
		}
		
		bool IsTableHacked()
		{
			return mCurrentHack != HackType.None;
		}
		
		private void SetupRound()
		{
			// GetInt(1) returns 0 or 1, so each colour is picked with even chance. The cast
			// depends on Red being 0 and Black being 1.
			mLandingColor = (BallLandingColor) RandomUtil.GetInt(1);
			if (mLandingColor == BallLandingColor.Black)
			{
				mStateMachine.SetParameter("BetChoice", "expert");
			}
			else
			{
				mStateMachine.SetParameter("BetChoice", "normal");
			}

			float[] winningOdds = new float[kNumPlayers];
			for (int i = 0; i < kNumPlayers; ++i)
			{
				mWinLossForRound[i] = HandResult.None;
				if (mPlayers[i] != null) {
					float oddsBonus = 0;
					PlayRoulette pbi = mPlayers[i].InteractionQueue.GetCurrentInteraction() as PlayRoulette;
					if (pbi != null)
					{
						oddsBonus = pbi.GetOddsBonus();
					}
					int skillLevel = GetPlayerSkillLevel(mPlayers[i]);
					try
					{
						// Skill levels past the end of kWinningOdds throw here and are swallowed,
						// leaving the base odds at 0 so only the bonus counts. With the 11 entries
						// shown, levels 0 to 10 are covered.
						winningOdds[i] = kWinningOdds[skillLevel];
					}
					catch{}
					winningOdds[i] += oddsBonus;
	
					// The odds are a percent chance. For example, skill level 3 gives 45, and a
					// lucky buff plus a good hack adds 5 + 5, for 55 percent. A lucky coin on top
					// adds 20, for 75.
					if (RandomUtil.RandomChance(winningOdds[i]))
					{
						mWinLossForRound[i] = HandResult.Win;
					}
					else
					{
						mWinLossForRound[i] = HandResult.Loss;
					}
				}
			}
		}

        /// <summary>
        /// Wait for all players at here to finish the current action
        /// being asked by the dealer
        /// </summary>
        /// <param name="action">The action to complete.</param>
        private void WaitForPlayersToCompleteAction(PlayRoulette.Action action)
		{
			foreach (Sim player in mPlayers)
			{
				if (player != null)
				{
					PlayRoulette pbi = player.InteractionQueue.GetCurrentInteraction() as PlayRoulette;
					if (pbi != null)
					{
						pbi.SetPlayerAction(action);
					}
				}
			}
			while (!ActionsAreComplete())
			{
				Simulator.Sleep(1);
			}
		}
		
		/// <summary>
		/// This is used in wait when loops to check if the chosen action is complete.
		/// It will return the false if someone isn't finished, at which point we just
		/// wait a frame and try again.
		/// </summary>
		private bool ActionsAreComplete()
		{
			foreach (Sim player in mPlayers)
			{
				if (player != null)
				{
					PlayRoulette pbi = player.InteractionQueue.GetCurrentInteraction() as PlayRoulette;
					if (pbi != null && pbi.PlayerHasAction())
					{
						return false;
					}
				}
			}
			
			
			return true;
		}
		
		void DoHackTable(bool isGoodHack)
		{
			// A hack already in place blocks a new one until its alarm runs ResetHack. The alarm
			// is never persisted, so the hack is not restored after a load.
			if (IsTableHacked())
			{
				// Eliminate stacking of hacks.
				return;
			}
			if (isGoodHack)
			{
				mCurrentHack = HackType.Good;
			}
			else
			{
				mCurrentHack = HackType.Bad;
			}
			
			if (isGoodHack)
			{
				StartHackedEyesEffect();
			}
			else
			{
				StartSabotagedEyesEffect();
			}
			AddAlarm(kHackDuration, TimeUnit.Minutes, ResetHack, "Timer to reset blackjack table hack", AlarmType.NeverPersisted);
		}
		
		void ResetHack()
		{
			mCurrentHack = HackType.None;
			RemoveHackedEyesEffect();
			RemoveSabotagedEyesEffect();
		}
		
		/// <summary>
		/// Looking for a lucky coin in their inventory.
		/// </summary>
		/// <param name="actor">The actor</param>
		private bool SimHasLuckyCoin(Sim actor)
		{
			foreach (GameObject tempObject in actor.Inventory.GetTopStackItems())
			{
				if ((tempObject != null) && tempObject.ObjectInstanceName.Contains("LuckyCoin"))
				{
					return true;
				}
			}
			return false;
		}
		
		#region Tones and Chips

		/// <summary>
		/// The aggressive strategy to playing chasing a win.
		/// As opposed to the conservative betting strategy.
		/// </summary>
		public class PlayAggressivelyTone : Tone
		{
			public override string Name()
			{
				return LocalizeString(false, "PlayAggressivelyToneName", null);
			}

			public override string Description()
			{
				return LocalizeString(false, "PlayAggressivelyToneDescription", null);
			}
		}
		
		/// <summary>
		/// The cautious less flamboyant way to playing a game
		/// of Roulette at the table of choice.
		/// </summary>
		public class PlayConservativelyTone : Tone
		{
			public override string Name()
			{
				return LocalizeString(false, "PlayConservativelyToneName", null);
			}

			public override string Description()
			{
				return LocalizeString(false, "PlayConservativelyToneDescription", null);
			}
		}

		#endregion

        /// <summary>
        /// Sets up the play roulette interaction
        /// </summary>
		public sealed class PlayRoulette : Interaction<Sim, RouletteTable>
		{
			/// <summary>
			/// Which action (state transition) this Sim is asking of the dealer.
			/// These will be in sequence, expecting all players to carry out the current
			/// action by the dealer before moving on.
			/// </summary>
			public enum Action
			{
				None,
				PlaceBet,
				Deal,
				Lost,
				Won,
				Cleanup
			}

			/// <summary>
			/// Allows Sims to play.
			/// </summary>
			public sealed class Definition : InteractionDefinition<Sim, RouletteTable, PlayRoulette>
			{
				// Buy-in price for this mode of play at the table.
				public int mStakes = 0;

				public bool mSkipPostureCheck = false;
				public bool mNotForMoney= false;
				
				protected override bool Test(Sim actor, RouletteTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (mStakes == 0)
					{
						if (target.LotCurrent != null && target.LotCurrent.IsResidentialLot == false)
						{
							// Not for free play at the wrong lots.
							return false;
						}
					}
					else
					{
						if (actor.SimDescription.TeenOrBelow)
						{
							// Teens and below can't gamble.
							return false;
						}
					}
					if (isAutonomous)
					{
						if (actor.HasTrait((TraitNames)0xB82D0015B92942F0))
						{
							return false;
						}
					}
					
					ChairDining chairOut = actor.Posture == null ? null : actor.Posture.Container as ChairDining;
					Slot chairSlot = target.PickChairSlot(isAutonomous, ref chairOut);
					if (chairSlot == Slot.None)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(actor.IsFemale, "NoChairsTooltip", actor));
						return false;
					}
					
					if (actor.FamilyFunds < mStakes)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(actor.IsFemale, "NotEnoughMoney", actor));
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, RouletteTable target, InteractionObjectPair iop)
				{
					PlayRoulette pbi = actor.InteractionQueue.GetCurrentInteraction() as PlayRoulette;

					if (mStakes == 0)
					{
						return LocalizeString(actor.IsFemale, "NotForMoney");
					}
					else
					{
						if (pbi == null)
						{
							return LocalizeString(actor.IsFemale, "RouletteStakes", mStakes);
						}
						else
						{
							return LocalizeString(actor.IsFemale, "RouletteStakesWithFunds", mStakes, pbi.mFunds);
						}
					}
				}

				public override string[] GetPath(bool isFemale)
				{
					return mMenuPath;
				}
				
				public string[] mMenuPath = new string[0];

				public Definition() : base() { }
				public Definition(string path, int stakes) : base()
				{
					if (path != null)
					{
						mMenuPath = new string[1] { path };
					}
					mStakes = stakes;
				}
			}

			public static readonly InteractionDefinition SingletonNoMoney = new Definition(LocalizeString(false, "PlayRoulette") + Localization.Ellipsis, 0);
			public static readonly InteractionDefinition SingletonMegaStake = new Definition(LocalizeString(false, "PlayRoulette") + Localization.Ellipsis, kMegaStakes);
			public static readonly InteractionDefinition SingletonHighStake = new Definition(LocalizeString(false, "PlayRoulette") + Localization.Ellipsis, kHighStakes );
			public static readonly InteractionDefinition SingletonMedStake = new Definition(LocalizeString(false, "PlayRoulette") + Localization.Ellipsis, kMediumStakes);
			public static readonly InteractionDefinition SingletonLowStake = new Definition(LocalizeString(false, "PlayRoulette") + Localization.Ellipsis, kLowStakes);

			ObjectGuid mStacksGuid = ObjectGuid.InvalidObjectGuid;
			ObjectGuid mChipGuid = ObjectGuid.InvalidObjectGuid;
			ObjectGuid mRakeGuid = ObjectGuid.InvalidObjectGuid;
			// The players current poised action, used to communicate via events the next
			// action the player will do after the dealer indicates it is okay for hands to do
			// so by exiting the current StateMachine batch.
			private Action mMyAction;
			// The table slot this Sim is playing at.
			private Slot mMySlot;

			// Buy in and winnings
			int mFunds;

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				List<Tone> tones = new List<Tone>();
				tones.Add(new PlayConservativelyTone());
				tones.Add(new PlayAggressivelyTone());
				SetAvailableTones(tones);
				
				base.Init(ref parameters);
			}
			
			public bool SetPlayerAction(Action action)
			{
				// Only one pending action is held at a time. A second request is refused rather
				// than overwriting the first, and the dealer's wait loops rely on this until the
				// player clears it.
				if (mMyAction != Action.None)
				{
					// No correcting race conditions here to ensure we don't lose playerActions.
					return false;
				}
				mMyAction = action;
				
				// Get hands off doing whatever they are doing now.
				UpdateLoop();
				return true;
			}
			
			public bool PlayerHasAction()
			{
				return mMyAction != Action.None;
			}

			private void MyAnimateSim(string animation)
			{
				base.AnimateSim(animation);
			}
			
			public override string DefaultToneText
			{
				get
				{
					return LocalizeString(Actor.IsFemale, "PlayNormallyToneName", null);
				}
			}

			public override string DefaultToneDescription
			{
				get
				{
					return LocalizeString(Actor.IsFemale, "PlayNormallyToneDescription", null);
				}
			}

			protected override bool Run()
			{
				bool success = false;
					
				// Route to a chair at the table.
				ChairDining chairOut = Actor.Posture == null ? null : Actor.Posture.Container as ChairDining;
				// A Sim already seated at this table reuses its slot and skips routing.
				if (chairOut != null && chairOut != null && chairOut.Parent == Target)
				{
					mMySlot = GetChairSlot(chairOut);
				}
				else
				{
					// We are not sitting at the table, route our Sim to a chair.
					Slot chairSlot = Target.PickChairSlot(!Autonomous, ref chairOut);
					if (chairSlot == Slot.None || chairOut == null)
					{
						return false;
					}
					
					InteractionInstance sit = Sims3.Gameplay.InteractionsShared.Sit.Singleton.CreateInstance(chairOut, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer);
					success = sit.RunInteraction();
					
					// After a failed sit, the Sim waits briefly and picks again, clearing chairOut
					// so a different free chair can be chosen.
					if (!success)
					{
						// Try one more time.
						Simulator.Sleep(10);
															
						chairOut = null;
						chairSlot = Target.PickChairSlot(!Autonomous, ref chairOut);
						if (chairSlot == Slot.None || chairOut == null)
						{
							return false;
						}
				
						sit = Sims3.Gameplay.InteractionsShared.Sit.Singleton.CreateInstance(chairOut, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer);
						success = sit.RunInteraction();
				
						if (!success)
						{
							return false;
						}
					}
					mMySlot = chairSlot;
				}

				if (chairOut.ChairState == (ChairDining.State)1)
				{
					ChildUtils.SetPosturePrecondition(this, (CommodityKind)0x040F3D23, new CommodityKind[] { (CommodityKind)0x050F3D39, (CommodityKind)0x050F3D3B });
					
					// Resolve posture / Untwist for sims twisted in their chair.
					InteractionInstance result = chairOut.GetSitAngleTransition(this);
					
					if (result != null)
					{
						if (result.RunInteraction() == false)
						{
							return false;
						}
					}
				}
				
				Definition definition = InteractionDefinition as Definition;

				if (definition == null)
				{
					return false;
				}

				// Funds are checked again because they may have changed since Test ran.
				if (Actor.FamilyFunds < definition.mStakes)
				{
					return false;
				}

				if (Target.AddPlayerToTable(Actor, mMySlot) == false)
				{
					return false;
				}

				if (!Target.IsDealerActive)
				{
					if (Target.StartDealing() == false)
					{
						return false;
					}
				}
				// The buy-in is charged only after the Sim has joined the table and a dealer is
				// running.
				Actor.ModifyFunds(-definition.mStakes);
				mFunds += definition.mStakes;
				
				if (definition.mStakes == 0)
				{
					// In free play nothing is wagered, because GetWageredFunds divides 0 stakes by
					// 10. The 1 only keeps the funds check in the loop true.
					mFunds = 1;
				}
				
				UpdateCaption = true;
				
				StandardEntry();
				// The player's state machine is separate from the dealer's. The two are kept in
				// step only through mMyAction and the dealer's wait loops.
				mCurrentStateMachine = StateMachineClient.Acquire(Actor, "Roulette_store");

				mCurrentStateMachine.SetActor("x", Actor);
				mCurrentStateMachine.SetActor("chair1", chairOut);

				mCurrentStateMachine.EnterState("x", "EnterPlayer");
				
				mCurrentStateMachine.SetParameter("Practice", definition.mStakes == 0);
				
				String matName = "ChipsP0";
				// Low stakes use the default P0 material. This assumes the tunable stakes all
				// differ.
				if (definition.mStakes == RouletteTable.kHighStakes)
				{
					matName = "ChipsP2";
				}
				if (definition.mStakes == RouletteTable.kMediumStakes)
				{
					matName = "ChipsP1";
				}
				if (definition.mStakes == RouletteTable.kMegaStakes)
				{
					matName = "ChipsP4";
				}
				mStacksGuid = GlobalFunctions.CreateProp("accessoryRouletteChips", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				World.ObjectSetMaterial(mStacksGuid, matName, 0f, true);
				World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
				
				mCurrentStateMachine.SetPropActor("Chips", mStacksGuid);
				
				Animation.ForceAnimation(mStacksGuid, true);
				// Chip props are registered with the table so its Cleanup can destroy them if this
				// interaction never reaches DestroyChips.
				Target.mInteractionChips.Add(mStacksGuid, mStacksGuid);

				mChipGuid = GlobalFunctions.CreateProp("accessoryRouletteBet", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				World.ObjectSetMaterial(mChipGuid, matName, 0f, true);
				World.ObjectSetGeometryVisibilityState(mChipGuid, "ChipStackMed");
				
				mCurrentStateMachine.SetPropActor("Bet", mChipGuid);
				
				Animation.ForceAnimation(mChipGuid, true);
				Target.mInteractionChips.Add(mChipGuid, mChipGuid);
				
				mRakeGuid = GlobalFunctions.CreateProp("accessoryRouletteChips", (ProductVersion)uint.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
				World.ObjectSetMaterial(mRakeGuid, matName, 0f, true);
				World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
				
				mCurrentStateMachine.SetPropActor("ChipsRake", mRakeGuid);

				BeginCommodityUpdates();
				
				Animation.ForceAnimation(mRakeGuid, true);
				Target.mInteractionChips.Add(mRakeGuid, mRakeGuid);
				
				if (Actor.TraitManager.HasElement((TraitNames)0xB82D0015B92942F0))
				{
					SetMotiveMultiplier((CommodityKind)0x010F38DA, -1);
					Actor.PlayReaction((ReactionTypes)0, Target, (ReactionSpeed)4);
				}
				
				if (Actor.HasTrait((TraitNames)0x04C800171BD469D0))
				{
					Actor.BuffManager.AddElementPaused((BuffNames)0x04C80018653F16E0, Origin.None);
					Actor.PlayReaction((ReactionTypes)0, Target, (ReactionSpeed)4);
				}
				
				Skill skill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);
				
				DateAndTime startTime = SimClock.CurrentTime();
				
				do
				{
					// Clearing the action here lets the next SetPlayerAction from the dealer be
					// accepted. DoAction below has already consumed the previous one.
					mMyAction = Action.None;
					Actor.ClearExitReasons();

					base.AnimateSimNoYield("LoopPlay");
					
					success = DoLoop(ExitReason.Default, PlayRouletteCallback, mCurrentStateMachine);

					DoAction();
					
					// Each round walks through PlaceBet, Won or Lost, then Cleanup. Only after
					// Cleanup, or once the dealer has gone, does the Sim grant skill and decide
					// whether to leave.
					if (mMyAction != Action.Cleanup && Target.IsDealerActive)
					{
						continue;
					}
					
					mMyAction = Action.None;
					
					if (skill != null)
					{
						Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, kGamblingGainPerSimMinute * 10f);
					}
					// Keep playing until kMinutesToPlay runs out, stress forces an exit, the funds
					// reach zero, or the player cancels. In free play mFunds is pinned at 1, so
					// running out of funds never ends it.
					if (SimClock.ElapsedTime(TimeUnit.Minutes, startTime) < kMinutesToPlay && !Actor.Motives.StressExitCheck() && mFunds > 0 && Cancelled == false)
					{
						// Play repeatedly until we killed the promised time, lost, won, or we had a bad emotion after a win or loss.
						continue;
					}
					
					break;
				}
				while (true);
				
				Target.RemovePlayerFromTable(Actor);
				
				base.AnimateSimNoYield("LoopPlay");
				base.AnimateSim("ExitPlayer");
				
				EndCommodityUpdates(success);

				if (definition.mStakes != 0)
				{
					// The buy-in was taken at the start, so whatever remains in mFunds is paid
					// back in full. The outcome messages compare it with the stake.
					Actor.ModifyFunds(mFunds);
					if (mFunds < definition.mStakes)
					{
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "LostFunds", Actor, definition.mStakes - mFunds), StyledNotification.NotificationStyle.kGameMessagePositive);
						if (Target.LotCurrent != null && Target.LotCurrent.Household != null && !Target.LotCurrent.Household.Contains(Actor.SimDescription))
						{
							PlumbBob.SelectedActor.ShowTNSIfSelectable(LocalizeString(PlumbBob.SelectedActor.IsFemale, "FamilyGainedFunds", PlumbBob.SelectedActor, definition.mStakes - mFunds), StyledNotification.NotificationStyle.kGameMessageNegative);
							// When the Sim plays on another household's lot, that household
							// receives the net loss.
							Target.LotCurrent.Household.ModifyFamilyFunds(definition.mStakes - mFunds);
						}
						ForceFortuneBuffsOntoPlayer(Actor, (BuffNames)0x04C8001714E6C270);
					}
					else if (mFunds == definition.mStakes)
					{
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "BrokeEven", Actor, mFunds - definition.mStakes), StyledNotification.NotificationStyle.kGameMessageNegative);
					}
					else
					{
						// Need to print this string since we didn't loss nor break even.
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GainedFunds", Actor, mFunds - definition.mStakes), StyledNotification.NotificationStyle.kGameMessageNegative);
						ForceFortuneBuffsOntoPlayer(Actor, (BuffNames)0x04C8001714E6C260);
					}
				}
				
				StandardExit();

				Actor.ClearExitReasons();
				
				DestroyChips();
				return true;
			}
			
			private void DestroyChips()
			{
				GameObject go = GameObject.GetObject(mStacksGuid);
				
				if (go != null)
				{
					go.SetOpacity(0, 0);
					go.UnParent();
					go.Destroy();
					Target.mInteractionChips.Remove(mStacksGuid);
					mStacksGuid = ObjectGuid.InvalidObjectGuid;
				}
				
				go = GameObject.GetObject(mChipGuid);
				
				if (go != null)
				{
					go.SetOpacity(0, 0);
					go.UnParent();
					go.Destroy();
					Target.mInteractionChips.Remove(mChipGuid);
					mChipGuid = ObjectGuid.InvalidObjectGuid;
				}
				go = GameObject.GetObject(mRakeGuid);
				
				if (go != null)
				{
					go.SetOpacity(0, 0);
					go.UnParent();
					go.Destroy();
					Target.mInteractionChips.Remove(mRakeGuid);
					mRakeGuid = ObjectGuid.InvalidObjectGuid;
				}
			}
			
			public override void Cleanup()
			{
				if (!Actor.HasBeenDestroyed)
				{
					Actor.BuffManager.UnpauseBuff((BuffNames)0x04C80018653F16E0);
				}
				Target.RemovePlayerFromTable(Actor);
				DestroyChips();
				base.Cleanup();
			}
			
			public float GetOddsBonus()
			{
				float result = 0;
				
				Tone tone = CurrentTone;
				
				if (Actor.BuffManager.HasLuckyBuff())
				{
					result += kOddsChangeForLuckySims;
				}
				if (Actor.BuffManager.HasUnluckyBuff())
				{
					// Lucky and unlucky buffs each shift the odds by the same amount, so having
					// both cancels out.
					result -= kOddsChangeForLuckySims;
				}
				if (Target.mCurrentHack == RouletteTable.HackType.Bad)
				{
					result -= kOddsChangeForHackedTable;
				}
				else if (Target.mCurrentHack == RouletteTable.HackType.Good)
				{
					result += kOddsChangeForHackedTable;
				}
				
				if (Target.SimHasLuckyCoin(Actor))
				{
					result += kOddsChangeForLuckyCoin;
				}

				return result;
			}
			
			/// <param name="chair">The chair hopefully that we are approved to sit in.</param>
			/// <returns>The sit slot the chair we are able to sit in is in.</returns>
			private Slot GetChairSlot(IGameObject chair)
			{
				foreach (Slot slot in kPlayerSlots)
				{
					if ((this.Target.GetContainedObject(slot) == chair))
					{
						return slot;
					}
				}
				return Slot.None;
			}
			
			private int GetWageredFunds()
			{
				Definition definition = InteractionDefinition as Definition;

				if (definition == null)
				{
					return mFunds;
				}
				
				// Each bet is a tenth of the buy-in, scaled by the tone and capped at the funds
				// left. For example, a 500 buy-in bets 50; the conservative tone bets
				// (int)(50*0.8)=40 and the aggressive tone bets 75.
				int result = definition.mStakes / 10;
				
				Tone tone = CurrentTone;

				if (tone is PlayConservativelyTone)
				{
					result = (int)(result * RouletteTable.kBetMin);
				}
				else if (tone is PlayAggressivelyTone)
				{
					result = (int)(result * RouletteTable.kBetMax);
				}
				
				if (result > mFunds)
				{
					result = mFunds;
				}
				
				return result;
			}
			
			private void UpdateChips()
			{
				UpdateCaption = true;
				
				Definition definition = InteractionDefinition as Definition;
				
				if (definition != null)
				{
					// Chip pile height follows funds against the buy-in: above 1.5x is high, above
					// 0.5x is medium, otherwise low. For example, with stakes of 1000, 1600 shows
					// high and 400 shows low.
					if (mFunds > (definition.mStakes * 1.5))
					{
						World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackHigh");
					}
					else if (mFunds > (definition.mStakes * 0.5))
					{
						World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
					}
					else
					{
						World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackLow");
					}
				}
			}
			
			private void ReportLoss(int wager)
			{
				UpdateChips();
				Sims3.Gameplay.Skills.Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
                
				if (skill != null)
				{
					// The Win, Loss and Distraction hooks are looked up by name and called only if
					// the skill type has them.
					MemberInfo[] m = skill.GetType().GetMember("Loss");
					if (m.Length > 0)
					{
						skill.GetType().InvokeMember("Loss", System.Reflection.BindingFlags.InvokeMethod, null, skill, new object[] { wager });
					}
				}
			}
			
			private void ReportWin(int wager)
			{
				UpdateChips();

				Sims3.Gameplay.Skills.Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
                
				if (skill != null)
				{
					MemberInfo[] m = skill.GetType().GetMember("Win");
					if (m.Length > 0)
					{
						skill.GetType().InvokeMember("Win", System.Reflection.BindingFlags.InvokeMethod, null, skill, new object[] { wager });
					}
				}
        		// Score points for parties on the lot the Sim is on.
				
				List<Party> partiesSimIsInvolvedWith = Party.GetPartiesSimIsInvolvedWith(Actor);
				Lot sim1Lot = Actor.LotCurrent;
				foreach (Party party in partiesSimIsInvolvedWith)
				{
					if (sim1Lot == party.Lot)
					{
						party.AddBonusPointsToPartyScore(kMoodPartyScoreModifier);
					}
				}
			}

			private void PlayRouletteCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
			{
				// Leaves the animation loop as soon as the dealer posts an action, or if no dealer
				// is running, so that DoAction can run it.
				if (mMyAction != Action.None || !Target.IsDealerActive)
				{
					// Leave the loop to carry out the dealer's action, or because there is no dealer.
					Actor.AddExitReason(ExitReason.Default);
				}
				// Social gain applies only when someone else is also using the table.
				if (Target.ActorsUsingMe.Count > 1)
				{
					if (Actor.Motives.HasMotive((CommodityKind)0x010F38E0))
					{
						// Spreads kSocialGain over an hour of sim time. For example, with a 100
						// gain and a 1.5 minute tick, the Sim gains 2.5.
						float instantGain = kSocialGain / 60f * ld.mDeltaTime;
						Actor.Motives.ChangeValue((CommodityKind)0x010F38E0, instantGain);
					}
				}
			}

			private void DoAction()
			{
				switch (mMyAction)
				{
					case Action.PlaceBet:
						Tone tone = CurrentTone;
						
						if (tone is PlayConservativelyTone)
						{
							World.ObjectSetGeometryVisibilityState(mChipGuid, "low");
							World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
						}
						else if (tone is PlayAggressivelyTone)
						{
							World.ObjectSetGeometryVisibilityState(mChipGuid, "high");
							World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
						}
						else
						{
							World.ObjectSetGeometryVisibilityState(mChipGuid, "med");
							World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
						}
						
						SetParameter("BetChoice", Target.GetBetChoice(Actor));

						MyAnimateSim("Bet");
						break;
					case Action.Deal:
						MyAnimateSim("Deal");
						break;
					case Action.Lost:
						MyAnimateSim("Lost");
						int wager = GetWageredFunds();
						mFunds -= wager;
						ReportLoss(wager);
						break;
					case Action.Won:
						MyAnimateSim("Won");
						base.AnimateSim("LoopPlay");
						base.AnimateSim("RakeChips");
						int win = GetWageredFunds();
						mFunds += win;
						ReportWin(win);
						break;
					case Action.Cleanup:
						MyAnimateSim("Deal");
						break;
					case Action.None:
					default:
						MyAnimateSim("Deal");
						break;
				}
			}
			
			/// <summary>
			/// Forces a buff onto the player upon winning/losing.
			/// Returns true if successfull.
			/// Returns false if traits get in the way, or some error occurs.
			/// </summary>
			/// <param name="SimToBuff">The sim that we wish to give the buff to.</param>
			/// <param name="buff">The buff ID</param>
			private bool ForceFortuneBuffsOntoPlayer(Sim SimToBuff, BuffNames buff)
			{
				if (SimToBuff == null || SimToBuff.BuffManager == null)
				{
					return false;
				}
				
				// The buff is removed before it is added again, so its timeout restarts instead of
				// stacking.
				SimToBuff.BuffManager.ForceRemoveBuff(buff);
				
				// Add Special Rule - Removes the opposite of the buff chosen. This removes a potential stacking issue.
				if (buff == (BuffNames)0x04C8001714E6C260)
				{
					SimToBuff.BuffManager.ForceRemoveBuff((BuffNames)0x04C8001714E6C270);
				}
				else if (buff == (BuffNames)0x04C8001714E6C270)
				{
					SimToBuff.BuffManager.ForceRemoveBuff((BuffNames)0x04C8001714E6C260);
				}
				
				if (((buff == (BuffNames)0x04C8001714E6C270) && SimToBuff.HasTrait((TraitNames)0x04C800171BD46AB0))
				    || ((buff == (BuffNames)0x04C8001714E6C260) && SimToBuff.HasTrait((TraitNames)0x04C800171BD46B00)))
				{
					// Traits that keep this buff away.
					return true;
				}
				
				UInt64 adder = (UInt64)buff;
				
				if (SimToBuff.SimDescription.TravelBuffs == null)
				{
					SimToBuff.SimDescription.TravelBuffs = new List<BuffInstance>(1);
				}

				if (SimToBuff.SimDescription.TravelBuffs != null)
				{
					BuffInstance beBuffed = null;

					BuffManager.BuffDictionary.TryGetValue(adder, out beBuffed);
					
					if (beBuffed != null)
					{
						BuffInstance bi = beBuffed.Clone();
						// The clone's timeout is reset to the full duration before it is loaded
						// through the travel-buff path.
						bi.mTimeoutCount = bi.mBuff.TimeoutSimMinutes;
						
						SimToBuff.SimDescription.TravelBuffs.Add(bi);
						SimToBuff.BuffManager.LoadBuffsFromTravel(SimToBuff.SimDescription);
						return true;
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// This is the Interaction to hack the RouletteTable.
		/// </summary>
		private sealed class HackTable : Interaction<Sim, RouletteTable>, IOutfitChangeInteraction
		{
			private Sim.SwitchOutfitHelper mSwitchOutfitHelper = null;
			
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					if (mSwitchOutfitHelper == value)
					{
						return;
					}
					if (mSwitchOutfitHelper != null)
					{
						mSwitchOutfitHelper.Dispose();
					}
					mSwitchOutfitHelper = value;
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();
			
			private sealed class Definition : InteractionDefinition<Sim, RouletteTable, HackTable>
			{
				protected override bool Test(Sim a, RouletteTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						return false;
					}
					bool result = false;
					if (a.TraitManager.HasAnyElement(new TraitNames[] { (TraitNames)0x04C800171BD46A00, (TraitNames)0xB82D0015B92942A0 }))
					{
						result = true;
					}
					if (a.SkillManager.HasElement((SkillNames)11) && a.SkillManager.GetElement((SkillNames)11).SkillLevel >= 6)
					{
						result = true;
					}
					if (a.SkillManager.HasElement((SkillNames)12) && a.SkillManager.GetElement((SkillNames)12).SkillLevel >= 8)
					{
						result = true;
					}

					// Hacking is blocked while the table is hacked or in use, which keeps a hack
					// from changing odds mid-game.
					if (result && target.IsTableHacked())
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AlreadyHacked", a));
						return false;
					}
					
					if (result && target.ActorsUsingMe.Count > 0)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InUse", a));
						return false;
					}
					return result;
				}

				protected override string GetInteractionName(Sim actor, RouletteTable target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "HackTable", actor);
				}
			}
			
			protected override bool Run()
			{
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					return false;
				}
				
				StandardEntry();
				
                // setup the state machine
                EnterStateMachine("Roulette_store", "EnterPlayer", "x", "roulettetable");

                BeginCommodityUpdates();
				
				Target.SetGeometryState("panelOff");
				base.AnimateSim("Hack");
				Target.SetGeometryState("panelOn");
				
				bool success = true;
				// A visually pregnant Sim is never shocked. Otherwise the chance of a shock is
				// kChanceOfShock percent.
				if (Actor.SimDescription.IsVisuallyPregnant || !RandomUtil.RandomChance(RouletteTable.kChanceOfShock))
				{
					bool goodHack = RandomUtil.RandomChance(RouletteTable.kChanceOfGoodHack);
					if (goodHack)
					{
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GoodHack", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
					}
					else
					{
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "BadHack", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
					}
					
					Target.DoHackTable(goodHack);
				}
				else
				{
					success = false;
					if (Actor.SimDescription.IsRobot)
					{
						base.AnimateSim("Electrocuted");
						Actor.BuffManager.AddElement((BuffNames)0x6C2A012D6179DF90, (Origin)0x6C2A002D6179DFA0);
					}
					else if (Actor.BuffManager.HasElement((BuffNames)0x04C800171BD46B80) || Actor.TraitManager.HasElement((TraitNames)0x04C800171BD46B00))
					{
						base.AnimateSim("Electrocuted");
						Actor.Kill((SimDescription.DeathType)4, Target);
					}
					else
					{
						BuffSinged.SingeViaInteraction(this, Origin.None);
						base.AnimateSim("Electrocuted");
					}

					FireManager.SimShockedBy(Actor, Target);
				}

				EndCommodityUpdates(success);
                base.AnimateSim("ExitPlayer");
                base.StandardExit();
                return success;
			}
		}
		
		/// <summary>
		/// This is the Interaction to sabotage the RouletteTable.
		/// This requires the sabotage perk.
		/// </summary>
		
		private sealed class SabotageTable : Interaction<Sim, RouletteTable>, IOutfitChangeInteraction
		{
			private Sim.SwitchOutfitHelper mSwitchOutfitHelper = null;
			
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					if (mSwitchOutfitHelper == value)
					{
						return;
					}
					if (mSwitchOutfitHelper != null)
					{
						mSwitchOutfitHelper.Dispose();
					}
					mSwitchOutfitHelper = value;
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, RouletteTable, SabotageTable>
			{
				protected override bool Test(Sim a, RouletteTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						return false;
					}
					bool result = false;
					if (a.TraitManager.HasAnyElement(new TraitNames[] { (TraitNames)0x04C800171BD469D0 }))
					{
						result = true;
					}
					if (result && target.IsTableHacked())
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "AlreadyHacked", a));
						return false;
					}
					else if (result && target.ActorsUsingMe.Count > 0)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InUse", a));
						return false;
					}
					return result;
				}

				protected override string GetInteractionName(Sim actor, RouletteTable target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "SabotageTable", actor);
				}
			}
			
			protected override bool Run()
			{
				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					Actor.PlayRouteFailure();
					return false;
				}
				else
				{
					StandardEntry();
					
		          	// setup the state machine
		          	EnterStateMachine("roulette_store", "EnterPlayer", "x");

	                BeginCommodityUpdates();
					
					Target.SetGeometryState("panelOff");
					base.AnimateSim("Hack");
					Target.SetGeometryState("panelOn");
					
					bool success = true;
					if (Actor.SimDescription.IsVisuallyPregnant || !RandomUtil.RandomChance(RouletteTable.kChanceOfShock))
					{
						bool SabotageFail = RandomUtil.RandomChance(RouletteTable.kChanceOfFailedSabotage);
						if (SabotageFail)
						{
							Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FailedSabotage", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
						}
						else
						{
							Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SuccessSabotage", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
						}

						// The argument is the failure roll, so a sabotage that fails leaves a good
						// hack and a sabotage that works leaves a bad one. Inverting this would
						// swap which outcome helps the players.
						Target.DoHackTable(SabotageFail);
					}
					else
					{
						success = false;
						if (Actor.SimDescription.IsRobot)
						{
							base.AnimateSim("Electrocuted");
							Actor.BuffManager.AddElement((BuffNames)0x6C2A012D6179DF90, (Origin)0x6C2A002D6179DFA0);
						}
						else if (Actor.BuffManager.HasElement((BuffNames)0x04C800171BD46B80) || Actor.TraitManager.HasElement((TraitNames)0x04C800171BD46B00))
						{
							base.AnimateSim("Electrocuted");
							Actor.Kill((SimDescription.DeathType)4, Target);
						}
						else
						{
							BuffSinged.SingeViaInteraction(this, Origin.None);
							base.AnimateSim("Electrocuted");
						}

						FireManager.SimShockedBy(Actor, Target);
                    }
                    
					EndCommodityUpdates(success);
                    base.AnimateSim("ExitPlayer");
                    base.StandardExit();
                    return success;
				}
			}
		}

		/// <summary>
		/// This is how Sims that just want to watch can do so.
		/// </summary>
		private sealed class WatchTable : Interaction<Sim, RouletteTable>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, RouletteTable, WatchTable>
			{
				protected override bool Test(Sim a, RouletteTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsDealerActive == false)
					{
						// Don't let Sims watch an empty table, but let them take it over if thats what they want to do.
						return false;
					}
					if (target.ActorsUsingMe.Contains(a))
					{
						// Don't let a Sim already playing be one of the watchers.
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, RouletteTable target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "WatchTable", actor);
				}
			}
						
			protected override bool Run()
			{
				if (!Actor.RouteToObjectRadius(Target, kWatchRadius))
				{
					Actor.PlayRouteFailure();
					return false;
				}
				BeginCommodityUpdates();
				EnterStateMachine("Roulette_store", "EnterPlayer", "x");

				Actor.ClearExitReasons();
				Skill skill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);

				bool success = DoLoop(ExitReason.Default, WatchLoopDelegate, mCurrentStateMachine);
				if (!success || Actor.TraitManager.HasAnyElement(new TraitNames[] {(TraitNames)0xB82D0015B92941E0, (TraitNames)0xB82D0015B9294200,
					(TraitNames)0xFD3D003015B0B600, (TraitNames)0xB82D0015B92942A0, (TraitNames)0xB82D0015B92942F0, (TraitNames)0xB82D0015B9294360,
					(TraitNames)0xB82D0015B92943F0, (TraitNames)0xB82D0015BA922330, (TraitNames)0xB82D0015B9294440, (TraitNames)0x04C800171BD46AC0,
					(TraitNames)0xB82D0015B92945E0}))
				{
					base.AnimateSim("Harrass");
				}
				else
				{
					base.AnimateSim("Cheer");
				}

				if (skill != null)
				{
					Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, 2.5f * kGamblingGainPerSimMinute);
				}
				
				ReportDistractionToSkillViaReflection();
				
				EndCommodityUpdates(success);
				base.AnimateSim("ExitPlayer");
				return success;
			}
			private void WatchLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				// Watchers leave once the dealer stops or after kWatchTimeBeforeRecting minutes.
				// They then cheer, or harass if the loop failed or they have one of the listed
				// traits.
				if (Target.IsDealerActive == false || loopData.mLifeTime > kWatchTimeBeforeRecting)
				{
					// Go away since the game ended, or we watched long enough.
					Actor.AddExitReason((ExitReason)0x2000);
				}
				ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(new ReactionTypes[] {(ReactionTypes)14, (ReactionTypes)44,
					(ReactionTypes)8, (ReactionTypes)53, (ReactionTypes)83});
				Actor.PlayReaction(reaction, Target, (ReactionSpeed)2);
			}
			
			private void ReportDistractionToSkillViaReflection()
			{
				// Every Sim using the table, the watcher included, gets a Distraction call. Sims
				// with either listed trait get a second call.
				foreach (Sim actor in Target.ActorsUsingMe)
				{
					Skill skill = actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
	            	
					if (skill != null)
					{
		            	MemberInfo[] m = skill.GetType().GetMember("Distraction");
						if (m.Length > 0)
						{
							skill.GetType().InvokeMember("Distraction", System.Reflection.BindingFlags.InvokeMethod, null, skill, null);
						}
					}
					if (actor.TraitManager.HasAnyElement(new TraitNames[] {(TraitNames)0xB82D0015B9294360, (TraitNames)0x04C800171BD46AC0})
						&& skill != null)
					{
		            	MemberInfo[] m = skill.GetType().GetMember("Distraction");
						if (m.Length > 0)
						{
							skill.GetType().InvokeMember("Distraction", System.Reflection.BindingFlags.InvokeMethod, null, skill, null);
						}
					}
				}
			}
		}

	    /// <summary>
	    /// Class for the prop on roulette table.
	    /// </summary>
		[RuntimeExport()]
		public class RouletteProp : GameObject
		{
			public RouletteProp()
			{
			}

			public override void OnCreation()
			{
				base.OnCreation();
			}

			/// <summary>
			/// OnStartup.
			/// </summary>
			public override void OnStartup()
			{
			}
	    }
	}
}
