// Part of the game stand-in: Sims3.Gameplay.EventSystem (the game's events).
using StandIn;

namespace Sims3.Gameplay.EventSystem
{
    public enum EventTypeId
    {
        kEventNone,
        kAteGreatDog,
    }

    public static class EventTracker
    {
        public static void SendEvent(EventTypeId id, object actor)
        {
            Host.Log("event: " + id + " (" + actor + ")");
        }
    }
}
