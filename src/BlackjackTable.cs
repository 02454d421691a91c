/*
 * Runs a four-seat blackjack table. A dealer task on the table drives each round, and each seated
 * sim's PlayBlackjack interaction plays the actions that task hands it. PlayBlackjack.Run seats
 * the sim, queues it through AddPlayerToTable and starts Deal through StartDealing when no dealer
 * runs yet. Deal admits queued players at the top of each round, rolls the dealer and hand
 * outcomes, drives the table state machine and card props, and pushes actions such as PlaceBet,
 * Hit, Won or Cleanup into each player. The dealer then waits on ActionsAreComplete, which stays
 * false while any seated player still holds an unplayed action, so table and sims advance in
 * lockstep. Hack and sabotage interactions shift every player's odds for a timed period, watchers
 * react and distract players, and debug interactions can force the hand result.
 */
using System.Collections.Generic;
using System.Reflection;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Tables;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Seating;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.ThumbnailCreation;

namespace Sims3.Store.Objects
{
  [RuntimeExport]
  public class BlackjackTable : Desk, ICantBeDetonated
  {
    /// <summary>
    /// Skill id cast to SkillNames wherever the gambling skill is looked up, added, given points or
    /// reported to; the value is used as given.
    /// </summary>
    private const ulong kGamblingSkillStoreGUID = 0xC471A2ul;
    /// <summary>
    /// Substring(6) drops the leading "Sims3." so the key becomes "Store/Objects/BlackjackTable";
    /// LocalizeString appends ":" and the entry name to it.
    /// </summary>
    private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/" + "BlackjackTable";
    protected const string kActorName = "blackjacktable";
    /// <summary>
    /// Seat count. Every per-seat array is sized by it and indexed by the same seat number i, which
    /// lines up with kPlayerSlots[i], kSlotNames[i] and cards 3*i to 3*i+2.
    /// </summary>
    private const int kNumPlayers = 4;

    /// <summary>
    /// One add-on shared by every table; the Surface property pairs it with whichever table is
    /// asked.
    /// </summary>
    protected static SurfaceAddOn mDeskSurfaceAddon = new SurfaceAddOn();

    /// <summary>
    /// Chair slots, one per seat; the array index is the seat number used by mPlayers,
    /// mPlayersToAdd, mPlayersToRemove and the deal events.
    /// </summary>
    public static Slot[] kPlayerSlots = { (Slot)0xA820F8A5u, (Slot)0xA820F8A4u, (Slot)0xA820F8A7u, (Slot)0xA820F8A6u };
    /// <summary>
    /// State machine parameter names, one per seat, set in SetupRound to the value picked from
    /// kSlotStates.
    /// </summary>
    public static string[] kSlotNames = { "Action_0", "Action_1", "Action_2", "Action_3" };
    /// <summary>
    /// Indexed by the integer value of an ActionType (0 to 4) for each seat and for the dealer;
    /// ActionType.Invalid (-1) must never be used as an index here.
    /// </summary>
    public static string[] kSlotStates = { "expert", "normal", "novice", "poor", "skilled" };
    /// <summary>
    /// Seat order in which PickChairSlot scans the chairs, both when matching a given chair and
    /// when building the list of open chairs.
    /// </summary>
    public static int[] kPreferredSlots = { 2, 0, 3, 1 };

    public enum ActionType
    {
      /// <summary>
      /// TotalTypes shares the value 4 with Blackjack. The integer values double as indexes into
      /// kSlotStates, so a new value past 4 would need a matching entry there.
      /// </summary>
      Invalid = -1, Empty = 0, Stay = 1, Hit = 2, Bust = 3, Blackjack = 4, TotalTypes = 4
    }

    /// <summary>
    /// Per-seat action chosen in SetupRound. Empty marks an unoccupied seat and makes
    /// RunPlayerAction skip that seat's decision and bust states.
    /// </summary>
    private ActionType[] mPlayerActions = new ActionType[kNumPlayers];

    public enum HandResult
    {
      Win = 0, Loss = 1, Push = 2, Blackjack = 3
    }
    /// <summary>
    /// Per-seat result rolled in DetermineHandOutcome; RunPlayerFinalAction turns it into the
    /// payout action for that seat.
    /// </summary>
    private HandResult[] mWinLossForRound = new HandResult[kNumPlayers];

    /// <summary>
    /// None means no hack is active. Good raises and Bad lowers every player's odds through
    /// GetOddsBonus until ResetHack runs.
    /// </summary>
    public enum HackType
    {
      None = 0, Good = 1, Bad = 2
    }

    /// <summary>
    /// Animation event ids raised by the table state machine. Deal registers a one-shot handler for
    /// each of them every round, and OnAnimationEvent maps each to a seat; deal events show a
    /// seat's first two cards.
    /// </summary>
    private const uint kDealCard0 = 103, kDealCard1 = 102, kDealCard2 = 101, kDealCard3 = 100, kDealSelf = 500;
    /// <summary>
    /// Hit events reveal the third card of one seat or of the dealer.
    /// </summary>
    private const uint kHitCard0 = 250, kHitCard1 = 251, kHitCard2 = 252, kHitCard3 = 253, kHitSelf = 502;
    /// <summary>
    /// Remove events hide all three cards of one seat, or of the dealer, and start that seat's
    /// clean-up effect.
    /// </summary>
    private const uint kRemoveCard0 = 203, kRemoveCard1 = 202, kRemoveCard2 = 201, kRemoveCard3 = 200, kRemoveSelf = 501;

    /// <summary>
    /// Three entries per seat, so mCards[i] is placed at kCardSlots[i]. The three cards of a seat
    /// share one slot and are spread sideways in CreateCards.
    /// </summary>
    Slot[] kCardSlots = {
      (Slot)0xA820F8AFu, (Slot)0xA820F8AFu, (Slot)0xA820F8AFu,
      (Slot)0xA820F8AEu, (Slot)0xA820F8AEu, (Slot)0xA820F8AEu,
      (Slot)0xA820F8A1u, (Slot)0xA820F8A1u, (Slot)0xA820F8A1u,
      (Slot)0xA820F8A0u, (Slot)0xA820F8A0u, (Slot)0xA820F8A0u
    };
    /// <summary>
    /// All three dealer cards share this slot and are spread sideways the same way as player cards.
    /// </summary>
    Slot kDealerCardSlot = (Slot)0x4FE76A18u;
    /// <summary>
    /// Players taking part in the current round. Only AddPendingPlayers and RemovePendingPlayers,
    /// called from Deal, change it, so membership shifts only between rounds.
    /// </summary>
    private Sim[] mPlayers = new Sim[kNumPlayers];
    /// <summary>
    /// Players queued by AddPlayerToTable; they move into mPlayers at the start of the next round.
    /// </summary>
    private Sim[] mPlayersToAdd = new Sim[kNumPlayers];
    /// <summary>
    /// Players queued by RemovePlayerFromTable; their seats are cleared at the end of the round, so
    /// a leaving sim still counts until then.
    /// </summary>
    private Sim[] mPlayersToRemove = new Sim[kNumPlayers];
    /// <summary>
    /// Task running Deal. Non-null means a dealer loop is active (IsDealerActive), and Cleanup
    /// destroys it.
    /// </summary>
    private OneShotFunction mDealerFunction = null;
    /// <summary>
    /// Table-side state machine, acquired on the first Deal and disposed in Cleanup.
    /// </summary>
    private StateMachineClient mStateMachine = null;
    /// <summary>
    /// Dealer action rolled for the round. Blackjack here overrides every player's result to Loss.
    /// </summary>
    private ActionType mDealerAction;

    /// <summary>
    /// Three card props per seat, created out of world in CreateCards and destroyed in
    /// DestroyCards.
    /// </summary>
    private GameObject[] mCards = new GameObject[kNumPlayers * 3];
    private GameObject[] mDealerCards = new GameObject[3];

    /// <summary>
    /// Set only through DoHackTable and cleared by ResetHack when the hack alarm fires.
    /// </summary>
    private HackType mCurrentHack = HackType.None;
    /// <summary>
    /// When true, DetermineHandOutcome gives every seat DBG_PlayerResult instead of rolling, unless
    /// the dealer has blackjack.
    /// </summary>
    private bool DBG_ForcePlayerResult = false;
    private HandResult DBG_PlayerResult;

    /// <summary>
    /// Each effect field is non-null while its effect plays, so the Start methods do nothing when
    /// called a second time.
    /// </summary>
    private VisualEffect mVisualEffectHackEyes = null;
    private VisualEffect mVisualEffectSabotageEyes = null;

    /// <summary>
    /// Buy-in charged when a sim sits down. The whole stake becomes the sim's chips (mFunds), and
    /// whatever is left is paid back when the sim leaves.
    /// </summary>
    [Tunable]
    [TunableComment("Range: Positive int. Buy-in amount when playing low stakes.")]
    private static int kLowStakes = 100;
    [Tunable]
    [TunableComment("Range: Positive int. Buy-in amount when playing medium stakes.")]
    private static int kMediumStakes = 500;
    [Tunable]
    [TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
    private static int kHighStakes = 1000;
    /// <summary>
    /// Each stake is also compared with the chosen stake in PlayBlackjack.Run to pick the chip
    /// material; if two stakes are tuned equal, the check that comes later wins.
    /// </summary>
    [Tunable]
    [TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
    private static int kMegaStakes = 10000;


    /// <summary>
    /// Rolled once per seated player per round in SetupRound. On success the seat animates a hit
    /// whatever its hand result.
    /// </summary>
    [Tunable]
    [TunableComment("Percent chance of drawing an extra card during the round")]
    private static float kChanceOfDrawingExtraCard = 60;

    /// <summary>
    /// Rolled before the bust chance and takes precedence: when both rolls succeed, the dealer gets
    /// blackjack.
    /// </summary>
    [Tunable]
    [TunableComment("Percent of time dealer gets blackjack")]
    private static float kDealerBlackjackPercent = 6f;
    /// <summary>
    /// With default tuning the dealer shows a bust 0.94 * 30 = 28.2 percent of the time, since
    /// blackjack takes the rounds where both rolls succeed.
    /// </summary>
    [Tunable]
    [TunableComment("Percent of time dealer goes bust")]
    private static float kDealerBustPercent = 30f;

    /// <summary>
    /// The four odds tables are indexed by gambling skill level, 11 entries for levels 0 to 10.
    /// DetermineHandOutcome passes them together as weights to GetWeightedIndex; at level 0 the
    /// weights are 39, 9, 52 and 4.6.
    /// </summary>
    [Tunable]
    [TunableComment("Blackjack odds based on skill level")]
    private static float[] kWinningOdds = new float[] { 39, 39, 41, 43, 45, 47, 48, 50, 52, 54, 55 };
    [Tunable]
    [TunableComment("Blackjack odds based on skill level")]
    private static float[] kPushOdds = new float[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 };
    /// <summary>
    /// The odds bonus is subtracted here while it is added to win and blackjack. At level 10 with a
    /// bonus of 15 this weight drops from 36 to 21.
    /// </summary>
    [Tunable]
    [TunableComment("Blackjack odds based on skill level")]
    private static float[] kLoseOdds = new float[] { 52, 52, 50, 48, 46, 44, 43, 41, 39, 37, 36 };
    [Tunable]
    [TunableComment("Blackjack odds based on skill level")]
    private static float[] kBlackjackOdds = new float[] { 4.6f, 4.6f, 4.8f, 5.0f, 5.2f, 5.4f, 5.6f, 5.8f, 6.0f, 6.2f, 6.4f };

    /// <summary>
    /// Scales the base wager, a tenth of the stake, for the aggressive tone: stake 500 gives 50,
    /// and 50 * 1.5 = 75.
    /// </summary>
    [Tunable]
    [TunableComment("Multiplier for big bets")]
    private static float kBetMax = 1.5f;
    /// <summary>
    /// Scales the base wager for the conservative tone: stake 500 gives 50, and 50 * 0.8 = 40.
    /// </summary>
    [Tunable]
    [TunableComment("Multiplier for small bets")]
    private static float kBetMin = .8f;

    /// <summary>
    /// Run grants ten times this per completed round (300 points by default); WatchTable grants 2.5
    /// times it (75).
    /// </summary>
    [Tunable]
    [TunableComment("Rate gambling skill increases every sim minute.  GPE Default: 30")]
    private static float kGamblingGainPerSimMinute = 30.0f;

    /// <summary>
    /// Run sets its finish time this many minutes after the sim sits down. The sim then stops after
    /// the first round that ends past it, or earlier on a stress exit, empty chips or cancel.
    /// </summary>
    [Tunable]
    [TunableComment("Minutes to play before being done, barring stress exits")]
    private static float kMinutesToPlay = 360;

    /// <summary>
    /// Rolled in HackTable only when no shock happened; when it fails the table gets a Bad hack.
    /// </summary>
    [Tunable]
    [TunableComment("Percent of time hacking table results in better results")]
    private static float kChanceOfGoodHack = 60;

    /// <summary>
    /// In SabotageTable a failed sabotage installs a Good hack, which raises players' odds instead.
    /// </summary>
    [Tunable]
    [TunableComment("Percent of time sabotage table fails")]
    private static float kChanceOfFailedSabotage = 30;

    /// <summary>
    /// Alarm length set in DoHackTable; 1440 minutes is one sim day.
    /// </summary>
    [Tunable]
    [TunableComment("Duration of hack in sim minutes.  GPE Default 1440 = 1 sim day")]
    private static float kHackDuration = 24f * 60f;

    /// <summary>
    /// Radius WatchTable routes within before it starts watching.
    /// </summary>
    [Tunable]
    [TunableComment("Maximum meters away to stand to watch the table")]
    private static float kWatchRadius = 2f;

    /// <summary>
    /// WatchLoopDelegate ends the watch loop once the loop lifetime passes this value, after which
    /// Run plays the cheer or harass animation.
    /// </summary>
    [Tunable]
    [TunableComment("Minutes to watch before cheering or harassing.  ")]
    private static float kWatchTimeBeforeRecting = 10;
    /// <summary>
    /// Added in GetOddsBonus when the sim counts cards with Logic above 6, subtracted when it
    /// counts cards with less.
    /// </summary>
    [Tunable]
    [TunableComment("Odds increase when successfully counting cards")]
    private static float kOddsIncreaseForCardCounting = 5;

    /// <summary>
    /// Added for a lucky buff and subtracted for an unlucky one; a sim with both gets no change.
    /// </summary>
    [Tunable]
    [TunableComment("Odds increase/decrease for lucky/unlucky sims")]
    private static float kOddsChangeForLuckySims = 5;

    /// <summary>
    /// Added for a Good hack and subtracted for a Bad one.
    /// </summary>
    [Tunable]
    [TunableComment("Odds increase/decrease for hacked table")]
    private static float kOddsChangeForHackedTable = 5;

    /// <summary>
    /// Bonus given in ReportWin to each party the winner is involved with, if that party is on the
    /// winner's current lot.
    /// </summary>
    [Tunable]
    [TunableComment("Party score change when someone wins a hand")]
    private static float kMoodPartyScoreModifier = 1;

    /// <summary>
    /// Per-minute social gain used in PlayBlackjackCallback: 100 / 60 per unit of loop delta time,
    /// only while more than one sim uses the table.
    /// </summary>
    [Tunable]
    [TunableComment("Social motive increase when used with another sim")]
    private static float kSocialGain = 100;

    /// <summary>
    /// Chance that HackTable or SabotageTable shocks the sim instead of changing the table.
    /// </summary>
    [Tunable]
    [TunableComment("Odds of getting electrocuted while hacking")]
    private static float kChanceOfShock = 20;

    /// <summary>
    /// Builds the full key as sLocalizationKey + ":" + name, for example
    /// "Store/Objects/BlackjackTable:HackTable".
    /// </summary>
    private static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
    }

    /// <summary>
    /// Builds a new pair on each get, always over the shared add-on.
    /// </summary>
    public override SurfacePair Surface
    {
      get { return new SurfacePair(mDeskSurfaceAddon, this); }
    }

    public override void OnCreation()
    {
      base.OnCreation();
    }

    /// <summary>
    /// Registers the menu interactions in this order: practice play, the four stakes from mega to
    /// low, then hack, sabotage and watch. The panel geometry starts on; hack and sabotage switch
    /// it off and back on around their animation.
    /// </summary>
    public override void OnStartup()
    {
      base.OnStartup();

      AddInteraction(PlayBlackjack.SingletonNoMoney);
      AddInteraction(PlayBlackjack.SingletonMegaStake);
      AddInteraction(PlayBlackjack.SingletonHighStake);
      AddInteraction(PlayBlackjack.SingletonMedStake);
      AddInteraction(PlayBlackjack.SingletonLowStake);
      AddInteraction(HackTable.Singleton);
      AddInteraction(SabotageTable.Singleton);
      AddInteraction(WatchTable.Singleton);
      SetGeometryState("panelOn");
    }

    /// <summary>
    /// Debug menu gets one entry per hand result, each of which forces that result for every later
    /// hand at this table.
    /// </summary>
    protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
    {
      base.AddDebugInteractions(debugInteractions);

      debugInteractions.Add(DEBUG_SetPlayerResult.SingletonWin);
      debugInteractions.Add(DEBUG_SetPlayerResult.SingletonLoss);
      debugInteractions.Add(DEBUG_SetPlayerResult.SingletonPush);
      debugInteractions.Add(DEBUG_SetPlayerResult.SingletonBlackjack);
    }

    /// <summary>
    /// A reset tears down the dealer task, state machine, effects and cards the same way Dispose
    /// does.
    /// </summary>
    protected override void DoReset(ResetInformation resetInformation)
    {
      base.DoReset(resetInformation);
      Cleanup();
    }

    public override void Dispose()
    {
      Cleanup();
      base.Dispose();
    }

    /// <summary>
    /// Every step checks for null or loops over null entries, so a second call after a reset, or at
    /// the end of Deal, finds nothing left to release. Destroying the dealer task clears
    /// IsDealerActive, which ends the loops of seated players and watchers.
    /// </summary>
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

      RemoveShootCardEffect();
      RemoveSuckCardEffect();
      RemoveHackedEyesEffect();
      RemoveSabotagedEyesEffect();
      DestroyCards();
    }

    /// <summary>
    /// Only a ChairDining whose parent is this very table counts as in front; any other object,
    /// including a chair at another table, returns false.
    /// </summary>
    public override bool IsObjectInFrontOfMe(IGameObject gameObject)
    {
      ChairDining chair = gameObject as ChairDining;

      if (chair == null)
        return false;

      Sims3.Store.Objects.BlackjackTable table = chair.Parent as Sims3.Store.Objects.BlackjackTable;

      return (table == this);
    }

    /// <summary>
    /// A single fire position, the table's spot on the floor.
    /// </summary>
    public override Vector3[] GetFirePositions()
    {
      return new Vector3[] { PositionOnFloor };
    }

    /// <summary>
    /// True from StartDealing until Cleanup. PlayBlackjack, WatchTable and the watch test poll it
    /// to decide whether to keep going.
    /// </summary>
    public bool IsDealerActive { get { return mDealerFunction != null; } }

    /// <summary>
    /// Creates the effect only once; a call while it already exists does nothing. All table effects
    /// share one parent slot.
    /// </summary>
    public void StartHackedEyesEffect()
    {
        if (mVisualEffectHackEyes == null)
        {
            mVisualEffectHackEyes = VisualEffect.Create("store_gamblingBlackjack_eyesHack");
            mVisualEffectHackEyes.ParentTo(this, (Slot)0x318A282Du);
            mVisualEffectHackEyes.Start();
        }
    }

    /// <summary>
    /// Stops and disposes the effect, then clears the field so a later hack can start it again.
    /// </summary>
    public void RemoveHackedEyesEffect()
    {
        if (mVisualEffectHackEyes != null)
        {
            mVisualEffectHackEyes.Stop();
            mVisualEffectHackEyes.Dispose();
            mVisualEffectHackEyes = null;
        }
    }

    public void StartSabotagedEyesEffect()
    {
        if (mVisualEffectSabotageEyes == null)
        {
            mVisualEffectSabotageEyes = VisualEffect.Create("store_gamblingBlackjack_eyesSabotage");
            mVisualEffectSabotageEyes.ParentTo(this, (Slot)0x318A282Du);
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
    /// One deal effect per seat, indexed by seat number.
    /// </summary>
    private VisualEffect[] mVisualEffectShootCards = new VisualEffect[kNumPlayers];

    /// <summary>
    /// Started by a deal event for an occupied seat; Deal stops all of them at once through
    /// RemoveShootCardEffect after each phase. The player index must be 0 to 3.
    /// </summary>
    public void ShootCardEffect(int player)
    {
        if (mVisualEffectShootCards[player] == null)
        {
            mVisualEffectShootCards[player] = VisualEffect.Create("store_gamblingBlackjack_deal");
            mVisualEffectShootCards[player].ParentTo(this, (Slot)0x318A282Du);
            mVisualEffectShootCards[player].Start();
        }
    }

    public void RemoveShootCardEffect()
    {
        for (int i = 0; i < kNumPlayers; i++)
        {
            if (mVisualEffectShootCards[i] != null)
            {
                mVisualEffectShootCards[i].Stop();
                mVisualEffectShootCards[i].Dispose();
                mVisualEffectShootCards[i] = null;
            }
        }
    }

    /// <summary>
    /// One clean-up effect per seat, indexed by seat number.
    /// </summary>
    private VisualEffect[] mVisualEffectSuckCards = new VisualEffect[kNumPlayers];

    /// <summary>
    /// Started by a remove event for an occupied seat and stopped at the end of each round by
    /// RemoveSuckCardEffect.
    /// </summary>
    public void SuckCardEffect(int player)
    {
        if (mVisualEffectSuckCards[player] == null)
        {
            mVisualEffectSuckCards[player] = VisualEffect.Create("store_gamblingBlackjack_clean");
            mVisualEffectSuckCards[player].ParentTo(this, (Slot)0x318A282Du);
            mVisualEffectSuckCards[player].Start();
        }
    }

    public void RemoveSuckCardEffect()
    {
      for (int i = 0; i < kNumPlayers; i++)
      {
        if (mVisualEffectSuckCards[i] != null)
        {
          mVisualEffectSuckCards[i].Stop();
          mVisualEffectSuckCards[i].Dispose();
          mVisualEffectSuckCards[i] = null;
        }
      }
    }

    /// <summary>
    /// Chooses a chair slot for a sim. If chairOut already names one of this table's chairs, that
    /// chair's slot is returned whether or not it is in use. Otherwise every unused chair is
    /// collected in kPreferredSlots order, one is picked at random and written back through
    /// chairOut. Returns Slot.None when no chair is free.
    /// </summary>
    private Slot PickChairSlot(bool bForceSomeoneOut, ref ChairDining chairOut)
    {
        List<int> openSlots = new List<int>(kNumPlayers);
        List<ChairDining> openChairs = new List<ChairDining>(kNumPlayers);

        if (chairOut != null)
        {
            foreach (int preferredSlot in kPreferredSlots)
            {
                ChairDining chair = GetContainedObject(kPlayerSlots[preferredSlot]) as ChairDining;
                if (chair == chairOut)
                    return kPlayerSlots[preferredSlot];
            }
        }

        foreach (int preferredSlot in kPreferredSlots)
        {
            ChairDining chair = GetContainedObject(kPlayerSlots[preferredSlot]) as ChairDining;
            if (chair != null && !chair.BeingUsed)
            {
                openChairs.Add(chair);
                openSlots.Add(preferredSlot);
            }
        }

        if (openSlots.Count > 0)
        {
            // The chair and slot lists were filled in step, so the same random index gives a
            // matching chair and slot.
            int index = RandomUtil.GetInt(0, openSlots.Count - 1);
            chairOut = openChairs[index];
            return kPlayerSlots[openSlots[index]];
        }

        return Slot.None;
    }

    /// <summary>
    /// Acquires the table state machine once and enters EnterDealer; later calls only bind the
    /// table to the actor name again.
    /// </summary>
    private void AcquireTreeStateMachine()
    {
      if ((mStateMachine == null) && (Sims3.SimIFace.Objects.IsValid(ObjectId)))
      {
        mStateMachine = StateMachineClient.Acquire(ObjectId, "blackjacktable_store");
        mStateMachine.SetActor(kActorName, this);
        mStateMachine.EnterState(kActorName, "EnterDealer");
      }
      else
      {
        mStateMachine.SetActor(kActorName, this);
      }
    }

    /// <summary>
    /// Queues the sim into the seat whose chair slot matches, failing if another sim is already
    /// queued there. The sim joins play only when Deal calls AddPendingPlayers at the start of the
    /// next round.
    /// </summary>
    public bool AddPlayerToTable(Sim player, Slot slot)
    {
        for (int i = 0; i < kPlayerSlots.Length; i++)
        {
            if (kPlayerSlots[i] == slot && mPlayersToAdd[i] == null)
            {
                mPlayersToAdd[i] = player;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Queues removal only for a sim already in mPlayers; a sim still waiting in mPlayersToAdd is
    /// not found and false is returned.
    /// </summary>
    public bool RemovePlayerFromTable(Sim player)
    {
        for (int i = 0; i < mPlayers.Length; i++)
        {
            if (mPlayers[i] == player)
            {
                mPlayersToRemove[i] = player;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Wraps Deal in a one-shot task and hands it to the simulator, which runs it apart from the
    /// calling interaction. mDealerFunction is set first, so IsDealerActive is already true when
    /// this returns.
    /// </summary>
    public bool StartDealing()
    {
        mDealerFunction = new OneShotFunction(new Function(Deal));

        if (mDealerFunction == null)
            return false;

        Simulator.AddObject(mDealerFunction);

        return true;
    }

    /// <summary>
    /// Moves each queued player into its seat and clears the queue entry; it overwrites whatever
    /// sat in that seat.
    /// </summary>
    public void AddPendingPlayers()
    {
        for (int i = 0; i < kNumPlayers; i++)
        {
            if (mPlayersToAdd[i] != null)
            {
                mPlayers[i] = mPlayersToAdd[i];
                mPlayersToAdd[i] = null;
            }
        }
    }

    /// <summary>
    /// Frees each seat queued for removal and clears the queue entry.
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
    /// Dealer loop with one pass per round, running until no seat is filled or queued. Each wait
    /// polls ActionsAreComplete one tick at a time, so the table moves on only after every seated
    /// player has played the action it was given. After the last round the table leaves the dealer
    /// state, destroys its cards and calls Cleanup, which destroys this very task and clears
    /// IsDealerActive.
    /// </summary>
    private void Deal()
    {
        AcquireTreeStateMachine();
        CreateCards();

        // Stack update before the first round.
        mStateMachine.RequestState(kActorName, "Update Stacks");

        while (HaveActivePlayers())
        {
            // One-shot handlers fire once, so all fifteen are registered again at the top of each
            // round, before the animations that raise them.
            mStateMachine.AddOneShotScriptEventHandler(kDealCard0, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kDealCard1, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kDealCard2, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kDealCard3, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kDealSelf, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kHitCard0, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kHitCard1, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kHitCard2, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kHitCard3, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kHitSelf, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kRemoveCard0, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kRemoveCard1, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kRemoveCard2, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kRemoveCard3, new SacsEventHandler(OnAnimationEvent));
            mStateMachine.AddOneShotScriptEventHandler(kRemoveSelf, new SacsEventHandler(OnAnimationEvent));

            // New players join only here, before betting, so nobody enters mid-round.
            AddPendingPlayers();
            // Each seated player gets PlaceBet, and the dealer waits until all of them have
            // animated it.
            mStateMachine.RequestState(false, kActorName, "Players Betting");
            WaitForPlayersToCompleteAction(PlayBlackjack.Action.PlaceBet);

            // Outcomes are rolled before dealing, so card materials and the per-seat state machine
            // parameters are set before the deal animation is requested.
            SetupRound();
            mStateMachine.RequestState(kActorName, "Start Dealing");
            while (!ActionsAreComplete())
                Simulator.Sleep(1);

            // Deal effects from the dealing phase are stopped before players act.
            RemoveShootCardEffect();

            // On dealer blackjack no seat plays a decision. Every player gets DealerBlackjack
            // instead, which charges the wager in DoAction.
            if (mDealerAction == ActionType.Blackjack)
            {
                mStateMachine.RequestState(kActorName, "Blackjack DLR");
                WaitForPlayersToCompleteAction(PlayBlackjack.Action.DealerBlackjack);
            }
            else
            {
                // Seats run one after another; RunPlayerAction waits for each seat before the next
                // starts.
                for (int i = 0; i < kPlayerSlots.Length; i++)
                {
                    RunPlayerAction(i);
                }
                while (!ActionsAreComplete())
                {
                    Simulator.Sleep(1);
                }
            }

            RemoveShootCardEffect();
            mStateMachine.RequestState(kActorName, "Finish Round");

            // Final actions go to all seats at once, and the dealer then waits for all of them
            // together.
            for (int i = 0; i < kPlayerSlots.Length; i++)
            {
                RunPlayerFinalAction(i);
            }

            while (!ActionsAreComplete())
                Simulator.Sleep(1);

            // Stack update after the payouts of the round.
            mStateMachine.RequestState(kActorName, "Update Stacks");
            while (!ActionsAreComplete())
                Simulator.Sleep(1);

            RemoveShootCardEffect();
            RemoveSuckCardEffect();

            // The Cleanup action ends each player's inner loop in PlayBlackjack.Run, where the
            // player decides whether to stay for another round.
            WaitForPlayersToCompleteAction(PlayBlackjack.Action.Cleanup);
            // Players that queued removal through RemovePlayerFromTable lose their seats here, so
            // HaveActivePlayers can end the loop once the last one leaves.
            RemovePendingPlayers();
        }

        mStateMachine.RequestState(kActorName, "ExitDealer");
        DestroyCards();
        Cleanup();
    }

    /// <summary>
    /// Creates three hidden cards per seat and three for the dealer. Each card is parented to its
    /// slot only to take that position, shifted sideways by 0.05 * ((i % 3) - 2), that is -0.10,
    /// -0.05 and 0 for the three cards of a hand, and unparented so it stays there. Cards stay
    /// faded out until animation events fade them in.
    /// </summary>
    private void CreateCards()
    {
      for (int i = 0; i < kNumPlayers * 3; i++)
      {
        mCards[i] = GlobalFunctions.CreateObjectOutOfWorld("accessoryCard", ProductVersion.MaxValue) as GameObject;
        if (mCards[i] != null)
        {
          mCards[i].FadeOut(false, false, 0.0f);
          mCards[i].ParentToSlot(this, kCardSlots[i]);
          mCards[i].SetRotation(i % 3);
          mCards[i].SetPosition(mCards[i].Position + (mCards[i].SideVector * 0.05f * ((i % 3) - 2)));
          mCards[i].UnParent();
        }
      }

      for (int i = 0; i < 3; i++)
      {
        mDealerCards[i] = GlobalFunctions.CreateObjectOutOfWorld("accessoryCard", ProductVersion.MaxValue) as GameObject;
        if (mDealerCards[i] != null)
        {
          mDealerCards[i].FadeOut(false, false, 0.0f);
          mDealerCards[i].ParentToSlot(this, kDealerCardSlot);
          mDealerCards[i].SetRotation(i % 3);
          mDealerCards[i].SetPosition(mDealerCards[i].Position + (mDealerCards[i].SideVector * 0.05f * ((i % 3) - 2)));
          mDealerCards[i].UnParent();
        }
      }
    }

    /// <summary>
    /// Makes each card invisible, detaches and destroys it, then clears the entry so a second call
    /// skips it.
    /// </summary>
    private void DestroyCards()
    {
      for (int i = 0; i < kNumPlayers * 3; i++)
      {
        if (mCards[i] != null)
        {
          mCards[i].SetOpacity(0.0f, 0.0f);
          mCards[i].UnParent();
          mCards[i].Destroy();
          mCards[i] = null;
        }
      }

      for (int i = 0; i < 3; i++)
      {
        if (mDealerCards[i] != null)
        {
          mDealerCards[i].SetOpacity(0.0f, 0.0f);
          mDealerCards[i].UnParent();
          mDealerCards[i].Destroy();
          mDealerCards[i] = null;
        }
      }
    }

    /// <summary>
    /// Card index is 3 * seat + position, 0 to 11; a missing card is skipped.
    /// </summary>
    private void ShowCard(int cardnum)
    {
      if (mCards[cardnum] != null)
        mCards[cardnum].FadeIn(false, 0.0f);
    }

    private void HideCard(int cardNum)
    {
      if (mCards[cardNum] != null)
      {
        mCards[cardNum].FadeOut(false, false, 0.0f);
      }
    }


    /// <summary>
    /// Turns the table's animation events into card visibility and effects. Deal and hit events do
    /// nothing for an empty seat; remove events still hide that seat's cards but start the clean-up
    /// effect only for an occupied seat.
    /// </summary>
    private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
    {
      if (smc != null)
      {
        switch (evt.EventId)
        {
          // Seat s shows cards 3s and 3s+1 on the deal and 3s+2 on a hit, so seat 0 uses cards 0,
          // 1 and 2.
          case kDealCard0:
            if (mPlayers[0] != null)
            {
              ShowCard(0);
              ShowCard(1);
              ShootCardEffect(0);
            }
            break;
          case kDealCard1:
            if (mPlayers[1] != null)
            {
              ShowCard(3);
              ShowCard(4);
              ShootCardEffect(1);
            }
            break;
          case kDealCard2:
            if (mPlayers[2] != null)
            {
              ShowCard(6);
              ShowCard(7);
              ShootCardEffect(2);
            }
            break;
          case kDealCard3:
            if (mPlayers[3] != null)
            {
              ShowCard(9);
              ShowCard(10);
              ShootCardEffect(3);
            }
            break;
          // Dealer cards 0 and 1 appear on the deal, card 2 on the dealer's hit event.
          case kDealSelf:
            mDealerCards[0].FadeIn(false, 0);
            mDealerCards[1].FadeIn(false, 0);
            break;
          case kHitCard0:
            if (mPlayers[0] != null)
            {
              ShowCard(2);
            }
            break;
          case kHitCard1:
            if (mPlayers[1] != null)
            {
              ShowCard(5);
            }
            break;
          case kHitCard2:
            if (mPlayers[2] != null)
            {
              ShowCard(8);
            }
            break;
          case kHitCard3:
            if (mPlayers[3] != null)
            {
              ShowCard(11);
            }
            break;
          case kHitSelf:
            mDealerCards[2].FadeIn(false, 0);
            break;

          case kRemoveCard0:
            HideCard(0);
            HideCard(1);
            HideCard(2);
            if (mPlayers[0] != null)
            {
              SuckCardEffect(0);
            }
            break;
          case kRemoveCard1:
            HideCard(3);
            HideCard(4);
            HideCard(5);
            if (mPlayers[1] != null)
            {
              SuckCardEffect(1);
            }
            break;
          case kRemoveCard2:
            HideCard(6);
            HideCard(7);
            HideCard(8);
            if (mPlayers[2] != null)
            {
              SuckCardEffect(2);
            }
            break;
          case kRemoveCard3:
            HideCard(9);
            HideCard(10);
            HideCard(11);
            if (mPlayers[3] != null)
            {
              SuckCardEffect(3);
            }
            break;
          case kRemoveSelf:
            mDealerCards[0].FadeOut(false, false, 0.0f);
            mDealerCards[1].FadeOut(false, false, 0.0f);
            mDealerCards[2].FadeOut(false, false, 0.0f);
            break;
        }
      }
    }

    /// <summary>
    /// Gives each of a hand's three cards a material chosen from the result, so every result has
    /// its own set. The dealer's cards go through it too, with Push used for a dealer that only
    /// hits.
    /// </summary>
    public void SetCardStates(HandResult handResult, GameObject card0, GameObject card1, GameObject card2)
    {
      switch (handResult)
      {
        case HandResult.Win:
          card0.SetMaterial("CardType3");
          card2.SetMaterial("CardType2");
          card1.SetMaterial("CardType3");
          break;
        case HandResult.Loss:
          card0.SetMaterial("CardType2");
          card1.SetMaterial("CardType1");
          card2.SetMaterial("CardType1");
          break;
        case HandResult.Push:
          card0.SetMaterial("CardType2");
          card2.SetMaterial("CardType2");
          card1.SetMaterial("CardType3");
          break;
        case HandResult.Blackjack:
          card0.SetMaterial("CardType2");
          card1.SetMaterial("CardType2");
          card2.SetMaterial("CardType1");
          break;
      }
    }

    /// <summary>
    /// Plays one seat's decision. The table enters that seat's decision loop, the player gets Stay
    /// for Stay or Blackjack and Hit for Hit or Bust, and after the player finishes the table
    /// enters the seat's bust state. Empty seats skip both table states.
    /// </summary>
    private void RunPlayerAction(int i)
    {
      if (mPlayerActions[i] != ActionType.Empty)
      {
        mStateMachine.RequestState(kActorName, "Decision Loop " + i);
      }

      Sim player = mPlayers[i];

      if (player != null)
      {
        PlayBlackjack.Action playerAction = PlayBlackjack.Action.None;
        switch (mPlayerActions[i])
        {
          case ActionType.Stay:
          case ActionType.Blackjack:
            playerAction = PlayBlackjack.Action.Stay;
            break;
          case ActionType.Hit:
          case ActionType.Bust:
            playerAction = PlayBlackjack.Action.Hit;
            break;
        }
        SetPlayerAction(player, playerAction);
      }

      // Waits for the action just given, so seats play strictly in order.
      while (!ActionsAreComplete())
        Simulator.Sleep(1);

      if (mPlayerActions[i] != ActionType.Empty)
      {
        mStateMachine.RequestState(kActorName, "Bust " + i);
      }
    }

    /// <summary>
    /// Hands an action to the sim's current interaction only if it is a PlayBlackjack. None is
    /// never sent, and a sim doing something else is passed over.
    /// </summary>
    private static void SetPlayerAction(Sim sim, BlackjackTable.PlayBlackjack.Action playerAction)
    {
      if (playerAction != BlackjackTable.PlayBlackjack.Action.None)
      {
        BlackjackTable.PlayBlackjack interaction = sim.InteractionQueue.GetCurrentInteraction() as BlackjackTable.PlayBlackjack;
        if (interaction != null)
        {
          interaction.SetPlayerAction(playerAction);
        }
      }
    }

    /// <summary>
    /// Maps a seat's rolled result to its payout action: Blackjack, Won, Bust for a busted loss,
    /// Lost for any other loss, and nothing for a push, so pushed chips stay as they are.
    /// </summary>
    private void RunPlayerFinalAction(int i)
    {
      Sim sim = mPlayers[i];

      if (sim != null)
      {
        PlayBlackjack.Action playerAction = PlayBlackjack.Action.None;
        // A loss to a dealer blackjack was already charged, so it gets no final action.
        switch (mWinLossForRound[i])
        {
          case HandResult.Blackjack:
            playerAction = PlayBlackjack.Action.Blackjack;
            break;
          case HandResult.Win:
            playerAction = PlayBlackjack.Action.Won;
            break;
          case HandResult.Loss:
            if (mDealerAction != ActionType.Blackjack)
              playerAction = (mPlayerActions[i] == ActionType.Bust) ? PlayBlackjack.Action.Bust : PlayBlackjack.Action.Lost;
            break;
          case HandResult.Push:
            playerAction = PlayBlackjack.Action.None;
            break;
        }

        SetPlayerAction(sim, playerAction);
      }
    }

    /// <summary>
    /// True while any seat is filled or queued; Deal keeps running rounds until both arrays are
    /// empty.
    /// </summary>
    private bool HaveActivePlayers()
    {
      foreach (Sim player in mPlayers)
      {
        if (player != null)
          return true;
      }

      foreach (Sim player in mPlayersToAdd)
      {
        if (player != null)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Returns 0 when the sim has no gambling skill. The value indexes the odds tables, which hold
    /// levels 0 to 10.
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
    /// Rolls the dealer first so each hand can check for dealer blackjack, then sets every seat's
    /// action and its state machine parameter. With default tuning an occupied seat hits 60 percent
    /// of the time. Otherwise a losing hand busts half the time and stays or hits a quarter of the
    /// time each, a blackjack hand shows Blackjack, and a win or push stays or hits evenly.
    /// </summary>
    private void SetupRound()
    {
      DetermineDealerOutcome();

      for (int i = 0; i < mPlayers.Length; i++)
      {
        if (mPlayers[i] == null)
        {
          mPlayerActions[i] = ActionType.Empty;
          // Empty seats still get their parameter set every round, so a seat left since the last
          // round does not keep its old value.
          mStateMachine.SetParameter(kSlotNames[i], kSlotStates[(int)mPlayerActions[i]]);
        }
        else
        {
          DetermineHandOutcome(i);

          if (RandomUtil.RandomChance(kChanceOfDrawingExtraCard))
          {
            mPlayerActions[i] = ActionType.Hit;
          }
          else
          {
            switch (mWinLossForRound[i])
            {
              case HandResult.Blackjack:
                mPlayerActions[i] = ActionType.Blackjack;
                break;
              case HandResult.Loss:
                bool bust = RandomUtil.CoinFlip();

                if (bust)
                {
                  mPlayerActions[i] = ActionType.Bust;
                }
                else if (RandomUtil.CoinFlip())
                {
                  mPlayerActions[i] = ActionType.Stay;
                }
                else
                {
                  mPlayerActions[i] = ActionType.Hit;
                }

                break;
              default:
                if (RandomUtil.CoinFlip())
                {
                  mPlayerActions[i] = ActionType.Stay;
                }
                else
                {
                  mPlayerActions[i] = ActionType.Hit;
                }
                break;
            }
          }

          mStateMachine.SetParameter(kSlotNames[i], kSlotStates[(int)mPlayerActions[i]]);
        }
      }
    }

    /// <summary>
    /// Rolls both chances independently; blackjack wins over bust, and neither means the dealer
    /// hits. The dealer's cards get Blackjack, Loss or Push materials for blackjack, bust or hit,
    /// and the dealer action sets the Action_Dealer parameter.
    /// </summary>
    private void DetermineDealerOutcome()
    {
      bool blackjack = RandomUtil.RandomChance(kDealerBlackjackPercent);
      bool bust = RandomUtil.RandomChance(kDealerBustPercent);

      if (blackjack)
      {
        mDealerAction = ActionType.Blackjack;
      }
      else if (bust)
      {
        mDealerAction = ActionType.Bust;
      }
      else
      {
        mDealerAction = ActionType.Hit;
      }

      HandResult result;
      switch (mDealerAction)
      {
        case (ActionType.Blackjack):
          result = HandResult.Blackjack;
          break;
        case (ActionType.Bust):
          result = HandResult.Loss;
          break;
        default:
          result = HandResult.Push;
          break;
      }

      mStateMachine.SetParameter("Action_Dealer", kSlotStates[(int)mDealerAction]);
      SetCardStates(result, mDealerCards[0], mDealerCards[1], mDealerCards[2]);
    }

    /// <summary>
    /// Rolls one seat's result. Dealer blackjack forces Loss, and a debug override returns the
    /// forced result. Otherwise the seat's PlayBlackjack odds bonus shifts the weights for its
    /// skill level; at level 5 with bonus 5 the weights are 52, 9, 39 and 10.4 for index 0 Win, 1
    /// Push, 2 Loss and 3 Blackjack.
    /// </summary>
    private void DetermineHandOutcome(int player)
    {
        if (mDealerAction == ActionType.Blackjack)
        {
            mWinLossForRound[player] = HandResult.Loss;
            SetCardStates(mWinLossForRound[player], mCards[player * 3], mCards[player * 3 + 1], mCards[player * 3 + 2]);
            return;
        }

        if (DBG_ForcePlayerResult)
        {
            mWinLossForRound[player] = DBG_PlayerResult;
            return;
        }

        int index;
        float bonusOdds = 0;
        if (mPlayers[player] != null)
        {
            PlayBlackjack interaction = mPlayers[player].InteractionQueue.GetCurrentInteraction() as PlayBlackjack;
            if (interaction != null)
                bonusOdds = interaction.GetOddsBonus();
        }

        // The skill level indexes all four odds tables directly.
        int skillLevel = GetPlayerSkillLevel(mPlayers[player]);

        index = RandomUtil.GetWeightedIndex(new float[]
        { 
          kWinningOdds[skillLevel] + bonusOdds,
          kPushOdds[skillLevel],
          kLoseOdds[skillLevel] - bonusOdds,
          kBlackjackOdds[skillLevel] + bonusOdds,
        });

        // The default label covers index 1, so any index other than 0, 2 or 3 becomes Push.
        switch (index)
        {
            case 0:
                mWinLossForRound[player] = HandResult.Win;
                break;
            default:
                mWinLossForRound[player] = HandResult.Push;
                break;
            case 2:
                mWinLossForRound[player] = HandResult.Loss;
                break;
            case 3:
                mWinLossForRound[player] = HandResult.Blackjack;
                break;
        }

        SetCardStates(mWinLossForRound[player], mCards[player * 3], mCards[player * 3 + 1], mCards[player * 3 + 2]);
    }

    /// <summary>
    /// Gives every seated player the same action, then blocks the dealer task one tick at a time
    /// until all have played it. A player still holding an earlier action keeps it, because
    /// SetPlayerAction refuses to overwrite.
    /// </summary>
    private void WaitForPlayersToCompleteAction(PlayBlackjack.Action action)
    {
      foreach (Sim sim in mPlayers)
      {
        if (sim != null)
        {
          PlayBlackjack interaction = sim.InteractionQueue.GetCurrentInteraction() as PlayBlackjack;

          if (interaction != null)
          {
            interaction.SetPlayerAction(action);
          }
        }
      }

      while (!ActionsAreComplete())
      {
        Simulator.Sleep(1);
      }
    }

    /// <summary>
    /// False while any seated player's PlayBlackjack still holds an action; Run clears that action
    /// only after DoAction has played it. Seated sims whose current interaction is something else
    /// do not hold up the table.
    /// </summary>
    private bool ActionsAreComplete()
    {
      foreach (Sim sim in mPlayers)
      {
        if (sim != null)
        {
          PlayBlackjack interaction = sim.InteractionQueue.GetCurrentInteraction() as PlayBlackjack;
          if (interaction != null)
          {
            if (interaction.PlayerHasAction())
              return false;
          }
        }
      }
      return true;
    }

    private bool IsTableHacked()
    {
        return (mCurrentHack != HackType.None);
    }

    /// <summary>
    /// Does nothing while any hack is active, so a second hack neither changes the kind nor extends
    /// the timer. Otherwise it records the kind, starts the matching eye effect and sets an alarm
    /// of kHackDuration minutes that calls ResetHack; the alarm is deleted on reset.
    /// </summary>
    private void DoHackTable(bool isGoodHack)
    {
        if (IsTableHacked())
            return;

        if (isGoodHack)
            mCurrentHack = HackType.Good;
        else
            mCurrentHack = HackType.Bad;

        if (isGoodHack)
            StartHackedEyesEffect();
        else
            StartSabotagedEyesEffect();

        AddAlarm(kHackDuration, TimeUnit.Minutes, ResetHack, "Timer to reset blackjack table hack", AlarmType.DeleteOnReset);
    }

    /// <summary>
    /// Clears the hack and both eye effects, whichever one was showing.
    /// </summary>
    void ResetHack()
    {
        mCurrentHack = HackType.None;
        RemoveHackedEyesEffect();
        RemoveSabotagedEyesEffect();
    }

    /// <summary>
    /// The tones only carry a name and description; GetWageredFunds, GetOddsBonus, DoAction and
    /// PlayBlackjackCallback check which one is current.
    /// </summary>
    public class PlayAggressivelyTone : Tone
    {
        public override string Name() { return LocalizeString(false, "PlayAggressivelyToneName"); }
        public override string Description() { return LocalizeString(false, "PlayAggressivelyToneDescription"); }
    }

    public class PlayConservativelyTone : Tone
    {
        public override string Name() { return LocalizeString(false, "PlayConservativelyToneName"); }
        public override string Description() { return LocalizeString(false, "PlayConservativelyToneDescription"); }
    }

    public class PlayCountCardsTone : Tone
    {
        public override string Name() { return LocalizeString(false, "PlayCountCardsToneName"); }
        public override string Description() { return LocalizeString(false, "PlayCountCardsToneDescription"); }
    }

	/// <summary>
	/// Seated sim's side of the game. Run buys in, seats the sim and then loops on actions the
	/// dealer pushes in through SetPlayerAction, playing each in DoAction and adjusting mFunds,
	/// until the sim stops after a round. mFunds holds the sim's chips at the table and is settled
	/// with the household on exit.
	/// </summary>
	public sealed class PlayBlackjack : Interaction<Sim, BlackjackTable>
	{
        /// <summary>
        /// Actions the dealer pushes into a player; None means the player has nothing pending.
        /// </summary>
        public enum Action
        {
            None,
            PlaceBet,
            Deal,
            Stay,
            Hit,
            Bust,
            Lost,
            Won,
            Blackjack,
            DealerBusted,
            DealerBlackjack,
            Cleanup
        };

        /// <summary>
        /// Prop ids created in Run and destroyed by DestroyChips, called from the end of Run and
        /// from Cleanup.
        /// </summary>
        private ObjectGuid mStacksGuid;
        private ObjectGuid mChipGuid;
        private ObjectGuid mRakeGuid;
        /// <summary>
        /// Pending action from the dealer. SetPlayerAction sets it, Run clears it once DoAction has
        /// played it, and ActionsAreComplete reads it through PlayerHasAction.
        /// </summary>
        private Action mMyAction;
        private Slot mMySlot;
        /// <summary>
        /// Chips the sim holds at the table. It starts at the stake, or 1 for the no-money game,
        /// changes by each wager, and is paid back to the sim when it leaves.
        /// </summary>
        private int mFunds;

		/// <summary>
		/// Three tones are offered besides the default one, whose text comes from DefaultToneText.
		/// </summary>
		public override void Init(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
		{
            List<Tone> tones = new List<Tone>();
            tones.Add(new PlayConservativelyTone());
            tones.Add(new PlayAggressivelyTone());
            tones.Add(new PlayCountCardsTone());
            SetAvailableTones(tones);  
            
			base.Init(ref parameters);
		}

        /// <summary>
        /// Accepts an action only when none is pending and returns false otherwise; callers ignore
        /// the result. UpdateLoop is called after the action is stored.
        /// </summary>
        public bool SetPlayerAction(Action action)
        {
            if (mMyAction != Action.None)
                return false;

            mMyAction = action;
            UpdateLoop();
            return true;
        }

        /// <summary>
        /// ActionsAreComplete treats true as the player still busy with its last action.
        /// </summary>
        public bool PlayerHasAction()
        {
            return (mMyAction != Action.None);
        }

        void MyAnimateSim(string animation)
        {
            AnimateSim(animation);
        }

        public override string DefaultToneText
        {
            get { return LocalizeString(Actor.IsFemale, "PlayNormallyToneName"); }
        }

        public override string DefaultToneDescription
        {
            get { return LocalizeString(Actor.IsFemale, "PlayNormallyToneDescription"); }
        }

        /// <summary>
        /// One definition per stake; mStakes 0 is the no-money game.
        /// </summary>
        public sealed class Definition : InteractionDefinition<Sim, BlackjackTable, PlayBlackjack>
        {
            public string[] mMenuPath = new string[] { };
            public int mStakes;
            public bool mSkipPostureCheck = false;
            public bool mNotForMoney = false;

            public Definition()
            {
            }

            public Definition(string path, int stakes)
            {
                if (path != null)
                    mMenuPath = new string[] { path };

                mStakes = stakes;
            }

            /// <summary>
            /// Practice play is refused on non-residential lots, money play for teens and younger,
            /// and autonomous saboteurs never pick either. The sim's current chair, if any, is
            /// offered to PickChairSlot, so a sim already sitting at this table passes even when
            /// every chair is in use. Greys out with a tooltip when no chair is free or household
            /// funds are below the stake.
            /// </summary>
            protected override bool Test(Sim actor, BlackjackTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mStakes == 0)
                {
                    if (target.LotCurrent != null)
                    if (!target.LotCurrent.IsResidentialLot)
                        return false;
                }
                else
                {
                    if ((actor.SimDescription.TeenOrBelow))
                        return false;
                }

                if ((isAutonomous) && (actor.HasTrait(TraitNames.Saboteur)))
                    return false;

                ChairDining chair = actor.Posture != null ? actor.Posture.Container as ChairDining : null;

                Slot availableSlot = target.PickChairSlot(isAutonomous, ref chair);

                if (availableSlot == Slot.None)
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "NoChairsTooltip", new object[] { actor });
                    };

                    return false;
                }

                if (actor.FamilyFunds < mStakes)
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "NotEnoughMoney", new object[] { actor });
                    };

                    return false;
                }

                return true;
            }

            /// <summary>
            /// Money games show the stake, and once the sim is playing, its current chips too.
            /// </summary>
            protected override string GetInteractionName(Sim actor, BlackjackTable target, InteractionObjectPair iop)
            {
                PlayBlackjack inter = actor.InteractionQueue.GetCurrentInteraction() as PlayBlackjack;


                if (mStakes == 0)
                    return LocalizeString(actor.IsFemale, "NotForMoney");

                if (inter == null)
                    return LocalizeString(actor.IsFemale, "BlackjackStakes", mStakes);
                else
                    return LocalizeString(actor.IsFemale, "BlackjackStakesWithFunds", mStakes, inter.mFunds);
            }

            public override string[] GetPath(bool isFemale)
            {
                return mMenuPath;
            }
        }

		/// <summary>
		/// All stake definitions share the "PlayBlackjack" menu path returned by GetPath, so every
		/// stake appears under one submenu.
		/// </summary>
		public static readonly InteractionDefinition SingletonNoMoney = new Definition(LocalizeString(false, "PlayBlackjack"), 0);
		public static readonly InteractionDefinition SingletonMegaStake = new Definition(LocalizeString(false, "PlayBlackjack"), kMegaStakes);
		public static readonly InteractionDefinition SingletonHighStake = new Definition(LocalizeString(false, "PlayBlackjack"), kHighStakes);
		public static readonly InteractionDefinition SingletonMedStake = new Definition(LocalizeString(false, "PlayBlackjack"), kMediumStakes);
		public static readonly InteractionDefinition SingletonLowStake = new Definition(LocalizeString(false, "PlayBlackjack"), kLowStakes);

        /// <summary>
        /// Seats the sim, buys in and plays rounds until the stay check fails, then settles chips
        /// with the household. The sim is only queued at the table; it starts playing from the
        /// round Deal begins after that. Any early return false happens before the stake is
        /// charged.
        /// </summary>
        protected override bool Run()
        {
            bool inTransition = false;
            ChairDining chairToUse = (Actor.Posture != null) ? (Actor.Posture.Container as ChairDining) : null;

            // A sim already in one of this table's chairs keeps that seat; otherwise a free chair
            // is picked and the sim runs Sit on it first.
            if ((chairToUse != null) && (chairToUse != null) && (chairToUse.Parent == Target))
            {
                mMySlot = GetChairSlot(chairToUse);
            }
            else
            {
                Slot slot = Target.PickChairSlot(!Autonomous, ref chairToUse);

                if (slot == Slot.None || chairToUse == null)
                    return false;

                InteractionInstance sitInteraction;
                sitInteraction = Sit.Singleton.CreateInstance(chairToUse, Actor, Actor.InheritedPriority(), Autonomous, CancellableByPlayer);
                inTransition = sitInteraction.RunInteraction();
                if (!inTransition)
                    return false;
                mMySlot = slot;
            }

            InteractionInstance transitionInteraction;
            // A closed chair needs the sit-angle transition before play; failing it ends the
            // interaction.
            if (chairToUse.ChairState == ChairDining.State.Closed)
            {
                ChildUtils.SetPosturePrecondition(this, CommodityKind.Motive_HasOwnPlayArea, new CommodityKind[] { CommodityKind.Motive_ChairsAvailable, CommodityKind.Motive_SpaceToSit });
                transitionInteraction = chairToUse.GetSitAngleTransition(this);

                if ((transitionInteraction != null) && (!transitionInteraction.RunInteraction()))
                {
                    return false;
                }
            }

            Definition definition = InteractionDefinition as Definition;

            if (definition == null)
                return false;

            // Funds are checked again after sitting, since the test ran before the sim moved.
            if (Actor.FamilyFunds < definition.mStakes)
                return false;


            // Fails when another sim is already queued for this seat.
            if (!Target.AddPlayerToTable(Actor, mMySlot))
                return false;

            // The first player to sit down starts the dealer task; later players join the one
            // already running.
            if ((!Target.IsDealerActive) && (!Target.StartDealing()))
                return false;

            // The stake moves from household funds into mFunds. For the no-money game mFunds is
            // set to 1, so the mFunds > 0 stay check holds, while wagers of a tenth of stake 0 are
            // 0 and never change it.
            Actor.ModifyFunds(-definition.mStakes);
            mFunds += definition.mStakes;
            if (definition.mStakes == 0)
                mFunds = 1;

            UpdateCaption = true;

            StandardEntry();

            mCurrentStateMachine = StateMachineClient.Acquire(Actor, "BlackjackTable_store");
            mCurrentStateMachine.SetActor("x", Actor);
            mCurrentStateMachine.SetActor("chair1", chairToUse);
            mCurrentStateMachine.EnterState("x", "EnterPlayer");

            mCurrentStateMachine.SetParameter("Practice", (definition.mStakes == 0));

            // Chip material follows the stake; any stake equal to none of the three checked ones
            // keeps the low material.
            string chipMaterial = "ChipsLow";
            if (definition.mStakes == kHighStakes)
                chipMaterial = "ChipsHigh";
            if (definition.mStakes == kMediumStakes)
                chipMaterial = "ChipsMed";
            if (definition.mStakes == kMegaStakes)
                chipMaterial = "ChipsUber";

            // Three chip props are made out of world and handed to the sim's state machine as the
            // chip stack, the bet and the rake; UpdateChips and DoAction later switch their
            // geometry.
            mStacksGuid = GlobalFunctions.CreateProp("accessoryChips", ProductVersion.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            World.ObjectSetMaterial(mStacksGuid, chipMaterial, 0f, true);
            World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
            mCurrentStateMachine.SetPropActor("Chips", mStacksGuid);

            mChipGuid = GlobalFunctions.CreateProp("accessoryBet", ProductVersion.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            World.ObjectSetMaterial(mChipGuid, chipMaterial, 0f, true);
            World.ObjectSetGeometryVisibilityState(mChipGuid, "ChipStackMed");
            mCurrentStateMachine.SetPropActor("Bet", mChipGuid);

            mRakeGuid = GlobalFunctions.CreateProp("accessoryChips", ProductVersion.MaxValue, Vector3.OutOfWorld, 0, Vector3.UnitZ);
            World.ObjectSetMaterial(mRakeGuid, chipMaterial, 0f, true);
            World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
            mCurrentStateMachine.SetPropActor("ChipsRake", mRakeGuid);

            BeginCommodityUpdates();

            // Saboteurs get an energy multiplier of -1 while playing.
            if (Actor.TraitManager.HasElement(TraitNames.Saboteur))
            {
                SetMotiveMultiplier(CommodityKind.SimEnergy, -1);
                Actor.PlayReaction(ReactionTypes.SmallPositive, Target, ReactionSpeed.Short);
            }

            if (Actor.HasTrait(TraitNames.Clumsy))
            {
                // Chagrined is added paused; Cleanup unpauses it when the interaction ends.
                Actor.BuffManager.AddElementPaused(BuffNames.Chagrined, Origin.None);
                Actor.PlayReaction(ReactionTypes.SmallPositive, Target, ReactionSpeed.Short);
            }

            Skill skill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);

            // Finish time is kMinutesToPlay minutes (360 by default) from now.
            DateAndTime finishTime = new DateAndTime((int)kMinutesToPlay, 0) + SimClock.CurrentTime();
            // Each pass waits in DoLoop until the callback sees an action or a stopped dealer,
            // plays the action and loops straight back for every action but Cleanup. After Cleanup
            // it grants skill and stays only while time remains, stress allows, chips remain and
            // the interaction is not cancelled.
            while (true) 
            {
                // Clearing the action here lets ActionsAreComplete report this sim done with the
                // action it just played.
                mMyAction = Action.None;

                Actor.ClearExitReasons();
                AnimateSimNoYield("Idle Loop");
                inTransition = DoLoop(ExitReason.Unconditional, new InsideLoopFunction(PlayBlackjackCallback), mCurrentStateMachine);

                DoAction();

                // When the dealer has stopped, the loop falls through to the stay check even
                // without a Cleanup action.
                if ((mMyAction != Action.Cleanup) && (Target.IsDealerActive))
                    continue;

                mMyAction = Action.None;

                if (skill != null)
                {
                    // 30 * 10 = 300 skill points per completed round with default tuning.
                    Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, kGamblingGainPerSimMinute * 10);
                }

                if ((SimClock.CurrentTime() < finishTime) && (!Actor.Motives.StressExitCheck()) && (mFunds > 0) && (!Cancelled))
                {
                    continue;
                }

                break;
            }

            // Queued removal frees the seat at the end of the dealer's current round.
            Target.RemovePlayerFromTable(Actor);

            mCurrentStateMachine.RequestState("x", "ExitPlayer");

            EndCommodityUpdates(inTransition);

            // Money games pay back the remaining chips. With stake 500 and 420 chips left, 420 is
            // returned and 80 reported lost; if the table's lot belongs to a household that does
            // not contain the sim, that household is credited the 80.
            if (definition.mStakes != 0)
            {
                Actor.ModifyFunds(mFunds);

                if (mFunds < definition.mStakes)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "LostFunds", new object[] { Actor, definition.mStakes - mFunds }), StyledNotification.NotificationStyle.kSystemMessage);

                    // If the table is in this home, just exit, otherwise notify the family
                    if (Target.LotCurrent != null && Target.LotCurrent.Household != null && !Target.LotCurrent.Household.Contains(Actor.SimDescription))
                    {
                        // The family notice goes to the currently selected sim.
                        PlumbBob.SelectedActor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FamilyGainedFunds", new object[] { Actor, definition.mStakes - mFunds }), StyledNotification.NotificationStyle.kSimTalking);
                        Target.LotCurrent.Household.ModifyFamilyFunds(definition.mStakes - mFunds);
                    }

                    // Losing leaves the sim with the unlucky game buff, winning with the lucky
                    // one, and breaking even with neither.
                    ForceFortuneBuffsOntoPlayer(Actor, BuffNames.UnluckyAtGames);
                }
                else  if (mFunds == definition.mStakes)
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "BrokeEven", new object[] { Actor, mFunds - definition.mStakes }), StyledNotification.NotificationStyle.kSimTalking);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GainedFunds", new object[] { Actor, mFunds - definition.mStakes }), StyledNotification.NotificationStyle.kSimTalking);
                    ForceFortuneBuffsOntoPlayer(Actor, BuffNames.LuckyAtGames);
                }
            }

            StandardExit();
            Actor.ClearExitReasons();

            // Props are removed after the exit animation; Cleanup runs DestroyChips as well, so
            // props also go when Run ends another way.
            DestroyChips();

            return true;
        }

        /// <summary>
        /// Each prop is looked up by id and made invisible, detached and destroyed only if the id
        /// still resolves to an object.
        /// </summary>
        private void DestroyChips()
        {
            GameObject gameObj = GameObject.GetObject(mStacksGuid);
            if (gameObj != null)
            {
                gameObj.SetOpacity(0.0f, 0.0f);
                gameObj.UnParent();
                gameObj.Destroy();
            }

            gameObj = null;
            gameObj = GameObject.GetObject(mChipGuid);
            if (gameObj != null)
            {
                gameObj.SetOpacity(0.0f, 0.0f);
                gameObj.UnParent();
                gameObj.Destroy();
            }

            gameObj = null;
            gameObj = GameObject.GetObject(mRakeGuid);
            if (gameObj != null)
            {
                gameObj.SetOpacity(0.0f, 0.0f);
                gameObj.UnParent();
                gameObj.Destroy();
            }
        }

        /// <summary>
        /// Chagrined is unpaused only when the actor still exists; chips are destroyed in either
        /// case.
        /// </summary>
        public override void Cleanup()
        {
            if (!Actor.HasBeenDestroyed)
            {
                Actor.BuffManager.UnpauseBuff(BuffNames.Chagrined);
            }

            DestroyChips();
            base.Cleanup();
        }

       

        /// <summary>
        /// Sums the tone, buff and hack adjustments. Counting cards with Logic 7 or higher, a lucky
        /// buff and a Good hack give +15; counting cards with lower Logic under a Bad hack gives
        /// -10. Lucky and unlucky buffs together cancel out.
        /// </summary>
        public float GetOddsBonus()
        {
            float odds = 0;

            Tone tone = CurrentTone;
            if (tone is PlayCountCardsTone)
            {
                if (Actor.SkillManager.HasElement(SkillNames.Logic) && Actor.SkillManager.GetElement(SkillNames.Logic).SkillLevel > 6)
                    odds += BlackjackTable.kOddsIncreaseForCardCounting;
                else
                    odds -= BlackjackTable.kOddsIncreaseForCardCounting;
            }

            if (Actor.BuffManager.HasLuckyBuff())
                odds += BlackjackTable.kOddsChangeForLuckySims;

            if (Actor.BuffManager.HasUnluckyBuff())
                odds -= BlackjackTable.kOddsChangeForLuckySims;

            if (Target.mCurrentHack == HackType.Bad)
                odds -= BlackjackTable.kOddsChangeForHackedTable;
            else if (Target.mCurrentHack == HackType.Good)
                odds += BlackjackTable.kOddsChangeForHackedTable;

            return odds;
        }

        /// <summary>
        /// Returns the player slot that holds the given chair, or Slot.None when it is not one of
        /// this table's chairs.
        /// </summary>
        private Slot GetChairSlot(IGameObject chair)
        {
            foreach (Slot slot in kPlayerSlots)
            {
                if (Target.GetContainedObject(slot) == chair)
                    return slot;
            }

            return Slot.None;
        }

        /// <summary>
        /// Wager is a tenth of the stake, scaled by tone and capped at the chips left. Stake 1000
        /// gives 100, 80 with the conservative tone and 150 with the aggressive one; with only 60
        /// chips left the wager is 60.
        /// </summary>
        private int GetWageredFunds()
        {
            Definition definition = InteractionDefinition as Definition;

            if (definition == null)
                return mFunds;

            int wager = definition.mStakes / 10;

            Tone tone = CurrentTone;
            if (tone is PlayConservativelyTone)
                wager = (int)(wager * kBetMin);
            else if (tone is PlayAggressivelyTone)
                wager = (int)(wager * kBetMax);

            if (wager > mFunds)
                wager = mFunds;

            return wager;
        }

        /// <summary>
        /// Picks the stack geometry from chips against the stake. For stake 500, 800 chips (above
        /// 750) show high, 300 (above 250) show medium, and 250 or less show low.
        /// </summary>
        private void UpdateChips()
        {
            UpdateCaption = true;

            Definition definition = InteractionDefinition as Definition;

            if (definition != null)
            {
                if (mFunds > definition.mStakes * 1.5)
                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackHigh");
                else if (mFunds > definition.mStakes * .5)
                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
                else
                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackLow");
            }
        }

        /// <summary>
        /// Passes the wager to a Loss method on the skill's runtime type through reflection, only
        /// when that type has such a member.
        /// </summary>
        private void ReportLoss(int wager)
        {
            UpdateChips();

            Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
            if (skill != null)
            {
                MemberInfo[] membersInfo = skill.GetType().GetMember("Loss");
                if (membersInfo.Length > 0)
                {
                    object[] parameters = new object[] { wager };
                    skill.GetType().InvokeMember("Loss", BindingFlags.InvokeMethod, null, skill, parameters);
                }
            }
        }

        /// <summary>
        /// Passes the wager to a Win method on the skill's type the same way, then adds the party
        /// bonus.
        /// </summary>
        private void ReportWin(int wager)
        {
            UpdateChips();

            Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);

            if (skill != null)
            {
                MemberInfo[] membersInfo = skill.GetType().GetMember("Win");
                if (membersInfo.Length > 0)
                {
                    object[] parameters = new object[] { wager };
                    skill.GetType().InvokeMember("Win", BindingFlags.InvokeMethod, null, skill, parameters);
                }
            }

            // Add to the score of parties on this lot that the sim is involved with.
            List<Party> involvedParties = Party.GetPartiesSimIsInvolvedWith(Actor);
            Lot thisLot = Actor.LotCurrent;
            foreach (Party p in involvedParties)
            {
                if (thisLot == p.Lot)
                {
                    p.AddBonusPointsToPartyScore(kMoodPartyScoreModifier);
                }
            }
        }

        /// <summary>
        /// Ends the current DoLoop wait once an action is pending or the dealer has stopped, so Run
        /// can play it.
        /// </summary>
        private void PlayBlackjackCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
        {
            if ((mMyAction != Action.None) || (!Target.IsDealerActive))
                Actor.AddExitReason(ExitReason.Unconditional);


            // Social rises only while more than one sim uses the table and the sim has a social
            // motive.
            if ((Target.ActorsUsingMe.Count > 1)
                && (Actor.Motives.HasMotive(CommodityKind.Social)))
            {
                float gain = (kSocialGain / 60) * ld.mDeltaTime;
                Actor.Motives.ChangeValue(CommodityKind.Social, gain);
            }

            // The CountCards parameter follows the current tone on every loop tick.
            if (CurrentTone is Sims3.Store.Objects.BlackjackTable.PlayCountCardsTone)
            {
                SetParameter("CountCards", true);
            }
            else
            {
                SetParameter("CountCards", false);
            }
        }

        /// <summary>
        /// Plays the pending action. Bust, Lost and DealerBlackjack subtract the wager, Won and
        /// DealerBusted add it, and Blackjack adds twice it; every other action only animates. With
        /// stake 1000 and the default tone the wager is 100, so a blackjack adds 200.
        /// </summary>
        private void DoAction()
        {
            switch (mMyAction)
            {
                // The bet prop's size follows the tone at betting time, and the rake stack is
                // reset to low each round.
                case Action.PlaceBet:
                    Tone tone = CurrentTone;
                    if (tone is BlackjackTable.PlayConservativelyTone)
                    {
                        World.ObjectSetGeometryVisibilityState(mChipGuid, "low");
                        World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
                    }
                    else if (tone is BlackjackTable.PlayAggressivelyTone)
                    {
                        World.ObjectSetGeometryVisibilityState(mChipGuid, "high");
                        World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
                    }
                    else
                    {
                        World.ObjectSetGeometryVisibilityState(mChipGuid, "med");
                        World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
                    }
                    MyAnimateSim("Place Bet");
                    break;
                case Action.Deal:
                    MyAnimateSim("Deal");
                    break;
                case Action.Stay:
                    MyAnimateSim("Stay");
                    break;
                case Action.Hit:
                    MyAnimateSim("Hit");
                    break;
                case Action.Bust:
                    MyAnimateSim("Busted PLR");
                    int bustWager = GetWageredFunds();
                    mFunds -= bustWager;
                    ReportLoss(bustWager);
                    break;
                case Action.Lost:
                    MyAnimateSim("Lost PLR");
                    int loseWager = GetWageredFunds();
                    mFunds -= loseWager;
                    ReportLoss(loseWager);
                    break;
                case Action.Won:
                    MyAnimateSim("Won PLR");
                    AnimateSim("Idle Loop");
                    AnimateSim("RakeChips");
                    int wonWager = GetWageredFunds();
                    mFunds += wonWager;
                    ReportWin(wonWager);
                    break;
                case Action.Blackjack:
                    Audio.StartSound("bjack_win");
                    MyAnimateSim("Blackjack PLR");
                    AnimateSim("Idle Loop");
                    AnimateSim("RakeChips");
                    int blackjackWager = 2 * GetWageredFunds();
                    mFunds += blackjackWager;
                    ReportWin(blackjackWager);
                    break;
                case Action.DealerBusted:
                    MyAnimateSim("Dealer Busted");
                    AnimateSim("Idle Loop");
                    AnimateSim("RakeChips");
                    int dealerBustWager = GetWageredFunds();
                    mFunds += dealerBustWager;
                    ReportWin(dealerBustWager);
                    break;
                case Action.DealerBlackjack:
                    MyAnimateSim("Dealer Blackjack");
                    int dealerBlackjackWager = GetWageredFunds();
                    mFunds -= dealerBlackjackWager;
                    ReportLoss(dealerBlackjackWager);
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
        /// Replaces any lucky or unlucky game buff with the given one. Both are first removed;
        /// nothing is added when the sim's Lucky or Unlucky trait opposes the buff. Otherwise a
        /// clone of the buff's template from BuffDictionary, with its full timeout, goes into the
        /// sim's travel buff list and is loaded from there. Returns true when the buff was applied
        /// or skipped by trait, false when the sim, its buff manager or the template is missing.
        /// </summary>
        private bool ForceFortuneBuffsOntoPlayer(Sim SimToBuff, BuffNames buff)
        {
            if (SimToBuff == null || SimToBuff.BuffManager == null)
            {
                return false;
            }

            SimToBuff.BuffManager.ForceRemoveBuff(buff);
            if (buff == BuffNames.LuckyAtGames)
            {
                SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.UnluckyAtGames);
            }
            else if (buff == BuffNames.UnluckyAtGames)
            {
                SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.LuckyAtGames);
            }

            if ((buff == BuffNames.UnluckyAtGames && SimToBuff.HasTrait(TraitNames.Lucky)) || (buff == BuffNames.LuckyAtGames && SimToBuff.HasTrait(TraitNames.Unlucky)))
            {
                return true;
            }

            ulong buffKey = (ulong)buff;
            if (SimToBuff.SimDescription.TravelBuffs == null)
            {
                SimToBuff.SimDescription.TravelBuffs = new List<BuffInstance>(1);
            }

            if (SimToBuff.SimDescription.TravelBuffs != null)
            {
                BuffInstance sour;
                BuffManager.BuffDictionary.TryGetValue(buffKey, out sour);
                if (sour != null)
                {
                    BuffInstance traveledBuff;
                    traveledBuff = sour.Clone();
                    traveledBuff.mTimeoutCount = traveledBuff.mBuff.TimeoutSimMinutes;
                    SimToBuff.SimDescription.TravelBuffs.Add(traveledBuff);
                    SimToBuff.BuffManager.LoadBuffsFromTravel(SimToBuff.SimDescription);
                    return true;
                }
            }

            return false;
        }
	}

    /// <summary>
    /// Player-directed hack. The sim routes to a fixed table slot, animates with the panel off, and
    /// is either shocked or sets a timed hack on the table; with default tuning 80 percent of
    /// attempts reach the hack roll, and 60 percent of those give a Good hack.
    /// </summary>
    private sealed class HackTable : Interaction<Sim, BlackjackTable>, IOutfitChangeInteraction
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
        /// <summary>
        /// Replacing the helper disposes the old one; assigning the same helper again does nothing.
        /// </summary>
        public Sim.SwitchOutfitHelper SwitchOutfitHelper
        {
            get
            {
                return mSwitchOutfitHelper;
            }
            set
            {
                if (mSwitchOutfitHelper == value)
                    return;
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                }
                mSwitchOutfitHelper = value;
            }
        }

        protected override bool Run()
        {
            if (!Actor.RouteToSlotAndCheckInUse(Target, (Slot)0x31229A4Cu))
            {
                Actor.PlayRouteFailure();
                return false;
            }

            StandardEntry();

            EnterStateMachine("BlackjackTable_store", "EnterPlayer", "x");
            BeginCommodityUpdates();
            Target.SetGeometryState("panelOff");
            AnimateSim("Hack");
            Target.SetGeometryState("panelOn");

            bool success = true;

            // On a shock the attempt fails: robots get a wet shock buff, sims already shocked or
            // with the Unlucky trait die, and others are singed. In every shock case the fire
            // manager is told.
            if (RandomUtil.RandomChance(BlackjackTable.kChanceOfShock))
            {
                success = false;

                if (Actor.SimDescription.IsRobot)
                {
                    AnimateSim("Electrocuted");
                    Actor.BuffManager.AddElement(NonActorBuffs.wetFormWetNessShockBuff, Origin.FromWetnessShock);
                }
                else if (Actor.BuffManager.HasElement(BuffNames.Shocked) || Actor.TraitManager.HasElement(TraitNames.Unlucky))
                {
                    AnimateSim("Electrocuted");
                    Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                }
                else
                {
                    BuffSinged.SingeViaInteraction(this, Origin.None);
                    AnimateSim("Electrocuted");
                }

                FireManager.SimShockedBy(Actor, Target);
            }
            else
            {
                // A success roll still decides the kind; DoHackTable ignores both results while
                // the table is already hacked.
                if (RandomUtil.RandomChance(BlackjackTable.kChanceOfGoodHack))
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GoodHack", new object[] { Actor }), StyledNotification.NotificationStyle.kSimTalking);
                    Target.DoHackTable(true);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "BadHack", new object[] { Actor }), StyledNotification.NotificationStyle.kSimTalking);
                    Target.DoHackTable(false);
                }
            }

            EndCommodityUpdates(success);
            AnimateSim("ExitPlayer");
            StandardExit();
            return success;
        }

        private sealed class Definition : InteractionDefinition<Sim, BlackjackTable, HackTable>
        {
            /// <summary>
            /// Only player-directed. A sim qualifies through the CaptainGeek or ComputerSavvy
            /// trait, Programming 6 or higher, or Logic 8 or higher; a qualified sim is greyed out
            /// while the table is hacked or in use, and an unqualified one gets false with no
            /// tooltip.
            /// </summary>
            protected override bool Test(Sim actor, BlackjackTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                    return false;

                bool skilled = false;

                if (actor.TraitManager.HasAnyElement(new TraitNames[] { 
                    TraitNames.CaptainGeek,
                    TraitNames.ComputerSavvy }))
                    skilled = true;

                if (actor.SkillManager.HasElement(SkillNames.Programming) && actor.SkillManager.GetElement(SkillNames.Programming).SkillLevel >= 6)
                    skilled = true;

                if (actor.SkillManager.HasElement(SkillNames.Logic) && actor.SkillManager.GetElement(SkillNames.Logic).SkillLevel >= 8)
                    skilled = true;

                if (skilled && target.IsTableHacked())
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "AlreadyHacked", new object[] { actor });
                    };

                    return false;
                }
                else if (skilled && target.ActorsUsingMe.Count > 0)
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "InUse", new object[] { actor });
                    };

                    return false;
                }

                return skilled;
            }

            protected override string GetInteractionName(Sim actor, BlackjackTable target, InteractionObjectPair iop)
            {
                return LocalizeString(actor.IsFemale, "HackTable", new object[] { actor });
            }
        }
    }


    /// <summary>
    /// Player-directed sabotage with the same route, animation and shock handling as HackTable; by
    /// default 70 percent of the sabotages that avoid a shock give a Bad hack.
    /// </summary>
    private sealed class SabotageTable : Interaction<Sim, BlackjackTable>, IOutfitChangeInteraction
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
        public Sim.SwitchOutfitHelper SwitchOutfitHelper
        {
            get
            {
                return mSwitchOutfitHelper;
            }
            set
            {
                if (mSwitchOutfitHelper == value)
                    return;
                if (mSwitchOutfitHelper != null)
                {
                    mSwitchOutfitHelper.Dispose();
                }
                mSwitchOutfitHelper = value;
            }
        }

        protected override bool Run()
        {
            if (!Actor.RouteToSlotAndCheckInUse(Target, (Slot)0x31229A4Cu))
            {
                Actor.PlayRouteFailure();
                return false;
            }

            StandardEntry();

            EnterStateMachine("BlackjackTable_store", "EnterPlayer", "x");
            BeginCommodityUpdates();
            Target.SetGeometryState("panelOff");
            AnimateSim("Hack");
            Target.SetGeometryState("panelOn");

            bool success = true;

            if (RandomUtil.RandomChance(BlackjackTable.kChanceOfShock))
            {
                success = false;

                if (Actor.SimDescription.IsRobot)
                {
                    AnimateSim("Electrocuted");
                    Actor.BuffManager.AddElement(NonActorBuffs.wetFormWetNessShockBuff, Origin.FromWetnessShock);
                }
                else if (Actor.BuffManager.HasElement(BuffNames.Shocked) || Actor.TraitManager.HasElement(TraitNames.Unlucky))
                {
                    AnimateSim("Electrocuted");
                    Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                }
                else
                {
                    BuffSinged.SingeViaInteraction(this, Origin.None);
                    AnimateSim("Electrocuted");
                }

                FireManager.SimShockedBy(Actor, Target);
            }
            else
            {
                // A failed sabotage installs a Good hack, which raises the odds of everyone
                // playing.
                if (RandomUtil.RandomChance(BlackjackTable.kChanceOfFailedSabotage))
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FailedSabotage", new object[] { Actor }), StyledNotification.NotificationStyle.kSystemMessage);
                    Target.DoHackTable(true);
                }
                else
                {
                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SuccessSabotage", new object[] { Actor }), StyledNotification.NotificationStyle.kSimTalking);
                    Target.DoHackTable(false);
                }
            }

            EndCommodityUpdates(success);
            AnimateSim("ExitPlayer");
            StandardExit();
            return success;
        }

        private sealed class Definition : InteractionDefinition<Sim, BlackjackTable, SabotageTable>
        {
            /// <summary>
            /// Only player-directed, and only Clumsy sims qualify; a qualified sim is greyed out
            /// while the table is hacked or in use.
            /// </summary>
            protected override bool Test(Sim actor, BlackjackTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                    return false;

                bool skilled = false;

                if (actor.TraitManager.HasAnyElement(new TraitNames[] { 
                    TraitNames.Clumsy }))
                    skilled = true;

                if (skilled && target.IsTableHacked())
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "AlreadyHacked", new object[] { actor });
                    };

                    return false;
                }
                else if (skilled && target.ActorsUsingMe.Count > 0)
                {
                    greyedOutTooltipCallback = delegate()
                    {
                        return LocalizeString(actor.IsFemale, "InUse", new object[] { actor });
                    };

                    return false;
                }

                return skilled;
            }

            protected override string GetInteractionName(Sim actor, BlackjackTable target, InteractionObjectPair iop)
            {
                return LocalizeString(actor.IsFemale, "SabotageTable", new object[] { actor });
            }
        }
    }


    /// <summary>
    /// Lets a sim stand near an active table, react while it watches, then cheer or harass, gain
    /// gambling skill and report a distraction to the players' skills.
    /// </summary>
    private sealed class WatchTable : Interaction<Sim, BlackjackTable>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            if (!Actor.RouteToObjectRadius(Target, BlackjackTable.kWatchRadius))
            {
                Actor.PlayRouteFailure();
                return false;
            }
            BeginCommodityUpdates();
            EnterStateMachine("BlackjackTable_store", "EnterPlayer", "x");
            Actor.ClearExitReasons();

            Skill skill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);
            // The loop ends through WatchLoopDelegate; its result decides between cheering and
            // harassing.
            bool success = DoLoop(ExitReason.Unconditional, WatchLoopDelegate, mCurrentStateMachine);
            
            // Cheering needs a successful loop and none of the listed traits; any listed trait
            // means harassing.
            if (success && (!Actor.TraitManager.HasAnyElement(new TraitNames[] { 
                TraitNames.ScaredKids,
                TraitNames.GoodLoser,
                TraitNames.BadWinner,
                TraitNames.ComputerSavvy,
                TraitNames.Saboteur,
                TraitNames.FaceOfTheOpposition,
                TraitNames.Verbose,
                TraitNames.HighTolerance,
                TraitNames.Troublemaker,
                TraitNames.Spark,
                TraitNames.NaughtyActor
            })))
            {
                AnimateSim("Cheer");
            }
            else
            {
                AnimateSim("Harrass");
            }

            if (skill != null)
            {
                // 2.5 * 30 = 75 skill points per watch with default tuning.
                Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, 2.5f * kGamblingGainPerSimMinute);
            }

            // Runs once per watch, after the cheer or harass animation.
            ReportDistractionToSkillViaReflection();

            EndCommodityUpdates(success);
            AnimateSim("ExitPlayer");

            return success;
        }

        /// <summary>
        /// Adds the exit reason once the dealer stops or the watch has lasted past
        /// kWatchTimeBeforeRecting, and plays one reaction picked at random from the list on every
        /// tick.
        /// </summary>
        private void WatchLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            if ((!Target.IsDealerActive) || (loopData.mLifeTime > kWatchTimeBeforeRecting))
                Actor.AddExitReason(ExitReason.MaxSimsReached);

            ReactionTypes reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(new ReactionTypes[] { 
                 ReactionTypes.SmallNegative,
                 ReactionTypes.Panic,
                 ReactionTypes.MildPanic,
                 ReactionTypes.EmbarrassedBladder,
                 Sims3.Gameplay.ActorSystems.ReactionTypes.ErpReaction2
             });

            Actor.PlayReaction(reaction, Target, ReactionSpeed.Delayed);
        }

        /// <summary>
        /// Calls a Distraction method, with no arguments, on the gambling skill of each sim using
        /// the table, only when the skill's runtime type has such a member.
        /// </summary>
        private void ReportDistractionToSkillViaReflection()
        {
            foreach (Sim sim in Target.ActorsUsingMe)
            {
                Skill skill = sim.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
                if (skill != null)
                {
                    MemberInfo[] membersInfo = skill.GetType().GetMember("Distraction");
                    if (membersInfo.Length > 0)
                    {
                        skill.GetType().InvokeMember("Distraction", BindingFlags.InvokeMethod, null, skill, null);
                    }
                }
            }

        }

        private sealed class Definition : InteractionDefinition<Sim, BlackjackTable, WatchTable>
        {
            /// <summary>
            /// Offered only while a dealer runs and only to sims not already using the table.
            /// </summary>
            protected override bool Test(Sim actor, BlackjackTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!target.IsDealerActive)
                    return false;

                if (target.ActorsUsingMe.Contains(actor))
                    return false;

                return true;
            }

            protected override string GetInteractionName(Sim actor, BlackjackTable target, InteractionObjectPair iop)
            {
                return LocalizeString(actor.IsFemale, "WatchTable", new object[] { actor });
            }
        }
    }

    /// <summary>
    /// Debug interactions that force the result of later hands at this table.
    /// </summary>
    private sealed class DEBUG_SetPlayerResult : Interaction<Sim, BlackjackTable>
    {
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, IGameObject, DEBUG_SetPlayerResult>
        {
            public HandResult mResult;

            public Definition() { }
            public Definition(HandResult result)
            {
                mResult = result;
            }

            protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
            {
                return "DEBUG: Hand result " + mResult.ToString();
            }
        }

        public static readonly InteractionDefinition SingletonWin = new Definition(HandResult.Win);
        public static readonly InteractionDefinition SingletonLoss = new Definition(HandResult.Loss);
        public static readonly InteractionDefinition SingletonPush = new Definition(HandResult.Push);
        public static readonly InteractionDefinition SingletonBlackjack = new Definition(HandResult.Blackjack);

        /// <summary>
        /// Sets the override on the table; from the next round DetermineHandOutcome gives every
        /// seat this result unless the dealer has blackjack.
        /// </summary>
        protected override bool Run()
        {
          Definition definition = InteractionDefinition as Definition;

          Target.DBG_ForcePlayerResult = true;
          Target.DBG_PlayerResult = definition.mResult;

          return true;
        }
    }

    /// <summary>
    /// Plain prop object; its startup override does not call the base startup.
    /// </summary>
    [RuntimeExport]
    public class BlackjackProp : GameObject
    {
      public override void OnCreation()
      {
        base.OnCreation();
      }

      public override void OnStartup()
      {
      }
    }
  }
}
