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
    }

    /// <summary>The balloons over a sim's head: traced, as a player sees them.</summary>
    public class ThoughtBalloonManager
    {
        public class BalloonData
        {
            public Sims3.SimIFace.ThumbnailKey Key;
            public ThoughtBalloonTypes BalloonType;

            public BalloonData(Sims3.SimIFace.ThumbnailKey key) { Key = key; }
        }

        private readonly Sims3.Gameplay.Actors.Sim mSim;

        public ThoughtBalloonManager(Sims3.Gameplay.Actors.Sim sim) { mSim = sim; }

        public void ShowBalloon(BalloonData balloon) { StandIn.Host.Log("balloon over " + mSim.FullName + ": " + balloon.BalloonType); }
    }
}
