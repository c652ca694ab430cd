/*
 * Static helpers for Unix-millisecond timestamps, day boundaries and turning second counts into
 * display strings. SecondsUntil and SecondsBetween convert a stored timestamp into whole seconds
 * against the current UTC time. The two readable formatters split seconds into days, hours,
 * minutes and seconds. One appends the unit suffixes held in TimeAbbreviations, the other builds a
 * clock string.
 */
using System;
using System.Text;
using UnityEngine;

public class TimeUtility : MonoBehaviour
{
    public const int SECONDS_PER_MINUTE = 60;
    public const int SECONDS_PER_HOUR = 3600;
    public const int SECONDS_PER_DAY = 86400;
    public const int SECONDS_PER_WEEK = 604800;

    /// <summary>
    /// Unit suffixes appended by SecondsToReadableTime; they are public static fields, so callers
    /// can replace them, and Refresh restores the defaults.
    /// </summary>
    public static class TimeAbbreviations
    {
        public static string seconds = "s";
        public static string minutes = "m";
        public static string hours = "h";
        public static string days = "d";
        public static string weeks = "w";

        internal static void Refresh()
        {
            seconds = "s";
            minutes = "m";
            hours = "h";
            days = "d";
            weeks = "w";
        }
    }

    /// <summary>
    /// Milliseconds elapsed since midnight, 1 January 1970, in UTC.
    /// </summary>
    public static long GetCurrentTimestamp() => (long) (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds);

    public static long SecondsUntil(long timestamp)
    {
        var current = GetCurrentTimestamp();
        // Past timestamps clamp to 0, and the float division truncates toward zero, so 2500 ms
        // ahead returns 2.
        return (long) (Mathf.Max(timestamp - current, 0) / 1000f);
    }
    
    /// <returns>Seconds between current time and timestamp</returns>
    public static long SecondsBetween(long timestamp)
    {
        long current = GetCurrentTimestamp();
        // The absolute value makes past and future timestamps both return a positive count.
        return (long)Mathf.Abs((timestamp - current) / 1000f);
    }

    public static float TimePassedSinceLastLogin(double lastLogin)
    {
        // The result is in the same unit as lastLogin, milliseconds when it came from
        // GetCurrentTimestamp, and never below zero.
        return Mathf.Max((float)(GetCurrentTimestamp() - lastLogin), 0f);
    }
    
    
    public static double StartOfThisDateTimestamp()
    {
        DateTime now = DateTime.UtcNow;
        now = now.Date;
        
        // The result is one second after today's UTC midnight, as epoch milliseconds.
        DateTime start = now.AddSeconds(1);
        
        return start.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    public static double StartOfNextDateTimestamp()
    {
        DateTime now = DateTime.UtcNow;
        now = now.Date;
        now = now.AddDays(1);
        
        // The result is one second after the next UTC midnight, as epoch milliseconds.
        DateTime start = now.AddSeconds(1);

        return start.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    public static double SecondsTillMidnight()
    {
        // This uses local time rather than UTC, and the result is in milliseconds up to one second
        // before the next local midnight.
        DateTime now = DateTime.Now;
        var midnight = now.AddDays(1).Date;

        var diff = midnight.AddSeconds(-1) - now;
        
        return diff.TotalMilliseconds;
    }

    /// <summary>
    /// Appends nonzero units from largest to smallest, and counter caps the parts at maxCount. With
    /// 90061 s and maxCount 2 this gives "1d 1h". With 86401 s, the zero hours and minutes are
    /// skipped, giving "1d 1s".
    /// </summary>
    public static string SecondsToReadableTime(long seconds, int maxCount = 2)
    {
        if (seconds <= 0)
        {
            return "now";
        }
        
        StringBuilder sb = new StringBuilder();
        int counter = 0;
        
        // Days
        long days = seconds / SECONDS_PER_DAY;
        if (days > 0)
        {
            if (counter > 0)
                sb.Append(" ");
            sb.Append(days);
            sb.Append(TimeAbbreviations.days);
            seconds -= days * SECONDS_PER_DAY;
            counter += 1;
        }
        
        if(counter >= maxCount)
            return sb.ToString();
        
        // Hours
        long hours = seconds / SECONDS_PER_HOUR;
        if (hours > 0)
        {
            if (counter > 0)
                sb.Append(" ");            
            sb.Append(hours);
            sb.Append(TimeAbbreviations.hours);
            seconds -= hours * SECONDS_PER_HOUR;
            counter += 1;
        }

        if(seconds == 0 || counter >= maxCount)
            return sb.ToString();

        // minutes
        long minutes = seconds / SECONDS_PER_MINUTE;
        if (minutes > 0)
        {
            if (counter > 0)
                sb.Append(" ");            
            sb.Append(minutes);
            sb.Append(TimeAbbreviations.minutes);
            seconds -= minutes * SECONDS_PER_MINUTE;
            counter += 1;
        }
        
        if(seconds == 0 || counter >= maxCount)
            return sb.ToString();
        
        // seconds
        if (counter > 0)
            sb.Append(" ");
        sb.Append(seconds);
        sb.Append(TimeAbbreviations.seconds);
        
        return sb.ToString();
    }

    
    public static string SecondsToReadableTimeCompact(int seconds)
    {
        // The local function changes the captured seconds, so each call returns the quotient and
        // leaves the remainder for the next smaller unit.
        int AddPart(int secondsPerValue)
        {
            var result = seconds / secondsPerValue;
            seconds -= result * secondsPerValue;
            return result;
        }

        if (seconds < 0)
            seconds = 0;
        
        // Days
        var days = 0;
        // The comparison is strict, so exactly 86400 s is not split into days and prints as
        // "24:00:00".
        if (seconds > SECONDS_PER_DAY)
        {
            days = AddPart(SECONDS_PER_DAY);
        }
        // Hours
        var hours = AddPart(SECONDS_PER_HOUR);
        // minutes
        var minutes = AddPart(SECONDS_PER_MINUTE);

        var secs = AddPart(1);

        var timeFormatted = $"{hours:D2}:{minutes:D2}:{secs:D2}";
        
        if (days > 0)
        {
            // The singular is used when the count ends in 1 but not 11, so 21 gives "21 day" and
            // 11 gives "11 days".
            if (days % 10 == 1 && days % 100 != 11)
                return $"{days} day\n{timeFormatted}";
            return $"{days} days\n{timeFormatted}";
        }
        
        return timeFormatted;
    }
}
