// Part of the game stand-in: Sims3.Gameplay.Careers (jobs and promotions).
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Careers
{
    /// <summary>A sim's job, by level; a promotion raises the level until the last.</summary>
    public class Occupation
    {
        public const int kFinalLevel = 10;
        public string Name = "Job";
        public int Level = 1;

        public bool IsFinalLevel
        {
            get { return Level >= kFinalLevel; }
        }

        public OccupationNames mCareerGuid;

        /// <summary>Where the job or school is: its rabbit hole.</summary>
        public class CareerLocation
        {
            public Sims3.Gameplay.Abstracts.RabbitHole Owner;
        }

        public CareerLocation CareerLoc;

        /// <summary>Where the sim works (a rabbit hole of the town), and the hour its day begins.</summary>
        public Sims3.Gameplay.Abstracts.RabbitHole OfficeLocation;
        public float StartHour = 9f;

        /// <summary>The hours until the sim's work day begins.</summary>
        public float HoursUntilWork
        {
            get { return ((StartHour - Sims3.Gameplay.Utilities.SimClock.HoursPassedOfDay) % 24f + 24f) % 24f; }
        }

        /// <summary>Whether the sim may go to work (or school): the host's sims always may.</summary>
        public bool IsAllowedToWork() { return true; }

        /// <summary>Whether the sim may be sent to work by another way than its carpool.</summary>
        public bool CanTeleportToWork() { return OfficeLocation != null; }
        public float Performance;
        public float Experience;

        public void UpdatePerformanceOrExperience(float delta)
        {
            Performance += delta;
            Host.Log(Name + " performance +" + delta);
        }

        public void UpdateCareer(float delta)
        {
            Experience += delta;
            Host.Log(Name + " career +" + delta);
        }

        public void PromoteSim()
        {
            Level++;
            Host.Log("promoted to level " + Level + " of " + Name);
        }
    }

    public enum OccupationNames : ulong
    {
        Undefined = 0,
        SkillBasedCareerGardener,
    }

    /// <summary>A job whose level follows a skill.</summary>
    public class SkillBasedCareer : Occupation
    {
        public OccupationNames Guid;

        public int CareerLevel
        {
            get { return Level; }
        }
    }

    public class Career : Occupation
    {
        /// <summary>What the boss adds to the sim's performance each hour at work.</summary>
        public float PerformanceBonusPerHour;

        /// <summary>An event of the job's day (an opportunity, a choice at work).</summary>
        public class EventDaily
        {
            public void RunEvent(Career career) { Host.Log("career event of " + career.Name); }
        }

        /// <summary>The job's events: the host's jobs have none to draw.</summary>
        public class EventManager
        {
            public EventDaily GetRandomOpportunityEvent() { return null; }

            public EventDaily GetRandomCareerEvent() { return null; }
        }

        public readonly EventManager CareerEventManager = new EventManager();

        /// <summary>Whether the sim may look for a job: a sim with no job may.</summary>
        public static bool FindJobTest(Sim sim) { return sim.CareerManager.Occupation == null; }

        public static void ShowRandomJobs(Sim sim, ObjectGuid source, int jobsPerDay, int minutesBetweenOffers, int seed)
        {
            Host.Log("job offers shown to " + sim.FullName);
        }
    }

    public class CareerManager
    {
        public Occupation Occupation;
        /// <summary>The child's or teen's school: the host's sims go to none.</summary>
        public School School;
        /// <summary>The career that the sim retired from, and its studies: the host's sims have neither.</summary>
        public Occupation RetiredCareer;
        public Occupation OccupationAsAcademicCareer;

        public Career OccupationAsCareer
        {
            get { return Occupation as Career; }
        }
    }

    /// <summary>A child's or teen's school, with its grades.</summary>
    public class School : Occupation
    {
        public float Performance;
        /// <summary>The homework that the school gave its pupil, if any.</summary>
        public Sims3.Gameplay.Objects.Homework OwnersHomework;

        public void AddPerformance(float delta)
        {
            Performance += delta;
            Host.Log("school performance " + (delta >= 0 ? "+" : "") + delta);
        }
    }

    /// <summary>The fortune teller's job.</summary>
    public class FortuneTellerCareer : Career
    {
    }
}
