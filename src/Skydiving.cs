/*
 * Runs a paid skydiving venue where a sim jumps alone or with a companion. On startup the venue
 * registers both jump interactions. Each interaction's Definition decides from species, funds and
 * available companions whether it is offered, and names the menu entry with its price. Inside the
 * venue, InRabbitHole charges Cost, runs one timed stage and, if the stage completes, applies
 * weighted-random mood buffs. The tandem jump inherits the solo flow and overrides Cost, AddBuff
 * and follower handling, and both read their prices, duration and mood tables from the shared
 * static tunables.
 */
using Sims3.SimIFace;

namespace Sims3.Store.Objects
{
    [Sims3.SimIFace.RuntimeExportAttribute]
    public class Skydiving : Sims3.Gameplay.Abstracts.RabbitHole
    {
        #region Interactions

        protected class SkyDive : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Skydiving>
        {
            #region Init

            /// <summary>
            /// Shared definition instance that OnStartupRabbitHole registers on the venue; `new`
            /// hides the base class's Singleton.
            /// </summary>
            public static readonly new Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Skydiving.SkyDive.Definition();

            private sealed new class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Skydiving, Skydiving.SkyDive>
            {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Skydiving target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    // The cost is passed as a format argument so the menu entry shows the current
                    // tunable price.
                    return Skydiving.LocalizeString("SkyDiveInteractionName", new object[] { actor, Skydiving.kSoloSkyDiveCost  });
                }

                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Skydiving target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Non-humans get false with no tooltip, so the option is hidden rather than
                    // greyed out.
                    if (!a.IsHuman)
                    {
                        return false;
                    }

                    // Short of funds, the option stays visible but greyed out with a localized
                    // reason.
                    if (a.FamilyFunds < Skydiving.kSoloSkyDiveCost)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Skydiving.LocalizeString("InsufficientFunds"));
                        return false;
                    }

                    return true;
                }
            }
            #endregion

            /// <summary>
            /// Virtual so the tandem jump can charge its own price through the same InRabbitHole
            /// code.
            /// </summary>
            protected virtual int Cost
            {
                get
                {
                    return Skydiving.kSoloSkyDiveCost;
                }
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                // One timed stage lasting kSkyDiveLength (60 by default), labelled with the
                // interaction's name, becomes the only stage and the active one.
                Sims3.Gameplay.Interactions.TimedStage timedStage = new Sims3.Gameplay.Interactions.TimedStage(this.GetInteractionName(), (float)Skydiving.kSkyDiveLength, false, true, true);
                base.Stages = new System.Collections.Generic.List<Sims3.Gameplay.Interactions.Stage>(new Sims3.Gameplay.Interactions.Stage[]
                {
                    timedStage
                });
                base.ActiveStage = timedStage;
            }

            protected override bool InRabbitHole()
            {
                // Funds are checked again here because they may have changed between the menu Test
                // and entering the venue; on failure nothing is charged and no stage runs.
                if (this.Actor.FamilyFunds < this.Cost)
                {
                    return false;
                }

                this.Actor.ModifyFunds(-this.Cost);
                base.BeginCommodityUpdates();
                base.StartStages();
                // DoLoop's result decides both the buff and the flag passed to
                // EndCommodityUpdates, so an interrupted jump is still paid for but earns no buff.
                bool flag = base.DoLoop(Sims3.Gameplay.Actors.ExitReason.Default);
                if (flag)
                {
                    this.AddBuff();
                }
                base.EndCommodityUpdates(flag);
                return flag;
            }

            protected virtual void AddBuff()
            {
                // Picks one mood value using kSoloMoodChances as weights: with 14, 3, 2 and 1
                // (total 20), 10 comes up 14 times in 20, 20 three, 30 two and 40 once. Both
                // arrays must be the same length.
                int num = Sims3.Gameplay.Core.RandomUtil.GetWeightedRandomObjectFromList<int>(Skydiving.kSoloMoodChances, Skydiving.kSoloMoodValues);
                this.Actor.BuffManager.AddElement((Sims3.Gameplay.ActorSystems.BuffNames)344525468661243760UL, num, Sims3.Gameplay.ActorSystems.Origin.None);
            }
    }

        #endregion

        [Tunable]
        static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        #region Tunable

        /// <summary>
        /// Prefix for every string key; LocalizeString joins it with a colon, so
        /// "InsufficientFunds" becomes "Store/Objects/Skydiving:InsufficientFunds".
        /// </summary>
        static readonly string sLocalizationKey = "Store/Objects/Skydiving";

        static string LocalizeString(string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Read both by the solo Test and by Cost, so the price shown, the price checked and the
        /// price charged always match.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  +ints  Description:  Cost to skydive")]
        static int kSoloSkyDiveCost = 100;

        [Tunable]
        [TunableComment("Range:  + ints  Description:  Having a Blast Mood Value")]
        static int[] kSoloMoodValues = new int[]
        {
            10, 20, 30, 40
        };

        /// <summary>
        /// Weights paired by index with kSoloMoodValues.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Having a Blast weighted chance.  The chance should match the value array in number.")]
        static float[] kSoloMoodChances = new float[]
    	{
    		14f, 3f, 2f, 1f
    	};
        #endregion

        #region Interactions Tunable
        [Tunable]
        [TunableComment("Range:  +ints  Description:  Cost to skydive tandem")]
        static int kTandemSkyDiveCost = 175;

        [Tunable]
        [TunableComment("Range:  + ints  Description:  Great Time Out Mood Value")]
        static int[] kTandemMoodValues = new int[]
        {
            5, 10, 15
        };

        /// <summary>
        /// Weights paired by index with kTandemMoodValues: with 16, 3 and 1 (total 20), a value of
        /// 5 comes up 16 times in 20.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  Great Time Out weighted chance.  The chance should match the value array in number.")]
        static float[] kTandemMoodChances = new float[]
    	{
    		16f, 3f, 1f
    	};

        /// <summary>
        /// Used as the TimedStage length for both the solo and the tandem jump.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  +ints  Description:  Length of skydiving")]
        static int kSkyDiveLength = 60;

        /// <summary>
        /// Added to the actor's liking toward the first follower only when the tandem jump
        /// completes.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  +ints  Description:  LTR gain for liking when tandem jump completes.")]
        static float kTandemLikingGain = 30f;

        /// <summary>
        /// Tandem jump: the actor picks one companion, pays the tandem price, gains liking toward
        /// that companion and gets both mood buffs.
        /// </summary>
        private sealed class SkyDiveWith : SkyDive
        {
            #region Init

            public static readonly new Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new SkyDiveWith.Definition();

            private sealed new class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Skydiving, SkyDiveWith>
            {
                protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Skydiving target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
                {
                    return Skydiving.LocalizeString("TandemSkyDiveInteractionName", new object[] { actor, Skydiving.kTandemSkyDiveCost });
                }

                protected override bool Test(Sims3.Gameplay.Actors.Sim a, Skydiving target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden entirely when the actor has no valid followers to offer in the
                    // picker.
                    if (Sims3.Gameplay.Core.Terrain.GoHereWith.GetValidFollowers(a, Sims3.SimIFace.CAS.CASAGSAvailabilityFlags.NoRelNoGrowth, false).Count == 0)
                    {
                        return false;
                    }

                    if (a.FamilyFunds < Skydiving.kTandemSkyDiveCost)
                    {
                        greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Skydiving.LocalizeString("InsufficientFunds"));
                        return false;
                    }

                    return true;
                }

                public override void PopulatePieMenuPicker(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters, out System.Collections.Generic.List<Sims3.UI.ObjectPicker.TabInfo> listObjs, out System.Collections.Generic.List<Sims3.UI.ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // The picker allows only one row, so at most one companion is ever selected.
                    NumSelectableRows = 1;
                    // Lists the same follower set that Test counted, so a passing Test never leads
                    // to an empty picker.
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, Sims3.Gameplay.Core.Terrain.GoHereWith.GetValidFollowers(parameters.Actor, Sims3.SimIFace.CAS.CASAGSAvailabilityFlags.NoRelNoGrowth, false), false);
                }
            }
            #endregion
        
            #region Overrides of Skydive

            public override void ConfigureInteraction()
            {
                // The picked sim becomes a follower before base setup builds the stage; without a
                // pick there is no follower.
                if (SelectedObjects != null && SelectedObjects.Count > 0)
                {
                    AddFollower(SelectedObjects[0] as Sims3.Gameplay.Actors.Sim);
                }
                base.ConfigureInteraction();
            }

            protected override bool BeforeEnteringRabbitHole()
            {
                if (SimFollowers != null && SimFollowers.Count > 0)
                {
                    // Queues a separate SkyDiveWith for the companion on the same venue, with the
                    // leader's priority, autonomy and cancel settings, before the leader goes in.
                    SimFollowers[0].InteractionQueue.Add(SkyDiveWith.Singleton.CreateInstance(Target, SimFollowers[0], GetPriority(), Autonomous, CancellableByPlayer));
                }
                return base.BeforeEnteringRabbitHole();
            }

            protected override bool InRabbitHole()
            {
                // The base does the funds check, charge, stage loop and buffs; liking is added
                // only if that whole run succeeded.
                var result = base.InRabbitHole();

                if (result)
                {
                    if (SimFollowers != null && SimFollowers.Count > 0)
                    {
                        // The second argument to GetRelationship is true, and the liking change is
                        // applied to the relationship object that call returns.
                        var relation = Actor.GetRelationship(SimFollowers[0],true);
                        relation.LTR.UpdateLiking(kTandemLikingGain);
                    }
                }

                return result;
            }

            protected override int Cost
            {
                get
                {
                    // Tandem price whenever a follower list exists, else 0. An instance with no
                    // list is charged nothing, and its funds check in the base always passes.
                    if (SimFollowers != null)
                    {
                        return Skydiving.kTandemSkyDiveCost;
                    }

                    return 0;
                }
            }

            protected override void AddBuff()
            {
                // Tandem mood value chosen by kTandemMoodChances weights; then base.AddBuff also
                // adds the solo buff, so a tandem jumper ends with two buffs.
                var num = Sims3.Gameplay.Core.RandomUtil.GetWeightedRandomObjectFromList<int>(Skydiving.kTandemMoodChances, Skydiving.kTandemMoodValues);
                Actor.BuffManager.AddElement((Sims3.Gameplay.ActorSystems.BuffNames)329889991182467952UL, num, Sims3.Gameplay.ActorSystems.Origin.None);

                base.AddBuff();
            }

            #endregion
        }
        #endregion

            protected override string GetModelNameForAnimation()
            {
                return "bistro";
            }

            /// <summary>
            /// Sets the looping ambient sound and makes both jump interactions available on the
            /// venue.
            /// </summary>
            public override void OnStartupRabbitHole()
            {
                base.AddAmbientSound("rhole_skydive_loop");
                base.AddInteraction(Skydiving.SkyDive.Singleton);

                base.AddInteraction(Skydiving.SkyDiveWith.Singleton);
            }

            /// <summary>
            /// Adds two visual-state interactions after the base debug entries.
            /// </summary>
            protected override void AddDebugInteractions(System.Collections.Generic.List<Sims3.Gameplay.Interactions.InteractionDefinition> debugInteractions)
            {
                base.AddDebugInteractions(debugInteractions);
                debugInteractions.Add(Sims3.Gameplay.Abstracts.RabbitHole.ShowVisualStateDefault.Singleton);
                debugInteractions.Add(Sims3.Gameplay.Abstracts.RabbitHole.ShowVisualStateManyLights.Singleton);
            }

            public override Sims3.SimIFace.ResourceKey RabbitHoleMapTagIconKey
            {
                get
                {
                    return Sims3.SimIFace.ResourceKey.CreatePNGKey("hud_icon_gym_r2", 0u);
                }
            }
        
            public override Sims3.SimIFace.ThumbnailKey GetThumbnailKey()
            {
                return this.BaseGetThumbnailKey();
            }
    
            /// <summary>
            /// Exposes the static tunable kRabbitHoleTuning, so every instance shares the same
            /// tuning object.
            /// </summary>
            public override RabbitHoleTuningClass RabbitHoleTuning
            {
                get
                {
                    return Skydiving.kRabbitHoleTuning;
                }
            }

            /// <summary>
            /// Reports this venue as a sports venue for meta autonomy.
            /// </summary>
            public override Sims3.Gameplay.Autonomy.MetaAutonomyVenueType GetMetaAutonomyVenueType()
            {
                return Sims3.Gameplay.Autonomy.MetaAutonomyVenueType.Sports;
            }

            public Skydiving() : base((Sims3.Gameplay.Abstracts.RabbitHoleType)0L)
            {
                // The venue acts as its own rabbit-hole proxy.
                RabbitHoleProxy = this;
            }
        }
}
