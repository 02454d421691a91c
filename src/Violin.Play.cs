using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

namespace Sims3.Store.Objects
{
    public partial class Violin
    {
        private partial class Play
        {
            /// <summary>
            /// A violin lying in the world is picked up into the actor's inventory first, since
            /// the piece is always played from there.
            /// </summary>
            protected override bool Run()
            {
                return Target.PickupViolin(Actor, Target) && RunCommon();
            }

            /// <summary>
            /// Sets the player's spot up before the piece: the jig where the sim plays, the open
            /// case for tips when busking, and for a serenade the picked sim, facing the player
            /// on its own jig and waiting to be serenaded. Fails when the player cannot get to
            /// its spot or a serenade has no one to play to.
            /// </summary>
            private bool PerformSetup()
            {
                Serenade serenade = this as Serenade;
                if (serenade != null)
                {
                    serenade.mTargetSim = GetSelectedObject() as Sim;
                    if (serenade.mTargetSim == null)
                    {
                        return false;
                    }
                    serenade.mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
                    Route route = Actor.CreateRoute();
                    route.PlanToPoint(serenade.mTargetSim.Position);
                    if (!serenade.mJig.PlaceJigAlongRoute(Actor, serenade.mTargetSim, route) || !Actor.DoRoute(serenade.mJig.RouteToJigA(Actor)))
                    {
                        return false;
                    }
                    InteractionInstance beSerenaded = BeSerenaded.Singleton.CreateInstance(Target, serenade.mTargetSim, GetPriority(), false, CancellableByPlayer);
                    beSerenaded.LinkedInteractionInstance = this;
                    serenade.mTargetSim.InteractionQueue.AddNext(beSerenaded);
                    Actor.SynchronizationLevel = Sim.SyncLevel.Medium;
                    return true;
                }

                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson") as SocialJigOnePerson;
                mJig.SetPosition(Actor.Position);
                mJig.AddToWorld();
                if (!Actor.DoRoute(mJig.RouteToJigA(Actor)))
                {
                    return false;
                }

                if (this is PlayForTips)
                {
                    Target.mTipsCase = GlobalFunctions.CreateObjectOutOfWorld("CaseTipJar") as CaseTipJar;
                    Target.mTipsCase.mCurrentInteraction = this;
                    Target.mTipsCase.SetPosition(Actor.Position);
                    Target.mTipsCase.AddToWorld();
                }
                return true;
            }
        }
    }
}
