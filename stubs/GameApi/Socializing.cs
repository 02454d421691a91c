// Part of the game stand-in: Sims3.Gameplay.Socializing (relationships between sims).
using Sims3.Gameplay.Autonomy;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using StandIn;

namespace Sims3.Gameplay.Socializing
{
    public enum LongTermRelationshipTypes
    {
        None,
        Undefined,
        ArchEnemy,
        Enemy,
        BlackCat,
        FiredUp,
        Stranger,
        Acquaintance,
        Friendly,
        Friend,
        Crush,
    }

    public enum CommodityTypes
    {
        Undefined,
        Amorous,
        Friendly,
        BBthrowing,
        Liking,
        Funny,
        GettingMassage,
        Repulsed,
        Chitchat,
        Flirt,
        Insulting,
        Projectile,
        HangOutWith,
        Hangout,
        WooHoonique,
        RelationshipScore,
        InitiateNicely,
        MpBody,
        SocialEvent,
        WoohooMood,
    }

    public class SocialComponent
    {
        /// <summary>A jealous sim nearby reacts: the host's sims are not jealous.</summary>
        public static void ReactToJealousEventMedium(Sim sim, Sims3.Gameplay.ActorSystems.ReactionBroadcaster broadcaster) { }

        public static void ReactToJealousEventHigh(Sim sim, Sims3.Gameplay.ActorSystems.ReactionBroadcaster broadcaster) { }

        /// <summary>The events of a sim romancing another than its partner: the host keeps no affairs.</summary>
        public static void SendCheatingEvents(Sim actor, Sim target, bool accepted) { }

        private readonly Sim mSim;

        public delegate void SocializingStartedCallback();

        /// <summary>Raised as the sim starts to socialize: the host raises it for no social.</summary>
        public event SocializingStartedCallback SocializingStarted;

        public SocialComponent() { }

        public SocialComponent(Sim sim) { mSim = sim; }

        /// <summary>The sims on the sim's lot whom it may romance: young adults or older, not its
        /// parents or children.</summary>
        public List<Sim> FindPotentialRomanticSims(bool b)
        {
            return mSim.LotCurrent.GetSims().FindAll(delegate(Sim s)
            {
                return s != mSim && mSim.CanGetRomantic(s, true)
                    && !mSim.Genealogy.Parents.Contains(s.Genealogy) && !mSim.Genealogy.Children.Contains(s.Genealogy);
            });
        }

        /// <summary>The socials that autonomy may pick toward the other sim: the host's autonomy picks none.</summary>
        public List<InteractionObjectPair> GetAllInteractionsForAutonomy(Sim other) { return new List<InteractionObjectPair>(); }

        /// <summary>The social's feedback above the sims' heads: nothing is drawn.</summary>
        public static int SetSocialFeedback(CommodityTypes commodity, Sim sim, bool positive, int level, LongTermRelationshipTypes previousLtr, LongTermRelationshipTypes currentLtr) { return 0; }

        public static void SetSocialFeedbackForActorAndTarget(CommodityTypes commodity, Sim actor, Sim target, bool positive, int level, LongTermRelationshipTypes actorLtr, LongTermRelationshipTypes targetLtr) { }

        public static void SetSocialFeedbackForActorAndTarget(CommodityTypes commodity, Sim actor, Sim target, bool positive) { }
    }

    public class LongTermRelationship
    {
        public LongTermRelationshipTypes CurrentLTR { get; private set; }

        public void ForceChangeState(LongTermRelationshipTypes state)
        {
            CurrentLTR = state;
            Host.Log("relationship: " + mRelationship.SimA.FullName + " and " + mRelationship.SimB.FullName + " now " + state);
        }

        private readonly Relationship mRelationship;

        public LongTermRelationship(Relationship relationship) { mRelationship = relationship; }

        public float Liking { get; private set; }

        /// <summary>As UpdateLiking, with the hearts over the two sims: nothing is drawn.</summary>
        public void UpdateLikingAndShowLikingVFX(float delta, Sim a, Sim b) { UpdateLiking(delta); }

        public void UpdateLiking(float delta)
        {
            Liking += delta;
            if (delta != 0f)
                Host.Log("relationship: " + mRelationship.SimA.FullName + " and " + mRelationship.SimB.FullName + " liking " + (delta >= 0 ? "+" : "") + delta + " (now " + Liking + ")");
        }
    }

    /// <summary>The short-term context of two sims' conversation: its commodities' amounts, traced.</summary>
    public class ShortTermContext
    {
        private readonly Dictionary<CommodityTypes, float> mValues = new Dictionary<CommodityTypes, float>();

        public void Update(Sim actor, Sim target, CommodityTypes commodity, float delta)
        {
            float value;
            mValues.TryGetValue(commodity, out value);
            mValues[commodity] = value + delta;
            Host.Log("short-term context: " + actor.FullName + " and " + target.FullName + " " + commodity + " +" + delta);
        }
    }

    /// <summary>The game's answers to the outcomes of socials: traced as a player sees them.</summary>
    public static class SocialCallback
    {
        public static void AddRejectedByEx(Sim actor, Sim target, string interactionName, object a, InteractionInstance interaction)
        {
            Host.Log(target.FullName + " rejected " + actor.FullName + ": " + interactionName);
        }

        public static void AddRejectedProposal(Sim actor, Sim target, string interactionName, object a, InteractionInstance interaction)
        {
            Host.Log(target.FullName + " rejected " + actor.FullName + "'s proposal");
        }

        /// <summary>The two sims are engaged: each is the other's partner.</summary>
        public static void OnMarriageProposalAccepted(Sim actor, Sim target, string interactionName, object a, InteractionInstance interaction)
        {
            actor.SimDescription.Partner = target.SimDescription;
            target.SimDescription.Partner = actor.SimDescription;
            Host.Log(actor.FullName + " and " + target.FullName + " are engaged");
        }

        public static void RunPostWoohoo(Sim actor, Sim target, Sims3.Gameplay.Abstracts.GameObject obj)
        {
            Host.Log("woohoo: " + actor.FullName + " and " + target.FullName);
        }
    }

    /// <summary>The game's tests of whether a social may be offered.</summary>
    public static class SocialTest
    {
        /// <summary>A proposal is offered to a sim in a romance with the actor who is not yet its partner.</summary>
        public static bool TestProposeMarriage(Sim actor, Sim target, object a, bool autonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.IsInRomanticRelationshipWith(target) && actor.SimDescription.Partner != target.SimDescription;
        }
    }

    /// <summary>The relationship of two sims, the same from either side.</summary>
    public class Relationship
    {
        public readonly ShortTermContext STC = new ShortTermContext();

        public Relationship(Sim a, Sim b)
        {
            SimA = a;
            SimB = b;
            LTR = new LongTermRelationship(this);
        }

        /// <summary>The two sims' relationship; a sim has none with itself.</summary>
        public static Relationship Get(Sim a, Sim b, bool create) { return a == b ? null : a.GetRelationship(b, create); }

        public static Relationship Get(SimDescription a, SimDescription b, bool create) { return Get(a.CreatedSim, b.CreatedSim, create); }

        /// <summary>The relationships of the sim with the others in the world.</summary>
        public static Relationship[] GetRelationships(SimDescription sim)
        {
            return sim.CreatedSim == null ? new Relationship[0] : GetRelationships(sim.CreatedSim);
        }

        public static Relationship[] GetRelationships(Sim sim) { return new List<Relationship>(sim.Relationships).ToArray(); }

        public static IEnumerable<Relationship> Get(Sim sim) { return sim.Relationships; }

        /// <summary>The short-term context of the two sims, moved outside a conversation: not kept here.</summary>
        public void UpdateSTCFromOutsideConversation(Sim actor, Sim target, CommodityTypes commodity, float delta) { }

        public float CurrentLTRLiking
        {
            get { return LTR.Liking; }
        }

        public Sim GetOtherSim(Sim sim) { return SimA == sim ? SimB : SimA; }

        /// <summary>Whether the two sims are enemies: they dislike each other deeply.</summary>
        public bool AreEnemies() { return LTR.Liking <= -50f; }

        /// <summary>Whether the two sims are friends: they like each other well.</summary>
        public bool AreFriends() { return LTR.Liking >= 50f; }

        /// <summary>Whether the two sims are friends or have a crush.</summary>
        public bool AreFriendsOrRomantic() { return AreFriends() || CurrentLTR == LongTermRelationshipTypes.Crush; }

        /// <summary>Whether the sims know each other: they have a relationship of acquaintance or more.</summary>
        public static bool AreAcquaintedOrBetter(Sim a, Sim b)
        {
            Relationship relationship = a.GetRelationship(b, false);
            return relationship != null && relationship.CurrentLTR >= LongTermRelationshipTypes.Acquaintance;
        }

        public SimDescription GetOtherSimDescription(SimDescription sim) { return (SimA.SimDescription == sim ? SimB : SimA).SimDescription; }

        /// <summary>The long-term state of the two sims' relationship; the default when they have none.</summary>
        public static LongTermRelationshipTypes GetLongTermRelationship(Sim a, Sim b)
        {
            Relationship relationship = a.GetRelationship(b, false);
            return relationship == null ? default(LongTermRelationshipTypes) : relationship.CurrentLTR;
        }

        public LongTermRelationshipTypes CurrentLTR
        {
            get { return LTR.CurrentLTR; }
        }

        public Sim SimA { get; private set; }
        public Sim SimB { get; private set; }
        public LongTermRelationship LTR { get; private set; }
    }

    /// <summary>An interaction of a sim with another sim.</summary>
    /// <summary>The game's social data: the host's sims have no socials of their own to pick.</summary>
    public class ActionData
    {
        public string Key;
        public CommodityTypes IntendedCommodityString;
        public bool IsRomantic;

        public static ActionData Get(string key) { return null; }
    }

    /// <summary>What the sims of a room talk about.</summary>
    public static class ActiveTopic
    {
        public static void AddToAllSimsInRoom(Sims3.Gameplay.Core.Lot lot, int roomId, string topic) { }

        public static void AddToSim(Sim sim, string topic) { }

        public static void AddToSim(Sim sim, string topic, Sims3.Gameplay.CAS.SimDescription about) { }
    }

    /// <summary>The game's social interaction of one sim toward another, by its action key.</summary>
    public class SocialInteractionA : SocialInteraction
    {
        public class Definition : InteractionDefinition<Sim, Sim, SocialInteractionA>
        {
            public string ActionKey;

            public Definition(string actionKey, string[] path, object a, bool b) { ActionKey = actionKey; }

            /// <summary>How much autonomy wants the social: the host's autonomy scores all alike.</summary>
            public float CalculateScore(InteractionObjectPair iop, Sim.SimAutonomy autonomy) { return 1f; }
        }

        protected override bool Run()
        {
            Host.Log("social: " + ((Definition)InteractionDefinition).ActionKey + " (" + Actor.FullName + " with " + Target.FullName + ")");
            return true;
        }
    }

    /// <summary>A social that a situation gives a sim (a fight, an insult): run as the social of its key.</summary>
    public class SituationSocial : SocialInteractionA
    {
        public new class Definition : SocialInteractionA.Definition
        {
            public Definition(string actionKey, string[] path, object a, bool b) : base(actionKey, path, a, b) { }
        }
    }

    /// <summary>The base of the socials: whether the target accepts it, decided as it starts.</summary>
    public abstract class SocialInteractionBase : Interaction<Sim, Sim>
    {
        /// <summary>Whether the target turned the social down.</summary>
        public bool Rejected;

        /// <summary>Whether this side leads the social.</summary>
        public bool IsMaster
        {
            get { return LinkedInteractionInstance != null && InstanceActor.SynchronizationRole == Sim.SyncRole.Master; }
        }

        /// <summary>Takes the outcome of the other social on.</summary>
        public void AdoptSocialEffect(SocialInteractionBase other) { Rejected = other.Rejected; }

        /// <summary>The social begins: the target accepts it when it likes the actor, and turns
        /// it down otherwise; traced.</summary>
        public void StartSocial(string socialName)
        {
            Relationship relationship = Relationship.Get(Target, Actor, false);
            Rejected = relationship == null || relationship.LTR.Liking <= 0f;
            Host.Log("social: " + socialName + " (" + Actor.FullName + " with " + Target.FullName + ") " + (Rejected ? "rejected" : "accepted"));
        }

        /// <summary>The social ends: the conversation keeps no memory of it in the host.</summary>
        public void FinishSocial(string socialName, bool b) { }
    }

    public abstract class SocialInteraction : SocialInteractionBase
    {
        public abstract class SocialInteractionDefinition<TInteraction> : Sims3.Gameplay.Socializing.SocialInteractionDefinition<TInteraction>
            where TInteraction : InteractionInstance, new()
        {
        }

        /// <summary>Starts the social with the target: the target's side of it (the definition's
        /// interaction, linked to this one) is queued next for the target, which then waits for
        /// this side to end.</summary>
        public bool BeginSocialInteraction(InteractionDefinition definition, bool a, bool b)
        {
            InteractionInstance other = definition.CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.High), false, true);
            LinkedInteractionInstance = other;
            return Target.InteractionQueue.AddNext(other);
        }
    }

    /// <summary>The game's start of a seated cuddle, that a seat's posture offers.</summary>
    public class StartSeatedCuddleA : SocialInteractionBase
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, StartSeatedCuddleA>
        {
        }
    }

    /// <summary>The game's cuddle of two sims seated side by side: traced, liking up.</summary>
    public class CuddleSeated : SocialInteractionBase
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        public Sims3.Gameplay.Objects.Seating.Seat SeatX;
        public Sims3.Gameplay.Objects.Seating.Seat SeatY;

        private sealed class Definition : InteractionDefinition<Sim, Sim, CuddleSeated>
        {
        }

        protected override bool Run()
        {
            Host.Log(Actor.FullName + " cuddles " + Target.FullName);
            return true;
        }
    }

    /// <summary>The game's socials nested in another (a woohoo within a cuddle).</summary>
    public static class NestedSocialInteraction<T>
    {
        /// <summary>Whether the nested social may start: the two sims sit side by side.</summary>
        public static bool Test(Sim a, Sim b) { return Sims3.Gameplay.Objects.Seating.Seat.SimsAreAdjacent(a, b); }
    }

    /// <summary>The game's woohoo within a seated cuddle: the two sims woohoo, as the game's
    /// post-woohoo gives.</summary>
    public abstract class NestedCuddleInteraction : SocialInteractionBase
    {
        protected override bool Run()
        {
            SocialCallback.RunPostWoohoo(Actor, Target, null);
            return true;
        }
    }

    /// <summary>The game's conversations: the broadcast that sims near a social react to.</summary>
    public static class Conversation
    {
        public static readonly Sims3.Gameplay.ActorSystems.ReactionBroadcasterParams ReactToSocialParams = new Sims3.Gameplay.ActorSystems.ReactionBroadcasterParams();
    }

    /// <summary>The target's side of a social: it waits for the actor's side to end.</summary>
    public class SocialInteractionB : SocialInteraction
    {
        /// <summary>The social that the target receives.</summary>
        public ActionData ActionData;

        public class Definition : InteractionDefinition<Sim, Sim, SocialInteractionB>
        {
            public Definition() { }

            public Definition(string a, string name, bool b) { }
        }

        protected override bool Run()
        {
            WaitForMasterInteractionToFinish();
            return true;
        }
    }

    public abstract class SocialInteractionDefinition<TInteraction> : InteractionDefinition<Sim, Sim, TInteraction>
        where TInteraction : InteractionInstance, new()
    {
    }
}
