// Part of the game stand-in: Sims3.Gameplay.Core (random draws, lots, households).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using StandIn;

namespace Sims3.Gameplay.Core
{
    /// <summary>Draws from the one System.Random that the host seeds.</summary>
    public static class RandomUtil
    {
        public static bool RandomChance(float percent) { return Host.Random.NextDouble() * 100.0 < percent; }

        public static bool RandomChance01(float chance) { return Host.Random.NextDouble() < chance; }
    }

    public class Lot
    {
        public readonly List<GameObject> Objects = new List<GameObject>();
    }

    public class Household
    {
        public readonly List<Sim> Sims = new List<Sim>();
        private int mFamilyFunds;

        public int FamilyFunds
        {
            get { return mFamilyFunds; }
            set { mFamilyFunds = value; }
        }

        public void ModifyFamilyFunds(int delta)
        {
            mFamilyFunds += delta;
            Host.Log("funds: " + (delta >= 0 ? "+" : "") + delta + " (now " + mFamilyFunds + ")");
        }
    }
}
