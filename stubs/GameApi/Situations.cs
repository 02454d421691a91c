// Part of the game stand-in: Sims3.Gameplay.Situations (parties).
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Situations
{
    /// <summary>A party; the host throws none, so a sim is in no party.</summary>
    public class Party
    {
        public Lot Lot;
        public float Score;

        public static List<Party> GetPartiesSimIsInvolvedWith(Sim sim) { return new List<Party>(); }

        public void AddBonusPointsToPartyScore(float points) { Score += points; }
    }
}
