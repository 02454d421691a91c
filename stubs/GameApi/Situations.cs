// Part of the game stand-in: Sims3.Gameplay.Situations (parties).
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Situations
{
    /// <summary>A sim's privacy on a lot (in the shower, ...): the host's sims never intrude, so
    /// no one reacts.</summary>
    public class GenericPrivacySituation
    {
        private readonly Sim[] mParticipants;

        protected GenericPrivacySituation() { }

        public GenericPrivacySituation(Lot lot, Sim[] participants) { mParticipants = participants; }

        /// <summary>The sim whom the participant syncs with: the first participant.</summary>
        public Sim SyncTarget
        {
            get { return mParticipants != null && mParticipants.Length > 0 ? mParticipants[0] : null; }
        }

        public virtual bool OtherSimCanIgnorePrivacy(Sim sim) { return false; }

        public virtual void ReactToIntruder(Sim participant, Sim intruder) { }

        /// <summary>The privacy begins, and ends: no one is shooed off the host's lot.</summary>
        public bool Start() { return true; }

        public void Exit() { }
    }

    /// <summary>The privacy of two sims woohooing: no one intrudes on the host's lot.</summary>
    public class WooHooPrivacySituation
    {
        public void Exit() { }
    }

    /// <summary>A daycare's minding of children: the host runs no daycare.</summary>
    public static class DaycareSituation
    {
        public static bool IsInDaycareSituationWith(Sim sim, Sim other) { return false; }
    }

    /// <summary>A lecture at the university: the host's sims give none.</summary>
    public static class AcademicLectureSituation
    {
        public static bool IsGivingLecture(Sim sim) { return false; }
    }

    /// <summary>The privacy of a sim on the toilet; nobody intrudes on the host's lot.</summary>
    public class ToiletSituation
    {
        public static ToiletSituation Create(Sim sim, Lot lot) { return new ToiletSituation(); }

        public bool SomeoneDidIntrude
        {
            get { return false; }
        }

        public bool Start() { return true; }

        public void ExitToiletSituation() { }
    }

    public static class VisitSituation
    {
        /// <summary>Whether the visitor is here to socialize: the host's sims visit for nothing else.</summary>
        public static bool IsSocializing(Sim sim) { return true; }

        /// <summary>Sends a visitor out to the yard: routing succeeds at once.</summary>
        public static void MakeSimExitToYard(Lot lot, Sim sim) { }
    }

    public static class PrivacySituation
    {
        /// <summary>Steps out of the room for the next in line: routing succeeds at once.</summary>
        public static void RouteToAdjacentRoom(Sim sim) { }
    }

    /// <summary>Something that a sim takes part in with others (a party).</summary>
    public class Situation
    {
    }

    /// <summary>A sim's situations.</summary>
    public class SituationComponent
    {
        public readonly List<Situation> Situations = new List<Situation>();
    }

    /// <summary>A party on a lot (`--party`), that the lot's sims are at; its score is traced.</summary>
    public class Party : Situation
    {
        public Lot Lot;
        public float Score;

        public static List<Party> GetPartiesSimIsInvolvedWith(Sim sim) { return sim.Autonomy.SituationComponent.Situations.FindAll(s => s is Party).ConvertAll(s => (Party)s); }

        public void AddBonusPointsToPartyScore(float points)
        {
            Score += points;
            StandIn.Host.Log("party score +" + points + " (now " + Score + ")");
        }
    }

    /// <summary>Children left home while their parents travel: none in the host's world.</summary>
    public static class ParentsLeavingTownSituation
    {
        public static bool IsSimOnFreeVacation(ulong simDescriptionId) { return false; }
    }
}
