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
        RainbowTrout,
        BlackGoldfish,
        Green,
        Pink,
        Puffer,
        Sheepshead,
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

    /// <summary>A kind of fish: its ingredient, and the fishing level that catches it.</summary>
    public class FishData
    {
        public Sims3.Gameplay.Objects.FoodObjects.IngredientData IngredientData;
        public int Level;
    }

    /// <summary>A caught fish, named by its kind: an ingredient of the fish's name.</summary>
    public class Fish : Sims3.Gameplay.Objects.FoodObjects.Ingredient
    {
        public FishType Type;

        /// <summary>The kinds of fish, each sold in the shops as an ingredient of its name.</summary>
        public static readonly System.Collections.Generic.Dictionary<FishType, FishData> sFishData = MakeFishData();

        private static System.Collections.Generic.Dictionary<FishType, FishData> MakeFishData()
        {
            System.Collections.Generic.Dictionary<FishType, FishData> data = new System.Collections.Generic.Dictionary<FishType, FishData>();
            foreach (FishType type in Enum.GetValues(typeof(FishType)))
            {
                if (type != FishType.Invalid)
                {
                    Sims3.Gameplay.Objects.FoodObjects.IngredientData ingredient;
                    if (!Sims3.Gameplay.Objects.FoodObjects.IngredientData.NameToDataMap.TryGetValue(type.ToString(), out ingredient))
                    {
                        ingredient = new Sims3.Gameplay.Objects.FoodObjects.IngredientData { Key = type.ToString(), Type = "Fish" };
                    }
                    data[type] = new FishData { IngredientData = ingredient };
                }
            }
            return data;
        }

        /// <summary>A fish of the kind, caught for the sim.</summary>
        public static Fish CreateFishOfRandomWeight(FishType type, Sims3.Gameplay.CAS.SimDescription fisher) { return (Fish)Create(sFishData[type].IngredientData); }

        public EffectSize EffectSize
        {
            get { return EffectSize.Small; }
        }

        /// <summary>Catches a fish of the kind: the sim reacts well, with nothing to say.</summary>
        public static Fish CreateFish(FishType type, Sim actor, Sims3.Gameplay.Skills.Fishing skill, IFishBait bait, out int reaction, out string reelSpeech)
        {
            reaction = 1;
            reelSpeech = null;
            return (Fish)Create(sFishData[type].IngredientData);
        }

        public void UpdateVisualState(CatHuntingComponent.CatHuntingModelState state) { }
    }
}
