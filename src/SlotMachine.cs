/*
 * Runs a slot machine object. Its Play interaction takes a buy-in, spends it in fixed per-pull
 * wagers, rolls each pull against odds set by gambling skill and pays out the rest plus winnings
 * at the end. Hack and Sabotage interactions set flags on the machine that scale the roll in
 * GetSpinResults until an alarm clears them. Watch lets other sims cheer or heckle a player and
 * reports a distraction to that player's gambling skill. The machine object holds the state all
 * interactions share: hack and sabotage flags and alarms, the play timeout alarm, the spin sound
 * handle and the effect handles that animation events start and stop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Store.Objects {
	[RuntimeExport]
	public class SlotMachine : GameObject {
		/// <summary>
		/// Alarm that ends a successful hack after kHackDuration minutes; kInvalidHandle means no
		/// hack timer is pending, and HackedCallback sets it back to that.
		/// </summary>
		AlarmHandle mHackAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Alarm that ends a successful sabotage after kSabotageDuration minutes; SabotagedCallback
		/// sets it back to kInvalidHandle.
		/// </summary>
		AlarmHandle mSabotageAlarmHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Set by PlaySlots.Run on the machine rather than on the interaction, and removed again at
		/// the end of Run; its callback only raises the running interaction's timeout flag.
		/// </summary>
		public AlarmHandle mPlaySlotTimeoutAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Read by GetSpinResults to scale the roll by kHackedWinChance; set by HackMachine and
		/// cleared by HackedCallback.
		/// </summary>
		bool mIsHacked;

		/// <summary>
		/// Read by GetSpinResults to scale the roll by kSabotagedWinChance; set by SabotageMachine
		/// and cleared by SabotagedCallback.
		/// </summary>
		bool mIsSabotaged;

		VisualEffect mHackVFXHandle;

		VisualEffect mSabotageVFXHandle;

		/// <summary>
		/// Coin and light effect handles are replaced each time OnAnimationEvent starts one,
		/// because StartVFX stops the handle it is given and returns a new one that must be stored
		/// back here.
		/// </summary>
		VisualEffect mCoinsWinVFXHandle;

		VisualEffect mCoinsBigWinVFXHandle;

		VisualEffect mCoinsJackpotVFXHandle;

		VisualEffect mLightsBigWinVFXHandle;

		VisualEffect mLightsJackpotVFXHandle;

		/// <summary>
		/// Zero means no spin sound is playing, so StartSpinSound never starts a second one and
		/// StopSpinSound never stops nothing.
		/// </summary>
		uint mSpinAudioHandle;

		/// <summary>
		/// True only while base.OnPick runs in OnPick, so PlaySlots menu entries show the plain
		/// stake text while the pick menu is built rather than a running caption.
		/// </summary>
		bool mWasPicked;


		/// <summary>
		/// Strips the namespace up to its first dot and turns the remaining dots into slashes, e.g.
		/// "Sims3.Store.Objects" becomes "Store/Objects/SlotMachine".
		/// </summary>
		static readonly string sLocalizationKey = typeof(SlotMachine).Namespace
			.Substring(typeof(SlotMachine).Namespace.IndexOf('.') + 1)
			.Replace('.', '/') + "/" + typeof(SlotMachine).Name;

		/// <summary>
		/// Looks up a name under the class key, e.g. "Store/Objects/SlotMachine:Hack", and
		/// substitutes any parameters into the text.
		/// </summary>
		static string LocalizeString(string name, params object[] parameters) {
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing low stakes.")]
		static int kLowStakes = 100;

		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing medium stakes.")]
		static int kMediumStakes = 500;

		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
		static int kHighStakes = 1000;

		[Tunable, TunableComment("Range: Positive int. Buy-in amount when playing Lucky Coin stakes.")]
		static int kLuckyCoinStakes = 1500;

		/// <summary>
		/// Indexed by (int)PlayStakes, so the entry order must follow Low, Medium, High, LuckyCoin;
		/// GetWinnings pays the matching entry unchanged on a jackpot.
		/// </summary>
		[Tunable, TunableComment("Range: Positive int. Jackpot winnings.")]
		static int[] kJackpotWinnings = new int[] {
			1000, // Low Stakes
			3000, // Medium Stakes
			5000, // High Stakes
			7500  // Lucky Coin
		};

		/// <summary>
		/// Bounds passed to RandomUtil.GetInt for a Win; a Big Win draws from the same range and
		/// scales the result by kBigWinWinningsMultiplier.
		/// </summary>
		[Tunable, TunableComment("Range: Positive int. Win winnings minimum")]
		static int[] kWinWinningsMin = new int[] {
			5, // Low Stakes
			25, // Medium Stakes
			50, // High Stakes
			250  // Lucky Coin
		};

		[Tunable, TunableComment("Range: Positive int. Win winnings maximum")]
		static int[] kWinWinningsMax = new int[] {
			50, // Low Stakes
			250, // Medium Stakes
			500, // High Stakes
			750  // Lucky Coin
		};

		[Tunable, TunableComment("Range: Positive float. Big Win winnings multiplier")]
		static float kBigWinWinningsMultiplier = 2.0f;

		[Tunable, TunableComment("Range: Positive int. spin amounts for low stakes.")]
		static int[] kLowStakesSpinAmount = new int[] {
			5,
			10,
			20
		};

		[Tunable, TunableComment("Range: Positive int. spin amounts for medium stakes.")]
		static int[] kMediumStakesSpinAmount = new int[] {
			25,
			50,
			100
		};

		[Tunable, TunableComment("Range: Positive int. spin amounts for high stakes.")]
		static int[] kHighStakesSpinAmount = new int[] {
			50,
			100,
			200
		};

		/// <summary>
		/// Cumulative thresholds indexed by gambling skill level 0-10. A roll at or under
		/// kJackpotOdds is a jackpot, else one at or under kBigWinOdds is a big win, else one at or
		/// under this value is a win. At level 0 that gives bands of 0.5, 5.5 and 4 out of 100.
		/// </summary>
		[Tunable, TunableComment("odds based on Gambling skill level")]
		static float[] kWinningOdds = new float[] {
			10, //taste of gambling
			10, // gambling 1
			10, // gambling 2
			11, // gambling 3
			12, // gambling 4
			12, // gambling 5
			13, // gambling 6
			13, // gambling 7
			14, // gambling 8
			14, // gambling 9
			14  // gambling 10
		};

		[Tunable, TunableComment("odds based on Gambling skill level")]
		static float[] kBigWinOdds = new float[] { 
			6, //taste of gambling
			6, // gambling 1
			7, // gambling 2
			7, // gambling 3
			7, // gambling 4
			8, // gambling 5
			8, // gambling 6
			9, // gambling 7
			9, // gambling 8
			10, // gambling 9
			11  // gambling 10
		};

		[Tunable, TunableComment(" odds based on Gambling skill level")]
		static float[] kJackpotOdds = new float[] {
			0.5f, //taste of gambling
			0.5f, // gambling 1
			0.6f, // gambling 2
			0.7f, // gambling 3
			0.8f, // gambling 4
			1.0f, // gambling 5
			1.2f, // gambling 6
			1.4f, // gambling 7
			1.6f, // gambling 8
			1.8f, // gambling 9
			2.0f  // gambling 10
		};

		/// <summary>
		/// Bounds for the Gaussian draw in SpinDelegate that sets how long each spin lasts.
		/// </summary>
		[Tunable, TunableComment("Slot spin time min")]
		static float kSpinTimeMin = 2.0f; // 2 seconds

		[Tunable, TunableComment("Slot spin time max")]
		static float kSpinTimeMax = 4.0f; // 4 seconds

		/// <summary>
		/// PreSpinDelegate ends the idle before each lever pull once this much loop time has
		/// passed.
		/// </summary>
		[Tunable, TunableComment("Pre-pull idle time")]
		static float kPrePullIdleTime = 0.5f;

		/// <summary>
		/// Percent chance per losing pull, while the bankroll is not empty, that the sim kicks the
		/// machine and gets that pull's wager back.
		/// </summary>
		[Tunable, TunableComment("Kick machine chance")]
		static float kKickMachineChance = 25.0f; // out of 100%

		/// <summary>
		/// The buy-in divided by this gives the per-pull wager, e.g. 500 / 10 = 50 at medium
		/// stakes.
		/// </summary>
		[Tunable, TunableComment("Number of pulls per Play interaction")]
		static int kPullsPerSession = 10; // number of pulls per interaction

		[Tunable, TunableComment("Hack duration in minutes")]
		static float kHackDuration = 360.0f; // 6 hours

		[Tunable, TunableComment("Time it takes to hack the machine")]
		static float kHackTime = 10.0f;

		[Tunable, TunableComment("Hack Fail Chance: 0-100")]
		static float kHackFailChance = 30.0f;

		/// <summary>
		/// Multiplies the 0-100 roll. A value below 1 shrinks the roll, so more rolls land under
		/// the thresholds; at skill 0 any roll up to about 13.3 becomes at least a win instead of
		/// up to 10.
		/// </summary>
		[Tunable, TunableComment("Hacked Win Chance: 1.0-x")]
		static float kHackedWinChance = 0.75f;

		[Tunable, TunableComment("Sabotage duration in minutes")]
		static float kSabotageDuration = 360.0f; // 6 hours

		[Tunable, TunableComment("Time it takes to sabotage the machine")]
		static float kSabotageTime = 10.0f;

		[Tunable, TunableComment("Sabotage Fail Chance: 0-100")]
		static float kSabotageFailChance = 30.0f;

		/// <summary>
		/// Above 1 this enlarges the roll, e.g. at skill 0 only rolls up to 8 (10 / 1.25) win
		/// anything.
		/// </summary>
		[Tunable, TunableComment("Sabotaged Win Chance: -1.0-x")]
		static float kSabotagedWinChance = 1.25f;

		/// <summary>
		/// Checked before kLuckyCoinJackpotChance against the same integer roll. Rolls below this
		/// value lose, rolls from this value up to below the jackpot value are jackpots, and the
		/// rest are big wins.
		/// </summary>
		[Tunable, TunableComment("Lucky Coin lose chance: 0-100")]
		static int kLuckyCoinLoseChance = 5; // 5%

		[Tunable, TunableComment("Lucky Coin Jackpot chance: 0-100")]
		static int kLuckyCoinJackpotChance = 55; // 55%

		/// <summary>
		/// Once this many losses in a row build up, every further loss re-adds the cold buff,
		/// because the counter only resets on a win.
		/// </summary>
		[Tunable, TunableComment("Consecutive losses for Cold Machine: 0-?")]
		static int kConsecutiveLossesForColdMachine = 5;

		[Tunable, TunableComment("Consecutive losses for Feeling Unlucky: 0-?")]
		static int kConsecutiveLossesForFeelUnlucky = 5;

		[Tunable, TunableComment("Consecutive losses for Feeling Lucky: 0-?")]
		static int kConsecutiveWinsForFeelLucky = 3;

		/// <summary>
		/// Percent chance, after a failed hack or sabotage, of an electrocution rather than just a
		/// failure message.
		/// </summary>
		[Tunable, TunableComment("kFailedHackSabotageElectrocuteChance: 0-100")]
		static int kFailedHackSabotageElectrocuteChance = 60;

		/// <summary>
		/// Radius used when the watcher routes toward the machine.
		/// </summary>
		[Tunable, TunableComment("Maximum meters away to stand to watch the slot machine")]
		static float kWatchRadius = 2.0f; // 2 meters

		/// <summary>
		/// WatchLoopDelegate ends the watching loop once it has run this long, after which the
		/// watcher cheers or harasses.
		/// </summary>
		[Tunable, TunableComment("Minutes to watch before cheering or harassing.")]
		static float kWatchTimeBeforeRecting = 60.0f; // 1 hour

		/// <summary>
		/// Each pull adds ten times this many points to the gambling skill, which is 300 at the
		/// default.
		/// </summary>
		[Tunable, TunableComment("Rate gambling skill increases every sim minute.  GPE Default: 30")]
		static float kGamblingGainPerSimMinute = 30f;

		[Tunable, TunableComment("Party score change when someone wins a pull")]
		static float kMoodPartyScoreModifier = 1f;

		/// <summary>
		/// Length of the alarm after which Play stops at its next check between pulls.
		/// </summary>
		[Tunable, TunableComment("Play slot timeout time (in minutes)")]
		static float kPlaySlotTimeoutTime = 360.0f;

		/// <summary>
		/// Buff GUIDs cast unchecked to BuffNames. The hot buff is added on a jackpot and the cold
		/// one after a losing streak, and each one removes the other.
		/// </summary>
		const ulong kHotSlotMachineStore = 11132721365296021519;

		const ulong kColdSlotMachineStore = 11132721365296021520;

		/// <summary>
		/// Skill GUID used to add and look up the gambling skill that receives Win, Loss and
		/// Distraction reports and the per-pull skill points.
		/// </summary>
		const ulong kGamblingSkillStoreGUID = 12874146;


		/// <summary>
		/// Animation event IDs raised by the slots_store state machine; OnAnimationEvent maps each
		/// one to the spin sound or to a coin or light effect.
		/// </summary>
		const uint kStartSpinEventId = 1001u;
		const uint kStopSpinEventId = 1002u;

		const uint kCoinsWinEventId	= 900u;
		const uint kCoinsWinEndEventId = 901u;
		const uint kCoinsBigWinEventId = 902u;
		const uint kCoinsBigWinEndEventId = 903u;
		const uint kCoinsJackpotEventId	= 904u;
		const uint kCoinsJackpotEndEventId = 905u;
		const uint kLightsBigWinEventId	= 910u;
		const uint kLightsJackpotEventId = 912u;

		/// <summary>
		/// GetSpinResults never returns None; GetWinnings pays nothing for Loss or for any value
		/// other than the three win kinds.
		/// </summary>
		enum SpinResults
		{
			Jackpot,
			BigWin,
			Win,
			Loss,
			None,
		}

		/// <summary>
		/// Values double as indexes into PlaySlotDefs and the winnings arrays; Total has no entry
		/// in either.
		/// </summary>
		enum PlayStakes
		{
			Low,
			Medium,
			High,
			LuckyCoin,
			Total,
		}

		sealed class PlaySlots : Interaction<Sim, SlotMachine>
		{
			/// <summary>
			/// Each instance is one stake menu entry; the four real ones live in PlaySlotDefs, and
			/// Singleton only serves to add them through AddInteractions.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, SlotMachine, PlaySlots>
			{
				public string mMenuPath;

				public int mStakes;

				public PlayStakes mPlayStakes;

				public Definition()
				{

				}

				public Definition(string path, int stakes, PlayStakes playStakes)
				{
					mMenuPath = path;
					mStakes = stakes;
					mPlayStakes = playStakes;
				}

				/// <summary>
				/// Copies the menu text, buy-in and stake kind from another definition.
				/// </summary>
				public void InitFromID(Definition d)
				{
					mMenuPath = d.mMenuPath;
					mStakes = d.mStakes;
					mPlayStakes = d.mPlayStakes;
				}

				string InsufficientFunds()
				{
					return LocalizeString("Insufficient Funds");
				}

				string NoLuckyCoinAvailable()
				{
					return LocalizeString("NoLuckyCoinAvailable", kLuckyCoinStakes);
				}

				/// <summary>
				/// Lucky Coin play skips the funds check because it takes no buy-in, but it needs a
				/// coin in the inventory. Autonomous frugal sims never pass, and teens and younger
				/// never pass.
				/// </summary>
				protected override bool Test(Sim a, SlotMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.SimDescription.TeenOrBelow)
					{
						return false;
					}

					if ((a.FamilyFunds < mStakes) && (mPlayStakes != PlayStakes.LuckyCoin))
					{
						greyedOutTooltipCallback = InsufficientFunds;
						return false;
					}

					if (isAutonomous && a.TraitManager.HasElement(TraitNames.Frugal))
					{
						return false;
					}

					if ((mPlayStakes == PlayStakes.LuckyCoin) && (!target.SimHasLuckyCoin(a)))
					{
						greyedOutTooltipCallback = NoLuckyCoinAvailable;
						return false;
					}

					return true;
				}

				/// <summary>
				/// While the pick menu is built, the plain stake text is returned. Otherwise, if
				/// the actor's current interaction is a PlaySlots with a caption, that caption
				/// (stake text plus funds and wager) is shown instead.
				/// </summary>
				protected override string GetInteractionName(Sim actor, SlotMachine target, InteractionObjectPair iop)
				{

					// Set caption
					if (target.mWasPicked)
					{
						return mMenuPath;
					}
					else
					{
						Interaction<Sim, SlotMachine> currInter = actor.InteractionQueue.GetCurrentInteraction() as Interaction<Sim, SlotMachine>;
						if ((currInter is PlaySlots))
						{
							PlaySlots currPlaySlot = currInter as PlaySlots;
							if (currPlaySlot.mCaption != null)
							{
								return currPlaySlot.mCaption;
							}

							return mMenuPath;
						}

						return mMenuPath;
					}
				}

				/// <summary>
				/// Ignores the incoming pair and offers all four stake entries from PlaySlotDefs;
				/// Test gates each one on its own.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, SlotMachine target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(PlaySlotDefs[0], target));
					results.Add(new InteractionObjectPair(PlaySlotDefs[1], target));
					results.Add(new InteractionObjectPair(PlaySlotDefs[2], target));
					results.Add(new InteractionObjectPair(PlaySlotDefs[3], target));
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Negative means no spin length has been drawn for the current pull; SpinDelegate
			/// draws one and resets this after the spin ends.
			/// </summary>
			float mSpinTime = -1.0f;

			/// <summary>
			/// Session bankroll. It starts at the buy-in, loses each pull's wager, gains its
			/// winnings, and whatever is left is settled at the end of Run.
			/// </summary>
			int mFunds;

			public string mCaption;

			/// <summary>
			/// Non-null only while Run is active, which is also what makes a second Run on the same
			/// instance return false.
			/// </summary>
			Definition mCurrDef = null;

			/// <summary>
			/// Task for a pending funds popup; while it is set, further ShowHouseholdFundsChanged
			/// calls are dropped.
			/// </summary>
			ObjectGuid mShowFundsChangeTask = ObjectGuid.InvalidObjectGuid;

			int mOldFunds = -1;

			int mNewFunds = -1;

			bool mPlaySlotTimedOut = false;

			/// <summary>
			/// Built once; the order must match PlayStakes because DoUpdateCaption and autonomous
			/// play index it by stake.
			/// </summary>
			static Definition[] PlaySlotDefs = new Definition[] {
				new Definition(LocalizeString("PlaySlotsLowStakes", kLowStakes),kLowStakes,PlayStakes.Low),
				new Definition(LocalizeString("PlaySlotsMediumStakes", kMediumStakes),kMediumStakes,PlayStakes.Medium),
				new Definition(LocalizeString("PlaySlotsHighStakes", kHighStakes),kHighStakes,PlayStakes.High),
				new Definition(LocalizeString("PlaySlotsLuckyCoinStakes", kLuckyCoinStakes),kLuckyCoinStakes,PlayStakes.LuckyCoin),
			};

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
			}

			/// <summary>
			/// Returns the per-pull wager: the whole bankroll before Run picks a definition, zero
			/// for a Lucky Coin, and otherwise stakes / kPullsPerSession capped at what is left.
			/// With 100 at low stakes and 5 remaining, the pull wagers 5.
			/// </summary>
			int GetWageredFunds()
			{
				if (mCurrDef == null)
				{
					return mFunds;
				}

				if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
				{
					return 0;
				}

				int wageredFunds = mCurrDef.mStakes / kPullsPerSession;
				if (wageredFunds > mFunds)
				{
					wageredFunds = mFunds;
				}

				return wageredFunds;
			}

			/// <summary>
			/// Calls the skill's Loss method by name through reflection on its runtime type. If the
			/// actor has no gambling skill, or that type has no member named Loss, nothing is
			/// reported.
			/// </summary>
			void ReportLoss(int wager)
			{
				Skill skill = this.Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);

				if (skill != null)
				{
					// For some reason we cannot call the internal method 

					MemberInfo[] mi = skill.GetType().GetMember("Loss");

					if (mi.Length > 0)
					{
						object[] prms = new object[1];
						prms[0] = wager;

						skill.GetType().InvokeMember("Loss", BindingFlags.InvokeMethod, null, skill, prms);
					}
				}
			}

			/// <summary>
			/// Reports winnings the same way through a Win member, then rewards parties.
			/// </summary>
			void ReportWin(int winnings)
			{
				Skill skill = this.Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);

				if (skill != null)
				{
					// For some reason we cannot call the internal method 
					MemberInfo[] mi = skill.GetType().GetMember("Win");

					if (mi.Length > 0)
					{
						object[] prms = new object[1];
						prms[0] = winnings;

						skill.GetType().InvokeMember("Win", BindingFlags.InvokeMethod, null, skill, prms);
					}
				}

				// Boost the score of parties on this lot
				List<Party> parties = Party.GetPartiesSimIsInvolvedWith(this.Actor);
				// Each party the actor is involved with gets bonus points, but only if it is held
				// on the lot where the actor is standing.
				Lot ourLot = Actor.LotCurrent;

				foreach (Party party in parties)
				{
					if (ourLot == party.Lot)
					{
						party.AddBonusPointsToPartyScore(kMoodPartyScoreModifier);
					}
				}
			}

			/// <summary>
			/// Lucky Coin pulls ignore skill and the machine's hack or sabotage state. Regular
			/// pulls roll 0-100, scale the roll by the machine flags, and compare it with the
			/// skill-indexed thresholds.
			/// </summary>
			private SpinResults GetSpinResults()
			{
				// kLuckyCoinLoseChance/100% lose, kLuckyCoinJackpotChance/100% Jackpot, remainder BigWin
				if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
				{
					// Integer roll compared with the loss cut-off first, so the jackpot band
					// starts where the loss band ends.
					int NumPull = RandomUtil.GetInt(100);

					if ((NumPull < kLuckyCoinLoseChance) && (NumPull < kLuckyCoinLoseChance))
					{
						return SpinResults.Loss;
					}

					if (NumPull < kLuckyCoinJackpotChance)
					{
						return SpinResults.Jackpot;
					}

					return SpinResults.BigWin;
				}

				// Level 0 is used when the sim lacks the gambling skill, and levels are clamped at
				// 10 because the odds arrays hold 11 entries.
				int gamblingSkillLevel = 0;

				if (Actor.SkillManager.HasElement(SkillNames.Gambling))
				{
					gamblingSkillLevel = Actor.SkillManager.GetElement(SkillNames.Gambling).SkillLevel;

					if (gamblingSkillLevel > 10)
					{
						gamblingSkillLevel = 10;
					}
				}

				float randomChance = RandomUtil.GetFloat(100.0f);

				// Both flags can multiply the same roll; the hack and sabotage tests only stop a
				// new tamper while one is active.
				if (Target.mIsSabotaged)
				{
					randomChance *= kSabotagedWinChance;
				}

				if (Target.mIsHacked)
				{
					randomChance *= kHackedWinChance;
				}

				// Thresholds are checked smallest first, so each band only covers rolls above the
				// previous one; at skill 10 a roll of 1.5 is a jackpot, 9.0 a big win and 13.0 a
				// win.
				if (randomChance <= kJackpotOdds[gamblingSkillLevel])
				{
					return SpinResults.Jackpot;
				}

				if (randomChance <= kBigWinOdds[gamblingSkillLevel])
				{
					return SpinResults.BigWin;
				}

				if (randomChance <= kWinningOdds[gamblingSkillLevel])
				{
					return SpinResults.Win;
				}

				return SpinResults.Loss;
			}

			/// <summary>
			/// Turns a result into a payout indexed by the current stake kind; a Big Win at low
			/// stakes draws from 5-50 and doubles it by default, so it pays 10-100.
			/// </summary>
			uint GetWinnings(SpinResults spinResults)
			{
				uint winnings;

				switch (spinResults)
				{
					case SpinResults.Jackpot:
						// The jackpot is a fixed amount per stake
						winnings = (uint)kJackpotWinnings[(uint)mCurrDef.mPlayStakes];
						return winnings;

					case SpinResults.BigWin:
						// The winnings are based on a randomized range in terms of
						// what is multiplicative 1:x of an average range based on stake
						// amount, AND the big win multiplier

						winnings = (uint)((float)RandomUtil.GetInt(kWinWinningsMin[(int)mCurrDef.mPlayStakes], kWinWinningsMax[(int)mCurrDef.mPlayStakes])
							* kBigWinWinningsMultiplier);

						return winnings;

					case SpinResults.Win:
						// A plain Win draws from the stake's min-max range with no multiplier,
						// e.g. 25-250 at medium stakes.
						winnings = (uint)RandomUtil.GetInt(kWinWinningsMin[(int)mCurrDef.mPlayStakes], kWinWinningsMax[(int)mCurrDef.mPlayStakes]);
						return winnings;

					default:
						// Failure gets nothing
						return 0;
				}
			}

			/// <summary>
			/// Runs on each tick of the spin DoLoop. MotiveFull ends the spin normally and is
			/// masked out of the quit check in Run, while MotiveEmpty from stress or motive
			/// distress survives the mask and ends the session after this pull.
			/// </summary>
			void SpinDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (mSpinTime < 0)
				{
					mSpinTime = RandomUtil.RandomFloatGaussianDistribution(kSpinTimeMin, kSpinTimeMax);
				}

				if (Actor.Motives.StressExitCheck() || Actor.Motives.InMotiveDistress)
				{
					Actor.AddExitReason(ExitReason.MotiveEmpty);
				}

				// Resetting to -1 makes the next pull draw a fresh spin length.
				if (loopData.mLifeTime > mSpinTime)
				{
					Actor.AddExitReason(ExitReason.MotiveFull);
					mSpinTime = -1;
				}
			}

			/// <summary>
			/// Ends the pre-pull idle loop after kPrePullIdleTime through the same MotiveFull
			/// signal the spin uses.
			/// </summary>
			void PreSpinDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime > kPrePullIdleTime)
				{
					Actor.AddExitReason(ExitReason.MotiveFull);
				}
			}

			/// <summary>
			/// Applies buffs and notifications for a winning pull. A jackpot gives hot and lucky
			/// buffs and always a notification; a big win gives the lucky buff and a notification
			/// only for a Lucky Coin; a plain win only reports.
			/// </summary>
			void PostWinAffects(Sim actor, PlayStakes playStakes, SpinResults spin, uint winnings, int wager)
			{

				string bigWinTNS = null;
				if (spin == SpinResults.Jackpot)
				{
					// Remove the Cold mood before buffing
					if (Actor.BuffManager.HasElement(unchecked((BuffNames)kColdSlotMachineStore))) Actor.BuffManager.RemoveElement(unchecked((BuffNames)kColdSlotMachineStore));

					// The hot buff is added after any cold buff is dropped, so the two never sit
					// together after a jackpot.
					actor.BuffManager.AddElement(kHotSlotMachineStore, Origin.None);

					ForceFortuneBuffsOntoPlayer(actor, BuffNames.Lucky);

					if (playStakes == PlayStakes.LuckyCoin)
					{
						bigWinTNS = LocalizeString("WonJackpotWithLuckyCoin", actor.Name, winnings);
					}
					else
					{
						bigWinTNS = LocalizeString("WonJackpot", actor.Name, winnings);
					}
				}
				else if (spin == SpinResults.BigWin)
				{
					ForceFortuneBuffsOntoPlayer(Actor, BuffNames.Lucky);

					if (playStakes == PlayStakes.LuckyCoin)
					{
						bigWinTNS = LocalizeString("BigWinWithLuckyCoin", actor.Name, winnings);
					}
				}

				if (bigWinTNS != null)
				{
					actor.ShowTNSIfSelectable(bigWinTNS, StyledNotification.NotificationStyle.kSystemMessage);
				}

				// Every winning pull, including a plain Win, is reported to the skill and to
				// parties on this lot.
				ReportWin((int)winnings);

			}

			/// <summary>
			/// Builds the caption from the stake's menu text plus a localized funds and wager line,
			/// and sets UpdateCaption so the queue redraws it through GetInteractionName.
			/// </summary>
			void DoUpdateCaption(int funds, int wager)
			{
				String menuPath = PlaySlotDefs[(int)mCurrDef.mPlayStakes].mMenuPath;

				mCaption = menuPath + "\n" + LocalizeString("SlotFundsAvailable", funds, wager);

				UpdateCaption = true;
			}

			/// <summary>
			/// Only the first call while no task is pending is kept; its old and new values are
			/// shown 0.2 seconds later by ShowFundsChangeEffect.
			/// </summary>
			public void ShowHouseholdFundsChanged(int oldValue, int newValue)
			{
				if (mShowFundsChangeTask == ObjectGuid.InvalidObjectGuid)
				{
					mOldFunds = oldValue;
					mNewFunds = newValue;

					// don't display too quickly so the "fanfare" graphic does not stack up
					ITask task = new OneShotFunctionThreaded(ShowFundsChangeEffect, 0.2f);
					Simulator.AddObject(task);

					mShowFundsChangeTask = task.ObjectId;
				}
			}

			/// <summary>
			/// Uses the negative effect by default and switches to the positive one, with a leading
			/// plus, when the delta is above zero; a zero delta shows nothing. Resetting the fields
			/// and task id at the end lets the next change be scheduled.
			/// </summary>
			void ShowFundsChangeEffect()
			{
				int delta = mNewFunds - mOldFunds;

				if (delta != 0)
				{

					String effectName = "store_gamblingSlotMachine_simoleonNegativeHUD";
					String deltaStr = EAText.GetMoneyString((long)delta);

					if (delta > 0)
					{
						deltaStr = deltaStr.Insert(0, "+");
						effectName = "store_gamblingSlotMachine_simoleonPositiveHUD";
					}

					VisualEffect vfx = VisualEffect.Create(effectName);
					vfx.SetUseBoneParenting(true);
					vfx.ParentTo(Target, Slots.Hash("_FX_0_"));
					vfx.SetEffectHeadlineTextureOverride(deltaStr);

					float[] offsets = { 5 };
					vfx.SetFloatParams(2, offsets);

					vfx.SetNeverHide(true);

					vfx.SubmitOneShotEffect(VisualEffect.TransitionType.Standard);
				}

				mOldFunds = -1;
				mNewFunds = -1;
				mShowFundsChangeTask = ObjectGuid.InvalidObjectGuid;
			}

			/// <summary>
			/// Alarm callback; Run reads this flag after each pull and ends the session when it is
			/// set.
			/// </summary>
			void PlaySlotTimedOut()
			{
				mPlaySlotTimedOut = true;
			}

			/// <summary>
			/// Checks the actor and state, takes the buy-in, then loops pulls until the bankroll is
			/// empty, the sim must leave, the interaction is cancelled, the timeout fires, or a
			/// Lucky Coin's single pull is done. Afterwards it settles funds and removes the
			/// timeout alarm.
			/// </summary>
			protected override bool Run()
			{
				if (Actor == null || Target == null)
				{
					return false;
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					return false;
				}

				// A non-null definition means this instance is already running, so re-entry is
				// refused.
				if (mCurrDef != null)
				{
					return false;
				}

				mCurrDef = InteractionDefinition as Definition;

				if (mCurrDef == null)
				{
					return false;
				}

				// Autonomous play replaces the chosen entry with one picked by
				// RandomUtil.GetInt(2), so it never uses the Lucky Coin entry at index 3.
				if (Autonomous)
				{
					mCurrDef = PlaySlotDefs[RandomUtil.GetInt(2)];
				}

				mFunds = mCurrDef.mStakes;

				// Funds are checked again here because an autonomous pick may have a different
				// stake from the one Test checked.
				if ((mCurrDef.mPlayStakes != PlayStakes.LuckyCoin) && (mFunds > Actor.FamilyFunds))
				{
					return false;
				}

				// The caption is built and then cleared, so GetInteractionName shows the plain
				// stake text until the first pull writes a new caption.
				DoUpdateCaption(mFunds, GetWageredFunds());

				mCaption = null;

				StandardEntry();

				GameObject luckyCoin = null;
				bool luckyCoinUsed = false;

				// The coin is reserved through the use list but stays in the inventory until the
				// lever is actually pulled. A regular buy-in is deducted up front and settled,
				// with winnings, in the final accounting.
				if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
				{
					luckyCoin = Target.GetLuckyCoin(Actor);

					if (luckyCoin != null)
					{
						luckyCoin.AddToUseList(Actor);
					}
				}
				else
				{
					Actor.ModifyFunds(-mFunds);
				}

				Actor.LookAtManager.DisableLookAts();

				EnterStateMachine("slots_store", "PlayerEnter", "x", "SlotMachineClassic");

				SetParameter("prizes", false);

				BeginCommodityUpdates();

				bool success = false;

				int totalPlays = 0;
				int familyGain = 0;
				int consecutiveWins = 0;
				int consecutiveLoss = 0;

				// AddElement gives the sim the gambling skill if it is missing; a null result
				// turns off the per-pull skill gain below.
				Skill gSkill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);

				// register the sound and effect events
				AddPersistentScriptEventHandler(kStartSpinEventId, OnAnimationEvent);
				// Persistent handlers stay registered for every pull of the session, so spin sound
				// and coin and light effects follow the animation events.
				AddPersistentScriptEventHandler(kStopSpinEventId, OnAnimationEvent);

				AddPersistentScriptEventHandler(kCoinsWinEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kCoinsWinEndEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kCoinsBigWinEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kCoinsBigWinEndEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kCoinsJackpotEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kCoinsJackpotEndEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kLightsBigWinEventId, OnAnimationEvent);
				AddPersistentScriptEventHandler(kLightsJackpotEventId, OnAnimationEvent);

				// Frugal sims get a negative multiplier on BuzzedMood and play an embarrassed
				// reaction before starting.
				if (Actor.TraitManager.HasElement(TraitNames.Frugal))
				{
					SetMotiveMultiplier(CommodityKind.BuzzedMood, -1);
					Actor.PlayReaction(ReactionTypes.EmbarrassedShrug, Target, ReactionSpeed.Immediate);
				}

				if (Actor.TraitManager.HasElement(TraitNames.SpecialSnowflake))
				{
					Actor.BuffManager.AddElement(BuffNames.Proud, Origin.None);
				}

				// Reset the timeout flag.
				mPlaySlotTimedOut = false;

				// Start the timer
				Target.mPlaySlotTimeoutAlarm = Target.AddAlarm(kPlaySlotTimeoutTime, TimeUnit.Minutes, PlaySlotTimedOut,
					"Play Slot Timeout Alarm", AlarmType.NeverPersisted);

				do
				{
					// The wager leaves the bankroll before the pull so the caption shows what
					// remains; the bankroll is clamped at zero.
					int wagerThisPull = GetWageredFunds();
					int funds = mFunds;

					mFunds -= wagerThisPull;

					if (mFunds < 0)
					{
						mFunds = 0;
					}

					// Exit reasons are cleared around each DoLoop so the previous phase's
					// MotiveFull does not end the next loop at once.
					Actor.ClearExitReasons();

					mCurrentStateMachine.RequestState(true, "x", "Idle", DriverRequestFlags.NodeOptOut);

					// If this idle loop fails, the sim is leaving before pulling, so no lever,
					// spin or result happens on this pass.
					success = DoLoop(ExitReason.Finished | ExitReason.MotiveFull, PreSpinDelegate, mCurrentStateMachine);

					Actor.ClearExitReasons();

					DoUpdateCaption(mFunds, wagerThisPull);

					uint winnings = 0;

					if (success)
					{
						// The coin leaves the inventory and becomes a state machine prop only at
						// this point, and luckyCoinUsed marks it for destruction after the
						// session.
						if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
						{
							if (luckyCoin != null)
							{
								mCurrentStateMachine.SetPropActor("luckyCoin", luckyCoin.ObjectId);
								Actor.Inventory.RemoveByForce(luckyCoin);
								luckyCoinUsed = true;
							}

							AnimateSim("make_wish");
						}

						AnimateSim("PullLever");

						// Show the funds change right after pulling the lever
						if (Actor.IsInActiveHousehold)
						{
							// A sim in the active household sees its bankroll drop by the wager.
							ShowHouseholdFundsChanged(funds, funds - wagerThisPull);
						}
						else
						{
							// for NPCs, half of the wager goes to the selected household
							int gain = (int)(wagerThisPull * 0.5f);

							// granted after the exit when this NPC is on the selected household's home lot
							if (Actor.LotCurrent == PlumbBob.SelectedActor.LotHome)
							{
								familyGain += gain;
							}

							// An NPC's wager shows as a gain, e.g. 50 shows +25; the household
							// only receives it when the NPC is on the selected household's home
							// lot.
							ShowHouseholdFundsChanged(0, gain);
						}

						mCurrentStateMachine.RequestState(true, "x", "watch_idle", DriverRequestFlags.NodeOptOut);

						// Spin loop that SpinDelegate ends after the drawn spin time.
						success = DoLoop(ExitReason.Default,
							SpinDelegate, mCurrentStateMachine);

						AddOneShotScriptEventHandler(kStartSpinEventId, OnAnimationEvent);
						AddOneShotScriptEventHandler(kStopSpinEventId, OnAnimationEvent);

						// The result is rolled after the spin animation finishes, then GetWinnings
						// sizes the payout.
						SpinResults spin = GetSpinResults();

						winnings = GetWinnings(spin);

						switch (spin)
						{
							case SpinResults.Jackpot:
								AnimateSim("Jackpot");
								PostWinAffects(Actor, mCurrDef.mPlayStakes, spin, winnings, wagerThisPull);
								consecutiveLoss = 0;
								consecutiveWins++;
								break;

							case SpinResults.BigWin:
								AnimateSim("BigWin");
								PostWinAffects(Actor, mCurrDef.mPlayStakes, spin, winnings, wagerThisPull);
								consecutiveLoss = 0;
								consecutiveWins++;
								break;

							case SpinResults.Win:
								AnimateSim("Win");
								PostWinAffects(Actor, mCurrDef.mPlayStakes, spin, winnings, wagerThisPull);
								consecutiveLoss = 0;
								consecutiveWins++;
								break;

							case SpinResults.Loss:
							default:
								consecutiveLoss++;
								consecutiveWins = 0;
								AnimateSim("Lose");

								// A loss that empties the bankroll plays Broke instead of a
								// possible kick, so no kick refund follows the last wager.
								if (mFunds <= 0)
								{
									AnimateSim("Broke");
								}
								else if (RandomUtil.RandomChance(kKickMachineChance))
								{
									AnimateSim("KickMachine");
									winnings += (uint)wagerThisPull; // return wager on machine kick
								}

								ReportLoss(wagerThisPull);
								break;
						}

						// Keep this pull's proceeds
						mFunds += (int)winnings;

						// Caption is refreshed with the bankroll after this pull's winnings.
						DoUpdateCaption(mFunds, wagerThisPull);

						// up our pull count
						++totalPlays;

						// consecutive losses are stinky
						if (consecutiveLoss >= kConsecutiveLossesForColdMachine)
						{
							// Hot is dropped before cold is added so the two buffs never coexist.
							if (Actor.BuffManager.HasElement(unchecked((BuffNames)kHotSlotMachineStore)))
							{
								Actor.BuffManager.RemoveElement(unchecked((BuffNames)kHotSlotMachineStore));
							}

							Actor.BuffManager.AddElement(unchecked((BuffNames)kColdSlotMachineStore), MoodAxis.Aggressive, Origin.None);
						}

						// consecutive losses convince people they are unlucky
						if (consecutiveLoss >= kConsecutiveLossesForFeelUnlucky)
						{
							// Like the cold buff, this is re-forced on every further loss until a
							// win resets the counter.
							ForceFortuneBuffsOntoPlayer(Actor, BuffNames.Unlucky);
						}

						// consecutive wins convince people they are lucky
						if (consecutiveWins >= kConsecutiveWinsForFeelLucky)
						{
							ForceFortuneBuffsOntoPlayer(Actor, BuffNames.Lucky);
						}
					} // end of !exited before lever pulled prematurely

					// compute whether we're quitting early
					ExitReason reason = Actor.ExitReason & (ExitReason)~(ExitReason.MotiveFull);

					// MotiveFull is masked out because both delegates use it to end their DoLoop
					// normally; any other exit reason left from the pull, a timeout or a cancel
					// ends the session.
					if ((reason != ExitReason.None) || mPlaySlotTimedOut || Actor.InteractionQueue.GetCurrentInteraction().Cancelled)
					{
						success = false;
					}

					if (mCurrDef == null)
					{
						success = false;
					}
					else if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
					{
						// The loop then exits after one pull even when that pull won.
						success = false; // a lucky coin is good for a single pull
					}

					// The winnings popup is only shown for a pull that continues the session.
					if ((success == true) && (winnings > 0) && (Actor.IsInActiveHousehold))
					{
						ShowHouseholdFundsChanged(0, (int)winnings);
					}

					if (gSkill != null)
					{
						// Skill points are added on every pass, whether or not the lever was
						// pulled.
						Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, kGamblingGainPerSimMinute * 10.0f);
					}
				}
				while ((success == true) && (mFunds > 0));

				// Destroy the lucky coin
				if ((luckyCoin != null) && luckyCoinUsed)
				{
					// A coin that was pulled is destroyed; one that was only reserved goes back to
					// normal use.
					luckyCoin.UnParent();
					luckyCoin.Destroy();
					luckyCoin = null;
				}
				else if (luckyCoin != null)
				{
					luckyCoin.RemoveFromUseList(Actor);
				}

				// Commodity updates end before the exit animation and StandardExit, mirroring the
				// order used on entry.
				EndCommodityUpdates(success);
				AnimateSim("PlayerExit");
				StandardExit();

				Actor.LookAtManager.EnableLookAts();

				// Final accounting
				if (Actor.IsInActiveHousehold)
				{
					// A Lucky Coin session started with a nominal bankroll that nobody paid, so
					// that amount is removed before payout; a jackpot leaves 1500 + 7500, of which
					// 7500 is paid.
					if (mCurrDef.mPlayStakes == PlayStakes.LuckyCoin)
					{
						this.mFunds -= kLuckyCoinStakes;
					}

					// For the active household the remaining bankroll is paid to the selected
					// sim's household below.
					familyGain += mFunds;
				}
				else
				{
					// An NPC on the selected household's home lot gets its bankroll back, and the
					// household also gains whatever the NPC lost, e.g. a stake of 500 with 200
					// left adds 300 on top of the wager shares collected in the loop.
					if (Actor.LotCurrent == PlumbBob.SelectedActor.LotHome)
					{
						Actor.ModifyFunds(mFunds);

						if (mFunds < mCurrDef.mStakes)
						{
							familyGain += (mCurrDef.mStakes - mFunds);
						}
					}
				}

				// All household gains are paid in one call and announced with the household name
				// and amount.
				if (familyGain > 0)
				{
					PlumbBob.SelectedActor.ModifyFunds(familyGain);

					Actor.ShowTNSIfSelectable(LocalizeString("FamilyGainedFunds", PlumbBob.SelectedActor.Household.Name, familyGain),
						StyledNotification.NotificationStyle.kSystemMessage);
				}

				// cancel the time out
				if (Target.mPlaySlotTimeoutAlarm != AlarmHandle.kInvalidHandle)
				{
					// The alarm is removed and the handle reset so the next session starts without
					// a stale timer.
					Target.RemoveAlarm(Target.mPlaySlotTimeoutAlarm);

					Target.mPlaySlotTimeoutAlarm = AlarmHandle.kInvalidHandle;
				}

				// Clearing the definition lets this instance run again.
				mCaption = null;
				mCurrDef = null;

				return success;
			}

			/// <summary>
			/// Maps each event ID to the spin sound or to a coin or light effect on the machine; a
			/// null state machine client is ignored.
			/// </summary>
			void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				if (smc == null)
				{
					return;
				}

				// Coin effects go to the "_FX_1_" slot and light effects to "_FX_0_"; the light
				// effects are replaced only by their next start.
				switch (evt.EventId)
				{
					case kStartSpinEventId:
						Target.StartSpinSound();
						break;
					case kStopSpinEventId:
						Target.StopSpinSound();
						break;


					case kCoinsWinEventId:
						Target.mCoinsWinVFXHandle = Target.StartVFX(Target.mCoinsWinVFXHandle, "store_gamblingSlotMachine_coinsWin", "_FX_1_");
						break;
					case kCoinsWinEndEventId:
						Target.mCoinsWinVFXHandle = Target.StopVFX(Target.mCoinsWinVFXHandle);
						break;
					case kCoinsBigWinEventId:
						Target.mCoinsBigWinVFXHandle = Target.StartVFX(Target.mCoinsBigWinVFXHandle, "store_gamblingSlotMachine_coinsBigWin", "_FX_1_");
						break;
					case kCoinsBigWinEndEventId:
						Target.mCoinsBigWinVFXHandle = Target.StopVFX(Target.mCoinsBigWinVFXHandle);
						break;
					case kCoinsJackpotEventId:
						Target.mCoinsJackpotVFXHandle = Target.StartVFX(Target.mCoinsJackpotVFXHandle, "store_gamblingSlotMachine_coinsJackpot", "_FX_1_");
						break;
					case kCoinsJackpotEndEventId:
						Target.mCoinsJackpotVFXHandle = Target.StopVFX(Target.mCoinsJackpotVFXHandle);
						break;


					case kLightsBigWinEventId:
						Target.mLightsBigWinVFXHandle = Target.StartVFX(Target.mLightsBigWinVFXHandle, "store_gamblingSlotMachine_lightsBigWin", "_FX_0_");
						break;
					case kLightsJackpotEventId:
						Target.mLightsJackpotVFXHandle = Target.StartVFX(Target.mLightsJackpotVFXHandle, "store_gamblingSlotMachine_lightsJackpot", "_FX_0_");
						break;
				}
			}
		}

		/// <summary>
		/// Lets a qualifying sim tamper with the machine for kHackTime. On success the machine is
		/// flagged as hacked for kHackDuration minutes, which shrinks the roll in GetSpinResults;
		/// on failure the sim may be electrocuted.
		/// </summary>
		sealed class HackMachine : Interaction<Sim, SlotMachine>, IOutfitChangeInteraction, IInteractionInstance
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, SlotMachine, HackMachine>
			{
				/// <summary>
				/// Only direct player choice passes. A sim qualifies through Mechanical level 6 or
				/// more, Computer level 8 or more, or one of two traits.
				/// </summary>
				protected override bool Test(Sim a, SlotMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					bool validHacker = false;

					if (isAutonomous)
					{
						return false;
					}

					if (a.SkillManager.HasElement(SkillNames.Mechanical) &&
						(a.SkillManager.GetElement(SkillNames.Mechanical).SkillLevel >= 6))
					{
						validHacker = true;
					}

					if (a.SkillManager.HasElement(SkillNames.Computer) &&
						(a.SkillManager.GetElement(SkillNames.Computer).SkillLevel >= 8))
					{
						validHacker = true;
					}

					if (a.TraitManager.HasAnyElement(TraitNames.Evil, TraitNames.LongLiveCrimeCommunications))
					{
						validHacker = true;
					}

					if (validHacker)
					{
						// Hack and sabotage exclude each other: either flag blocks a new attempt,
						// and so does any sim already using the machine.
						if (target.mIsHacked || target.mIsSabotaged)
						{
							greyedOutTooltipCallback = delegate
							{
								return LocalizeString("AlreadyHacked");
							};
							return false;
						}

						// No hacking in use
						if (target.ActorsUsingMe.Count > 0)
						{
							greyedOutTooltipCallback = delegate
							{
								return LocalizeString("InUse");
							};
							return false;
						}
					}

					return validHacker;
				}

				protected override string GetInteractionName(Sim actor, SlotMachine target, InteractionObjectPair iop)
				{
					return LocalizeString("Hack");
				}
			}

			/// <summary>
			/// Ends the tampering loop after kHackTime through MotiveFull, which DoLoop treats as a
			/// normal finish.
			/// </summary>
			void HackDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime > kHackTime)
				{
					Actor.AddExitReason(ExitReason.MotiveFull);
				}
			}

			Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			/// <summary>
			/// Disposes the previous helper whenever it is replaced, so Cleanup setting null
			/// releases it.
			/// </summary>
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					if (mSwitchOutfitHelper != value)
					{
						if (mSwitchOutfitHelper != null)
						{
							mSwitchOutfitHelper.Dispose();
						}

						mSwitchOutfitHelper = value;
					}
				}
			}

			/// <summary>
			/// Routes to the machine, plays the hack animation for kHackTime, and applies the
			/// outcome only if that loop finished normally.
			/// </summary>
			protected override bool Run()
			{
				if (Actor == null || Target == null)
				{
					return false;
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					return false;
				}

				StandardEntry();

				EnterStateMachine("slots_store", "PlayerEnter", "x", "SlotMachineClassic");

				SetParameter("prizes", false);

				BeginCommodityUpdates();
				
				AnimateSim("Idle");
				AnimateSim("Hack");

				bool success = DoLoop(ExitReason.Finished | ExitReason.MotiveFull, HackDelegate, mCurrentStateMachine);

				if (success)
				{
					// Fails 30 in 100 by default. Of those failures, rolls below
					// kFailedHackSabotageElectrocuteChance electrocute the sim; the rest only show
					// a message and leave the machine unhacked.
					if (RandomUtil.RandomChance(kHackFailChance))
					{
						if (RandomUtil.GetInt(100) < kFailedHackSabotageElectrocuteChance)
						{

							// Robots get a negative buff instead of being singed or killed.
							if (Actor.SimDescription.IsRobot)
							{
								AnimateSim("Electrocuted");
								Actor.BuffManager.AddElement(BuffNames.BombedGoneNegative, Origin.FromElectricalFire);
							}
							else
							{
								// A human with the MusicCareer buff or the Unlucky trait dies from
								// the shock; others are singed.
								if (Actor.BuffManager.HasElement(BuffNames.MusicCareer) ||
									Actor.TraitManager.HasElement(TraitNames.Unlucky))
								{

									Actor.Kill(SimDescription.DeathType.Electrocution);
								}
								else
								{
									// failed attempt; singe
									BuffSinged.SingeViaInteraction(this, Origin.None);

									AnimateSim("Electrocuted");
								}
							}

							// Every electrocution path, including death, is reported to the fire
							// manager as a shock by this machine.
							FireManager.SimShockedBy(Actor, Target);
						}
						else
						{
							Actor.ShowTNSIfSelectable(LocalizeString("HackedThinkOddsAreBetter"), StyledNotification.NotificationStyle.kSystemMessage);
						}
					}
					else
					{
						Actor.ShowTNSIfSelectable(LocalizeString("HackedBetterOdds"), StyledNotification.NotificationStyle.kSystemMessage);
						Target.mIsHacked = true;

						// Any existing hack effect is stopped before a new one starts.
						if (Target.mHackVFXHandle != null)
						{
							Target.mHackVFXHandle = Target.StopVFX(Target.mHackVFXHandle);
						}

						Target.mHackVFXHandle = Target.StartVFX(Target.mHackVFXHandle, "store_gamblingSlotMachine_hack", "_FX_0_");

						// Always persisted so the hack still ends after a save and reload;
						// HackedCallback removes it and clears the flag.
						Target.mHackAlarmHandle = Target.AddAlarm(kHackDuration, TimeUnit.Minutes, Target.HackedCallback,
							"Hacked alarm", AlarmType.AlwaysPersisted);
					}
				}

				EndCommodityUpdates(success);
				AnimateSim("PlayerExit");
				StandardExit();

				return success;
			}

			/// <summary>
			/// Releases any outfit helper before base cleanup.
			/// </summary>
			public override void Cleanup()
			{
				SwitchOutfitHelper = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// Same flow as HackMachine, but available only to Special Snowflake sims and setting
		/// mIsSabotaged, which enlarges the roll.
		/// </summary>
		sealed class SabotageMachine : Interaction<Sim, SlotMachine>, IOutfitChangeInteraction, IInteractionInstance
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, SlotMachine, SabotageMachine>
			{
				protected override bool Test(Sim a, SlotMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Unlike hacking, autonomy is not excluded here.
					bool validHacker = a.TraitManager.HasAnyElement(TraitNames.SpecialSnowflake);
					
					if (validHacker)
					{
						if (target.mIsHacked || target.mIsSabotaged)
						{
							greyedOutTooltipCallback = delegate
							{
								return LocalizeString("AlreadyHacked");
							};
							return false;
						}
					}

					// No sabotage in use
					if (validHacker && target.ActorsUsingMe.Count > 0)
					{
						greyedOutTooltipCallback = delegate
						{
							return LocalizeString("InUse");
						};
						return false;
					}

					return validHacker;
				}

				protected override string GetInteractionName(Sim actor, SlotMachine target, InteractionObjectPair iop)
				{
					return LocalizeString("Sabotage");
				}
			}

			void SabotageDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime > kSabotageTime)
				{
					Actor.AddExitReason(ExitReason.MotiveFull);
				}
			}

			Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return mSwitchOutfitHelper;
				}
				set
				{
					if (mSwitchOutfitHelper != value)
					{
						if (mSwitchOutfitHelper != null)
						{
							mSwitchOutfitHelper.Dispose();
						}

						mSwitchOutfitHelper = value;
					}
				}
			}

			protected override bool Run()
			{
				if (Actor == null || Target == null)
				{
					return false;
				}

				if (!Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0))
				{
					return false;
				}

				StandardEntry();
				
				EnterStateMachine("slots_store", "PlayerEnter", "x", "SlotMachineClassic");

				SetParameter("prizes", false);

				BeginCommodityUpdates();

				AnimateSim("Idle");
				AnimateSim("Hack");
				
				// Ends after kSabotageTime through SabotageDelegate.
				bool success = DoLoop(ExitReason.Finished | ExitReason.MotiveFull, SabotageDelegate, mCurrentStateMachine);

				if (success)
				{
					// A failed sabotage has the same electrocution and death rules as a failed
					// hack.
					if (RandomUtil.RandomChance(kSabotageFailChance))
					{
						if (RandomUtil.GetInt(100) < kFailedHackSabotageElectrocuteChance)
						{

							if (Actor.SimDescription.IsRobot)
							{
								AnimateSim("Electrocuted");
								Actor.BuffManager.AddElement(BuffNames.BombedGoneNegative, Origin.FromElectricalFire);
							}
							else
							{
								if (Actor.BuffManager.HasElement(BuffNames.MusicCareer) ||
									Actor.TraitManager.HasElement(TraitNames.Unlucky))
								{

									Actor.Kill(SimDescription.DeathType.Electrocution);
								}
								else
								{
									// failed attempt; singe
									BuffSinged.SingeViaInteraction(this, Origin.None);

									AnimateSim("Electrocuted");
								}
							}

							FireManager.SimShockedBy(Actor, Target);
						}
						else
						{
							Actor.ShowTNSIfSelectable(LocalizeString("SabotagedThinkOddsAreBetter"), StyledNotification.NotificationStyle.kSystemMessage);
						}
					}
					else
					{
						Actor.ShowTNSIfSelectable(LocalizeString("SabotagedWorseOdds"), StyledNotification.NotificationStyle.kSystemMessage);
						Target.mIsSabotaged = true;
						Target.mSabotageVFXHandle = Target.StartVFX(Target.mSabotageVFXHandle, "store_gamblingSlotMachine_sabotage", "_FX_0_");
						// Always persisted; SabotagedCallback removes it, stops the effect and
						// clears the flag.
						Target.mSabotageAlarmHandle = Target.AddAlarm(kSabotageDuration, TimeUnit.Minutes, Target.SabotagedCallback,
							"Sabotaged alarm", AlarmType.AlwaysPersisted);
					}
				}

				EndCommodityUpdates(success);
				AnimateSim("PlayerExit");
				StandardExit();

				return success;
			}

			public override void Cleanup()
			{
				SwitchOutfitHelper = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// Lets a sim stand near a machine someone is playing, react while waiting, then cheer or
		/// harass and report a distraction to the players' gambling skill.
		/// </summary>
		sealed class WatchMachine : Interaction<Sim, SlotMachine>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, SlotMachine, WatchMachine>
			{

				/// <summary>
				/// Needs at least one other user and a machine that is being played, not hacked or
				/// sabotaged.
				/// </summary>
				protected override bool Test(Sim a, SlotMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Nobody there
					if (target.ActorsUsingMe.Count == 0)
					{
						return false;
					}

					// Can't watch yourself
					if (target.ActorsUsingMe.Contains(a))
					{
						return false;
					}

					// Can't watch hacking or sabotage
					if (!CanBeWatched(target))
					{
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, SlotMachine target, InteractionObjectPair iop)
				{
					return LocalizeString("WatchMachine", actor);
				}
			}

			/// <summary>
			/// Goes through users in list order and decides on the first one whose current
			/// interaction is a hack, sabotage or play; users doing anything else are skipped.
			/// </summary>
			static bool CanBeWatched(SlotMachine sm)
			{
				List<Sim> usingMe = sm.ActorsUsingMe;

				foreach (Sim s in usingMe)
				{
					if (s != null)
					{
						Interaction<Sim, SlotMachine> currInter = s.InteractionQueue.GetCurrentInteraction() as Interaction<Sim, SlotMachine>;

						// Can't watch hacking or sabotage
						if ((currInter is SabotageMachine) || (currInter is HackMachine))
						{
							return false;
						}

						// Can watch playing
						if (currInter is PlaySlots)
						{
							return true;
						}
					}
				}

				// No user is playing, so there is nothing to watch.
				return false;
			}

			protected override bool Run()
			{
				if (Actor == null || Target == null)
				{
					return false;
				}

				// A failed route plays the route failure reaction and ends the watch.
				if (!Actor.RouteToObjectRadius(Target, kWatchRadius))
				{
					Actor.PlayRouteFailure();
					return false;
				}

				// Checked again after routing because the player may have left or changed
				// interactions meanwhile.
				if (!CanBeWatched(Target))
				{
					return false;
				}

				StandardEntry();
				
				BeginCommodityUpdates();

				EnterStateMachine("slots_store", "WatcherEnter", "x", "SlotMachineClassic");

				Actor.ClearExitReasons();

				// WatchLoopDelegate adds the exit reasons that end this loop.
				bool success = DoLoop(ExitReason.Default, WatchLoopDelegate, mCurrentStateMachine);

				// If play stopped or turned into tampering during the loop, the watcher leaves
				// without reacting.
				if (!success || !CanBeWatched(Target))
				{
					EndCommodityUpdates(false);
					StandardExit();
					return false;
				}

				// Any listed trait picks the harass animation; every other sim cheers.
				if (success && Actor.TraitManager.HasAnyElement(TraitNames.Coward, TraitNames.LazyWoohooer,
					TraitNames.Hoarder, TraitNames.Evil, TraitNames.Frugal, TraitNames.Loner, TraitNames.Unflirty,
					TraitNames.Aggressive, TraitNames.Neat, TraitNames.Friendly, TraitNames.Kleptomaniac))
				{
					AnimateSim("WatchHarass");
				}
				else
				{
					AnimateSim("WatchCheer");
				}

				// Every other user of the machine gets a Distraction report.
				ReportDistractionToSkillViaReflection();

				EndCommodityUpdates(success);
				AnimateSim("WatchExit");
				StandardExit();

				return success;
			}

			/// <summary>
			/// Runs each watch tick. It ends the loop once nobody is using the machine or
			/// kWatchTimeBeforeRecting has passed, stops it early if play turns into tampering, and
			/// otherwise plays a random reaction and waits for it to finish.
			/// </summary>
			void WatchLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if ((Target.ActorsUsingMe.Count == 0) || (loopData.mLifeTime > kWatchTimeBeforeRecting))
				{
					Actor.AddExitReason(ExitReason.StageComplete);
					return;
				}

				if (!CanBeWatched(Target))
				{
					Actor.AddExitReason(ExitReason.ConversationStopped);
					return;
				}

				// harass or cheer
				ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(new ReactionTypes[] {
					ReactionTypes.HappyAutonomous, ReactionTypes.SoBored, ReactionTypes.DareYou, ReactionTypes.Burp, ReactionTypes.Sleep});

				Actor.PlayReaction(reaction, Target, ReactionSpeed.WaitToFinish);
			}

			/// <summary>
			/// Calls a Distraction member by name through reflection on each other user's gambling
			/// skill; users without that skill or member are skipped.
			/// </summary>
			void ReportDistractionToSkillViaReflection()
			{

				foreach (Sim s in Target.ActorsUsingMe)
				{
					// Check distracted sim skill
					if (s != Actor)
					{
						Skill skill = s.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);

								if (skill != null)
								{
									// For some reason we cannot call the internal method 
									MemberInfo[] mi = skill.GetType().GetMember("Distraction");

									if (mi.Length > 0)
									{
										skill.GetType().InvokeMember("Distraction", BindingFlags.InvokeMethod, null, skill, null);
									}
					}
				}
				}
			}
		}

		/// <summary>
		/// Alarm callback that ends a hack: it removes the alarm, stops the effect and clears the
		/// flag so odds return to normal.
		/// </summary>
		private void HackedCallback()
		{
			if (mHackAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mHackAlarmHandle);
				mHackAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			mHackVFXHandle = StopVFX(mHackVFXHandle);

			mHackVFXHandle = null;

			mIsHacked = false;
		}

		/// <summary>
		/// Alarm callback that ends a sabotage the same way.
		/// </summary>
		private void SabotagedCallback()
		{
			if (mSabotageAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mSabotageAlarmHandle);
				mSabotageAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			mSabotageVFXHandle = StopVFX(mSabotageVFXHandle);

			mSabotageVFXHandle = null;

			mIsSabotaged = false;
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		
		/// <summary>
		/// Registers the four interactions on the machine; the Play singleton expands into four
		/// stake entries through AddInteractions.
		/// </summary>
		public override void OnStartup()
		{
			AddInteraction(PlaySlots.Singleton);
			AddInteraction(HackMachine.Singleton);
			AddInteraction(SabotageMachine.Singleton);
			AddInteraction(WatchMachine.Singleton);
		}

		/// <summary>
		/// The flag is raised only for the duration of base.OnPick, so GetInteractionName sees it
		/// only while the pick menu is built.
		/// </summary>
		public override void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
		{
			mWasPicked = true;
			base.OnPick(eventArgs, gameObjectHit);
			mWasPicked = false;
		}

		/// <summary>
		/// Matches any top-level inventory stack whose instance name contains "LuckyCoin".
		/// </summary>
		bool SimHasLuckyCoin(Sim actor)
		{
			foreach (GameObject g in actor.Inventory.GetTopStackItems())
			{
				if (g != null)
				{
					if (g.ObjectInstanceName.Contains("LuckyCoin"))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same match as SimHasLuckyCoin, returning the first coin found, or null.
		/// </summary>
		GameObject GetLuckyCoin(Sim actor)
		{
			foreach (GameObject g in actor.Inventory.GetTopStackItems())
			{
				if (g != null)
				{
					if (g.ObjectInstanceName.Contains("LuckyCoin"))
					{
						return g;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Re-applies Lucky or Unlucky at full length by going through travel buffs. It returns
		/// false for a missing sim or buff manager, or when the buff is not in the buff dictionary.
		/// </summary>
		static bool ForceFortuneBuffsOntoPlayer(Sim SimToBuff, BuffNames buff)
		{

			if ((SimToBuff == null) || (SimToBuff.BuffManager == null))
			{
				return false;
			}
			
			// Remove Lucky AND Unlucky
			SimToBuff.BuffManager.ForceRemoveBuff(buff);

			// The requested buff is removed above, and its opposite is removed here, so the two
			// never coexist.
			if (buff == BuffNames.Lucky)
			{
				SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.Unlucky);
			}
			else if (buff == BuffNames.Unlucky)
			{
				SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.Lucky);
			}

			// if we have the opposing trait, return; can't buff anyway
			if (((buff == BuffNames.Unlucky) && SimToBuff.HasTrait(TraitNames.Lucky))
				|| ((buff == BuffNames.Lucky) && SimToBuff.HasTrait(TraitNames.Unlucky)))
			{
				// An opposing trait stops the buff from being added, yet both buffs have already
				// been removed and the call still returns true.
				return true;
			}

			// Store values
			ulong buffGuid = (ulong)buff;

			// The list is created when missing, so the null check below always passes.
			if (SimToBuff.SimDescription.TravelBuffs == null)
			{
				SimToBuff.SimDescription.TravelBuffs = new List<BuffInstance>(1);
			}

			// Get travel buffs
			if (SimToBuff.SimDescription.TravelBuffs != null)
			{
				BuffInstance bi = null;

				BuffManager.BuffDictionary.TryGetValue(buffGuid, out bi);

				if (bi != null)
				{
					// A clone of the dictionary entry is used so the shared instance is not
					// changed.
					BuffInstance fixedBuffInstance = bi.Clone();

					// The timeout is reset to the buff's full length, so each force restarts its
					// duration.
					fixedBuffInstance.mTimeoutCount = fixedBuffInstance.mBuff.TimeoutSimMinutes;

					SimToBuff.SimDescription.TravelBuffs.Add(fixedBuffInstance);

					// commit travel buffs
					SimToBuff.BuffManager.LoadBuffsFromTravel(SimToBuff.SimDescription);

					// The buff is committed through LoadBuffsFromTravel, which loads the sim's
					// travel buff list into the buff manager.
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Starts the spin sound on this object only when none is playing, and keeps its handle for
		/// StopSpinSound.
		/// </summary>
		private void StartSpinSound()
		{
			if (mSpinAudioHandle == 0)
			{
				mSpinAudioHandle = Audio.StartObjectSound(this.ObjectId, "slot_spin_lp", true);
			}
		}

		/// <summary>
		/// Stops the sound and resets the handle to zero so the next spin can start a new one.
		/// </summary>
		private void StopSpinSound()
		{
			if (mSpinAudioHandle != 0)
			{
				Audio.StopObjectSound(this.ObjectId, mSpinAudioHandle);

				mSpinAudioHandle = 0;
			}
		}

		/// <summary>
		/// Stops the handle it is given, creates the named effect bone-parented to the given slot
		/// and starts it. Callers must store the returned handle, which is null if creation fails.
		/// </summary>
		public VisualEffect StartVFX(VisualEffect vfxHandle, string vfxName, string slotHashName)
		{
			// In case the vfxHandle is set, stop the existing effect.
			if (vfxHandle != null)
			{
				StopVFX(vfxHandle);
			}

			vfxHandle = VisualEffect.Create(vfxName);
			if (vfxHandle != null)
			{
				vfxHandle.SetUseBoneParenting(true);
				vfxHandle.ParentTo(this, Slots.Hash(slotHashName));
				vfxHandle.Start();
			}

			return vfxHandle;
		}

		/// <summary>
		/// Stops and disposes the effect if present and always returns null, so callers assign the
		/// result to clear their field.
		/// </summary>
		public VisualEffect StopVFX(VisualEffect vfxHandle)
		{
			if (vfxHandle != null)
			{
				vfxHandle.Stop();
				vfxHandle.Dispose();
			}

			return null;
		}
	}
}
