using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuabeDex.Data.Models.Hospitals;

namespace QuabeDex.Commons
{
    public static class ViewHelper
    {
        /// <summary>
        /// Day names as the opening hours may spell them, English and Indonesian, by the first three
        /// letters, in the order of DayOfWeek.
        /// </summary>
        private static readonly string[][] _DayNames =
        {
            new[] { "sun", "min", "ahad" },
            new[] { "mon", "sen" },
            new[] { "tue", "sel" },
            new[] { "wed", "rab" },
            new[] { "thu", "kam" },
            new[] { "fri", "jum" },
            new[] { "sat", "sab" }
        };

        private static readonly Regex _TimeRange = new Regex(@"(\d{1,2})[:.](\d{2})\s*-\s*(\d{1,2})[:.](\d{2})");

        /// <summary>
        /// Whether the hospital is open at this moment, local time. Each OperationalTime line is an
        /// optional day or day range and a time range, e.g. "Monday - Friday 08:00 - 20:00",
        /// "Sabtu 08.00 - 14.00" or "08:00 - 21:00" (every day). A hospital with no lines is closed.
        /// </summary>
        public static bool IsHospitalOpened(this Hospital hospital)
        {
            var now = DateTime.Now;
            return hospital.OperationalTime?.Any(line => IsOpenAt(line, now)) ?? false;
        }

        private static bool IsOpenAt(string line, DateTime time)
        {
            var match = line == null ? null : _TimeRange.Match(line);
            if (match == null || !match.Success)
                return false;

            var days = ParseDays(line.Substring(0, match.Index));
            if (days.Count > 0 && !days.Contains(time.DayOfWeek))
                return false;

            var open = new TimeSpan(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), 0);
            var close = new TimeSpan(int.Parse(match.Groups[3].Value), int.Parse(match.Groups[4].Value), 0);
            return time.TimeOfDay >= open && time.TimeOfDay < close;
        }

        /// <summary>
        /// The days a line names: two names joined by "-" are a range (Friday - Monday wraps round
        /// the week), other names each count alone; no name gives an empty list.
        /// </summary>
        private static List<DayOfWeek> ParseDays(string text)
        {
            var words = Regex.Matches(text.ToLowerInvariant(), @"[a-z]+|-").Cast<Match>().Select(x => x.Value).ToList();
            var days = new List<DayOfWeek>();

            for (var i = 0; i < words.Count; i++)
            {
                var day = ToDay(words[i]);
                if (day == null)
                    continue;

                var end = i + 2 < words.Count && words[i + 1] == "-" ? ToDay(words[i + 2]) : null;
                if (end == null)
                {
                    days.Add(day.Value);
                    continue;
                }

                for (var d = day.Value; ; d = (DayOfWeek)(((int)d + 1) % 7))
                {
                    days.Add(d);
                    if (d == end.Value)
                        break;
                }
                i += 2;
            }

            return days;
        }

        private static DayOfWeek? ToDay(string word)
        {
            for (var i = 0; i < _DayNames.Length; i++)
            {
                if (_DayNames[i].Any(name => word.StartsWith(name)))
                    return (DayOfWeek)i;
            }
            return null;
        }

        /// <summary>
        /// A distance in kilometres as the app shows it: under one kilometre in metres ("850 m"),
        /// otherwise in kilometres to one decimal ("2.4 km"); a negative distance, which stands for
        /// an unknown one, shows "-".
        /// </summary>
        public static string ToFormattedDistance(this double distance)
        {
            if (distance < 0)
                return "-";

            return distance < 1
                ? $"{Math.Round(distance * 1000):0} m"
                : $"{distance:0.#} km";
        }
    }
}
