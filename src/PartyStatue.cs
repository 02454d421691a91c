/*
 * Implements a placeable party statue that, while switched on, shows light effects and runs a
 * reaction broadcaster. The broadcaster gives nearby adult sims a buff and queues a change into
 * clothes that match the statue's attire. Player interactions switch the statue on and off and
 * pick its attire. Lit statues on the same lot share an attire: a change on one spreads to the
 * others, and a newly lit statue copies one that is already lit. Attire changes run in a deferred
 * simulator task that plays a transition effect, swaps the geometry state, records the attire and
 * restarts the broadcaster.
 */
using System;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;
using Sims3.Gameplay.UI;
using Sims3.UI.CAS;
using Responder = Sims3.UI.Responder;

namespace Sims3.Store.Objects
{
#region PartyStatue

    [RuntimeExport]
    public class PartyStatue : GameObject
    {
        #region Nested Classes

#region BuffCompelledToPartyStore
        /// <summary>
        /// Buff added by the statue's broadcaster. Its instances record which traits were swapped
        /// in and out, so OnRemoval can reverse exactly those changes.
        /// </summary>
        public class CompelledToPartyStore : Buff
        {
            /// <summary>
            /// EnterPartyStatueCB and ExitPartyStatueCB use this id to add and remove the buff.
            /// </summary>
            public const ulong mGuid = 11132721365296021557UL;

            public class BuffInstanceCompelledToParty : BuffInstance
            {
                #region Constructors

                private BuffInstanceCompelledToParty()
                { }

                public BuffInstanceCompelledToParty(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                { }

                #endregion

                #region Attributes

                public List<TraitNames> TraitsAdded
                {
                    get { return mTraitsAdded; }
                }
                public List<TraitNames> TraitsRemoved
                {
                    get { return mTraitsRemoved; }
                }

                /// <summary>
                /// OnAddition fills this list and OnRemoval reads it; each entry is taken off the
                /// sim when the buff ends.
                /// </summary>
                private List<TraitNames> mTraitsAdded = new List<TraitNames>();
                /// <summary>
                /// Traits taken away to resolve conflicts or to make room; OnRemoval adds each one
                /// back.
                /// </summary>
                private List<TraitNames> mTraitsRemoved = new List<TraitNames>();

                #endregion

                #region Methods

                /// <summary>
                /// Builds a new instance from the base buff values only, so the copy's trait lists
                /// start empty.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new BuffInstanceCompelledToParty(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                }

                #endregion
            }

            #region Methods

            /// <summary>
            /// Traits put on the sim for the life of the buff; OnAddition handles them in this
            /// order.
            /// </summary>
            private static TraitNames[] kTempTraits = new TraitNames[]
            {
                TraitNames.NPCFriendlyTowardsSim,
                TraitNames.PartyAnimal
            };

            public CompelledToPartyStore(Buff.BuffData info)
                : base(info)
            { }

            public override BuffInstance CreateBuffInstance()
            {
                // Returns the custom instance type so that OnAddition and OnRemoval can cast it
                // and track trait changes.
                return new BuffInstanceCompelledToParty(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }

            public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
            {
                // Teens and younger never get the buff; EnterPartyStatueCB applies the same age
                // rule before adding it.
                if (bm.Actor.SimDescription.TeenOrBelow)
                    return false;
                return base.ShouldAdd(bm, axisEffected, moodValue);
            }

            /// <summary>
            /// For each temporary trait, this removes current traits that conflict with it, then
            /// removes one random visible trait if the trait slots are full, and only then tries to
            /// add it. Removed traits are logged in TraitsRemoved and added ones in TraitsAdded.
            /// Example: with full slots, no conflicts and both adds succeeding, two random visible
            /// traits end up swapped out for the two party traits.
            /// </summary>
            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                TraitManager tm = bm.Actor != null ? bm.Actor.TraitManager : null;
                if (tm == null)
                    return;

                BuffInstanceCompelledToParty bicrs = bi as BuffInstanceCompelledToParty;

                foreach (TraitNames tn in kTempTraits)
                {
                    List<Trait> conflicts = tm.GetConflictingTraitsWithCurrentTraits(tn);
                    foreach (Trait t in conflicts)
                    {
                        tm.RemoveElement(t.TraitGuid);
                        bicrs.TraitsRemoved.Add(t.Guid);
                    }
                    if (tm.TraitsMaxed())
                    {
                        Trait t = tm.GetRandomVisibleElement();
                        if (t != null)
                        {
                            tm.RemoveElement(t.TraitGuid);
                            bicrs.TraitsRemoved.Add(t.Guid);
                        }
                    }
                    if (tm.CanAddTrait((ulong)tn) && tm.AddElement(tn))
                        bicrs.TraitsAdded.Add(tn);
                }

                ((HudModel)Responder.Instance.HudModel).OnSimAgeChanged(bm.Actor.ObjectId);
            }

            /// <summary>
            /// Reverses OnAddition by removing each trait it added and then restoring each trait it
            /// removed. Removing first frees the slots the temporary traits occupied.
            /// </summary>
            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                BuffInstanceCompelledToParty bicrs = bi as BuffInstanceCompelledToParty;
                TraitManager tm = bm.Actor.TraitManager;
                foreach (TraitNames tn in bicrs.TraitsAdded)
                    tm.RemoveElement(tn);
                foreach (TraitNames tn in bicrs.TraitsRemoved)
                    tm.AddElement(tn);

                ((HudModel)Responder.Instance.HudModel).OnSimAgeChanged(bm.Actor.ObjectId);
            }
            #endregion
        }
#endregion BuffCompelledToPartyStore

#region Interaction Classes
        /// <summary>
        /// Pie-menu action that switches the statue on; Test offers it only while the statue is
        /// off.
        /// </summary>
        public class TurnOn : ImmediateInteraction<Sim, PartyStatue>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, PartyStatue, TurnOn>
            {
                protected override bool Test(Sim actor, PartyStatue target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsOn)
                        return false;
                    return true;
                }
                protected override string GetInteractionName(Sim a, PartyStatue target, InteractionObjectPair interaction)
                {
                    return LocalizeString("TurnOn");
                }
            }

            protected override bool Run()
            {
                if (Target.IsOn)
                    return false;
                // Activate must come before the sync, because SyncWithOtherStatuesOnLot returns
                // false while this statue is off.
                Target.Activate();

                bool synced = Target.SyncWithOtherStatuesOnLot(Target.LotCurrent);
                // With no other lit statue, a statue in Default attire moves to Toga, and the
                // deferred geometry switch starts the broadcaster. Any other attire starts the
                // broadcaster right away.
                if (!synced)
                {
                    if (Target.CurrentAttire == AttireType.Default)
                        Target.ChangeAttire(AttireType.Toga, false);
                    else
                        Target.StartBroadcaster();
                }

                return true;
            }
        }
        /// <summary>
        /// Switches the statue off; Test offers it only while the statue is on.
        /// </summary>
        public class TurnOff : ImmediateInteraction<Sim, PartyStatue>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, PartyStatue, TurnOff>
            {
                protected override bool Test(Sim actor, PartyStatue target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsOn)
                        return false;
                    return true;
                }
                protected override string GetInteractionName(Sim a, PartyStatue target, InteractionObjectPair interaction)
                {
                    return LocalizeString("TurnOff");
                }
            }

            protected override bool Run()
            {
                if (!Target.IsOn)
                    return false;
                // Passing true also queues a return to Default attire, which Dispose and reset do
                // not do.
                Target.Deactivate(true);
                return true;
            }
        }

        /// <summary>
        /// Offers one pie-menu entry per selectable attire under a shared submenu. The registered
        /// Singleton carries Invalid attire, so it never passes Test and serves only as the seed
        /// for AddInteractions.
        /// </summary>
        public class AttireSelector : ImmediateInteraction<Sim, PartyStatue>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, PartyStatue, AttireSelector>
            {
                /// <summary>
                /// Attire that this definition applies; it is Invalid for the seed definition.
                /// </summary>
                public AttireType mAttire = AttireType.Invalid;

				public Definition()
				{
				}

                public Definition(AttireType attire)
                {
                    mAttire = attire;
                }

                protected override bool Test(Sim actor, PartyStatue target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsOn)
                        return false;
                    if (mAttire == AttireType.Invalid)
                        return false;
                    if (mAttire == target.CurrentAttire)
                        return false;
                    return true;
                }

                /// <summary>
                /// Groups every attire entry under the localized ChangeAttire submenu, with the
                /// string chosen by the actor's gender.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString(isFemale, "ChangeAttire") };
                }

                protected override string GetInteractionName(Sim a, PartyStatue target, InteractionObjectPair interaction)
                {
                    // Each label is looked up by its enum name, so every offered AttireType name
                    // needs a matching localized string.
                    return LocalizeString(mAttire.ToString());
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PartyStatue target,
                    List<InteractionObjectPair> results)
                {
                    // Builds a fresh definition for each attire except Default, Invalid and the
                    // one worn now. For a statue in Toga this yields Casual, Formal, Sleepwear,
                    // Swimwear and Masquerade.
                    foreach (AttireType attire in Enum.GetValues(typeof(AttireType)))
                    {
                        switch (attire)
                        {
                            case AttireType.Default:
                            case AttireType.Invalid:
                                break;
                            default:
                                if (attire != target.CurrentAttire)
                                {
                                    Definition def = new Definition(attire);
                                    results.Add(new InteractionObjectPair(def, iop.Target));
                                }
                                break;
                        }
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The run ends if the definition is missing or if its attire became current after
                // the menu was built.
                Definition def = base.InteractionDefinition as Definition;

                if (def == null || def.mAttire == Target.CurrentAttire)
                    return false;

                // Uses a recursive change so that other lit statues on the lot adopt the same
                // attire.
                if (!Target.ChangeAttire(def.mAttire, true))
                    return false;

                return true;
            }
        }
#endregion Interaction Classes

        #endregion

        #region Private Members

        /// <summary>
        /// Each key is the class prefix joined to the entry name with a colon; for example, the
        /// TurnOn label uses sLocalizationKey plus ":TurnOn".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Sims store special outfits under this prefix followed by the attire name, giving
        /// PartyStatueToga or PartyStatueMasquerade.
        /// </summary>
        private const string kSpecialOutfitPrefix = "PartyStatue";
        /// <summary>
        /// Upper bound passed to RandomUtil.GetInt when picking a toga outfit number.
        /// </summary>
        private const int kTogaVariations = 8;
        private const string kTogaOutfitName = "PartyStatueToga";
        private const int kMasqueVariations = 8;
        private const string kMasqueOutfitName = "PartyStatueMasque";
        /// <summary>
        /// Pause taken inside the deferred task, so the transition effect plays before the geometry
        /// swaps.
        /// </summary>
        private const uint kCostumeChangeDelay = 20;

        private const string kEyesFXName = "PartyObjectEyes_main";
        private const string kLightFXName = "PartyObjectLights_main";
        private const string kCostumeChangeFXName = "PartyObjectChange_main";

        /// <summary>
        /// Number of light-effect joints, named FXJoint_0 through FXJoint_28.
        /// </summary>
        private const int kTotalLightSlots = 29;

        /// <summary>
        /// Drops the first six characters of the namespace and turns dots into slashes, so
        /// Sims3.Store.Objects gives Store/Objects and the key becomes Store/Objects/PartyStatue.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(PartyStatue).Namespace.Substring(6).Replace('.', '/') + "/PartyStatue";

        /// <summary>
        /// Indexed by (int)AttireType, so its order and length must match the enum; SwitchGeometry
        /// sets the state named here.
        /// </summary>
        private static string[] kGeometryStateNames = new string[]
            {
                "default",
                "casual",
                "formal",
                "sleepwear",
                "swimwear",
                "toga",
                "masquerade",
                "INVALID"
            };

        /// <summary>
        /// Also indexed by (int)AttireType, giving the outfit category a reacting sim should wear.
        /// Toga and Masquerade both map to Special; Default and Invalid map to None.
        /// </summary>
        private static OutfitCategories[] kOutfitCategories = new OutfitCategories[]
            {
                OutfitCategories.None,
                OutfitCategories.Everyday,
                OutfitCategories.Formal,
                OutfitCategories.Sleepwear,
                OutfitCategories.Swimwear,
                OutfitCategories.Special,
                OutfitCategories.Special,
                OutfitCategories.None
            };

        #endregion

        /// <summary>
        /// Parameters for the broadcaster built in StartBroadcaster, whose enter and exit callbacks
        /// add and remove the buff.
        /// </summary>
        [Tunable, TunableComment("Broadcaster that will attract other Sims to react to the an active Party Statue.")]
        public static ReactionBroadcasterParams kBroadcasterParams = new ReactionBroadcasterParams();

        /// <summary>
        /// GetEnvironmentScore returns this for every sim, whether the statue is on or off.
        /// </summary>
        [Tunable, TunableComment("Range: Floats.  Description: Environment score, should match Medator.")]
        private static float kEnvironmentScore = 8f;

        #region Attributes

        public bool IsOn
        {
            get { return mIsOn; }
        }
        public AttireType CurrentAttire
        {
            get { return mCurrentAttire; }
        }

        private bool mIsOn = false;
        /// <summary>
        /// Starts as Invalid so the first SwitchGeometry skips the transition effect. It changes
        /// only inside SwitchGeometry, after the delay.
        /// </summary>
        private AttireType mCurrentAttire = AttireType.Invalid;

        /// <summary>
        /// Non-null only while the statue is on, between StartBroadcaster and StopBroadcaster.
        /// </summary>
        private ReactionBroadcaster mRespondBroadcaster = null;
        private VisualEffect mStatueEyesFX = null;
        /// <summary>
        /// One slot per light joint; a null entry means no effect is running on that joint.
        /// </summary>
        private VisualEffect[] mStatueLightFX = new VisualEffect[kTotalLightSlots];
        #endregion

        #region Nested Classes

        //Enum types list that must match the list in GameStrings.package
        public enum AttireType
        {
            /// <summary>
            /// Index 0. Statues go back to this attire when placed or turned off, and sims get no
            /// clothes change for it.
            /// </summary>
            Default,
            Casual,
            Formal,
            Sleepwear,
            Swimwear,
            Toga,
            Masquerade,
            /// <summary>
            /// Marker for no attire; it is never offered in menus and ChangeAttire rejects it.
            /// </summary>
            Invalid
        }

        #endregion

        #region Methods

        public PartyStatue() { }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // Registers the statue as a sim inventory item before base startup; the three
            // interactions are added afterwards.
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            base.OnStartup();

            AddInteraction(TurnOn.Singleton);
            AddInteraction(TurnOff.Singleton);
            AddInteraction(AttireSelector.Singleton);
        }

        public override void InternalOnSetLotCurrent(Lot lot)
        {
            base.InternalOnSetLotCurrent(lot);

            // Reacts only when a statue that is off lands on a real lot. Because the statue is
            // off, the sync returns false at once, so this always asks for Default attire; that
            // does nothing if Default is already applied.
            if (IsOn || (lot == null) || lot.IsWorldLot)
                return;

            bool synced = SyncWithOtherStatuesOnLot(lot);
            if (!synced)
                ChangeAttire(AttireType.Default, false);
        }

        public override float GetEnvironmentScore(Sim mSim)
        {
            return kEnvironmentScore;
        }

        /// <summary>
        /// Stops effects and the broadcaster without queuing a new attire, since the object is
        /// being disposed.
        /// </summary>
        public override void Dispose()
        {
            Deactivate(false);
            base.Dispose();
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
            // Runs after the base reset, so the statue ends switched off with effects and
            // broadcaster cleared while keeping its attire.
            Deactivate(false);
        }

        public override bool HandToolAllowUserPickup()
        {
            // A lit statue cannot be picked up with the hand tool; it must be turned off first.
            return !mIsOn;
        }

        #region Private Methods

        private void Activate()
        {
            // The flag is set first so that later sync and SwitchGeometry calls treat the statue
            // as on.
            mIsOn = true;

            StartLightFX();
        }

        private void StartLightFX()
        {
            // Clearing first means a repeat call replaces the running effects instead of leaving
            // earlier ones attached.
            StopLightFX();
            mStatueEyesFX = VisualEffect.Create(kEyesFXName);
            mStatueEyesFX.ParentTo(this, Slots.HeadSlot);
            mStatueEyesFX.Start();
            for (int i = 0; i < kTotalLightSlots; i++)
            {
                mStatueLightFX[i] = VisualEffect.Create(kLightFXName);
                // Each light attaches to the joint hashed from "FXJoint_" plus its index.
                mStatueLightFX[i].ParentTo(this, Slots.Hash("FXJoint_" + i));
                mStatueLightFX[i].Start();
            }
        }

        private void StartBroadcaster()
        {
            // Disposes any earlier broadcaster so only one is live; SwitchGeometry calls this
            // after every attire change.
            StopBroadcaster();
            mRespondBroadcaster = new ReactionBroadcaster(this, kBroadcasterParams,
                new ReactionBroadcaster.BroadcastCallback(EnterPartyStatueCB),
                new ReactionBroadcaster.BroadcastCallback(ExitPartyStatueCB)
                );
        }

        /// <summary>
        /// Called for sims entering the broadcaster's range. It skips sims on another lot, teens
        /// and younger, and sims doing a service. It adds the buff if missing, then makes sure the
        /// sim will wear the statue's attire.
        /// </summary>
        private void EnterPartyStatueCB(Sim actor, ReactionBroadcaster rb)
        {
            if ((actor == null) || (actor.LotCurrent != LotCurrent) || 
                actor.SimDescription.TeenOrBelow || actor.IsPerformingAService)
                return;

            if (!actor.BuffManager.HasElement(CompelledToPartyStore.mGuid))
                actor.BuffManager.AddElement(CompelledToPartyStore.mGuid, Origin.None);

            //Change clothes
            SimDescription sd = actor.SimDescription;
            OutfitCategories oc = kOutfitCategories[(int)CurrentAttire];
            // A sim already in the right category needs nothing, except with Special attire, where
            // it must already hold the special outfit for the current attire. For example, a sim
            // in the Toga outfit is still changed while the statue shows Masquerade, because only
            // PartyStatueMasquerade counts.
            if (actor.CurrentOutfitCategory == oc)
            {
                if ((oc != OutfitCategories.Special) ||
                    (sd.HasSpecialOutfit(kSpecialOutfitPrefix + CurrentAttire.ToString())))
                    return;
            }
            // Stays invalid for Default attire, when the sim lacks an outfit in the category, or
            // when the party outfit cannot be built; in each case nothing is queued.
            ResourceKey r = ResourceKey.kInvalidResourceKey;
            switch (CurrentAttire)
            {
                case AttireType.Default:
                    break;
                case AttireType.Casual:
                case AttireType.Formal:
                case AttireType.Sleepwear:
                case AttireType.Swimwear:
                    // Uses the sim's first outfit in the matching category.
                    SimOutfit so = sd.GetOutfit(oc, 0);
                    if (so != null)
                        r = so.Key;
                    break;
                case AttireType.Masquerade:
                    {
                        String outfitName = GeneratePartyOutfitName(sd, CurrentAttire);
                        // Masquerade outfits are built over the sim's first formal outfit, and
                        // togas over its first everyday outfit.
                        r = SetupSpecialOutfit(sd, outfitName, OutfitCategories.Formal);
                    }
                    break;
                case AttireType.Toga:
                    {
                        String outfitName = GeneratePartyOutfitName(sd, CurrentAttire);
                        r = SetupSpecialOutfit(sd, outfitName, OutfitCategories.Everyday);
                    }
                    break;
            }
            if (r == ResourceKey.kInvalidResourceKey)
                return;

            // Reuses queued ChangeClothes interactions that have not started. The first is pointed
            // at the new outfit; later ones are collected and cancelled after the loop, which
            // keeps the list unchanged while it is enumerated.
            bool found = false;
            List<ulong> cancelled = new List<ulong>();
            InteractionQueue iq = actor.InteractionQueue;
            foreach (InteractionInstance ii in iq.InteractionList)
            {
                Sim.ChangeClothes cc =  ii as Sim.ChangeClothes;
                if ((cc == null) || iq.IsRunning(cc, true))
                    continue;
                if (found)
                    cancelled.Add(cc.Id);
                else
                {
                    if (ii.SelectedObjects == null)
                        ii.SelectedObjects = new List<object>();
                    else
                        ii.SelectedObjects.Clear();

                    ii.SelectedObjects.Add(r);
                    found = true;
                }
            }
            foreach (ulong id in cancelled)
                iq.CancelInteraction(id);
            // If no queued change could be reused, a new ChangeClothes targeting the sim is placed
            // next in its queue at the sim's inherited priority.
            if (!found)
            {
                InteractionInstance ii = Sim.ChangeClothes.Singleton.CreateInstance(actor, actor,
                    actor.InheritedPriority(), false, true);
                ii.SelectedObjects = new List<object>();
                ii.SelectedObjects.Add(r);
                actor.InteractionQueue.AddNext(ii);
            }
        }

        /// <summary>
        /// Builds a party outfit resource name. Toga names start with "a" for sims that are
        /// AdultOrBelow and "e" otherwise, then "f" or "m" by gender, then the base name and a
        /// random variant, so an adult female might get afPartyStatueToga3. Masquerade always uses
        /// "a", and other attires give an empty name.
        /// </summary>
        private string GeneratePartyOutfitName(SimDescription desc, AttireType attire)
        {
            switch (attire)
            {
                case AttireType.Toga:
                    return (desc.AdultOrBelow ? "a" : "e") + (desc.IsFemale ? "f" : "m") +
                        kTogaOutfitName + RandomUtil.GetInt(1, kTogaVariations);
                case AttireType.Masquerade:
                    return "a" + (desc.IsFemale ? "f" : "m") + kMasqueOutfitName
                        + RandomUtil.GetInt(1, kMasqueVariations);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Loads the named outfit, applies it as a uniform over the sim's first outfit in
        /// outfitCategory, and stores the result as the sim's special outfit for the current
        /// attire, returning its key. The Toga and Masquerade special outfits are removed first, so
        /// a sim holds at most one of them. Any failure returns kInvalidResourceKey.
        /// </summary>
        private ResourceKey SetupSpecialOutfit(SimDescription desc, string outfitName, OutfitCategories outfitCategory)
        {
            SimOutfit sourceOutfit = desc.GetOutfit(outfitCategory, 0);
            if (sourceOutfit != null)
            {
                SimOutfit partyOutfit = null;
                ResourceKey partyOutfitKey = ResourceKey.CreateOutfitKey(outfitName, 0u);
                SimOutfit outOutfit;
                if ((OutfitUtils.TryGenerateSimOutfit(partyOutfitKey, out partyOutfit) &&
                    OutfitUtils.TryApplyUniformToOutfit(sourceOutfit, partyOutfit, desc, "PartyStatue.Outfit", out outOutfit)))
                {
                    foreach (AttireType attire in Enum.GetValues(typeof(AttireType)))
                    {
                        if (kOutfitCategories[(int)attire] == OutfitCategories.Special)
                            desc.RemoveSpecialOutfit(kSpecialOutfitPrefix + attire.ToString());
                    }
                    desc.AddSpecialOutfit(outOutfit, kSpecialOutfitPrefix + CurrentAttire.ToString());
                    return outOutfit.Key;
                }
            }
            return ResourceKey.kInvalidResourceKey;
        }

        /// <summary>
        /// Called when a sim leaves the broadcaster; removing the buff triggers its OnRemoval,
        /// which undoes the trait changes.
        /// </summary>
        private void ExitPartyStatueCB(Sim actor, ReactionBroadcaster rb)
        {
            if (actor == null)
                return;

            actor.BuffManager.RemoveElement(CompelledToPartyStore.mGuid);
        }

        private void Deactivate(bool bChangeToDefaultAttire)
        {
            // The on flag is cleared first, so a queued Default change will not start a new
            // broadcaster when SwitchGeometry runs.
            mIsOn = false;

            StopBroadcaster();
            StopLightFX();
            
            if (bChangeToDefaultAttire)
                ChangeAttire(AttireType.Default, false);
        }

        /// <summary>
        /// Stops and disposes each live effect and nulls its reference, so a call with nothing
        /// running does nothing.
        /// </summary>
        private void StopLightFX()
        {
            if (mStatueEyesFX != null)
            {
                mStatueEyesFX.Stop();
                mStatueEyesFX.Dispose();
                mStatueEyesFX = null;
            }
            for (int i = 0; i < kTotalLightSlots; i++)
            {
                if (mStatueLightFX[i] != null)
                {
                    mStatueLightFX[i].Stop();
                    mStatueLightFX[i].Dispose();
                    mStatueLightFX[i] = null;
                }
            }
        }

        private void StopBroadcaster()
        {
            if (mRespondBroadcaster != null)
            {
                mRespondBroadcaster.Dispose();
                mRespondBroadcaster = null;
            }
        }

        /// <summary>
        /// Copies the attire of the first other lit statue on the lot and returns true, even when
        /// that attire already matches and ChangeAttire does nothing. Returns false when this
        /// statue is off or no other statue is lit.
        /// </summary>
        private bool SyncWithOtherStatuesOnLot(Lot lot)
        {
            if (!IsOn)
                return false;
            PartyStatue[] statues = lot.GetObjects<PartyStatue>();
            if (statues != null && (statues.Length>0))
            {
                foreach (PartyStatue ps in statues)
                {
                    if ((ps != null) && (ps != this) && (ps.IsOn))
                    {
                        ChangeAttire(ps.mCurrentAttire, false);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for Invalid or for the attire already applied; otherwise it queues
        /// SwitchGeometry as a one-shot simulator task and returns true. The comparison uses
        /// mCurrentAttire, which changes only when that task runs. When this statue is on and
        /// recursive is set, each other lit statue on the lot gets the same attire with recursive
        /// off, so the change spreads one level and does not bounce back.
        /// </summary>
        private bool ChangeAttire(AttireType attire, bool recursive)
        {
            if ((attire == AttireType.Invalid) || (attire == mCurrentAttire))
                return false;

            Simulator.AddObject(new OneShotFunctionTask(delegate { SwitchGeometry(attire); }));

            if (IsOn)
            {
                if (recursive)
                {
                    foreach (PartyStatue ps in LotCurrent.GetObjects<PartyStatue>())
                    {
                        if ((ps != this) && (ps.IsOn))
                            ps.ChangeAttire(attire, false);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs inside the simulator task, which is what allows it to sleep. If an attire was
        /// already set, it plays the change effect at the head slot and waits kCostumeChangeDelay
        /// before swapping geometry; the first assignment from Invalid swaps at once. If the statue
        /// is on, the broadcaster is then rebuilt for the new attire.
        /// </summary>
        private void SwitchGeometry(AttireType attire)
        {
            if (mCurrentAttire != AttireType.Invalid)
            {
                VisualEffect change = VisualEffect.Create(kCostumeChangeFXName);
                change.SetPosAndOrient(GetPositionOfSlot(Slots.HeadSlot), ForwardVector, UpVector);
                change.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                Simulator.Sleep(kCostumeChangeDelay);
            }

            SetGeometryState(kGeometryStateNames[(int)attire]);
            mCurrentAttire = attire;

            if (IsOn)
                StartBroadcaster();
        }

        #endregion
        #endregion
    }
#endregion
}
