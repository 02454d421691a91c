// Part of the game stand-in: Sims3.Gameplay.Objects.Electronics (TVs and stereos that are on or off).
using Sims3.Gameplay.Abstracts;
using StandIn;

namespace Sims3.Gameplay.Objects.Electronics
{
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
