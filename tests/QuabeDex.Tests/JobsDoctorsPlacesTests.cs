/*
 * Runs scripted user commands through the app host against the shared API fixture and checks the
 * printed screens for the doctor list, doctor detail, clinic locations and clinic services. Each
 * test builds one script and runs it once through Run, which returns one text output. After and
 * Final cut that output into the screen printed after a given command, and Names and Doctors pull
 * label texts out of a screen. The helpers depend on the host echoing each typed command after a
 * "> " prompt at the start of a line, followed by the screen it produced.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The doctor, location and clinic-service jobs as a user runs them: typed touch on the
    /// host, the API stand-in behind it.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsDoctorsPlacesTests
    {
        /// <summary>
        /// Appended right after a step that lands on the login screen: types the demo credentials,
        /// taps login, then taps the confirm button.
        /// </summary>
        private static readonly string[] LogInAsDemo =
        {
            "type EntryMail demo@quabedex.example", "type EntryPassword demo1234", "tap BtnLogin", "tap ConfirmButton",
        };

        /// <summary>
        /// xUnit shares one fixture among the classes of this collection and does not run those
        /// classes in parallel with each other.
        /// </summary>
        private readonly ApiServerFixture _Server;

        public JobsDoctorsPlacesTests(ApiServerFixture server) => _Server = server;

        /// <summary>
        /// Flattens the command groups in order into one script, so LogInAsDemo can sit between
        /// other steps.
        /// </summary>
        private string Run(params string[][] commands) => HostRunner.Run(_Server, null, commands.SelectMany(x => x).ToArray());

        /// <summary>The screen printed after the <paramref name="n"/>-th typing of <paramref name="command"/>.</summary>
        private static string After(string output, string command, int n = 0)
        {
            // Each piece starts with the typed command and its line break, so matching command
            // plus line break keeps "tap DirectionButton" from picking up the earlier "tap
            // DirectionButton 0".
            var screens = output.Split(Environment.NewLine + "> ").Where(x => x.StartsWith(command + Environment.NewLine)).ToList();
            // n counts from zero, so n = 1 is the second time the command was typed; asking beyond
            // the last one fails the test with the command's name.
            Assert.True(n < screens.Count, "not typed: " + command);
            return screens[n];
        }

        /// <summary>The screen printed after the last command before quitting.</summary>
        private static string Final(string output)
        {
            // The last piece is the text after the final prompt, the quit; the piece before it
            // holds the last scripted command's screen. With fewer than two pieces the index is
            // out of range.
            var screens = output.Split(Environment.NewLine + "> ");
            return screens[screens.Length - 2];
        }

        /// <summary>
        /// The capture runs to the end of the line, and TrimEnd drops a carriage return left by
        /// CRLF line ends. Matches come in screen order, so results are compared as ordered arrays.
        /// </summary>
        private static string[] Names(string screen, string name) =>
            Regex.Matches(screen, name + " Label: (.*)").Select(x => x.Groups[1].Value.TrimEnd()).ToArray();

        private static string[] Doctors(string screen) => Names(screen, "DoctorNameLabel");

        [Fact]
        public void DoctorsAreFilteredPagedAndSearched()
        {
            var output = Run(new[]
            {
                "tap DoctorsButton", "pick SpecializationFilterPicker 0", "tap ApplyButton", "scroll DoctorsListView",
                "type SearchDoctorEntry ratna", "wait 1", "type SearchDoctorEntry", "wait 1",
                "tap FilterButton", "pick LocationFilterPicker 1", "pick ScheduleDayFilterPicker 2", "tap ApplyButton",
            });

            Assert.Contains("ApplyButton Button: APPLY", After(output, "tap DoctorsButton"));
            // The first page after applying holds 10 doctors; the scroll loads the rest, 12 in
            // all.
            Assert.Equal(10, Doctors(After(output, "tap ApplyButton")).Length);
            var all = Doctors(After(output, "scroll DoctorsListView"));
            Assert.Equal(12, all.Length);
            Assert.Equal("dr. Sari Lestari, Sp.M", all.Last());
            // n = 0 is the first wait, which follows the "ratna" search; typing SearchDoctorEntry
            // with no text then clears the search.
            Assert.Equal(new[] { "dr. Ratna Wijaya, Sp.M" }, Doctors(After(output, "wait 1")));
            // n = 1 is the second apply: location and schedule day added to the specialization
            // narrow 12 doctors to two, and the icon turns to filteron.
            var filtered = After(output, "tap ApplyButton", 1);
            Assert.Equal(new[] { "dr. Andi Pratama, Sp.M", "dr. Ratna Wijaya, Sp.M" }, Doctors(filtered));
            Assert.Contains("FilterButton ImageButton: <filteron>", filtered);
        }

        [Fact]
        public void DoctorDetailShowsTheScheduleOfTheChosenHospitalAndGoesOnToABooking()
        {
            // The first add-appointment tap is made signed out and lands on the login screen;
            // LogInAsDemo signs in and the tap is repeated, so the last screen is the booking
            // form.
            var output = Run(new[]
            {
                "tap DoctorsButton", "pick SpecializationFilterPicker 1", "tap ApplyButton", "pick DoctorsListView 3",
                "tap ScheduleTab", "tap HospitalNameLabel", "pick sheet 1", "tap AddApointmentButton",
            }, LogInAsDemo, new[] { "tap AddApointmentButton" });

            var about = After(output, "pick DoctorsListView 3");
            Assert.Contains("NameLabel Label: dr. Ratna Wijaya, Sp.M", about);
            Assert.Contains("HtmlLabel: Universitas Indonesia", about);
            var schedule = After(output, "tap ScheduleTab");
            Assert.Contains("HospitalNameLabel Label: QuabeDex Eye Clinic Kelapa Gading", schedule);
            Assert.Equal(new[] { "Friday" }, Names(schedule, "DayLabel"));
            Assert.Contains("HoursLabel Label: 09:00-11:00", schedule);
            // Tapping the hospital name opens an action sheet of the doctor's hospitals plus
            // Cancel; picking 1 swaps the schedule to Menteng's days.
            Assert.Contains("[sheet] 0:QuabeDex Eye Clinic Kelapa Gading | 1:QuabeDex Eye Clinic Menteng | 2:Cancel", After(output, "tap HospitalNameLabel"));
            var other = After(output, "pick sheet 1");
            Assert.Contains("HospitalNameLabel Label: QuabeDex Eye Clinic Menteng", other);
            Assert.Equal(new[] { "Monday", "Wednesday" }, Names(other, "DayLabel"));
            // n = 0 is the first, signed-out tap.
            Assert.Contains("[LoginView]", After(output, "tap AddApointmentButton"));
            // No hospital was filtered for: the booking takes the doctor's first hospital.
            var booking = Final(output);
            // The path line shows the booking pushed above the doctor detail, with hospital,
            // specialization and doctor already filled in.
            Assert.Contains("> DetailDoctorView > AddAppointmentView", booking);
            Assert.Contains("HospitalPicker ExtPicker: <QuabeDex Eye Clinic Menteng>", booking);
            Assert.Contains("SpecializationPicker ExtPicker: <Cataract and Refractive>", booking);
            Assert.Contains("DoctorNameLabel Label: dr. Ratna Wijaya, Sp.M", booking);
            Assert.DoesNotContain("Exception", booking);
        }

        [Fact]
        public void LocationsShowDistancesFromThePhoneAndTheDetailGivesDirectionsAndACall()
        {
            var output = Run(new[]
            {
                "location -6.9 107.6", "tap BelbelorLocationButton", "tap NameLabel 0", "tap DirectionButton 0",
                "tap DETAIL 2", "tap CallButton", "tap DirectionButton", "tap TabTitleLabel 2", "tap DoctorNameLabel 1",
            });

            var list = After(output, "tap BelbelorLocationButton");
            Assert.Equal(new[] { "QuabeDex Eye Clinic Bandung", "QuabeDex Eye Clinic Kelapa Gading", "QuabeDex Eye Clinic Menteng" }, Names(list, "NameLabel"));
            // The clinics come in increasing distance from -6.9, 107.6: 2.2 km, then 112.5 km,
            // then 115.2 km.
            Assert.Equal(new[] { "2.2 km", "112.5 km", "115.2 km" }, Names(list, "DistanceLabel"));
            Assert.Contains("CurrentMap Map: My Location | QuabeDex Eye Clinic Bandung", list);
            // The star marks the tapped clinic as the selected pin on the map.
            Assert.Contains("| *QuabeDex Eye Clinic Bandung", After(output, "tap NameLabel 0"));
            Assert.Contains("[device] Map.Open -6.8849,107.6134  (Driving)", After(output, "tap DirectionButton 0"));
            var detail = After(output, "tap DETAIL 2");
            Assert.Contains("TitleLabel Label: QuabeDex Eye Clinic Menteng", detail);
            Assert.Contains("PhoneLabel Label: 021-3190001 / 021-3190002", detail);
            Assert.Contains("ScheduleLabel Label: Monday - Friday 08:00 - 20:00 / Saturday 08:00 - 14:00", detail);
            // Of "021-3190001 / 021-3190002" only the first number is dialled, with its dash
            // removed: 0213190001.
            Assert.Contains("[device] PhoneDialer.Open 0213190001", After(output, "tap CallButton"));
            Assert.Contains("[device] Map.Open -6.1967,106.8343  (Driving)", After(output, "tap DirectionButton"));
            Assert.Equal(4, Doctors(After(output, "tap TabTitleLabel 2")).Length);
            var doctor = After(output, "tap DoctorNameLabel 1");
            // The line break after DetailDoctorView shows it is the top of the stack, above the
            // clinic detail.
            Assert.Contains("> DetailBelbelorLocationView > DetailDoctorView" + Environment.NewLine, doctor);
            Assert.Contains("NameLabel Label: dr. Budi Santoso, Sp.M(K)", doctor);
        }

        [Fact]
        public void AServiceShowsItsCostAndTheInterestFormPostsToTheThankYouPage()
        {
            var output = Run(new[]
            {
                "tap BelbelorServiceButton", "pick WebView 0", "tap ServiceCostButton", "back", "tap IamInterestedButton",
                "type FullNameEntry Budi Tamu", "type EmailEntry budi.tamu@example.com", "type PhoneNumberEntry 081298765432",
                "tap SendButton", "tap ConfirmButton", "tap BackButton",
            });

            Assert.Contains("WebView ExtWebView: Eye Examinations Complete Eye Check Children's Eye Screening Eye Surgery LASIK", After(output, "tap BelbelorServiceButton"));
            var detail = After(output, "pick WebView 0");
            Assert.Contains("ContentWebView ExtWebView: Complete Eye Check Sight, eye pressure", detail);
            Assert.Contains("IamInterestedButton Button: I AM INTERESTED", detail);
            Assert.Contains("TitleLabel Label: Rp 350.000 - Rp 500.000", After(output, "tap ServiceCostButton"));
            // Sending first shows a confirmation popup; only confirming opens the thank-you page.
            Assert.Contains("[ConfirmationPopup]", After(output, "tap SendButton"));
            var thanks = After(output, "tap ConfirmButton");
            Assert.Contains("> DetailBelbelorServiceView > ThankYouView" + Environment.NewLine, thanks);
            Assert.Contains("Button: Make an appointment", thanks);
            Assert.Contains("Button: Find the nearest clinic", thanks);
            // The back button on the thank-you page returns to the service detail.
            Assert.Contains("[DetailBelbelorServiceView]", Final(output));
        }

        [Fact]
        public void TheDoctorFilterResetsAndASearchWithoutMatchSaysSo()
        {
            var output = Run(new[]
            {
                "tap DoctorsButton", "pick LocationFilterPicker 2", "tap ApplyButton", "type SearchDoctorEntry zzz", "wait 1",
                "tap FilterButton", "tap Reset", "tap CloseButton",
            });

            Assert.Contains("DoctorsEmptyLabel Label: Result Not Found", After(output, "wait 1"));
            Assert.Contains("LocationFilterPicker ExtPicker: <QuabeDex Eye Clinic Kelapa Gading>", After(output, "tap FilterButton"));
            Assert.Contains("LocationFilterPicker ExtPicker: <Select location>", After(output, "tap Reset"));
            // Reset followed by Close, with no Apply, already clears the list: plain filter icon,
            // no doctors and the apply-a-filter text.
            var reset = Final(output);
            Assert.Contains("FilterButton ImageButton: <filter>", reset);
            Assert.Contains("DoctorsEmptyLabel Label: Apply a filter to find doctors", reset);
            Assert.Empty(Doctors(reset));
        }

        [Fact]
        public void TheInterestFormSendsOnlyValidDetailsAndOnceEachTime()
        {
            var output = Run(new[]
            {
                "tap BelbelorServiceButton", "pick WebView 3", "tap IamInterestedButton", "tap SendButton",
                "type FullNameEntry Sari Tamu", "type EmailEntry sari@", "type PhoneNumberEntry 081377788899", "tap SendButton",
                "type EmailEntry sari.tamu@example.com", "tap SendButton", "tap ConfirmButton", "tap BackButton",
                "tap IamInterestedButton", "type FullNameEntry Sari Tamu", "type EmailEntry sari.tamu@example.com",
                "type PhoneNumberEntry 081377788899", "tap SendButton", "tap ConfirmButton",
            });

            // n = 0: with nothing typed the form stays open and asks for the email.
            var empty = After(output, "tap SendButton");
            Assert.Contains("[FormIdentityPopup]", empty);
            Assert.Contains("Insert email", empty);
            // n = 1: "sari@" is refused as an email and the form stays open.
            var wrong = After(output, "tap SendButton", 1);
            Assert.Contains("[FormIdentityPopup]", wrong);
            Assert.Contains("Enter a valid email", wrong);
            // n = 2: only the corrected email gets through to the confirmation popup.
            Assert.Contains("[ConfirmationPopup]", After(output, "tap SendButton", 2));
            Assert.Contains("> DetailBelbelorServiceView > ThankYouView" + Environment.NewLine, After(output, "tap ConfirmButton"));
            // The second round also ends with a single ThankYouView above the service detail, the
            // line break showing nothing is stacked above it.
            Assert.Contains("> DetailBelbelorServiceView > ThankYouView" + Environment.NewLine, Final(output));
        }

        [Fact]
        public void TheThankYouPageTakesThePhoneToItsNearestClinic()
        {
            var output = Run(new[]
            {
                "location -6.16 106.9", "tap BelbelorServiceButton", "pick WebView 0", "tap IamInterestedButton",
                "type FullNameEntry Eka Tamu", "type EmailEntry eka.tamu@example.com", "type PhoneNumberEntry 081355566677",
                // The link waits for the phone's nearest clinic before it can be touched.
                "tap SendButton", "tap ConfirmButton", "wait 1", "tap Find the nearest clinic",
            });

            var nearest = Final(output);
            // The nearest clinic to -6.16, 106.9 is expected to be Kelapa Gading, opened as a
            // detail page on the tab menu.
            Assert.Contains("== TabMenuView > DetailBelbelorLocationView" + Environment.NewLine, nearest);
            Assert.Contains("TitleLabel Label: QuabeDex Eye Clinic Kelapa Gading", nearest);
        }
    }
}
