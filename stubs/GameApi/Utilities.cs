// Part of the game stand-in: Sims3.Gameplay.Utilities (strings and the clock).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>There is no string table: a string is its key, followed by its parameters.</summary>
    public static class Localization
    {
        public const string Ellipsis = "...";

        public static string LocalizeString(string key, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return key;
            }
            List<string> parts = new List<string>();
            foreach (object p in parameters)
            {
                Sim sim = p as Sim;
                parts.Add(sim != null ? sim.FullName : Convert.ToString(p));
            }
            return key + " (" + string.Join(", ", parts) + ")";
        }

        public static string LocalizeString(bool isFemale, string key, params object[] parameters)
        {
            return LocalizeString(key, parameters);
        }
    }

    public struct DateAndTime
    {
        public long Ticks;

        public DateAndTime(long ticks) { Ticks = ticks; }
    }

    /// <summary>The game's clock, in simulator ticks; the host moves it forward.</summary>
    public static class SimClock
    {
        public const long kTicksPerMinute = 10;

        public static long CurrentTicks
        {
            get { return Host.Scheduler.Now; }
        }

        public static DateAndTime CurrentTime() { return new DateAndTime(CurrentTicks); }

        public static long ConvertToTicks(float time, TimeUnit unit)
        {
            return (long)Math.Round(time * MinutesPer(unit) * kTicksPerMinute);
        }

        public static float ConvertFromTicks(long ticks, TimeUnit unit)
        {
            return ticks / (float)kTicksPerMinute / MinutesPer(unit);
        }

        public static float ElapsedTime(TimeUnit unit, DateAndTime start)
        {
            return ConvertFromTicks(CurrentTicks - start.Ticks, unit);
        }

        private static float MinutesPer(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Seconds: return 1f / 60f;
                case TimeUnit.Hours: return 60f;
                case TimeUnit.Days: return 1440f;
                case TimeUnit.Weeks: return 10080f;
                default: return 1f;
            }
        }
    }
}
