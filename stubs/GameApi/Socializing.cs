// Part of the game stand-in: Sims3.Gameplay.Socializing (relationships between sims).
using Sims3.Gameplay.Actors;
using StandIn;

namespace Sims3.Gameplay.Socializing
{
    public class LongTermRelationship
    {
        private readonly Relationship mRelationship;

        public LongTermRelationship(Relationship relationship) { mRelationship = relationship; }

        public float Liking { get; private set; }

        public void UpdateLiking(float delta)
        {
            Liking += delta;
            Host.Log("relationship: " + mRelationship.SimA.FullName + " and " + mRelationship.SimB.FullName + " liking " + (delta >= 0 ? "+" : "") + delta + " (now " + Liking + ")");
        }
    }

    /// <summary>The relationship of two sims, the same from either side.</summary>
    public class Relationship
    {
        public Relationship(Sim a, Sim b)
        {
            SimA = a;
            SimB = b;
            LTR = new LongTermRelationship(this);
        }

        public Sim SimA { get; private set; }
        public Sim SimB { get; private set; }
        public LongTermRelationship LTR { get; private set; }
    }
}
