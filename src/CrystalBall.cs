/*
 * Runs a crystal-ball desk that sims sit at to read their own fortune, tell another sim a real or
 * a fake fortune, or enchant the ball with a spell. A reading checks the attached chairs and picks
 * a listener through GetSimsToBeTold. DecideFortuneResults then rolls good or bad from tuning,
 * traits and a shared, persisted per-sim cooldown table, and DoFortuneBuffs turns that roll into
 * an effect chosen by GetTunedFortuneType. Effects are immediate buffs, mailbox gifts, or
 * persisted alarms that run small functor classes hours later, each finding its sim again by
 * description ID. Telling another sim queues a linked HearMyFortune on the listener, synchronizes
 * both sims and passes the outcome through that interaction's public fields. The music loop and
 * the enchantment effect are per-object state, released by Cleanup, an alarm or Dispose.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Control;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Objects.Tables;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.EventSystem;
namespace Sims3.Store.Objects
{
    /// <summary>
    /// Built on Desk so its chairs hang off containment slots, which the chair-counting helpers
    /// walk. ISetObject links it to fortune-teller cards that share its set ID, and
    /// DoSetCompleteBonus uses that link.
    /// </summary>
    [RuntimeExport]
    public class CrystalBall : Desk, ISetObject
    {
        /// <summary>
        /// A Real reading adds the sim to the cooldown table and applies the rolled effect. A Fake
        /// reading does neither, so only the notification, the sound and the relationship change
        /// with the listener remain.
        /// </summary>
        public enum BogusFlag
        {
            Real,
            Fake
        }

        /// <summary>
        /// Returned through ISetObject.ID and SetObjectID. DoSetCompleteBonus matches the set value
        /// against each cards object's SetObjectID.
        /// </summary>
        private const uint kObjectIdentifier = 2;
        private const uint kSetIdentifier = 4;

		#region Localization
		/// <summary>
		/// Substring(6) drops the leading "Sims3." and Replace turns the dots into slashes, so the
		/// prefix is "Store/Objects/CrystalBall".
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/CrystalBall";

		/// <summary>
		/// Joins the prefix and a key with a colon, so "Enchant" is looked up as
		/// "Store/Objects/CrystalBall:Enchant". The gender flag and the format parameters are
		/// passed through unchanged.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}
		#endregion

		#region Strings
		/// <summary>
		/// GetFortuneTNSMessage indexes this array by the integer value of PossibleFortunes. The 14
		/// entries must stay in the same order as that enum's 14 members, or the wrong message is
		/// shown for an outcome.
		/// </summary>
		private static string[] kLocKeys = {
			"GoodFortune",
			"GiftInMail",
			"BadFortune",
			"GiftMoney",
			"GiftDeathFlower",
			"GiftLifeFruit",
			"RelationshipPersonalSuffers",
			"RelationshipFamilySuffers",
			"SchoolPerformanceSuffers",
			"GetNewFriend",
			"MoneyWillDrain",
			"BigOpportunities",
			"CareerEvent",
			"FriendWillVisit",
		};
		/// <summary>
		/// Key names that LocalizeString resolves under the CrystalBall prefix. The functors pass
		/// some other keys inline, such as "FamilyLTRHit" and "MoneyIsDraining".
		/// </summary>
		private static string kGiftString = "GiftMessage";
		private static string kNoTargetSim = "NoAvailableTarget";
		private static string kAccusedOfLying = "AccusedOfBS";
		private static string kNotUsable = "NotUseable";
		private static string kNeedChairAttached = "NotEnoughChairs";
		private static string kNeedTwoChairsAttached = "NeedTwoChairs";
		private static string kNotEnoughOpenChairs = "NotUseableTableFull";
		#endregion

		#region Sounds
		/// <summary>
		/// Stings passed to ShowTNSAndPlayStingIfSelectable by DoFortuneBuffs. The good sting plays
		/// when the roll was good, even if the effect later fell back to a plain blessing.
		/// </summary>
		private const string kSoundGoodFortune = "crysball_fortune_good";
		private const string kSoundBadFortune = "crysball_fortune_bad";
		/// <summary>
		/// Looped by StartTellFortuneFX for as long as a reading lasts.
		/// </summary>
		protected const string kSoundFortuneMusic = "crysball_music";
		/// <summary>
		/// Non-null only while the reading music is playing. StartTellFortuneFX uses the null check
		/// so it never starts a second loop, and StopTellFortuneFX and each teller's Cleanup
		/// dispose the handle and reset it to null.
		/// </summary>
		private ObjectSound mFortuneMusicHandle = null;
		#endregion

		#region Buffs
		/// <summary>
		/// The actor must carry this buff for SpellEnchant's Test to offer the interaction.
		/// </summary>
		private const ulong kMakingMagicBuffID = 11132721365296055977UL;
		#endregion

		#region Routing
		/// <summary>
		/// Inner and outer distance passed to PlanToPointRadialRange, so SpellEnchant routes the
		/// caster to a point between these two distances from the ball's floor position.
		/// </summary>
		private const float kRoutingMinrange = 1f;
		private const float kRoutingMaxrange = 1.5f;
		#endregion

		#region Surface Addons
		/// <summary>
		/// Static, so every crystal ball shares one surface add-on. Surface pairs it with the
		/// current instance on each read.
		/// </summary>
		protected static SurfaceAddOn mDeskSurfaceAddon = new SurfaceAddOn();
		/// <summary>
		/// Builds a new SurfacePair on every get. The pair holds the shared add-on and this
		/// particular ball.
		/// </summary>
		public override SurfacePair Surface
		{
			get
			{
				return new SurfacePair(mDeskSurfaceAddon, this);
			}
		}
		#endregion

		#region Cooldown Timer
		/// <summary>
		/// Entries of SimDescriptionId and the time of a Real reading, persisted across saves. The
		/// same sim may appear more than once. Entries older than kCooldownDuration are only pruned
		/// when DecideFortuneResults next runs.
		/// </summary>
		[PersistableStatic]
        private static List<KeyValuePair<ulong, DateAndTime>> CooldownTable = new List<KeyValuePair<ulong, DateAndTime>>();
		#endregion

		#region Enchanted vfx
        /// <summary>
        /// Non-null while the ball shows its enchantment. SpellEnchant's Test checks it to block a
        /// second cast while one is active.
        /// </summary>
        private VisualEffect mEnchantedEffect = null;
        /// <summary>
        /// Holds the timer that ends the enchantment. kInvalidHandle means no timer is pending, and
        /// StartEnchantmentVFX only schedules one when it sees that value.
        /// </summary>
        private AlarmHandle mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
        #endregion

        #region Career Progression
        /// <summary>
        /// Start time in sim hours for career credit. It is a single field per ball, so a
        /// StartCareerUpdates call must be paired with its StopCareerUpdates before another
        /// interaction starts one.
        /// </summary>
        private float mCareerStartUpdateTime = 0f;
        /// <summary>
        /// Records the start time only when the sim's occupation is the fortune-teller career. For
        /// any other sim nothing is stored, and StopCareerUpdates also does nothing for them.
        /// </summary>
        protected void StartCareerUpdates(Sim sim)
        {
            if (sim.CareerManager.OccupationAsCareer is Sims3.Gameplay.Careers.FortuneTellerCareer)
                mCareerStartUpdateTime = SimClock.ElapsedTime(TimeUnit.Hours);
        }
        /// <summary>
        /// Credits elapsed hours times kFortuneTellerPerformance. A reading that started at hour
        /// 100.0 and stops at 100.5 gives 0.5 × 10 = 5 performance. The occupation check repeats,
        /// so a sim who changed jobs in between gets nothing.
        /// </summary>
        protected void StopCareerUpdates(Sim sim)
        {
            if (sim.CareerManager.OccupationAsCareer is Sims3.Gameplay.Careers.FortuneTellerCareer)
            {
                float delta = SimClock.ElapsedTime(TimeUnit.Hours) - mCareerStartUpdateTime;
                sim.CareerManager.OccupationAsCareer.UpdatePerformanceOrExperience(delta * kFortuneTellerPerformance);
            }
        }
        #endregion

        #region Custom Environment Tuning
        /// <summary>
        /// Tunable environment values shared by every ball and returned through the
        /// EnvironmentTuning override.
        /// </summary>
        [Tunable]
        private static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();
        public override EnvironmentMotive EnvironmentTuning { get { return kEnvironmentTuning; } }
        #endregion

        #region Tbnnable Variables
        /// <summary>
        /// Timeout passed to WaitForSynchronizationLevelWithSim, used by the teller and by
        /// HearMyFortune alike. If either side is not routed within this many minutes, that side
        /// gives up.
        /// </summary>
        [Tunable, TunableComment("Sim minutes spent waiting for others to come over. Positive float. Initial GPE default: 40.0f")]
        private static float kTimeToWaitForOthers = 40f;
        /// <summary>
        /// Compared against loopData.mLifeTime in every reading and listening loop delegate. When
        /// it is exceeded, the delegate adds StageComplete and the loop ends.
        /// </summary>
        [Tunable, TunableComment("Sim minutes to read from the crystal ball.  Positive float.  Initial GPE default: 4.0f")]
        private static float kTimeToReadFortune = 4f;
        /// <summary>
        /// The base value in DecideFortuneResults before trait bonuses and the cooldown penalty. A
        /// lucky sim with no recent use gets 65 + 15 = 80.
        /// </summary>
        [Tunable, TunableComment("Chance of getting good fortune (buff or gift).  Positive float from 0 to 100.  Initial GPE default: 65")]
        private static float kChanceOfGoodFortune = 65f;
        [Tunable, TunableComment("Increased chance of getting good fortune for naturally lucky sims.  Positive float from 0 to 100.  Initial GPE default: 15")]
        private static float kChanceOfGoodBonusForLucky = 15f;
        [Tunable, TunableComment("Reduced chance of getting good fortune for naturally unlucky sims.  Positive float from 0 to 100.  Initial GPE default: 15")]
        private static float kChanceOfGoodPenaltyForUnlucky = 15f;
        /// <summary>
        /// Scaled by how recent the sim's last Real reading was. Use just now costs the full 15,
        /// and use kCooldownDuration hours ago or longer costs nothing.
        /// </summary>
        [Tunable, TunableComment("Cooldown reduced chance of getting good fortune after repeated use (commulative).  Positive float from 0 to 100.  Initial GPE default: 15")]
        private static float kChanceOfGoodCooldownPenalty = 15f;
        [Tunable, TunableComment("Cooldown timeout in sim hours.  Positive float. Initial GPE default: 24")]
        private static float kCooldownDuration = 24f;
        /// <summary>
        /// GetTunedFortuneType subtracts the good odds in turn: generic gift, money, death flower,
        /// life fruit, friend, opportunity, career event, friend visit. At the defaults they sum to
        /// 81, leaving 19 for a plain blessing, and a 0 chance such as money is never picked.
        /// </summary>
        [Tunable, TunableComment("Chance of getting generic gift when having a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kChanceOfGiftGeneric = 15f;
        [Tunable, TunableComment("Chance of getting money plant when having a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 0")]
        private static float kChanceOfGiftMoney = 0f;
        [Tunable, TunableComment("Chance of getting life fruit when having a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 3")]
        private static float kChanceOfGiftLifeFruit = 3f;
        [Tunable, TunableComment("Chance of getting death flower when having a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 3")]
        private static float kChanceOfGiftDeathFlower = 3f;
        /// <summary>
        /// GiveFreeStuff needs at least this many urnstones holding a dead sim's description. With
        /// fewer it reports failure, and the outcome falls back to a plain blessing.
        /// </summary>
        [Tunable, TunableComment("Maximum number of gifts to give.  Positive integer.  Initial GPE default: 1")]
        private static int kMaxGiftsToGive = 1;
        /// <summary>
        /// Added to the listener's liking for the teller when the listener accuses the teller of
        /// lying.
        /// </summary>
        [Tunable, TunableComment("The amount the relationship changes after accused of false fortune. Range: -100 to 100.  Initial GPE default: -20")]
        private static float kLTRAccueOfBS = -20f;
        /// <summary>
        /// Added to the listener's liking for the teller when the listener believes the fortune.
        /// </summary>
        [Tunable, TunableComment("The amount the relationship changes after believing fortune.  Range: -100 to 100.  Initial GPE default: 30")]
        private static float kLTRBeliveFortune = 30f;
        /// <summary>
        /// Percent chance passed to RandomChance in SpellEnchant. On failure the cast animates a
        /// failure and returns false.
        /// </summary>
        [Tunable, TunableComment("SpellSuccess: Chance for Enchant Spell to Succeed.  Float chance representing percentage of Success")]
        private static float kSpellSuccessEnchant = 30f;
        /// <summary>
        /// Hours until the alarm set by StartEnchantmentVFX removes the enchantment effect.
        /// </summary>
        [Tunable, TunableComment("Enchantment Effect Duration.  time until the enchantment disappears by itself.  Simhours. GPE default 5.0f.")]
        public static float kEnchantmentCooldownTime = 5f;
        /// <summary>
        /// Rolled in DecideFortuneResults only when another sim is being told. A sim reading their
        /// own fortune is never angry.
        /// </summary>
        [Tunable, TunableComment("Chance to accuse of BS.  GPE default 15.0f.")]
        public static float kChanceAccuseOfBS = 15f;
        /// <summary>
        /// GetTunedFortuneType subtracts the bad odds in turn: personal relationship, family
        /// relationship, grades, money drain. At the defaults they sum to 60, leaving 40 for the
        /// plain bad-luck buff.
        /// </summary>
        [Tunable, TunableComment("Chance of getting randomly chosen relationship reduced when having a bad fortune.  Positive float from 0 to 100.  All bad odds must total less than 100, remaining chance is unlucky fortune.  Initial GPE default: 15")]
        private static float kRelationshipSuffersChance = 15f;
        /// <summary>
        /// Each suffering effect schedules its alarms at multiples of its delay. The kth alarm
        /// fires at k × delay hours, so count 4 with delay 5 fires at 5, 10, 15 and 20 hours.
        /// </summary>
        [Tunable, TunableComment("How long to wait before making a random relationship suffers.  Simhours. GPE default 5.0f.")]
        public static float kRelationshipSuffersDelay = 5f;
        [Tunable, TunableComment("Amount to harm LTR.  Range: -100 to 100. GPE default -45.0f.")]
        public static float kRelationshipSuffersAmount = -45f;
        [Tunable, TunableComment("How many times to make a random relationship suffers.  Simhours. GPE default 4.")]
        public static int kRelationshipSuffersCount = 4;
        [Tunable, TunableComment("Chance of getting randomly chosen family member relationship reduced when having a bad fortune.  Positive float from 0 to 100.  All bad odds must total less than 100, remaining chance is unlucky fortune.  Initial GPE default: 15")]
        private static float kFamilyRelationshipSuffersChance = 15f;
        [Tunable, TunableComment("How long to wait before making a family relationship suffers.  Simhours. GPE default 5.0f.")]
        public static float kFamilyRelationshipSuffersDelay = 5f;
        [Tunable, TunableComment("How many times to make a family relationship suffers.  Simhours. GPE default 4.")]
        public static int kFamilyRelationshipSuffersCount = 4;
        [Tunable, TunableComment("Amount to harm LTR.  Range: -100 to 100. GPE default -45.0f.")]
        public static float kFamilyRelationshipSuffersAmount = -45f;
        [Tunable, TunableComment("Chance of getting school performance reduced when having a bad fortune.  Must be in school.  Positive float from 0 to 100.  All bad odds must total less than 100, remaining chance is unlucky fortune.  Initial GPE default: 15")]
        private static float kGradesSuffersChance = 15f;
        [Tunable, TunableComment("How long to wait before making a random relationship suffers.  Simhours. GPE default 5.0f.")]
        public static float kGradesSuffersDelay = 5f;
        [Tunable, TunableComment("Amount to harm school career. Range: -100 to 100. GPE default -45.0f.")]
        public static float kGradesSuffersAmount = -45f;
        [Tunable, TunableComment("How many times to make school career suffer.  Simhours. GPE default 4.")]
        public static int kGradesSuffersCount = 4;
        [Tunable, TunableComment("Chance of getting a new friend when having a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kAddFriendChance = 15f;
        [Tunable, TunableComment("How long to wait before adding a new friend.  Simhours. GPE default 5.0f.")]
        public static float kAddFriendDelay = 5f;
        [Tunable, TunableComment("Chance of getting a your fortune drain away for a bad fortune.  Positive float from 0 to 100.  All bad odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kFortuneDrainChance = 15f;
        [Tunable, TunableComment("How long to wait before fortune drain.  Simhours. GPE default 5.0f.")]
        public static float kFortuneDrainDelay = 5f;
        [Tunable, TunableComment("How many times to make school career suffer.  Simhours. GPE default 4.")]
        public static int kFortuneDrainCount = 4;
        /// <summary>
        /// Passed with kFortuneDrainMaxSimoleans to RandomUtil.GetInt as the lower and upper bound,
        /// so each drain is a negative amount between the two.
        /// </summary>
        [Tunable, TunableComment("Fortune drain most negative number simoleans to drain.  Negative int. GPE default -1000.")]
        public static int kFortuneDrainMinSimoleans = -1000;
        [Tunable, TunableComment("Fortune drain least negative number simoleans to drain.  Negative int. GPE default -100.")]
        public static int kFortuneDrainMaxSimoleans = -100;
        [Tunable, TunableComment("Chance of getting opportunity for a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kOpportunityChance = 15f;
        [Tunable, TunableComment("How long to wait before opportunity.  Simhours. GPE default 5.0f.")]
        public static float kOpportunityDelay = 5f;
        [Tunable, TunableComment("Chance of getting career event for a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kCareerEventChance = 15f;
        [Tunable, TunableComment("How long to wait before career event.  Simhours. GPE default 5.0f.")]
        public static float kCareerEventDelay = 5f;
        [Tunable, TunableComment("Chance of getting friend visit for a good fortune.  Positive float from 0 to 100.  All good odds must total less than 100, remaining chance is lucky fortune.  Initial GPE default: 15")]
        private static float kFriendVisitChance = 15f;
        [Tunable, TunableComment("How long to wait before friend visit event.  Simhours. GPE default 5.0f.")]
        public static float kFriendVisitDelay = 5f;
        /// <summary>
        /// Multiplied by the hours measured between StartCareerUpdates and StopCareerUpdates.
        /// </summary>
        [Tunable, TunableComment("Performance boost to FortuneTeller career per sim hour of using the crystal ball")]
        public static float kFortuneTellerPerformance = 10f;
        #endregion

        #region Object Overrides
        public CrystalBall()
        { }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Registers the four player-facing interactions. HearMyFortune is not registered here;
        /// only the telling interactions create it, through its Singleton, for the listener.
        /// </summary>
        public override void OnStartup()
        {
			base.AddInteraction(TellOwnFortune.Singleton);
			base.AddInteraction(TellSimFortune.Singleton);
			base.AddInteraction(TellSimBogus.Singleton);
			base.AddInteraction(SpellEnchant.Singleton);
        }

        /// <summary>
        /// Stops the music loop and the enchantment effect before the base dispose, so the effect's
        /// alarm is removed and neither handle outlives the object.
        /// </summary>
        public override void Dispose()
        {
            StopEnchantmentVFX();
            StopTellFortuneFX();
            base.Dispose();
        }
        #endregion

        #region general desk overrides
        /// <summary>
        /// Counts an object as in front of the desk only if it is a dining chair whose parent is
        /// this very ball. Chairs of other balls and all other objects return false.
        /// </summary>
        public override bool IsObjectInFrontOfMe(IGameObject gameObject)
        {
            ChairDining other = gameObject as ChairDining;
            if (other == null)
            {
                return false;
            }
            CrystalBall parentObject = other.Parent as CrystalBall;
            if (parentObject == this)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Fire Overrides
        /// <summary>
        /// Gives a single fire position, the ball's floor position.
        /// </summary>
        public override Vector3[] GetFirePositions()
        {
            return new Vector3[1] { this.PositionOnFloor };
        }
        #endregion

        #region Set Object
        public uint ID
        {
            get { return kObjectIdentifier; }
        }

        public uint SetObjectID
        {
            get { return kSetIdentifier; }
        }

        /// <summary>
        /// Only TellSimFortune and TellSimBogus call this, after a finished reading. It finds cards
        /// on the ball's current lot and notifies the first one whose SetObjectID equals this
        /// ball's set ID. The return stops it there, so at most one cards object is notified per
        /// reading.
        /// </summary>
        public void DoSetCompleteBonus(InteractionInstance ii)
        {
            List<IFortuneTellerCards> fortuneTellerCards = new List<IFortuneTellerCards>();
            fortuneTellerCards.AddRange(Queries.GetObjects<IFortuneTellerCards>(mLotCurrent));
            foreach (IFortuneTellerCards cards in fortuneTellerCards)
            {
                if (cards.SetObjectID == kSetIdentifier)
                {
                    cards.OnFortuneTold(ii);
                    return;
                }
            }
        }
        #endregion

        #region Sim interactions at desk
        /// <summary>
        /// Returns the sims who may hear a fortune from initiatingSim, and sets
        /// greyedOutTooltipCallback to a reason whenever the list comes back empty. It is used both
        /// by the Tests and by the pie-menu pickers.
        /// </summary>
        public List<Sim> GetSimsToBeTold(Sim initiatingSim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            List<Sim> simsToBeTold = new List<Sim>();
            if (initiatingSim == null)
            {
                greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(false, kNotUsable, new object[0]));
                return simsToBeTold;
            }
            // A told fortune needs two chairs attached to the ball, one for the teller and one for
            // the listener.
            if (GetTotalNumChairsAtTable() < 2)
            {
                greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(initiatingSim.IsFemale, kNeedTwoChairsAttached, new object[0]));
                return simsToBeTold;
            }
            // Counts chairs that are free or already used by the initiator. With two chairs, one
            // of them taken by another sim and the initiator standing, this gives 1, and the
            // shortcut below applies.
            int availableSlotCount = GetNumAvailableChairSlots(initiatingSim);
            if (availableSlotCount < 2)
            {
                // No usable chair and the initiator not seated means the table is full of other
                // sims.
                if (availableSlotCount == 0 && !IsActorSittingAtTable(initiatingSim))
                {
                    greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(initiatingSim.IsFemale, kNotEnoughOpenChairs, new object[0]));
                    return simsToBeTold;
                }
                // With fewer than two usable chairs, the sim already at the table is the only
                // possible listener. If that sim is teen or older and can queue interactions, only
                // they are returned; otherwise the list is empty and gets a tooltip. When no such
                // sim is found, the lot-wide scan below runs instead.
                Sim otherSimAtTable = GetOtherSimAtTable(initiatingSim);
                if (otherSimAtTable != null)
                {
                    if (!(initiatingSim.SimDescription.TeenOrAbove && otherSimAtTable.SimDescription.TeenOrAbove && CanHearFortune(otherSimAtTable)))
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(initiatingSim.IsFemale, kNoTargetSim, new object[0]));
                    }
                    else
                    {
                        simsToBeTold.Add(otherSimAtTable);
                    }
                    return simsToBeTold;
                }
            }
            // Offers every other sim on the ball's lot who is not a service sim, is teen or older,
            // and can take player-queued interactions. The initiator must also be teen or older
            // for anyone to be added.
            foreach (Sim other in this.LotCurrent.GetSims())
            {
                if (initiatingSim != other && other.Service == null && initiatingSim.SimDescription.TeenOrAbove && other.SimDescription.TeenOrAbove && CanHearFortune(other))
                {
                    simsToBeTold.Add(other);
                }
            }
            if (simsToBeTold.Count == 0)
            {
                greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(initiatingSim.IsFemale, kNoTargetSim, new object[0]));
            }
            return simsToBeTold;
        }

        /// <summary>
        /// Counts the containment slots that hold any object, whether or not the object is in use.
        /// </summary>
        private int GetTotalNumChairsAtTable()
        {
            int totalChairCount = 0;
            Slot[] slots = GetContainmentSlots();
            IGameObject containedObject;
            foreach (Slot slot in slots)
            {
                containedObject = GetContainedObject(slot);
                if (containedObject != null)
                {
                    ++totalChairCount;
                }
            }
            return totalChairCount;
        }
        /// <summary>
        /// A slot counts when it holds an object that is free, or that the given actor is already
        /// using, so a seated actor keeps their own chair in the count.
        /// </summary>
        private int GetNumAvailableChairSlots(Sim actor)
        {
            int availableChairCount = 0;
            Slot[] slots = GetContainmentSlots();
            IGameObject containedObject;
            foreach (Slot slot in slots)
            {
                containedObject = GetContainedObject(slot);
                if (containedObject != null && (!containedObject.InUse || containedObject.IsActorUsingMe(actor)))
                {
                    ++availableChairCount;
                }
            }
            return availableChairCount;
        }
        /// <summary>
        /// True if any slotted object reports the actor as using it.
        /// </summary>
        public bool IsActorSittingAtTable(Sim actor)
        {
            Slot[] slots = GetContainmentSlots();
            IGameObject containedObject;
            foreach (Slot slot in slots)
            {
                containedObject = GetContainedObject(slot);
                if (containedObject != null && containedObject.IsActorUsingMe(actor))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first sim that a slotted object reports through OtherActor(actor), or null
        /// if no slot yields one.
        /// </summary>
        private Sim GetOtherSimAtTable(Sim actor)
        {
            Slot[] slots = GetContainmentSlots();
            GameObject go;
            Sim other;
            foreach (Slot slot in slots)
            {
                go = GetContainedObject(slot) as GameObject;
                if (go != null)
                {
                    other = go.OtherActor(actor);
                    if (other != null)
                    {
                        return other;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A sim can hear a fortune only if it has an interaction queue that currently accepts
        /// player-queued interactions. Null sims fail.
        /// </summary>
        public static bool CanHearFortune(Sim fortuneHearer)
        {
            if (fortuneHearer == null)
            {
                return false;
            }
            if (fortuneHearer.InteractionQueue == null || !fortuneHearer.InteractionQueue.CanPlayerQueue())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes sure the actor ends up seated facing the ball. It returns true at once if the
        /// actor's dining chair is already in the Seated state. For an angled chair it sets the
        /// docked-sit posture precondition and runs the chair's sit-angle transition, returning
        /// that result. It returns false when the actor is not in a dining chair with a parent, has
        /// no current interaction, or is this object's parent.
        /// </summary>
        private bool ScootInActor(Sim actor, InteractionInstance ii)
        {
            if (actor != null && actor.Posture != null)
            {
                ChairDining chair = actor.Posture.Container as ChairDining;
                if (chair != null && chair.Parent != null && actor.CurrentInteraction != null)
                {
                    if (chair.ChairState == ChairDining.State.Angled)
                    {
                        if (this.Parent != actor)
                        {
                            ChildUtils.SetPosturePrecondition(ii, CommodityKind.SatInChairNowDock, CommodityKind.SatInChairDiningDockLeft, CommodityKind.SatInChairDiningDockRight);
                            InteractionInstance transitionAII = chair.GetSitAngleTransition(ii);
                            if (transitionAII != null)
                            {
                                return transitionAII.RunInteraction();
                            }
                        }
                    }
                    else if (chair.ChairState == ChairDining.State.Seated)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Fortune Deciders
        /// <summary>
        /// Decides whose fortune it is (the target if given, else the teller), prunes stale
        /// cooldown entries, and computes the chance of a good outcome. It writes the result and
        /// the anger roll into the ref parameters. The cooldown table is changed here, so this must
        /// run once per reading.
        /// </summary>
        private void DecideFortuneResults(Sim teller, Sim targetSim, BogusFlag isBogus, ref bool isGoodFortune, ref bool isTargetSimAngry)
        {
            Sim sim;//dual SimDescription (mostly for fortune teller job)
            //if no sim targetted, get fortune of teller
            if (targetSim != null)
                sim = targetSim;
            else
                sim = teller;

            // Stays at float.MaxValue when the sim has no live cooldown entry; later clamping then
            // makes the penalty zero.
            float leastRecentUsage = float.MaxValue;
            {
                int i = CooldownTable.Count;
                float hoursSinceLastUse;
                // Walks the list backwards so RemoveAt(i) does not shift entries that have not
                // been visited yet. Among duplicates for the same sim it keeps the smallest age,
                // meaning the most recent use.
                while (i > 0)
                {
                    --i;
                    hoursSinceLastUse = SimClock.ElapsedTime(TimeUnit.Hours, CooldownTable[i].Value);
                    //if cooldown is reached, remove it from cooldown table
                    if (hoursSinceLastUse > kCooldownDuration)
                        CooldownTable.RemoveAt(i);
                    //otherwise if the sim is in the cooldown table, flag it for over use
                    else if (CooldownTable[i].Key == sim.SimDescription.SimDescriptionId)
                        leastRecentUsage = Math.Min(leastRecentUsage, hoursSinceLastUse);
                }
            }
            //determine if over usage has occured
            float percentUsageCooldown = 1f - MathUtils.Clamp(leastRecentUsage / kCooldownDuration, 0f, 1f);
            // A sim last read 6 hours ago with a 24-hour cooldown gives 6/24 = 0.25, a cooldown
            // share of 0.75, and a penalty of 0.75 × 15 = 11.25. A sim with no entry gives ratio
            // 1, share 0 and penalty 0.
            float cooldownPenalty = percentUsageCooldown * kChanceOfGoodCooldownPenalty;

            //determine if fortune is gift or generic buff
            float chanceOfGood = kChanceOfGoodFortune; //65
            // Traits adjust the chance additively. A sim with both traits ends up back at the base
            // value.
            if (sim.HasTrait(TraitNames.Unlucky))//TRAIT_UNLUCKY
                chanceOfGood -= kChanceOfGoodPenaltyForUnlucky;//-15
            if (sim.HasTrait(TraitNames.Lucky))//TRAIT_LUCKY
                chanceOfGood += kChanceOfGoodBonusForLucky;//+15
            // With the defaults the good chance falls between 35 and 80. It never leaves the 0 to
            // 100 range unless the tuning is changed.
            chanceOfGood -= cooldownPenalty;                  //-15 to 0

            // The roll is made before the cooldown entry is stored, so the current use does not
            // penalize itself. Only Real readings add an entry, so fake fortunes never raise a
            // sim's cooldown.
            isGoodFortune = RandomUtil.RandomChance(chanceOfGood);
            //store sim so they can't over use until cooldown reset
            if(isBogus == BogusFlag.Real)
                CooldownTable.Add(new KeyValuePair<ulong, DateAndTime>(sim.SimDescription.SimDescriptionId, SimClock.CurrentTime()));
            //whether or not to act surprised/offended
            if (targetSim == null)
                isTargetSimAngry = false;
            else
                isTargetSimAngry = RandomUtil.RandomChance(kChanceAccuseOfBS);
        }

        /// <summary>
        /// The order must match kLocKeys, which GetFortuneTNSMessage indexes by the integer value.
        /// The grouping here is not the roll order used by GetTunedFortuneType.
        /// </summary>
        private enum PossibleFortunes
        {
            GoodFortune,
            GiftInMail,

            BadFortune,
            GiftMoney,
            GiftDeathFlower,
            GiftLifeFruit,
            RelationshipPersonalSuffers,
            RelationshipFamilySuffers,
            SchoolPerformanceSuffers,

            AddFriends,
            DrainFortune,
            Opportunity,
            CareerEvent,
            FriendWillVisit,
        }

        /// <summary>
        /// Draws a value in 0 to 100 and subtracts each tuned chance in turn until one bucket
        /// contains it. For a bad roll of 37: 37 − 15 = 22, then 22 − 15 = 7, and 7 &lt; 15 selects
        /// SchoolPerformanceSuffers. Whatever is left after all buckets gives the plain buff.
        /// </summary>
        private PossibleFortunes GetTunedFortuneType(bool isGood)
        {
            float randomValue = RandomUtil.GetFloat(100f);
            if (!isGood)
            {
                if (randomValue < kRelationshipSuffersChance)
                    return PossibleFortunes.RelationshipPersonalSuffers;
                randomValue -= kRelationshipSuffersChance;
                if (randomValue < kFamilyRelationshipSuffersChance)
                    return PossibleFortunes.RelationshipFamilySuffers;
                randomValue -= kFamilyRelationshipSuffersChance;
                if (randomValue < kGradesSuffersChance)
                    return PossibleFortunes.SchoolPerformanceSuffers;
                randomValue -= kGradesSuffersChance;
                if (randomValue < kFortuneDrainChance)
                    return PossibleFortunes.DrainFortune;
                randomValue -= kFortuneDrainChance;
                return PossibleFortunes.BadFortune;
            }
            else
            {
                // The good buckets in order: generic gift, money, death flower, life fruit,
                // friend, opportunity, career event, friend visit. A zero-chance bucket is skipped
                // because the value is never below 0.
                if (randomValue < kChanceOfGiftGeneric)
                    return PossibleFortunes.GiftInMail;
                randomValue -= kChanceOfGiftGeneric;
                if (randomValue < kChanceOfGiftMoney)
                    return PossibleFortunes.GiftMoney;
                randomValue -= kChanceOfGiftMoney;
                if (randomValue < kChanceOfGiftDeathFlower)
                    return PossibleFortunes.GiftDeathFlower;
                randomValue -= kChanceOfGiftDeathFlower;
                if (randomValue < kChanceOfGiftLifeFruit)
                    return PossibleFortunes.GiftLifeFruit;
                randomValue -= kChanceOfGiftLifeFruit;
                if (randomValue < kAddFriendChance)
                    return PossibleFortunes.AddFriends;
                randomValue -= kAddFriendChance;
                if (randomValue < kOpportunityChance)
                    return PossibleFortunes.Opportunity;
                randomValue -= kOpportunityChance;
                if (randomValue < kCareerEventChance)
                    return PossibleFortunes.CareerEvent;
                randomValue -= kCareerEventChance;
                if (randomValue < kFriendVisitChance)
                    return PossibleFortunes.FriendWillVisit;
                randomValue -= kFriendVisitChance;
                return PossibleFortunes.GoodFortune;
            }
        }
        /// <summary>
        /// Passes both gender flags so the message can agree with the teller and the sim who
        /// received the fortune. The key comes from kLocKeys at the outcome's enum index.
        /// </summary>
        private string GetFortuneTNSMessage(PossibleFortunes fortuneType, bool actorIsFemale, bool targetIsFemale)
        {
            return Localization.LocalizeString(new bool[]{ actorIsFemale, targetIsFemale }, sLocalizationKey + ":" + kLocKeys[(int)fortuneType], null);
        }

        /// <summary>
        /// Applies the fortune to the target, or to the actor when there is no target. It then
        /// shows the outcome message with a sting, and between two different sims adjusts the
        /// listener's liking for the teller. Nothing at all happens when actor is null.
        /// </summary>
        public void DoFortuneBuffs(Sim actor, Sim target, bool isGoodFortune, BogusFlag IsBogusFortune, bool isTargetAngry)
        {
            Sim sim = null;
            if (actor != null && target == null)
            {
                sim = actor;
            }
            else if (actor != null && target != null)
            {
                sim = target;
            }
            if (sim != null)
            {
                // The outcome type is rolled here, separately from the good or bad roll made
                // earlier in DecideFortuneResults.
                PossibleFortunes fortuneType = GetTunedFortuneType(isGoodFortune);

                bool allowFortuneSwitch = true;
                // For a fake fortune the loop below never runs, so no effect is applied, yet the
                // message for the rolled type is still shown.
                if (IsBogusFortune == BogusFlag.Fake)//some cosmic goofs!
                    allowFortuneSwitch = false;

                // Each effect that cannot apply, such as gifts with no urnstones or school harm
                // for a sim not in school, switches to GoodFortune or BadFortune. Those two always
                // end the loop, so it runs at most twice.
                while (allowFortuneSwitch)
                {
                    switch (fortuneType)
                    {
                        case PossibleFortunes.GoodFortune:
                            ForceFortuneBuffsOntoPlayer(sim, BuffNames.FortunesBlessing);
                            allowFortuneSwitch = false;
                            break;
                        // GiveFreeStuff fails when there are too few urnstones with dead sims, or
                        // when the package cannot be created.
                        case PossibleFortunes.GiftInMail:
                            if (GiveFreeStuff(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.GiftMoney:
                            if (GiveToMailbox("MoneyTreeSeed", sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.GiftDeathFlower:
                            if (GiveToMailbox("DeathFlower", sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.GiftLifeFruit:
                            if (GiveToMailbox("Lifefruit", sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.AddFriends:
                            if (AddFriendDelayed(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.Opportunity:
                            if (DoOpportunityDelayed(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.CareerEvent:
                            if (DoCareerEventDelayed(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.FriendWillVisit:
                            if (DoFriendVisitDelayed(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.GoodFortune;
                                allowFortuneSwitch = true;
                            }
                            break;

                        //bad fortunes
                        case PossibleFortunes.BadFortune:
                            ForceFortuneBuffsOntoPlayer(sim, BuffNames.AerieasForecast_Badluck_small);
                            allowFortuneSwitch = false;
                            break;

                        // HarmFamilyRelationships fails for sims without a household or living
                        // alone, and the outcome falls back to the plain bad-luck buff.
                        case PossibleFortunes.RelationshipFamilySuffers:
                            if (HarmFamilyRelationships(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.BadFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.RelationshipPersonalSuffers:
                            if (HarmRandomRelationships(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.BadFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.DrainFortune:
                            if (DrainFortuneDelayed(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.BadFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                        case PossibleFortunes.SchoolPerformanceSuffers:
                            if (HarmSchoolPerformance(sim))
                            {
                                allowFortuneSwitch = false;
                            }
                            else
                            {
                                fortuneType = PossibleFortunes.BadFortune;
                                allowFortuneSwitch = true;
                            }
                            break;
                    }
                }

                // The sting follows the original good or bad roll, not the final fallback type,
                // though both stay on the same side.
                string soundString;
                if (isGoodFortune)
                    soundString = kSoundGoodFortune;
                else
                    soundString = kSoundBadFortune;
                // The message uses the final fortuneType after any fallbacks, so it names the
                // effect that was actually applied in Real readings. The actor's ObjectId is used
                // as the notification's speaker.
                sim.ShowTNSAndPlayStingIfSelectable(GetFortuneTNSMessage(fortuneType, actor.IsFemale, sim.IsFemale), NotificationStyle.kSimTalking, actor.ObjectId, ObjectGuid.InvalidObjectGuid, soundString);

                // Only readings for another sim change the relationship. A self-reading passes a
                // null target and skips this step.
                if (actor != null && target != null && actor != target)
                {
                    if (isTargetAngry)
                    {
                        string bsString = LocalizeString(sim.IsFemale, kAccusedOfLying, new Object[] { sim.FirstName });
                        actor.ShowTNSIfSelectable(bsString, NotificationStyle.kGameMessageNegative, sim.ObjectId);
                        // The relationship is fetched from the listener's side, with creation
                        // enabled, so the liking change applies even if the two sims had never
                        // met.
                        Relationship BSLTR = Relationship.Get(target.SimDescription, actor.SimDescription, true);
                        BSLTR.LTR.UpdateLiking(kLTRAccueOfBS);
                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, actor, target, false, 0, LongTermRelationshipTypes.Undefined, LongTermRelationshipTypes.Undefined);
                    }
                    else
                    {
                        Relationship LTR = Relationship.Get(target.SimDescription, actor.SimDescription, true);
                        LTR.LTR.UpdateLiking(kLTRBeliveFortune);
                        SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Friendly, actor, target, true, 0, LongTermRelationshipTypes.Undefined, LongTermRelationshipTypes.Undefined);
                    }
                }
            }
        }

        /// <summary>
        /// Runs from a persisted alarm. It stores only the sim's description ID, so it still works
        /// after a reload if the sim is instantiated. Each call lowers the liking between the sim
        /// and one randomly chosen other current household member.
        /// </summary>
        private class FamilyLtrHitFunctor : IPersistable
        {
            private ulong simDescriptionId;
            private uint kSaveVersion;

            public FamilyLtrHitFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim != null && sim.Household != null)
                {
                    // Copies the member list before removing the sim and shuffling it, so the
                    // household's own list is left untouched. Index 0 after the shuffle is the
                    // random pick.
                    List<Sim> householdMembers = new List<Sim>(sim.Household.CurrentMembers.SimList);
                    householdMembers.Remove(sim);
                    RandomUtil.RandomizeListOfObjects<Sim>(householdMembers);
                    // If the household shrank to one member since the alarm was set, the call does
                    // nothing.
                    if (householdMembers.Count > 0)
                    {
                        Relationship rel = Relationship.Get(sim, householdMembers[0], true);
                        rel.LTR.UpdateLiking(kFamilyRelationshipSuffersAmount);
                        string stringToWrite = CrystalBall.LocalizeString(sim.IsFemale, "FamilyLTRHit", new Object[] { sim.FirstName, householdMembers[0].FirstName });
                        sim.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessageNegative);
                    }
                }
            }

            //Persistance
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                // Reads the same layout Write produces: a 32-bit version that is discarded, then
                // the 64-bit description ID. Both sides must keep this order.
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                // Writes the version field first and the description ID second, matching Read.
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that, on each call, lowers the liking on one randomly chosen
        /// relationship of the sim.
        /// </summary>
        private class RandomLtrHitFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public RandomLtrHitFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim != null)
                {
                    // Shuffles a copy of the sim's relationships and takes the first. The liking
                    // drops even if the other sim is not instantiated; only the notification needs
                    // GetOtherSim to return a sim.
                    List<Relationship> listOfRelationships = new List<Relationship>(Relationship.GetRelationships(sim));
                    RandomUtil.RandomizeListOfObjects<Relationship>(listOfRelationships);
                    if (listOfRelationships.Count > 0)
                    {
                        listOfRelationships[0].LTR.UpdateLiking(kRelationshipSuffersAmount);
                        Sim targetSim = listOfRelationships[0].GetOtherSim(sim);
                        if (targetSim != null)
                        {
                            string stringToWrite = CrystalBall.LocalizeString(sim.IsFemale, "RandomLTRHit", new Object[] { sim.FirstName, targetSim.FirstName });
                            sim.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessageNegative);
                        }
                    }
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that lowers school performance by kGradesSuffersAmount on each
        /// call. It does nothing once the sim has no school.
        /// </summary>
        private class HarmSchoolPerformancesFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public HarmSchoolPerformancesFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if ((sim != null) && (sim.School != null))
                {
                    sim.School.AddPerformance(kGradesSuffersAmount);
                    string stringToWrite = CrystalBall.LocalizeString(sim.IsFemale, "SchoolPerformanceHit", new Object[] { sim.FirstName });
                    sim.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessageNegative);
                }
            }

            //Persistance
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that takes a random amount from the sim's family funds on each
        /// call, never taking the funds below zero.
        /// </summary>
        private class DrainFundsFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public DrainFundsFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                // Skips sims whose family has no money left, so later alarms in the series do
                // nothing once the funds are empty.
                if (sim != null && sim.FamilyFunds > 0)
                {
                    // If the roll is −400 and the family has 250, then −400 + 250 < 0, so the
                    // drain is capped at −250, leaving 0. The notification shows the positive
                    // amount, 250.
                    Int32 moneyToDrain = RandomUtil.GetInt(CrystalBall.kFortuneDrainMinSimoleans, CrystalBall.kFortuneDrainMaxSimoleans);
                    if ((moneyToDrain + sim.FamilyFunds) < 0)
                        moneyToDrain = -sim.FamilyFunds;
                    sim.ModifyFunds(moneyToDrain);
                    string stringToWrite = CrystalBall.LocalizeString(sim.IsFemale, "MoneyIsDraining", new Object[] { sim.FirstName, -moneyToDrain });
                    sim.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessageNegative);
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that forces one random stranger into a friendship with the sim.
        /// </summary>
        private class AddFriendFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public AddFriendFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim == null)
                    return;

                List<Sim> listOfValidSims = new List<Sim>();
                // Candidates are all actors other than the sim who have no relationship with it,
                // or one still at the Stranger level. With no candidates the call does nothing.
                foreach (Sim other in LotManager.Actors)
                {
                    if (other != sim)
                    {
                        Relationship otherToSim = Relationship.Get(sim, other, false);
                        if (otherToSim == null || otherToSim.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
                        { listOfValidSims.Add(other); }
                    }
                }
                if (listOfValidSims.Count > 0)
                {
                    Sim newFrenSim = RandomUtil.GetRandomObjectFromList<Sim>(listOfValidSims);
                    Relationship simToNewfren = Relationship.Get(sim, newFrenSim, true);
                    // Creates the relationship if needed and forces it straight to Friend,
                    // skipping normal relationship growth.
                    simToNewfren.LTR.ForceChangeState(LongTermRelationshipTypes.Friend);
                    string stringToWrite = CrystalBall.LocalizeString(sim.IsFemale, "AddNewFriend", new Object[] { sim.FirstName, newFrenSim.FullName });
                    sim.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessagePositive);
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that runs a random opportunity event from the sim's career when
        /// the alarm fires.
        /// </summary>
        private class DoOpportunityFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public DoOpportunityFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim != null)
                {
                    // The sim's occupation or school must be a Career at firing time. Nothing runs
                    // if the sim has lost the job or has no available opportunity event.
                    Career career = sim.OccupationOrSchool as Career;
                    if (career != null)
                    {
                        Career.EventDaily ev = career.CareerEventManager.GetRandomOpportunityEvent();
                        if (ev != null)
                            ev.RunEvent(career);
                    }
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that runs a random regular career event from the sim's career,
        /// under the same Career check as the opportunity functor.
        /// </summary>
        private class DoCareerEventFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public DoCareerEventFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim == null)
                    return;

                Career career = sim.OccupationOrSchool as Career;
                if (career != null)
                {
                    Career.EventDaily ev = career.CareerEventManager.GetRandomCareerEvent();
                    if (ev != null)
                        ev.RunEvent(career);
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }

        /// <summary>
        /// Persisted alarm payload that sends one acquainted non-playable sim to visit the active
        /// household's home lot.
        /// </summary>
        private class DoFriendVisitDelayedFunctor : IPersistable
        {
            private uint kSaveVersion;
            private ulong simDescriptionId;

            public DoFriendVisitDelayedFunctor(ulong simDescription)
            {
                simDescriptionId = simDescription;
            }

            public void Call()
            {
                Sim sim = SimDescription.Find(simDescriptionId)?.CreatedSim;
                if (sim == null)
                    return;

                List<Sim> listOfValidSims = new List<Sim>();
                foreach (Sim other in LotManager.Actors)
                {
                    // Candidates are child or older, not selectable, not already on the active
                    // household's home lot, and at least acquainted with the sim. Note that the
                    // visit goes to the active household's lot, not to the lot of the sim who got
                    // the fortune.
                    if (other.SimDescription.ChildOrAbove && !other.IsSelectable
                        && other.LotCurrent != Household.ActiveHousehold.LotHome
                        && Relationship.AreAcquaintedOrBetter(sim, other))
                    {
                        listOfValidSims.Add(other);
                    }
                }

                if (listOfValidSims.Count > 0)
                {
                    Sim visitorSim = RandomUtil.GetRandomObjectFromList<Sim>(listOfValidSims);
                    // Instantiates the visitor if needed before queueing, because VisitLot is
                    // pushed onto that sim's interaction queue.
                    if (!visitorSim.InWorld)
                        visitorSim.AddToWorld();
                    visitorSim.InteractionQueue.AddNext(VisitLot.Singleton.CreateInstance(Household.ActiveHousehold.LotHome, visitorSim, new InteractionPriority(InteractionPriorityLevel.High), false, true));
                }
            }

            //persistence
            public void Read(FastStreamReader reader, IPersistReader persistReader)
            {
                reader.ReadUInt32();
                simDescriptionId = reader.ReadUInt64();
            }

            public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
            {
                uint num = this.kSaveVersion;
                writer.Write(num);
                writer.Write(simDescriptionId);
            }
        }
        /// <summary>
        /// Puts buff on the sim through the travel-buff path. It clones the stored BuffInstance,
        /// resets its timeout, appends it to TravelBuffs and reloads buffs from the description. It
        /// returns false only for a missing sim or buff manager, or a buff that is not in the
        /// dictionary.
        /// </summary>
        private static bool ForceFortuneBuffsOntoPlayer(Sim SimToBuff, BuffNames buff)
		{
			if (SimToBuff == null || SimToBuff.BuffManager == null)
			{
				return false;
			}

			// The buff is removed first so a repeat fortune restarts it instead of stacking on an
			// existing one.
			SimToBuff.BuffManager.ForceRemoveBuff(buff);

			// The blessing and the bad-luck buff cancel each other, so a sim never holds both
			// after a reading.
			if (buff == BuffNames.FortunesBlessing)
				SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.AerieasForecast_Badluck_small);
			else if (buff == BuffNames.AerieasForecast_Badluck_small)
				SimToBuff.BuffManager.ForceRemoveBuff(BuffNames.FortunesBlessing);

            // Lucky sims shrug off bad luck and unlucky sims miss out on the blessing. The
            // opposite buff has already been removed, and true is returned so DoFortuneBuffs does
            // not fall back.
            if (buff == BuffNames.AerieasForecast_Badluck_small && SimToBuff.HasTrait(TraitNames.Lucky) 
                || buff == BuffNames.FortunesBlessing && SimToBuff.HasTrait(TraitNames.Unlucky))
				return true;

			ulong buffToForceOntoPlayer = (ulong)buff;

			// The travel-buff list is created on demand so the buff can be added to it.
			if (SimToBuff.SimDescription.TravelBuffs == null)
			{
				SimToBuff.SimDescription.TravelBuffs = new List<BuffInstance>(1);
			}

			if (SimToBuff.SimDescription.TravelBuffs != null)
			{
				BuffInstance buffInstance;
                BuffManager.BuffDictionary.TryGetValue(buffToForceOntoPlayer, out buffInstance);

				if (buffInstance != null)
				{
					BuffInstance buffInstance2 = buffInstance.Clone();
					// A fresh clone starts with its buff's full duration in sim minutes instead of
					// any leftover countdown.
					buffInstance2.mTimeoutCount = buffInstance2.mBuff.TimeoutSimMinutes;
					SimToBuff.SimDescription.TravelBuffs.Add(buffInstance2);
					SimToBuff.BuffManager.LoadBuffsFromTravel(SimToBuff.SimDescription);
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Schedules kFamilyRelationshipSuffersCount family alarms, each with its own functor
        /// holding the sim's ID. It needs a household of at least two; otherwise it returns false,
        /// and the caller falls back to the plain bad-luck buff.
        /// </summary>
        private bool HarmFamilyRelationships(Sim simToBuff)
        {
            if (simToBuff == null || simToBuff.Household == null || simToBuff.Household.NumMembers < 2)
                return false;
            // With the defaults, alarm i fires at 5 × (i + 1) hours: at 5, 10, 15 and 20 hours.
            // AlwaysPersisted alarms are meant to survive a save.
            for (int i = 0; i < kFamilyRelationshipSuffersCount; ++i)
            {
                FamilyLtrHitFunctor functor = new FamilyLtrHitFunctor(simToBuff.SimDescription.SimDescriptionId);
                AddAlarm(kFamilyRelationshipSuffersDelay * (i + 1), TimeUnit.Hours, functor.Call, "crystal ball family LTR penalty", AlarmType.AlwaysPersisted);
            }
            return true;
        }

        /// <summary>
        /// Needs at least one existing relationship. Then it schedules kRelationshipSuffersCount
        /// random relationship hits at multiples of the delay.
        /// </summary>
        private bool HarmRandomRelationships(Sim simToBuff)
        {
            if (simToBuff == null || Relationship.GetRelationships(simToBuff).Length < 1)
                return false;
            for (int i = 0; i < kRelationshipSuffersCount; ++i)
            {
                RandomLtrHitFunctor functor = new RandomLtrHitFunctor(simToBuff.SimDescription.SimDescriptionId);
                AddAlarm(kRelationshipSuffersDelay * (i + 1), TimeUnit.Hours, functor.Call, "crystal ball random LTR penalty", AlarmType.AlwaysPersisted);
            }
            return true;
        }

        /// <summary>
        /// Only sims with a School get the grade penalties, scheduled the same way as the
        /// relationship ones.
        /// </summary>
        private bool HarmSchoolPerformance(Sim simToBuff)
        {
            if (simToBuff == null || simToBuff.School == null)
                return false;
            for (int i = 0; i < kGradesSuffersCount; ++i)
            {
                HarmSchoolPerformancesFunctor functor = new HarmSchoolPerformancesFunctor(simToBuff.SimDescription.SimDescriptionId);
                AddAlarm(kGradesSuffersDelay * (i + 1), TimeUnit.Hours, functor.Call, "crystal ball school LTR penalty", AlarmType.AlwaysPersisted);
            }
            return true;
        }

        /// <summary>
        /// Requires at least 1 in family funds when the fortune is told. Each later alarm checks
        /// the funds again when it fires.
        /// </summary>
        private bool DrainFortuneDelayed(Sim simToBuff)
        {
            if (simToBuff == null || simToBuff.FamilyFunds < 1)
                return false;
            for (int i = 0; i < kFortuneDrainCount; ++i)
            {
                DrainFundsFunctor functor = new DrainFundsFunctor(simToBuff.SimDescription.SimDescriptionId);
                AddAlarm(kFortuneDrainDelay * (i + 1), TimeUnit.Hours, functor.Call, "crystal ball money drain penalty", AlarmType.AlwaysPersisted);
            }
            return true;
        }

        /// <summary>
        /// Never fails for a real sim. Whether a stranger exists is only checked when the alarm
        /// fires, so the reading can promise a friend that never arrives.
        /// </summary>
        private bool AddFriendDelayed(Sim simToBuff)
        {
            if (simToBuff == null)
                return false;
            AddFriendFunctor functor = new AddFriendFunctor(simToBuff.SimDescription.SimDescriptionId);
            AddAlarm(kAddFriendDelay, TimeUnit.Hours, functor.Call, "crystal ball add friend gift", AlarmType.AlwaysPersisted);
            return true;
        }

        /// <summary>
        /// The Career check happens now and again when the alarm fires. One delayed alarm is used,
        /// marked with AlarmWillYield.
        /// </summary>
        private bool DoOpportunityDelayed(Sim simToBuff)
        {
            if (simToBuff == null || !(simToBuff.OccupationOrSchool is Career))
                return false;
            DoOpportunityFunctor functor = new DoOpportunityFunctor(simToBuff.SimDescription.SimDescriptionId);
            AlarmHandle alarm = AddAlarm(kOpportunityDelay, TimeUnit.Hours, functor.Call, "crystal ball opportunity gift", AlarmType.AlwaysPersisted);
            AlarmWillYield(alarm);
            return true;
        }

        /// <summary>
        /// Same check as the opportunity case, but the alarm is not marked with AlarmWillYield.
        /// </summary>
        private bool DoCareerEventDelayed(Sim simToBuff)
        {
            if (simToBuff == null || !(simToBuff.OccupationOrSchool is Career))
                return false;
            DoCareerEventFunctor functor = new DoCareerEventFunctor(simToBuff.SimDescription.SimDescriptionId);
            AddAlarm(kCareerEventDelay, TimeUnit.Hours, functor.Call, "crystal ball career event", AlarmType.AlwaysPersisted);
            return true;
        }

        /// <summary>
        /// Always succeeds for a real sim. The alarm is marked with AlarmWillYield, and any visitor
        /// is found only when it fires.
        /// </summary>
        private bool DoFriendVisitDelayed(Sim simToBuff)
        {
            if (simToBuff == null)
                return false;

            DoFriendVisitDelayedFunctor functor = new DoFriendVisitDelayedFunctor(simToBuff.SimDescription.SimDescriptionId);
            AlarmHandle alarm = AddAlarm(kFriendVisitDelay, TimeUnit.Hours, functor.Call, "crystal ball friend visit event", AlarmType.AlwaysPersisted);
            AlarmWillYield(alarm);
            return true;
        }

        /// <summary>
        /// Picks givers for a mystery package from dead sims whose urnstones exist anywhere,
        /// shuffled so the givers are random. It returns false when there are fewer such sims than
        /// kMaxGiftsToGive, or when the package object cannot be created.
        /// </summary>
        private bool GiveFreeStuff(Sim targetSim)
        {
            Urnstone[] urnstones = Queries.GetObjects<Urnstone>();
            List<ulong> deadSimIds = new List<ulong>(urnstones.Length);
            foreach (Urnstone urnstone in urnstones)
            {
                if (urnstone.DeadSimsDescription != null)
                {
                    deadSimIds.Add(urnstone.DeadSimsDescription.SimDescriptionId);
                }
            }
            RandomUtil.RandomizeListOfObjects<ulong>(deadSimIds);

            List<ulong> giftGivers = new List<ulong>(kMaxGiftsToGive);
            // With three urnstone sims and kMaxGiftsToGive = 1, the first shuffled ID is taken.
            // With zero urnstone sims, the first pass returns false.
            for (int i = 0; i < kMaxGiftsToGive; ++i)
            {
                if (deadSimIds.Count > i)
                    giftGivers.Add(deadSimIds[i]);
                else
                    return false;
            }

            // The second argument is the runtime name of the nested CrystalBallGift type, so the
            // created package is that class. If it is not, the cast leaves null and the method
            // returns false.
            CrystalBallGift gift = GlobalFunctions.CreateObjectOutOfWorld("Package", "Sims3.Store.Objects.CrystalBall+CrystalBallGift", null) as CrystalBallGift;
            if (gift != null && deadSimIds.Count > 0)
            {
                // The package records the receiver and the givers, then puts itself in the
                // receiver's home mailbox, or destroys itself if there is none. This method
                // returns true either way.
                gift.SetGiftParametersAndPutInMailbox(targetSim.SimDescription, giftGivers);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a named item and mails it to the sim's household home. It returns false for a
        /// missing sim, household, home lot, mailbox or name, and for a creation that yields a
        /// FailureObject.
        /// </summary>
        private bool GiveToMailbox(string gift, Sim simToTarget)
        {
            if (simToTarget == null || simToTarget.Household == null || string.IsNullOrEmpty(gift))
                return false;

            Lot lotHome = simToTarget.Household.LotHome;
            if (lotHome != null)
            {
                Mailbox mailbox = lotHome.FindMailbox();
                if (mailbox != null)
                {
                    IGameObject giftObject;
                    // Life fruit is built as an ingredient with a random quality value from
                    // GetInt(1, 11). Other names go through the generic object factory.
                    if (gift == "Lifefruit")
                    {
                        Quality quality = (Quality)RandomUtil.GetInt(1, 11);
                        giftObject = Ingredient.Create(IngredientData.NameToDataMap["Lifefruit"], quality, false, PlayerDisclosure.Exposed);
                    }
                    else
                    {
                        giftObject = GlobalFunctions.CreateObjectOutOfWorld(gift);
                    }

                    // A failed creation returns a placeholder FailureObject. It is destroyed so
                    // nothing empty lands in the mail, and the caller falls back to the plain
                    // blessing.
                    if (giftObject is FailureObject)
                    {
                        giftObject.Destroy();
                        return false;
                    }
                    if (giftObject != null)
                    {
                        // Seeds and fruit are marked as known plant types so the player sees what
                        // was received.
                        PlantableComponent plantable = giftObject.Plantable;
                        if (plantable != null)
                            plantable.PlayerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;
                    }
                    mailbox.AddMail(giftObject, false);
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Effects
        /// <summary>
        /// Starts the looping music only when none is playing, so a repeated call does nothing.
        /// </summary>
        private void StartTellFortuneFX()
        {
            if (mFortuneMusicHandle == null)
            {
                mFortuneMusicHandle = new ObjectSound(ObjectId, kSoundFortuneMusic);
                mFortuneMusicHandle.StartLoop();
            }
        }

        /// <summary>
        /// Stops and disposes the loop, then clears the handle so the next reading can start a
        /// fresh one.
        /// </summary>
        private void StopTellFortuneFX()
        {
            if (mFortuneMusicHandle != null)
            {
                mFortuneMusicHandle.Stop();
                mFortuneMusicHandle.Dispose();
                mFortuneMusicHandle = null;
            }
        }

        /// <summary>
        /// Creates the effect once and starts the expiry timer once. Calling it again while
        /// enchanted neither doubles the effect nor extends the timer.
        /// </summary>
        private void StartEnchantmentVFX()
        {
            if (mEnchantedEffect == null)
            {
                mEnchantedEffect = VisualEffect.Create("store_crystalBall_enchanted");
                // Parents the effect to a fixed slot of this object so it follows the ball.
                mEnchantedEffect.ParentTo(this, (Slot)831137836u);
                mEnchantedEffect.Start();
            }
            // NeverPersisted, so this timer is not saved. Its callback is StopEnchantmentVFX,
            // which also clears this handle.
            if (mEnchantmentCooldown == AlarmHandle.kInvalidHandle)
            {
                mEnchantmentCooldown = AddAlarm(kEnchantmentCooldownTime, TimeUnit.Hours, StopEnchantmentVFX, "Cooldown Enchantment", AlarmType.NeverPersisted);
            }
        }

        /// <summary>
        /// Called by the expiry alarm and by Dispose. It removes any pending alarm and resets both
        /// fields, so a new enchantment can start cleanly.
        /// </summary>
        private void StopEnchantmentVFX()
        {
            if (mEnchantedEffect != null)
            {
                mEnchantedEffect.Stop();
                mEnchantedEffect.Dispose();
                mEnchantedEffect = null;
            }
            if (mEnchantmentCooldown != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mEnchantmentCooldown);
                mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
            }
        }
        #endregion

        /// <summary>
        /// Mailbox package built by GiveFreeStuff. It holds the receiver, the receiver's partner
        /// and the dead givers by description ID, and it turns into catalog items in the family
        /// inventory when taken out of the mailbox.
        /// </summary>
        [RuntimeExport]
        public class CrystalBallGift : GameObject, IAmPutInMailbox
        {
            [Tunable, TunableComment("Gift tuning for gifts send by the crystal ball.")]
            public static GiftTuning kCrystalBallGift = new GiftTuning();
            
            public const string kPackageName = "Package";

            /// <summary>
            /// SimADescID is the receiver. SimBDescID is set only if the receiver had a partner and
            /// otherwise stays 0.
            /// </summary>
            public ulong SimADescID;
            public ulong SimBDescID;

            /// <summary>
            /// Giver IDs, consumed from the front as OnRemovalFromMailbox places items, so each
            /// giver accounts for at most one item.
            /// </summary>
            public List<ulong> GiftGiversList = new List<ulong>();

            public override void OnStartup()
            {
                base.AddComponent<ItemComponent>(new object[] { ItemComponent.SimAndMailboxInventoryItem });
                base.AddFlags((FlagField)2048);
            }
            #region General
            /// <summary>
            /// Stores the parameters and then mails the package to the receiver's home lot. With no
            /// home or no mailbox the package destroys itself and nothing is delivered.
            /// </summary>
            public void SetGiftParametersAndPutInMailbox(SimDescription simReceivingGift, List<ulong> simsGivingGifts)
            {
                this.SimADescID = simReceivingGift.SimDescriptionId;
                SimDescription partner = simReceivingGift.Partner;
                if (partner != null)
                {
                    this.SimBDescID = partner.SimDescriptionId;
                }
                GiftGiversList = simsGivingGifts;
                Lot lotHome = simReceivingGift.LotHome;
                Mailbox mailbox = lotHome != null ? lotHome.FindMailbox() : null;
                if (mailbox == null)
                {
                    base.Destroy();
                    return;
                }
                mailbox.AddMail(this, false);
            }
            #endregion
            #region Bunch Over Gift Crap
            /// <summary>
            /// Folds each tuning list into a bitmask with bitwise OR and asks the catalog for
            /// products matching those masks. An empty list contributes 0 to its mask.
            /// </summary>
            public static List<object> GetPossibleGifts(GiftTuning tuning)
            {
                uint num = 0u;
                ulong num2 = 0UL;
                ulong num3 = 0UL;

                foreach (BuildBuyProduct.eBuyCategory buildBuyProduct_eBuyCategory in tuning.GiftBuyCategories)
                {
                    num |= (uint)buildBuyProduct_eBuyCategory;
                }
                uint num4 = 6656u;
                foreach (BuildBuyProduct.eBuySubCategory subCat in tuning.GiftBuySubCategories)
                {
                    num2 |= (ulong)subCat;
                }
                foreach (BuildBuyProduct.eBuyRoomSubCategory eBuyRoomSubCategory in tuning.GiftBuyRoomSubCategories)
                {
                    num3 |= (ulong)eBuyRoomSubCategory;
                }
                List<object> allowedObjectProductsList = UserToolUtils.GetObjectProductListFiltered(num, uint.MaxValue, num2, num3, 0UL, uint.MaxValue, num4, 0u);
                return allowedObjectProductsList;
            }
            /// <summary>
            /// If any of the three tuning lists has fewer than three entries, all three are
            /// replaced together with built-in defaults of 5, 4 and 5 entries. Tuning that passes
            /// the check is left as it is.
            /// </summary>
            private void EnsureValidPossibleGifts()
            {
                if ((kCrystalBallGift.GiftBuyCategories.Length < 3 || kCrystalBallGift.GiftBuyRoomSubCategories.Length < 3) || kCrystalBallGift.GiftBuySubCategories.Length < 3)
                {
                    BuildBuyProduct.eBuyCategory[] newGiftCategories = new BuildBuyProduct.eBuyCategory[] { BuildBuyProduct.eBuyCategory.kBuyCatDecoPaintings, BuildBuyProduct.eBuyCategory.kBuyCatDecoSculptures, BuildBuyProduct.eBuyCategory.kBuyCatOutdoorDecoGarden, BuildBuyProduct.eBuyCategory.kBuyCatCollectibles, BuildBuyProduct.eBuyCategory.kBuyCatCollectiblesCareer };
                    BuildBuyProduct.eBuySubCategory[] newGiftSubCategories = new BuildBuyProduct.eBuySubCategory[] { BuildBuyProduct.eBuySubCategory.kSellBuyCatRoomPlantInside, BuildBuyProduct.eBuySubCategory.kSellBuyCatCollectionArt, BuildBuyProduct.eBuySubCategory.kSellBuyCatCollectionScience, BuildBuyProduct.eBuySubCategory.kSellBuyCatCollectionRare };
                    BuildBuyProduct.eBuyRoomSubCategory[] newGiftRoomSubCategories = new BuildBuyProduct.eBuyRoomSubCategory[] { BuildBuyProduct.eBuyRoomSubCategory.kSellBuyRoomRoomPlantInside, BuildBuyProduct.eBuyRoomSubCategory.kSellBuyRoomCollection, BuildBuyProduct.eBuyRoomSubCategory.kSellBuyRoomEntertainment, BuildBuyProduct.eBuyRoomSubCategory.kSellBuyRoomPlantOutside, BuildBuyProduct.eBuyRoomSubCategory.kSellBuyRoomMisc };
                    kCrystalBallGift.GiftBuyCategories = newGiftCategories;
                    kCrystalBallGift.GiftBuySubCategories = newGiftSubCategories;
                    kCrystalBallGift.GiftBuyRoomSubCategories = newGiftRoomSubCategories;
                }
            }
            #endregion
            #region Mailbox Crap
            public void OnEnteringMailbox()
            { }
            /// <summary>
            /// The package object is destroyed once the transfer out of the mailbox completes; only
            /// the items it created remain.
            /// </summary>
            public void OnTransferComplete(Sim actor)
            {
                base.Destroy();
            }
            /// <summary>
            /// Runs when the package is collected. It refreshes the tuning lists, gets the catalog
            /// candidates, and tries to place one item per giver. A notification follows if at
            /// least one placement succeeded.
            /// </summary>
            public void OnRemovalFromMailbox(Sim actor)
            {
                EnsureValidPossibleGifts();

                List<object> giftList = GetPossibleGifts(kCrystalBallGift);
                int numGifts = GiftGiversList.Count;
                bool validPlacement = false;
                // Each pass removes the picked product from giftList, so the loop ends when givers
                // or candidates run out. Products hidden from the catalog are dropped without
                // using up a giver.
                while (numGifts > 0 && giftList.Count > 0)
                {
                    BuildBuyProduct chosenGift = RandomUtil.GetRandomObjectFromList<object>(giftList) as BuildBuyProduct;
                    giftList.Remove(chosenGift);
                    if (chosenGift != null && chosenGift.ShowInCatalog)
                    {
                        // Takes the first remaining giver. The giver's description is passed on,
                        // but CreateGiftAndPutInInventory does not use it.
                        ulong popGiver = GiftGiversList[0];
                        GiftGiversList.Remove(popGiver);
                        if (CreateGiftAndPutInInventory(chosenGift, SimDescription.Find(popGiver)))
                            validPlacement = true;
                        numGifts--;
                    }
                }
                // Only the receiver is notified, and only if that sim is currently instantiated.
                if (validPlacement)
                {
                    SimDescription simADesc = SimDescription.Find(SimADescID);
                    if (simADesc != null)
                    {
                        Sim simA = simADesc.CreatedSim;
                        if (simA != null)
                        {
                            string stringToWrite = CrystalBall.LocalizeString(simA.IsFemale, kGiftString, null);
                            simA.ShowTNSIfSelectable(stringToWrite, NotificationStyle.kGameMessagePositive);
                        }
                    }
                }
            }   
            /// <summary>
            /// Creates the product and adds it to the receiver household's shared inventory. It
            /// returns false only when the object was created but the inventory refused it, in
            /// which case the object is destroyed. Every other path returns true.
            /// </summary>
            private bool CreateGiftAndPutInInventory(BuildBuyProduct chosenGift, SimDescription giftGiver)
            {
                SimDescription simADesc = SimDescription.Find(SimADescID);
                if (simADesc != null)
                {
                    Household household = simADesc.Household;
                    if (household != null)
                    {
                        GameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(chosenGift.ProductResourceKey, null, null) as GameObject;
                        if (gameObject != null && !((GameObject)household.SharedFamilyInventory).Inventory.TryToAdd(gameObject))
                        {
                            gameObject.Destroy();
                            return false;
                        }
                    }
                }
                return true;
            }

            public bool CanTransferToVisibleList()
            {
                return true;
            }
            #endregion
        }

        #region Interactions
        /// <summary>
        /// Self-reading: the actor, already seated at the ball, reads their own fortune. The
        /// outcome is decided before the animation starts and applied after the reading loop ends.
        /// </summary>
        private sealed class TellOwnFortune : Interaction<Sim, CrystalBall>
        {
            public static readonly InteractionDefinition Singleton = new TellOwnFortune.Definition();

            protected override bool Run()
            {
                // Checked before scooting in: the ball must have no users yet and the actor must
                // accept queued interactions. A failure shows a route-fail balloon with the ball.
                if (!CrystalBall.CanHearFortune(Actor) || Target.UseCount > 0)
                {
                    Actor.PlayRouteFailThoughtBalloon(Target.GetThumbnailKey());
                    return false;
                }
                // The actor must already be in a dining chair, or be able to turn into one;
                // otherwise ScootInActor returns false.
                bool scootSuccess = Target.ScootInActor(Actor, this);
                if (!scootSuccess)
                {
                    Actor.PlayRouteFailThoughtBalloon(Target.GetThumbnailKey());
                    return false;
                }
                StandardEntry();
                // Checked again after StandardEntry with a limit of one instead of zero, so the
                // actor alone passes but any second user makes the reading fail.
                if (!CrystalBall.CanHearFortune(Actor) || Target.UseCount > 1)
                {
                    Actor.PlayRouteFailThoughtBalloon(Target.GetThumbnailKey());
                    StandardExit();
                    return false;
                }
                //decide outcome of the fortune
                bool isGoodFortune = false, 
                     isTargetSimAngry = false; //sim you're telling to does not take kindly to the fortune you informed them of;
                // A null target makes this the actor's own fortune, with no anger roll, and as a
                // Real reading it records a cooldown entry.
                Target.DecideFortuneResults(Actor, null, BogusFlag.Real, ref isGoodFortune, ref isTargetSimAngry);
                bool exitedNormally = false;

                EnterStateMachine("crystalball_store", "EnterTell", "x", "crystalball");
                SetActor("chairdining", Actor.Posture.Container);
                // The Fortune skill is added on first use, so fortune telling builds skill from
                // then on.
                if (!Actor.SkillManager.HasElement(SkillNames.Fortune))
                    Actor.SkillManager.AddElement(SkillNames.Fortune);
                BeginCommodityUpdates();

                // Career credit covers the whole reading loop and result animation, until
                // StopCareerUpdates below.
                Target.StartCareerUpdates(Actor);
                Target.StartTellFortuneFX();
                AnimateSim("StudyCrystalBall");
                // Loops until ReadingFortuneDelagate flags StageComplete after kTimeToReadFortune
                // minutes, or until the sim is interrupted, which makes the result false.
                exitedNormally = DoLoop(ExitReason.Default, new InsideLoopFunction(ReadingFortuneDelagate), null);
                if (isGoodFortune)
                    AnimateSim("GoodResult");
                else
                    AnimateSim("BadResult");

                // The effect is applied even when the loop was interrupted. The return value only
                // reports whether the loop ended normally.
                Target.DoFortuneBuffs(Actor, null, isGoodFortune, BogusFlag.Real, false);

                EndCommodityUpdates(exitedNormally);
                Target.StopCareerUpdates(Actor);
                Target.StopTellFortuneFX();
                AnimateSim("TellExit");

                StandardExit();
                return exitedNormally;
            }

            /// <summary>
            /// Ends the reading once the loop has run longer than kTimeToReadFortune.
            /// </summary>
            private void ReadingFortuneDelagate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > CrystalBall.kTimeToReadFortune)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            /// <summary>
            /// Stops the music here as well, so an interaction cancelled before StopTellFortuneFX
            /// still ends the loop.
            /// </summary>
            public override void Cleanup()
            {
                if (Target.mFortuneMusicHandle != null)
                {
                    Target.mFortuneMusicHandle.Stop();
                    Target.mFortuneMusicHandle.Dispose();
                    Target.mFortuneMusicHandle = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Offered when at least one chair is attached and the actor either has a usable chair
            /// or already sits at the table.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, CrystalBall, CrystalBall.TellOwnFortune>
            {
                protected override bool Test(Sim a, CrystalBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.GetTotalNumChairsAtTable() < 1)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, kNeedChairAttached, new object[0]));
                        return false;
                    }
                    if (target.GetNumAvailableChairSlots(a) == 0 && !target.IsActorSittingAtTable(a))
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, kNotEnoughOpenChairs, new object[0]));
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalBall target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TellOwnFortune", new Object[0]);
                }

                public Definition()
                { }
            }
        }
        
        /// <summary>
        /// Fake reading for another sim. It mirrors TellSimFortune, but the outcome is marked Fake,
        /// so no cooldown entry is recorded and no effect is applied. The Fortune skill is also not
        /// added.
        /// </summary>
        private sealed class TellSimBogus : Interaction<Sim, CrystalBall>
        {
            public static readonly InteractionDefinition Singleton = new TellSimBogus.Definition();

            protected override bool Run()
            {
                Sim simBeingToldObjectPickerReturn = base.GetSelectedObject() as Sim;
                if (simBeingToldObjectPickerReturn == null || Target.UseCount > 0)
                {
                    return false;
                }

                if (!CrystalBall.CanHearFortune(simBeingToldObjectPickerReturn))
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                // The listener's HearMyFortune is created and linked before any checks, so the two
                // interactions can synchronize and share the outcome.
                HearMyFortune OtherSimInteraction = CrystalBall.HearMyFortune.Singleton.CreateInstance(Target, simBeingToldObjectPickerReturn, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as HearMyFortune;
                LinkedInteractionInstance = OtherSimInteraction;
                // AddNext puts the listener's part at the front of their queue. If that is
                // refused, the link is cleared and the reading ends.
                if (!simBeingToldObjectPickerReturn.InteractionQueue.AddNext(OtherSimInteraction))
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    failBalloon.Duration = ThoughtBalloonDuration.Short;
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    LinkedInteractionInstance = null;
                    return false;
                }
                bool scootSuccess = Target.ScootInActor(Actor, this);
                if (!scootSuccess)
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }                

                //decide outcome of the fortune
                bool isGoodFortune = false, 
                     isTargetSimAngry = false; //sim you're telling to does not take kindly to the fortune you informed them of;
                // The outcome is decided once here and copied into the listener's interaction, so
                // both sims animate the same result.
                Target.DecideFortuneResults(Actor, simBeingToldObjectPickerReturn, BogusFlag.Fake, ref isGoodFortune, ref isTargetSimAngry);
                OtherSimInteraction.IsTargetSimAngry = isTargetSimAngry;
                OtherSimInteraction.IsGoodFortune = isGoodFortune;
                // The teller starts synchronization with StartSync(true) and the listener joins
                // with StartSync(false). Any failure from here on finishes the linked interaction
                // so the listener is not left waiting.
                if (!StartSync(true))
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                // Both sides set Routed and wait for each other, each giving up after
                // kTimeToWaitForOthers minutes.
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (!Actor.WaitForSynchronizationLevelWithSim(simBeingToldObjectPickerReturn, Sim.SyncLevel.Routed, CrystalBall.kTimeToWaitForOthers))
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                // Rechecked after the wait, since another sim may have begun using the ball
                // meanwhile.
                if (Target.UseCount > 0)
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                bool exitedNormally = false;

                StandardEntry();
                BeginCommodityUpdates();
                Target.StartCareerUpdates(Actor);
                EnterStateMachine("crystalball_store", "EnterTell", "x", "crystalball");
				SetActor("chairdining", Actor.Posture.Container);
                Target.StartTellFortuneFX();
                AnimateSim("StudyCrystalBall");
				DoLoop(ExitReason.Default, new InsideLoopFunction(ReadingFortuneDelagate), null);
                // Releases the listener's waiting loop as soon as the teller's reading animation
                // is done.
                OtherSimInteraction.ParentHasFinishedAnimating = true;
                AnimateSim("ToldFakeFortune");
                if (isTargetSimAngry)
                    AnimateSim("AccusedOfLying");
                exitedNormally = true;
                Target.StopTellFortuneFX();
                AnimateSim("TellExit");
                Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
				
                // Passes the anger roll so the listener's liking for the teller goes down or up.
                // With BogusFlag.Fake no effect is applied.
                Target.DoFortuneBuffs(Actor, simBeingToldObjectPickerReturn, isGoodFortune, BogusFlag.Fake, isTargetSimAngry);
                FinishLinkedInteraction(true);
                EndCommodityUpdates(exitedNormally);
                Target.StopCareerUpdates(Actor);
                StandardExit();
                Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
                WaitForSyncComplete();

				// Runs after synchronization completes, letting matching cards on the lot react to
				// a told fortune.
				Target.DoSetCompleteBonus(this);
                return exitedNormally;
            }

            private void ReadingFortuneDelagate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > CrystalBall.kTimeToReadFortune)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            public override void Cleanup()
            {
                if (Target.mFortuneMusicHandle != null)
                {
                    Target.mFortuneMusicHandle.Stop();
                    Target.mFortuneMusicHandle.Dispose();
                    Target.mFortuneMusicHandle = null;
                }
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, CrystalBall, CrystalBall.TellSimBogus>
            {
                protected override bool Test(Sim a, CrystalBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    List<Sim> simsToBeTold = target.GetSimsToBeTold(a, ref greyedOutTooltipCallback);
                    if (simsToBeTold.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalBall target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TellBogusFortune", new Object[0]);
                }

                /// <summary>
                /// Fills the picker with the same list the Test used, so only valid listeners can
                /// be chosen. The tooltip is discarded here.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out Int32 NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    GreyedOutTooltipCallback callback = null;
                    CrystalBall CB = parameters.Target as CrystalBall;
                    List<Sim> sims = CB.GetSimsToBeTold(parameters.Actor as Sim, ref callback);

                    PopulateSimPicker(ref parameters, out listObjs, out headers, sims, false);
                }
            }
        }

        /// <summary>
        /// Real reading for another sim chosen in a picker. It queues a linked HearMyFortune,
        /// synchronizes both sims, plays the reading, then applies the effect to the listener and
        /// records that listener's cooldown.
        /// </summary>
        private sealed class TellSimFortune : Interaction<Sim, CrystalBall>
        {
            public static readonly InteractionDefinition Singleton = new TellSimFortune.Definition();

            protected override bool Run()
            {
                Sim simBeingToldObjectPickerReturn = base.GetSelectedObject() as Sim;
                if (simBeingToldObjectPickerReturn == null || Target.UseCount > 0)
                {
                    return false;
                }

                if (!CrystalBall.CanHearFortune(simBeingToldObjectPickerReturn))
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                HearMyFortune OtherSimInteraction = CrystalBall.HearMyFortune.Singleton.CreateInstance(Target, simBeingToldObjectPickerReturn, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as HearMyFortune;
                LinkedInteractionInstance = OtherSimInteraction;
                if (!simBeingToldObjectPickerReturn.InteractionQueue.AddNext(OtherSimInteraction))
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    LinkedInteractionInstance = null;
                    return false;
                }
                bool scootSuccess = Target.ScootInActor(Actor, this);
                if (!scootSuccess)
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                //decide outcome of the fortune
                bool isGoodFortune = false, 
                     isTargetSimAngry = false; //sim you're telling to does not take kindly to the fortune you informed them of;
                // Unlike the fake version, this Real reading adds the listener to the cooldown
                // table, so repeated readings for the same sim lower their odds.
                Target.DecideFortuneResults(Actor, simBeingToldObjectPickerReturn, BogusFlag.Real, ref isGoodFortune, ref isTargetSimAngry);
                OtherSimInteraction.IsGoodFortune = isGoodFortune;
                OtherSimInteraction.IsTargetSimAngry = isTargetSimAngry;
                if (!StartSync(true))
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (!Actor.WaitForSynchronizationLevelWithSim(simBeingToldObjectPickerReturn, Sim.SyncLevel.Routed, CrystalBall.kTimeToWaitForOthers))
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simBeingToldObjectPickerReturn.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                if (Target.UseCount > 0)
                {
                    FinishLinkedInteraction(true);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                bool exitedNormally = false;
                StandardEntry();
                // Only real readings, for oneself or another sim, add the Fortune skill.
                if (!Actor.SkillManager.HasElement(SkillNames.Fortune))
                    Actor.SkillManager.AddElement(SkillNames.Fortune);
                BeginCommodityUpdates();
                Target.StartCareerUpdates(Actor);
                EnterStateMachine("crystalball_store", "EnterTell", "x", "crystalball");
				SetActor("chairdining", Actor.Posture.Container);
                Target.StartTellFortuneFX();
                AnimateSim("StudyCrystalBall");
				DoLoop(ExitReason.Default, new InsideLoopFunction(ReadingFortuneDelagate), null);
                // Set before the result animation so the listener's loop ends and their reaction
                // plays while the teller finishes.
                OtherSimInteraction.ParentHasFinishedAnimating = true;
                AnimateSim("ToldRealFortune");
                if (isTargetSimAngry)
                    AnimateSim("AccusedOfLying");
                exitedNormally = true;


                Target.StopTellFortuneFX();
                AnimateSim("TellExit");
                Actor.SynchronizationLevel = Sims3.Gameplay.Actors.Sim.SyncLevel.Completed;

				// Applies the rolled effect to the listener and then changes the listener's liking
				// for the teller by the anger roll.
				Target.DoFortuneBuffs(Actor, simBeingToldObjectPickerReturn, isGoodFortune, BogusFlag.Real, isTargetSimAngry);
                FinishLinkedInteraction(true);
                EndCommodityUpdates(exitedNormally);
                Target.StopCareerUpdates(Actor);
                StandardExit();

                WaitForSyncComplete();

				Target.DoSetCompleteBonus(this);
                return exitedNormally;
            }

            public override void Cleanup()
            {
                if (Target.mFortuneMusicHandle != null)
                {
                    Target.mFortuneMusicHandle.Stop();
                    Target.mFortuneMusicHandle.Dispose();
                    Target.mFortuneMusicHandle = null;
                }
                base.Cleanup();
            }

            private void ReadingFortuneDelagate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > CrystalBall.kTimeToReadFortune)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, CrystalBall, CrystalBall.TellSimFortune>
            {
                protected override bool Test(Sim a, CrystalBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    List<Sim> simsToBeTold = target.GetSimsToBeTold(a, ref greyedOutTooltipCallback);
                    if (simsToBeTold.Count == 0)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalBall target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "TellRealFortune", new Object[0]);
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out Int32 NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    GreyedOutTooltipCallback callback = null;
                    CrystalBall CB = parameters.Target as CrystalBall;
                    List<Sim> sims = CB.GetSimsToBeTold(parameters.Actor as Sim, ref callback);

                    PopulateSimPicker(ref parameters, out listObjs, out headers, sims, false);
                }
            }
        }

        /// <summary>
        /// Listener side of a told fortune, created only by TellSimFortune and TellSimBogus. Its
        /// public fields are set by the teller before synchronization and read after the waiting
        /// loop.
        /// </summary>
        private sealed class HearMyFortune : Interaction<Sim, CrystalBall>
        {
            /// <summary>
            /// Set by the teller once its reading animation ends. It lets WaitingForPartnerDelegate
            /// stop waiting before the time limit.
            /// </summary>
            public bool ParentHasFinishedAnimating;

            public bool IsTargetSimAngry;

            public bool IsGoodFortune;

            public static readonly InteractionDefinition Singleton = new HearMyFortune.Definition();

            protected override bool Run()
            {
                // Needs the teller's linked interaction to find who is telling. Without it, the
                // interaction exits at once.
                if (LinkedInteractionInstance == null)
                {
                    return false;
                }
                Sim simTelling = LinkedInteractionInstance.InstanceActor;
                if (simTelling == null)
                {
                    return false;
                }
                bool scootSuccess = Target.ScootInActor(Actor, this);
                if (!scootSuccess)
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                // Joins the synchronization the teller started, then waits for Routed with the
                // same timeout as the teller.
                if (!base.StartSync(false))
                {
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simTelling.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (!Actor.WaitForSynchronizationLevelWithSim(simTelling, Sim.SyncLevel.Routed, CrystalBall.kTimeToWaitForOthers))
                {
                    FinishLinkedInteraction(false);
                    ThoughtBalloonManager.BalloonData failBalloon;
                    failBalloon = new ThoughtBalloonManager.BalloonData(simTelling.GetThumbnailKey());
                    Actor.ThoughtBalloonManager.ShowBalloon(failBalloon);
                    return false;
                }
                StandardEntry();
                EnterStateMachine("crystalball_store", "EnterListen", "y", "crystalball");
				SetActor("chairdining", Actor.Posture.Container);
                BeginCommodityUpdates();
                mCurrentStateMachine.RequestState("y", "HearFortune");
                // Returns once the teller finishes animating or kTimeToReadFortune passes,
                // whichever comes first.
                bool exitedNormally = DoLoop(ExitReason.Default, new InsideLoopFunction(WaitingForPartnerDelegate), null);
                // An accusation overrides the good or bad reaction, so an angry listener never
                // shows the good or bad result state.
                if (IsTargetSimAngry)
                    mCurrentStateMachine.RequestState("y", "AccuseOfBS");
                else if (IsGoodFortune)
                    mCurrentStateMachine.RequestState("y", "HearGoodResult");
                else
                    mCurrentStateMachine.RequestState("y", "HearBadResult");
                mCurrentStateMachine.RequestState("y", "ListenExit");
                // Marks this side Completed before WaitForSyncComplete so the teller's own wait
                // can finish.
                Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
                EndCommodityUpdates(exitedNormally);
                WaitForSyncComplete();
                StandardExit();
                return exitedNormally;
            }

            private void WaitingForPartnerDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > CrystalBall.kTimeToReadFortune || ParentHasFinishedAnimating)
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, CrystalBall, CrystalBall.HearMyFortune>
            {
                /// <summary>
                /// Never chosen autonomously; it only runs when pushed by a telling interaction.
                /// </summary>
                protected override bool Test(Sim a, CrystalBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    { return false; }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalBall target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "HearMyFortune", new Object[0]);
                }
            }
        }
		#endregion

		#region Enchantment
		/// <summary>
		/// Spell cast at the ball. The caster routes near it, and a successful roll starts the
		/// enchantment effect with its expiry timer.
		/// </summary>
		private sealed class SpellEnchant : Interaction<Sim, CrystalBall>
		{
			public static readonly InteractionDefinition Singleton = new SpellEnchant.Definition();
			private sealed class Definition : InteractionDefinition<Sim, CrystalBall, CrystalBall.SpellEnchant>
			{
				/// <summary>
				/// Needs the actor to carry the required buff and the ball not to be enchanted
				/// already.
				/// </summary>
				protected override bool Test(Sim a, CrystalBall target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!a.BuffManager.HasElement(kMakingMagicBuffID))
					{ return false; }

					if (target.mEnchantedEffect != null)
					{ return false; }

					return true;
				}

				protected override string GetInteractionName(Sim actor, CrystalBall target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "Enchant", new Object[0]);
				}
			}

			protected override bool Run()
			{
				Vector3 worldLocation = Target.PositionOnFloor;
				using (Route route = Actor.CreateRoute())
				{
					// Routes to a point between kRoutingMinrange and kRoutingMaxrange from the
					// ball, facing it, limited to the ball's own room on its lot. A failed route
					// ends the cast before StandardEntry.
					route.PlanToPointRadialRange(worldLocation, kRoutingMinrange, kRoutingMaxrange, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[]{Target.RoomId});
					if (!Actor.DoRoute(route))
					{
						return false;
					}
				}
				StandardEntry();
				BeginCommodityUpdates();
                Target.StartCareerUpdates(Actor);
				EnterStateMachine("spellbook_store", "EnterCastSpell", "x", "spellBook");
                {
                    bool exitedNormally = true;
                    // kSpellSuccessEnchant is a percent, so at 30 about three casts in ten
                    // succeed.
                    if (RandomUtil.RandomChance(kSpellSuccessEnchant))
                    {
                        AnimateSim("Enchant");
                        AnimateSim("SuccessCastSpell");
                        Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale,"SpellCastEnchant", Actor), NotificationStyle.kGameMessagePositive);
                        Target.StartEnchantmentVFX();
                    }
                    else
                    {
                        // A failed cast still plays the failure animation and credits career
                        // hours, but it returns false and ends commodity updates as abnormal.
                        exitedNormally = false;
                        AnimateSim("EpicFailCastSpell");
                    }

					EndCommodityUpdates(exitedNormally);
                    Target.StopCareerUpdates(Actor);

					AnimateSim("ExitCastSpell");

					StandardExit();
					return exitedNormally;
				}
			}
		}
        #endregion
    }
}
