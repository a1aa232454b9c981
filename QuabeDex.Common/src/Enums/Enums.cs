/*
 * Defines the enumerations shared across the app for appointment states, inbox message kinds, news
 * categories, vision test kinds, theme, visit type and time of day.
 */
namespace QuabeDex.Common.Enums {
    using System.ComponentModel;

    /// <summary>
    /// Numbering starts at 1, so a default-initialised AppointmentStatus (0) matches no named
    /// member.
    /// </summary>
    public enum AppointmentStatus {
        Open = 1,
        Confirm = 2,
        Cancel = 3,
        Closed = 4
    }

    public enum DoctorAppointmentOptionsType {
        RecommendDoctor,
        ChooseDoctorManually
    }

    public enum FormType {
        Promo,
        Service
    }

    public enum InboxType {
        General,
        Survey,
        Promo,
        AppointmentReminder,
        ApppointmentRating,
        AppointmentCreate,
        Event,
        Appointment,
        ExpiredAppointment,
        NextAppointment,
        Announcement,
        Link,
        CESAT
    }

    public enum NewsType {
        Blog,
        Matapedia,
        HealthyTips,
        NewsEvents,
        SocialFeed
    }

    /// <summary>
    /// All takes the value 0, so it is also what an uninitialised TestType holds.
    /// </summary>
    public enum TestType {
        All,
        VisualAcuity,
        Astigmatism,
        Presbyopia,
        DuoChrome,
        ColorBlind,
        AmslerGrid,
    }

    public enum Theme {
        Light,
        Dark
    }

    public enum VisitType {
        /// <summary>
        /// ToString() returns the member names, so the text in these Description attributes can
        /// only be read through reflection.
        /// </summary>
        [Description("A101")]
        Adult,
        [Description("G502")]
        Children,
        [Description("Online Meeting")]
        Online
    }

    public enum WeatherTime {
        Morning,
        Noon,
        Night,
    }
}
