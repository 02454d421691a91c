// Part of the game stand-in: Sims3.Gameplay.CAS (sim descriptions).
namespace Sims3.Gameplay.CAS
{
    public class SimDescription
    {
        public enum DeathType
        {
            None,
            Electrocuted,
        }

        public string FirstName;
        public string LastName;
        public bool IsFemale;
        public bool IsRobot;
        public bool Dead;

        public string FullName
        {
            get { return FirstName + " " + LastName; }
        }
    }
}
