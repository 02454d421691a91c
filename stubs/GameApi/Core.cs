// Part of the game stand-in: Sims3.Gameplay.Core (random draws, lots, households).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using StandIn;

namespace Sims3.Gameplay.Core
{
    /// <summary>Draws from the one System.Random that the host seeds.</summary>
    /// <summary>An item with a weight for weighted draws.</summary>
    public interface IWeightable
    {
        float Weight { get; }
    }

    public static class RandomUtil
    {
        public static bool RandomChance(float percent) { return Host.Random.NextDouble() * 100.0 < percent; }

        public static bool RandomChance01(float chance) { return Host.Random.NextDouble() < chance; }

        public static bool CoinFlip() { return Host.Random.Next(2) == 0; }

        /// <summary>A direction of a random angle on the ground.</summary>
        public static Vector3 GetRandomDirXZ()
        {
            double angle = Host.Random.NextDouble() * 2.0 * Math.PI;
            return new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle));
        }

        public static float GetFloat(float max) { return (float)(Host.Random.NextDouble() * max); }

        /// <summary>A normal draw around the middle of min and max, kept within them.</summary>
        public static float RandomFloatGaussianDistribution(float min, float max)
        {
            double u = 1.0 - Host.Random.NextDouble(), v = Host.Random.NextDouble();
            double normal = Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * v);
            return (float)Math.Min(max, Math.Max(min, (min + max) / 2.0 + normal * (max - min) / 6.0));
        }

        public static T GetRandomObjectFromList<T>(IList<T> list) { return list[Host.Random.Next(list.Count)]; }

        public static string GetRandomStringFromList(params string[] list) { return GetRandomObjectFromList(list); }

        public static float GetFloat(float min, float max) { return min + (float)(Host.Random.NextDouble() * (max - min)); }

        public static void RandomizeListOfObjects<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Host.Random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }

        /// <summary>A number from 0 to max, both included.</summary>
        public static int GetInt(int max) { return Host.Random.Next(max + 1); }

        /// <summary>A number from min to max, both included.</summary>
        public static int GetInt(int min, int max) { return Host.Random.Next(min, max + 1); }

        /// <summary>An index drawn with the given weights.</summary>
        public static T GetWeightedRandomObjectFromList<T>(float[] weights, T[] values) { return values[GetWeightedIndex(weights)]; }

        /// <summary>Whether a chance comes up that grows in a straight line from the low chance at
        /// the low x to the high chance at the high x (chances in percent).</summary>
        public static bool InterpolatedChance(float lowX, float highX, float lowChance, float highChance, float x)
        {
            float t = highX == lowX ? 1f : Math.Max(0f, Math.Min(1f, (x - lowX) / (highX - lowX)));
            return RandomChance(lowChance + (highChance - lowChance) * t);
        }

        /// <summary>One of the list, drawn by the items' own weights.</summary>
        public static T GetWeightedRandomObjectFromList<T>(List<T> values) where T : IWeightable
        {
            return values[GetWeightedIndex(values.ConvertAll(delegate(T v) { return v.Weight; }).ToArray())];
        }

        public static int GetWeightedIndex(float[] weights)
        {
            float total = 0f;
            foreach (float w in weights)
            {
                total += w;
            }
            double draw = Host.Random.NextDouble() * total;
            for (int i = 0; i < weights.Length; i++)
            {
                draw -= weights[i];
                if (draw < 0)
                {
                    return i;
                }
            }
            return weights.Length - 1;
        }
    }

    public static class LotManager
    {
        /// <summary>The sims of the world: those on the host's lot.</summary>
        public static List<Sim> Actors
        {
            get { return Host.World.GetSims(); }
        }

        /// <summary>Whether the player is in build or buy mode: the host plays in live mode.</summary>
        public static bool sIsBuildBuyModeOn;

        /// <summary>The lots of the world: the host's lot, and the others that the host made.</summary>
        public static List<Lot> AllLots
        {
            get
            {
                List<Lot> lots = new List<Lot>(new Lot[] { Host.World });
                lots.AddRange(Host.OtherLots);
                return lots;
            }
        }

        /// <summary>The lots of the world but those that the game keeps for itself: the host keeps none.</summary>
        public static List<Lot> AllLotsWithoutCommonExceptions
        {
            get { return AllLots; }
        }

        /// <summary>The world's community lots: the host's other lots.</summary>
        public static List<Lot> GetAllCommunityLots() { return AllLots.FindAll(delegate(Lot lot) { return !lot.IsResidentialLot; }); }

        /// <summary>The lot that the point is on: the nearest of the world's lots within 50 m of it,
        /// else the world's own land.</summary>
        public static Lot GetLotAtPoint(Vector3 point)
        {
            Lot found = GetWorldLot();
            float best = 50f;
            foreach (Lot lot in AllLots)
            {
                float distance = (float)Math.Sqrt((lot.Position.x - point.x) * (lot.Position.x - point.x) + (lot.Position.z - point.z) * (lot.Position.z - point.z));
                if (distance < best)
                {
                    best = distance;
                    found = lot;
                }
            }
            return found;
        }

        private static Lot sWorldLot;

        /// <summary>The world's land outside the lots.</summary>
        public static Lot GetWorldLot()
        {
            return sWorldLot ?? (sWorldLot = new WorldLot { Name = "World", VenueType = MetaAutonomyVenueType.Community });
        }

        private sealed class WorldLot : Lot
        {
            public override bool IsWorldLot
            {
                get { return true; }
            }
        }

        public static Lot GetLot(ulong lotId) { return AllLots.Find(delegate(Lot lot) { return lot.LotId == lotId; }); }

        /// <summary>Turns off the electronics in the room that would disturb a sleeper.</summary>
        public static void TurnOffDisturbingElectronics(Lot lot, int roomId) { }
    }

    /// <summary>The game's camera: the host draws nothing, so it goes nowhere.</summary>
    public static class Camera
    {
        public static void FocusOnSim(Sim sim, float a, float b, float time, bool c, bool d) { }

        public static void FocusOnSim(Sim sim, float a, float b) { }
    }

    public enum LotType
    {
        Residential,
        Commercial,
    }

    public enum CommercialLotSubType
    {
        kCommercialUndefined,
        kEP8_HotAirBalloonRide,
        kEP5_Park,
        kEP5_BotanicalGarden,
    }

    public enum Corner
    {
        FrontLeft,
        FrontRight,
        BackLeft,
        BackRight,
    }

    public class Lot : GameObject, Sims3.Gameplay.Autonomy.IMetaObject
    {
        public string Name = "Home";

        /// <summary>The game's mailbox of the lot, if it has one.</summary>
        public Sims3.Gameplay.Objects.Misc.Mailbox FindMailbox()
        {
            Sims3.Gameplay.Objects.Misc.Mailbox[] mailboxes = GetObjects<Sims3.Gameplay.Objects.Misc.Mailbox>();
            return mailboxes.Length > 0 ? mailboxes[0] : null;
        }

        public readonly List<GameObject> Objects = new List<GameObject>();
        public MetaAutonomyVenueType VenueType = MetaAutonomyVenueType.Residential;
        private static ulong sNextId = 1;
        public readonly ulong LotId = sNextId++;

        /// <summary>The household that lives on the lot.</summary>
        public Household Household;

        public MetaAutonomyVenueType GetMetaAutonomyVenueType() { return VenueType; }

        public CommercialLotSubType CommercialLotSubType = CommercialLotSubType.kCommercialUndefined;

        /// <summary>Whether a household may live on the lot, as its venue type says.</summary>
        public LotType LotType
        {
            get { return IsResidentialLot ? LotType.Residential : LotType.Commercial; }
        }

        public Vector3 GetCenterPosition() { return Position; }

        /// <summary>The hours that the lot's venue keeps open: the host's lots keep none.</summary>
        public bool GetHoursOfOperation(ref float start, ref float end) { return false; }

        /// <summary>The lot's fires: the host's lot has none burning.</summary>
        public LotFireManager FireManager
        {
            get { return new LotFireManager(); }
        }

        public class LotFireManager
        {
            public int FireCount
            {
                get { return 0; }
            }
        }

        /// <summary>A spot on the lot: the host's lots are one place each, their own position.</summary>
        public Vector3 GetRandomPosition(bool a, bool b, TerrainType terrain, sbyte[] levels) { return Position; }

        /// <summary>The lot's tag on the map, as the sim sees it.</summary>
        public Sims3.Gameplay.MapTags.MapTag CreateMapTag(Sim sim)
        {
            return new Sims3.Gameplay.MapTags.MapTag(this, IsResidentialLot ? Sims3.Gameplay.UI.MapTagType.HomeLot : Sims3.Gameplay.UI.MapTagType.Venue);
        }

        public bool IsResidentialLot
        {
            get { return VenueType == MetaAutonomyVenueType.Residential; }
        }

        public bool IsCommunityLot
        {
            get { return VenueType != MetaAutonomyVenueType.Residential; }
        }

        /// <summary>Whether this is the world's own lot, which holds no household's objects.</summary>
        public virtual bool IsWorldLot
        {
            get { return false; }
        }

        public enum MetaAutonomyType
        {
            None,
            NonResidentialGym,
            Park,
        }

        /// <summary>What autonomy goes to the lot for.</summary>
        public MetaAutonomyType GetMetaAutonomyType = MetaAutonomyType.None;

        /// <summary>The lot's four corners, 10 m about its position.</summary>
        public Dictionary<Corner, Vector3> Corners
        {
            get
            {
                return new Dictionary<Corner, Vector3>
                {
                    { Corner.FrontLeft, Position + new Vector3(-10f, 0f, -10f) },
                    { Corner.FrontRight, Position + new Vector3(10f, 0f, -10f) },
                    { Corner.BackLeft, Position + new Vector3(-10f, 0f, 10f) },
                    { Corner.BackRight, Position + new Vector3(10f, 0f, 10f) },
                };
            }
        }

        public List<Sim> GetSims() { return new List<Sim>(GetObjects<Sim>()); }

        public int GetSimsCount() { return GetSims().Count; }

        /// <summary>The sims on the lot that act: all of them.</summary>
        public List<Sim> GetAllActors() { return GetSims(); }

        public uint CountObjects<T>() where T : class { return (uint)GetObjects<T>().Length; }

        public List<T> GetObjectsInRoom<T>(int roomId) where T : class
        {
            return new List<T>(System.Array.FindAll(GetObjects<T>(), delegate(T obj) { return ((GameObject)(object)obj).RoomId == roomId; }));
        }

        public T[] GetObjects<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (GameObject obj in Objects)
            {
                if (obj is T)
                {
                    found.Add(obj as T);
                }
            }
            return found.ToArray();
        }

        /// <summary>The pets on the lot of the species in the flags.</summary>
        public List<Sim> GetAnimalsOfType(CASAGSAvailabilityFlags flags)
        {
            List<Sim> animals = new List<Sim>();
            foreach (GameObject obj in Objects)
            {
                Sim sim = obj as Sim;
                if (sim != null && ((sim.SimDescription.IsADogSpecies && (flags & CASAGSAvailabilityFlags.AADog) != 0) || (sim.SimDescription.IsCat && (flags & CASAGSAvailabilityFlags.AACat) != 0)))
                {
                    animals.Add(sim);
                }
            }
            return animals;
        }
    }

    public static class PlumbBob
    {
        public static Sim SelectedActor;

        /// <summary>Hides the marker over the selected sim, and shows it again: nothing is drawn.</summary>
        public static void HidePlumbBob() { }

        public static void ShowPlumbBob() { }
    }

    /// <summary>The household's inventory that build mode keeps objects in: an object of its own.</summary>
    public class SharedFamilyInventory : GameObject
    {
        public SharedFamilyInventory() { AddComponent<Sims3.Gameplay.ObjectComponents.InventoryComponent>(); }
    }

    /// <summary>The household's fridge, that its food ingredients are kept in.</summary>
    public class SharedFridgeInventory
    {
        public readonly Inventory Inventory;

        public SharedFridgeInventory() { Inventory = new Inventory(this); }
    }

    public class Household
    {
        private static ulong sNextId = 1;
        public readonly ulong HouseholdId = sNextId++;
        private static readonly List<Household> sAll = new List<Household>();

        public Household() { sAll.Add(this); }

        public static IEnumerable<SimDescription> AllTownieSimDescriptions()
        {
            List<SimDescription> townies = new List<SimDescription>();
            foreach (Household household in GetTownieHouseholds())
            {
                townies.AddRange(household.SimDescriptions);
            }
            return townies;
        }

        /// <summary>The household's inventory that build mode keeps objects in.</summary>
        public readonly SharedFamilyInventory SharedFamilyInventory = new SharedFamilyInventory();
        public readonly SharedFridgeInventory SharedFridgeInventory = new SharedFridgeInventory();

        public static Household Find(ulong id) { return sAll.Find(delegate(Household h) { return h.HouseholdId == id; }); }

        public const int kMaxMembers = 8;

        public bool Contains(SimDescription sim) { return SimDescriptions.Contains(sim); }

        public bool IsTouristHousehold
        {
            get { return false; }
        }

        /// <summary>Every sim that lives in the host's world: the sims on its lot.</summary>
        public static List<SimDescription> AllSimsLivingInWorld()
        {
            List<SimDescription> sims = new List<SimDescription>();
            foreach (Sim sim in Host.World.GetSims())
            {
                sims.Add(sim.SimDescription);
            }
            return sims;
        }

        /// <summary>Whether the player plays this household.</summary>
        public bool IsActive
        {
            get { return this == ActiveHousehold; }
        }

        /// <summary>The money that the household's bill reducers of that index have saved; the
        /// host's world sends no bills, so none is saved.</summary>
        public int TotalMoneySaved(int index) { return 0; }
        public static Household ActiveHousehold;
        public static readonly Household NpcHousehold = new Household { Name = "NPC" };
        public string Name;
        public readonly List<SimDescription> SimDescriptions = new List<SimDescription>();
        private int mFamilyFunds;

        /// <summary>The townies' households; the host's world has none.</summary>
        public static List<Household> GetTownieHouseholds() { return new List<Household>(); }

        /// <summary>The members that are in the world.</summary>
        public List<Sim> Sims
        {
            get
            {
                List<Sim> sims = new List<Sim>();
                foreach (SimDescription member in SimDescriptions)
                {
                    if (member.CreatedSim != null)
                    {
                        sims.Add(member.CreatedSim);
                    }
                }
                return sims;
            }
        }

        /// <summary>The household's members in the world.</summary>
        public class Members
        {
            public List<Sim> SimList;
        }

        public Members CurrentMembers
        {
            get { return new Members { SimList = Sims }; }
        }

        public int NumMembers
        {
            get { return SimDescriptions.Count; }
        }

        /// <summary>The lot that the household lives on: the host's lot, for its household.</summary>
        public Lot LotHome
        {
            get { return Host.World.Household == this ? Host.World : null; }
        }

        public List<SimDescription> AllSimDescriptions
        {
            get { return SimDescriptions; }
        }

        public List<SimDescription> PetSimDescriptions
        {
            get { return SimDescriptions.FindAll(delegate(SimDescription d) { return d.Species != CASAgeGenderFlags.Human; }); }
        }

        public int NumActorMembersCountingPregnancy
        {
            get { return SimDescriptions.FindAll(delegate(SimDescription d) { return d.Species == CASAgeGenderFlags.Human; }).Count + SimDescriptions.FindAll(delegate(SimDescription d) { return d.IsPregnant; }).Count; }
        }

        public bool CanAddSpeciesToHousehold(CASAgeGenderFlags species) { return SimDescriptions.Count < kMaxMembers; }

        public void Add(SimDescription member)
        {
            member.Household = this;
            SimDescriptions.Add(member);
            if (this == ActiveHousehold)
            {
                Host.Log("joined the household: " + member.FullName);
            }
        }

        public void Remove(SimDescription member)
        {
            SimDescriptions.Remove(member);
            member.Household = null;
        }

        public int FamilyFunds
        {
            get { return mFamilyFunds; }
            set { mFamilyFunds = value; }
        }

        public void ModifyFamilyFunds(int delta)
        {
            mFamilyFunds += delta;
            Host.Log("funds" + (this == ActiveHousehold ? "" : " of " + Name) + ": " + (delta >= 0 ? "+" : "") + delta + " (now " + mFamilyFunds + ")");
        }
    }

    /// <summary>The game's visit of a sim to a lot: traced.</summary>
    public sealed class VisitLot : Interaction<Sim, Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Lot, VisitLot>
        {
        }

        protected override bool Run()
        {
            Host.Log(Actor.FullName + " visits the lot");
            return true;
        }
    }

    /// <summary>The world's ground; sims go places on it with others.</summary>
    public class Terrain : GameObject
    {
        public static readonly Terrain Singleton = new Terrain();

        /// <summary>Why the sim may not teleport to the point: no reason (null) on the host's ground.</summary>
        public static Sims3.SimIFace.GreyedOutTooltipCallback CanSimTeleport(Sims3.SimIFace.GameObjectHit hit, Sim sim) { return null; }

        /// <summary>The game's walk of a sim away from where it is: traced, the distance off.</summary>
        public sealed class RouteAway : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            public float MinDistance;
            public float MaxDistance;

            private sealed class Definition : InteractionDefinition<Sim, Sim, RouteAway>
            {
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " routes away " + MinDistance + "-" + MaxDistance + " m");
                return true;
            }
        }

        /// <summary>The game's walk of a sim to the place that the player picks: traced.</summary>
        public sealed class GoHere : Interaction<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Terrain, GoHere>
            {
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " goes there");
                return true;
            }
        }

        /// <summary>Puts the sim at the place at once.</summary>
        public static bool Teleport(Sim sim, Vector3 position) { return Teleport(sim, position, null, false, false, false, false, false); }

        public static bool Teleport(Sim sim, Vector3 position, Vector3 forward, object a, bool b, bool c, bool d, bool e, bool f) { return Teleport(sim, position, a, b, c, d, e, f); }

        public static bool Teleport(Sim sim, Vector3 position, object a, bool b, bool c, bool d, bool e, bool f)
        {
            sim.Position = position;
            Host.Log(sim.FullName + " teleported");
            return true;
        }

        public class GoHereWith
        {
            /// <summary>The sims that may go along with the actor: the other humans of its
            /// household on its lot.</summary>
            public static List<Sim> GetValidFollowers(IActor leader, CASAGSAvailabilityFlags flags, bool includePets)
            {
                Sim actor = (Sim)leader;
                List<Sim> followers = new List<Sim>();
                foreach (Sim sim in actor.LotCurrent.GetSims())
                {
                    if (sim != actor && sim.Household == actor.Household && sim.SimDescription.IsHuman)
                    {
                        followers.Add(sim);
                    }
                }
                return followers;
            }
        }
    }

    /// <summary>A spot that the game sets out for sims to stand at: nothing is drawn.</summary>
    public class Jig : GameObject
    {
    }

    /// <summary>The spot that the game sets out for sims to stand at in a social: nothing is drawn.</summary>
    public class SocialJig : Jig
    {
        public void RegisterParticipants(Sim a, Sim b) { }

        /// <summary>The sim's route to its spot A: routes finish at once.</summary>
        public Route RouteToJigA(Sim sim) { return sim.CreateRoute(); }
    }

    public class SocialJigOnePerson : SocialJig
    {
    }

    /// <summary>A spot for two sims, A and B, facing each other.</summary>
    public class SocialJigTwoPerson : SocialJig
    {
        public Route RouteToJigB(Sim sim) { return sim.CreateRoute(); }

        /// <summary>Sets the jig down on the route between the two sims: there, between them.</summary>
        public bool PlaceJigAlongRoute(Sim a, Sim b, Route route)
        {
            SetPosition(new Vector3((a.Position.x + b.Position.x) / 2f, 0f, (a.Position.z + b.Position.z) / 2f));
            return true;
        }

        public static class RoutingSlots
        {
            public static readonly Slot SimA = Slots.Hash("SimA");
            public static readonly Slot SimB = Slots.Hash("SimB");
        }
    }
}
