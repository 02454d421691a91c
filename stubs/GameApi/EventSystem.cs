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
    }

    public class Event
    {
        public Event(EventTypeId id) { Id = id; }

        public EventTypeId Id { get; private set; }
    }

    public class FertilizePlantEvent : Event
    {
        public FertilizePlantEvent(EventTypeId id, Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Objects.Gardening.Plant plant, Sims3.Gameplay.Interfaces.IGameObject fertilizer) : base(id) { }
    }

    public class TimePassedEvent : Event
    {
        public TimePassedEvent(EventTypeId id, Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, float minutes) : base(id) { }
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
        public static void SendEvent(EventTypeId id, object actor)
        {
            Host.Log("event: " + id + " (" + actor + ")");
        }

        public static void SendEvent(EventTypeId id, object actor, object target)
        {
            Host.Log("event: " + id + " (" + actor + ", " + target + ")");
        }

        public static void SendEvent(Event e)
        {
            if (!(e is FishingLoopEvent))
            {
                Host.Log("event: " + e.Id);
            }
        }
    }
}
