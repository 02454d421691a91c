// Part of the game stand-in: Sims3.Gameplay.Objects.Beds (what a bed gives the objects that sleep).
using System.Collections.Generic;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Beds
{
    /// <summary>Sleeping until rested: a timed stage of the length of a night's sleep.</summary>
    public class SleepStage : TimedStage
    {
        public SleepStage(string name, float minutes) : base(name, minutes, false, true, true) { }

        public void UpdateOversleepTime() { }
    }

    /// <summary>A bed that a sim sleeps in.</summary>
    public interface IBed
    {
    }

    /// <summary>The game's loft bed, with a bunk above.</summary>
    public class LoftBed : Sims3.Gameplay.Abstracts.GameObject, IBed
    {
    }

    /// <summary>The upper bunk's slot and footprint.</summary>
    public static class BunkBedContainer
    {
        public const Slot kSlotContainmentUpper = (Slot)0xA4;
        public const uint kFootprintBunkBed = 0xA5;
    }

    public class Bed
    {
        /// <summary>How long a sim sleeps until rested, in sim-minutes.</summary>
        public static float kSleepMinutes = 480f;

        public static class BedUseSlot
        {
            public const Slot NW_BOTTOM = (Slot)0xA1;
            public const Slot NE_BOTTOM = (Slot)0xA2;
        }

        public static class BedContainmentSlots
        {
            public const Slot Sheet_5x6 = (Slot)0xA3;
        }

        public static void ConfigureSleepingInteractionStages(InteractionInstance interaction, string wellRestedName, string sleepName)
        {
            interaction.Stages = new List<Stage>(new Stage[] { new SleepStage(sleepName, kSleepMinutes) });
        }
    }
}
