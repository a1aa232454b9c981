/*
 * Wraps an appointment for a list cell, computing once a full name and a one-line description that
 * joins a localized date with the appointment time.
 */
using System.Globalization;
using QuabeDex.Data.Models.Appointments;
using QuabeDex.Extensions;
using Lorvobex.Language;
using ReactiveUI;

namespace QuabeDex.ViewCells
{
    public class AppointmentItemViewModel : ReactiveObject
    {
        public AppointmentItemViewModel(Appointment appointment, Language currentLanguage)
        {
            Appointment = appointment;
            Name = appointment.FirstName.ToFullName(appointment.LastName);

            CultureInfo culture = null;
            // Only Indonesian and English pick a culture; any other language leaves culture null.
            switch (currentLanguage)
            {
                case Language.Indonesian:
                    culture = new CultureInfo("id-ID");
                    break;
                case Language.English:
                    culture = new CultureInfo("en-US");
                    break;
            }

            // The format gives an abbreviated weekday, the day without a leading zero, the full
            // month name and a four-digit year, followed by " | " and the time text as stored.
            var date = appointment.AppointmentDate.ToString("ddd, d MMMM yyyy", culture);
            Description = date + " | " + appointment.AppointmentTime;
            AppointmentId = appointment.AppointmentId;
        }

        public Appointment Appointment { get; }

        public string Name { get; }

        public string Description { get; }

        public string AppointmentId { get; set; }
    }
}
