// Part of the game stand-in: Sims3.Gameplay.ObjectComponents.
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.ObjectComponents
{
    public abstract class ObjectComponent
    {
        protected ObjectComponent() { }

        protected ObjectComponent(GameObject owner) { Owner = owner; }

        public GameObject Owner { get; private set; }

        protected GameObject mScriptObject
        {
            get { return Owner; }
        }
    }

    /// <summary>Breakage and repair: an object breaks by chance after use, and a repair
    /// finishes when its timed stage is complete.</summary>
    public class RepairableComponent : ObjectComponent
    {
        public enum RepairableType
        {
            Electronic,
            Fairy,
            Light,
            eStandard,
            ToiletSink,
            FairyRepair,
            HandyManOnly,
            Handyman,
            Major,
            Normal,
        }

        /// <summary>The game's upgrade that makes an object unbreakable: a timed stage of the
        /// upgrade's tuning, then the upgrade is kept when the stage is complete.</summary>
        public abstract class UpgradeUnbreakable<T> : Interaction<Sim, T> where T : GameObject
        {
            private static readonly Handiness.UpgradeTuning sTuning = new Handiness.UpgradeTuning();

            public class Definition<TInteraction> : InteractionDefinition<Sim, T, TInteraction> where TInteraction : InteractionInstance, new()
            {
                protected override bool Test(Sim actor, T target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.Upgradable.Unbreakable;
                }
            }

            public Handiness.UpgradeTuning UpgradeTuning
            {
                get { return sTuning; }
            }

            public override void ConfigureInteraction()
            {
                Stages = new List<Stage>(new Stage[] { new TimedStage(GetInteractionName(), UpgradeTuning.UpgradeMinutes, false, true, true) });
            }
        }

        public class Tuning
        {
            [Tunable] public float BreakageChance = 5f;
            [Tunable] public float RepairMinutes = 30f;
            /// <summary>The percent chance that starting a repair shocks the repairer instead.</summary>
            [Tunable] public float ShockChance = 10f;
        }

        private readonly Tuning mTuning;
        private bool mBroken;

        protected RepairableComponent() { }

        public RepairableComponent(GameObject owner, RepairableType type, Tuning tuning) : base(owner)
        {
            mTuning = tuning ?? new Tuning();
        }

        public bool Broken
        {
            get { return mBroken; }
        }

        /// <summary>A use may break the object, by the tuning's chance, unless an upgrade keeps it
        /// from breaking; whether it broke now.</summary>
        public bool UpdateBreakage(Sim actor) { return UpdateBreakage(mTuning.BreakageChance, actor); }

        public bool UpdateBreakage(float chance, Sim actor)
        {
            UpgradableComponent upgradable = Owner.Upgradable;
            if (!mBroken && (upgradable == null || !upgradable.Unbreakable) && RandomUtil.RandomChance(chance))
            {
                BreakObject(actor, true);
                return true;
            }
            return false;
        }

        /// <summary>The object works again at once.</summary>
        public void ForceRepaired(Sim actor)
        {
            if (mBroken)
            {
                mBroken = false;
                Host.Log(Owner + " repaired");
                OnRepaired(actor);
            }
        }

        public void BreakObject() { BreakObject(null, true); }

        public void BreakObject(Sim actor, bool startFx)
        {
            if (mBroken)
            {
                return;
            }
            mBroken = true;
            Host.Log(Owner + " broke");
            OnBroken(actor, startFx);
        }

        protected virtual void OnBroken(Sim actor, bool startFx) { }

        protected virtual void OnRepaired(IActor actor) { }

        public virtual bool CanBeRepairedByHandyman() { return true; }

        /// <summary>Whether a player may replace the object with a new one.</summary>
        public virtual bool TestReplace() { return false; }

        public void ConfigureStages(InteractionInstance interaction)
        {
            interaction.Stages = new List<Stage>(new Stage[] { new TimedStage("Repair", mTuning.RepairMinutes, false, true, true) });
        }

        /// <summary>Starts the repair, unless the repairer is shocked by the tuning's chance.</summary>
        public bool StartRepair(InteractionInstance interaction)
        {
            if (RandomUtil.RandomChance(mTuning.ShockChance))
            {
                Host.Log(interaction.InstanceActor.FullName + " shocked by " + Owner);
                return false;
            }
            interaction.StartStages();
            return true;
        }

        /// <summary>Ends a repair: the object works again once its stages are complete.</summary>
        public void StopRepair(Sim actor)
        {
            InteractionInstance current = actor.CurrentInteraction;
            if (mBroken && current != null && current.StagesComplete)
            {
                mBroken = false;
                Host.Log(Owner + " repaired by " + actor.FullName);
                OnRepaired(actor);
            }
        }
    }

    public class SurfaceAddOn
    {
        public enum Action
        {
            AddObjectToSlot,
        }
    }

    /// <summary>The kinds of surface that an object may be put on.</summary>
    public enum SurfaceType
    {
        Tables,
        Inventory,
    }

    /// <summary>How high a surface holds what stands on it.</summary>
    public enum SurfaceHeight
    {
        Floor,
        Table,
        Counter,
    }

    /// <summary>The spot of a surface that an object stands in.</summary>
    public class SurfaceSlot
    {
        public SurfaceHeight Height;
        public Slot ContainmentSlot;

        /// <summary>The sim's route to stand at the spot: routes finish at once.</summary>
        public bool RouteToSurfaceSlot(Sim sim, ISurface surface, bool b) { return true; }
        /// <summary>The chairs' slots beside the spot, if the surface has any.</summary>
        public Slot[] ChairSlots;
    }

    /// <summary>The surface of a table and what it carries.</summary>
    public class SurfacePair
    {
        public SurfaceAddOn AddOn;
        public GameObject Owner;

        public SurfacePair(SurfaceAddOn addOn, GameObject owner)
        {
            AddOn = addOn;
            Owner = owner;
        }

        /// <summary>A free spot of the surface: the first of its slots that holds nothing.</summary>
        public SurfaceSlot GetNearestEmptySurfaceSlot(SurfaceType type, Sim sim, bool b, GameObject obj)
        {
            foreach (Slot slot in new Slot[] { Slot.ContainmentSlot_0, Slot.ContainmentSlot_1, Slot.ContainmentSlot_2, Slot.ContainmentSlot_3 })
            {
                if (Owner.GetContainedObject(slot) == null)
                {
                    return new SurfaceSlot { ContainmentSlot = slot, Height = Owner is Sims3.Gameplay.Objects.Counters.Counter ? SurfaceHeight.Counter : SurfaceHeight.Table };
                }
            }
            return null;
        }

        /// <summary>The surface's spot is taken: nothing is drawn.</summary>
        public void TriggerSlotUsed(SurfaceSlot slot, GameObject obj, SurfaceAddOn.Action action) { }

        /// <summary>The spot that the object stands in, if it stands on this surface: a counter's
        /// at counter height, else at table height.</summary>
        public SurfaceSlot GetSurfaceSlotFromContainedObject(IGameObject obj)
        {
            GameObject contained = obj as GameObject;
            if (contained == null || contained.Parent != Owner)
            {
                return null;
            }
            return new SurfaceSlot { Height = Owner is Sims3.Gameplay.Objects.Counters.Counter ? SurfaceHeight.Counter : SurfaceHeight.Table };
        }
    }

    /// <summary>Dirt: each use makes the object dirtier; past the tuning's uses it needs cleaning.</summary>
    public class CleanableComponent : ObjectComponent
    {
        public class Tuning
        {
            [Tunable] public int UsesUntilDirty = 3;
        }

        /// <summary>The game's cleaning of a dirty object, that an object's own cleaning derives from.</summary>
    public abstract class Clean<T> : Interaction<Sim, T> where T : GameObject
    {
    }

    /// <summary>A definition that a sim may run on the object while it is dirty.</summary>
        public interface INeatUsableWhileObjectIsDirty
        {
        }

        private readonly Tuning mTuning;
        private int mDirt;

        protected CleanableComponent() { }

        public CleanableComponent(GameObject owner, Tuning tuning) : base(owner)
        {
            mTuning = tuning ?? new Tuning();
        }

        public bool NeedsToBeCleaned
        {
            get { return mDirt >= mTuning.UsesUntilDirty; }
        }

        /// <summary>Whether the dirt shows: as soon as the object needs cleaning.</summary>
        public bool VisuallyDirty
        {
            get { return NeedsToBeCleaned; }
        }

        public void DirtyInc(Sim actor)
        {
            mDirt++;
            Host.Log(Owner + " dirtier (" + mDirt + ")");
        }

        /// <summary>A sim starts and stops scrubbing the object; ForceClean makes it clean.</summary>
        public void CleanStart(InteractionInstance interaction) { }

        public void CleanStop(InteractionInstance interaction) { }

        /// <summary>The object cleans itself (a self-cleaning upgrade).</summary>
        public virtual void SelfClean() { ForceClean(); }

        public virtual void ForceClean()
        {
            mDirt = 0;
            Host.Log(Owner + " cleaned");
        }

        /// <summary>How dirty the object is: its uses since it was clean.</summary>
        public int DirtyLevel
        {
            get { return mDirt; }
        }

        public void ForceDirty()
        {
            mDirt = System.Math.Max(mDirt, mTuning.UsesUntilDirty);
            Host.Log(Owner + " dirty");
        }
    }

    /// <summary>A trap set on an object; the host's sims set none.</summary>
    public class BoobyTrapComponent : ObjectComponent
    {
        public class Tuning
        {
        }

        public class BoobyTrapTuning
        {
        }

        public BoobyTrapComponent(GameObject owner, Tuning tuning) : base(owner) { }
    }

    public class SculptureComponent : ObjectComponent
    {
        public SculptureComponent(GameObject owner) : base(owner) { }

        public enum SculptureMaterial
        {
            None,
            Biohazard,
            Count,
        }

        public SculptureMaterial Material;

        /// <summary>The sculpture's quality: the host's sculptures are of a normal one.</summary>
        public Sims3.Gameplay.Objects.Quality GetStandardQuality() { return Sims3.Gameplay.Objects.Quality.Normal; }
    }

    /// <summary>Marks an object that a sim can carry in its inventory.</summary>
    public class ItemComponent : ObjectComponent
    {
        /// <summary>The kinds of item, which the game copies into an object's component: the
        /// inventories that may hold it.</summary>
        public static readonly ItemComponent SimInventoryItem = new ItemComponent(null, 1);
        public static readonly ItemComponent FamilyInventoryItem = new ItemComponent(null, 2);
        public static readonly ItemComponent SimAndMailboxInventoryItem = new ItemComponent(null, 3);

        public delegate void OnAddToInventoryCallback(IGameObject obj, Inventory inventory);
        public delegate void OnRemoveFromInventoryCallback(IGameObject obj, Inventory inventory);
        public delegate bool CanAddToInventoryCallback(Inventory inventory);

        public event OnAddToInventoryCallback OnAddToInventoryEvent;
        public event OnRemoveFromInventoryCallback OnRemoveFromInventoryEvent;
        public CanAddToInventoryCallback CanAddToInventoryDelegate;

        public ItemComponent(GameObject owner, int flags) : base(owner) { }

        public ItemComponent(GameObject owner, ItemComponent kind) : base(owner) { }

        /// <summary>The inventory that holds the item, if any.</summary>
        public Inventory InventoryParent
        {
            get { return Inventory.Containing(Owner); }
            set { }
        }

        public void AddedTo(IGameObject obj, Inventory inventory)
        {
            if (OnAddToInventoryEvent != null)
            {
                OnAddToInventoryEvent(obj, inventory);
            }
        }

        public void RemovedFrom(IGameObject obj, Inventory inventory)
        {
            if (OnRemoveFromInventoryEvent != null)
            {
                OnRemoveFromInventoryEvent(obj, inventory);
            }
        }
    }

    /// <summary>Makes the object a fertilizer of that strength for the days given.</summary>
    /// <summary>The name that the player may give an object.</summary>
    public class NameComponent : ObjectComponent
    {
        public bool Enabled = true;
        public string Name;

        public NameComponent(GameObject owner) : base(owner) { }

        public void SetName(string name) { Name = name; }
    }

    /// <summary>An object's own inventory, of a number of slots.</summary>
    public class InventoryComponent : ObjectComponent
    {
        public readonly Inventory Inventory;

        public InventoryComponent(GameObject owner, int slots) : base(owner)
        {
            Inventory = new Inventory(owner);
        }

        public InventoryComponent(GameObject owner) : this(owner, 0) { }

        /// <summary>What the HUD shows of the inventory: the inventory itself.</summary>
        public object InventoryUIModel
        {
            get { return Inventory; }
        }
    }

    public class FertilizerComponent : ObjectComponent
    {
        public readonly float FertilizerValue;
        public readonly int FertilizerDays;

        public FertilizerComponent(GameObject owner, float strength, int days) : base(owner)
        {
            FertilizerValue = strength;
            FertilizerDays = days;
        }
    }

    public class CatHuntingComponent : ObjectComponent
    {
        public enum CatHuntingModelState
        {
            Small,
        }
    }

    public enum Upgrade
    {
        None,
        Unbreakable,
        ReduceBreakChance,
        eMakeUnbreakable,
        SelfCleaning,
        PreventBreakage,
        AddSpeakersUpgrade,
        AddTransporterUpgrade,
    }

    public enum UpgradeResult
    {
        None,
        Success,
        Failure,
        Abort,
        UnfinishedTerrible,
        eSuccess,
        eFail,
        QualityIncreased,
        QualityUnchanged,
        QualityDecreased,
        MisstepVeryBad,
        MisstepBad,
    }

    /// <summary>The upgrades an object offers and has; an upgrade is kept when its interaction's
    /// stages are complete.</summary>
    public class UpgradableComponent : ObjectComponent
    {
        /// <summary>Tinkering: each dice roll while the loop runs gives handiness points.</summary>
        public abstract class TinkerBaseInteraction<T> : Interaction<Sim, T> where T : GameObject
        {
            public class Definition<TInteraction> : InteractionDefinition<Sim, T, TInteraction> where TInteraction : InteractionInstance, new()
            {
            }

            public void StartTinkering(Sim actor) { actor.SkillManager.AddElement(SkillNames.Handiness); }

            public void StopTinkering() { }

            public void TinkerLoopCallback(StateMachineClient smc, LoopData loopData)
            {
                Actor.SkillManager.AddSkillPoints(SkillNames.Handiness, Handiness.kPointsPerTinkerDiceRoll);
            }
        }

        private readonly List<Upgrade> mOffered;
        private readonly List<Upgrade> mUpgrades = new List<Upgrade>();

        public UpgradableComponent(GameObject owner, List<Upgrade> upgrades) : base(owner)
        {
            mOffered = upgrades;
        }

        public delegate void UpgradeChanged(Upgrade oldUpgrade, Upgrade newUpgrade);

        private readonly UpgradeChanged mChanged;

        public UpgradableComponent(GameObject owner, UpgradeChanged changed, List<Upgrade> upgrades) : this(owner, upgrades)
        {
            mChanged = changed;
        }

        /// <summary>The upgrade that the object has last been given, if any.</summary>
        public Upgrade CurrentUpgrade
        {
            get { return mUpgrades.Count > 0 ? mUpgrades[mUpgrades.Count - 1] : Upgrade.None; }
        }

        public bool SoupUpSpeakers
        {
            get { return mUpgrades.Contains(Upgrade.AddSpeakersUpgrade); }
        }

        public bool PerfectTeleportation
        {
            get { return mUpgrades.Contains(Upgrade.AddTransporterUpgrade); }
        }

        public static string GetUpgradeTypeString(Upgrade upgrade) { return upgrade.ToString(); }

        /// <summary>How much of the upgrade is done: it is done at once when its stages complete.</summary>
        public int PercentComplete(Upgrade upgrade) { return mUpgrades.Contains(upgrade) ? 100 : 0; }

        /// <summary>Sets the upgrade's stage: the tuning's minutes.</summary>
        public void ConfigureStages(InteractionInstance interaction, Handiness.UpgradeTuning tuning, Upgrade upgrade)
        {
            interaction.Stages = new List<Stage>(new Stage[] { new TimedStage(GetUpgradeTypeString(upgrade), tuning.UpgradeMinutes, false, true, true) });
        }

        public UpgradeResult UpgradeResult { get; set; }

        /// <summary>Whether one of the game's upgrades against breaking is done.</summary>
        public bool Unbreakable
        {
            get { return mUpgrades.Contains(Upgrade.Unbreakable) || mUpgrades.Contains(Upgrade.ReduceBreakChance) || mUpgrades.Contains(Upgrade.eMakeUnbreakable) || mUpgrades.Contains(Upgrade.PreventBreakage); }
        }

        public bool SelfCleaning
        {
            get { return mUpgrades.Contains(Upgrade.SelfCleaning); }
        }

        public string GetInteractionName(Upgrade upgrade)
        {
            return Utilities.Localization.LocalizeString("Gameplay/ObjectComponents/UpgradableComponent:" + upgrade);
        }

        public string GetInteractionQueueName(Upgrade upgrade) { return GetInteractionName(upgrade); }

        /// <summary>Starts the upgrade and draws its misstep once: (10 - Handiness level) x 4 % (40 % at
        /// level 0 or none, none at 10), half of them very bad (a shock), half bad (a break).</summary>
        public void StartUpgrade(Upgrade upgrade, InteractionInstance interaction, Handiness.UpgradeTuning tuning)
        {
            mPending = upgrade;
            float misstep = (10 - System.Math.Max(0, interaction.InstanceActor.SkillManager.GetSkillLevel(SkillNames.Handiness))) * 0.04f;
            float roll = RandomUtil.GetFloat(1f);
            UpgradeResult = roll < misstep / 2 ? UpgradeResult.MisstepVeryBad : (roll < misstep ? UpgradeResult.MisstepBad : UpgradeResult.None);
            interaction.StartStages();
        }

        private Upgrade mPending;

        public UpgradeResult StopUpgrade(InteractionInstance interaction, Handiness.UpgradeTuning tuning)
        {
            if (!interaction.StagesComplete || !mOffered.Contains(mPending))
            {
                return UpgradeResult.Abort;
            }
            Upgrade old = CurrentUpgrade;
            mUpgrades.Add(mPending);
            Host.Log(Owner + " upgraded: " + mPending);
            UpgradeResult = UpgradeResult.Success;
            if (mChanged != null)
            {
                mChanged(old, mPending);
            }
            return UpgradeResult.Success;
        }
    }

    public enum SitDirection
    {
        South,
        North,
        East,
        West,
        Left,
        None,
        Right,
    }

    public enum PartArea
    {
        OutsideThighLeftSeat,
        Bottom,
        RightSide,
        LeftSide,
    }

    public enum SitStyle
    {
        Default,
        Normal,
        Living,
        LoungeChair,
    }

    /// <summary>A sim sitting in a chair.</summary>
    public class SittingPosture : Posture
    {
        /// <summary>The sim who sits.</summary>
        public Sim Sim;

        /// <summary>The part of the seat that the sim sits on.</summary>
        public class SeatPart
        {
            public SitData Target;
        }

        public GameObject Chair;
        public SeatPart Part;

        public override IGameObject Container
        {
            get { return Chair; }
        }
    }

    public class SitData
    {
        public SitData(PartArea area, Slot routingSlot, Slot containmentSlot, string name, SitStyle style)
            : this(area, new Slot[] { routingSlot }, new SitDirection[] { SitDirection.South }, containmentSlot, name, style)
        {
        }

        public SitData(PartArea area, Slot[] routingSlots, SitDirection[] directions, Slot containmentSlot, string name, SitStyle style)
        {
            RoutingSlots = routingSlots;
            ContainmentSlot = containmentSlot;
            SitStyle = style;
        }

        public Slot[] RoutingSlots;
        public Slot ContainmentSlot;
        /// <summary>The seat's object, and the sim sitting in it, if any.</summary>
        public ISittable Container;
        public Sim ContainedSim;

        public ISittable Sittable
        {
            get { return Container; }
        }
        public string IKSuffix = "";
        public SitStyle SitStyle;
    }

    /// <summary>The seats that pets may lie on: the host's pets lie on none.</summary>
    public class PetSurfaceComponent : ObjectComponent
    {
        public const int kAdultAndElderDogs = 1;
        public const int kAdultAndElderLittleDogs = 2;
        public const int kAdultAndElderCats = 4;

        public PetSurfaceComponent(GameObject owner, object seats, int species) : base(owner) { }
    }

    /// <summary>The seats of a sittable object (a sofa's cushions, a chair's one seat).</summary>
    public class PartComponent
    {
        public readonly Dictionary<int, SitData> PartDataList = new Dictionary<int, SitData>();

        /// <summary>The seat beside the part, on an object of more than one.</summary>
        public SitData GetOtherPart(SitData part)
        {
            foreach (SitData other in PartDataList.Values)
            {
                if (other != part)
                {
                    return other;
                }
            }
            return null;
        }
    }

    /// <summary>Sitting: routing succeeds at once and the sim sits on the first part.</summary>
    public class SittableComponent : ObjectComponent
    {
        private readonly List<SitData> mParts;

        protected SittableComponent() { }

        public SittableComponent(GameObject owner, int comfyScore, string sitInteractionName, List<SitData> parts) : base(owner)
        {
            mParts = parts;
        }

        /// <summary>The object starts: the component offers its sitting.</summary>
        public virtual void OnStartup() { }

        public bool BeingUsed
        {
            get { return Owner.InUse; }
        }

        public bool RouteToForSitting(Sim sim, Slot preferredSlot, bool checkScootBack, out SitData part, out Slot routingSlot, out object sitContext)
        {
            part = mParts[0];
            routingSlot = part.RoutingSlots[0];
            sitContext = null;
            return true;
        }

        public StateMachineClient StateMachineAcquireAndInit(Sim sim) { return StateMachineClient.Acquire(sim, "sit"); }

        public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture posture, Slot routingSlot, object sitContext) { return true; }

        public void StateMachineStandAndExit(Sim sim, StateMachineClient smc) { }

        public string GetSitStateName() { return "Sit"; }

        public string GetIdleStateName(Sim actor) { return "Idle"; }
    }
}
