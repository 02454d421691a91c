// Part of the game stand-in: Sims3.Gameplay.Skills (a sim's skills and their levels).
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using StandIn;

namespace Sims3.Gameplay.Skills
{
    public enum SkillNames : ulong
    {
        None = 0,
        Athletic = 0x10,
    }

    public class Skill
    {
        public SkillNames Guid;
        public int SkillLevel;
    }

    public class SkillManager
    {
        private readonly Sim mOwner;
        private readonly Dictionary<SkillNames, Skill> mSkills = new Dictionary<SkillNames, Skill>();

        public SkillManager(Sim owner) { mOwner = owner; }

        public Skill AddElement(SkillNames name)
        {
            Skill skill;
            if (!mSkills.TryGetValue(name, out skill))
            {
                mSkills[name] = skill = new Skill { Guid = name };
                Host.Log("skill added: " + name + " to " + mOwner.FullName);
            }
            return skill;
        }

        public Skill GetElement(SkillNames name)
        {
            Skill skill;
            return mSkills.TryGetValue(name, out skill) ? skill : null;
        }

        /// <summary>The skill's level, or -1 when the sim has not the skill.</summary>
        public int GetSkillLevel(SkillNames name)
        {
            Skill skill = GetElement(name);
            return skill != null ? skill.SkillLevel : -1;
        }
    }
}
