// Part of the game stand-in: Sims3.Gameplay.ActorSystems (buffs, traits, reactions).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using StandIn;

namespace Sims3.Gameplay.ActorSystems
{
    public enum BuffNames : ulong
    {
        Undefined = 0,
    }

    public enum Origin : ulong
    {
        None = 0,
        FromTriedToRepairMachine = 0x100,
        FromTriedToRepairMachineAndFailed = 0x101,
    }

    public enum TraitNames : ulong
    {
        Unknown = 0,
        Unlucky = 0x10,
        MustachioedNPC = 0x11,
    }

    public enum ReactionTypes
    {
        None,
        Disgusted,
    }

    public enum ReactionSpeed
    {
        Immediate,
        NowOrLater,
    }

    /// <summary>A sim's buffs; a paused buff stays until it is unpaused.</summary>
    public class BuffManager
    {
        private readonly Sim mOwner;
        private readonly Dictionary<BuffNames, Origin> mBuffs = new Dictionary<BuffNames, Origin>();
        private readonly HashSet<BuffNames> mPaused = new HashSet<BuffNames>();

        public BuffManager(Sim owner) { mOwner = owner; }

        public bool AddElement(BuffNames buff, Origin origin)
        {
            bool added = !mBuffs.ContainsKey(buff);
            mBuffs[buff] = origin;
            Host.Log("buff " + (added ? "added" : "renewed") + ": " + Host.Name(buff) + " on " + mOwner.FullName);
            return true;
        }

        public bool AddElement(ulong buffGuid, Origin origin) { return AddElement((BuffNames)buffGuid, origin); }

        public void AddElementPaused(BuffNames buff, Origin origin)
        {
            AddElement(buff, origin);
            mPaused.Add(buff);
        }

        public void UnpauseBuff(BuffNames buff) { mPaused.Remove(buff); }

        public bool HasElement(BuffNames buff) { return mBuffs.ContainsKey(buff); }

        public bool RemoveElement(BuffNames buff)
        {
            mPaused.Remove(buff);
            if (!mBuffs.Remove(buff))
            {
                return false;
            }
            Host.Log("buff removed: " + Host.Name(buff) + " from " + mOwner.FullName);
            return true;
        }
    }

    public class TraitManager
    {
        private readonly HashSet<TraitNames> mTraits = new HashSet<TraitNames>();

        public bool HasElement(TraitNames trait) { return mTraits.Contains(trait); }

        public bool AddElement(TraitNames trait) { return mTraits.Add(trait); }
    }

    public class BuffMustachioedNPC
    {
        public const ulong kBuffMustachioedNPC = 0x1001;
    }

    public class BuffBotZappedByElectrician
    {
        public const BuffNames kBuffBotZappedByElectricianGuid = (BuffNames)0x1002;
    }

    public class BuffSinged
    {
        public const BuffNames kHasElectricBuffKey = (BuffNames)0x1003;

        public static void SingeViaInteraction(InteractionInstance interaction, Origin origin)
        {
            interaction.InstanceActor.BuffManager.AddElement(kHasElectricBuffKey, origin);
        }
    }
}
