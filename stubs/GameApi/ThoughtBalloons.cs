// Part of the game stand-in: Sims3.Gameplay.ThoughtBalloons (balloons over sims' heads: nothing is drawn).
namespace Sims3.Gameplay.ThoughtBalloons
{
    public enum ThoughtBalloonTypes
    {
        kSpeechBalloon,
        kHappyBalloon,
        kHappyThought,
        kDangerSad,
        kBountyOnHead,
        kColorOverlayIdeaBalloon,
        Aux,
    }

    public enum ThoughtBalloonAxis
    {
        kNeutral,
        kDistress,
        kAngry,
        kHappy,
        Angry = kAngry,
        Happy = kHappy,
        kDislike,
        kLike,
        Character,
    }

    public enum ThoughtBalloonDuration
    {
        kShort,
        Medium,
        Short,
        ShortLoop,
    }

    public enum ThoughtBalloonPriority
    {
        Low,
        High,
    }

    [System.Flags]
    public enum ThoughtBalloonFlags
    {
        None = 0,
    }

    public enum ThoughtBalloonCooldown
    {
        None,
        ShortTime,
    }

    /// <summary>The balloons over a sim's head: traced, as a player sees them.</summary>
    public class ThoughtBalloonManager
    {
        public class BalloonData
        {
            public Sims3.SimIFace.ThumbnailKey Key;
            public string Icon;
            public ThoughtBalloonTypes BalloonType;
            public ThoughtBalloonPriority mPriority;
            public ThoughtBalloonCooldown mCoolDown;
            public ThoughtBalloonAxis LowAxis;
            public ThoughtBalloonDuration Duration;

            public BalloonData(Sims3.SimIFace.ThumbnailKey key) { Key = key; }

            public BalloonData(string icon) { Icon = icon; }
        }

        /// <summary>A balloon of two icons, the second beside the first.</summary>
        public class DoubleBalloonData : BalloonData
        {
            public string SecondIcon;

            public DoubleBalloonData(string icon, string secondIcon) : base(icon) { SecondIcon = secondIcon; }
        }

        private readonly Sims3.Gameplay.Actors.Sim mSim;

        public ThoughtBalloonManager(Sims3.Gameplay.Actors.Sim sim) { mSim = sim; }

        /// <summary>Whether a balloon shows over the sim: each shows for a moment only.</summary>
        public bool HasBallon
        {
            get { return false; }
        }

        public void ShowBalloon(BalloonData balloon) { StandIn.Host.Log("balloon over " + mSim.FullName + ": " + (balloon.Icon ?? balloon.BalloonType.ToString())); }
    }
}
