/*
 * Defines the black dragon's death-flower interaction. Its test limits who may use it and enforces
 * a cooldown measured from the dragon's last run. During the animation, the first script event
 * starts a summoning effect on the dragon. The spell event spawns a gardening death flower, places
 * it at the stored position and facing, plays a lightning effect on it, adds it to the world and
 * fades it in, then stops the summoning effect.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon
    {
        //!deathflower

        private sealed partial class DeathFlower : Interaction<Sim, BabyDragon>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Test uses this as the cooldown for this interaction, comparing it with the minutes
            /// elapsed since mLastTimeDeathFlowerRun.
            /// </summary>
            [Tunable, TunableComment("Range: Float.  Description: Time in Sim minutes that Treasure interaction has to cool-off before it can be run again.")]
            private static float kCoolDown = 60;

            public class Definition : InteractionDefinition<Sim, BabyDragon, DeathFlower>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != DragonType.Black) return false;
                    // The dragon may be loose or held by a Sim; when it is held, only the Sim
                    // holding it passes.
                    if ((target.Parent != null) && !(target.Parent is Sim)) return false;
                    if ((target.Parent != null) && (a != target.Parent)) return false;
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback)) return false;

                    float timeElapsed = SimClock.ElapsedTime(TimeUnit.Minutes, target.mLastTimeDeathFlowerRun);
                    // Elapsed time equal to the cooldown still blocks, so with the default 60 the
                    // interaction opens only after more than 60 minutes have passed.
                    if (timeElapsed <= kCoolDown)
                    {
                        float minutesUntilCanDragonCreepsRun = kCoolDown - timeElapsed;
                        // Example with kCoolDown 60 and 15 minutes elapsed: 45 minutes remain,
                        // hours is 0.75 and truncates to 0, so the minutes tooltip shows 45. With
                        // a cooldown of 150 and 10 minutes elapsed, 140 remain, hours truncates to
                        // 2 and the hours tooltip is used.
                        float minutes = minutesUntilCanDragonCreepsRun % 60;
                        float hours = minutesUntilCanDragonCreepsRun / 60;

                        if ((int)hours > 0)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("DragonTired", target.mName, (int)hours));
                        }
                        else
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("DragonIsTiredMinutes", target.mName, (int)minutes));
                        }

                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("DeathFlower", target.mName);
                }
            }

            #region Private Methods

            private static float kPlacingDistanceSquared = 0.25f;

            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                // Events that arrive without a state machine client are ignored.
                if (smc == null) return;

                switch (evt.EventId)
                {
                    case BabyDragon.kInitialVFXEventId:
                        Target.StartDragonVFX(ref Target.mInitialFXHandle, "store_babyDragon_summonB");
                        break;

                    case BabyDragon.kFireSpellVFXEventId:
                        {
                            Sims3.Gameplay.Objects.Gardening.DeathFlower flower = SpawnDeathFlower();
                            if (flower != null)
                            {
                                // The flower starts fully transparent and stays unseen until
                                // FadeIn runs after it is added to the world.
                                flower.SetOpacity(0, 0);

                                flower.SetPosition(mFlowerPosition);
                                flower.SetForward(mFlowerForward);

                                Target.StartVFXObjPos(flower, ref Target.mCastSpellFXHandle, "store_babydragon_dlightning");
                                flower.AddToWorld();
                                flower.FadeIn();
                            }
                            Target.StopVFX(ref Target.mInitialFXHandle);
                        }
                        break;
                }
            }
            #endregion
        }
    }
}
