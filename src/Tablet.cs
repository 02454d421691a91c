/*
 * Implements a carryable tablet that Sims use to read books found on their home lot, shop at a
 * bookstore, listen to skill audio programs, play games and do homework. Most activities come as a
 * pair of interactions: a PickUpTabletFor… interaction carries the tablet from the world and
 * pushes the matching activity as a continuation, and the activity itself can also run straight
 * from the Sim's inventory. Each activity starts with StartUsingTablet and ends with
 * ShouldPutInInventory followed by StopUsingTablet. An audio program outlives its interaction as a
 * buff whose instance links back to the tablet through mAudioProgram, adds skill points from a
 * one-minute alarm and removes itself once listening is no longer allowed.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ChildAndTeenUpdates;

namespace Sims3.Store.Objects
{
    #region Original class declaration
    /// <summary>
    /// Game object that lives in a Sim's inventory or hand and hosts every tablet interaction
    /// defined below, plus the buff that keeps an audio program running after its interaction ends.
    /// </summary>
    [RuntimeExportAttribute]
    public class Tablet : GameObject, ICarryable , IBaseCarryable , IHasRouteRadius , IUseCarrySitTransitions , ISuctionable , IDontUseAutonomouslyOutsideInRainObject , IGameObject , IScriptObject , IScriptLogic , IHasScriptProxy , IObjectUI , Sims3.SimIFace.CustomContent.IExportableContent
    #endregion Class declaration

    {
        #region Fields

        /// <summary>
        /// Buff instance of the audio program started from this tablet. BuffInstanceLTAPBS.Setup
        /// sets it and Shutdown clears it. While it is non-null, InUse reports true and CatalogName
        /// shows skill progress; StartUsingTablet, DoReset and Dispose end the program through it.
        /// </summary>
        public Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS mAudioProgram;
        /// <summary>
        /// Prefix for LocalizeString; the entry name is appended after a colon.
        /// </summary>
        private static readonly string sLocalizationKey = "Store/Objects/Tablet";
        /// <summary>
        /// Prefix for LocalizeAudioProgram, for picker rows, the buff description parameter and the
        /// buff's description key.
        /// </summary>
        private static readonly string sLocalizationKeyAudio = "Store/Objects/Tablet/AudioProgram";
        /// <summary>
        /// CanListenToAudioProgram compares the current interaction's text with the localized
        /// string for this key.
        /// </summary>
        private static string kRoutineMachineRepairKey = "Store/Objects/RoutineMachine:Repair";
        /// <summary>
        /// Buff id of the audio-program buff. Every HasElement, AddElement and RemoveElement call
        /// for listening in this class uses this id, so the buff itself is the flag for "currently
        /// listening".
        /// </summary>
        private const ulong kListeningToAudioProgramBuffStore = 11132721365296056001UL;
        /// <summary>
        /// While the Sim has the buff with this id, CanListenToAudioProgram returns false, which
        /// blocks a new program and ends a running one on the next alarm tick.
        /// </summary>
        private const ulong kHypnotizedBuffStore = 11132721365296056002UL;
        /// <summary>
        /// The ten skills offered as audio programs. PopulateAudioPrograms walks them in this
        /// order, so picker rows keep it; children skip six of them and any skill already at max
        /// level is left out.
        /// </summary>
        public static SkillNames[] kSkilledAudioPrograms = 
        {
            SkillNames.Cooking,
            SkillNames.Fishing,
            SkillNames.Handiness,
            SkillNames.Logic,
            SkillNames.Guitar,
            SkillNames.Gardening,
            SkillNames.Charisma,
            SkillNames.Athletic,
            SkillNames.Painting,
            SkillNames.Writing
        };
        /// <summary>
        /// Used twice: the buff passes it to TimeToGainLevel to size its timeout, and
        /// StillValidAlarmCallback divides it by 60 for the points added each minute. At the
        /// default 1000, each tick adds about 16.67 points.
        /// </summary>
        [TunableComment("Range: Positive float. Description: Skill points gained per hour or listening to audio program.")]
        [Tunable]
        private static float kSkillGainRate = 1000f;
        /// <summary>
        /// PlayGameOnTablet.LoopDel ends the game once the loop lifetime reaches this value;
        /// Technophobes use Computer.kTechnophobeTraitMaximumChatTime instead.
        /// </summary>
        [TunableComment("Range: Positive float. Description: Duration in minutes 'Play Game on Tablet' interaction will last.")]
        [Tunable]
        private static float kGamingDuration = 120f;
        /// <summary>
        /// Applied in the CalculateScore of ChooseBookOnTablet, PickUpTabletForGaming and
        /// PlayGameOnTablet. Computer Whiz is tested first, so a Sim with both traits gets only
        /// this multiplier.
        /// </summary>
        [Tunable]
        [TunableComment("Range: All Floats. Description: Autonomous Multiplier used for all Tablet interactions for Sims with 'Computer Whiz' trait.")]
        private static float kCompWhizMultiplier = 2f;
        /// <summary>
        /// Applied only when the Sim lacks the Computer Whiz trait, because each scoring method
        /// tests that trait first in an if/else.
        /// </summary>
        [TunableComment("Range: All Floats. Description: Autonomous Multiplier used for all Tablet interactions for Sims with 'Technophobe' trait.")]
        [Tunable]
        private static float kTechnophobeMultiplier = 0.25f;
        /// <summary>
        /// The comparison is "fun &gt;= threshold fails", so autonomy only picks gaming while Fun
        /// is strictly below this value; at exactly 75 the Test fails. User-directed gaming ignores
        /// it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: All Floats. Description: Fun motive Threshold below which 'Play Game' becomes available to autonomous Sims.")]
        private static float kPlayGameFunThreshold = 75f;
        /// <summary>
        /// DoHomeworkOnTablet.LoopDel multiplies Homework.GetCompletionRate by this, so at 2
        /// homework progresses twice as fast as the rate the homework reports.
        /// </summary>
        [TunableComment("Range: Positive float. Description: Multiplier applied to normal rate of homework completion.")]
        [Tunable]
        private static float kHomeworkRateMultiplier = 2f;
        /// <summary>
        /// Passed to StartGainAndAddSkillIfNeeded for Logic when homework starts; gain stops after
        /// the loop and again in Cleanup.
        /// </summary>
        [TunableComment("Range: Positive float. Description: The number of homework skill points gained per minute.")]
        [Tunable]
        private static float kHomeworkSkillPPM = 2f;
        /// <summary>
        /// Fun rate set when the Sim has already read this book; for skill books DoReadBookOnTablet
        /// then overrides Fun to 0.
        /// </summary>
        [TunableComment("Range: Positve float. Description: Multiplier for how much fun a sim has re-reading a book.  GPE Default: 0.5")]
        [Tunable]
        private static float kBookRepeatFunRate = 0.5f;

        #endregion

        /// <summary>
        /// Only forwards to the base; components and interactions are set up in OnStartup.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Adds the inventory item component, restricts which inventories accept the tablet, then
        /// registers interactions. The world list adds the PickUpTabletFor… interactions, which
        /// carry the tablet first; the inventory list holds only activities, since each one takes
        /// the tablet out of the inventory itself.
        /// </summary>
        public override void OnStartup()
        {
            // The component must exist before the next line, which reads ItemComp to install the
            // inventory filter.
            AddComponent<ItemComponent>((object[])new ItemComponent[1]
      {
        ItemComponent.SimInventoryItem
      });
            // With this delegate, only inventories owned by a Sim of child age or older accept the
            // tablet.
            this.ItemComp.CanAddToInventoryDelegate = new ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
            base.OnStartup();
            // ChooseBookOnTablet is registered on both lists and itself decides between a direct
            // read and a pick-up.
            this.AddInteraction(Tablet.ChooseBookOnTablet.Singleton);
            this.AddInteraction(Tablet.PickUpTabletForShopping.Singleton);
            this.AddInteraction(Tablet.ShopForBooksOnTablet.Singleton);
            this.AddInteraction(Tablet.PickUpTabletForAudio.Singleton);
            this.AddInteraction(Tablet.ListenToAudioProgram.Singleton);
            this.AddInteraction(Tablet.PickUpTabletForGaming.Singleton);
            this.AddInteraction(Tablet.PlayGameOnTablet.Singleton);
            this.AddInteraction(Tablet.PickUpTabletForHomework.Singleton);
            this.AddInteraction(Tablet.DoHomeworkOnTablet.Singleton);
            this.AddInteraction(Tablet.StopAudioProgramFromTablet.Singleton);
            // Inventory-side interactions; their RunFromInventory paths remove the tablet from the
            // inventory and add the actor to its use list.
            this.AddInventoryInteraction(Tablet.ChooseBookOnTablet.Singleton);
            this.AddInventoryInteraction(Tablet.ShopForBooksOnTablet.Singleton);
            this.AddInventoryInteraction(Tablet.ListenToAudioProgram.Singleton);
            this.AddInventoryInteraction(Tablet.PlayGameOnTablet.Singleton);
            this.AddInventoryInteraction(Tablet.DoHomeworkOnTablet.Singleton);
            this.AddInventoryInteraction(Tablet.StopAudioProgramFromTablet.Singleton);
        }

        /// <summary>
        /// Ends any running audio program before the reset. Removing the buff runs Shutdown, which
        /// clears mAudioProgram and the listener's alarm, earbud and stop interaction.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            if (this.mAudioProgram != null)
                this.mAudioProgram.RemoveMe();
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Same teardown as DoReset, so a listener's buff never keeps pointing at a destroyed
        /// tablet.
        /// </summary>
        public override void Dispose()
        {
            if (this.mAudioProgram != null)
                this.mAudioProgram.RemoveMe();
            base.Dispose();
        }

        /// <summary>
        /// Builds the full key from the prefix, a colon and the name; "ReadBook" becomes
        /// "Store/Objects/Tablet:ReadBook".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Tablet.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Skill names are used as entry names here; SkillNames.Logic looks up
        /// "Store/Objects/Tablet/AudioProgram:Logic".
        /// </summary>
        private static string LocalizeAudioProgram(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Tablet.sLocalizationKeyAudio + ":" + name, parameters);
        }

        /// <summary>
        /// While an audio program is running and an active Sim exists, the name embeds the active
        /// Sim's progress in the program's skill as a percentage; otherwise it is the plain base
        /// name. The active Sim is read from Sim.ActiveActor, not from the buff.
        /// </summary>
        public override string CatalogName
        {
            get
            {
                if (this.mAudioProgram != null)
                {
                    Sim activeActor = Sim.ActiveActor;
                    if (activeActor != null)
                    {
                        string catalogName = base.CatalogName;
                        Skill element = activeActor.SkillManager.GetElement(this.mAudioProgram.mSkill);
                        string localizedSkillName = Skill.GetLocalizedSkillName(this.mAudioProgram.mSkill, (Sims3.UI.CAS.ISimDescription)activeActor.SimDescription);
                        // Progress is scaled to a percentage: 0.42 shows as 42. A Sim who has not
                        // learned the skill shows 0.
                        float progress = element != null ? element.Progress * 100f : 0f;
                        return Tablet.LocalizeString("CatalogNameWhenGainingSkill", (object)activeActor, (object)catalogName, (object)localizedSkillName, (object)progress);
                    }
                }
                return base.CatalogName;
            }
        }

        /// <summary>
        /// A running audio program marks the tablet as in use even when nobody holds it or has it
        /// in the use list.
        /// </summary>
        public override bool InUse
        {
            get
            {
                if (this.mAudioProgram != null)
                    return true;
                return base.InUse;
            }
        }

        /// <summary>
        /// Fixed route radius used when carrying the tablet to a target.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            get { return 0.45f; }
        }

        public string CarryModelName
        {
            get { return "book"; }
        }

        /// <summary>
        /// Accepts every suction request and ignores both arguments.
        /// </summary>
        public bool OnSuctioned(Sim actor, bool isOutOfControl)
      {
        return true;
      }

        /// <summary>
        /// Returns Book objects whose owner lot is the actor's home lot, scanning every Book in the
        /// world. With justFirst the list stops at the first match and serves as a cheap existence
        /// test. With noDuplicates (ignored when justFirst is set) a book is skipped if one with
        /// the same BookId is already kept, so two copies of id 7 and one of id 9 yield the first
        /// copy of 7 and the 9. A null actor gets an empty list.
        /// </summary>
        public static List<Book> GetBooksOnMyLot(Sim actor, bool justFirst, bool noDuplicates)
        {
            var list = new List<Book>();
            if (actor == null)
            {
                return list;
            }
            Lot lotHome = actor.LotHome;
            foreach (Book book in Queries.GetObjects<Book>())
            {
                // Books on other lots or in other households are skipped, including books owned by
                // nobody unless the actor has no home lot.
                if (book.GetOwnerLot() != lotHome)
                    continue;
                if (!justFirst && noDuplicates)
                {
                    // Linear search of the books kept so far, so the first copy found of each
                    // BookId wins.
                    var match = list.Exists(toTest => toTest.BookId == book.BookId);
                    if (match)
                    {
                        continue;
                    }
                }
                list.Add(book);
                // Early return makes the result hold at most one book.
                if (justFirst)
                {
                    return list;
                }
            }
            return list;
        }

        /// <summary>
        /// Shared entry step for every activity. It ends any audio program on this tablet, lets a
        /// standing Sim step away from the spot, acquires the posture state machine through the
        /// given delegate when smcRef is null, and gives Technophobes a paused nervous buff with
        /// Fun gain cut to zero. Callers pass their own mCurrentStateMachine by ref, so the
        /// acquired machine becomes the interaction's.
        /// </summary>
        public void StartUsingTablet(Sim actor, bool bFromInventory, InteractionInstance ii, Posture.GetStateMachineDelegate del, ref StateMachineClient smcRef)
        {
            // The tablet serves one purpose at a time: starting any activity removes the listening
            // buff from whichever Sim is listening to this tablet, not only from the actor.
            if (this.mAudioProgram != null)
                this.mAudioProgram.RemoveMe();
            if (actor.Posture is Sim.StandingPosture)
            {
                if (!bFromInventory)
                {
                    // Only when the tablet was carried in from the world does the Sim wander
                    // within the book-reading distances, staying in its current room.
                    actor.Wander(Book.kReadStandingWanderDistanceMin, Book.kReadStandingWanderDistanceMax, RouteDistancePreference.PreferFurthestFromRouteOrigin, new int[1] { actor.RoomId }, false);
                }
                // Single-element array with the actor's object id, handed to the idle check
                // together with the actor id.
                ulong[] cur_sim_oid_arr = new ulong[] { actor.ObjectId.Value };
                // A second wander happens only when this activity is the actor's current
                // interaction and the idle check returns nonzero; in that case the standing Sim
                // moves again within its room.
                if (actor.CurrentInteraction == ii && Route.IsOkToIdleAtCurrentLocation(actor.ObjectId, cur_sim_oid_arr, Sim.kPortalIntersectRadius, actor.SimDescription.AgeGenderSpecies) != 0)
                {
                    actor.Wander(Book.kReadStandingWanderDistanceMin, Book.kReadStandingWanderDistanceMax, RouteDistancePreference.PreferFurthestFromRouteOrigin, new int[1]
              {
                actor.RoomId
              }, false);
                }
            }
            // An existing machine is reused; the delegate, which builds and enters the
            // Tablet_store machine, runs only when none is attached yet.
            if (smcRef == null)
            {
                smcRef = actor.Posture.GetPostureStateMachine(PostureInteractions.IdleAfter, del);
            }
            // Technophobes get NervousSpeakerAudio added paused; StopUsingTablet and each
            // activity's Cleanup unpause it. Fun gain is set to 0 only if the interaction already
            // has a Fun update.
            if (actor.HasTrait(TraitNames.Technophobe))
            {
                actor.BuffManager.AddElementPaused(BuffNames.NervousSpeakerAudio, Origin.FromInteraction);
                if (ii.HasCommodityUpdate(CommodityKind.Fun))
                {
                    ii.BeginCommodityUpdate(CommodityKind.Fun, 0f);
                }
            }
        }

        /// <summary>
        /// Shared exit step. It clears gainSkill, destroys a one-shot-delete book after detaching
        /// the tablet from the actor's opportunities, tells the animation whether the tablet goes
        /// to inventory, requests the Exit state, pushes PutTabletDown when it does not, unpauses
        /// the nervous buff and plays an embarrassed reaction for Technophobes. Every path returns
        /// true.
        /// </summary>
        public bool StopUsingTablet(Sim actor, Book bookBeingRead, StateMachineClient smc, bool bPutInInventory)
        {
            smc.SetParameter("gainSkill", false);
            if ((bookBeingRead != null) && bookBeingRead.IsOneShotDelete)
            {
                if (actor.SimDescription.TeenOrAbove)
                {
                    smc.SetParameter("gainSkill", false);
                }
                if (actor.OpportunityManager != null)
                {
                    // Each of the actor's opportunities drops this tablet before the book is
                    // destroyed.
                    foreach (Opportunity opportunity in actor.OpportunityManager.List)
                    {
                        opportunity.DetachObject(this);
                    }
                }
                bookBeingRead.Destroy();
            }
            // Must be set before the Exit request below so the exit animation takes the matching
            // branch.
            smc.SetParameter("inInventory", bPutInInventory);
            if (bPutInInventory)
            {
                // When the animation fires script event 100 during the exit,
                // PutTabletInInventoryHandler moves the tablet from the hand into the parent's
                // inventory.
                smc.AddOneShotScriptEventHandler(100u, new SacsEventHandler(this.PutTabletInInventoryHandler));
                // The tablet leaves through the event handler, so the carry state machine is
                // cleared; a later PutTabletAway then sees null and does nothing.
                actor.CarryStateMachine = null;
                // Removes the actor from the use list only when the list is non-empty;
                // inventory-started activities added the actor with AddToUseList.
                if (base.ActorsUsingMe.Count > 0)
                {
                    this.RemoveFromUseList(actor);
                }
            }
            smc.RequestState("x", "Exit");
            if (!bPutInInventory)
            {
                // When the tablet is not stored, putting it down is queued as a continuation and
                // runs after this interaction.
                InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this, actor, actor.InheritedPriority(), false, true);
                actor.InteractionQueue.PushAsContinuation(instance, true);
            }
            // Unpaused whatever the Sim's traits are; StartUsingTablet added it paused only for
            // Technophobes.
            actor.BuffManager.UnpauseBuff(BuffNames.NervousSpeakerAudio);
            if (actor.HasTrait(TraitNames.Technophobe))
            {
                actor.PlayReaction(ReactionTypes.EmbarrassedBig, this, ReactionSpeed.NowOrInGreatDetail);
            }
            return true;
        }

        /// <summary>
        /// Handler for script event 100 queued by StopUsingTablet. If the tablet still has a
        /// parent, it is added to the parent's inventory, unparented and returned to its bind pose;
        /// an unparented tablet is left alone.
        /// </summary>
        private void PutTabletInInventoryHandler(StateMachineClient sender, IEvent evt)
        {
            if (base.Parent != null)
            {
                base.Parent.Inventory.TryToAdd(this);
                base.UnParent();
                base.ResetBindPose();
            }
        }

        /// <summary>
        /// Decides whether the tablet ends in the inventory (true) or is put down through
        /// PutTabletDown (false). It starts from fromInventory; on the home lot a relaxing posture
        /// or the absence of an ActiveSocial exit reason also gives true; a tablet interaction
        /// waiting next in the queue forces true. Example: taken from the floor on a community lot
        /// with nothing queued gives false.
        /// </summary>
        public bool ShouldPutInInventory(Sim actor, bool fromInventory)
        {
            bool result = fromInventory;
            // Off the home lot the two checks below are skipped, so the result stays whatever
            // fromInventory was.
            if (!result && actor.LotCurrent == actor.LotHome)
            {
                if (actor.Posture.Satisfies(CommodityKind.Relaxing, actor))
                {
                    result = true;
                }
                else if (!actor.HasExitReason(ExitReason.ActiveSocial))
                {
                    result = true;
                }
            }
            // Only the next queued interaction matters; those further down do not count.
            InteractionInstance nextInteraction = actor.InteractionQueue.GetNextInteraction();
            if (nextInteraction != null)
            {
                // Nine activity and pick-up types are listed; PutTabletDown and
                // StopAudioProgramFromTablet are not, so they do not force storage.
                if (nextInteraction is ChooseBookOnTablet || nextInteraction is PickUpTabletForShopping || nextInteraction is ShopForBooksOnTablet || nextInteraction is PickUpTabletForAudio || nextInteraction is ListenToAudioProgram || nextInteraction is PickUpTabletForGaming || nextInteraction is PlayGameOnTablet || nextInteraction is PickUpTabletForHomework || nextInteraction is DoHomeworkOnTablet)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Acts only while the actor has a carry state machine, and puts the tablet down onto the
        /// inventory surface, so PutTabletDown stores it as well.
        /// </summary>
        public void PutTabletAway(Sim actor)
        {
            if (actor.CarryStateMachine != null)
            {
                CarrySystem.PutDown(actor, SurfaceType.Inventory, true);
            }
        }

        /// <summary>
        /// Used as the ItemComponent inventory filter. Object-owned inventories return false, as do
        /// Sims younger than child.
        /// </summary>
        public bool CanAddToInventory(Inventory inventory)
        {
            Sim item = inventory.Owner as Sim;
            return !(item == null) && item.SimDescription.ChildOrAbove;
        }

        /// <summary>
        /// Combines every applicable discount multiplicatively, turns the result into a whole
        /// percentage and opens the shopping dialog for the bookstore's stock. Bought items go to
        /// the actor's inventory and FinishedCallBack runs when shopping ends. Always returns true.
        /// </summary>
        public bool ShowShoppingDialog(Sim actor, Bookstore bookstore)
        {
            // Fraction of full price still paid; each discount below multiplies it.
            float num = 1f;
            if (actor.HasTrait(TraitNames.BookshopBargainer))
            {
                num *= 1f - TraitTuning.BookshopBargainerSalePercentAdd / 100f;
            }
            if (actor.HasTrait(TraitNames.Haggler))
            {
                num *= 1f - TraitTuning.HagglerSalePercentAdd / 100f;
            }
            // Employee discount applies only when the actor's career location is this same
            // bookstore.
            if ((actor.Occupation != null) && (actor.Occupation.CareerLoc != null) && (actor.Occupation.CareerLoc.Owner == bookstore))
            {
                num *= 1f - (bookstore.TuningShopping.EmployeeDiscountPercent / 100f);
            }
            num *= 1f - (bookstore.SalePercentage / 100f);
            // Example: 10% and 5% trait discounts plus a 20% sale give 0.9 × 0.95 × 0.8 = 0.684,
            // so the discount is 31.6, and the int cast on the next line truncates it to 31.
            num = (1f - num) * 100f;
            ShoppingRabbitHole.StartShopping(actor, bookstore.ItemDictionary, (float)bookstore.TuningShopping.PercentPriceModifier, (int)num, 0, null, actor.Inventory, null, new ShoppingRabbitHole.ShoppingFinished(this.FinishedCallBack), new ShoppingRabbitHole.CreateSellableCallback(bookstore.CreateSellableObjectsList), true);
            return true;
        }

        /// <summary>
        /// Shows a notification only when the purchase went to the family inventory and a customer
        /// exists; otherwise nothing happens.
        /// </summary>
        private void FinishedCallBack(Sim customer, bool boughtItemForFamilyInventory)
        {
            if (customer != null)
            {
                if (boughtItemForFamilyInventory)
                {
                    customer.ShowTNSIfSelectable(Tablet.LocalizeString("PurchaseForFamilyInventory", new object[0]), StyledNotification.NotificationStyle.kSimTalking);
                }
            }
        }

        /// <summary>
        /// Checked by ShouldAdd before the listening buff is added and by StillValidAlarmCallback
        /// every minute; a false result blocks or ends the program. It fails when the Sim is at
        /// work, asleep, socializing, swimming or has the buff with id kHypnotizedBuffStore, and
        /// for the interactions listed below.
        /// </summary>
        public bool CanListenToAudioProgram(Sim actor)
        {
            if (actor.IsAtWork || actor.IsSleeping || actor.IsSocializing || actor.BuffManager.HasElement(kHypnotizedBuffStore) || (actor.Posture is SwimmingInPool))
            {
                return false;
            }
            InteractionInstance currentInteraction = actor.InteractionQueue.GetCurrentInteraction();
            if (currentInteraction != null)
            {
                // Any shower or bath interaction, the two computer chat interactions, or any
                // interaction whose target is a cell phone.
                if (currentInteraction is Shower.PutOutSelf || currentInteraction is Shower.TakeShower || currentInteraction is Shower.WooHooInShower || currentInteraction is Bathtub.TakeBath || currentInteraction is Bathtub.TakeBubbleBath || currentInteraction is Computer.ChatRandom || currentInteraction is Computer.ChatSpecific || currentInteraction.Target is PhoneCell)
                {
                    return false;
                }
                // Any interaction running the "routinemachine_store" state machine blocks
                // listening unless its text equals the localized repair name; the match is on
                // localized text.
                if (currentInteraction.mCurrentStateMachine != null && currentInteraction.mCurrentStateMachine.Name == "routinemachine_store" && currentInteraction.ToString() != Localization.LocalizeString(kRoutineMachineRepairKey, new object[0]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills a single-selection picker with one tab whose rows are audio-program skills.
        /// Children lose Cooking, Fishing, Gardening, Writing, Handiness and Charisma; skills with
        /// no static skill definition or already at max level are dropped. Each row's object is the
        /// SkillNames value, which callers read back with GetSelectedObject and cast to SkillNames.
        /// Example: a child with Logic maxed sees Guitar, Athletic and Painting.
        /// </summary>
        public static void PopulateAudioPrograms(Sim actor, ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
        {
            NumSelectableRows = 1;
            headers = new List<ObjectPicker.HeaderInfo>();
            listObjs = new List<ObjectPicker.TabInfo>();
            headers.Add(new ObjectPicker.HeaderInfo(Tablet.sLocalizationKeyAudio + ":Title", "Ui/Tooltip/ObjectPicker:Name", 250));
            List<ObjectPicker.RowInfo> content = new List<ObjectPicker.RowInfo>();
            // Stays false for a null actor, so only child Sims get the reduced list.
            bool isChild = false;
            if (actor != null && actor.SimDescription.Child)
            {
                isChild = true;
            }
            SkillNames[] childrenExcludeSkills = new SkillNames[]
            {
        SkillNames.Cooking,
        SkillNames.Fishing,
        SkillNames.Gardening,
        SkillNames.Writing,
        SkillNames.Handiness,
        SkillNames.Charisma
            };
            List<SkillNames> childrenExcludeSkillsList = new List<SkillNames>(childrenExcludeSkills);
            foreach (SkillNames skillnames in Tablet.kSkilledAudioPrograms)
            {
                if (isChild && childrenExcludeSkillsList.Contains(skillnames))
                {
                    continue;
                }
                Skill staticSkill = SkillManager.GetStaticSkill(skillnames);
                if (staticSkill == null)
                {
                    continue;
                }
                // A skill the Sim has never learned has no element and still appears, since it
                // cannot be maxed.
                Skill element = actor.SkillManager.GetElement(skillnames);
                if (element == null || !element.ReachedMaxLevel())
                {
                    List<ObjectPicker.ColumnInfo> list = new List<ObjectPicker.ColumnInfo>();
                    // Each row shows the skill's icon next to the localized program name keyed by
                    // the enum name.
                    ThumbnailKey thumbnailKey = new ThumbnailKey(staticSkill.IconKey, ThumbnailSize.Medium);
                    list.Add(new ObjectPicker.ThumbAndTextColumn(thumbnailKey, Tablet.LocalizeAudioProgram(skillnames.ToString(), new object[0])));
                    ObjectPicker.RowInfo item = new ObjectPicker.RowInfo(skillnames, list);
                    content.Add(item);
                }
            }
            ObjectPicker.TabInfo value = new ObjectPicker.TabInfo("Coupon", Tablet.LocalizeAudioProgram("TabName", new object[0]), content);
            listObjs.Add(value);
        }

        #region Interactions

        /// <summary>
        /// Reading entry point. It chooses a book (the one CalculateScore kept for autonomy, or the
        /// picker selection for the player) and pushes either ReadBookOnTablet directly when the
        /// tablet is in the actor's inventory, or PickUpTabletForReading to carry it first.
        /// </summary>
        public sealed class ChooseBookOnTablet : Interaction<Sim, Tablet>
        {
            public static readonly InteractionDefinition Singleton = (InteractionDefinition)new ChooseBookOnTablet.Definition();

            /// <summary>
            /// Book left on the definition by the last CalculateScore; null when the definition is
            /// not this type or no book scored.
            /// </summary>
            public Book AutonomyBook
            {
                get
                {
                    ChooseBookOnTablet.Definition definition = base.InteractionDefinition as ChooseBookOnTablet.Definition;
                    if (definition == null)
                        return (Book)null;
                    return definition.mAutonomyBook;
                }
            }

            protected override bool Run()
            {
                // Autonomous runs use the scored book, player runs use the picker row; without a
                // book the interaction fails before any posture change.
                Book book1 = base.Autonomous ? this.AutonomyBook : this.GetSelectedObject() as Book;
                if (book1 == null)
                    return false;
                // Cane, backpack and jetpack postures are dropped before reading starts.
                this.Actor.PopCanePostureIfNecessary();
                this.Actor.PopBackpackPostureIfNecessary();
                this.Actor.PopJetpackPostureIfNecessary();
                bool flag = false;
                this.BeginCommodityUpdates();
                // Tablet in the inventory: read directly. The continuation targets the book and
                // receives the tablet through mTablet; its fromInventory flag makes it take the
                // tablet out of the inventory.
                if (this.Actor.Inventory.Contains((IGameObject)this.Target))
                {
                    InteractionDefinition interactionDefinition = (InteractionDefinition)new Tablet.ReadBookOnTablet.Definition(true);
                    Tablet.ReadBookOnTablet continuation = interactionDefinition.CreateInstance((IGameObject)book1, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true) as Tablet.ReadBookOnTablet;
                    continuation.mTablet = this.Target;
                    flag = this.Actor.InteractionQueue.PushAsContinuation(continuation, false);
                }
                else
                {
                    // Tablet elsewhere: pick it up first; the definition carries the chosen book
                    // to the read step.
                    InteractionDefinition interactionDefinition = (InteractionDefinition)new Tablet.PickUpTabletForReading.Definition(book1);
                    InteractionInstance instance = interactionDefinition.CreateInstance((IGameObject)this.Target, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true);
                    flag = this.Actor.InteractionQueue.PushAsContinuation(instance, false);
                }
                // The push result only decides how commodity updates end; Run still returns true
                // after a failed push.
                this.EndCommodityUpdates(flag);
                return true;
            }

            protected override bool RunFromInventory()
            {
                return this.Run();
            }

            /// <summary>
            /// The tablet may leave inventories altogether or sit in the actor's own; moving into
            /// any other inventory invalidates the interaction.
            /// </summary>
            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            /// <summary>
            /// Definition that also scores autonomy itself, choosing the book the autonomous run
            /// will read.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, Tablet, ChooseBookOnTablet>, IOverridesCalculateScore
            {
                /// <summary>
                /// Written by CalculateScore and read through AutonomyBook.
                /// </summary>
                public Book mAutonomyBook;

                /// <summary>
                /// Shows the interaction whenever at least one book is on the home lot; readability
                /// is checked later by the picker and by scoring.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
          {
            List<Book> booksOnMyLot = Tablet.GetBooksOnMyLot(actor, true, false);
            if (booksOnMyLot.Count <= 0)
            {
                return false;
            }
            return true;
          }


                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("ReadBook");
                }

                /// <summary>
                /// One row per distinct book on the home lot, skipping sheet music and books that
                /// fail TestReadBook for this actor. All rows share a thumbnail resource keyed by
                /// the hash of "book_standard", varied per book by the hashes of its geometry and
                /// material state. Medical journals are titled by owner and current edition, other
                /// books by their data title.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Title", "Ui/Tooltip/ObjectPicker:Name", 250));
                    List<ObjectPicker.RowInfo> list = new List<ObjectPicker.RowInfo>();
                    GreyedOutTooltipCallback greyedOutTooltipCallback = (GreyedOutTooltipCallback)null;
                    foreach (Book mine in Tablet.GetBooksOnMyLot(parameters.Actor as Sim, false, true))
                    {
                        if (!(mine is SheetMusic) && mine.TestReadBook(parameters.Actor as Sim, parameters.Autonomous, ref greyedOutTooltipCallback))
                        {
                            List<ObjectPicker.ColumnInfo> content = new List<ObjectPicker.ColumnInfo>();
                            ResourceKey resourceKey = new ResourceKey((ulong)ResourceUtils.XorFoldHashString32("book_standard"), 0x01661233u, 1u);
                            ThumbnailKey key = new ThumbnailKey(resourceKey, ThumbnailSize.Medium, ResourceUtils.HashString32(mine.Data.GeometryState), ResourceUtils.HashString32(mine.Data.MaterialState));
                            MedicalJournalData data = mine.Data as MedicalJournalData;
                            if (data != null)
                            {
                                content.Add(new ObjectPicker.ThumbAndTextColumn(key, data.GetTitle((mine as MedicalJournal).mOwner, data.CurrentEdition)));
                            }
                            else
                            {
                                content.Add(new ObjectPicker.ThumbAndTextColumn(key, mine.Data.Title));
                            }
                            ObjectPicker.RowInfo item = new ObjectPicker.RowInfo(mine, content);
                            list.Add(item);
                        }
                    }
                    ObjectPicker.TabInfo value = new ObjectPicker.TabInfo("Coupon", Localization.LocalizeString("Ui/Caption/ObjectPicker:Books"), list);
                    listObjs.Add(value);
                }

                /// <summary>
                /// Picks the most interesting readable general book on the home lot and scales the
                /// base autonomy score by that interest and a trait multiplier. Only BookGeneral
                /// books passing the autonomous read test count. Example: best interest 3 for a
                /// Computer Whiz gives 3 × 2 = 6 times the base score. No qualifying book gives 0
                /// and leaves mAutonomyBook null.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    #region BestBook

                    float num1 = 0f;
                    // Cleared first so a book from an earlier scoring pass is never reused.
                    this.mAutonomyBook = (Book)null;
                    foreach (Book mine in Tablet.GetBooksOnMyLot(autonomy.Actor, false, true))
                    {
                        BookGeneral bookGeneral = mine as BookGeneral;
                        GreyedOutTooltipCallback callback = (GreyedOutTooltipCallback)null;
                        if (bookGeneral != null && bookGeneral.TestReadBook(autonomy.Actor, true, ref callback))
                        {
                            float interestInBook = Book.GetInterestInBook(autonomy.Actor, bookGeneral);
                            // Strict comparison from 0: ties keep the first book found, and books
                            // with interest 0 or below are never chosen.
                            if ((double)interestInBook > (double)num1)
                            {
                                this.mAutonomyBook = mine;
                                num1 = interestInBook;
                            }
                        }
                    }
                    if (this.mAutonomyBook == null)
                        return 0.0f;

                    if (autonomy.Actor.HasTrait(TraitNames.ComputerWhiz))
                    {
                        num1 *= Tablet.kCompWhizMultiplier;
                    }
                    else if (autonomy.Actor.HasTrait(TraitNames.Technophobe))
                    {
                        num1 *= Tablet.kTechnophobeMultiplier;
                    }

                    #endregion

                    return num1 * autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }
            }
        }

        /// <summary>
        /// Carries the tablet out of the world, or skips that when it is in the inventory, then
        /// pushes ReadBookOnTablet for the book stored on its definition.
        /// </summary>
        public sealed class PickUpTabletForReading : Interaction<Sim, Tablet>
        {
            /// <summary>
            /// Book passed through the Definition(Book) constructor; null when the definition is of
            /// another type.
            /// </summary>
            public Book BookToRead
            {
                get
                {
                    Tablet.PickUpTabletForReading.Definition index = base.InteractionDefinition as Tablet.PickUpTabletForReading.Definition;
                    if (index == null)
                        return (Book)null;
                    else
                        return index.mBook;
                }
            }

            /// <summary>
            /// A failed pick-up ends the interaction before any read is queued.
            /// </summary>
            protected override bool Run()
            {
                Tablet target = this.Target;

                if (!CarrySystem.PickUp(this.Actor, (ICarryable)target))
                {
                    return false;
                }
                return this.PushReadInteraction(false);
            }

            /// <summary>
            /// No pick-up here; the read interaction removes the tablet from the inventory itself.
            /// </summary>
            protected override bool RunFromInventory()
            {
                return this.PushReadInteraction(true);
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            /// <summary>
            /// Creates ReadBookOnTablet targeting the book, hands it this tablet, and queues it
            /// next. If the queue refuses it, the tablet is put down onto the inventory surface so
            /// it does not stay in the hand.
            /// </summary>
            private bool PushReadInteraction(bool fromInventory)
            {
                InteractionDefinition interactionDefinition = (InteractionDefinition)new Tablet.ReadBookOnTablet.Definition(fromInventory);
                Tablet.ReadBookOnTablet continuation = interactionDefinition.CreateInstance((IGameObject)this.BookToRead, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true) as Tablet.ReadBookOnTablet;
                continuation.mTablet = this.Target;
                if (!this.Actor.InteractionQueue.PushAsContinuation(continuation, false))
                {
                    CarrySystem.PutDown(this.Actor, SurfaceType.Inventory);
                    return false;
                }
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PickUpTabletForReading>
            {
                public Book mBook;

                /// <summary>
                /// Leaves mBook null, which makes Test fail.
                /// </summary>
                public Definition()
                {
                }

                public Definition(Book book)
                {
                    this.mBook = book;
                }

                /// <summary>
                /// Hidden while this tablet is already in the right hand; otherwise needs a book
                /// that passes TestReadBook.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() == (Tablet)target)
                    {
                        return false;
                    }
                    return this.mBook != null && this.mBook.TestReadBook(actor, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Shows "Reread" when the actor has finished this book before, otherwise "Read",
                /// both with the title.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    if (ReadBookData.HasSimFinishedBook(actor, this.mBook.Data.ID))
                        return Tablet.LocalizeString("Reread", (object)this.mBook.Title);
                    else
                        return Tablet.LocalizeString("Read", (object)this.mBook.Title);
                }
            }
        }

        /// <summary>
        /// Reading interaction whose target is the Book while the tablet travels in mTablet. It
        /// keeps the book's pre-loop, loop and post-loop logic and adds tablet animation, screen
        /// effect and the shared start and stop steps.
        /// </summary>
        public sealed class ReadBookOnTablet : ReadBook
        {
            /// <summary>
            /// Set by whoever pushes this interaction; when it is null Run cancels with
            /// UserCanceled.
            /// </summary>
            public Tablet mTablet;
            /// <summary>
            /// Screen effect created on script event 104 and removed on event 105 or in Cleanup.
            /// </summary>
            public VisualEffect mScreenVFX;
            private const string kReadTabletVFXName = "store_tablet_read";
            /// <summary>
            /// Read once in ReadLoop so each LoopDel tick does not query the trait manager.
            /// </summary>
            private bool isBookWorm;

            /// <summary>
            /// Whether the tablet started in the inventory; false when the definition is not this
            /// type.
            /// </summary>
            public bool FromInventory
            {
                get
                {
                    Tablet.ReadBookOnTablet.Definition index = base.InteractionDefinition as Tablet.ReadBookOnTablet.Definition;
                    if (index == null)
                        return false;
                    else
                        return index.mFromInventory;
                }
            }

            /// <summary>
            /// Skill books get two stages: a simple stage whose DummyTest never reports progress,
            /// and a skill stage for the book's skill. The skill target is PagesMinNorm ×
            /// SkillPointsPerPage × 60; for example 0.5 × 10 × 60 = 300. Other books keep the base
            /// stages.
            /// </summary>
            public override void ConfigureInteraction()
            {
                if (this.Target is BookSkill)
                {
                    BookSkillData bookData = this.Target.Data as BookSkillData;
                    SkillNames skillGuid = bookData.SkillGuid;
                    List<Stage> list = new List<Stage>();
                    list.Add((Stage)new SimpleStage(ReadBook.LocalizeString("SimpleStage", (object)bookData.Title), float.MaxValue, new SimpleStage.CompletionTest(this.DummyTest), false, true, false));
                    list.Add((Stage)new SkillStage(ReadBook.LocalizeString("SkillStage", (object)Skill.GetLocalizedSkillName(skillGuid, (Sims3.UI.CAS.ISimDescription)this.Actor.SimDescription), (object)bookData.Title), skillGuid, this.Actor, bookData.PagesMinNorm * bookData.SkillPointsPerPage * 60f, true, true));
                    this.Stages = list;
                }
            }

            protected override bool Run()
            {
                if (this.mTablet == null)
                {
                    this.Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                else
                    return this.DoReadBookOnTablet();
            }

            protected override bool RunFromInventory()
            {
                return this.Run();
            }

            /// <summary>
            /// Shows the tablet's thumbnail when one is linked, so the queue icon is the tablet
            /// rather than the book.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                if (this.mTablet != null)
                {
                    return this.mTablet.GetThumbnailKey();
                }
                return base.GetIconKey();
            }

            /// <summary>
            /// Recovers the tablet from the right hand if the link was lost. When the tablet is not
            /// in the inventory, a tablet taken from the inventory is put back with PutInInventory,
            /// whose failure callback falls back to PutTabletDown; a tablet from the world gets
            /// PutTabletDown.
            /// </summary>
            public override void PostureTransitionFailed(bool transitionExitReason)
            {
                if (this.mTablet == null)
                {
                    this.mTablet = this.Actor.GetObjectInRightHand() as Tablet;
                }
                if (this.mTablet != null && !this.Actor.Inventory.Contains(this.mTablet))
                {
                    if (this.FromInventory)
                    {
                        InteractionInstance instance = PutInInventory.Singleton.CreateInstanceWithCallbacks(this.mTablet, this.Actor, this.GetPriority(), false, this.CancellableByPlayer, null, null, new Callback(PutInInventoryFailureCallback));
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                        return;
                    }
                    else
                    {
                        InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.mTablet, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                    }
                }
            }

            /// <summary>
            /// Unpauses the nervous buff unless the actor was destroyed, stops any screen effect
            /// and re-enables look-ats, which DoReadBookOnTablet disabled; it runs however the
            /// interaction ended.
            /// </summary>
            public override void Cleanup()
            {
                if (!this.Actor.HasBeenDestroyed)
                {
                    this.Actor.BuffManager.UnpauseBuff(BuffNames.NervousSpeakerAudio);
                }
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            /// <summary>
            /// Delegate given to StartUsingTablet and run only when no state machine is attached.
            /// It binds the actor and tablet, passes sitting and inventory flags, enters Enter, and
            /// routes script events 104 and 105 to the screen effect handlers.
            /// </summary>
            private StateMachineClient GetDefaultStateMachine()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetActor("tablet", (IHasScriptProxy)this.mTablet);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.SetParameter("inInventory", this.FromInventory);
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(104u, new SacsEventHandler(this.eBookVideoOn));
                stateMachineClient.AddOneShotScriptEventHandler(105u, new SacsEventHandler(this.eBookVideoOff));
                return stateMachineClient;
            }

            /// <summary>
            /// Returning 0 keeps the simple stage open until the interaction ends.
            /// </summary>
            private float DummyTest(InteractionInstance instance)
            {
                return 0f;
            }

            /// <summary>
            /// Full read sequence: take the tablet out of the inventory if needed, start using it,
            /// set Fun rates, loop through the book's reading logic, run the post-loop, possibly
            /// show the Bookworm tip, then decide where the tablet goes and stop using it.
            /// </summary>
            private bool DoReadBookOnTablet()
            {
                if (this.mTablet == null)
                {
                    this.Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                if (this.FromInventory)
                {
                    // Failing to take the tablet out of the inventory ends the read with the
                    // default exit reason.
                    if (!this.Actor.Inventory.TryToRemove(this.mTablet))
                    {
                        this.Actor.AddExitReason(ExitReason.Default);
                        return false;
                    }
                    else
                    {
                        // StopUsingTablet later removes the actor from this use list.
                        this.mTablet.AddToUseList(this.Actor);
                    }
                }
                this.mTablet.StartUsingTablet(this.Actor, this.FromInventory, this, new Posture.GetStateMachineDelegate(this.GetDefaultStateMachine), ref this.mCurrentStateMachine);
                // Order matters: a repeat read first sets Fun to kBookRepeatFunRate, then a skill
                // book overrides Fun to 0.
                if (Book.HasBeenRead(this.Actor, this.Target.BookId))
                {
                    this.BeginCommodityUpdate(CommodityKind.Fun, Tablet.kBookRepeatFunRate);
                }
                if (this.Target is BookSkill && this.HasCommodityUpdate(CommodityKind.Fun))
                {
                    this.BeginCommodityUpdate(CommodityKind.Fun, 0f);
                }

                ActiveTopic.AddToSim(this.Actor, "Respond to Book", (Sims3.Gameplay.CAS.SimDescription)null);
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                bool success = this.ReadLoop();
                this.Actor.LookAtManager.EnableLookAts();
                this.Target.ReadPostLoop(success, this.Actor, this);
                // Trait tip for Bookworms once the read-book list reaches the tuned count; the tip
                // is identified by a fixed id.
                if (this.Actor.HasTrait(TraitNames.Bookworm) && this.Actor.ReadBookDataList != null && this.Actor.ReadBookDataList.Count >= TraitTipsManager.kBooksReadCountToShowBookwormTraitTip)
                {
                    TraitTipsManager.ShowTraitTip(13271263770231521680UL, this.Actor);
                }
                this.EndCommodityUpdates(true);
                // The book goes to StopUsingTablet so a one-shot-delete book is destroyed at the
                // exit.
                bool flag = this.mTablet.ShouldPutInInventory(this.Actor, this.FromInventory);
                bool result = this.mTablet.StopUsingTablet(this.Actor, this.Target, this.mCurrentStateMachine, flag);
                this.StandardExit(false, false);
                return result;
            }

            /// <summary>
            /// Starts the ReadTablet animation and, if the book's ReadPreLoop allows it, loops
            /// LoopDel until the SimIsDone exit reason or another exit; returns false when the
            /// pre-loop refuses.
            /// </summary>
            private bool ReadLoop()
            {
                this.AnimateSim("ReadTablet");
                bool flag = false;

                if (this.Target.ReadPreLoop(this.Actor, this))
                {
                    this.BeginCommodityUpdates();

                    isBookWorm = this.Actor.TraitManager.HasElement(TraitNames.Bookworm);

                    if (this.ExitAfterFinishingBookForFirstTimeOrMaxingSkill && (this.Target is BookSkill || this.Target is BookRecipe))
                    {
                        flag = this.DoLoop(ExitReason.SimIsDone, new InteractionInstance.InsideLoopFunction(this.LoopDel), (StateMachineClient)null);
                    }
                    else
                    {
                        flag = this.DoLoop(ExitReason.SimIsDone, new InteractionInstance.InsideLoopFunction(this.LoopDel), (StateMachineClient)null);
                    }
                    this.EndCommodityUpdates(flag);
                }
                return flag;
            }

            /// <summary>
            /// Forwards each tick to the book's own LoopDel with elapsed and total time, the cached
            /// Bookworm flag and whether to stop after a first read or a maxed skill.
            /// </summary>
            public void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                this.Target.LoopDel(smc, this.Actor, isBookWorm, loopData.mDeltaTime, loopData.mLifeTime, this.ExitAfterFinishingBookForFirstTimeOrMaxingSkill);
            }

            /// <summary>
            /// Handler for script event 104; any existing effect is torn down first so only one
            /// screen effect exists, then a new one starts at the tablet's screen slot.
            /// </summary>
            private void eBookVideoOn(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.eBookVideoOff(smc, evt);
                }
                this.mScreenVFX = VisualEffect.Create("store_tablet_read");
                this.mScreenVFX.ParentTo((IHasScriptProxy)this.mTablet, Slots.Hash("_FX_0_screen"));
                this.mScreenVFX.Start();
            }

            /// <summary>
            /// Handler for script event 105; also safe when no effect is running.
            /// </summary>
            private void eBookVideoOff(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
            }

            /// <summary>
            /// Runs when PutInInventory fails after a failed transition; falls back to putting the
            /// tablet down if it can still be found.
            /// </summary>
            private void PutInInventoryFailureCallback(Sim s, float f)
            {
                if (this.mTablet == null)
                {
                    this.mTablet = this.Actor.GetObjectInRightHand() as Tablet;
                }
                if (this.mTablet != null)
                {
                    InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.mTablet, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                    this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                }
            }

            public sealed class Definition : InteractionDefinition<Sim, Book, Tablet.ReadBookOnTablet>
            {
                /// <summary>
                /// True unless the bool constructor says otherwise, so a parameterless definition
                /// assumes the tablet comes from the inventory.
                /// </summary>
                public bool mFromInventory = true;

                public Definition()
                {
                }

                public Definition(bool fromInventory)
                {
                    this.mFromInventory = fromInventory;
                }

                /// <summary>
                /// The actor's posture must satisfy standing or sitting relative to the book, and
                /// the book must pass TestReadBook.
                /// </summary>
                protected override bool Test(Sim actor, Book target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.Posture.Satisfies(CommodityKind.Standing, (IGameObject)target) && !actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)target))
                    {
                        return false;
                    }

                    return target.TestReadBook(actor, isAutonomous, ref greyedOutTooltipCallback);
                }

                /// <summary>
                /// Same Read/Reread choice as PickUpTabletForReading, localized through ReadBook's
                /// table.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Book target, InteractionObjectPair interaction)
                {
                    if (ReadBookData.HasSimFinishedBook(actor, target.Data.ID))
                        return ReadBook.LocalizeString("Reread", (object)target.Title);
                    else
                        return ReadBook.LocalizeString("Read", (object)target.Title);
                }
            }
        }

        /// <summary>
        /// Carries the tablet from the world (or skips that from the inventory) and pushes
        /// ShopForBooksOnTablet.
        /// </summary>
        public sealed class PickUpTabletForShopping : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PickUpTabletForShopping.Definition();

            protected override bool Run()
            {
                if (!CarrySystem.PickUp(this.Actor, (ICarryable)this.Target))
                {
                    return false;
                }
                return this.PushShopInteraction();
            }

            protected override bool RunFromInventory()
            {
                return this.PushShopInteraction();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            /// <summary>
            /// If the shopping interaction cannot be queued, the tablet is put down onto the
            /// inventory surface.
            /// </summary>
            private bool PushShopInteraction()
            {
                InteractionInstance continuation = Tablet.ShopForBooksOnTablet.Singleton.CreateInstance((IGameObject)this.Target, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true);
                if (!this.Actor.InteractionQueue.PushAsContinuation(continuation, false))
                {
                    CarrySystem.PutDown(this.Actor, SurfaceType.Inventory);
                    return false;
                }
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PickUpTabletForShopping>
            {
                /// <summary>
                /// Hidden while the tablet is already held. With no bookstore in the world it fails
                /// with the NoBookstores tooltip.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() == target)
                    {
                        return false;
                    }

                    if (Queries.CountObjects<Bookstore>() <= 0U)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Tablet.LocalizeString("NoBookstores"));
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("ShopForBooks");
                }
            }
        }

        /// <summary>
        /// Opens the bookstore shopping dialog on the tablet, always using the first bookstore the
        /// object query returns.
        /// </summary>
        public sealed class ShopForBooksOnTablet : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.ShopForBooksOnTablet.Definition();
            /// <summary>
            /// Starts as "tablet came from inventory" and is then overwritten by
            /// ShouldPutInInventory to mean "tablet goes back to inventory".
            /// </summary>
            private bool mFromInventory;

            /// <summary>
            /// The bookstore count can change after Test, so an empty query ends the interaction
            /// here too.
            /// </summary>
            protected override bool Run()
            {
                this.mFromInventory = false;
                Bookstore[] objects = Queries.GetObjects<Bookstore>();
                if (objects.Length <= 0)
                {
                    return false;
                }
                return this.DoShopForBooksOnTablet(objects[0]);
            }

            protected override bool RunFromInventory()
            {
                this.mFromInventory = true;
                Bookstore[] objects = Queries.GetObjects<Bookstore>();
                if (objects.Length <= 0)
                {
                    return false;
                }
                return this.DoShopForBooksOnTablet(objects[0]);
            }

            /// <summary>
            /// Same recovery as the read interaction: a tablet not in the inventory goes back there
            /// when it came from the inventory (with PutTabletDown as fallback), otherwise it is
            /// put down.
            /// </summary>
            public override void PostureTransitionFailed(bool transitionExitReason)
            {
                if (this.Target == null)
                {
                    return;
                }
                if (!this.Actor.Inventory.Contains(this.Target))
                {
                    if (this.mFromInventory)
                    {
                        InteractionInstance instance = PutInInventory.Singleton.CreateInstanceWithCallbacks(this.Target, this.Actor, this.GetPriority(), false, this.CancellableByPlayer, null, null, new Callback(this.PutInInventoryFailureCallback));
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                        return;
                    }
                    else
                    {
                        InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                    }
                }
            }

            /// <summary>
            /// Unpauses the nervous buff unless the actor is destroyed and re-enables look-ats
            /// disabled during shopping.
            /// </summary>
            public override void Cleanup()
            {
                if (!this.Actor.HasBeenDestroyed)
                {
                    this.Actor.BuffManager.UnpauseBuff(BuffNames.NervousSpeakerAudio);
                }
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            /// <summary>
            /// Like the reading machine but with no screen-effect handlers.
            /// </summary>
            private StateMachineClient GetDefaultStateMachine()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetActor("tablet", (IHasScriptProxy)this.Target);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.SetParameter("inInventory", this.mFromInventory);
                stateMachineClient.EnterState("x", "Enter");
                return stateMachineClient;
            }

            /// <summary>
            /// From the inventory the tablet is removed and the actor joins its use list; from the
            /// world the tablet must already be in the right hand or the interaction is cancelled.
            /// It then plays the Shop animation around the shopping dialog and ends with the shared
            /// stop steps.
            /// </summary>
            private bool DoShopForBooksOnTablet(Bookstore bookstore)
            {
                if (this.mFromInventory)
                {
                    if (!this.Actor.Inventory.TryToRemove(this.Target))
                    {
                        this.Actor.AddExitReason(ExitReason.Default);
                        return false;
                    }
                    else
                    {
                        this.Target.AddToUseList(this.Actor);
                    }
                }
                else if (this.Actor.GetObjectInRightHand() != this.Target)
                {
                    this.Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                this.Target.StartUsingTablet(this.Actor, this.mFromInventory, this, new Posture.GetStateMachineDelegate(this.GetDefaultStateMachine), ref this.mCurrentStateMachine);
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                this.AnimateSim("Shop");
                this.Target.ShowShoppingDialog(this.Actor, bookstore);
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(true);
                this.mFromInventory = this.Target.ShouldPutInInventory(this.Actor, this.mFromInventory);
                bool result = this.Target.StopUsingTablet(this.Actor, null, this.mCurrentStateMachine, this.mFromInventory);
                // When other Sims still use the tablet, both StandardExit flags are set to true.
                bool areOthersUsingMe = this.Target.ActorsUsingMe.Count != 0;
                this.StandardExit(areOthersUsingMe, areOthersUsingMe);
                return result;
            }

            private void PutInInventoryFailureCallback(Sim s, float f)
            {
                if (this.Target == null)
                {
                    return;
                }
                InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                this.Actor.InteractionQueue.PushAsContinuation(instance, true);
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.ShopForBooksOnTablet>
            {
                /// <summary>
                /// Needs the tablet in hand or in the inventory, plus at least one bookstore; the
                /// tooltip covers only the bookstore case.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() != target && !actor.Inventory.Contains(target))
                    {
                        return false;
                    }

                    if (Queries.CountObjects<Bookstore>() <= 0U)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Tablet.LocalizeString("NoBookstores"));
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("ShopForBooks");
                }
            }
        }

        /// <summary>
        /// Carries the tablet from the world (or skips that from the inventory), resolves which
        /// skill to play and pushes ListenToAudioProgram with it.
        /// </summary>
        public sealed class PickUpTabletForAudio : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PickUpTabletForAudio.Definition();

            protected override bool Run()
            {
                if (!CarrySystem.PickUp(this.Actor, (ICarryable)this.Target))
                {
                    return false;
                }
                return this.PushAudioInteraction();
            }

            protected override bool RunFromInventory()
            {
                return this.PushAudioInteraction();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            /// <summary>
            /// The skill comes from the picker row if one was chosen, otherwise a random pick of
            /// Guitar, Logic or Athletic for autonomy; a player run with no selection returns
            /// false. SkillNames.None or a refused push puts the tablet down onto the inventory
            /// surface.
            /// </summary>
            private bool PushAudioInteraction()
            {
                InteractionInstance continuation = Tablet.ListenToAudioProgram.Singleton.CreateInstance((IGameObject)this.Target, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true);
                Tablet.ListenToAudioProgram listenToAudioProgram = continuation as Tablet.ListenToAudioProgram;
                object selectedObject = this.GetSelectedObject();
                if (selectedObject != null)
                {
                    listenToAudioProgram.mSkill = (SkillNames)selectedObject;
                }
                else if (this.Autonomous)
                {
                    SkillNames[] autonomousSkillsAudio = new SkillNames[]
                    {
            SkillNames.Guitar,
            SkillNames.Logic,
            SkillNames.Athletic
                    };
                    listenToAudioProgram.mSkill = RandomUtil.GetRandomObjectFromList<SkillNames>(autonomousSkillsAudio);
                }
                else
                {
                    return false;
                }
                if ((listenToAudioProgram.mSkill == SkillNames.None) || !this.Actor.InteractionQueue.PushAsContinuation(continuation, false))
                {
                    CarrySystem.PutDown(this.Actor, SurfaceType.Inventory);
                    return false;
                }
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PickUpTabletForAudio>
            {
                /// <summary>
                /// Hidden while holding the tablet or while the actor already has the listening
                /// buff.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() == target)
                    {
                        return false;
                    }
                    if (actor.BuffManager.HasElement(kListeningToAudioProgramBuffStore))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("ListenToAudioProgram");
                }

                /// <summary>
                /// Uses the same skill list as ListenToAudioProgram.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    Tablet.PopulateAudioPrograms(parameters.Actor as Sim, ref parameters, out listObjs, out headers, out NumSelectableRows);
                }
            }
        }

        /// <summary>
        /// Plays the listen animation, during which script event 101 adds the listening buff. The
        /// interaction then ends while the buff keeps the program, skill gain and earbuds going.
        /// </summary>
        public sealed class ListenToAudioProgram : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.ListenToAudioProgram.Definition();
            private bool mFromInventory;
            /// <summary>
            /// Set by PickUpTabletForAudio before queuing, or resolved in Run/RunFromInventory; the
            /// buff's Setup reads it through SkillProgram.
            /// </summary>
            public SkillNames mSkill;

            public SkillNames SkillProgram
            {
                get { return mSkill; }
            }

            /// <summary>
            /// A preset skill is kept. Otherwise Run picks a random skill of Guitar, Logic or
            /// Athletic for autonomy, and takes the picker row for a player; a missing or None
            /// selection fails.
            /// </summary>
            protected override bool Run()
            {
                if (this.mSkill == SkillNames.None)
                {
                    if (this.Autonomous)
                    {
                        SkillNames[] majorSkillsAudio = new SkillNames[]
                        {
              SkillNames.Guitar,
              SkillNames.Logic,
              SkillNames.Athletic
                        };
                        this.mSkill = RandomUtil.GetRandomObjectFromList<SkillNames>(majorSkillsAudio);
                    }
                    else
                    {
                        if (this.GetSelectedObject() == null)
                            return false;

                        this.mSkill = (SkillNames)this.GetSelectedObject();

                        if (this.mSkill == SkillNames.None)
                        {
                            return false;
                        }
                    }
                }
                this.mFromInventory = false;
                return this.DoListenToAudioProgram();
            }

            /// <summary>
            /// Unlike Run, a picker selection is checked before the autonomous random pick.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (this.mSkill == SkillNames.None)
                {
                    object selected = this.GetSelectedObject();
                    if (selected != null)
                    {
                        this.mSkill = (SkillNames)selected;

                        if (this.mSkill == SkillNames.None)
                        {
                            return false;
                        }
                    }
                    else if (this.Autonomous)
                    {
                        SkillNames[] majorSkillsAudio = new SkillNames[]
                        {
              SkillNames.Guitar,
              SkillNames.Logic,
              SkillNames.Athletic
                        };
                        this.mSkill = RandomUtil.GetRandomObjectFromList<SkillNames>(majorSkillsAudio);
                    }
                    else
                    {
                        return false;
                    }
                }
                this.mFromInventory = true;
                return this.DoListenToAudioProgram();
            }

            public override void Cleanup()
            {
                if (!this.Actor.HasBeenDestroyed)
                {
                    this.Actor.BuffManager.UnpauseBuff(BuffNames.NervousSpeakerAudio);
                }
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            /// <summary>
            /// Script event 101 triggers StartProgram while this interaction is still current,
            /// which is what ShouldAdd requires.
            /// </summary>
            private StateMachineClient GetDefaultStateMachine()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetActor("tablet", (IHasScriptProxy)this.Target);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.SetParameter("inInventory", this.mFromInventory);
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.StartProgram));
                return stateMachineClient;
            }

            /// <summary>
            /// Same inventory-or-hand check as the other activities, then a single Listen animation
            /// with no loop; the tablet is stored or put down afterwards while the program
            /// continues on the buff.
            /// </summary>
            private bool DoListenToAudioProgram()
            {
                if (this.mFromInventory)
                {
                    if (!this.Actor.Inventory.TryToRemove(this.Target))
                    {
                        this.Actor.AddExitReason(ExitReason.Default);
                        return false;
                    }
                    else
                    {
                        this.Target.AddToUseList(this.Actor);
                    }
                }
                else if (this.Actor.GetObjectInRightHand() != this.Target)
                {
                    this.Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                this.Target.StartUsingTablet(this.Actor, this.mFromInventory, this, new Posture.GetStateMachineDelegate(this.GetDefaultStateMachine), ref this.mCurrentStateMachine);
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                this.AnimateSim("Listen");
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(true);
                this.mFromInventory = this.Target.ShouldPutInInventory(this.Actor, this.mFromInventory);
                bool result = this.Target.StopUsingTablet(this.Actor, null, this.mCurrentStateMachine, this.mFromInventory);
                bool areOthersUsingMe = this.Target.ActorsUsingMe.Count != 0;
                this.StandardExit(areOthersUsingMe, areOthersUsingMe);
                return result;
            }

            /// <summary>
            /// The buff's ShouldAdd rejects it unless this interaction is current and the tablet
            /// allows listening; OnAddition then runs Setup.
            /// </summary>
            private void StartProgram(StateMachineClient smc, IEvent evt)
            {
                this.Actor.BuffManager.AddElement(kListeningToAudioProgramBuffStore, Origin.None);
            }

            public class Definition : InteractionDefinition<Sim, Tablet, Tablet.ListenToAudioProgram>
            {
                /// <summary>
                /// Needs the tablet in hand or in the inventory and no running program, then builds
                /// the picker for the actor.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() != target && !actor.Inventory.Contains(target))
                    {
                        return false;
                    }

                    if (actor.BuffManager.HasElement(kListeningToAudioProgramBuffStore))
                    {
                        return false;
                    }

                    // Default parameters are enough because PopulateAudioPrograms does not read
                    // them.
                    InteractionInstanceParameters parameters = default(InteractionInstanceParameters);
                    List<ObjectPicker.TabInfo> listObjs;
                    List<ObjectPicker.HeaderInfo> headers;
                    int selectable;
                    Tablet.PopulateAudioPrograms(actor, ref parameters, out listObjs, out headers, out selectable);
                    if (listObjs.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("ListenToAudioProgram");
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    Tablet.PopulateAudioPrograms(parameters.Actor as Sim, ref parameters, out listObjs, out headers, out NumSelectableRows);
                }
            }
        }

        /// <summary>
        /// Sim-targeted interaction that the buff's Setup adds to the listener and Shutdown
        /// removes. It plays StopListening and removes the buff on script event 102.
        /// </summary>
        public sealed class StopAudioProgram : Interaction<Sim, Sim>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.StopAudioProgram.Definition();

            public override void Cleanup()
            {
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            protected override bool Run()
            {
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                // Only the actor is bound; the tablet may already be stored or put down.
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.StopProgram));
                stateMachineClient.RequestState(true, "x", "StopListening");
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(true);
                this.StandardExit(false, false);
                return true;
            }

            /// <summary>
            /// Removing the buff runs Shutdown through OnRemoval. The buff is removed from the
            /// acting Sim.
            /// </summary>
            private void StopProgram(StateMachineClient smc, IEvent evt)
            {
                this.Actor.BuffManager.RemoveElement(kListeningToAudioProgramBuffStore);
            }

            public sealed class Definition : InteractionDefinition<Sim, Sim, Tablet.StopAudioProgram>
            {
                /// <summary>
                /// Offered only while the target Sim has the listening buff.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.BuffManager.HasElement(kListeningToAudioProgramBuffStore))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("StopAudioProgram");
                }
            }
        }

        /// <summary>
        /// Tablet-side counterpart of StopAudioProgram, registered on the tablet in OnStartup for
        /// both world and inventory.
        /// </summary>
        private sealed class StopAudioProgramFromTablet : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.StopAudioProgramFromTablet.Definition();

            public override void Cleanup()
            {
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            protected override bool Run()
            {
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.StopProgram));
                stateMachineClient.RequestState(true, "x", "StopListening");
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(true);
                this.StandardExit(false, false);
                return true;
            }

            private void StopProgram(StateMachineClient smc, IEvent evt)
            {
                this.Actor.BuffManager.RemoveElement(kListeningToAudioProgramBuffStore);
            }

            private sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.StopAudioProgramFromTablet>
            {
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Checks the actor, not this tablet, so any tablet offers it while the actor
                    // listens to a program from any tablet.
                    if (!actor.BuffManager.HasElement(kListeningToAudioProgramBuffStore))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("StopAudioProgram");
                }
            }
        }

        /// <summary>
        /// Carries the tablet from the world (or skips that from the inventory) and pushes
        /// PlayGameOnTablet.
        /// </summary>
        public sealed class PickUpTabletForGaming : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PickUpTabletForGaming.Definition();

            protected override bool Run()
            {
                if (!CarrySystem.PickUp(this.Actor, (ICarryable)this.Target))
                {
                    return false;
                }
                return this.PushGameInteraction();
            }

            protected override bool RunFromInventory()
            {
                return this.PushGameInteraction();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            private bool PushGameInteraction()
            {
                InteractionInstance continuation = Tablet.PlayGameOnTablet.Singleton.CreateInstance((IGameObject)this.Target, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true);
                if (!this.Actor.InteractionQueue.PushAsContinuation(continuation, false))
                {
                    CarrySystem.PutDown(this.Actor, SurfaceType.Inventory);
                    return false;
                }
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PickUpTabletForGaming>, IOverridesCalculateScore
            {
                /// <summary>
                /// Hidden while the tablet is already held; autonomy needs Fun below
                /// kPlayGameFunThreshold.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() == target)
                    {
                        return false;
                    }

                    if (isAutonomous && actor.Motives.GetValue(CommodityKind.Fun) >= Tablet.kPlayGameFunThreshold)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Traits are tested in order Good, Evil, No Self Control, so a Sim with both Good
                /// and Evil gets the Good label.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    if (actor.HasTrait(TraitNames.Good))
                    {
                        return Tablet.LocalizeString("PlayGameGood");
                    }
                    if (actor.HasTrait(TraitNames.Evil))
                    {
                        return Tablet.LocalizeString("PlayGameEvil");
                    }
                    if (actor.HasTrait(TraitNames.NoSelfControl))
                    {
                        return Tablet.LocalizeString("PlayGameExtreme");
                    }
                    return Tablet.LocalizeString("PlayGame");
                }

                /// <summary>
                /// Example: a Technophobe without Computer Whiz scores 0.25 times the base score; a
                /// Sim with neither trait gets the base score.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    float scoreModifier = 1f;

                    if (autonomy.Actor.HasTrait(TraitNames.ComputerWhiz))
                    {
                        scoreModifier *= Tablet.kCompWhizMultiplier;
                    }
                    else if (autonomy.Actor.HasTrait(TraitNames.Technophobe))
                    {
                        scoreModifier *= Tablet.kTechnophobeMultiplier;
                    }

                    return scoreModifier * autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }
            }
        }

        /// <summary>
        /// Game session on the tablet that loops until the duration limit, maxed Fun or another
        /// exit, with a game screen effect tied to script events 103 and 105.
        /// </summary>
        public class PlayGameOnTablet : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PlayGameOnTablet.Definition();
            private const string kTabletVideoGameVFXName = "store_tablet_game";
            /// <summary>
            /// Starts as "tablet came from inventory" and is overwritten by ShouldPutInInventory
            /// before StopUsingTablet.
            /// </summary>
            private bool mFromInventory;
            public VisualEffect mScreenVFX;

            protected override bool Run()
            {
                this.mFromInventory = false;
                return this.DoPlayGame();
            }

            protected override bool RunFromInventory()
            {
                this.mFromInventory = true;
                return this.DoPlayGame();
            }

            /// <summary>
            /// Same recovery pattern as the read interaction: the tablet goes back to the inventory
            /// when it came from there, otherwise it is put down.
            /// </summary>
            public override void PostureTransitionFailed(bool transitionExitReason)
            {
                if (this.Target == null)
                {
                    return;
                }
                if (!this.Actor.Inventory.Contains(this.Target))
                {
                    if (this.mFromInventory)
                    {
                        InteractionInstance instance = PutInInventory.Singleton.CreateInstanceWithCallbacks(this.Target, this.Actor, this.GetPriority(), false, this.CancellableByPlayer, null, null, new Callback(this.PutInInventoryFailureCallback));
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                        return;
                    }
                    else
                    {
                        InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                    }
                }
            }

            /// <summary>
            /// Unpauses the nervous buff unless the actor is destroyed, stops the game screen
            /// effect and re-enables look-ats.
            /// </summary>
            public override void Cleanup()
            {
                if (!this.Actor.HasBeenDestroyed)
                {
                    this.Actor.BuffManager.UnpauseBuff(BuffNames.NervousSpeakerAudio);
                }
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            private StateMachineClient GetDefaultStateMachine()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetActor("tablet", (IHasScriptProxy)this.Target);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.SetParameter("inInventory", this.mFromInventory);
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(103u, new SacsEventHandler(this.GameVideoOn));
                stateMachineClient.AddOneShotScriptEventHandler(105u, new SacsEventHandler(this.GameVideoOff));
                return stateMachineClient;
            }

            /// <summary>
            /// After the inventory-or-hand check and StartUsingTablet, Computer Whizzes get their
            /// tuned Fun multiplier before commodity updates begin. The PlayGame loop runs LoopDel
            /// until an exit reason; success is also ANDed with StopUsingTablet's result, which is
            /// always true.
            /// </summary>
            private bool DoPlayGame()
            {
                if (this.mFromInventory)
                {
                    if (!this.Actor.Inventory.TryToRemove(this.Target))
                    {
                        this.Actor.AddExitReason(ExitReason.Default);
                        return false;
                    }
                    else
                    {
                        this.Target.AddToUseList(this.Actor);
                    }
                }
                else if (this.Actor.GetObjectInRightHand() != this.Target)
                {
                    this.Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                this.Target.StartUsingTablet(this.Actor, this.mFromInventory, this, new Posture.GetStateMachineDelegate(this.GetDefaultStateMachine), ref this.mCurrentStateMachine);
                this.StandardEntry(false);
                if (this.Actor.TraitManager.HasElement(TraitNames.ComputerWhiz))
                {
                    this.BeginCommodityUpdate(CommodityKind.Fun, TraitTuning.ComputerWhizTraitGamesFunMultiplier);
                }
                this.BeginCommodityUpdates();
                this.Actor.LookAtManager.DisableLookAts();
                this.AnimateSim("PlayGame");
                // DefaultSocial is the loop's exit condition; the final argument is the loop
                // interval passed to DoLoop.
                bool success = this.DoLoop((ExitReason)(ExitReason.DefaultSocial), new InteractionInstance.InsideLoopFunction(this.LoopDel), (StateMachineClient)null, 1f);
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(success);
                this.mFromInventory = this.Target.ShouldPutInInventory(this.Actor, this.mFromInventory);
                success &= this.Target.StopUsingTablet(this.Actor, null, this.mCurrentStateMachine, this.mFromInventory);
                bool areOthersUsingMe = this.Target.ActorsUsingMe.Count != 0;
                this.StandardExit(areOthersUsingMe, areOthersUsingMe);
                return success;
            }

            /// <summary>
            /// Per-tick game logic. On the first tick (delta equals lifetime) a Sim with a non-real
            /// imaginary-friend occult is told to exit. Each tick checks the time limit and full
            /// Fun, then sends the gaming events. With the default 120, the loop is told to finish
            /// once mLifeTime reaches 120.
            /// </summary>
            public void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                OccultImaginaryFriend occultImaginaryFriend;
                if (loopData.mDeltaTime == loopData.mLifeTime && OccultImaginaryFriend.TryGetOccultFromSim(this.Actor as Sim, out occultImaginaryFriend))
                {
                    if (!occultImaginaryFriend.IsReal)
                    {
                        this.Actor.AddExitReason(ExitReason.OnlyWhenAIFReal);
                        return;
                    }
                }
                float num = this.Actor.HasTrait(TraitNames.Technophobe) ? Computer.kTechnophobeTraitMaximumChatTime : Tablet.kGamingDuration;
                if (loopData.mLifeTime >= num || this.Actor.Motives.IsMax(CommodityKind.Fun))
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }
                // Sent on every tick, including the one that sets the Finished exit reason;
                // internet-cafe lots get an extra venue event.
                EventTracker.SendEvent(EventTypeId.kGamedOnTablet, this.Actor, this.Target);
                if (this.Actor.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.InternetCafe)
                {
                    EventTracker.SendEvent(EventTypeId.kGamedOnTabletAtVenue, this.Actor, this.Actor.LotCurrent);
                }
            }

            /// <summary>
            /// Handler for script event 103; replaces any running effect before starting the game
            /// effect at the screen slot.
            /// </summary>
            private void GameVideoOn(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.GameVideoOff(smc, evt);
                }
                this.mScreenVFX = VisualEffect.Create("store_tablet_game");
                this.mScreenVFX.ParentTo((IHasScriptProxy)this.Target, Slots.Hash("_FX_0_screen"));
                this.mScreenVFX.Start();
            }

            private void GameVideoOff(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
            }

            /// <summary>
            /// Fallback when putting the tablet back into the inventory fails: the tablet is put
            /// down instead.
            /// </summary>
            private void PutInInventoryFailureCallback(Sim s, float f)
            {
                if (this.Target == null)
                {
                    return;
                }
                InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                this.Actor.InteractionQueue.PushAsContinuation(instance, true);
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PlayGameOnTablet>, IWakesLightSleeper, IOverridesCalculateScore
            {
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() != target && !actor.Inventory.Contains(target))
                    {
                        return false;
                    }

                    if (isAutonomous && actor.Motives.GetValue(CommodityKind.Fun) >= Tablet.kPlayGameFunThreshold)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    if (actor.HasTrait(TraitNames.Good))
                    {
                        return Tablet.LocalizeString("PlayGameGood");
                    }
                    if (actor.HasTrait(TraitNames.Evil))
                    {
                        return Tablet.LocalizeString("PlayGameEvil");
                    }
                    if (actor.HasTrait(TraitNames.NoSelfControl))
                    {
                        return Tablet.LocalizeString("PlayGameExtreme");
                    }
                    return Tablet.LocalizeString("PlayGame");
                }

                public float CalculateScore(InteractionObjectPair interactionObjectPair, Sims3.Gameplay.Autonomy.Autonomy autonomy)
                {
                    float num = 1f;
                    if (autonomy.Actor.HasTrait(TraitNames.ComputerWhiz))
                    {
                        num *= Tablet.kCompWhizMultiplier;
                    }
                    else if (autonomy.Actor.HasTrait(TraitNames.Technophobe))
                    {
                        num *= Tablet.kTechnophobeMultiplier;
                    }
                    return num * autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                }
            }
        }

        /// <summary>
        /// Carries the tablet from the world (or skips that from the inventory) and pushes
        /// DoHomeworkOnTablet.
        /// </summary>
        public sealed class PickUpTabletForHomework : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PickUpTabletForHomework.Definition();

            protected override bool Run()
            {
                if (!CarrySystem.PickUp(this.Actor, (ICarryable)this.Target))
                {
                    return false;
                }
                return this.PushHomeworkInteraction();
            }

            protected override bool RunFromInventory()
            {
                return this.PushHomeworkInteraction();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                if (newInventory == null || newInventory == this.Actor.Inventory)
                    return true;
                return false;
            }

            private bool PushHomeworkInteraction()
            {
                InteractionInstance continuation = Tablet.DoHomeworkOnTablet.Singleton.CreateInstance((IGameObject)this.Target, (IActor)this.Actor, this.GetPriority(), this.Autonomous, true);
                if (!this.Actor.InteractionQueue.PushAsContinuation(continuation, false))
                {
                    CarrySystem.PutDown(this.Actor, SurfaceType.Inventory);
                    return false;
                }
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PickUpTabletForHomework>
            {
                /// <summary>
                /// Hidden while holding the tablet; otherwise uses the full homework test, tooltips
                /// included.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() == target)
                    {
                        return false;
                    }

                    Homework homework = null;
                    return Tablet.DoHomeworkOnTablet.HomeworkTest(actor, ref homework, isAutonomous, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("DoHomework");
                }
            }
        }

        /// <summary>
        /// Homework session on the tablet: finds the Sim's unfinished homework, marks it in use,
        /// gains Logic, loops progress until complete or interrupted, then releases everything.
        /// </summary>
        public class DoHomeworkOnTablet : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.DoHomeworkOnTablet.Definition();
            private bool mFromInventory;
            public VisualEffect mScreenVFX;
            private const string kTabletHomeworkVFXName = "store_tablet_homework";
            /// <summary>
            /// Found by HomeworkTest at the start of DoMyHomework; the actor is on its use list
            /// during the loop.
            /// </summary>
            private Homework mHomework;

            protected override bool Run()
            {
                this.mFromInventory = false;
                return this.DoMyHomework();
            }

            protected override bool RunFromInventory()
            {
                this.mFromInventory = true;
                return this.DoMyHomework();
            }

            public override void PostureTransitionFailed(bool transitionExitReason)
            {
                if (this.Target == null)
                {
                    return;
                }
                if (!this.Actor.Inventory.Contains(this.Target))
                {
                    if (this.mFromInventory)
                    {
                        InteractionInstance instance = PutInInventory.Singleton.CreateInstanceWithCallbacks(this.Target, this.Actor, this.GetPriority(), false, this.CancellableByPlayer, null, null, new Callback(this.PutInInventoryFailureCallback));
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                        return;
                    }
                    else
                    {
                        InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                        this.Actor.InteractionQueue.PushAsContinuation(instance, true);
                    }
                }
            }

            /// <summary>
            /// The use-list check stops a second removal when DoMyHomework already released the
            /// homework on a normal exit. Logic gain is stopped here too for interrupted runs.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mHomework != null && this.mHomework.ActorsUsingMe.Contains(this.Actor))
                {
                    this.mHomework.RemoveFromUseList(this.Actor);
                }
                if (this.Actor.SkillManager != null)
                {
                    this.Actor.SkillManager.StopSkillGain(SkillNames.Logic);
                }
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
                this.Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            /// <summary>
            /// Overload without tooltips, used when the interaction actually runs.
            /// </summary>
            public static bool HomeworkTest(Sim actor, ref Homework target, bool isAutonomous)
            {
                GreyedOutTooltipCallback greyedOutTooltipCallback = (GreyedOutTooltipCallback)null;
                return Tablet.DoHomeworkOnTablet.HomeworkTest(actor, ref target, isAutonomous, false, ref greyedOutTooltipCallback);
            }

            /// <summary>
            /// Finds the first homework in the actor's inventory that is the actor's and not
            /// complete; failing that, takes the target of the actor's current interaction if it is
            /// homework. It then fails on no homework, someone else's homework, homework used by
            /// another Sim, or finished homework. Tooltips are set only when setCB is true and the
            /// run is user-directed. Autonomous runs also fail the stress interaction test.
            /// </summary>
            public static bool HomeworkTest(Sim actor, ref Homework target, bool isAutonomous, bool setCB, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                List<Homework> list = actor.Inventory.FindAll<Homework>(false);
                // The ref parameter is output only; any value passed in is discarded.
                target = (Homework)null;
                for (int index = 0; index < list.Count; ++index)
                {
                    if (list[index].IsSimsHomework(actor) && !list[index].IsComplete())
                    {
                        target = list[index];
                        break;
                    }
                }
                if (target == null)
                {
                    InteractionInstance interactionInstance = actor.InteractionQueue.GetCurrentInteraction();
                    if (interactionInstance != null && interactionInstance.Target is Homework)
                        target = interactionInstance.Target as Homework;
                }
                if (target == null)
                {
                    if (setCB && !isAutonomous)
                        greyedOutTooltipCallback = CreateTooltipCallback(Tablet.LocalizeString("NoHomework", (object)actor));
                    return false;
                }
                // Matters for the fallback homework, since inventory homework was already filtered
                // by owner.
                if (!target.IsSimsHomework(actor))
                {
                    if (setCB && !isAutonomous)
                        greyedOutTooltipCallback = CreateTooltipCallback(Tablet.LocalizeString("NoHomework", (object)actor));
                    return false;
                }
                // The actor's own use of the homework does not count as in use.
                if (target.InUse && !target.IsActorUsingMe(actor))
                {
                    if (setCB && !isAutonomous)
                        greyedOutTooltipCallback = CreateTooltipCallback(Tablet.LocalizeString("HomeworkInUse", (object)actor));
                    return false;
                }
                if (target.IsComplete())
                {
                    if (setCB && !isAutonomous)
                        greyedOutTooltipCallback = CreateTooltipCallback(Tablet.LocalizeString("HomeworkCompleted", (object)actor));
                    return false;
                }
                if (isAutonomous && actor.Motives.StressInteractionTest())
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Script events 104 and 105 switch the homework screen effect on and off.
            /// </summary>
            private StateMachineClient GetDefaultStateMachine()
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(this.Actor.Proxy.ObjectId, "Tablet_store");
                stateMachineClient.SetActor("x", (IHasScriptProxy)this.Actor);
                stateMachineClient.SetActor("tablet", (IHasScriptProxy)this.Target);
                stateMachineClient.SetParameter("isSitting", this.Actor.Posture.Satisfies(CommodityKind.Sitting, (IGameObject)this.Target));
                stateMachineClient.SetParameter("inInventory", this.mFromInventory);
                stateMachineClient.EnterState("x", "Enter");
                stateMachineClient.AddOneShotScriptEventHandler(104u, new SacsEventHandler(this.HomeworkVideoOn));
                stateMachineClient.AddOneShotScriptEventHandler(105u, new SacsEventHandler(this.HomeworkVideoOff));
                return stateMachineClient;
            }

            /// <summary>
            /// The homework is found again here, since it may have changed since Test ran. After
            /// the inventory-or-hand check, the homework joins the use list so other Sims' tests
            /// see it as in use. A Workaholic Fun delta and Logic gain are added before the loop,
            /// and everything is released in reverse after it.
            /// </summary>
            private bool DoMyHomework()
            {
                mHomework = null;
                if (!HomeworkTest(Actor as Sim, ref mHomework, Autonomous))
                {
                    Actor.AddExitReason(ExitReason.Default);
                    return false;
                }
                if (mFromInventory)
                {
                    if (!Actor.Inventory.TryToRemove(Target))
                    {
                        Actor.AddExitReason(ExitReason.Default);
                        return false;
                    }
                    else
                    {
                        Target.AddToUseList(Actor);
                    }
                }
                else if (Actor.GetObjectInRightHand() != Target)
                {
                    Actor.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
                Target.StartUsingTablet(Actor, mFromInventory, this, (Posture.GetStateMachineDelegate)GetDefaultStateMachine, ref mCurrentStateMachine);
                mHomework.AddToUseList(Actor);
                this.StandardEntry(false);
                this.BeginCommodityUpdates();
                if (this.Actor.HasTrait(TraitNames.Workaholic))
                {
                    // Workaholics get a Fun change per hour of homework at the tuned rate.
                    this.AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
                }
                this.Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Logic, Tablet.kHomeworkSkillPPM);
                this.Actor.LookAtManager.DisableLookAts();
                this.AnimateSim("Do Homework");
                // Meter shown at 0 before the loop and hidden with the loop's result after it.
                ProgressMeter.ShowProgressMeter(this.Actor, 0f, ProgressMeter.GlowType.High);
                bool success = this.DoLoop((ExitReason)(ExitReason.DefaultSocial), new InteractionInstance.InsideLoopFunction(this.LoopDel), (StateMachineClient)null, 1f);
                ProgressMeter.HideProgressMeter(this.Actor, success);
                this.Actor.SkillManager.StopSkillGain(SkillNames.Logic);
                this.Actor.LookAtManager.EnableLookAts();
                this.EndCommodityUpdates(success);
                this.mFromInventory = this.Target.ShouldPutInInventory(this.Actor, this.mFromInventory);
                success &= this.Target.StopUsingTablet(this.Actor, null, this.mCurrentStateMachine, this.mFromInventory);
                bool areOthersUsingMe = this.Target.ActorsUsingMe.Count != 0;
                this.StandardExit(areOthersUsingMe, areOthersUsingMe);
                this.mHomework.RemoveFromUseList(this.Actor);
                return success;
            }

            /// <summary>
            /// Per tick: sends the homework event and advances progress by the homework's
            /// completion rate times kHomeworkRateMultiplier over the tick's elapsed time. Example:
            /// a rate of 0.5 becomes 1.0. On completion a Perfectionist plays a stressed reaction,
            /// the Sim's own homework clears a punishment, and the loop is told to finish.
            /// </summary>
            public void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                EventTracker.SendEvent((Event)new HomeworkEvent(EventTypeId.kDoHomeworkOnTablet, Actor, null, mHomework));
                float rate = mHomework.GetCompletionRate(Actor, false, false) * Tablet.kHomeworkRateMultiplier;
                mHomework.UpdateProgress(Actor, rate, loopData.mDeltaTime);
                if (mHomework.IsComplete())
                {
                    if (Actor.HasTrait(TraitNames.Perfectionist))
                    {
                        Actor.PlayReaction(ReactionTypes.StressedArguingGesture, ReactionSpeed.NowOrInGreatDetail);
                    }
                    if (mHomework.IsSimsHomework(Actor))
                    {
                        Punishment.ApplyAbsolvingActionToSim(Actor, Punishment.AbsolvingActionType.CompletedOpenInteractionHomework);
                    }
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Handler for script event 104; replaces any running effect with the homework screen
            /// effect.
            /// </summary>
            private void HomeworkVideoOn(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.HomeworkVideoOff(smc, evt);
                }
                this.mScreenVFX = VisualEffect.Create("store_tablet_homework");
                this.mScreenVFX.ParentTo((IHasScriptProxy)this.Target, Slots.Hash("_FX_0_screen"));
                this.mScreenVFX.Start();
            }

            private void HomeworkVideoOff(StateMachineClient smc, IEvent evt)
            {
                if (this.mScreenVFX != null)
                {
                    this.mScreenVFX.Stop();
                    this.mScreenVFX.Dispose();
                    this.mScreenVFX = null;
                }
            }

            /// <summary>
            /// Fallback when putting the tablet back into the inventory fails: the tablet is put
            /// down instead.
            /// </summary>
            private void PutInInventoryFailureCallback(Sim s, float f)
            {
                if (this.Target == null)
                {
                    return;
                }
                InteractionInstance instance = PutTabletDown.Singleton.CreateInstance(this.Target, this.Actor, this.GetPriority(), this.Autonomous, this.CancellableByPlayer);
                this.Actor.InteractionQueue.PushAsContinuation(instance, true);
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.DoHomeworkOnTablet>, IWakesLightSleeper
            {
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (actor.GetObjectInRightHand() != target && !actor.Inventory.Contains(target))
                    {
                        return false;
                    }

                    Homework homework = null;
                    return Tablet.DoHomeworkOnTablet.HomeworkTest(actor, ref homework, isAutonomous, true, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("DoHomework");
                }
            }
        }

        /// <summary>
        /// Queued as a continuation by StopUsingTablet and by the failure paths; it calls
        /// PutTabletAway, which puts the tablet onto the inventory surface only if the actor still
        /// has a carry state machine.
        /// </summary>
        public sealed class PutTabletDown : Interaction<Sim, Tablet>
        {
            public new static readonly InteractionDefinition Singleton = (InteractionDefinition)new Tablet.PutTabletDown.Definition();

            protected override bool Run()
            {
                this.Target.PutTabletAway(this.Actor);
                return true;
            }

            public sealed class Definition : InteractionDefinition<Sim, Tablet, Tablet.PutTabletDown>
            {
                /// <summary>
                /// Always available, so a pushed continuation is never rejected by its own test.
                /// </summary>
                protected override bool Test(Sim actor, Tablet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Tablet target, InteractionObjectPair iop)
                {
                    return Tablet.LocalizeString("PutDown");
                }
            }
        }

        #endregion

        #region Buffs

        /// <summary>
        /// Buff behind an audio program. Whether it may be added depends on the Sim's current
        /// ListenToAudioProgram, and its instance does the per-minute skill gain, earbud effect and
        /// stop-interaction wiring.
        /// </summary>
        public class ListeningToAudioProgramBuffStore : Buff
        {
            /// <summary>
            /// Per-Sim state of a running program: listener, tablet, skill, target level, earbud
            /// effect, loop sound and the one-minute validity alarm.
            /// </summary>
            public class BuffInstanceLTAPBS : BuffInstance
            {
                /// <summary>
                /// Earbud effects chosen by child flag and gender in AttachEarbud.
                /// </summary>
                private const string kEarbudMaleVFXName = "store_tablet_earbudM";
                private const string kEarbudFemaleVFXName = "store_tablet_earbudF";
                private const string kEarbudChildMaleVFXName = "store_tablet_earbudCM";
                private const string kEarbudChildFemaleVFXName = "store_tablet_earbudCF";
                private const string kEarbudAudioName = "tablet_listen_lp";

                /// <summary>
                /// Listener; null before Setup and after Shutdown, which turns RemoveMe and the
                /// alarm callback into no-ops.
                /// </summary>
                public Sim mSim;
                public Tablet mTablet;
                public SkillNames mSkill;
                /// <summary>
                /// Level the program works toward, set to current level + 1 in Setup. Shutdown
                /// forces a level-up when the timeout ran out before it was reached. It stays 0 for
                /// a maxed skill, so no level-up is forced there.
                /// </summary>
                public int mNewLevel;
                public VisualEffect mEarbudVFX;
                private ObjectSound mSpeakerAudioHandle;
                /// <summary>
                /// Repeating one-minute alarm on the listener; kInvalidHandle when none is
                /// registered.
                /// </summary>
                public AlarmHandle mStillValidAlarm = AlarmHandle.kInvalidHandle;

                public BuffInstanceLTAPBS()
                {
                }

                public BuffInstanceLTAPBS(Sims3.Gameplay.ActorSystems.Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                  : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                /// <summary>
                /// Localized program name, keyed by the skill's enum name, for the buff
                /// description.
                /// </summary>
                public override object DescriptionParameter3
                {
                    get { return Tablet.LocalizeAudioProgram(this.mSkill.ToString(), new object[0]); }
                }

                /// <summary>
                /// The copy gets only the buff data, id, effect value and timeout; listener,
                /// tablet, skill, alarm and effects are not copied.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
                }

                /// <summary>
                /// Called from OnAddition. It links the buff to the listener's current
                /// ListenToAudioProgram and its tablet. Any failure (no such interaction, no
                /// tablet, skill maxed, no skill element) sets the timeout to 0 so the buff ends.
                /// Otherwise it ensures the skill exists, sets the target level and a timeout equal
                /// to the time to gain a level at kSkillGainRate, and attaches the stop
                /// interaction, earbuds and alarm.
                /// </summary>
                public void Setup(Sim sim)
                {
                    this.mSim = sim;
                    Tablet.ListenToAudioProgram listenToAudioProgram = this.mSim.InteractionQueue.GetCurrentInteraction() as Tablet.ListenToAudioProgram;
                    if (listenToAudioProgram == null)
                    {
                        this.mTimeoutCount = 0f;
                    }
                    else
                    {
                        this.mTablet = listenToAudioProgram.Target;
                        if (this.mTablet == null)
                        {
                            this.mTimeoutCount = 0f;
                        }
                        else
                        {
                            // The link is set before the max-level check, so a program that ends
                            // at once still marks the tablet until Shutdown clears it.
                            this.mTablet.mAudioProgram = this;
                            this.mSkill = listenToAudioProgram.SkillProgram;
                            Skill staticSkill = SkillManager.GetStaticSkill(this.mSkill);
                            int skillLevel = this.mSim.SkillManager.GetSkillLevel(this.mSkill);
                            if (skillLevel >= staticSkill.MaxSkillLevel)
                            {
                                this.mTimeoutCount = 0f;
                            }
                            else
                            {
                                this.mSim.SkillManager.AddElement(this.mSkill);
                                Skill element = this.mSim.SkillManager.GetElement(this.mSkill);
                                if (element == null)
                                {
                                    this.mTimeoutCount = 0f;
                                }
                                else
                                {
                                    this.mNewLevel = element.SkillLevel + 1;
                                    float num = this.mSim.SkillManager.TimeToGainLevel(this.mSkill, Tablet.kSkillGainRate);
                                    // A negative time to gain a level is clamped to 0, which ends
                                    // the buff immediately.
                                    this.mTimeoutCount = Math.Max(num, 0f);
                                    // Description key such as
                                    // "Store/Objects/Tablet/AudioProgram:LogicDescription".
                                    this.mDescription = Tablet.sLocalizationKeyAudio + ":" + (object)this.mSkill + "Description";
                                    this.mSim.AddInteraction(Tablet.StopAudioProgram.Singleton, true);
                                    this.AttachEarbud(this.mSim.IsFemale, this.mSim.SimDescription.Child);
                                    // A second Setup never registers a second alarm.
                                    if (this.mStillValidAlarm != AlarmHandle.kInvalidHandle)
                                        return;
                                    // First fires after one minute, then every minute. It is a
                                    // NeverPersisted alarm, and its callback adds points and ends
                                    // the program when listening is no longer allowed.
                                    this.mStillValidAlarm = this.mSim.AddAlarmRepeating(1f, TimeUnit.Minutes, new AlarmTimerCallback(this.StillValidAlarmCallback), 1f, TimeUnit.Minutes, "Cannot listen anymore", AlarmType.NeverPersisted);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Called from OnRemoval. It removes the stop interaction from the Sim and, when
                /// the timeout is used up but the level was not reached, forces the level-up. It
                /// then detaches earbud and sound, removes the alarm and clears every link,
                /// including the tablet's mAudioProgram. Example: started at level 3 (target 4),
                /// timed out still at 3, so the level-up is forced to 4.
                /// </summary>
                public void Shutdown()
                {
                    this.mSim.RemoveInteractionByType(Tablet.StopAudioProgram.Singleton);
                    Skill element = this.mSim.SkillManager.GetElement(this.mSkill);
                    // A positive timeout means the program was stopped early, so no level-up is
                    // granted.
                    if (element != null && this.mTimeoutCount <= 0.0f && element.SkillLevel < this.mNewLevel)
                        element.ForceGainPointsForLevelUp();
                    this.DetachEarbud();
                    if (this.mStillValidAlarm != AlarmHandle.kInvalidHandle)
                    {
                        this.mSim.RemoveAlarm(this.mStillValidAlarm);
                        this.mStillValidAlarm = AlarmHandle.kInvalidHandle;
                    }
                    this.mSim = (Sim)null;
                    if (this.mTablet != null)
                    {
                        this.mTablet.mAudioProgram = (Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS)null;
                    }
                    this.mTablet = (Tablet)null;
                    this.mSkill = SkillNames.None;
                    this.mNewLevel = 0;
                }

                /// <summary>
                /// Any existing effect is detached first. The new effect picks child or adult and
                /// female or male, attaches to the right-earring slot, and the loop sound starts
                /// only if none is playing.
                /// </summary>
                public void AttachEarbud(bool isFemale, bool isChild)
                {
                    if (this.mEarbudVFX != null)
                        this.DetachEarbud();
                    if (isChild)
                    {
                        this.mEarbudVFX = VisualEffect.Create(isFemale ? "store_tablet_earbudCF" : "store_tablet_earbudCM");
                    }
                    else
                    {
                        this.mEarbudVFX = VisualEffect.Create(isFemale ? "store_tablet_earbudF" : "store_tablet_earbudM");
                    }
                    this.mEarbudVFX.ParentTo((IHasScriptProxy)this.mSim, Sim.ContainmentSlots.RightEarring);
                    this.mEarbudVFX.Start();
                    if (this.mSpeakerAudioHandle != null)
                    {
                        return;
                    }

                    this.mSpeakerAudioHandle = new ObjectSound(this.mSim.ObjectId, "tablet_listen_lp");
                    this.mSpeakerAudioHandle.StartLoop();
                }

                /// <summary>
                /// Stops and disposes effect and sound independently; either may already be absent.
                /// </summary>
                public void DetachEarbud()
                {
                    if (this.mEarbudVFX != null)
                    {
                        this.mEarbudVFX.Stop();
                        this.mEarbudVFX.Dispose();
                        this.mEarbudVFX = null;
                    }
                    if (this.mSpeakerAudioHandle == null)
                    {
                        return;
                    }

                    this.mSpeakerAudioHandle.Stop();
                    this.mSpeakerAudioHandle.Dispose();
                    this.mSpeakerAudioHandle = null;
                }

                /// <summary>
                /// Runs each minute. It adds kSkillGainRate / 60 points to the program's skill; the
                /// second AddPoints argument is true only when fewer than two ticks' worth of
                /// points remain before the next level. With 1000, a tick is about 16.67 points, so
                /// 30 remaining points (below 33.3) takes the true variant. Then it ends the
                /// program if the Sim or tablet is gone or CanListenToAudioProgram fails.
                /// </summary>
                public void StillValidAlarmCallback()
                {
                    if (this.mSim == null)
                    {
                        return;
                    }
                    if (this.mSkill != SkillNames.None)
                    {
                        Skill element = this.mSim.SkillManager.GetElement(this.mSkill);

                        if (element != null)
                        {
                            float num = Tablet.kSkillGainRate / 60f;
                            // PointsForNextLevel is indexed by the current level; the difference
                            // is the points still needed for the next level.
                            if (element.PointsForNextLevel[(int)element.SkillLevel] - element.SkillPoints >= 2f * num)
                            {
                                element.AddPoints(num, false);
                            }
                            else
                            {
                                element.AddPoints(num, true);
                            }
                        }
                    }
                    if (this.mSim.HasBeenDestroyed || this.mTablet == null || (this.mTablet.HasBeenDestroyed || !this.mTablet.CanListenToAudioProgram(this.mSim)))
                    {
                        this.mSim.BuffManager.RemoveElement(Tablet.kListeningToAudioProgramBuffStore);
                    }
                }

                /// <summary>
                /// Returns false when the instance has no listener (never set up or already shut
                /// down); otherwise removes the buff, which runs Shutdown through OnRemoval.
                /// </summary>
                public bool RemoveMe()
                {
                    if (this.mSim == null)
                        return false;
                    this.mSim.BuffManager.RemoveElement(Tablet.kListeningToAudioProgramBuffStore);
                    return true;
                }
            }

            public ListeningToAudioProgramBuffStore(Sims3.Gameplay.ActorSystems.Buff.BuffData info)
              : base(info)
            {
            }

            /// <summary>
            /// The initial timeout comes from the buff's tuned sim minutes; Setup replaces it with
            /// the time to the next level.
            /// </summary>
            public override BuffInstance CreateBuffInstance()
            {
                return new Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
            }

            /// <summary>
            /// Adds the buff only when the base rules allow it, the Sim's current interaction is
            /// ListenToAudioProgram, and its tablet allows listening right now.
            /// </summary>
            public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
            {
                if (!base.ShouldAdd(bm, axisEffected, moodValue))
                {
                    return false;
                }
                Tablet.ListenToAudioProgram listenToAudioProgram = bm.Actor.InteractionQueue.GetCurrentInteraction() as Tablet.ListenToAudioProgram;
                if (listenToAudioProgram == null)
                {
                    return false;
                }
                Tablet target = listenToAudioProgram.Target;
                return target != null && target.CanListenToAudioProgram(bm.Actor);
            }

            /// <summary>
            /// Base setup runs first, then Setup links the instance to the listener.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                base.OnAddition(bm, bi, travelReaddition);
                Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS instanceLtapbs = bi as Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS;
                if (instanceLtapbs == null)
                    bi.mTimeoutCount = 0.0f;
                instanceLtapbs.Setup(bm.Actor);
            }

            /// <summary>
            /// Shutdown runs before the base removal, so the alarm, earbuds and tablet link are
            /// gone once the buff is removed.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS instanceLtapbs = bi as Tablet.ListeningToAudioProgramBuffStore.BuffInstanceLTAPBS;
                if (instanceLtapbs != null)
                    instanceLtapbs.Shutdown();
                base.OnRemoval(bm, bi);
            }
        }

        #endregion
    }
}
