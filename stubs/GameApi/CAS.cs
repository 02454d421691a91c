// Part of the game stand-in: Sims3.Gameplay.CAS (sim descriptions).
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.CAS
{
    public class SimDescription
    {
        public enum DeathType
        {
            None,
            Electrocuted,
            Electrocution,
            Burn,
            Drown,
        }

        public string FirstName;
        public string LastName;
        public bool IsFemale;
        public bool IsRobot;
        public bool IsBonehilda;
        public bool IsGhost;
        public float AgeProgress;
        public bool IsPregnant;
        public bool Dead;
        public CASAgeGenderFlags Age = CASAgeGenderFlags.Adult;
        public Sim CreatedSim;
        public List<BuffInstance> TravelBuffs;
        public readonly SkillManager SkillManager;

        public SimDescription()
        {
            SkillManager = new SkillManager(this);
        }

        public CASAgeGenderFlags Species = CASAgeGenderFlags.Human;

        public CASAgeGenderFlags Gender
        {
            get { return IsFemale ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male; }
        }

        public bool TeenOrBelow
        {
            get { return Age <= CASAgeGenderFlags.Teen; }
        }

        public bool TeenOrAbove
        {
            get { return Age >= CASAgeGenderFlags.Teen; }
        }

        public bool Child
        {
            get { return Age == CASAgeGenderFlags.Child; }
        }

        public bool ChildOrAbove
        {
            get { return Age >= CASAgeGenderFlags.Child; }
        }

        public bool ToddlerOrBelow
        {
            get { return Age <= CASAgeGenderFlags.Toddler; }
        }

        public bool ChildOrBelow
        {
            get { return Age <= CASAgeGenderFlags.Child; }
        }

        public bool Elder
        {
            get { return Age == CASAgeGenderFlags.Elder; }
        }

        public bool IsADogSpecies
        {
            get { return Species == CASAgeGenderFlags.Dog; }
        }

        public bool IsCat
        {
            get { return Species == CASAgeGenderFlags.Cat; }
        }

        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }
    }
}

namespace Sims3.SimIFace.CAS
{
    [System.Flags]
    public enum CASAgeGenderFlags : uint
    {
        None = 0,
        Baby = 0x1,
        Toddler = 0x2,
        Child = 0x4,
        Teen = 0x8,
        YoungAdult = 0x10,
        Adult = 0x20,
        Elder = 0x40,
        Human = 0x100,
        Dog = 0x200,
        Cat = 0x400,
        Male = 0x1000,
        Female = 0x2000,
    }

    public enum OutfitCategories
    {
        None,
        Everyday,
        Skindiving,
    }

    [System.Flags]
    public enum CASAGSAvailabilityFlags : uint
    {
        None = 0,
        AADog = 0x1,
        AACat = 0x2,
        NoRelNoGrowth = 0x4,
    }
}
