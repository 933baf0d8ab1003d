/*
 * Converts a DateTime to milliseconds since the Unix epoch in UTC.
 */
using System;

namespace SDKExerciserService.Driver.Extensions
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTimeMillisecondsUtc(this DateTime date)
        {
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Unspecified kind is treated as local time, and Convert.ToInt64 rounds the fractional
            // milliseconds.
            double diff = (date.ToUniversalTime() - origin).TotalMilliseconds;
            return Convert.ToInt64(diff);
        }
    }
}
