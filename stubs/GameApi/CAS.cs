// Part of the game stand-in: Sims3.Gameplay.CAS (sim descriptions).
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using StandIn;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.CAS
{
    /// <summary>The kind of food that a sim likes best.</summary>
    public enum FavoriteFoodType
    {
        None,
        Pancakes,
        Hamburger,
        Spaghetti,
    }

    /// <summary>The game's helpers of outfits.</summary>
    public static class CASUtils
    {
        /// <summary>Called once an outfit that the game makes is ready to wear.</summary>
        public delegate void SwapReadyCallback();
    }

    /// <summary>What the game knows of a sim, in the world or not.</summary>
    public interface IMiniSimDescription
    {
        bool IsDead { get; }
        bool IsPlayableGhost { get; }
        bool IsContactable { get; }
        bool ChildOrBelow { get; }
        ulong SimDescriptionId { get; }
    }

    /// <summary>A sim's name, which every kind of sim description holds.</summary>
    public class SimDescriptionCore
    {
        public string FirstName;
        public string LastName;

        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }
    }

    public class SimDescription : SimDescriptionCore, IMiniSimDescription, Sims3.UI.CAS.ISimDescription
    {
        /// <summary>How the sim died, for a ghost.</summary>
        public DeathType DeathStyle;

        public void SetDeathStyle(DeathType death, bool b) { DeathStyle = death; }

        /// <summary>Whether the sim is a robot of the future: the host's sims are not.</summary>
        public bool IsEP11Bot
        {
            get { return false; }
        }

        public enum DeathType
        {
            None,
            Electrocuted,
            Electrocution,
            Burn,
            Drown,
            AwayFromHome,
            OldAge,
            Starve,
        }

        public bool IsFemale;
        public bool IsRobot;
        public bool IsBonehilda;
        /// <summary>Whether the sim works a service (a maid, a repairman): the host's sims do not.</summary>
        public bool IsServicePerson;
        public bool IsGhost;
        public bool IsMummy
        {
            get { return OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Mummy); }
        }
        public bool IsImaginaryFriend;

        public bool IsVisuallyPregnant
        {
            get { return IsPregnant; }
        }
        public bool IsFairy;
        public bool IsVampire;
        public float LifetimeHappiness;

        public void IncrementLifetimeHappiness(float points)
        {
            LifetimeHappiness += points;
            Host.Log("lifetime happiness: +" + points + " for " + FullName);
        }

        /// <summary>How fast the sim's body shape changes: nothing is drawn here.</summary>
        public void UpdateShapeDeltaMultiplier(float delta) { }
        /// <summary>The role the sim plays on a lot for the game (a detective, a burglar); the host's sims have none.</summary>
        public Sims3.Gameplay.Roles.Role AssignedRole;

        /// <summary>A sim under the Zombied buff is a zombie.</summary>
        public bool IsZombie
        {
            get { return CreatedSim != null && CreatedSim.BuffManager.HasElement(BuffNames.Zombied); }
        }
        private float mAgingYearsAtStamp;
        private long mAgingStamp = SimClock.CurrentTicks;

        /// <summary>The aging years spent in the current age stage: they grow with the clock, and
        /// the sim moves to no next stage on its own.</summary>
        public float AgingYearsSinceLastAgeTransition
        {
            get { return mAgingYearsAtStamp + AgingManager.Singleton.SimDaysToAgingYears(SimClock.ConvertFromTicks(SimClock.CurrentTicks - mAgingStamp, TimeUnit.Days)); }
            set
            {
                mAgingYearsAtStamp = value;
                mAgingStamp = SimClock.CurrentTicks;
            }
        }

        public float YearsSinceLastAgeTransition
        {
            get { return AgingYearsSinceLastAgeTransition; }
        }

        /// <summary>The sim's body shape: its weight and fitness, from -1 to 1.</summary>
        public float Weight;
        public float Fitness;

        public void ForceSetBodyShape(float weight, float fitness)
        {
            Weight = weight;
            Fitness = fitness;
            Host.Log("body shape of " + FullName + ": weight " + weight + ", fitness " + fitness);
        }

        public Lot LotHome
        {
            get { return Household != null ? Household.LotHome : null; }
        }

        /// <summary>The sim's age, gender and species, as the routing reads them.</summary>
        public CASAgeGenderFlags AgeGenderSpecies
        {
            get { return Age | Gender | Species; }
        }

        /// <summary>The sim's partner: the host's sims have none.</summary>
        public SimDescription Partner;

        /// <summary>Whether the sim prefers women: the host's sims prefer the other gender.</summary>
        public bool GenderPreferenceIsFemale() { return !IsFemale; }

        public AgingState AgingState
        {
            get { return new AgingState(this); }
        }

        public void AddTrait(Trait trait)
        {
            TraitManager.AddElement(trait.Guid);
            Host.Log("trait added: " + trait.Guid + " on " + FullName);
        }

        public void RemoveTrait(Trait trait)
        {
            TraitManager.RemoveElement(trait.Guid);
            Host.Log("trait removed: " + trait.Guid + " on " + FullName);
        }
        public bool IsPregnant;
        public bool Dead;

        public bool IsDead
        {
            get { return Dead; }
        }

        /// <summary>A ghost that the player plays: one of the active household's.</summary>
        public bool IsPlayableGhost
        {
            get { return IsGhost && Household == Household.ActiveHousehold; }
        }

        /// <summary>Whether the sim can be reached (phoned, summoned): any sim alive in the world.</summary>
        public bool IsContactable
        {
            get { return !Dead; }
        }
        public CASAgeGenderFlags Age = CASAgeGenderFlags.Adult;
        public Sim CreatedSim;
        public List<BuffInstance> TravelBuffs;
        public readonly SkillManager SkillManager;
        public readonly TraitManager TraitManager = new TraitManager();
        public readonly Genealogy Genealogy;
        public Household Household;
        public bool WasAdopted;
        public bool IsFrankenstein
        {
            get { return OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Frankenstein); }
        }
        public ulong SimDescriptionId { get; set; }

        /// <summary>The service that made the sim (the grim reaper, ...); the host's sims none.</summary>
        public Sims3.Gameplay.Services.Service CreatedByService;

        public bool IsEnrolledInBoardingSchool() { return false; }

        public bool IsValidDescription
        {
            get { return true; }
        }
        private SimDescription mFirstKiss;
        private static ulong sNextId = 1;

        public SimDescription()
        {
            SkillManager = new SkillManager(this);
            Genealogy = new Genealogy(this);
            SimDescriptionId = MakeUniqueId();
            AddDefaultOutfits();
            sAll.Add(this);
        }

        /// <summary>The world's sims, in the world or not.</summary>
        private static readonly List<SimDescription> sAll = new List<SimDescription>();

        public override string ToString() { return FullName; }

        public ulong MakeUniqueId() { return sNextId++; }

        public bool IsMale
        {
            get { return !IsFemale; }
        }

        public bool IsHuman
        {
            get { return Species == CASAgeGenderFlags.Human; }
        }

        public bool HadFirstKiss
        {
            get { return mFirstKiss != null; }
        }

        public void SetFirstKiss(SimDescription other) { mFirstKiss = other; }

        public bool NotOpposedToRomanceWithGender(CASAgeGenderFlags gender) { return true; }

        /// <summary>The sim's pregnancy, if it is pregnant: the host's sims are not.</summary>
        public Sims3.Gameplay.ActorSystems.Pregnancy Pregnancy;

        /// <summary>Whether the sim plays a role of the town's (a barista, ...): the host's do not.</summary>
        public bool HasActiveRole;
        public FavoriteFoodType FavoriteFood;

        public bool IsVegetarian
        {
            get { return false; }
        }

        public Sims3.Gameplay.Careers.Occupation Occupation
        {
            get { return CreatedSim != null ? CreatedSim.Occupation : null; }
        }

        /// <summary>The sim as a notification names it.</summary>
        public SimDescription GetNameProxy() { return this; }

        /// <summary>Puts the sim into the world on the lot.</summary>
        public Sim Instantiate(Lot lot) { return Instantiate(lot.Position); }

        /// <summary>Puts the sim into the world on the host's lot.</summary>
        public Sim Instantiate(Vector3 position)
        {
            Sim sim = new Sim(this);
            sim.Position = position;
            sim.LotCurrent = Host.World;
            sim.LotHome = Household == Household.ActiveHousehold ? Host.World : null;
            Host.World.Objects.Add(sim);
            if (ToddlerOrBelow)
            {
                Sims3.Gameplay.ActorSystems.Children.ChildUtils.AddChildInteractions(sim);
            }
            return sim;
        }

        private readonly Dictionary<OutfitCategories, ArrayList> mOutfits = new Dictionary<OutfitCategories, ArrayList>();
        private readonly Dictionary<string, SimOutfit> mSpecialOutfits = new Dictionary<string, SimOutfit>();

        /// <summary>A new sim has one outfit of each everyday category, as CAS gives it.</summary>
        private void AddDefaultOutfits()
        {
            foreach (OutfitCategories category in new OutfitCategories[] { OutfitCategories.Everyday, OutfitCategories.Formal, OutfitCategories.Sleepwear, OutfitCategories.Swimwear, OutfitCategories.Athletic, OutfitCategories.Singed })
            {
                AddOutfit(new SimOutfit(ResourceKey.CreateOutfitKey(category.ToString(), 0u)), category);
            }
        }

        public bool HasSpecialOutfit(string name) { return mSpecialOutfits.ContainsKey(name); }

        public SimOutfit GetSpecialOutfit(string name)
        {
            SimOutfit outfit;
            return mSpecialOutfits.TryGetValue(name, out outfit) ? outfit : null;
        }

        /// <summary>Whether other sims see the socials that they may start with the sim.</summary>
        public bool ShowSocialsOnSim = true;

        public void AddSpecialOutfit(SimOutfit outfit, string name) { mSpecialOutfits[name] = outfit; }

        public void RemoveSpecialOutfit(string name) { mSpecialOutfits.Remove(name); }

        /// <summary>The category of the sim's outfit of the key (and the name of a special one);
        /// None when the sim has no such outfit.</summary>
        public OutfitCategories OutfitCategoryOf(ResourceKey key, out string specialName)
        {
            specialName = null;
            foreach (KeyValuePair<string, SimOutfit> special in mSpecialOutfits)
            {
                if (special.Value.Key == key)
                {
                    specialName = special.Key;
                    return OutfitCategories.Special;
                }
            }
            foreach (KeyValuePair<OutfitCategories, ArrayList> outfits in mOutfits)
            {
                foreach (SimOutfit outfit in outfits.Value)
                {
                    if (outfit.Key == key)
                    {
                        return outfits.Key;
                    }
                }
            }
            return OutfitCategories.None;
        }

        public ArrayList GetOutfits(OutfitCategories category)
        {
            ArrayList outfits;
            return mOutfits.TryGetValue(category, out outfits) ? outfits : new ArrayList();
        }

        public SimOutfit GetOutfit(OutfitCategories category, int index)
        {
            ArrayList outfits = GetOutfits(category);
            return index < outfits.Count ? (SimOutfit)outfits[index] : null;
        }

        public void RemoveOutfits(OutfitCategories category, bool all) { mOutfits.Remove(category); }

        public void RemoveOutfit(OutfitCategories category, int index, bool b)
        {
            ArrayList outfits = GetOutfits(category);
            if (index < outfits.Count)
            {
                outfits.RemoveAt(index);
            }
        }

        /// <summary>The index of the sim's outfit of the key in the category, or -1.</summary>
        public int HasOutfit(OutfitCategories category, ResourceKey key)
        {
            ArrayList outfits = GetOutfits(category);
            for (int i = 0; i < outfits.Count; i++)
            {
                if (((SimOutfit)outfits[i]).Key == key)
                {
                    return i;
                }
            }
            return -1;
        }

        public void AddOutfit(SimOutfit outfit, OutfitCategories category, bool b) { AddOutfit(outfit, category); }

        public void AddOutfit(SimOutfit outfit, OutfitCategories category)
        {
            if (!mOutfits.ContainsKey(category))
            {
                mOutfits[category] = new ArrayList();
            }
            mOutfits[category].Add(outfit);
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

        public int CelebrityLevel;
        public bool IsAlien;
        public readonly OccultManager OccultManager = new OccultManager();

        public static SimDescription Find(ulong id)
        {
            return sAll.Find(delegate(SimDescription d) { return d.SimDescriptionId == id; });
        }

        public static Sim GetCreatedSim(ulong id)
        {
            foreach (Sim sim in Host.World.GetSims())
            {
                if (sim.SimDescription.SimDescriptionId == id)
                {
                    return sim;
                }
            }
            return null;
        }

        public bool Toddler
        {
            get { return Age == CASAgeGenderFlags.Toddler; }
        }

        public bool Baby
        {
            get { return Age == CASAgeGenderFlags.Baby; }
        }

        public bool Teen
        {
            get { return Age == CASAgeGenderFlags.Teen; }
        }

        public bool YoungAdult
        {
            get { return Age == CASAgeGenderFlags.YoungAdult; }
        }

        public bool Adult
        {
            get { return Age == CASAgeGenderFlags.Adult; }
        }

        public bool ToddlerOrAbove
        {
            get { return Age >= CASAgeGenderFlags.Toddler; }
        }

        public bool YoungAdultOrAbove
        {
            get { return Age >= CASAgeGenderFlags.YoungAdult; }
        }

        public bool AdultOrAbove
        {
            get { return Age >= CASAgeGenderFlags.Adult; }
        }

        public bool YoungAdultOrBelow
        {
            get { return Age <= CASAgeGenderFlags.YoungAdult; }
        }

        public bool AdultOrBelow
        {
            get { return Age <= CASAgeGenderFlags.Adult; }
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

    }
}

namespace Sims3.Gameplay.CAS
{
    /// <summary>Who is whose parent or child.</summary>
    public class Genealogy
    {
        private readonly SimDescription mSim;
        public readonly List<Genealogy> Children = new List<Genealogy>();
        public readonly List<Genealogy> Parents = new List<Genealogy>();

        public IMiniSimDescription IMiniSimDescription
        {
            get { return mSim; }
        }

        public Genealogy(SimDescription sim) { mSim = sim; }

        public void AddChild(Genealogy child)
        {
            Children.Add(child);
            child.Parents.Add(this);
            Host.Log("family: " + child.mSim.FullName + " is a child of " + mSim.FullName);
        }
    }

    /// <summary>Makes new sims: a description of the age and gender with a name from the world's lists.</summary>
    public static class Genetics
    {
        public static SimDescription MakeSim(CASAgeGenderFlags age, CASAgeGenderFlags gender, WorldName world, uint seed)
        {
            SimDescription sim = new SimDescription { Age = age, IsFemale = gender == CASAgeGenderFlags.Female };
            sim.FirstName = Sims3.Gameplay.Utilities.SimUtils.GetRandomGivenName(sim.IsMale, world);
            sim.LastName = Sims3.Gameplay.Utilities.SimUtils.GetRandomFamilyName(world);
            return sim;
        }

        /// <summary>Random traits the game would give; the host's new sims get none.</summary>
        public static void AssignRandomTraits(SimDescription sim) { }
    }

    public static class GeneticsPet
    {
        public static SimDescription MakeRandomPet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species)
        {
            SimDescription pet = Genetics.MakeSim(age, gender, WorldName.Home, 0);
            pet.Species = species;
            return pet;
        }

        public static void AssignRandomTraits(SimDescription pet) { }
    }

    /// <summary>The sim's aging through its age stage.</summary>
    public class AgingState
    {
        private readonly SimDescription mSim;

        public AgingState(SimDescription sim) { mSim = sim; }

        /// <summary>The sim's current age stage lasts the days longer.</summary>
        public void ExtendAgingState(float days)
        {
            mSim.AgingYearsSinceLastAgeTransition -= AgingManager.Singleton.SimDaysToAgingYears(days);
            Host.Log("age stage of " + mSim.FullName + " extended by " + days + " days");
        }
    }

    public static class OutfitUtils
    {
        /// <summary>The name of the singed outfit for the sim's age and gender.</summary>
        public static string GetSingedOutfit(Sims3.Gameplay.Actors.Sim sim) { return GetAgePrefix(sim.SimDescription.Age, false) + (sim.IsFemale ? "f" : "m") + "Singed"; }

        /// <summary>The outfit with the uniform laid over it: the uniform's key.</summary>
        public static ResourceKey ApplyUniformToOutfit(SimOutfit outfit, SimOutfit uniform, SimDescription sim, string reason) { return uniform.Key; }

        /// <summary>The prefix of an outfit's name for the age: "a" for an adult, "e" for an elder, ...</summary>
        public static string GetAgePrefix(CASAgeGenderFlags age, bool b)
        {
            switch (age)
            {
                case CASAgeGenderFlags.Elder: return "e";
                case CASAgeGenderFlags.Teen: return "t";
                case CASAgeGenderFlags.Child: return "c";
                case CASAgeGenderFlags.Toddler: return "p";
                case CASAgeGenderFlags.Baby: return "b";
                default: return "a";
            }
        }

        /// <summary>The prefix of an outfit's name for the gender: "f" or "m".</summary>
        public static string GetGenderPrefix(CASAgeGenderFlags gender) { return gender == CASAgeGenderFlags.Female ? "f" : "m"; }

        /// <summary>Makes the outfit of a key from the game's outfit resources.</summary>
        public static bool TryGenerateSimOutfit(ResourceKey key, out SimOutfit outfit)
        {
            outfit = new SimOutfit(key);
            return true;
        }

        /// <summary>Puts a uniform over an outfit: the result is the uniform worn by that sim.</summary>
        public static bool TryApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription sim, string name, out SimOutfit result)
        {
            result = new SimOutfit(uniform.Key);
            return true;
        }

        public static void SetOutfit(SimBuilder builder, SimOutfit outfit, SimDescription sim) { }

        /// <summary>Makes the sim's outfit of the key, in the category.</summary>
        public static SimOutfit CreateOutfitForSim(SimDescription sim, ResourceKey key, OutfitCategories category, bool b)
        {
            SimOutfit outfit = new SimOutfit(key);
            sim.AddOutfit(outfit, category);
            return outfit;
        }
    }
}

namespace Sims3.SimIFace.CAS
{
    using Sims3.SimIFace;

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
        Swimwear,
        Naked,
        Mummy,
        Formal,
        Sleepwear,
        Special,
        Athletic,
        CareerSituation,
        Singed,
        Career,
        MagicGenie,
        Pajamas,
    }

    [System.Flags]
    public enum CASAGSAvailabilityFlags : uint
    {
        None = 0,
        AADog = 0x1,
        AACat = 0x2,
        NoRelNoGrowth = 0x4,
    }

    /// <summary>Builds a sim's model: nothing is drawn, an outfit keeps only its key.</summary>
    public class SimBuilder
    {
        public bool UseCompression;
        public CASAgeGenderFlags Age;

        public void Clear() { }

        public void BuildModel(int lod) { }

        public ResourceKey CacheOutfit(string name) { return new ResourceKey((ulong)name.GetHashCode(), 0, 0); }
    }

    public class SimOutfit
    {
        public ResourceKey Key;

        public SimOutfit(ResourceKey key) { Key = key; }
    }
}
