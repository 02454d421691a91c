// Part of the game stand-in: Sims3.Gameplay.UI (the HUD's model).
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI.Responder
{
    /// <summary>The game's side of the UI, as the files reach it (Sims3.Gameplay.UI.Responder.Instance.HudModel):
    /// the HUD's model that the UI's responder holds. A namespace here, so that the files which
    /// import Sims3.Gameplay.UI and Sims3.UI still find one Responder, the UI's.</summary>
    public static class Instance
    {
        public static object HudModel
        {
            get { return Sims3.UI.Responder.Instance.HudModel; }
        }
    }
}

namespace Sims3.Gameplay.UI
{
    /// <summary>A place that the map's picker offers: a lot, by its id.</summary>
    public interface IMapTagPickerInfo
    {
        ulong LotId { get; }
    }

    public enum MapTagType
    {
        HomeLot,
        Venue,
        Lot,
    }

    /// <summary>A lot as the map's picker offers it, with what going there costs.</summary>
    public class MapTagPickerLotInfo : IMapTagPickerInfo
    {
        private readonly Sims3.Gameplay.Core.Lot mLot;
        public readonly MapTagType TagType;

        public MapTagPickerLotInfo(Sims3.Gameplay.Core.Lot lot, MapTagType type) : this(lot, type, false) { }

        public MapTagPickerLotInfo(Sims3.Gameplay.Core.Lot lot, MapTagType type, bool b)
        {
            mLot = lot;
            TagType = type;
        }

        public ulong LotId
        {
            get { return mLot.LotId; }
        }

        public virtual int Cost
        {
            get { return 0; }
        }
    }

    /// <summary>The map on which the player picks a place: the host's player picks the first
    /// offered, and none when none is.</summary>
    public static class MapTagPickerDialog
    {
        public static IMapTagPickerInfo Show(System.Collections.Generic.List<IMapTagPickerInfo> candidates, string title, string confirm)
        {
            StandIn.Host.Log("map picker: " + candidates.Count + " places" + (candidates.Count > 0 ? ", the first picked" : ""));
            return candidates.Count > 0 ? candidates[0] : null;
        }
    }

    /// <summary>The game's checks of its windows.</summary>
    public static class UIUtils
    {
        /// <summary>Whether a dialog may open now: no other holds the screen in the host's game.</summary>
        public static bool IsOkayToStartModalDialog() { return true; }
    }

    /// <summary>The live-mode dragging of objects: the host's player drags none.</summary>
    public class LiveDragHelperModel
    {
        public static readonly LiveDragHelperModel Singleton = new LiveDragHelperModel();

        public object TopDraggedObject
        {
            get { return null; }
        }
    }


    public class HudModel
    {
        /// <summary>Why an item left an inventory.</summary>
        public enum RemovedItemReasonEnum
        {
            Removed,
        }

        public void OnSimAgeChanged(ObjectGuid simId) { }

        private static object sSecondaryInventory;

        /// <summary>The object's inventory that the HUD shows beside the sim's.</summary>
        public object SecondaryInventory
        {
            get { return sSecondaryInventory; }
        }

        public static void OpenObjectInventoryForOwner(Sims3.Gameplay.Abstracts.GameObject owner)
        {
            sSecondaryInventory = owner.InventoryComp.InventoryUIModel;
            StandIn.Host.Log("inventory shown: " + owner);
        }
    }
}
