/*
 * Defines the black dragon's phantasmal curse, a summon aimed at another Sim picked from a list.
 * The definition offers it only for an unheld dragon or to the Sim holding it, and fills the
 * picker with the same target set its test checks. When the summon animates, handlers for two
 * script events drive the visual effects. Meanwhile the chosen Sim runs away and gains the scared
 * buff, plus cursed when EP9 is installed and the Sim is human and not already scared. The target
 * also takes the relationship change for a mean summon.
 */
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.CloningGlobal;
using Sims3.Gameplay.Tombstones;
using Sims3.Gameplay.Objects.Plumbing;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Sims3Store;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;

using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon
    {
        //!phantasmal curse

        private sealed class PhantasmalCurse : SummonInteractionWithTargetSim
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The picked object cast to Sim; null if the selection is not a Sim.
            /// </summary>
            protected override Sim TargetSim
            {
                get
                {
                    return GetSelectedObject() as Sim;
                }
            }

            public override void ConfigureInteraction()
            {
                // Set before the base configuration runs, so the base class sees it.
                mSimBRoutes = true;
                base.ConfigureInteraction();
            }

            protected override void DoAnimation()
            {
                // Handlers are registered before the states are requested, so the events raised by
                // the Curse animation reach them; each fires once.
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, OnAnimationEvent);
                Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, OnAnimationEvent);

                Target.mDragonStateMachine.RequestState(false, "x", "Curse");
                Target.mDragonStateMachine.RequestState(false, BabyDragon.kDragonName, "Curse");
                Target.mDragonStateMachine.RequestState(true, "y", "Curse");

                TargetSim.SimRoutingComponent.RequestWalkStyle(Sim.WalkStyle.Run);
                TargetSim.RouteAway(3, 5, false, TargetSim.InheritedPriority(), true, true, false, RouteDistancePreference.BestDistance);

                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    // The scared check comes before Scared is added below, so a Sim who is already
                    // scared when the curse lands is not also cursed.
                    if (TargetSim.SimDescription.IsHuman && !TargetSim.BuffManager.HasElement(BuffNames.Scared))
                    {
                        // ep9 buffs only applied to humans
                        TargetSim.BuffManager.AddElement(BuffNames.Cursed, Origin.FromPhantasmalCurse);
                    }
                }

                // Scared is added to every target, human or not, with or without EP9.
                TargetSim.BuffManager.AddElement(BuffNames.Scared, Origin.FromPhantasmalCurse);

                Target.LTRChangeWithVFX(Actor, TargetSim, kLTRChangeForMeanSummon);
            }

            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                // Events without a state machine client are ignored.
                if (smc == null) return;

                switch (evt.EventId)
                {
                    case BabyDragon.kInitialVFXEventId:
                        Target.StartDragonVFX(ref Target.mInitialFXHandle, "store_babyDragon_summonB");
                        break;

                    case BabyDragon.kCastSpellVFXEventId:
                        // The summoning effect on the dragon is replaced by the haunting effect on
                        // the target Sim's pelvis.
                        Target.StopVFX(ref Target.mInitialFXHandle);
                        Target.StartSimVFX(TargetSim, ref Target.mCastSpellFXHandle, "store_babyDragon_haunt", Sim.FXJoints.Pelvis);
                        break;
                }
            }

            #region SummonPhantasmalCurse
            public class Definition : InteractionDefinition<Sim, BabyDragon, PhantasmalCurse>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != DragonType.Black) return false;
                    // An unheld dragon passes; a held one passes only for the Sim holding it.
                    if ((target.Parent != null) && !(target.Parent is Sim)) return false;
                    if ((target.Parent != null) && (a != target.Parent)) return false;
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback)) return false;
                    // Fails when no valid target Sims exist, ignoring imaginary friends, which is
                    // the same flag the picker uses.
                    if (!target.InteractionHasTargets(a, ref greyedOutTooltipCallback, TargetingIgnoreFlags.IgnoreImaginaryFriends)) return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("PhantsmalCurse", target.mName);
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;

                    BabyDragon target = (BabyDragon)parameters.Target;

                    // Only one Sim may be chosen, drawn from the dragon's valid targets for this
                    // actor; TargetSim later reads that choice.
                    PopulateSimPicker(ref parameters, out listObjs, out headers, target.GetValidTargetSims((Sim)parameters.Actor, TargetingIgnoreFlags.IgnoreImaginaryFriends), false);
                }
            }
            #endregion
        }
    }
}
