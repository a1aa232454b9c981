using System;
using System.Globalization;
using QuabeDex.Resx;
using Lorvobex.Language;

namespace QuabeDex.Extensions
{
    /// <summary>
    /// Turns values into the text the server takes or the screens show.
    /// </summary>
    public static partial class ParseExtension
    {
        /// <summary>
        /// The calendar date as the server takes it, e.g. "2020-01-05"; the time of day is dropped.
        /// </summary>
        public static string ToServerDate(this DateTimeOffset date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Null stays null, so an empty date is left out of the request.
        /// </summary>
        public static string ToServerDate(this DateTimeOffset? date) => date?.ToServerDate();

        /// <summary>
        /// The date with its month named, e.g. "05 January 2020", in the given language or else in
        /// the app's current one.
        /// </summary>
        public static string ToDateName(this DateTimeOffset date, Language? language = null) =>
            date.ToString("dd MMMM yyyy", language?.ToCultureInfo() ?? AppResources.Culture ?? CultureInfo.CurrentUICulture);

        /// <summary>
        /// A missing date shows as "-".
        /// </summary>
        public static string ToDateName(this DateTimeOffset? date, Language? language = null) => date?.ToDateName(language) ?? "-";

        /// <summary>
        /// First and last name joined by a space; a missing part is left out.
        /// </summary>
        public static string ToFullName(this string firstName, string lastName) => $"{firstName} {lastName}".Trim();

        public static CultureInfo ToCultureInfo(this Language language) =>
            new CultureInfo(language == Language.Indonesian ? "id-ID" : "en-US");
    }
}
