// Part of the game stand-in: Sims3.Gameplay.ActorSystems (buffs, traits, reactions).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.ActorSystems
{
    public enum BuffNames : ulong
    {
        Undefined = 0,
        Proud = 0x20,
        Lucky = 0x21,
        Unlucky = 0x22,
        BombedGoneNegative = 0x23,
        MusicCareer = 0x24,
        AmbitiousAlmostReadyToAdvanceSkill = 0x25,
        FootMassageChairBrokenByPlayer = 0x26,
        DislikeTheHilda = 0x27,
        FootMassageChairQuickMassage = 0x28,
        FootMassageChairDeluxeMassage = 0x29,
        RobotHandymanRepairFailure = 0x2A,
        Singed = 0x2B,
        FootMassageChair = 0x2C,
        Napping = 0x2D,
        FeelingGuilty = 0x2E,
        RobotRefurbishFailure = 0x2F,
        Electrocuted = 0x30,
        FearOfElectricity = 0x31,
        CreepyBiohazardToiletUser = 0x32,
        HadNoHandWashingOpportunity = 0x33,
        AumuseBeingWatched = 0x34,
        GotToBed = 0x35,
        TasteOfHaK = 0x36,
        Klutzy = 0x37,
        RobotBadFix = 0x38,
        Sabotaged = 0x39,
        Milked = 0x3A,
        Drooled = 0x3B,
        KissingFrog = 0x3C,
        FirstKiss = 0x3D,
        Falling = 0x3E,
        Pampered = 0x3F,
        GotWet = 0x40,
        ShopShamePurchase = 0x41,
        /// <summary>The store's own buff, under its id in the plug-in's data.</summary>
        BBArcade_OnFire = 11132721365296021537,
        /// <summary>The store's Here Comes the Sun buff, under its id in the plug-in's data.</summary>
        HappyMagic = 0x9A3E30B66742912C,
        CantStand = 0x42,
        Cleansed = 0x43,
        ColdShower = 0x44,
        DaredevilPerforming = 0x45,
        DaredevilPerforming_CompleteStunt = 0x46,
        EnvironmentallyConscious = 0x47,
        Exhilarated = 0x48,
        ExhileratingShower = 0x49,
        Muddy = 0x4A,
        OccupiedWithEnvironmentallyConscious = 0x4B,
        OnFire = 0x4C,
        PerformanceSinging = 0x4D,
        SingedElectricity = 0x4E,
        Soggy = 0x4F,
        WetMummy = 0x50,
        TooTired = 0x51,
        AthleticUp = 0x52,
        ExerciseMoteOne = 0x53,
        Fatigued = 0x54,
        Nauseous = 0x55,
        Unicorn_UnicornInfected = 0x56,
        Unicorn_Vampire = 0x57,
        Zombied = 0x58,
        ZombifyCured = 0x59,
        CantStandArt = 0x5A,
        Fascinated = 0x5B,
        RottenEggSmell = 0x5C,
        Chagrined = 0x5D,
        LuckyAtGames = 0x5E,
        Shocked = 0x5F,
        UnluckyAtGames = 0x60,
        WetnessShock = 0x61,
        HadBadPokerRun = 0x62,
        HadGoodPokerRun = 0x63,
        Open_Curcuit = 0x64,
        NeedsChange = 0x65,
        Balance = 0x66,
        Coordination = 0x67,
        JustExercised = 0x68,
        CoffeeHigh = 0x69,
        JustSlurpedCoffeeFavor = 0x6A,
        SpoiledFlavor = 0x6B,
        NotVegetarian = 0x6C,
        AmazingMeal = 0x6D,
        Bored = 0x6E,
        GarlicBreath = 0x6F,
        Uncomfortable = 0x70,
        Uneasy = 0x71,
        AfraidDebuff = 0x72,
        AntiTVDebuff = 0x73,
        NightOwlBonus = 0x74,
        NoFunTraitDebuff = 0x75,
        FortunesBlessing = 0x76,
        AerieasForecast_Badluck_small = 0x77,
        OccultWerewolfSecondStageOfTransformation = 0x78,
        Buff_FirstKiss = 0x79,
        FreshlyLaundered = 0x7A,
        HasRabies = 0x7B,
        HauntingClothesBuff = 0x7C,
        LycanTrained = 0x7D,
        NoodlyArm = 0x7E,
        PottyTrained = 0x7F,
        Rabid = 0x80,
        Vampire = 0x81,
        Ambitiousness = 0x82,
        Daredevil = 0x83,
        FeelingClever = 0x84,
        GotGoodDeal = 0x85,
        GotRippedOff = 0x86,
        MadeAGoodSale = 0x87,
        Hungry = 0x88,
        Lonely = 0x89,
        Grungy = 0x8A,
        Queasy = 0x8B,
        Poisoning = 0x8C,
        Starvation = 0x8D,
        EliteSkillTraitAnxiety = 0x8E,
        EnjoyingTheMusic = 0x8F,
        Tired = 0x90,
        Pumped = 0x91,
        RanThroughRoutineMachine = 0x92,
        UVBlocked = 0x93,
        DreamscapeGood1 = 0x94,
        DreamscapeGood2 = 0x95,
        DreamscapeBad = 0x96,
        ClaustrophobicManic = 0x97,
        SpaceRomance = 0x98,
        ClAngerButton = 0x99,
        RefreshedStore = 11132721365296021528,
        Sore = 0x9B,
        Sleepy = 0x9C,
        NervousSpeakerAudio = 0x9D,
        Asleep = 0x9E,
        BeingKissed = 0x9F,
        Chicken = 0xA0,
        CreepedOut = 0xA1,
        Embarrassed = 0xA2,
        Energized = 0xA3,
        Flustered = 0xA4,
        HypnotizeSelfSickness = 0xA5,
        HypnotizeSelfWakeRefreshedSimBuff = 0xA6,
        /// <summary>The hypnotizer's hypnotized buff: the store's own id (Tablet names it kHypnotizedBuffStore).</summary>
        Hypnotized = 11132721365296056002,
        Unhypnotized = 0xA8,
        WonderfulKiss = 0xA9,
        Cursed = 0xAA,
        GreenDragon = 0xAB,
        NetherDragon = 0xAC,
        PurpleDragon = 0xAD,
        Scared = 0xAE,
        SlayerNap = 0xAF,
        SnowDragon = 0xB0,
        WorkingHard = 0xB1,
        /// <summary>The game's two fortune buffs that the roulette table gives, by their ids: after a loss, after a win.</summary>
        FortuneAfterLoss = 0x04C8001714E6C270,
        FortuneAfterWin = 0x04C8001714E6C260,
    }

    public enum Origin : ulong
    {
        None = 0,
        FromTriedToRepairMachine = 0x100,
        FromTriedToRepairMachineAndFailed = 0x101,
        FromElectricalFire = 0x102,
        FromPlayer = 0x103,
        FromElectrocutionRobot = 0x104,
        FromElectrocution = 0x105,
        FromNapping = 0x106,
        FromFeelingEvil = 0x107,
        FromRobotFailure = 0x108,
        FromBeginSinging = 0x109,
        FromObject = 0x10A,
        FromElectricity = 0x10B,
        FromSatOnBiohazardToilet = 0x10C,
        FromPeeing = 0x10D,
        FromBadRobotRepair = 0x10E,
        FromBadRepairElectrocuted = 0x10F,
        FromSabotaging = 0x110,
        FromNPCInteraction = 0x111,
        FromSocialization = 0x112,
        FromStoreObject = 0x113,
        FromCantStandInteraction = 0x114,
        FromColdShower = 0x115,
        FromColdWater = 0x116,
        FromNiceShower = 0x117,
        FromShower = 0x118,
        FromTakingShower = 0x119,
        FromFatiguedEnvironment = 0x11A,
        FromPlant = 0x11B,
        FromVersusPlantsNauseous = 0x11C,
        FromWetnessShock = 0x11D,
        FromOpenCircuit = 0x11E,
        FromUnswinnableFutureArcs = 0x11F,
        FromAmazingMeal = 0x120,
        FromBurntFood = 0x121,
        FromGarlic = 0x122,
        FromMeat = 0x123,
        FromVampireFaint = 0x124,
        FromGullible = 0x125,
        FromShopping = 0x126,
        FromConsumingObject = 0x127,
        FromWorkout = 0x128,
        FromSingedByRoutineMachine = 0x129,
        FromDreamscape = 0x12A,
        FromUpgradeOrRepairMisstep = 0x12B,
        FromTubTime = 0x12C,
        FromInteraction = 0x12D,
        FromInteractionFail = 0x12E,
        FromPhantasmalCurse = 0x12F,
    }

    public enum TraitNames : ulong
    {
        Unknown = 0,
        Unlucky = 0x10,
        MustachioedNPC = 0x11,
        Lucky = 0x12,
        Frugal = 0x13,
        SpecialSnowflake = 0x14,
        Evil = 0x15,
        LongLiveCrimeCommunications = 0x16,
        Disciplined = 0x17,
        Competitive = 0x18,
        Irresponsible = 0x19,
        Conceited = 0x1A,
        Hot_Headed = 0x1B,
        Coward = 0x1C,
        LazyWoohooer = 0x1D,
        Hoarder = 0x1E,
        Loner = 0x1F,
        Unflirty = 0x20,
        Aggressive = 0x21,
        Neat = 0x22,
        Friendly = 0x23,
        Kleptomaniac = 0x24,
        Mischievous = 0x25,
        NaturalPyromanic = 0x26,
        NappingImpaired = 0x27,
        MeditativeTrance = 0x28,
        LowMetabolism = 0x29,
        HighMetabolism = 0x2A,
        Vampire = 0x2B,
        Alpha = 0x2C,
        FearofElectricity = 0x2D,
        HandWashing = 0x2E,
        MeanSpirited = 0x2F,
        Grumpy = 0x30,
        Insane = 0x31,
        HopelessRomantic = 0x32,
        Nerd = 0x33,
        LotsOfPatience = 0x34,
        Gourmet = 0x35,
        Angler = 0x36,
        Hydrophobic = 0x37,
        GeniusInvention = 0x38,
        Childish = 0x39,
        Joker = 0x3A,
        Show = 0x3B,
        Trickster = 0x3C,
        Appreciate_Antiques = 0x3D,
        Snob = 0x3E,
        Technophobe = 0x3F,
        Neurotic = 0x40,
        UnluckyTrait = 0x41,
        Haggler = 0x42,
        LakewoodSimProductSnob = 0x43,
        HotHeaded = 0x44,
        FastLearner = 0x45,
        Musical = 0x46,
        Lazy = 0x47,
        Outgoing = 0x48,
        Daredevil = 0x49,
        EnvironmentallyConscious = 0x4A,
        Good = 0x4B,
        NaturalBornPerformer = 0x4C,
        NaughtyButNice = 0x4D,
        Slob = 0x4E,
        Virtuoso = 0x4F,
        NPCFriendlyTowardsSim = 0x50,
        PartyAnimal = 0x51,
        Uncomfortable = 0x70,
        Fairy = 0x53,
        Artistic = 0x54,
        BigBrained = 0x55,
        CantStandArt = 0x56,
        Clumsy = 0x57,
        Die_HardRomantic = 0x58,
        Eccentric = 0x59,
        FamilyOriented = 0x5A,
        Foodie = 0x5B,
        Freespirited = 0x5C,
        LovesTheOutdoors = 0x5D,
        NaturalBrewer = 0x5E,
        NaturalCook = 0x5F,
        NaturalWinemaker = 0x60,
        Pessimistic = 0x61,
        SmartPetsFish = 0x62,
        BadWinner = 0x63,
        CaptainGeek = 0x64,
        ComputerSavvy = 0x65,
        FaceOfTheOpposition = 0x66,
        GoodLoser = 0x67,
        HighTolerance = 0x68,
        NaughtyActor = 0x69,
        Saboteur = 0x6A,
        ScaredKids = 0x6B,
        Spark = 0x6C,
        Troublemaker = 0x6D,
        Verbose = 0x6E,
        ComputerWhiz = 0x6F,
        Inappropriate = 0x70,
        Loser = 0x71,
        Maven = 0x72,
        NoSenseOfHumor = 0x73,
        Athletic = 0x74,
        CouchPotato = 0x75,
        Brave = 0x76,
        Genius = 0x77,
        Handy = 0x78,
        Romantic = 0x79,
        Vegetarian = 0x7A,
        AmazingCook = 0x7B,
        OnlyChild = 0x7C,
        DevilishFrankenstein = 0x7D,
        DietHealthy = 0x7E,
        FastFood = 0x7F,
        Finicky = 0x80,
        Frankenstein = 0x81,
        GoodFrankenstein = 0x82,
        MeanPlaymate = 0x83,
        NicePlaymate = 0x84,
        UnclassifiedSim2 = 0x85,
        UnfriendlyStranger = 0x86,
        AggressivePet = 0x87,
        NightOwlTrait = 0x88,
        Nocturnal = 0x89,
        GoodGenes = 0x8A,
        BloodSucker = 0x8B,
        Ambitious = 0x8C,
        BornSalesman = 0x8D,
        Gullible = 0x8E,
        SuaveSeller = 0x8F,
        BabyGenius = 0x90,
        Charismatic = 0x91,
        Clingy = 0x92,
        TalentedCrawler = 0x93,
        FearOfFire = 0x94,
        ScottishSim = 0x95,
        Underwear = 0x96,
        FashionVictim = 0x97,
        Ghost = 0x98,
        BookshopBargainer = 0x99,
        Bookworm = 0x9A,
        NoSelfControl = 0x9B,
        Workaholic = 0x9C,
        Perfectionist = 0x9D,
        Dependent = 0x9E,
        Insensitive = 0x9F,
        Intimidating = 0xA0,
        Paranoid = 0xA1,
        Unhypnotizable = 0xA2,
        ForeverYoung = 0xA3,
        GroundingPersonality = 0xA4,
        MartialArtsMaster = 0xA5,
    }

    public enum MoodAxis
    {
        None,
        Happy,
        Aggressive,
        Confident,
        Fine,
        Aspiration,
        Energy,
        Fun,
        Hunger,
    }

    public enum ReactionTypes
    {
        None,
        Disgusted,
        EmbarrassedShrug,
        HappyAutonomous,
        SoBored,
        DareYou,
        Burp,
        Sleep,
        Maker,
        Disappointed,
        Dread,
        Cheer,
        UIOh,
        Grooming,
        Think,
        Hero,
        HappySim,
        StandProud,
        HappyReact,
        NiceCelebrationJigCelebrity,
        ReceiveGiftPositive,
        CheerSimpleSolo,
        Cry,
        Shiver,
        ShowerSinging,
        Laugh,
        EmbarrassedBladder,
        ErpReaction2,
        MildPanic,
        Panic,
        SmallNegative,
        SmallPositive,
        PlayPokerTableCheer,
        PlayPokerTableDisappoint,
        PlayPokerTableGasp,
        PlayPokerTableHappySurprise,
        Sad,
        SimShowsEmotion_Bored,
        LostPromotion,
        Afraid,
        Surprised,
        Admire,
        FunnyReaction,
        Applaud,
        Wow,
        ExcitedSqueal,
        SpaceJump,
        Conversational,
        Listening,
        Wooed,
        Clap,
        Excited,
        Giggle,
        PumpFist,
        Yay,
        Concern,
        Congratulate,
        Dance,
        DisgustedOffstage,
        Invalid,
        JumpForJoy,
        Wilt,
        NoRouteToTarget,
        Miss,
        Ugh,
        Ew,
        Pouting,
        FurrowBrow,
        Quizzical,
        EmbarrassedBig,
        StressedArguingGesture,
        Nauseated,
        TalkingSmugMean,
        GuiltyBugsWereEatenDontTellMom,
        RoadRage,
        Awe,
        OMG,
        WatchingTV,
    }

    public enum ReactionSpeed
    {
        Immediate,
        NowOrLater,
        WaitToFinish,
        ImmediateWithoutIdle,
        ImmediateOutroThenCheckRoute,
        AfterInteraction,
        ImmediateWithoutOverlay,
        ImmediateWithoutDirection,
        ImmediateWithoutIntro,
        Delayed,
        Short,
        ImmediateButInterruptable,
        NormalWithNoIntro,
        ImmediateWithoutIntendedObject,
        JogAroundNearTarget,
        Play,
        ImmediateAndParallel,
        NowOrNever,
        NowOrInGreatDetail,
    }

    /// <summary>A buff's behaviour; the plug-in's data may name a class of its own for an id.</summary>
    public class Buff
    {
        public class BuffData
        {
            public BuffNames mBuffGuid;
            public float mTimeoutSimMinutes;
        }

        private readonly BuffData mInfo;

        public Buff(BuffData info) { mInfo = info; }

        public float TimeoutSimMinutes
        {
            get { return mInfo.mTimeoutSimMinutes; }
        }

        public BuffNames BuffGuid
        {
            get { return mInfo.mBuffGuid; }
        }

        public BuffNames Guid
        {
            get { return BuffGuid; }
        }

        /// <summary>Whether the buff lasts until its cause is gone: it has no timeout.</summary>
        public bool PermaMoodlet
        {
            get { return TimeoutSimMinutes <= 0f; }
        }

        public int EffectValue
        {
            get { return 0; }
        }

        public virtual BuffInstance CreateBuffInstance()
        {
            return new BuffInstance(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>Whether this buff keeps the other from being added; none does here.</summary>
        public virtual bool ShouldBlock(Buff other) { return false; }

        /// <summary>Whether the buff may be added to the sim; the game asks before it adds one.</summary>
        public virtual bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue) { return true; }

        public virtual void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition) { }

        public virtual void OnRemoval(BuffManager bm, BuffInstance bi) { }

        /// <summary>How urgently the sim plays the buff's distress idle.</summary>
        public virtual IdleAnimationPriority GetDistressIdlePriority(float timeoutCount) { return IdleAnimationPriority.IdleAnimationPriorityNormal; }
    }

    /// <summary>The buff of a sim that another crept out: it keeps who did.</summary>
    public class BuffCreepedOut : Buff
    {
        public BuffCreepedOut(BuffData info) : base(info) { }

        public class BuffInstanceCreepedOut : BuffInstance
        {
            public Sims3.Gameplay.CAS.SimDescription mCreepySim;

            public BuffInstanceCreepedOut(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) { }
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCreepedOut(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }

    public enum IdleAnimationPriority
    {
        IdleAnimationPriorityVeryLow,
        IdleAnimationPriorityLow,
        IdleAnimationPriorityNormal,
    }

    /// <summary>A buff that transforms the sim (a costume, a suit): it makes the uniform of its
    /// transformation for the sim's age and gender, which the sim wears at the swap, and takes
    /// it off again as the buff leaves.</summary>
    public class BuffTransformation : Buff
    {
        /// <summary>The transformations that the game knows, by buff id.</summary>
        public static readonly Dictionary<BuffNames, BuffTransformInfo> sTransformationBuffInfo = new Dictionary<BuffNames, BuffTransformInfo>();

        public BuffTransformation(BuffData info) : base(info) { }

        /// <summary>A transformation's uniforms, by the ages and genders that wear each, and its rules.</summary>
        public class BuffTransformInfo
        {
            public readonly BuffNames Guid;
            private readonly List<KeyValuePair<string, Sims3.SimIFace.CAS.CASAgeGenderFlags>> mUniforms = new List<KeyValuePair<string, Sims3.SimIFace.CAS.CASAgeGenderFlags>>();
            public bool mDisableInteractions;
            public int mPriority;
            public bool CanChangeUniform;
            public bool OverwriteSinged;

            public BuffTransformInfo(BuffNames guid) { Guid = guid; }

            public void AddTransformUniform(string name, Sims3.SimIFace.CAS.CASAgeGenderFlags ageGender, ProductVersion version)
            {
                mUniforms.Add(new KeyValuePair<string, Sims3.SimIFace.CAS.CASAgeGenderFlags>(name, ageGender));
            }

            /// <summary>The uniform for the sim's age and gender, if the transformation has one.</summary>
            public string UniformFor(SimDescription sim)
            {
                Sims3.SimIFace.CAS.CASAgeGenderFlags gender = sim.IsFemale ? Sims3.SimIFace.CAS.CASAgeGenderFlags.Female : Sims3.SimIFace.CAS.CASAgeGenderFlags.Male;
                KeyValuePair<string, Sims3.SimIFace.CAS.CASAgeGenderFlags> uniform = mUniforms.Find(delegate(KeyValuePair<string, Sims3.SimIFace.CAS.CASAgeGenderFlags> u) { return (u.Value & sim.Age) != 0 && (u.Value & gender) != 0; });
                return uniform.Key;
            }
        }

        /// <summary>A transformation on a sim: its outfit, made and then worn, and its effects.</summary>
        public class BuffTransformationInstance : BuffInstance
        {
            protected bool mEffectsApplied;
            public SimDescription TargetSim;

            protected BuffTransformationInstance() { }

            public BuffTransformationInstance(Sims3.Gameplay.CAS.CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
                OutfitReadyCallback = outfitReadyCallback;
            }

            /// <summary>Called once the transformation's outfit is made.</summary>
            public Sims3.Gameplay.CAS.CASUtils.SwapReadyCallback OutfitReadyCallback { get; private set; }

            public void SetOutfitReadyCallback(Sims3.Gameplay.CAS.CASUtils.SwapReadyCallback callback) { OutfitReadyCallback = callback; }

            private string OutfitName
            {
                get { return "transform_" + (ulong)mBuffGuid; }
            }

            /// <summary>Makes the outfit (ready at once here) and applies the effects.</summary>
            public virtual void GenerateAndApplyTransformOutfit()
            {
                Sim sim = TargetSim.CreatedSim;
                if (GenerateTransformOutfit(sim.CurrentOutfit) && OutfitReadyCallback != null)
                {
                    OutfitReadyCallback();
                }
                ApplyEffects(sim, this);
            }

            /// <summary>Makes the uniform for the sim's age and gender its outfit of the
            /// transformation; false when the transformation has none for it.</summary>
            public virtual bool GenerateTransformOutfit(Sims3.SimIFace.CAS.SimOutfit currentOutfit)
            {
                BuffTransformInfo info;
                string uniform = sTransformationBuffInfo.TryGetValue(mBuffGuid, out info) ? info.UniformFor(TargetSim) : null;
                if (uniform == null)
                {
                    return false;
                }
                TargetSim.AddSpecialOutfit(new Sims3.SimIFace.CAS.SimOutfit(ResourceKey.CreateOutfitKey(uniform, 0u)), OutfitName);
                return true;
            }

            protected virtual void ApplyEffects(Sim actor, BuffInstance bi) { mEffectsApplied = true; }

            public virtual void RemoveEffects(Sim actor, BuffInstance bi) { mEffectsApplied = false; }

            /// <summary>The sim changes into the transformation's outfit.</summary>
            public virtual void ApplyTransformedOutfitSwap()
            {
                if (TargetSim.HasSpecialOutfit(OutfitName))
                {
                    TargetSim.CreatedSim.SwitchToOutfitWithSpin(TargetSim.GetSpecialOutfit(OutfitName).Key);
                }
            }

            /// <summary>The sim takes the transformation's outfit off, into its everyday one.</summary>
            public virtual void CancelTransformedOutfitSwap()
            {
                if (TargetSim.HasSpecialOutfit(OutfitName))
                {
                    TargetSim.RemoveSpecialOutfit(OutfitName);
                    TargetSim.CreatedSim.SwitchToOutfitWithoutSpin(Sims3.SimIFace.CAS.OutfitCategories.Everyday);
                }
            }
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffTransformationInstance transformation = (BuffTransformationInstance)bi;
            transformation.TargetSim = bm.Actor.SimDescription;
            transformation.GenerateAndApplyTransformOutfit();
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffTransformationInstance transformation = (BuffTransformationInstance)bi;
            transformation.RemoveEffects(bm.Actor, bi);
            transformation.CancelTransformedOutfitSwap();
        }
    }

    public class BuffHasToPee : Buff
    {
        public BuffHasToPee(BuffData info) : base(info) { }
    }

    public class BuffSleepy : Buff
    {
        public BuffSleepy(BuffData info) : base(info) { }
    }

    public class BuffTired : Buff
    {
        public BuffTired(BuffData info) : base(info) { }
    }

    public class BuffFatigued : Buff
    {
        public BuffFatigued(BuffData info) : base(info) { }
    }

    public class BuffOverworked : Buff
    {
        public BuffOverworked(BuffData info) : base(info) { }
    }

    /// <summary>A sim's pregnancy, and the game's chances of one.</summary>
    public class Pregnancy
    {
        public TraitNames ForcedBabyTrait;
        public float ChanceOfBoy = 0.5f;

        /// <summary>Whether a woohoo makes a baby: a woman and a man, by the chance in percent.</summary>
        public static bool ShouldImpregnate(Sim a, Sim b, float chance) { return a.IsFemale != b.IsFemale && Sims3.Gameplay.Core.RandomUtil.RandomChance(chance); }

        /// <summary>The woman of the two becomes pregnant; traced.</summary>
        public static bool Start(Sim a, Sim b)
        {
            SimDescription mother = a.IsFemale ? a.SimDescription : b.SimDescription;
            mother.Pregnancy = new Pregnancy();
            mother.IsPregnant = true;
            Host.Log(mother.FullName + " is pregnant");
            return true;
        }

        /// <summary>Whether the two may try for a baby: a romantic pair of a woman and a man.</summary>
        public static bool CanTryForBaby(Sim a, Sim b, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return a.CanGetRomantic(b, true) && a.IsFemale != b.IsFemale;
        }

        public void SetForcedBabyTrait(TraitNames trait) { ForcedBabyTrait = trait; }

        public void IncreaseMaleChance() { ChanceOfBoy = Math.Min(1f, ChanceOfBoy + 0.01f); }

        public void IncreaseFemaleChance() { ChanceOfBoy = Math.Max(0f, ChanceOfBoy - 0.01f); }
    }

    /// <summary>How the game routes a sim: how long a sim stands and waits for another, and the
    /// routes away from a place.</summary>
    public class SimRoutingComponent
    {
        public static float DefaultStandAndWaitDuration = 30f;
        private readonly Sim mSim;

        public SimRoutingComponent(Sim sim) { mSim = sim; }

        public delegate bool ObstaclesEncounteredHandler(ref List<Sims3.SimIFace.ObjectGuid> obstacles, bool forceReplan);

        /// <summary>Raised as the sim is about to start a route, and as its route meets
        /// obstacles: the host's routes are walked at once, and meet none.</summary>
        public delegate void OnAboutToStartFollowingRouteDelegate(GameObject routingObject);

        public event OnAboutToStartFollowingRouteDelegate OnAboutToStartRoute;
        public event ObstaclesEncounteredHandler OnRoutingObstaclesEncounteredEvent;

        /// <summary>The route that the sim walks now: none, as the host's routes are walked at once.</summary>
        public Sims3.SimIFace.Route GetCurrentRoute() { return null; }

        /// <summary>Puts the action next among the route's actions: the host's routes are walked
        /// at once, so none is left to run it.</summary>
        public void InsertRouteActionNext(Sims3.Gameplay.Routing.FollowRouteAction action) { }

        /// <summary>The sim's footprint moves with it, or stays still while it is moved: nothing is drawn.</summary>
        public void DisableDynamicFootprint() { }

        public void EnableDynamicFootprint() { }

        /// <summary>The sim walks in the style from now on: traced.</summary>
        public void RequestWalkStyle(Sim.WalkStyle style) { Host.Log(mSim.FullName + " walks " + style); }

        /// <summary>The routing of the sim resets: no route is under way to stop.</summary>
        public void OnReset() { }

        /// <summary>The game's route away of the sim, the distance off, to queue.</summary>
        public Sims3.Gameplay.Core.Terrain.RouteAway CreateRouteAway(float min, float max, bool a, InteractionPriority priority, bool b, bool c, bool d, RouteDistancePreference preference)
        {
            Sims3.Gameplay.Core.Terrain.RouteAway route = (Sims3.Gameplay.Core.Terrain.RouteAway)Sims3.Gameplay.Core.Terrain.RouteAway.Singleton.CreateInstance(mSim, mSim, priority, false, true);
            route.MinDistance = min;
            route.MaxDistance = max;
            return route;
        }
    }

    /// <summary>The game's reaction of sims to a disturbing noise: the host's sims take no notice.</summary>
    public static class ReactToDisturbance
    {
        public static float kRouteRadiusForReaction = 5f;

        public static void NoiseBroadcastCallback(Sim sim, ReactionBroadcaster broadcaster) { }
    }

    /// <summary>The interaction in which a sim plays a reaction.</summary>
    public sealed class ReactionInteraction : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, ReactionInteraction>
        {
        }

        protected override bool Run() { return true; }
    }

    public class BuffInstance
    {
        public BuffInstance() { }

        public BuffInstance(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
        {
            mBuff = buff;
            mBuffGuid = buffGuid;
            mEffectValue = effectValue;
            mTimeoutCount = timeoutCount;
        }

        public Buff mBuff;
        public string mDescription;

        /// <summary>A word that the buff's description shows.</summary>
        public virtual object DescriptionParameter3
        {
            get { return null; }
        }
        public BuffNames mBuffGuid;
        /// <summary>When the buff's timeout began.</summary>
        public long mStartTime;
        public float mTimeoutCount;
        public MoodAxis mAxisEffected;
        public bool mTimeoutPaused;
        public int mEffectValue;

        public virtual BuffInstance Clone() { return (BuffInstance)MemberwiseClone(); }

        /// <summary>The sim that has the buff, which the game sets as it adds it.</summary>
        private Sims3.Gameplay.CAS.SimDescription mTargetSim;

        public virtual void SetTargetSim(Sims3.Gameplay.CAS.SimDescription targetSim) { mTargetSim = targetSim; }

        public virtual Sims3.Gameplay.CAS.SimDescription TargetSim
        {
            get { return mTargetSim; }
        }

        /// <summary>The game calls it as the buff's time runs on: the host's buffs do not tick.</summary>
        public virtual void OnTimeOutUpdated() { }

        /// <summary>The instance is done with as its buff leaves the sim.</summary>
        public virtual void Dispose(BuffManager bm) { }

        public float TimeoutCount
        {
            get { return mTimeoutCount; }
        }

        /// <summary>The game calls it on a buff as a saved sim loads.</summary>
        public virtual bool OnLoadFixup(Sim actor) { return true; }

        public IdleAnimationPriority GetDistressIdlePriority() { return mBuff.GetDistressIdlePriority(mTimeoutCount); }
    }

    /// <summary>A sim's elements (buffs, ...) by their ids.</summary>
    public abstract class GenericManager<TGuid, TInstance, TStorage>
    {
        public abstract bool HasElement(ulong guid);
    }

    /// <summary>A sim's buffs; a paused buff stays until it is unpaused.</summary>
    public class BuffManager : GenericManager<BuffNames, BuffInstance, BuffInstance>
    {
        private static readonly Dictionary<BuffNames, Type> sBuffTypes = new Dictionary<BuffNames, Type>();
        /// <summary>The buffs that the game knows, by id.</summary>
        public static readonly Dictionary<ulong, BuffInstance> BuffDictionary = new Dictionary<ulong, BuffInstance>();
        private readonly Sim mOwner;
        private readonly Dictionary<BuffNames, BuffInstance> mBuffs = new Dictionary<BuffNames, BuffInstance>();
        private readonly HashSet<BuffNames> mPaused = new HashSet<BuffNames>();

        static BuffManager()
        {
            sBuffTypes[BuffNames.CreepedOut] = typeof(BuffCreepedOut);
            foreach (BuffNames guid in Enum.GetValues(typeof(BuffNames)))
            {
                BuffDictionary[(ulong)guid] = Instance(guid);
            }
        }

        public BuffManager(Sim owner) { mOwner = owner; }

        /// <summary>The sim's buffs.</summary>
        public IEnumerable<BuffInstance> List
        {
            get { return mBuffs.Values; }
        }

        public IEnumerable<BuffInstance> Buffs
        {
            get { return List; }
        }

        public Sim Actor
        {
            get { return mOwner; }
        }

        /// <summary>The class that the game builds for a buff id, as the plug-in's data names it.</summary>
        public static void Register(BuffNames guid, Type type)
        {
            sBuffTypes[guid] = type;
            BuffDictionary[(ulong)guid] = Instance(guid);
        }

        private static BuffInstance Instance(BuffNames guid)
        {
            Type type;
            Buff.BuffData data = new Buff.BuffData { mBuffGuid = guid };
            Buff buff = sBuffTypes.TryGetValue(guid, out type) ? (Buff)Activator.CreateInstance(type, data) : new Buff(data);
            return buff.CreateBuffInstance();
        }

        public bool AddElement(BuffNames buff, Origin origin)
        {
            if (!mBuffs.ContainsKey(buff) && !Instance(buff).mBuff.ShouldAdd(this, MoodAxis.None, 0))
            {
                return false;
            }
            bool added = !mBuffs.ContainsKey(buff);
            Host.Log("buff " + (added ? "added" : "renewed") + ": " + Host.Name(buff) + " on " + mOwner.FullName);
            if (added)
            {
                BuffInstance instance = Instance(buff);
                mBuffs[buff] = instance;
                instance.SetTargetSim(mOwner.SimDescription);
                instance.mBuff.OnAddition(this, instance, false);
                StartTimeout(buff, instance);
                if (BuffsChanged != null)
                {
                    BuffsChanged();
                }
            }
            return true;
        }

        /// <summary>The buff runs out after its timeout, unless it is paused then.</summary>
        private void StartTimeout(BuffNames buff, BuffInstance instance)
        {
            if (instance.mTimeoutCount > 0f && instance.mTimeoutCount < float.MaxValue)
            {
                Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(instance.mTimeoutCount, TimeUnit.Minutes), 0, delegate
                {
                    BuffInstance now;
                    if (mBuffs.TryGetValue(buff, out now) && now == instance && !mPaused.Contains(buff))
                    {
                        instance.mTimeoutCount = 0f;
                        RemoveElement(buff);
                    }
                }, "buff timeout");
            }
        }

        public delegate void BuffsChangedCallback();

        /// <summary>Raised when a buff is added to the sim or leaves it.</summary>
        public event BuffsChangedCallback BuffsChanged;

        public bool AddElement(ulong buffGuid, Origin origin) { return AddElement((BuffNames)buffGuid, origin); }

        /// <summary>Adds the buff for the minutes given.</summary>
        public bool AddElement(ulong buffGuid, float minutes, Origin origin) { return AddElement((BuffNames)buffGuid, minutes, origin); }

        public bool AddElement(BuffNames buff, float minutes, Origin origin)
        {
            bool added = AddElement(buff, origin);
            if (added)
            {
                GetElement(buff).mTimeoutCount = minutes;
                StartTimeout(buff, GetElement(buff));
            }
            return added;
        }

        /// <summary>Adds a buff that belongs to a trait of a pack: only to a sim with the trait.</summary>
        public bool AddElement(BuffNames buff, Origin origin, ProductVersion version, TraitNames trait)
        {
            return mOwner.HasTrait(trait) && AddElement(buff, origin);
        }

        /// <summary>Adds the buff with the mood value that it gives.</summary>
        public bool AddElement(BuffNames buff, int moodValue, Origin origin)
        {
            AddElement(buff, origin);
            GetElement(buff).mEffectValue = moodValue;
            Host.Log("mood value of " + Host.Name(buff) + " on " + mOwner.FullName + ": " + moodValue);
            return true;
        }

        public bool AddElement(BuffNames buff, MoodAxis axis, Origin origin) { return AddElement(buff, origin); }

        /// <summary>Adds the buff with the mood value that it gives, for the minutes given.</summary>
        public bool AddElement(BuffNames buff, int moodValue, float minutes, Origin origin)
        {
            AddElement(buff, moodValue, origin);
            GetElement(buff).mTimeoutCount = minutes;
            StartTimeout(buff, GetElement(buff));
            return true;
        }

        /// <summary>Adds the buff paused, with the mood value that it gives.</summary>
        public void AddElementPaused(BuffNames buff, int moodValue, Origin origin, uint a, bool b)
        {
            AddElement(buff, moodValue, origin);
            mPaused.Add(buff);
        }

        public void AddElementPaused(BuffNames buff, Origin origin)
        {
            AddElement(buff, origin);
            mPaused.Add(buff);
        }

        public void UnpauseBuff(BuffNames buff) { mPaused.Remove(buff); }

        public void UnpauseBuff(ulong buffGuid) { UnpauseBuff((BuffNames)buffGuid); }

        public bool HasElement(BuffNames buff) { return mBuffs.ContainsKey(buff); }

        /// <summary>Whether the sim holds a transformation buff.</summary>
        public bool HasTransformBuff()
        {
            return TransformBuff != null;
        }

        /// <summary>The transformation buff that the sim holds, if any.</summary>
        public Buff TransformBuff
        {
            get
            {
                foreach (BuffInstance instance in mBuffs.Values)
                {
                    if (instance.mBuff is BuffTransformation)
                    {
                        return instance.mBuff;
                    }
                }
                return null;
            }
        }

        public BuffInstance GetElement(ulong buffGuid) { return GetElement((BuffNames)buffGuid); }

        public BuffInstance GetElement(BuffNames buff)
        {
            BuffInstance instance;
            return mBuffs.TryGetValue(buff, out instance) ? instance : null;
        }

        public override bool HasElement(ulong buffGuid) { return HasElement((BuffNames)buffGuid); }

        public bool RemoveElement(ulong buffGuid) { return RemoveElement((BuffNames)buffGuid); }

        public bool RemoveElement(BuffNames buff)
        {
            BuffInstance instance;
            mPaused.Remove(buff);
            if (!mBuffs.TryGetValue(buff, out instance))
            {
                return false;
            }
            mBuffs.Remove(buff);
            Host.Log("buff removed: " + Host.Name(buff) + " from " + mOwner.FullName);
            instance.mBuff.OnRemoval(this, instance);
            if (BuffsChanged != null)
            {
                BuffsChanged();
            }
            return true;
        }

        public void ForceRemoveBuff(BuffNames buff) { RemoveElement(buff); }

        public bool HasUnluckyBuff() { return HasElement(BuffNames.Unlucky); }

        public bool HasLuckyBuff() { return HasElement(BuffNames.Lucky); }

        public bool HasAnyElement(BuffNames[] buffs) { return Array.Exists(buffs, HasElement); }

        /// <summary>Adds the buffs that the sim brings back from a trip.</summary>
        public void LoadBuffsFromTravel(SimDescription description)
        {
            foreach (BuffInstance instance in description.TravelBuffs)
            {
                AddElement(instance.mBuffGuid, Origin.None);
            }
            description.TravelBuffs.Clear();
        }
    }

    /// <summary>An imaginary friend's life state: the host's sims have none.</summary>
    public class OccultImaginaryFriend : OccultBaseClass
    {
        public bool IsReal;

        public static bool TryGetOccultFromSim(Sim sim, out OccultImaginaryFriend occult)
        {
            occult = null;
            return false;
        }

        /// <summary>Grants a sim's imaginary friend a milestone; the host's sims have none.</summary>
        public static void GrantMilestoneBuff(Sim sim, BuffNames buff, Origin origin, bool paused, bool a, bool b) { }
    }

    /// <summary>One motive of a sim's motives.</summary>
    public class Motive
    {
        private readonly Motives mMotives;
        private readonly Sims3.Gameplay.Autonomy.CommodityKind mKind;
        public bool PotionBladderDecayOverride;

        public Motive(Motives motives, Sims3.Gameplay.Autonomy.CommodityKind kind)
        {
            mMotives = motives;
            mKind = kind;
        }

        public float Value
        {
            get { return mMotives.GetValue(mKind); }
        }


        /// <summary>Sets the motive as it changes over time: not traced at each step.</summary>
        public void SetValue(Sim sim, float value, float deltaTime) { mMotives.Keep(mKind, value); }
    }

    /// <summary>A line of sims waiting for an object; each waits, until its timeout in minutes, for the ones before it to be done.</summary>
    public class SimQueue
    {
        public enum WaitBehavior
        {
            Default,
            DefaultEvict,
        }

        public enum WaitLocation
        {
            World,
            FacingAwayFromTarget,
            HangAroundNearObject,
        }

        private readonly List<InteractionInstance> mMembers = new List<InteractionInstance>();

        public SimQueue() { }

        public SimQueue(WaitLocation location, int maxMembers) { }

        public bool WaitForTurn(InteractionInstance interaction, object target, WaitBehavior behavior, ExitReason exitReasons, float timeout)
        {
            return WaitForTurn(interaction, behavior, exitReasons, timeout);
        }

        public bool WaitForTurn(InteractionInstance interaction, WaitBehavior behavior, ExitReason exitReasons, float timeout)
        {
            if (!mMembers.Contains(interaction))
            {
                mMembers.Add(interaction);
            }
            Sim actor = interaction.InstanceActor;
            DateAndTime start = SimClock.CurrentTime();
            while (true)
            {
                mMembers.RemoveAll(delegate(InteractionInstance i) { return i != interaction && i.InstanceActor.CurrentInteraction != i; });
                if (mMembers[0] == interaction)
                {
                    return true;
                }
                if (actor.HasExitReason(exitReasons) || SimClock.ElapsedTime(TimeUnit.Minutes, start) >= timeout)
                {
                    mMembers.Remove(interaction);
                    return false;
                }
                Simulator.Sleep((uint)SimClock.ConvertToTicks(1f, TimeUnit.Minutes));
            }
        }

        public int MemberCount()
        {
            mMembers.RemoveAll(delegate(InteractionInstance i) { return i.InstanceActor.CurrentInteraction != i; });
            return mMembers.Count;
        }
    }

    /// <summary>An object that a sim can carry in its hands.</summary>
    public interface ICarryable : Sims3.Gameplay.Interfaces.IGameObject
    {
    }

    /// <summary>A carried object that is gone when the sim puts it down.</summary>
    public interface ICarryDestroyOnPutDown
    {
    }

    /// <summary>A carried object with a carry of its own (a bag of trash).</summary>
    public interface ICustomCarryable : ICarryable
    {
    }

    public interface IBaseCarryable
    {
    }

    public interface IHasRouteRadius
    {
        float CarryRouteToObjectRadius { get; }
    }

    public class ReactionBroadcasterParams
    {
    }

    /// <summary>Reaches the sims near an object: here every sim on the object's lot but the object
    /// itself, at once.</summary>
    public class ReactionBroadcaster
    {
        public delegate void BroadcastCallback(Sim sim, ReactionBroadcaster broadcaster);

        public ReactionBroadcaster(GameObject owner, ReactionBroadcasterParams parameters, BroadcastCallback callback)
            : this(owner, parameters, callback, null)
        {
        }

        private readonly List<Sim> mReached = new List<Sim>();
        private BroadcastCallback mExitCallback;

        public ReactionBroadcaster(GameObject owner, ReactionBroadcasterParams parameters, BroadcastCallback callback, BroadcastCallback exitCallback)
        {
            BroadcastingObject = owner;
            mExitCallback = exitCallback;
            foreach (Sim sim in owner.LotCurrent.GetSims())
            {
                if (sim == owner)
                {
                    continue;
                }
                mReached.Add(sim);
                callback(sim, this);
            }
        }

        public GameObject BroadcastingObject { get; private set; }

        /// <summary>Stops broadcasting: the sims that it reached leave its range.</summary>
        public void Dispose()
        {
            BroadcastCallback exit = mExitCallback;
            mExitCallback = null;
            if (exit != null)
            {
                foreach (Sim sim in mReached)
                {
                    exit(sim, this);
                }
            }
        }
    }

    public static class OccultFrankenstein
    {
        /// <summary>A simbot shorts out when it gets wet; the host's sims are no simbots.</summary>
        public static void PushFrankensteinShortOut(Sim sim) { }
    }

    public class AgingManager
    {
        public static readonly AgingManager Singleton = new AgingManager();

        /// <summary>One aging year for each sim day.</summary>
        public float SimDaysToAgingYears(float days) { return days; }

        /// <summary>Sets how far the sim is into its age stage.</summary>
        public void DEBUG_SetSimAge(SimDescription sim, float ageProgress)
        {
            sim.AgingYearsSinceLastAgeTransition = ageProgress;
            Host.Log("age progress of " + sim.FullName + " set to " + ageProgress);
        }
    }

    /// <summary>The game's watch that the children whom a household leaves on a lot keep a
    /// caregiver: the host's sims check it themselves (Sim.CaregiverCheck).</summary>
    public static class CaregiverRoutingMonitor
    {
        public static void StartMonitoring(Sims3.Gameplay.Core.Household household, Sims3.Gameplay.Core.Lot lot) { }
    }

    /// <summary>The game's putting of what a sim holds into its inventory.</summary>
    public sealed class PutInInventory : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, PutInInventory>
        {
        }

        protected override bool Run() { return CarrySystem.PutInSimInventory(Actor); }
    }

    /// <summary>What a sim holds in its hands.</summary>
    public static class CarrySystem
    {
        private static readonly Dictionary<Sim, GameObject> sHeld = new Dictionary<Sim, GameObject>();

        public static void EnterWhileHolding(Sim sim, Sims3.Gameplay.Interfaces.IGameObject obj) { sHeld[sim] = (GameObject)obj; }

        /// <summary>Checks that the carried object is parented for the carry's animation: nothing is drawn.</summary>
        public static void VerifyAnimationParent(Sims3.Gameplay.Interfaces.IGameObject obj, Sim sim) { }

        public static void EnterWhileHolding(Sim sim, ICarryable obj, bool b) { EnterWhileHolding(sim, obj as GameObject); }

        public static void EnterWhileHolding(Sim sim, ICarryable obj) { EnterWhileHolding(sim, obj as GameObject); }

        /// <summary>The sim's carrying animation ends, but it keeps what it holds.</summary>
        public static void ExitAndKeepHolding(Sim sim) { }

        /// <summary>The sim puts down what it holds, and holds nothing.</summary>
        public static void ExitCarry(Sim sim) { sHeld.Remove(sim); }

        public static GameObject HeldBy(Sim sim)
        {
            GameObject held;
            return sim != null && sHeld.TryGetValue(sim, out held) ? held : null;
        }

        /// <summary>The sim picks the object up from where it is, or from its own inventory,
        /// into its right hand.</summary>
        public static bool PickUp(Sim sim, Sims3.Gameplay.Interfaces.IGameObject obj)
        {
            sim.Inventory.TryToRemove((GameObject)obj);
            sHeld[sim] = (GameObject)obj;
            ((GameObject)obj).ParentToSlot(sim, Sim.ContainmentSlots.RightHand);
            return true;
        }

        /// <summary>The sim puts down what it holds: into its inventory, or where it stands.</summary>
        public static bool PutDown(Sim sim, Sims3.Gameplay.ObjectComponents.SurfaceType surface, bool b)
        {
            if (surface == Sims3.Gameplay.ObjectComponents.SurfaceType.Inventory)
            {
                return PutInSimInventory(sim);
            }
            ExitCarry(sim);
            return true;
        }

        public static bool PutDown(Sim sim, Sims3.Gameplay.ObjectComponents.SurfaceType surface) { return PutDown(sim, surface, false); }

        /// <summary>Puts what the sim holds into its inventory.</summary>
        public static bool PutInSimInventory(Sim sim)
        {
            GameObject held;
            if (!sHeld.TryGetValue(sim, out held))
            {
                return false;
            }
            sHeld.Remove(sim);
            return sim.Inventory.TryToAdd(held);
        }
    }

    /// <summary>A sim's occult types: the host's sims are of none.</summary>
    /// <summary>An occult life state that a sim has (a fairy's, a werewolf's, ...).</summary>
    public class OccultBaseClass
    {
        public Sims3.UI.Hud.OccultTypes ClassOccultType;
    }

    /// <summary>A fairy's life state: the colour of its wings.</summary>
    public class OccultFairy : OccultBaseClass
    {
        public Sims3.SimIFace.Vector3 GetWingFxColor() { return new Sims3.SimIFace.Vector3(1f, 0.8f, 0.2f); }

        /// <summary>Whether the wings are of a dark fairy's colours: a fairy's own are not.</summary>
        public bool IsColorInSubtractiveRange() { return false; }

        /// <summary>Ends the glow of the fairy's true form: nothing is drawn.</summary>
        public void CleanupFairyTrueFormFx() { }
    }

    /// <summary>A werewolf's life state, and the game's changes between its forms.</summary>
    public class OccultWerewolf : OccultBaseClass
    {
        /// <summary>The sim is made to change into its werewolf form: the change is queued next,
        /// once.</summary>
        public static void ForceTransformation(Sim sim)
        {
            if (!sim.InteractionQueue.HasInteractionOfType(TransformationToWerewolf.Singleton))
            {
                sim.InteractionQueue.AddNext(TransformationToWerewolf.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false));
            }
        }

        /// <summary>The sim is made to change back into its human form: the change is queued next, once.</summary>
        public static void ForceHumanformation(Sim sim)
        {
            if (!sim.InteractionQueue.HasInteractionOfType(TransformationToHuman.Singleton))
            {
                sim.InteractionQueue.AddNext(TransformationToHuman.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false));
            }
        }

        /// <summary>The game's change of a werewolf into its wolf form: open to one in human form.</summary>
        public sealed class TransformationToWerewolf : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, Sim, TransformationToWerewolf>
            {
                public bool PublicTest(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !actor.BuffManager.HasElement(BuffNames.OccultWerewolfSecondStageOfTransformation);
                }
            }

            protected override bool Run()
            {
                Actor.BuffManager.AddElement(BuffNames.OccultWerewolfSecondStageOfTransformation, Origin.None);
                Host.Log(Actor.FullName + " turns into a werewolf");
                return true;
            }
        }

        /// <summary>The game's change of a werewolf back into a human: open to one in wolf form.</summary>
        public sealed class TransformationToHuman : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, Sim, TransformationToHuman>
            {
                public bool PublicTest(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return actor.BuffManager.HasElement(BuffNames.OccultWerewolfSecondStageOfTransformation);
                }
            }

            protected override bool Run()
            {
                Actor.BuffManager.RemoveElement(BuffNames.OccultWerewolfSecondStageOfTransformation);
                Host.Log(Actor.FullName + " turns back into a human");
                return true;
            }
        }
    }

    public class OccultManager
    {
        private readonly List<OccultBaseClass> mOccults = new List<OccultBaseClass>();

        public bool HasAnyOccultType() { return mOccults.Count > 0; }

        public bool DisallowClothesChange() { return false; }

        public bool HasOccultType(Sims3.UI.Hud.OccultTypes type) { return GetOccultType(type) != null; }

        public OccultBaseClass GetOccultType(Sims3.UI.Hud.OccultTypes type)
        {
            return mOccults.Find(delegate(OccultBaseClass o) { return o.ClassOccultType == type; });
        }

        /// <summary>The sim becomes an occult of the type (a fairy, a werewolf, ...).</summary>
        public void AddOccultType(Sims3.UI.Hud.OccultTypes type)
        {
            OccultBaseClass occult = type == Sims3.UI.Hud.OccultTypes.Fairy ? new OccultFairy() : (type == Sims3.UI.Hud.OccultTypes.Werewolf ? new OccultWerewolf() : new OccultBaseClass());
            occult.ClassOccultType = type;
            mOccults.Add(occult);
            Host.Log("occult added: " + type);
        }

        /// <summary>The occult types that the installed game has: with every pack installed, each.</summary>
        public static bool IsOccultTypeSupportedWithCurrentInstall(Sims3.UI.Hud.OccultTypes type) { return true; }

        public static Sims3.UI.Hud.OccultTypesAll ConvertOccultTypeToOccultTypesAll(Sims3.UI.Hud.OccultTypes type) { return (Sims3.UI.Hud.OccultTypesAll)(uint)type; }

        public static string GetSingularOccultName(Sims3.UI.Hud.OccultTypesAll type) { return type.ToString(); }

        public string GetSleepFXName() { return "zzz"; }
    }

    /// <summary>The idles that sims play.</summary>
    public class IdleManager
    {
        [Flags]
        public enum CryingReasons
        {
            None = 0,
            Hungry = 1,
            DiaperNeedsChange = 2,
            Lonely = 4,
            QueasyFromSwing = 8,
            WhiningInLot = 16,
        }

        /// <summary>A baby cries only where a run makes it.</summary>
        public bool IsCrying;
        public CryingReasons cryingCauses;

        /// <summary>Whether the child cries for some cause on its lot.</summary>
        public bool IsCryingOnLot
        {
            get { return IsCrying; }
        }

        /// <summary>The cause no longer makes the child cry; with no cause left it stops.</summary>
        public void StopCrying(CryingReasons reason)
        {
            cryingCauses &= ~reason;
            if (IsCrying && cryingCauses == CryingReasons.None)
            {
                IsCrying = false;
            }
        }

        /// <summary>Schedules the buff's distress idle: the host plays no idles.</summary>
        public void ScheduleIdle(IdleAnimationPriority priority, BuffInstance bi) { }

        public static string ChooseTraitIdle(TraitNames trait, Sims3.SimIFace.CAS.CASAgeGenderFlags age, Sims3.SimIFace.CAS.CASAgeGenderFlags species, out bool closeLoop, out ProductVersion notAllowedInProductVersion)
        {
            closeLoop = false;
            notAllowedInProductVersion = ProductVersion.Undefined;
            return "idle_" + trait;
        }
    }

    public class Trait
    {
        public TraitNames Guid;

        public TraitNames TraitGuid
        {
            get { return Guid; }
        }
    }

    public class TraitManager
    {
        /// <summary>The traits that a sim may hold at most.</summary>
        public const int kMaxTraits = 5;
        private readonly HashSet<TraitNames> mTraits = new HashSet<TraitNames>();

        public static Trait GetTraitFromDictionary(TraitNames trait) { return new Trait { Guid = trait }; }

        public bool TraitsMaxed() { return mTraits.Count >= kMaxTraits; }

        /// <summary>The sim's traits that the trait cannot be held with; the host knows of no such pairs.</summary>
        public List<Trait> GetConflictingTraitsWithCurrentTraits(TraitNames trait) { return new List<Trait>(); }

        public bool CanAddTrait(ulong trait) { return !HasElement((TraitNames)trait) && !TraitsMaxed(); }

        public Trait GetRandomVisibleElement() { return mTraits.Count == 0 ? null : GetRandomElement(); }

        public Trait GetRandomElement() { return GetTraitFromDictionary(Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList(new List<TraitNames>(mTraits))); }

        public bool RemoveElement(TraitNames trait) { return mTraits.Remove(trait); }

        public bool HasElement(TraitNames trait) { return mTraits.Contains(trait); }

        public bool HasAnyElement(params TraitNames[] traits) { return Array.Exists(traits, HasElement); }

        public bool AddElement(TraitNames trait) { return mTraits.Add(trait); }

        /// <summary>A trait that the sim has and the player does not see.</summary>
        public bool AddHiddenElement(TraitNames trait) { return AddElement(trait); }
    }

    public class BuffMustachioedNPC
    {
        public const ulong kBuffMustachioedNPC = 0x1001;
    }

    public class BuffBotZappedByElectrician
    {
        public const BuffNames kBuffBotZappedByElectricianGuid = (BuffNames)0x1002;
    }

    public class BuffRefurbishing
    {
        public static BuffNames sRoboticFailBuffName = BuffNames.RobotRefurbishFailure;
        public static Origin sRoboticFailBuffOrigin = Origin.FromRobotFailure;
    }

    public static class TraitFunctions
    {
        /// <summary>Wakes a light sleeper on a disturbance; nothing disturbs a sim here.</summary>
        public static void CheckLightSleeperDisturbed(Sim sim) { }
    }

    public class BuffSinged
    {
        public const BuffNames kHasElectricBuffKey = (BuffNames)0x1003;
        public const Origin kSingedByBeginSinging = Origin.FromBeginSinging;

        /// <summary>The sim changes into its singed outfit.</summary>
        public static void SetupSingedOutfit(Sim sim) { sim.SwitchToOutfitWithoutSpin(Sims3.SimIFace.CAS.OutfitCategories.Singed); }

        public static void SingeViaInteraction(InteractionInstance interaction, Origin origin)
        {
            interaction.InstanceActor.BuffManager.AddElement(kHasElectricBuffKey, origin);
        }
    }

    public enum StartleType
    {
        Water,
        MakingNoise,
        TvTurnedOn,
    }

    /// <summary>Pets startled by an object: the host's pets take no notice.</summary>
    public static class PetStartleBehavior
    {
        public static void CheckForStartle(GameObject obj, StartleType type) { }
    }

    /// <summary>The tips that a trait gives a player: the host shows none.</summary>
    public static class TraitTipsManager
    {
        public enum TraitTipCounterIndex
        {
            SlobTrait,
            DaredevilTrait,
            DaredevilTookShowers,
            SlobSimsWalkedAwayFromFullPuddle,
            CouchPotatoWatchTVCount,
            TechnophobeSkipTVCount,
        }

        public const int kCouchPotatoCountOfWatchTvInteractions = 3;
        public const int kTechnophobeTraitCountOfWatchTvInteractions = 3;

        public const int kSlobTraitCountOfPuddles = 3;
        public const int kDaredevilCountOfShowersTaken = 3;
        public const ulong kDaredevilWalkAwayFromPoolOrHotTub = 13271263770231521888UL;
        public const ulong kSlobTraitWalkAwayFromPuddle = 13271263770231522784UL;

        public static void ShowTraitTip(ulong tip, Sim sim, TraitTipCounterIndex counter, int count) { }

        public static void ShowTraitTip(ulong tip, Sim sim) { }

        public const int kBooksReadCountToShowBookwormTraitTip = 5;
    }

    /// <summary>The buff of an exhausted sim; its PassOut is the game's fainting where the sim stands.</summary>
    public class BuffExhausted
    {
        [Tunable] public static float kPassOutMinutes = 30f;

        public sealed class PassOut : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public bool IgnoreExhaustedBuff;
            public bool SkipCollapseJig;

            private sealed class Definition : InteractionDefinition<Sim, Sim, PassOut>
            {
            }

            /// <summary>The sim lies out cold for the tuned minutes.</summary>
            protected override bool Run()
            {
                Host.Log(Actor.FullName + " passed out");
                Simulator.Sleep((uint)SimClock.ConvertToTicks(kPassOutMinutes, TimeUnit.Minutes));
                return true;
            }
        }
    }

    /// <summary>Buffs that the game gives sims from no actor's doing.</summary>
    public static class NonActorBuffs
    {
        public const BuffNames wetFormWetNessShockBuff = BuffNames.WetnessShock;
    }
}
