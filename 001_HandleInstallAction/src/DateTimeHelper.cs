/*
 * Converts Unix-epoch timestamps to DateTime values and returns the current epoch time in
 * milliseconds as a string. Both converters count from 1970-01-01 08:00 rather than midnight.
 */
namespace HandleInstallAction
{
    using System;

    public class DateTimeHelper
    {
        public static DateTime ToDateTime(long timeStamps)
        {
            return new DateTime(1970, 1, 1, 8, 0, 0).AddMilliseconds(timeStamps);
        }
        public static DateTime ToDateTimeSecond(long timeStamps)
        {
            return new DateTime(1970, 1, 1, 8, 0, 0).AddSeconds(timeStamps);
        }
        public static string GetTimeStamp()
        {
            TimeSpan span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(span.TotalMilliseconds).ToString();
        }
    }
}
