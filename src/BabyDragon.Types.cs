/*
 * Declares the nested types of the partial BabyDragon object: targeting filter flags, the dragon
 * colour list, a private sleep-state list, and the buff classes for the purple and black dragon
 * marks. Each buff store builds its own instance type, and the instance constructor loads that
 * store's static, tunable motive lists into the shared MarkOfTheDragon base. Clone rebuilds an
 * instance through the same constructor, so a copy gets the same buff, id, effect and timeout and
 * reloads its motive lists from the store.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Decorators;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Enums;
using Sims3.Gameplay.Ecosystem;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.PlayerTools;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Hobbies;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Miscellaneous;
using static Sims3.Gameplay.Queries;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Traits;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Roles;
using CommonMethods;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, INotHauntable, GameObject.IDoNotDuplicateOnClone, IHasObjectInventoryInteractions, INonPurgeableFromNPCInventory
    {
        #region Enumerations
        /// <summary>
        /// Values are powers of two, so they can be combined; IgnorePregnant |
        /// IgnoreImaginaryFriends gives 3, and IgnoreNone (0) sets no bit.
        /// </summary>
        [Flags]
        public enum TargetingIgnoreFlags
        {
            IgnoreNone = 0,
            IgnorePregnant = 1,
            IgnoreImaginaryFriends = 2,
        };
        public enum DragonType
        {
            Red,
            Green,
            Purple,
            Black,
            /// <summary>
            /// Total follows Black, so it equals the number of colours (Red 0 through Black 3 gives
            /// Total 4) and can size arrays or bound loops over DragonType.
            /// </summary>
            Total
        };
        #endregion

        #region Subclasses
        public partial class PurpleDragonBuffStore : MarkOfTheDragon
        {
            public partial class BuffInstancePurpleDragon : BuffInstanceMarkOfTheDragon
            {
                /// <summary>
                /// Loads the purple store's motive lists, declared in another part of the class, so
                /// the base instance works on purple-specific motives.
                /// </summary>
                public BuffInstancePurpleDragon(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
                {
                    MotivesToMod = PurpleDragonBuffStore.kMotivesToModify;
                    MotivesToModValue = PurpleDragonBuffStore.kMotivesValues;
                }

                /// <summary>
                /// Builds a fresh instance through the constructor, so the copy also gets the
                /// motive lists.
                /// </summary>
                public override BuffInstance Clone()
                {
                    return new BuffInstancePurpleDragon(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
                }
            }
        }
        /// <summary>
        /// Buff store for the black mark; both tunable arrays are read by index, so entry i of the
        /// values applies to motive i (here each of the two motives gets 5).
        /// </summary>
        public class BlackDragonBuffStore : MarkOfTheDragon
        {
            public const ulong mGuid = 11132721365296021575UL;

            /// <summary>
            /// List of motives to modify.
            /// </summary>
            [Tunable, TunableComment("List of motives to modify.")]
            private static CommodityKind[] kMotivesToModify = new CommodityKind[] {CommodityKind.BUFFBLACKDRAGONNAME, CommodityKind.BUFFBLACKDRAGONTOPAZRANGE};

            /// <summary>
            /// List of values to modify.  Must match up with the entries in kMotivesToModify.
            /// </summary>
            [Tunable, TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
            private static float[] kMotivesValues = new float[] { 5f, 5f };

            public BlackDragonBuffStore(Buff.BuffData info) : base(info) { }

            /// <summary>
            /// Passes this store with its id, effect value and timeout, so the instance links back
            /// to this buff's data.
            /// </summary>
            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceBlackDragon(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                BuffInstanceMarkOfTheDragon my_bi = bi as BuffInstanceMarkOfTheDragon;
                // Stamps the current sim time before the base addition runs, so the base starts
                // from the moment the buff was added.
                my_bi.LastTimeUpdated = SimClock.CurrentTime();
                // Removes three other buff elements by id before this mark is added, so they
                // cannot stay active alongside it.
                bm.RemoveElement(11132721365296021572UL);
                bm.RemoveElement(11132721365296021573UL);
                bm.RemoveElement(11132721365296021574UL);
                base.OnAddition(bm, bi, travelReaddition);
            }

            public class BuffInstanceBlackDragon : BuffInstanceMarkOfTheDragon
            {
                /// <summary>
                /// Parameterless constructor leaves the motive lists unset, unlike the constructor
                /// below.
                /// </summary>
                public BuffInstanceBlackDragon() { }
                public BuffInstanceBlackDragon(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
                {
                    MotivesToMod = BlackDragonBuffStore.kMotivesToModify;
                    MotivesToModValue = BlackDragonBuffStore.kMotivesValues;
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceBlackDragon(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
                }
            }
        }
        #endregion
        #region Attributes
        /// <summary>
        /// Private, so only BabyDragon code can hold or compare these states.
        /// </summary>
        private enum DragonState
        {
            Awake,
            GoingToSleep,
            Asleep,
            WakingUp
        };
        #endregion
    }
}
