/*
 * Converts DateTimes to and from display text, the yyyy-MM-dd wire format and millisecond Unix
 * timestamps, and clamps dates against bounds. Wire strings are written and parsed with one fixed
 * en-US culture, while the display formats use the current culture. Both Unix conversions share
 * one UTC epoch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SolroTor.Shared.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
        private static readonly string InteropDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Built from local DateTime.Today, not UTC, unlike TodayUtcCommonString.
        /// </summary>
        public static DateTime Yesterday => DateTime.Today.AddDays(-1);

        public static string TodayUtcCommonString => DateTime.UtcNow.ToCommonDateString();

        public static string ToUserDate(this DateTime date)
        {
            return date.ToString("d");
        }
        public static string ToUserDateOrTime(this DateTime date)
        {
            // Shows the date when the value has no time part or falls before today, and otherwise
            // the time. E.g. today 14:30 shows as a time, while yesterday 14:30 and today 00:00
            // show as dates; a future date with a time part shows only the time.
            var showDate = date - date.Date == TimeSpan.Zero || date.Date < DateTime.Today;
            return showDate ? date.ToUserDate() : date.ToString("t");
        }
        public static string FirstToUserDateOrNever(this IEnumerable<DateTime> dates)
        {
            // An empty sequence gives default(DateTime), which equals MinValue, so both an empty
            // sequence and a real MinValue first element yield never.
            var firstDate = dates.FirstOrDefault();
            return firstDate != DateTime.MinValue ? firstDate.ToUserDate() : "never";
        }
        public static string LastToUserDateOrNever(this IEnumerable<DateTime> dates)
        {
            var lastDate = dates.LastOrDefault();
            return lastDate != DateTime.MinValue ? lastDate.ToUserDate() : "never";
        }
        public static bool IsMidnight(this DateTime dateTime)
        {
            return dateTime - dateTime.Date == TimeSpan.Zero;
        }
        public static long ToUnixTime(this DateTime date)
        {
            // Dates before 1970 throw. The comparison and Subtract ignore Kind, so a local time is
            // measured as if it were UTC.
            if (date < UnixEpoch)
            {
                throw new InvalidOperationException();
            }
            // E.g. 1970-01-02T00:00 gives 86,400,000; the cast truncates fractions of a
            // millisecond.
            return (long)date.Subtract(UnixEpoch).TotalMilliseconds;
        }
        public static DateTime ToUtcTime(this long msSinceEpoch)
        {
            // Negative values give dates before 1970; the result is always marked UTC.
            var dateTime = UnixEpoch.AddMilliseconds(msSinceEpoch);
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }
        /// <summary>
        /// Wire format "yyyy-MM-dd", shared by request dates and historical prices; written with
        /// en-US culture, as it is parsed, so the device calendar does not change the year.
        /// </summary>
        public static string ToCommonDateString(this DateTime date)
        {
            return date.ToString(InteropDateFormat, culture);
        }
        public static DateTime FromCommonDateString(this string dateString)
        {
            // Text that does not match yyyy-MM-dd exactly throws FormatException, and null throws
            // ArgumentNullException.
            return DateTime.ParseExact(dateString, InteropDateFormat, culture);
        }
        public static DateTime FromCommonDateStringSafe(this string dateString)
        {
            // Null maps to default(DateTime), i.e. MinValue; malformed text still throws.
            return dateString == null ? default(DateTime)
                         : DateTime.ParseExact(dateString, InteropDateFormat, culture);
        }
        /// <summary>
        /// Returns the later of the two dates, the same result as OrLater.
        /// </summary>
        public static DateTime NoEarlierThan(this DateTime myDate, DateTime noEarlierDate)
        {
            return myDate < noEarlierDate ? noEarlierDate : myDate;
        }
        /// <summary>
        /// Returns the earlier of the two dates, the same result as NoLaterThan.
        /// </summary>
        public static DateTime OrEarlier(this DateTime myDate, DateTime orEarlierDate)
        {
            return orEarlierDate < myDate ? orEarlierDate : myDate;
        }
        public static DateTime NoLaterThan(this DateTime myDate, DateTime noLaterDate)
        {
            return myDate > noLaterDate ? noLaterDate : myDate;
        }
        public static DateTime NoLaterThanYesterday(this DateTime myDate)
        {
            // The bound is local yesterday at midnight, so any time later yesterday is also pulled
            // back. E.g. yesterday 15:00 becomes yesterday 00:00.
            var yesterday = DateTime.Today.AddDays(-1);
            return myDate > yesterday ? yesterday : myDate;
        }
        public static DateTime OrLater(this DateTime myDate, DateTime orLaterDate)
        {
            return orLaterDate > myDate ? orLaterDate : myDate;
        }
        public static DateTime LastDayOfWeekBefore(this DateTime myDate, DayOfWeek dayOfWeek)
        {
            // Starts one day back, so a date already on dayOfWeek yields the week before, and the
            // time of day is dropped. E.g. from a Wednesday asking for Monday gives two days
            // earlier; from a Monday it gives seven days earlier.
            var date = myDate.Date.AddDays(-1);
            while (date.DayOfWeek != dayOfWeek)
            {
                date = date.AddDays(-1);
            }
            return date;
        }
    }
}
