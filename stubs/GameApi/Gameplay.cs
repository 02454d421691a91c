// Part of the game stand-in: Sims3.Gameplay (global helpers, tasks, inventories).
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay
{
    public delegate void Function();

    /// <summary>The game's states: the host plays in live mode.</summary>
    public static class GameStates
    {
        /// <summary>Whether the game is in build or buy mode: the host plays in live mode.</summary>
        public static bool IsBuildBuyLikeState
        {
            get { return false; }
        }

        public static InWorldState.SubState GetCurrentSubState() { return InWorldState.SubState.LiveMode; }

        /// <summary>Raised as the game comes back home from travel: the host never travels.</summary>
        public static event System.Action PreReturnHome;

        /// <summary>The host plays in live mode.</summary>
        public static bool IsLiveState
        {
            get { return true; }
        }

        /// <summary>Whether the game travels to another world, or home: the host stays at home.</summary>
        public static bool IsTravelling
        {
            get { return false; }
        }

        public static bool TravellingHome
        {
            get { return false; }
        }
    }

    public class InWorldState
    {
        public enum SubState
        {
            LiveMode,
            CAS,
            BuildMode,
            BuyMode,
        }
    }

    /// <summary>An item that the game never takes out of an NPC's inventory.</summary>
    public interface INonPurgeableFromNPCInventory
    {
    }

    public static class GlobalFunctions
    {
        /// <summary>The object of the id, if it is of the type.</summary>
        public static T ConvertGuidToObject<T>(ObjectGuid id) where T : class { return GameObject.GetObject(id) as T; }

        /// <summary>A good spot for the object near the params' start: the start itself, in the
        /// host's world, where every spot is good.</summary>
        public static bool FindGoodLocation(IGameObject obj, World.FindGoodLocationParams parameters, out Vector3 position, out Vector3 forward)
        {
            return World.FindGoodLocation(obj.ObjectId, parameters, out position, out forward);
        }

        [System.Flags]
        public enum FindGoodLocationStrategies
        {
            None = 0,
            RegularThenSmallStep,
            CloseChordDistribution,
            ExecuteAtColumn,
            ExecuteWithinRoom,
            FaceReference,
            JustNextToMe,
            ObeyBuildBuyMode,
            Tight360ChordDistribution,
        }

        /// <summary>A good spot near the position: the position itself, in the host's world.</summary>
        public static bool FindGoodLocationNearby(GameObject obj, ref Vector3 position, ref Vector3 forward, FindGoodLocationStrategies strategies, bool a) { return true; }

        public static bool FindGoodLocationNearby(GameObject obj, ref Vector3 position, ref Vector3 forward) { return true; }

        public static bool FindGoodLocationNearby(IGameObject obj, ObjectGuid[] ignore, ref Vector3 position, ref Vector3 forward, float a, FindGoodLocationStrategies strategies, FindGoodLocationBooleans flags) { return true; }

        /// <summary>The surface of the kind on the sim's lot that is nearest to it, if any.</summary>
        public static ISurface FindNearestSurfaceOfType(Sims3.Gameplay.Actors.Sim sim, SurfaceType type, GameObject ignore)
        {
            ISurface nearest = null;
            foreach (GameObject obj in sim.LotCurrent.GetObjects<GameObject>())
            {
                if (obj is ISurface && (nearest == null || sim.GetDistanceToObject(obj) < sim.GetDistanceToObject((GameObject)nearest)))
                {
                    nearest = (ISurface)obj;
                }
            }
            return nearest;
        }

        public static GameObject CreateObject(string name, Vector3 position, int level, Vector3 forward)
        {
            return CreateObject(name, position, level, forward, null, null);
        }

        /// <summary>Creates an object by its instance name, off the lot: one of the classes by that
        /// name, else a plain object of that instance name.</summary>
        public static IGameObject CreateObjectOutOfWorld(string name)
        {
            return Host.CreateOutOfWorld(name);
        }

        public static GameObject CreateObjectOutOfWorld(string name, ProductVersion version)
        {
            return Host.CreateOutOfWorld(name);
        }

        /// <summary>Creates an object by its instance name, off the lot, with what the game hands it: an
        /// ingredient of the data and quality that its parameters give.</summary>
        public static IGameObject CreateObjectOutOfWorld(string name, ProductVersion version, object scriptClass, Simulator.ObjectInitParameters initParameters)
        {
            Sims3.Gameplay.Objects.FoodObjects.IngredientInitParameters ingredient = initParameters as Sims3.Gameplay.Objects.FoodObjects.IngredientInitParameters;
            if (ingredient != null)
            {
                return Sims3.Gameplay.Objects.FoodObjects.Ingredient.Create(ingredient.Data, ingredient.Quality, false, ingredient.Disclosure);
            }
            string className = scriptClass as string;
            return className != null ? CreateObjectOutOfWorld(name, className, initParameters) : Host.CreateOutOfWorld(name);
        }

        /// <summary>Creates an object by its instance name, as an object of the script class named
        /// ("Namespace.Class+Nested"), off the lot.</summary>
        public static IGameObject CreateObjectOutOfWorld(string name, string scriptClass, object initParameters)
        {
            GameObject obj = Host.CreateOutOfWorld(scriptClass != null ? scriptClass.Substring(scriptClass.LastIndexOfAny(new char[] { '.', '+' }) + 1) : name);
            obj.ObjectInstanceName = name;
            return obj;
        }

        /// <summary>Creates the catalog's object of the resource key, off the lot: the host has no
        /// catalog, so a plain object of that key.</summary>
        public static IGameObject CreateObjectOutOfWorld(ResourceKey key, object a, object b)
        {
            return Host.CreateOutOfWorld(key.ToString());
        }

        /// <summary>Puts the object on the host's lot at the spot: the spot is always good.</summary>
        public static bool PlaceAtGoodLocation(IGameObject obj, World.FindGoodLocationParams parameters, bool a)
        {
            GameObject placed = (GameObject)obj;
            placed.Position = parameters.StartPosition;
            placed.LotCurrent = Host.World;
            Host.World.Objects.Add(placed);
            Host.Log(placed + " placed on the lot");
            return true;
        }

        /// <summary>Creates an object by its instance name, off the lot.</summary>
        public static GameObject CreateObject(string name, Vector3 position, int level, Vector3 forward, object a, object initParameters)
        {
            return Host.CreateOutOfWorld(name);
        }

        public static GameObject CreateObject(string name, ProductVersion version, Vector3 position, int level, Vector3 forward)
        {
            return Host.CreateOutOfWorld(name);
        }

        /// <summary>A good spot near the target, facing it: the target's own, in the host's world.</summary>
        public static bool FindGoodLocationNearbyAndFacingObject(IGameObject obj, IGameObject target, float maxDistance, float angle, object isValid, ref Vector3 position, ref Vector3 forward)
        {
            position = ((GameObject)target).Position;
            forward = ((GameObject)target).ForwardVector;
            return true;
        }

        /// <summary>Whether the objects are within the radius: every object of the lot is, here.</summary>
        public static bool ObjectsWithinRadiusOfEachOther(IGameObject a, IGameObject b, float radius) { return true; }

        /// <summary>The object of the type on the object's lot that is nearest to it.</summary>
        public static T GetClosestObject<T>(GameObject from, bool a, bool b, object c, object d) where T : GameObject
        {
            T closest = null;
            foreach (T obj in from.LotCurrent.GetObjects<T>())
            {
                if (closest == null || from.GetDistanceToObject(obj) < from.GetDistanceToObject(closest))
                {
                    closest = obj;
                }
            }
            return closest;
        }

        public static GameObject CreateObject(string name, ProductVersion version, Vector3 position, int level, Vector3 forward, string scriptClass, object initParameters)
        {
            return Host.CreateOutOfWorld(name);
        }

        public static ObjectGuid CreateProp(string name)
        {
            return CreateProp(name, ProductVersion.BaseGame, Vector3.OutOfWorld, 0, Vector3.UnitZ);
        }

        /// <summary>A prop for an animation: nothing is drawn; one of the classes is made as that
        /// object, any other as a plain object of that instance name.</summary>
        public static ObjectGuid CreateProp(string name, ProductVersion version, Vector3 position, int level, Vector3 forward)
        {
            return Host.CreateOutOfWorld(name).ObjectId;
        }
    }

    /// <summary>Calls its function once, after a delay in sim-minutes, on a task of its own.</summary>
    public class OneShotFunctionThreaded : ITask
    {
        private readonly Function mFunction;
        private readonly float mDelay;

        public OneShotFunctionThreaded(Function function, float delay)
        {
            mFunction = function;
            mDelay = delay;
        }

        public ObjectGuid ObjectId { get; set; }

        public void Simulate()
        {
            Simulator.Sleep((uint)SimClock.ConvertToTicks(mDelay, TimeUnit.Minutes));
            mFunction();
        }
    }

    /// <summary>Calls its function once, at once, on a task of its own.</summary>
    public class OneShotFunction : ITask
    {
        private readonly Function mFunction;

        public OneShotFunction(Function function) { mFunction = function; }

        public ObjectGuid ObjectId { get; set; }

        public void Simulate() { mFunction(); }

        /// <summary>The host's tasks end with its world: a destroyed function's task is left to it.</summary>
        public void Destroy() { }
    }

    public class OneShotFunctionTask : OneShotFunction
    {
        public OneShotFunctionTask(Function function) : base(function) { }
    }

    public static class Queries
    {
        public static T[] GetObjects<T>(Sims3.Gameplay.Core.Lot lot) where T : class { return lot.GetObjects<T>(); }

        /// <summary>The objects of the lot's room: the lot is one room here.</summary>
        public static List<T> GetObjects<T>(Sims3.Gameplay.Core.Lot lot, int roomId) where T : class { return new List<T>(lot.GetObjects<T>()); }

        /// <summary>The objects of the type near the position: the host's lot keeps no places, so
        /// each of the lot's.</summary>
        public static System.Array GetObjects(System.Type type, Vector3 position, float radius)
        {
            return Host.World.Objects.FindAll(delegate(GameObject o) { return type.IsInstanceOfType(o); }).ToArray();
        }

        public static int CountObjects<T>() where T : class { return GetObjects<T>().Length; }

        /// <summary>The objects of the world: those of the host's lot and of the town's other lots.</summary>
        public static T[] GetObjects<T>() where T : class
        {
            List<T> found = new List<T>(Host.World.GetObjects<T>());
            foreach (Sims3.Gameplay.Core.Lot lot in Host.OtherLots)
            {
                found.AddRange(lot.GetObjects<T>());
            }
            return found.ToArray();
        }

        /// <summary>The objects within the radius of the position: the host's world keeps no places
        /// on its lot (sims stand where their routes take them, at once), so each of the lot's.</summary>
        public static T[] GetObjects<T>(Vector3 position, float radius) where T : GameObject
        {
            return Host.World.GetObjects<T>();
        }
    }

    public delegate bool ItemTestFunction(IGameObject obj, object customData);

    /// <summary>The objects that a sim carries; an item's component hears of its coming and going.</summary>
    public class Inventory
    {
        private static readonly Dictionary<GameObject, Inventory> sContaining = new Dictionary<GameObject, Inventory>();
        private readonly List<GameObject> mItems = new List<GameObject>();

        public Inventory(object owner) { Owner = owner; }

        public object Owner { get; private set; }

        public bool ContainsType(System.Type type, int count)
        {
            return mItems.FindAll(delegate(GameObject o) { return type.IsInstanceOfType(o); }).Count >= count;
        }

        public static Inventory Containing(GameObject obj)
        {
            Inventory inventory;
            return sContaining.TryGetValue(obj, out inventory) ? inventory : null;
        }

        public bool Contains(GameObject obj) { return mItems.Contains(obj); }

        public bool Contains(Sims3.Gameplay.Interfaces.IGameObject obj) { return Contains(obj as GameObject); }

        public bool TryToAdd(IGameObject item)
        {
            GameObject obj = item as GameObject;
            if (obj == null)
            {
                return false;
            }
            ItemComponent component = obj.ItemComp;
            if (component != null && component.CanAddToInventoryDelegate != null && !component.CanAddToInventoryDelegate(this))
            {
                return false;
            }
            if (obj.LotCurrent != null)
            {
                obj.LotCurrent.Objects.Remove(obj);
            }
            mItems.Add(obj);
            sContaining[obj] = this;
            Sims3.Gameplay.Actors.Sim sim = Owner as Sims3.Gameplay.Actors.Sim;
            if (sim != null && Sims3.Gameplay.ActorSystems.CarrySystem.HeldBy(sim) == obj)
            {
                // What a sim holds leaves its hands for its inventory.
                Sims3.Gameplay.ActorSystems.CarrySystem.ExitCarry(sim);
            }
            Host.Log("into inventory: " + obj);
            if (component != null)
            {
                component.AddedTo(obj, this);
            }
            return true;
        }

        public GameObject[] GetTopStackItems() { return mItems.ToArray(); }

        /// <summary>Destroys every item in the inventory, which stays usable; traced.</summary>
        public void Dispose()
        {
            foreach (GameObject obj in mItems.ToArray())
            {
                TryToRemove(obj);
                obj.Destroy();
            }
        }

        /// <summary>The items of the type, or of a type derived from it.</summary>
        public List<GameObject> FindAllOfType(System.Type type) { return mItems.FindAll(delegate(GameObject o) { return type.IsInstanceOfType(o); }); }

        /// <summary>An item that an alchemy recipe's ingredient names.</summary>
        public IGameObject FindAlchemyIngredient(Sims3.Gameplay.Objects.Alchemy.AlchemyRecipe.IngredientDetail ingredient, bool b)
        {
            return mItems.Find(delegate(GameObject o) { return o.ObjectInstanceName == ingredient.mIngredientName; });
        }

        public List<T> FindAll<T>(bool checkStacks) where T : class
        {
            return FindAll<T>(checkStacks, null);
        }

        public List<T> FindAll<T>(bool checkStacks, ItemTestFunction test) where T : class
        {
            List<T> found = new List<T>();
            foreach (GameObject obj in mItems)
            {
                if (obj is T && (test == null || test(obj, null)))
                {
                    found.Add(obj as T);
                }
            }
            return found;
        }

        public T Find<T>() where T : class { return Find<T>(null); }

        public T Find<T>(ItemTestFunction test) where T : class
        {
            List<T> found = FindAll<T>(false, test);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>Whether items go in whatever they are, unchecked.</summary>
        public bool IgnoreInventoryValidation;

        public int NumItemsStored
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public void MoveObjectsTo(Inventory other)
        {
            foreach (GameObject obj in mItems.ToArray())
            {
                RemoveByForce(obj);
                other.TryToAdd(obj);
            }
        }

        public void DestroyItems()
        {
            foreach (GameObject obj in mItems.ToArray())
            {
                obj.Destroy();
            }
        }

        public void SetInUse(GameObject obj) { }

        public void SetNotInUse(GameObject obj) { }

        public bool TryToRemove(GameObject obj) { return RemoveByForce(obj); }

        public bool RemoveByForce(GameObject obj)
        {
            if (!mItems.Remove(obj))
            {
                return false;
            }
            if (Containing(obj) == this)
            {
                sContaining.Remove(obj);
            }
            if (obj.ItemComp != null)
            {
                obj.ItemComp.RemovedFrom(obj, this);
            }
            return true;
        }
    }
}
