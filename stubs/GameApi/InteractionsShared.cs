// Part of the game stand-in: Sims3.Gameplay.InteractionsShared (viewing an object). The game's
// ViewObjects runs plainly: it calls the hooks of the IViewable that it views.
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.InteractionsShared
{
    public interface IViewableBase : IGameObject
    {
        bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState);
    }

    public interface IViewable : IViewableBase
    {
        string GetViewInteractionName(Sim actor);
        float MinDistanceFromObjectToView { get; }
        float MaxDistanceFromObjectToView { get; }
        bool IsViewable(Sim viewingSim);
        void OnView(Sim viewingSim);
        GameObject GetViewRouteTarget();
    }

    /// <summary>A sim views an object from its viewing distance; the object's own effects on the
    /// viewer come from its hooks.</summary>
    public sealed class ViewObjects : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        public static string DefaultInteractionName
        {
            get { return Utilities.Localization.LocalizeString("Gameplay/Objects/ViewObjects:View"); }
        }

        private sealed class Definition : InteractionDefinition<Sim, GameObject, ViewObjects>
        {
            protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                IViewable viewable = target as IViewable;
                return viewable != null && viewable.IsViewable(actor);
            }

            protected override string GetInteractionName(Sim actor, GameObject target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop)
            {
                return ((IViewable)target).GetViewInteractionName(actor);
            }
        }

        protected override bool Run()
        {
            IViewable viewable = (IViewable)Target;
            if (!Actor.RouteToObjectRadius(viewable.GetViewRouteTarget(), viewable.MaxDistanceFromObjectToView))
            {
                return false;
            }
            Host.Log(Actor.FullName + " views " + Target + " from " + viewable.MinDistanceFromObjectToView + " to " + viewable.MaxDistanceFromObjectToView + " m");
            string jazzState = null;
            if (viewable.ArtisticObjectSpecificEffects(Actor, ref jazzState))
            {
                Host.Log(Actor.FullName + " reacts: " + jazzState);
            }
            viewable.OnView(Actor);
            return true;
        }
    }

    /// <summary>The game's sitting down to wait a while: the sim sits, as in Sit.</summary>
    public sealed class SitAndWait : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition MySingleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, SitAndWait>
        {
        }

        protected override bool Run() { return Sit.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer).RunInteraction(); }
    }

    /// <summary>The game's interactions of seats and vehicles that objects add or take away:
    /// a seated sim's scoot along, a nap, a joyride; traced.</summary>
    public sealed class Scoot : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, Scoot>
        {
        }

        protected override bool Run()
        {
            // Scooting only writes a log line in this stub, so the sim's seat and position stay as
            // they were, whereas in the game a seated sim moves along the seat.
            Host.Log(Actor.FullName + " scoots along");
            return true;
        }
    }

    public sealed class Nap : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, Nap>
        {
        }
    }

    public sealed class GoForJoyride : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, GoForJoyride>
        {
        }
    }

    public sealed class RouteAndGetToCostumeForJoyride : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, RouteAndGetToCostumeForJoyride>
        {
        }
    }

    /// <summary>The game's sitting down in a chair: the sim sits at once.</summary>
    public sealed class Sit : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, Sit>
        {
        }

        /// <summary>The sim takes a free seat of the object (its first, on an object of one),
        /// as the object's own sitting allows.</summary>
        protected override bool Run()
        {
            ISittable sittable = Target as ISittable;
            Sims3.Gameplay.ObjectComponents.SitData seat = null;
            if (sittable != null && sittable.PartComponent != null)
            {
                foreach (Sims3.Gameplay.ObjectComponents.SitData part in sittable.PartComponent.PartDataList.Values)
                {
                    if (part.ContainedSim == null || part.ContainedSim == Actor)
                    {
                        seat = part;
                        break;
                    }
                }
                if (seat == null || !sittable.CanGetInAndOut(Actor))
                {
                    return false;
                }
            }
            else if (Target.InUse && !Target.IsActorUsingMe(Actor))
            {
                return false;
            }
            // This stub seats the sim without any route to the chair, whereas in the game the sim
            // walks to the seat before sitting.
            Sims3.Gameplay.ObjectComponents.SittingPosture posture = new Sims3.Gameplay.ObjectComponents.SittingPosture { Chair = Target, Sim = Actor };
            Target.AddToUseList(Actor);
            Actor.Posture = posture;
            if (seat != null)
            {
                seat.ContainedSim = Actor;
                if (!sittable.StateMachineEnterAndSit(null, posture, seat.ContainmentSlot, null))
                {
                    seat.ContainedSim = null;
                    Target.RemoveFromUseList(Actor);
                    Actor.Posture = new Sim.StandingPosture();
                    return false;
                }
            }
            if (Target is Sims3.Gameplay.Objects.Seating.ChairDining)
            {
                ((Sims3.Gameplay.Objects.Seating.ChairDining)Target).ChairState = Sims3.Gameplay.Objects.Seating.ChairDining.State.Seated;
            }
            Host.Log(Actor.FullName + " sat down in " + Target);
            return true;
        }
    }
}
