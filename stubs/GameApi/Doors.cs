// Part of the game stand-in: the game's doors (Door, DoorSingle) and portals. The game's routing
// asks a door whether a sim may pass and tells it when one did: RouteThrough does that here.
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Abstracts
{
    public class Door : GameObject
    {
        public enum tState
        {
            Closed,
            Opening,
            Open,
            OpenSetting,
            OpenClosing,
            Closing,
        }

        public override void OnStartup()
        {
            AddComponent<DoorPortalComponent>(new object[0]);
        }

        protected virtual bool CanBeLocked
        {
            get { return true; }
        }

        public virtual PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor) { return PortalRestriction.kNone; }

        protected virtual void OnWalkedThrough(Sim actor) { }

        protected virtual bool SetDoorState(uint doorIndex, tState newState) { return true; }

        protected virtual void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions) { }

        /// <summary>The room on the door's other side: the lot has rooms 0 and 1 here.</summary>
        public int GetAdjoiningRoom(int roomId) { return roomId == 0 ? 1 : 0; }

        /// <summary>The game's routing through the door: the sim passes when the door allows it,
        /// the door opening and closing behind it.</summary>
        public bool RouteThrough(Sim actor)
        {
            if ((IsAllowedThrough(actor.RoomId, GetAdjoiningRoom(actor.RoomId), actor) & PortalRestriction.kRestricted) == PortalRestriction.kRestricted)
            {
                Host.Log(actor.FullName + " stopped at " + this);
                return false;
            }
            SetDoorState(0, tState.Open);
            OnWalkedThrough(actor);
            SetDoorState(0, tState.Closing);
            actor.RoomId = GetAdjoiningRoom(actor.RoomId);
            Host.Log(actor.FullName + " walked through " + this);
            return true;
        }
    }

    public class DoorSingle : Door
    {
    }
}

namespace Sims3.Gameplay.ObjectComponents
{
    using Sims3.Gameplay.Abstracts;

    public class PortalComponent : ObjectComponent
    {
        public class LaneInfo
        {
        }

        protected PortalComponent() { }

        protected PortalComponent(GameObject owner) : base(owner) { }

        public virtual void OnLaneLocked(Sim s, LaneInfo lane) { }

        public virtual void OnLaneUnlocked(Sim s, LaneInfo lane) { }
    }

    public class DoorPortalComponent : PortalComponent
    {
        public DoorPortalComponent() { }

        public DoorPortalComponent(GameObject owner) : base(owner) { }
    }
}
