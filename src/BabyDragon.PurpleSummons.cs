/*
 * Adds the purple baby dragon's interactions: three summons that bring or affect one other Sim
 * (RuneCharm, SomeoneNew, Friend), a party boost (EnhanceParty) and a haunting (Haunting). Each
 * definition's Test first rejects non-purple dragons and dragons held by anything other than the
 * acting Sim, then adds its own checks. The summon classes build on SummonInteractionWithTargetSim
 * and supply TargetSim and DoAnimation. EnhanceParty and Haunting pick the dragon up or take it
 * from inventory and share one RunFromInventory path. In every animated path, one-shot script
 * event handlers are registered on the dragon's state machine before states are requested, and
 * those events start and stop effects whose handles live on the dragon.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Store.Objects;

using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents.Ghosts;
using Sims3.Gameplay.Ghosts;

namespace Sims3.Store.Objects
{
	public partial class BabyDragon : GameObject, INotHauntable, IObjectUI, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory
	{
        /// <summary>
        /// Lets the actor pick one Sim from a picker; that Sim is force-cleaned, loses several
        /// buffs, changes out of pajamas, and gets the rune motive raised and the rune charm buff
        /// added.
        /// </summary>
        private sealed class RuneCharm : SummonInteractionWithTargetSim
        {
            /// <summary>
            /// One shared definition instance that the interaction system hands out for every
            /// RuneCharm offer.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new RuneCharm.Definition();
            public class Definition : InteractionDefinition<Sim, BabyDragon, RuneCharm>
            {
                /// <summary>
                /// Checks run cheapest first, and the later checks may set the greyed-out tooltip.
                /// A dragon with no parent passes both parent checks. A dragon with a parent passes
                /// only when that parent is the actor Sim itself.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Purple)
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (target.Parent is Sim == false))
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (a != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    // This test uses the same IgnoreNone flags as the picker below, so the menu
                    // entry is offered only when the picker will have at least the Sims this check
                    // found.
                    if (!target.InteractionHasTargets(a, ref greyedOutTooltipCallback, BabyDragon.TargetingIgnoreFlags.IgnoreNone))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("RuneCharm", new object[]
					{
						target.mName
					});
                }

                /// <summary>
                /// Allows one selectable row, so exactly one Sim is chosen. TargetSim later reads
                /// that choice back through GetSelectedObject.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    BabyDragon babyDragon = parameters.Target as BabyDragon;
                    base.PopulateSimPicker(ref parameters, out listObjs, out headers, babyDragon.GetValidTargetSims(parameters.Actor as Sim, BabyDragon.TargetingIgnoreFlags.IgnoreNone), false);
                }
            }

            public override void ConfigureInteraction()
            {
                // The flag is set before the base configuration runs, so the base sees it already
                // in place.
                base.mSimBRoutes = true;
                base.ConfigureInteraction();
            }

            protected override Sim TargetSim
            {
                get
                {
                    // The 'as' cast yields null when the selection is missing or is not a Sim.
                    return base.GetSelectedObject() as Sim;
                }
            }

            /// <summary>
            /// The handlers are one-shot and must exist before the dragon's state request plays the
            /// animation that raises their events. The actors "x" and "y" are put into Summon
            /// before the dragon's own request, which is the only one of the three passing true.
            /// After the animation, the effects on the target Sim are applied directly.
            /// </summary>
            protected override void DoAnimation()
            {
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kImbueVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.RequestState(false, "x", new string[]
				{
					"Summon"
				});
                base.Target.mDragonStateMachine.RequestState(false, "y", new string[]
				{
					"Summon"
				});
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, new string[]
				{
					"Summon"
				});
                // Not every Sim has a Cleanable component, so the force clean runs only when one
                // exists.
                if (this.TargetSim.Cleanable != null)
                {
                    this.TargetSim.Cleanable.ForceClean();
                }
                this.TargetSim.BuffManager.RemoveElement(BabyDragon.kTrance_4);
                this.TargetSim.BuffManager.RemoveElement(BabyDragon.kBabyDragonIntoTheDarkness_Chill);
                this.TargetSim.BuffManager.RemoveElement(BabyDragon.kBreak_Crime1);
                // A Sim in pajamas is switched to everyday wear without the spin. Any other outfit
                // is left alone.
                if (this.TargetSim.CurrentOutfitCategory == OutfitCategories.Pajamas)
                {
                    this.TargetSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Random, OutfitCategories.Everyday, true);
                }
                // The two vampire-fear buffs are removed only when EP6 is installed and the target
                // is human.
                if (GameUtils.IsInstalled(ProductVersion.EP6) && this.TargetSim.SimDescription.IsHuman)
                {
                    this.TargetSim.BuffManager.RemoveElement(BabyDragon.kScaredOfBabyDragonVampire);
                    this.TargetSim.BuffManager.RemoveElement(BabyDragon.kScaredOfBabyDragonVampire_FirstTime);
                }
                // Raises the rune motive by 33 before adding the buff, so the buff lands with the
                // motive already raised.
                this.TargetSim.Motives.ChangeValue(CommodityKind.HasRunesStore, 33f);
                this.TargetSim.BuffManager.AddElement(BabyDragon.kBabyDragon_RuneCharmStore, Origin.None);
            }

            /// <summary>
            /// Events are ignored when the state machine client is null. Case 201 starts the summon
            /// effect on the dragon and stores its handle in mInitialFXHandle. Case 301 stops that
            /// same handle and starts the imbue effect at the target's pelvis, kept in
            /// mImbueFXHandle.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (smc != null)
                {
                    switch (evt.EventId)
                    {
                        case 201u:
                            base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonP");
                            return;
                        case 301u:
                            base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                            base.Target.StartSimVFX(this.TargetSim, ref base.Target.mImbueFXHandle, "store_babyDragon_imbue", Sim.FXJoints.Pelvis);
                            return;
                        default:
                            return;
                    }
                }
            }
        }

		/// <summary>
		/// Teleports a random human teen or older, taken from any lot, who is not the actor's
		/// friend, to the actor and raises their liking.
		/// </summary>
		private sealed class SomeoneNew : SummonInteractionWithTargetSim
		{
            public static readonly InteractionDefinition Singleton = new SomeoneNew.Definition();
            public class Definition : InteractionDefinition<Sim, BabyDragon, SomeoneNew>
            {
                /// <summary>
                /// Fails when the actor's current lot already holds kMaxSimsOnLot or more Sims, or
                /// when no eligible stranger exists anywhere. Both failures set a greyed-out
                /// tooltip.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Purple)
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (target.Parent is Sim == false))
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (a != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    if (a.LotCurrent.GetSimsCount() >= SummonInteractionWithTargetSim.kMaxSimsOnLot)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("TooManySimsOnLot", new object[0]));
                        return false;
                    }

                    // The scan stops at the first match, because the Test only needs to know
                    // whether a candidate exists. A Sim with no relationship to the actor counts
                    // as a non-friend. A Sim with a relationship counts only when AreFriends is
                    // false.
                    bool someoneNew = false;
                    foreach (Lot lot in LotManager.AllLots)
                    {
                        // Copies each lot's actors into a new list before the inner loop walks it.
                        List<Sim> simsOnLots = new List<Sim>(lot.GetAllActors());
                        foreach (Sim sim in simsOnLots)
                        {
                            Relationship ourRelationship = sim.GetRelationship(a, false);
                            bool nonFriends = true;
                            if (ourRelationship != null)
                            {
                                if (ourRelationship.AreFriends())
                                {
                                    nonFriends = false;
                                }
                                else
                                {
                                    nonFriends = true;
                                }
                            }
                            // Example: a teen human the actor has met but who is not a friend
                            // qualifies. A human adult friend does not, and neither does a child,
                            // a non-human, or the actor itself.
                            if ((nonFriends == true) && sim.IsHuman && (sim != a) && (sim.SimDescription.TeenOrAbove))
                            {
                                someoneNew = true;
                                break;
                            }

                        }
                        if (someoneNew)
                        {
                            break;
                        }
                    }
                    if (!someoneNew)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("SomoneNewNotFound", new object[0]));
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("SomeoneNew", new object[]
					{
						target.mName
					});
                }
            }
            /// <summary>
            /// Holds the Sim chosen in InitialSetup. It stays null until setup succeeds, and
            /// TargetSim returns it.
            /// </summary>
            private Sim mTargetSim = null;
			/// <summary>
			/// Uses the same eligibility rules as the Test but collects every match and then picks
			/// one at random. Returning false on an empty list or a null pick stops the interaction
			/// before any animation runs.
			/// </summary>
			protected override bool InitialSetup()
			{
                List<Sim> candidates = new List<Sim>();
                foreach (Lot lot in LotManager.AllLots)
				{
                    List<Sim> simsOnLots = new List<Sim>(lot.GetAllActors());
                    foreach (Sim sim in simsOnLots)
					{
                        Relationship ourRelationship = sim.GetRelationship(base.Actor, false);
                        bool nonFriends = true;
                        if (ourRelationship != null)
                        {
                            if (ourRelationship.AreFriends())
                            {
                                nonFriends = false;
                            }
                            else
                            {
                                nonFriends = true;
                            }
                        }
                        if ((nonFriends == true) && sim.IsHuman && (sim != base.Actor) && (sim.SimDescription.TeenOrAbove))
						{
							candidates.Add(sim);
						}
					}
				}
				if (candidates.Count < 1)
				{
					return false;
				}
                this.mTargetSim = RandomUtil.GetRandomObjectFromList<Sim>(candidates);
				// The two-person social jig named here is the spot the target is later teleported
				// to, through mJig.
				this.mJigName = "socialJigTwoPerson";

				if (this.mTargetSim == null)
				{
					return false;
				}
				return true;
			}
			protected override Sim TargetSim
			{
				get
				{
					return this.mTargetSim;
				}
			}
			/// <summary>
			/// Registers three one-shot handlers before requesting Summon on "x", "y" and the
			/// dragon. After the animation requests, the relationship change is applied.
			/// </summary>
			protected override void DoAnimation()
			{
				base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kImbueVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
				base.Target.mDragonStateMachine.RequestState(false, "x", new string[]
				{
					"Summon"
				});
				base.Target.mDragonStateMachine.RequestState(false, "y", new string[]
				{
					"Summon"
				});
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, new string[]
				{
					"Summon"
				});
                // The relationship is used only when Get returns one, so no liking or feedback is
                // applied otherwise.
                Relationship relation = Relationship.Get(base.Actor, this.TargetSim, true);
                if (relation != null)
                {
                    // The long-term relationship state is read before and after the liking boost,
                    // so the feedback shown to both Sims can reflect a change of state, for
                    // example from acquaintance to friend.
                    LongTermRelationshipTypes oldLTR = relation.LTR.CurrentLTR;
                    relation.LTR.UpdateLiking(BabyDragon.kSomeoneNewLTRBoost);
                    LongTermRelationshipTypes newLTR = relation.LTR.CurrentLTR;

                    SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, base.Actor, true, 0, oldLTR, newLTR);
                    SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, this.TargetSim, true, 0, oldLTR, newLTR);
                }
            }
            /// <summary>
            /// Case 201 starts the summon effect. Case 301 only stops it. Case 202 stops it and
            /// moves the target onto the jig spot, so the arrival is tied to that animation event.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (smc != null)
                {
                    switch (evt.EventId)
                    {
                        case 201u:
                            base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonP");
                            return;
                        case 301u:
                            base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                            return;
                        case 202u:
                            base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                            base.Target.TeleportSimToSpot(this.TargetSim, this.mJig);
                            return;
                        default:
                            return;
                    }
                }
            }
            /// <summary>
            /// On exit, the target's opacity is set back to full with the second argument zero.
            /// </summary>
            protected override void DoExit()
			{
				this.TargetSim.SetOpacity(1f, 0f);
			}
		}

		private sealed partial class Friend : SummonInteractionWithTargetSim
		{
            /// <summary>
            /// Like SomeoneNew, but the candidate must be a friend or romantic partner of the actor
            /// and must not be inside a rabbit hole.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, BabyDragon, Friend>
            {
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Purple)
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (target.Parent is Sim == false))
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (a != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragonPreventZombies(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    if (a.LotCurrent.GetSimsCount() >= SummonInteractionWithTargetSim.kMaxSimsOnLot)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("TooManySimsOnLot", new object[0]));
                        return false;
                    }

                    // Unlike SomeoneNew, a Sim with no relationship to the actor does not qualify.
                    // friendsOrRomantic starts false and turns true only through
                    // AreFriendsOrRomantic.
                    bool friendFound = false;
                    foreach (Lot lot in LotManager.AllLots)
                    {
                        List<Sim> simsOnLots = new List<Sim>(lot.GetAllActors());
                        foreach (Sim sim in simsOnLots)
                        {
                            Relationship ourRelationship = sim.GetRelationship(a, false);
                            bool friendsOrRomantic = false;
                            if (ourRelationship != null)
                            {
                                if (ourRelationship.AreFriendsOrRomantic())
                                {
                                    friendsOrRomantic = true;
                                }
                                else
                                {
                                    friendsOrRomantic = false;
                                }
                            }
                            // For example, a close friend who is currently at work in a rabbit
                            // hole is skipped, even though the relationship matches.
                            if ((friendsOrRomantic == true) && sim.IsHuman && (sim != a) && (sim.SimDescription.TeenOrAbove) && (sim.RabbitHoleCurrent == null))
                            {
                                friendFound = true;
                                break;
                            }

                        }
                        if (friendFound)
                        {
                            break;
                        }
                    }
                    if (!friendFound)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(BabyDragon.LocalizeString("NoFriendsFound", new object[0]));
                        return false;
                    }
                    return true;
                }
                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("Friend", new object[]
					{
						target.mName
					});
                }
            }
		}

        /// <summary>
        /// Picks up the dragon, plays a solo summon, then adds bonus points to every party
        /// situation found on any Sim in the world and reports how many were boosted.
        /// </summary>
        private sealed class EnhanceParty : Interaction<Sim, BabyDragon>
        {
            public static readonly InteractionDefinition Singleton = new EnhanceParty.Definition();
            protected override bool Run()
            {
                // Run handles a dragon in the world by picking it up first, then continues on the
                // same path as an inventory start. It fails early if there is no dragon state
                // machine to animate.
                if (!base.Target.PickupInInteraction(base.Actor))
                {
                    return false;
                }
                if (base.Target.mDragonStateMachine == null)
                {
                    return false;
                }
                return this.RunFromInventory();
            }

            protected override bool RunFromInventory()
            {
                // The dragon is removed from inventory only when it is in one. A failed removal
                // ends the interaction.
                if (base.Target.InInventory && !base.Target.RemoveFromInventory(base.Actor, base.Target))
                {
                    return false;
                }

                base.Target.PutDragonOnArmIfNeeded();

                // The commodity updates bracket only the animation. Party scoring and the
                // notification run after EndCommodityUpdates.
                base.BeginCommodityUpdates();
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.RequestState(false, "x", new string[]
				{
					"SummonSolo"
				});
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, new string[]
				{
					"SummonSolo"
				});
                base.EndCommodityUpdates(true);

                int numServedLots = 0;
                List<Party> servedParties = new List<Party>();
                foreach (Lot lot in LotManager.AllLots)
                {
                    List<Sim> simsOnLots = new List<Sim>(lot.GetAllActors());
                    foreach (Sim sim in simsOnLots)
                    {
                        // Sims without an Autonomy component are skipped, because their situations
                        // are reached through it.
                        if (sim.Autonomy != null)
                        {
                            // Every party situation any sim takes part in gets the bonus once. A
                            // party whose situation is listed on several sims is boosted and
                            // counted only once, so numServedLots counts parties, not lots.
                            foreach (Situation situation in sim.Autonomy.SituationComponent.Situations)
                            {
                                Party party = situation as Party;
                                if (party != null && !servedParties.Contains(party))
                                {
                                    servedParties.Add(party);
                                    party.AddBonusPointsToPartyScore((int)BabyDragon.kPartyScoreModifier);
                                    numServedLots++;
                                }
                            }
                        }
                    }
                }
                // Example: two distinct parties boosted gives "PartiesImproved" with 2 and a
                // positive notice. Zero boosted gives the negative "NoPartiesToImprove" notice.
                if (numServedLots > 0)
                {
                    string notification = BabyDragon.LocalizeString("PartiesImproved", new object[] { numServedLots });
                    base.Actor.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kGameMessagePositive);
                }
                else
                {
                    string notification = BabyDragon.LocalizeString("NoPartiesToImprove", new object[0]);
                    base.Actor.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kGameMessageNegative);
                }

                // The dragon returns to idle on both notification paths before the interaction
                // reports success.
                base.Target.ReturnToIdle();
                return true;
            }

            /// <summary>
            /// Case 201 starts the summon effect on the dragon. Case 202 stops it and starts the
            /// party effect at the actor's pelvis, stored in mCastSpellFXHandle.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                if (smc != null)
                {
                    switch (evt.EventId)
                    {
                        case 201u:
                            base.Target.StartDragonVFX(ref base.Target.mInitialFXHandle, "store_babyDragon_summonP");
                            return;
                        case 202u:
                            base.Target.StopVFX(ref base.Target.mInitialFXHandle);
                            base.Target.StartSimVFX(base.Actor, ref base.Target.mCastSpellFXHandle, "store_babyDragon_party", Sim.FXJoints.Pelvis);
                            return;
                        default:
                            return;
                    }
                }
            }
            public class Definition : InteractionDefinition<Sim, BabyDragon, EnhanceParty>
            {
                /// <summary>
                /// Uses the same parent rules as the summons, but calls CanInteractWithDragon
                /// rather than the zombie-preventing variant, and requires no target Sims.
                /// </summary>
                protected override bool Test(Sim a, BabyDragon target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.mCurrentDragonType != BabyDragon.DragonType.Purple)
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (target.Parent is Sim == false))
                    {
                        return false;
                    }
                    if ((target.Parent != null) && (a != target.Parent))
                    {
                        return false;
                    }
                    if (!target.CanInteractWithDragon(a, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, BabyDragon target, InteractionObjectPair iop)
                {
                    return BabyDragon.LocalizeString("Party", new object[]
					{
						target.mName
					});
                }
            }
        }

		private sealed partial class Haunting : Interaction<Sim, BabyDragon>
		{
			private SocialJigTwoPerson mJig;
			/// <summary>
			/// The ghost limit is checked before the dragon is picked up, so nothing is lifted when
			/// the world already holds kGhostMaxGhostsInWorld or more ghosts. For example, with a
			/// limit of 5, five ghosts is enough to refuse.
			/// </summary>
			protected override bool Run()
			{
                if (GhostsInWorld(true) >= kGhostMaxGhostsInWorld)
                {
                    return false;
                }
				if (!base.Target.PickupInInteraction(base.Actor))
				{
					return false;
				}
				if (base.Target.mDragonStateMachine == null)
				{
					return false;
				}
				return this.RunFromInventory();
			}
			/// <summary>
			/// The ghost limit is checked again here, because an inventory start enters at this
			/// method without passing through Run.
			/// </summary>
			protected override bool RunFromInventory()
			{
                if (GhostsInWorld(true) >= kGhostMaxGhostsInWorld)
				{
					return false;
				}
				if (base.Target.InInventory && !base.Target.RemoveFromInventory(base.Actor, base.Target))
				{
					return false;
				}
				// Routing happens after the dragon leaves inventory and before StandardEntry. A
				// failed route ends the interaction before any animation or commodity update
				// starts.
				if (!this.RouteToSummonPosition())
				{
					return false;
				}

                base.Target.PutDragonOnArmIfNeeded();

                base.StandardEntry();
				base.BeginCommodityUpdates();
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kInitialVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                base.Target.mDragonStateMachine.AddOneShotScriptEventHandler(BabyDragon.kCastSpellVFXEventId, new SacsEventHandler(this.OnAnimationEvent));
                // Plays the solo summon on "x" and the dragon, then puts both back into Idle in
                // the same order.
                base.Target.mDragonStateMachine.RequestState(false, "x", new string[]
				{
					"SummonSolo"
				});
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, new string[]
				{
					"SummonSolo"
				});
                base.Target.mDragonStateMachine.RequestState(false, "x", new string[]
				{
					"Idle"
				});
                base.Target.mDragonStateMachine.RequestState(true, BabyDragon.kDragonName, new string[]
				{
					"Idle"
				});

                // The flag is set after the animation requests and before commodity updates end
                // and StandardExit runs.
                base.Target.mNoStandTransition = true;

				base.EndCommodityUpdates(true);
				base.StandardExit();
				return true;
			}
		}
	}
}
