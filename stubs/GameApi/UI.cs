// Part of the game stand-in: Sims3.UI (what a player would see goes to the host's trace).
using System.Collections.Generic;
using StandIn;

namespace Sims3.UI
{
    public class StyledNotification
    {
        public enum NotificationStyle
        {
            kGameMessagePositive,
            kGameMessageNegative,
            kSimTalking,
            kCelebrityUpdate,
            kSystemMessage,
            kGameSpecific,
            kAddToGameplayHistory,
            kMessageTypeNotification,
            kDebugAlert,
        }

        public struct Format
        {
            public string mTNSText;
            public NotificationStyle mStyle;

            public Format(string text, NotificationStyle style)
            {
                mTNSText = text;
                mStyle = style;
            }

            public Format(string text, Sims3.SimIFace.ObjectGuid objectA, NotificationStyle style)
                : this(text, style)
            {
            }

            public Format(string text, Sims3.SimIFace.ObjectGuid objectA, Sims3.SimIFace.ObjectGuid objectB, NotificationStyle style)
                : this(text, style)
            {
            }
        }

        public static StyledNotification Show(Format format)
        {
            Host.Log("notification: " + format.mTNSText);
            return new StyledNotification();
        }
    }
}

namespace Sims3.UI
{
    /// <summary>A picker's tabs of rows; the host answers with the first row offered.</summary>
    public static class ObjectPicker
    {
        public class RowInfo
        {
            public object Item;
            public List<ColumnInfo> ColumnInfo;

            public RowInfo(object item) { Item = item; }

            public RowInfo(object item, List<ColumnInfo> columns)
            {
                Item = item;
                ColumnInfo = columns;
            }
        }

        public abstract class ColumnInfo
        {
        }

        public class ThumbAndTextColumn : ColumnInfo
        {
            public string Text;

            public ThumbAndTextColumn(Sims3.SimIFace.ThumbnailKey thumbnail, string text) { Text = text; }
        }

        public class TextColumn : ColumnInfo
        {
            public string Text;

            public TextColumn(string text) { Text = text; }
        }

        public class TabInfo
        {
            public List<RowInfo> RowInfo = new List<RowInfo>();

            public TabInfo() { }

            public TabInfo(string icon, string name, List<RowInfo> rows) { RowInfo = rows; }
        }

        public class HeaderInfo
        {
            public HeaderInfo() { }

            public HeaderInfo(string name, string tooltip, int width) { }
        }
    }

    /// <summary>The game's UI: the host shows none.</summary>
    public class Responder
    {
        public static readonly Responder Instance = new Responder();

        private static readonly Sims3.Gameplay.UI.HudModel sHudModel = new Sims3.Gameplay.UI.HudModel();

        /// <summary>The HUD's model: the host shows no HUD, so it does nothing.</summary>
        public object HudModel
        {
            get { return sHudModel; }
        }
    }

    /// <summary>The meter over a sim's head: traced when it shows and hides.</summary>
    public static class ProgressMeter
    {
        public static void ShowProgressMeter(Sims3.Gameplay.Actors.Sim sim, float progress, GlowType glow) { Host.Log("progress of " + sim.FullName + ": " + (int)(progress * 100) + " %"); }

        public static void UpdateProgressMeter(Sims3.Gameplay.Actors.Sim sim, float progress, GlowType glow) { }

        public static void HideProgressMeter(Sims3.Gameplay.Actors.Sim sim, bool a) { Host.Log("progress of " + sim.FullName + " hidden"); }

        public enum GlowType
        {
            None,
            Positive,
            BlinkToValue,
            GlowToValue,
            High,
        }
    }

    public abstract class Tooltip
    {
    }

    /// <summary>A tooltip whose text its callback gives each time it shows.</summary>
    public class LiveUpdateSimpleTextTooltip : Tooltip
    {
        public LiveUpdateSimpleTextTooltip(System.Func<string> text) { }
    }

    public class SimpleTextTooltip : Tooltip
    {
        public SimpleTextTooltip(string text) { Text = text; }

        public string Text { get; private set; }
    }

    public class WindowBase
    {
    }

    /// <summary>The game's windows: the host shows none.</summary>
    public static class UIManager
    {
        public static WindowBase GetModalWindow() { return null; }
    }

    public interface ISellableUIItem
    {
    }

    /// <summary>An item that the player may take back from what is sold.</summary>
    public interface ICancelSellableUIItem : ISellableUIItem
    {
    }

    /// <summary>An item that a shop offers.</summary>
    public interface IShopItem
    {
    }

    public class SellableUIItem : ISellableUIItem
    {
        public SellableUIItem(object item, string name, int value) { }
    }

    /// <summary>An item of a store's catalog: a price, and the callback that makes it.</summary>
    public class StoreItem
    {
        public delegate Sims3.SimIFace.ObjectGuid CreateObjectCallback(object customData, ref Sims3.SimIFace.Simulator.ObjectInitParameters initData, Sims3.Gameplay.Objects.Quality quality);

        public StoreItem(string name, float price, object customData, Sims3.SimIFace.ThumbnailKey thumbnail, string model, CreateObjectCallback createObject, object a, object b)
        {
            Name = name;
            Price = price;
            CustomData = customData;
            CreateObject = createObject;
        }

        public string Name { get; private set; }
        public float Price { get; private set; }
        public object CustomData { get; private set; }
        public CreateObjectCallback CreateObject { get; private set; }
    }

    /// <summary>A store's item that may be bought up to a number of times.</summary>
    public class LimitedQuantityStoreItem : StoreItem
    {
        public int Limit;
        public bool SetPurchasedPrice;
        public bool HideQuantity;

        public LimitedQuantityStoreItem(string name, float price, object customData, Sims3.SimIFace.ThumbnailKey thumbnail, string id, CreateObjectCallback createObject, object a, object b, int limit)
            : base(name, price, customData, thumbnail, id, createObject, a, b)
        {
            Limit = limit;
        }
    }

    /// <summary>An object the player may leave with a register to be sold for them.</summary>
    public class ConsignableUIItem : ISellableUIItem
    {
        public delegate void ConsignedCallback(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Interfaces.IGameObject obj);

        public readonly Sims3.Gameplay.Abstracts.GameObject Object;
        public readonly ConsignedCallback Consigned;

        public ConsignableUIItem(Sims3.Gameplay.Abstracts.GameObject obj, string name, int value, int lifespan, ConsignedCallback consigned)
        {
            Object = obj;
            Consigned = consigned;
        }
    }

    /// <summary>The dialog in which the player takes consigned items back: the host's player takes
    /// the first item offered.</summary>
    public static class CancelConsignDialog
    {
        public static List<ICancelSellableUIItem> Show(string lotName, string simName, Sims3.SimIFace.ThumbnailKey thumbnail, List<ICancelSellableUIItem> items)
        {
            return items.Count > 0 ? new List<ICancelSellableUIItem> { items[0] } : null;
        }
    }

    public static class ShoppingModel
    {
        public static object CurrentStore;
    }

    public static class EAText
    {
        public static string GetMoneyString(long amount) { return "§" + amount; }
    }

    public class UIMouseEventArgs
    {
    }

    /// <summary>A dialog that asks the player for text: the host answers with a name.</summary>
    public static class StringInputDialog
    {
        public enum Validation
        {
            None,
            SimNameText,
            Text,
        }

        public const string kHostAnswer = "Pip";

        public static string Show(string title, string message, string defaultText) { return Show(title, message, defaultText, 0, Validation.None); }

        public static string Show(string title, string message, string defaultText, int maxLength, Validation validation)
        {
            Host.Log("dialog: " + title + ": " + message + " -> " + kHostAnswer);
            return kHostAnswer;
        }
    }

    /// <summary>A question with two answers: the host's player takes the first.</summary>
    public static class TwoButtonDialog
    {
        public static bool Show(string question, string first, string second)
        {
            Host.Log("dialog: " + question + " -> " + first);
            return true;
        }
    }

    public static class SimpleMessageDialog
    {
        public static void Show(string title, string message)
        {
            Host.Log("dialog: " + title + ": " + message.TrimEnd('\n').Replace("\n", " | "));
        }
    }
}

namespace Sims3.UI.Hud
{
    [System.Flags]
    public enum OccultTypes : uint
    {
        None = 0,
        Vampire = 0x1,
        Werewolf = 0x2,
        Fairy = 0x4,
        Witch = 0x8,
        Genie = 0x10,
        Mummy = 0x20,
        Frankenstein = 0x40,
        Unicorn = 0x80,
        PlantSim = 0x100,
        Mermaid = 0x200,
        SuperToddler = 0x400,
    }

    public enum OccultTypesAll : uint
    {
        None = 0,
    }

    public interface IInteractionInstance
    {
    }
}

namespace Sims3.UI.CAS
{
    /// <summary>A sim's description as the UI reads it.</summary>
    public interface ISimDescription
    {
    }

    public static class CASBasics
    {
        public static int GetMaxNameLength() { return 32; }
    }
}
