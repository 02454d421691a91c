/*
 * Links a pet feeding station's repair state to its effects and feeder alarm; breaking starts
 * broken effects and updates the alarm with false, repairing stops the effects, and both also run
 * base repair handling.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay;

namespace Sims3.Store.Objects
{
    public class PetFeedingStationRepairable : RepairableComponent
    {
        #region Constructors
        private PetFeedingStationRepairable()
        {
        }

        /// <summary>
        /// The station passed in becomes Owner, which both overrides cast back to
        /// PetFeedingStation.
        /// </summary>
        public PetFeedingStationRepairable(PetFeedingStation feedingStation,
            RepairableType type, Tuning tuning)
            : base(feedingStation, type, tuning)
        {
        }
        #endregion

        #region Methods
        protected override void OnBroken(Sim actor, bool startFx)
        {
            PetFeedingStation feedingStation = Owner as PetFeedingStation;

            feedingStation.StartBrokenEffects();
            // OnRepaired makes no matching alarm call.
            feedingStation.UpdateAutomationFeederAlarm(false);
            
            base.OnBroken(actor, startFx);
        }

        protected override void OnRepaired(IActor actor)
        {
            // Base handling runs before the effects stop, the reverse of OnBroken's order.
            base.OnRepaired(actor);

            PetFeedingStation feedingStation = Owner as PetFeedingStation;

            feedingStation.StopBrokenEffects();
        }
        #endregion
    }
}
