/*
 * Holds the dragon egg's three interactions and upkeep, plus the buffs tied to the baby dragon.
 * Talking to the egg settles on a subject, adds a tunable amount to one of the egg's dragon-type
 * weights, runs a timed conversation and then calls StartIncubation. Picking up and putting down
 * move the egg between the world and a Sim's inventory, and both ways of picking it up refuse once
 * hatching has begun. DragonCurseBuffStore watches each carrying Sim's wake-ups to swap
 * WorkingHard for SlayerNap. MarkOfTheDragon instances add fixed amounts to a list of motives
 * every few sim minutes, and the Red, Green and Purple subclasses supply those lists and strip the
 * other dragon marks when added.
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
using Sims3.Gameplay.Moodlets;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Appliances;
using Sims3.Gameplay.Objects.ElectronicGadgets;
using Sims3.Gameplay.Objects.RabbitHoles;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Beds;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Store;
using Sims3.Gameplay.CAP;

namespace Sims3.Store.Objects
{
    public partial class BabyDragon : GameObject, INotHauntable, IHasObjectInventoryInteractions, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory
    {
        public partial class DragonEgg : GameObject, ICarryable, ICarryableHasProductVersion, IHasObjectInventoryInteractions, INotHauntable, INonPurgeableFromNPCInventory
        {
            /// <summary>
            /// A Sim talks to the egg about one subject; each completed run raises one of the egg's
            /// dragon-type weights and then starts incubation.
            /// </summary>
            private sealed class TalkToEgg : Interaction<Sim, DragonEgg>
            {
                /// <summary>
                /// Subjects come in pairs that share one weight slot, because RunFromInventory
                /// shifts the index right by one; Invalid sits last so the random draw in Test can
                /// leave it out.
                /// </summary>
                public enum TalkingSubject
                {
                    Strength = 0,
                    Fire,
                    Job,
                    Weather,
                    Friends,
                    EggParadox,
                    Enemies,
                    Existentialism,
                    /// <summary>
                    /// Marks a definition with no subject yet, such as Singleton; Test replaces it
                    /// with a random subject.
                    /// </summary>
                    Invalid
                }

                private sealed class Definition : InteractionDefinition<Sim, DragonEgg, TalkToEgg>
                {
                    /// <summary>
                    /// Test can overwrite this, and RunFromInventory reads it back through
                    /// InteractionDefinition, so whichever subject Test settles on is the one that
                    /// shapes the egg.
                    /// </summary>
                    public TalkingSubject mSubject = TalkingSubject.Invalid;

                    public Definition()
                        : base()
                    {
                    }
                    /// <summary>
                    /// One of these is built per real subject by AddInteractions, giving each menu
                    /// entry a fixed subject.
                    /// </summary>
                    public Definition(TalkingSubject subject)
                        : base()
                    {
                        mSubject = subject;
                    }

                    protected override bool Test(Sim actor, DragonEgg target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        // Autonomous tests ignore any fixed subject and draw a fresh one, and the
                        // definition keeps what was drawn.
                        if (isAutonomous || mSubject.Equals(TalkingSubject.Invalid))
                        {
                            // The enum has 9 values, so GetUpperBound(0) is 8 and the upper
                            // argument is 7 (Existentialism); Invalid at 8 cannot be drawn.
                            mSubject = (TalkingSubject)RandomUtil.GetInt((int)0, (int)(Enum.GetValues(typeof(TalkingSubject)).GetUpperBound(0) - 1));
                        }

                        // Talking about a job needs some work history: an occupation, a retired
                        // career or a service role.
                        if (mSubject.Equals(TalkingSubject.Job))
                        {
                            if (actor.CareerManager.Occupation == null && actor.CareerManager.RetiredCareer == null && actor.Service == null)
                            {
                                // An autonomous test falls back to Friends instead of failing, so
                                // the conversation still happens.
                                if (isAutonomous)
                                {
                                    mSubject = TalkingSubject.Friends;
                                    return true;
                                }
                                else
                                {
                                    greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("NoJob", new object[] { actor }));
                                    return false;
                                }
                            }
                            else if (actor.CareerManager.OccupationAsAcademicCareer != null)
                            {
                                // A Sim whose occupation is an academic career is refused here
                                // whether the test is autonomous or not.
                                greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString("CurrentlyStudent", new object[] { actor }));
                                return false;
                            }
                        }

                        return true;
                    }

                    /// <summary>
                    /// Groups every subject under a single TalkToEgg submenu.
                    /// </summary>
                    public override string[] GetPath(bool isFemale)
                    {
                        return new string[]
                        {
                            LocalizeString("TalkToEgg", new object[0])
                        };
                    }

                    protected override string GetInteractionName(Sim actor, DragonEgg target, InteractionObjectPair iop)
                    {
                        // The localization key is the enum name, e.g. "Weather" for
                        // TalkingSubject.Weather.
                        return LocalizeString(mSubject.ToString(), new object[0]);
                    }

                    protected override void AddInteractions(InteractionObjectPair iop, Sim actor, DragonEgg target, List<InteractionObjectPair> results)
                    {
                        // Produces 8 menu entries, one per subject from Strength to
                        // Existentialism; Invalid is skipped.
                        foreach (TalkingSubject subject in Enum.GetValues(typeof(TalkingSubject)))
                        {
                            if (!subject.Equals(TalkingSubject.Invalid))
                            {
                                results.Add(new InteractionObjectPair(new Definition(subject), iop.Target));
                            }
                        }
                    }
                }

                /// <summary>
                /// Starts with subject Invalid, so the first Test on it picks a subject at random.
                /// </summary>
                public static readonly InteractionDefinition Singleton = new Definition();

                /// <summary>
                /// The conversation length is drawn between this and kMaxConversationTime, 5 to 10
                /// minutes by default.
                /// </summary>
                [Tunable]
                [TunableComment("Range: Positive Int.  Description: The minimum amount of minutes a Sim to Egg conversation will last.")]
                public static int kMinConversationTime = 5;

                [Tunable]
                [TunableComment("Range: Positive Int.  Description: The maximum amount of minutes a Sim to Egg conversation will last.")]
                public static int kMaxConversationTime = 10;

                /// <summary>
                /// Read at the subject's own index, 0 to 7, while the weight it feeds is that index
                /// shifted right by one.
                /// </summary>
                [Tunable]
                [TunableComment("Range: Floats.  Description: Increased likelihood an egg will become a type of Dragon based on Talk To subject. (Strength,Fire,Job,Weather,Friends,EggParadox,Enemies,Existentialism)")]
                public static float[] kConversationalInfluenceOnEgg = new float[] { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };

                protected override bool RunFromInventory()
                {
                    // An egg still in the inventory is first set down by running PutEggDown
                    // directly; if it can't be created or its run fails, the talk ends with false.
                    if (Target.InInventory)
                    {
                        PutEggDown putGameObjectDown = PutEggDown.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), true, true) as PutEggDown;
                        if (putGameObjectDown == null)
                        {
                            return false;
                        }
                        if (putGameObjectDown.RunInteraction() == false)
                        {
                            return false;
                        }
                    }

                    // Checked after any put-down, so it applies to the egg now in the world; an
                    // egg another Sim is using stops the talk.
                    if (Target.InUse)
                    {
                        return false;
                    }

                    // Entry, the state machine and commodity updates start here and are closed in
                    // reverse order after the timed loop.
                    base.StandardEntry();
                    base.EnterStateMachine(kStateMachineName, "EnterEgg", "x");
                    base.BeginCommodityUpdates();

                    Definition definition = InteractionDefinition as Definition;
                    int subjectIndex = (int)definition.mSubject;
                    // index >> 1 maps subjects 0-1 to slot 0, 2-3 to 1, 4-5 to 2 and 6-7 to 3;
                    // e.g. Weather (3) adds kConversationalInfluenceOnEgg[3], 1 by default, to
                    // mDragonTypeWeights[1].
                    Target.mDragonTypeWeights[subjectIndex >> 1] += kConversationalInfluenceOnEgg[subjectIndex];
                    base.AnimateSim("TalkToEgg");

                    // Shows a happy thought balloon over the Sim with the egg's own thumbnail.
                    ThumbnailKey key = Target.GetThumbnailKey();
                    ThoughtBalloonManager.BalloonData thought = new ThoughtBalloonManager.BalloonData(key);
                    thought.BalloonType = ThoughtBalloonTypes.kHappyThought;
                    Actor.ThoughtBalloonManager.ShowBalloon(thought);

                    // Whole minutes drawn from the two tunables become the loop length.
                    base.DoTimedLoop((float)RandomUtil.GetInt(kMinConversationTime, kMaxConversationTime));

                    // Called only after the timed loop returns, so the weight added above is
                    // already in place when incubation begins.
                    Target.StartIncubation();
                    base.EndCommodityUpdates(true);                    
                    base.AnimateSim("ExitEgg");
                    base.StandardExit();
                    return true;
                }

                protected override bool Run()
                {
                    // An egg in the inventory needs no route, since RunFromInventory sets it down
                    // right in front of the Sim.
                    if (!Target.InInventory && !Actor.RouteToObjectRadius(Target, kRouteRadius))
                    {
                        return false;
                    }

                    return RunFromInventory();
                }

                [Tunable]
                [TunableComment("Route Radius to Talk To Egg.")]
                private static float kRouteRadius = 1f;
            }

            private sealed partial class PutEggDown : Interaction<Sim,DragonEgg>
            {
                [DoesntRequireTuning]
                private sealed class Definition : InteractionDefinition<Sim,DragonEgg, PutEggDown>
                {
                    /// <summary>
                    /// Passes only for a user-directed run on an egg that is in this actor's own
                    /// inventory and is neither destroyed nor in use.
                    /// </summary>
                    protected override bool Test(Sim actor, DragonEgg target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        if (target.HasBeenDestroyed || target.InUse)
                        {
                            return false;
                        }

                        if (isAutonomous)
                        {
                            return false;
                        }

                        if (!actor.Inventory.Contains(target))
                        {
                            return false;
                        }

                        return true;
                    }

                    protected override string GetInteractionName(Sim actor, DragonEgg target, InteractionObjectPair iop)
                    {
                        return LocalizeString("PutDownEgg", new object[0]);
                    }
                }

                public static readonly InteractionDefinition Singleton = new Definition();

                private SocialJigTwoPerson mJig;

                /// <summary>
                /// Both entry points share one path, and TalkToEgg also runs it through
                /// RunInteraction.
                /// </summary>
                protected override bool Run()
                {
                    return RunFromInventory();
                }

                /// <summary>
                /// Sets the egg down out of the actor's inventory, in front of the actor.
                /// </summary>
                protected override bool RunFromInventory()
                {
                    // The spot is one ForwardVector step ahead of the actor, taken before removal,
                    // and the egg is turned to face the same way.
                    Vector3 position = Actor.Position + Actor.ForwardVector;
                    // If the inventory won't release the egg nothing else changes, and a TalkToEgg
                    // waiting on this also gives up.
                    if (!Actor.Inventory.TryToRemove(Target))
                    {
                        return false;
                    }
                    Target.SetPosition(position);
                    Target.SetForward(Actor.ForwardVector);
                    Target.AddToWorld();
                    return true;
                }

                public override void Cleanup()
                {
                    // Destroys the jig if one was set and clears the field so a second Cleanup
                    // skips it, then runs base cleanup.
                    if (mJig != null)
                    {
                        mJig.Destroy();
                        mJig = null;
                    }

                    base.Cleanup();
                }
            }

            private sealed class PickUpEgg : Interaction<Sim, DragonEgg>
            {
                private sealed class Definition : InteractionDefinition<Sim, DragonEgg, PickUpEgg>
                {
                    /// <summary>
                    /// Always offered; the checks for routing, use and hatching happen in Run.
                    /// </summary>
                    protected override bool Test(Sim actor, DragonEgg target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return true;
                    }

                    protected override string GetInteractionName(Sim actor, DragonEgg target, InteractionObjectPair iop)
                    {
                        return LocalizeString("PickUpEgg", new object[0]);
                    }
                }

                public static readonly InteractionDefinition Singleton = new Definition();

                protected override bool Run()
                {
                    if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 0.5f))
                    {
                        return false;
                    }

                    // An egg that has started hatching can't be taken; HandToolAllowUserPickup
                    // keeps the same rule for the hand tool.
                    if (Target.mHatchingStarted) return false;

                    base.StandardEntry();
                    base.BeginCommodityUpdates();
                    base.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                    // The egg fades during the swipe; its opacity is restored below whatever the
                    // outcome of the add.
                    base.Target.FadeOut(true);

                    bool pickup = base.Actor.Inventory.TryToAdd(base.Target);

                    // Only a successful add takes the egg out of the world, so a refused add
                    // leaves it where it stood.
                    if(pickup == true)
                    {
                        base.Target.RemoveFromWorld();
                    }

                    // Restoring full opacity keeps a refused egg visible and lets a stored egg
                    // show normally when put down again.
                    base.Target.SetOpacity(1f, 0f);
                    // The pickup result goes to EndCommodityUpdates and is also the interaction's
                    // result.
                    base.EndCommodityUpdates(pickup);
                    base.StandardExit();
                    return pickup;
                }
            }

            /// <summary>
            /// Cancels the egg's alarm and hides it before base disposal.
            /// </summary>
            public override void Dispose()
            {
                CleanupAlarm();
                SetOpacity(0f, 0f);
                base.Dispose();
            }

            /// <summary>
            /// Rebuilds both interaction lists, destroys any dragon the egg holds and clears the
            /// incubation and hatching flags, so after a reset the egg can be picked up and
            /// incubated again.
            /// </summary>
            protected override void DoReset(GameObject.ResetInformation resetInformation)
            {
                base.RemoveAllInteractions();
                base.RemoveAllInventoryInteractions();
                AddInteractions();
                if (mDragon != null)
                {
                    mDragon.Destroy();
                    mDragon = null;
                }
                mIncubationStarted = false;
                mHatchingStarted = false;
                CleanupAlarm();
                base.DoReset(resetInformation);
            }

            public override bool HandToolAllowUserPickup()
            {
                if (mHatchingStarted) return false;
                return base.HandToolAllowUserPickup();
            }

            /// <summary>
            /// Fixed values handed to the carry system: route radius, carry model name and product
            /// version.
            /// </summary>
            public float CarryRouteToObjectRadius
            {
                get
                {
                    return 0.45f;
                }
            }

            public string CarryModelName
            {
                get
                {
                    return "football";
                }
            }

            public ProductVersion CarryProductVersion
            {
                get
                {
                    return (ProductVersion)uint.MaxValue;
                }
            }
        }

        /// <summary>
        /// One buff object can sit on several Sims at once, so it keeps a separate wake-up listener
        /// for each.
        /// </summary>
        public class DragonCurseBuffStore : Buff
        {
            public const ulong mGuid = 0x9A7F5F1919DF0042;
            public DragonCurseBuffStore (BuffData info) : base(info) { }

            /// <summary>
            /// Each Sim's entry exists from OnAddition until OnRemoval.
            /// </summary>
            private Dictionary<Sim, EventListener> mWokeUpListeners = new Dictionary<Sim, EventListener>();

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Listens to kWokeUp only for this Sim; a second addition for the same Sim
                // replaces the stored entry.
                this.mWokeUpListeners[bm.Actor] = EventTracker.AddListener(EventTypeId.kWokeUp, new ProcessEventDelegate(this.OnSimWokeUp), bm.Actor);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                EventListener listener;
                // With no entry for the Sim there is nothing to unregister, so removal does
                // nothing.
                if (this.mWokeUpListeners.TryGetValue(bm.Actor, out listener))
                {
                    EventTracker.RemoveListener(listener);
                    this.mWokeUpListeners.Remove(bm.Actor);
                }
            }

            /// <summary>
            /// On each wake-up the Sim gains SlayerNap and loses WorkingHard if it has it;
            /// returning Keep leaves the listener active for later wake-ups until the buff is
            /// removed.
            /// </summary>
            private ListenerAction OnSimWokeUp(global::Sims3.Gameplay.EventSystem.Event e)
            {
                WokeUpEvent wakeUp = e as WokeUpEvent;
                if (wakeUp != null)
                {
                    Sim sim = wakeUp.Actor as Sim;
                    if (sim != null)
                    {
                        sim.BuffManager.AddElement(BuffNames.SlayerNap, Origin.None);
                        if (sim.BuffManager.HasElement(BuffNames.WorkingHard) == true)
                        {
                            sim.BuffManager.RemoveElement(BuffNames.WorkingHard);
                        }
                    }
                }

                return ListenerAction.Keep;
            }
        }

        // This is the buff given by the other three dragon types
        public class MarkOfTheDragon : Buff
        {
            /// <summary>
            /// Per-Sim state for a dragon mark: the owner, the time of the last motive bump and two
            /// parallel arrays in which MotivesToModValue[j] is added to MotivesToMod[j].
            /// </summary>
            public class BuffInstanceMarkOfTheDragon : BuffInstance
            {
                private SimDescription mOwningSim;
                /// <summary>
                /// Stays Invalid until OnAddition stamps the current time, so the first bump comes
                /// one period after the mark is applied.
                /// </summary>
                public DateAndTime LastTimeUpdated = DateAndTime.Invalid;

                /// <summary>
                /// Both arrays are walked with the same index j, so MotivesToModValue needs at
                /// least as many entries as MotivesToMod.
                /// </summary>
                public CommodityKind[] MotivesToMod;
                public float[] MotivesToModValue;

                public BuffInstanceMarkOfTheDragon()
                    : base()
                {
                }

                public BuffInstanceMarkOfTheDragon(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                }

                /// <summary>
                /// Keeps the owner so TargetSim can hand it to the motive update.
                /// </summary>
                public override void SetTargetSim(SimDescription targetSim)
                {
                    this.mOwningSim = targetSim;
                }

                public override SimDescription TargetSim
                {
                    get
                    {
                        return mOwningSim;
                    }
                }

                /// <summary>
                /// Runs on every timeout update but acts only once kMotivesUpdateFrequency minutes
                /// have passed; e.g. with the Red lists, every 3 minutes Hunger, Energy and Fun
                /// each gain 5, so Hunger at 20 becomes 25.
                /// </summary>
                public override void OnTimeOutUpdated()
                {
                    if (SimClock.ElapsedTime(TimeUnit.Minutes, LastTimeUpdated) >= MarkOfTheDragon.kMotivesUpdateFrequency)
                    {
                        // When the Sim has no instantiated body the motives are skipped, yet the
                        // timestamp still moves on, so that period's bump is lost.
                        Sim sim = this.TargetSim.CreatedSim;
                        if (sim != null)
                        {
                            for (int i = MotivesToMod.Length, j = 0; j < i; j += 1)
                            {
                                CommodityKind kind = MotivesToMod[j];
                                // A motive the Sim doesn't have is skipped rather than set.
                                if (sim.Motives.HasMotive(kind))
                                {
                                    sim.Motives.SetValue(kind, (sim.Motives.GetValue(kind) + MotivesToModValue[j]));
                                }
                            }
                        }

                        // Restarts from the current time rather than adding one period, so a late
                        // update gives one bump, not several.
                        LastTimeUpdated = SimClock.CurrentTime();
                    }

                    base.OnTimeOutUpdated();
                }
            }

            public MarkOfTheDragon(BuffData info)
                : base(info)
            {
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Stamps the start time before base addition; this cast relies on each subclass's
                // CreateBuffInstance returning a BuffInstanceMarkOfTheDragon.
                BuffInstanceMarkOfTheDragon bdragon = bi as BuffInstanceMarkOfTheDragon;
                bdragon.LastTimeUpdated = SimClock.CurrentTime();
                base.OnAddition(bm, bi, travelReaddition);
            }

            [TunableComment("Range: Positive Int.  Description: Indicates how frequently motives will be updated in minutes.")]
            [Tunable]
            private static int kMotivesUpdateFrequency = 3;
        }

        /// <summary>
        /// Red mark: its instances bump Hunger, Energy and Fun.
        /// </summary>
        public class RedDragonBuffStore : MarkOfTheDragon
        {
            public class BuffInstanceRedDragon : BuffInstanceMarkOfTheDragon
            {
                public BuffInstanceRedDragon()
                    : base()
                {
                }

                public BuffInstanceRedDragon(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                    // The arrays are assigned by reference, so every Red instance shares the
                    // static tunable arrays; Clone goes through this constructor, so copies get
                    // them too.
                    base.MotivesToMod = kMotivesToModify;
                    base.MotivesToModValue = kMotivesValues;
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceRedDragon(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
                }
            }

            public const ulong mGuid = 0x9A7F5F1919DF0044;

            public RedDragonBuffStore(BuffData info)
                : base(info)
            {
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceRedDragon(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Strips the Purple, Green and Snow marks before base addition, so none of them
                // stays alongside this one.
                bm.RemoveElement(BuffNames.PurpleDragon);
                bm.RemoveElement(BuffNames.GreenDragon);
                bm.RemoveElement(BuffNames.SnowDragon);
                base.OnAddition(bm, bi, travelReaddition);
            }

            [TunableComment("List of motives to modify.")]
            [Tunable]
            private static CommodityKind[] kMotivesToModify = new CommodityKind[] {CommodityKind.Hunger, CommodityKind.Energy, CommodityKind.Fun};

            [TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
            [Tunable]
            private static float[] kMotivesValues = new float[] { 5f, 5f, 5f };
        }

        /// <summary>
        /// Green mark: its instances bump Hunger and Hygiene by 5 each.
        /// </summary>
        public class GreenDragonBuffStore : MarkOfTheDragon
        {
            public class BuffInstanceGreenDragon : BuffInstanceMarkOfTheDragon
            {
                public BuffInstanceGreenDragon()
                    : base()
                {
                }

                public BuffInstanceGreenDragon(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                    : base(buff, buffGuid, effectValue, timeoutCount)
                {
                    // Same by-reference sharing of the static arrays as the Red mark, also reached
                    // through Clone.
                    base.MotivesToMod = kMotivesToModify;
                    base.MotivesToModValue = kMotivesValues;
                }

                public override BuffInstance Clone()
                {
                    return new BuffInstanceGreenDragon(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
                }
            }

            public const ulong mGuid = 0x9A7F5F1919DF0045;

            public GreenDragonBuffStore(BuffData info)
                : base(info)
            {
            }

            public override BuffInstance CreateBuffInstance()
            {
                return new BuffInstanceGreenDragon(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Strips the Nether, Purple and Snow marks before base addition.
                bm.RemoveElement(BuffNames.NetherDragon);
                bm.RemoveElement(BuffNames.PurpleDragon);
                bm.RemoveElement(BuffNames.SnowDragon);
                base.OnAddition(bm, bi, travelReaddition);
            }

            public override void OnRemoval(BuffManager bm, BuffInstance bi)
            {
                base.OnRemoval(bm, bi);
            }

            [TunableComment("List of motives to modify.")]
            [Tunable]
            private static CommodityKind[] kMotivesToModify = new CommodityKind[] {CommodityKind.Hunger, CommodityKind.Hygiene};

            [TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
            [Tunable]
            private static float[] kMotivesValues = new float[] { 5f, 5f };
        }

        public partial class PurpleDragonBuffStore : MarkOfTheDragon
        {
            public partial class BuffInstancePurpleDragon : BuffInstanceMarkOfTheDragon
            {
                public BuffInstancePurpleDragon()
                    : base()
                {
                }
            }

            public const ulong mGuid = 0x9A7F5F1919DF0046;

            public PurpleDragonBuffStore(BuffData info)
                : base(info)
            {
            }

            public override BuffInstance CreateBuffInstance()
            {
                // Builds the Purple instance from this buff's guid, effect value and timeout
                // minutes.
                return new BuffInstancePurpleDragon(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
            }

            public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
            {
                // Strips the Nether, Green and Snow marks before base addition.
                bm.RemoveElement(BuffNames.NetherDragon);
                bm.RemoveElement(BuffNames.GreenDragon);
                bm.RemoveElement(BuffNames.SnowDragon);
                base.OnAddition(bm, bi, travelReaddition);
            }

            /// <summary>
            /// Purple mark: Bladder, Comfort and Energy, paired index by index with kMotivesValues.
            /// </summary>
            [TunableComment("List of motives to modify.")]
            [Tunable]
            private static CommodityKind[] kMotivesToModify = new CommodityKind[] { CommodityKind.Bladder, CommodityKind.Comfort, CommodityKind.Energy };

            [TunableComment("List of values to modify.  Must match up with the entries in kMotivesToModify.")]
            [Tunable]
            private static float[] kMotivesValues = new float[] { 5f, 5f, 5f };
        }
    }
}
