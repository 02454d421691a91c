/*
 * Implements a placeable machine that moves a Sim to work or school, a store, a gym, a community
 * lot or a chosen point. Before the move it runs an in-machine sequence that can refill hunger,
 * bladder and hygiene. A Sim low on energy also goes through a skill-check dreamscape with
 * rewards, and the machine may break along the way. Every teleport interaction derives from
 * TeleportBase: its Run does the shared sequence, calls the subclass's PreTeleport to pick a
 * destination and DoTeleport to move the Sim, and DoTeleport in turn calls the machine's Teleport
 * helper. The repair and upgrade components added in OnStartup gate the interaction tests, set the
 * geometry and decide which upgrade behaviour applies. Effects and looping sounds live in fields
 * that start methods create once and stop methods stop, dispose and null.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Plumbing;
using Sims3.Store.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;

namespace Sims3.Store.Objects
{
    /// <summary>
    /// Handles Sims3.Store.Objects.RoutineMachine gameobject.
    /// </summary>
    [RuntimeExport]
    public class RoutineMachine : GameObject, ITeleporter, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// Number of speaker effects. It sizes mVisualEffectSpeakerUpgrade and bounds the loops
        /// that start and stop them, with each speaker parented to its own slot.
        /// </summary>
        private const int mNumSpeakers = 4;

        /// <summary>
        /// Broken-state effect. StartBrokenVisualEffects creates it when the repair component
        /// reports breakage, and it is removed on repair or in Dispose.
        /// </summary>
        private VisualEffect mVisualEffectBroken;
        /// <summary>
        /// Indicator light effect; UpdateVisualEffect and StopIndicatorVisualEffects are the only
        /// code that touches it.
        /// </summary>
        private VisualEffect mVisualEffectIndicator;
        /// <summary>
        /// Effect cleared by StopPortalReturnVisualEffects; a null value means there is nothing to
        /// stop.
        /// </summary>
        private VisualEffect mVisualEffectPortalOut;
        /// <summary>
        /// Effect cleared by StopPortalTeleportVisualEffects; also stopped from Dispose.
        /// </summary>
        private VisualEffect mVisualEffectPortalTeleport;
        /// <summary>
        /// Glitch effect shown while a tired Sim is in the dreamscape, paired with
        /// mDreamscapeMusicHandle.
        /// </summary>
        private VisualEffect mVisualEffectDreamscape;

        /// <summary>
        /// Looping sound handles. Each is null while not playing, and the start methods rely on
        /// that to avoid starting a second loop over a running one.
        /// </summary>
        private ObjectSound mDreamscapeMusicHandle;
        private ObjectSound mShowerAudioHandle;
        private ObjectSound mSpeakerUpgradeMusicHandle;
        /// <summary>
        /// One entry per speaker. Entries are created and cleared one by one, so a partly filled
        /// array is handled by the per-index null checks in the start and stop loops.
        /// </summary>
        private VisualEffect[] mVisualEffectSpeakerUpgrade = new VisualEffect[mNumSpeakers];

        /// <summary>
        /// Builds the localization prefix from the namespace. "Sims3.Store.Objects".Substring(6)
        /// drops the leading "Sims3." to give "Store.Objects", the dots become slashes, and the
        /// type name is appended, giving "Store/Objects/RoutineMachine". Renaming the namespace or
        /// the class changes every key this class looks up.
        /// </summary>
        private static readonly string sLocalizationKey = typeof(RoutineMachine).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(RoutineMachine).Name;

        /// <summary>
        /// Appends ":" and the entry name to the prefix, so "TeleportToShop" becomes
        /// "Store/Objects/RoutineMachine:TeleportToShop". isFemale selects gendered text and
        /// parameters fill the placeholders.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, RoutineMachine.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Routing slot that every interaction here routes the Sim to before animating.
        /// RouteToSlotAndCheckInUse with this slot also reports whether the machine is already
        /// occupied.
        /// </summary>
        private static Slot kRoutingSlot = (Slot)824351308u;

        /// <summary>
        /// Shared tuning for the flowing puddle that OnBroken adds and OnRepaired removes.
        /// </summary>
        [Tunable, TunableComment("Flowing puddle tuning (also used for when broken)")]
        private static PuddleManager.FlowingPuddleTuning kPuddlesTuning = new PuddleManager.FlowingPuddleTuning();
        
        /// <summary>
        /// Exposes the same tuning object that OnStartup hands to the repair component.
        /// </summary>
        public RepairableComponent.Tuning RepairableTuning
        {
            get
            {
                return kRepairableComponentTuning;
            }
        }

        [Tunable, TunableComment("Reparaible tuning")]
        private static RepairableComponent.Tuning kRepairableComponentTuning = new RepairableComponent.Tuning();
        
        /// <summary>
        /// This class must be designed so that it can externally modify the object.
        /// </summary>
        public class RoutineMachineRepairableComponent : RepairableComponent
        {
            private RoutineMachineRepairableComponent()
            {
            }

            /// <summary>
            /// Repair component that ties breakage to the machine's broken effect and to a flowing
            /// puddle. OnStartup attaches it with the Normal repairable type and the shared tuning.
            /// </summary>
            public RoutineMachineRepairableComponent(RoutineMachine owner, RepairableComponent.RepairableType type, RepairableComponent.Tuning tuning)
                : base(owner, type, tuning)
            {
            }

            /// <summary>
            /// On breakage the broken effect and the puddle are added before the base handler runs.
            /// OnRepaired removes both in the same order, so the two hooks have to stay paired or
            /// an effect or puddle would outlive the broken state.
            /// </summary>
            protected override void OnBroken(Sim actor, bool startFx)
            {
                (base.Owner as RoutineMachine).StartBrokenVisualEffects();
                PuddleManager.AddFlowingPuddle(base.Owner, kPuddlesTuning);
                base.OnBroken(actor, startFx);
            }

            protected override void OnRepaired(IActor actor)
            {
                (base.Owner as RoutineMachine).StopBrokenVisualEffects();
                PuddleManager.RemoveFlowingPuddle(base.Owner);
                base.OnRepaired(actor);
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Attaches the components and the interactions. The upgrade component has to be added
        /// before the UpdateGeometry call at the end, which reads base.Upgradable.
        /// </summary>
        public override void OnStartup()
        {
            base.AddComponent<RoutineMachineRepairableComponent>(new object[]
			{
				RepairableComponent.RepairableType.Normal, 
				RoutineMachine.kRepairableComponentTuning
			});
            // Upgrades the component can unlock: Unbreakable, speakers and transporter. Each has a
            // matching UpgradeBase subclass registered below.
            List<Upgrade> unlockStages = new List<Upgrade>
			{
				Upgrade.Unbreakable,
				Upgrade.AddSpeakersUpgrade,
				Upgrade.AddTransporterUpgrade
			};
            // Passes UpgradeChangedCallback so that the geometry is recomputed whenever the
            // current upgrade changes, including changes made outside the upgrade interactions
            // here.
            base.AddComponent<UpgradableComponent>(new object[]
			{
				new UpgradableComponent.UpgradeChanged(UpgradeChangedCallback),
				unlockStages
			});

            // Registers eight player-facing interactions. TeleportToPointDestination is not among
            // them; TeleportMeToDestination creates it directly.
            base.AddInteraction(RoutineMachine.TeleportToWorkOrSchool.Singleton);
            base.AddInteraction(RoutineMachine.TeleportToShop.Singleton);
            base.AddInteraction(RoutineMachine.TeleportToCommunityLot.Singleton);
            base.AddInteraction(RoutineMachine.TeleportToGym.Singleton);
            base.AddInteraction(RoutineMachine.Repair.Singleton);
            base.AddInteraction(RoutineMachine.UpgradePreventBreakage.Singleton);
            base.AddInteraction(RoutineMachine.UpgradeSpeakers.Singleton);
            base.AddInteraction(RoutineMachine.UpgradeTransporter.Singleton);

            // Applies the geometry for the upgrade the component already holds, so a machine
            // loaded with the speakers upgrade shows its "Upgrade" state right away.
            UpdateGeometry();
        }

        /// <summary>
        /// Call this to update states of object formed by upgrades, etc.
        /// </summary>
        /// <remarks>
        /// In this object, the upgrade is cosmetic only.  The broken state is handled via particle effects.
        /// </remarks>
        private void UpdateGeometry()
        {
            // Only the speakers upgrade changes the model. Unbreakable, the transporter upgrade
            // and no upgrade all use the "Default" state.
            if (base.Upgradable.CurrentUpgrade == Upgrade.AddSpeakersUpgrade)
            {
                base.SetGeometryState("Upgrade");
            }
            else
            {
                base.SetGeometryState("Default");
            }
        }

        /// <summary>
        /// This is the callback for Upgradable component on what to do when and upgrade feature has been changed.
        /// </summary>
        public void UpgradeChangedCallback(Upgrade oldUpgrade, Upgrade newUpgrade)
        {
            // Ignores both arguments and recomputes the geometry from the component's current
            // upgrade.
            UpdateGeometry();
        }

        /// <summary>
        /// Cleanup, particularly looping effects.
        /// </summary>
        public override void Dispose()
        {
            // Stops every effect and looping sound before base disposal. Each stop method
            // null-checks its field, so calling them on effects that never started does nothing.
            this.StopPortalTeleportVisualEffects();
            this.StopDreamscapeEffects();
            this.StopShowerAudio();
            this.StopSpeakerEffects();
            this.StopPortalReturnVisualEffects();
            this.StopBrokenVisualEffects();
            this.StopIndicatorVisualEffects();
            base.Dispose();
        }
        
        /// <summary>
        /// Helper function for changing clothes to a naked Sim while doing shower.
        /// </summary>
        public void SwitchToNakedClothing(Sim actor)
        {
            // Acts only when the Sim's current interaction is a TeleportBase. It uses the
            // OutfitHelper that TeleportBase.ConfigureInteraction built with the Force reason and
            // the Sleepwear category; for any other interaction the call does nothing.
            TeleportBase interaction = actor.CurrentInteraction as TeleportBase;
            if (interaction != null)
            {
                // Waits until the helper's outfit is ready, switches to it, then loops the idle
                // animation.
                interaction.OutfitHelper.Wait(false);
                interaction.OutfitHelper.ChangeOutfit();
                actor.LoopIdle();
            }
        }

        /// <summary>
        /// Helper function for changing clothes back from naked after doing showerguard.
        /// </summary>
        public void SwitchBackToPreviousClothing(Sim actor)
        {
            // Plays a jump-for-joy reaction and an idle, then spins back into the previous outfit.
            actor.PlayReaction(ReactionTypes.JumpForJoy, ReactionSpeed.Play);
            actor.LoopIdle();
            actor.SwitchToPreviousOutfitWithSpin();
        }

        /// <summary>
        /// Teleport the Sim to a specified location.
        /// </summary>
        /// <param name="actor">The Sim to teleport.</param>
        /// <param name="destination">The position the Sim is teleporting to</param>
        public void TeleportMeToDestination(Sim actor, Vector3 destination)
        {

            // Creates the point-teleport interaction on this machine with the actor's inherited
            // priority. Its definition builds TeleportToPointDestination instances, so the cast
            // yields that type.
            TeleportToPointDestination teleportToDestination = RoutineMachine.TeleportToPointDestination.Singleton.CreateInstance((IGameObject)this, actor, actor.InheritedPriority(), false, true) as TeleportToPointDestination;
            teleportToDestination.Destination = destination;
            // Stores the lot under the point in mTargetLot. The upgraded-or-lucky branch of
            // TeleportToPointDestination.PreTeleport keeps this value as the target lot.
            teleportToDestination.mTargetLot = LotManager.GetLotAtPoint(teleportToDestination.Destination);
            actor.InteractionQueue.PushAsContinuation(teleportToDestination, true);
        }

        /// <summary>
        /// Starts up particle effects.
        /// </summary>
        public void StartPortalTeleportVisualEffects(Sim actor)
        {
            // Takes an actor but creates no effect of its own; it only runs UpdateVisualEffect.
            UpdateVisualEffect();
        }

        /// <summary>
        /// Shut the particle effects.
        /// </summary>
        public void StopPortalTeleportVisualEffects()
        {
            // The stop methods share one pattern: Stop, Dispose, then null the field. The matching
            // start method checks for null, so it can create a fresh effect next time.
            if (mVisualEffectPortalTeleport != null)
            {
                mVisualEffectPortalTeleport.Stop();
                mVisualEffectPortalTeleport.Dispose();
                mVisualEffectPortalTeleport = null;
            }

            UpdateVisualEffect();
        }

        /// <summary>
        /// Start overstimulated audio and visual effects.
        /// </summary>
        public void StartDreamscapeEffects()
        {
            // Start the visual effect
            if (mVisualEffectDreamscape == null)
            {
                // Created only while the field is null, so repeated calls during one visit do not
                // stack effects. It uses the same slot as the broken effect.
                mVisualEffectDreamscape = VisualEffect.Create("store_routineMachine_glitch");
                mVisualEffectDreamscape.ParentTo(this, 831137836u);
                mVisualEffectDreamscape.Start();
            }

            // Start the audio effect
            if (mDreamscapeMusicHandle == null)
            {
                // The sound is bound to this object's id and loops until StopDreamscapeEffects or
                // Dispose stops it.
                mDreamscapeMusicHandle = new ObjectSound(base.ObjectId, "rmachine_dreamscape");
                mDreamscapeMusicHandle.StartLoop();
            }

            UpdateVisualEffect();
        }

        /// <summary>
        /// Shut the overstimulation audio and visual effect.
        /// </summary>
        public void StopDreamscapeEffects()
        {
            // Stop the visual effect
            if (mVisualEffectDreamscape != null)
            {
                mVisualEffectDreamscape.Stop();
                mVisualEffectDreamscape.Dispose();
                mVisualEffectDreamscape = null;
            }

            // Stop the audio effect
            if (mDreamscapeMusicHandle != null)
            {
                mDreamscapeMusicHandle.Stop();
                mDreamscapeMusicHandle.Dispose();
                mDreamscapeMusicHandle = null;
            }

            UpdateVisualEffect();
        }

        /// <summary>
        /// Starts the shower loop once. It is driven by the one-shot handler for animation event
        /// 1001, which TeleportBase.Run registers before the hygiene animation.
        /// </summary>
        public void StartShowerAudio()
        {
            if (mShowerAudioHandle == null)
            {
                mShowerAudioHandle = new ObjectSound(base.ObjectId, "rmachine_shower_appear_lp");
                mShowerAudioHandle.StartLoop();
            }
        }

        /// <summary>
        /// Called by the handler for event 1002, and again by Dispose in case the loop is still
        /// running then.
        /// </summary>
        public void StopShowerAudio()
        {
            if (mShowerAudioHandle != null)
            {
                mShowerAudioHandle.Stop();
                mShowerAudioHandle.Dispose();
                mShowerAudioHandle = null;
            }
        }

        /// <summary>
        /// Stars the music and chains.  Also, speakers light up.
        /// </summary>
        public void StartSpeakerEffects()
        {
            // Start the visual effect
            for (int i = 0; i < mNumSpeakers; i++)
            {
                // Speaker i is parented to slot 831137832u + i, so indexes 0 to 3 use four
                // consecutive slots. An index that already holds an effect is left running.
                if (mVisualEffectSpeakerUpgrade[i] == null)
                {
                    mVisualEffectSpeakerUpgrade[i] = VisualEffect.Create("store_routineMachine_speaker");
                    mVisualEffectSpeakerUpgrade[i].ParentTo(this, 831137832u + (uint)i);
                    mVisualEffectSpeakerUpgrade[i].Start();
                }
            }

            // Start the audio effect
            if (mSpeakerUpgradeMusicHandle == null)
            {
                // The music starts after the lights and, like them, only once. The hunger, bladder
                // and hygiene stages may each call this method, but they all share the one loop.
                mSpeakerUpgradeMusicHandle = new ObjectSound(base.ObjectId, "rmachine_futuristic_song");
                mSpeakerUpgradeMusicHandle.StartLoop();
            }
            UpdateVisualEffect();
        }

        /// <summary>
        /// Stops the music and lights from the speakers.
        /// </summary>
        public void StopSpeakerEffects()
        {
            // Stop the visual effect
            for (int i = 0; i < mNumSpeakers; i++)
            {
                // Clears each slot separately, so a partly started set is fully stopped.
                if (mVisualEffectSpeakerUpgrade[i] != null)
                {
                    mVisualEffectSpeakerUpgrade[i].Stop();
                    mVisualEffectSpeakerUpgrade[i].Dispose();
                    mVisualEffectSpeakerUpgrade[i] = null;
                }
            }

            // Stop the audio effect
            if (mSpeakerUpgradeMusicHandle != null)
            {
                mSpeakerUpgradeMusicHandle.Stop();
                mSpeakerUpgradeMusicHandle.Dispose();
                mSpeakerUpgradeMusicHandle = null;
            }


            UpdateVisualEffect();
        }

        /// <summary>
        /// Begin FX at the portal after transporting.
        /// </summary>
        public void StartPortalReturnVisualEffects(IGameObject actor)
        {
            // Receives the hidden jig object from Teleport but only refreshes the indicator
            // through UpdateVisualEffect.
            UpdateVisualEffect();
        }

        /// <summary>
        /// Shut the FX after transporting.
        /// </summary>
        public void StopPortalReturnVisualEffects()
        {
            if (mVisualEffectPortalOut != null)
            {
                mVisualEffectPortalOut.Stop();
                mVisualEffectPortalOut.Dispose();
                mVisualEffectPortalOut = null;
            }

            UpdateVisualEffect();
        }

        /// <summary>
        /// Start the particle effects and chains.
        /// </summary>
        public void StartBrokenVisualEffects()
        {
            // Start the visual effect
            if (mVisualEffectBroken == null)
            {
                // Called from the repair component's OnBroken. Creating the effect only while the
                // field is null keeps a single effect however often breakage is reported.
                mVisualEffectBroken = VisualEffect.Create("store_routineMachine_broken");
                mVisualEffectBroken.ParentTo(this, 831137836u);
                mVisualEffectBroken.Start();
            }

            UpdateVisualEffect();
        }

        /// <summary>
        /// Shut the particle effects.
        /// </summary>
        public void StopBrokenVisualEffects()
        {
            // Stop the visual effect
            if (mVisualEffectBroken != null)
            {
                // Also called directly from Repair.Run after a successful fix, besides OnRepaired
                // and Dispose.
                mVisualEffectBroken.Stop();
                mVisualEffectBroken.Dispose();
                mVisualEffectBroken = null;
            }

            UpdateVisualEffect();
        }

        //--------------------------------------
        // Lights indicator for numerous states
        //--------------------------------------

        private void StopIndicatorVisualEffects()
        {
            // Used by UpdateVisualEffect and Dispose; it does nothing when no indicator is set.
            if (mVisualEffectIndicator != null)
            {
                mVisualEffectIndicator.Stop();
                mVisualEffectIndicator.Dispose();
                mVisualEffectIndicator = null;
            }

        }

        /// <summary>
        /// Runs at the end of every start and stop method. It first stops and disposes the
        /// indicator through StopIndicatorVisualEffects, then checks the field before reparenting
        /// it to its slot and starting it.
        /// </summary>
        private void UpdateVisualEffect()
        {
            StopIndicatorVisualEffects();

            if (mVisualEffectIndicator != null)
            {
                mVisualEffectIndicator.ParentTo(this, 831137837u);
                mVisualEffectIndicator.Start();
            }
        }

        /// <summary>
        /// Helper function for moving a Sim, checking for problems.
        /// </summary>
        bool Teleport(Sim actor, IGameObject destinationObject)
        {
            // Uses the object's position as the target point. Work, school, shop and gym
            // destinations all go through this overload.
            return this.Teleport(actor, destinationObject.Position);
        }
        /// <summary>
        /// Helper function for moving a Sim, checking for problems.
        /// </summary>
        bool Teleport(Sim actor, Vector3 destinationPoint)
        {
            // Check to see if they are normally able to route to that point.
            // If they are not able to route, it may be a point outside of their 
            // lot (on a neighbor's property, or the middle of a pond for example),
            // therefore they would just get stuck there.  
            // We are going to cancel this interaction in such cases
            Vector3 expectedLocation = this.TeleportAsExpected(actor, destinationPoint);
            // Returns true only after the Sim has been moved. The requested point is first moved
            // to a good nearby location, and the lot is taken at that adjusted point rather than
            // the requested one. The point is rejected if it lies on another non-world lot the Sim
            // cannot route on, or in a pond on the Sim's home lot.
            Lot destinationLot = LotManager.GetLotAtPoint(expectedLocation);
            
            // If the sim is not going to his house, make sure the sim can expectedLocation sim is trying to exit at to their home lot..
            if (destinationLot != actor.LotHome)
            {
                // The world lot skips the routability test. A point on any other lot that
                // IsPointInLotSafelyRoutable refuses returns false before any effect starts.
                if (!destinationLot.IsWorldLot && !actor.IsPointInLotSafelyRoutable(destinationLot, expectedLocation))
                {
                    return false;
                }
            }
            else
            {
                // Sim is going to their home lot, check if they don't fall in the pool.
                TerrainType expectedTerrain = World.GetTerrainType(expectedLocation);
                // On the home lot only the terrain is checked, so a point whose good location
                // falls in a pond returns false.
                if (expectedTerrain == TerrainType.Pond)
                {
                    return false;
                }
            }

            // Succeeded in routing to a point.  Teleport!
            if (expectedLocation != Vector3.Zero && expectedLocation != Vector3.Invalid)
            {
                // Done Pre-transport setup
                // Setup FX
                IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");            
                // A hidden one-person jig marks the arrival point for
                // StartPortalReturnVisualEffects; only its model is hidden.
                gameObject.AddToWorld();
                gameObject.SetPosition(expectedLocation);
                gameObject.SetHiddenFlags(HiddenFlags.Model);
                // The finally block destroys the jig even if the teleport or the sleep throws, so
                // no marker object is left in the world.
                try
                {
                    StartPortalReturnVisualEffects(gameObject);
                    Terrain.Teleport(actor, expectedLocation, Vector3.Invalid, this, actor.IsActiveSim,false,false,false,false);

                    // Give 2 seconds for FX.
                    Simulator.Sleep((uint)SimClock.ConvertToTicks(2f, TimeUnit.Minutes));
                    // The sleep above converts two game minutes to simulator ticks, so the return
                    // effects stop that long after the move.
                    StopPortalReturnVisualEffects();
                }
                finally
                {
                    gameObject.Destroy();
                }

                // Machine can break when teleporting
                if (!this.Repairable.Broken)
                    this.Repairable.UpdateBreakage(actor);
                // Breakage is rolled only after a completed move and only when the machine is not
                // already broken. The call still returns true even if that roll has just broken
                // the machine.
                return true;
            }

            // Reached when the adjusted point is Vector3.Zero or Vector3.Invalid, for example when
            // TeleportAsExpected was handed Invalid.
            return false;
        }

        /// <summary>
        /// Helper function for moving a Sim to location on side of object that they'd expect.
        ///  In some cases, we instead need to go to a side of a rabbit hole where they'd be in range of the interaction.  This is very slow though.
        /// </summary>
        Vector3 TeleportAsExpected(Sim actor, Vector3 destinationPoint)
        {
            // An Invalid request is passed through unchanged, and Teleport's final check rejects
            // Invalid.
            if (destinationPoint != Vector3.Invalid)
            {
                // Start where they ought to be
                Vector3 startingPoint;
                Vector3 outsideOfLotProjection;
                // FindGoodLocation starts from the requested point and writes the position used as
                // the result; its second output is ignored.
                GlobalFunctions.FindGoodLocation(actor, new World.FindGoodLocationParams(destinationPoint), out startingPoint, out outsideOfLotProjection);
                return startingPoint;
            }
            return Vector3.Invalid;
        }

        // ---------------

        private class ShowerPrivacySituation : GenericPrivacySituation
        {
            /// <summary>
            /// Set by TeleportBase.Run right after it enters its state machine. Until then
            /// ReactToIntruder leaves the participant's interaction running.
            /// </summary>
            internal StateMachineClient StateMachine;

            private ShowerPrivacySituation()
            {
            }

            /// <summary>
            /// The situation covers the lot the showering Sim is on and lists only that Sim as a
            /// participant.
            /// </summary>
            public ShowerPrivacySituation(InteractionInstance takeShowerInteraction)
                : base(takeShowerInteraction.InstanceActor.LotCurrent, new Sim[]
				{
					takeShowerInteraction.InstanceActor
				})
            {
            }

            public override bool OtherSimCanIgnorePrivacy(Sim sim)
            {
                // An intruder may ignore privacy if the base rules allow it, or if the sync target
                // can ignore normal privacy situations with that Sim.
                return base.OtherSimCanIgnorePrivacy(sim) || base.SyncTarget.CanIgnoreNormalPrivacySituationsWith(sim);
            }

            public override void ReactToIntruder(Sim participant, Sim intruder)
            {
                // Once the machine animation is running, an intruder cancels the participant's
                // interaction with CanceledByScript before the base reaction runs.
                if (StateMachine != null)
                {
                    participant.AddExitReason(ExitReason.CanceledByScript);
                }

                base.ReactToIntruder(participant, intruder);
            }
        }

        // ---------------

        private abstract class TeleportBase : Interaction<Sim, RoutineMachine>, IOutfitChangeInteraction, IInteractionInstance
        {
            /// <summary>
            /// Backing field for the SwitchOutfitHelper property. It is separate from OutfitHelper,
            /// which Run and SwitchToNakedClothing use.
            /// </summary>
            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            /// <summary>
            /// Created in ConfigureInteraction and started in Run after PreTeleport succeeds;
            /// Cleanup disposes it and sets it to null.
            /// </summary>
            public Sim.SwitchOutfitHelper OutfitHelper;
            /// <summary>
            /// Lot that GetTargetLot reports. Run overwrites it through PreTeleport's out argument,
            /// and the point-teleport override assigns it to itself to keep the earlier value.
            /// </summary>
            public Lot mTargetLot;

            private ShowerPrivacySituation mSituation;
            /// <summary>
            /// Length of the next dreamscape wait, drawn between the explore minimum and maximum (3
            /// and 10 by default). RunDreamscape redraws it before each stage.
            /// </summary>
            private float mTimeUntilEvent = RandomUtil.GetFloat(RoutineMachine.TeleportBase.kExploreMinBetweenEvents, RoutineMachine.TeleportBase.kExploreMaxBetweenEvents);

            /// <summary>
            /// Duration passed to LerpToFill for hunger; the bladder and hygiene tunables below
            /// play the same role for their needs.
            /// </summary>
            [Tunable, TunableComment("Max time to refill this motive.  GPE Default: 5")]
            private static float kChangeHungerTime = 5;
            [Tunable, TunableComment("Max time to refill this motive.  GPE Default: 5")]
            private static float kChangeBladderTime = 5;
            [Tunable, TunableComment("Max time to refill this motive.  GPE Default: 10")]
            private static float kChangeHygieneTime = 10;
            /// <summary>
            /// A need is refilled only when it is below both its maximum and this threshold. With
            /// 50, hunger at 30 is refilled and hunger at 60 is skipped.
            /// </summary>
            [Tunable, TunableComment("Below this value, fix their hunger.  GPE Default: 50")]
            private static float kThresholdHunger = 50;
            [Tunable, TunableComment("Below this value, fix their bladder. GPE Default: 50")]
            private static float kThresholdBladder = 50;
            [Tunable, TunableComment("Below this value, fix their hygiene.  GPE default: 50")]
            private static float kThresholdHygiene = 50;

            /// <summary>
            /// The "tired" animation parameter is true while the clock is between kSleepyTimeStart
            /// and kSleepyTimeEnd, which is 3 to 8 by default.
            /// </summary>
            [Tunable, TunableComment("Starting time where sim plays yawn animation. GPE Default 3 (3:00 am)")]
            private static float kSleepyTimeStart = 3;
            [Tunable, TunableComment("Ending time where sim plays yawn animation.  GPE Default 8 (8:00 am)")]
            private static float kSleepyTimeEnd = 8;
            /// <summary>
            /// Energy strictly below this sends the Sim through the dreamscape before the teleport.
            /// With -20, energy of -30 triggers it and energy of exactly -20 does not.
            /// </summary>
            [Tunable, TunableComment("Minimum energy motive to teleport successfully.  Below this goes to Dreamscape.  GPE default: -20")]
            private static float kMinEnergyToTeleport = -20;

            /// <summary>
            /// Added to Fun on every callback of the need-refill loops while the speakers upgrade
            /// is current.
            /// </summary>
            [Tunable, TunableComment("Speaker Fun per minute")]
            private static float kSpeakerFun = 3;

            [Tunable, TunableComment("Minimum time between explore events, in minutes")]
            private static float kExploreMinBetweenEvents = 3;
            [Tunable, TunableComment("Maximum time between explore events")]
            private static float kExploreMaxBetweenEvents = 10;
            /// <summary>
            /// Event numbers 1 to kNumExploreEvents become suffixes on the explore string keys.
            /// RunDreamscape reads the first two entries of the shuffled list, so the second skill
            /// check needs a value of at least 2.
            /// </summary>
            [Tunable, TunableComment("Number of explore event sets.  IMPORTANT: verify that all HAL string sets are included in the package.")]
            private static int kNumExploreEvents = 5;
            /// <summary>
            /// Level the chosen skill must reach in the first check; the second check uses
            /// kSkillCheck2Required.
            /// </summary>
            [Tunable, TunableComment("Minimum skill level to pass this skill check.  GPE Default: 3")]
            private static int kSkillCheck1Required = 3;
            [Tunable, TunableComment("Minimum skill level of athletic or logic skill to pass this skill check.  GPE Default: 5")]
            private static int kSkillCheck2Required = 5;
            /// <summary>
            /// Percent chance that a check fails before any skill is looked at. A strong negative
            /// mood also fails the check at this same step.
            /// </summary>
            [Tunable, TunableComment("Percent chance that a skill check will fail from random chance.  GPE default: 10")]
            private static float kChanceOfExploreRandomFailure = 10;
            /// <summary>
            /// Percent chance that GetRareItem returns a gnome rather than a gem.
            /// </summary>
            [Tunable, TunableComment("Chance of getting a gnome when getting all skill checks correct")]
            private static float kChanceOfExploreAwesomeGnome = 20;
            /// <summary>
            /// Total energy granted for a passed check, added in five equal steps of
            /// kDreamscapeEnergyBoost / 5.
            /// </summary>
            [Tunable, TunableComment("ENergy granted from passing a Dreamscape test")]
            private static float kDreamscapeEnergyBoost = 50;

            /// <summary>
            /// GetRareItem's gems cost at least this much, while GetRandomItem's gem case uses the
            /// same value as its upper bound.
            /// </summary>
            [Tunable, TunableComment("Value (minimum) of rare gem found in routine machine dreamscape.  GPE Default: 200")]
            private static float kRewardRareGemMinCost = 200;

            /// <summary>
            /// Parallel to kGnomeProductVersions: entry i of one array pairs with entry i of the
            /// other, so both arrays have to keep the same length and order.
            /// </summary>
            [Tunable, TunableComment("List of gnomes to randomly select from.")]
            private static string[] kGnomeList = new string[] { "GardenGnome", "MagicGnome", "MagicGnomeEypt", "MagicGnomeChina"
                , "MagicGnomeFrance" , "MagicGnomeInventor", "MagicGnomeSculptor", "MagicGnomeCelebrity"} ;

            [Tunable, TunableComment("List of product versions of those gnomes.")]
            private static ProductVersion[] kGnomeProductVersions = new ProductVersion[] { ProductVersion.BaseGame, ProductVersion.BaseGame
                ,ProductVersion.EP1, ProductVersion.EP1, ProductVersion.EP1
                ,ProductVersion.EP2, ProductVersion.EP2, ProductVersion.EP3};

            /// <summary>
            /// Moves the Sim to the destination chosen by PreTeleport and queues any follow-up
            /// interaction; the return value tells Run whether the visit succeeded.
            /// </summary>
            protected abstract bool DoTeleport(IGameObject gameObject);

            /// <summary>
            /// The setter disposes the previous helper before replacing it. Assigning the helper
            /// already held does nothing.
            /// </summary>
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper != value)
                    {
                        if (this.mSwitchOutfitHelper != null)
                        {
                            this.mSwitchOutfitHelper.Dispose();
                        }
                        this.mSwitchOutfitHelper = value;
                    }
                }
            }

            /// <summary>
            /// Clothing reason used after the need stages to pick the outfit to change into.
            /// Subclasses override it for work, school or the gym.
            /// </summary>
            public virtual Sim.ClothesChangeReason NewClothesStyle
            {
                get
                {
                    return Sim.ClothesChangeReason.Undressing;
                }
            }

            public override void ConfigureInteraction()
            {
                // The helper forces a change into sleepwear. It is created here so that Run can
                // start it and SwitchToNakedClothing can wait on it.
                this.OutfitHelper = new Sim.SwitchOutfitHelper(base.Actor, Sim.ClothesChangeReason.Force, OutfitCategories.Sleepwear);
                base.ConfigureInteraction();
            }

            public override Lot GetTargetLot()
            {
                // With no target lot the world lot is returned, so the interaction always reports
                // some lot.
                return this.mTargetLot ?? LotManager.GetWorldLot();
            }

            /// <summary>
            /// Runs the shared machine sequence: checks, destination choice, then either the
            /// broken-machine shock path or the full visit with need refills, an optional
            /// dreamscape and the teleport itself. It returns false when a check fails or the
            /// machine is broken or charred, and otherwise the DoTeleport result once the visit
            /// reaches it.
            /// </summary>
            protected override bool Run()
            {

                if (base.Actor.CaregiverCheck() == false)
                    return false;


                // Check that no one is carrying anyone
                if ((base.Actor.CarryingChildPosture != null) || (base.Actor.CarryingPetPosture != null))
                {
                    // A Sim carrying a child or a pet ends the interaction with nothing changed.
                    return false;
                }


                // Pre-transport setup
                IGameObject destinationObject;
                // The subclass fills in destinationObject and mTargetLot. The field is passed as
                // the out argument, so the override's assignment lands directly in it. A false
                // result, such as no store being chosen, ends the run before any outfit change or
                // animation.
                bool succeeded = PreTeleport(out destinationObject, out mTargetLot);
                if (!succeeded)
                    return false;
                // Starts preparing the sleepwear outfit now, so it is ready when
                // SwitchToNakedClothing waits on it.
                OutfitHelper.Start();

                // A broken or charred machine still takes the Sim in, but only shocks them;
                // succeeded is forced to false below, so the teleport never runs on this path.
                if (Target.Repairable.Broken || Target.Charred)
                {
                    if (base.Actor.RouteToSlotAndCheckInUse(Target, kRoutingSlot))
                    {
                        // Entry
                        base.StandardEntry();
                        base.EnterStateMachine("routinemachine_store", "EnterGetReady", "x", "routinemachine");
                        mCurrentStateMachine.SetParameter("tired", SimClock.IsTimeBetweenTimes(kSleepyTimeStart, kSleepyTimeEnd));
                        base.AnimateSim("GetInMachine");

                        // Portal out
                        Target.StartPortalTeleportVisualEffects(Actor);
                        base.AnimateSim("DropThroughPortal");

                        // Dreamscape Zone
                        BeginCommodityUpdates();
                        {
                            //Overstimulated effects
                            base.AnimateSim("InsideDreamscape");
                            Target.Repairable.UpdateBreakage(100, base.Actor);

                            // Outcome: robot; shocked.
                            // Outcome: already singed or afraid of fire; dies.
                            if (base.Actor.SimDescription.IsRobot)
                            {
                                // Robots only gain Shocked. A Sim already Singed or with
                                // FearOfFire is killed by electrocution, and any other Sim becomes
                                // Singed.
                                base.Actor.BuffManager.AddElement(BuffNames.Shocked, Origin.FromObject);
                            }
                            else if (base.Actor.BuffManager.HasElement(BuffNames.Singed)
                                || base.Actor.TraitManager.HasElement(TraitNames.FearOfFire))
                            {
                                base.Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                            }
                            else
                            {
                                // Outcome normal; become singed
                                BuffSinged.SingeViaInteraction(this, Origin.None);
                                base.Actor.BuffManager.AddElement(BuffNames.Singed, Origin.None);
                            }
                            // Every branch, death included, reports the shock to FireManager.
                            FireManager.SimShockedBy(base.Actor, Target);

                            // Portal in
                            base.AnimateSim("ReturnFromDreamscape");
                            base.AnimateSim("ExitDreamscape");

                        }
                        base.EndCommodityUpdates(false);

                        // Exit standard
                        base.StandardExit();

                    }
                    // Set whether or not the routing above succeeded, so the broken path always
                    // returns false.
                    succeeded = false;
                }

                if (succeeded)
                {
                    if (base.Actor.RouteToSlotAndCheckInUse(Target, kRoutingSlot))
                    {
                        // Optional animations - privacy state
                        bool shower = false;

                        // Try to setup the situation
                        mSituation = new ShowerPrivacySituation(this);
                        // If the privacy situation cannot start, the run ends before the Sim
                        // enters the machine.
                        if (mSituation.Start() == false)
                            return false;

                        // Check slot in use
                        if (base.Actor.RouteToSlotAndCheckInUse(Target, kRoutingSlot) == false)
                        {
                            // The situation just started is exited and nulled, so Cleanup does not
                            // exit it a second time.
                            mSituation.Exit();
                            mSituation = null;
                            return false;
                        }

                        // Entry
                        bool inAirIdle = false;

                        // From here the player cannot cancel the interaction; a privacy intruder
                        // can still end it through ReactToIntruder.
                        CancellableByPlayer = false;

                        base.StandardEntry();
                        base.EnterStateMachine("routinemachine_store", "EnterGetReady", "x", "routinemachine");
                        mCurrentStateMachine.SetParameter("tired", SimClock.IsTimeBetweenTimes(kSleepyTimeStart, kSleepyTimeEnd));
                        // Handing the state machine to the situation is what arms its intruder
                        // reaction.
                        mSituation.StateMachine = mCurrentStateMachine;
                        base.AnimateSim("GetInMachine");

                        // ------------------
                        // Optional behaviors
                        // ------------------

                        // Satisfy hunger (first)
                        if ((base.Actor.Motives.HasMotive(CommodityKind.Hunger))
                            && (base.Actor.Motives.GetValue(CommodityKind.Hunger) < base.Actor.Motives.GetMax(CommodityKind.Hunger))
                            && (base.Actor.Motives.GetValue(CommodityKind.Hunger) < kThresholdHunger))
                        {
                            // Start speakers
                            if (this.Target.Upgradable.CurrentUpgrade == Upgrade.AddSpeakersUpgrade)
                            {
                                // Each of the three need stages starts the speaker lights and
                                // music when the speakers upgrade is current. If an earlier stage
                                // already started them, StartSpeakerEffects adds nothing new.
                                this.Target.StartSpeakerEffects();
                            }

                            // inAirIdle records whether the Sim has entered the in-air idle. Only
                            // the first stage that runs plays that transition, and the flag is
                            // later passed to the state machine before the clothing change.
                            if (inAirIdle == false)
                            {
                                inAirIdle = true;
                                base.AnimateSim("InAirIdle");
                            }

                            // Satisfy hunger
                            base.AnimateSim("SatisfyHunger");
                            // LerpToFill moves hunger toward full over kChangeHungerTime. The loop
                            // below runs until SatisfyHungerDelegate sees the maximum and adds
                            // Finished.
                            base.Actor.Motives.LerpToFill(this, CommodityKind.Hunger, kChangeHungerTime);
                            // Clearing exit reasons before the loop stops a leftover reason from
                            // ending it at once. Clearing them afterwards stops the delegate's
                            // Finished from cutting short the next stage.
                            Actor.ClearExitReasons();
                            this.DoLoop(ExitReason.Default, SatisfyHungerDelegate, mCurrentStateMachine);

                            Actor.ClearExitReasons();

                            // Returns to the in-air idle so the next stage, or the clothing
                            // change, starts from the same pose.
                            base.AnimateSim("InAirIdle");
                        }

                        // Satisfy bladder
                        if ((base.Actor.Motives.HasMotive(CommodityKind.Bladder))
                            && (base.Actor.Motives.GetValue(CommodityKind.Bladder) < base.Actor.Motives.GetMax(CommodityKind.Bladder))
                            && (base.Actor.Motives.GetValue(CommodityKind.Bladder) < kThresholdBladder))
                        {
                            // Start speakers
                            if (this.Target.Upgradable.CurrentUpgrade == Upgrade.AddSpeakersUpgrade)
                            {
                                this.Target.StartSpeakerEffects();
                            }

                            if (inAirIdle == false)
                            {
                                inAirIdle = true;
                                base.AnimateSim("InAirIdle");
                            }

                            // Satisfy bladder
                            base.Actor.EnableCensor(Sim.CensorType.LowerBody);
                            base.AnimateSim("SatisfyBladder");
                            // Same fill-and-loop pattern as the hunger stage, ended by
                            // SatisfyBladderDelegate.
                            base.Actor.Motives.LerpToFill(this, CommodityKind.Bladder, kChangeBladderTime);
                            Actor.ClearExitReasons();
                            this.DoLoop(ExitReason.Default, SatisfyBladderDelegate, mCurrentStateMachine);

                            Actor.ClearExitReasons();

                            base.AnimateSim("InAirIdle");
                        }

                        // Satisfy hygiene
                        if ((base.Actor.Motives.HasMotive(CommodityKind.Hygiene))
                            && (base.Actor.Motives.GetValue(CommodityKind.Hygiene) < base.Actor.Motives.GetMax(CommodityKind.Hygiene))
                            && (base.Actor.Motives.GetValue(CommodityKind.Hygiene) < kThresholdHygiene))
                        {
                            // Start speakers
                            if (this.Target.Upgradable.CurrentUpgrade == Upgrade.AddSpeakersUpgrade)
                            {
                                this.Target.StartSpeakerEffects();
                            }

                            if (inAirIdle == false)
                            {
                                inAirIdle = true;
                                base.AnimateSim("InAirIdle");
                            }

                            // One-shot handlers for animation events 1001 and 1002 start and stop
                            // the shower audio while the hygiene animation plays.
                            base.AddSynchronousOneShotScriptEventHandler(1001u, ShowerStartEvent);
                            base.AddSynchronousOneShotScriptEventHandler(1002u, ShowerEndEvent);

                            // Naked for the shower
                            OutfitCategories outfitIndex = OutfitCategories.Naked;
                            // Sims with the ScottishSim trait shower in swimwear and get no
                            // full-height censor. All other Sims change to the naked outfit and
                            // are fully censored.
                            if (base.Actor.TraitManager.HasElement(TraitNames.ScottishSim))
                            {
                                outfitIndex = OutfitCategories.Swimwear;
                            }
                            else
                            {
                                base.Actor.EnableCensor(Sim.CensorType.FullHeight);
                            }

                            // A separate helper from OutfitHelper. It is started, waited on and
                            // applied in place, and the using block disposes it.
                            using (Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(base.Actor, Sim.ClothesChangeReason.GoingToBathe, outfitIndex, false))
                            {
                                switchOutfitHelper.Start();
                                switchOutfitHelper.Wait(false);
                                switchOutfitHelper.ChangeOutfit();
                            }
                            // Records that the Sim changed out of their clothes. This makes the
                            // clothing change below run even when GetOutfitForClothingChange
                            // returns false.
                            shower = true;

                            // Satisfy hygiene
                            base.AnimateSim("SatisfyHygenie");
                            base.Actor.Motives.LerpToFill(this, CommodityKind.Hygiene, kChangeHygieneTime);
                            Actor.ClearExitReasons();
                            this.DoLoop(ExitReason.Default, SatisfyHygieneDelegate, mCurrentStateMachine);

                            Actor.ClearExitReasons();

                            base.AnimateSim("InAirIdle");

                            // Change buffs associated with hygeniese
                            BuffManager bman = base.Actor.BuffManager;
                            // After washing, Singed, Shocked and RanThroughRoutineMachine are
                            // removed, and a mummy Sim then gains UVBlocked.
                            bman.RemoveElement(BuffNames.Singed);
                            bman.RemoveElement(BuffNames.Shocked);
                            bman.RemoveElement(BuffNames.RanThroughRoutineMachine);
                            if ((this.Actor.SimDescription.IsMummy))
                            {
                                bman.AddElement(BuffNames.UVBlocked, Origin.FromSingedByRoutineMachine);
                            }
                            // Smell check.
                            if (Actor.HasTrait(TraitNames.Underwear))
                            {
                                // Sims with the Underwear trait play a wilt reaction aimed at the
                                // machine, running at the same time as it.
                                Actor.PlayReaction(ReactionTypes.Wilt, Target, ReactionSpeed.ImmediateAndParallel);
                            }
                        }

                        // put back into previous clothing
                        OutfitCategories outfit;

                        // Changes clothes when an outfit exists for NewClothesStyle, or when the
                        // shower stage changed the Sim's outfit.
                        if (base.Actor.GetOutfitForClothingChange(NewClothesStyle, out outfit) || shower)
                        {
                            mCurrentStateMachine.SetParameter("inAirIdle", inAirIdle);
                            base.AnimateSim("PrepareToChangeClothes");
                            using (Sim.SwitchOutfitHelper switchOutfitHelper = new Sim.SwitchOutfitHelper(base.Actor, Sim.ClothesChangeReason.Force, outfit))
                            {
                                switchOutfitHelper.Start();
                                switchOutfitHelper.Wait(false);
                                switchOutfitHelper.ChangeOutfit();
                            }
                        }

                        // Secondary FX
                        base.Actor.AutoEnableCensor();

                        // Portal in
                        base.AddSynchronousOneShotScriptEventHandler(100u, TeleportOutEvent);
                        // Event 100 during this animation fades the Sim out. The later
                        // BeTeleported animation reuses id 100 in a second state machine to fade
                        // them back in.
                        base.AnimateSim("DropThroughPortal");
                        // Stopped whether or not the speakers ever started. With nothing running,
                        // the per-slot null checks leave only the UpdateVisualEffect call.
                        Target.StopSpeakerEffects();
                        // The situation ends once the Sim drops through, and is nulled so that the
                        // final check and Cleanup skip it.
                        if (mSituation != null)
                        {
                            mSituation.Exit();
                            mSituation = null;
                        }

                        // Overstimulation
                        if (base.Actor.Motives.GetValue(CommodityKind.Energy) < kMinEnergyToTeleport)
                        {
                            // A Sim below kMinEnergyToTeleport gets the glitch effect and music, a
                            // breakage update called with 100, and the dreamscape. The effects are
                            // stopped again before the teleport.
                            Target.StartDreamscapeEffects();
                            Target.Repairable.UpdateBreakage(100, base.Actor);

                            // Dreamscape Zone
                            RunDreamscape();

                            // Secondary FX
                            Target.StopDreamscapeEffects();

                        }

                        // Teleport
                        succeeded = DoTeleport(destinationObject);

                        // Portal out
                        base.AnimateSim("ExitGetReady");
                        // By this point DoTeleport has already returned. A second state machine
                        // plays the arrival, and its event 100 fades the Sim back in.
                        base.EnterStateMachine("routinemachine_store", "EnterBeTeleported", "x", "routinemachine");
                        base.AddSynchronousOneShotScriptEventHandler(100u, TeleportBackEvent);
                        base.AnimateSim("BeTeleported");
                        base.AnimateSim("ExitBeTeleported");

                        // Exit standard
                        base.StandardExit();
                    }
                }
                // Stop particle effects in port
                Target.StopPortalReturnVisualEffects();

                // Exits the situation if it is still set; the normal path has already exited and
                // nulled it.
                if (mSituation != null)
                    mSituation.Exit();
                // Either false from the broken path or the DoTeleport result from the normal path.
                return succeeded;
            }

            /// <summary>
            /// Handler for event 100 during DropThroughPortal; it does nothing when there is no
            /// actor.
            /// </summary>
            private void TeleportOutEvent(StateMachineClient smc, IEvent evt)
            {
                if (base.Actor != null)
                {
                    base.Actor.FadeOut();
                }
            }

            /// <summary>
            /// Handler for event 100 during BeTeleported, the counterpart of TeleportOutEvent.
            /// </summary>
            private void TeleportBackEvent(StateMachineClient smc, IEvent evt)
            {
                if (base.Actor != null)
                {
                    base.Actor.FadeIn(false);
                }
            }

            /// <summary>
            /// Both shower handlers check Target before touching the machine's shower sound.
            /// </summary>
            private void ShowerStartEvent(StateMachineClient smc, IEvent evt)
            {
                // Play water sound
                if (this.Target != null)
                {
                    this.Target.StartShowerAudio();
                }
            }

            private void ShowerEndEvent(StateMachineClient smc, IEvent evt)
            {
                // Stop water sound
                if (this.Target != null)
                {
                    this.Target.StopShowerAudio();
                }
            }

            /// <summary>
            /// Called by DoLoop during the hunger stage. While the speakers upgrade is current it
            /// adds kSpeakerFun to Fun, and once hunger reaches its maximum it adds Finished, which
            /// ends the loop.
            /// </summary>
            private void SatisfyHungerDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Add speaker fun per minute
                if (this.Target.UpgradableComponent.CurrentUpgrade == Upgrade.AddSpeakersUpgrade
                    && base.Actor.Motives.HasMotive(CommodityKind.Fun))
                {
                    base.Actor.Motives.ChangeValue(CommodityKind.Fun, kSpeakerFun);
                }

                if (base.Actor.Motives.IsMax(CommodityKind.Hunger))
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Same pattern as SatisfyHungerDelegate, applied to bladder.
            /// </summary>
            private void SatisfyBladderDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Add speaker fun per minute
                if (this.Target.UpgradableComponent.CurrentUpgrade == Upgrade.AddSpeakersUpgrade
                    && base.Actor.Motives.HasMotive(CommodityKind.Fun))
                {
                    base.Actor.Motives.ChangeValue(CommodityKind.Fun, kSpeakerFun);
                }

                if (base.Actor.Motives.IsMax(CommodityKind.Bladder))
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Same pattern as SatisfyHungerDelegate, applied to hygiene.
            /// </summary>
            private void SatisfyHygieneDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Add speaker fun per minute
                if (this.Target.UpgradableComponent.CurrentUpgrade == Upgrade.AddSpeakersUpgrade
                    && base.Actor.Motives.HasMotive(CommodityKind.Fun))
                {
                    base.Actor.Motives.ChangeValue(CommodityKind.Fun, kSpeakerFun);
                }

                if (base.Actor.Motives.IsMax(CommodityKind.Hygiene))
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Disposes the sleepwear helper and exits any situation that is still running, so an
            /// interrupted run does not leave the privacy situation active.
            /// </summary>
            public override void Cleanup()
            {
                if (this.OutfitHelper != null)
                {
                    this.OutfitHelper.Dispose();
                    this.OutfitHelper = null;
                }
                if (mSituation != null)
                {
                    mSituation.Exit();
                    mSituation = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Offers two of the three dream skills in a two-button dialog and returns the skill
            /// behind the answer.
            /// </summary>
            private RoutineMachine.TeleportBase.DreamscapeNode PickDreamscapeButtons(int stringNum, Sims3.Gameplay.Actors.Sim Actor)
            {
                // Logic, Athletic and Charisma are shuffled and the first two become the button
                // labels; the third skill is not offered this round.
                RoutineMachine.TeleportBase.DreamscapeNode[] testArray = new RoutineMachine.TeleportBase.DreamscapeNode[] { RoutineMachine.TeleportBase.DreamscapeNode.Logic
                    , RoutineMachine.TeleportBase.DreamscapeNode.Athletic
                    , RoutineMachine.TeleportBase.DreamscapeNode.Charisma};

                // Put them into a randomeizable list.
                List<RoutineMachine.TeleportBase.DreamscapeNode> testDataList = new List<RoutineMachine.TeleportBase.DreamscapeNode>();
                testDataList.AddRange(testArray);

                RandomUtil.RandomizeListOfObjects<RoutineMachine.TeleportBase.DreamscapeNode>(testDataList);

                // Keys combine the prefix, the skill name and the event number. For event 3 with
                // Athletic shuffled first, the question key is "ChoiceDialog3" and the first label
                // key is "ChoiceDialogAthletic3".
                string questionText = "ChoiceDialog" + stringNum;

                string stayButtonTest = "ChoiceDialog" + Enum.GetName(typeof(RoutineMachine.TeleportBase.DreamscapeNode), testDataList[0]) + stringNum;
                string goButtonTest = "ChoiceDialog" + Enum.GetName(typeof(RoutineMachine.TeleportBase.DreamscapeNode), testDataList[1]) + stringNum;
                // When TwoButtonDialog.Show returns true, the method returns testDataList[0], the
                // skill behind the first label. When Show returns false, it returns
                // testDataList[1].
                bool isButtonChoiceLeft = (!TwoButtonDialog.Show(RoutineMachine.TeleportBase.LocalizeExploreString(Actor.IsFemale, questionText, new object[] { Actor }), RoutineMachine.TeleportBase.LocalizeExploreString(Actor.IsFemale, stayButtonTest, new object[0]), RoutineMachine.TeleportBase.LocalizeExploreString(Actor.IsFemale, goButtonTest, new object[0])));

                if (isButtonChoiceLeft)
                {
                    return testDataList[1];
                }
                else
                {
                    return testDataList[0];
                }
            }

            /// <summary>
            /// Runs the dreamscape as a chain of timed waits. Each DoLoop ends once
            /// DreamscapeLoopDelegate sees the wait pass mTimeUntilEvent, and each stage runs only
            /// if its DoLoop returns true. A selectable Sim gets an intro, up to two skill checks
            /// and a reward based on how many checks passed; a non-selectable Sim waits once and
            /// gets a random item without dialogs.
            /// </summary>
            protected void RunDreamscape()
            {
                // Pick a number of test events to do
                // Each number has sets of
                // Question dialog
                // Good outcome TNS
                // Bad outcome TNS

                List<int> eventNumberList = new List<int>(kNumExploreEvents);
                int i;
                // Event numbers start at 1. With kNumExploreEvents at 5 the list is 1 to 5,
                // shuffled to, say, {4, 2, 5, 1, 3}. Check one then uses strings ending in 4 and
                // check two strings ending in 2, so no event repeats in one visit.
                for (i = 0; i < kNumExploreEvents; i++)
                {
                    eventNumberList.Add(i + 1);
                }
                RandomUtil.RandomizeListOfObjects<int>(eventNumberList);

                int currentEventNumber = 0;
                int numTestsPassed = 0;

                DreamscapeNode buttonPressed;
                IGameObject objectFound;
                IGameObject objectFound2;
                if (Actor.IsSelectable)
                {
                    // Each stage redraws the wait and clears exit reasons, so the previous stage's
                    // Finished does not end the next loop at once.
                    mTimeUntilEvent = RandomUtil.GetFloat(kExploreMinBetweenEvents, kExploreMaxBetweenEvents);
                    Actor.ClearExitReasons();
                    if (DoLoop(ExitReason.Default, DreamscapeLoopDelegate, mCurrentStateMachine))
                    {
                        // Intro text
                        Actor.ShowTNSIfSelectable(RoutineMachine.TeleportBase.LocalizeExploreString(Actor.IsFemale, "InitialProgressTNS", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId, Actor.ObjectId);
                        mTimeUntilEvent = RandomUtil.GetFloat(kExploreMinBetweenEvents, kExploreMaxBetweenEvents);
                        Actor.ClearExitReasons();

                    }

                    // Skill Check 1
                    if (DoLoop(ExitReason.Default, DreamscapeLoopDelegate, mCurrentStateMachine))
                    {
                        // Pick one of three fascinating activities
                        buttonPressed = PickDreamscapeButtons(eventNumberList[currentEventNumber], Actor);

                        mTimeUntilEvent = RandomUtil.GetFloat(kExploreMinBetweenEvents, kExploreMaxBetweenEvents);
                        Actor.ClearExitReasons();

                        // The first check needs kSkillCheck1Required in the chosen skill; passing
                        // it raises numTestsPassed to 1.
                        if (PassedSkillCheck(buttonPressed, kSkillCheck1Required, eventNumberList[currentEventNumber]))
                        {
                            numTestsPassed++;
                        }
                    }

                    // The late-progress message and the second check run only when the first check
                    // passed.
                    if (numTestsPassed == 1 &&
                        DoLoop(ExitReason.Default, DreamscapeLoopDelegate, mCurrentStateMachine))
                    {
                        // Intro text
                        Actor.ShowTNSIfSelectable(RoutineMachine.TeleportBase.LocalizeExploreString(Actor.IsFemale, "LateProgressTNS", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId, Actor.ObjectId);
                        mTimeUntilEvent = RandomUtil.GetFloat(kExploreMinBetweenEvents, kExploreMaxBetweenEvents);
                        Actor.ClearExitReasons();
                    }

                    // Skill Check 2
                    if (numTestsPassed == 1 &&
                        DoLoop(ExitReason.Default, DreamscapeLoopDelegate, mCurrentStateMachine))
                    {
                        // Moves to the second shuffled event number, so the second dialog uses a
                        // different string set.
                        currentEventNumber++;

                        buttonPressed = PickDreamscapeButtons(eventNumberList[currentEventNumber], Actor);

                        mTimeUntilEvent = RandomUtil.GetFloat(kExploreMinBetweenEvents, kExploreMaxBetweenEvents);
                        Actor.ClearExitReasons();

                        if (PassedSkillCheck(buttonPressed, kSkillCheck2Required, eventNumberList[currentEventNumber]))
                        {
                            numTestsPassed++;
                        }
                    }

                    // Skill check done; pick your reward
                    if (DoLoop(ExitReason.Default, DreamscapeLoopDelegate, mCurrentStateMachine))
                    {
                        // Clear existing moodlets
                        Actor.BuffManager.RemoveElement(BuffNames.DreamscapeGood1);
                        // All three dreamscape moodlets are removed first. Each case below adds
                        // exactly one, so the Sim ends with a single dreamscape moodlet.
                        Actor.BuffManager.RemoveElement(BuffNames.DreamscapeGood2);
                        Actor.BuffManager.RemoveElement(BuffNames.DreamscapeBad);

                        // numTestsPassed can only be 0, 1 or 2. Two passes give a rare item and
                        // DreamscapeGood2, one pass gives DreamscapeGood1 and a random item, and
                        // zero gives DreamscapeBad and no item.
                        switch (numTestsPassed)
                        {
                            case 2: // Skill Check 2 success.
                                //Rare Gem
                                {
                                    // Falls back to a random item when no rare item could be made.
                                    objectFound = GetRareItem();
                                    if (objectFound == null)
                                    {
                                        objectFound = GetRandomItem();
                                    }

                                    // An item that will not fit in the inventory is destroyed
                                    // rather than left out of the world. The found-item message is
                                    // shown only when the add succeeds.
                                    if (objectFound != null)
                                    {
                                        // Add object
                                        if (!Actor.Inventory.TryToAdd(objectFound))
                                        {
                                            // Regardless of what is returned; we cannot put the object into the inventory and have to delete it.
                                            objectFound.Destroy();
                                        }
                                        else
                                        {
                                            // show the TNS
                                            string found = LocalizeExploreString(Actor.IsFemale, "FoundItem", new object[] { Actor, objectFound.GetLocalizedName() });
                                            Actor.ShowTNSIfSelectable(found, StyledNotification.NotificationStyle.kGameMessageNegative);
                                        }
                                    }

                                    // Apply good moodlet to offset lost energy.
                                    Actor.BuffManager.AddElement(BuffNames.DreamscapeGood2, Origin.FromDreamscape);
                                    break;
                                }
                            case 1: // Skill Check 1 success, 2 check failed
                                {
                                    // Apply good moodlet to offset lost energy.
                                    Actor.BuffManager.AddElement(BuffNames.DreamscapeGood1, Origin.FromDreamscape);

                                    Actor.ShowTNSIfSelectable(LocalizeExploreString(Actor.IsFemale, "GoodMoodlet", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessageNegative);

                                    // Pick item and put it in inventory.
                                    objectFound = GetRandomItem();
                                    // A null result gets one more GetRandomItem attempt before the
                                    // case gives up.
                                    if (objectFound == null)
                                    {
                                        objectFound = GetRandomItem();
                                    }

                                    if (objectFound != null)
                                    {
                                        // Add object
                                        if (!Actor.Inventory.TryToAdd(objectFound))
                                        {
                                            // Regardless of what is returned; we cannot put the object into the inventory and have to delete it.
                                            objectFound.Destroy();
                                        }
                                        else
                                        {
                                            // show the TNS
                                            string found = LocalizeExploreString(Actor.IsFemale, "FoundItem", new object[] { Actor, objectFound.GetLocalizedName() });
                                            Actor.ShowTNSIfSelectable(found, StyledNotification.NotificationStyle.kGameMessageNegative);
                                        }
                                    }
                                    break;
                                }
                            case 0: // Skill Check 1 failed
                                {
                                    string badOutcome = LocalizeExploreString(Actor.IsFemale, "BadMoodlet", new object[] { Actor });
                                    Actor.ShowTNSIfSelectable(badOutcome, StyledNotification.NotificationStyle.kGameMessageNegative);

                                    // Apply nasty moodlet to offset lost energy.
                                    Actor.BuffManager.AddElement(BuffNames.DreamscapeBad, Origin.FromDreamscape);
                                    break;
                                }
                        }
                    }
                }
                else // Safety Reward: Sims that are not selectable still pull up a reward.
                {
                    // Non-selectable Sims get a single default wait, then a random item without
                    // any dialog or moodlet.
                    if (base.DoLoop(ExitReason.Default))
                    {
                        objectFound2 = GetRandomItem();
                        if (objectFound2 != null && !Actor.Inventory.TryToAdd(objectFound2))
                        {
                            // Should never get called hopefully.
                            objectFound2.Destroy();
                        }
                    }
                }
            }

            void DreamscapeLoopDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Ends the current dreamscape wait on the first callback where the loop's lifetime
                // is above mTimeUntilEvent; if 7 was drawn, the wait ends once mLifeTime passes 7.
                if (loopData.mLifeTime > mTimeUntilEvent)
                {
                    this.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            private static string LocalizeExploreString(bool isFemale, string name, params object[] parameters)
            {
                // Explore strings use their own prefix, so "InitialProgressTNS" becomes
                // "Store/Objects/RoutineMachine/Explore:InitialProgressTNS".
                return Localization.LocalizeString(isFemale, RoutineMachine.TeleportBase.sLocalizationExploreKey + name, parameters);
            }

            private const string sLocalizationExploreKey = "Store/Objects/RoutineMachine/Explore:";

            /// <summary>
            /// Shows one result dialog and returns whether the check passed. A random failure or a
            /// strong negative mood fails first with the GenericFail text. Next the chosen skill
            /// must reach skillLevel, and a pass grants energy.
            /// </summary>
            private bool PassedSkillCheck(RoutineMachine.TeleportBase.DreamscapeNode skill, int skillLevel, int eventNumber)
            {
                // Failed good chance from just failing
                if (RandomUtil.RandomChance(kChanceOfExploreRandomFailure) || Actor.MoodManager.IsInStrongNegativeMood)
                {
                    string choiceText1bFail1 = LocalizeExploreString(Actor.IsFemale, "ChoiceResultHeader", new object[] { Actor });
                    string bodyText1bFail1 = LocalizeExploreString(Actor.IsFemale, "GenericFail" + eventNumber, new object[] { Actor });
                    SimpleMessageDialog.Show(choiceText1bFail1, bodyText1bFail1);
                    return false;
                }

                // Logic is the default, and Charisma and Athletic replace it, so each node maps to
                // exactly one skill.
                SkillNames skillNeeded = SkillNames.Logic;
                if (skill == RoutineMachine.TeleportBase.DreamscapeNode.Charisma)
                {
                    skillNeeded = SkillNames.Charisma;
                }
                else if (skill == RoutineMachine.TeleportBase.DreamscapeNode.Athletic)
                {
                    skillNeeded = SkillNames.Athletic;
                }

                // Check skill level alone
                if (skillLevel > Actor.SkillManager.GetSkillLevel(skillNeeded))
                {
                    // Fails when the required level is above the Sim's level: with skillLevel 5, a
                    // level-4 Sim fails and a level-5 Sim passes. The text key is the skill name,
                    // "Fail" and the event number, for example "LogicFail2".
                    String choiceText1bFail2 = LocalizeExploreString(Actor.IsFemale, "ChoiceResultHeader", new object[] { Actor });
                    String bodyText1bFail2 = LocalizeExploreString(Actor.IsFemale, Enum.GetName(typeof(RoutineMachine.TeleportBase.DreamscapeNode), skill) + "Fail" + eventNumber, new object[] { Actor });
                    SimpleMessageDialog.Show(choiceText1bFail2, bodyText1bFail2);
                    return false;
                }

                // Passed
                String choiceText1bSuccess = LocalizeExploreString(Actor.IsFemale, "ChoiceResultHeader", new object[] { Actor });
                // The success key follows the same pattern, for example "CharismaSuccess4".
                String bodyText1bSuccess = LocalizeExploreString(Actor.IsFemale, Enum.GetName(typeof(RoutineMachine.TeleportBase.DreamscapeNode), skill) + "Success" + eventNumber, new object[] { Actor });
                SimpleMessageDialog.Show(choiceText1bSuccess, bodyText1bSuccess);

                // Grant energy.
                for (int i = 0; i < 5; i++)
                {
                    // Five steps of kDreamscapeEnergyBoost / 5; with 50 that is 10 per step and 50
                    // in all. Each step is skipped for a Sim without an Energy motive.
                    if (base.Actor.Motives.HasMotive(CommodityKind.Energy))
                    {
                        base.Actor.Motives.ChangeValue(CommodityKind.Energy, kDreamscapeEnergyBoost / 5);
                    }
                }

                return true;
            }


            /// <summary>
            /// Returns a gnome with kChanceOfExploreAwesomeGnome percent chance, otherwise a gem
            /// priced from kRewardRareGemMinCost upward. A FailureObject result is destroyed and
            /// null is returned.
            /// </summary>
            private IGameObject GetRareItem()
            {
                IGameObject objectFound = null;
                // Check for awesome gnome
                if (RandomUtil.RandomChance(kChanceOfExploreAwesomeGnome))
                {
                    string gnomeName = string.Empty;
                    ProductVersion productVersion = ProductVersion.BaseGame;
                    int gnomeNum;
                    // Draws gnome indexes until one's paired product version is installed, then
                    // creates that gnome for that version.
                    do
                    {
                        gnomeNum = RandomUtil.GetInt(kGnomeList.Length - 1);
                        gnomeName = kGnomeList[gnomeNum];
                        productVersion = kGnomeProductVersions[gnomeNum];
                    } while(!GameUtils.IsInstalled(productVersion));
                    

                    objectFound = GlobalFunctions.CreateObjectOutOfWorld(gnomeName, productVersion);
                } // If not, then Give them a rare gem for success!
                else
                {
                    objectFound = RockGemMetalBase.GetGemInPriceRange(kRewardRareGemMinCost, float.MaxValue, true);
                }

                if (objectFound is FailureObject)
                {
                    objectFound.Destroy();
                }
                else
                {
                    return objectFound;
                }
                return null;
            }

            /// <summary>
            /// Picks one of the first four RewardItemTypes at random and builds that item; a value
            /// the switch does not match leaves the result null. FailureObject results are
            /// destroyed and null is returned, and ingredients are marked fresh.
            /// </summary>
            private IGameObject GetRandomItem()
            {
                IGameObject objectFound = null;
                // Draws from Metal (0) up to Ingredient (3), so HighValueGem and Gnome are never
                // picked here. The cast depends on these enum members keeping their order.
                RewardItemTypes typeOfItem = (RewardItemTypes)RandomUtil.GetInt(0, (int)RewardItemTypes.Ingredient);
                switch (typeOfItem)
                {
                    case RewardItemTypes.Metal:
                        //metal; make a random rock, crystal or metal
                        objectFound = RockGemMetalBase.Make(RockGemMetalBase.GetRandomMetal(), true);
                        break;
                    case RewardItemTypes.Gem:
                        // Rare gem in a certain range
                        objectFound = RockGemMetalBase.GetGemInPriceRange(0, kRewardRareGemMinCost, true);
                        break;
                    case RewardItemTypes.Seed:
                        // Seed
                        PlantRarity itemTypes = (PlantRarity)RandomUtil.GetInt((int)PlantRarity.Common, (int)PlantRarity.Uncommon);
                        Quality itemType = (Quality)RandomUtil.GetInt((int)Quality.Normal, (int)Quality.Outstanding);
                        PlayerDisclosure itemPrivacy = (itemTypes == PlantRarity.Common) ? PlayerDisclosure.AllAccess : PlayerDisclosure.DiscoveredDontShowData;
                        objectFound = PlantHelper.CreateRandomPlantable(itemTypes, itemType, true, false, itemPrivacy);
                        break;
                    case RewardItemTypes.Ingredient:
                        // Fresh Ingredient
                        List<IngredientData> listOfRecipes = new List<IngredientData>(IngredientData.IngredientDataList.Count);
                        foreach (IngredientData listOfRecipe in IngredientData.IngredientDataList)
                        {
                            // Keeps only ingredients that are not abstract, need only the base
                            // game, have no plant name and have a model name.
                            if (!listOfRecipe.IsAbstract && listOfRecipe.RequiredDataVersion == ProductVersion.BaseGame && (string.IsNullOrEmpty(listOfRecipe.PlantName) && !string.IsNullOrEmpty(listOfRecipe.ModelName)))
                            {
                                listOfRecipes.Add(listOfRecipe);
                            }
                        }
                        objectFound = Ingredient.Create(RandomUtil.GetRandomObjectFromList(listOfRecipes));
                        break;
                }

                if (objectFound is FailureObject)
                {
                    objectFound.Destroy();
                }
                else
                {
                    if (objectFound != null)
                    {
                        Ingredient ing = objectFound as Ingredient;
                        if (ing != null)
                        {
                            // Ingredients from the dreamscape always arrive fresh.
                            ing.IsFresh = true;
                        }
                    }
                    return objectFound;
                }
                return null;
            }

            /// <summary>
            /// Default destination choice: no object and no lot, and the run always goes ahead.
            /// TeleportToWorkOrSchool uses this default and picks its destination inside DoTeleport
            /// instead.
            /// </summary>
            protected virtual bool PreTeleport(out IGameObject destinationObject, out Lot targetLot)
            {
                destinationObject = null;
                targetLot = null;
                return true;
            }
            protected TeleportBase()
            {
            }

            /// <summary>
            /// Enum.GetName turns a node into "Logic", "Athletic" or "Charisma" for the string
            /// keys, so renaming a member changes the keys it looks up.
            /// </summary>
            private enum DreamscapeNode
            {
                Logic,
                Athletic,
                Charisma
            }

            /// <summary>
            /// GetRandomItem only draws Metal through Ingredient, so renumbering those four members
            /// changes what it can return.
            /// </summary>
            private enum RewardItemTypes
            {
                Metal,
                Gem,
                Seed,
                Ingredient,
                HighValueGem,
                Gnome
            }
            /// <summary>
            /// Shared test for every teleport interaction: it is unavailable when the machine is
            /// broken or charred, or when the Sim is performing a service. Subclasses wrap it with
            /// their own destination checks.
            /// </summary>
            public class TeleportDefinitionBase<T> : InteractionDefinition<Sim, RoutineMachine, T>, Sims3.Gameplay.ActorSystems.Children.IInteractionProhibitsChildCare, InteractionDefinition where T : RoutineMachine.TeleportBase, new()
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Can't use if broken or dirty
                    if (target.Repairable.Broken || target.Charred)
                    {
                        return false;
                    }

                    // Can't use someone is using it
                    if (a.IsPerformingAService)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        // ---------------

        private sealed class TeleportToWorkOrSchool : TeleportBase
        {
            /// <summary>
            /// Delay between the teleport and the WorkEarlyBonus alarm.
            /// </summary>
            [Tunable, TunableComment("Minutes before TNS award for being early to work.  GPE default: 45")]
            private static float kEarlyNoticeDelayInMinutes = 45;
            [Tunable, TunableComment("Career bonus per hour if you teleport early but are not noticed.  GPE default: 2.5")]
            private static float kEarlyBonusIfNotNoticed = 2.5f;
            /// <summary>
            /// Added to the career's PerformanceBonusPerHour when coworkers notice;
            /// kEarlyBonusIfNotNoticed is the smaller amount when they do not.
            /// </summary>
            [Tunable, TunableComment("Career bonus per hour if you teleport early and are noticed.  GPE default: 15")]
            private static float kEarlyBonusIfNoticed = 15;
            [Tunable, TunableComment("Chance that coworkers will notice if you teleport early.  GPE default: 75")]
            private static float kEarlyBonusChanceToBeNoticed = 75;
            /// <summary>
            /// The early-bonus alarm is set only when work is more than this many hours away and
            /// less than 12 hours away.
            /// </summary>
            [Tunable, TunableComment("How early to be so the boss will potentially notice.  GPE Default: .75")]
            private static float kEarlyBonusHoursEarlyToGetBonus = 0.75f;

            public static readonly InteractionDefinition Singleton = new RoutineMachine.TeleportToWorkOrSchool.Definition();

            /// <summary>
            /// Returns false for a null Sim, for a Sim with no school, or when the school does not
            /// allow work now.
            /// </summary>
            private static bool IsForSchool(Sim actor)
            {
                if ((actor != null) && (actor.School != null) && actor.School.IsAllowedToWork())
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Requires an occupation that allows work and also allows teleporting to work.
            /// </summary>
            private static bool IsForOccupation(Sim actor)
            {
                if ((actor != null) && (actor.Occupation != null) && actor.Occupation.IsAllowedToWork() && actor.Occupation.CanTeleportToWork())
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Optional behaviors
            /// </summary>
            public override Sim.ClothesChangeReason NewClothesStyle
            {
                // School clothes unless the occupation test passes, so a Sim who qualifies for
                // neither also gets school clothes.
                get
                {
                    if (IsForOccupation(Actor) == false)
                    {
                        return Sim.ClothesChangeReason.GoingToSchool;
                    }
                    return Sim.ClothesChangeReason.GoingToWork;
                }
            }

            /// <summary>
            /// Alarm callback. With a career, the notice chance (75 percent by default) shows a
            /// message and adds kEarlyBonusIfNoticed; otherwise the smaller amount is added
            /// silently. When OccupationAsCareer is null, nothing happens.
            /// </summary>
            private void WorkEarlyBonus()
            {
                Career workCareer = Actor.OccupationAsCareer;
                if (workCareer != null)
                {
                    if (RandomUtil.RandomChance(kEarlyBonusChanceToBeNoticed))
                    {
                        // Coworkers will know...
                        string earlyNotice = LocalizeString(Actor.IsFemale, "WorkEarlyBonus", new object[] { Actor });
                        base.Actor.ShowTNSAndPlayStingIfSelectable(earlyNotice, StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, ObjectGuid.InvalidObjectGuid, "sting_career_positive");

                        // Perf bonus
                        workCareer.PerformanceBonusPerHour += kEarlyBonusIfNoticed;
                    }
                    else
                    {
                        // Perf bonus
                        workCareer.PerformanceBonusPerHour += kEarlyBonusIfNotNoticed;
                    }

                }
            }

            /// <summary>
            /// Ignores gameObject, since the base PreTeleport supplies none. The destination is the
            /// occupation's office, or for school the owner of the school's career location.
            /// </summary>
            protected override bool DoTeleport(IGameObject gameObject)
            {
                Definition definition = base.InteractionDefinition as Definition;
                if (definition == null || Target == null || Actor == null)
                {
                    return false;
                }

                IGameObject destinationObject = null;
                bool isForOccupation = IsForOccupation(Actor);
                // An occupation takes priority when the Sim has both an occupation and a school.
                if (isForOccupation && (Actor != null) && (Actor.Occupation != null))
                {
                    destinationObject = Actor.Occupation.OfficeLocation;
                }
                else if (IsForSchool(Actor) && (Actor.School != null) && (Actor.School.CareerLoc != null))
                {
                    destinationObject = Actor.School.CareerLoc.Owner;
                }
                if (destinationObject == null)
                {
                    return false;
                }

                bool teleported = Target.Teleport(Actor, destinationObject);
                if (teleported)
                {
                    // With the defaults, a Sim teleported 2 hours before work gets the alarm,
                    // while one 0.5 hours or 13 hours away does not.
                    if ((isForOccupation) && (Actor.Occupation.HoursUntilWork > kEarlyBonusHoursEarlyToGetBonus) && (Actor.Occupation.HoursUntilWork < 12))
                    {
                        // Add notify alarm
                        Target.AddAlarm(kEarlyNoticeDelayInMinutes, TimeUnit.Minutes, WorkEarlyBonus, "Get to work early bonus", AlarmType.NeverPersisted);
                    }
                }

                // After landing at a rabbit hole, the work or school interaction is queued next,
                // and the result of queuing it becomes the return value.
                if (teleported && destinationObject is RabbitHole)
                {
                    // create work in rabbit hole interaction
                    InteractionDefinition mirrorform = isForOccupation ? WorkInRabbitHole.Singleton : GoToSchoolInRabbitHole.Singleton;
                    InteractionInstance workInRabbitHoleInstance = mirrorform.CreateInstance(destinationObject, Actor, Actor.InheritedPriority(), false, true);
                    return Actor.InteractionQueue.AddNext(workInRabbitHoleInstance);
                }
                return teleported;
            }

            // ------------

            private sealed class Definition : TeleportDefinitionBase<TeleportToWorkOrSchool>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
                    {
                        // Offered only when the Sim has a school or an occupation that passes its
                        // check.
                        if (RoutineMachine.TeleportToWorkOrSchool.IsForSchool(a) || RoutineMachine.TeleportToWorkOrSchool.IsForOccupation(a))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    // The work wording takes priority; the final return covers a Sim for whom
                    // neither check passes.
                    if (IsForOccupation(a))
                    {
                        return LocalizeString(a.IsFemale, "TeleportToWork", new object[0]);
                    }
                    else if (IsForSchool(a))
                    {
                        return LocalizeString(a.IsFemale, "TeleportToSchool", new object[0]);
                    }
                    return LocalizeString(a.IsFemale, "TeleportToWork", new object[0]);
                }
            }
        }

        // ---------------

        private sealed class TeleportToShop : TeleportBase
        {
            /// <summary>
            /// The player chooses among all ShoppingRabbitHole objects. A store placed out of the
            /// world is swapped for its proxy when that proxy is a ComboRabbitHole, so the Sim
            /// lands at a world position.
            /// </summary>
            protected override bool PreTeleport(out IGameObject destinationObject, out Lot targetLot)
            {
                // Gather a list of community lots to teleport to
                ShoppingRabbitHole[] lots = Queries.GetObjects<ShoppingRabbitHole>();

                // Choose where the Sim will teleport to
                destinationObject = CarOwnable.ChooseStore(lots);
                if ((destinationObject != null) && (destinationObject.Position == Vector3.OutOfWorld))
                {
                    ComboRabbitHole comboRabbitHole = (destinationObject as RabbitHole).RabbitHoleProxy as ComboRabbitHole;
                    if (comboRabbitHole != null)
                    {
                        destinationObject = comboRabbitHole;
                    }
                }

                // Get final lot from rabbit hole
                if (destinationObject != null)
                {
                    // The target lot comes from the destination, and a null choice makes
                    // PreTeleport return false.
                    targetLot = destinationObject.LotCurrent;
                }
                else
                {
                    targetLot = null;
                }

                return (destinationObject != null);
            }

            /// <summary>
            /// Returns true only when the teleport succeeds and the destination is a
            /// ShoppingRabbitHole, after queuing that store's own shopping interaction next. Every
            /// other outcome returns false.
            /// </summary>
            protected override bool DoTeleport(IGameObject gameObject)
            {
                // Try to Transport to destination
                if (Target.Teleport(Actor, gameObject))
                {
                    // for a store, also push a browse interaction
                    ShoppingRabbitHole shopping = gameObject as ShoppingRabbitHole;
                    if (shopping != null)
                    {
                        InteractionDefinition browseInteraction = shopping.GetObjectSpecificShoppingInteractionDefinition();
                        InteractionInstance browsePushIt = browseInteraction.CreateInstance(gameObject, Actor, Actor.InheritedPriority(), false, true);
                        Actor.InteractionQueue.AddNext(browsePushIt);
                        return true;
                    }
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.TeleportToShop.Definition();

            private sealed class Definition : TeleportDefinitionBase<TeleportToShop>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // not to futuretown
                    if (GameUtils.IsFutureWorld())
                    {
                        // Hidden entirely in the future world. With no shopping rabbit hole at
                        // all, it is greyed out with the NoShopsFound tooltip.
                        return false;
                    }

                    // Check that we have shops to visit
                    if (Queries.CountObjects<ShoppingRabbitHole>() < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoShopsFound", new object[0]));
                        return false;
                    }

                    return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "TeleportToShop", new object[0]);
                }
            }
        }

        // ---------------

        private sealed class TeleportToGym : TeleportBase
        {
            /// <summary>
            /// Collects public gym lots other than the Sim's current lot. Both the test and
            /// PreTeleport use it, so they agree on which gyms are available.
            /// </summary>
            public static List<Lot> GetGymTeleportList(Sim a)
            {
                List<Lot> gymTeleportLots = new List<Lot>(10);
                foreach (IMetaObject obj in Autonomy.PublicMetaObjects)
                {
                    Lot lot = obj as Lot;
                    if ((lot != null) && (lot.GetMetaAutonomyType == Lot.MetaAutonomyType.NonResidentialGym)
                        && (lot != a.LotCurrent))
                    {
                        gymTeleportLots.Add(lot);
                    }
                }
                return gymTeleportLots;
            }

            public override Sim.ClothesChangeReason NewClothesStyle
            {
                get
                {
                    return Sim.ClothesChangeReason.GoingToGym;
                }
            }

            /// <summary>
            /// With exactly one gym the Sim goes there without a chooser; otherwise the player
            /// picks. The lot itself serves as the destination object.
            /// </summary>
            protected override bool PreTeleport(out IGameObject destinationObject, out Lot targetLot)
            {
                // Gather a list of community lots to teleport to
                List<Lot> lots = GetGymTeleportList(Actor);

                // Choose where the Sim will teleport to
                if (lots.Count == 1)
                {
                    destinationObject = lots[0];
                    targetLot = destinationObject.LotCurrent;
                    return true;
                }
                else
                {
                    destinationObject = CarOwnable.ChooseLot(lots);
                }

                // Get final lot from rabbit hole
                if (destinationObject != null)
                {
                    targetLot = destinationObject.LotCurrent;
                }
                else
                {
                    targetLot = null;
                }

                return (destinationObject != null);
            }

            protected override bool DoTeleport(IGameObject gameObject)
            {
                // Try to Transport to destination
                if (Target.Teleport(Actor, gameObject))
                {
                    // for a store, also push a browse interaction
                    ShoppingRabbitHole shopping = gameObject as ShoppingRabbitHole;
                    // Gym lots are not shopping rabbit holes, so this cast is null for them: the
                    // teleport itself is the success.
                    if (shopping != null)
                    {
                        InteractionDefinition browseInteraction = shopping.GetObjectSpecificShoppingInteractionDefinition();
                        InteractionInstance browsePushIt = browseInteraction.CreateInstance(gameObject, Actor, Actor.InheritedPriority(), false, true);
                        Actor.InteractionQueue.AddNext(browsePushIt);
                        return true;
                    }
                    // Any successful teleport counts as success here, with or without a queued
                    // browse interaction.
                    return true;
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.TeleportToGym.Definition();

            private sealed class Definition : TeleportDefinitionBase<TeleportToGym>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Check that we have gyms to visit
                    if (TeleportToGym.GetGymTeleportList(a).Count < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoGymsFound", new object[0]));
                        return false;
                    }

                    return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "TeleportToGym", new object[0]);
                }
            }
        }

        // ---------------

        private sealed class TeleportToCommunityLot : TeleportBase
        {
            /// <summary>
            /// Autonomous runs pick a random valid community lot; player runs show a chooser.
            /// </summary>
            protected override bool PreTeleport(out IGameObject destinationObject, out Lot targetLot)
            {
                // Gather a list of community lots to teleport to
                List<Lot> lots = new List<Lot>(CarOwnable.GetValidCommunityLots(Actor));

                // Choose where the Sim will teleport to
                if (base.Autonomous)
                {
                    destinationObject = (RandomUtil.GetRandomObjectFromList<Lot>(lots) as IGameObject);
                }
                else
                {
                    destinationObject = CarOwnable.ChooseLot(lots);
                }

                // Get final lot from rabbit hole
                if (destinationObject != null)
                {
                    targetLot = destinationObject.LotCurrent;
                }
                else
                {
                    targetLot = null;
                }

                return (destinationObject != null);
            }

            protected override bool DoTeleport(IGameObject gameObject)
            {
                // Try to Transport to destination
                Lot lot = gameObject as Lot;
                if (lot != null)
                {
                    // Try several locations on the lot
                    bool teleported = false;
                    // Tries the lot centre, then the midpoints of four edges, stopping at the
                    // first point Teleport accepts. For corners FrontLeft (0,0,0) and BackLeft
                    // (0,0,20), the left point is (0,0,10).
                    Vector3[] locations = new Vector3[] {
                        lot.Position, //center
                        (lot.Corners[Corner.FrontLeft] + lot.Corners[Corner.BackLeft]) / 2.0f, // left
                        (lot.Corners[Corner.BackLeft] + lot.Corners[Corner.BackRight]) / 2.0f, // top
                        (lot.Corners[Corner.FrontRight] + lot.Corners[Corner.BackRight]) / 2.0f, // right
                        (lot.Corners[Corner.FrontLeft] + lot.Corners[Corner.FrontRight]) / 2.0f }; // bottom

                    for (int i = 0; i < locations.Length; i++)
                    {
                        if (Target.Teleport(Actor, locations[i]))
                        {
                            teleported = true;
                            break;
                        }
                    }

                    // On arrival the outfit switches to formal for a cocktail lot, and a lot visit
                    // is queued next. If all five points fail, the method returns false.
                    if (teleported)
                    {
                        // Set formal attire
                        Sim.SwitchToFormalOutfitIfCocktail(Actor, lot);

                        // Interact with the lot
                        InteractionInstance lotInteractionPush = VisitCommunityLot.Singleton.CreateInstance(gameObject, Actor, Actor.InheritedPriority(), false, true);
                        Actor.InteractionQueue.AddNext(lotInteractionPush);
                        return true;
                    }
                }
                return false;
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.TeleportToCommunityLot.Definition();

            private sealed class Definition : TeleportDefinitionBase<TeleportToCommunityLot>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Check that we have comm lots to visit
                    if (CarOwnable.GetValidCommunityLots(a).Count < 1)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NoShopsFound", new object[0]));
                        return false;
                    }

                    return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "TeleportToCommunityLot", new object[0]);
                }
            }
        }

        // ---------------

        private sealed class TeleportToPointDestination : TeleportBase
        {
            /// <summary>
            /// Percent chance that a machine without the transporter upgrade still sends the Sim to
            /// the chosen point. Otherwise the Sim goes to a random community lot.
            /// </summary>
            [Tunable, TunableComment("When they attempt to teleport but don't have the machine upgraded, chance of succeeding anyway. GPE default: 85")]
            private static float kChanceOfSuccessWhenTeleportAnywhereIncomplete = 85;

            public Vector3 Destination;
            /// <summary>
            /// Set by PreTeleport and read by DoTeleport to choose between the chosen point and the
            /// fallback lot.
            /// </summary>
            bool locationSuccess;

            public static readonly InteractionDefinition Singleton = new RoutineMachine.TeleportToPointDestination.Definition();

            protected override bool DoTeleport(IGameObject gameObject)
            {
                // In the fallback case the Sim is told the transporter is not upgraded and sent to
                // the random lot that PreTeleport picked.
                if (locationSuccess == false)
                {
                    base.Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "TransporterNotUpgraded", new object[] { Actor }), StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId, Actor.ObjectId);
                    return Target.Teleport(Actor, gameObject);
                }
                return Target.Teleport(Actor, this.Destination);
            }

            protected override bool PreTeleport(out IGameObject destinationObject, out Lot targetLot)
            {
                // Without the upgrade there is still a chance to arrive at the chosen point.
                bool succeedAnyway = RandomUtil.RandomChance(kChanceOfSuccessWhenTeleportAnywhereIncomplete);

                // The chance is rolled every time but only matters without AddTransporterUpgrade:
                // with 85, roughly 85 of every 100 uses on an unupgraded machine reach the point.
                if (Target.Upgradable.CurrentUpgrade == Upgrade.AddTransporterUpgrade || succeedAnyway)
                {
                    locationSuccess = true;
                    destinationObject = null;
                    // Run passes mTargetLot as this out argument, so assigning the field to itself
                    // keeps the lot stored by TeleportMeToDestination.
                    targetLot = this.mTargetLot;
                    return true;
                }
                else
                {
                    // Failure
                    locationSuccess = false;
                    // Grabs a list of lots you can teleport to.
                    ICollection<Lot> lots = CarOwnable.GetValidCommunityLots(base.Actor);

                    // Turn those lots into a list and pick one at random.
                    List<Lot> lotList = new List<Lot>(lots);
                    // A null pick makes PreTeleport return false, and the run ends before the Sim
                    // enters the machine.
                    destinationObject = RandomUtil.GetRandomObjectFromList<Lot>(lotList);

                    if (destinationObject != null)
                    {
                        targetLot = destinationObject.LotCurrent;
                    }
                    else
                    {
                        targetLot = null;
                    }

                    return (destinationObject != null);
                }
            }

            /// <summary>
            /// Adds only a name; the test comes unchanged from TeleportDefinitionBase.
            /// </summary>
            private sealed class Definition : TeleportDefinitionBase<TeleportToPointDestination>
            {
                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "TeleportHere", new object[] { a });
                }
            }

            public TeleportToPointDestination()
            {

            }
        }

        // --------------

        public class Repair : Interaction<Sim, RoutineMachine>, IOutfitChangeInteraction, IInteractionInstance
        {
            public static readonly InteractionDefinition Singleton = new RoutineMachine.Repair.Definition();

            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            private sealed class Definition : InteractionDefinition<Sim, RoutineMachine, RoutineMachine.Repair>
            {
                /// <summary>
                /// Autonomous use is limited to selectable Sims unless the Sim is performing a
                /// service or is Bonehilda. Every user must be able to service the machine, and the
                /// repair is offered only while the machine is broken.
                /// </summary>
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    //Autonomy does not fix
                    if (isAutonomous == true && !a.IsPerformingAService && !a.SimDescription.IsBonehilda)
                    {
                        if (!a.IsSelectable) return false;
                    }

                    if (!target.IsServiceableBySim(a)) return false;

                    return target.Repairable.Broken;
                }

                protected override string GetInteractionName(Sim actor, RoutineMachine target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Repair", new object[] { actor });
                }
            }

            /// <summary>
            /// The repair component sets up this interaction's repair stages.
            /// </summary>
            public override void ConfigureInteraction()
            {
                this.Target.Repairable.ConfigureStages(this);
            }

            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper != value)
                    {
                        if (this.mSwitchOutfitHelper != null)
                        {
                            this.mSwitchOutfitHelper.Dispose();
                        }
                        this.mSwitchOutfitHelper = value;
                    }
                }
            }
            /// <summary>
            /// Routes to the machine and loops the fix animation while the repair component works,
            /// then reads Broken to decide the outcome. A fixed machine is forced to the repaired
            /// state and loses its broken effect; a failed repair shocks a robot or singes any
            /// other Sim.
            /// </summary>
            protected override bool Run()
            {
                // Routing and Checks
                if (!base.Actor.RouteToSlotAndCheckInUse(Target, RoutineMachine.kRoutingSlot))
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                RepairableComponent repairable = this.Target.Repairable;
                if (!repairable.Broken)
                {
                    // A machine that is not broken shows a thought balloon with the machine's
                    // thumbnail and stops.
                    Actor.PlayRouteFailThoughtBalloon(Target.GetThumbnailKey());
                    return false;
                }
                base.StandardEntry();
                Actor.LookAtManager.DisableLookAts();
                base.EnterStateMachine("routinemachine_store", "EnterFixMachine", "x", "routinemachine");
                repairable.StartRepair(this);

                // Execute
                base.BeginCommodityUpdates();
                base.AnimateSim("FixMachine");
                bool succeeded = base.DoLoop(ExitReason.Default);

                // Done
                base.EndCommodityUpdates(succeeded);

                // Result
                repairable.StopRepair(base.Actor);
                // Success is judged from the component's Broken state, not from the loop result,
                // so a loop that was cut short still counts if the machine got fixed.
                if (!repairable.Broken)
                {
                    // Success
                    succeeded = true;
                    repairable.StopRepair(base.Actor);
                    repairable.ForceRepaired(null);

                }
                else
                {
                    succeeded = false;

                    // Failure
                    if (base.Actor.SimDescription.IsRobot)
                    {
                        // Robots are only shocked, non-robot Sims are singed in both remaining
                        // branches, and every failure is reported to FireManager.
                        base.AnimateSim("Shocked");
                        base.Actor.BuffManager.AddElement(BuffNames.Shocked, Origin.FromObject);

                    }
                    else if (base.Actor.BuffManager.HasElement(BuffNames.Singed)
                        || base.Actor.TraitManager.HasElement(TraitNames.FearOfFire))
                    {
                        BuffSinged.SingeViaInteraction(this, Origin.FromUpgradeOrRepairMisstep);
                        base.AnimateSim("Shocked");
                        base.Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromUpgradeOrRepairMisstep);
                    }
                    else
                    {
                        BuffSinged.SingeViaInteraction(this, Origin.FromUpgradeOrRepairMisstep);
                        base.AnimateSim("Shocked");
                        base.Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromUpgradeOrRepairMisstep);
                    }
                    FireManager.SimShockedBy(base.Actor, Target);
                }

                Actor.LookAtManager.EnableLookAts();
                base.AnimateSim("ExitFixMachine");

                // Stop FX
                if (!repairable.Broken)
                {
                    Target.StopBrokenVisualEffects();
                }

                base.StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                // Assigning null through the setter disposes any helper still held.
                this.SwitchOutfitHelper = null;
                base.Cleanup();
            }
        }

        // --------------

        public abstract class UpgradeBase : Interaction<Sim, RoutineMachine>, IOutfitChangeInteraction, IInteractionInstance
        {
            /// <summary>
            /// Each concrete upgrade supplies its tuning, its Upgrade value and whether the
            /// component already has it; ConfigureInteraction and Run read all three.
            /// </summary>
            public abstract Handiness.UpgradeTuning TuningParams
            {
                get;
            }

            public abstract Upgrade UpgradeFeature
            {
                get;
            }

            public abstract bool IsUpgraded
            {
                get;
            }

            /// <summary>
            /// The three upgrades of this machine get machine-specific names, looked up with
            /// isFemale set to false. Any other upgrade falls back to the component's generic name.
            /// </summary>
            public static string GetUpgradeTypeString(Upgrade upgrade)
            {
                switch (upgrade)
                {
                    case Upgrade.AddSpeakersUpgrade:
                        {
                            return RoutineMachine.LocalizeString(false, "UpgradeSpeakers", new object[0]);
                        }
                    case Upgrade.AddTransporterUpgrade:
                        {
                            return RoutineMachine.LocalizeString(false, "UpgradeTeleport", new object[0]);
                        }
                    case Upgrade.Unbreakable:
                        {
                            return RoutineMachine.LocalizeString(false, "Unbreakable", new object[0]);
                        }
                }
                return UpgradableComponent.GetUpgradeTypeString(upgrade);
            }

            /// <summary>
            /// Chooses among four localized names: Replace or ReplaceZero when another upgrade is
            /// current, CompletePercent or CompletePercentZero otherwise. For example, with
            /// speakers current and the transporter 40 percent done, the result is Replace with
            /// both names and 40.
            /// </summary>
            public static string GetInteractionDefinitionNameHelper(RoutineMachine target, Upgrade newfeature)
            {
                int percentComplete = target.UpgradableComponent.PercentComplete(newfeature);
                if (target.UpgradableComponent.CurrentUpgrade != Upgrade.None)
                {
                    if (percentComplete == 0)
                    {
                        return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:ReplaceZero", new object[]
					{
						UpgradeBase.GetUpgradeTypeString(target.UpgradableComponent.CurrentUpgrade),
						UpgradeBase.GetUpgradeTypeString(newfeature)
					});
                    }
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:Replace", new object[]
					{
						UpgradeBase.GetUpgradeTypeString(target.UpgradableComponent.CurrentUpgrade),
						UpgradeBase.GetUpgradeTypeString(newfeature),
						percentComplete
					});
                }
                if (percentComplete == 0)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", new object[]
					{
						UpgradeBase.GetUpgradeTypeString(newfeature)
					});
                }
                return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercent", new object[]
				{
					UpgradeBase.GetUpgradeTypeString(newfeature),
					percentComplete
				});
            }

            /// <summary>
            /// Check that the Sim can route to a rabbit hole machine, and facilitate upgrading.
            /// </summary>
            public static bool BasicTest(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, Upgrade newfeature)
            {
                // Helper function for a tooltip if you must.
                GreyedOutTooltipCallback helpFunction = null;

                // Machine must not be broken
                if (target.Repairable.Broken || target.Upgradable.CurrentUpgrade == newfeature)
                {
                    // Hidden without a tooltip when the machine is broken or already has this
                    // exact upgrade.
                    return false;
                }

                // No one can be using the machine.
                if (target.ActorsUsingMe.Count > 0)
                {
                    // Greyed out while any Sim is using the machine, with a NoUpgradeWhileInUse
                    // tooltip that names the Sim.
                    greyedOutTooltipCallback = (helpFunction ?? new GreyedOutTooltipCallback(delegate
                    {
                        return RoutineMachine.LocalizeString(a.IsFemale, "NoUpgradeWhileInUse", new object[] { a });
                    }));
                    return false;
                }

                // Passes
                return true;
            }

            /// <summary>
            /// The instance name uses only the zero-percent forms, unlike the definition's helper,
            /// which includes the percent done.
            /// </summary>
            public override string GetInteractionName()
            {
                if (this.Target.UpgradableComponent.CurrentUpgrade != Upgrade.None)
                {
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:ReplaceZero", new object[]
					{
						UpgradeBase.GetUpgradeTypeString(this.Target.UpgradableComponent.CurrentUpgrade),
						UpgradeBase.GetUpgradeTypeString(this.UpgradeFeature)
					});
                }
                return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", new object[]
				{
					UpgradeBase.GetUpgradeTypeString(this.UpgradeFeature)
				});
            }

            private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return this.mSwitchOutfitHelper;
                }
                set
                {
                    if (this.mSwitchOutfitHelper != value)
                    {
                        if (this.mSwitchOutfitHelper != null)
                        {
                            this.mSwitchOutfitHelper.Dispose();
                        }
                        this.mSwitchOutfitHelper = value;
                    }
                }
            }

            /// <summary>
            /// The upgradable component sets up the stages from this subclass's tuning and feature.
            /// </summary>
            public override void ConfigureInteraction()
            {
                this.Target.Upgradable.ConfigureStages(this, this.TuningParams, this.UpgradeFeature);
            }

            /// <summary>
            /// Routes, refuses an upgrade already in place, then loops while the component
            /// upgrades. A breakage update afterwards can mark the attempt failed, and the
            /// component's UpgradeResult decides whether a misstep shocks the Sim or breaks the
            /// machine.
            /// </summary>
            protected override bool Run()
            {
                if (base.Actor.RouteToSlotAndCheckInUse(Target, RoutineMachine.kRoutingSlot) == false)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                // Test if upgrade is already completed.
                if (this.IsUpgraded)
                {
                    // Reached when the component already reports this feature, for example
                    // UpgradeSpeakers on a machine whose SoupUpSpeakers flag is set.
                    return false;
                }

                // Entry
                base.StandardEntry();
                base.EnterStateMachine("routinemachine_store", "EnterFixMachine", "x", "routinemachine");

                // Execute
                base.AnimateSim("FixMachine");
                UpgradableComponent upgrades = this.Target.UpgradableComponent;
                upgrades.StartUpgrade(UpgradeFeature, this, TuningParams);
                this.BeginCommodityUpdates();
                bool succeeded = this.DoLoop(ExitReason.Default);


                // Done
                if (Target.Repairable.UpdateBreakage(Actor))
                {
                    succeeded = false; // Upgrading a broken object
                }
                // EndCommodityUpdates receives false whenever the breakage update returned true,
                // even if the loop itself succeeded.
                this.EndCommodityUpdates(succeeded);
                this.Target.UpdateGeometry(); // make sure geometry is applied.



                // Breakage FX
                if (upgrades.UpgradeResult != UpgradeResult.None)
                {
                    // MisstepVeryBad reports the shock through Handiness when the Sim has that
                    // skill. Robots are then only shocked, a Sim already Singed or with FearOfFire
                    // is killed, and any other Sim is singed. MisstepBad only breaks the machine.
                    if (upgrades.UpgradeResult == UpgradeResult.MisstepVeryBad)
                    {
                        // Skill helper function.
                        Handiness handiness = Actor.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                        if (handiness != null)
                        {
                            handiness.SimShockedByUpgrade(Target);
                        }

                        if (base.Actor.SimDescription.IsRobot)
                        {
                            base.AnimateSim("Shocked");
                            base.Actor.BuffManager.AddElement(BuffNames.Shocked, Origin.FromObject);

                        }
                        else if (base.Actor.BuffManager.HasElement(BuffNames.Singed)
                            || base.Actor.TraitManager.HasElement(TraitNames.FearOfFire))
                        {
                            base.AnimateSim("Shocked");
                            base.Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                        }
                        else
                        {
                            base.AnimateSim("Shocked");
                            BuffSinged.SingeViaInteraction(this, Origin.FromUpgradeOrRepairMisstep);
                        }
                        FireManager.SimShockedBy(base.Actor, Target);
                    }
                    else if (upgrades.UpgradeResult == UpgradeResult.MisstepBad)
                    {
                        // Destroys the object, so has to be last.
                        Target.Repairable.BreakObject();
                    }
                }
                base.AnimateSim("ExitFixMachine");
                // StopUpgrade runs after the exit animation and before StandardExit releases the
                // slot.
                upgrades.StopUpgrade(this, TuningParams);

                base.StandardExit(); //this will unlock the slot
                return succeeded;
            }

            public override void Cleanup()
            {
                this.SwitchOutfitHelper = null;
                base.Cleanup();
            }

            protected UpgradeBase()
            {
            }
        }

        // --------------

        public class UpgradeSpeakers : UpgradeBase
        {
            public override Handiness.UpgradeTuning TuningParams
            {
                get
                {
                    return RoutineMachine.UpgradeSpeakers.kAddSpeakersTuning;
                }
            }

            public override Upgrade UpgradeFeature
            {
                get
                {
                    return Upgrade.AddSpeakersUpgrade;
                }
            }

            public override bool IsUpgraded
            {
                get
                {
                    // Completion is read from the component's SoupUpSpeakers flag, not from
                    // CurrentUpgrade.
                    return this.Target.Upgradable.SoupUpSpeakers;
                }
            }

            public UpgradeSpeakers()
            {
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.UpgradeSpeakers.Definition();

            [Tunable, TunableComment("Speakers upgrade tuning")]
            private static Handiness.UpgradeTuning kAddSpeakersTuning = new Handiness.UpgradeTuning();

            private sealed class Definition : InteractionDefinition<Sim, RoutineMachine, RoutineMachine.UpgradeSpeakers>
            {
                /// <summary>
                /// All three upgrade definitions share BasicTest and the name helper, differing
                /// only in the Upgrade value they pass.
                /// </summary>
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Check prequisites
                    return RoutineMachine.UpgradeBase.BasicTest(a, target, isAutonomous, ref greyedOutTooltipCallback, Upgrade.AddSpeakersUpgrade);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    // Determine what kind of action it is.
                    return RoutineMachine.UpgradeBase.GetInteractionDefinitionNameHelper(target, Upgrade.AddSpeakersUpgrade);
                }
            }
        }

        public class UpgradeTransporter : UpgradeBase
        {
            public override Handiness.UpgradeTuning TuningParams
            {
                get
                {
                    return RoutineMachine.UpgradeTransporter.kUpgradeTransporterTuning;
                }
            }

            public override Upgrade UpgradeFeature
            {
                get
                {
                    return Upgrade.AddTransporterUpgrade;
                }
            }

            public override bool IsUpgraded
            {
                get
                {
                    // Read from the component's PerfectTeleportation flag, whereas
                    // TeleportToPointDestination.PreTeleport checks CurrentUpgrade.
                    return this.Target.Upgradable.PerfectTeleportation;
                }
            }

            public UpgradeTransporter()
            {
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.UpgradeTransporter.Definition();

            [Tunable, TunableComment("Upgrade Transporter upgrade tuning")]
            private static Handiness.UpgradeTuning kUpgradeTransporterTuning = new Handiness.UpgradeTuning();

            private sealed class Definition : InteractionDefinition<Sim, RoutineMachine, RoutineMachine.UpgradeTransporter>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Check prequisites
                    return RoutineMachine.UpgradeBase.BasicTest(a, target, isAutonomous, ref greyedOutTooltipCallback, Upgrade.AddTransporterUpgrade);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    // Determine what kind of action it is.
                    return RoutineMachine.UpgradeBase.GetInteractionDefinitionNameHelper(target, Upgrade.AddTransporterUpgrade);
                }
            }
        }

        // --------------

        private sealed class UpgradePreventBreakage : UpgradeBase
        {
            public override Handiness.UpgradeTuning TuningParams
            {
                get
                {
                    return RoutineMachine.UpgradePreventBreakage.kUpgradeUnbreakableTuning;
                }
            }

            public override Upgrade UpgradeFeature
            {
                get
                {
                    return Upgrade.Unbreakable;
                }
            }

            public override bool IsUpgraded
            {
                get
                {
                    // Read from the component's Unbreakable flag, not from CurrentUpgrade.
                    return this.Target.Upgradable.Unbreakable;
                }
            }

            public UpgradePreventBreakage()
            {
            }

            public static readonly InteractionDefinition Singleton = new RoutineMachine.UpgradePreventBreakage.Definition();

            [Tunable, TunableComment("Unbreakable upgrade tuning")]
            private static Handiness.UpgradeTuning kUpgradeUnbreakableTuning = new Handiness.UpgradeTuning();

            private sealed class Definition : InteractionDefinition<Sim, RoutineMachine, RoutineMachine.UpgradePreventBreakage>
            {
                protected override bool Test(Sim a, RoutineMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Check prequisites
                    return RoutineMachine.UpgradeBase.BasicTest(a, target, isAutonomous, ref greyedOutTooltipCallback, Upgrade.Unbreakable);
                }

                protected override string GetInteractionName(Sim a, RoutineMachine target, InteractionObjectPair interaction)
                {
                    // Determine what kind of action it is.
                    return RoutineMachine.UpgradeBase.GetInteractionDefinitionNameHelper(target, Upgrade.Unbreakable);
                }
            }
        }
    }
}
