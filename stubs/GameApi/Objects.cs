// Part of the game stand-in: the game's own objects that the files look for, make or derive from
// (cars, mirrors, dressers, computers, phones, fountains, chew toys, soils, cakes and their
// cooking). Their own interactions run plainly; what the game reads of an object is traced.
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.CookingObjects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using StandIn;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class Vehicle : GameObject
    {
        public class CarTunables
        {
        }

        public virtual CarTunables CarTuning
        {
            get { return null; }
        }

        protected virtual string CarAudioSuffix
        {
            get { return null; }
        }

        protected virtual string GetInChirpSoundName
        {
            get { return null; }
        }

        protected virtual string GetOutChirpSoundName
        {
            get { return null; }
        }

        protected virtual bool ShouldAddNewCarSmell
        {
            get { return false; }
        }

        public virtual Slot[] GetPassengerSlots() { return new Slot[0]; }
    }

    public class CarOwnable : Vehicle
    {
        /// <summary>The shop that the player picks on the map: the first offered.</summary>
        public static GameObject ChooseStore(ShoppingRabbitHole[] stores)
        {
            Host.Log("store picker: " + stores.Length + " stores" + (stores.Length > 0 ? ", the first picked" : ""));
            return stores.Length > 0 ? stores[0] : null;
        }

        /// <summary>The lot that the player picks on the map: the first offered.</summary>
        public static GameObject ChooseLot(List<Lot> lots)
        {
            Host.Log("lot picker: " + lots.Count + " lots" + (lots.Count > 0 ? ", the first picked" : ""));
            return lots.Count > 0 ? lots[0] : null;
        }

        /// <summary>The community lots that the sim may go to: those it is not on.</summary>
        public static List<Lot> GetValidCommunityLots(Sim sim)
        {
            return LotManager.GetAllCommunityLots().FindAll(delegate(Lot lot) { return lot != sim.LotCurrent; });
        }
    }

    /// <summary>The game's carpools to work and school.</summary>
    public static class CarpoolManager
    {
        public sealed class GetInCarpool : Interaction<Sim, Sim>
        {
            protected override bool Run() { return true; }
        }
    }
}

namespace Sims3.Gameplay.Objects.Decorations
{
    public class Mirror : GameObject
    {
        public override void OnStartup()
        {
            AddInteraction(CheckSelfOutInMirror.Singleton);
        }

        public sealed class CheckSelfOutInMirror : Interaction<Sim, Mirror>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Mirror, CheckSelfOutInMirror>
            {
            }

            protected override bool Run()
            {
                return Actor.RouteToSlotAndCheckInUse(Target, Slot.RoutingSlot_0);
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.ShelvesStorage
{
    public class Dresser : GameObject
    {
        public override void OnStartup()
        {
            AddInteraction(ChangeClothes.Singleton);
        }

        /// <summary>Changes into the outfit of the selected key, or else another outfit.</summary>
        public sealed class ChangeClothes : Interaction<Sim, Dresser>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Dresser, ChangeClothes>
            {
            }

            protected override bool Run()
            {
                object key = SelectedObjects != null && SelectedObjects.Count > 0 ? SelectedObjects[0] : null;
                Actor.SwitchToOutfitWithoutSpin(key is OutfitCategories ? (OutfitCategories)key : Actor.ChooseRandomOutfitCategoryOtherThanCurrent(OutfitCategories.Everyday));
                return true;
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.Electronics
{
    public class Computer : GameObject
    {
        public static int RandomComputerSeed = 0;
        public static float kTechnophobeTraitMaximumChatTime = 30f;

        public sealed class ChatRandom : Interaction<Sim, Computer>
        {
        }

        public sealed class ChatSpecific : Interaction<Sim, Computer>
        {
        }
    }

    /// <summary>A sim's cell phone.</summary>
    public class PhoneCell : GameObject
    {
    }

    public abstract class PhoneCall
    {
        public enum AnswerType
        {
            DoubleClick,
            Ignore,
        }

        public virtual AnswerType GetAnswerType() { return AnswerType.DoubleClick; }

        protected internal virtual void OnAnswered() { }

        protected internal virtual void OnMissed() { }
    }

    public abstract class SimPhoneCall : PhoneCall
    {
        protected SimPhoneCall() { }

        protected SimPhoneCall(Sim target) { Target = target; }

        public Sim Target { get; private set; }
    }

    /// <summary>Calls to the household's phone: the host's player answers each one.</summary>
    public static class PhoneService
    {
        public static void PlaceCall(PhoneCall call, float timeoutMinutes)
        {
            Host.Log("phone call answered");
            call.OnAnswered();
        }
    }
}

namespace Sims3.Gameplay.Objects
{
    using System.Collections.Generic;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.SimIFace;
    using Sims3.UI;

    /// <summary>A place at an eating surface: the slot that a plate goes in, and the slot of
    /// the chair before it.</summary>
    public class SlotPair
    {
        public Slot FoodSlot;
        public Slot ChairSlot;

        public SlotPair(Slot foodSlot, Slot chairSlot)
        {
            FoodSlot = foodSlot;
            ChairSlot = chairSlot;
        }
    }

    /// <summary>The game's dining table, on whose surface objects stand; a chair in each of
    /// its four containment slots faces the food slot of the same number.</summary>
    public class TableDining : GameObject, ISurface, IEatingSurface
    {
        public SlotPair[] FoodSlotPairs
        {
            get
            {
                return new SlotPair[] { new SlotPair(Slot.FoodSlot_0, Slot.ContainmentSlot_0), new SlotPair(Slot.FoodSlot_1, Slot.ContainmentSlot_1), new SlotPair(Slot.FoodSlot_2, Slot.ContainmentSlot_2), new SlotPair(Slot.FoodSlot_3, Slot.ContainmentSlot_3) };
            }
        }

        public Sims3.Gameplay.ObjectComponents.SurfacePair Surface
        {
            get { return new Sims3.Gameplay.ObjectComponents.SurfacePair(null, this); }
        }
    }

    /// <summary>The cane that an elder walks with, and the posture of holding it.</summary>
    public class Cane : GameObject
    {
        public class HoldingCanePosture : Posture
        {
        }
    }

    /// <summary>The game's day at school in the school's rabbit hole: traced.</summary>
    public sealed class GoToSchoolInRabbitHole : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, GoToSchoolInRabbitHole>
        {
        }

        protected override bool Run()
        {
            Host.Log(Actor.FullName + " goes to school");
            return true;
        }
    }

    /// <summary>The game's day at work in the job's rabbit hole: traced.</summary>
    public sealed class WorkInRabbitHole : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, WorkInRabbitHole>
        {
        }

        protected override bool Run()
        {
            Host.Log(Actor.FullName + " goes to work");
            return true;
        }
    }

    /// <summary>The game's visit of a community lot: traced.</summary>
    public sealed class VisitCommunityLot : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, VisitCommunityLot>
        {
        }

        protected override bool Run()
        {
            Host.Log(Actor.FullName + " visits " + ((Sims3.Gameplay.Core.Lot)Target).Name);
            return true;
        }
    }

    /// <summary>A dead sim's tombstone; its ghost can come out of it.</summary>
    public class Urnstone : GameObject
    {
        public SimDescription DeadSimsDescription;
        public Sim MyGhost;

        public void SetDeadSimDescription(SimDescription sim) { DeadSimsDescription = sim; }

        public bool GhostSpawn(bool a, Vector3 position, Lot lot, bool b) { return GhostSpawn(a, position, lot, b, 0f); }

        /// <summary>The dead sim's ghost appears at the place.</summary>
        public bool GhostSpawn(bool a, Vector3 position, Lot lot, bool b, float hauntMinutes)
        {
            MyGhost = DeadSimsDescription.CreatedSim ?? DeadSimsDescription.Instantiate(position);
            DeadSimsDescription.IsGhost = true;
            Host.Log("ghost of " + DeadSimsDescription.FullName + " appears");
            return true;
        }
    }

    /// <summary>The game's scale of quality, worst to best after Any.</summary>
    public enum Quality
    {
        Any,
        Horrifying,
        Putrid,
        Disgusting,
        Terrible,
        Bad,
        Poor,
        Neutral,
        Nice,
        VeryNice,
        Great,
        Excellent,
        Amazing,
        Outstanding,
        Spectacular,
        Perfect,
        Normal = Neutral,
        Gross = Horrifying,
        Fair = Neutral,
        Good = Nice,
        Burnt = Perfect + 1,
        Finest,
        Awesome,
    }

    /// <summary>A store's buy dialog: the host's player buys one of the first item offered, paying
    /// its price with the store's markup and the sale taken off, when the funds cover it.</summary>
    /// <summary>The kinds of the game's registers, by id.</summary>
    public enum RegisterType : uint
    {
        VegetableStandClassic = 145372705,
    }

    /// <summary>A register where sims buy what an object sells.</summary>
    public interface IShoppingRegister
    {
    }

    /// <summary>A register that sells items its owner leaves with it.</summary>
    public interface IConsignmentRegister
    {
    }

    /// <summary>The numbers of the qualities.</summary>
    public static class QualityHelper
    {
        public static float GetQualityValue(Quality quality) { return (float)quality; }
    }

    /// <summary>A curve through points: its value at x, straight between the points and level
    /// beyond the ends.</summary>
    public class Curve
    {
        private readonly float[] mX;
        private readonly float[] mY;

        public Curve(float[] x, float[] y)
        {
            mX = x;
            mY = y;
        }

        public float Fx(float x)
        {
            if (x <= mX[0])
            {
                return mY[0];
            }
            for (int i = 1; i < mX.Length; i++)
            {
                if (x <= mX[i])
                {
                    return mY[i - 1] + (mY[i] - mY[i - 1]) * (x - mX[i - 1]) / (mX[i] - mX[i - 1]);
                }
            }
            return mY[mY.Length - 1];
        }
    }

    /// <summary>A shop of the town (a grocery, a bookstore), a rabbit hole that sims go into to shop.</summary>
    public class ShoppingRabbitHole : RabbitHole
    {
        /// <summary>The shop's own shopping, that a sim does inside: traced.</summary>
        public sealed class Shop : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, Shop>
            {
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " shops at " + Target);
                return true;
            }
        }

        public InteractionDefinition GetObjectSpecificShoppingInteractionDefinition() { return Shop.Singleton; }

        public delegate void ShoppingFinished(Sim customer, bool boughtItemForFamilyInventory);

        public delegate List<ISellableUIItem> CreateSellableCallback(Sim customer);

        public static void StartShopping(Sim customer, Dictionary<string, List<StoreItem>> items, float percentModifier, int salePercent, int a, object b, Inventory destination, object c, ShoppingFinished finished, CreateSellableCallback sellables, bool d)
        {
            foreach (List<StoreItem> tab in items.Values)
            {
                if (tab.Count == 0)
                {
                    continue;
                }
                StoreItem item = tab[0];
                int price = (int)System.Math.Round(item.Price * (1f + percentModifier / 100f) * (1f - salePercent / 100f));
                if (customer.FamilyFunds < price)
                {
                    Host.Log("shop: " + customer.FullName + " cannot afford " + item.Name + " (" + price + ")");
                    break;
                }
                customer.ModifyFunds(-price);
                Simulator.ObjectInitParameters init = new Simulator.ObjectInitParameters();
                GameObject bought = GameObject.Find(item.CreateObject(item.CustomData, ref init, Quality.Normal));
                destination.TryToAdd(bought);
                // The dialog tells the store that opened it of the purchase and the price paid.
                System.Reflection.MethodInfo onBought = ShoppingModel.CurrentStore == null ? null : ShoppingModel.CurrentStore.GetType().GetMethod("OnBoughtItem");
                if (onBought != null)
                {
                    onBought.Invoke(ShoppingModel.CurrentStore, new object[] { customer, bought, price });
                }
                break;
            }
            // The player also leaves with the store the first object that it takes on consignment.
            ConsignableUIItem consignable = sellables == null ? null : sellables(customer).Find(delegate(ISellableUIItem i) { return i is ConsignableUIItem; }) as ConsignableUIItem;
            if (consignable != null)
            {
                Host.Log("consigned: " + consignable.Object);
                Inventory.Containing(consignable.Object).TryToRemove(consignable.Object);
                consignable.Consigned(customer, consignable.Object);
            }
            ShoppingModel.CurrentStore = null;
            finished(customer, false);
        }
    }
}

namespace Sims3.Gameplay.RealEstate
{
    using System.Collections.Generic;
    using Sims3.Gameplay.Core;

    public class PropertyOwner
    {
        public Household OwningHousehold;
    }

    public class PropertyData
    {
        public ulong LotId;
        public PropertyOwner Owner;
    }

    /// <summary>The properties that households own: the host's households own none.</summary>
    public static class RealEstateManager
    {
        public static List<PropertyData> AllPropertiesFromAllHouseholds() { return new List<PropertyData>(); }
    }
}

namespace Sims3.Gameplay.Objects.Environment
{
    /// <summary>The game's fountain: it runs its effect and sound, and sims view it from its
    /// viewing distance.</summary>
    public class Fountain : GameObject, IViewable
    {
        protected virtual string VfxName
        {
            get { return null; }
        }

        protected virtual string SoundName
        {
            get { return null; }
        }

        protected virtual float MinViewingDistance
        {
            get { return 0f; }
        }

        protected virtual float MaxViewingDistance
        {
            get { return 0f; }
        }

        public override void OnStartup()
        {
            AddInteraction(ViewObjects.Singleton);
            Host.Log(this + " runs effect " + VfxName + " and sound " + SoundName);
        }

        public string GetViewInteractionName(Sim actor) { return ViewObjects.DefaultInteractionName; }

        public float MinDistanceFromObjectToView
        {
            get { return MinViewingDistance; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return MaxViewingDistance; }
        }

        public bool IsViewable(Sim viewingSim) { return true; }

        public void OnView(Sim viewingSim) { }

        public GameObject GetViewRouteTarget() { return this; }

        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState) { return false; }
    }
}

namespace Sims3.Gameplay.Objects.Pets
{
    public enum PetSurfaceType
    {
        NonSurface,
        Surface,
    }

    /// <summary>A pet on a surface (a sofa, a bed) or on the floor beside it.</summary>
    public class PetSurfacePosture : Posture
    {
        public bool IsMirrored;
        public bool IsOnFloor;
    }

    /// <summary>A pet sitting on the ground, and the game's sitting down.</summary>
    public class PetSittingOnGroundPosture : Posture
    {
        public sealed class PetSitOnGround : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, PetSitOnGround>
            {
            }

            protected override bool Run()
            {
                Actor.Posture = new PetSittingOnGroundPosture();
                return true;
            }
        }
    }

    /// <summary>The game's chew toy: a pet picks it up and chews it.</summary>
    public class ChewToy : GameObject, ICarryable
    {
        public override void OnStartup()
        {
            AddInteraction(ChewOn.Singleton);
        }

        public sealed class ChewOn : Interaction<Sim, ChewToy>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, ChewToy, ChewOn>
            {
                protected override bool Test(Sim actor, ChewToy target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !actor.SimDescription.IsHuman;
                }
            }

            protected override bool Run()
            {
                ICarryableHasProductVersion carried = Target as ICarryableHasProductVersion;
                Host.Log(Actor.FullName + " carries " + Target + " (" + (carried != null ? carried.CarryProductVersion : ProductVersion.BaseGame) + ")");
                return Actor.RouteToObjectRadius(Target, 0.5f);
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>What a plant or seed grows, and how well the player knows it.</summary>
    public class PlantableComponent
    {
        public float QualityLevel;
        public PlayerDisclosure PlayerKnowledgeOfPlantableType;
    }

    public enum PlayerDisclosure
    {
        Unknown,
        Exposed,
        Default,
        AllAccess,
        DiscoveredDontShowData,
        AlwaysVisible,
        Hidden,
    }

    public enum PlantRarity
    {
        Common,
        Uncommon,
        Rare,
        VeryLow,
        Medium,
    }

    /// <summary>The game's seeds: a random one of the rarity, made off the lot.</summary>
    public static class PlantHelper
    {
        public static IGameObject CreateRandomPlantable(PlantRarity rarity, Sims3.Gameplay.Objects.Quality quality, bool a, PlayerDisclosure disclosure) { return CreateRandomPlantable(rarity, quality, a, false, disclosure); }

        public static IGameObject CreateRandomPlantable(PlantRarity rarity, Sims3.Gameplay.Objects.Quality quality, bool a, bool b, PlayerDisclosure disclosure)
        {
            GameObject seed = Host.CreateOutOfWorld(rarity + "Seed");
            Host.Log("a seed: " + seed.ObjectInstanceName + " (" + quality + ")");
            return seed;
        }
    }

    /// <summary>The game's object that spawns others on its lot now and then; here it spawns only
    /// when made to.</summary>
    public class ObjectSpawner : GameObject
    {
        /// <summary>The spawner tries to spawn at once, out of its schedule: traced.</summary>
        public void ForceAnUnscheduledSpawnAttempt() { Host.Log(GetType().Name + " spawns"); }
    }

    public class SeedSpawnerRarity : ObjectSpawner
    {
        public class SeedSpawnerTuning
        {
        }

        public virtual SeedSpawnerTuning TuningSeedSpawner
        {
            get { return null; }
        }
    }

    public enum PlantGrowthState
    {
        Planted,
        Sprout,
        Young,
        Mature,
        Harvest,
        Dead,
        /// <summary>The host's plants flower as they ripen.</summary>
        Flowering = Harvest,
    }

    /// <summary>A plant in the garden: its water, quality, weeds, fertilizer and growth.</summary>
    public class Plant : GameObject
    {
        public bool Alive = true;
        public float WaterLevel;
        public float QualityLevel;
        public bool HasWeeds;
        public PlantGrowthState GrowthState;

        /// <summary>The plant quality level in the middle of the quality's band: one level a step.</summary>
        public static float GetQualityLevelMedian(Quality quality) { return (float)quality; }

        public void ApplyFertilizer(float strength, int days)
        {
            Host.Log(this + " fertilized: " + strength + " for " + days + " days");
        }

        public void SetGrowthState(PlantGrowthState state)
        {
            Host.Log(this + " grows: " + GrowthState + " -> " + state);
            GrowthState = state;
        }

        /// <summary>The game's growth step: a plant grows a state until it can be harvested.</summary>
        public void EvaluatePlantGrowth()
        {
            if (GrowthState < PlantGrowthState.Harvest)
            {
                SetGrowthState(GrowthState + 1);
            }
        }
    }

    public class OmniPlant : Plant
    {
    }

    /// <summary>A plant that grows produce in its slots, which a harvest takes.</summary>
    public class HarvestPlant : Plant
    {
        /// <summary>The plant's produce is harvested for the sim: into its inventory.</summary>
        public void OnSuctioned(Sim sim, bool b)
        {
            foreach (Slot slot in GetContainmentSlots())
            {
                GameObject produce = GetContainedObject(slot) as GameObject;
                if (produce != null)
                {
                    produce.UnParent();
                    sim.Inventory.TryToAdd(produce);
                }
            }
            Host.Log(this + " harvested for " + sim.FullName);
        }
    }

    public class MoneyTree : Plant
    {
    }

    /// <summary>A seed that is not food, in a sim's inventory.</summary>
    public class PlantableNonIngredient : GameObject
    {
        public bool IsSeed = true;

        public PlantableNonIngredient() { Plantable = new PlantableComponent(); }

        /// <summary>The plant that the seed's data grows, made off the lot.</summary>
        public static PlantableNonIngredient Create(PlantableNonIngredientData data)
        {
            PlantableNonIngredient plant = data.Name == "Death Flower Bush" ? new DeathFlower() : new PlantableNonIngredient();
            plant.ObjectInstanceName = data.Name;
            return plant;
        }
    }

    /// <summary>A seed that is not food, by its name.</summary>
    public class PlantableNonIngredientData
    {
        public string Name;

        public static PlantableNonIngredientData GetSeedDataForName(string name) { return new PlantableNonIngredientData { Name = name }; }
    }

    /// <summary>The death flower bush, grown from its seed.</summary>
    public class DeathFlower : PlantableNonIngredient
    {
    }

    /// <summary>The game's soil that plants its crop by itself when it is placed.</summary>
    public class SoilAutoPlant : GameObject
    {
        public virtual string GetPlantableNameKey() { return null; }

        public override void OnStartup()
        {
            Host.Log(this + " plants " + GetPlantableNameKey());
        }
    }
}

namespace Sims3.Gameplay.Objects.CookingObjects
{
    /// <summary>The large bowl that a cook prepares food in.</summary>
    public class BowlLarge : Sims3.Gameplay.Abstracts.GameObject
    {
    }

    /// <summary>A dish that holds food for a sim to eat.</summary>
    public enum FoodCookState
    {
        Raw,
        Cooked,
        Gourmet,
        Burnt,
        Burned = Burnt,
    }

    /// <summary>The food itself, on its plate or dish.</summary>
    public class FoodProp : GameObject
    {
        public static FoodProp Create(string model, ProductVersion version) { return Create(model); }

        public static FoodProp Create(string model)
        {
            FoodProp prop = (FoodProp)Host.CreateOutOfWorld("FoodProp");
            prop.ObjectInstanceName = model;
            return prop;
        }
    }

    /// <summary>A dish that holds food for a sim to eat: the food's recipe, state and quality.</summary>
    public class ServingContainer : GameObject, ICarryable, IFoodContainer
    {
        public CookingProcess CookingProcess = new CookingProcess();
        private FoodProp mFood;

        public FoodProp GetContainedFood() { return mFood; }

        public void DestroyContainedFood()
        {
            if (mFood != null)
            {
                mFood.Destroy();
                mFood = null;
            }
        }

        public void FoodCookStateChanged(FoodCookState state) { Host.Log(this + " food " + state); }

        public void StartSmokeSteamVFX() { }

        /// <summary>Fills the dish with the recipe's food of the quality.</summary>
        public void CreateFinishedFoodFromRecipe(Recipe recipe, Recipe.MealQuantity quantity, Quality quality, int a, Sim cook, bool b)
        {
            CookingProcess = new CookingProcess { Recipe = recipe, Quantity = quantity, Quality = quality, Container = this };
            mFood = (FoodProp)Host.CreateOutOfWorld("FoodProp");
            Host.Log(this + " holds " + recipe.Key + " (" + quality + ")");
        }

        /// <summary>The game's scraping of the dish into the trash: the food and dish are gone.</summary>
        public sealed class ServingContainer_CleanUp : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, ServingContainer_CleanUp>
            {
            }

            protected override bool Run()
            {
                CarrySystem.ExitCarry(Actor);
                Target.Destroy();
                return true;
            }
        }
    }

    public class Plate : ServingContainer
    {
        public Recipe Recipe
        {
            get { return CookingProcess.Recipe; }
        }

        /// <summary>The food on the plate.</summary>
        public GameObject ThingToEat;
    }

    /// <summary>A serving dish for a group.</summary>
    public class ServingContainerGroup : ServingContainer
    {
        /// <summary>The game's call of the sims to the meal: each called sim takes a plate of the
        /// dish, while it is there, and eats it.</summary>
        public sealed class CallToMeal : Interaction<Sim, ServingContainerGroup>
        {
            public sealed class Definition : InteractionDefinition<Sim, ServingContainerGroup, CallToMeal>
            {
                public readonly List<Sim> Sims;

                public Definition(List<Sim> sims, string text, string[] path) { Sims = sims; }
            }

            protected override bool Run()
            {
                foreach (Sim sim in ((Definition)InteractionDefinition).Sims)
                {
                    Host.Log(sim.FullName + " called to the meal");
                    if (!Target.HasBeenDestroyed)
                    {
                        Plate plate = (Plate)Host.CreateOutOfWorld("Plate");
                        plate.CookingProcess = Target.CookingProcess;
                        Host.Log(sim.FullName + " eats a plate of " + plate.Recipe.Key);
                        EatHeldFood.SendMealEvents(sim, plate);
                        plate.Destroy();
                    }
                }
                return true;
            }
        }
    }

    public enum UtensilType
    {
        None,
    }

    /// <summary>The game's eating of a food: the food's definition, that drinks derive from.</summary>
    public sealed class Eat : Interaction<Sim, IEdible>
    {
        public class Definition : InteractionDefinition<Sim, IEdible, Eat>
        {
        }

        protected override bool Run() { return true; }
    }

    /// <summary>The game's eating of the food that the sim holds: runs plainly.</summary>
    public sealed class EatHeldFood : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, GameObject, EatHeldFood>
        {
        }

        /// <summary>The sim eats the food in its hands; the meal's events are sent and the dish is done.</summary>
        protected override bool Run()
        {
            IEdible edible = Target as IEdible;
            if (edible != null)
            {
                edible.BeforeEatingCallback(Actor);
                edible.FinishedEatingCallback(Actor);
            }
            SendMealEvents(Actor, Target);
            CarrySystem.ExitCarry(Actor);
            Target.Destroy();
            return true;
        }

        /// <summary>Eating a meal sends both of the game's meal events.</summary>
        public static void SendMealEvents(Sim sim, GameObject food)
        {
            Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kEatMeal, sim, food);
            Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kAteMeal, sim, food);
        }
    }

    /// <summary>A tray of food made ready to cook: the food's prop in a slot of the tray.</summary>
    public class FoodTray : GameObject, ICarryable
    {
        public void CreateFoodProp(Slot slot, string model)
        {
            FoodProp.Create(model).ParentToSlot(this, slot);
        }
    }

    /// <summary>The game's meals: the meal time, and whether a recipe can be made now.</summary>
    public static class Food
    {
        public static Recipe.MealTime GetCurrentMealTime()
        {
            float hour = SimClock.ElapsedTime(TimeUnit.Hours) % 24f;
            return hour < 11f ? Recipe.MealTime.Breakfast : (hour < 16f ? Recipe.MealTime.Lunch : Recipe.MealTime.Dinner);
        }

        public static string GetMealTimeString(Recipe.MealTime mealTime)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/CookingObjects/Food:" + mealTime);
        }

        /// <summary>Whether the sim can make the recipe: with its ingredients at hand, or the money to
        /// buy them, when they are checked.</summary>
        public static Recipe.CanMakeFoodTestResult CanMake(Recipe recipe, bool checkIngredients, bool checkForStovesCountersEtc, Recipe.MealTime mealTime, Recipe.MealRepetition repetition, Lot lotToMakeOn, Sim sim, Recipe.MealQuantity quantity, int cost, GameObject objectClickedOn)
        {
            if (checkIngredients && sim.FamilyFunds < cost && recipe.IngredientsAll.Exists(delegate(IngredientData data) { return recipe.FindIngredient(sim, data) == null; }))
            {
                return Recipe.CanMakeFoodTestResult.MissingIngredients;
            }
            return Recipe.CanMakeFoodTestResult.OK;
        }

        /// <summary>Whether the result lets the recipe be made; else the reason, as the menu's tooltip.</summary>
        public static bool PrepareTestResultCheckAndGrayedOutPieMenuSet(Sim sim, Recipe recipe, Recipe.CanMakeFoodTestResult result, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (result == Recipe.CanMakeFoodTestResult.OK)
            {
                return true;
            }
            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/CookingObjects/Food:" + result));
            return false;
        }
    }

    /// <summary>A menu entry that makes a recipe: one entry for each recipe that the object offers.</summary>
    public abstract class FoodMenuInteractionDefinition<TTarget, TInteraction> : InteractionDefinition<Sim, TTarget, TInteraction>
        where TTarget : class, IGameObject
        where TInteraction : InteractionInstance, new()
    {
        public string MenuText;
        public Recipe ChosenRecipe;
        public string[] MenuPath;
        public GameObject ObjectClickedOn;
        public Recipe.MealDestination Destination;
        public Recipe.MealQuantity Quantity;
        public Recipe.MealRepetition Repetition;
        public bool WasHaveSomething;
        public int Cost;

        protected FoodMenuInteractionDefinition() { }

        protected FoodMenuInteractionDefinition(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost)
        {
            MenuText = menuText;
            ChosenRecipe = recipe;
            MenuPath = menuPath;
            ObjectClickedOn = objectClickedOn;
            Destination = destination;
            Quantity = quantity;
            Repetition = repetition;
            WasHaveSomething = bWasHaveSomething;
            Cost = cost;
        }

        protected abstract FoodMenuInteractionDefinition<TTarget, TInteraction> Create(string menuText, Recipe recipe, string[] menuPath, GameObject objectClickedOn, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, bool bWasHaveSomething, int cost);

        protected abstract bool SpecificTest(Sim actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

        protected override bool Test(Sim actor, TTarget target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return SpecificTest(actor, target, isAutonomous, ref greyedOutTooltipCallback);
        }

        protected override string GetInteractionName(Sim actor, TTarget target, InteractionObjectPair iop)
        {
            return MenuText;
        }

        public override string[] GetPath(bool isFemale)
        {
            return MenuPath ?? new string[0];
        }
    }

    /// <summary>What is cooked, of which recipe and quantity, into which container.</summary>
    public class CookingProcess
    {
        public Recipe Recipe;
        public Recipe.MealQuantity Quantity;
        public IGameObject Container;
        public Quality Quality;
        public FoodCookState FoodState;
        public int FoodPoints;

        public CookingProcess() { }

        public CookingProcess(Recipe recipe, object a, object b, object c, Recipe.MealDestination destination, Recipe.MealQuantity quantity, Recipe.MealRepetition repetition, object d, object e, IGameObject container, object f)
        {
            Recipe = recipe;
            Quantity = quantity;
            Container = container;
        }
    }
}

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Recipe
    {
        public enum MealTime
        {
            Breakfast,
            Lunch,
            Dinner,
        }

        public enum CanMakeFoodTestResult
        {
            OK,
            MissingIngredients,
            NeedIngredients,
            IncorrectMealTimeOfDay,
            MakeNoReason = OK,
        }

        /// <summary>The recipe's models: the empty single serving's model and material, as "model#material".</summary>
        public class ModelsAndMaterialsData
        {
            public string SingleServingEmpty;
        }

        public enum MealDestination
        {
            CurrentLot,
            ToGo,
        }

        public enum MealQuantity
        {
            Single,
            Multiple,
            Family,
            AtLeastTwo,
            One,
        }

        public enum MealRepetition
        {
            OnlyOne,
            One,
        }

        public static readonly Dictionary<string, Recipe> NameToRecipeHash = new Dictionary<string, Recipe>();
        public static readonly List<Recipe> Recipes = new List<Recipe>();
        public string Key;
        public bool IsVegetarian;
        public int CookingSkillLevelRequired;

        /// <summary>A recipe is named by its key (a picker's answer names it so).</summary>
        public override string ToString() { return Key; }
        public int Cost;
        public readonly List<IngredientData> IngredientsAll = new List<IngredientData>();
        public readonly ModelsAndMaterialsData ModelsAndMaterials = new ModelsAndMaterialsData();

        public string SpecificNameKey
        {
            get { return "Gameplay/Excel/RecipeMasterList/Data:" + Key; }
        }

        public string GenericName
        {
            get { return Sims3.Gameplay.Utilities.Localization.LocalizeString(SpecificNameKey); }
        }

        /// <summary>Registers each row of the data's Recipe table under its Key: its ingredients
        /// (a comma list of ingredient keys), cost, cooking level and empty serving.</summary>
        public static void LoadRecipeData(XmlDbData data, bool isStore)
        {
            foreach (XmlDbRow row in data.Tables["Recipe"].Rows)
            {
                Recipe recipe = new Recipe { Key = row.GetString("Key"), IsVegetarian = row.GetString("Vegetarian") == "True" };
                int.TryParse(row.GetString("CookingSkillLevelRequired"), out recipe.CookingSkillLevelRequired);
                int.TryParse(row.GetString("Cost"), out recipe.Cost);
                int.TryParse(row.GetString("RegisterValue"), out recipe.RegisterValue);
                recipe.IsPetFood = row.GetString("PetFood") == "True";
                recipe.AvailableForBreakfast = row.GetString("Breakfast") == "True";
                recipe.AvailableForBrunch = row.GetString("Brunch") == "True";
                recipe.AvailableForLunch = row.GetString("Lunch") == "True";
                recipe.AvailableForDinner = row.GetString("Dinner") == "True";
                System.Enum.TryParse(row.GetString("Favorite"), out recipe.Favorite);
                recipe.ModelsAndMaterials.SingleServingEmpty = row.GetString("SingleServingEmpty");
                foreach (string key in row.GetString("Ingredients").Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    IngredientData ingredient;
                    if (!IngredientData.NameToDataMap.TryGetValue(key, out ingredient))
                    {
                        ingredient = IngredientData.NameToDataMap[key] = new IngredientData { Key = key };
                    }
                    recipe.IngredientsAll.Add(ingredient);
                }
                NameToRecipeHash[recipe.Key] = recipe;
                Recipes.Add(recipe);
            }
        }

        /// <summary>The recipe's price when its ingredients are bought.</summary>
        public int CalculateCost(Sim sim) { return Cost; }

        /// <summary>The recipe's price less the ingredients at hand in the lists: here its cost.</summary>
        public int CalculateCost(List<Ingredient> ingredients, List<Ingredient> more) { return Cost; }

        /// <summary>What a register sells the dish for: the recipe's own price, where it has one.</summary>
        public int RegisterValue;
        public bool IsPetFood;
        public bool AvailableForBreakfast;
        public bool AvailableForBrunch;
        public bool AvailableForLunch;
        public bool AvailableForDinner;
        /// <summary>The favorite food that the dish is.</summary>
        public Sims3.Gameplay.CAS.FavoriteFoodType Favorite;

        public ThumbnailKey GetThumbnailKey(ThumbnailSize size) { return new ThumbnailKey(); }

        /// <summary>The ingredients in the inventory that can be cooked.</summary>
        public static List<Ingredient> GetCookableIngredients(Inventory inventory) { return inventory.FindAll<Ingredient>(false); }

        /// <summary>An ingredient of the data at hand: in the sim's inventory, the family's, or the fridge.</summary>
        public Ingredient FindIngredient(Sim sim, IngredientData data)
        {
            foreach (Inventory inventory in new Inventory[] { sim.Inventory, sim.Household.SharedFamilyInventory.Inventory, sim.Household.SharedFridgeInventory.Inventory })
            {
                Ingredient found = GetCookableIngredients(inventory).Find(delegate(Ingredient i) { return i.Key == data.Key; });
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Takes each of the recipe's ingredients that is at hand out of its inventory, into
        /// the list; where one is missing, the household buys them at the recipe's cost. Whether the
        /// sim has what the recipe needs.</summary>
        public bool UseUpIngredientsFrom(Sim sim, ref List<Ingredient> ingredients, MealQuantity quantity)
        {
            bool missing = false;
            foreach (IngredientData data in IngredientsAll)
            {
                Ingredient ingredient = FindIngredient(sim, data);
                if (ingredient == null)
                {
                    missing = true;
                    continue;
                }
                Inventory.Containing(ingredient).TryToRemove(ingredient);
                ingredients.Add(ingredient);
                Host.Log(data.Key + " used up for " + Key);
            }
            if (missing)
            {
                if (sim.FamilyFunds < CalculateCost(sim))
                {
                    return false;
                }
                sim.ModifyFunds(-CalculateCost(sim));
            }
            return true;
        }

        /// <summary>The recipe's food, finished: on a plate for one, in a serving dish for more.</summary>
        public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality)
        {
            return CreateFinishedFood(quantity, quality, null);
        }

        public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim cook, int a, bool b) { return CreateFinishedFood(quantity, quality, cook); }

        public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim cook)
        {
            ServingContainer container = (ServingContainer)Host.CreateOutOfWorld(quantity == MealQuantity.Single ? "Plate" : "ServingContainerGroup");
            container.CreateFinishedFoodFromRecipe(this, quantity, quality, 0, cook, false);
            return container;
        }
    }

    /// <summary>An ingredient of the game's data, by its key.</summary>
    public class IngredientData
    {
        public string Key;
        public string Type;
        /// <summary>The tab of the shops that sell it ("Produce" for a fruit or vegetable), its worth.</summary>
        public string UiTab;
        public bool IsMushrooms;
        public int Price = 10;

        /// <summary>The game's ingredients that the files name.</summary>
        public static readonly Dictionary<string, IngredientData> NameToDataMap = new Dictionary<string, IngredientData>
        {
            { "Egg", new IngredientData { Key = "Egg" } },
            { "Lemon", new IngredientData { Key = "Lemon", Type = "Fruit", UiTab = "Produce" } },
            { "Lime", new IngredientData { Key = "Lime", Type = "Fruit", UiTab = "Produce" } },
            { "Apple", new IngredientData { Key = "Apple", Type = "Fruit", UiTab = "Produce" } },
            { "Grapes", new IngredientData { Key = "Grapes", Type = "Fruit", UiTab = "Produce" } },
            { "Carrot", new IngredientData { Key = "Carrot", Type = "Vegetable", UiTab = "Produce" } },
            { "Tomato", new IngredientData { Key = "Tomato", Type = "Vegetable", UiTab = "Produce" } },
            { "Potato", new IngredientData { Key = "Potato", Type = "Vegetable", UiTab = "Produce" } },
            { "Watermelon", new IngredientData { Key = "Watermelon", Type = "Fruit", UiTab = "Produce" } },
            { "EggPlant", new IngredientData { Key = "EggPlant", Type = "Vegetable", UiTab = "Produce" } },
            { "Banana", new IngredientData { Key = "Banana", Type = "Fruit", UiTab = "Produce" } },
            { "VampireFruit", new IngredientData { Key = "VampireFruit", Type = "Fruit", UiTab = "Produce" } },
            { "Lifefruit", new IngredientData { Key = "Lifefruit", Type = "Fruit", UiTab = "Produce" } },
            { "Lettuce", new IngredientData { Key = "Lettuce", Type = "Vegetable" } },
            { "Onion", new IngredientData { Key = "Onion", Type = "Vegetable" } },
            { "Bell Pepper", new IngredientData { Key = "Bell Pepper", Type = "Vegetable" } },
            { "Garlic", new IngredientData { Key = "Garlic", Type = "Vegetable" } },
            { "Flame Fruit", new IngredientData { Key = "Flame Fruit", Type = "Fruit" } },
            { "RainbowTrout", new IngredientData { Key = "RainbowTrout", Type = "Fish" } },
            { "BlackGoldfish", new IngredientData { Key = "BlackGoldfish", Type = "Fish" } },
            { "Salmon", new IngredientData { Key = "Salmon" } },
            { "Rice", new IngredientData { Key = "Rice" } },
            { "Chicken", new IngredientData { Key = "Chicken" } },
            { "BellPepper", new IngredientData { Key = "BellPepper" } },
            { "Steak", new IngredientData { Key = "Steak" } },
            { "Lobster", new IngredientData { Key = "Lobster" } },
            { "Shrimp", new IngredientData { Key = "Shrimp" } },
            { "Flour", new IngredientData { Key = "Flour" } },
            { "Cheese", new IngredientData { Key = "Cheese" } },
            { "Sausage", new IngredientData { Key = "Sausage" } },
            { "Pasta", new IngredientData { Key = "Pasta" } },
            { "Spinach", new IngredientData { Key = "Spinach" } },
            { "Basil", new IngredientData { Key = "Basil" } },
            { "Cherry", new IngredientData { Key = "Cherry" } },
            { "Eggplant", new IngredientData { Key = "Eggplant" } },
        };

        /// <summary>Whether the shops sell it.</summary>
        public bool CanBuyFromStore = true;

        /// <summary>A type's name rather than an ingredient (a fruit, a vegetable).</summary>
        public bool IsAbstract;
        /// <summary>The pack that the ingredient comes with, the plant it grows on (if it grows),
        /// and its model: the host's ingredients are the base game's, and none grows.</summary>
        public ProductVersion RequiredDataVersion = ProductVersion.BaseGame;
        public string PlantName;

        public string ModelName
        {
            get { return Key; }
        }

        public static List<IngredientData> IngredientDataList
        {
            get { return new List<IngredientData>(NameToDataMap.Values); }
        }
    }

    /// <summary>A herb of the garden, that a food may have added.</summary>
    public class Herb : GameObject
    {
        public class HerbData
        {
        }
    }

    /// <summary>What the game hands to a new ingredient: its data, quality and what the player knows of it.</summary>
    public class IngredientInitParameters : Simulator.ObjectInitParameters
    {
        public IngredientData Data;
        public Quality Quality;
        public PlayerDisclosure Disclosure;

        public IngredientInitParameters(IngredientData data, Quality quality, bool a, bool isMushrooms, PlayerDisclosure disclosure)
        {
            Data = data;
            Quality = quality;
            Disclosure = disclosure;
        }
    }

    /// <summary>The game's item types: whether an ingredient is of a type (a fruit, a fish, ...).</summary>
    public static class ItemTypes
    {
        public static bool IsOfType(string key, string type)
        {
            IngredientData data;
            return IngredientData.NameToDataMap.TryGetValue(key, out data) && data.Type == type;
        }
    }

    /// <summary>A food ingredient, in a sim's inventory or on a plate.</summary>
    public class Ingredient : GameObject
    {
        public IngredientData Data;
        public bool IsSeed;
        public bool IsFresh;
        public Quality Quality;

        public string Key
        {
            get { return Data.Key; }
        }

        public static Ingredient Create(IngredientData data)
        {
            // The life fruit and the fish are ingredients of their own classes.
            Ingredient ingredient = data.Key == "Lifefruit" ? new LifeFruit()
                : data.Type == "Fish" ? new Sims3.Gameplay.Objects.Fishing.Fish { Type = (Sims3.Gameplay.Objects.Fishing.FishType)System.Enum.Parse(typeof(Sims3.Gameplay.Objects.Fishing.FishType), data.Key) } : new Ingredient();
            ingredient.Data = data;
            ingredient.Plantable = new PlantableComponent();
            ingredient.ObjectInstanceName = data.Key;
            ingredient.Quality = Quality.Neutral;
            ingredient.Value = data.Price;
            return ingredient;
        }

        public Quality GetQuality() { return Quality; }

        public static Ingredient Create(IngredientData data, Quality quality, bool a, bool b, PlayerDisclosure disclosure) { return Create(data, quality, a, disclosure); }

        public static Ingredient Create(IngredientData data, Quality quality, bool a, PlayerDisclosure disclosure)
        {
            Ingredient ingredient = Create(data);
            ingredient.Quality = quality;
            ingredient.Plantable.PlayerKnowledgeOfPlantableType = disclosure;
            return ingredient;
        }

        public void SetQuality(Quality quality) { Quality = quality; }
    }

    public class LifeFruit : Ingredient
    {
    }

    /// <summary>The game's wedding cake: a serving container that spoils after a while.</summary>
    public class WeddingCake : GameObject
    {
        public static int NumFoodPointsForCake = 8;
        public static float kHoursUntilSpoiled = 24f;
        public bool BeingUsedAsServingContainer;
        public CookingProcess CookingProcess;
        public bool Spoiled;

        public void AddSpoilageAlarm()
        {
            AddAlarm(kHoursUntilSpoiled, TimeUnit.Hours, delegate
            {
                Spoiled = true;
                Host.Log(this + " spoiled");
            }, "Spoilage", AlarmType.DeleteOnReset);
        }
    }
}

namespace Sims3.Gameplay.Objects.Appliances
{
    /// <summary>The game's coffee and tea machine: how much a cup of it holds.</summary>
    public class HotBeverageMachine : GameObject
    {
        public static int HotBeverageFoodUnits = 3;
    }

    /// <summary>The game's fridge: a sim opens it and takes out what it needs.</summary>
    public class Fridge : GameObject
    {
        /// <summary>The sims waiting to open the fridge; here none waits.</summary>
        public class SimLine
        {
            public void RemoveFromQueue(Sim sim) { }
        }

        public readonly SimLine Line = new SimLine();

        public bool RouteToOpen(InteractionInstance interaction, bool b) { return true; }

        public void SetCommonJazzGraphParams(StateMachineClient stateMachine) { }

        public void PutOnFridgeShelf(GameObject obj) { obj.ParentToSlot(this, Slot.ContainmentSlot_0); }
    }
}

namespace Sims3.Gameplay.Objects.Seating
{
    /// <summary>The game's bar stool.</summary>
    public class ChairBarStool : GameObject
    {
    }

    /// <summary>A part of a seat that a sim may take.</summary>
    public class PartData
    {
        public SitData SitData;

        /// <summary>Whether the part is there and free for the sim.</summary>
        public static bool CanBeUsedBy(PartData part, Sim sim) { return part != null && (part.SitData.ContainedSim == null || part.SitData.ContainedSim == sim); }
    }

    /// <summary>A seat of an object of several (a sofa, a bench): its seating data, its place in
    /// the row, and the sim sitting in it.</summary>
    public class Seat : PartData
    {
        public readonly GameObject Host;
        internal SeatingGroup Group;
        internal int Index;

        public Seat(GameObject host, PartArea area, string name, SitStyle style, Slot containmentSlot, Slot[] routingSlots, SitDirection[] directions)
        {
            Host = host;
            SitData = new SitData(area, routingSlots, directions, containmentSlot, name, style) { Container = host as ISittable };
        }

        /// <summary>The seats beside this one in its row, if any.</summary>
        public Seat Left
        {
            get { return Index > 0 ? Group.Seats[Index - 1] : null; }
        }

        public Seat Right
        {
            get { return Index + 1 < Group.Seats.Count ? Group.Seats[Index + 1] : null; }
        }

        public string IKSuffix
        {
            get { return SitData.IKSuffix; }
        }

        public GameObject Container
        {
            get { return Host; }
        }

        public SitStyle SitStyle
        {
            get { return SitData.SitStyle; }
        }

        public Sim ContainedSim
        {
            get { return SitData.ContainedSim; }
        }

        /// <summary>Whether the seats are side by side in one row.</summary>
        public bool IsAdjacentTo(Seat other)
        {
            return other != null && Group == other.Group && System.Math.Abs(Index - other.Index) == 1;
        }

        public Seat GetEmptyAdjacentSeat() { return GetEmptyAdjacentSeat(null); }

        /// <summary>A seat beside this one that is free (or held by the sim).</summary>
        public Seat GetEmptyAdjacentSeat(Sim sim)
        {
            return Group.Seats.Find(delegate(Seat s) { return IsAdjacentTo(s) && (s.ContainedSim == null || s.ContainedSim == sim); });
        }

        /// <summary>The sim's move from this seat to the other: it sits there at once.</summary>
        public InteractionInstance CreateChangeSeatInteraction(Seat to, InteractionPriority priority, bool autonomous, bool cancellable)
        {
            return ChangeSeat.Singleton.CreateInstance(to.Host, ContainedSim, priority, autonomous, cancellable);
        }

        /// <summary>Whether the two sims sit side by side.</summary>
        public static bool SimsAreAdjacent(Sim a, Sim b)
        {
            IHasSeatingGroup host = a.Posture.Container as IHasSeatingGroup;
            return host != null && host.SeatingGroup[a] != null && host.SeatingGroup[a].IsAdjacentTo(host.SeatingGroup[b]);
        }

        public static void EnsureLivingChairPosture(Sim sim) { }

        /// <summary>The game's move of a seated sim to the seat beside: traced.</summary>
        public sealed class ChangeSeat : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, ChangeSeat>
            {
            }

            protected override bool Run()
            {
                SeatingGroup group = ((IHasSeatingGroup)Target).SeatingGroup;
                Seat from = group[Actor];
                Seat to = from != null ? from.GetEmptyAdjacentSeat(Actor) : null;
                if (to == null)
                {
                    return false;
                }
                from.SitData.ContainedSim = null;
                to.SitData.ContainedSim = Actor;
                StandIn.Host.Log(Actor.FullName + " moved to the next seat");
                return true;
            }
        }
    }

    /// <summary>The row of seats of an object.</summary>
    public class SeatingGroup
    {
        public readonly List<Seat> Seats = new List<Seat>();

        /// <summary>Adds the seat at the right end of the row.</summary>
        public void AddSeatRight(Seat seat)
        {
            seat.Group = this;
            seat.Index = Seats.Count;
            Seats.Add(seat);
            seat.Host.AddPart(seat.SitData);
        }

        /// <summary>The seat that the sim sits in, if any.</summary>
        public Seat this[Sim sim]
        {
            get { return Seats.Find(delegate(Seat s) { return s.ContainedSim == sim; }); }
        }

        public SitData[] SitDataArray
        {
            get { return Seats.ConvertAll(delegate(Seat s) { return s.SitData; }).ToArray(); }
        }
    }

    public interface IHasSeatingGroup
    {
        SeatingGroup SeatingGroup { get; }
    }

    /// <summary>A seat of a hot tub.</summary>
    public interface IHotTubSeat
    {
    }

    /// <summary>An object of several seats in a row (a sofa, a bench), that sims sit on side by side.</summary>
    public class MultiSeatObject : GameObject, IHasSeatingGroup, ISittable
    {
        protected SeatingGroup mSeatingGroup;

        public SeatingGroup SeatingGroup
        {
            get { return mSeatingGroup; }
        }

        protected virtual int ComfyBuffScore
        {
            get { return 0; }
        }

        protected virtual string SitInteractionName
        {
            get { return "Sit"; }
        }

        public bool CanGetInAndOut(Sim sim) { return true; }

        public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, Slot routingSlot, object sitContext) { return true; }

        public void StateMachineStandAndExit(Sim sim, StateMachineClient smc) { }
    }

    /// <summary>The game's dining chair: a sim sits in its one seat through the game's Sit.</summary>
    public class ChairDining : GameObject, ISittable
    {
        public bool CanGetInAndOut(Sim sim) { return true; }

        public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, Slot routingSlot, object sitContext) { return true; }

        public void StateMachineStandAndExit(Sim sim, StateMachineClient smc) { }

        public ChairDining()
        {
            mPartComponent = new PartComponent();
            mPartComponent.PartDataList[0] = new SitData(PartArea.Bottom, Slot.RoutingSlot_0, Slot.ContainmentSlot_0, "seat", SitStyle.Normal) { Container = this };
        }

        public enum State
        {
            Upright,
            Twisted,
            Closed,
            Standing,
            Seated,
            Angled,
        }

        public State ChairState;

        public bool BeingUsed
        {
            get { return InUse; }
        }

        /// <summary>The turn a seated sim makes to face the table: none is needed here.</summary>
        public InteractionInstance GetSitAngleTransition(InteractionInstance interaction) { return null; }
    }

    /// <summary>The game's rocking chair, in which a grown sim rocks a baby.</summary>
    public class RockingChair : GameObject
    {
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(RockWith.Singleton);
        }

        /// <summary>The game's rocking of the child given in SelectedObjects: runs plainly.</summary>
        public sealed class RockWith : Interaction<Sim, RockingChair>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, RockingChair, RockWith>
            {
            }

            protected override bool Run() { return true; }
        }
    }
}

namespace Sims3.Gameplay.Objects.Tables
{
    /// <summary>The game's desk and table: chairs stand in its containment slots.</summary>
    public class Desk : GameObject
    {
        public virtual SurfacePair Surface
        {
            get { return null; }
        }

    }
}

namespace Sims3.Gameplay.Objects.Counters
{
    /// <summary>A kitchen cabinet among the counters.</summary>
    public class Cabinet : Sims3.Gameplay.Abstracts.GameObject
    {
    }

    /// <summary>The game's kitchen counter, on whose surface appliances stand; it gets dirty with use.</summary>
    public class Counter : GameObject, ISurface
    {
        public SurfacePair Surface
        {
            get { return new SurfacePair(null, this); }
        }

        public Counter() { AddComponent<Sims3.Gameplay.ObjectComponents.CleanableComponent>(new Sims3.Gameplay.ObjectComponents.CleanableComponent.Tuning()); }
    }

    /// <summary>An object that joins the counters beside it in build mode.</summary>
    public interface ICabinetryExtender
    {
    }

    /// <summary>A counter or cabinet piece that an extender joins.</summary>
    public class Cabinetry : GameObject
    {
    }

    /// <summary>The game's joining of counters around an object moved by hand: nothing is drawn,
    /// so there is nothing to join here.</summary>
    public static class CounterUtils
    {
        public static void OnHandToolPickup(GameObject obj, ref List<Cabinetry> counters) { }

        public static void OnHandToolMovement(GameObject obj, ref List<Cabinetry> counters) { }

        public static void OnHandToolPlacement(GameObject obj, ref List<Cabinetry> counters) { }

        public static void OnHandToolDeleted(GameObject obj, ref List<Cabinetry> counters) { }

        public static void OnHandToolHidden(GameObject obj, ref List<Cabinetry> counters) { }
    }

    public static class SurfaceUtil
    {
        /// <summary>Routes the sim to the object on the surface: the host's sims are there.</summary>
        public static bool RouteToObjectOnSurface(GameObject surface, Sim actor, IGameObject obj) { return true; }
    }
}

namespace Sims3.Gameplay.Objects
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Skills;
    using Sims3.SimIFace;
    using StandIn;

    /// <summary>What the game hands to a new book: its kind and its section.</summary>
    public class BookObjectInitParameters : Simulator.ObjectInitParameters
    {
        public BookData.BookType BookType;
        public string Section;

        public BookObjectInitParameters(BookData.BookType type, string section)
        {
            BookType = type;
            Section = section;
        }
    }

    /// <summary>The game's books' data: their kinds, and a book's id, title, pages and look.</summary>
    public class BookData
    {
        public enum BookType
        {
            General,
            Skill,
            Recipe,
            Fish,
            Medical,
        }

        public string ID = "Book";
        public string Title = "Book";
        public int Length = 30;
        public string GeometryState = "";
        public string MaterialState = "";
    }

    /// <summary>A skill book's data: its skill, and the points that a page gives.</summary>
    public class BookSkillData : BookData
    {
        public SkillNames SkillGuid;
        /// <summary>The skill levels that the book teaches from and up to.</summary>
        public int MinSkill;
        public int MaxSkill = 10;
        public float PagesMinNorm = 1f;
        public float SkillPointsPerPage = 1f;
    }

    public class BookGeneralData : BookData
    {
    }

    /// <summary>A cookbook's data: the recipe that it teaches.</summary>
    public class BookRecipeData : BookData
    {
        public string Recipe;
    }

    public class BookFishData : BookData
    {
    }

    public class MedicalJournalData : BookData
    {
        public int CurrentEdition;

        public string GetTitle(SimDescription owner, int edition) { return Title + " " + edition; }
    }

    /// <summary>How far a sim has read a book, kept by the book's id.</summary>
    public class ReadBookData
    {
        public float PagesRead;
        public bool Finished;

        /// <summary>Marks the pages of the book read by the sim; traced.</summary>
        public static void UpdateBookProgress(Sim sim, Book book, int pages)
        {
            book.ReadPreLoop(sim, null);
            ReadBookData data = sim.ReadBookDataList[book.BookId];
            data.PagesRead = Math.Min(book.Data.Length, data.PagesRead + pages);
            data.Finished = data.PagesRead >= book.Data.Length;
            Host.Log(sim.FullName + " read " + book.Title + " to page " + (int)data.PagesRead);
        }

        public static bool HasSimFinishedBook(Sim sim, string id)
        {
            ReadBookData data;
            return sim.ReadBookDataList.TryGetValue(id, out data) && data.Finished;
        }
    }

    /// <summary>A book of a lot: a sim reads it a page a minute (a bookworm two), and the
    /// pages read and the finished book are traced.</summary>
    public class Book : GameObject
    {
        public static float kReadStandingWanderDistanceMin = 1f;
        public static float kReadStandingWanderDistanceMax = 3f;
        public BookData Data = new BookGeneralData();
        public bool IsOneShotDelete;

        public string Title
        {
            get { return Data.Title; }
        }

        public string BookId
        {
            get { return Data.ID; }
        }

        /// <summary>Whether the sim may read it: a child or older.</summary>
        public bool TestReadBook(Sim actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.SimDescription.ChildOrAbove;
        }

        public static bool HasBeenRead(Sim sim, string id) { return ReadBookData.HasSimFinishedBook(sim, id); }

        /// <summary>The sim finished the book for the first time; traced.</summary>
        public void FirstTimeFinished(Sim sim) { Host.Log(sim.FullName + " finished " + Title); }

        /// <summary>A sim's interest in a book: less once it has read it.</summary>
        public static float GetInterestInBook(Sim sim, BookGeneral book) { return HasBeenRead(sim, book.BookId) ? 0.5f : 1f; }

        public bool ReadPreLoop(Sim actor, ReadBook interaction)
        {
            if (!actor.ReadBookDataList.ContainsKey(BookId))
            {
                actor.ReadBookDataList[BookId] = new ReadBookData();
            }
            return true;
        }

        /// <summary>A step of reading: the pages of the time; a skill book's pages give its skill's points.</summary>
        public void LoopDel(StateMachineClient smc, Sim actor, bool isBookWorm, float deltaTime, float lifeTime, bool exitWhenFinished)
        {
            ReadBookData data = actor.ReadBookDataList[BookId];
            float pages = Math.Min(Data.Length - data.PagesRead, deltaTime * (isBookWorm ? 2f : 1f));
            data.PagesRead += pages;
            BookSkillData skillData = Data as BookSkillData;
            if (skillData != null)
            {
                actor.SkillManager.AddElement(skillData.SkillGuid).AddPoints(pages * skillData.SkillPointsPerPage, true);
            }
            if (data.PagesRead >= Data.Length && !data.Finished)
            {
                data.Finished = true;
                Host.Log(actor.FullName + " finished " + Title);
                if (exitWhenFinished)
                {
                    actor.AddExitReason(ExitReason.Finished);
                }
            }
        }

        public void ReadPostLoop(bool success, Sim actor, ReadBook interaction)
        {
            Host.Log(actor.FullName + " read " + Title + " to page " + (int)actor.ReadBookDataList[BookId].PagesRead);
        }
    }

    public class BookGeneral : Book
    {
    }

    public class BookSkill : Book
    {
    }

    public class BookRecipe : Book
    {
    }

    public class SheetMusic : Book
    {
    }

    public class MedicalJournal : Book
    {
        public SimDescription mOwner;
    }

    /// <summary>The game's reading of a book, where the sim stands or sits.</summary>
    public class ReadBook : Interaction<Sim, Book>
    {
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Book/ReadBook:" + name, parameters);
        }

        /// <summary>Reading stops at the end of a book that the sim has not finished before.</summary>
        public bool ExitAfterFinishingBookForFirstTimeOrMaxingSkill
        {
            get { return !ReadBookData.HasSimFinishedBook(Actor, Target.BookId); }
        }
    }

    /// <summary>A child's homework: worked on, it completes at its rate (an hour's work at 1),
    /// for the sim that it was given to.</summary>
    public class Homework : GameObject
    {
        public SimDescription Owner;
        public float PercentComplete;

        public bool IsSimsHomework(Sim sim) { return Owner == sim.SimDescription; }

        public bool IsComplete() { return PercentComplete >= 100f; }

        /// <summary>The percent done a minute.</summary>
        public float GetCompletionRate(Sim sim, bool a, bool b) { return 100f / 60f; }

        public void UpdateProgress(Sim sim, float rate, float deltaTime)
        {
            PercentComplete = Math.Min(100f, PercentComplete + rate * deltaTime);
            if (IsComplete())
            {
                Host.Log("homework of " + sim.FullName + " complete");
            }
        }
    }
}

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    using System.Collections.Generic;
    using Sims3.Gameplay.Actors;
    using Sims3.UI;

    /// <summary>The town's bookstore: its books to buy (a novel, for 20), its shopping tuning
    /// and its sale.</summary>
    public class Bookstore : ShoppingRabbitHole
    {
        public Bookstore()
        {
            ItemDictionary["Books"] = new List<StoreItem> { new StoreItem("Book", 20f, null, default(Sims3.SimIFace.ThumbnailKey), "book", CreateBook, null, null) };
        }

        private static Sims3.SimIFace.ObjectGuid CreateBook(object customData, ref Sims3.SimIFace.Simulator.ObjectInitParameters initData, Quality quality)
        {
            return new BookGeneral().ObjectId;
        }

        public class ShoppingTuning
        {
            public float EmployeeDiscountPercent = 20f;
            public float PercentPriceModifier;
        }

        public readonly ShoppingTuning TuningShopping = new ShoppingTuning();
        public float SalePercentage;
        public Dictionary<string, List<StoreItem>> ItemDictionary = new Dictionary<string, List<StoreItem>>();

        public List<ISellableUIItem> CreateSellableObjectsList(Sim customer) { return new List<ISellableUIItem>(); }
    }
}
