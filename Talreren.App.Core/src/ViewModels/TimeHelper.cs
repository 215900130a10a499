/*
 * Turns the time since a date into a short label: a number and a unit abbreviation on two lines,
 * picked by thresholds from seconds up to months. Beyond that it gives a plain phrase in years.
 */
using Talreren.App.Core.Resx;
using System;

namespace Talreren.App.Core.ViewModels
{
    public class TimeHelper
    {
        const int SECOND = 1;
        const int MINUTE = 60;
        const int HOUR = 60 * 60;
        const int DAY = 60 * 60 * 24;
        const int MONTH = 60 * 60 * 24 * 30;

        public static string ToRelativeDate(DateTime date)
        {
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - date.Ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            // For example, 30 s gives "30" with the seconds unit, 90 s gives "1" minute, 50 min
            // gives "1" hour, 36 h gives "1" day and 10 days gives "10".
            if (delta < 1 * MINUTE)
            {
                return ts.Seconds.ToString() + "\n" + AppResources.SecondAbbreviation;
            }
            if (delta < 2 * MINUTE)
            {
                return "1" + "\n" + AppResources.MinuteAbbreviation;
            }
            if (delta < 45 * MINUTE)
            {
                return ts.Minutes.ToString() + "\n" + AppResources.MinuteAbbreviation;
            }
            if (delta < 90 * MINUTE)
            {
                return "1" + "\n" + AppResources.HourAbbreviation;
            }
            if (delta < 24 * HOUR)
            {
                return ts.Hours.ToString() + "\n" + AppResources.HourAbbreviation;
            }
            if (delta < 48 * HOUR)
            {
                return "1" + "\n" + AppResources.DayAbbreviation;
            }
            if (delta < 30 * DAY)
            {
                return ts.Days.ToString() + "\n" + AppResources.DayAbbreviation;
            }
            if (delta < 12 * MONTH)
            {
                // MONTH is 30 days, so this branch covers ages below 360 days. For example, 100
                // days gives floor(100/30) = 3 months.
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months.ToString() + "\n" + AppResources.MonthAbbreviation;
            }

            // From 360 up to 729 days the year count is 0 or 1, and both are shown as "one year
            // ago". 800 days gives floor(800/365) = 2, shown as "2 years ago".
            int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
            return years > 1 ? years + " years ago" : "one year ago";
        }
    }
}
