// Part of the game stand-in: Sims3.Gameplay.ObjectComponents.
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.ObjectComponents
{
    public abstract class ObjectComponent
    {
        protected ObjectComponent() { }

        protected ObjectComponent(GameObject owner) { Owner = owner; }

        public GameObject Owner { get; private set; }
    }

    /// <summary>Breakage and repair: an object breaks by chance after use, and a repair
    /// finishes when its timed stage is complete.</summary>
    public class RepairableComponent : ObjectComponent
    {
        public enum RepairableType
        {
            Electronic,
        }

        public class Tuning
        {
            [Tunable] public float BreakageChance = 5f;
            [Tunable] public float RepairMinutes = 30f;
        }

        private readonly Tuning mTuning;
        private bool mBroken;

        protected RepairableComponent() { }

        public RepairableComponent(GameObject owner, RepairableType type, Tuning tuning) : base(owner)
        {
            mTuning = tuning ?? new Tuning();
        }

        public bool Broken
        {
            get { return mBroken; }
        }

        public void UpdateBreakage(Sim actor)
        {
            if (!mBroken && RandomUtil.RandomChance(mTuning.BreakageChance))
            {
                BreakObject(actor);
            }
        }

        public void BreakObject() { BreakObject(null); }

        private void BreakObject(Sim actor)
        {
            if (mBroken)
            {
                return;
            }
            mBroken = true;
            Host.Log(Owner + " broke");
            OnBroken(actor, true);
        }

        protected virtual void OnBroken(Sim actor, bool startFx) { }

        protected virtual void OnRepaired(IActor actor) { }

        public void ConfigureStages(InteractionInstance interaction)
        {
            interaction.Stages = new List<Stage>(new Stage[] { new TimedStage("Repair", mTuning.RepairMinutes, false, true, true) });
        }

        public bool StartRepair(InteractionInstance interaction)
        {
            interaction.StartStages();
            return true;
        }

        /// <summary>Ends a repair: the object works again once its stages are complete.</summary>
        public void StopRepair(Sim actor)
        {
            InteractionInstance current = actor.CurrentInteraction;
            if (mBroken && current != null && current.StagesComplete)
            {
                mBroken = false;
                Host.Log(Owner + " repaired by " + actor.FullName);
                OnRepaired(actor);
            }
        }
    }
}
