/*
 * A placed fountain that registers three interactions when it starts up: viewing, a paid wish and
 * a drink. A wish charges a fixed fee and picks one of four outcomes by weighted random draw. A
 * rare success resets the Sim's age to zero and adds a buff whose presence then greys out further
 * wishes. A rare failure gives the Sim the Lazy trait. Drinking adds a second buff whose
 * OnAddition takes one Sim day off the Sim's progress through their current age stage. Two looping
 * effects are created at startup and torn down on dispose, and all text goes through one
 * localization key prefix.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Store.Objects
{
  [RuntimeExport]
  public class FountainOfYouth : GameObject, Sims3.Gameplay.InteractionsShared.IViewable, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent, Sims3.Gameplay.InteractionsShared.IViewableBase
  {
    /// <summary>
    /// Prepended to every name by LocalizeString, so "Drink" becomes
    /// "Store/Objects/FountainOfYouth:Drink".
    /// </summary>
    private static readonly string sLocalizationKey = "Store/Objects/FountainOfYouth:";
    /// <summary>
    /// The four chance tunables are relative weights used together in WishForYouth.Run. With the
    /// defaults 0.4 + 0.1 + 0.4 + 0.1 = 1.0, a rare success comes up 10% of the time.
    /// </summary>
    [Tunable]
    [TunableComment("Range: Float [0,1]. Weighted chance of getting wish with common sucess.")]
    private static float kChanceToGetCommonSuccess = 0.4f;
    [TunableComment("Range: Float [0,1]. Weighted chance of getting wish with rare success.")]
    [Tunable]
    private static float kChanceToGetRareSuccess = 0.1f;
    [TunableComment("Range: Float [0,1]. Weighted chance of getting failure on a wish.")]
    [Tunable]
    private static float kChanceToGetFailure = 0.4f;
    [TunableComment("Range: Float [0,1]. Weighted chance of getting rare failure on a wish.")]
    [Tunable]
    private static float kChanceToGetRareFailure = 0.1f;
    /// <summary>
    /// Deducted once per wish, after the wish animation and whatever the outcome. The wish Test
    /// requires FamilyFunds of at least this amount.
    /// </summary>
    [TunableComment("Range: int. Funds removed when Sim makes a wish into the funtain.")]
    [Tunable]
    private static int kFundCostPerWish = 100;
    /// <summary>
    /// This and the next tunable bound how far a viewing Sim may stand from the fountain: 0.8 to
    /// 1.5 by default.
    /// </summary>
    [TunableComment("The minimum distance the Sim can be from the object in order to view it.")]
    [Tunable]
    private static float kMinDistanceFromObjectToView = 0.8f;
    [TunableComment("The max distance the Sim can be from the object in order to view it.")]
    [Tunable]
    private static float kMaxDistanceFromObjectToView = 1.5f;
    /// <summary>
    /// The same values appear as literals where the buffs are added and tested, so a change here
    /// must be matched there.
    /// </summary>
    private const ulong kWishComeTrueBuffID = 11132721365296055985;
    private const ulong kForeverYoungBuffID = 11132721365296055986;
    private const string kCommonSuccessSound = "sting_career_positive";
    private const string kRareSuccessSound = "sting_dream_fullfill";
    private const string kCommonFailureSound = "sting_dream_fail";
    private const string kRareFailureSound = "sting_job_demote";
    /// <summary>
    /// Returned by EnvironmentTuning, so every fountain shares this one instance.
    /// </summary>
    [Tunable]
    private static Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive kEnvironmentTuning = new Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive();
    /// <summary>
    /// A null field means that effect is not running; StartVFX and StopVFX rely on this.
    /// </summary>
    private Sims3.SimIFace.VisualEffect mWaterEffect;
    private Sims3.SimIFace.VisualEffect mGlowEffect;

    /// <summary>
    /// Carries no logic itself; its presence on a Sim is what the wish Test checks to refuse
    /// another wish.
    /// </summary>
    public class WishComeTrueBuff : Buff
    {
      public WishComeTrueBuff(Sims3.Gameplay.ActorSystems.Buff.BuffData info) : base(info)
      {
      }
    }

    public class ForeverYoungBuff : Buff
    {
      public ForeverYoungBuff(Sims3.Gameplay.ActorSystems.Buff.BuffData info) : base(info)
      {
      }

      /// <summary>
      /// Subtracts one Sim day of aging from the Sim's progress in the current age stage, then
      /// refreshes the HUD age display.
      /// </summary>
      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
        Sim actor = bm.Actor;
        // For example, 3.5 years since the last transition with one day worth 1.0 aging year gives
        // 2.5. A negative result means less than a day has passed.
        float num = actor.SimDescription.YearsSinceLastAgeTransition - AgingManager.Singleton.SimDaysToAgingYears(1f);
        // With less than a day to take back, the buff stays but the age and the notification are
        // left untouched.
        if ((double) num < 0.0)
          return;
        actor.ShowTNSIfSelectable(FountainOfYouth.LocalizeString(actor.IsFemale, "DrinkSucceeds", (object) actor), StyledNotification.NotificationStyle.kSystemMessage);
        actor.SimDescription.AgingYearsSinceLastAgeTransition = num;
        FountainOfYouth.ResetAgingUI(bm.Actor);
      }
    }

    /// <summary>
    /// Paid wish: it routes to the fountain, charges the fee, rolls an outcome, applies its effect
    /// and animation, and shows a notification named after the outcome.
    /// </summary>
    private sealed class WishForYouth : Interaction<Sim, FountainOfYouth>
    {
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new FountainOfYouth.WishForYouth.Definition();

      protected override bool Run()
      {
        // A failed route ends the interaction before any funds are taken.
        if (!this.Actor.RouteToSlot((Sims3.Gameplay.Interfaces.IGameObject) this.Target, Slot.RoutingSlot_0))
          return false;
        this.StandardEntry();
        this.EnterStateMachine("fountainofyouth_store", "Enter", "x", "fountainofyouth");
        this.BeginCommodityUpdates();
        this.AnimateSim("WishForYouth");
        this.Actor.ModifyFunds(-FountainOfYouth.kFundCostPerWish);
        string text = "";
        // The weighted index is cast straight to WishType, so the array order must match the enum
        // order: common, rare, failure, rare failure.
        FountainOfYouth.WishType index = (FountainOfYouth.WishType) RandomUtil.GetWeightedIndex(new float[4]{ FountainOfYouth.kChanceToGetCommonSuccess, FountainOfYouth.kChanceToGetRareSuccess, FountainOfYouth.kChanceToGetFailure, FountainOfYouth.kChanceToGetRareFailure });
        switch (index)
        {
          case FountainOfYouth.WishType.CommonWish:
            Audio.StartSound(FountainOfYouth.kCommonSuccessSound);
            text = "WishCommonSuccess";
            this.AnimateSim("CommonSuccess");
            break;
          case FountainOfYouth.WishType.RareWish:
            Audio.StartSound(FountainOfYouth.kRareSuccessSound);
            text = "WishRareSuccess";
            // Sets the Sim's age progress to zero. The buff added next makes Test refuse any later
            // wish.
            AgingManager.Singleton.DEBUG_SetSimAge(this.Actor.SimDescription, 0.0f);
            this.Actor.BuffManager.AddElement(11132721365296055985UL, Origin.None);
            FountainOfYouth.ResetAgingUI(this.Actor);
            this.AnimateSim("Success");
            break;
          case FountainOfYouth.WishType.Failure:
            Audio.StartSound(FountainOfYouth.kCommonFailureSound);
            text = "WishFailure";
            this.AnimateSim("Fail");
            break;
          case FountainOfYouth.WishType.RareFailure:
            Audio.StartSound(FountainOfYouth.kRareFailureSound);
            text = "WishRareFailure";
            TraitManager traitManager = this.Actor.TraitManager;
            SimDescription simDescription = this.Actor.SimDescription;
            // A Sim who is already Lazy gets only the sound, the failure animation and the
            // notification.
            if (!traitManager.HasElement(TraitNames.Lazy))
            {
              // Outgoing is removed if present before Lazy is added.
              if (traitManager.HasElement(TraitNames.Outgoing))
                simDescription.RemoveTrait(TraitManager.GetTraitFromDictionary(TraitNames.Outgoing));
              // When the trait slots are full, a random existing trait is removed to make room for
              // Lazy.
              if (traitManager.TraitsMaxed())
                simDescription.RemoveTrait(traitManager.GetRandomElement());
              simDescription.AddTrait(TraitManager.GetTraitFromDictionary(TraitNames.Lazy));
              bool closeLoop;
              ProductVersion notAllowedInProductVersion;
              this.Actor.PlaySoloAnimation(IdleManager.ChooseTraitIdle(TraitNames.Lazy, simDescription.Age, simDescription.Species, out closeLoop, out notAllowedInProductVersion));
              FountainOfYouth.ResetAgingUI(this.Actor);
            }
            this.AnimateSim("Fail");
            break;
        }
        // Shown on every outcome, with the key chosen in the switch, such as "WishRareSuccess".
        StyledNotification.Format format = new StyledNotification.Format(FountainOfYouth.LocalizeString(((InteractionInstance<Sim, FountainOfYouth>) this).Actor.IsFemale, text, (object) ((InteractionInstance<Sim, FountainOfYouth>) this).Actor), StyledNotification.NotificationStyle.kSystemMessage);
        StyledNotification.Show(format);
        this.EndCommodityUpdates(true);
        this.AnimateSim("Exit");
        this.StandardExit();
        return true;
      }

      public override void Cleanup()
      {
        base.Cleanup();
      }

      private sealed class Definition : InteractionDefinition<Sim, FountainOfYouth, WishForYouth>
      {
        /// <summary>
        /// The buff check runs first, so a Sim who already had a wish come true sees that tooltip
        /// even when short of funds.
        /// </summary>
        protected override bool Test(Sim a, FountainOfYouth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (((GenericManager<BuffNames, BuffInstance, BuffInstance>) a.BuffManager).HasElement(11132721365296055985UL))
          {
            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(FountainOfYouth.LocalizeString(a.IsFemale, "WishAlreadyCameTrue", (object) a));
            return false;
          }
          // With the default cost of 100, funds of 100 pass and funds of 99 grey the option out.
          if (a.FamilyFunds >= FountainOfYouth.kFundCostPerWish)
            return true;
          greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(FountainOfYouth.LocalizeString(a.IsFemale, "InsufficientFunds"));
          return false;
        }

        protected override string GetInteractionName(Sim actor, FountainOfYouth target, InteractionObjectPair iop)
        {
          return FountainOfYouth.LocalizeString(actor.IsFemale, "WishForYouth");
        }
      }
    }

    /// <summary>
    /// Routes to the fountain, plays the drink animation and adds the forever-young buff; the buff
    /// does the actual age change when it is added.
    /// </summary>
    private sealed class Drink : Interaction<Sim, FountainOfYouth>
    {
      public static readonly InteractionDefinition Singleton = (InteractionDefinition) new FountainOfYouth.Drink.Definition();

      protected override bool Run()
      {
        if (!this.Actor.RouteToSlot((Sims3.Gameplay.Interfaces.IGameObject) this.Target, Slot.RoutingSlot_0))
          return false;
        this.StandardEntry();
        this.EnterStateMachine("fountainofyouth_store", "Enter", "x", "fountainofyouth");
        this.BeginCommodityUpdates();
        this.AnimateSim("Drink");
        // The buff's OnAddition adjusts the age, so the age change happens here.
        this.Actor.BuffManager.AddElement(11132721365296055986UL, Origin.None);
        this.EndCommodityUpdates(true);
        this.AnimateSim("Exit");
        this.StandardExit();
        return true;
      }

      private sealed class Definition : InteractionDefinition<Sim, FountainOfYouth, Drink>
      {
        protected override bool Test(Sim a, FountainOfYouth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (((GenericManager<BuffNames, BuffInstance, BuffInstance>) a.BuffManager).HasElement(11132721365296055986UL))
          {
            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(FountainOfYouth.LocalizeString(a.IsFemale, "AgeFreezeAlreadyEnabled", (object) a));
            return false;
          }
          // This is the same one-day check that ForeverYoungBuff.OnAddition makes, so drinking is
          // offered only when the buff will actually take a day off.
          if ((double) a.SimDescription.YearsSinceLastAgeTransition - (double) AgingManager.Singleton.SimDaysToAgingYears(1f) >= 0.0)
            return true;
          greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(FountainOfYouth.LocalizeString(a.IsFemale, "DrinkFail", (object) a));
          return false;
        }

        protected override string GetInteractionName(Sim actor, FountainOfYouth target, InteractionObjectPair iop)
        {
          return FountainOfYouth.LocalizeString(actor.IsFemale, "Drink");
        }
      }
    }

    /// <summary>
    /// The values index the weight array in WishForYouth.Run, so their order must match that array.
    /// </summary>
    public enum WishType
    {
      CommonWish,
      RareWish,
      Failure,
      RareFailure,
    }
    
    /// <summary>
    /// Builds the full key from the shared prefix and passes the gender and any parameters through
    /// to the game's localizer.
    /// </summary>
    private static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString(isFemale, FountainOfYouth.sLocalizationKey + name, parameters);
    }

    public override EnvironmentMotive EnvironmentTuning
    {
      get
      {
        return FountainOfYouth.kEnvironmentTuning;
      }
    }
    
    public FountainOfYouth()
    {
    }

    /// <summary>
    /// Registers the view, wish and drink interactions on the object and starts its effects.
    /// </summary>
    public override void OnStartup()
    {
      base.OnStartup();
      this.AddInteraction((InteractionDefinition) ViewObjects.Singleton);
      this.AddInteraction((InteractionDefinition) FountainOfYouth.WishForYouth.Singleton);
      this.AddInteraction((InteractionDefinition) FountainOfYouth.Drink.Singleton);
      this.StartVFX();
    }

    /// <summary>
    /// The effects are stopped before base disposal so they are not left running on a removed
    /// object.
    /// </summary>
    public override void Dispose()
    {
      this.StopVFX();
      base.Dispose();
    }
    
    /// <summary>
    /// Does nothing when the HUD model is unavailable. Otherwise it tells the HUD the Sim's age
    /// changed so the displayed age is refreshed.
    /// </summary>
    private static void ResetAgingUI(Sim sim)
    {
      HudModel hudModel = Responder.Instance.HudModel as HudModel;
      if (hudModel == null)
        return;
      hudModel.OnSimAgeChanged(((ScriptObject) sim).ObjectId);
    }

    /// <summary>
    /// Creates only the effects that are currently null, so a repeated call does not duplicate
    /// them. Both effects are parented to FXJoint_0.
    /// </summary>
    private void StartVFX()
    {
      if (this.mWaterEffect == null)
      {
        this.mWaterEffect = VisualEffect.Create("store_fountainOfYouth");
        this.mWaterEffect.ParentTo((IHasScriptProxy) this, Slot.FXJoint_0);
        this.mWaterEffect.Start();
      }
      if (this.mGlowEffect != null)
        return;
      this.mGlowEffect = VisualEffect.Create("store_floatingSparkles");
      this.mGlowEffect.ParentTo((IHasScriptProxy) this, Slot.FXJoint_0);
      this.mGlowEffect.Start();
    }

    /// <summary>
    /// Each effect is stopped, disposed and nulled, so a later StartVFX recreates it.
    /// </summary>
    private void StopVFX()
    {
      if (this.mWaterEffect != null)
      {
        this.mWaterEffect.Stop();
        this.mWaterEffect.Dispose();
        this.mWaterEffect = (VisualEffect) null;
      }
      if (this.mGlowEffect == null)
        return;
      this.mGlowEffect.Stop();
      this.mGlowEffect.Dispose();
      this.mGlowEffect = (VisualEffect) null;
    }

    /// <summary>
    /// No special effects while viewing.
    /// </summary>
    public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
    {
      return false;
    }
    
    public string GetViewInteractionName(Sim actor)
    {
      return ViewObjects.DefaultInteractionName;
    }

    public GameObject GetViewRouteTarget()
    {
      return (GameObject) this;
    }
    
    public float MinDistanceFromObjectToView
    {
      get
      {
        return FountainOfYouth.kMinDistanceFromObjectToView;
      }
    }

    public float MaxDistanceFromObjectToView
    {
      get
      {
        return FountainOfYouth.kMaxDistanceFromObjectToView;
      }
    }

    /// <summary>
    /// The fountain can always be viewed, and viewing has no side effect.
    /// </summary>
    public bool IsViewable(Sim viewingSim)
    {
      return true;
    }

    public void OnView(Sim viewingSim)
    {
    }
  }
}
