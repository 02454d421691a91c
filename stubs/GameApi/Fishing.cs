// Part of the game stand-in: Sims3.Gameplay.Objects.Fishing (fish and what is caught).
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Objects.Fishing
{
    public enum FishType
    {
        Invalid,
        EPSharkFathomStealthHunter,
        FanBetta,
        BlueTang,
        Clownfish,
        Crab,
        Guppy,
        Neon,
        Osteo,
        Pilchard,
        Stone,
        Tetra,
        Carp,
        Salmon,
        Koi,
        Shark,
        Tennis,
        Bubble,
        Flashlight,
        Rain,
        Flower,
        Hypno,
        Treasure,
    }

    public enum EffectSize
    {
        Small,
        Medium,
        Large,
    }

    [Flags]
    public enum WaterTypes
    {
        None = 0,
        River = 0x1,
        Pond = 0x2,
        Ocean = 0x4,
    }

    public interface IFishBait
    {
    }

    /// <summary>A caught fish, named by its kind.</summary>
    public class Fish : GameObject
    {
        public FishType Type;

        public EffectSize EffectSize
        {
            get { return EffectSize.Small; }
        }

        /// <summary>Catches a fish of the kind: the sim reacts well, with nothing to say.</summary>
        public static Fish CreateFish(FishType type, Sim actor, Sims3.Gameplay.Skills.Fishing skill, IFishBait bait, out int reaction, out string reelSpeech)
        {
            reaction = 1;
            reelSpeech = null;
            return new Fish { Type = type, ObjectInstanceName = type.ToString() };
        }

        public void UpdateVisualState(CatHuntingComponent.CatHuntingModelState state) { }
    }
}
