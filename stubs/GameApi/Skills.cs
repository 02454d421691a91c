// Part of the game stand-in: Sims3.Gameplay.Skills (a sim's skills, their points and levels).
// A skill id that the plug-in's data registers gets its own class; any other a plain Skill.
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using StandIn;

namespace Sims3.Gameplay.Skills
{
    public enum SkillNames : ulong
    {
        None = 0,
        Athletic = 0x10,
        Mechanical = 0x11,
        Computer = 0x12,
        Gambling = 0x13,
        Fairy = 0x19,
        Handiness = 0x15,
        /// <summary>The video game skill, that the files also name by its number, 20.</summary>
        VideoGaming = 0x14,
        VideoGame = VideoGaming,
        Fishing = 0x17,
        Logic = 0x18,
        Charisma = 0x1A,
        Cooking = 0x1B,
        Dancing = 0x1C,
        FaeRiding = 0x1D,
        FairyKindness = 0x1E,
        FairyMischief = 0x1F,
        Gardening = 0x20,
        Herbalism = 0x21,
        Piano = 0x22,
        Programming = 0x23,
        Render = 0x24,
        Slackbottery = 0x25,
        ToddlerLanguages = 0x26,
        VampireLore = 0x27,
        Painting = 0x28,
        Ballet = 0x29,
        Exercise = 0x2A,
        Fortune = 0x2B,
        ExpressOccult = 0x2C,
        ClubDancing = 0x2D,
        Dance = 0x2E,
        Consignment = 0x2F,
        TalkingToddler = 0x30,
        BabyWalking = 0x31,
        PotsAndPans = 0x32,
        Shooting = 0x33,
        Guitar = 0x34,
        Writing = 0x35,
        Spellcasting = 0x36,
        Fitness = 0x37,
        Focus = 0x38,
        Handy = 0x39,
        Toddler = 0x3A,
    }

    public class Handiness : Skill
    {
        /// <summary>How long an upgrade takes, in sim-minutes.</summary>
        public class UpgradeTuning
        {
            [Tunable] public float UpgradeMinutes = 30f;
        }

        public static float kMinutesPerTinkerDiceRoll = 10f;
        public static float kPointsPerTinkerDiceRoll = 100f;

        public Handiness(SkillNames guid) : base(guid) { }

        /// <summary>An upgrade gone badly wrong shocks the sim: traced.</summary>
        public void SimShockedByUpgrade(Sims3.Gameplay.Interfaces.IGameObject obj) { Host.Log(SkillOwner.FullName + " shocked by " + obj); }
    }

    public class Fishing : Skill
    {
        public Sims3.Gameplay.Objects.Fishing.WaterTypes TypesOfWaterFishedIn;
        public object mBaitInfo;

        public Fishing(SkillNames guid) : base(guid) { }

    }

    public interface ITrackedStat
    {
        string Description { get; }
    }

    public static class InventingSkill
    {
        /// <summary>Whether an invention is blowing the object up; the host's sims invent none.</summary>
        public static bool IsBeingDetonated(Sims3.Gameplay.Abstracts.GameObject obj) { return false; }
    }

    public class Skill
    {
        public int GetSkillLevelParameterForJazzGraph() { return SkillLevel; }

        /// <summary>The skill's data that is not saved: its top level.</summary>
        public class SkillData
        {
            public int MaxSkillLevel = kMaxSkillLevel;
        }

        public SkillData NonPersistableData
        {
            get { return new SkillData(); }
        }

        public const float kPointsPerLevel = 1000f;
        public const int kMaxSkillLevel = 10;
        public SkillNames Guid;
        public SimDescription mSkillOwner;

        public SimDescription SkillOwner
        {
            get { return mSkillOwner; }
            set { mSkillOwner = value; }
        }
        public int SkillLevel;
        public float SkillPoints;

        protected Skill() { }

        public Skill(SkillNames guid) { Guid = guid; }

        public string Name
        {
            get { return Enum.IsDefined(typeof(SkillNames), Guid) ? Guid.ToString() : GetType().Name; }
        }

        public virtual List<ITrackedStat> TrackedStats
        {
            get { return null; }
        }

        public virtual void CreateSkillJournalInfo() { }

        public virtual uint GetSkillHash() { return (uint)Guid; }

        public virtual bool ExportContent(IPropertyStreamWriter writer) { return true; }

        public virtual bool ImportContent(IPropertyStreamReader reader) { return true; }

        public virtual void MergeTravelData(Skill skill) { }

        public virtual void SkillLeveledUp() { }

        /// <summary>The sim's own copy of this skill.</summary>
        public virtual Skill Clone(SimDescription owner)
        {
            Skill skill = (Skill)MemberwiseClone();
            skill.SkillOwner = owner;
            return skill;
        }

        public bool ReachedMaxLevel() { return SkillLevel >= kMaxSkillLevel; }

        /// <summary>The skill's name as the player reads it.</summary>
        public static string GetLocalizedSkillName(SkillNames name, Sims3.UI.CAS.ISimDescription sim) { return name.ToString(); }

        public int MaxSkillLevel
        {
            get { return kMaxSkillLevel; }
        }

        /// <summary>The share of the way to the next level.</summary>
        public float Progress
        {
            get { return (SkillPoints - SkillLevel * kPointsPerLevel) / kPointsPerLevel; }
        }

        public ResourceKey IconKey
        {
            get { return new ResourceKey((ulong)Guid, 0x2F7D0004u, 0u); }
        }

        /// <summary>Moves the skill on by the share of a level.</summary>
        public void ChangeSkillProgress(float levels) { AddPoints(levels * kPointsPerLevel); }

        /// <summary>Adds the points that the next level still takes.</summary>
        public void ForceGainPointsForLevelUp() { AddPoints(PointsForNextLevel[SkillLevel] - SkillPoints); }

        /// <summary>The points a level takes to reach, by level: kPointsPerLevel each.</summary>
        public float[] PointsForNextLevel
        {
            get
            {
                float[] points = new float[kMaxSkillLevel + 1];
                for (int i = 0; i <= kMaxSkillLevel; i++)
                {
                    points[i] = (i + 1) * kPointsPerLevel;
                }
                return points;
            }
        }

        /// <summary>Whether something keeps the skill from its next level; nothing does here.</summary>
        public bool GatedFromLevelingUp
        {
            get { return false; }
        }

        public static float SkillLevelBumpMultiplierForFairies = 2f;

        public bool IsFairySkill() { return Guid == SkillNames.FaeRiding || Guid == SkillNames.FairyKindness || Guid == SkillNames.FairyMischief; }

        public void PlayLevelUpSting(bool maxLevel) { }

        public void ShowTNSWindow(string text)
        {
            StyledNotification.Show(new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessagePositive));
        }

        public void AddPoints(float points, bool b) { AddPoints(points); }

        /// <summary>Adds points; each kPointsPerLevel points make a level, up to the maximum.</summary>
        public void AddPoints(float points)
        {
            SkillPoints += points;
            Host.Log("skill points: " + Name + " +" + points + " for " + SkillOwner.FullName + " (" + SkillPoints + ")");
            while (SkillLevel < kMaxSkillLevel && SkillPoints >= (SkillLevel + 1) * kPointsPerLevel)
            {
                SkillLevel++;
                Host.Log("skill " + Name + " of " + SkillOwner.FullName + " rose to level " + SkillLevel);
                SkillLeveledUp();
            }
        }
    }

    /// <summary>The game's consignment skill: the seller's reputation and lifetime sales.</summary>
    public class Consignment : Skill
    {
        public float Reputation;
        public bool OppReputationLifetimeOpportunityCompleted;
        public bool OppItemsSoldLifetimeOpportunityCompleted;
        public bool OppMoneyMadeLifetimeOpportunityCompleted;

        public Consignment(SkillNames guid) : base(guid) { }

        public void TrackReputationChange(float delta) { Reputation += delta; }

        public void TrackConsignmentSale(Sims3.Gameplay.Interfaces.IGameObject obj, int value, float reputation)
        {
            Reputation += reputation;
            Host.Log("consignment sold: " + obj + " for " + value);
        }

        public void TrackConsignmentReturn() { }
    }

    /// <summary>The spellcasting skill: the alchemy recipes that the caster knows.</summary>
    public class SpellcraftSkill : Skill
    {
        public SpellcraftSkill(SkillNames guid) : base(guid) { }

        public readonly List<Sims3.Gameplay.Objects.Alchemy.AlchemyRecipe> KnownAlchemyRecipes = new List<Sims3.Gameplay.Objects.Alchemy.AlchemyRecipe>();
    }

    public class Cooking : Skill
    {
        /// <summary>The amazing meal buff of a meal cooked well: its mood and its minutes.</summary>
        public static class AmazingMealBuffTuning
        {
            public static int kBuffThreshold = 30;
            public static float kBuffDuration = 240f;
        }

        public Cooking(SkillNames guid) : base(guid) { }

        /// <summary>The keys of the recipes that the cook knows.</summary>
        public readonly List<string> KnownRecipes = new List<string>();

        public void AddRecipe(Sims3.Gameplay.Objects.FoodObjects.Recipe recipe)
        {
            KnownRecipes.Add(recipe.Key);
            Host.Log(SkillOwner.FullName + " learns " + recipe.Key);
        }
    }

    /// <summary>The game's Athletic skill, which also counts the hours spent building strength.</summary>
    public class Athletic : Skill
    {
        public float StrengthHours;

        public Athletic(SkillNames guid) : base(guid) { }

        /// <summary>Whether the sim has met the skill's body builder challenge: none here has.</summary>
        public bool IsBodyBuilder() { return false; }

        /// <summary>Whether the sim has met the skill's fitness nut challenge: none here has.</summary>
        public bool IsFitnessNut() { return false; }

        public float CardioHours;

        public void AddCardioTime(float hours)
        {
            CardioHours += hours;
            Host.Log("athletic cardio time: +" + hours + " h for " + SkillOwner.FullName);
        }

        public delegate void HygienePauseCallback();

        public delegate void HygieneResumeCallback();

        /// <summary>The workout's tones that the player may pick: good pacing tires slower, a
        /// quick burst faster.</summary>
        public class GoodPacingTone : Sims3.Gameplay.Interactions.Tone
        {
        }

        public class QuickBurstTone : Sims3.Gameplay.Interactions.Tone
        {
        }

        public static float GoodPacingFatigueMultiplier = 0.5f;
        public static float QuickBurstFatigueDelta = 10f;

        public void AddStrengthTime(float hours)
        {
            StrengthHours += hours;
            Host.Log("athletic strength time: +" + hours + " h for " + SkillOwner.FullName);
        }
    }

    public class SkillManager
    {
        /// <summary>The class of each skill: the game's own, and those that the plug-in's data names.</summary>
        private static readonly Dictionary<SkillNames, Type> sSkillTypes = new Dictionary<SkillNames, Type>
        {
            { SkillNames.Handiness, typeof(Handiness) },
            { SkillNames.Fishing, typeof(Fishing) },
            { SkillNames.Athletic, typeof(Athletic) },
            { SkillNames.Cooking, typeof(Cooking) },
            { SkillNames.Consignment, typeof(Consignment) },
        };
        private readonly SimDescription mOwner;
        private readonly Dictionary<SkillNames, Skill> mSkills = new Dictionary<SkillNames, Skill>();

        public SkillManager(SimDescription owner) { mOwner = owner; }

        /// <summary>The sim's level of the skill as the animations take it: 0 without the skill.</summary>
        public int GetSkillLevelParameterForJazzGraph(SkillNames name)
        {
            Skill skill = GetElement(name);
            return skill == null ? 0 : skill.GetSkillLevelParameterForJazzGraph();
        }

        private readonly Dictionary<SkillNames, float> mGainModifiers = new Dictionary<SkillNames, float>();

        /// <summary>Raises how fast the sim gains the skill, as a trainer does; traced.</summary>
        public void AddToSkillGainModifier(SkillNames name, float delta)
        {
            float modifier;
            mGainModifiers.TryGetValue(name, out modifier);
            mGainModifiers[name] = modifier + delta;
            Host.Log("skill gain: " + name + " of " + mOwner.FullName + " x" + (1f + modifier + delta));
        }

        public void SubtractFromSkillGainModifier(SkillNames name, float delta) { AddToSkillGainModifier(name, -delta); }

        /// <summary>The class that the game builds for a skill id, as the plug-in's data names it.</summary>
        public static void Register(SkillNames name, Type type) { sSkillTypes[name] = type; }

        public Skill AddElement(SkillNames name)
        {
            Skill skill;
            if (!mSkills.TryGetValue(name, out skill))
            {
                // The game gives a sim its own copy of the skill's master.
                skill = GetStaticSkill(name).Clone(mOwner);
                mSkills[name] = skill;
                Host.Log("skill added: " + skill.Name + " to " + mOwner.FullName);
            }
            return skill;
        }

        /// <summary>The skill's master, of its class.</summary>
        public static Skill GetStaticSkill(SkillNames name)
        {
            Type type;
            return sSkillTypes.TryGetValue(name, out type)
                ? (Skill)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { name }, null)
                : new Skill(name);
        }

        /// <summary>The sim-minutes that the next level takes at the rate, in points an hour.</summary>
        public float TimeToGainLevel(SkillNames name, float pointsPerHour)
        {
            Skill skill = AddElement(name);
            return (skill.PointsForNextLevel[skill.SkillLevel] - skill.SkillPoints) / pointsPerHour * 60f;
        }

        public Skill GetElement(ulong name) { return GetElement((SkillNames)name); }

        public Skill GetElement(SkillNames name)
        {
            Skill skill;
            return mSkills.TryGetValue(name, out skill) ? skill : null;
        }

        public T GetSkill<T>(SkillNames name) where T : Skill
        {
            return GetElement(name) as T;
        }

        public bool HasElement(SkillNames name) { return mSkills.ContainsKey(name); }

        public bool HasElement(ulong name) { return HasElement((SkillNames)name); }

        /// <summary>Whether the skill is kept from the player's view: None is the only one.</summary>
        public bool IsHiddenSkill(SkillNames name) { return name == SkillNames.None; }

        /// <summary>Whether the sim may learn the skill: a fairy skill needs a fairy.</summary>
        public static bool SimCanLearnSkill(SkillNames name, SimDescription sim)
        {
            return sim.IsFairy || (name != SkillNames.FaeRiding && name != SkillNames.FairyKindness && name != SkillNames.FairyMischief);
        }

        /// <summary>The skill's level, or -1 when the sim has not the skill.</summary>
        public int GetSkillLevel(SkillNames name)
        {
            Skill skill = GetElement(name);
            return skill != null ? skill.SkillLevel : -1;
        }

        public void AddSkillPoints(SkillNames name, float points)
        {
            AddElement(name).AddPoints(points);
        }

        public void RemoveDesire(Sim sim, SkillNames name) { }

        private readonly Dictionary<SkillNames, KeyValuePair<float, long>> mGains = new Dictionary<SkillNames, KeyValuePair<float, long>>();

        /// <summary>Starts gaining the skill at the rate, in points per sim-minute.</summary>
        public void StartGainAndAddSkillIfNeeded(SkillNames name, float rate)
        {
            AddElement(name);
            mGains[name] = new KeyValuePair<float, long>(rate, Host.Scheduler.Now);
        }

        public void StopSkillGain(SkillNames name)
        {
            KeyValuePair<float, long> gain;
            if (mGains.TryGetValue(name, out gain))
            {
                mGains.Remove(name);
                AddSkillPoints(name, gain.Key * SimClock.ConvertFromTicks(Host.Scheduler.Now - gain.Value, TimeUnit.Minutes));
            }
        }
    }
}
