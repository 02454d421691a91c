/*
 * Runs a placeable tree that cycles through five fruit types on a timer, gives motive bonuses to
 * nearby Sims according to the current fruit, and lets Sims pick and eat the fruit for a skill
 * boost or imbue the tree to choose its next fruit. A simulator task started on creation or reset
 * runs SimulateTree. That loop acquires the tree's animation state machine, scans and buffs Sims
 * in range, rolls for nighttime light shows, and moves the tree to whatever fruit mNewFruitType
 * names. An alarm calls ChangeFruit to take the next fruit from a shuffled order, while the Pick
 * and Imbue interactions write the same fields directly. HasCatalyst is set while either
 * interaction runs; interaction tests and the fruit alarm wait on it.
 */
namespace Sims3.Store.Objects
{
  using Sims3.Gameplay;
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.ActorSystems;
  using Sims3.Gameplay.Autonomy;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Core;
  using Sims3.Gameplay.Interactions;
  using Sims3.Gameplay.InteractionsShared;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.Skills;
  using Sims3.Gameplay.Utilities;
  using Sims3.SimIFace;
  using Sims3.UI;
  using static Sims3.UI.ObjectPicker;
  using System;
  using System.Collections.Generic;

  [RuntimeExport]
  public class TreeOfProsperity : GameObject, IViewable, ISetObject {
    /// <summary>
    /// Snapshot of one Sim in the area of effect, taken at each area scan; mFun and mFrumpy record
    /// trait groups that raise or lower that Sim's light-show fun bonus.
    /// </summary>
    public struct SimNearTree {
      public Sim mSim;
      public bool mFun;
      public bool mFrumpy;

      public SimNearTree(Sim sim, bool fun, bool frumpy) {
        mSim = sim;
        mFun = fun;
        mFrumpy = frumpy;
      }
    }

    /// <summary>
    /// Spends the Sim's energy to choose which fruit the tree grows next; the tree must be empty
    /// and not held by another interaction.
    /// </summary>
    private sealed class Imbue : Interaction<Sim,TreeOfProsperity> {
      /// <summary>
      /// One concrete menu entry per selectable fruit: mFruit is the fruit to force, and mMenuPath
      /// places the entry under the localized Imbue submenu.
      /// </summary>
      public sealed class Definition : InteractionDefinition<Sim,TreeOfProsperity,Imbue> {
        public FruitType mFruit;
        public string[] mMenuPath = new string[0];

        public Definition() {}
        public Definition(string path, FruitType fruit) {
          if(path != null) {
            mMenuPath = new string[1] { path };
          }
          mFruit = fruit;
        }
        /// <summary>
        /// Rejects any target that is not a TreeOfProsperity before the typed test below runs.
        /// </summary>
        public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
          if(! (parameters.Target is TreeOfProsperity))
            return InteractionTestResult.NotTestable;

          return base.Test(ref parameters,ref greyedOutTooltipCallback);
        }
        protected override bool Test(Sim actor,TreeOfProsperity target,bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
          if(target.HasCatalyst)
            return false;
          if(! target.IsEmpty)
            return false;
          // The Sim needs energy at least kEnergyDrainFromImbue above its minimum. With the
          // default 30, a Sim only 25 above the minimum sees the entry greyed out with a tooltip
          // instead.
          if((actor.Motives.GetValue(CommodityKind.Energy) - actor.Motives.GetMin(CommodityKind.Energy)) < kEnergyDrainFromImbue) {
            greyedOutTooltipCallback = delegate {
              return TreeOfProsperity.LocalizeString(actor.IsFemale,"NotEnoughEnergyForImbue",new object[] { actor });
            };
            return false;
          }
          return true;
        }
        protected override string GetInteractionName(Sim actor,TreeOfProsperity target,InteractionObjectPair iop) {
          return TreeOfProsperity.LocalizeString(actor.IsFemale, this.mFruit.ToString(), new object[0]);
        }
        public override string[] GetPath(bool isFemale) {
          return this.mMenuPath;
        }
      }

      [DoesntRequireTuning]
      private sealed class SetupDefinition : InteractionDefinition<Sim,TreeOfProsperity,Imbue> {
        protected override bool Test(Sim actor,TreeOfProsperity target,bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
          return true;
        }
        protected override void AddInteractions(InteractionObjectPair iop,Sim actor,TreeOfProsperity target,List<InteractionObjectPair> results) {
          // Values 1 to 4 are Harvest, Mind, Body and Soul, so Abundance is never offered, and the
          // fruit last picked from this tree is left out. If Mind was picked last, the submenu
          // lists Harvest, Body and Soul.
          for(int i = 1;i < 5;i++) {
            FruitType loopType = (FruitType)i;
            if(loopType != target.PickedFruit) {
              Definition interactionDefinition = new Definition(TreeOfProsperity.LocalizeString(actor.IsFemale, "Imbue", new object[0]), loopType);
              results.Add(new InteractionObjectPair(interactionDefinition, target));
            }
          }
        }
      }

      public static readonly InteractionDefinition Singleton = new SetupDefinition();

      protected override bool Run() {
        int routeFailureIndex;

        // Make sure the actor can get to the tree, and check for failure conditions
        if(! this.Actor.RouteToSlotList(this.Target,kRoutingSlots,out routeFailureIndex))
          return false;
        // Rechecked after routing because the tree may have been picked, imbued or begun changing
        // while this Sim walked to it.
        if(this.Target.HasCatalyst || ! this.Target.IsEmpty || this.Target.IsChanging)
          return false;

        // Set up the tree so it can't run any other interactions while this is going on
        this.Target.HasCatalyst = true;

        Definition choice = this.InteractionDefinition as Definition;

        base.StandardEntry();
        base.BeginCommodityUpdates();

        this.Actor.LookAtManager.DisableLookAts();

        base.EnterStateMachine("treeofprosperity_store","Enter","x");

        // The chosen fruit is applied by the handler for script event 0 during the animation,
        // through ImbueTreeWithFruit.
        this.mCurrentStateMachine.AddOneShotScriptEventHandler(0u,new SacsEventHandler(ImbueTreeWithFruit));

        base.AnimateSim("Imbue");

        // The roll, at kChanceOfImbueSuccess percent, decides whether the Success animation plays.
        if(ImbueSucceeded(choice.mFruit)) {
          base.AnimateSim("Success");
        }

        // Drain sim energy
        this.Actor.Motives.SetValue(CommodityKind.Energy, this.Actor.Motives.GetValue(CommodityKind.Energy) - kEnergyDrainFromImbue);

        base.EndCommodityUpdates(true);
        base.AnimateSim("Exit");

        this.Actor.LookAtManager.EnableLookAts();
        base.StandardExit();

        // Re-enable tree interactions and switching
        this.Target.HasCatalyst = false;

        return true;
      }

      /// <summary>
      /// Releases the tree when Run is interrupted before clearing HasCatalyst; otherwise tests
      /// would keep refusing Pick and Imbue and ChangeFruitCallback would keep postponing every 0.1
      /// hours.
      /// </summary>
      public override void Cleanup() {
        this.Target.HasCatalyst = false;
        base.Cleanup();
      }

      private bool ImbueSucceeded(FruitType fruit) {
        return RandomUtil.RandomChance(kChanceOfImbueSuccess);
      }

      /// <summary>
      /// Handler for script event 0; ImbueNextFruit cancels the pending fruit alarm and makes the
      /// chosen fruit the next one the loop grows.
      /// </summary>
      private void ImbueTreeWithFruit(StateMachineClient smc, IEvent evt) {
        Definition choice = this.InteractionDefinition as Definition;
        this.Target.ImbueNextFruit(choice.mFruit);
      }
    }

    /// <summary>
    /// Has a Sim pick the current fruit, eat it for a skill boost and some hunger, and leave the
    /// tree empty until the next fruit change.
    /// </summary>
    private sealed class PickFruit : Interaction<Sim,TreeOfProsperity> {
      public static readonly InteractionDefinition Singleton = new Definition();

      private sealed class Definition : InteractionDefinition<Sim,TreeOfProsperity,PickFruit> {
        protected override bool Test(Sim actor,TreeOfProsperity target,bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
          if(target.HasCatalyst)
            return false;
          if(target.IsEmpty)
            return false;
          return true;
        }
        protected override string GetInteractionName(Sim actor,TreeOfProsperity target,InteractionObjectPair iop) {
          return TreeOfProsperity.LocalizeString(actor.IsFemale,"PickFruit",new object[0]);
        }
      }

      /// <summary>
      /// Id of the fruit prop used in the animation; Cleanup destroys it and sets this back to
      /// invalid.
      /// </summary>
      private ObjectGuid mFruitGuid = ObjectGuid.InvalidObjectGuid;

      protected override bool Run() {
        int routeFailureIndex;

        // Make sure the actor can get to the tree, and check for failure conditions
        if(! base.Actor.RouteToSlotList(base.Target,TreeOfProsperity.kRoutingSlots,out routeFailureIndex))
          return false;
        if(base.Target.HasCatalyst || base.Target.IsEmpty || base.Target.IsChanging)
          return false;

        // Set up the tree so it can't run any other interactions while this is going on
        base.Target.HasCatalyst = true;

        // Read before animating because the event 0 handler marks the tree to become empty, yet
        // the skill bump still needs the eaten type.
        FruitType currentFruit = base.Target.CurrentFruit;
        // Created off-world; the animation places it once it is bound as the fruitOfProsperity
        // prop. On failure the catalyst flag is released so the tree is not left locked.
        this.mFruitGuid = GlobalFunctions.CreateProp("FruitOfProsperity", ProductVersion.Undefined, Vector3.OutOfWorld ,0, Vector3.UnitZ);
        if(this.mFruitGuid == ObjectGuid.InvalidObjectGuid) {
          base.Target.HasCatalyst = false;
          return false;
        }
        // The prop's material is named after the fruit, so a Mind fruit uses the material "Mind".
        World.ObjectSetMaterial(this.mFruitGuid, currentFruit.ToString(), 0f, true);

        base.StandardEntry();
        base.BeginCommodityUpdates();

        base.Actor.LookAtManager.DisableLookAts();

        base.EnterStateMachine("treeofprosperity_store","Enter","x", kActorName);

        // Event 0 moves the glowing fruit effect from the tree to the Sim's hand and marks the
        // tree to empty; event 300 removes the effect at the first bite.
        base.mCurrentStateMachine.AddOneShotScriptEventHandler(0u,new SacsEventHandler(FruitPicked));
        base.mCurrentStateMachine.AddOneShotScriptEventHandler(300u,new SacsEventHandler(FirstBite));
        base.mCurrentStateMachine.SetPropActor("fruitOfProsperity", this.mFruitGuid);

        base.AnimateSim("PickFruit");

        ApplyFruitSkillBump(currentFruit);

        base.EndCommodityUpdates(true);
        base.AnimateSim("Exit");

        base.Actor.LookAtManager.EnableLookAts();
        base.StandardExit();

        // Re-enable tree interactions and switching
        base.Target.HasCatalyst = false;

        return true;
      }

      /// <summary>
      /// Destroys the prop and removes the fruit effect only when it has left the tree, so an
      /// interaction cancelled before event 0 leaves the fruit glowing on the tree.
      /// </summary>
      public override void Cleanup() {
        if(this.mFruitGuid != ObjectGuid.InvalidObjectGuid) {
          Simulator.DestroyObject(this.mFruitGuid);
          this.mFruitGuid = ObjectGuid.InvalidObjectGuid;
        }
        if(!base.Target.mFruitFXOnTree) {
          base.Target.RemoveFruitFX();
        }
        base.Target.HasCatalyst = false;
        base.Cleanup();
      }

      private void FruitPicked(StateMachineClient smc, IEvent evt) {
        base.Target.PickFruitOffTree(base.Actor);
      }

      private void FirstBite(StateMachineClient smc, IEvent evt) {
        base.Target.RemoveFruitFX();
      }

      /// <summary>
      /// Picks one random eligible skill from the fruit's list, or from every skill for Abundance,
      /// adds it to the Sim if not yet known, and grants a share of one level's points plus hunger.
      /// </summary>
      private void ApplyFruitSkillBump(FruitType fruit) {
        SkillNames[] fruitSkills = new SkillNames[]{};
        switch(fruit) {
        case FruitType.Harvest:
        case FruitType.Mind:
        case FruitType.Body:
        case FruitType.Soul:
          // Harvest through Soul are 1 to 4, so subtracting one indexes rows 0 to 3; Harvest gives
          // row 0: Cooking, Gardening, Herbalism.
          fruitSkills = kFruitSkillsFromEating[(int)fruit - 1];
          break;
        case FruitType.Abundance:
          fruitSkills = (SkillNames[])Enum.GetValues(typeof(SkillNames));
          break;
        default:
          return;
        }

        Skill skill = null;
        List<SkillNames> skills = new List<SkillNames>();
        SimDescription simDescription = base.Actor.SimDescription;
        foreach(SkillNames name in fruitSkills) {
          skill = simDescription.SkillManager.GetElement(name);
          // A skill qualifies if it is not hidden, this Sim can learn it, and it is either unknown
          // or neither maxed nor gated. If none qualify the method returns without any
          // notification, points or hunger.
          if(!simDescription.SkillManager.IsHiddenSkill(name) && SkillManager.SimCanLearnSkill(name, simDescription) && (skill == null || (!skill.ReachedMaxLevel() && !skill.GatedFromLevelingUp)))
            skills.Add(name);
        }
        if(skills.Count <= 0)
          return;

        SkillNames skillName = RandomUtil.GetRandomObjectFromList<SkillNames>(skills);
        skill = simDescription.SkillManager.GetElement(skillName);
        if(skill == null) {
          skill = simDescription.SkillManager.AddElement(skillName);
          if(skill == null)
            return;
        }

        string skillBonusDesc = TreeOfProsperity.LocalizeString(base.Actor.IsFemale, "SkillBonusFromFruitOf" + fruit.ToString(), new object[2] { base.Actor, skill.Name});
        base.Actor.ShowTNSIfSelectable(skillBonusDesc, StyledNotification.NotificationStyle.kSimTalking, base.Actor.ObjectId);

        // Apply progress to the learned skill
        float skillPointsForNextLevel = skill.PointsForNextLevel[skill.SkillLevel];
        if(skill.SkillLevel > 0) {
          skillPointsForNextLevel -= skill.PointsForNextLevel[skill.SkillLevel - 1];
        }
        skillPointsForNextLevel *= kFruitSkillBonuses[skill.SkillLevel];
        // Fairies gain the standard fairy multiplier on their fairy skills.
        if(base.Actor.SimDescription.IsFairy && skill.IsFairySkill()) {
          skillPointsForNextLevel *= Skill.SkillLevelBumpMultiplierForFairies;
        }
        skill.AddPoints(skillPointsForNextLevel);

        // Also feed the sim
        base.Actor.Motives.ChangeValue(CommodityKind.Hunger, kEatFruitHungerBonus);
      }
    }

    /// <summary>
    /// Debug-only entry that starts a firefly or pixie show at once for kFireflyPixieDuration
    /// hours; offered only while no show is running.
    /// </summary>
    private sealed class Debug_StartLightShow : ImmediateInteraction<Sim,TreeOfProsperity> {
      [DoesntRequireTuning]
      public sealed class Definition : ActorlessInteractionDefinition<Sim,TreeOfProsperity,Debug_StartLightShow> {
        public bool mIsFireflyFX;

        private Definition() {}
        public Definition(bool isFireflyFX) {
          mIsFireflyFX = isFireflyFX;
        }

        protected override string GetInteractionName(Sim a,TreeOfProsperity target,InteractionObjectPair interaction) {
          return "Debug Light Show: " + (mIsFireflyFX ? "Fireflies" : "Pixies");
        }
        protected override bool Test(Sim a,TreeOfProsperity target,bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
          return target.mLightshowFX == null;
        }
      }

      protected override bool Run() {
        Definition definition = this.InteractionDefinition as Definition;
        base.Target.SpawnNighttimeLightshowFX(definition.mIsFireflyFX ? kFireflyFX : kPixieFX, kFireflyPixieDuration);
        return true;
      }
    }

    /// <summary>
    /// Empty means no fruit; Invalid is the state before the state machine first settles the tree.
    /// TotalTypes is the number of real fruits and sizes the per-fruit arrays and the shuffle
    /// order.
    /// </summary>
    public enum FruitType {
      Invalid = -1,
      Empty = 0,
      Harvest = 1,
      Mind = 2,
      Body = 3,
      Soul = 4,
      Abundance = 5,

      TotalTypes = 5
    };

    /// <summary>
    /// Prefix joined to each name by LocalizeString to form a full localization key.
    /// </summary>
    private static readonly string sLocalizationKey = "Store/Objects/TreeOfProsperity:";

    private const uint kObjectIdentifier = 2u;
    private const uint kSetIdentifier = 5u;

    private const float kRoutingMinrange = 1f;
    private const float kRoutingMaxrange = 1.5f;

    /// <summary>
    /// One thirtieth of an hour, i.e. two game minutes between area scans.
    /// </summary>
    private const float kAOEFrequency = 1f / 30f;
    private const int kMaxSearchOptions = 7;

    protected const string kActorName = "tree";

    /// <summary>
    /// Bone used to anchor the base glow, the fresh fruit effect and the light show.
    /// </summary>
    private const string kBaseTreeFXBone = "_FX_0_fairyFirefly_";
    private const string kFireflyFX = "store_treeOfProsperity_fireflies";
    private const string kPixieFX = "store_treeOfProsperity_pixies";

    /// <summary>
    /// Builds the full key from sLocalizationKey plus name, e.g. "PickFruit", and localizes it for
    /// the given gender.
    /// </summary>
    private static string LocalizeString(bool isFemale,string name,params object[] parameters) {
      return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
    }

    /// <summary>
    /// Routing slots used by Pick and Imbue; the Sim routes to one of these four.
    /// </summary>
    private static Slot[] kRoutingSlots = new Slot[4] {
      Slot.RoutingSlot_0,
      Slot.RoutingSlot_1,
      Slot.RoutingSlot_2,
      Slot.RoutingSlot_3
    };
    /// <summary>
    /// Motives the Abundance fruit can boost; one is drawn each time the tree turns to Abundance.
    /// </summary>
    private static CommodityKind[] kAbundanceRandomMotiveList = new CommodityKind[5] {
      CommodityKind.Social,
      CommodityKind.Hunger,
      CommodityKind.Energy,
      CommodityKind.Hygiene,
      CommodityKind.Fun
    };
    /// <summary>
    /// Rows indexed by fruit minus one: Harvest, Mind, Body, Soul. Abundance draws from every skill
    /// instead.
    /// </summary>
    private static SkillNames[][] kFruitSkillsFromEating = new SkillNames[4][] {
        new SkillNames[3] { SkillNames.Cooking, SkillNames.Gardening, SkillNames.Herbalism },
        new SkillNames[6] { SkillNames.Dancing, SkillNames.FaeRiding, SkillNames.FairyKindness, SkillNames.FairyMischief, SkillNames.Slackbottery, SkillNames.Fishing },
        new SkillNames[4] { SkillNames.Athletic, SkillNames.Piano, SkillNames.Render, SkillNames.FairyMischief },
        new SkillNames[5] { SkillNames.Charisma, SkillNames.FaeRiding, SkillNames.Programming, SkillNames.VampireLore, SkillNames.ToddlerLanguages }
    };
    /// <summary>
    /// Effect names indexed 0 to 4 for Harvest through Abundance; StartTreeFX indexes this and the
    /// base list with the event id minus 101.
    /// </summary>
    private static string[] kTreeFXNames = {
                                             "store_treeOfProsperity_glowHarvest",
                                             "store_treeOfProsperity_glowMind",
                                             "store_treeOfProsperity_glowBody",
                                             "store_treeOfProsperity_glowSoul",
                                             "store_treeOfProsperity_glowAbundance"
                                         };
    private static string[] kBaseTreeFXNames = {
                                             "store_treeOfProsperity_baseGlowHarvest",
                                             "store_treeOfProsperity_baseGlowMind",
                                             "store_treeOfProsperity_baseGlowBody",
                                             "store_treeOfProsperity_baseGlowSoul",
                                             "store_treeOfProsperity_baseGlowAbundance"
                                         };
    /// <summary>
    /// Indexed the same way by StartFruitFX with the event id minus 201.
    /// </summary>
    private static string[] kFreshFruitFXNames = {
                                             "store_treeOfProsperity_fruit_fr_ha",
                                             "store_treeOfProsperity_fruit_fr_mi",
                                             "store_treeOfProsperity_fruit_fr_bo",
                                             "store_treeOfProsperity_fruit_fr_so",
                                             "store_treeOfProsperity_fruit_fr_ab"
                                         };
    /// <summary>
    /// Offsets for the fruit effect: above the base bone on the tree, and relative to the
    /// right-hand slot once picked.
    /// </summary>
    private static Vector3 kFreshFruitFXOffsetTree = new Vector3(0,1.5f,0);
    private static Vector3 kFreshFruitFXOffsetHand = new Vector3(-.071f,-.044f,.035f);

    /// <summary>
    /// Each crystal bone from _bind_0_crystal_ to _bind_20_crystal_ gets its own glow effect.
    /// </summary>
    private const int kTreeFXBoneCount = 21;

    /// <summary>
    /// Task running SimulateTree; while non-null StartTree returns without starting another.
    /// </summary>
    private OneShotFunction mTreeFunction;
    /// <summary>
    /// Tree's own animation client, acquired by the loop; its persistent handlers drive the glow
    /// and fruit effects.
    /// </summary>
    private StateMachineClient mStateMachine = null;

    /// <summary>
    /// Set while Pick or Imbue runs; gates interaction tests and defers the fruit-change alarm.
    /// </summary>
    private bool mHasCatalyst = false;
    private CommodityKind mAbundanceMotive = CommodityKind.None;

    /// <summary>
    /// Position of the next fruit to take from mChangeFruitArray; reaching TotalTypes forces a
    /// reshuffle in ChangeFruit.
    /// </summary>
    private int mChangeFruitArrayIndex = 0;
    /// <summary>
    /// Holds each real fruit once; ChangeFruit shuffles it and walks it in order.
    /// </summary>
    private FruitType[] mChangeFruitArray = new FruitType[(int)FruitType.TotalTypes];
    private AlarmHandle mChangeFruitAlarmHandle;

    private VisualEffect mBaseTreeGlowFX = null;
    private VisualEffect[] mTreeGlowFX = new VisualEffect[kTreeFXBoneCount];
    /// <summary>
    /// mCurrentFruitType is what the tree shows and mNewFruitType what it should show; they differ,
    /// making IsChanging true, until the loop requests the new animation. mPickedFruitType is the
    /// last fruit picked, excluded from the Imbue choices.
    /// </summary>
    private FruitType mCurrentFruitType = FruitType.Invalid, mNewFruitType = FruitType.Invalid, mPickedFruitType = FruitType.Invalid;

    private VisualEffect mFreshFruitFX = null;
    /// <summary>
    /// True while the fresh fruit effect hangs on the tree, false once it has moved to a Sim's
    /// hand.
    /// </summary>
    private bool mFruitFXOnTree = false;
    /// <summary>
    /// Fruit the next reshuffle must put at the front; Invalid when none is forced.
    /// </summary>
    private FruitType mForceNextFruitType = FruitType.Invalid;

    // Variables for light show FX at night
    private VisualEffect mLightshowFX = null;
    private AlarmHandle mLightshowFXRemovalAlarm;

    /// <summary>
    /// Null until the first scan, and a null list makes IsTimeToEvaluateAOE true; it is marked
    /// Persistable(false).
    /// </summary>
    [Persistable(false)]
    private List<SimNearTree> mSimsInAOE = null;

    // Tunables
    [Tunable]
    private static Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive kEnvironmentTuning = new Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive();

    [Tunable]
    private static LookAtTuning kLookAtTuning = new LookAtTuning();

    [TunableComment("Range: Positive Float.  Description: Size of the Area of Effect around tree.")]
    [Tunable]
    private static float kAOERadius = 4f;

    /// <summary>
    /// Amount per game hour, indexed by fruit minus one; UpdateAOEBenefits multiplies it by elapsed
    /// hours.
    /// </summary>
    [TunableComment("Range: Float.  Description: Motive bonuses when near tree. [Hunger(Harvest), Energy(Mind), Hygiene(Body), Fun(Soul), Random(Abundance)]")]
    [Tunable]
    private static float[] kFruitMotiveBonuses = new float[(int)FruitType.TotalTypes] {20.0f, 20.0f, 20.0f, 20.0f, 20.0f};

    [TunableComment("Range: Float.  Description: Skill bonuses, as percentage points needed for level gain.")]
    [Tunable]
    private static float[] kFruitSkillBonuses = new float[10] { 1.0f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f, 0.1f };

    [Tunable]
    [TunableComment("Range: Float.  Description: Hunger gain from eating any Fruit of Prosperity.")]
    private static float kEatFruitHungerBonus = 20f;

    /// <summary>
    /// Start and end hour; Abundance may appear from the start hour up to but not including the end
    /// hour. A start greater than the end wraps past midnight.
    /// </summary>
    [TunableComment("Range: [0,24].  Description: Hours of the day between which the Abundance fruit can appear.")]
    [Tunable]
    private static int[] kAbundanceHourRange = new int[] {1,3};

    [TunableComment("Range: Positive Float.  Description: Hours until the tree automatically switches to a new type of fruit.")]
    [Tunable]
    private static float kHoursToTreeReset = 4.0f;

    [TunableComment("Range: [0,24].  Description: Hour of the day that the Firefly/Pixie VFX begin.")]
    [Tunable]
    private static int kFireflyPixieStartTime = 23;
    [Tunable]
    [TunableComment("Range: Positive Float.  Description: Duration in hours of Firefly/Pixie VFX.")]
    private static float kFireflyPixieDuration = 4.0f;
    [TunableComment("Range: [0,100]  Description: Chance of a Firefly show appearing at night.")]
    [Tunable]
    private static float kChanceOfFireflyShow = 20.0f;
    [Tunable]
    [TunableComment("Range: [0,100]  Description: Chance of a Pixie show appearing at night.")]
    private static float kChanceOfPixieShow = 25.0f;
    [TunableComment("Range: Float.  Description: Fun bonus given to Sims near tree during Firefly show.")]
    [Tunable]
    private static float kFireflyFunBump = 30.0f;
    [TunableComment("Range: Float.  Description: Extra Firefly Fun bonus added to/removed from Sims with certain traits.")]
    [Tunable]
    private static float kFireflyFunBumpPlus = 15.0f;
    [Tunable]
    [TunableComment("Range: Float.  Description: Fun bonus given to Sims near tree during Pixie show.")]
    private static float kPixieFunBump = 40.0f;
    [TunableComment("Range: Float.  Description: Extra Pixie Fun bonus added to/removed from Sims with certain traits.")]
    [Tunable]
    private static float kPixieFunBumpPlus = 5.0f;

    [TunableComment("Range: [0,100]  Description: Chance of getting the 'Fascinated' moodlet from admiring the tree.")]
    [Tunable]
    private static float kChanceOfFascinationFromTree = 30.0f;
    [TunableComment("Range: All Floats.  Description: Fun boost from 'Admire' interaction. [Indifferent, Fascinated]")]
    [Tunable]
    private static float[] kFunGainFromAdmire = new[] { 10.0f, 30.0f };

    [TunableComment("Range: [0,100].  Description: Chance that the Imbue interaction succeeds in setting next fruit.")]
    [Tunable]
    private static float kChanceOfImbueSuccess = 80f;
    [Tunable]
    [TunableComment("Range: All Floats.  Description: Energy drain from running 'Imbue' interaction.")]
    private static float kEnergyDrainFromImbue = 30.0f;

    public TreeOfProsperity() {
    }

    public override Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive EnvironmentTuning {
      get { return kEnvironmentTuning; }
    }
    public override LookAtTuning LookAtTuning {
      get { return kLookAtTuning; }
    }

    /// <summary>
    /// Starts the fruit alarm and then the loop; the loop settles a new tree to empty, and the
    /// first fruit appears when the alarm fires kHoursToTreeReset hours later.
    /// </summary>
    override public void OnCreation() {
      base.OnCreation();

      StartChangeFruitAlarm(kHoursToTreeReset);
      StartTree();
    }

    /// <summary>
    /// Registers the Imbue setup entry, Pick, and the shared Admire (view) interaction.
    /// </summary>
    public override void OnStartup() {
      base.OnStartup();
      base.AddInteraction(Imbue.Singleton);
      base.AddInteraction(PickFruit.Singleton);
      base.AddInteraction(ViewObjects.Singleton);
    }

    protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions) {
      base.AddDebugInteractions(debugInteractions);
      debugInteractions.Add(new Debug_StartLightShow.Definition(true));
      debugInteractions.Add(new Debug_StartLightShow.Definition(false));
    }

    /// <summary>
    /// Tears down the task, state machine, alarm and effects before the base reset, then starts
    /// again; StartTree builds a new loop only because Cleanup cleared mTreeFunction.
    /// </summary>
    protected override void DoReset(GameObject.ResetInformation resetInformation) {
      Cleanup();
      base.DoReset(resetInformation);

      StartChangeFruitAlarm(kHoursToTreeReset);
      StartTree();
    }

    public override void Dispose() {
      Cleanup();
      base.Dispose();
    }

    /// <summary>
    /// Releases everything the tree owns: the loop task, the state machine, the fruit alarm and all
    /// three kinds of effect. Each step checks or clears its handle, so repeated calls are
    /// harmless.
    /// </summary>
    public void Cleanup() {
      if(this.mTreeFunction != null) {
        this.mTreeFunction.Destroy();
        this.mTreeFunction = null;
      }
      if(this.mStateMachine != null) {
        this.mStateMachine.Dispose();
        this.mStateMachine = null;
      }
      base.RemoveAlarm(this.mChangeFruitAlarmHandle);
      this.mChangeFruitAlarmHandle = AlarmHandle.kInvalidHandle;
      RemoveTreeFX();
      RemoveFruitFX();
      RemoveNighttimeLightshowFX();
    }

    /// <summary>
    /// Counts the tree busy while fruit is on it, a change is pending, an interaction holds it, or
    /// any glow effect exists, which blocks pickup with the hand tool. In inventory it reports free
    /// unless the base says otherwise.
    /// </summary>
    public override bool InUse {
      get {
        if(base.InUse) {
          return true;
        }
        if(base.InInventory) {
          return false;
        }
        if(this.HasCatalyst || !this.IsEmpty || this.IsChanging) {
          return true;
        }
        if((this.mBaseTreeGlowFX != null) || (this.mFreshFruitFX != null)) {
          return true;
        }
        foreach(VisualEffect fx in this.mTreeGlowFX) {
          if(fx != null) {
            return true;
          }
        }
        return false;
      }
    }
    public override bool HandToolAllowUserPickup() {
      return !InUse;
    }

    public bool HasCatalyst {
      get { return this.mHasCatalyst; }
      set { this.mHasCatalyst = value; }
    }
    /// <summary>
    /// True when the current lot holds at least one IWishingWell; enables nightly light shows and
    /// lets Abundance appear at any hour.
    /// </summary>
    public bool HasWishingWellOnLot {
      get { return (LotCurrent != null) && (LotCurrent.CountObjects<IWishingWell>() != 0u); }
    }
    /// <summary>
    /// Invalid also counts as empty, so a tree not yet settled by the loop can be imbued but not
    /// picked.
    /// </summary>
    public bool IsEmpty {
      get { return (this.mCurrentFruitType == FruitType.Empty) || (this.mCurrentFruitType == FruitType.Invalid); }
    }
    public bool IsChanging {
      get { return this.mCurrentFruitType != this.mNewFruitType; }
    }
    public FruitType CurrentFruit {
      get { return this.mCurrentFruitType; }
    }
    public FruitType PickedFruit {
      get { return this.mPickedFruitType; }
    }

    /// <summary>
    /// When no machine is held and the object is valid, acquires one and wires script events: 100
    /// and 200 stop the tree glow and fruit effects, 101 to 105 and 201 to 205 start them for one
    /// fruit each.
    /// </summary>
    private void AcquireTreeStateMachine() {
      if((this.mStateMachine == null) && Sims3.SimIFace.Objects.IsValid(this.ObjectId)) {
        this.mStateMachine = StateMachineClient.Acquire(this.ObjectId, "treeofprosperity_store");
        if(this.mStateMachine != null) {
          this.mStateMachine.SetActor(kActorName, this);
          this.mStateMachine.EnterState(kActorName, "EnterPlant");
          this.mStateMachine.AddPersistentScriptEventHandler(100u, StopTreeFX);
          for(uint e = 101u; e <= 105u; e++) {
            this.mStateMachine.AddPersistentScriptEventHandler(e, StartTreeFX);
          }
          this.mStateMachine.AddPersistentScriptEventHandler(200u, StopFruitFX);
          for(uint e = 201u; e <= 205u; e++) {
            this.mStateMachine.AddPersistentScriptEventHandler(e, StartFruitFX);
          }
        }
        // Invalid versus Empty makes IsChanging true, so the first loop pass settles the tree into
        // its empty state.
        this.mCurrentFruitType = FruitType.Invalid;
        this.mNewFruitType = FruitType.Empty;
      }
      else if(this.mStateMachine != null) {
        this.mStateMachine.SetActor(kActorName, this);
        if(this.mCurrentFruitType == FruitType.Empty) {
          this.mStateMachine.RequestState(false, kActorName, "EmptyLoop", Sims3.SimIFace.SACS.DriverRequestFlags.IgnoreTransitions);
        }
        else {
          this.mStateMachine.RequestState(false, kActorName, this.mNewFruitType.ToString() + "Loop", Sims3.SimIFace.SACS.DriverRequestFlags.IgnoreTransitions);
        }
      }
    }
    /// <summary>
    /// Resets the order to Harvest through Abundance and forces a random fruit between 1 and 4,
    /// never Abundance; because a forced fruit always triggers a reshuffle, the first ChangeFruit
    /// puts that fruit first.
    /// </summary>
    private bool StartTree() {
      if(this.mTreeFunction != null) {
        return true;
      }

      for(int i = 0;i < this.mChangeFruitArray.Length;i++) {
        this.mChangeFruitArray[i] = (FruitType)(i+1);
      }
      this.mForceNextFruitType = (FruitType)RandomUtil.GetInt(1,(int)FruitType.Abundance - 1);

      this.mTreeFunction = new OneShotFunction(SimulateTree);

      if(this.mTreeFunction == null) {
        return false;
      }

      Simulator.AddObject(this.mTreeFunction);
      return true;
    }

    /// <summary>
    /// Never returns on its own: every quarter game minute it handles inventory, rescans and buffs
    /// Sims in range, rolls for light shows at the start hour and applies any pending fruit change.
    /// Stopping it requires destroying the task, as Cleanup does.
    /// </summary>
    private void SimulateTree() {
      try {
        AcquireTreeStateMachine();

        // Hour of the day at which the AOE was last evaluated.
        float lastAOEUpdate = 0f;

        // Whether the tree was removed from play, then reset when put back into play
        bool oldChangeFruitTimerStillValid = false;
        float changeFruitAlarmRemaining = 0f;

        const float kUpdatePeriod = 1/4f;
        DateAndTime lastTime = SimClock.CurrentTime();
        int lastHourCheck = (int)lastTime.Hour;
        // Hour of the day at which the AOE benefits were last applied.
        float lastBenefitUpdate = lastTime.Hour;

        while(true) {
          // Update every quarter of a minute
          Simulator.Sleep((uint)SimClock.ConvertToTicks(kUpdatePeriod,TimeUnit.Minutes));

          // On first entering inventory, saves the fruit alarm's remaining hours, using a full
          // kHoursToTreeReset if none remain, and removes the alarm so it cannot fire while
          // stored.
          if(base.InInventory) {
            if(!oldChangeFruitTimerStillValid) {
              changeFruitAlarmRemaining = this.GetTimeLeft(this.mChangeFruitAlarmHandle,TimeUnit.Hours);
              if(changeFruitAlarmRemaining <= 0) {
                changeFruitAlarmRemaining = kHoursToTreeReset;
              }
              RemoveAlarm(this.mChangeFruitAlarmHandle);
              this.mChangeFruitAlarmHandle = AlarmHandle.kInvalidHandle;

              oldChangeFruitTimerStillValid = true;
            }
            continue;
          }
          else {
            if(oldChangeFruitTimerStillValid) {
              StartChangeFruitAlarm(changeFruitAlarmRemaining);
              oldChangeFruitTimerStillValid = false;
              // Restarting the benefit clock keeps hours spent in inventory from being granted as
              // one large bonus once the tree is placed again.
              lastBenefitUpdate = SimClock.CurrentTime().Hour;
            }
          }

          float currentTime = SimClock.CurrentTime().Hour;
          // Handles midnight: with the last scan at 23.9 and now 0.1, the last time becomes -0.1,
          // giving a 0.2-hour delta.
          if(currentTime < lastAOEUpdate) {
            lastAOEUpdate -= 24f;
          }
          float fAOEDeltaTime = currentTime - lastAOEUpdate;
          if(currentTime < lastBenefitUpdate) {
            lastBenefitUpdate -= 24f;
          }
          float fTickDeltaTime = currentTime - lastBenefitUpdate;
          lastBenefitUpdate = currentTime;

          // Do all the Sim buffing
          if(IsTimeToEvaluateAOE(fAOEDeltaTime)) {
            EvaluateAOE(currentTime - lastAOEUpdate);
            lastAOEUpdate = currentTime;
          }

          int thisHourCheck = (int)currentTime;
          // Fires once, on the pass where the hour first becomes kFireflyPixieStartTime, and only
          // on a lot with a wishing well.
          if((thisHourCheck != lastHourCheck) && (thisHourCheck == kFireflyPixieStartTime) && this.HasWishingWellOnLot) {
            // One roll decides both shows: with defaults, below 20 gives fireflies, 20 up to 45
            // gives pixies, and higher gives no show.
            int chanceForLightshow = RandomUtil.GetInt(99);
            if(chanceForLightshow < kChanceOfFireflyShow) {
              SpawnNighttimeLightshowFX(kFireflyFX, kFireflyPixieDuration);
            }
            else if(chanceForLightshow < kChanceOfFireflyShow + kChanceOfPixieShow) {
              SpawnNighttimeLightshowFX(kPixieFX, kFireflyPixieDuration);
            }
          }
          lastHourCheck = thisHourCheck;

          // Change the type of fruit on the tree every once in a while
          if(this.mCurrentFruitType != this.mNewFruitType) {
            // Drops to the empty loop first so each fruit loop starts from the empty state.
            if(this.mCurrentFruitType != FruitType.Empty) {
              this.mStateMachine.RequestState(kActorName, "EmptyLoop");
            }
            switch(this.mNewFruitType) {
            case FruitType.Harvest:
            case FruitType.Mind:
            case FruitType.Body:
            case FruitType.Soul:
              break;
            case FruitType.Abundance:
              // Draws which of the five listed motives this Abundance fruit boosts until the next
              // Abundance.
              this.mAbundanceMotive = kAbundanceRandomMotiveList[RandomUtil.GetInt(kAbundanceRandomMotiveList.Length - 1)];
              break;
            }
            if(this.mNewFruitType != FruitType.Empty && this.mNewFruitType != FruitType.Invalid) {
              this.mStateMachine.RequestState(false, kActorName, this.mNewFruitType.ToString() + "Loop");
            }
            this.mCurrentFruitType = this.mNewFruitType;
          }

          // Called every pass with the hours since the last pass; the function itself skips zero
          // or negative deltas.
          UpdateAOEBenefits(fTickDeltaTime);
        }
      }
      catch(ResetException) {
        base.SetObjectToReset();
      }
      catch(Exception) {
        base.SetObjectToReset();
      }
    }

    private bool IsTimeToEvaluateAOE(float fAOEDeltaTime) {
      // A null list forces the first scan; afterwards scans happen once more than two game minutes
      // have passed.
      return (this.mSimsInAOE == null) || (fAOEDeltaTime > kAOEFrequency);
    }

    /// <summary>
    /// Rebuilds the list from every Sim within kAOERadius of the tree, recording trait flags once
    /// per scan. A Sim who walks away keeps receiving benefits until the next scan.
    /// </summary>
    private void EvaluateAOE(float deltaTime) {
      Sim[] objectsInRange = Queries.GetObjects<Sim>(this.Position, kAOERadius);
      this.mSimsInAOE = new List<SimNearTree>();
      if(objectsInRange.Length == 0) {
        return;
      }

      for(int i = 0;i < objectsInRange.Length;i++) {
        Sim simInRange = objectsInRange[i];

        bool fun = (
          simInRange.HasTrait(TraitNames.BigBrained) ||
          simInRange.HasTrait(TraitNames.Freespirited) ||
          simInRange.HasTrait(TraitNames.Outgoing) ||
          simInRange.HasTrait(TraitNames.FamilyOriented) ||
          simInRange.HasTrait(TraitNames.Foodie) ||
          simInRange.HasTrait(TraitNames.NaturalCook) ||
          simInRange.HasTrait(TraitNames.Die_HardRomantic)
        );
        bool frumpy = (
          simInRange.HasTrait(TraitNames.Pessimistic) ||
          simInRange.HasTrait(TraitNames.NaturalBrewer) ||
          simInRange.HasTrait(TraitNames.SmartPetsFish) ||
          simInRange.HasTrait(TraitNames.CantStandArt) ||
          simInRange.HasTrait(TraitNames.Clumsy) ||
          simInRange.HasTrait(TraitNames.NaturalWinemaker) ||
          simInRange.HasTrait(TraitNames.MeanSpirited)
        );

        this.mSimsInAOE.Add(new SimNearTree(simInRange, fun, frumpy));
      }
    }

    /// <summary>
    /// Adds the current fruit's motive bonus and any light-show fun to each scanned Sim, scaled by
    /// deltaTime in game hours. Empty or Invalid fruit gives no motive bonus, but a light show
    /// still adds fun.
    /// </summary>
    private void UpdateAOEBenefits(float deltaTime) {
      if(deltaTime <= 0f || this.mSimsInAOE == null) {
        return;
      }

      CommodityKind motiveType = CommodityKind.None;
      switch(this.mCurrentFruitType) {
        case FruitType.Harvest:
          motiveType = CommodityKind.Hunger;
          break;
        case FruitType.Mind:
          motiveType = CommodityKind.Energy;
          break;
        case FruitType.Body:
          motiveType = CommodityKind.Hygiene;
          break;
        case FruitType.Soul:
          motiveType = CommodityKind.Fun;
          break;
        case FruitType.Abundance:
          motiveType = this.mAbundanceMotive;
          break;
      }

      bool fireflyRoundTime = false, pixieRoundTime = false;
      if(this.mLightshowFX != null) {
        if(this.mLightshowFX.EffectName == kFireflyFX) {
          fireflyRoundTime = true;
        }
        else if(this.mLightshowFX.EffectName == kPixieFX) {
          pixieRoundTime = true;
        }
      }

      // Example: Harvest at 20 per hour over a quarter game minute (about 0.0042 hours) adds about
      // 0.083 Hunger per pass.
      float fruitMotiveIncrement = (motiveType == CommodityKind.None) ? 0f : kFruitMotiveBonuses[(int)this.mCurrentFruitType-1] * deltaTime;
      foreach(SimNearTree simNearTree in this.mSimsInAOE) {
        float motiveIncrement = fruitMotiveIncrement;
        float funBump = 0f;
        if(fireflyRoundTime) {
          funBump = kFireflyFunBump;
          // A Sim in exactly one trait group gets the plus amount added if fun or subtracted if
          // frumpy: during fireflies that is 45 or 15 per hour, while a Sim in both groups or
          // neither gets 30.
          if(simNearTree.mFun != simNearTree.mFrumpy) {
            funBump += kFireflyFunBumpPlus * (simNearTree.mFun ? 1f : -1f);
          }
        }
        else if(pixieRoundTime) {
          funBump = kPixieFunBump;
          if(simNearTree.mFun != simNearTree.mFrumpy) {
            funBump += kPixieFunBumpPlus * (simNearTree.mFun ? 1f : -1f);
          }
        }
        funBump *= deltaTime;

        // With a Soul tree both bonuses target Fun, so they are combined into one change.
        if(motiveType == CommodityKind.Fun) {
          motiveIncrement += funBump;
        }
        else if(funBump != 0f) {
          Motive funMotive = simNearTree.mSim.Motives.GetMotive(CommodityKind.Fun);
          if(funMotive != null) {
            funMotive.SetValue(simNearTree.mSim, funMotive.Value + funBump, deltaTime);
          }
        }

        if((motiveType != CommodityKind.None) && simNearTree.mSim != null && simNearTree.mSim.Motives != null) {
          Motive motive = simNearTree.mSim.Motives.GetMotive(motiveType);
          if(motive != null) {
            motive.SetValue(simNearTree.mSim, motive.Value + motiveIncrement, deltaTime);
          }
        }
      }
    }

    /// <summary>
    /// Event ids 101 to 105 map to indexes 0 to 4; the tree material is set to the fruit's name, so
    /// event 102 uses "Mind" and the Mind glow on all 21 crystal bones plus the base bone.
    /// </summary>
    private void StartTreeFX(StateMachineClient smc, IEvent evt) {
      uint newFruitType = evt.EventId - 101u;
      this.SetMaterial(((FruitType)(newFruitType + 1)).ToString());
      for(int i = 0;i < kTreeFXBoneCount;i++) {
        this.mTreeGlowFX[i] = VisualEffect.Create(kTreeFXNames[newFruitType]);
        this.mTreeGlowFX[i].SetUseBoneParenting(true);
        this.mTreeGlowFX[i].ParentTo(this, Slots.Hash("_bind_"+i+"_crystal_"));
        this.mTreeGlowFX[i].Start();
      }
      this.mBaseTreeGlowFX = VisualEffect.Create(kBaseTreeFXNames[newFruitType]);
      this.mBaseTreeGlowFX.SetUseBoneParenting(true);
      this.mBaseTreeGlowFX.ParentTo(this, Slots.Hash(kBaseTreeFXBone));
      this.mBaseTreeGlowFX.Start();
    }
    private void StopTreeFX(StateMachineClient smc, IEvent evt) {
      RemoveTreeFX();
    }
    /// <summary>
    /// Restores the default material and stops and disposes every glow effect, leaving all slots
    /// null so InUse no longer counts them.
    /// </summary>
    private void RemoveTreeFX() {
      this.SetMaterial("Default");
      for(int i = 0;i < kTreeFXBoneCount;i++) {
        if(this.mTreeGlowFX[i] != null) {
          this.mTreeGlowFX[i].Stop();
          this.mTreeGlowFX[i].Dispose();
          this.mTreeGlowFX[i] = null;
        }
      }
      if(this.mBaseTreeGlowFX != null) {
        this.mBaseTreeGlowFX.Stop();
        this.mBaseTreeGlowFX.Dispose();
        this.mBaseTreeGlowFX = null;
      }
    }

    /// <summary>
    /// Event ids 201 to 205 map to indexes 0 to 4; switches to the fruit geometry and hangs the
    /// fresh fruit effect above the base bone.
    /// </summary>
    private void StartFruitFX(StateMachineClient smc, IEvent evt) {
      uint newFruitType = evt.EventId - 201u;
      this.SetGeometryState("Fruit");
      this.mFreshFruitFX = VisualEffect.Create(kFreshFruitFXNames[newFruitType]);
      this.mFreshFruitFX.SetUseBoneParenting(true);
      this.mFreshFruitFX.ParentTo(this, Slots.Hash(kBaseTreeFXBone), ref kFreshFruitFXOffsetTree);
      this.mFreshFruitFX.Start();
      this.mFruitFXOnTree = true;
    }
    /// <summary>
    /// Hides the fruit on the tree and reparents the effect to the picker's right hand; clearing
    /// mFruitFXOnTree stops event 200 and PickFruit's Cleanup from treating it as still on the
    /// tree.
    /// </summary>
    private void MoveFruitFX(Sim picker) {
      this.SetGeometryState("NoFruit");
      if(this.mFreshFruitFX == null) {
        return;
      }

      this.mFreshFruitFX.ParentTo(picker, Slots.Hash("b__R_Hand_slot"), ref kFreshFruitFXOffsetHand);
      this.mFruitFXOnTree = false;
    }
    /// <summary>
    /// If the fruit effect has moved to a Sim's hand, only the geometry changes, so the held fruit
    /// keeps glowing until PickFruit removes it.
    /// </summary>
    private void StopFruitFX(StateMachineClient smc, IEvent evt) {
      if(this.mFruitFXOnTree) {
        RemoveFruitFX();
      }
      else {
        this.SetGeometryState("NoFruit");
      }
    }
    /// <summary>
    /// Hides the fruit geometry and disposes the effect wherever it is attached, on the tree or in
    /// a hand.
    /// </summary>
    private void RemoveFruitFX() {
      this.SetGeometryState("NoFruit");
      if(this.mFreshFruitFX != null) {
        this.mFreshFruitFX.Stop();
        this.mFreshFruitFX.Dispose();
        this.mFreshFruitFX = null;
      }
    }

    /// <summary>
    /// Does nothing while an alarm is pending, so callers clear mChangeFruitAlarmHandle first when
    /// they need to reschedule.
    /// </summary>
    private void StartChangeFruitAlarm(float hours) {
      if(this.mChangeFruitAlarmHandle == AlarmHandle.kInvalidHandle) {
        this.mChangeFruitAlarmHandle = AddAlarm(hours, TimeUnit.Hours, this.ChangeFruitCallback, "TreeOfProsperity-ChangeFruit", AlarmType.NeverPersisted);
      }
    }

    /// <summary>
    /// The handle is cleared first so the restart calls below can schedule a new alarm. While an
    /// interaction holds the tree, the change is retried every 0.1 hours instead.
    /// </summary>
    private void ChangeFruitCallback() {
      this.mChangeFruitAlarmHandle = AlarmHandle.kInvalidHandle;
      if(mHasCatalyst) {
        StartChangeFruitAlarm(0.1f);
        return;
      }

      this.ChangeFruit();
    }

    /// <summary>
    /// Takes the next fruit from the shuffled order, reshuffling when the order is used up or a
    /// fruit is forced. It only writes mNewFruitType; the simulation loop performs the visual
    /// change, and the alarm is restarted for the following change.
    /// </summary>
    private void ChangeFruit() {
      bool changeFruitArray = (this.mChangeFruitArrayIndex >= (int)FruitType.TotalTypes) || (this.mForceNextFruitType != FruitType.Invalid);

      // Skip the Abundance fruit outside its hours unless a wishing well is on the lot.
      if(!changeFruitArray && this.mChangeFruitArray[this.mChangeFruitArrayIndex] == FruitType.Abundance && !HasWishingWellOnLot) {
        int currentHour = (int)SimClock.CurrentTime().Hour;
        // Wrapped range, e.g. {22, 2}: the hours from 2 up to 22 are skipped, so Abundance may
        // appear from 22:00 through 01:59.
        if(kAbundanceHourRange[0] > kAbundanceHourRange[1]) {
          if(currentHour < kAbundanceHourRange[0] && currentHour >= kAbundanceHourRange[1]) {
            this.mChangeFruitArrayIndex++;
            changeFruitArray = (this.mChangeFruitArrayIndex >= (int)FruitType.TotalTypes);
          }
        } else if(currentHour < kAbundanceHourRange[0] || currentHour >= kAbundanceHourRange[1]) {
          this.mChangeFruitArrayIndex++;
          changeFruitArray = (this.mChangeFruitArrayIndex >= (int)FruitType.TotalTypes);
        }
      }

      if(changeFruitArray) {
        int firstFruitIndex = 0;
        int randomFruitRange = (int)FruitType.TotalTypes - 2;
        if(this.mForceNextFruitType != FruitType.Invalid) {
          // Finds where the forced fruit currently sits so the shuffle swaps it into position 0.
          foreach(FruitType fruit in this.mChangeFruitArray) {
            if(fruit == this.mForceNextFruitType) {
              break;
            }
            firstFruitIndex++;
          }
          this.mForceNextFruitType = FruitType.Invalid;
        }
        else {
          // Never put abundance at the front.
          do {
            // Any of the first few positions is accepted as the front fruit as long as it does not
            // hold Abundance.
            firstFruitIndex = RandomUtil.GetInt(randomFruitRange);
          } while(this.mChangeFruitArray[firstFruitIndex] == FruitType.Abundance);
        }

        for(int i=0;i<(int)FruitType.TotalTypes;i++) {
          // Randomize the array, except make sure one of the first four fruits is first (no guaranteed Abundance)
          int newRandomLocation = (i == 0) ? firstFruitIndex : 1 + RandomUtil.GetInt(randomFruitRange);
          // Each pass swaps position i with its chosen position; the first pass settles the front
          // fruit and later passes only swap with positions from 1 on, so the front fruit stays in
          // place.
          FruitType tempFruit = this.mChangeFruitArray[newRandomLocation];
          this.mChangeFruitArray[newRandomLocation] = this.mChangeFruitArray[i];
          this.mChangeFruitArray[i] = tempFruit;
        }
        this.mChangeFruitArrayIndex = 0;
      }

      // Post-increment returns the fruit at the current position and advances, so after a
      // reshuffle the front fruit is used and the index becomes 1.
      this.mNewFruitType = this.mChangeFruitArray[this.mChangeFruitArrayIndex++];
      StartChangeFruitAlarm(kHoursToTreeReset);
    }

    /// <summary>
    /// Records the picked fruit for the Imbue menu and marks the tree to become empty; the loop
    /// then requests the empty animation.
    /// </summary>
    public void PickFruitOffTree(Sim picker) {
      this.mPickedFruitType = this.mCurrentFruitType;
      this.mNewFruitType = FruitType.Empty;
      MoveFruitFX(picker);
    }

    /// <summary>
    /// Cancelling the pending alarm lets ChangeFruit reshuffle with this fruit in front, set it as
    /// the next fruit at once, and start a full new alarm.
    /// </summary>
    public void ImbueNextFruit(FruitType fruit) {
      RemoveAlarm(this.mChangeFruitAlarmHandle);
      this.mChangeFruitAlarmHandle = AlarmHandle.kInvalidHandle;
      this.mForceNextFruitType = fruit;
      ChangeFruit();
    }

    /// <summary>
    /// Any running show is removed first, so a new show replaces it and gets a fresh removal alarm
    /// for duration hours.
    /// </summary>
    public void SpawnNighttimeLightshowFX(string szFXName, float duration) {
      RemoveNighttimeLightshowFX();
      if(this.mLightshowFX == null) {
        this.mLightshowFX = VisualEffect.Create(szFXName);
        this.mLightshowFX.SetUseBoneParenting(true);
        this.mLightshowFX.ParentTo(this, Slots.Hash(kBaseTreeFXBone));
        this.mLightshowFX.Start();
      }

      // Start a new removal alarm
      if(this.mLightshowFXRemovalAlarm == AlarmHandle.kInvalidHandle) {
        this.mLightshowFXRemovalAlarm = AddAlarm(duration, TimeUnit.Hours, this.RemoveNighttimeLightshowFX, "TreeOfProsperity-RemoveLightShow", AlarmType.NeverPersisted);
      }
    }
    /// <summary>
    /// Used as the alarm callback and by Cleanup; stops the effect with a soft transition and
    /// clears the alarm so a later show can schedule its own.
    /// </summary>
    public void RemoveNighttimeLightshowFX() {
      RemoveAlarm(this.mLightshowFXRemovalAlarm);
      this.mLightshowFXRemovalAlarm = AlarmHandle.kInvalidHandle;

      if(this.mLightshowFX != null) {
        this.mLightshowFX.Stop(VisualEffect.TransitionType.SoftTransition);
        this.mLightshowFX.Dispose();
        this.mLightshowFX = null;
      }
    }

    /// <summary>
    /// Fills an object picker with one row per fruit from Harvest to Soul, leaving out the last
    /// picked fruit, all on one tab with a single selectable row. If the target is not a
    /// TreeOfProsperity, the returned lists stay empty.
    /// </summary>
    public static void PopulateImbueTypes(ref InteractionInstanceParameters parameters,out List<TabInfo> listObjs,out List<HeaderInfo> headers,out int NumSelectableRows) {
      NumSelectableRows = 1;
      headers = new List<HeaderInfo>();
      listObjs = new List<TabInfo>();

      headers.Add(new HeaderInfo(LocalizeString(parameters.Actor.IsFemale,"ImbuePieMenuTitle"),"Ui/Tooltip/ObjectPicker:Name",250));

      List<RowInfo> list = new List<RowInfo>();
      for(int i=1;i<5;i++) {
        TreeOfProsperity target = parameters.Target as TreeOfProsperity;
        if(target == null)
          return;

        FruitType fruitType = (FruitType)i;
        if(fruitType != target.PickedFruit) {
          List<ColumnInfo> list2 = new List<ColumnInfo>();
          list2.Add(new TextColumn(LocalizeString(parameters.Actor.IsFemale, fruitType.ToString())));
          RowInfo item = new RowInfo(fruitType,list2);
          list.Add(item);
        }
      }

      TabInfo item2 = new TabInfo("Coupon",LocalizeString(parameters.Actor.IsFemale,"TabName"),list);

      listObjs.Add(item2);
    }

    public string GetViewInteractionName(Sim actor) {
      return LocalizeString(actor.IsFemale, "Admire");
    }
    public GameObject GetViewRouteTarget() {
      return this;
    }
    public float MinDistanceFromObjectToView {
      get { return kRoutingMinrange; }
    }
    public float MaxDistanceFromObjectToView {
      get { return kRoutingMaxrange; }
    }
    public bool IsViewable(Sim viewingSim) {
      return true;
    }

    /// <summary>
    /// Chooses the admire animation state from traits, checked in order. CantStandArt always wins
    /// and adds its buff once. Otherwise an empty tree maps BigBrained or Artistic to "0",
    /// Freespirited or Eccentric to "1", Clumsy or Pessimistic to "3" and others to "2"; a fruiting
    /// tree maps BigBrained, Artistic or Foodie to "0", Clumsy or Pessimistic to "2" and others to
    /// "1".
    /// </summary>
    public bool ArtisticObjectSpecificEffects(Sim actor,ref string jazzState) {
      if(actor.HasTrait(TraitNames.CantStandArt)) {
        if(!actor.BuffManager.HasElement(BuffNames.CantStandArt)) {
          actor.BuffManager.AddElement(BuffNames.CantStandArt, Origin.FromObject);
        }

        jazzState = "CantStandArtTraitReaction";
      }
      else if(this.IsEmpty) {
        if(actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.BigBrained, TraitNames.Artistic })) {
          jazzState = "0";
        }
        else if(actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Freespirited, TraitNames.Eccentric })) {
          jazzState = "1";
        }
        else if(actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Clumsy, TraitNames.Pessimistic })) {
          jazzState = "3";
        }
        else {
          jazzState = "2";
        }
      }
      else if(actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.BigBrained, TraitNames.Artistic, TraitNames.Foodie })) {
        jazzState = "0";
      }
      else if(actor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Clumsy, TraitNames.Pessimistic })) {
        jazzState = "2";
      }
      else {
        jazzState = "1";
      }
      return true;
    }

    /// <summary>
    /// A Sim counts as fascinated when the tree has fruit or the Sim is BigBrained or loves the
    /// outdoors. Fascinated Sims have a kChanceOfFascinationFromTree percent chance of the
    /// Fascinated buff and gain 30 Fun by default; others gain 10.
    /// </summary>
    public void OnView(Sim viewingSim) {
      bool fascinated = !this.IsEmpty || viewingSim.HasTrait(TraitNames.BigBrained) || viewingSim.HasTrait(TraitNames.LovesTheOutdoors);
      if(fascinated && RandomUtil.RandomChance(kChanceOfFascinationFromTree)) {
        viewingSim.BuffManager.AddElement(BuffNames.Fascinated, Origin.FromObject);
      }
      float funGain = fascinated ? kFunGainFromAdmire[1] : kFunGainFromAdmire[0];
      viewingSim.Motives.ChangeValue(CommodityKind.Fun, funGain);
    }

    /// <summary>
    /// Fixed identifiers reported through ISetObject.
    /// </summary>
    public uint ID {
      get { return kObjectIdentifier; }
    }
    public uint SetObjectID {
      get { return kSetIdentifier; }
    }
  }
}
