/*
 * End-to-end tests of the appointment flows. Each test drives the host app process through
 * HostRunner against the shared API server, then checks both the printed screens and the server's
 * own records. A test creates a fresh account over direct HTTP with NewUser and may book
 * appointments ahead through the same API. It then runs a typed UI script that starts with LogIn
 * and reads the outcome back with Appointments or Get. All tests share one server, so they stay
 * apart through unique emails. Bookings made directly go several weeks ahead, outside the days the
 * screen pickers offer.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The appointment jobs through the host: make an appointment (chosen or recommended doctor, the
    /// profile check, the video variant), reschedule, my appointments and detail, cancel with a
    /// reason, history, give a rating.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsAppointmentsTests
    {
        /// <summary>
        /// Supplied by xUnit from the collection fixture; it is the same server for every test in
        /// the collection.
        /// </summary>
        private readonly ApiServerFixture _Server;

        public JobsAppointmentsTests(ApiServerFixture server) => _Server = server;

        /// <summary>
        /// A new account (a complete profile unless told otherwise) with a second patient, logged in
        /// once so the app shows no first-login welcome; gives its email, token and patient ids.
        /// </summary>
        private (string email, string token, string[] patients) NewUser(bool complete = true)
        {
            // The GUID makes each email, and so each account, unique on the shared server.
            var email = $"a{Guid.NewGuid():N}@quabedex.example";
            // When complete is false, the phone, gender, address and birth date are left out of
            // the registration.
            Call("register?full_name=Rani%20Wulandari&password=secret1&password_confirmation=secret1&email=" + Uri.EscapeDataString(email)
                 + (complete ? "&phone=081311112222&gender=female&address=Jl.%20Melati%203&dob=1991-04-05" : ""));
            // The access token from the login envelope authorizes the calls that follow.
            var token = (string)Call("login?password=secret1&email=" + Uri.EscapeDataString(email))["data"]["access_token"];
            // After this, the tests use index 1 of the patient list as this added patient.
            Call("add-patient?first_name=Bima&last_name=Wulandari&dob=2014-09-01&gender=male&mobile=081399998888&address=Jl.%20Melati%203", token);
            return (email, token, Get("patient-list", token)["data"].Select(x => (string)x["patient_id"]).ToArray());
        }

        /// <summary>
        /// Call posts and Get reads; both go through Send and fail the test on an unsuccessful
        /// envelope.
        /// </summary>
        private JObject Call(string route, string token = null) => Send(HttpMethod.Post, route, token);

        private JObject Get(string route, string token = null) => Send(HttpMethod.Get, route, token);

        /// <summary>
        /// Uses a new HttpClient per call and blocks on .Result. It fails the test at once if the
        /// envelope's success flag is false, with the whole answer as the message.
        /// </summary>
        private JObject Send(HttpMethod method, string route, string token)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, _Server.ApiUrl + "/" + route))
            {
                // A Bearer header is added only when a token is given, as for register and login.
                if (token != null)
                    request.Headers.Add("Authorization", "Bearer " + token);
                var answer = JObject.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
                Assert.True((bool)answer["success"], answer.ToString());
                return answer;
            }
        }

        /// <summary>Books a slot as the API takes it from the app; gives the appointment id.</summary>
        private string Book(string token, string patient, DateTime day, string time, int doctor = 1, int hospital = 1) =>
            (string)Call($"create-appointment?doctor_id={doctor}&hospital_id={hospital}&service_unit_id=A101&patient_id={patient}"
                         + $"&schedule={day:yyyy-MM-dd}%20{time}&slot_time={time}&concern=Check-up", token)["data"]["appointment_id"];

        /// <summary>
        /// The default filter asks for statuses 1 to 4, with the pipes escaped for the query;
        /// per_page 50 keeps every appointment a test makes on one page.
        /// </summary>
        private JToken[] Appointments(string token, string status = "1|2|3|4") =>
            Get("appointment?per_page=50&appointment_status=" + Uri.EscapeDataString(status), token)["data"]["items"].ToArray();

        /// <summary>
        /// The first day from tomorrow on that falls on the given weekday, some weeks later. The
        /// app offers the next two weeks; bookings made here beyond them leave those times to the
        /// tests that pick them on the screen.
        /// </summary>
        private static DateTime Next(DayOfWeek day, int weeks = 0) =>
            Enumerable.Range(1, 7).Select(i => DateTime.Today.AddDays(i)).First(x => x.DayOfWeek == day).AddDays(7 * weeks);

        /// <summary>The last screen printed before the typed quit.</summary>
        private static string LastScreen(string output) =>
            HostRunner.Last(output.Substring(0, output.LastIndexOf(Environment.NewLine + "> quit", StringComparison.Ordinal)));

        /// <summary>
        /// Opens tab 4, logs in through the login form, then returns to tab 2, where the
        /// appointment buttons and list are.
        /// </summary>
        private static string[] LogIn(string email, string password = "secret1") =>
            new[] { "pick tabs 4", "tap LoginButton", "type EntryMail " + email, "type EntryPassword " + password, "tap BtnLogin", "pick tabs 2", "wait 1" };

        [Fact]
        public void MakesAnAppointmentWithAChosenDoctorForTheSecondPatient()
        {
            var user = NewUser();

            // The script picks the second patient, the first hospital and specialization, and a
            // doctor found by search text. It then chooses an adult visit, the first date and the
            // second time, types a concern and confirms.
            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[]
            {
                "tap MakeAppointmentButton", "pick PatientPicker 1", "pick HospitalPicker 0", "pick SpecializationPicker 0",
                "tap ChooseDoctorButton", "wait 1", "type SearchDoctorEntry ratna", "wait 1", "pick DoctorsListView 0",
                "tap Adult", "wait 1", "pick DatePicker 0", "pick TimePicker 1", "type ConcernEntry Itchy eyes in the morning",
                "tap MakeAppointmentButton", "tap ConfirmButton",
            }).ToArray());

            Assert.Contains("DoctorNameLabel Label: dr. Andi Pratama, Sp.M", output);
            Assert.Contains("MessageLabel Label: Your appointment has been made.", output);
            // Exactly one appointment exists. A single tuple assert checks doctor 1, hospital 1,
            // unit A101, the added patient, the typed concern as note, and status 1.
            var booked = Assert.Single(Appointments(user.token));
            Assert.Equal(("1", 1L, "A101", user.patients[1], "Itchy eyes in the morning", 1L),
                ((string)booked["doctor_id"], (long)booked["hospital"]["id"], (string)booked["service_unit_id"], (string)booked["patient_id"],
                 (string)booked["note"], (long)booked["appointment_status_id"]));
            // The run ends on the new booking's detail screen, showing its id and the added
            // patient.
            var screen = LastScreen(output);
            Assert.Contains("== TabMenuView > DetailAppointmentView" + Environment.NewLine, screen);
            Assert.Contains("AppointmentIdLabel Label: " + booked["appointment_id"], screen);
            Assert.Contains("PatientNameLabel Label: Bima Wulandari", screen);
            Assert.Contains("DoctorNameLabel Label: dr. Ratna Wijaya, Sp.M", screen);
        }

        [Fact]
        public void RecommendedDoctorIsTheOneWithTheMostFreeTimesThatDay()
        {
            var user = NewUser();
            // With weeks 0 this Tuesday lies inside the days the app offers, so it can be typed
            // into the date picker.
            var tuesday = Next(DayOfWeek.Tuesday);

            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[]
            {
                "tap MakeAppointmentButton", "pick PatientPicker 0", "tap Recommend Doctor", "pick HospitalPicker 2",
                $"type DateRecommendedPicker {tuesday:yyyy-MM-dd}", "wait 1", "pick TimeRecommendedPicker 0", "tap MakeAppointmentButton", "tap ConfirmButton",
            }).ToArray());

            // At Bandung on a Tuesday dr. Andi Pratama has 8 free times, dr. Budi Santoso 6; only
            // adult visits there.
            var booked = Assert.Single(Appointments(user.token));
            // Hospital picker index 2 is API hospital 3. The recommendation picks doctor 4, and
            // time picker index 0 is 08:00.
            Assert.Equal(("4", 3L, "A101", user.patients[0], "08:00", tuesday.Date),
                ((string)booked["doctor_id"], (long)booked["hospital"]["id"], (string)booked["service_unit_id"], (string)booked["patient_id"],
                 (string)booked["appointment_time"], ((DateTimeOffset)booked["appointment_date"]).Date));
            Assert.Contains("DoctorNameLabel Label: dr. Andi Pratama, Sp.M", LastScreen(output));
        }

        [Fact]
        public void AnIncompleteProfileIsEditedBeforeTheBookingForm()
        {
            // The account has no phone, gender, address or birth date.
            var user = NewUser(complete: false);

            // ConfirmButton accepts the incomplete-profile prompt.
            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[] { "tap MakeAppointmentButton", "tap ConfirmButton", "wait 1" }).ToArray());

            // The prompt appears, the booking form never opens, and the app ends on profile
            // editing inside the profile tab.
            Assert.Contains("TitleLabel Label: Profile Not Complete", output);
            Assert.DoesNotContain("AddAppointmentView", output);
            Assert.Contains("== TabMenuView > Profile" + Environment.NewLine + "[EditProfileView]", LastScreen(output));
        }

        [Fact]
        public void SignedOutTheBookingStartsWithTheLogIn()
        {
            // Without a login, the booking button leads straight to LoginView and no alert popup
            // is shown.
            var output = HostRunner.Run(_Server, null, "pick tabs 2", "tap MakeAppointmentButton");

            Assert.DoesNotContain("[AlertPopup]", output);
            Assert.Contains("[LoginView]", LastScreen(output));
        }

        [Fact]
        public void VideoAppointmentAsksForTheIdCardFirstThenOpensTheConsultation()
        {
            var user = NewUser();
            // Both runs share one data folder, so the second run starts logged in from what the
            // first run stored; that is why it has no LogIn steps.
            var dataDir = HostRunner.NewDataDir();

            // The account holder's patient has no ID card yet, so the app asks for one; CANCEL
            // returns to the booking form without opening a browser.
            var output = HostRunner.Run(_Server, dataDir, LogIn(user.email).Concat(new[]
            {
                "tap MakeAppointmentButton", "tap Make video appointment", "tap CANCEL",
            }).ToArray());

            Assert.Contains("TitleLabel Label: Complete Your Profile", output);
            Assert.DoesNotContain("Browser.Open", output);
            Assert.Contains("[AddAppointmentView]", LastScreen(output));

            // The ID card path is set on the account holder's patient over the API between the two
            // runs.
            Call($"update-patient/{user.patients[0]}?ktp=ktp%2F{user.patients[0]}.png", user.token);
            output = HostRunner.Run(_Server, dataDir, "pick tabs 2", "tap MakeAppointmentButton", "tap Make video appointment");

            // With the card present, the browser opens a force-login address carrying a
            // 32-hex-digit bearer, and no confirmation popup appears.
            Assert.Matches(@"\[device\] Browser.Open \(SystemPreferred\) \S+/force-login-by-bearer\?bearer=[0-9a-f]{32}", output);
            Assert.DoesNotContain("[ConfirmationPopup]", output);
        }

        [Fact]
        public void RescheduleMovesTheAppointmentAndFreesItsOldTime()
        {
            var user = NewUser();
            // Three weeks ahead keeps the booking off the dates the screen offers, where the
            // reschedule picks its new time.
            var monday = Next(DayOfWeek.Monday, 3);
            // Booked over the API; the app then opens it by tapping the element named by its id.
            var id = Book(user.token, user.patients[0], monday, "09:30");

            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[]
            {
                "tap " + id, "tap RescheduleButton", "wait 1", "pick DatePicker 1", "pick TimePicker 2", "tap MakeAppointmentButton", "tap ConfirmButton",
            }).ToArray());

            Assert.Contains("TitleLabel Label: Appointment Rescheduled", output);
            var moved = Assert.Single(Appointments(user.token));
            Assert.Equal(id, (string)moved["appointment_id"]);
            // The same appointment id now has a different date or time from the original Monday
            // 09:30.
            Assert.NotEqual((monday, "09:30"), (((DateTimeOffset)moved["appointment_date"]).Date, (string)moved["appointment_time"]));
            Assert.Contains("ScheduleLabel Label: " + moved["appointment_time"], LastScreen(output));
            // 09:30 is back among the free slots for that doctor, hospital, unit and day, so
            // rescheduling released the old time.
            Assert.Contains("09:30", Get($"grab-slot-by-schedule?doctor_id=1&hospital_id=1&service_unit_id=A101&schedule_date={monday:yyyy-MM-dd}")["data"]
                .Select(x => (string)x));
        }

        [Fact]
        public void MyAppointmentsListTheUpcomingOnesAndTheDetailShowsThePatient()
        {
            var user = NewUser();
            // Two bookings four weeks ahead, on different days and for different patients.
            var first = Book(user.token, user.patients[0], Next(DayOfWeek.Monday, 4), "10:00");
            var second = Book(user.token, user.patients[1], Next(DayOfWeek.Wednesday, 4), "13:30");

            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[] { "tap " + second, "tap PatientNameLabel" }).ToArray());

            // The text from switching to tab 2 up to the tap is the printed list, and both ids
            // must appear in it.
            var list = output.Substring(output.IndexOf("> pick tabs 2"), output.IndexOf("> tap " + second) - output.IndexOf("> pick tabs 2"));
            Assert.Contains("IdLabel Label: " + first, list);
            Assert.Contains("IdLabel Label: " + second, list);
            Assert.Contains("[DetailAppointmentView]", output);
            // Tapping the patient name opens a popup with the added patient's name, phone and
            // birth date, the date written as day, full month name and year.
            var popup = LastScreen(output);
            Assert.Contains("[DetailAppointmentSeePatientPopupView]", popup);
            Assert.Contains("PatientNameLabel Label: Bima Wulandari", popup);
            Assert.Contains("PhoneLabel Label: 081399998888", popup);
            Assert.Contains("DateOfBirthLabel Label: 01 September 2014", popup);
        }

        [Fact]
        public void MyAppointmentsLoadTheirNextPageAtTheEndOfTheList()
        {
            var user = NewUser();
            // Six times for one patient and five for the other make 11 appointments, one more than
            // the 10 the first page shows.
            var times = new[] { "09:00", "09:30", "10:00", "10:30", "11:00", "11:30" };
            foreach (var time in times)
                Book(user.token, user.patients[0], Next(DayOfWeek.Monday, 5), time);
            foreach (var time in times.Take(5))
                Book(user.token, user.patients[1], Next(DayOfWeek.Monday, 6), time);

            // The first try at the next page fails offline; the second asks for that page again.
            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[] { "offline", "scroll AppointmentsListView", "online", "scroll AppointmentsListView" }).ToArray());

            // The text from the post-login wait up to "offline" is the first page: exactly 10
            // items.
            var first = output.Substring(output.IndexOf("> wait 1"), output.IndexOf("> offline") - output.IndexOf("> wait 1"));
            Assert.Equal(10, Regex.Matches(first, "IdLabel Label: AP").Count);
            // The scroll made while offline loads nothing, so 10 items are still shown.
            Assert.Equal(10, Regex.Matches(output.Substring(output.IndexOf("> scroll"), output.IndexOf("> online") - output.IndexOf("> scroll")), "IdLabel Label: AP").Count);
            // The scroll made once back online asks for the page again, and the last screen shows
            // all 11.
            Assert.Equal(11, Regex.Matches(LastScreen(output), "IdLabel Label: AP").Count);
        }

        [Fact]
        public void CancelAsksForAReasonAndMovesTheAppointmentToTheHistory()
        {
            var user = NewUser();
            // Booked over the API for the added patient, three weeks ahead.
            var id = Book(user.token, user.patients[1], Next(DayOfWeek.Wednesday, 3), "14:00");

            // The first SendButton press without a reason brings up the reason prompt, which
            // ConfirmButton closes. The reason is then typed and sent, and the success message is
            // confirmed.
            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[]
            {
                "tap " + id, "tap CancelButton", "tap YES", "tap SendButton", "tap ConfirmButton",
                "type ReasonEditor I have to travel that week", "tap SendButton", "tap ConfirmButton",
            }).ToArray());

            Assert.Contains("MessageLabel Label: Please give a reason.", output);
            Assert.Contains("MessageLabel Label: Your appointment has been cancelled.", output);
            var cancelled = Assert.Single(Appointments(user.token));
            // Status 3 is stored together with the typed reason.
            Assert.Equal((3L, "I have to travel that week"), ((long)cancelled["appointment_status_id"], (string)cancelled["cancel_reason"]));
            // After cancelling, the app lands on the history list, with this id marked Cancel.
            var screen = LastScreen(output);
            Assert.Contains("[AppointmentHistoryView]", screen);
            Assert.Contains("IdLabel Label: " + id, screen);
            Assert.Contains("StatusLabel Label: Cancel", screen);
        }

        [Fact]
        public void HistoryListsPastAndCancelledAppointmentsPageByPage()
        {
            var user = NewUser();
            // Eleven appointments on two later Wednesdays, all cancelled below.
            var times = new[] { "13:00", "13:30", "14:00", "14:30", "15:00", "15:30" };
            var ids = times.Select(x => Book(user.token, user.patients[0], Next(DayOfWeek.Wednesday, 5), x))
                .Concat(times.Take(5).Select(x => Book(user.token, user.patients[1], Next(DayOfWeek.Wednesday, 6), x))).ToList();
            // A twelfth booking stays open, and history must not list it.
            var open = Book(user.token, user.patients[0], Next(DayOfWeek.Monday, 7), "09:00");
            // Cancelled over the API, so history holds exactly the 11.
            foreach (var id in ids)
                Call($"cancel-appointment?appointment_id={id}&cancel_reason=Away", user.token);

            var output = HostRunner.Run(_Server, null, LogIn(user.email).Concat(new[] { "tap <history>", "scroll ExtListView" }).ToArray());

            // History shows 10 items before the scroll and 11 after it; the open booking is never
            // listed.
            var first = output.Substring(output.IndexOf("> tap <history>"), output.IndexOf("> scroll") - output.IndexOf("> tap <history>"));
            Assert.Equal(10, Regex.Matches(first, "IdLabel Label: AP").Count);
            var screen = LastScreen(output);
            Assert.Equal(11, Regex.Matches(screen, "IdLabel Label: AP").Count);
            Assert.DoesNotContain("IdLabel Label: " + open, screen);
        }

        [Fact]
        public void RatingAFinishedVisitNeedsTheDoctorsStarsAndIsShownOnItsDetail()
        {
            // The demo account's seeded visit of 3 March 2025 has taken place and is not rated.
            Call("login?email=demo%40quabedex.example&password=demo1234");

            // Logs in as the seeded demo account. The first SendButton press, made without stars,
            // must leave the rating form open.
            var output = HostRunner.Run(_Server, null, LogIn("demo@quabedex.example", "demo1234").Concat(new[]
            {
                "tap <history>", "tap AP1006", "tap GiveRatingButton", "tap SendButton",
                "pick DoctorRatingBar 3", "pick HospitalRatingBar 4", "type CommentEditor Friendly doctor, short wait", "tap SendButton", "tap ConfirmButton",
            }).ToArray());

            // The text between the first send and the star pick must still show the rating form.
            var unrated = output.Substring(output.IndexOf("> tap SendButton"), output.IndexOf("> pick DoctorRatingBar") - output.IndexOf("> tap SendButton"));
            Assert.Contains("[GiveRatingView]", unrated);
            Assert.Contains("MessageLabel Label: Thank you for your rating.", output);
            // A fresh token is needed to read the stored rating back over the API.
            var token = (string)Call("login?email=demo%40quabedex.example&password=demo1234")["data"]["access_token"];
            var rated = Get("appointment/detail/AP1006", token)["data"];
            // Bar index 3 stores rating 4 and index 4 stores 5, so the rating bars count from
            // zero.
            Assert.Equal((4, 5, "Friendly doctor, short wait"), ((int)rated["rating"], (int)rated["rating_hospital"], (string)rated["rating_message"]));
            // The final detail screen shows the comment and the points message, and the rating
            // button is now hidden.
            var screen = LastScreen(output);
            Assert.Contains("[DetailAppointmentView]", screen);
            Assert.Contains("MessageLabel Label: Friendly doctor, short wait", screen);
            Assert.Contains("RatingPointLabel Label: You have collected 20 points for your rating.", screen);
            Assert.Contains("GiveRatingButton Button: GIVE RATING (hidden)", screen);
        }
    }
}
