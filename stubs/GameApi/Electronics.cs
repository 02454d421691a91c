// Part of the game stand-in: Sims3.Gameplay.Objects.Electronics (TVs and stereos that are on or off).
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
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

    /// <summary>The game's dance floor: sims dance on it to the music of the room.</summary>
    public class DanceFloor : GameObject, IDanceable
    {
        public class Tuning
        {
        }

        public virtual Tuning TuningDanceFloor
        {
            get { return null; }
        }

        public bool ProvidesDanceableMusic
        {
            get { return false; }
        }

        public bool AllowsDance
        {
            get { return true; }
        }

        public bool AllowsClubDance
        {
            get { return true; }
        }

        public bool AllowsSlowDance
        {
            get { return true; }
        }

        public float DanceRadius
        {
            get { return 3f; }
        }
    }

    /// <summary>How well a sim dances, for the animation.</summary>
    public enum DanceExpertise
    {
        Novice,
        Intermediate,
        Expert,
    }

    public class Stereo : GameObject, IDanceable
    {
        public bool TurnedOn;

        /// <summary>The skill points a minute that dancing gives, and the more that a sim better at
        /// club dancing than at dancing gets.</summary>
        public static float RateOfSkillGainForDancing = 2f;
        public static float BonusRateOfSkillGainForDancing = 1f;
        public static float RateOfSkillGainForClubDancing = 2f;

        /// <summary>Whether the sim may dance a basic or a club dance to the object's music: a human
        /// child or older.</summary>
        public static bool SimCanBaseDance(Sim sim, IGameObject obj) { return sim.IsHuman && sim.SimDescription.ChildOrAbove; }

        public static bool SimCanClubDance(Sim sim, IGameObject obj) { return sim.IsHuman && sim.SimDescription.TeenOrAbove; }

        /// <summary>Whether the object is in a dance club: the host's lot is no club.</summary>
        public static bool ObjectIsInDanceClub(IGameObject obj) { return false; }

        /// <summary>Whether the sim hears the music of a party's place: the host throws no party.</summary>
        public static bool PartySimIsGettingMusicFromPartyLocation(Sim sim, IGameObject obj) { return false; }

        /// <summary>The sim listens to the stereo: its music's mood reaches the sim.</summary>
        public void AddSimListener(Sim sim) { }

        /// <summary>A stereo plays music to dance to while it is on, within its radius.</summary>
        public bool ProvidesDanceableMusic
        {
            get { return TurnedOn; }
        }

        public bool AllowsDance
        {
            get { return true; }
        }

        public bool AllowsClubDance
        {
            get { return true; }
        }

        public bool AllowsSlowDance
        {
            get { return true; }
        }

        public float DanceRadius
        {
            get { return 10f; }
        }

        /// <summary>The game's dance of a sim with another to the music: traced.</summary>
        public class DanceTogetherA : Interaction<Sim, Sim>
        {
            public class Definition : InteractionDefinition<Sim, Sim, DanceTogetherA>
            {
                public IDanceable Danceable;

                public Definition() { }

                public Definition(IDanceable danceable) { Danceable = danceable; }
            }

            protected override bool Run()
            {
                Host.Log(Actor.FullName + " dances with " + Target.FullName);
                return true;
            }
        }

        /// <summary>The game's dance of a sim by itself to the music, that the store's dances derive from.</summary>
        public class DanceSolo : Interaction<Sim, IDanceable>
        {
            protected override bool Run() { return BaseRun(true); }

            /// <summary>The game's solo dance: the sim dances to the music until it is told to stop.</summary>
            protected bool BaseRun(bool b)
            {
                Host.Log(Actor.FullName + " dances");
                return DoLoop(ExitReason.Default);
            }

            public static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Objects/Electronics/Stereo/DanceSolo:" + name, parameters);
            }

            public DanceFloor mDanceFloor;
            public IGameObject mReservedJig;
            public IGameObject mDancingJig;
            public bool mHasBonusSkillGain;
            public int IndexOnDancePositions;

            /// <summary>The stereo that the dance is to: the target, or the stereo in its room.</summary>
            public Stereo TargetStereo
            {
                get
                {
                    Stereo stereo = Target as Stereo;
                    if (stereo == null && Target.LotCurrent != null)
                    {
                        Stereo[] stereos = Target.LotCurrent.GetObjects<Stereo>();
                        stereo = stereos.Length > 0 ? stereos[0] : null;
                    }
                    return stereo;
                }
            }

            /// <summary>A tick of the sim's dance loop, a basic or a club dance's.</summary>
            protected virtual void DanceSoloDelegate(StateMachineClient smc, LoopData loopData) { }

            protected virtual void BasicClubDanceSoloDelegate(StateMachineClient smc, LoopData loopData) { }

            protected virtual void ClubDanceSoloDelegate(StateMachineClient smc, LoopData loopData) { }
        }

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
