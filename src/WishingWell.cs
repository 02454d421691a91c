/*
 * Implements a placeable well whose menu lets Sims pay one unit of family funds to wish for love,
 * wealth, power, happiness or a child, and also fish in it, try to steal coins, or raise a
 * cave-exploring event at a hot spring. Every wish interaction first calls RouteToWell, which
 * waits in the well's SimQueue and routes to the entry slot. It then enters the WishingWell_store
 * state machine, charges the coin, stamps mLastWishMade and loops until kWishingTime has passed.
 * Only after that does IsNothingSpecial decide whether the wish's outcome runs. The well also runs
 * a 10-minute repeating alarm that switches night pixie or firefly effects and morning fog on and
 * off, and it keeps a fountain effect running from startup until Cleanup, which reset and dispose
 * both call. Nested LuckyCoin and OwnBiggestFan types are the inventory item and the buff that
 * some wishes hand out.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.ShelvesStorage;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.Actors;

namespace Sims3.Store.Objects
{
  /// <summary>
  /// Per-instance state is the effect handles, the alarm handle, the waiting line, the night
  /// broadcaster and the last wish time. Every tunable is static and shared by all wells.
  /// </summary>
  [RuntimeExport]
  public class WishingWell : GameObject, ISetObject, INotHauntable, IWishingWell
  {
    /// <summary>
    /// Both values come back through ID and SetObjectID for ISetObject, so every well reports the
    /// same pair.
    /// </summary>
    private const uint kObjectIdentifier = 1;
    private const uint kSetIdentifier = 6;
    /// <summary>
    /// Buff GUIDs granted by the wishes: the frog kiss from WishForLove, the biggest fan buff from
    /// WishForPower, and the euphoric and happy-in-moment outcomes from WishForHappiness.
    /// </summary>
    protected const ulong kGuidKissedAFrogStore = 11132721365296021514ul;
    protected const ulong kGuidMyOwnBiggestFanStore = 11132721365296021515ul;
    protected const ulong kGuidEuphoricStore = 11132721365296021516ul;
    protected const ulong kGuidHappyInMomentStore = 11132721365296021517ul;
    /// <summary>
    /// Cast to EventTypeId and sent by ExploreUndergroundCaves; no other code in this class reads
    /// it.
    /// </summary>
    private const uint kExploreCavesEventId = 1898066761;
    /// <summary>
    /// Slots on the well model used for routing, placement and effect parenting. LoveFrogSlot and
    /// SimPlacementSlot hold one value, so the frog Sim and the wished child appear at the same
    /// point. SplashSlot and EnchantedEntitiesSlot also share a value, so the fishing line and
    /// bobber aim where the night effects are parented.
    /// </summary>
    private const Slot SimEntrySlot = (Slot)0x31229A4C;
    private const Slot LoveFrogSlot = (Slot)0x31229A4D;
    private const Slot SimPlacementSlot = (Slot)0x31229A4D;
    private const Slot SplashSlot = (Slot)0x318A282D;
    private const Slot EnchantedEntitiesSlot = (Slot)0x318A282D;
    private const Slot MistSlot = (Slot)0x318A282C;
    private const Slot BuriedBabyBundleSlot = (Slot)0x318A2829;
    /// <summary>
    /// Each handle is null while its effect is off. The Start methods create an effect only when
    /// the handle is null, and the Stop methods stop, dispose and null it, so calling either twice
    /// in a row changes nothing.
    /// </summary>
    private VisualEffect mEnchantedEffect;
    private VisualEffect mFountainEffect;
    private VisualEffect mBabyEffect;
    private VisualEffect mFoggyEffect;
    /// <summary>
    /// Handle of the repeating effects alarm; kInvalidHandle means no alarm is registered, which
    /// AddEffectsTimer and RemoveEffectsTimer both test before acting.
    /// </summary>
    private AlarmHandle mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
    /// <summary>
    /// Waiting line for RouteToWell, exposed through SimLine. Its capacity is read from the static
    /// tunable when the well is constructed, so later tuning changes only affect wells built
    /// afterwards.
    /// </summary>
    public SimQueue Line = new SimQueue(SimQueue.WaitLocation.World, kMaximumNumberOfSimsInLine);
    private ReactionBroadcaster mNightFxBroadcast;
    /// <summary>
    /// Written with the current time by every wish interaction right after the coin is paid; the
    /// StealCoins test is its only reader.
    /// </summary>
    private DateAndTime mLastWishMade;
    /// <summary>
    /// Built from the namespace: "Sims3.Store.Objects" loses its first six characters to become
    /// "Store.Objects", dots turn into slashes, and "/WishingWell" is appended, giving
    /// "Store/Objects/WishingWell". WishForChild uses the same prefix written out as literal keys.
    /// </summary>
    private static readonly string sLocalizationKey = typeof(WishingWell).Namespace.Substring(6).Replace('.', '/') + "/WishingWell";

    /// <summary>
    /// Joins the prefix and the name with a colon, so LocalizeString(false, "Love") looks up
    /// "Store/Objects/WishingWell:Love"; any parameters are passed through for substitution.
    /// </summary>
    private static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
        return Localization.LocalizeString(isFemale, WishingWell.sLocalizationKey + ":" + name, parameters);
    }

    public override SimQueue SimLine
    {
        get
        {
            return this.Line;
        }
    }

    /// <summary>
    /// Compared against the loop lifetime in every WishingCallback, so a wish keeps the makeWish
    /// animation looping for at least this many Sim minutes before any outcome is rolled.
    /// </summary>
    [Tunable]
    [TunableComment("Minimum sim minutes to spend making the wish.  Default: 10")]
    private static float kWishingTime = 10;
    /// <summary>
    /// Percent chance passed to RandomChance by IsNothingSpecial; raising it makes every kind of
    /// wish fail more often, including the child wish.
    /// </summary>
    [Tunable]
    [TunableComment("Odds that the wish fails")]
    private static float kNothingSpecialOddsBase = 40f;
    [Tunable]
    [TunableComment("Additional failure odds when they match the bad traits")]
    private static float kNothingSpecialOddsTraitsBonus = 20f;

    /// <summary>
    /// Rolls the shared failure check used after each wish loop. The chance starts at
    /// kNothingSpecialOddsBase and gains kNothingSpecialOddsTraitsBonus once, not per trait. With
    /// the defaults, a plain Sim fails 40% of the time. A Grumpy Sim with an unlucky buff fails 60%
    /// of the time, the same as a Sim with only one of those conditions.
    /// </summary>
    private static bool IsNothingSpecial(Sim Actor)
    {
        float chance = WishingWell.kNothingSpecialOddsBase;
        // One check covers the three traits and the unlucky buff together, so having several of
        // them still adds the bonus only once.
        if (Actor.TraitManager.HasAnyElement(TraitNames.MeanSpirited, TraitNames.Grumpy, TraitNames.Insane) || Actor.BuffManager.HasUnluckyBuff())
        {
            chance += WishingWell.kNothingSpecialOddsTraitsBonus;
        }
        return RandomUtil.RandomChance(chance);
    }

    /// <summary>
    /// Relative weights for WishForWealth. They are placed into the array in the order car, gem,
    /// lucky coin, rain, throwback, which has to match the WealthVariety enum order. With the
    /// defaults the total is 120, so rain wins 50/120 (about 42%), gem and throwback 20/120 each,
    /// and car and coin 15/120 each.
    /// </summary>
    [Tunable]
    [TunableComment("Weight of chances to rain wealth")]
    private static float kWealthRain = 50;
    [Tunable]
    [TunableComment("Weight of chances to find new car")]
    private static float kWealthCar = 15;
    [Tunable]
    [TunableComment("Weight of chances to find a gem")]
    private static float kWealthGem = 20;
    [Tunable]
    [TunableComment("Weight of chances to find a lucky coin")]
    private static float kWealthLuckyCoin = 15;
    [Tunable]
    [TunableComment("Weight of chances pixie throws back at you")]
    private static float kWealthThrowBack = 20;

    /// <summary>
    /// Bounds handed to RandomUtil.GetInt for the money rain. The wish has already cost one unit,
    /// so the net gain is the rolled amount minus one.
    /// </summary>
    [Tunable]
    [TunableComment("Minimum wealth to rain down")]
    private static int kWealthRainMin = 50;
    [Tunable]
    [TunableComment("Maximum wealth to rain down")]
    private static int kWealthRainMax = 500;
    /// <summary>
    /// Instance names given to CreateObjectOutOfWorld by GiveACar; one is picked at random from the
    /// list each time.
    /// </summary>
    [Tunable]
    [TunableComment("Instance names of vehicles that can be given")]
    private static string[] kWealthCarTypes = new string[] { "CarSedan", "CarHatchback", "CarPickup2door", "CarSports", "CarExpensive1", "CarExpensive2", "CarUsed2", "CarUsed1" };

    /// <summary>
    /// The euphoric roll is a percent chance. A euphoric result adds kHappinessEuphoricEffect to at
    /// most three motives, while happy-in-moment adds kHappinessInMomentEffect to every motive the
    /// Sim has. With six motives, that is 150 total against 90.
    /// </summary>
    [Tunable]
    [TunableComment("Odds of getting Euphoric instead of Happy in Moment")]
    private static float kHappinessEuphoric = 50;
    [Tunable]
    [TunableComment("Boost to motives when euphoric")]
    private static float kHappinessEuphoricEffect = 50;
    [Tunable]
    [TunableComment("Boost to motives when happy in moment")]
    private static float kHappinessInMomentEffect = 15;

    /// <summary>
    /// Percent chance that StealCoins produces a coin. Every miss, including a failed object
    /// creation or a full inventory, applies kStealWetHygiene to Hygiene when the Sim has that
    /// motive.
    /// </summary>
    [Tunable]
    [TunableComment("Chance of successfully getting a lucky coin when stealing coins")]
    private static float kStealLuckyCoin = 25;
    [Tunable]
    [TunableComment("Change to hygiene when failing to get lucky coin")]
    private static float kStealWetHygiene = -40;

    /// <summary>
    /// Night window used by UpdateEnchantmentVFX; the comparisons there are strict, so these act as
    /// exclusive bounds on the hour.
    /// </summary>
    [Tunable]
    [TunableComment("Time to start the nightime effect of bugs or fairies")]
    private static float kNightEffectsStart = 19; //7pm
    [Tunable]
    [TunableComment("Time to stop the nighttime effects of bugs or fairies")]
    private static float kNightEffectsStop = 3; //3am
    /// <summary>
    /// Fog shows while the hour is strictly between these two values; see UpdateEnchantmentVFX.
    /// </summary>
    [Tunable]
    [TunableComment("Time to start the morning effect of fog")]
    private static float kMorningEffectsStart = 3;
    [Tunable]
    [TunableComment("Time to stop the morning effect of fog")]
    private static float kMorningEffectsStop = 8;
    /// <summary>
    /// StartNightVFX rolls pixies first and tries fireflies only when that roll misses. With the
    /// defaults, pixies appear 30% of the time and fireflies 0.7 × 60 = 42% of the time a night
    /// effect is created.
    /// </summary>
    [Tunable]
    [TunableComment("Percent chance of having fireflies, if there are no pixies")]
    private static float kNightEffectFireflies = 60;
    [Tunable]
    [TunableComment("Percent chance of having pixies")]
    private static float kNightEffectPixies = 30;

    /// <summary>
    /// Even when this roll fails, WishForPower still gives the fan buff if the Sim is at the top
    /// career level or cannot look for a job.
    /// </summary>
    [Tunable]
    [TunableComment("Chance of 'my own biggest fan' when wishing for power")]
    private static float kPowerChanceBiggestFan = 60;
    /// <summary>
    /// Interval in Sim minutes for the biggest fan alarm. It is read when the alarm is created, so
    /// a change only affects buffs added afterwards.
    /// </summary>
    [Tunable]
    [TunableComment("Biggest Fan: Time for the effect to repeat. SimMinues.  Intial GPE default 20")]
    public static int kBiggestFanRepeatTime = 20;

    /// <summary>
    /// WishForChild rolls evil first. It tries the pet roll only when that misses,
    /// ProductVersion.EP5 is installed and the household has fewer than five pets. With the
    /// defaults and pets allowed, that gives 20% evil, 0.8 × 40 = 32% pet and 48% baby.
    /// </summary>
    [Tunable]
    [TunableComment("Chance that the child will be a pet if EP5 is installed")]
    private static float kChildIsPet = 40;
    [Tunable]
    [TunableComment("Chance that child will be evil")]
    private static float kChildIsEvil = 20;

    /// <summary>
    /// Rolled only for Sims older than children, and only after IsNothingSpecial has passed.
    /// </summary>
    [Tunable]
    [TunableComment("Chance that kissing a frog turns it to a sim")]
    private static float kLoveFrogTurnsToSim = 20;

    /// <summary>
    /// Passed straight to Career.ShowRandomJobs when the power wish ends in a job call.
    /// </summary>
    [Tunable]
    private static int kFindJobNumJobsOpportunitiesPerDay = 5;
    [Tunable]
    private static int kFindJobNumMinutesBetweenOffer = 3;

    /// <summary>
    /// Timeout given to PhoneService.PlaceCall for both the promotion call and the job call.
    /// </summary>
    [Tunable]
    [TunableComment("Timeout of promotion phone calls in minutes")]
    private static float kPhoneCallTimeout = 20;

    /// <summary>
    /// Truncated to an int and added to mLastWishMade in the StealCoins test.
    /// </summary>
    [Tunable]
    [TunableComment("Time in minutes after throwing in a coin that steal coins interaction is available")]
    private static float kStealCoinsCooldownMinutes = 360;

    /// <summary>
    /// Used by CanHaveChildren. Households under five members always pass, five passes at this
    /// chance, six at kChildOddsSixInHousehold, and seven or more never pass.
    /// </summary>
    [Tunable]
    [TunableComment("Child odds when there are 5 people in the household")]
    private static float kChildOddsFiveInHousehold = 30;
    [Tunable]
    [TunableComment("Child odds when there are 6 people in the household")]
    private static float kChildOddsSixInHousehold = 15;

    /// <summary>
    /// Settings for the ReactionBroadcaster that exists only while pixies or fireflies are showing;
    /// each Sim it reaches is handed to ReactToNightFX.
    /// </summary>
    [Tunable]
    [TunableComment("Broadcaster for night effect reactions.")]
    private static ReactionBroadcasterParams kNightFXBroadcastParams = new ReactionBroadcasterParams();
    /// <summary>
    /// Percent chance, out of 100, that a Sim reached by the night broadcaster reacts at all.
    /// </summary>
    [Tunable]
    [TunableComment("Range:  0 to 100  Description:  Chance to react when nighttime vfx is turned on.")]
    private static int kNightFXChanceToReact = 80;
    /// <summary>
    /// Base Fun change; ReactToNightFX doubles or halves it according to traits.
    /// </summary>
    [Tunable]
    [TunableComment("Range:  -100 - 100  Description:  Fun bonus for seeing nighttime vfx.")]
    private static float kNightFXFunMotiveBonus = 20f;

    /// <summary>
    /// Read when each well's Line is constructed, so it sets the queue size only for wells created
    /// after a change.
    /// </summary>
    [Tunable]
    [TunableComment("Number of sims able to wait in line")]
    private static int kMaximumNumberOfSimsInLine = 3;
    /// <summary>
    /// Sim minutes RouteToWell waits in line before it gives up and returns false.
    /// </summary>
    [Tunable]
    [TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
    protected static float kTimeToWaitInLine = 15f;



    public uint ID
    {
        get { return kObjectIdentifier; }
    }

    public uint SetObjectID
    {
        get { return kSetIdentifier; }
    }

    /// <summary>
    /// Inventory item given by the wealth wish and by StealCoins; while a Sim carries one, the buff
    /// kGuidSeeingAcesStore stays on them.
    /// </summary>
    [RuntimeExport]
    public class LuckyCoin : GameObject
    {
        protected const ulong kGuidSeeingAcesStore = 11132721365296021518ul;

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Registers the coin as a Sim inventory item and wires the add, remove and can-add
            // callbacks that control the buff.
            this.AddComponent<ItemComponent>(new object[] { Sims3.Gameplay.ObjectComponents.ItemComponent.SimInventoryItem });
            this.ItemComp.OnAddToInventoryEvent += new Sims3.Gameplay.ObjectComponents.ItemComponent.OnAddToInventoryCallback(this.OnAddToInventoryEvent);
            this.ItemComp.OnRemoveFromInventoryEvent += new Sims3.Gameplay.ObjectComponents.ItemComponent.OnRemoveFromInventoryCallback(this.OnRemoveFromInventoryEvent);
            base.ItemComp.CanAddToInventoryDelegate = new Sims3.Gameplay.ObjectComponents.ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
        }

        /// <summary>
        /// Refuses inventories whose owner is a Sim aged child or younger. Inventories not owned by
        /// a Sim accept the coin.
        /// </summary>
        public bool CanAddToInventory(Inventory inventory)
        {
            Sim sim = inventory.Owner as Sim;
            return !(sim != null && sim.SimDescription.ChildOrBelow);
        }

        /// <summary>
        /// Adds the buff to the owning Sim; the add event on an inventory with no Sim owner does
        /// nothing.
        /// </summary>
        private void OnAddToInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            if (objAdded is LuckyCoin)
            {
                Sim sim = inventory.Owner as Sim;
                if (sim != null)
                {
                    sim.BuffManager.AddElement(kGuidSeeingAcesStore, Origin.None);
                }
            }
        }

        private void OnRemoveFromInventoryEvent(IGameObject objAdded, Inventory inventory)
        {
            // Removes the buff only when ContainsType no longer reports a LuckyCoin. A Sim
            // carrying two coins who drops one keeps the buff.
            if (objAdded is LuckyCoin && !inventory.ContainsType(typeof(LuckyCoin), 1))
            {
                Sim sim = inventory.Owner as Sim;
                if (sim != null)
                {
                    sim.BuffManager.RemoveElement(kGuidSeeingAcesStore);
                }
            }
        }

        /// <summary>
        /// Empty override that replaces the base daily value update, so the coin's value is not
        /// adjusted by it.
        /// </summary>
        public override void AppreciateDepreciateDailyUpdate()
        {
        }
    }

    /// <summary>
    /// Buff whose instances run a repeating alarm that makes the Sim admire themselves and change
    /// clothes. OnAddition starts the alarm and OnRemoval stops it.
    /// </summary>
    public class OwnBiggestFan : Buff
    {
        public class BuffInstanceBiggestFan : BuffInstance
        {
            private const float kCallbackRandomness = 30f;
            private AlarmHandle mPotionRepeatingAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// Filled in by OnAddition before the alarm starts; PotionCallback and
            /// StartRepeatingAlarm both read it.
            /// </summary>
            public Sim mAffectedSim = null;

            public BuffInstanceBiggestFan()
            { }

            public BuffInstanceBiggestFan(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// A clone copies only the base buff fields. The affected Sim and the alarm handle stay
            /// empty until OnAddition runs on the new instance.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBiggestFan(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Alarm callback that skips sleeping or working Sims. It gathers every Mirror and
            /// Dresser on the Sim's current lot, picks one at random and queues a matching
            /// interaction next at UserDirected priority. After that the Sim strikes a proud pose.
            /// </summary>
            private void PotionCallback()
            {
                if (mAffectedSim.IsSleeping || mAffectedSim.IsAtWork)
                {
                    return;
                }

                List<Sims3.Gameplay.Interfaces.IGameObject> objects = new List<IGameObject>();
                objects.AddRange(Queries.GetObjects<Mirror>(mAffectedSim.LotCurrent));
                objects.AddRange(Queries.GetObjects<Dresser>(mAffectedSim.LotCurrent));
                // Tracks whether a dresser interaction was queued; in that case the dresser picks
                // the outfit, so the direct outfit switch at the end is skipped.
                bool insideDresser = false;
                if (objects.Count != 0)
                {
                    Sims3.Gameplay.Interfaces.IGameObject interactionObj = RandomUtil.GetRandomObjectFromList(objects);
                    List<InteractionObjectPair> interactionObjs = interactionObj.GetAllInteractionsForActor(mAffectedSim);
                    InteractionObjectPair mirrorInteractingObj = null;
                    // Each match overwrites the previous one, so the last pair whose text contains
                    // "CheckSelfOutInMirror" or "Change" is the one used.
                    foreach (InteractionObjectPair iOP in interactionObjs)
                    {
                        if (iOP.ToString().Contains("CheckSelfOutInMirror") || iOP.ToString().Contains("Change"))
                        {
                            mirrorInteractingObj = iOP;
                        }
                    }
                    InteractionInstance clothingChange = mirrorInteractingObj.InteractionDefinition.CreateInstance(interactionObj, mAffectedSim, mAffectedSim.InheritedPriority(), false, true);
                    if (interactionObj is Dresser)
                    {
                        insideDresser = true;
                        // Gives the dresser interaction an outfit key from a random category other
                        // than the one the Sim is wearing.
                        clothingChange.SelectedObjects = new List<object>() { mAffectedSim.ChooseValidKeyForRandomOutfitCategoryOtherThanCurrent() };
                    }
                    clothingChange.SetPriority(InteractionPriorityLevel.UserDirected);
                    mAffectedSim.InteractionQueue.AddNext(clothingChange);
                }

                this.mAffectedSim.PlayReaction(ReactionTypes.StandProud, ReactionSpeed.Immediate);
                if (!insideDresser)
                {
                    // With no dresser involved (a mirror, or no objects found), the Sim is pushed
                    // straight into a random non-current outfit category, starting from Everyday.
                    this.mAffectedSim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoHome, GetClothingStyle());
                }
            }

            private Sims3.SimIFace.CAS.OutfitCategories GetClothingStyle()
            {
                return this.mAffectedSim.ChooseRandomOutfitCategoryOtherThanCurrent(OutfitCategories.Everyday);
            }

            /// <summary>
            /// Starting creates the alarm and shows the notification only when no alarm exists yet,
            /// so a second start does nothing. Stopping removes the alarm and resets the handle so
            /// a later start can create a new one. The notification text is built on both paths but
            /// shown only when starting.
            /// </summary>
            internal void StartRepeatingAlarm(bool startAlarm)
            {
                string sTNSLocalKey = LocalizeString(this.mAffectedSim.IsFemale, "CallbackBiggestFan", this.mAffectedSim);
                if (startAlarm)
                {
                    if (mPotionRepeatingAlarm == AlarmHandle.kInvalidHandle)
                    {
                        mAffectedSim.ShowTNSIfSelectable(sTNSLocalKey, StyledNotification.NotificationStyle.kGameMessagePositive);
                        // The first callback fires after zero minutes, then repeats every
                        // kBiggestFanRepeatTime minutes. The alarm is marked AlwaysPersisted.
                        mPotionRepeatingAlarm = mAffectedSim.AddAlarmRepeating(0f, TimeUnit.Minutes, PotionCallback, kBiggestFanRepeatTime, TimeUnit.Minutes, "Enchantment Alarm", AlarmType.AlwaysPersisted);
                    }
                }
                else if (mPotionRepeatingAlarm != AlarmHandle.kInvalidHandle)
                {
                    this.mAffectedSim.RemoveAlarm(mPotionRepeatingAlarm);
                    mPotionRepeatingAlarm = AlarmHandle.kInvalidHandle;
                }
            }
        }

        public OwnBiggestFan(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Binds the instance to the BuffManager's Sim before starting the alarm, because the
            // alarm callback depends on that Sim.
            BuffInstanceBiggestFan obj = bi as BuffInstanceBiggestFan;
            obj.mAffectedSim = bm.Actor;
            obj.StartRepeatingAlarm(true);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceBiggestFan obj = bi as BuffInstanceBiggestFan;
            obj.StartRepeatingAlarm(false);
        }

        public override BuffInstance CreateBuffInstance()
        {
            // Creates the custom instance type so the alarm state lives on each buff instance, not
            // on the shared Buff.
            return new BuffInstanceBiggestFan(this, this.BuffGuid, base.EffectValue, TimeoutSimMinutes);
        }
    }

    /// <summary>
    /// Love wish. After a successful roll, Sims older than children may have a frog become a new
    /// townie Sim who flirts with them and gets a crush relationship. Everyone else gets the
    /// frog-kiss failure buff.
    /// </summary>
    private sealed class WishForLove : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, WishForLove>
        {
            /// <summary>
            /// Greys the option out with an insufficient-funds tooltip when family funds are
            /// exactly zero, since each wish costs one unit. The four money-based wishes share this
            /// test.
            /// </summary>
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                GreyedOutTooltipCallback tooltip;
                if (a.FamilyFunds == 0)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "InsufficientFunds", a); });
                    return false;
                }
                else { return true; }
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "Love");
            }

            /// <summary>
            /// Places the option under a localized "Wish For…" submenu, shared with the other wish
            /// interactions.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { WishingWell.LocalizeString(isFemale, "WishFor") + Localization.Ellipsis };
            }
        }

        /// <summary>
        /// Shared wish sequence: queue and route, enter the state machine, charge one unit, stamp
        /// the wish time, loop makeWish until kWishingTime, then roll IsNothingSpecial before the
        /// outcome. The value returned is whether the loop finished, not whether the wish
        /// succeeded.
        /// </summary>
        protected override bool Run()
        {
            // A line timeout or a blocked slot ends the interaction here, before any money is
            // spent or the wish time is recorded.
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            // Charged before the loop, so a wish cancelled partway through has still cost its
            // coin.
            Actor.ModifyFunds(-1);
            Target.mLastWishMade = SimClock.CurrentTime();
            base.AnimateSim("makeWish");
            // DoLoop keeps calling WishingCallback until an exit reason is added; complete
            // reflects how the loop ended and is passed to EndCommodityUpdates and returned.
            bool complete = base.DoLoop(ExitReason.Default, new InsideLoopFunction(WishingCallback), mCurrentStateMachine);
            // The failure roll happens after the loop, so even a loop cancelled early still rolls
            // for an outcome.
            if (WishingWell.IsNothingSpecial(Actor))
            {
                base.AnimateSim("Exit");
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "NothingSpecialHappens", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                base.AnimateSim("Love");
                // The frog turns into a Sim at kLoveFrogTurnsToSim percent for Sims older than
                // children.
                bool frogTurnsIntoSim = !Actor.SimDescription.ChildOrBelow && RandomUtil.RandomChance(WishingWell.kLoveFrogTurnsToSim);
                if (!frogTurnsIntoSim)
                {
                    base.AnimateSim("LoveFail");
                    Actor.BuffManager.AddElement(BuffNames.KissingFrog, Origin.FromSocialization);
                    Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "KissFailed", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                }
                else
                {
                    // Returns null only when Genetics.MakeSim fails; in that case no frog Sim
                    // appears and no buff is added.
                    SimDescription potentialRomance = CreateRomanticInterest(Actor);
                    if (potentialRomance != null)
                    {
                        // Spawns the new Sim at the frog slot so it appears from the well, then
                        // forces a Flirt social toward the wisher.
                        Sim newFrogSim = potentialRomance.Instantiate(Target.GetSlotPosition(WishingWell.LoveFrogSlot));
                        Sim.ForceSocial(newFrogSim, Actor, "Flirt", InteractionPriorityLevel.HigherUserInitiated, false, false, true);
                        KissRomanticInterest(Actor, newFrogSim);
                        base.AnimateSim("Exit");
                        Actor.BuffManager.AddElement(WishingWell.kGuidKissedAFrogStore, Origin.None);
                    }
                }
            }
            EndCommodityUpdates(complete);
            StandardExit();
            return complete;
        }

        /// <summary>
        /// Adds a Finished exit reason once the loop has run kWishingTime minutes; each wish
        /// interaction has an identical copy of this callback.
        /// </summary>
        private void WishingCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            if (ld.mLifeTime >= WishingWell.kWishingTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        /// <summary>
        /// Builds a romantic candidate. The age is chosen from young adult, adult or elder, and a
        /// teen wisher always gets a teen. The gender comes from a coin flip, switched once if the
        /// wisher is opposed to romance with that gender. The new Sim gets random traits and names
        /// for the current world and joins a random townie household, or the NPC household when
        /// none is available.
        /// </summary>
        public SimDescription CreateRomanticInterest(Sim actor)
        {
            CASAgeGenderFlags[] possibleAges = new CASAgeGenderFlags[] { CASAgeGenderFlags.YoungAdult, CASAgeGenderFlags.Adult, CASAgeGenderFlags.Elder };
            CASAgeGenderFlags desiredAge = RandomUtil.GetRandomObjectFromList(possibleAges);
            if (actor.SimDescription.Age == CASAgeGenderFlags.Teen)
            {
                desiredAge = CASAgeGenderFlags.Teen;
            }
            CASAgeGenderFlags desiredGender = (RandomUtil.CoinFlip()) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
            if (!actor.SimDescription.NotOpposedToRomanceWithGender(desiredGender))
            {
                // The switched gender is used without a second NotOpposedToRomanceWithGender
                // check.
                desiredGender = (desiredGender == CASAgeGenderFlags.Male ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);
            }
            SimDescription frogSim = Genetics.MakeSim(desiredAge, desiredGender, GameUtils.GetCurrentWorld(), uint.MaxValue);
            if (frogSim == null)
            {
                return null;
            }
            Genetics.AssignRandomTraits(frogSim);
            List<Household> townieHouseholds = Household.GetTownieHouseholds();
            if (townieHouseholds.Count > 0)
            {
                Household frogHousehold = RandomUtil.GetRandomObjectFromList(townieHouseholds);
                if (frogHousehold != null)
                {
                    frogHousehold.Add(frogSim);
                }
            }
            // Fallback for no townie households, and for a household Add that did not attach the
            // Sim.
            if (frogSim.Household == null)
            {
                Household.NpcHousehold.Add(frogSim);
            }
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            frogSim.FirstName = SimUtils.GetRandomGivenName(frogSim.IsMale, currentWorld);
            frogSim.LastName = SimUtils.GetRandomFamilyName(currentWorld);
            return frogSim;
        }

        /// <summary>
        /// Simulates a kiss. It forces the relationship to Crush, applies amorous social feedback
        /// to both Sims and sends a kSocialKiss event. It grants FirstKiss to either Sim who had
        /// not been kissed before, and gives both Sims the Falling buff if either one is a Hopeless
        /// Romantic.
        /// </summary>
        private static void KissRomanticInterest(Sim actor, Sim simTarget)
        {
            Relationship relationship = actor.GetRelationship(simTarget, true);
            relationship.LTR.ForceChangeState(LongTermRelationshipTypes.Crush);
            SocialComponent.SetSocialFeedbackForActorAndTarget(CommodityTypes.Amorous, actor, simTarget, true, 0, LongTermRelationshipTypes.None, LongTermRelationshipTypes.None);
            // First-kiss flags are read before the kiss event is sent, so the checks below use
            // each Sim's state from before this kiss.
            bool flag = actor.SimDescription.HadFirstKiss;
            bool flag2 = simTarget.SimDescription.HadFirstKiss;
            EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialKiss, actor, simTarget, "Kiss", false, true, false, CommodityTypes.Undefined));
            if (!flag)
            {
                actor.BuffManager.AddElement(BuffNames.FirstKiss, Origin.FromSocialization);
                actor.SimDescription.SetFirstKiss(simTarget.SimDescription);
            }
            if (!flag2)
            {
                simTarget.BuffManager.AddElement(BuffNames.FirstKiss, Origin.FromSocialization);
                simTarget.SimDescription.SetFirstKiss(actor.SimDescription);
            }
            if (simTarget.TraitManager.HasElement(TraitNames.HopelessRomantic) || actor.TraitManager.HasElement(TraitNames.HopelessRomantic))
            {
                simTarget.BuffManager.AddElement(BuffNames.Falling, Origin.None);
                actor.BuffManager.AddElement(BuffNames.Falling, Origin.None);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }

    /// <summary>
    /// Wealth wish. After a successful roll, a weighted pick chooses a car, a gem, a lucky coin, a
    /// money rain, or a throwback that refunds the coin.
    /// </summary>
    private sealed class WishForWealth : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, WishForWealth>
        {
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                GreyedOutTooltipCallback tooltip;
                if (a.FamilyFunds == 0)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "InsufficientFunds", a); });
                    return false;
                }
                else { return true; }
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "Wealth");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { WishingWell.LocalizeString(isFemale, "WishFor") + Localization.Ellipsis };
            }
        }

        /// <summary>
        /// Member order matches the weights array built in Run; GetWeightedIndex returns an array
        /// index that is cast directly to this enum.
        /// </summary>
        private enum WealthVariety
        {
            Car,
            Gem,
            LuckyCoin,
            RainMoney,
            Throwback
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            Actor.ModifyFunds(-1);
            Target.mLastWishMade = SimClock.CurrentTime();
            base.AnimateSim("makeWish");
            bool complete = base.DoLoop(ExitReason.Default, new InsideLoopFunction(WishingCallback), mCurrentStateMachine);
            if (WishingWell.IsNothingSpecial(Actor))
            {
                base.AnimateSim("Exit");
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "NothingSpecialHappens", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                // Keep this order in step with WealthVariety; reordering either one without the
                // other hands out the wrong prize for each weight.
                float[] weights = new float[] { 
                    WishingWell.kWealthCar,
                    WishingWell.kWealthGem, 
                    WishingWell.kWealthLuckyCoin,
                    WishingWell.kWealthRain, 
                    WishingWell.kWealthThrowBack
                };
                WealthVariety selectedVariety = (WealthVariety)RandomUtil.GetWeightedIndex(weights);
                switch (selectedVariety)
                {
                    case WealthVariety.Car:
                        // The three pickup outcomes share the WealthPickUp state and use different
                        // values of the pickUp parameter to pick the animation variant.
                        base.SetParameter("pickUp", SkillLevel.Piano3);
                        base.AnimateSim("WealthPickUp");
                        GiveACar(Actor);
                        break;
                    case WealthVariety.Gem:
                        base.SetParameter("pickUp", SkillLevel.Saxaphone2);
                        base.AnimateSim("WealthPickUp");
                        GiveAGem(Actor);
                        break;
                    case WealthVariety.LuckyCoin:
                        base.SetParameter("pickUp", SkillLevel.Piano2);
                        base.AnimateSim("WealthPickUp");
                        GiveLuckyCoin(Actor);
                        break;
                    case WealthVariety.RainMoney:
                        base.AnimateSim("WealthRain");
                        // Adds between kWealthRainMin and kWealthRainMax to family funds, with no
                        // notification.
                        int rainAmount = RandomUtil.GetInt(WishingWell.kWealthRainMin, WishingWell.kWealthRainMax);
                        Actor.ModifyFunds(rainAmount);
                        break;
                    case WealthVariety.Throwback:
                        base.AnimateSim("WealthFail");
                        // Gives back the coin paid at the start, so this outcome leaves funds
                        // where they were before the wish.
                        Actor.ModifyFunds(1);
                        Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "PixieThrowsMoneyBack", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
                        break;
                }
                base.AnimateSim("Exit");
            }
            EndCommodityUpdates(complete);
            StandardExit();
            return complete;
        }

        private void WishingCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            if (ld.mLifeTime >= WishingWell.kWishingTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        /// <summary>
        /// Creates a random vehicle out of the world and tries to put it in the Sim's inventory.
        /// The found-keys notification appears only when TryToAdd succeeds.
        /// </summary>
        public void GiveACar(Sim actor)
        {
            string carType = RandomUtil.GetRandomStringFromList(kWealthCarTypes);
            CarOwnable newCar = GlobalFunctions.CreateObjectOutOfWorld(carType) as CarOwnable;
            if (actor.Inventory.TryToAdd(newCar))
            {
                actor.ShowTNSIfSelectable(WishingWell.LocalizeString(actor.IsFemale, "FoundKeys", actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
        }

        public void GiveAGem(Sim actor)
        {
            // Makes a random gem object; its notification is shown only if the inventory accepts
            // it.
            IGameObject newGem = Sims3.Gameplay.Abstracts.RockGemMetalBase.Make(Sims3.Gameplay.Abstracts.RockGemMetalBase.GetRandomGem(), true);
            if (actor.Inventory.TryToAdd(newGem))
            {
                actor.ShowTNSIfSelectable(WishingWell.LocalizeString(actor.IsFemale, "FoundGem", actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
        }

        public void GiveLuckyCoin(Sim actor)
        {
            // Creates the lucky coin by instance name; once it is in a Sim inventory, LuckyCoin's
            // add callback applies the buff.
            IGameObject newLuckyCoin = GlobalFunctions.CreateObjectOutOfWorld("accessoryLuckyCoin", (ProductVersion)0xffffffff);
            if (actor.Inventory.TryToAdd(newLuckyCoin))
            {
                actor.ShowTNSIfSelectable(WishingWell.LocalizeString(actor.IsFemale, "FoundLuckyCoin", actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }

    /// <summary>
    /// Power wish. After a successful roll, the Sim gets either the biggest fan buff or a phone
    /// call that promotes them or offers jobs.
    /// </summary>
    private sealed class WishForPower : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, WishForPower>
        {
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                GreyedOutTooltipCallback tooltip;
                if (a.FamilyFunds == 0)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "InsufficientFunds", a); });
                    return false;
                }
                else { return true; }
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "Power");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { WishingWell.LocalizeString(isFemale, "WishFor") + Localization.Ellipsis };
            }
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            Actor.ModifyFunds(-1);
            Target.mLastWishMade = SimClock.CurrentTime();
            base.AnimateSim("makeWish");
            bool complete = base.DoLoop(ExitReason.Default, new InsideLoopFunction(WishingCallback), mCurrentStateMachine);
            if (WishingWell.IsNothingSpecial(Actor))
            {
                base.AnimateSim("Exit");
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "NothingSpecialHappens", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                // With the defaults, 60% go straight to the fan buff. The remaining 40% try a
                // promotion or a job offer, falling back to the fan buff when neither is possible.
                bool doBiggestFan = RandomUtil.RandomChance(WishingWell.kPowerChanceBiggestFan);

                if (!doBiggestFan)
                {
                    if (Actor.CareerManager.Occupation != null)
                    {
                        // Only a Sim below the top level of their occupation gets the promotion
                        // call; at the final level the wish becomes the fan buff.
                        if (!Actor.CareerManager.Occupation.IsFinalLevel)
                        {
                            base.AnimateSim("Power_Promotion");
                            PhoneService.PlaceCall(new CareerCall(Actor, PhoneCall.AnswerType.DoubleClick, DoPromotion), kPhoneCallTimeout);
                        }
                        else
                        {
                            doBiggestFan = true;
                        }
                    }
                    else
                    {
                        // Sims with no occupation get the job-offer call only if
                        // Career.FindJobTest allows it.
                        if (Career.FindJobTest(Actor))
                        {
                            PhoneService.PlaceCall(new CareerCall(Actor, PhoneCall.AnswerType.DoubleClick, DoFindJob), kPhoneCallTimeout);
                        }
                        else
                        {
                            doBiggestFan = true;
                        }
                    }
                }
                // Reached by the initial roll or by either fallback above.
                if (doBiggestFan == true)
                {
                    base.AnimateSim("Power_Fan");
                    Actor.BuffManager.AddElement(WishingWell.kGuidMyOwnBiggestFanStore, Origin.None);
                }
                base.AnimateSim("Exit");
            }
            EndCommodityUpdates(complete);
            StandardExit();
            return complete;
        }

        /// <summary>
        /// Runs when the call is answered or missed, since CareerCall calls the same action on
        /// both.
        /// </summary>
        private void DoPromotion()
        {
            Actor.CareerManager.Occupation.PromoteSim();
            Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "PowerPromotion", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
        }
        /// <summary>
        /// Tests again at call time because the Sim may have become unable to look for work between
        /// placing the call and handling it.
        /// </summary>
        private void DoFindJob()
        {
            if (Career.FindJobTest(Actor))
            {
                Career.ShowRandomJobs(Actor, Target.ObjectId, kFindJobNumJobsOpportunitiesPerDay, kFindJobNumMinutesBetweenOffer, Computer.RandomComputerSeed);
            }
        }

        private void WishingCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            if (ld.mLifeTime >= WishingWell.kWishingTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
        /// <summary>
        /// Phone call carrying the wished career action. Answering and missing both run the same
        /// delegate, so ignoring the call still applies it.
        /// </summary>
        private class CareerCall : SimPhoneCall
        {
            public delegate void CallAction();

            private PhoneCall.AnswerType mAnswerType;
            private CallAction mCallAction;

            public CareerCall(Sim target, PhoneCall.AnswerType answerType, CallAction callAction) :
                base(target)
            {
                mAnswerType = answerType;
                mCallAction = callAction;
            }

            /// <summary>
            /// Parameterless constructor with no action set; OnAnswered and OnMissed rely on the
            /// action given to the public constructor.
            /// </summary>
            private CareerCall() :
                base()
            {
            }

            public override PhoneCall.AnswerType GetAnswerType()
            {
                return mAnswerType;
            }

            protected override void OnAnswered()
            {
                mCallAction();
            }

            protected override void OnMissed()
            {
                mCallAction();
            }

        }
    }

    /// <summary>
    /// Happiness wish. After a successful roll, the Sim gets either the euphoric buff with large
    /// boosts to up to three random motives, or the happy-in-moment buff with smaller boosts to all
    /// of them.
    /// </summary>
    private sealed class WishForHappiness : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, WishForHappiness>
        {
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                GreyedOutTooltipCallback tooltip;
                if (a.FamilyFunds == 0)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "InsufficientFunds", a); });
                    return false;
                }
                else { return true; }
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "Happiness");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { WishingWell.LocalizeString(isFemale, "WishFor") + Localization.Ellipsis };
            }
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            Actor.ModifyFunds(-1);
            Target.mLastWishMade = SimClock.CurrentTime();
            base.AnimateSim("makeWish");
            bool complete = base.DoLoop(ExitReason.Default, new InsideLoopFunction(WishingCallback), mCurrentStateMachine);
            if (WishingWell.IsNothingSpecial(Actor))
            {
                base.AnimateSim("Exit");
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "NothingSpecialHappens", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                // Collects only the listed motives this Sim has, so Sims whose motive set differs
                // from a standard human's only get boosts to the ones they have.
                List<CommodityKind> activeMotives = new List<CommodityKind>(6);
                CommodityKind[] commodities = new CommodityKind[] {
                    CommodityKind.Hunger,
                    CommodityKind.Energy,
                    CommodityKind.Fun,
                    CommodityKind.Bladder,
                    CommodityKind.Hygiene,
                    CommodityKind.Social,
                    CommodityKind.LotSpecificCommodity21
                };
                foreach (CommodityKind commodity in commodities)
                {
                    if (Actor.Motives.HasMotive(commodity))
                    {
                        activeMotives.Add(commodity);
                    }
                }
                // Shuffles so the euphoric branch, which boosts only the first three entries,
                // boosts a random three.
                RandomUtil.RandomizeListOfObjects(activeMotives);
                bool euphoric = RandomUtil.RandomChance(WishingWell.kHappinessEuphoric);
                if (euphoric)
                {
                    base.AnimateSim("Happiness_Euphoric");
                    Actor.BuffManager.AddElement(WishingWell.kGuidEuphoricStore, Origin.None);
                    Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "Euphoric", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                    // The bounds check handles Sims with fewer than three matching motives; with
                    // two, only those two are boosted.
                    for (int ii = 0; ii < 3; ii++)
                    {
                        if (activeMotives.Count > ii)
                        {
                            Actor.Motives.ChangeValue(activeMotives[ii], WishingWell.kHappinessEuphoricEffect);
                        }
                    }
                }
                else
                {
                    base.AnimateSim("Happiness_Happy");
                    Actor.BuffManager.AddElement(WishingWell.kGuidHappyInMomentStore, Origin.None);
                    Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "HappyInMoment", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                    for (int ii = 0; ii < activeMotives.Count; ii++)
                    {
                        Actor.Motives.ChangeValue(activeMotives[ii], WishingWell.kHappinessInMomentEffect);
                    }
                }
                base.AnimateSim("Exit");
            }
            EndCommodityUpdates(complete);
            StandardExit();
            return complete;
        }

        private void WishingCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            if (ld.mLifeTime >= WishingWell.kWishingTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }

    /// <summary>
    /// Fishing in the well. A state-machine loop draws a weighted catch every 30–60 Sim minutes
    /// until the Sim stops: nothing, a fish added to inventory, or a gnome in place of a treasure
    /// box. Progress appears through an indefinite stage and a fishing-skill stage.
    /// </summary>
    private sealed class FishHere : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        /// <summary>
        /// Loop lifetime, in minutes, at which the next catch is drawn; it grows by a new random
        /// interval after each catch.
        /// </summary>
        private float mLoopLengthForNextFish;
        /// <summary>
        /// Fishing line and bobber effects created in Run and disposed in Cleanup.
        /// </summary>
        public VisualEffect mFishingLineVfx;
        public VisualEffect mBobberVfx;
        private Stage mIndefiniteStage;

        [Tunable]
        [TunableComment("Average time to fish before finding something in minutes")]
        private static float kFishAvgTimeBetweenFish = 45f;
        [Tunable]
        [TunableComment("Deviation from average time in minutes")]
        private static float kFishDevTimeBetweenFish = 15f;
        /// <summary>
        /// Probability on a 0–1 scale, passed to RandomChance01 when the Invalid entry is drawn.
        /// </summary>
        [TunableComment("Chance your Sim will play the reel in animation and catch nothing.")]
        public static float kChanceOfPlayingLostFishAnim = 0.5f;

        /// <summary>
        /// Parallel to kFishStockedInPondWeights: index i of the weights is the weight of entry i
        /// here. Both arrays hold 23 entries and must stay the same length and order.
        /// </summary>
        [TunableComment("")]
        [Tunable]
        public static FishType[] kFishStockedInPond = new FishType[]
		{
			FishType.Invalid,
			FishType.EPSharkFathomStealthHunter,
			FishType.FanBetta,
			FishType.BlueTang,
			FishType.Clownfish,
			FishType.Crab,
			FishType.Guppy,
			FishType.Neon,
			FishType.Osteo,
			FishType.Pilchard,
			FishType.Stone,
			FishType.Tetra,
			FishType.Carp,
			FishType.Salmon,
			FishType.Koi,
			FishType.Shark,
			FishType.Tennis,
			FishType.Bubble,
			FishType.Flashlight,
			FishType.Rain,
			FishType.Flower,
			FishType.Hypno,
			FishType.Treasure

		};
        /// <summary>
        /// The weights total 180. Shark (index 15) wins 50/180, about 28%. Invalid wins 20/180,
        /// about 11%, and half of those play CatchNothing with the default chance. Treasure, the
        /// last entry, wins 5/180.
        /// </summary>
        [TunableComment("")]
        [Tunable]
        public static float[] kFishStockedInPondWeights = new float[]
		{
			20f,
			10f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			50f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f,
			5f
		};
        /// <summary>
        /// Parallel arrays filled by the static constructor: the gnome at index i needs the product
        /// version at index i installed.
        /// </summary>
        private static string[] kGnomeList;
        private static ProductVersion[] kGnomeProductVersions;

        /// <summary>
        /// Queues and routes like the wishes, plays the well's Fish state, then enters the Fishing
        /// state machine with trait interests, the line aimed at the splash slot and the bobber
        /// placed there. The Sim records river water in the fishing skill, fishes without bait and
        /// is registered for group talk for the length of the loop.
        /// </summary>
        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            base.AnimateSim("Fish");
            EnterStateMachine("Fishing", "Enter", "x");
            mCurrentStateMachine.AddInterest(TraitNames.Nerd);
            mCurrentStateMachine.AddInterest(TraitNames.LotsOfPatience);
            mCurrentStateMachine.AddInterest(TraitNames.Insane);
            mFishingLineVfx = VisualEffect.Create("fishingLine");
            mFishingLineVfx.SetAttractorLocation(Target.GetSlotPosition(SplashSlot), 1f);
            mCurrentStateMachine.SetEffectActor("fishingLine", mFishingLineVfx);
            mBobberVfx = VisualEffect.Create("fishingBobber");
            mBobberVfx.SetPosAndOrient(Target.GetSlotPosition(SplashSlot), Vector3.UnitZ, Vector3.UnitY);
            mCurrentStateMachine.SetEffectActor("fishingBobber", mBobberVfx);
            // The bobber effect stays idle until the animation raises script event 200, which
            // calls StartBobber.
            base.AddPersistentScriptEventHandler(200u, new SacsEventHandler(this.StartBobber));
            base.StandardEntry();
            WaterTypes waterType = WaterTypes.River;

            // AddElement is used instead of GetSkill so a Sim without the skill gains it before
            // the skill level parameter is read.
            Fishing fishingSkill = Actor.SkillManager.AddElement(SkillNames.Fishing) as Fishing;
            fishingSkill.TypesOfWaterFishedIn |= waterType;
            base.BeginCommodityUpdates();
            base.StartStages();
            // With the defaults this gives 30 to 60 minutes; for example, 45 plus a roll of −5
            // means the first catch is drawn once the loop lifetime passes 40.
            mLoopLengthForNextFish = kFishAvgTimeBetweenFish + RandomUtil.GetFloat(-kFishDevTimeBetweenFish, kFishDevTimeBetweenFish);
            mCurrentStateMachine.SetParameter("skillLevel", fishingSkill.GetSkillLevelParameterForJazzGraph());
            // Clears any bait info on the skill before the loop starts; CreateFish is also passed
            // a null bait.
            fishingSkill.mBaitInfo = null;
            AnimateSim("Fish");
            Actor.RegisterGroupTalk();
            bool b = DoLoop(ExitReason.Default, new InsideLoopFunction(this.LoopFunc), mCurrentStateMachine);
            Actor.UnregisterGroupTalk();
            AnimateSim("Exit");
            StandardExit();
            EndCommodityUpdates(b);
            return b;
        }

        public override void Cleanup()
        {
            if (mFishingLineVfx != null)
            {
                mFishingLineVfx.Dispose();
                mFishingLineVfx = null;
            }
            if (mBobberVfx != null)
            {
                mBobberVfx.Dispose();
                mBobberVfx = null;
            }
            base.Cleanup();
        }

        //this chooses the prize found in a box.
        private IGameObject GetRareItem()
        {
            // Picks a random gnome, repeating the draw until it lands on one whose product version
            // is installed. It then creates that gnome out of the world and returns it, or
            // destroys the result and returns null when creation produced a FailureObject.
            IGameObject gnome = null;
            string gnomeName = string.Empty;
            ProductVersion version = (ProductVersion)(0);
            int index;
            do
            {
                index = RandomUtil.GetInt(kGnomeList.Length - 1);
                gnomeName = kGnomeList[index];
                version = kGnomeProductVersions[index];
            }
            while (!GameUtils.IsInstalled(version));
            gnome = GlobalFunctions.CreateObjectOutOfWorld(gnomeName, version);
            if (gnome is FailureObject)
            {
                gnome.Destroy();
            }
            else
            {
                return gnome;
            }
            return null;
        }
        /// <summary>
        /// Called on every loop tick. It sends a FishingLoopEvent and lets the Sim chat or sing,
        /// then draws a catch once the lifetime passes mLoopLengthForNextFish. Nothing else happens
        /// on ticks before that.
        /// </summary>
        private void LoopFunc(Sims3.SimIFace.StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            WaterTypes waterType = WaterTypes.River;
            EventTracker.SendEvent(new FishingLoopEvent(EventTypeId.FishingLoop, Actor, waterType, ld.mLifeTime));
            Actor.TryGroupTalk();
            Actor.TrySinging();
            Fishing fishingSkill = Actor.SkillManager.GetSkill<Fishing>(SkillNames.Fishing);
            if (ld.mLifeTime > mLoopLengthForNextFish)
            {
                // Schedules the next catch from the old threshold, not from the current time. For
                // example, thresholds of 40 then 40 + 52 = 92 stay near the intended spacing even
                // when a tick overshoots.
                mLoopLengthForNextFish += kFishAvgTimeBetweenFish + RandomUtil.GetFloat(-kFishDevTimeBetweenFish, kFishDevTimeBetweenFish);
                int index = RandomUtil.GetWeightedIndex(kFishStockedInPondWeights);
                FishType type = kFishStockedInPond[index];

                string titleKey = null;
                IGameObject lockbox;
                bool good;
                int fishingReaction;
                string reelSpeech;
                Fish newFish;
                StyledNotification.Format notification;
                switch (type)
                {
                    case FishType.Invalid:
                        // When the animation is skipped this returns early, so the Fish
                        // re-animation below is also skipped; the next threshold is already set
                        // either way.
                        bool playAnimation = RandomUtil.RandomChance01(FishHere.kChanceOfPlayingLostFishAnim);
                        if (!playAnimation)
                        {
                            return;
                        }
                        AnimateSim("CatchNothing");
                        break;
                    case FishType.Treasure:
                        // A treasure draw yields a gnome from GetRareItem, not a fish; when no
                        // gnome could be made the tick ends without any animation.
                        lockbox = this.GetRareItem();
                        if (lockbox == null)
                        {
                            return;
                        }
                        good = true;
                        // Unlucky Sims flip the reaction, so they play CatchBoxSad. The gnome goes
                        // into inventory in both branches.
                        if (Actor.TraitManager.HasElement(TraitNames.Unlucky))
                        {
                            good = !good;
                        }
                        this.SetSplashAndDripEffects(EffectSize.Small);
                        if (good)
                        {
                            AnimateSim("CatchBoxHappy");
                            if (!Actor.Inventory.TryToAdd(lockbox))
                            {
                            }
                        }
                        else
                        {
                            AnimateSim("CatchBoxSad");
                            Actor.Inventory.TryToAdd(lockbox);
                        }
                        Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Fishing:CaughtBox", new object[]
                        {
                            Actor, 
                            lockbox
                        }), StyledNotification.NotificationStyle.kGameMessagePositive, lockbox.ObjectId, Actor.ObjectId);
                        break;
                    default:
                        // Builds the fish object, with no bait, along with the reaction value and
                        // optional speech that drive the animation and notification below.
                        newFish = Fish.CreateFish(type, Actor, fishingSkill, (IFishBait)null, out fishingReaction, out reelSpeech);
                        newFish.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Small);
                        base.SetActor("fish", newFish);
                        this.SetSplashAndDripEffects(newFish.EffectSize);
                        this.PlayFishCatchAnimation(fishingReaction);
                        if (reelSpeech != null)
                        {
                            notification = new StyledNotification.Format(reelSpeech, newFish.ObjectId, Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                            StyledNotification.Show(notification);
                        }
                        // titleKey is still null here, so the event carries no title key.
                        EventTracker.SendEvent(new CaughtFishEvent(EventTypeId.CaughtFish, Actor, newFish, titleKey));
                        Actor.Inventory.TryToAdd(newFish);
                        if (type == FishType.Shark)
                        {
                            Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(Actor.IsFemale, "LotsOfSharks", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                        }
                        break;
                }
                // Returns to the idle Fish state, with a refreshed skill level parameter, unless
                // the active stage reports completion.
                if (!base.ActiveStage.IsComplete(this))
                {
                    mCurrentStateMachine.SetParameter("skillLevel", fishingSkill.GetSkillLevelParameterForJazzGraph());
                    AnimateSim("Fish");
                }
                return;
            }
        }

        /// <summary>
        /// Defines two progress stages: an indefinite one and one tied to fishing skill gain
        /// through the SkillFishing commodity update.
        /// </summary>
        public override void ConfigureInteraction()
        {
            List<Stage> list = new List<Stage>();
            mIndefiniteStage = new IndefiniteStage(Localization.LocalizeString("Gameplay/Objects/Fishing:FishIndefiniteStage", new object[0]), true);
            list.Add(mIndefiniteStage);
            list.Add(new SkillStage(Localization.LocalizeString("Gameplay/Objects/Fishing:FishSkillStage", new object[0]), SkillNames.Fishing, Actor, GetCommodityUpdate(CommodityKind.SkillFishing), false, true));
            SetStages(list);
        }

        private float IndefiniteCompletion(InteractionInstance inst)
        {
            return 0f;
        }

        /// <summary>
        /// Chooses the catch animation. Gourmet Sims always look happy and gain Pampered when the
        /// reaction is positive. Anglers always look happy. A negative reaction is sad, except for
        /// Unlucky Sims, who look happy. Zero is neutral. A positive reaction is happy, except for
        /// Unlucky Sims, who look sad.
        /// </summary>
        private void PlayFishCatchAnimation(int reaction)
        {
            TraitManager traitManager = Actor.TraitManager;
            if (traitManager.HasElement(TraitNames.Gourmet))
            {
                if (reaction > 0)
                {
                    Actor.BuffManager.AddElement(BuffNames.Pampered, Origin.FromStoreObject);
                }
                base.AnimateSim("CatchHappy");
                return;
            }
            if (traitManager.HasElement(TraitNames.Angler))
            {
                base.AnimateSim("CatchHappy");
                return;
            }
            if (reaction < 0)
            {
                if (traitManager.HasElement(TraitNames.Unlucky))
                {
                    base.AnimateSim("CatchHappy");
                    return;
                }
                base.AnimateSim("CatchSad");
                return;
            }
            else
            {
                if (reaction == 0)
                {
                    base.AnimateSim("CatchNeutral");
                    return;
                }
                if (traitManager.HasElement(TraitNames.Unlucky))
                {
                    base.AnimateSim("CatchSad");
                    return;
                }
                base.AnimateSim("CatchHappy");
                return;
            }
        }

        /// <summary>
        /// Handler for script event 200 registered in Run; it starts the bobber effect created
        /// there.
        /// </summary>
        public void StartBobber(StateMachineClient sender, IEvent evt)
        {
            mBobberVfx.Start();
        }

        /// <summary>
        /// Maps the catch size to matching splash and drip effects; any size other than small,
        /// medium or large leaves the current effects unchanged.
        /// </summary>
        public void SetSplashAndDripEffects(EffectSize size)
        {
            switch (size)
            {
                case EffectSize.Small:
                    base.SetEffectActor("Splash", "fishReelInSplashSmall");
                    base.SetEffectActor("Drips", "fishReelInDripsSmall");
                    return;
                case EffectSize.Medium:
                    base.SetEffectActor("Splash", "fishReelInSplashMed");
                    base.SetEffectActor("Drips", "fishReelInDripsMed");
                    return;
                case EffectSize.Large:
                    base.SetEffectActor("Splash", "fishReelInSplashLarge");
                    base.SetEffectActor("Drips", "fishReelInDripsLarge");
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Fills the gnome parallel arrays, which both hold 11 entries; GetRareItem indexes the two
        /// arrays with one shared index.
        /// </summary>
        static FishHere()
        {
            kGnomeList = new string[]
		    {
			    "MagicGnome",
			    "MagicGnomeEgypt",
			    "MagicGnomeChina",
			    "MagicGnomeFrance",
			    "MagicGnomeInventor",
			    "MagicGnomeSculptor",
			    "MagicGnomeCelebrity",
			    "strayGnomeDog",
			    "strayGnomeCat",
			    "magicGnomeSinger",
			    "magicGnomeMagician"
		    };
            kGnomeProductVersions = new ProductVersion[]
		    {
			    ProductVersion.BaseGame,
			    ProductVersion.EP1,
			    ProductVersion.EP1,
			    ProductVersion.EP1,
			    ProductVersion.EP2,
			    ProductVersion.EP2,
			    ProductVersion.EP3,
			    ProductVersion.EP5,
			    ProductVersion.EP5,
			    ProductVersion.EP6,
			    ProductVersion.EP6
		    };
        }

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, FishHere>
        {
            /// <summary>
            /// Fishing here has no test conditions and is offered to every Sim.
            /// </summary>
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString("Gameplay/Objects/Fishing:Fish", new object[0]);
            }
        }
    }

    /// <summary>
    /// Coin-stealing attempt. It may give a lucky coin; otherwise the Sim gets wet, loses Hygiene
    /// and leaves a puddle.
    /// </summary>
    private sealed class StealCoins : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, StealCoins>
        {
            /// <summary>
            /// Kleptomaniac Sims are refused. For every other Sim, each branch ends by returning
            /// true, whatever mLastWishMade holds.
            /// </summary>
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a.HasTrait(TraitNames.Kleptomaniac))
                {
                    return false;
                }
                if (target.mLastWishMade != default(DateAndTime))
                {
                    if (target.mLastWishMade + new DateAndTime((int)kStealCoinsCooldownMinutes, 0) < SimClock.CurrentTime())
                    {
                        return true;
                    }
                }
                return true;
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "StealCoins", actor);
            }
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            // This interaction does not loop, so it always reports completion once routing
            // succeeds.
            bool complete = true;
            bool didStealCoin = RandomUtil.RandomChance(WishingWell.kStealLuckyCoin);
            if (didStealCoin)
            {
                IGameObject newCoin = GlobalFunctions.CreateObjectOutOfWorld("accessoryLuckyCoin", (ProductVersion)0xffffffff);
                // A FailureObject from creation is destroyed and counted as a failed theft, which
                // sends the Sim down the wet path.
                if (newCoin is FailureObject)
                {
                    newCoin.Destroy();
                    newCoin = null;
                    didStealCoin = false;
                }
                else
                {
                    base.AnimateSim("StealCoinExit");
                    // With a full inventory the new coin is destroyed, not left in the world, and
                    // the attempt counts as failed.
                    if (!Actor.Inventory.TryToAdd(newCoin))
                    {
                        newCoin.Destroy();
                        didStealCoin = false;
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "FoundCoin", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
                    }
                }
            }
            if (!didStealCoin)
            {
                // Checked first because not every Sim has a Hygiene motive.
                if (Actor.Motives.HasMotive(CommodityKind.Hygiene))
                {
                    Actor.Motives.ChangeValue(CommodityKind.Hygiene, WishingWell.kStealWetHygiene);
                }
                base.AnimateSim("StealCoinFailExit");
                Actor.BuffManager.AddElement(BuffNames.GotWet, Origin.None);
                Sims3.Gameplay.Controllers.PuddleManager.AddPuddle(Actor.Position);
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "GotWet", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
            }
            // Runs after either outcome, so Frankenstein Sims short out whether or not they got
            // the coin.
            if (Actor.SimDescription.IsFrankenstein)
            {
                OccultFrankenstein.PushFrankensteinShortOut(Actor);
            }
            EndCommodityUpdates(complete);
            StandardExit();
            return complete;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }

    /// <summary>
    /// Picks a hot spring other than this well and sends the cave-exploring event with it. Other
    /// handlers decide what that event does.
    /// </summary>
    private sealed class ExploreUndergroundCaves : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, ExploreUndergroundCaves>
        {
            /// <summary>
            /// Offered only while at least one matching hot spring exists somewhere in the world.
            /// </summary>
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                List<GameObject> hotsprings = ExploreUndergroundCaves.GetHotSprings(target);
                if (hotsprings.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "ExploreCaves", actor);
            }
        }

        /// <summary>
        /// Scans every object on every lot for an instance name containing "hotSpringClassic",
        /// leaving out the target itself. The full scan runs on each Test call and again in Run.
        /// </summary>
        private static List<GameObject> GetHotSprings(IGameObject target)
        {
            List<GameObject> hotsprings = new List<GameObject>();
            foreach (Lot lot in LotManager.AllLots)
            {
                GameObject[] objects = Queries.GetObjects<GameObject>(lot);
                if (objects.Length > 0)
                {
                    foreach (GameObject gameObject in objects)
                    {
                        if (gameObject.ObjectInstanceName.Contains("hotSpringClassic") && gameObject != target)
                        {
                            hotsprings.Add(gameObject);
                        }
                    }
                }
            }
            return hotsprings;
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            List<GameObject> hotsprings = GetHotSprings(Target);
            // Falls back to the well itself when the list is empty at run time, which can happen
            // if the last hot spring disappears between Test and Run.
            IGameObject hotspring = Target;
            if (hotsprings.Count > 0)
            {
                hotspring = RandomUtil.GetRandomObjectFromList(hotsprings);
            }
            EventTracker.SendEvent((EventTypeId)kExploreCavesEventId, Actor, hotspring);

            return true;
        }
    }

    public WishingWell()
    {
    }

    public override void OnCreation()
    {
        base.OnCreation();
    }

    public override void OnLoad()
    {
        base.OnLoad();
    }

    /// <summary>
    /// Registers all eight interactions and starts the effects alarm and the fountain. The alarm
    /// and fountain calls create nothing when their handles are already set.
    /// </summary>
    public override void OnStartup()
    {
        base.AddInteraction(WishingWell.StealCoins.Singleton);
        base.AddInteraction(FishHere.Singleton);
        base.AddInteraction(WishForLove.Singleton);
        base.AddInteraction(WishForWealth.Singleton);
        base.AddInteraction(WishForPower.Singleton);
        base.AddInteraction(WishForHappiness.Singleton);
        base.AddInteraction(WishForChild.Singleton);
        base.AddInteraction(ExploreUndergroundCaves.Singleton);
        AddEffectsTimer();
        StartFountainFX();
    }

    /// <summary>
    /// After the base reset, tears down the alarm and effects through Cleanup. OnStartup is what
    /// creates them again.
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
    /// Stops the effects alarm, which also removes the night effect and broadcaster, then the
    /// fountain and the buried-bundle effect; each step does nothing if its object is already gone.
    /// </summary>
    public void Cleanup()
    {
        RemoveEffectsTimer();
        StopFountainFX();
        StopBabyFX();
    }

    /// <summary>
    /// Waits up to kTimeToWaitInLine minutes in Line, then routes the actor to the given slot and
    /// checks that it is not in use. Either failure returns false, and every well interaction that
    /// needs a spot at the well calls this first.
    /// </summary>
    protected virtual bool RouteToWell(InteractionInstance instance, Slot routeSlot)
    {
        if (!Line.WaitForTurn(instance, this, SimQueue.WaitBehavior.Default, ExitReason.Default, WishingWell.kTimeToWaitInLine))
        {
            return false;
        }
        return instance.InstanceActor.RouteToSlotAndCheckInUse(this, routeSlot);
    }

    /// <summary>
    /// Household size gate for the child wish, counting pregnancies as members. For example, four
    /// members with one pregnancy counts as five, so the wish passes only 30% of the time.
    /// </summary>
    public static bool CanHaveChildren(Sim actor)
    {
        int memberCount = actor.Household.NumActorMembersCountingPregnancy;
        if (memberCount < 5)
        {
            return true;
        }
        if (memberCount == 5)
        {
            return RandomUtil.RandomChance(WishingWell.kChildOddsFiveInHousehold);
        }
        if (memberCount == 6)
        {
            return RandomUtil.RandomChance(WishingWell.kChildOddsSixInHousehold);
        }
        return false;
    }

    /// <summary>
    /// Returns true when any object on the well's current lot has an instance name containing
    /// "TreeOfProsperity"; StartNightVFX needs this before creating a night effect.
    /// </summary>
    private bool TreeOfProsperityInRange()
    {
        GameObject[] objects = LotCurrent.GetObjects<GameObject>();
        foreach (GameObject item in objects)
        {
            if (item.ObjectInstanceName.Contains("TreeOfProsperity"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Registers a repeating alarm every 10 Sim minutes that runs UpdateEnchantmentVFX. It is
    /// NeverPersisted, so the handle is only meaningful within the running session, and the guard
    /// prevents a second alarm.
    /// </summary>
    public void AddEffectsTimer()
    {
        if (mEnchantmentCooldown == AlarmHandle.kInvalidHandle)
        {
            mEnchantmentCooldown = AddAlarmRepeating(10f, TimeUnit.Minutes, UpdateEnchantmentVFX, "Cooldown Enchantment", AlarmType.NeverPersisted);
        }
    }

    /// <summary>
    /// Removes the alarm and also stops the night effect and its broadcaster, because without the
    /// alarm nothing else would turn them off.
    /// </summary>
    public void RemoveEffectsTimer()
    {
        if (mEnchantmentCooldown != AlarmHandle.kInvalidHandle)
        {
            RemoveAlarm(mEnchantmentCooldown);
            mEnchantmentCooldown = AlarmHandle.kInvalidHandle;
        }
        StopNightVFX();
    }

    /// <summary>
    /// Hours above kNightEffectsStart (19) start night effects, and hours above kNightEffectsStop
    /// (3) up to 19 stop them. Hours 0 to 3 match neither branch, so an effect started before
    /// midnight keeps running until the first tick after 3. Fog runs while the hour is strictly
    /// between 3 and 8.
    /// </summary>
    private void UpdateEnchantmentVFX()
    {
        DateAndTime now = SimClock.CurrentTime();
        if (now.Hour > kNightEffectsStart)
        {
            StartNightVFX();
        }
        else if (now.Hour > kNightEffectsStop)
        {
            StopNightVFX();
        }
        if (now.Hour > kMorningEffectsStart && now.Hour < kMorningEffectsStop)
        {
            StartFoggyFX();
        }
        else
        {
            StopFoggyFX();
        }
    }

    private void StartNightVFX()
    {
        bool broadcast = false;
        // Creates the effect only when none exists and a Tree of Prosperity is on the lot, so a
        // well without the tree never gets night effects or the broadcaster.
        if (mEnchantedEffect == null && TreeOfProsperityInRange())
        {
            string vfx = "";
            if (RandomUtil.RandomChance(kNightEffectPixies))
            {
                vfx = "store_wishingWell_pixies";
                broadcast = true;
            }
            else if (RandomUtil.RandomChance(kNightEffectFireflies))
            {
                vfx = "store_wishingWell_fireflies";
                broadcast = true;
            }
            // Parented to the enchanted-entities slot, so the effect follows the well.
            mEnchantedEffect = VisualEffect.Create(vfx);
            mEnchantedEffect.ParentTo(this, WishingWell.EnchantedEntitiesSlot);
            mEnchantedEffect.Start();
        }
        // The broadcaster starts only when pixies or fireflies were actually chosen during this
        // call.
        if (broadcast)
        {
            StartNightBroadcaster();
        }
    }

    private void StopNightVFX()
    {
        if (mEnchantedEffect != null)
        {
            mEnchantedEffect.Stop();
            mEnchantedEffect.Dispose();
            mEnchantedEffect = null;
        }
        StopNightBroadcaster();
    }

    //Night broadcaster is for the Fun reactions to the nighttime VFX, fun and positive reactions only.
    private void StartNightBroadcaster()
    {
        // Created once; later calls while it exists do nothing, and StopNightBroadcaster disposes
        // and clears it.
        if (mNightFxBroadcast == null)
        {
            this.mNightFxBroadcast = new ReactionBroadcaster(this, WishingWell.kNightFXBroadcastParams, new ReactionBroadcaster.BroadcastCallback(WishingWell.ReactToNightFX));
        }
    }

    private void StopNightBroadcaster()
    {
        if (mNightFxBroadcast != null)
        {
            mNightFxBroadcast.Dispose();
            mNightFxBroadcast = null;
        }
    }

    /// <summary>
    /// Broadcaster callback. The Sim reacts with kNightFXChanceToReact percent chance, gains Fun
    /// and plays one of three cheerful reactions. The base bonus of 20 becomes 40 for the first
    /// trait group or 10 for the second group. The first group is checked first, so a Sim with
    /// traits from both groups gets 40.
    /// </summary>
    private static void ReactToNightFX(Sim sim, ReactionBroadcaster broadcaster)
    {
        if (RandomUtil.RandomChance(WishingWell.kNightFXChanceToReact))
        {
            float fFunBonus = WishingWell.kNightFXFunMotiveBonus;
            if (sim.TraitManager.HasAnyElement(TraitNames.GeniusInvention, TraitNames.Childish, TraitNames.Joker, TraitNames.Nerd, TraitNames.Show, TraitNames.Trickster, TraitNames.Angler, TraitNames.Gourmet))
            {
                fFunBonus *= 2;
            }
            else if (sim.TraitManager.HasAnyElement(TraitNames.Appreciate_Antiques, TraitNames.Evil, TraitNames.Snob, TraitNames.Technophobe, TraitNames.Insane, TraitNames.Neurotic, TraitNames.Hydrophobic, TraitNames.Loner))
            {
                fFunBonus /= 2;
            }
            sim.Motives.ChangeValue(CommodityKind.Fun, fFunBonus);
            ReactionTypes[] reactions = new ReactionTypes[] { ReactionTypes.HappyReact, ReactionTypes.NiceCelebrationJigCelebrity, ReactionTypes.ReceiveGiftPositive };
            sim.PlayReaction(RandomUtil.GetRandomObjectFromList(reactions), sim, ReactionSpeed.ImmediateWithoutIntro);
        }
    }

    /// <summary>
    /// Started on startup and stopped only by Cleanup, so the fountain runs for the whole time the
    /// well exists.
    /// </summary>
    private void StartFountainFX()
    {
        if (mFountainEffect == null)
        {

            mFountainEffect = VisualEffect.Create("store_wishingWell_fountain");
            mFountainEffect.ParentTo(this, WishingWell.MistSlot);
            mFountainEffect.Start();
        }
    }

    private void StopFountainFX()
    {
        if (mFountainEffect != null)
        {
            mFountainEffect.Stop();
            mFountainEffect.Dispose();
            mFountainEffect = null;
        }
    }

    private void StartFoggyFX()
    {
        if (mFoggyEffect == null)
        {

            mFoggyEffect = VisualEffect.Create("store_wishingWell_mist");
            mFoggyEffect.ParentTo(this, WishingWell.MistSlot);
            mFoggyEffect.Start();
        }
    }

    private void StopFoggyFX()
    {
        if (mFoggyEffect != null)
        {
            mFoggyEffect.Stop();
            mFoggyEffect.Dispose();
            mFoggyEffect = null;
        }
    }

    /// <summary>
    /// Triggered by script event 900 during WishForChild and stopped in that interaction's Cleanup
    /// and in the well's Cleanup.
    /// </summary>
    private void StartBabyFX()
    {
        if (mBabyEffect == null)
        {

            mBabyEffect = VisualEffect.Create("store_wishingWell_bundleGround");
            mBabyEffect.ParentTo(this, WishingWell.BuriedBabyBundleSlot);
            mBabyEffect.Start();
        }
    }

    private void StopBabyFX()
    {
        if (mBabyEffect != null)
        {
            mBabyEffect.Stop();
            mBabyEffect.Dispose();
            mBabyEffect = null;
        }
    }

    /// <summary>
    /// Child wish. After the household size and failure rolls, it creates an evil child, a pet or a
    /// hydrophobic baby beside the well. The new member joins the household and is marked adopted,
    /// and a human is recorded as the wisher's child. A baby is then handed to the wisher.
    /// </summary>
    private sealed class WishForChild : Interaction<Sim, WishingWell>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        /// <summary>
        /// The Sim created by Run. ShowBabyEvent reads it when the animation raises event 901.
        /// </summary>
        Sim mNewChild = null;

        private sealed class Definition : InteractionDefinition<Sim, WishingWell, WishForChild>
        {
            /// <summary>
            /// Refused when funds are zero, when the household cannot take another human, or when
            /// any member is pregnant; each case has its own tooltip.
            /// </summary>
            protected override bool Test(Sim a, WishingWell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                GreyedOutTooltipCallback tooltip;
                bool pregnant;
                if (a.FamilyFunds == 0)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "InsufficientFunds", a); });
                    return false;
                }
                // CanAddSpeciesToHousehold covers the hard size limit; CanHaveChildren later adds
                // the random chances for five- and six-member households.
                if (!a.Household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(WishingWell.LocalizeString(a.IsFemale, "FamilyTooLarge"));
                    return false;
                }
                pregnant = false;
                foreach (SimDescription simDescription in a.Household.AllSimDescriptions)
                {
                    if (simDescription.IsPregnant)
                    {
                        pregnant = true;
                        break;
                    }
                }
                if (pregnant == true)
                {
                    tooltip = null;
                    greyedOutTooltipCallback = tooltip ?? (tooltip = delegate { return WishingWell.LocalizeString(a.IsFemale, "PregnantFamilyMember"); });
                    return false;
                }
                else
                {
                    return true;
                }

            }

            protected override string GetInteractionName(Sim actor, WishingWell target, InteractionObjectPair iop)
            {
                return WishingWell.LocalizeString(actor.IsFemale, "Child");
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { WishingWell.LocalizeString(isFemale, "WishFor") + Localization.Ellipsis };
            }
        }

        protected override bool Run()
        {
            if (!Target.RouteToWell(this, WishingWell.SimEntrySlot))
            {
                return false;
            }
            StandardEntry();
            base.EnterStateMachine("WishingWell_store", "Enter", "x", "wishingWellClassic");
            BeginCommodityUpdates();
            Actor.ModifyFunds(-1);
            Target.mLastWishMade = SimClock.CurrentTime();
            base.AnimateSim("makeWish");
            bool complete = base.DoLoop(ExitReason.Default, new InsideLoopFunction(WishingCallback), mCurrentStateMachine);
            Sim childSimForPostureSnap = null;
            // Household size is checked before the failure roll, so a household of seven or more
            // always gets the nothing-special message and still pays the coin.
            if (!CanHaveChildren(Actor) || WishingWell.IsNothingSpecial(Actor))
            {
                base.AnimateSim("Exit");
                Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "NothingSpecialHappens", Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                // One-shot handlers fire when the bundle animation raises events 900 and 901: the
                // first starts the buried-bundle effect and the second fades the new child in.
                AddOneShotScriptEventHandler(900u, new SacsEventHandler(this.StartBabyEffectEvent));
                AddOneShotScriptEventHandler(901u, new SacsEventHandler(this.ShowBabyEvent));
                string questionTitle, questionMessage;
                if (RandomUtil.RandomChance(kChildIsEvil))
                {
                    Actor.ShowTNSIfSelectable(WishingWell.LocalizeString(this.Actor.IsFemale, "EvilChildTNS", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
                    CASAgeGenderFlags gender = (RandomUtil.CoinFlip()) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                    // Built at the well's position, then moved to the placement slot.
                    // MakeEvilChildSim leaves the child faded out until event 901.
                    mNewChild = MakeEvilChildSim(Target.Position, CASAgeGenderFlags.Child, gender);
                    this.SetActor("y", mNewChild);
                    this.mNewChild.SetPosition(base.Target.GetSlotPosition(WishingWell.SimPlacementSlot));
                    // Forces a Mock social from the new child to the wisher as the scary bundle
                    // plays.
                    Sim.ForceSocial(this.mNewChild, this.Actor, "Mock", InteractionPriorityLevel.HigherUserInitiated, false, false, true);
                    base.AnimateSim("BundleScary");
                    bool femaleChild = this.mNewChild.IsFemale;
                    questionTitle = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeEvilChildTitle", new object[0]);
                    questionMessage = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeEvilChildDesc", new object[] { Actor });
                }
                else
                {
                    // The pet branch needs the product installed, a successful kChildIsPet roll
                    // and fewer than five pets in the household. Any other case falls through to
                    // the baby.
                    if (GameUtils.IsInstalled(ProductVersion.EP5) && RandomUtil.RandomChance(kChildIsPet) && CanAddPet())
                    {
                        base.AnimateSim("BundleHappy");
                        CASAgeGenderFlags gender = (RandomUtil.CoinFlip()) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                        CASAgeGenderFlags PetType = (RandomUtil.CoinFlip()) ? CASAgeGenderFlags.Cat : CASAgeGenderFlags.Dog;
                        mNewChild = MakePet(Target.GetSlotPosition(WishingWell.SimPlacementSlot), CASAgeGenderFlags.Child, gender, PetType);
                        bool femaleChild = this.mNewChild.IsFemale;
                        questionTitle = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakePetTitle", new object[0]);
                        questionMessage = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeDogDesc", new object[] { Actor });
                        if (PetType == CASAgeGenderFlags.Cat)
                        {
                            questionMessage = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeCatDesc", new object[] { Actor });
                        }
                    }
                    else
                    {
                        base.AnimateSim("BundleHappy");
                        CASAgeGenderFlags gender = (RandomUtil.CoinFlip()) ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                        mNewChild = MakeHydrophobicBabySim(Target.GetSlotPosition(WishingWell.SimPlacementSlot), CASAgeGenderFlags.Baby, gender);
                        bool femaleChild = this.mNewChild.IsFemale;
                        questionTitle = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeBabyTitle", new object[0]);
                        questionMessage = Localization.LocalizeString(femaleChild, "Store/Objects/WishingWell:MakeBabyDesc", new object[] { Actor });
                        childSimForPostureSnap = mNewChild;
                    }
                    // The player names the pet or baby through a dialog. The evil child skips this
                    // and keeps the random given name assigned when it was made.
                    mNewChild.SimDescription.FirstName = StringInputDialog.Show(questionTitle, questionMessage, "", CASBasics.GetMaxNameLength(), StringInputDialog.Validation.SimNameText);
                }
                base.AnimateSim("Exit");
                // Anyone older than a baby walks a short distance away from the well; babies stay
                // put for the hand-off below.
                if (mNewChild.SimDescription.Age != CASAgeGenderFlags.Baby)
                {
                    mNewChild.RouteAway(1, 3, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true, RouteDistancePreference.NoPreference);
                }
                mNewChild.SimDescription.WasAdopted = true;
                // Only human children are added to the wisher's genealogy; pets are only added to
                // the household and marked adopted.
                if (mNewChild.SimDescription.IsHuman)
                {
                    Actor.SimDescription.Genealogy.AddChild(mNewChild.SimDescription.Genealogy);
                }
            }
            EndCommodityUpdates(complete);
            StandardExit();
            // Set only in the baby branch. The baby is passed to a posture transition that needs
            // the mother-infant posture and the Hold commodity, and that instance is pushed as a
            // continuation of this interaction. Its push result replaces the loop result as the
            // return value.
            if (childSimForPostureSnap != null)
            {
                InteractionInstance fillItUp = PostureTransitionProxyInteraction.Singleton.CreateInstance(childSimForPostureSnap, Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                ChildUtils.SetPosturePrecondition(fillItUp, CommodityKind.MotherInfantPosture, new CommodityKind[]
                {
                CommodityKind.Hold
                });
                return Actor.InteractionQueue.PushAsContinuation(fillItUp, false);
            }
            else
            {
                return complete;
            }
        }

        /// <summary>
        /// Pet slot check used before the pet roll: true while the household has fewer than five
        /// pet descriptions.
        /// </summary>
        public bool CanAddPet()
        {
            return Actor.Household.PetSimDescriptions.Count < 5;
        }

        /// <summary>
        /// For baby, toddler or child ages, returns null unless the household has a teen or older
        /// member. Otherwise it generates a Sim, adds Hydrophobic before the random traits fill the
        /// rest, joins it to the household with the wisher's last name and instantiates it at the
        /// given point.
        /// </summary>
        public Sim MakeHydrophobicBabySim(Vector3 point, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            if ((age & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)) != CASAgeGenderFlags.None)
            {
                bool incestuousHacker = false;
                foreach (SimDescription simDescription in Actor.Household.SimDescriptions)
                {
                    if (simDescription.TeenOrAbove)
                    {
                        incestuousHacker = true;
                        break;
                    }
                }
                if (!incestuousHacker)
                {
                    return null;
                }
            }
            SimDescription adoptee = Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue);
            adoptee.TraitManager.AddElement(TraitNames.Hydrophobic);
            Genetics.AssignRandomTraits(adoptee);
            Actor.Household.Add(adoptee);
            adoptee.LastName = Actor.SimDescription.LastName;
            Sim newChild = adoptee.Instantiate(point);
            return newChild;
        }

        /// <summary>
        /// Same age guard as the baby. The description comes from a stored household resource when
        /// import succeeds and from Genetics.MakeSim otherwise. It gets Evil plus random traits, a
        /// random given name and the wisher's last name. Its Swimwear and Naked outfits are rebuilt
        /// and cached, and the Sim is instantiated faded out in the Naked outfit.
        /// </summary>
        public Sim MakeEvilChildSim(Vector3 point, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            if ((age & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)) != CASAgeGenderFlags.None)
            {
                bool incestuousHacker = false;
                foreach (SimDescription simDescription in Actor.Household.SimDescriptions)
                {
                    if (simDescription.TeenOrAbove)
                    {
                        incestuousHacker = true;
                        break;
                    }
                }
                if (!incestuousHacker)
                {
                    return null;
                }
            }
            // Candidate instance IDs; one is picked at random and combined with a fixed type and
            // group into the ResourceKey for the import.
            ulong[] childrenId = new ulong[] {
                4561524442737094507UL,
                2163819740793749332UL,
                10233600190909515280UL,
                1150295397534211591UL
            };

            ResourceKey childKey = new ResourceKey(RandomUtil.GetRandomObjectFromList(childrenId), 0x4F88964, 0x2000000);
            ResourceKeyContentCategory keyContentCategory = ResourceKeyContentCategory.Household;

            SimDescription adoptee = new SimDescription();
            if (DownloadContent.ImportSimDescription(childKey, adoptee, ref keyContentCategory))
            {
                // Clears the imported ID before asking for a unique one, so the new Sim does not
                // share the ID stored in the resource.
                adoptee.SimDescriptionId = 0u;
                adoptee.SimDescriptionId = adoptee.MakeUniqueId();
            }
            else
            {
                adoptee = Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue);
            }
            adoptee.TraitManager.AddElement(TraitNames.Evil);
            Genetics.AssignRandomTraits(adoptee);
            Actor.Household.Add(adoptee);
            adoptee.FirstName = SimUtils.GetRandomGivenName(adoptee.IsMale, GameUtils.GetCurrentWorld());
            adoptee.LastName = Actor.SimDescription.LastName;

            // One builder is reused for every outfit and reset with Clear, compression and age
            // before each build.
            SimBuilder simBuilder = new SimBuilder();

            simBuilder.UseCompression = true;
            simBuilder.Age = adoptee.Age;
            ArrayList outfits = new ArrayList();
            // Walks the outfits from the last index down. Each one is built and cached under a
            // "Passport_" key of category plus index, and the new key is collected for re-adding
            // after the originals are removed.
            ArrayList outfitInfo = adoptee.GetOutfits(OutfitCategories.Swimwear);
            for (int i = outfitInfo.Count - 1; i >= 0; i--)
            {
                simBuilder.Clear();
                simBuilder.UseCompression = true;
                simBuilder.Age = adoptee.Age;
                OutfitUtils.SetOutfit(simBuilder, adoptee.GetOutfit(OutfitCategories.Swimwear, i), adoptee);
                simBuilder.BuildModel(0);
                // Sleep(0) yields to the simulator after each model build.
                Simulator.Sleep(0u);
                ResourceKey outfitKey = simBuilder.CacheOutfit("Passport_" + OutfitCategories.Swimwear.ToString() + i.ToString());
                outfits.Add(new SimOutfit(outfitKey));
            }
            // Remove the old outfits from the mOutfits structure.
            adoptee.RemoveOutfits(OutfitCategories.Swimwear, true);
            // Put the passport outfits into mOutfits.
            for (int i = outfits.Count - 1; i >= 0; i--)
            {
                // The collected list is in reverse index order, and this loop also runs backwards,
                // so the original order returns. With two outfits the list is [out1, out0], and
                // adding index 1 then index 0 puts out0 back first.
                adoptee.AddOutfit(outfits[i] as SimOutfit, OutfitCategories.Swimwear);
                Simulator.Sleep(0u);
            }
            outfits.Clear();
            outfitInfo.Clear();
            // Repeats the same rebuild-and-replace sequence for the Naked category.
            outfitInfo = adoptee.GetOutfits(OutfitCategories.Naked);
            for (int i = outfitInfo.Count - 1; i >= 0; i--)
            {
                simBuilder.Clear();
                simBuilder.UseCompression = true;
                simBuilder.Age = adoptee.Age;
                OutfitUtils.SetOutfit(simBuilder, adoptee.GetOutfit(OutfitCategories.Naked, i), adoptee);
                simBuilder.BuildModel(0);
                Simulator.Sleep(0u);
                ResourceKey outfitKey = simBuilder.CacheOutfit("Passport_" + OutfitCategories.Naked.ToString() + i.ToString());
                outfits.Add(new SimOutfit(outfitKey));
            }
            // Remove the old outfits from the mOutfits structure.
            adoptee.RemoveOutfits(OutfitCategories.Naked, true);
            // Put the passport outfits into mOutfits.
            for (int i = outfits.Count - 1; i >= 0; i--)
            {
                adoptee.AddOutfit(outfits[i] as SimOutfit, OutfitCategories.Naked);
                Simulator.Sleep(0u);
            }
            Sim newChild = adoptee.Instantiate(point);
            // The child is switched to the Naked outfit and faded out; ShowBabyEvent fades it in
            // when the animation raises event 901.
            newChild.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);

            newChild.FadeOut(false, false);
            return newChild;
        }

        /// <summary>
        /// Generates a random pet of the given age, gender and species, adds random pet traits,
        /// joins it to the household with the wisher's last name and instantiates it at the point.
        /// Unlike the human makers, it has no household age check.
        /// </summary>
        public Sim MakePet(Vector3 point, CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species)
        {
            SimDescription adoptee = GeneticsPet.MakeRandomPet(age, gender, species);
            GeneticsPet.AssignRandomTraits(adoptee);
            Actor.Household.Add(adoptee);
            adoptee.LastName = Actor.SimDescription.LastName;
            Sim newChild = adoptee.Instantiate(point);
            return newChild;
        }

        private void StartBabyEffectEvent(StateMachineClient smc, IEvent evt)
        {
            Target.StartBabyFX();
        }

        /// <summary>
        /// Fade-in for event 901; the null check covers the case where no child was created.
        /// </summary>
        private void ShowBabyEvent(StateMachineClient smc, IEvent evt)
        {
            if (mNewChild != null)
            {
                mNewChild.FadeIn();
            }
        }

        private void WishingCallback(StateMachineClient smc, Sims3.Gameplay.Interactions.InteractionInstance.LoopData ld)
        {
            if (ld.mLifeTime >= WishingWell.kWishingTime)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        /// <summary>
        /// Stops the buried-bundle effect whenever the interaction ends, whether or not event 900
        /// started it.
        /// </summary>
        public override void Cleanup()
        {
            Target.StopBabyFX();
            base.Cleanup();
        }
    }
}
}
