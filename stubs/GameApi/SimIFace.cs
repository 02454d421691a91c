// Part of the game stand-in: the engine interface (Sims3.SimIFace) that the objects call.
// Plain replacements: nothing is drawn or heard, and time and tasks run on StandIn.Host.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace Sims3.SimIFace
{
    /// <summary>A number that a state machine takes as a parameter.</summary>
    public struct Number
    {
        public readonly float Value;

        public Number(float value) { Value = value; }

        public static explicit operator Number(int value) { return new Number(value); }
    }

    /// <summary>A content package's id.</summary>
    public struct PackageId
    {
        public readonly ulong High, Low;

        public PackageId(ulong high, ulong low) { High = high; Low = low; }
    }

    /// <summary>The game's camera: the host draws nothing, so it stands at the origin and a shake is traced.</summary>
    public static class CameraController
    {
        public static Vector3 GetPosition() { return new Vector3(); }

        public static void Shake(float intensity, float duration) { StandIn.Host.Log("camera shakes"); }
    }

    public static class MathHelpers
    {
        /// <summary>The value between y0 and y1 that x stands at between x0 and x1.</summary>
        public static float LinearInterpolate(float x0, float x1, float y0, float y1, float x)
        {
            return x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }
    }

    public interface IScriptLogic
    {
    }

    /// <summary>An object of the engine, with its id.</summary>
    public class ScriptObject
    {
        private static ulong sNextId = 1;
        private readonly ObjectGuid mObjectId = new ObjectGuid(sNextId++);

        public ObjectGuid ObjectId
        {
            get { return mObjectId; }
        }

        public virtual void Destroy() { }
    }

    public interface IHasScriptProxy
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class PersistableAttribute : Attribute
    {
        public PersistableAttribute() { }
        public PersistableAttribute(bool persist) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RuntimeExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TunableAttribute : Attribute { }

    /// <summary>A static field that the game saves with the world.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistableStaticAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TunableCommentAttribute : Attribute
    {
        public TunableCommentAttribute(string comment) { }
    }

    public delegate string GreyedOutTooltipCallback();

    /// <summary>The game's named tooltips of places that a sim may reach.</summary>
    public static class GreyedOutTooltipCallbacks
    {
        private static readonly GreyedOutTooltipCallback sAlwaysAccessible = delegate { return null; };

        extension(GreyedOutTooltipCallback)
        {
            /// <summary>The answer for a place that is always open to sims.</summary>
            public static GreyedOutTooltipCallback kAlwaysAccessible
            {
                get { return sAlwaysAccessible; }
            }
        }
    }

    public delegate void SacsEventHandler(StateMachineClient sender, IEvent evt);

    public delegate void AlarmTimerCallback();

    public enum Slot : uint
    {
        None = 0,
        Position = 1,
        RoutingSlot_0 = 0x31229A4C,
        RoutingSlot_1,
        RoutingSlot_2,
        RoutingSlot_3,
        RoutingSlot_4,
        RoutingSlot_5,
        RoutingSlot_6,
        RoutingSlot_7,
        RoutingSlot_8,
        SittingDownLap,
        SittingForwardChildChair,
        ContainmentSlot_0,
        FXJoint_0,
        EntrySlot,
        ParticleLocator8,
        ParticleLocator12,
        ParticleLocator13,
        ParticleLocator14,
        ParticleLocator15,
        BridgeToWater_6,
        FXHook3,
        ChangingSimPosition,
        FXHead,
        ContainmentSlot_1,
        ContainmentSlot_2,
        ContainmentSlot_3,
        LoudSpeakerLow,
        PlaypenToddlerPlacementSocket1 = 0xA10,
        PlaypenToddlerPlacementSocket2 = 0xA11,
        ChildStandingSlot = 0xA12,
        FoodSlot_0 = 0xA13,
        FoodSlot_1 = 0xA14,
        FoodSlot_2 = 0xA15,
        FoodSlot_3 = 0xA16,
        RoutingPoolWait = 0xA17,
        RoutingPoolLeft = 0xA18,
        RoutingPoolRight = 0xA19,
        RoutingPoolMid = 0xA1A,
        RoutingPoolBack = 0xA1B,
        SaunaSitBench = 0xA1C,
        JacuzziSitBenchFG = 0xA1D,
        FSPos1 = 0xA1E,
        FSPos8 = 0xA1F,
        FSPos6 = 0xA20,
        FSPos9 = 0xA21,
        FXLightBase00 = 0xA22,
        RoutingSlot_12 = 0xA23,
        RoutingSlot_13 = 0xA24,
    }

    public enum ProductVersion : uint
    {
        BaseGame,
        Store,
        EP1,
        EP2,
        EP3,
        EP5,
        EP6,
        EP7,
        EP8,
        EP9,
        Undefined = 0xFFFFFFFE,
        StoreLifestyle = 0xFFFFFFFF,
        StoreContent = 0xFFFFFFFD,
        MaxValue = 0xFFFFFFFF,
        Undetermined = 0xFFFFFFFC,
        Base = BaseGame,
    }

    /// <summary>A rotation, made from Euler angles (radians about x, y and z).</summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;

        public static Quaternion MakeFromEulerAngles(float x, float y, float z) { return new Quaternion { X = x, Y = y, Z = z }; }

        /// <summary>The rotation's matrix: about z, then x, then y.</summary>
        public Matrix44 ToMatrix()
        {
            return Matrix44.RotationY(Y).Times(Matrix44.RotationX(X)).Times(Matrix44.RotationZ(Z));
        }
    }

    /// <summary>A rotation matrix (its upper three by three).</summary>
    public struct Matrix44
    {
        private float[,] m;

        private static Matrix44 Of(float[,] values) { return new Matrix44 { m = values }; }

        public static Matrix44 RotationX(float a) { float c = (float)Math.Cos(a), s = (float)Math.Sin(a); return Of(new float[,] { { 1, 0, 0 }, { 0, c, -s }, { 0, s, c } }); }

        public static Matrix44 RotationY(float a) { float c = (float)Math.Cos(a), s = (float)Math.Sin(a); return Of(new float[,] { { c, 0, s }, { 0, 1, 0 }, { -s, 0, c } }); }

        public static Matrix44 RotationZ(float a) { float c = (float)Math.Cos(a), s = (float)Math.Sin(a); return Of(new float[,] { { c, -s, 0 }, { s, c, 0 }, { 0, 0, 1 } }); }

        public Matrix44 Times(Matrix44 other)
        {
            float[,] r = new float[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        r[i, j] += m[i, k] * other.m[k, j];
            return Of(r);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return new Vector3(m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z, m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z, m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
        }
    }

    public struct Vector3
    {
        public static readonly Vector3 OutOfWorld = new Vector3(0f, -1000f, 0f);
        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 Empty = Zero;

        public float Length() { return (float)Math.Sqrt(x * x + y * y + z * z); }
        public static readonly Vector3 Invalid = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }

        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }

        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }

        /// <summary>The dot product.</summary>
        public static float operator *(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public float LengthSqr() { return x * x + y * y + z * z; }
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public float x;
        public float y;
        public float z;

        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.x, -v.y, -v.z); }

        public static Vector3 operator /(Vector3 v, float d) { return new Vector3(v.x / d, v.y / d, v.z / d); }

        public Vector3(Vector3 other) : this(other.x, other.y, other.z) { }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public enum TimeUnit
    {
        Seconds,
        Minutes,
        Hours,
        Days,
        Weeks,
    }

    public enum AlarmType
    {
        AlwaysPersisted,
        NeverPersisted,
        Persistent,
        DeleteOnReset,
        AlwaysPersistedDoubleTime,
        SavedToSim,
    }

    public struct AlarmHandle : IEquatable<AlarmHandle>
    {
        public static readonly AlarmHandle kInvalidHandle = new AlarmHandle();
        private static ulong sNextId = 1;
        private ulong mId;

        public static AlarmHandle Next() { return new AlarmHandle { mId = sNextId++ }; }

        public bool Equals(AlarmHandle other) { return mId == other.mId; }
        public override bool Equals(object obj) { return obj is AlarmHandle && Equals((AlarmHandle)obj); }
        public override int GetHashCode() { return mId.GetHashCode(); }
        public static bool operator ==(AlarmHandle a, AlarmHandle b) { return a.mId == b.mId; }
        public static bool operator !=(AlarmHandle a, AlarmHandle b) { return a.mId != b.mId; }
    }

    public enum CardinalDirections
    {
        North,
        East,
        South,
        West,
    }

    public static class MathUtils
    {
        public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float Floor(float value) { return (float)Math.Floor(value); }
    }

    public struct ObjectGuid : IEquatable<ObjectGuid>, IComparable<ObjectGuid>
    {
        public int CompareTo(ObjectGuid other) { return Value.CompareTo(other.Value); }

        public static readonly ObjectGuid InvalidObjectGuid = new ObjectGuid(0);
        public ulong Value;

        public ObjectGuid(ulong value) { Value = value; }

        public bool IsValid
        {
            get { return Value != 0; }
        }

        public bool Equals(ObjectGuid other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is ObjectGuid && Equals((ObjectGuid)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(ObjectGuid a, ObjectGuid b) { return a.Value == b.Value; }
        public static bool operator !=(ObjectGuid a, ObjectGuid b) { return a.Value != b.Value; }
    }

    public enum GameObjectHitType
    {
        Object,
        Terrain,
    }

    /// <summary>Where a click hit: an object, or a point of the ground.</summary>
    public struct GameObjectHit
    {
        public GameObjectHitType mType;
        public Vector3 mPoint;

        public static readonly GameObjectHit NoHit = new GameObjectHit { mType = GameObjectHitType.Terrain, mPoint = Vector3.Invalid };

        public static bool operator ==(GameObjectHit a, GameObjectHit b) { return a.mType == b.mType && a.mPoint == b.mPoint; }

        public static bool operator !=(GameObjectHit a, GameObjectHit b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is GameObjectHit && this == (GameObjectHit)obj; }

        public override int GetHashCode() { return mPoint.GetHashCode(); }
    }

    public class Pair<TFirst, TSecond>
    {
        public TFirst First;
        public TSecond Second;

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>A child stream of an object's saved data.</summary>
    public class PropertyStreamWriter
    {
        protected System.IO.BinaryWriter mStream = new System.IO.BinaryWriter(new System.IO.MemoryStream());
    }

    public class PropertyStreamReader
    {
        protected System.IO.BinaryReader mStream;
    }

    [Flags]
    public enum PortalRestriction
    {
        kNone = 0,
        kRestricted = 0x1,
    }

    public struct Vector2
    {
        public float x;
        public float y;
    }

    public enum ThumbnailSize
    {
        Small,
        Medium,
        Large,
    }

    public struct ThumbnailKey
    {
        public static readonly ThumbnailKey kInvalidThumbnailKey = new ThumbnailKey();
        public ResourceKey mDescKey;
        public ThumbnailSize mSize;
        public uint mIndex;
        public uint mMaterialState;
        public bool mDoNotCache;

        public ThumbnailKey(ResourceKey key, ThumbnailSize size) : this(key, size, 0u, 0u) { }

        public ThumbnailKey(ResourceKey key, ThumbnailSize size, uint index, uint materialState)
        {
            mDescKey = key;
            mSize = size;
            mIndex = index;
            mMaterialState = materialState;
            mDoNotCache = false;
        }

        public static bool operator ==(ThumbnailKey a, ThumbnailKey b) { return a.mDescKey.InstanceId == b.mDescKey.InstanceId && a.mDescKey.GroupId == b.mDescKey.GroupId && a.mMaterialState == b.mMaterialState; }
        public static bool operator !=(ThumbnailKey a, ThumbnailKey b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is ThumbnailKey && this == (ThumbnailKey)obj; }
        public override int GetHashCode() { return mDescKey.InstanceId.GetHashCode(); }
    }

    public struct ResourceKey
    {
        public ulong InstanceId;
        public uint TypeId;
        public uint GroupId;

        /// <summary>The name that the key was made of, for the trace.</summary>
        public string Name;

        public ResourceKey(ulong instanceId, uint typeId, uint groupId)
        {
            InstanceId = instanceId;
            TypeId = typeId;
            GroupId = groupId;
            Name = null;
        }

        public static readonly ResourceKey kInvalidResourceKey = new ResourceKey(0, 0, 0);

        public static bool operator ==(ResourceKey a, ResourceKey b) { return a.InstanceId == b.InstanceId && a.TypeId == b.TypeId && a.GroupId == b.GroupId; }

        public static bool operator !=(ResourceKey a, ResourceKey b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is ResourceKey && this == (ResourceKey)obj; }

        public override int GetHashCode() { return InstanceId.GetHashCode(); }

        public static ResourceKey CreateOutfitKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), 0x025ED6F4, groupId) { Name = name };
        }

        public static ResourceKey CreateOutfitKeyFromProductVersion(string name, ProductVersion version) { return CreateOutfitKey(name, 0u); }

        public static ResourceKey CreatePNGKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), 0x2F7D0004, groupId) { Name = name };
        }

        public override string ToString() { return Name ?? InstanceId.ToString("X16"); }
    }

    public enum ResourceKeyContentCategory
    {
        None,
        Household,
    }

    /// <summary>The game's downloadable content: the host has none to import.</summary>
    public static class DownloadContent
    {
        /// <summary>The name of the installed package: the host's game has every pack installed.</summary>
        public static string GetPackageName(PackageId id) { return id.High.ToString("X") + id.Low.ToString("X"); }

        public static bool ImportSimDescription(ResourceKey key, object simDescription, ref ResourceKeyContentCategory category) { return false; }
    }

    public enum WorldName
    {
        Home,
        BelladonnaCove,
        ForgottenHollow,
        GreenValleyLake,
        MooseHeadPond,
        RiverviewHarbor,
    }

    public enum RouteDistancePreference
    {
        NoPreference,
        ISeekPreferredDistances,
        PreferNearestToRouteDestination,
        PreferAnywhere,
        LongestPossible,
        PreferCloseToNoDistancePreference,
        PreferFartherPoints,
        PreferFurthestFromRouteOrigin,
        PreferNearestToRouteOrigin,
        BestDistance,
    }

    public enum AnimationPriority
    {
        kAPIdle,
        kAPNormal,
        kAPAutoNormal,
        EventAnimation,
        kAPOutOfWorld,
        kAPDefault,
        kAPIdleHigh,
        NurturingPrepareForBirth,
    }

    public enum TerrainType
    {
        Any,
        Pond,
    }

    /// <summary>The game's strings by key: the host's localization gives the key itself.</summary>
    public static class StringTable
    {
        public static string GetLocalizedString(string key) { return Sims3.Gameplay.Utilities.Localization.LocalizeString(key); }
    }

    /// <summary>The objects of the game: an id is valid when it names an object.</summary>
    public static class Objects
    {
        public static bool IsValid(ObjectGuid id) { return id != ObjectGuid.InvalidObjectGuid; }
    }

    public enum RouteOrientationPreference
    {
        None,
        TowardsObject,
        AwayFromTarget,
    }

    public enum BlockedStatus
    {
        None,
        Blocked,
    }

    /// <summary>The outcome of planning a route: every plan succeeds here.</summary>
    public struct RoutePlanResult
    {
        /// <summary>The planned route's length: the host's routes are walked at once.</summary>
        public float mDistanceTotal;

        public bool Succeeded() { return true; }
    }

    [Flags]
    public enum FindGoodLocationBooleans
    {
        None = 0,
        DontAdjustForSlope = 0x1,
        DontAllowOutside = 0x2,
        StayInSameTerrain = 0x4,
        StartInMostLikelyRoomHitVector = 0x8,
        IsSimOnGround = 0x10,
        IsSpaceAquatic = 0x20,
        IsSpaceGround = 0x40,
        LocationRelativeToRoof = 0x80,
        SnapToFloorWallRoofObjectHeight = 0x100,
        SnapToRoomHeight = 0x200,
    }

    [Flags]
    public enum TestObjectPlacementBooleans
    {
        None = 0,
        CheckLos = 0x1,
        AllowPlacementOverOtherObjects = 0x2,
    }

    /// <summary>A tile of a lot.</summary>
    public struct LotLocation
    {
        public int mRoom;
        public static readonly LotLocation Invalid = new LotLocation();
    }

    public static class RouteDestinations
    {
        /// <summary>A point to route to; routing to it succeeds at once.</summary>
        public class PointDestination
        {
            public Vector3 mPoint;
            public Vector3 mFacingDirection;
        }

        /// <summary>A spot in a cone around a point; routing to it succeeds at once.</summary>
        public class RadialRangeDestination
        {
            public object mTargetObject;
            public Vector3 mCenterPoint;
            public Vector3 mConeVector;
            public float mfConeAngle;
            public float mfMinRadius;
            public float mfMaxRadius;
            public float mfPreferredSpacing;
            public RouteOrientationPreference mFacingPreference;
            public float[] ScoreFunctionWeights = new float[4];
        }
    }

    public class Route : IDisposable
    {
        public void Dispose() { }

        /// <summary>Whether a sim may idle where it stands, 0 when it may: the host's lots have
        /// no portals to stand in.</summary>
        public static int IsOkToIdleAtCurrentLocation(ObjectGuid sim, ulong[] ignored, float radius, Sims3.SimIFace.CAS.CASAgeGenderFlags ages) { return 0; }

        public enum RouteOption
        {
            WaterOK,
            EmptyParameterFacingOverride,
            HasPreferredFacingRelativeToObject,
            DoLineOfSightCheckUserOverride,
            AvoidOtherSimsInRadius,
            DisallowTurnsWhilePathing,
            AvoidObjects,
            CheckForPuddles,
            MustReserveDestSlots,
        }

        public void AddDestination(object destination) { }
        public void AddObjectToIgnoreForRoute(ObjectGuid id) { }

        public enum RouteOptionPair
        {
            Default,
        }

        /// <summary>Whether the way to the object is blocked: nothing blocks a way here.</summary>
        public static BlockedStatus IsRouteToObjectUnobstructed(ObjectGuid target, Vector3 point, RouteOptionPair options, ObjectGuid ignore, object ageGenderSpecies) { return BlockedStatus.None; }

        /// <summary>Whether a sim can route to the point: every point of the host's lot is open.</summary>
        public bool IsPointRoutable(Vector3 point) { return true; }

        public RoutePlanResult PlanToPoint(Vector3 point) { return new RoutePlanResult(); }

        /// <summary>Whether the object's slot is free of others: nothing stands in the way here.</summary>
        public static BlockedStatus IsSlotUnobstructed(ObjectGuid actor, ObjectGuid obj, Slot slot, bool b, int i, ObjectGuid ignore) { return BlockedStatus.None; }

        public RoutePlanResult PlanToSlot(Sims3.Gameplay.Interfaces.IGameObject target, Slot slot) { return new RoutePlanResult(); }
        public void SetValidRooms(ulong lotId, int[] rooms) { }
        public bool Plan() { return true; }
        public void SetOption(RouteOption option, bool value) { }
        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max) { return new RoutePlanResult(); }
        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms) { return new RoutePlanResult(); }
        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max, Vector3 direction, float angle, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms) { return new RoutePlanResult(); }
    }

    public interface IEvent
    {
        uint EventId { get; }
    }

    public interface IPropertyStreamWriter
    {
        IPropertyStreamWriter CreateChild(uint key);
        bool WriteByte(uint key, byte value);
        void AdoptChild(uint key, PropertyStreamWriter child);
        void CommitChild();
        bool WriteInt32(uint key, int value);
        bool WriteFloat(uint key, float value);
        bool WriteUint64(uint key, ulong value);
        bool WriteBool(uint key, bool value);
        bool WriteString(uint key, string value);
    }

    public interface IPropertyStreamReader
    {
        IPropertyStreamReader GetChild(uint key);
        bool ReadByte(uint key, out byte value, byte defaultValue);
        void AdoptChild(uint key, PropertyStreamReader child);
        bool ReadInt32(uint key, out int value, int defaultValue);
        bool ReadFloat(uint key, out float value, float defaultValue);
        bool ReadUint64(uint key, out ulong value, ulong defaultValue);
        bool ReadBool(uint key, out bool value, bool defaultValue);
        bool ReadString(uint key, out string value, string defaultValue);
    }

    /// <summary>A group of the world's objects that the game saves together.</summary>
    public interface IScriptObjectGroup
    {
        ulong Id { get; }
    }

    public delegate void ObjectGroupSavingHandler(IScriptObjectGroup group);

    /// <summary>The game's saving: raised for each group of objects it saves; the host saves none.</summary>
    public static class LoadSaveManager
    {
        public static event ObjectGroupSavingHandler ObjectGroupSaving;
    }

    /// <summary>A task that the simulator runs on its own, as a cooperative task.</summary>
    public interface ITask
    {
        ObjectGuid ObjectId { get; set; }
        void Simulate();
    }

    /// <summary>What of an object the player cannot see.</summary>
    public enum HiddenFlags
    {
        None,
        Model,
        Nothing = None,
        HiddenOffscreen = 2,
    }

    public class AdditionalSlotPlacementCheckResults
    {
    }

    /// <summary>The game's save data of an object: the host saves no game.</summary>
    public interface IPersistable
    {
        void Read(FastStreamReader reader, IPersistReader persistReader);
        void Write(FastStreamWriter writer, IPersistWriter persistWriter);
    }

    public class FastStreamReader
    {
        private readonly System.IO.BinaryReader mStream;

        public FastStreamReader(System.IO.Stream stream) { mStream = new System.IO.BinaryReader(stream); }

        public int ReadInt32() { return mStream.ReadInt32(); }

        public uint ReadUInt32() { return mStream.ReadUInt32(); }

        public ulong ReadUInt64() { return mStream.ReadUInt64(); }

        public string ReadString() { return mStream.ReadString(); }
    }

    public class FastStreamWriter
    {
        private readonly System.IO.BinaryWriter mStream;

        public FastStreamWriter(System.IO.Stream stream) { mStream = new System.IO.BinaryWriter(stream); }

        public void Write(int value) { mStream.Write(value); }

        public void Write(uint value) { mStream.Write(value); }

        public void Write(ulong value) { mStream.Write(value); }

        public void Write(string value) { mStream.Write(value ?? string.Empty); }
    }

    public interface IPersistReader
    {
    }

    public interface IPersistWriter
    {
    }

    /// <summary>The world's rendering of objects: nothing is drawn.</summary>
    public static class World
    {
        /// <summary>Dims the object's light: nothing is drawn.</summary>
        public static void LightSetDimmer(ObjectGuid light, float level) { }

        /// <summary>Where to look for a good spot to put an object.</summary>
        public class FindGoodLocationParams
        {
            public Vector3 StartPosition;
            public FindGoodLocationBooleans BooleanConstraints;
            public int RequiredRoomID = -1;

            public FindGoodLocationParams(Vector3 startPosition) { StartPosition = startPosition; }

            public delegate bool PlacementCheck(float x, float y, float z, float angle);

            /// <summary>The check of a spot that the finder may ask: the host's finder takes its start.</summary>
            public PlacementCheck PlacementCheckFunc;

            public FindGoodLocationParams(Vector3 startPosition, FindGoodLocationBooleans constraints)
            {
                StartPosition = startPosition;
                BooleanConstraints = constraints;
            }
        }

        /// <summary>The ground at the point: no pond or sea in the host's world.</summary>
        public static TerrainType GetTerrainType(Vector3 point) { return TerrainType.Any; }

        /// <summary>A good spot for the object near the params' start: the start itself, in the
        /// host's world, where every spot is good.</summary>
        public static bool FindGoodLocation(ObjectGuid id, FindGoodLocationParams parameters, out Vector3 position, out Vector3 forward)
        {
            position = parameters.StartPosition;
            forward = Vector3.UnitZ;
            return true;
        }

        /// <summary>Moves the object into the object manager's group.</summary>
        public static void MoveObjectToObjectManager(ObjectGuid id, ulong group)
        {
            Sims3.Gameplay.Abstracts.GameObject obj = Sims3.Gameplay.Abstracts.GameObject.GetObject(id);
            if (obj != null)
            {
                obj.ObjectGroupId = group;
            }
        }

        /// <summary>The lot's tile under the position (the host's lot is one place), and the lot's id.</summary>
        public static ulong GetLotLocation(Vector3 position, ref LotLocation location)
        {
            location = new LotLocation();
            return Sims3.Gameplay.Core.LotManager.GetLotAtPoint(position).LotId;
        }

        /// <summary>Whether the object may stand at the position: the host's lot has room everywhere.</summary>
        public static bool TestObjectPlacement(ObjectGuid id, TestObjectPlacementBooleans flags, Vector3 position) { return true; }

        /// <summary>Whether the object's footprint holds the point: nothing stands in another here.</summary>
        public static bool ObjectFootprintContainsPoint(ObjectGuid id, uint footprint, Vector3 point) { return false; }

        /// <summary>Plays a video on the object's screen, with its sound: its sound id.</summary>
        public static uint ObjectPlayVideo(ObjectGuid id, string video, bool loop, ProductVersion version)
        {
            StandIn.Host.Log("video " + video + " playing");
            return 1u;
        }

        public static void ObjectStopVideo(ObjectGuid id) { StandIn.Host.Log("video stopped"); }

        public class OnObjectPlacedInLotEventArgs : EventArgs
        {
            public ObjectGuid ObjectId;
        }

        /// <summary>Raised when the player places an object on a lot in buy mode.</summary>
        public static event EventHandler OnObjectPlacedInLotEventHandler;

        public static event EventHandler OnWorldQuitEventHandler;

        public static void ObjectSetMaterial(ObjectGuid id, string material, float time, bool b) { }

        public static void ObjectSetOpacity(ObjectGuid id, float opacity, float time) { }

        public static void ObjectSetMaterial(ObjectGuid id, string material) { ObjectSetMaterial(id, material, 0f, false); }

        public static void ObjectSetMaterial(ObjectGuid id, string material, float time) { ObjectSetMaterial(id, material, time, false); }

        public static void ObjectSetGeometryVisibilityState(ObjectGuid id, string state) { }
    }

    /// <summary>Thrown in a task that the game resets.</summary>
    public class ResetException : Exception
    {
    }

    /// <summary>Animation of objects off screen: nothing is drawn.</summary>
    public static class Animation
    {
        public static void ForceAnimation(ObjectGuid id, bool force) { }
    }

    [Flags]
    public enum DaysOfTheWeek
    {
        None = 0,
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
        All = 0x7F,
    }

    /// <summary>An interaction that keeps its sim from being socialized with.</summary>
    public interface IPreventSocialization
    {
        bool SocializationAllowed(object actor, object target);
    }

    public enum ePickupTypeHandTool
    {
        Pickup,
    }

    public enum SacsEventSubTypes
    {
        kSacsEventLoopComplete,
    }

    public enum TransformParentingReturnCode
    {
        Success,
        Failure,
        RequestedSuccess,
    }

    public static class ParserFunctions
    {
        /// <summary>Parses an enum value by name; the default and false when the text names none.</summary>
        /// <summary>The ages that a row's column names, as "Teen,Adult"; none when it names none.</summary>
        public static Sims3.SimIFace.CAS.CASAgeGenderFlags ParseAllowableAges(XmlDbRow row, string column)
        {
            Sims3.SimIFace.CAS.CASAgeGenderFlags ages = Sims3.SimIFace.CAS.CASAgeGenderFlags.None;
            foreach (string age in row.GetString(column).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ages |= (Sims3.SimIFace.CAS.CASAgeGenderFlags)Enum.Parse(typeof(Sims3.SimIFace.CAS.CASAgeGenderFlags), age.Trim());
            }
            return ages;
        }

        public static bool TryParseEnum<T>(string text, out T value, T defaultValue) where T : struct
        {
            if (Enum.TryParse<T>(text, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }
    }

    public static class Slots
    {
        /// <summary>The slot at the front of a toddler's walker.</summary>
        public static readonly Slot FrontAttach = (Slot)0xA13;

        public static Slot Hash(string name) { return (Slot)(uint)name.GetHashCode(); }

        /// <summary>The objects in the object's slot: the host keeps them in the sim's hands.</summary>
        public static ObjectGuid[] GetChildren(ObjectGuid parent, Slot slot)
        {
            Sims3.Gameplay.Abstracts.GameObject held = Sims3.Gameplay.ActorSystems.CarrySystem.HeldBy(Sims3.Gameplay.Abstracts.GameObject.GetObject(parent) as Sims3.Gameplay.Actors.Sim);
            return held != null && slot == Sims3.Gameplay.Actors.Sim.ContainmentSlots.RightHand ? new ObjectGuid[] { held.ObjectId } : new ObjectGuid[0];
        }

        /// <summary>The object held in the slot itself, as GetChildren finds it.</summary>
        public static ObjectGuid GetContainedObject(ObjectGuid parent, uint slot)
        {
            ObjectGuid[] children = GetChildren(parent, (Slot)slot);
            return children.Length > 0 ? children[0] : ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>Takes the object out of the slot it is parented to.</summary>
        public static void DetachFromSlot(ObjectGuid id)
        {
            Sims3.Gameplay.Abstracts.GameObject obj = Sims3.Gameplay.Abstracts.GameObject.GetObject(id);
            if (obj != null)
            {
                obj.UnParent();
            }
        }

        public static readonly Slot HeadSlot = Hash("HeadSlot");
        public static readonly Slot Prop_Counter_Fx = Hash("Prop_Counter_Fx");

        /// <summary>Attaches an effect to an object's bone: nothing is drawn, so it always takes.</summary>
        public static TransformParentingReturnCode AttachToBone(ObjectGuid child, ObjectGuid parent, uint bone, bool a, ref Vector3 offset, ref Vector3 direction, float scale)
        {
            return TransformParentingReturnCode.Success;
        }
    }

    public static class ResourceUtils
    {
        /// <summary>The 64-bit hash of the text folded to 32 bits by xor.</summary>
        public static uint XorFoldHashString32(string text)
        {
            ulong hash = HashString64(text);
            return (uint)(hash >> 32) ^ (uint)hash;
        }

        /// <summary>The 64-bit FNV-1 hash of the text's lower case.</summary>
        public static ulong HashString64(string text)
        {
            ulong hash = 14695981039346656037;
            foreach (char c in text.ToLowerInvariant())
            {
                hash = (hash * 1099511628211) ^ c;
            }
            return hash;
        }

        public static uint ProductVersionToGroupId(ProductVersion version) { return (uint)version; }

        /// <summary>The 32-bit FNV-1 hash of the text's lower case.</summary>
        public static uint HashString32(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text.ToLowerInvariant())
            {
                hash = (hash * 16777619) ^ c;
            }
            return hash;
        }
    }

    /// <summary>A sound on an object: nothing is heard.</summary>
    public class ObjectSound
    {
        private readonly string mName;

        public ObjectSound(ObjectGuid objectId, string name) { mName = name; }
        public void Start() { }

        /// <summary>The sound plays (on a loop, or once): traced, as a player hears it.</summary>
        public void Start(bool loop) { StandIn.Host.Log("sound: " + mName); }
        public void StartLoop() { }
        public void Stop() { }
        public void Dispose() { }
    }

    /// <summary>Sound: nothing is heard.</summary>
    public static class Audio
    {
        public static void SetSoundProperty(uint soundId, uint property, float value) { }

        private static uint sNextHandle = 1;

        public static uint StartObjectSound(ObjectGuid objectId, string name, bool loop) { return sNextHandle++; }

        public static void StopObjectSound(ObjectGuid objectId, uint handle) { }

        public static void StartSound(string name) { }
    }

    /// <summary>An animation state machine. A state request finishes at once and raises the
    /// script events registered on it, lowest event id first; a one-shot handler is then dropped.</summary>
    /// <summary>Where an animation leaves a sim: the machine, the sim's actor name in it and the
    /// states that it may be in.</summary>
    public class BridgeOrigin
    {
        public readonly StateMachineClient StateMachine;
        public readonly string Actor;
        public readonly string[] States;

        public BridgeOrigin(StateMachineClient stateMachine, string actor, string[] states)
        {
            StateMachine = stateMachine;
            Actor = actor;
            States = states;
        }
    }

    public class StateMachineClient
    {
        private sealed class ScriptEvent : IEvent
        {
            public uint EventId { get; set; }
        }

        private const int kAnimationsAtOnce = 20;
        private long mAnimationTicks;
        private int mAnimationsAtOnce;
        private readonly SortedDictionary<uint, List<KeyValuePair<SacsEventHandler, bool>>> mHandlers = new SortedDictionary<uint, List<KeyValuePair<SacsEventHandler, bool>>>();
        public readonly Dictionary<string, object> Actors = new Dictionary<string, object>();
        public string Name;
        public string CurrentState;

        public static StateMachineClient Acquire(object owner, string name, AnimationPriority priority) { return Acquire(owner, name); }

        public static StateMachineClient Acquire(object owner, string name)
        {
            return new StateMachineClient { Name = name };
        }

        public static StateMachineClient Acquire(ObjectGuid owner, string name, AnimationPriority priority, bool b)
        {
            return Acquire((object)owner, name);
        }

        public void RequestState(bool wait, string actorName, string state, Sims3.SimIFace.SACS.DriverRequestFlags[] flags)
        {
            RequestState(actorName, state);
        }

        public void SetActor(string name, object actor) { Actors[name] = actor; }

        public void RemoveActor(string name) { Actors.Remove(name); }

        /// <summary>Takes the object out of the machine, under whichever actor name it plays.</summary>
        public void RemoveActor(object actor)
        {
            foreach (string name in new List<string>(Actors.Keys))
            {
                if (Actors[name] == actor)
                {
                    Actors.Remove(name);
                }
            }
        }

        /// <summary>No handler of the machine's events is called any more.</summary>
        public void RemoveAllEventHandlers() { }

        public void SetPropActor(string name, ObjectGuid prop) { Actors[name] = prop; }

        public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public bool IsValid
        {
            get { return true; }
        }

        public void SetParameter(string name, object value) { Parameters[name] = value; }

        /// <summary>The game's clips whose script events hang on their state and the parameters
        /// they are played with: for a state machine, the order its events play in, the states
        /// whose clips raise each event, and the parameter value that an event needs. A state of
        /// such a machine plays for a tick, or for the sim-minutes that its clips last.</summary>
        private sealed class Clips
        {
            public uint[] Order = new uint[0];
            public Dictionary<uint, string[]> States = new Dictionary<uint, string[]>();
            public Dictionary<uint, KeyValuePair<string, object>> Conditions = new Dictionary<uint, KeyValuePair<string, object>>();
            public float Minutes;
        }

        private static readonly Dictionary<string, Clips> sClips = new Dictionary<string, Clips>
        {
            { "peashooter_store", new Clips
                {
                    Order = new uint[] { 101u, 103u, 104u, 102u },
                    States = new Dictionary<uint, string[]>
                    {
                        { 101u, new string[] { "Attack" } },
                        { 102u, new string[] { "Attack" } },
                        { 103u, new string[] { "Attack", "PlayCatch" } },
                        { 104u, new string[] { "Attack", "PlayCatch" } },
                    },
                    Conditions = new Dictionary<uint, KeyValuePair<string, object>>
                    {
                        { 101u, new KeyValuePair<string, object>("shouldTransform", true) },
                        { 102u, new KeyValuePair<string, object>("shouldFaint", false) },
                    },
                } },
            { "teppanyakigrill_store", new Clips
                {
                    Order = new uint[] { 101u, 102u, 103u, 200u, 222u, 666u },
                    States = new Dictionary<uint, string[]>
                    {
                        { 101u, new string[] { "ChopLoop" } },
                        { 102u, new string[] { "cookLoop" } },
                        { 103u, new string[] { "Exit" } },
                        { 200u, new string[] { "Exit" } },
                        { 222u, new string[] { "OnionStart", "OnionStartPractice" } },
                        { 666u, new string[] { "OnionFail" } },
                    },
                } },
            { "stasischamber_store", new Clips
                {
                    States = new Dictionary<uint, string[]>
                    {
                        { 101u, new string[] { "Install Cybernetics", "Uninstall Cybernetics" } },
                    },
                } },
            // A violin's piece starts as its playing state begins and ends as the player exits.
            { "violin_store", new Clips
                {
                    States = new Dictionary<uint, string[]>
                    {
                        { 200u, new string[] { "Play", "PlayMedieval", "Serenade" } },
                        { 201u, new string[] { "Exit_inventory" } },
                    },
                } },
            // A poker table's clips last about a second each, a sim-minute at normal speed.
            { "PokerTable_store", new Clips { Minutes = 1f } },
            // So do an arcade's: a shot takes a few of them.
            { "bball_arcade_store", new Clips { Minutes = 1f } },
        };

        private Clips MyClips
        {
            get
            {
                Clips clips;
                return Name != null && sClips.TryGetValue(Name, out clips) ? clips : null;
            }
        }

        private bool Raises(uint eventId, string state)
        {
            string[] states;
            KeyValuePair<string, object> condition;
            object value;
            if (MyClips == null)
            {
                return true;
            }
            if (MyClips.States.TryGetValue(eventId, out states) && Array.IndexOf(states, state) < 0)
            {
                return false;
            }
            return !MyClips.Conditions.TryGetValue(eventId, out condition)
                || (Parameters.TryGetValue(condition.Key, out value) && Equals(value, condition.Value));
        }

        public void AddInterest(object interest) { }

        public void SetEffectActor(string name, object effect) { }

        public void EnterState(string actorName, string state) { CurrentState = state; }

        public void RequestState(bool wait, string actorName, string state, Sims3.SimIFace.SACS.DriverRequestFlags flags)
        {
            RequestState(actorName, state);
        }

        public void RequestState(bool wait, string actorName, string state)
        {
            RequestState(actorName, state);
        }

        public void RequestState(bool wait, string actorName, string[] states)
        {
            foreach (string state in states)
            {
                RequestState(actorName, state);
            }
        }

        /// <summary>Plays the state: it finishes at once; but a machine that keeps playing states
        /// without the clock moving is looping on its animations, which take time in the game, so
        /// past kAnimationsAtOnce each further state takes a tick.</summary>
        public void RequestState(string actorName, string state)
        {
            if (Sims3.Gameplay.Utilities.SimClock.CurrentTicks != mAnimationTicks)
            {
                mAnimationTicks = Sims3.Gameplay.Utilities.SimClock.CurrentTicks;
                mAnimationsAtOnce = 0;
            }
            if (++mAnimationsAtOnce > kAnimationsAtOnce)
            {
                Simulator.Sleep(1);
            }
            CurrentState = state;
            List<uint> ids = new List<uint>(mHandlers.Keys);
            if (MyClips != null && MyClips.Order.Length > 0)
            {
                ids.Sort(delegate(uint a, uint b) { return Array.IndexOf(MyClips.Order, a).CompareTo(Array.IndexOf(MyClips.Order, b)); });
            }
            foreach (uint id in ids)
            {
                if (!Raises(id, state))
                {
                    continue;
                }
                List<KeyValuePair<SacsEventHandler, bool>> handlers = mHandlers[id];
                foreach (KeyValuePair<SacsEventHandler, bool> handler in handlers.ToArray())
                {
                    if (handler.Value)
                    {
                        handlers.Remove(handler);
                    }
                    handler.Key(this, new ScriptEvent { EventId = id });
                }
            }
            if (MyClips != null)
            {
                Simulator.Sleep(MyClips.Minutes > 0f ? (uint)Sims3.Gameplay.Utilities.SimClock.ConvertToTicks(MyClips.Minutes, TimeUnit.Minutes) : 1u);
            }
        }

        public void AddOneShotScriptEventHandler(uint eventId, SacsEventHandler handler) { AddHandler(eventId, handler, true); }

        public void AddPersistentScriptEventHandler(uint eventId, SacsEventHandler handler) { AddHandler(eventId, handler, false); }

        /// <summary>A handler of the machine's own events (a loop of its animation complete, ...):
        /// an animation here loops in no time, so none is raised.</summary>
        public void AddPersistentSacsEventHandler(SacsEventSubTypes subType, SacsEventHandler handler) { }

        private void AddHandler(uint eventId, SacsEventHandler handler, bool oneShot)
        {
            List<KeyValuePair<SacsEventHandler, bool>> handlers;
            if (!mHandlers.TryGetValue(eventId, out handlers))
            {
                mHandlers[eventId] = handlers = new List<KeyValuePair<SacsEventHandler, bool>>();
            }
            handlers.Add(new KeyValuePair<SacsEventHandler, bool>(handler, oneShot));
        }

        /// <summary>The machine goes back to its entry state: no state plays on.</summary>
        public void Reset() { }

        public void Dispose() { }
    }

    /// <summary>A visual effect: nothing is drawn.</summary>
    public class VisualEffect : ScriptObject
    {
        /// <summary>An effect that plays out by itself has finished.</summary>
        public class EffectFinishedEventArgs : EventArgs
        {
            public ObjectGuid ObjectId;
        }

        /// <summary>Raised as an effect finishes: the host's effects never finish by themselves.</summary>
        public static event EventHandler OnEffectFinishedEventHandler;

        public void SetEffectColorScale(Vector3 color) { }

        public bool HasEffectStarted() { return false; }

        public enum TransitionType
        {
            Standard,
            HardTransition,
            SoftTransition,
        }

        public static void FireOneShotEffect(string name, object parent, Slot slot, TransitionType transition) { }

        public static void FireOneShotEffect(string name, object parent, Slot slot) { }

        public void Stop(TransitionType transition) { }

        public void SetUseBoneParenting(bool use) { }
        public void SetAttractorLocation(Vector3 location, float strength) { }
        public void SetPosAndOrient(Vector3 position, Vector3 forward, Vector3 up) { }
        public void SetEffectHeadlineTextureOverride(string text) { }
        public void SetFloatParams(int index, float[] values) { }
        public void SetNeverHide(bool neverHide) { }
        public void SubmitOneShotEffect(TransitionType transition) { }
        public string EffectName;

        public static VisualEffect Create(string name) { return new VisualEffect { EffectName = name }; }
        public bool ParentTo(object parent, Slot slot) { return true; }

        public bool ParentTo(object parent, uint slot) { return true; }
        public void ParentTo(object parent, Slot slot, ref Vector3 offset) { }
        public void Start() { }
        public void Start(TransitionType transition, bool b) { }
        public void SetAutoDestroy(bool autoDestroy) { }
        public void Stop() { }
        public void Dispose() { }
    }

    /// <summary>The catalog's tools: the host has no catalog, so no product is listed.</summary>
    public static class UserToolUtils
    {
        public enum BuildBuyProductType
        {
            kInvalidProductType,
            kBuyCAS,
        }

        public static System.Collections.Generic.List<object> GetObjectProductListFiltered(uint categories, uint a, ulong subCategories, ulong roomSubCategories, ulong b, uint c, uint d, uint e)
        {
            return new System.Collections.Generic.List<object>();
        }
    }

    /// <summary>The engine's side of a script object: its id and the script object itself.</summary>
    public interface IScriptProxy
    {
        ObjectGuid ObjectId { get; }
        object Target { get; }
    }

    /// <summary>The simulator's cooperative tasks, run by the host one at a time.</summary>
    public static class Simulator
    {
        /// <summary>The proxy of an object of the world by its id, as the hand tool sees it.</summary>
        public static IScriptProxy GetProxyPreInit(ObjectGuid id)
        {
            Sims3.Gameplay.Abstracts.GameObject obj = Sims3.Gameplay.Abstracts.GameObject.GetObject(id);
            return obj != null ? obj.Proxy : null;
        }

        /// <summary>What the game hands to the script of an object that it creates.</summary>
        public class ObjectInitParameters
        {
        }

        private static ulong sNextTask = 0x200000;

        public static void Sleep(uint ticks) { Host.Scheduler.Sleep(ticks); }

        /// <summary>The script task that runs now: the host's sims and alarms run as tasks of the
        /// host, which are no script's.</summary>
        public static ObjectGuid CurrentTask
        {
            get { return ObjectGuid.InvalidObjectGuid; }
        }

        /// <summary>The script task of the id: the host keeps none by id.</summary>
        public static ITask GetTask(ObjectGuid id) { return null; }

        /// <summary>Starts the task as a cooperative task of its own.</summary>
        /// <summary>Destroys a prop or task by its id: props are not drawn, and the host's tasks end with its world.</summary>
        public static void DestroyObject(ObjectGuid id) { }

        public static ObjectGuid AddObject(ITask task)
        {
            task.ObjectId = new ObjectGuid(sNextTask++);
            Host.Scheduler.Start(task.Simulate, null);
            return task.ObjectId;
        }
    }
}

namespace Sims3.SimIFace
{
    using System.Reflection;
    using System.Xml;

    /// <summary>A data file of the plug-in, read from its resources: each child of the root is a
    /// row of the table named by its element name, and each child of a row a column.</summary>
    public class XmlDbData
    {
        public readonly Dictionary<string, XmlDbTable> Tables = new Dictionary<string, XmlDbTable>();

        /// <summary>The plug-in's data of the name, else the game's own.</summary>
        public static XmlDbData ReadData(string name)
        {
            System.IO.Stream stream = Assembly.Load("StoreObjects").GetManifestResourceStream(name) ?? typeof(XmlDbData).Assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            XmlDbData data = new XmlDbData();
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                XmlDbTable table;
                if (!data.Tables.TryGetValue(element.Name, out table))
                {
                    data.Tables[element.Name] = table = new XmlDbTable();
                }
                XmlDbRow row = new XmlDbRow();
                foreach (XmlElement column in element.ChildNodes.OfType<XmlElement>())
                {
                    row.Columns[column.Name] = column.InnerText;
                }
                table.Rows.Add(row);
            }
            return data;
        }
    }

    public class XmlDbTable
    {
        public readonly List<XmlDbRow> Rows = new List<XmlDbRow>();
    }

    public class XmlDbRow
    {
        public readonly Dictionary<string, string> Columns = new Dictionary<string, string>();

        public string GetString(string column)
        {
            string value;
            return Columns.TryGetValue(column, out value) ? value : string.Empty;
        }

        public float GetFloat(string column)
        {
            float value;
            return float.TryParse(GetString(column), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0f;
        }

        public int GetInt(string column)
        {
            int value;
            return int.TryParse(GetString(column), out value) ? value : 0;
        }
    }
}

namespace Sims3.SimIFace.SACS
{
    public enum DriverRequestFlags
    {
        None,
        NodeOptOut,
        AbortExisting,
        CanBeCanceled,
        RequestOnlyOnReset,
        UrgentPush,
        PushOnStack,
        IgnoreTransitions,
        FinalStateImmediate,
        RequireRunForStateChange,
        UseExitTransitions,
        TempIdleUnderneath,
    }
}

namespace Sims3.SimIFace.Enums
{
    /// <summary>The tricks that a performer does on a stage.</summary>
    public enum PerformanceTricks
    {
        NSOHypnotize1,
        NSOHypnotize2,
        NSOHypnotize3,
    }

    /// <summary>How a sim sits to eat: at a table, or with the plate in its lap.</summary>
    public enum EatingPosture
    {
        Table,
        Counter,
        Lap,
    }

    /// <summary>The postures that the animations know.</summary>
    public enum ScriptPosture
    {
        eStand,
        eInPlaypen,
        InBabySwing,
        Sitting,
        Swing,
        Idle,
    }

    public enum YesOrNo
    {
        no,
        yes,
        No = no,
        Yes = yes,
        NO = no,
        YES = yes,
    }

    public enum SkillLevel
    {
        Piano2,
        Piano3,
        Saxaphone2,
        Novice,
        Beginner,
        Intermediate,
        Proficient,
        Expert,
        SkillLevel0,
        SkillLevel1,
        SkillLevel2,
        SkillLevel3,
        SkillLevel4,
        /// <summary>The skill level up to which a sim uses a skill object by itself.</summary>
        AutonomouslyUsableLimit = 3,
    }
}

namespace Sims3.SimIFace.CustomContent
{
    public interface IExportableContent
    {
    }

    public class ResKeyTable { }

    public class ObjectIdTable { }
}
