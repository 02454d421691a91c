// Part of the game stand-in: Sims3.Gameplay.EventSystem (the game's events).
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Socializing;
using StandIn;

namespace Sims3.Gameplay.EventSystem
{
    public enum EventTypeId
    {
        kEventNone,
        kBurnedFestiveFood,
        kClean,
        kDoneEating,
        kVotedChef,
        kAteGreatDog,
        kSocialKiss,
        FishingLoop,
        CaughtFish,
        kInteractedWithObject,
        kTookASelfBath,
        kTookAShower,
        kTookColdShower,
        kUsedObject,
        kWorkoutForHealth,
        kBasketballArcadeDefeat,
        kBasketballArcadeGameFinished,
        kBasketballArcadeVictory,
        kWonBasketballArcadeChallenge,
        kWouldBeNice,
        kSprayPlant,
        kUsedMotivationalDevice,
        kWateredPlant,
        kEvaluatingSkillTrainingWithAnotherSim,
        kCleanUpPile,
        kEatMeal,
        kOpenDishwasher,
        kAteMeal,
        kCleanedCounter,
        kTimePassedWatchingTV,
        kHadAChild,
        kRomanced,
        kSimLeftLot,
        kSimWokeUp,
        kConsignmentItemSold,
        kMadeMoneySellingVeggies,
        kMarriageProposal,
        kOncePerUpdateWorking,
        kBasketballDunking,
        kBasketballShooting,
        kTimeSpentDoingAthleticWork,
        kOncePerUpdateInSocialInteractionWorld,
        kChallengePlayerWons,
        kChallengerPlayerLoses,
        kChallengePlayerFourInARow,
        kChallengePlayerLaserTag,
        kStartedCuddle,
        kSocialInteractionStarted,
        kJacuzziFade,
        kGamedOnTablet,
        kGamedOnTabletAtVenue,
        kDoHomeworkOnTablet,
        kFinishedHomework,
        kKissedSim,
        kWokeUp,
    }

    public class Event
    {
        public Event(EventTypeId id) { Id = id; }

        public Event(EventTypeId id, Sim actor, object target)
        {
            Id = id;
            Actor = actor;
            TargetObject = target as Sims3.Gameplay.Interfaces.IGameObject;
        }

        public EventTypeId Id { get; private set; }
        public Sim Actor { get; private set; }
        public Sims3.Gameplay.Interfaces.IGameObject TargetObject { get; private set; }
    }

    public enum ListenerAction
    {
        Keep,
        Remove,
    }

    public delegate ListenerAction ProcessEventDelegate(Event e);

    /// <summary>A function that hears the events of one id.</summary>
    public class EventListener
    {
        public readonly EventTypeId Id;
        public readonly ProcessEventDelegate Process;
        /// <summary>The sim whose events alone it hears, if any.</summary>
        public object Actor;

        public EventListener(EventTypeId id, ProcessEventDelegate process)
        {
            Id = id;
            Process = process;
        }
    }

    /// <summary>A sim wakes up from sleep.</summary>
    /// <summary>A sim worked on its homework.</summary>
    public class HomeworkEvent : Event
    {
        public HomeworkEvent(EventTypeId id, Sim actor, object target, Sims3.Gameplay.Objects.Homework homework) : base(id, actor, homework) { }
    }

    public class WokeUpEvent : Event
    {
        public WokeUpEvent(Sims3.Gameplay.Actors.Sim actor) : base(EventTypeId.kSimWokeUp, actor, null) { }
    }

    /// <summary>
    /// In this stub, FertilizePlantEvent, TimePassedEvent, SocialEvent, IncrementalEvent,
    /// FishingLoopEvent and CaughtFishEvent keep only their id and drop the sim and their other
    /// arguments, unlike the game's events, which keep the actor they are given. Their Actor is
    /// therefore null, so a listener tied to one sim never hears them.
    /// </summary>
    public class FertilizePlantEvent : Event
    {
        public FertilizePlantEvent(EventTypeId id, Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Objects.Gardening.Plant plant, Sims3.Gameplay.Interfaces.IGameObject fertilizer) : base(id) { }
    }

    public class TimePassedEvent : Event
    {
        public TimePassedEvent(EventTypeId id, Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Interfaces.IGameObject target, float minutes) : base(id) { }
    }

    public class SocialEvent : Event
    {
        public SocialEvent(EventTypeId id, Sim actor, Sim target, string social, bool a, bool b, bool c, CommodityTypes commodity) : base(id) { }
    }

    public class IncrementalEvent : Event
    {
        public IncrementalEvent(EventTypeId id, Sim actor, object target, float amount) : base(id) { }
    }

    public class FishingLoopEvent : Event
    {
        public FishingLoopEvent(EventTypeId id, Sim actor, WaterTypes water, float time) : base(id) { }
    }

    public class CaughtFishEvent : Event
    {
        public CaughtFishEvent(EventTypeId id, Sim actor, Fish fish, string titleKey) : base(id) { }
    }

    /// <summary>The game's events, for its opportunities and wishes: the host traces each one, but
    /// the loops' own ticks.</summary>
    public static class EventTracker
    {
        private static readonly System.Collections.Generic.List<EventListener> sListeners = new System.Collections.Generic.List<EventListener>();

        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate process)
        {
            EventListener listener = new EventListener(id, process);
            sListeners.Add(listener);
            return listener;
        }

        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate process, object a, object b) { return AddListener(id, process); }

        /// <summary>Listens to the events of the id that the actor's sim raises.</summary>
        public static EventListener AddListener(EventTypeId id, ProcessEventDelegate process, object actor)
        {
            EventListener listener = AddListener(id, process);
            listener.Actor = actor;
            return listener;
        }

        public static void RemoveListener(EventListener listener) { sListeners.Remove(listener); }

        public static void RemoveAllListeners() { sListeners.Clear(); }

        public static void SendEvent(EventTypeId id, object actor)
        {
            Host.Log("event: " + id + " (" + actor + ")");
            Dispatch(new Event(id, actor as Sim, null));
        }

        public static void SendEvent(EventTypeId id, object actor, object target)
        {
            Host.Log("event: " + id + " (" + actor + ", " + target + ")");
            Dispatch(new Event(id, actor as Sim, target));
        }

        public static void SendEvent(Event e)
        {
            if (!(e is FishingLoopEvent || e is TimePassedEvent))
            {
                Host.Log("event: " + e.Id);
            }
            Dispatch(e);
        }

        /// <summary>Hands the event to the listeners of its id; one that answers Remove stops listening.</summary>
        private static void Dispatch(Event e)
        {
            foreach (EventListener listener in sListeners.ToArray())
            {
                if (listener.Id == e.Id && (listener.Actor == null || listener.Actor == e.Actor) && listener.Process(e) == ListenerAction.Remove)
                {
                    sListeners.Remove(listener);
                }
            }
        }
    }
}
