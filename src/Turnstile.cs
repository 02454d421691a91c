/*
 * Implements a turnstile door whose passage is governed by up to four lock sets of one or two
 * conditions each, tested against a sim's identity, household, tickets, age, celebrity level,
 * species, occult type or gender. Pie-menu interactions generate candidate conditions, grey out
 * contradictory ones and store chosen ones in the shared mLocks array, which is also saved, loaded
 * and rendered into menu labels and a hover tooltip. Routing asks IsAllowedThrough, which
 * evaluates the existing sets; a non-selectable sim that could satisfy an Allow set by buying
 * tickets is let through and charged in OnWalkedThrough. A replacement portal component swaps the
 * open and closed materials.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// A single door whose base locking is switched off through CanBeLocked and replaced by the
    /// lock sets below. Its portal component is swapped in OnStartup so that the visual state
    /// follows the lock checks.
    /// </summary>
    [RuntimeExport]
    public class Turnstile : DoorSingle
    {
        /// <summary>
        /// Substring(6) drops the leading "Sims3." to leave "Store.Objects", and the dots become
        /// slashes, so the key is "Store/Objects/Turnstile". LocalizeString then appends ":" and an
        /// entry name, for example "Store/Objects/Turnstile:Lock".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Store.Objects".Substring(6).Replace('.', '/') + "/Turnstile";

        /// <summary>
        /// Every call site in the class passes isFemale false, so the text never varies with the
        /// viewer's gender even where a caller receives an isFemale argument.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, Turnstile.sLocalizationKey + ":" + name, parameters);
        }

        #region Tuning variables

        /// <summary>
        /// One environment motive object is shared by every turnstile and handed out by the
        /// EnvironmentTuning override.
        /// </summary>
        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();
        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        /// <summary>
        /// Read by BuyMissingTickets when it charges for a missing ticket of this colour. The
        /// amount is taken from the buyer's family funds and, when the buyer is on this lot and an
        /// owning household is found, added to that household's funds.
        /// </summary>
        [Tunable]
        [TunableComment("Price of this color ticket")]
        private static int kTicketPriceBlue = 10;

        [Tunable]
        [TunableComment("Price of this color ticket")]
        private static int kTicketPriceRed = 10;

        [Tunable]
        [TunableComment("Price of this color ticket")]
        private static int kTicketPriceGreen = 10;

        [Tunable]
        [TunableComment("Price of this color ticket")]
        private static int kTicketPriceYellow = 10;

        #endregion

        #region Nested classes

        /// <summary>
        /// A portal component that only changes the door's material as sims take and release its
        /// lane. The portal logic itself stays in the base component.
        /// </summary>
        private class TurnstileDoorPortalComponent : DoorPortalComponent
        {
            /// <summary>
            /// Assigned only by the constructor that receives the owning object, and both lane
            /// callbacks dereference it.
            /// </summary>
            Door OwnerDoor;

            public TurnstileDoorPortalComponent() : base()
            { }

            public TurnstileDoorPortalComponent(GameObject o)
                : base(o)
            {
                OwnerDoor = o as Door;
            }

            /// <summary>
            /// Shows the open material only when the turnstile's IsAllowedThrough, asked for the
            /// route from the sim's current room to the adjoining room, does not carry the
            /// kRestricted bits. A sim that will be refused keeps seeing the closed material. The
            /// base handler runs in both cases.
            /// </summary>
            public override void OnLaneLocked(Sim s, PortalComponent.LaneInfo lane)
            {
                if ((OwnerDoor.IsAllowedThrough(s.RoomId, OwnerDoor.GetAdjoiningRoom(s.RoomId), s)
                    & PortalRestriction.kRestricted) != PortalRestriction.kRestricted)
                {
                    OwnerDoor.SetMaterial("Open");
                }
                base.OnLaneLocked(s, lane);
            }

            /// <summary>
            /// Closing does not depend on the lock result, so the material always returns to closed
            /// when the lane is released.
            /// </summary>
            public override void OnLaneUnlocked(Sim s, PortalComponent.LaneInfo lane)
            {
                OwnerDoor.SetMaterial("Closed");
                base.OnLaneUnlocked(s, lane);
            }
        }

        /// <summary>
        /// Describes one condition. Only the fields selected by mActiveField are read by the
        /// checks, the names and the comparisons, but every field is saved. mRequireAllowForbid
        /// counts only on the first condition of a set, because LockSetStyle reads the set's first
        /// slot.
        /// </summary>
        [Persistable]
        [RuntimeExport]
        private class LockingSpecification
        {
            /// <summary>
            /// Persisted as an int. Forbid is 0 and Allow is 1, and because GenerateInteractionTree
            /// walks the values in order, Forbid choices are generated before Allow ones.
            /// </summary>
            public enum RequireAllowForbid
            {
                Forbid,
                Allow
            }
            /// <summary>
            /// Persisted as an int. The declaration order is also the order in which
            /// GenerateInteractionTree emits the categories.
            /// </summary>
            public enum ActiveField
            {
                Sim,
                Household,
                Ticket,
                MinAge,
                MaxAge,
                ExactAge,
                CelebrityLevel,
                Species,
                Occult,
                Gender
            }
            /// <summary>
            /// Values ascend with age, from Toddler 0 to Elder 5. ContradictsAnotherLock compares
            /// these integers, and GenerateInteractionTree skips the first value for MinAge and the
            /// last for MaxAge, so the order has to stay ascending.
            /// </summary>
            public enum AgeFieldEnum
            {
                Toddler,
                Child,
                Teen,
                YoungAdult,
                Adult,
                Elder
            }
            /// <summary>
            /// Human is matched by exclusion in MeetsSpeciesRequirements: it rejects occult, alien
            /// and zombie-buffed sims, so it does not overlap the other values.
            /// </summary>
            public enum SpeciesFieldEnum
            {
                Cat,
                Dog,
                Alien,
                Zombie,
                Human
            }

            public RequireAllowForbid mRequireAllowForbid;
            public ActiveField mActiveField;
            /// <summary>
            /// Zero matches every sim in MeetsSimRequirements. Combined with Forbid, it forms the
            /// forbid-everyone lock that blocks all other locks.
            /// </summary>
            public UInt64 mOwnerSimId;
            public UInt64 mOwnerHouseholdId;
            public TicketColor mTicketColor;
            public AgeFieldEnum mAge;
            /// <summary>
            /// The generated menu offers levels 1 to 5. The level acts as a minimum: a sim at or
            /// above it passes.
            /// </summary>
            public Int32 mCelebrityLevel;
            public SpeciesFieldEnum mSpeciesFlag;
            public OccultTypes mOccult;
            /// <summary>
            /// True selects female sims and false selects male sims. MatchesAllExceptAFR ignores
            /// this value when it compares two Gender conditions.
            /// </summary>
            public bool mFemale;

            /// <summary>
            /// Each field key fits in the low 16 bits and is ORed with a slot half-key whose low 16
            /// bits are zero, giving one property key per slot and field. For example, 0x3F790000 |
            /// 0x9BFD gives 0x3F799BFD for slot 0's allow/forbid value.
            /// </summary>
            private const uint kAllowForbidKey = 0x9BFD + 0x00000000;
            private const uint kActiveFieldKey = 0xC206 + 0x00000000;
            private const uint kOwnerSimKey = 0xBBAF + 0x00000000;
            private const uint kOwnerHouseholdKey = 0xC0FD + 0x00000000;
            private const uint kTicketColorKey = 0x7429 + 0x00000000;
            private const uint mAgeKey = 0xE9E7 + 0x00000000;
            private const uint mCelebrityKey = 0xC375 + 0x00000000;
            private const uint mSpeciesKey = 0xD8DC + 0x00000000;
            private const uint mOccultKey = 0xAF74 + 0x00000000;
            private const uint mGenderKey = 0x9C37 + 0x00000000;

            /// <summary>
            /// Each read passes the field's current value as the default. A key missing from the
            /// stream therefore leaves the fresh object's defaults in place: Forbid, Sim, zero ids
            /// and the first enum values. Enum fields travel as ints and are cast back directly.
            /// </summary>
            public void Import(IPropertyStreamReader reader, uint lockHalfKey)
            {
                int x;
                reader.ReadInt32(lockHalfKey | kAllowForbidKey, out x, (int)mRequireAllowForbid);
                mRequireAllowForbid = (RequireAllowForbid)x;
                reader.ReadInt32(lockHalfKey | kActiveFieldKey, out x, (int)mActiveField);
                mActiveField = (ActiveField)x;
                reader.ReadUint64(lockHalfKey | kOwnerSimKey, out mOwnerSimId, mOwnerSimId);
                reader.ReadUint64(lockHalfKey | kOwnerHouseholdKey, out mOwnerHouseholdId, mOwnerHouseholdId);
                reader.ReadInt32(lockHalfKey | kTicketColorKey, out x, (int)mTicketColor);
                mTicketColor = (TicketColor)x;
                reader.ReadInt32(lockHalfKey | mAgeKey, out x, (int)mAge);
                mAge = (AgeFieldEnum)x;
                reader.ReadInt32(lockHalfKey | mCelebrityKey, out mCelebrityLevel, mCelebrityLevel);
                reader.ReadInt32(lockHalfKey | mSpeciesKey, out x, (int)mSpeciesFlag);
                mSpeciesFlag = (SpeciesFieldEnum)x;
                reader.ReadInt32(lockHalfKey | mOccultKey, out x, (int)mOccult);
                mOccult = (OccultTypes)x;
                reader.ReadBool(lockHalfKey | mGenderKey, out mFemale, mFemale);
            }

            /// <summary>
            /// Writes every field regardless of mActiveField, using exactly the keys Import reads.
            /// Adding or renaming a field means changing both methods together.
            /// </summary>
            public void Export(IPropertyStreamWriter writer, uint lockHalfKey)
            {
                writer.WriteInt32(lockHalfKey | kAllowForbidKey, (int)mRequireAllowForbid);
                writer.WriteInt32(lockHalfKey | kActiveFieldKey, (int)mActiveField);
                writer.WriteUint64(lockHalfKey | kOwnerSimKey, mOwnerSimId);
                writer.WriteUint64(lockHalfKey | kOwnerHouseholdKey, mOwnerHouseholdId);
                writer.WriteInt32(lockHalfKey | kTicketColorKey, (int)mTicketColor);
                writer.WriteInt32(lockHalfKey | mAgeKey, (int)mAge);
                writer.WriteInt32(lockHalfKey | mCelebrityKey, mCelebrityLevel);
                writer.WriteInt32(lockHalfKey | mSpeciesKey, (int)mSpeciesFlag);
                writer.WriteInt32(lockHalfKey | mOccultKey, (int)mOccult);
                writer.WriteBool(lockHalfKey | mGenderKey, mFemale);
            }
        }

        /// <summary>
        /// The interaction that adds one condition to the turnstile. Each menu entry is its own
        /// Definition that carries the candidate condition and the target set index, and Run stores
        /// that condition.
        /// </summary>
        private sealed class LockTurnstileDoor : ImmediateInteraction<Sim, Turnstile>
        {
            /// <summary>
            /// The registered singleton has no condition or target. Its AddInteractions call
            /// expands it into the concrete per-condition definitions shown in the menu.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Turnstile, LockTurnstileDoor>
            {
                /// <summary>
                /// Null marks the greyed entry for a set that is already full. mRealTarget is kept
                /// because GetPath receives no target argument, and mLockSet is the set index from
                /// 0 to 3.
                /// </summary>
                LockingSpecification mLockType;
                Turnstile mRealTarget;
                public int mLockSet;

                public LockingSpecification LockType
                {
                    get
                    {
                        return this.mLockType;
                    }
                }

                public Definition()
                { }

                private Definition(LockingSpecification lockType, Turnstile realTarget, int lockSet)
                {
                    mLockType = lockType;
                    mRealTarget = realTarget;
                    mLockSet = lockSet;
                }

                /// <summary>
                /// For a full set, GenerateLockPath returns right after adding "Lock..." and before
                /// it reads the condition, so the null LockType of that entry is never
                /// dereferenced. The bare singleton has no mRealTarget and yields an empty path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    List<string> pathBuilder = new List<string>();
                    if (mRealTarget != null)
                        mRealTarget.GenerateLockPath(LockType, pathBuilder, true, mLockSet);
                    return pathBuilder.ToArray();
                }

                /// <summary>
                /// A full set is labelled with both of its conditions through the AllowWithTwo or
                /// ForbidWithTwo text. Otherwise the label is the single condition's name, such as
                /// the TeenAndUp entry for MinAge Teen.
                /// </summary>
                protected override string GetInteractionName(Sim a, Turnstile target, InteractionObjectPair interaction)
                {
                    if (LockType == null)
                        return target.GenerateSecondLevelLockSetName(mLockSet);
                    else
                        return GenerateLockName(LockType);
                }

                /// <summary>
                /// The full-set entry is always greyed with the LockIsComplete tooltip. Candidates
                /// are greyed when ContradictsAnotherLock rejects them for this set, so the
                /// contradiction rules decide what the player can pick.
                /// </summary>
                protected override bool Test(Sim a, Turnstile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (mLockType == null)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(isFemale: false, name: "LockIsComplete"));
                        return false;
                    }
                    if (target.ContradictsAnotherLock(mLockType, mLockSet))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(isFemale: false, name: "ContradictsAnotherLock"));
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Builds one menu entry per possible condition for lockSet. When the set already
                /// exists, only its own style is offered; for a new set, both Forbid and Allow are
                /// offered. Each category expands into its parameter choices. For a new set with a
                /// selected sim and no expansion choices, the Forbid pass gives 2 Sim, 1 Household,
                /// 4 Ticket, 5 MinAge, 5 MaxAge, 6 ExactAge and 2 Gender entries.
                /// </summary>
                private static void GenerateInteractionTree(Turnstile target, List<InteractionObjectPair> results, int lockSet)
                {
                    LockingSpecification newSpec;
                    Array allowForbidValues = System.Enum.GetValues(typeof(LockingSpecification.RequireAllowForbid));
                    for (int i = 0; i < allowForbidValues.Length; i++)
                    {
                        // A second condition must share the style of the set's first condition,
                        // because LockSetStyle takes the style from the first slot only.
                        if ((target.LockSetExists(lockSet) == false) ||
                            (target.LockSetStyle(lockSet)
                            == (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i)))
                        {
                            Array activeFieldValues = System.Enum.GetValues(typeof(LockingSpecification.ActiveField));
                            for (int j = 0; j < activeFieldValues.Length; j++)
                            {
                                switch ((LockingSpecification.ActiveField)activeFieldValues.GetValue(j))
                                {
                                    case LockingSpecification.ActiveField.Sim:
                                        // Only Forbid gets the owner id 0 entry, which the name
                                        // code shows as "Everyone". Allowing everyone would not
                                        // restrict anything.
                                        if ((LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i)
                                            == LockingSpecification.RequireAllowForbid.Forbid)
                                        {
                                            newSpec = new LockingSpecification();
                                            newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                            newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                            newSpec.mOwnerSimId = 0;
                                            results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        }
                                        // A condition naming a specific sim needs a selected sim
                                        // to copy its id from. Without one, only the
                                        // Forbid-everyone entry is produced.
                                        if (PlumbBob.SelectedActor != null)
                                        {
                                            newSpec = new LockingSpecification();
                                            newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                            newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                            newSpec.mOwnerSimId = PlumbBob.SelectedActor.SimDescription.SimDescriptionId;
                                            results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        }
                                        break;
                                    case LockingSpecification.ActiveField.Household:
                                        // The household is taken from the currently selected sim,
                                        // so this category produces nothing when no sim is
                                        // selected.
                                        if (PlumbBob.SelectedActor != null)
                                        {
                                            newSpec = new LockingSpecification();
                                            newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                            newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                            newSpec.mOwnerHouseholdId = PlumbBob.SelectedActor.Household.HouseholdId;
                                            results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        }
                                        break;
                                    case LockingSpecification.ActiveField.Ticket:
                                        {
                                            // One entry is produced per TicketColor value, in the
                                            // enum's order.
                                            Array ticketColorValues = System.Enum.GetValues(typeof(TicketColor));
                                            for (int k = 0; k < ticketColorValues.Length; k++)
                                            {
                                                newSpec = new LockingSpecification();
                                                newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                newSpec.mTicketColor = (TicketColor)ticketColorValues.GetValue(k);
                                                results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                            }
                                            break;
                                        }
                                    case LockingSpecification.ActiveField.MinAge:
                                        {
                                            Array ageFieldValues = System.Enum.GetValues(typeof(LockingSpecification.AgeFieldEnum));
                                            // Starting at 1 skips Toddler, which would match every
                                            // age from Toddler up.
                                            for (int k = 1; k < ageFieldValues.Length; k++)
                                            {
                                                newSpec = new LockingSpecification();
                                                newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                newSpec.mAge = (LockingSpecification.AgeFieldEnum)ageFieldValues.GetValue(k);
                                                results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                            }
                                            break;
                                        }
                                    case LockingSpecification.ActiveField.MaxAge:
                                        {
                                            Array ageFieldValues = System.Enum.GetValues(typeof(LockingSpecification.AgeFieldEnum));
                                            // Stopping one short skips Elder, which would match
                                            // every age up to Elder.
                                            for (int k = 0; k < ageFieldValues.Length - 1; k++)
                                            {
                                                newSpec = new LockingSpecification();
                                                newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                newSpec.mAge = (LockingSpecification.AgeFieldEnum)ageFieldValues.GetValue(k);
                                                results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                            }
                                            break;
                                        }
                                    case LockingSpecification.ActiveField.ExactAge:
                                        {
                                            Array ageFieldValues = System.Enum.GetValues(typeof(LockingSpecification.AgeFieldEnum));
                                            // Every age, Toddler through Elder, is offered as an
                                            // exact match.
                                            for (int k = 0; k < ageFieldValues.Length; k++)
                                            {
                                                newSpec = new LockingSpecification();
                                                newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                newSpec.mAge = (LockingSpecification.AgeFieldEnum)ageFieldValues.GetValue(k);
                                                results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                            }
                                            break;
                                        }
                                    case LockingSpecification.ActiveField.CelebrityLevel:
                                        // Celebrity choices exist only when ProductVersion.EP3 is
                                        // installed. They cover levels 1 to 5.
                                        if (!GameUtils.IsInstalled(ProductVersion.EP3))
                                            break;

                                        for (int k = 1; k <= 5; k++)
                                        {
                                            newSpec = new LockingSpecification();
                                            newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                            newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                            newSpec.mCelebrityLevel = k;
                                            results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        }
                                        break;
                                    case LockingSpecification.ActiveField.Species:
                                        {
                                            Array speciesFlagValues = System.Enum.GetValues(typeof(LockingSpecification.SpeciesFieldEnum));
                                            for (int k = 0; k < speciesFlagValues.Length; k++)
                                            {
                                                // Cat and Dog need ProductVersion.EP5, Zombie needs
                                                // EP7 and Alien needs EP8. Human is always offered.
                                                if (((LockingSpecification.SpeciesFieldEnum)speciesFlagValues.GetValue(k) != LockingSpecification.SpeciesFieldEnum.Cat
                                                    && (LockingSpecification.SpeciesFieldEnum)speciesFlagValues.GetValue(k) != LockingSpecification.SpeciesFieldEnum.Dog
                                                    || GameUtils.IsInstalled(ProductVersion.EP5))
                                                    && ((LockingSpecification.SpeciesFieldEnum)speciesFlagValues.GetValue(k) != LockingSpecification.SpeciesFieldEnum.Zombie
                                                    || GameUtils.IsInstalled(ProductVersion.EP7))
                                                    && ((LockingSpecification.SpeciesFieldEnum)speciesFlagValues.GetValue(k) != LockingSpecification.SpeciesFieldEnum.Alien
                                                    || GameUtils.IsInstalled(ProductVersion.EP8)))
                                                {
                                                    newSpec = new LockingSpecification();
                                                    newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                    newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                    newSpec.mSpeciesFlag = (LockingSpecification.SpeciesFieldEnum)speciesFlagValues.GetValue(k);
                                                    results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                                }
                                            }
                                            break;
                                        }
                                    case LockingSpecification.ActiveField.Occult:
                                        {
                                            Array occultTypeValues = System.Enum.GetValues(typeof(OccultTypes));
                                            // Starting at 1 skips the first value that
                                            // Enum.GetValues returns for OccultTypes.
                                            for (int k = 1; k < occultTypeValues.Length; k++)
                                            {
                                                bool plantSimsAvailable = false;
                                                
                                                // PlantSim is accepted when ProductVersion.EP9 is
                                                // installed, even if
                                                // IsOccultTypeSupportedWithCurrentInstall reports
                                                // otherwise.
                                                if ((OccultTypes)occultTypeValues.GetValue(k) == OccultTypes.PlantSim)
                                                {
                                                    plantSimsAvailable = GameUtils.IsInstalled(ProductVersion.EP9);
                                                }

                                                if (OccultManager.IsOccultTypeSupportedWithCurrentInstall((OccultTypes)occultTypeValues.GetValue(k)) || plantSimsAvailable)
                                                {
                                                    // Unicorn is never offered, even when it is
                                                    // supported.
                                                    if ((OccultTypes)occultTypeValues.GetValue(k) != OccultTypes.Unicorn)
                                                    {
                                                        newSpec = new LockingSpecification();
                                                        newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                                        newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                                        newSpec.mOccult = (OccultTypes)occultTypeValues.GetValue(k);
                                                        results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    // Two fixed entries are produced, female then male, for
                                    // whichever style this pass is generating.
                                    case LockingSpecification.ActiveField.Gender:
                                        newSpec = new LockingSpecification();
                                        newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                        newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                        newSpec.mFemale = true;
                                        results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        newSpec = new LockingSpecification();
                                        newSpec.mRequireAllowForbid = (LockingSpecification.RequireAllowForbid)allowForbidValues.GetValue(i);
                                        newSpec.mActiveField = (LockingSpecification.ActiveField)activeFieldValues.GetValue(j);
                                        newSpec.mFemale = false;
                                        results.Add(new InteractionObjectPair(new Definition(newSpec, target, lockSet), target));
                                        break;
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Walks the four sets (8 slots / 2). A set with a free slot gets a full tree of
                /// second-condition choices, and a full set gets one greyed entry. A tree for a new
                /// set is added only when CanAddLock allows it, using the first empty set index.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Turnstile target, List<InteractionObjectPair> results)
                {
                    for (int i = 0; i < target.mLocks.Length / 2; i++)
                    {
                        if (target.LockSetExists(i))
                        {
                            if (target.CanAddSubLock(i))
                                GenerateInteractionTree(target, results, i);
                            else
                                results.Add(new InteractionObjectPair(new Definition(null, target, i), target));
                        }
                    }
                    if (target.CanAddLock())
                        GenerateInteractionTree(target, results, target.GetFreeLockSetIndex());
                }
            }

            /// <summary>
            /// Stores the chosen condition in the definition's set. The contradiction check has
            /// already run in Test.
            /// </summary>
            protected override bool Run()
            {
                Definition d = InteractionDefinition as Definition;
                this.Target.SetLock(d.LockType, d.mLockSet);
                return true;
            }
        }

        /// <summary>
        /// Placeholder entries shown under "Lock..." once no new set can be added. Test always
        /// greys them and Run does nothing.
        /// </summary>
        private sealed class BogusLockToFixGermanLanguageProblem : ImmediateInteraction<IActor, Turnstile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Turnstile, BogusLockToFixGermanLanguageProblem>
            {
                bool mIsAllow;

                public Definition()
                { }

                private Definition(bool isAllow)
                {
                    mIsAllow = isAllow;
                }

                /// <summary>
                /// A single level matching the first level that GenerateLockPath produces for real
                /// entries.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    List<string> pathBuilder = new List<string>();
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Lock") + Localization.Ellipsis);
                    return pathBuilder.ToArray();
                }

                /// <summary>
                /// Uses the same Require / Also Require / Forbid / Also Forbid labels that
                /// GenerateLockPath chooses for a new set. "Also" appears when a set of that style
                /// already exists.
                /// </summary>
                protected override string GetInteractionName(IActor a, Turnstile target, InteractionObjectPair interaction)
                {
                    if (mIsAllow)
                        if (target.HasAllowLock())
                            return LocalizeString(isFemale: false, name: "AlsoRequire") + Localization.Ellipsis;
                        else
                            return LocalizeString(isFemale: false, name: "Require") + Localization.Ellipsis;
                    else
                        if (target.HasForbidLock())
                            return LocalizeString(isFemale: false, name: "AlsoForbid") + Localization.Ellipsis;
                        else
                            return LocalizeString(isFemale: false, name: "Forbid") + Localization.Ellipsis;
                }

                /// <summary>
                /// Always greyed, with the CannotAddAdditionalLocks tooltip.
                /// </summary>
                protected override bool Test(IActor a, Turnstile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(isFemale: false, name: "CannotAddAdditionalLocks"));
                    return false;
                }

                /// <summary>
                /// Adds entries only when CanAddLock is false, that is when all four sets exist or
                /// a forbid-everyone lock is present: the Forbid entry first, then the Require
                /// entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, IActor actor, Turnstile target, List<InteractionObjectPair> results)
                {
                    if (!target.CanAddLock())
                    {
                        results.Add(new InteractionObjectPair(new Definition(false), target));
                        results.Add(new InteractionObjectPair(new Definition(true), target));
                    }
                }
            }

            /// <summary>
            /// Nothing to do, because Test never lets this run.
            /// </summary>
            protected override bool Run()
            {
                return true;
            }
        }

        /// <summary>
        /// Clears every condition in one step. It is offered in live mode and, through
        /// AddBuildBuyInteractions, in build/buy mode.
        /// </summary>
        private sealed class RemoveAll : ImmediateInteraction<IActor, Turnstile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<IActor, Turnstile, RemoveAll>
            {
                protected override string GetInteractionName(IActor a, Turnstile target, InteractionObjectPair interaction)
                {
                    return LocalizeString(isFemale: false, name: "RemoveAllLocks");
                }

                /// <summary>
                /// Enabled while at least one set exists. When greyed it shows no tooltip.
                /// </summary>
                protected override bool Test(IActor a, Turnstile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.GetNumLocks() > 0)
                        return true;
                    return false;
                }
            }

            /// <summary>
            /// Empties all eight slots through RemoveAllLocks.
            /// </summary>
            protected override bool Run()
            {
                Target.RemoveAllLocks();
                return true;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Four sets of two conditions give eight slots, and set n uses slots 2n and 2n+1. SetLock
        /// and the name and duplicate checks also index with a literal 2, so kLockSetSize must stay
        /// 2.
        /// </summary>
        private const int kMaxNumLocks = 4;
        private const int kLockSetSize = 2;

        /// <summary>
        /// Stored in saves as an int and compared, as an int, against the value returned by a
        /// ticket's GetColorInt (Blue 0, Red 1, Yellow 2, Green 3). Reordering it would change
        /// which colour saved locks and existing tickets mean.
        /// </summary>
        public enum TicketColor
        {
            Blue,
            Red,
            Yellow,
            Green
        }

        /// <summary>
        /// A set exists exactly when its first slot is non-null. SetLock fills the first slot
        /// before the second, so a non-null second slot implies a non-null first one.
        /// </summary>
        private LockingSpecification[] mLocks = new LockingSpecification[kMaxNumLocks * kLockSetSize];

        #region Persistence

        /// <summary>
        /// Holds one half-key per slot position, matched by index between ImportContent and
        /// ExportContent. Changing an entry makes previously saved conditions for that slot read as
        /// absent.
        /// </summary>
        private uint[] kLockNumberHalfKey = {
            0x3F790000,
            0x286C0000,
            0x36A90000,
            0xAAB10000,
            0x9BAC0000,
            0x22710000,
            0x105C0000,
            0x5A790000,
            0x126C0000,
            0x34A90000,
            0xA6B10000,
            0x2BAC0000,
            0x21710000,
            0x115C0000,
            0xEBA90000,
            0xEAEA0000
        };

        /// <summary>
        /// Base data is read first. Each slot then has an existence flag that defaults to false;
        /// when the flag is present, a fresh condition is created and read under that slot's
        /// half-key. A slot without a flag is left as it was.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool retValue = base.ImportContent(resKeyTable, objIdTable, reader);

            for (uint i = 0; i < mLocks.Length; i++)
            {
                bool doesExist;
                reader.ReadBool(kLockNumberHalfKey[i], out doesExist, false);
                if (doesExist)
                {
                    mLocks[i] = new LockingSpecification();
                    mLocks[i].Import(reader, kLockNumberHalfKey[i]);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Writes an existence flag for every slot, including empty ones, so that ImportContent
        /// reads the same slot layout back.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool retValue = base.ExportContent(resKeyTable, objIdTable, writer);

            for (uint i = 0; i < mLocks.Length; i++)
            {
                writer.WriteBool(kLockNumberHalfKey[i], mLocks[i] != null);
                if (mLocks[i] != null)
                {
                    mLocks[i].Export(writer, kLockNumberHalfKey[i]);
                }
            }

            return retValue;
        }

        #endregion // Persistence

        #endregion

        #region Overrides

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// The three interactions are registered before base startup. After base.OnStartup, the
        /// door's DoorPortalComponent is removed and the turnstile's own component is added, so the
        /// lane callbacks above are the ones in effect.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(LockTurnstileDoor.Singleton);
            AddInteraction(BogusLockToFixGermanLanguageProblem.Singleton);
            AddInteraction(RemoveAll.Singleton);
            base.OnStartup();
            RemoveComponent<DoorPortalComponent>();
            AddComponent<TurnstileDoorPortalComponent>(new object[0]);
        }

        /// <summary>
        /// Returning false keeps the base door's own locking out of play, so the lock sets here are
        /// the only restriction.
        /// </summary>
        protected override bool CanBeLocked
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sims whose service type is in this list pass whatever the lock sets say. Any other
        /// service type is checked like an ordinary sim.
        /// </summary>
        private bool CanServiceIgnoreLock(ServiceType serviceType)
        {
            return serviceType == ServiceType.Gardening        ||
                   serviceType == ServiceType.Housekeeping     ||
                   serviceType == ServiceType.Sitter           ||
                   serviceType == ServiceType.Butler           ||
                   serviceType == ServiceType.ServiceTreatment ||
                   serviceType == ServiceType.PetSitting;
        }

        /// <summary>
        /// Service workers of the listed types pass first. A carried child or pet must then pass
        /// the locks on its own merits. Finally the actor passes if it satisfies the locks or could
        /// buy tickets that would satisfy an Allow set. Affordability is not checked here;
        /// BuyMissingTickets deals with funds when the sim walks through.
        /// </summary>
        public override PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
        {
            if (actor.Service != null && CanServiceIgnoreLock(actor.Service.ServiceType))
                return PortalRestriction.kNone;

            bool couldBuyTickets;

            // The ticket flag from these checks is discarded, so a carried child or pet cannot
            // qualify through a ticket purchase; only the carrier can.
            if ((actor.CarryingChildPosture != null) && !SatisfiesAllLocks(actor.CarryingChildPosture.Child, out couldBuyTickets))
                return PortalRestriction.kRestricted;
            if ((actor.CarryingPetPosture != null) && !SatisfiesAllLocks(actor.CarryingPetPosture.CarriedPet, out couldBuyTickets))
                return PortalRestriction.kRestricted;

            // mightBeAbleToBuyTickets is true only for a non-selectable sim and only when an Allow
            // set needs nothing but tickets.
            bool mightBeAbleToBuyTickets = false;
            bool couldThroughDoor = SatisfiesAllLocks(actor, out mightBeAbleToBuyTickets);

            if (couldThroughDoor)
                return PortalRestriction.kNone;
            else 
                if (mightBeAbleToBuyTickets)
                    return PortalRestriction.kNone;
                else
                    return PortalRestriction.kRestricted;
        }

        /// <summary>
        /// Tickets are bought as the sim passes, before the base walk-through handling. The
        /// purchase result does not affect the walk.
        /// </summary>
        protected override void OnWalkedThrough(Sim actor)
        {
            BuyMissingTickets(actor);
            base.OnWalkedThrough(actor);
        }


        /// <summary>
        /// Closing states show the closed material and open states show the open material. Any
        /// other state leaves the material unchanged. The base state change always runs.
        /// </summary>
        protected override bool SetDoorState(uint doorIndex, Door.tState newState)
        {
            switch (newState)
            {
                case Door.tState.OpenClosing:
                case Door.tState.Closing:
                    SetMaterial("Closed");
                    break;
                case Door.tState.Open:
                case Door.tState.OpenSetting:
                    SetMaterial("Open");
                    break;
            }
            return base.SetDoorState(doorIndex, newState);
        }

        #endregion

        #region Requirement checks

        /// <summary>
        /// Owner id 0, the everyone lock, matches every sim. Any other id matches only the sim with
        /// that description id.
        /// </summary>
        private bool MeetsSimRequirements(Sim actor, LockingSpecification spec)
        {
            if (spec.mOwnerSimId == 0)
                return true;
            return (spec.mOwnerSimId == actor.SimDescription.SimDescriptionId);
        }

        /// <summary>
        /// Passes only when the sim's household id equals the stored household id exactly.
        /// </summary>
        private bool MeetsHouseholdRequirements(Sim actor, LockingSpecification spec)
        {
            if (spec.mOwnerHouseholdId == actor.SimDescription.Household.HouseholdId)
                return true;
            return false;
        }

        /// <summary>
        /// Scans only the top item of each inventory stack. An item counts when its instance name
        /// is "accessoryTicket", its type exposes GetColorInt, and the value that method returns,
        /// invoked through reflection, equals the colour's int. Null entries and items without that
        /// member are skipped.
        /// </summary>
        private bool HasTicketOfSpecificColor(Sim actor, TicketColor color)
        {
            GameObject[] inventoryItems = actor.Inventory.GetTopStackItems();
            foreach (GameObject obj in inventoryItems)
            {
                if (obj != null)
                {
                    if (obj.ObjectInstanceName.Equals("accessoryTicket"))
                    {
                        MemberInfo[] genericMember = obj.GetType().GetMember("GetColorInt");
                        if (genericMember.Length > 0)
                        {
                            if ((int)obj.GetType().InvokeMember("GetColorInt", BindingFlags.InvokeMethod, null, obj, null) == (int)color)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only possession is checked here. Buying is handled separately by BuyMissingTickets.
        /// </summary>
        private bool MeetsTicketRequirements(Sim actor, LockingSpecification spec)
        {
            return HasTicketOfSpecificColor(actor, spec.mTicketColor);
        }

        /// <summary>
        /// Each value means that age or older. Elder has nothing above it, so it tests for elders
        /// only. A value outside the enum fails.
        /// </summary>
        private bool MeetsMinAgeRequirements(Sim actor, LockingSpecification spec)
        {
            switch (spec.mAge)
            {
                case LockingSpecification.AgeFieldEnum.Toddler:
                    return actor.SimDescription.ToddlerOrAbove;
                case LockingSpecification.AgeFieldEnum.Child:
                    return actor.SimDescription.ChildOrAbove;
                case LockingSpecification.AgeFieldEnum.Teen:
                    return actor.SimDescription.TeenOrAbove;
                case LockingSpecification.AgeFieldEnum.YoungAdult:
                    return actor.SimDescription.YoungAdultOrAbove;
                case LockingSpecification.AgeFieldEnum.Adult:
                    return actor.SimDescription.AdultOrAbove;
                case LockingSpecification.AgeFieldEnum.Elder:
                    return actor.SimDescription.Elder;
            }
            return false;
        }

        /// <summary>
        /// Each value means that age or younger. Elder includes every age, so it always passes.
        /// </summary>
        private bool MeetsMaxAgeRequirements(Sim actor, LockingSpecification spec)
        {
            switch (spec.mAge)
            {
                case LockingSpecification.AgeFieldEnum.Toddler:
                    return actor.SimDescription.ToddlerOrBelow;
                case LockingSpecification.AgeFieldEnum.Child:
                    return actor.SimDescription.ChildOrBelow;
                case LockingSpecification.AgeFieldEnum.Teen:
                    return actor.SimDescription.TeenOrBelow;
                case LockingSpecification.AgeFieldEnum.YoungAdult:
                    return actor.SimDescription.YoungAdultOrBelow;
                case LockingSpecification.AgeFieldEnum.Adult:
                    return actor.SimDescription.AdultOrBelow;
                case LockingSpecification.AgeFieldEnum.Elder:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Requires exactly the stored age. An out-of-range value fails.
        /// </summary>
        private bool MeetsExactAgeRequirements(Sim actor, LockingSpecification spec)
        {
            switch (spec.mAge)
            {
                case LockingSpecification.AgeFieldEnum.Toddler:
                    return actor.SimDescription.Toddler;
                case LockingSpecification.AgeFieldEnum.Child:
                    return actor.SimDescription.Child;
                case LockingSpecification.AgeFieldEnum.Teen:
                    return actor.SimDescription.Teen;
                case LockingSpecification.AgeFieldEnum.YoungAdult:
                    return actor.SimDescription.YoungAdult;
                case LockingSpecification.AgeFieldEnum.Adult:
                    return actor.SimDescription.Adult;
                case LockingSpecification.AgeFieldEnum.Elder:
                    return actor.SimDescription.Elder;
            }
            return false;
        }

        /// <summary>
        /// The sim's celebrity level is compared as an integer minimum. For example, a stored 3
        /// passes sims at levels 3, 4 and 5.
        /// </summary>
        private bool MeetsCelebrityLevelRequirements(Sim actor, LockingSpecification spec)
        {
            return (int)actor.SimDescription.CelebrityLevel >= spec.mCelebrityLevel;
        }

        /// <summary>
        /// Cat, Dog and Alien come from the sim description. Zombie is detected by the sim holding
        /// either of two buffs given by raw BuffNames values.
        /// </summary>
        private bool MeetsSpeciesRequirements(Sim actor, LockingSpecification spec)
        {
            switch (spec.mSpeciesFlag)
            {
                case LockingSpecification.SpeciesFieldEnum.Cat:
                    return actor.SimDescription.IsCat;
                case LockingSpecification.SpeciesFieldEnum.Dog:
                    return actor.SimDescription.IsADogSpecies;
                case LockingSpecification.SpeciesFieldEnum.Alien:
                    return actor.SimDescription.IsAlien;
                case LockingSpecification.SpeciesFieldEnum.Zombie:
                    return actor.BuffManager.HasAnyElement(
                        new BuffNames[] {
                            unchecked((BuffNames)(-9201416680672123536L)),
                            unchecked((BuffNames)(-9201415571113700480L))
                        });
                // Human requires a human sim with no occult type, not an alien, and holding
                // neither of the zombie buffs above.
                case LockingSpecification.SpeciesFieldEnum.Human:
                    return actor.SimDescription.IsHuman 
                        && !actor.SimDescription.OccultManager.HasAnyOccultType() 
                        && !actor.SimDescription.IsAlien 
                        && !actor.BuffManager.HasAnyElement(new BuffNames[] { unchecked((BuffNames)(-9201416680672123536L)), unchecked((BuffNames)(-9201415571113700480L)) });
            }
            return false;
        }

        /// <summary>
        /// Passes when the sim's occult manager reports the stored occult type.
        /// </summary>
        private bool MeetsOccultRequirements(Sim actor, LockingSpecification spec)
        {
            return actor.OccultManager.HasOccultType(spec.mOccult);
        }

        /// <summary>
        /// Compares the sim's IsFemale flag with the stored flag, so true selects female sims and
        /// false selects male sims.
        /// </summary>
        private bool MeetsGenderRequirements(Sim actor, LockingSpecification spec)
        {
            return (actor.IsFemale == spec.mFemale);
        }

        /// <summary>
        /// Dispatches on mActiveField to the matching check. A field value outside the enum fails
        /// the condition.
        /// </summary>
        private bool SatisfiesLock(Sim actor, LockingSpecification spec)
        {
            bool retval = false;
            
            switch (spec.mActiveField)
            {
                case LockingSpecification.ActiveField.Sim:
                    retval = MeetsSimRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.Household:
                    retval = MeetsHouseholdRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.Ticket:
                    retval = MeetsTicketRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.MinAge:
                    retval = MeetsMinAgeRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.MaxAge:
                    retval = MeetsMaxAgeRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.ExactAge:
                    retval = MeetsExactAgeRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.CelebrityLevel:
                    retval = MeetsCelebrityLevelRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.Species:
                    retval = MeetsSpeciesRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.Occult:
                    retval = MeetsOccultRequirements(actor, spec);
                    break;
                case LockingSpecification.ActiveField.Gender:
                    retval = MeetsGenderRequirements(actor, spec);
                    break;
            }

            return retval;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A set passes only if all of its non-null conditions pass, and evaluation stops after the
        /// first failure. For example, with MinAge Teen and Gender female, a teen male passes the
        /// first check, fails the second, and the set fails.
        /// </summary>
        private bool SatisfiesLockSet(Sim actor, int lockSet)
        {
            bool satisfiesSet = true;
            int lockIndex = lockSet * kLockSetSize;
            for (int i = 0; i < kLockSetSize; ++i)
            {
                if (satisfiesSet && mLocks[lockIndex + i] != null)
                    satisfiesSet = SatisfiesLock(actor, mLocks[lockIndex + i]);
            }
            return satisfiesSet;
        }

        /// <summary>
        /// A set is defined by its first slot. An empty first slot means no set, whatever the
        /// second slot holds.
        /// </summary>
        private bool LockSetExists(int lockSet)
        {
            return (mLocks[lockSet * kLockSetSize] != null);
        }

        /// <summary>
        /// Requires an existing set, since it dereferences the first slot. Every caller checks
        /// LockSetExists first or works on a set known to exist.
        /// </summary>
        private LockingSpecification.RequireAllowForbid LockSetStyle(int lockSet)
        {
            return mLocks[lockSet * kLockSetSize].mRequireAllowForbid;
        }

        /// <summary>
        /// Only non-selectable sims may buy their way through, so sims the player controls must
        /// already hold the tickets.
        /// </summary>
        private bool CouldBuyTicket(Sim actor)
        {
            if (actor.IsSelectable)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True only if the set is an Allow set that holds at least one Ticket condition and every
        /// non-Ticket condition in it already passes, so buying the missing colours would satisfy
        /// the set. A nonexistent or Forbid set gives false.
        /// </summary>
        private bool TicketWouldSatisfyLockSet(Sim actor, int lockSet)
        {
            // Selectable sims, missing sets and Forbid sets are rejected before the slots are
            // examined.
            if (!CouldBuyTicket(actor) || !LockSetExists(lockSet) || LockSetStyle(lockSet) != LockingSpecification.RequireAllowForbid.Allow)
                return false;
            bool requireTheseTicketColors = false;
            int lockIndex = lockSet * kLockSetSize;
            for (int i = 0; i < kLockSetSize; ++i)
            {
                if (mLocks[lockIndex + i] != null)
                {
                    if (mLocks[lockIndex + i].mActiveField == LockingSpecification.ActiveField.Ticket)
                        requireTheseTicketColors = true;
                    else if (SatisfiesLock(actor, mLocks[lockIndex + i]) == false)
                        return false;
                }
            }
            return requireTheseTicketColors;
        }

        /// <summary>
        /// Combines the sets. Any Forbid set the sim satisfies refuses passage; otherwise any
        /// satisfied Allow set grants it, and with no Allow sets the sim passes. For example, with
        /// Forbid Gender female and Allow MinAge Teen, a female adult is refused, a male adult
        /// passes, and a male child fails.
        /// </summary>
        private bool SatisfiesAllLocks(Sim actor, out bool couldBuyTickets)
        {
            couldBuyTickets = false;
            bool[] lockSetSatisfied = new bool[kMaxNumLocks];
            int i;
            for (i = 0; i < kMaxNumLocks; ++i)
            {
                lockSetSatisfied[i] = true;
                if (LockSetExists(i))
                    lockSetSatisfied[i] = SatisfiesLockSet(actor, i);
            }
            // Forbid sets are checked first, so a matching Forbid set wins over any Allow set.
            for (i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i) && lockSetSatisfied[i] && LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Forbid)
                    return false;
            }
            // Returns true at the first satisfied Allow set. Until then, it flags couldBuyTickets
            // when an unsatisfied set could be met by buying tickets.
            bool atLeastOneAllow = false;
            for (i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i))
                {
                    if (LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Allow)
                    {
                        atLeastOneAllow = true;
                        if (lockSetSatisfied[i])
                            return true;
                    }
                    // Reached for Forbid sets too; TicketWouldSatisfyLockSet refuses them.
                    if (TicketWouldSatisfyLockSet(actor, i) && CouldBuyTicket(actor))
                        couldBuyTickets = true;
                }
            }
            // Reached only when no Allow set passed. The sim passes only if there were no Allow
            // sets at all.
            return !atLeastOneAllow;
        }

        /// <summary>
        /// For every set that tickets alone would satisfy, buys each required colour the sim lacks.
        /// It returns false as soon as a ticket cannot be created or afforded, keeping purchases
        /// already made, and true otherwise, including when the sim may not buy at all is false
        /// instead.
        /// </summary>
        private bool BuyMissingTickets(Sim actor)
        {
            if (!CouldBuyTicket(actor))
                return false;
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (TicketWouldSatisfyLockSet(actor, i))
                {
                    int lockIndex = i * kLockSetSize;
                    for (int j = 0; j < kLockSetSize; ++j)
                    {
                        if (mLocks[lockIndex + j] != null && mLocks[lockIndex + j].mActiveField == LockingSpecification.ActiveField.Ticket)
                        {
                            if (!HasTicketOfSpecificColor(actor, mLocks[lockIndex + j].mTicketColor))
                            {
                                // The ticket is created out of the world and only later placed in
                                // the sim's inventory. A missing object ends the purchase, and a
                                // FailureObject or an object with another name is destroyed first.
                                GameObject t = GlobalFunctions.CreateObjectOutOfWorld("accessoryTicket", ProductVersion.Undefined) as GameObject;
                                if (t == null)
                                    return false;
                                if ((t is FailureObject) || !t.ObjectInstanceName.Equals("accessoryTicket"))
                                {
                                    t.Destroy();
                                    return false;
                                }
                            
                                // The colour is set through SetColorInt, invoked by reflection
                                // only when the created object's type exposes a member named
                                // GetColorInt. The colour's int value is passed.
                                object[] parameters = new object[1];
                                parameters[0] = (int)mLocks[lockIndex + j].mTicketColor;

                                MemberInfo[] genericMember = t.GetType().GetMember("GetColorInt");
                                if (genericMember.Length > 0)
                                {
                                    t.GetType().InvokeMember("SetColorInt", BindingFlags.InvokeMethod, null, t, parameters);
                                }

                                // The blue price is the starting value; each colour then selects
                                // its own tunable price.
                                int ticketPrice = kTicketPriceBlue;
                                switch(mLocks[lockIndex + j].mTicketColor)
                                {
                                    case TicketColor.Blue:
                                        ticketPrice = kTicketPriceBlue;
                                        break;
                                    case TicketColor.Green:
                                        ticketPrice = kTicketPriceGreen;
                                        break;
                                    case TicketColor.Red:
                                        ticketPrice = kTicketPriceRed;
                                        break;
                                    case TicketColor.Yellow:
                                        ticketPrice = kTicketPriceYellow;
                                        break;
                                }

                                // The whole price must be covered by the sim's family funds. The
                                // money is deducted before the ticket goes into the inventory.
                                if (actor.FamilyFunds >= ticketPrice)
                                {
                                    actor.ModifyFunds(-ticketPrice);

                                    actor.Inventory.TryToAdd(t);

                                    // The lot's resident household receives the money. When there
                                    // is none, the real-estate property records are searched for
                                    // one on this lot and its owning household is used.
                                    Household house = LotCurrent.Household;
                                    if (house == null)
                                    {
                                        List<PropertyData> propertyDataList = RealEstateManager.AllPropertiesFromAllHouseholds();

                                        for (int a = 0; a < propertyDataList.Count; a++)
                                        {
                                            if ((propertyDataList[a] != null) && (LotCurrent.LotId == propertyDataList[a].LotId))
                                            {
                                                if ((propertyDataList[a].Owner != null) && (propertyDataList[a].Owner.OwningHousehold != null))
                                                {
                                                    house = propertyDataList[a].Owner.OwningHousehold;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // The price is credited only when the buyer is standing on
                                    // this turnstile's lot. Otherwise the amount is deducted with
                                    // no matching credit.
                                    if ((house != null) && (actor.LotCurrent == LotCurrent))
                                    {
                                        house.ModifyFamilyFunds(ticketPrice);
                                    }

                                    // Moves on to the set's next condition, since a set can
                                    // require two ticket colours.
                                    continue;
                                }
                                else
                                {
                                    // When the sim cannot afford the ticket, the created ticket is
                                    // destroyed and buying stops for this walk.
                                    t.Destroy();
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decides whether the menu offers "Also Forbid" or "Forbid", here and in the placeholder
        /// entries.
        /// </summary>
        private bool HasForbidLock()
        {
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i) && LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Forbid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether the menu offers "Also Require" or "Require".
        /// </summary>
        private bool HasAllowLock()
        {
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i) && LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Allow)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Names a set with a free slot by its first condition, shown as the second menu level when
        /// a second condition is being added.
        /// </summary>
        private string GenerateFirstLevelLockSetName(int lockSet)
        {
            if (LockSetStyle(lockSet) == LockingSpecification.RequireAllowForbid.Allow)
                return LocalizeString(isFemale: false, name: "FirstLevelAllow", parameters: GenerateLockName(mLocks[2 * lockSet])) + Localization.Ellipsis;
            else
                return LocalizeString(isFemale: false, name: "FirstLevelForbid", parameters: GenerateLockName(mLocks[2 * lockSet])) + Localization.Ellipsis;
        }

        /// <summary>
        /// Requires both slots of the set to be filled, since it names both conditions. It is used
        /// for full-set entries only.
        /// </summary>
        private string GenerateSecondLevelLockSetName(int lockSet)
        {
            if (LockSetStyle(lockSet) == LockingSpecification.RequireAllowForbid.Allow)
                return LocalizeString(isFemale: false, name: "AllowWithTwo", parameters:
                    new object[] { GenerateLockName(mLocks[2 * lockSet]), GenerateLockName(mLocks[2 * lockSet + 1]) });
            else
                return LocalizeString(isFemale: false, name: "ForbidWithTwo", parameters:
                    new object[] { GenerateLockName(mLocks[2 * lockSet]), GenerateLockName(mLocks[2 * lockSet + 1]) });
        }

        /// <summary>
        /// The menu path is "Lock..." followed by either the existing set's name or a
        /// Require/Forbid choice for a new set, then a category level. For example, a new Allow
        /// MinAge condition with no Allow set yet gives "Lock...", "Require...", "Age...",
        /// "MinAge...". A full set stops after "Lock...".
        /// </summary>
        private void GenerateLockPath(LockingSpecification spec, List<string> pathBuilder, bool isForPieMenu, int lockSet)
        {
            pathBuilder.Add(LocalizeString(isFemale: false, name: "Lock") + Localization.Ellipsis);
            if (LockSetExists(lockSet))
            {
                if (CanAddSubLock(lockSet))
                    pathBuilder.Add(GenerateFirstLevelLockSetName(lockSet));
                else
                    return;
            }
            else
                switch (spec.mRequireAllowForbid)
                {
                    case LockingSpecification.RequireAllowForbid.Allow:
                        if (isForPieMenu && HasAllowLock())
                            pathBuilder.Add(LocalizeString(isFemale: false, name: "AlsoRequire") + Localization.Ellipsis);
                        else
                            pathBuilder.Add(LocalizeString(isFemale: false, name: "Require") + Localization.Ellipsis);
                        break;
                    case LockingSpecification.RequireAllowForbid.Forbid:
                        if (isForPieMenu && HasForbidLock())
                            pathBuilder.Add(LocalizeString(isFemale: false, name: "AlsoForbid") + Localization.Ellipsis);
                        else
                            pathBuilder.Add(LocalizeString(isFemale: false, name: "Forbid") + Localization.Ellipsis);
                        break;
                }
            // Sim and Household conditions add no category level. Species and Occult share the
            // "Special" level.
            switch (spec.mActiveField)
            {
                case LockingSpecification.ActiveField.Ticket:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Ticket") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.MinAge:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Age") + Localization.Ellipsis);
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "MinAge") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.MaxAge:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Age") + Localization.Ellipsis);
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "MaxAge") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.ExactAge:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Age") + Localization.Ellipsis);
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "ExactAge") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.CelebrityLevel:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "CelebrityLevel") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.Species:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Special") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.Occult:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Special") + Localization.Ellipsis);
                    break;
                case LockingSpecification.ActiveField.Gender:
                    pathBuilder.Add(LocalizeString(isFemale: false, name: "Gender") + Localization.Ellipsis);
                    break;
            }
        }

        /// <summary>
        /// Produces the display text for one condition. It is used in menu labels, set names and
        /// the tooltip.
        /// </summary>
        private static string GenerateLockName(LockingSpecification spec)
        {
            switch (spec.mActiveField)
            {
                case LockingSpecification.ActiveField.Sim:
                    // Owner id 0 reads as "Everyone". A sim that is currently instantiated shows
                    // its own name, and otherwise the generic ActiveSim text is used.
                    if (spec.mOwnerSimId == 0)
                        return LocalizeString(isFemale: false, name: "Everyone");

                    Sim sim = SimDescription.GetCreatedSim(spec.mOwnerSimId);
                    if (sim != null)
                        return sim.GetLocalizedName();

                    return LocalizeString(isFemale: false, name: "ActiveSim");
                case LockingSpecification.ActiveField.Household:
                    // Uses the household's name when the id still resolves, and otherwise the
                    // generic ActiveHousehold text.
                    Household household = Household.Find(spec.mOwnerHouseholdId);

                    if (household != null)
                        return LocalizeString(isFemale: false, name: "HouseholdName", parameters: household.Name);

                    return LocalizeString(isFemale: false, name: "ActiveHousehold");
                case LockingSpecification.ActiveField.Ticket:
                    switch (spec.mTicketColor)
                    {
                        case TicketColor.Blue:
                            return LocalizeString(isFemale: false, name: "BlueTicket");
                        case TicketColor.Green:
                            return LocalizeString(isFemale: false, name: "GreenTicket");
                        case TicketColor.Red:
                            return LocalizeString(isFemale: false, name: "RedTicket");
                        case TicketColor.Yellow:
                            return LocalizeString(isFemale: false, name: "YellowTicket");
                    }
                    break;
                case LockingSpecification.ActiveField.MinAge:
                    switch (spec.mAge)
                    {
                        case LockingSpecification.AgeFieldEnum.Adult:
                            return LocalizeString(isFemale: false, name: "AdultAndUp");
                        case LockingSpecification.AgeFieldEnum.Child:
                            return LocalizeString(isFemale: false, name: "ChildAndUp");
                        case LockingSpecification.AgeFieldEnum.Elder:
                            return LocalizeString(isFemale: false, name: "Elder");
                        case LockingSpecification.AgeFieldEnum.Teen:
                            return LocalizeString(isFemale: false, name: "TeenAndUp");
                        case LockingSpecification.AgeFieldEnum.Toddler:
                            return LocalizeString(isFemale: false, name: "ToddlerAndUp");
                        case LockingSpecification.AgeFieldEnum.YoungAdult:
                            return LocalizeString(isFemale: false, name: "YoungAdultsAndUp");
                    }
                    break;
                case LockingSpecification.ActiveField.MaxAge:
                    switch (spec.mAge)
                    {
                        case LockingSpecification.AgeFieldEnum.Adult:
                            return LocalizeString(isFemale: false, name: "AdultAndUnder");
                        case LockingSpecification.AgeFieldEnum.Child:
                            return LocalizeString(isFemale: false, name: "ChildAndUnder");
                        case LockingSpecification.AgeFieldEnum.Elder:
                            return LocalizeString(isFemale: false, name: "ElderAndUnder");
                        case LockingSpecification.AgeFieldEnum.Teen:
                            return LocalizeString(isFemale: false, name: "TeenAndUnder");
                        case LockingSpecification.AgeFieldEnum.Toddler:
                            return LocalizeString(isFemale: false, name: "Toddler");
                        case LockingSpecification.AgeFieldEnum.YoungAdult:
                            return LocalizeString(isFemale: false, name: "YoungAdultAndUnder");
                    }
                    break;
                case LockingSpecification.ActiveField.ExactAge:
                    switch (spec.mAge)
                    {
                        case LockingSpecification.AgeFieldEnum.Adult:
                            return LocalizeString(isFemale: false, name: "Adult");
                        case LockingSpecification.AgeFieldEnum.Child:
                            return LocalizeString(isFemale: false, name: "Child");
                        case LockingSpecification.AgeFieldEnum.Elder:
                            return LocalizeString(isFemale: false, name: "Elder");
                        case LockingSpecification.AgeFieldEnum.Teen:
                            return LocalizeString(isFemale: false, name: "Teen");
                        case LockingSpecification.AgeFieldEnum.Toddler:
                            return LocalizeString(isFemale: false, name: "Toddler");
                        case LockingSpecification.AgeFieldEnum.YoungAdult:
                            return LocalizeString(isFemale: false, name: "YoungAdult");
                    }
                    break;
                case LockingSpecification.ActiveField.CelebrityLevel:
                    // The level is appended to the key, so level 3 reads the CelebLevel3 entry.
                    return LocalizeString(isFemale: false, name: "CelebLevel" + spec.mCelebrityLevel);
                case LockingSpecification.ActiveField.Species:
                    switch (spec.mSpeciesFlag)
                    {
                        case LockingSpecification.SpeciesFieldEnum.Cat:
                            return LocalizeString(isFemale: false, name: "Cat");
                        case LockingSpecification.SpeciesFieldEnum.Dog:
                            return LocalizeString(isFemale: false, name: "Dog");
                        case LockingSpecification.SpeciesFieldEnum.Alien:
                            return LocalizeString(isFemale: false, name: "Alien");
                        case LockingSpecification.SpeciesFieldEnum.Zombie:
                            return LocalizeString(isFemale: false, name: "Zombie");
                        case LockingSpecification.SpeciesFieldEnum.Human:
                            return LocalizeString(isFemale: false, name: "Human");
                    }
                    break;
                case LockingSpecification.ActiveField.Occult:
                    // PlantSim has its own text; other occult types use the occult manager's
                    // singular name.
                    if (spec.mOccult == OccultTypes.PlantSim)
                    {
                        return LocalizeString(isFemale: false, name: "PlantSim");
                    }
                    return OccultManager.GetSingularOccultName(OccultManager.ConvertOccultTypeToOccultTypesAll(spec.mOccult));
                case LockingSpecification.ActiveField.Gender:
                    if (spec.mFemale)
                        return LocalizeString(isFemale: false, name: "Female");
                    else
                        return LocalizeString(isFemale: false, name: "Male");
            }
            // Values outside the handled cases name as an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Puts the condition into the first empty slot of the set. Filling the first slot creates
        /// the set with this condition's style. A full set receives nothing.
        /// </summary>
        private void SetLock(LockingSpecification newlock, int lockSet)
        {
            ContradictsAnotherLock(newlock, lockSet);
            int fieldIndex = lockSet * 2;

            for (int i = 0; i < kLockSetSize; ++i)
            {
                if (mLocks[fieldIndex + i] == null)
                {
                    mLocks[fieldIndex + i] = newlock;
                    break;
                }
            }
        }

        /// <summary>
        /// No new set may be added while a forbid-everyone lock exists. Otherwise a new set is
        /// possible while any set's first slot is empty.
        /// </summary>
        private bool CanAddLock()
        {
            if (HasForbidEveryoneLock())
                return false;
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (mLocks[i * kLockSetSize] == null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True while either slot of the set is empty. For an existing set, this means it has one
        /// condition and can take a second.
        /// </summary>
        private bool CanAddSubLock(int lockSet)
        {
            for (int i = 0; i < kLockSetSize; ++i)
            {
                if (mLocks[lockSet * kLockSetSize + i] == null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first empty set. It falls back to 0 when all four exist, so it is called
        /// only after CanAddLock has returned true.
        /// </summary>
        private int GetFreeLockSetIndex()
        {
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i) == false)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Clearing every slot removes all four sets, since set existence depends only on the
        /// slots.
        /// </summary>
        private void RemoveAllLocks()
        {
            for (int i = 0; i < mLocks.Length; ++i)
            {
                mLocks[i] = null;
            }
        }

        /// <summary>
        /// Counts sets, not conditions, so a set of two conditions counts once.
        /// </summary>
        private int GetNumLocks()
        {
            int numLocks = 0;
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (LockSetExists(i))
                    ++numLocks;
            }
            return numLocks;
        }

        /// <summary>
        /// Two conditions match when they have the same category and the same parameter, whatever
        /// their Allow/Forbid style. Any two Gender conditions match, even of opposite genders.
        /// </summary>
        private bool MatchesAllExceptAFR(LockingSpecification a, LockingSpecification b)
        {
            if (a.mActiveField == b.mActiveField)
            {
                switch (a.mActiveField)
                {
                        case LockingSpecification.ActiveField.Sim :
                            if(a.mOwnerSimId == b.mOwnerSimId)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.Household :
                            if(a.mOwnerHouseholdId == b.mOwnerHouseholdId)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.CelebrityLevel :
                            if (a.mCelebrityLevel == b.mCelebrityLevel)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.Gender :
                            return true;
                        case LockingSpecification.ActiveField.MaxAge :
                            if(a.mAge == b.mAge)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.MinAge :
                            if(a.mAge == b.mAge)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.ExactAge :
                            if(a.mAge == b.mAge)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.Occult :
                            if(a.mOccult == b.mOccult)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.Species :
                            if(a.mSpeciesFlag == b.mSpeciesFlag)
                                return true;
                            break;
                        case LockingSpecification.ActiveField.Ticket :
                            if(a.mTicketColor == b.mTicketColor)
                                return true;
                            break;

                }
            }
            return false;
        }

        /// <summary>
        /// For a new set, the condition duplicates any other single-condition set with a matching
        /// condition; for example, an existing Allow Teen-only set blocks a new Forbid Teen-only
        /// set. For an existing set, it duplicates another full set with the same first condition
        /// and the new one as its second.
        /// </summary>
        private bool NewLockDuplicatesOldLock(LockingSpecification newlock, int lockSet)
        {
            if (LockSetExists(lockSet) == false)
            {
                for (int i = 0; i < kMaxNumLocks; ++i)
                {
                    if (i != lockSet && LockSetExists(i) && CanAddSubLock(i) && MatchesAllExceptAFR(mLocks[i * 2], newlock))
                        return true;
                }
            }
            else
            {
                for (int i = 0; i < kMaxNumLocks; ++i)
                {
                    if (i != lockSet && LockSetExists(i) && !CanAddSubLock(i) && 
                        MatchesAllExceptAFR(mLocks[i * kLockSetSize], mLocks[lockSet * kLockSetSize])
                        && MatchesAllExceptAFR(mLocks[i * kLockSetSize + 1], newlock))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Forbid style, Sim category and owner id 0 make the rule that blocks everyone.
        /// </summary>
        private bool IsForbidEveryoneLock(LockingSpecification newlock)
        {
            if (newlock.mRequireAllowForbid == LockingSpecification.RequireAllowForbid.Forbid &&
                newlock.mActiveField == LockingSpecification.ActiveField.Sim &&
                newlock.mOwnerSimId == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Checks every slot, not only the first slot of each set.
        /// </summary>
        private bool HasForbidEveryoneLock()
        {
            for (int i = 0; i < mLocks.Length; ++i)
            {
                if (mLocks[i] != null && IsForbidEveryoneLock(mLocks[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects a condition when it duplicates a set, when it conflicts with a forbid-everyone
        /// lock, when it forms an impossible or redundant pair inside its set, or when a same-style
        /// set already covers it. Test greys the menu entry whenever this returns true.
        /// </summary>
        private bool ContradictsAnotherLock(LockingSpecification newlock, int lockSet)
        {
            if (NewLockDuplicatesOldLock(newlock, lockSet))
                return true;
            // Forbid-everyone may only be the first and sole set. Once it exists, no other
            // condition is accepted.
            if (IsForbidEveryoneLock(newlock))
            {
                if (GetNumLocks() != 0)
                    return true;
            }
            else
            {
                if (HasForbidEveryoneLock())
                    return true;
            }
            // Within one set, the existing first condition can be paired only with a compatible
            // category. Two Species/Occult conditions, two Gender conditions, two celebrity
            // levels, any exact age with another age condition, and two bounds of the same kind
            // all contradict. Only a MinAge with a MaxAge, among the age kinds, can share a set.
            if (LockSetExists(lockSet)
                && ((mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Species && newlock.mActiveField == LockingSpecification.ActiveField.Species)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Species && newlock.mActiveField == LockingSpecification.ActiveField.Occult)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Occult && newlock.mActiveField == LockingSpecification.ActiveField.Species)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Occult && newlock.mActiveField == LockingSpecification.ActiveField.Occult)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Gender && newlock.mActiveField == LockingSpecification.ActiveField.Gender)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.CelebrityLevel && newlock.mActiveField == LockingSpecification.ActiveField.CelebrityLevel)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.ExactAge && newlock.mActiveField == LockingSpecification.ActiveField.ExactAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.ExactAge && newlock.mActiveField == LockingSpecification.ActiveField.MinAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.ExactAge && newlock.mActiveField == LockingSpecification.ActiveField.MaxAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MaxAge && newlock.mActiveField == LockingSpecification.ActiveField.ExactAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MaxAge && newlock.mActiveField == LockingSpecification.ActiveField.MaxAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MinAge && newlock.mActiveField == LockingSpecification.ActiveField.ExactAge)
                || (mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MinAge && newlock.mActiveField == LockingSpecification.ActiveField.MinAge)))
                return true;
            // An upper bound below the new lower bound leaves no age. For example, MaxAge Child
            // (1) with a new MinAge Teen (2) contradicts because 1 < 2.
            if (LockSetExists(lockSet) && mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MaxAge && newlock.mActiveField == LockingSpecification.ActiveField.MinAge
                    && (int)mLocks[lockSet * kLockSetSize].mAge < (int)newlock.mAge)
                return true;
            // The mirror case: an existing MinAge Adult (4) with a new MaxAge Child (1)
            // contradicts because 4 > 1. MinAge Child with MaxAge Teen is accepted.
            if (LockSetExists(lockSet) && mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.MinAge && newlock.mActiveField == LockingSpecification.ActiveField.MaxAge
                    && (int)mLocks[lockSet * kLockSetSize].mAge > (int)newlock.mAge)
                return true;
            // When adding to an existing set, the set's style is what counts, not the style stored
            // on the new condition.
            LockingSpecification.RequireAllowForbid requireAllowForbid;
            if (LockSetExists(lockSet))
                requireAllowForbid = LockSetStyle(lockSet);
            else
                requireAllowForbid = newlock.mRequireAllowForbid;

            // A Sim condition never shares a set, whether it is already in the set or is the one
            // being added.
            if (LockSetExists(lockSet) && mLocks[lockSet * kLockSetSize].mActiveField == LockingSpecification.ActiveField.Sim)
                return true;
            if (LockSetExists(lockSet) && newlock.mActiveField == LockingSpecification.ActiveField.Sim)
                return true;

            // Compares against the first condition of every set with the same category and style,
            // including the target set itself. A single-condition set that already covers the new
            // one causes a rejection.
            for (int i = 0; i < mLocks.Length; i += 2)
            {
                if (mLocks[i] != null && mLocks[i].mActiveField == newlock.mActiveField && mLocks[i].mRequireAllowForbid == requireAllowForbid)
                {
                    switch (mLocks[i].mActiveField)
                    {
                        // Any number of ticket colours may be required or forbidden in separate
                        // sets.
                        case LockingSpecification.ActiveField.Ticket:
                            break;
                        case LockingSpecification.ActiveField.Sim:
                            // The same sim in a single-condition set of the same style is already
                            // covered.
                            if (mLocks[i].mOwnerSimId == newlock.mOwnerSimId && mLocks[i + 1] == null)
                            {
                                return true;
                            }
                            break;
                        case LockingSpecification.ActiveField.Household:
                            // Only one Household condition per style is allowed as the first
                            // condition of a set, whatever household it names.
                            return true;
                        case LockingSpecification.ActiveField.Gender:
                            // A single-condition Gender set of the same style blocks another
                            // Gender condition, regardless of which gender either names.
                            if (mLocks[i + 1] == null)
                            {
                                return true;
                            }
                            break;
                        case LockingSpecification.ActiveField.MaxAge:
                            // A wider single upper bound already exists. For example, Allow
                            // AdultAndUnder (4) blocks a new Allow TeenAndUnder (2), while a new
                            // ElderAndUnder (5) is allowed.
                            if ((int)mLocks[i].mAge > (int)newlock.mAge && mLocks[i + 1] == null)
                            {
                                return true;
                            }
                            break;
                        case LockingSpecification.ActiveField.MinAge:
                            // A lower single lower bound already exists. For example, Allow
                            // ChildAndUp (1) blocks a new Allow TeenAndUp (2).
                            if ((int)mLocks[i].mAge < (int)newlock.mAge && mLocks[i + 1] == null)
                            {
                                return true;
                            }
                            break;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Build/buy mode gets the lock and remove-all interactions, but not the placeholder
        /// entries.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(LockTurnstileDoor.Singleton);
            buildBuyInteractions.Add(RemoveAll.Singleton);
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        #endregion

        #region ToTooltipString

        /// <summary>
        /// Lists Forbid sets first and then Allow sets, one line per set. A full set uses the
        /// two-condition text and a single-condition set uses the one-condition text. With no sets,
        /// the result is empty.
        /// </summary>
        public override string ToTooltipString()
        {
            StringBuilder tooltip = new StringBuilder();
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (this.LockSetExists(i) && LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Forbid)
                {
                    if (this.CanAddSubLock(i) == false)
                    {
                        tooltip.AppendLine(LocalizeString(isFemale: false, name: "ForbidWithTwo", parameters:
                            new object[] { GenerateLockName(mLocks[i * 2]), GenerateLockName(mLocks[i * 2 + 1]) }));
                    }
                    else
                    {
                        tooltip.AppendLine(LocalizeString(isFemale: false, name: "ForbidWithOne", parameters: GenerateLockName(mLocks[i * 2])));
                    }
                }
            }
            for (int i = 0; i < kMaxNumLocks; ++i)
            {
                if (this.LockSetExists(i) && LockSetStyle(i) == LockingSpecification.RequireAllowForbid.Allow)
                {
                    if (this.CanAddSubLock(i) == false)
                    {
                        tooltip.AppendLine(LocalizeString(isFemale: false, name: "AllowWithTwo", parameters:
                            new object[] { GenerateLockName(mLocks[i * 2]), GenerateLockName(mLocks[i * 2 + 1]) }));
                    }
                    else
                    {
                        tooltip.AppendLine(LocalizeString(isFemale: false, name: "AllowWithOne", parameters: GenerateLockName(mLocks[i * 2])));
                    }
                }
            }
            return tooltip.ToString();
        }

        /// <summary>
        /// An empty description yields no tooltip at all, so a turnstile without locks shows
        /// nothing on hover.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            string theTooltip = ToTooltipString();
            if (string.IsNullOrEmpty(theTooltip))
                return null;
            return new SimpleTextTooltip(theTooltip);
        }

        #endregion
    }
}
