/*
 * Formats a timestamp as a short relative label using words taken from the translations table.
 * Call TraductionDates once for a language, then pass its DatesValues to GetRelativeDateTimeString
 * for each date. A missing translation row gives a null word, and string concatenation turns that
 * into an empty string.
 */
using Chat_Bot.Models;
using System;

namespace Chat_Bot.Classes.Home
{
    public static class HistoryDates
    {
        public class DatesValues
        {
            public string JUST_NOW { get; set; }
            public string MINUTES_AGO { get; set; }
            public string HOURS_AGO { get; set; }
            public string YESTERDAY { get; set; }
            public string DAYS_AGO { get; set; }
        }

        /// <summary>
        /// Runs five separate lookups, one per label, each taking the first row whose Parameter and
        /// Language_ID match. The ?. turns a missing row into null rather than throwing.
        /// </summary>
        public static DatesValues TraductionDates(DataDBContext db, decimal? language)
        {
            DatesValues datesValues = new DatesValues()
            {
                JUST_NOW = db.T_Translations.Where(u => u.Parameter == "JUST_NOW" && u.Language_ID == language).FirstOrDefault()?.Value,
                MINUTES_AGO = db.T_Translations.Where(u => u.Parameter == "MINUTES_AGO" && u.Language_ID == language).FirstOrDefault()?.Value,
                HOURS_AGO = db.T_Translations.Where(u => u.Parameter == "HOURS_AGO" && u.Language_ID == language).FirstOrDefault()?.Value,
                YESTERDAY = db.T_Translations.Where(u => u.Parameter == "YESTERDAY" && u.Language_ID == language).FirstOrDefault()?.Value,
                DAYS_AGO = db.T_Translations.Where(u => u.Parameter == "DAYS_AGO" && u.Language_ID == language).FirstOrDefault()?.Value,
            };
            return datesValues;
        }

        public static string GetRelativeDateTimeString(DateTime inputDate, DatesValues Datesvalues)
        {
            string JUST_NOW = Datesvalues.JUST_NOW;
            string MINUTES_AGO = Datesvalues.MINUTES_AGO;
            string HOURS_AGO = Datesvalues.HOURS_AGO;
            string YESTERDAY = Datesvalues.YESTERDAY;
            string DAYS_AGO = Datesvalues.DAYS_AGO;

            // ts_diff is taken once, but each branch below reads DateTime.Now again, so the
            // thresholds move by however long the checks take.
            TimeSpan ts_diff = DateTime.Now - inputDate;
            //Just Now
            if (inputDate > DateTime.Now.AddSeconds(-59))
            {
                return JUST_NOW;
            }
            //Minutes - up to 59
            else if (inputDate > DateTime.Now.AddMinutes(-59))
            {
                int Value = (int)ts_diff.TotalMinutes;
                return Value.ToString() + " " + MINUTES_AGO;
            }
            //Hours - up to 23
            else if (inputDate > DateTime.Today && inputDate < DateTime.Now.AddMinutes(-59))
            {

                int Value = (int)ts_diff.TotalHours;
                return Value.ToString() + " " + HOURS_AGO;

            }
            //Yesterday
            else if (inputDate > DateTime.Today.AddDays(-1) && inputDate < DateTime.Today)
            {
                return YESTERDAY;
            }
            //Days - up to day 6
            else if (ts_diff.TotalDays < 7 && ts_diff.TotalDays > 1)
            {
                int Value = (int)ts_diff.TotalDays;
                return Value.ToString() + " " + DAYS_AGO;
            }
            //Full Date
            else
            {
                // Older dates, and whatever the branches above miss, print as year-month-day.
                return inputDate.ToString("yyyy-MM-dd");
            }
        }
    }
}
