// Part of the game stand-in: Sims3.Gameplay.Utilities (strings and the clock).
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using StandIn;

namespace Sims3.Gameplay.Utilities
{
    public static class SimClockUtils
    {
        /// <summary>The time given in words: "N hours".</summary>
        public static string GetTextRelativeExact(Sims3.SimIFace.TimeUnit unit, float value, bool b) { return value + " " + unit; }
    }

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

        /// <summary>The string for the sims of those genders: its key, as for one sim.</summary>
        public static string LocalizeString(bool[] isFemale, string key, params object[] parameters)
        {
            return LocalizeString(key, parameters);
        }
    }

    public struct DateAndTime : IEquatable<DateAndTime>
    {
        /// <summary>What an unset time holds; the clock starts a day or more on, so it gives no such time.</summary>
        public static readonly DateAndTime Invalid = new DateAndTime(0);
        public long Ticks;

        public DateAndTime(long ticks) { Ticks = ticks; }

        public int CompareTo(DateAndTime other) { return Ticks.CompareTo(other.Ticks); }

        public DateAndTime(int minutes, int seconds) { Ticks = SimClock.ConvertToTicks(minutes + seconds / 60f, TimeUnit.Minutes); }

        /// <summary>The hour of the day, the world's first day beginning at midnight.</summary>
        public int Hour
        {
            get { return (int)(SimClock.ConvertFromTicks(Ticks, TimeUnit.Hours) % 24); }
        }

        /// <summary>The minute of the hour.</summary>
        public int Minute
        {
            get { return (int)(SimClock.ConvertFromTicks(Ticks, TimeUnit.Minutes) % 60); }
        }

        public static DateAndTime operator +(DateAndTime a, DateAndTime b) { return new DateAndTime(a.Ticks + b.Ticks); }
        public static DateAndTime operator -(DateAndTime a, DateAndTime b) { return new DateAndTime(a.Ticks - b.Ticks); }
        public static bool operator <(DateAndTime a, DateAndTime b) { return a.Ticks < b.Ticks; }
        public static bool operator >(DateAndTime a, DateAndTime b) { return a.Ticks > b.Ticks; }

        public bool Equals(DateAndTime other) { return Ticks == other.Ticks; }
        public override bool Equals(object obj) { return obj is DateAndTime && Equals((DateAndTime)obj); }
        public override int GetHashCode() { return Ticks.GetHashCode(); }
        public static bool operator ==(DateAndTime a, DateAndTime b) { return a.Ticks == b.Ticks; }
        public static bool operator !=(DateAndTime a, DateAndTime b) { return a.Ticks != b.Ticks; }
    }

    /// <summary>The game's name lists, here a few of each.</summary>
    public static class SimUtils
    {
        private static readonly string[] sMaleNames = { "Arlo", "Bram", "Cyril", "Desmond" };
        private static readonly string[] sFemaleNames = { "Alma", "Beatrix", "Celia", "Delphine" };
        private static readonly string[] sFamilyNames = { "Frogmore", "Pondsworth", "Reed", "Lilypad" };

        public static string GetRandomGivenName(bool isMale, WorldName world) { return RandomUtil.GetRandomObjectFromList(isMale ? sMaleNames : sFemaleNames); }

        public static string GetRandomFamilyName(WorldName world) { return RandomUtil.GetRandomObjectFromList(sFamilyNames); }
    }

    /// <summary>What is installed of the game: the host plays with every pack installed.</summary>
    public static class GameUtils
    {
        public static bool IsInstalled(ProductVersion version) { return true; }

        public static WorldName GetCurrentWorld() { return WorldName.Home; }

        /// <summary>Whether the household plays in the future: the host's plays now.</summary>
        public static bool IsFutureWorld() { return false; }

        /// <summary>Whether the household is on vacation abroad: the host's plays at home.</summary>
        public static bool IsOnVacation() { return false; }
    }

    public interface IAlarmOwner
    {
    }

    /// <summary>The game's alarms that belong to no object.</summary>
    public class AlarmManager
    {
        public static readonly AlarmManager Global = new AlarmManager();

        public AlarmHandle AddAlarmRepeating(float time, TimeUnit unit, AlarmTimerCallback callback, float repeat, TimeUnit repeatUnit, string name, AlarmType type, IAlarmOwner owner)
        {
            return Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(time, unit), SimClock.ConvertToTicks(repeat, repeatUnit), callback, name);
        }

        public AlarmHandle AddAlarm(float time, TimeUnit unit, AlarmTimerCallback callback, string name, AlarmType type, IAlarmOwner owner)
        {
            return Host.Scheduler.AddAlarm(SimClock.ConvertToTicks(time, unit), 0, callback, name);
        }

        public void RemoveAlarm(AlarmHandle handle) { Host.Scheduler.RemoveAlarm(handle); }

        /// <summary>An alarm each day at the hour.</summary>
        public AlarmHandle AddAlarmDay(float hour, DaysOfTheWeek days, AlarmTimerCallback callback, string name, AlarmType type, IAlarmOwner owner)
        {
            long day = SimClock.ConvertToTicks(1f, TimeUnit.Days);
            long now = SimClock.CurrentTicks;
            long due = now - now % day + SimClock.ConvertToTicks(hour, TimeUnit.Hours);
            return Host.Scheduler.AddAlarm((due <= now ? due + day : due) - now, day, callback, name);
        }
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

        /// <summary>The time that many of the unit after the time.</summary>
        public static DateAndTime Add(DateAndTime time, TimeUnit unit, float amount) { return new DateAndTime(time.Ticks + ConvertToTicks(amount, unit)); }

        /// <summary>Whether the hour of the day is between the two, across midnight where the end is the lesser.</summary>
        public static bool IsTimeBetweenTimes(float start, float end)
        {
            float now = HoursPassedOfDay;
            start = (start % 24f + 24f) % 24f;
            end = (end % 24f + 24f) % 24f;
            return start <= end ? now >= start && now < end : now >= start || now < end;
        }

        /// <summary>The hours of the day that have passed: the world begins at midnight.</summary>
        public static float HoursPassedOfDay
        {
            get { return ElapsedTime(TimeUnit.Hours) % 24f; }
        }

        /// <summary>The time since the world began.</summary>
        public static float ElapsedTime(TimeUnit unit) { return ConvertFromTicks(CurrentTicks, unit); }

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
