using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Lorvobex.AuthenticationService.Services;
using Lorvobex.FirebaseAnalytic;
using Lorvobex.ServiceBaseModule;
using Lorvobex.ViewBaseModule;
using Newtonsoft.Json.Linq;
using QuabeDex.Modules.Account;
using Xunit;

namespace QuabeDex.Tests
{
    /// <summary>
    /// The account jobs as a user runs them on the host against the API stand-in: log in,
    /// register, password, profile, patients, patient card, loyalty points and vouchers.
    /// </summary>
    [Collection(ApiServerFixture.Collection)]
    public class JobsAccountTests
    {
        /// <summary>
        /// One static client is reused by every test. Call sends through it synchronously, so the
        /// setup helpers need no async.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        private readonly ApiServerFixture _Server;

        public JobsAccountTests(ApiServerFixture server) => _Server = server;

        #region Helpers (the API stand-in called directly, to set up and to read what it holds)

        /// <summary>
        /// Builds the request from ApiUrl plus a path that already carries the query string, even
        /// for POST, and adds a bearer header when a token is given. It then blocks on the send and
        /// the read. The status code is not checked, so a refusal comes back as its parsed JSON,
        /// and a body that is not JSON makes Parse throw.
        /// </summary>
        JObject Call(HttpMethod method, string path, string token = null)
        {
            var request = new HttpRequestMessage(method, _Server.ApiUrl + path);
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return JObject.Parse(Http.Send(request).Content.ReadAsStringAsync().Result);
        }

        /// <summary>Registers a new user (password secret1) and gives its email.</summary>
        string Register(string fullName, string referralCode = null)
        {
            // The GUID in "N" format is 32 hex digits with no dashes, which gives an address no
            // earlier call has registered.
            var email = $"u{Guid.NewGuid():N}@quabedex.example";
            // The full name and email are escaped for the query string; the referral code is
            // appended as given.
            var reply = Call(HttpMethod.Post, $"/register?full_name={Uri.EscapeDataString(fullName)}&email={Uri.EscapeDataString(email)}&password=secret1&password_confirmation=secret1"
                + (referralCode != null ? "&referral_code=" + referralCode : ""));
            Assert.True((bool)reply["success"], (string)reply["alert"]["message"]);
            return email;
        }

        /// <summary>
        /// Yields null instead of throwing when the reply's data is not an object, through "as
        /// JObject" and "?.". ChangePasswordChecksTheOldOne relies on this to show the old password
        /// no longer logs in.
        /// </summary>
        string Token(string email, string password = "secret1") => (string)(Call(HttpMethod.Post, $"/login?email={Uri.EscapeDataString(email)}&password={password}")["data"] as JObject)?["access_token"];

        /// <summary>
        /// Takes two calls: the first reads patient_id from /profile, the second posts it as
        /// patient_code. The returned data object is where referral_code and total_point_now are
        /// read from.
        /// </summary>
        JObject Loyalty(string token) =>
            (JObject)Call(HttpMethod.Post, "/get-profile-loyalty?patient_code=" + (string)Call(HttpMethod.Get, "/profile", token)["data"]["patient_id"], token)["data"];

        /// <summary>
        /// Opens tab 4 and logs in, then taps OK to close the dialog that follows a successful
        /// login, the "Registration Successful" title checked in the first test.
        /// </summary>
        static string[] LogIn(string email, string password = "secret1") => new[]
        {
            "pick tabs 4", "tap LoginButton", "type EntryMail " + email, "type EntryPassword " + password, "tap BtnLogin", "tap OK"
        };

        /// <summary>
        /// Appends more commands to a base script such as LogIn's, keeping their order.
        /// </summary>
        static string[] Then(string[] first, params string[] more) => first.Concat(more).ToArray();

        /// <summary>The screen printed after the n-th (from 0) typing of <paramref name="command"/>.</summary>
        static string After(string output, string command, int n = 0)
        {
            // Splitting on newline plus "> " leaves chunks that each start with a typed command,
            // followed by the screen it produced. Requiring the command to be followed directly by
            // a newline stops "tap X" from matching "tap X Y". With n = 1, the screen after the
            // second typing is returned.
            var screens = output.Split(Environment.NewLine + "> ").Where(x => x.StartsWith(command + Environment.NewLine)).ToList();
            // Fails with the command named instead of an index error when it was typed fewer than
            // n + 1 times.
            Assert.True(screens.Count > n, "no screen after: " + command);
            return screens[n];
        }

        /// <summary>
        /// Gives a file path that tests pass to the host's "picture" command before tapping Camera
        /// or Gallery.
        /// </summary>
        static string Picture()
        {
            // A 1x1 PNG, as the camera or the gallery gives it.
            var path = Path.Combine(Path.GetTempPath(), "quabedex-tests", "photo.png");
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // fine.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The same bytes are rewritten on each call, so every test gets an identical file at
            // the same path.
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            return path;
        }

        #endregion

        [Fact]
        public void LogInChecksTheFieldsShowsTheServersRefusalAndStaysSignedInAtTheNextStart()
        {
            // This test drives the login through the host; the direct API calls are used only to
            // create the account.
            var email = Register("Lina Marlina");
            // A kept data directory lets the second run start from what the first one saved; tests
            // that pass null do not reuse state.
            var dataDir = HostRunner.NewDataDir();

            // Three login attempts are made. The first has empty fields, the second a wrong
            // password followed by RETRY, and the third the right password.
            var output = HostRunner.Run(_Server, dataDir, "pick tabs 4", "tap LoginButton", "tap BtnLogin",
                "type EntryMail " + email, "type EntryPassword wrongpass", "tap BtnLogin", "tap RETRY",
                "type EntryPassword secret1", "tap BtnLogin", "tap OK");

            // The first BtnLogin tap, made with nothing typed, shows the email field's own message
            // without asking the server.
            Assert.Contains("EntryMail ExtErrorEntry: [] (Email) ! Insert email", After(output, "tap BtnLogin"));
            // The second tap shows the server's refusal of the wrong password.
            Assert.Contains("MessageLabel Label: These credentials do not match our records.", After(output, "tap BtnLogin", 1));
            // The third tap succeeds, and LogIn's "tap OK" closes this dialog in the other tests.
            Assert.Contains("TitleLabel Label: Registration Successful", After(output, "tap BtnLogin", 2));
            Assert.Contains("ProfileNameLabel Label: Lina Marlina", HostRunner.Last(output));

            // A fresh host run on the same data directory must open the account tab still signed
            // in: the email is shown and the login button is gone.
            var next = HostRunner.Last(HostRunner.Run(_Server, dataDir, "pick tabs 4"));
            Assert.Contains("EmailNameLabel Label: " + email, next);
            Assert.DoesNotContain("LoginButton Button", next);
        }

        [Fact]
        public async Task SocialLogInRunsThroughTheSignInAndOnlyEndsTheLoading()
        {
            // The first login service is given an account and the second none. The asserts expect
            // the first command to return that account and the second to cancel.
            var facebook = new SignIn.FacebookLoginService { Account = new Account { Email = "ani@quabedex.example", FirstName = "Ani", Token = "fb-token" } };
            var google = new SignIn.GoogleLoginService();
            var finished = 0;
            var failures = new List<Exception>();
            // The handlers stand in for the UI's loading dialogs and record each call. The using
            // blocks remove them at the end, so later tests are not affected.
            using (Interactions.LoadingDataStarted.RegisterHandler(x => x.SetOutput(Unit.Default)))
            using (Interactions.LoadingDataFinished.RegisterHandler(x => { finished++; x.SetOutput(new AlertEventArgs(false)); }))
            using (Interactions.LoadingDataFailed.RegisterHandler(x => { failures.Add(x.Input); x.SetOutput(new AlertEventArgs(false)); }))
            {
                var login = new LoginViewModel(new AuthenticationService(null, facebook, google), firebaseAnalyticService: new FirebaseAnalyticService());

                // The first command completes with the preset account, and the finished handler
                // counts it.
                var account = await login.LoginFacebookCommand.Execute();
                // With no account, the second command ends in an OperationCanceledException. That
                // exception reaches the failed handler and is also rethrown to the caller.
                await Assert.ThrowsAsync<OperationCanceledException>(async () => await login.LoginGoogleCommand.Execute());

                Assert.Equal("ani@quabedex.example", account.Email);
                Assert.Equal(1, finished);
                // Assert.Single checks that exactly one failure was reported, and that it is the
                // cancellation.
                Assert.IsType<OperationCanceledException>(Assert.Single(failures));
            }
        }

        [Fact]
        public void RegisterChecksTheFormAndTheReferralCodeAndGivesBothUsersTheirPoints()
        {
            // The referrer is created over HTTP so its referral code can be read before the host
            // registers the second user.
            var referrer = Token(Register("Tono Wibowo"));
            var code = (string)Loyalty(referrer)["referral_code"];
            // Built by hand, not through Register, because the host run performs this
            // registration.
            var email = $"u{Guid.NewGuid():N}@quabedex.example";

            // Besides the normal entries, the script tries a short password and then an empty one.
            // It also tries a confirmation that stops matching after the terms box is ticked, and
            // an invalid referral code before the valid one.
            var output = HostRunner.Run(_Server, null, "pick tabs 4", "tap LoginButton", "tap BtnRegister",
                "type EntryFirstName Rina", "type EntryLastName Sari", "type EntryMail " + email,
                "type EntryPassword abc", "type EntryPassword secret1", "type EntryPassword", "type EntryPassword secret1",
                "type EntryConfirmPassword secret1", "tap CxboxTermsConditions", "type EntryConfirmPassword abc", "type EntryConfirmPassword secret1",
                "tap BtnRegister", "type ReferralCodeEntry NOPE99", "wait 1.5", "type ReferralCodeEntry " + code, "wait 1.5", "tap ConfirmButton");

            // "abc" is under the length rule, so the field shows its length message.
            Assert.Contains("! The password must be more than 5 characters", After(output, "type EntryPassword abc"));
            // After a valid password the field's message follows it again.
            Assert.Contains("EntryPassword ExtErrorEntry: [] (Password) ! Insert password", After(output, "type EntryPassword"));
            // Shortening a confirmation that matched turns the button off again.
            Assert.Contains("BtnRegister Button: REGISTER (disabled)", After(output, "type EntryConfirmPassword abc"));
            // The first "wait 1.5" follows the invalid code, and its screen keeps the entry's text
            // alongside the refusal.
            Assert.Contains("ReferralCodeEntry ExtErrorEntry: [NOPE99] (Referral code) ! The referral code is not valid.", After(output, "wait 1.5"));
            Assert.Contains("MessageLabel Label: Your account has been created. You can log in now.", HostRunner.Last(output));

            // The referrer and the new user both end at 150 points.
            Assert.Equal(150, (int)Loyalty(referrer)["total_point_now"]);
            Assert.Equal(150, (int)Loyalty(Token(email))["total_point_now"]);
        }

        [Fact]
        public void ATakenEmailIsRefusedAndAnUnverifiedUserCanHaveTheVerificationSentAgain()
        {
            var output = HostRunner.Run(_Server, null, "pick tabs 4", "tap LoginButton", "tap BtnRegister",
                "type EntryFirstName Dewi", "type EntryLastName Anggraini", "type EntryMail demo@quabedex.example",
                "type EntryPassword secret1", "type EntryConfirmPassword secret1", "tap CxboxTermsConditions", "tap BtnRegister", "tap Skip",
                "tap OK", "tap BtnLogin", "type EntryMail unverified@quabedex.example", "type EntryPassword rina1234", "tap BtnLogin",
                "tap RESEND EMAIL CONFIRMATION");

            // The refusal appears once Skip passes the referral step and the form is sent.
            Assert.Contains("MessageLabel Label: The email has already been taken.", After(output, "tap Skip"));
            // Index 1 is the BtnLogin tap made with the unverified account's credentials, which
            // opens the resend popup instead of logging in.
            Assert.Contains("[ResendEmailPopup]", After(output, "tap BtnLogin", 1));
            Assert.Contains("MessageLabel Label: We have sent the verification email to unverified@quabedex.example again.", HostRunner.Last(output));
        }

        [Fact]
        public void ForgotPasswordSendsTheLinkToAKnownEmailOnly()
        {
            // An unknown address is tried first and its dialog is closed with OK. The known
            // address is tried next on the same screen.
            var output = HostRunner.Run(_Server, null, "pick tabs 4", "tap LoginButton", "tap Forgot password",
                "type MailEntry nobody@quabedex.example", "tap SEND", "tap OK", "type MailEntry demo@quabedex.example", "tap SEND");

            Assert.Contains("MessageLabel Label: We can't find a user with that email address.", After(output, "tap SEND"));
            Assert.Contains("MessageLabel Label: We have sent a link to reset your password to demo@quabedex.example.", HostRunner.Last(output));
        }

        [Fact]
        public void LogOutFromTheSettingsEndsTheSessionForTheNextStartToo()
        {
            var email = Register("Ayu Lestari");
            var dataDir = HostRunner.NewDataDir();

            // After logging out, the script returns to tab 4 and opens the settings again to check
            // that the log-out entry is gone.
            var output = HostRunner.Run(_Server, dataDir, Then(LogIn(email), "tap <setting>", "tap Log out", "pick tabs 4", "tap <setting>"));

            Assert.Contains("LogoutButton Button: Log out", After(output, "tap <setting>"));
            // Logging out returns the app to the home tab, shown as the selected tab 0.
            Assert.Contains("tabs: *0:Home", After(output, "tap Log out"));
            // Index 1 is used because LogIn's script already began with "pick tabs 4".
            Assert.Contains("LoginButton Button: LOG IN", After(output, "pick tabs 4", 1));
            Assert.DoesNotContain("LogoutButton", HostRunner.Last(output));
            // A new run on the same data directory also starts signed out, so the logout was saved
            // as well.
            Assert.Contains("LoginButton Button: LOG IN", HostRunner.Last(HostRunner.Run(_Server, dataDir, "pick tabs 4")));
        }

        [Fact]
        public void EditProfileSavesTheFormAndThePhoto()
        {
            var email = Register("Budi Santoso");

            // An invalid phone number is typed first and then corrected. The photo is picked from
            // the gallery through the "picture" path, with a wait before SAVE.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap EditButton", "type DateOfBirthPicker 1990-03-07", "tap Male",
                "type AddressEditor Jl. Merdeka 1, Bogor", "type EntryPhoneNumber 12ab", "type EntryPhoneNumber 081311112222",
                "picture " + Picture(), "tap ImageBtnEdit", "tap Gallery", "wait 1", "tap SAVE", "tap OK"));

            // The entry keeps the rejected text "12ab" next to its message.
            Assert.Contains("EntryPhoneNumber ExtErrorEntry: [12ab] (Mobile number) ! Enter a valid mobile number", After(output, "type EntryPhoneNumber 12ab"));
            Assert.Contains("MessageLabel Label: The profile has been saved.", After(output, "tap SAVE"));
            var profile = HostRunner.Last(output);
            Assert.Contains("GenderLabel Label: Male", profile);
            // The date typed as 1990-03-07 is shown as "07 March 1990".
            Assert.Contains("BirthDateLabel Label: 07 March 1990", profile);
            Assert.Contains("PhoneNumberLabel Label: 081311112222", profile);
            Assert.Contains("/assets/uploads/", (string)Call(HttpMethod.Get, "/profile", Token(email))["data"]["profile_picture"]);
        }

        [Fact]
        public void ChangePasswordChecksTheOldOne()
        {
            var email = Register("Citra Dewi");

            // A wrong current password is tried and its dialog closed with OK. Only the current
            // password is then retyped, because the new password entries keep their values.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap <setting>", "tap PASSWORD",
                "type CurrentPasswordEntry wrongold", "type NewPasswordEntry newpass1", "type NewConfirmPasswordEntry newpass1", "tap CHANGE",
                "tap OK", "type CurrentPasswordEntry secret1", "tap CHANGE"));

            Assert.Contains("MessageLabel Label: The old password is not correct.", After(output, "tap CHANGE"));
            Assert.Contains("MessageLabel Label: Your password has been changed.", HostRunner.Last(output));
            // Token returns null for the old password, because Token turns a refused login into
            // null.
            Assert.Null(Token(email));
            Assert.NotNull(Token(email, "newpass1"));
        }

        [Fact]
        public void PatientsAreAddedByMrCodeOrByHandAndSeveralDeletedAtOnce()
        {
            var email = Register("Eka Putra");

            // Adding by medical record code fails first with a wrong date of birth, then passes
            // with 2015-11-02 before ADD. A second patient is then added by hand after SkipButton.
            // In check mode, three names are tapped and deleted together.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap PatientListButton", "tap AddPatientButton",
                "type MRCodeEntry 00900002", "type DateOfBirthPicker 2015-11-03", "tap CHECK", "tap OK", "type DateOfBirthPicker 2015-11-02", "tap CHECK", "tap ADD",
                "tap AddPatientButton", "tap SkipButton", "type EntryFirstName Putri", "type EntryLastName Putra", "type DateOfBirthPicker 2019-09-09",
                "tap Female", "type EntryMail putri@quabedex.example", "type AddressEditor Jl. Sabang 7, Jakarta", "type EntryPhoneNumber 081234567891", "tap ADD",
                "tap <check>", "tap Eka Putra", "tap Rizky Hidayat", "tap Putri Putra", "tap DELETE SELECTED", "tap YES", "tap OK"));

            // The first CHECK uses 2015-11-03 and finds nothing.
            Assert.Contains("MessageLabel Label: No patient has this medical record number and date of birth.", After(output, "tap CHECK"));
            // The second CHECK finds the record and fills the form, shown by the first name entry
            // holding "Rizky".
            Assert.Contains("EntryFirstName ExtErrorEntry: [Rizky] (First Name)", After(output, "tap CHECK", 1));
            // The second ADD is the hand-made patient, and the list after it holds both new
            // patients.
            var list = After(output, "tap ADD", 1);
            Assert.Contains("NameLabel Label: Rizky Hidayat", list);
            Assert.Contains("NameLabel Label: Putri Putra", list);
            // Three names were tapped, yet the message counts two. The screen and the API check
            // below show that "Eka Putra" stays.
            Assert.Contains("MessageLabel Label: 2 patients have been deleted.", After(output, "tap YES"));
            Assert.DoesNotContain("Rizky Hidayat", HostRunner.Last(output));
            Assert.Contains("NameLabel Label: Eka Putra", HostRunner.Last(output));
            // Once the deletion is done, nothing is selected, so the delete button is disabled
            // again.
            Assert.Contains("DeleteSelectedButton Button: DELETE SELECTED (disabled)", HostRunner.Last(output));

            var patients = (JArray)Call(HttpMethod.Get, "/patient-list", Token(email))["data"];
            Assert.Equal(new[] { "Eka" }, patients.Select(x => (string)x["first_name"]));
        }

        [Fact]
        public void APatientIsEditedWithAPhotoAndDeleted()
        {
            var email = Register("Fajar Nugroho");
            var token = Token(email);
            // The patient to edit is added straight through the API. Call does not check success,
            // so a refused add shows up only in the asserts below.
            Call(HttpMethod.Post, "/add-patient?first_name=Gita&last_name=Nugroho&email=gita@quabedex.example&mobile=081299990000&dob=2012-01-02&address=Jl.%20Asia%201&gender=female", token);

            // The address and the KTP image are changed, with the image taken from the camera
            // through the "picture" path. The patient is then reopened and deleted with the trash
            // button.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap PatientListButton", "tap Gita Nugroho",
                "type AddressEditor Jl. Kemang 2, Jakarta", "picture " + Picture(), "tap ImageBtnKtpEdit", "tap Camera", "wait 1", "tap SAVE",
                "tap Gita Nugroho", "tap <trash>", "tap YES", "tap OK"));

            // Index 1 is the reopening after SAVE, so it shows what was saved.
            var edited = After(output, "tap Gita Nugroho", 1);
            Assert.Contains("AddressEditor ExtErrorEditor: [Jl. Kemang 2, Jakarta] (Address)", edited);
            Assert.Contains("/assets/uploads/", edited);
            Assert.Contains("MessageLabel Label: The patient has been deleted.", After(output, "tap YES"));
            Assert.DoesNotContain("Gita", HostRunner.Last(output));
            Assert.Single((JArray)Call(HttpMethod.Get, "/patient-list", token)["data"]);
        }

        [Fact]
        public void PatientCardAndMyQrCodeShowTheUsersRecord()
        {
            var email = Register("Hadi Susanto");
            // The user's record is read through the API to get the patient id and the medical
            // record used in the expected URLs and labels.
            var patient = (JObject)Call(HttpMethod.Get, "/profile", Token(email))["data"];

            // The two "back" commands leave the card and the patient list before the settings open
            // the QR page.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap PatientListButton", "tap CardImage", "back", "back", "tap <setting>", "tap MY QR CODE"));

            Assert.Contains($"PatientCardImage CachedImage: <{_Server.ApiUrl.Replace("/api", "")}/assets/card90/{patient["patient_id"]}.png>", After(output, "tap CardImage"));
            var qr = HostRunner.Last(output);
            Assert.Contains("FullNameLabel Label: Hadi Susanto", qr);
            Assert.Contains($"/assets/qr/{patient["patient_id"]}.png>", qr);
            Assert.Contains("MrCodeLabel Label: " + patient["medical_record"], qr);
        }

        [Fact]
        public void LoyaltyPointsPageTheHistoryAndShareTheReferralCode()
        {
            var token = Token(Register("Intan Permata"));
            var email = (string)Call(HttpMethod.Get, "/profile", token)["data"]["email"];
            var code = (string)Loyalty(token)["referral_code"];
            // Eleven more users join with this user's code, so the history has more entries than
            // fit on the first page.
            for (var i = 1; i <= 11; i++)
                Register("Friend " + i, code);

            // The script scrolls the history to load more, then opens the referral sharing and
            // uses its three share buttons.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap Belbelor points", "scroll ContentListView",
                "tap Refer", "wait 1", "tap CopyButton", "tap WaButton", "tap MailButton"));

            var first = After(output, "tap Belbelor points");
            // Fifty points for joining plus a hundred for each of the eleven referrals would give
            // the 1150 shown. The figures 150 and 50 asserted in the other tests fit the same
            // rule.
            Assert.Contains("PointLabel Label: Belbelor points / 1150 /", first);
            // Splitting on the entry text yields one more piece than there are entries, so this
            // counts ten referral entries on the first page.
            Assert.Equal(10, first.Split("joined with your referral code / ").Length - 1);
            // The joining entry is not on the first page and appears only after the scroll loads
            // more.
            Assert.DoesNotContain("Points for joining", first);
            Assert.Contains("+50 / Points for joining", After(output, "scroll ContentListView"));
            // All three share actions carry the referral code, and the two links carry it inside
            // URL-escaped text.
            Assert.Contains("[device] Clipboard.SetText " + code, output);
            Assert.Contains("[device] Launcher.Open https://wa.me/?text=Register%20with%20my%20referral%20code%20" + code, output);
            Assert.Contains("[device] Launcher.Open mailto:?to=&subject=My%20referral%20code&body=Register%20with%20my%20referral%20code%20" + code, output);
        }

        [Fact]
        public void AVoucherIsForItsTiersRedeemsOnceAndShowsItsCode()
        {
            var token = Token(Register("Joko Susilo"));
            var email = (string)Call(HttpMethod.Get, "/profile", token)["data"]["email"];
            var code = (string)Loyalty(token)["referral_code"];
            // Two referrals give this user the points that the voucher checked below needs.
            Register("Pal One", code);
            Register("Pal Two", code);

            // The LASIK voucher is tried first and refused. The glasses voucher is then redeemed
            // and its code opened and copied from My voucher. Redeeming the same voucher again
            // comes last.
            var output = HostRunner.Run(_Server, null, Then(LogIn(email), "tap Belbelor points", "tap Redeem", "wait 1",
                "tap LASIK 20% off", "tap OK", "tap Rp 100.000 off glasses", "tap UseVoucherButton", "tap CONFIRM", "tap My voucher", "wait 1",
                "tap Rp 100.000 off glasses", "tap UseVoucherButton", "tap Copy code", "tap OK", "back",
                "tap Redeem", "wait 1", "tap Rp 100.000 off glasses", "tap UseVoucherButton", "tap CONFIRM"));

            // The refusal names the tiers the voucher is limited to.
            Assert.Contains("MessageLabel Label: This voucher is only for the tiers: gold, platinum", After(output, "tap LASIK 20% off"));
            Assert.Contains("is yours. Its code is", After(output, "tap CONFIRM"));
            var mine = (JObject)((JArray)Call(HttpMethod.Post, "/list-redeem-vouchers", token)["data"]["items"]).Single();
            // Index 1 of "wait 1" is the wait after opening My voucher, where the new voucher is
            // marked NEW.
            Assert.Contains("LblStatus Label: NEW", After(output, "wait 1", 1));
            Assert.Contains("VoucherCodeLabel Label: " + mine["voucher_code"], After(output, "tap UseVoucherButton", 1));
            Assert.Contains("[device] Clipboard.SetText " + mine["voucher_code"], output);
            // The second attempt to redeem the same voucher is refused as run out.
            Assert.Contains("MessageLabel Label: This voucher has run out.", HostRunner.Last(output));
            // If the user started from 250 points (50 for joining plus two referrals at 100 each,
            // as the other figures fit), the single redemption cost 200.
            Assert.Equal(50, (int)Loyalty(token)["total_point_now"]);
        }
    }
}
