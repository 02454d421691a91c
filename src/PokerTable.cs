/*
 * Runs a poker table object with its own simulated dealer, and lets sims play for stakes, practise
 * a poker face, hack the table or watch a game. Sims who join are queued by seat in pending
 * arrays. A OneShotFunction running Deal admits them at the start of each hand and settles every
 * seat's result up front in SetupRound with a skill-weighted draw. Deal then drives each PlayPoker
 * interaction by posting one action at a time through SetPlayerAction, and polls
 * ActionsAreComplete until every seat has acted. Each PlayPoker instance loops: it waits for a
 * posted action, plays it in DoAction, moves chips between its own funds and the table pot, and
 * clears the action to signal it is done. Cards, chip props and visual effects are game objects
 * tracked by id, and Cleanup destroys them; reset, disposal, export and the end of dealing all
 * call Cleanup.
 */
using System;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Objects.Tables;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// A desk-derived table whose seat chairs sit in kPlayerSlots. One instance holds the dealer
    /// state that the dealer function and every seated PlayPoker interaction share.
    /// </summary>
    [RuntimeExport]
    public class PokerTable : Sims3.Gameplay.Objects.Tables.Desk, ICantBeDetonated, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Cast to SkillNames wherever the gambling skill is read, added or given points. Every
        /// caller null-checks what the skill manager returns for it.
        /// </summary>
        private const ulong kGamblingSkillStoreGUID = 0xC471A2;
        /// <summary>
        /// Actor name for the dealer state machine. AcquireTreeStateMachine and most RequestState
        /// calls in Deal and the round helpers pass it.
        /// </summary>
        protected const string kActorName = "pokertable";
        /// <summary>
        /// Seat count. Every per-seat array is sized by it, and cards, chip slots and effects are
        /// all indexed by the same seat number 0 to 3.
        /// </summary>
        private const int kNumPlayers = 4;
        /// <summary>
        /// Minimum seated players Deal needs to play a hand. With fewer, it posts CallOver and
        /// tries again.
        /// </summary>
        private const int kNumPlayersToPlay = 2;
        /// <summary>
        /// Cards in the dealer's row. kDealSelf reveals three of them on its first event in a hand
        /// and two on the next.
        /// </summary>
        private const int kNumDealerCards = 5;

        /// <summary>
        /// Dealer animation event ids. They count down as seats count up: 103 deals seat 0's pair
        /// and 100 deals seat 3's, while 500 reveals dealer cards.
        /// </summary>
        private const uint kDealCard0 = 103;
        private const uint kDealCard1 = 102;
        private const uint kDealCard2 = 101;
        private const uint kDealCard3 = 100;
        private const uint kDealSelf = 500;

        /// <summary>
        /// Clearing events, handled in the same OnAnimationEvent. 201 and 200 have the same values
        /// as kShowCard and kHideCard, so a handler registered for kRemoveCard2 also matches a
        /// kShowCard case.
        /// </summary>
        private const uint kRemoveCard0 = 203;
        private const uint kRemoveCard1 = 202;
        private const uint kRemoveCard2 = 201;
        private const uint kRemoveCard3 = 200;
        private const uint kRemoveSelf = 501;

        /// <summary>
        /// Player-side event ids matched in PlayPoker.OnAnimationEvent. PlayPoker registers
        /// kRemoveCard2, which has the same value 201, to reach the kShowCard case.
        /// </summary>
        private const uint kShowCard = 201;
        private const uint kHideCard = 200;

        /// <summary>
        /// Chip event ids. Of these, only kChipCollected is registered and handled; it hides the
        /// second bet chip.
        /// </summary>
        private const uint kChipPlaced = 400;
        private const uint kChipUnplaced = 401;
        private const uint kChipCollected = 402;

        /// <summary>
        /// Hole cards per seat. Seat s owns mCards[2s] and mCards[2s+1], so seat 2 uses entries 4
        /// and 5.
        /// </summary>
        private const int kNumPlayerCards = 2;

        /// <summary>
        /// Ticks slept between polls whenever the dealer waits for ActionsAreComplete.
        /// </summary>
        private const int kNumTicksToSleepDuringDelay = 60;

        /// <summary>
        /// Buy-in amounts offered by TableStakes. PlayPoker.Run also compares mTableStakes with
        /// kMediumStakes, kHighStakes and kMegaStakes by equality to pick the chip material, so the
        /// match holds only while the table was set from these same fields.
        /// </summary>
        [Tunable, TunableComment("Range: Positive int. Buy-in amount when playing low stakes.")]
        private static int kLowStakes = 100;

        [Tunable, TunableComment("Range: Positive int. Buy-in amount when playing medium stakes.")]
        private static int kMediumStakes = 500;

        [Tunable, TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
        private static int kHighStakes = 1000;

        [Tunable, TunableComment("Range: Positive int. Buy-in amount when playing high stakes.")]
        private static int kMegaStakes = 10000;

        /// <summary>
        /// Base weight for each gambling skill level, indexed 0 to 10. SetupRound adds each
        /// player's GetOddsBonus and draws the winner with these weights, so their ratios are what
        /// count. A level 0 sim (19) against a level 10 sim (92) wins roughly 19 of every 111
        /// hands. A level outside the array leaves the base weight at 0.
        /// </summary>
        [Tunable, TunableComment("Poker base winning odds based on skill level.  Will be normalized and randomized, so they are approximate")]
        private static float[] kWinningOdds = new float[] { 19, 29, 41, 45, 55, 70, 75, 80, 82, 87, 92 };

        /// <summary>
        /// Applied in GetWageredFunds to the base bet of a tenth of the stakes. At 500 stakes the
        /// base 50 becomes 75 under the aggressive tone.
        /// </summary>
        [Tunable, TunableComment("Multiplier for big bets")]
        private static float kBetMax = 1.5f;

        /// <summary>
        /// Conservative-tone bet multiplier. At 500 stakes the base bet of 50 becomes 40.
        /// </summary>
        [Tunable, TunableComment("Multiplier for small bets")]
        private static float kBetMin = .8f;

        /// <summary>
        /// Skill points per sim minute. It is multiplied by the Minute value of the time elapsed
        /// over one play or practice stretch, and WatchTable grants a flat 2.5 times it.
        /// </summary>
        [Tunable, TunableComment("Rate gambling skill increases every sim minute.  GPE Default: 30")]
        private static float kGamblingGainPerSimMinute = 30;

        /// <summary>
        /// Upper bound, in sim minutes, on one PlayPoker or PracticePokerFace session. The outer
        /// loops also stop on stress or cancellation, and PlayPoker also stops when its funds run
        /// out.
        /// </summary>
        [Tunable, TunableComment("Minutes to play before being done, barring stress exits")]
        private static float kMinutesToPlay = 6 * 60;

        /// <summary>
        /// Percent chance that a hack which does not shock its maker sets HackType.Good rather than
        /// Bad.
        /// </summary>
        [Tunable, TunableComment("Percent of time hacking table results in better results")]
        private static float kChanceOfGoodHack = 60;

        /// <summary>
        /// Length of the alarm after which ResetHack clears the hack and its eyes effect.
        /// </summary>
        [Tunable, TunableComment("Duration of hack in sim minutes.  GPE Default 1440 = 1 sim day")]
        private static float kHackDuration = 24 * 60; //One day

        /// <summary>
        /// Radius WatchTable.Run routes the watcher into.
        /// </summary>
        [Tunable, TunableComment("Maximum meters away to stand to watch the table")]
        private static float kWatchRadius = 2.0f;

        /// <summary>
        /// Compared with the watch loop's mLifeTime. Once it is passed, the watcher stops looping
        /// and either cheers or harasses.
        /// </summary>
        [Tunable, TunableComment("Minutes to watch before cheering or harassing.  ")]
        private static float kWatchTimeBeforeRecting = 10.0f;

        /// <summary>
        /// Odds bonuses summed by GetOddsBonus and added to the base weight. Counting cards gives
        /// +5 only with a Logic level above 6, and -5 otherwise.
        /// </summary>
        [Tunable, TunableComment("Odds increase when successfully counting cards")]
        private static float kOddsIncreaseForCardCounting = 5;

        [Tunable, TunableComment("Odds increase when betting aggressively")]
        private static float kOddsIncreaseForAggressive = 5;

        /// <summary>
        /// Negative, so the conservative tone lowers the winning weight by 5 while also shrinking
        /// bets.
        /// </summary>
        [Tunable, TunableComment("Odds increase when betting conservatively")]
        private static float kOddsIncreaseForConservative = -5;

        /// <summary>
        /// Added for a lucky buff and subtracted for an unlucky one. A sim with both gets the two
        /// cancelling out.
        /// </summary>
        [Tunable, TunableComment("Odds increase/decrease for lucky/unlucky sims")]
        private static float kOddsChangeForLuckySims = 5;

        /// <summary>
        /// Applies only to the sim that hacked the table: plus for a good hack, minus for a bad
        /// one.
        /// </summary>
        [Tunable, TunableComment("Odds increase/decrease for hacked table")]
        private static float kOddsChangeForHackedTable = 5;


        /// <summary>
        /// Bonus ReportWin adds to each party the winner is involved in, when that party's lot is
        /// the winner's current lot.
        /// </summary>
        [Tunable, TunableComment("Party score change when someone wins a hand")]
        private static float kMoodPartyScoreModifier = 1;


        /// <summary>
        /// Social gain, scaled in PlayPokerCallback as kSocialGain / 60 times the loop's delta
        /// time, and given only while more than one sim uses the table. At 100, a delta of 6 adds
        /// 10.
        /// </summary>
        [Tunable, TunableComment("Social motive increase when used with another sim")]
        private static float kSocialGain = 100;

        /// <summary>
        /// Percent chance that HackTable shocks the hacker. Visibly pregnant sims are never
        /// shocked.
        /// </summary>
        [Tunable, TunableComment("Odds of getting electrocuted while hacking")]
        private static float kChanceOfShock = 20;

        /// <summary>
        /// Odds bonus when the name of any top-level inventory stack contains LuckyCoin.
        /// </summary>
        [Tunable, TunableComment("Odds increase/decrease for lucky coin in inventory")]
        private static float kOddsChangeForLuckyCoin = 10;

        /// <summary>
        /// A fraction, not a percent. Deal adds (int)(stakes * 0.10) to the pot every hand, so 100
        /// stakes add 10 and 0 stakes add nothing.
        /// </summary>
        [Tunable, TunableComment("Percent of the buy-in to give as free money every hand.")]
        private static float kFreeMoneyPerHand = .10f;

        /// <summary>
        /// Weights used for a non-winning seat whose hole cards lose to or tie the winner's.
        /// SetupRound draws Fold, BetOnce or BetTwice with weights 10, 20 and 70, in the order
        /// Zero, Once, Twice.
        /// </summary>
        [Tunable, TunableComment("Percent of times they will bet twice if they have a losing hand")]
        private static float kPercentToBetTwice = 70;

        [Tunable, TunableComment("Percent of times they will bet once if they have a losing hand")]
        private static float kPercentToBetOnce = 20;

        /// <summary>
        /// When a non-winning seat's cards beat the winner's, only the Zero and Once weights (10
        /// and 20) are drawn from. That seat then never bets twice and never reaches the showdown.
        /// </summary>
        [Tunable, TunableComment("Percent of times they will immediately fold if they have a losing hand")]
        private static float kPercentToBetZero = 10;

        /// <summary>
        /// Percent chance, checked per sim on the lot, that a CallOver queues a PlayPoker for that
        /// sim.
        /// </summary>
        [Tunable, TunableComment("Percent chance that a sim will attempt to join a poker player shouting for more players")]
        private static float kChanceJoiningShoutingPlayer = 15.0f;

        /// <summary>
        /// Drops the first six characters of the namespace and turns dots into slashes:
        /// Sims3.Store.Objects becomes Store/Objects, giving the prefix Store/Objects/PokerTable
        /// for every key LocalizeString builds.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(PokerTable).Namespace.Substring(6).Replace('.', '/') + "/PokerTable";

        /// <summary>
        /// Looks up the key sLocalizationKey:name with gender and parameters. The tone classes and
        /// the stake menu path always pass false for gender.
        /// </summary>
        private static string LocalizeString (bool isFemale, string name, params object[] parameters)
        {
          return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Hack state. It changes odds only for the sim stored in mCurrentHackedSim.
        /// </summary>
        public enum HackType
        {
            None,
            Good,
            Bad
        }

        /// <summary>
        /// Card faces. SetCardStates maps Queen, King and Ace to the materials CardType1 to
        /// CardType3, and RandomCard produces them from the values 0 to 2.
        /// </summary>
        public enum CardType { Queen, King, Ace }; //0, 1, 2 for body switches
        public enum ActionType { Invalid=-1, Empty, Stay, Hit, Bust, Blackjack, TotalTypes = Blackjack};
        /// <summary>
        /// Per-seat outcome, decided before any card is shown. SetupRound makes Fold, BetOnce and
        /// BetTwice by adding 2 to a weighted index, so those three must stay in this order
        /// directly after Win.
        /// </summary>
        public enum HandResult { None, Win, Fold, BetOnce, BetTwice };

        /// <summary>
        /// One add-on shared by every table. Surface pairs it with this table on each read.
        /// </summary>
        protected static SurfaceAddOn mDeskSurfaceAddon = new SurfaceAddOn();
        public override SurfacePair Surface
        {
            get
            {
                return new SurfacePair(mDeskSurfaceAddon, this);
            }
        }


        /// <summary>
        /// Seat chair slots, indexed by seat number 0 to 3. PickChairSlot, AddPlayerToTable and
        /// GetChairSlot map a slot to and from that index.
        /// </summary>
        public static Slot[] kPlayerSlots = new Slot[] { (Slot)2820733093, (Slot)2820733092, (Slot)2820733095, (Slot)2820733094 };
        public static string[] kSlotNames = new string[] {"Action_0","Action_1","Action_2","Action_3",};
        /// <summary>
        /// Values for the state machine's Action_N, Dealer_Action and PokerSkill parameters, picked
        /// by index in code: 0 expert, 1 normal, 2 novice, 3 poor, 4 skilled.
        /// </summary>
        public static string[] kSlotStates = new string[] { "expert", "normal", "novice", "poor", "skilled" };
        /// <summary>
        /// Order in which PickChairSlot scans seat indices.
        /// </summary>
        public static int[] kPreferredSlots = new int[] { 2, 0, 3, 1 };


        /// <summary>
        /// Seated players by seat, as SimDescriptionId, with 0 meaning empty. Joins and leaves go
        /// through mPlayersToAdd and mPlayersToRemove, so the seats change only when Deal applies
        /// those queues between hands, or in Cleanup.
        /// </summary>
        private ulong [] mPlayers = new ulong[kNumPlayers]{0,0,0,0};
        private ulong [] mPlayersToAdd = new ulong[kNumPlayers]{0,0,0,0};
        private ulong [] mPlayersToRemove = new ulong[kNumPlayers]{0,0,0,0};
        /// <summary>
        /// Each seat's outcome for the current hand. SetupRound sets it and every round helper
        /// reads it; empty seats hold None.
        /// </summary>
        private HandResult [] mWinLossForRound = new HandResult[kNumPlayers]{HandResult.None,HandResult.None,HandResult.None,HandResult.None};



        /// <summary>
        /// Two hole cards per seat, allocated in the constructor so SetupRound can fill them
        /// directly.
        /// </summary>
        private CardType [][] mPlayerHand;


        /// <summary>
        /// Five shared dealer cards, counted into both hands whenever isBetterHand compares two
        /// seats.
        /// </summary>
        private CardType [] mDealerHand = new CardType[5]{CardType.Queen,CardType.Queen,CardType.Queen,CardType.Queen,CardType.Queen };

        /// <summary>
        /// Two slots per seat for mCards. Each seat's pair uses the same slot value twice, and
        /// CreateCards tells the two cards apart only by rotation.
        /// </summary>
        private Slot[] kCardSlots = new Slot[] { (Slot)2820733103, (Slot)2820733103, (Slot)2820733102, (Slot)2820733102,
                                                  (Slot)2820733089, (Slot)2820733089, (Slot)2820733088, (Slot)2820733088};

        /// <summary>
        /// Per-seat slot where PlayPoker parents its second bet chip. GetSlotForChips indexes it by
        /// the actor's seat.
        /// </summary>
        private Slot[] kChipSlots = new Slot[] { (Slot)1390898896, (Slot)1390898897, (Slot)1390898902, (Slot)1390898903 };

        /// <summary>
        /// All five dealer cards start at this one slot. CreateDealerCards spreads them out with
        /// small offsets.
        /// </summary>
        private Slot kDealerCardSlot = (Slot)1340566040;

        /// <summary>
        /// Ids of the eight hole-card objects, stored at seat * 2 + card. CreateCards fills only
        /// occupied seats, and DestroyCards resets destroyed entries to InvalidObjectGuid.
        /// </summary>
        private ObjectGuid[] mCards = new ObjectGuid[8];

        private ObjectGuid[] mDealerCards = new ObjectGuid[5];

        /// <summary>
        /// Non-null while the dealer function is alive. IsDealerActive reads it and Cleanup clears
        /// it.
        /// </summary>
        private OneShotFunction mDealerFunction;
        /// <summary>
        /// Dealer state machine. AcquireTreeStateMachine acquires it on first need and Cleanup
        /// disposes of it.
        /// </summary>
        private StateMachineClient mStateMachine;

        private HackType mCurrentHack = HackType.None;

        /// <summary>
        /// Sim whose odds the current hack changes. GetOddsBonus compares it by reference with the
        /// player's SimDescription.
        /// </summary>
        private Sims3.Gameplay.CAS.SimDescription mCurrentHackedSim = null;




        /// <summary>
        /// Zero before the first kDealSelf event of a hand, so that event reveals the first three
        /// dealer cards; later kDealSelf events reveal the last two.
        /// </summary>
        private int mDealerCardsDealt = 0;


        /// <summary>
        /// Per-seat deal and collect effects. Each is created on the first matching event for its
        /// seat and stopped all together.
        /// </summary>
        private VisualEffect[] mVisualEffectShootCards = new VisualEffect[kNumPlayers];
        private VisualEffect[] mVisualEffectSuckCards = new VisualEffect[kNumPlayers];
        private VisualEffect mVisualEffectHackEyes;
        private VisualEffect mVisualEffectSabotageEyes;

        /// <summary>
        /// Buy-in for new players, changed by TableStakes. It also scales wagers, the free money
        /// per hand and the thresholds for the chip stack's look.
        /// </summary>
        private int mTableStakes = kLowStakes;
        /// <summary>
        /// The pot. Bets and free money flow in, and a Won action takes all of it.
        /// </summary>
        private int mTableFunds = 0;

        /// <summary>
        /// True from StartDealing until Cleanup. PlayPoker reads it to decide whether to start the
        /// dealer and when to leave its loops, and WatchTable requires it.
        /// </summary>
        public bool IsDealerActive
        {
            get
            {
                return mDealerFunction != null;
            }
        }

        /// <summary>
        /// Allocates a two-card hand for every seat, so the seat arrays never hold a null hand.
        /// </summary>
        public PokerTable()
        {
            mPlayerHand = new CardType[kNumPlayers][];
            for (int i = 0; i < kNumPlayers; ++i)
                mPlayerHand[i] = new CardType[kNumPlayerCards];
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers every interaction each time the table starts up; the five stake options share
        /// one menu path. panelOn is the panel geometry HackTable switches off during its animation
        /// and back on afterwards.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(TableStakes.SingletonNoMoney);
            AddInteraction(TableStakes.SingletonMegaStake);
            AddInteraction(TableStakes.SingletonHighStake);
            AddInteraction(TableStakes.SingletonMedStake);
            AddInteraction(TableStakes.SingletonLowStake);
            AddInteraction(PracticePokerFace.Singleton);
            AddInteraction(PlayPoker.Singleton);
            AddInteraction(HackTable.Singleton);
            AddInteraction(WatchTable.Singleton);

            SetGeometryState("panelOn");
        }

        /// <summary>
        /// A reset ends any dealing and removes both eyes effects, but this override does not
        /// itself clear mCurrentHack or its alarm.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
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

        /// <summary>
        /// Tears down all dealing state. Destroying mDealerFunction ends the dealer and makes
        /// IsDealerActive false, and clearing the three seat arrays makes HaveActivePlayers false.
        /// Chip props still registered in mInteractionChips by PlayPoker interactions are destroyed
        /// as well, then effects and cards, and the panel geometry is restored.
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
            for (int p = 0; p < kNumPlayers; p++)
            {
                mPlayersToAdd[p] = 0;
                mPlayersToRemove[p] = 0;
                mPlayers[p] = 0;
            }

            foreach (KeyValuePair<ObjectGuid, ObjectGuid> item in mInteractionChips)
            {
                GameObject chip = GameObject.GetObject(item.Key);
                if (chip != null)
                {
                    chip.Destroy();
                }
            }

            mInteractionChips.Clear();
            RemoveShootCardEffect();
            RemoveSuckCardEffect();
            DestroyCards();
            DestroyDealerCards();

            SetGeometryState("panelOn");
        }

        /// <summary>
        /// Only a dining chair parented to this table counts as being in front of it.
        /// </summary>
        public override bool IsObjectInFrontOfMe(IGameObject gameObject)
        {

            ChairDining chair = gameObject as ChairDining;
            if (chair == null)
            {
                return false;
            }
            PokerTable table = chair.Parent as PokerTable;
            return table == this;

        }

        /// <summary>
        /// Fire is placed at a single point, the table's position on the floor.
        /// </summary>
        public override Vector3[] GetFirePositions()
        {
            return new Vector3[]{this.PositionOnFloor};
        }

        /// <summary>
        /// Each effect start method is idempotent: a second call while the effect exists does
        /// nothing. DoHackTable starts only the effect matching its hack type, and ResetHack
        /// removes both.
        /// </summary>
        public void StartHackedEyesEffect()
        {
            if (mVisualEffectHackEyes == null)
            {
                mVisualEffectHackEyes = VisualEffect.Create("store_gamblingPoker_eyesHack");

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

        public void StartSabotagedEyesEffect()
        {
            if (mVisualEffectSabotageEyes == null)
            {
                mVisualEffectSabotageEyes = VisualEffect.Create("store_gamblingPoker_eyesSabotage");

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
        /// Starts seat player's deal effect once per hand. OnAnimationEvent calls it on the seat's
        /// deal event, and Deal stops every seat's effect after dealing and again at the end of the
        /// hand.
        /// </summary>
        public void ShootCardEffect(int player)
        {
            if (mVisualEffectShootCards[player] == null)
            {
                mVisualEffectShootCards[player] = VisualEffect.Create("store_gamblingPoker_deal");

                mVisualEffectShootCards[player].ParentTo(this, (Slot)0x318A282D);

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
        /// Collect effect for one seat, started on that seat's remove event and stopped with the
        /// others at the end of the hand.
        /// </summary>
        public void SuckCardEffect(int player)
        {
            if (mVisualEffectSuckCards[player] == null)
            {
                mVisualEffectSuckCards[player] = VisualEffect.Create("store_gamblingPoker_clean");

                mVisualEffectSuckCards[player].ParentTo(this, (Slot)0x318A282D);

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
        /// Returns a seat slot and sets chairOut to that seat's chair, or returns 0 when no seat
        /// qualifies. If chairOut already names a chair of this table, its slot is returned whether
        /// or not the chair is in use, which lets a sim already sitting there pass. Otherwise one
        /// unused chair is drawn at random; chairOut is left unchanged when there is none.
        /// </summary>
        private Slot PickChairSlot(bool bForceSomeoneOut, ref ChairDining chairOut)
        {

            List<int> vaildIndices = new List<int>(kNumPlayers);
            List<ChairDining> vaildChairs = new List<ChairDining>(kNumPlayers);

            if (chairOut != null)
            {
                foreach (int i in kPreferredSlots)
                {
                    ChairDining chair = base.GetContainedObject(kPlayerSlots[i]) as ChairDining;
                    if (chair == chairOut)
                    {
                        return kPlayerSlots[i];
                    }
                }
            }


            foreach (int i in kPreferredSlots)
            {

                ChairDining chair = base.GetContainedObject(kPlayerSlots[i]) as ChairDining;
                if (chair != null && !chair.BeingUsed)
                {
                    vaildChairs.Add(chair);
                    vaildIndices.Add(i);
                }

            }




            // The index is drawn from 0 to Count - 1, and the same index picks both the chair and
            // its seat slot, so the two stay paired.
            if (vaildIndices.Count > 0)
            {
                int rnd = RandomUtil.GetInt(0, vaildIndices.Count - 1);
                chairOut = vaildChairs[rnd];
                return kPlayerSlots[vaildIndices[rnd]];
            }

            return 0;

        }

        /// <summary>
        /// Acquires the dealer state machine once and enters EnterDealer. When it already exists,
        /// only the actor is set again. Deal calls this at its start.
        /// </summary>
        private void AcquireTreeStateMachine()
        {
            if (mStateMachine == null && Sims3.SimIFace.Objects.IsValid(this.ObjectId))
            {
                mStateMachine = StateMachineClient.Acquire(this.ObjectId, "PokerTable_store");
                mStateMachine.SetActor(kActorName, this);
                mStateMachine.EnterState(kActorName, "EnterDealer");
            }
            else
            {
                mStateMachine.SetActor(kActorName, this);
            }
        }

        /// <summary>
        /// Queues the sim for the seat that owns slot. It fails when slot is not a seat slot, or
        /// when that seat already has a pending player; whether the seat is occupied in mPlayers is
        /// not checked. AddPendingPlayers seats the sim at the start of the next hand.
        /// </summary>
        public bool AddPlayerToTable(Sim player, Slot slot)
        {
            for (int i = 0; i < kPlayerSlots.Length; i++)
            {
                if (kPlayerSlots[i] == slot)
                {
                    if (mPlayersToAdd[i] == 0)
                    {
                        mPlayersToAdd[i] = player.SimDescription.SimDescriptionId;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only marks a seated player for removal; RemovePendingPlayers frees the seat between
        /// hands. A sim that is only pending admission is not found, and the call returns false.
        /// </summary>
        public bool RemovePlayerFromTable(Sim player)
        {
            for (int i = 0; i < mPlayers.Length; i++)
            {
                if (mPlayers[i] == player.SimDescription.SimDescriptionId)
                {
                    mPlayersToRemove[i] = player.SimDescription.SimDescriptionId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Seat index of a seated or pending sim. A sim found in neither list gets 0, so card and
        /// chip lookups made for it then use seat 0.
        /// </summary>
        public int FindPlayerIndex(Sim player)
        {
            for (int i = 0; i < mPlayers.Length; i++)
            {
                if (mPlayers[i] == player.SimDescription.SimDescriptionId)
                {
                    return i;
                }
            }

            //Not in seated queue yet, see if they are pending admission
            for (int i = 0; i < mPlayersToAdd.Length; i++)
            {
                if (mPlayersToAdd[i] == player.SimDescription.SimDescriptionId)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Starts Deal on the simulator as a one-shot function, and IsDealerActive turns true at
        /// once. PlayPoker.Run calls this only when no dealer is running.
        /// </summary>
        public bool StartDealing()
        {
            mDealerFunction = new OneShotFunction(this.Deal);

            if (mDealerFunction == null) {
                return false;
            }
            Simulator.AddObject(mDealerFunction);

            return true;
        }

        /// <summary>
        /// Moves each queued player into its seat and clears the queue entry.
        /// </summary>
        public void AddPendingPlayers()
        {

            for (int i = 0; i < kNumPlayers; i++)
            {

                if (mPlayersToAdd[i] != 0)
                {
                    mPlayers[i] = mPlayersToAdd[i];
                    mPlayersToAdd[i] = 0;
                }
            }
        }

        public void RemovePendingPlayers()
        {

            for (int i = 0; i < kNumPlayers; i++)
            {

                if (mPlayersToRemove[i] != 0)
                {
                    mPlayers[i] = 0;
                    mPlayersToRemove[i] = 0;
                }
            }
        }

        /// <summary>
        /// Counts seated players only; pending ones are not included.
        /// </summary>
        public int NumActivePlayers()
        {
            int count = 0;
            for (int i = 0; i < kNumPlayers; i++)
            {

                if (mPlayers[i] != 0)
                    count++;
            }

            return count;
        }

        //This function would need to be updated if there are ever
        //more then four slots for players
        private void Deal()
        {
            // Must reacquire every time because some effects may have deleted it on InsideSave() events.
            AcquireTreeStateMachine();

            // Dealer cards are made once per dealing session and reused for every hand. SetupRound
            // only changes their faces.
            CreateDealerCards();


            // Each pass plays one hand. The loop ends once no seat is occupied or pending, which
            // happens after the last player leaves and RemovePendingPlayers frees the seat.
            while (HaveActivePlayers())
            {
                // Script event handlers are one-shot, so all ten are registered again for every
                // hand before any dealing animation plays.
                mStateMachine.AddOneShotScriptEventHandler(kDealCard0, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kDealCard1, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kDealCard2, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kDealCard3, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kDealSelf, this.OnAnimationEvent);

                mStateMachine.AddOneShotScriptEventHandler(kRemoveCard0, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kRemoveCard1, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kRemoveCard2, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kRemoveCard3, this.OnAnimationEvent);
                mStateMachine.AddOneShotScriptEventHandler(kRemoveSelf, this.OnAnimationEvent);

                // Resetting this makes the hand's first kDealSelf reveal three dealer cards.
                mDealerCardsDealt = 0;

                // Removal runs first because RemovePendingPlayers clears any seat with a removal
                // mark. A seat freed and refilled in the same gap therefore ends up holding the
                // new player.
                RemovePendingPlayers();
                AddPendingPlayers();

                // With one or no seated players, no hand is dealt. Every seated player plays
                // CallOver, which may draw other sims in, and the loop tries again.
                if (NumActivePlayers() < kNumPlayersToPlay)
                {
                    WaitForPlayersToCompleteAction(PlayPoker.Action.CallOver);
                    continue;
                }

                // Hole cards are created hidden, only for occupied seats.
                CreateCards();

                // Ante: each player places a first bet before the outcome is decided.
                mStateMachine.RequestState(kActorName, "Update Stacks");
                mStateMachine.RequestState(false, kActorName, "Idle");
                WaitForPlayersToCompleteAction(PlayPoker.Action.PlaceBet);

                // SetupRound decides every seat's result here, before any card is visible. The
                // animations and actions after it only play that decision out.
                SetupRound();
                mTableFunds += (int)(mTableStakes * kFreeMoneyPerHand);

                mStateMachine.RequestState(kActorName, "Deal Cards");
                mStateMachine.RequestState(kActorName, "Idle");




                // Players look at their cards and set their poker face. The extra wait below
                // covers any action still pending.
                WaitForPlayersToCompleteAction(PlayPoker.Action.Deal);

                while (!ActionsAreComplete())
                {
                    Simulator.Sleep(kNumTicksToSleepDuringDelay);
                }

                RemoveShootCardEffect();

                mStateMachine.RequestState(kActorName, "StartGestures");

                // First betting round. RunPlayerFirstRoundAction waits for all actions to complete
                // before returning, so seats act one after another in seat order.
                ConfigureFirstRoundAction();

                for (int p = 0; p < kPlayerSlots.Length; p++)
                {

                    RunPlayerFirstRoundAction(p);

                }

                while (!ActionsAreComplete())
                {
                    Simulator.Sleep(kNumTicksToSleepDuringDelay);

                }

                mStateMachine.RequestState(kActorName, "Idle");
                // A second round happens only when some seat is BetOnce or BetTwice. In it BetOnce
                // seats fold, while BetTwice seats and the winner bet again. The kDealSelf handler
                // is registered again so that the second dealer event reveals the last two cards.
                if (NeedSecondRound())
                {
                    mStateMachine.RequestState(kActorName, "Showdown");
                    mStateMachine.RequestState(kActorName, "Idle");
                    mStateMachine.RequestState(kActorName, "StartGestures");
                    mStateMachine.AddOneShotScriptEventHandler(kDealSelf, this.OnAnimationEvent);

                    ConfigureSecondRoundAction();

                    for (int p = 0; p < kPlayerSlots.Length; p++)
                    {

                        RunPlayerSecondRoundAction(p);

                    }

                    while (!ActionsAreComplete())
                    {
                        Simulator.Sleep(kNumTicksToSleepDuringDelay);

                    }

                    mStateMachine.RequestState(kActorName, "Idle");
                }

                // Showdown only when a BetTwice seat is still in. The winner and those seats flip
                // their cards; BetOnce and folded seats stay out.
                if (NeedShowdown())
                {
                    mStateMachine.RequestState(kActorName, "Showdown");
                    mStateMachine.RequestState(kActorName, "Idle");
                    mStateMachine.RequestState(kActorName, "StartGestures");

                    ConfigureShowdownAction();

                    for (int p = 0; p < kPlayerSlots.Length; p++)
                    {

                        RunPlayerShowdownAction(p);

                    }

                    while (!ActionsAreComplete())
                    {
                        Simulator.Sleep(kNumTicksToSleepDuringDelay);

                    }

                    mStateMachine.RequestState(kActorName, "Idle");
                }

                // Final action for each seat: the winner collects the whole pot and every other
                // seated player gets Lost.
                for (int p = 0; p < kPlayerSlots.Length; p++)
                {

                    RunPlayerFinalAction(p);

                }

                // Dealer_Action takes the kSlotStates string at the index of the lowest-numbered
                // winning seat. When no seat won, it keeps its previous value.
                if (mWinLossForRound[0] == HandResult.Win)
                {
                    mStateMachine.SetParameter("Dealer_Action", kSlotStates[0]);
                }
                else if (mWinLossForRound[1] == HandResult.Win)
                {
                    mStateMachine.SetParameter("Dealer_Action", kSlotStates[1]);
                }
                else if (mWinLossForRound[2] == HandResult.Win)
                {
                    mStateMachine.SetParameter("Dealer_Action", kSlotStates[2]);
                }
                else if (mWinLossForRound[3] == HandResult.Win)
                {
                    mStateMachine.SetParameter("Dealer_Action", kSlotStates[3]);
                }



                mStateMachine.RequestState(kActorName, "Gesture Win");
                mStateMachine.RequestState(kActorName, "Idle");




                while (!ActionsAreComplete())
                {
                    Simulator.Sleep(kNumTicksToSleepDuringDelay);

                }

                mStateMachine.RequestState("PokerTable", "Clear Table");

                while (!ActionsAreComplete())
                {
                    Simulator.Sleep(kNumTicksToSleepDuringDelay);
                }
                RemoveShootCardEffect();
                RemoveSuckCardEffect();
                // Cleanup resets each player's bet height and ends its inner loop, so the player
                // can gain skill and check its own exit conditions.
                WaitForPlayersToCompleteAction(PlayPoker.Action.Cleanup);

                // Players who left during the hand are dropped here, so HaveActivePlayers can end
                // the loop when the table empties.
                RemovePendingPlayers();

                DestroyCards();
            }

            // After the last hand the dealer exits, and Cleanup clears mDealerFunction, so the
            // next PlayPoker to join starts a new dealer.
            DestroyDealerCards();

            mStateMachine.RequestState("PokerTable", "ExitDealer");
            Cleanup();
        }

        /// <summary>
        /// True when any seat is still betting after the first round.
        /// </summary>
        private bool NeedSecondRound()
        {
            for (int i = 0; i < kNumPlayers; ++i)
            {
                if(mWinLossForRound[i] == HandResult.BetTwice || mWinLossForRound[i] == HandResult.BetOnce)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any seat bets twice, which is what leads to a showdown.
        /// </summary>
        private bool NeedShowdown()
        {
            for (int i = 0; i < kNumPlayers; ++i)
            {
                if (mWinLossForRound[i] == HandResult.BetTwice)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Creates hidden hole cards for occupied seats only. Each card is parented to its slot to
        /// take its position, rotated by a fixed offset that differs for the first and second card
        /// of a pair, then unparented so it stays where it was put.
        /// </summary>
        private void CreateCards()
        {
            DestroyCards();

            for (int i = 0; i < kPlayerSlots.Length * kNumPlayerCards; ++i)
            {
                if (mPlayers[i / kNumPlayerCards] == 0)
                    continue;

                GameObject card = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("accessoryPokerCard");
                mCards[i] = card.ObjectId;
                if (card != null)
                {
                    Animation.ForceAnimation(card.ObjectId, true);
                    card.FadeOut(false, false, 0f);
                    card.ParentToSlot(this, kCardSlots[i]);

                    if (i % 2 == 0)
                    {
                        float angleInRad = (float)Math.Acos( card.SideVector * Vector3.UnitX );
                        card.SetRotation(angleInRad + 1.87455343f);
                    }
                    else if (i % 2 == 1)
                    {
                        float angleInRad = (float)Math.Acos( card.SideVector * Vector3.UnitX );
                        card.SetRotation(angleInRad + 1.26703918f);
                    }

                    card.UnParent();
                }
            }
        }

        /// <summary>
        /// Lays five hidden cards around kDealerCardSlot. Each is lifted 0.001 per index and moved
        /// sideways by 0.05 * (i % 5 - 2), which gives -0.10, -0.05, 0, 0.05 and 0.10 for i = 0 to
        /// 4. Each is then rotated by 1 radian plus its angle to the X axis.
        /// </summary>
        private void CreateDealerCards()
        {
            DestroyDealerCards();

            for (int i = 0; i < kNumDealerCards; ++i)
            {
                GameObject card = (GameObject)GlobalFunctions.CreateObjectOutOfWorld("accessoryPokerCard");
                mDealerCards[i] = card.ObjectId;
                if (card != null)
                {
                    Animation.ForceAnimation(card.ObjectId, true);
                    card.FadeOut(false, false, 0f);
                    card.ParentToSlot(this, kDealerCardSlot);

                    card.SetPosition( card.Position + card.UpVector * 0.001f * i
                        + card.SideVector * 0.05f * (i % 5 - 2) );

                    float angleInRad = (float)Math.Acos( card.SideVector * Vector3.UnitX );
                    card.SetRotation(1.0f + angleInRad);

                    card.UnParent();
                }
            }
        }

        /// <summary>
        /// Destroys every hole card that still resolves to an object and resets its id. Entries
        /// whose object no longer exists are skipped and left as they are.
        /// </summary>
        private void DestroyCards()
        {
            for (int i = 0; i < kPlayerSlots.Length * kNumPlayerCards; ++i)
            {
                GameObject card = GameObject.GetObject(mCards[i]);
                if (card != null)
                {
                    card.RemoveFromWorld();
                    card.SetOpacity(0, 0); //Clean up EffectLeaks
                    card.UnParent();
                    card.Destroy();
                    mCards[i] = ObjectGuid.InvalidObjectGuid;
                }
            }
        }

        /// <summary>
        /// The same teardown for the five dealer cards, run once per dealing session and from
        /// Cleanup.
        /// </summary>
        private void DestroyDealerCards()
        {
            for (int i = 0; i < kNumDealerCards; ++i)
            {
                GameObject card = GameObject.GetObject(mDealerCards[i]);
                if (card != null)
                {
                    card.RemoveFromWorld();
                    card.SetOpacity(0, 0); //Clean up EffectLeaks
                    card.UnParent();
                    card.Destroy();
                    mDealerCards[i] = ObjectGuid.InvalidObjectGuid;
                }
            }
        }

        /// <summary>
        /// Fades a hole card in. It stays face down until FlipCards turns it face up.
        /// </summary>
        private void ShowCard( int cardnum )
        {
            GameObject card = GameObject.GetObject(mCards[cardnum]);
            if (card != null)
            {
                card.FadeIn(false, 0f);
            }
        }

        private void HideCard( int cardnum )
        {
            GameObject card = GameObject.GetObject(mCards[cardnum]);
            if (card != null)
            {
                card.FadeOut(false, false, 0f);
            }
        }

        /// <summary>
        /// Dealer event handler. Deal events reveal a seat's pair and start its deal effect, but
        /// only for occupied seats. Remove events hide the pair in every case and skip only the
        /// collect effect for empty seats. kDealSelf reveals three dealer cards the first time in a
        /// hand and the last two afterwards, as mDealerCardsDealt records.
        /// </summary>
        private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            if (smc != null)
            {
                switch (evt.EventId)
                {
                    case kDealCard0:
                        if (mPlayers[0] == 0) break;
                        ShowCard(0);
                        ShowCard(1);
                        ShootCardEffect(0);
                        break;

                    case kDealCard1:
                        if (mPlayers[1] == 0) break;
                        ShowCard(2);
                        ShowCard(3);
                        ShootCardEffect(1);
                        break;

                    case kDealCard2:
                        if (mPlayers[2] == 0) break;
                        ShowCard(4);
                        ShowCard(5);
                        ShootCardEffect(2);
                        break;

                    case kDealCard3:
                        if (mPlayers[3] == 0) break;
                        ShowCard(6);
                        ShowCard(7);
                        ShootCardEffect(3);
                        break;

                    case kDealSelf:
                        if (mDealerCardsDealt == 0) {
                            World.ObjectSetOpacity(mDealerCards[0], 1, 0);
                            World.ObjectSetOpacity(mDealerCards[1], 1, 0);
                            World.ObjectSetOpacity(mDealerCards[2], 1, 0);
                            mDealerCardsDealt = 3;
                        }
                        else {
                            World.ObjectSetOpacity(mDealerCards[3], 1, 0);
                            World.ObjectSetOpacity(mDealerCards[4], 1, 0);
                        }
                        break;

                    case kRemoveCard0:
                        HideCard(0);
                        HideCard(1);
                        if (mPlayers[0] == 0) break;
                        SuckCardEffect(0);
                        break;

                    case kRemoveCard1:
                        HideCard(2);
                        HideCard(3);
                        if (mPlayers[1] == 0) break;
                        SuckCardEffect(1);
                        break;

                    case kRemoveCard2:
                        HideCard(4);
                        HideCard(5);
                        if (mPlayers[2] == 0) break;
                        SuckCardEffect(2);
                        break;

                    case kRemoveCard3:
                        HideCard(6);
                        HideCard(7);
                        if (mPlayers[3] == 0) break;
                        SuckCardEffect(3);
                        break;

                    case kRemoveSelf:
                        World.ObjectSetOpacity(mDealerCards[0], 0, 0);
                        World.ObjectSetOpacity(mDealerCards[1], 0, 0);
                        World.ObjectSetOpacity(mDealerCards[2], 0, 0);
                        World.ObjectSetOpacity(mDealerCards[3], 0, 0);
                        World.ObjectSetOpacity(mDealerCards[4], 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets face direction and the material for each card's type. handResult decides how many
        /// cards are set, so cards must supply at least that many ids; ids that no longer resolve
        /// are skipped.
        /// </summary>
        public void SetCardStates(bool faceUp, CardType [] handResult, params ObjectGuid[] cards)
        {
            for (int i = 0; i < handResult.Length; ++i)
            {
                GameObject card = GameObject.GetObject(cards[i]);
                if (card != null)
                {
                    if (!faceUp)
                        card.SetGeometryState("Down");

                    else
                        card.SetGeometryState("Up");

                    switch (handResult[i])
                    {
                        case CardType.Queen:
                            card.SetMaterial("CardType1");
                            break;

                        case CardType.King:
                            card.SetMaterial("CardType2");
                            break;

                        case CardType.Ace:
                            card.SetMaterial("CardType3");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets each seat's Action_N parameter: seats with any result get the normal value, and
        /// empty seats get the expert value.
        /// </summary>
        private void ConfigureFirstRoundAction()
        {
            for (int i = 0; i < kPlayerSlots.Length; i++)
            {
                if (mWinLossForRound[i] != HandResult.None)
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                }
                else
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[0]);
                }

            }
        }

        /// <summary>
        /// Runs one seat's first-round move. A winner skips the round entirely when
        /// FirstRoundEveryoneFoldedBeforeIWon says so. Otherwise a dealt seat gestures, and its sim
        /// gets PlaceBet for Win, BetOnce or BetTwice, or Fold for Fold. The method returns only
        /// after all actions complete.
        /// </summary>
        private void RunPlayerFirstRoundAction(int i)
        {
            if(mWinLossForRound[i] == HandResult.Win)
            {
                if(FirstRoundEveryoneFoldedBeforeIWon())
                {
                    return;
                }
            }
            if (mWinLossForRound[i] != HandResult.None)
            {
                mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                mStateMachine.RequestState(kActorName, "Gesture Slot "+i);
            }
            SimDescription simD = SimDescription.Find(mPlayers[i]);
            if(simD != null)
            {
                Sim sim = simD.CreatedSim;
                if (sim != null)
                {
                    PlayPoker.Action requestedAction = PlayPoker.Action.None;
                    switch(mWinLossForRound[i])
                    {
                        case HandResult.Win:
                        case HandResult.BetOnce:
                        case HandResult.BetTwice:
                            requestedAction = PlayPoker.Action.PlaceBet;
                            break;
                        case HandResult.Fold:
                        default:
                            requestedAction = PlayPoker.Action.Fold;
                            break;
                    }
                    SetPlayerAction(sim, requestedAction);
                }
            }
            while(!ActionsAreComplete()) { Simulator.Sleep(kNumTicksToSleepDuringDelay); }
        }

        /// <summary>
        /// Returns false as soon as any non-winning seat is BetOnce or BetTwice. Otherwise the flag
        /// ends as the last seat checked left it, false for the Win seat and true for any other,
        /// and the method returns its inverse. For seats Win, Fold, Fold, None it returns false;
        /// for Fold, None, None, Win it returns true, and the winner skips its turn.
        /// </summary>
        private bool FirstRoundEveryoneFoldedBeforeIWon()
        {
            bool foldedEveryone = true;
            //if any of the players are BetOnce or BetTwice, then go for the second round, otherwise we are done
            for (int i = 0; i < mWinLossForRound.Length; ++i)
            {
                if(mWinLossForRound[i] != HandResult.Win)
                {
                    if(mWinLossForRound[i] == HandResult.BetOnce || mWinLossForRound[i] == HandResult.BetTwice)
                    {
                        return false;
                    }
                    else
                    {
                        foldedEveryone = true;
                    }
                }
                else
                {
                    foldedEveryone = false;
                }
            }
            return !foldedEveryone;
        }

        /// <summary>
        /// Seats still in after the first round, meaning neither empty nor folded, get the normal
        /// value.
        /// </summary>
        private void ConfigureSecondRoundAction()
        {
            for (int i = 0; i < kPlayerSlots.Length; i++)
            {
                if ((mWinLossForRound[i] != HandResult.None) && (mWinLossForRound[i] != HandResult.Fold))
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                }
                else
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[0]);
                }

            }
        }

        /// <summary>
        /// Second-round move. BetOnce seats fold here and report their wagers as lost, while the
        /// winner and BetTwice seats bet again. Folded and empty seats keep requestedAction at
        /// None, which SetPlayerAction ignores.
        /// </summary>
        private void RunPlayerSecondRoundAction(int i)
        {
            if(mWinLossForRound[i] == HandResult.Win)
            {
                if(SecondRoundEveryoneFoldedBeforeIWon())
                {
                    return;
                }
            }
            if ((mWinLossForRound[i] != HandResult.None) && (mWinLossForRound[i] != HandResult.Fold))
            {
                mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                mStateMachine.RequestState(kActorName, "Gesture Slot " + i);
            }
            SimDescription simD = SimDescription.Find(mPlayers[i]);
            if (simD != null)
            {
                Sim sim = simD.CreatedSim;
                if (sim != null)
                {
                    PlayPoker.Action requestedAction = PlayPoker.Action.None;
                    switch (mWinLossForRound[i])
                    {
                        case HandResult.Win:
                        case HandResult.BetTwice:
                            requestedAction = PlayPoker.Action.PlaceBet;
                            break;
                        case HandResult.BetOnce:
                            requestedAction = PlayPoker.Action.Fold;
                            break;
                    }
                    SetPlayerAction(sim, requestedAction);
                }
            }
            while(!ActionsAreComplete()) { Simulator.Sleep(kNumTicksToSleepDuringDelay); }
        }

        /// <summary>
        /// Same pattern as FirstRoundEveryoneFoldedBeforeIWon, except that only a BetTwice seat
        /// forces a return of false, since BetOnce seats have folded by this point.
        /// </summary>
        private bool SecondRoundEveryoneFoldedBeforeIWon()
        {
            bool foldedEveryone = true;
            //if any of the players are BetTwice, then go for the showdown, otherwise we are done
            for (int i = 0; i < mWinLossForRound.Length; ++i)
            {
                if(mWinLossForRound[i] != HandResult.Win)
                {
                    if(mWinLossForRound[i] == HandResult.BetTwice)
                    {
                        return false;
                    }
                    else
                    {
                        foldedEveryone = true;
                    }
                }
                else
                {
                    foldedEveryone = false;
                }
            }
            return !foldedEveryone;
        }

        /// <summary>
        /// Only the winner and BetTwice seats stay in for the showdown.
        /// </summary>
        private void ConfigureShowdownAction()
        {
            for (int i = 0; i < kPlayerSlots.Length; i++)
            {
                if ((mWinLossForRound[i] != HandResult.None) && (mWinLossForRound[i] != HandResult.Fold) && (mWinLossForRound[i] != HandResult.BetOnce))
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                }
                else
                {
                    mStateMachine.SetParameter("Action_" + i, kSlotStates[0]);
                }

            }
        }

        /// <summary>
        /// Unlike the betting rounds, this does not wait per seat. Deal waits after the loop, so
        /// all flips can run at the same time.
        /// </summary>
        private void RunPlayerShowdownAction(int i)
        {
            if ((mWinLossForRound[i] != HandResult.None) && (mWinLossForRound[i] != HandResult.Fold) && (mWinLossForRound[i] != HandResult.BetOnce))
            {
                mStateMachine.SetParameter("Action_" + i, kSlotStates[1]);
                mStateMachine.RequestState(kActorName, "Gesture Slot " + i);
            }
            SimDescription simD = SimDescription.Find(mPlayers[i]);
            if (simD != null)
            {
                Sim sim = simD.CreatedSim;
                if (sim != null)
                {
                    PlayPoker.Action requestedAction = PlayPoker.Action.None;
                    switch (mWinLossForRound[i])
                    {
                        case HandResult.Win:
                        case HandResult.BetTwice:
                            requestedAction = PlayPoker.Action.FlipCards;
                            break;
                    }
                    SetPlayerAction(sim, requestedAction);
                }
            }
        }

        /// <summary>
        /// Posts an action to the sim's current PlayPoker. None is dropped, as is a sim not running
        /// PlayPoker, and the instance itself refuses a second action while one is still pending.
        /// </summary>
        private static void SetPlayerAction( Sim sim, PlayPoker.Action playerAction )
        {
            if (playerAction != PlayPoker.Action.None)
            {
                PlayPoker interaction = sim.InteractionQueue.GetCurrentInteraction() as PlayPoker;
                {
                    if (interaction == null)
                        return;

                    interaction.SetPlayerAction(playerAction);
                }
            }
        }

        /// <summary>
        /// Every seated player without the Win result is told it Lost, including those who already
        /// folded.
        /// </summary>
        private void RunPlayerFinalAction( int i )
        {
            SimDescription simD = SimDescription.Find(mPlayers[i]);
            if (simD != null)
            {
                Sim sim = simD.CreatedSim;
                if (sim != null)
                {
                    PlayPoker.Action requestedAction = PlayPoker.Action.None;
                    switch (mWinLossForRound[i])
                    {
                        case HandResult.Win:
                            requestedAction = PlayPoker.Action.Won;
                            break;
                        case HandResult.BetTwice:
                        case HandResult.BetOnce:
                        case HandResult.Fold:
                        default:
                            requestedAction = PlayPoker.Action.Lost;
                            break;
                    }
                    SetPlayerAction(sim, requestedAction);
                }
            }
        }

        /// <summary>
        /// True while any seat is occupied or pending. Deal's main loop runs on this.
        /// </summary>
        private bool HaveActivePlayers()
        {
            foreach (ulong playerGuid in mPlayers)
            {
                if (playerGuid != 0)
                {
                    return true;
                }
            }

            foreach (ulong playerGuid in mPlayersToAdd)
            {
                if (playerGuid != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gambling skill level, or 0 for a sim without the skill. SetupRound uses it as the index
        /// into kWinningOdds.
        /// </summary>
        public int GetPlayerSkillLevel(Sim sim)
        {
            Skill skill = sim.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
            if( skill != null )
            {
                return skill.SkillLevel;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Draws all seven dealer and hole card faces and decides each seat's HandResult for the
        /// hand. The winner is drawn with weight kWinningOdds[skill] + GetOddsBonus for each
        /// occupied seat and 0 for empty ones. Every other occupied seat then gets Fold, BetOnce or
        /// BetTwice, depending on whether the winner's cards beat or tie its own.
        /// </summary>
        private void SetupRound()
        {
            mDealerHand[0] = RandomCard();
            mDealerHand[1] = RandomCard();
            mDealerHand[2] = RandomCard();
            mDealerHand[3] = RandomCard();
            mDealerHand[4] = RandomCard();
            // Dealer cards are set face up and hole cards face down; FlipCards turns a pair up at
            // the showdown.
            SetCardStates(true, mDealerHand, mDealerCards[0], mDealerCards[1], mDealerCards[2], mDealerCards[3], mDealerCards[4]);

            for (int p = 0; p < kPlayerSlots.Length; p++)
            {
                mPlayerHand[p][0] = RandomCard();
                mPlayerHand[p][1] = RandomCard();
                SetCardStates(false, mPlayerHand[p], mCards[p * kNumPlayerCards], mCards[p * kNumPlayerCards + 1] );

            }
            float [] percentChancesToWin = new float[kNumPlayers]{0,0,0,0};
            for (int i = 0; i < kNumPlayers; ++i)
            {
                if(mPlayers[i] != 0)
                {
                    float extraOdds = 0;
                    // The bonus applies only while the seated sim is running PlayPoker; otherwise
                    // the sim plays on base odds.
                    PlayPoker playerTone = SimDescription.Find(mPlayers[i]).CreatedSim.InteractionQueue.GetCurrentInteraction() as PlayPoker;
                    if (playerTone != null)
                    {
                        extraOdds = playerTone.GetOddsBonus();
                    }
                    int pokerSkillLevel = GetPlayerSkillLevel(SimDescription.Find(mPlayers[i]).CreatedSim);
                    // A skill level outside kWinningOdds leaves the base weight at 0, so that
                    // sim's weight is just its bonus.
                    try
                    {
                        percentChancesToWin[i] = kWinningOdds[pokerSkillLevel];
                    }
                    catch
                    {
                        //Oh dear, poker skill level from Mod not defined.
                    }
                    percentChancesToWin[i] += extraOdds;

                }
            }
            // Example: players at level 3 (45) and level 6 (70), the first using the aggressive
            // tone (+5), give weights 50 and 70, so the first wins roughly 50 of every 120 hands.
            int winner = RandomUtil.GetWeightedIndex(percentChancesToWin);
            for (int p = 0; p < kNumPlayers; p++)
            {
                mWinLossForRound[p] = HandResult.None;
                if (mPlayers[p] != 0)
                {
                    if(winner == p)
                    {
                        mWinLossForRound[p] = HandResult.Win;
                    }
                    else
                    {
                        // isBetterHand(winner, p) is also true on a full tie, so a tied seat draws
                        // from all three weights.
                        if (isBetterHand(mPlayerHand[winner], mPlayerHand[p]))
                        {
                            int deVal = RandomUtil.GetWeightedIndex(new float[] { kPercentToBetZero, kPercentToBetOnce, kPercentToBetTwice });
                            // A weighted index of 0, 1 or 2 plus 2 gives Fold, BetOnce or
                            // BetTwice.
                            mWinLossForRound[p] = (HandResult)(deVal + 2);
                        }
                        else
                        {
                            int whichVal = RandomUtil.GetWeightedIndex(new float[] { kPercentToBetZero, kPercentToBetOnce });
                            mWinLossForRound[p] = (HandResult)(whichVal + 2);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Draws a face from 0 to 2, one of the three CardType values.
        /// </summary>
        private CardType RandomCard()
        {
            return (CardType)RandomUtil.GetInt(0, 2);
        }

        /// <summary>
        /// Compares two hole pairs, each counted together with the five dealer cards. The higher
        /// count of any one card type wins; ties fall back to Ace counts, then King, then Queen,
        /// and a complete tie counts as better. Example with dealer cards K K K Q Q: lhs A A gives
        /// A2 K3 Q2, max 3; rhs K Q gives A0 K4 Q3, max 4; rhs wins and the result is false.
        /// </summary>
        private bool isBetterHand(CardType [] lhs, CardType [] rhs)
        {
            int lhsAmount = CountOfSameCard( CardType.Ace, lhs[0], lhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);
            int rhsAmount = CountOfSameCard(CardType.Ace, rhs[0], rhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);

            int lhsAmount2 = CountOfSameCard(CardType.King, lhs[0], lhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);
            int rhsAmount2 = CountOfSameCard(CardType.King, rhs[0], rhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);

            int lhsAmount3 = CountOfSameCard(CardType.Queen, lhs[0], lhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);
            int rhsAmount3 = CountOfSameCard(CardType.Queen, rhs[0], rhs[1],
                                                           mDealerHand[0],mDealerHand[1],mDealerHand[2],mDealerHand[3],mDealerHand[4]);
            int lhsMax = Math.Max (lhsAmount, Math.Max(lhsAmount2, lhsAmount3));
            int rhsMax = Math.Max (rhsAmount, Math.Max(rhsAmount2, rhsAmount3));
            if( lhsMax > rhsMax)
            {
                return true;
            }
            else if(lhsMax < rhsMax)
            {
                return false;
            }
            else
            {
                if(lhsAmount > rhsAmount)
                {
                    return true;
                }
                else if(lhsAmount < rhsAmount)
                {
                    return false;
                }
                else
                {
                    if(lhsAmount2 > rhsAmount2)
                    {
                        return true;
                    }
                    else if(lhsAmount2 < rhsAmount2)
                    {
                        return false;
                    }
                    else if(lhsAmount3 > rhsAmount3)
                    {
                        return true;
                    }
                    else if(lhsAmount3 < rhsAmount3)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Number of cards in cards equal to test; 0 for an empty list.
        /// </summary>
        private int CountOfSameCard(CardType test, params CardType [] cards)
        {
            int i = 0;
            foreach (CardType c in cards)
            {
                if(test == c)
                {
                    i += 1;
                }
            }
            return i;
        }

        /// <summary>
        /// Posts the same action to every seated player and blocks until all are done. A seated sim
        /// no longer running PlayPoker is marked for removal and skipped.
        /// </summary>
        private void WaitForPlayersToCompleteAction(PlayPoker.Action action)
        {

            foreach (ulong playerGuid in mPlayers)
            {
                if (playerGuid != 0)
                {
                    PlayPoker interaction = SimDescription.Find(playerGuid).CreatedSim.InteractionQueue.GetCurrentInteraction() as PlayPoker;
                    {
                        if (interaction == null)
                        {
                            RemovePlayerFromTable(SimDescription.Find(playerGuid).CreatedSim);
                            continue;
                        }
                        else
                        {
                            interaction.SetPlayerAction(action);
                        }
                    }
                }
            }

            while (!ActionsAreComplete())
            {
                Simulator.Sleep(kNumTicksToSleepDuringDelay);
            }
        }

        /// <summary>
        /// False while any seated player's PlayPoker still holds an action; PlayPoker clears it
        /// when it loops back after DoAction. Sims that stopped playing are marked for removal and
        /// do not hold up the wait.
        /// </summary>
        private bool ActionsAreComplete()
        {
            
            foreach (ulong playerGuid in mPlayers)
            {
                if (playerGuid != 0)
                {
                    PlayPoker interaction = SimDescription.Find(playerGuid).CreatedSim.InteractionQueue.GetCurrentInteraction() as PlayPoker;
                    {
                        if (interaction == null)
                        {
                            RemovePlayerFromTable(SimDescription.Find(playerGuid).CreatedSim);
                            continue;
                        }
                        else if (interaction.PlayerHasAction())
                        {
                            return false;
                        }
                    }
                }

            }
            
            return true;
        }

        private bool IsTableHacked()
        {
            return mCurrentHack != HackType.None;
        }

        /// <summary>
        /// A table that is already hacked ignores new hacks until ResetHack runs. A new hack
        /// records the hacker, shows the matching eyes effect and sets a persisted alarm for
        /// kHackDuration minutes.
        /// </summary>
        private void DoHackTable(bool isGoodHack, Sims3.Gameplay.CAS.SimDescription hacker)
        {

            if (IsTableHacked())
            {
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
                mCurrentHackedSim = hacker;

            if(isGoodHack)
                StartHackedEyesEffect();
            else
                StartSabotagedEyesEffect();

            this.AddAlarm(kHackDuration, TimeUnit.Minutes, ResetHack, "Timer to reset blackjack table hack", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Alarm callback. Clears the hack, the hacker and both eyes effects.
        /// </summary>
        private void ResetHack()
        {
            mCurrentHack = HackType.None;
            mCurrentHackedSim = null;
            RemoveHackedEyesEffect();
            RemoveSabotagedEyesEffect();
        }

        /// <summary>
        /// Checks only the top item of each inventory stack, matching by instance name.
        /// </summary>
        private bool SimHasLuckyCoin(Sim actor)
        {
            foreach (GameObject obj in actor.Inventory.GetTopStackItems())
            {
                if (obj != null && obj.ObjectInstanceName.Contains("LuckyCoin"))
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Returns the seat slot that holds chair, or 0 when chair is not one of this table's
        /// chairs.
        /// </summary>
        private Slot GetChairSlot(IGameObject chair)
        {
            foreach (Slot slot in kPlayerSlots)
            {
                if (this.GetContainedObject(slot) == chair)
                {
                    return slot;
                }
            }
            return 0;
        }

        private void HideMyCards(Sim actor)
        {
            int index = this.FindPlayerIndex(actor);
            this.HideCard(index * 2);
            this.HideCard(index * 2 + 1);
        }

        /// <summary>
        /// Fades the actor's pair in without turning it face up. PlayPoker's kShowCard event calls
        /// it.
        /// </summary>
        private void ShowMyCards(Sim actor)
        {
            int index = this.FindPlayerIndex(actor);
            this.ShowCard(index * 2);
            this.ShowCard(index * 2 + 1);
        }

        /// <summary>
        /// Shows the actor's pair and turns it face up, with the faces SetupRound gave that seat.
        /// </summary>
        public void FlipCards(Sim actor)
        {
            int index = this.FindPlayerIndex(actor);
            this.ShowCard(index * 2);
            this.ShowCard(index * 2 + 1);

            this.SetCardStates(true, mPlayerHand[index], mCards[index * 2], mCards[index * 2 + 1]);

        }

        /// <summary>
        /// Returns null for cards that do not exist, as between hands. PlayPoker sets them as
        /// animation actors only when they are non-null.
        /// </summary>
        public void GetMyCards(Sim actor, out GameObject card1, out GameObject card2)
        {
            int index = this.FindPlayerIndex(actor);
            card1 = GameObject.GetObject(this.mCards[index * 2]);
            card2 = GameObject.GetObject(this.mCards[index * 2 + 1]);
        }

        /// <summary>
        /// Chip slot for the actor's seat, found by FindPlayerIndex, so it also works while the
        /// actor is only pending.
        /// </summary>
        public Slot GetSlotForChips(Sim actor)
        {
            int index = this.FindPlayerIndex(actor);
            return this.kChipSlots[index];
        }

        /// <summary>
        /// Every chip prop created by PlayPoker, with its id as both key and value. DestroyChips
        /// removes its own entries, and table Cleanup destroys whatever is left.
        /// </summary>
        private SortedDictionary<ObjectGuid, ObjectGuid> mInteractionChips = new SortedDictionary<ObjectGuid, ObjectGuid>();

        /// <summary>
        /// Clears dealing state, cards and chips before the object is exported.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            Cleanup();
            return base.ExportContent(resKeyTable, objIdTable, writer);
        }


        /// <summary>
        /// Immediate menu interaction that sets mTableStakes. Each stake level is a separate
        /// Definition carrying its own amount.
        /// </summary>
        private sealed class TableStakes : ImmediateInteraction<IActor, PokerTable>
        {
            private sealed class Definition : ImmediateInteractionDefinition<IActor, PokerTable, TableStakes>
            {
                public int mStakes = 0;

                public string[] mMenuPath = new string[0];

                public Definition()
                {
                }

                /// <summary>
                /// path becomes the single menu level; a null path leaves the menu path empty.
                /// </summary>
                public Definition(string path, int stakes)
                {
                    if (path != null)
                    {
                        mMenuPath = new string[] { path };
                    }
                    mStakes = stakes;
                }

                /// <summary>
                /// Zero stakes show the not-for-money label; any other amount shows that amount.
                /// </summary>
                protected override string GetInteractionName(IActor a, PokerTable target, InteractionObjectPair interaction)
                {
                    if (mStakes == 0)
                    {
                        return LocalizeString(a.IsFemale, "NotForMoney");
                    }
                    else
                    {
                        return LocalizeString(a.IsFemale, "SetPokerStakes", mStakes);
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }

                /// <summary>
                /// The no-money option is hidden off residential lots, and every option is greyed
                /// while anyone uses the table, so the stakes are not offered for change during
                /// play.
                /// </summary>
                protected override bool Test(IActor a, PokerTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.LotCurrent != null)
                    {
                        if (target.LotCurrent.IsResidentialLot == false && mStakes == 0)
                        {
                            return false;
                        }
                    }
                    if (target.ActorsUsingMe.Count > 0)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InUse", a));
                        return false;


                    }
                    return true;
                }
            }

            /// <summary>
            /// All five options share the localized SetStakes path, built with gender false.
            /// </summary>
            public static readonly InteractionDefinition SingletonNoMoney = new Definition(LocalizeString(false, "SetStakes") + Localization.Ellipsis, 0);

            public static readonly InteractionDefinition SingletonMegaStake = new Definition(LocalizeString(false, "SetStakes") + Localization.Ellipsis, kMegaStakes);

            public static readonly InteractionDefinition SingletonHighStake = new Definition(LocalizeString(false, "SetStakes") + Localization.Ellipsis, kHighStakes);

            public static readonly InteractionDefinition SingletonMedStake = new Definition(LocalizeString(false, "SetStakes") + Localization.Ellipsis, kMediumStakes);

            public static readonly InteractionDefinition SingletonLowStake = new Definition(LocalizeString(false, "SetStakes") + Localization.Ellipsis, kLowStakes);

            /// <summary>
            /// Copies the chosen amount to the table; it fails only when the definition is not this
            /// type.
            /// </summary>
            protected override bool Run()
            {

                Definition dnDefinition = InteractionDefinition as Definition;
                if (dnDefinition != null)
                {
                    this.Target.mTableStakes = dnDefinition.mStakes;
                    return true;
                }
                else
                {
                    return false;
                }

            }



        }

        /// <summary>
        /// One seated player's session. It buys in, loops over dealer-posted actions until time,
        /// stress, cancellation or funds end it, then pays out mFunds.
        /// </summary>
        public sealed class PlayPoker : Interaction<Sim, PokerTable>
        {
            /// <summary>
            /// Commands the dealer posts. None means no action is pending, which the dealer reads
            /// as done.
            /// </summary>
            public enum Action
            {
                None,
                PlaceBet,
                Deal,
                Lost,
                Won,
                Fold,
                FlipCards,
                Cleanup,
                CallOver
            }

            /// <summary>
            /// How many chips the visible bet prop shows in the current hand. DoAction raises it
            /// with each bet and the Cleanup action resets it.
            /// </summary>
            public enum BetHeight { None, Low, Med, High }; //0 1 2 3

            private BetHeight mBetHeight = BetHeight.None;

            public sealed class Definition : InteractionDefinition<Sim, PokerTable, PlayPoker>
            {
                /// <summary>
                /// Zero stakes are playable only on a residential lot or with no lot; money stakes
                /// exclude teens and younger. Autonomous unlucky sims never pick it. A sim also
                /// needs a seat and family funds covering the buy-in.
                /// </summary>
                protected override bool Test(Sim actor, PokerTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mTableStakes == 0)
                    {
                        if (target.LotCurrent != null)
                        {
                            if (target.LotCurrent.IsResidentialLot == false)
                            {
                                return false;
                            }
                        }
                    }
                    else if (actor.SimDescription.TeenOrBelow)
                    {
                        return false;
                    }
                    

                    if (isAutonomous)
                    {
                            if (actor.HasTrait(TraitNames.Unlucky))
                            {
                                return false;
                            }
                    }

                    ChairDining chair = actor.Posture != null ? actor.Posture.Container as ChairDining : null;
                    // Passing the actor's current chair lets a sim already sitting at this table
                    // pass even when every chair is taken.
                    Slot freeSlot = target.PickChairSlot(isAutonomous, ref chair);
                    if (freeSlot == 0)
                    {
                        // All chairs are taken.
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(PokerTable.LocalizeString(actor.IsFemale, "NoChairsTooltip", actor));
                        return false;
                    }
                    if (actor.FamilyFunds < target.mTableStakes)
                    {
                        // Player does not have enough money.
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(PokerTable.LocalizeString(actor.IsFemale, "NotEnoughMoney", actor));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Shows the player's current table funds only while the actor is running
                /// PlayPoker.
                /// </summary>
                protected override string GetInteractionName(Sim actor, PokerTable target, InteractionObjectPair iop)
                {
                    PlayPoker pp = actor.InteractionQueue.GetCurrentInteraction() as PlayPoker;
                    if (target.mTableStakes == 0)
                    {
                        return LocalizeString(actor.IsFemale, "NotForMoney");
                    }
                    else
                    {
                        if (pp == null)
                        {
                            return LocalizeString(actor.IsFemale, "PokerStakes", target.mTableStakes);
                        }
                        else
                        {
                            return LocalizeString(actor.IsFemale, "PokerStakesWithFunds", target.mTableStakes, pp.mFunds);
                        }
                    }

                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Chip props created in Run: the stack, the bet the animation moves, a second bet chip
            /// at the seat's chip slot, and the rake stack.
            /// </summary>
            private ObjectGuid mStacksGuid;
            private ObjectGuid mChipGuid;
            private ObjectGuid mChip2Guid;
            private ObjectGuid mRakeGuid;

            /// <summary>
            /// Pending dealer action. SetPlayerAction sets it, and it is cleared at the top of each
            /// inner loop pass, which is what ActionsAreComplete waits for.
            /// </summary>
            private Action mMyAction = Action.None;

            /// <summary>
            /// Chips this player holds at the table, paid back on exit. mFundsWageredThisRound sums
            /// bets since the last win, fold or loss so that ReportLoss gets the right amount.
            /// </summary>
            private int mFunds = 0;
            private int mFundsWageredThisRound = 0;

            /// <summary>
            /// Offers the three play tones alongside the default tone that DefaultToneText names.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                List<Tone> tones = new List<Tone>();
                tones.Add( new PlayConservativelyTone() );
                tones.Add( new PlayAggressivelyTone() );
                tones.Add( new PlayCountCardsTone() );
                base.SetAvailableTones(tones);
                base.Init(ref parameters);
            }

            /// <summary>
            /// Refuses a new action while one is pending, so the dealer cannot overwrite an
            /// unplayed action. It then calls UpdateLoop so the running loop can react.
            /// </summary>
            public bool SetPlayerAction(Action action)
            {
                if (mMyAction != Action.None)
                {
                    return false;
                }

                mMyAction = action;
                UpdateLoop();
                return true;
            }

            public bool PlayerHasAction()
            {
                return mMyAction != Action.None;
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
            /// Seats the sim, buys in, registers with the table and starts the dealer if needed,
            /// then runs play stretches until an exit condition and pays out.
            /// </summary>
            protected override bool Run()
            {
                bool animating = false;

                ChairDining chair = Actor.Posture != null ? Actor.Posture.Container as ChairDining : null;
                Slot charSlot;
                // The sim is already sitting in one of this table's chairs, so that seat is
                // reused.
                if (chair != null && chair.Parent == Target)
                {
                    charSlot = Target.GetChairSlot(chair);
                }
                else
                {
                    // Otherwise a free chair is picked and the sim sits. If sitting fails, it
                    // waits 10 ticks and tries once more with a freshly picked chair.
                    charSlot = Target.PickChairSlot(!Autonomous, ref chair);
                    if (charSlot == 0 || chair == null)
                    {
                        return false;
                    }

                    InteractionInstance sit = Sit.Singleton.CreateInstance(chair, Actor, base.Actor.InheritedPriority(), Autonomous,
                               CancellableByPlayer);
                    animating = sit.RunInteraction();
                    if (!animating)
                    {
                        Simulator.Sleep(10);
                        chair = null;
                        charSlot = Target.PickChairSlot(!Autonomous, ref chair);
                        if (charSlot == 0 || chair == null)
                        {
                            return false;
                        }
                        sit = Sit.Singleton.CreateInstance(chair, Actor, base.Actor.InheritedPriority(), Autonomous,
                               CancellableByPlayer);
                        animating = sit.RunInteraction();
                        if (!animating)
                        {
                            return false;
                        }
                    }
                }

                // A chair in the standing state first needs a transition to a sitting angle before
                // play can start.
                if (chair.ChairState == ChairDining.State.Standing)
                {
                    ChildUtils.SetPosturePrecondition(this, CommodityKind.Sit,
                                                              new CommodityKind[]
                        {
                            CommodityKind.MediumSitAngle,
                            CommodityKind.HighSitAngle
                        });

                    InteractionInstance sitTransition = chair.GetSitAngleTransition(this);
                    if (sitTransition != null)
                    {
                        if (!sitTransition.RunInteraction())
                        {
                            return false;
                        }
                    }
                }

                // Check if player has enough money to play.
                if (Actor.FamilyFunds < Target.mTableStakes)
                {
                    return false;
                }


                // Check if commoner can play for money
                if (Actor.SimDescription.TeenOrBelow && Target.mTableStakes!=0)
                {
                    return false;
                }

                // Fails when the seat already has a pending player. Otherwise the sim joins at the
                // start of the next hand.
                if (!Target.AddPlayerToTable(Actor, charSlot))
                {
                    return false;
                }

                // The first player to join starts the dealer; later players join the one already
                // running.
                if (!Target.IsDealerActive)
                {
                    if (!Target.StartDealing())
                    {
                        return false;
                    }
                }
                // The buy-in leaves household funds now and comes back as mFunds on exit. The
                // outer loop needs mFunds above 0, which is why zero stakes set it to 1 below; at
                // zero stakes nothing is paid back.
                Actor.ModifyFunds(-Target.mTableStakes);
                mFunds += Target.mTableStakes;
                // If stakes are 0, then player gets 1 chip for not wasting their time
                if (Target.mTableStakes == 0)
                {
                    mFunds = 1;
                }
                UpdateCaption = true;


                StandardEntry();

                // Each player drives its own state machine on the same PokerTable_store resource,
                // separate from the dealer's.
                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "PokerTable_store");
                mCurrentStateMachine.SetActor("x", Actor);
                mCurrentStateMachine.SetActor("chair1", chair);
                mCurrentStateMachine.EnterState("x", "EnterPlayer");
                mCurrentStateMachine.SetParameter("Practice", Target.mTableStakes==0);
                // Chip material follows the stakes by equality. Zero stakes, low stakes and any
                // unmatched amount all use ChipsLow.
                string mShaderName = "ChipsLow";
                if(Target.mTableStakes == kHighStakes)
                {
                    mShaderName = "ChipsHigh";
                }
                if(Target.mTableStakes == kMediumStakes)
                {
                    mShaderName = "ChipsMed";
                }
                if(Target.mTableStakes == kMegaStakes)
                {
                    mShaderName = "ChipsUber";
                }
                // Each prop is registered in the table's mInteractionChips, so table Cleanup can
                // destroy it if this interaction has not.
                mStacksGuid = GlobalFunctions.CreateProp("accessoryPokerChips");
                World.ObjectSetMaterial(mStacksGuid, mShaderName, 0, true);
                World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
                mCurrentStateMachine.SetPropActor("Chips", mStacksGuid);
                Animation.ForceAnimation(mStacksGuid, true);

                Target.mInteractionChips.Add(mStacksGuid, mStacksGuid);

                mChipGuid = GlobalFunctions.CreateProp("accessoryPokerBet");
                World.ObjectSetMaterial(mChipGuid, mShaderName, 0, true);
                World.ObjectSetGeometryVisibilityState(mChipGuid, "bet1");
                mCurrentStateMachine.SetPropActor("Bet", mChipGuid);
                Animation.ForceAnimation(mChipGuid, true);

                Target.mInteractionChips.Add(mChipGuid, mChipGuid);

                // The second bet chip is not given to the state machine. It starts hidden at this
                // player's chip slot, and DoAction shows it and makes it taller as bets rise.
                // GetSlotForChips finds the seat through the pending list, since AddPlayerToTable
                // has already run.
                mChip2Guid = GlobalFunctions.CreateProp("accessoryPokerBet");
                World.ObjectSetMaterial(mChip2Guid, mShaderName, 0, true);
                World.ObjectSetGeometryVisibilityState(mChip2Guid, "bet1");
                Animation.ForceAnimation(mChip2Guid, true);
                GameObject chip2 = GameObject.GetObject(mChip2Guid);
                if (chip2 != null)
                {
                    chip2.SetOpacity(0, 0);
                    chip2.ParentToSlot(Target, Target.GetSlotForChips(Actor));
                }

                Target.mInteractionChips.Add(mChip2Guid, mChip2Guid);

                mRakeGuid = GlobalFunctions.CreateProp("accessoryPokerChips");
                World.ObjectSetMaterial(mRakeGuid, mShaderName, 0, true);
                World.ObjectSetGeometryVisibilityState(mRakeGuid, "ChipStackLow");
                mCurrentStateMachine.SetPropActor("ChipsRake", mRakeGuid);
                Animation.ForceAnimation(mRakeGuid, true);

                Target.mInteractionChips.Add(mRakeGuid, mRakeGuid);

                BeginCommodityUpdates();
                // Unlucky sims lose fun instead of gaining it. Lucky sims get a paused Lucky buff,
                // which Cleanup unpauses.
                if (Actor.TraitManager.HasElement(TraitNames.Unlucky))
                {
                    SetMotiveMultiplier(CommodityKind.Fun, -1.0f);




                    Actor.PlayReaction(ReactionTypes.Sad, Target, ReactionSpeed.ImmediateButInterruptable);
                }
                if (Actor.HasTrait(TraitNames.Lucky))
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Lucky, 0);
                    Actor.PlayReaction(ReactionTypes.Sad, Target, ReactionSpeed.ImmediateButInterruptable);
                }

                // AddElement gives the sim the gambling skill if it lacks it. Its result gates the
                // skill gain below.
                Skill mSkill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);
                Sims3.Gameplay.Utilities.DateAndTime dateTimeStart = SimClock.CurrentTime();
                // Outer loop: one pass is one stretch that ends with a Cleanup or CallOver action,
                // roughly one hand or one wait for more players.
                do
                {


                    Sims3.Gameplay.Utilities.DateAndTime dateTimeTmp = SimClock.CurrentTime();
                    // Inner loop: waits for one posted action, plays it, and repeats until the
                    // hand's Cleanup, a CallOver, or the dealer stopping.
                    do
                    {
                        // One-shot handlers, registered again on each pass. kRemoveCard2 has the
                        // value of kShowCard, so the handler's kShowCard case reveals this
                        // player's cards.
                        AddOneShotScriptEventHandler(kRemoveCard2, this.OnAnimationEvent);
                        AddOneShotScriptEventHandler(kChipCollected, this.OnAnimationEvent);

                        GameObject card1;
                        GameObject card2;
                        // Cards exist only during a hand. Outside one, GetMyCards returns null and
                        // no card actor is set.
                        Target.GetMyCards(Actor, out card1, out card2);
                        if (card1 != null)
                        {
                            SetActor("card1", card1);
                        }
                        if (card2 != null)
                        {
                            SetActor("card2", card2);
                        }

                        // Clearing the action here, after the previous DoAction, is what tells the
                        // dealer's ActionsAreComplete that this player is done.
                        mMyAction = Action.None;

                        Actor.ClearExitReasons();

                        AnimateSimNoYield("LoopPlay");

                        // Returns when PlayPokerCallback adds an exit reason, which it does once
                        // an action is posted or the dealer stops.
                        animating = DoLoop(ExitReason.Default, PlayPokerCallback, mCurrentStateMachine);

                        DoAction();
                    }
                    while (mMyAction != Action.Cleanup && mMyAction != Action.CallOver && Target.IsDealerActive);

                    Sims3.Gameplay.Utilities.DateAndTime dateTimeTmp2 = SimClock.CurrentTime();
                    // Skill for the stretch just played comes from the Minute value of its elapsed
                    // time. A stretch ending in CallOver gives none.
                    float count = (dateTimeTmp2 - dateTimeTmp).Minute;

                    // Give skill even if cancelled.
                    if (mSkill != null && mMyAction != Action.CallOver)
                    {
                        Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, kGamblingGainPerSimMinute * count);
                    }

                    mMyAction = Action.None;
                }
                // The session ends after kMinutesToPlay minutes, on a stress exit, when the
                // player's table funds reach 0, or on cancel. These are checked only between
                // stretches, so a hand in progress is played to its end first.
                while ((SimClock.ElapsedTime(TimeUnit.Minutes, dateTimeStart) < kMinutesToPlay &&
                    !Actor.Motives.StressExitCheck() && mFunds > 0) && !base.Cancelled);

                // Marks the seat for removal; the dealer frees it at the end of the hand or before
                // the next.
                Target.RemovePlayerFromTable(Actor);

                AnimateSimNoYield("LoopPlay");
                AnimateSim("ExitPlayer");

                EndCommodityUpdates(animating);

                //If Stakes==0 then don't give funds back to players.
                if (Target.mTableStakes != 0)
                {

                    // Pays back all table chips. Example: at stakes 500, leaving with 320 shows a
                    // loss of 180, and if the table's lot has a household the player is not part
                    // of, that household gains the 180.
                    Actor.ModifyFunds(mFunds);

                    if (mFunds < Target.mTableStakes)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale ,"LostFunds", Actor, Target.mTableStakes - mFunds), StyledNotification.NotificationStyle.kDebugAlert);
                        if (Target.LotCurrent != null)
                        {

                            if (Target.LotCurrent.Household != null)
                            {
                                if (!Target.LotCurrent.Household.Contains(Actor.SimDescription))
                                {
                                    PlumbBob.SelectedActor.ShowTNSIfSelectable(LocalizeString(PlumbBob.SelectedActor.IsFemale, "FamilyGainedFunds", PlumbBob.SelectedActor, Target.mTableStakes - mFunds), StyledNotification.NotificationStyle.kGameMessagePositive);
                                    Target.LotCurrent.Household.ModifyFamilyFunds(Target.mTableStakes - mFunds);
                                }
                            }
                        }

                        ForceFortuneBuffsOntoPlayer(Actor, BuffNames.HadBadPokerRun);
                    }
                    else if (mFunds == Target.mTableStakes)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale ,"BrokeEven", Actor, mFunds - Target.mTableStakes), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GainedFunds", Actor, mFunds - Target.mTableStakes), StyledNotification.NotificationStyle.kGameMessagePositive);
                        ForceFortuneBuffsOntoPlayer(Actor, BuffNames.HadGoodPokerRun);
                    }
                }
                StandardExit();

                Actor.ClearExitReasons();

                // Chips are removed last, after the exit animation and payout.
                DestroyChips();

                return true;
            }



            /// <summary>
            /// Player event handler. kShowCard reveals this player's cards, and kChipCollected
            /// hides the second bet chip when the animation collects it.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (smc != null)
                {
                    switch (evt.EventId)
                    {
                        case kShowCard:
                            Target.ShowMyCards(Actor);
                            break;
                        case kChipCollected:
                            World.ObjectSetOpacity(mChip2Guid, 0, 0);
                            break;
                    }
                }

            }

            /// <summary>
            /// Destroys this player's four chip props and removes them from the table's registry.
            /// It runs from both Run and Cleanup, and props that no longer resolve are skipped.
            /// </summary>
            private void DestroyChips()
            {
                GameObject chip = GameObject.GetObject(mStacksGuid);
                if (chip != null)
                {
                    chip.SetOpacity(0, 0);
                    chip.UnParent();
                    chip.Destroy();
                    Target.mInteractionChips.Remove(mStacksGuid);
                }

                chip = GameObject.GetObject(mChipGuid);
                if (chip != null)
                {
                    chip.SetOpacity(0, 0);
                    chip.UnParent();
                    chip.Destroy();
                    Target.mInteractionChips.Remove(mChipGuid);
                }

                chip = GameObject.GetObject(mChip2Guid);
                if (chip != null)
                {
                    chip.SetOpacity(0, 0);
                    chip.UnParent();
                    chip.Destroy();
                    Target.mInteractionChips.Remove(mChip2Guid);
                }

                chip = GameObject.GetObject(mRakeGuid);
                if (chip != null)
                {
                    chip.SetOpacity(0, 0);
                    chip.UnParent();
                    chip.Destroy();
                    Target.mInteractionChips.Remove(mRakeGuid);
                }
            }





            /// <summary>
            /// Runs however the interaction ends. Unpauses the Lucky buff paused in Run and
            /// destroys the chip props.
            /// </summary>
            public override void Cleanup()
            {
                if (!Actor.HasBeenDestroyed)
                {
                    Actor.BuffManager.UnpauseBuff(BuffNames.Lucky);
                }

                DestroyChips();

                base.Cleanup();



            }





            /// <summary>
            /// Sums every odds modifier for this player. Example: the aggressive tone with a lucky
            /// coin and a lucky buff gives 5 + 10 + 5 = 20. Counting cards with Logic 6 or lower
            /// gives -5 instead of +5.
            /// </summary>
            public float GetOddsBonus()
            {
                float extraOdds = 0;
                Tone currentTone = base.CurrentTone;
                if (currentTone is PlayCountCardsTone)
                {
                    if (Actor.SkillManager.HasElement(SkillNames.Logic) && Actor.SkillManager.GetElement(SkillNames.Logic).SkillLevel > 6)
                    {
                        extraOdds += kOddsIncreaseForCardCounting;
                    }
                    else
                    {
                        extraOdds -= kOddsIncreaseForCardCounting;
                    }
                }
                else if (currentTone is PlayAggressivelyTone)
                {
                    extraOdds += kOddsIncreaseForAggressive;
                }
                else if (currentTone is PlayConservativelyTone)
                {
                    extraOdds += kOddsIncreaseForConservative;
                }

                if (Target.SimHasLuckyCoin(Actor))
                {
                    extraOdds += kOddsChangeForLuckyCoin;
                }
                if (Actor.BuffManager.HasLuckyBuff())
                {
                    extraOdds += kOddsChangeForLuckySims;
                }
                if (Actor.BuffManager.HasUnluckyBuff())
                {
                    extraOdds -= kOddsChangeForLuckySims;
                }
                if ((Target.mCurrentHack == HackType.Bad) &&
                    (Target.mCurrentHackedSim == Actor.SimDescription))
                {
                    extraOdds -= kOddsChangeForHackedTable;
                }
                else if ((Target.mCurrentHack == HackType.Good) &&
                            (Target.mCurrentHackedSim == Actor.SimDescription))
                {
                    extraOdds += kOddsChangeForHackedTable;
                }

                return extraOdds;
            }

            /// <summary>
            /// Bet per PlaceBet: a tenth of the stakes, scaled by tone and capped at the player's
            /// funds. At 500 stakes that is 50, 75 aggressive or 40 conservative; with 30 chips
            /// left it is 30; zero stakes always bet 0. Without this Definition, the whole stack is
            /// wagered.
            /// </summary>
            private int GetWageredFunds()
            {
                Definition definition = InteractionDefinition as Definition;
                if (definition == null)
                {
                    return mFunds;
                }
                int wager = Target.mTableStakes /10;
                Tone currentTone = base.CurrentTone;
                if (currentTone is PlayConservativelyTone)
                {
                    wager = (int)(wager * kBetMin);
                }
                else if (currentTone is PlayAggressivelyTone)
                {
                    wager = (int)(wager * kBetMax);
                }

                // Don't bet more than player has.
                if (wager > mFunds)
                {
                    wager = mFunds;
                }
                return wager;
            }

            /// <summary>
            /// Switches the stack prop's look by funds relative to the stakes. At stakes 100, 160
            /// chips show the high stack (above 150), 60 the medium stack (above 50), and 50 the
            /// low stack.
            /// </summary>
            private void UpdateChips()
            {
                UpdateCaption = true;
                Definition definition = InteractionDefinition as Definition;
                if (definition == null)
                {
                    return;
                }

                if (mFunds > Target.mTableStakes * (1.5))
                {

                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackHigh");
                }

                else if (mFunds > Target.mTableStakes * (.5))
                {

                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackMed");
                }

                else
                {

                    World.ObjectSetGeometryVisibilityState(mStacksGuid, "ChipStackLow");
                }
            }

            /// <summary>
            /// Redraws the stack, then calls a Loss method by reflection with the wager, only when
            /// the skill's runtime type has a public member with that name.
            /// </summary>
            private void ReportLoss(int wager)
            {
                UpdateChips();
                Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
                if (skill != null)
                {
                    MemberInfo[] mis = skill.GetType().GetMember("Loss");
                    if (0 < mis.Length)
                    {
                        object[] parameters = { wager };
                        skill.GetType().InvokeMember("Loss", BindingFlags.InvokeMethod, null, skill, parameters);
                    }
                }

            }

            /// <summary>
            /// Same reflection pattern with Win, then adds the party bonus for parties on the lot
            /// the winner is on.
            /// </summary>
            private void ReportWin(int wager)
            {
                UpdateChips();
                Skill skill = Actor.SkillManager.GetElement((SkillNames)kGamblingSkillStoreGUID);
                if (skill != null)
                {
                    MemberInfo[] mis = skill.GetType().GetMember("Win");
                    if (0 < mis.Length)
                    {
                        object[] parameters = { wager };
                        skill.GetType().InvokeMember("Win", BindingFlags.InvokeMethod, null, skill, parameters);
                    }

                }

                List<Party> partiesICurrentlyThrowing = Party.GetPartiesSimIsInvolvedWith(Actor);

                Lot currentPlayerLot = this.Actor.LotCurrent;

                foreach (Party party in partiesICurrentlyThrowing)
                {
                    if (currentPlayerLot == party.Lot)
                    {
                        party.AddBonusPointsToPartyScore(kMoodPartyScoreModifier);
                    }
                }
            }

            /// <summary>
            /// Ends the current DoLoop as soon as an action is posted or the dealer stops, so Run
            /// can play the action. It also raises social while another sim shares the table, and
            /// sets CountCards from the current tone on each callback.
            /// </summary>
            private void PlayPokerCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (mMyAction != Action.None || !Target.IsDealerActive)
                {
                    Actor.AddExitReason(ExitReason.Default);
                }

                // Optionally check if we should keep player active.
                if (Target.ActorsUsingMe.Count > 1)
                {
                    if (Actor.Motives.HasMotive(CommodityKind.Social))
                    {
                        float score = (kSocialGain / 60) * ld.mDeltaTime;
                        Actor.Motives.ChangeValue(CommodityKind.Social, score);
                    }
                }

                if (base.CurrentTone is PlayCountCardsTone)
                {
                    base.SetParameter("CountCards", true);
                }
                else
                {
                    base.SetParameter("CountCards", false);
                }
            }



            /// <summary>
            /// Plays the posted action and settles money. PlaceBet moves the wager from mFunds into
            /// the pot; Won takes the whole pot. Fold and Lost report the round's wagers as lost;
            /// Deal sets the poker face. CallOver invites sims nearby.
            /// </summary>
            private void DoAction()
            {
                switch (mMyAction)
                {
                    case Action.PlaceBet:
                        if (mBetHeight == BetHeight.None)
                        {
                            World.ObjectSetGeometryVisibilityState(mChipGuid, "bet1");
                            mCurrentStateMachine.SetPropActor("Bet", mChipGuid);
                        }
                        MyAnimateSim("Bet");

                        if (Target.mTableStakes > 0)
                        {

                            // Bet height: the first bet shows bet1 and makes the chip visible, the
                            // second shows bet2, and the third and later show bet3.
                            switch (mBetHeight)
                            {
                                case BetHeight.High:
                                    {

                                    }
                                    break;
                                case BetHeight.None:
                                    {


                                        GameObject chip = GameObject.GetObject(mChip2Guid);
                                        if (chip != null)
                                        {
                                            chip.SetGeometryState("bet1");
                                            chip.SetOpacity(1.0f, 0.0f);
                                        }

                                        mBetHeight = BetHeight.Low;
                                        break;
                                    }
                                case BetHeight.Low:
                                    {

                                        GameObject chip = GameObject.GetObject(mChip2Guid);
                                        if (chip != null)
                                        {
                                            chip.SetGeometryState("bet2");
                                        }
                                        mBetHeight = BetHeight.Med;
                                        break;
                                    }
                                case BetHeight.Med:
                                    {

                                        GameObject chip = GameObject.GetObject(mChip2Guid);
                                        if (chip != null)
                                        {
                                            chip.SetGeometryState("bet3");
                                        }
                                        mBetHeight = BetHeight.High;
                                    }
                                    break;
                            }
                        }
                        int wager = GetWageredFunds();
                        Target.mTableFunds += wager;
                        mFunds -= wager;
                        mFundsWageredThisRound += wager;
                        break;

                    case Action.Deal:
                        {
                            MyAnimateSim("Deal");
                            AnimateSim("LoopPlay");

                            // Skill level to face: 0 or 1 poor, 2 or 3 novice, 6 to 8 skilled, 9
                            // or 10 expert, anything else normal. A sim without the skill uses 5,
                            // which gives normal.
                            int skillLevelPokerFace = 5; // Default
                            if (Actor.SkillManager.HasElement((SkillNames)kGamblingSkillStoreGUID))
                            {
                                skillLevelPokerFace = Actor.SkillManager.GetSkillLevel((SkillNames)kGamblingSkillStoreGUID);
                            }
                            string sSkill;
                            switch (skillLevelPokerFace)
                            {
                                case 0:
                                case 1:
                                    sSkill = kSlotStates[3]; //Poor
                                    break;
                                case 2:
                                case 3:
                                    sSkill = kSlotStates[2]; //Novice
                                    break;
                                default:
                                    sSkill = kSlotStates[1]; //Normal
                                    break;
                                case 6:
                                case 7:
                                case 8:
                                    sSkill = kSlotStates[4]; //Skilled
                                    break;
                                case 9:
                                case 10:
                                    sSkill = kSlotStates[0]; //Expert
                                    break;
                            }

                            SetParameter("PokerSkill", sSkill);
                            AnimateSim("PokerFace");
                            break;
                        }

                    // A fold reports every wager since the last settlement as lost and clears the
                    // counter, so a later Lost in the same hand reports 0.
                    case Action.Fold:
                        MyAnimateSim("Fold");
                        ReportLoss(mFundsWageredThisRound);
                        mFundsWageredThisRound = 0;
                        break;

                    case Action.FlipCards:
                        MyAnimateSim("FlipCards");
                        Target.FlipCards( Actor );
                        break;

                    case Action.Lost:
                        MyAnimateSim("Lost");
                        ReportLoss(mFundsWageredThisRound);
                        mFundsWageredThisRound = 0;
                        break;

                    // The winner takes the whole pot, including other players' bets and free
                    // money, and reports that amount as the win.
                    case Action.Won:
                        MyAnimateSim("Won");
                        AnimateSim("LoopPlay");
                        AnimateSim("RakeChips");
                        int wonMoney = Target.mTableFunds;
                        mFunds += wonMoney;
                        ReportWin(wonMoney);
                        mFundsWageredThisRound = 0;
                        Target.mTableFunds -= wonMoney;
                        break;
                    case Action.Cleanup:
                        mBetHeight = BetHeight.None;
                        MyAnimateSim("Empty");
                        break;
                    // While autonomy is above Low, each sim on the table's lot has a
                    // kChanceJoiningShoutingPlayer percent chance of getting an autonomous
                    // PlayPoker queued. That happens only if its autonomy is on and it is greeted
                    // on the lot or in the table's room.
                    case Action.CallOver:
                        MyAnimateSim("CallOver");
                        if (Target.LotCurrent != null)
                        {
                            if (AutonomyRestrictions.GetLevel() > AutonomyRestrictions.Level.Low)
                            {
                                foreach (Sim sim in Target.LotCurrent.GetSims())
                                {
                                    if (RandomUtil.RandomChance(kChanceJoiningShoutingPlayer))
                                    {
                                        if (sim.Autonomy.AutonomyDisabled == false)
                                        {
                                            if (sim.IsGreetedOnLot(Target.LotCurrent) || sim.RoomId == Target.RoomId)
                                            {
                                                InteractionInstance playPoker = Singleton.CreateInstance(Target, sim, new InteractionPriority(InteractionPriorityLevel.Zero), true, true);
                                                sim.InteractionQueue.AddAfterCheckingForDuplicates(playPoker);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        MyAnimateSim("Empty");
                        break;
                }
            }

            /// <summary>
            /// Replaces any poker-run buff with buff. The opposite buff is removed first. A
            /// Daredevil ignores a bad run and a Loser ignores a good run, which still returns
            /// true. It returns false when the sim or its buff manager is missing, or the buff is
            /// not in BuffDictionary.
            /// </summary>
            private bool ForceFortuneBuffsOntoPlayer(Sim SimToBuff, BuffNames buff)
            {
                if (SimToBuff == null || SimToBuff.BuffManager == null)
                    return false;

                SimToBuff.BuffManager.ForceRemoveBuff(buff);

                // remove the opposite buff
                if (buff == BuffNames.HadGoodPokerRun)
                    SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.HadBadPokerRun);
                else if (buff == BuffNames.HadBadPokerRun)
                    SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.HadGoodPokerRun);

                // some traits override these buffs
                if ((buff == BuffNames.HadBadPokerRun && SimToBuff.HasTrait(TraitNames.Daredevil)) ||
                    (buff == BuffNames.HadGoodPokerRun && SimToBuff.HasTrait(TraitNames.Loser)))
                    return true;

                // The buff is applied by cloning it from BuffDictionary with a full timeout into
                // TravelBuffs and loading those, rather than by adding it directly.
                if (SimToBuff.SimDescription.TravelBuffs == null)
                {
                    SimToBuff.SimDescription.TravelBuffs = new List<BuffInstance>(1);
                }
                if (SimToBuff.SimDescription.TravelBuffs != null)
                {
                    BuffInstance bi;
                    ulong ubuff = (ulong)buff;
                    BuffManager.BuffDictionary.TryGetValue(ubuff, out bi);
                    if (bi != null)
                    {
                        BuffInstance tbi = bi.Clone();
                        tbi.mTimeoutCount = tbi.mBuff.TimeoutSimMinutes;
                        SimToBuff.SimDescription.TravelBuffs.Add(tbi);
                        SimToBuff.BuffManager.LoadBuffsFromTravel(SimToBuff.SimDescription);
                        return true;
                    }
                }
                return false;
            }





        }

        /// <summary>
        /// Solo practice with three local cards and no money. It raises gambling skill, except at
        /// levels 3, 6 and 9.
        /// </summary>
        private sealed class PracticePokerFace : Interaction<Sim, PokerTable>
        {
            private sealed class Definition : InteractionDefinition<Sim, PokerTable, PracticePokerFace>
            {
                /// <summary>
                /// Same seat and unlucky checks as PlayPoker, with no stakes, funds or age rules.
                /// </summary>
                protected override bool Test(Sim actor, PokerTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (isAutonomous)
                    {
                        if (actor.HasTrait(TraitNames.Unlucky))
                        {
                            return false;
                        }
                    }
                    ChairDining chair = actor.Posture != null ? actor.Posture.Container as ChairDining : null;
                    Slot freeSlot = target.PickChairSlot(isAutonomous, ref chair);
                    if (freeSlot == 0)
                    {
                        // All chairs are taken.
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(PokerTable.LocalizeString(actor.IsFemale, "NoChairsTooltip", actor));
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PokerTable target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PracticePokerFace");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private IGameObject mCard1 = null;
            private IGameObject mCard2 = null;
            private IGameObject mCard3 = null;

            /// <summary>
            /// Seats the sim as PlayPoker does but tries only once, then loops shuffle, deal, poker
            /// face and swipe until time, stress or cancel. animating is false only when sitting
            /// failed, and that path returns early.
            /// </summary>
            protected override bool Run()
            {
                bool animating = true;

                ChairDining chair = Actor.Posture != null ? Actor.Posture.Container as ChairDining : null;
                Slot charSlot;
                if (chair != null && chair.Parent == Target)
                {
                    charSlot = Target.GetChairSlot(chair);
                }
                else
                {
                    charSlot = Target.PickChairSlot(!Autonomous, ref chair);
                    if (charSlot == 0 || chair == null)
                    {
                        return false;
                    }

                    InteractionInstance sit = Sit.Singleton.CreateInstance(chair, Actor, base.Actor.InheritedPriority(), Autonomous,
                               CancellableByPlayer);
                    animating = sit.RunInteraction();
                    if (!animating)
                    {
                        return false;
                    }
                }

                if (chair.ChairState == ChairDining.State.Standing)
                {
                    ChildUtils.SetPosturePrecondition(this, CommodityKind.Sit,
                                                              new CommodityKind[]
                        {
                            CommodityKind.MediumSitAngle,
                            CommodityKind.HighSitAngle
                        });

                    InteractionInstance sitTransition = chair.GetSitAngleTransition(this);
                    if (sitTransition != null)
                    {
                        if (!sitTransition.RunInteraction())
                        {
                            return false;
                        }
                    }
                }

                StandardEntry();

                BeginCommodityUpdates();
                if (Actor.TraitManager.HasElement(TraitNames.Unlucky))
                {
                    SetMotiveMultiplier(CommodityKind.Fun, -1.0f);



                    Actor.PlayReaction(ReactionTypes.Sad, Target, ReactionSpeed.ImmediateButInterruptable);
                }
                if (Actor.HasTrait(TraitNames.Lucky))
                {
                    Actor.BuffManager.AddElementPaused(BuffNames.Lucky, 0);
                    Actor.PlayReaction(ReactionTypes.Sad, Target, ReactionSpeed.ImmediateButInterruptable);
                }

                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "PokerTable_store");
                mCurrentStateMachine.SetActor("x", Actor);
                mCurrentStateMachine.SetActor("chair1", chair);
                mCurrentStateMachine.EnterState("x", "EnterPlayer");

                // Three practice cards created out of world and handed to the animation as Card,
                // Card1 and Card2. Cleanup destroys them.
                mCard1 = GlobalFunctions.CreateObjectOutOfWorld("accessoryPokerCard");
                if (mCard1 != null)
                {
                    Animation.ForceAnimation(mCard1.ObjectId, true);
                    SetActor("Card", mCard1);
                }
                mCard2 = GlobalFunctions.CreateObjectOutOfWorld("accessoryPokerCard");
                if (mCard2 != null)
                {
                    Animation.ForceAnimation(mCard2.ObjectId, true);
                    SetActor("Card1", mCard2);
                }
                mCard3 = GlobalFunctions.CreateObjectOutOfWorld("accessoryPokerCard");
                if (mCard3 != null)
                {
                    Animation.ForceAnimation(mCard3.ObjectId, true);
                    SetActor("Card2", mCard3);
                }

                Skill mSkill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);
                Sims3.Gameplay.Utilities.DateAndTime dateTimeStart = SimClock.CurrentTime();
                bool bBlockedOut = false;
                do
                {
                    Sims3.Gameplay.Utilities.DateAndTime dateTimeTmp = SimClock.CurrentTime();

                    // No outcome for this interaction, will begin with a step to shuffle then another step with an outcome.
                    AnimateSim("LoopPlay");

                    AnimateSim("ShuffleSelf");

                    AnimateSim("DealSelf");

                    // The same level-to-face mapping as PlayPoker.DoAction, with the same default
                    // of 5 for a sim without the skill.
                    int skillLevelPokerFace = 5; //Default
                    if (Actor.SkillManager.HasElement((SkillNames)kGamblingSkillStoreGUID))
                    {
                        skillLevelPokerFace = Actor.SkillManager.GetSkillLevel((SkillNames)kGamblingSkillStoreGUID);
                    }
                    string sSkill;
                    switch (skillLevelPokerFace)
                    {
                        case 0:
                        case 1:
                            sSkill = kSlotStates[3]; //Poor
                            break;
                        case 2:
                        case 3:
                            sSkill = kSlotStates[2]; //Novice
                            break;
                        default:
                            sSkill = kSlotStates[1]; //Normal
                            break;
                        case 6:
                        case 7:
                        case 8:
                            sSkill = kSlotStates[4]; //Skilled
                            break;
                        case 9:
                        case 10:
                            sSkill = kSlotStates[0]; //Expert
                            break;
                    }

                    SetParameter("PokerSkill", sSkill);
                    AnimateSim("PokerFace");
                    PlayThoughtBalloon();
                    AnimateSim("SwipeSelf");

                    Sims3.Gameplay.Utilities.DateAndTime dateTimeTmp2 = SimClock.CurrentTime();
                    float count = (dateTimeTmp2 - dateTimeTmp).Minute;

                    //Remove Skill advantage, not cheating!
                    if (mSkill != null)
                    {
                        // At levels 3, 6 and 9 no skill is gained. The first such pass shows a
                        // notification and cancels an autonomous run, and bBlockedOut stops the
                        // notification repeating until a pass at another level resets it.
                        switch (skillLevelPokerFace)
                        {
                            case 3:
                            case 6:
                            case 9:
                                if (!bBlockedOut)
                                {
                                    Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "CannotGainSkillFromPokerFace", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                                    bBlockedOut = true;
                                    if (Autonomous)
                                    {
                                        Cancelled = true;
                                    }
                                }
                                break;
                            default:
                                bBlockedOut = false;
                                Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, kGamblingGainPerSimMinute * count);
                                break;
                        }
                    }


                }
                // Practice has no funds condition, so only time, stress or cancellation end it.
                while ((SimClock.ElapsedTime(TimeUnit.Minutes, dateTimeStart) < kMinutesToPlay &&
                    !Actor.Motives.StressExitCheck()) && !base.Cancelled);

                AnimateSimNoYield("LoopPlay");
                AnimateSim("ExitPlayer");

                EndCommodityUpdates(animating);

                StandardExit();

                return animating;
            }

            /// <summary>
            /// A coin flip picks either a thumbnail of the actor, the table or the first practice
            /// card, or one of three named icons, shown at low priority with a short cooldown.
            /// </summary>
            private void PlayThoughtBalloon()
            {

                ThoughtBalloonManager.BalloonData bd;
                if (RandomUtil.CoinFlip())
                {
                    ThumbnailKey[] thumbnailKeys = new ThumbnailKey[3];
                    thumbnailKeys[0] = Actor.GetThumbnailKey();
                    thumbnailKeys[1] = Target.GetThumbnailKey();
                    if (mCard1 != null)
                    {
                        thumbnailKeys[2] = mCard1.GetThumbnailKey();
                    }
                    bd = new ThoughtBalloonManager.BalloonData(RandomUtil.GetRandomObjectFromList(thumbnailKeys));
                }
                else
                {
                    string thoughtIcon = RandomUtil.GetRandomStringFromList("w_charisma", "hud_interactions_contemplate", "w_simoleon");
                    bd = new ThoughtBalloonManager.BalloonData(thoughtIcon);
                }
                bd.mPriority = ThoughtBalloonPriority.Low;
                bd.mCoolDown = ThoughtBalloonCooldown.ShortTime;
                Actor.ThoughtBalloonManager.ShowBalloon(bd);
            }

            /// <summary>
            /// Destroys whichever practice cards exist and clears the fields, so a second call does
            /// nothing.
            /// </summary>
            public override void Cleanup()
            {
                if (mCard1 != null)
                {
                    mCard1.SetOpacity(0, 0); //Clean up EffectLeaks
                    mCard1.RemoveFromWorld();
                    mCard1.UnParent();
                    mCard1.Destroy();
                    mCard1 = null;
                }

                if (mCard2 != null)
                {
                    mCard2.SetOpacity(0, 0); //Clean up EffectLeaks
                    mCard2.UnParent();
                    mCard2.RemoveFromWorld();
                    mCard2.Destroy();
                    mCard2 = null;
                }

                if (mCard3 != null)
                {
                    mCard3.SetOpacity(0, 0); //Clean up EffectLeaks
                    mCard3.UnParent();
                    mCard3.RemoveFromWorld();
                    mCard3.Destroy();
                    mCard3 = null;
                }

                base.Cleanup();



            }
        }

        /// <summary>
        /// User-directed hack of the table. The hacker may be shocked; otherwise the table gets a
        /// good or bad hack tied to that sim.
        /// </summary>
        private sealed class HackTable : Interaction<Sim, PokerTable>, IOutfitChangeInteraction, IInteractionInstance
        {
            private sealed class Definition : InteractionDefinition<Sim, PokerTable, HackTable>
            {


                /// <summary>
                /// Never autonomous. A sim is capable with the ComputerWhiz or Maven trait,
                /// Painting 6 or higher, or Logic 8 or higher. Capable sims see the option greyed
                /// when the table is already hacked or in use; others do not see it at all.
                /// </summary>
                protected override bool Test(Sim a, PokerTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (isAutonomous)
                    {
                        return false;
                    }

                    bool capable = false;

                    if (a.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.ComputerWhiz, TraitNames.Maven }))
                    {
                        capable = true;
                    }

                    if (a.SkillManager.HasElement(SkillNames.Painting) && a.SkillManager.GetElement(SkillNames.Painting).SkillLevel >= 6)
                    {
                        capable = true;
                    }



                    if (a.SkillManager.HasElement(SkillNames.Logic) && a.SkillManager.GetElement(SkillNames.Logic).SkillLevel >= 8)
                    {
                        capable = true;
                    }
                    if (capable && target.IsTableHacked())
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback( LocalizeString(a.IsFemale, "AlreadyHacked", a));
                        return false;
                    }
                    if (capable && target.ActorsUsingMe.Count > 0)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "InUse", a));
                        return false;
                    }

                    return capable;

                }

                protected override string GetInteractionName(Sim actor, PokerTable target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "HackTable", actor);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Setting a different helper disposes of the previous one; setting the same one does
            /// nothing.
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

            private Sim.SwitchOutfitHelper mSwitchOutfitHelper = null;

            /// <summary>
            /// Routes to the hack slot, plays the hack with the panel off, then restores it. It
            /// returns false when the sim was shocked and true otherwise.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, (Slot)824351308))
                {
                    return false;
                }
                StandardEntry();
                base.EnterStateMachine("PokerTable_store", "EnterPlayer", "x");

                BeginCommodityUpdates();

                Target.SetGeometryState("panelOff");
                AnimateSim("Hack");

                Target.SetGeometryState("panelOn");
                bool animating = true;
                // Shock outcomes: a robot gets the open circuit buff; a sim with the Unlucky buff
                // or the Loser trait dies; any other sim is singed. Every shocked sim is reported
                // to the fire manager.
                if (!Actor.SimDescription.IsVisuallyPregnant && RandomUtil.RandomChance(kChanceOfShock))
                {
                    animating = false;
                    if (Actor.SimDescription.IsRobot)
                    {
                        AnimateSim("Electrocuted");
                        Actor.BuffManager.AddElement(BuffNames.Open_Curcuit, Origin.FromOpenCircuit);
                    }
                    else if (Actor.BuffManager.HasElement(BuffNames.Unlucky) || Actor.TraitManager.HasElement(TraitNames.Loser))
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
                    // Without a shock, the hack is good kChanceOfGoodHack percent of the time.
                    // DoHackTable ignores it when the table is already hacked.
                    bool good = RandomUtil.RandomChance(kChanceOfGoodHack);
                    if (good)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GoodHack", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "BadHack", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                    Target.DoHackTable(good, Actor.SimDescription);
                }

                EndCommodityUpdates(animating);
                AnimateSim("ExitPlayer");

                StandardExit();

                return animating;
            }


        }

        /// <summary>
        /// A bystander watches an active game from nearby, then cheers or harasses, gains skill,
        /// and distracts the players through their skills.
        /// </summary>
        private sealed class WatchTable : Interaction<Sim, PokerTable>
        {
            private sealed class Definition : InteractionDefinition<Sim, PokerTable, WatchTable>
            {
                /// <summary>
                /// Needs a running dealer, a sim not already using the table, and at least two
                /// other users.
                /// </summary>
                protected override bool Test(Sim a, PokerTable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

                    if (target.IsDealerActive == false)
                    {
                        return false;
                    }

                    if (target.ActorsUsingMe.Contains(a))
                    {
                        return false;
                    }


                    if (target.ActorsUsingMe.Count < 2) // Don't watch if no one else here.
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, PokerTable target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "WatchTable", actor);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Routes within kWatchRadius, loops until the dealer stops or the watch time passes,
            /// then reacts, gains skill and distracts the players.
            /// </summary>
            protected override bool Run()
            {
                if (!base.Actor.RouteToObjectRadius(Target, kWatchRadius))
                {
                    base.Actor.PlayRouteFailure();
                    return false;
                }
                BeginCommodityUpdates();
                base.EnterStateMachine("PokerTable_store", "EnterPlayer", "x");
                Actor.ClearExitReasons();
                Skill distractionSkill = Actor.SkillManager.AddElement((SkillNames)kGamblingSkillStoreGUID);
                bool animating = DoLoop(ExitReason.Default, WatchLoopDelegate, mCurrentStateMachine);

                // Harasses when the loop ended without animating, or when the watcher has any of
                // the listed traits; otherwise cheers.
                if (!animating || Actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.MeanSpirited,
                    TraitNames.Grumpy, TraitNames.HotHeaded, TraitNames.Maven,
                    TraitNames.Unlucky, TraitNames.Kleptomaniac, TraitNames.Inappropriate,
                    TraitNames.Snob, TraitNames.Evil, TraitNames.Mischievous,
                    TraitNames.NoSenseOfHumor}))
                {
                    AnimateSim("Harrass");
                }

                else
                {
                    AnimateSim("Cheer");
                }




                if (distractionSkill != null)
                {
                    // Flat grant of 2.5 × kGamblingGainPerSimMinute, which is 75 points at the
                    // default 30, however long the sim watched.
                    Actor.SkillManager.AddSkillPoints((SkillNames)kGamblingSkillStoreGUID, 2.5f * kGamblingGainPerSimMinute);
                }
                ReportDistractionToSkillViaReflection();

                EndCommodityUpdates(animating);
                AnimateSim("ExitPlayer");

                return animating;
            }


            /// <summary>
            /// Ends the loop once the dealer stops or the watch time passes, and plays a random
            /// table reaction on every callback.
            /// </summary>
            private void WatchLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (!Target.IsDealerActive || loopData.mLifeTime > kWatchTimeBeforeRecting)
                {
                    Actor.AddExitReason(ExitReason.TimeoutExceeded);
                }

                ReactionTypes type = RandomUtil.GetRandomObjectFromList(new ReactionTypes[] {ReactionTypes.PlayPokerTableDisappoint,
                    ReactionTypes.PlayPokerTableGasp, ReactionTypes.PlayPokerTableCheer, ReactionTypes.PlayPokerTableHappySurprise, ReactionTypes.SimShowsEmotion_Bored});
                Actor.PlayReaction(type, Target, ReactionSpeed.Immediate);
            }

            /// <summary>
            /// Calls Distraction by reflection on each table user's gambling skill, when that
            /// skill's runtime type has a member by that name. Kleptomaniac or Mischievous users
            /// get it called a second time.
            /// </summary>
            private void ReportDistractionToSkillViaReflection()
            {
                foreach (Sim sim in Target.ActorsUsingMe)
                {
                    Skill distractionSkill = sim.SkillManager.GetElement((SkillNames)PokerTable.kGamblingSkillStoreGUID);
                    if (distractionSkill != null)
                    {
                        MemberInfo[] distractionInfo = distractionSkill.GetType().GetMember("Distraction");
                        if (0 < distractionInfo.Length)
                        {
                            distractionSkill.GetType().InvokeMember("Distraction", BindingFlags.InvokeMethod, null, distractionSkill, null);
                        }
                    }

                    if (sim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Kleptomaniac, TraitNames.Mischievous }))
                    {
                        if (distractionSkill != null)
                        {
                            MemberInfo[] distractionInfo = distractionSkill.GetType().GetMember("Distraction");
                            if (0 < distractionInfo.Length)
                            {
                                distractionSkill.GetType().InvokeMember("Distraction", BindingFlags.InvokeMethod, null, distractionSkill, null);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Plain game object for poker props; its startup does nothing.
        /// </summary>
        [RuntimeExport]
        public class PokerProp : GameObject
        {
            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
            }
        }

        /// <summary>
        /// Marker tone. PlayPoker, GetOddsBonus and GetWageredFunds detect it by type, and its text
        /// is localized with gender false.
        /// </summary>
        public class PlayAggressivelyTone : Tone
        {
            public override string Name()
            {
                return LocalizeString(false, "PlayAggressivelyToneName");
            }

            public override string Description()
            {
                return LocalizeString(false, "PlayAggressivelyToneDescription");
            }
        }

        /// <summary>
        /// Conservative tone: lower bets through kBetMin and a -5 odds change.
        /// </summary>
        public class PlayConservativelyTone : Tone
        {
            public override string Name()
            {
                return LocalizeString(false, "PlayConservativelyToneName");
            }

            public override string Description()
            {
                return LocalizeString(false, "PlayConservativelyToneDescription");
            }
        }

        /// <summary>
        /// Card-counting tone: sets the CountCards parameter, and adds or removes odds depending on
        /// the sim's Logic level.
        /// </summary>
        public class PlayCountCardsTone : Tone
        {
            public override string Name()
            {
                return LocalizeString(false, "PlayCountCardsToneName");
            }

            public override string Description()
            {
                return LocalizeString(false, "PlayCountCardsToneDescription");
            }
        }
    }
}
