// Part of the game stand-in: Sims3.Gameplay.Objects.Electronics (TVs and stereos that are on or off).
using Sims3.Gameplay.Abstracts;
using StandIn;

namespace Sims3.Gameplay.Objects.Electronics
{
    /// <summary>How loud a television or stereo plays.</summary>
    public enum SoundLevel
    {
        Off,
        Low,
        Medium,
        High,
        Max,
    }

    /// <summary>The game's television channels, by station name, and the one-shot reactions that
    /// their shows play (sync events), by name. The host's channels play none.</summary>
    public static class TVChannelData
    {
        public class TVChannel
        {
            public string SyncEventName;
        }

        public class SyncEventAttributes
        {
            public int MaxRandomAdditionToBaseFrequency;
            public float BaseFrequencyInSimMinutes;
            public float ChanceOfPlayingSyncEvent;
            public string JazzGraphOneShotStateName;
        }

        public static readonly System.Collections.Generic.Dictionary<string, TVChannel> sTVChannelDictionary = new System.Collections.Generic.Dictionary<string, TVChannel>
        {
            { "Gameplay/Excel/TV/TVChannel:ActionPlanet", new TVChannel() },
            { "Gameplay/Excel/TV/TVChannel:RomanticRendezvous", new TVChannel() },
            { "Gameplay/Excel/TV/TVChannel:KidZone", new TVChannel() },
            { "Gameplay/Excel/TV/TVChannel:HouseOfHorrors", new TVChannel() },
        };

        public static readonly System.Collections.Generic.Dictionary<string, SyncEventAttributes> sSyncEventAttributes = new System.Collections.Generic.Dictionary<string, SyncEventAttributes>();
    }

    public class TV : GameObject
    {
        public bool TurnedOn;

        public void TurnOff()
        {
            TurnedOn = false;
            Host.Log(this + " off");
        }

        public void TurnTvOn(object channel, object actor)
        {
            TurnedOn = true;
            Host.Log(this + " on");
        }
    }

    public class Stereo : GameObject
    {
        public bool TurnedOn;

        public void TurnOff()
        {
            TurnedOn = false;
            Host.Log(this + " off");
        }

        public void SwitchMusicToDance(object actor, object station)
        {
            TurnedOn = true;
            Host.Log(this + " on, dance music");
        }
    }
}
