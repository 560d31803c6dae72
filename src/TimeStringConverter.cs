using System.Collections.Generic;

/// <summary>
/// Formats a count of seconds for timers and countdowns. Negative counts show as zero.
/// </summary>
public static class TimeStringConverter
{
    public enum timeFormat
    {
        dayHourMinSec_Letters,
        dayHourMinSec_Letters_ShowZeros,
        hourMinSec_Dashes
    }

    private static readonly string[] s_Letters = { "d", "h", "m", "s" };

    public static string SecToString(int seconds, timeFormat format)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        if (format == timeFormat.hourMinSec_Dashes)
        {
            return string.Format("{0:00}-{1:00}-{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        // "1d 2h 3m 4s" leaves out zero units ("2h 4s"); ShowZeros keeps every unit after the
        // first non-zero one ("2h 0m 4s"). Zero seconds shows "0s".
        int[] units = { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
        List<string> parts = new List<string>();
        for (int i = 0; i < units.Length; i++)
        {
            bool started = parts.Count > 0;
            if (units[i] > 0 || (started && format == timeFormat.dayHourMinSec_Letters_ShowZeros))
            {
                parts.Add(units[i] + s_Letters[i]);
            }
        }
        return parts.Count > 0 ? string.Join(" ", parts) : "0s";
    }
}
