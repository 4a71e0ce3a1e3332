/*
 * Turns byte counts into a figure with the largest unit that fits, and seconds into an hours,
 * minutes or seconds label.
 */
using System;

namespace LOCKet
{

    public class LocketFormater
    {
        public static string FormatBytes(long bytes)
        {
            string[] suffix = { "GB", "MB", "KB", "Bytes" }; //Longs run out around EB
            // Starts at 1024^3 and divides by 1024 per unit, so 1536 fails GB and MB, then gives
            // "1.5 KB"; zero or negative input falls through to "0 Bytes".
            long max = (long)Math.Pow(1024, suffix.Length - 1);
            foreach (string unit in suffix)
            {
                if (bytes >= max) return string.Format("{0:##.##} {1}", decimal.Divide(bytes, max), unit);
                max /= 1024;
            }
            return "0 Bytes";
        }

        public static string FormatSeconds(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            string retString = string.Empty;
            // 3725 seconds gives "1h:2m", and 125 seconds gives "2m:5s".
            if (0 < (int)t.TotalHours)
                retString = string.Format("{0}h:{1}m", (int)t.TotalHours, t.Minutes);
            else if (0 < t.Minutes)
                retString = string.Format("{0}m:{1}s", t.Minutes, t.Seconds);
            else
                retString = string.Format("{0} Sec ", t.Seconds);
            return retString;
        }
    }
}
