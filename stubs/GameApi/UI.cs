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
            kSystemMessage,
            kGameSpecific,
            kAddToGameplayHistory,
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

            public RowInfo(object item) { Item = item; }
        }

        public class TabInfo
        {
            public List<RowInfo> RowInfo = new List<RowInfo>();
        }

        public class HeaderInfo
        {
        }
    }

    /// <summary>The game's UI: the host shows none, so its HUD model is empty.</summary>
    public class Responder
    {
        public static readonly Responder Instance = new Responder();

        public object HudModel
        {
            get { return null; }
        }
    }

    public static class ProgressMeter
    {
        public enum GlowType
        {
            None,
            Positive,
        }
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
        }

        public const string kHostAnswer = "Pip";

        public static string Show(string title, string message, string defaultText, int maxLength, Validation validation)
        {
            Host.Log("dialog: " + title + ": " + message + " -> " + kHostAnswer);
            return kHostAnswer;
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
    public interface IInteractionInstance
    {
    }
}

namespace Sims3.UI.CAS
{
    public static class CASBasics
    {
        public static int GetMaxNameLength() { return 32; }
    }
}
