// Part of the game stand-in: the game's rabbit holes (Sims3.Gameplay.Abstracts.RabbitHole and
// ComboRabbitHole). A sim goes in through a rabbit-hole interaction and is out of sight while it
// runs; what the game reads of the building (pieces, icons, model, venue) goes to the trace.
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Abstracts
{
    public enum RabbitHoleType : ulong
    {
        None,
    }

    /// <summary>The posture of a sim inside a rabbit hole.</summary>
    public class InRabbitHolePosture : Posture
    {
        protected readonly Sim mActor;
        protected readonly RabbitHole mRabbitHole;

        public InRabbitHolePosture(Sim actor, RabbitHole rabbitHole)
        {
            mActor = actor;
            mRabbitHole = rabbitHole;
        }

        public override IGameObject Container
        {
            get { return mRabbitHole; }
        }

        /// <summary>Whether the sim may take the other posture from this one.</summary>
        public virtual bool Compatible(Posture currentPosture) { return true; }
    }

    public class RabbitHole : GameObject
    {
        public class RabbitHoleTuningClass
        {
        }

        /// <summary>The rabbit hole that sims go into for this one.</summary>
        public RabbitHole RabbitHoleProxy;

        public RabbitHole() { }

        public RabbitHole(RabbitHoleType type) { }

        public virtual RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return null; }
        }

        public virtual ResourceKey RabbitHoleMapTagIconKey
        {
            get { return default(ResourceKey); }
        }

        public virtual ResourceKey[] AdditionalRabbitHoleMapTagIconKeys
        {
            get { return new ResourceKey[0]; }
        }

        protected virtual string GetModelNameForAnimation() { return null; }

        public virtual MetaAutonomyVenueType GetMetaAutonomyVenueType() { return MetaAutonomyVenueType.None; }

        /// <summary>The rabbit hole's own startup, which the game's rabbit-hole startup calls.</summary>
        public virtual void OnStartupRabbitHole() { }

        public override void OnStartup()
        {
            OnStartupRabbitHole();
            Host.Log(this + ": model " + GetModelNameForAnimation() + ", venue " + GetMetaAutonomyVenueType() + ", map icons " + RabbitHoleMapTagIconKey + string.Concat(System.Array.ConvertAll(AdditionalRabbitHoleMapTagIconKeys, delegate(ResourceKey k) { return ", " + k; })));
        }

        public void AddAmbientSound(string name) { }

        public ThumbnailKey BaseGetThumbnailKey() { return base.GetThumbnailKey(); }

        /// <summary>Shows the building in one of its visual states: a debug interaction.</summary>
        public abstract class ShowVisualState<TInteraction> : ImmediateInteraction<Sim, RabbitHole> where TInteraction : ShowVisualState<TInteraction>, new()
        {
            protected sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, TInteraction>
            {
            }

            protected abstract string State { get; }

            protected override bool Run()
            {
                Target.GeometryState = State;
                Host.Log(Target + " shows visual state " + State);
                return true;
            }
        }

        public sealed class ShowVisualStateDefault : ShowVisualState<ShowVisualStateDefault>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override string State
            {
                get { return "Default"; }
            }
        }

        public sealed class ShowVisualStateManyLights : ShowVisualState<ShowVisualStateManyLights>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override string State
            {
                get { return "ManyLights"; }
            }
        }

        /// <summary>An interaction in which the sim goes into the rabbit hole, with the sims that
        /// follow it, and is inside while InRabbitHole runs.</summary>
        public abstract class RabbitHoleInteraction<TActor, TTarget> : Interaction<TActor, TTarget>
            where TActor : class, IActor
            where TTarget : RabbitHole
        {
            /// <summary>The sims that follow it in: null until one is added.</summary>
            public List<Sim> SimFollowers;

            public void AddFollower(Sim sim) { (SimFollowers = SimFollowers ?? new List<Sim>()).Add(sim); }

            protected virtual bool BeforeEnteringRabbitHole() { return true; }

            protected abstract bool InRabbitHole();

            protected override bool Run()
            {
                if (!InstanceActor.RouteToObjectRadius(Target, 1f) || !BeforeEnteringRabbitHole())
                {
                    return false;
                }
                Host.Log(InstanceActor.FullName + " went into " + Target);
                bool result = InRabbitHole();
                Host.Log(InstanceActor.FullName + " came out of " + Target);
                return result;
            }
        }
    }

    /// <summary>One building that holds the pieces of several rabbit holes; a sim goes into one
    /// piece of it.</summary>
    public class ComboRabbitHole : RabbitHole
    {
        public readonly List<KeyValuePair<string, string>> Pieces = new List<KeyValuePair<string, string>>();

        public void AddComboPiece(string name, string nameKey)
        {
            Pieces.Add(new KeyValuePair<string, string>(name, nameKey));
        }

        public override void OnStartup()
        {
            AddInteraction(VisitRabbitHole.Singleton);
            base.OnStartup();
            Host.Log(this + ": pieces " + string.Join(", ", Pieces.ConvertAll(delegate(KeyValuePair<string, string> p) { return p.Key; })));
        }

        /// <summary>The game's way into a piece: one menu entry for each piece.</summary>
        public sealed class VisitRabbitHole : RabbitHoleInteraction<Sim, ComboRabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition(null);

            private sealed class Definition : InteractionDefinition<Sim, ComboRabbitHole, VisitRabbitHole>
            {
                public readonly string Piece;

                public Definition(string piece) { Piece = piece; }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ComboRabbitHole target, List<InteractionObjectPair> results)
                {
                    foreach (KeyValuePair<string, string> piece in target.Pieces)
                    {
                        results.Add(new InteractionObjectPair(new Definition(piece.Key), target));
                    }
                }

                protected override string GetInteractionName(Sim actor, ComboRabbitHole target, InteractionObjectPair iop)
                {
                    return Utilities.Localization.LocalizeString(target.Pieces.Find(delegate(KeyValuePair<string, string> p) { return p.Key == Piece; }).Value);
                }
            }

            protected override bool InRabbitHole()
            {
                Host.Log(Actor.FullName + " is in the " + ((Definition)InteractionDefinition).Piece + " of " + Target);
                return true;
            }
        }
    }
}
