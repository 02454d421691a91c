/*
 * Runs a chocolate fountain that sits on a table or counter, holds one flavour and a count of
 * servings, spoils on a timer, and drives geyser, drip, stink and face-drip effects.
 * ChangeChocolate fills it by setting the flavour and ServingsRemaining, then FountainFilled
 * starts the spoilage and geyser alarms. HaveSome uses up one serving per skewer, and taking the
 * last one calls OnSpoiled; DrinkFrom does not use up servings. CleanOut empties it through
 * ForceClean, and FountainCleanable routes that into PreDispose. Each interaction first calls
 * RouteToChocolateFountain, which reserves a table slot in mTableSlotsInUse, and every exit path
 * hands that slot back through RemoveTableSlotInUse.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Counters;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;
using static Sims3.UI.ObjectPicker;
using System;
using System.Collections.Generic;
using System.Text;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;
using Vector3 = Sims3.SimIFace.Vector3;

namespace Sims3.Store.Objects
{
    [RuntimeExport]
    public class ChocolateFountain : GameObject, ICounterSurfaceAppliance
    {
        /// <summary>
        /// Substring(6) drops the leading "Sims3." and Replace turns the dots into slashes, so the
        /// key is "Store/Objects/ChocolateFountain".
        /// </summary>
        static readonly string sLocalizationKey = string.Concat("Sims3.Store.Objects".Substring(6).Replace('.', '/'), "/ChocolateFountain");

        /// <summary>
        /// Joins the shared key and the entry name with a colon, for example
        /// "Store/Objects/ChocolateFountain:Clean", and passes any format parameters through
        /// unchanged.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        #region Tuning

        /// <summary>
        /// Delay in game hours of the one-shot spoilage alarm that FountainFilled starts after each
        /// fill. With the default, a fountain spoils 22 hours after it was filled unless it is
        /// refilled or cleaned before then.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  Hours until chocolate is spoiled.")]
        private static int kHoursUntilSpoiled = 22;

        /// <summary>
        /// Added straight to the Fun motive of each sim that ReactToGeyser picks, before that sim's
        /// hidden GeyserReaction runs.
        /// </summary>
        [Tunable, TunableComment("Range:  -100 - 100  Description:  Fun bonus for seeing geyser.")]
        private static float kFunMotiveBonusForGeyser = 60.0f;

        /// <summary>
        /// Percent chance that ReactToFountain rolls for each sim the impressed broadcaster
        /// reaches.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  Chance to be impressed by fountain.")]
        private static int kChanceToBeImpressedByFountain = 60;

        /// <summary>
        /// Percent chance, rolled for each idle sim on the lot, that ReactToGeyser gives that sim
        /// the fun bonus and a reaction.
        /// </summary>
        [Tunable, TunableComment("Range:  0 to 100  Description:  Chance to react to the geyser when the fountain is turned on.")]
        private static int kChanceToReactToGeyser = 80;

        /// <summary>
        /// Serving count a fill sets, and the scale for the geometry thresholds in the
        /// ServingsRemaining setter. With 10, a value of 10 shows "full", 1 to 5 shows "half", and
        /// 0 shows "empty". The setter tests the "full" case first, so a value of 0 here makes
        /// every count show "full".
        /// </summary>
        [Tunable, TunableComment("Range:  0 to ?  Description:  Total serving capacity (total number of skewers to count), 0 means always filled.")]
        private static int kTotalServings = 10;

        /// <summary>
        /// Percent chance that a watcher who has none of the listed traits gets the tasteless buff
        /// when someone drinks.
        /// </summary>
        [Tunable, TunableComment("Range:  0 to 100  Description:  Chance to show tasteless buff from drinking.")]
        private static int kChanceToShowTastelessBuffFromDrinking = 100;

        /// <summary>
        /// Percent chance that a watcher with one of the listed traits queues DrinkFrom for
        /// themselves.
        /// </summary>
        [Tunable, TunableComment("Range:  0 to 100  Description:  Chance to drink when seeing others drinking.")]
        private static int kChanceToDrinkFromFountainSeeingOthersDrink = 50;

        [Tunable, TunableComment("Minimum Distance at which the Sim will watch the fountain. Positive float.")]
        public static float kMinViewDistance = 2f;

        [Tunable, TunableComment("Maximum Distance at which the Sim will watch the fountain. Positive float.")]
        public static float kMaxViewDistance = 3f;

        /// <summary>
        /// Returned by CleanableTuning and handed to the FountainCleanable component that OnStartup
        /// adds.
        /// </summary>
        [Tunable]
        private static CleanableComponent.Tuning kCleanableTuning = new CleanableComponent.Tuning();

        [Tunable, TunableComment("Broadcaster for fountain geyser reactions.")]
        private static ReactionBroadcasterParams kFountainGeyserBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Range and settings for the broadcaster each DrinkFrom run creates while the sim drinks.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for drinking from fountain reactions.")]
        private static ReactionBroadcasterParams kDrinkingFromFountainBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Settings for the broadcaster OnStartup creates, whose callback is ReactToFountain.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for impressed by chocolate fountain.")]
        private static ReactionBroadcasterParams kImpressedByChocolateFountainBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Applied a tenth at a time on each eating or drinking loop tick, and only when the actor
        /// has no Hunger motive. With the default that is 5 per tick.
        /// </summary>
        [Tunable, TunableComment("Amount to add to Hunger motive after eating from skewer.")]
        public static float kHungerMotiveEatAmount = 50f;

        /// <summary>
        /// Added a tenth at a time on each eating or drinking tick, so 5 Fun per tick with the
        /// default.
        /// </summary>
        [Tunable, TunableComment("Amount to add to Fun motive after eating from skewer.")]
        public static float kFunMotiveEatAmount = 50f;

        /// <summary>
        /// ChangeChocolate queues HaveSome for other sims whose Hunger value is below this. At 0,
        /// only sims whose hunger value is negative are called over.
        /// </summary>
        [Tunable, TunableComment("Max Hunger For Shout: 0 - ?  Description:  The hunger threshold for other sims that makes the Chocolate Fountain sim shout 'Come and get it!!'")]
        private static float kMaxHungerForShout = 0f;

        /// <summary>
        /// Applied a tenth per eating tick, -1.5 Hygiene with the default.
        /// </summary>
        [Tunable, TunableComment("Amount to add to Hygiene motive after eating from skewer.")]
        public static float kHygieneMotiveEatAmount = -15f;

        /// <summary>
        /// Applied a tenth per drinking tick, -1.5 Hygiene with the default.
        /// </summary>
        [Tunable, TunableComment("Amount to add to Hygiene motive after drinking from fountain.")]
        public static float kHygieneMotiveDrinkAmount = -15f;

        /// <summary>
        /// Percent chance, rolled by OnGeyser on each firing of the repeating geyser alarm, to
        /// start the geyser effect.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  Chance for a Geyser each roll.")]
        private static int kChanceForGeyser = 15;

        /// <summary>
        /// Used by FountainFilled both as the delay before the first geyser roll and as the repeat
        /// interval. With the defaults a filled fountain rolls 15% every 30 game minutes.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  Minutes until next roll for Geyser.")]
        private static int kMinutesUntilNextRollForGeyser = 30;

        /// <summary>
        /// Returned by the EnvironmentTuning override.
        /// </summary>
        [Tunable]
        private static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();

        #endregion

        #region Animation states

        /// <summary>
        /// Buff keys passed to BuffManager: the impressed buff by ReactToFountain, tasteless by
        /// HaveSome, DrinkFrom and watchers, goodness during drinking, bliss after a fresh skewer,
        /// and shame by Scold.
        /// </summary>
        const ulong kImpressedByChocolateFountainBuffStore = 3953035966039179616;
        const ulong kComfortFoodBuffStore = 3953034866527551856;
        const ulong kTastelessBuffStore = 3953035967156209200;
        const ulong kChocolateyGoodnessStore = 11132721365296021521;
        const ulong kChocolateBlissStore = 11132721365296021522;
        const ulong kChocolateShameStore = 11132721365296021530;

        /// <summary>
        /// Script event ids sent by the "chocolatefountain_store" animations. ChangeChocolate's
        /// handler switches on the 90x ids, and HaveSome's handlers use the skewer ids and 910.
        /// HaveSome also registers a literal 100 for its OnFull handler.
        /// </summary>
        const uint kFountainStateChange = 900;
        const uint kGeyserVFX = 901;
        const uint kDripsVFX = 902;
        const uint kDripOnFaceVFX = 910;
        const uint kSkewerFilled = 101;
        const uint kEmptySkewer = 102;
        const uint kSkewerOn = 200;
        const uint kSkewerOff = 201;

        #endregion

        #region Member Variables

        /// <summary>
        /// Handle of the one-shot spoilage alarm, or kInvalidHandle when none is pending. Each
        /// place that cancels it also puts kInvalidHandle back, which lets the next check skip the
        /// removal.
        /// </summary>
        protected AlarmHandle mSpoilageAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Handle of the repeating geyser-roll alarm started by FountainFilled. That method removes
        /// any earlier handle before it adds a new one.
        /// </summary>
        protected AlarmHandle mGeyserAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Effect handles, each null when its effect is not running. The matching Start method
        /// stops and recreates its effect, and the Stop method disposes it and nulls the field.
        /// </summary>
        VisualEffect mStinkVFXHandle = null;
        VisualEffect mGeyserEffects = null;
        VisualEffect mDripEffect = null;
        VisualEffect mFaceDripEffect = null;
        /// <summary>
        /// Created in OnStartup and disposed and nulled in PreDispose.
        /// </summary>
        ReactionBroadcaster mImpressedByChocolateFountainBroadcast;

        /// <summary>
        /// Candidate standing slots around a table parent. SetupRoutingSlots takes them from the
        /// surface slot's ChairSlots, or else from the parent's containment slots.
        /// </summary>
        Slot[] mTableSlots;
        /// <summary>
        /// Slots currently handed out by RouteToChocolateFountain. Because it is a List, the same
        /// slot can be reserved twice, and each RemoveTableSlotInUse call drops only one entry.
        /// </summary>
        List<Slot> mTableSlotsInUse = new List<Slot>();
        /// <summary>
        /// Set at the start of each HaveSome run from IsSpoiled and cleared at its end.
        /// SetSkewerMaterial and FaceDripEffectName read it. It lives on the fountain, so sims
        /// eating at the same time share one value.
        /// </summary>
        bool mTargetSpoiledAtStartOfHaveSome = false;
        /// <summary>
        /// True while a ChangeChocolate run holds the fountain. Run tests it before and after
        /// routing, and Cleanup and the end of Run clear it.
        /// </summary>
        bool mIsChanging = false;
        /// <summary>
        /// Backing field of Flavor. FountainFlavor.None means the fountain is empty and switched
        /// off.
        /// </summary>
        FountainFlavor mCurrentFlavor = FountainFlavor.None;
        /// <summary>
        /// Backing field of ServingsRemaining. The setter clamps it to zero or more.
        /// </summary>
        int mServings;
        /// <summary>
        /// Minimum radius of the fallback radial route in RouteToChocolateFountain, used when no
        /// table slot can be reached.
        /// </summary>
        static float mRouteRadialDistance = 0.60f;
        /// <summary>
        /// True while a CleanOut run holds the fountain. It is released only by the CleanOut
        /// instance whose mOwnsCleaning is set.
        /// </summary>
        bool mBeingCleaned = false;

        #endregion

        #region Behaviors

        #region CleanOut

        /// <summary>
        /// Cleaning interaction that empties the fountain. It removes the flavour, servings, alarms
        /// and effects, and the sim carries a trash bag away to a can.
        /// </summary>
        protected sealed class CleanOut : CleanableComponent.Clean<ChocolateFountain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, ChocolateFountain, CleanOut>, CleanableComponent.INeatUsableWhileObjectIsDirty
            {
                protected override bool Test(Sim actor, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Rules out a fountain that is in use or already being cleaned, and any actor
                    // who is not human or is a child or younger.
                    if (target.InUse || target.mBeingCleaned)
                        return false;
                    if (!actor.IsHuman || actor.SimDescription.ChildOrBelow)
                        return false;
                    // The interaction is offered when the fountain looks dirty (IsSpoiled reads
                    // VisuallyDirty) or when the component needs cleaning. Run itself goes on only
                    // in the second case.
                    if (target.IsSpoiled || target.Cleanable.NeedsToBeCleaned)
                        return true;

                    return false;
                }

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    return LocalizeString("Clean");
                }
            }

            /// <summary>
            /// Routes to the fountain, checks again that cleaning is needed and that the fountain
            /// sits on a table or counter, then takes the mBeingCleaned flag and plays the clean
            /// animation. After that it resets the fountain and disposes of the waste. Every return
            /// path releases the slot that routing reserved.
            /// </summary>
            protected override bool Run()
            {
                if (Target.mBeingCleaned)
                    return false;

                Slot useSlot;
                // The route can fail after a slot was already reserved, so the slot is released
                // here as well.
                if (!Target.RouteToChocolateFountain(Actor, this, out useSlot))
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                // Only NeedsToBeCleaned is checked here. A fountain that passed Test only because
                // IsSpoiled was true ends here without being cleaned.
                if (!Target.Cleanable.NeedsToBeCleaned)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                // Height reports Floor when the fountain is not in a surface slot. The animation's
                // "height" parameter is only set for Table or Counter.
                SurfaceHeight height = Target.Height;
                if (height != SurfaceHeight.Table && height != SurfaceHeight.Counter)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                // Read again after routing, because another sim's CleanOut may have set the flag
                // while this sim walked over.
                if (Target.mBeingCleaned)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                // Both flags are set together so Cleanup can tell that this instance owns the
                // fountain's cleaning flag.
                Target.mBeingCleaned = true;
                mOwnsCleaning = true;

                // Turn off the spoiled state and other stuff
                if (Target.mSpoilageAlarm != AlarmHandle.kInvalidHandle)
                {
                    Target.RemoveAlarm(Target.mSpoilageAlarm);
                    Target.mSpoilageAlarm = AlarmHandle.kInvalidHandle;
                }

                StandardEntry();

                BeginCommodityUpdates();
                EnterStateMachine("chocolatefountain_store", "Enter", "x", "ChocolateFountain");
                SetParameter("height", height);

                AnimateSim("Clean");

                // Setting Flavor to None switches the geometry to "off". ForceClean then goes
                // through FountainCleanable, which calls PreDispose. That sets servings to zero,
                // clears all slot reservations, stops the geyser and disposes the impressed
                // broadcaster.
                Target.StopDrip();
                Target.StopStinkVFX();
                Target.Flavor = FountainFlavor.None;

                if (Target.Cleanable != null)
                    Target.Cleanable.ForceClean();

                // The ServingsRemaining setter switches the geometry to "empty" at zero, so "off"
                // is set afterwards to be the state that remains.
                Target.ServingsRemaining = 0;
                Target.SetGeometryState("off");


                // Creates the trash pile out of the world, hidden and taken out of the world, and
                // switches it to its bag form. It is parented to the right hand and carried before
                // being made visible, so the bag only appears once it is in the sim's hand.
                // PutHeldTrashInCan then has the sim take it to a can.
                TrashPile pile = (TrashPile)GlobalFunctions.CreateObject("recyclingPile", Vector3.OutOfWorld, 0, Vector3.UnitZ, null, new TrashPileInitParameters(true));

                if (pile != null)
                {
                    pile.SetOpacity(0.0f, 0.0f);
                    pile.RemoveFromWorld();
                    pile.SwitchToBag();

                    Actor.ParentToRightHand(pile);
                    CarrySystem.EnterWhileHolding(Actor, pile);
                    pile.SetOpacity(1.0f, 1.0f);

                    TrashPile.PutHeldTrashInCan(this, false, 1);
                }

                EventTracker.SendEvent(EventTypeId.kCleanedCounter, Actor, Target);
                EndCommodityUpdates(true);
                StandardExit();

                // Clears the flags on the normal path. Cleanup clears them when the run is
                // cancelled or reset.
                Target.mBeingCleaned = false;
                mOwnsCleaning = false;

                Target.RemoveTableSlotInUse(useSlot);

                return true;
            }

            /// <summary>
            /// True only between taking the fountain's mBeingCleaned flag and releasing it. Cleanup
            /// therefore never clears a flag that another sim's CleanOut holds.
            /// </summary>
            bool mOwnsCleaning = false;

            public override void Cleanup()
            {
                // This runs on every exit, including cancellation and reset, so the cleaning
                // flag set by this interaction never stays set.
                if (mOwnsCleaning)
                {
                    Target.mBeingCleaned = false;
                    mOwnsCleaning = false;
                }
                base.Cleanup();
            }
        }

        #endregion

        #region ChangeChocolate

        /// <summary>
        /// Fills an empty fountain or changes its flavour. A user picks the flavour from a picker,
        /// and an autonomous sim picks one at random. Afterwards it queues HaveSome for the actor
        /// and for very hungry sims on the lot.
        /// </summary>
        sealed class ChangeChocolate : Interaction<Sim, ChocolateFountain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, ChocolateFountain, ChangeChocolate>
            {
                protected override bool Test(Sim actor, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                        return false;
                    // Each evaluation of the test resets mIsChanging to false before the other
                    // checks run.
                    if (target.mIsChanging)
                        target.mIsChanging = false;
                    if (!actor.IsHuman)
                        return false;
                    // Blocks refilling while the fountain is spoiled or needs cleaning, so
                    // CleanOut has to run first.
                    if (target.IsSpoiled || target.Cleanable.NeedsToBeCleaned)
                        return false;
                    // Vampires are kept from choosing this autonomously, but a user can still
                    // direct them to it.
                    if (isAutonomous && actor.OccultManager.HasOccultType(OccultTypes.Vampire))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    // Named "ChangeFlavor" when a flavour is loaded and "Fill" when the flavour is
                    // None.
                    return (target != null && target.Flavor != FountainFlavor.None) ? LocalizeString("ChangeFlavor") : LocalizeString("Fill");
                }

                /// <summary>
                /// Builds a single-select picker with one text row per flavour. The row's object is
                /// the FountainFlavor value, which Run reads back through GetSelectedObject.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<HeaderInfo>();
                    listObjs = new List<TabInfo>();
                    List<RowInfo> rows = new List<RowInfo>();

                    // Target is the appliance
                    ChocolateFountain fountain = (ChocolateFountain)parameters.Target;

                    // Lists the five real flavours between None and Total. The loop leaves out the
                    // current flavour, so a fountain holding DarkChocolate offers four rows and an
                    // empty fountain offers all five.
                    FountainFlavor[] filterOutFlavors = { FountainFlavor.MilkChocolate, FountainFlavor.DarkChocolate,
                                                          FountainFlavor.WhiteChocolate, FountainFlavor.ChocolateSwirl, FountainFlavor.Caramel };

                    for (int i = 0; i < filterOutFlavors.Length; i++)
                    {
                        FountainFlavor currentFlavor = filterOutFlavors[i];

                        if (fountain == null || currentFlavor != fountain.Flavor)
                        {
                            List<ColumnInfo> columns = new List<ColumnInfo>();

                            // ToString("F") gives the enum name, so the key becomes, for example,
                            // "Flavor_MilkChocolate", the same key CreateTooltip uses.
                            string name = LocalizeString("Flavor_" + currentFlavor.ToString("F"));
                            columns.Add(new TextColumn(name));

                            RowInfo row = new RowInfo(currentFlavor, columns);
                            rows.Add(row);
                        }
                    }

                    string iconId = sLocalizationKey + ":Flavor_Caption";
                    headers.Add(new HeaderInfo(iconId, "Ui/Tooltip/ObjectPicker:Name", 256));

                    listObjs.Add(new TabInfo("Flavor rows", "Flavor rows", rows));
                }
            }

            /// <summary>
            /// Flavour chosen by this run. OnAnimationEvent reads it while the animation plays, and
            /// Run writes it to the fountain again at the end.
            /// </summary>
            FountainFlavor mNewflavor;

            /// <summary>
            /// Reserves a slot and routes, takes mIsChanging, cancels the spoilage alarm, chooses
            /// the flavour, and plays the "Change" animation. Its script events refill the fountain
            /// and start the geyser and drip. It then restarts the alarms with FountainFilled and
            /// queues HaveSome.
            /// </summary>
            protected override bool Run()
            {
                // Checked before routing and again after it, since another ChangeChocolate may
                // take the fountain while this sim is walking.
                if (Target.mIsChanging)
                    return false;
                
                Slot useSlot;
                if (!Target.RouteToChocolateFountain(Actor, this, out useSlot))
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                if (Target.mIsChanging)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                Target.mIsChanging = true;

                // Route to the table or counter. If we get there, then we're in like flynn, otherwise
                // it's instant fail.

                SurfaceHeight height = Target.Height;
                // Leaving on a bad height also drops mIsChanging here, because the flag has
                // already been set.
                if (height != SurfaceHeight.Table && height != SurfaceHeight.Counter)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    Target.mIsChanging = false;
                    return false;
                }

                // Turn off the spoiled state and other stuff
                if (Target.mSpoilageAlarm != AlarmHandle.kInvalidHandle)
                {
                    Target.RemoveAlarm(Target.mSpoilageAlarm);
                    Target.mSpoilageAlarm = AlarmHandle.kInvalidHandle;
                }

                // Only an empty fountain, with no servings and no flavour, gets its new flavour
                // before the animation, so the pour starts out in the right colour.
                bool refreshGeyser = false;
                // If the appliance is empty, then update to full
                if (Target.ServingsRemaining == 0 && Target.Flavor == FountainFlavor.None)
                    refreshGeyser = true;

                // Change the flavor of the appliance
                if (Autonomous)
                {
                    // prevent the same flavor from being chosen twice in a row
                    mNewflavor = Target.Flavor;
                    // Draws flavour values between 1 and Total - 1, the real flavours, and draws
                    // again while the result equals the current flavour. From an empty fountain,
                    // whose flavour is None, the first draw always ends the loop.
                    while (mNewflavor == Target.Flavor)
                        mNewflavor = (FountainFlavor)RandomUtil.GetInt(1, ((int)FountainFlavor.Total) - 1);
                }
                else
                {
                    // The picker row object set in PopulatePieMenuPicker.
                    mNewflavor = (FountainFlavor)GetSelectedObject();
                }

                // Immediately change the flavor to the new flavor (i.e. the swirling drips
                // start but no stream appears yet).
                if (refreshGeyser)
                    Target.Flavor = mNewflavor;

                StandardEntry();

                BeginCommodityUpdates();
                EnterStateMachine("chocolatefountain_store", "Enter", "x", "ChocolateFountain");
                SetParameter("height", height);

                // For the change of state and the geyser vfx for the change chocolate animation
                AddSynchronousOneShotScriptEventHandler(kFountainStateChange, OnAnimationEvent);
                AddSynchronousOneShotScriptEventHandler(kGeyserVFX, OnAnimationEvent);
                AddSynchronousOneShotScriptEventHandler(kDripsVFX, OnAnimationEvent);

                AnimateSim("Change");

                // If its been fully emptied start the geyser and the drip
                if (Target.ServingsRemaining == 0)
                {
                    Target.Flavor = mNewflavor;
                    Target.ServingsRemaining = kTotalServings;
                    Target.StartGeyser();
                    Target.StartDrip();
                }

                AnimateSim("Exit");
                EndCommodityUpdates(true);

                // Change the chocolate flavor after the animation
                Target.Flavor = mNewflavor;

                // Restarts both alarms for the new fill.
                Target.FountainFilled();
                StandardExit();

                // Have some chocolate
                InteractionInstance FountainInteraction = ChocolateFountain.HaveSome.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, true);
                Actor.InteractionQueue.PushAsContinuation(FountainInteraction, true);

                // Push have some for the other hungry sims on the lot
                List<Sim> allActors = Target.LotCurrent.GetAllActors();
                if (allActors != null)
                {
                    foreach (Sim child in allActors)
                    {
                        if (child.Motives.GetMotive(CommodityKind.Hunger) != null)
                            if (child != null && child != Actor)
                                if (child.Motives.GetValue(CommodityKind.Hunger) < ChocolateFountain.kMaxHungerForShout)
                                {
                                    FountainInteraction = ChocolateFountain.HaveSome.Singleton.CreateInstance(Target, child, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, true);
                                    child.InteractionQueue.AddNext(FountainInteraction);
                                }
                    }
                }

                // Cleared here for the normal path. Cleanup clears it again on every exit.
                Target.mIsChanging = false;

                Target.RemoveTableSlotInUse(useSlot);

                return true;
            }

            /// <summary>
            /// Clears mIsChanging on any exit, including cancellation, whether or not this instance
            /// set it.
            /// </summary>
            public override void Cleanup()
            {
                Target.mIsChanging = false;
                base.Cleanup();
            }

            /// <summary>
            /// Handles the one-shot events from the "Change" animation. The state-change event sets
            /// the flavour and sets servings to kTotalServings, which shows "full". The other two
            /// start the effects.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case kFountainStateChange:
                        {
                            Target.Flavor = mNewflavor;
                            Target.ServingsRemaining = kTotalServings;
                        }
                        break;
                    case kGeyserVFX:
                        {
                            Target.StartGeyser();
                        }
                        break;
                    case kDripsVFX:
                        {
                            Target.StartDrip();
                            break;
                        }
                }
            }
        }
        #endregion

        #region HaveSome

        /// <summary>
        /// Dips a skewer in the fountain, uses up one serving, walks a short distance and eats it.
        /// The buff given at the end depends on whether the fountain was spoiled when the run
        /// started.
        /// </summary>
        sealed class HaveSome : Interaction<Sim, ChocolateFountain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, ChocolateFountain, HaveSome>
            {
                protected override bool Test(Sim actor, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.IsHuman)
                        return false;

                    // Needs a loaded flavour and at least one serving. Autonomous vampires are
                    // excluded.
                    if (target.Flavor == FountainFlavor.None)
                        return false;

                    if (target.ServingsRemaining <= 0)
                        return false;

                    if (isAutonomous && actor.OccultManager.HasOccultType(OccultTypes.Vampire))
                        return false;

                    return true;
                }

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    return LocalizeString("HaveSome");
                }
            }

            /// <summary>
            /// The skewer prop the animations currently act on. Run replaces it with a second prop
            /// for carrying and eating, and the event handlers act on whichever one is current.
            /// </summary>
            ChocolateFountainSkewer mSkewer;

            /// <summary>
            /// Follows the snapshot taken at the start of Run. A sim that began on a spoiled
            /// fountain gets FlavorMaterial, which is "Spoiled" only while it is still spoiled.
            /// Otherwise the skewer shows the flavour even if this very serving spoils the
            /// fountain.
            /// </summary>
            private void SetSkewerMaterial()
            {
                if (Target.mTargetSpoiledAtStartOfHaveSome)
                {
                    mSkewer.SetMaterial(Target.FlavorMaterial);
                }
                else
                {
                    mSkewer.SetMaterial(Target.FlavorMaterialNoSpoiled);
                }
            }

            /// <summary>
            /// Routes and checks servings and height, then creates a hidden skewer and plays "dip".
            /// It takes a serving, swaps in a second skewer for carrying, wanders, and plays "Eat"
            /// in a loop. Weight, buffs and cleanup come at the end. The slot is released on every
            /// return, including when the skewer prop cannot be created.
            /// </summary>
            protected override bool Run()
            {
                Slot useSlot;
                if (!Target.RouteToChocolateFountain(Actor, this, out useSlot))
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }
                if (Target.ServingsRemaining <= 0)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                SurfaceHeight height = Target.Height;
                if (height != SurfaceHeight.Table && height != SurfaceHeight.Counter)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                ObjectGuid newSkewerId = ObjectGuid.InvalidObjectGuid;
                // The prop is created out of the world. The state machine positions it once
                // SetActor binds it to "skewer".
                newSkewerId = GlobalFunctions.CreateProp(ChocolateFountainSkewer.kPackageName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                mSkewer = GameObject.GetObject(newSkewerId) as ChocolateFountainSkewer;
                if (mSkewer != null)
                {
                    StandardEntry();
                    BeginCommodityUpdates();

                    // Taken before the serving is removed. Taking the last serving spoils the
                    // fountain, but this sim still counts it as fresh.
                    Target.mTargetSpoiledAtStartOfHaveSome = Target.IsSpoiled;

                    // Dip the skewer in the chocolate
                    EnterStateMachine("chocolatefountain_store", "Enter", "x", "ChocolateFountain");
                    SetParameter("height", height);
                    // The literal 100 drives OnFull, kSkewerFilled drives OnDipped, and kSkewerOn
                    // drives OnDisplay. The skewer starts fully transparent and OnDisplay makes it
                    // visible.
                    AddSynchronousOneShotScriptEventHandler(100, OnFull);
                    AddSynchronousOneShotScriptEventHandler(kSkewerFilled, OnDipped);
                    AddSynchronousOneShotScriptEventHandler(kSkewerOn, OnDisplay);
                    SetActor("skewer", mSkewer);
                    mSkewer.SetOpacity(0, 0);
                    AnimateSim("dip");

                    // Hold up stuffs
                    AnimateSim("Exit");

                    // At zero, OnSpoiled marks the fountain dirty, sets the "Spoiled" material,
                    // starts the stink effect and restarts the drip. StopDrip and StopGeyser then
                    // end those, so the empty fountain keeps only the stink.
                    if (Target.ServingsRemaining > 0)
                    {
                        Target.ServingsRemaining--;
                        if (Target.Cleanable != null && Target.ServingsRemaining == 0)
                        {
                            Target.OnSpoiled();
                            Target.StopDrip();
                            Target.StopGeyser();
                        }
                    }

                    // After a moment, show the chocolate
                    if (Actor.CarryStateMachine == null || Actor.CarryStateMachine.Name != "CarryGeneric")
                        Actor.CarryStateMachine = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "CarryGeneric");

                    if (Actor.CarryStateMachine != null)
                    {
                        // The first skewer belongs to the fountain's animation. A fresh prop in
                        // the "covered" state is the one carried and eaten, and the old one is
                        // destroyed only after the carry has started.
                        GameObject curSkewer = mSkewer;
                        newSkewerId = GlobalFunctions.CreateProp(ChocolateFountainSkewer.kPackageName, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                        mSkewer = GameObject.GetObject(newSkewerId) as ChocolateFountainSkewer;
                        if (mSkewer != null)
                        {
                            SetSkewerMaterial();
                            mSkewer.SetGeometryState("covered");

                            CarrySystem.EnterWhileHolding(Actor, mSkewer, true);
                            curSkewer.Destroy();

                            // Walks 2 to 3 metres within the actor's current room, and turns to
                            // face the fountain only if the wander succeeded.
                            if (Actor.Wander(2.0f, 3.0f, RouteDistancePreference.PreferNearestToRouteDestination, new int[] { Actor.RoomId }, true, null, true))
                                Actor.RouteTurnToFace(Target.Position);

                            // Leaves the carry and re-enters the fountain state machine, so the
                            // "Eat" animation can use the same skewer as its "skewer" actor.
                            CarrySystem.ExitCarry(Actor);
                            EnterStateMachine("chocolatefountain_store", "Enter", "x", "ChocolateFountain");
                            AddSynchronousOneShotScriptEventHandler(kEmptySkewer, OnEaten); // Also the stop face drip fx when it gets there
                            AddSynchronousOneShotScriptEventHandler(kDripOnFaceVFX, OnEaten); // Face it drip
                            AddSynchronousOneShotScriptEventHandler(kSkewerOff, OnEaten); // Skewer invis
                            SetActor("skewer", mSkewer);

                            AnimateSim("Eat");
                            // Loops until EatingLoopCallback adds ExitReason.Finished or another
                            // exit reason ends it.
                            DoLoop(ExitReason.Default, new InsideLoopFunction(EatingLoopCallback), mCurrentStateMachine);
                            Target.ActorGainWeight(Actor);
                            AnimateSim("Exit");

                            EndCommodityUpdates(true);
                            StandardExit();

                            // Dispose on the skewer hides it and destroys it.
                            mSkewer.UnParent();
                            mSkewer.Dispose();

                            // A spoiled start gives the tasteless buff and a fresh one gives
                            // chocolate bliss.
                            if (Target.mTargetSpoiledAtStartOfHaveSome)
                            {
                                Actor.BuffManager.AddElement(ChocolateFountain.kTastelessBuffStore, unchecked((Origin)(-8359806666160896319L)));
                            }
                            else
                            {
                                Actor.BuffManager.AddElement(ChocolateFountain.kChocolateBlissStore, (Origin)0);
                            }


                        }
                    }
                    // Clears the snapshot, removes any face drip left behind, and clears exit
                    // reasons such as the Finished added by the eating loop.
                    Target.mTargetSpoiledAtStartOfHaveSome = false;
                    Target.StopFaceDrip();
                    Actor.ClearExitReasons();
                }

                Target.RemoveTableSlotInUse(useSlot);
                return true;
            }

            /// <summary>
            /// The face drip is parented to the actor, so it is stopped on every exit, including
            /// cancellation.
            /// </summary>
            public override void Cleanup()
            {
                Target.StopFaceDrip();
                base.Cleanup();
            }

            /// <summary>
            /// Handler for the literal event 100: paints the skewer and shows its "full" geometry.
            /// </summary>
            private void OnFull(StateMachineClient smc, IEvent evt)
            {
                if (mSkewer != null)
                {
                    SetSkewerMaterial();
                    mSkewer.SetGeometryState("full");
                }
            }

            /// <summary>
            /// Paints the skewer and switches it to "covered" when the dip animation sends
            /// kSkewerFilled.
            /// </summary>
            private void OnDipped(StateMachineClient smc, IEvent evt)
            {
                if (mSkewer != null)
                {
                    SetSkewerMaterial();
                    mSkewer.SetGeometryState("covered");
                }
            }

            /// <summary>
            /// Makes the hidden skewer visible when the animation sends kSkewerOn.
            /// </summary>
            private void OnDisplay(StateMachineClient smc, IEvent evt)
            {
                if (mSkewer != null)
                {
                    mSkewer.SetOpacity(1.0f, 0.0f);
                }
            }

            /// <summary>
            /// One handler for the three eating events: start the face drip on the lower lip,
            /// switch the skewer to "empty" and stop the drip, and hide the skewer.
            /// </summary>
            private void OnEaten(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case kEmptySkewer:
                        if (mSkewer != null)
                        {
                            mSkewer.SetGeometryState("empty");
                        }
                        Target.StopFaceDrip();
                        break;
                    case kDripOnFaceVFX:
                        Target.StartFaceDrip(Actor);
                        break;
                    case kSkewerOff:
                        mSkewer.SetOpacity(0.0f, 0.0f);
                        break;
                }
            }

            /// <summary>
            /// mLifeTime is the loop's running time. Past 2 the skewer shows "half", and past 4 the
            /// loop is told to finish. Each tick adds a tenth of the Fun and Hygiene amounts, 5 and
            /// -1.5 with the defaults. The Hunger change runs only when the actor has no Hunger
            /// motive.
            /// </summary>
            private void EatingLoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime > 2 && mSkewer != null)
                {
                    mSkewer.SetGeometryState("half");
                }

                if (loopData.mLifeTime > 4)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // These are to hack in no hunger wants.
                if (Actor.Motives.GetMotive(CommodityKind.Hunger) == null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Hunger, kHungerMotiveEatAmount / 10.0f);
                }

                Actor.Motives.ChangeValue(CommodityKind.Fun, kFunMotiveEatAmount / 10.0f);
                Actor.Motives.ChangeValue(CommodityKind.Hygiene, kHygieneMotiveEatAmount / 10.0f);
            }
        }
        #endregion

        #region DrinkFrom

        /// <summary>
        /// Drinks straight from the fountain without using up a serving. While the sim drinks, a
        /// broadcaster lets nearby sims react by joining in, taking the tasteless buff, or scolding
        /// the drinker.
        /// </summary>
        sealed class DrinkFrom : Interaction<Sim, ChocolateFountain>
        {
            #region Definition
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, ChocolateFountain, DrinkFrom>
            {
                protected override bool Test(Sim actor, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.IsHuman)
                        return false;
                    // Needs a loaded flavour and at least one serving, and autonomous vampires are
                    // excluded.
                    if (target.Flavor.Equals(FountainFlavor.None))
                        return false;
                    if (isAutonomous && actor.OccultManager.HasOccultType(OccultTypes.Vampire))
                        return false;
                    if (target.ServingsRemaining > 0)
                        return true;

                    return false;
                }

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    return LocalizeString("DrinkFrom");
                }
            }
            #endregion

            /// <summary>
            /// Exists only while a drink is in progress. It is created in Run, then removed after
            /// the loop and again in Cleanup.
            /// </summary>
            ReactionBroadcaster mDrinkingFromFountainBroadcast;
            private void CreateDrinkingFromFountainBroadcaster(ChocolateFountain target)
            {
                mDrinkingFromFountainBroadcast = new ReactionBroadcaster(target, kDrinkingFromFountainBroadcastParams,
                    new ReactionBroadcaster.BroadcastCallback(ReactToSimDrinkingFromTheFountain));
            }

            /// <summary>
            /// Disposes and nulls the broadcaster. The null check lets both Run and Cleanup call
            /// this.
            /// </summary>
            private void RemoveDrinkingFromFountainBroadcaster()
            {
                if (mDrinkingFromFountainBroadcast != null)
                {
                    mDrinkingFromFountainBroadcast.Dispose();
                    mDrinkingFromFountainBroadcast = null;
                }
            }

            /// <summary>
            /// Routes and checks height and servings, then plays "Drink" with the broadcaster
            /// active. It loops DrinkingLoopCallback, adds weight, ends the animation, and gives
            /// the tasteless buff if the fountain is spoiled or dirty at that point. Then it
            /// wanders off and releases the slot.
            /// </summary>
            protected override bool Run()
            {
                Slot useSlot;
                if (!Target.RouteToChocolateFountain(Actor, this, out useSlot))
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                SurfaceHeight height = Target.Height;
                if (height != SurfaceHeight.Table && height != SurfaceHeight.Counter)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }
                if (Target.ServingsRemaining <= 0)
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                // Run the drinking action
                StandardEntry();
                BeginCommodityUpdates();

                EnterStateMachine("chocolatefountain_store", "Enter", "x", "ChocolateFountain");
                SetParameter("height", height);

                // Created before the animation so that watchers react while the sim is drinking.
                CreateDrinkingFromFountainBroadcaster(Target);

                AnimateSim("Drink");
                // The loop's result decides both the commodity-update outcome and the value Run
                // returns.
                bool result = DoLoop(ExitReason.Default, new InsideLoopFunction(DrinkingLoopCallback), mCurrentStateMachine, 1);

                Target.ActorGainWeight(Actor);
                AnimateSim("Exit");

                EndCommodityUpdates(result);
                RemoveDrinkingFromFountainBroadcaster();

                // Checked after drinking, so a fountain that spoils during the drink still gives
                // the tasteless buff.
                if (Target.IsSpoiled || Target.Cleanable.NeedsToBeCleaned)
                {
                    Actor.BuffManager.AddElement(ChocolateFountain.kTastelessBuffStore, unchecked((Origin)(-8359806666160896319L)));
                }

                StandardExit();
                Actor.ClearExitReasons();

                // Move to a random position near the fountain
                Actor.Wander(1.0f, 2.0f, RouteDistancePreference.PreferNearestToRouteDestination, new int[] { Actor.RoomId }, false, null, false);
                Target.RemoveTableSlotInUse(useSlot);

                return result;
            }

            public override void Cleanup()
            {
                RemoveDrinkingFromFountainBroadcaster();
                base.Cleanup();
            }

            /// <summary>
            /// Past 2 it gives the goodness buff once, if the sim lacks it and the fountain is not
            /// spoiled. Past 5 it finishes, so drinking runs longer than eating's cutoff of 4. Per
            /// tick it adds Fun +5 and Hygiene -1.5 with the defaults, and changes Hunger only when
            /// the actor has no Hunger motive.
            /// </summary>
            private void DrinkingLoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime > 2 && !Actor.BuffManager.HasElement(ChocolateFountain.kChocolateyGoodnessStore))
                {
                    if (!Target.IsSpoiled)
                    {
                        Actor.BuffManager.AddElement(ChocolateFountain.kChocolateyGoodnessStore, (Origin)0);
                    }
                }

                if (loopData.mLifeTime > 5)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // These are to hack in no hunger wants.
                if (Actor.Motives.GetMotive(CommodityKind.Hunger) == null)
                {
                    Actor.Motives.ChangeValue(CommodityKind.Hunger, kHungerMotiveEatAmount / 10.0f);
                }
                Actor.Motives.ChangeValue(CommodityKind.Fun, kFunMotiveEatAmount / 10.0f);
                Actor.Motives.ChangeValue(CommodityKind.Hygiene, kHygieneMotiveDrinkAmount / 10.0f);
            }

            /// <summary>
            /// Broadcaster callback run for each nearby sim. The drinker itself is skipped. Sims
            /// with any trait in the first list may queue DrinkFrom for themselves. Everyone else
            /// may get the tasteless buff, and those with a trait from the second list get Scold
            /// added next, aimed at the drinker.
            /// </summary>
            private void ReactToSimDrinkingFromTheFountain(Sim sim, ReactionBroadcaster broadcaster)
            {
                if (sim == Actor)
                    return;

                if (sim.HasTrait(TraitNames.Vampire) || sim.HasTrait(TraitNames.GoodFrankenstein)
                    || sim.HasTrait(TraitNames.DevilishFrankenstein) || sim.HasTrait(TraitNames.FastFood)
                    || sim.HasTrait(TraitNames.Frankenstein) || sim.HasTrait(TraitNames.UnclassifiedSim2)
                    || sim.HasTrait(TraitNames.DietHealthy))
                {
                    if (RandomUtil.RandomChance(ChocolateFountain.kChanceToDrinkFromFountainSeeingOthersDrink))
                    {
                        InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Autonomous);

                        // The queued drink takes the priority of the watcher's current interaction
                        // when there is one, and Autonomous otherwise.
                        if (sim.CurrentInteraction != null)
                        {
                            priority = sim.CurrentInteraction.GetPriority();
                        }

                        InteractionInstance FountainInteraction = Singleton.CreateInstance(Target, sim, priority, false, true);
                        // AddAfterCheckingForDuplicates keeps repeated broadcasts from stacking
                        // several drinks in one queue.
                        sim.InteractionQueue.AddAfterCheckingForDuplicates(FountainInteraction);
                    }
                }
                else
                {

                    if (RandomUtil.RandomChance(ChocolateFountain.kChanceToShowTastelessBuffFromDrinking))
                    {
                        BuffManager buffMan = sim.BuffManager;

                        if (!buffMan.HasElement(ChocolateFountain.kTastelessBuffStore))
                        {
                            buffMan.AddElement(ChocolateFountain.kTastelessBuffStore, (Origin)0);
                        }
                    }

                    if (sim.HasTrait(TraitNames.Finicky) || sim.IsVampire || sim.HasTrait(TraitNames.NicePlaymate)
                        || sim.HasTrait(TraitNames.MeanPlaymate) || sim.HasTrait(TraitNames.UnfriendlyStranger))
                    {
                        // The watcher is the actor and the drinker is the target, so Scold's Run
                        // puts the shame buff on the sim who drank.
                        InteractionInstance interaction = ChocolateFountain.Scold.Singleton.CreateInstance(Actor, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, true);
                        sim.InteractionQueue.AddNext(interaction);
                    }
                }
            }
        }
        #endregion

        #region Scold
        /// <summary>
        /// Makes the actor turn to the target and play the scold animation. The target, the sim who
        /// drank, then gets the chocolate shame buff.
        /// </summary>
        sealed class Scold : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            sealed class Definition : InteractionDefinition<Sim, Sim, Scold>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only sims aged child or older pass. Scold is pushed only from DrinkFrom's
                    // broadcaster callback.
                    if (a.SimDescription.ChildOrAbove)
                        return true;

                    return false;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString("Scold");
                }
            }

            protected override bool Run()
            {
                Sim SimWhoDrank = this.Target;
                Actor.RouteTurnToFace(Target.Position);
                StandardEntry();
                BeginCommodityUpdates();

                // Uses the "Enter_Scold" entry of the fountain's state machine without binding the
                // fountain as an actor, since the target here is a sim.
                EnterStateMachine("chocolatefountain_store", "Enter_Scold", "x");
                AnimateSim("Scold");
                AnimateSim("Exit_Scold");

                SimWhoDrank.BuffManager.AddElement(ChocolateFountain.kChocolateShameStore, (Origin)0);

                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Virtual so that a subclass can supply other cleaning tuning. OnStartup passes its value
        /// to FountainCleanable.
        /// </summary>
        public virtual CleanableComponent.Tuning CleanableTuning
        {
            get { return kCleanableTuning; }
        }

        public override EnvironmentMotive EnvironmentTuning
        {
            get { return kEnvironmentTuning; }
        }

        /// <summary>
        /// Finds the surface slot that holds this fountain on its parent surface and returns that
        /// slot's height. It returns Floor when the parent is not an ISurface or no slot contains
        /// the fountain, and the interactions refuse anything except Table or Counter.
        /// </summary>
        public SurfaceHeight Height
        {
            get
            {
                ISurface surface = Parent as ISurface;

                if (surface == null)
                    return SurfaceHeight.Floor;

                SurfaceSlot sSlot = surface.Surface.GetSurfaceSlotFromContainedObject(this);

                if (sSlot == null)
                    return SurfaceHeight.Floor;

                return sSlot.Height;
            }
        }

        /// <summary>
        /// Reads the cleanable component's visual dirt. It is false when the object is not
        /// cleanable, which keeps the material and effect names on the flavour.
        /// </summary>
        public bool IsSpoiled
        {
            get
            {
                if (!IsCleanable)
                    return false;

                return Cleanable.VisuallyDirty;
            }
        }

        /// <summary>
        /// Setting None switches the geometry to "off" and leaves the material alone. Any other
        /// value applies FlavorMaterial, so a spoiled fountain stays "Spoiled" after its flavour
        /// changes.
        /// </summary>
        public FountainFlavor Flavor
        {
            get
            {
                return mCurrentFlavor;
            }
            protected set
            {
                mCurrentFlavor = value;

                if (value == FountainFlavor.None)
                {
                    SetGeometryState("off");
                    return;
                }
                SetMaterial(FlavorMaterial);
            }
        }

        /// <summary>
        /// Material suffix for the current flavour, whatever the spoil state. For example, Dark
        /// gives "Dark", and DripEffectName then becomes "store_chocolateFountain_dripsTableDark".
        /// </summary>
        private string FlavorMaterialNoSpoiled
        {
            get
            {
                switch (mCurrentFlavor)
                {
                    case FountainFlavor.Caramel:
                        return "Caramel";
                    case FountainFlavor.ChocolateSwirl:
                        return "Swirl";
                    case FountainFlavor.DarkChocolate:
                        return "Dark";
                    case FountainFlavor.MilkChocolate:
                        return "Milk";
                    case FountainFlavor.WhiteChocolate:
                        return "White";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// "Spoiled" wins over the flavour whenever IsSpoiled is true, so the effects and geometry
        /// take on the spoiled look.
        /// </summary>
        private string FlavorMaterial
        {
            get
            {
                if (IsSpoiled)
                {
                    return "Spoiled";
                }

                return FlavorMaterialNoSpoiled;
            }
        }

        /// <summary>
        /// The setter clamps negative values to 0, then picks the geometry. With 10 total, 10 shows
        /// "full", 0 shows "empty" and stops the drip, and 1 to 5 shows "half". For 6 to 9 no
        /// branch matches, so the previous geometry stays.
        /// </summary>
        public int ServingsRemaining
        {
            get
            {
                return mServings;
            }
            protected set
            {
                mServings = value;

                if (mServings < 0)
                {
                    mServings = 0;
                }

                if (mServings >= ChocolateFountain.kTotalServings)
                {
                    SetGeometryState("full");
                }
                else if (mServings == 0)
                {
                    SetGeometryState("empty");
                    StopDrip();
                }
                else if (mServings <= ChocolateFountain.kTotalServings / 2)
                {
                    SetGeometryState("half");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A charred fountain is shown empty and burnt. PreDispose then sets servings to zero and
        /// stops the spoilage alarm, the broadcaster and the effects before the base handler runs.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            if (charred)
            {
                SetGeometryState("empty");
                SetMaterial("Burnt");
                PreDispose();
            }
            base.OnCharredChanged(charred);
        }

        /// <summary>
        /// Called by the spoilage alarm and when the last serving is taken. A cleanable fountain
        /// that is not charred is forced dirty, shown "Spoiled", and given the stink effect, and
        /// its counter parent is dirtied too. The drip is restarted so its effect name is rebuilt
        /// from the current material. The alarm handle is cleared either way.
        /// </summary>
        protected void OnSpoiled()
        {
            if (IsCleanable && !Charred)
            {
                Cleanable.ForceDirty();
                SetMaterial("Spoiled");
                StartStinkVFX();
                StopDrip();
                StartDrip();

                Counter counter = Parent as Counter;
                if (counter != null && counter.IsCleanable)
                {
                    counter.Cleanable.ForceDirty();
                }
            }

            if (mSpoilageAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mSpoilageAlarm);
                mSpoilageAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// The type pattern also skips a null actor list. Sims already using the fountain, busy
        /// sims, sims with a queued interaction and sims that cannot see it are passed over. Each
        /// of the rest gets the kChanceToReactToGeyser roll, then the Fun bonus and a hidden
        /// GeyserReaction.
        /// </summary>
        private static void ReactToGeyser(ChocolateFountain fountain)
        {
            if (fountain.LotCurrent.GetAllActors() is List<Sim> actors)
            {
                InteractionInstance geyserInteraction;
                foreach (Sim sim in actors)
                {
                    if (!fountain.ActorsUsingMe.Contains(sim)
                        && sim.IsStandingIdle
                        && sim.InteractionQueue.Count <= 0
                        && RandomUtil.RandomChance(kChanceToReactToGeyser)
                        && sim.CanSeeObject(fountain))
                    {
                        sim.Motives.ChangeValue(CommodityKind.Fun, kFunMotiveBonusForGeyser);
                        geyserInteraction = GeyserReaction.Singleton.CreateInstance(fountain, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, true);
                        geyserInteraction.Hidden = true;
                        sim.InteractionQueue.Add(geyserInteraction);
                    }
                }
            }
        }

        /// <summary>
        /// Callback of the repeating geyser alarm. With the defaults it rolls 15% every 30 minutes
        /// and starts the geyser only while servings remain.
        /// </summary>
        protected void OnGeyser()
        {
            if (RandomUtil.RandomChance(kChanceForGeyser))
            {
                if (ServingsRemaining > 0)
                    StartGeyser();
            }
        }

        /// <summary>
        /// Stops and disposes the geyser effect and nulls the handle, so StartGeyser's null check
        /// can create a new one.
        /// </summary>
        protected void StopGeyser()
        {
            if (mGeyserEffects != null)
            {
                mGeyserEffects.Stop();
                mGeyserEffects.Dispose();
                mGeyserEffects = null;
            }
        }

        /// <summary>
        /// Appends the current material, so a fresh Dark fill gives
        /// "store_chocolateFountain_geyserTableDark" and a spoiled one gives
        /// "store_chocolateFountain_geyserTableSpoiled".
        /// </summary>
        string GeyserEffectName()
        {
            StringBuilder geyserEffectsName = new StringBuilder("store_chocolateFountain_geyserTable");
            geyserEffectsName.Append(FlavorMaterial);
            return geyserEffectsName.ToString();
        }

        /// <summary>
        /// Replaces any running geyser with one named for the current material, attached to the
        /// same fountain slot as the drip and stink effects. ReactToGeyser runs even when the
        /// effect could not be created.
        /// </summary>
        protected void StartGeyser()
        {
            if (mGeyserEffects != null)
            {
                StopGeyser();
            }

            if (mGeyserEffects == null)
            {
                mGeyserEffects = VisualEffect.Create(GeyserEffectName());
                if (mGeyserEffects != null)
                {
                    mGeyserEffects.ParentTo(this, (Slot)0x318A282C);
                    mGeyserEffects.Start();
                }
            }

            ReactToGeyser(this);
        }

        /// <summary>
        /// Reuses the existing handle. If that effect has already started it returns at once,
        /// otherwise it attaches and starts the effect, creating it first when the handle is null.
        /// </summary>
        public void StartStinkVFX()
        {
            if (mStinkVFXHandle == null)
            {
                mStinkVFXHandle = VisualEffect.Create("store_chocolateFountain_stink");
            }
            else if (mStinkVFXHandle.HasEffectStarted())
            {
                return;
            }

            if (mStinkVFXHandle != null)
            {
                mStinkVFXHandle.ParentTo(this, (Slot)0x318A282C);
                mStinkVFXHandle.Start();
            }
        }
        /// <summary>
        /// Stops and disposes the stink effect. CleanOut and PreDispose call it.
        /// </summary>
        public void StopStinkVFX()
        {
            if (mStinkVFXHandle != null)
            {
                mStinkVFXHandle.Stop();
                mStinkVFXHandle.Dispose();
                mStinkVFXHandle = null;
            }
        }

        /// <summary>
        /// Builds the drip effect name from the current material, in the same way GeyserEffectName
        /// does.
        /// </summary>
        string DripEffectName()
        {
            string baseName = "store_chocolateFountain_dripsTable";
            StringBuilder name = new StringBuilder(baseName.ToString());
            name.Append(FlavorMaterial);
            return name.ToString();
        }

        /// <summary>
        /// Always restarts the drip, so a material change since the last start is picked up in the
        /// new effect name.
        /// </summary>
        protected void StartDrip()
        {
            if (mDripEffect != null)
            {
                StopDrip();
            }

            if (mDripEffect == null)
            {
                mDripEffect = VisualEffect.Create(DripEffectName());
                if (mDripEffect != null)
                {
                    mDripEffect.ParentTo(this, (Slot)0x318A282C);
                    mDripEffect.Start();
                }
            }
        }

        /// <summary>
        /// Stops the drip if it is running. The ServingsRemaining setter also calls it when
        /// servings reach zero.
        /// </summary>
        protected void StopDrip()
        {
            if (mDripEffect != null)
            {
                mDripEffect.Stop();
                mDripEffect.Dispose();
                mDripEffect = null;
            }
        }

        /// <summary>
        /// Uses the HaveSome snapshot. A sim who started on a spoiled fountain gets the
        /// material-based name, and a sim who started on a fresh one gets the plain flavour name,
        /// even if the fountain has spoiled since.
        /// </summary>
        private string FaceDripEffectName()
        {
            string baseName = "store_chocolateFountain_mouth";
            StringBuilder name = new StringBuilder(baseName.ToString());

            if (mTargetSpoiledAtStartOfHaveSome)
            {
                name.Append(FlavorMaterial);
            }
            else
            {
                name.Append(FlavorMaterialNoSpoiled);
            }

            return name.ToString();
        }

        /// <summary>
        /// Attaches the drip effect to the eating sim's lower lip rather than to the fountain.
        /// There is one handle per fountain, so a second eater's drip replaces the first.
        /// </summary>
        protected void StartFaceDrip(Sim actor)
        {
            if (mFaceDripEffect != null)
            {
                StopFaceDrip();
            }

            if (mFaceDripEffect == null)
            {
                mFaceDripEffect = VisualEffect.Create(FaceDripEffectName());
                if (mFaceDripEffect != null)
                {
                    mFaceDripEffect.ParentTo(actor, Sim.FXJoints.LowerLip);
                    mFaceDripEffect.Start();
                }
            }
        }

        protected void StopFaceDrip()
        {
            if (mFaceDripEffect != null)
            {
                mFaceDripEffect.Stop();
                mFaceDripEffect.Dispose();
                mFaceDripEffect = null;
            }
        }

        /// <summary>
        /// Callback of the impressed broadcaster from OnStartup. It rolls
        /// kChanceToBeImpressedByFountain and adds the impressed buff only if the sim does not
        /// already have it.
        /// </summary>
        private static void ReactToFountain(Sim sim, ReactionBroadcaster broadcaster)
        {
            if (RandomUtil.RandomChance(ChocolateFountain.kChanceToBeImpressedByFountain))
            {
                BuffManager buffMan = sim.BuffManager;

                if (!buffMan.HasElement(ChocolateFountain.kImpressedByChocolateFountainBuffStore))
                {
                    buffMan.AddElement(ChocolateFountain.kImpressedByChocolateFountainBuffStore, (Origin)0);
                }
            }
        }
        #endregion
        #region Methods (Miscellaneous)

        /// <summary>
        /// In live mode a reset only clears the slot reservations. Outside live mode it forces the
        /// fountain clean, and through FountainCleanable that empties it with PreDispose.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            if (GameStates.IsLiveState)
            {
                if (mTableSlotsInUse != null)
                {
                    mTableSlotsInUse.Clear();
                }
            }
            else if (Cleanable != null)
            {
                Cleanable.ForceClean();
            }

            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Dispose and Destroy both run PreDispose first. Each of its steps checks its handle or
        /// effect before acting, so running it more than once finds nothing left to stop.
        /// </summary>
        public override void Dispose()
        {
            PreDispose();
            base.Dispose();
        }

        /// <summary>
        /// Cancels the spoilage alarm, disposes the impressed broadcaster, sets servings to 0
        /// (which shows "empty" and stops the drip), clears the slot reservations, and stops the
        /// geyser, drip and stink effects.
        /// </summary>
        public void PreDispose()
        {
            if (mSpoilageAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mSpoilageAlarm);
                mSpoilageAlarm = AlarmHandle.kInvalidHandle;
            }

            if (mImpressedByChocolateFountainBroadcast != null)
            {
                mImpressedByChocolateFountainBroadcast.Dispose();
                mImpressedByChocolateFountainBroadcast = null;
            }

            ServingsRemaining = 0;

            if (mTableSlotsInUse != null)
            {
                mTableSlotsInUse.Clear();
            }


            StopGeyser();
            StopDrip();
            StopStinkVFX();
        }

        public override void Destroy()
        {
            PreDispose();
            base.Destroy();
        }

        /// <summary>
        /// Starts with zero servings, so a new fountain shows "empty" until it is filled.
        /// </summary>
        public override void OnCreation()
        {
            ServingsRemaining = 0;
            base.OnCreation();
        }

        /// <summary>
        /// Reads the surface slot the fountain sits in and takes its chair slots as standing spots,
        /// or the parent's containment slots when there are none. It clears reservations for the
        /// new slot set. It does nothing when there is no surface parent or no containing slot.
        /// </summary>
        public void SetupRoutingSlots()
        {
            if (Parent is ISurface surface)
            {
                SurfacePair surfaces = surface.Surface;
                SurfaceSlot slot = surfaces.GetSurfaceSlotFromContainedObject(this);

                if (slot != null)
                {
                    mTableSlots = slot.ChairSlots;

                    if (mTableSlots == null)
                    {
                        mTableSlots = ((IGameObject)surface).GetContainmentSlots();
                    }

                    mTableSlotsInUse.Clear();
                }
            }
        }

        /// <summary>
        /// Adds the FountainCleanable and family-inventory components and registers the five
        /// interactions shown to players. It starts the impressed broadcaster, subscribes to lot
        /// placement events, and sets up routing slots for the current parent.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            // Add Cleanable Component
            AddComponent<FountainCleanable>(new object[] { CleanableTuning });

            // Add Item Component
            AddComponent<ItemComponent>(new object[] { ItemComponent.FamilyInventoryItem });

            AddInteraction(ChocolateFountain.CleanOut.Singleton);
            AddInteraction(ChocolateFountain.ChangeChocolate.Singleton);
            AddInteraction(ChocolateFountain.HaveSome.Singleton);
            AddInteraction(ChocolateFountain.DrinkFrom.Singleton);
            AddInteraction(ChocolateFountain.FrankenSimConverse.Singleton);

            mImpressedByChocolateFountainBroadcast = new ReactionBroadcaster(this, kImpressedByChocolateFountainBroadcastParams,
                new ReactionBroadcaster.BroadcastCallback(ReactToFountain));

            // The handler fires for every object placed on the lot. OnPlacedInWorldHandler itself
            // checks whether the placed object is this fountain.
            World.OnObjectPlacedInLotEventHandler += new EventHandler(OnPlacedInWorldHandler);

            SetupRoutingSlots();
        }

        private static IGameObject GetHandToolObjectFromId(ObjectGuid guid)
        {
            IScriptProxy proxyFromId = Simulator.GetProxyPreInit(guid);
            if (proxyFromId != null)
            {
                return (proxyFromId.Target as IGameObject);
            }

            return null;
        }

        /// <summary>
        /// Virtual so a subclass can change what happens on a fill. It removes both old alarms
        /// before adding new ones, so a refill restarts the 22-hour spoil clock and the geyser
        /// rolls rather than stacking them.
        /// </summary>
        protected virtual void FountainFilled()
        {
            // Remove any old alarm if we do have one, then start a new one
            if (mSpoilageAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mSpoilageAlarm);
                mSpoilageAlarm = AlarmHandle.kInvalidHandle;
            }

            if (mGeyserAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mGeyserAlarm);
                mGeyserAlarm = AlarmHandle.kInvalidHandle;
            }

            mSpoilageAlarm = AddAlarm(kHoursUntilSpoiled, TimeUnit.Hours, new AlarmTimerCallback(OnSpoiled), "ChocolateFountain: Chocolate Spoiled", AlarmType.NeverPersisted);
            mGeyserAlarm = AddAlarmRepeating(kMinutesUntilNextRollForGeyser, TimeUnit.Minutes, new AlarmTimerCallback(OnGeyser), kMinutesUntilNextRollForGeyser, TimeUnit.Minutes, "ChocolateFountain: Roll for Geyser", AlarmType.NeverPersisted);
        }

        /// <summary>
        /// Only when the placed object is this fountain and it needs cleaning does it reapply the
        /// dirty state, the "Spoiled" material and the stink. The routing slots are recomputed
        /// after any placement.
        /// </summary>
        private void OnPlacedInWorldHandler(object sender, EventArgs e)
        {
            World.OnObjectPlacedInLotEventArgs placedEvt = e as World.OnObjectPlacedInLotEventArgs;
            GameObject go = GameObject.GetObject(placedEvt.ObjectId);

            if (go == this && go.Cleanable.NeedsToBeCleaned)
            {
                Cleanable.ForceDirty();
                SetMaterial("Spoiled");
                StartStinkVFX();
            }

            SetupRoutingSlots();
        }

        /// <summary>
        /// Falls back to the base tooltip in build/buy mode or when the fountain is empty.
        /// Otherwise it shows two lines, the localized flavour (with the "Spoiled" label added when
        /// cleaning is needed) and the remaining servings, for example 7.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            string title = null;

            if (LotManager.sIsBuildBuyModeOn || mCurrentFlavor == FountainFlavor.None)
                return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);

            string name = LocalizeString("Flavor_" + mCurrentFlavor.ToString("F"));

            if (Cleanable.NeedsToBeCleaned)
                name += " - " + LocalizeString("Spoiled");

            title = LocalizeString("CurrentFlavor") + ": " + name + "\n" + LocalizeString("ServingsRemaining") + ": " + ServingsRemaining.ToString();

            if (title == null)
            {
                return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
            }

            return new SimpleTextTooltip(title);
        }

        /// <summary>
        /// The fountain can only be placed as a child in slots of dining tables and counters.
        /// </summary>
        public override bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot)
        {
            if (objectWithSlot is TableDining || objectWithSlot is Counter)
                return true;

            return false;
        }

        /// <summary>
        /// Rejects a placement with no parent, using the shared "can't be on floor" message.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            if (Parent == null)
            {
                errorStr = Localization.LocalizeString("Ui/Feedback/BuildBuy/Errors:ObjectCantBeOnFloor");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds 0.1 body weight when the current weight is below 1.0 and the sim is close to full.
        /// With a Hunger motive that means within 5 of its maximum, so 0.5 becomes 0.6. Without a
        /// Hunger motive, the Bladder motive within 10 of its maximum is used. A sim that has
        /// neither is left unchanged.
        /// </summary>
        public void ActorGainWeight(Sim actor)
        {
            if (actor.Motives.GetMotive(CommodityKind.Hunger) == null)
            {

                if (actor.Motives.GetMotive(CommodityKind.Bladder) != null)
                {
                    if (actor.Motives.GetValue(CommodityKind.Bladder) >= actor.Motives.GetMax(CommodityKind.Bladder) - 10)
                    {
                        if (actor.SimDescription.Weight < 1.0f)
                        {
                            actor.SimDescription.ForceSetBodyShape((actor.SimDescription.Weight + 0.1f), actor.SimDescription.Fitness); //set weight to this new amount
                        }
                    }
                    return;
                }
                return;
            }


            if (actor.Motives.GetValue(CommodityKind.Hunger) >= actor.Motives.GetMax(CommodityKind.Hunger) - 5)
            {
                if (actor.SimDescription.Weight < 1.0f)
                {
                    actor.SimDescription.ForceSetBodyShape((actor.SimDescription.Weight + 0.1f), actor.SimDescription.Fitness);
                }
            }
        }

        /// <summary>
        /// On a counter it hands routing to SurfaceUtil and reserves nothing, so usedSlot stays 0.
        /// On a table it picks a free, lower, nearby slot that is closest to the actor, reserves it
        /// before walking and faces the fountain. If no slot works, it falls back to a radial
        /// route. It returns false when there is no surface parent.
        /// </summary>
        public bool RouteToChocolateFountain(Sim actor, InteractionInstance ii, out Slot usedSlot)
        {
            usedSlot = (Slot)0;

            if (Parent is Counter counter)
                return SurfaceUtil.RouteToObjectOnSurface(counter, actor, this);
            else if (mTableSlots == null)
                SetupRoutingSlots();

            if (Parent is ISurface surface)
            {
                if (mTableSlots != null)
                {
                    float currentTotalDistance = float.MaxValue;
                    Vector3 currentSlotPosition = Vector3.Empty;
                    Slot currentSlot = (Slot)0;
                    foreach (Slot slot in mTableSlots)
                    {
                        if (!mTableSlotsInUse.Contains(slot))
                        {
                            if (((IGameObject)surface).GetContainedObject(slot) == null)
                            {
                                Vector3 slotPosition = ((IGameObject)surface).GetSlotPosition(slot);

                                // Keeps only slots below the fountain, which rules out spots level
                                // with or above the tabletop.
                                if (slotPosition.y < Position.y)
                                {
                                    // A squared distance below 1.1 means the slot is within about
                                    // 1.05 metres of the fountain.
                                    if ((Position - slotPosition).LengthSqr() < 1.1f)
                                    {
                                        float totalDistance = (actor.Position - slotPosition).LengthSqr();

                                        if (totalDistance < currentTotalDistance)
                                        {
                                            currentTotalDistance = totalDistance;
                                            currentSlotPosition = slotPosition;
                                            currentSlot = slot;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // If we don't find one we haven't yet used, then we'll have to settle for one that is
                    if (currentSlot == (Slot)0)
                    {
                        currentTotalDistance = float.MaxValue;
                        currentSlotPosition = Vector3.Empty;

                        foreach (Slot slot in mTableSlots)
                        {
                            if (((IGameObject)surface).GetContainedObject(slot) == null)
                            {
                                Vector3 slotPosition = ((IGameObject)surface).GetSlotPosition(slot);

                                if (slotPosition.y < Position.y)
                                {
                                    if ((Position - slotPosition).LengthSqr() < 1.1f)
                                    {
                                        float totalDistance = (actor.Position - slotPosition).LengthSqr();

                                        if (totalDistance < currentTotalDistance)
                                        {
                                            currentTotalDistance = totalDistance;
                                            currentSlotPosition = slotPosition;
                                            currentSlot = slot;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A slot of 0 means none was found. A reserved slot stays in usedSlot even if
                    // the walk fails, so callers can release it.
                    if (currentSlot != (Slot)0)
                    {
                        mTableSlotsInUse.Add(currentSlot);
                        usedSlot = currentSlot;

                        if (actor.RouteToPoint(currentSlotPosition) && actor.RouteTurnToFace(Position))
                        {
                            return true;
                        }
                    }
                }

                // Fallback route to a ring at least mRouteRadialDistance from the fountain. It is
                // reached when no slot qualifies or when walking to the chosen slot fails.
                Route route = actor.CreateRoute();

                RouteDestinations.RadialRangeDestination dest = new RouteDestinations.RadialRangeDestination();
                dest.mCenterPoint = Position;
                dest.mConeVector = ((IGameObject)surface).ForwardVector;

                dest.mFacingPreference = RouteOrientationPreference.TowardsObject;
                dest.mfConeAngle = 0.0f;
                dest.mfMinRadius = mRouteRadialDistance;
                dest.mTargetObject = this;
                route.AddDestination(dest);

                // Adds a second destination facing the opposite way along the table's forward
                // vector, so the sim can approach from either long side.
                dest.mConeVector = -dest.mConeVector;
                route.AddDestination(dest);

                route.SetOption(Route.RouteOption.EmptyParameterFacingOverride, false);
                route.SetOption(Route.RouteOption.HasPreferredFacingRelativeToObject, false);
                route.Plan();

                if (actor.DoRoute(route))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Slot 0 is the "nothing reserved" value from RouteToChocolateFountain and is ignored.
        /// Remove drops only one entry, which matches the one Add per reservation.
        /// </summary>
        public void RemoveTableSlotInUse(Slot slot)
        {
            if (slot != (Slot)0)
                mTableSlotsInUse.Remove(slot);
        }



        #endregion

        #region Classes

        /// <summary>
        /// Cleanable component that empties the fountain through PreDispose before the base class
        /// cleans it, whether cleaning happens on its own or is forced by CleanOut or DoReset.
        /// </summary>
        public class FountainCleanable : CleanableComponent
        {
            private FountainCleanable() { }
            public FountainCleanable(ChocolateFountain o, CleanableComponent.Tuning tuning) : base(o, tuning) { }
            public override void SelfClean()
            {
                ChocolateFountain fountain = mScriptObject as ChocolateFountain;
                if (fountain != null)
                {
                    fountain.PreDispose();
                }

                base.SelfClean();
            }
            public override void ForceClean()
            {
                ChocolateFountain fountain = mScriptObject as ChocolateFountain;
                if (fountain != null)
                {
                    fountain.PreDispose();
                }

                base.ForceClean();
            }
        }

        /// <summary>
        /// None and Total bracket the five real flavours. ChangeChocolate draws random values
        /// between them, and their names form the "Flavor_" localization keys.
        /// </summary>
        public enum FountainFlavor
        {
            None,
            MilkChocolate,
            DarkChocolate,
            WhiteChocolate,
            ChocolateSwirl,
            Caramel,
            Total
        }

        /// <summary>
        /// Hidden reaction queued by ReactToGeyser. The sim turns to the fountain and plays one of
        /// three reactions picked at random, and it fails if the turn fails.
        /// </summary>
        sealed class GeyserReaction : Interaction<Sim, ChocolateFountain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            public class Definition : InteractionDefinition<Sim, ChocolateFountain, GeyserReaction>
            {
                protected override bool Test(Sim a, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) => true;

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    return LocalizeString("");
                }
            }            

            protected override bool Run()
            {
                if (Actor.RouteTurnToFace(Target.Position))
                {
                    ReactionTypes[] array = 
                    { 
                        ReactionTypes.Listening,
                        ReactionTypes.Conversational,
                        ReactionTypes.Wooed
                    };
                    return Actor.PlayReaction(RandomUtil.GetRandomObjectFromList(array), Target, ReactionSpeed.NowOrLater);
                }

                return false;
            }
        }

        /// <summary>
        /// Prop used as the skewer in HaveSome. It is carried and animated, but only its hidden
        /// proxy interaction is registered, so players cannot interact with it directly.
        /// </summary>
        [RuntimeExport]
        public class ChocolateFountainSkewer : GameObject, ICarryable, IHasRouteRadius
        {
            #region Script

            public const string kPackageName = "skewer";
            public const string kScriptClass = "Sims3.Store.Objects.ChocolateFountain+ChocolateFountainSkewer";

            public override void OnCreation()
            {
                base.OnCreation();
            }

            public override void OnStartup()
            {
                AddInteraction(ChocolateFountainSkewer.InteractionProxy.Singleton);
            }

            /// <summary>
            /// Reading InUse destroys a skewer that has lost its parent, so stray skewers are
            /// removed the next time they are checked. It always reports false.
            /// </summary>
            public override bool InUse
            {
                get
                {
                    if (Parent == null)
                        Destroy();
                    return false;
                }
            }

            /// <summary>
            /// Hides the prop and destroys it before the base dispose runs.
            /// </summary>
            public override void Dispose()
            {
                SetOpacity(0, 0);
                this.Destroy();
                base.Dispose();
            }

            public override void Destroy()
            {
                SetOpacity(0, 0);
                base.Destroy();
            }

            /// <summary>
            /// On reset the skewer is hidden and destroyed rather than restored, so it does not
            /// remain in the world after a reset.
            /// </summary>
            protected override void DoReset(ResetInformation resetInformation)
            {
                // Hack to ensure this skewer doesn't show up during normal gameplay
                SetOpacity(0, 0);
                Destroy();
                base.DoReset(resetInformation);
            }
            #endregion

            #region IHasRouteRadius Members
            /* This interface member controls the routing of Sims to skewers when in carrying mode. */
            public float CarryRouteToObjectRadius
            {
                // Radius used when routing to a skewer while carrying.
                get {  return 0.45f; }
            }
            #endregion

            #region ICarryable Members

            public string CarryModelName
            {
                get { return kPackageName; }
            } 
            #endregion

           
            #region InteractionProxy
            /// <summary>
            /// Registered on the skewer but never offered, since Test always returns false. Run
            /// throws if it is ever started.
            /// </summary>
            sealed class InteractionProxy : Interaction<Sim, ChocolateFountainSkewer>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                [DoesntRequireTuning]
                sealed class Definition : InteractionDefinition<Sim, ChocolateFountainSkewer, InteractionProxy>
                {
                    protected override string GetInteractionName(Sim a, ChocolateFountainSkewer target, InteractionObjectPair interaction)
                    {
                        return "Never Displayed: InteractionProxy";
                    }

                    protected override bool Test(Sim Actor, ChocolateFountainSkewer Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return false;
                    }
                }


                protected override bool Run()
                {
                    throw new NotImplementedException("This interaction should never be run");
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Lets a Frankenstein sim talk to the fountain using the shared appliance-conversation
        /// animation, showing random thought balloons and gaining social until stress ends the
        /// loop.
        /// </summary>
        class FrankenSimConverse : Interaction<Sim, ChocolateFountain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("These are the icons that will be used in positive speech balloons.")]
            private static string[] kFrankenSimConverseBalloonsPositive = new string[]{
			 "balloon_beakers",
			 "balloon_dragon",
			 "balloon_radioactive",
			 "balloon_pill",
			 "balloon_football"};

            [Tunable]
            [TunableComment("These are the icons that will be used in negative speech balloons.")]
            private static string[] kFrankenSimConverseBalloonsNegative = new string[] {
			 "balloon_moodlet_exhilaratingShower",
			 "balloon_moodlet_pregnant",
			 "balloon_policecar",
			 "balloon_veggies",
			 "balloon_babybottle"};

            private sealed class Definition : InteractionDefinition<Sim, ChocolateFountain, FrankenSimConverse>
            {
                protected override bool Test(Sim a, ChocolateFountain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to sims whose description marks them as Frankenstein.
                    return (a.SimDescription.IsFrankenstein);
                }

                protected override string GetInteractionName(Sim actor, ChocolateFountain target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Counters/ICounterSurfaceAppliance/FrankenSimConverse:InteractionName", new object[0]);
                }
            }

            protected override bool Run()
            {
                Slot useSlot;
                if (!Target.RouteToChocolateFountain(Actor, this, out useSlot))
                {
                    Target.RemoveTableSlotInUse(useSlot);
                    return false;
                }

                StandardEntry();


                // Converse with Sim
                EnterStateMachine("ConverseWithAppliance", "Enter", "x");
                // The animation's "counter" actor is whatever object the fountain sits on, which
                // can be a table, and the fountain fills the "microwave" role with isMicrowave set
                // to false.
                SetActor("counter", Target.Parent);
                SetActor("microwave", Target);

                AnimateSim("Enter");
                BeginCommodityUpdates();
                SetParameter("isMicrowave", false);
                AnimateSim("ConverseLoop");

                // Loops LoopDel until the stress check or another exit reason ends it, and returns
                // the loop's result.
                bool result = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), mCurrentStateMachine);
                AnimateSim("Exit");
                EndCommodityUpdates(result);

                StandardExit();
                Target.RemoveTableSlotInUse(useSlot);
                return result;
            }

            /// <summary>
            /// Ends the loop when StressExitCheck fires. It shows a new balloon only when none is
            /// showing, and adds 6 SocialRelation on every tick.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData ld)
            {
                if (Actor.Motives.StressExitCheck())
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                if (!Actor.ThoughtBalloonManager.HasBallon)
                {
                    bool positive = RandomUtil.CoinFlip();
                    // The positive icons go with a happy axis; the two stay paired.
                    string BallonIcon = RandomUtil.GetRandomStringFromList(positive ? kFrankenSimConverseBalloonsPositive : kFrankenSimConverseBalloonsNegative);

                    ThoughtBalloonManager.BalloonData topic = new ThoughtBalloonManager.BalloonData(BallonIcon);
                    topic.BalloonType = ThoughtBalloonTypes.kHappyBalloon;
                    topic.LowAxis = positive ? ThoughtBalloonAxis.Happy : ThoughtBalloonAxis.Angry;
                    topic.Duration = ThoughtBalloonDuration.Medium;
                    Actor.ThoughtBalloonManager.ShowBalloon(topic);
                }
                Actor.Motives.ChangeValue(CommodityKind.SocialRelation, 6.0f);
            }
        }
    }
}
