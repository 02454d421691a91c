// Part of the game stand-in: the game's own objects that the files look for or make (cars,
// mirrors, dressers, computers, phones).
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using StandIn;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class CarOwnable : GameObject
    {
    }
}

namespace Sims3.Gameplay.Objects.Decorations
{
    public class Mirror : GameObject
    {
    }
}

namespace Sims3.Gameplay.Objects.ShelvesStorage
{
    public class Dresser : GameObject
    {
    }
}

namespace Sims3.Gameplay.Objects.Electronics
{
    public class Computer : GameObject
    {
        public static int RandomComputerSeed = 0;
    }

    public abstract class PhoneCall
    {
        public enum AnswerType
        {
            DoubleClick,
            Ignore,
        }

        public virtual AnswerType GetAnswerType() { return AnswerType.DoubleClick; }

        protected internal virtual void OnAnswered() { }

        protected internal virtual void OnMissed() { }
    }

    public abstract class SimPhoneCall : PhoneCall
    {
        protected SimPhoneCall() { }

        protected SimPhoneCall(Sim target) { Target = target; }

        public Sim Target { get; private set; }
    }

    /// <summary>Calls to the household's phone: the host's player answers each one.</summary>
    public static class PhoneService
    {
        public static void PlaceCall(PhoneCall call, float timeoutMinutes)
        {
            Host.Log("phone call answered");
            call.OnAnswered();
        }
    }
}
