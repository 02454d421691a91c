// Part of the game stand-in: Sims3.Gameplay.Abstracts (the base of every object).
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using StandIn;

namespace Sims3.Gameplay.Abstracts
{
    public interface ILight
    {
    }

    /// <summary>What the game makes when an object cannot be created.</summary>
    public class FailureObject : GameObject
    {
    }

    /// <summary>The kinds of rock, gem and metal.</summary>
    public enum RockGemMetal
    {
        Aqua,
        Bloodstone,
        Crazy,
        Diamond,
        Emerald,
        Moonstone,
        Pink,
        Rainbow,
        Ruby,
        Smoky,
        Sunstone,
        Tanzanite,
        Yellow,
        Crystal,
        Glacier,
        Gold,
        Silver,
        Platinum,
        Iron,
        NiceRock,
        BadRock,
    }

    /// <summary>Rocks, gems and metals that a sim collects: a metal's or a rock's kind makes it
    /// one, any other a gem.</summary>
    public class RockGemMetalBase : GameObject
    {
        private static readonly string[] sGems = { "Ruby", "Emerald", "Sapphire", "Diamond", "Amethyst" };

        public static string GetRandomGem() { return RandomUtil.GetRandomObjectFromList(sGems); }

        public static RockGemMetalBase Make(string gem, bool cut)
        {
            RockGemMetalBase made = System.Array.IndexOf(sMetals, gem) >= 0 ? new Sims3.Gameplay.Objects.Spawners.Metal()
                : gem.EndsWith("Rock") ? (RockGemMetalBase)new Sims3.Gameplay.Objects.Spawners.Rock() : new Sims3.Gameplay.Objects.Spawners.Gem();
            made.ObjectInstanceName = gem;
            return made;
        }

        public static RockGemMetalBase Make(RockGemMetal kind, bool cut) { return Make(kind.ToString(), cut); }

        private static readonly string[] sMetals = { "Iron", "Silver", "Gold", "Copper", "Platinum" };

        public static string GetRandomMetal() { return RandomUtil.GetRandomObjectFromList(sMetals); }

        /// <summary>The gems' worth: the later of the game's list, the dearer.</summary>
        private static float Worth(string gem) { return 100f * (System.Array.IndexOf(sGems, gem) + 1); }

        /// <summary>A gem whose worth is in the range, made off the lot; none when no gem is.</summary>
        public static RockGemMetalBase GetGemInPriceRange(float min, float max, bool cut)
        {
            List<string> gems = new List<string>(sGems).FindAll(delegate(string g) { return Worth(g) >= min && Worth(g) < max; });
            return gems.Count > 0 ? Make(RandomUtil.GetRandomObjectFromList(gems), cut) : null;
        }
    }

    public interface IUserControlledLight
    {
        bool IsLightOn();
        void SwitchLight(bool on, bool autonomous);
        void SwitchLightsInRoom(bool on, bool autonomous);
    }

    /// <summary>The base of the game's lights: a light that is on or off, in a colour.</summary>
    public class LightGameObject : GameObject, ILight, IUserControlledLight
    {
        public enum LightColor
        {
            White,
            Red,
            Green,
            Blue,
            Yellow,
            RedFestive,
            GreenFestive,
            YellowFestive,
            Custom,
        }

        public LightColor Color;
        private bool mOn;

        public static void SetColorLight(ILight light, LightColor color)
        {
            ((LightGameObject)light).Color = color;
            Host.Log(light + " colour " + color);
        }

        public enum LightIntensity
        {
            Dim,
            Max,
        }

        public LightIntensity Intensity = LightIntensity.Max;

        public void SetLightIntensity(LightIntensity intensity)
        {
            Intensity = intensity;
            Host.Log(this + " intensity " + intensity);
        }

        public bool IsLightOn() { return mOn; }

        public void SwitchLight(bool on, bool autonomous)
        {
            mOn = on;
            Host.Log(this + (on ? " on" : " off"));
        }

        /// <summary>All the lights of the room: the lot is one room here.</summary>
        public void SwitchLightsInRoom(bool on, bool autonomous)
        {
            foreach (LightGameObject light in LotCurrent.GetObjects<LightGameObject>())
            {
                light.SwitchLight(on, autonomous);
            }
        }

        /// <summary>Turns off the lights in the sim's room as the sim sleeps; no lights are lit here.</summary>
        public static void AutoLightsOff(Sim sim) { }

        public static void AutoLightsOn(Sim sim) { }
    }

    public class LookAtTuning
    {
        public static LookAtTuning DefaultHighThreshold() { return new LookAtTuning(); }
    }

    public class GameObject : ScriptObject, IGameObject, IAlarmOwner, IScriptObject, IHasScriptProxy
    {
        /// <summary>An object that the game does not copy when its owner is cloned.</summary>
        public interface IDoNotDuplicateOnClone
        {
        }

        /// <summary>The game's flags of an object.</summary>
        [Flags]
        public enum FlagField : uint
        {
            None = 0,
            UnreservedObject = 0x1,
            RemoveAtMediumForce = 0x2,
            IsLiveDraggingDisabled = 0x4,
            SupressGreyedOutTooltip = 0x8,
            GeneralCensorFlag = 0x10,
            IsDragonPet = 0x20,
        }

        public class ResetInformation
        {
        }

        /// <summary>How the object adds to its room's environment.</summary>
        public class EnvironmentMotive
        {
        }

        public virtual EnvironmentMotive EnvironmentTuning
        {
            get { return null; }
        }

        /// <summary>How sims look at the object as they pass.</summary>
        public virtual LookAtTuning LookAtTuning
        {
            get { return null; }
        }

        public SculptureComponent SculptureComponent
        {
            get { return GetComponent<SculptureComponent>(); }
        }

        public CleanableComponent Cleanable
        {
            get { return GetComponent<CleanableComponent>(); }
        }

        private static readonly Dictionary<ObjectGuid, GameObject> sObjects = new Dictionary<ObjectGuid, GameObject>();

        public GameObject()
        {
            sObjects[ObjectId] = this;
        }

        /// <summary>The object of an id, if it is in the game.</summary>
        public static GameObject Find(ObjectGuid id)
        {
            GameObject obj;
            return sObjects.TryGetValue(id, out obj) ? obj : null;
        }
        private readonly List<ObjectComponent> mComponents = new List<ObjectComponent>();
        private readonly List<InteractionObjectPair> mInteractions = new List<InteractionObjectPair>();

        public List<InteractionObjectPair> Interactions
        {
            get { return mInteractions; }
        }
        public readonly List<InteractionObjectPair> InventoryInteractions = new List<InteractionObjectPair>();
        protected readonly List<Sim> mActorsUsingMe = new List<Sim>();

        public List<Sim> ActorsUsingMe
        {
            get { return mActorsUsingMe; }
        }
        public string GeometryState;
        private string mInstanceName;

        public Lot LotCurrent { get; set; }

        /// <summary>Whether the object stands outdoors; the host's objects stand indoors.</summary>
        public bool IsOutside;

        public virtual float GetEnvironmentScore(Sim sim) { return 0f; }

        public virtual int Cost
        {
            get { return 0; }
        }

        public virtual bool InUse
        {
            get { return ActorsUsingMe.Count > 0; }
        }

        public RepairableComponent Repairable
        {
            get { return GetComponent<RepairableComponent>(); }
        }

        public UpgradableComponent Upgradable
        {
            get { return GetComponent<UpgradableComponent>(); }
        }

        public SittableComponent Sittable
        {
            get { return GetComponent<SittableComponent>(); }
        }

        /// <summary>Whether the sim may service the object; any sim may here.</summary>
        public bool IsServiceableBySim(Sim sim) { return true; }

        /// <summary>Footprints are for routing, which succeeds at once: nothing to do.</summary>
        public void DisableFootprint(string name) { }

        public void DisableFootprint(uint footprintHash) { }

        public void EnableFootprint(uint footprintHash) { }

        public void EnableFootprint(string footprintName) { }

        /// <summary>Whether a sim stands in the way of the slot: routing finishes at once, so none does.</summary>
        public bool IsRoutingSlotObstructed(Sim sim, Slot slot) { return false; }

        public void EnableFootprintAndPushSims(uint footprintHash, Sim exclude) { }

        public bool EnableFootprintAndPushSims(uint footprintHash, Sim exclude, List<Sim> ignore, bool b) { return true; }

        public virtual void OnCreation() { }

        public virtual void OnLoad() { }

        public int RoomId { get; set; }
        public string Material;

        /// <summary>What the object is worth.</summary>
        /// <summary>What the object is worth, in simoleons: nothing, unless it is given a worth.</summary>
        public int Value { get; set; }

        /// <summary>A copy of the object, off the lot.</summary>
        public IGameObject Copy(bool b)
        {
            GameObject copy = Host.CreateOutOfWorld(ObjectInstanceName ?? GetType().Name);
            copy.Value = Value;
            return copy;
        }

        /// <summary>The object offers its interactions again.</summary>
        public void EnableInteractions() { }

        /// <summary>The sale of the object is told to the game (its events): traced.</summary>
        public void NotifySellBase(Sim seller, int value) { Host.Log(this + " sold by " + seller.FullName + " for " + value); }

        public virtual bool StacksWith(IGameObject other) { return false; }

        public ThumbnailKey GetThoughtBalloonThumbnailKey() { return GetThumbnailKey(); }

        public Lot GetOwnerLot() { return LotCurrent; }

        public bool IsCleanable
        {
            get { return GetComponent<CleanableComponent>() != null; }
        }

        public NameComponent NameComponent
        {
            get { return GetComponent<NameComponent>(); }
        }

        /// <summary>Lets the alarm's callback yield as a task: the host's alarms run as tasks anyway.</summary>
        public void AlarmWillYield(AlarmHandle handle) { }

        /// <summary>The object's key in the game's catalog.</summary>
        public ResourceKey GetResourceKey() { return Host.CatalogKey(this); }

        public FertilizerComponent FertilizerComp
        {
            get { return GetComponent<FertilizerComponent>(); }
        }

        public InventoryComponent InventoryComp
        {
            get { return GetComponent<InventoryComponent>(); }
        }

        /// <summary>The object's own inventory, if it has one.</summary>
        public virtual Inventory Inventory
        {
            get { return InventoryComp != null ? InventoryComp.Inventory : null; }
        }

        public virtual ThumbnailKey GetThumbnailKey() { return new ThumbnailKey(new ResourceKey(ResourceUtils.HashString64(ObjectInstanceName), 0, 0), ThumbnailSize.Medium, 0, 0); }

        public virtual string GetLocalizedName() { return ObjectInstanceName; }

        public virtual string ToTooltipString() { return GetLocalizedName(); }

        public virtual Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition) { return null; }

        public void SetMaterial(string material) { Material = material; }

        public void RemoveFromUseList(Sim sim) { ActorsUsingMe.Remove(sim); }

        public float GetTimeLeft(AlarmHandle handle, TimeUnit unit) { return Host.Scheduler.TimeLeft(handle, unit); }

        public bool RemoveComponent<T>() where T : ObjectComponent { return mComponents.RemoveAll(delegate(ObjectComponent c) { return c is T; }) > 0; }

        public virtual void AppreciateDepreciateDailyUpdate() { }

        public virtual SimQueue SimLine
        {
            get { return null; }
        }

        public ItemComponent ItemComp
        {
            get { return GetComponent<ItemComponent>(); }
        }

        public Vector3 GetSlotPosition(Slot slot) { return Position; }

        public Vector3 GetPositionOfSlot(Slot slot) { return Position; }

        public Vector3 ForwardVector
        {
            get { return Vector3.UnitZ; }
        }

        public Vector3 UpVector
        {
            get { return Vector3.UnitY; }
        }

        public List<InteractionObjectPair> GetAllInteractionsForActor(IActor actor) { return new List<InteractionObjectPair>(Interactions); }

        public AlarmHandle AddAlarmRepeating(float time, TimeUnit unit, AlarmTimerCallback callback, float repeat, TimeUnit repeatUnit, string name, AlarmType type)
        {
            return Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(time, unit), SimClock.ConvertToTicks(repeat, repeatUnit), callback, name);
        }

        public virtual void OnStartup() { }

        /// <summary>Whether the player may set the object into the slot with the hand tool.</summary>
        public virtual bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks) { return true; }

        /// <summary>The player moves the object with the hand tool.</summary>
        public virtual void OnHandToolDragDrop() { }

        /// <summary>The game calls it when the object is placed on a lot.</summary>
        public virtual void InternalOnSetLotCurrent(Lot lot) { }

        public virtual bool HandToolAllowUserPickup() { return true; }

        /// <summary>The sim that owns the object, if any.</summary>
        public Sims3.Gameplay.CAS.SimDescription SimOwner;

        /// <summary>How far from the object a sim carrying something stops.</summary>
        public virtual float CarryRouteToObjectRadius
        {
            get { return 0f; }
        }

        public virtual bool CanBePutInInventory
        {
            get { return true; }
        }

        public virtual bool CanAddToInventory(Inventory inventory) { return true; }

        public virtual bool CanBeSold() { return true; }

        /// <summary>The interactions that the object offers through another (a stage's show).</summary>
        public virtual List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target) { return new List<InteractionObjectPair>(); }

        /// <summary>The object's name in the catalog and its tooltip.</summary>
        public virtual string CatalogName
        {
            get { return GetLocalizedName(); }
        }

        /// <summary>Whether the player may drag the object in live mode.</summary>
        public virtual bool IsLiveDraggingEnabled() { return true; }

        /// <summary>The interactions that build mode offers on the object.</summary>
        protected virtual void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions) { }

        /// <summary>Whether sims look at the object, and how much it draws their eyes.</summary>
        public virtual bool CanBeLookedAt
        {
            get { return false; }
        }

        public virtual int GetLookAtInterestingness(Sim watcher) { return 0; }

        /// <summary>The game calls it when the object's video ends.</summary>
        public virtual void InternalOnVideoStopped() { }

        /// <summary>How much the other object faces this one, from 0 to 1.</summary>
        public virtual float ObjectFacingMe(IGameObject gameObject) { return ObjectFacingMeBase(gameObject); }

        /// <summary>How much the other object faces this one by their forward vectors.</summary>
        protected float ObjectFacingMeBase(IGameObject gameObject) { return ((GameObject)gameObject).GetDotProductToObject(this); }

        /// <summary>The cosine of the angle between the object's forward vector and the way to the other.</summary>
        public float GetDotProductToObject(IGameObject other)
        {
            Vector3 to = ((GameObject)other).Position - Position;
            float length = (float)Math.Sqrt(to * to);
            return length > 0f ? (ForwardVector * to) / length : 1f;
        }

        /// <summary>How much the two face each other: the lesser of their facings.</summary>
        public static float MutuallyFacing(GameObject a, GameObject b) { return Math.Min(a.GetDotProductToObject(b), b.GetDotProductToObject(a)); }

        protected Lot mLotCurrent
        {
            get { return LotCurrent; }
        }

        /// <summary>How autonomy scores the object while another uses it.</summary>
        public virtual float GetInUseAutonomyMultiplier(Sim actor) { return 1f; }

        /// <summary>Whether the player may set the object in the slot of the other, or where it is.</summary>
        public virtual bool HandToolChildAllowPlacementInSlot(IGameObject objectWithSlot, Slot slot) { return true; }

        public virtual bool HandToolAllowPlacement(ref string errorStr) { return true; }

        /// <summary>The game resets an object whose task failed.</summary>
        public void SetObjectToReset()
        {
            Host.Log(this + " reset");
            DoReset(new ResetInformation());
        }

        protected Sims3.Gameplay.ObjectComponents.PartComponent mPartComponent;

        /// <summary>Adds a seat to the object's seats.</summary>
        internal void AddPart(Sims3.Gameplay.ObjectComponents.SitData part)
        {
            mPartComponent = mPartComponent ?? new Sims3.Gameplay.ObjectComponents.PartComponent();
            mPartComponent.PartDataList[mPartComponent.PartDataList.Count] = part;
        }

        /// <summary>The object's seats, where it has any.</summary>
        public Sims3.Gameplay.ObjectComponents.PartComponent PartComponent
        {
            get { return mPartComponent; }
        }

        /// <summary>Where a fire on the object burns: its own position.</summary>
        public virtual Vector3[] GetFirePositions() { return new Vector3[] { Position }; }

        /// <summary>Whether the object is placed in front of this one (a chair at a table).</summary>
        public virtual bool IsObjectInFrontOfMe(IGameObject gameObject) { return false; }

        /// <summary>The object resets at once, as the game resets it.</summary>
        public void OnReset() { DoReset(new ResetInformation()); }

        /// <summary>The object manager's group that the object is in: the world's own (1) until
        /// the game moves it to another.</summary>
        public ulong ObjectGroupId = 1;

        /// <summary>The game calls it when a player replaces the object in build mode.</summary>
        public virtual void OnReplace() { }

        /// <summary>The interactions that the object offers a player with testing cheats on.</summary>
        protected virtual void AddDebugInteractions(List<InteractionDefinition> debugInteractions) { }

        internal List<InteractionObjectPair> DebugInteractions()
        {
            List<InteractionDefinition> definitions = new List<InteractionDefinition>();
            AddDebugInteractions(definitions);
            return definitions.ConvertAll(delegate(InteractionDefinition d) { return new InteractionObjectPair(d, this); });
        }

        public virtual void Dispose() { }

        protected virtual void DoReset(ResetInformation resetInformation) { }

        public virtual void RemoveFromWorld() { }

        public virtual void AddToWorld() { }

        protected virtual void OnCharredChanged(bool charred) { }

        public void AddInteraction(InteractionDefinition definition)
        {
            Interactions.Add(new InteractionObjectPair(definition, this));
        }

        /// <summary>Adds the interaction, once only when asked.</summary>
        public void AddInteraction(InteractionDefinition definition, bool once)
        {
            if (!once || !Interactions.Exists(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition == definition; }))
            {
                AddInteraction(definition);
            }
        }

        /// <summary>Removes the interactions of the definition's type, from the world's and the inventory's lists.</summary>
        public void RemoveInteractionByType(Type definitionType)
        {
            Interactions.RemoveAll(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition.GetType() == definitionType; });
            InventoryInteractions.RemoveAll(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition.GetType() == definitionType; });
        }

        public void RemoveAllInteractions() { Interactions.Clear(); }

        public void RemoveAllInventoryInteractions() { InventoryInteractions.Clear(); }

        public enum OneShotFunctionDisposeFlag
        {
            CancelOnLocationChange,
        }

        /// <summary>The function runs once, at the next tick.</summary>
        public void StartOneShotFunction(Sims3.Gameplay.Function function, OneShotFunctionDisposeFlag flag)
        {
            Host.Scheduler.AddAlarm(1, 0, delegate { function(); }, "one shot");
        }

        public void RemoveInteractionByType(InteractionDefinition definition)
        {
            Interactions.RemoveAll(delegate(InteractionObjectPair iop) { return iop.InteractionDefinition.GetType() == definition.GetType(); });
        }

        public bool IsActorUsingMe(Sim sim) { return ActorsUsingMe.Contains(sim); }

        /// <summary>The sim other than the actor that uses the object, if any.</summary>
        public Sim OtherActor(Sim actor) { return ActorsUsingMe.Find(delegate(Sim s) { return s != actor; }); }

        public FlagField Flags;

        public void AddFlags(FlagField flags) { Flags |= flags; }

        /// <summary>What the object grows into when planted, if it can be.</summary>
        public Sims3.Gameplay.Objects.Gardening.PlantableComponent Plantable { get; set; }

        public bool Charred { get; set; }

        /// <summary>Whether the object is in the world: the host's objects are.</summary>
        public bool InWorld
        {
            get { return true; }
        }

        public int UseCount
        {
            get { return ActorsUsingMe.Count; }
        }

        private readonly Dictionary<Slot, GameObject> mContained = new Dictionary<Slot, GameObject>();

        /// <summary>The object that this one is parented to (a chair to its table), if any.</summary>
        public GameObject Parent { get; private set; }

        /// <summary>Parents the object into the container's slot of that name.</summary>
        public bool ParentToSlot(IGameObject container, string slotName) { return ParentToSlot(container, Slots.Hash(slotName)); }

        /// <summary>Parents the object into the slot of the container, turned by the angle.</summary>
        public bool ParentToSlot(IGameObject container, Slot slot, float angle, bool b) { return ParentToSlot(container, slot); }

        /// <summary>Parents the object into the slot of the container.</summary>
        public bool ParentToSlot(IGameObject container, Slot slot)
        {
            GameObject parent = (GameObject)container;
            Parent = parent;
            parent.mContained[slot] = this;
            return true;
        }

        private sealed class ScriptProxy : IScriptProxy
        {
            public GameObject Owner;

            public ObjectGuid ObjectId
            {
                get { return Owner.ObjectId; }
            }

            public object Target
            {
                get { return Owner; }
            }
        }

        /// <summary>The engine's side of the object.</summary>
        public IScriptProxy Proxy
        {
            get { return new ScriptProxy { Owner = this }; }
        }

        public Slot[] GetContainmentSlots() { return new List<Slot>(mContained.Keys).ToArray(); }

        /// <summary>The objects of the type parented into the slots.</summary>
        public T[] GetContainedObjectList<T>(Slot[] slots) where T : class
        {
            List<T> found = new List<T>();
            foreach (Slot slot in slots)
            {
                T obj = GetContainedObject(slot) as T;
                if (obj != null)
                {
                    found.Add(obj);
                }
            }
            return found.ToArray();
        }

        public void ResetParentingHierarchy(bool b) { }

        /// <summary>The object parented into the slot, if any.</summary>
        public IGameObject GetContainedObject(Slot slot)
        {
            GameObject contained;
            return mContained.TryGetValue(slot, out contained) ? contained : null;
        }

        /// <summary>The object of an id, if it is in the game (a prop is not).</summary>
        public static GameObject GetObject(ObjectGuid id) { return Find(id); }

        public float GetDistanceToObjectSquared(IGameObject obj)
        {
            float distance = GetDistanceToObject(obj);
            return distance * distance;
        }

        /// <summary>The distance between the two objects' positions.</summary>
        public float GetDistanceToObject(IGameObject obj)
        {
            GameObject other = obj as GameObject;
            return other == null ? 0f : (float)Math.Sqrt(Math.Pow(Position.x - other.Position.x, 2) + Math.Pow(Position.y - other.Position.y, 2) + Math.Pow(Position.z - other.Position.z, 2));
        }

        /// <summary>Moves the sims standing in the footprint away: routing finishes at once, so none stand there.</summary>
        public void PushSimsFromFootprint(Slot slot, Sim exclude, object a, bool b) { }

        /// <summary>Adds an interaction offered while the object is in a sim's inventory.</summary>
        public void AddInventoryInteraction(InteractionDefinition definition)
        {
            InventoryInteractions.Add(new InteractionObjectPair(definition, this));
        }

        public bool InInventory
        {
            get { return Inventory.Containing(this) != null; }
        }

        public UpgradableComponent UpgradableComponent
        {
            get { return Upgradable; }
        }

        public void FadeOut(bool wait) { }

        public void FadeOut() { }

        /// <summary>Whether the object's catalog product is of the type.</summary>
        public bool CheckObjectPlacement(Sims3.SimIFace.UserToolUtils.BuildBuyProductType type) { return false; }

        public void FadeOut(bool wait, bool a, float time) { }

        public void FadeIn(bool wait, float time) { }

        public void FadeOut(bool a, bool b) { }

        /// <summary>The object fades into view: traced.</summary>
        public void FadeIn() { Host.Log(this + " fades in"); }

        public void FadeIn(bool wait) { }

        /// <summary>The object offers no interactions until they are enabled again.</summary>
        public void DisableInteractions() { Interactions.Clear(); }

        /// <summary>Whether the sim lives in the household of the object's lot.</summary>
        public bool SimIsInOwnerHousehold(Sim sim)
        {
            return LotCurrent != null && LotCurrent.Household != null && sim.Household == LotCurrent.Household;
        }

        public Vector3 GetUpOfSlot(Slot slot) { return Vector3.UnitY; }

        public void SetForward(Vector3 forward) { }

        public void SetRotation(float rotation) { }

        public Vector3 SideVector
        {
            get { return new Vector3(1f, 0f, 0f); }
        }

        public Vector3 PositionOnFloor
        {
            get { return Position; }
        }

        public void SetOpacity(float opacity, float time) { }

        public void ResetBindPose() { }

        public void SetPosition(Vector3 position) { Position = position; }

        /// <summary>Puts the object at the x and z of the world, on the ground.</summary>
        public void SetPosition(float x, float z) { Position = new Vector3(x, 0f, z); }

        /// <summary>Builds the component with this object as its owner, followed by args.</summary>
        public bool AddComponent<T>(params object[] args) where T : ObjectComponent
        {
            object[] all = new object[args.Length + 1];
            all[0] = this;
            args.CopyTo(all, 1);
            mComponents.Add((T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, all, null));
            return true;
        }

        /// <summary>Adds a component built by the caller.</summary>
        public bool AddComponent(ObjectComponent component)
        {
            mComponents.Add(component);
            return true;
        }

        public T GetComponent<T>() where T : ObjectComponent
        {
            foreach (ObjectComponent component in mComponents)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        public void SetGeometryState(string state) { GeometryState = state; }

        public void SetHiddenFlags(HiddenFlags flags) { }

        /// <summary>The name of the object's instance in the game's catalog; the class name here.</summary>
        public virtual string ObjectInstanceName
        {
            get { return mInstanceName ?? GetType().Name; }
            set { mInstanceName = value; }
        }

        public void AddToUseList(Sim sim)
        {
            if (!ActorsUsingMe.Contains(sim))
            {
                ActorsUsingMe.Add(sim);
            }
        }

        public void UnParent()
        {
            if (Parent != null)
            {
                foreach (Slot slot in new List<Slot>(Parent.mContained.Keys))
                {
                    if (Parent.mContained[slot] == this)
                    {
                        Parent.mContained.Remove(slot);
                    }
                }
                Parent = null;
            }
        }

        private bool mDestroyed;

        public bool HasBeenDestroyed
        {
            get { return mDestroyed; }
        }

        /// <summary>Takes the object out of the world: off its lot and out of any inventory.</summary>
        public override void Destroy()
        {
            // An object is destroyed once; destroying it again (from its Dispose, say) does nothing.
            if (mDestroyed)
            {
                return;
            }
            mDestroyed = true;
            if (LotCurrent != null)
            {
                LotCurrent.Objects.Remove(this);
            }
            if (Inventory.Containing(this) != null)
            {
                Inventory.Containing(this).RemoveByForce(this);
            }
            Dispose();
            Host.Log("destroyed: " + this);
        }

        public virtual void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit) { }

        public void RemoveAlarm(AlarmHandle handle) { Host.Scheduler.RemoveAlarm(handle); }

        public void AddOrResetAlarm(ref AlarmHandle handle, float time, TimeUnit unit, AlarmTimerCallback callback, string name, AlarmType type)
        {
            RemoveAlarm(handle);
            handle = AddAlarm(time, unit, callback, name, type);
        }

        public Vector3 Position { get; set; }

        public Vector3 GetForwardOfSlot(Slot slot) { return Vector3.UnitZ; }

        public AlarmHandle AddAlarm(float time, TimeUnit unit, AlarmTimerCallback callback, string name, AlarmType type)
        {
            return Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(time, unit), 0, callback, name);
        }

        /// <summary>An alarm each day at the hour, from its next coming.</summary>
        public AlarmHandle AddAlarmDay(float hour, DaysOfTheWeek days, AlarmTimerCallback callback, string name, AlarmType type)
        {
            long day = SimClock.ConvertToTicks(1f, TimeUnit.Days);
            long now = SimClock.CurrentTicks;
            long due = now - now % day + SimClock.ConvertToTicks(hour, TimeUnit.Hours);
            if (due <= now)
            {
                due += day;
            }
            return Host.Scheduler.AddAlarm(due - now, day, callback, name);
        }

        public AlarmHandle AddAlarmRepeating(float time, TimeUnit unit, AlarmTimerCallback callback, string name)
        {
            return AddAlarmRepeating(time, unit, callback, name, AlarmType.DeleteOnReset);
        }

        public AlarmHandle AddAlarmRepeating(float time, TimeUnit unit, AlarmTimerCallback callback, string name, AlarmType type)
        {
            long ticks = SimClock.ConvertToTicks(time, unit);
            return Host.Scheduler.AddAlarm(ticks, ticks, callback, name);
        }

        /// <summary>Called as the object is placed on a lot by hand.</summary>
        public virtual void OnHandToolPlacement() { }

        public virtual void OnHandToolPickup(ePickupTypeHandTool pickupType) { }

        public virtual void OnHandToolMovement() { }

        public virtual void OnHandToolDeleted() { }

        public virtual void OnHandToolHidden() { }

        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer) { return true; }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader) { return true; }

        public override string ToString() { return ObjectInstanceName; }
    }

    /// <summary>The game's workout equipment: its WorkOut drives a session through the hooks
    /// that each object overrides.</summary>
    public abstract class AthleticGameObject : GameObject
    {
        public class Tuning
        {
            public float DelayFatiguePercentagePerAthleticSkillLevel = 0.05f;
            public int AthleticLevelToAddPumped = 5;
            public float kLookAtThresholdForTrain = 10f;
        }

        public abstract Tuning AthleticTuning { get; }

        protected abstract string StateMachineName { get; }

        protected abstract string StateMachineTargetName { get; }

        public virtual bool Strength
        {
            get { return false; }
        }

        /// <summary>Whether the object trains the heart rather than strength.</summary>
        public bool Cardio
        {
            get { return !Strength; }
        }

        /// <summary>The object's own checks before a workout: the base object has none.</summary>
        public virtual bool ObjectSpecificTestConditions(Sim actor, bool isAutonomous) { return true; }

        /// <summary>The object's own steps after a workout, and its sound's end: none for the base object.</summary>
        public virtual void ObjectSpecificPostConditions(Sim actor) { }

        public void EndWorkoutSound(StateMachineClient smc, IEvent evt) { }

        public virtual void ObjectSpecificWorkOutCleanup(Sim actor) { }

        /// <summary>Offers the workout's tones: the host's player keeps the default one, so hygiene
        /// is never paused.</summary>
        public void SetTones(InteractionInstance interaction, Sims3.Gameplay.Skills.Athletic.HygienePauseCallback pause, Sims3.Gameplay.Skills.Athletic.HygieneResumeCallback resume) { }

        /// <summary>Moves the sims within the radius out of the way: nothing stands in the way here.</summary>
        public void PushSimsFromRadius(Sim exclude, List<Sim> ignore, bool b, float radius) { }

        /// <summary>Whether a sim can train another on the object: one that builds strength can.</summary>
        public bool CanObjectTrainSim() { return Strength; }

        /// <summary>The other sim working out on the object.</summary>
        public Sim OtherActor(Sim actor)
        {
            return ActorsUsingMe.Find(delegate(Sim sim) { return sim != actor; });
        }

        protected abstract string JazzStateName(Sim actor, InteractionDefinition definition);

        protected abstract string GetWorkoutStrengthName(Sim actor);

        protected virtual string GetWorkoutCardioName(Sim actor) { return GetWorkoutStrengthName(actor); }

        /// <summary>The sim-minutes between the workout's changes of animation.</summary>
        protected virtual float SwitchAnimationLoopTime() { return 1f; }

        protected abstract bool SimRouteToAthleticObject(Sim actor, out IGameObject workoutJig);

        protected abstract StateMachineClient EnterStateMachineAndInitParameters(Sim actor, bool needClothingChange);

        protected abstract void RequestWorkOutExit(StateMachineClient smc);

        protected abstract void WorkOutLoopParameters(StateMachineClient smc, Sim actor);

        protected abstract Stage ConfigureFatigueStage(Sim actor, Sims3.Gameplay.Skills.Athletic athleticSkill, AthleticGameObject target, InteractionInstance inst);

        protected abstract string GreyedInteractionName(Sim actor);

        protected abstract void StartFitness(InteractionInstance instance);

        protected abstract void StopFitness(InteractionInstance instance, float hoursPassed);

        /// <summary>The game's workout: the sim routes to the object, works out in its state until
        /// fatigue ends the stage or the sim stops, and the object's hooks count the time.</summary>
        public class WorkOut : Interaction<Sim, AthleticGameObject>
        {
            public class StrengthDefinition : InteractionDefinition<Sim, AthleticGameObject, WorkOut>
            {
                public string[] MenuPath;

                protected override string GetInteractionName(Sim actor, AthleticGameObject target, InteractionObjectPair iop)
                {
                    return target.GetWorkoutStrengthName(actor);
                }
            }

            public static string GetFatigueStageName(bool isFemale)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Abstracts/AthleticGameObject/WorkOut:FatigueStage");
            }

            protected override bool Run()
            {
                AthleticGameObject target = Target;
                IGameObject jig;
                if (!target.SimRouteToAthleticObject(Actor, out jig))
                {
                    return false;
                }
                StandardEntry();
                mCurrentStateMachine = target.EnterStateMachineAndInitParameters(Actor, true);
                Sims3.Gameplay.Skills.Athletic athletic = Actor.SkillManager.AddElement(Sims3.Gameplay.Skills.SkillNames.Athletic) as Sims3.Gameplay.Skills.Athletic;
                Stage fatigue = target.ConfigureFatigueStage(Actor, athletic, target, this);
                if (fatigue != null)
                {
                    Stages = new List<Stage> { fatigue };
                    StartStages();
                }
                BeginCommodityUpdates();
                mCurrentStateMachine.RequestState("x", target.JazzStateName(Actor, InteractionDefinition));
                target.StartFitness(this);
                DateAndTime start = SimClock.CurrentTime();
                bool result = DoLoop(ExitReason.Default, delegate { target.WorkOutLoopParameters(mCurrentStateMachine, Actor); }, mCurrentStateMachine);
                target.StopFitness(this, SimClock.ElapsedTime(TimeUnit.Hours, start));
                target.RequestWorkOutExit(mCurrentStateMachine);
                EndCommodityUpdates(result);
                StandardExit();
                return result;
            }
        }

        /// <summary>The game's training of the sim working out on the object by another.</summary>
        public abstract class TrainSim : Interaction<Sim, AthleticGameObject>
        {
            /// <summary>The Athletic level that a trainer needs.</summary>
            public const int AthleticSkillLevelGate = 3;

            public Sim Trainee;
        }
    }
}
