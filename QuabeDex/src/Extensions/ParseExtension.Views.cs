using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using QuabeDex.Common;
using QuabeDex.Controls;
using QuabeDex.Data.Models.Doctors;
using QuabeDex.Resx;
using Lorvobex.Language;
using Xamarin.Forms;

namespace QuabeDex.Extensions
{
    /// <summary>
    /// The conversions only the screens use.
    /// </summary>
    public static partial class ParseExtension
    {
        /// <summary>
        /// The gender as the server sends it, "male" or "female" in any case; anything else is null.
        /// </summary>
        public static GenderControl.Gender? ToGender(this string gender)
        {
            switch (gender?.ToLowerInvariant())
            {
                case "male":
                    return GenderControl.Gender.Male;
                case "female":
                    return GenderControl.Gender.Female;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The image bundled with the app under this name, e.g. "avapc".
        /// </summary>
        public static ImageSource ToImageSource(this string fileName) => ImageSource.FromFile(fileName);

        /// <summary>
        /// The doctor's specialities joined by the separator, e.g. "Cataract, Glaucoma"; none
        /// gives an empty text.
        /// </summary>
        public static string ToOccupation(this Doctor doctor, string separator) =>
            string.Join(separator, doctor.Speciality?.Select(x => x.Title) ?? Enumerable.Empty<string>());

        /// <summary>
        /// The date with its weekday and month named, e.g. "Sunday, 05 January 2020", in the given
        /// language or else in the app's current one.
        /// </summary>
        public static string ToDateNameWithDay(this DateTimeOffset date, Language? language = null) =>
            date.ToString("dddd, dd MMMM yyyy", language?.ToCultureInfo() ?? AppResources.Culture ?? CultureInfo.CurrentUICulture);

        /// <summary>
        /// A passed check as Font Awesome's check circle in green, a failed one as its times circle
        /// in red.
        /// </summary>
        public static FormattedString ToFaCheck(this bool isSuccess) => new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = isSuccess ? Constant.FaCheckCircle : Constant.FaTimesCircle,
                    FontFamily = Device.RuntimePlatform == Device.iOS ? Constant.FontAwesomeSiOS : Constant.FontAwesomeSAndroid,
                    TextColor = (Color)Application.Current.Resources[isSuccess ? "Green" : "RedChoco"]
                }
            }
        };

        /// <summary>
        /// The date with its month named and the time of day, e.g. "05 January 2020 14:30".
        /// </summary>
        public static string ToDateNameWithTime(this DateTimeOffset date, Language? language = null) =>
            date.ToString("dd MMMM yyyy HH:mm", language?.ToCultureInfo() ?? AppResources.Culture ?? CultureInfo.CurrentUICulture);

        /// <summary>
        /// The appointment's date at the start of its time slot: the first "hh:mm" or "hh.mm" in
        /// time, e.g. "09:30 - 10:00" gives 09:30; a time without one gives the date at midnight.
        /// </summary>
        public static DateTimeOffset ToAppointmentDateTime(this DateTimeOffset date, string time)
        {
            var day = new DateTimeOffset(date.Date, date.Offset);
            var match = Regex.Match(time ?? string.Empty, @"(\d{1,2})[:.](\d{2})");
            return match.Success
                ? day.AddHours(int.Parse(match.Groups[1].Value)).AddMinutes(int.Parse(match.Groups[2].Value))
                : day;
        }
    }
}
