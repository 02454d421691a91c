/*
 * Wind chime decor that loops an animation state machine and can be viewed by Sims. Startup
 * registers the view interaction and acquires the machine; reset, leaving build/buy mode and
 * content import then request a spin state chosen by whether the object is outside. The machine
 * field is the shared state: Dispose and reset release it, and StartAnimation only builds a new
 * one while it is null.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Store.Objects
{
  [RuntimeExport]
  public class HollywoodRegencyWindChimes : GameObject, IBuildBuyListener, IViewable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IViewableBase
  {
    [Tunable]
    [TunableComment("The minimum distance the Sim can be from the object in order to view it.")]
    private static float kMinDistanceFromObjectToView = 0.8f;
    [Tunable]
    [TunableComment("The max distance the Sim can be from the object in order to view it.")]
    private static float kMaxDistanceFromObjectToView = 1.5f;
    [TunableComment("Enviroment Score")]
    [Tunable]
    private static float kEnviromentScore = 50f;
    /// <summary>
    /// Null whenever no machine is held, including after acquisition is skipped for an invalid
    /// object id.
    /// </summary>
    private StateMachineClient mWindChimeStateMachine;

    public float MinDistanceFromObjectToView => HollywoodRegencyWindChimes.kMinDistanceFromObjectToView;

    public float MaxDistanceFromObjectToView => HollywoodRegencyWindChimes.kMaxDistanceFromObjectToView;

    public override void OnStartup()
    {
      base.OnStartup();
      this.AddInteraction(ViewObjects.Singleton);
      // Only the "Enter" state is entered here; the indoor or outdoor spin is requested later by
      // PlayInOutAnimation.
      this.StartAnimation(false);
    }

    public override void Dispose()
    {
      this.DestroyStateMachine();
      base.Dispose();
    }

    protected override void DoReset(GameObject.ResetInformation resetInformation)
    {
      base.DoReset(resetInformation);
      // Releasing first is required because StartAnimation returns early while a machine is still
      // held, so the reset would otherwise keep the old one.
      this.DestroyStateMachine();
      this.StartAnimation(false);
      this.PlayInOutAnimation();
    }

    protected virtual void StartAnimation(bool allowYield)
    {
      // Skips acquisition when the object id is invalid or a machine already exists, so repeated
      // calls never create a second machine.
      if (!Sims3.SimIFace.Objects.IsValid(this.ObjectId) || this.mWindChimeStateMachine != null)
        return;
      this.mWindChimeStateMachine = StateMachineClient.Acquire(this.ObjectId, "windchimes_store", AnimationPriority.kAPIdle, allowYield);
      this.mWindChimeStateMachine.SetActor("windChime", (IHasScriptProxy) this);
      this.mWindChimeStateMachine.EnterState("windChime", "Enter");
    }

    private void DestroyStateMachine()
    {
      if (this.mWindChimeStateMachine == null)
        return;
      this.mWindChimeStateMachine.Dispose();
      this.mWindChimeStateMachine = (StateMachineClient) null;
    }

    private void PlayInOutAnimation()
    {
      if (this.mWindChimeStateMachine == null)
        this.StartAnimation(false);
      // IsOutside picks "ChimeSpinOutdoor", otherwise "ChimeSpinIndoor" is requested.
      if (this.IsOutside)
        this.mWindChimeStateMachine.RequestState(false, "windChime", "ChimeSpinOutdoor");
      else
        this.mWindChimeStateMachine.RequestState(false, "windChime", "ChimeSpinIndoor");
    }

    public void OnEnterBuildBuyMode()
    {
    }

    /// <summary>
    /// Replays the spin so the indoor or outdoor choice matches where the object now stands.
    /// </summary>
    public void OnExitBuildBuyMode() => this.PlayInOutAnimation();

    public string GetViewInteractionName(Sim actor) => ViewObjects.DefaultInteractionName;

    public GameObject GetViewRouteTarget() => (GameObject) this;

    public bool IsViewable(Sim viewingSim) => true;

    /// <summary>
    /// Only Sims with the LakewoodSimProductSnob trait get the CantStand buff, added only when
    /// absent, plus the replacement jazz state; every other Sim returns false with jazzState
    /// untouched.
    /// </summary>
    public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
    {
      if (actor.HasTrait(TraitNames.LakewoodSimProductSnob))
      {
        if (!actor.BuffManager.HasElement(BuffNames.CantStand))
          actor.BuffManager.AddElement(BuffNames.CantStand, Origin.FromCantStandInteraction);
        jazzState = "CantStandArtTraitReaction";
        return true;
      }
      return false;
    }

    public void OnView(Sim viewingSim)
    {
    }

    /// <summary>
    /// The viewing Sim is ignored, so every Sim gets the same tunable score.
    /// </summary>
    public override float GetEnvironmentScore(Sim mSim) => HollywoodRegencyWindChimes.kEnviromentScore;

    public override bool ImportContent(
      ResKeyTable resKeyTable,
      ObjectIdTable objIdTable,
      IPropertyStreamReader reader)
    {
      // The spin is requested before the base import runs.
      this.PlayInOutAnimation();
      return base.ImportContent(resKeyTable, objIdTable, reader);
    }
  }
}
