/*
 * Runs the care interactions a Sim performs on a baby dragon: taking it out of an inventory,
 * flying, feeding, playing, talking, putting it away, and the idle that plays between them. Each
 * action's world entry, Run, calls PickupInInteraction, checks that the shared mDragonStateMachine
 * exists, and then hands off to RunFromInventory, so world and inventory starts share one body.
 * That body removes the dragon from an inventory if needed, calls PutDragonOnArmIfNeeded, brackets
 * paired state requests for the Sim actor "x" and the dragon actor with commodity updates, and
 * ends with ReturnToIdle. PutAway does the reverse and disposes the state machine, while
 * DragonIdle keeps the dragon animating and can move it to the shoulder when unrelated work is
 * queued next.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Destinations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills.Collecting;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Store.Objects;
using Sims3.UI;
using System;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, INotHauntable, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory, IHasObjectInventoryInteractions
    {
        /// <summary>
        /// Offered only while the dragon sits in an inventory; it has no world body, and its
        /// inventory body is just the removal.
        /// </summary>
        private sealed class GetOut : Interaction<Sim, BabyDragon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, BabyDragon, GetOut>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The check is on the dragon, not the Sim, so the entry disappears as soon as
                    // the dragon is out in the world.
                    return target.InInventory;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("GetOut", new object[] { target.mName });
                }
            }

            protected override bool RunFromInventory()
            {
                // The result of RemoveFromInventory is the interaction's result, so a failed
                // removal fails the interaction.
                return Target.RemoveFromInventory(Actor, Target);
            }
        }

        /// <summary>
        /// Plays the fly animation on a timed loop, then returns the dragon to idle.
        /// </summary>
        private sealed class Fly : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// Read by FlyLoopDelegate against the loop's lifetime; with 15, the first loop tick
            /// after the lifetime passes 15 sets MaximumTime.
            /// </summary>
            private float kFlyDuration = 15f;

            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, BabyDragon, Fly>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A dragon with no parent is free to use, and one held by a Sim may be usable;
                    // one parented to any other object refuses every action.
                    if (target.Parent != null && (!(target.Parent is Sim)))
                    {
                        return false;
                    }
                    // When a Sim is holding the dragon, only that Sim gets the action.
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    // CanInteractWithDragon can set greyedOutTooltipCallback, so a refusal here
                    // shows greyed out with a reason rather than being hidden.
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("Fly", new object[] { actor }); ;
                }
            }

            protected override bool Run()
            {
                // The world entry first has the actor pick the dragon up; if that fails, nothing
                // else runs.
                if (!Target.PickupInInteraction(Actor))
                {
                    return false;
                }
                // RunFromInventory uses mDragonStateMachine without a null check, so the world
                // path stops here when no machine is attached.
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }

                return RunFromInventory();
            }

            /// <summary>
            /// Entered from the inventory, or through Run once the dragon is held: the dragon
            /// flies for kFlyDuration minutes, then goes back to its idle.
            /// </summary>
            protected override bool RunFromInventory()
            {
                // When reached from Run the dragon is already out of the inventory and this is
                // skipped; a failed removal aborts before commodity updates or animation start.
                if (Target.InInventory && !Target.RemoveFromInventory(Actor, Target))
                {
                    return false;
                }

                Target.PutDragonOnArmIfNeeded();

                // Motive changes from this interaction apply only between here and
                // EndCommodityUpdates, i.e. during the animation.
                BeginCommodityUpdates();

                // Both actors are sent to the same state so the Sim and dragon animations stay in
                // step; only the dragon's request passes true.
                Target.mDragonStateMachine.RequestState(false, "x", "Fly");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "Fly");
                // The loop continues until an exit reason is set: FlyLoopDelegate adds MaximumTime
                // after kFlyDuration, and other reasons in the Default set end it sooner.
                DoLoop(ExitReason.Default, FlyLoopDelegate, Target.mDragonStateMachine);

                EndCommodityUpdates(true);

                // ReturnToIdle runs whether the loop timed out or was cut short.
                Target.ReturnToIdle();

                return true;
            }

            private void FlyLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // The comparison is strict, so the loop ends on the first tick whose lifetime
                // exceeds the duration, not the one equal to it.
                if (loopData.mLifeTime > kFlyDuration)
                {
                    Actor.AddExitReason(ExitReason.MaximumTime);
                }
            }
        }

        /// <summary>
        /// Feeds the dragon using a temporary fish prop that the feed states animate.
        /// </summary>
        private sealed class Feed : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// InvalidObjectGuid means no prop exists; Cleanup relies on this to decide whether
            /// anything needs destroying.
            /// </summary>
            private ObjectGuid mFishProp = ObjectGuid.InvalidObjectGuid;

            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, BabyDragon, Feed>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent != null && (!(target.Parent is Sim)))
                    {
                        return false;
                    }
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("Feed", new object[] { actor, target.mName }); ;
                }
            }

            protected override bool Run()
            {
                if (!Target.PickupInInteraction(Actor))
                {
                    return false;
                }
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }

                return RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                if (Target.InInventory && !Target.RemoveFromInventory(Actor, Target))
                {
                    return false;
                }

                Target.PutDragonOnArmIfNeeded();

                BeginCommodityUpdates();

                // The prop is made out of the world and then bound to the state machine as actor
                // "fish", which places it for the animation.
                mFishProp = GlobalFunctions.CreateProp("BabyDragon_Fish", ProductVersion.Undefined, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                Target.mDragonStateMachine.SetPropActor("fish", mFishProp);

                Target.mDragonStateMachine.RequestState(false, "x", "Feed");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "Feed");

                // Unbinding the actor after the feed states ends its role in the machine, but the
                // object itself stays until Cleanup destroys it.
                Target.mDragonStateMachine.RemoveActor("fish");

                EndCommodityUpdates(true);

                Target.ReturnToIdle();

                return true;
            }

            public override void Cleanup()
            {
                // Destroying the prop here instead of inside RunFromInventory also removes it when
                // the run stops after the prop was made; resetting the guid prevents a second
                // destroy.
                if (mFishProp != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mFishProp);
                    mFishProp = ObjectGuid.InvalidObjectGuid;
                }

                base.Cleanup();
            }
        }

        /// <summary>
        /// Plays with the dragon on a short timed loop, with a small chance that the dragon bites
        /// instead.
        /// </summary>
        private sealed class Play : Interaction<Sim, BabyDragon>
        {
            private float kPlayDuration = 5f;

            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, BabyDragon, Play>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent != null && (!(target.Parent is Sim)))
                    {
                        return false;
                    }
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("Play", new object[] { actor, target.mName }); ;
                }
            }

            protected override bool Run()
            {
                if (!Target.PickupInInteraction(Actor))
                {
                    return false;
                }
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }

                return RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                if (Target.InInventory && !Target.RemoveFromInventory(Actor, Target))
                {
                    return false;
                }

                Target.PutDragonOnArmIfNeeded();

                BeginCommodityUpdates();

                String state = "Play";
                bool biteTrauma = false;
                // The roll picks Bite when it falls below 7, so a roll of 6 bites and a roll of 7
                // plays.
                if (RandomUtil.GetInt(0, 100) < 7)
                {
                    biteTrauma = true;
                    state = "Bite";
                }

                Target.mDragonStateMachine.RequestState(false, "x", state);
                Target.mDragonStateMachine.RequestState(true, kDragonName, state);

                // A bite adds the buff right after its animation and skips the loop; only a normal
                // play loops for kPlayDuration.
                if (biteTrauma)
                {
                    Actor.BuffManager.AddElement(kBabyDragon_DragonBiteStore, Origin.None);
                }
                else
                {
                    DoLoop(ExitReason.Default, PlayLoopDelegate, Target.mDragonStateMachine);
                }

                EndCommodityUpdates(true);

                Target.ReturnToIdle();

                return true;
            }

            private void PlayLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kPlayDuration)
                {
                    Actor.AddExitReason(ExitReason.MaximumTime);
                }
            }
        }

        /// <summary>
        /// Talks to the dragon while the Sim gains a skill chosen by the dragon's type, at a rate
        /// set by the Sim's level in that skill.
        /// </summary>
        private sealed class TalkTo : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// Used by this class's own PlayLoopDelegate, so a talk lasts the same 5 as a play.
            /// </summary>
            private float kPlayDuration = 5f;

            /// <summary>
            /// Indexed by the Sim's current level in the chosen skill; eleven entries cover levels
            /// 0 through 10, e.g. level 4 gains at 60.
            /// </summary>
            [Tunable, TunableComment("Skill Gain Per Level Of Skill Lvl 0-10")]
            private static float[] kSkillGainPerLevel = new float[] { 20f, 30f, 40f, 50f, 60f, 70f, 80f, 90f, 100f, 110f, 120f };

            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, BabyDragon, TalkTo>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent != null && (!(target.Parent is Sim)))
                    {
                        return false;
                    }
                    if (target.Parent != null && a != target.Parent)
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    // Red maps to Focus, Green to Handy, Purple to Fitness and Black to Toddler;
                    // any other type keeps Focus so the label still has a skill name.
                    SkillNames skill = SkillNames.Focus;
                    DragonType cdt = target.mCurrentDragonType;
                    switch (cdt)
                    {
                        case DragonType.Red:
                            {
                                skill = SkillNames.Focus;
                                break;
                            }
                        case DragonType.Green:
                            {
                                skill = SkillNames.Handy;
                                break;
                            }
                        case DragonType.Purple:
                            {
                                skill = SkillNames.Fitness;
                                break;
                            }
                        case DragonType.Black:
                            {
                                skill = SkillNames.Toddler;
                                break;
                            }
                        default:
                            break;
                    }
                    return LocalizeString("TalkTo", new object[] { actor, target.mName, Skill.GetLocalizedSkillName(skill, actor.SimDescription) }); ;
                }
            }

            protected override bool Run()
            {
                if (!Target.PickupInInteraction(Actor))
                {
                    return false;
                }
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }

                return RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                if (Target.InInventory && !Target.RemoveFromInventory(Actor, Target))
                {
                    return false;
                }

                Target.PutDragonOnArmIfNeeded();

                BeginCommodityUpdates();

                // Unlike the label, the default here is None, so a dragon of another type names no
                // skill for the gain calls.
                SkillNames skill = SkillNames.None;
                DragonType cdt = Target.mCurrentDragonType;
                switch (cdt)
                {
                    case DragonType.Red:
                        {
                            skill = SkillNames.Focus;
                            break;
                        }
                    case DragonType.Green:
                        {
                            skill = SkillNames.Handy;
                            break;
                        }
                    case DragonType.Purple:
                        {
                            skill = SkillNames.Fitness;
                            break;
                        }
                    case DragonType.Black:
                        {
                            skill = SkillNames.Toddler;
                            break;
                        }
                    default:
                        break;
                }
                // Negative levels are clamped to 0 before indexing, so the lowest rate is 20; a
                // level of 2.0 gives index 2 and a rate of 40.
                int oldSkillLevel = (int)Math.Max(0f, Actor.SkillManager.GetSkillLevel(skill));
                // The rate is fixed from the level at the start, so a level-up during the talk
                // does not change it for this run.
                Actor.SkillManager.StartGainAndAddSkillIfNeeded(skill, kSkillGainPerLevel[oldSkillLevel]);

                Target.mDragonStateMachine.RequestState(false, "x", "TalkTo");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "TalkTo");

                DoLoop(ExitReason.Default, PlayLoopDelegate, Target.mDragonStateMachine);

                Target.ReturnToIdle();

                // Gain stops only after the loop and ReturnToIdle, so it lasts the whole talk;
                // here EndCommodityUpdates comes last, unlike the other actions.
                Actor.SkillManager.StopSkillGain(skill);

                EndCommodityUpdates(true);

                return true;
            }

            private void PlayLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kPlayDuration)
                {
                    Actor.AddExitReason(ExitReason.MaximumTime);
                }
            }
        }

        private sealed partial class DragonIdle : Interaction<Sim, BabyDragon>
        {
            /// <summary>
            /// Plays the dragon's idle; Reset clears earlier machine state and quickIdle set to no
            /// gives the full idle for this run.
            /// </summary>
            protected override bool Run()
            {
                if (Target.mDragonStateMachine == null)
                {
                    return false;
                }
                Target.mDragonStateMachine.Reset();
                Target.mDragonStateMachine.SetParameter("quickIdle", YesOrNo.no);

                String enterState = "ENTER";
                String state = "Idle";
                // mDragonOnShoulder decides whether the dragon enters and idles on the shoulder or
                // in the arms.
                if (Target.mDragonOnShoulder)
                {
                    enterState = "ENTER_OnShoulder";
                    state = "IdleOnShoulder";
                }
                // Both actors are entered into the machine before any idle request, since the
                // later requests move on from these entry states.
                Target.mDragonStateMachine.EnterState("x", enterState);
                Target.mDragonStateMachine.EnterState(kDragonName, enterState);

                Target.mDragonStateMachine.RequestState(false, "x", state);
                Target.mDragonStateMachine.RequestState(false, kDragonName, state);

                BeginCommodityUpdates();

                // Both branches clear loop, so the body runs once per Run and ends after the first
                // DoLoop returns.
                bool loop = true;
                while (loop)
                {
                    DoLoop(ExitReason.Default, DragonIdleLoopDelegate, Target.mDragonStateMachine);

                    // A script cancel leaves the dragon in whatever pose it had, with no check of
                    // the queue.
                    if (Actor.HasExitReason(ExitReason.CanceledByScript))
                    {
                        loop = false;
                    }
                    else
                    {
                        // When the Sim's next queued interaction does not target a baby dragon and
                        // the dragon is in the arms, it is moved to the shoulder with a quick
                        // idle, so that next interaction starts with the dragon already on the
                        // shoulder.
                        InteractionInstance ii = Actor.InteractionQueue.GetNextInteraction();
                        if (ii != null && !Target.mDragonOnShoulder && !(ii.Target is BabyDragon))
                        {
                            if (!Target.mDragonOnShoulder)
                            {
                                Target.mDragonStateMachine.SetParameter("quickIdle", YesOrNo.yes);

                                Target.mDragonStateMachine.RequestState(false, "x", "IdleOnShoulder");
                                Target.mDragonStateMachine.RequestState(true, kDragonName, "IdleOnShoulder");
                            }

                            // Recording the shoulder pose makes later idles use ENTER_OnShoulder
                            // and IdleOnShoulder.
                            Target.mDragonOnShoulder = true;
                        }
                        loop = false;
                    }
                }

                // Exit reasons used to stop this loop are cleared so they do not end the Sim's
                // next interaction.
                Actor.ClearExitReasons();

                EndCommodityUpdates(true);

                // quickIdle is left at yes for later requests on the shared machine; the next
                // DragonIdle run sets it back to no after its Reset.
                Target.mDragonStateMachine.SetParameter("quickIdle", YesOrNo.yes);

                return true;
            }
        }

        private sealed class PutAway : Interaction<Sim, BabyDragon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Stores the dragon in the carrying Sim's inventory and tears down its state machine.
            /// </summary>
            protected override bool Run()
            {
                // A machine is created and bound when missing, with the dragon under kDragonName
                // and the Sim as "x", so the Exit states can still play.
                if (Target.mDragonStateMachine == null)
                {
                    Target.mDragonStateMachine = StateMachineClient.Acquire(Actor, kStateMachineName);
                    Target.mDragonStateMachine.SetActor(kDragonName, Target);
                    Target.mDragonStateMachine.SetActor("x", Actor);
                }

                // Called even with a newly made machine, so Exit starts from the same setup as the
                // other actions.
                Target.PutDragonOnArmIfNeeded();

                BeginCommodityUpdates();

                Target.mDragonStateMachine.RequestState(false, "x", "Exit");
                Target.mDragonStateMachine.RequestState(true, kDragonName, "Exit");

                EndCommodityUpdates(true);

                // The result of TryToAdd is not checked; the posture, parent and machine are
                // cleared after it either way.
                Actor.Inventory.TryToAdd(Target);

                // The Test requires CarryingDragonPosture, so this pops that carrying posture once
                // the dragon is stowed.
                Actor.PopPosture();
                Target.UnParent();
                // Nulling the disposed machine makes every null check on mDragonStateMachine in
                // this class see that no machine is attached.
                Target.mDragonStateMachine.Dispose();
                Target.mDragonStateMachine = null;
                return true;
            }

            public class Definition : InteractionDefinition<Sim, BabyDragon, PutAway>, IOverridesAgeTests, IProvidesPostureCheckScore
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent != null && (!(target.Parent is Sim)))
                    {
                        return false;
                    }
                    // Unlike the action Tests, a loose dragon fails here; only the Sim currently
                    // holding it may put it away.
                    if (target.Parent == null || target.Parent != a)
                    {
                        return false;
                    }
                    if (!(a.Posture is CarryingDragonPosture))
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return LocalizeString("PutAway", new object[] { target.mName });
                }

                public SpecialCaseAgeTests GetSpecialCaseAgeTests()
                {
                    // The age rule for this entry comes from this special case instead of the
                    // definition's default age tests.
                    return SpecialCaseAgeTests.kCanNotBeChildsInteraction;
                }

                /// <summary>
                /// For an InterObj condition where the target is a Sim whose posture container is
                /// the interaction's target, the top score 1 is returned, so the current posture
                /// already counts as right; every other case uses the default scoring.
                /// </summary>
                public float GetPostureCheckScore(CommodityKind condition, InteractionObjectPair iop, IGameObject target)
                {
                    bool flag = condition == CommodityKind.InterObj;
                    if (flag)
                    {
                        Sim sim = target as Sim;
                        if (sim != null)
                        {
                            IGameObject interObj = iop.Target;
                            IGameObject posture = sim.Posture.Container;
                            if (interObj == posture)
                            {
                                return 1f;
                            }
                        }
                    }
                    return InteractionDefinitionUtilities.GetPostureCheckScore(condition, iop, target);
                }
            }
        }
    }
}
