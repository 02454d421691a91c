// Part of the game stand-in: Sims3.Gameplay.Actors (the sim).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;
using StandIn;

namespace Sims3.Gameplay.Actors
{
    [Flags]
    public enum ExitReason
    {
        None = 0,
        Finished = 0x1,
        StageComplete = 0x2,
        UserCanceled = 0x4,
        Canceled = 0x8,
        Default = Finished | StageComplete | UserCanceled | Canceled,
    }

    public interface IOutfitChangeInteraction
    {
    }

    public class Sim : GameObject, IActor
    {
        public class SwitchOutfitHelper
        {
            public void Dispose() { }
        }

        public readonly List<InteractionInstance> InteractionQueue = new List<InteractionInstance>();
        public ExitReason ExitReasons;

        public Sim(SimDescription description, Household household)
        {
            SimDescription = description;
            Household = household;
            BuffManager = new BuffManager(this);
            TraitManager = new TraitManager();
            SkillManager = new SkillManager(this);
        }

        public SimDescription SimDescription { get; private set; }
        public Household Household { get; private set; }
        public BuffManager BuffManager { get; private set; }
        public TraitManager TraitManager { get; private set; }
        public SkillManager SkillManager { get; private set; }

        public InteractionInstance CurrentInteraction
        {
            get { return InteractionQueue.Count > 0 ? InteractionQueue[0] : null; }
        }

        public string FullName
        {
            get { return SimDescription.FullName; }
        }

        public bool IsFemale
        {
            get { return SimDescription.IsFemale; }
        }

        public int FamilyFunds
        {
            get { return Household.FamilyFunds; }
        }

        public void ModifyFunds(int delta) { Household.ModifyFamilyFunds(delta); }

        public bool HasTrait(TraitNames trait) { return TraitManager.HasElement(trait); }

        public void AddExitReason(ExitReason reason) { ExitReasons |= reason; }

        public bool HasExitReason(ExitReason reason) { return (ExitReasons & reason) != ExitReason.None; }

        /// <summary>Routing succeeds at once; the check fails while another sim uses the target.</summary>
        public bool RouteToSlotAndCheckInUse(IGameObject target, Slot slot)
        {
            GameObject obj = target as GameObject;
            return obj == null || obj.ActorsUsingMe.TrueForAll(delegate(Sim s) { return s == this; });
        }

        public void ShowTNSIfSelectable(string text, StyledNotification.NotificationStyle style, ObjectGuid customIcon, ObjectGuid objectId)
        {
            StyledNotification.Show(new StyledNotification.Format(text, style));
        }

        public void ShowTNSIfSelectable(string text, StyledNotification.NotificationStyle style)
        {
            StyledNotification.Show(new StyledNotification.Format(text, style));
        }

        public void PlayReaction(ReactionTypes reaction, IGameObject target, ReactionSpeed speed) { }

        public void Kill(SimDescription.DeathType deathType)
        {
            SimDescription.Dead = true;
            Host.Log(FullName + " died: " + deathType);
        }

        public override string ToString() { return FullName; }
    }
}
